// Stand-in for Unity's ScrollRect (UnityEngine.UI): drags move the content, inertia and clamping run in
// LateUpdate, the normalized position is read from the content's place in the view, and onValueChanged
// is raised when it moved since the last frame. Without a separate content rect the position is just held.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this one has no IScrollHandler, scrollbars or scrollSensitivity,
    /// so the mouse wheel does not scroll it.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler,
        IEndDragHandler
    {
        // The ScrollRect on the owner's object, else the nearest one above it: how the UI Extensions
        // stand-ins find the ScrollRect they work on.
        internal static ScrollRect OnOrAbove(Component owner)
        {
            var scrollRect = owner.GetComponent<ScrollRect>();
            return scrollRect != null ? scrollRect : owner.GetComponentInParent<ScrollRect>();
        }

        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public bool inertia = true;
        public float decelerationRate = 0.135f;

        private ScrollRectEvent _onValueChanged = new ScrollRectEvent();
        private Vector2 _heldPosition = new Vector2(0f, 1f);
        // Motion state: a clone starts at rest.
        [NonSerialized] private Vector2 _velocity;
        [NonSerialized] private bool _dragging;
        [NonSerialized] private Vector2 _pointerStart;
        [NonSerialized] private Vector2 _contentStart;
        [NonSerialized] private Vector2 _prevContentPosition;
        [NonSerialized] private Vector2 _prevNormalized;
        [NonSerialized] private bool _hasPrev;

        public ScrollRectEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public Vector2 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalized(value.x, true);
                SetNormalized(value.y, false);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalized(true);
            set => SetNormalized(value, true);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalized(false);
            set => SetNormalized(value, false);
        }

        private RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        public void StopMovement()
        {
            _velocity = Vector2.zero;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _velocity = Vector2.zero;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            _pointerStart = eventData.position;
            _contentStart = HasContent() ? content.anchoredPosition : Vector2.zero;
            _dragging = true;
        }

        // Screen movement is taken as movement in the view (canvas scale 1).
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || !HasContent())
            {
                return;
            }
            Vector2 target = _contentStart + (eventData.position - _pointerStart);
            Vector2 move = target - content.anchoredPosition;
            // Unity slows an Elastic drag past an edge with a rubber-band factor; here Elastic
            // content follows the pointer freely and is put back only in LateUpdate once the drag
            // ends.
            if (movementType == MovementType.Clamped)
            {
                move += CalculateOffset(move);
            }
            MoveContent(move);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _dragging = false;
            }
        }

        protected virtual void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (HasContent() && dt > 0f)
            {
                Vector2 offset = CalculateOffset(Vector2.zero);
                if (!_dragging && (offset != Vector2.zero || _velocity != Vector2.zero))
                {
                    if (offset != Vector2.zero)
                    {
                        // Elastic content is put back at once instead of springing back.
                        MoveContent(offset);
                        _velocity = new Vector2(offset.x != 0f ? 0f : _velocity.x, offset.y != 0f ? 0f : _velocity.y);
                    }
                    else if (inertia)
                    {
                        _velocity *= Mathf.Pow(decelerationRate, dt);
                        _velocity = new Vector2(Mathf.Abs(_velocity.x) < 1f ? 0f : _velocity.x,
                            Mathf.Abs(_velocity.y) < 1f ? 0f : _velocity.y);
                        Vector2 move = _velocity * dt;
                        if (movementType == MovementType.Clamped)
                        {
                            // Hitting an edge stops the motion along that axis.
                            Vector2 clamp = CalculateOffset(move);
                            move += clamp;
                            _velocity = new Vector2(clamp.x != 0f ? 0f : _velocity.x, clamp.y != 0f ? 0f : _velocity.y);
                        }
                        MoveContent(move);
                    }
                    else
                    {
                        _velocity = Vector2.zero;
                    }
                }
                if (_dragging && inertia && _hasPrev)
                {
                    Vector2 newVelocity = (content.anchoredPosition - _prevContentPosition) / dt;
                    _velocity = Vector2.Lerp(_velocity, newVelocity, dt * 10f);
                }
                _prevContentPosition = content.anchoredPosition;
            }
            else if (!HasContent() && !_dragging && movementType != MovementType.Unrestricted)
            {
                _heldPosition = new Vector2(Mathf.Clamp01(_heldPosition.x), Mathf.Clamp01(_heldPosition.y));
            }

            Vector2 normalized = normalizedPosition;
            if (_hasPrev && normalized != _prevNormalized)
            {
                _onValueChanged.Invoke(normalized);
            }
            _prevNormalized = normalized;
            _hasPrev = true;
        }

        private bool HasContent()
        {
            RectTransform view = viewRect;
            return content != null && view != null && content != view;
        }

        // Content and view extents along one axis, in the view's local space (scale ignored).
        private void GetBounds(bool x, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            Rect c = content.rect;
            Vector3 offset = view.InverseTransformPoint(content.position);
            viewMin = x ? v.xMin : v.yMin;
            viewSize = x ? v.width : v.height;
            contentMin = (x ? offset.x : offset.y) + (x ? c.xMin : c.yMin);
            contentSize = x ? c.width : c.height;
        }

        private float GetNormalized(bool x)
        {
            if (!HasContent())
            {
                return x ? _heldPosition.x : _heldPosition.y;
            }
            GetBounds(x, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalized(float value, bool x)
        {
            if (!HasContent())
            {
                _heldPosition = x ? new Vector2(value, _heldPosition.y) : new Vector2(_heldPosition.x, value);
                return;
            }
            GetBounds(x, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
            float delta = viewMin - value * (contentSize - viewSize) - contentMin;
            if (Mathf.Abs(delta) <= 0.01f)
            {
                return;
            }
            Vector2 position = content.anchoredPosition;
            content.anchoredPosition = x ? new Vector2(position.x + delta, position.y) : new Vector2(position.x, position.y + delta);
            _velocity = x ? new Vector2(0f, _velocity.y) : new Vector2(_velocity.x, 0f);
        }

        // How far the content must move, after moving by delta, to stay inside the view (enabled axes only).
        private Vector2 CalculateOffset(Vector2 delta)
        {
            if (movementType == MovementType.Unrestricted)
            {
                return Vector2.zero;
            }
            return new Vector2(horizontal ? AxisOffset(true, delta.x) : 0f, vertical ? AxisOffset(false, delta.y) : 0f);
        }

        private float AxisOffset(bool x, float delta)
        {
            GetBounds(x, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
            if (contentSize <= viewSize)
            {
                // Content that fits cannot scroll: it stays where it is.
                return -delta;
            }
            float min = contentMin + delta;
            if (min > viewMin)
            {
                return viewMin - min;
            }
            float max = min + contentSize;
            return max < viewMin + viewSize ? viewMin + viewSize - max : 0f;
        }

        private void MoveContent(Vector2 move)
        {
            if (!horizontal)
            {
                move.x = 0f;
            }
            if (!vertical)
            {
                move.y = 0f;
            }
            if (move != Vector2.zero)
            {
                content.anchoredPosition += move;
            }
        }
    }
}
