using UnityEngine;

/// <summary>
/// Drives the blade's "_Swing" shader property: it rises while the sword is
/// swinging, charging or pogoing, and falls back otherwise.
///
/// Set through a property block on every renderer under the weapon, so the
/// shared material itself is never changed.
/// </summary>
public class WeaponGlow : MonoBehaviour
{
    static readonly int SwingId = Shader.PropertyToID("_Swing");

    public PlayerCombat combat;

    public float rise = 12f;
    public float fall = 3.5f;

    Renderer[] parts;
    MaterialPropertyBlock block;
    float swing;

    void Awake()
    {
        // Collected once, including inactive children; renderers added later are not driven.
        parts = GetComponentsInChildren<Renderer>(true);
        block = new MaterialPropertyBlock();
        if (combat == null) combat = GetComponentInParent<PlayerCombat>();
    }

    void Update()
    {
        // Swinging covers a charging swing too — it is still the blade moving.
        bool swinging = combat != null && (combat.IsAttacking || combat.IsCharging || combat.IsPogo);

        // Rises at 12 per second (about 0.08 s to full) and falls at 3.5 (about 0.29 s).
        swing = Mathf.MoveTowards(swing, swinging ? 1f : 0f,
                                  (swinging ? rise : fall) * Time.deltaTime);

        foreach (var part in parts)
        {
            if (part == null) continue;
            // Reads the existing block first so other properties set on the renderer are kept.
            part.GetPropertyBlock(block);
            block.SetFloat(SwingId, swing);
            part.SetPropertyBlock(block);
        }
    }
}
