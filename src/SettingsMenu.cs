using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The settings screen behind the gear pad: the control scheme (the two move pads or a
/// joystick), the music (on or off, and how loud) and the way back to the game.
///
/// It sits on the TouchControls object, which hands it the art for a stone panel, wooden
/// buttons and a frame after adding it, so the screen is built on the first Open rather than
/// in Awake. It has its own overlay canvas beside the pads rather than under them, because a
/// change of scheme throws the pads' canvas away while this one is still open.
///
/// The game is paused while it is open (Time.timeScale = 0) and the touch pads are let go;
/// closing gives the time back.
/// </summary>
public class SettingsMenu : MonoBehaviour
{
    [Header("Art")]
    [Tooltip("Font of every caption. Left empty, the built-in one is used.")]
    public Font font;
    [Tooltip("Stone for the panel. Left empty, the panel is a flat dark grey.")]
    public Texture panelTexture;
    [Tooltip("Wood for the buttons. Left empty, they are a flat brown.")]
    public Texture woodTexture;
    [Tooltip("Sliced frame drawn round the panel. Left empty, the panel gets a gold outline.")]
    public Sprite frameSprite;

    /// <summary>True while the screen is up; the pads and kill rewards defer to it.</summary>
    public static bool IsOpen { get; private set; }

    static SettingsMenu instance;

    GameObject root;
    Text schemeLabel, muteLabel, musicLabel;
    Button muteButton;
    float savedTimeScale = 1f;

    static readonly Vector2 Half = new Vector2(0.5f, 0.5f);
    static readonly Color Ink = new Color(1f, 0.93f, 0.78f, 1f);
    static readonly Color Wood = new Color(0.46f, 0.31f, 0.17f, 1f);

    // On every enable, not once in Awake: after a side room that had its own menu, the level's
    // one must take the gear back.
    void OnEnable()
    {
        instance = this;
    }

    /// <summary>Opens the screen and pauses the game. Does nothing while it is already open.</summary>
    public static void Open()
    {
        if (IsOpen || instance == null) return;
        instance.Show();
    }

    void Show()
    {
        if (root == null) Build();
        Refresh();
        root.SetActive(true);

        savedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        // A pad held as the menu opens would otherwise keep him running once it closes.
        TouchInput.Clear();
        IsOpen = true;
    }

    void Update()
    {
        if (!IsOpen) return;
        // The menu owns the clock while it is open: a time slow running out would otherwise set
        // it back to 1 behind the menu.
        Time.timeScale = 0f;

        var kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame) Close();
    }

    void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        if (root != null) root.SetActive(false);
        // A time slow still running keeps the scale it was at. Anything else gets 1: a kill's
        // hit-stop that ended while the menu was up must not leave the world crawling at its 0.05.
        Time.timeScale = TimeSlow.Active ? savedTimeScale : 1f;
    }

    /// <summary>Switched off or destroyed with the menu open (a scene change), the game must not stay paused.</summary>
    void OnDisable()
    {
        Close();
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Runs when the game starts, even with domain reload off in the editor, so a play session
    /// never begins behind a menu the last one left open.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Forget()
    {
        IsOpen = false;
        instance = null;
    }

    // ---------------------------------------------------------------
    // The options.
    // ---------------------------------------------------------------

    void SwitchScheme()
    {
        // TouchControls hears Changed and rebuilds its pads in the new scheme.
        GameSettings.Controls = GameSettings.Controls == GameSettings.Scheme.Joystick
            ? GameSettings.Scheme.Pads : GameSettings.Scheme.Joystick;
        Refresh();
    }

    void ToggleMute()
    {
        if (MusicPlayer.Instance != null) MusicPlayer.Instance.ToggleMute();
        Refresh();
    }

    /// <summary>Steps the music level by a tenth, kept on whole tenths.</summary>
    void StepMusic(int tenths)
    {
        GameSettings.Music = Mathf.Clamp01((Mathf.RoundToInt(GameSettings.Music * 10f) + tenths) / 10f);
        Refresh();
    }

    void Refresh()
    {
        schemeLabel.text = GameSettings.Controls == GameSettings.Scheme.Joystick
            ? "Kontroller: Joystick" : "Kontroller: Tuşlar";
        bool hasMusicPlayer = MusicPlayer.Instance != null;
        muteButton.interactable = hasMusicPlayer;
        muteLabel.text = hasMusicPlayer && MusicPlayer.Instance.Muted ? "Müzik: Kapalı" : "Müzik: Açık";
        musicLabel.text = "Müzik sesi: %" + Mathf.RoundToInt(GameSettings.Music * 100f);
    }

    // ---------------------------------------------------------------
    // Building the screen.
    // ---------------------------------------------------------------

    void Build()
    {
        if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        root = new GameObject("SettingsCanvas");
        root.transform.SetParent(transform, false);
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the pads (100), below the paywall and the market (120).
        canvas.sortingOrder = 110;
        var scaler = root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;
        // Its own raycaster: the pads' one is switched off on a real touchscreen.
        root.AddComponent<GraphicRaycaster>();

        // Dim backdrop that swallows clicks so the world underneath is inert.
        Board("Dim", root.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero,
            null, new Color(0f, 0f, 0f, 0.7f)).raycastTarget = true;

        var panel = Board("Panel", root.transform, Half, Half, Vector2.zero, new Vector2(820, 700),
            panelTexture, new Color(0.17f, 0.16f, 0.18f, 0.97f));
        if (frameSprite != null)
        {
            var frame = Board("Frame", panel.transform, Vector2.zero, Vector2.one, Vector2.zero,
                Vector2.zero, null, Color.white) as Image;
            frame.sprite = frameSprite;
            frame.type = Image.Type.Sliced;
            frame.pixelsPerUnitMultiplier = 0.6f;
        }
        else
        {
            var outline = panel.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.85f, 0.68f, 0.32f, 0.9f);
            outline.effectDistance = new Vector2(3, 3);
        }

        Label("Title", panel.transform, new Vector2(0, 262), new Vector2(740, 90),
            64, FontStyle.Bold, new Color(1f, 0.86f, 0.5f), "AYARLAR");

        schemeLabel = WoodButton("Scheme", panel.transform, new Vector2(0, 140), new Vector2(560, 90),
            SwitchScheme);
        muteLabel = WoodButton("Mute", panel.transform, new Vector2(0, 30), new Vector2(560, 90),
            ToggleMute);
        muteButton = muteLabel.GetComponentInParent<Button>();

        WoodButton("MusicDown", panel.transform, new Vector2(-230, -80), new Vector2(100, 90),
            () => StepMusic(-1)).text = "−";
        musicLabel = Label("MusicLevel", panel.transform, new Vector2(0, -80), new Vector2(340, 90),
            34, FontStyle.Bold, Ink, "");
        WoodButton("MusicUp", panel.transform, new Vector2(230, -80), new Vector2(100, 90),
            () => StepMusic(1)).text = "+";

        WoodButton("Close", panel.transform, new Vector2(0, -240), new Vector2(420, 90),
            Close).text = "Kapat";

        root.SetActive(false);
    }

    /// <summary>
    /// A rectangle showing the texture if there is one, or the flat colour if not. A full-screen
    /// anchor pair stretches it over its parent.
    /// </summary>
    static Graphic Board(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
        Vector2 pos, Vector2 size, Texture texture, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer));
        go.transform.SetParent(parent, false);

        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = Half;
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;
        if (anchorMin == Vector2.zero && anchorMax == Vector2.one)
        {
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        Graphic g;
        if (texture != null)
        {
            var raw = go.AddComponent<RawImage>();
            raw.texture = texture;
            raw.color = Color.white;
            g = raw;
        }
        else
        {
            var image = go.AddComponent<Image>();
            image.color = color;
            g = image;
        }
        // Clicks are off by default; the backdrop and the buttons switch them on.
        g.raycastTarget = false;
        return g;
    }

    Text Label(string name, Transform parent, Vector2 pos, Vector2 size,
        int fontSize, FontStyle style, Color color, string text)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        go.transform.SetParent(parent, false);

        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = rect.anchorMax = Half;
        rect.pivot = Half;
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;

        var label = go.GetComponent<Text>();
        label.font = font;
        label.fontSize = fontSize;
        label.fontStyle = style;
        label.color = color;
        label.text = text;
        label.alignment = TextAnchor.MiddleCenter;
        label.raycastTarget = false;
        label.horizontalOverflow = HorizontalWrapMode.Wrap;
        label.verticalOverflow = VerticalWrapMode.Overflow;
        return label;
    }

    /// <summary>A wooden board that acts as a button; returns its caption, for the caller to fill.</summary>
    Text WoodButton(string name, Transform parent, Vector2 pos, Vector2 size, System.Action onClick)
    {
        var board = Board(name, parent, Half, Half, pos, size, woodTexture, Wood);
        board.raycastTarget = true;

        var button = board.gameObject.AddComponent<Button>();
        button.targetGraphic = board;
        Color fill = board.color;
        var colors = button.colors;
        colors.highlightedColor = new Color(fill.r * 1.10f, fill.g * 1.10f, fill.b * 1.10f);
        colors.pressedColor = new Color(fill.r * 0.8f, fill.g * 0.8f, fill.b * 0.8f);
        colors.disabledColor = new Color(fill.r, fill.g, fill.b, 0.45f);
        button.colors = colors;
        // Wrapped because onClick takes a UnityAction, not a System.Action.
        button.onClick.AddListener(() => onClick());

        return Label("Label", board.transform, Vector2.zero, size, 34, FontStyle.Bold, Ink, "");
    }
}
