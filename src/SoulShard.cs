using UnityEngine;

/// <summary>
/// Souls torn out of a body: small glowing shards that burst out, then turn and fly into
/// the knight, and go out as they reach him.
///
/// A sight only. Whatever the kill or pickup pays is paid where it happens, so the shards
/// carry nothing and a shard that never arrives costs nothing.
/// </summary>
public static class SoulShard
{
    static readonly int CoreColorId = Shader.PropertyToID("_CoreColor");
    static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    static Material material;

    /// <summary>
    /// Bursts count shards of world size size out of at, tinted tint, and sends them to the
    /// knight.
    /// </summary>
    public static void Spawn(Vector3 at, int count, Color tint, float size)
    {
        // Found once per burst; without a knight the shards only burst and go out.
        var knight = Object.FindAnyObjectByType<PlayerController>();
        Transform target = knight != null ? knight.transform : null;

        for (int i = 0; i < count; i++)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "SoulShard";
            // A shard is only seen: no collider to snag him or the probes.
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.position = at;
            go.transform.localScale = Vector3.one * size;

            var r = go.GetComponent<Renderer>();
            // One material for every shard; the tint goes through a property block.
            r.sharedMaterial = ShardMaterial();
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var block = new MaterialPropertyBlock();
            block.SetColor(CoreColorId, tint);
            block.SetColor(BaseColorId, tint);
            block.SetFloat("_InstSeed", Random.value * 10f);
            r.SetPropertyBlock(block);

            // Out in every direction across the picture, a little more up than down.
            Vector3 dir = Random.insideUnitSphere;
            dir.z *= 0.2f;
            dir.y += 0.4f;
            var flight = go.AddComponent<Flight>();
            flight.target = target;
            flight.velocity = dir.normalized * Random.Range(3f, 6f);
        }
    }

    static Material ShardMaterial()
    {
        // Built once and shared; the soul shader, with a plain unlit one as the fallback.
        if (material != null) return material;
        var soul = Shader.Find("Platformer/Soul");
        material = soul != null
            ? new Material(soul) { name = "M_SoulShard" }
            : new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = "M_SoulShard" };
        if (soul != null) material.enableInstancing = true;
        if (material.HasProperty("_EdgeColor")) material.SetColor("_EdgeColor", new Color(1f, 1f, 1f, 1f));
        if (material.HasProperty("_Intensity")) material.SetFloat("_Intensity", 2f);
        if (material.HasProperty("_Rise")) material.SetFloat("_Rise", 0f);   // they fly, they do not climb
        return material;
    }

    /// <summary>One shard's flight: out, then into the knight's chest.</summary>
    public class Flight : MonoBehaviour
    {
        public Transform target;
        public Vector3 velocity;

        [Tooltip("Seconds spent bursting out before the shard turns for him.")]
        public float burstTime = 0.3f;
        [Tooltip("Seconds after which a shard still flying simply goes out.")]
        public float timeout = 3f;

        float age;
        float homingSpeed = 4f;

        void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (age >= timeout) { Destroy(gameObject); return; }

            if (age < burstTime)
            {
                // Thrown out and slowing, so the turn towards him reads.
                velocity *= Mathf.Exp(-4f * dt);
                transform.position += velocity * dt;
                return;
            }

            if (target == null) { Destroy(gameObject); return; }

            Vector3 chest = target.position + Vector3.up;
            Vector3 to = chest - transform.position;
            // Faster the longer it flies, so no shard trails behind a running knight for long.
            homingSpeed += 18f * dt;
            float step = homingSpeed * dt;
            // Arrived once this frame's step would reach him.
            if (to.magnitude <= Mathf.Max(step, 0.3f)) { Destroy(gameObject); return; }

            velocity = Vector3.Lerp(velocity, to.normalized * homingSpeed, 1f - Mathf.Exp(-8f * dt));
            transform.position += velocity * dt;
        }
    }
}
