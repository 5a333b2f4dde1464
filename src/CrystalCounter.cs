using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of every Crystal in the level as it is enabled, and of how many
/// have been collected.
///
/// Logic only: the on-screen readout listens to Changed. Keeping the two apart
/// means the crystal count still works with no readout in the scene at all.
/// </summary>
public static class CrystalCounter
{
    // The live crystals, gathered as they enable rather than found by scanning
    // the scene on every pickup.
    static readonly HashSet<Crystal> live = new HashSet<Crystal>();

    public static event Action Changed;

    public static void Register(Crystal c)
    {
        // A repeat Add returns false, so a crystal registered twice raises no event.
        if (live.Add(c)) Changed?.Invoke();
    }

    public static void Unregister(Crystal c)
    {
        if (live.Remove(c)) Changed?.Invoke();
    }

    public static void ResetCollected()
    {
        Count = 0;
        Bonus = 0;
        // The live set is not cleared here; only the collected tallies are reset.
        Souls = 0;
        Changed?.Invoke();
    }

    /// <summary>One soul per kill; enough souls make a crystal.</summary>
    public static void AddSoul()
    {
        Souls++;
        // On the third kill Souls goes from 3 to 0, and Count and Bonus each go up by 1.
        if (Souls >= SoulsPerCrystal)
        {
            Souls -= SoulsPerCrystal;
            Count++;
            Bonus++;          // the level does not have it, and must not wait for it
        }
        Changed?.Invoke();
    }

    /// <summary>Souls still short of a crystal, 0-2, for the dot readout.</summary>
    public static int Souls { get; private set; }

    /// <summary>How many souls make one crystal.</summary>
    public const int SoulsPerCrystal = 3;

    public static int Count { get; private set; }

    /// <summary>Crystals earned from the dead rather than picked up. They count
    /// towards the collected total, but are not ones the level is waiting on.</summary>
    public static int Bonus { get; private set; }

    /// <summary>What collecting everything means: the free crystals on the level
    /// plus the ones the dead bought. Zero while nothing has been counted yet.</summary>
    public static int Total => live.Count + Count - Bonus;

    /// <summary>
    /// A pickup moves one crystal from live to Count, so Total does not change. With 5 live, 3
    /// counted and 1 bonus, Total is 5 + 3 - 1 = 7.
    /// </summary>
    public static void Collect(Crystal c)
    {
        live.Remove(c);
        Count++;
        Changed?.Invoke();
    }
}
