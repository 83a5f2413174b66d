/*
 * Drives the main camera from touch or mouse input each frame. One finger or the left mouse button
 * pans, two fingers pinch-zoom and pan, the scroll wheel zooms, and a double tap asks
 * CameraManager to zoom to a closer step. Zoom is the camera's orthographic size, kept within a
 * range that Initialize takes from GameConfig scaled by CameraManager.GetScaleCoef; ZoomCoef gives
 * it as a fraction of the maximum. Input is ignored between the sharing zoom-in and
 * zoom-out-finished signals, and direct zoom changes fire CameraZoomSignal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class ViewerCameraManager : IInitializable, ITickable, System.IDisposable
{
	[Inject]
	private GameConfig _gameConfig;

	[Inject]
	private SuperBlurFast _blur;

	[Inject]
	private TutorialManager _tutorialManager;

	[Inject]
	private CameraManager _cameraManager;

	[Inject]
	private CameraZoomSignal _zoomSignal;

	[Inject]
	private OnSharingZoominSignal _onSharingZoominSignal;

	[Inject]
	private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal;

	[Inject]
	private UseSymbolSignal _useSymbolSignal;

	/// <summary>
	/// x is the smallest and y the largest allowed orthographic size.
	/// </summary>
	private Vector2 _cameraMinMaxOrthoZoom;

	private Camera _camera;

	private Camera cam;

	private Vector3 _lastPanPosition;

	private Vector3 _firstPanPosition;

	private bool _wasZoomingLastFrame;

	private bool _wasMoveLastFrame;

	/// <summary>
	/// Finger positions from the previous pinch frame; only their distance is carried forward in
	/// _oldDistance.
	/// </summary>
	private Vector2[] lastZoomPositions;

	private float _oldDistance;

	 private bool _sharingActivate;

	/// <summary>
	/// Time.timeSinceLevelLoad of the first tap of a possible double tap. It is reset to 0 after a
	/// double tap, drag, pinch or tap that ends a drag, and set to -1 by OnUseSymbol.
	/// </summary>
	private float _lastTapTime;

	private Vector2 _lastTapPosition;

	/// <summary>
	/// Canceled when there is no input, Began on press, Moved once a drag passes its threshold, and
	/// Ended on release after a drag.
	/// </summary>
	private TouchPhase _touchPhase = TouchPhase.Canceled;

	public Vector2 CameraMinMaxOrthoZoom
	{
		get
		{
			return _cameraMinMaxOrthoZoom;
		}
	}

	private Transform transform
	{
		get
		{
			return _camera.transform;
		}
	}

	/// <summary>
	/// Example: with a range of (2, 10) and orthographic size 5, ZoomCoef is 0.5.
	/// </summary>
	public float ZoomCoef
	{
		get
		{
			return _camera.orthographicSize / _cameraMinMaxOrthoZoom.y;
		}
		set
		{
			_camera.orthographicSize = Mathf.Clamp(value * _cameraMinMaxOrthoZoom.y, _cameraMinMaxOrthoZoom.x, _cameraMinMaxOrthoZoom.y);
			_zoomSignal.Fire(value);
		}
	}

	/// <summary>
	/// With a range of (2, 10) this is 0.2, the ZoomCoef at full zoom-in.
	/// </summary>
	public float MinZoomCoef
	{
		get
		{
			return _cameraMinMaxOrthoZoom.x / _cameraMinMaxOrthoZoom.y;
		}
	}

	 public TouchPhase TouchPhase
	 {
	 	get
	 	{
	 		return _touchPhase;
	 	}
	 }

	public void Initialize()
	{
		if (_camera == null)
		{
			_camera = Camera.main;
		}
		_cameraMinMaxOrthoZoom = _gameConfig.CameraMinMaxOrthoZoom * _cameraManager.GetScaleCoef();
		// The camera starts fully zoomed out.
		_camera.orthographicSize = _cameraMinMaxOrthoZoom.y;
		_useSymbolSignal.Listen(OnUseSymbol);
		_onSharingZoominSignal.Listen(OnSharingZoomin);
		_onSharingZoomoutFinishedSignal.Listen(OnSharingZoomoutFinished);
	}

	
	public void Dispose()
	{
		_useSymbolSignal.Unlisten(OnUseSymbol);
		_onSharingZoominSignal.Unlisten(OnSharingZoomin);
		_onSharingZoomoutFinishedSignal.Unlisten(OnSharingZoomoutFinished);
	}


	 public void Tick()
	 {
	 	// UI hit-testing only applies when no gesture is in progress, so a drag that began on the
	 	// scene keeps working when the pointer crosses UI.
	 	if (!_sharingActivate && (_touchPhase != TouchPhase.Canceled || !IsPointerOverUIObject()))
	 	{
	 		// tvOS always takes the mouse path, even where touch is supported.
	 		if (Input.touchSupported && Application.platform != RuntimePlatform.tvOS)
	 		{
	 			HandleTouch();
	 		}
	 		else
	 		{
	 			HandleMouse();
	 		}
	 	}
	 }

	 private void HandleTouch()
	 {
	 	switch (Input.touchCount)
	 	{
	 	case 0:
	 		_touchPhase = TouchPhase.Canceled;
	 		_wasZoomingLastFrame = false;
	 		_wasMoveLastFrame = false;
	 		_blur.DeactivateOnlyRaw();
	 		break;
	 	case 1:
	 	{
	 		Vector3 mousePosition = Input.mousePosition;
	 		// A frame whose pointer lies outside the screen is skipped, leaving all gesture state
	 		// unchanged.
	 		if (mousePosition.x < 0f || mousePosition.x >= Screen.width || mousePosition.y < 0f || mousePosition.y >= Screen.height)
	 		{
	 			break;
	 		}
	 		_wasZoomingLastFrame = false;
	 		Touch touch = Input.GetTouch(0);
	 		if (touch.phase == TouchPhase.Began)
	 		{
	 			_firstPanPosition = touch.position;
	 			_touchPhase = TouchPhase.Began;
	 			_wasMoveLastFrame = true;
	 			_lastPanPosition = mousePosition;
	 		}
	 		else if (_wasMoveLastFrame && touch.phase == TouchPhase.Moved)
	 		{
	 			// Panning starts only after the finger moves more than 10 pixels from where it
	 			// touched down; once the phase is Moved, it pans every frame.
	 			if (_touchPhase == TouchPhase.Moved || Vector2.Distance(_firstPanPosition, touch.position) > 10f)
	 			{
	 				_blur.ActivateOnlyRaw();
	 				// The offset is last position minus current, so the camera moves opposite to
	 				// the finger.
	 				PanCamera(_lastPanPosition - mousePosition, _gameConfig.CameraTranslateSpeed);
	 				_lastPanPosition = mousePosition;
	 				_touchPhase = TouchPhase.Moved;
	 			}
	 		}
	 		else if (touch.phase == TouchPhase.Ended)
	 		{
	 			if (!TutorialManager.Activate)
	 			{
	 				Vector3 tapPosition = Camera.main.ScreenToWorldPoint(touch.position);
	 				// A tap counts as the second of a double tap when it comes within
	 				// DoubleTapDelay of the first and lands within 2 × ZoomCoef world units of it,
	 				// so the allowed distance shrinks as the view zooms in.
	 				if (Time.timeSinceLevelLoad - _lastTapTime < _gameConfig.DoubleTapDelay && Vector2.Distance(_lastTapPosition, tapPosition) < 2f * ZoomCoef)
	 				{
	 					if (tapPosition.x >= _gameConfig.CameraTranslateMinMaxValue.x && tapPosition.x <= _gameConfig.CameraTranslateMinMaxValue.z && tapPosition.y >= _gameConfig.CameraTranslateMinMaxValue.y && tapPosition.y <= _gameConfig.CameraTranslateMinMaxValue.w)
	 					{
	 						// Zoom steps: above 0.5 go to 0.3, above 0.15 go to 0.1, and at 0.15
	 						// or below nothing happens. Example: ZoomCoef 0.8 gives target 0.3 and
	 						// a last argument of 0.5.
	 						float targetZoom = -1f;
	 						float zoomCoef = ZoomCoef;
	 						if (zoomCoef > 0.5f)
	 						{
	 							targetZoom = 0.3f;
	 						}
	 						else if (zoomCoef > 0.15f)
	 						{
	 							targetZoom = 0.1f;
	 						}
	 						if (targetZoom > 0f)
	 						{
	 							bool zoomIn = zoomCoef > targetZoom;
	 							_cameraManager.OnZooming(zoomIn, targetZoom, -1f, Mathf.Abs(targetZoom - zoomCoef));
	 							_cameraManager.OnTranslate(zoomIn, tapPosition, -1f);
	 						}
	 					}
	 					// Reset after any double tap, even one outside the translate bounds, so a
	 					// third tap starts a new pair.
	 					_lastTapTime = 0f;
	 				}
	 				else if (_lastTapTime < 0f)
	 				{
	 					// After OnUseSymbol, the next tap only clears the -1 and does not start a
	 					// pair.
	 					_lastTapTime = 0f;
	 				}
	 				else
	 				{
	 					_lastTapTime = Time.timeSinceLevelLoad;
	 				}
	 				_lastTapPosition = tapPosition;
	 			}
	 			_blur.DeactivateOnlyRaw();
	 			// A release that ends a drag cannot be the first tap of a double tap.
	 			if (_touchPhase == TouchPhase.Moved)
	 			{
	 				_touchPhase = TouchPhase.Ended;
	 				_lastTapTime = 0f;
	 			}
	 		}
	 		break;
	 	}
	 	case 2:
	 	{
	 		Vector3 mousePosition = Input.mousePosition;
	 		if (mousePosition.x < 0f || mousePosition.x >= Screen.width || mousePosition.y < 0f || mousePosition.y >= Screen.height)
	 		{
	 			break;
	 		}
	 		// A second finger cancels any pending double tap.
	 		_lastTapTime = 0f;
	 		Touch firstTouch = Input.GetTouch(0);
	 		Touch secondTouch = Input.GetTouch(1);
	 		// A pinch proceeds from a single-finger press already in progress, or from both
	 		// fingers landing in the same frame.
	 		if (!_wasMoveLastFrame && firstTouch.phase == TouchPhase.Began && secondTouch.phase == TouchPhase.Began)
	 		{
	 			_blur.ActivateOnlyRaw();
	 			_wasMoveLastFrame = true;
	 		}
	 		if (_wasMoveLastFrame)
	 		{
	 			_touchPhase = TouchPhase.Moved;
				Vector2[] positions = new Vector2[2]
				{
				    firstTouch.position,
				    secondTouch.position
				};
	 			// The first pinch frame only records the baseline distance and pan anchor; zooming
	 			// starts on the next frame.
	 			if (!_wasZoomingLastFrame)
	 			{
	 				_blur.ActivateOnlyRaw();
	 				lastZoomPositions = positions;
	 				_wasZoomingLastFrame = true;
	 				_lastPanPosition = mousePosition;
	 				_oldDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
	 			}
	 			else
	 			{
	 				float fingerDistance = Vector2.Distance(positions[0], positions[1]);
	 				float offset = fingerDistance - _oldDistance;
	 				// Spreading the fingers gives a positive offset, which ZoomCamera subtracts
	 				// from the size to zoom in. The speed scales with ZoomCoef, so steps shrink as
	 				// the view zooms in.
	 				ZoomCamera(offset, _gameConfig.CameraOrthoZoomSpeedTouch * ZoomCoef);
	 				lastZoomPositions = positions;
	 				_oldDistance = fingerDistance;
	 				float panDistance = Vector3.Distance(_lastPanPosition, mousePosition);
	 				if (panDistance > 0f)
	 				{
	 					PanCamera(_lastPanPosition - mousePosition, _gameConfig.CameraTranslateSpeed);
	 					_lastPanPosition = mousePosition;
	 				}
	 			}
	 			if (firstTouch.phase == TouchPhase.Ended && secondTouch.phase == TouchPhase.Ended)
	 			{
	 				_blur.DeactivateOnlyRaw();
	 			}
	 			else if (firstTouch.phase == TouchPhase.Ended)
	 			{
	 				_lastPanPosition = secondTouch.position;
	 			}
	 			else if (secondTouch.phase == TouchPhase.Ended)
	 			{
	 				_lastPanPosition = firstTouch.position;
	 			}
	 		}
	 		break;
	 	}
	 	}
	 }

	 private void HandleMouse()
	 {
	 	Vector3 mousePosition = Input.mousePosition;
	 	if (mousePosition.x < 0f || mousePosition.x >= Screen.width || mousePosition.y < 0f || mousePosition.y >= Screen.height)
	 	{
	 		return;
	 	}
	 	if (Input.GetMouseButtonDown(0))
	 	{
	 		_lastPanPosition = mousePosition;
	 		_touchPhase = TouchPhase.Began;
	 	}
	 	else if (Input.GetMouseButton(0))
	 	{
	 		float panDistance = Vector3.Distance(_lastPanPosition, mousePosition);
	 		if (panDistance > 0f)
	 		{
	 			PanCamera(_lastPanPosition - mousePosition, _gameConfig.CameraTranslateSpeed);
	 			_lastPanPosition = mousePosition;
	 		}
	 		// A mouse drag becomes Moved once a frame moves more than 0.1 pixels.
	 		if (_touchPhase == TouchPhase.Began && panDistance > 0.1f)
	 		{
	 			_touchPhase = TouchPhase.Moved;
	 		}
	 	}
	 	else if (Input.GetMouseButtonUp(0))
	 	{
	 		if (_touchPhase == TouchPhase.Moved)
	 		{
	 			_touchPhase = TouchPhase.Ended;
	 		}
	 	}
	 	else
	 	{
	 		// With no button activity the phase returns to Canceled, so UI hit-testing applies
	 		// again.
	 		_touchPhase = TouchPhase.Canceled;
	 	}
	 	// The scroll wheel is checked every frame, whether or not a button is held.
	 	float offset = Input.GetAxis("Mouse ScrollWheel");
	 	ZoomCamera(offset, _gameConfig.CameraOrthoZoomSpeedMouse);
	 }

	 private void PanCamera(Vector3 offset, float speed)
	 {
	 	if (!TutorialManager.Activate)
	 	{
	 		speed *= ZoomCoef;
	 		// World units per screen pixel: the orthographic size is half the view height, so 2 ×
	 		// size / (rect height × Screen.height). Example: size 5, full-height rect and a
	 		// 1000-pixel screen give 0.01.
	 		speed = _camera.orthographicSize / _camera.rect.height / Screen.height * 2f;
	 		Vector3 move = new Vector2(offset.x * speed, offset.y * speed);
	 		PanCamera(move);
	 	}
	 }

	 private void PanCamera(Vector3 move)
	 {
	 	transform.Translate(move, Space.World);
	 	Vector3 position = transform.position;
	 	// CameraTranslateMinMaxValue packs the x bounds into x and z, and the y bounds into y and
	 	// w.
	 	position.x = Mathf.Clamp(transform.position.x, _gameConfig.CameraTranslateMinMaxValue.x, _gameConfig.CameraTranslateMinMaxValue.z);
	 	position.y = Mathf.Clamp(transform.position.y, _gameConfig.CameraTranslateMinMaxValue.y, _gameConfig.CameraTranslateMinMaxValue.w);
	 	transform.position = position;
	 }

	 private void ZoomCamera(float offset, float speed)
	 {
	 	// Offsets under 0.001 are ignored. During a tutorial, zoom applies only if CheckAction
	 	// accepts the direction; a zero or negative offset counts as zoom out.
	 	if (!(Mathf.Abs(offset) < 0.001f) && (!TutorialManager.Activate || _tutorialManager.CheckAction((offset <= 0f) ? GameEnums.TutorialAction.ZoomOut : GameEnums.TutorialAction.ZoomIn)))
	 	{
	 		// Example: size 5, offset 0.1 and speed 10 give 4, clamped to the allowed range.
	 		_camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize - offset * speed, _cameraMinMaxOrthoZoom.x, _cameraMinMaxOrthoZoom.y);
	 		_zoomSignal.Fire(ZoomCoef);
	 	}
	 }

	private void OnSharingZoomin()
	{
		_sharingActivate = true;
	}

	private void OnSharingZoomoutFinished()
	{
		_sharingActivate = false;
	}

	public static bool IsPointerOverUIObject()
	{
		Vector3 mousePosition = Input.mousePosition;
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = new Vector2(mousePosition.x, mousePosition.y);
		List<RaycastResult> list = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, list);
		// Any event-system raycast hit at the pointer counts as UI, whatever the object.
		return list.Count > 0;
	}

	private void OnUseSymbol(LayerSymbolItem symbol)
	{
		// -1 makes the next tap only reset the time to 0, so it cannot begin a double-tap pair.
		_lastTapTime = -1f;
	}
}
