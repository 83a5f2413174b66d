// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass (UnityEngine): there is no Java here; every call
// is logged and answers default(T).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
        }

        private string Describe(string method, object[] args) =>
            $"{_className}.{method}({string.Join(", ", args ?? new object[0])})";

        public void CallStatic(string methodName, params object[] args) => Debug.Log("AndroidJava static call " + Describe(methodName, args));

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJava static call " + Describe(methodName, args));
            return default;
        }

        /// <summary>
        /// Does nothing here, while Unity releases the underlying Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
