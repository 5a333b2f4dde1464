/*
 * Draws a fill Image from a Health's Current/maxHealth ratio. Start falls back to the Health on
 * the first PlayerController found, subscribes Refresh to HealthChanged, and snaps to the current
 * value. Refresh drops the bar at once on damage but, on healing, only arms a blink and leaves
 * Update to ease it upward. Unscaled time keeps easing and blinking running while timeScale is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

// The drawn health bar, it only renders health it reads from Health.
public class HealthBarUI : MonoBehaviour
{
    //---------------------------------------------------------
    // INSPECTOR
    //---------------------------------------------------------

    public Health target;
    public Image fill;

    public Gradient colorByFraction;

    [Header("Healing")]
    [Tooltip("How much of the bar fills per second while healing.")]
    public float fillSpeed = 1.8f;
    public float blinkTime = 0.7f;
    public int blinks = 3;
    public Color blinkColor = new Color(1f, 1f, 0.9f, 1f);

    // What the bar is actually showing, eases towards what Health reports
    float shown = 1f;
    float wanted = 1f;
    float blinkUntil = -10f;

    //---------------------------------------------------------
    // EVENT HANDLERS
    //---------------------------------------------------------

    void Start()
    {
        if (target == null)
        {
            var playerController = FindAnyObjectByType<PlayerController>();
            if (playerController != null) target = playerController.GetComponent<Health>();
        }

        if (target != null) target.HealthChanged += Refresh;

        Refresh();
        // Without this the bar would ease up from 1 rather than show the current value.
        shown = wanted; // starts at the current value rather than sliding in
        Apply();
    }

    void OnDestroy()
    {
        if (target != null) target.HealthChanged -= Refresh;
    }

    //---------------------------------------------------------
    // UPDATE METHODS
    //---------------------------------------------------------

    void Refresh()
    {
        if (target == null) return;

        // Current 2 of maxHealth 3 gives 0.667; a maxHealth of zero shows an empty bar.
        wanted = target.maxHealth > 0f ? target.Current / target.maxHealth : 0f;

        // Taking a hit snaps the bar straight down...
        if (wanted < shown)
        {
            shown = wanted;
            Apply();
        }
        // ...healing eases up to it with a blink
        else if (wanted > shown)
        {
            blinkUntil = Time.unscaledTime + blinkTime;
        }
    }

    void Update()
    {
        bool easing = shown < wanted;
        bool blinking = Time.unscaledTime < blinkUntil;
        // Idle frames skip Apply once the bar has caught up and the blink has ended.
        if (!easing && !blinking) return;

        // At fillSpeed 1.8, rising from 0.333 to 0.667 takes about 0.19 s.
        if (easing) shown = Mathf.MoveTowards(shown, wanted, fillSpeed * Time.unscaledDeltaTime);
        Apply();
    }

    void Apply()
    {
        if (fill == null) return;

        fill.fillAmount = shown;

        Color color = colorByFraction != null && colorByFraction.colorKeys.Length > 0
            ? colorByFraction.Evaluate(shown)
            : fill.color;

        float remaining = blinkUntil - Time.unscaledTime;
        if (remaining > 0f)
        {
            float progress = 1f - remaining / Mathf.Max(0.01f, blinkTime);
            // The −π/2 offset starts each pulse at 0; with blinks 3 it completes three bright
            // cycles over blinkTime.
            float pulse = 0.5f + 0.5f * Mathf.Sin(progress * blinks * Mathf.PI * 2f - Mathf.PI * 0.5f);
            // Blend weight peaks at 0.85 and fades toward 0.425 as the blink ends.
            color = Color.Lerp(color, blinkColor, pulse * 0.85f * (1f - progress * 0.5f));
        }

        fill.color = color;
    }
}
