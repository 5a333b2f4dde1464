// Stand-in for the Unity Input System: the UI input module (a marker component; UIHost delivers pointer events).
// Headless.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The Input System's UI module. Present so scenes can add it; it does nothing by itself.</summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
