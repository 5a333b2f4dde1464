/*
 * Drives a side-scrolling melee enemy through patrol, chase, attack, hit-stun and death states. It
 * moves the enemy along X with a CharacterController and holds Z at its spawn depth. Each Update
 * reads the player's offset and line of sight, then lets the current state pick a target speed or
 * switch state. It then eases the velocity, moves, turns toward the facing and feeds the animator.
 * Health events push it into Hit or Dead outside that loop, Knockback overwrites its velocity, and
 * AllowDamage decides whether a blow gets past an optional front shield.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Health))]
public class Enemy : MonoBehaviour, IKnockbackTarget, IDamageGate
{
    public enum State { Patrol, Chase, Attack, Hit, Dead }

    [Header("Movement")]
    public float patrolSpeed = 1.8f;
    public float chaseSpeed = 3.6f;
    public float patrolDistance = 4f;
    public float gravity = -30f;
    public float turnSpeed = 12f;

    [Header("Sensing")]
    public float detectRange = 8f;
    /// <summary>
    /// Kept above detectRange so a chase that starts within 8 units only ends beyond 12, and the
    /// enemy does not flicker between states at the edge.
    /// </summary>
    public float loseRange = 12f;
    public float verticalTolerance = 2.5f;

    [Header("Attack")]
    public float attackRange = 1.5f;
    public float attackDuration = 0.8f;
    /// <summary>
    /// Fraction of attackDuration at which the hitbox is tested; with 0.8 and 0.45 the blow lands
    /// 0.36 s into the swing.
    /// </summary>
    [Range(0f, 1f)] public float attackHitTime = 0.45f;
    public float attackCooldown = 1.2f;
    public float damage = 1f;
    /// <summary>
    /// The X offset is mirrored by facing, so the box sits in front whichever way the enemy looks.
    /// </summary>
    public Vector3 hitboxOffset = new Vector3(0.9f, 0.9f, 0f);
    public Vector3 hitboxSize = new Vector3(1.5f, 1.6f, 1.6f);

    [Header("Shield")]
    [Tooltip("Blocks ordinary swings that come from the front. Heavy blows and spells smash it.")]
    public bool hasShield;
    [Tooltip("Ordinary front hits it can absorb before it splinters. Heavy blows ignore this.")]
    public int shieldHits = 3;
    [Tooltip("The guard drops while it is swinging its own axe, so a well timed hit gets through.")]
    public bool guardDropsWhileAttacking = true;
    public GameObject shieldVisual;

    [Header("Reactions")]
    public float hitStunTime = 0.35f;
    public float deathDespawnTime = 2.5f;
    [Tooltip("Removed if it ends up below the level, so a bad spawn cannot fall forever.")]
    public float fallLimitY = -25f;

    public State CurrentState { get; private set; }

    CharacterController controller;
    Health health;
    Animator animator;
    Transform player;
    Health playerHealth;

    /// <summary>
    /// Centre of the patrol band, captured in Start.
    /// </summary>
    float startX;
    int patrolDir = 1;
    float horizontalVelocity;
    float verticalVelocity;
    float stateTimer;
    /// <summary>
    /// Starts far in the past so the very first attack is not held back by the cooldown.
    /// </summary>
    float lastAttackTime = -10f;
    float blockedTime;
    bool attackHitApplied;
    /// <summary>
    /// +1 is right and -1 is left; the yaw is 90 times this.
    /// </summary>
    int facing = 1;
    float lockedZ;
    /// <summary>
    /// While Time.time is below this, Patrol will not start a chase. It is set after getting stuck.
    /// </summary>
    float ignorePlayerUntil = -10f;

    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int AttackHash = Animator.StringToHash("Attack");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");

    private void Awake()
    {
        PlayerController.ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        health = GetComponent<Health>();
        animator = GetComponentInChildren<Animator>();
        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    private void Start()
    {
        startX = transform.position.x;
        lockedZ = transform.position.z;
        // Looked up once; with no player, dx stays 0 and dy 999, so the enemy never sees anyone
        // and only patrols.
        var p = FindAnyObjectByType<PlayerController>();
        if (p != null)
        {
            player = p.transform;
            playerHealth = p.GetComponent<Health>();
        }
        transform.rotation = Quaternion.Euler(0f, 90f * facing, 0f);
    }

    private void OnDestroy()
    {
        if (health != null)
        {
            // Unhooked so the Health events stop calling into a destroyed enemy.
            health.Damaged -= OnDamaged;
            health.Died -= OnDied;
        }
    }

    private void Update()
    {
        // Fell out of the level - remove it.
        if (transform.position.y < fallLimitY)
        {
            Destroy(gameObject);
            return;
        }
        // Caps the step at 1/30 s, so a 0.2 s hitch integrates as 0.033 s and cannot throw the
        // enemy through geometry.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);

        // Resetting to -2 while grounded keeps a small downward push so isGrounded stays true
        // without gravity piling up.
        if (controller.isGrounded && verticalVelocity < 0f)
            verticalVelocity = -2f;
        verticalVelocity += gravity * dt;

        float targetSpeed = 0f;

        float dx = player != null ? player.position.x - transform.position.x : 0f;
        float absDx = Mathf.Abs(dx);
        float dy = player != null ? Mathf.Abs(player.position.y - transform.position.y) : 999f;
        // A player with no Health component always counts as a valid target.
        bool targetValid = playerHealth == null || !playerHealth.IsDead;
        bool canSeePlayer = player != null && targetValid && dy <= verticalTolerance;

        // Solid blocks hide the player.
        if (canSeePlayer && absDx > attackRange)
        {
            Vector3 eye = transform.position + Vector3.up * 0.9f;
            Vector3 target = player.position + Vector3.up * 0.9f;
            // Checked at chest height (0.9 up), and only beyond attack range so a blocker between
            // adjacent bodies never cancels a swing.
            if (Physics.Linecast(eye, target, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore))
                canSeePlayer = false;
        }

        switch (CurrentState)
        {
            case State.Patrol:
                targetSpeed = patrolSpeed * patrolDir;
                if (transform.position.x > startX + patrolDistance) patrolDir = -1;
                else if (transform.position.x < startX - patrolDistance) patrolDir = 1;
                // Ledges and walls reverse the walk before the band edge would.
                if (!GroundAhead(patrolDir) || WallAhead(patrolDir)) patrolDir = -patrolDir;
                facing = patrolDir;
                if (canSeePlayer && absDx <= detectRange && Time.time >= ignorePlayerUntil)
                {
                    CurrentState = State.Chase;
                    blockedTime = 0f;
                }
                break;

            case State.Chase:
                if (!canSeePlayer || absDx > loseRange)
                {
                    CurrentState = State.Patrol;
                    break;
                }
                // A player exactly level in X counts as being to the right.
                int dir = dx >= 0f ? 1 : -1;
                facing = dir;
                // This height check is stricter than verticalTolerance, so a player seen on a
                // slightly different level is walked toward rather than swung at.
                if (absDx <= attackRange && dy <= 1.2f)
                {
                    blockedTime = 0f;
                    // lastAttackTime is set when a swing ends, so with cooldown 1.2 a swing ending
                    // at t=5 allows the next at t=6.2.
                    if (Time.time - lastAttackTime >= attackCooldown)
                        BeginAttack();
                }
                else if (GroundAhead(dir) && !WallAhead(dir))
                {
                    blockedTime = 0f;
                    targetSpeed = chaseSpeed * dir;
                }
                else
                {
                    // Cornered or a wall in the way: stop dead and accumulate a stuck timer, do not jitter.
                    blockedTime += dt;
                    // After 0.7 s stuck it gives up, patrols, and ignores the player for 2.5 s.
                    if (blockedTime > 0.7f)
                    {
                        blockedTime = 0f;
                        ignorePlayerUntil = Time.time + 2.5f;
                        CurrentState = State.Patrol;
                    }
                }
                break;

            case State.Attack:
                stateTimer += dt;
                // attackHitApplied makes the hitbox fire once per swing, however many frames pass
                // the threshold.
                if (!attackHitApplied && stateTimer >= attackDuration * attackHitTime)
                {
                    attackHitApplied = true;
                    ApplyAttackHit();
                }
                if (stateTimer >= attackDuration)
                {
                    lastAttackTime = Time.time;
                    CurrentState = State.Chase;
                }
                break;

            case State.Hit:
                stateTimer += dt;
                // Stun returns to Chase; if the player is out of sight, Chase drops to Patrol on
                // the next frame.
                if (stateTimer >= hitStunTime) CurrentState = State.Chase;
                break;

            case State.Dead:
                targetSpeed = 0f;
                break;
        }

        // Slower easing in Hit lets knockback carry: a speed of 6 takes 0.75 s to stop at 8/s
        // against 0.24 s at 25/s.
        float accel = CurrentState == State.Hit ? 8f : 25f;
        horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, targetSpeed, accel * dt);

        // The controller is disabled on death, so the corpse stops moving but keeps turning and
        // animating.
        if (controller.enabled)
        {
            Vector3 move = new Vector3(horizontalVelocity, verticalVelocity, 0f) * dt;
            // Replaces any Z drift with the distance back to lockedZ, so every move snaps the
            // enemy onto its plane.
            move.z = lockedZ - transform.position.z;
            controller.Move(move);
        }

        Quaternion targetRot = Quaternion.Euler(0f, 90f * facing, 0f);
        // 1 - exp(-k·dt) gives the same turn rate at any frame rate; at 12 and 1/60 s it covers
        // about 18% of the remaining angle each frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, 1f - Mathf.Exp(-turnSpeed * dt));

        if (animator != null)
            animator.SetFloat(SpeedHash, Mathf.Abs(horizontalVelocity) / chaseSpeed, 0.08f, dt);
    }

    private void BeginAttack()
    {
        CurrentState = State.Attack;
        stateTimer = 0f;
        attackHitApplied = false;
        // Zeroed so the enemy plants its feet for the swing.
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(AttackHash);
    }

    private void ApplyAttackHit()
    {
        Vector3 center = transform.position + new Vector3(hitboxOffset.x * facing, hitboxOffset.y, hitboxOffset.z);
        // Tests every layer and includes triggers. Only Health components that belong to a
        // PlayerController take damage.
        var hits = Physics.OverlapBox(center, hitboxSize * 0.5f, Quaternion.identity, ~0, QueryTriggerInteraction.Collide);
        foreach (var c in hits)
        {
            var h = c.GetComponentInParent<Health>();
            if (h == null || h == health) continue;
            if (h.GetComponent<PlayerController>() != null)
                h.TakeDamage(damage, transform.position, DamageKind.Physical);
        }
    }

    public void Knockback(Vector2 velocity)
    {
        if (CurrentState == State.Dead) return;
        horizontalVelocity = velocity.x;
        verticalVelocity = velocity.y;
    }

    public bool AllowDamage(Vector3 source, bool heavy)
    {
        // Checks run from cheapest exemption to shield cost: no shield or dead, own swing, blow
        // from behind, heavy, then a counted front hit.
        if (!hasShield || CurrentState == State.Dead) return true;
        // A guard swinging its own axe is not hiding behind it, so a hit gets through.
        if (guardDropsWhileAttacking && CurrentState == State.Attack) return true;
        // Only the front is guarded. A swing from behind walks straight through.
        if ((source.x - transform.position.x) * facing < 0f) return true;

        // Heavy blows cut straight through, however few hits are left.
        if (heavy) { BreakShield(); return true; }

        shieldHits--;
        if (shieldHits <= 0) { BreakShield(); return true; }

        // A small shove backward, opposite the facing, when the shield takes the hit.
        horizontalVelocity = -facing * 1.5f;
        GameAudio.Block();
        if (shieldVisual != null) StartCoroutine(ShieldFlinch());
        return false;
    }

    // Knock the shield back briefly so a blow on it reads.
    IEnumerator ShieldFlinch()
    {
        Transform t = shieldVisual.transform;
        Vector3 home = t.localPosition;
        const float dur = 0.12f;
        // Eases the shield from 0.06 back to its home position along local Z over 0.12 s of frame
        // time.
        for (float k = 0f; k < dur; k += Time.deltaTime)
        {
            // The shield may have been broken off or destroyed mid-flinch.
            if (shieldVisual == null) yield break;
            t.localPosition = home + new Vector3(0f, 0f, -0.06f * (1f - k / dur));
            yield return null;
        }
        if (shieldVisual != null) t.localPosition = home;
    }

    void BreakShield()
    {
        hasShield = false;
        if (shieldVisual != null)
        {
            // Hand it off as a little tumbling prop rather than deleting it on the spot.
            shieldVisual.transform.SetParent(null, true);
            Rigidbody rb = shieldVisual.AddComponent<Rigidbody>();
            rb.AddTorque(Random.insideUnitSphere * 8f, ForceMode.Impulse);
            rb.AddForce(new Vector3(-facing * 3f, 4f, -1f), ForceMode.Impulse);
            Destroy(shieldVisual, 2.5f);
            // Cleared so later flinches and breaks skip the visual.
            shieldVisual = null;
        }
        GameAudio.Shatter();
    }

    private void OnDamaged(float amount, Vector3 source)
    {
        // A dead enemy does not flinch.
        if (CurrentState == State.Dead) return;
        CurrentState = State.Hit;
        stateTimer = 0f;
        // Turns toward the attacker, so a hit from behind also spins the enemy to face it.
        facing = source.x >= transform.position.x ? 1 : -1;
        if (animator != null) animator.SetTrigger(HitHash);
    }

    private void OnDied()
    {
        CurrentState = State.Dead;
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(DieHash);
        GameAudio.EnemyDeath(transform.position);
        KillRewards.Report(gameObject, transform.position);
        // The controller and colliders are switched off so the corpse neither blocks nor gets hit
        // during the despawn delay.
        controller.enabled = false;
        foreach (var c in GetComponentsInChildren<Collider>()) c.enabled = false;
        Destroy(gameObject, deathDespawnTime);
    }

    private bool GroundAhead(int dir)
    {
        float rayHeight = controller.stepOffset + 0.5f;
        // Starts stepOffset+0.5 up and radius+0.4 ahead, then casts 1.5+stepOffset down, so it
        // finds floor down to 1 unit below the pivot.
        Vector3 origin = transform.position + new Vector3(dir * (controller.radius + 0.4f), rayHeight, 0f);
        return Physics.Raycast(origin, Vector3.down, 1.5f + controller.stepOffset, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    private bool WallAhead(int dir)
    {
        float probeLen = controller.radius + 0.3f;
        Vector3 dirV = Vector3.right * dir;
        // One probe sits just above step height so a step the controller can climb is not a wall.
        // The second probe sits at the controller's centre.
        Vector3 low = transform.position + Vector3.up * (controller.stepOffset + 0.06f);
        if (Physics.Raycast(low, dirV, probeLen, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore)) return true;
        return Physics.Raycast(transform.position + controller.center, dirV, probeLen, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.6f, 0.1f, 0.6f);
        Vector3 center = transform.position + new Vector3(hitboxOffset.x * facing, hitboxOffset.y, hitboxOffset.z);
        Gizmos.DrawWireCube(center, hitboxSize);
        Gizmos.color = Color.yellow;
        // When not playing, startX is unset, so the gizmo centres the band on the current
        // position.
        float start = Application.isPlaying ? startX : transform.position.x;
        Gizmos.DrawLine(new Vector3(start - patrolDistance, transform.position.y, 0f), new Vector3(start + patrolDistance, transform.position.y, 0f));
    }
}
