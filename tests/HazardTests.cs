/*
 * Builds small scenes through GameTest's Load and Arena with the Scenes helpers, drives frames
 * with Run, Walk and PressJ, and asserts on traps, doors, portals and tides at set moments. Ambush
 * and KrakenShore are builders shared by two tests each; each captures the component made inside
 * its build callback and returns it once Load has loaded the scene and stepped a frame. Timings
 * chain: each Run adds to the seconds already passed since the load, so an assertion's moment is
 * the sum of the Runs and Walks before it. GameTest's constructor gives every test a fresh world.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Traps, hazards and the level's ways on.</summary>
public class HazardTests : GameTest
{
    /// <summary>An ambush room from x 4 to 8, its two foes at 14 and 16 waiting inactive, its gate raised to 7 at x 10.</summary>
    static ArenaTrap Ambush()
    {
        // Filled in by the build callback that Arena hands to Load, which registers the scene,
        // loads it and steps one frame before returning.
        ArenaTrap arena = null;
        Arena(() =>
        {
            var room = new GameObject("Arena");
            // A box 4 wide centred at x 6 spans x 4 to 8, and y 0 to 3 with this height.
            room.transform.position = new Vector3(6, 1.5f, 0);
            room.AddComponent<BoxCollider>().size = new Vector3(4, 3, 4);
            arena = room.AddComponent<ArenaTrap>();
            // A block 5 tall centred at y 7 spans y 4.5 to 9.5; the fight test expects it brought
            // down to a centre of y 2.
            arena.gate = Scenes.Block("Gate", new Vector3(10, 7, 0), new Vector3(1, 5, 4)).transform;
            arena.enemies = new[] { Scenes.Enemy(new Vector3(14, 0, 0)), Scenes.Enemy(new Vector3(16, 0, 0)) };
        }, -10, 30);
        return arena;
    }

    /// <summary>The Kraken's shore: the knight at 250, the guardian at 262, a tide over 235-285 that the KrakenTide drives.</summary>
    static Tide KrakenShore()
    {
        Tide tide = null;
        Load("Kraken", () =>
        {
            Scenes.Floor(230, 290);
            Scenes.Knight(new Vector3(250, 0, 0));
            // Body gives the guardian a capsule, the Enemy layer and 3 hit points, so a later blow
            // of 10 kills it.
            Body<Boss>(new Vector3(262, 0, 0));
            tide = new GameObject("Tide").AddComponent<Tide>();
            // The tide's span 235 to 285 takes in both the knight at 250 and the guardian at 262.
            tide.left = 235f; tide.right = 285f;
            // KrakenTide is never referenced again; the tests see its effect only through the
            // Tide's ForcedHigh and ForcedLevel.
            new GameObject("KrakenTide").AddComponent<KrakenTide>();
        });
        return tide;
    }

    [Fact]
    public void CheckpointMovesSpawnPoint()
    {
        Checkpoint first = null, second = null;
        Arena(() =>
        {
            first = Scenes.Checkpoint(new Vector3(4, 0, 0)).GetComponent<Checkpoint>();
            second = Scenes.Checkpoint(new Vector3(8, 0, 0)).GetComponent<Checkpoint>();
        }, -10, 40);
        // At about 7 units a second (RunAndSprint's measured pace), 0.8 s carries him past the
        // first checkpoint at x 4.
        Walk(1f, 0.8f);
        Assert.True(first.Lit);
        Walk(1f, 0.7f);
        Assert.True(Knight.transform.position.x > 9f);
        // Passing the second at x 8 puts out the first: only the latest stays lit.
        Assert.False(first.Lit);
        Assert.True(second.Lit);

        Walk(1f, 0.8f);
        // Three points is his full health, so this blow kills him.
        KnightHealth.TakeDamage(3f, Knight.transform.position + Vector3.right);
        // 2.5 s is long enough for death and respawn; he comes back standing at x 8, the lit
        // checkpoint, not at the origin.
        Run(2.5f);
        Assert.False(Knight.IsDead);
        Assert.Equal(3f, KnightHealth.Current);
        Assert.InRange(Knight.transform.position.x, 7.9f, 8.1f);
        Assert.InRange(Knight.transform.position.y, -0.05f, 0.25f);
    }

    [Fact]
    public void SpikeTrapHurtsOnlyWhenRaised()
    {
        Transform spikes = null;
        Arena(() =>
        {
            var trap = new GameObject("SpikeTrap").AddComponent<SpikeTrap>();
            spikes = new GameObject("Spikes").transform;
            spikes.SetParent(trap.transform, false);
            trap.spikes = spikes;
        }, -10, 10);
        // The trap sits at the origin under the knight; at 1.5 s its spikes are still down at
        // -0.95.
        Run(1.5f);
        Assert.Equal(-0.95f, spikes.localPosition.y, 2);
        Run(0.4f);
        Assert.Equal(3f, KnightHealth.Current);

        // By 2.2 s they have risen to 0 and cost him one point, though nothing hurt him at 1.9 s.
        Run(0.3f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.Equal(0f, spikes.localPosition.y, 2);
    }

    [Fact]
    public void SwingingBladeCutsWhenEdgePasses()
    {
        Transform arm = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 10);
            Scenes.Knight(new Vector3(3, 0, 0));
            var blade = new GameObject("Blade");
            blade.transform.position = new Vector3(0, 3.5f, 0);
            arm = new GameObject("Arm").transform;
            arm.SetParent(blade.transform, false);
            blade.AddComponent<SwingingBlade>().arm = arm;
        });
        // The knight stands 3 units right of the pivot; at 0.1 s the edge has not reached him.
        Run(0.1f);
        Assert.Equal(3f, KnightHealth.Current);

        Run(0.5f);
        Assert.Equal(2f, KnightHealth.Current);
        // By 0.6 s he has been cut and the arm has swung to between 30 and 56 degrees.
        Assert.InRange(arm.localEulerAngles.z, 30f, 56f);
    }

    [Fact]
    public void ArrowTrapShootsKnightInRange()
    {
        Arena(() =>
        {
            var trap = new GameObject("ArrowTrap");
            trap.transform.position = new Vector3(8, 1, 0);
            trap.AddComponent<ArrowTrap>();
        }, -10, 20);
        // The trap at x 8 has the knight 8 units off; nothing is fired in the first 2.1 s.
        Run(2.1f);
        Assert.Null(Object.FindAnyObjectByType<ArrowTrap.Arrow>());

        Run(0.3f);
        Assert.NotNull(Object.FindAnyObjectByType<ArrowTrap.Arrow>());
        Assert.Equal(3f, KnightHealth.Current);

        // By 3.0 s the arrow has struck him for one point and is gone.
        Run(0.6f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.Null(Object.FindAnyObjectByType<ArrowTrap.Arrow>());
    }

    [Fact]
    public void ArenaAmbushSealsUntilFoesDie()
    {
        var arena = Ambush();
        GameObject a = arena.enemies[0], b = arena.enemies[1];
        Assert.False(a.activeSelf);
        // The 0.8 s walk brings him into the room's x 4 to 8 box, which shuts it and wakes both
        // foes.
        Walk(1f, 0.8f);
        Assert.Equal(ArenaTrap.State.Closing, arena.Current);
        Assert.True(a.activeSelf && b.activeSelf);

        Run(0.5f);
        Assert.Equal(ArenaTrap.State.Fighting, arena.Current);
        // Centred at y 2, the 5 tall gate now reaches down to y -0.5.
        Assert.Equal(2f, arena.gate.position.y, 2);

        // Ten points is more than the foes' default 3, so each blow kills.
        a.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        b.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(1.4f);
        Assert.Equal(ArenaTrap.State.Done, arena.Current);
        Assert.Equal(7f, arena.gate.position.y, 2);
    }

    [Fact]
    public void LavaBurnsTideDrownsKrakenFloods()
    {
        Load("Lava", () =>
        {
            Scenes.Block("Lava", new Vector3(0, -0.5f, 0), new Vector3(6, 1, 4)).AddComponent<LavaPlatform>();
            Scenes.Knight(Vector3.zero);
        });
        // He stands on the lava slab's top; the first burn comes between 1.0 s and 1.2 s.
        Run(1.0f);
        Assert.Equal(3f, KnightHealth.Current);
        Run(0.2f);
        Assert.Equal(2f, KnightHealth.Current);
        // The burn lifts him off the slab.
        Assert.True(Knight.transform.position.y > 0.05f);
        Run(1.3f);
        // By 2.5 s a second burn has cost another point.
        Assert.Equal(1f, KnightHealth.Current);

        GameObject[] slabs = null;
        Load("Row", () =>                                      // two slabs of one material, a step apart
        {
            var rock = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            slabs = new[] { Scenes.Block("A", new Vector3(0, -0.5f, 0), new Vector3(3, 1, 4)), Scenes.Block("B", new Vector3(1, -0.5f, 0), new Vector3(3, 1, 4)) };
            foreach (var s in slabs) s.GetComponent<Renderer>().sharedMaterial = rock;
            foreach (var s in slabs) s.AddComponent<LavaPlatform>();
        });
        Run(0.5f);
        var glow = new MaterialPropertyBlock();
        foreach (var s in slabs)
        {
            s.GetComponent<Renderer>().GetPropertyBlock(glow);
            // Both slabs share one material, so each heat has to ride on the renderer's own
            // property block.
            Assert.Equal(s.GetComponent<LavaPlatform>().Heat, glow.GetFloat("_Heat"));   // each glows with its own heat
        }

        Tide tide = null;
        Load("Tide", () =>
        {
            // The third argument sets the floor down at y -3, where the knight is placed.
            Scenes.Floor(-10, 10, -3f);
            Scenes.Knight(new Vector3(-5, -3, 0));
            tide = new GameObject("Tide").AddComponent<Tide>();
            // The tide spans x 0 to 10 and starts at phase 6.8.
            tide.left = 0f; tide.right = 10f; tide.phase = 6.8f;
        });
        Walk(1f, 1f);
        Assert.True(Knight.transform.position.x > 1f);
        // A 1 s walk takes him into the tide's span before it drowns him; 0.8 s later it does.
        Assert.False(Knight.IsDrowning);
        Run(0.8f);
        Assert.True(Knight.IsDrowning);
        Run(1.2f);
        // Drowning ends in a respawn at his start, x -5.
        Assert.InRange(Knight.transform.position.x, -5.1f, -4.9f);

        tide = KrakenShore();
        Run(0.1f);
        Assert.True(tide.ForcedHigh);
        Assert.Equal(7.5f, tide.ForcedLevel);   // the Kraken wakes with a volley: a surge
        // 1.4 s in, the forced level has eased from 7.5 to 6.8; by 1.9 s the tide itself stands
        // between 6.5 and 7.
        Run(1.3f);
        Assert.Equal(6.8f, tide.ForcedLevel);
        Run(0.5f);
        Assert.InRange(tide.Level, 6.5f, 7.0f);
    }

    [Fact]
    public void SecretDoorStruckOpenLeadsToSideRoom()
    {
        SecretDoor door = null;
        LevelPortal way = null;
        GameObject hoard = null;
        // Vault is registered before the arena so the portal's target exists when it is used.
        Engine.RegisterScene("Vault", () =>
        {
            Scenes.Floor(-10, 10);
            Scenes.Knight(Vector3.zero);
        });
        Arena(() =>
        {
            var go = new GameObject("SecretDoor");
            go.transform.position = new Vector3(1.3f, 0, 0);
            var shell = go.AddComponent<BoxCollider>();
            shell.isTrigger = true;
            shell.center = new Vector3(0, 1.5f, 0);
            shell.size = new Vector3(0.6f, 3, 2);
            // The Leaf block matches the trigger shell, 0.6 wide and 3 tall at x 1.3, and keeps
            // that world place when parented.
            Scenes.Block("Leaf", new Vector3(1.3f, 1.5f, 0), new Vector3(0.6f, 3, 2)).transform.SetParent(go.transform, true);
            hoard = new GameObject("Hoard");
            way = Scenes.LevelPortal(new Vector3(3, 0, 0), "Vault").GetComponent<LevelPortal>();
            way.opensASideRoom = true;
            door = go.AddComponent<SecretDoor>();
            door.hoard = hoard;
            door.way = way;
        }, -10, 20);
        // The portal starts disarmed and the hoard hidden; opening the door arms one and shows the
        // other.
        Assert.False(way.armed);
        Assert.False(hoard.activeSelf);
        // Up to three swings, each followed by 0.6 s, past a target's half second of immunity.
        for (int i = 0; i < 3 && !door.IsOpen; i++) PressJ(0.6f);
        Assert.True(door.IsOpen);
        Assert.True(way.armed);
        Assert.True(hoard.activeSelf);

        Run(1.2f);
        // A 0.5 s walk reaches the portal at x 3, then 2 s lets the fade and the load finish.
        Walk(1f, 0.5f);
        Run(2f);
        Assert.True(SideRoom.Inside);
        Assert.Equal("Vault", SceneManager.GetActiveScene().name);
        Assert.False(hoard.activeInHierarchy);
    }

    [Fact]
    public void BreakableWallShattersIntoRubble()
    {
        Health wall = null;
        Arena(() =>
        {
            var go = Scenes.Block("Wall", new Vector3(1.3f, 1.5f, 0), new Vector3(0.6f, 3, 2));
            go.AddComponent<BreakableWall>();
            wall = go.GetComponent<Health>();
        }, -10, 20);
        // One swing takes one point, leaving 2.
        PressJ(0.6f);
        Assert.Equal(2f, wall.Current);
        // Unity's == reports a destroyed object as null, so the loop stops as soon as the wall
        // breaks.
        for (int i = 0; i < 3 && wall != null; i++) PressJ(0.6f);
        Assert.True(wall == null);
        Assert.NotEmpty(All<BreakableWall.Rubble>());
    }

    [Fact]
    public void LevelPortalFadesIntoNextLevel()
    {
        Engine.RegisterScene("Level2", () => Scenes.Floor(-10, 10));
        // The portal at x 4 is reached in the 0.6 s walk; the fade's CanvasGroup appears at once
        // while the scene is still T.
        Arena(() => Scenes.LevelPortal(new Vector3(4, 0, 0), "Level2"), -10, 20);
        Walk(1f, 0.6f);
        var fade = Object.FindAnyObjectByType<CanvasGroup>();
        Assert.NotNull(fade);
        Assert.Equal("T", SceneManager.GetActiveScene().name);
        Run(1f);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ArenaTrap_KnightDeathRearmsRoomAndKeepsTheKilledDown()
    {
        var arena = Ambush();
        GameObject a = arena.enemies[0], b = arena.enemies[1];
        Walk(1f, 0.8f);
        Run(0.5f);
        a.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        // His death, with one foe still alive, sets the room opening and puts the living foe away
        // at once.
        KnightHealth.TakeDamage(3f, Knight.transform.position + Vector3.right);
        Assert.Equal(ArenaTrap.State.Opening, arena.Current);
        Assert.False(b.activeSelf);
        Run(1.3f);
        Assert.Equal(ArenaTrap.State.Waiting, arena.Current);
        Assert.Equal(7f, arena.gate.position.y, 2);

        // 1.9 s after the death he stands at the origin again, outside the room.
        Run(0.6f);   // he is back at the start
        Walk(1f, 0.8f);
        Assert.Equal(ArenaTrap.State.Closing, arena.Current);
        // Only the foe still alive comes back; the one killed before stays down.
        Assert.True(b.activeSelf);
        Run(0.5f);
        b.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(1.4f);
        Assert.Equal(ArenaTrap.State.Done, arena.Current);
    }

    [Fact]
    public void KrakenTide_KnightDeathDrainsBossDeathReleasesForGood()
    {
        var tide = KrakenShore();
        var boss = Object.FindAnyObjectByType<Boss>();
        Run(0.1f);
        KnightHealth.TakeDamage(3f, Knight.transform.position + Vector3.right);
        Assert.False(tide.ForcedHigh);
        // NaN marks no forced level once his death releases the tide.
        Assert.True(float.IsNaN(tide.ForcedLevel));
        Run(2.5f);
        Assert.False(Knight.IsDead);
        Assert.True(tide.ForcedHigh);   // back, and the sea with him

        // The guardian's death releases the tide at once, and 1.5 s later it stays released.
        boss.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Assert.False(tide.ForcedHigh);
        Run(1.5f);
        Assert.False(tide.ForcedHigh);
        Assert.True(float.IsNaN(tide.ForcedLevel));
    }

    [Fact]
    public void LevelPortal_DisarmedEmptyOrDeadGoesNowhereStayCatchesArming()
    {
        Engine.RegisterScene("Level2", () => Scenes.Floor(-10, 10));
        LevelPortal shut = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 20);
            Scenes.Knight(new Vector3(3, 0, 0));
            var go = Scenes.LevelPortal(new Vector3(3, 0, 0), "Level2");
            // The disarmed portal's box, widened to 4, covers x 1 to 5 and so starts with the
            // knight inside it.
            go.GetComponent<BoxCollider>().size = new Vector3(4, 3, 4);
            shut = go.GetComponent<LevelPortal>();
            shut.armed = false;
            // A second portal at x 8 names no scene.
            Scenes.LevelPortal(new Vector3(8, 0, 0), "");
        });
        Walk(1f, 0.8f);
        Walk(-1f, 0.8f);
        // Walking through both and back brings up no fade: neither portal sends him anywhere.
        Assert.Null(Object.FindAnyObjectByType<CanvasGroup>());

        KnightHealth.TakeDamage(3f, Knight.transform.position);
        shut.armed = true;
        // Armed while he is dead, the portal still leaves him in T a second later.
        Run(1f);
        Assert.Equal("T", SceneManager.GetActiveScene().name);
        Run(2f);   // respawned inside the portal: Stay takes him
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SecretDoor_TakesBlowsOnlyFromCloseAndWhileShut()
    {
        SecretDoor door = null;
        // No Health is added here, yet the test reads one from the door.
        Load("T", () => door = new GameObject("SecretDoor").AddComponent<SecretDoor>());
        // With the door at the origin, a blow from x 4 is accepted and one from x 4.2 refused.
        Assert.True(door.AllowDamage(new Vector3(4f, 0, 0), false));
        Assert.False(door.AllowDamage(new Vector3(4.2f, 0, 0), true));
        door.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Assert.True(door.IsOpen);
        // Once open, it refuses every blow, even from where it stands.
        Assert.False(door.AllowDamage(Vector3.zero, true));
    }

    [Fact]
    public void BreakableWall_SealedUntilItsBossDies()
    {
        Health wall = null;
        Boss boss = null;
        Arena(() =>
        {
            // The guardian stands at x 50, far from the wall, so only its death matters here.
            boss = Body<Boss>(new Vector3(50, 0, 0));
            var go = Scenes.Block("Wall", new Vector3(1.3f, 1.5f, 0), new Vector3(0.6f, 3, 2));
            go.AddComponent<BreakableWall>().sealedUntilDead = boss;
            wall = go.GetComponent<Health>();
        }, -10, 60);
        PressJ(0.6f);
        // While the guardian lives, the swing leaves the wall's 3 points untouched.
        Assert.Equal(3f, wall.Current);
        boss.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(0.5f);
        PressJ(0.6f);
        Assert.Equal(2f, wall.Current);
    }

    [Fact]
    public void TrapDamage_SparesOthersAndAnImmuneKnight()
    {
        Health dummy = null;
        Arena(() =>
        {
            var go = new GameObject("Dummy");
            // The dummy is on the Player layer, has a Health and stands beside the knight over the
            // trap at the origin.
            go.layer = LayerMask.NameToLayer("Player");
            go.transform.position = new Vector3(0.5f, 0.5f, 0);
            go.AddComponent<BoxCollider>();
            dummy = go.AddComponent<Health>();
            new GameObject("SpikeTrap").AddComponent<SpikeTrap>();
        }, -10, 10);
        // Immunity lasting 3.2 s covers the rise near 2.2 s, so at 3.1 s neither is hurt.
        KnightHealth.SetInvulnerable(3.2f);
        Run(3.1f);
        Assert.Equal(3f, KnightHealth.Current);
        Assert.Equal(3f, dummy.Current);
        Run(2.2f);   // the next rise, immunity over
        Assert.Equal(2f, KnightHealth.Current);
        // The knight loses a point but the dummy, though on his layer, is spared.
        Assert.Equal(3f, dummy.Current);
    }

    [Fact]
    public void ArrowTrap_IdleOutOfRangeAndStoppedByWalls()
    {
        Arena(() =>
        {
            // The wall at x 12, one wide, has faces at 11.5 and 12.5.
            Scenes.Block("Wall", new Vector3(12, 1.5f, 0), new Vector3(1, 3, 2));
            var trap = new GameObject("ArrowTrap");
            trap.transform.position = new Vector3(20, 1, 0);
            trap.AddComponent<ArrowTrap>();
        }, -10, 30);
        // With the trap at x 20 the knight is 20 units off, out of its range for 2.5 s.
        Run(2.5f);
        Assert.Null(Object.FindAnyObjectByType<ArrowTrap.Arrow>());

        Walk(1f, 0.9f);
        float lowest = float.MaxValue;
        bool fired = false;
        // 240 frames at the 60 a second the movement tests time by is 4 s, watching each arrow's
        // leftmost x.
        for (int i = 0; i < 240; i++)
        {
            Engine.Step();
            var arrow = Object.FindAnyObjectByType<ArrowTrap.Arrow>();
            if (arrow != null) { fired = true; lowest = Mathf.Min(lowest, arrow.transform.position.x); }
        }
        Assert.True(fired);
        Assert.InRange(lowest, 12.5f, 13.5f);   // stopped at the wall's face
        Assert.Equal(3f, KnightHealth.Current);
    }
}
