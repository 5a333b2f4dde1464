using UnityEngine;

/// <summary>
/// A flock moves as one body. One bat is the LEADER and flies the ordinary FlyingEnemy brain — patrol,
/// spot, commit. Every other follows it at a fixed offset, so the read stays simple: lose sight of one
/// and you see where the rest are going next.
/// </summary>
public class BatSwarm : MonoBehaviour
{
    public FlyingEnemy leader;
    public FlyingEnemy[] followers;

    /// <summary>
    /// Entry i belongs to followers[i]; with no list the defaults cycle, so a sixth follower reuses
    /// the first slot.
    /// </summary>
    [Tooltip("Formation offsets from the leader, one per follower. Missing entries get a default V.")]
    public Vector3[] offsets;
    public float followSpeed = 14f;
    public float contactRadius = 0.55f;
    public float damage = 1f;

    [Tooltip("Gap between bites from any two bats. A flock is a swarm, not a volley.")]
    public float biteGap = 0.8f;

    private static readonly Vector3[] defaultOffsets =
    {
        new Vector3(-1.1f, 0.5f, 0f), new Vector3(1.1f, 0.5f, 0f), new Vector3(0f, 1f, 0f),
        new Vector3(-2f, 1.2f, 0f), new Vector3(2f, 1.2f, 0f),
    };

    private class Follower
    {
        public FlyingEnemy fe;
        public CharacterController cc;
        public Health hp;
        public Transform model;
        public Vector3 offset;
        public bool spent;
    }

    private readonly System.Collections.Generic.List<Follower> flock = new System.Collections.Generic.List<Follower>();
    private Transform player, leaderModel;
    private Health playerHealth;
    /// <summary>
    /// lastBiteTime starts at -10 so the first bite is never held back by biteGap.
    /// </summary>
    private float lockedZ, lastBiteTime = -10f;

    private void Awake()
    {
        for (int i = 0; i < followers.Length; i++)
        {
            FlyingEnemy fe = followers[i];
            if (fe == null) continue;

            // The bat's own brain must not also be flying it.
            fe.enabled = false;
            Follower f = new Follower
            {
                fe = fe,
                cc = fe.GetComponent<CharacterController>(),
                hp = fe.GetComponent<Health>(),
                model = fe.transform.childCount > 0 ? fe.transform.GetChild(0) : null,
                offset = offsets != null && i < offsets.Length ? offsets[i] : defaultOffsets[i % defaultOffsets.Length],
            };
            flock.Add(f);
        }
        // Followers are pinned to the swarm's own Z each frame, keeping them on the play plane.
        lockedZ = transform.position.z;
    }

    private void Start()
    {
        PlayerController p = FindAnyObjectByType<PlayerController>();
        if (p != null) { player = p.transform; playerHealth = p.GetComponent<Health>(); }
        if (leader != null && leader.transform.childCount > 0) leaderModel = leader.transform.GetChild(0);
    }

    private void Update()
    {
        // Anyone killed since last frame leaves the formation.
        for (int i = flock.Count - 1; i >= 0; i--)
        {
            Follower f = flock[i];
            if (f.fe == null || f.hp == null || f.hp.IsDead)
            {
                if (f.fe != null) f.fe.enabled = true;   // hand back so a corpse is not left flapping
                flock.RemoveAt(i);
            }
        }

        // A dead leader hands the lead to the next live follower.
        if (leader == null || leader.GetComponent<Health>().IsDead)
        {
            if (!Promote()) { enabled = false; return; }
        }

        float dt = Time.deltaTime;
        FlyingEnemy.State state = leader.CurrentState;
        // Only the leader's Dive and Stall count as an attack for the whole flock.
        bool striking = state == FlyingEnemy.State.Dive || state == FlyingEnemy.State.Stall;

        for (int i = 0; i < flock.Count; i++)
        {
            Follower f = flock[i];
            if (f.cc == null) continue;

            Vector3 target = leader.transform.position + f.offset;
            Vector3 pos = f.fe.transform.position;

            // Step capped at followSpeed per second, so a follower far from its slot catches up
            // rather than snapping.
            Vector3 delta = Vector3.MoveTowards(pos, target, followSpeed * dt) - pos;
            delta.z = lockedZ - pos.z;
            // With the controller disabled the move is applied to the transform directly, ignoring
            // collision.
            if (f.cc.enabled) f.cc.Move(delta); else f.fe.transform.position += delta;

            if (f.model != null && leaderModel != null)
                f.model.rotation = Quaternion.Slerp(f.model.rotation, leaderModel.rotation, 1f - Mathf.Exp(-10f * dt));

            // Biting is re-armed when the flock stops striking, not on a timer.
            if (!striking) { f.spent = false; continue; }
            if (f.spent || player == null || playerHealth == null || playerHealth.IsDead) continue;
            // One gap is shared by the whole flock, so five bats in contact still bite only once
            // per biteGap.
            if (Time.time - lastBiteTime < biteGap) continue;

            // Aimed at a point 0.9 above the player's feet, with 0.5 added to contactRadius for
            // the player's size.
            if (Vector3.Distance(f.fe.transform.position, player.position + Vector3.up * 0.9f) <= contactRadius + 0.5f)
            {
                // A bite only counts, and only starts the gap, when the hit actually landed.
                if (playerHealth.TakeDamage(damage, f.fe.transform.position, DamageKind.Physical))
                {
                    f.spent = true;
                    lastBiteTime = Time.time;
                }
            }
        }
    }

    private bool Promote()
    {
        // Followers are tried in list order; dead ones found on the way are dropped too.
        while (flock.Count > 0)
        {
            Follower f = flock[0];
            flock.RemoveAt(0);
            if (f.fe == null || f.hp == null || f.hp.IsDead) continue;
            f.fe.enabled = true;            // takes the lead; the old leader is dead or gone
            leader = f.fe;
            leaderModel = f.model;
            return true;
        }
        return false;
    }
}
