// Stand-in for the Unity engine: Camera and CameraClearFlags. Keeps its settings and projects points
// (perspective or orthographic, looking down its transform's +Z). Headless; no drawing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled Camera on an active GameObject tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (cam != null && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        float? aspectOverride;

        /// <summary>Pixel size of what the camera renders to: its target texture, else the screen.</summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height; follows the target size until set.</summary>
        public float aspect
        {
            get => aspectOverride ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectOverride = value;
        }
        public void ResetAspect() => aspectOverride = null;

        // Camera space: x right, y up, z forward (distance in front of the camera).
        Vector3 ToCameraSpace(Vector3 world)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 d = RenderHooks.Sub(world, t.position);
            return RenderHooks.V(RenderHooks.Dot(d, r * Vector3.right), RenderHooks.Dot(d, r * Vector3.up),
                                 RenderHooks.Dot(d, r * Vector3.forward));
        }

        Vector3 FromCameraSpace(Vector3 c)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 w = RenderHooks.Add(t.position, RenderHooks.Scale(r * Vector3.right, c.x));
            w = RenderHooks.Add(w, RenderHooks.Scale(r * Vector3.up, c.y));
            return RenderHooks.Add(w, RenderHooks.Scale(r * Vector3.forward, c.z));
        }

        // Half the view's height and width at camera-space depth z.
        float HalfHeight(float z) => orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);

        /// <summary>Viewport point: (0,0) bottom left, (1,1) top right, z = depth in world units in front of the camera.
        /// Behind the camera (z &lt; 0) x and y come out mirrored, as in Unity.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCameraSpace(position);
            float hh = HalfHeight(c.z);
            float hw = hh * aspect;
            return RenderHooks.V(0.5f + 0.5f * c.x / hw, 0.5f + 0.5f * c.y / hh, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z);
            float hw = hh * aspect;
            return FromCameraSpace(RenderHooks.V((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z));
        }

        /// <summary>Screen point in pixels (from the bottom left), z = depth in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return RenderHooks.V(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            RenderHooks.V(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z);

        public Vector3 ViewportToScreenPoint(Vector3 position) =>
            RenderHooks.V(position.x * pixelWidth, position.y * pixelHeight, position.z);
    }
}
