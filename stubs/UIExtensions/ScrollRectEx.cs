// Stand-in for Unity UI Extensions' ScrollRectEx (UnityEngine.UI.Extensions): a ScrollRect for nested
// scroll views. A drag that starts mostly along an axis this ScrollRect does not scroll is handed, for
// its whole length, to the nearest parent that handles drags (potential-drag, begin, drag, end);
// other drags scroll this one as usual.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class ScrollRectEx : ScrollRect
    {
        [NonSerialized] private bool _routeToParent;

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            DoForParents<IInitializePotentialDragHandler>(parent => parent.OnInitializePotentialDrag(eventData));
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            float dx = Mathf.Abs(eventData.delta.x);
            float dy = Mathf.Abs(eventData.delta.y);
            _routeToParent = (!horizontal && dx > dy) || (!vertical && dy > dx);
            if (_routeToParent)
            {
                DoForParents<IBeginDragHandler>(parent => parent.OnBeginDrag(eventData));
            }
            else
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (_routeToParent)
            {
                DoForParents<IDragHandler>(parent => parent.OnDrag(eventData));
            }
            else
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (_routeToParent)
            {
                DoForParents<IEndDragHandler>(parent => parent.OnEndDrag(eventData));
            }
            else
            {
                base.OnEndDrag(eventData);
            }
            _routeToParent = false;
        }

        private void DoForParents<T>(Action<T> action) where T : IEventSystemHandler
        {
            Transform parent = transform.parent;
            while (parent != null)
            {
                bool found = false;
                foreach (var component in parent.GetComponents<Component>())
                {
                    if (component is T handler)
                    {
                        action(handler);
                        found = true;
                    }
                }
                if (found)
                {
                    return;
                }
                parent = parent.parent;
            }
        }
    }
}
