// Stand-in for Unity UI (uGUI): Graphic, MaskableGraphic, Image, RawImage, Text, Mask and the Shadow/Outline
// effects. Headless; nothing is drawn, values set are kept and read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of everything drawn on a canvas.</summary>
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A graphic a Mask can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>A sprite, optionally sliced or filled.</summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float m_FillAmount = 1f;
        float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        /// <summary>How much of a Filled image shows, clamped to 0..1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set => m_PixelsPerUnitMultiplier = value < 0.01f ? 0.01f : value;
        }
    }

    /// <summary>A texture drawn as is.</summary>
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>A label (legacy UI text).</summary>
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        /// <summary>The string shown; null is stored as "".</summary>
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
    }

    /// <summary>Clips children to this object's graphic.</summary>
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>Base of effects that change a graphic's mesh.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    /// <summary>A drop shadow behind a graphic.</summary>
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    /// <summary>A shadow on all four sides.</summary>
    public class Outline : Shadow
    {
    }
}
