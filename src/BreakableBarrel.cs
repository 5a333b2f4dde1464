/*
 * Makes a Health-driven object break like a barrel. Awake subscribes to Health's Damaged and Died
 * events. Each hit while alive records the hit direction, wobbles the barrel, throws a few chips
 * and raises dust; death runs Burst, which throws staves, a lid, freed hoops and splinters, may
 * spawn a drop, then destroys the barrel. Every piece goes through Throw, which sets its layer,
 * collider, shared wood material, rigidbody, impulse and a BreakableWall.Rubble lifetime. The
 * stored hit direction is shared state that Wobble, Burst and Splinters all read.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Smashable barrel. Sword chips at it with a wobble and a sound; the killing blow busts
/// it apart into a stack of staves that kick up dust and slide, plus a simple drop.
/// The pieces run the slide-and-settle rubble from BreakableWall, so they clear away
/// after a while.
/// </summary>
[RequireComponent(typeof(Health))]
public class BreakableBarrel : MonoBehaviour
{
    [Header("Contents")]
    [Tooltip("One of these is picked at random when the barrel breaks. Empty means nothing inside.")]
    public GameObject[] drops;
    /// <summary>
    /// Compared against Random.value in Drop: 1 always drops, and 0.3 drops roughly three breaks in
    /// ten.
    /// </summary>
    [Range(0f, 1f)] public float dropChance = 1f;
    public float dropLift = 0.9f;

    [Header("Debris")]
    public Material woodMaterial;
    public Material hoopMaterial;
    public ParticleSystem dustPrefab;
    public Color dustColor = new Color(0.6f, 0.45f, 0.28f, 1f);
    /// <summary>
    /// Spread evenly around the barrel; 10 puts one every 36 degrees.
    /// </summary>
    public int staves = 10;
    /// <summary>
    /// Full count on the break; each hit while alive throws a third, rounded down by integer
    /// division (12 gives 4).
    /// </summary>
    public int splinters = 12;
    [Tooltip("Impulse of the burst, in world units per second for a stave.")]
    public float burstForce = 3.2f;
    [Tooltip("How much the debris favours the direction the sword came from.")]
    public float hitBias = 1.6f;
    /// <summary>
    /// Base lifetime for staves, lid and hoops, varied by ±15% per piece (4 gives 3.4 to 4.6 s);
    /// splinters use their own shorter life.
    /// </summary>
    public float debrisLife = 4f;

    Health health;
    /// <summary>
    /// Horizontal unit vector from the last hit's source toward the barrel; +x until a hit sets it.
    /// </summary>
    Vector3 hitDir = Vector3.right;
    Coroutine wobble;
    Quaternion rest;
    /// <summary>
    /// Shared by all barrels; the first Awake fills them in once, guarded by layersReady.
    /// </summary>
    static PhysicsMaterial wood;
    static int debrisLayer = -1;
    static bool layersReady;

    void Awake()
    {
        health = GetComponent<Health>();
        rest = transform.rotation;
        health.Died += Burst;
        health.Damaged += OnHit;
        SetupPhysics();
    }

    void OnDestroy()
    {
        if (health != null) { health.Died -= Burst; health.Damaged -= OnHit; }
    }

    static void SetupPhysics()
    {
        if (layersReady) return;
        layersReady = true;
        debrisLayer = LayerMask.NameToLayer("Debris");
        // Falls back to the built-in Ignore Raycast layer when no Debris layer exists.
        if (debrisLayer < 0) debrisLayer = LayerMask.NameToLayer("Ignore Raycast");
        int playerLayer = LayerMask.NameToLayer("Player");
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        // Debris passes through players and enemies, so flying pieces don't shove or block them;
        // each pair is set only if that layer exists.
        if (playerLayer >= 0) Physics.IgnoreLayerCollision(debrisLayer, playerLayer, true);
        if (enemyLayer >= 0) Physics.IgnoreLayerCollision(debrisLayer, enemyLayer, true);
        // Maximum bounce combine gives each piece at least 0.28 bounce whatever surface it lands
        // on.
        wood = new PhysicsMaterial("Wood")
        {
            bounciness = 0.28f, dynamicFriction = 0.55f, staticFriction = 0.65f,
            bounceCombine = PhysicsMaterialCombine.Maximum,
            frictionCombine = PhysicsMaterialCombine.Average
        };
    }

    void OnHit(float amount, Vector3 source)
    {
        // Height is dropped so the lean runs along the ground; a source almost straight above
        // (squared length 0.001 or less) keeps the previous direction.
        Vector3 d = transform.position - source;
        d.y = 0f;
        if (d.sqrMagnitude > 0.001f) hitDir = d.normalized;
        // The direction is stored before this check, so a hit that finds the barrel dead still
        // updates what Burst reads.
        if (health.IsDead) return;

        if (wobble != null) StopCoroutine(wobble);
        wobble = StartCoroutine(Wobble());
        Splinters(transform.position + Vector3.up * 0.3f, splinters / 3, 0.6f);
        Dust(transform.position + Vector3.up * 0.4f, 0.5f);
        GameAudio.SwordHit();
    }

    System.Collections.IEnumerator Wobble()
    {
        // Rest pose is the rotation it was placed with, kept from Awake so a wobble cut short by
        // the next hit does not become the new rest.
        Quaternion home = rest;
        // Horizontal axis perpendicular to the hit; with hitDir +x it is -z, so the barrel tips
        // along the line of the blow.
        Vector3 axis = Vector3.Cross(Vector3.up, hitDir);
        for (float t = 0f; t < 0.45f; t += Time.deltaTime)
        {
            float i = t / 0.45f;
            // Three half-waves of at most 9 degrees fading linearly to zero over 0.45 s; one sixth
            // of the way through it is 9 × 5/6 = 7.5 degrees.
            float amount = Mathf.Sin(i * Mathf.PI * 3f) * 9f * (1f - i);
            transform.rotation = Quaternion.AngleAxis(amount, axis) * home;
            yield return null;
        }

        // Restores the exact pose, since the last time step rarely lands on 0.45.
        transform.rotation = home;
        wobble = null;
    }

    void Burst()
    {
        if (wobble != null) StopCoroutine(wobble);

        Vector3 center = transform.position;
        Vector3 barrelScale = transform.lossyScale;
        // Height is taken as twice the y scale, the height of Unity's built-in cylinder at that
        // scale.
        float radius = barrelScale.x * 0.5f;
        float height = barrelScale.y * 2f;
        Vector3 bias = hitDir * hitBias;

        for (int i = 0; i < staves; i++)
        {
            // Half-step offset: with 10 staves the first sits at 18 degrees and the rest follow
            // every 36.
            float a = (i + 0.5f) / staves * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            GameObject stave = GameObject.CreatePrimitive(PrimitiveType.Cube);
            stave.name = "Stave";
            stave.transform.position = center + dir * radius * 0.92f;
            stave.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(Random.Range(-4f, 4f), 0f, 0f);
            stave.transform.localScale = new Vector3(radius * 0.68f, height * Random.Range(0.72f, 1f), 0.07f);
            if (woodMaterial != null) stave.GetComponent<Renderer>().sharedMaterial = woodMaterial;

            // Only staves facing the blow get the full extra push: one along hitDir gets bias ×
            // 1.4, one facing away bias × 0.4. With hitBias 1.6 that is 2.24 against 0.64, before
            // Throw multiplies by burstForce.
            float toHit = Mathf.Max(0f, Vector3.Dot(dir, hitDir));
            Vector3 impulse = dir * Random.Range(0.7f, 1.2f) + Vector3.up * Random.Range(0.9f, 1.8f) + bias * (0.4f + toHit);
            Throw(stave, impulse, 0.25f, true);
        }

        GameObject lid = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        lid.name = "Lid";
        lid.transform.position = center + Vector3.up * height * 0.5f;
        lid.transform.localScale = new Vector3(barrelScale.x * 0.95f, 0.045f, barrelScale.z * 0.95f);
        if (woodMaterial != null) lid.GetComponent<Renderer>().sharedMaterial = woodMaterial;
        Throw(lid, new Vector3(Random.Range(-0.3f, 0.3f), 2.6f, Random.Range(-0.4f, 0.1f)) + bias * 0.5f, 0.35f, true);

        // Hoops are unparented before the barrel is destroyed so they survive it; only children
        // named starting with "Hoop" are taken.
        // A copy of the list, since each hoop taken off shifts the ones after it.
        foreach (Transform child in transform.Cast<Transform>().ToArray())
        {
            if (child.name.StartsWith("Hoop"))
            {
                // Passing true keeps the world position, so the hoop starts where it hung.
                child.SetParent(null, true);
                Throw(child.gameObject,
                    new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(1.2f, 2.2f), Random.Range(-0.5f, 0f)) + bias * 0.8f,
                    0.2f, true).AddTorque(new Vector3(0f, 0f, Random.Range(-1f, 1f)) * 6f, ForceMode.Impulse);
            }
        }

        // Full splinter count at strength 1, against a third at strength 0.6 on an ordinary hit.
        Splinters(center + Vector3.up * height * 0.5f, splinters, 1f);
        Dust(center + Vector3.up * height * 0.45f, 1.3f);
        GameAudio.Shatter();
        Drop(center);

        // Pieces and drop are root objects, so they outlive the barrel.
        Destroy(gameObject);
    }

    Rigidbody Throw(GameObject go, Vector3 impulse, float mass, bool collide)
    {
        // Set first so the layer collision rules from SetupPhysics apply from the first physics
        // step.
        go.layer = debrisLayer;
        Collider col = go.GetComponent<Collider>();
        // A new box is added only when collide is true; otherwise a piece without a collider stays
        // without one.
        if (col == null && collide) col = go.AddComponent<BoxCollider>();
        if (col != null)
        {
            // Mesh and capsule colliders are swapped for boxes.
            if (col is MeshCollider || col is CapsuleCollider)
            {
                Destroy(col);
                col = go.AddComponent<BoxCollider>();
            }
            // Splinters keep their collider but disabled, so they fall through everything.
            col.enabled = collide;
            col.sharedMaterial = wood;
        }
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = mass;
        body.linearDamping = 0.05f;
        body.angularDamping = 0.6f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        // Applied as impulses, so the velocity change is impulse over mass; chips at 0.02 fly much
        // faster per unit than staves at 0.25.
        body.AddForce(impulse * burstForce, ForceMode.Impulse);
        body.AddTorque(Random.insideUnitSphere * Random.Range(1.5f, 4f), ForceMode.Impulse);

        BreakableWall.Rubble rubble = go.AddComponent<BreakableWall.Rubble>();
        rubble.life = debrisLife * Random.Range(0.85f, 1.15f);
        return body;
    }

    /// <summary>Small wood chips. Number and speed are tunable per call.</summary>
    void Splinters(Vector3 at, int count, float strength)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject chip = GameObject.CreatePrimitive(PrimitiveType.Cube);
            chip.name = "Splinter";
            chip.transform.position = at + Random.insideUnitSphere * 0.25f;
            chip.transform.rotation = Random.rotation;
            float length = Random.Range(0.05f, 0.14f);
            chip.transform.localScale = new Vector3(length, length * Random.Range(1.5f, 3f), length * 0.6f);
            if (woodMaterial != null) chip.GetComponent<Renderer>().sharedMaterial = woodMaterial;

            // Random direction pulled upward and along the hit, normalised, then scaled by 0.8 to
            // 1.6 times strength.
            Vector3 impulse = (Random.insideUnitSphere + Vector3.up * 0.8f + hitDir * 0.8f).normalized
                * Random.Range(0.8f, 1.6f) * strength;
            Rigidbody body = Throw(chip, impulse, 0.02f, false);
            // Replaces Throw's 0.05 damping so chips slow quickly.
            body.linearDamping = 0.6f;
            chip.GetComponent<BreakableWall.Rubble>().life = Random.Range(0.6f, 1.1f);
        }
    }

    void Dust(Vector3 at, float scale)
    {
        if (dustPrefab == null) return;
        ParticleSystem puff = Instantiate(dustPrefab, at, Quaternion.identity);
        puff.transform.localScale = Vector3.one * scale;
        // Tints every particle system in the prefab, children included.
        foreach (ParticleSystem ps in puff.GetComponentsInChildren<ParticleSystem>())
        {
            var main = ps.main;
            main.startColor = dustColor;
        }
        puff.Play();
        // Removed after 3 s whether or not the puff has finished.
        Destroy(puff.gameObject, 3f);
    }

    /// <summary>
    /// Pops a pickup out of the barrel: it rises and scales in instead of just
    /// existing afterwards.
    /// </summary>
    void Drop(Vector3 at)
    {
        if (drops == null || drops.Length == 0 || Random.value > dropChance) return;
        // The integer Random.Range excludes its maximum, so each entry is equally likely.
        GameObject prefab = drops[Random.Range(0, drops.Length)];
        if (prefab == null) return;
        GameObject drop = Instantiate(prefab, at + Vector3.up * 0.4f, Quaternion.identity);
        // PopIn grows the drop back to this reduced scale, not to the prefab's.
        drop.transform.localScale = prefab.transform.localScale * 0.75f;
        drop.AddComponent<PopIn>().lift = dropLift;
    }

    /// <summary>Rises out of its spawn point with an ease, so loot reads as having come from somewhere.</summary>
    public class PopIn : MonoBehaviour
    {
        public float lift = 0.9f;
        public float time = 0.35f;

        System.Collections.IEnumerator Start()
        {
            Vector3 from = transform.position;
            Vector3 scale = transform.localScale;
            Crystal crystal = GetComponent<Crystal>();
            HealthPickup heart = GetComponent<HealthPickup>();
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                float i = t / time;
                // Scale eases from 20% up to the captured scale.
                transform.localScale = scale * Mathf.SmoothStep(0.2f, 1f, i);
                // A sine quarter-wave rises fast, then slows; with lift 0.9, halfway through the
                // pickup is 0.9 × 0.707 ≈ 0.64 up.
                Vector3 p = from + Vector3.up * (lift * Mathf.Sin(i * Mathf.PI * 0.5f));
                transform.position = p;
                // Pickups bob off their own base position; keep that in step with the rise.
                if (crystal != null) crystal.SetBase(p);
                if (heart != null) heart.SetBase(p);
                yield return null;
            }
            transform.localScale = scale;
            // Snaps to the full lift, since the loop stops just short of t = time.
            Vector3 settled = from + Vector3.up * lift;
            if (crystal != null) crystal.SetBase(settled);
            if (heart != null) heart.SetBase(settled);
            // Removes only this component; the pickup itself stays.
            Destroy(this);
        }
    }
}
