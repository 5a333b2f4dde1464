// Stand-in for the Unity Input System: InputAction with "<Gamepad>/..." bindings, read from Gamepad.current.
// Headless. Supported paths: <Gamepad>/ + buttonSouth|buttonEast|buttonNorth|buttonWest|leftShoulder|
// rightShoulder|leftTrigger|rightTrigger|start|leftStick|dpad, optionally followed by /x, /y (or /up,
// /down, /left, /right on dpad). Other paths bind to nothing. A disabled action reads 0 / false.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    /// <summary>
    /// An action bound to gamepad controls. When several bindings are actuated the strongest one wins;
    /// a control counts as pressed from 0.5 of its range.
    /// </summary>
    public sealed class InputAction : IDisposable
    {
        const float PressPoint = 0.5f;
        readonly List<string> bindings = new List<string>();

        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding))
                bindings.Add(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public void Enable() { enabled = true; }
        public void Disable() { enabled = false; }
        public void Dispose() { enabled = false; }

        internal void AddBindingPath(string path) { bindings.Add(path); }

        /// <summary>The action's value this frame; only float is supported.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) != typeof(float))
                throw new InvalidOperationException(
                    $"Cannot read value of type '{typeof(TValue).Name}' from action '{name}' (the stand-in reads float only)");
            float best = 0f;
            foreach (var b in Resolve())
            {
                float v = b.Value();
                if (Math.Abs(v) > Math.Abs(best)) best = v;
            }
            return (TValue)(object)best;
        }

        public bool IsPressed()
        {
            foreach (var b in Resolve())
                if (b.Held()) return true;
            return false;
        }

        /// <summary>True in the frame the action went from not pressed to pressed.</summary>
        public bool WasPressedThisFrame()
        {
            bool pressedNow = false;
            foreach (var b in Resolve())
            {
                if (b.HeldBefore()) return false;
                if (b.PressedThisFrame()) pressedNow = true;
            }
            return pressedNow;
        }

        /// <summary>The bound controls on Gamepad.current; none when disabled or without a gamepad.</summary>
        List<Bound> Resolve()
        {
            var result = new List<Bound>();
            var pad = Gamepad.current;
            if (!enabled || pad == null)
                return result;
            foreach (var path in bindings)
            {
                const string prefix = "<Gamepad>/";
                if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                string[] parts = path.Substring(prefix.Length).Split('/');
                var control = pad.FindControl(parts[0]);
                if (control == null || parts.Length > 2)
                    continue;
                string sub = parts.Length == 2 ? parts[1] : null;
                if (control is ButtonControl button && sub == null)
                    result.Add(new Bound { button = button });
                else if (control is DpadControl dpad && sub != null && DpadButton(dpad, sub) is ButtonControl db)
                    result.Add(new Bound { button = db });
                else if (control is Vector2Control v2 && (sub == "x" || sub == "y"))
                    result.Add(new Bound { vector = v2, axis = sub == "x" ? 0 : 1 });
                else if (control is Vector2Control whole && sub == null)
                    result.Add(new Bound { vector = whole, axis = -1 });
            }
            return result;
        }

        static ButtonControl DpadButton(DpadControl d, string sub)
        {
            switch (sub)
            {
                case "up": return d.up;
                case "down": return d.down;
                case "left": return d.left;
                case "right": return d.right;
                default: return null;
            }
        }

        /// <summary>One resolved binding: a button, or an axis (or the length) of a vector control.</summary>
        struct Bound
        {
            public ButtonControl button;
            public Vector2Control vector;
            public int axis;

            static float Pick(Vector2 v, int axis) =>
                axis == 0 ? v.x : axis == 1 ? v.y : (float)Math.Sqrt(v.x * v.x + v.y * v.y);

            public float Value() => button != null ? button.ReadValue() : Pick(vector.ReadValue(), axis);
            float Previous() => button != null ? (button.wasHeldLastFrame ? 1f : 0f) : Pick(vector.ReadPrevious(), axis);

            public bool Held() => button != null ? button.isPressed : Math.Abs(Value()) >= PressPoint;
            public bool HeldBefore() => Math.Abs(Previous()) >= PressPoint;
            public bool PressedThisFrame() => button != null
                ? button.wasPressedThisFrame
                : Math.Abs(Value()) >= PressPoint && Math.Abs(Previous()) < PressPoint;
        }

        public override string ToString() => name;
    }

    /// <summary>Adding bindings to an action in code.</summary>
    public static class InputActionSetupExtensions
    {
        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            action.AddBindingPath(path);
            return new BindingSyntax(action);
        }

        /// <summary>The binding just added (nothing more can be set on it here).</summary>
        public struct BindingSyntax
        {
            internal BindingSyntax(InputAction action) { this.action = action; }
            public InputAction action { get; }
        }
    }
}
