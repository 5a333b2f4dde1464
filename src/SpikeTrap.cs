using UnityEngine;

/// <summary>
/// A patch of floor that is not floor for part of the cycle. The tips sink into it
/// and rise again on a slow cycle, and the air at full height is what does the
/// hurting - so the read is "it is safe to cross now", not "that patch damages
/// you".
/// </summary>
public class SpikeTrap : MonoBehaviour
{
    public Transform spikes;
    public float hiddenDepth = 0.95f;

    public float downTime = 1.6f;
    public float warnTime = 0.35f;
    public float upTime = 1.1f;
    public float riseTime = 0.08f;

    public float damage = 1f;
    public Vector3 hitHalfExtents = new Vector3(1f, 0.6f, 0.8f);

    /// <summary>
    /// Traps placed in a row would otherwise all share their timing perfectly.
    /// This shifts the cycle.
    /// </summary>
    public float phase;

    float clock;

    void Start()
    {
        // Starting the clock at the phase offsets this trap; with the defaults the cycle is 3.05
        // s, so a phase of 1.5 s runs half a cycle apart.
        clock = phase;
    }

    void Update()
    {
        clock += Time.deltaTime;
        float cycle = downTime + warnTime + upTime;
        // Repeat keeps t within [0, cycle); if all three times are zero the cycle is zero and the
        // timing is undefined.
        float t = Mathf.Repeat(clock, cycle);

        float depth;
        bool hurting = false;
        if (t < downTime)
            depth = 0f;
        else if (t < downTime + warnTime)
            depth = Mathf.Sin(t * 90f) * 0.03f + 0.04f;            // a fast, small tremor as it goes
        else
        {
            // Depth goes 0 to 1 over riseTime (0.08 s) and then stays at 1 for the rest of upTime.
            depth = Mathf.Clamp01((t - downTime - warnTime) / riseTime);
            // Damage starts only once the tips are 70% up, so a player touching barely risen tips
            // is not hit.
            hurting = depth >= 0.7f;
        }

        if (spikes != null)
            spikes.localPosition = new Vector3(0f, -hiddenDepth * (1f - depth), 0f);

        if (hurting)
            TrapDamage.HitBox(transform.position + Vector3.up * 0.6f,
                              hitHalfExtents, damage, transform.position);
    }
}
