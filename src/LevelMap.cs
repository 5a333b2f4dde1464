using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What you can reach from what, built out of the level's own colliders: every ledge to stand on,
/// every point worth grappling to, and the ones in between - the edge you step off and the ground
/// ten metres below it - are linked by the kind of crossing that gets between them.
///
/// It is given the actual numbers, not a guess at them: how high a jump reaches, how high the extra
/// air jumps take him on top of it, and how far he travels while he is in the air. A platform a
/// sprint will never reach on a single jump is therefore still reachable once the double jump is on,
/// and a gap that needs the rope still is.
/// </summary>
public class LevelMap
{
    public enum Move { Walk, Jump, Rope, Ride }

    public class Spot
    {
        public string name;
        public Vector3 at;
        public float left, right;      // the ledge's edges across it (same for a ring: its own position)
        public bool rope;              // a point to grapple, not a ledge to stand on
        public bool moving;
        public readonly List<Link> links = new List<Link>();
    }

    public class Link
    {
        public Spot to;
        public Move how;
        public float cost;
    }

    private readonly float rise;
    private readonly float doubleRise;
    private readonly float speed;
    private readonly float gravity;

    public readonly List<Spot> spots = new List<Spot>();

    public LevelMap(PlayerController knight)
    {
        rise = knight.jumpHeight;
        // Each extra air jump is counted as another full jumpHeight, and a negative count is
        // treated as 0. jumpHeight 2 with one extra jump gives 4.
        doubleRise = knight.jumpHeight * (1 + Mathf.Max(0, knight.extraAirJumps));
        speed = knight.moveSpeed * knight.sprintMultiplier;
        gravity = knight.gravity;
        Gather();
        Connect();
    }

    /// <summary>How far sideways he gets while covering dy of height in the air.</summary>
    public float SpanTo(float dy)
    {
        bool needsDoubleJump = dy > rise;
        // gravity is taken as negative, and up is the time to the top of a single jump. With rise
        // 2, gravity -20 and speed 8: up = 0.447, and dy 0 gives a span of 8 * (0.447 + 0.447) =
        // 7.16.
        float up = Mathf.Sqrt(2f * rise / -gravity);
        float fall = (needsDoubleJump ? doubleRise : rise) - dy;
        if (fall < 0f) return 0f;
        // Above a single jump's reach, both jumps' climb time is counted. With doubleRise 4 and dy
        // 3, the span is 8 * (0.894 + 0.316) = 9.68. Past doubleRise the span is 0.
        return speed * ((needsDoubleJump ? up * 2f : up) + Mathf.Sqrt(2f * fall / -gravity));
    }

    private void Gather()
    {
        foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            if (c.isTrigger) continue;
            if (c.GetComponentInParent<PlayerController>() != null) continue;
            if (c.GetComponentInParent<Enemy>() != null) continue;
            if (c.GetComponentInParent<FlyingEnemy>() != null) continue;
            if (c.GetComponentInParent<RangedEnemy>() != null) continue;
            if (c.GetComponentInParent<Boss>() != null) continue;
            if (c.GetComponentInParent<GoblinBomber>() != null) continue;
            if (c.GetComponentInParent<Merchant>() != null) continue;

            var b = c.bounds;
            // Things you climb or walk into are not for standing on, whatever shape they take.
            if (b.size.x < 0.8f) continue;                       // a wall edge, a pillar
            if (b.size.x < 1.6f && b.size.y > 3f) continue;      // a thin tall thing you can only graze
            // Only colliders centred within 4 units of z = 0 become ledges.
            if (Mathf.Abs(b.center.z) > 4f) continue;            // ledges are all on the one plane

            spots.Add(new Spot
            {
                name = c.name,
                at = new Vector3(b.center.x, b.max.y + 0.9f, 0f),
                left = b.min.x, right = b.max.x,
                moving = c.GetComponent<MovingPlatform>() != null
                      || c.GetComponentInParent<MovingPlatform>() != null
            });
        }
        foreach (var g in Object.FindObjectsByType<GrapplePoint>(FindObjectsSortMode.None))
            spots.Add(new Spot { name = g.name, at = g.transform.position,
                                 left = g.transform.position.x, right = g.transform.position.x, rope = true });

        // Nearest keeps the first of equal scores, so ties go to the ledge with the leftmost edge.
        spots.Sort((a, b) => a.left.CompareTo(b.left));
    }

    private void Connect()
    {
        // Every ordered pair is checked, so links are one-way and cost O(n²).
        foreach (var a in spots)
            foreach (var b in spots)
            {
                if (a == b) continue;
                if (a.rope) { LinkFromRope(a, b); continue; }      // a swing from a ring down to a ledge
                if (b.rope) { LinkToRope(a, b); continue; }
                float gap = Gap(a, b);
                float dy = b.at.y - a.at.y;

                // Only the first kind that fits is linked, in the order Walk, Ride, Jump. A pair
                // that can be walked never also gets a jump link.
                if (gap < 0.8f && Mathf.Abs(dy) < 0.7f) { Join(a, b, Move.Walk, gap + 0.1f); continue; }
                // A pair touching a moving platform is linked by Ride on distance alone, without
                // the jump reach test.
                if ((a.moving || b.moving) && gap < 20f && Mathf.Abs(dy) < 6f) { Join(a, b, Move.Ride, gap + 6f); continue; }
                // Drops never hit this limit, and SpanTo grows as dy goes further below zero.
                if (dy > doubleRise + 0.3f) continue;
                if (gap > SpanTo(dy)) continue;

                Join(a, b, Move.Jump, gap + Mathf.Abs(dy) + 1.5f);
            }
    }

    /// <summary>From a ledge up to a ring above it, reachable from a jump of its own so long as the ring
    /// can be CAUGHT once up there.</summary>
    private void LinkToRope(Spot ledge, Spot ring)
    {
        var rings = Object.FindObjectsByType<GrapplePoint>(FindObjectsSortMode.None);
        float catchR = 1.6f;
        // The catch radius is found by matching the name. With no match it stays 1.6, and with
        // duplicate names the last one wins.
        foreach (var g in rings) if (g.name == ring.name) catchR = g.catchRadius;

        float dy = ring.at.y - ledge.at.y;
        if (dy < 0.5f || dy > doubleRise + catchR) return;   // below him is a fall, not a swing
        // over is the sideways distance from the ring to the nearest point of the ledge, and 0
        // when the ring is straight above it.
        float over = Mathf.Abs(ring.at.x - Mathf.Clamp(ring.at.x, ledge.left, ledge.right));
        if (over > SpanTo(dy - catchR) * 0.7f) return;       // he cannot throw himself that far, swing or not
        Join(ledge, ring, Move.Rope, over + 4f);
    }

    /// <summary>And onward from the rope to whatever it swings him over or down onto.</summary>
    private void LinkFromRope(Spot ring, Spot ledge)
    {
        if (ledge.rope) return;
        float dy = ledge.at.y - ring.at.y;
        if (dy > 0) return;                       // nothing is reached by going up from here
        // A drop of 4 gives 5 + 2 * 4 = 13. The cap of 14 applies from a drop of about 5.06.
        float reach = Mathf.Min(14f, 5f + Mathf.Sqrt(-dy) * 4f);   // a longer drop carries him further
        float over = Mathf.Abs(ring.at.x - Mathf.Clamp(ring.at.x, ledge.left, ledge.right));
        if (over > reach) return;
        Join(ring, ledge, Move.Rope, over + 3f);
    }

    private static float Gap(Spot a, Spot b)
    {
        if (b.left > a.right) return b.left - a.right;
        if (a.left > b.right) return a.left - b.right;
        return 0f;
    }

    private static void Join(Spot a, Spot b, Move how, float cost)
        => a.links.Add(new Link { to = b, how = how, cost = cost });

    /// <summary>The ledge you are closest to: ground under your feet, or where a fall puts you.</summary>
    public Spot Nearest(Vector3 p)
    {
        Spot best = null; float bestScore = float.MaxValue;
        foreach (var s in spots)
        {
            if (s.rope) continue;
            float dx = p.x < s.left ? s.left - p.x : p.x > s.right ? p.x - s.right : 0f;
            float score = dx * 3f + Mathf.Abs(p.y - s.at.y);
            if (score < bestScore) { bestScore = score; best = s; }
        }
        return best;
    }

    /// <summary>Cheapest way of getting from one spot to another, as the spots in between. Null when no way exists.</summary>
    public List<Spot> Route(Spot from, Spot to)
    {
        if (from == null || to == null) return null;
        if (from == to) return new List<Spot> { to };

        var dist = new Dictionary<Spot, float> { { from, 0f } };
        var came = new Dictionary<Spot, Spot>();
        var open = new List<Spot> { from };
        while (open.Count > 0)
        {
            // Every cost is positive, so the first time `to` comes off this sorted list its cost
            // is final.
            open.Sort((a, b) => dist[a].CompareTo(dist[b]));
            var cur = open[0]; open.RemoveAt(0);
            if (cur == to) break;
            foreach (var l in cur.links)
            {
                float d = dist[cur] + l.cost;
                // Only a strictly cheaper route replaces a known one, so equal-cost ties keep the
                // first found.
                if (dist.TryGetValue(l.to, out var old) && old <= d) continue;
                dist[l.to] = d; came[l.to] = cur;
                if (!open.Contains(l.to)) open.Add(l.to);
            }
        }
        if (!came.ContainsKey(to) && from != to) return null;

        var path = new List<Spot> { to };
        var at = to;
        // The path lists both ends, from first and to last.
        while (came.TryGetValue(at, out var prev)) { path.Insert(0, prev); at = prev; }
        return path;
    }

    public Move HowTo(Spot from, Spot to)
    {
        foreach (var l in from.links)
            if (l.to == to) return l.how;
        // A pair with no direct link reports Jump.
        return Move.Jump;
    }
}
