// Stand-in for Unity's GameObject: a named node holding components (always a RectTransform first,
// which is also its Transform), activation with Awake/OnEnable/OnDisable, component lookup,
// scene membership, SendMessage and Find. Objects built from prefab descriptions are assets: in
// no scene and without messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal SceneData _scene;
        private RectTransform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Player.BuildingAsset)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asset)
        {
            _rawName = name;
            _isAsset = asset;
            _transform = new RectTransform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!asset)
            {
                _scene = SceneManager.ActiveSceneData;
                Player.Register(this);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        /// <summary>
        /// Any int is accepted as a layer in this stub, whereas Unity accepts only 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Scene scene
        {
            get
            {
                var root = _transform.root.gameObject;
                return new Scene(root._scene);
            }
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                Player.PropagateActivation(this, now);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            using (Player.DeferAwake())
            {
                return AddComponentInternal(componentType, true);
            }
        }

        internal Component AddComponentInternal(Type type, bool wire)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return _transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add " + type.FullName);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                return GetComponent(type);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && GetComponent(r) == null)
                    {
                        var concrete = FieldRules.ConcreteFor(r);
                        if (concrete != null)
                        {
                            AddComponentInternal(concrete, wire);
                        }
                    }
                }
            }
            var component = CreateComponent(type);
            if (wire)
            {
                Wiring.Wire(component);
            }
            if (!_isAsset)
            {
                Player.OnComponentAdded(component);
            }
            return component;
        }

        /// <summary>Adds a component of exactly this type: no required components, no wiring (used by Instantiate).</summary>
        internal Component AddComponentRaw(Type type)
        {
            var component = CreateComponent(type);
            if (!_isAsset)
            {
                Player.OnComponentAdded(component);
            }
            return component;
        }

        private Component CreateComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb && !_isAsset)
            {
                Player.RegisterBehaviour(mb);
            }
            return component;
        }

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t && !c._destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return _components.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).OfType<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents(type));
            foreach (var child in _transform._children.ToArray())
            {
                child._gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            return GetComponentsInParent(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent(typeof(T), includeInactive).OfType<T>().ToArray();
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (includeInactive || t._gameObject.activeInHierarchy)
                {
                    result.AddRange(t._gameObject.GetComponents(type));
                }
            }
            return result.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            // This stub sends the message even when the object is inactive in the hierarchy,
            // whereas Unity's SendMessage does not reach inactive objects.
            foreach (var mb in _components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb._destroyed)
                {
                    continue;
                }
                var method = Messages.FindForSend(mb.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }
                received = true;
                var args = method.GetParameters().Length == 0 ? null : new[] { value };
                Player.SafeInvoke(method, mb, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // ---- find ----

        /// <summary>Finds an active object by name, or by path ("Root/Child", leading '/' for a root).</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                string rootName = slash < 0 ? trimmed : trimmed.Substring(0, slash);
                foreach (var go in Player.LiveObjects())
                {
                    if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (slash < 0)
                    {
                        return go;
                    }
                    var found = go.transform.Find(trimmed.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            return Player.LiveObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }
}
