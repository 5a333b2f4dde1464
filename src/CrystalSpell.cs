/*
 * Runs a player's ring-shaped area spell that stays locked until enough of the level's crystals
 * are collected, then fires on a press and goes on cooldown. Unlock and cooldown live in statics
 * shared by every copy, and only the first copy to wake resets them. Recount runs at Start and on
 * every CrystalCounter change, and it flips the unlock once the count reaches Needed. Update ticks
 * the cooldown and, while the spell is Ready and the body is alive and not stunned, polls Pressed
 * and calls Cast. Cast damages and pushes enemies, then spawns the shard ring, the orb and the
 * sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Cast around on E or U. Bursts out in a ring and hits everything near the body.
/// </summary>
[DefaultExecutionOrder(-90)]
public class CrystalSpell : MonoBehaviour
{
    [Header("Unlock")]
    [Tooltip("Share of the level's crystals that wakes the spell. Half of level 1 is 4, half of level 2 is 6.")]
    [Range(0.1f, 1f)]
    public float unlockFraction = 0.5f;
    /// <summary>
    /// A floor under Needed that wins when the fraction is small: a level with 6 crystals at 0.5
    /// gives 3, so 4 are needed.
    /// </summary>
    public int minimumCrystals = 4;

    [Header("Burst")]
    public float radius = 6f;
    public float damage = 4f;
    public Vector2 knockback = new Vector2(9f, 6f);
    public float cooldown = 12f;

    [Header("Look")]
    [Tooltip("The flourish thrown when the spell is first earned. The cast itself has the orb.")]
    public MagicExplosion burstEffect;
    public int shards = 14;
    public float shardSpeed = 9f;
    public float shardLife = 0.9f;
    public Material shardMaterial;
    [Tooltip("CrystalShards material: with it the ring is one GPU driven mesh; without it, the old cubes.")]
    public Material shardCloudMaterial;

    Health myHealth;
    PlayerController controller;

    /// <summary>
    /// These statics outlive any one component, so other scripts can read Unlocked, Ready and
    /// CooldownLeft without holding a reference.
    /// </summary>
    static bool unlocked;
    static float cooldownLeft;
    static CrystalSpell current;

    public static bool Unlocked => unlocked;
    public static float CooldownLeft => cooldownLeft;
    public static bool Ready => unlocked && cooldownLeft <= 0f;

    /// <summary>How many this level needs, for the way back up after a death.</summary>
    public static int Needed { get; private set; }
    public static event System.Action UnlockedChanged;

    void Awake()
    {
        // Only the first copy resets the statics, which otherwise survive between editor plays.
        if (current == null)
        {
            current = this;
            unlocked = false;
            cooldownLeft = 0f;
        }
        myHealth = GetComponent<Health>();
        controller = GetComponent<PlayerController>();
        // Built here because OnEnable, which runs right after Awake, switches it on, and OnDestroy
        // disposes it.
        action = new InputAction("CrystalSpell", InputActionType.Button, "<Gamepad>/buttonNorth");
    }

    void OnDestroy()
    {
        if (current == this) current = null;
        action.Dispose();
    }

    InputAction action;

    void OnEnable()
    {
        // The action is built in Awake; here it is only switched on and off.
        action.Enable();
        CrystalCounter.Changed += Recount;
    }

    void OnDisable()
    {
        action.Disable();
        CrystalCounter.Changed -= Recount;
    }

    void Start()
    {
        Recount();
    }

    // A death rebuilds the level and the crystals with it. Recounting as they change
    // catches that without any handshake with the retry.
    void Recount()
    {
        // With 7 crystals at 0.5, CeilToInt(3.5) is 4 and Max(4, 4) is 4; with 12 it is 6.
        Needed = Mathf.Max(minimumCrystals, Mathf.CeilToInt(CrystalCounter.Total * unlockFraction));
        // Nothing in this script locks the spell again. The Total check stops a level with no
        // crystals from unlocking it when the floor is 0.
        if (!unlocked && CrystalCounter.Total > 0 && CrystalCounter.Count >= Needed) Unlock();
    }

    /// <summary>
    /// A charge handed to the player: souls while the spell is still locked, a finished
    /// cooldown once it is earned.
    /// </summary>
    public static void GrantCharge()
    {
        // While the spell is locked, a charge becomes three souls rather than a cooldown reset.
        if (!unlocked)
        {
            CrystalCounter.AddSoul();
            CrystalCounter.AddSoul();
            CrystalCounter.AddSoul();
        }
        else
            cooldownLeft = 0f;
    }

    void Unlock()
    {
        unlocked = true;
        // A freshly earned spell can be cast at once.
        cooldownLeft = 0f;
        UnlockedChanged?.Invoke();
        GameAudio.Checkpoint();
        if (burstEffect != null) Instantiate(burstEffect, transform.position + Vector3.up, Quaternion.identity);
    }

    void Update()
    {
        // The cooldown keeps running while dead, stunned or behind a modal, and is clamped so it
        // never goes below zero.
        if (cooldownLeft > 0f) cooldownLeft = Mathf.Max(0f, cooldownLeft - Time.deltaTime);

        if (!Ready || myHealth == null || myHealth.IsDead) return;
        if (controller != null && controller.IsStunned) return;
        if (Pressed() && !TouchControls.ModalUp) Cast();
    }

    bool Pressed()
    {
        // The sources are read in order and the first true one returns, so later ones are not read
        // that frame.
        if (TouchInput.ConsumeSpellPress()) return true;
        if (action.WasPressedThisFrame()) return true;

        // Reading the keyboard directly covers E and U.
        Keyboard keyboard = Keyboard.current;
        return keyboard != null && (keyboard.eKey.wasPressedThisFrame || keyboard.uKey.wasPressedThisFrame);
    }

    void Cast()
    {
        // The cooldown starts on the cast itself, whether or not anything is hit.
        cooldownLeft = cooldown;
        Vector3 center = transform.position + Vector3.up;

        int enemyLayer = LayerMask.NameToLayer("Enemy");
        HashSet<Health> struck = new HashSet<Health>();
        // Trigger colliders on the Enemy layer count too.
        foreach (Collider hit in Physics.OverlapSphere(center, radius, 1 << enemyLayer, QueryTriggerInteraction.Collide))
        {
            Health h = hit.GetComponentInParent<Health>();
            // Bodies with several colliders are struck once, because HashSet.Add returns false on
            // a repeat.
            if (h == null || h == myHealth || h.IsDead || !struck.Add(h)) continue;

            // A gate may refuse the hit.
            IDamageGate barrier = h.GetComponent<IDamageGate>();
            if (barrier != null && !barrier.AllowDamage(transform.position, true)) continue;

            // If the hit is refused, there is no experience and no knockback.
            if (!h.TakeDamage(damage * Goods.MagicMultiplier, transform.position, DamageKind.Magic)) continue;

            Experience.Credit(h, damage * Goods.MagicMultiplier, h.transform.position);

            IKnockbackTarget target = h.GetComponent<IKnockbackTarget>();
            if (target != null)
            {
                // The push points away from the caster horizontally, with the upward part
                // unchanged: an enemy at x 3 and a caster at x 5 get (-9, 6).
                float away = Mathf.Sign(h.transform.position.x - transform.position.x);
                if (away == 0f) away = 1f;
                target.Knockback(new Vector2(knockback.x * away, knockback.y));
            }
        }

        // With the cloud material, the ring is one GPU mesh; without it, the coroutine moves
        // separate cubes.
        if (shardCloudMaterial != null)
            CrystalShardCloud.Spawn(center, shardCloudMaterial, shards, shardSpeed, shardLife, 0.24f);
        else
            StartCoroutine(Shards(center));
        SpellOrb.Spawn(center);
        GameAudio.SpellHit();
        GameAudio.Shatter();

        if (controller != null) controller.ApplyMoveScale(0.2f, 0.25f);
        if (controller != null && controller.animator != null)
            controller.animator.SetTrigger("CrystalSpell");
    }

    IEnumerator Shards(Vector3 origin)
    {
        List<Transform> pieces = new List<Transform>();
        List<Vector3> velocities = new List<Vector3>();

        // Shards are spaced evenly around the circle with a small jitter: with 14 shards, shard 7
        // leaves at about pi radians. The extra 0.35 on y tilts the ring upward.
        for (int i = 0; i < shards; i++)
        {
            GameObject shard = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(shard.GetComponent<Collider>());
            shard.name = "Shard";
            shard.transform.position = origin;
            shard.transform.localScale = Vector3.one * Random.Range(0.14f, 0.26f);
            shard.transform.rotation = Random.rotation;
            if (shardMaterial != null) shard.GetComponent<Renderer>().sharedMaterial = shardMaterial;

            float angle = (i + Random.Range(-0.3f, 0.3f)) / shards * Mathf.PI * 2f;
            velocities.Add(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) + 0.35f, 0f)
                                  * shardSpeed * Random.Range(0.75f, 1.1f));
            pieces.Add(shard.transform);
        }

        float t = 0f;
        while (t < shardLife)
        {
            float dt = Time.deltaTime;
            t += dt;
            // left runs from 1 down to 0 over shardLife, so each cube shrinks from 0.22 to 0.02 by
            // the end.
            float left = 1f - Mathf.Clamp01(t / shardLife);

            for (int i = 0; i < pieces.Count; i++)
            {
                // A cube destroyed elsewhere is skipped rather than touched.
                if (pieces[i] == null) continue;
                // The cubes fall under a gravity of 14 units per second squared, which bends the
                // ring into a fountain.
                velocities[i] += Vector3.down * 14f * dt;
                pieces[i].position += velocities[i] * dt;
                pieces[i].Rotate(velocities[i].magnitude * 40f * dt, 90f * dt, 0f, Space.World);
                pieces[i].localScale = Vector3.one * Mathf.Lerp(0.02f, 0.22f, left);
            }
            yield return null;
        }

        foreach (Transform p in pieces)
            if (p != null) Destroy(p.gameObject);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.4f, 0.9f, 1f, 0.5f);
        // The drawn sphere matches the cast: it is centred one unit above the feet, with the same
        // radius.
        Gizmos.DrawWireSphere(transform.position + Vector3.up, radius);
    }
}
