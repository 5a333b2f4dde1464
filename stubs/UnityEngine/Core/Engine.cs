// Stand-in for the Unity engine: the host-facing frame loop (Engine) and the object bookkeeping behind it:
// script messages, Start/Update/LateUpdate order, activation, end-of-frame destroys and the start-up hooks.
// Headless; no drawing. One frame: Time advances -> pending scene loads -> EngineHooks.BeginFrame -> Start ->
// EngineHooks.PhysicsStep -> Update -> coroutines -> LateUpdate -> destroys -> EngineHooks.EndFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The length of every frame in unscaled seconds.</summary>
        public const float FrameSeconds = 1f / 60f;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
        static MonoBehaviour[] updaterSnapshot = new MonoBehaviour[0];
        static bool updatersChanged, anyDestroyed;
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object target, double due)> delayedDestroys = new List<(Object, double)>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static bool started, afterSceneLoadDone, inFrame;
        static int building;

        /// <summary>True once Application.Quit was called (Run stops early then).</summary>
        public static bool QuitRequested => Application.s_quitRequested;

        internal static bool InFrame => inFrame;

        /// <summary>Registers a scene: SceneManager.LoadScene(name) runs build, and the objects it makes belong to
        /// that scene. Their Awake/OnEnable run after build returns, as if the scene had been deserialised, so
        /// fields set in build play the part of inspector values.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A scene needs a name.", nameof(name));
            builders[name] = build ?? throw new ArgumentNullException(nameof(build));
        }

        /// <summary>One frame.</summary>
        public static void Step()
        {
            EnsureStarted();
            Time.Advance();
            SceneManager.ProcessLoads();
            AfterFirstSceneLoad();
            inFrame = true;
            try
            {
                EngineHooks.RaiseBeginFrame();
                RunStarts();
                // The physics hook is raised exactly once per frame, between Start and Update,
                // whereas Unity runs its fixed-timestep physics and FixedUpdate zero, one or
                // several times a frame depending on how much time has passed.
                EngineHooks.RaisePhysicsStep();
                RunUpdates(false);
                Coroutines.RunFrame();
                RunUpdates(true);
                ProcessDestroys();
                if (Application.s_quitRequested) SendQuit();
            }
            finally { inFrame = false; }
            EngineHooks.RaiseEndFrame();
            Compact();
        }

        /// <summary>Steps until that much unscaled time has passed (stops early once Application.Quit was called).</summary>
        public static void Run(float seconds)
        {
            // Every frame counts as the constant FrameSeconds, while Unity's frames follow real
            // elapsed time. For example, Run(0.5f) gives ceil(30 - 0.0001) = 30 frames; the small
            // epsilon stops float error in the division from adding an extra frame.
            int frames = (int)Math.Ceiling(seconds / FrameSeconds - 1e-4);
            for (int i = 0; i < frames && !Application.s_quitRequested; i++) Step();
        }

        /// <summary>Forgets everything, as leaving play mode does: every GameObject (DontDestroyOnLoad ones too) is
        /// destroyed with its OnDisable and OnDestroy, so the game's static registries let go of it; scenes and
        /// registered builders are cleared, Time goes back to 0 and timeScale to 1, the other parts reset
        /// (EngineHooks.Reset), and the RuntimeInitializeOnLoadMethod hooks will run again.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyNow(go);
            foreach (var c in components)
            {
                c.m_destroyed = true;
                if (c is MonoBehaviour mb) mb.m_coroutines.Clear();
            }
            foreach (var go in gameObjects) go.m_destroyed = true;
            gameObjects.Clear();
            components.Clear();
            updaters.Clear();
            updaterSnapshot = new MonoBehaviour[0];
            updatersChanged = anyDestroyed = false;
            pendingStart.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            builders.Clear();
            Coroutines.Reset();
            SceneManager.Reset();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            started = afterSceneLoadDone = inFrame = false;
            building = 0;
            EngineHooks.RaiseReset();
        }

        // ---- registry ----

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static void Register(Component c)
        {
            components.Add(c);
            if (building > 0) c.m_deferAwake = true;
            if (c is MonoBehaviour mb)
            {
                var set = mb.m_msgs = Messages.For(mb.GetType());
                if (set.Update != null || set.LateUpdate != null)
                {
                    int i = updaters.Count;
                    while (i > 0 && updaters[i - 1].m_msgs.Order > set.Order) i--;
                    updaters.Insert(i, mb);
                    updatersChanged = true;
                }
            }
        }

        internal static void ReplaceRegistered(Component old, Component now)
        {
            int i = components.IndexOf(old);
            if (i >= 0) components[i] = now; else components.Add(now);
        }

        /// <summary>Live objects of type t on active GameObjects (components, or GameObjects themselves), in
        /// creation order.</summary>
        internal static void FindAll(Type t, Action<Object> add, bool firstOnly)
        {
            if (t.IsAssignableFrom(typeof(GameObject)))
                foreach (var go in gameObjects)
                    if (!go.m_destroyed && go.activeInHierarchy) { add(go); if (firstOnly) return; }
            if (t == typeof(GameObject)) return;
            foreach (var c in components)
                if (!c.m_destroyed && t.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy) { add(c); if (firstOnly) return; }
        }

        /// <summary>Canvas, or anything derived from UIBehaviour, lives on a RectTransform.</summary>
        internal static bool WantsRectTransform(Type t)
        {
            if (typeof(RectTransform).IsAssignableFrom(t)) return true;
            for (var b = t; b != null; b = b.BaseType)
                if (b.FullName == "UnityEngine.Canvas" || b.FullName == "UnityEngine.EventSystems.UIBehaviour") return true;
            return false;
        }

        /// <summary>[RequireComponent] adds only concrete types (not the Collider or Renderer bases).</summary>
        internal static bool CanAutoAdd(Type t)
            => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
               && t.FullName != "UnityEngine.Collider" && t.FullName != "UnityEngine.Renderer";

        // ---- messages and activation ----

        /// <summary>First time on an active object: the engine seam, then Awake, then OnEnable when enabled.</summary>
        internal static void Awaken(Component c)
        {
            if (c.m_awoken || c.m_deferAwake || !c.Alive) return;
            c.m_awoken = true;
            c.OnEngineAwake();
            if (!(c is MonoBehaviour mb)) return;
            Messages.Call(mb, mb.m_msgs.Awake);
            if (mb.Alive && mb.m_enabled && !mb.m_enabledState && mb.m_gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_enabledState) return;
            mb.m_enabledState = true;
            if (!mb.m_started && !mb.m_startQueued) { mb.m_startQueued = true; pendingStart.Add(mb); }
            Messages.Call(mb, mb.m_msgs.OnEnable);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_enabledState) return;
            mb.m_enabledState = false;
            Messages.Call(mb, mb.m_msgs.OnDisable);
        }

        /// <summary>go has just become active in the hierarchy: wake or enable its scripts, then its children's.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.Alive) continue;
                if (!c.m_awoken) Awaken(c);
                else if (c is MonoBehaviour mb && mb.m_enabled) Enable(mb);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) Activate(child.m_gameObject);
        }

        /// <summary>go has just become inactive: OnDisable on its enabled scripts and all their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.Alive)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) Deactivate(child.m_gameObject);
        }

        /// <summary>Runs a scene builder into scene; its objects wake after it returns.</summary>
        internal static void BuildScene(SceneData scene, Action build)
        {
            var previous = SceneData.s_loading;
            SceneData.s_loading = scene;
            int first = components.Count;
            building++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building--; SceneData.s_loading = previous; }
            if (building > 0) return;
            // Woken in execution order, then creation order, as Unity does for the objects of a loaded scene.
            var made = components.GetRange(first, components.Count - first)
                .OrderBy(c => c is MonoBehaviour mb ? mb.m_msgs.Order : 0).ToArray();
            foreach (var c in made) c.m_deferAwake = false;
            foreach (var c in made)
                if (!c.m_awoken && c.Alive && c.m_gameObject.activeInHierarchy) Awaken(c);
        }

        internal static void SendQuit()
        {
            if (Application.s_quitSent) return;
            Application.s_quitSent = true;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.Alive && mb.m_awoken) Messages.Call(mb, mb.m_msgs.OnApplicationQuit);
        }

        // ---- the frame ----

        /// <summary>Start-up hooks (SubsystemRegistration .. BeforeSceneLoad), once per session.</summary>
        internal static void EnsureStarted()
        {
            if (started) return;
            started = true;
            InitHooks.Run(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                          RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
        }

        internal static void AfterFirstSceneLoad()
        {
            if (afterSceneLoadDone) return;
            afterSceneLoadDone = true;
            InitHooks.Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunStarts()
        {
            if (pendingStart.Count == 0) return;
            var batch = pendingStart.OrderBy(m => m.m_msgs.Order).ToArray();
            pendingStart.Clear();
            foreach (var mb in batch)
            {
                mb.m_startQueued = false;
                if (mb.m_started || !mb.isActiveAndEnabled || Doomed(mb)) continue;
                mb.m_started = true;
                if (Messages.Call(mb, mb.m_msgs.Start) is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
        }

        /// <summary>Whether a Destroy already waits for it, its GameObject or one above it: such a script gets no
        /// Start (as when it destroyed itself in Awake) and such a collider pushes nothing out.</summary>
        internal static bool Doomed(Component c)
        {
            if (destroyQueue.Contains(c)) return true;
            for (var t = c.transform; t != null; t = t.parent) if (destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        static void RunUpdates(bool late)
        {
            if (updatersChanged) { updaterSnapshot = updaters.ToArray(); updatersChanged = false; }
            foreach (var mb in updaterSnapshot)
            {
                var m = late ? mb.m_msgs.LateUpdate : mb.m_msgs.Update;
                if (m == null || !mb.m_started || mb.m_destroyed || !mb.m_enabled || !mb.m_gameObject.activeInHierarchy) continue;
                Messages.Call(mb, m);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            if (delay > 0f) delayedDestroys.Add((obj, Time.s_time + delay));
            else destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            if (delayedDestroys.Count > 0)
            {
                foreach (var d in delayedDestroys) if (d.due <= Time.s_time) destroyQueue.Add(d.target);
                delayedDestroys.RemoveAll(d => d.due <= Time.s_time);
            }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        /// <summary>Destroys at once, with OnDisable then OnDestroy on scripts that had woken.</summary>
        internal static void DestroyNow(Object o)
        {
            if (!Object.IsAlive(o)) return;
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c: DestroyComponent(c); break;
                // Any other Object, a ScriptableObject included, is only marked destroyed here and
                // gets no OnDisable or OnDestroy, unlike Unity, which sends both to a
                // ScriptableObject when it is destroyed.
                default: o.m_destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            var tree = new List<GameObject>();
            Collect(root, tree);
            foreach (var go in tree)
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.Alive) { Disable(mb); Coroutines.StopAll(mb); }
            foreach (var go in tree)
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.Alive && mb.m_awoken) Messages.Call(mb, mb.m_msgs.OnDestroy);
            if (root.m_destroyed) return;
            tree.Clear();
            Collect(root, tree);
            var t = root.m_transform;
            if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
            else root.m_scene?.RemoveRoot(root);
            foreach (var go in tree)
            {
                foreach (var c in go.m_components) if (!c.m_destroyed) { c.m_destroyed = true; c.OnEngineDestroy(); }
                go.m_destroyed = true;
            }
            anyDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Coroutines.StopAll(mb);
                if (mb.m_awoken) Messages.Call(mb, mb.m_msgs.OnDestroy);
                if (mb.m_destroyed) return;
            }
            c.m_gameObject.m_components.Remove(c);
            c.m_destroyed = true;
            c.OnEngineDestroy();
            anyDestroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.m_transform.m_children) Collect(child.m_gameObject, into);
        }

        static void Compact()
        {
            if (!anyDestroyed) return;
            anyDestroyed = false;
            gameObjects.RemoveAll(g => g.m_destroyed);
            components.RemoveAll(c => c.m_destroyed);
            if (updaters.RemoveAll(m => m.m_destroyed) > 0) updatersChanged = true;
        }
    }

    /// <summary>Script message methods found by name (private too, base classes too), cached per type.</summary>
    internal static class Messages
    {
        internal sealed class Set
        {
            /// <summary>
            /// Only these eight messages are looked up and sent, so a script's FixedUpdate, OnGUI
            /// or other engine messages are never called in this stub, unlike Unity.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
            public int Order;
        }

        static readonly Dictionary<Type, Set> sets = new Dictionary<Type, Set>();
        static readonly Dictionary<(Type, string), (MethodInfo none, MethodInfo one, Type arg)> named = new Dictionary<(Type, string), (MethodInfo, MethodInfo, Type)>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Set For(Type t)
        {
            if (sets.TryGetValue(t, out var s)) return s;
            s = new Set
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                Update = Find(t, "Update"), LateUpdate = Find(t, "LateUpdate"), OnDisable = Find(t, "OnDisable"),
                OnDestroy = Find(t, "OnDestroy"), OnApplicationQuit = Find(t, "OnApplicationQuit"),
                Order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
            };
            sets[t] = s;
            return s;
        }

        /// <summary>The parameterless instance method of that name, most derived first, above the engine's bases.</summary>
        internal static MethodInfo Find(Type t, string name)
        {
            for (var b = t; !IsEngineBase(b); b = b.BaseType)
            {
                var m = b.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        internal static bool IsEngineBase(Type t)
            => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
               || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        internal static object Call(Object target, MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>Calls message on mb: with arg when arg != null or it only takes one parameter, else with none.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg)
        {
            var key = (mb.GetType(), message);
            if (!named.TryGetValue(key, out var pair))
            {
                MethodInfo none = Find(key.Item1, message), one = null;
                for (var b = key.Item1; one == null && !IsEngineBase(b); b = b.BaseType)
                    one = b.GetMethods(Declared).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 1);
                named[key] = pair = (none, one, one?.GetParameters()[0].ParameterType);
            }
            try
            {
                if (pair.one != null && (arg != null || pair.none == null))
                {
                    if (arg == null || pair.arg.IsInstanceOfType(arg))
                        pair.one.Invoke(mb, new[] { arg });
                }
                else pair.none?.Invoke(mb, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    /// <summary>RuntimeInitializeOnLoadMethod hooks: static methods (private too) in every loaded assembly that
    /// references UnityEngine, and the assemblies those reference in turn.</summary>
    internal static class InitHooks
    {
        internal static void Run(params RuntimeInitializeLoadType[] kinds)
        {
            var methods = Scan();
            foreach (var kind in kinds)
                foreach (var (m, k) in methods)
                    if (k == kind)
                    {
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> Scan()
        {
            var seen = new HashSet<string>();
            var found = new List<Assembly>();
            void Visit(Assembly a)
            {
                if (a == null || a.IsDynamic || !seen.Add(a.FullName) || IsFramework(a.GetName().Name)) return;
                var refs = a.GetReferencedAssemblies();
                if (refs.Any(r => r.Name == "UnityEngine")) found.Add(a);
                foreach (var r in refs)
                {
                    if (IsFramework(r.Name) || r.Name == "UnityEngine") continue;
                    Assembly loaded = null;
                    try { loaded = Assembly.Load(r); } catch { }
                    Visit(loaded);
                }
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) Visit(a);

            var result = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var a in found.OrderBy(x => x.FullName, StringComparer.Ordinal))
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                        if (attr != null && m.GetParameters().Length == 0) result.Add((m, attr.loadType));
                    }
                }
            }
            return result;
        }

        static bool IsFramework(string name)
            => name == null || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
               || name == "mscorlib" || name == "netstandard" || name.StartsWith("xunit", StringComparison.Ordinal)
               || name.StartsWith("testhost", StringComparison.Ordinal) || name.StartsWith("NuGet", StringComparison.Ordinal)
               || name.StartsWith("Newtonsoft", StringComparison.Ordinal);
    }
}
