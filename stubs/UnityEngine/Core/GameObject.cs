// Stand-in for the Unity engine: GameObject (components, activation with its script messages, component lookup,
// primitives) and PrimitiveType. Headless; no drawing.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        /// <summary>The scene of a root object (children take their root's).</summary>
        internal SceneData m_scene;

        /// <summary>
        /// Any int is accepted as a layer in this stub, while Unity allows only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag that
        /// is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) { Setup(name, false, true); }

        public GameObject(string name, params Type[] components)
        {
            bool rect = false;
            if (components != null)
                foreach (var t in components) if (t != null && Engine.WantsRectTransform(t)) rect = true;
            Setup(name, rect, true);
            if (components != null)
                foreach (var t in components) if (t != null) AddComponent(t);
        }

        /// <summary>For clones: no scene placement yet (the cloner parents or places them).</summary>
        internal GameObject(string name, bool rect) { Setup(name, rect, false); }

        void Setup(string name, bool rect, bool place)
        {
            Engine.EnsureStarted();
            this.name = name;
            Engine.Register(this);
            var t = rect ? new RectTransform() : new Transform();
            Attach(t);
            m_transform = t;
            if (place) SceneData.Target().AddRoot(this);
        }

        public Transform transform => m_transform;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (t.m_gameObject == null || !t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public Scene scene => new Scene(SceneOf);

        internal SceneData SceneOf => m_transform.root.m_gameObject.m_scene;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was && !now) Engine.Deactivate(this);
            else if (!was && now) Engine.Activate(this);
        }

        // ---- adding ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType.Name + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (typeof(RectTransform).IsAssignableFrom(componentType)) UseRectTransform();
                return m_transform;
            }
            if (Engine.WantsRectTransform(componentType)) UseRectTransform();
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null && Engine.CanAutoAdd(r)) AddComponent(r);

            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            Attach(c);
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        /// <summary>Attaches a freshly made component without any message.</summary>
        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.Register(c);
        }

        /// <summary>Turns this object's Transform into a RectTransform (same place, parent, children).</summary>
        internal void UseRectTransform()
        {
            if (m_transform is RectTransform) return;
            var old = m_transform;
            var rt = new RectTransform();
            rt.m_gameObject = this;
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                int i = old.m_parent.m_children.IndexOf(old);
                old.m_parent.m_children[i] = rt;
            }
            rt.m_children.AddRange(old.m_children);
            foreach (var child in rt.m_children) child.m_parent = rt;
            old.m_children.Clear();
            old.m_parent = null;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            Engine.ReplaceRegistered(old, rt);
            old.m_destroyed = true;
        }

        // ---- lookup ----

        public T GetComponent<T>()
        {
            // Any T is accepted here and simply gives default when nothing matches, whereas Unity
            // throws an ArgumentException when T is neither a Component type nor an interface.
            foreach (var c in m_components) if (c is T t && c.Alive) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && c.Alive) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components) if (c is T t && c.Alive) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(m_transform, includeInactive, result, false);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var go = t.m_gameObject;
                if (go == null || (!includeInactive && !go.activeInHierarchy)) continue;
                var found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // Depth first, this object before its children; inactive objects only when asked.
        static bool Collect<T>(Transform t, bool includeInactive, List<T> list, bool firstOnly)
        {
            var go = t.m_gameObject;
            if (go == null || go.m_destroyed) return false;
            if (includeInactive || go.activeInHierarchy)
                foreach (var c in go.m_components)
                    if (c is T found && c.Alive) { list.Add(found); if (firstOnly) return true; }
            foreach (var child in t.m_children.ToArray())
                if (Collect(child, includeInactive, list, firstOnly) && firstOnly) return true;
            return false;
        }

        // ---- messages (physics part) ----

        /// <summary>Calls the named method (private too) on every MonoBehaviour here, disabled ones included:
        /// with arg when arg != null or the method takes one parameter, else with none.</summary>
        internal void SendToScripts(string message, object arg)
        {
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && mb.Alive) Messages.Send(mb, message, arg);
        }

        // ---- primitives ----

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddByName("UnityEngine.MeshFilter");
            go.AddByName("UnityEngine.MeshRenderer");
            switch (type)
            {
                case PrimitiveType.Cube: go.AddByName("UnityEngine.BoxCollider"); break;
                case PrimitiveType.Sphere: go.AddByName("UnityEngine.SphereCollider"); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddByName("UnityEngine.CapsuleCollider"); break;
                default: go.AddByName("UnityEngine.MeshCollider"); break;
            }
            return go;
        }

        void AddByName(string fullName)
        {
            // A component type not defined in this stub's assembly is skipped without a message,
            // so a primitive can lack its mesh parts or collider, while Unity always adds them.
            var t = typeof(GameObject).Assembly.GetType(fullName);
            if (t != null) AddComponent(t);
        }
    }
}
