using System.Collections;
using UnityEngine;

/// <summary>
/// The castle's Rapunzel window. Every so often she leans out over the road and
/// her braid unrolls down from the window, hangs for a while, then rolls back up
/// before she steps back in. While rolled up the braid is not drawn at all.
/// </summary>
public class RapunzelTower : MonoBehaviour
{
    [Header("Braid")]
    public Material hairMaterial;

    [Tooltip("Gold to swap in for the princess model's own hair materials.")]
    public Material headHairMaterial;

    [Header("Window")]
    [Tooltip("How far she steps forward, out of the window, when she appears.")]
    public float leanOut = 1.1f;

    public float stepTime = 0.9f;

    public float hairLength = 13f;
    public float hairWidth = 0.42f;

    [Tooltip("How far the braid's tip hangs out in front of her, in world units.")]
    public float drape = 2f;

    public Vector3 hairRoot = new Vector3(0f, 1.55f, -0.12f);

    public int segments = 48;

    [Header("Timing")]
    public Vector2 waitBetween = new Vector2(16f, 28f);
    public float unfurlTime = 2.4f;
    public float holdTime = 8f;
    public float furlTime = 1.6f;

    Vector3 home;
    Transform braid;
    MeshRenderer braidRenderer;
    MaterialPropertyBlock block;

    static readonly int UnfurlId = Shader.PropertyToID("_Unfurl");
    static readonly int WidthId = Shader.PropertyToID("_Width");
    static readonly int SeedId = Shader.PropertyToID("_Seed");
    static readonly int DrapeId = Shader.PropertyToID("_Drape");

    void Awake()
    {
        // Local position so the lean moves with the tower if the parent moves.
        home = transform.localPosition;

        // The model's sword does not belong in this scene, so it is hidden.
        var sword = transform.Find("Sword");
        if (sword != null) sword.gameObject.SetActive(false);

        if (headHairMaterial != null) GildHair();

        // The braid is built before any OnEnable, so GildHair has no braidRenderer yet; it is
        // added after the gilding, so its material is not touched.
        BuildBraid();
    }

    void OnEnable()
    {
        // Re-finds a braid child by name if the renderer reference was lost.
        if (braidRenderer == null)
        {
            var existing = transform.Find("Braid");
            if (existing != null)
            {
                braid = existing;
                braidRenderer = existing.GetComponent<MeshRenderer>();
            }
        }

        if (block == null) block = new MaterialPropertyBlock();

        // The loop restarts from home every time the object is re-enabled, since OnDisable drops
        // it mid-step.
        StartCoroutine(Loop());
    }

    void OnDisable() => StopAllCoroutines();

    /// <summary>
    /// Swaps the model's own hair materials ("P_Hair...") for the gold one, so her
    /// head matches the braid.
    /// </summary>
    void GildHair()
    {
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            if (r == braidRenderer) continue;

            // Edits a copy of the shared array and writes it back only if something changed, so
            // untouched renderers keep their material set.
            var mats = r.sharedMaterials;
            var touched = false;
            for (var i = 0; i < mats.Length; i++)
            {
                if (mats[i] == null || !mats[i].name.StartsWith("P_Hair")) continue;
                mats[i] = headHairMaterial;
                touched = true;
            }

            if (touched) r.sharedMaterials = mats;
        }
    }

    void BuildBraid()
    {
        // At least two rows so the strip always has a middle.
        int rows = Mathf.Max(2, segments);
        var vertices = new Vector3[(rows + 1) * 2];
        var uvs = new Vector2[(rows + 1) * 2];
        var triangles = new int[rows * 6];

        for (var i = 0; i <= rows; i++)
        {
            float t = (float)i / rows;

            // Both edge vertices sit on the centre line; the shader must spread them using the U
            // of ±0.5 and _Width, or the strip has no area.
            vertices[i * 2]     = new Vector3(0f, -t, 0f);
            vertices[i * 2 + 1] = new Vector3(0f, -t, 0f);

            // V runs 0 at the root to 1 at the tip; the mesh spans 0 to −1 in Y and the
            // transform's scale gives it hairLength.
            uvs[i * 2]     = new Vector2(-0.5f, t);
            uvs[i * 2 + 1] = new Vector2(0.5f, t);
        }

        for (var i = 0; i < rows; i++)
        {
            // Each row adds a quad from two triangles over vertices a, b (this row) and c, d (next
            // row).
            int a = i * 2, b = a + 1, c = a + 2, d = a + 3;
            triangles[i * 6] = a;
            triangles[i * 6 + 1] = c;
            triangles[i * 6 + 2] = b;
            triangles[i * 6 + 3] = b;
            triangles[i * 6 + 4] = c;
            triangles[i * 6 + 5] = d;
        }

        var mesh = new Mesh { name = "Braid" };
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        // Bounds set by hand, wider than the flat strip and deeper by the drape, so the shader's
        // sag and drape are not culled.
        mesh.bounds = new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(3f, 1.2f, 3f + 2f * drape));

        var braidObject = new GameObject("Braid");
        braidObject.transform.SetParent(transform, false);
        braidObject.transform.localPosition = hairRoot;
        // Scaled rather than authored in metres, so the shader's sag and curl stay in
        // proportion whatever length is tried.
        braidObject.transform.localScale = new Vector3(1f, hairLength, 1f);

        braidObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        braidRenderer = braidObject.AddComponent<MeshRenderer>();
        braidRenderer.sharedMaterial = hairMaterial;
        braidRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        braid = braidObject.transform;

        block = new MaterialPropertyBlock();
        block.SetFloat(WidthId, hairWidth);
        block.SetFloat(DrapeId, drape);
        // A per-instance seed so separate towers do not move in step.
        block.SetFloat(SeedId, Random.value * 10f);
        braidRenderer.SetPropertyBlock(block);

        SetUnfurl(0f);
    }

    void SetUnfurl(float k)
    {
        if (braidRenderer == null) return;

        if (block == null) block = new MaterialPropertyBlock();
        braidRenderer.GetPropertyBlock(block);
        block.SetFloat(UnfurlId, k);
        braidRenderer.SetPropertyBlock(block);

        // Hidden entirely when almost fully rolled, so a fully furled braid draws nothing.
        braidRenderer.enabled = k > 0.001f;
    }

    IEnumerator Loop()
    {
        transform.localPosition = home;
        SetUnfurl(0f);

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(waitBetween.x, waitBetween.y));

            // Lean out over the road, then let the hair go.
            yield return Move(home, home + transform.parent.InverseTransformDirection(transform.forward) * leanOut, stepTime);

            float t = 0f;
            while (t < unfurlTime)
            {
                SetUnfurl(Mathf.SmoothStep(0f, 1f, t / unfurlTime));
                yield return null;
                t += Time.deltaTime;
            }
            // Set exactly to the end value, since the timed loop stops short of it.
            SetUnfurl(1f);

            yield return new WaitForSeconds(holdTime);

            t = 0f;
            while (t < furlTime)
            {
                SetUnfurl(1f - Mathf.SmoothStep(0f, 1f, t / furlTime));
                yield return null;
                t += Time.deltaTime;
            }
            SetUnfurl(0f);

            // Starts from wherever she is, so the return stays smooth even if the lean was cut
            // short.
            yield return Move(transform.localPosition, home, stepTime);
        }
    }

    IEnumerator Move(Vector3 from, Vector3 to, float time)
    {
        float t = 0f;
        while (t < time)
        {
            transform.localPosition = Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t / time));
            yield return null;
            t += Time.deltaTime;
        }
        transform.localPosition = to;
    }
}
