// Stand-in for Unity's Transform and RectTransform: parent/children, local and world position,
// rotation and scale (world = parent's TransformPoint of local), sibling order, Find by name/path.
// RectTransform keeps anchors, pivot and sizeDelta; anchoredPosition is the local x/y (no layout),
// rect's size is sizeDelta plus the anchors' share of the parent's rect.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = new Vector3(0f, 0f, 0f);
        private Quaternion _localRotation = new Quaternion(0f, 0f, 0f, 1f);
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t._parent != null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index outside 0 to childCount - 1 throws the List's ArgumentOutOfRangeException
            // in this stub, whereas Unity throws a UnityException saying the transform child is
            // out of bounds.
            return _children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: a transform cannot be parented under itself or its children.");
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;
            var oldScene = _gameObject.scene;
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
            else
            {
                _gameObject._scene = oldScene._data;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = _gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                Player.PropagateActivation(_gameObject, nowActive);
            }
        }

        public int GetSiblingIndex()
        {
            // A transform with no parent always reports 0 here, while Unity gives its place among
            // the scene's root objects.
            return _parent != null ? _parent._children.IndexOf(this) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            // Setting the index of a transform with no parent does nothing in this stub, while
            // Unity reorders it among the scene's root objects.
            if (_parent == null)
            {
                return;
            }
            var list = _parent._children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>Finds a child by name, or a descendant by path ("A/B"); inactive ones too.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        // ---- local and world space ----

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return _parent != null ? QMath.Mul(_parent.rotation, _localRotation) : _localRotation; }
            set { _localRotation = _parent != null ? QMath.Mul(QMath.Inverse(_parent.rotation), value) : value; }
        }

        public Vector3 eulerAngles
        {
            get { return QMath.ToEuler(rotation); }
            set { rotation = QMath.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (_parent == null)
                {
                    return _localScale;
                }
                var p = _parent.lossyScale;
                return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
            }
        }

        public Vector3 right
        {
            get { return QMath.Rotate(rotation, new Vector3(1f, 0f, 0f)); }
        }

        public Vector3 up
        {
            get { return QMath.Rotate(rotation, new Vector3(0f, 1f, 0f)); }
        }

        public Vector3 forward
        {
            get { return QMath.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var r = QMath.Rotate(rotation, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z));
            var o = position;
            return new Vector3(o.x + r.x, o.y + r.y, o.z + r.z);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var o = position;
            var r = QMath.Rotate(QMath.Inverse(rotation), new Vector3(p.x - o.x, p.y - o.y, p.z - o.z));
            var s = lossyScale;
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return QMath.Rotate(rotation, d);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            var d = relativeTo == Space.World ? translation : TransformDirection(translation);
            var p = position;
            position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        internal virtual void CopyFrom(Transform source)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { _anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { _anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x - _sizeDelta.x * _pivot.x, a.y - _sizeDelta.y * _pivot.y);
            }
            set
            {
                var max = offsetMax;
                SetOffsets(value, max);
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                var a = anchoredPosition;
                return new Vector2(a.x + _sizeDelta.x * (1f - _pivot.x), a.y + _sizeDelta.y * (1f - _pivot.y));
            }
            set
            {
                var min = offsetMin;
                SetOffsets(min, value);
            }
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            _sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
            anchoredPosition = new Vector2(min.x + _sizeDelta.x * _pivot.x, min.y + _sizeDelta.y * _pivot.y);
        }

        /// <summary>Size: sizeDelta plus (anchorMax - anchorMin) of the parent's rect; origin at -pivot * size.</summary>
        public Rect rect
        {
            get
            {
                float w = _sizeDelta.x;
                float h = _sizeDelta.y;
                if (parent is RectTransform p)
                {
                    var pr = p.rect;
                    w += pr.width * (_anchorMax.x - _anchorMin.x);
                    h += pr.height * (_anchorMax.y - _anchorMin.y);
                }
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            if (source is RectTransform r)
            {
                _anchorMin = r._anchorMin;
                _anchorMax = r._anchorMax;
                _pivot = r._pivot;
                _sizeDelta = r._sizeDelta;
            }
        }
    }

    /// <summary>Quaternion arithmetic for Transform, on the x/y/z/w fields only (Unity's ZXY Euler order).</summary>
    internal static class QMath
    {
        private const float Deg = 57.29578f;

        public static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f)
            {
                return new Quaternion(0f, 0f, 0f, 1f);
            }
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            var p = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inverse(q));
            return new Vector3(p.x, p.y, p.z);
        }

        public static Quaternion Euler(Vector3 e)
        {
            Quaternion Axis(float deg, float ax, float ay, float az)
            {
                float h = deg / Deg * 0.5f;
                float s = (float)System.Math.Sin(h);
                return new Quaternion(ax * s, ay * s, az * s, (float)System.Math.Cos(h));
            }
            return Mul(Mul(Axis(e.y, 0, 1, 0), Axis(e.x, 1, 0, 0)), Axis(e.z, 0, 0, 1));
        }

        public static Vector3 ToEuler(Quaternion q)
        {
            float m12 = 2f * (q.y * q.z - q.w * q.x);
            float x = (float)System.Math.Asin(System.Math.Clamp(-m12, -1f, 1f));
            float y;
            float z;
            if (System.Math.Abs(m12) < 0.9999f)
            {
                y = (float)System.Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                z = (float)System.Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
            }
            else
            {
                y = (float)System.Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
                z = 0f;
            }
            return new Vector3(Wrap(x * Deg), Wrap(y * Deg), Wrap(z * Deg));
        }

        private static float Wrap(float a)
        {
            a %= 360f;
            return a < 0f ? a + 360f : a;
        }
    }
}
