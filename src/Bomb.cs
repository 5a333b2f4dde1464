using UnityEngine;

// A thrown bomb with a fuse. If the knight's sword hits it before the fuse runs
// out, it flies back, aimed at the nearest enemy ahead, and goes off on the
// first enemy it touches. Left alone it simply blows up when the fuse is spent.
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Health))]
public class Bomb : MonoBehaviour, IKnockbackTarget
{
    public float fuse = 2f;
    public float blastRadius = 1.6f;
    public float damage = 1f;     // to the knight, un-returned
    [Tooltip("What a returned bomb does to the enemy it lands on.")]
    public float enemyDamage = 3f;
    [Tooltip("Speed it flies back at when the knight hits it.")]
    public float returnSpeed = 9f;

    [Header("Look")]
    public Renderer body;
    public Color idleColor = new Color(0.12f, 0.12f, 0.14f);
    public Color blinkColor = new Color(1f, 0.35f, 0.1f);
    public MagicExplosion burstEffect;

    static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

    Rigidbody rb;
    Health health;
    float timer;
    bool returned;
    bool exploded;
    MaterialPropertyBlock block;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        health = GetComponent<Health>();
        health.Died += OnBatted;   // Health's "death" hook is the swing test
        rb.constraints = RigidbodyConstraints.FreezeRotationX
            | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous; // it flies fast
        // On the Enemy layer, so the enemy queries below find it and need the Bomb check to skip
        // it.
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        block = new MaterialPropertyBlock();
    }

    void OnDestroy()
    {
        if (health != null) health.Died -= OnBatted;
    }

    void Update()
    {
        timer += Time.deltaTime;
        // The fuse is checked first, so a spent bomb never blinks again.
        if (timer >= fuse) { Explode(); return; }

        // Coming back, it goes off on the first enemy it touches.
        if (returned && TouchingEnemy()) { Explode(); return; }

        if (body != null)
        {
            // The closer the fuse is to gone, the faster it blinks.
            float remaining = Mathf.Max(0f, fuse - timer);
            // Blinks 4 times a second with the full fuse left, rising to 18 when it is spent.
            float freq = Mathf.Lerp(18f, 4f, Mathf.Clamp01(remaining / fuse));
            // Half of each blink cycle is lit, half idle.
            bool lit = Mathf.Repeat(timer * freq, 1f) < 0.5f;
            body.GetPropertyBlock(block);
            block.SetColor(BaseColor, lit ? blinkColor : idleColor);
            body.SetPropertyBlock(block);
        }
    }

    // The knight's sword landed on it — the Health death hook is how the swing
    // registers.
    void OnBatted()
    {
        returned = true;
        GameAudio.SwordHit();
        // Leaves at most 0.9 s of fuse; a bomb with less time left keeps its own timer.
        timer = Mathf.Max(timer, fuse - 0.9f);   // a quick glow-up, then it goes
    }

    // Sends the bomb flying in the direction of the push.
    public void Knockback(Vector2 push)
    {
        // A push with almost no sideways part sends it to the right.
        float dir = Mathf.Abs(push.x) > 0.01f ? Mathf.Sign(push.x) : 1f;
        rb.linearVelocity = new Vector3(dir * returnSpeed, 4f, 0f);   // a little lift so it clears the floor

        // Aim it: if there's an enemy within reach, loft the bomb at it
        // instead of a straight lob forward.
        Collider target = NearestEnemy(dir);
        if (target != null)
        {
            // Aims at a point 70% of the way from the target's centre to its top rather than at
            // its feet.
            Vector3 to = target.bounds.center + Vector3.up * target.bounds.extents.y * 0.7f - transform.position;
            // Flight time is the horizontal gap over the fixed horizontal speed, floored at 0.15 s
            // so a very close target does not divide by near zero and demand a huge vy.
            float t = Mathf.Max(0.15f, Mathf.Abs(to.x) / returnSpeed);
            float g = -Physics.gravity.y;
            // Solves to.y = vy*t - 0.5*g*t*t for vy, the launch speed that reaches the target
            // height after t seconds. With to = (4.5, 1), speed 9 and g 9.81, t is 0.5 and vy is
            // about 4.45.
            float vy = (to.y + 0.5f * g * t * t) / t;
            // The clamp keeps the lob between a small hop and 14, so a far or high target gets a
            // capped arc instead of an extreme one.
            rb.linearVelocity = new Vector3(dir * returnSpeed, Mathf.Clamp(vy, 1f, 14f), 0f);
        }
    }

    // Nearest living enemy horizontally ahead of the bomb along its direction
    // of travel, within a generous reach.
    Collider NearestEnemy(float dir)
    {
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        Collider best = null;
        float bestDist = 14f;
        // The box reaches 14 units ahead of the bomb and none behind, matching the starting
        // bestDist.
        foreach (var c in Physics.OverlapBox(transform.position + new Vector3(dir * 7f, 2f, 0f), new Vector3(7f, 6f, 2f), Quaternion.identity, 1 << enemyLayer, QueryTriggerInteraction.Collide))
        {
            Health h = c.GetComponentInParent<Health>();
            if (h == null || h == health || h.IsDead) continue;
            if (h.GetComponent<Bomb>() != null) continue;   // not our own kind
            float d = Mathf.Abs(c.bounds.center.x - transform.position.x);
            // Enemies closer than half a unit are skipped so it does not aim at something it is
            // already touching.
            if (d < 0.5f || d > bestDist) continue;
            bestDist = d;
            best = c;
        }
        return best;
    }

    // Whether a living enemy other than a bomb is within touching distance.
    bool TouchingEnemy()
    {
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        foreach (var c in Physics.OverlapSphere(transform.position, 0.85f, 1 << enemyLayer, QueryTriggerInteraction.Collide))
        {
            Health h = c.GetComponentInParent<Health>();
            if (h == null || h == health || h.IsDead) continue;   // its own Health is on this collider
            if (h.GetComponent<Bomb>() != null) continue;   // not our own kind
            return true;
        }
        return false;
    }

    void OnCollisionEnter(Collision c)
    {
        // It can break crumbling ground the same way the knight can.
        CrumblingPlatform plate = c.collider.GetComponent<CrumblingPlatform>();
        if (plate != null) plate.Collapse();

        // Coming back, it goes off on anything with Health that isn't itself
        // or the player.
        if (returned)
        {
            Health h = c.collider.GetComponentInParent<Health>();
            if (h != null && h != health && h.GetComponent<PlayerController>() == null)
                Explode();
        }
    }

    void Explode()
    {
        // Fuse, touch and collision can all call this in the same frame; the flag keeps it to one
        // blast and one round of damage.
        if (exploded) return;
        exploded = true;
        Vector3 boom = transform.position;
        if (burstEffect != null) Instantiate(burstEffect, boom, Quaternion.identity);
        GameAudio.SpellHit(boom);
        // Through Health like every other thing that touches the knight; a returned bomb spares him.
        if (!returned) TrapDamage.HitBox(boom, Vector3.one * blastRadius, damage, boom);
        // A returned bomb hurts the enemies caught in the blast, and the
        // knight is credited for what it does to them.
        if (returned)
        {
            int enemyLayer = LayerMask.NameToLayer("Enemy");
            foreach (var c in Physics.OverlapSphere(boom, blastRadius, 1 << enemyLayer, QueryTriggerInteraction.Collide))
            {
                Health h = c.GetComponentInParent<Health>();
                if (h == null || h == health || h.IsDead) continue;   // its own Health is on this collider
                if (h.GetComponent<Bomb>() != null) continue;   // not our own kind
                // Experience is only credited when TakeDamage reports a hit.
                if (h.TakeDamage(enemyDamage, boom, DamageKind.Physical))
                    Experience.Credit(h, enemyDamage, h.transform.position);
            }
        }
        Destroy(gameObject);
    }
}
