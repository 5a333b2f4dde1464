using System.Collections;
using UnityEngine;

/// <summary>
/// The level's ending, started when the gate wall breaks or, without one,
/// when the boss dies.
///
/// With a princess she walks to the knight, kisses him and hearts burst
/// between them; with the abduction set, a shadow takes her instead and the
/// crystal she leaves flies to the knight. Without a princess a crystal
/// waiting in the room flies to him. Each ends on a card, and optionally on
/// the next level.
/// </summary>
public class VictorySequence : MonoBehaviour
{
    [Header("Cast")]
    [Tooltip("Breaking this wall starts the scene. If empty, the boss's death does instead.")]
    public BreakableWall gateWall;
    public Boss  boss;
    public GameObject princess;
    public Animator  princessAnimator;
    public HeartBurst hearts;

    [Header("Staging")]
    [Tooltip("She walks out from wherever she is standing, so she can wait inside the sealed room.")]
    public bool startFromCurrentPosition = true;

    [Tooltip("Where she comes in from when not starting in place, measured from the knight.")]
    public float entryOffset = 9f;

    public float walkSpeed  = 2.4f;
    [Tooltip("How close she gets before stopping.")]
    public float standoff   = 0.95f;

    public float beatBeforeEntry  = 1.4f;
    public float kissLeadIn       = 0.6f;   // walk close, then the pose
    public float kissHold         = 2.2f;   // lock the knight in place while they kiss

    [Header("Hearts")]
    public float heartHeight = 1.45f;
    public int   extraBursts = 2;
    public float burstGap    = 0.7f;

    [Header("Abduction")]
    [Tooltip("When set, the kiss is interrupted: the shadow takes her and a crystal is left behind.")]
    public bool  abduction;
    [Tooltip("The figure that swoops down. Spawned above her, flies off with her.")]
    public GameObject shadowPrefab;
    public GameObject crystalPrefab;
    public float shadowDescendTime = 1.1f;
    public float shadowGrabHold    = 0.5f;
    public float shadowEscapeTime  = 2.2f;
    public Vector3 shadowEscapeOffset = new Vector3(16f, 18f, 4f);
    public Color   swordGlow = new Color(0.45f, 0.9f, 1f);

    [Header("Ending")]
    [Tooltip("Pause after the last heart fades before the pair turn to the camera.")]
    public float beatBeforeBow = 0.4f;
    public float turnTime      = 0.6f;

    [Header("Crystal ending")]
    [Tooltip("When there is no princess: this crystal, waiting in the room, flies to the knight instead.")]
    public Transform storyCrystal;
    public string endingText  = "GAME OVER";
    [Tooltip("Smaller line under the title. Empty for none.")]
    public string endingSubtitle = "";
    public float fadeInTime   = 1.2f;
    public Font  endingFont;

    [Tooltip("Scene loaded after the card. Empty means the game simply rests on the card.")]
    public string nextScene = "";
    [Tooltip("Seconds the card stays before the next level loads. Any press skips the wait.")]
    public float continueAfter = 5f;

    Transform player;
    PlayerController controller;
    bool started;

    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int KissHash  = Animator.StringToHash("Kiss");

    void Start()
    {
        // Left unset, whichever boss the scene holds is used; with none found and no gate wall,
        // nothing starts the ending.
        if (boss == null) boss = FindAnyObjectByType<Boss>();

        // Without a knight the sequence never starts, since OnBossDown bails out while player is
        // null.
        var pc = FindAnyObjectByType<PlayerController>();
        if (pc != null) { player = pc.transform; controller = pc; }

        // When she is to walk in from outside, she waits hidden until the fight is won.
        if (princess != null && !startFromCurrentPosition) princess.SetActive(false);

        if (princessAnimator != null) princessAnimator.SetFloat(SpeedHash, 0f);

        // A gate wall always wins over the boss: once it is set the boss's death is never listened
        // to, even when the wall has no Health.
        if (gateWall != null)
        {
            var wallHealth = gateWall.GetComponent<Health>();
            if (wallHealth != null)
            {
                wallHealth.Died += OnBossDown;
                return;
            }
        }
        else if (boss != null)
        {
            var bossHealth = boss.GetComponent<Health>();
            if (bossHealth != null) bossHealth.Died += OnBossDown;
        }
    }

    void OnDestroy()
    {
        // Both sources are unhooked whichever one was subscribed; removing a handler that was
        // never added does nothing.
        if (gateWall != null)
        {
            var wallHealth = gateWall.GetComponent<Health>();
            if (wallHealth != null) wallHealth.Died -= OnBossDown;
        }
        if (boss != null)
        {
            var bossHealth = boss.GetComponent<Health>();
            if (bossHealth != null) bossHealth.Died -= OnBossDown;
        }
    }

    void OnBossDown()
    {
        // Health.Died may fire more than once, or from both sources; started makes the ending play
        // only once.
        if (started || player == null) return;
        started = true;
        StartCoroutine(Run());
    }

    /// <summary>Plays whichever ending the scene is set up for, then the card
    /// and, if there is one, the next level.</summary>
    IEnumerator Run()
    {
        // The crystal ending never touches princess, princessAnimator or abduction.
        if (princess == null)
        {
            if (MusicPlayer.Instance != null)
                MusicPlayer.Instance.PlayVictory();

            yield return CrystalEnding();
            yield return ShowEndingCard();
            yield return WaitThenContinue();
            yield break;
        }

        // With the abduction set the victory music is held back, as the scene is not a win.
        if (!abduction && MusicPlayer.Instance != null)
            MusicPlayer.Instance.PlayVictory();

        yield return new WaitForSeconds(beatBeforeEntry);

        // She walks out from wherever she is standing, or comes in from the
        // side of the knight that has more room.
        float side;
        if (startFromCurrentPosition)
        {
            // Standing in place, she walks from whichever side she already is; level with the
            // knight counts as the right.
            side = princess.transform.position.x >= player.position.x ? 1f : -1f;
        }
        else
        {
            // A knight past x = 105 has her enter from his left, otherwise from his right; e.g. at
            // x = 110 with entryOffset 9 she appears at x = 101.
            side = player.position.x > 105f ? -1f : 1f;
            princess.transform.position = new Vector3(player.position.x + entryOffset * side,
                                                      player.position.y, player.position.z);
        }
        // Faces her toward the knight: side +1 turns her to -90°, looking along -x.
        princess.transform.rotation = Quaternion.Euler(0f, 90f * -side, 0f);
        princess.SetActive(true);
        if (princessAnimator != null) princessAnimator.SetFloat(SpeedHash, 1f);

        // Caps the walk at 12 seconds, so a knight she can never reach cannot hold the scene
        // forever.
        float guard = 0f;
        while (guard < 12f)
        {
            guard += Time.deltaTime;

            // The goal is read again each frame because the knight is still free to move until the
            // lock below.
            float goal = player.position.x + standoff * side;
            var   pos  = princess.transform.position;
            pos.x = Mathf.MoveTowards(pos.x, goal, walkSpeed * Time.deltaTime);
            pos.y = player.position.y;
            princess.transform.position = pos;

            // The 0.02 tolerance ends the walk; MoveTowards lands exactly on the goal anyway, so
            // this only matters if the knight drifts.
            if (Mathf.Abs(pos.x - goal) < 0.02f) break;
            yield return null;
        }

        if (princessAnimator != null) princessAnimator.SetFloat(SpeedHash, 0f);

        princess.transform.rotation = Quaternion.Euler(0f, 90f * -side, 0f);

        // Lock the knight in place for the whole kiss.
        if (controller != null) controller.LockMovement(kissLeadIn + kissHold);

        yield return new WaitForSeconds(kissLeadIn);

        if (abduction)
        {
            yield return Abduct(side);

            // She is gone; the card stands on its own.
            yield return ShowEndingCard();
            yield return WaitThenContinue();
            yield break;
        }

        if (princessAnimator != null) princessAnimator.SetTrigger(KissHash);

        // Midpoint of the pair, raised by heartHeight, so the hearts burst between their faces.
        Vector3 between = (princess.transform.position + player.position) * 0.5f
                       + Vector3.up * heartHeight;

        if (hearts != null) hearts.Play(between);
        GameAudio.Pickup();

        // Each extra burst is jittered a little around the midpoint so repeats do not stack on one
        // spot.
        for (int i = 0; i < extraBursts; i++)
        {
            yield return new WaitForSeconds(burstGap);
            if (hearts != null)
                hearts.Play(between + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f),
                                                  UnityEngine.Random.Range(-0.1f, 0.4f), 0f));
        }

        // Waits out the last burst's life, or 2.2 s when there are no hearts, then the beat before
        // the bow.
        yield return new WaitForSeconds((hearts != null ? hearts.duration : 2.2f) + beatBeforeBow);

        // Both turn to the camera before the card.
        if (controller != null)
        {
            // From here on the knight stays locked for good; the card and the next level follow.
            controller.LockMovement(float.MaxValue);
            controller.FaceCamera(true);
            controller.Cheer();
        }

        Quaternion from = princess.transform.rotation;
        Quaternion toCamera = Quaternion.Euler(0f, 180f, 0f);
        // Rotation eases with SmoothStep; the assignment after the loop snaps the last frame's
        // remainder.
        for (float t = 0f; t < turnTime; t += Time.deltaTime)
        {
            princess.transform.rotation = Quaternion.Slerp(from, toCamera,
                Mathf.SmoothStep(0f, 1f, t / turnTime));
            yield return null;
        }
        // Ensures the final angle even when turnTime is zero and the loop never ran.
        princess.transform.rotation = toCamera;

        yield return ShowEndingCard();
        yield return WaitThenContinue();
    }

    /// <summary>After the ending card is up, sit on it until the player says
    /// so — or long enough that they have read it — then take them to the
    /// next level. Any press counts, whatever they are gaming on.</summary>
    IEnumerator WaitThenContinue()
    {
        // Without a next scene the sequence ends on the card and rests there.
        if (string.IsNullOrEmpty(nextScene)) yield break;

        float waited = 0f;
        while (waited < continueAfter && !AnyPress())
        {
            // Unscaled time, so a paused or slowed time scale does not stretch the wait.
            waited += Time.unscaledDeltaTime;
            yield return null;
        }

        GameFlow.LoadLevel(nextScene);
    }

    /// <summary>The shadow comes down, takes her and flies off; the crystal
    /// she leaves behind goes to the knight.</summary>
    IEnumerator Abduct(float side)
    {
        // Locked indefinitely; nothing in this class releases it.
        if (controller != null) controller.LockMovement(float.MaxValue);

        // Her position before the grab; the crystal's spawn and sink are measured from it, not
        // from where she is carried.
        Vector3 her = princess.transform.position;

        // Dimmed, not erased, while the shadow comes down, and brought back
        // as it leaves.
        Light sun = FindSun();
        // With no directional light, 1 stands in so the intensity math still has a base.
        float sunBase = sun != null ? sun.intensity : 1f;

        GameObject shadow = null;

        if (shadowPrefab != null)
        {
            // Spawns 14 units above her, facing the same way she walks.
            shadow = Instantiate(shadowPrefab, her + Vector3.up * 14f,
                                 Quaternion.Euler(0f, 90f * -side, 0f));
            GameAudio.SpellCast();

            Vector3 from = shadow.transform.position;
            Vector3 to   = her + Vector3.up * 0.15f;
            for (float t = 0f; t < shadowDescendTime; t += Time.deltaTime)
            {
                float f = Mathf.SmoothStep(0f, 1f, t / shadowDescendTime);
                // SmoothStep then squared, so the shadow starts slow and lands hard; the sun dims
                // to 35% in step.
                shadow.transform.position = Vector3.Lerp(from, to, f * f);
                if (sun != null) sun.intensity = Mathf.Lerp(sunBase, sunBase * 0.35f, f);
                yield return null;
            }
            shadow.transform.position = to;
        }

        // She has been walking — straighten her up before the pose takes her,
        // or she vanishes leaning halfway down.
        if (princessAnimator != null) princessAnimator.SetFloat(SpeedHash, 0f);
        GameAudio.SpellHit();
        GameAudio.PlayerHurt();

        if (shadow != null)
        {
            // Parented keeping her world position, so she travels with the shadow and is destroyed
            // with it.
            princess.transform.SetParent(shadow.transform, true);
        }

        yield return new WaitForSeconds(shadowGrabHold);

        // The crystal left where she was taken.
        GameObject crystal = null;
        if (crystalPrefab != null)
        {
            crystal = Instantiate(crystalPrefab,
                                  her + Vector3.up * 1.6f, Quaternion.identity);

            // Not a pickup: it goes to the knight on its own.
            Collider c = crystal.GetComponent<Collider>();
            // Disabled so the knight's collider cannot pick it up as ordinary loot.
            if (c != null) c.enabled = false;

            Crystal crystalPickup = crystal.GetComponent<Crystal>();
            if (crystalPickup != null) CrystalCounter.Unregister(crystalPickup);   // not a treasure
        }

        if (shadow != null)
        {
            Vector3 back = shadow.transform.position;
            // The escape leans to her side of the knight in x; y and z stay fixed.
            Vector3 away = back + new Vector3(shadowEscapeOffset.x * side,
                                              shadowEscapeOffset.y,
                                              shadowEscapeOffset.z);

            for (float t = 0f; t < shadowEscapeTime; t += Time.deltaTime)
            {
                float f = t / shadowEscapeTime;

                shadow.transform.position = Vector3.Lerp(back, away, f * f);

                // The crystal sinks a little as she is carried off.
                if (crystal != null && t < 0.5f)
                {
                    crystal.transform.position = Vector3.Lerp(her + Vector3.up * 1.6f,
                                                              her + Vector3.up * 0.9f, t / 0.5f);
                }

                if (sun != null)
                    sun.intensity = Mathf.Lerp(sunBase * 0.35f, sunBase,
                                               Mathf.Clamp01((f - 0.4f) / 0.6f));

                yield return null;
            }

            Destroy(shadow);
        }
        else if (princess != null)
        {
            princess.SetActive(false);
        }

        // Restores exact brightness; the loop's last frame stops short of it.
        if (sun != null) sun.intensity = sunBase;

        // Rest on it, so the player sees it, then it flies to the knight's hand.
        yield return new WaitForSeconds(0.4f);

        if (crystal != null)
        {
            // Aims for his hand on the crystal's side of him: half a unit out, 1.1 up.
            Vector3 hand = player.position + new Vector3(
                                0.5f * (crystal.transform.position.x >= player.position.x ? 1f : -1f),
                                1.1f, 0f);
            Vector3 start = crystal.transform.position;

            for (float t = 0f; t < 0.5f; t += Time.deltaTime)
            {
                crystal.transform.position = Vector3.Lerp(start, hand,
                    Mathf.SmoothStep(0f, 1f, t / 0.5f));
                yield return null;
            }
            Destroy(crystal);
        }

        GameAudio.Pickup();

        // A glow of the sword's own colour, so it reads as its gift.
        StartCoroutine(SwordGlow());

        if (hearts != null) hearts.Play(player.position + Vector3.up * 1.2f);

        yield return new WaitForSeconds(1.2f);

        if (controller != null)
        {
            controller.FaceCamera(true);
            controller.Cheer();
        }

        yield return new WaitForSeconds(turnTime);
    }

    /// <summary>No princess: the crystal waiting in the room rises and flies
    /// to the knight's hand, then he turns to the camera and cheers.</summary>
    IEnumerator CrystalEnding()
    {
        // Same opening beat as the princess's entry.
        yield return new WaitForSeconds(beatBeforeEntry);

        if (controller != null) controller.LockMovement(float.MaxValue);

        if (storyCrystal != null)
        {
            Vector3 start = storyCrystal.position;
            Vector3 lift  = start + Vector3.up * 1.2f;

            for (float t = 0f; t < 0.8f; t += Time.deltaTime)
            {
                storyCrystal.position = Vector3.Lerp(start, lift,
                    Mathf.SmoothStep(0f, 1f, t / 0.8f));
                yield return null;
            }

            // Not to his feet — up level with his hand.
            Vector3 hand = player.position + new Vector3(
                                0.5f * (lift.x >= player.position.x ? 1f : -1f),
                                1.1f, 0f);

            for (float t = 0f; t < 0.9f; t += Time.deltaTime)
            {
                storyCrystal.position = Vector3.Lerp(lift, hand,
                    Mathf.SmoothStep(0f, 1f, t / 0.9f));
                yield return null;
            }

            // Destroys the whole object, so storyCrystal is gone if the ending ran again.
            Destroy(storyCrystal.gameObject);
        }

        GameAudio.Pickup();
        StartCoroutine(SwordGlow());

        if (hearts != null) hearts.Play(player.position + Vector3.up * 1.2f);

        yield return new WaitForSeconds(1.2f);

        if (controller != null)
        {
            controller.FaceCamera(true);
            controller.Cheer();
        }

        yield return new WaitForSeconds(turnTime);
    }

    /// <summary>A point light in the colour of the sword, attached to the
    /// knight: it flares up, then settles to a softer glow.</summary>
    IEnumerator SwordGlow()
    {
        // Parented to the knight, so it follows him; it is never destroyed and stays at 2.2 after
        // three seconds.
        var rig  = new GameObject("SwordGlow");
        rig.transform.SetParent(player, false);
        rig.transform.localPosition = new Vector3(0.6f, 1.0f, -0.5f);

        var light = rig.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = swordGlow;
        light.range = 6f;
        light.intensity = 0f;

        for (float t = 0f; t < 3f; t += Time.deltaTime)
        {
            // Up to 6 over 0.6 s, then down to 2.2 over the remaining 2.4 s.
            light.intensity = t < 0.6f
                ? Mathf.Lerp(0f, 6f, t / 0.6f)
                : Mathf.Lerp(6f, 2.2f, (t - 0.6f) / 2.4f);
            yield return null;
        }
    }

    static Light FindSun()
    {
        // Takes the first directional light found; with several, which one is unspecified.
        var lights = FindObjectsByType<Light>(FindObjectsSortMode.None);
        foreach (var l in lights)
            if (l.type == LightType.Directional) return l;
        return null;
    }

    /// <summary>Any key, or a button worth anything on a pad. A touch also
    /// counts — on a phone there is nowhere else to press. Presses over the
    /// UI do not count.</summary>
    static bool AnyPress()
    {
        var ui = UnityEngine.EventSystems.EventSystem.current;
        // Presses over UI are ignored, so tapping the buy button does not also skip the card.
        if (ui != null && ui.IsPointerOverGameObject()) return false;

        // Consuming these clears the on-screen presses so they do not also leak into gameplay.
        if (TouchInput.ConsumeJumpPress() || TouchInput.ConsumeAttackPress())
            return true;

        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null && kb.anyKey.wasPressedThisFrame) return true;

        var pad = UnityEngine.InputSystem.Gamepad.current;
        // Only south and start count on a pad, not every button.
        if (pad != null && (pad.buttonSouth.wasPressedThisFrame
                         || pad.startButton.wasPressedThisFrame)) return true;

        var ts = UnityEngine.InputSystem.Touchscreen.current;
        return ts != null && ts.primaryTouch.press.wasPressedThisFrame;
    }

    /// <summary>The title and the reason, on its own card. Drawn in code, as
    /// the game's other overlays are, so there is nothing to set up in the
    /// scene — it is just there when the sequence asks for it.</summary>
    IEnumerator ShowEndingCard()
    {
        // Falls back to the built-in font so labels never render without one.
        if (endingFont == null) endingFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        var root = new GameObject("EndingCard", typeof(RectTransform));

        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Drawn above ordinary overlays with a lower sorting order.
        canvas.sortingOrder = 90;

        var scaler = root.AddComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode         = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight  = 0.5f;

        var group = root.AddComponent<CanvasGroup>();
        group.alpha = 0f;
        // Clicks pass through the card unless the buy button is added below.
        group.blocksRaycasts = false;

        // Dims the scene behind the title.
        var dimObj = new GameObject("Dim", typeof(RectTransform), typeof(CanvasRenderer),
                                    typeof(UnityEngine.UI.Image));
        dimObj.transform.SetParent(root.transform, false);
        var dimRt = dimObj.GetComponent<RectTransform>();
        dimRt.anchorMin = Vector2.zero;
        dimRt.anchorMax = Vector2.one;
        dimRt.offsetMin = Vector2.zero;
        dimRt.offsetMax = Vector2.zero;
        dimObj.GetComponent<UnityEngine.UI.Image>().color = new Color(0f, 0f, 0f, 0.35f);

        // A dark copy offset behind the title, so it reads on a bright sky
        // as well as in the sealed room.
        var shadow = MakeLabel(root.transform, new Vector2(6f, -6f),
                               new Color(0f, 0f, 0f, 0.8f));
        var text   = MakeLabel(root.transform, Vector2.zero,
                               new Color(1f, 0.92f, 0.55f, 1f));
        shadow.text = text.text = endingText;

        if (!string.IsNullOrEmpty(endingSubtitle))
        {
            var sub = MakeLabel(root.transform, new Vector2(0f, -110f),
                                new Color(0.92f, 0.94f, 1f, 0.95f));
            sub.fontSize  = 44;
            sub.fontStyle = FontStyle.Normal;
            sub.text = endingSubtitle;

            var subShadow = MakeLabel(root.transform, new Vector2(3f, -113f),
                                      new Color(0f, 0f, 0f, 0.7f));
            subShadow.fontSize  = 44;
            subShadow.fontStyle = FontStyle.Normal;
            subShadow.text = endingSubtitle;
            // Moved to the subtitle's index, placing the shadow before it so it draws underneath.
            subShadow.transform.SetSiblingIndex(sub.transform.GetSiblingIndex());
        }

        // Only where there is somewhere to go next, and only until the full
        // version is owned.
        if (abduction && !string.IsNullOrEmpty(nextScene) && !Purchases.HasFullVersion)
        {
            root.AddComponent<UnityEngine.UI.GraphicRaycaster>();

            // The card must take raycasts or the button cannot be clicked.
            group.blocksRaycasts = true;

            var buyObj = new GameObject("Buy", typeof(RectTransform), typeof(CanvasRenderer),
                                        typeof(UnityEngine.UI.Image));
            buyObj.transform.SetParent(root.transform, false);

            var buyRt = buyObj.GetComponent<RectTransform>();
            buyRt.anchorMin = buyRt.anchorMax = new Vector2(0.5f, 0.5f);
            buyRt.pivot = new Vector2(0.5f, 0.5f);
            buyRt.anchoredPosition = new Vector2(0f, -230f);
            buyRt.sizeDelta = new Vector2(620f, 96f);

            var buyImg = buyObj.GetComponent<UnityEngine.UI.Image>();
            buyImg.color = new Color(1f, 0.78f, 0.3f, 1f);

            var buyButton = buyObj.AddComponent<UnityEngine.UI.Button>();
            buyButton.targetGraphic = buyImg;

            var caption = MakeLabel(buyObj.transform, Vector2.zero,
                                    new Color(0.15f, 0.1f, 0.02f, 1f));
            caption.rectTransform.anchoredPosition = Vector2.zero;
            caption.rectTransform.sizeDelta = buyRt.sizeDelta;
            caption.fontSize = 36;
            caption.text = "TAM SÜRÜMÜ AL  ·  " + Purchases.PriceText;

            var skip = MakeLabel(root.transform, new Vector2(0f, -400f),
                                 new Color(0.85f, 0.88f, 1f, 0.8f));
            skip.fontSize  = 28;
            skip.fontStyle = FontStyle.Normal;
            skip.text = "ya da devam edip 2. bölümü dene";

            buyButton.onClick.AddListener(() =>
            {
                caption.text = "Mağazaya bağlanılıyor…";
                buyButton.interactable = false;
                Purchases.Buy(ok =>
                {
                    caption.text = ok ? "Tam sürüm açıldı!" : "Satın alma tamamlanmadı";
                    // Failure re-enables the button for another try; success leaves it disabled.
                    buyButton.interactable = !ok;
                });
            });
        }

        // Unscaled time so the card fades even with time stopped.
        for (float t = 0f; t < fadeInTime; t += Time.unscaledDeltaTime)
        {
            group.alpha = Mathf.SmoothStep(0f, 1f, t / fadeInTime);
            yield return null;
        }
        group.alpha = 1f;
    }

    UnityEngine.UI.Text MakeLabel(Transform parent, Vector2 offset, Color color)
    {
        var go = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer),
                                typeof(UnityEngine.UI.Text));
        go.transform.SetParent(parent, false);

        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        // Raised a little above centre.
        rt.anchoredPosition = offset + new Vector2(0f, 60f);
        rt.sizeDelta = new Vector2(1400f, 220f);

        var text = go.GetComponent<UnityEngine.UI.Text>();
        text.font = endingFont;
        text.fontSize  = 132;
        text.fontStyle = FontStyle.Bold;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = color;
        // Labels never catch clicks, so text over the button does not block it.
        text.raycastTarget = false;

        return text;
    }
}
