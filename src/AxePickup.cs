using UnityEngine;

/// <summary>
/// The weapon you find. It sits on its own and turns until the knight walks through it, at which point
/// every blow from then on is heavier.
///
/// Not a story weapon and not a locked ability: nothing is taken away if you never find it, and nothing
/// behind an exit needs it. The reward is being strong at something.
/// </summary>
[RequireComponent(typeof(Collider))]
public class AxePickup : MonoBehaviour
{
    public float spinSpeed = 110f;
    public float bobHeight = 0.2f;
    public float bobSpeed = 1.8f;

    [Tooltip("What the knight's blows are multiplied by once he carries it.")]
    public float damageMultiplier = 1.4f;
    public Color glowColor = new Color(1f, 0.75f, 0.35f, 1f);

    private Vector3 basePos;
    private float spin, phase;
    private bool taken;
    private Light lamp;

    private void Awake()
    {
        GetComponent<Collider>().isTrigger = true;
        basePos = transform.position;
        // Random phase keeps several pickups from bobbing in step.
        phase = Random.value * Mathf.PI * 2f;

        GameObject glow = new GameObject("AxeGlow");
        glow.transform.SetParent(transform, false);
        lamp = glow.AddComponent<Light>();
        lamp.type = LightType.Point;
        lamp.color = glowColor;
        lamp.range = 7f;
        lamp.intensity = 2.2f;
        lamp.shadows = LightShadows.None;
    }

    private void Start()
    {
        // Already carrying it (a checkpoint setback), so there is nothing left to pick up.
        if (WeaponUpgrade.HasAxe) Destroy(gameObject);
    }

    private void Update()
    {
        // The flag stops a second trigger in the same frame from granting it twice before Destroy
        // takes effect.
        if (taken) return;

        spin += spinSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(0f, spin, 18f);
        transform.position = basePos + Vector3.up * Mathf.Sin(Time.time * bobSpeed + phase) * bobHeight;
        if (lamp != null) lamp.intensity = 1.8f + 0.6f * Mathf.Sin(Time.time * 3f + phase);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (taken) return;
        PlayerCombat player = other.GetComponentInParent<PlayerCombat>();
        if (player == null) return;

        taken = true;
        player.EquipAxe(damageMultiplier);
        GameAudio.Checkpoint();
        PlayerController pc = player.GetComponent<PlayerController>();
        if (pc != null) pc.PlayPickUp();
        SoulShard.Spawn(transform.position, 8, glowColor, 0.22f);
        Destroy(gameObject);
    }
}

/// <summary>
/// Remembered across checkpoint reloads the same way ability pickups are: once taken, the axe stays
/// rather than being undone by a setback.
/// </summary>
public static class WeaponUpgrade
{
    public static bool HasAxe { get; private set; }
    /// <summary>
    /// Read by the combat code as the damage factor; 1 means unchanged blows.
    /// </summary>
    public static float Multiplier { get; private set; } = 1f;

    public static void TakeAxe(float multiplier)
    {
        HasAxe = true;
        Multiplier = multiplier;
    }

    /// <summary>
    /// Runs when the game starts, even with domain reload off in the editor, so play sessions never
    /// inherit the axe.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Forget()
    {
        HasAxe = false;
        Multiplier = 1f;
    }
}
