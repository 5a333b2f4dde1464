using UnityEngine;

/// <summary>
/// The fourth guardian's floor.
///
/// Once the Kraken is awake and the knight has reached the raised middle, the sea is
/// forced up to a flood level. Each volley raises it a notch above that level for a
/// beat, and it settles again afterwards. The knight's death drains it until he is
/// back; the guardian's death releases the sea for good.
/// </summary>
public class KrakenTide : MonoBehaviour
{
    public Boss  boss;
    public Tide  tide;

    [Tooltip("Surface height while the Kraken is awake.")]
    public float floodLevel   = 6.8f;
    [Tooltip("Surface height for a beat after every volley.")]
    public float surgeLevel   = 7.5f;
    public float surgeHold    = 1.2f;
    [Tooltip("The water only climbs once the knight is past this x, on the raised "
           + "middle, so a respawn outside the arena can walk back in.")]
    public float floodTriggerX = 244.5f;

    bool  flooded, released;
    Health bossHealth, playerHealth;
    Transform playerT;

    void Start()
    {
        if (boss == null) boss = FindAnyObjectByType<Boss>();
        if (tide == null) tide = FindAnyObjectByType<Tide>();
        // Without a boss nothing is subscribed, and Update stays idle.
        if (boss == null) return;

        bossHealth = boss.GetComponent<Health>();
        if (bossHealth != null) bossHealth.Died += Release;
        boss.VolleyStarted += Surge;

        // The knight: where he stands starts the flood, and his death drains it.
        var p = FindAnyObjectByType<PlayerController>();
        if (p != null)
        {
            playerT = p.transform;
            playerHealth = p.GetComponent<Health>();
            if (playerHealth != null) playerHealth.Died += Drain;
        }
    }

    void OnDestroy()
    {
        if (bossHealth   != null) bossHealth.Died    -= Release;
        if (boss         != null) boss.VolleyStarted -= Surge;
        if (playerHealth != null) playerHealth.Died  -= Drain;
    }

    void Update()
    {
        // Floods once; only Drain clears the flag to allow another.
        if (flooded || released || boss == null || tide == null) return;
        if (!boss.IsAwake) return;
        if (playerHealth != null && playerHealth.IsDead)   return;
        // If no player was found, the flood starts as soon as the Kraken wakes.
        if (playerT != null && playerT.position.x < floodTriggerX) return;

        flooded = true;
        tide.ForcedHigh  = true;
        tide.ForcedLevel = floodLevel;
        GameAudio.Land();
    }

    // He died, so the water goes down and the fight waits for him to come back.
    void Drain()
    {
        // Only undoes a flood in progress; after the release there is nothing to drain.
        if (released || !flooded) return;

        flooded = false;
        StopAllCoroutines();            // a surge still running must not climb off the floor
        tide.ForcedHigh  = false;
        // The same cleared state that Release leaves.
        tide.ForcedLevel = float.NaN;
    }

    void Surge()
    {
        if (!flooded || released || tide == null) return;
        // A new volley restarts the hold: volleys at 0 s and 0.8 s keep the surge until 2.0 s.
        StopAllCoroutines();
        StartCoroutine(SurgeRoutine());
    }

    System.Collections.IEnumerator SurgeRoutine()
    {
        tide.ForcedLevel = surgeLevel;
        yield return new WaitForSeconds(surgeHold);
        // Left low if the guardian died during the hold.
        if (!released) tide.ForcedLevel = floodLevel;
    }

    void Release()
    {
        // Permanent: Update never floods again after this.
        released = true;
        StopAllCoroutines();
        if (tide != null) { tide.ForcedHigh = false; tide.ForcedLevel = float.NaN; }
    }
}
