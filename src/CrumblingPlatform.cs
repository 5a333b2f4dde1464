using UnityEngine;

/// <summary>
/// A ledge that breaks under him the moment he lands on it.
///
/// He stands on it; it shakes; it goes. He does not get long standing there:
/// the point is that he reads the next ledge and moves while there is still
/// something to push off. After a while it comes back where it was.
/// </summary>
public class CrumblingPlatform : MonoBehaviour
{
    public float holdTime = 0.55f;      // shaking, before it drops
    public float fallDistance = 6f;     // how far it drops
    public float fallTime = 0.6f;       // how long the drop takes
    public float respawnDelay = 3f;     // it comes back, in case he turns back
    public float shake = 0.05f;         // how far it shakes, while it waits to drop

    /// <summary>
    /// The phases run Idle, Shaking, Falling, Gone and back to Idle. Only Idle looks for the
    /// player.
    /// </summary>
    enum Phase { Idle, Shaking, Falling, Gone }

    Phase phase;
    float timer;
    Vector3 home;
    Collider col;
    Renderer[] rends;
    int playerLayer;

    void Awake()
    {
        home = transform.position;
        col = GetComponent<Collider>();
        rends = GetComponentsInChildren<Renderer>();
        playerLayer = LayerMask.NameToLayer("Player");
    }

    void Update()
    {
        switch (phase)
        {
            case Phase.Idle:
                // He has to be standing on it: checked by overlap just above its top.
                if (PlayerOnTop())
                {
                    phase = Phase.Shaking; timer = 0f;
                    GameAudio.Land();   // he lands on it
                }
                break;

            case Phase.Shaking:
                // Two unrelated frequencies keep the shake from tracing a straight line. Y is left
                // alone so the player is not bumped.
                timer += Time.deltaTime;
                // A fast, small shake, for as long as it takes to make the point.
                transform.position = home + new Vector3(
                    Mathf.Sin(timer * 70f) * shake, 0f,
                    Mathf.Cos(timer * 55f) * shake);
                if (timer >= holdTime)
                {
                    phase = Phase.Falling; timer = 0f;
                    // The collider goes off as the drop starts, so nothing rides down on it.
                    col.enabled = false;        // he has to go down with it
                }
                break;

            case Phase.Falling:
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / fallTime);
                // Accelerating, so the fall is clearly a fall.
                transform.position = home + Vector3.down * (fallDistance * t * t);
                if (t >= 1f)
                {
                    phase = Phase.Gone; timer = 0f;
                    // It is hidden only at the bottom, after the full drop has been seen.
                    SetVisible(false);
                }
                break;

            case Phase.Gone:
                timer += Time.deltaTime;
                if (timer >= respawnDelay)
                {
                    phase = Phase.Idle;
                    // The ledge goes home before its collider returns, so it never becomes solid
                    // down below.
                    transform.position = home;
                    col.enabled = true;
                    SetVisible(true);
                }
                break;
        }
    }

    /// <summary>Sets it going from outside. Still holding, it starts to shake;
    /// either way, at most half a second is left before it drops.</summary>
    public void Collapse()
    {
        // The timer is set to 0.5 s before holdTime. With 0.55 that leaves 0.05 shaken, 0.5 to go.
        // Max never lengthens a shake already under way. Falling or Gone ignore the call.
        if (phase == Phase.Idle) { phase = Phase.Shaking; timer = Mathf.Max(0f, holdTime - 0.5f); GameAudio.Land(); }
        else if (phase == Phase.Shaking) timer = Mathf.Max(timer, holdTime - 0.5f);
    }

    bool PlayerOnTop()
    {
        var b = col.bounds;
        // The box is 0.25 half-height and centred 0.2 above the top. It spans from 0.05 below the
        // top to 0.45 above.
        Vector3 centre = new Vector3(b.center.x, b.max.y + 0.2f, b.center.z);
        Vector3 half = new Vector3(b.extents.x, 0.25f, b.extents.z);
        foreach (var hit in Physics.OverlapBox(centre, half, Quaternion.identity,
                     1 << playerLayer, QueryTriggerInteraction.Ignore))
        {
            // The character is a collider tree; ask the component, not the collider.
            if (hit.GetComponentInParent<PlayerController>() != null) return true;
        }
        return false;
    }

    void SetVisible(bool v)
    {
        foreach (var r in rends) r.enabled = v;
    }
}
