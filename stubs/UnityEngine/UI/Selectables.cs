// Stand-in for Unity UI (uGUI): Selectable, Button, ColorBlock, CanvasScaler and GraphicRaycaster. Headless.
// Buttons are clicked by hosts and tests through UnityEngine.EventSystems.UIHost.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>The tints a Selectable uses in each state (kept, never drawn).</summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }

        /// <summary>Unity's default tints.</summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
        };
    }

    /// <summary>Base of UI controls that can be interacted with.</summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable itself and under no non-interactable CanvasGroup.</summary>
        internal bool IsInteractable() => interactable && UIHost.GroupsAllow(transform, g => g.interactable);
    }

    /// <summary>A clickable button.</summary>
    public class Button : Selectable
    {
        /// <summary>The event a click raises.</summary>
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A click: raises onClick when active and interactable.</summary>
        internal bool Click()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return false;
            onClick.Invoke();
            return true;
        }
    }

    /// <summary>Scales a screen-space canvas with the screen size.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        /// <summary>Canvas units to screen pixels, as Unity's "match width or height" computes it.</summary>
        internal float ScaleFactorFor(float screenW, float screenH)
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0f || referenceResolution.y <= 0f
                || screenW <= 0f || screenH <= 0f)
                return 1f;
            double logW = Math.Log(screenW / referenceResolution.x, 2);
            double logH = Math.Log(screenH / referenceResolution.y, 2);
            double t = matchWidthOrHeight < 0f ? 0f : matchWidthOrHeight > 1f ? 1f : matchWidthOrHeight;
            return (float)Math.Pow(2, logW + (logH - logW) * t);
        }
    }

    /// <summary>Lets the pointer reach this canvas's graphics; UIHost clicks only canvases with an enabled one.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
