// Stand-in for the Unity engine: the seams between the stand-in's parts.
// Each part (physics, input, UI, rendering) subscribes here from a [ModuleInitializer],
// so the frame loop in Engine calls them without naming them.
using System;

namespace UnityEngine
{
    internal static class EngineHooks
    {
        /// <summary>Start of a frame, after Time has advanced: devices latch this frame's presses.</summary>
        internal static event Action BeginFrame;
        /// <summary>The physics step of a frame (before Update): bodies move, trigger messages go out.</summary>
        internal static event Action PhysicsStep;
        /// <summary>End of a frame, after LateUpdate and pending destroys.</summary>
        internal static event Action EndFrame;
        /// <summary>Engine.Reset: every part forgets its static state.</summary>
        internal static event Action Reset;

        internal static void RaiseBeginFrame() => BeginFrame?.Invoke();
        internal static void RaisePhysicsStep() => PhysicsStep?.Invoke();
        internal static void RaiseEndFrame() => EndFrame?.Invoke();
        internal static void RaiseReset() => Reset?.Invoke();
    }
}
