using System;
using System.Collections.Generic;
using UnityEngine;

// The castle boss. Three things make it different from a grunt:
//
//   * It reads you. It leads its leaps and shots at where a moving knight is going,
//     and it leaps out of the way of incoming spells.
//   * Pressure is answered with a counter. Land several hits close together and
//     instead of a stagger it punishes with a heavy swing; it does not reset the fight.
//   * It stays in its arena. It never strays further than its arena half-width from
//     where it started.
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Health))]
public class Boss : MonoBehaviour, IKnockbackTarget
{
    public enum State { Idle, Chase, Jab, Swing, Volley, Leap, Hit, Dead }

    [Header("Arena")]
    [Tooltip("Wakes up when the knight comes this close.")]
    public float wakeRange = 16f;
    [Tooltip("How far it will stray either side of where it started.")]
    public float arenaHalfWidth = 15f;

    [Header("Movement")]
    public float walkSpeed = 2.6f;
    public float chaseSpeed = 4.2f;
    public float gravity = -30f;
    public float turnSpeed = 10f;

    [Header("Jab (fast melee)")]
    public float jabRange = 3f;
    public float jabDuration = 0.87f;
    [Range(0f, 1f)] public float jabHitTime = 0.42f;
    public float jabDamage = 1f;
    public Vector3 jabBox = new Vector3(2.6f, 2f, 2f);
    public Vector3 jabOffset = new Vector3(1.7f, 1.3f, 0f);

    [Header("Swing (heavy melee)")]
    public float swingRange = 3.6f;
    public float swingDuration = 0.87f;
    [Range(0f, 1f)] public float swingHitTime = 0.5f;
    public float swingDamage = 2f;
    public Vector3 swingBox = new Vector3(3.6f, 2.4f, 2.2f);
    public Vector3 swingOffset = new Vector3(2.1f, 1.3f, 0f);
    public Vector2 swingKnockback = new Vector2(9f, 6f);

    [Header("Volley (ranged)")]
    public MagicProjectile boltPrefab;
    // From further away than this it will fire rather than close the distance.
    public float volleyMinRange = 5f;
    public float volleyDuration = 1.67f;
    [Range(0f, 1f)] public float volleyReleaseTime = 0.45f;
    public float boltDamage = 1f;
    public Vector3 muzzleOffset = new Vector3(1.2f, 1.9f, 0f);
    [Tooltip("Vertical spread of the extra orbs thrown once enraged.")]
    public float volleySpread = 0.35f;

    [Header("Leap slam")]
    public float leapMinRange = 4.5f;
    public float leapMaxRange = 13f;
    public float leapRise = 8.5f;
    public float leapTravelTime = 0.62f;
    public float slamDamage = 2f;
    public float slamRadius = 4.2f;
    public Vector2 slamKnockback = new Vector2(11f, 8f);
    public MagicExplosion slamEffect;

    [Header("Reading the knight")]
    [Tooltip("How far ahead of a moving knight leaps and shots are aimed, in seconds.")]
    public float leadTime = 0.35f;
    [Tooltip("Sword hits inside this window count as pressure.")]
    public float pressureWindow = 2.5f;
    [Tooltip("This many hits in the window trigger a punishing swing instead of a stagger.")]
    public int pressureHits = 3;
    [Tooltip("How far away an incoming spell is noticed.")]
    public float spellNoticeRange = 7f;
    public float dodgeCooldown = 4f;

    [Header("Pacing")]
    public float attackCooldown = 1.6f;
    public float enragedCooldown = 0.95f;
    [Tooltip("Health fraction at or below which it enrages.")]
    [Range(0f, 1f)] public float enrageAt = 0.5f;

    [Header("Obstacles")]
    [Tooltip("Pressed against something for this long while trying to walk, it vaults "
           + "instead. Its capsule is far taller than its step height, so scenery would "
           + "otherwise trap it.")]
    public float stuckTime = 0.45f;

    [Header("Reactions")]
    [Tooltip("Only every Nth hit staggers it, so the knight cannot stunlock a boss.")]
    public int staggerEveryNthHit = 3;
    public float hitStunTime = 0.35f;
    public float deathDespawnTime = 4f;
    public float fallLimitY = -25f;

    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int JabHash = Animator.StringToHash("Jab");
    static readonly int SwingHash = Animator.StringToHash("Swing");
    static readonly int VolleyHash = Animator.StringToHash("Volley");
    static readonly int LeapHash = Animator.StringToHash("Leap");
    static readonly int AirborneHash = Animator.StringToHash("Airborne");
    static readonly int LandHash = Animator.StringToHash("Land");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");

    public State CurrentState { get; private set; } = State.Idle;
    public bool Enraged { get; private set; }
    public bool IsAwake { get; private set; }

    CharacterController controller;
    Health health;
    Animator animator;
    Transform player;
    Health playerHealth;

    int facing = -1;
    float startX;
    float lockedZ;
    float horizontalVelocity;
    float verticalVelocity;
    float lastAttackTime = -10f;
    float stateTimer;
    bool hitApplied;
    bool boltsReleased;
    int hitsTaken;
    int attacksSinceVolley;

    // Pressure tracking. A few hits close together answer with a counter rather than
    // letting the knight sit and trade: read the player, punish the player.
    readonly List<float> recentHitTimes = new List<float>();
    bool counterQueued;
    float lastDodgeTime = -10f;

    // Which melee attack came last, so jab and swing alternate.
    State lastMelee = State.Swing;
    Vector3 playerVelocity;
    Vector3 lastPlayerPos;

    void Awake()
    {
        PlayerController.ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        health = GetComponent<Health>();
        health.Damaged += OnDamaged;
        health.Died += OnDied;
        animator = GetComponentInChildren<Animator>();
    }

    void Start()
    {
        startX = transform.position.x;
        // A Rigidbody boss relies on constraints for this; a CharacterController boss has
        // to be stopped from drifting off its lane by hand.
        lockedZ = transform.position.z;

        var p = FindAnyObjectByType<PlayerController>();
        if (p != null)
        {
            player = p.transform;
            playerHealth = p.GetComponent<Health>();
        }
    }

    void OnDestroy()
    {
        if (health != null)
        {
            health.Damaged -= OnDamaged;
            health.Died -= OnDied;
        }
    }

    void Update()
    {
        if (transform.position.y < fallLimitY)
        {
            Destroy(gameObject);
            return;
        }

        // Clamps the step to 1/30 s so a long frame cannot throw the boss far or skip an attack's
        // hit moment; at 10 fps each update still advances by only 0.033 s.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);
        float desiredX = 0f;

        bool wasGrounded = controller.isGrounded;

        if (player != null)
        {
            // What it needs to know about you: where you are, and where you are going.
            // Over the frame's real time: the clamped step would overstate it below 30 fps.
            playerVelocity = Time.deltaTime > 0f ? (player.position - lastPlayerPos) / Time.deltaTime : Vector3.zero;
            lastPlayerPos = player.position;
        }

        float dx = player != null ? player.position.x - transform.position.x : 0f;
        float distance = Mathf.Abs(dx);
        bool playerAlive = player != null && (playerHealth == null || !playerHealth.IsDead);

        switch (CurrentState)
        {
            case State.Idle:
                if (playerAlive && distance <= wakeRange)
                {
                    IsAwake = true;
                    CurrentState = State.Chase;
                }
                break;

            case State.Chase:
                if (!playerAlive)
                {
                    CurrentState = State.Idle;
                    break;
                }

                facing = dx >= 0f ? 1 : -1;

                // An incoming spell is read before anything else: while the dodge is off
                // cooldown, it leaps out of the way.
                if (wasGrounded && SpellIncoming()
                    && Time.time - lastDodgeTime >= dodgeCooldown)
                {
                    lastDodgeTime = Time.time;
                    BeginLeap();
                    break;
                }

                // Pressure built up by swinging is answered, not absorbed.
                if (counterQueued && distance <= swingRange)
                {
                    counterQueued = false;
                    // Setting lastMelee to Jab makes BeginMelee pick the swing, so a counter is
                    // always the heavy attack.
                    lastMelee = State.Jab;   // so the alternation starts with a swing
                    BeginMelee();
                }
                else if (Time.time - lastAttackTime >= CurrentCooldown())
                {
                    if (!ChooseAttack(distance))
                        desiredX = ApproachSpeed() * facing;
                }
                else if (distance > jabRange * 0.8f)
                {
                    desiredX = ApproachSpeed() * facing;
                }
                break;

            case State.Jab:
                stateTimer += dt;
                if (!hitApplied && stateTimer >= jabDuration * jabHitTime)
                {
                    hitApplied = true;
                    MeleeHit(jabBox, jabOffset, jabDamage, new Vector2(4f, 3f));
                }
                if (stateTimer >= jabDuration) EndAttack();
                break;

            case State.Swing:
                stateTimer += dt;
                if (!hitApplied && stateTimer >= swingDuration * swingHitTime)
                {
                    hitApplied = true;
                    MeleeHit(swingBox, swingOffset, swingDamage, swingKnockback);
                }
                if (stateTimer >= swingDuration) EndAttack();
                break;

            case State.Volley:
                stateTimer += dt;
                if (!boltsReleased && stateTimer >= volleyDuration * volleyReleaseTime)
                {
                    boltsReleased = true;
                    ThrowOrbs();
                }
                if (stateTimer >= volleyDuration) EndAttack();
                break;

            case State.Leap:
                // Leaping moves the controller itself and returns early, skipping the gravity,
                // arena and stuck handling below for the whole leap.
                Leaping(dt);
                return;

            case State.Hit:
                stateTimer += dt;
                if (stateTimer >= hitStunTime)
                {
                    CurrentState = State.Chase;
                    stateTimer = 0f;
                }
                break;

            case State.Dead:
                break;
        }

        horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, desiredX, 40f * dt);

        // Never let the boss drift out of its own arena, whatever the cause.
        if (Mathf.Abs(transform.position.x + horizontalVelocity * dt - startX) > arenaHalfWidth)
            horizontalVelocity = 0f;

        // Holds a small downward speed while grounded so the controller keeps registering ground
        // contact, without the fall speed building up across frames.
        if (wasGrounded && verticalVelocity < 0f) verticalVelocity = -2f;
        verticalVelocity += gravity * dt;

        Vector3 motion = new Vector3(horizontalVelocity, verticalVelocity, 0f) * dt;
        // Sets the z component to whatever brings it back onto lockedZ, so any sideways push from
        // a collision is undone on the next move.
        motion.z = lockedZ - transform.position.z;
        Vector3 before = transform.position;
        if (controller.enabled) controller.Move(motion);

        // The capsule is taller than its step height, so low scenery can stop it dead
        // while it tries to walk. Pressed against something for long enough, it vaults
        // over with a leap instead.
        if (CurrentState == State.Chase)
        {
            bool wantsToMove = Mathf.Abs(horizontalVelocity) > 0.5f;
            // Counts as progress only above 0.15 units per second of travel; the threshold scales
            // with dt so it means the same at any frame rate.
            bool madeProgress = Mathf.Abs(transform.position.x - before.x) > 0.15f * dt;
            // Builds up only while it is trying to walk and blocked; any frame with progress, or
            // with no wish to move, resets it to zero.
            stuckFor = wantsToMove && !madeProgress ? stuckFor + dt : 0f;

            // Requires a player because BeginLeap reads player.position, and ground contact so it
            // cannot start a leap in mid-air.
            if (stuckFor >= stuckTime && player != null && wasGrounded)
            {
                stuckFor = 0f;
                BeginLeap();
            }
        }
        else
        {
            stuckFor = 0f;
        }

        Face(dt);

        if (animator != null && CurrentState != State.Dead)
            animator.SetFloat(SpeedHash, Mathf.Abs(horizontalVelocity));
    }

    float stuckFor;

    float CurrentCooldown() => Enraged ? enragedCooldown : attackCooldown;
    float ApproachSpeed() => Enraged ? chaseSpeed : walkSpeed;

    // Picks the next move. Melee is the default when in reach; a leap may close the
    // gap from mid range, and volleys answer a target that is out of melee range.
    bool ChooseAttack(float distance)
    {
        // Volley frequency: a volley is forced after three other attacks, or after two when
        // enraged; any leap counts too.
        int attacksBeforeVolley = Enraged ? 2 : 3;

        // After a few other attacks, it fires a volley.
        if (attacksSinceVolley >= attacksBeforeVolley)
        {
            BeginVolley();
            return true;
        }

        // Airborne, the knight leaves the ground. A ground boss that cannot answer a
        // jump is telling you to jump constantly; this one fires up into them.
        if (PlayerAirborne() && distance >= jabRange && distance <= leapMaxRange)
        {
            BeginVolley();
            return true;
        }

        if (distance <= swingRange)
        {
            BeginMelee();
            return true;
        }

        // Sometimes close the gap with a leap.
        if (distance >= leapMinRange && distance <= leapMaxRange)
        {
            float leapChance = Enraged ? 0.55f : 0.35f;
            if (UnityEngine.Random.value < leapChance)
            {
                BeginLeap();
                return true;
            }
        }

        // A boss that stands still in the open invites the player to wait it out.
        if (distance >= volleyMinRange)
        {
            BeginVolley();
            return true;
        }

        return false;
    }

    void BeginMelee()
    {
        // Alternate jab and swing rather than rolling for it, so the choice is readable.
        bool jab = lastMelee != State.Jab;
        lastMelee = jab ? State.Jab : State.Swing;
        CurrentState = lastMelee;
        attacksSinceVolley++;
        stateTimer = 0f;
        hitApplied = false;
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(jab ? JabHash : SwingHash);
    }

    // Raised each time the boss starts a volley.
    public event Action VolleyStarted;

    void BeginVolley()
    {
        VolleyStarted?.Invoke();
        CurrentState = State.Volley;
        attacksSinceVolley = 0;
        stateTimer = 0f;
        boltsReleased = false;
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(VolleyHash);
        GameAudio.SpellCast(transform.position);
    }

    // Where the knight will be when the leap lands, so a player holding still gets the
    // gap closed rather than being safe.
    Vector3 leapStart, leapEnd;
    bool leapLanded;

    void BeginLeap()
    {
        CurrentState = State.Leap;
        attacksSinceVolley++;
        stateTimer = 0f;
        leapLanded = false;
        hitApplied = false;
        leapStart = transform.position;

        // Leads by the travel time plus half the lead time, then clamps to the arena, so a landing
        // point never lies outside it.
        float travel = leapTravelTime + leadTime * 0.5f;
        // Reads player directly, so every caller must make sure a player exists; both call sites
        // check this first.
        float landingX = Mathf.Clamp(player.position.x + playerVelocity.x * travel,
                                     startX - arenaHalfWidth, startX + arenaHalfWidth);
        leapEnd = new Vector3(landingX, transform.position.y, lockedZ);

        horizontalVelocity = 0f;
        verticalVelocity = 0f;

        if (animator != null)
        {
            animator.SetTrigger(LeapHash);
            animator.SetBool(AirborneHash, true);
        }
    }

    void Leaping(float dt)
    {
        stateTimer += dt;
        float t = Mathf.Clamp01(stateTimer / leapTravelTime);

        Vector3 ground = Vector3.Lerp(leapStart, leapEnd, t);
        // A parabola peaking at leapRise when t is 0.5: 8.5 * 4 * 0.5 * 0.5 = 8.5 units above the
        // take-off height.
        float arc = leapRise * 4f * t * (1f - t);
        // The arc is built on leapStart.y, so it returns to the take-off height and any height
        // difference at the target is left to the controller.
        Vector3 next = new Vector3(ground.x, leapStart.y + arc, lockedZ);

        if (controller.enabled) controller.Move(next - transform.position);

        if (player != null) facing = player.position.x >= transform.position.x ? 1 : -1;
        Face(dt);

        if (t >= 1f && !leapLanded)
        {
            leapLanded = true;
            Slam();
            if (animator != null)
            {
                animator.SetBool(AirborneHash, false);
                animator.SetTrigger(LandHash);
            }
        }

        // Stays in Leap for 0.35 s after touching down, the landing recovery, before it can act
        // again.
        if (leapLanded && stateTimer >= leapTravelTime + 0.35f) EndAttack();
    }

    void Slam()
    {
        if (slamEffect != null)
            Instantiate(slamEffect, transform.position + Vector3.up * 0.3f, Quaternion.identity);
        GameAudio.SpellHit(transform.position);

        if (playerHealth == null || playerHealth.IsDead) return;
        if (Vector3.Distance(transform.position, player.position) > slamRadius) return;

        if (playerHealth.TakeDamage(slamDamage, transform.position, DamageKind.Physical))
        {
            var p = player.GetComponent<PlayerController>();
            if (p != null) p.ApplyMoveScale(0.5f, 0.4f);
        }
    }

    void MeleeHit(Vector3 box, Vector3 offset, float damage, Vector2 knockback)
    {
        Vector3 origin = transform.position
                       + new Vector3(offset.x * facing, offset.y, offset.z);
        // Uses a mask of all layers and includes triggers; the hit stops after the first player
        // found, so one swing never damages twice.
        var hits = Physics.OverlapBox(origin, box * 0.5f, Quaternion.identity, ~0,
                                      QueryTriggerInteraction.Collide);
        foreach (var hit in hits)
        {
            var p = hit.GetComponentInParent<PlayerController>();
            if (p == null) continue;
            var h = p.GetComponent<Health>();
            // Skips its own Health in case a PlayerController sits above the boss in the
            // hierarchy.
            if (h == null || h == health) continue;

            if (h.TakeDamage(damage, transform.position, DamageKind.Physical))
                p.ApplyMoveScale(0.6f, 0.3f);
            break;
        }
    }

    void ThrowOrbs()
    {
        if (boltPrefab == null || player == null) return;

        Vector3 origin = transform.position
                       + new Vector3(muzzleOffset.x * facing, muzzleOffset.y, muzzleOffset.z);
        Vector3 target = player.position + Vector3.up * 0.9f;

        // Where the knight will be when the orb arrives, not where it is standing.
        float travel = Vector3.Distance(origin, target) / Mathf.Max(boltPrefab.speed, 0.1f);
        Vector3 lead = playerVelocity * Mathf.Min(travel, leadTime);

        Vector3 toTarget = (target + lead) - origin;
        toTarget.z = 0f;
        // A target almost on the muzzle gives no usable direction, so the shot goes straight ahead
        // instead of normalizing a near-zero vector.
        if (toTarget.sqrMagnitude < 0.01f)
            toTarget = new Vector3(facing, 0f, 0f);
        toTarget.Normalize();

        // Never fire backwards: if the aim points behind it, it is turned to the
        // facing side, keeping its vertical component.
        if (Mathf.Sign(toTarget.x) != facing)
            toTarget = new Vector3(facing, toTarget.y, 0f).normalized;

        int count = Enraged ? 3 : 1;
        for (int i = 0; i < count; i++)
        {
            // A spread of orbs, not a wall: the player still has room to read and move.
            float offsetY = count == 1 ? 0f : (i - (count - 1) * 0.5f) * volleySpread;
            Vector3 dir = (toTarget + Vector3.up * offsetY).normalized;

            var bolt = Instantiate(boltPrefab, origin, Quaternion.identity);
            bolt.hitsPlayer = true;
            bolt.hitsEnemies = false;
            bolt.Launch(dir, health, boltDamage);
        }

        GameAudio.SpellCast(transform.position);
    }

    // The knight counts as airborne when it is off the ground and clearly above the boss.
    bool PlayerAirborne()
    {
        if (player == null) return false;
        var pc = player.GetComponent<PlayerController>();
        return pc != null && !pc.IsGrounded
            && player.position.y > transform.position.y + 0.6f;
    }

    // Something friendly heading this way. The boss ducks rather than walking into it,
    // which is what turns ranged damage from "free DPS" into something with a cost.
    bool SpellIncoming()
    {
        // Only bolts that are close and actually coming this way count.
        foreach (var bolt in FindObjectsByType<MagicProjectile>(FindObjectsSortMode.None))
        {
            if (!bolt.hitsEnemies) continue;
            Vector3 toBoss = transform.position - bolt.transform.position;
            // Bolts more than 2.5 units above or below are ignored, as are those beyond
            // spellNoticeRange horizontally.
            if (Mathf.Abs(toBoss.x) > spellNoticeRange || Mathf.Abs(toBoss.y) > 2.5f) continue;
            // The bolt counts as incoming when its local right axis points the same way along x as
            // the line from it to the boss.
            if (Mathf.Sign(bolt.transform.right.x) == Mathf.Sign(toBoss.x))
                return true;
        }
        return false;
    }

    void EndAttack()
    {
        lastAttackTime = Time.time;
        stateTimer = 0f;
        CurrentState = State.Chase;
    }

    void Face(float dt)
    {
        // Moves along X, so it must still be seen turning to face where it is going.
        Quaternion target = Quaternion.Euler(0f, 90f * facing, 0f);
        transform.rotation = Quaternion.Slerp(transform.rotation, target,
                                              1f - Mathf.Exp(-turnSpeed * dt));
    }

    public void Knockback(Vector2 velocity)
    {
        if (CurrentState == State.Dead || CurrentState == State.Leap) return;
        // Only a quarter of the push is applied, and none at all while leaping or dead.
        horizontalVelocity = velocity.x * 0.25f;
    }

    void OnDamaged(float amount, Vector3 source)
    {
        if (CurrentState == State.Dead) return;

        if (!Enraged && health.Current <= health.maxHealth * enrageAt)
        {
            Enraged = true;
            if (slamEffect != null)
                Instantiate(slamEffect, transform.position + Vector3.up * 1.2f, Quaternion.identity);
            GameAudio.SpellHit(transform.position);
        }

        // Pressure counts hits, not staggers.
        hitsTaken++;
        recentHitTimes.Add(Time.time);
        // Drops timestamps older than the window on every hit, so the list never holds more than
        // the hits made within that window.
        recentHitTimes.RemoveAll(t => Time.time - t > pressureWindow);
        if (recentHitTimes.Count >= pressureHits)
        {
            // Too many hits in the window: queue a punishing counter instead of a stagger.
            recentHitTimes.Clear();
            counterQueued = true;
            // Returning here means a hit that triggers the counter never causes a stagger, even
            // when it lands on the Nth hit.
            return;
        }

        // A value of zero or less turns the every-Nth filter off, so every hit that is not a
        // counter staggers.
        if (staggerEveryNthHit > 0 && hitsTaken % staggerEveryNthHit != 0) return;
        if (CurrentState == State.Leap) return;

        // A brief flinch, and nothing that resets its plan.
        CurrentState = State.Hit;
        stateTimer = 0f;
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(HitHash);
    }

    void OnDied()
    {
        CurrentState = State.Dead;
        horizontalVelocity = 0f;
        if (animator != null)
        {
            animator.SetBool(AirborneHash, false);
            animator.SetTrigger(DieHash);
        }

        GameAudio.EnemyDeath(transform.position);
        KillRewards.Report(gameObject, transform.position);

        // Disables every collider, the CharacterController included, so Update's Move calls stop
        // once the body is dead.
        foreach (var col in GetComponents<Collider>()) col.enabled = false;
        Destroy(gameObject, deathDespawnTime);
    }

    void OnDrawGizmosSelected()
    {
        float center = Application.isPlaying ? startX : transform.position.x;
        Gizmos.color = new Color(1f, 0.4f, 0.1f, 0.5f);
        Gizmos.DrawLine(new Vector3(center - arenaHalfWidth, transform.position.y, 0f),
                        new Vector3(center + arenaHalfWidth, transform.position.y, 0f));

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position
                + new Vector3(swingOffset.x * facing, swingOffset.y, swingOffset.z),
            swingBox);
        Gizmos.color = new Color(1f, 0.6f, 0f, 0.4f);
        Gizmos.DrawWireSphere(transform.position, slamRadius);
    }
}
