using System.Collections.Generic;
using System.IO;
using UnityEngine;

[CreateAssetMenu(fileName = "GameConfig", menuName = "Briralix/GameConfig", order = 1)]
public class GameConfig : ScriptableObject
{
    #region Camera
    [Header("Camera")]
    public Vector4 CameraTranslateMinMaxValue = new Vector4(-2.0f, -2.0f, 2.0f, 2.0f);
    public float CameraOrthoZoomSpeedTouch = 0.1f;
    public float CameraOrthoZoomSpeedMouse = 0.4f;
    public AnimationCurve CameraOrthoZoomStepCurve;
    public Vector2 CameraMinMaxOrthoZoom = new Vector2(0.1f, 3);
    public int FrameRate = 60;
    public float CameraOrthoZoomSpeedButton = 1.0f;
    public float DoubleTapDelay = 1.0F;
    #endregion

    #region Layouts
    [Header("Layouts")]
    public Vector2 MinMaxMaterialZoom = new Vector2(15, 80);
    public AnimationCurve MaterialZoomCurve;
    public Color SymbolEnabledColor = Color.gray;
    public Color SymbolDisabledColor = Color.white;
    public Vector2 UISymbolEnabledSize = new Vector2(1.2f, 1.2f);
    public Vector2 UISymbolDisabledSize = new Vector2(1.0f, 1.0f);
    #endregion

    #region Settings 
    [Header("Settings")]
    public Vector2 AssetImagePosition = new Vector2(0.0f, 20f);
    public float AddvanceHiddingSpeed = 0.1f;
    public float WaitBeforeUnloadingTexture = 1f;
    public Vector2 SymbolsOpacity = new Vector2(0.25f, 1.0f);
    public AudioType AudioType;
    public string FilePrefix = "file://";
    public Color TrasparentColor;
    #endregion


    #region Shaders
    [Header("Shaders")]
    public Shader ImageDefaultShader;
    public Shader HiddingEffectShader;
    #endregion

    #region Dictionaries
    [Header("Dictionaries")]
    public GameDictionaries.ScenesDictionary Scenes;
    public GameDictionaries.PaymentDictionary Payments;
    public GameDictionaries.UserPrefsDictionary UserPrefs;
    public GameDictionaries.PlacementsDictionary Placements;
    public GameDictionaries.LayersDictionary Layers;
    public GameDictionaries.SoundsDictionary Sounds;
    public GameDictionaries.EventsDictionary Events;
    public List<LocalizationItem> LocalizationLocales;
    public GameDictionaries.LanguageDictionary Languages;
    public GameDictionaries.LocalizationDictionary Localization;
    public List<UILocalizationPlatformText.LinkModel> PlatformLinks;
    #endregion

    #region Firebase
    [Header("Firebase data")]
    public string CategoriesBundlePath;
    public string CollectionsBundlePath;
    public string OurGamesBundlePath;
    public string ImagesBundlePath;
    #endregion

    #region Localization
    [Header("Localization")]
    public string DefaultLocalizationKey = "en";
    #endregion

    #region RemoteCOnfig
    [Header("RemoteConfig")]
    public string DefaultServer;
    public string ServerDefaultApi = "/db/";
    public string ServerTestApi = "/db_test/";
    public GameDictionaries.RemoteConfigDictionary RemoteConfigKeys;
    public GameDictionaries.RemoteConfigDictionary RemoteConfigs;
    #endregion

    #region SDK
    [Header("SDK")]
    public string AppodealAndroidAppKey;
    public string AppodealIosAppKey;
    public string OneSignalKey;
    public string GooglePublicKey;
    #endregion

    #region StpreIDs
    [Header("StoreIds")]
    public string AppleUrlId;
    public string AndroidUrlId;
    #endregion

    #region Zendesk
    [Header("Zendesk")]
    public string ZendeskDomainAndroid;
    public string ZendeskDomainIos;
    public string ZendeskApplicationId;
    public string ZendeskClientId;
    #endregion

    #region Images
    [Header("Images")]
    public TextureFormat CollectionImageFormat;
    public int[] CollectionImageSize;
    public TextureFormat CollectionIconFormat;
    public int[] CollectionIconSize;
    public TextureFormat CategoryImageFormat;
    public TextureFormat CategoryIconFormat;
    public int[] CategoryImageSize;
    public int[] CategoryMiniIconSize;
    public int[] CategoryIconSize;
    public Texture[] SymbolsTexture;

    // -- music --
    public TextureFormat MusicImageFormat;
    public int[] MusicImageSize;

    // -- apps --
    public TextureFormat AppsImageFormat;
    public int[] AppsImageSize;

    #endregion

    #region Screenshots
    [Header("Screenshots")]
    public TextureFormat ScreenshotsImageFormat;
    public TextureFormat ScreenshotsDefaultImageFormat;

    public Texture2D Watermark;
    public Vector2 WatermarkSpace = Vector2.zero;
    public int[] ScreenshotsResolution = new[] { 1024, 1024 };
    #endregion

    #region Tutorial
    [Header("Tutorial")]
    public List<GameEnums.TutorialAction> TutorialActions;
    public float[] TutorialZooming = new float[] { 0.5f, 0.5f };
    #endregion

    public string ServerApi
    {
        get
        {
            return DebugModeManager.isDebugBuild ? ServerTestApi : ServerDefaultApi;
        }
    }

    public int[] UserScreenshotsResolution
    {
        get
        {
            return new[] { Screen.width, Screen.width };
        }
    }

    public string ZendeskDomain
    {
        get
        {
#if UNITY_IPHONE
            return ZendeskDomainIos;
#else
            return ZendeskDomainAndroid;
#endif
        }
    }

    #region RemoteConfig
    public string GetRemoteConfigValue(GameEnums.RemoteConfig key, string defaultValue = "")
    {
        var value = defaultValue;

        if (!RemoteConfigs.TryGetValue(key, out value))
        {
            value = defaultValue;
        }

        return value;
    }

    public void SetRemoteConfigValue(GameEnums.RemoteConfig key, string value)
    {
        if (RemoteConfigs.ContainsKey(key))
        {
            RemoteConfigs[key] = value;
        }
        else
        {
            RemoteConfigs.Add(key, value);
        }
    }
    #endregion

    #region LocalPaths
    public string GetScreenshotPath(bool userPath)
    {
        return Path.Combine(
            GetRemoteConfigValue(GameEnums.RemoteConfig.screenshots_path),
            userPath ? GetRemoteConfigValue(GameEnums.RemoteConfig.screenshots_user) : GetRemoteConfigValue(GameEnums.RemoteConfig.screenshots_default));
    }

    public string GetBundlePath()
    {
        return GetRemoteConfigValue(GameEnums.RemoteConfig.bundle_path);
    }
    #endregion

    #region ImagesPaths
    public string GetImagesBundlePath()
    {
#if UNITY_IPHONE
        return ImagesBundlePath + "/" + "ios";
#else
        return ImagesBundlePath + "/" + "android";
#endif
    }
    #endregion

    #region Localization
    public string GetLocalizationKey()
    {
        if (Languages.ContainsKey(Application.systemLanguage))
        {
            return Languages[Application.systemLanguage];
        }

        return DefaultLocalizationKey;
    }
    #endregion

    public float CameraTranslateSpeed
    {
        get
        {
            return float.Parse(GetRemoteConfigValue(GameEnums.RemoteConfig.camera_translate_speed), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public int CompleteImagesForUnlockMusic
    {
        get
        {
            return int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfig.complete_images_for_unlock_music));
        }
    }

    public int GetLayer(GameEnums.Layers layer)
    {
        return LayerMask.NameToLayer(Layers[layer]);
    }
}

public class GameDictionaries
{
    [System.Serializable]
    public class RemoteConfigDictionary : SerializableDictionary<GameEnums.RemoteConfig, string>
    {
    }

    [System.Serializable]
    public class LocalizationDictionary : SerializableDictionary<GameEnums.LocalizationKey, string>
    {

    }

    [System.Serializable]
    public class ScenesDictionary : SerializableDictionary<GameEnums.Scenes, string> { }

    [System.Serializable]
    public class PaymentDictionary : SerializableDictionary<GameEnums.PaymentKeys, string> { }

    [System.Serializable]
    public class UserPrefsDictionary : SerializableDictionary<GameEnums.UserPrefsKeys, string> { }

    [System.Serializable]
    public class LanguageDictionary : SerializableDictionary<SystemLanguage, string> { }

    [System.Serializable]
    public class PlacementsDictionary : SerializableDictionary<GameEnums.Placements, string> { }

    [System.Serializable]
    public class LayersDictionary : SerializableDictionary<GameEnums.Layers, string> { }

    [System.Serializable]
    public class SoundsDictionary : SerializableDictionary<GameEnums.Sounds, AudioClip> { }

    [System.Serializable]
    public class EventsDictionary : SerializableDictionary<GameEnums.Events, string> { }
}
