using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in is one process-wide world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts afresh: a new engine world, empty PlayerPrefs (kept in a file of the test run's own),
/// the game's saved totals and settings wiped, the full version locked behind the store stand-in, a keyboard plugged in.
/// </summary>
public abstract class GameTest
{
    [ModuleInitializer]
    internal static void UsePrivatePrefs()
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH",
            Path.Combine(Path.GetTempPath(), "program-tests-" + Environment.ProcessId, "playerprefs.txt"));
    }

    protected readonly Keyboard keyboard;

    protected GameTest()
    {
        Engine.Reset();
        GameSettings.Controls = GameSettings.Scheme.Pads;
        GameSettings.Music = 1f;
        PlayerPrefs.DeleteAll();
        Wallet.ResetAll();
        Experience.ResetAll();
        Purchases.Revoke();
        Purchases.Use(new StoreStandIn());
        TouchInput.Clear();
        CrystalCounter.ResetCollected();
        PlayerInventory.Clear();
        keyboard = InputSystem.AddDevice<Keyboard>();
    }

    /// <summary>Runs frames for that many unscaled seconds.</summary>
    protected static void Run(float seconds) => Engine.Run(seconds);

    /// <summary>The knight of the scene that is running.</summary>
    protected static PlayerController Knight => UnityEngine.Object.FindAnyObjectByType<PlayerController>();
    protected static Health KnightHealth => Knight.GetComponent<Health>();

    /// <summary>Holds the move pads at <paramref name="h"/> for that long, as the pads set it, then lets go.</summary>
    protected static void Walk(float h, float seconds)
    {
        TouchInput.Horizontal = h;
        Run(seconds);
        TouchInput.Horizontal = 0f;
    }

    /// <summary>Holds a key down for that long, then lets go.</summary>
    protected void Hold(string key, float seconds)
    {
        keyboard.FindKey(key).Press();
        Run(seconds);
        keyboard.FindKey(key).Release();
    }

    /// <summary>One press of a key: down for a frame, up for the next.</summary>
    protected void Tap(string key)
    {
        keyboard.FindKey(key).Press();
        Engine.Step();
        keyboard.FindKey(key).Release();
        Engine.Step();
    }

    /// <summary>One sword swing on the keyboard's J, then runs that long (0.6 s is past a target's half second of immunity).</summary>
    protected void PressJ(float thenRun)
    {
        keyboard.FindKey("j").Press();
        Engine.Step();
        keyboard.FindKey("j").Release();
        Run(thenRun);
    }

    /// <summary>Steps until the condition holds (at most max frames); false if it never did.</summary>
    protected static bool Until(Func<bool> done, int max = 300)
    {
        for (int i = 0; i < max; i++) { if (done()) return true; Engine.Step(); }
        return done();
    }

    /// <summary>Every live object of that type on an active object.</summary>
    protected static T[] All<T>() where T : UnityEngine.Object =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    /// <summary>The first live object of that name, active or not in the hierarchy above.</summary>
    protected static GameObject Named(string name) =>
        All<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

    /// <summary>A floor from <paramref name="floorFrom"/> to <paramref name="floorTo"/> with the knight at the origin, plus whatever <paramref name="more"/> puts up.</summary>
    protected static void Arena(Action more = null, float floorFrom = -20f, float floorTo = 20f) =>
        Load("T", () => { Scenes.Floor(floorFrom, floorTo); Scenes.Knight(Vector3.zero); more?.Invoke(); });

    /// <summary>An enemy that stands where it is put: it neither patrols nor gives chase.</summary>
    protected static Health Dummy(float x, float hp = 3f)
    {
        var e = Scenes.Enemy(new Vector3(x, 0f, 0f));
        var en = e.GetComponent<Enemy>();
        en.patrolSpeed = 0f;
        en.detectRange = 0f;
        var h = e.GetComponent<Health>();
        h.maxHealth = hp;
        return h;
    }

    /// <summary>A body for a script: on the Enemy layer, with a capsule and a Health, feet at <paramref name="at"/>.</summary>
    protected static T Body<T>(Vector3 at, float hp = 3f) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.layer = LayerMask.NameToLayer("Enemy");
        go.transform.position = at;
        new GameObject("Model").transform.SetParent(go.transform, false);
        var cc = go.AddComponent<CharacterController>();
        cc.center = new Vector3(0f, 1f, 0f);
        cc.radius = 0.4f;
        go.AddComponent<Health>().maxHealth = hp;
        return go.AddComponent<T>();
    }

    /// <summary>Loads a scene the way the game does, and runs its first frame.</summary>
    protected static void Load(string scene, Action build)
    {
        Engine.RegisterScene(scene, build);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        Engine.Step();
    }
}
