// Stand-in for Unity's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text,
// VertexHelper) and the text enums in UnityEngine: they hold their state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}

namespace UnityEngine.UI
{
    // No meshes are built; the helper only stands for the mesh a graphic would fill.
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        [SerializeField] private Color _color = Color.white;
        public bool raycastTarget = true;
        // Not [SerializeField]: an unset material must stay unset (no blank asset filled in).
        private Material _material;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_defaultGraphicMaterial == null)
                {
                    // Unity takes this from the canvas's built-in default material; here it is a
                    // new material with a null shader, made on first use and then shared by every
                    // graphic.
                    _defaultGraphicMaterial = new Material((Shader)null) { name = "Default UI Material" };
                }
                return _defaultGraphicMaterial;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Color color
        {
            get => _color;
            set
            {
                if (_color == value)
                {
                    return;
                }
                _color = value;
                SetVerticesDirty();
            }
        }

        // As in Unity, a graphic without its own material reports the default UI material.
        public virtual Material material
        {
            get => _material != null ? _material : defaultMaterial;
            set
            {
                if (_material == value)
                {
                    return;
                }
                _material = value;
                SetMaterialDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();

        /// <summary>
        /// Empty here; Unity's Graphic registers itself for a canvas rebuild so its mesh is
        /// regenerated, while this stub rebuilds nothing.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        /// <summary>
        /// Also empty; Unity queues a material update for the canvas here.
        /// </summary>
        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float _fillAmount = 1f;

        public float fillAmount
        {
            get => _fillAmount;
            set
            {
                _fillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        // Not [SerializeField]: the game loads a texture only while this is null.
        private Texture _texture;
        [SerializeField] private Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => _texture;
            set
            {
                if (_texture == value)
                {
                    return;
                }
                _texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get => _uvRect;
            set
            {
                _uvRect = value;
                SetVerticesDirty();
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        private Font _font;
        public int fontSize = 14;
        public FontStyle fontStyle = FontStyle.Normal;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool supportRichText = true;
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text
        {
            get => _text;
            set
            {
                string next = value ?? "";
                if (_text == next)
                {
                    return;
                }
                _text = next;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get => _font;
            set
            {
                _font = value;
                SetVerticesDirty();
            }
        }
    }
}
