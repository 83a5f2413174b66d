/*
 * Checks the texts and layout shown for the system language, and the back-key and back-button
 * handling. AtMenu builds a session without booting, sets the system language and marks the
 * free-trial offer as already asked, then boots and waits for a scene; Escape simulates the back
 * key. The language tests read category names, popup log lines, tutorial hints and the paywall.
 * The back tests drive BackButtonManager through the key, menu buttons and a UIPressBackToClose
 * built at runtime, and check Player.IsQuitRequested and whether panels are open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanguageTests
{
    [Fact]
    public void MenuTextsFollowTheSystemLanguage()
    {
        // Both sessions use the same returning player's folder, so only the language differs. The
        // Arabic one must not keep any English category name.
        var persistent = StartTests.ReturningPlayer();
        using (var game = AtMenu(persistent, SystemLanguage.English))
        {
            Assert.Contains("Garden", CategoryNames());
        }
        using (var game = AtMenu(persistent, SystemLanguage.Arabic))
        {
            Assert.Contains("الحديقة", CategoryNames());
            Assert.DoesNotContain("Garden", CategoryNames());
        }
    }

    [Fact]
    public void BackKeyClosesTheOpenPanelThenTwoQuickBackButtonPressesQuit()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var menu = GameSession.Find<UIMainMenu>();
        var settings = GameSession.Get<UISettingsMenu>(menu, "_settingsMenu");
        GameSession.Press(menu, "_settingsButton");
        game.Frames(2);
        // With the settings open, the first back key only closes them.
        Escape(game);
        Assert.False(settings.HasClose);
        Assert.False(Player.IsQuitRequested);

        // One press at the menu followed by more than 1.1 s without another does not quit.
        Escape(game);
        var start = Time.time;
        game.StepUntil(() => Time.time > start + 1.1f, 5, "the press timeout");
        Assert.False(Player.IsQuitRequested);
        // Two quick back-button presses quit; the second is checked without running a frame.
        GameSession.Press(menu, "_backButton");
        game.Frames(2);
        Assert.False(Player.IsQuitRequested);
        GameSession.Press(menu, "_backButton");
        Assert.True(Player.IsQuitRequested);
    }

    [Fact]
    public void ABackButtonNeedingTwoPressesCountsThemAgainAfterItsAction()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var menu = GameSession.Find<UIMainMenu>();
        var settings = GameSession.Get<UISettingsMenu>(menu, "_settingsMenu");
        // A scene's back button that closes the settings on two quick presses.
        var closer = new GameObject("BackToClose").AddComponent<UIPressBackToClose>();
        // Built at runtime, so it is injected from the scene's container by hand.
        GameSession.Find<Zenject.SceneContext>().Container.Inject(closer);
        // The press count is a private field declared on UIPressBackToAction, so it is looked up
        // on that type. A value of 2 makes the button act on the second quick press.
        typeof(UIPressBackToAction).GetField("_countClickToAction", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(closer, 2);
        typeof(UIPressBackToClose).GetField("_panel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(closer, settings.gameObject);
        GameSession.Press(menu, "_settingsButton");
        game.Frames(2);
        GameSession.Press(closer, "_button");
        GameSession.Press(closer, "_button");
        var start = Time.time;
        game.StepUntil(() => Time.time > start + 1.1f, 5, "the press timeout");
        // The two quick presses closed the settings.
        Assert.False(settings.HasClose);

        GameSession.Press(menu, "_settingsButton");
        game.Frames(2);
        // After the action the count starts again, so one press followed by the timeout leaves the
        // reopened settings open.
        GameSession.Press(closer, "_button");
        start = Time.time;
        game.StepUntil(() => Time.time > start + 1.1f, 5, "the press timeout");
        Assert.True(settings.HasClose);
    }

    [Fact]
    public void TwoQuickBackKeyPressesOnTheMenuQuit()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        Escape(game);
        Assert.False(Player.IsQuitRequested);
        // Two back keys two frames apart are quick enough to quit.
        Escape(game);
        Assert.True(Player.IsQuitRequested);
    }

    [Fact]
    public void BackKeyInThePicturesListGoesBackToTheMenu()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        // See all loads the pictures scene, and the back key returns to the menu scene.
        GameSession.Press(GameSession.Get<UINewImagesList>(GameSession.Find<UIMainMenu>(), "_newImageList"), "_seeAllButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        Escape(game);
        game.WaitForScene(GameEnums.Scenes.Menu);
    }

    [Fact]
    public void PopupsShowTheirTextsInTheLanguage()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.Arabic);
        var list = GameSession.Get<UINewImagesList>(GameSession.Find<UIMainMenu>(), "_newImageList");
        var premium = GameSession.Get<Dictionary<string, UIImageItem>>(list, "_items").Values
            .First(i => GameSession.Get<KeyValuePair<string, ImageModel>>(i, "_imageItem").Value.Premium);
        // With the network off, pressing a premium picture shows the no-connection popup. Both
        // popups are checked through their logged titles, messages and buttons in Arabic.
        Application.internetReachability = NetworkReachability.NotReachable;
        GameSession.Press(premium, "_button");
        Assert.True(game.Logged("[MNPopup] \"لا يوجد اتصال\": \"اتصل بالإنترنت لفتح هذه الصورة.\" buttons [حسنًا]"));

        GameSession.Resolve<NativePopupManager>().ShowRate();
        Assert.True(game.Logged("[MNRateUsPopup] \"هل تستمتع باللعبة؟\": \"يرجى تقييمنا.\" buttons [قيّم الآن, لاحقًا, لا، شكرًا]"));
    }

    [Fact]
    public void AnUnknownLanguageUsesTheDefaultLocaleAndAMissingTextFallsBack()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.French);
        var localization = GameSession.Resolve<LocalizationManager>();
        // French has no locale of its own, so the default en is used and category names stay
        // English.
        Assert.Equal("en", localization.GetLocale());
        Assert.Contains("Garden", CategoryNames());

        Application.systemLanguage = SystemLanguage.Arabic;
        // The Arabic entry for Ok is removed from the runtime tables, yet its value still comes
        // back as OK. A key with no entry at all returns the key itself.
        RuntimeGameConfig.Instance.Localization.GetLocalization("ar").Remove("Ok");
        Assert.Equal("OK", localization.GetValue(GameEnums.LocalizationKey.Ok));
        Assert.Equal("no_such_text", localization.GetValue("no_such_text"));
    }

    [Theory]
    [InlineData(SystemLanguage.Arabic, true, "باعد بين إصبعين للتكبير", "ابدأ التجربة المجانية")]
    [InlineData(SystemLanguage.English, false, "Spread two fingers to zoom in", "Start free trial")]
    public void TheTutorialHintsAndThePaywallShowTheLanguageAndRightToLeftMirrorsThem(SystemLanguage language, bool mirrored, string zoomIn, string freeTrial)
    {
        // A null folder gives a new player, who reaches the compose scene with the tutorial hints.
        using (var game = AtMenu(null, language, GameEnums.Scenes.Compose))
        {
            var caption = GameObject.Find("Hint1").transform.Find("Caption");
            var rect = (RectTransform)caption;
            Assert.Equal(zoomIn, caption.GetComponent<Text>().text);
            // Right-to-left puts the caption's horizontal anchors and pivot at 1 and aligns it
            // right; left-to-right keeps them at 0 and aligns left. No UILocalizationPivot
            // component is left on the caption either way.
            Assert.Equal(mirrored ? (1f, 1f, 1f) : (0f, 0f, 0f), (rect.anchorMin.x, rect.anchorMax.x, rect.pivot.x), new Near());
            Assert.Equal(mirrored ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft, caption.GetComponent<Text>().alignment);
            Assert.Null(caption.GetComponent<UILocalizationPivot>());
        }
        using (var game = AtMenu(StartTests.ReturningPlayer(), language))
        {
            // OpenPaywall from SubscriptionTests opens the paid banner, and the free-trial
            // button's name is read after two more frames.
            var banner = GameSession.Get<List<UIPaidBanner.Banner>>(SubscriptionTests.OpenPaywall(game), "_banners")[0];
            var name = banner.Buttons.Single(b => b.Key == GameEnums.PaymentKeys.Free7Days).NameText;
            game.Frames(2);
            Assert.Equal(freeTrial, name.text);
            Assert.Equal(mirrored ? TextAnchor.UpperRight : TextAnchor.UpperLeft, name.alignment);
            // The terms text must carry the price and link tags for both the terms and the privacy
            // pages.
            var terms = banner.Parent.transform.Find("Terms").GetComponent<Text>().text;
            Assert.Contains("$4.99", terms);
            Assert.Contains("<a href=https://example.com/terms>", terms);
            Assert.Contains("<a href=https://example.com/privacy>", terms);
        }
    }

    [Fact]
    public void OnlyTheTopBackActionRunsAndTheMenusOwnIsNeverRemoved()
    {
        using var game = AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var back = GameSession.Resolve<BackButtonManager>();
        var runs = new List<string>();
        object lower = new object(), upper = new object();
        // Only the action added last runs on the back key. The earlier one, added with a third
        // argument of 2, does not run.
        back.AddAction(() => runs.Add("lower"), lower, 2);
        back.AddAction(() => runs.Add("upper"), upper);
        Escape(game);
        Assert.Equal(new[] { "upper" }, runs);

        back.RemoveAction(lower);
        // Removing the menu's own back object is ignored, so it stays registered.
        back.RemoveAction(GameSession.Get<object>(GameSession.Find<UIMainMenu>(), "_backObject"));
        Assert.True(back.HasAction(GameSession.Get<object>(GameSession.Find<UIMainMenu>(), "_backObject")));
    }

    [Fact]
    public void BackWhileLoadingQuits()
    {
        // Booted but not waiting for any scene, so the key arrives while the game is still
        // loading.
        using var game = new GameSession();
        Escape(game);
        Assert.True(Player.IsQuitRequested);
    }

    private sealed class Near : IEqualityComparer<(float, float, float)>
    {
        /// <summary>
        /// Each of the three parts may differ by less than 1e-4.
        /// </summary>
        public bool Equals((float, float, float) a, (float, float, float) b) =>
            Mathf.Abs(a.Item1 - b.Item1) < 1e-4f && Mathf.Abs(a.Item2 - b.Item2) < 1e-4f && Mathf.Abs(a.Item3 - b.Item3) < 1e-4f;

        /// <summary>
        /// A constant hash puts every tuple in one bucket, so equality always falls to the tolerant
        /// Equals.
        /// </summary>
        public int GetHashCode((float, float, float) v) => 0;
    }

    /// <summary>A start of the player's folder (a new one when null) in this system language, up to the scene.</summary>
    internal static GameSession AtMenu(string persistent, SystemLanguage language, GameEnums.Scenes scene = GameEnums.Scenes.Menu)
    {
        // Not booted yet, so the language and the preference below are in place when the game
        // starts.
        var game = new GameSession(persistent, boot: false);
        Application.systemLanguage = language;
        // A player who was already offered the free trial, so its banner does not take the back key.
        PlayerPrefs.SetInt("AskedFreeTrial", 1);
        Program.Boot(game.Server);
        game.WaitForScene(scene);
        return game;
    }

    /// <summary>
    /// Reads the displayed name of every category item in the scene.
    /// </summary>
    private static List<string> CategoryNames() =>
        Object.FindObjectsOfType<UICollectionItem>().Select(i => GameSession.Get<Text>(i, "_nameText").text).ToList();

    private static void Escape(GameSession game)
    {
        // Two frames run after the key is pressed, before the caller checks anything.
        Input.SetKeyDown(KeyCode.Escape);
        game.Frames(2);
    }

}
