// Stand-in for UnityEngine's UI geometry (RectTransform, RectTransformUtility, Canvas, CanvasGroup,
// RenderMode, RectOffset): rects computed from the parent's rect and the anchors; a screen-space root
// canvas covers the screen (world units = screen pixels), divided by its CanvasScaler's factor.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    // UI components carry this so AddComponent gives their object a RectTransform first.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type t) { type = t; }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    // Layout padding; nothing here lays out, so the sides are not kept.
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), anchoredPosition, sizeDelta = new Vector2(100f, 100f);
        Vector2 pv = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get => ScreenCanvas != null ? new Vector2(0.5f, 0.5f) : pv; set => pv = value; }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pv);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Mul(d, new Vector2(1f - pv.x, 1f - pv.y)); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, new Vector2(1f - pv.x, 1f - pv.y));
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Mul(d, pv); }
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t) => new Vector2(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y);

        // The canvas that makes this the screen's rect: a screen-space canvas with no canvas above it.
        internal Canvas ScreenCanvas
        {
            get
            {
                var c = go?.GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.WorldSpace) return null;
                for (var p = par; p != null; p = p.par) if (p.gameObject.GetComponent<Canvas>() != null) return null;
                return c;
            }
        }
        Rect ParentRect => par is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                var sc = ScreenCanvas;
                Vector2 size = sc != null ? new Vector2(Screen.width, Screen.height) / sc.Scale : Mul(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                var min = -Mul(size, sc != null ? new Vector2(0.5f, 0.5f) : pv);
                return new Rect(min.x, min.y, size.x, size.y);
            }
        }

        // The pivot's place in the parent: the anchor point inside the parent's rect plus anchoredPosition.
        public override Vector3 localPosition
        {
            get
            {
                if (ScreenCanvas != null) { var w = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); return par == null ? w : par.InverseTransformPoint(w); }
                var r = ParentRect; var p = r.position + Mul(r.size, Lerp(anchorMin, anchorMax, pv)) + anchoredPosition;
                return new Vector3(p.x, p.y, lp.z);
            }
            set { var r = ParentRect; anchoredPosition = (Vector2)value - r.position - Mul(r.size, Lerp(anchorMin, anchorMax, pv)); lp.z = value.z; }
        }
        public override Vector3 localScale
        {
            get { var sc = ScreenCanvas; return sc != null ? Vector3.one * sc.Scale : ls; }
            set => ls = value;
        }
    }

    public static class RectTransformUtility
    {
        // A null camera means screen pixels are world units (overlay canvases); otherwise the camera's ray.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(ray.direction, n);
            if (Math.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / den;
            if (cam != null && t < 0f) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(t));
            return true;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public Camera worldCamera;
        // Layout is computed when read, so there is nothing to flush.
        public static void ForceUpdateCanvases() { }
        internal float Scale
        {
            get
            {
                var s = go?.GetComponent<CanvasScaler>();
                if (s == null || !s.enabled || s.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize || s.referenceResolution.x <= 0 || s.referenceResolution.y <= 0) return 1f;
                float lw = MathF.Log2(Screen.width / s.referenceResolution.x), lh = MathF.Log2(Screen.height / s.referenceResolution.y);
                return MathF.Pow(2f, lw + (lh - lw) * s.matchWidthOrHeight);
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
