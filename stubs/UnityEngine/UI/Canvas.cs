// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer and the UI text enums. Headless; no drawing.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
    }

    public enum FontStyle
    {
        Normal, Bold, Italic, BoldAndItalic,
    }

    public enum HorizontalWrapMode
    {
        Wrap, Overflow,
    }

    public enum VerticalWrapMode
    {
        Truncate, Overflow,
    }

    /// <summary>
    /// The root of a UI tree. A canvas with no RectTransform parent that is not WorldSpace covers the screen
    /// (see RectTransform.rect); a WorldSpace one is as big as its own sizeDelta.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
    }

    /// <summary>Fades and gates a UI subtree. Non-interactable or non-raycast-blocking groups make UIHost skip their children.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>The per-graphic renderer of a UI element (nothing to render here).</summary>
    public sealed class CanvasRenderer : Component
    {
    }
}
