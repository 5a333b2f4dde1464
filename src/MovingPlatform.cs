using UnityEngine;

/// <summary>
/// A platform that goes somewhere: out by `travel` and back, on repeat,
/// pausing at each end. `Delta` is how far it moved this frame, for
/// whatever is standing on it.
/// </summary>
[DefaultExecutionOrder(-50)]
public class MovingPlatform : MonoBehaviour
{
    // Where it goes, out from where it starts.
    public Vector3 travel = new Vector3(4f, 0f, 0f);

    // One way, end to end, in seconds.
    public float period = 4f;

    /// <summary>
    /// Each end gets this pause, so a round trip is 2 × period + 2 × dwell.
    /// </summary>
    [Tooltip("Pause at each end, in seconds.")]
    public float dwell = 0.5f;

    public float phase;

    /// <summary>How far this frame's move carried it.</summary>
    public Vector3 Delta { get; private set; }

    private Vector3 origin;
    private float clock;

    private void Start()
    {
        // The origin is taken in Start, so any placement made before the first frame counts as the
        // start point.
        origin = transform.position;
        // A stagger (between several platforms) becomes phase offset.
        clock = phase;
    }

    private void Update()
    {
        clock += Time.deltaTime;

        // With period 4 and dwell 0.5, one full cycle is 9 s.
        float cycle = period * 2f + dwell * 2f;
        float t = Mathf.Repeat(clock, cycle);
        float along;
        if (t < period) along = t / period;                              // out
        else if (t < period + dwell) along = 1f;                         // dwell
        else if (t < period * 2f + dwell) along = 1f - (t - period - dwell) / period; // back
        else along = 0f;                                                 // dwell

        // Smoothstep at the ends so it does not arrive like a light switch.
        along = Mathf.SmoothStep(0f, 1f, along);

        var next = origin + travel * along;
        // Delta is measured from the actual current position, so anything else that moved the
        // platform this frame is folded in.
        var delta = next - transform.position;

        transform.position = next;
        // Execution order -50 puts this before default-order scripts that read Delta in the same
        // frame.
        Delta = delta;
    }
}
