// Stand-in for the app store's billing (the platform's in-app purchase service), which can't be
// had here: no store, no account, no payment. It answers unpaid, always: Buy and Restore report
// false, so the full version stays locked. There is no way to make it answer paid; only a test's
// own provider, handed to Purchases.Use, can.
using System;

/// <summary>The store that can't be had here: every purchase and restore comes back unpaid.</summary>
public sealed class StoreStandIn : IPurchaseProvider
{
    /// <summary>The price the game's fake store shows, so the paywall reads the same.</summary>
    public string PriceText => "₺49,99";

    /// <summary>Reports at once that nothing was bought.</summary>
    public void Buy(Action<bool> done) => done?.Invoke(false);

    /// <summary>Reports at once that nothing was found to restore.</summary>
    public void Restore(Action<bool> done) => done?.Invoke(false);
}
