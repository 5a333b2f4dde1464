// Stand-in for the Unity engine: LayerMask and this project's layer names. Headless; no drawing.
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        /// <summary>The mask's bits (bit n set = layer n included).</summary>
        internal int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Layer index of a named layer of this project, or -1 when there is no such layer.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Player": return 8;
                case "Enemy": return 9;
                case "Debris": return 10;
                default: return -1;
            }
        }
    }
}
