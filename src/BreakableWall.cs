/*
 * Turns hits from the required Health into visible feedback, and its death into rubble. Awake
 * hooks OnHit to Damaged and Shatter to Died, and seeds the crack shader through a per-renderer
 * property block. While a sealing boss is alive, AllowDamage refuses blows and shakes the wall
 * with Shrug. Each accepted blow writes the lost-health fraction to _Damage, restarts Jolt and
 * sprays chips and dust. On death Shatter cuts the renderer bounds into a jittered grid of physics
 * cubes, flings them away from the last hit and destroys the wall. Every spawned piece carries a
 * Rubble that shrinks and removes it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// A wall that answers an attack instead of sitting there taking it. Every blow chips the surface and jolts it,
/// the crack shader's damage rises as health falls, and the last blow sends the whole thing off in a burst of
/// stone and dust. Built as geometry in code.
/// </summary>
[RequireComponent(typeof(Health))]
public class BreakableWall : MonoBehaviour, IDamageGate
{
    /// <summary>
    /// When empty, BuildHint returns early, hint stays null and Update does nothing.
    /// </summary>
    [Header("Telling him it can be broken")]
    [Tooltip("Words that float over it as he comes near. Leave empty and the wall keeps its secret - which is what a hidden room wants, and what the way on does not.")]
    public string hintText = "";
    /// <summary>
    /// Compared with the full 3D distance between the player and the wall's pivot.
    /// </summary>
    [Tooltip("How close he must be for the words to fade up.")]
    public float noticeRange = 5f;

    /// <summary>
    /// Pieces per axis are the bounds size over this, rounded and at least one: a 2.2-wide wall
    /// gives 4 columns.
    /// </summary>
    [Tooltip("Rough size of a piece when it shatters, in world units.")]
    public float chunkSize = 0.55f;
    /// <summary>
    /// Each rubble piece lives this long times a random 0.85 to 1.15.
    /// </summary>
    public float chunkLife = 3.5f;
    /// <summary>
    /// The impulse is also multiplied by each piece's mass, so launch speed does not depend on
    /// piece size.
    /// </summary>
    public float burstForce = 2.6f;
    /// <summary>
    /// A Boss with no Health component counts as dead, so the wall opens.
    /// </summary>
    [Tooltip("While this boss is alive the wall shrugs every blow off. Leave empty for an ordinary wall.")]
    public Boss sealedUntilDead;

    /// <summary>
    /// When null, the built-in LegacyRuntime font is used.
    /// </summary>
    public Font hintFont;

    Health health;
    /// <summary>
    /// May be null; shader writes are then skipped and bounds fall back to the transform's position
    /// and scale.
    /// </summary>
    Renderer rend;
    Text hint;
    Transform hintRoot, player;

    static readonly int DamageId = Shader.PropertyToID("_Damage");
    static readonly int SeedId = Shader.PropertyToID("_Seed");
    /// <summary>
    /// Read back before each write so other values already on the renderer survive.
    /// </summary>
    MaterialPropertyBlock block;
    /// <summary>
    /// Source of the most recent blow, read by Jolt and Shatter; Vector3.zero until a first hit
    /// arrives.
    /// </summary>
    Vector3 hitFrom;
    Coroutine jolt;
    /// <summary>
    /// Where the running jolt started, so a restart can put the wall back before shaking again.
    /// </summary>
    Vector3 joltHome;
    Coroutine shrug;
    Vector3 shrugHome;
    /// <summary>
    /// Created once and shared by every wall's rubble.
    /// </summary>
    static PhysicsMaterial stone;
    // All the rubble is one grey smudge, so one material serves every puff.
    static Material dust;

    void Awake()
    {
        health = GetComponent<Health>();
        health.Died += Shatter;
        health.Damaged += OnHit;
        rend = GetComponent<Renderer>();
        block = new MaterialPropertyBlock();
        if (rend != null)
        {
            rend.GetPropertyBlock(block);
            // A position-derived seed in [0, 10) so walls in different places crack differently: x
            // = 10, y = 0 gives 3.7.
            block.SetFloat(SeedId, Mathf.Repeat(transform.position.x * 0.37f + transform.position.y * 0.11f, 10f));
            block.SetFloat(DamageId, 0f);
            rend.SetPropertyBlock(block);
        }
        if (stone == null)
        {
            stone = new PhysicsMaterial("Stone") { bounciness = 0.12f, dynamicFriction = 0.7f, staticFriction = 0.8f, bounceCombine = PhysicsMaterialCombine.Average };
        }
        BuildHint();
    }

    void BuildHint()
    {
        if (string.IsNullOrEmpty(hintText)) return;
        // May find nothing yet; Update keeps retrying.
        PlayerController pc = FindAnyObjectByType<PlayerController>();
        player = pc != null ? pc.transform : null;
        GameObject go = new GameObject("Hint", typeof(Canvas));
        go.transform.SetParent(transform, false);
        // Above the wall, facing the way he comes, counter-scaled against the wall's own scale.
        Vector3 s = transform.localScale;
        // Dividing by the wall's scale cancels it, so the hint sits 2.4 world units up and 0.8
        // toward negative z; Max avoids dividing by zero.
        go.transform.localPosition = new Vector3(0f, 2.4f / Mathf.Max(0.01f, s.y), -0.8f / Mathf.Max(0.01f, s.z));
        go.transform.localRotation = Quaternion.identity;
        Canvas canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(600f, 120f);
        // A 600 by 120 canvas at 0.006 covers about 3.6 by 0.72 world units.
        rt.localScale = new Vector3(0.006f / Mathf.Max(0.01f, s.x), 0.006f / Mathf.Max(0.01f, s.y), 0.006f / Mathf.Max(0.01f, s.z));
        GameObject text = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        text.transform.SetParent(go.transform, false);
        RectTransform trect = (RectTransform)text.transform;
        trect.anchorMin = Vector2.zero;
        trect.anchorMax = Vector2.one;
        trect.offsetMin = Vector2.zero;
        trect.offsetMax = Vector2.zero;
        hint = text.GetComponent<Text>();
        hint.font = hintFont != null ? hintFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        hint.fontSize = 64;
        hint.fontStyle = FontStyle.Bold;
        hint.alignment = TextAnchor.MiddleCenter;
        hint.text = hintText;
        // Starts fully transparent; Update fades it in and out.
        hint.color = new Color(0.75f, 0.9f, 1f, 0f);
        Outline edge = text.AddComponent<Outline>();
        edge.effectColor = new Color(0f, 0f, 0f, 0.9f);
        edge.effectDistance = new Vector2(2.5f, -2.5f);
        hintRoot = go.transform;
    }

    void Update()
    {
        // The player may not exist yet when the wall wakes, so keep looking until he does.
        if (hint == null) return;
        if (player == null)
        {
            PlayerController pc = FindAnyObjectByType<PlayerController>();
            if (pc == null) return;
            player = pc.transform;
        }
        bool near = Vector3.Distance(player.position, transform.position) <= noticeRange;
        Color c = hint.color;
        // Alpha moves 3 per second, so a full fade takes about a third of a second.
        c.a = Mathf.MoveTowards(c.a, near ? 1f : 0f, Time.deltaTime * 3f);
        hint.color = c;
    }

    void OnDestroy()
    {
        if (health != null)
        {
            // Unhooks so Health no longer calls into a destroyed wall.
            health.Died -= Shatter;
            health.Damaged -= OnHit;
        }
    }

    public bool AllowDamage(Vector3 source, bool heavy)
    {
        // An unsealed wall takes every blow.
        if (sealedUntilDead == null) return true;
        Health h = sealedUntilDead.GetComponent<Health>();
        bool open = h == null || h.IsDead;
        // A blow the wall keeps says so: a little jolt, so the player learns what the lock is before reaching for
        // the boss rather than swinging at stone that will not move.
        if (!open)
        {
            // Put the wall back at the old shrug's start before starting again, or the offset
            // would become the new home.
            if (shrug != null) { StopCoroutine(shrug); transform.position = shrugHome; }
            shrug = StartCoroutine(Shrug());
        }
        return open;
    }

    /// <summary>
    /// Shrug does not stop a running jolt; a blow while it shrugs starts it again from home, not
    /// from the mid-shake position.
    /// </summary>
    IEnumerator Shrug()
    {
        Vector3 home = shrugHome = transform.position;
        // 120 rad/s over 0.12 s is about 2.3 side-to-side swings of 0.04 units.
        for (float t = 0f; t < 0.12f; t += Time.deltaTime)
        {
            transform.position = home + new Vector3(Mathf.Sin(t * 120f) * 0.04f, 0f, 0f);
            yield return null;
        }
        transform.position = home;
        shrug = null;
    }

    void OnHit(float amount, Vector3 source)
    {
        // Recorded before the death check so Shatter knows where the finishing blow came from.
        hitFrom = source;
        if (health.IsDead) return;
        // Fraction of health lost: 25 of 100 left gives 0.75. Max keeps a zero maxHealth from
        // dividing by zero.
        float damage = 1f - health.Current / Mathf.Max(1f, health.maxHealth);
        if (rend != null) { rend.GetPropertyBlock(block); block.SetFloat(DamageId, damage); rend.SetPropertyBlock(block); }
        // A new blow restarts the jolt rather than stacking a second one, from home: one taken
        // from a mid-jolt position would leave the wall offset.
        if (jolt != null) { StopCoroutine(jolt); transform.position = joltHome; }
        jolt = StartCoroutine(Jolt());
        Chips(source, 5, 0.7f);
        Dust(transform.position + Vector3.up * Random.Range(0.3f, 1.2f), 6, 0.6f);
        GameAudio.SwordHit();
    }

    IEnumerator Jolt()
    {
        Vector3 home = joltHome = transform.position;
        // A blow from the left, or from exactly level, pushes the wall toward +x.
        float away = hitFrom.x <= home.x ? 1f : -1f;
        for (float t = 0f; t < 0.2f; t += Time.deltaTime)
        {
            float a = t / 0.2f;
            // Half a sine wave: out to 0.05 units and back over 0.2 s.
            transform.position = home + new Vector3(away * Mathf.Sin(a * Mathf.PI) * 0.05f, 0f, 0f);
            yield return null;
        }
        transform.position = home;
        jolt = null;
    }

    void Shatter()
    {
        if (jolt != null) StopCoroutine(jolt);
        // Without a renderer, the transform's scale around its position stands in for the bounds.
        Bounds b = rend != null ? rend.bounds : new Bounds(transform.position, transform.localScale);
        Material source = rend != null ? rend.sharedMaterial : null;
        // Each piece starts from the wall's own property block, then shows full damage with a seed of its own.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        if (rend != null) rend.GetPropertyBlock(block);
        int debris = LayerMask.NameToLayer("Debris");
        // Falls back to the built-in Ignore Raycast layer when no Debris layer exists.
        if (debris < 0) debris = LayerMask.NameToLayer("Ignore Raycast");

        int nx = Mathf.Max(1, Mathf.RoundToInt(b.size.x / chunkSize));
        int ny = Mathf.Max(1, Mathf.RoundToInt(b.size.y / chunkSize));
        int nz = Mathf.Max(1, Mathf.RoundToInt(b.size.z / chunkSize));
        // Each array holds n + 1 cut positions, so piece i spans cuts i to i + 1.
        float[] xs = Splits(b.min.x, b.max.x, nx);
        float[] ys = Splits(b.min.y, b.max.y, ny);
        float[] zs = Splits(b.min.z, b.max.z, nz);
        float awayDir = hitFrom.x <= b.center.x ? 1f : -1f;

        for (int xi = 0; xi < nx; xi++)
        for (int yi = 0; yi < ny; yi++)
        for (int zi = 0; zi < nz; zi++)
        {
            Vector3 lo = new Vector3(xs[xi], ys[yi], zs[zi]);
            Vector3 hi = new Vector3(xs[xi + 1], ys[yi + 1], zs[zi + 1]);
            Vector3 size = hi - lo;
            Vector3 center = (lo + hi) * 0.5f;

            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Rubble";
            go.layer = debris;
            go.transform.position = center;
            // Shrunk to 86 to 98 percent so neighbouring pieces start with small gaps.
            go.transform.localScale = size * Random.Range(0.86f, 0.98f);
            go.transform.rotation = Quaternion.Euler(Random.Range(-6f, 6f), Random.Range(-6f, 6f), Random.Range(-6f, 6f));
            Renderer r = go.GetComponent<Renderer>();
            if (source != null) r.sharedMaterial = source;
            r.SetPropertyBlock(block);
            // Copies the wall's block, then overrides damage to full and gives this piece its own
            // seed.
            MaterialPropertyBlock owned = new MaterialPropertyBlock();
            r.GetPropertyBlock(owned);
            owned.SetFloat(DamageId, 1f);
            owned.SetFloat(SeedId, Random.value * 10f);
            r.SetPropertyBlock(owned);
            go.GetComponent<Collider>().sharedMaterial = stone;

            Rigidbody rb = go.AddComponent<Rigidbody>();
            // Mass is volume times 2.5, at least 0.1.
            rb.mass = Mathf.Max(0.1f, size.x * size.y * size.z * 2.5f);
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            // Pieces nearer the blow fly harder; all of them get pushed the way the swing went.
            float near = 1f - Mathf.Clamp01(Vector3.Distance(center, hitFrom) / (b.size.magnitude + 0.1f));
            // Outward from the wall's centre, tilted toward negative z.
            Vector3 away = center - b.center; away.z -= 0.6f; away.Normalize();
            Vector3 push = (away * 0.6f + Vector3.right * awayDir * (0.6f + near * 1.2f) + Vector3.up * Random.Range(0.3f, 0.9f)) * burstForce * rb.mass;
            rb.AddForce(push, ForceMode.Impulse);
            rb.AddTorque(Random.insideUnitSphere * rb.mass * 3f, ForceMode.Impulse);
            Rubble rubble = go.AddComponent<Rubble>(); rubble.life = chunkLife * Random.Range(0.85f, 1.15f);
        }

        Chips(hitFrom, 14, 1.4f);
        Dust(b.center, 22, 1.3f);
        GameAudio.Shatter();
        // The pieces are independent objects, so removing the wall leaves them flying.
        Destroy(gameObject);
    }

    /// <summary>
    /// Evenly spaced cuts from a to b with the end cuts exact. Each interior cut moves at most
    /// 0.2/n, less than half the 1/n gap, so cuts stay in order: n = 4 over 0 to 2 puts the second
    /// cut between 0.4 and 0.6.
    /// </summary>
    static float[] Splits(float a, float b, int n)
    {
        float[] s = new float[n + 1];
        for (int i = 0; i <= n; i++)
        {
            float t = i / (float)n;
            // Jittered interior cuts so the wall does not come apart on a grid.
            if (i > 0 && i < n) t += Random.Range(-0.2f, 0.2f) / n;
            s[i] = Mathf.Lerp(a, b, t);
        }
        return s;
    }

    void Chips(Vector3 at, int count, float strength)
    {
        Material source = rend != null ? rend.sharedMaterial : null;
        int debris = LayerMask.NameToLayer("Debris");
        if (debris < 0) debris = LayerMask.NameToLayer("Ignore Raycast");
        // The chips start from the point on the wall's bounds nearest the blow.
        Vector3 point = rend != null ? rend.bounds.ClosestPoint(at) : transform.position;
        float awayDir = at.x <= transform.position.x ? 1f : -1f;
        for (int i = 0; i < count; i++)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Chip";
            go.layer = debris;
            // Chips carry no collider, so they fall through everything until Rubble removes them.
            Destroy(go.GetComponent<Collider>());
            go.transform.position = point + Random.insideUnitSphere * 0.2f;
            go.transform.rotation = Random.rotation;
            float s = Random.Range(0.05f, 0.14f);
            go.transform.localScale = new Vector3(s, s * Random.Range(0.6f, 1.4f), s);
            if (source != null) go.GetComponent<Renderer>().sharedMaterial = source;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.mass = 0.02f; rb.linearDamping = 0.5f;
            // Sprayed back the way the blow came and up: the physical answer to the swing.
            rb.AddForce(new Vector3(-awayDir * Random.Range(0.2f, 1f), Random.Range(0.6f, 1.4f), Random.Range(-1f, -0.3f)).normalized * Random.Range(1.2f, 2.4f) * strength, ForceMode.Impulse);
            rb.AddTorque(Random.insideUnitSphere * 2f, ForceMode.Impulse);
            Rubble r = go.AddComponent<Rubble>(); r.life = Random.Range(0.5f, 1f);
        }
    }

    void Dust(Vector3 at, int count, float scale)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject puff = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            puff.name = "Dust";
            Destroy(puff.GetComponent<Collider>());
            puff.transform.position = at + Random.insideUnitSphere * 0.35f * scale;
            float s = Random.Range(0.15f, 0.4f) * scale;
            puff.transform.localScale = Vector3.one * s;
            Renderer r = puff.GetComponent<Renderer>();
            r.sharedMaterial = DustMaterial();
            r.shadowCastingMode = ShadowCastingMode.Off;
            Rigidbody rb = puff.AddComponent<Rigidbody>();
            // No gravity and heavy damping: puffs drift briefly and hang.
            rb.useGravity = false; rb.mass = 0.01f; rb.linearDamping = 2.5f;
            rb.AddForce((Random.insideUnitSphere + Vector3.back * 0.8f + Vector3.up * 0.3f) * 0.6f * scale, ForceMode.Impulse);
            Rubble rubble = puff.AddComponent<Rubble>(); rubble.life = Random.Range(0.7f, 1.3f);
        }
    }

    static Material DustMaterial()
    {
        // Built once and shared by every puff from every wall.
        if (dust != null) return dust;
        // Falls back to the URP Lit shader when the first is not found.
        Shader sh = Shader.Find("Platformer/DashGhost") ?? Shader.Find("Universal Render Pipeline/Lit");
        dust = new Material(sh) { name = "M_StoneDust" };
        if (dust.HasProperty("_BaseColor")) dust.SetColor("_BaseColor", new Color(0.55f, 0.5f, 0.45f, 0.5f));
        if (dust.HasProperty("_Body")) dust.SetFloat("_Body", 0.7f);
        return dust;
    }

    /// <summary>Debris: shrinks away near the end of its life, then is removed.</summary>
    public class Rubble : MonoBehaviour
    {
        public float life = 2f;
        float born;
        Vector3 scale;
        void Start() { born = Time.time; scale = transform.localScale; }
        void Update()
        {
            float a = (Time.time - born) / life;
            if (a >= 1f) { Destroy(gameObject); return; }
            // Full size until 60 percent of life, then shrinks linearly to nothing: with life 2,
            // at 1.6 s it is half size.
            if (a > 0.6f) transform.localScale = scale * (1f - (a - 0.6f) / 0.4f);
        }
    }
}
