/*
 * Checks the game's overlays and presentation: the paywall gate and purchase flow, the merchant
 * market, the victory ending, the music player, the touch pads and joystick, the settings menu,
 * the HUD and several visual effects. Modal overlays (paywall, market, settings) are expected to
 * set Time.timeScale to 0 while open and, on close, to give back the scale they found, including a
 * time slow that is still running. UIHost finds, clicks and presses UI elements by name and reads
 * the visible texts, and Named finds scene objects by name. Purchases, Goods, GameSettings, Wallet
 * and MusicPlayer.Instance are static or persistent state that the cases read and change across
 * scene loads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's screens: paywall, market, ending, music, pads, settings, HUD and visuals.</summary>
public class ScreenTests : GameTest
{
    [Fact]
    public void PaywallGateRestoreFindsNoPurchase()
    {
        // The gate at x 2 lies just ahead of the knight, so holding right for 0.6 s walks him into
        // it.
        Load("Gate", () => { Scenes.Floor(-5, 10); Scenes.Knight(Vector3.zero); Scenes.PaywallGate(new Vector3(2f, 0f, 0f)); });
        Hold("d", 0.6f);
        Assert.NotNull(PaywallOverlay.Current);
        Assert.Equal(0f, Time.timeScale);

        // The default store finds nothing to restore, and the fixed message shown after 0.7 s is
        // checked along with the still-locked full version.
        Assert.True(UIHost.Click("Restore"));
        Run(0.7f);
        Assert.Contains("Bu hesapta satın alım bulunamadı.", UIHost.VisibleTexts());
        Assert.False(Purchases.HasFullVersion);
    }

    [Fact]
    public void HostLevelPaywallBuyUnpaidThenBack()
    {
        Load("SampleScene", Scenes.BuildSampleScene);
        // He is moved to x 45, just short of the sample scene's paywall.
        Knight.WarpTo(new Vector3(45f, 0f, 0f));
        Hold("d", 1f);
        Assert.NotNull(PaywallOverlay.Current);

        Assert.True(UIHost.Click("Buy"));
        Engine.Step();
        // In this setup a Buy does not complete; the overlay stays open and time stays frozen.
        Assert.Contains("Satın alma tamamlanmadı.", UIHost.VisibleTexts());
        Assert.False(Purchases.HasFullVersion);
        Assert.Equal(0f, Time.timeScale);
        float x = Knight.transform.position.x;
        // With the paywall up, Q does not start a time slow, and holding right does not move him.
        Tap("q");                                           // no time slow behind the paywall
        Hold("d", 1.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(x, Knight.transform.position.x);

        BackBringsTheLevelStart();

        // The second pass starts the time slow before he reaches the paywall, so it must not let
        // him move while the paywall is up.
        Knight.WarpTo(new Vector3(45f, 0f, 0f));                      // a slow begun short of it
        Tap("q");
        Assert.True(TimeSlow.Active);
        Hold("d", 1f);
        Assert.NotNull(PaywallOverlay.Current);
        // The slow runs out under the paywall, and he is still held at the same x.
        Run(3f);                                                     // past its 2.6 s, under the paywall
        x = Knight.transform.position.x;
        Hold("d", 1.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(x, Knight.transform.position.x);
        BackBringsTheLevelStart();

        // Back closes the paywall, sets the time scale to 1 and puts him back near x 0.
        static void BackBringsTheLevelStart()
        {
            Assert.True(UIHost.Click("Back"));
            Run(0.2f);
            Assert.Null(PaywallOverlay.Current);
            Assert.Equal(1f, Time.timeScale);
            Assert.InRange(Knight.transform.position.x, -0.5f, 0.5f);   // the level from its start
        }
    }

    [Fact]
    public void MerchantSellsSteelArmour()
    {
        Load("Stall", () =>
        {
            Scenes.Floor(-8, 10); Scenes.Knight(Vector3.zero); Scenes.Merchant(new Vector3(3f, 0f, 0f));
            // The four crystals lie on his path toward the stall, at x 0.6 to 1.5.
            for (int i = 0; i < 4; i++) Scenes.Crystal(new Vector3(0.6f + i * 0.3f, 1f, 0f));
        });
        var health = Knight.GetComponent<Health>();
        // With no armour, one point of damage takes the full point, from 3 to 2.
        Assert.True(health.TakeDamage(1f, new Vector3(3f, 0f, 0f)));   // bare: the whole blow
        Assert.Equal(2f, health.Current);
        Run(1f);
        Hold("d", 0.5f);
        // The market opens only after he reaches the merchant and the 4.5 s wait has passed.
        Run(4.5f);
        Assert.NotNull(MarketOverlay.Current);
        Assert.Equal(0f, Time.timeScale);

        // With 50 gold against the price of 200, Buy is refused with a message that gives both
        // amounts.
        Wallet.Add(50);
        Assert.True(UIHost.Click("Buy"));
        Assert.Contains("Altının yetmiyor: 200 gerek, 50 var.", UIHost.VisibleTexts());
        Assert.False(Goods.HasSteelArmour);
        // 50 plus 200 makes 250, and buying leaves 50.
        Wallet.Add(200);
        Assert.True(UIHost.Click("Buy"));
        Assert.True(Goods.HasSteelArmour);
        Assert.Equal(50, Wallet.Gold);
        Assert.Contains("ZIRH SENDE", UIHost.VisibleTexts());

        Assert.True(CrystalSpell.Ready);
        // Pressing E with the market open closes it and does not use the ready spell.
        Tap("e");
        Assert.Null(MarketOverlay.Current);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(CrystalSpell.Ready);                   // E closed the market and cast nothing
        Assert.True(health.TakeDamage(1f, Vector3.zero));
        // Worked example: with steel, a blow of 1 becomes 1 × 10 / 15, about 0.667, so health goes
        // from 2 to about 1.333.
        Assert.Equal(2f - 10f / 15f, health.Current, 3);   // steel: +5 against softness 10
    }

    [Fact]
    public void VictoryEndingCardThenNextLevel()
    {
        // Level2 is registered beforehand so that the ending's scene load has something to go to.
        Engine.RegisterScene("Level2", () => Scenes.Floor(-5, 5));
        Boss boss = null;
        GameObject crystal = null;
        Load("Keep", () =>
        {
            Scenes.Floor(-10, 60);
            Scenes.Knight(Vector3.zero);
            boss = Body<Boss>(new Vector3(40f, 0f, 0f), 10f);
            crystal = Scenes.Block("StoryCrystal", new Vector3(3f, 1.5f, 0f), Vector3.one * 0.3f);
            var ending = new GameObject("Victory").AddComponent<VictorySequence>();
            ending.storyCrystal = crystal.transform;
            ending.nextScene = "Level2";
        });
        // A blow of 100 is enough to kill the boss and start the victory sequence.
        Assert.True(boss.GetComponent<Health>().TakeDamage(100f, Vector3.zero));
        // 7 s is enough for the crystal flight, the movement lock and the game-over card.
        Run(7f);
        Assert.True(crystal == null);                       // flown to his hand and gone
        Assert.True(Knight.MovementLocked);
        Assert.Contains("GAME OVER", UIHost.VisibleTexts());
        // 6 more seconds take the ending on to the next scene it was given.
        Run(6f);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MusicOnePlayerKeptMuteKeptBossTrack()
    {
        // Three 60 s mono clips at 44100 Hz are created just to tell the tracks apart by
        // reference.
        AudioClip level = AudioClip.Create("level", 44100 * 60, 1, 44100, false);
        AudioClip fight = AudioClip.Create("boss", 44100 * 60, 1, 44100, false);
        AudioClip other = AudioClip.Create("level2", 44100 * 60, 1, 44100, false);
        Load("A", () =>
        {
            Scenes.Floor(-10, 30);
            Scenes.Knight(Vector3.zero);
            var music = new GameObject("Music").AddComponent<MusicPlayer>();
            music.levelTrack = level;
            music.bossTrack = fight;
            Body<Boss>(new Vector3(10f, 0f, 0f), 10f);
        });
        Run(2f);
        var player = MusicPlayer.Instance;
        AudioClip[] Playing() => player.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip).ToArray();
        // With a boss in the scene, only the boss track plays and the level track stays silent.
        Assert.Equal(new[] { fight }, Playing());

        player.ToggleMute();
        // Muting is saved to PlayerPrefs as 1 under "music_muted".
        Assert.Equal(1, PlayerPrefs.GetInt("music_muted"));
        var console = System.Console.Out;
        var log = new System.IO.StringWriter();
        // Console output is captured during the second load, and the finally block puts back the
        // original writer even if the load throws.
        System.Console.SetOut(log);
        try
        {
            Load("B", () =>
            {
                Scenes.Knight(Vector3.zero);
                new GameObject("Music").AddComponent<MusicPlayer>().levelTrack = other;
            });
            Run(2f);
        }
        finally { System.Console.SetOut(console); }
        Assert.DoesNotContain("Exception", log.ToString());   // the duplicate is gone before its Start
        // The second MusicPlayer from scene B is removed, and the first one survives the load with
        // its mute still on.
        Assert.Single(All<MusicPlayer>());
        Assert.Same(player, MusicPlayer.Instance);
        Assert.True(player.Muted);
        // Contains is used because the kept player has switched to scene B's level track, while
        // other sources may also be playing.
        Assert.Contains(other, Playing());
    }

    [Fact]
    public void TouchPadsJumpAndRestartReloads()
    {
        Load("Pads", () =>
        {
            Scenes.Floor(-5, 10);
            Scenes.Knight(Vector3.zero);
            new GameObject("TouchControls").AddComponent<TouchControls>().forceShow = true;
        });
        Run(0.3f);
        var first = Knight;
        // Holding the Jump pad lifts him above 1.2 within 0.2 s.
        Assert.True(UIHost.PointerDown("Jump"));
        Run(0.2f);
        Assert.True(first.transform.position.y > 1.2f);
        UIHost.PointerUp("Jump");
        Run(1f);

        // The time scale is set to 0.5 first to show that Restart brings it back to 1.
        Time.timeScale = 0.5f;
        Assert.True(UIHost.Click("Restart"));
        Engine.Step();
        Assert.Equal("Pads", SceneManager.GetActiveScene().name);
        // A Unity object compares equal to null once destroyed, so the old knight being null shows
        // the scene was loaded again.
        Assert.True(first == null);                         // the level was loaded again
        Assert.NotNull(Knight);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HudShowsGemKeyGoldAndHealth()
    {
        Load("Hud", () =>
        {
            Scenes.Floor(-5, 12);
            Scenes.Knight(Vector3.zero);
            Scenes.Hud();
            Scenes.Crystal(new Vector3(1.5f, 1f, 0f));
            Scenes.Crystal(new Vector3(9f, 1f, 0f));
        });
        // Holding right for 0.4 s takes the crystal at x 1.5 but not the one at x 9.
        Hold("d", 0.4f);
        PlayerInventory.HasKey = true;
        Wallet.Add(30);
        Knight.GetComponent<Health>().TakeDamage(1f, new Vector3(5f, 0f, 0f));
        Run(0.5f);

        var texts = UIHost.VisibleTexts();
        Assert.Contains("⚔ ANAHTAR", texts);
        Assert.Contains("30", texts);
        Assert.Equal(1, CrystalCounter.Count);
        // Gem0, for the taken crystal, has the HUD's gem colour, and Gem1 is not plain white.
        Assert.Equal(Object.FindAnyObjectByType<HudExtras>().gemColor, Named("Gem0").GetComponent<RawImage>().color);   // the flat gem, lit
        Assert.NotEqual(Color.white, Named("Gem1").GetComponent<RawImage>().color);
        // One point of damage out of three leaves the health bar at 2/3.
        Assert.Equal(2f / 3f, Object.FindAnyObjectByType<HealthBarUI>().fill.fillAmount, 2);
    }

    [Fact]
    public void AmbientAndHitVisualsRun()
    {
        GameObject tree = null, wall = null, blast = null;
        BladeTrail trail = null;
        Load("Grove", () =>
        {
            Scenes.Floor(-10, 10);
            var knight = Scenes.Knight(Vector3.zero);
            // The tip is placed one unit along the sword's local up, giving the trail a base and a
            // tip to span.
            var sword = knight.GetComponentsInChildren<Transform>().First(t => t.name == "1H_Sword");
            var tip = new GameObject("Tip").transform;
            tip.SetParent(sword, false);
            tip.localPosition = Vector3.up;
            trail = new GameObject("Trail", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<BladeTrail>();
            trail.bladeBase = sword;
            trail.bladeTip = tip;
            knight.GetComponent<PlayerCombat>().bladeTrail = trail;
            sword.gameObject.AddComponent<WeaponGlow>();
            // An empty mesh is given to the sword so the spark effect has one to clone.
            sword.GetComponent<MeshFilter>().sharedMesh = new Mesh();   // for the spark shell to clone
            Scenes.Crystal(new Vector3(0.8f, 1f, 0f));                  // taking it sparks the sword
            new GameObject("Torch").AddComponent<Torch>().transform.position = new Vector3(-4f, 2f, 1f);
            var grove = new GameObject("Grove");
            tree = new GameObject("trees_oak");
            tree.transform.SetParent(grove.transform, false);
            grove.AddComponent<TreeSway>();
            new GameObject("Grass").AddComponent<GrassTrample>();
            wall = Scenes.Block("Wall", new Vector3(6f, 2f, 2f), new Vector3(6f, 2f, 1f));
            wall.AddComponent<AutoTextureTiling>();
            blast = new GameObject("Blast");
            new GameObject("Flash").AddComponent<Light>().transform.SetParent(blast.transform, false);
            blast.AddComponent<MagicExplosion>();
            var actor = new GameObject("Actor");                     // faces left
            // The actor is turned 180 degrees about Y, so it faces -x.
            actor.transform.SetPositionAndRotation(new Vector3(2f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f));
            actor.AddComponent<Health>();
            actor.AddComponent<DamageVfx>().burstPrefab = new GameObject("Burst").AddComponent<ParticleSystem>();
        });
        // D is held down while J is tapped, so the swing happens while moving.
        keyboard.FindKey("d").Press();
        Tap("j");
        Run(0.1f);
        keyboard.FindKey("d").Release();
        // At least four vertices means the trail has built a ribbon from the swing.
        Assert.True(trail.GetComponent<MeshFilter>().sharedMesh.vertexCount >= 4);   // the ribbon behind the swing
        var glow = new MaterialPropertyBlock();
        Named("1H_Sword").GetComponent<Renderer>().GetPropertyBlock(glow);
        Assert.True(glow.GetFloat("_Swing") > 0.5f);
        Assert.True(Named("Spark").GetComponent<Renderer>().enabled);
        // The Sparks particle shape uses the sword's own mesh, not a copy.
        Assert.Same(Named("1H_Sword").GetComponent<MeshFilter>().sharedMesh, Named("Sparks").GetComponent<ParticleSystem>().shape.mesh);
        Named("Actor").GetComponent<Health>().TakeDamage(10f, new Vector3(-5f, 0f, 0f));
        // The death burst is the one clone scaled above 1.5, and it points along the dead actor's
        // facing, which is negative x.
        var deathBurst = All<ParticleSystem>().Single(p => p.name == "Burst(Clone)" && p.transform.localScale.x > 1.5f);
        Assert.True(deathBurst.transform.forward.x < 0f);   // the way the body faces

        var lamp = Named("TorchLight").GetComponent<Light>();
        var seen = new System.Collections.Generic.List<float>();
        // 30 samples, taken 0.1 s apart, are divided by 3.4 and must stay between 0.55 and 1.01.
        for (int i = 0; i < 30; i++) { Run(0.1f); seen.Add(lamp.intensity / 3.4f); }
        Assert.All(seen, k => Assert.InRange(k, 0.55f, 1.01f));
        Assert.True(seen.Max() - seen.Min() > 0.05f);       // it flickers
        Assert.NotNull(Named("Fire"));                      // the flame sheet

        float lean = Quaternion.Angle(Quaternion.identity, tree.transform.rotation);
        // The tree under the swaying grove leans by a small angle, between 0.01 and 4 degrees.
        Assert.InRange(lean, 0.01f, 4f);
        var block = new MaterialPropertyBlock();
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        // The wall is 6 wide and 2 high, and the tiling it is given is 3 by 1 with no offset.
        Assert.Equal(new Vector4(3f, 1f, 0f, 0f), block.GetVector("_BaseMap_ST"));
        // The global trample count equals MaxPoints, which shows the grass sets the shader value.
        Assert.Equal(GrassTrample.MaxPoints, Shader.GetGlobalFloat("_GrassTrampleCount"));
        Assert.True(blast == null);                         // the explosion removed itself
    }

    [Fact]
    public void SettingsGearPausesSchemeSwitchesToJoystickCloseResumes()
    {
        // The scheme is set to Pads before loading, so the left and right pads exist at the start.
        GameSettings.Controls = GameSettings.Scheme.Pads;
        Load("Menu", () =>
        {
            Scenes.Floor(-5, 5);
            Scenes.Knight(Vector3.zero);
            new GameObject("TouchControls").AddComponent<TouchControls>().forceShow = true;
        });
        Assert.NotNull(Named("Left"));
        Assert.True(UIHost.Click("Settings"));
        // A step after the gear click, the menu is open and time is frozen.
        Engine.Step();
        Assert.True(SettingsMenu.IsOpen);
        Assert.Equal(0f, Time.timeScale);

        // Switching to Joystick replaces the pads straight away: Stick appears, Left is removed
        // and the label changes.
        Assert.True(UIHost.Click("Scheme"));
        Engine.Step();
        Assert.Equal(GameSettings.Scheme.Joystick, GameSettings.Controls);
        Assert.NotNull(Named("Stick"));
        Assert.Null(Named("Left"));
        Assert.Contains("Kontroller: Joystick", UIHost.VisibleTexts());

        Assert.True(UIHost.Click("Close"));
        Engine.Step();
        Assert.False(SettingsMenu.IsOpen);
        Assert.Equal(1f, Time.timeScale);

        var screen = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Touchscreen>();
        // Touch 0 is placed 40 pixels right of the stick's centre, and touch 1 on the sprint pad.
        screen.TouchDown(0, UIHost.ScreenCentre("Stick").Value + new Vector2(40f, 0f));   // steering at a moderate tilt
        screen.TouchDown(1, UIHost.ScreenCentre("Sprint").Value);                          // with the sprint pad held
        Run(0.3f);
        Assert.True(TouchInput.Horizontal > 0f);
        Assert.True(TouchInput.SprintHeld);
    }

    [Fact]
    public void PaywallPaidPurchaseClosesRestoresTimeAndGateLetsHimPass()
    {
        // The sandbox store answers paid, so Buy reaches the success path.
        Purchases.Use(new FakeStoreProvider());   // the game's own sandbox store, which answers paid
        Load("Gate", () => { Scenes.Floor(-5, 12); Scenes.Knight(Vector3.zero); Scenes.PaywallGate(new Vector3(2f, 0f, 0f)); });
        // A time scale of 0.5 set before the paywall opens is the value expected back after it
        // closes.
        Time.timeScale = 0.5f;
        Hold("d", 0.6f);
        var shown = PaywallOverlay.Current;
        // Show returns the overlay already open, and its arguments are ignored.
        Assert.Same(shown, PaywallOverlay.Show("x", "y", null, null));   // one at a time

        Assert.True(UIHost.Click("Buy"));
        Assert.Contains("Mağazaya bağlanılıyor…", UIHost.VisibleTexts());
        // While the request is pending, a second Buy click is refused.
        Assert.False(UIHost.Click("Buy"));                  // busy: the button is off
        // Success arrives within 0.85 s, and the overlay closes itself about a second later.
        Run(0.85f);
        Assert.True(Purchases.HasFullVersion);
        Assert.Contains("Teşekkürler! Tam sürüm açıldı.", UIHost.VisibleTexts());
        Run(1f);
        Assert.Null(PaywallOverlay.Current);
        Assert.Equal(0.5f, Time.timeScale);                 // the scale it had, not 1

        Time.timeScale = 1f;
        Knight.WarpTo(Vector3.zero);
        Hold("d", 0.8f);
        Assert.Null(PaywallOverlay.Current);
        // Once paid, the gate lets him walk through it to x above 2.5.
        Assert.True(Knight.transform.position.x > 2.5f);

        // Revoke makes the full version locked again, and walking back through the gate opens the
        // paywall once more.
        Purchases.Revoke();                                 // a cold start of the locked build
        Assert.False(Purchases.HasFullVersion);
        Hold("a", 0.8f);
        Assert.NotNull(PaywallOverlay.Current);             // the gate stops him again
    }

    [Fact]
    public void SteelArmourOnceOnlyExactPriceAndNoWardAgainstMagic()
    {
        Load("Stall", () => { Scenes.Floor(-5, 5); Scenes.Knight(Vector3.zero); });
        Wallet.Add(200);
        // 200 gold buys the armour exactly, leaving 0.
        Assert.True(Goods.BuySteelArmour());
        Assert.Equal(0, Wallet.Gold);
        Wallet.Add(300);
        // A second purchase is refused and the 300 gold is kept.
        Assert.False(Goods.BuySteelArmour());               // owned: not sold twice
        Assert.Equal(300, Wallet.Gold);

        MarketOverlay.Show("PAZAR", "");
        Assert.Contains("ZIRH SENDE", UIHost.VisibleTexts());
        // When already owned, the market's Buy click is refused and takes no gold.
        Assert.False(UIHost.Click("Buy"));
        Assert.Equal(300, Wallet.Gold);
        MarketOverlay.Current.Close();

        var health = Knight.GetComponent<Health>();
        // Magic damage of 1 ignores the armour and takes the full point, from 3 to 2.
        Assert.True(health.TakeDamage(1f, Vector3.zero, DamageKind.Magic));
        Assert.Equal(2f, health.Current);                   // steel turns blades, not spells
    }

    [Fact]
    public void SettingsMusicStepsMuteOpenTwiceAndEscapeKeepsTimeSlow()
    {
        Load("Menu", () =>
        {
            Scenes.Floor(-5, 5);
            Scenes.Knight(Vector3.zero);
            new GameObject("TouchControls").AddComponent<TouchControls>();
            new GameObject("Music").AddComponent<MusicPlayer>();
        });
        // Q starts a time slow before the settings menu opens.
        Tap("q");
        Assert.True(TimeSlow.Active);
        Assert.True(UIHost.Click("Settings"));
        // Calling Open again while it is open leaves the menu and the frozen time as they are.
        SettingsMenu.Open();                            // already open: nothing
        Assert.Equal(0f, Time.timeScale);

        UIHost.Click("MusicDown");
        UIHost.Click("MusicDown");
        // Two steps down from full give 0.8, so each step is 0.1.
        Assert.Equal(0.8f, GameSettings.Music, 3);
        Assert.Contains("Müzik sesi: %80", UIHost.VisibleTexts());
        UIHost.Click("MusicUp"); UIHost.Click("MusicUp"); UIHost.Click("MusicUp");
        // Three steps up from 0.8 stop at 1, so the volume is capped at 1.
        Assert.Equal(1f, GameSettings.Music);
        UIHost.Click("Mute");
        Assert.True(MusicPlayer.Instance.Muted);
        Assert.Contains("Müzik: Kapalı", UIHost.VisibleTexts());

        // Escape closes the menu and gives back the slow's 0.3 rather than 1.
        Tap("escape");
        Assert.False(SettingsMenu.IsOpen);
        Assert.Equal(0.3f, Time.timeScale, 3);          // the slow still running keeps its scale
        // The slow then ends within 2.6 s and the time scale returns to 1.
        Run(2.6f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TouchedPadsLetGoWhileAModalIsUp()
    {
        Load("Pads", () => { Scenes.Floor(-5, 10); Scenes.Knight(Vector3.zero); new GameObject("TouchControls").AddComponent<TouchControls>(); });
        // Without a touchscreen and without forceShow, the pads are not built.
        Assert.Null(Named("Right"));
        var screen = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Touchscreen>();   // a browser reports it late
        // The touchscreen is added after loading, and one step is enough for the pads to appear.
        Engine.Step();
        // The click fails because the pads do not take clicks; touches on them are read by
        // polling.
        Assert.False(UIHost.Click("Right"));                // the pads' raycaster is off: touches are polled
        // A touch on the Right pad gives full right input and moves the knight.
        screen.TouchDown(0, UIHost.ScreenCentre("Right").Value);
        Run(0.3f);
        Assert.Equal(1f, TouchInput.Horizontal);
        Assert.True(Knight.transform.position.x > 0.5f);

        // Opening the paywall makes the pad let go, so Horizontal drops to 0 although the finger
        // is still down.
        PaywallOverlay.Show("t", "b", null, null);
        Run(0.1f);
        Assert.Equal(0f, TouchInput.Horizontal);            // finger still down, pad let go
    }
}
