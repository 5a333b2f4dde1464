// Stand-in for Unity UI's event system: UIBehaviour, EventSystem, input modules, raycasters, pointer event data
// and the pointer handler interfaces. Headless: no pointer is read from devices; hosts and tests deliver pointer
// events through UIHost.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// The UI event system. <see cref="current"/> is the most recently enabled one still enabled.
    /// <see cref="IsPointerOverGameObject"/> is true while a UIHost.PointerDown is held on a UI object.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        public static EventSystem current => s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null;

        protected virtual void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        public bool IsPointerOverGameObject() => UIHost.PointerHeld;

        internal static void ResetAll() { s_Enabled.Clear(); }
    }

    /// <summary>Base of input modules.</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>Base of pointer input modules.</summary>
    public abstract class PointerInputModule : BaseInputModule
    {
    }

    /// <summary>The legacy input module (a marker component here).</summary>
    public class StandaloneInputModule : PointerInputModule
    {
    }

    /// <summary>Base of raycasters.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    /// <summary>Data sent with any UI event.</summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        internal EventSystem eventSystem { get; }
    }

    /// <summary>Data sent with pointer events: the pointer's screen position (pixels) and the press camera.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }

        /// <summary>The camera of the canvas the press hit; null for overlay canvases (all of them here).</summary>
        public Camera pressEventCamera { get; internal set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
