using UnityEngine;

/// <summary>
/// THE MARKET STALL ON THE ROAD.
///
/// A merchant paces a little to each side of where he was set down. When
/// the knight comes close he stops and faces the road; when the knight
/// steps into the stall he unpacks, and once the knight has stayed there
/// for `dwellTime` seconds the market opens. Leaving the stall resets him.
/// </summary>
public class Merchant : MonoBehaviour
{
    [Tooltip("His own animator, for the little bow. Found among his children when empty.")]
    public Animator animator;

    public string title = "PAZAR";

    [TextArea]
    public string greeting = "Ustaların dövdüğü çelik. Tezgâhımdaki tek mal, ama sağlamı.";

    [Tooltip("Seconds the knight must stay in the stall before the old man unpacks.")]
    public float dwellTime = 4f;

    [Header("Keeping his pitch")]
    [Tooltip("How far he wanders to each side of where he was set down. Keep it inside whatever he is standing on.")]
    public float pace = 1f;

    [Tooltip("How fast he shuffles, in units a second. He is old.")]
    public float paceSpeed = 0.6f;

    [Tooltip("How long he stands at each end before turning back.")]
    public Vector2 restRange = new Vector2(0.8f, 2f);

    [Tooltip("He stops pacing once the knight is this close, and stays stopped until he is a little further off again.")]
    public float attendRange = 2.6f;

    /// <summary>
    /// The hashes are computed once, not on every animator call.
    /// </summary>
    private static readonly int UnpackHash = Animator.StringToHash("Unpack");
    private static readonly int SpeedHash = Animator.StringToHash("Speed");
    private static readonly int IdleHash = Animator.StringToHash("Idle");

    private enum Minding { Resting, Turning, Walking }
    private static class Facing
    {
        /// <summary>
        /// Out is a 180° yaw, facing world -Z. Right and Left are ±90°, the walking directions
        /// along X.
        /// </summary>
        public static readonly Quaternion Out = Quaternion.Euler(0f, 180f, 0f);
        public static readonly Quaternion Right = Quaternion.Euler(0f, 90f, 0f);
        public static readonly Quaternion Left = Quaternion.Euler(0f, -90f, 0f);

        /// <summary>
        /// A positive heading is checked against Right, anything else against Left, within 6°.
        /// </summary>
        public static bool Is(Quaternion now, int heading)
        {
            // Measured with `Quaternion.Angle`, which stays stable right at
            // the end of the turn — unlike the same question asked of
            // `transform.forward` as a dot product, a cosine that crosses
            // zero exactly there.
            return Quaternion.Angle(now, heading > 0 ? Right : Left) < 6f;
        }
    }

    private bool insideStall;
    private bool served;
    private float dwell;
    private Vector3 pitch;
    private Minding doing;
    private int heading = 1;
    private float restUntil;
    private float gait;
    private bool attending;
    private Transform knight;

    private void Awake()
    {
        if (animator == null) animator = GetComponentInChildren<Animator>();
        // The pacing below moves him; root motion would fight it.
        if (animator != null) animator.applyRootMotion = false;

        pitch = transform.position;
        // Which way he sets off first is picked at random.
        heading = Random.value < 0.5f ? -1 : 1;
        // Rest sets restUntil, so his first turn waits out a random pause.
        Rest();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders belonging to the player count, including colliders on the player's
        // children.
        if (other.GetComponentInParent<PlayerController>() == null) return;

        insideStall = true;
        // Once he has served, he does not unpack again until the knight leaves the stall.
        if (!served && animator != null) animator.SetTrigger(UnpackHash);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponentInParent<PlayerController>() == null) return;

        insideStall = false;
        // Back to standing: the next knight to arrive is served from
        // scratch.
        served = false;
        dwell = 0f;
        Straighten();
    }

    private void Straighten()
    {
        if (animator == null) return;
        animator.ResetTrigger(UnpackHash);
        animator.CrossFade(IdleHash, 0.2f, 0);
    }

    private void Update()
    {
        Keep();

        // A card already open means someone else is still browsing:
        // there is nothing to serve.
        if (!insideStall || served || MarketOverlay.Current != null) return;

        // This counts scaled time. The overlay's zero timescale never reaches here, because of the
        // return above.
        dwell += Time.deltaTime;
        if (dwell < dwellTime) return;

        // `served` stays true until the knight exits, so closing the card while still inside never
        // reopens it.
        served = true;
        dwell = 0f;
        MarketOverlay.Show(title, greeting);

        // The card is open now; he goes back to standing behind it.
        Straighten();
    }

    /// <summary>
    /// He keeps the same steps of road: pause, turn, walk to the other
    /// end of his pitch, around wherever he was set down.
    /// </summary>
    private void Keep()
    {
        bool walking = false;
        if (knight == null)
        {
            // The search runs every frame until a player exists. Once found, the transform is
            // cached.
            var player = FindAnyObjectByType<PlayerController>();
            knight = player != null ? player.transform : null;
        }
        if (knight != null)
        {
            var d = Vector3.Distance(knight.position, transform.position);
            // This is hysteresis: he starts attending under 2.6 and stops only beyond 3.4, so
            // standing on the edge does not flicker him.
            attending = attending ? d < attendRange + 0.8f : d < attendRange;
        }

        // He faces the road while there is someone to serve, and wanders
        // on again once there is not.
        if (insideStall || attending || MarketOverlay.Current != null)
        {
            Face(Facing.Out);
            // A fresh Rest here means his pacing resumes with a full pause once he is left alone.
            if (doing != Minding.Resting) Rest();
        }
        else switch (doing)
        {
            case Minding.Resting:
                Face(Facing.Out);
                // The heading flips at the end of every rest, so he alternates sides.
                if (Time.time >= restUntil) { heading = -heading; doing = Minding.Turning; }
                break;
            case Minding.Turning:
                Face(heading > 0 ? Facing.Right : Facing.Left);
                if (Facing.Is(transform.rotation, heading)) doing = Minding.Walking;
                break;
            case Minding.Walking:
                var nextX = transform.position.x + paceSpeed * Time.deltaTime * heading;
                // The step that would carry him past pitch ± pace is not taken. With pitch.x 0 and
                // pace 1, he stops once the next x would exceed 1.
                if ((nextX - pitch.x) * heading > pace) { Rest(); break; }
                transform.position = new Vector3(nextX, transform.position.y, transform.position.z);
                walking = true;
                break;
        }

        // The gait eases toward its target at 2.5 per second, so reaching 0.6 takes about 0.24 s.
        gait = Mathf.MoveTowards(gait, walking ? paceSpeed : 0f, 2.5f * Time.deltaTime);
        if (animator != null) animator.SetFloat(SpeedHash, gait);
    }

    private void Rest()
    {
        doing = Minding.Resting;
        restUntil = Time.time + Random.Range(restRange.x, restRange.y);
    }

    private void Face(Quaternion want)
    {
        // He turns at 220°/s, so a 180° turn takes about 0.82 s.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, want, 220f * Time.deltaTime);
    }
}
