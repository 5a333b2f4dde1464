using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The knight's movement jobs and the rules they rest on, through PlayerController.</summary>
public class MovementTests : GameTest
{
    PlayerController pc;
    Vector3 Pos => pc.transform.position;

    /// <summary>A floor from -10 to <paramref name="to"/>, the knight at <paramref name="at"/>, and whatever else <paramref name="more"/> builds.</summary>
    void Scene(Vector3 at, Action more = null, float to = 40f, bool floor = true)
    {
        TouchInput.Clear();
        Load("T", () => { if (floor) Scenes.Floor(-10f, to); Scenes.Knight(at); more?.Invoke(); });
        pc = Object.FindAnyObjectByType<PlayerController>();
        Run(0.2f);
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }

    /// <summary>Steps through a rise and returns the highest y reached.</summary>
    float Peak()
    {
        float top = Pos.y;
        Engine.Step();
        for (int i = 0; i < 200 && pc.VerticalVelocity > 0f; i++) { Engine.Step(); top = Math.Max(top, Pos.y); }
        return top;
    }

    float SpeedOver(float seconds) { float x = Pos.x; Run(seconds); return (Pos.x - x) / seconds; }

    [Fact]
    public void RunAndSprint()
    {
        Scene(Vector3.zero);
        Assert.True(pc.IsGrounded);
        TouchInput.Horizontal = 1f;
        Run(0.3f);
        Assert.InRange(SpeedOver(0.5f), 6.8f, 7.2f);
        Assert.Equal(1, pc.Facing);
        TouchInput.SprintHeld = true;
        Run(0.2f);
        Assert.InRange(SpeedOver(0.5f), 10.2f, 10.8f);
        TouchInput.Horizontal = -1f;
        Frames(2);
        Assert.Equal(-1, pc.Facing);
        Assert.True(pc.IsGrounded);
        Assert.Equal(0f, Pos.z, 3);
        Assert.InRange(Pos.y, -0.05f, 0.05f);
    }

    [Fact]
    public void JumpAirJumpAndBufferedPress()
    {
        Scene(Vector3.zero);
        var space = keyboard.FindKey("space");
        space.Press();
        float first = Peak();
        Assert.InRange(first, 2.3f, 2.7f);
        space.Release(); space.Press();               // the air jump, at the top of the first
        Assert.InRange(Peak() - first, 2.3f, 2.7f);
        space.Release();
        Assert.True(Until(() => Pos.y < 1.2f));      // falling, air jump spent: the press is only kept
        space.Press();
        Assert.True(Until(() => pc.IsGrounded, 20));
        Assert.InRange(Peak(), 1.5f, 2.7f);          // ...and jumps on landing
        space.Release();
        Run(1.5f);
        Assert.True(pc.IsGrounded);
        Assert.InRange(Pos.y, -0.05f, 0.05f);
    }

    [Fact]
    public void WallClimbSlideAndLeap_JumpOnlyWallHasNoGrip()
    {
        GameObject wall = null;
        Scene(Vector3.zero, () => wall = Scenes.Block("Wall", new Vector3(2f, 5f, 0f), new Vector3(1f, 10f, 4f)));
        TouchInput.Horizontal = 1f; TouchInput.JumpHeld = true; TouchInput.PressJump();
        Assert.True(Until(() => pc.IsWallClimbing, 60));
        Assert.Equal(5.5f, pc.VerticalVelocity, 2);
        Assert.True(Until(() => pc.IsWallSliding, 120));
        Run(0.5f);
        Assert.True(pc.IsWallSliding);
        Assert.InRange(pc.VerticalVelocity, -3.01f, -2.5f);
        TouchInput.Horizontal = 0f; TouchInput.PressJump();   // jump, not holding in: leap away
        Engine.Step();
        Assert.InRange(pc.VerticalVelocity, 10f, 11f);
        Assert.InRange(SpeedOver(0.1f), -7.5f, -6f);

        Run(1.5f);
        wall.AddComponent<JumpOnlyWall>();
        TouchInput.Horizontal = 1f; TouchInput.PressJump();
        bool climbed = false;
        Assert.True(Until(() => (climbed |= pc.IsWallClimbing) || pc.IsWallSliding, 90));
        Assert.False(climbed);
        TouchInput.PressJump();                                // holding in, yet no hop: he leaps away
        Engine.Step();
        Assert.Equal(-1, pc.Facing);                           // and turns from the wall
        Assert.InRange(SpeedOver(0.1f), -7.5f, -6f);
    }

    [Fact]
    public void DashBurstsAheadUntouchable()
    {
        Scene(Vector3.zero);
        var health = pc.GetComponent<Health>();
        float x = Pos.x;
        TouchInput.PressDash();
        Engine.Step();
        Assert.True(pc.IsDashing);
        Assert.True(health.IsInvulnerable);
        Assert.True(Until(() => !pc.IsDashing, 30));
        Assert.InRange(Pos.x - x, 3.7f, 4.3f);               // 24 u/s for 0.16 s, in whole frames
        Assert.True(pc.IsGrounded);
    }

    [Fact]
    public void RopeSwingOnGrapplePoint()
    {
        GameObject ring = null;
        Scene(Vector3.zero, () => { ring = new GameObject("Ring"); ring.transform.position = new Vector3(0f, 5f, 0f); ring.AddComponent<GrapplePoint>(); });
        TouchInput.JumpHeld = true; TouchInput.PressJump();
        Assert.True(Until(() => pc.IsSwinging, 60));
        TouchInput.JumpHeld = false;
        TouchInput.Horizontal = 1f;                        // pump the swing
        float far = 0f;
        for (int i = 0; i < 90; i++) { Engine.Step(); far = Math.Max(far, Math.Abs(Pos.x)); }
        Assert.True(pc.IsSwinging);
        Assert.True(far > 0.5f);
        Assert.InRange(Vector3.Distance(Pos + Vector3.up * pc.swingHandHeight, ring.transform.position), 1.19f, 3.01f);
        TouchInput.Horizontal = 0f; TouchInput.PressJump();
        Engine.Step();
        Assert.False(pc.IsSwinging);
        Assert.True(pc.VerticalVelocity >= 3.5f);
        bool regrabbed = false;
        for (int i = 0; i < 20; i++) { Engine.Step(); regrabbed |= pc.IsSwinging; }
        Assert.False(regrabbed);                           // not within 0.4 s
    }

    /// <summary>A zip line from (0, 5) down to (12, 2), the knight hanging ready under its top end.</summary>
    ZipLine ZipScene()
    {
        ZipLine zip = null;
        Scene(new Vector3(0f, 3.6f, 0f), () =>
        {
            zip = new GameObject("ZipLine").AddComponent<ZipLine>();
            zip.topEnd = new GameObject("Top").transform; zip.topEnd.position = new Vector3(0f, 5f, 0f);
            zip.bottomEnd = new GameObject("Bottom").transform; zip.bottomEnd.position = new Vector3(12f, 2f, 0f);
        });
        return zip;
    }

    [Fact]
    public void ZipLineCarriesHimDownAndLetsGoWithAPush()
    {
        var zip = ZipScene();
        Assert.True(zip.Occupied);
        var other = new GameObject("Other").AddComponent<ZipLine>();   // its top end on his way down
        other.topEnd = new GameObject("Top2").transform; other.topEnd.position = new Vector3(6f, 3.5f, 0f);
        other.bottomEnd = new GameObject("Bottom2").transform; other.bottomEnd.position = new Vector3(9f, 1f, 0f);
        float early = SpeedOver(0.25f);
        float late = SpeedOver(0.25f);
        Assert.True(early > 2f && late > early);               // slides down, faster and faster
        var handle = zip.transform.Find("Handle");
        Assert.Equal(handle.position.y - 1.5f, Pos.y, 2);
        Assert.True(Until(() => !zip.Occupied || other.Occupied, 180));
        Assert.False(other.Occupied);                          // a knight on one rope is not caught by another
        float endX = Pos.x;
        Assert.InRange(endX, 11.5f, 12.01f);
        Run(0.2f);
        Assert.True(Pos.x > endX + 0.1f);                      // let go with a push along the rope
    }

    [Fact]
    public void ZipRules_JumpLetsGoEarlyWithBiggerKick()
    {
        var zip = ZipScene();
        Run(0.3f);
        TouchInput.PressJump();                                // the Jump pad
        Engine.Step();
        Assert.False(zip.Occupied);
        Assert.Equal(5f, pc.VerticalVelocity, 2);
        float x = Pos.x;
        Engine.Step();
        Assert.Equal(5f / 60f, Pos.x - x, 2);                  // 3 + 2 along the rope
    }

    [Fact]
    public void MovingPlatformCarriesHim()
    {
        MovingPlatform platform = null;
        Scene(Vector3.zero, () =>
        {
            platform = Scenes.Block("Platform", new Vector3(0f, -0.5f, 0f), new Vector3(3f, 1f, 4f)).AddComponent<MovingPlatform>();
        }, floor: false);
        Run(2f);
        Assert.InRange(platform.transform.position.x, 1f, 3f);
        Assert.Equal(platform.transform.position.x, Pos.x, 1);
        Run(4f);                                               // out to the end and part way back
        Assert.Equal(platform.transform.position.x, Pos.x, 1);
        Assert.True(pc.IsGrounded);

        // A lift over a floor: his feet ride its top up and back down.
        Scene(new Vector3(0f, 1f, 0f), () =>
        {
            platform = Scenes.Block("Lift", new Vector3(0f, 0.5f, 0f), new Vector3(3f, 1f, 4f)).AddComponent<MovingPlatform>();
            platform.travel = new Vector3(0f, 3f, 0f);
        });
        foreach (float wait in new[] { 2f, 2.5f, 3f })         // rising, at the top, coming down
        {
            Run(wait);
            Assert.Equal(platform.transform.position.y + 0.5f, Pos.y, 1);
            Assert.True(pc.IsGrounded);
        }
    }

    [Fact]
    public void CrumblingLedgeFallsAndComesBack()
    {
        GameObject ledge = null;
        Scene(Vector3.zero, () =>
        {
            Scenes.Floor(-10f, 10f, -8f);
            ledge = Scenes.Block("Ledge", new Vector3(0f, -0.5f, 0f), new Vector3(3f, 1f, 4f));
            ledge.AddComponent<CrumblingPlatform>();
        }, floor: false);
        var col = ledge.GetComponent<Collider>();
        var look = ledge.GetComponent<Renderer>();
        Assert.True(col.enabled);                              // shaking, still holding him
        Assert.InRange(Pos.y, -0.05f, 0.05f);
        Run(0.5f);
        Assert.False(col.enabled);
        Run(0.6f);
        Assert.False(look.enabled);
        Assert.Equal(-6.5f, ledge.transform.position.y, 1);
        Assert.True(pc.IsGrounded);
        Assert.Equal(-8f, Pos.y, 1);                           // he went down with it
        Run(3f);
        Assert.True(col.enabled && look.enabled);
        Assert.Equal(-0.5f, ledge.transform.position.y, 3);
    }

    [Fact]
    public void DeathRespawnAndFallingOut()
    {
        Scene(Vector3.zero, to: 3f);
        var health = pc.GetComponent<Health>();
        Assert.True(health.TakeDamage(3f, Pos + Vector3.left));
        Assert.True(pc.IsDead);
        Assert.Equal(0.15f, Time.timeScale, 3);               // hit stop
        Run(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Pos.x > 0.3f);                            // thrown away from the blow
        Run(1.4f);
        Assert.True(pc.IsDead);
        Run(0.4f);
        Assert.False(pc.IsDead);
        Assert.Equal(3f, health.Current);
        Assert.InRange(Vector3.Distance(Pos, Vector3.zero), 0f, 0.06f);

        TouchInput.Horizontal = 1f;                           // off the end of the floor at x 3
        Assert.True(Until(() => Pos.x > 3.5f, 120));
        TouchInput.Horizontal = 0f;
        float low = 0f;
        Assert.True(Until(() => { low = Math.Min(low, Pos.y); return Pos.x < 0.01f; }, 180));
        Assert.InRange(low, -12.6f, -10f);                   // back the frame he passed -12
        Assert.InRange(Pos.y, -0.06f, 0.01f);
    }

    [Fact]
    public void KnightLandingOnEnemyIsShovedOff()
    {
        GameObject enemy = null;
        Scene(new Vector3(-0.2f, 3f, 0f), () => enemy = Scenes.Enemy(Vector3.zero));
        bool onTop = false;
        for (int i = 0; i < 30; i++) { Engine.Step(); onTop |= Pos.y > 1.9f && pc.IsGrounded; }
        Run(0.7f);
        Assert.True(Math.Abs(Pos.x - enemy.transform.position.x) > 0.79f);
        Assert.InRange(Pos.y, -0.05f, 0.3f);                 // down on the floor beside it
        Assert.True(Pos.x < enemy.transform.position.x);     // off the side he was nearer
        Assert.False(onTop);
    }

    [Fact]
    public void JumpRules_CoyoteKeepsAirJump_ThirdPressRefused_TapIsLower()
    {
        Scene(new Vector3(1f, 0f, 0f), to: 2f);
        TouchInput.Horizontal = 1f; TouchInput.JumpHeld = true;
        Assert.True(Until(() => !pc.IsGrounded, 60));
        Frames(3);                                             // 0.05 s past the edge: still a ground jump
        TouchInput.PressJump();
        Engine.Step();
        Assert.True(pc.VerticalVelocity > 11f);
        Run(0.5f);
        TouchInput.PressJump();                                // the air jump is still there
        Engine.Step();
        Assert.True(pc.VerticalVelocity > 11f);
        Run(0.3f);
        float vy = pc.VerticalVelocity;
        TouchInput.PressJump();                                // a third is refused
        Engine.Step();
        Assert.True(pc.VerticalVelocity < vy);

        Scene(Vector3.zero);
        TouchInput.PressJump();                                // a tap: no hold, a lower hop
        Assert.InRange(Peak(), 0.5f, 1.6f);
    }

    [Fact]
    public void WallRules_HopsRunOut_UnclimbableIsNoWall()
    {
        Scene(Vector3.zero, () => Scenes.Block("Wall", new Vector3(2f, 10f, 0f), new Vector3(1f, 20f, 4f)));
        TouchInput.Horizontal = 1f; TouchInput.JumpHeld = true; TouchInput.PressJump();
        Assert.True(Until(() => pc.IsWallClimbing, 60));
        for (int hop = 0; hop < 3; hop++)                      // holding in: hops up the wall
        {
            Assert.True(Until(() => pc.IsWallClimbing || pc.IsWallSliding, 60));
            TouchInput.PressJump(); Engine.Step();
            Assert.InRange(pc.VerticalVelocity, 10f, 11f);
            Assert.InRange(Pos.x, 0.9f, 1.15f);
        }
        Assert.True(Until(() => pc.IsWallClimbing || pc.IsWallSliding, 60));
        TouchInput.PressJump(); Engine.Step();                 // the fourth: a leap away instead
        Assert.InRange(SpeedOver(0.1f), -7.5f, -6f);

        Scene(Vector3.zero, () => Scenes.Block("Wall", new Vector3(2f, 5f, 0f), new Vector3(1f, 10f, 4f)).AddComponent<Unclimbable>());
        TouchInput.Horizontal = 1f; TouchInput.PressJump();
        bool gripped = false;
        for (int i = 0; i < 40; i++) { Engine.Step(); gripped |= pc.IsWallClimbing || pc.IsWallSliding; }
        Assert.False(gripped);
        TouchInput.PressJump(); Engine.Step();                 // no wall jump: the air jump goes straight up
        Assert.True(pc.VerticalVelocity > 11f);
        Assert.InRange(Pos.x, 0.9f, 1.15f);
    }

    [Fact]
    public void DashRules_CooldownAndOneAirDash()
    {
        Scene(Vector3.zero);
        TouchInput.PressDash(); Engine.Step();
        Assert.True(Until(() => !pc.IsDashing, 30));
        Frames(6);                                             // 0.3 s after the first: still cooling
        TouchInput.PressDash(); Engine.Step();
        Assert.False(pc.IsDashing);
        Run(0.3f);
        TouchInput.JumpHeld = true; TouchInput.PressJump(); Frames(25);
        TouchInput.PressDash(); Engine.Step();
        Assert.True(pc.IsDashing);                             // one in the air, at the top
        Assert.True(Until(() => !pc.IsDashing, 30));
        Run(0.3f);                                             // cooled down, still airborne
        TouchInput.PressDash(); Engine.Step();
        Assert.False(pc.IsDashing);                            // not two
        Assert.True(Until(() => pc.IsGrounded, 120));
        Engine.Step();
        TouchInput.PressDash(); Engine.Step();
        Assert.True(pc.IsDashing);                             // landing gives it back
    }

    [Fact]
    public void MoveRules_NewestKeyWins_DeadZoneIgnored()
    {
        Scene(Vector3.zero);
        keyboard.FindKey("d").Press(); Frames(3);
        keyboard.FindKey("a").Press(); Run(0.3f);
        Assert.Equal(-1, pc.Facing);                           // both held: the newer (A) wins
        Assert.True(SpeedOver(0.2f) < -6.5f);
        keyboard.FindKey("a").Release(); keyboard.FindKey("d").Release();
        Run(0.3f);
        TouchInput.Horizontal = 0.1f;                          // inside the 0.15 dead zone
        Assert.Equal(0f, SpeedOver(0.3f), 3);
        Assert.Equal(-1, pc.Facing);
    }
}
