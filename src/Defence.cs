using UnityEngine;

/// <summary>
/// What the body is wearing, as two numbers against the two kinds of hurt there can be.
///
/// Which kind of damage a strike is stays with the striker, since a sword is swung and a
/// spell is cast.
/// </summary>
public class Defence : MonoBehaviour
{
    [Tooltip("The guard that halves a blow. Bigger means armour counts for less.")]
    public float softness = 10f;   // a 20 blow against 10 armour becomes a 10 blow

    [Tooltip("What he stands with before he buys anything.")]
    public float basePhysical;
    public float baseMagic;

    public float Physical { get { return basePhysical + Goods.PhysicalDefence; } }
    public float Magic { get { return baseMagic + Goods.MagicDefence; } }

    public float Of(DamageKind kind) { return kind == DamageKind.Magic ? Magic : Physical; }

    /// <summary>
    /// A blow as it lands once his armour has had its way with it.
    /// </summary>
    public float Soften(float damage, DamageKind kind)
    {
        float def = Of(kind);
        // Zero or negative armour passes the blow through whole rather than amplifying it.
        if (def <= 0f || damage <= 0f) return damage;
        // With softness 10, armour 10 halves a blow and armour 30 quarters it; damage never
        // reaches zero however high the armour.
        return damage * softness / (softness + def);
    }

    /// <summary>
    /// The share of a blow that his armour takes away.
    /// </summary>
    public float Share(DamageKind kind)
    {
        float def = Of(kind);
        // The same fraction Soften removes, so damage times (1 - Share) equals Soften's result.
        return def <= 0f ? 0f : def / (softness + def);
    }
}
