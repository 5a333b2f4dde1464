using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The on-screen pads, built at runtime onto a UI canvas. They stand in for keyboard
/// presses rather than feeding PlayerMovement, which already understands every key: a
/// touch is written into TouchInput and the controller merges it with its own.
/// </summary>
public class TouchControls : MonoBehaviour
{
    [Header("Visibility")]
    [Tooltip("Show the pad even without a touchscreen, for checking the layout in the editor.")]
    public bool forceShow = false;
    [Header("Layout")]
    public float padSize = 168f;
    public float jumpSize = 210f;
    public float margin = 90f;
    [Header("Material")]
    [Tooltip("Template the pads copy. Must be a project asset, otherwise the shader is "
        + "stripped from device builds and the pads render as nothing.")]
    public Material buttonTemplate;

    [Header("Palette")]
    public Color fillTop = new Color(1f, 1f, 1f, 0.17f);
    public Color fillBottom = new Color(0.42f, 0.55f, 0.78f, 0.12f);
    public Color rim = new Color(1f, 1f, 1f, 0.62f);
    public Color icon = new Color(1f, 1f, 1f, 0.92f);

    public Color jumpGlow = new Color(0.55f, 0.85f, 1f, 1f);
    public Color attackGlow = new Color(1f, 0.62f, 0.42f, 1f);
    // Mint and violet - clear of jump's blue, attack's orange and restart's red.
    public Color dashGlow = new Color(0.6f, 0.95f, 1f, 1f);
    public Color timeGlow = new Color(0.75f, 0.6f, 1f, 1f);
    /// <summary>
    /// Pale cyan - between dash's mint and jump's blue.
    /// </summary>
    public Color spellGlow = new Color(0.55f, 0.95f, 1f, 1f);

    [Header("Settings Screen")]
    public Font menuFont;
    public Texture menuStone;
    public Texture menuWood;
    public Sprite menuFrame;

    [Header("Restart")]
    [Tooltip("The restart pad is always shown, even on desktop.")]
    public bool showRestart = true;
    public float restartSize = 120f;
    public Color restartGlow = new Color(1f, 0.55f, 0.45f, 1f);
    [Tooltip("The settings pad sits beside restart and is always shown, like it.")]
    public bool showMute = true;
    public float muteSize = 104f;
    public Color muteGlow = new Color(0.9f, 0.8f, 0.5f, 1f);

    private Canvas canvas;
    private Shader buttonShader;
    private GameObject spellPad;
    private static Sprite gearSprite;

    /// <summary>
    /// The glyph index handed to the pad shader.
    /// </summary>
    enum Icon
    {
        ChevronLeft, ChevronRight, ChevronUp, Slash, DoubleChevron,
        Restart, Dash, Hourglass, Speaker, SpeakerMuted, Crystal, None = 99
    }

    /// <summary>The move and action pads, as opposed to the restart pad.</summary>
    bool showMoveAndAction;

    // Polled rather than subscribed: pads, the stick and a second finger can all touch while
    // another stick is still held, and with the event system also raycasting those touches
    // the GraphicRaycaster was claiming them as its own and releasing the action.
    readonly System.Collections.Generic.List<TouchButton> pads
        = new System.Collections.Generic.List<TouchButton>();
    VirtualJoystick stick;
    UnityEngine.UI.GraphicRaycaster raycaster;
    bool pollTouches;
    bool padsLive = true;

    static bool WantsOnScreenPads()
    {
        return Touchscreen.current != null;
    }

    void Awake()
    {
        showMoveAndAction = forceShow || WantsOnScreenPads();
        // With nothing to show, the component turns itself off. Update then never runs, so a
        // touchscreen appearing later builds nothing.
        if (!showMoveAndAction && !showRestart && !showMute)
        {
            enabled = false;
            return;
        }
        // The name lookup is the fallback. If it finds nothing, MakePad draws the plain circle
        // instead.
        buttonShader = buttonTemplate != null ? buttonTemplate.shader : Shader.Find("Platformer/TouchButtonUI");
        EnsureEventSystem();
        Build();
    }


    void OnDisable()
    {
        GameSettings.Changed -= OnSettingsChanged;
        // Held directions and buttons would otherwise outlive the pads that set them.
        TouchInput.Clear();
    }

    static void EnsureEventSystem()
    {
        // Destroying the existing module would also drop device wiring somebody added
        // to it, so it is replaced only when it cannot raycast touches at all.
        var existing = Object.FindAnyObjectByType<EventSystem>();
        if (existing == null)
        {
            var go = new GameObject("EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            return;
        }
        if (existing.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>() == null)
        {
            var old = existing.GetComponent<StandaloneInputModule>();
            if (old != null) Object.Destroy(old);
            existing.gameObject.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }
    }

    void Build()
    {
        var rootGo = new GameObject("TouchCanvas");
        rootGo.transform.SetParent(transform, false);

        canvas = rootGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // This draws over overlay canvases with a lower sorting order.
        canvas.sortingOrder = 100;
        var scaler = rootGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // 0.5 weighs width and height equally against 1920x1080. Sizes and margins are therefore
        // in reference pixels, and a 168 pad scales with the screen.
        scaler.matchWidthOrHeight = 0.5f;
        rootGo.AddComponent<GraphicRaycaster>();

        float m = margin;
        float s = padSize;
        // With margin 90 and restartSize 120, restartX = -(54 + 60) = -114 and topRowY = -(45 +
        // 60) = -105. That is the pad centre, measured from the top-right corner.
        float restartX = -(m * 0.6f + restartSize * 0.5f);
        float topRowY = -(m * 0.5f + restartSize * 0.5f);

        if (showRestart)
        {
            MakePad("Restart", new Vector2(1, 1), new Vector2(restartX, topRowY), restartSize,
                TouchButton.Action.Restart, Icon.Restart, restartGlow);
        }

        // The settings control is the gear rather than a speaker: a speaker implies that
        // muting is the whole of the menu, which reads as a music toggle and nothing else.
        if (showMute)
        {
            // Beside restart, with a 20px gap.
            float settingsX = restartX - restartSize * 0.5f - 20f - muteSize * 0.5f;
            var settingsGo = MakePad("Settings", new Vector2(1, 1), new Vector2(settingsX, topRowY),
                muteSize, TouchButton.Action.Settings, Icon.None, muteGlow);
            var gearGo = new GameObject("Gear", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            gearGo.transform.SetParent(settingsGo.transform, false);
            var gearRect = gearGo.GetComponent<RectTransform>();
            gearRect.anchorMin = Vector2.zero;
            gearRect.anchorMax = Vector2.one;
            // Inset so the gear reads as a control rather than filling the circle.
            gearRect.offsetMin = new Vector2(24, 24);
            gearRect.offsetMax = new Vector2(-24, -24);
            var gearImage = gearGo.GetComponent<Image>();
            gearImage.sprite = GearSprite();
            gearImage.color = icon;
            gearImage.raycastTarget = false;
        }

        EnsureMenu();

        if (!showMoveAndAction)
            return;

        if (GameSettings.Controls == GameSettings.Scheme.Joystick)
        {
            // With the defaults, the centre is at (274.8, 190.8) and the size is 319.2.
            MakeStick(new Vector2(m + s * 1.1f, m + s * 0.6f), s * 1.9f);
        }
        else
        {
            MakePad("Left", new Vector2(0, 0), new Vector2(m + s * 0.5f, m + s * 0.62f),
                s, TouchButton.Action.MoveLeft, Icon.ChevronLeft, jumpGlow);
            MakePad("Right", new Vector2(0, 0), new Vector2(m + s * 1.72f, m + s * 0.42f),
                s, TouchButton.Action.MoveRight, Icon.ChevronRight, jumpGlow);
        }

        // Jump sits in the bottom-right corner, with the other actions fanned out to its left.
        float ax = -(m + jumpSize * 0.5f);
        float ay = m + jumpSize * 0.5f;
        MakePad("Jump", new Vector2(1, 0), new Vector2(ax, ay), jumpSize,
            TouchButton.Action.Jump, Icon.ChevronUp, jumpGlow);
        MakePad("Attack", new Vector2(1, 0), new Vector2(ax - jumpSize * 0.93f, ay + jumpSize * 0.43f),
            s, TouchButton.Action.Attack, Icon.Slash, attackGlow);

        // Sprint sits above, between jump and attack.
        MakePad("Sprint", new Vector2(1, 0), new Vector2(ax - jumpSize * 0.29f, ay + jumpSize * 0.88f),
            s * 0.82f, TouchButton.Action.Sprint, Icon.DoubleChevron, jumpGlow);

        // Dash and time-slow sit further out to the left.
        MakePad("Dash", new Vector2(1, 0),
            new Vector2(ax - jumpSize * 1.62f, ay - jumpSize * 0.05f),
            s * 0.9f, TouchButton.Action.Dash, Icon.Dash, dashGlow);
        MakePad("Time", new Vector2(1, 0),
            new Vector2(ax - jumpSize * 1.05f, ay + jumpSize * 1.12f),
            s * 0.78f, TouchButton.Action.TimeSlow, Icon.Hourglass, timeGlow);

        // Crystal magic, hidden until the spell is unlocked.
        spellPad = MakePad("Spell", new Vector2(1, 0),
            new Vector2(ax - jumpSize * 1.72f, ay + jumpSize * 0.95f),
            s * 0.78f, TouchButton.Action.Spell, Icon.Crystal, spellGlow);
        // Update keeps this in step with CrystalSpell.Unlocked from then on.
        spellPad.SetActive(false);

        AdoptPads();
    }

    /// <summary>
    /// Collects the buttons into the list Update scans. Repeated as the first one arrives:
    /// on a browser the input system finds no Touchscreen until the first touch, and
    /// polling a null device simply does nothing.
    /// </summary>
    void AdoptPads()
    {
        pads.Clear();
        // true includes inactive children, so the hidden spell pad is collected now and needs no
        // re-adoption when it appears.
        canvas.GetComponentsInChildren(true, pads);
        stick = canvas.GetComponentInChildren<VirtualJoystick>(true);

        pollTouches = Touchscreen.current != null;
        raycaster = canvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();

        if (raycaster != null)
        {
            // With touches polled, the raycaster is turned off so the event system cannot also
            // deliver pointer events for the same fingers.
            raycaster.enabled = !pollTouches;
        }
    }

    void Update()
    {
        if (spellPad != null && spellPad.activeSelf != CrystalSpell.Unlocked)
            spellPad.SetActive(CrystalSpell.Unlocked);

        // A touchscreen can appear after Awake. If the pads were never built, the canvas is
        // rebuilt. Otherwise only polling is switched on.
        if (!pollTouches && Touchscreen.current != null)
        {
            // The touchscreen reported late: the move and action pads it wants are built now,
            // and Build adopts them.
            if (!showMoveAndAction)
            {
                showMoveAndAction = true;
                // Destroy is deferred, so the old canvas lives until the end of the frame. Build
                // assigns the new one to canvas right away. The old pads' OnDisable releases any
                // input they held.
                Destroy(canvas.gameObject);
                spellPad = null;
                Build();
            }
            else AdoptPads();
        }

        if (pollTouches)
        {
            PollTouches();
        }
    }

    /// <summary>True while the paywall, the market or the settings menu holds the game.</summary>
    public static bool ModalUp
    {
        get
        {
            return PaywallOverlay.Current != null || MarketOverlay.Current != null || SettingsMenu.IsOpen;
        }
    }

    void ReleasePads()
    {
        for (int i = 0; i < pads.Count; i++)
            if (pads[i] != null)
                pads[i].ClearTouchThisFrame();

        if (stick != null)
            stick.ReleaseTouch();

        TouchInput.Clear();
    }

    /// <summary>
    /// Reads every current touch and lets each pad and the stick claim it. Positions are
    /// tested against the pads directly rather than via the event system, so a second
    /// finger simply registers as another Began touch and there are never two stick drags
    /// in flight under one EventSystem.
    /// </summary>
    void PollTouches()
    {
        var screen = Touchscreen.current;
        if (screen == null)
            return;

        if (ModalUp)
        {
            // Input is released once on the frame a modal opens, not every frame it stays up. The
            // first frame after it closes sets padsLive again.
            if (padsLive)
            {
                ReleasePads();
                padsLive = false;
            }
            return;
        }
        padsLive = true;

        int claimed = stick != null ? stick.ClaimedTouch : -1;
        bool stickSeen = false;

        // Cleared first because SetTouchHeld only ORs. A pad under two fingers stays held, and a
        // pad no finger reaches drops to false before ApplyTouchFrame.
        for (int i = 0; i < pads.Count; i++)
            if (pads[i] != null)
                pads[i].ClearTouchThisFrame();

        var touches = screen.touches;
        for (int t = 0; t < touches.Count; t++)
        {
            var touch = touches[t];
            // Lifted fingers are skipped here. When the stick's finger lifts, it is never seen and
            // is released below.
            if (!touch.press.isPressed)
                continue;

            int id = touch.touchId.ReadValue();
            Vector2 pos = touch.position.ReadValue();

            if (stick != null && id == claimed)
            {
                stick.TrackScreen(pos);
                stickSeen = true;
            }
            else if (stick != null && claimed < 0 && stick.Contains(pos))
            {
                stick.TakeTouch(id, pos);
                // Updated inside the loop so a later finger in the same frame cannot also take the
                // stick. That finger falls through to the pads instead.
                claimed = id;
                stickSeen = true;
            }
            else
            {
                for (int i = 0; i < pads.Count; i++)
                {
                    var pad = pads[i];
                    // Inactive pads, such as the spell pad before unlock, are skipped so a hidden
                    // pad cannot be tapped. The stick base and knob are also in this list with
                    // Action.None. A second finger on the stick lands on them and only shades
                    // them.
                    if (pad == null || !pad.isActiveAndEnabled)
                        continue;
                    if (pad.Contains(pos))
                    {
                        pad.SetTouchHeld(true);
                        // One finger holds at most one pad, the first in list order (creation
                        // order), so overlapping pads do not both fire.
                        break;
                    }
                }
            }
        }

        // The claimed finger is no longer pressed, so the stick lets go. Without this, Horizontal
        // would stay at the last drag value.
        if (stick != null && claimed >= 0 && !stickSeen)
            stick.ReleaseTouch();

        for (int i = 0; i < pads.Count; i++)
            if (pads[i] != null)
                pads[i].ApplyTouchFrame();
    }

    /// <summary>
    /// Listens for the settings screen switching between the pads and the joystick, so the
    /// layout is rebuilt without restarting the game.
    /// </summary>
    void OnEnable()
    {
        GameSettings.Changed += OnSettingsChanged;
    }

    void OnSettingsChanged()
    {
        // canvas is null when Build has not run.
        if (canvas == null)
            return;

        // This relies on MakeStick naming the base "Stick" as a direct child of the canvas. A
        // rebuild happens only when the scheme actually differs from what is on screen.
        bool stickUp = canvas.transform.Find("Stick") != null;
        bool wantsJoystick = GameSettings.Controls == GameSettings.Scheme.Joystick;
        if (wantsJoystick == stickUp)
            return;

        TouchInput.Clear();
        Destroy(canvas.gameObject);
        canvas = null;
        spellPad = null;
        Build();
    }


    /// <summary>
    /// Found rather than replaced: another scene script may already own this component,
    /// and taking it off would leave it calling into a destroyed object.
    /// </summary>
    void EnsureMenu()
    {
        var menu = GetComponent<SettingsMenu>();
        if (menu == null)
            menu = gameObject.AddComponent<SettingsMenu>();
        // This runs on every Build, so a rebuild reapplies these assets to an existing menu.
        menu.font = menuFont;
        menu.panelTexture = menuStone;
        menu.woodTexture = menuWood;
        menu.frameSprite = menuFrame;
    }

    /// <summary>
    /// The joystick the settings screen offers against the pads: the same artwork as a pad,
    /// with a knob that reads as sitting inside it. The knob is a second TouchButton only so
    /// it shares the pad's shader.
    /// </summary>
    void MakeStick(Vector2 centre, float size)
    {
        var stickBase = MakePad("Stick", new Vector2(0, 0), centre, size,
            TouchButton.Action.None, Icon.None, jumpGlow);

        // Centre anchoring puts the knob's anchoredPosition in the same centre-relative space as
        // offset, which Push writes into it.
        var knobGo = MakePad("Knob", new Vector2(0.5f, 0.5f), Vector2.zero, size * 0.42f,
            TouchButton.Action.None, Icon.None, jumpGlow);
        knobGo.transform.SetParent(stickBase.transform, false);
        // The knob is not a raycast target, so pointer events land on the base, which holds the
        // VirtualJoystick.
        knobGo.GetComponent<Image>().raycastTarget = false;

        var stick = stickBase.AddComponent<VirtualJoystick>();
        stick.knob = knobGo.GetComponent<RectTransform>();
        stick.radius = size * 0.32f;
        stick.material = knobGo.GetComponent<TouchButton>().material;
    }

    /// <summary>
    /// An eight-toothed gear, drawn in code. White with an alpha shape, so whatever colour
    /// the Image gives it does the tinting.
    /// </summary>
    static Sprite GearSprite()
    {
        if (gearSprite != null)
            return gearSprite;

        const int n = 64;
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        var pixels = new Color[n * n];
        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
            {
                float nx = (x + 0.5f) / n * 2f - 1f;
                float ny = (y + 0.5f) / n * 2f - 1f;
                float r = Mathf.Sqrt(nx * nx + ny * ny);
                float a = Mathf.Atan2(ny, nx);
                // The cosine around the rim gives the gear its eight teeth; without it this is just a ring.
                float tooth = Mathf.Cos(a * 8f) > 0.15f ? 1f : 0.78f;
                float outer = 0.95f * tooth;
                float inner = 0.34f;
                // Radii are in half-texture units, so times 32 per pixel here. Each edge fades
                // from 0 to 1 across about one pixel, which antialiases the outline.
                float alpha = Mathf.Clamp01((outer - r) * n * 0.5f)
                            * Mathf.Clamp01((r - inner) * n * 0.5f);
                pixels[y * n + x] = new Color(1, 1, 1, alpha);
            }
        }
        tex.SetPixels(pixels);
        tex.Apply();
        // Cached in a static, so rebuilds of the canvas reuse one texture instead of drawing a new
        // one each time.
        return gearSprite = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f);
    }

    GameObject MakePad(string name, Vector2 anchor, Vector2 offset, float size,
        TouchButton.Action action, Icon glyph, Color glow)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = offset;
        rt.sizeDelta = new Vector2(size, size);

        // Without a sprite the Image draws a plain quad; the material below does the actual work.
        // Without the material the pad falls back to a flat translucent circle.
        var img = go.AddComponent<Image>();
        // Each pad gets its own instance, so _Press and the glyph are per pad.
        // TouchButton.OnDestroy frees it.
        var mat = buttonTemplate != null ? new Material(buttonTemplate)
            : (buttonShader != null ? new Material(buttonShader) : null);
        if (mat != null)
        {
            img.color = Color.white;
            mat.SetColor("_FillTop", fillTop);
            mat.SetColor("_FillBottom", fillBottom);
            mat.SetColor("_RimColor", rim);
            mat.SetColor("_IconColor", icon);
            mat.SetColor("_GlowColor", glow);
            mat.SetFloat("_Icon", (int)glyph);
            mat.SetFloat("_RingWidth", 0.085f);
            // A slightly thinner glyph line on the large pads.
            mat.SetFloat("_IconWeight", size > 190f ? 0.075f : 0.085f);
            mat.SetFloat("_Press", 0f);
            img.material = mat;
        }
        else
        {
            img.color = new Color(1f, 1f, 1f, 0.28f);
            var knob = Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd");
            if (knob != null)
                img.sprite = knob;
        }

        var btn = go.AddComponent<TouchButton>();
        btn.action = action;
        btn.material = mat;
        return go;
    }
}

/// <summary>
/// One on-screen button. Reports every edge into TouchInput rather than calling
/// PlayerMovement.
///
/// The held state is computed as OR(pointer, claimed touch) rather than dropped on
/// OnPointerUp alone, so the polled touches and the event system's pointer events can
/// both drive the same pad without one cancelling the other.
/// </summary>
public class TouchButton : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler
{
    public enum Action { MoveLeft, MoveRight, Jump, Attack, Sprint, Restart, Dash, TimeSlow, MuteMusic, Spell, Settings, None }

    public Action action;
    public Material material;

    static readonly int PressId = Shader.PropertyToID("_Press");
    static readonly int IconId = Shader.PropertyToID("_Icon");

    bool pointerHeld;
    bool touchHeld;
    bool touchThisFrame;
    bool held;
    float press;
    RectTransform rect;

    void Awake()
    {
        rect = transform as RectTransform;
    }

    public bool Contains(Vector2 screenPoint)
    {
        // A null camera matches the ScreenSpaceOverlay canvas these pads live on.
        return rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, screenPoint, null);
    }

    public void ClearTouchThisFrame()
    {
        touchThisFrame = false;
    }

    public void SetTouchHeld(bool value)
    {
        touchThisFrame |= value;
    }

    public void ApplyTouchFrame()
    {
        // Press and Release fire only on a change in the finger state, not every frame a finger
        // rests on the pad.
        if (touchHeld == touchThisFrame)
            return;
        touchHeld = touchThisFrame;
        Apply();
    }

    void Apply()
    {
        // The pad stays held while either source holds it. Only when both have let go does Release
        // fire.
        bool h = pointerHeld || touchHeld;
        if (h == held)
            return;

        held = h;
        if (held) Press();
        else Release();
    }

    void Update()
    {
        if (action == Action.MuteMusic && material != null)
        {
            // 9 and 8 are Icon.SpeakerMuted and Icon.Speaker by their position in the Icon enum.
            material.SetFloat(IconId,
                MusicPlayer.Instance != null && MusicPlayer.Instance.Muted ? 9f : 8f);
        }

        float target = held ? 1f : 0f;
        press = Mathf.MoveTowards(press, target,
            Time.unscaledDeltaTime * (held ? 14f : 6f));
        if (material != null)
            material.SetFloat(PressId, press);

        // A small squash reads better than a flat colour change on something this large.
        float s = 1f - press * 0.06f;
        // The scale goes from 1 at rest to 0.94 fully pressed.
        transform.localScale = new Vector3(s, s, 1f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerHeld = true;
        Apply();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerHeld = false;
        Apply();
    }

    void Press()
    {
        switch (action)
        {
            case Action.MoveLeft: TouchInput.Horizontal = -1f; break;
            case Action.MoveRight: TouchInput.Horizontal = 1f; break;
            case Action.Jump:
                TouchInput.JumpHeld = true;
                TouchInput.PressJump();
                break;
            case Action.Attack:
                TouchInput.PressAttack();
                TouchInput.AttackHeld = true;
                break;
            case Action.Sprint: TouchInput.SprintHeld = true; break;
            case Action.Restart: GameFlow.RestartLevel(); break;
            case Action.MuteMusic:
                if (MusicPlayer.Instance != null)
                    MusicPlayer.Instance.ToggleMute();
                break;
            case Action.Settings: SettingsMenu.Open(); break;
            case Action.Dash: TouchInput.PressDash(); break;
            case Action.TimeSlow: TouchInput.PressTime(); break;
            case Action.Spell: TouchInput.PressSpell(); break;
        }
    }

    void Release()
    {
        switch (action)
        {
            // Only drop back to zero, so both pads can be held at once without the later
            // up-edge cancelling the earlier one.
            case Action.MoveLeft:
                if (TouchInput.Horizontal < 0f) TouchInput.Horizontal = 0f;
                break;
            case Action.MoveRight:
                if (TouchInput.Horizontal > 0f) TouchInput.Horizontal = 0f;
                break;
            case Action.Jump: TouchInput.JumpHeld = false; break;
            case Action.Attack: TouchInput.AttackHeld = false; break;
            case Action.Sprint: TouchInput.SprintHeld = false; break;
        }
    }

    /// <summary>
    /// Belt and braces for the same reason VirtualJoystick has one: a panel closing or a
    /// pause can swallow the up-edge of a held press, and a direction left at -1 would keep
    /// the player walking.
    /// </summary>
    void OnDisable()
    {
        // Only pads that were held are released. Actions with no Release case, such as Restart,
        // are unaffected.
        if (held)
            Release();
        pointerHeld = touchHeld = touchThisFrame = held = false;
    }

    void OnDestroy()
    {
        // Each pad owns a Material instance, and these are rebuilt whenever the touch
        // scheme changes. They are tiny, but there is no reason to leave them around.
        if (material != null)
            Destroy(material);
    }
}

/// <summary>
/// Drag-from-anywhere-in-a-circle stick. The knob follows the finger and is clamped
/// to the base radius; Horizontal reaches the full ±1 at the rim, and a dead zone at
/// the centre means resting on the stick is not input.
///
/// The stick also records the id of the finger driving it, so TouchControls can release
/// it when that finger lifts. OnDisable releases it as well, so a missed up-edge cannot
/// leave the player drifting for the rest of the level.
/// </summary>
public class VirtualJoystick : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public RectTransform knob;
    public Material material;
    public float radius = 100f;
    public float deadZone = 0.18f;

    RectTransform rect;
    Vector2 offset;
    bool held;
    bool stickSprint;
    int claimedTouch = -1;

    static readonly int PressId = Shader.PropertyToID("_Press");

    /// <summary>The finger currently driving this stick, or -1.</summary>
    public int ClaimedTouch { get { return claimedTouch; } }

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData e)
    {
        held = true;
        Track(e);
    }

    public void OnDrag(PointerEventData e)
    {
        if (held)
            Track(e);
    }

    public void OnPointerUp(PointerEventData e)
    {
        held = false;
        offset = Vector2.zero;
        Push();
    }

    void OnDisable()
    {
        held = false;
        // The finger claim is dropped too, so a re-enabled stick waits for a fresh touch.
        claimedTouch = -1;
        offset = Vector2.zero;
        Push();
    }

    public bool Contains(Vector2 screenPoint)
    {
        return rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, screenPoint, null);
    }

    public void TakeTouch(int touchId, Vector2 screenPoint)
    {
        claimedTouch = touchId;
        held = true;
        TrackScreen(screenPoint);
    }

    public void ReleaseTouch()
    {
        claimedTouch = -1;
        held = false;
        offset = Vector2.zero;
        Push();
    }

    public void TrackScreen(Vector2 screenPoint)
    {
        Vector2 local;
        // A null camera matches the ScreenSpaceOverlay canvas, as in Contains.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out local);
        offset = Vector2.ClampMagnitude(local, radius);
        Push();
    }

    void Track(PointerEventData e)
    {
        Vector2 local;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rect, e.position, e.pressEventCamera, out local);
        offset = Vector2.ClampMagnitude(local, radius);
        Push();
    }

    void Push()
    {
        if (knob != null)
            knob.anchoredPosition = offset;

        // Max(1, radius) avoids dividing by a zero radius. Example with deadZone 0.18: h = 0.59
        // gives InverseLerp(0.18, 1, 0.59) = 0.5. Anything under 0.18 gives 0, and the rim gives
        // ±1.
        float h = offset.x / Mathf.Max(1f, radius);
        TouchInput.Horizontal = Mathf.Abs(h) < deadZone
            ? 0f
            : Mathf.Sign(h) * Mathf.InverseLerp(deadZone, 1f, Mathf.Abs(h));
        // Only the stick's own crossings write it, so a held sprint pad is not cleared every frame.
        bool far = Mathf.Abs(h) > 0.75f;
        if (far != stickSprint) TouchInput.SprintHeld = stickSprint = far;

        if (material != null)
            material.SetFloat(PressId, held ? 1f : 0f);
    }
}

/// <summary>
/// Virtual input that TouchControls writes and PlayerMovement reads, merged with the
/// keyboard so a touchscreen laptop still responds to both.
/// </summary>
public static class TouchInput
{
    /// <summary>
    /// Horizontal input from -1 to 1, written by the move pads or the stick.
    /// </summary>
    public static float Horizontal { get; set; }
    /// <summary>
    /// Held state, kept alongside the one-shot jump press.
    /// </summary>
    public static bool JumpHeld { get; set; }
    public static bool SprintHeld { get; set; }
    public static bool AttackHeld { get; set; }

    /// <summary>
    /// -10 keeps a press that never happened outside the two-frame window from the first frame:
    /// frameCount 0 minus -10 is 10, which is more than 1. A sentinel of 0 would fire a phantom
    /// press on frames 0 and 1.
    /// </summary>
    static int jumpPressFrame = -10;
    static int attackPressFrame = -10;
    static int dashPressFrame = -10;
    static int timePressFrame = -10;
    static int spellPressFrame = -10;

    public static void PressJump()
    {
        jumpPressFrame = Time.frameCount;
    }

    public static void PressAttack()
    {
        attackPressFrame = Time.frameCount;
    }

    /// <summary>A tap, read with the same two-frame window as jump.</summary>
    public static void PressDash()
    {
        dashPressFrame = Time.frameCount;
    }

    public static void PressTime()
    {
        timePressFrame = Time.frameCount;
    }

    public static void PressSpell()
    {
        spellPressFrame = Time.frameCount;
    }

    public static bool ConsumeSpellPress()
    {
        if (Time.frameCount - spellPressFrame > 1)
            return false;
        // Resetting to the sentinel makes the press fire once even though the window spans two
        // frames.
        spellPressFrame = -10;
        return true;
    }

    public static bool ConsumeDashPress()
    {
        if (Time.frameCount - dashPressFrame > 1)
            return false;
        dashPressFrame = -10;
        return true;
    }

    public static bool ConsumeTimePress()
    {
        if (Time.frameCount - timePressFrame > 1)
            return false;
        timePressFrame = -10;
        return true;
    }

    /// <summary>
    /// Edge-triggered: two frames wide, not one. Update order between the writer and the
    /// reader is not guaranteed, so a one-frame window could lose the jump without an error.
    /// The consume clears it, so a press still fires exactly once.
    /// </summary>
    public static bool ConsumeJumpPress()
    {
        // A press stamped on frame F is accepted on F and F+1, and refused from F+2 on (difference
        // 2 > 1).
        if (Time.frameCount - jumpPressFrame > 1)
            return false;
        jumpPressFrame = -10;
        return true;
    }

    public static bool ConsumeAttackPress()
    {
        if (Time.frameCount - attackPressFrame > 1)
            return false;
        attackPressFrame = -10;
        return true;
    }

    public static void Clear()
    {
        Horizontal = 0f;
        JumpHeld = false;
        SprintHeld = false;
        AttackHeld = false;
        jumpPressFrame = -10;
        attackPressFrame = -10;
        dashPressFrame = -10;
        timePressFrame = -10;
        spellPressFrame = -10;
    }
}
