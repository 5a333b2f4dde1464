// Stand-in for the Unity engine: Physics (gravity, ignore rules, ray, line and overlap queries) and
// RaycastHit. Queries test each live collider's world box. Headless; no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a ray hit.</summary>
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    /// <summary>Global physics settings and scene queries.</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>What QueryTriggerInteraction.UseGlobal means: true hits triggers.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) =>
            PhysicsWorld.IgnorePair(collider1, collider2, ignore);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) =>
            PhysicsWorld.IgnoreLayers(layer1, layer2, ignore);

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => PhysicsWorld.LayersIgnored(layer1, layer2);

        // ---- rays ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The nearest collider box the ray enters within maxDistance. A ray starting inside a
        /// collider does not hit that collider.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            if (len < 1e-7f || !(maxDistance >= 0f)) return false;
            Vector3 dir = direction * (1f / len);
            bool found = false;
            float best = float.MaxValue;
            float t = 0f;
            int axis = 0;
            // Each collider counts as its world box, so the hit point lies on that box and the
            // normal set below always points along one world axis. Unity hits the collider's true
            // shape and returns that surface's normal.
            foreach (var (c, _) in Candidates(layerMask, queryTriggerInteraction, b => RayBox(b, origin, dir, out t, out axis)))
            {
                if (t > maxDistance || t >= best) continue;
                best = t;
                found = true;
                float sign = Aabb.Get(dir, axis) > 0f ? -1f : 1f;
                hitInfo = new RaycastHit
                {
                    point = origin + dir * t,
                    normal = Aabb.Set(new Vector3(0f, 0f, 0f), axis, sign),
                    distance = t,
                    collider = c
                };
            }
            return found;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            float len = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            return len > 0f && Raycast(start, d, out _, len, layerMask, queryTriggerInteraction);
        }

        // ---- overlaps ----

        /// <summary>Colliders whose box comes within radius of position, in creation order.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            float r2 = radius * radius;
            foreach (var (c, _) in Candidates(layerMask, queryTriggerInteraction, b =>
            {
                // The distance is measured to the collider's world box. A sphere or a turned box
                // therefore counts as soon as the query reaches a corner of its enclosing box,
                // which Unity's test against the true shape would not count.
                Vector3 d = b.Clamp(position) - position;
                return d.x * d.x + d.y * d.y + d.z * d.z <= r2;
            }))
                found.Add(c);
            return found.ToArray();
        }

        /// <summary>Colliders whose box touches the box (a turned box by the box enclosing it), in creation order.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 ax = orientation * new Vector3(Math.Abs(halfExtents.x), 0f, 0f);
            Vector3 ay = orientation * new Vector3(0f, Math.Abs(halfExtents.y), 0f);
            Vector3 az = orientation * new Vector3(0f, 0f, Math.Abs(halfExtents.z));
            var e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            // A turned query box is widened to the box that encloses it, so this can return
            // colliders that Unity's oriented box test would miss.
            var query = new Aabb(center - e, center + e);
            var found = new List<Collider>();
            foreach (var (c, _) in Candidates(layerMask, queryTriggerInteraction, b => b.Touches(query)))
                found.Add(c);
            return found.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        /// <summary>Colliders on the mask, triggers only when asked, whose box passes test; live ones only.</summary>
        static IEnumerable<(Collider, Aabb)> Candidates(int layerMask, QueryTriggerInteraction q, Func<Aabb, bool> test)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var all = PhysicsWorld.Registered;
            for (int i = 0; i < all.Count; i++)
            {
                Collider c = all[i];
                if (!c.enabled || (c.isTrigger && !triggers)) continue;
                Aabb box = c.WorldBox();
                if (!test(box) || !c.Live) continue;
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
                yield return (c, box);
            }
        }

        /// <summary>Slab test: the distance at which the ray enters the box, and the axis of the face entered.
        /// False when the ray misses, or starts inside the box.</summary>
        static bool RayBox(Aabb b, Vector3 o, Vector3 d, out float tEnter, out int axis)
        {
            tEnter = float.NegativeInfinity;
            axis = 1;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Aabb.Get(o, i), di = Aabb.Get(d, i), lo = b.MinOf(i), hi = b.MaxOf(i);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tEnter >= 0f && !float.IsInfinity(tEnter);
        }
    }
}
