/*
 * Checks how crystals, health pickups, coins, keys, barrels and kill rewards feed the game's
 * shared counters: CrystalCounter, Wallet, Experience, KillRewards, PlayerInventory and the
 * knight's health. Most cases build a small arena with Arena or Load, drive the knight with Walk,
 * PressJ or direct TakeDamage calls, and advance time with Run or Engine.Step before asserting.
 * Several cases subscribe to the static Changed or LevelledUp events and count calls, so the
 * expected counts depend on each event firing once per real change. Gold and experience totals are
 * also read back from PlayerPrefs under "gold" and "xp_total".
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Pickups, loot and what they pay into.</summary>
public class PickupTests : GameTest
{
    [Fact]
    public void CrystalCollectedAndCounted()
    {
        // Three crystals are placed, and only the one at x 3 is within reach of the short walk
        // below.
        Arena(() =>
        {
            Scenes.Hud();
            Scenes.Crystal(new Vector3(3, 1, 0));
            Scenes.Crystal(new Vector3(12, 1, 0));
            Scenes.Crystal(new Vector3(15, 1, 0));
        }, -10, 20);
        int changes = 0;
        CrystalCounter.Changed += () => changes++;
        // Total counts every registered crystal from the start, while Count is only the ones
        // taken.
        Assert.Equal(0, CrystalCounter.Count);
        Assert.Equal(3, CrystalCounter.Total);

        Walk(1f, 0.6f);
        Assert.Equal(1, CrystalCounter.Count);
        // Total stays at 3 after a pickup, so a taken crystal is not removed from the total.
        Assert.Equal(3, CrystalCounter.Total);
        Assert.Equal(1, changes);
        Run(0.3f);
        // The taken crystal lingers briefly and is gone 0.3 s later, leaving the two untouched
        // ones.
        Assert.Equal(2, All<Crystal>().Length);
    }

    [Fact]
    public void HealthPickupHealsHurtKnightOnly()
    {
        HealthPickup first = null, second = null;
        Arena(() =>
        {
            first = Scenes.HealthPickup(new Vector3(4, 1, 0)).GetComponent<HealthPickup>();
            second = Scenes.HealthPickup(new Vector3(8, 1, 0)).GetComponent<HealthPickup>();
        }, -10, 20);
        // Knocking the knight from 3 to 2 health gives the first pickup something to heal.
        KnightHealth.TakeDamage(1f, new Vector3(-1, 0, 0));
        Run(0.6f);
        Assert.Equal(2f, KnightHealth.Current);

        // The walk carries him past both pickups: the first heals him back to 3 and is destroyed,
        // and the second is passed at full health and must stay collectable.
        Walk(1f, 1.4f);
        Assert.True(Knight.transform.position.x > 9f);
        Assert.Equal(3f, KnightHealth.Current);
        Assert.True(first == null);
        Assert.False(second == null);
        Assert.True(second.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void KillDropsCoinsThatReachWallet()
    {
        Arena(() => Scenes.Enemy(new Vector3(8, 0, 0)), -10, 30);
        int changes = 0;
        Wallet.Changed += (d, t) => changes++;
        // Ten damage kills the enemy outright, and a single Engine.Step is enough for the coins to
        // spawn.
        Object.FindAnyObjectByType<Enemy>().GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Engine.Step();
        int coins = All<CoinPickup>().Length;
        Assert.InRange(coins, 3, 5);

        // Waiting 1.5 s without moving leaves the gold at 0, so coins are never paid in just by
        // landing.
        Run(1.5f);
        Assert.Equal(0, Wallet.Gold);
        Walk(1f, 2.5f);
        Run(0.5f);
        Assert.Empty(All<CoinPickup>());
        Assert.Equal(coins, Wallet.Gold);
        // Changed fires once per coin, so the change count equals the coin count and not one per
        // batch.
        Assert.Equal(coins, changes);
        Assert.Equal(coins, PlayerPrefs.GetInt("gold", 0));
    }

    [Fact]
    public void KillStreakRewards()
    {
        Arena(() =>
        {
            Scenes.Hud();
            // Nine enemies are spaced 2 apart from x 30 to x 46, far enough off that the knight is
            // not touched while they are killed by direct damage.
            for (int i = 0; i < 9; i++) Scenes.Enemy(new Vector3(30 + 2 * i, 0, 0));
        }, -10, 60);
        var foes = All<Enemy>();
        // The knight is hurt first, so the heal reward on the fifth kill can be seen as 2 going
        // back to 3.
        KnightHealth.TakeDamage(1f, new Vector3(-1, 0, 0));
        Run(0.6f);
        for (int i = 0; i < 8; i++)
        {
            foes[i].GetComponent<Health>().TakeDamage(10f, Vector3.zero);
            Run(0.3f);
            // The third kill (i 2) is the first streak reward; with the spell locked it is paid as
            // one bonus crystal.
            if (i == 2) Assert.Equal(1, CrystalCounter.Bonus);   // spell still locked: a crystal instead
            // Health is still 2 after the fourth kill and reaches 3 after the fifth, so the heal
            // reward lands exactly on kill five.
            if (i == 3) Assert.Equal(2f, KnightHealth.Current);
            if (i == 4) Assert.Equal(3f, KnightHealth.Current);
            // Rage has not begun after the seventh kill but is active after the eighth, so it
            // starts on kill eight.
            if (i == 6) Assert.False(KillRewards.Raging);
        }
        Assert.Equal(8, KillRewards.Streak);
        Assert.True(KillRewards.Raging);
        Assert.Equal(1f, KillRewards.DamageBonus);
        Assert.Equal(1.3f, KillRewards.SpeedMultiplier);

        // One hit on the knight clears the streak at once, yet rage outlives the reset and only
        // ends within the following 6 s.
        KnightHealth.TakeDamage(1f, new Vector3(-1, 0, 0));
        Assert.Equal(0, KillRewards.Streak);
        Run(6f);
        Assert.False(KillRewards.Raging);
        Assert.Equal(0f, KillRewards.DamageBonus);

        var knight = Knight.gameObject;
        // The ninth foe's death slows time to 0.05 straight away, with no step between the kill
        // and the check.
        foes[8].GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Assert.Equal(0.05f, Time.timeScale, 3);                // the hit-stop
        // Deactivating the knight during the hit-stop must not leave the game frozen: the 1.0 time
        // scale after 0.2 s shows the stop ends without him.
        knight.SetActive(false);                               // taken off in the middle of it
        Run(0.2f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ExperienceFromHitsAndKillLevelsUp()
    {
        // The enemy at x 1.3 is within sword reach of the knight, so PressJ attacks land without
        // walking.
        Arena(() => Scenes.Enemy(new Vector3(1.3f, 0, 0)), -10, 20);
        var foe = Object.FindAnyObjectByType<Enemy>().GetComponent<Health>();
        int levelled = 0;
        Experience.LevelledUp += l => levelled = l;
        PressJ(0.6f);
        Assert.Equal(2, Experience.Total);
        // The loop stops as soon as the foe dies, so at most five blows are thrown and none lands
        // on a corpse.
        for (int i = 0; i < 4 && !foe.IsDead; i++) PressJ(0.6f);
        Assert.True(foe.IsDead);
        Assert.Equal(16, Experience.Total);   // 2 a blow for three blows, 10 for the kill
        Assert.Equal(16, PlayerPrefs.GetInt("xp_total", 0));
        Assert.Equal(1, Experience.Level);

        // Starting from 16, an award of 24 makes 40 and lifts the level to 2, so the level-2
        // threshold lies above 16 and at or below 40.
        Experience.Award(24, Experience.Reason.Bonus, Vector3.zero);
        Assert.Equal(2, Experience.Level);
        Assert.Equal(2, levelled);
    }

    [Fact]
    public void KeyFromCarrierOpensLockedDoor()
    {
        GameObject door = null;
        Arena(() =>
        {
            Scenes.Hud();
            // The key cube is placed at x 100, out of reach, and used only as the carrier's
            // template.
            var key = GameObject.CreatePrimitive(PrimitiveType.Cube);
            key.transform.position = new Vector3(100, 1, 0);
            key.transform.localScale = Vector3.one * 0.4f;
            key.AddComponent<KeyItem>();
            Scenes.Enemy(new Vector3(4, 0, 0)).AddComponent<KeyCarrier>().keyPrefab = key;
            door = Scenes.Block("Door", new Vector3(9, 1.5f, 0), new Vector3(1, 3, 2));
            door.AddComponent<LockedDoor>();
        }, -10, 30);
        Assert.False(PlayerInventory.HasKey);
        Object.FindAnyObjectByType<KeyCarrier>().GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(0.2f);
        // Two KeyItems after the kill are the template and the dropped copy.
        Assert.Equal(2, All<KeyItem>().Length);

        Walk(1f, 1.6f);
        // Taking the key destroys only the dropped copy; the far template is left.
        Assert.True(PlayerInventory.HasKey);
        Assert.Single(All<KeyItem>());
        Run(1.3f);
        // Holding the key opens the door by lowering it from 1.5 to -1.7, a drop of 3.2 within 1.3
        // s.
        Assert.Equal(-1.7f, door.transform.position.y, 2);

        Walk(-1f, 1f);
        Run(1f);
        // Walking back away from the door lets it rise again to its closed height of 1.5.
        Assert.Equal(1.5f, door.transform.position.y, 2);
    }

    [Fact]
    public void BarrelBreaksAndDropsLoot()
    {
        GameObject barrel = null;
        Arena(() =>
        {
            // This heart, 100 units off, serves only as the barrel's drop template, so it is not
            // taken by the knight.
            var heart = Scenes.HealthPickup(new Vector3(100, 1, 0));
            barrel = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            barrel.transform.position = new Vector3(1.3f, 0.6f, 0);
            barrel.transform.localScale = new Vector3(0.8f, 0.6f, 0.8f);
            barrel.AddComponent<BreakableBarrel>().drops = new[] { heart };
            // The three empty Hoop children let the check below confirm that every child is flung
            // off as rubble.
            for (int i = 0; i < 3; i++) new GameObject("Hoop" + i).transform.SetParent(barrel.transform, false);
        }, -10, 20);
        // Up to four swings are thrown, stopping once the barrel is destroyed.
        for (int i = 0; i < 4 && barrel != null; i++) PressJ(0.6f);
        Assert.True(barrel == null);
        Assert.NotEmpty(All<BreakableWall.Rubble>());
        Assert.Equal(3, All<BreakableWall.Rubble>().Count(r => r.name.StartsWith("Hoop")));   // every hoop thrown clear
        // The x < 50 filter skips the far template and finds only the dropped heart.
        var loot = System.Array.Find(All<HealthPickup>(), h => h.transform.position.x < 50);
        Assert.NotNull(loot);
        Assert.Equal(1.3f, loot.transform.position.x, 2);
        // The loot appears at the barrel's x of 1.3 and above its centre of 0.6.
        Assert.InRange(loot.transform.position.y, 1.6f, 2.2f);
    }

    [Fact]
    public void Wallet_RefusesBadAmountsAndOverspendKeepsTotalInPrefs()
    {
        // Each Changed call is recorded as a (delta, total) pair so the exact order of events can
        // be checked.
        var seen = new System.Collections.Generic.List<(int, int)>();
        System.Action<int, int> log = (d, t) => seen.Add((d, t));
        Wallet.Changed += log;
        Wallet.Add(5);
        // Adding -3 is refused without an event, and the gold stays at 5.
        Wallet.Add(-3);
        // Spending 8 out of 5 fails, and spending 0 succeeds without an event, so the gold is
        // still 5.
        Assert.False(Wallet.Spend(8));
        Assert.True(Wallet.Spend(0));
        Assert.Equal(5, Wallet.Gold);
        Assert.True(Wallet.Spend(3));
        Wallet.Changed -= log;
        // The second entry, (-3, 2), comes from Spend(3), not from Add(-3): spending reports a
        // negative delta and the new total.
        Assert.Equal(new[] { (5, 5), (-3, 2) }, seen);
        Assert.Equal(2, PlayerPrefs.GetInt("gold", 0));
    }

    [Fact]
    public void Experience_LevelThresholdsAndPayingEachKillOnce()
    {
        Assert.Equal(2, Experience.LevelFor(171));   // one short of level 3

        var levels = new System.Collections.Generic.List<int>();
        System.Action<int> log = levels.Add;
        Experience.LevelledUp += log;
        // An award of 0 changes nothing and raises no event.
        Experience.Award(0, Experience.Reason.Bonus, Vector3.zero);
        Assert.Equal(0, Experience.Total);
        // A single award of 172 crosses two thresholds and raises LevelledUp once for each level,
        // 2 then 3, in order.
        Experience.Award(172, Experience.Reason.Bonus, Vector3.zero);
        Experience.LevelledUp -= log;
        Assert.Equal(new[] { 2, 3 }, levels);
        Assert.Equal(3, Experience.Level);

        Health victim = null;
        // A bare Health on a new object is enough for Credit, with no enemy or knight needed.
        Load("T", () => victim = new GameObject("Foe").AddComponent<Health>());
        Experience.Credit(victim, 0.2f, Vector3.zero);   // a chip still pays the base
        // The 0.2 chip still adds 2, taking 172 to 174.
        Assert.Equal(174, Experience.Total);
        victim.TakeDamage(5f, Vector3.zero);
        Experience.Credit(victim, 5f, Vector3.zero);
        Experience.Credit(victim, 5f, Vector3.zero);
        // The two credits on the already damaged victim add 20 together, and the same total is
        // saved under "xp_total".
        Assert.Equal(174 + 10 + 10, Experience.Total);
        Assert.Equal(194, PlayerPrefs.GetInt("xp_total", 0));
    }

    [Fact]
    public void CrystalCounter_DisabledCrystalsLeaveTotalAndSoulsMakeCrystals()
    {
        GameObject a = null;
        Arena(() =>
        {
            Scenes.Hud();
            a = Scenes.Crystal(new Vector3(10, 1, 0));
            Scenes.Crystal(new Vector3(3, 1, 0));
        }, -10, 20);
        int total = CrystalCounter.Total, changes = 0;
        CrystalCounter.Changed += () => changes++;
        // Deactivating a crystal unregisters it at once, lowering Total by one and raising
        // Changed.
        a.SetActive(false);
        Assert.Equal(total - 1, CrystalCounter.Total);
        a.SetActive(true);
        // Reactivating alone is not relied on here; an explicit Register brings the total back,
        // making two Changed calls in all.
        CrystalCounter.Register(a.GetComponent<Crystal>());
        Assert.Equal(total, CrystalCounter.Total);
        Assert.Equal(2, changes);

        // Three souls turn into one crystal, counted both in Count and in Bonus, and Souls drops
        // back to 0.
        for (int i = 0; i < 3; i++) CrystalCounter.AddSoul();
        Assert.Equal((1, 1, 0), (CrystalCounter.Count, CrystalCounter.Bonus, CrystalCounter.Souls));
        // A crystal made from souls is not added to Total.
        Assert.Equal(total, CrystalCounter.Total);

        // The walk takes the crystal at x 3, raising Count from 1 to 2.
        Walk(1f, 0.6f);
        Run(0.5f);   // taken, popped and gone: counted once, not lost from the total
        Assert.Equal(2, CrystalCounter.Count);
        Assert.Equal(total, CrystalCounter.Total);
    }

    [Fact]
    public void HealthPickup_WithRespawnDelayComesBack()
    {
        HealthPickup pickup = null;
        Arena(() =>
        {
            pickup = Scenes.HealthPickup(new Vector3(3, 1, 0)).GetComponent<HealthPickup>();
            // With a respawn delay set, the pickup hides itself instead of being destroyed.
            pickup.respawnDelay = 2f;
        }, -10, 20);
        KnightHealth.TakeDamage(1f, new Vector3(-1, 0, 0));
        Run(0.6f);
        Walk(1f, 1f);
        Assert.Equal(3f, KnightHealth.Current);
        // 0.3 s after the heal the object still exists, with its renderer and collider both off.
        Run(0.3f);
        Assert.False(pickup == null);
        Assert.False(pickup.GetComponent<Renderer>().enabled);
        Assert.False(pickup.GetComponent<Collider>().enabled);
        // One more second brings it back, inside the 2 s delay counted from the pickup during the
        // walk.
        Run(1f);
        Assert.True(pickup.GetComponent<Renderer>().enabled);
        Assert.True(pickup.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void CoinPickup_WaitsForAKnightAndIsLostDownAPit()
    {
        CoinPickup resting = null, falling = null;
        // The floor runs from x -10 to 10, with a 2-high ledge at x -8, and no knight is present
        // at first.
        Load("T", () => { Scenes.Floor(-10, 10); Scenes.Block("Ledge", new Vector3(-8, 1, 0), new Vector3(2, 2, 4)); });
        resting = CoinPickup.Spawn(new Vector3(0, 2, 0), 3, Vector3.zero);
        // This coin is spawned at x 20, beyond the floor, so it falls away and is destroyed.
        falling = CoinPickup.Spawn(new Vector3(20, 2, 0), 1, Vector3.zero);
        var kicked = CoinPickup.Spawn(new Vector3(-8, 2.6f, 0), 1, new Vector3(5, 0, 0));   // bounces once on the ledge, then off it
        Run(2f);
        // The 0.23 to 0.31 band allows for the coin bobbing on the floor while it waits.
        Assert.InRange(resting.transform.position.y, 0.23f, 0.31f);   // resting on the floor, bobbing
        Assert.True(falling == null);
        Assert.True(kicked.transform.position.x > -7f);
        Assert.InRange(kicked.transform.position.y, 0.23f, 0.31f);    // down on the floor beside the ledge

        // The knight stands 3 units from the resting coin, too far for it to be drawn in.
        Scenes.Knight(new Vector3(3, 0, 0));
        Run(1f);
        Assert.False(resting == null);   // out of his reach
        Walk(-1f, 0.5f);
        Run(0.3f);
        Assert.True(resting == null);
        // The resting coin was spawned with value 3, and that whole value is paid in when it is
        // taken.
        Assert.Equal(3, Wallet.Gold);
    }

    [Fact]
    public void KillRewards_NoRewarderPaysNothingEliteDropsMore()
    {
        Load("T", () =>
        {
            Scenes.Floor(-10, 30);
            Scenes.Enemy(new Vector3(20, 0, 0));
            Scenes.Enemy(new Vector3(25, 0, 0)).GetComponent<Enemy>().hasShield = true;
        });
        var foes = All<Enemy>();
        // No knight exists yet, so this kill drops no coins.
        foes[0].GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(0.2f);
        Assert.Empty(All<CoinPickup>());

        Scenes.Knight(Vector3.zero);
        foes[1].GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Engine.Step();
        // Once a knight exists, the shielded enemy drops 6 to 9 coins, more than the 3 to 5 of a
        // plain kill, and the streak counts only this kill.
        Assert.InRange(All<CoinPickup>().Length, 6, 9);
        Assert.Equal(1, KillRewards.Streak);
    }

    [Fact]
    public void LockedDoor_StaysShutWithoutTheKey()
    {
        GameObject door = null;
        Load("T", () =>
        {
            Scenes.Floor(-10, 20);
            Scenes.Knight(new Vector3(1, 0, 0));
            Scenes.Hud();
            door = Scenes.Block("Door", new Vector3(2, 1.5f, 0), new Vector3(1, 3, 2));
            door.AddComponent<LockedDoor>();
        });
        // The knight walks into the locked door with no key, and it must not move from its closed
        // height of 1.5.
        Walk(1f, 1.5f);
        Assert.Equal(1.5f, door.transform.position.y, 2);
    }

    [Fact]
    public void BreakableBarrel_NoLootWhenEmptyOrUnlucky()
    {
        GameObject heart = null;
        Load("T", () =>
        {
            heart = Scenes.HealthPickup(new Vector3(100, 1, 0));
            for (int i = 0; i < 2; i++)
            {
                var barrel = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                barrel.transform.position = new Vector3(3 * i, 0.6f, 0);
                var b = barrel.AddComponent<BreakableBarrel>();
                // Barrel 0 has an empty drops array, and barrel 1 has a heart but a drop chance of
                // 0.
                if (i == 0) b.drops = new GameObject[0];   // sure to drop, with nothing to drop
                else { b.drops = new[] { heart }; b.dropChance = 0f; }
            }
        });
        foreach (var b in All<BreakableBarrel>()) b.GetComponent<Health>().TakeDamage(10f, Vector3.zero);
        Run(0.5f);
        Assert.Empty(All<BreakableBarrel>());
        // Only the template heart remains, so neither barrel dropped anything.
        Assert.Single(All<HealthPickup>());
    }
}
