using UnityEngine;

// A handful of little hearts leave the sign, rise, shrink and wander sideways in a staggered pop.
//
// Each one is a card, the animation is its scale, tilt and motion rather than any per frame vertex work.
public class HeartBurst : MonoBehaviour
{
    static readonly int ProgressId = Shader.PropertyToID("_Progress");

    [Tooltip("Must be a project asset, otherwise the shader is stripped from device builds.")]
    public Material heartMaterial;

    public int count = 14;
    public float duration = 2.2f;
    public float riseSpeed = 1.5f;
    public float spread = 0.55f;
    public float sway = 0.5f;
    public Vector2 sizeRange = new Vector2(0.22f, 0.5f);

    [Tooltip("Seconds between each heart appearing, so they pop out in a trickle.")]
    public float stagger = 0.07f;

    /// <summary>
    /// One quad is shared by every heart and by every burst, and is built on first use.
    /// </summary>
    static Mesh quad;

    public void Play(Vector3 at)
    {
        // Without the material there is nothing to draw, so the whole effect stands down rather than spawning invisible objects.
        if (heartMaterial == null) return;

        for (int index = 0; index < count; index++)
        {
            var heart = new GameObject("Heart");
            // The small negative Z shift moves each heart slightly towards negative Z of the burst
            // point.
            heart.transform.position = at + new Vector3(
                Random.Range(-spread, spread),
                Random.Range(-0.15f, 0.35f),
                -0.25f);

            float size = Random.Range(sizeRange.x, sizeRange.y);
            heart.transform.localScale = Vector3.one * size;

            heart.AddComponent<MeshFilter>().sharedMesh = Quad();

            var renderer = heart.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = heartMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            var floater = heart.AddComponent<Floater>();
            floater.life = duration * Random.Range(0.8f, 1.2f);
            floater.rise = riseSpeed * Random.Range(0.7f, 1.3f);
            floater.sway = sway * Random.Range(0.5f, 1.5f);
            floater.phase = Random.Range(0f, 6.28f);
            // Each heart appears stagger seconds after the one before, so with 14 hearts and 0.07
            // the last one shows up about 0.91 seconds in.
            floater.delay = index * stagger;
            floater.spin = Random.Range(-35f, 35f);
        }
    }

    static Mesh Quad()
    {
        if (quad != null) return quad;

        quad = new Mesh { name = "HeartQuad" };
        quad.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0f),
            new Vector3(0.5f, -0.5f, 0f),
            new Vector3(-0.5f, 0.5f, 0f),
            new Vector3(0.5f, 0.5f, 0f),
        };
        quad.uv = new[]
        {
            new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(0f, 1f), new Vector2(1f, 1f),
        };
        // Indices match the grass fleck's winding; normals are recalculated from it.
        quad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        quad.RecalculateNormals();
        quad.RecalculateBounds();
        return quad;
    }

    public class Floater : MonoBehaviour
    {
        public float life = 2f;
        public float rise = 1.5f;
        public float sway = 0.5f;
        public float phase;
        public float delay;
        public float spin;

        float born;
        Vector3 start;
        Renderer rend;
        MaterialPropertyBlock block;
        /// <summary>
        /// Read in Awake, which AddComponent runs right away, so this is the heart's scale before
        /// Play sets its size.
        /// </summary>
        float baseSize = -1f;

        /// <summary>
        /// AddComponent calls Awake before Play sets the heart's size, so baseSize captures the
        /// scale from before sizing, not the random size.
        /// </summary>
        void Awake() => baseSize = transform.localScale.x;

        void Start()
        {
            // Born here, not in Play.
            born = Time.time;
            start = transform.position;
            rend = GetComponent<Renderer>();
            block = new MaterialPropertyBlock();

            // Hidden until its delay has passed and Update draws it at its proper size.
            rend.enabled = false;
        }

        void Update()
        {
            float age = Time.time - born - delay;
            // While still delayed the heart stays hidden and doesn't move. Its lifetime counts
            // from the end of the delay.
            if (age < 0f) return;
            if (!rend.enabled) rend.enabled = true;

            float t = age / Mathf.Max(0.01f, life);
            // A heart lives for life seconds after its delay before it destroys itself.
            if (t >= 1f) { Destroy(gameObject); return; }

            // Rise one way and wander side to side as it does.
            transform.position = start + new Vector3(Mathf.Sin(age * 2.4f + phase) * sway, rise * age, 0f);

            // Billboarded towards the camera.
            var camera = Camera.main;
            if (camera != null)
                transform.rotation = Quaternion.LookRotation(transform.position - camera.transform.position);

            transform.Rotate(0f, 0f, Mathf.Sin(age * 2f + phase) * spin, Space.Self);

            // Punched up quickly and then let back off.
            float size = t < 0.15f ? Mathf.SmoothStep(0f, 1f, t / 0.15f) : 1f - Mathf.SmoothStep(0f, 1f, Mathf.Max(0f, (t - 0.6f) / 0.4f)) * 0.35f;
            transform.localScale = Vector3.one * (size * baseSize);

            rend.GetPropertyBlock(block);
            // A property block sets the progress per heart while every heart shares one material.
            block.SetFloat(ProgressId, t);
            rend.SetPropertyBlock(block);
        }
    }
}
