// Stand-in for the Unity engine: CharacterController (an upright capsule moved by Move, stopped by
// colliders axis by axis, stepping up low ledges) and ControllerColliderHit. Headless; no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An upright capsule moved only by Move. It does not fall by itself.</summary>
    public class CharacterController : Collider
    {
        Vector3 _center;
        float _radius = 0.5f, _height = 2f;

        public Vector3 center { get => _center; set { _center = value; ShapeChanged(); } }
        public float radius { get => _radius; set { _radius = value; ShapeChanged(); } }
        public float height { get => _height; set { _height = value; ShapeChanged(); } }
        public float skinWidth { get; set; } = 0.08f;
        public float stepOffset { get; set; } = 0.3f;
        public float slopeLimit { get; set; } = 45f;
        public float minMoveDistance { get; set; } = 0.001f;

        /// <summary>Whether the last Move touched ground below.</summary>
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        /// <summary>The last Move's actual displacement over Time.deltaTime.</summary>
        public Vector3 velocity { get; private set; }

        /// <summary>The capsule's box: the radius follows the larger horizontal scale, the height the vertical
        /// one; the capsule stays upright whatever the rotation.</summary>
        internal override Aabb ComputeBox(Vector3 position, Quaternion rotation, Vector3 s)
        {
            float r = Math.Abs(_radius) * MaxAbs(s.x, s.z);
            float half = Math.Max(Math.Abs(_height * s.y) * 0.5f, r);
            Vector3 c = WorldPoint(position, rotation, s, _center);
            var e = new Vector3(r, half, r);
            return new Aabb(c - e, c + e);
        }

        /// <summary>Moves by motion, stopping against solid colliders: out of any it overlaps, then up first, then
        /// sideways (lifted by stepOffset when it stood on ground, so low ledges are climbed), then down. Sends
        /// OnControllerColliderHit to its own scripts for each collider it was stopped by.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live) return CollisionFlags.None;
            if ((float)Math.Sqrt(motion.x * motion.x + motion.y * motion.y + motion.z * motion.z) < minMoveDistance)
                motion = new Vector3(0f, 0f, 0f);

            Vector3 start = transform.position;
            Aabb box = WorldBox(), startBox = box;
            bool sideways = motion.x != 0f || motion.z != 0f;
            float stepUp = isGrounded && motion.y <= 0f && sideways ? Math.Max(0f, stepOffset) : 0f;

            // Everything solid that this move could reach, except its own colliders and ignored ones.
            Aabb reach = box.Union(box.Offset(motion)).Grow(stepUp + PhysicsWorld.Gap * 4f);
            var blockers = new List<Blocker>();
            foreach (var c in PhysicsWorld.Registered)
            {
                if (c.isTrigger || !c.enabled || ReferenceEquals(c, this)) continue;
                Aabb b = c.WorldBox();
                if (!b.Touches(reach) || !c.Live) continue;
                if (PhysicsWorld.InHierarchy(c.transform, transform) || PhysicsWorld.Ignored(this, c)) continue;
                blockers.Add(new Blocker { Col = c, Box = b });
            }

            // A collider that has moved into it pushes it out first, the shortest way (overlap recovery).
            foreach (var o in blockers)
            {
                if (!box.Overlaps(o.Box, PhysicsWorld.Tol) || Engine.Doomed(o.Col)) continue;
                int axis = 0; float shift = float.MaxValue;
                for (int a = 0; a < 3; a++)
                {
                    float ahead = o.Box.MaxOf(a) - box.MinOf(a) + PhysicsWorld.Gap, back = box.MaxOf(a) - o.Box.MinOf(a) + PhysicsWorld.Gap;
                    if (ahead < Math.Abs(shift)) { axis = a; shift = ahead; }
                    if (back < Math.Abs(shift)) { axis = a; shift = -back; }
                }
                box = box.Offset(Aabb.Set(new Vector3(0f, 0f, 0f), axis, shift));
            }

            var flags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            var touched = new List<int>();
            Vector3 direction = Normalized(motion);

            void Pass(int axis, float d, CollisionFlags flag)
            {
                PhysicsWorld.Sweep(ref box, axis, d, blockers, touched);
                if (touched.Count == 0) return;
                flags |= flag;
                Vector3 normal = Aabb.Set(new Vector3(0f, 0f, 0f), axis, d > 0f ? -1f : 1f);
                Vector3 mid = (box.Min + box.Max) * 0.5f;
                foreach (int k in touched)
                {
                    Aabb o = blockers[k].Box;
                    Vector3 point = Aabb.Set(o.Clamp(mid), axis, d > 0f ? o.MinOf(axis) : o.MaxOf(axis));
                    hits.Add(new ControllerColliderHit(this, blockers[k].Col, point, normal, direction,
                        Distance(box.Min, startBox.Min)));
                }
            }

            if (motion.y > 0f) Pass(1, motion.y, CollisionFlags.Above);
            Aabb unlifted = box;
            var flagsBefore = flags;
            float lift = stepUp > 0f ? PhysicsWorld.Sweep(ref box, 1, stepUp, blockers, touched) : 0f;
            Pass(0, motion.x, CollisionFlags.Sides);
            Pass(2, motion.z, CollisionFlags.Sides);
            if (lift > 0f && (flags & CollisionFlags.Sides) != 0)
            {
                // Stopped at the step's height (a low ceiling's edge): the move at his own height may go farther.
                Aabb lifted = box;
                var liftedFlags = flags;
                var liftedHits = new List<ControllerColliderHit>(hits);
                box = unlifted; flags = flagsBefore; hits.Clear();
                Pass(0, motion.x, CollisionFlags.Sides);
                Pass(2, motion.z, CollisionFlags.Sides);
                if (Across(box, unlifted) > Across(lifted, unlifted)) lift = 0f;
                else { box = lifted; flags = liftedFlags; hits = liftedHits; }
            }
            float down = Math.Min(motion.y, 0f) - lift;
            if (down < 0f) Pass(1, down, CollisionFlags.Below);
            else if (motion.y <= 0f)
            {
                // Not moving down: still standing if the ground is right underneath.
                Aabb probe = box;
                PhysicsWorld.Sweep(ref probe, 1, -PhysicsWorld.Gap * 2f, blockers, touched);
                if (touched.Count > 0) flags |= CollisionFlags.Below;
            }

            Vector3 end = start + (box.Min - startBox.Min);
            transform.position = end;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (end - start) * (1f / dt) : new Vector3(0f, 0f, 0f);

            foreach (var hit in hits)
                if (gameObject != null) gameObject.SendToScripts("OnControllerColliderHit", hit);
            return flags;
        }

        static float Across(Aabb moved, Aabb from) => Math.Abs(moved.Min.x - from.Min.x) + Math.Abs(moved.Min.z - from.Min.z);

        static Vector3 Normalized(Vector3 v)
        {
            float m = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return m > 1e-6f ? v * (1f / m) : new Vector3(0f, 0f, 0f);
        }

        static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    /// <summary>Sent with OnControllerColliderHit: what a CharacterController.Move ran into.</summary>
    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal,
            Vector3 moveDirection, float moveLength)
        {
            this.controller = controller;
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.moveDirection = moveDirection;
            this.moveLength = moveLength;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Vector3 moveDirection { get; }
        public float moveLength { get; }
    }
}
