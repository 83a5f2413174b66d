// Stand-in for Unity's scene components (UnityEngine): Camera (projects with its position, rotation and
// orthographic size or field of view; renders nothing), Collider/BoxCollider/MeshCollider (world bounds),
// Physics.Raycast (hits the nearest collider whose world bounds the ray crosses), Ray, RaycastHit, LayerMask, MeshFilter, Renderer/MeshRenderer, Animator (holds parameters) and
// ParticleSystem (holds its playing state).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Maps points between screen, viewport and world space using the pixel rect, the transform and
    /// the orthographic size or field of view. ScreenPointToRay then feeds Physics.Raycast, which
    /// keeps the nearest enabled collider on an allowed layer whose world bounding box the ray
    /// crosses. Animator and ParticleSystem only record what they are told.
    /// </summary>
    public class Camera : Behaviour
    {
        private float? _aspect;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        // The part of the screen (or target texture) drawn into, normalized.
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        private Vector2 TargetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);

        // rect in pixels of the target.
        public Rect pixelRect
        {
            get
            {
                var size = TargetSize;
                return new Rect(rect.x * size.x, rect.y * size.y, rect.width * size.x, rect.height * size.y);
            }
            set
            {
                var size = TargetSize;
                rect = new Rect(value.x / size.x, value.y / size.y, value.width / size.x, value.height / size.y);
            }
        }

        public float aspect
        {
            get => _aspect ?? (pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f);
            set => _aspect = value;
        }

        // The enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            // Unity has no such fallback: it returns null when no enabled camera carries the tag.
            get
            {
                var cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        // Nothing is drawn.
        public void Render() { }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
        }

        // Half extents of the view at distance z in front of the camera.
        private Vector2 HalfView(float z)
        {
            float halfH = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfH * aspect, halfH);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var half = HalfView(p.z);
            var local = new Vector3((p.x * 2f - 1f) * half.x, (p.y * 2f - 1f) * half.y, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var half = HalfView(local.z);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

        // From the near plane, along the view (orthographic) or away from the camera (perspective).
        public Ray ScreenPointToRay(Vector3 p)
        {
            var origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            var direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }

    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + _direction * distance;
        public override string ToString() => $"Origin: {origin}, Dir: {_direction}";
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// Always the collider's transform here, while Unity gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];

        static LayerMask()
        {
            _names[0] = "Default";
            _names[1] = "TransparentFX";
            _names[2] = "Ignore Raycast";
            _names[4] = "Water";
            _names[5] = "UI";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // No project settings here: a name not met before takes the next free user layer (8..31).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (_names)
            {
                int index = Array.IndexOf(_names, layerName);
                if (index >= 0)
                {
                    return index;
                }
                // Unity instead returns -1 for any name not defined in the project.
                for (int i = 8; i < 32; i++)
                {
                    if (_names[i] == null)
                    {
                        _names[i] = layerName;
                        return i;
                    }
                }
                return -1;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The collider's shape in local space.
        internal virtual Bounds LocalBounds => new Bounds();

        // The axis-aligned box around the transformed local bounds.
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                Vector3 min = local.min, max = local.max;
                var t = transform;
                Bounds? result = null;
                for (int i = 0; i < 8; i++)
                {
                    var corner = t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
                    if (result == null)
                    {
                        result = new Bounds(corner, Vector3.zero);
                    }
                    else
                    {
                        var b = result.Value;
                        b.Encapsulate(corner);
                        result = b;
                    }
                }
                return result.Value;
            }
        }

        // Distance along the ray to this collider, or null when missed.
        internal virtual float? Intersect(Ray ray, float maxDistance) => IntersectBox(bounds, ray, maxDistance);

        // Slab test of a ray against an axis-aligned box.
        internal static float? IntersectBox(Bounds box, Ray ray, float maxDistance)
        {
            // tMin starts at 0, so a ray whose origin is inside the box hits it at distance 0,
            // while Unity's Physics.Raycast does not report colliders the ray starts inside.
            float tMin = 0f, tMax = maxDistance;
            Vector3 o = ray.origin, d = ray.direction, lo = box.min, hi = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        return null;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis], t2 = (hi[axis] - o[axis]) / d[axis];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax)
                {
                    return null;
                }
            }
            return tMin;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Rays test this bounding box rather than the mesh's triangles as in Unity, so they can
        /// hit empty space inside the box.
        /// </summary>
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds();

        // A collider without a mesh is hit by nothing.
        internal override float? Intersect(Ray ray, float maxDistance) =>
            sharedMesh != null ? base.Intersect(ray, maxDistance) : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Collider best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                var distance = collider.Intersect(ray, maxDistance);
                if (distance.HasValue && distance.Value < bestDistance)
                {
                    best = collider;
                    bestDistance = distance.Value;
                }
            }
            if (best == null)
            {
                return false;
            }
            hitInfo = new RaycastHit { collider = best, distance = bestDistance, point = ray.GetPoint(bestDistance) };
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
    }

    public class MeshFilter : Component
    {
        // The same mesh either way (the stand-in does not copy meshes on access).
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        // The renderer's own material (the stand-in does not copy materials on access).
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null)
                {
                    return base.bounds;
                }
                Vector3 min = mesh.bounds.min, max = mesh.bounds.max;
                var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                }
                return b;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    // Holds the parameters it is given; there is no state machine, so triggers stay set until reset.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetTrigger(string name) => _triggers.Add(name);
        public void SetBool(string name, bool value) => _parameters[name] = value;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// withChildren is ignored here, while Unity also plays, stops or pauses the child systems.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true) => isPlaying = false;
        public void Pause(bool withChildren = true) => isPlaying = false;
        /// <summary>
        /// Removes nothing here, while Unity's Clear removes all live particles.
        /// </summary>
        public void Clear(bool withChildren = true) { }
    }
}
