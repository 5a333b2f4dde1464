/*
 * Runs a door as a four-phase state machine that shares one progress value, t, between the opening
 * and closing phases. Start records the shut position, the door's size and the knight. Each frame,
 * Update checks whether the key is held and the knight is within reach. From there it pulses the
 * lock, moves the door with Sink or changes phase. Paint is how every colour reaches the lock's
 * renderer.
 */
using UnityEngine;

/// <summary>
/// A door that needs the key. When the knight comes within reach carrying it, the door sinks into the
/// floor. Once the knight moves away again, it rises and shuts.
/// </summary>
public class LockedDoor : MonoBehaviour
{
    enum Phase { Shut, Opening, Open, Closing }

    [Header("Timing")]
    public float openTime = 1.2f;
    public float closeTime = 0.9f;
    [Tooltip("How close the knight has to be, beyond the door's own half width, to work it.")]
    public float triggerReach = 1.4f;

    public Color lockedColor = new Color(0.9f, 0.2f, 0.15f);
    public Color openColor = new Color(0.3f, 0.95f, 0.4f);

    [Tooltip("How far away the lock starts pulsing at the knight.")]
    public float noticeRange = 9f;

    [Header("Lock")]
    public Renderer lockLight;
    public Light lockLamp;

    Phase phase = Phase.Shut;
    /// <summary>
    /// Runs from 0 to 1 within the Opening or Closing phase.
    /// </summary>
    float t;

    Vector3 closedPos;
    float height;
    float halfWidth;
    Transform player;
    MaterialPropertyBlock block;

    void Start()
    {
        closedPos = transform.position;

        var c = GetComponent<Collider>();
        // The collider's bounds are in world space. The fallback reads local scale, so it only
        // matches when the door has no scaled parent.
        height    = c != null ? c.bounds.size.y : transform.localScale.y;
        halfWidth = c != null ? c.bounds.size.x * 0.5f : transform.localScale.x * 0.5f;

        var p = FindAnyObjectByType<PlayerController>();
        if (p != null) player = p.transform;

        block = new MaterialPropertyBlock();
        Paint(lockedColor);
    }

    void Update()
    {
        bool near = PlayerWithinReach();
        bool canOpen = PlayerInventory.HasKey && near;

        switch (phase)
        {
            case Phase.Shut:
                PulseLock();
                if (canOpen) BeginOpening();
                break;

            case Phase.Opening:
                // A zero or negative openTime is treated as 0.01 seconds, which keeps the step
                // finite.
                t += Time.deltaTime / Mathf.Max(0.01f, openTime);
                Sink(Mathf.SmoothStep(0f, 1f, t));
                if (t >= 1f) { t = 1f; phase = Phase.Open; }
                break;

            case Phase.Open:
                if (!near) { phase = Phase.Closing; t = 0f; }
                break;

            case Phase.Closing:
                // Turning around mid-close sets t to 1 - t, which keeps the door where it is,
                // because SmoothStep is symmetric. At t = 0.3, closing gives Sink(0.784), and
                // opening from 0.7 gives the same 0.784.
                if (canOpen) { phase = Phase.Opening; t = 1f - t; break; }
                t += Time.deltaTime / Mathf.Max(0.01f, closeTime);
                Sink(1f - Mathf.SmoothStep(0f, 1f, t));
                if (t >= 1f)
                {
                    Sink(0f);
                    phase = Phase.Shut;
                    Paint(lockedColor);
                    GameAudio.DoorOpen();
                }
                break;
        }
    }

    void BeginOpening()
    {
        phase = Phase.Opening;
        t = 0f;
        Paint(openColor);
        if (lockLamp != null) { lockLamp.color = openColor; lockLamp.intensity = 6f; }
        GameAudio.DoorOpen();
    }

    bool PlayerWithinReach()
    {
        if (player == null) return false;
        // The horizontal reach is measured from the shut position, not the sunk one. With a half
        // width of 0.5, the knight must be within 1.9 units.
        if (Mathf.Abs(player.position.x - closedPos.x) > triggerReach + halfWidth) return false;
        return Mathf.Abs(player.position.y - closedPos.y) <= height;
    }

    void Sink(float amount)
    {
        // At an amount of 1 the door drops its full height plus 0.2.
        transform.position = closedPos + Vector3.down * (height + 0.2f) * amount;
    }

    /// <summary>
    /// While the door is shut, the lock beats faster and brighter the closer the knight gets. The lamp
    /// picks up the same colour, which turns green once the key is held.
    /// </summary>
    void PulseLock()
    {
        if (player == null) return;

        float d = Mathf.Abs(player.position.x - closedPos.x);
        // The knight at 4.5 units with noticeRange 9 gives near = 0.5. That makes the pulse
        // frequency 5 radians per second.
        float near = Mathf.Clamp01(1f - d / Mathf.Max(noticeRange, 0.01f));
        float wave = 0.55f + 0.45f * Mathf.Sin(Time.time * (3f + 4f * near));
        Color c = PlayerInventory.HasKey ? openColor : lockedColor;

        Paint(c * (0.5f + 0.9f * wave * (0.35f + 0.65f * near)));
        if (lockLamp != null)
        {
            lockLamp.color = c;
            lockLamp.intensity = (0.6f + 5f * near) * wave;
        }
    }

    void Paint(Color c)
    {
        if (lockLight == null) return;
        if (block == null) block = new MaterialPropertyBlock();
        // Reading the existing block first keeps any other per-renderer properties already set.
        lockLight.GetPropertyBlock(block);
        block.SetColor("_BaseColor", c);
        block.SetColor("_EmissionColor", c * 2.5f);
        lockLight.SetPropertyBlock(block);
    }
}
