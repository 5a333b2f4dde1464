// Stand-in for the Unity engine: the physics enums (constraints, interpolation, collision detection,
// controller collision flags, force modes, material combine modes, trigger interaction). Headless; no drawing.
using System;

namespace UnityEngine
{
    /// <summary>Which position and rotation axes a Rigidbody may not move along.</summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    /// <summary>Kept and read back; the stand-in moves bodies only in the physics step.</summary>
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    /// <summary>Kept and read back; every body is swept, so none tunnels at game speeds.</summary>
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    /// <summary>Where a CharacterController.Move touched something.</summary>
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    /// <summary>How Rigidbody.AddForce / AddTorque apply their vector.</summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>How two materials' friction or bounciness combine (Average &lt; Minimum &lt; Multiply &lt; Maximum).</summary>
    public enum PhysicsMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    /// <summary>Whether a query hits trigger colliders; UseGlobal follows Physics.queriesHitTriggers.</summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
}
