using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The fall, dressed up: the frame stops for an instant, the camera pushes in and shakes,
/// the edge of the screen closes in and drains to grey - and a ghost of the soldier
/// drifts upward while he lies there.
///
/// Over the top of Death rather than instead of it. The clip runs untouched, and the hit stop
/// is skipped while TimeSlow owns the time scale.
/// </summary>
public class DeathFx : MonoBehaviour
{
    [Header("Hit stop")]
    public float hitStop = 0.32f;
    [Range(0.02f, 1f)] public float hitStopScale = 0.15f;

    [Header("Camera")]
    public float shakeAmplitude = 0.35f;
    public float shakeTime = 0.45f;
    [Tooltip("How much closer the camera pushes in while he is down.")]
    public float zoomIn = 2.2f;

    [Header("Colour")]
    public Color vignetteColor = new Color(0.12f, 0f, 0.02f, 1f);
    [Range(0f, 1f)] public float vignette = 0.55f;
    [Range(-100f, 0f)] public float desaturate = -85f;
    public float exposure = -0.35f;
    public float fadeSpeed = 2.5f;

    [Header("Ghost")]
    public float soulAfter = 1f;
    public float soulRise = 1.6f;
    public float soulLife = 1.1f;
    public Color soulTint = new Color(0.75f, 0.9f, 1f, 0.7f);

    [Tooltip("What leaves his hand when he falls. Swapped when he takes up the axe.")]
    public Renderer sword;

    Volume volume;
    VolumeProfile profile;
    float targetWeight;

    Coroutine running;
    DashAfterimage ghosts;
    SideScrollCamera cam;
    static PhysicsMaterial steel;

    void Awake()
    {
        ghosts = GetComponent<DashAfterimage>();

        // Picks up the sword if an enabled one is among the body's renderers.
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            if (r.enabled && r.name == "1H_Sword") sword = r;

        BuildVolume();
    }

    void OnDestroy()
    {
        if (volume != null) Destroy(volume.gameObject);
        if (profile != null) Destroy(profile);
    }

    void BuildVolume()
    {
        GameObject go = new GameObject("DeathVolume");
        volume = go.AddComponent<Volume>();
        volume.isGlobal = true;
        // Priority 50 puts this tint over lower priority global volumes while its weight is above
        // zero.
        volume.priority = 50f;
        volume.weight = 0f;

        profile = ScriptableObject.CreateInstance<VolumeProfile>();

        Vignette v = profile.Add<Vignette>(true);
        v.intensity.Override(vignette);
        v.smoothness.Override(0.55f);
        v.color.Override(vignetteColor);

        ColorAdjustments ca = profile.Add<ColorAdjustments>(true);
        ca.saturation.Override(desaturate);
        ca.postExposure.Override(exposure);

        volume.profile = profile;
    }

    void Update()
    {
        // Eases out as well as in; left on, every later scene inherits a grey screen.
        if (volume != null) volume.weight = Mathf.MoveTowards(volume.weight, targetWeight, fadeSpeed * Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Starts the sequence; from is where the killing blow came from.
    /// </summary>
    public void Begin(Vector3 from)
    {
        if (cam == null) cam = FindAnyObjectByType<SideScrollCamera>();

        // A second Begin restarts the sequence; the earlier hit stop is abandoned without
        // resetting the time scale, which the new one sets again.
        if (running != null) StopCoroutine(running);
        running = StartCoroutine(Sequence(from));
    }

    IEnumerator Sequence(Vector3 from)
    {
        // Not under TimeSlow's multiplier: the frame stops, the rest of the world does not.
        if (!TimeSlow.Active)
        {
            Time.timeScale = hitStopScale;
            // Counted in unscaled time, so 0.32 seconds really passes even with the world at 0.15
            // speed.
            for (float t = 0f; t < hitStop; t += Time.unscaledDeltaTime)
                yield return null;
            // Checked again because TimeSlow may have taken over during the stop; then the scale
            // is left to it.
            if (!TimeSlow.Active) Time.timeScale = 1f;
        }

        if (cam != null)
        {
            cam.Shake(shakeAmplitude, shakeTime);
            cam.SetZoom(zoomIn);
        }

        DropSword(from);

        targetWeight = 1f;
        // Scaled wait, so soulAfter stretches if the time scale is still slowed.
        yield return new WaitForSeconds(soulAfter);
        Soul();
        running = null;
    }

    /// <summary>
    /// A dynamic copy of the blade rather than the GLB's own, which is a shared asset and
    /// would leave it floating in whichever level reloaded it. The copy takes over the way
    /// the stones do.
    /// </summary>
    void DropSword(Vector3 from)
    {
        if (sword == null) return;
        MeshFilter mf = sword.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null) return;

        GameObject go = new GameObject("DroppedSword");
        go.transform.SetPositionAndRotation(sword.transform.position, sword.transform.rotation);
        go.transform.localScale = sword.transform.lossyScale;

        go.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterials = sword.sharedMaterials;
        mr.shadowCastingMode = sword.shadowCastingMode;

        int debrisLayer = LayerMask.NameToLayer("Debris");
        // Debris when that layer exists, else Ignore Raycast, so the blade does not block
        // raycasts.
        go.layer = debrisLayer >= 0 ? debrisLayer : LayerMask.NameToLayer("Ignore Raycast");
        // One material for every dropped sword, built the first time.
        if (steel == null) steel = new PhysicsMaterial("Steel")
        {
            bounciness = 0.35f,
            dynamicFriction = 0.4f,
            staticFriction = 0.5f
        };
        go.AddComponent<BoxCollider>().sharedMaterial = steel;

        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 0.6f;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

        // Thrown away from the blow: a hit from the left or level sends it to the right.
        float sign = from.x <= transform.position.x ? 1f : -1f;
        rb.AddForce(new Vector3(sign * Random.Range(1.6f, 2.6f), Random.Range(3.2f, 4.4f), -0.6f), ForceMode.Impulse);
        rb.AddTorque(new Vector3(Random.Range(-3f, 3f), Random.Range(-2f, 2f), Random.Range(-6f, 6f)), ForceMode.Impulse);

        go.AddComponent<BreakableWall.Rubble>().life = 3f;
        sword.enabled = false;
    }

    void Soul()
    {
        if (ghosts == null) return;
        // Rise speed is distance over life, for example 1.6 over 1.1 seconds is about 1.45 per
        // second; the life is floored at 0.1.
        ghosts.SpawnGhost(soulTint, soulLife, Vector3.up * (soulRise / Mathf.Max(0.1f, soulLife)));
    }

    public void End()
    {
        if (running != null) StopCoroutine(running);
        running = null;
        targetWeight = 0f;

        if (!TimeSlow.Active) Time.timeScale = 1f;
        // End does not remove a dropped copy; Rubble removes it after three seconds.
        if (sword != null) sword.enabled = true;   // he is standing again and his hand is not empty
        if (cam != null) cam.SetZoom(0f);
    }
}
