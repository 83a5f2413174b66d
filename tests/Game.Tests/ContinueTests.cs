/*
 * Covers what happens when a picture with saved progress is opened again: continuing it from the
 * list of works, restarting it, restarting a premium one without a subscription, and replaying its
 * saved fills as a video. Started leaves a session at the menu with wand progress on the picture.
 * Reopen loads the picture again and waits for the sharing menu in the already-started state.
 * Tests then act on that menu's buttons and check the regions, the chosen symbol and the saved
 * mask.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class ContinueTests
{
    private static UISharingMenu Sharing => GameSession.Resolve<UISharingMenu>();

    /// <summary>A picture started with the wand on region 0 (in 1003 it fills 0 and 3), left through the back button.</summary>
    private static GameSession Started(string key = "1003")
    {
        var game = InPicture.Open(key);
        InPicture.UseWand(game, 0);
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        return game;
    }

    private static void Reopen(GameSession game, string key = "1003")
    {
        GameSession.Resolve<SceneLoader>().LoadViewer(key, false);
        InPicture.WaitForPicture(game);
        // The picture first shows the sharing menu, not the colouring, and its status must say the
        // picture was already started.
        game.StepUntil(() => GameSession.Get<bool>(Sharing, "_hasClose"), 5, "the sharing menu");
        Assert.Equal(UISharingMenu.Status.AlreadyStarted, GameSession.Get<UISharingMenu.Status>(Sharing, "_currentStatus"));
    }

    [Fact]
    public void ContinueFromTheListRestoresTheMaskAndTheSymbolsProgress()
    {
        using var game = Started();
        // Earlier sessions on this picture took 100 s.
        GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1003"].Time = 100f;
        var history = GameSession.Get<UIWorkHistoryList>(GameSession.Find<UIMainMenu>(), "_imageList");
        IDictionary items = null;
        // The player taps the picture once its thumbnail shows.
        game.StepUntil(() => (items = GameSession.Get<IDictionary>(history, "_items")).Count == 1
            && GameSession.Get<UnityEngine.UI.RawImage>(items["1003"], "_image").texture != null, 10, "my works");
        // The condition stores the list's _items each time it runs, so items holds the entry once
        // the wait ends. That entry's button opens the sharing menu for the picture.
        GameSession.Press(items["1003"], "_button");
        game.Frames(2);
        Assert.Equal(UISharingMenu.Status.AlreadyStarted, GameSession.Get<UISharingMenu.Status>(Sharing, "_currentStatus"));
        GameSession.Press(Sharing, "_continueButton");
        InPicture.WaitForPicture(game);
        game.StepUntil(() => Viewer.Current != null, 5, "a symbol");

        // Regions 0 and 3 come back filled, which completes symbol 1, so symbol 2 is chosen and
        // the mode is colouring.
        Assert.Equal("100100", Viewer.Used);
        Assert.True(Viewer.Asset.GetSymbols().Single(s => s.Key == "1").IsComplete);
        Assert.Equal("2", Viewer.Current);
        Assert.Equal(GameEnums.ImageColoringMode.Coloring, RuntimeGameConfig.ImageColoringMode);
        // The next fill adds this scene's play time to the saved time.
        var saved = GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1003"];
        Viewer.TapRegion(game, 1);
        game.StepUntil(() => saved.Mask.ContainsKey(1), 5, "the fill");
        // The saved time can have grown by at most the time since this scene loaded.
        Assert.InRange(saved.Time, 100f, 100f + Time.timeSinceLevelLoad);
    }

    [Fact]
    public void RestartClearsThePictureAndTheNextFillReplacesTheSavedMask()
    {
        using var game = Started();
        Reopen(game);
        Assert.Equal("100100", Viewer.Used);
        GameSession.Press(Sharing, "_restartButton");
        game.StepUntil(() => Viewer.Current != null, 5, "a symbol");
        // Restart empties the picture on screen, yet the saved mask keeps regions 0 and 3 until
        // the next fill.
        Assert.Equal("000000", Viewer.Used);
        var saved = GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1003"];
        Assert.Equal(new[] { 0, 3 }, saved.Mask.Keys.OrderBy(k => k));

        Assert.Equal("1", Viewer.Current);
        // Filling region 3 with symbol 1 shows it and also replaces the saved mask with that
        // region alone.
        InPicture.Tap(game, 3);
        Assert.Equal("000100", Viewer.Used);
        Assert.Equal(new[] { 3 }, GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1003"].Mask.Keys);
        // The preview started and ended at full zoom; its end still gives the wheel back to the camera.
        game.StepUntil(() => Camera.main.transform.position.y == 0f, 3, "the working view");
        game.Frames(2);
        Input.SetScroll(10);
        game.Frames(1);
        // A wheel value of 10 must now lower the coefficient below 1, which shows the camera takes
        // the wheel again.
        Assert.True(GameSession.Resolve<ViewerCameraManager>().ZoomCoef < 1f);
    }

    [Fact]
    public void RestartingAPremiumPictureWithoutASubscriptionOpensThePremiumBanner()
    {
        // 1004 is premium: progress on it is left from a subscription that has since ended.
        using var game = Started("1004");
        // A premium picture also reopens in the already-started state.
        Reopen(game, "1004");
        var banner = GameSession.Resolve<UIPremiumImageBanner>();
        Assert.False(banner.gameObject.activeSelf);
        GameSession.Press(Sharing, "_restartButton");
        game.Frames(2);
        Assert.True(banner.gameObject.activeSelf);
        // The restart opens the premium banner instead of clearing the picture, which keeps its
        // one filled region of four.
        Assert.Equal("1000", Viewer.Used);

        // The offer hid the ad banner; once it may be closed, closing it shows the ad banner again.
        game.StepUntil(() => GameSession.Get<UnityEngine.UI.Button>(banner, "_closeButton").gameObject.activeSelf, 8, "the close button");
        GameSession.Press(banner, "_closeButton");
        game.Frames(2);
        // Of the ad log lines starting with show(4 or hide(4, the latest must be a show.
        Assert.StartsWith("[Appodeal] show(4", game.Log.Last(l => l.StartsWith("[Appodeal] show(4") || l.StartsWith("[Appodeal] hide(4")));
    }

    [Fact]
    public void ReplayPlaysTheSavedFillsThenReturnsToTheSavedState()
    {
        using var game = Started();
        Reopen(game);
        // The sharing menu's video share button starts the replay. Every region is cleared and the
        // saved fills play back in order. Once the video is shared, the picture is back to its
        // saved regions with the filled ones deactivated.
        GameSession.Get<UISharingMenu.SharingButton>(Sharing, "_videoShareButton").Button.onClick.Invoke();
        game.StepUntil(() => Viewer.Used == "000000", 5, "the replay's start");
        game.StepUntil(() => Viewer.Used == "100000", 5, "the first saved fill");
        game.StepUntil(() => game.Logged("type=video/mp4"), 10, "the replay's end and its video shared");
        Assert.Equal("100100", Viewer.Used);
        Assert.False(Viewer.Asset.GetImages()[0].gameObject.activeSelf);
    }
}
