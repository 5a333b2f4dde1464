using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;

/// <summary>
/// The player's unique power: the world slows down while the player does not. Pressing the
/// time-slow button on a full charge spends all of it for a few seconds of slowed time. Kills
/// refill it a little, so a fight you enjoy buys another.
///
/// * <c>Time.timeScale</c> and the physics step are scaled down while the power runs.
/// * The player's Animator is sped up by the inverse, so the player keeps their pace.
/// * A post processing volume fades in while time is slowed.
/// </summary>
[DefaultExecutionOrder(-100)] // Reads its button before anything else is allowed to use Time.
public class TimeSlow : MonoBehaviour
{
    [Range(0.1f, 0.8f)] public float slowScale = 0.3f;

    public float duration = 2.6f;

    /// <summary>Charge restored for each enemy that dies.</summary>
    [Range(0f, 1f)] public float chargePerKill = 0.34f;

    /// <summary>Charge a fresh start has.</summary>
    [Range(0f, 1f)] public float startingCharge = 1f;

    public float volumeFade = 6f;

    public Animator playerAnimator;

    [Tooltip("Post processing volume blended in while time is slowed.")]
    public Volume slowVolume;

    /// <summary>The player's own clock, in seconds of play they experience right now.</summary>
    public static float PlayerTime { get; private set; }

    /// <summary>Scale the player's movement and animation are playing at this frame.</summary>
    public static float PlayerDeltaScale { get; private set; } = 1f;

    public static bool Active { get; private set; }

    /// <summary>0 to 1. The power works only on a full charge.</summary>
    public static float Charge { get; private set; }

    float endAtUnscaled;
    float baseFixedDelta;
    InputAction action;
    static TimeSlow current;

    void Awake()
    {
        // Only the first instance owns the shared static state; a second one stops at the top of
        // Update.
        if (current == null)
        {
            current = this;
            PlayerTime = 0f;
            PlayerDeltaScale = 1f;
            Active = false;
            Charge = startingCharge;
        }
        // Read before any slow starts, so End puts back the step that was in force at load.
        baseFixedDelta = Time.fixedDeltaTime;

        // The gamepad's left shoulder; the keyboard's Q is read directly in Pressed.
        action = new InputAction("TimeSlow", InputActionType.Button, "<Gamepad>/leftShoulder");
    }

    void OnEnable()  { action.Enable(); }
    /// <summary>
    /// Ending here keeps a disabled or destroyed power from leaving the whole game slowed.
    /// </summary>
    void OnDisable() { action.Disable(); if (Active) End(); }

    void OnDestroy()
    {
        if (Active) End();
        if (current == this) current = null;
        action.Dispose();
    }

    void Start()
    {
        if (playerAnimator == null) playerAnimator = GetComponentInChildren<Animator>();
        // Only enemies present at Start are subscribed; the player and breakable walls are left
        // out, so they give no charge.
        foreach (var h in Object.FindObjectsByType<Health>(FindObjectsSortMode.None))
            if (h.GetComponent<PlayerController>() == null && h.GetComponent<BreakableWall>() == null)
                h.Died += OnEnemyDied;
    }

    void OnEnemyDied() => Charge = Mathf.Clamp01(Charge + chargePerKill);

    void Update()
    {
        if (current != this) return;

        // Frame clock for the player: it runs at real speed whether time is slowed or not.
        PlayerTime += Active ? Time.unscaledDeltaTime : Time.deltaTime;

        if (Pressed() && !Active && Charge >= 1f && !TouchControls.ModalUp) Begin();
        // Measured in unscaled time, so the default 2.6 seconds are real seconds rather than 8.7
        // slowed ones. A screen that holds the game keeps it from ending under the pause; it
        // ends on the first frame after the screen closes.
        if (Active && Time.unscaledTime >= endAtUnscaled && !TouchControls.ModalUp) End();

        if (slowVolume != null)
            slowVolume.weight = Mathf.MoveTowards(slowVolume.weight, Active ? 1f : 0f, volumeFade * Time.unscaledDeltaTime);
    }

    bool Pressed()
    {
        if (TouchInput.ConsumeTimePress()) return true;
        if (action.WasPressedThisFrame()) return true;
        var keyboard = Keyboard.current;
        return keyboard != null && keyboard.qKey.wasPressedThisFrame;
    }

    void Begin()
    {
        Active = true;
        // The full charge is spent; at 0.34 a kill, three kills refill it, since 1.02 clamps to 1.
        Charge = 0f;
        Time.timeScale = slowScale;
        Time.fixedDeltaTime = baseFixedDelta * slowScale; // keep the physics step rate inside the slow
        // At the default 0.3 the player moves and animates at about 3.33 times, which cancels the
        // slowed world.
        PlayerDeltaScale = 1f / slowScale;
        endAtUnscaled = Time.unscaledTime + duration;
        if (playerAnimator != null) playerAnimator.speed = PlayerDeltaScale;
        GameAudio.TimeSlow();
    }

    void End()
    {
        Active = false;
        Time.timeScale = 1f;
        Time.fixedDeltaTime = baseFixedDelta;
        PlayerDeltaScale = 1f;
        if (playerAnimator != null) playerAnimator.speed = 1f;
    }
}
