using UnityEngine;

/// <summary>
/// A room that wakes itself up. The knight walks in, the gate slams down behind him, and everything
/// that was asleep on that side of it wakes up together.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class ArenaTrap : MonoBehaviour
{
    /// <summary>
    /// Waiting until the knight enters, Closing while the gate drops, Fighting until every woken
    /// foe is dead, Opening while it rises, then Done, or back to Waiting if the knight died
    /// inside.
    /// </summary>
    public enum State { Waiting, Closing, Fighting, Opening, Done }

    [Header("Gate")]
    [Tooltip("Starts raised, out of the way. Drops by this much to close.")]
    public Transform gate;
    /// <summary>
    /// Closed position is the open one minus this on world Y, so with 5 a gate raised at y=7 closes
    /// at y=2.
    /// </summary>
    public float gateDrop = 5f;
    public float closeTime = 0.4f;
    public float openTime = 1.2f;

    [Header("Ambush")]
    public GameObject[] enemies;
    public MagicExplosion wakeEffect;

    /// <summary>
    /// Health of every foe woken so far; only the fight's end condition reads it, and it is never
    /// cleared, so a foe killed in an earlier attempt still counts as down.
    /// </summary>
    private readonly System.Collections.Generic.List<Health> foes = new System.Collections.Generic.List<Health>();
    private float timer;
    private Vector3 gateOpenPos, gateClosedPos;
    /// <summary>
    /// Set by a player death mid-fight so the next finished opening returns to Waiting instead of
    /// Done.
    /// </summary>
    private bool rearm;
    private Health player;

    public State Current { get; private set; }

    private void Awake()
    {
        // Forced so the room box detects the knight rather than blocking him.
        GetComponent<BoxCollider>().isTrigger = true;
        if (gate != null)
        {
            // Read once here, so the gate must already stand raised in the scene; moving it later
            // does not move either end of its travel.
            gateOpenPos = gate.position;
            gateClosedPos = gateOpenPos + Vector3.down * gateDrop;
        }
        // Enemies stay inactive until the trap springs; Spring is what turns them on.
        foreach (GameObject foe in enemies)
            if (foe != null) foe.SetActive(false);
    }

    private void Start()
    {
        PlayerController pc = FindAnyObjectByType<PlayerController>();
        if (pc != null)
        {
            player = pc.GetComponent<Health>();
            // Unhooked in OnDestroy so a destroyed trap is not called back by a knight that
            // outlives it.
            if (player != null) player.Died += OnPlayerDied;
        }
    }

    private void OnDestroy()
    {
        if (player != null) player.Died -= OnPlayerDied;
    }

    /// <summary>
    /// A death with the gate sealed and the foes standing is a softlock unless the fight resets with
    /// the knight. Put every foe still alive back the way the level was built — dormant — and open
    /// the gate again. A foe that was already killed is left as it is.
    /// </summary>
    private void OnPlayerDied()
    {
        // Deaths outside a fight in progress leave the room alone; Opening or Done have nothing to
        // undo.
        if (Current != State.Closing && Current != State.Fighting) return;
        foreach (GameObject foe in enemies)
        {
            if (foe == null) continue;
            Health hp = foe.GetComponent<Health>();
            if (hp != null && hp.IsDead) continue;
            foe.SetActive(false);
        }
        Current = State.Opening;
        // Opening starts from the fully closed pose even if the gate was still dropping.
        timer = 0f;
        rearm = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only an idle trap can spring, so re-entering during or after a fight does nothing.
        if (Current != State.Waiting) return;
        // Only the knight himself, not anything else in the room.
        if (other.GetComponentInParent<PlayerController>() == null) return;
        Spring();
    }

    private void Spring()
    {
        Current = State.Closing;
        timer = 0f;
        foreach (GameObject dormant in enemies)
        {
            if (dormant == null) continue;
            Health hp = dormant.GetComponent<Health>();
            // A foe killed in an earlier attempt stays as it is.
            if (hp != null && hp.IsDead) continue;
            dormant.SetActive(true);
            // Contains guards against the same foe being listed again when a reset room is sprung
            // a second time.
            if (hp != null && !foes.Contains(hp)) foes.Add(hp);
            if (wakeEffect != null)
                Instantiate(wakeEffect, dormant.transform.position + Vector3.up, Quaternion.identity);
        }
        GameAudio.DoorOpen();
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        switch (Current)
        {
            case State.Closing:
                timer += dt;
                if (gate != null)
                    gate.position = Vector3.Lerp(gateOpenPos, gateClosedPos, Mathf.SmoothStep(0f, 1f, timer / closeTime));
                if (timer >= closeTime)
                {
                    Current = State.Fighting;
                    GameAudio.Land();
                }
                break;

            case State.Fighting:
                // A room with no Health-bearing foes counts as cleared at once, so the gate
                // reopens the moment it closes.
                if (AllDown())
                {
                    Current = State.Opening;
                    timer = 0f;
                    GameAudio.DoorOpen();
                }
                break;

            case State.Opening:
                timer += dt;
                if (gate != null)
                    gate.position = Vector3.Lerp(gateClosedPos, gateOpenPos, Mathf.SmoothStep(0f, 1f, timer / openTime));
                if (timer >= openTime)
                {
                    // A reset fight rearms the trap; a won fight ends for good.
                    Current = rearm ? State.Waiting : State.Done;
                    rearm = false;
                }
                break;
        }
    }

    private bool AllDown()
    {
        foreach (Health hp in foes)
            if (hp != null && !hp.IsDead) return false;
        return true;
    }
}
