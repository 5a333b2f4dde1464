using UnityEngine;

/// <summary>
/// A coin you pass through rather than jump onto.
///
///   It lies on the level, bobbing a little. He does not have to touch it: once
///   he is within reach it comes to him, one hop - flies up to him, is counted,
///   and is gone.
///
///   Behind the small coin is a camera-facing glow, seen around it. A coin is
///   flat, so the sparkle lives in a second quad the small one partly hides.
/// </summary>
public class CoinPickup : MonoBehaviour
{
    /// <summary>How much this one is worth.</summary>
    public int value = 1;

    /// <summary>
    /// One coin, ready to be tossed. <paramref name="kick"/> is the velocity it
    /// starts with - an enemy hands coins out sideways and upwards like
    /// fireworks; a stationary coin is put in the world without one.
    /// </summary>
    public static CoinPickup Spawn(Vector3 at, int value, Vector3 kick)
    {
        // AddComponent runs Awake at once, so the coin is built before value and kick are set.
        // Changing diameter or thickness afterwards does not resize it.
        var go = new GameObject("Coin");
        go.transform.position = at;
        var coin = go.AddComponent<CoinPickup>();
        coin.value = value;
        coin.velocity = kick;
        return coin;
    }

    // ---------------------------------------------------------------- flight

    [Header("Flight")]
    public float gravity = -24f;
    [Range(0f, 1f)] public float bounce = 0.42f; // what is left after each bounce
    public float groundDrag = 4f;
    public float spin = 540f;             // degrees a second; faster while it flies to him

    [Header("Collecting")]
    [Tooltip("He has to come this close - walk over it - before it is his.")]
    public float pickupRadius = 1.1f;
    [Tooltip("Once he is over it, it hops to him at this pace and is taken on arrival.")]
    public float hopSpeed = 14f;
    public float collectRadius = 0.35f;
    [Tooltip("Below this height it has fallen out of the level and is lost.")]
    public float lostBelowY = -14f;
    [Tooltip("How much it bobs while it lies waiting.")]
    public float bob = 0.06f;

    [Header("Look")]
    public float diameter = 0.42f;
    public float thickness = 0.05f;

    // --------------------------------------------------------------- assets

    static Mesh coinMesh;
    static Material coinMaterial;
    static Material glowMaterial;

    Transform halo;
    Vector3 velocity;
    float age;
    float restY;
    bool flying;
    bool resting;
    float restBase;           // the height it came to rest on, to hover just above
    Transform knight;

    static float modelDiameter = 1f;
    static float modelThickness = 1f;

    Transform disc;

    void Awake()
    {
        Build();

        var p = FindFirstObjectByType<PlayerController>();
        if (p != null) knight = p.transform;
        // With no ground found yet the coin cannot land, so it keeps falling until a ray finds
        // ground.
        restY = float.NegativeInfinity;
    }

    void Build()
    {
        if (coinMesh == null)
        {
            var asset = Resources.Load<GameObject>("Loot/coin");
            var filter = asset != null ? asset.GetComponentInChildren<MeshFilter>() : null;
            if (filter != null && filter.sharedMesh != null)
            {
                coinMesh = filter.sharedMesh;
                // Scales are taken from the model's own bounds. For a model 1 across and the
                // default diameter of 0.42, k is 0.42.
                modelDiameter = Mathf.Max(coinMesh.bounds.size.x, coinMesh.bounds.size.z);
                modelThickness = coinMesh.bounds.size.y;
            }
            else
            {
                // No coin model to be had: fall back to the built-in cylinder,
                // one unit across and two tall.
                var prim = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                coinMesh = prim.GetComponent<MeshFilter>().sharedMesh;
                // Only the temporary object is destroyed. Its mesh is kept as the shared coin
                // mesh.
                Destroy(prim);
                modelDiameter = 1f;
                // The cylinder is 2 tall, so a thickness of 0.05 gives a Y scale of 0.025.
                modelThickness = 2f;
            }
        }

        if (coinMaterial == null)
        {
            // The gold coin shader, or plain URP Lit when it is missing.
            var shader = Shader.Find("Platformer/GoldCoin");
            if (shader == null)
                shader = Shader.Find("Universal Render Pipeline/Lit");
            coinMaterial = new Material(shader) { name = "M_Coin (runtime)" };
        }

        var disc = new GameObject("Disc");
        disc.transform.SetParent(transform, false);
        // This turns the model's thin Y axis to point along Z, so the face is seen from the front.
        disc.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);          // stand it up
        // The 0.001 floor keeps a flat or empty model from dividing by zero.
        float k = diameter / Mathf.Max(modelDiameter, 0.001f);
        disc.transform.localScale = new Vector3(k, thickness / Mathf.Max(modelThickness, 0.001f), k);
        disc.AddComponent<MeshFilter>().sharedMesh = coinMesh;
        var r = disc.AddComponent<MeshRenderer>();
        r.sharedMaterial = coinMaterial;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        this.disc = disc.transform;

        // The glow behind the coin, turned to the camera every frame. Only when
        // the spark shader is there to draw it.
        var glowShader = Shader.Find("Platformer/SparkBillboard");
        if (glowShader != null)
        {
            if (glowMaterial == null)
            {
                glowMaterial = new Material(glowShader) { name = "M_CoinGlow (runtime)" };
                // A dimmed gold: the glow is additive, and at full strength it
                // washes out to white.
                glowMaterial.SetColor("_Color", new Color(1f, 0.72f, 0.2f, 1f) * 0.55f);
            }
            var g = new GameObject("Glow", typeof(MeshFilter), typeof(MeshRenderer));
            g.GetComponent<MeshFilter>().sharedMesh = GlowQuad();
            g.transform.SetParent(transform, false);
            g.transform.localScale = Vector3.one * 0.6f;
            var gr = g.GetComponent<MeshRenderer>();
            gr.sharedMaterial = glowMaterial;
            gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            halo = g.transform;
        }
    }

    static Mesh glowQuad;
    static Mesh GlowQuad()
    {
        if (glowQuad != null) return glowQuad;
        glowQuad = new Mesh { name = "CoinGlowQuad" };
        glowQuad.vertices = new[] {
            new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0),
            new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) };
        glowQuad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        glowQuad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        // XY quad facing -Z (toward the camera).
        glowQuad.normals = new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        glowQuad.RecalculateBounds();
        return glowQuad;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        age += dt;
        // In flight it spins 1.8 times faster: 540 becomes 972 degrees a second.
        transform.Rotate(0f, spin * (flying ? 1.8f : 1f) * dt, 0f, Space.World);

        if (halo != null && Camera.main != null)
            halo.rotation = Quaternion.LookRotation(halo.position - Camera.main.transform.position);

        if (knight == null)
        {
            var p = FindFirstObjectByType<PlayerController>();
            if (p != null) knight = p.transform;
        }

        // The coin aims 0.8 above the player's pivot rather than at his feet.
        Vector3 target = knight != null ? knight.position + Vector3.up * 0.8f : transform.position;
        // With no player found, the distance is MaxValue, so the coin never starts flying.
        float dist = knight != null ? Vector3.Distance(transform.position, target) : float.MaxValue;

        // He walks over it; it waits for him. Nothing can take it while it lies there.
        if (!flying && knight != null && dist <= pickupRadius)
            flying = true;

        // Once flying it skips the fall, the bounce and the lost-below check, and it never stops
        // flying.
        if (flying)
        {
            // He has got it. It lifts off and goes to him - one hop, and while it
            // goes it is no longer there to be had.
            transform.position = Vector3.MoveTowards(transform.position, target, hopSpeed * dt);
            // At 60 frames a second a 14-per-second hop moves about 0.23 a frame. That is under
            // the 0.35 radius, so the coin cannot step over its target.
            if (Vector3.Distance(transform.position, target) <= collectRadius)
                Collect();
            return;
        }

        if (transform.position.y < lostBelowY)
        {
            Destroy(gameObject);
            return;
        }

        if (resting)
        {
            // It stays where it came to rest, bobbing a little. Height, not
            // velocity, so the bob reads as a coin and not as gravity.
            Vector3 p = transform.position;
            // The height stays between restBase and restBase + bob. The x term puts neighbouring
            // coins out of step.
            p.y = restBase + bob * (0.5f + 0.5f * Mathf.Sin(age * 3.1f + transform.position.x * 4f));
            transform.position = p;
            return;
        }

        velocity.y += gravity * dt;
        Vector3 pos = transform.position + velocity * dt;

        // A ray straight down from just above the coin, long enough to cover this
        // frame's fall, finds the ground it will come to rest on.
        if (Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down,
            out var hit, 0.1f + Mathf.Max(0.2f, -velocity.y * dt + 0.2f),
            ~0, QueryTriggerInteraction.Ignore))
            restY = hit.point.y + 0.24f;
        else
            restY = float.NegativeInfinity;   // past a ledge's edge there is nothing under it yet

        // This only applies while falling, so a rising bounce is not pinned back to the ground.
        if (pos.y <= restY && velocity.y < 0f)
        {
            pos.y = restY;
            // Starting at 6 a second: 6 × 0.42 = 2.52, then 1.06, which is under 1.2, so it rests
            // on the second bounce.
            velocity.y = -velocity.y * bounce;
            // Each ground contact takes eight times the usual drag off the sideways speed.
            velocity.x = Mathf.MoveTowards(velocity.x, 0f, groundDrag * dt * 8f);
            if (Mathf.Abs(velocity.y) < 1.2f)
            {
                velocity = Vector3.zero;
                resting = true;
                restBase = restY;
            }
        }

        velocity.x = Mathf.MoveTowards(velocity.x, 0f, groundDrag * dt);

        // Z is held, so while it falls any z in the kick is ignored. Only the hop moves it in
        // depth.
        pos.z = transform.position.z;
        transform.position = pos;
    }

    void Collect()
    {
        // The coin is counted before it is destroyed. Destroy waits for the end of the frame.
        Wallet.Add(value);
        GameAudio.Coin();
        Destroy(gameObject);
    }
}
