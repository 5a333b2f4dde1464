using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

/// <summary>
/// Plays the opening film, full screen, on top of everything, before the game is
/// allowed to begin. The film is shown whole over a black backdrop, never cropped.
///
/// When it ends, or is skipped, the music and picture fade out and the next scene is
/// loaded with Time.timeScale back to 1.
/// </summary>
public class IntroPlayer : MonoBehaviour
{
    public VideoClip film;
    public AudioClip music;
    [Range(0f, 1f)] public float musicVolume = 0.7f;
    public string nextScene = "SampleScene";
    public float fadeOut = 0.8f;

    [Tooltip("Film speed. 1.25 plays the opening a quarter faster; the music keeps "
           + "its pitch and is faded with the film.")]
    public float playbackSpeed = 1.44f;

    [Tooltip("Seconds before a tap is allowed to skip, so a stray touch on launch "
           + "does not cut it.")]
    public float skipLockout = 0.6f;

    VideoPlayer         player;
    AudioSource         source;
    UnityEngine.UI.RawImage screen;
    RenderTexture       texture;
    CanvasGroup         fade;
    bool                leaving;
    float               startedAt;

    void Awake()
    {
        // A scene left paused or slowed would otherwise carry that speed into the film scene; the
        // fade itself runs on unscaled time either way.
        Time.timeScale = 1f;
        BuildScreen();

        player                     = gameObject.AddComponent<VideoPlayer>();
        player.playOnAwake         = false;
        player.clip                = film;
        player.renderMode          = VideoRenderMode.RenderTexture;
        player.audioOutputMode     = VideoAudioOutputMode.None; // the music is a separate track
        player.isLooping           = false;
        player.skipOnDrop          = true;
        // With looping off, this fires once at the film's end; Leave ignores any repeat call.
        player.loopPointReached   += _ => Leave();
        player.prepareCompleted   += OnPrepared;

        source             = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.loop        = false;
        source.clip        = music;
        source.volume      = musicVolume;
    }

    void Start()
    {
        // Unscaled time, so the skip lockout counts the same whatever timeScale a caller sets.
        startedAt = Time.unscaledTime;

        // Without a film the fade starts at once; leaving is then set, so Update never tries a
        // skip.
        if (film == null) { Leave(); return; }

        // At least 16 pixels a side, so a clip that reports a zero size still gets a valid
        // texture.
        int w = (int)Mathf.Max(16, film.width);
        int h = (int)Mathf.Max(16, film.height);

        texture        = new RenderTexture(w, h, 0);
        player.targetTexture = texture;
        screen.texture       = texture;
        FitScreen(w, h);

        // Play is deferred to OnPrepared; nothing is shown or heard before preparation completes.
        player.Prepare();
    }

    // Prepared, not played yet: a frame is not drawn off a video that has not warmed.
    void OnPrepared(VideoPlayer vp)
    {
        // Speed is applied after preparation and before Play.
        vp.playbackSpeed = playbackSpeed;
        vp.Play();
        // The music starts together with the first frame, so the two begin in step.
        if (music != null) source.Play();
    }

    void Update()
    {
        // Once leaving, further presses change nothing.
        if (leaving)                                       return;
        if (Time.unscaledTime - startedAt < skipLockout)   return;

        if (Pressed()) Leave();
    }

    // Any tap, click, key or button skips the film: a player who has seen it once
    // should not be made to sit through it twice.
    static bool Pressed()
    {
        var t = UnityEngine.InputSystem.Touchscreen.current;
        if (t != null && t.primaryTouch.press.wasPressedThisFrame) return true;

        var m = UnityEngine.InputSystem.Mouse.current;
        if (m != null && m.leftButton.wasPressedThisFrame) return true;

        var k = UnityEngine.InputSystem.Keyboard.current;
        if (k != null && k.anyKey.wasPressedThisFrame) return true;

        var g = UnityEngine.InputSystem.Gamepad.current; // "A"/cross, or Start
        if (g != null && (g.buttonSouth.wasPressedThisFrame || g.startButton.wasPressedThisFrame))
            return true;

        return false;
    }

    void Leave()
    {
        // Film end, skip and missing film all arrive here; only the first starts the fade.
        if (leaving) return;
        leaving = true;
        StartCoroutine(FadeAndLoad());
    }

    System.Collections.IEnumerator FadeAndLoad()
    {
        // The fade starts from the current volume, so the music does not jump.
        float startVolume = source != null ? source.volume : 0f;

        // Unscaled, so the fade still runs with timeScale at 0. With fadeOut 0.8, at t = 0.4 k is
        // 0.5: half volume, half-black overlay. A fadeOut of 0 or less skips the loop and loads at
        // once.
        for (float t = 0f; t < fadeOut; t += Time.unscaledDeltaTime)
        {
            float k = t / fadeOut;
            if (source != null) source.volume = Mathf.Lerp(startVolume, 0f, k);
            if (fade   != null) fade.alpha     = k;
            yield return null;
        }

        // Stopped only once the overlay is fully black, so the cut is never seen.
        if (player != null) player.Stop();
        GameFlow.LoadLevel(nextScene);
    }

    void OnDestroy()
    {
        // This component created the texture, so it releases it; otherwise it stays allocated
        // after the scene goes.
        if (texture != null) { texture.Release(); Destroy(texture); }
    }

    // ------------------------------------------------------------------

    void BuildScreen()
    {
        var go = new GameObject("IntroCanvas");
        var c  = go.AddComponent<Canvas>();
        c.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Above any overlay canvas with a lower sorting order.
        c.sortingOrder = 50;

        var s = go.AddComponent<CanvasScaler>();
        s.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(1920, 1080);
        s.matchWidthOrHeight  = 0.5f;

        // Children draw in order: black backdrop, film, hint, then fade, so the fade covers
        // everything.
        var black = new GameObject("Black", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        black.transform.SetParent(go.transform, false);
        Stretch(black.GetComponent<RectTransform>());
        black.GetComponent<Image>().color = Color.black;

        var filmObject = new GameObject("Film", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
        filmObject.transform.SetParent(go.transform, false);
        screen       = filmObject.GetComponent<RawImage>();
        screen.color = Color.white;
        var rt = screen.rectTransform;
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot     = new Vector2(0.5f, 0.5f);
        // A 16:9 starting size; FitScreen replaces it once the film's size is known.
        rt.sizeDelta = new Vector2(1920, 1080);

        var hint = new GameObject("Hint", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        hint.transform.SetParent(go.transform, false);
        var hr = hint.GetComponent<RectTransform>();
        hr.anchorMin        = hr.anchorMax = new Vector2(1, 0);
        hr.pivot            = new Vector2(1, 0);
        hr.anchoredPosition = new Vector2(-36, 28);
        hr.sizeDelta        = new Vector2(500, 40);
        var txt = hint.GetComponent<Text>();
        txt.font      = UnityEngine.Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        txt.fontSize  = 22;
        txt.alignment = TextAnchor.LowerRight;
        txt.color     = new Color(1, 1, 1, 0.55f);
        txt.text      = "geçmek için dokun";

        var f = new GameObject("Fade", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image),
                               typeof(CanvasGroup));
        f.transform.SetParent(go.transform, false);
        Stretch(f.GetComponent<RectTransform>());
        var fi = f.GetComponent<Image>();
        fi.color = Color.black;
        fade = f.GetComponent<CanvasGroup>();
        fade.alpha = 0f;
        // The overlay does not catch UI raycasts.
        fade.blocksRaycasts = false;
    }

    void FitScreen(int w, int h)
    {
        // The largest rectangle of the film's own shape that fits the canvas. The scaler makes the
        // canvas 1920x1080 only on a 16:9 screen; on a 4:3 one it is narrower, on a wide phone lower.
        float shape = (float)w / h;
        Rect area = ((RectTransform)screen.transform.parent).rect;
        float areaW = area.width, areaH = area.height;

        // Fit by width first, then by height if that is too tall. On a 16:9 screen a 1440x1080
        // film: 1920 wide would need 1440 high, so it becomes 1440x1080 with side bars. A 2.39:1
        // film stays 1920 wide at about 803 high.
        float fitW = areaW, fitH = areaW / shape;
        if (fitH > areaH) { fitH = areaH; fitW = areaH * shape; }

        screen.rectTransform.sizeDelta = new Vector2(fitW, fitH);
    }

    static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }
}
