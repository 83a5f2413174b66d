// Stand-in for Unity UI Extensions' UI_ScrollRectOcclusion (UnityEngine.UI.Extensions): keeps the items
// of a ScrollRect's content and deactivates those outside the view (plus one item of margin) each time
// the ScrollRect moves. Initialising also switches the content's layout group off, so items keep the
// places they have; the grid they form (items per line, step along a line and between lines) is read
// from the first items' positions. The members ReInit, ClearItems, SetStatusGridComponents, AddItem,
// UpdateContentSize and GetPosition are not in the published library; they are written from the
// game's calls: GetPosition is the grid place of the next item, UpdateContentSize sizes the content
// along the scroll axis to hold every item. A view without size (nothing describes it) shows everything.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class UI_ScrollRectOcclusion : MonoBehaviour
    {
        public bool InitByUser = false;

        private readonly List<RectTransform> _items = new List<RectTransform>();
        [NonSerialized] private ScrollRect _scrollRect;
        [NonSerialized] private bool _listening;
        [NonSerialized] private bool _gridKnown;
        [NonSerialized] private int _perLine = 1;
        [NonSerialized] private Vector2 _origin;
        [NonSerialized] private Vector2 _inLine;
        [NonSerialized] private Vector2 _across;
        [NonSerialized] private Vector2 _itemSize;
        [NonSerialized] private Vector2 _itemPivot;

        private bool Vertical => _scrollRect == null || !(_scrollRect.horizontal && !_scrollRect.vertical);

        protected virtual void Awake()
        {
            if (!InitByUser)
            {
                ReInit();
            }
        }

        protected virtual void OnDestroy()
        {
            if (_listening && _scrollRect != null)
            {
                _scrollRect.onValueChanged.RemoveListener(OnScroll);
            }
        }

        // Takes in the content's active children not yet kept (and drops destroyed ones), switches the
        // layout group off, reads the grid and hides what is out of view.
        public void ReInit()
        {
            if (!FindScrollRect())
            {
                return;
            }

            _items.RemoveAll(item => item == null);
            RectTransform content = _scrollRect.content;
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf && !_items.Contains(child))
                {
                    _items.Add(child);
                }
            }
            _items.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));

            SetStatusGridComponents(false);
            ReadGrid();

            if (!_listening)
            {
                _scrollRect.onValueChanged.AddListener(OnScroll);
                _listening = true;
            }
            Cull();
        }

        // Shows every kept item again and forgets them (a new set of items follows).
        public void ClearItems()
        {
            foreach (var item in _items)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(true);
                }
            }
            _items.Clear();
            _gridKnown = false;
        }

        // Switches the content's layout group on or off (on: the layout places the items).
        public void SetStatusGridComponents(bool status)
        {
            if (!FindScrollRect())
            {
                return;
            }
            foreach (var group in _scrollRect.content.GetComponents<LayoutGroup>())
            {
                group.enabled = status;
            }
        }

        public void AddItem(RectTransform item)
        {
            if (item == null || _items.Contains(item))
            {
                return;
            }
            _items.Add(item);
            if (!_gridKnown)
            {
                ReadGrid();
            }
            Cull(item);
        }

        // The anchored position of the grid place after the last kept item.
        public Vector2 GetPosition()
        {
            if (!_gridKnown)
            {
                ReadGrid();
            }
            return PlaceOf(_items.Count);
        }

        public void UpdateContentSize()
        {
            if (!FindScrollRect() || _items.Count == 0)
            {
                return;
            }
            if (!_gridKnown)
            {
                ReadGrid();
            }

            RectTransform content = _scrollRect.content;
            int lines = (_items.Count + _perLine - 1) / _perLine;
            Vector2 last = PlaceOf((lines - 1) * _perLine);
            Vector2 size = content.sizeDelta;
            if (Vertical)
            {
                float topMargin = Mathf.Max(0f, -_origin.y - _itemSize.y * (1f - _itemPivot.y));
                size.y = -last.y + _itemSize.y * _itemPivot.y + topMargin;
            }
            else
            {
                float leftMargin = Mathf.Max(0f, _origin.x - _itemSize.x * _itemPivot.x);
                size.x = last.x + _itemSize.x * (1f - _itemPivot.x) + leftMargin;
            }
            content.sizeDelta = size;
            Cull();
        }

        private bool FindScrollRect()
        {
            if (_scrollRect == null)
            {
                _scrollRect = ScrollRect.OnOrAbove(this);
            }
            return _scrollRect != null && _scrollRect.content != null;
        }

        private void ReadGrid()
        {
            _items.RemoveAll(item => item == null);
            if (_items.Count == 0)
            {
                _gridKnown = false;
                return;
            }

            RectTransform first = _items[0];
            _origin = first.anchoredPosition;
            _itemSize = first.rect.size;
            _itemPivot = first.pivot;
            bool vertical = Vertical;

            _perLine = 1;
            while (_perLine < _items.Count && Mathf.Approximately(
                vertical ? _items[_perLine].anchoredPosition.y : _items[_perLine].anchoredPosition.x,
                vertical ? _origin.y : _origin.x))
            {
                _perLine++;
            }
            _inLine = _perLine > 1 ? _items[1].anchoredPosition - _origin : Vector2.zero;
            if (_perLine > 1 && _inLine == Vector2.zero)
            {
                // Items stacked on one spot: nothing laid them out, so take one item per line.
                _perLine = 1;
            }
            _across = _items.Count > _perLine ? _items[_perLine].anchoredPosition - _origin : Vector2.zero;
            if (_across == Vector2.zero)
            {
                _across = vertical ? new Vector2(0f, -_itemSize.y) : new Vector2(_itemSize.x, 0f);
            }
            _gridKnown = true;
        }

        private Vector2 PlaceOf(int index)
        {
            if (!_gridKnown)
            {
                return Vector2.zero;
            }
            return _origin + _inLine * (index % _perLine) + _across * (index / _perLine);
        }

        private void OnScroll(Vector2 position)
        {
            Cull();
        }

        private void Cull()
        {
            _items.RemoveAll(item => item == null);
            foreach (var item in _items)
            {
                Cull(item);
            }
        }

        private void Cull(RectTransform item)
        {
            if (!FindScrollRect())
            {
                return;
            }
            RectTransform view = _scrollRect.viewport != null ? _scrollRect.viewport : _scrollRect.transform as RectTransform;
            if (view == null)
            {
                return;
            }
            Rect viewRect = view.rect;
            bool visible = true;
            if (viewRect.width > 0f && viewRect.height > 0f)
            {
                Rect itemRect = item.rect;
                Vector3 centre = view.InverseTransformPoint(item.TransformPoint(itemRect.center));
                Vector2 size = itemRect.size;
                // One item of margin around the view, so items appear before they scroll in.
                var bounds = new Rect(centre.x - size.x * 1.5f, centre.y - size.y * 1.5f, size.x * 3f, size.y * 3f);
                visible = bounds.Overlaps(viewRect);
            }
            if (item.gameObject.activeSelf != visible)
            {
                item.gameObject.SetActive(visible);
            }
        }
    }
}
