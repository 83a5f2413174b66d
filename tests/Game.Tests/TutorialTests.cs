using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using Action = GameEnums.TutorialAction;

public class TutorialTests
{
    private static List<Action> Queue => GameSession.Get<List<Action>>(GameSession.Resolve<TutorialManager>(), "_actions");
    private static Action? Step => Queue.Count > 0 ? Queue[0] : (Action?)null;
    private static float Zoom => GameSession.Resolve<ViewerCameraManager>().ZoomCoef;

    // The zoom targets on this 1080x1920 screen: 1 - TutorialZooming[0 or 1] / aspect.
    private static readonly float ZoomInTarget = 1f - 0.28f / (1080f / 1920f);
    private static readonly float ZoomOutTarget = 1f - 0.056f / (1080f / 1920f);

    /// <summary>A first start, up to the tutorial's first step after the picture is shown.</summary>
    private static GameSession Start()
    {
        var game = new GameSession();
        game.WaitForScene(GameEnums.Scenes.Compose);
        Assert.Equal(GameEnums.ImageListMode.Tutorial, RuntimeGameConfig.ViewMode);
        game.StepUntil(() => GameSession.Find<AssetImage>() != null && Step == Action.ZoomIn, 10, "the zoom-in step");
        return game;
    }

    private static void Scroll(GameSession game, float delta, Action until)
    {
        game.StepUntil(() =>
        {
            Input.SetScroll(delta);
            return Step == until;
        }, 5, until.ToString());
        game.Frames(1);
    }

    private static void UpToSymbolAction(GameSession game)
    {
        Scroll(game, 10f, Action.ZoomOut);
        Scroll(game, -10f, Action.SymbolSelect);
        Viewer.PressSymbol(0);
        Assert.Equal(Action.SymbolAction, Step);
    }

    [Fact]
    public void TheWholeTutorialEndsInTheMenu()
    {
        using var game = Start();
        var menu = GameSession.Find<UITutorialMenu>();
        var hints = GameSession.Get<ScrollSnapBase>(menu, "_scrollSnap");
        // Each booster step grants one booster, used at once and not kept.
        var saved = GameSession.Resolve<RuntimeGameConfig>().MagicItems.ToDictionary(p => p.Key, p => p.Value);
        Assert.Equal("0", Viewer.Count(Viewer.Wand));
        UpToSymbolAction(game);
        // Two wrong taps at one place, half a second apart, are two taps, not a double tap.
        Viewer.TapRegion(game, 1);
        game.Frames(30);
        Viewer.TapRegion(game, 1);
        Assert.Equal(2, Viewer.Sounds(game, "ColoringWrong"));
        Viewer.TapRegion(game, 0);
        Assert.Equal(Action.MagicWardSelect, Step);
        Assert.Equal(("1", "0"), (Viewer.Count(Viewer.Wand), Viewer.Count(Viewer.AllIn)));
        GameSession.Press(Viewer.Wand, "_button");
        Viewer.TapRegion(game, 2);
        game.Frames(1);
        Assert.Equal(Action.AllInSelect, Step);
        Assert.Equal("101010", Viewer.Used);
        Assert.Equal(("0", "1"), (Viewer.Count(Viewer.Wand), Viewer.Count(Viewer.AllIn)));
        GameSession.Press(Viewer.AllIn, "_button");
        Viewer.TapRegion(game, 5);
        Assert.Null(Step);
        Assert.Equal("111111", Viewer.Used);
        Assert.Equal("0", Viewer.Count(Viewer.AllIn));
        Assert.Equal(saved, GameSession.Resolve<RuntimeGameConfig>().MagicItems);
        Assert.True(game.Logged("Log event: tutor_completed"));
        Assert.Equal(hints.ChildObjects.Length - 1, hints.CurrentPage);
        Assert.False(GameSession.Get<Button>(menu, "_backButton").gameObject.activeSelf);
        // First start counted one, the finish another.
        Assert.Equal(2, GameSession.Resolve<RuntimeGameConfig>().UserData.TutorialComplete);

        var sharing = GameSession.Resolve<UISharingMenu>();
        game.StepUntil(() => GameSession.Get<UISharingMenu.Status>(sharing, "_currentStatus") == UISharingMenu.Status.FinishColoring, 5, "the finish page");
        var close = GameSession.Get<Button>(sharing, "_closeTutorialButton");
        Assert.True(close.gameObject.activeSelf);
        Assert.False(GameSession.Get<Button>(sharing, "_goToGalleryButton").gameObject.activeSelf);
        close.onClick.Invoke();
        game.WaitForScene(GameEnums.Scenes.Menu);
        Assert.False(game.Logged("Log event: tutor_skipped"));
    }

    [Fact]
    public void OnlyTheStepInTurnIsTaken()
    {
        using var game = Start();
        // At the zoom-in step: zooming out, picking a symbol or a booster, or tapping do nothing.
        Input.SetScroll(-10f);
        game.Frames(2);
        Assert.Equal(1f, Zoom);
        Viewer.PressSymbol(0);
        GameSession.Press(Viewer.Wand, "_button");
        Assert.Null(Viewer.Current);
        Assert.Equal(Action.ZoomIn, Step);
        Scroll(game, 10f, Action.ZoomOut);
        Scroll(game, -10f, Action.SymbolSelect);
        // Only the first symbol is the one to pick.
        Viewer.PressSymbol(1);
        Assert.Null(Viewer.Current);
        Viewer.PressSymbol(0);
        Assert.Equal("1", Viewer.Current);
        // The wrong region gives the wrong sound and keeps the step.
        Viewer.TapRegion(game, 1);
        Assert.Equal(1, Viewer.Sounds(game, "ColoringWrong"));
        Viewer.TapRegion(game, 0);
        Assert.Equal(Action.MagicWardSelect, Step);
        // The all-in is not yet in turn; the wand only counts on the third symbol's region.
        GameSession.Press(Viewer.AllIn, "_button");
        Assert.Equal(Action.MagicWardSelect, Step);
        GameSession.Press(Viewer.Wand, "_button");
        Viewer.TapRegion(game, 5);
        Assert.Equal(Action.MagicWardAction, Step);
        Assert.Equal("100000", Viewer.Used);

        // Leaving here (the tutorial menu's back) logs the steps taken.
        GameSession.Press(GameSession.Find<UITutorialMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        Assert.True(game.Logged("LogEvent tutor_skipped") && game.Log.Any(l => l.Contains("tutor_skipped") && l.Contains("steps=6")));
    }

    [Fact]
    public void ZoomingStopsAtTheTargets()
    {
        using var game = Start();
        Input.SetScroll(1f);
        game.Frames(2);
        Assert.InRange(Zoom, ZoomInTarget, 0.999f);
        Assert.Equal(Action.ZoomIn, Step);
        // Past the target the zoom goes on; the next zoom-in snaps back to it and ends the step.
        Input.SetScroll(100f);
        game.Frames(2);
        Assert.True(Zoom < ZoomInTarget);
        Input.SetScroll(1f);
        game.Frames(2);
        Assert.Equal(ZoomInTarget, Zoom, 3);
        Assert.Equal(Action.ZoomOut, Step);
        Input.SetScroll(-200f);
        game.Frames(2);
        Assert.Equal(1f, Zoom);
        Input.SetScroll(-1f);
        game.Frames(2);
        Assert.Equal(ZoomOutTarget, Zoom, 3);
        Assert.Equal(Action.SymbolSelect, Step);
    }
}
