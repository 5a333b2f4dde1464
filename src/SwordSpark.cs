using UnityEngine;

/// <summary>
/// The weapon kindles after he takes crystals.
///
/// Rather than a pop-up, this colours the weapon that is in his hand: a crystal
/// shell cloned over the weapon's own mesh, with soft sparks around it. The weapon
/// is found in the hand slot, so it follows whichever one is drawn.
///
/// Reads from CrystalCounter.Changed and draws its own glow.
/// </summary>
public class SwordSpark : MonoBehaviour
{
    [Tooltip("Where the weapon hangs. Found by name when left empty.")]
    public Transform weaponSlot;

    [Tooltip("How long the surge from a fresh crystal takes to settle back.")]
    public float duration = 1.6f;

    [Tooltip("How fast the surge comes up. The settle takes the rest of the time.")]
    public float attack = 0.08f;

    [Tooltip("What the weapon keeps burning at while he is carrying crystals. Zero for a flash only."), Range(0f, 1f)]
    public float carryCharge = 0.34f;

    public Color arcColor = new Color(0.55f, 0.85f, 1f, 1f);

    [Header("Sparks")]
    [Tooltip("Big soft motes orbiting the weapon. A few large ones read from across the level and cost far less than a busy shader would.")]
    public bool emitSparks = true;
    public int sparkCount = 16;

    [Tooltip("How big a mote is against how thick the weapon is.")]
    public float sparkSize = 1.1f;

    [Tooltip("How far past the weapon's own outline they are sown.")]
    public float sparkSpread = 1.25f;

    static readonly int ChargeId = Shader.PropertyToID("_Charge");

    Renderer source;
    Renderer shell;
    ParticleSystem sparks;
    MaterialPropertyBlock block;

    float charge;
    float age;
    int   lastCount;
    bool  running;

    void Awake()
    {
        // One property block is reused for every frame's charge update, so nothing is allocated
        // per frame.
        block = new MaterialPropertyBlock();
        if (weaponSlot == null)
            weaponSlot = FindSlot(transform);
        // The count at start is the baseline, so crystals already held do not trigger a flash.
        lastCount = CrystalCounter.Count;
    }

    void OnEnable()  { CrystalCounter.Changed += OnCrystalsChanged; }
    /// <summary>
    /// Unsubscribing matters because the counter's event is static and would otherwise keep calling
    /// a disabled or destroyed component.
    /// </summary>
    void OnDisable() { CrystalCounter.Changed -= OnCrystalsChanged; }

    /// <summary>The hand slot, searched for by name anywhere below the root.</summary>
    static Transform FindSlot(Transform root)
    {
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
            if (t.name == "handslot.r") return t;
        return null;
    }

    void OnCrystalsChanged()
    {
        int now = CrystalCounter.Count;
        // Only a rise flashes; spending or losing crystals updates the baseline without a surge.
        if (now > lastCount) Strike();
        lastCount = now;
    }

    /// <summary>Visible for the editor and anything else that wants the flash.</summary>
    public void Strike()
    {
        if (!BuildShell()) return;
        running = true;
        age = 0f;
        charge = 0f;
        shell.enabled = true;
    }

    /// <summary>
    /// Built off whichever weapon is actually drawn, cloning its mesh, so the
    /// shell sits over the metal itself and moves with it.
    /// </summary>
    bool BuildShell()
    {
        var target = FindWeapon();
        if (target == null) return false;
        // Reuses the shell while the same weapon is drawn, so each strike does not clone a new
        // mesh and material.
        if (shell != null && source == target) return true;

        // Built over a different weapon than last time - rebuild rather than
        // carry a shell for the one that is no longer there.
        if (shell != null) { Destroy(shell.sharedMaterial); Destroy(shell.gameObject); }

        var mf = target.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null)
            return false;

        var go = new GameObject("Spark");
        // The shell is parented with zero offset and unit scale so the cloned mesh lines up
        // exactly with the weapon's own.
        go.transform.SetParent(target.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        go.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
        var mr = go.AddComponent<MeshRenderer>();

        var shader = Shader.Find("Platformer/ElectricAura");
        if (shader == null)
        {
            Destroy(go);
            return false;
        }
        mr.material = new Material(shader) { name = "M_ElectricAura (runtime)" };
        mr.material.SetColor("_Color", arcColor);
        mr.material.enableInstancing = true;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // It starts hidden; Strike or Update enables it once there is charge to show.
        mr.enabled = false;

        shell = mr;
        source = target;

        if (emitSparks) BuildSparks(target, mf.sharedMesh);
        return true;
    }

    /// <summary>
    /// The particles. They are a child of the weapon and ride in the slot with it,
    /// as large soft motes sown over the weapon's surface.
    /// </summary>
    void BuildSparks(Renderer weapon, Mesh mesh)
    {
        if (sparks != null) Destroy(sparks.gameObject);

        var size = mesh.bounds.size;
        float longest = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
        // Half the sum of the two shorter sides gives thickness; bounds 0.2 x 2 x 0.1 give longest
        // 2 and across 0.15.
        float across = Mathf.Max((size.x + size.y + size.z - longest) * 0.5f, 0.01f);

        var go = new GameObject("Sparks");
        go.transform.SetParent(weapon.transform, false);

        var ps = go.AddComponent<ParticleSystem>();
        // Stopped at once so it emits nothing until Update sees a charge above zero.
        ps.Stop();

        var main = ps.main;
        main.loop = true;
        main.playOnAwake = false;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.startLifetime = 0.7f;
        main.startSpeed = across * 0.5f;
        main.startSize = across * sparkSize;
        main.startColor = arcColor;
        // Room for twice the count covers overlap as lifetimes end and new particles start, with a
        // floor of 4.
        main.maxParticles = Mathf.Max(4, sparkCount * 2);

        var emission = ps.emission;
        // Rate is per second, and the count is what someone counts in the inspector.
        emission.rateOverTime = sparkCount / 0.7f;

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Mesh;
        shape.mesh = mesh;
        // The weapon's own surface, grown by sparkSpread about the middle of its bounds.
        shape.position = mesh.bounds.center * (1f - sparkSpread);
        shape.scale = Vector3.one * sparkSpread;

        var sol = ps.sizeOverLifetime;
        sol.enabled = true;
        var curve = new AnimationCurve();
        curve.AddKey(0f, 0.35f);
        curve.AddKey(0.35f, 1f);
        curve.AddKey(1f, 0f);
        sol.size = new ParticleSystem.MinMaxCurve(1f, curve);

        var col = ps.colorOverLifetime;
        col.enabled = true;
        var g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.3f), new GradientAlphaKey(0f, 1f) });
        col.color = new ParticleSystem.MinMaxGradient(g);

        var r = go.GetComponent<ParticleSystemRenderer>();
        r.renderMode = ParticleSystemRenderMode.Billboard;
        var shader = Shader.Find("Platformer/SparkBillboard");
        if (shader != null)
            r.material = new Material(shader) { name = "M_SparkBillboard (runtime)" };
        // If the shader is missing this sets the colour on the renderer's default material
        // instead.
        r.material.SetColor("_Color", arcColor);
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;

        sparks = ps;
    }

    /// <summary>
    /// The mesh of whatever is drawn in his hand: the first enabled, active mesh
    /// renderer under the slot.
    ///
    /// Skips the shell, which is a child of the weapon with a mesh renderer of its
    /// own.
    /// </summary>
    Renderer FindWeapon()
    {
        if (weaponSlot == null) weaponSlot = FindSlot(transform);
        if (weaponSlot == null) return null;
        foreach (var r in weaponSlot.GetComponentsInChildren<MeshRenderer>())
        {
            // The shell is named Spark and sits under the weapon, so without this skip it could be
            // picked as the weapon itself.
            if (r.name == "Spark") continue;
            if (r.enabled && r.gameObject.activeInHierarchy && r.GetComponent<MeshFilter>() != null)
                return r;
        }
        return null;
    }

    void Update()
    {
        float carried = CrystalCounter.Count > 0 ? carryCharge : 0f;
        float flush = 0f;

        if (running)
        {
            age += Time.deltaTime;
            // The surge rises linearly over attack and then falls linearly to zero by duration; at
            // 0.08 s and 1.6 s, age 0.84 s gives 0.5.
            flush = age < attack ? age / Mathf.Max(attack, 1e-4f)
                                 : 1f - Mathf.Clamp01((age - attack) / Mathf.Max(duration - attack, 1e-4f));
            if (flush <= 0f) { running = false; flush = 0f; }
        }

        // The larger of the two wins, so a flash never dims below the carried glow and the glow
        // holds after the flash ends.
        charge = Mathf.Max(carried, flush);

        if (charge <= 0f)
        {
            if (shell != null) shell.enabled = false;
            // StopEmitting lets motes already out fade over their lifetime instead of vanishing at
            // once.
            if (sparks != null && sparks.isPlaying) sparks.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            return;
        }

        // Which weapon is in his hand can change while charged, and the shell is a
        // clone of one mesh. The shell and the sparks are both children of the
        // weapon they were cloned from, so rebuild them over the one now drawn.
        if (shell == null || source == null || !source.gameObject.activeInHierarchy || !source.enabled)
        {
            if (!BuildShell()) return;
        }

        shell.enabled = true;
        shell.GetPropertyBlock(block);
        block.SetFloat(ChargeId, charge);
        shell.SetPropertyBlock(block);

        if (sparks != null)
        {
            if (!sparks.isPlaying) sparks.Play();
            var em = sparks.emission;
            // Both the rate and alpha scale with charge, so at the 0.34 carry level motes are
            // fewer and fainter than at full surge.
            em.rateOverTime = (sparkCount / 0.7f) * Mathf.Lerp(0.45f, 1f, charge);
            var main = sparks.main;
            var c = arcColor;
            c.a = Mathf.Lerp(0.35f, 1f, charge);
            main.startColor = c;
        }
    }
}
