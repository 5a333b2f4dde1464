/*
 * Drives a ranged enemy with a state machine stepped once per frame in Update. Idle waits for the
 * knight to come within fire range and vertical tolerance. Aim faces him, backs off if he is too
 * close, and starts a cast once the cooldown has passed. Cast releases a single bolt partway
 * through, then returns to Aim. Health events push it into Hit or Dead from outside Update, and
 * Knockback writes the velocities directly. Movement eases horizontal speed toward a target, adds
 * gravity and pins depth to the starting z; bolts are aimed at the knight's chest but never behind
 * the way it faces.
 */
using UnityEngine;

/// <summary>
/// A caster enemy: keeps the knight at bow's length, backs off if he closes in,
/// and throws an aimed bolt at him. The bolt is the same Projectile the knight
/// throws, pointed the other way (hitsPlayer).
/// Moves only on the level's flat plane; its depth is locked where it starts.
/// </summary>
[RequireComponent(typeof(CharacterController), typeof(Health))]
public class RangedEnemy : MonoBehaviour, IKnockbackTarget
{
    public enum State { Idle, Aim, Cast, Hit, Dead }

    [Header("Movement")]
    public float strafeSpeed = 2.2f;
    public float gravity = -30f;
    public float turnSpeed = 12f;

    [Tooltip("How far it will drift from where it started.")]
    public float roamDistance = 3f;

    [Header("Engagement")]
    [Tooltip("Starts casting once the knight is inside this range.")]
    public float fireRange = 13f;
    [Tooltip("Backs away if the knight closes inside this range.")]
    public float retreatRange = 5f;
    /// <summary>
    /// Aim falls back to Idle beyond this, while Idle only wakes inside fireRange. With 13 and 17,
    /// a knight 15 units away keeps an engaged caster aiming but does not wake an idle one.
    /// </summary>
    public float loseRange = 17f;

    [Tooltip("How far above or below it will still engage. Its bolts are aimed, so a "
        + "knight up on a platform is answered rather than ignored.")]
    public float verticalTolerance = 6.5f;

    public float castDuration = 0.9f;

    /// <summary>
    /// Fraction of castDuration at which the bolt leaves: with 0.9 and 0.55 it fires about 0.495 s
    /// into the cast.
    /// </summary>
    [Range(0f, 1f)] public float releaseTime = 0.55f;
    public float cooldown = 2.2f;
    public float boltDamage = 1f;

    /// <summary>
    /// Only x is mirrored by facing, so the muzzle sits on the side the caster faces.
    /// </summary>
    public Vector3 muzzleOffset = new Vector3(0.7f, 1.15f, 0f);

    [Header("Casting")]
    public MagicProjectile boltPrefab;

    [Header("Reactions")]
    public float hitStunTime = 0.35f;
    public float deathDespawnTime = 2.5f;

    [Tooltip("Removed if it ends up below the level, so a bad spawn cannot fall forever.")]
    public float fallLimitY = -25f;

    CharacterController controller;
    Health health;
    Animator animator;

    Transform player;
    Health playerHealth;

    /// <summary>
    /// Anchor for roamDistance, taken once in Start.
    /// </summary>
    float startX;
    int facing = 1;
    float horizontalVelocity;
    float verticalVelocity;

    /// <summary>
    /// Starting at -10 means Time.time + 10 already exceeds the 2.2 s cooldown, so the first cast
    /// can begin as soon as Aim is reached.
    /// </summary>
    float lastCastTime = -10f;
    float stateTimer;
    bool boltReleased;
    float lockedZ;

    /// <summary>
    /// Never assigned before the first Update, so it starts at Idle, the enum's first value.
    /// </summary>
    public State CurrentState { get; private set; }

    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int AttackHash = Animator.StringToHash("Attack");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");

    void Awake()
    {
        PlayerController.ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        health = GetComponent<Health>();
        animator = GetComponentInChildren<Animator>();

        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    void Start()
    {
        startX = transform.position.x;
        lockedZ = transform.position.z;

        // With no player found, Update uses distances of 999, so playerInRange stays false and the
        // caster stays Idle.
        var playerController = FindAnyObjectByType<PlayerController>();
        if (playerController != null)
        {
            player = playerController.transform;
            playerHealth = playerController.GetComponent<Health>();
        }

        transform.rotation = Quaternion.Euler(0f, 90f * facing, 0f);
    }

    void OnDestroy()
    {
        if (health == null) return;
        health.Damaged -= OnDamaged;
        health.Died -= OnDied;
    }

    void Update()
    {
        if (transform.position.y < fallLimitY)
        {
            Destroy(gameObject);
            return;
        }

        // Capped so a long frame advances timers and motion by at most 1/30 s.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);

        // A small downward speed on the ground keeps the controller pressed to the floor instead
        // of letting gravity build up.
        if (controller.isGrounded && verticalVelocity < 0f) verticalVelocity = -2f;
        verticalVelocity += gravity * dt;

        float wantedVelocity = 0f;

        float dx = player != null ? player.position.x - transform.position.x : 999f;
        float dy = player != null ? Mathf.Abs(player.position.y - transform.position.y) : 999f;
        float distance = Mathf.Abs(dx);

        // A player without Health counts as alive.
        bool playerAlive = playerHealth == null || !playerHealth.IsDead;
        bool playerInRange = player != null && playerAlive && dy <= verticalTolerance
                             && distance <= loseRange;

        switch (CurrentState)
        {
            case State.Idle:
                if (playerInRange && distance <= fireRange)
                {
                    CurrentState = State.Aim;
                }
                break;

            case State.Aim:
                if (!playerInRange)
                {
                    CurrentState = State.Idle;
                    break;
                }

                // Facing only changes here and in OnDamaged, so during Cast it keeps the side it
                // had when the cast began.
                facing = dx >= 0f ? 1 : -1;

                if (distance < retreatRange)
                {
                    int away = -facing;
                    bool footingAway = GroundAhead(away) && !WallAhead(away);
                    // Tests one unit beyond the current x: with startX 0 and x at -2.5, backing
                    // left gives |-3.5| > 3, so it holds its ground.
                    bool stayInRoom = Mathf.Abs(transform.position.x + away - startX) <= roamDistance;

                    if (footingAway && stayInRoom) wantedVelocity = strafeSpeed * away;
                }

                // BeginCast zeroes horizontalVelocity, so a retreat set this frame is cut short
                // when a cast starts.
                if (Time.time - lastCastTime >= cooldown)
                {
                    BeginCast();
                }
                break;

            case State.Cast:
                stateTimer += dt;

                // boltReleased limits each cast to one bolt even though this branch runs every
                // frame.
                if (!boltReleased && stateTimer >= castDuration * releaseTime)
                {
                    boltReleased = true;
                    FireBolt();
                }

                if (stateTimer >= castDuration)
                {
                    // The cooldown counts from the end of the cast, so with 0.9 and 2.2 casts
                    // start roughly 3.1 s apart.
                    lastCastTime = Time.time;
                    CurrentState = State.Aim;
                }
                break;

            case State.Hit:
                stateTimer += dt;
                if (stateTimer >= hitStunTime)
                {
                    // Returns to Aim, not Idle; Aim drops to Idle on the next frame if the knight
                    // is out of range. A Hit before the release point leaves that cast without a
                    // bolt.
                    CurrentState = State.Aim;
                }
                break;

            case State.Dead:
                wantedVelocity = 0f;
                break;
        }

        // Lower deceleration while stunned lets knockback carry: a push of 6 takes 0.75 s to die
        // out at 8 against about 0.27 s at 22.
        float acceleration = CurrentState == State.Hit ? 8f : 22f;
        horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, wantedVelocity, acceleration * dt);

        // Disabled by OnDied, so a dead caster stops moving.
        if (controller.enabled)
        {
            var motion = new Vector3(horizontalVelocity, verticalVelocity, 0f) * dt;
            // Lock the lane: CharacterController slides along surfaces in all three
            // axes, so the depth is pulled back to the starting plane on every move.
            motion.z = lockedZ - transform.position.z;
            controller.Move(motion);
        }

        // 1 - exp(-turnSpeed*dt) makes the turn independent of frame rate: at 60 fps and 12 it
        // covers about 18% of the remaining angle per frame.
        transform.rotation = Quaternion.Slerp(transform.rotation,
            Quaternion.Euler(0f, 90f * facing, 0f),
            1f - Mathf.Exp(-turnSpeed * dt));

        if (animator != null)
        {
            // Speed is normalised to strafeSpeed and damped over 0.08 s; the Max guards against
            // division by zero.
            animator.SetFloat(SpeedHash, Mathf.Abs(horizontalVelocity) / Mathf.Max(strafeSpeed, 0.01f), 0.08f, dt);
        }
    }

    void BeginCast()
    {
        CurrentState = State.Cast;
        stateTimer = 0f;
        boltReleased = false;
        horizontalVelocity = 0f;

        if (animator != null) animator.SetTrigger(AttackHash);
        GameAudio.SpellCast(transform.position);
    }

    void FireBolt()
    {
        // Without a prefab or a player, the cast animation still plays but nothing is fired.
        if (boltPrefab == null || player == null) return;

        Vector3 origin = transform.position + new Vector3(muzzleOffset.x * facing, muzzleOffset.y, muzzleOffset.z);

        var bolt = Instantiate(boltPrefab, origin, Quaternion.identity);
        bolt.hitsPlayer = true;
        bolt.hitsEnemies = false;

        // Aimed at the knight's chest, on the level's plane.
        var direction = new Vector3(facing, 0f, 0f);
        if (player != null)
        {
            var target = player.position + Vector3.up * 0.9f;
            var toTarget = target - origin;
            toTarget.z = 0f;

            // If the chest is within 0.1 units of the muzzle, the straight-ahead default is kept.
            if (toTarget.sqrMagnitude > 0.01f)
            {
                // If the target lies behind, the bolt goes forward with its vertical part clamped
                // to ±0.8. Facing 1 with toTarget (-0.6, 0.8) gives (1, 0.8) normalised, about
                // (0.78, 0.62). Mathf.Sign(0) is 1, so a target straight above or below counts as
                // being on the right.
                toTarget.Normalize();
                // A bolt cannot be cast backwards.
                direction = Mathf.Sign(toTarget.x) == facing
                    ? toTarget
                    : new Vector3(facing, Mathf.Clamp(toTarget.y, -0.8f, 0.8f), 0f).normalized;
            }
        }

        bolt.Launch(direction, health, boltDamage);
    }

    /// <summary>Player clips push the caster rather than leaving it pinned.</summary>
    public void Knockback(Vector2 velocity)
    {
        if (CurrentState == State.Dead) return;
        // Overwrites both velocities without changing state; the horizontal part then eases back
        // toward wantedVelocity in Update.
        horizontalVelocity = velocity.x;
        verticalVelocity = velocity.y;
    }

    void OnDamaged(float amount, Vector3 source)
    {
        if (CurrentState == State.Dead) return;

        // An interrupted cast is the reward for closing in.
        CurrentState = State.Hit;
        stateTimer = 0f;

        // Turns toward whatever hit it, so the next Aim starts facing the attacker.
        facing = source.x >= transform.position.x ? 1 : -1;

        if (animator != null) animator.SetTrigger(HitHash);
    }

    void OnDied()
    {
        CurrentState = State.Dead;
        horizontalVelocity = 0f;

        if (animator != null) animator.SetTrigger(DieHash);
        GameAudio.EnemyDeath(transform.position);
        KillRewards.Report(gameObject, transform.position);

        // The controller and every child collider are switched off so the body stops blocking; the
        // object is destroyed after deathDespawnTime.
        controller.enabled = false;
        foreach (var child in GetComponentsInChildren<Collider>()) child.enabled = false;

        Destroy(gameObject, deathDespawnTime);
    }

    bool GroundAhead(int dir)
    {
        // Probes from radius + 0.4 ahead and 0.5 up, 1.5 down, so ground up to one unit below the
        // feet counts as footing.
        var origin = transform.position + new Vector3(dir * (controller.radius + 0.4f), 0.5f, 0f);
        return Physics.Raycast(origin, Vector3.down, 1.5f, PlayerController.EnvironmentMask,
            QueryTriggerInteraction.Ignore);
    }

    bool WallAhead(int dir)
    {
        // Casts from the controller's centre for radius + 0.3, just past its edge.
        var origin = transform.position + controller.center;
        return Physics.Raycast(origin, Vector3.right * dir, controller.radius + 0.3f,
            PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.6f, 0.3f, 1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position + new Vector3(muzzleOffset.x * facing, muzzleOffset.y, muzzleOffset.z), 0.25f);

        Gizmos.color = Color.yellow;
        // In play mode the fire range is drawn around the spawn x rather than the current
        // position.
        float anchorX = Application.isPlaying ? startX : transform.position.x;
        Gizmos.DrawLine(new Vector3(anchorX - fireRange, transform.position.y, 0f),
            new Vector3(anchorX + fireRange, transform.position.y, 0f));
    }
}
