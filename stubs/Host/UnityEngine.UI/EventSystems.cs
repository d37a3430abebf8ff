// Stand-in for UnityEngine.EventSystems (EventSystem, EventTrigger, event data) plus the stub hook
// UiInput, through which the start's pointer commands reach the UI: each event goes to the first
// object from the target up its parents that handles it (enter/exit go to every object up the chain),
// as the event system does for raycast hits. Disabled canvases and raycasters block their objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class BaseEventData { }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();
        // Entries hold run-time listeners only, which a copy does not get.
        internal override void OnCloned() { base.OnCloned(); triggers = new List<Entry>(); }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public EventSystem() { current = this; }
        public void SetSelectedGameObject(GameObject g) { }
        public bool IsPointerOverGameObject() => UiInput.PointerOverUi();
    }

    // Stub hook for the start. Each call returns whether some object handled the event.
    public static class UiInput
    {
        static GameObject over;
        public static bool Click(GameObject g) => Send(g, EventTriggerType.PointerClick, true);
        public static bool Down(GameObject g) => Send(g, EventTriggerType.PointerDown, true);
        public static bool Up(GameObject g) => Send(g, EventTriggerType.PointerUp, true);
        public static bool Enter(GameObject g) { over = g; return Send(g, EventTriggerType.PointerEnter, false); }
        public static bool Exit(GameObject g) { if (over == g) over = null; return Send(g, EventTriggerType.PointerExit, false); }
        // Replaces the text of the input field at g (or above it), as typing over a full selection would.
        public static bool Type(GameObject g, string s)
        {
            var f = g != null && Reachable(g) ? g.GetComponentInParent<InputField>() : null;
            if (f == null || !f.isActiveAndEnabled || !f.interactable) return false;
            f.text = f.Typed(s);
            return true;
        }

        static bool Send(GameObject g, EventTriggerType type, bool bubble)
        {
            if (g == null || !Reachable(g)) return false;
            var data = new BaseEventData();
            bool any = false;
            for (var t = g.transform; t != null; t = t.parent)
            {
                var hs = t.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled && Handles(b, type)).ToArray();
                if (hs.Length == 0) continue;
                foreach (var h in hs) Run(h, type, data);
                any = true;
                if (bubble) break;
            }
            return any;
        }
        // An EventTrigger takes every kind; a control takes the pointer states, a button the click.
        static bool Handles(MonoBehaviour b, EventTriggerType type) => b is EventTrigger
            || (b is Selectable && type <= EventTriggerType.PointerUp) || (b is Button && type == EventTriggerType.PointerClick);
        static void Run(MonoBehaviour h, EventTriggerType type, BaseEventData data)
        {
            // As in the event system, a handler's exception is logged and the others still run.
            try
            {
                if (h is EventTrigger et) foreach (var e in et.triggers.ToArray()) { if (e != null && e.eventID == type) e.callback?.Invoke(data); }
                if (h is Button b && type == EventTriggerType.PointerClick && b.interactable) b.onClick.Invoke();
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        // Active, and no disabled canvas above it; the nearest raycaster above it must be on.
        static bool Reachable(GameObject g)
        {
            if (!g.activeInHierarchy) return false;
            bool ray = false;
            for (var t = g.transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>(); if (c != null && !c.enabled) return false;
                var r = t.GetComponent<GraphicRaycaster>(); if (!ray && r != null) { if (!r.enabled) return false; ray = true; }
            }
            return true;
        }

        // The hovered object, or any raycast-target graphic under the mouse.
        internal static bool PointerOverUi()
        {
            Vector2 p = Input.mousePosition;
            // The hovered object counts while the mouse is still on it.
            if (over != null && Reachable(over) && Hit(over.transform as RectTransform, p)) return true;
            foreach (var g in Resources.FindObjectsOfTypeAll<Graphic>())
                if (g.raycastTarget && g.isActiveAndEnabled && Reachable(g.gameObject) && Hit(g.rectTransform, p)) return true;
            return false;
        }
        static bool Hit(RectTransform rt, Vector2 p)
        {
            Canvas root = null;
            if (rt == null) return false;
            for (var t = rt.transform; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
            if (root == null) return false;
            Camera cam = root.renderMode != RenderMode.WorldSpace ? null : root.worldCamera != null ? root.worldCamera : Camera.main;
            if (root.renderMode == RenderMode.WorldSpace && cam == null) return false;
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, p, cam, out var l) && rt.rect.Contains(l);
        }
    }
}
