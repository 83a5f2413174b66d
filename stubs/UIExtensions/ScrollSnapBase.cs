// Stand-in for Unity UI Extensions' ScrollSnapBase (UnityEngine.UI.Extensions), which in the published
// library is the abstract base of HorizontalScrollSnap/VerticalScrollSnap. The game only names the
// base, so here it is one concrete component doing both: the pages are ChildObjects (taken from the
// ScrollRect content's children when empty), the snap is vertical when its ScrollRect scrolls only
// vertically. A page is a normalized scroll position (page 0 at the top, or at the left);
// ChangePage sets CurrentPage (raising OnSelectionPageChangedEvent when it changes) and
// OnSelectionChangeStartEvent, then Update eases the ScrollRect there and raises
// OnSelectionChangeEndEvent when it arrives. Ending a drag settles on the nearest page.
// With no page objects at all (nothing describes them) any page from 0 up is taken as is.
// The underscore members are `internal` in the published library and are used by the game, so
// they are public here; [NonSerialized] keeps them (and the other runtime state) out of clones.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollSnapBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class SelectionChangeStartEvent : UnityEvent
        {
        }

        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class SelectionChangeEndEvent : UnityEvent<int>
        {
        }

        public int StartingScreen = 0;
        public float transitionSpeed = 7.5f;
        public GameObject[] ChildObjects = new GameObject[0];

        [NonSerialized] public ScrollRect _scroll_rect;
        [NonSerialized] public RectTransform _screensContainer;
        [NonSerialized] public bool _isVertical;
        [NonSerialized] public bool _lerp;
        [NonSerialized] public int _currentPage;

        [SerializeField] private SelectionChangeStartEvent m_OnSelectionChangeStartEvent = new SelectionChangeStartEvent();
        [SerializeField] private SelectionPageChangedEvent m_OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
        [SerializeField] private SelectionChangeEndEvent m_OnSelectionChangeEndEvent = new SelectionChangeEndEvent();

        [NonSerialized] private bool _initialized;
        [NonSerialized] private bool _pageChosen;
        [NonSerialized] private float _position;
        [NonSerialized] private float _targetPosition;

        public SelectionChangeStartEvent OnSelectionChangeStartEvent
        {
            get => m_OnSelectionChangeStartEvent;
            set => m_OnSelectionChangeStartEvent = value;
        }

        public SelectionPageChangedEvent OnSelectionPageChangedEvent
        {
            get => m_OnSelectionPageChangedEvent;
            set => m_OnSelectionPageChangedEvent = value;
        }

        public SelectionChangeEndEvent OnSelectionChangeEndEvent
        {
            get => m_OnSelectionChangeEndEvent;
            set => m_OnSelectionChangeEndEvent = value;
        }

        public int CurrentPage
        {
            get => _currentPage;
            private set
            {
                if (value != _currentPage)
                {
                    _currentPage = value;
                    m_OnSelectionPageChangedEvent.Invoke(_currentPage);
                }
            }
        }

        // The published library holds the container position the lerp heads for. Here the snap moves
        // in normalized scroll positions, so setting it means "the lerp target is where the content
        // is now" (which is what the game assigns: the container's current localPosition).
        public Vector3 _lerp_target
        {
            get => _screensContainer != null ? _screensContainer.localPosition : Vector3.zero;
            set
            {
                _position = ReadPosition();
                _targetPosition = _position;
            }
        }

        private int PageCount => ChildObjects != null ? ChildObjects.Length : 0;

        protected virtual void Awake()
        {
            EnsureInit();
        }

        protected virtual void Start()
        {
            EnsureInit();
            if (!_pageChosen)
            {
                int count = PageCount;
                _currentPage = count > 0 ? Mathf.Clamp(StartingScreen, 0, count - 1) : Math.Max(0, StartingScreen);
                _position = PageToPosition(_currentPage);
                _targetPosition = _position;
                WritePosition(_position);
                _pageChosen = true;
            }
        }

        public void ChangePage(int page)
        {
            EnsureInit();
            int count = PageCount;
            if (page < 0 || (count > 0 && page >= count))
            {
                Debug.LogWarning("ScrollSnap " + name + ": no page " + page + " (pages: " + count + ")");
                return;
            }

            _pageChosen = true;
            _position = ReadPosition();
            _targetPosition = PageToPosition(page);
            _lerp = true;
            CurrentPage = page;
            m_OnSelectionChangeStartEvent.Invoke();
        }

        protected virtual void Update()
        {
            if (!_lerp)
            {
                return;
            }

            _position = Mathf.Lerp(_position, _targetPosition, Mathf.Clamp01(transitionSpeed * Time.deltaTime));
            if (Mathf.Abs(_position - _targetPosition) < 0.01f)
            {
                _position = _targetPosition;
                _lerp = false;
            }
            WritePosition(_position);

            if (!_lerp)
            {
                m_OnSelectionChangeEndEvent.Invoke(_currentPage);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _lerp = false;
            m_OnSelectionChangeStartEvent.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            ChangePage(PositionToPage(ReadPosition()));
        }

        private void EnsureInit()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            if (_scroll_rect == null)
            {
                _scroll_rect = GetComponent<ScrollRect>();
            }
            if (_scroll_rect != null)
            {
                _screensContainer = _scroll_rect.content;
                _isVertical = _scroll_rect.vertical && !_scroll_rect.horizontal;
            }
            if ((ChildObjects == null || ChildObjects.Length == 0) && _screensContainer != null)
            {
                ChildObjects = new GameObject[_screensContainer.childCount];
                for (int i = 0; i < ChildObjects.Length; i++)
                {
                    ChildObjects[i] = _screensContainer.GetChild(i).gameObject;
                }
            }
            _position = ReadPosition();
            _targetPosition = _position;
        }

        // Page 0 is at the top for a vertical snap (normalized 1) and at the left for a horizontal one.
        private float PageToPosition(int page)
        {
            int count = PageCount;
            if (count <= 1)
            {
                return _isVertical ? 1f : 0f;
            }
            float t = Mathf.Clamp01((float)page / (count - 1));
            return _isVertical ? 1f - t : t;
        }

        private int PositionToPage(float position)
        {
            int count = PageCount;
            if (count <= 1)
            {
                return _currentPage;
            }
            float t = _isVertical ? 1f - position : position;
            return Mathf.Clamp(Mathf.RoundToInt(t * (count - 1)), 0, count - 1);
        }

        private float ReadPosition()
        {
            if (_scroll_rect == null)
            {
                return _position;
            }
            return _isVertical ? _scroll_rect.verticalNormalizedPosition : _scroll_rect.horizontalNormalizedPosition;
        }

        private void WritePosition(float position)
        {
            if (_scroll_rect == null)
            {
                return;
            }
            if (_isVertical)
            {
                _scroll_rect.verticalNormalizedPosition = position;
            }
            else
            {
                _scroll_rect.horizontalNormalizedPosition = position;
            }
        }
    }
}
