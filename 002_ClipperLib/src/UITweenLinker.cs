/*
 * Drives a position tween from a ScrollRect's scrolling. On each value change, it measures how far
 * a given RectTransform has moved from its start position in the chosen direction, relative to its
 * height, and passes that as tween progress. Initialize must be called with the rect before
 * scrolling, because it records the start and subscribes to the scroll event. When
 * _checkSharingWindow is set, showing the sharing menu plays the tween forward and freezes this
 * link until the zoom-out signal stops it.
 */
using System.Collections;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class UITweenLinker : MonoBehaviour
{
    
    [SerializeField] private float _koef = 1;
    [SerializeField] private bool _bottomToTop = true;
    [SerializeField] private ScrollRect _scrollRect;
    
    [SerializeField] private UIRectTransformTweenPositition _tweener;

    [SerializeField] private bool _checkSharingWindow;
    
    [Inject] private ShowSharingMenuWithImageSignal _onShowSharingMenuSignal;
    [Inject] private OnSharingZoomoutSignal _onSharingZoomoutSignal;
    
    private RectTransform _mainRect;

    private Vector2 _startPosition;
    private float _curDistance;
    private bool _sharingOpened;
    
    public void Initialize(RectTransform rect)
    {
        _mainRect = rect;

        _startPosition = _mainRect.position;
        
        _scrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
    }

    private void Awake()
    {
        _onShowSharingMenuSignal.Listen(OnShowSharingMenu);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);
    }
    

    private IEnumerator Start()
    {
        // When the stored list position is zero, the start position is re-read one frame later,
        // replacing the one Initialize recorded.
        if (RuntimeGameConfig.ListPosition == Vector3.zero)
        {
            yield return null;
            if (_mainRect != null)
            {
                _startPosition = _mainRect.position;
            }
        }
    }
    
    private void OnDestroy()
    {
        _onShowSharingMenuSignal.Unlisten(OnShowSharingMenu);
        _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
    }
    
    private void OnShowSharingMenu(UISharingMenu.Status status, Texture2D texture, GameObject imageObject)
    {
        if (_checkSharingWindow)
        {
            _sharingOpened = true;
            _tweener.Play(true, null);
        }
    }
    
    private void OnSharingZoomout()
    {
        if (_checkSharingWindow)
        {
            _tweener.Stop(false);
            _sharingOpened = false;    
        }
    }
    
    private void OnScrollRectValueChange(Vector2 position)
    {
        if (_checkSharingWindow && _sharingOpened)
        {
            return;
        }
        
        if (
            (_bottomToTop && _mainRect.position.y >= _startPosition.y) ||
            (!_bottomToTop && _mainRect.position.y <= _startPosition.y)
            )
        {
            // Example: moving 50 units with a height of 200 and _koef 1 gives 0.25; movement in
            // the other direction gives 0.
            _curDistance = Vector2.Distance(_mainRect.position, _startPosition) * _koef / _mainRect.sizeDelta.y;
        }
        else
        {
            _curDistance = 0;
        }
        
        _tweener.OnTween(_curDistance);
    }
}
