/*
 * Enforces a fixed, ordered list of tutorial actions taken from GameConfig. Input handlers call
 * CheckAction, which accepts only the next expected action, consumes it, advances the tutorial
 * menu and grants items for upcoming steps. Zoom steps are gated by thresholds computed in
 * Initialize, and completion or early exit is reported to analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class TutorialManager : IInitializable, System.IDisposable
{
    [Inject]
    private UIViewerMenu _viewerMenu;
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private ViewerCameraManager _pinchZoom;
    [Inject]
    private UISymbolsPanel _symbolsPanel;
    [InjectOptional]
    private UITutorialMenu _tutorialMenu;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private AddMagicItemSignal _addMagicItemSignal;
    [Inject]
    private ContinueColoringImageSignal _continueColoringImageSignal;

    private List<GameEnums.TutorialAction> _actions;
    private bool _activate;
    private int _steps;
    /// <summary>
    /// x is the ZoomCoef a zoom-in step must reach, y the one a zoom-out step must reach.
    /// </summary>
    private Vector2 _tutorialZooming;

    public static bool Activate { get { return RuntimeGameConfig.ViewMode == GameEnums.ImageListMode.Tutorial; } }

    public void Initialize()
    {
        if (Activate)
        {
            if (DisplayInfo.Check34Screen())
            {
                _tutorialZooming = new Vector2(_gameConfig.TutorialZooming[2], _gameConfig.TutorialZooming[3]);
            }
            else
            {
                // Each threshold is 1 minus a config entry divided by the aspect; for example, an
                // entry of 0.3 at aspect 0.6 gives 0.5.
                _tutorialZooming = new Vector2(1f - _gameConfig.TutorialZooming[0] / ScreenManager.GetScreenAspect(), 1f - _gameConfig.TutorialZooming[1] / ScreenManager.GetScreenAspect());
            }

            _actions = new List<GameEnums.TutorialAction>(_gameConfig.TutorialActions);
            _activate = true;
            _steps = _actions.Count;
            AnalyticsManager.LogTutorialStart(_runtimeGameConfig.UserData.TutorialComplete - 1);
        }
    }

    public void Dispose()
    {
        // Logs leaving only for an unfinished tutorial; SkipTutorial clears _activate, so a skip
        // suppresses this. Steps done equals the total minus the remaining steps.
        if (_activate && _actions.Count > 0)
        {
            AnalyticsManager.LogTutorialLeave(Time.timeSinceLevelLoad, _steps - _actions.Count);
        }
    }

    public void SkipTutorial()
    {
        _activate = false;
    }

    /// <summary>
    /// Returns whether the caller may carry out the action: true whenever the tutorial is inactive
    /// or finished, false for any action out of order.
    /// </summary>
    public bool CheckAction(GameEnums.TutorialAction action)
    {
        if (!_activate || _actions.Count == 0)
        {
            return true;
        }

        if (_actions[0] == action)
        {
            bool returnValue = true;
            if (action == GameEnums.TutorialAction.ZoomIn)
            {
                // While the zoom is still above the threshold it is allowed, but the step stays
                // pending. On reaching the threshold, ZoomCoef snaps to it, the step is consumed,
                // and returning false stops further zooming this time.
                if (_pinchZoom.ZoomCoef > _tutorialZooming.x)
                {
                    return true;
                }

                _pinchZoom.ZoomCoef = _tutorialZooming.x;
                returnValue = false;
            }
            else if (action == GameEnums.TutorialAction.ZoomOut)
            {
                if (_pinchZoom.ZoomCoef < _tutorialZooming.y)
                {
                    return true;
                }

                _pinchZoom.ZoomCoef = _tutorialZooming.y;
                returnValue = false;

            }

            _actions.RemoveAt(0);
            if (_actions.Count > 0)
            {
                // Consecutive identical steps share one menu prompt.
                if (_actions[0] != action)
                {
                    _tutorialMenu.NextAction();
                }

                // Grants one item ahead of the step that selects it.
                if (_actions[0] == GameEnums.TutorialAction.MagicWardSelect)
                {
                    _addMagicItemSignal.Fire(GameEnums.Symboltems.MagicWard, 1);
                }
                else if (_actions[0] == GameEnums.TutorialAction.AllInSelect)
                {
                    _addMagicItemSignal.Fire(GameEnums.Symboltems.AllIn, 1);
                }
            }
            else
            {
                AnalyticsManager.LogTutorialComplete(Time.timeSinceLevelLoad);

                // Counts the completion before the menu advances past the last step.
                _runtimeGameConfig.UserData.TutorialComplete++;
                _tutorialMenu.NextAction();
            }

            return returnValue;
        }

        return false;
    }
}
