// Stand-in for the Unity engine: PhysicsMaterial (friction and bounciness of a collider). Headless; no drawing.
namespace UnityEngine
{
    /// <summary>Surface properties used when a Rigidbody lands on or hits a collider.</summary>
    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }

        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine bounceCombine { get; set; } = PhysicsMaterialCombine.Average;
        public PhysicsMaterialCombine frictionCombine { get; set; } = PhysicsMaterialCombine.Average;

        /// <summary>Combines two materials' values the way Unity does: the higher-priority mode of the two wins.</summary>
        internal static float Combine(float a, PhysicsMaterialCombine ma, float b, PhysicsMaterialCombine mb)
        {
            var mode = Priority(ma) >= Priority(mb) ? ma : mb;
            switch (mode)
            {
                case PhysicsMaterialCombine.Minimum: return System.Math.Min(a, b);
                case PhysicsMaterialCombine.Maximum: return System.Math.Max(a, b);
                case PhysicsMaterialCombine.Multiply: return a * b;
                default: return (a + b) * 0.5f;
            }
        }

        static int Priority(PhysicsMaterialCombine m) =>
            m == PhysicsMaterialCombine.Maximum ? 3 : m == PhysicsMaterialCombine.Multiply ? 2 : m == PhysicsMaterialCombine.Minimum ? 1 : 0;
    }
}
