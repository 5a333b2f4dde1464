using System;
using System.IO;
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

    /// <summary>One sword swing on the keyboard's J, then runs that long (0.6 s is past a target's half second of immunity).</summary>
    protected void PressJ(float thenRun)
    {
        keyboard.FindKey("j").Press();
        Engine.Step();
        keyboard.FindKey("j").Release();
        Run(thenRun);
    }

    /// <summary>Loads a scene the way the game does, and runs its first frame.</summary>
    protected static void Load(string scene, Action build)
    {
        Engine.RegisterScene(scene, build);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        Engine.Step();
    }
}
