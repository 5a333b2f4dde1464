using UnityEngine;

/// <summary>
/// A blade on a pivot, swung by a sine. This is what makes the arm move, and what
/// lets you get past it.
/// </summary>
public class SwingingBlade : MonoBehaviour
{
    /// <summary>The piece that visibly swings.</summary>
    public Transform arm;

    public float amplitude = 55f;
    public float period = 2.2f;
    public float damage = 1f;

    [Tooltip("Where the cutting edge sits along the arm, from the pivot.")]
    public float bladeDistance = 3.2f;
    public Vector3 bladeHalfExtents = new Vector3(0.7f, 0.45f, 0.8f);

    /// <summary>
    /// Shifts the swing so that neighbouring blades do not move together.
    /// </summary>
    public float phase;

    void Update()
    {
        // The period divides here, so a zero period gives no defined angle; phase is in seconds,
        // so half the period puts a blade opposite its neighbour.
        float angle = amplitude * Mathf.Sin((Time.time + phase) * Mathf.PI * 2f / period);

        if (arm != null)
            arm.localRotation = Quaternion.Euler(0f, 0f, angle);

        // The edge is below the pivot, on the same swing.
        Vector3 edge = transform.position + Quaternion.Euler(0f, 0f, angle) * (Vector3.down * bladeDistance);
        // Damage is applied every frame while overlapping, at the edge position for this frame's
        // angle.
        TrapDamage.HitBox(edge, bladeHalfExtents, damage, edge);
    }
}
