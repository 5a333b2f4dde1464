using System;
using UnityEngine;

/// <summary>
/// Pays the knight for what he has done with his body, instead of only for what he
/// has avoided taking.
///
/// Three things come out of a kill:
///
///   * SOULS, torn out of the body and flown to the knight, more for a tougher kill
///     and a longer streak.
///   * LOOT on the spot - nothing is hoarded or carried. An ordinary kill sometimes
///     spares a drop; a boss always does.
///   * A STREAK, with milestones. Kills that follow each other closely enough count
///     up: a spell charge, then a heart, then a rage that raises damage and speed.
///     Reset the moment the knight takes a hit, because what a streak is worth is
///     what it cost.
/// </summary>
public class KillRewards : MonoBehaviour
{
    public enum Tier { Common, Elite, Boss }

    // ------------------------------------------------------------------ singleton

    static KillRewards     instance;
    public static int      Streak       { get; private set; }
    public static float    StreakLeft01 { get; private set; }
    public static float    DamageBonus  { get; private set; }
    public static float    SpeedMultiplier { get; private set; } = 1f;
    /// <summary>
    /// Derived from time; the -10 reset keeps it false until a rage is begun.
    /// </summary>
    public static bool     Raging => rageUntil > Time.time;
    static float           haste = 1f;

    // Raised when the streak changes, and on every kill with what was killed. Kills
    // are reported by the dead body itself rather than by whatever killed it.
    public static event Action<int>                 StreakChanged;
    public static event Action<GameObject, Tier, Vector3> Killed;
    static float rageUntil, hasteUntil;

    Health playerHealth;
    float  streakEnds;

    // ------------------------------------------------------------------

    void Awake()
    {
        // A second copy leaves the shared static state to the first.
        if (instance != null && instance != this) return;
        instance = this;
        Streak = 0;
        StreakLeft01 = 0f;
        DamageBonus  = 0f;
        SpeedMultiplier = 1f;
        rageUntil = hasteUntil = -10f;
        haste = 1f;
    }

    void OnEnable()
    {
        // OnDisable gave the role up; coming back on takes it again unless another holds it.
        if (instance == null) instance = this;
        playerHealth = GetComponent<Health>();
        if (playerHealth != null)
        {
            playerHealth.Damaged += OnPlayerHurt;
            playerHealth.Died    += OnPlayerDied;
        }
    }

    void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.Damaged -= OnPlayerHurt;
            playerHealth.Died    -= OnPlayerDied;
        }
        // A hold cut off here would leave the world slowed: it gives timeScale back as its end does.
        if (holding) { holding = false; if (!TimeSlow.Active && !SettingsMenu.IsOpen) Time.timeScale = 1f; }
        // Only the owning instance clears the static bonuses, so a disabled duplicate cannot wipe
        // them.
        if (instance == this) { instance = null; DamageBonus = 0f; SpeedMultiplier = 1f; }
    }

    void OnPlayerHurt(float amount, Vector3 from) => EndStreak();

    void OnPlayerDied()
    {
        EndStreak();
        rageUntil = hasteUntil = -10f;
        haste     = 1f;
        DamageBonus = 0f;
        SpeedMultiplier = 1f;
        EndAura();
    }

    void EndStreak()
    {
        // No event is raised when the streak is already zero.
        if (Streak == 0) return;
        Streak = 0;
        StreakLeft01 = 0f;
        StreakChanged?.Invoke(0);
    }

    // ------------------------------------------------------------------

    void Update()
    {
        if (Streak > 0)
        {
            // The fraction of the window left: with a 9 s window and 4.5 s to go, 0.5. The 0.1
            // floor avoids dividing by zero.
            StreakLeft01 = Mathf.Clamp01((streakEnds - Time.time) / Mathf.Max(0.1f, streakWindow));
            if (StreakLeft01 <= 0f) EndStreak();
        }

        SpeedMultiplier = Time.time < hasteUntil ? haste : 1f;
        // The damage bonus and the aura end together once the rage runs out.
        if (Time.time >= rageUntil && DamageBonus != 0f)
        {
            DamageBonus = 0f;
            EndAura();
        }
    }

    // ------------------------------------------------------------------ the kill

    /// <summary>Called by a Health as it dies, with what it was.</summary>
    public static void Report(GameObject victim, Vector3 at)
    {
        // With no KillRewards in the scene, kills pay nothing.
        if (instance == null) return;       // not in this scene
        instance.Pay(victim, at);
    }

    void Pay(GameObject victim, Vector3 at)
    {
        var tier = TierOf(victim);

        // Listeners hear of the kill before the streak counts it.
        Killed?.Invoke(victim, tier, at);

        Streak++;
        streakEnds    = Time.time + streakWindow;
        StreakLeft01  = 1f;
        StreakChanged?.Invoke(Streak);

        // Souls by tier, multiplied as the streak grows, up to three times.
        int baseSouls = tier == Tier.Boss ? bossSouls : (tier == Tier.Elite ? eliteSouls : commonSouls);
        // Streaks 1 to 4 multiply by 1, 5 to 9 by 2, 10 and up by 3; an elite at streak 7 gives 4
        // × 2 = 8.
        int count = baseSouls * Mathf.Clamp(1 + Streak / 5, 1, 3);

        SoulShard.Spawn(at + Vector3.up, count,
                        tier == Tier.Boss ? rageColor : soulTint, tier == Tier.Boss ? 0.34f : 0.26f);
        Loot(tier, at);
        Burst(tier);
        Thresholds();
    }

    public static Tier TierOf(GameObject victim)
    {
        // Checked first, so a boss with a shield still counts as a boss.
        if (victim.GetComponent<Boss>() != null) return Tier.Boss;

        var e  = victim.GetComponent<Enemy>();
        // A shield, or a brute's mass of health, is what separates a hard kill from
        // an ordinary one; either counts as elite.
        var hp = victim.GetComponent<Health>();
        if (e != null && e.hasShield)            return Tier.Elite;
        if (hp != null && hp.maxHealth >= 10f)   return Tier.Elite;
        return Tier.Common;
    }

    // ------------------------------------------------------------------ loot

    void Loot(Tier tier, Vector3 at)
    {
        if (tier == Tier.Boss)
        {
            // A boss always spares something.
            Drop(healthPrefab, at + new Vector3(-0.9f, 0.6f, 0));
            for (int i = 0; i < 3; i++) Drop(crystalPrefab, at + new Vector3(0.5f + i * 0.6f, 0.6f, 0));
            return;
        }

        // A streak makes luck, and the longer it runs the more.
        float chance = tier == Tier.Elite ? eliteLootChance : commonLootChance;
        // Plus 6% per streak kill, capped at double from streak 17; a common kill at streak 10 has
        // 0.18 × 1.6 = 0.288.
        chance *= Mathf.Clamp(1f + Streak * 0.06f, 1f, 2f);
        if (UnityEngine.Random.value > chance) return;

        // Health is what the fight takes from him; it should not dominate that fight
        // either, so the crystal - which buys the spells that make the next one easier
        // - leads.
        bool dropHealth = UnityEngine.Random.value < healthShare;
        Drop(dropHealth ? healthPrefab : crystalPrefab, at + Vector3.up * 0.6f);
    }

    void Drop(GameObject prefab, Vector3 at)
    {
        if (prefab == null) return;
        // The lift, the hang, the land and the shadow are the barrels' pop-in; use them.
        var item = Instantiate(prefab, at, Quaternion.identity);
        // Every drop gets a PopIn, with its lift taken from dropLift.
        var pop  = item.AddComponent<BreakableBarrel.PopIn>();
        pop.lift = dropLift;
    }

    // ------------------------------------------------------------------ the burst itself

    void Burst(Tier tier)
    {
        // No hit-stop while TimeSlow or the menu holds timeScale. A boss holds three times as
        // long: 0.18 s by default.
        if (hitStop > 0f && !TimeSlow.Active && !SettingsMenu.IsOpen)
            StartCoroutine(HoldStill(tier == Tier.Boss ? hitStop * 3f : hitStop));

        Haste(killHaste, killHasteTime);

        // The camera is allowed to be small: a kill should be felt without it
        // dissolving the view, which is what a nudge is for.
        var cam = Camera.main != null ? Camera.main.GetComponent<SideScrollCamera>() : null;
        if (cam != null) cam.Shake(tier == Tier.Boss ? 0.5f : 0.16f,
                                   tier == Tier.Boss ? 0.5f : 0.16f);
    }

    // A hit-stop is only safe while nothing else is using the same lever: TimeSlow owns
    // timeScale while it is cast, and the menu owns it while it is open, so a kill in
    // the middle of either must neither fight them nor leave the world frozen behind
    // them. Several kills together hold for the longest, not each in turn.
    System.Collections.IEnumerator HoldStill(float seconds)
    {
        // A later kill only pushes the end time out; the running hold carries it, so holds never
        // queue.
        holdUntil = Mathf.Max(holdUntil, Time.unscaledTime + seconds);
        if (holding) yield break;
        holding = true;

        // Slowed almost to a stop, while the wait below counts unscaled time.
        Time.timeScale = 0.05f;
        while (Time.unscaledTime < holdUntil) yield return null;
        holding = false;

        // Only gives timeScale back if no other owner has taken it meanwhile.
        if (!TimeSlow.Active && !SettingsMenu.IsOpen) Time.timeScale = 1f;
    }

    float   holdUntil;
    bool    holding;

    // ------------------------------------------------------------------ streaks

    void Thresholds()
    {
        // Each kill gets one milestone at most. Rage comes at 8, 13, 18 by default; the Max(1)
        // keeps the modulo off zero.
        if (Streak == chargeAt) { CrystalSpell.GrantCharge(); Announce(); return; }
        if (Streak == healAt)   { if (playerHealth != null) playerHealth.Heal(1f); Announce(); return; }
        if (Streak == rageAt || (Streak > rageAt && (Streak - rageAt) % Mathf.Max(1, rageEvery) == 0))
            BeginRage();
    }

    void Announce()
    {
        GameAudio.Checkpoint();
        SoulShard.Spawn(transform.position + Vector3.up, 3, soulTint, 0.2f);
    }

    void BeginRage()
    {
        rageUntil = Time.time + rageTime;
        DamageBonus = rageDamage;
        Haste(rageSpeed, rageTime);
        GameAudio.SpellCast();
        BeginAura();

        var cam = Camera.main != null ? Camera.main.GetComponent<SideScrollCamera>() : null;
        if (cam != null) cam.Shake(0.35f, 0.3f);
    }

    static void Haste(float scale, float seconds)
    {
        // A weaker haste never replaces a stronger one still running, and the end time only grows:
        // 1.3 for 6 s, then 1.15 a second later, stays 1.3 with the end kept.
        if (scale >= haste || Time.time >= hasteUntil) haste = scale;
        hasteUntil = Mathf.Max(hasteUntil, Time.time + seconds);
    }

    // ------------------------------------------------------------------ the aura

    // Embers that orbit the knight a little above him rather than rising off the
    // page, so it reads as him and not as smoke.
    void BeginAura()
    {
        // Only one aura; a rage during a rage keeps the existing one.
        if (aura != null) return;

        var root = new GameObject("RageAura");
        root.transform.SetParent(transform, false);
        root.transform.localPosition = new Vector3(0f, 0.9f, 0f);

        var material = EmberMaterial();
        for (int i = 0; i < 7; i++)
        {
            var mote = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            mote.name = "Ember" + i;
            Destroy(mote.GetComponent<Collider>());
            mote.transform.SetParent(root.transform, false);
            mote.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.17f, 0.26f);

            var r = mote.GetComponent<Renderer>();
            r.sharedMaterial             = material;
            r.shadowCastingMode          = UnityEngine.Rendering.ShadowCastingMode.Off;

            var mpb = new MaterialPropertyBlock();
            // A per-mote seed through a property block, so the shared material stays shared.
            mpb.SetFloat("_InstSeed", UnityEngine.Random.value * 10f);
            r.SetPropertyBlock(mpb);
        }

        // A light of his own for it, because after dark there is nothing to make
        // motes glow against.
        var li       = root.AddComponent<Light>();
        li.type      = LightType.Point;
        li.color     = rageColor;
        li.range     = 4f;
        li.intensity = 1.6f;
        li.shadows   = LightShadows.None;

        aura = root.transform;
    }

    static Material EmberMaterial()
    {
        // Built once and shared by every aura.
        if (ember != null) return ember;

        Shader sh = Shader.Find("Platformer/Soul");
        ember = sh != null ? new Material(sh)
                            : new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        ember.name = "M_Ember";
        if (sh != null) ember.enableInstancing = true;

        if (ember.HasProperty("_CoreColor")) ember.SetColor("_CoreColor", new Color(1f, 0.85f, 0.45f, 1f));
        if (ember.HasProperty("_EdgeColor")) ember.SetColor("_EdgeColor", new Color(1f, 0.35f, 0.08f, 1f));
        if (ember.HasProperty("_Intensity")) ember.SetFloat("_Intensity", 2f);
        if (ember.HasProperty("_Rise"))      ember.SetFloat("_Rise", 2.4f);   // they climb
        return ember;
    }

    void EndAura()
    {
        if (aura == null) return;
        Destroy(aura.gameObject);
        aura = null;
    }

    void LateUpdate()
    {
        if (aura == null) return;

        // Orbits, and breathes: each mote on its own timing, so it never reads as a
        // machine spinning. The orbit draws in as the rage runs out.
        float left = Mathf.Clamp01(rageUntil - Time.time);
        for (int i = 0; i < aura.childCount; i++)
        {
            var t = aura.GetChild(i);
            // Even starting angles; seven motes sit about 51 degrees apart.
            float a0 = i * Mathf.PI * 2f / aura.childCount;
            float a  = Time.time * (1.8f + i * 0.13f) + a0;
            float r  = (0.62f + 0.12f * Mathf.Sin(a * 0.7f + i)) * Mathf.Max(0.3f, left);
            t.localPosition = new Vector3(Mathf.Cos(a) * r,
                                          Mathf.Sin(a * 1.4f + a0) * 0.45f,
                                          Mathf.Sin(a) * r * 0.5f);
        }
        var li = aura.GetComponent<Light>();
        if (li != null)
            li.intensity = (1.2f + 0.5f * Mathf.Sin(Time.time * 9f)) * Mathf.Max(0.25f, left);
    }

    // ------------------------------------------------------------------ tuning

    [Header("Souls")]
    [Tooltip("Souls torn out of an ordinary enemy, a shielded one, and a boss.")]
    public int commonSouls = 2;
    public int eliteSouls  = 4;
    public int bossSouls   = 12;
    public Color soulTint  = new Color(0.45f, 0.85f, 1f, 1f);

    [Header("Loot")]
    [Tooltip("The chance an enemy leaves something behind, by tier. A boss always does.")]
    [Range(0,1)] public float commonLootChance = 0.18f;
    [Range(0,1)] public float eliteLootChance  = 0.45f;
    [Tooltip("How often a drop is health rather than a crystal.")]
    [Range(0,1)] public float healthShare      = 0.35f;
    public float dropLift = 1.0f;
    public GameObject crystalPrefab;
    public GameObject healthPrefab;

    [Header("Streak")]
    [Tooltip("A kill must follow the last one within this long, or the streak is over.")]
    public float streakWindow = 9f;
    [Tooltip("Streak at which a spell charge is granted.")]
    public int   chargeAt     = 3;
    [Tooltip("Streak at which a heart is granted.")]
    public int   healAt       = 5;
    [Tooltip("Streak at which the rage takes hold, and every few kills after that.")]
    public int   rageAt       = 8;
    public int   rageEvery    = 5;

    [Header("Rage")]
    public float rageTime    = 6f;
    public float rageSpeed   = 1.3f;
    public float rageDamage  = 1f;
    public Color rageColor   = new Color(1f, 0.55f, 0.2f, 1f);

    [Header("Kill Burst")]
    [Tooltip("The world holds still for this long on a kill, so the blow lands with weight.")]
    public float hitStop      = 0.06f;
    public float killHaste    = 1.15f;
    public float killHasteTime = 1.4f;

    static Material ember;
    Transform aura;
}
