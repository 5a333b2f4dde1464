using UnityEngine;

// The one place trap and hazard damage is delivered, so the Health / Death contract lives
// in a single file rather than being restated under every trap script.
public static class TrapDamage
{
    // Finds the player behind whatever the trigger handed over (a child hit-volume or the
    // player itself) and applies the hit. Returns whether the player was hit.
    public static bool Hit(Collider other, float damage, Vector3 source)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player == null) return false;

        Health health = player.GetComponent<Health>();
        if (health == null || health.IsDead) return false;

        // A refused hit reports false and plays no trap sound.
        if (!health.TakeDamage(damage, source, DamageKind.Physical)) return false;

        GameAudio.TrapHit();
        return true;
    }

    // One-shot overlap for traps that strike their whole zone at once (the ceiling slam).
    public static bool HitBox(Vector3 centre, Vector3 halfExtents, float damage, Vector3 source)
    {
        int playerLayer = LayerMask.NameToLayer("Player");

        // Triggers are included so a trigger-only hit-volume on the player is still found.
        Collider[] hits = Physics.OverlapBox(centre, halfExtents, Quaternion.identity, 1 << playerLayer,
            QueryTriggerInteraction.Collide);

        foreach (Collider c in hits)
        {
            // The first hit that lands ends the strike, so a player with several colliders in the
            // box takes the damage once.
            if (Hit(c, damage, source)) return true;
        }
        return false;
    }
}
