// Stand-in for the ScrollRectEnsureVisible helper script (global namespace, as the game names it without
// a using; UI Extensions ships one of the same name): CenterOnItem moves the ScrollRect's content so
// the item's centre sits at the view's centre (at once, no animation), remembering where the content
// was; ResetPosition puts it back there.
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    [NonSerialized] private ScrollRect _scrollRect;
    [NonSerialized] private Vector2 _originalPosition;
    [NonSerialized] private bool _moved;

    public void CenterOnItem(RectTransform target)
    {
        if (target == null || !FindScrollRect())
        {
            return;
        }
        RectTransform content = _scrollRect.content;
        RectTransform view = _scrollRect.viewport != null ? _scrollRect.viewport : _scrollRect.transform as RectTransform;
        if (view == null)
        {
            return;
        }

        if (!_moved)
        {
            _originalPosition = content.anchoredPosition;
            _moved = true;
        }
        Vector3 itemCentre = view.InverseTransformPoint(target.TransformPoint(target.rect.center));
        Vector2 viewCentre = view.rect.center;
        Vector2 shift = viewCentre - new Vector2(itemCentre.x, itemCentre.y);
        if (!_scrollRect.horizontal)
        {
            shift.x = 0f;
        }
        if (!_scrollRect.vertical)
        {
            shift.y = 0f;
        }
        _scrollRect.StopMovement();
        content.anchoredPosition += shift;
    }

    public void ResetPosition()
    {
        if (_moved && FindScrollRect())
        {
            _scrollRect.StopMovement();
            _scrollRect.content.anchoredPosition = _originalPosition;
        }
        _moved = false;
    }

    private bool FindScrollRect()
    {
        if (_scrollRect == null)
        {
            _scrollRect = ScrollRect.OnOrAbove(this);
        }
        return _scrollRect != null && _scrollRect.content != null;
    }
}
