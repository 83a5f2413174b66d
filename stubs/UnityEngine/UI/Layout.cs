// Stand-in for Unity's UI layout components (UnityEngine.UI LayoutElement, LayoutGroup and its subclasses,
// CanvasScaler, LayoutRebuilder) and UnityEngine.RectOffset: they hold their settings; no layout is computed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        // -1 means "not set", as in Unity.
        public float minHeight = -1f;
        public float preferredHeight = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
    }

    public static class LayoutRebuilder
    {
        // No layout is computed, so there is nothing to rebuild.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
