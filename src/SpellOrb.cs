using UnityEngine;

/// <summary>
/// The crystal spell's cast, as seen: an orb of light that swells out of him and is gone,
/// with the screen wave thrown from the same point.
///
/// A sight only: CrystalSpell has already done the hitting by the time the orb appears.
/// </summary>
public static class SpellOrb
{
    static readonly int IntensityId = Shader.PropertyToID("_Intensity");
    static readonly Color OrbColor = new Color(0.55f, 0.85f, 1f, 1f);

    static Material material;

    /// <summary>Throws the orb, and the wave over the screen, at the point of the cast.</summary>
    public static void Spawn(Vector3 at)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = "SpellOrb";
        // Light, not a body: nothing may stand on it or be pushed by it.
        Object.Destroy(go.GetComponent<Collider>());
        go.transform.position = at;
        go.transform.localScale = Vector3.zero;

        var r = go.GetComponent<Renderer>();
        r.sharedMaterial = OrbMaterial();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var light = go.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = OrbColor;
        light.range = 7f;
        light.intensity = 4f;
        light.shadows = LightShadows.None;

        go.AddComponent<Swell>();

        SpellScreenFx.Play(at);
    }

    static Material OrbMaterial()
    {
        // Built once and shared; the soul shader, with a plain unlit one as the fallback.
        if (material != null) return material;
        var soul = Shader.Find("Platformer/Soul");
        material = soul != null
            ? new Material(soul) { name = "M_SpellOrb" }
            : new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = "M_SpellOrb" };
        if (material.HasProperty("_CoreColor")) material.SetColor("_CoreColor", new Color(0.9f, 0.97f, 1f, 1f));
        if (material.HasProperty("_EdgeColor")) material.SetColor("_EdgeColor", OrbColor);
        if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", OrbColor);
        if (material.HasProperty(IntensityId)) material.SetFloat(IntensityId, 3f);
        if (material.HasProperty("_Rise")) material.SetFloat("_Rise", 0f);
        return material;
    }

    /// <summary>Swells quickly, then thins out and is gone.</summary>
    public class Swell : MonoBehaviour
    {
        [Tooltip("Seconds from the cast until the orb is gone.")]
        public float life = 0.45f;
        [Tooltip("Widest the orb grows, in world units across.")]
        public float size = 3f;

        float age;
        Renderer rend;
        Light glow;
        MaterialPropertyBlock block;

        void Awake()
        {
            rend = GetComponent<Renderer>();
            glow = GetComponent<Light>();
            block = new MaterialPropertyBlock();
        }

        void Update()
        {
            age += Time.deltaTime;
            float t = age / Mathf.Max(0.01f, life);
            if (t >= 1f) { Destroy(gameObject); return; }

            // Most of the growth comes in the first third, then it fades where it stands.
            transform.localScale = Vector3.one * (size * Mathf.SmoothStep(0f, 1f, Mathf.Min(1f, t * 3f)));
            float left = 1f - t;
            block.SetFloat(IntensityId, 3f * left);
            rend.SetPropertyBlock(block);
            if (glow != null) glow.intensity = 4f * left;
        }
    }
}
