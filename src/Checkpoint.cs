using UnityEngine;

/// <summary>
/// A middle-of-the-level flag the player can light instead of being sent back to the room entrance.
/// Touching it records respawn at that point and lights it; touching another flag moves the light there.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Checkpoint : MonoBehaviour
{
    public Renderer flag;
    public MagicExplosion litEffect;   // one-shot burst played when the flag is lit

    public Color idleColor = new Color(0.55f, 0.55f, 0.6f, 1f);
    public Color litColor = new Color(0.9f, 0.15f, 0.2f, 1f);
    public Vector3 respawnOffset = new Vector3(0f, 0.2f, 0f);

    /// <summary>
    /// Only one flag is lit at a time. This static field holds it across all flags and is never
    /// cleared, so it can refer to a flag that has since been destroyed.
    /// </summary>
    static Checkpoint current;
    public bool Lit { get; private set; }

    void Awake()
    {
        GetComponent<Collider>().isTrigger = true;
        Paint(idleColor);
    }

    void OnTriggerEnter(Collider other)
    {
        PlayerController pc = other.GetComponentInParent<PlayerController>();
        // Touching a flag that is already lit does nothing, so the spawn point is not reset and
        // the effect does not replay.
        if (pc == null || Lit) return;
        if (current != null && current != this) current.Dim();
        current = this;
        Lit = true;
        Paint(litColor);
        pc.SetSpawnPoint(transform.position + respawnOffset);
        pc.PlayInteract();
        if (litEffect != null) Object.Instantiate(litEffect, transform.position + Vector3.up * 1.6f, Quaternion.identity);
        GameAudio.Checkpoint();
    }

    void Dim()
    {
        Lit = false;
        Paint(idleColor);
    }

    void Paint(Color c)
    {
        // A property block is used so that flags sharing one material can each show their own
        // colour.
        if (flag == null) return;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        flag.GetPropertyBlock(block);
        block.SetColor("_BaseColor", c);
        flag.SetPropertyBlock(block);
    }
}
