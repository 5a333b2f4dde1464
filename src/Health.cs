using System;
using UnityEngine;

// Hit points for the player, with a short immunity after each hit.
public class Health : MonoBehaviour
{
    public float maxHealth = 3f;

    public float invulnerabilityTime = 0.5f;

    /// <summary>
    /// Starts well in the past so IsInvulnerable is false from the first frame.
    /// </summary>
    float invulnerableUntil = -10f;
    Defence guard;

    //---------------------------------------------------------
    // PUBLIC STATE
    //---------------------------------------------------------

    public float Current { get; private set; }
    public bool IsDead { get; private set; }
    public bool IsInvulnerable => Time.time < invulnerableUntil;

    // (amount, where it came from)
    public event Action<float, Vector3> Damaged;
    public event Action Died;
    public event Action HealthChanged;

    void Awake()
    {
        Current = maxHealth;
        guard = GetComponent<Defence>();
    }

    //---------------------------------------------------------
    // DAMAGE
    //---------------------------------------------------------

    /// <summary>Takes a hit. Returns false if it didn't count, because of death, immunity or a hit softened to nothing.</summary>
    /// <param name="kind">What delivered the hit, passed on to the Defence.</param>
    public bool TakeDamage(float amount, Vector3 sourcePosition, DamageKind kind = DamageKind.Physical)
    {
        if (IsDead || IsInvulnerable || amount <= 0f) return false;

        if (guard != null)
        {
            // Softening happens before the immunity window is set, so only hits that still hurt
            // start it.
            amount = guard.Soften(amount, kind);
            // A hit that hurts nothing passes by without costing an invulnerability.
            if (amount <= 0f) return false;
        }

        // Health never goes below zero, so overkill damage is not tracked.
        Current = Mathf.Max(0f, Current - amount);
        invulnerableUntil = Time.time + invulnerabilityTime;

        HealthChanged?.Invoke();
        // HealthChanged fires before Damaged, so listeners reading Current already see the new
        // value.
        Damaged?.Invoke(amount, sourcePosition);

        if (Current <= 0f)
        {
            IsDead = true;
            Died?.Invoke();
        }

        return true;
    }

    /// <summary>
    /// For brief invincibility frames after spawning or some abilities.
    /// </summary>
    public void SetInvulnerable(float seconds)
    {
        // Only ever extends the window, so a short call never cuts a longer immunity short.
        invulnerableUntil = Mathf.Max(invulnerableUntil, Time.time + seconds);
    }

    //---------------------------------------------------------
    // HEALING
    //---------------------------------------------------------

    /// <summary>Gives health back, never above the maximum and never after death.</summary>
    public void Heal(float amount)
    {
        if (IsDead) return;

        // Nothing here rejects a negative amount, which would lower health without firing Damaged
        // or Died.
        Current = Mathf.Min(maxHealth, Current + amount);
        HealthChanged?.Invoke();
    }

    /// <summary>Refills the bar and clears death, for a new session.</summary>
    public void ResetHealth()
    {
        Current = maxHealth;
        IsDead = false;
        // Clears any immunity left over from before the reset.
        invulnerableUntil = -10f;
        HealthChanged?.Invoke();
    }
}
