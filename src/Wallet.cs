using System;
using UnityEngine;

/// <summary>
/// Gold, and where it lives.
///
/// A plain total kept between sittings. It starts at nothing and is only ever
/// added to or spent.
/// </summary>
public static class Wallet
{
    const string GoldKey = "gold";

    public static int Gold { get; private set; }

    public static event Action<int, int> Changed;   // signed delta, new total

    static Wallet()
    {
        // Clamped so a stored negative total is read as zero.
        Gold = Mathf.Max(0, PlayerPrefs.GetInt(GoldKey, 0));
    }

    public static void Add(int amount)
    {
        // Zero or negative amounts are ignored rather than spending.
        if (amount <= 0) return;
        Gold += amount;
        Save();
        Changed?.Invoke(amount, Gold);
    }

    /// <summary>False if there is not enough — and nothing is changed then.</summary>
    public static bool Spend(int amount)
    {
        // A non-positive cost is a free success and raises no event.
        if (amount <= 0) return true;
        if (Gold < amount) return false;

        Gold -= amount;
        Save();
        Changed?.Invoke(-amount, Gold);
        return true;
    }

    /// <summary>
    /// Unlike Spend, a negative amount here is always affordable.
    /// </summary>
    public static bool CanAfford(int amount) => Gold >= amount;

    /// <summary>Raised when the total is wiped.</summary>
    public static event Action Reset;

    public static void ResetAll()
    {
        // Raises Reset, not Changed; listeners of Changed alone will not see the wipe.
        Gold = 0;
        PlayerPrefs.DeleteKey(GoldKey);
        PlayerPrefs.Save();
        Reset?.Invoke();
    }

    static void Save()
    {
        PlayerPrefs.SetInt(GoldKey, Gold);
        PlayerPrefs.Save();
    }
}
