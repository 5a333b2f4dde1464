// Stand-in for the Unity engine: Space, the frame a transform operation works in. Headless; no drawing.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }
}
