using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Water that cycles between a high line and a low one, so the route through the level has to be
/// paid for in timing. Drawn as a sheet the player stands over without touching, with a foam line
/// on top and a ripple plane when a surface material is supplied.
///
/// Standing too low when the water comes does not kill outright. It hands the player to
/// <see cref="PlayerController.Drown"/>. While <see cref="ForcedHigh"/> is set the surface holds at
/// <see cref="ForcedLevel"/>, or at the high line. This is how the Kraken floods the chamber
/// around a fight.
/// </summary>
public class Tide : MonoBehaviour
{
    public enum Phase { Low, Rising, High, Falling }

    [Header("Levels")]
    public float lowLevel = -6f;
    public float highLevel = -1f;

    [Header("Timing")]
    public float lowTime = 8f;
    public float riseTime = 1f;
    public float highTime = 4f;
    public float fallTime = 1f;

    [Tooltip("Seconds of foam and sound before the water starts to climb.")]
    public float warning = 1f;

    [Tooltip("Fastest the surface may move, so a forced change (the Kraken) still reads as a rise.")]
    public float maxRate = 8f;

    /// <summary>Offset into the cycle at start, so neighbouring stretches are not in step.</summary>
    [Tooltip("Offset into the cycle at start, so neighbouring stretches are not in step.")]
    public float phase;

    [Header("Extent")]
    public float left = -10f;
    public float right = 45f;
    public float depth = 8f;

    [Tooltip("How far the water reaches into the screen (z), normally the platforms' own depth.")]
    public float width = 6f;

    [Header("Look")]
    public Material waterMaterial;

    [Tooltip("Ocean shader material for the moving surface; without it only the glassy body is shown.")]
    public Material surfaceMaterial;
    public Color foamColor = new Color(0.85f, 0.95f, 1f, 0.9f);

    [Tooltip("Ripple height of the surface, purely visual.")]
    public float chop = 0.12f;

    /// <summary>
    /// The surface to hold while <see cref="ForcedHigh"/> is set, for the Kraken's phases. NaN,
    /// the default, holds the high line instead.
    /// </summary>
    public float ForcedLevel { get; set; } = float.NaN;

    public float Level { get; private set; }
    public Phase Current { get; private set; }
    public bool ForcedHigh { get; set; }

    float clock;
    float surface;
    Transform sheet;
    Transform foam;
    Transform waves;
    Renderer sheetRenderer;
    float lastWarnAt = -10f;
    static PlayerController cached;

    void Awake()
    {
        clock = phase;
        surface = lowLevel;
        Level = lowLevel;
        BuildSheet();
    }

    // ------------------------------------------------------------------ build

    void BuildSheet()
    {
        // The body: a glass slab the player stands over, with no collider so they walk through
        // the water rather than on it.
        var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
        body.name = "Water";
        // Destroy only takes effect at the end of the frame, which is fine because nothing tests
        // these colliders before then.
        Destroy(body.GetComponent<Collider>());
        body.transform.SetParent(transform, false);
        body.transform.localScale = new Vector3(right - left, depth, width);
        sheetRenderer = body.GetComponent<Renderer>();
        if (waterMaterial != null) sheetRenderer.sharedMaterial = waterMaterial;
        sheet = body.transform;

        // The foam strip: a thin white-blue lid laid on top of the slab.
        var line = GameObject.CreatePrimitive(PrimitiveType.Cube);
        line.name = "Foam";
        Destroy(line.GetComponent<Collider>());
        line.transform.SetParent(transform, false);
        line.transform.localScale = new Vector3(right - left, 0.12f, width + 0.3f);
        var lineRenderer = line.GetComponent<Renderer>();
        if (waterMaterial != null)
        {
            // A copy so the foam colour, and the alpha changed every frame, leave the shared body
            // material alone.
            var foamMaterial = new Material(waterMaterial) { name = "M_Foam" };
            if (foamMaterial.HasProperty("_BaseColor"))
                foamMaterial.SetColor("_BaseColor", foamColor);
            lineRenderer.sharedMaterial = foamMaterial;
        }
        foam = line.transform;

        // The ocean sheet, only when a shader is to draw it. It carries no collider of its own.
        if (surfaceMaterial != null)
        {
            var waveObject = new GameObject("Waves");
            waveObject.transform.SetParent(transform, false);
            var filter = waveObject.AddComponent<MeshFilter>();
            // One column per 1.2 units of width, never fewer than 4; the default 55-unit stretch
            // gives 46 by 6 cells.
            filter.sharedMesh = BuildPlane(right - left, width, Mathf.Max(4, Mathf.RoundToInt((right - left) / 1.2f)), 6);
            var waveRenderer = waveObject.AddComponent<MeshRenderer>();
            waveRenderer.sharedMaterial = surfaceMaterial;
            waveRenderer.shadowCastingMode = ShadowCastingMode.Off;
            waveRenderer.receiveShadows = false;
            waves = waveObject.transform;
        }
    }

    /// <summary>
    /// A flat grid mesh for the ocean sheet. A plain plane has two triangles and the shader has
    /// nothing to displace, so the surface comes out as a featureless slab; this keeps the grid
    /// dense enough for the waves to read.
    /// </summary>
    public static Mesh BuildPlane(float width, float depth, int nx, int nz)
    {
        // A grid of nx by nz cells has (nx + 1) * (nz + 1) corners and two triangles, six indices,
        // per cell; 4 by 6 gives 35 vertices and 144 indices.
        var verts = new Vector3[(nx + 1) * (nz + 1)];
        var tris = new int[nx * nz * 6];

        for (int z = 0; z <= nz; z++)
            for (int x = 0; x <= nx; x++)
                verts[z * (nx + 1) + x] = new Vector3(((float)x / nx - 0.5f) * width, 0f, ((float)z / nz - 0.5f) * depth);

        int ti = 0;
        for (int z = 0; z < nz; z++)
            for (int x = 0; x < nx; x++)
            {
                int i = z * (nx + 1) + x;
                // j is the corner to the right, k the one a row further in z, l the one diagonally
                // across.
                int j = i + 1, k = i + nx + 1, l = k + 1;
                // Winding i, k, j then j, k, l makes the faces point up (+y) in Unity's clockwise
                // convention, so the surface is seen from above.
                tris[ti++] = i; tris[ti++] = k; tris[ti++] = j;
                tris[ti++] = j; tris[ti++] = k; tris[ti++] = l;
            }

        var mesh = new Mesh { name = "WavePlane" };
        // Meshes default to 16-bit indices, which stop at 65535 vertices; a long stretch of water
        // can pass that.
        if (verts.Length > 65000) mesh.indexFormat = IndexFormat.UInt32;
        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        // The shader lifts vertices off the flat plane, so the bounds are given 6 units of height
        // to keep the waves from being culled at the screen edge.
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(width, 6f, depth));
        return mesh;
    }

    // ------------------------------------------------------------------ cycle

    void Update()
    {
        float dt = Time.deltaTime;
        clock += dt;

        // Default timings make a 14 second cycle: 8 low, 1 rising, 4 high, 1 falling. A total of
        // zero would make Repeat return zero every frame.
        float cycle = lowTime + riseTime + highTime + fallTime;
        float t = Mathf.Repeat(clock, cycle);

        float target;
        if (t < lowTime) { Current = Phase.Low; target = lowLevel; }
        else if (t < lowTime + riseTime)
        {
            Current = Phase.Rising;
            // SmoothStep eases the start and end of the climb, so a 1 second rise is slowest at
            // both lines.
            target = Mathf.Lerp(lowLevel, highLevel, Mathf.SmoothStep(0f, 1f, (t - lowTime) / riseTime));
        }
        else if (t < lowTime + riseTime + highTime) { Current = Phase.High; target = highLevel; }
        else
        {
            Current = Phase.Falling;
            target = Mathf.Lerp(highLevel, lowLevel, Mathf.SmoothStep(0f, 1f, (t - lowTime - riseTime - highTime) / fallTime));
        }

        // The forced level replaces the cycle's target but still goes through MoveTowards below,
        // so a Kraken flood climbs at no more than maxRate.
        if (ForcedHigh) target = float.IsNaN(ForcedLevel) ? highLevel : ForcedLevel;
        // At 8 units a second, the default 5 unit gap from low to high takes at least 0.625
        // seconds, whatever the target.
        surface = Mathf.MoveTowards(surface, target, maxRate * dt);
        // The chop sits on top of the smoothed surface and is part of Level, so the drowning test
        // sees the ripple too.
        Level = surface + Mathf.Sin(Time.time * 1.7f) * chop;

        // Warning: foam and a sound before the water starts to climb.
        bool imminent = !ForcedHigh && t > lowTime - warning && t < lowTime;
        // Keeps the warning sound from playing every frame; with a 1 second window it plays once
        // per cycle.
        if (imminent && Time.time - lastWarnAt > 1.5f)
        {
            lastWarnAt = Time.time;
            GameAudio.Land();
        }

        if (sheet != null)
        {
            float centre = (left + right) * 0.5f;
            sheet.position = new Vector3(centre, Level - depth * 0.5f, 0f);
            foam.position = new Vector3(centre, Level, 0f);
            if (waves != null) waves.position = new Vector3(centre, Level + 0.02f, 0f);

            // The foam grows thicker and more opaque while the rise is imminent, then falls back.
            float foamAlpha = imminent ? 0.9f : 0.35f;
            foam.localScale = new Vector3(right - left, 0.12f + (imminent ? 0.18f : 0f), width + 0.3f);
            var foamRenderer = foam.GetComponent<Renderer>();
            // Only the foam's own copy: without a water material it wears the shared default.
            if (waterMaterial != null && foamRenderer != null && foamRenderer.sharedMaterial != null && foamRenderer.sharedMaterial.HasProperty("_BaseColor"))
                foamRenderer.sharedMaterial.SetColor("_BaseColor", new Color(foamColor.r, foamColor.g, foamColor.b, foamAlpha));
        }

        Drown();
    }

    /// <summary>
    /// Whoever is standing under the surface within the water's reach is handed to the drowning
    /// path rather than killed outright.
    /// </summary>
    void Drown()
    {
        var player = Player();
        if (player == null || player.IsDead) return;

        var at = player.transform.position;
        // A 1 unit margin beyond each edge, so a player at the very rim is still caught.
        if (at.x < left - 1f || at.x > right + 1f) return;
        // The player counts as under only once their position is 0.35 below Level.
        if (at.y + 0.35f > Level) return;          // still above the surface
        // Checked before the splash, so the splash and Drown happen once per drowning rather than
        // every frame.
        if (player.IsDrowning) return;

        Splash(new Vector3(at.x, Level, 0f));
        player.Drown(Level);
    }

    /// <summary>
    /// Spray thrown upward as the water takes someone, reusing the rubble script from the
    /// breakable walls.
    /// </summary>
    void Splash(Vector3 at)
    {
        for (int i = 0; i < 14; i++)
        {
            var drop = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            drop.name = "Spray";
            Destroy(drop.GetComponent<Collider>());
            drop.transform.position = at + new Vector3(Random.Range(-0.4f, 0.4f), 0.05f, Random.Range(-0.3f, 0.3f));
            float s = Random.Range(0.08f, 0.2f);
            drop.transform.localScale = Vector3.one * s;

            var look = drop.GetComponent<Renderer>();
            if (foam != null && foam.GetComponent<Renderer>() != null)
                look.sharedMaterial = foam.GetComponent<Renderer>().sharedMaterial;

            var body = drop.AddComponent<Rigidbody>();
            body.mass = 0.05f;
            body.linearDamping = 0.4f;
            float ang = Random.Range(0f, Mathf.PI * 2f);
            body.AddForce(new Vector3(Mathf.Cos(ang) * 1.2f, Random.Range(3f, 5f), Mathf.Sin(ang) * 0.6f - 0.6f), ForceMode.Impulse);
            // The rubble lifetime is what removes each drop; nothing else here destroys them.
            drop.AddComponent<BreakableWall.Rubble>().life = Random.Range(0.5f, 0.9f);
        }
        GameAudio.Land();
    }

    static PlayerController Player()
    {
        // Cached in a static shared by all tides; Unity's null test turns true once the player is
        // destroyed, so a new one is found after a reload.
        if (cached == null) cached = Object.FindAnyObjectByType<PlayerController>();
        return cached;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.3f, 0.7f, 1f, 0.5f);
        // Drawn at the high line, the worst case the level has to be built around.
        Gizmos.DrawWireCube(new Vector3((left + right) * 0.5f, highLevel - depth * 0.5f, 0f),
                            new Vector3(right - left, depth, width));
        Gizmos.color = new Color(0.3f, 0.7f, 1f, 0.9f);
        Gizmos.DrawLine(new Vector3(left, highLevel, 0f), new Vector3(right, highLevel, 0f));
    }
}
