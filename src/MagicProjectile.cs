using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wave of magic. It flies on a set line, damages every target it passes over, and is destroyed when
/// its time is up.
///
/// The quad draws a crescent whose head points along the flight direction. Damage goes out from
/// HeadPosition, which lies `headOffset` along the flight direction from the transform and grows with
/// the wave.
/// </summary>
public class MagicProjectile : MonoBehaviour
{
    [Header("Flight")]
    public float speed = 13f;
    public float lifetime = 0.9f;
    [Tooltip("How much the wave grows over its life.")]
    public float growth = 1.6f;
    public bool hitsEnemies = true;

    [Header("Targets")]
    [Tooltip("Enemy fire sets this so the bolt harms the knight instead of the skeletons.")]
    public bool hitsPlayer = false;

    [Header("Damage")]
    [Tooltip("Distance from the quad centre to the crescent head, where damage is actually dealt.")]
    public float headOffset = 0.8f;
    public float damage = 2f;
    public float radius = 0.85f;
    public Vector2 knockback = new Vector2(10f, 5f);
    public LayerMask hitMask = ~0;

    [Header("Impact")]
    [Tooltip("The wave detonates on the first enemy it reaches instead of passing through.")]
    public bool stopOnHit = true;
    public MagicExplosion explosionPrefab;
    [Tooltip("Extra push applied to everything caught in the blast, beyond the direct hit.")]
    public float blastRadius = 1.6f;

    [Header("Blocking")]
    [Tooltip("The wave dies when it runs into level geometry.")]
    public bool stopOnWalls = true;

    static readonly int UseClockId  = Shader.PropertyToID("_UseClock");
    static readonly int SpawnTimeId = Shader.PropertyToID("_SpawnTime");
    static readonly int DurationId  = Shader.PropertyToID("_Duration");
    static readonly int GrowthId    = Shader.PropertyToID("_Growth");
    static readonly int SeedId      = Shader.PropertyToID("_Seed");

    Health owner;
    float spawnTime;
    Vector3 baseScale;
    Vector3 direction = Vector3.right;
    /// <summary>
    /// Each Health is struck at most once per wave, even when it stays in range over many frames.
    /// </summary>
    readonly HashSet<Health> alreadyHit = new HashSet<Health>();

    Renderer rend;
    MaterialPropertyBlock block;

    void Awake()
    {
        baseScale = transform.localScale;
        rend  = GetComponentInChildren<Renderer>();
        block = new MaterialPropertyBlock();
        // A wave that never gets Launch still ages from its birth time.
        spawnTime = Time.time;
    }

    public void Launch(Vector3 aimDirection, Health caster, float damageOverride = -1f)
    {
        direction = aimDirection.normalized;
        owner = caster;
        // Only a positive override replaces the inspector damage; the default -1 keeps it.
        if (damageOverride > 0f) damage = damageOverride;
        spawnTime = Time.time;

        // Yaw to the flight side, then pitch toward the aim.
        float yaw   = direction.x >= 0f ? 0f : 180f;
        // Pitch is measured against the absolute x, so after the 180 yaw a leftward aim tilts the
        // same way as a rightward one.
        float pitch = Mathf.Atan2(direction.y, Mathf.Abs(direction.x)) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, yaw, pitch);

        Arm();
    }

    /// <summary>Clock-driven from a fixed birth time, exactly like the burst.</summary>
    void Arm()
    {
        if (rend == null) return;
        rend.GetPropertyBlock(block);
        block.SetFloat(UseClockId,  1f);
        block.SetFloat(SpawnTimeId, Time.timeSinceLevelLoad - (Time.time - spawnTime));
        block.SetFloat(DurationId,  Mathf.Max(0.01f, lifetime));
        block.SetFloat(GrowthId,    growth);
        block.SetFloat(SeedId,      Random.value * 100f);
        rend.SetPropertyBlock(block);
    }

    /// <summary>
    /// Scale factor runs from 1 at launch to growth at the end; halfway through with growth 1.6 it
    /// is 1.3.
    /// </summary>
    float Grow => Mathf.Lerp(1f, growth, Mathf.Clamp01((Time.time - spawnTime) / Mathf.Max(0.01f, lifetime)));

    void Update()
    {
        float age = Mathf.Clamp01((Time.time - spawnTime) / Mathf.Max(0.01f, lifetime));

        transform.position += direction * speed * Time.deltaTime;

        // Damage is checked before walls, so a target touching a wall is still hit.
        if (ApplyDamage() && stopOnHit)
        {
            Detonate();
            return;
        }

        if (stopOnWalls && HitWall())
        {
            Detonate();
            return;
        }

        if (age >= 1f) Destroy(gameObject);
    }

    Vector3 HeadPosition => transform.position + direction * headOffset * Grow;

    /// <summary>True if at least one enemy was newly struck.</summary>
    bool ApplyDamage()
    {
        bool anything = false;
        foreach (var c in Physics.OverlapSphere(HeadPosition, radius * Grow, hitMask, QueryTriggerInteraction.Collide))
        {
            var h = c.GetComponentInParent<Health>();
            // The caster is never struck by its own wave.
            if (h == null || h == owner || alreadyHit.Contains(h)) continue;
            bool isPlayer = h.GetComponent<PlayerController>() != null;

            // The player and the enemies are only struck when the bolt is set to hit them.
            if (isPlayer ? !hitsPlayer : !hitsEnemies) continue;
            // A target is marked hit before the gate check, so a refused hit is not tried again by
            // this wave.
            alreadyHit.Add(h);

            // Anything with a damage gate, such as a shield, may refuse the hit.
            var gate = h.GetComponent<IDamageGate>();
            if (gate != null && !gate.AllowDamage(transform.position, true)) continue;

            // If TakeDamage reports no damage, the target gets no experience credit and no
            // knockback.
            if (!h.TakeDamage(damage, transform.position, DamageKind.Magic)) continue;
            anything = true;

            // Experience is only credited when a player cast the wave.
            if (!isPlayer && owner != null && owner.GetComponent<PlayerController>() != null)
            {
                Experience.Credit(h, damage, h.transform.position);
            }

            var kb = h.GetComponent<IKnockbackTarget>();
            // Knockback points in the wave's horizontal flight direction.
            if (kb != null) kb.Knockback(new Vector2(knockback.x * Mathf.Sign(direction.x), knockback.y));
        }
        return anything;
    }

    void Detonate()
    {
        Vector3 at = HeadPosition;

        if (explosionPrefab != null) Instantiate(explosionPrefab, at, Quaternion.identity);
        GameAudio.SpellHit();

        // The blast pushes everything nearby except the caster, including what the wave already struck.
        if (hitsEnemies)
        {
            foreach (var c in Physics.OverlapSphere(at, blastRadius, hitMask, QueryTriggerInteraction.Collide))
            {
                var kb = c.GetComponentInParent<IKnockbackTarget>();
                // The 0.6 factor makes the blast push weaker than a direct hit.
                if (kb == null || (kb as MonoBehaviour).GetComponent<Health>() == owner) continue;
                kb.Knockback(new Vector2(knockback.x * 0.6f * Mathf.Sign(direction.x), knockback.y * 0.6f));
            }
        }

        Destroy(gameObject);
    }

    bool HitWall()
    {
        // Walls are tested with a fixed small sphere that does not grow with the wave, and
        // triggers are ignored.
        return Physics.CheckSphere(HeadPosition, 0.25f, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.3f, 0.6f, 1f, 0.5f);
        // In edit mode there is no flight direction yet, so the sphere is drawn at the transform.
        Gizmos.DrawWireSphere(Application.isPlaying ? HeadPosition : transform.position, radius);
    }
}
