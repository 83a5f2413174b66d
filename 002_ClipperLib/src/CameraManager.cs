/*
 * Animates the main camera between the user's working view and a share preview. On the zoom-in
 * signal it saves the current zoom and position, then zooms fully out and slides to a preview
 * point; on the zoom-out signal it animates back. Each move runs as two coroutines on the shared
 * CoroutineManager, one driving ViewerCameraManager.ZoomCoef and one lerping the camera position.
 * A wrapper coroutine waits for both handles to clear before it fires the matching finished
 * signal. The preview point is fixed in Awake from the screen aspect, and a completed image makes
 * the preview return to the full view.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class CameraManager : MonoBehaviour
{
    [SerializeField]
    private Camera _camera;

    [Inject]
    private ViewerCameraManager _pinchZoom;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private IAPManager _iapManager;

    [Inject]
    private OnSharingZoominFinishedSignal _onSharingZoominFinishedSignal;
    [Inject]
    private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal;
    [Inject]
    private OnSharingZoominSignal _onSharingZoominSignal;
    [Inject]
    private OnSharingZoomoutSignal _onSharingZoomoutSignal;
    [Inject]
    private CompleteImageSignal _completeImageSignal;
    [Inject]
    private ContinueColoringImageSignal _continueColoringImageSignal;
    
    /// <summary>
    /// Zoom and position saved when the preview opens and restored when it closes; after completion
    /// or on continue they are set to the full view (1, origin).
    /// </summary>
    private float _currentZoomKoef;
    private Vector3 _currentCameraPosition;
    /// <summary>
    /// Handle of the wrapper coroutine. The two handles below are nulled by their own coroutines
    /// when they finish and by the Stop methods, and the wrapper waits for both to be null.
    /// </summary>
    private Coroutine _currentZoomCoroutine;
    private Coroutine _currentZoomingCoroutine;
    private Coroutine _currentTranslateCoroutine;
    private bool _completeImage;
    
    [SerializeField]
    private float _verticalCoef = 0.75f;
    [SerializeField]
    private float _verticalCoefTable = 0.68f;
    [SerializeField]
    private float horizontalResolution = 1920f;
    
    [SerializeField]
    private Vector3 _previewPosition = Vector2.zero;
    public Vector3 GetPreviewPosition
    {
        get
        {
            return _previewPosition;
        }
    }

    [SerializeField]
    private float _previewZoomingSpeed = 1f;
    [SerializeField]
    private float _previewTranslateSpeed = 1f;

    private void Awake()
    {
        _onSharingZoominSignal.Listen(PreviewActivate);
        _onSharingZoomoutSignal.Listen(PreviewDeactivate);
        _completeImageSignal.Listen(CompleteImage);
        _continueColoringImageSignal.Listen(ContinueColoringImage);

        // Lerp clamps the aspect to 0..1, so any landscape screen uses the table value. Example
        // for 1080x1920: 0.75 + (0.68 - 0.75) * 0.5625 = 0.7106 of the screen height.
        float verticalscale = Mathf.Lerp(_verticalCoef, _verticalCoefTable, (float)Screen.width / Screen.height);

        // In the tutorial or with a subscription the row moves lower on screen: by 0.05 when
        // width/height is at least 2/3, else by 0.1, which gives 0.6106 in the example.
        if (TutorialManager.Activate || _iapManager.HasSubscription())
        {
            verticalscale -= DisplayInfo.Check34Screen() ? 0.05f : 0.1f;
        }
        var lowerPosition = _camera.ScreenToWorldPoint(new Vector2(0, Screen.height * verticalscale));
        // Only the negated vertical offset is kept; x is 0 and z is taken from the camera when
        // translating.
        _previewPosition = new Vector2(0, -lowerPosition.y);
    }

    private void OnDestroy()
    {
        _onSharingZoominSignal.Unlisten(PreviewActivate);
        _onSharingZoomoutSignal.Unlisten(PreviewDeactivate);
        _completeImageSignal.Unlisten(CompleteImage);
        _continueColoringImageSignal.Unlisten(ContinueColoringImage);
    }

    private void CompleteImage()
    {
        _completeImage = true;
    }

    private void ContinueColoringImage(bool restart)
    {
        // Clearing the saved state here means the next preview close animates to zoom 1 at the
        // origin.
        _completeImage = false;
        _currentZoomKoef = 1;
        _currentCameraPosition = Vector3.zero;
    }

    [SerializeField]
    private float t = 200f;
    /// <summary>
    /// Reference width divided by the aspect and by t; for 1080x1920 this is 1920 / 0.5625 / 200 ≈
    /// 17.07.
    /// </summary>
    public float GetScaleCoef()
    {
        var screenSize = (float)Screen.width / Screen.height;
        return horizontalResolution / screenSize / t;
    }

    #region Zooming

    public void PreviewActivate()
    {
        if (!_completeImage)
        {
            _currentZoomKoef = _pinchZoom.ZoomCoef;
            _currentCameraPosition = Camera.main.transform.position;
        }
        else
        {
            _currentZoomKoef = 1f;
            _currentCameraPosition = Vector3.zero;
        }

        // Stopping the old wrapper does not stop its inner coroutines; OnZooming and OnTranslate
        // stop those themselves before they start new ones.
        if (_currentZoomCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentZoomCoroutine);
        }
        // Passing false zooms out to 1 and moves to the preview point; the finished signal fires
        // only after both inner coroutines end.
        _currentZoomCoroutine = _coroutineManager.StartCoroutine(PreviewZoomingCoroutine(false, () => { _onSharingZoominFinishedSignal.Fire(); }));
    }

    public void PreviewDeactivate()
    {
        _completeImage = false;
        if (_currentZoomCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentZoomCoroutine);
        }
        _currentZoomCoroutine = _coroutineManager.StartCoroutine(PreviewZoomingCoroutine(true, () => { _onSharingZoomoutFinishedSignal.Fire(); }));
    }

    IEnumerator PreviewZoomingCoroutine(bool zooming, System.Action callback)
    {
        OnZooming(zooming, zooming ? _currentZoomKoef : 1f);
        OnTranslate(zooming, zooming ? _currentCameraPosition : _previewPosition);

        yield return new WaitUntil(() => _currentTranslateCoroutine == null && _currentZoomingCoroutine == null);

        if (callback != null)
        {
            callback();
        }
    }

    public void OnZooming(bool zoomin, float finishValue, float speed = -1, float coef = 1f)
    {
        OnZoomingStop();
        // ZoomCoef is kept within 0..1; judging by the loop below, lower values are closer in and
        // 1 is fully out.
        finishValue = Mathf.Clamp01(finishValue);
        _currentZoomingCoroutine = _coroutineManager.StartCoroutine(PreviewZoomCoroutine(zoomin, finishValue, speed, coef));
    }

    public void OnZoomingStop()
    {
        if (_currentZoomingCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentZoomingCoroutine);
            _currentZoomingCoroutine = null;
        }
    }

    IEnumerator PreviewZoomCoroutine(bool zoomin, float finishValue, float speed, float coef)
    {
        if (speed < 0f)
        {
            speed = _previewZoomingSpeed;
        }
        speed *= coef;
        float zoomCoef = _pinchZoom.ZoomCoef;
        // Loops until the target is reached from the moving side; a start already at or past the
        // target skips the loop. Example: going from 0.4 to 1 at speed 1 takes 0.6 s, and the last
        // step is clamped to 1.
        while (!zoomin ? zoomCoef < finishValue : zoomCoef > finishValue)
        {
            if (!zoomin)
            {
                zoomCoef += Time.deltaTime * speed;
                if (zoomCoef > finishValue)
                {
                    zoomCoef = finishValue;
                }
            }
            else
            {
                zoomCoef -= Time.deltaTime * speed;
                if (zoomCoef < finishValue)
                {
                    zoomCoef = finishValue;
                }
            }

            _pinchZoom.ZoomCoef = zoomCoef;
            yield return null;
        }
        // A zoom already at its target (e.g. the preview from the full view) would end inside
        // StartCoroutine, before OnZooming stores its handle; waiting a frame lets the handle clear.
        yield return null;
        _currentZoomingCoroutine = null;
    }

    #endregion

    #region Translate

    public void OnTranslate(bool zoomin, Vector2 finishValue, float speed = -1)
    {
        OnTranslateStop();
        _currentTranslateCoroutine = _coroutineManager.StartCoroutine(PreviewTranslateCoroutine(zoomin, finishValue, speed));
    }

    public void OnTranslateStop()
    {
        if (_currentTranslateCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentTranslateCoroutine);
            _currentTranslateCoroutine = null;
        }
    }

    /// <summary>
    /// Lerps by normalized time, so the move lasts 1/speed seconds whatever the distance. Because
    /// time starts at 0, the loop yields at least once, so OnTranslate stores the handle before
    /// this coroutine clears it.
    /// </summary>
    IEnumerator PreviewTranslateCoroutine(bool zoomin, Vector2 finishValue, float speed)
    {
        if (speed < 0)
        {
            speed = _previewTranslateSpeed;
        }
        Vector3 startPosition = Camera.main.transform.position;
        Vector3 finishPosition = new Vector3(finishValue.x, finishValue.y, startPosition.z);
        float time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime * speed;
            // Vector3.Lerp clamps a time above 1, so the last frame lands exactly on the target.
            Camera.main.transform.position = Vector3.Lerp(startPosition, finishPosition, time);
            yield return null;
        }
        _currentTranslateCoroutine = null;
    }

    #endregion
}
