using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PlayerInventory
{
    public static bool HasKey;

    public static void Clear() => HasKey = false;
}

/// <summary>
/// THE PLAYTEST. Plays the scene by route nodes and puts down, in the console,
/// where it died, what it never reached, and what the course is made of.
///
/// This is a build instrument, not a difficulty setting: a run that ends with a log
/// of every place the level stops being the level is worth ten screenshots, and the
/// only way to get one on every platform every time is to have it play.
/// </summary>
public class PlaytestBot : MonoBehaviour
{
    [Header("Patience")]
    [Tooltip("Seconds to spend on one errand before giving it up and taking the next.")]
    public float perGoal = 25f;
    [Tooltip("How close counts as arrived.")]
    public float arriveWithin = 1.6f;
    [Tooltip("Seconds of getting no closer before an errand is written off.")]
    public float givenUpAfter = 6f;
    [Tooltip("Seconds on a rope before it takes the first release that points the right way, boost or no boost.")]
    public float ropePatience = 3f;
    [Tooltip("Give up on the whole run after this long.")]
    public float runLimit = 900f;

    [Header("How it plays")]
    public bool sprint = true;
    public bool fight = true;       // off when only movement is being proven
    [Tooltip("Enemies close enough at once to be worth the crystal spell rather than the sword.")]
    public int crowd = 3;
    [Tooltip("How far around him counts as being in the middle of them.")]
    public float crowdRange = 4.5f;

    public static bool Running { get; private set; }

    private PlayerController knight;
    private Health health;
    private float canRise;
    private LevelMap map;

    private List<LevelMap.Spot> route;
    private int step;
    private float onStep;
    private int noRoute;                // routes asked for that had no answer

    // How long he has been on a rope and whether it is carrying him at all. A node behind
    // a rope is only ever reachable holding it, the map cannot get him off it.
    private float swingLastX;
    private float swinging;
    private Vector3 lastFailAt;
    private int failsHere;              // failures close together, which is him stuck and not a hard fight
    private float shakeUntil;
    private int shakeDir;
    private int errandIndex;
    private float onGoal;
    private float runTime;
    private float stillFor;
    private Vector3 lastPos;

    private readonly List<Errand> errands = new List<Errand>();
    private readonly List<string> log = new List<string>();
    private int deaths, reached, missed, spells;
    private bool wasDead;
    private float sinceCloser;
    private float closest = float.MaxValue;

    public void Report() => Finish("elle durduruldu");   // for callers in other scripts

    private void Awake()
    {
        knight = FindAnyObjectByType<PlayerController>();
        if (knight == null) { Debug.LogError("[Bot] no knight to drive."); enabled = false; return; }
        health = knight.GetComponent<Health>();
        // Negative air jumps are clamped to none. With jumpHeight 2 and one air jump this is 4,
        // and a goal counts as needing a jump only above 4.5.
        canRise = knight.jumpHeight * (1 + Mathf.Max(0, knight.extraAirJumps));
        map = new LevelMap(knight);
        lastPos = knight.transform.position;
        // OnDestroy and quit report only while this is true, and Finish clears it, so neither
        // writes a second report after one went out.
        Running = true;
        PlanTheStory();
        PlanTheTour();
        Note($"başladı: {errands.Count} iş, haritada {map.spots.Count} yer", knight.transform.position);
    }

    /// <summary>
    /// Input is cleared on the way out so no held direction or jump outlives the bot.
    /// </summary>
    private void OnDestroy() { if (Running) Finish("play mode kapandı"); Running = false; TouchInput.Clear(); }
    private void OnApplicationQuit() { if (Running) Finish("oyun kapandı"); }

    // ------------------------------------------------------------------ errands

    /// <summary>What the game needs him to DO before each exit means anything. The exits
    /// are not locked, which is exactly what the bot found - it walked into the scene the
    /// story had not been told about. Order does not matter, each errand waits for its own.</summary>
    private void PlanTheStory()
    {
        foreach (var k in FindObjectsByType<KeyCarrier>(FindObjectsSortMode.None))
        {
            Add("anahtarı taşıyanı öldür (" + k.name + ")", k.transform.position,
                () => PlayerInventory.HasKey);
        }
        foreach (var d in FindObjectsByType<SecretDoor>(FindObjectsSortMode.None))
        {
            var door = d;
            // A destroyed door compares equal to null and counts as broken.
            Add("gizli kapıyı kır", door.transform.position, () => door == null || door.IsOpen);
        }
        foreach (var p in FindObjectsByType<LevelPortal>(FindObjectsSortMode.None))
        {
            if (p.opensASideRoom)
                Add("vault kapısına gir", p.transform.position, () => WeaponUpgrade.HasAxe || SideRoom.Inside);
        }
        foreach (var a in FindObjectsByType<AxePickup>(FindObjectsSortMode.None))
        {
            Add("baltayı al", a.transform.position, () => WeaponUpgrade.HasAxe);
        }
    }

    /// <summary>One platform in every place the course puts one, sorted so he finishes going
    /// one way before starting the other. Floors are never stood on: the lowest one is the
    /// lava and there are fifteen of them, and he would not walk the whole level.</summary>
    private void PlanTheTour()
    {
        var tops = new List<Vector3>();
        foreach (var c in FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            // Triggers are never stood on, so they make no tour stops.
            if (c.isTrigger) continue;
            // Things the course MADE, not things it built. Standing on an enemy is hard to
            // say in words, standing on one of these is not.
            if (c.GetComponentInParent<PlayerController>() != null) continue;
            if (c.GetComponentInParent<Enemy>() != null) continue;
            if (c.GetComponentInParent<FlyingEnemy>() != null) continue;
            if (c.GetComponentInParent<RangedEnemy>() != null) continue;
            if (c.GetComponentInParent<Boss>() != null) continue;
            var b = c.bounds;
            if (b.size.x < 1.2f || b.size.x > 40f) continue;                 // not a floor, not a whole wall of the level
            if (b.size.x < 1.6f && b.size.y > 3f) continue;      // not a pillar - the course puts one of those where it kills him, and finding the pillar is not the same as reaching it
            if (Mathf.Abs(b.center.z) > 4f) continue;            // the course lives near the middle of the rail, the far walls are background
            // The stop is 0.9 above the top face with z flattened to 0, so two colliders at
            // different depths but the same x and y merge below.
            var spot = new Vector3(b.center.x, b.max.y + 0.9f, 0f);
            bool dup = false;
            // The first collider found at a place keeps it. The find order is unsorted, so which
            // one wins can vary between runs.
            foreach (var t in tops) if (Vector3.Distance(t, spot) < 2.5f) { dup = true; break; }   // a wall is several colliders, most of them not enemies - they make that wall ONE errand
            if (!dup) tops.Add(spot);
        }
        // Ascending x, so the tour runs from left to right.
        tops.Sort((a, b) => a.x.CompareTo(b.x));
        foreach (var t in tops)
            Add("gez: " + t.x.ToString("0") + "," + t.y.ToString("0"), t, null, optional: true);
    }

    private void Add(string what, Vector3 where, System.Func<bool> done, bool optional = false)
    {
        errands.Add(new Errand { what = what, where = where, done = done, optional = optional });
    }

    private class Errand { public string what; public Vector3 where; public System.Func<bool> done; public bool optional; }
    private int noRouteFor = -1;        // which errand a route was last tried for, so one with no answer is not retried every frame

    // ------------------------------------------------------------------ run

    private void Update()
    {
        if (knight == null) return;
        float dt = Time.deltaTime;
        runTime += dt;
        onGoal += dt;
        Vector3 p = knight.transform.position;
        // Less than 0.05 of movement in one frame counts as standing still, so this threshold
        // depends on frame time.
        stillFor = Vector3.Distance(p, lastPos) < 0.05f ? stillFor + dt : 0f;
        lastPos = p;

        bool dead = health != null && health.IsDead;
        if (dead && !wasDead) { deaths++; Note("öldü", p); }
        wasDead = dead;
        // onGoal and runTime keep counting while he is dead, but the run limit is checked only
        // further down, so a death never ends the run.
        if (dead) { TouchInput.Clear(); return; }

        if (errandIndex >= errands.Count) { Finish("bütün işler bitti"); return; }
        var e = errands[errandIndex];

        // An errand with a test finishes only by the test, never by standing at its place.
        if (e.done != null && e.done()) { reached++; Note("tamam: " + e.what, p); Next(); return; }
        if (e.done == null && Vector3.Distance(p, e.where) < arriveWithin) { reached++; Next(); return; }

        float d = Vector3.Distance(p, e.where);
        // Getting closer must beat the best distance by 0.3 to count, so jitter near one spot
        // still runs out givenUpAfter.
        if (d < closest - 0.3f) { closest = d; sinceCloser = 0f; } else sinceCloser += dt;

        if (onGoal > perGoal || sinceCloser > givenUpAfter)
        {
            missed++;
            // Failures close together are a place, not a fight, and a place he keeps losing
            // is a place to get away from. Shaking off and walking at it somewhere else is
            // what gets him going again.
            if (Vector3.Distance(p, lastFailAt) < 3f) failsHere++; else { failsHere = 1; lastFailAt = p; }
            // Two misses within 3 units of each other mean he is stuck. He runs one random way for
            // 3 seconds, and the count starts over.
            if (failsHere >= 2)
            {
                shakeDir = Random.value < 0.5f ? -1 : 1;
                shakeUntil = runTime + 3f;
                failsHere = 0;
                Note("sıkıştı, kurtulmayı deniyor", p);
            }
            Note((e.optional ? "ULAŞILMADI" : "BAŞARISIZ") + ": " + e.what +
                 $"  (hedef {e.where.x:0.0},{e.where.y:0.0} - {Vector3.Distance(p, e.where):0.0} uzakta kaldı)", p);
            Next();
            return;
        }

        // A route is asked for once per errand. Dropping a route after 8 seconds on one step
        // resets noRouteFor, so the next frame asks again.
        if (route == null && noRouteFor != errandIndex) { PlanRoute(p, e.where); noRouteFor = errandIndex; }
        Vector3 goal = e.where;
        // The first node and a goal with no route are approached as a plain jump move.
        LevelMap.Move how = LevelMap.Move.Jump;
        if (route != null && step < route.Count)
        {
            var n = route[step];
            goal = n.at;
            if (step > 0) how = map.HowTo(route[step - 1], n);
            onStep += dt;
            // A rope node is reached by holding any rope, wherever he is. Other nodes are reached
            // inside their span plus 1.2 on each side and within 2.2 of their height.
            bool here = n.rope
                ? knight.IsSwinging
                : p.x > n.left - 1.2f && p.x < n.right + 1.2f && Mathf.Abs(p.y - n.at.y) < 2.2f;
            if (here) { step++; onStep = 0f; }
            else if (onStep > 8f) { route = null; noRouteFor = -1; }
        }

        Drive(p, goal, how);
        if (runTime > runLimit) Finish("süre doldu");
    }

    private void Next()
    {
        errandIndex++;
        onGoal = 0f; closest = float.MaxValue; sinceCloser = 0f;
        route = null; step = 0; onStep = 0f;
    }

    private void PlanRoute(Vector3 from, Vector3 to)
    {
        route = map.Route(map.Nearest(from), map.Nearest(to));
        step = 0; onStep = 0f;
        if (route == null) { noRoute++; return; }
        // The node it is already standing beside is where it is, not where it is going.
        if (route.Count > 1 && Vector3.Distance(from, route[0].at) < 2.5f) step = 1;
    }

    // ------------------------------------------------------------------ how to play

    private void Drive(Vector3 p, Vector3 goal, LevelMap.Move how)
    {
        // Shaking off: a few seconds of running one way and jumping, whatever the script
        // wants, to get him clear of the spot he keeps failing at.
        if (runTime < shakeUntil)
        {
            TouchInput.Horizontal = shakeDir;
            TouchInput.SprintHeld = true;
            // A shake that only walks comes straight back on him. Leaving the ground is the point.
            if (knight.IsGrounded && stillFor > 0.2f) { TouchInput.PressJump(); TouchInput.JumpHeld = true; }
            else TouchInput.JumpHeld = false;
            // On a rope during a shake, jumping lets go at once.
            if (knight.IsSwinging) TouchInput.PressJump();
            return;
        }

        // On a rope, letting go is how these levels want the crossing written. Which way it
        // is carrying him is worked out from his own movement since the last frame.
        if (knight.IsSwinging)
        {
            // This is movement since the last frame. swingLastX is reset on every frame off the
            // rope, so the first frame on it measures from where he left the ground.
            float vx = p.x - swingLastX;
            swingLastX = p.x;
            swinging += Time.deltaTime;
            int pushing = Mathf.Abs(vx) < 0.001f ? 0 : (vx > 0f ? 1 : -1);
            float toGoal = goal.x - p.x;
            TouchInput.Horizontal = pushing != 0 ? pushing : Mathf.Sign(toGoal);
            TouchInput.SprintHeld = false;
            // After ropePatience he lets go whichever way he is moving.
            if (swinging > ropePatience) { TouchInput.PressJump(); return; }   // held out to here - off, and the ground is his
            if (pushing == 0 && swinging > 0.4f) TouchInput.Horizontal = Mathf.Sign(toGoal);
            // Pumping: it pushes the way he is already going, and lets go on the way up
            // when that is the way he is aiming.
            if (pushing != 0 && toGoal > 0f == pushing > 0 && knight.VerticalVelocity > 0.5f)
                TouchInput.PressJump();
            return;
        }
        swinging = 0f;
        swingLastX = p.x;

        float dx = goal.x - p.x;
        float dy = goal.y - p.y;
        // From how high he can actually JUMP, air jumps included.
        bool needsJump = dy > canRise + 0.5f;

        // Nowhere left to go but down, and nothing below pulling him there: the thing being
        // sought is below a floor he is not on, and standing still on the right x cannot say
        // that. This is the level asking him to drop through, so he walks to the nearest gap.
        if (dy < -2f && Mathf.Abs(dx) < 2f && knight.IsGrounded && sinceCloser > 1.5f)
        {
            // Edge returns zero when there is no gap nearby, and dx is then left pointing at the
            // goal.
            float side = Edge(p, dx >= 0f ? 1 : -1);
            if (Mathf.Abs(side) > 0.01f) dx = side;
        }

        // Within 0.4 of the goal he stops, rather than twitching back and forth over it.
        int dir = Mathf.Abs(dx) < 0.4f ? 0 : (dx > 0f ? 1 : -1);
        TouchInput.Horizontal = dir;
        // Sprint only with more than 4 units still to go.
        TouchInput.SprintHeld = sprint && Mathf.Abs(dx) > 4f;
        bool goingDown = dy < -1.5f;

        // A pillar in front asks for a jump, whatever the next node wants.
        bool wall = dir != 0 && Physics.Raycast(p + Vector3.up * 0.6f, Vector3.right * dir, 0.9f,
                                                PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
        // Walking off an edge where nothing is below is never what a script wants - unless
        // the goal is well below him, or he jumps away from exactly the drop he was walking towards.
        bool gapAhead = dir != 0 && !Physics.Raycast(p + new Vector3(1.2f * dir, 0.5f, 0f), Vector3.down, 3f,
                                                     PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
        // A goal up within his jump is jumped at, not walked under.
        bool getClear = dy > 1f && !needsJump;
        // Standing still where he should be moving is a reason to jump too.
        bool stuck = stillFor > 0.3f;
        // Before a rope move he jumps once within 3.5 of it, so he can catch it in the air.
        if (how == LevelMap.Move.Rope && knight.IsGrounded && Mathf.Abs(dx) < 3.5f) { TouchInput.PressJump(); TouchInput.JumpHeld = true; }
        else if ((wall || (gapAhead && !goingDown) || getClear || stuck) && knight.IsGrounded) { TouchInput.PressJump(); TouchInput.JumpHeld = true; }
        else TouchInput.JumpHeld = wall || getClear;                       // holding climbs further than tapping
        // Held the whole way up, instead of stalling on the lip.
        if (getClear && !knight.IsGrounded && knight.VerticalVelocity > 0f) TouchInput.JumpHeld = true;
        // At the top of the jump with the lip not yet cleared, an air jump carries him over.
        if (getClear && !knight.IsGrounded && knight.VerticalVelocity <= 0.2f && knight.VerticalVelocity > -3f) TouchInput.PressJump();
        // Falling with a wall in front or a goal above is what an air jump is for.
        if (!knight.IsGrounded && knight.VerticalVelocity < 0f && (getClear || wall)) TouchInput.PressJump();

        // A crowd gets the spell, not the sword.
        if (fight && CrystalSpell.Ready && Around(p) >= crowd)
        {
            TouchInput.PressSpell();
            spells++;
            Note($"kristal büyüsü ({Around(p)} düşman)", p);
            return;
        }
        if (fight && Ahead(p, dir)) TouchInput.PressAttack();
    }

    /// <summary>How many living enemies are within reach around him, each counted once
    /// however many colliders it has.</summary>
    private int Around(Vector3 p)
    {
        int layer = LayerMask.NameToLayer("Enemy");
        // Enemies with several colliders are counted once through their Health.
        var seen = new HashSet<Health>();
        foreach (var c in Physics.OverlapSphere(p + Vector3.up, crowdRange, 1 << layer, QueryTriggerInteraction.Collide))
        {
            var h = c.GetComponentInParent<Health>();
            if (h != null && !h.IsDead) seen.Add(h);
        }
        return seen.Count;
    }

    /// <summary>The nearest gap in the floor, preferring this direction, as a dx he can step -
    /// out past the edge so he drops through it rather than stopping on the lip. Zero if
    /// there is none within reach.</summary>
    private float Edge(Vector3 p, int prefer)
    {
        // It checks every 0.5 from 0.8 to 6.8, ahead first and then behind at the same distance.
        // With no floor 1.3 ahead, it returns 1.9 that way.
        for (float d = 0.8f; d < 7f; d += 0.5f)
            if (!Under(p, d * prefer)) return (d + 0.6f) * prefer;
            else if (!Under(p, -d * prefer)) return -(d + 0.6f) * prefer;
        return 0f;
    }

    private bool Under(Vector3 p, float dx)
    {
        return Physics.Raycast(p + new Vector3(dx, 0.4f, 0f), Vector3.down, 2.5f,
                               PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    private bool Ahead(Vector3 p, int dir)
    {
        int layer = LayerMask.NameToLayer("Enemy");
        // The box is centred one unit ahead, or to the right when he is standing still. It is 2.4
        // wide and 2.8 tall.
        return Physics.OverlapBox(p + new Vector3(dir == 0 ? 1 : dir, 0.9f, 0f),
                                  new Vector3(1.2f, 1.4f, 1f), Quaternion.identity,
                                  1 << layer, QueryTriggerInteraction.Collide).Length > 0;
    }

    // ------------------------------------------------------------------ log

    private void Note(string what, Vector3 where)
    {
        log.Add($"{runTime,7:0.0}s  x={where.x,7:0.0}  y={where.y,6:0.0}   {what}");
    }

    private void Finish(string why)
    {
        // The knight may already be gone when this runs from OnDestroy.
        Note("bitti: " + why, knight != null ? knight.transform.position : Vector3.zero);
        var sb = new StringBuilder();
        sb.AppendLine($"[Bot] {SceneManager.GetActiveScene().name}: {errands.Count} işten {reached} tamam, {missed} ulaşılmadı, {deaths} ölüm, {runTime:0}s.");
        sb.AppendLine($"      {spells} kez kristal büyüsü, {noRoute} kez hiç yol bulunamadı.");
        sb.AppendLine($"      balta: {(WeaponUpgrade.HasAxe ? "alındı" : "ALINMADI")} | anahtar: {(PlayerInventory.HasKey ? "alındı" : "ALINMADI")}");
        foreach (var l in log) sb.AppendLine("      " + l);
        Debug.Log(sb.ToString());
        Running = false;
        TouchInput.Clear();
        // Disabling stops Update, so nothing is driven after the report.
        enabled = false;
    }
}
