/*
 * Each Fact builds an arena with enemies from Dummy, Scenes.Enemy or Body<T>, tunes their fields
 * before or just after the first frame, and steps time until a state or hit shows. Assertions read
 * the enemy state machines, health, positions and the KillRewards events. BoltPrefab supplies a
 * template bolt for casters to clone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The other side of a fight: the shield bearer, the grunt, the caster, the bats, the goblin and the boss.</summary>
public class EnemyTests : GameTest
{
    /// <summary>A bolt to clone, kept out of play the way a prefab asset is: its holder is inactive.</summary>
    static MagicProjectile BoltPrefab()
    {
        var holder = new GameObject("Prefabs");
        // The holder is inactive, so the bolt under it is inactive in the hierarchy and never
        // flies on its own.
        holder.SetActive(false);
        var bolt = new GameObject("Bolt").AddComponent<MagicProjectile>();
        // Passing false keeps the bolt's local transform as it is, instead of preserving its world
        // position.
        bolt.transform.SetParent(holder.transform, false);
        return bolt;
    }

    [Fact]
    public void ShieldBlocksFrontBlowsUntilItBreaks()
    {
        Enemy foe = null;
        // The floor ends at 1.7, just past the dummy at 1.2.
        Arena(() => foe = Dummy(1.2f).GetComponent<Enemy>(), floorTo: 1.7f);
        foe.hasShield = true;
        var fh = foe.GetComponent<Health>();
        Run(0.2f);

        // Each PressJ of 0.6 s is one swing plus enough time for immunity and recoil to clear
        // before the next.
        PressJ(0.6f);
        Assert.Equal(3f, fh.Current);
        Assert.True(Knight.transform.position.x < -0.05f);     // pushed back off the shield
        PressJ(0.6f);
        Assert.Equal(3f, fh.Current);
        Assert.True(foe.hasShield);
        PressJ(0.6f);
        // Three front blows break the shield, matching the three shieldHits seen unused in the
        // next test, and the third blow also deals 1.
        Assert.Equal(2f, fh.Current);                          // the third splits it and lands
        Assert.False(foe.hasShield);
    }

    [Fact]
    public void Shield_LetsRearBlowsAndBlowsDuringItsSwingThrough()
    {
        Enemy foe = null;
        Arena(() => foe = Dummy(1.2f).GetComponent<Enemy>());
        foe.hasShield = true;
        var fh = foe.GetComponent<Health>();
        Run(0.2f);
        // A blow from straight above at the origin counts as coming from behind, so it is allowed
        // and costs no shield hit.
        Assert.True(foe.AllowDamage(new Vector3(0f, 1f, 0f), false));   // it faces away: rear
        Assert.True(foe.hasShield);

        Arena(() => foe = Scenes.Enemy(new Vector3(3f, 0f, 0f)).GetComponent<Enemy>());
        foe.hasShield = true;
        // Keeps the knight alive while the enemy closes in and swings.
        KnightHealth.invulnerabilityTime = 10f;
        Assert.True(Until(() => foe.CurrentState == Enemy.State.Attack, 200));
        // In the middle of its own attack, the enemy lets a blow from the knight's front through.
        Assert.True(foe.AllowDamage(Knight.transform.position, false));
        Assert.Equal(3, foe.shieldHits);                      // no shield hit used up
    }

    [Fact]
    public void MeleeEnemyChasesAndStrikes()
    {
        Enemy foe = null;
        Arena(() => foe = Scenes.Enemy(new Vector3(5f, 0f, 0f)).GetComponent<Enemy>());
        // After 0.3 s the enemy at x = 5 has seen him and is chasing.
        Run(0.3f);
        Assert.Equal(Enemy.State.Chase, foe.CurrentState);
        Assert.True(Until(() => foe.CurrentState == Enemy.State.Attack, 200));
        // It stops to attack between 1.2 and 1.5 units in front of him.
        Assert.InRange(foe.transform.position.x - Knight.transform.position.x, 1.2f, 1.5f);
        Run(0.3f);
        // The swing has not landed 0.3 s in, and 0.1 s later it has.
        Assert.Equal(3f, KnightHealth.Current);
        Run(0.1f);
        Assert.Equal(2f, KnightHealth.Current);                // 0.36 s into the swing

        // Five damage kills it outright, and the kill adds to the streak.
        foe.GetComponent<Health>().TakeDamage(5f, Knight.transform.position);
        Assert.Equal(1, KillRewards.Streak);
        // The corpse is removed within 2.6 s.
        Run(2.6f);
        Assert.True(foe == null);
    }

    [Fact]
    public void Enemy_DoesNotSeeThroughWalls()
    {
        Enemy foe = null;
        GameObject wall = null;
        Arena(() =>
        {
            foe = Scenes.Enemy(new Vector3(6f, 0f, 0f)).GetComponent<Enemy>();
            // With no patrol movement, only sight can move it out of Patrol.
            foe.patrolSpeed = 0f;
            // A 1.5-high wall at x = 3 stands between the enemy at 6 and the knight at 0.
            wall = Scenes.Block("Wall", new Vector3(3f, 0.75f, 0f), new Vector3(0.5f, 1.5f, 4f));
        });
        Run(1f);
        Assert.Equal(Enemy.State.Patrol, foe.CurrentState);
        // Destroy takes effect at the end of the frame. The 0.2 s run lets the enemy look again
        // with a clear view.
        Object.Destroy(wall);
        Run(0.2f);
        Assert.Equal(Enemy.State.Chase, foe.CurrentState);
    }

    [Fact]
    public void RangedCasterShootsAtTheKnight()
    {
        RangedEnemy caster = null;
        // The caster at x = 10 gets the template bolt to clone.
        Arena(() => { caster = Body<RangedEnemy>(new Vector3(10f, 0f, 0f)); caster.boltPrefab = BoltPrefab(); });
        Run(0.1f);
        // By 0.1 s it has already begun casting.
        Assert.Equal(RangedEnemy.State.Cast, caster.CurrentState);
        // The first bolt hits by 1.5 s, taking him from 3 to 2.
        Run(1.4f);
        Assert.Equal(2f, KnightHealth.Current);
        Run(3.1f);
        Assert.Equal(1f, KnightHealth.Current);                // one cast every 3.1 s
    }

    [Fact]
    public void RangedEnemy_BacksOffOnlyWithinItsRoom_AndNeedsABolt()
    {
        RangedEnemy caster = null;
        // No boltPrefab is set, so this caster moves but never fires.
        Arena(() => caster = Body<RangedEnemy>(new Vector3(3f, 0f, 0f)));
        Run(4f);
        Assert.InRange(caster.transform.position.x, 4.5f, 5.2f);   // 3 units of room, stops wanting a unit short
        Assert.Equal(3f, KnightHealth.Current);                // no boltPrefab, no shot
    }

    [Fact]
    public void SwordHitPushesRangedEnemy_AndItsDeathIsReported()
    {
        RangedEnemy caster = null;
        // With roamDistance 0 the caster stays put, so any change in x comes from the knockback.
        Arena(() => { caster = Body<RangedEnemy>(new Vector3(1.2f, 0f, 0f)); caster.roamDistance = 0f; });
        Run(0.2f);
        float x = caster.transform.position.x;
        PressJ(0.3f);
        Assert.Equal(2f, caster.GetComponent<Health>().Current);
        Assert.True(caster.transform.position.x > x + 0.2f);

        int reported = 0;
        // Counts only reports about this caster, since other kills may raise the same event.
        System.Action<GameObject, KillRewards.Tier, Vector3> count = (victim, tier, at) => { if (victim == caster.gameObject) reported++; };
        KillRewards.Killed += count;
        // Two more swings, each after a 0.6 s pause so immunity has cleared, take it from 2 to 0.
        Run(0.6f);
        PressJ(0.3f);
        Run(0.6f);
        PressJ(0.3f);
        // Unsubscribed before the checks, so later events cannot change the count.
        KillRewards.Killed -= count;
        Assert.True(caster.GetComponent<Health>().IsDead);
        Assert.Equal(1, reported);                             // its kill pays like any other
    }

    [Fact]
    public void BatSwarmBitesOncePerGapAndPromotesAFollower()
    {
        FlyingEnemy lead = null, f1 = null, f2 = null;
        BatSwarm swarm = null;
        Arena(() =>
        {
            lead = Body<FlyingEnemy>(new Vector3(3f, 4f, 0f));
            lead.damage = 0f;                                  // only the flock's bites count here
            lead.stallTime = 2f;                               // and it hangs there, striking
            Scenes.Block("Wall", new Vector3(-0.9f, 2f, 0f), new Vector3(1f, 4f, 4f));  // he is cornered
            // Both followers start at the leader's position and are placed by the offsets listed
            // below.
            f1 = Body<FlyingEnemy>(new Vector3(3f, 4f, 0f));
            f2 = Body<FlyingEnemy>(new Vector3(3f, 4f, 0f));
            swarm = new GameObject("Swarm").AddComponent<BatSwarm>();
            swarm.leader = lead;
            swarm.followers = new[] { f1, f2 };
            swarm.offsets = new[] { Vector3.zero, new Vector3(0.2f, 0f, 0f) };
        });
        // Twenty health with no immunity lets every bite land without killing him.
        KnightHealth.maxHealth = 20f;
        KnightHealth.ResetHealth();
        KnightHealth.invulnerabilityTime = 0f;
        var bites = new List<float>();
        // Records the time of each bite, so the gap between bites can be measured.
        KnightHealth.Damaged += (a, from) => bites.Add(Time.time);
        // A follower is disabled while it is led by the swarm.
        Assert.False(f1.enabled);

        // Steps until the first bite lands.
        Assert.True(Until(() => bites.Count > 0));
        Assert.True(lead.CurrentState == FlyingEnemy.State.Dive || lead.CurrentState == FlyingEnemy.State.Stall);
        Run(1.5f);
        Assert.Equal(2, bites.Count);                          // two bats in reach, one bite each
        Assert.InRange(bites[1] - bites[0], 0.79f, 0.85f);     // held apart by the flock's bite gap

        lead.GetComponent<Health>().TakeDamage(5f, Knight.transform.position);
        // One frame is enough for the swarm to see the leader's death.
        Engine.Step();
        // The first follower in the array becomes the new leader and is switched on.
        Assert.Same(f1, swarm.leader);
        Assert.True(f1.enabled);
    }

    [Fact]
    public void GoblinBombBattedBackHurtsTheGoblin()
    {
        GoblinBomber goblin = null;
        // The goblin at x = 6 throws bombs toward the knight.
        Arena(() => goblin = Body<GoblinBomber>(new Vector3(6f, 0f, 0f)));
        var gh = goblin.GetComponent<Health>();
        Bomb bomb = null;
        // Up to 200 frames, stopping once a bomb has come within 1.9 of the knight, which is in
        // sword reach.
        for (int i = 0; i < 200; i++)
        {
            Engine.Step();
            bomb = Object.FindAnyObjectByType<Bomb>();
            if (bomb != null && bomb.transform.position.x < 1.9f) break;
        }
        Assert.NotNull(bomb);
        // One swing bats the bomb back, and 1.5 s gives it time to fly to the goblin and blow up.
        PressJ(1.5f);
        Assert.True(gh.IsDead);                                // 3 from its own bomb
        Assert.Equal(3f, KnightHealth.Current);
    }

    [Fact]
    public void BossFightWithHealthBar()
    {
        Boss boss = null;
        CanvasGroup group = null;
        Text label = null;
        Arena(() =>
        {
            // A boss with 20 health at x = 10.
            boss = Body<Boss>(new Vector3(10f, 0f, 0f), 20f);
            // The bar's canvas carries a CanvasGroup whose alpha shows or hides the whole bar.
            var ui = new GameObject("BossBar", typeof(Canvas), typeof(CanvasGroup));
            var fill = new GameObject("Fill", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            fill.transform.SetParent(ui.transform, false);
            var text = new GameObject("Name", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
            text.transform.SetParent(ui.transform, false);
            var bar = ui.AddComponent<BossHealthBarUI>();
            bar.group = group = ui.GetComponent<CanvasGroup>();
            bar.fill = fill.GetComponent<Image>();
            bar.label = label = text.GetComponent<Text>();
            // The display name, which the bar is expected to extend when the boss enrages.
            label.text = "KALE BEKÇİSİ";
        });
        // A long immunity keeps the boss's attacks from ending the fight early.
        KnightHealth.invulnerabilityTime = 100f;
        var tiers = new List<KillRewards.Tier>();
        System.Action<GameObject, KillRewards.Tier, Vector3> heard = (v, tier, at) => tiers.Add(tier);
        KillRewards.Killed += heard;
        Run(0.5f);
        Assert.True(boss.IsAwake);
        // Once the boss is awake, the bar is fully shown.
        Assert.Equal(1f, group.alpha);

        var bh = boss.GetComponent<Health>();
        // 10 of 20 is half its health, which is enough to enrage it.
        bh.TakeDamage(10f, Knight.transform.position);
        Assert.True(boss.Enraged);
        Run(0.1f);
        Assert.Equal("KALE BEKÇİSİ  •  ENRAGED", label.text);
        Run(0.6f);
        // Waits 0.6 s first so the boss's immunity has cleared, then a second 10 takes it to 0.
        bh.TakeDamage(10f, Knight.transform.position);
        KillRewards.Killed -= heard;
        // The kill is reported once, at the Boss tier.
        Assert.Equal(new[] { KillRewards.Tier.Boss }, tiers);
        Run(1.6f);                                             // fades at 0.8/s, after the boss hit-stop
        Assert.Equal(0f, group.alpha);
        // The fill empties to 0 with the boss's health.
        Assert.Equal(0f, label.GetComponentInParent<BossHealthBarUI>().fill.fillAmount);
    }

    [Fact]
    public void Boss_ShrugsOffQuickHits_AndAnswersThreeWithASwing()
    {
        Boss boss = null;
        // The boss is at 1.3, in reach of one swing. A 100 s cooldown keeps it from attacking on
        // its own, so any swing has to be its counter.
        Arena(() => { boss = Body<Boss>(new Vector3(1.3f, 0f, 0f), 20f); boss.attackCooldown = 100f; });
        Run(0.2f);
        var seen = new List<Boss.State>();
        for (int hit = 0; hit < 3; hit++)
        {
            // J is held for one frame and then released, so each press is a single light swing.
            keyboard.FindKey("j").Press();
            Engine.Step();
            keyboard.FindKey("j").Release();
            // 36 frames after each press clear the knight's swing and the boss's immunity,
            // recording its state on every frame.
            for (int i = 0; i < 36; i++) { Engine.Step(); seen.Add(boss.CurrentState); }
        }
        // Three light hits of 1 take 20 to 17.
        Assert.Equal(17f, boss.GetComponent<Health>().Current);
        Assert.DoesNotContain(Boss.State.Hit, seen);           // the third hit queues a counter instead
        Assert.Contains(Boss.State.Swing, seen);
        // Half a second lets the counter swing land on the knight.
        Run(0.5f);
        Assert.Equal(1f, KnightHealth.Current);                // the swing deals 2
    }
}
