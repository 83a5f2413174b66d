// Stand-in for Unity's Shader, Material, Mesh, Sprite and Font (UnityEngine): shaders are names, materials keep
// their named properties, meshes keep their bounds. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shaders are named handles kept one per name. Property names map to integer ids counted up
    /// from 1 in first-seen order. A material stores its values in a dictionary under those ids and
    /// returns a fixed default for a missing or differently typed value. Mesh only holds assigned
    /// bounds.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

        internal Shader() { }

        // Any name is found: a shader here is only its name (the same object for the same name).
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (!_found.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                _found[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out var id))
                {
                    id = _ids.Count + 1;
                    _ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        internal Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source._properties)
            {
                _properties[kv.Key] = kv.Value;
            }
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        private T Get<T>(int id, T fallback) => _properties.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetFloat(string name, float value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetColor(string name, Color value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _properties[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), new Color(0, 0, 0, 0));
        public Color GetColor(int nameID) => Get(nameID, new Color(0, 0, 0, 0));

        public void SetVector(string name, Vector4 value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;

        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

        // Scale and offset live in "<name>_ST" (x,y scale; z,w offset), default scale 1.
        private Vector4 GetST(string name) => Get(Shader.PropertyToID(name + "_ST"), new Vector4(1, 1, 0, 0));
        public Vector2 GetTextureScale(string name) { var st = GetST(name); return new Vector2(st.x, st.y); }
        public void SetTextureScale(string name, Vector2 value) { var st = GetST(name); SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
    }

    public class Mesh : Object
    {
        public Mesh() { }

        public Bounds bounds { get; set; }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Font : Object
    {
        internal Font() { }

        public Font(string name)
        {
            this.name = name;
        }
    }
}
