// Stand-in for the Unity engine: Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer,
// ParticleSystemRenderer and their enums. Settings, materials and property blocks are kept; bounds are
// computed from the mesh (or line points) and the transform. Headless; no drawing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class Renderer : Component
    {
        Material[] mats;
        PropertyValues block; // replaced, never changed in place, so copies of this component cannot share edits

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        /// <summary>Material a new renderer of this kind starts with when none was assigned.</summary>
        internal virtual Material DefaultMaterial() => null;

        Material[] Mats
        {
            get
            {
                if (mats == null) { var d = DefaultMaterial(); mats = d != null ? new[] { d } : new Material[0]; }
                return mats;
            }
        }

        public Material sharedMaterial
        {
            get => Mats.Length > 0 ? Mats[0] : null;
            set
            {
                var m = (Material[])Mats.Clone();
                if (m.Length == 0) m = new Material[1];
                m[0] = value;
                mats = m;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>This renderer's own copy of its first material, made on first use (as Unity does).</summary>
        public Material material
        {
            get
            {
                var m = Mats;
                if (m.Length == 0 || m[0] == null) return null;
                m = (Material[])m.Clone();
                m[0] = Own(m[0]);
                mats = m;
                return m[0];
            }
            set => sharedMaterial = value;
        }

        /// <summary>This renderer's own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                var m = (Material[])Mats.Clone();
                for (int i = 0; i < m.Length; i++) if (m[i] != null) m[i] = Own(m[i]);
                mats = m;
                return (Material[])m.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(Material m)
        {
            if (m.instanceOwner == this) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            copy.instanceOwner = this;
            return copy;
        }

        public bool HasPropertyBlock() => block != null && block.Values.Count > 0;

        /// <summary>Copies the renderer's block values into properties (cleared first).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values = block != null ? block.Copy() : new PropertyValues();
        }

        /// <summary>Keeps a copy of the block's values; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties != null ? properties.values.Copy() : null;
        }

        /// <summary>World-space axis-aligned box: the mesh's bounds carried through the transform, or the
        /// transform's unit cube when there is no mesh.</summary>
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds()
        {
            var f = GetComponent<MeshFilter>();
            var mesh = f != null ? f.sharedMesh : null;
            return mesh != null ? RenderHooks.ToWorld(transform, mesh.bounds.center, mesh.bounds.size)
                                : RenderHooks.ToWorld(transform, RenderHooks.V(0f, 0f, 0f), RenderHooks.V(1f, 1f, 1f));
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds WorldBounds() => sharedMesh != null
            ? RenderHooks.ToWorld(transform, sharedMesh.bounds.center, sharedMesh.bounds.size)
            : RenderHooks.ToWorld(transform, RenderHooks.V(0f, 0f, 0f), RenderHooks.V(1f, 1f, 1f));

        /// <summary>Copies the current (unposed) mesh into mesh; with useScale the vertices take the transform's scale.</summary>
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) return;
            if (sharedMesh == null) { mesh.Clear(); return; }
            mesh.CopyFrom(sharedMesh);
            if (useScale) mesh.ScaleVertices(transform.lossyScale);
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { RenderHooks.V(0f, 0f, 0f), RenderHooks.V(0f, 0f, 1f) };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;

        public int positionCount
        {
            get => points.Length;
            set
            {
                var p = new Vector3[System.Math.Max(0, value)];
                System.Array.Copy(points, p, System.Math.Min(points.Length, p.Length));
                points = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            var p = (Vector3[])points.Clone();
            p[index] = position;
            points = p;
        }
        public Vector3 GetPosition(int index) => points[index];

        /// <summary>Sets the points from the array (up to positionCount of them).</summary>
        public void SetPositions(Vector3[] positions)
        {
            var p = (Vector3[])points.Clone();
            System.Array.Copy(positions, p, System.Math.Min(positions.Length, p.Length));
            points = p;
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, points.Length);
            System.Array.Copy(points, positions, n);
            return n;
        }

        /// <summary>Box around the line's points.</summary>
        internal override Bounds WorldBounds()
        {
            {
                if (points.Length == 0) return new Bounds(transform.position, RenderHooks.V(0f, 0f, 0f));
                float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
                float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
                foreach (var q in points)
                {
                    Vector3 w = useWorldSpace ? q : RenderHooks.Add(transform.position, transform.rotation * RenderHooks.Mul(q, transform.lossyScale));
                    if (w.x < minX) minX = w.x; if (w.y < minY) minY = w.y; if (w.z < minZ) minZ = w.z;
                    if (w.x > maxX) maxX = w.x; if (w.y > maxY) maxY = w.y; if (w.z > maxZ) maxZ = w.z;
                }
                return RenderHooks.FromMinMax(minX, minY, minZ, maxX, maxY, maxZ);
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public Mesh mesh { get; set; }

        internal override Material DefaultMaterial() =>
            new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit")) { name = "ParticlesUnlit" };

        /// <summary>A point at the system's position (particles are not simulated in space).</summary>
        internal override Bounds WorldBounds() => new Bounds(transform.position, RenderHooks.V(0f, 0f, 0f));
    }
}
