/*
 * Steps the camera zoom between the key times of GameConfig's zoom step curve when the zoom
 * buttons are clicked, and plays the panel's tween in response to viewer and sharing signals. Each
 * click reads ZoomCoef from ViewerCameraManager, nudges it by 0.01, picks the neighbouring curve
 * key with GetZoomValue and a speed factor with GetZoomSpeed, then passes the clamped target to
 * CameraManager.OnZooming. Initialize wires every signal and button listener, so nothing responds
 * before it runs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIZoomingPanel : MonoBehaviour, IInitializable
{
    [SerializeField]
    private UnityEngine.UI.Button _zoomInButton;

    [SerializeField]
    private UnityEngine.UI.Button _zoomOutButton;

    [SerializeField]
    private UIRectTransformTweenPositition _tweener;

    [Inject]
    private CameraManager _cameraManager;

    [Inject]
    private ViewerCameraManager _pinchZoom;

    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private GameConfig _gameConfig;

    [Inject]
    private PlayViewerTweenSignal _playViewerTweenSignal;

    [Inject]
    private OnSharingZoominSignal _onSharingZoominSignal;

    [Inject]
    private OnSharingZoomoutSignal _onSharingZoomoutSignal;

    public void Initialize()
    {
        _playViewerTweenSignal.Listen(PlayViewerTweenSignal);
        _onSharingZoominSignal.Listen(OnSharingZoomin);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);

        _zoomInButton.onClick.AddListener(OnZoomInClick);
        _zoomOutButton.onClick.AddListener(OnZoomOutClick);
    }

    private void OnDestroy()
    {
        _playViewerTweenSignal.Unlisten(PlayViewerTweenSignal);
        _onSharingZoominSignal.Unlisten(OnSharingZoomin);
        _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
    }

    /// <summary>
    /// Returns the nearest curve key strictly above the time when zooming out, or strictly below it
    /// when zooming in. If no such key exists, or the time lies outside the curve's key range, it
    /// returns the time unchanged. Example: keys 0.1, 0.3, 0.6, 1.0 with zoom in from 0.59 give
    /// 0.3.
    /// </summary>
    public float GetZoomValue(float time, bool zoomout)
    {
        float result = time;
        if (zoomout)
        {
            if (time >= _gameConfig.CameraOrthoZoomStepCurve.keys.Min((k) => k.time))
            {
                var steps = _gameConfig.CameraOrthoZoomStepCurve.keys.Where((k) => k.time > time);
                if (steps.Any())
                {
                    result = steps.Min((k) => k.time);
                }
            }
        }
        else
        {
            if (time <= _gameConfig.CameraOrthoZoomStepCurve.keys.Max((k) => k.time))
            {
                var steps = _gameConfig.CameraOrthoZoomStepCurve.keys.Where((k) => k.time < time);
                if (steps.Any())
                {
                    result = steps.Max((k) => k.time);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the smallest key time at or above the given time as a speed factor, clamped to 0.1..1,
    /// so smaller zoom steps move slower. A time above every key keeps the full speed of 1.
    /// </summary>
    public float GetZoomSpeed(float time)
    {
        float result = 1f;
        var values = _gameConfig.CameraOrthoZoomStepCurve.keys.Where((k) => k.time >= time);
        if (values.Any())
        {
            result = values.Min((k) => k.time);
        }
        return Mathf.Clamp(result, 0.1f, 1f);
    }

    private void OnZoomInClick()
    {
        float value = _pinchZoom.ZoomCoef;
        if (value > _pinchZoom.MinZoomCoef)
        {
            // The 0.01 nudge means a coefficient a hair above a key, such as 0.6000001, steps past
            // that key instead of returning it and not moving.
            value -= 0.01f;
            float result = GetZoomValue(value, false);
            float speed = GetZoomSpeed(value);
            // The curve key may lie below MinZoomCoef, so the target is clamped back into the
            // camera's allowed range.
            value = Mathf.Clamp(result, _pinchZoom.MinZoomCoef, 1f);
            _cameraManager.OnZooming(true, value, _gameConfig.CameraOrthoZoomSpeedButton * speed, 1f);
        }
    }

    private void OnZoomOutClick()
    {
        float value = _pinchZoom.ZoomCoef;
        if (value < 1f)
        {
            value += 0.01f;
            float result = GetZoomValue(value, true);
            float speed = GetZoomSpeed(value);
            value = Mathf.Clamp(result, _pinchZoom.MinZoomCoef, 1f);
            _cameraManager.OnZooming(false, value, _gameConfig.CameraOrthoZoomSpeedButton * speed, 1f);
        }
    }

    private void PlayViewerTweenSignal()
    {
        // Plays the tween forward only with one-hand control on and no tutorial running; otherwise
        // the panel stays as it is.
        if (_runtimeGameConfig.Settings.OneHandControl && !TutorialManager.Activate)
        {
            _tweener.Play(true, null);
        }
    }

    private void OnSharingZoomin()
    {
        // A sharing zoom-in plays the tween in reverse regardless of settings.
        _tweener.Play(false, null);
    }

    private void OnSharingZoomout()
    {
        PlayViewerTweenSignal();
    }
}
