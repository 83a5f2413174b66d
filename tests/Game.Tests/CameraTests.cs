/*
 * Exercises the picture viewer's camera through simulated input: the wheel, the zoom panel's
 * buttons, mouse drags, two-finger pinches, holding a symbol and the all-in booster's preview.
 * Each test opens picture 1003 through InPicture.Open and steps real frames. It reads the zoom
 * coefficient from ViewerCameraManager and the position and orthographic size from the main
 * camera. Symbol items keep their own _currentZoom, and the first test checks that it stays equal
 * to the manager's coefficient.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class CameraTests
{
    private static Camera Camera => Camera.main;
    /// <summary>
    /// Resolved from the active scene's container on every read, so it always belongs to the
    /// current viewer scene.
    /// </summary>
    private static float Zoom => GameSession.Resolve<ViewerCameraManager>().ZoomCoef;

    /// <summary>
    /// Press, move and release each get a frame of their own, so the three input states are never
    /// read in the same update.
    /// </summary>
    private static void Drag(GameSession game, Vector2 from, Vector2 to)
    {
        Input.SetMouseButtonDown(0, from);
        game.Frames(1);
        Input.SetMousePosition(to);
        game.Frames(1);
        Input.SetMouseButtonUp(0, to);
        game.Frames(1);
    }

    [Fact]
    public void WheelButtonsDragAndPinchMoveTheCameraAndTheSymbolsZoomFollows()
    {
        using var game = InPicture.Open("1003");
        var symbol = GameSession.Find<UISymbolItem>();
        // A freshly opened picture starts at coefficient 1. A wheel value of 10 at the screen
        // centre then narrows the orthographic size to 47.2.
        Assert.Equal(1f, Zoom, 3);
        Input.SetMousePosition(new Vector2(540, 960));
        Input.SetScroll(10);
        game.Frames(1);
        Assert.Equal(47.2f, Camera.orthographicSize, 2);
        Assert.Equal(Zoom, GameSession.Get<float>(symbol, "_currentZoom"), 3);

        var panel = GameSession.Find<UIZoomingPanel>();
        // Each zoom-in press halves the coefficient over a few frames (1 to 0.5 to 0.25), and
        // zoom-out doubles it back to 0.5. The five extra frames check that it settles exactly
        // there.
        GameSession.Press(panel, "_zoomInButton");
        game.StepUntil(() => Zoom <= 0.5f, 3, "the zoom-in step");
        GameSession.Press(panel, "_zoomInButton");
        game.StepUntil(() => Zoom <= 0.25f, 3, "the next zoom-in step");
        GameSession.Press(panel, "_zoomOutButton");
        game.StepUntil(() => Zoom >= 0.5f, 3, "the zoom-out step");
        game.Frames(5);
        Assert.Equal(0.5f, Zoom, 3);
        Assert.Equal(0.5f, GameSession.Get<float>(symbol, "_currentZoom"), 3);

        // 100 px at orthographic size 25.6 on a 1920 px high screen move the camera by 2.67 units.
        Drag(game, new Vector2(540, 960), new Vector2(440, 860));
        // Moving the finger 100 px left and down moves the camera right and up. The visible height
        // is 2 × 25.6 = 51.2 units over 1920 px, so 100 px comes to about 2.67 units. Comparing
        // the printed vectors compares rounded values, not exact floats.
        Assert.Equal(new Vector3(2.67f, 2.67f, -10f).ToString(), Camera.transform.position.ToString());

        Input.touchSupported = true;
        // The fingers start 100 px apart on each axis and end 120 px apart, a spread of 1.2 times.
        // This zooms in from 0.5 into the range checked below.
        Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(500, 900), phase = TouchPhase.Began }, new Touch { fingerId = 1, position = new Vector2(600, 1000), phase = TouchPhase.Began });
        game.Frames(1);
        Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(490, 890), phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = new Vector2(610, 1010), phase = TouchPhase.Moved });
        game.Frames(1);
        // An empty touch list ends the gesture, and touch support is switched back off for the
        // rest of the session.
        Input.SetTouches();
        game.Frames(1);
        Input.touchSupported = false;
        Assert.InRange(Zoom, 0.3f, 0.49f);
    }

    [Fact]
    public void ZoomAndPanStayWithinTheConfiguredLimits()
    {
        using var game = InPicture.Open("1003");
        var limits = GameSession.Resolve<ViewerCameraManager>().CameraMinMaxOrthoZoom;
        // The limits are the base range 0.1 to 3 scaled by CameraManager's scale coefficient. Huge
        // wheel values in both directions must clamp the orthographic size exactly to each end.
        Assert.Equal(new Vector2(0.1f, 3f) * GameSession.Resolve<CameraManager>().GetScaleCoef(), limits);
        Input.SetMousePosition(new Vector2(540, 960));
        Input.SetScroll(1000);
        game.Frames(1);
        Assert.Equal(limits.x, Camera.orthographicSize);
        Input.SetScroll(-1000);
        game.Frames(1);
        Assert.Equal(limits.y, Camera.orthographicSize);
        // At the widest view the zoom-out button leaves the size unchanged.
        GameSession.Press(GameSession.Find<UIZoomingPanel>(), "_zoomOutButton");
        game.Frames(5);
        Assert.Equal(limits.y, Camera.orthographicSize);
        // One notch in leaves the coefficient within 0.01 below 1: zoom-out still returns to the widest view.
        Input.SetScroll(1);
        game.Frames(1);
        Assert.InRange(Zoom, 0.99f, 0.999f);
        GameSession.Press(GameSession.Find<UIZoomingPanel>(), "_zoomOutButton");
        game.StepUntil(() => Camera.orthographicSize == limits.y, 3, "the widest view");

        // A drag from one screen corner nearly to the opposite one asks for far more pan than
        // allowed, so the camera stops at (25, -5).
        Drag(game, new Vector2(1070, 10), new Vector2(10, 1900));
        Assert.Equal(new Vector3(25f, -5f, -10f).ToString(), Camera.transform.position.ToString());
    }

    [Fact]
    public void HoldingASymbolMovesTheCameraToItsRegionAndReleasingStopsTheCameraAndThePulse()
    {
        using var game = InPicture.Open("1003");
        var item = Object.FindObjectsOfType<UISymbolItem>().First(i => i.gameObject.activeInHierarchy && GameSession.Get<int>(i, "_index") == 0);
        var pulse = GameSession.Get<UIImageColorTween>(item, "_pressedBackgroundColorTweener");
        // Holding symbol 0 moves the camera toward its region, and the wait ends once the camera's
        // y passes 2.
        item.OnPointerDown(new PointerEventData(EventSystem.current));
        game.StepUntil(() => Camera.transform.position.y > 2f, 3, "the move to the symbol's region");
        // Released within the pulse's first second.
        item.OnPointerUp(new PointerEventData(EventSystem.current));
        // After release the camera must stay put for 30 frames, and the pressed background's
        // colour tween must be back at 0.
        var position = Camera.transform.position;
        game.Frames(30);
        Assert.Equal(position, Camera.transform.position);
        Assert.Equal(0f, pulse.Value);
    }

    [Fact]
    public void TheBoosterDialogZoomsOutToThePreviewAndCancelReturnsToTheWorkingView()
    {
        using var game = InPicture.Open("1003");
        GameSession.Press(GameSession.Find<UIZoomingPanel>(), "_zoomInButton");
        game.StepUntil(() => Zoom <= 0.5f, 3, "the zoom-in step");
        Drag(game, new Vector2(540, 960), new Vector2(440, 860));
        // The zoomed and panned position that cancelling the preview must restore exactly.
        var working = Camera.transform.position;

        // The all-in booster zooms out to at least coefficient 1, at CameraManager's preview
        // height with x at 0. Cancelling restores both the earlier coefficient and the earlier
        // position.
        GameSession.Press(Viewer.AllIn, "_button");
        var preview = GameSession.Resolve<CameraManager>().GetPreviewPosition;
        game.StepUntil(() => Zoom >= 1f && Camera.transform.position.y == preview.y, 5, "the preview");
        Assert.Equal(0f, Camera.transform.position.x);
        GameSession.Press(Viewer.AllIn, "_cancelButton");
        game.StepUntil(() => Zoom <= 0.5f && Camera.transform.position == working, 5, "the working view");
    }
}
