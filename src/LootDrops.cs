using UnityEngine;

/// <summary>
/// Gold for kills. This class listens for every death reported through KillRewards and throws a pile of
/// coins out of the body. Elites and bosses drop more coins, and richer ones.
/// </summary>
public static class LootDrops
{
    [System.Serializable]
    public class CoinDrop
    {
        public int minCoins;
        public int maxCoins;
        [Tooltip("What each coin is worth.")]
        public int value;
    }

    public static CoinDrop common = new CoinDrop { minCoins = 3, maxCoins = 5, value = 1 };
    public static CoinDrop elite  = new CoinDrop { minCoins = 6, maxCoins = 9, value = 1 };
    public static CoinDrop boss   = new CoinDrop { minCoins = 20, maxCoins = 26, value = 2 };

    [Tooltip("How hard the coins are thrown up, and how far they scatter sideways.")]
    public static float kickUp = 7.5f;
    public static float kickSide = 3.2f;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Listen()
    {
        // Removing before adding keeps a repeated load from subscribing the handler twice.
        KillRewards.Killed -= OnKilled;
        KillRewards.Killed += OnKilled;
    }

    static void OnKilled(GameObject victim, KillRewards.Tier tier, Vector3 at)
    {
        // Any tier other than Boss or Elite falls back to the common drop.
        var d = tier == KillRewards.Tier.Boss ? boss : tier == KillRewards.Tier.Elite ? elite : common;
        // The int overload of Random.Range excludes its maximum, so the + 1 makes maxCoins
        // reachable: 3 to 5 gives 3, 4 or 5.
        int n = Random.Range(d.minCoins, d.maxCoins + 1);
        ScatterCoins(at + Vector3.up * 0.6f, n, d.value);
    }

    /// <summary>
    /// Coins are thrown up and flung sideways out of a body. They spawn already in motion, so the pile opens
    /// out and comes down on its own instead of appearing in place.
    /// </summary>
    public static void ScatterCoins(Vector3 from, int count, int value)
    {
        for (int i = 0; i < count; i++)
        {
            // Coins spread evenly from -kickSide to +kickSide with some jitter; with 5 coins the
            // bases are -1, -0.5, 0, 0.5, 1 times kickSide. A single coin starts centred.
            float side = (count > 1 ? i / (float)(count - 1) * 2f - 1f : 0f) * kickSide + Random.Range(-0.6f, 0.6f);
            float up   = kickUp * Random.Range(0.8f, 1.2f);
            CoinPickup.Spawn(from, value, new Vector3(side, up, 0f));
        }
    }
}
