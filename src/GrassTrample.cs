/*
 * Feeds the walker's position and a trail of fading footprints to global shader properties every
 * LateUpdate, so grass shaders can flatten around them. Awake resolves the walker and its
 * PlayerController, and builds a particle system when emitFlecks is on. Each grounded frame may
 * drop a print into a ring of slots 1 to 7 and kick flecks, then every print's strength decays
 * linearly to zero over recoveryTime. Count is set to zero while disabled or walker-less, so
 * shaders stop reading stale points.
 */
using UnityEngine;

// Hands the walker's position and footing to the grass, so it flattens where feet pass.
//
// Each `points` entry is `(x, y, z, strength)`. Slot 0 is the walker himself, the rest are footprints that spring back up over time.
public class GrassTrample : MonoBehaviour
{
    /// <summary>
    /// Slots the walker has never reached keep strength 0, since the array starts zeroed.
    /// </summary>
    public const int MaxPoints = 8;

    private static readonly int PointsId = Shader.PropertyToID("_GrassTramplePoints");
    private static readonly int CountId = Shader.PropertyToID("_GrassTrampleCount");

    [Header("Who flattens the grass")]
    [Tooltip("Left empty, the player is found by tag on the first frame.")]
    public Transform walker;

    [Header("Footprints")]
    [Tooltip("How long a footprint takes to spring back up.")]
    public float recoveryTime = 1.1f;
    [Tooltip("Distance the walker has to travel before a new footprint is dropped.")]
    public float strideLength = 0.55f;
    [Tooltip("Footprints are pressed this hard compared with a foot standing on the grass.")]
    [Range(0f, 1f)]
    public float printDepth = 0.7f;

    [Header("Burst")]
    [Tooltip("Flecks of grass kicked up when he lands or runs through it.")]
    public bool emitFlecks = true;
    public Color fleckColor = new Color(0.42f, 0.68f, 0.24f, 1f);

    readonly Vector4[] points = new Vector4[MaxPoints];
    /// <summary>
    /// Time each footprint slot was planted, read by the decay loop; entry 0 is never written.
    /// </summary>
    readonly float[] plantedAt = new float[MaxPoints];

    // The walker's own print always lives in slot 0, the ring fills the rest.
    int nextPrint;

    /// <summary>
    /// When no PlayerController is found this stays null and the walker counts as always grounded.
    /// </summary>
    PlayerController player;
    ParticleSystem flecks;

    Vector3 lastPrint;
    bool wasGrounded;
    /// <summary>
    /// False until the first print, which forces a drop on the first grounded frame.
    /// </summary>
    bool hasPrint;

    void Awake()
    {
        if (walker == null)
        {
            // Only runs with no walker assigned; if nothing is found, walker stays null and
            // LateUpdate publishes a count of zero.
            player = FindFirstObjectByType<PlayerController>();
            if (player != null) walker = player.transform;
        }
        else
        {
            player = walker.GetComponentInParent<PlayerController>();
        }

        // emitFlecks is read only here, so changing it later neither builds nor removes the
        // system.
        if (emitFlecks) flecks = BuildFleckSystem();
    }

    void OnDisable()
    {
        Shader.SetGlobalFloat(CountId, 0f);
    }

    void LateUpdate()
    {
        if (walker == null)
        {
            Shader.SetGlobalFloat(CountId, 0f);
            return;
        }

        bool grounded = player == null || player.IsGrounded;
        Vector3 at = walker.position;

        // The owner's own print is always slot 0, grounded or not, so the trail keeps up while the walker is in the air.
        points[0] = new Vector4(at.x, at.y, at.z, grounded ? 1f : 0f);

        if (grounded)
        {
            // A freshly touched down print always lands, distance only governs the steady drip while he keeps walking.
            bool touchedDown = !wasGrounded;
            // Squared distances avoid a square root: with strideLength 0.55 the threshold is
            // 0.3025, so a 0.5 move (0.25) drops nothing and a 0.6 move (0.36) drops a print.
            if (touchedDown || !hasPrint || (at - lastPrint).sqrMagnitude >= strideLength * strideLength)
            {
                DropPrint(at);
                // Because wasGrounded starts false, the first grounded frame counts as a touchdown
                // and gets the full kick.
                if (touchedDown) Kick(at, 1f);
                else if (hasPrint) Kick(at, 0.45f);
                lastPrint = at;
                hasPrint = true;
            }
        }
        // Stored after the check, so a touchdown is seen only on the frame grounded turns true.
        wasGrounded = grounded;

        // Springing back up.
        for (int i = 1; i < MaxPoints; i++)
        {
            // Fully recovered prints stay at 0 until DropPrint reuses their slot.
            if (points[i].w <= 0f) continue;
            float age = Time.time - plantedAt[i];
            // With printDepth 0.7 and recoveryTime 1.1, a print 0.55 s old has 0.7 × 0.5 = 0.35,
            // and reaches 0 at 1.1 s; the 0.01 floor keeps a zero recoveryTime from dividing by
            // zero.
            points[i].w = Mathf.Max(0f, printDepth * (1f - age / Mathf.Max(recoveryTime, 0.01f)));
        }

        Shader.SetGlobalVectorArray(PointsId, points);
        Shader.SetGlobalFloat(CountId, MaxPoints);
    }

    void DropPrint(Vector3 at)
    {
        // Slot 0 belongs to the walker, footprints cycle through the rest.
        int slot = 1 + nextPrint;
        // nextPrint cycles 0 to 6, giving slots 1 to 7, so the eighth print overwrites the oldest.
        nextPrint = (nextPrint + 1) % (MaxPoints - 1);
        points[slot] = new Vector4(at.x, at.y, at.z, printDepth);
        plantedAt[slot] = Time.time;
    }

    void Kick(Vector3 at, float force)
    {
        // flecks is null when emitFlecks was off in Awake.
        if (flecks == null || force <= 0f) return;

        var emit = new ParticleSystem.EmitParams
        {
            position = at + Vector3.up * 0.05f,
            applyShapeToPosition = true,
            startColor = fleckColor,
            startSize = Random.Range(0.05f, 0.11f) * (0.6f + force),
            startLifetime = Random.Range(0.35f, 0.6f),
        };
        // Force 1 emits 9 flecks; force 0.45 gives 3 + 6 × 0.45 = 5.7, rounded to 6.
        flecks.Emit(emit, Mathf.RoundToInt(Mathf.Lerp(3f, 9f, force)));
    }

    ParticleSystem BuildFleckSystem()
    {
        var go = new GameObject("GrassFlecks");
        go.transform.SetParent(transform, false);

        var system = go.AddComponent<ParticleSystem>();
        // Emission is disabled below too, so particles appear only through Kick's Emit calls.
        system.Stop();

        var main = system.main;
        main.loop = false;
        main.playOnAwake = false;
        main.startSpeed = new ParticleSystem.MinMaxCurve(1.1f, 2.4f);
        main.startLifetime = 0.5f;
        main.startSize = 0.08f;
        main.gravityModifier = 1.5f;
        // World space keeps kicked flecks where they landed as the owner moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 120;
        main.startRotation3D = true;
        main.startRotationX = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.startRotationZ = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);

        var emission = system.emission;
        emission.enabled = false;

        var shape = system.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 42f;
        shape.radius = 0.28f;
        // Tilting the cone −90° about X aims its axis upward, so flecks spray up out of the grass.
        shape.rotation = new Vector3(-90f, 0f, 0f);

        var rotation = system.rotationOverLifetime;
        rotation.enabled = true;
        rotation.z = new ParticleSystem.MinMaxCurve(-6f, 6f);

        var size = system.sizeOverLifetime;
        size.enabled = true;
        // With Fade, flecks keep full size to 90% at 70% of their life, then shrink to nothing.
        size.size = new ParticleSystem.MinMaxCurve(1f, Fade());

        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Mesh;
        renderer.mesh = FleckMesh();
        renderer.material = new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = "M_GrassFleck (runtime)", color = fleckColor };
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;

        return system;
    }

    static AnimationCurve Fade()
    {
        var curve = new AnimationCurve();
        curve.AddKey(0f, 1f);
        curve.AddKey(0.7f, 0.9f);
        curve.AddKey(1f, 0f);
        return curve;
    }

    // A two triangle fleck shaped like a thin blade of grass.
    static Mesh FleckMesh()
    {
        // The blade is 1 unit wide at the base, 0.56 at the tip and 2.4 tall, with normals facing
        // −Z; Kick's startSize scales it down.
        var mesh = new Mesh { name = "GrassFleck" };
        mesh.SetVertices(new[]
        {
            new Vector3(-0.5f, 0f, 0f), new Vector3(0.5f, 0f, 0f),
            new Vector3(-0.28f, 2.4f, 0f), new Vector3(0.28f, 2.4f, 0f),
        });
        mesh.SetTriangles(new[] { 0, 2, 1, 2, 3, 1 }, 0);
        mesh.SetNormals(new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward });
        mesh.RecalculateBounds();
        return mesh;
    }
}
