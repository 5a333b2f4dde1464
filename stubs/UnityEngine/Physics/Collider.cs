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

        /// <summary>The world-space box enclosing the collider.</summary>
        public Bounds bounds
        {
            get { var b = WorldBox(); return new Bounds((b.Min + b.Max) * 0.5f, b.Max - b.Min); }
        }

        /// <summary>The Rigidbody on this GameObject or the nearest parent, or null.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The point of the collider's box nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => WorldBox().Clamp(position);

        /// <summary>Local shape to world box; the base collider is a point at the transform.</summary>
        internal virtual Aabb WorldBox() => LocalBoxToWorld(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));

        /// <summary>Not destroyed, enabled and on an active GameObject.</summary>
        internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>A local box (centre, half size) through position, rotation and lossy scale; a rotated
        /// box becomes the box enclosing it.</summary>
        internal Aabb LocalBoxToWorld(Vector3 localCenter, Vector3 localHalf)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Quaternion r = t.rotation;
            Vector3 c = t.position + r * new Vector3(localCenter.x * s.x, localCenter.y * s.y, localCenter.z * s.z);
            Vector3 ax = r * new Vector3(Math.Abs(localHalf.x * s.x), 0f, 0f);
            Vector3 ay = r * new Vector3(0f, Math.Abs(localHalf.y * s.y), 0f);
            Vector3 az = r * new Vector3(0f, 0f, Math.Abs(localHalf.z * s.z));
            var e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Aabb(c - e, c + e);
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    /// <summary>A box; center and size are local. Until set, they follow the mesh of a MeshFilter beside it,
    /// as Unity sizes a box added to a mesh object.</summary>
    public class BoxCollider : Collider
    {
        Vector3 _center, _size = new Vector3(1f, 1f, 1f);
        bool sized;

        public Vector3 center { get { FitMesh(); return _center; } set { sized = true; _center = value; } }
        public Vector3 size { get { FitMesh(); return _size; } set { sized = true; _size = value; } }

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
        }

        internal override Aabb WorldBox() => LocalBoxToWorld(center, size * 0.5f);
    }

    /// <summary>A sphere; its radius scales with the largest axis of the lossy scale.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Aabb WorldBox()
        {
            Vector3 s = transform.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = LocalBoxToWorld(center, new Vector3(0f, 0f, 0f)).Min;
            var e = new Vector3(r, r, r);
            return new Aabb(c - e, c + e);
        }
    }

    /// <summary>A capsule along local X (0), Y (1) or Z (2).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Aabb WorldBox()
        {
            Vector3 s = transform.lossyScale;
            float r = Math.Abs(radius), half = Math.Abs(height) * 0.5f;
            Vector3 local;
            // The radius scales with the larger of the two cross axes; the box is then built in local units.
            if (direction == 0) { r *= MaxAbs(s.y, s.z); local = new Vector3(Math.Max(half * Math.Abs(s.x), r), r, r); }
            else if (direction == 2) { r *= MaxAbs(s.x, s.y); local = new Vector3(r, r, Math.Max(half * Math.Abs(s.z), r)); }
            else { r *= MaxAbs(s.x, s.z); local = new Vector3(r, Math.Max(half * Math.Abs(s.y), r), r); }
            Vector3 c = LocalBoxToWorld(center, new Vector3(0f, 0f, 0f)).Min;
            Quaternion q = transform.rotation;
            Vector3 ax = q * new Vector3(local.x, 0f, 0f), ay = q * new Vector3(0f, local.y, 0f), az = q * new Vector3(0f, 0f, local.z);
            var e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Aabb(c - e, c + e);
        }
    }

    /// <summary>A mesh collider: the box of its mesh (sharedMesh, else the MeshFilter's), or a point without one.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Aabb WorldBox()
        {
            Mesh mesh = sharedMesh;
            if (mesh == null) { var f = GetComponent<MeshFilter>(); if (f != null) mesh = f.sharedMesh; }
            if (mesh == null) return base.WorldBox();
            Bounds b = mesh.bounds;
            return LocalBoxToWorld(b.center, b.extents);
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

        public Vector3 Clamp(Vector3 p) => new Vector3(
            Math.Clamp(p.x, Min.x, Max.x), Math.Clamp(p.y, Min.y, Max.y), Math.Clamp(p.z, Min.z, Max.z));
    }
}
