using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A door that is sealed against the knight and waits to be struck open.
///
/// Its seal glyph kindles as he comes near and brightens further each time it is
/// struck; only blows from close by count. When its health runs out the door swings
/// open, showing what waits behind it and arming the way through.
/// </summary>
[RequireComponent(typeof(Health))]
public class SecretDoor : MonoBehaviour, IDamageGate
{
    [Header("Parts")]
    [Tooltip("The empty at the hinge; the door leaf hangs under it and it is what turns.")]
    public Transform hinge;

    public Renderer seal;

    [Tooltip("The whirlpool that stands in the opening once the door is through swinging.")]
    public Renderer vortex;

    public Light glow;

    [Tooltip("Whatever waits behind the door: lit when it opens.")]
    public GameObject hoard;

    [Tooltip("The way through, barred until the door gives way.")]
    public LevelPortal way;

    [Header("Opening")]
    public float openAngle = 105f;
    public float openTime = 1.1f;

    /// <summary>
    /// An empty or null string builds no hint canvas.
    /// </summary>
    [Tooltip("What the hint says. Empty for no hint at all.")]
    public string hintText = "KILICINLA VUR";

    [Tooltip("How far away the seal begins to notice him.")]
    public float noticeRange = 9f;

    [Tooltip("Inside this the seal is fully awake and can be struck.")]
    public float reach = 2.6f;

    [Tooltip("Lettering for the hint that appears while the door is still sealed.")]
    public Font hintFont;

    public bool IsOpen { get; private set; }

    Health health;
    Transform player;
    MaterialPropertyBlock block;
    Coroutine shudder;
    Vector3 shudderHome;
    /// <summary>
    /// Gathered once in Awake, including colliders on the door's own object, which Swing keeps
    /// enabled.
    /// </summary>
    Collider[] blockers;

    float charge;
    float hitFlash;
    float openAmount;

    Text hint;
    Transform hintRoot;

    MaterialPropertyBlock vortexBlock;
    float vortexAmount;

    static readonly int ChargeId = Shader.PropertyToID("_Charge");
    static readonly int OpenId = Shader.PropertyToID("_Open");
    static readonly int HitId = Shader.PropertyToID("_Hit");

    void Awake()
    {
        health = GetComponent<Health>();
        health.Damaged += OnStruck;
        health.Died += Open;

        block = new MaterialPropertyBlock();
        vortexBlock = new MaterialPropertyBlock();
        blockers = GetComponentsInChildren<Collider>();
    }

    void OnDestroy()
    {
        if (health != null)
        {
            health.Damaged -= OnStruck;
            health.Died -= Open;
        }
    }

    void Start()
    {
        var pc = FindAnyObjectByType<PlayerController>();
        if (pc != null) player = pc.transform;

        if (hoard != null) hoard.SetActive(false);

        // Sealed: the way through is barred until the door is through swinging.
        if (way != null) way.armed = false;

        // The whirlpool hides until the door is through; it is what the doorway opens
        // onto, so it cannot be there while the leaf hides the opening
        if (vortex != null) vortex.enabled = false;

        BuildHint();
        // Pushes the starting values to the seal before the first Update.
        Paint();
    }

    void BuildHint()
    {
        if (string.IsNullOrEmpty(hintText)) return;

        var canvas = new GameObject("Hint", typeof(Canvas));
        canvas.transform.SetParent(transform, false);
        canvas.transform.localPosition = new Vector3(0f, 3.6f, -0.6f);

        var canvasComponent = canvas.GetComponent<Canvas>();
        canvasComponent.renderMode = RenderMode.WorldSpace;

        var rect = (RectTransform)canvas.transform;
        rect.sizeDelta = new Vector2(600f, 120f);
        // 600 by 120 canvas units at 0.006 scale make a 3.6 by 0.72 world-unit panel.
        rect.localScale = Vector3.one * 0.006f;

        var textObject = new GameObject("Text",
            typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        textObject.transform.SetParent(canvas.transform, false);

        var textRect = (RectTransform)textObject.transform;
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        hint = textObject.GetComponent<Text>();
        // Falls back to the built-in runtime font when none is assigned.
        hint.font = hintFont != null ? hintFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        hint.fontSize = 64;
        hint.fontStyle = FontStyle.Bold;
        hint.alignment = TextAnchor.MiddleCenter;
        hint.text = hintText;
        // Starts fully transparent; Update fades it in.
        hint.color = new Color(0.75f, 0.9f, 1f, 0f);

        var outline = textObject.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
        outline.effectDistance = new Vector2(2.5f, -2.5f);

        hintRoot = canvas.transform;
    }

    public bool AllowDamage(Vector3 source, bool heavy)
    {
        if (IsOpen) return false;

        // A blow from further away than this does not count: the seal has to be
        // struck from close by
        return Vector3.Distance(source, transform.position) <= reach + 1.5f;
    }

    void Update()
    {
        if (!IsOpen && player != null)
        {
            var distance = Vector3.Distance(player.position, transform.position);
            // 1 inside reach, 0 at noticeRange, linear between; the span is floored at 0.5 so
            // equal or swapped ranges do not divide by zero.
            var near = Mathf.Clamp01(1f - (distance - reach) / Mathf.Max(0.5f, noticeRange - reach));

            // It remembers being struck, so a worn seal stays lit even from further away
            var wear = health.maxHealth > 0 ? 1f - health.Current / health.maxHealth : 0f;

            // Wear is capped at 0.85 so a worn seal stays below a fresh hit's full charge.
            near = Mathf.Max(near, wear * 0.85f);
            charge = Mathf.MoveTowards(charge, near, Time.deltaTime * 2.5f);
        }

        hitFlash = Mathf.MoveTowards(hitFlash, 0f, Time.deltaTime * 3f);

        // The whirlpool fades in once the leaf has finished swinging
        if (vortex != null && vortex.enabled && vortexAmount < 1f)
        {
            vortexAmount = Mathf.MoveTowards(vortexAmount, 1f, Time.deltaTime * 1.3f);
        }

        Paint();

        if (hint != null)
        {
            if (IsOpen)
            {
                Destroy(hintRoot.gameObject);
                hint = null;
            }
            else
            {
                var visible = charge > 0.55f ? 1f : 0f;

                var colour = hint.color;
                colour.a = Mathf.MoveTowards(colour.a, visible, Time.deltaTime * 3f);
                // The pulse scales the alpha after the fade, so the fade reads back a pulsed value
                // each frame and the hint settles below full.
                colour.a *= 0.75f + 0.25f * Mathf.Sin(Time.time * 4f);
                hint.color = colour;

                // Facing away from the camera keeps world-space text from reading mirrored.
                if (Camera.main != null) hintRoot.forward = hintRoot.position - Camera.main.transform.position;
            }
        }

        if (glow != null)
        {
            // Low while sealed so the glyph sits readable in the stone; it kindles as
            // the knight gets near and blazes when he gets through
            glow.intensity = (IsOpen ? 3.2f : 0.6f + 3f * charge + 4f * hitFlash)
                   * (0.9f + 0.1f * Mathf.Sin(Time.time * 6f));
        }
    }

    void Paint()
    {
        if (seal != null)
        {
            seal.GetPropertyBlock(block);
            block.SetFloat(ChargeId, charge);
            block.SetFloat(OpenId, openAmount);
            block.SetFloat(HitId, hitFlash);
            seal.SetPropertyBlock(block);
        }

        if (vortex != null && vortex.enabled)
        {
            vortex.GetPropertyBlock(vortexBlock);
            vortexBlock.SetFloat(OpenId, vortexAmount);
            vortex.SetPropertyBlock(vortexBlock);
        }
    }

    void OnStruck(float amount, Vector3 from)
    {
        if (IsOpen) return;

        hitFlash = 1f;
        // A hit wakes the seal fully; charge then eases back toward the proximity value.
        charge = 1f;
        GameAudio.Block();
        // A hit while it shudders starts it again from home, not from the shaken spot.
        if (shudder != null) { StopCoroutine(shudder); transform.position = shudderHome; }
        shudder = StartCoroutine(Shudder());

        var camera = Camera.main != null ? Camera.main.GetComponent<SideScrollCamera>() : null;
        if (camera != null) camera.Shake(0.25f, 0.18f);
    }

    IEnumerator Shudder()
    {
        // Reads world position at the start, kept for a hit that starts it again.
        var home = shudderHome = transform.position;
        for (var t = 0f; t < 0.18f; t += Time.deltaTime)
        {
            transform.position = home + new Vector3(0f, 0f, Mathf.Sin(t * 140f) * 0.05f);
            yield return null;
        }
        transform.position = home;
        shudder = null;
    }

    void Open()
    {
        // Guards against Died being raised more than once.
        if (IsOpen) return;
        IsOpen = true;
        StartCoroutine(Swing());
    }

    IEnumerator Swing()
    {
        GameAudio.DoorOpen();

        var camera = Camera.main != null ? Camera.main.GetComponent<SideScrollCamera>() : null;
        if (camera != null) camera.Shake(0.5f, 0.5f);

        // What waits behind it is not fenced off by the door itself, so it shows now
        // rather than standing invisible behind a closing leaf
        if (hoard != null) hoard.SetActive(true);

        // Armed at the start of the swing, not at its end.
        if (way != null) way.armed = true;

        var start = hinge != null ? hinge.localRotation : Quaternion.identity;
        var end = start * Quaternion.Euler(0f, -openAngle, 0f);

        for (var t = 0f; t < openTime; t += Time.deltaTime)
        {
            var progress = t / openTime;
            // The glyph finishes opening by about 56% of the time, while the leaf only starts at
            // 25% and takes the remaining 75%.
            openAmount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(progress * 1.8f));

            if (hinge != null)
            {
                hinge.localRotation = Quaternion.Slerp(start, end, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((progress - 0.25f) / 0.75f)));
            }

            Paint();
            yield return null;
        }

        openAmount = 1f;
        if (hinge != null) hinge.localRotation = end;

        if (vortex != null)
        {
            vortex.enabled = true;
            vortexAmount = 0f;
        }

        Paint();

        // The leaf hangs to one side now, so the frame around it must not keep blocking
        foreach (var blocker in blockers)
        {
            if (blocker == null || blocker.isTrigger) continue;
            // The door's own collider stays, so it can still be found and struck even though
            // AllowDamage now refuses.
            if (blocker.gameObject == gameObject) continue;
            blocker.enabled = false;
        }
    }
}
