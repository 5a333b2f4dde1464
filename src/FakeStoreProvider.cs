using System.Collections;
using UnityEngine;

/// <summary>
/// The stand-in used until a build carries a real store provider.
///
/// This is a SANDBOX SUCCESS, not a picture of one. It buys without asking a store
/// anything, so a build that still has it reachable is a game someone can unlock
/// without paying. Restore only reports what this device already holds.
/// </summary>
public class FakeStoreProvider : IPurchaseProvider
{
    public string PriceText => "₺49,99";

    public void Buy(System.Action<bool> done)
    {
        PurchaseRunner.After(0.8f, () => done?.Invoke(true));
    }

    public void Restore(System.Action<bool> done)
    {
        // Restore answers with what PlayerPrefs already holds, so on a device without the key it
        // reports false and Purchases.Restore grants nothing.
        PurchaseRunner.After(0.6f, () => done?.Invoke(Purchases.HasFullVersion));
    }
}

/// <summary>A single, lazily-made object that lets the fake store wait before answering.</summary>
public class PurchaseRunner : MonoBehaviour
{
    static PurchaseRunner instance;

    public static void After(float seconds, System.Action action)
    {
        if (instance == null)
        {
            var go = new GameObject("PurchaseRunner");
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<PurchaseRunner>();
        }
        // Every call starts its own coroutine on the one shared object, so overlapping calls each
        // wait and answer on their own.
        instance.StartCoroutine(instance.Wait(seconds, action));
    }

    IEnumerator Wait(float seconds, System.Action action)
    {
        // A realtime wait, so the answer still comes while timeScale is zero.
        yield return new WaitForSecondsRealtime(seconds);
        action?.Invoke();
    }
}
