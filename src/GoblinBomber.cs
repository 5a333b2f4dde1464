using UnityEngine;

/// <summary>
/// A goblin that stands its ground and lobs bombs at the knight. Each throw is aimed so the
/// bomb's arc comes down on him; the fuse does the rest. A bomb he bats back with the sword
/// flies for the nearest enemy ahead of it, which is usually the goblin that threw it, so
/// the goblin sits on the Enemy layer with a Health like any other enemy.
/// Moves only on the level's flat plane; its depth is locked where it starts.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Health))]
public class GoblinBomber : MonoBehaviour, IKnockbackTarget
{
    [Header("Throwing")]
    [Tooltip("A prefab carrying a Bomb (with its Rigidbody, SphereCollider and Health). Left empty, a plain black bomb is made in code.")]
    public GameObject bombPrefab;
    [Tooltip("Throws once the knight is this close across.")]
    public float throwRange = 10f;
    [Tooltip("How far above or below it will still throw at him.")]
    public float verticalTolerance = 5f;
    [Tooltip("Seconds between throws, counted from the last one.")]
    public float cooldown = 2.4f;
    [Tooltip("Seconds it holds the bomb up before letting go: the knight's warning.")]
    public float windUp = 0.5f;
    [Tooltip("Seconds a bomb spends in the air on its way to him. Keep it well under the bomb's fuse.")]
    public float flightTime = 0.9f;
    /// <summary>X is mirrored by facing, so author it for a goblin facing +X.</summary>
    [Tooltip("Where the bomb leaves its hand, for a goblin facing +X.")]
    public Vector3 handOffset = new Vector3(0.4f, 1.5f, 0f);

    [Header("Movement")]
    public float gravity = -30f;
    public float turnSpeed = 12f;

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

    int facing = -1;
    float lockedZ;
    float horizontalVelocity;
    float verticalVelocity;
    float lastThrowTime = -10f;
    float windTimer = -1f;      // below zero when no throw is being wound up
    float stunnedUntil = -10f;
    bool dead;

    static readonly int AttackHash = Animator.StringToHash("Attack");
    static readonly int HitHash = Animator.StringToHash("Hit");
    static readonly int DieHash = Animator.StringToHash("Die");

    void Awake()
    {
        PlayerController.ConfigureCharacterCollisions();
        controller = GetComponent<CharacterController>();
        health = GetComponent<Health>();
        animator = GetComponentInChildren<Animator>();

        // On the Enemy layer, so a batted bomb finds it and its own bombs pass through it.
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        if (enemyLayer >= 0) gameObject.layer = enemyLayer;

        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    void Start()
    {
        lockedZ = transform.position.z;
        var p = FindAnyObjectByType<PlayerController>();
        if (p != null)
        {
            player = p.transform;
            playerHealth = p.GetComponent<Health>();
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

        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);

        // A small constant push down keeps isGrounded from flickering.
        if (controller.isGrounded && verticalVelocity < 0f) verticalVelocity = -2f;
        verticalVelocity += gravity * dt;

        if (!dead)
        {
            float dx = player != null ? player.position.x - transform.position.x : 999f;
            float dy = player != null ? Mathf.Abs(player.position.y - transform.position.y) : 999f;
            bool playerAlive = playerHealth == null || !playerHealth.IsDead;
            bool inRange = player != null && playerAlive && Mathf.Abs(dx) <= throwRange && dy <= verticalTolerance;

            if (Time.time < stunnedUntil)
            {
                // A stun drops the bomb it was winding up; the cooldown is not spent.
                windTimer = -1f;
            }
            else if (windTimer >= 0f)
            {
                windTimer += dt;
                if (windTimer >= windUp)
                {
                    windTimer = -1f;
                    lastThrowTime = Time.time;
                    if (inRange) Throw();
                }
            }
            else if (inRange)
            {
                facing = dx >= 0f ? 1 : -1;
                if (Time.time - lastThrowTime >= cooldown)
                {
                    windTimer = 0f;
                    if (animator != null) animator.SetTrigger(AttackHash);
                }
            }
        }

        // A knockback bleeds off slowly enough to be seen.
        horizontalVelocity = Mathf.MoveTowards(horizontalVelocity, 0f, 8f * dt);

        if (controller.enabled)
        {
            var motion = new Vector3(horizontalVelocity, verticalVelocity, 0f) * dt;
            motion.z = lockedZ - transform.position.z;
            controller.Move(motion);
        }

        transform.rotation = Quaternion.Slerp(transform.rotation,
            Quaternion.Euler(0f, 90f * facing, 0f), 1f - Mathf.Exp(-turnSpeed * dt));
    }

    /// <summary>
    /// Lobs a bomb on the arc that brings it down on his chest after flightTime seconds,
    /// under the same gravity the bomb falls by.
    /// </summary>
    void Throw()
    {
        Vector3 origin = transform.position + new Vector3(handOffset.x * facing, handOffset.y, handOffset.z);
        Vector3 to = player.position + Vector3.up * 0.9f - origin;

        GameObject bomb = bombPrefab != null
            ? Instantiate(bombPrefab, origin, Quaternion.identity)
            : MakeBomb(origin);
        var rb = bomb.GetComponent<Rigidbody>();
        if (rb == null) return;

        // Across at a steady speed, and up by whatever gravity will take off it on the way:
        // to.y = vy*t - g*t*t/2.
        float t = Mathf.Max(0.2f, flightTime);
        float g = -Physics.gravity.y;
        rb.linearVelocity = new Vector3(to.x / t, to.y / t + 0.5f * g * t, 0f);
    }

    /// <summary>
    /// A plain black ball with everything a Bomb needs. One sword hit is enough to bat it.
    /// </summary>
    static GameObject MakeBomb(Vector3 at)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);   // brings its SphereCollider
        go.name = "Bomb";
        go.transform.position = at;
        go.transform.localScale = Vector3.one * 0.5f;
        go.AddComponent<Rigidbody>();
        var hp = go.AddComponent<Health>();
        hp.maxHealth = 1f;
        hp.ResetHealth();
        var bomb = go.AddComponent<Bomb>();
        bomb.body = go.GetComponent<Renderer>();
        return go;
    }

    public void Knockback(Vector2 velocity)
    {
        if (dead) return;
        horizontalVelocity = velocity.x;
        verticalVelocity = velocity.y;
    }

    void OnDamaged(float amount, Vector3 source)
    {
        if (dead) return;
        stunnedUntil = Time.time + hitStunTime;
        facing = source.x >= transform.position.x ? 1 : -1;
        if (animator != null) animator.SetTrigger(HitHash);
    }

    void OnDied()
    {
        dead = true;
        windTimer = -1f;
        horizontalVelocity = 0f;
        if (animator != null) animator.SetTrigger(DieHash);
        GameAudio.EnemyDeath(transform.position);
        KillRewards.Report(gameObject, transform.position);
        // Colliders go off at once, so the body neither blocks nor takes hits while it waits.
        controller.enabled = false;
        foreach (var c in GetComponentsInChildren<Collider>()) c.enabled = false;
        Destroy(gameObject, deathDespawnTime);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.45f, 0.1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position + new Vector3(handOffset.x * facing, handOffset.y, handOffset.z), 0.25f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position - Vector3.right * throwRange, transform.position + Vector3.right * throwRange);
    }
}
