// Stand-in for the Unity engine: Collider and its shapes (box, sphere, capsule, mesh). Every shape is
// reduced to its world-space axis-aligned box, taken from the transform's position, rotation and lossy scale.
// Headless; no drawing.
using System;

namespace UnityEngine
{
    /// <summary>Base of every collider. Not a Behaviour, so it keeps its own enabled flag.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        /// <summary>The world-space box enclosing the collider; empty while it is disabled or inactive, as in Unity.</summary>
        public Bounds bounds
        {
            get
            {
                if (!Live) return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                var b = WorldBox();
                return new Bounds((b.Min + b.Max) * 0.5f, b.Max - b.Min);
            }
        }

        /// <summary>The Rigidbody on this GameObject or the nearest parent, or null.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The point of the collider's box nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => WorldBox().Clamp(position);

        Aabb cachedBox;
        Vector3 cachedPosition, cachedScale;
        Quaternion cachedRotation;
        bool cacheValid;

        /// <summary>The world box, recomputed only when the transform or the shape changed.</summary>
        internal Aabb WorldBox()
        {
            Transform t = transform;
            Vector3 p = t.position, sc = t.lossyScale;
            Quaternion r = t.rotation;
            if (cacheValid && Same(p, cachedPosition) && Same(sc, cachedScale)
                && r.x == cachedRotation.x && r.y == cachedRotation.y && r.z == cachedRotation.z && r.w == cachedRotation.w)
                return cachedBox;
            cachedBox = ComputeBox(p, r, sc);
            cachedPosition = p;
            cachedScale = sc;
            cachedRotation = r;
            cacheValid = Cacheable;
            return cachedBox;
        }

        static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        /// <summary>A shape property changed: the next WorldBox recomputes.</summary>
        internal void ShapeChanged() => cacheValid = false;

        internal virtual bool Cacheable => true;

        /// <summary>Local shape to world box; the base collider is a point at the transform.</summary>
        internal virtual Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 scale) =>
            Aabb.Around(position, rotation, new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));

        internal override void OnEngineAwake() => PhysicsWorld.Register(this);
        internal override void OnEngineDestroy() => PhysicsWorld.Unregister(this);

        /// <summary>Not destroyed, enabled and on an active GameObject.</summary>
        internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>A local box (centre, half size) through position, rotation and lossy scale; a rotated
        /// box becomes the box enclosing it.</summary>
        internal static Aabb LocalBoxToWorld(Vector3 position, Quaternion rotation, Vector3 s, Vector3 localCenter, Vector3 localHalf) =>
            Aabb.Around(position, rotation,
                new Vector3(localCenter.x * s.x, localCenter.y * s.y, localCenter.z * s.z),
                new Vector3(Math.Abs(localHalf.x * s.x), Math.Abs(localHalf.y * s.y), Math.Abs(localHalf.z * s.z)));

        /// <summary>Where a local point lands: position + rotation * (point scaled).</summary>
        internal static Vector3 WorldPoint(Vector3 position, Quaternion rotation, Vector3 s, Vector3 local) =>
            Aabb.Around(position, rotation, new Vector3(local.x * s.x, local.y * s.y, local.z * s.z), new Vector3(0f, 0f, 0f)).Min;

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    /// <summary>A box; center and size are local. Until set, they follow the mesh of a MeshFilter beside it,
    /// as Unity sizes a box added to a mesh object.</summary>
    public class BoxCollider : Collider
    {
        Vector3 _center, _size = new Vector3(1f, 1f, 1f);
        bool sized;

        public Vector3 center { get { FitMesh(); return _center; } set { sized = true; _center = value; ShapeChanged(); } }
        public Vector3 size { get { FitMesh(); return _size; } set { sized = true; _size = value; ShapeChanged(); } }

        void FitMesh()
        {
            if (sized) return;
            sized = true;
            var filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null) return;
            Bounds b = mesh.bounds;
            if (b.size.x == 0f && b.size.y == 0f && b.size.z == 0f) return;
            _center = b.center;
            _size = b.size;
            ShapeChanged();
        }

        internal override Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 scale) =>
            LocalBoxToWorld(position, rotation, scale, center, size * 0.5f);
    }

    /// <summary>A sphere; its radius scales with the largest axis of the lossy scale.</summary>
    public class SphereCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f;

        public Vector3 center { get => _center; set { _center = value; ShapeChanged(); } }
        public float radius { get => _radius; set { _radius = value; ShapeChanged(); } }

        internal override Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 s)
        {
            float r = Math.Abs(_radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = WorldPoint(position, rotation, s, _center);
            var e = new Vector3(r, r, r);
            return new Aabb(c - e, c + e);
        }
    }

    /// <summary>A capsule along local X (0), Y (1) or Z (2).</summary>
    public class CapsuleCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f, _height = 2f;
        int _direction = 1;

        public Vector3 center { get => _center; set { _center = value; ShapeChanged(); } }
        public float radius { get => _radius; set { _radius = value; ShapeChanged(); } }
        public float height { get => _height; set { _height = value; ShapeChanged(); } }
        public int direction { get => _direction; set { _direction = value; ShapeChanged(); } }

        internal override Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 s)
        {
            float r = Math.Abs(_radius), half = Math.Abs(_height) * 0.5f;
            Vector3 local;
            // The radius scales with the larger of the two cross axes; the box is then built in world units.
            if (_direction == 0) { r *= MaxAbs(s.y, s.z); local = new Vector3(Math.Max(half * Math.Abs(s.x), r), r, r); }
            else if (_direction == 2) { r *= MaxAbs(s.x, s.y); local = new Vector3(r, r, Math.Max(half * Math.Abs(s.z), r)); }
            else { r *= MaxAbs(s.x, s.z); local = new Vector3(r, Math.Max(half * Math.Abs(s.y), r), r); }
            return Aabb.Around(position, rotation, new Vector3(_center.x * s.x, _center.y * s.y, _center.z * s.z), local);
        }
    }

    /// <summary>A mesh collider: the box of its mesh (sharedMesh, else the MeshFilter's), or a point without one.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>The mesh's bounds can change under it, so the box is never kept.</summary>
        internal override bool Cacheable => false;

        internal override Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Mesh mesh = sharedMesh;
            if (mesh == null) { var f = GetComponent<MeshFilter>(); if (f != null) mesh = f.sharedMesh; }
            if (mesh == null) return base.ComputeBox(position, rotation, scale);
            Bounds b = mesh.bounds;
            return LocalBoxToWorld(position, rotation, scale, b.center, b.extents);
        }
    }

    /// <summary>An axis-aligned box in world space (the stand-in's only collision shape).</summary>
    internal struct Aabb
    {
        public Vector3 Min, Max;
        public Aabb(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        public static Vector3 Set(Vector3 v, int axis, float f)
        {
            if (axis == 0) v.x = f; else if (axis == 1) v.y = f; else v.z = f;
            return v;
        }

        public float MinOf(int axis) => Get(Min, axis);
        public float MaxOf(int axis) => Get(Max, axis);

        public Aabb Offset(Vector3 d) => new Aabb(Min + d, Max + d);
        public Aabb Grow(float by) { var e = new Vector3(by, by, by); return new Aabb(Min - e, Max + e); }
        public Aabb Union(Aabb o) => new Aabb(
            new Vector3(Math.Min(Min.x, o.Min.x), Math.Min(Min.y, o.Min.y), Math.Min(Min.z, o.Min.z)),
            new Vector3(Math.Max(Max.x, o.Max.x), Math.Max(Max.y, o.Max.y), Math.Max(Max.z, o.Max.z)));

        /// <summary>Touching counts.</summary>
        public bool Touches(Aabb o) =>
            Min.x <= o.Max.x && Max.x >= o.Min.x && Min.y <= o.Max.y && Max.y >= o.Min.y && Min.z <= o.Max.z && Max.z >= o.Min.z;

        /// <summary>Overlapping by more than tol on every axis.</summary>
        public bool Overlaps(Aabb o, float tol) =>
            Min.x < o.Max.x - tol && Max.x > o.Min.x + tol && Min.y < o.Max.y - tol && Max.y > o.Min.y + tol
            && Min.z < o.Max.z - tol && Max.z > o.Min.z + tol;

        /// <summary>The box enclosing a box of half size half, centred at offset from position, turned by rotation.</summary>
        public static Aabb Around(Vector3 position, Quaternion rotation, Vector3 offset, Vector3 half)
        {
            float x = rotation.x, y = rotation.y, z = rotation.z, w = rotation.w;
            if (x == 0f && y == 0f && z == 0f)
            {
                Vector3 c0 = position + offset;
                return new Aabb(c0 - half, c0 + half);
            }
            // Rotation matrix of the (normalised) quaternion.
            float n = x * x + y * y + z * z + w * w;
            float k = n > 0f ? 2f / n : 0f;
            float xx = x * x * k, yy = y * y * k, zz = z * z * k, xy = x * y * k, xz = x * z * k, yz = y * z * k;
            float wx = w * x * k, wy = w * y * k, wz = w * z * k;
            float m00 = 1f - yy - zz, m01 = xy - wz, m02 = xz + wy;
            float m10 = xy + wz, m11 = 1f - xx - zz, m12 = yz - wx;
            float m20 = xz - wy, m21 = yz + wx, m22 = 1f - xx - yy;
            var c = new Vector3(
                position.x + m00 * offset.x + m01 * offset.y + m02 * offset.z,
                position.y + m10 * offset.x + m11 * offset.y + m12 * offset.z,
                position.z + m20 * offset.x + m21 * offset.y + m22 * offset.z);
            var e = new Vector3(
                Math.Abs(m00) * half.x + Math.Abs(m01) * half.y + Math.Abs(m02) * half.z,
                Math.Abs(m10) * half.x + Math.Abs(m11) * half.y + Math.Abs(m12) * half.z,
                Math.Abs(m20) * half.x + Math.Abs(m21) * half.y + Math.Abs(m22) * half.z);
            return new Aabb(c - e, c + e);
        }

        public Vector3 Clamp(Vector3 p) => new Vector3(
            Math.Clamp(p.x, Min.x, Max.x), Math.Clamp(p.y, Min.y, Max.y), Math.Clamp(p.z, Min.z, Max.z));
    }
}
