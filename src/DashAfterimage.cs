using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ghosts left behind while something moves fast: a flat, additive shape where the
/// body just was, each one fading out over a few hundredths of a second.
///
/// The copy is made at that moment rather than replaying an animation. A new clip
/// would put the live soldier back into its clean attack pose for a frame, which is
/// the one flash this effect must not have.
///
/// Baked meshes belong to their ghost and are freed with it.
/// </summary>
public class DashAfterimage : MonoBehaviour
{
    [Tooltip("Must be a project asset so the shader survives build stripping.")]
    public Material ghostMaterial;

    public float interval = 0.035f;
    public float life = 0.3f;
    public Color tint = new Color(0.55f, 0.85f, 1f, 0.6f);

    SkinnedMeshRenderer[] skins;
    MeshRenderer[] rigid;
    bool emitting;
    float nextAt;

    /// <summary>
    /// Written through a property block, so every ghost shares the one material without instancing
    /// it.
    /// </summary>
    static readonly int ColorId = Shader.PropertyToID("_BaseColor");

    void Awake()
    {
        skins = GetComponentsInChildren<SkinnedMeshRenderer>();
        // This also picks up the renderers of any ghost parented under the body, so ghosts must
        // stay unparented, as Spawn makes them.
        rigid = GetComponentsInChildren<MeshRenderer>();

        if (ghostMaterial == null)
        {
            Shader shader = Shader.Find("Platformer/DashGhost");
            if (shader != null) ghostMaterial = new Material(shader);
        }
    }

    public void SetEmitting(bool on)
    {
        // Switching on means the first one goes out straight away.
        if (on && !emitting) nextAt = 0f;
        emitting = on;
    }

    void Update()
    {
        if (!emitting || ghostMaterial == null) return;
        // Unscaled time keeps ghosts appearing at the same rate during hit stop or slow motion; at
        // 0.035 that is about 28 per second.
        if (Time.unscaledTime < nextAt) return;
        nextAt = Time.unscaledTime + interval;

        Spawn();
    }

    /// <summary>
    /// One ghost now, with the tint, life and drift the caller picks.
    /// </summary>
    public Ghost SpawnGhost(Color ghostTint, float ghostLife, Vector3 drift)
    {
        Ghost ghost = Spawn();
        if (ghost != null)
        {
            ghost.tint = ghostTint;
            ghost.life = ghostLife;
            ghost.drift = drift;
        }
        return ghost;
    }

    /// <summary>
    /// Copies every visible mesh renderer of the body as it stands this instant.
    /// </summary>
    Ghost Spawn()
    {
        if (ghostMaterial == null) return null;

        GameObject go = new GameObject("DashGhost");
        go.transform.position = transform.position;

        Ghost ghost = go.AddComponent<Ghost>();
        ghost.life = life;
        ghost.tint = tint;

        foreach (SkinnedMeshRenderer source in skins)
        {
            if (source == null || !source.enabled) continue;

            // Already posed this frame; parented by hand because bones move on their own.
            Mesh frozen = new Mesh();
            // The baked mesh is new per ghost and owned by it; freed in Ghost.OnDestroy, otherwise
            // each one leaks.
            source.BakeMesh(frozen, true);
            AddPart(go.transform, frozen, source.transform.position, source.transform.rotation, Vector3.one, owned: true);
        }

        foreach (MeshRenderer source in rigid)
        {
            if (source == null || !source.enabled) continue;
            MeshFilter mf = source.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) continue;

            // Rigid parts share the source mesh, so they are not owned and must never be destroyed
            // with the ghost.
            AddPart(go.transform, mf.sharedMesh, source.transform.position, source.transform.rotation,
                    source.transform.lossyScale, owned: false);
        }

        return ghost;
    }

    void AddPart(Transform parent, Mesh mesh, Vector3 pos, Quaternion rot, Vector3 scale, bool owned)
    {
        GameObject part = new GameObject("part");
        part.transform.SetParent(parent, false);
        part.transform.SetPositionAndRotation(pos, rot);
        part.transform.localScale = scale;

        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer mr = part.AddComponent<MeshRenderer>();
        mr.sharedMaterial = ghostMaterial;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;

        // Called before the ghost's Start, so the owned list is complete by its first Update.
        if (owned) parent.GetComponent<Ghost>().ownedMeshes.Add(mesh);
    }

    /// <summary>
    /// Ages, and fades the tint by writing colour into a property block - which is
    /// why the shader reads _BaseColor instead of the conventional "_Color".
    /// </summary>
    public class Ghost : MonoBehaviour
    {
        public float life = 0.3f;
        public Color tint = Color.white;
        public Vector3 drift;

        public readonly List<Mesh> ownedMeshes = new List<Mesh>();

        float born;
        Renderer[] renderers;
        MaterialPropertyBlock block;

        void Start()
        {
            born = Time.unscaledTime;
            renderers = GetComponentsInChildren<Renderer>();
            block = new MaterialPropertyBlock();
        }

        void Update()
        {
            // life is floored at 0.01 so a zero life neither divides by zero nor lingers; age runs
            // 0 to 1 and the alpha falls linearly with it.
            float age = (Time.unscaledTime - born) / Mathf.Max(0.01f, life);
            if (age >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Unscaled like the age, so a drifting soul keeps rising through a slowed time scale.
            transform.position += drift * Time.unscaledDeltaTime;

            Color now = tint;
            now.a *= 1f - age;
            foreach (Renderer r in renderers)
            {
                r.GetPropertyBlock(block);
                block.SetColor(ColorId, now);
                r.SetPropertyBlock(block);
            }
        }

        void OnDestroy()
        {
            foreach (Mesh m in ownedMeshes)
                if (m != null) Destroy(m);
        }
    }
}
