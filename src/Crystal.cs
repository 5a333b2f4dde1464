using UnityEngine;

/// <summary>
/// A collectible crystal that bobs and spins.
///
/// Floating is done with a sine wave on the y axis rather than Rigidbody forces:
/// the crystal is kinematic decoration and must never fight the physics solver,
/// so movement is assigned directly to the transform each frame.
///
/// Collection uses a trigger (not a physics collider the player pushes against),
/// which is why the crystal has a trigger collider rather than a solid one.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Crystal : MonoBehaviour
{
    public float spinSpeed = 90f;     // degrees per second around its own axis

    public float bobHeight = 0.18f;   // bobbing amplitude in metres
    public float bobSpeed = 2f;       // oscillation speed

    public float popTime = 0.25f;     // brief "picked up" shrink-and-vanish

    Vector3 basePos;
    Vector3 baseScale;
    float spin;
    float bobPhase;

    bool taken;
    float takenAt;

    void Awake()
    {
        // This is forced here so a solid collider set in the scene still acts as a trigger.
        GetComponent<Collider>().isTrigger = true; // collected, not collided with

        basePos = transform.position;
        baseScale = transform.localScale;
        spin = Random.Range(0f, 360f);             // stagger crystals so they don't move in unison
        bobPhase = Random.Range(0f, Mathf.PI * 2f);
    }

    /// <summary>Something else has moved the crystal and we must know where it
    /// really is: the bob is about this point, so a stale one bobs about thin air.</summary>
    public void SetBase(Vector3 position)
    {
        basePos = position;
    }

    void OnEnable()
    {
        CrystalCounter.Register(this);
    }

    void OnDisable()
    {
        // A taken crystal was already removed by Collect, so it is not removed twice.
        if (!taken) CrystalCounter.Unregister(this);
    }

    void Update()
    {
        spin += spinSpeed * Time.deltaTime;

        if (taken)
        {
            // Pop: a quick jump in size, then shrinking away before it is destroyed.
            float t = (Time.time - takenAt) / popTime;
            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // The scale runs from 1.6 times down to zero. Halfway it is 0.8 times the base.
            transform.localScale = baseScale * Mathf.Lerp(1.6f, 0f, t);
            transform.rotation = Quaternion.Euler(20f, spin * 6f, 0f);
            return;
        }

        // Also tips slightly so the flat diamond catches the light from angles.
        transform.rotation = Quaternion.Euler(20f, spin, 0f);

        // The position is set outright each frame, so any outside move is undone unless SetBase is
        // called.
        transform.position = basePos
            + Vector3.up * (Mathf.Sin(Time.time * bobSpeed + bobPhase) * bobHeight);
    }

    void OnTriggerEnter(Collider other)
    {
        if (taken) return;

        // The player's collider may live on a child transform; search upward for the
        // script rather than requiring it on the exact object the collider is on.
        if (other.GetComponentInParent<PlayerController>() == null) return;

        taken = true;
        takenAt = Time.time;
        // Turning the collider off stops repeat triggers during the pop.
        GetComponent<Collider>().enabled = false; // no further trigger events
        CrystalCounter.Collect(this);
        GameAudio.Pickup();
    }
}
