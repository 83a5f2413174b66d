// Stand-in for the Appodeal Unity plugin (AppodealAds.Unity.Api / AppodealAds.Unity.Common): no ad ever
// loads. isLoaded and canShow answer false, show answers false, no listener is ever called back;
// every call is logged.
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common
{
    public interface IBannerAdListener
    {
        void onBannerLoaded(bool isPrecache);
        void onBannerLoaded();
        void onBannerFailedToLoad();
        void onBannerShown();
        void onBannerClicked();
    }

    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int BANNER = 4;
        public const int REWARDED_VIDEO = 128;

        public enum LogLevel
        {
            None,
            Debug,
            Verbose
        }

        public static void setTesting(bool test) => Log("setTesting(" + test + ")");

        public static void setLogLevel(LogLevel logging) => Log("setLogLevel(" + logging + ")");

        public static void disableLocationPermissionCheck() => Log("disableLocationPermissionCheck()");

        public static void disableWriteExternalStoragePermissionCheck() => Log("disableWriteExternalStoragePermissionCheck()");

        public static void muteVideosIfCallsMuted(bool value) => Log("muteVideosIfCallsMuted(" + value + ")");

        public static void setTabletBanners(bool value) => Log("setTabletBanners(" + value + ")");

        public static void setBannerBackground(bool value) => Log("setBannerBackground(" + value + ")");

        public static void setSmartBanners(bool value) => Log("setSmartBanners(" + value + ")");

        /// <summary>
        /// In this stub initialize only logs the key and ad types, whereas the Appodeal SDK starts
        /// up with them.
        /// </summary>
        public static void initialize(string appKey, int adTypes) => Log("initialize(" + appKey + ", " + adTypes + ")");

        public static void setBannerCallbacks(IBannerAdListener listener) => Log("setBannerCallbacks");

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) => Log("setInterstitialCallbacks");

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => Log("setRewardedVideoCallbacks");

        public static bool isLoaded(int adTypes)
        {
            Log("isLoaded(" + adTypes + ") -> false");
            return false;
        }

        public static bool canShow(int adTypes, string placement)
        {
            Log("canShow(" + adTypes + ", " + placement + ") -> false");
            return false;
        }

        public static bool show(int adTypes, string placement)
        {
            Log("show(" + adTypes + ", " + placement + "): no ad loaded");
            return false;
        }

        public static void hide(int adTypes) => Log("hide(" + adTypes + ")");

        public static void hideBannerView() => Log("hideBannerView()");

        public static void trackInAppPurchase(double amount, string currency) => Log("trackInAppPurchase(" + amount + ", " + currency + ")");

        private static void Log(string message)
        {
            UnityEngine.Debug.Log("[Appodeal] " + message);
        }
    }
}
