using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// How much experience the player has, and the curve it levels up on.
/// The total is kept in PlayerPrefs, so it survives between sessions.
/// </summary>
public static class Experience
{
	const string TotalKey = "xp_total";

	// One entry per victim, so a kill cannot pay twice. Cleared when a scene replaces the others, so a reloaded
	// instance pays again.
	static readonly HashSet<Health> paidKills = new HashSet<Health>();

	static Experience()
	{
		// A negative stored total is treated as zero.
		Total = Mathf.Max(0, PlayerPrefs.GetInt(TotalKey, 0));
		Level = LevelFor(Total);
		// An additive load (a side room) leaves the level's corpses in place, so their record stays too.
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (mode == LoadSceneMode.Single) paidKills.Clear();
		};
	}

	/// <summary>The shape of the curve.</summary>
	public static readonly Curve curve = new Curve();

	/// <summary>Total experience earned since the last reset.</summary>
	public static int Total { get; private set; }

	/// <summary>Which level that makes you.</summary>
	public static int Level { get; private set; } = 1;

	/// <summary>Experience into the current level, for the HUD bar.</summary>
	public static int IntoLevel => Total - TotalAtStartOf(Level);

	/// <summary>Experience the next level takes.</summary>
	public static int ForNextLevel => AtCap ? 0 : CostOf(Level);

	public static float Progress01 =>
		AtCap ? 1f : Mathf.Clamp01(IntoLevel / (float)Mathf.Max(ForNextLevel, 1));

	/// <summary>
	/// A maxLevel of zero or less means no cap.
	/// </summary>
	public static bool AtCap => curve.maxLevel > 0 && Level >= curve.maxLevel;

	/// <summary>One drop of experience, with where it came from, for whatever shows it.</summary>
	public struct Gain
	{
		public int amount;
		public Reason reason;
		public Vector3 at;
		public GameObject from;
		public int levelBefore;
		public int levelAfter;
		public bool LevelledUp => levelAfter > levelBefore;
	}

	/// <summary>Anything that draws the gain and the level-up.</summary>
	public static event Action<Gain> Gained;
	public static event Action<int> LevelledUp;

	// ---------------------------------------------------------------- the curve

	/// <summary>What a level costs on its own, before what earlier levels cost is added.</summary>
	public static int CostOf(int level)
	{
		level = Mathf.Max(1, level);
		// With the defaults: level 1 costs 40, level 2 is round(40 * 2^1.55) + 15, about 117 + 15
		// = 132.
		return Mathf.RoundToInt(curve.baseXp * Mathf.Pow(level, curve.exponent)) + curve.perLevel * (level - 1);
	}

	/// <summary>The total you hold when you reach <paramref name="level"/>.</summary>
	public static int TotalAtStartOf(int level)
	{
		int total = 0;
		// Sums every earlier level's cost, so this is linear in the level; level 3 starts at 40 +
		// 132 = 172.
		for (int l = 1; l < level; l++) total += CostOf(l);
		return total;
	}

	public static int LevelFor(int total)
	{
		int level = 1;
		int spent = 0;
		while (true)
		{
			// Stops at the cap however much experience is held, so extra is kept in Total but buys
			// nothing.
			if (curve.maxLevel > 0 && level >= curve.maxLevel) break;
			int cost = CostOf(level);
			// Reaching exactly the cost counts as levelling; one short stays at the level.
			if (spent + cost > total) break;
			spent += cost;
			level++;
		}
		return level;
	}

	// --------------------------------------------------------------- granting

	/// <summary>Give a known amount outright.</summary>
	public static void Award(int amount, Reason reason, Vector3 at, GameObject from = null)
	{
		if (amount <= 0) return;
		int before = Level;
		// Saved before the events fire, so a listener that reads the save sees the new total.
		Total += amount;
		Level = LevelFor(Total);
		Save();
		Gained?.Invoke(new Gain
		{
			amount = amount, reason = reason, at = at, from = from,
			levelBefore = before, levelAfter = Level,
		});
		// One event per level passed, so a large award that jumps several levels announces each of
		// them in order.
		for (int l = before + 1; l <= Level; l++) LevelledUp?.Invoke(l);
	}

	/// <summary>Give what a victim is worth as it is hit, scaled to the blow, and its kill payout
	/// the first time the blow leaves it dead.</summary>
	public static void Credit(Health victim, float damage, Vector3 at)
	{
		if (victim == null) return;

		// A live victim pays hit experience every time; a dead one only once, on the blow that is
		// first credited after its death.
		bool firstKill = victim.IsDead && !paidKills.Contains(victim);
		if (victim.IsDead && !firstKill) return;

		var value = ExperienceValue.Resolve(victim);
		// Damage is rounded and floored at 1, so a chip of 0.2 still pays the base; with hitXp of
		// 2 a blow of 3 pays 6.
		int hit = value.scaleHitByDamage ? value.hitXp * Mathf.Max(1, Mathf.RoundToInt(damage)) : value.hitXp;
		if (hit > 0) Award(hit, Reason.Hit, at, victim.gameObject);

		// Add also marks the victim as paid when killXp is zero, so a later call cannot pay its
		// hit value again.
		if (firstKill && paidKills.Add(victim) && value.killXp > 0)
			Award(value.killXp, Reason.Kill, at, victim.gameObject);
	}

	static void Save()
	{
		PlayerPrefs.SetInt(TotalKey, Total);
		PlayerPrefs.Save();
	}

	/// <summary>Puts the player back at level 1.</summary>
	public static void ResetAll()
	{
		Total = 0;
		Level = 1;
		paidKills.Clear();
		PlayerPrefs.DeleteKey(TotalKey);
		PlayerPrefs.Save();
		Reset?.Invoke();
	}

	/// <summary>Raised after Total and Level are wiped back to the start and the save is deleted.</summary>
	public static event Action Reset;

	/// <summary>The shape of the curve.</summary>
	[Serializable]
	public class Curve
	{
		[Tooltip("Levels stop here. Zero for no cap.")]
		public int maxLevel;
		[Tooltip("Experience the first level asks for.")]
		public int baseXp = 40;
		[Tooltip("How much steeper each level gets. 1 is flat, 2 is quadratic.")]
		public float exponent = 1.55f;
		[Tooltip("A flat amount added per level on top of the power curve.")]
		public int perLevel = 15;
	}

	public enum Reason { Hit, Kill, Bonus }
}

/// <summary>
/// What one enemy is worth. Put it on an enemy to override the defaults for its tier.
/// </summary>
public class ExperienceValue : MonoBehaviour
{
	[Tooltip("Paid for each blow that lands.")]
	public int hitXp = 2;
	[Tooltip("Paid on top when the killing blow lands.")]
	public int killXp = 10;
	[Tooltip("Multiply the hit payout by the damage dealt, so a heavy blow is worth more than a jab.")]
	public bool scaleHitByDamage = true;

	[Header("Tier defaults (used when an enemy has no ExperienceValue)")]
	public static Worth common = new Worth { hitXp = 2, killXp = 10, scaleHitByDamage = true };
	public static Worth elite = new Worth { hitXp = 3, killXp = 25, scaleHitByDamage = true };
	public static Worth boss = new Worth { hitXp = 5, killXp = 120, scaleHitByDamage = true };

	public Worth AsWorth => new Worth { hitXp = hitXp, killXp = killXp, scaleHitByDamage = scaleHitByDamage };

	/// <summary>The victim's own value if it carries one, otherwise the default for its tier.</summary>
	public static Worth Resolve(Health victim)
	{
		if (victim == null) return common;

		// Searches up the parents too, so the value can sit on the enemy's root while Health is on
		// a child.
		var own = victim.GetComponentInParent<ExperienceValue>();
		if (own != null) return own.AsWorth;

		switch (KillRewards.TierOf(victim.gameObject))
		{
			case KillRewards.Tier.Elite: return elite;
			case KillRewards.Tier.Boss: return boss;
			default: return common;
		}
	}

	public struct Worth
	{
		public int hitXp;
		public int killXp;
		public bool scaleHitByDamage;
	}
}
