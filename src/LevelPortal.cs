using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A walk-through between levels: walking in loads `targetScene`, or opens a side room and later
/// leads back out of it.
///
/// He walks INTO the portal, the screen closes over him, and the next level opens rather than
/// cutting. The portal builds its own fade sheet and times the fade itself.
/// </summary>
[RequireComponent(typeof(Collider))]
public class LevelPortal : MonoBehaviour
{
    [Tooltip("The scene to load. Empty means this portal leads nowhere yet.")]
    public string targetScene = "";
    [Tooltip("Off until something arms it, so a sealed way stays shut.")]
    public bool armed = true;
    [Tooltip("Light at the mouth of the portal, brightened as he steps in.")]
    public Light glow;
    public float fadeTime = 0.8f;
    public Color fadeColor = new Color(0.02f, 0.01f, 0.04f, 1f);

    [Tooltip("This way leads into a side room rather than on to the next level: the level is held open behind him and he comes back out of this same door.")]
    public bool opensASideRoom = false;
    [Tooltip("Where he sets foot again on his return, measured from this portal. Keep it clear of the trigger or he walks straight back in.")]
    public Vector3 returnOffset = new Vector3(-3f, -1.2f, 0f);
    [Tooltip("A side room's way out: it puts him back in the level he left, at the door he came in by. The named scene is only the fallback for playing the room on its own.")]
    public bool leadsBackOut = false;

    private bool going;

    private void Reset() { GetComponent<Collider>().isTrigger = true; }
    private void Awake() { GetComponent<Collider>().isTrigger = true; }

    private void OnTriggerEnter(Collider other) { Take(other); }

    /// <summary>OnTriggerEnter alone is missed whenever the portal comes alive or is armed with someone
    /// already standing in it; Stay catches that case.</summary>
    private void OnTriggerStay(Collider other) { Take(other); }

    private void Take(Collider other)
    {
        // Stay fires every physics step, and going blocks the repeat. A disarmed portal does
        // nothing, nor does one with an empty scene unless it is a side room's way out taken inside it.
        if (going || !armed || (string.IsNullOrEmpty(targetScene) && !(leadsBackOut && SideRoom.Inside))) return;
        var pc = other.GetComponentInParent<PlayerController>();
        if (pc == null) return;

        var health = pc.GetComponent<Health>();
        if (health != null && health.IsDead) return;   // the dead do not travel

        going = true;
        StartCoroutine(Through(pc));
    }

    /// <summary>Each time the portal is enabled it can be taken again.</summary>
    private void OnEnable()
    {
        // Re-enabling clears going, so a portal that was switched off mid-trip can be taken again.
        going = false;
    }

    private IEnumerator Through(PlayerController pc)
    {
        GameAudio.Checkpoint();

        pc.PlayInteract();

        if (opensASideRoom)
        {
            // The side room runs its own fade. He comes back at this portal's position plus
            // returnOffset.
            SideRoom.Enter(targetScene, transform.position + returnOffset, fadeTime, fadeColor, glow);
            yield break;
        }

        // Outside a side room a way out falls through and loads targetScene like an ordinary
        // portal.
        if (leadsBackOut && SideRoom.Inside)
        {
            SideRoom.Leave(fadeTime, fadeColor, glow);
            yield break;
        }

        // No sheet in the prefab: building it here keeps the portal a single prefab that works in any scene.
        var go = new GameObject("PortalFade", typeof(Canvas), typeof(CanvasGroup));
        // Parented to the portal, the sheet goes away with it when its scene unloads.
        go.transform.SetParent(transform, false);
        var canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Order 500 puts the sheet above overlay canvases sorted lower.
        canvas.sortingOrder = 500;
        var group = go.GetComponent<CanvasGroup>();
        group.alpha = 0f;

        var sheet = new GameObject("Sheet", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        sheet.transform.SetParent(go.transform, false);
        var r = sheet.GetComponent<RectTransform>();
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
        r.offsetMin = r.offsetMax = Vector2.zero;
        sheet.GetComponent<Image>().color = fadeColor;

        // Unscaled time keeps the fade running while the game is paused. A fadeTime of 0 skips the
        // loop.
        for (float t = 0f; t < fadeTime; t += Time.unscaledDeltaTime)
        {
            group.alpha = Mathf.SmoothStep(0f, 1f, t / fadeTime);
            // The mouth light rises from 2 to 10 as the screen closes.
            if (glow != null) glow.intensity = 2f + 8f * group.alpha;
            yield return null;
        }
        // The loop exits before t reaches fadeTime, so full black is set here.
        group.alpha = 1f;

        GameFlow.LoadLevel(targetScene);
    }
}
