/*
 * Makes a burst of crystal shards as one mesh renderer with no script moving it. Spawn places a
 * GameObject at the origin and gives it a mesh with count copies of one small octahedron. It
 * passes spawn time, life, speed, size and a random seed through a property block, and the mesh
 * carries per-shard values in UV channel 1 for the material to work with. GetMesh builds each
 * shard count once and caches it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CrystalShardCloud
{
    static readonly Dictionary<int, Mesh> meshes = new Dictionary<int, Mesh>();
    static readonly int SpawnTimeId = Shader.PropertyToID("_SpawnTime");
    static readonly int LifeId = Shader.PropertyToID("_Life");
    static readonly int SpeedId = Shader.PropertyToID("_Speed");
    static readonly int SizeId = Shader.PropertyToID("_Size");
    static readonly int SeedId = Shader.PropertyToID("_Seed");

    public static GameObject Spawn(Vector3 origin, Material material, int count, float speed,
        float life, float size)
    {
        var root = new GameObject("CrystalShards") { transform = { position = origin } };
        root.AddComponent<MeshFilter>().sharedMesh = GetMesh(count);
        var renderer = root.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

        // A property block holds these values per renderer, so bursts sharing one material keep
        // their own spawn time and seed.
        var block = new MaterialPropertyBlock();
        block.SetFloat(SpawnTimeId, Time.timeSinceLevelLoad);
        block.SetFloat(LifeId, life);
        block.SetFloat(SpeedId, speed);
        block.SetFloat(SizeId, size);
        block.SetFloat(SeedId, Random.value * 100f);
        renderer.SetPropertyBlock(block);
        // With life 0.8 the object is removed at 0.9 seconds.
        Object.Destroy(root, life + 0.1f);
        return root;
    }

    static Mesh GetMesh(int count)
    {
        // Counts of zero or below become one shard. A destroyed cached mesh fails the null check
        // and is rebuilt.
        count = Mathf.Max(1, count);
        if (meshes.TryGetValue(count, out var cached) && cached != null) return cached;

        var points = new[]
        {
            new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f),
            new Vector3(0f, 1.4f, 0f), new Vector3(0f, -1.4f, 0f),
            new Vector3(0f, 0f, 0.7f), new Vector3(0f, 0f, -0.7f)
        };
        var faces = new[]
        {
            new[] { 2, 0, 4 }, new[] { 2, 4, 1 }, new[] { 2, 1, 5 }, new[] { 2, 5, 0 },
            new[] { 3, 4, 0 }, new[] { 3, 1, 4 }, new[] { 3, 5, 1 }, new[] { 3, 0, 5 }
        };

        var vertices = new List<Vector3>(count * faces.Length * 3);
        var normals = new List<Vector3>(vertices.Capacity);
        var random = new List<Vector4>(vertices.Capacity);
        var indices = new List<int>(vertices.Capacity);
        // The fixed seed makes a given count always produce the same per-shard values; bursts
        // differ only through _Seed.
        var rng = new System.Random(1234);
        for (int shard = 0; shard < count; shard++)
        {
            // x is the shard's index as a fraction, so shard 3 of 12 gives 0.25. The rest are
            // random, and all 24 vertices of the shard share it.
            var rnd = new Vector4(shard / (float)count, (float)rng.NextDouble(),
                (float)rng.NextDouble(), (float)rng.NextDouble());
            foreach (var face in faces)
            {
                var a = points[face[0]]; var b = points[face[1]]; var c = points[face[2]];
                var normal = Vector3.Cross(b - a, c - a).normalized;
                int start = vertices.Count;
                // Vertices are not shared between faces, so each face keeps its own flat normal.
                vertices.Add(a); vertices.Add(b); vertices.Add(c);
                normals.Add(normal); normals.Add(normal); normals.Add(normal);
                random.Add(rnd); random.Add(rnd); random.Add(rnd);
                indices.Add(start); indices.Add(start + 1); indices.Add(start + 2);
            }
        }

        var mesh = new Mesh { name = "CrystalShards_" + count };
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(1, random);
        mesh.SetTriangles(indices, 0);
        // These hand-set bounds are a 40-unit box, far wider than the 1.4-unit shard, so culling
        // does not go by the shard's own small extent.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 40f);
        // Passing true frees the CPU copy, so this cached mesh can no longer be read or edited
        // from script.
        mesh.UploadMeshData(true);
        meshes[count] = mesh;
        return mesh;
    }
}
