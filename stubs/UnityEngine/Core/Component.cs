// Stand-in for Unity's Component, Behaviour and MonoBehaviour: component lookups forwarded to the
// GameObject, `enabled` with OnEnable/OnDisable, coroutines (run by Player, see Coroutines.cs).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awakeCalled;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject?.transform; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public bool CompareTag(string value)
        {
            return _gameObject.CompareTag(value);
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return _gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return _gameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInParent<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            return _gameObject.GetComponentInParent(type, includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInParent<T>(includeInactive);
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            return _gameObject.GetComponentsInParent(type, includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            _gameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour mb)
                {
                    Player.OnEnabledChanged(mb);
                }
            }
        }

        internal void SetEnabledRaw(bool value)
        {
            _enabled = value;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _enableCalled;
        internal bool _startCalled;
        internal bool _deferred;

        /// <summary>
        /// Only the IEnumerator form exists in this stub; Unity can also start and stop a coroutine
        /// by its method name.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Player.StopCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Player.StopCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Player.StopAllCoroutines(this);
        }
    }
}
