using System;
using UnityEngine;

/// <summary>Where a hit came from.</summary>
public enum DamageKind { Physical, Magic }

/// <summary>Optional veto over damage, asked before the enemy reacts.</summary>
public interface IDamageGate
{
    /// <summary>
    /// Returning false cancels the hit before the enemy reacts; heavy marks a strong hit.
    /// </summary>
    bool AllowDamage(Vector3 source, bool heavy);
}

/// <summary>Kinds of flyer.</summary>
public enum FlyingVoice { Bird, Bat, Squid }

/// <summary>
/// Anything that can be launched with a knockback velocity.
/// </summary>
public interface IKnockbackTarget
{
    void Knockback(Vector2 velocity);
}

/// <summary>
/// Something a player can pay for.
/// </summary>
public interface IPurchaseProvider
{
    string PriceText { get; }
    /// <summary>
    /// The callback reports success or failure, and may come later than the call returns.
    /// </summary>
    void Buy(Action<bool> done);
    void Restore(Action<bool> done);
}
