// Stand-in for the Unity engine: the RectTransform layout members (anchors, pivot, sizeDelta, anchoredPosition,
// offsets, rect) and RectTransformUtility. Headless; no drawing.
// Layout is computed on demand from the chain of RectTransform parents: a root canvas that is not WorldSpace
// covers the screen (Screen.width x Screen.height, divided by a CanvasScaler's scale), every child is placed in
// its parent's rect by its anchors, and localScale scales about the pivot. Rotation is ignored, and
// Transform.localPosition is not tied to anchoredPosition (the two are kept separately).
using UnityEngine.UI;

namespace UnityEngine
{
    public partial class RectTransform
    {
        Vector2 uiAnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 uiAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 uiAnchoredPosition = new Vector2(0f, 0f);
        Vector2 uiSizeDelta = new Vector2(100f, 100f);
        Vector2 uiPivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => uiAnchorMin; set => uiAnchorMin = value; }
        public Vector2 anchorMax { get => uiAnchorMax; set => uiAnchorMax = value; }
        public Vector2 anchoredPosition { get => uiAnchoredPosition; set => uiAnchoredPosition = value; }
        public Vector2 sizeDelta { get => uiSizeDelta; set => uiSizeDelta = value; }
        public Vector2 pivot { get => uiPivot; set => uiPivot = value; }

        /// <summary>The lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(uiAnchoredPosition.x - uiSizeDelta.x * uiPivot.x,
                               uiAnchoredPosition.y - uiSizeDelta.y * uiPivot.y);
            set
            {
                Vector2 now = offsetMin;
                float dx = value.x - now.x, dy = value.y - now.y;
                uiSizeDelta = new Vector2(uiSizeDelta.x - dx, uiSizeDelta.y - dy);
                uiAnchoredPosition = new Vector2(uiAnchoredPosition.x + dx * (1f - uiPivot.x),
                                                 uiAnchoredPosition.y + dy * (1f - uiPivot.y));
            }
        }

        /// <summary>The upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(uiAnchoredPosition.x + uiSizeDelta.x * (1f - uiPivot.x),
                               uiAnchoredPosition.y + uiSizeDelta.y * (1f - uiPivot.y));
            set
            {
                Vector2 now = offsetMax;
                float dx = value.x - now.x, dy = value.y - now.y;
                uiSizeDelta = new Vector2(uiSizeDelta.x + dx, uiSizeDelta.y + dy);
                uiAnchoredPosition = new Vector2(uiAnchoredPosition.x + dx * uiPivot.x,
                                                 uiAnchoredPosition.y + dy * uiPivot.y);
            }
        }

        /// <summary>The rectangle in this transform's own space (the pivot is the origin).</summary>
        public Rect rect
        {
            get
            {
                var f = Layout();
                return new Rect(f.xMin, f.yMin, f.width, f.height);
            }
        }

        /// <summary>
        /// This rect in its own space (xMin, yMin, width, height; pivot at 0,0) and the map from that space to
        /// screen pixels: screen = origin + scale * local.
        /// </summary>
        internal struct UiFrame
        {
            public float xMin, yMin, width, height;
            public float originX, originY, scaleX, scaleY;

            public void ToScreen(float lx, float ly, out float sx, out float sy)
            {
                sx = originX + scaleX * lx;
                sy = originY + scaleY * ly;
            }
        }

        internal UiFrame Layout()
        {
            var f = new UiFrame();
            var parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                var canvas = GetComponent<Canvas>();
                if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
                {
                    float screenW = Screen.width, screenH = Screen.height;
                    var scaler = GetComponent<CanvasScaler>();
                    float k = scaler != null ? scaler.ScaleFactorFor(screenW, screenH) : 1f;
                    f.width = screenW / k;
                    f.height = screenH / k;
                    f.xMin = -f.width * 0.5f;
                    f.yMin = -f.height * 0.5f;
                    f.originX = screenW * 0.5f;
                    f.originY = screenH * 0.5f;
                    f.scaleX = f.scaleY = k;
                    return f;
                }
                f.width = uiSizeDelta.x;
                f.height = uiSizeDelta.y;
                f.xMin = -uiPivot.x * f.width;
                f.yMin = -uiPivot.y * f.height;
                f.scaleX = localScale.x;
                f.scaleY = localScale.y;
                return f;
            }

            var p = parentRect.Layout();
            float aMinX = p.xMin + p.width * uiAnchorMin.x, aMinY = p.yMin + p.height * uiAnchorMin.y;
            float aMaxX = p.xMin + p.width * uiAnchorMax.x, aMaxY = p.yMin + p.height * uiAnchorMax.y;
            f.width = aMaxX - aMinX + uiSizeDelta.x;
            f.height = aMaxY - aMinY + uiSizeDelta.y;
            f.xMin = -uiPivot.x * f.width;
            f.yMin = -uiPivot.y * f.height;
            // Where the pivot sits in the parent's space.
            float px = aMinX + (aMaxX - aMinX) * uiPivot.x + uiAnchoredPosition.x;
            float py = aMinY + (aMaxY - aMinY) * uiPivot.y + uiAnchoredPosition.y;
            p.ToScreen(px, py, out f.originX, out f.originY);
            Vector3 s = localScale;
            f.scaleX = p.scaleX * s.x;
            f.scaleY = p.scaleY * s.y;
            return f;
        }

        /// <summary>This rect in screen pixels (min corner and max corner).</summary>
        internal void ScreenCorners(out float minX, out float minY, out float maxX, out float maxY)
        {
            var f = Layout();
            f.ToScreen(f.xMin, f.yMin, out float ax, out float ay);
            f.ToScreen(f.xMin + f.width, f.yMin + f.height, out float bx, out float by);
            minX = System.Math.Min(ax, bx); maxX = System.Math.Max(ax, bx);
            minY = System.Math.Min(ay, by); maxY = System.Math.Max(ay, by);
        }

        /// <summary>The centre of this rect in screen pixels.</summary>
        internal Vector2 ScreenCentre()
        {
            ScreenCorners(out float minX, out float minY, out float maxX, out float maxY);
            return new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);
        }
    }

    /// <summary>Screen-point tests against RectTransforms (the camera is ignored: every canvas is treated as an overlay).</summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
                return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local))
                return false;
            var f = rect.Layout();
            return local.x >= f.xMin && local.x < f.xMin + f.width
                && local.y >= f.yMin && local.y < f.yMin + f.height;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            if (rect == null)
                return false;
            var f = rect.Layout();
            if (f.scaleX == 0f || f.scaleY == 0f)
                return false;
            localPoint = new Vector2((screenPoint.x - f.originX) / f.scaleX, (screenPoint.y - f.originY) / f.scaleY);
            return true;
        }
    }
}
