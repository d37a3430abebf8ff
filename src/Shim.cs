/*
 * Draws UI charts on the CPU and tracks pointer input over UI rects, plus a held-box visual for a
 * carried item. Each chart fills a Color32 buffer through its subclass Draw, which uses the Blend,
 * Fill, Line and Area helpers. The buffer is uploaded to a Texture2D shown by a RawImage. Charts
 * and pointer zones add themselves to ShimHost's static lists when created. ShimHost.Tick polls
 * every zone for hover, drag and scroll, redraws charts that are dirty or resized, and drops
 * entries whose RectTransform has been destroyed. Callers read the accumulated scroll and drag
 * through the Take methods, which reset them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using MelonLoader.Utils;

namespace CryptoMod
{
    // ---- chart base: unit-square RawImage painted with a Texture2D ----
    public abstract class ChartBase
    {
        /// <summary>
        /// Unity's overloaded equality makes this compare equal to null once the GameObject is
        /// destroyed, and ShimHost.Tick relies on that to unregister the chart.
        /// </summary>
        internal RectTransform rt;
        internal RawImage img;
        internal Texture2D tex;
        /// <summary>
        /// Row-major buffer indexed y * W + x, with row 0 at the bottom, matching the layout
        /// SetPixels32 expects.
        /// </summary>
        internal Color32[] pixels;
        internal int W, H;
        /// <summary>
        /// Starts true so the first ShimHost.Tick paints the chart.
        /// </summary>
        internal bool dirty = true;

        /// <summary>
        /// unit is rect width per texture pixel, and subclasses divide their Thin setting by it to
        /// get a thickness in pixels.
        /// </summary>
        protected abstract void Draw(float unit);

        public bool raycastTarget
        {
            get { return img != null && img.raycastTarget; }
            set { if (img != null) img.raycastTarget = value; }
        }
        public GameObject gameObject { get { return rt != null ? rt.gameObject : null; } }

        public void SetVerticesDirty() { dirty = true; }

        /// <summary>
        /// go must already carry a RectTransform. The image ignores raycasts so clicks reach
        /// whatever lies underneath.
        /// </summary>
        protected void Attach(GameObject go)
        {
            rt = go.GetComponent<RectTransform>();
            img = go.AddComponent<RawImage>();
            img.raycastTarget = false;
            img.color = Color.white;
            ShimHost.Charts.Add(this);
        }

        internal void Redraw()
        {
            dirty = false;
            Rect r = rt.rect;
            // Match aspect so thin = identical pixel width on both axes
            int w = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(r.width)), 8, 900);
            // Example: a 1200 x 4 rect gives a 900 x 8 texture, which the RawImage then stretches
            // over the rect.
            int h = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(r.height)), 8, 600);
            // The texture and buffer are only rebuilt when the clamped size changes, and the old
            // texture is destroyed so its native memory is released.
            if (tex == null || w != W || h != H)
            {
                if (tex != null) UnityEngine.Object.Destroy(tex);
                W = w; H = h;
                tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                pixels = new Color32[W * H];
                img.texture = tex;
            }
            // Blend composites onto what is already in the buffer, so it must start fully
            // transparent on every redraw.
            Array.Clear(pixels, 0, pixels.Length);
            // Example: a 1200-wide rect with W = 900 gives unit 1.333. The 0.01 floor keeps Thin /
            // unit finite when the rect width is zero.
            Draw(Mathf.Max(0.01f, Mathf.Abs(r.width) / W));
            tex.SetPixels32(pixels);
            // false skips mipmap generation, since the texture has no mipmaps.
            tex.Apply(false);
        }

        // blend a pixel in, doing the work ourselves so GPU sleight-of-hand
        // (erase pass, mask, remap) can never break the look
        protected void Blend(int x, int y, Color c, float a)
        {
            // Source-over compositing with straight alpha: the output alpha is sa + da(1 - sa),
            // and each colour channel is the alpha-weighted mix divided by that alpha. Onto a
            // transparent pixel (da = 0) this leaves exactly colour c at alpha sa.
            if (x < 0 || y < 0 || x >= W || y >= H) return;
            float sa = Mathf.Clamp01(c.a * a);
            // Zero coverage is skipped, which also prevents dividing by an output alpha of 0 on a
            // transparent pixel.
            if (sa <= 0) return;
            int i = y * W + x;
            Color32 d = pixels[i];
            float da = d.a / 255f;
            float oa = sa + da * (1 - sa);
            float inv = (1 - sa);
            float r = (c.r * sa + (d.r / 255f) * da * inv) / oa;
            float g = (c.g * sa + (d.g / 255f) * da * inv) / oa;
            float b = (c.b * sa + (d.b / 255f) * da * inv) / oa;
            pixels[i] = new Color32((byte)Mathf.Clamp(r * 255, 0, 255),
                                (byte)Mathf.Clamp(g * 255, 0, 255),
                                (byte)Mathf.Clamp(b * 255, 0, 255),
                                (byte)Mathf.Clamp(oa * 255, 0, 255));
        }

        // crisp solid rect with fractional coverage on the edges (no AA on interior)
        protected void Fill(float x0, float y0, float x1, float y1, Color c)
        {
            // The corners may be passed in any order.
            if (x1 < x0) { float t = x0; x0 = x1; x1 = t; }
            if (y1 < y0) { float t = y0; y0 = y1; y1 = t; }
            int ya = Mathf.Max(0, Mathf.FloorToInt(y0));
            int yb = Mathf.Min(H, Mathf.CeilToInt(y1));
            int xa = Mathf.Max(0, Mathf.FloorToInt(x0));
            int xb = Mathf.Min(W, Mathf.CeilToInt(x1));
            for (int y = ya; y < yb; y++)
            {
                // Fractional edge coverage. Example: y0 = 2.3 and y1 = 4.6 give row 2 a coverage
                // of 0.7, row 3 a coverage of 1 and row 4 a coverage of 0.6. Corner pixels get the
                // product cx * cy.
                float cy = Mathf.Clamp01(Mathf.Min(y + 1, y1) - Mathf.Max(y, y0));
                for (int x = xa; x < xb; x++)
                {
                    float cx = Mathf.Clamp01(Mathf.Min(x + 1, x1) - Mathf.Max(x, x0));
                    Blend(x, y, c, cy * cx);
                }
            }
        }

        // anti-aliased segment, round-ish joins
        protected void Line(float x0, float y0, float x1, float y1, float t, Color c)
        {
            // The half width is never below 0.5, so a stroke is at least one pixel wide.
            float half = Mathf.Max(0.5f, t * 0.5f);
            float dx = x1 - x0, dy = y1 - y0;
            float len2 = dx * dx + dy * dy;
            // The bounding box is grown by half + 1 on every side so the soft edge fits, then
            // clipped to the texture.
            int ya = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(y0, y1) - half - 1));
            int yb = Mathf.Min(H - 1, Mathf.CeilToInt(Mathf.Max(y0, y1) + half + 1));
            int xa = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(x0, x1) - half - 1));
            int xb = Mathf.Min(W - 1, Mathf.CeilToInt(Mathf.Max(x0, x1) + half + 1));
            for (int y = ya; y <= yb; y++)
            {
                // Distances are measured from pixel centres relative to the start point.
                float py = y + 0.5f - y0;
                for (int x = xa; x <= xb; x++)
                {
                    float px = x + 0.5f - x0;
                    // The projection is clamped to the segment, so past either end the distance is
                    // taken to that endpoint, which gives round caps. A zero-length segment draws
                    // a dot.
                    float proj = len2 > 1e-6f ? Mathf.Clamp01((px * dx + py * dy) / len2) : 0f;
                    float ex = px - proj * dx, ey = py - proj * dy;
                    float d = Mathf.Sqrt(ex * ex + ey * ey);
                    // Coverage falls from 1 at distance half - 0.5 to 0 at half + 0.5. Example:
                    // with half = 1, a pixel at d = 1 gets 0.5.
                    float cov = Mathf.Clamp01(half + 0.5f - d);
                    if (cov > 0) Blend(x, y, c, cov);
                }
            }
        }

        // vertical gradient fill under a polyline x0,y0 -> x1,y1 (piecewise linear segment)
        protected void Area(float x0, float y0, float x1, float y1, Color top, Color bottom)
        {
            int xa = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(x0, x1)));
            // Covers the columns whose left edge lies in [x0, x1). Example: x0 = 10 and x1 = 20
            // cover columns 10 through 19, so neighbouring segments don't fill a shared column
            // twice.
            int xb = Mathf.Min(W - 1, Mathf.CeilToInt(Mathf.Max(x0, x1)) - 1);
            for (int x = xa; x <= xb; x++)
            {
                // The height is sampled at each column centre. For a near-vertical segment the
                // column takes y0.
                float t = Mathf.Abs(x1 - x0) > 0.0001f ? Mathf.Clamp01((x + 0.5f - x0) / (x1 - x0)) : 0f;
                float top_y = Mathf.Lerp(y0, y1, t); // height above bottom edge (pixels)
                int ya = Mathf.Min(H, Mathf.CeilToInt(top_y));
                for (int y = 0; y < ya; y++)
                {
                    // f runs from near 0 at the bottom row to near 1 at the line. A fill under
                    // half a pixel tall uses the top colour outright.
                    float f = top_y > 0.5f ? (y + 0.5f) / top_y : 1f;
                    Blend(x, y, Color.Lerp(bottom, top, f), 1f);
                }
            }
        }
    }

    // ---- candlestick chart, vertical price range lo..hi ----
    public class ChartGraphic : ChartBase
    {
        /// <summary>
        /// Drawn left to right, one equal-width slot per entry. Candle code is not shown here, and
        /// its fields are only used as values mapped through YOf.
        /// </summary>
        public List<Candle> Source;
        /// <summary>
        /// Fraction of the height left empty above Hi and below Lo.
        /// </summary>
        public const float PadV = 0.05f;
        public float Lo = 0f, Hi = 1f;
        /// <summary>
        /// Fraction of the width on the right that the plot does not use.
        /// </summary>
        public float AxisFrac = 0.13f;
        /// <summary>
        /// Stroke thickness in rect units, converted to pixels through unit.
        /// </summary>
        public float Thin = 1f;
        public float Alpha = 1f;
        public bool LiveLine = true;
        public Color Up = new Color(0.20f, 0.88f, 0.58f, 1f);
        public Color Down = new Color(0.96f, 0.30f, 0.36f, 1f);

        public static ChartGraphic Make(GameObject go)
        {
            ChartGraphic g = new ChartGraphic();
            g.Attach(go);
            return g;
        }

        private float YOf(float p)
        {
            // The floor avoids dividing by zero when Hi equals Lo. Values outside Lo..Hi land in
            // the padding or off the texture, where the fills clip them.
            float r = Mathf.Max(Hi - Lo, 1e-12f);
            // Example: H = 200, Lo = 10, Hi = 20 and p = 15 give 200 * (0.05 + 0.5 * 0.9) = 100.
            return H * (PadV + (p - Lo) / r * (1f - 2f * PadV));
        }

        protected override void Draw(float unit)
        {
            float ph = Mathf.Max(1f, Thin / unit);
            float plotW = W - W * AxisFrac;
            // quiet gridlines
            for (int i = 0; i <= 4; i++)
            {
                // Five lines at the heights YOf gives to Lo, the quarter points and Hi.
                float y = H * (PadV + i / 4f * (1f - 2f * PadV));
                Fill(0, y - ph * 0.4f, plotW, y + ph * 0.4f, new Color(1, 1, 1, 0.07f));
            }
            // The gridlines are still drawn when there is no data.
            if (Source == null || Source.Count == 0) return;
            int n = Source.Count;
            // Example: W = 900 leaves plotW = 783. With 60 candles the slot is 13.05, the body
            // about 8.6 wide and the wick about 1.6.
            float slot = plotW / n;
            float body = Mathf.Max(ph * 1.4f, slot * 0.66f);
            float wick = Mathf.Max(ph * 0.8f, slot * 0.12f);
            Color up = Up, dn = Down;
            // Color is a struct, so scaling these copies leaves Up and Down untouched.
            up.a *= Alpha; dn.a *= Alpha;
            for (int i = 0; i < n; i++)
            {
                Candle c = Source[i];
                float cx = (i + 0.5f) * slot;
                Color col = c.C >= c.O ? up : dn;
                float yo = YOf(c.O), yc = YOf(c.C), yh = YOf(c.H), yl = YOf(c.L);
                float b0 = Mathf.Min(yo, yc), b1 = Mathf.Max(yo, yc);
                // A body thinner than 1.2 pixel-thicknesses is widened around its midpoint so flat
                // candles stay visible.
                if (b1 - b0 < ph * 1.2f) { float m = (b1 + b0) * 0.5f; b0 = m - ph * 0.6f; b1 = m + ph * 0.6f; }
                // The wick is drawn first so the body covers it.
                Fill(cx - wick * 0.5f, yl, cx + wick * 0.5f, yh, col);
                Fill(cx - body * 0.5f, b0, cx + body * 0.5f, b1, col);
            }
            if (!LiveLine) return;
            Candle last = Source[n - 1];
            float liveY = YOf(last.C);
            Color lc = last.C >= last.O ? Up : Down;
            lc.a = 0.55f * Alpha;
            float dash = Mathf.Max(4f, ph * 5f), gap = dash * 0.8f;
            // Dashes run leftward from the plot's right edge, and the last one is clipped at x =
            // 0.
            for (float x = plotW; x > 0; x -= dash + gap)
                Fill(Mathf.Max(0, x - dash), liveY - ph * 0.4f, x, liveY + ph * 0.4f, lc);
        }
    }

    // ---- price line with area fill (trend card) ----
    public class LineGraphic : ChartBase
    {
        /// <summary>
        /// Only the first Count entries are read, so Count must not exceed Pts.Length.
        /// </summary>
        public float[] Pts;
        public int Count;
        public float Lo = 0f, Hi = 1f;
        public bool AutoRange, ShowGrid, ShowAxis, LiveLine;
        public float AxisFrac = 0.13f;
        public float Thin = 1.5f;
        public float Alpha = 1f;
        public float FillAlpha = 0.22f;
        public Color LineColor = new Color(0.20f, 0.90f, 0.60f, 1f);

        public static LineGraphic Make(GameObject go)
        {
            LineGraphic g = new LineGraphic();
            g.Attach(go);
            return g;
        }

        protected override void Draw(float unit)
        {
            float ph = Mathf.Max(1f, Thin / unit);
            float lo = Lo, hi = Hi;
            // Example: values from 100 to 110 pad by 0.8, giving 99.2 to 110.8. A flat series pads
            // by 0.1% of its magnitude, plus a tiny constant so the range stays non-zero at 0.
            if (AutoRange && Pts != null && Count > 1)
            {
                lo = float.MaxValue; hi = float.MinValue;
                for (int i = 0; i < Count; i++) { if (Pts[i] < lo) lo = Pts[i]; if (Pts[i] > hi) hi = Pts[i]; }
                float pad = (hi - lo) * 0.08f;
                if (pad <= 0) pad = Mathf.Abs(hi) * 0.001f + 1e-12f;
                lo -= pad; hi += pad;
            }
            float range = Mathf.Max(hi - lo, 1e-12f);
            // Space on the right is reserved only when ShowAxis is set.
            float plotW = W - (ShowAxis ? W * AxisFrac : 0f);
            float padV = ShowGrid ? 0.05f : 0.06f;
            if (ShowGrid)
            {
                for (int i = 0; i <= 4; i++)
                {
                    float y = H * (padV + i / 4f * (1f - 2f * padV));
                    Fill(0, y - ph * 0.3f, plotW, y + ph * 0.3f, new Color(1, 1, 1, 0.07f));
                }
            }
            if (Pts == null || Count < 2) return;
            // Points are spaced evenly, the first at x = 0 and the last at plotW. Count is at
            // least 2 here, so the divisor is non-zero.
            float dx = plotW / (Count - 1);
            Color c = LineColor; c.a *= Alpha;
            // The area fades from FillAlpha * Alpha under the line to fully transparent at the
            // bottom.
            Color fill = LineColor; fill.a = FillAlpha * Alpha;
            Color fillBottom = LineColor; fillBottom.a = 0f;
            float prevX = 0, prevY = 0;
            // All area fills come before any line, so the strokes are drawn on top of them. After
            // this loop, prevY holds the last point's height, which the live line uses.
            for (int i = 0; i < Count; i++)
            {
                float x = dx * i, y = H * (padV + (Pts[i] - lo) / range * (1f - 2f * padV));
                if (i > 0 && FillAlpha > 0) Area(prevX, prevY, x, y, fill, fillBottom);
                prevX = x; prevY = y;
            }
            for (int i = 1; i < Count; i++)
            {
                float x0 = dx * (i - 1), x1 = dx * i;
                float y0 = H * (padV + (Pts[i - 1] - lo) / range * (1f - 2f * padV));
                // Same mapping as in the fill loop, recomputed for each segment end.
                float y1 = H * (padV + (Pts[i] - lo) / range * (1f - 2f * padV));
                Line(x0, y0, x1, y1, ph, c);
            }
            if (LiveLine)
            {
                Color lc = LineColor; lc.a = 0.5f * Alpha;
                float dash = Mathf.Max(4f, ph * 4f), gap = dash * 0.8f;
                // Dashed at the height of the final point.
                for (float x = plotW; x > 0; x -= dash + gap)
                    Fill(Mathf.Max(0, x - dash), prevY - ph * 0.3f, x, prevY + ph * 0.3f, lc);
            }
        }
    }

    // ---- transparent full-area hit catcher: scroll + drag without blocking widgets ----
    public class PointerZone
    {
        internal RectTransform rt;
        Canvas canvas;
        /// <summary>
        /// Pointer position as a 0..1 fraction of the rect from its bottom-left corner, or -1 when
        /// the zone is not active.
        /// </summary>
        public float FracX = -1, FracY = -1;
        public bool Inside, Dragging;
        public bool GotScrollEvent; // diagnostics: set once a scroll has reached this zone
        /// <summary>
        /// scroll counts wheel steps by sign only. dragX sums horizontal movement in local rect
        /// units. lastLocalX is the previous pointer x while dragging.
        /// </summary>
        float scroll, dragX, lastLocalX;

        public static PointerZone Attach(GameObject go)
        {
            PointerZone p = new PointerZone();
            p.rt = go.GetComponent<RectTransform>();
            ShimHost.Zones.Add(p);
            return p;
        }

        /// <summary>
        /// Each Take returns what has built up since the last call and then clears it.
        /// </summary>
        public float TakeScroll() { float s = scroll; scroll = 0; return s; }
        public float TakeDragX() { float d = dragX; dragX = 0; return d; }
        public float Width { get { return rt != null ? rt.rect.width : 0f; } }

        internal void Poll()
        {
            // An inactive zone resets its state and accumulates nothing.
            if (!rt.gameObject.activeInHierarchy) { Inside = false; Dragging = false; FracY = FracX = -1; return; }
            if (canvas == null) canvas = rt.GetComponentInParent<Canvas>();
            Camera cam = null;
            // Screen-space overlay canvases need a null camera for the conversion, while other
            // render modes use the canvas's world camera.
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) cam = canvas.worldCamera;
            Vector3 m = Input.mousePosition;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, new Vector2(m.x, m.y), cam, out local))
            { Inside = Dragging; return; }
            Rect r = rt.rect;
            // A zero-size rect leaves all state as it was.
            if (r.width <= 0 || r.height <= 0) return;
            float fx = (local.x - r.xMin) / r.width;
            float fy = (local.y - r.yMin) / r.height;
            bool over = fx >= 0 && fx <= 1 && fy >= 0 && fy <= 1;
            // A drag only starts on a press inside the rect, but it keeps tracking while the
            // button is held even outside it.
            if (Input.GetMouseButtonDown(0) && over) { Dragging = true; lastLocalX = local.x; }
            if (Dragging)
            {
                if (Input.GetMouseButton(0)) { dragX += local.x - lastLocalX; lastLocalX = local.x; }
                else Dragging = false;
            }
            Inside = over || Dragging;
            // Clamping makes a drag outside the rect report edge fractions.
            if (Inside) { FracX = Mathf.Clamp01(fx); FracY = Mathf.Clamp01(fy); }
            else { FracX = FracY = -1; }
            if (over)
            {
                float sdy = Input.mouseScrollDelta.y;
                // Every frame with wheel movement adds exactly ±1, so deltas of 0.1 and 3 both
                // count as one step.
                if (Mathf.Abs(sdy) > 0.001f) { scroll += Mathf.Sign(sdy); GotScrollEvent = true; }
            }
        }
    }

    // ---- drives the charts and zones once a frame (Core.OnUpdate) ----
    public static class ShimHost
    {
        public static readonly List<ChartBase> Charts = new List<ChartBase>();
        public static readonly List<PointerZone> Zones = new List<PointerZone>();

        public static void Tick()
        {
            // Entries whose object was destroyed (the phone app is rebuilt on a language switch)
            // are dropped, and a dropped chart's texture goes with it.
            for (int i = Zones.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt run without skipping entries that haven't been
                // visited yet.
                if (Zones[i].rt == null) Zones.RemoveAt(i);
                else Zones[i].Poll();
            }
            for (int i = Charts.Count - 1; i >= 0; i--)
            {
                ChartBase c = Charts[i];
                if (c.rt == null)
                {
                    if (c.tex != null) UnityEngine.Object.Destroy(c.tex);
                    Charts.RemoveAt(i);
                    continue;
                }
                // Inactive charts keep their dirty flag and are redrawn once they are shown again.
                if (!c.rt.gameObject.activeInHierarchy) continue;
                // The same size rule as Redraw, so a chart redraws when its rect was resized.
                Rect r = c.rt.rect;
                int w = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(r.width)), 8, 900), h = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(r.height)), 8, 600);
                if (c.dirty || c.tex == null || w != c.W || h != c.H) c.Redraw();
            }
        }
    }

    // ---- box screen item look ----
    public class HeldBoxView
    {
        Transform owner, box;
        /// <summary>
        /// Used by Place for distance. It keeps this default if Build returns early.
        /// </summary>
        Vector3 boxSize = Vector3.one * 0.25f;

        /// <summary>
        /// Also false when Build returned before creating the box.
        /// </summary>
        public bool Alive { get { return owner != null && box != null; } }

        bool isComputer;
        float equippedAt;
        public void Build(Transform parent, string itemId)
        {
            owner = parent;
            // On an early return, owner is set but box stays null, so Place and Tick do nothing.
            string partId = Core.PartIdOf(itemId);
            if (partId == null || Core.Instance == null || parent == null) return;
            Vector3 size = Core.PackageSize(partId);
            GameObject bx = new GameObject("Box");
            bx.transform.SetParent(parent, false);
            // Takes the grandparent's layer when there is one, and the parent's layer otherwise.
            bx.layer = parent.parent != null ? parent.parent.gameObject.layer : parent.gameObject.layer;
            Mesh model = Core.PackageModel(partId);
            bx.AddComponent<MeshFilter>().sharedMesh = model != null ? model : Core.PackageMesh();
            MeshRenderer mr = bx.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Core.Instance.PackageMaterial(partId);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // A model is used at its native scale. The fallback mesh is scaled by size / 100, for
            // example (50, 30, 20) becomes (0.5, 0.3, 0.2), and that same vector becomes boxSize.
            bx.transform.localScale = model != null ? Vector3.one : size / 100f;
            boxSize = model != null ? model.bounds.size : size / 100f;
            box = bx.transform;
            // Only this item reacts to clicks in Tick.
            isComputer = partId == Core.PcItemId;
            // Real time is unaffected by Time.timeScale.
            equippedAt = Time.realtimeSinceStartup;
            Place();
        }

        public void Tick()
        {
            if (!isComputer || box == null || Core.Instance == null) return;
            // ignore the first moments after equipping so the equipping click can't start placement
            if (Time.realtimeSinceStartup - equippedAt < 0.3f) return;
            if (!Input.GetMouseButtonDown(0)) return;
            // don't steal the click from game UI
            try
            {
                // A click is ignored while the player camera reports active UI elements. If this
                // check throws, the exception is swallowed and placement goes ahead.
                if (Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerCamera>.InstanceExists &&
                    Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerCamera>.Instance.ActiveUIElementCount > 0)
                    return;
            }
            catch { }
            Core.Instance.StartPlacementFromBox();
        }

        public void Place()
        {
            if (box == null) return;
            Camera cam = Camera.main;
            // Prefers the main camera, then the owner's parent, then the owner itself.
            Transform basis = cam != null ? cam.transform : (owner != null && owner.parent != null ? owner.parent : owner);
            if (basis == null) return;
            // push it out along the camera's forward with clearance scaled to the box,
            // then offset and rotate by the configured hold pose
            Vector3 s = boxSize;
            float longest = Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            // Example: a longest side of 0.5 gives 0.30 + 0.425 = 0.725, plus the configured
            // forward offset.
            float distance = 0.30f + longest * 0.85f + Core.HeldOffset.z;
            box.position = basis.position
                         + basis.forward * distance
                         + basis.up * (Core.HeldOffset.y - longest * 0.25f)
                         + basis.right * Core.HeldOffset.x;
            // The configured pitch and yaw are applied relative to the basis orientation.
            box.rotation = basis.rotation * Quaternion.Euler(Core.HeldPitch, Core.HeldYaw, 0f);
        }
    }
}
