using UnityEngine;

/// <summary>
/// The game camera, on the main camera: it keeps the knight in side view from a fixed
/// distance in front of the level, trailing him a little so runs and jumps read smoothly.
///
/// Others may throw it (Shake) or push it closer (SetZoom). Both run on unscaled time,
/// since they are asked for during hit-stops and the slowed seconds of a death.
/// </summary>
public class SideScrollCamera : MonoBehaviour
{
    [Header("Framing")]
    [Tooltip("How far in front of the knight the camera stands, along -Z.")]
    public float distance = 12f;
    [Tooltip("How far above his feet the camera sits.")]
    public float height = 2f;
    [Tooltip("How quickly the camera catches him up. Higher is tighter.")]
    public float followSharpness = 6f;
    [Tooltip("How quickly a zoom eases in and back out.")]
    public float zoomSharpness = 4f;

    PlayerController knight;
    Vector3 framed;        // where the camera stands before any shake
    float zoom;
    float zoomTarget;

    float shakeAmplitude;
    float shakeDuration;
    float shakeStart;

    void Awake()
    {
        framed = transform.position;
    }

    /// <summary>
    /// Throws the camera by up to amplitude world units, dying away over duration seconds.
    /// A weaker shake arriving during a stronger one leaves the stronger to finish.
    /// </summary>
    public void Shake(float amplitude, float duration)
    {
        if (amplitude <= 0f || duration <= 0f) return;
        if (amplitude < CurrentShake()) return;
        shakeAmplitude = amplitude;
        shakeDuration = duration;
        shakeStart = Time.unscaledTime;
    }

    /// <summary>Eases the camera zoomIn units closer to him; 0 brings the normal framing back.</summary>
    public void SetZoom(float zoomIn)
    {
        zoomTarget = zoomIn;
    }

    void LateUpdate()
    {
        float dt = Time.unscaledDeltaTime;

        if (knight == null)
        {
            knight = FindAnyObjectByType<PlayerController>();
            // Framed at once when he is first found, so a level does not open on a sweep.
            if (knight != null) framed = Target();
        }

        zoom = Mathf.Lerp(zoom, zoomTarget, 1f - Mathf.Exp(-zoomSharpness * dt));
        if (knight != null)
            framed = Vector3.Lerp(framed, Target(), 1f - Mathf.Exp(-followSharpness * dt));

        Vector3 offset = Vector3.zero;
        float strength = CurrentShake();
        if (strength > 0f)
            offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * strength;
        transform.position = framed + offset;
    }

    Vector3 Target()
    {
        // The zoom is taken off the distance, so the camera moves straight in towards him.
        return knight.transform.position + new Vector3(0f, height, -(distance - zoom));
    }

    /// <summary>The shake's strength now, falling straight from its amplitude to zero.</summary>
    float CurrentShake()
    {
        if (shakeDuration <= 0f) return 0f;
        float t = (Time.unscaledTime - shakeStart) / shakeDuration;
        return t >= 1f ? 0f : shakeAmplitude * (1f - t);
    }
}
