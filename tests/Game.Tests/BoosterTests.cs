/*
 * Plays a returning player through a picture opened from the menu: InPicture holds the shared
 * steps and BoosterTests checks how boosters fill regions and spend saved counts. Viewer.Used has
 * one character per region, 1 once that region is filled, and saved counts are checked again in a
 * later start that uses the same Persistent value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UnityEngine.Purchasing;

/// <summary>Steps of a player in a picture opened from the menu (boosters, continue/restart, replay, camera).</summary>
public static class InPicture
{
    /// <summary>
    /// A later start of a player past the first start (a copy, unless `persistent` is given), from `server`
    /// if given, with the picture opened from the menu; `before` may change the saved data in the menu.
    /// </summary>
    public static GameSession Open(string key, string persistent = null, string server = null, Action<RuntimeGameConfig> before = null)
    {
        // The session is made with boot: false and booted here, so a given server can be used in
        // place of the session's own.
        var game = new GameSession(persistent ?? StartTests.ReturningPlayer(), boot: false);
        Program.Boot(server ?? game.Server);
        game.WaitForScene(GameEnums.Scenes.Menu);
        // before runs in the menu, before the picture is loaded, so whatever it changes is already
        // in place for the picture.
        before?.Invoke(GameSession.Resolve<RuntimeGameConfig>());
        GameSession.Resolve<SceneLoader>().LoadViewer(key, false);
        WaitForPicture(game);
        return game;
    }

    public static void WaitForPicture(GameSession game)
    {
        game.WaitForScene(GameEnums.Scenes.Compose);
        // The picture counts as ready once the splash screen is hidden and an AssetImage exists;
        // thirty more frames pass before any tap.
        game.StepUntil(() => !UISplashScreen.Instance.gameObject.activeSelf && GameSession.Find<AssetImage>() != null, 10, "the picture");
        game.Frames(30);
    }

    /// <summary>A finger's tap on a region: down, then up a frame later, then time for the fill.</summary>
    public static void Tap(GameSession game, int region)
    {
        Viewer.Tap(game, Viewer.Region(region).GetComponent<Collider>().bounds.center);
        game.Frames(59);
    }

    public static void UseWand(GameSession game, int region)
    {
        GameSession.Press(Viewer.Wand, "_button");
        game.Frames(2);
        Tap(game, region);
    }
}

public class BoosterTests
{
    // picture_a (1003): regions 0..5 with keys 1 2 3 1 3 4.
    [Fact]
    public void TheWandAndAllInFillAndSpendTheSavedCounts()
    {
        string persistent;
        using (var game = InPicture.Open("1003"))
        {
            persistent = game.Persistent;
            Assert.Equal("3", Viewer.Count(Viewer.Wand));
            // Region 0 has key 1, which region 3 shares, so one wand fills both, giving 100100,
            // and the count drops from 3 to 2.
            InPicture.UseWand(game, 0);
            Assert.Equal("100100", Viewer.Used);
            Assert.Equal("2", Viewer.Count(Viewer.Wand));

            var allIn = Viewer.AllIn;
            var dialog = GameSession.Get<UnityEngine.UI.Extensions.ScrollSnapBase>(allIn, "_scrollSnap");
            // Pressing All In shows the dialog's first page; cancelling moves it to page 1 and
            // spends nothing, so the count and the filled regions stay as they were.
            GameSession.Press(allIn, "_button");
            game.Frames(2);
            Assert.Equal(0, dialog.CurrentPage);
            GameSession.Press(allIn, "_cancelButton");
            game.Frames(2);
            Assert.Equal(1, dialog.CurrentPage);
            Assert.Equal("3", Viewer.Count(allIn));
            Assert.Equal("100100", Viewer.Used);

            GameSession.Press(allIn, "_button");
            game.Frames(2);
            GameSession.Press(allIn, "_confirmButton");
            // Confirming fills every remaining region and spends one All In, from 3 to 2.
            game.StepUntil(() => Viewer.Used == "111111", 5, "all regions");
            Assert.Equal("2", Viewer.Count(allIn));
        }
        using (var game = new GameSession(persistent))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            var saved = GameSession.Resolve<RuntimeGameConfig>().MagicItems;
            Assert.Equal(2u, saved[GameEnums.Symboltems.MagicWard]);
            Assert.Equal(2u, saved[GameEnums.Symboltems.AllIn]);
        }
    }

    [Fact]
    public void WithNoneLeftOfflineSaysSoOnlineOffersThePaywallAndASubscriberUsesThemFreely()
    {
        using var game = InPicture.Open("1003");
        // Wands on regions 0, 1 and 2 (keys 1, 2, 3) fill regions 0 and 3, then 1, then 2 and 4,
        // leaving only region 5 (key 4): 111110, with no wands left.
        InPicture.UseWand(game, 0);
        InPicture.UseWand(game, 1);
        InPicture.UseWand(game, 2);
        Assert.Equal("111110", Viewer.Used);
        Assert.Equal("0", Viewer.Count(Viewer.Wand));
        Assert.Equal(0u, GameSession.Resolve<RuntimeGameConfig>().MagicItems[GameEnums.Symboltems.MagicWard]);
        var selected = Viewer.Current;

        Application.internetReachability = NetworkReachability.NotReachable;
        GameSession.Press(Viewer.Wand, "_button");
        Assert.True(game.Logged("[MNPopup] \"No connection\": \"Connect to get more items.\""));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        // The wand is pressed again only after the store has logged its initialization; the
        // paywall must then appear, and the selected region must not change.
        game.StepUntil(() => game.Logged("OnInitialized: PASS"), 10, "the store");
        var paywall = GameSession.Resolve<UIPaidBanner>();
        Assert.False(paywall.gameObject.activeSelf);
        GameSession.Press(Viewer.Wand, "_button");
        game.Frames(2);
        Assert.True(paywall.gameObject.activeSelf);
        Assert.Equal(selected, Viewer.Current);

        // The next purchase is paid and the first banner's one-year button is clicked; once the
        // subscription is active, the wand fills region 5 while the saved count stays 0.
        StandInStore.PayNextPurchase();
        GameSession.Get<List<UIPaidBanner.Banner>>(paywall, "_banners")[0].Buttons.Single(b => b.Key == GameEnums.PaymentKeys.Paid1Year).Button.onClick.Invoke();
        game.StepUntil(() => GameSession.Resolve<IAPManager>().HasSubscription(), 5, "the subscription");
        InPicture.UseWand(game, 5);
        Assert.Equal("111111", Viewer.Used);
        Assert.Equal(0u, GameSession.Resolve<RuntimeGameConfig>().MagicItems[GameEnums.Symboltems.MagicWard]);
    }
}
