/*
 * Drives the game's subscription screens through a booted session and StandInStore. A purchase
 * ends on the result banner's error page unless StandInStore.PayNextPurchase was called first. A
 * successful purchase is recorded in RuntimeGameConfig.Subscriptions and unlocks paid content.
 * OpenPaywall reaches the unlock-all paywall through a picture's music menu, while Opened and
 * ResultPage wait for a banner and its page. Offline shifts a saved subscription's start and
 * restarts without network, so its expiry is judged from the saved record alone. Ads are checked
 * only through the Appodeal and Firebase lines the session logs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The paywall, the purchase result, the free-trial offers and the ads, against the stand-in store.</summary>
public class SubscriptionTests
{
    /// <summary>Opens a picture and, in its music menu, the unlock-all paywall.</summary>
    internal static UIPaidBanner OpenPaywall(GameSession game)
    {
        GameSession.Find<SceneLoader>().LoadViewer("1002", false);
        game.WaitForScene(GameEnums.Scenes.Compose);
        // Waits for the store to log its initialisation before any purchase screen is opened.
        game.StepUntil(() => game.Logged("OnInitialized: PASS"), 10, "the store");
        var music = GameSession.Find<UIMusicMenu>();
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_musicButton");
        // Page 1 of the music menu's scroll snap is its track list, where the open-all button
        // sits.
        game.StepUntil(() => GameSession.Get<ScrollSnapBase>(music, "_scrollSnap").CurrentPage == 1, 5, "the track list");
        GameSession.Press(music, "_openAllButton");
        var paywall = UIPaidBanner.Instance;
        game.StepUntil(() => Opened(paywall), 5, "the paywall");
        return paywall;
    }

    /// <summary>
    /// A banner counts as open only when it is active in the hierarchy and its _currentStatus is
    /// true; being active alone is not enough.
    /// </summary>
    private static bool Opened(UIScrollSnapBanner banner) =>
        banner.gameObject.activeInHierarchy && GameSession.Get<bool>(banner, "_currentStatus");

    /// <summary>Waits for the purchase result to open on the page (panel) that the store's answer shows.</summary>
    private static UISubscriptionResultBanner ResultPage(GameSession game, string panel)
    {
        var result = UISubscriptionResultBanner.Instance;
        // panel names the result banner's page field, such as _succcessfulPanel or _errorPanel,
        // spelled as in the banner.
        game.StepUntil(() => Opened(result) && GameSession.Get<GameObject>(result, panel).activeSelf, 5, "the result page " + panel);
        return result;
    }

    private static UIPaidBanner.Banner.BuyButton BuyButton(UIPaidBanner paywall, GameEnums.PaymentKeys key) =>
        GameSession.Get<System.Collections.Generic.List<UIPaidBanner.Banner>>(paywall, "_banners")[0].Buttons.Single(b => b.Key == key);

    [Fact]
    public void ThePaywallOnScreenShowsThePaidItemsTheUnpaidStoreShowsTheErrorPageAndUnlocksNothing()
    {
        using (var game = MenuTests.Menu())
        {
            var paywall = OpenPaywall(game);
            var adSpace = GameSession.Find<UIAdsBanner>();
            var month = BuyButton(paywall, GameEnums.PaymentKeys.Paid1Month);
            // The button must sit under the paywall and be active, not merely be listed.
            Assert.True(month.Button.transform.IsChildOf(paywall.transform) && month.Button.gameObject.activeInHierarchy);
            Assert.Equal("Monthly", month.NameText.text);
            Assert.Equal("$4.99", month.PriceText.text);
            Assert.True(game.Logged("[Firebase] LogEvent Subscr_opened {window_id=paid_banner}"));
            // The ad space stays for a non-subscriber, its background hidden while the paywall shows.
            Assert.True(adSpace.gameObject.activeInHierarchy);
            Assert.False(GameSession.Get<Image>(adSpace, "_backgroundImage").enabled);
            // No PayNextPurchase was called, so this purchase is declined.
            month.Button.onClick.Invoke();
            var result = ResultPage(game, "_errorPanel");
            Assert.False(GameSession.Get<GameObject>(result, "_succcessfulPanel").activeSelf);
            Assert.False(GameSession.Resolve<IAPManager>().HasSubscription());
            // After a failed purchase nothing is recorded and every track stays locked.
            Assert.Empty(GameSession.Resolve<RuntimeGameConfig>().Subscriptions);
            Assert.All(UnityEngine.Object.FindObjectsOfType<UIMusicItem>(), i => Assert.Equal(UIMusicItem.Status.Locked, i.CurrentStatus));
        }
    }

    [Fact]
    public void APaidYearShowsTheSuccessPageRecordsTheSubscriptionAndUnlocksTheTracks()
    {
        using (var game = MenuTests.Menu())
        {
            var paywall = OpenPaywall(game);
            // Called before the click, so this purchase succeeds.
            StandInStore.PayNextPurchase();
            BuyButton(paywall, GameEnums.PaymentKeys.Paid1Year).Button.onClick.Invoke();
            var result = ResultPage(game, "_succcessfulPanel");
            var iap = GameSession.Resolve<IAPManager>();
            Assert.True(iap.HasSubscription());
            var saved = GameSession.Resolve<RuntimeGameConfig>().Subscriptions["paid_1_year"];
            // The expiry is Timestamp plus Time seconds; for a year bought now it must fall in the
            // last minute before one year from now.
            Assert.InRange(saved.Timestamp.AddSeconds(saved.Time), DateTime.UtcNow.AddYears(1).AddMinutes(-1), DateTime.UtcNow.AddYears(1));

            GameSession.Press(result, "_successfulButton");
            game.StepUntil(() => !paywall.gameObject.activeSelf, 5, "the paywall to hide");
            // The ad banner is removed once the player subscribes.
            Assert.Null(GameSession.Find<UIAdsBanner>());
            var music = GameSession.Find<UIMusicMenu>();
            Assert.All(UnityEngine.Object.FindObjectsOfType<UIMusicItem>(), i => Assert.Equal(UIMusicItem.Status.Unlocked, i.CurrentStatus));
            // The open-all button's parent row is hidden, taking the button with it.
            Assert.False(GameSession.Get<Button>(music, "_openAllButton").transform.parent.gameObject.activeSelf);

            // Back in the menu: no free-trial offer and no ad banner for a subscriber.
            var adsShown = game.Log.Count(l => l.StartsWith("[Appodeal] show("));
            GameSession.Find<SceneLoader>().LoadScene(GameEnums.Scenes.Menu);
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.Null(GameSession.Find<UITopFreeTrialBanner>());
            Assert.Equal(adsShown, game.Log.Count(l => l.StartsWith("[Appodeal] show(")));
        }
    }

    [Fact]
    public void TheFreeTrialLastsSevenDaysAndOfflineTheSavedExpiryDecides()
    {
        string persistent;
        using (var game = MenuTests.Menu())
        {
            persistent = game.Persistent;
            game.StepUntil(() => game.Logged("OnInitialized: PASS"), 10, "the store");
            var top = GameSession.Find<UITopFreeTrialBanner>();
            GameSession.Press(top, "_openButton");
            game.StepUntil(() => Opened(top), 5, "the free-trial offer to open");
            Assert.True(game.Logged("[Firebase] LogEvent Subscr_opened {window_id=top_free_trial_banner}"));
            StandInStore.PayNextPurchase();
            GameSession.Press(top, "_tryFreeTrialButton");
            var result = ResultPage(game, "_succcessfulPanel");
            // The free trial's Time is 604800 seconds, which is 7 x 24 x 3600.
            Assert.Equal(7 * 24 * 3600, GameSession.Resolve<RuntimeGameConfig>().Subscriptions["free_7_days"].Time);
            GameSession.Press(result, "_successfulButton");
            game.StepUntil(() => !top.gameObject.activeSelf, 5, "the offer to hide");
        }

        // Offline, a week later minus a day: still subscribed; no ads are asked for and no offer shows.
        Offline(persistent, TimeSpan.FromDays(-6), game =>
        {
            // The trial started six days back, inside its 604800 seconds, so the store still
            // reports a subscription.
            Assert.True(GameSession.Resolve<IAPManager>().HasSubscription());
            Assert.False(game.Logged("[Appodeal] initialize("));
            Assert.Null(GameSession.Find<UITopFreeTrialBanner>());
        });

        // Offline, eight days after the start: the trial has run out, the ads are set up again and the
        // trial is not offered again.
        Offline(persistent, TimeSpan.FromDays(-2), game =>
        {
            Assert.False(GameSession.Resolve<IAPManager>().HasSubscription());
            // With the trial over, the ads manager is set up again.
            Assert.True(GameSession.Get<bool>(GameSession.Find<AdsManager>(), "_isInitialize"));
            // Looked up among the scene's root objects; exactly one carries the offer, and it must
            // be inactive.
            var top = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
                .Select(g => g.GetComponent<UITopFreeTrialBanner>()).Single(b => b != null);
            Assert.False(top.gameObject.activeSelf);
            Assert.False(GameSession.Get<GameObject>(top, "_rectInGroup").activeSelf);
        });
    }

    /// <summary>Moves the saved subscription's start by `shift`, then starts the game offline.</summary>
    private static void Offline(string persistent, TimeSpan shift, Action<GameSession> check)
    {
        // This session boots online only to load the subscription record, shift it and save it.
        using (var game = new GameSession(persistent, boot: false))
        {
            Program.Boot(game.Server);
            game.WaitForScene(GameEnums.Scenes.Menu);
            var config = GameSession.Resolve<RuntimeGameConfig>();
            // The shift is saved, so successive calls add up: -6 days puts the start six days
            // back, and a further -2 days makes eight, past the trial.
            config.Subscriptions["free_7_days"].Timestamp += shift;
            config.SaveUserData();
        }
        using (var game = new GameSession(persistent, boot: false))
        {
            // Reachability is cut before the second boot, so the saved expiry alone decides.
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.Boot(game.Server);
            game.WaitForScene(GameEnums.Scenes.Menu);
            check(game);
        }
    }

    [Fact]
    public void ThePlansPanelShowsTheSelectedPlanAndItsBuyButtonBuysIt()
    {
        using (var game = MenuTests.Menu())
        {
            var plans = GameSession.Resolve<UIBottomBanner>();
            GameSession.Press(plans, "_openButton");
            game.StepUntil(() => Opened(plans), 5, "the plans panel");
            Assert.True(game.Logged("[Firebase] LogEvent Subscr_opened {window_id=bottom_banner}"));
            var items = GameSession.Get<System.Collections.IList>(plans, "_items").Cast<object>().ToList();
            // The panel has one item per configured payment key.
            Assert.Equal(Program.Config.Payments.Keys.Count, items.Count);
            // The panel first shows the free-trial plan, priced as "Free".
            game.StepUntil(() => GameSession.Get<Text>(plans, "_priceText").text == "Free", 5, "the first plan");
            Assert.Equal("Free trial", GameSession.Get<Text>(plans, "_titleText").text);
            var month = items.Single(i => GameSession.Get<GameEnums.PaymentKeys>(i, "_key") == GameEnums.PaymentKeys.Paid1Month);
            // Pressing an item's own button only selects it; the title and price follow the
            // selection.
            GameSession.Press(month, "_button");
            Assert.Equal("Monthly", GameSession.Get<Text>(plans, "_titleText").text);
            Assert.Equal("$4.99", GameSession.Get<Text>(plans, "_priceText").text);
            StandInStore.PayNextPurchase();
            // The buy button buys whichever plan is selected, here recorded as paid_1_month.
            GameSession.Press(plans, "_buyButton");
            var result = ResultPage(game, "_succcessfulPanel");
            Assert.True(GameSession.Resolve<RuntimeGameConfig>().Subscriptions.ContainsKey("paid_1_month"));
            GameSession.Press(result, "_successfulButton");
            // After the result button, the panel's _rectInGroup is hidden.
            Assert.False(GameSession.Get<GameObject>(plans, "_rectInGroup").activeSelf);
        }
    }

    private static UIImageItem Picture(GameSession game, string key)
    {
        UIImageItem item = null;
        // Retries until an image item whose _imageItem key matches exists, then returns it.
        game.StepUntil(() => (item = UnityEngine.Object.FindObjectsOfType<UIImageItem>().FirstOrDefault(i =>
            GameSession.Get<System.Collections.Generic.KeyValuePair<string, ImageModel>>(i, "_imageItem").Key == key)) != null, 10, "picture " + key);
        return item;
    }

    [Fact]
    public void WithoutAdsAPicturesOffersRouteToThePaywallAndPicturesOpenAtOnce()
    {
        using (var game = MenuTests.Menu())
        {
            var picture = Picture(game, "1011");
            game.StepUntil(() => GameSession.Get<RawImage>(picture, "_image").texture != null, 10, "the thumbnail");
            // 1011 is premium, so pressing it opens the premium offer showing the item's own
            // thumbnail texture.
            GameSession.Press(picture, "_button");
            var premium = GameSession.Resolve<UIPremiumImageBanner>();
            game.StepUntil(() => Opened(premium), 5, "the premium offer");
            Assert.True(game.Logged("[Firebase] LogEvent Subscr_opened {window_id=premium_image_banner}"));
            Assert.Same(GameSession.Get<RawImage>(picture, "_image").texture, GameSession.Get<RawImage>(premium, "_rawImage").texture);
            // With no ad to show, the reward button changes nothing visible: the offer stays open
            // and the scene stays the menu.
            GameSession.Press(premium, "_rewardAdsButton");
            Assert.True(Opened(premium));
            Assert.Equal(GameEnums.Scenes.Menu.ToString(), UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            GameSession.Press(premium, "_subscriptionButton");
            var paywall = UIPaidBanner.Instance;
            game.StepUntil(() => Opened(paywall), 5, "the paywall");
            GameSession.Get<System.Collections.Generic.List<UIPaidBanner.Banner>>(paywall, "_banners")[0].CloseButton.onClick.Invoke();
            game.StepUntil(() => !paywall.gameObject.activeSelf, 5, "the paywall to close");
            // Closing the paywall leaves the premium offer on its first page.
            Assert.Equal(0, GameSession.Get<ScrollSnapBase>(premium, "_scrollSnap").CurrentPage);

            // A free picture asks for an interstitial, which never loads, and opens straight away.
            GameSession.Press(Picture(game, "1010"), "_button");
            // A free picture opens the colouring scene even though the interstitial check reports
            // it not loaded.
            game.WaitForScene(GameEnums.Scenes.Compose);
            Assert.True(game.Logged("[Appodeal] isLoaded(3) -> false"));
            // Once the picture is on screen it asks for the ad banner (none loads).
            game.StepUntil(() => game.Logged("[Appodeal] show(4, Banner_phone)"), 10, "the ad banner");
        }
    }
}
