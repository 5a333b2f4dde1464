// Stand-in for the Unity engine: UnityEngine.Object (names, instance ids, Unity's "destroyed equals null"),
// Destroy, DontDestroyOnLoad, Instantiate and the FindObjectsByType family. Headless; no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int s_nextId;
        int m_id;
        string m_name;
        internal bool m_destroyed;

        public Object() { m_id = ++s_nextId; }

        /// <summary>Creation order (also the instance id); assigned late for objects made without a constructor.</summary>
        internal int Id { get { if (m_id == 0) m_id = ++s_nextId; return m_id; } }

        /// <summary>Not destroyed (components also need a GameObject: one made with `new` is never alive).</summary>
        internal virtual bool Alive => !m_destroyed;

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && o.Alive;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name ?? "";
        internal virtual void SetName(string value) => m_name = value;

        public int GetInstanceID() => Id;

        public override string ToString() => Alive ? name + " (" + GetType().FullName + ")" : "null";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- destroying ----

        /// <summary>Destroys at the end of the current frame (a GameObject with its children and components,
        /// a single component, or an asset).</summary>
        public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0f);

        /// <summary>Destroys once t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);

        /// <summary>Moves a root GameObject (or a component's root GameObject) to the "DontDestroyOnLoad" scene.</summary>
        public static void DontDestroyOnLoad(Object target) => SceneManager.KeepOnLoad(target);

        // ---- cloning ----

        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.Clone(original, null, false, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, true, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, false, default, default);

        /// <summary>A shallow copy of a non-scene object (an asset such as a Material), with a new id.</summary>
        internal Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            copy.m_destroyed = false;
            copy.m_name = GetName() + "(Clone)";
            return copy;
        }

        // ---- finding ----

        /// <summary>Live objects of type T (classes or interfaces) on active GameObjects, in creation order;
        /// disabled components are included, as in Unity.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            Engine.FindAll(typeof(T), o => list.Add((T)o), false);
            return list.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            T found = null;
            Engine.FindAll(typeof(T), o => found = (T)o, true);
            return found;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
    }
}
