// Stand-in for the Unity Input System: InputSystem (the device list), InputControl and InputDevice.
// Headless; no real devices. A host or test adds a device with InputSystem.AddDevice<T>() and drives it
// with ButtonControl.Press()/Release(), Vector2Control.Set(..) and Touchscreen.TouchDown(..)/TouchUp(..).
// What is done between frames is latched at the start of the next frame (EngineHooks.BeginFrame), so every
// script reads the same state for the whole of a frame. Engine.Reset removes every device.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>The devices that are plugged in. Each device type's <c>current</c> is the last one added.</summary>
    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();

#pragma warning disable CA2255 // the stand-in joins the frame loop when it loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            EngineHooks.BeginFrame += LatchAll;
            EngineHooks.Reset += RemoveAll;
        }

        /// <summary>Plugs in a new device of type T and makes it T.current.</summary>
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            s_Devices.Add(device);
            device.added = true;
            device.MakeCurrent();
            return device;
        }

        /// <summary>Unplugs a device; its type's current falls back to the last remaining one of that type, or null.</summary>
        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !s_Devices.Remove(device))
                return;
            device.added = false;
            device.ClearCurrent();
            foreach (var d in s_Devices)
                d.MakeCurrent();
        }

        static void LatchAll()
        {
            foreach (var d in s_Devices)
                d.Latch();
        }

        static void RemoveAll()
        {
            for (int i = s_Devices.Count - 1; i >= 0; i--)
                RemoveDevice(s_Devices[i]);
        }
    }

    /// <summary>Base of every control: a named part of a device.</summary>
    public abstract class InputControl
    {
        protected InputControl(string name) { this.name = name; }

        public string name { get; }
        public InputDevice device { get; internal set; }

        /// <summary>Takes over what the host did since the last frame.</summary>
        internal virtual void Latch() { }

        public override string ToString() => name;
    }

    /// <summary>A control with a typed value.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name) : base(name) { }

        /// <summary>The value for the current frame.</summary>
        public abstract TValue ReadValue();
    }

    /// <summary>A device: a set of controls latched together at the start of each frame.</summary>
    public class InputDevice : InputControl
    {
        readonly List<InputControl> controls = new List<InputControl>();
        internal bool added;

        public InputDevice() : base("device") { }
        protected InputDevice(string name) : base(name) { }

        /// <summary>Registers a control of this device so it is latched each frame.</summary>
        internal T Add<T>(T control) where T : InputControl
        {
            control.device = this;
            controls.Add(control);
            return control;
        }

        internal override void Latch()
        {
            foreach (var c in controls)
                c.Latch();
            AfterLatch();
        }

        internal virtual void AfterLatch() { }
        internal virtual void MakeCurrent() { }
        internal virtual void ClearCurrent() { }
    }
}
