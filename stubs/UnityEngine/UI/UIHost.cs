// Stand-in for Unity UI: UIHost, the host/test side of the UI (there is no pointer device to raycast with).
// Headless. What it does:
//  - Click(name): PointerDown(name) then PointerUp(name). A Button target raises onClick on the up.
//  - PointerDown(name): finds the first GameObject (in hierarchy order: roots in creation order, children in
//    sibling order) with that name that the pointer can reach, walks up from it to the first object with an
//    enabled IPointerDownHandler/IPointerUpHandler or Button, and sends OnPointerDown to its enabled handlers.
//    The PointerEventData's position is the centre of the named object's rect in screen pixels; pressEventCamera
//    is null. The press is held (EventSystem.IsPointerOverGameObject() is true) until PointerUp.
//  - PointerUp(name): sends OnPointerUp to what the held press went to (and, for an interactable Button, the
//    click); without a held press on that name, only OnPointerUp to the object's handlers.
//  - VisibleTexts(): the text of every active, enabled UI Text, in hierarchy order.
//  - ScreenCentre(name): where the first active object of that name with a RectTransform sits on screen
//    (pixels), e.g. to put a Touchscreen finger on an on-screen pad; null when there is none.
// Reachable means: activeInHierarchy; every enabled CanvasGroup on it or above it is interactable and blocks
// raycasts; and the nearest Canvas at or above it has an enabled GraphicRaycaster (as in Unity, where a canvas
// without one, or with it disabled, takes no pointer events). A Button also has to be interactable (its own flag
// and its CanvasGroups). Every call returns false / empty when nothing matches. Engine.Reset drops a held press.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UIHost
    {
        static GameObject s_Held;
        static GameObject s_HeldTarget;
        static PointerEventData s_HeldData;

#pragma warning disable CA2255 // the stand-in joins the frame loop when it loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            EngineHooks.Reset += ResetAll;
        }

        static void ResetAll()
        {
            s_Held = s_HeldTarget = null;
            s_HeldData = null;
            EventSystem.ResetAll();
        }

        /// <summary>Presses and releases the named UI object. False when nothing took the press.</summary>
        public static bool Click(string objectName)
        {
            if (!PointerDown(objectName))
                return false;
            PointerUp(objectName);
            return true;
        }

        /// <summary>Puts the pointer down on the named UI object and holds it there. False when nothing took it.</summary>
        public static bool PointerDown(string objectName)
        {
            if (s_Held != null)
                PointerUp(s_Held.name);
            s_Held = s_HeldTarget = null;
            s_HeldData = null;

            GameObject go = FindReachable(objectName);
            GameObject target = go != null ? HandlerObject(go) : null;
            if (target == null)
                return false;

            var data = EventAt(go);
            bool delivered = false;
            foreach (var b in EnabledBehaviours(target))
            {
                if (b is IPointerDownHandler h)
                {
                    h.OnPointerDown(data);
                    delivered = true;
                }
                else if (b is Button button && button.IsInteractable())
                {
                    delivered = true;
                }
            }
            if (!delivered)
                return false;
            s_Held = go;
            s_HeldTarget = target;
            s_HeldData = data;
            return true;
        }

        /// <summary>Lifts the pointer from the named UI object. False when nothing took it.</summary>
        public static bool PointerUp(string objectName)
        {
            if (s_Held != null && s_Held.name == objectName)
            {
                GameObject target = s_HeldTarget;
                var data = s_HeldData;
                s_Held = s_HeldTarget = null;
                s_HeldData = null;
                if (target == null)
                    return false;
                bool delivered = SendUp(target, data);
                foreach (var b in EnabledBehaviours(target))
                    if (b is Button button && target.activeInHierarchy && button.Click())
                        delivered = true;
                return delivered;
            }

            GameObject go = FindReachable(objectName);
            GameObject handler = go != null ? HandlerObject(go) : null;
            return handler != null && SendUp(handler, EventAt(go));
        }

        /// <summary>The text of every active, enabled Text, in hierarchy order.</summary>
        public static string[] VisibleTexts()
        {
            var result = new List<string>();
            foreach (var go in ActiveHierarchy())
                foreach (var b in EnabledBehaviours(go))
                    if (b is Text t)
                        result.Add(t.text);
            return result.ToArray();
        }

        /// <summary>The screen centre (pixels) of the first active object of that name with a RectTransform, or null.</summary>
        public static Vector2? ScreenCentre(string objectName)
        {
            foreach (var go in ActiveHierarchy())
                if (go.name == objectName && go.transform is RectTransform rt)
                    return rt.ScreenCentre();
            return null;
        }

        /// <summary>A press made through PointerDown is still held on a live, active object.</summary>
        internal static bool PointerHeld => s_Held != null && s_Held.activeInHierarchy;

        /// <summary>Every enabled CanvasGroup on <paramref name="t"/> or above it passes the test.</summary>
        internal static bool GroupsAllow(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !test(g))
                    return false;
            }
            return true;
        }

        static bool SendUp(GameObject target, PointerEventData data)
        {
            bool delivered = false;
            foreach (var b in EnabledBehaviours(target))
            {
                if (b is IPointerUpHandler h)
                {
                    h.OnPointerUp(data);
                    delivered = true;
                }
            }
            return delivered;
        }

        static PointerEventData EventAt(GameObject go)
        {
            var rt = go.transform as RectTransform;
            return new PointerEventData(EventSystem.current)
            {
                position = rt != null ? rt.ScreenCentre() : new Vector2(0f, 0f),
                pressEventCamera = null,
            };
        }

        /// <summary>The first object at or above <paramref name="go"/> that handles pointer presses.</summary>
        static GameObject HandlerObject(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (var b in EnabledBehaviours(t.gameObject))
                    if (b is IPointerDownHandler || b is IPointerUpHandler || b is Button)
                        return t.gameObject;
            return null;
        }

        static GameObject FindReachable(string objectName)
        {
            if (objectName == null)
                return null;
            foreach (var go in ActiveHierarchy())
                if (go.name == objectName && Reachable(go))
                    return go;
            return null;
        }

        static bool Reachable(GameObject go)
        {
            if (!go.activeInHierarchy || !GroupsAllow(go.transform, g => g.interactable && g.blocksRaycasts))
                return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() == null)
                    continue;
                var raycaster = t.GetComponent<GraphicRaycaster>();
                return raycaster != null && raycaster.enabled;
            }
            return false;
        }

        static List<MonoBehaviour> EnabledBehaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            foreach (var b in go.transform.GetComponents<MonoBehaviour>())
                if (b != null && b.isActiveAndEnabled)
                    list.Add(b);
            return list;
        }

        /// <summary>Every active GameObject, depth first: roots in creation order, children in sibling order.</summary>
        static List<GameObject> ActiveHierarchy()
        {
            var result = new List<GameObject>();
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t.parent == null)
                    Walk(t, result);
            return result;
        }

        static void Walk(Transform t, List<GameObject> result)
        {
            if (!t.gameObject.activeSelf)
                return;
            result.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++)
                Walk(t.GetChild(i), result);
        }
    }
}
