using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// THE MARKET — a small wooden stall beside the road where the merchant
/// sells to anyone who walks up.
///
/// Opening it stops time (Time.timeScale = 0), so nobody can be hit
/// while they are buying. Closing it puts the old time scale back.
///
/// It covers the whole screen with a dimmed backdrop and a single card:
/// the title, the player's purse, the armour turning on its stand, what
/// it is, what it costs, and the way out.
///
/// MOCKUP, like everything the merchant stocks: this is here to read
/// well, not to ship.
/// </summary>
public class MarketOverlay : MonoBehaviour
{
    /// <summary>
    /// The one open overlay, or null. Show hands this back instead of building a second one, and
    /// Close clears it only when it is still this instance.
    /// </summary>
    public static MarketOverlay Current { get; private set; }

    private Font font;
    private float savedTimeScale = 1f;
    private Transform shelf;
    private GameObject rig;          // the modelled armour's display rig
    private Transform turning;       // what the turntable spins
    private RenderTexture shot;      // the picture the preview camera renders
    private Material metal;          // the model's runtime steel
    private Text purse;
    private Text note;
    private Button buyButton;

    private static readonly Vector2 Half = new Vector2(0.5f, 0.5f);

    // ---------------------------------------------------------------
    // Entry.
    // ---------------------------------------------------------------

    public static MarketOverlay Show(string title, string greeting)
    {
        // A second Show while one is open returns the open one unchanged, and the new title and
        // greeting are ignored.
        if (Current != null) return Current;
        var market = new GameObject("Market").AddComponent<MarketOverlay>();
        market.Build(title, greeting);
        Current = market;
        return market;
    }

    private void Build(string title, string greeting)
    {
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        // The scale is saved before it is zeroed, so Close restores whatever was running, which
        // need not be 1.
        savedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        TouchInput.Clear();   // no swing lands on the frame it opens

        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Overlay canvases draw in sortingOrder, so this card sits above overlay canvases with a
        // lower order.
        canvas.sortingOrder = 120;
        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 blends width and height matching on a log scale, i.e. a geometric mean.
        // At 1280x1024 the width factor is 0.667 and the height factor 0.948, giving a scale of
        // about 0.795.
        scaler.matchWidthOrHeight = 0.5f;
        gameObject.AddComponent<GraphicRaycaster>();

        // Everything else on screen is dimmed: while you are buying,
        // the market is the only thing in the world.
        Panel("Dim", transform, Vector2.zero, Vector2.one, Vector2.zero,
            Vector2.zero, new Color(0f, 0f, 0f, 0.72f)).raycastTarget = true;

        // ---- the card ---------------------------------------------
        var card = Panel("Card", transform, Half, Half, Vector2.zero,
            new Vector2(1040, 660), new Color(0.09f, 0.08f, 0.06f, 0.97f));
        var cardOutline = card.gameObject.AddComponent<Outline>();
        cardOutline.effectColor = new Color(0.85f, 0.68f, 0.32f, 0.9f);
        cardOutline.effectDistance = new Vector2(3, 3);

        Label("Title", card.transform, new Vector2(0, 232), new Vector2(940, 84),
            60, FontStyle.Bold, new Color(1f, 0.86f, 0.5f), title);

        purse = Label("Purse", card.transform, new Vector2(0, 168), new Vector2(940, 44),
            30, FontStyle.Normal, new Color(1f, 0.9f, 0.55f, 0.95f), Purse());

        // ---- the counter (right) and the wares (left) --------------
        var counter = Panel("Counter", card.transform, Half, Half,
            new Vector2(0, -6), new Vector2(920, 300), new Color(0.16f, 0.13f, 0.1f));
        shelf = counter.transform;

        // Where the armour turns on its stand: a plinth, a turntable that
        // spins, and a camera rendering that table into `shot`, which the
        // RawImage over the plinth shows.
        var table = Panel("Stand", counter.transform, Half, Half,
            new Vector2(-280f, 0), new Vector2(300, 280),
            new Color(0.10f, 0.08f, 0.06f));
        // This has to run before the RawImage below, because it creates `shot`. Called later,
        // view.texture would be set to null.
        BuildTurntable();

        // A RawImage is an ordinary Graphic, so it lays out, clips, fades
        // and raycasts like any other element of this card — which is why
        // the picture of the armour can be a plain child of the panel
        // instead of a second, 3D-rendered canvas to keep in step.
        var viewGo = new GameObject("Armour", typeof(RectTransform),
            typeof(CanvasRenderer), typeof(RawImage));
        viewGo.transform.SetParent(table.transform, false);
        var viewRect = (RectTransform)viewGo.transform;
        viewRect.anchorMin = Vector2.zero;
        viewRect.anchorMax = Vector2.one;
        viewRect.offsetMin = Vector2.zero;
        viewRect.offsetMax = Vector2.zero;
        var view = viewGo.GetComponent<RawImage>();
        view.texture = shot;
        // The picture ignores clicks, so it never blocks anything layered over the stand.
        view.raycastTarget = false;

        Label("Name", counter.transform, new Vector2(140, 92), new Vector2(560, 54),
            40, FontStyle.Bold, new Color(1f, 0.9f, 0.62f), "ÇELİK ZIRH");
        Label("Blurb", counter.transform, new Vector2(140, 40), new Vector2(560, 56),
            26, FontStyle.Italic, new Color(0.86f, 0.84f, 0.78f, 0.92f), greeting);
        Label("Stat", counter.transform, new Vector2(140, -2), new Vector2(560, 40),
            26, FontStyle.Bold, new Color(0.72f, 0.86f, 1f, 0.95f),
            "Fiziksel savunma  +" + 5f);

        // A thing you already own is a thing there is nothing to buy.
        bool owned = Goods.HasSteelArmour;
        buyButton = MakeButton("Buy", counter.transform, new Vector2(140, -60),
            new Vector2(430, 76),
            owned ? new Color(0.30f, 0.32f, 0.30f) : new Color(0.85f, 0.68f, 0.32f),
            new Color(0.12f, 0.09f, 0.03f),
            owned ? "ZIRH SENDE" : "SATIN AL  ·  " + 200 + " ALTIN",
            Buy);
        // Ownership is read once, when the card is built. After that only Buy changes the button.
        buyButton.interactable = !owned;

        note = Label("Note", counter.transform, new Vector2(140, -122), new Vector2(560, 40),
            24, FontStyle.Normal, new Color(0.85f, 0.85f, 0.9f, 0.9f), "");

        // ---- leaving -----------------------------------------------
        MakeButton("Close", card.transform, new Vector2(0, -232), new Vector2(420, 82),
            new Color(0.85f, 0.68f, 0.32f), new Color(0.12f, 0.09f, 0.03f),
            "YOLUNA DEVAM ET", Close);
    }

    public Transform Shelf => shelf;

    // ---------------------------------------------------------------
    // Plumbing.
    // ---------------------------------------------------------------

    /// <summary>
    /// The little stage the armour turns on, and the camera that films it.
    ///
    /// Built at runtime: the armour model from Resources with a steel
    /// material of its own, and a light and a camera the market owns
    /// outright. `rig` starts far below the world so the game camera
    /// never sees it. The spin only runs while this overlay is open.
    /// </summary>
    private void BuildTurntable()
    {
        // The texture is square (512x512) with a 16-bit depth buffer and 4x MSAA. The RawImage
        // stretches it to fill the 300x280 stand.
        shot = new RenderTexture(512, 512, 16) { name = "MarketPreview", antiAliasing = 4 };

        rig = new GameObject("MarketTurntable");
        // The rig is far below the world, out of the game camera's view. The preview camera's
        // 20-unit far plane keeps the world out of the picture.
        rig.transform.position = new Vector3(0f, -1000f, 0f);

        var prefab = Resources.Load<GameObject>("ArmorMetal");
        if (prefab != null)
        {
            // The model is parented under `rig`, so destroying the rig in Close also removes the
            // model.
            var model = Object.Instantiate(prefab, rig.transform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localScale = Vector3.one;

            // Its own steel, whatever the model was imported with.
            metal = new Material(Shader.Find("Universal Render Pipeline/Lit"))
            {
                name = "M_MarketSteel (runtime)"
            };
            metal.SetColor("_BaseColor", new Color(0.62f, 0.64f, 0.7f));
            metal.SetFloat("_Metallic", 0.85f);
            metal.SetFloat("_Smoothness", 0.62f);
            foreach (var r in model.GetComponentsInChildren<Renderer>())
                r.sharedMaterial = metal;

            // `turning` is set only when the prefab loads. Update null-checks it, so an empty
            // stand does not spin.
            turning = model.transform;

            // Centre on the pivot, then size the camera from what the
            // pieces actually occupy.
            var bounds = new Bounds(model.transform.position, Vector3.zero);
            // The bounds start as a zero-sized box at the pivot, so the pivot always stays inside
            // them, even if every piece sits off to one side.
            foreach (var r in model.GetComponentsInChildren<Renderer>()) bounds.Encapsulate(r.bounds);
            // The largest side is used because the model spins: whichever face turns toward the
            // camera still fits.
            var reach = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            // This moves the bounds centre onto the rig origin, since the rig has no rotation or
            // scale and the model started at its pivot. For example, a centre 0.3 above the pivot
            // shifts the model down by 0.3.
            model.transform.localPosition = rig.transform.position - bounds.center;
            // The 0.2 floor keeps the camera from sitting on top of a tiny or empty model.
            MakeCamera(Mathf.Max(0.2f, reach));
        }
        else
        {
            Debug.LogWarning("[MarketOverlay] Resources/ArmorMetal is missing; the stand stays empty.");
            // With no model, a camera of reach 1 still renders the backdrop colour into `shot`.
            MakeCamera(1f);
        }

        // A day lamp up and to the front: the ordinary world lighting is
        // not what this picture should be lit for.
        var lampGo = new GameObject("Lamp");
        lampGo.transform.SetParent(rig.transform, false);
        lampGo.transform.localRotation = Quaternion.Euler(28f, 35f, 0f);
        var lamp = lampGo.AddComponent<Light>();
        lamp.type = LightType.Directional;
        lamp.color = new Color(1f, 0.96f, 0.9f);
        lamp.intensity = 2.1f;
        lamp.shadows = LightShadows.None;
        lamp.cullingMask = ~0;
    }

    /// <summary>
    /// Renders into `shot` with a clear background of its own, far enough
    /// back that the whole armour fits.
    /// </summary>
    private void MakeCamera(float reach)
    {
        // A perspective camera frames half its field's height at the
        // distance you put it; a quarter more leaves a margin.
        var halfField = 17f * Mathf.Deg2Rad;
        // tan(17°) is about 0.306. For reach 2 the distance is 2 × 0.5 / 0.306 × 1.25, about 4.09.
        var distance = reach * 0.5f / Mathf.Tan(halfField) * 1.25f;

        var camGo = new GameObject("PreviewCamera");
        camGo.transform.SetParent(rig.transform, false);
        camGo.transform.localPosition = new Vector3(0f, reach * 0.12f, -distance);
        camGo.transform.localRotation = Quaternion.Euler(6f, 0f, 0f);
        var cam = camGo.AddComponent<Camera>();
        cam.clearFlags = CameraClearFlags.SolidColor;
        // Alpha is 0, so pixels where nothing is drawn carry zero alpha in `shot`.
        cam.backgroundColor = new Color(0.10f, 0.08f, 0.06f, 0f);
        // 34° is twice the 17° half-field used for the distance above. Change both together or the
        // framing drifts.
        cam.fieldOfView = 34f;
        cam.nearClipPlane = 0.05f;
        // The distance passes this far plane once reach exceeds about 9.8, and the armour would be
        // clipped.
        cam.farClipPlane = 20f;
        cam.targetTexture = shot;
        cam.useOcclusionCulling = false;
    }

    private void Update()
    {
        // Unscaled time is used because timeScale is 0 while the card is open. At 42°/s one full
        // turn takes about 8.6 s.
        if (turning != null) turning.Rotate(Vector3.up, 42f * Time.unscaledDeltaTime, Space.World);

        // Escape or E leaves. `Keyboard.current` is null when no keyboard
        // is connected, so it is guarded.
        var kb = Keyboard.current;
        if (kb != null && (kb.escapeKey.wasPressedThisFrame || kb.eKey.wasPressedThisFrame))
            Close();
    }

    private void Buy()
    {
        // This guards against repeat clicks once the armour is owned.
        if (Goods.HasSteelArmour) return;

        // When the purchase fails, nothing is saved and the note shows the price against the
        // current gold.
        if (!Goods.BuySteelArmour())
        {
            note.text = "Altının yetmiyor: " + 200
                + " gerek, " + Wallet.Gold + " var.";
            return;
        }

        // A purchase is saved at once: if you close now and die before
        // another checkpoint, the coins would otherwise be back in your
        // purse and the steel gone.
        GameAudio.Checkpoint();

        purse.text = Purse();
        note.text = "Zırh senin: gelen darbelerin " + Mathf.RoundToInt(Guard() * 100f) + "%'i çeliğe çarpıyor.";
        // The caption is the Label child that MakeButton created under the button.
        var caption = buyButton.GetComponentInChildren<Text>();
        if (caption != null) caption.text = "ZIRH SENDE";
        buyButton.interactable = false;
    }

    private static string Purse()
    {
        return "Kese:  " + Wallet.Gold
             + " altın      Fiziksel savunma:  " + Goods.PhysicalDefence
             + "      Büyü savunması:  " + Goods.MagicDefence;
    }

    private static float Guard()
    {
        // Returns 0 when there is no player or the player has no Defence. The note would then read
        // 0%.
        var player = FindAnyObjectByType<PlayerController>();
        var defence = player != null ? player.GetComponent<Defence>() : null;
        return defence != null ? defence.Share(DamageKind.Physical) : 0f;
    }

    public void Close()
    {
        // Time is restored before anything is destroyed, so the world runs again on the next
        // frame.
        Time.timeScale = savedTimeScale;
        if (Current == this) Current = null;
        // The preview stage and its texture are not children of this
        // canvas, so they are destroyed separately; the texture is
        // released first.
        if (rig != null) Destroy(rig);
        // Release frees the GPU storage before the texture object itself is destroyed.
        if (shot != null) { shot.Release(); Destroy(shot); }
        if (metal != null) Destroy(metal);
        Destroy(gameObject);
    }

    // ---------------------------------------------------------------
    // uGUI helpers. Everything here is a RectTransform under a Canvas.
    // ---------------------------------------------------------------

    private static Image Panel(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
        Vector2 pos, Vector2 size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(parent, false);

        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = Half;
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;
        // Full-stretch anchors ignore pos and size. The zeroed offsets make the panel fill its
        // parent exactly.
        if (anchorMin == Vector2.zero && anchorMax == Vector2.one)
        {
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        var image = go.GetComponent<Image>();
        image.color = color;
        // Clicks are off by default. Callers that need them switch them on, as the Dim panel and
        // MakeButton do.
        image.raycastTarget = false;
        return image;
    }

    private Text Label(string name, Transform parent, Vector2 pos, Vector2 size,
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

    private Button MakeButton(string name, Transform parent, Vector2 pos, Vector2 size,
        Color fill, Color ink, string caption, System.Action onClick)
    {
        var image = Panel(name, parent, Half, Half, pos, size, fill);
        image.raycastTarget = true;

        var button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        var colors = button.colors;
        colors.highlightedColor = new Color(fill.r * 1.10f, fill.g * 1.10f, fill.b * 1.10f);
        colors.pressedColor = new Color(fill.r * 0.8f, fill.g * 0.8f, fill.b * 0.8f);
        button.colors = colors;
        // The action is wrapped in a lambda because onClick takes a UnityAction, not a
        // System.Action.
        button.onClick.AddListener(() => onClick());

        Label("Label", image.transform, Vector2.zero, size, 32, FontStyle.Bold, ink, caption);
        return button;
    }
}
