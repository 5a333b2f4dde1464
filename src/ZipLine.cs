using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// A rope strung between two points. Come near its top end and he catches the
/// handle and is zipped along, drifting faster the longer he hangs. Jump
/// mid-ride to let go early and carry on into the air.
///
/// Put the top end on the upper point, the bottom end on the lower one. Any
/// number of ropes can go into a level side by side; grabbing one only lasts
/// until he lets go or reaches the bottom.
/// </summary>
public class ZipLine : MonoBehaviour
{
    [Header("Ends")]
    public Transform topEnd;
    public Transform bottomEnd;

    [Header("Ride")]
    public float catchRadius = 1.8f;
    public float startSpeed  = 4f;
    public float acceleration = 9f;
    public float maxSpeed    = 16f;
    [Tooltip("Upward and forward kick when he lets go.")]
    public Vector2 releaseBoost = new Vector2(3f, 5f);
    [Tooltip("He cannot grab the same rope again this soon after letting go.")]
    public float regrabDelay = 0.6f;

    [Header("Look")]
    public Material ropeMaterial;
    public Material handleMaterial;
    public float handOffset = 1.5f;
    public float ropeWidth = 0.06f;

    PlayerController player;
    CharacterController controller;

    public bool Occupied { get; private set; }
    float progress; // 0 at the top, 1 at the bottom
    float speed;
    float releasedAt = -10f;
    Transform handle;
    LineRenderer rope;

    void Start()
    {
        var p = Object.FindAnyObjectByType<PlayerController>();
        if (p != null) { player = p; controller = p.GetComponent<CharacterController>(); }

        // A visible rope so the ride is readable.
        rope = gameObject.AddComponent<LineRenderer>();
        rope.positionCount = 2;
        rope.startWidth = rope.endWidth = ropeWidth;
        rope.useWorldSpace = true;
        rope.textureMode = LineTextureMode.Tile;
        if (ropeMaterial != null) rope.sharedMaterial = ropeMaterial;
        rope.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var h = GameObject.CreatePrimitive(PrimitiveType.Cube);
        h.name = "Handle";
        // The handle is visual only; without its collider removed he could stand on or snag it.
        Object.Destroy(h.GetComponent<Collider>());
        h.transform.SetParent(transform, false);
        h.transform.localScale = new Vector3(0.42f, 0.06f, 0.42f);
        h.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        if (handleMaterial != null) h.GetComponent<Renderer>().sharedMaterial = handleMaterial;
        handle = h.transform;
    }

    void Update()
    {
        if (topEnd == null || bottomEnd == null) return;
        var a = topEnd.position;
        var b = bottomEnd.position;

        rope.SetPosition(0, a);
        rope.SetPosition(1, b);

        if (!Occupied)
        {
            // While free the handle rests just down from the top end, 2% of the rope, where he
            // would catch it.
            handle.position = Vector3.Lerp(a, b, 0.02f);
            TryCatch(a, b);
            return;
        }

        // A knight who dies on the rope is let go where he is.
        if (player.IsDead) { Release(false); return; }

        // Ride: speed builds the longer he rides.
        speed = Mathf.Min(maxSpeed, speed + acceleration * Time.deltaTime);
        float length = Vector3.Distance(a, b);
        // Progress is a 0..1 fraction, so metres per second divided by rope length gives fraction
        // per second; a 10 m rope at 5 m/s advances 0.5 per second. The 0.1 floor keeps ends
        // placed on one point from dividing by zero.
        progress += (speed / Mathf.Max(0.1f, length)) * Time.deltaTime;
        handle.position = Vector3.Lerp(a, b, Mathf.Clamp01(progress));

        // Hang a little below the handle.
        Vector3 hang = handle.position - Vector3.up * handOffset;
        if (controller != null && controller.enabled)
        {
            // A CharacterController overrides a direct position write while enabled, so it is
            // switched off for the move and back on after.
            controller.enabled = false;
            player.transform.position = hang;
            controller.enabled = true;
        }
        else player.transform.position = hang;

        bool jump = JumpPressed();
        if (progress >= 1f || jump) Release(jump);
    }

    void TryCatch(Vector3 a, Vector3 b)
    {
        // A knight already on a rope or another line is left to it.
        if (player == null || player.IsDead || player.IsHanging) return;
        // releasedAt starts at -10, so the first grab is never held back by the delay.
        if (Time.time - releasedAt < regrabDelay) return;

        // Only takes someone whose hands are near the top end.
        var handPos = player.transform.position + Vector3.up * handOffset;
        if (Vector3.Distance(handPos, a) > catchRadius) return;

        Occupied = true;
        progress = 0f;
        speed = startSpeed;
        player.SetVerticalVelocity(0f);
        player.SetHanging(true);
        GameAudio.Dash();
    }

    void Release(bool boosted)
    {
        Occupied = false;
        releasedAt = Time.time;
        // Progress is reset here as well as on catch, so a stale value never carries into the next
        // ride.
        progress = 0f;
        // Occupied and the regrab timer are cleared first so the rope frees even without a player.
        if (player == null) return;
        player.SetHanging(false);
        // No kick or sound for the dead.
        if (player.IsDead) return;

        // Kick him along and free.
        float dir = Mathf.Sign(bottomEnd.position.x - topEnd.position.x);
        // Mathf.Sign returns 1 for zero, so this is a fallback only; a vertical rope flings him to
        // the right.
        if (dir == 0f) dir = 1f;
        player.Knockback(
            new Vector2(dir * releaseBoost.x + (boosted ? dir * 2f : 0f),
                        boosted ? releaseBoost.y : 1f),
            0.05f);
        GameAudio.Jump();
    }

    static bool JumpPressed()
    {
        // Touch is checked first because ConsumeJumpPress clears the press, so one tap is not seen
        // again.
        if (TouchInput.ConsumeJumpPress()) return true;
        var k = Keyboard.current;
        if (k != null && (k.spaceKey.wasPressedThisFrame || k.wKey.wasPressedThisFrame
                          || k.upArrowKey.wasPressedThisFrame)) return true;
        var g = Gamepad.current;
        return g != null && g.buttonSouth.wasPressedThisFrame;
    }

    void OnDrawGizmos()
    {
        if (topEnd == null || bottomEnd == null) return;
        Gizmos.color = new Color(1f, 0.8f, 0.3f, 0.8f);
        Gizmos.DrawLine(topEnd.position, bottomEnd.position);
        Gizmos.DrawWireSphere(topEnd.position, catchRadius);
    }
}
