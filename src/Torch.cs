/*
 * Builds a flame sheet and a child point light once at start, then varies the light's intensity
 * every frame so it flickers.
 */
using UnityEngine;

/// <summary>
/// A lit torch: fire drawn with a flame sheet, and a warm point light that flickers.
/// </summary>
public class Torch : MonoBehaviour
{
    public float height = 0.9f;
    public int tongues = 5;
    public float spread = 0.35f;
    public Color light = new Color(1f, 0.6f, 0.25f);
    public float range = 12f;
    public float brightness = 3.4f;

    FireSheet fire;
    Light lamp;
    float seed;

    void Start()
    {
        // A random phase per torch, so that several torches do not flicker in step.
        seed = Random.value * 10f;
        fire = FireSheet.Build(transform, transform.position, spread, spread * 0.6f, tongues, height);

        var lightObject = new GameObject("TorchLight");
        lightObject.transform.SetParent(transform, false);
        // Set in world space after parenting, so the light sits halfway up the flame.
        lightObject.transform.position = transform.position + Vector3.up * height * 0.5f;
        lamp = lightObject.AddComponent<Light>();
        lamp.type = LightType.Point;
        lamp.color = light;
        lamp.range = range;
        lamp.intensity = brightness;
        lamp.shadows = LightShadows.None;
    }

    void Update()
    {
        if (lamp == null) return;
        float t = Time.time * 6f + seed;
        // The product of two sines stays within minus one to one, so intensity swings between 0.56
        // and 1.0 of brightness: 1.90 to 3.40 at the default 3.4.
        lamp.intensity = brightness * (0.78f + 0.22f * Mathf.Sin(t) * Mathf.Sin(t * 0.37f + seed));
    }
}
