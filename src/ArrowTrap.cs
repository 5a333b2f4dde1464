/*
 * Arrow traps: while the knight is within activeRange along x, the trap fires an arrow each
 * interval along its direction. Each arrow moves itself, and is destroyed when its life runs out,
 * when TrapDamage.HitBox reports a hit, or when level geometry lies just ahead.
 */
using UnityEngine;

/// <summary>
/// A wall that fires arrows at the knight.
/// </summary>
public class ArrowTrap : MonoBehaviour
{
    /// <summary>
    /// The sign of direction flips the muzzle offset, the arrowhead's side and the velocity, so -1
    /// fires toward negative x.
    /// </summary>
    public int direction = -1;
    public float interval = 2.2f;
    public float arrowSpeed = 11f;
    public float arrowLife = 1.6f;
    public float damage = 1f;
    public Vector3 muzzleOffset = new Vector3(0.5f, 0f, 0f);

    [Tooltip("Only shoots while the knight is this close, so the level is not full of arrows flying where nobody can see them.")]
    public float activeRange = 15f;
    /// <summary>
    /// Seeds the clock, so traps sharing an interval can fire out of step: phase 1.1 with interval
    /// 2.2 first fires after 1.1 seconds in range.
    /// </summary>
    public float phase;
    public Material arrowMaterial;

    private float clock;
    private Transform player;

    private void Start()
    {
        clock = phase;
        PlayerController p = FindAnyObjectByType<PlayerController>();
        // The knight is looked up once; if none exists at Start, this trap never fires.
        if (p != null) player = p.transform;
    }

    private void Update()
    {
        // Out of range the clock pauses rather than resets.
        if (player == null || Mathf.Abs(player.position.x - transform.position.x) > activeRange) return;
        clock += Time.deltaTime;
        if (clock < interval) return;
        // Subtracting instead of zeroing keeps the leftover time, so the firing rhythm does not
        // drift with frame length.
        clock -= interval;
        Fire();
    }

    private void Fire()
    {
        GameObject arrow = GameObject.CreatePrimitive(PrimitiveType.Cube);
        arrow.name = "Arrow";
        // Without colliders the arrow blocks nothing; its hits come only from the box query and
        // the sphere check.
        Destroy(arrow.GetComponent<Collider>());
        arrow.transform.position = transform.position + new Vector3(muzzleOffset.x * direction, muzzleOffset.y, muzzleOffset.z);
        arrow.transform.localScale = new Vector3(0.9f, 0.08f, 0.08f);
        if (arrowMaterial != null) arrow.GetComponent<Renderer>().sharedMaterial = arrowMaterial;

        // A head you can read as pointing.
        GameObject head = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Destroy(head.GetComponent<Collider>());
        head.transform.SetParent(arrow.transform, false);
        head.transform.localPosition = new Vector3(0.5f * direction, 0f, 0f);
        head.transform.localScale = new Vector3(0.18f, 2.2f, 2.2f);
        head.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
        if (arrowMaterial != null) head.GetComponent<Renderer>().sharedMaterial = arrowMaterial;

        Arrow a = arrow.AddComponent<Arrow>();
        a.velocity = new Vector3(arrowSpeed * direction, 0f, 0f);
        a.life = arrowLife;
        a.damage = damage;
    }

    public class Arrow : MonoBehaviour
    {
        public Vector3 velocity;
        public float life;
        public float damage;
        private float born;

        private void Start() { born = Time.time; }

        private void Update()
        {
            transform.position += velocity * Time.deltaTime;
            if (Time.time - born > life) { Destroy(gameObject); return; }

            // The source passed is a point one unit behind the arrow along its flight.
            if (TrapDamage.HitBox(transform.position, new Vector3(0.45f, 0.25f, 0.6f), damage, transform.position - velocity.normalized))
            { Destroy(gameObject); return; }

            // Walls and ground stop an arrow.
            Vector3 ahead = transform.position + velocity.normalized * 0.45f;
            // The probe sits 0.45 ahead along the flight, ignoring triggers.
            if (Physics.CheckSphere(ahead, 0.1f, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore))
                Destroy(gameObject);
        }
    }
}
