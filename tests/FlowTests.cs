/*
 * Each Fact loads a scene through SceneManager, Load or GameFlow and steps time. The checks then
 * look at the active scene, which scenes are loaded, the knight, settings and side-room state. A
 * scene switch requested during one frame becomes active only on a later Engine.Step. The bot test
 * captures Console output and restores it in a finally block.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Going between scenes and rooms, the settings, the rings and the playtest bot.</summary>
public class FlowTests : GameTest
{
    [Fact]
    public void IntroThenFirstLevel()
    {
        // Makes the Intro and SampleScene builders known before loading by name.
        Scenes.RegisterAll();
        SceneManager.LoadScene("Intro");
        Run(0.6f);
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);   // fading out for 0.8 s first
        // After 1.1 s in total, the fade has finished and the first level is active.
        Run(0.5f);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        Assert.NotNull(Knight);
    }

    [Fact]
    public void PlaytestBotDrivesLevelAndReports()
    {
        Load("Course", () =>
        {
            Scenes.Floor(-10, 35);   // wider than 40: not a platform to visit
            Scenes.Knight(Vector3.zero);
            // The step and the ledge are the two platforms the bot has to visit.
            Scenes.Block("Step", new Vector3(6f, 1f, 0f), new Vector3(3f, 0.4f, 4f));
            Scenes.Block("Ledge", new Vector3(12f, 2f, 0f), new Vector3(3f, 0.4f, 4f));
            new GameObject("Bot").AddComponent<PlaytestBot>();
        });
        var log = new StringWriter();
        var was = Console.Out;
        // Console output is redirected so the bot's report can be matched. The finally below
        // restores it even if a run throws.
        Console.SetOut(log);
        // At most 60 simulated seconds, stopping as soon as the bot reports that it is finished.
        try { for (int i = 0; i < 60 && PlaytestBot.Running; i++) Run(1f); }
        finally { Console.SetOut(was); }

        Assert.False(PlaytestBot.Running);
        Assert.Matches(@"\[Bot\] Course: 2 işten 2 tamam, 0 ulaşılmadı, 0 ölüm", log.ToString());
        Assert.Contains("bütün işler bitti", log.ToString());
        // He ends past x = 9, on the way to the ledge at 12.
        Assert.True(Knight.transform.position.x > 9f);
    }

    [Fact]
    public void LoadLevelResetsClockAndPadsAndRefusesEmptyName()
    {
        Engine.RegisterScene("Next", () => Scenes.Floor(-5, 5));
        Load("First", () => Scenes.Knight(Vector3.zero));

        // An empty name is refused, so after a step the active scene is still First.
        GameFlow.LoadLevel("");
        Engine.Step();
        Assert.Equal("First", SceneManager.GetActiveScene().name);

        // Both values are changed so the load can be seen to restore them.
        Time.timeScale = 0.3f;
        TouchInput.Horizontal = 1f;
        GameFlow.LoadLevel("Next");
        // Both are reset inside LoadLevel itself, before the scene changes on the next step.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, TouchInput.Horizontal);
        Engine.Step();
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        // The scene named Next builds only a floor, so no knight exists.
        Assert.Null(Knight);
    }

    [Fact]
    public void GameSettingsRaiseChangedAndKeepValues()
    {
        int raised = 0;
        Action count = () => raised++;
        GameSettings.Changed += count;
        // Three assignments, and each one raises Changed, even the one that gets clamped.
        GameSettings.Music = 0.4f;
        GameSettings.Controls = GameSettings.Scheme.Joystick;
        GameSettings.Music = 3f;
        Assert.Equal(3, raised);
        // The value 3 is clamped to 1.
        Assert.Equal(1f, GameSettings.Music);
        // The values are also written to PlayerPrefs under the keys shown.
        Assert.Equal(1f, PlayerPrefs.GetFloat("music_level"));
        Assert.Equal((int)GameSettings.Scheme.Joystick, PlayerPrefs.GetInt("controls_scheme"));
        GameSettings.Changed -= count;
    }

    [Fact]
    public void HandCatchesRingWithinCatchRadiusOnly()
    {
        // Standing, his hand is 1.35 up; a full jump lifts it to about 3.95.
        bool Swings(float radius)
        {
            // Each radius gets its own scene name, so every call builds a fresh level.
            Load("Ring" + radius, () =>
            {
                Scenes.Floor(-5, 5);
                Scenes.Knight(Vector3.zero);
                var ring = new GameObject("Ring").AddComponent<GrapplePoint>();
                ring.transform.position = new Vector3(0f, 5.9f, 0f);
                ring.catchRadius = radius;
            });
            Run(0.3f);
            // A full jump brings his hand to about 3.95, 1.95 below the ring at 5.9.
            Hold("space", 0.8f);
            bool swinging = Knight.IsSwinging;
            // The rope line is drawn exactly when he is swinging.
            Assert.Equal(swinging, UnityEngine.Object.FindAnyObjectByType<LineRenderer>().enabled);
            return swinging;
        }
        Assert.False(Swings(1.6f));   // 1.95 beyond the top of his reach
        // A radius of 2.2 covers the 1.95 gap, while 1.6 does not.
        Assert.True(Swings(2.2f));
    }

    [Fact]
    public void SideRoomPortalHoldsLevelAndLeadsBackToReturnOffset()
    {
        Engine.RegisterScene("Vault", () =>
        {
            Scenes.Floor(-5, 10);
            Scenes.Knight(Vector3.zero);
            var exit = Scenes.LevelPortal(new Vector3(3f, 0f, 0f), "").GetComponent<LevelPortal>();   // no fallback named
            exit.leadsBackOut = true;
        });
        Load("Hall", () =>
        {
            Scenes.Floor(-5, 20);
            Scenes.Knight(Vector3.zero);
            // An enemy far off at x = 18 stays in the hall so a kill can be made after coming
            // back.
            Scenes.Enemy(new Vector3(18f, 0f, 0f));
            var door = Scenes.LevelPortal(new Vector3(4f, 0f, 0f), "Vault").GetComponent<LevelPortal>();
            door.opensASideRoom = true;
            // He comes back 3 units left of the door at 4, that is, at x = 1.
            door.returnOffset = new Vector3(-3f, 0f, 0f);
        });
        // These references are kept so the checks can show it is the same hall knight and floor
        // after the return.
        var hallKnight = Knight;
        var hallFloor = Named("Floor");
        // Walking right reaches the door at 4, and 2 s lets the switch finish.
        Hold("d", 0.7f);
        Run(2f);
        Assert.True(SideRoom.Inside);
        Assert.Equal("Vault", SceneManager.GetActiveScene().name);
        Assert.False(hallFloor.activeSelf);
        // The hall stays loaded, but its objects are hidden while he is in the vault.
        Assert.False(hallKnight.gameObject.activeInHierarchy);
        Assert.True(SceneManager.GetSceneByName("Hall").isLoaded);

        // Walking right in the vault reaches its exit at 3.
        Hold("d", 0.7f);
        Run(2f);
        Assert.False(SideRoom.Inside);
        Assert.Equal("Hall", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("Vault").isLoaded);
        Assert.True(hallFloor.activeSelf);
        // Only the hall's knight remains, because the vault's knight went with its unloaded scene.
        Assert.Same(hallKnight, Assert.Single(All<PlayerController>()));
        Assert.InRange(hallKnight.transform.position.x, 0.9f, 1.1f);
        UnityEngine.Object.FindAnyObjectByType<Enemy>().GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Assert.Equal(1, KillRewards.Streak);                // a kill back in the level still pays
    }

    [Fact]
    public void IntroIgnoresEarlyPressThenLeavesOnPress()
    {
        Scenes.RegisterAll();
        // A 4:3 screen against a 16:9 film, so the film fits the width and leaves bars above and
        // below.
        Screen.SetResolution(2048, 1536, true);                 // a 4:3 tablet
        Load("Film", () =>
        {
            var intro = new GameObject("Intro").AddComponent<IntroPlayer>();
            intro.film = new UnityEngine.Video.VideoClip("opening", 1920, 1080, 60.0);
        });
        var film = Named("Film").GetComponent<RectTransform>();
        Rect canvas = ((RectTransform)film.parent).rect;
        Assert.Equal(canvas.width, film.sizeDelta.x, 2);       // the whole film on screen, bars above and below
        Assert.True(film.sizeDelta.y < canvas.height);
        Hold("space", 1.5f);                                // pressed within the 0.6 s lockout
        Assert.Equal("Film", SceneManager.GetActiveScene().name);

        // A press after the lockout leaves the film for the first level.
        Hold("space", 1f);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SideRoomRefusesEmptyRoomAndForgetsItOnSingleLoad()
    {
        Engine.RegisterScene("Vault", () => Scenes.Floor(-5, 5));
        Load("Hall", () => { Scenes.Floor(-5, 5); Scenes.Knight(Vector3.zero); });

        // An empty room name is refused, so he stays in the hall.
        SideRoom.Enter("", Vector3.zero, 0.2f, Color.black, null);
        Run(0.5f);
        Assert.False(SideRoom.Inside);
        Assert.Equal("Hall", SceneManager.GetActiveScene().name);

        // A light whose intensity the side-room fade is expected to raise and then put back.
        var glow = new GameObject("Glow").AddComponent<Light>();
        glow.intensity = 3f;
        SideRoom.Enter("Vault", Vector3.zero, 0.2f, Color.black, glow);
        Run(0.1f);
        Assert.InRange(glow.intensity, 2f, 10f);            // rising with the fade
        Run(0.6f);
        Assert.True(SideRoom.Inside);
        Assert.Equal(3f, glow.intensity);                   // put back behind the black

        // A single load of the hall ends the side-room state and unloads the vault.
        GameFlow.LoadLevel("Hall");
        Engine.Step();
        Assert.False(SideRoom.Inside);
        Assert.False(SceneManager.GetSceneByName("Vault").isLoaded);
        Assert.NotNull(Knight);
    }
}
