/*
 * Each Fact builds a fresh level with Arena, sometimes spawning dummies or props in its callback,
 * then advances time with Run, Engine.Step or Until and drives the knight through keyboard keys or
 * TouchInput. The assertions read health, experience, time scale, charge and positions afterwards.
 * Many numbers are derived from the knight's 3 health and a dummy's 3, which the tests assert
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The knight's side of a fight: his health, his sword, his powers and what he throws back.</summary>
public class CombatTests : GameTest
{
    [Fact]
    public void DamageImmunityArmourAndHealing()
    {
        Arena();
        // Set before the first frame runs, so the armour is already in place when the first blow
        // arrives.
        Knight.GetComponent<Defence>().basePhysical = 10f;
        Run(0.1f);

        // The blow comes from the knight's upper left and lands, taking him from 3 to 2 because
        // the armour halves 2 to 1.
        Assert.True(KnightHealth.TakeDamage(2f, new Vector3(-1f, 1f, 0f)));
        Assert.Equal(2f, KnightHealth.Current, 3);             // armour 10 at softness 10 halves it
        // A second blow straight after the first falls inside his immunity window, so it is
        // refused and his health stays at 2.
        Assert.False(KnightHealth.TakeDamage(2f, new Vector3(-1f, 1f, 0f)));
        Assert.True(Knight.IsStunned);
        Run(0.6f);
        // The source at x = -1 lies to his left, so the knockback carries him right, past 0.5.
        Assert.True(Knight.transform.position.x > 0.5f);       // thrown away from the blow
        // Healing is capped at his maximum: 2 + 5 would be 7, but Current stops at 3.
        KnightHealth.Heal(5f);
        Assert.Equal(3f, KnightHealth.Current);
    }

    [Fact]
    public void Health_RefusesEmptyBlowsAndHealsOnlyTheLiving()
    {
        Arena();
        // Counts Died events, so the final check can show that death is announced exactly once.
        int died = 0;
        KnightHealth.Died += () => died++;
        // A zero-damage blow is refused outright and uses up no immunity.
        Assert.False(KnightHealth.TakeDamage(0f, Vector3.zero));
        Assert.Equal(3f, KnightHealth.Current);

        // Nine damage against 3 health clamps at 0 rather than going negative.
        Assert.True(KnightHealth.TakeDamage(9f, Vector3.zero));
        Assert.Equal(0f, KnightHealth.Current);
        Assert.True(KnightHealth.IsDead);
        // Waits out any immunity window, so the refusal that follows comes from his death alone.
        Run(0.6f);
        Assert.False(KnightHealth.TakeDamage(1f, Vector3.zero));
        KnightHealth.Heal(2f);
        Assert.Equal(0f, KnightHealth.Current);
        Assert.Equal(1, died);
    }

    [Fact]
    public void SwordComboDamagesEnemy()
    {
        Health foe = null;
        // A dummy 1.2 to his right with 3 health, in reach of one forward swing.
        Arena(() => foe = Dummy(1.2f));
        Run(0.1f);
        float x = foe.transform.position.x;

        // A single J press and 0.15 s is one swing, which deals 1 (3 to 2).
        PressJ(0.15f);
        Assert.Equal(2f, foe.Current);
        Assert.Equal(Enemy.State.Hit, foe.GetComponent<Enemy>().CurrentState);
        Assert.Equal(2, Experience.Total);
        Assert.True(foe.transform.position.x > x + 0.1f);     // knocked away from the knight
    }

    [Fact]
    public void Combo_ThirdStepDealsTwo_ButImmunitySwallowsQuickHits()
    {
        Health open = null, guarded = null;
        var blows = new List<float>();
        // With immunity off, every swing that lands shows up in the list, which exposes the order
        // of damage within the combo.
        Arena(() => { open = Dummy(1.2f, 8f); open.invulnerabilityTime = 0f; });
        open.Damaged += (amount, from) => blows.Add(amount);
        Run(0.1f);
        for (int i = 0; i < 40; i++)
        {
            // Pressing on every one of the 40 frames keeps the chain going as fast as the combo
            // allows.
            TouchInput.PressAttack();
            Engine.Step();
        }
        Assert.Equal(new[] { 1f, 1f, 2f, 1f }, blows);         // the chain loops back after the third

        // A second dummy with its immunity left at the default, so fast hits can be absorbed.
        Arena(() => guarded = Dummy(1.2f, 8f));
        Run(0.1f);
        for (int i = 0; i < 24; i++)
        {
            TouchInput.PressAttack();
            Engine.Step();
        }
        Assert.Equal(1f, 8f - guarded.Current);                // the second swing lands inside 0.5 s
    }

    [Fact]
    public void ChargedHeavySwingBreaksShield()
    {
        Health foe = null;
        Arena(() =>
        {
            foe = Dummy(2.3f, 6f);
            foe.GetComponent<Enemy>().hasShield = true;
        }, floorTo: 2.8f);                                     // at the ledge it turns to face him
        Run(0.2f);
        var combat = Knight.GetComponent<PlayerCombat>();

        // A press followed by a hold begins a charge instead of an ordinary swing.
        TouchInput.PressAttack();
        TouchInput.AttackHeld = true;
        Run(0.8f);
        Assert.True(combat.IsCharging);
        Run(0.6f);
        // Released after 1.4 s held in total, long enough for a full charge.
        TouchInput.AttackHeld = false;
        Run(0.4f);

        Assert.Equal(2f, foe.Current, 3);                      // full charge: 4
        // The heavy swing breaks the shield on the first blow, where light swings need several.
        Assert.False(foe.GetComponent<Enemy>().hasShield);
    }

    [Fact]
    public void PogoDownStab()
    {
        Health foe = null;
        // The dummy stands right below the knight, who starts 4.5 up and falls onto it.
        Arena(() => { foe = Dummy(0f); Knight.transform.position = new Vector3(0f, 4.5f, 0f); });
        keyboard.FindKey("s").Press();
        keyboard.FindKey("j").Press();
        // Holding S with J gives a downward stab. Until steps at most 30 frames and stops on the
        // first frame the dummy's health leaves 3.
        Until(() => foe.Current != 3f, 30);

        Assert.Equal(2f, foe.Current);
        Assert.True(Knight.VerticalVelocity > 10f);            // bounced up off the stab
        float y = Knight.transform.position.y;
        Run(0.15f);
        // The bounce keeps lifting him for more than half a unit over the next 0.15 s.
        Assert.True(Knight.transform.position.y > y + 0.5f);
    }

    [Fact]
    public void AxePickupRaisesDamage()
    {
        GameObject axe = null;
        Health foe = null;
        Arena(() =>
        {
            // The pickup sits at x = 1.5, on the knight's path to the dummy at 3.5.
            axe = GameObject.CreatePrimitive(PrimitiveType.Cube);
            axe.transform.position = new Vector3(1.5f, 1f, 0f);
            axe.AddComponent<AxePickup>();
            foe = Dummy(3.5f);
        });
        // Walking right for 0.8 s carries him over the axe.
        Walk(1f, 0.8f);
        Run(0.3f);

        Assert.True(WeaponUpgrade.HasAxe);
        Assert.Equal(1.4f, Knight.GetComponent<PlayerCombat>().damageMultiplier);
        // Unity's overloaded == treats a destroyed object as null, so this shows the pickup was
        // consumed.
        Assert.True(axe == null);
        PressJ(0.2f);
        // One swing now deals 1 × 1.4, so the dummy goes from 3 to 1.6.
        Assert.Equal(1.6f, foe.Current, 3);
    }

    [Fact]
    public void CrystalSpellUnlocksAndCasts()
    {
        Health a = null, b = null;
        Arena(() =>
        {
            // Four crystals lie on his path to the right. The four at x = -15 are too far away to
            // collect, so the count stops at 4.
            for (int i = 0; i < 4; i++) Scenes.Crystal(new Vector3(0.8f + i * 0.6f, 1f, 0f));
            for (int i = 0; i < 4; i++) Scenes.Crystal(new Vector3(-15f + i, 1f, 0f));
            a = Dummy(6f, 5f);
            b = Dummy(7.5f, 5f);
        });
        Assert.False(CrystalSpell.Unlocked);
        // Walking right for 0.6 s reaches the crystals between 0.8 and 2.6.
        Walk(1f, 0.6f);
        Run(0.3f);
        Assert.Equal(4, CrystalCounter.Count);
        Assert.Equal(4, CrystalSpell.Needed);
        Assert.True(CrystalSpell.Unlocked);

        // E casts the spell. It reaches both dummies, at 6 and at 7.5.
        Tap("e");
        Assert.Equal((1f, 1f), (a.Current, b.Current));        // 4 magic each
        // The cooldown starts near 12 s, and the frames stepped inside Tap have already taken a
        // little off it.
        Assert.InRange(CrystalSpell.CooldownLeft, 11.5f, 12f);
        Assert.False(CrystalSpell.Ready);
    }

    [Fact]
    public void TimeSlowSlowsTheWorldThenEnds()
    {
        Arena();
        Run(0.1f);
        // Q starts the slow, which spends the whole charge.
        Tap("q");
        Assert.True(TimeSlow.Active);
        Assert.Equal(0.3f, Time.timeScale, 3);
        Assert.Equal(0f, TimeSlow.Charge);
        // After 2.7 s the slow has ended and the time scale is back to 1.
        Run(2.7f);
        Assert.False(TimeSlow.Active);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TimeSlow_NeedsAFullChargeThatKillsRefill()
    {
        var foes = new List<Health>();
        // Three dummies at 8, 10 and 12, each killed outright by 5 damage later in the test.
        Arena(() => { for (int i = 0; i < 3; i++) foes.Add(Dummy(8f + i * 2f)); });
        Run(0.1f);
        TouchInput.PressTime();
        // Lets the first slow run out, so the next press meets an empty charge.
        Run(2.8f);
        TouchInput.PressTime();
        Engine.Step();
        Assert.False(TimeSlow.Active);                         // charge spent

        foes[0].TakeDamage(5f, Vector3.zero);
        foes[1].TakeDamage(5f, Vector3.zero);
        // Two kills leave the charge at 0.68, still short of full.
        Assert.Equal(0.68f, TimeSlow.Charge, 3);
        TouchInput.PressTime();
        Engine.Step();
        // A partial charge is refused, so only a full one starts the slow.
        Assert.False(TimeSlow.Active);
        foes[2].TakeDamage(5f, Vector3.zero);
        // After the third kill, 0.2 s passes before the press, and then the slow starts.
        Run(0.2f);
        TouchInput.PressTime();
        Engine.Step();
        Assert.True(TimeSlow.Active);
    }

    [Fact]
    public void MagicBoltHitsOnceAndDetonates()
    {
        Health foe = null;
        Arena(() => foe = Dummy(3f));
        Run(0.1f);
        var bolt = new GameObject("Bolt").AddComponent<MagicProjectile>();
        bolt.transform.position = new Vector3(0.5f, 1f, 0f);
        // The knight's Health is passed as the caster, and the bolt deals 2, so the dummy drops
        // from 3 to 1.
        bolt.Launch(Vector3.right, KnightHealth, 2f);
        float x = foe.transform.position.x;
        Run(0.3f);

        Assert.Equal(1f, foe.Current);
        // The bolt was destroyed when it hit, so it cannot strike a second time.
        Assert.True(bolt == null);                             // stopped on the hit
        Assert.Equal(4, Experience.Total);                     // the knight cast it
        Assert.True(foe.transform.position.x > x + 0.2f);
    }

    [Fact]
    public void Bolt_FromAFoePassesTheKnightWhenNotMeantForHim_AndStopsAtWalls()
    {
        Health caster = null;
        Arena(() =>
        {
            // The caster is at -4 and the wall at 6, so a bolt flying right passes the knight at 0
            // before it reaches the wall.
            caster = Dummy(-4f);
            Scenes.Block("Wall", new Vector3(6f, 2f, 0f), new Vector3(1f, 4f, 4f));
        });
        Run(0.1f);
        var bolt = new GameObject("Bolt").AddComponent<MagicProjectile>();
        bolt.transform.position = new Vector3(-3f, 1f, 0f);
        // Off here, so the only thing that ends the flight early is the wall.
        bolt.hitsEnemies = false;
        bolt.Launch(Vector3.right, caster, 1f);
        Run(0.4f);
        Assert.Equal(3f, KnightHealth.Current);                // hitsPlayer is off
        // At 0.4 s the bolt is still flying, having gone past the knight.
        Assert.True(bolt != null);
        Run(0.3f);
        Assert.True(bolt == null);                             // met the wall before its 0.9 s were up
    }

    [Fact]
    public void BombBattedBackAtEnemy()
    {
        Health foe = null;
        GameObject bomb = null;
        // Builds a bomb with a Rigidbody and a Health, so a sword swing can strike it and knock it
        // away.
        void PutBomb()
        {
            bomb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            bomb.transform.position = new Vector3(1.1f, 0.8f, 0f);
            bomb.transform.localScale = Vector3.one * 0.5f;
            bomb.AddComponent<Rigidbody>();
            bomb.AddComponent<Health>().maxHealth = 1f;
            bomb.AddComponent<Bomb>();
        }
        // The dummy at 5 has 5 health, so the test can see the blast's 3 without the blast killing
        // it.
        Arena(() => { foe = Dummy(5f, 5f); PutBomb(); });
        Run(0.1f);
        PressJ(0.1f);
        // The swing sends the bomb right at more than 5 units a second.
        Assert.True(bomb.GetComponent<Rigidbody>().linearVelocity.x > 5f);
        Run(1.2f);
        Assert.True(bomb == null);
        Assert.Equal(2f, foe.Current);                         // the blast's 3
        // The blast goes off near the dummy, far from the knight, so he is unhurt.
        Assert.Equal(3f, KnightHealth.Current);

        Arena(PutBomb);                                        // no enemy ahead to meet
        Run(0.1f);
        PressJ(0.1f);
        // 0.95 s is just over the 0.9 s of fuse a batted bomb keeps, so it has already gone off.
        Run(0.95f);
        Assert.True(bomb == null);                             // batted early, it kept at most 0.9 s of fuse
    }

    [Fact]
    public void Bomb_LeftAloneBlowsUpOnTheKnightOnce()
    {
        GameObject bomb = null;
        Arena(() =>
        {
            bomb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // A bomb with no Rigidbody or Health sits 1 unit to the knight's left, inside blast
            // reach.
            bomb.transform.position = new Vector3(-1f, 0.3f, 0f);
            bomb.transform.localScale = Vector3.one * 0.5f;
            bomb.AddComponent<Bomb>();
        });
        // With immunity off, a second blast would register, so the later checks can show there is
        // only one.
        KnightHealth.invulnerabilityTime = 0f;
        // No blast by 1.9 s, one by 2.1 s: the fuse ends between the two.
        Run(1.9f);
        Assert.Equal(3f, KnightHealth.Current);
        Run(0.2f);
        Assert.True(bomb == null);
        Assert.Equal(2f, KnightHealth.Current);
        Run(1f);
        // One more second passes with no further damage.
        Assert.Equal(2f, KnightHealth.Current);
    }
}
