// Stand-in for the Unity engine: how the rendering/audio/video part joins the frame loop. Headless; no drawing.
namespace UnityEngine
{
    internal static class RenderHooks
    {
        /// <summary>Runs once when the assembly loads: video players advance each frame, statics clear on Engine.Reset.</summary>
#pragma warning disable CA2255 // a module initializer is how the stand-in's parts join the frame loop
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineHooks.BeginFrame += UnityEngine.Video.VideoPlayer.TickAll;
            EngineHooks.Reset += ResetAll;
        }
#pragma warning restore CA2255

        static void ResetAll()
        {
            Screen.ResetToDefault();
            Shader.ResetStatics();
            Mesh.ResetPrimitives();
            Gizmos.color = Color.white;
            UnityEngine.Video.VideoPlayer.ResetAll();
        }

        // Small vector helpers written on the fields, so this part needs nothing from Math beyond them.
        internal static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        internal static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        internal static Vector3 Scale(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        internal static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Axis-aligned bounds of a local box (centre, size) after scale, rotation and translation.</summary>
        internal static Bounds ToWorld(Transform t, Vector3 centre, Vector3 size)
        {
            Vector3 scale = t.lossyScale;
            Quaternion rot = t.rotation;
            Vector3 pos = t.position;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                var corner = V(centre.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
                               centre.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
                               centre.z + size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
                Vector3 w = Add(pos, rot * Mul(corner, scale));
                if (w.x < minX) minX = w.x; if (w.y < minY) minY = w.y; if (w.z < minZ) minZ = w.z;
                if (w.x > maxX) maxX = w.x; if (w.y > maxY) maxY = w.y; if (w.z > maxZ) maxZ = w.z;
            }
            return FromMinMax(minX, minY, minZ, maxX, maxY, maxZ);
        }

        internal static Bounds FromMinMax(float minX, float minY, float minZ, float maxX, float maxY, float maxZ) =>
            new Bounds(V((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                       V(maxX - minX, maxY - minY, maxZ - minZ));
    }
}
