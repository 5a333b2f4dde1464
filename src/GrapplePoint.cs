using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grip ring hung in the air. Reaching up to it in mid-jump, he catches it and swings;
/// the jump button lets go.
///
/// The ring only answers where it is and how long its rope may be, and draws the rope while
/// he hangs from it. The swing itself belongs to PlayerController. Give every ring its own
/// name: the level map tells rings apart by name.
/// </summary>
public class GrapplePoint : MonoBehaviour
{
    [Header("Catch")]
    [Tooltip("How near his hand must come to the ring for him to catch it.")]
    public float catchRadius = 1.6f;

    [Header("Rope")]
    [Tooltip("The shortest he hangs below the ring, however close he caught it.")]
    public float minRopeLength = 1.2f;
    [Tooltip("The longest he hangs below the ring.")]
    public float maxRopeLength = 3f;

    [Header("Look")]
    public Material ropeMaterial;
    public float ropeWidth = 0.06f;

    /// <summary>The enabled rings, kept up as they enable rather than found by scanning the scene each frame.</summary>
    static readonly List<GrapplePoint> live = new List<GrapplePoint>();

    LineRenderer rope;
    Transform holder;
    float handHeight;

    /// <summary>
    /// The nearest enabled ring whose catch radius reaches the hand, or null when none does.
    /// </summary>
    public static GrapplePoint Nearest(Vector3 hand)
    {
        GrapplePoint best = null;
        float bestDistance = float.MaxValue;
        foreach (var ring in live)
        {
            float d = Vector3.Distance(hand, ring.transform.position);
            if (d > ring.catchRadius || d >= bestDistance) continue;
            best = ring;
            bestDistance = d;
        }
        return best;
    }

    void Awake()
    {
        // The rope is made here, not in Start, so a catch in the ring's first frame still has
        // one to show.
        rope = gameObject.AddComponent<LineRenderer>();
        rope.positionCount = 2;
        rope.startWidth = rope.endWidth = ropeWidth;
        rope.useWorldSpace = true;
        rope.textureMode = LineTextureMode.Tile;
        if (ropeMaterial != null) rope.sharedMaterial = ropeMaterial;
        rope.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // Hidden until someone hangs from the ring.
        rope.enabled = false;
    }

    void OnEnable()
    {
        if (!live.Contains(this)) live.Add(this);
    }

    void OnDisable()
    {
        live.Remove(this);
    }

    /// <summary>Shows the rope, running from the ring down to who's hand.</summary>
    public void Attach(Transform who)
    {
        holder = who;
        // His hand is where the player reaches from; another body hangs by its root.
        var player = who.GetComponent<PlayerController>();
        handHeight = player != null ? player.swingHandHeight : 0f;
        Draw();
        rope.enabled = true;
    }

    /// <summary>Hides the rope once he lets go.</summary>
    public void Detach()
    {
        holder = null;
        rope.enabled = false;
    }

    void LateUpdate()
    {
        // After he has moved for the frame, so the rope ends at his hand and not a frame behind.
        if (holder != null) Draw();
    }

    void Draw()
    {
        if (holder == null) return;
        rope.SetPosition(0, transform.position);
        rope.SetPosition(1, holder.position + Vector3.up * handHeight);
    }
}
