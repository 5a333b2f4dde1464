/*
 * Runs the player's melee as timed states advanced once per Update: a chained sword combo, an
 * automatic finisher spell, a charged heavy swing and an airborne down stab. Update leaves at once
 * on death, stun or a controller swing, then samples input and services whichever state flag is
 * set, checking pogo, casting, charging and attacking in that order, and starts a new action only
 * when none is set. Each timed state measures progress as a fraction of its duration in Now time,
 * so every window below is a 0 to 1 value. Damage goes through ApplyHit, whose box overlap counts
 * each Health once and reports whether any damage landed. Equip runs in Awake and again from
 * EquipAxe to show the axe model and take its multiplier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Every method reads controller without a null check, so the required PlayerController must be on
/// the same object.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class PlayerCombat : MonoBehaviour
{
    /// <summary>
    /// Equip overwrites this with WeaponUpgrade.Multiplier whenever HasAxe is true, so the
    /// inspector value only holds until then.
    /// </summary>
    [Header("Weapon")]
    [Tooltip("What every blow is multiplied by. The axe from the hidden vault raises it.")]
    public float damageMultiplier = 1f;

    [Tooltip("Where the weapon hangs on the knight. Found by name when left empty.")]
    public Transform handSlot;

    [Tooltip("How the axe sits in his fist. The skeletons carry this same axe turned half round, which is what these hold.")]
    public Vector3 axeRotation = new Vector3(0f, 180f, 0f);
    public Vector3 axeOffset = Vector3.zero;
    public float axeScale = 1f;

    [Header("Combo")]
    [Tooltip("Seconds each combo step takes (matches animator state speed).")]
    public float[] attackDurations = { 0.36f, 0.36f, 0.48f };
    /// <summary>
    /// Clamped separately from attackDurations, so a shorter array repeats its last damage for the
    /// later steps.
    /// </summary>
    public float[] attackDamage = { 1f, 1f, 2f };
    [Range(0f, 1f)] public float hitWindowStart = 0.25f;
    [Range(0f, 1f)] public float hitWindowEnd = 0.55f;
    [Tooltip("Earliest point in a swing at which the next press is remembered.")]
    [Range(0f, 1f)] public float comboWindowStart = 0.28f;
    [Tooltip("Once the swing has passed this point and already landed, a queued press starts the next swing immediately instead of waiting for the animation to run out.")]
    [Range(0f, 1f)] public float comboCancelTime = 0.52f;
    /// <summary>
    /// Read only when an idle press starts a swing: more than this many seconds since
    /// lastAttackEndTime sends the combo back to its first step.
    /// </summary>
    public float comboResetTime = 0.6f;

    [Tooltip("The next press is taken the moment the current swing has landed, and a press during the finisher spell swings again as soon as the spell has left the hand. Nothing waits for an animation to run out.")]
    public bool cancelOnHit = true;
    [Tooltip("With cancelOnHit, how far into a swing a queued press may cut it short, so the slash itself is still seen.")]
    [Range(0f, 1f)] public float quickCancelTime = 0.35f;

    [Header("Combo Finisher Spell")]
    [Tooltip("Cast automatically after the third chained sword hit lands.")]
    public bool spellOnComboFinish = true;
    public float castDuration = 0.55f;
    /// <summary>
    /// Fraction of castDuration at which the bolt spawns; with the defaults it leaves the hand 0.55
    /// × 0.4 = 0.22 s into the cast.
    /// </summary>
    [Range(0f, 1f)] public float castReleaseTime = 0.4f;
    public float spellDamage = 2f;
    /// <summary>
    /// The x part is mirrored by facing, so the bolt appears in front of the knight either way he
    /// turns.
    /// </summary>
    public Vector3 spellSpawnOffset = new Vector3(0.8f, 1f, 0f);
    public MagicProjectile spellPrefab;

    [Header("Charged Heavy Attack")]
    public bool enableCharge = true;
    /// <summary>
    /// Measured from pressTime, the latest press, and checked only when an ordinary swing runs to
    /// its end.
    /// </summary>
    [Tooltip("Hold the button this long past a swing to start charging.")]
    public float chargeStartDelay = 0.25f;
    public float fullChargeTime = 1f;
    /// <summary>
    /// Charge blends these linearly; half a charge with the defaults gives 2 + 0.5 × (4 − 2) = 3
    /// before the multiplier.
    /// </summary>
    public float heavyDamageMin = 2f;
    public float heavyDamageMax = 4f;
    public float heavyDuration = 0.55f;
    [Range(0f, 1f)] public float heavyHitTime = 0.4f;
    public Vector3 heavyHitboxSize = new Vector3(2.4f, 2f, 1.8f);
    public Vector2 heavyKnockback = new Vector2(9f, 5f);
    [Range(0.1f, 1f)] public float chargeMoveScale = 0.35f;
    public Color chargeGlowColor = new Color(1f, 0.7f, 0.3f, 1f);

    [Header("Down Stab (pogo)")]
    public bool enablePogo = true;
    public float pogoDuration = 0.45f;
    public float pogoDamage = 1f;
    /// <summary>
    /// Negative, and forced on the controller every frame the stab is airborne, so the drop speed
    /// stays fixed.
    /// </summary>
    public float pogoFallSpeed = -15f;
    public float pogoBounce = 12.5f;
    public Vector3 pogoBox = new Vector3(1.4f, 2.4f, 1.6f);
    public Vector3 pogoOffset = new Vector3(0f, -1f, 0f);
    [Tooltip("With nothing held, a target this far below turns an air attack into a stab.")]
    public float pogoAutoRange = 2.6f;

    [Header("Sword Trail")]
    public BladeTrail bladeTrail;
    [Range(0f, 1f)] public float trailStart = 0.1f;
    [Range(0f, 1f)] public float trailEnd = 0.68f;

    [Header("Movement While Attacking")]
    [Tooltip("Speed kept during a swing. 1 means no slowdown at all.")]
    [Range(0.1f, 1f)] public float attackMoveScale = 0.7f;
    [Tooltip("Speed kept during the finisher cast.")]
    [Range(0.1f, 1f)] public float castMoveScale = 0.4f;

    [Header("Hitbox")]
    public Vector3 hitboxOffset = new Vector3(0.9f, 0.9f, 0f);
    public Vector3 hitboxSize = new Vector3(1.6f, 1.6f, 1.6f);
    /// <summary>
    /// All layers by default; TargetBelow uses the same mask.
    /// </summary>
    public LayerMask hitMask = ~0;
    public Vector2 hitKnockback = new Vector2(2.5f, 2f);

    PlayerController controller;
    Animator animator;
    Health myHealth;
    InputAction attackAction;
    Light chargeLight;

    /// <summary>
    /// Step of the current or most recent swing; a heavy swing sets it to the last step so the
    /// finisher animation plays.
    /// </summary>
    int comboIndex;
    float attackStartTime;
    /// <summary>
    /// Set once a swing or stab has dealt its blow, so a single swing never calls ApplyHit twice.
    /// </summary>
    bool hitApplied;
    bool nextQueued;
    bool heavySwing;
    float heavyDamage;
    float chargeStartTime;

    float pogoStartTime;

    float castStartTime;
    bool spellReleased;

    /// <summary>
    /// Starting at −10 makes the first reads treat the last attack and the last press as long ago,
    /// so the combo reset and the charge delay act normally from the first frame.
    /// </summary>
    float lastAttackEndTime = -10f;
    float pressTime = -10f;

    public bool IsAttacking { get; private set; }
    public bool IsCasting { get; private set; }
    public bool IsCharging { get; private set; }
    public bool IsPogo { get; private set; }

    public float Charge { get; private set; }

    /// <summary>
    /// Every timer in this class reads this clock instead of Time.time, so they all share whatever
    /// scaling TimeSlow applies to the player.
    /// </summary>
    static float Now => TimeSlow.PlayerTime;
    static readonly int AttackHash = Animator.StringToHash("Attack");
    static readonly int AttackIndexHash = Animator.StringToHash("AttackIndex");
    static readonly int SpellHash = Animator.StringToHash("Spell");

    /// <summary>
    /// The input action and the charge light are made here, before OnEnable enables the action and
    /// before any Update touches the light.
    /// </summary>
    void Awake()
    {
        controller = GetComponent<PlayerController>();
        animator = GetComponentInChildren<Animator>();
        myHealth = GetComponent<Health>();
        if (GetComponent<SwordSpark>() == null) gameObject.AddComponent<SwordSpark>();

        attackAction = new InputAction("Attack", InputActionType.Button, "<Gamepad>/buttonWest");

        // The glow starts disabled at zero intensity; BeginCharge switches it on and ReleaseHeavy
        // and Cancel switch it off.
        var glow = new GameObject("ChargeGlow");
        glow.transform.SetParent(transform, false);
        glow.transform.localPosition = new Vector3(0f, 1.1f, -0.6f);
        chargeLight = glow.AddComponent<Light>();
        chargeLight.type = LightType.Point;
        chargeLight.color = chargeGlowColor;
        chargeLight.range = 4f;
        chargeLight.intensity = 0f;
        chargeLight.enabled = false;

        // Calling Equip here puts the axe back on whenever this component wakes while
        // WeaponUpgrade.HasAxe is already true.
        Equip();
    }

    void OnEnable() => attackAction.Enable();
    void OnDisable() => attackAction.Disable();
    void OnDestroy() => attackAction.Dispose();

    float Weighted(float damage) => damage * damageMultiplier;

    public void EquipAxe(float multiplier)
    {
        WeaponUpgrade.TakeAxe(multiplier);
        Equip();
    }

    /// <summary>
    /// Returns early with no axe held, no hand slot found, or an axe already present; the swords
    /// are hidden before the axe prefab is loaded, so a failed load leaves the hand empty.
    /// </summary>
    void Equip()
    {
        if (!WeaponUpgrade.HasAxe) return;
        damageMultiplier = WeaponUpgrade.Multiplier;

        var slot = handSlot;
        if (slot == null)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "handslot.r") { slot = t; break; }
        }
        if (slot == null) return;
        handSlot = slot;

        // Already wearing it. Re-entering the room does not hang a second axe on him.
        if (slot.Find("Axe") != null) return;

        // Every child of the slot with "Sword" in its name is switched off so the axe replaces it.
        foreach (Transform child in slot)
        {
            if (!child.name.Contains("Sword")) continue;
            child.gameObject.SetActive(false);
        }

        var prefab = Resources.Load<GameObject>("AxeWeapon");
        if (prefab == null) return;
        var axe = Instantiate(prefab, slot);
        axe.name = "Axe";
        axe.transform.localPosition = axeOffset;
        axe.transform.localRotation = Quaternion.Euler(axeRotation);
        axe.transform.localScale = Vector3.one * axeScale;

        // The weapon glow goes onto the axe, and the death flicker follows it
        axe.AddComponent<WeaponGlow>().combat = this;
        // DeathFx is pointed at the first renderer under the axe, so it no longer uses the hidden
        // sword.
        var fx = GetComponent<DeathFx>();
        var r = axe.GetComponentInChildren<Renderer>();
        if (fx != null && r != null) fx.sword = r;
    }

    void Update()
    {
        // Cancel runs on every such frame, dropping any swing, cast, charge or stab; comboIndex is
        // left alone.
        if (myHealth != null && myHealth.IsDead)
        {
            Cancel();
            return;
        }
        if (controller.IsStunned || controller.IsSwinging)
        {
            Cancel();
            return;
        }

        // Sampled once here and shared by every branch below, so all states see the same press for
        // this frame.
        bool pressed = AttackPressedThisFrame();
        bool held = AttackHeld();

        // Taken before the state checks, so a press made during a cast or stab still counts toward
        // chargeStartDelay.
        if (pressed) pressTime = Now;

        if (IsPogo) { UpdatePogo(); return; }

        if (IsCasting)
        {
            SetTrail(false);
            // Example: 0.33 s into a 0.55 s cast gives t = 0.6, past the 0.4 release point. The
            // floor of 0.01 keeps a zero castDuration from dividing by zero.
            float t = (Now - castStartTime) / Mathf.Max(0.01f, castDuration);
            if (!spellReleased && t >= castReleaseTime) { spellReleased = true; ReleaseSpell(); }
            // A completed cast always ends the chain, so the next press begins at the first step.
            if (t >= 1f)
            {
                IsCasting = false;
                comboIndex = 0;
                lastAttackEndTime = Now;
            }
            else if (cancelOnHit && pressed && spellReleased)
            {
                // The spell has already left the hand. Hold it no longer, swing the sword again. This is
                // what keeps the combo flowing: no waiting at the end of every finisher.
                IsCasting = false;
                lastAttackEndTime = Now;
                StartAttack(0);
            }
            return;
        }

        if (IsCharging)
        {
            // Example: 0.5 s of holding with fullChargeTime 1 gives Charge 0.5 and an intensity
            // swinging between 4.5 and 5.5 as the sine term flickers.
            Charge = Mathf.Clamp01((Now - chargeStartTime) / Mathf.Max(0.05f, fullChargeTime));
            chargeLight.intensity = 1.5f + 7f * Charge + Mathf.Sin(Now * 30f) * Charge;
            SetTrail(Charge > 0.15f);
            controller.ApplyMoveScale(chargeMoveScale, 0.15f);
            // Letting go at any charge fires the heavy swing; a release right away still gives at
            // least heavyDamageMin.
            if (!held) ReleaseHeavy();
            return;
        }

        if (IsAttacking)
        {
            // A heavy swing takes its own duration even though comboIndex points at the finisher.
            float duration = heavySwing ? heavyDuration : attackDurations[Mathf.Clamp(comboIndex, 0, attackDurations.Length - 1)];
            float t = (Now - attackStartTime) / duration;
            SetTrail(t >= trailStart && t <= trailEnd);

            if (!hitApplied && t >= (heavySwing ? heavyHitTime : hitWindowStart))
            {
                hitApplied = true;
                // The kill bonus is added after Weighted, so the axe multiplier does not scale it.
                float killBonus = KillRewards.DamageBonus;
                if (heavySwing)
                {
                    ApplyHit(Weighted(heavyDamage) + killBonus, true, hitboxOffset, heavyHitboxSize, heavyKnockback);
                }
                else
                {
                    ApplyHit(Weighted(attackDamage[Mathf.Clamp(comboIndex, 0, attackDamage.Length - 1)]) + killBonus, false,
                        hitboxOffset, hitboxSize, hitKnockback);
                }
            }

            if (pressed)
            {
                // Remembered from partway in, not only at the comboWindowStart mark.
                if (cancelOnHit || t >= comboWindowStart) { if (!heavySwing) nextQueued = true; }
            }

            // The swing has landed and is well enough along that the next one may take over. Cut it and
            // go, rather than standing there letting the last frames of the animation play out.
            bool cut = hitApplied && t >= (cancelOnHit ? quickCancelTime : comboCancelTime);
            if (!heavySwing && nextQueued && cut)
            {
                lastAttackEndTime = Now;
                // Cutting the last step does not loop on the spot: it goes to the finisher spell,
                // or back to the first swing when no spell is set.
                if (comboIndex < attackDurations.Length - 1)
                {
                    StartAttack(comboIndex + 1);
                }
                else
                {
                    IsAttacking = false;
                    SetTrail(false);
                    if (spellOnComboFinish && spellPrefab != null) BeginCast();
                    else StartAttack(0);
                }
                return;
            }

            if (t >= 1f)
            {
                IsAttacking = false;
                SetTrail(false);
                lastAttackEndTime = Now;
                if (heavySwing)
                {
                    heavySwing = false;
                    comboIndex = 0;
                    return;
                }

                // The checks below run in this order: the finisher spell beats a held charge,
                // which beats a queued press; a held button on the final step therefore casts
                // instead of charging.
                bool wasFinisher = comboIndex >= attackDurations.Length - 1;
                // Needs the button both still down and first pressed at least chargeStartDelay
                // ago.
                bool stillHeld = enableCharge && held && (Now - pressTime) >= chargeStartDelay;

                if (wasFinisher && spellOnComboFinish && spellPrefab != null)
                {
                    BeginCast();
                }
                else if (stillHeld)
                {
                    BeginCharge();
                }
                else if (nextQueued && comboIndex < attackDurations.Length - 1)
                {
                    StartAttack(comboIndex + 1);
                }
                else
                {
                    comboIndex = 0;
                }
            }
            return;
        }

        SetTrail(false);
        if (pressed)
        {
            // In the air, holding down or having a foe below turns the press into a stab instead
            // of a swing.
            if (enablePogo && !controller.IsGrounded && (controller.DownHeld() || TargetBelow()))
            {
                BeginPogo();
                return;
            }
            if (Now - lastAttackEndTime > comboResetTime) comboIndex = 0;
            StartAttack(comboIndex);
        }
    }

    /// <summary>
    /// Clears every action flag and the glow but leaves comboIndex, nextQueued and the timers as
    /// they were.
    /// </summary>
    void Cancel()
    {
        IsAttacking = false;
        IsCasting = false;
        IsCharging = false;
        IsPogo = false;
        heavySwing = false;
        Charge = 0f;
        chargeLight.enabled = false;
        SetTrail(false);
    }

    void BeginCharge()
    {
        IsCharging = true;
        Charge = 0f;
        chargeStartTime = Now;
        chargeLight.enabled = true;
        chargeLight.intensity = 1.5f;
        GameAudio.SpellCast();
    }

    /// <summary>
    /// Charge is used for the damage before it is zeroed at the end; the move scale of 0.5 is
    /// fixed, not taken from a field.
    /// </summary>
    void ReleaseHeavy()
    {
        IsCharging = false;
        chargeLight.enabled = false;
        heavyDamage = Mathf.Lerp(heavyDamageMin, heavyDamageMax, Charge);
        heavySwing = true;
        IsAttacking = true;
        hitApplied = false;
        nextQueued = false;
        comboIndex = attackDurations.Length - 1;
        attackStartTime = Now;
        controller.ApplyMoveScale(0.5f, heavyDuration);

        if (animator != null)
        {
            animator.SetInteger(AttackIndexHash, comboIndex);
            animator.SetTrigger(AttackHash);
        }
        GameAudio.SwordSwing();
        Charge = 0f;
    }

    // A foe directly below.
    bool TargetBelow()
    {
        // The half height R/2 + 0.9 around a center at 0.9 − R/2 makes the box run from R below
        // the pivot to 1.8 above it; with R = 2.6 that is −2.6 to +1.8.
        var center = transform.position + Vector3.up * (0.9f - pogoAutoRange * 0.5f);
        var box = new Vector3(0.7f, pogoAutoRange * 0.5f + 0.9f, 0.8f);
        var hits = Physics.OverlapBox(center, box, Quaternion.identity, hitMask, QueryTriggerInteraction.Collide);
        foreach (var col in hits)
        {
            var health = col.GetComponentInParent<Health>();
            // Only a foe whose position is lower than the player's counts, so one beside or above
            // inside the box does not trigger a stab.
            if (health != null && health != myHealth && health.transform.position.y < transform.position.y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reuses the first swing animation and starts the fall at once.
    /// </summary>
    void BeginPogo()
    {
        IsPogo = true;
        pogoStartTime = Now;
        hitApplied = false;
        controller.SetVerticalVelocity(pogoFallSpeed);

        if (animator != null)
        {
            animator.SetInteger(AttackIndexHash, 0);
            animator.SetTrigger(AttackHash);
        }
        SetTrail(true);
        GameAudio.SwordSwing();
    }

    void UpdatePogo()
    {
        // Probes every frame until something takes damage; pogoDamage gets neither the multiplier
        // nor the kill bonus. A blocked target gives no bounce.
        if (!hitApplied && ApplyHit(pogoDamage, false, pogoOffset, pogoBox, new Vector2(0f, 2f)))
        {
            hitApplied = true;
            controller.Bounce(pogoBounce);
            EndPogo();
            return;
        }

        if (!controller.IsGrounded) controller.SetVerticalVelocity(pogoFallSpeed);
        // Landing or running out of pogoDuration ends the stab with no hit, leaving the combo
        // state untouched.
        if (controller.IsGrounded || Now - pogoStartTime >= pogoDuration) EndPogo();
    }

    void EndPogo()
    {
        IsPogo = false;
        SetTrail(false);
        lastAttackEndTime = Now;
    }

    void BeginCast()
    {
        IsCasting = true;
        spellReleased = false;
        castStartTime = Now;
        controller.ApplyMoveScale(castMoveScale, castDuration);

        if (animator != null) animator.SetTrigger(SpellHash);
        GameAudio.SpellCast();
    }

    void ReleaseSpell()
    {
        if (spellPrefab == null) return;
        int facing = controller.Facing;
        var spawn = transform.position + new Vector3(spellSpawnOffset.x * facing, spellSpawnOffset.y, spellSpawnOffset.z);
        var bolt = Instantiate(spellPrefab, spawn, Quaternion.identity);
        // Spell damage is scaled by Goods.MagicMultiplier rather than the weapon multiplier.
        bolt.Launch(new Vector3(facing, 0f, 0f), myHealth, spellDamage * Goods.MagicMultiplier);
    }

    void SetTrail(bool on)
    {
        if (bladeTrail != null) bladeTrail.SetEmitting(on);
    }

    /// <summary>
    /// Any one source counts: touch, the gamepad action, J or K, or the left mouse button, checked
    /// in that order.
    /// </summary>
    bool AttackPressedThisFrame()
    {
        if (TouchInput.ConsumeAttackPress()) return true;
        if (attackAction.WasPressedThisFrame()) return true;
        var keyboard = Keyboard.current;
        if (keyboard != null && (keyboard.jKey.wasPressedThisFrame || keyboard.kKey.wasPressedThisFrame)) return true;
        var mouse = Mouse.current;
        return mouse != null && mouse.leftButton.wasPressedThisFrame;
    }

    bool AttackHeld()
    {
        if (TouchInput.AttackHeld) return true;
        if (attackAction.IsPressed()) return true;
        var keyboard = Keyboard.current;
        if (keyboard != null && (keyboard.jKey.isPressed || keyboard.kKey.isPressed)) return true;
        var mouse = Mouse.current;
        return mouse != null && mouse.leftButton.isPressed;
    }

    /// <summary>
    /// Every swing start clears the hit and queue flags, so a press made during one swing is never
    /// carried into the swing after it.
    /// </summary>
    void StartAttack(int index)
    {
        comboIndex = index;
        IsAttacking = true;
        heavySwing = false;
        hitApplied = false;
        nextQueued = false;
        attackStartTime = Now;

        float duration = attackDurations[Mathf.Clamp(index, 0, attackDurations.Length - 1)];
        controller.ApplyMoveScale(attackMoveScale, duration);

        if (animator != null)
        {
            animator.SetInteger(AttackIndexHash, index);
            animator.SetTrigger(AttackHash);
        }
        GameAudio.SwordSwing();
    }

    bool ApplyHit(float damage, bool heavy, Vector3 offset, Vector3 size, Vector2 knockback)
    {
        int facing = controller.Facing;
        // Only the x offset is mirrored by facing; size is halved because OverlapBox takes half
        // extents.
        var pos = transform.position + new Vector3(offset.x * facing, offset.y, offset.z);
        var half = size * 0.5f;

        var hits = Physics.OverlapBox(pos, half, Quaternion.identity, hitMask, QueryTriggerInteraction.Collide);
        // A target built from several colliders shows up more than once in hits; the set keeps it
        // to one blow per call.
        var hitSet = new HashSet<Health>();
        bool connected = false;

        foreach (var col in hits)
        {
            var health = col.GetComponentInParent<Health>();
            if (health == null || health == myHealth) continue;
            if (!hitSet.Add(health)) continue;

            var gate = health.GetComponent<IDamageGate>();
            // A refused blow plays the block sound and pushes the player back against his facing,
            // and does not count as a hit.
            if (gate != null && !gate.AllowDamage(transform.position, heavy))
            {
                GameAudio.Block();
                controller.Knockback(new Vector2(-facing * 3.5f, 1.5f), 0.08f);
                continue;
            }

            // connected becomes true only when TakeDamage reports that damage was applied, and
            // experience and knockback follow only then.
            if (health.TakeDamage(damage, transform.position, DamageKind.Physical))
            {
                connected = true;
                GameAudio.SwordHit();
                Experience.Credit(health, damage, health.transform.position);
                var knockable = health.GetComponent<IKnockbackTarget>();
                if (knockable != null)
                    knockable.Knockback(new Vector2(knockback.x * facing, knockback.y));
            }
        }

        return connected;
    }

    /// <summary>
    /// Draws the sword box mirrored by facing, as ApplyHit uses it, and the pogo box unmirrored,
    /// which agrees with ApplyHit only while pogoOffset.x is zero.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        var controller = GetComponent<PlayerController>();
        int facing = controller != null ? controller.Facing : 1;

        Gizmos.color = new Color(1f, 0.3f, 0.2f, 0.5f);
        Gizmos.DrawWireCube(transform.position + new Vector3(hitboxOffset.x * facing, hitboxOffset.y, hitboxOffset.z), hitboxSize);

        Gizmos.color = new Color(0.3f, 0.6f, 1f, 0.5f);
        Gizmos.DrawWireCube(transform.position + pogoOffset, pogoBox);
    }
}
