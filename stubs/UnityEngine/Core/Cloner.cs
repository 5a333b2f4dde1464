// Stand-in for the Unity engine: what Object.Instantiate does. A GameObject (or a component's GameObject) is
// cloned with its whole hierarchy: every component and its instance fields (base classes' private ones too);
// references to objects inside the original hierarchy are pointed at their clones, others stay shared.
// Headless; no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Clones a live GameObject, or the GameObject owning a component, in two passes: CopyTree
    /// builds the copied hierarchy and records each original-to-copy pair in a map, then CopyFields
    /// fills each copied component's fields, pointing references into the copied tree through that
    /// map. The new root is then parented or made a scene root, posed, renamed and activated. A
    /// component argument returns its own copy, found through the map.
    /// </summary>
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original as GameObject ?? (original as Component)?.m_gameObject;
            if (srcRoot == null) return original.CloneAsset();
            if (parent != null && !parent.Alive) parent = null;

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CopyTree(srcRoot, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

            var st = srcRoot.m_transform;
            var t = root.m_transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            else SceneData.Target().AddRoot(root);
            if (hasPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null || worldSpace)
            {
                Vector3 ws = st.lossyScale, ps = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                t.position = st.position;
                t.rotation = st.rotation;
                t.m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            root.name = srcRoot.name + "(Clone)";
            if (root.activeInHierarchy) Engine.Activate(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var st = src.m_transform;
            var go = new GameObject(src.name, st is RectTransform) { layer = src.layer, tag = src.tag };
            go.m_activeSelf = src.m_activeSelf;
            var t = go.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            map[src] = go;
            map[st] = t;
            pairs.Add((st, t));
            foreach (var c in src.m_components)
            {
                if (c is Transform || !c.Alive) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.m_children)
            {
                var cgo = CopyTree(child.m_gameObject, map, pairs);
                cgo.m_transform.m_parent = t;
                t.m_children.Add(cgo.m_transform);
            }
            return go;
        }

        /// <summary>Copies the fields declared below the engine's own base classes (so a Transform copies only
        /// what a subclass such as RectTransform adds). Delegates are not copied, and collections other than
        /// arrays and List&lt;T&gt; keep the clone's own (freshly initialised) value.</summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, private and unmarked ones too, unlike Unity, whose
            // Instantiate copies only serialized fields and leaves the rest at their defaults.
            foreach (var f in Fields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (TryCopy(v, map, out var copy)) f.SetValue(dst, copy);
            }
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; !Messages.IsEngineBase(t) && t != typeof(Transform); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool TryCopy(object v, Dictionary<Object, Object> map, out object copy)
        {
            copy = v;
            switch (v)
            {
                case null: return true;
                case Object o: copy = Remap(o, map); return true;
                case string _: return true;
                case Array a:
                    var arr = (Array)a.Clone();
                    if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    copy = arr;
                    return true;
            }
            var type = v.GetType();
            if (type.IsValueType) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) list.Add(Remap(e, map));
                copy = list;
                return true;
            }
            return !(v is IEnumerable);
        }

        static object Remap(object v, Dictionary<Object, Object> map)
            => v is Object o && map.TryGetValue(o, out var m) ? m : v;

        static float Div(float a, float b) => Math.Abs(b) < 1e-20f ? a : a / b;
    }
}
