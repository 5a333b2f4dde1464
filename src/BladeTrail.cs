using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The slash you can actually see. While a swing is active this lays a ribbon of geometry between the
/// blade's root and its tip, each sample fading out over its lifetime.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BladeTrail : MonoBehaviour
{
    [Header("Blade")]
    public Transform bladeBase;
    public Transform bladeTip;

    [Header("Trail")]
    [Tooltip("Seconds a piece of the ribbon survives after it is laid down.")]
    public float lifetime = 0.24f;

    [Tooltip("Minimum blade travel before another sample is recorded.")]
    public float minSampleDistance = 0.03f;
    /// <summary>
    /// Caps the ribbon at this many samples, dropping the oldest first.
    /// </summary>
    public int maxSegments = 48;

    private readonly List<Sample> samples = new List<Sample>();
    private readonly List<Vector3> vertices = new List<Vector3>();
    private readonly List<Vector2> uvs = new List<Vector2>();
    private readonly List<int> indices = new List<int>();

    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private bool emitting;

    public bool IsEmitting => emitting;

    private void Awake()
    {
        mesh = new Mesh { name = "BladeTrail" };
        mesh.MarkDynamic();
        GetComponent<MeshFilter>().sharedMesh = mesh;
        meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.enabled = false;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
    }

    /// <summary>Starts or stops laying the ribbon; a fresh start forgets the old samples.</summary>
    public void SetEmitting(bool value)
    {
        // Without the clear the new swing would join the last pose of the old one with a long
        // quad.
        if (value && !emitting) samples.Clear();
        emitting = value;
    }

    private void LateUpdate()
    {
        if (bladeBase == null || bladeTip == null) { meshRenderer.enabled = false; return; }

        // Expiry and rebuild still run when not emitting, so the ribbon fades out after the swing.
        if (emitting) RecordSample();
        DropExpired();
        Rebuild();
    }

    private void RecordSample()
    {
        Vector3 hilt = bladeBase.position;
        Vector3 tip = bladeTip.position;

        if (samples.Count > 0)
        {
            Sample last = samples[samples.Count - 1];
            Vector3 moved = tip - last.tip;
            // A pose that barely changed would lay a ribbon of near-zero width along the blade.
            if (moved.sqrMagnitude < minSampleDistance * minSampleDistance
                && (hilt - last.hilt).sqrMagnitude < minSampleDistance * minSampleDistance)
                return;
        }

        samples.Add(new Sample { hilt = hilt, tip = tip, time = Time.time });
        // RemoveAt(0) keeps the list oldest first, which DropExpired relies on.
        if (samples.Count > maxSegments) samples.RemoveAt(0);
    }

    private void DropExpired()
    {
        float cutoff = Time.time - lifetime;
        int drop = 0;
        while (drop < samples.Count && samples[drop].time < cutoff) drop++;
        if (drop > 0) samples.RemoveRange(0, drop);
    }

    private void Rebuild()
    {
        // A quad needs two samples; with fewer the mesh is emptied and hidden.
        if (samples.Count < 2)
        {
            meshRenderer.enabled = false;
            mesh.Clear();
            return;
        }

        vertices.Clear();
        uvs.Clear();
        indices.Clear();

        // Newest sample first; the U coordinate carries each sample's age.
        for (int i = samples.Count - 1; i >= 0; i--)
        {
            Sample s = samples[i];
            // Stored in world space and converted at build time, so the ribbon stays where the
            // blade was even as this object moves.
            vertices.Add(transform.InverseTransformPoint(s.hilt));
            vertices.Add(transform.InverseTransformPoint(s.tip));

            // Age runs 0 for newest to 1 at lifetime; the floor avoids dividing by zero when
            // lifetime is 0.
            float age = Mathf.Clamp01((Time.time - s.time) / Mathf.Max(0.0001f, lifetime));
            uvs.Add(new Vector2(age, 0f));
            uvs.Add(new Vector2(age, 1f));
        }

        int segments = samples.Count - 1;
        for (int i = 0; i < segments; i++)
        {
            // Vertex pairs are hilt/tip, so quad i uses 2i..2i+3 as two triangles; 5 samples give
            // 4 quads, 24 indices.
            int a = i * 2;
            indices.Add(a);
            indices.Add(a + 1);
            indices.Add(a + 2);
            indices.Add(a + 1);
            indices.Add(a + 3);
            indices.Add(a + 2);
        }

        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(indices, 0);
        // Recalculated rather than left default so the renderer's culling follows the ribbon and it
        // does not pop in and out at the edge of the view.
        mesh.RecalculateBounds();

        meshRenderer.enabled = true;
    }

    private struct Sample
    {
        public Vector3 hilt;
        public Vector3 tip;
        public float time;
    }
}
