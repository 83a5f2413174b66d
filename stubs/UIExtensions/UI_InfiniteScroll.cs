// Stand-in for Unity UI Extensions' UI_InfiniteScroll (UnityEngine.UI.Extensions): the content's items
// wrap around. When the ScrollRect moves, an item that is more than half the items' total length from
// the view's centre jumps to the other end (by that total length) and becomes the last or first
// sibling. ReInit (written from the game's call; not in the published library) takes the items again
// and switches the content's layout group off. Items without a step between them (nothing laid them
// out) do not wrap.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class UI_InfiniteScroll : MonoBehaviour
    {
        public bool InitByUser = false;

        private readonly List<RectTransform> _items = new List<RectTransform>();
        [NonSerialized] private ScrollRect _scrollRect;
        [NonSerialized] private bool _listening;
        [NonSerialized] private bool _vertical;
        [NonSerialized] private float _step;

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

        public void ReInit()
        {
            if (_scrollRect == null)
            {
                _scrollRect = ScrollRect.OnOrAbove(this);
            }
            if (_scrollRect == null || _scrollRect.content == null)
            {
                return;
            }

            RectTransform content = _scrollRect.content;
            _vertical = !(_scrollRect.horizontal && !_scrollRect.vertical);
            _items.Clear();
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf)
                {
                    _items.Add(child);
                }
            }
            foreach (var group in content.GetComponents<LayoutGroup>())
            {
                group.enabled = false;
            }

            _step = 0f;
            if (_items.Count > 1)
            {
                Vector2 d = _items[1].anchoredPosition - _items[0].anchoredPosition;
                _step = Mathf.Abs(_vertical ? d.y : d.x);
            }

            if (!_listening)
            {
                _scrollRect.onValueChanged.AddListener(OnScroll);
                _listening = true;
            }
        }

        private void OnScroll(Vector2 position)
        {
            _items.RemoveAll(item => item == null);
            if (_step <= 0f || _items.Count < 2)
            {
                return;
            }
            RectTransform view = _scrollRect.viewport != null ? _scrollRect.viewport : _scrollRect.transform as RectTransform;
            if (view == null)
            {
                return;
            }

            float total = _step * _items.Count;
            Vector2 viewCentre = view.rect.center;
            foreach (var item in _items)
            {
                Vector3 p = view.InverseTransformPoint(item.position);
                float offset = _vertical ? p.y - viewCentre.y : p.x - viewCentre.x;
                if (offset > total / 2f)
                {
                    // Past the top (or right) end: goes round to the bottom (or left).
                    item.anchoredPosition -= _vertical ? new Vector2(0f, total) : new Vector2(total, 0f);
                    if (_vertical)
                    {
                        item.SetAsLastSibling();
                    }
                    else
                    {
                        item.SetAsFirstSibling();
                    }
                }
                else if (offset < -total / 2f)
                {
                    item.anchoredPosition += _vertical ? new Vector2(0f, total) : new Vector2(total, 0f);
                    if (_vertical)
                    {
                        item.SetAsFirstSibling();
                    }
                    else
                    {
                        item.SetAsLastSibling();
                    }
                }
            }
        }
    }
}
