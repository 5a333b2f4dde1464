/*
 * Builds and runs a single modal purchase prompt entirely from code. Show creates the object,
 * stores the two callbacks and calls Build, which pauses time and lays out a screen-space canvas
 * with a backdrop, a card, labels and three buttons. Buy and Restore pass store results either to
 * Unlocked, which closes after a short delay and then runs onUnlocked, or back to SetBusy, which
 * shows the failure and leaves the overlay open. Back closes at once and runs onBack. Close
 * restores the saved time scale and clears Current, so a later Show builds a fresh overlay.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Modal paywall shown when the player reaches a level that has no
/// full-version entitlement (<see cref="Purchases.HasFullVersion"/>).
///
/// It builds its whole UI in code - a dim full-screen panel with a title, a
/// short pitch, the localized price and three buttons (Buy / Restore / Back) -
/// so it works on any level without a prefab or a scene-specific layout. The
/// game is paused (timeScale 0) while it is open; a successful purchase or
/// restore unpauses and continues. Back closes it and runs the caller's back action.
/// </summary>
public class PaywallOverlay : MonoBehaviour
{
    /// <summary>
    /// Runs only after a successful buy or restore, and only after the overlay has closed.
    /// </summary>
    Action onUnlocked;
    /// <summary>The visible paywall, if any. Only one is allowed at a time.</summary>
    public static PaywallOverlay Current { get; private set; }

    /// <summary>
    /// Runs after Close, so the time scale is already restored when a callback such as a scene load
    /// executes.
    /// </summary>
    Action onBack;
    Text status;
    Button buyButton;
    Font font;
    /// <summary>
    /// Holds the time scale that was in effect before Build paused the game. Close writes it back,
    /// so a caller that was running at 0.5 gets 0.5 back rather than 1.
    /// </summary>
    float savedTimeScale = 1f;

    public static PaywallOverlay Show(string title, string body, Action onUnlocked, Action onBack)
    {
        // A second Show while one is open returns the existing overlay and discards the new title,
        // body and callbacks.
        if (Current != null) return Current;
        var go = new GameObject("Paywall");
        var rx = go.AddComponent<PaywallOverlay>();
        rx.onUnlocked = onUnlocked;
        rx.onBack = onBack;
        rx.Build(title, body);
        Current = rx;
        return rx;
    }

    void Build(string title, string body)
    {
        // The font has to be loaded before any Label call, because Label reads this field.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // The time scale must be captured before the next line sets it to zero; otherwise Close
        // would restore 0 and leave the game frozen.
        savedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        TouchInput.Clear();

        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sorting order of 120 draws this canvas above overlay canvases that have a lower order.
        canvas.sortingOrder = 120;
        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 weighs width and height equally, so the 1920x1080 layout scales sensibly
        // on other aspect ratios.
        scaler.matchWidthOrHeight = 0.5f;
        gameObject.AddComponent<GraphicRaycaster>();

        // Dim backdrop that swallows clicks so the world underneath is inert.
        var dim = Panel("Dim", transform, Vector2.zero, Vector2.one,
                        Vector2.zero, Vector2.zero, new Color(0f, 0f, 0f, 0.7f));
        // Panel turns raycasting off, so it is switched back on here so the full-screen dim
        // catches clicks outside the card.
        dim.raycastTarget = true;

        var card = Panel("Card", transform,
                         new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                         Vector2.zero, new Vector2(1000, 640),
                         new Color(0.08f, 0.09f, 0.14f, 0.96f));
        var outline = card.gameObject.AddComponent<Outline>();
        outline.effectColor = new Color(1f, 0.85f, 0.45f, 0.9f);
        outline.effectDistance = new Vector2(3, 3);

        Label("Title", card.transform, new Vector2(0, 220), new Vector2(920, 90),
              64, FontStyle.Bold, new Color(1f, 0.92f, 0.55f, 1f), title);
        Label("Body", card.transform, new Vector2(0, 100), new Vector2(880, 150),
              32, FontStyle.Normal, new Color(0.92f, 0.94f, 1f, 0.95f), body)
              .alignment = TextAnchor.UpperCenter;

        // Only the buy button is kept, because SetBusy toggles only its interactable state.
        buyButton = MakeButton("Buy", card.transform, new Vector2(0, -30),
            new Vector2(560, 96), new Color(1f, 0.78f, 0.30f, 1f),
            new Color(0.15f, 0.10f, 0.02f, 1f),
            "TAM SÜRÜMÜ AL  ·  " + Purchases.PriceText, Buy);

        MakeButton("Restore", card.transform, new Vector2(-190, -195),
            new Vector2(340, 72), new Color(0.22f, 0.25f, 0.35f, 1f),
            new Color(0.95f, 0.95f, 1f, 1f),
            "Satın alımı geri yükle", Restore);

        MakeButton("Back", card.transform, new Vector2(190, -195),
            new Vector2(340, 72), new Color(0.22f, 0.25f, 0.35f, 1f),
            new Color(0.95f, 0.95f, 1f, 1f),
            "Vadiye dön", Back);

        // Starts empty, then receives the progress and result messages.
        status = Label("Status", card.transform, new Vector2(0, -272),
            new Vector2(880, 44), 26, FontStyle.Normal,
            new Color(0.8f, 0.85f, 1f, 0.9f), "");
    }

    void Buy()
    {
        SetBusy("Mağazaya bağlanılıyor…");
        // On failure, passing false re-enables the buy button and keeps the overlay open so the
        // player can retry.
        Purchases.Buy(ok =>
        {
            if (ok) Unlocked("Teşekkürler! Tam sürüm açıldı.");
            else SetBusy("Satın alma tamamlanmadı.", false);
        });
    }

    void Restore()
    {
        SetBusy("Satın alımlar kontrol ediliyor…");
        Purchases.Restore(ok =>
        {
            if (ok) Unlocked("Satın alım geri yüklendi.");
            else SetBusy("Bu hesapta satın alım bulunamadı.", false);
        });
    }

    void Back()
    {
        Close();
        onBack?.Invoke();
    }

    void Unlocked(string message)
    {
        if (status != null) status.text = message;
        // Brief confirmation, then reveal the levels beyond the wall.
        PurchaseRunner.After(0.9f, () =>
        {
            // Closing inside the delayed callback keeps the confirmation visible for about 0.9
            // seconds, with time still paused until then.
            Close();
            onUnlocked?.Invoke();
        });
    }

    /// <summary>
    /// Busy defaults to true, which disables Buy while a store call is pending; failure paths pass
    /// false to turn it back on.
    /// </summary>
    void SetBusy(string message, bool busy = true)
    {
        if (status != null) status.text = message;
        if (buyButton != null) buyButton.interactable = !busy;
    }

    void Close()
    {
        Time.timeScale = savedTimeScale;
        if (Current == this) Current = null;
        // The callers invoke their callbacks after this line within the same call, which still
        // works because Destroy takes effect later in the frame.
        Destroy(gameObject);
    }

    // ---- UI construction helpers -------------------------------------------

    static Image Panel(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
                       Vector2 pos, Vector2 size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        // With stretched anchors, zero offsets make the panel fill its parent exactly, overriding
        // pos and size.
        if (anchorMin == Vector2.zero && anchorMax == Vector2.one) { rt.offsetMin = rt.offsetMax = Vector2.zero; }
        var img = go.GetComponent<Image>();
        img.color = color;
        // Raycasting is off by default so decorative panels never block clicks; the dim backdrop
        // and buttons turn it back on.
        img.raycastTarget = false;
        return img;
    }

    Text Label(string name, Transform parent, Vector2 pos, Vector2 size,
               int fontSize, FontStyle style, Color color, string text)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        var t = go.GetComponent<Text>();
        t.font = font;
        t.fontSize = fontSize;
        t.fontStyle = style;
        t.color = color;
        t.text = text;
        t.alignment = TextAnchor.MiddleCenter;
        t.raycastTarget = false;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        return t;
    }

    Button MakeButton(string name, Transform parent, Vector2 pos, Vector2 size,
                      Color fill, Color ink, string caption, Action onClick)
    {
        var img = Panel(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                        pos, size, fill);
        img.raycastTarget = true;
        var btn = img.gameObject.AddComponent<Button>();
        btn.targetGraphic = img;
        var cb = btn.colors;
        // Hover is 10% brighter, pressed is 20% darker and disabled keeps the fill at 45% alpha.
        // For example, a fill of (1, 0.78, 0.30) highlights to (1.1, 0.858, 0.33).
        cb.highlightedColor = new Color(fill.r * 1.1f, fill.g * 1.1f, fill.b * 1.1f, 1f);
        cb.pressedColor = new Color(fill.r * 0.8f, fill.g * 0.8f, fill.b * 0.8f, 1f);
        cb.disabledColor = new Color(fill.r, fill.g, fill.b, 0.45f);
        btn.colors = cb;
        // The lambda adapts the System.Action to the UnityAction that onClick expects.
        btn.onClick.AddListener(() => onClick());

        var t = Label("Label", img.transform, Vector2.zero, size,
                      size.y > 80 ? 34 : 28, FontStyle.Bold, ink, caption);
        t.raycastTarget = false;
        return btn;
    }
}
