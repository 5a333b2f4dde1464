using UnityEngine;

/// <summary>
/// Drop this on an empty trigger volume placed at the boundary between the free
/// levels and the locked ones.
///
/// When the player walks through it while there is no full-version entitlement,
/// the gate shows a modal paywall; declining sends the player to
/// <see cref="backScene"/>. Once <see cref="Purchases.HasFullVersion"/> is set
/// the gate no longer stops anyone.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class PaywallGate : MonoBehaviour
{
    /// <summary>Headline on the wall.</summary>
    public string title = "DENEME BURADA BİTİYOR";

    /// <summary>Body copy under the headline.</summary>
    [TextArea]
    public string body =
        "Kalenin Altı, Liman Kenti, Çöl Piramidi ve Gökyüzü Kalesi tam sürümde.\n" +
        "Tek seferlik satın alma, dört bölüm birden.";

    /// <summary>Scene to send the player back to when they decline.</summary>
    public string backScene = "SampleScene";

    bool shown;

    void Awake()
    {
        GetComponent<BoxCollider>().isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (shown || Purchases.HasFullVersion) return;
        if (other.GetComponentInParent<PlayerController>() == null) return;

        shown = true;
        PaywallOverlay.Show(title, body,
            onUnlocked: () => { shown = false; }, // now unlocked; gate stays open
            onBack: () => { GameFlow.LoadLevel(backScene); });
    }

#if UNITY_EDITOR
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.8f, 0.3f, 0.5f);
        var c = GetComponent<BoxCollider>();
        if (c != null) Gizmos.DrawWireCube(transform.position + c.center, c.size);
    }
#endif
}
