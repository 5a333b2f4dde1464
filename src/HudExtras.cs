/*
 * Builds a styled heads-up display at runtime around bars already in the scene, then keeps it in
 * step with game state. Start creates the panel, frame, heart, gem icon, crystal row, and key,
 * time and spell readouts, then calls BuildExperience, BuildStats and BuildStreak. Those methods
 * and Start subscribe to static events on Experience, Wallet, KillRewards and CrystalCounter, and
 * OnDestroy removes every one of those handlers. Update polls the time-slow charge, key, spell
 * cooldown, stats and streak each frame, while LateUpdate eases the XP fill and the level and gold
 * pops. Most art is generated in code into lazily cached static sprites. When a crystal prefab and
 * the TransparentFX layer exist, an off-screen camera renders a spinning crystal into a texture
 * that the gem icons show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dressing around the scene's bars: a backing panel and frame, a heart,
/// crystals, key, time and spell readouts, experience, gold, stats and a
/// streak readout. Built at runtime beside them, so the scene is untouched.
/// </summary>
public class HudExtras : MonoBehaviour
{
    /// <summary>
    /// MakeImage gives every new image this sprite before the caller replaces it; when it is left
    /// empty, Start copies it from the scene's HealthBarBG image.
    /// </summary>
    public Sprite barSprite;
    public Font font;

    /// <summary>
    /// One tint shared by the panel frame, the inner hairline, the divider, every bar outline and
    /// the boss frame and title, so changing it recolours all the trim at once.
    /// </summary>
    public Color gold = new Color(0.88f, 0.72f, 0.38f, 1f);

    [Header("Dressing")]
    public Sprite frameSprite;
    public Sprite dividerSprite;

    /// <summary>
    /// The panel and stats plates don't use this colour as given: red and green are scaled by 0.9
    /// and alpha is raised to at least 0.92. The default (0.06, 0.045, 0.08, 0.74) therefore shows
    /// as (0.054, 0.0405, 0.08, 0.92).
    /// </summary>
    public Color panelColor = new Color(0.06f, 0.045f, 0.08f, 0.74f);
    public Color heartColor = new Color(0.95f, 0.22f, 0.28f, 1f);

    Text keyBadge, spell;
    Image timeFill, timeBg;
    RectTransform gemRow;
    /// <summary>
    /// One RawImage per crystal slot; RefreshCrystals only ever adds to this list and hides the
    /// slots beyond the current total.
    /// </summary>
    readonly List<RawImage> gems = new List<RawImage>();
    public Color gemColor = new Color(0.45f, 0.9f, 1f, 1f);
    public Color gemEmptyColor = new Color(0.3f, 0.36f, 0.48f, 0.6f);
    RectTransform streakRoot;
    Text streakLabel, streakCount;
    Image streakBar;
    /// <summary>
    /// streakPop holds the unscaled time of the last kill and streakFade the unscaled time by which
    /// the readout has faded out; neither is a duration.
    /// </summary>
    float streakPop, streakFade;
    /// <summary>
    /// Kept so Update can shrink or grow the top panel and its frame together when the spell line
    /// appears or disappears.
    /// </summary>
    RectTransform panelRect, frameRect;

    /// <summary>
    /// The level's crystal prefab; its meshes are spun in front of a small
    /// camera to draw the gem icons in 3D.
    /// </summary>
    [Tooltip("The level's crystal prefab; its meshes are spun in front of a small camera to draw the gem icons in 3D.")]
    public GameObject crystalPrefab;
    /// <summary>
    /// Non-null only when BuildGemRig finished; MakeRaw, Start and RefreshCrystals all branch on it
    /// to choose between the rendered crystal and the flat generated gem.
    /// </summary>
    RenderTexture gemRT;
    /// <summary>
    /// The spinning model; its parent is the rig root that OnDestroy removes.
    /// </summary>
    Transform gemModel;

    /// <summary>
    /// Static caches, so the generated textures are built once and then reused by every HudExtras
    /// instance and every later scene load.
    /// </summary>
    static Sprite heartSprite, gemSprite, gradientSprite, glossSprite, swordSprite, shieldSprite, sparkSprite;

    /// <summary>
    /// Order matters here: font and barSprite must be set before the first MakeText or MakeImage,
    /// and BuildGemRig must run before the gem icon and RefreshCrystals read gemRT.
    /// </summary>
    void Start()
    {
        if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        Transform healthBG = transform.Find("HealthBarBG");
        // Done before any MakeImage call, because MakeImage assigns barSprite as each new image's
        // starting sprite.
        if (barSprite == null && healthBG) barSprite = healthBG.GetComponent<Image>().sprite;

        // Backing panel and gold frame behind everything.
        Image panel = MakeImage("Panel", new Vector2(PanelX, PanelY), new Vector2(PanelW, PanelH),
                                panelColor, Image.Type.Sliced);
        panel.sprite = PlateSprite();
        // The default panelColor comes out as (0.054, 0.0405, 0.08, 0.92): darker in red and green
        // and nearly opaque whatever alpha the inspector holds.
        panel.color = new Color(panelColor.r * 0.9f, panelColor.g * 0.9f, panelColor.b,
                                Mathf.Max(panelColor.a, 0.92f));
        // Moving the panel to index 0 makes it draw behind the scene's own bars, which were
        // children of this transform before Start ran.
        panel.transform.SetAsFirstSibling();
        Image frame = MakeImage("Frame", new Vector2(PanelX, PanelY), new Vector2(PanelW, PanelH), gold,
                                Image.Type.Sliced);
        if (frameSprite != null)
        {
            frame.sprite = frameSprite;
            // A multiplier under 1 draws a sliced sprite's borders larger, here at 1/0.6 of their
            // size, so the inspector frame reads heavier.
            frame.pixelsPerUnitMultiplier = 0.6f;
        }
        // Index 1 puts the frame directly over the panel but still under everything else,
        // including the scene's bars.
        frame.transform.SetSiblingIndex(1);
        // The hairline sits 9 units inside the panel on every side: the panel starts at (22, -20)
        // and this at (31, -29), and 480 - 18 = 462 wide, 182 - 18 = 164 tall.
        hairline = MakeImage("Hairline", new Vector2(31, -29), new Vector2(462, 164),
                             gold * new Color(1f, 1f, 1f, 0.42f), Image.Type.Sliced);
        hairline.sprite = HairlineSprite();
        hairline.transform.SetSiblingIndex(2);

        // The heart sits in the left column, beside where the health bar is moved to.
        MakeImage("Heart", new Vector2(36, -30), new Vector2(50, 48), heartColor, Image.Type.Simple)
            .sprite = HeartSprite();
        if (healthBG)
        {
            RectTransform bg = healthBG.GetComponent<RectTransform>();
            // The scene's health bar is moved and resized to the shared bar column, from x 92
            // across 386 units, so it lines up with the time and crystal rows.
            bg.anchoredPosition = new Vector2(BarX, -40);
            bg.sizeDelta = new Vector2(BarW, 26);
            Transform fill = healthBG.Find("HealthBarFill");
            // The fill may be missing; DressBar then only styles the track and adds the outline.
            DressBar(healthBG.GetComponent<Image>(), fill ? fill.GetComponent<Image>() : null, 0.9f);
        }
        Image divider = MakeImage("Divider", new Vector2(BarX, -72), new Vector2(BarW, 10),
                                  gold * new Color(1, 1, 1, 0.8f), Image.Type.Sliced);
        if (dividerSprite != null)
        {
            divider.sprite = dividerSprite;
            divider.type = Image.Type.Sliced;
            divider.pixelsPerUnitMultiplier = 0.9f;
        }
        else
            divider.rectTransform.sizeDelta = new Vector2(BarW, 2);

        BuildGemRig();
        // With a rendered texture, the large icon uses the texture at 40x40 and its own colours;
        // otherwise a 32x32 flat gem tinted gemColor takes its place, shifted 4 units to stay
        // centred.
        if (gemRT != null)
            MakeRaw("Gem", new Vector2(40, -80), new Vector2(40, 40), Color.white, (RectTransform)transform);
        else
            MakeImage("Gem", new Vector2(44, -84), new Vector2(32, 32), gemColor, Image.Type.Simple)
                .sprite = GemSprite();

        // A row of crystal slots, left to right, lit as crystals are collected.
        GameObject row = new GameObject("GemRow", typeof(RectTransform));
        row.transform.SetParent(transform, false);
        gemRow = row.GetComponent<RectTransform>();
        // Top-left anchors and pivot match MakeImage and MakeRaw, so the slot positions
        // RefreshCrystals sets are measured from the row's top-left corner.
        gemRow.anchorMin = new Vector2(0, 1);
        gemRow.anchorMax = new Vector2(0, 1);
        gemRow.pivot = new Vector2(0, 1);
        gemRow.anchoredPosition = new Vector2(BarX, -82);
        gemRow.sizeDelta = new Vector2(BarW, 30);

        // Placed at x 372 on the crystal row's line, so the key label overlaps the right end of
        // that row when many crystals fill it.
        keyBadge = MakeText("KeyBadge", new Vector2(372, -84), 22, TextAnchor.UpperLeft,
                            new Color(1f, 0.88f, 0.45f));

        timeBg = MakeImage("TimeBarBG", new Vector2(BarX, -118), new Vector2(BarW, 12),
                           new Color(0, 0, 0, 0.7f), Image.Type.Sliced);
        timeFill = MakeImage("TimeBarFill", Vector2.zero, Vector2.zero,
                             new Color(0.7f, 0.55f, 1f), Image.Type.Filled, timeBg.rectTransform);
        // The fill is stretched over its track; DressBar then insets it by 2 units on every side.
        timeFill.rectTransform.anchorMin = Vector2.zero;
        timeFill.rectTransform.anchorMax = Vector2.one;
        timeFill.rectTransform.offsetMin = Vector2.zero;
        timeFill.rectTransform.offsetMax = Vector2.zero;
        DressBar(timeBg, timeFill, 0.55f);

        // Empty until CrystalSpell.Unlocked; Update shrinks the panel while this text is empty.
        spell = MakeText("Spell", new Vector2(BarX, -132), 20, TextAnchor.UpperLeft,
                         new Color(0.62f, 0.85f, 1f));
        BuildExperience();
        BuildStats();
        BuildStreak();
        // Stored only now, after all the Build methods, because Update resizes these two to follow
        // the spell line.
        panelRect = panel.rectTransform;
        frameRect = frame.rectTransform;
        DressBossBar();

        // These two calls run before subscribing, so the first RefreshCrystals below reads the
        // counter after that reset rather than an earlier level's values.
        PlayerInventory.Clear();
        CrystalCounter.ResetCollected();
        CrystalCounter.Changed += RefreshCrystals;
        RefreshCrystals();
    }

    /// <summary>
    /// The boss bar was built in the scene with plain sprites; give it the
    /// same frame, fill and title styling as our bars.
    /// </summary>
    void DressBossBar()
    {
        Transform bar = transform.Find("BossBar");
        // A scene without a BossBar child keeps its plain HUD; nothing else here depends on the
        // boss bar.
        if (bar == null) return;

        Transform bg = bar.Find("BossBarBG");
        if (bg != null)
        {
            RectTransform bgRt = bg.GetComponent<RectTransform>();
            // The frame is a child of the boss track, stretched 10 units past it on each side so
            // it wraps the bar whatever size the scene gave it.
            Image frame = MakeImage("BossFrame", Vector2.zero, Vector2.zero, gold,
                                    Image.Type.Sliced, bgRt);
            frame.rectTransform.anchorMin = Vector2.zero;
            frame.rectTransform.anchorMax = Vector2.one;
            frame.rectTransform.offsetMin = new Vector2(-10, -10);
            frame.rectTransform.offsetMax = new Vector2(10, 10);
            if (frameSprite != null) { frame.sprite = frameSprite; frame.pixelsPerUnitMultiplier = 0.6f; }
            frame.raycastTarget = false;

            Transform fill = bg.Find("BossBarFill");
            if (fill != null)
            {
                Image fillImage = fill.GetComponent<Image>();
                // The boss fill takes the same gradient and horizontal fill as the HUD bars, so
                // its fillAmount drives it the same way.
                fillImage.sprite = GradientSprite();
                fillImage.type = Image.Type.Filled;
                fillImage.fillMethod = Image.FillMethod.Horizontal;
            }
        }

        Transform title = bar.Find("BossName");
        if (title != null)
        {
            Text name = title.GetComponent<Text>();
            name.font = font;
            name.fontSize = 30;
            name.fontStyle = FontStyle.Bold;
            name.color = gold;
            // The check stops a second Outline being stacked when the title already has one.
            if (title.GetComponent<Outline>() == null)
            {
                Outline o = title.gameObject.AddComponent<Outline>();
                o.effectColor = new Color(0, 0, 0, 0.85f);
                o.effectDistance = new Vector2(1.5f, -1.5f);
            }
        }
    }

    void OnDestroy()
    {
        // The events are static, so a destroyed HUD left subscribed would keep being called; each
        // of the seven handlers added in Start, BuildExperience and BuildStreak is removed here.
        CrystalCounter.Changed -= RefreshCrystals;
        KillRewards.StreakChanged -= OnStreak;
        Experience.Gained -= OnExperience;
        Experience.LevelledUp -= OnLevelUp;
        Experience.Reset -= RefreshExperience;
        Wallet.Changed -= OnGold;
        Wallet.Reset -= RefreshGold;
        // The icon rig stands at the scene's root: it, its copied materials and its texture go too.
        if (gemModel != null)
        {
            // The materials were created with new Material in BuildGemRig and belong to no object,
            // so destroying the rig alone would leave them behind.
            foreach (Renderer r in gemModel.GetComponentsInChildren<Renderer>()) Destroy(r.sharedMaterial);
            // The model's parent is the GemRig root, which also holds the icon camera, so both go
            // together.
            Destroy(gemModel.parent.gameObject);
        }
        // The render texture is also a loose object, released separately from the rig.
        if (gemRT != null) Destroy(gemRT);
    }

    void OnGold(int change, int total)
    {
        // Gaining gold punches the number, same as a level-up does the badge.
        if (change > 0) goldPop = 1f;
        // Losses and zero changes refresh the number without the pop.
        RefreshGold();
    }

    void RefreshGold()
    {
        // Guards against gold events arriving before BuildExperience has created the text.
        if (goldText != null)
            goldText.text = Wallet.Gold.ToString();
    }

    Text levelBadge;
    RectTransform medallionRect;
    Image hairline;
    Image xpBg, xpFill;
    float badgePop;   // 0..1, eased back towards 0 after a level-up

    /// The fill shown on the XP bar; it grows smoothly instead of snapping on a kill.
    float fillShown;
    Text goldText;
    float goldPop;    // 0..1 pop when gold is gained

    // Sprites built once and shared by every plate, bar and trim.
    static Sprite plateSprite, hairlineSprite, trackSprite, medallionSprite, coinSprite;

    /// Level badge, XP bar and gold: the player's progress.
    void BuildExperience()
    {
        // A medallion: dark metal inside a gold band.
        Image medallion = MakeImage("Medallion", new Vector2(36, -131), new Vector2(36, 36),
                                    Color.white, Image.Type.Simple);
        // The medallion sprite carries its own colours, which is why the image is tinted white.
        medallion.sprite = MedallionSprite();

        // The number sits inside the medallion rather than beside it.
        levelBadge = MakeText("Level", Vector2.zero, 20, TextAnchor.MiddleCenter, levelColor);
        // MakeText always parents to the HUD root, so the badge is moved under the medallion with
        // its local values kept and then stretched over it.
        levelBadge.rectTransform.SetParent(medallion.rectTransform, false);
        levelBadge.rectTransform.anchorMin = Vector2.zero;
        levelBadge.rectTransform.anchorMax = Vector2.one;
        levelBadge.rectTransform.offsetMin = Vector2.zero;
        // Lowering the top edge by 1 unit nudges the centred number half a unit down inside the
        // ring.
        levelBadge.rectTransform.offsetMax = new Vector2(0, -1);
        medallionRect = medallion.rectTransform;

        float rightEdge = 344f;     // where the XP bar ends and the gold begins
        // The XP track runs from the bar column at 92 to 12 short of 344, so it is 344 - 92 - 12 =
        // 240 units wide.
        xpBg = MakeImage("XpBarBG", new Vector2(BarX, -153), new Vector2(rightEdge - BarX - 12, 12),
                         new Color(0, 0, 0, 0.7f), Image.Type.Sliced);
        xpFill = MakeImage("XpBarFill", Vector2.zero, Vector2.zero,
                           xpColor, Image.Type.Filled, xpBg.rectTransform);
        xpFill.rectTransform.anchorMin = Vector2.zero;
        xpFill.rectTransform.anchorMax = Vector2.one;
        xpFill.rectTransform.offsetMin = Vector2.zero;
        xpFill.rectTransform.offsetMax = Vector2.zero;
        DressBar(xpBg, xpFill, 0.5f);

        // The coin starts where the XP bar's gap ends, at x 344, and the amount starts 30 units
        // further right at 374.
        MakeImage("Coin", new Vector2(rightEdge, -148), new Vector2(24, 24),
                  Color.white, Image.Type.Simple).sprite = CoinSprite();
        goldText = MakeText("Gold", new Vector2(rightEdge + 30, -145), 27, TextAnchor.UpperLeft,
                            goldColor);
        goldText.rectTransform.sizeDelta = new Vector2(74, 40);
        // Overflow lets large amounts spill past the 74-unit box instead of being cut or wrapped.
        goldText.verticalOverflow = VerticalWrapMode.Overflow;
        goldText.horizontalOverflow = HorizontalWrapMode.Overflow;
        goldText.fontStyle = FontStyle.Bold;

        // Handlers are added only after the badge, bar and gold text exist, since each of them
        // writes to those objects.
        Experience.Gained += OnExperience;
        Experience.LevelledUp += OnLevelUp;
        Experience.Reset += RefreshExperience;
        Wallet.Changed += OnGold;
        Wallet.Reset += RefreshGold;
        RefreshGold();
        // Starting fillShown at the current progress keeps the bar from sweeping up from empty
        // when the HUD appears.
        fillShown = Experience.Progress01;
        RefreshExperience();
    }

    void OnExperience(Experience.Gain gain)
    {
        // Only the level text and the reset check change here; the bar itself moves a little each
        // LateUpdate.
        RefreshExperience();   // the fill eases towards the new value in LateUpdate
    }

    void OnLevelUp(int level)
    {
        // badgePop set to 1 starts the scale and whiten effect that LateUpdate eases back to 0;
        // the level-up also triggers GameAudio.Checkpoint.
        badgePop = 1f;
        GameAudio.Checkpoint();
        RefreshExperience();
    }

    void RefreshExperience()
    {
        // Experience events can fire before BuildExperience has run; the badge being null is the
        // sign of that.
        if (levelBadge == null) return;
        levelBadge.text = Experience.Level.ToString();
        // A new character starts from zero; do not animate that as a loss.
        if (Experience.Progress01 < fillShown - 0.5f) fillShown = 0f;
    }

    void LateUpdate()
    {
        // Nothing is animated until BuildExperience has built the bar.
        if (xpFill == null) return;
        float target = Experience.Progress01;
        // At 1.6 per second of unscaled time, a full empty-to-full sweep takes 0.625 s, and the
        // bar keeps easing while time is slowed or paused.
        fillShown = Mathf.MoveTowards(fillShown, target, Time.unscaledDeltaTime * 1.6f);
        xpFill.fillAmount = fillShown;

        if (badgePop > 0f)
        {
            // The pop drains at 2.2 per second, about 0.45 s. Squaring it gives a fast start: the
            // medallion begins at 1 + 0.7 = 1.7 scale, and at half pop it is 1 + 0.25 * 0.7 =
            // 1.175.
            badgePop = Mathf.MoveTowards(badgePop, 0f, Time.unscaledDeltaTime * 2.2f);
            float s = 1f + badgePop * badgePop * 0.7f;
            if (medallionRect != null) medallionRect.localScale = new Vector3(s, s, 1f);
            levelBadge.color = Color.Lerp(levelColor, Color.white, badgePop);
        }
        if (goldPop > 0f && goldText != null)
        {
            // The gold pop drains at 3 per second, about 0.33 s, starting at 1.35 scale and fully
            // white and easing back to goldColor.
            goldPop = Mathf.MoveTowards(goldPop, 0f, Time.unscaledDeltaTime * 3f);
            float s = 1f + goldPop * goldPop * 0.35f;
            goldText.rectTransform.localScale = new Vector3(s, s, 1f);
            goldText.color = Color.Lerp(goldColor, Color.white, goldPop);
        }
    }

    public Color levelColor = new Color(1f, 0.85f, 0.45f, 1f);
    public Color xpColor = new Color(0.45f, 0.95f, 0.75f, 1f);
    public Color goldColor = new Color(1f, 0.94f, 0.72f, 1f);

    /// <summary>
    /// Found lazily by RefreshStats and kept; the scene search repeats only while the reference is
    /// still null.
    /// </summary>
    PlayerCombat playerCombat;
    Defence playerGuard;
    RectTransform statsRoot;
    Text[] statValues;
    /// <summary>
    /// The last value written to each column, used to skip rewriting text that hasn't visibly
    /// changed.
    /// </summary>
    float[] statShown;
    const float StatsH = 52f;

    /// The player's numbers on a plate under the panel: attack and magic
    /// multipliers, and the guard's physical and magic wards.
    void BuildStats()
    {
        GameObject go = new GameObject("Stats", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        statsRoot = go.GetComponent<RectTransform>();
        statsRoot.anchorMin = new Vector2(0, 1);
        statsRoot.anchorMax = new Vector2(0, 1);
        statsRoot.pivot = new Vector2(0, 1);
        // The plate starts at y -210, 8 units below the top panel's full-height bottom edge at -20
        // - 182 = -202.
        statsRoot.anchoredPosition = new Vector2(PanelX, -210f);
        statsRoot.sizeDelta = new Vector2(PanelW, StatsH);

        Image plate = MakeImage("StatsPlate", Vector2.zero, new Vector2(PanelW, StatsH), panelColor,
                                Image.Type.Sliced, statsRoot);
        // Same plate sprite and darkened colour as the top panel, so the two read as one set.
        plate.sprite = PlateSprite();
        plate.color = new Color(panelColor.r * 0.9f, panelColor.g * 0.9f, panelColor.b,
                                Mathf.Max(panelColor.a, 0.92f));
        Image frame = MakeImage("StatsFrame", Vector2.zero, new Vector2(PanelW, StatsH), gold,
                                Image.Type.Sliced, statsRoot);
        if (frameSprite != null) { frame.sprite = frameSprite; frame.pixelsPerUnitMultiplier = 0.6f; }

        Color plainColor = new Color(0.86f, 0.88f, 0.95f, 1f);
        Color magicColor = new Color(0.62f, 0.72f, 1f, 1f);   // magic reads blue
        statValues = new Text[4];
        statShown = new float[4];
        // NaN makes the first Write for every column go through, because any comparison with NaN,
        // including the < 0.005 test, is false.
        for (int i = 0; i < 4; i++) statShown[i] = float.NaN;

        float w = 105f;   // four equal columns across the plate
        for (int i = 0; i < 4; i++)
        {
            // Columns 1 and 3 are the magic ones and take the blue tint, in both the icon and the
            // number.
            bool magic = i == 1 || i == 3;
            // Column left edges are 30, 135, 240 and 345, with each number 38 units right of its
            // icon.
            float x = 30f + w * i;
            MakeImage("StatIcon" + i, new Vector2(x + 4f, -11f), new Vector2(30f, 30f),
                      magic ? magicColor : plainColor, Image.Type.Simple, statsRoot)
                .sprite = i < 2 ? (i == 0 ? SwordSprite() : SparkSprite())
                                : (i == 2 ? ShieldSprite() : WardSprite());
            Text t = MakeText("StatValue" + i, Vector2.zero, 22, TextAnchor.MiddleLeft,
                              magic ? magicColor : plainColor);
            t.rectTransform.SetParent(statsRoot, false);
            t.rectTransform.anchoredPosition = new Vector2(x + 38f, -9f);
            t.rectTransform.sizeDelta = new Vector2(w - 40f, 34f);
            // Placeholder text, replaced by the first RefreshStats, which runs in the first
            // Update.
            t.text = "1.00";
            statValues[i] = t;
        }
    }

    void RefreshStats()
    {
        // Update calls this every frame, including before BuildStats has run on a later start
        // order; the null check covers that.
        if (statValues == null) return;
        if (playerCombat == null) playerCombat = FindAnyObjectByType<PlayerCombat>();
        if (playerGuard == null) playerGuard = FindAnyObjectByType<Defence>();
        // Without a PlayerCombat in the scene, attack shows the neutral 1.
        float attack = playerCombat != null ? playerCombat.damageMultiplier : 1f;
        float magicMultiplier = Goods.MagicMultiplier;
        // The wards are shown as one minus the guard's share for each kind.
        float physical = playerGuard != null ? 1f - playerGuard.Share(DamageKind.Physical) : 1f;
        float magic = playerGuard != null ? 1f - playerGuard.Share(DamageKind.Magic) : 1f;
        Write(0, attack, true);
        Write(1, magicMultiplier, true);
        Write(2, physical, false);
        Write(3, magic, false);
    }

    void Write(int i, float value, bool attack)
    {
        // Changes under 0.005 are ignored, so the text is only rebuilt when the two-decimal
        // display could actually change.
        if (Mathf.Abs(statShown[i] - value) < 0.005f) return;
        statShown[i] = value;
        statValues[i].text = value.ToString("0.00");
        // It shines when the number is better than neutral: an attack
        // over 1 hurts more, a ward under 1 turns it aside.
        bool better = attack ? value > 1.001f : value < 0.999f;
        // These idle colours must stay equal to the plain and magic colours in BuildStats, or a
        // column would change tint when it returns to neutral.
        Color idle = (i == 1 || i == 3)
            ? new Color(0.62f, 0.72f, 1f, 1f)
            : new Color(0.86f, 0.88f, 0.95f, 1f);
        // For attack columns 1.00 stays idle and 1.25 turns gold; for ward columns 1.00 stays idle
        // and 0.80 turns gold.
        statValues[i].color = better ? new Color(1f, 0.82f, 0.42f, 1f) : idle;
    }

    /// A raw image showing the gem icon's render texture.
    UnityEngine.UI.RawImage MakeRaw(string name, Vector2 pos, Vector2 size, Color color, RectTransform parent)
    {
        // Built like MakeImage, but with a RawImage so a render texture can be shown directly.
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        RawImage img = go.GetComponent<RawImage>();
        // Without the rig's texture the flat gem stands in, as it does for the big icon.
        img.texture = gemRT != null ? (Texture)gemRT : GemSprite().texture;
        img.color = color;
        img.raycastTarget = false;
        return img;
    }

    Image MakeImage(string name, Vector2 pos, Vector2 size, Color color, Image.Type type,
                    RectTransform parent = null)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        // Without a parent the image joins the HUD root, which is where nearly every element is
        // placed.
        go.transform.SetParent((parent != null) ? parent : (RectTransform)transform, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        // Every element is anchored and pivoted at the top-left, so all positions passed in are
        // offsets from the HUD's top-left corner, with y going negative downward.
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        Image img = go.GetComponent<Image>();
        // barSprite is only a starting sprite; callers that need generated art replace it right
        // after.
        img.sprite = barSprite;
        img.type = type;
        img.color = color;
        img.raycastTarget = false;
        return img;
    }

    Text MakeText(string name, Vector2 pos, int size, TextAnchor anchor, Color color)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        // Text always starts under the HUD root; callers that want it elsewhere reparent it with
        // SetParent(..., false), which keeps the local values set here.
        go.transform.SetParent(transform, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        // A 400x34 default box; callers that need a different size change it afterwards.
        rt.sizeDelta = new Vector2(400, 34);
        Text t = go.GetComponent<Text>();
        t.font = font;
        t.fontSize = size;
        t.fontStyle = FontStyle.Bold;
        t.alignment = anchor;
        t.color = color;
        t.raycastTarget = false;
        // An outline plus a larger, softer drop shadow keep the text readable over the translucent
        // panel and the game behind it.
        Outline o = go.AddComponent<Outline>();
        o.effectColor = new Color(0, 0, 0, 0.85f);
        o.effectDistance = new Vector2(1.4f, -1.4f);
        Shadow s = go.AddComponent<Shadow>();
        s.effectColor = new Color(0, 0, 0, 0.6f);
        s.effectDistance = new Vector2(2, -2.5f);
        return t;
    }

    // Tiny generated sprites so no art asset is needed.

    static Sprite Generated(string name, int w, int h, System.Func<float, float, Color> shade)
    {
        // Without mipmaps, clamped and bilinear: these textures are small and are stretched, so
        // clamping keeps edge pixels from blending with the opposite side.
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.name = name;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        Color[] pixels = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                pixels[y * w + x] = shade((x + 0.5f) / w, (y + 0.5f) / h);
        tex.SetPixels(pixels);
        tex.Apply();
        // Centre pivot at 100 pixels per unit; FullRect keeps the whole quad so soft alpha edges
        // aren't trimmed by a tight mesh.
        return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f,
                             0, SpriteMeshType.FullRect);
    }

    /// A heart made of two round lobes and a point, with a soft edge and a
    /// highlight on its upper left.
    static Sprite HeartSprite()
    {
        if (heartSprite != null) return heartSprite;
        System.Func<float, float, bool> inside = (x, y) =>
        {
            // In -1..1 space, two circles of radius sqrt(0.2116) = 0.46 centred at x = ±0.42, y =
            // 0.3 form the top lobes.
            bool lobes = (x - 0.42f) * (x - 0.42f) + (y - 0.3f) * (y - 0.3f) < 0.2116f
                      || (x + 0.42f) * (x + 0.42f) + (y - 0.3f) * (y - 0.3f) < 0.2116f;
            // A triangle with its tip at y = -0.95 that widens to a half-width of 0.88 at y =
            // 0.32, where (0.32 + 0.95) / 1.27 = 1.
            bool point = y < 0.32f && y > -0.95f && Mathf.Abs(x) < 0.88f * (y + 0.95f) / 1.27f;
            return lobes || point;
        };
        heartSprite = Generated("Heart", 64, 64, (u, v) =>
        {
            // Nine points spaced 0.005 apart in uv are tested against the shape; the count of
            // hits, in ninths, gives a smooth edge alpha.
            int hits = 0;                                                // 3x3 samples for the edge
            for (int sy = 0; sy < 3; sy++)
                for (int sx = 0; sx < 3; sx++)
                    if (inside((u + (sx - 1) * 0.005f - 0.5f) * 2f, (v + (sy - 1) * 0.005f - 0.5f) * 2f))
                        hits++;
            float alpha = hits / 9f;
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
            // A bright spot centred at (-0.45, 0.45) that fades to nothing 1 / 2.2 ≈ 0.45 away, at
            // most adding 0.6.
            float shine = Mathf.Clamp01(1f - Mathf.Sqrt((x + 0.45f) * (x + 0.45f) + (y - 0.45f) * (y - 0.45f)) * 2.2f) * 0.6f;
            // Base brightness runs from 0.55 at the bottom to 1 at the top, so the heart can go
            // above 1 under the highlight.
            float shade = Mathf.Lerp(0.55f, 1f, (y + 1f) * 0.5f) + shine;
            return new Color(shade, shade, shade, alpha);
        });
        return heartSprite;
    }

    /// <summary>A white crystal on transparency, tinted by the caller.</summary>
    static Sprite GemSprite()
    {
        if (gemSprite != null) return gemSprite;
        gemSprite = Generated("Gem", 48, 48, (u, v) =>
        {
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
            // The two weights make the diamond narrower than it is tall: it reaches |x| ≈ 0.83
            // sideways but |y| ≈ 1.1 vertically.
            float d = Mathf.Abs(x) * 1.15f + Mathf.Abs(y) * 0.85f;   // soft-cornered diamond
            // Alpha is 1 while d ≤ 0.95 - 1/14 ≈ 0.88 and falls to 0 at d = 0.95, giving a thin
            // soft rim.
            float a = Mathf.Clamp01((0.95f - d) * 14f);
            // Above y = 0.2 the crown is bright; below it the left facet is mid and the right
            // facet dark.
            float shade = y > 0.2f ? 1.15f : (x < 0f ? 0.75f : 0.55f);
            if (Mathf.Abs(y - 0.2f) < 0.05f) shade = 0.35f;            // the "girdle" line
            if (Mathf.Abs(x) < 0.04f && y < 0.2f) shade *= 0.7f;        // a vertical facet line
            return new Color(shade, shade, shade, a);
        });
        return gemSprite;
    }

    /// <summary>
    /// A blade seen from in front, in a pale steel: the attack modifier's icon.
    /// </summary>
    static Sprite SwordSprite()
    {
        if (swordSprite != null) return swordSprite;
        swordSprite = Generated("Sword", 48, 48, (u, v) =>
        {
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;          // -1..1, y up
            float on = 0f, shade = 0.85f;
            // blade: widens a little towards the hilt, point at the top
            float half = Mathf.Lerp(0.13f, 0.02f, Mathf.InverseLerp(0.35f, 0.95f, y));
            // Pixels left of x = -0.02 are the lit edge at 1.15, and the rest are the darker
            // groove.
            if (y > -0.15f && y < 0.95f && Mathf.Abs(x) < half)
            {
                on = 1f;
                shade = x < -0.02f ? 1.15f : 0.7f;                   // lit edge / fuller groove
            }
            // crossguard
            if (y > -0.32f && y < -0.15f && Mathf.Abs(x) < 0.46f) { on = 1f; shade = 0.95f; }
            // grip and pommel
            if (y > -0.85f && y < -0.32f && Mathf.Abs(x) < 0.075f) { on = 1f; shade = 0.55f; }
            // A round pommel of radius 0.16 (0.16² = 0.0256) centred at y = -0.9.
            if (x * x + (y + 0.9f) * (y + 0.9f) < 0.0256f) { on = 1f; shade = 0.9f; }
            return new Color(shade, shade, shade, on);
        });
        return swordSprite;
    }

    /// Signed distance to a rounded rectangle, in texels.
    static float RoundedDistance(float u, float v, int size, float radius)
    {
        // Coordinates are in texels from the centre, and hx/hy are the half-size of the inner
        // rectangle the rounded corners are swept around.
        float x = (u - 0.5f) * size, y = (v - 0.5f) * size;
        float hx = size * 0.5f - radius, hy = size * 0.5f - radius;
        float qx = Mathf.Max(Mathf.Abs(x) - hx, 0f), qy = Mathf.Max(Mathf.Abs(y) - hy, 0f);
        // Negative inside, 0 on the edge, positive outside. For size 64 and radius 16: the centre
        // gives -16, and the corner texel u = v = 1 gives sqrt(16² + 16²) - 16 ≈ 6.6, which is
        // outside.
        return Mathf.Sqrt(qx * qx + qy * qy) - radius;
    }

    /// Generate a nine-sliced texture: the border keeps the rounded corners
    /// intact when the sprite is stretched.
    static Sprite GeneratedSliced(string name, int w, int h, float border,
                                  System.Func<float, float, Color> shade)
    {
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.name = name;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        Color[] pixels = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                pixels[y * w + x] = shade((x + 0.5f) / w, (y + 0.5f) / h);
        tex.SetPixels(pixels);
        tex.Apply();
        // The border, in texels on every side, marks the part that nine-slicing keeps unscaled;
        // only the middle stretches.
        return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f,
                             0, SpriteMeshType.FullRect,
                             new Vector4(border, border, border, border));
    }

    /// The panel behind everything: warm-dark glass, lit from the top edge
    /// down, with corners rounded enough to read without a mask.
    static Sprite PlateSprite()
    {
        if (plateSprite != null) return plateSprite;
        // The border is 22 texels of the 64, so the corners stay fixed and a 20-texel middle strip
        // stretches.
        plateSprite = GeneratedSliced("Plate", 64, 64, PanelX, (u, v) =>
        {
            float d = RoundedDistance(u, v, 64, 16f);
            // Alpha is 1 from d = -0.5 inward and 0 from d = 0.5 outward, which smooths the rim
            // over about one texel.
            float alpha = Mathf.Clamp01(0.5f - d);                       // rim antialias
            float light = Mathf.Lerp(0.7f, 1.35f, v);                    // lit from above
            // rim is 1 on the edge and falls to 0 seven texels in, so the outer band is up to 45%
            // darker.
            float rim = Mathf.Clamp01(1f + d / 7f);                      // darker at the edge
            float c = light * (1f - rim * 0.45f);
            // Blue is raised 6% over red and green for a slightly cool tint on the warm colour set
            // by panelColor.
            return new Color(c, c, c * 1.06f, alpha);
        });
        return plateSprite;
    }

    /// A second, inset line for the frame — two strokes read as jewellery.
    static Sprite HairlineSprite()
    {
        if (hairlineSprite != null) return hairlineSprite;
        // A 20-texel border on each side of the 64 keeps the 14-radius corners whole when
        // stretched.
        hairlineSprite = GeneratedSliced("Hairline", 64, 64, 20, (u, v) =>
        {
            float d = RoundedDistance(u, v, 64, 14f);
            // The stroke is fully opaque where d is within 0.6 of -1 and fades to nothing at 1.6
            // away, so it runs from about d = -2.6 to d = 0.6, just inside the shape's edge.
            float band = Mathf.Clamp01(1.6f - Mathf.Abs(d + 1f));        // a thin stroke, fading by itself
            return new Color(1f, 1f, 1f, band);
        });
        return hairlineSprite;
    }

    /// A bar's track: a bright rim, shaded from bottom to top, with a light
    /// strip along the bottom edge.
    static Sprite TrackSprite()
    {
        if (trackSprite != null) return trackSprite;
        trackSprite = GeneratedSliced("Track", 32, 32, 14f, (u, v) =>
        {
            // With radius 15 in a 32 texture the straight part is only 1 texel, so the track is
            // nearly a capsule and stretches into rounded ends.
            float d = RoundedDistance(u, v, 32, 15f);
            float alpha = Mathf.Clamp01(0.5f - d);
            // inside goes from 0 at the edge to 1 three texels in; brightness drops from 1.9 on
            // the rim to 1 inside.
            float inside = Mathf.Clamp01(-d / 3f);                       // rim highlight
            float c = Mathf.Lerp(1.9f, 1f, inside) * Mathf.Lerp(1.3f, 0.9f, v);
            // Texels in the bottom 18% and within 2 of the edge get +0.8, the bright strip along
            // the lower rim.
            if (v < 0.18f && -d < 2f) c += 0.8f;                         // light rim strip
            return new Color(c, c, c, alpha);
        });
        return trackSprite;
    }

    /// A medallion of dark metal in a gold band; the level number is drawn over it.
    static Sprite MedallionSprite()
    {
        if (medallionSprite != null) return medallionSprite;
        medallionSprite = Generated("Medallion", 96, 96, (u, v) =>
        {
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
            float d = Mathf.Sqrt(x * x + y * y);
            // The rim antialias spans d from about 0.958 to 1.
            float alpha = Mathf.Clamp01((1f - d) * 24f);
            // Beyond 0.74 of the radius is the gold band; inside it the metal is dark.
            if (d > 0.74f)                                               // the gold band
            {
                float lit = Mathf.Clamp01(0.5f + (-x + y) * 0.45f);
                // ridge peaks at 1 at d = 0.87, mid-band, and drops to 0 at 0.74 and at 1.
                float ridge = 1f - Mathf.Abs((d - 0.87f) / 0.13f);
                Color band = Color.Lerp(new Color(0.55f, 0.38f, 0.12f),
                                        new Color(1f, 0.88f, 0.5f), lit * 0.7f + Mathf.Clamp01(ridge) * 0.5f);
                return new Color(band.r, band.g, band.b, alpha);
            }
            float c = Mathf.Lerp(0.16f, 0.07f, d / 0.74f);               // dark metal inside
            // The last 0.14 before the band darkens by up to half, setting the face in from the
            // ring.
            float ring = Mathf.Clamp01((d - 0.6f) / 0.14f) * 0.5f;       // darkening towards the band
            return new Color(c * (1f - ring) + 0.02f, c * (1f - ring) + 0.015f,
                             c * (1f - ring) * 1.3f + 0.03f, 1f);
        });
        return medallionSprite;
    }

    /// A gold coin, lit from the upper left, with a rim around its face.
    static Sprite CoinSprite()
    {
        if (coinSprite != null) return coinSprite;
        coinSprite = Generated("Coin", 48, 48, (u, v) =>
        {
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
            float d = Mathf.Sqrt(x * x + y * y);
            // The antialias spans d from about 0.92 to 1.
            float alpha = Mathf.Clamp01((1f - d) * 12f);
            // lit grows toward the upper left, where -x + y is largest, and picks between a dark
            // and a pale gold.
            float lit = Mathf.Clamp01(0.5f + (-x + y) * 0.4f);
            Color c = Color.Lerp(new Color(0.8f, 0.55f, 0.15f), new Color(1f, 0.9f, 0.55f), lit);
            if (d > 0.78f) c *= 0.62f;                                   // the dark rim
            else if (d > 0.7f) c *= 1.15f;                               // and a bright ring inside it
            return new Color(c.r, c.g, c.b, alpha);
        });
        return coinSprite;
    }

    /// A spark of light: a four-pointed star.
    static Sprite SparkSprite()
    {
        if (sparkSprite != null) return sparkSprite;
        sparkSprite = Generated("Spark", 48, 48, (u, v) =>
        {
            float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
            // The sum of square roots gives a concave star. On the axes it reaches past the
            // texture edge, since 1.32² ≈ 1.74; on the diagonal it stops where 2·sqrt(x) = 1.32,
            // at x ≈ 0.44.
            float d = Mathf.Pow(Mathf.Abs(x), 0.5f) + Mathf.Pow(Mathf.Abs(y), 0.5f);   // a four-pointed star
            // The last 1/6 before the edge value 1.32 is the soft ramp.
            float star = Mathf.Clamp01((1.32f - d) * 6f);
            float core = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y) * 2.6f);
            float shade = 0.75f + core * 0.6f;
            return new Color(shade, shade, shade, star);
        });
        return sparkSprite;
    }

    /// The ward icons: a shield, and a shield with magic in its middle.
    static Sprite ShieldSprite()
    {
        if (shieldSprite != null) return shieldSprite;
        shieldSprite = Generated("Shield", 48, 48, (u, v) => ShieldPixel(u, v, false));
        return shieldSprite;
    }

    static Sprite WardSprite()
    {
        return Generated("Ward", 48, 48, (u, v) => ShieldPixel(u, v, true));
    }

    static Color ShieldPixel(float u, float v, bool warded)
    {
        float x = (u - 0.5f) * 2f, y = (v - 0.5f) * 2f;
        // Width shrinks to a point at the bottom.
        float half = y > 0.1f ? 0.72f : 0.72f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((0.1f - y) / 1.05f, 2f)));
        // Outside the outline the pixel is fully transparent; the top is cut flat at y = 0.86.
        if (y >= 0.86f || y <= -0.95f || Mathf.Abs(x) >= half) return new Color(0, 0, 0, 0);
        float shade = Mathf.Lerp(0.6f, 1.05f, (y + 1f) * 0.5f);
        if (x < -0.1f) shade += 0.12f;          // lit from the left
        // The rim check runs after the lighting, so the outer 0.1 of each side is always 0.45
        // whatever the light.
        if (Mathf.Abs(x) > half - 0.1f) shade = 0.45f;   // the rim
        if (warded)
        {
            // the ward thick in the middle, so it is still there at small sizes
            if (Mathf.Pow(Mathf.Abs(x), 0.5f) + Mathf.Pow(Mathf.Abs(y - 0.05f), 0.5f) < 0.95f)
                shade = 0.3f;
        }
        else if (Mathf.Abs(x) < 0.07f && y < 0.55f && y > -0.55f)
            shade = 0.5f;                        // a strip down the middle
        return new Color(shade, shade, shade, 1f);
    }

    static Sprite GradientSprite()
    {
        if (gradientSprite != null) return gradientSprite;
        gradientSprite = Generated("BarGradient", 4, 32, (u, v) =>
        {
            // Brightness climbs from 0.5 at the bottom to 1.05 at the top; the 4-texel width is
            // enough since only v matters.
            float shade = Mathf.Lerp(0.5f, 1.05f, v);       // darker at the bottom edge
            // Between 70% and 90% of the height the fill is 0.15 brighter, a highlight band under
            // the top edge.
            shade += (v > 0.7f && v < 0.9f) ? 0.15f : 0f;   // and a hot line near the top
            return new Color(shade, shade, shade, 1f);
        });
        return gradientSprite;
    }

    static Sprite GlossSprite()
    {
        if (glossSprite != null) return glossSprite;
        glossSprite = Generated("Gloss", 4, 16, (u, v) =>
        {
            // Alpha is 0 up to v = 0.2 and reaches 1 near v ≈ 0.91.
            float alpha = Mathf.Clamp01((v - 0.2f) * 1.4f);   // bright at the top, gone towards the bottom
            return new Color(1f, 1f, 1f, alpha);
        });
        return glossSprite;
    }

    /// Dress one of the bars: a dark rounded track that masks its fill, a
    /// gradient fill with a gloss on top, and a gold outline around it.
    void DressBar(Image track, Image fill, float outlineAlpha)
    {
        // A missing track means there is nothing to dress; the outline also needs the track's
        // parent, so the whole method returns.
        if (track == null) return;
        track.sprite = TrackSprite(); track.type = Image.Type.Sliced;
        track.color = new Color(0.04f, 0.035f, 0.06f, 0.92f);
        // The Mask clips the fill and gloss to the track's rounded sprite; showing the mask
        // graphic keeps the track itself visible behind them. An existing Mask is reused instead
        // of adding a second.
        Mask mask = track.GetComponent<Mask>();
        if (mask == null) mask = track.gameObject.AddComponent<Mask>();
        mask.showMaskGraphic = true;
        if (fill != null)
        {
            // The fill becomes a horizontal Filled image, so callers drive it with fillAmount from
            // 0 to 1.
            fill.sprite = GradientSprite(); fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Horizontal;
            RectTransform fr = fill.rectTransform;
            fr.anchorMin = Vector2.zero; fr.anchorMax = Vector2.one;
            // A 2-unit inset on every side leaves a dark border of track around the fill.
            fr.offsetMin = new Vector2(2, 2); fr.offsetMax = new Vector2(-2, -2);
            // The gloss is a child of the fill covering its upper half, so it shrinks with the
            // fill's rect; at 20% white it only lightens the top.
            Image gloss = MakeImage("Gloss", Vector2.zero, Vector2.zero,
                                    new Color(1f, 1f, 1f, 0.20f), Image.Type.Simple, fr);
            gloss.sprite = GlossSprite();
            gloss.rectTransform.anchorMin = new Vector2(0, 0.5f);
            gloss.rectTransform.anchorMax = Vector2.one;
            gloss.rectTransform.offsetMin = Vector2.zero;
            gloss.rectTransform.offsetMax = Vector2.zero;
        }
        RectTransform bgRt = track.rectTransform;
        // The outline is a sibling of the track, not a child, so the Mask doesn't clip it.
        Image outline = MakeImage("Outline", Vector2.zero, Vector2.zero, gold * new Color(1, 1, 1, outlineAlpha),
                                  Image.Type.Sliced, (RectTransform)bgRt.parent);
        outline.sprite = HairlineSprite();
        outline.rectTransform.anchorMin = bgRt.anchorMin; outline.rectTransform.anchorMax = bgRt.anchorMax;
        outline.rectTransform.pivot = bgRt.pivot;
        outline.rectTransform.anchoredPosition = bgRt.anchoredPosition + new Vector2(-1.5f, 1.5f);
        // With a top-left pivot, as MakeImage gives, moving by (-1.5, 1.5) and adding 3 to each
        // size puts the outline 1.5 units outside every edge.
        outline.rectTransform.sizeDelta = bgRt.sizeDelta + new Vector2(3, 3);
        // Placed right after the track so it draws over the track and fill but under later
        // siblings.
        outline.transform.SetSiblingIndex(track.transform.GetSiblingIndex() + 1);
    }

    /// <summary>
    /// The top panel is 480x182 at (22, -20); the bar column starts at x 92 and runs 386 units to
    /// 478, inside the panel's right edge at 502.
    /// </summary>
    const float PanelW = 480f, PanelH = 182f;
    const float BarX = 92f, BarW = 386f;
    const float PanelX = 22f, PanelY = -20f;

    /// Streak readout. Hidden until there is a streak worth seeing.
    void BuildStreak()
    {
        GameObject go = new GameObject("Streak", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        streakRoot = go.GetComponent<RectTransform>();
        streakRoot.anchorMin = new Vector2(0, 1);
        streakRoot.anchorMax = new Vector2(0, 1);
        streakRoot.pivot = new Vector2(0, 1);
        // The streak starts at y -274, 12 units under the stats plate's bottom at -210 - 52 =
        // -262.
        streakRoot.anchoredPosition = new Vector2(28, -274f);   // under the stats plate
        streakRoot.sizeDelta = new Vector2(260, 60);

        streakLabel = MakeText("StreakLabel", Vector2.zero, 22, TextAnchor.UpperLeft,
                               new Color(1f, 0.82f, 0.45f, 1f));
        streakLabel.rectTransform.SetParent(streakRoot, false);
        // Label and count are reparented under the streak root, so hiding the root hides all three
        // parts at once.
        streakLabel.rectTransform.anchoredPosition = new Vector2(0, -2);
        streakLabel.text = "SERİ";

        streakCount = MakeText("StreakCount", Vector2.zero, 38, TextAnchor.UpperLeft,
                               new Color(1f, 0.72f, 0.3f));
        streakCount.rectTransform.SetParent(streakRoot, false);
        // A positive y of 4 lifts the large count slightly above the root's top so it lines up
        // with the smaller label.
        streakCount.rectTransform.anchoredPosition = new Vector2(70, 4);
        streakCount.rectTransform.pivot = new Vector2(0, 1);
        streakCount.rectTransform.sizeDelta = new Vector2(200, 56);
        streakCount.verticalOverflow = VerticalWrapMode.Overflow;
        // Overflow keeps long counts and the pop scale-up from being clipped by the text box.
        streakCount.horizontalOverflow = HorizontalWrapMode.Overflow;
        streakCount.text = "×1";

        // A timer bar under the number, drawn with the bars' gradient, shrinks
        // as the streak runs out.
        streakBar = MakeImage("StreakBar", new Vector2(0, -44), new Vector2(150, 6),
                              new Color(1f, 0.6f, 0.2f), Image.Type.Filled, streakRoot);
        streakBar.sprite = GradientSprite();
        streakBar.fillMethod = Image.FillMethod.Horizontal;

        // The readout starts hidden; OnStreak shows it on the first positive streak.
        streakRoot.gameObject.SetActive(false);
        KillRewards.StreakChanged += OnStreak;
    }

    void OnStreak(int streak)
    {
        if (streakRoot == null) return;
        // An ended streak only sets a deadline 0.4 s ahead; the readout stays on while
        // UpdateStreak fades it, then hides it.
        if (streak <= 0)
        {
            streakFade = Time.unscaledTime + 0.4f;
            return;
        }
        streakRoot.gameObject.SetActive(true);
        streakPop = Time.unscaledTime;     // the number punches out on every kill
        // Clearing the deadline stops any fade in progress, so a kill during the fade brings the
        // readout straight back to full.
        streakFade = 0f;
    }

    void UpdateStreak()
    {
        // Hidden readouts aren't updated; OnStreak reactivates the root before anything shows.
        if (streakRoot == null || !streakRoot.gameObject.activeSelf) return;
        // The count is read live from KillRewards rather than from the last event, so the number
        // and the timer bar stay current between kills.
        int streak = KillRewards.Streak;
        bool live = streak > 0;
        // Fade after the streak ends.
        float alpha = 1f;
        if (!live)
        {
            // Ending at time T gives alpha 0.5 at T + 0.2 and 0 at T + 0.4. If the streak reads 0
            // but no ending event set a deadline, streakFade is 0, alpha comes out 0, and the root
            // hides at once.
            alpha = Mathf.Clamp01((streakFade - Time.unscaledTime) / 0.4f);
            if (alpha <= 0f) { streakRoot.gameObject.SetActive(false); return; }
        }
        else streakCount.text = "×" + streak;
        // Raging is checked first, so it overrides the count; otherwise 8 and above is deeper
        // orange, 5 to 7 mid, and 1 to 4 palest.
        Color hot = KillRewards.Raging ? new Color(1f, 0.45f, 0.2f)
                  : streak >= 8 ? new Color(1f, 0.6f, 0.25f)
                  : streak >= 5 ? new Color(1f, 0.75f, 0.35f)
                  : new Color(1f, 0.85f, 0.5f);
        // The count is 1.5x at the kill, 1.25x at 0.125 s, and back to 1x after 0.25 s.
        float pop = 1f + 0.5f * Mathf.Clamp01(1f - (Time.unscaledTime - streakPop) / 0.25f);
        streakCount.rectTransform.localScale = Vector3.one * pop;
        streakCount.color = new Color(hot.r, hot.g, hot.b, alpha);
        streakLabel.color = new Color(1f, 0.82f, 0.45f, alpha * 0.9f);
        // The bar shows how much of the streak time is left, with the same colour and fade as the
        // count.
        streakBar.fillAmount = KillRewards.StreakLeft01;
        streakBar.color = new Color(hot.r, hot.g, hot.b, alpha * 0.85f);
    }

    void Update()
    {
        // Each of these polls every frame instead of waiting for events; the panel size check at
        // the end depends on the spell text set just above it.
        UpdateStreak();
        RefreshStats();
        if (gemModel != null)
            gemModel.rotation = Quaternion.Euler(20f, Time.unscaledTime * 90f, 0f);
        if (timeFill != null)
        {
            timeFill.fillAmount = TimeSlow.Charge;
            bool ready = TimeSlow.Charge >= 1f;
            // White while slow-time is running. When full and unused, the alpha pulses between 0.5
            // and 1 at 6 radians a second, about once per 1.05 s; otherwise it is a steady purple.
            timeFill.color = TimeSlow.Active ? Color.white
                : (ready ? new Color(0.8f, 0.65f, 1f, 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 6f))
                         : new Color(0.55f, 0.42f, 0.85f));
        }
        if (keyBadge != null)
            keyBadge.text = PlayerInventory.HasKey ? "⚔ ANAHTAR" : "";

        if (spell != null)
        {
            // The spell line is shown only to a player who has the spell.
            if (!CrystalSpell.Unlocked)
                spell.text = "";
            else if (CrystalSpell.Ready)
                spell.text = "KRİSTAL BÜYÜSÜ HAZIR";
            else
                spell.text = "KRİSTAL BÜYÜSÜ " + Mathf.CeilToInt(CrystalSpell.CooldownLeft) + " s";
            // When the spell is ready its alpha pulses between 0.6 and 1.0; otherwise it is
            // steady.
            spell.color = CrystalSpell.Ready
                ? new Color(0.65f, 0.95f, 1f, 0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 5f))
                : new Color(0.62f, 0.8f, 0.95f, 0.85f);
        }

        // The top panel and its frame shrink when no spell line is shown.
        float panelHeight = (spell != null) && spell.text.Length > 0 ? PanelH : 156f;
        // The size is only written when it is off by more than half a unit, so the layout isn't
        // dirtied every frame.
        if (panelRect != null && Mathf.Abs(panelRect.sizeDelta.y - panelHeight) > 0.5f)
        {
            Vector2 size = new Vector2(PanelW, panelHeight);
            panelRect.sizeDelta = size;
            if (frameRect != null) frameRect.sizeDelta = size;
            // The hairline sits 9 inside the frame, top and bottom.
            if (hairline != null) hairline.rectTransform.sizeDelta = new Vector2(462f, panelHeight - 18f);
        }
    }

    /// Show one slot per crystal in the level, lit for each one collected.
    void RefreshCrystals()
    {
        // Crystal events can arrive before Start builds the row; gemRow being null marks that.
        if (gemRow == null) return;
        int total = CrystalCounter.Total, got = CrystalCounter.Count;
        // Slots shrink to fit the 386-unit row. For 20 crystals: step = min(30, 386/20 = 19.3) =
        // 19.3, size = min(28, 17.3) = 17.3. For 5 crystals: step 30, size 28. A total of 0 is
        // treated as 1 for the division, and no slot is shown.
        float step = Mathf.Min(30f, BarW / Mathf.Max(1, total));
        float size = Mathf.Min(28f, step - 2f);
        // Slots are created only when the total grows; a smaller total later hides the extras
        // instead of destroying them.
        while (gems.Count < total)
            gems.Add(MakeRaw("Gem" + gems.Count, Vector2.zero, Vector2.zero, gemEmptyColor, gemRow));
        for (int i = 0; i < gems.Count; i++)
        {
            bool active = i < total;
            gems[i].gameObject.SetActive(active);
            if (!active) continue;
            // Each slot is centred vertically in the 30-unit row: size 17.3 gives a y of -(30 -
            // 17.3) / 2 = -6.35.
            gems[i].rectTransform.anchoredPosition = new Vector2(i * step, -(30f - size) * 0.5f);
            gems[i].rectTransform.sizeDelta = new Vector2(size, size);
            // Collected slots show white over the rendered texture so its own colours come
            // through, or gemColor over the flat sprite; empty slots are dimmed either way.
            gems[i].color = i < got ? (gemRT != null ? Color.white : gemColor) : gemEmptyColor;
        }
    }

    /// A camera that only renders the crystal, up where nothing else is.
    void BuildGemRig()
    {
        if (crystalPrefab == null) return;
        // The icon camera renders only this layer; if the project has no such layer, no rig is
        // built and the flat sprite is used.
        int layer = LayerMask.NameToLayer("TransparentFX");
        if (layer < 0) return;

        GameObject rig = new GameObject("GemRig");
        // The rig is placed 800 units below the origin so the icon camera sees nothing of the
        // level.
        rig.transform.position = new Vector3(0f, -800f, 0f);
        GameObject model = new GameObject("GemModel");
        model.transform.SetParent(rig.transform, false);

        int parts = 0;
        // Each mesh part of the prefab is copied with its local transform, without instantiating
        // the prefab, so none of the prefab's components run on the icon.
        foreach (MeshFilter f in crystalPrefab.GetComponentsInChildren<MeshFilter>())
        {
            MeshRenderer r = f.GetComponent<MeshRenderer>();
            // Parts without a renderer or mesh are skipped; if every part is skipped, the rig is
            // destroyed below and gemModel stays null.
            if (r == null || f.sharedMesh == null) continue;
            GameObject part = new GameObject(f.name, typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(model.transform, false);
            part.transform.localPosition = f.transform.localPosition;
            part.transform.localRotation = f.transform.localRotation;
            part.transform.localScale = f.transform.localScale;
            part.layer = layer;
            part.GetComponent<MeshFilter>().sharedMesh = f.sharedMesh;
            // The icon gets its own copy of the material with refraction off.
            Material m = new Material(r.sharedMaterial);
            m.DisableKeyword("_REFRACTION");
            // Each property is set only if the shader has it, so a crystal with a different shader
            // still renders, just without these tweaks.
            if (m.HasProperty("_RefractionOn")) m.SetFloat("_RefractionOn", 0f);
            if (m.HasProperty("_Emission")) m.SetFloat("_Emission", 0.12f);
            // The icon also loses most of the sparkle and reads brighter at icon size.
            if (m.HasProperty("_SparkleStrength")) m.SetFloat("_SparkleStrength", 0.35f);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.6f);
            if (m.HasProperty("_RimColor")) m.SetColor("_RimColor", new Color(0.55f, 0.85f, 1f));
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", new Color(0.25f, 0.75f, 1f));
            if (m.HasProperty("_DeepColor")) m.SetColor("_DeepColor", new Color(0.05f, 0.25f, 0.6f));
            part.GetComponent<MeshRenderer>().sharedMaterial = m;
            parts++;
        }
        // Returning before gemModel and gemRT are set leaves both null, which is what the callers
        // check for the flat-sprite path.
        if (parts == 0) { Destroy(rig); return; }
        gemModel = model.transform;

        GameObject camGo = new GameObject("GemCam");
        camGo.transform.SetParent(rig.transform, false);
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
        // The bounds are taken before any rotation, starting from the first renderer and grown to
        // cover the rest.
        Bounds b = renderers[0].bounds;
        foreach (Renderer r in renderers) b.Encapsulate(r.bounds);
        // The camera sits 3 units in front of the model's centre on -z and faces +z, its default
        // direction.
        camGo.transform.position = new Vector3(b.center.x, b.center.y, b.center.z - 3f);
        Camera cam = camGo.AddComponent<Camera>();
        cam.orthographic = true;
        // Orthographic, with the larger half-extent plus 25% margin; for extents of 0.4 by 0.6 the
        // size is 0.75, so the spinning crystal stays in frame.
        cam.orthographicSize = Mathf.Max(b.extents.x, b.extents.y) * 1.25f;
        cam.nearClipPlane = 0.1f;
        cam.farClipPlane = 10f;
        // Only the crystal's layer is drawn, cleared to transparent black, so the icon has no
        // background.
        cam.cullingMask = 1 << layer;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0, 0, 0, 0);
        // Keep the icon camera plain: no HDR, no MSAA, no post-processing or shadows.
        cam.allowHDR = false;
        cam.allowMSAA = false;
        // It must finish each frame before the UI reads the texture.
        cam.depth = -10;
        UnityEngine.Rendering.Universal.UniversalAdditionalCameraData data =
            camGo.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
        data.renderPostProcessing = false;
        data.renderShadows = false;
        data.requiresColorOption = UnityEngine.Rendering.Universal.CameraOverrideOption.Off;
        data.requiresDepthOption = UnityEngine.Rendering.Universal.CameraOverrideOption.Off;
        gemRT = new RenderTexture(96, 96, 16, RenderTextureFormat.ARGB32);
        gemRT.name = "GemIcon";
        gemRT.antiAliasing = 1;
        // Setting a target texture makes this camera draw into the 96x96 texture instead of the
        // screen; the 16-bit depth buffer lets the crystal's faces sort correctly.
        cam.targetTexture = gemRT;
    }
}
