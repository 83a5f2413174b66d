/*
 * Checks the settings menu opened from a returning player's main menu with English as the system
 * language. It covers toggles and how they are saved, the support, sharing and policy buttons, the
 * list of other games, the tutorial, the hidden multi-tap buttons and the vibration rows. Each
 * toggler is reached by field name and shows its state on its own scroll snap: page 0 for on, page
 * 1 for off. OpenSettings presses the menu's settings button and checks that the menu is open
 * before its controls are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void TogglesStartFromTheSettingsAndSoundsOffSilencesTheGame()
    {
        using var game = LanguageTests.AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var settings = OpenSettings(game);
        var sounds = GameSession.Get<object>(settings, "_soundsToggler");
        // Sounds start on, so the snap is on page 0.
        Assert.Equal(0, Snap(sounds).CurrentPage);

        GameSession.Press(sounds, "_button");
        game.Frames(2);
        // One press turns sounds off, moves the snap to page 1 and logs the toggle with
        // enable=False.
        Assert.False(RuntimeGameConfig.Instance.Settings.Sounds);
        Assert.Equal(1, Snap(sounds).CurrentPage);
        Assert.True(game.Logged("[Firebase] LogEvent settings_toggle {item_id=sounds, enable=False}"));

        // The log is cleared so that only sounds after this point count.
        game.Log.Clear();
        GameSession.Press(settings, "_backButton");
        game.StepUntil(() => !settings.gameObject.activeSelf, 5, "the settings to close");
        GameSession.Press(GameSession.Find<UIMainMenu>(), "_settingsButton");
        game.Frames(2);
        Assert.True(settings.HasClose);
        // With sounds off, closing and reopening the menu plays no one-shot sound.
        Assert.False(game.Logged("AudioSource.PlayOneShot"));
    }

    [Fact]
    public void SupportLinksOurGamesAndTutorialOpenFromTheSettings()
    {
        using var game = LanguageTests.AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var settings = OpenSettings(game);
        // Each button is pressed once; every one of them leaves its own log line, checked below.
        foreach (var button in new[] { "_contactUsButton", "_helpCenterButton", "_shareButton", "_policyButton", "_restorePurchasesButton", "_ourAppsButton" })
        {
            GameSession.Press(settings, button);
        }
        Assert.True(game.Logged("[Zendesk] ShowRequestList"));
        Assert.True(game.Logged("[Zendesk] ShowHelpCenter 1000"));
        Assert.True(game.Logged("[NativeShare] Share subject=\"https://example.com/colorbook\" body=\"A calm colouring game:\""));
        Assert.True(game.Logged("Application.OpenURL https://example.com/privacy"));
        Assert.True(game.Logged("Log event: purchases_restored_tapped"));
        Assert.True(game.Logged("Application.OpenURL https://example.com/apps"));

        var badge = GameSession.Get<Text>(settings, "_zendeskMessagesCountText");
        // Firing the message-count signal with 3 must show 3 on the badge and make its parent
        // visible.
        GameSession.Resolve<OnZendeskMessageCountUpdateSignal>().Fire(3);
        Assert.Equal("3", badge.text);
        Assert.True(badge.transform.parent.gameObject.activeSelf);

        var items = GameSession.Get<Dictionary<string, UIOurGameItem>>(GameSession.Find<UIOurGamesList>(), "_items");
        // The other-games list is keyed by game id; the keys are sorted because the dictionary's
        // order is not relied on.
        Assert.Equal(new[] { "dots", "tiles" }, items.Keys.OrderBy(k => k));
        game.StepUntil(() => items.Values.All(i => GameSession.Get<RawImage>(i, "_image").texture != null), 10, "the game icons");
        GameSession.Press(items["tiles"], "_button");
        // Pressing a game tile opens that game's own link.
        Assert.True(game.Logged("Application.OpenURL https://example.com/apps/tile-garden"));

        GameSession.Press(settings, "_tutorialButton");
        game.WaitForScene(GameEnums.Scenes.Compose);
        // The tutorial button opens the tutorial picture, key 1000, in Tutorial view mode.
        Assert.Equal(GameEnums.ImageListMode.Tutorial, RuntimeGameConfig.ViewMode);
        Assert.Equal("1000", RuntimeGameConfig.ImageItemKey);
    }

    [Fact]
    public void TenQuickTapsFlipDebugModeOrClearTheCacheAndReloadTheMenu()
    {
        using var game = LanguageTests.AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var menu = GameSession.Find<UIMainMenu>();
        // Ten presses with no frames between them turn on debug mode and reload the menu.
        Tap(OpenSettings(game), "_developmentModeButton", 10);
        // A reload is detected by a UIMainMenu that differs from the instance held before.
        game.StepUntil(() => GameSession.Find<UIMainMenu>() != null && GameSession.Find<UIMainMenu>() != menu, 10, "the menu to reload");
        Assert.True(DebugModeManager.isDebugBuild);
        Assert.True(game.Logged("DevelopmentMode: True"));

        menu = GameSession.Find<UIMainMenu>();
        game.Frames(2);
        var data = Path.Combine(game.Persistent, "data");
        var settings = OpenSettings(game);
        GameSession.Press(settings, "_contactUsButton");
        // The images data file must exist before clearing, so its removal below shows the effect.
        Assert.True(File.Exists(Path.Combine(data, ImagesModel.FileName)));
        // Contact us stores a user id in PlayerPrefs, which the cache clear must also remove.
        Assert.True(PlayerPrefs.HasKey("ZendeskUserId"));
        // Ten presses on the clear-cache button delete the data file and that preference, then
        // reload the menu.
        Tap(settings, "_clearCache", 10);
        game.StepUntil(() => GameSession.Find<UIMainMenu>() != null && GameSession.Find<UIMainMenu>() != menu, 10, "the menu to reload");
        Assert.False(File.Exists(Path.Combine(data, ImagesModel.FileName)));
        Assert.False(PlayerPrefs.HasKey("ZendeskUserId"));
    }

    [Fact]
    public void TogglesAreSavedWhenTheMenuEndsAndStartFromThemNextTime()
    {
        var persistent = StartTests.ReturningPlayer();
        using (var game = LanguageTests.AtMenu(persistent, SystemLanguage.English))
        {
            var settings = OpenSettings(game);
            foreach (var toggler in new[] { "_soundsToggler", "_musicsToggler", "_oneHandToggler" })
            {
                GameSession.Press(GameSession.Get<object>(settings, toggler), "_button");
            }
            game.Frames(2);
        }
        var file = Path.Combine(persistent, "data", SettingsModel.FileName);
        // The settings file is written once the session has ended, so this polls in 20 ms steps
        // for up to five seconds. If it never appears, the loop still ends and the checks below
        // fail.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!File.Exists(file) && clock.Elapsed.TotalSeconds < 5)
        {
            System.Threading.Thread.Sleep(20);
        }
        using (var game = LanguageTests.AtMenu(persistent, SystemLanguage.English))
        {
            var saved = RuntimeGameConfig.Instance.Settings;
            // Sounds, music and one-hand control were pressed and come back false; vibration on a
            // right tap was untouched and stays true.
            Assert.Equal((false, false, false, true), (saved.Sounds, saved.Musics, saved.OneHandControl, saved.VibrationRight));
            var settings = GameSession.Get<UISettingsMenu>(GameSession.Find<UIMainMenu>(), "_settingsMenu");
            // The togglers start from the saved values without the menu being opened: music is off
            // on page 1, vibration-right is on at page 0.
            Assert.Equal(1, Snap(GameSession.Get<object>(settings, "_musicsToggler")).CurrentPage);
            Assert.Equal(0, Snap(GameSession.Get<object>(settings, "_vibrationRightToggler")).CurrentPage);
        }
    }

    [Fact]
    public void TapsOnTheHiddenButtonCountOnlyWithinThreeSeconds()
    {
        using var game = LanguageTests.AtMenu(StartTests.ReturningPlayer(), SystemLanguage.English);
        var menu = GameSession.Find<UIMainMenu>();
        var settings = OpenSettings(game);
        Tap(settings, "_developmentModeButton", 9);
        var start = Time.time;
        // More than three seconds of game time pass, which ends the counting window for the nine
        // taps.
        game.StepUntil(() => Time.time > start + 3.1f, 10, "three seconds");
        Tap(settings, "_developmentModeButton", 1);
        game.Frames(2);
        Assert.False(DebugModeManager.isDebugBuild);
        // The lone tap after the pause starts a new count, so there is no debug mode and no
        // reload.
        Assert.Same(menu, GameSession.Find<UIMainMenu>());

        Tap(settings, "_developmentModeButton", 9);
        // 1 + 9 = 10 taps within the window turn debug mode on, and it is checked without stepping
        // a frame.
        Assert.True(DebugModeManager.isDebugBuild);
    }

    [Fact]
    public void VibrationRowsShowOnlyWithAVibratorAndVibrationFollowsItsSetting()
    {
        var persistent = StartTests.ReturningPlayer();
        using (var game = LanguageTests.AtMenu(persistent, SystemLanguage.English))
        {
            var settings = GameSession.Get<UISettingsMenu>(GameSession.Find<UIMainMenu>(), "_settingsMenu");
            // Without a vibrator the vibration row is hidden.
            Assert.False(Row(settings, "_vibrationRightToggler").activeSelf);
        }
        // Vibration support is switched on for the second session, and the finally block switches
        // it back off even if a check fails.
        SystemInfo.supportsVibration = true;
        try
        {
            using var game = LanguageTests.AtMenu(persistent, SystemLanguage.English);
            var settings = OpenSettings(game);
            Assert.True(Row(settings, "_vibrationRightToggler").activeSelf);
            // Wrong taps on, right taps off: in a picture only the wrong tap vibrates.
            GameSession.Press(GameSession.Get<object>(settings, "_vibrationWrongToggler"), "_button");
            GameSession.Press(GameSession.Get<object>(settings, "_vibrationRightToggler"), "_button");
            GameSession.Resolve<SceneLoader>().LoadViewer("1001", false);
            InPicture.WaitForPicture(game);
            InPicture.Tap(game, 1);
            // Tap 1 is a wrong tap and vibrates exactly once.
            Assert.Equal(1, Viewer.Sounds(game, "ColoringWrong"));
            Assert.Single(game.Log, l => l == "Handheld.Vibrate");
            InPicture.Tap(game, 0);
            Assert.Equal(1, Viewer.Sounds(game, "ColoringRight"));
            // Tap 0 is a right tap; its sound plays but the vibration count stays at one.
            Assert.Single(game.Log, l => l == "Handheld.Vibrate");
        }
        finally
        {
            SystemInfo.supportsVibration = false;
        }
    }

    private static UISettingsMenu OpenSettings(GameSession game)
    {
        var menu = GameSession.Find<UIMainMenu>();
        var settings = GameSession.Get<UISettingsMenu>(menu, "_settingsMenu");
        GameSession.Press(menu, "_settingsButton");
        game.Frames(2);
        // The menu must be both marked as closable and active before its controls are used.
        Assert.True(settings.HasClose && settings.gameObject.activeSelf);
        return settings;
    }

    private static void Tap(object owner, string field, int times)
    {
        // The presses follow each other with no frames stepped between them.
        for (var i = 0; i < times; i++)
        {
            GameSession.Press(owner, field);
        }
    }

    /// <summary>
    /// The toggler's snap page shows its state: 0 for on, 1 for off.
    /// </summary>
    private static ScrollSnapBase Snap(object toggler) => GameSession.Get<ScrollSnapBase>(toggler, "_scrollSnap");

    /// <summary>
    /// The row is the parent of the toggler's button, the object shown or hidden as a whole.
    /// </summary>
    private static GameObject Row(UISettingsMenu settings, string toggler) => GameSession.Get<Button>(GameSession.Get<object>(settings, toggler), "_button").transform.parent.gameObject;

}
