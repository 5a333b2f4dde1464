// Stand-in for the Unity engine: the physics world behind Physics, Rigidbody and CharacterController.
// Each physics step moves the bodies (swept axis by axis against world boxes), sends OnCollisionEnter on
// first contact, then sends OnTriggerEnter / Stay / Exit for the overlapping pairs. Headless; no drawing.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Two colliders, in either order.</summary>
    internal readonly struct ColliderPair : IEquatable<ColliderPair>
    {
        public readonly Collider A, B;
        public ColliderPair(Collider a, Collider b) { A = a; B = b; }
        public bool Equals(ColliderPair o) =>
            (ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B)) || (ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A));
        public override bool Equals(object obj) => obj is ColliderPair p && Equals(p);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
    }

    /// <summary>A collider that can stop a mover, with its box at the time it was gathered.</summary>
    internal struct Blocker
    {
        public Collider Col;
        public Aabb Box;
    }

    internal static class PhysicsWorld
    {
        /// <summary>Distance kept between a mover and what stopped it.</summary>
        internal const float Gap = 0.001f;
        /// <summary>Slack for float noise when deciding ahead / behind / overlapping.</summary>
        internal const float Tol = 0.0001f;
        const float BounceThreshold = 2f;
        const float MaxAngularSpeed = 50f;

        static readonly HashSet<ColliderPair> ignoredPairs = new HashSet<ColliderPair>();
        static readonly bool[] ignoredLayers = new bool[32 * 32];

        static List<ColliderPair> triggerPairs = new List<ColliderPair>();
        static HashSet<ColliderPair> triggerSet = new HashSet<ColliderPair>();

        struct Contact { public ColliderPair Pair; public Rigidbody Body; public Vector3 Velocity; }
        static List<Contact> contacts = new List<Contact>();
        static HashSet<ColliderPair> contactSet = new HashSet<ColliderPair>();

        [ModuleInitializer]
        internal static void Init()
        {
            EngineHooks.PhysicsStep += Step;
            EngineHooks.Reset += Reset;
        }

        static void Reset()
        {
            registry.Clear();
            bodies.Clear();
            ignoredPairs.Clear();
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
            triggerPairs.Clear();
            triggerSet.Clear();
            contacts.Clear();
            contactSet.Clear();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.queriesHitTriggers = true;
        }

        // ---- ignore tables ----

        internal static void IgnorePair(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) return;
            var p = new ColliderPair(a, b);
            if (ignore) ignoredPairs.Add(p); else ignoredPairs.Remove(p);
        }

        internal static void IgnoreLayers(int l1, int l2, bool ignore)
        {
            if (l1 < 0 || l1 > 31 || l2 < 0 || l2 > 31) return;
            ignoredLayers[l1 * 32 + l2] = ignore;
            ignoredLayers[l2 * 32 + l1] = ignore;
        }

        internal static bool LayersIgnored(int l1, int l2) =>
            l1 >= 0 && l1 <= 31 && l2 >= 0 && l2 <= 31 && ignoredLayers[l1 * 32 + l2];

        /// <summary>Whether the two never collide or trigger (IgnoreCollision or IgnoreLayerCollision).</summary>
        internal static bool Ignored(Collider a, Collider b) =>
            LayersIgnored(a.gameObject.layer, b.gameObject.layer)
            || (ignoredPairs.Count > 0 && ignoredPairs.Contains(new ColliderPair(a, b)));

        // ---- gathering ----

        /// <summary>Every collider that has woken on an active GameObject, in creation order.</summary>
        static readonly List<Collider> registry = new List<Collider>();

        /// <summary>Every Rigidbody that has woken, in creation order.</summary>
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        internal static void Register(Collider c) => Insert(registry, c);
        internal static void Unregister(Collider c) => registry.Remove(c);
        internal static void Register(Rigidbody rb) => Insert(bodies, rb);
        internal static void Unregister(Rigidbody rb) => bodies.Remove(rb);

        static void Insert<T>(List<T> list, T item) where T : Object
        {
            int id = item.GetInstanceID(), i = list.Count;
            while (i > 0 && list[i - 1].GetInstanceID() > id) i--;
            list.Insert(i, item);
        }

        /// <summary>The collider's body, skipping the search while no body exists.</summary>
        internal static Rigidbody BodyOf(Collider c) => bodies.Count > 0 ? c.attachedRigidbody : null;

        /// <summary>Every collider that has woken (live or not), in creation order: callers test cheap things
        /// first and Live last.</summary>
        internal static List<Collider> Registered => registry;

        /// <summary>Every enabled collider on an active GameObject, in creation order.</summary>
        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>(registry.Count);
            foreach (var c in registry) if (c.Live) list.Add(c);
            return list;
        }

        /// <summary>Whether t is root or one of root's descendants.</summary>
        internal static bool InHierarchy(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (ReferenceEquals(t, root)) return true;
            return false;
        }

        // ---- sweeping ----

        /// <summary>Moves box along one axis by d, stopping Gap short of the nearest blocker ahead of it.
        /// A blocker the box already overlaps lets it move out but not further in, so nothing gets stuck.
        /// touched receives the indices of the blockers it ends up against. Returns the signed distance moved.</summary>
        internal static float Sweep(ref Aabb box, int axis, float d, List<Blocker> blockers, List<int> touched)
        {
            touched.Clear();
            if (d == 0f || float.IsNaN(d)) return 0f;
            float want = Math.Abs(d), best = float.MaxValue;
            int a1 = (axis + 1) % 3, a2 = (axis + 2) % 3;
            var dists = new float[blockers.Count];
            for (int k = 0; k < blockers.Count; k++)
            {
                dists[k] = -1f;
                Aabb o = blockers[k].Box;
                if (!(box.MinOf(a1) < o.MaxOf(a1) - Tol && box.MaxOf(a1) > o.MinOf(a1) + Tol)) continue;
                if (!(box.MinOf(a2) < o.MaxOf(a2) - Tol && box.MaxOf(a2) > o.MinOf(a2) + Tol)) continue;
                float dist;
                if (o.MinOf(axis) < box.MaxOf(axis) - Tol && o.MaxOf(axis) > box.MinOf(axis) + Tol)
                {
                    // Already inside it: free to leave, but not to go deeper (towards its middle).
                    float mine = box.MinOf(axis) + box.MaxOf(axis), its = o.MinOf(axis) + o.MaxOf(axis);
                    if (d > 0f ? mine >= its : mine <= its) continue;
                    dist = 0f;
                }
                else if (d > 0f)
                {
                    if (o.MinOf(axis) < box.MaxOf(axis)) continue;   // behind
                    dist = o.MinOf(axis) - box.MaxOf(axis) - Gap;
                }
                else
                {
                    if (o.MaxOf(axis) > box.MinOf(axis)) continue;
                    dist = box.MinOf(axis) - o.MaxOf(axis) - Gap;
                }
                if (dist < 0f) dist = 0f;
                if (dist > want + Tol) continue;
                dists[k] = dist;
                if (dist < best) best = dist;
            }
            float moved = want;
            if (best != float.MaxValue)
            {
                moved = Math.Min(want, best);
                for (int k = 0; k < dists.Length; k++)
                    if (dists[k] >= 0f && dists[k] <= best + Tol) touched.Add(k);
            }
            float signed = d > 0f ? moved : -moved;
            box = box.Offset(Aabb.Set(new Vector3(0f, 0f, 0f), axis, signed));
            return signed;
        }

        // ---- the step ----

        static void Step()
        {
            float dt = Time.deltaTime;
            if (!(dt > 0f)) return;   // timeScale 0: the simulation stands still, as in Unity

            var cols = LiveColliders();
            var boxes = new Aabb[cols.Count];
            var bodyOf = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++) { boxes[i] = cols[i].WorldBox(); bodyOf[i] = BodyOf(cols[i]); }

            var newContacts = new List<Contact>();
            var newSet = new HashSet<ColliderPair>();
            foreach (var rb in bodies.ToArray())
                MoveBody(rb, dt, cols, boxes, bodyOf, newContacts, newSet);

            // Contacts from the last step that were not hit again stay while the two still touch.
            foreach (var c in contacts)
            {
                if (newSet.Contains(c.Pair)) continue;
                if (!c.Pair.A.Live || !c.Pair.B.Live) continue;
                if (c.Pair.A.WorldBox().Grow(Gap * 3f).Touches(c.Pair.B.WorldBox()))
                {
                    newContacts.Add(c);
                    newSet.Add(c.Pair);
                }
            }
            var entered = new List<Contact>();
            foreach (var c in newContacts) if (!contactSet.Contains(c.Pair)) entered.Add(c);
            contacts = newContacts;
            contactSet = newSet;
            // Only OnCollisionEnter is ever sent. The kept contacts produce no OnCollisionStay or
            // OnCollisionExit, which Unity sends while two colliders keep touching and when they
            // part.
            foreach (var c in entered) SendCollisionEnter(c);

            Triggers();
        }

        static void MoveBody(Rigidbody rb, float dt, List<Collider> cols, Aabb[] boxes, Rigidbody[] bodyOf,
            List<Contact> newContacts, HashSet<ColliderPair> newSet)
        {
            if (rb == null || rb.gameObject == null || !rb.gameObject.activeInHierarchy) return;
            if (rb.isKinematic) { rb.ClearPending(); return; }

            Vector3 v = rb.linearVelocity;
            if (rb.useGravity) v += Physics.gravity * dt;
            v += rb.TakePendingAcceleration() * dt;
            v *= 1f / (1f + Math.Max(0f, rb.linearDamping) * dt);
            var k = rb.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;

            Vector3 w = rb.angularVelocity + rb.TakePendingAngularAcceleration() * dt;
            w *= 1f / (1f + Math.Max(0f, rb.angularDamping) * dt);

            // The body's own solid colliders, as one box.
            var own = new List<int>();
            for (int i = 0; i < cols.Count; i++)
                if (ReferenceEquals(bodyOf[i], rb) && !cols[i].isTrigger) own.Add(i);

            Vector3 start = rb.transform.position;
            Vector3 delta = v * dt;
            bool grounded = false;
            if (own.Count == 0)
            {
                rb.transform.position = start + delta;
            }
            else
            {
                Aabb box = boxes[own[0]];
                foreach (int i in own) box = box.Union(boxes[i]);
                Collider mine = cols[own[0]];
                Aabb reach = box.Union(box.Offset(delta)).Grow(Gap * 4f);
                // Every blocker is a fixed box, including a collider that belongs to another
                // Rigidbody. The mover stops against it, but the other body is neither pushed nor
                // given velocity, whereas Unity exchanges momentum between two dynamic bodies that
                // collide.
                var blockers = new List<Blocker>();
                for (int i = 0; i < cols.Count; i++)
                {
                    Collider c = cols[i];
                    if (c.isTrigger || ReferenceEquals(bodyOf[i], rb) || !boxes[i].Touches(reach)) continue;
                    if (Ignored(mine, c)) continue;
                    blockers.Add(new Blocker { Col = c, Box = boxes[i] });
                }

                Aabb startBox = box;
                var touched = new List<int>();
                Vector3 impact = v;
                for (int pass = 0; pass < 3; pass++)
                {
                    int axis = pass == 0 ? 1 : pass == 1 ? 0 : 2;   // y, then x, then z
                    float want = Aabb.Get(delta, axis);
                    Sweep(ref box, axis, want, blockers, touched);
                    if (touched.Count == 0) continue;
                    float va = Aabb.Get(v, axis);
                    float bounce = 0f, friction = 0f;
                    foreach (int t in touched)
                    {
                        Collider other = blockers[t].Col;
                        var pair = new ColliderPair(mine, other);
                        if (newSet.Add(pair))
                            newContacts.Add(new Contact { Pair = pair, Body = rb, Velocity = impact });
                        bounce = Math.Max(bounce, Bounciness(mine, other));
                        friction = Math.Max(friction, Friction(mine, other));
                    }
                    v = Aabb.Set(v, axis, Math.Abs(va) > BounceThreshold ? -va * bounce : 0f);
                    if (axis == 1 && want < 0f)
                    {
                        // Resting on something: sliding slows by friction times gravity.
                        grounded = true;
                        // Only dynamicFriction enters this slowdown, and only when the body lands
                        // on something below it. staticFriction is never read. Unity also holds a
                        // resting body in place with static friction and applies friction on side
                        // contacts too.
                        float slow = friction * Math.Abs(Physics.gravity.y) * dt;
                        float speed = (float)Math.Sqrt(v.x * v.x + v.z * v.z);
                        if (speed > 0f)
                        {
                            float keep = Math.Max(0f, speed - slow) / speed;
                            v.x *= keep; v.z *= keep;
                        }
                    }
                }
                rb.transform.position = start + (box.Min - startBox.Min);
            }

            // This extra damping on the ground has no Unity counterpart. Contacts also never add
            // spin: w changes only through queued angular acceleration, damping and this factor.
            // In Unity, an off-centre hit sets a body turning.
            if (grounded) w *= 1f / (1f + 8f * dt);   // rolling and spinning die out on the ground
            if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            float spin = (float)Math.Sqrt(w.x * w.x + w.y * w.y + w.z * w.z);
            if (spin > MaxAngularSpeed) { w *= MaxAngularSpeed / spin; spin = MaxAngularSpeed; }
            if (spin > 1e-6f)
            {
                rb.transform.rotation = Quaternion.AngleAxis(spin * dt * (180f / (float)Math.PI), w * (1f / spin)) * rb.transform.rotation;
                if (own.Count > 0) PushOut(rb, own, cols, boxes, bodyOf);
            }
            rb.linearVelocity = v;
            rb.angularVelocity = w;

            foreach (int i in own) boxes[i] = cols[i].WorldBox();
        }

        /// <summary>A turn can swing a box's corners into the ground; lift it out along the shallowest axis.</summary>
        static void PushOut(Rigidbody rb, List<int> own, List<Collider> cols, Aabb[] boxes, Rigidbody[] bodyOf)
        {
            Aabb box = cols[own[0]].WorldBox();
            foreach (int i in own) box = box.Union(cols[i].WorldBox());
            Collider mine = cols[own[0]];
            Vector3 push = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < cols.Count; i++)
            {
                Collider c = cols[i];
                if (c.isTrigger || ReferenceEquals(bodyOf[i], rb) || Ignored(mine, c)) continue;
                Aabb o = boxes[i];
                if (!box.Overlaps(o, Tol)) continue;
                // Only shallow dips are fixed; a body deep inside something is left to pass through.
                float up = o.Max.y - box.Min.y;
                if (up > 0f && up < (box.Max.y - box.Min.y) * 0.5f) { push.y = Math.Max(push.y, up + Gap); }
            }
            if (push.y > 0f) rb.transform.position = rb.transform.position + push;
        }

        static float Bounciness(Collider a, Collider b)
        {
            PhysicsMaterial ma = a.sharedMaterial, mb = b.sharedMaterial;
            if (ma == null && mb == null) return 0f;
            return PhysicsMaterial.Combine(ma != null ? ma.bounciness : 0f, ma != null ? ma.bounceCombine : PhysicsMaterialCombine.Average,
                mb != null ? mb.bounciness : 0f, mb != null ? mb.bounceCombine : PhysicsMaterialCombine.Average);
        }

        static float Friction(Collider a, Collider b)
        {
            PhysicsMaterial ma = a.sharedMaterial, mb = b.sharedMaterial;
            return PhysicsMaterial.Combine(ma != null ? ma.dynamicFriction : 0.6f, ma != null ? ma.frictionCombine : PhysicsMaterialCombine.Average,
                mb != null ? mb.dynamicFriction : 0.6f, mb != null ? mb.frictionCombine : PhysicsMaterialCombine.Average);
        }

        static void SendCollisionEnter(Contact c)
        {
            Collider mine = c.Pair.A, other = c.Pair.B;
            if (mine == null || other == null) return;
            Rigidbody otherBody = other.attachedRigidbody;
            Vector3 rel = c.Velocity - (otherBody != null ? otherBody.linearVelocity : new Vector3(0f, 0f, 0f));
            var toMine = new Collision(other, otherBody, rel);
            var toOther = new Collision(mine, c.Body, rel);
            Send(c.Body != null ? c.Body.gameObject : null, mine.gameObject, "OnCollisionEnter", toMine);
            Send(otherBody != null ? otherBody.gameObject : null, other.gameObject, "OnCollisionEnter", toOther);
        }

        /// <summary>Sends to the collider's GameObject and, when the body sits on another one, to the body's too.</summary>
        static void Send(GameObject bodyObject, GameObject colliderObject, string message, object arg)
        {
            if (colliderObject != null) colliderObject.SendToScripts(message, arg);
            if (bodyObject != null && !ReferenceEquals(bodyObject, colliderObject)) bodyObject.SendToScripts(message, arg);
        }

        // ---- triggers ----

        static void Triggers()
        {
            var cols = LiveColliders();
            int n = cols.Count;
            var boxes = new Aabb[n];
            var body = new Rigidbody[n];
            var moving = new bool[n];
            for (int i = 0; i < n; i++)
            {
                boxes[i] = cols[i].WorldBox();
                body[i] = BodyOf(cols[i]);
                moving[i] = cols[i] is CharacterController || body[i] != null;
            }

            var now = new List<ColliderPair>();
            var nowSet = new HashSet<ColliderPair>();
            for (int i = 0; i < n; i++)
            {
                Collider a = cols[i];
                for (int j = i + 1; j < n; j++)
                {
                    Collider b = cols[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!moving[i] && !moving[j]) continue;
                    if (ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (body[i] != null && ReferenceEquals(body[i], body[j])) continue;
                    if (!boxes[i].Overlaps(boxes[j], 0f)) continue;
                    if (Ignored(a, b)) continue;
                    var p = new ColliderPair(a, b);
                    now.Add(p);
                    nowSet.Add(p);
                }
            }

            var before = triggerPairs;
            var beforeSet = triggerSet;
            triggerPairs = now;
            triggerSet = nowSet;

            foreach (var p in before)
            {
                if (nowSet.Contains(p)) continue;
                // Only a side that still exists hears about it.
                if (p.A != null) SendTrigger(p.A, "OnTriggerExit", p.B);
                if (p.B != null) SendTrigger(p.B, "OnTriggerExit", p.A);
            }
            foreach (var p in now)
            {
                string message = beforeSet.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                SendTrigger(p.A, message, p.B);
                SendTrigger(p.B, message, p.A);
            }
        }

        static void SendTrigger(Collider to, string message, Collider other)
        {
            if (to == null) return;
            Rigidbody rb = to.attachedRigidbody;
            Send(rb != null ? rb.gameObject : null, to.gameObject, message, other);
        }
    }
}
