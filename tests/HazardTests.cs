using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Traps, hazards and the level's ways on: J10, J25-J29, J36, J37, J39.</summary>
public class HazardTests : GameTest
{
    static PlayerController Knight => Object.FindAnyObjectByType<PlayerController>();
    static Health KnightHealth => Knight.GetComponent<Health>();

    /// <summary>Holds the touch pad at <paramref name="h"/> for that long, as the move pads set it, then lets go.</summary>
    static void Walk(float h, float seconds)
    {
        TouchInput.Horizontal = h;
        Run(seconds);
        TouchInput.Horizontal = 0f;
    }

    [Fact]
    public void J10_CheckpointMovesSpawnPoint()
    {
        Checkpoint first = null, second = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 40);
            Scenes.Knight(Vector3.zero);
            first = Scenes.Checkpoint(new Vector3(4, 0, 0)).GetComponent<Checkpoint>();
            second = Scenes.Checkpoint(new Vector3(8, 0, 0)).GetComponent<Checkpoint>();
        });
        Walk(1f, 1.5f);
        Assert.True(Knight.transform.position.x > 9f);
        Assert.False(first.Lit);
        Assert.True(second.Lit);

        Walk(1f, 0.8f);
        KnightHealth.TakeDamage(3f, Knight.transform.position + Vector3.right);
        Run(2.5f);
        Assert.False(Knight.IsDead);
        Assert.Equal(3f, KnightHealth.Current);
        Assert.InRange(Knight.transform.position.x, 7.9f, 8.1f);
        Assert.InRange(Knight.transform.position.y, -0.05f, 0.25f);
    }

    [Fact]
    public void J25_SpikeTrapHurtsOnlyWhenRaised()
    {
        Transform spikes = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 10);
            Scenes.Knight(Vector3.zero);
            var trap = new GameObject("SpikeTrap").AddComponent<SpikeTrap>();
            spikes = new GameObject("Spikes").transform;
            spikes.SetParent(trap.transform, false);
            trap.spikes = spikes;
        });
        Run(1.5f);
        Assert.Equal(-0.95f, spikes.localPosition.y, 2);
        Run(0.4f);
        Assert.Equal(3f, KnightHealth.Current);

        Run(0.3f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.Equal(0f, spikes.localPosition.y, 2);
    }

    [Fact]
    public void J26_SwingingBladeCutsWhenEdgePasses()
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
        Run(0.1f);
        Assert.Equal(3f, KnightHealth.Current);

        Run(0.5f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.InRange(arm.localEulerAngles.z, 30f, 56f);
    }

    [Fact]
    public void J27_ArrowTrapShootsKnightInRange()
    {
        Load("T", () =>
        {
            Scenes.Floor(-10, 20);
            Scenes.Knight(Vector3.zero);
            var trap = new GameObject("ArrowTrap");
            trap.transform.position = new Vector3(8, 1, 0);
            trap.AddComponent<ArrowTrap>();
        });
        Run(2.1f);
        Assert.Null(Object.FindAnyObjectByType<ArrowTrap.Arrow>());

        Run(0.3f);
        Assert.NotNull(Object.FindAnyObjectByType<ArrowTrap.Arrow>());
        Assert.Equal(3f, KnightHealth.Current);

        Run(0.6f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.Null(Object.FindAnyObjectByType<ArrowTrap.Arrow>());
    }

    [Fact]
    public void J28_ArenaAmbushSealsUntilFoesDie()
    {
        ArenaTrap arena = null;
        GameObject gate = null, a = null, b = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 30);
            Scenes.Knight(Vector3.zero);
            a = Scenes.Enemy(new Vector3(14, 0, 0));
            b = Scenes.Enemy(new Vector3(16, 0, 0));
            gate = Scenes.Block("Gate", new Vector3(10, 7, 0), new Vector3(1, 5, 4));
            var room = new GameObject("Arena");
            room.transform.position = new Vector3(6, 0, 0);
            var box = room.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.5f, 0);
            box.size = new Vector3(4, 3, 4);
            arena = room.AddComponent<ArenaTrap>();
            arena.gate = gate.transform;
            arena.enemies = new[] { a, b };
        });
        Assert.False(a.activeSelf);
        Walk(1f, 0.8f);
        Assert.NotEqual(ArenaTrap.State.Waiting, arena.Current);
        Assert.True(a.activeSelf && b.activeSelf);

        Run(0.5f);
        Assert.Equal(ArenaTrap.State.Fighting, arena.Current);
        Assert.Equal(2f, gate.transform.position.y, 2);

        a.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        b.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(1.4f);
        Assert.Equal(ArenaTrap.State.Done, arena.Current);
        Assert.Equal(7f, gate.transform.position.y, 2);
    }

    [Fact]
    public void J29_LavaBurnsTideDrownsKrakenFloods()
    {
        Load("Lava", () =>
        {
            Scenes.Block("Lava", new Vector3(0, -0.5f, 0), new Vector3(6, 1, 4)).AddComponent<LavaPlatform>();
            Scenes.Knight(Vector3.zero);
        });
        Run(1.0f);
        Assert.Equal(3f, KnightHealth.Current);
        Run(0.2f);
        Assert.Equal(2f, KnightHealth.Current);
        Assert.True(Knight.transform.position.y > 0.05f);
        Run(1.3f);
        Assert.Equal(1f, KnightHealth.Current);

        Tide tide = null;
        Load("Tide", () =>
        {
            Scenes.Floor(-10, 10, -3f);
            Scenes.Knight(new Vector3(-5, -3, 0));
            tide = new GameObject("Tide").AddComponent<Tide>();
            tide.left = 0f; tide.right = 10f; tide.phase = 6.8f;
        });
        Walk(1f, 1f);
        Assert.True(Knight.transform.position.x > 1f);
        Assert.False(Knight.IsDrowning);
        Run(0.8f);
        Assert.True(Knight.IsDrowning);
        Run(1.2f);
        Assert.InRange(Knight.transform.position.x, -5.1f, -4.9f);

        Load("Kraken", () =>
        {
            Scenes.Floor(230, 290);
            Scenes.Knight(new Vector3(250, 0, 0));
            var boss = new GameObject("Kraken");
            boss.transform.position = new Vector3(262, 0, 0);
            var cc = boss.AddComponent<CharacterController>();
            cc.center = Vector3.up;
            boss.AddComponent<Boss>();
            tide = new GameObject("Tide").AddComponent<Tide>();
            tide.left = 235f; tide.right = 285f;
            new GameObject("KrakenTide").AddComponent<KrakenTide>();
        });
        Run(0.5f);
        Assert.True(tide.ForcedHigh);
        Assert.Equal(6.8f, tide.ForcedLevel);
        Run(2f);
        Assert.InRange(tide.Level, 6.5f, 7.7f);
    }
}
