/*
 * Draws icon sprites in code and adds coloured quads to UI meshes. Init fills the static sprite
 * fields once, each through Shape, which rasterises a point test over the square from -1 to 1 into
 * a white texture. The alpha of each pixel is the covered fraction of that pixel. Polygon icons
 * test points with InPoly against vertex arrays built in Init, and Quad4 and Fill append quads to
 * a VertexHelper.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public static class Gfx
    {
        public static Sprite Circle, Dashboard, Market, Portfolio, History, Settings, Power;
        public static Sprite Star, Bell, Search;
        public static Sprite TriUp, TriDown, TriLeft, TriRight, Bolt;

        static float[] starPoly, triUp, triDown, triLeft, triRight, boltPoly;

        public static void Init()
        {
            // Repeat calls return at once, because Circle is the first sprite assigned below.
            if (Circle != null) return;
            starPoly = new float[20];
            // Ten points alternate between radius 0.92 and radius 0.40, starting straight up and
            // stepping 36 degrees, which traces a five-pointed star.
            for (int i = 0; i < 10; i++)
            {
                float ang = Mathf.PI / 2f + i * Mathf.PI / 5f;
                float rad = (i % 2 == 0) ? 0.92f : 0.40f;
                starPoly[i * 2]     = Mathf.Cos(ang) * rad;
                starPoly[i * 2 + 1] = Mathf.Sin(ang) * rad;
            }
            triUp    = new float[] { 0f, 0.6f, -0.7f, -0.45f, 0.7f, -0.45f };
            triDown  = new float[] { 0f, -0.6f, -0.7f, 0.45f, 0.7f, 0.45f };
            triLeft  = new float[] { -0.6f, 0f, 0.45f, 0.7f, 0.45f, -0.7f };
            triRight = new float[] { 0.6f, 0f, -0.45f, 0.7f, -0.45f, -0.7f };
            boltPoly = new float[] { 0.15f, 0.9f, -0.45f, -0.05f, -0.02f, -0.05f, -0.2f, -0.9f, 0.45f, 0.1f, 0.02f, 0.1f };

            Circle = Shape(48, (x, y) => x * x + y * y <= 0.9f * 0.9f);
            // Four squares, one per quadrant, separated by a gap 0.24 wide along both axes.
            Dashboard = Shape(48, (x, y) =>
            {
                float ax = Mathf.Abs(x), ay = Mathf.Abs(y);
                return ax > 0.12f && ax < 0.82f && ay > 0.12f && ay < 0.82f;
            });
            // Three bars rising from y = -0.85, with tops at -0.05, 0.4 and 0.85 from left to
            // right.
            Market = Shape(48, (x, y) =>
            {
                if (y < -0.85f || y > 0.85f) return false;
                if (x > -0.8f && x < -0.42f && y < -0.05f) return true;
                if (x > -0.19f && x < 0.19f && y < 0.4f) return true;
                if (x > 0.42f && x < 0.8f) return true;
                return false;
            });
            // A disc of radius 0.8 centred at (-0.1, -0.1) with its upper-right quarter removed,
            // plus a smaller quarter-disc offset into that gap.
            Portfolio = Shape(48, (x, y) =>
            {
                float bx = x + 0.1f, by = y + 0.1f;
                bool back = bx * bx + by * by <= 0.64f && (bx <= 0 || by <= 0);
                float fx = x - 0.1f, fy = y - 0.1f;
                bool front = fx > 0.04f && fy > 0.04f && fx * fx + fy * fy <= 0.55f;
                return back || front;
            });
            History = Shape(48, (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                bool ring = r <= 0.88f && r >= 0.68f;
                bool minuteHand = Mathf.Abs(x) <= 0.07f && y >= -0.05f && y <= 0.5f;
                bool hourHand = Mathf.Abs(y) <= 0.07f && x >= -0.05f && x <= 0.38f;
                return ring || minuteHand || hourHand;
            });
            // A ring from radius 0.3 to 0.62, plus eight teeth between radii 0.5 and 0.9 wherever
            // cos(8θ) exceeds 0.15.
            Settings = Shape(48, (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                if (r <= 0.62f && r >= 0.3f) return true;
                float ang = Mathf.Atan2(y, x);
                return r > 0.5f && r <= 0.9f && Mathf.Cos(8f * ang) > 0.15f;
            });
            Power = Shape(48, (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                bool ring = r <= 0.78f && r >= 0.55f && !(Mathf.Abs(x) < 0.22f && y > 0f);
                bool stem = Mathf.Abs(x) <= 0.08f && y >= 0.1f && y <= 0.85f;
                return ring || stem;
            });
            Star = Shape(48, (x, y) => InPoly(x, y, starPoly));
            // A dome of radius 0.55 (0.3025 is its square) above y = -0.1, a body that widens down
            // to y = -0.5, and a small disc below it.
            Bell = Shape(48, (x, y) =>
            {
                bool dome = y >= -0.1f && x * x + (y - 0.1f) * (y - 0.1f) <= 0.3025f;
                bool body = y < -0.1f && y >= -0.5f && Mathf.Abs(x) <= 0.55f + (-0.1f - y) * 0.3f;
                bool clap = x * x + (y + 0.76f) * (y + 0.76f) <= 0.08f * 0.08f;
                return dome || body || clap;
            });
            Search = Shape(48, (x, y) =>
            {
                float gx = x + 0.15f, gy = y - 0.15f;
                float gr = Mathf.Sqrt(gx * gx + gy * gy);
                if (gr <= 0.55f && gr >= 0.38f) return true;
                // Projects the point onto the handle segment from (0.25, -0.25) to (0.8, -0.8),
                // whose squared length is 0.55 * 1.1. Clamping t to 0..1 rounds the ends into a
                // capsule of radius 0.09.
                float t = Mathf.Clamp01(((x - 0.25f) * 0.55f + (y + 0.25f) * -0.55f) / (0.55f * 1.1f));
                float hx = 0.25f + 0.55f * t, hy = -0.25f - 0.55f * t;
                float dx = x - hx, dy = y - hy;
                return dx * dx + dy * dy <= 0.09f * 0.09f;
            });
            TriUp = Shape(32, (x, y) => InPoly(x, y, triUp));
            TriDown = Shape(32, (x, y) => InPoly(x, y, triDown));
            TriLeft = Shape(32, (x, y) => InPoly(x, y, triLeft));
            TriRight = Shape(32, (x, y) => InPoly(x, y, triRight));
            Bolt = Shape(48, (x, y) => InPoly(x, y, boltPoly));
        }

        public static Sprite Shape(int size, System.Func<float, float, bool> f)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            for (int py = 0; py < size; py++)
            for (int px = 0; px < size; px++)
            {
                int hits = 0;
                // Tests a 3×3 grid of samples inside each pixel; an edge pixel with 4 of 9 samples
                // inside gets alpha 4/9 ≈ 0.44. At size 48 the first sample sits at about -0.993.
                for (int sy = 0; sy < 3; sy++) for (int sx = 0; sx < 3; sx++)
                {
                    float x = ((px + (sx + 0.5f) / 3f) / size) * 2f - 1f;
                    float y = ((py + (sy + 0.5f) / 3f) / size) * 2f - 1f;
                    if (f(x, y)) hits++;
                }
                // The colour stays white, so an Image's colour alone tints the icon.
                tex.SetPixel(px, py, new Color(1f, 1f, 1f, hits / 9f));
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        public static bool InPoly(float x, float y, float[] p)
        {
            bool inside = false;
            int n = p.Length / 2;
            // Even-odd ray test over x,y pairs: each edge whose ends straddle y flips inside when
            // its crossing lies right of x. The straddle check also skips horizontal edges, so the
            // division never gets a zero denominator.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                float xi = p[i * 2], yi = p[i * 2 + 1];
                float xj = p[j * 2], yj = p[j * 2 + 1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        public static void Quad4(UnityEngine.UI.VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d,
            Color ca, Color cb, Color cc, Color cd)
        {
            // Offsets indices by the vertices already present, so many quads can share one
            // VertexHelper.
            int o = vh.currentVertCount;
            UIVertex v = UIVertex.simpleVert;
            v.color = ca; v.position = new Vector3(a.x, a.y); vh.AddVert(v);
            v.color = cb; v.position = new Vector3(b.x, b.y); vh.AddVert(v);
            v.color = cc; v.position = new Vector3(c.x, c.y); vh.AddVert(v);
            v.color = cd; v.position = new Vector3(d.x, d.y); vh.AddVert(v);
            vh.AddTriangle(o, o + 1, o + 2);
            // Triangles a-b-c and c-d-a cover the quad when the corners go around in order.
            vh.AddTriangle(o + 2, o + 3, o);
        }

        public static void Fill(UnityEngine.UI.VertexHelper vh, float x0, float y0, float x1, float y1, Color c)
        {
            Quad4(vh, new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0), c, c, c, c);
        }
    }
}
