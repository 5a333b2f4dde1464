using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The door key: a spinning, bobbing trigger that gives the player the key and is
/// consumed when he touches it.
/// </summary>
[RequireComponent(typeof(Collider))]
public class KeyItem : MonoBehaviour
{
    public float spinSpeed = 120f;
    public float bobHeight = 0.2f;

    Vector3 basePos;
    float   spin;

    void Awake()
    {
        GetComponent<Collider>().isTrigger = true;
        // Captured once; the bob overwrites any later move of the key.
        basePos = transform.position;
    }

    void Update()
    {
        spin += spinSpeed * Time.deltaTime;
        // The whole rotation is set each frame, so the 25 degree tilt stays fixed while it spins.
        transform.rotation = Quaternion.Euler(0f, spin, 25f);
        // Moves between plus and minus bobHeight, one cycle about every 2.6 seconds (2π / 2.4).
        transform.position = basePos + Vector3.up * (Mathf.Sin(Time.time * 2.4f) * bobHeight);
    }

    void OnTriggerEnter(Collider other)
    {
        // InParent, so a collider on any child of the player counts; other colliders are ignored.
        var player = other.GetComponentInParent<PlayerController>();
        if (player == null) return;

        player.PlayPickUp();                 // the carry pose for the moment the key changes hands
        PlayerInventory.HasKey = true;       // lands on him, and carries until the door
        GameAudio.Pickup();
        // Destroyed on pickup, so the key can be taken only once.
        Destroy(gameObject);
    }
}
