// Stand-in for the Unity engine: Mesh and MeshFilter. Vertex data is kept and read back, bounds are
// computed from the vertices, normals can be recalculated. Headless; no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Color[] cols = new Color[0];
        readonly Vector4[][] uvs = new Vector4[8][];
        List<int[]> submeshes = new List<int[]> { new int[0] };

        internal MeshFilter instanceOwner; // set when a MeshFilter made this copy through .mesh

        public Mesh() { name = ""; }

        public Bounds bounds { get; set; }
        /// <summary>
        /// The index format is only stored; unlike Unity, no limit of 65535 vertices is enforced
        /// for UInt16.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public bool isReadable { get; private set; } = true;
        public int vertexCount => verts.Length;

        public int subMeshCount
        {
            get => submeshes.Count;
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (value >= 1 && submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
        }

        /// <summary>Setting vertices recalculates the bounds, as in Unity.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals
        {
            get => (Vector3[])norms.Clone();
            // Any length is accepted here; Unity rejects a normals array whose length differs from
            // vertexCount.
            set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])cols.Clone();
            set => cols = value == null ? new Color[0] : (Color[])value.Clone();
        }

        /// <summary>All submeshes' triangles in order; setting makes one submesh.</summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in submeshes) all.AddRange(s); return all.ToArray(); }
            // Indices are not checked against the vertex count, whereas Unity refuses triangles
            // that reference vertices out of range.
            set { submeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; RecalculateBounds(); }
        }

        public Vector2[] uv { get => GetUV2(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUVs(1, value); }

        Vector2[] GetUV2(int channel)
        {
            var src = uvs[channel] ?? new Vector4[0];
            var a = new Vector2[src.Length];
            for (int i = 0; i < a.Length; i++) a[i] = new Vector2(src[i].x, src[i].y);
            return a;
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored and every channel is emptied either way, unlike Unity, which
        /// keeps the vertex attribute layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            cols = new Color[0];
            for (int i = 0; i < uvs.Length; i++) uvs[i] = null;
            submeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        /// <summary>
        /// A no-op here; in Unity it hints that the mesh will be updated often.
        /// </summary>
        public void MarkDynamic() { }
        /// <summary>
        /// Only the flag changes: vertices and the other arrays still read back afterwards, while
        /// Unity frees the CPU copy so they can no longer be read.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(verts); }

        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;

        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh);
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            // A submesh index past the end grows subMeshCount here; Unity gives an error instead.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            submeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
            RecalculateBounds();
        }
        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();

        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, Vector2[] uvs) =>
            this.uvs[channel] = uvs == null ? null : Array.ConvertAll(uvs, u => new Vector4(u.x, u.y, 0f, 0f));
        public void SetUVs(int channel, Vector3[] uvs) =>
            this.uvs[channel] = uvs == null ? null : Array.ConvertAll(uvs, u => new Vector4(u.x, u.y, u.z, 0f));
        public void SetUVs(int channel, Vector4[] uvs) => this.uvs[channel] = uvs == null ? null : (Vector4[])uvs.Clone();
        public void GetUVs(int channel, List<Vector4> result) { result.Clear(); if (uvs[channel] != null) result.AddRange(uvs[channel]); }

        /// <summary>Bounds of the vertices (an empty box at the origin when there are none).</summary>
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (var v in verts)
            {
                if (v.x < minX) minX = v.x; if (v.y < minY) minY = v.y; if (v.z < minZ) minZ = v.z;
                if (v.x > maxX) maxX = v.x; if (v.y > maxY) maxY = v.y; if (v.z > maxZ) maxZ = v.z;
            }
            bounds = RenderHooks.FromMinMax(minX, minY, minZ, maxX, maxY, maxZ);
        }

        /// <summary>Each vertex normal is the normalised sum of the face normals of the triangles using it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var tris in submeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= verts.Length || b >= verts.Length || c >= verts.Length) continue;
                    Vector3 e1 = RenderHooks.Sub(verts[b], verts[a]), e2 = RenderHooks.Sub(verts[c], verts[a]);
                    var f = RenderHooks.V(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                    n[a] = RenderHooks.Add(n[a], f); n[b] = RenderHooks.Add(n[b], f); n[c] = RenderHooks.Add(n[c], f);
                }
            for (int i = 0; i < n.Length; i++)
            {
                float len = MathF.Sqrt(RenderHooks.Dot(n[i], n[i]));
                n[i] = len > 1e-12f ? RenderHooks.Scale(n[i], 1f / len) : RenderHooks.V(0f, 0f, 0f);
            }
            norms = n;
        }

        /// <summary>A copy with the same data (used by MeshFilter.mesh and SkinnedMeshRenderer.BakeMesh).</summary>
        internal void CopyFrom(Mesh src)
        {
            verts = (Vector3[])src.verts.Clone();
            norms = (Vector3[])src.norms.Clone();
            cols = (Color[])src.cols.Clone();
            for (int i = 0; i < uvs.Length; i++) uvs[i] = src.uvs[i] == null ? null : (Vector4[])src.uvs[i].Clone();
            submeshes = src.submeshes.ConvertAll(s => (int[])s.Clone());
            bounds = src.bounds;
            indexFormat = src.indexFormat;
        }

        internal void ScaleVertices(Vector3 scale)
        {
            for (int i = 0; i < verts.Length; i++) verts[i] = RenderHooks.Mul(verts[i], scale);
            RecalculateBounds();
        }

        // ---- built-in primitive meshes, shared per type like Unity's ----
        static readonly Dictionary<string, Mesh> primitives = new Dictionary<string, Mesh>();

        /// <summary>The shared built-in mesh for a primitive type name ("Cube", "Sphere", "Cylinder", "Capsule",
        /// "Quad", "Plane"): a box with the primitive's extents (cube and sphere 1x1x1, cylinder and capsule
        /// 1x2x1, quad 1x1 in XY, plane 10x10 in XZ).</summary>
        internal static Mesh Primitive(string type)
        {
            if (primitives.TryGetValue(type, out var m) && m != null) return m;
            Vector3 size;
            switch (type)
            {
                case "Cylinder":
                case "Capsule": size = RenderHooks.V(1f, 2f, 1f); break;
                case "Quad": size = RenderHooks.V(1f, 1f, 0f); break;
                case "Plane": size = RenderHooks.V(10f, 0f, 10f); break;
                default: size = RenderHooks.V(1f, 1f, 1f); break;
            }
            // Unlike Unity's primitives, each is this 8-corner box without UVs, so faces share
            // corner vertices and RecalculateNormals averages them there instead of giving flat
            // face normals; Unity's cube has 24 vertices.
            m = Box(size);
            m.name = type;
            primitives[type] = m;
            return m;
        }

        static Mesh Box(Vector3 size)
        {
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = RenderHooks.V(size.x * ((i & 1) == 0 ? -0.5f : 0.5f), size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
                                     size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
            var m = new Mesh();
            m.vertices = v;
            m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
            m.RecalculateNormals();
            return m;
        }

        internal static void ResetPrimitives() => primitives.Clear();
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool assigned;

        /// <summary>The mesh asset shown. On a GameObject.CreatePrimitive object that was never assigned one,
        /// this is the shared built-in mesh of that primitive.</summary>
        public Mesh sharedMesh
        {
            get
            {
                if (!assigned)
                {
                    assigned = true;
                    string type = PrimitiveOf(gameObject);
                    if (type != null) shared = Mesh.Primitive(type);
                }
                return shared;
            }
            set { shared = value; assigned = true; }
        }

        /// <summary>This filter's own copy of its mesh, made on first use (as Unity does).</summary>
        public Mesh mesh
        {
            get
            {
                var s = sharedMesh;
                if (s != null && s.instanceOwner == this) return s;
                var copy = new Mesh { instanceOwner = this };
                if (s != null) { copy.CopyFrom(s); copy.name = s.name + " Instance"; }
                sharedMesh = copy;
                return copy;
            }
            set => sharedMesh = value;
        }

        // CreatePrimitive names the object after its type and gives it the matching collider; a filter not
        // yet assigned on such an object is taken to be the primitive's.
        internal static string PrimitiveOf(GameObject go)
        {
            if (go == null) return null;
            string collider = null;
            foreach (var c in go.GetComponents<Component>())
            {
                string n = c.GetType().Name;
                if (n == "BoxCollider" || n == "SphereCollider" || n == "CapsuleCollider" || n == "MeshCollider") { collider = n; break; }
            }
            switch (go.name)
            {
                case "Cube": return collider == "BoxCollider" ? "Cube" : null;
                case "Sphere": return collider == "SphereCollider" ? "Sphere" : null;
                case "Cylinder": return collider == "CapsuleCollider" ? "Cylinder" : null;
                case "Capsule": return collider == "CapsuleCollider" ? "Capsule" : null;
                case "Quad": return collider == "MeshCollider" ? "Quad" : null;
                case "Plane": return collider == "MeshCollider" ? "Plane" : null;
            }
            return null;
        }
    }
}
