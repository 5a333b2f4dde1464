using UnityEngine;

/// <summary>
/// Splatter an actor wears when it is hurt: a particle burst at the body, sprayed away
/// from the blow, and a bigger one when it falls.
///
/// Every burst is parented to the world and destroyed once its longest system has run out.
/// </summary>
[RequireComponent(typeof(Health))]
public class DamageVfx : MonoBehaviour
{
    [Header("Effect")]
    public ParticleSystem burstPrefab;

    [Tooltip("Where the spray comes from, relative to the object's feet. Pulled toward the camera on Z so the spray is not buried inside the body.")]
    public Vector3 offset = new Vector3(0f, 1.05f, -0.35f);

    [Tooltip("Tints the main burst. Child systems keep the colours authored on the prefab.")]
    public Color color = new Color(0.62f, 0.03f, 0.05f, 1f);

    [Header("Scale")]
    public float hitScale = 1f;
    public float deathScale = 1.9f;

    [Tooltip("Spray cone is tilted this far upward from the horizontal knock direction.")]
    public float upwardTilt = 30f;

    Health health;

    void Awake()
    {
        health = GetComponent<Health>();
        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    void OnDestroy()
    {
        if (health == null) return;
        health.Damaged -= OnDamaged;
        health.Died -= OnDied;
    }

    void OnDamaged(float amount, Vector3 sourcePosition) { Spawn(sourcePosition, hitScale); }

    // A source just behind the body, so the death burst sprays the way the body faces.
    void OnDied() { Spawn(transform.position - transform.right * 0.1f, deathScale); }

    void Spawn(Vector3 sourcePosition, float scale)
    {
        if (burstPrefab == null) return;

        Vector3 impact = transform.position + offset;
        // Only the horizontal side of the blow matters; height and depth are dropped so the spray
        // points purely left or right before the tilt.
        Vector3 away = impact - sourcePosition;
        away.z = 0f;
        away.y = 0f;
        // A source level with the impact point would normalise a zero vector; the fallback sprays
        // to the right.
        if (away.sqrMagnitude < 0.0001f) away = Vector3.right;
        away.Normalize();

        // Tilted up off the horizontal; the sign of x keeps it spraying outward on either side.
        Vector3 forward = Quaternion.AngleAxis(upwardTilt, Vector3.forward * Mathf.Sign(away.x)) * away;

        ParticleSystem instance = Object.Instantiate(burstPrefab, impact, Quaternion.LookRotation(forward, Vector3.up));
        // Scale applies to the root only; child systems follow it only if their scaling mode
        // inherits the hierarchy.
        instance.transform.localScale = Vector3.one * scale;

        var main = instance.main;
        main.startColor = color;
        instance.Play();

        float longest = 0f;
        foreach (ParticleSystem ps in instance.GetComponentsInChildren<ParticleSystem>(true))
        {
            var m = ps.main;
            // constantMax covers random-between-constants lifetimes, so the destroy waits for the
            // slowest particle plus 0.1 seconds.
            longest = Mathf.Max(longest, m.duration + m.startLifetime.constantMax);
        }
        Object.Destroy(instance.gameObject, longest + 0.1f);
    }
}
