using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UnityEngine.Purchasing;
using Zenject;

/// <summary>Steps of a player in a picture opened from the menu (boosters, continue/restart, replay, camera).</summary>
public static class InPicture
{
    /// <summary>A later start of a copy of a player past the first start, with the picture opened from the menu.</summary>
    public static GameSession Open(string key)
    {
        var game = new GameSession(StartTests.ReturningPlayer());
        game.WaitForScene(GameEnums.Scenes.Menu);
        Resolve<SceneLoader>().LoadViewer(key, false);
        WaitForPicture(game);
        return game;
    }

    public static void WaitForPicture(GameSession game)
    {
        game.WaitForScene(GameEnums.Scenes.Compose);
        game.StepUntil(() => !UISplashScreen.Instance.gameObject.activeSelf && GameSession.Find<AssetImage>() != null, 10, "the picture");
        game.Frames(30);
    }

    public static T Resolve<T>() => GameSession.Find<SceneContext>().Container.Resolve<T>();
    public static AssetImage Asset => GameSession.Find<AssetImage>();
    public static string Used => string.Concat(Asset.GetImages().Select(i => i.IsUsed ? "1" : "0"));
    public static string Current => GameSession.Get<LayerSymbolItem>(Resolve<ViewerManager>(), "_currentSymbol")?.Key;
    public static UIMagicItem Wand => UnityEngine.Object.FindObjectsOfType<UIMagicItem>().First(m => !(m is UIMagicAllInItem));
    public static UIMagicAllInItem AllIn => GameSession.Find<UIMagicAllInItem>();
    public static string Count(UIMagicItem item) => GameSession.Get<Text>(item, "_countText").text;
    public static void Press(object owner, string field) => GameSession.Get<Button>(owner, field).onClick.Invoke();

    /// <summary>A finger's tap on a region: down, then up a frame later, then time for the fill.</summary>
    public static void Tap(GameSession game, int region)
    {
        var pos = (Vector2)Camera.main.WorldToScreenPoint(Asset.GetImages()[region].GetComponent<Collider>().bounds.center);
        Input.SetMousePosition(pos);
        Input.SetMouseButtonDown(0, pos);
        game.Frames(1);
        Input.SetMouseButtonUp(0, pos);
        game.Frames(60);
    }

    public static void UseWand(GameSession game, int region)
    {
        Press(Wand, "_button");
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
            Assert.Equal("3", InPicture.Count(InPicture.Wand));
            InPicture.UseWand(game, 0);
            Assert.Equal("100100", InPicture.Used);
            Assert.Equal("2", InPicture.Count(InPicture.Wand));

            var allIn = InPicture.AllIn;
            var dialog = GameSession.Get<UnityEngine.UI.Extensions.ScrollSnapBase>(allIn, "_scrollSnap");
            InPicture.Press(allIn, "_button");
            game.Frames(2);
            Assert.Equal(0, dialog.CurrentPage);
            InPicture.Press(allIn, "_cancelButton");
            game.Frames(2);
            Assert.Equal(1, dialog.CurrentPage);
            Assert.Equal("3", InPicture.Count(allIn));
            Assert.Equal("100100", InPicture.Used);

            InPicture.Press(allIn, "_button");
            game.Frames(2);
            InPicture.Press(allIn, "_confirmButton");
            game.StepUntil(() => InPicture.Used == "111111", 5, "all regions");
            Assert.Equal("2", InPicture.Count(allIn));
        }
        using (var game = new GameSession(persistent))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            var saved = InPicture.Resolve<RuntimeGameConfig>().MagicItems;
            Assert.Equal(2u, saved[GameEnums.Symboltems.MagicWard]);
            Assert.Equal(2u, saved[GameEnums.Symboltems.AllIn]);
        }
    }

    [Fact]
    public void WithNoneLeftOfflineSaysSoOnlineOffersThePaywallAndASubscriberUsesThemFreely()
    {
        using var game = InPicture.Open("1003");
        InPicture.UseWand(game, 0);
        InPicture.UseWand(game, 1);
        InPicture.UseWand(game, 2);
        Assert.Equal("111110", InPicture.Used);
        Assert.Equal("0", InPicture.Count(InPicture.Wand));
        Assert.Equal(0u, InPicture.Resolve<RuntimeGameConfig>().MagicItems[GameEnums.Symboltems.MagicWard]);
        var selected = InPicture.Current;

        Application.internetReachability = NetworkReachability.NotReachable;
        InPicture.Press(InPicture.Wand, "_button");
        Assert.True(game.Logged("[MNPopup] \"No connection\": \"Connect to get more items.\""));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        game.StepUntil(() => InPicture.Resolve<IAPManager>().GetProductInfo(GameEnums.PaymentKeys.Paid1Year) != null, 10, "the store");
        var paywall = InPicture.Resolve<UIPaidBanner>();
        Assert.False(paywall.gameObject.activeSelf);
        InPicture.Press(InPicture.Wand, "_button");
        game.Frames(2);
        Assert.True(paywall.gameObject.activeSelf);
        Assert.Equal(selected, InPicture.Current);

        StandInStore.PayNextPurchase();
        GameSession.Get<List<UIPaidBanner.Banner>>(paywall, "_banners")[0].Buttons.Single(b => b.Key == GameEnums.PaymentKeys.Paid1Year).Button.onClick.Invoke();
        game.StepUntil(() => InPicture.Resolve<IAPManager>().HasSubscription(), 5, "the subscription");
        InPicture.UseWand(game, 5);
        Assert.Equal("111111", InPicture.Used);
        Assert.Equal(0u, InPicture.Resolve<RuntimeGameConfig>().MagicItems[GameEnums.Symboltems.MagicWard]);
    }
}
