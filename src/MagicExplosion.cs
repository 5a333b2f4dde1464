using UnityEngine;

/// <summary>
/// A still burst that forms around a point and then drains away in place. Every renderer is
/// clock-driven: `_UseClock` switches the shader to absolute time, and `_SpawnTime` is the shader's
/// clock at the moment of birth.
///
/// Arm() writes those per-instance values and scales up the children.
/// </summary>
public class MagicExplosion : MonoBehaviour
{
    [Header("Timing")]
    public float duration = 0.4f;

    [Header("Scale")]
    public float startScale = 0.8f;
    public float endScale   = 3.4f;
    [Tooltip("Higher values snap outward faster and then ease off.")]
    public float scaleEase  = 0.45f;

    [Header("Spin")]
    public float randomRoll = 180f;

    [Header("Light Flash")]
    public Light flashLight;
    public float lightIntensity = 14f;
    public float lightRange = 7f;
    [Range(0.05f, 1f), Tooltip("Fraction of the effect's life the light is still lit for.")]
    public float lightFalloff = 0.45f;

    /// <summary>
    /// Property IDs are looked up once, so per-instance writes avoid string hashing.
    /// </summary>
    static readonly int UseClockId   = Shader.PropertyToID("_UseClock");
    static readonly int SpawnTimeId  = Shader.PropertyToID("_SpawnTime");
    static readonly int DurationId   = Shader.PropertyToID("_Duration");
    static readonly int StartScaleId = Shader.PropertyToID("_StartScale");
    static readonly int EndScaleId   = Shader.PropertyToID("_EndScale");
    static readonly int ScaleEaseId  = Shader.PropertyToID("_ScaleEase");
    static readonly int RollId       = Shader.PropertyToID("_Roll");
    static readonly int SeedId       = Shader.PropertyToID("_Seed");

    Renderer[] renderers;
    MaterialPropertyBlock block;
    float startTime;
    float roll;

    void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
        block     = new MaterialPropertyBlock();

        // The birth time is taken in Awake so Arm, called later, can work out how far the effect
        // already is.
        startTime = Time.time;
        roll      = Random.Range(-randomRoll, randomRoll);

        if (flashLight == null) flashLight = GetComponentInChildren<Light>();
        if (flashLight != null)
        {
            flashLight.range     = lightRange;
            flashLight.intensity = lightIntensity;
        }
    }

    void Start()
    {
        Arm();

        float life = duration;
        foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            var m = ps.main;
            // The object lives as long as the longest particle system, duration plus its longest
            // particle life, if that exceeds the burst's duration.
            life = Mathf.Max(life, m.duration + m.startLifetime.constantMax);
        }
        // The extra 0.1 s lets the last frame draw before removal.
        Destroy(gameObject, life + 0.1f);
    }

    /// <summary>
    /// Writes the per-instance shader values to every non-particle renderer. It then scales the children by
    /// the midpoint between the start and end scale.
    ///
    /// _SpawnTime carries the effect's own time base in. An instance armed partway through its life
    /// therefore picks up where its animation stands.
    /// </summary>
    public void Arm()
    {
        float seed = Random.value * 100f;
        foreach (var r in renderers)
        {
            // Particle renderers are skipped and keep their own materials.
            if (r == null || r is ParticleSystemRenderer) continue;
            r.GetPropertyBlock(block);
            block.SetFloat(UseClockId,   1f);
            // This converts the birth moment from Time.time to the shader's level clock: born 0.1
            // s ago gives timeSinceLevelLoad minus 0.1.
            block.SetFloat(SpawnTimeId,  Time.timeSinceLevelLoad - (Time.time - startTime));
            block.SetFloat(DurationId,   Mathf.Max(0.01f, duration));
            block.SetFloat(StartScaleId, startScale);
            block.SetFloat(EndScaleId,   endScale);
            block.SetFloat(ScaleEaseId,  scaleEase);
            block.SetFloat(RollId,       roll);
            block.SetFloat(SeedId,       seed);
            r.SetPropertyBlock(block);
        }

        float grown = Mathf.Lerp(startScale, endScale, 0.5f);
        // Each call multiplies the children's scale again, so calling Arm twice compounds it; with
        // the defaults each call scales by 2.1.
        foreach (Transform t in transform) t.localScale *= grown;
    }

    void Update()
    {
        float age = Mathf.Clamp01((Time.time - startTime) / Mathf.Max(0.01f, duration));

        if (flashLight != null)
        {
            // The light is gone after lightFalloff of the life: with 0.4 s and 0.45 it goes out at
            // 0.18 s, dimming on a squared curve.
            float k = Mathf.Clamp01(age / Mathf.Max(lightFalloff, 0.001f));
            flashLight.intensity = lightIntensity * (1f - k) * (1f - k);
            // Disabling the light once faint avoids paying for an invisible one.
            flashLight.enabled = flashLight.intensity > 0.01f;
        }
    }
}
