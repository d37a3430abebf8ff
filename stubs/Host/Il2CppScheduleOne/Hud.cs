// Stand-in for the game's on-screen UI: the HUD canvas, notifications (recorded and shown for their
// duration), the compass with its tracked elements, and the controller-selection panel.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.UI
{
    public class HUD : Singleton<HUD>
    {
        public Canvas canvas;
        public RectTransform QuestEntryContainer;
    }

    public class UISelectable : MonoBehaviour { }

    // Controller navigation between selectables: nothing navigates here.
    public class UIPanel : MonoBehaviour
    {
        public void AddSelectable(UISelectable s) { }
    }

    public class NotificationsManager : Singleton<NotificationsManager>
    {
        public class Notification
        {
            public string Title, Subtitle;
            public float Duration, ShownAt;
            public GameObject Entry;
        }

        // Every notification ever shown, oldest first; Entry is its on-screen line while it lasts.
        public readonly List<Notification> Sent = new List<Notification>();
        public RectTransform EntryContainer;

        /// <summary>
        /// The icon and playSound arguments are ignored in this stub, and no sound plays; the
        /// game's notification shows the given icon beside its title and subtitle.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true)
        {
            var n = new Notification { Title = title, Subtitle = subtitle, Duration = duration, ShownAt = Time.time };
            if (EntryContainer != null)
            {
                n.Entry = Il2CppScheduleOne.UI.Phone.Messages.MessagesApp.NewLine(EntryContainer, "Notification", title + " - " + subtitle).gameObject;
            }
            Sent.Add(n);
        }

        void Update()
        {
            foreach (var n in Sent)
                if (n.Entry != null && Time.time - n.ShownAt >= n.Duration) { Object.Destroy(n.Entry); n.Entry = null; }
        }
    }
}

namespace Il2CppScheduleOne.UI.Compass
{
    public class CompassManager : Singleton<CompassManager>
    {
        public class Element
        {
            public Transform Transform;
            public RectTransform Rect;
            public bool Visible;
            public float Angle;
        }

        public readonly List<Element> Elements = new List<Element>();
        public RectTransform ElementContainer;
        public float Width = 600f, FieldOfView = 180f;

        public Element AddElement(Transform target, RectTransform iconPrefab, bool visible = true)
        {
            var e = new Element { Transform = target, Visible = visible };
            if (iconPrefab != null && ElementContainer != null)
                e.Rect = Object.Instantiate(iconPrefab.gameObject, ElementContainer).GetComponent<RectTransform>();
            Elements.Add(e);
            Place(e, Camera.main);
            return e;
        }

        public void RemoveElement(Element e, bool destroyRect = true)
        {
            if (e == null) return;
            Elements.Remove(e);
            if (destroyRect && e.Rect != null) Object.Destroy(e.Rect.gameObject);
        }

        void Update() { if (Elements.Count == 0) return; var cam = Camera.main; foreach (var e in Elements) Place(e, cam); }

        // The icon slides along the strip by the target's bearing from where the camera faces.
        void Place(Element e, Camera cam)
        {
            if (cam == null || e.Transform == null) return;
            Vector3 to = e.Transform.position - cam.transform.position, fw = cam.transform.forward;
            to.y = 0f; fw.y = 0f;
            e.Angle = System.MathF.Atan2(fw.z * to.x - fw.x * to.z, fw.x * to.x + fw.z * to.z) * Mathf.Rad2Deg;
            if (e.Rect == null) return;
            e.Rect.gameObject.SetActive(e.Visible && Mathf.Abs(e.Angle) <= FieldOfView / 2f);
            e.Rect.anchoredPosition = new Vector2(e.Angle / FieldOfView * Width, 0f);
        }
    }
}
