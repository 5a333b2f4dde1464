/*
 * Shows the boss's health as a fill bar on a canvas group, which fades in while the boss is awake
 * and out after it dies. Start finds a boss if none is assigned, subscribes to its Health events
 * and hides the group. Update does the per-frame work: easing alpha and the shown fraction, then
 * colouring the fill. Refresh is empty, so HealthChanged changes nothing by itself.
 */
using UnityEngine;
using UnityEngine.UI;

// The boss's health bar. Fades in when the boss wakes and fades out again when it
// dies, so it is only on screen during the fight.
public class BossHealthBarUI : MonoBehaviour
{
    public Boss boss;
    public CanvasGroup group;
    public Image fill;
    public Text label;
    public Gradient colorByFraction;
    public Color enragedTint = new Color(1f, 0.35f, 0.1f, 1f);
    public float fadeSpeed = 3f;

    Health health;
    float targetAlpha;
    bool wasEnraged;
    float shownFraction = 1f;

    void Start()
    {
        if (boss == null) boss = FindAnyObjectByType<Boss>();
        if (boss != null)
        {
            health = boss.GetComponent<Health>();
            health.HealthChanged += Refresh;
            health.Died += OnDied;
        }

        if (group != null) group.alpha = 0f;
        Refresh();
    }

    void OnDestroy()
    {
        if (health == null) return;
        health.HealthChanged -= Refresh;
        health.Died -= OnDied;
    }

    void Update()
    {
        if (boss == null)
        {
            targetAlpha = 0f;
        }
        else if (boss.CurrentState != Boss.State.Dead)
        {
            targetAlpha = boss.IsAwake ? 1f : 0f;
        }
        // While dead, leave targetAlpha where it is so it fades out rather than snapping.

        if (group != null)
        {
            group.alpha = Mathf.MoveTowards(group.alpha, targetAlpha,
                fadeSpeed * Time.deltaTime);
        }

        if (fill != null && health != null)
        {
            // A zero or negative maximum gives 0 rather than dividing by it.
            float fraction = health.maxHealth > 0f ? health.Current / health.maxHealth : 0f;
            // Drains at 1.5 per second, so a drop from 1 to 0.4 takes 0.4 seconds to show.
            shownFraction = Mathf.MoveTowards(shownFraction, fraction, 1.5f * Time.deltaTime);
            fill.fillAmount = shownFraction;
            Color c = colorByFraction != null && colorByFraction.colorKeys.Length > 0
                ? colorByFraction.Evaluate(shownFraction)
                : fill.color;

            if (boss != null && boss.Enraged)
                c = Color.Lerp(c, enragedTint, 0.5f + 0.5f * Mathf.Sin(Time.time * 8f));

            fill.color = c;
        }

        if (boss != null && boss.Enraged && !wasEnraged)
        {
            // Latches so the suffix is appended once.
            wasEnraged = true;
            if (label != null) label.text = label.text + "  •  ENRAGED";
        }
    }

    void Refresh()
    {
        // Driven in Update instead.
    }

    void OnDied()
    {
        targetAlpha = 0f;
        // The slower rate makes a full bar take 1.25 seconds to fade out.
        fadeSpeed = 0.8f;
    }
}
