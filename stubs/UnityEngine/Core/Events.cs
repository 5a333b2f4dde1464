// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates, UnityEvent). Headless; no drawing.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<object> listeners = new List<object>();

        public void RemoveAllListeners() => listeners.Clear();
    }

    /// <summary>Listeners run in the order they were added; Invoke works on a snapshot, so a listener may
    /// add or remove others.</summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction call) => listeners.RemoveAll(l => l.Equals(call));

        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) ((UnityAction)l)();
        }
    }
}
