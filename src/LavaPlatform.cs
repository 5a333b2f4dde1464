using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A slab of rock that glows like a forge, so the knight sees at a glance what will burn him.
///
/// The surface is read two ways: a flame sheet standing on top for the tongues that leap above the
/// rock, plus a point light for the warm pool they throw. With no flames the slab only glows.
///
/// Renderers around it that share its material are found at Awake, so their glow follows this one.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class LavaPlatform : MonoBehaviour
{
    [Header("Burning")] [Tooltip("How long the knight can stand on it before the first burn.")]
    public float graceTime = 1.1f;
    [Tooltip("Seconds between burns while he stays on it.")]
    public float burnInterval = 1.2f;
    public float burnDamage = 1f;

    [Tooltip("How fast the heat he has taken bleeds away once he steps off, as a share of the time it took to gather.")]
    public float coolRate = 0.5f;

    [Header("Heat Cycle")]
    [Tooltip("Off: always molten. On: it breathes, and only burns while it glows.")]
    public bool cycles = false;
    public float cyclePeriod = 4f;
    [Range(0f, 1f)] public float hotShare = 0.55f;
    [Tooltip("How cool it gets at the bottom of a cycle. Even cold rock keeps an ember or two.")]
    [Range(0f, 1f)] public float coolHeat = 0.12f;
    public float cyclePhase = 0f;

    /// <summary>0..1, where the seam is at: 0 a dull dark ember, 1 white heat.</summary>
    public float Heat { get; private set; } = 1f;

    [Header("Look")]
    [Tooltip("Embers that drift up off the surface. Zero for none.")]
    public float embersPerSecond = 2.5f;
    public Color emberColor = new Color(1f, 0.45f, 0.1f, 1f);
    [Tooltip("Flames standing on the surface. Zero for a platform that only glows.")]
    public int flames = 9;
    public float flameHeight = 1.1f;
    [Tooltip("A light of its own, so the fire throws its colour onto whatever stands in it.")]
    public bool castsLight = true;

    private static readonly int HeatId = Shader.PropertyToID("_Heat");
    private Renderer rend;
    private Renderer[] surfaces;
    private FireSheet fire;
    private Light fireLight;
    private float lightSeed;
    private MaterialPropertyBlock block;
    private Collider box;
    private float standing;
    private float nextBurn;
    private float emberDue;

    private void Awake()
    {
        rend = GetComponent<Renderer>();
        box = GetComponent<Collider>();
        block = new MaterialPropertyBlock();
        var found = new List<Renderer>();
        found.Add(rend);
        var mat = rend.sharedMaterial;
        if (mat != null)
        {
            var b = rend.bounds;
            b.Expand(new Vector3(0.4f, 0.8f, 0.4f));
            // Only renderers sharing this exact material whose centre falls inside this slab's
            // bounds do join. The bounds are grown by 0.4 across and 0.8 vertically, so adjoining
            // tiles of one row pulse together. This walks every renderer in the scene once.
            foreach (var r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
                if (r != rend && r.sharedMaterial == mat && b.Contains(r.bounds.center)
                    && r.GetComponent<LavaPlatform>() == null)   // a slab of its own keeps its own glow
                    found.Add(r);
        }
        surfaces = found.ToArray();

        // Where the surface actually is, across the whole line, and where the flames should stand on it.
        var bounds = rend.bounds;
        foreach (var r in surfaces)
            if (r != null) bounds.Encapsulate(r.bounds);

        if (flames > 0)
        {
            // The flames sit 0.02 below the top of the merged row, spread over 92% of its width
            // and 55% of its depth.
            Vector3 spot = new Vector3(bounds.center.x, bounds.max.y - 0.02f, bounds.center.z);
            fire = FireSheet.Build(transform, spot,
                width: bounds.size.x * 0.92f, depth: bounds.size.z * 0.55f,
                count: flames, height: flameHeight);
        }

        if (castsLight)
        {
            var go = new GameObject("FireLight");
            go.transform.SetParent(transform, true);
            go.transform.position = new Vector3(bounds.center.x, bounds.max.y + 0.5f, bounds.center.z);
            fireLight = go.AddComponent<Light>();
            fireLight.type = LightType.Point;
            fireLight.color = new Color(1f, 0.55f, 0.2f);
            // The light reaches at least 4 units and widens with a long row.
            fireLight.range = Mathf.Max(4f, bounds.size.x);
            fireLight.shadows = LightShadows.None;
        }
        lightSeed = Random.value * 10f;
    }

    private void Update()
    {
        if (block == null || surfaces == null) Awake();   // in case something disabled Awake order
        UpdateHeat();
        Burn();
        Embers();
    }

    /// <summary>The glow tracks Heat; so does the flame sheet and the light beside it.</summary>
    private void UpdateHeat()
    {
        if (cycles)
        {
            // t is the position inside the cycle, 0..1, and the period is floored at 0.2 s. With
            // period 4 and phase 0, Time.time 5 gives t = 0.25.
            float t = Mathf.Repeat((Time.time + cyclePhase) / Mathf.Max(0.2f, cyclePeriod), 1f);
            // A short ramp either side of the hot share: it climbs over a breath, holds, then cools.
            float edge = Mathf.Min(0.18f, hotShare * 0.5f);
            float up = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, edge, t));
            float down = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(hotShare - edge, hotShare, t));
            // up * down is 1 only on the plateau, so in cycle mode Heat never drops below
            // coolHeat.
            Heat = Mathf.Lerp(coolHeat, 1f, up * down);
        }
        else
        {
            // Without cycling, Heat swings between 0.72 and 1, so it stays above the 0.45 burn
            // threshold. The x offset keeps neighbouring slabs out of step.
            Heat = 0.86f + 0.14f * Mathf.Sin(Time.time * 0.8f + transform.position.x);
        }

        foreach (var r in surfaces)
        {
            if (r == null) continue;
            // Reading the block first keeps whatever else the renderer's block holds, and only
            // _Heat is overwritten. The shared material itself is left untouched.
            r.GetPropertyBlock(block);
            block.SetFloat(HeatId, Heat);
            r.SetPropertyBlock(block);
        }

        if (fire != null) fire.SetHeat(Heat);
        if (fireLight != null)
        {
            // A slow flicker, scaled to the heat so a cooled lip goes dark.
            float flicker = 0.75f + 0.25f * Mathf.Sin(Time.time * 9f + lightSeed)
                          * Mathf.Sin(Time.time * 3.7f + lightSeed * 2f);
            fireLight.intensity = 2.2f * Heat * flicker;
            // The light only goes out when Heat is at or below 0.05, which in cycle mode needs
            // coolHeat set that low.
            fireLight.enabled = Heat > 0.05f;
        }
    }

    /// <summary>
    /// Standing on it long enough is what burns. Stepping off cools him gradually, so hopping along
    /// a row of these never accumulates into anything.
    /// </summary>
    private void Burn()
    {
        PlayerController pc = Standing();
        // A cooled slab counts as stepped off, so the gathered heat drains during the cool part of
        // a cycle.
        if (pc != null && Heat > 0.45f)
        {
            standing += Time.deltaTime;
            // nextBurn starts at 0, so the first burn lands the moment grace runs out. After that
            // a burn comes every burnInterval while he stays.
            if (standing >= graceTime && Time.time >= nextBurn)
            {
                Health h = pc.GetComponent<Health>();
                if (h != null && !h.IsDead)
                {
                    h.TakeDamage(burnDamage, transform.position, DamageKind.Physical);
                    pc.Knockback(new Vector2(0f, 4.5f), 0.05f);
                    Scald(pc.transform.position);
                }
                // This is set even when no living Health was found, so the burn check runs at most
                // once per interval.
                nextBurn = Time.time + burnInterval;
            }
            else if (standing > graceTime * 0.45f && Random.value < Time.deltaTime * 8f)
            {
                Scald(pc.transform.position, 1);   // the smoke while he is still in it
            }
        }
        else
        {
            // With coolRate 0.5, one second on the slab takes two seconds off it to clear.
            standing = Mathf.Max(0f, standing - Time.deltaTime * coolRate);
        }
    }

    /// <summary>The grounded player whose feet are on this slab, or null.</summary>
    private PlayerController Standing()
    {
        // With no collider on this object, nobody is ever found and the slab never burns.
        if (box == null) return null;
        Bounds b = box.bounds;
        // The probe has the collider's width and depth and runs from 0.05 below its top to 1.05
        // above it. It checks all layers and ignores triggers. A player in the air is skipped, so
        // a jump stops the count.
        var p = b.center + Vector3.up * (b.extents.y + 0.5f);
        var half = new Vector3(b.extents.x, 0.55f, b.extents.z);
        foreach (var c in Physics.OverlapBox(p, half, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore))
        {
            var pc = c.GetComponentInParent<PlayerController>();
            if (pc != null && pc.IsGrounded) return pc;
        }
        return null;
    }

    /// <summary>Smoke and sparks off a burn, so he can see he was hit.</summary>
    private void Scald(Vector3 at, int count = 6)
    {
        for (int i = 0; i < count; i++)
        {
            // Scald embers are smaller, rise faster and die sooner than the idle drift.
            var sp = Ember(at + new Vector3(Random.Range(-0.3f, 0.3f), 0.1f, Random.Range(-0.2f, 0.2f)), 0.12f);
            sp.rise = Random.Range(1.6f, 3.2f);
            sp.life = Random.Range(0.35f, 0.7f);
        }
    }

    /// <summary>
    /// Little embers drifting up off the surface. Each is a small sphere that floats up and shrinks
    /// away over a second or so.
    /// </summary>
    private void Embers()
    {
        if (embersPerSecond <= 0f || Heat < 0.4f) return;
        // At 2.5 per second and Heat 1, one ember every 0.4 s. At Heat 0.5, one every 0.8 s. Below
        // Heat 0.4 nothing spawns and the countdown pauses.
        emberDue -= Time.deltaTime * embersPerSecond * Heat;
        if (emberDue > 0f) return;
        emberDue = 1f;

        // This uses only this slab's own bounds, not the merged row.
        var b = rend.bounds;
        float x = Random.Range(b.min.x, b.max.x);
        // z ends up within the middle 40% of the slab's depth.
        float z = Random.Range(b.min.z, b.max.z) * 0.4f + b.center.z * 0.6f;   // bias toward the front
        var sp = Ember(new Vector3(x, b.max.y + 0.05f, z), Random.Range(0.07f, 0.14f));
        sp.rise = Random.Range(0.7f, 1.6f);
        sp.life = Random.Range(0.8f, 1.6f);
    }

    private Rising Ember(Vector3 at, float size)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = "Ember";
        // The sphere's collider is removed so embers take no part in physics or in the standing
        // probe.
        Destroy(go.GetComponent<Collider>());
        go.transform.position = at;
        go.transform.localScale = Vector3.one * size;
        var r = go.GetComponent<Renderer>();
        // Every ember from every slab shares one material. Per-ember variation goes through the
        // property block instead.
        r.sharedMaterial = EmberMaterial();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        var block = new MaterialPropertyBlock();
        block.SetFloat("_InstSeed", Random.value * 10f);
        r.SetPropertyBlock(block);
        return go.AddComponent<Rising>();
    }

    private static Material emberMaterial;
    private static Material EmberMaterial()
    {
        // The material is built once and kept statically. The HasProperty checks cover the unlit
        // fallback, which lacks those properties.
        if (emberMaterial != null) return emberMaterial;
        var soul = Shader.Find("Platformer/Soul");   // the soul shader, with a plain unlit one as the fallback
        emberMaterial = soul != null
            ? new Material(soul) { name = "M_LavaEmber" }
            : new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = "M_LavaEmber" };
        if (soul != null) emberMaterial.enableInstancing = true;
        if (emberMaterial.HasProperty("_CoreColor")) emberMaterial.SetColor("_CoreColor", new Color(1f, 0.9f, 0.5f, 1f));
        if (emberMaterial.HasProperty("_EdgeColor")) emberMaterial.SetColor("_EdgeColor", new Color(1f, 0.3f, 0.05f, 1f));
        if (emberMaterial.HasProperty("_Intensity")) emberMaterial.SetFloat("_Intensity", 1.8f);
        if (emberMaterial.HasProperty("_Rise")) emberMaterial.SetFloat("_Rise", 2.6f);
        return emberMaterial;
    }

    /// <summary>Floats up a little way and goes out, so the surface smokes instead of going dark.</summary>
    public class Rising : MonoBehaviour
    {
        public float rise = 1.2f;
        public float life = 1.2f;
        private float born;
        private Vector3 scale;
        private float drift;

        private void Start()
        {
            born = Time.time;
            scale = transform.localScale;
            drift = Random.Range(-0.6f, 0.6f);
        }

        private void Update()
        {
            // t runs 0..1 over the ember's life. Scale follows 1 - t², so at half life it is 75%
            // of its starting size.
            float t = (Time.time - born) / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            // Each ember sways by up to its own drift of ±0.6. born * 9 keeps neighbouring embers
            // out of phase.
            transform.position += new Vector3(Mathf.Sin(Time.time * 3f + born * 9f) * drift, rise, 0f) * Time.deltaTime;
            transform.localScale = scale * (1f - t * t);
        }
    }
}
