using UnityEngine;

/// <summary>
/// What the merchant sells, and what it does for whoever owns it.
///
/// MOCKUP, like everything the merchant stocks: one piece of steel armour, paid in gold
/// and kept between sittings. The numbers it gives are read by Defence and by the spells,
/// so an item bought here counts wherever a blow lands.
/// </summary>
public static class Goods
{
    const string SteelArmourKey = "steel_armour";
    const int SteelArmourPrice = 200;
    const float SteelArmourDefence = 5f;

    /// <summary>Read from PlayerPrefs every time, so a purchase counts the moment it is saved.</summary>
    public static bool HasSteelArmour => PlayerPrefs.GetInt(SteelArmourKey, 0) == 1;

    /// <summary>
    /// Pays 200 gold for the armour. False, with nothing changed, when it is already owned or
    /// the purse is short.
    /// </summary>
    public static bool BuySteelArmour()
    {
        if (HasSteelArmour) return false;
        // Spend changes nothing when the gold is short.
        if (!Wallet.Spend(SteelArmourPrice)) return false;

        // Saved at once, together with the gold it cost, so a death before the next
        // checkpoint cannot give the coins back and take the steel away.
        PlayerPrefs.SetInt(SteelArmourKey, 1);
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>Added to every body's own physical defence: +5 while the armour is owned.</summary>
    public static float PhysicalDefence => HasSteelArmour ? SteelArmourDefence : 0f;

    /// <summary>Nothing on the stall wards off magic yet.</summary>
    public static float MagicDefence => 0f;

    /// <summary>Scales the player's spell damage; nothing sold changes it yet, so it stays neutral.</summary>
    public static float MagicMultiplier => 1f;
}
