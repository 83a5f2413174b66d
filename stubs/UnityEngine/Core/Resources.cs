// Stand-in for Unity's ScriptableObject, Resources and AssetBundle (UnityEngine). Assets are JSON
// files instead of Unity's binary formats.
//
// Resources.Load(path) reads `<AppContext.BaseDirectory>/Resources/<path>.json`:
// - a ScriptableObject type: created with ScriptableObject.CreateInstance and filled by Newtonsoft
//   (public and [SerializeField] fields; an asset-typed value (Texture, Material, AudioClip, Shader...)
//   written as a string becomes a blank asset of that name (a texture: read from `Resources/<name>.png`
//   if there is one), as an object it is that asset's fields;
//   enums by name);
// - a GameObject (or a component type: the component on the loaded GameObject): a prefab description
//   `{"name":"...","active":true,"components":{"TypeName":{"field":value}},"children":[...]}`
//   (see PrefabReader). Loaded prefabs are assets (no scene, no messages); Instantiate clones them.
//
// AssetBundle format (UTF-8 JSON): `{"assets":{"<assetName>":{prefab description}, ...}}`.
// A file holding one prefab description alone (no "assets" key) is also read, as one asset named
// after its "name". GetAllAssetNames() lists the keys in file order; LoadAsset(name) matches a key
// exactly, then ignoring case, then by file name without folder and extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
            {
                return null;
            }
            // Any type that is not a ScriptableObject, Object itself included, makes the file be
            // read as a prefab description, so this stub gives only prefabs, their components and
            // ScriptableObjects, while Unity's Resources also loads textures, audio clips and
            // other asset types.
            bool wantsObject = !typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance);
            string key = path + "|" + (wantsObject ? "GameObject" : systemTypeInstance.FullName);
            if (!_cache.TryGetValue(key, out var asset) || asset == null)
            {
                var json = File.ReadAllText(file);
                if (wantsObject)
                {
                    asset = PrefabReader.Build(JObject.Parse(json), Path.GetFileName(path));
                }
                else
                {
                    var so = ScriptableObject.CreateInstance(systemTypeInstance);
                    so.name = Path.GetFileName(path);
                    AssetJson.Populate(JObject.Parse(json), so, null);
                    asset = so;
                }
                _cache[key] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return go.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        internal static void ResetState()
        {
            _cache.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            // The request is complete as soon as it is made, so isDone is true at once and a
            // completed handler added later runs immediately, whereas Unity loads the bundle in
            // the background and finishes in a later frame.
            Complete();
        }

        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
            Complete();
        }

        public Object asset { get; }
    }

    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        private readonly List<KeyValuePair<string, JObject>> _descriptions = new List<KeyValuePair<string, JObject>>();
        private readonly Dictionary<string, GameObject> _built = new Dictionary<string, GameObject>();

        private AssetBundle()
        {
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(LoadFromMemory(binary));
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var root = JObject.Parse(Encoding.UTF8.GetString(binary));
                var bundle = new AssetBundle();
                if (root["assets"] is JObject assets)
                {
                    foreach (var p in assets.Properties())
                    {
                        bundle._descriptions.Add(new KeyValuePair<string, JObject>(p.Name, (JObject)p.Value));
                    }
                }
                else
                {
                    bundle._descriptions.Add(new KeyValuePair<string, JObject>((string)root["name"] ?? "asset", root));
                }
                _loaded.Add(bundle);
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("AssetBundle: the data is not a bundle: " + e.Message);
                return null;
            }
        }

        public string[] GetAllAssetNames()
        {
            return _descriptions.Select(d => d.Key).ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public Object LoadAsset(string name, Type type)
        {
            var key = FindKey(name);
            if (key == null)
            {
                return null;
            }
            var go = Build(key);
            // Every asset here is built as a prefab, so asking for a ScriptableObject, texture or
            // any other non-component type gives null, unlike Unity bundles, which hold assets of
            // any type.
            if (typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return type.IsInstanceOfType(go) ? go : null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            // This request is also finished when returned, unlike Unity's background load.
            return new AssetBundleRequest(LoadAsset(name, typeof(T)));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(LoadAsset(name, type));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var go in _built.Values)
                {
                    Player.DestroyNow(go);
                }
            }
            _built.Clear();
            _loaded.Remove(this);
            _destroyed = true;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in _loaded.ToArray())
            {
                bundle.Unload(unloadAllObjects);
            }
        }

        private string FindKey(string name)
        {
            string Bare(string s) => Path.GetFileNameWithoutExtension(s ?? "").ToLowerInvariant();
            return _descriptions.Select(d => d.Key).FirstOrDefault(k => k == name)
                ?? _descriptions.Select(d => d.Key).FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                ?? _descriptions.Select(d => d.Key).FirstOrDefault(k => Bare(k) == Bare(name));
        }

        private GameObject Build(string key)
        {
            if (!_built.TryGetValue(key, out var go) || go == null)
            {
                var description = _descriptions.First(d => d.Key == key).Value;
                go = PrefabReader.Build(description, Path.GetFileNameWithoutExtension(key));
                _built[key] = go;
            }
            return go;
        }
    }
}
