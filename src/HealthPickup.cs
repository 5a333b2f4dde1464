/*
 * Heals the player when a collider under a PlayerController with a living Health enters the
 * trigger, optionally only when that Health is below maximum. While idle it spins and bobs around
 * basePosition, which SetBase can move. Collecting disables the trigger and plays a pop that
 * swells then shrinks over popDuration, after which the renderers are hidden. A respawnDelay of
 * zero or less destroys the object after the pop, otherwise it reappears once respawnDelay has
 * passed since collection.
 */
using UnityEngine;

// A health pickup, what the tablets in the world are made of.
[RequireComponent(typeof(Collider))]
public class HealthPickup : MonoBehaviour
{
    //---------------------------------------------------------
    // INSPECTOR
    //---------------------------------------------------------

    [Header("Heal")]
    public float healAmount = 1f;

    [Tooltip("Only collect when the player is missing health, so a full player can leave it for later.")]
    public bool onlyWhenDamaged = true;

    [Header("Motion")]
    public float spinSpeed = 110f;
    public float bobHeight = 0.22f;
    public float bobSpeed = 2.2f;

    [Tooltip("Constant tilt so the cross reads as a three dimensional object while it turns.")]
    public float tiltAngle = 16f;

    //---------------------------------------------------------
    // COLLECT POP
    //---------------------------------------------------------

    [Header("Collect Pop")]
    public float popDuration = 0.3f;
    public float popScale = 1.7f;
    public float popSpinSpeed = 900f;

    [Header("Respawn")]
    [Tooltip("Seconds before it returns. Zero means it is gone for good.")]
    public float respawnDelay;

    Vector3 basePosition;
    Vector3 baseScale;
    Collider trigger;
    Renderer[] renderers;

    float spin;
    bool collected;
    float collectedAt;

    public void SetBase(Vector3 position) => basePosition = position;

    //---------------------------------------------------------
    // EVENT HANDLERS
    //---------------------------------------------------------

    void Awake()
    {
        basePosition = transform.position;
        baseScale = transform.localScale;
        trigger = GetComponent<Collider>();
        // Forced to a trigger so entering calls OnTriggerEnter instead of blocking the player.
        trigger.isTrigger = true;
        // Includes inactive children, so SetVisible reaches every renderer.
        renderers = GetComponentsInChildren<Renderer>(true);

        spin = Random.Range(0f, 360f); // so a row of them isn't all in step
    }

    void Update()
    {
        float dt = Time.deltaTime;

        if (collected)
        {
            // The cross swells, shrinks away while spinning fast, then stays hidden until it respawns.
            float progress = (Time.time - collectedAt) / Mathf.Max(0.01f, popDuration);
            if (progress < 1f)
            {
                // Out first, then in.
                float size = progress < 0.4f
                    ? Mathf.Lerp(1f, popScale, progress / 0.4f)
                    : Mathf.Lerp(popScale, 0f, (progress - 0.4f) / 0.6f);
                transform.localScale = baseScale * size;
                spin += popSpinSpeed * dt;
                transform.rotation = Quaternion.Euler(tiltAngle, spin, 0f);
            }
            else
            {
                SetVisible(false);
                if (respawnDelay <= 0f) { Destroy(gameObject); return; }
                // Measured from collection, so the pop counts toward the delay: popDuration 0.3
                // and respawnDelay 5 leave it hidden for 4.7 s; a delay shorter than the pop
                // respawns as soon as the pop ends.
                if (Time.time - collectedAt >= respawnDelay) Respawn();
            }
            return;
        }

        spin += spinSpeed * dt;
        transform.rotation = Quaternion.Euler(tiltAngle, spin, 0f);
        // Position is rebuilt from basePosition every frame, so moving the transform elsewhere is
        // overwritten; SetBase moves the bob centre.
        transform.position = basePosition + Vector3.up * (Mathf.Sin(Time.time * bobSpeed) * bobHeight);
    }

    void OnTriggerEnter(Collider other)
    {
        if (collected) return;

        var player = other.GetComponentInParent<PlayerController>();
        if (player == null) return;

        var health = other.GetComponentInParent<Health>();
        if (health == null || health.IsDead) return;
        // A full-health player leaves it untouched, so it stays available.
        if (onlyWhenDamaged && health.Current >= health.maxHealth) return;

        health.Heal(healAmount);
        player.PlayPickUp();
        Collect();
    }

    //---------------------------------------------------------
    // CHANGES STATE
    //---------------------------------------------------------

    // The sfx call lives here because the heal branch is the one place a collect passes through.
    void Collect()
    {
        GameAudio.Pickup();

        collected = true;
        collectedAt = Time.time;
        // Disabling the collider stops a second collect during the pop and while hidden.
        trigger.enabled = false;
    }

    void Respawn()
    {
        collected = false;
        // Scale and position are restored, while the spin angle carries on from where the pop left
        // it.
        transform.localScale = baseScale;
        transform.position = basePosition;
        trigger.enabled = true;
        SetVisible(true);
    }

    void SetVisible(bool visible)
    {
        foreach (var r in renderers) if (r != null) r.enabled = visible;
    }
}
