// Stand-in for the Facebook Unity SDK (Facebook.Unity): Init completes on the next frame, as the SDK
// answers later through its own GameObject, and only the first call does; app activation, events and
// purchases are logged.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        private static bool _initCalled;

        public static bool IsInitialized { get; private set; }

        [ModuleInitializer]
        internal static void ClearOnReset()
        {
            UnityEngine.Player.Resetting += () => _initCalled = IsInitialized = false;
        }

        /// <summary>
        /// This stub never calls onHideUnity, unlike the SDK, which calls it when its own views
        /// hide or show the game; authResponse is ignored too.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (_initCalled)
            {
                UnityEngine.Debug.Log("[Facebook] Init already called");
                return;
            }
            _initCalled = true;
            UnityEngine.Debug.Log("[Facebook] Init");
            var sdk = new UnityEngine.GameObject("UnityFacebookSDKPlugin");
            UnityEngine.Object.DontDestroyOnLoad(sdk);
            sdk.AddComponent<SdkObject>().StartCoroutine(CompleteInit(onInitComplete));
        }

        private static IEnumerator CompleteInit(InitDelegate onInitComplete)
        {
            yield return null;
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        private sealed class SdkObject : UnityEngine.MonoBehaviour
        {
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            UnityEngine.Debug.Log("[Facebook] LogAppEvent " + logEvent + (valueToSum.HasValue ? " value=" + valueToSum.Value : "") + Format(parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            UnityEngine.Debug.Log("[Facebook] LogPurchase " + logPurchase + " " + currency + Format(parameters));
        }

        private static string Format(Dictionary<string, object> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return "";
            }
            return " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}
