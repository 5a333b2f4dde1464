// Stand-in for the Unity engine: scenes (UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode) and
// AsyncOperation. A scene is whatever its builder, registered with Engine.RegisterScene, creates. LoadScene
// completes at the start of the next frame, as in Unity. Headless; no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>The result of an asynchronous scene operation; here the work is done at the call.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>One loaded scene and its root objects in order.</summary>
    internal sealed class SceneData
    {
        internal readonly string name;
        internal bool loaded = true, valid = true;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal static readonly List<SceneData> s_loaded = new List<SceneData>();
        internal static SceneData s_active, s_dontDestroy, s_loading;

        internal SceneData(string name) { this.name = name; }

        /// <summary>Where a new root object goes: the scene being built, else the active scene.</summary>
        internal static SceneData Target() => s_loading ?? Active();

        /// <summary>The active scene; an unnamed "Untitled" one if nothing was loaded yet.</summary>
        internal static SceneData Active()
        {
            if (s_active == null)
            {
                s_active = new SceneData("Untitled");
                s_loaded.Add(s_active);
            }
            return s_active;
        }

        internal static SceneData DontDestroy() => s_dontDestroy ??= new SceneData("DontDestroyOnLoad");

        internal void AddRoot(GameObject go) { go.m_scene = this; roots.Add(go); }
        internal void RemoveRoot(GameObject go) => roots.Remove(go);
        internal int RootIndex(GameObject go) => roots.IndexOf(go);

        internal void MoveRoot(GameObject go, int index)
        {
            if (!roots.Remove(go)) return;
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
        }

        /// <summary>Destroys every root at once (OnDisable, OnDestroy) and marks the scene unloaded.</summary>
        internal void Unload()
        {
            // Objects made by OnDestroy handlers while unloading land here too, so go round until empty.
            for (int pass = 0; pass < 100 && roots.Count > 0; pass++)
                foreach (var go in roots.ToArray()) Engine.DestroyNow(go);
            roots.Clear();
            loaded = false;
            s_loaded.Remove(this);
            if (s_active == this) s_active = s_loaded.Count > 0 ? s_loaded[0] : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.valid && data.loaded;
        public bool IsValid() => data != null && data.valid;

        /// <summary>The scene's live root objects in hierarchy order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            if (data != null) foreach (var go in data.roots) if (go != null) list.Add(go);
            return list.ToArray();
        }

        public bool Equals(Scene other) => ReferenceEquals(data, other.data);
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => data == null ? 0 : data.GetHashCode();
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();

        /// <summary>Raised after a loaded scene's objects have had Awake and OnEnable, before their Start.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(SceneData.Active());

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Loads at the start of the next frame. Single first unloads every scene (not the
        /// DontDestroyOnLoad objects) and makes the new one active; Additive keeps the others.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !Engine.builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pending.Add((sceneName, mode));
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in SceneData.s_loaded) if (s.name == name) return new Scene(s);
            return default;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.data == SceneData.s_dontDestroy || !SceneData.s_loaded.Contains(scene.data)) return false;
            SceneData.s_active = scene.data;
            return true;
        }

        /// <summary>Unloads the first loaded scene of that name at once (OnDisable/OnDestroy on its objects);
        /// the operation returned is already done. Null, as in Unity, for no such scene or the last one.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData target = null;
            foreach (var s in SceneData.s_loaded) if (s.name == sceneName) { target = s; break; }
            if (target == null) { Debug.LogError("UnloadSceneAsync: scene '" + sceneName + "' is not loaded."); return null; }
            if (SceneData.s_loaded.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + sceneName + " is not supported. Please use SceneManager.LoadScene() to switch to another scene.");
                return null;
            }
            target.Unload();
            return new AsyncOperation { isDone = true };
        }

        /// <summary>Object.DontDestroyOnLoad: root objects only, as in Unity.</summary>
        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (go == null || !go.Alive) return;
            if (go.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            var ddol = SceneData.DontDestroy();
            if (go.m_scene == ddol) return;
            go.m_scene?.RemoveRoot(go);
            ddol.AddRoot(go);
        }

        /// <summary>Start of a frame: the loads asked for since the last one, in order.</summary>
        internal static void ProcessLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode) = pending[0];
                pending.RemoveAt(0);
                if (!Engine.builders.TryGetValue(name, out var build))
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                    continue;
                }
                if (mode == LoadSceneMode.Single)
                    foreach (var s in SceneData.s_loaded.ToArray()) s.Unload();
                var scene = new SceneData(name);
                SceneData.s_loaded.Add(scene);
                if (mode == LoadSceneMode.Single)
                {
                    SceneData.s_active = scene;
                    Time.LevelLoaded();
                }
                Engine.BuildScene(scene, build);
                var handlers = sceneLoaded;
                if (handlers != null)
                    foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                    {
                        try { h(new Scene(scene), mode); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                Engine.AfterFirstSceneLoad();
            }
        }

        /// <summary>Engine.Reset: no scenes; handlers belonging to (now dropped) objects are removed, static
        /// ones stay, since static constructors will not run again.</summary>
        internal static void Reset()
        {
            pending.Clear();
            foreach (var s in SceneData.s_loaded) s.valid = false;
            if (SceneData.s_dontDestroy != null) SceneData.s_dontDestroy.valid = false;
            SceneData.s_loaded.Clear();
            SceneData.s_active = SceneData.s_dontDestroy = SceneData.s_loading = null;
            if (sceneLoaded != null)
                foreach (var d in sceneLoaded.GetInvocationList())
                    if (d.Target is Object) sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)d;
        }
    }
}
