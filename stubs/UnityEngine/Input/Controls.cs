// Stand-in for the Unity Input System: the controls (buttons, keys, axes, sticks, d-pad, touches) and
// ReadOnlyArray. Headless. Host-side setters (Press/Release/Set) take effect when the next frame begins.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control.</summary>
    public class AxisControl : InputControl<float>
    {
        internal float raw, value, previous;

        public AxisControl(string name) : base(name) { }

        public override float ReadValue() => value;

        internal override void Latch()
        {
            previous = value;
            value = raw;
        }
    }

    /// <summary>
    /// A button (1 when pressed, 0 when not). <see cref="Press"/> and <see cref="Release"/> are for hosts and
    /// tests: a press made between frames shows as <see cref="wasPressedThisFrame"/> in exactly the next frame,
    /// even when it was released again before that frame began.
    /// </summary>
    public class ButtonControl : AxisControl
    {
        bool down, pendingPress, pendingRelease;
        internal bool pressed, pressedBefore, pressedThisFrame, releasedThisFrame;

        public ButtonControl(string name) : base(name) { }

        public virtual bool isPressed => pressed;
        public virtual bool wasPressedThisFrame => pressedThisFrame;
        public virtual bool wasReleasedThisFrame => releasedThisFrame;

        /// <summary>Whether the button was held during the frame before this one.</summary>
        internal virtual bool wasHeldLastFrame => pressedBefore;

        /// <summary>Host/test: puts the button down (until <see cref="Release"/>).</summary>
        public void Press()
        {
            if (down) return;
            down = true;
            pendingPress = true;
        }

        /// <summary>Host/test: lets the button go.</summary>
        public void Release()
        {
            if (!down) return;
            down = false;
            pendingRelease = true;
        }

        public override float ReadValue() => isPressed ? 1f : 0f;

        internal override void Latch()
        {
            pressedBefore = pressed;
            pressed = down;
            pressedThisFrame = pendingPress;
            releasedThisFrame = pendingRelease;
            pendingPress = pendingRelease = false;
        }

        /// <summary>Shows another button's state for this frame (Touchscreen.primaryTouch).</summary>
        internal void CopyFrame(ButtonControl other)
        {
            pressedBefore = other.pressedBefore;
            pressed = other.pressed;
            pressedThisFrame = other.pressedThisFrame;
            releasedThisFrame = other.releasedThisFrame;
        }
    }

    /// <summary>A key on the keyboard.</summary>
    public class KeyControl : ButtonControl
    {
        public KeyControl(string name) : base(name) { }
    }

    /// <summary>Keyboard.anyKey: pressed while any key is; pressed this frame when any key was.</summary>
    public class AnyKeyControl : ButtonControl
    {
        readonly IEnumerable<KeyControl> keys;

        internal AnyKeyControl(IEnumerable<KeyControl> keys) : base("anyKey") { this.keys = keys; }

        bool Any(Func<KeyControl, bool> test)
        {
            foreach (var k in keys)
                if (test(k)) return true;
            return false;
        }

        public override bool isPressed => Any(k => k.isPressed);
        public override bool wasPressedThisFrame => Any(k => k.wasPressedThisFrame);
        public override bool wasReleasedThisFrame => Any(k => k.wasReleasedThisFrame) && !isPressed;
        internal override bool wasHeldLastFrame => Any(k => k.wasHeldLastFrame);
    }

    /// <summary>A touch's press.</summary>
    public class TouchPressControl : ButtonControl
    {
        public TouchPressControl(string name) : base(name) { }
    }

    /// <summary>An int control (a touch's id).</summary>
    public class IntegerControl : InputControl<int>
    {
        internal int raw, value;

        public IntegerControl(string name) : base(name) { }

        public override int ReadValue() => value;

        internal override void Latch() { value = raw; }
    }

    /// <summary>A two-axis control. <see cref="Set"/> is for hosts and tests.</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 raw, value, previous;

        public Vector2Control(string name) : base(name) { }

        /// <summary>Host/test: the value the control takes from the next frame on.</summary>
        public virtual void Set(Vector2 v) { raw = v; }

        public override Vector2 ReadValue() => value;

        /// <summary>The value during the frame before this one.</summary>
        internal virtual Vector2 ReadPrevious() => previous;

        internal override void Latch()
        {
            previous = value;
            value = raw;
        }
    }

    /// <summary>A thumbstick.</summary>
    public class StickControl : Vector2Control
    {
        public StickControl(string name) : base(name) { }
    }

    /// <summary>
    /// A d-pad: four buttons, read as a vector (x = right - left, y = up - down). <see cref="Set"/> presses
    /// and releases the buttons to match the signs of the vector.
    /// </summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal DpadControl(InputDevice owner) : base("dpad")
        {
            up = new ButtonControl("up");
            down = new ButtonControl("down");
            left = new ButtonControl("left");
            right = new ButtonControl("right");
            foreach (var b in new[] { up, down, left, right })
                b.device = owner;
        }

        public override void Set(Vector2 v)
        {
            Hold(right, v.x > 0f);
            Hold(left, v.x < 0f);
            Hold(up, v.y > 0f);
            Hold(down, v.y < 0f);
        }

        static void Hold(ButtonControl b, bool on)
        {
            if (on) b.Press(); else b.Release();
        }

        public override Vector2 ReadValue() =>
            new Vector2((right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f),
                        (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f));

        internal override Vector2 ReadPrevious() =>
            new Vector2((right.wasHeldLastFrame ? 1f : 0f) - (left.wasHeldLastFrame ? 1f : 0f),
                        (up.wasHeldLastFrame ? 1f : 0f) - (down.wasHeldLastFrame ? 1f : 0f));

        internal override void Latch()
        {
            up.Latch(); down.Latch(); left.Latch(); right.Latch();
        }
    }

    /// <summary>One finger on a touchscreen: press, id and position.</summary>
    public class TouchControl : InputControl<TouchState>
    {
        public TouchPressControl press { get; }
        public IntegerControl touchId { get; }
        public Vector2Control position { get; }

        /// <summary>Host side: the finger is on the screen (set by Touchscreen.TouchDown/TouchUp).</summary>
        internal bool held;

        public TouchControl(string name) : base(name)
        {
            press = new TouchPressControl("press");
            touchId = new IntegerControl("touchId");
            position = new Vector2Control("position");
        }

        public override TouchState ReadValue() =>
            new TouchState { touchId = touchId.ReadValue(), position = position.ReadValue(), isPressed = press.isPressed };

        internal override void Latch()
        {
            press.Latch();
            touchId.Latch();
            position.Latch();
        }

        /// <summary>Shows another touch's state for this frame.</summary>
        internal void CopyFrame(TouchControl other)
        {
            press.CopyFrame(other.press);
            touchId.value = other.touchId.value;
            position.previous = other.position.previous;
            position.value = other.position.value;
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>The value of a TouchControl.</summary>
    public struct TouchState
    {
        public int touchId;
        public Vector2 position;
        public bool isPressed;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        public ReadOnlyArray(TValue[] array) { this.array = array; }

        public int Count => array == null ? 0 : array.Length;

        public TValue this[int index]
        {
            get
            {
                if (array == null || index < 0 || index >= array.Length)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return array[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
