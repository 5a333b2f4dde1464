// Stand-in for the Unity Input System: the devices (Keyboard, Mouse, Gamepad, Touchscreen). Headless.
// Each has a static `current` that is null until a host calls InputSystem.AddDevice<T>().
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>Base of mice and touchscreens.</summary>
    public class Pointer : InputDevice
    {
        public Pointer() : base("Pointer") { }
        protected Pointer(string name) : base(name) { }
    }

    /// <summary>
    /// A keyboard with the keys the game reads. <see cref="FindKey"/> finds one by its property name
    /// without "Key" (e.g. "space", "a", "leftShift", "rightArrow").
    /// </summary>
    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }

        readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        public Keyboard() : base("Keyboard")
        {
            aKey = Key("a"); dKey = Key("d"); eKey = Key("e"); jKey = Key("j"); kKey = Key("k");
            lKey = Key("l"); qKey = Key("q"); sKey = Key("s"); uKey = Key("u"); wKey = Key("w");
            spaceKey = Key("space"); escapeKey = Key("escape");
            leftArrowKey = Key("leftArrow"); rightArrowKey = Key("rightArrow");
            upArrowKey = Key("upArrow"); downArrowKey = Key("downArrow");
            leftShiftKey = Key("leftShift"); leftCtrlKey = Key("leftCtrl");
            anyKey = new AnyKeyControl(keys.Values) { device = this };
        }

        KeyControl Key(string name) => keys[name] = Add(new KeyControl(name));

        /// <summary>The key with this name (property name without "Key"), or null.</summary>
        public KeyControl FindKey(string name) =>
            name != null && keys.TryGetValue(name, out var k) ? k : null;

        public AnyKeyControl anyKey { get; }
        public KeyControl aKey { get; }
        public KeyControl dKey { get; }
        public KeyControl eKey { get; }
        public KeyControl jKey { get; }
        public KeyControl kKey { get; }
        public KeyControl lKey { get; }
        public KeyControl qKey { get; }
        public KeyControl sKey { get; }
        public KeyControl uKey { get; }
        public KeyControl wKey { get; }
        public KeyControl spaceKey { get; }
        public KeyControl escapeKey { get; }
        public KeyControl leftArrowKey { get; }
        public KeyControl rightArrowKey { get; }
        public KeyControl upArrowKey { get; }
        public KeyControl downArrowKey { get; }
        public KeyControl leftShiftKey { get; }
        public KeyControl leftCtrlKey { get; }

        internal override void MakeCurrent() { current = this; }
        internal override void ClearCurrent() { if (current == this) current = null; }
    }

    /// <summary>A mouse (only its left button).</summary>
    public class Mouse : Pointer
    {
        public static Mouse current { get; private set; }

        public Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl("leftButton"));
        }

        public ButtonControl leftButton { get; }

        internal override void MakeCurrent() { current = this; }
        internal override void ClearCurrent() { if (current == this) current = null; }
    }

    /// <summary>A gamepad: face buttons, shoulders, triggers (as buttons), start, left stick and d-pad.</summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        readonly Dictionary<string, InputControl> byName = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public Gamepad() : base("Gamepad")
        {
            buttonSouth = Button("buttonSouth");
            buttonEast = Button("buttonEast");
            buttonNorth = Button("buttonNorth");
            buttonWest = Button("buttonWest");
            leftShoulder = Button("leftShoulder");
            rightShoulder = Button("rightShoulder");
            leftTrigger = Button("leftTrigger");
            rightTrigger = Button("rightTrigger");
            startButton = Button("start");
            leftStick = Add(new StickControl("leftStick"));
            byName["leftStick"] = leftStick;
            dpad = Add(new DpadControl(this));
            byName["dpad"] = dpad;
        }

        ButtonControl Button(string name)
        {
            var b = Add(new ButtonControl(name));
            byName[name] = b;
            return b;
        }

        /// <summary>A control by its binding-path name ("buttonSouth", "leftStick", "dpad", "start"...), or null.</summary>
        internal InputControl FindControl(string name) =>
            name != null && byName.TryGetValue(name, out var c) ? c : null;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public StickControl leftStick { get; }
        public DpadControl dpad { get; }

        internal override void MakeCurrent() { current = this; }
        internal override void ClearCurrent() { if (current == this) current = null; }
    }

    /// <summary>
    /// A touchscreen with ten touches. Hosts put finger i down with <see cref="TouchDown"/> (again to move it)
    /// and lift it with <see cref="TouchUp"/>. <see cref="primaryTouch"/> follows the first finger that went
    /// down while none was held.
    /// </summary>
    public class Touchscreen : Pointer
    {
        public static Touchscreen current { get; private set; }

        readonly TouchControl[] touchArray = new TouchControl[10];
        int nextTouchId = 1;
        int primarySource;

        public Touchscreen() : base("Touchscreen")
        {
            for (int i = 0; i < touchArray.Length; i++)
                touchArray[i] = Add(new TouchControl("touch" + i));
            primaryTouch = new TouchControl("primaryTouch") { device = this };
        }

        public TouchControl primaryTouch { get; }
        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(touchArray);

        /// <summary>Host/test: finger <paramref name="index"/> (0-9) touches, or moves to, a screen position (pixels).</summary>
        public void TouchDown(int index, Vector2 screenPosition)
        {
            var t = touchArray[index];
            if (!t.held)
            {
                t.held = true;
                t.touchId.raw = nextTouchId++;
            }
            t.position.Set(screenPosition);
            t.press.Press();
        }

        /// <summary>Host/test: finger <paramref name="index"/> leaves the screen.</summary>
        public void TouchUp(int index)
        {
            var t = touchArray[index];
            t.held = false;
            t.press.Release();
        }

        internal override void AfterLatch()
        {
            var cur = touchArray[primarySource].press;
            if (!(cur.isPressed || cur.wasPressedThisFrame || cur.wasReleasedThisFrame))
            {
                for (int i = 0; i < touchArray.Length; i++)
                {
                    if (touchArray[i].press.wasPressedThisFrame || touchArray[i].press.isPressed)
                    {
                        primarySource = i;
                        break;
                    }
                }
            }
            primaryTouch.CopyFrame(touchArray[primarySource]);
        }

        internal override void MakeCurrent() { current = this; }
        internal override void ClearCurrent() { if (current == this) current = null; }
    }
}
