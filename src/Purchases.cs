using UnityEngine;

/// <summary>
/// The one and only thing that unlocks a full version.
///
/// ONE NON-CONSUMABLE. The PRODUCT is the same everywhere: a price that belongs to the
/// store, and - the part that has to be honoured - Restore Purchases.
///
/// This talks to no store itself. It uses the fake provider until a store build hands it
/// a real one through Use, so the rest of the game can be built and played now.
/// </summary>
public static class Purchases
{
    const string Key = "full_version";

    /// <summary>
    /// Owned only when the stored value is exactly 1. A missing key reads as 0.
    /// </summary>
    public static bool HasFullVersion => PlayerPrefs.GetInt(Key, 0) == 1;

    public static string PriceText => provider.PriceText;

    public static event System.Action Changed;

    static IPurchaseProvider provider = new FakeStoreProvider();

    /// <summary>Who a store build replaces the fake with, once it exists.</summary>
    public static void Use(IPurchaseProvider p) { if (p != null) provider = p; }

    public static void Buy(System.Action<bool> done)
    {
        // Grant runs before the caller's callback, so done already sees HasFullVersion true and
        // Changed raised.
        provider.Buy(ok => { if (ok) Grant(); done?.Invoke(ok); });
    }

    /// <summary>
    /// Asks the provider whether the full version is already owned, and grants it if so.
    /// </summary>
    public static void Restore(System.Action<bool> done)
    {
        provider.Restore(ok => { if (ok) Grant(); done?.Invoke(ok); });
    }

    public static void Grant()
    {
        PlayerPrefs.SetInt(Key, 1);
        // Saved at once, so the grant is kept even if the app is killed before a normal save.
        PlayerPrefs.Save();
        Changed?.Invoke();
    }

    /// <summary>For play mode and for testing the locked build, which want a cold start.</summary>
    public static void Revoke()
    {
        PlayerPrefs.DeleteKey(Key);
        PlayerPrefs.Save();
        Changed?.Invoke();
    }
}
