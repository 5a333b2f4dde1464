using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code since no scene files exist here: "Intro", which leaves at
/// once for "SampleScene", and "SampleScene", a short level holding what the first level gives
/// the player. The builders are public so tests can put up the same pieces.
/// </summary>
public static class Scenes
{
    /// <summary>What stands where in "SampleScene": a kind, its centre (x, y) and, for blocks, its size.</summary>
    static readonly (string kind, float x, float y, float w, float h)[] Layout =
    {
        ("floor",      25f,  -0.5f, 70f, 1f),      // x -10 .. 60, top at 0
        ("crystal",     4f,   1f,   0f,  0f),
        ("crystal",     7f,   1f,   0f,  0f),
        ("platform",   12.5f, 0.5f, 3f,  1f),      // a step up: top at 1
        ("platform",   15.5f, 1f,   3f,  2f),      // and another: top at 2
        ("crystal",    15.5f, 3f,   0f,  0f),      // on the upper step
        ("crystal",    19f,   1f,   0f,  0f),
        ("checkpoint", 22f,   0f,   0f,  0f),
        ("enemy",      30f,   0f,   0f,  0f),
        ("health",     36f,   1f,   0f,  0f),
        ("merchant",   42f,   0f,   0f,  0f),
        ("paywall",    50f,   0f,   0f,  0f),
        ("portal",     55f,   0f,   0f,  0f),      // behind the paywall: the way on, for the full version
        ("wall",       60.5f, 4f,   1f,  8f),
    };

    /// <summary>Registers "Intro" and "SampleScene" with the engine stand-in.</summary>
    public static void RegisterAll()
    {
        Engine.RegisterScene("Intro", BuildIntro);
        Engine.RegisterScene("SampleScene", BuildSampleScene);
    }

    /// <summary>The opening: an IntroPlayer with no film, which leaves at once for its next scene.</summary>
    public static void BuildIntro()
    {
        new GameObject("Intro").AddComponent<IntroPlayer>();
    }

    /// <summary>The first level: the knight at the origin, the camera, the HUD, the pads, the music and the layout table.</summary>
    public static void BuildSampleScene()
    {
        Knight(Vector3.zero);
        MainCamera(new Vector3(0f, 2f, -12f));
        Hud();
        new GameObject("TouchControls").AddComponent<TouchControls>();
        // The music is not in the project: a silent placeholder level track, one second on loop.
        new GameObject("Music").AddComponent<MusicPlayer>().levelTrack = AudioClip.Create("LevelTrack", 44100, 1, 44100, false);
        foreach (var e in Layout) Place(e.kind, new Vector3(e.x, e.y, 0f), new Vector3(e.w, e.h, 4f));
    }

    static void Place(string kind, Vector3 at, Vector3 size)
    {
        switch (kind)
        {
            case "floor": Block("Floor", at, size); break;
            case "platform": Block("Platform", at, size); break;
            case "wall": Block("Wall", at, size); break;
            case "crystal": Crystal(at); break;
            case "checkpoint": Checkpoint(at); break;
            case "enemy": Enemy(at); break;
            case "health": HealthPickup(at); break;
            case "merchant": Merchant(at); break;
            case "paywall": PaywallGate(at); break;
            case "portal": LevelPortal(at, "SampleScene"); break;
        }
    }

    /// <summary>
    /// The knight, feet at <paramref name="at"/>, on the "Player" layer, with everything he plays
    /// with: controller, health, defence, combat, kill rewards, crystal spell, dash ghosts and the
    /// time slow, and a model (animator, body, sword in the hand slot) for them to find.
    /// </summary>
    public static GameObject Knight(Vector3 at)
    {
        var knight = new GameObject("Knight");
        knight.layer = LayerMask.NameToLayer("Player");
        knight.transform.position = at;

        var model = new GameObject("Model");
        model.transform.SetParent(knight.transform, false);
        model.AddComponent<Animator>();
        var body = new GameObject("Body", typeof(MeshFilter), typeof(MeshRenderer));
        body.GetComponent<MeshFilter>().sharedMesh = PlaceholderMesh(PrimitiveType.Capsule);
        body.transform.SetParent(model.transform, false);
        var hand = new GameObject("handslot.r");
        hand.transform.SetParent(model.transform, false);
        hand.transform.localPosition = new Vector3(0.4f, 1f, 0f);
        var sword = new GameObject("1H_Sword", typeof(MeshFilter), typeof(MeshRenderer));
        sword.GetComponent<MeshFilter>().sharedMesh = PlaceholderMesh(PrimitiveType.Cube);
        sword.transform.SetParent(hand.transform, false);
        sword.transform.localScale = new Vector3(0.08f, 0.9f, 0.08f);   // a blade's shape

        var cc = knight.AddComponent<CharacterController>();
        cc.center = new Vector3(0f, 1f, 0f);   // pivot at his feet
        cc.height = 2f;
        cc.radius = 0.4f;
        knight.AddComponent<Health>();
        knight.AddComponent<Defence>();
        knight.AddComponent<DashAfterimage>();
        knight.AddComponent<PlayerController>();
        knight.AddComponent<PlayerCombat>();
        knight.AddComponent<KillRewards>();
        knight.AddComponent<CrystalSpell>();
        knight.AddComponent<TimeSlow>();
        return knight;
    }

    /// <summary>The main camera (tag "MainCamera") with the side-scrolling follow.</summary>
    public static GameObject MainCamera(Vector3 at)
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = at;
        cam.AddComponent<Camera>();
        cam.AddComponent<SideScrollCamera>();
        return cam;
    }

    /// <summary>The HUD canvas: the health bar (track and fill) that HealthBarUI fills and HudExtras dresses.</summary>
    public static GameObject Hud()
    {
        var hud = new GameObject("HUD");
        hud.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var bg = new GameObject("HealthBarBG", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        bg.transform.SetParent(hud.transform, false);
        var fill = new GameObject("HealthBarFill", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        fill.transform.SetParent(bg.transform, false);
        hud.AddComponent<HudExtras>();
        hud.AddComponent<HealthBarUI>().fill = fill.GetComponent<Image>();
        return hud;
    }

    /// <summary>A solid block of level: a cube centred at <paramref name="at"/>, <paramref name="size"/> across.</summary>
    public static GameObject Block(string name, Vector3 at, Vector3 size)
    {
        var block = GameObject.CreatePrimitive(PrimitiveType.Cube);
        block.name = name;
        block.transform.position = at;
        block.transform.localScale = size;
        return block;
    }

    /// <summary>A floor whose top is at height <paramref name="top"/>, from x <paramref name="fromX"/> to <paramref name="toX"/>.</summary>
    public static GameObject Floor(float fromX, float toX, float top = 0f)
    {
        return Block("Floor", new Vector3((fromX + toX) * 0.5f, top - 0.5f, 0f), new Vector3(toX - fromX, 1f, 4f));
    }

    /// <summary>A crystal to collect (its collider becomes a trigger in its Awake).</summary>
    public static GameObject Crystal(Vector3 at)
    {
        var crystal = Prop(PrimitiveType.Cube, "Crystal", at, new Vector3(0.4f, 0.6f, 0.4f));
        crystal.AddComponent<Crystal>();
        return crystal;
    }

    /// <summary>A checkpoint flag pole standing at <paramref name="at"/>.</summary>
    public static GameObject Checkpoint(Vector3 at)
    {
        var flag = Prop(PrimitiveType.Cube, "Checkpoint", at + new Vector3(0f, 1.25f, 0f), new Vector3(0.3f, 2.5f, 0.3f));
        flag.AddComponent<Checkpoint>();
        return flag;
    }

    /// <summary>A common enemy, feet at <paramref name="at"/>, on the "Enemy" layer.</summary>
    public static GameObject Enemy(Vector3 at)
    {
        var enemy = new GameObject("Enemy");
        enemy.layer = LayerMask.NameToLayer("Enemy");
        enemy.transform.position = at;
        var cc = enemy.AddComponent<CharacterController>();
        cc.center = new Vector3(0f, 1f, 0f);
        cc.height = 2f;
        cc.radius = 0.4f;
        enemy.AddComponent<Health>();
        enemy.AddComponent<Enemy>();
        return enemy;
    }

    /// <summary>A health tablet that heals a hurt knight.</summary>
    public static GameObject HealthPickup(Vector3 at)
    {
        var pickup = Prop(PrimitiveType.Sphere, "HealthPickup", at, Vector3.one * 0.6f);
        pickup.AddComponent<HealthPickup>();
        return pickup;
    }

    /// <summary>The merchant's stall: the old man and the trigger he serves from; staying in it opens the market.</summary>
    public static GameObject Merchant(Vector3 at)
    {
        var merchant = new GameObject("Merchant");
        merchant.transform.position = at;
        var stall = merchant.AddComponent<BoxCollider>();
        stall.isTrigger = true;
        stall.center = new Vector3(0f, 1.5f, 0f);
        stall.size = new Vector3(4f, 3f, 4f);
        merchant.AddComponent<Merchant>();
        return merchant;
    }

    /// <summary>The paywall: a tall trigger across the way, standing at <paramref name="at"/>.</summary>
    public static GameObject PaywallGate(Vector3 at)
    {
        var gate = new GameObject("PaywallGate");
        gate.transform.position = at;
        var box = gate.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 4f, 0f);
        box.size = new Vector3(1f, 8f, 4f);
        gate.AddComponent<PaywallGate>();
        return gate;
    }

    /// <summary>A portal standing at <paramref name="at"/> that loads <paramref name="targetScene"/>.</summary>
    public static GameObject LevelPortal(Vector3 at, string targetScene)
    {
        var portal = new GameObject("LevelPortal");
        portal.transform.position = at;
        var box = portal.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1.5f, 0f);
        box.size = new Vector3(1f, 3f, 4f);
        portal.AddComponent<LevelPortal>().targetScene = targetScene;
        return portal;
    }

    /// <summary>The model's art is not in the project: a primitive's mesh stands in for it, with no collider.</summary>
    static Mesh PlaceholderMesh(PrimitiveType shape)
    {
        var source = GameObject.CreatePrimitive(shape);
        source.SetActive(false);
        Object.Destroy(source);
        return source.GetComponent<MeshFilter>().sharedMesh;
    }

    static GameObject Prop(PrimitiveType shape, string name, Vector3 at, Vector3 size)
    {
        var prop = GameObject.CreatePrimitive(shape);
        prop.name = name;
        prop.transform.position = at;
        prop.transform.localScale = size;
        return prop;
    }
}
