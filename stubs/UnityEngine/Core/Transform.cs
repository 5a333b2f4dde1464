// Stand-in for the Unity engine: Transform (full position/rotation/scale hierarchy, siblings, lookups) and the
// RectTransform core (UI adds the layout members in its own partial file). Headless; no drawing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's local position, rotation and scale together with its parent and ordered
    /// child list, and builds world values on request by multiplying the parents' Affine matrices
    /// through LocalToWorld; nothing is cached, so every world read walks up to the root. World
    /// setters convert back into local space through the parent's inverse matrix. Re-parenting
    /// moves the object between its old and new parent's child lists, or the scene's root list, and
    /// then activates or deactivates it when its active-in-hierarchy state changes.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_localRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        // ---- local values ----

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = Normalized(value); }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        // ---- world values ----

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.LocalToWorld().Point(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.LocalToWorld().Inverse().Point(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        /// <summary>World scale: the world matrix with its rotation taken out (exact without skew).</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return m_localScale;
                var m = LocalToWorld();
                var r = Affine.TRS(new Vector3(0f, 0f, 0f), Quaternion.Inverse(rotation), new Vector3(1f, 1f, 1f));
                var s = r * m;
                return new Vector3(s.m00, s.m11, s.m22);
            }
        }

        public Vector3 right { get => rotation * new Vector3(1f, 0f, 0f); set => rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        public Vector3 up { get => rotation * new Vector3(0f, 1f, 0f); set => rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        public Vector3 forward { get => rotation * new Vector3(0f, 0f, 1f); set => rotation = Quaternion.LookRotation(value); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 position) => LocalToWorld().Point(position);
        public Vector3 InverseTransformPoint(Vector3 position) => LocalToWorld().Inverse().Point(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 TransformVector(Vector3 vector) => LocalToWorld().Vector(vector);
        public Vector3 InverseTransformVector(Vector3 vector) => LocalToWorld().Inverse().Vector(vector);

        // ---- movement ----

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
            => position = position + (relativeTo == Space.World ? translation : TransformDirection(translation));
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, new Vector3(0f, 1f, 0f));
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, new Vector3(0f, 1f, 0f));
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----

        public Transform parent { get => m_parent; set => SetParent(value, true); }

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public int childCount => m_children.Count;

        public Transform GetChild(int index)
        {
            // An out-of-range index throws ArgumentOutOfRangeException here, whereas Unity throws
            // a UnityException with this same message.
            if (index < 0 || index >= m_children.Count) throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return m_children[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Re-parents (null: a root of the object's scene); worldPositionStays keeps the world
        /// position, rotation and (as near as it can) scale. Activation follows the new parent.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            for (var a = parent; a != null; a = a.m_parent)
                if (ReferenceEquals(a, this)) { Debug.LogError("SetParent: '" + name + "' cannot be its own ancestor."); return; }
            var go = m_gameObject;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var scene = go.SceneOf;
            if (m_parent != null) m_parent.m_children.Remove(this); else scene?.RemoveRoot(go);
            m_parent = parent;
            if (parent != null) { parent.m_children.Add(this); go.m_scene = null; }
            else scene?.AddRoot(go);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                if (parent != null)
                {
                    var ps = parent.lossyScale;
                    m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
                else m_localScale = ws;
            }
            bool now = go.activeInHierarchy;
            if (was && !now) Engine.Deactivate(go);
            else if (!was && now) Engine.Activate(go);
        }

        public void DetachChildren()
        {
            foreach (var c in m_children.ToArray()) c.SetParent(null, true);
        }

        /// <summary>A direct child by name, or a path of names ("a/b") through children; inactive ones included.</summary>
        public Transform Find(string n)
        {
            if (string.IsNullOrEmpty(n)) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return ReferenceEquals(cur, this) ? null : cur;
        }

        public int GetSiblingIndex()
        {
            if (m_parent != null) return m_parent.m_children.IndexOf(this);
            return m_gameObject.SceneOf?.RootIndex(m_gameObject) ?? 0;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent != null)
            {
                var list = m_parent.m_children;
                list.Remove(this);
                list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            }
            else m_gameObject.SceneOf?.MoveRoot(m_gameObject, index);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>The children, read live by index as Unity's enumerator does.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }

        // ---- matrices ----

        internal Affine LocalToWorld()
        {
            var local = Affine.TRS(m_localPosition, m_localRotation, m_localScale);
            return m_parent == null ? local : m_parent.LocalToWorld() * local;
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-20f ? a : a / b;

        static Quaternion Normalized(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (m < 1e-20f) return new Quaternion(0f, 0f, 0f, 1f);
            return Math.Abs(m - 1f) < 1e-6f ? q : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    /// <summary>The Transform of a UI object. This part only makes it a Transform; the UI part adds the layout.</summary>
    public sealed partial class RectTransform : Transform
    {
    }

    /// <summary>A 3x3 linear part and a translation.</summary>
    internal struct Affine
    {
        public float m00, m01, m02, m10, m11, m12, m20, m21, m22, tx, ty, tz;

        public static Affine TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            float n = x * x + y * y + z * z + w * w;
            float k = n > 1e-20f ? 2f / n : 0f;
            var a = new Affine
            {
                m00 = (1f - k * (y * y + z * z)) * s.x, m01 = k * (x * y - z * w) * s.y, m02 = k * (x * z + y * w) * s.z,
                m10 = k * (x * y + z * w) * s.x, m11 = (1f - k * (x * x + z * z)) * s.y, m12 = k * (y * z - x * w) * s.z,
                m20 = k * (x * z - y * w) * s.x, m21 = k * (y * z + x * w) * s.y, m22 = (1f - k * (x * x + y * y)) * s.z,
                tx = p.x, ty = p.y, tz = p.z,
            };
            return a;
        }

        public static Affine operator *(Affine a, Affine b) => new Affine
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20,
            m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
            m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22,
            m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20,
            m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
            m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22,
            m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20,
            m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
            m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22,
            tx = a.m00 * b.tx + a.m01 * b.ty + a.m02 * b.tz + a.tx,
            ty = a.m10 * b.tx + a.m11 * b.ty + a.m12 * b.tz + a.ty,
            tz = a.m20 * b.tx + a.m21 * b.ty + a.m22 * b.tz + a.tz,
        };

        public Vector3 Vector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);

        public Vector3 Point(Vector3 v)
        {
            var r = Vector(v);
            return new Vector3(r.x + tx, r.y + ty, r.z + tz);
        }

        /// <summary>The inverse; a singular matrix (a zero scale) inverts to zero, as Unity's does.</summary>
        public Affine Inverse()
        {
            float c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
            float c10 = m12 * m20 - m10 * m22, c11 = m00 * m22 - m02 * m20, c12 = m02 * m10 - m00 * m12;
            float c20 = m10 * m21 - m11 * m20, c21 = m01 * m20 - m00 * m21, c22 = m00 * m11 - m01 * m10;
            float det = m00 * c00 + m01 * c10 + m02 * c20;
            float k = Math.Abs(det) < 1e-30f ? 0f : 1f / det;
            var inv = new Affine
            {
                m00 = c00 * k, m01 = c01 * k, m02 = c02 * k,
                m10 = c10 * k, m11 = c11 * k, m12 = c12 * k,
                m20 = c20 * k, m21 = c21 * k, m22 = c22 * k,
            };
            var t = inv.Vector(new Vector3(tx, ty, tz));
            inv.tx = -t.x; inv.ty = -t.y; inv.tz = -t.z;
            return inv;
        }
    }
}
