using UnityEngine;

/// <summary>
/// The ordinary flyer brain, for a bird, a bat or a squid: it flies a beat in the air, spots
/// the knight, hangs a moment facing him as its tell, then commits to a straight dive at where
/// he was. At the bottom it stalls, then flies back up to its beat.
///
/// Dive and Stall are its striking states: only then does touching it hurt, and a BatSwarm
/// reads them off its leader to let the whole flock bite. Facing and banking live on the model
/// (child 0), so a swarm's followers can copy them. Its depth is locked where it starts.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Health))]
public class FlyingEnemy : MonoBehaviour, IKnockbackTarget
{
    /// <summary>
    /// Patrol flies the beat; Spot hangs facing the knight before it commits; Dive is the
    /// committed swoop and Stall the hang at the bottom of it; Return flies back up to the
    /// beat; Hit is a stun; Dead is final.
    /// </summary>
    public enum State { Patrol, Spot, Dive, Stall, Return, Hit, Dead }

    [Header("Patrol")]
    [Tooltip("Speed along its beat.")]
    public float patrolSpeed = 2.4f;
    [Tooltip("How far either side of where it started it flies its beat.")]
    public float patrolDistance = 4f;
    [Tooltip("Height of the gentle bob as it flies its beat.")]
    public float bobHeight = 0.35f;
    [Tooltip("Bobs per second.")]
    public float bobRate = 0.6f;
    [Tooltip("How quickly the model turns and banks toward where it is going.")]
    public float turnSpeed = 10f;

    [Header("Sensing")]
    [Tooltip("Spots the knight inside this distance, if nothing solid is in between.")]
    public float detectRange = 9f;
    [Tooltip("Gives up on a knight who gets this far away before it commits.")]
    public float loseRange = 13f;
    [Tooltip("Seconds it hangs facing him before the dive: the knight's warning.")]
    public float spotTime = 0.5f;

    [Header("Dive")]
    public float diveSpeed = 11f;
    [Tooltip("How far past the point it aimed at the dive carries on.")]
    public float overshoot = 1f;
    [Tooltip("A dive never lasts longer than this, whatever it missed.")]
    public float maxDiveTime = 1.4f;
    [Tooltip("Seconds it hangs at the bottom of a dive, still dangerous.")]
    public float stallTime = 0.45f;
    [Tooltip("Speed it flies back up to its beat at.")]
    public float returnSpeed = 4f;
    [Tooltip("Seconds after a dive before it may spot him again.")]
    public float diveCooldown = 1.2f;

    [Header("Contact")]
    [Tooltip("Damage of touching it while it dives or stalls; once per dive.")]
    public float damage = 1f;
    [Tooltip("How far beyond its body that touch reaches.")]
    public float contactReach = 0.25f;

    [Header("Reactions")]
    public float hitStunTime = 0.35f;
    [Tooltip("Pull on the body once it is dead and falling.")]
    public float gravity = -25f;
    public float deathDespawnTime = 2f;
    [Tooltip("Removed if it ends up below the level, so a bad spawn cannot fall forever.")]
    public float fallLimitY = -25f;

    public State CurrentState { get; private set; }

    CharacterController controller;
    Health health;
    Animator animator;
    Transform model;
    Transform player;
    Health playerHealth;

    Vector3 home;
    float lockedZ;
    int patrolDir = 1;
    int facing = 1;
    float vx, vy;
    Vector3 diveDir;
    float diveLeft;
    float stateTimer;
    float lastDiveTime = -10f;
    bool bitThisDive;

    static readonly int AttackHash = Animator.StringToHash("Attack");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");

    void Awake()
    {
        PlayerController.ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        health = GetComponent<Health>();
        animator = GetComponentInChildren<Animator>();
        model = transform.childCount > 0 ? transform.GetChild(0) : null;

        // Spells and the knight's crowd checks only look on the Enemy layer.
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        if (enemyLayer >= 0) gameObject.layer = enemyLayer;

        // Subscribed here rather than in Start: a swarm switches its followers off before their
        // Start, and they must still die when hit.
        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    /// <summary>
    /// Runs late for a swarm's follower, only when it is promoted to lead; its beat is then
    /// wherever the flock has taken it.
    /// </summary>
    void Start()
    {
        home = transform.position;
        lockedZ = home.z;
        var p = FindAnyObjectByType<PlayerController>();
        if (p != null)
        {
            player = p.transform;
            playerHealth = p.GetComponent<Health>();
        }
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

        // Capped at a thirtieth of a second, so a hitch cannot carry a dive through a wall.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);
        Vector3 pos = transform.position;

        if (CurrentState == State.Dead)
        {
            // The controller is off: the body simply drops, drifting to a stop sideways.
            vx = Mathf.MoveTowards(vx, 0f, 4f * dt);
            vy += gravity * dt;
            transform.position = pos + new Vector3(vx, vy, 0f) * dt;
            Turn(dt);
            return;
        }

        // Aimed at his chest, 0.9 above his feet, like every other enemy's attack.
        bool alive = player != null && (playerHealth == null || !playerHealth.IsDead);
        Vector3 chest = player != null ? player.position + Vector3.up * 0.9f : pos;
        float distance = player != null ? Vector3.Distance(pos, chest) : 999f;

        float wantX = 0f, wantY = 0f;
        float accel = 14f;

        switch (CurrentState)
        {
            case State.Patrol:
                if (pos.x > home.x + patrolDistance) patrolDir = -1;
                else if (pos.x < home.x - patrolDistance) patrolDir = 1;
                facing = patrolDir;
                float bobY = home.y + Mathf.Sin(Time.time * bobRate * 2f * Mathf.PI) * bobHeight;
                wantX = patrolSpeed * patrolDir;
                wantY = Mathf.Clamp((bobY - pos.y) * 3f, -returnSpeed, returnSpeed);
                if (alive && distance <= detectRange && Time.time - lastDiveTime >= diveCooldown && InSight(chest))
                {
                    CurrentState = State.Spot;
                    stateTimer = 0f;
                }
                break;

            case State.Spot:
                // Hangs still, turned to him: this pause is what lets him read the dive coming.
                stateTimer += dt;
                facing = chest.x >= pos.x ? 1 : -1;
                if (!alive || distance > loseRange) { CurrentState = State.Return; break; }
                if (stateTimer >= spotTime) BeginDive(chest);
                break;

            case State.Dive:
                // Committed: it flies where he was when it left, and does not steer after him.
                stateTimer += dt;
                vx = diveDir.x * diveSpeed;
                vy = diveDir.y * diveSpeed;
                diveLeft -= diveSpeed * dt;
                if (diveLeft <= 0f || stateTimer >= maxDiveTime) BeginStall();
                break;

            case State.Stall:
                stateTimer += dt;
                accel = 30f;
                if (stateTimer >= stallTime)
                {
                    // The cooldown counts from the end of the strike, not its start.
                    lastDiveTime = Time.time;
                    CurrentState = State.Return;
                }
                break;

            case State.Return:
                wantY = Mathf.Clamp((home.y - pos.y) * 3f, -returnSpeed, returnSpeed);
                if (Mathf.Abs(home.y - pos.y) < 0.25f) CurrentState = State.Patrol;
                break;

            case State.Hit:
                // A slow recovery lets a knockback carry it before it bleeds off.
                stateTimer += dt;
                accel = 6f;
                if (stateTimer >= hitStunTime) CurrentState = State.Return;
                break;
        }

        if (CurrentState != State.Dive)
        {
            vx = Mathf.MoveTowards(vx, wantX, accel * dt);
            vy = Mathf.MoveTowards(vy, wantY, accel * dt);
        }

        Vector3 move = new Vector3(vx, vy, 0f) * dt;
        // Straight back to the z it started at, so a scrape along a wall cannot drift it off the
        // play plane.
        move.z = lockedZ - pos.z;
        if (controller.enabled)
        {
            CollisionFlags flags = controller.Move(move);
            // A dive that meets something solid ends there.
            if (CurrentState == State.Dive && flags != CollisionFlags.None) BeginStall();
            else if (CurrentState == State.Patrol && (flags & CollisionFlags.Sides) != 0) patrolDir = -patrolDir;
        }
        else
        {
            transform.position = pos + move;
        }

        if (CurrentState == State.Dive || CurrentState == State.Stall) Bite();
        Turn(dt);
    }

    bool InSight(Vector3 target)
    {
        // Solid level geometry hides him; other enemies and he himself do not.
        return !Physics.Linecast(transform.position, target, PlayerController.EnvironmentMask,
            QueryTriggerInteraction.Ignore);
    }

    void BeginDive(Vector3 target)
    {
        Vector3 to = target - transform.position;
        to.z = 0f;
        float length = to.magnitude;
        // Right on top of him, it simply drops.
        diveDir = length > 0.01f ? to / length : Vector3.down;
        diveLeft = length + overshoot;
        facing = diveDir.x >= 0f ? 1 : -1;
        bitThisDive = false;
        stateTimer = 0f;
        CurrentState = State.Dive;
        if (animator != null) animator.SetTrigger(AttackHash);
    }

    void BeginStall()
    {
        stateTimer = 0f;
        CurrentState = State.Stall;
    }

    /// <summary>Hurts the knight on contact, once per dive.</summary>
    void Bite()
    {
        if (bitThisDive || playerHealth == null || playerHealth.IsDead) return;
        // Measured from its body, whatever shape the controller gives it, so a dive stopped on his
        // shoulder still lands.
        Bounds body = controller.bounds;
        var hits = Physics.OverlapBox(body.center, body.extents + Vector3.one * contactReach, Quaternion.identity,
            ~0, QueryTriggerInteraction.Collide);
        foreach (var c in hits)
        {
            var h = c.GetComponentInParent<Health>();
            if (h == null || h == health) continue;
            // Only the knight takes damage, so flyers never hurt the other enemies.
            if (h.GetComponent<PlayerController>() == null) continue;
            // Only a hit that counted uses up the dive's bite.
            if (h.TakeDamage(damage, transform.position, DamageKind.Physical)) bitThisDive = true;
            return;
        }
    }

    /// <summary>Faces the model along its flight, nose down into a dive.</summary>
    void Turn(float dt)
    {
        if (model == null) return;
        float pitch;
        if (CurrentState == State.Dive)
            pitch = Mathf.Atan2(-diveDir.y, Mathf.Abs(diveDir.x)) * Mathf.Rad2Deg;
        else if (CurrentState == State.Dead)
            pitch = 70f;
        else
            pitch = Mathf.Clamp(-vy * 8f, -25f, 25f);
        Quaternion target = Quaternion.Euler(pitch, 90f * facing, 0f);
        model.rotation = Quaternion.Slerp(model.rotation, target, 1f - Mathf.Exp(-turnSpeed * dt));
    }

    public void Knockback(Vector2 velocity)
    {
        // A corpse is not pushed around.
        if (CurrentState == State.Dead) return;
        vx = velocity.x;
        vy = velocity.y;
    }

    void OnDamaged(float amount, Vector3 source)
    {
        if (CurrentState == State.Dead) return;
        // A hit knocks it out of a dive, which is the reward for meeting one with the sword.
        CurrentState = State.Hit;
        stateTimer = 0f;
        facing = source.x >= transform.position.x ? 1 : -1;
        if (animator != null) animator.SetTrigger(HitHash);
    }

    void OnDied()
    {
        CurrentState = State.Dead;
        vy = Mathf.Min(vy, 0f);
        if (animator != null) animator.SetTrigger(DieHash);
        GameAudio.EnemyDeath(transform.position);
        KillRewards.Report(gameObject, transform.position);
        // The controller and colliders go off so the falling body neither blocks nor takes hits.
        controller.enabled = false;
        foreach (var c in GetComponentsInChildren<Collider>()) c.enabled = false;
        Destroy(gameObject, deathDespawnTime);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.6f, 0.1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, detectRange);
        Gizmos.color = Color.yellow;
        Vector3 centre = Application.isPlaying ? home : transform.position;
        Gizmos.DrawLine(centre - Vector3.right * patrolDistance, centre + Vector3.right * patrolDistance);
    }
}
