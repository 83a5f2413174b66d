/*
 * Plays the colouring scene end to end the way a player would, through the Viewer helpers: they
 * tap regions via screen coordinates, press symbol buttons and read state from private fields.
 * Tests open a picture from the menu of a returning player's folder, fill regions, and check what
 * the game shows and saves. That covers the used regions, the chosen symbol, progress bars, sounds
 * counted from the log, the saved mask and time, and the preview screenshot in the persistent
 * folder. One test closes its session and starts another on the same folder to check what survives
 * a restart.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Drives the colouring scene as a player does: symbol buttons, taps through Input and the camera.</summary>
internal static class Viewer
{
    /// <summary>
    /// The first AssetImage in the scene; the helpers below assume one picture is open.
    /// </summary>
    public static AssetImage Asset => GameSession.Find<AssetImage>();
    /// <summary>
    /// Regions are indexed in GetImages order, the same order in which Used prints them.
    /// </summary>
    public static LayerImageItem Region(int index) => Asset.GetImages()[index];
    /// <summary>
    /// Null while ViewerManager has no current symbol, which OpenInScene uses to tell that the
    /// picture is not ready yet.
    /// </summary>
    public static string Current => GameSession.Get<LayerSymbolItem>(GameSession.Resolve<ViewerManager>(), "_currentSymbol")?.Key;
    /// <summary>
    /// One character per region, 1 when used: "0110" means regions 1 and 2 are filled in a
    /// four-region picture.
    /// </summary>
    public static string Used => string.Concat(Asset.GetImages().Select(i => i.IsUsed ? "1" : "0"));
    /// <summary>
    /// UIMagicAllInItem is also a UIMagicItem, so it is excluded to pick the plain wand.
    /// </summary>
    public static UIMagicItem Wand => UnityEngine.Object.FindObjectsOfType<UIMagicItem>().First(m => !(m is UIMagicAllInItem));
    public static UIMagicAllInItem AllIn => GameSession.Find<UIMagicAllInItem>();
    /// <summary>
    /// The count as displayed, read from the item's _countText.
    /// </summary>
    public static string Count(UIMagicItem item) => GameSession.Get<Text>(item, "_countText").text;

    /// <summary>
    /// Converts the world point to screen pixels with the current camera, so the tap lands on the
    /// same spot at any zoom or pan. framesBetween frames pass between button down and up.
    /// </summary>
    public static void Tap(GameSession game, Vector3 world, int framesBetween = 1)
    {
        var screen = Camera.main.WorldToScreenPoint(world);
        Input.SetMouseButtonDown(0, screen);
        game.Frames(framesBetween);
        Input.SetMouseButtonUp(0, screen);
        game.Frames(1);
    }

    // Off the centre, as a finger lands.
    public static void TapRegion(GameSession game, int index) => Tap(game, Region(index).GetComponent<MeshCollider>().bounds.center + new Vector3(2.5f, -1.5f));

    /// <summary>Presses the symbol panel's button of the symbol at this index.</summary>
    public static void PressSymbol(int index)
    {
        // Only active items are searched, and First throws when none has this _index.
        var item = UnityEngine.Object.FindObjectsOfType<UISymbolItem>().First(i => i.gameObject.activeInHierarchy && GameSession.Get<int>(i, "_index") == index);
        // Invokes onClick directly, so no raycast or pointer event is involved.
        GameSession.Get<Button>(item, "_button").onClick.Invoke();
    }

    /// <summary>
    /// Counts exact log lines, so each PlayOneShot of that clip counts once.
    /// </summary>
    public static int Sounds(GameSession game, string sound) => game.Log.Count(l => l == "AudioSource.PlayOneShot " + sound);
}

public class ColouringTests
{
    /// <summary>
    /// Without a folder the session uses a returning player's one from StartTests.
    /// </summary>
    private static GameSession Open(string key, string persistent = null)
    {
        var game = new GameSession(persistent ?? StartTests.ReturningPlayer());
        game.WaitForScene(GameEnums.Scenes.Menu);
        OpenInScene(game, key);
        return game;
    }

    private static void OpenInScene(GameSession game, string key)
    {
        GameSession.Find<SceneLoader>().LoadViewer(key, false);
        game.WaitForScene(GameEnums.Scenes.Compose);
        // A new picture is ready once a symbol is chosen. A started one first opens the sharing
        // menu (its _hasClose set) with no symbol yet, so either ends the wait.
        game.StepUntil(() => GameSession.Find<AssetImage>() != null && (Viewer.Current != null || GameSession.Get<bool>(Sharing, "_hasClose")), 10, "the picture");
    }

    /// <summary>
    /// Resolved anew on each read, so it always comes from the current scene's container.
    /// </summary>
    private static UISharingMenu Sharing => GameSession.Resolve<UISharingMenu>();

    [Fact]
    public void OpenFillLeaveComeBackAndFinish()
    {
        using var game = Open("1002");
        var panel = UnityEngine.Object.FindObjectsOfType<UISymbolItem>().Where(i => i.gameObject.activeInHierarchy);
        // Only symbols 1 and 2 are in the panel, and symbol 1 is chosen at start.
        Assert.Equal(new[] { "1", "2" }, panel.Select(i => GameSession.Get<LayerSymbolItem>(i, "_symbol").Key).OrderBy(k => k));
        Assert.Equal("1", Viewer.Current);
        Viewer.TapRegion(game, 0);
        // A filled region's object is deactivated once its fade ends.
        game.StepUntil(() => !Viewer.Region(0).gameObject.activeSelf, 5, "the region to fade");
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        // Leaving the picture writes its preview screenshot into the player's folder.
        Assert.True(File.Exists(Path.Combine(game.Persistent, "screenshots", "user", "preview_1002.bytes")));

        OpenInScene(game, "1002");
        // Reopening in the same session restores region 0 and shows the sharing menu in the
        // already-started state before any symbol is chosen.
        Assert.Equal("100", Viewer.Used);
        Assert.Equal(UISharingMenu.Status.AlreadyStarted, GameSession.Get<UISharingMenu.Status>(Sharing, "_currentStatus"));
        GameSession.Press(Sharing, "_continueButton");
        game.StepUntil(() => Viewer.Current == "1", 5, "continue");
        // Region 2 completes symbol 1, so the choice moves to symbol 2. Region 1 then completes
        // the picture, which logs the completion event and plays the applause exactly once.
        Viewer.TapRegion(game, 2);
        game.StepUntil(() => Viewer.Current == "2", 5, "the next symbol");
        Viewer.TapRegion(game, 1);
        game.StepUntil(() => game.Logged("Log event: coloring_complete"), 5, "completion");
        game.StepUntil(() => GameSession.Get<UISharingMenu.Status>(Sharing, "_currentStatus") == UISharingMenu.Status.FinishColoring, 5, "the finish page");
        Assert.Equal(1, Viewer.Sounds(game, "Applause"));
        // The folder is kept and this session disposed before a second one starts on it, as a
        // relaunch would. Progress must then come back from disk through RuntimeGameConfig.
        var persistent = game.Persistent;
        game.Dispose();

        using var later = new GameSession(persistent);
        later.WaitForScene(GameEnums.Scenes.Menu);
        var saved = GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1002"];
        Assert.True(saved.Completed);
        // The saved mask is keyed by region index and holds every filled region.
        Assert.Equal(new[] { 0, 1, 2 }, saved.Mask.Keys.OrderBy(k => k));
    }

    [Fact]
    public void ProgressIsPerSymbolAndTheNextChoiceWrapsAround()
    {
        using var game = Open("1001");
        // Symbol 2 has two of the four regions: one fill is half of it, and the choice stays.
        Viewer.PressSymbol(1);
        // Index 1 in the panel is symbol 2. Choosing it gives its symbol material the enabled
        // colour and the others the disabled one.
        var symbols = Viewer.Asset.GetSymbols();
        var config = GameSession.Resolve<GameConfig>();
        Assert.Equal(config.SymbolEnabledColor, GameSession.Get<Material>(symbols[1], "_material").GetColor("_Color"));
        Assert.Equal(config.SymbolDisabledColor, GameSession.Get<Material>(symbols[0], "_material").GetColor("_Color"));
        Viewer.TapRegion(game, 1);
        var item2 = UnityEngine.Object.FindObjectsOfType<UISymbolItem>().First(i => GameSession.Get<LayerSymbolItem>(i, "_symbol")?.Key == "2");
        // The bar animates, so it is waited for and then must stay between 0.5 and 0.55 for 30
        // more frames.
        game.StepUntil(() => GameSession.Get<Slider>(item2, "_progressBar").value >= 0.5f, 5, "half progress");
        game.Frames(30);
        Assert.InRange(GameSession.Get<Slider>(item2, "_progressBar").value, 0.5f, 0.55f);
        Assert.Equal("2", Viewer.Current);
        // The last symbol finished moves the choice to the first open one.
        Viewer.PressSymbol(2);
        // Region 2 finishes the symbol chosen at index 2. The choice then wraps to symbol 1, the
        // first still open, while symbol 2 stays unfinished with one of its two regions filled.
        Viewer.TapRegion(game, 2);
        game.StepUntil(() => Viewer.Current == "1", 5, "the wrap-around");
        Assert.Equal("0110", Viewer.Used);
        Assert.False(GameSession.Get<bool>(item2, "_done"));
    }

    [Fact]
    public void WrongRegionsAndDoubleTapsColourNothing()
    {
        using var game = Open("1001");
        // The symbol chosen at start does not own region 1, so this tap only plays the wrong
        // sound.
        Viewer.TapRegion(game, 1);
        game.StepUntil(() => Viewer.Sounds(game, "ColoringWrong") == 1, 5, "the wrong sound");
        // Two taps within the window and near each other cancel both.
        var centre = Viewer.Region(0).GetComponent<MeshCollider>().bounds.center;
        // The two taps are 1 world unit apart and follow each other directly, so both are
        // cancelled: nothing is filled and no right sound plays.
        Viewer.Tap(game, centre);
        Viewer.Tap(game, centre + new Vector3(1f, 0f));
        game.Frames(30);
        Assert.Equal("0000", Viewer.Used);
        Assert.Equal(0, Viewer.Sounds(game, "ColoringRight"));
        // A tap farther than 2 × zoom from the pending one is its own tap.
        Viewer.PressSymbol(1);
        // Regions 1 and 3 are far enough apart to count as separate taps. Both belong to symbol 2,
        // so both fill and the wrong-sound count stays at its earlier 1.
        Viewer.TapRegion(game, 1);
        Viewer.TapRegion(game, 3);
        game.StepUntil(() => Viewer.Used == "0101", 5, "both taps");
        Assert.Equal(1, Viewer.Sounds(game, "ColoringWrong"));
    }

    [Fact]
    public void TheMaskIsSavedOncePerRegionFiveSecondsAfterTheFirstFill()
    {
        using var game = Open("1001");
        var runtime = GameSession.Resolve<RuntimeGameConfig>();
        Viewer.TapRegion(game, 0);
        // Images stays null until something is saved, so both checks are needed.
        game.StepUntil(() => runtime.ProgressImages.Images != null && runtime.ProgressImages.Images.ContainsKey("1001"), 5, "the mask");
        var saved = runtime.ProgressImages.Images["1001"];
        var screenshot = Path.Combine(game.Persistent, "screenshots", "user", "preview_1001.bytes");
        var time = saved.Time;
        var stamp = saved.Timestamp;
        // The save records a positive timestamp along with the play time.
        Assert.True(stamp > 0);
        // The same region again (as a replayed fill would) changes nothing and plans no second save.
        GameSession.Resolve<ActionLayerImageSignal>().Fire(Viewer.Region(0), Vector3.zero);
        Assert.Equal(time, saved.Time);
        Assert.Equal(new[] { 0 }, saved.Mask.Keys);
        // 150 frames in, the screenshot is not written yet. It appears within 6 more seconds, and
        // the image's _updateImage flag is cleared afterwards.
        game.Frames(150);
        Assert.False(File.Exists(screenshot));
        game.StepUntil(() => File.Exists(screenshot), 6, "the screenshot");
        Assert.False(GameSession.Get<bool>(Viewer.Asset, "_updateImage"));
    }

    [Fact]
    public void ADamagedCachedPictureShowsTheDownloadError()
    {
        var persistent = StartTests.ReturningPlayer();
        var cache = Path.Combine(persistent, "bundles", "images", "android");
        Directory.CreateDirectory(cache);
        // The damaged bundle is in place before the session boots. Opening 1002 must then log the
        // download-failed popup within 10 s.
        File.WriteAllText(Path.Combine(cache, "picture_c.bundle"), "cut short");
        using var game = new GameSession(persistent);
        game.WaitForScene(GameEnums.Scenes.Menu);
        GameSession.Find<SceneLoader>().LoadViewer("1002", false);
        game.StepUntil(() => game.Logged("[MNPopup] \"Download failed\""), 10, "the error popup");
    }
}
