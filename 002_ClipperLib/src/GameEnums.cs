/*
 * Groups the program's shared enumerations as nested types of one class, each backed by a byte, so
 * every member must fit in 0 to 255. Each value is either set explicitly or counted on from the
 * member before it, so inserting or reordering a member shifts every implicit value after it. The
 * class itself holds no state; only its nested enums carry meaning.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

[Serializable]
public class GameEnums  {
    public GameEnums() { }

    /// <summary>
    /// Implicit values run from 0, so None is 0, which is also the default value of an unset field
    /// of this type.
    /// </summary>
    public enum DatabaseStatus : byte
    { None, Offline, Connectivity, Connected };


    public enum AuthStatus : byte
    { None, Offline, Anonymous };


    public enum Layers : byte
    { UI, Meshes, Default };

    /// <summary>
    /// Value 1 is skipped, so Viewer is 2, ProjectList 3 and ImageList 4; the rest follow from 5.
    /// </summary>
    public enum Scenes : byte
    { Initialize, Viewer = 2, ProjectList, ImageList, Home, Menu, ImagesMenu, Compose, UI };


    public enum Symboltems : byte
    { Symbol, MagicWard, AllIn };

    /// <summary>
    /// Counting starts at 1, so the default value 0 of this type has no name; Collections is 2 and
    /// NewImages 7.
    /// </summary>
    public enum ImageListMode : byte
    { Categories = 1, Collections, WorkHistory, Tutorial, Images, OurGames, NewImages };

    /// <summary>
    /// Coloring is 1, Continue 2 and Restart 3, leaving 0 unnamed here too.
    /// </summary>
    public enum ImageColoringMode : byte
    { Coloring = 1, Continue, Restart };


    /// <summary>
    /// ThumbsUp jumps to 20 after Switcher at 9, so Applause is 21 and UiButton 22.
    /// </summary>
    public enum Sounds : byte
    { Button = 1, SelectItem, SelectBuster, ColoringRight, ColoringWrong, OpenImage, CompleteColoring, PremiumSuccess, Switcher, ThumbsUp = 20, Applause, UiButton, ClickSound, CloseSound, PressButton, UI_Click2, ButtonOpen, MagicItemSelection, Symbol, Exiting, Interface_Tap_Soft_Med_In_With_Soft_Swell };


    /// <summary>
    /// Implicit members count on from the last explicit one. The first ten run 0 to 9,
    /// db_localization is 11, db_categories 13 and db_images 14, and db_paid_items 17 leads on to
    /// db_events at 24. No two members share a value.
    /// </summary>
    public enum RemoteConfig : byte
    {
        bundle_path, image_assets_names, localization_key, screenshots_path, screenshots_default, screenshots_user, camera_translate_speed, sharing_url, storage_musics, complete_images_for_unlock_music, tutorial_image = 51, link_privacy_policy = 52, mail_support = 55,
        db_localization = 11, db_categories = 13, db_images, db_paid_items = 17, db_timestamp, db_musics, db_versions, db_our_games, db_servers, db_collections, db_events
    };




    /// <summary>
    /// Values start at 1, and 12 is skipped because GoToTheGallery is set to 13 right after
    /// Continue at 11. Every later member counts on from there and stays within the byte range.
    /// </summary>
    public enum LocalizationKey : byte
    { WorkHistory = 1, Gallery, Categories, Collections, PremiumAccessTitle, PremiumAccessText, NoThanks, SubscriptionTitle, SubscriptionText, StartOver, Continue, GoToTheGallery = 13, Ok, NextImage, SharingText, SharingSubject, SharingSharing, SharingImageDone, SharingImageFinish, SharingImageSave, SharingImageStarted, SeeAll, FreeTrialTitle, FreeTrialDescription, Locked, TryForFreeTitle, TryForFreeDescripiton, Title, Description, OpenNewSound, SecretsSoundTitle, SecretsSoundUnlockText, OpenAllSounds, TutorialZoomIn, TutorialZoomOut, TutorialSymbolSelect, TutorialSymbolAction, TutorialMagicwardSelect, TutorialMagicwardAction, TutorialAllinSelect, TutorialAllinAction, Settings, SettingsVibration, SettingsVibrationRight, SettingsVibrationWrong, SettingsSounds, SettingsContactUs, SettingsTutorial, SettingsShare, SettingsPrivacyPolicy, SettingsRestorePurchases, SettingsOurGames, RewardAd, BuySubscription, Loading, subscription_successful, subscription_error, free_trial_button, free_7_days, subscription_error_description, subscription_successful_button, subscription_error_button, contact_us_subject, contact_us_text, yes_button, no_button, restart_confirm, close_tutorial, tutorial_step, subscription_text_oneline, settings_one_hand, settings_help_center, close_help_center, rate_us_title, rate_us_message, rate_us_ok_button, rate_us_remind_button, rate_us_decline_button, all_in_confirm, reward_video_not_found, get_premium_image_for_free_text, get_premium_image_for_free_button, error_message_title, error_message_cantload, new_images, check_internet_title, check_internet_text, settings_musics,
    relaxsubscription,
    springsubscription,
    BuyFromStoreButtonLabel, FileLoadErrorPopupTitle, FileLoadErrorPopupMessage, IMAGELIST_DOWNLOAD_IMAGE_ERROR_TITLE, IMAGELIST_DOWNLOAD_IMAGE_ERROR_CONTENT, MAIN_MYWORKS, MAIN_NEW_PREVIEW, NoInternet, NoInternet_Message, NommanetNoConnectionTitle, NommanetNoConnectionInfo, POPUP_TITLE_MAGIC_ITEM_NO_INTERNET, POPUP_MAGIC_ITEM_NO_INTERNET, POPUP_TITLE_NO_INTERNET, POPUP_NO_INTERNET, ShareImageTitle, ShareImageContent, SharingCancel, SharingSucceed, SharingCompleteImage, SharingResult, Zendesk_FAQId, share_text, store_link
    };

    /// <summary>
    /// avg_time follows the explicit 3, so it is 4.
    /// </summary>
    public enum Events : byte
    { avg_inter_shown = 1, avg_reward_success = 2, avg_ad_shown = 3, avg_time, 
    };

    /// <summary>
    /// Free7Days starts at 2, giving Paid1Week 3, Paid1Month 4 and Paid1Year 5; 0 and 1 are
    /// unnamed.
    /// </summary>
    public enum PaymentKeys : byte
    {  Free7Days = 2, Paid1Week, Paid1Month, Paid1Year, 
    };

    /// <summary>
    /// UserId is 1, and the list counts on to AskedFreeTrial at 10.
    /// </summary>
    public enum UserPrefsKeys : byte
    {  UserId = 1, LocalizationKey, FirstStart, DisableRateUs, ZendeskMessagesCount, ZendeskPrevMessagesCount, ZendeskUserId, RateShow, ShowInterstitial, AskedFreeTrial
    };

    /// <summary>
    /// Each value is the number of back presses that BackButtonManager.AddAction waits for.
    /// </summary>
    public enum BackButtonPriority : byte
    { UISettingsMenu = 1 };

    /// <summary>
    /// The phone and tablet placements take 0 to 9, and the iphone and ipad ones take 10 to 19 in
    /// the same order, so Banner_iphone is Banner_phone plus 10.
    /// </summary>
    public enum Placements : byte { Banner_phone,
        Banner_tablet,
        InterGameStart_phone,
        InterGameStart_tablet,
        InterGameLeft_phone,
        InterGameLeft_tablet,
        InterTap_phone,
        InterTap_tablet,
        Rewarded_phone,
        Rewarded_tablet,
        Banner_iphone,
        Banner_ipad,
        InterGameStart_iphone,
        InterGameStart_ipad,
        InterGameLeft_iphone,
        InterGameLeft_ipad,
        InterTap_iphone,
        InterTap_ipad,
        Rewarded_iphone,
        Rewarded_ipad
    }


    /// <summary>
    /// Members run 0 to 9 in listed order, with Initialize at 0 and Symbol2Select last at 9.
    /// </summary>
    public enum TutorialAction : byte
    {
        Initialize, ZoomIn, ZoomOut, SymbolSelect, SymbolAction, MagicWardSelect, MagicWardAction, AllInSelect, AllInAction, Symbol2Select
    };
}
