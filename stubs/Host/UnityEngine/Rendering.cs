// Stand-in for UnityEngine's rendering types (Camera, Light, Renderer, MeshRenderer, MeshFilter,
// Mesh, Material, Shader, MaterialPropertyBlock, Texture, Texture2D, Sprite, Font, ImageConversion):
// they keep their data (mesh arrays and bounds, material properties, pixel buffers) and do the
// camera maths; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt32 }
    public enum RenderQueue { Transparent = 3000 }
    public enum LightProbeUsage { Off }
    public enum ReflectionProbeUsage { BlendProbes }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Point }
    public enum CameraClearFlags { SolidColor = 2 }
    public enum LightShadows { None }
    public enum SpriteMeshType { FullRect, Tight }
    public enum MaterialGlobalIlluminationFlags { None }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public RenderTexture targetTexture;
        // No renderer: a render leaves the target as it was.
        public void Render() { }
        float aspect => (float)pixelWidth / pixelHeight;
        /// <summary>
        /// pixelWidth and pixelHeight are always the screen's size here, even with a targetTexture
        /// set; Unity uses the camera's viewport rectangle and the target texture's size.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public static Camera[] allCameras => Resources.FindObjectsOfTypeAll<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
        float TanHalf => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        // Viewport x, y in 0..1 and z the distance along the view axis.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float d = v.z == 0 ? 1e-6f : v.z, t = TanHalf;
            return new Vector3(0.5f + 0.5f * v.x / (d * t * aspect), 0.5f + 0.5f * v.y / (d * t), v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var dir = transform.rotation * new Vector3((v.x * 2 - 1) * TanHalf * aspect, (v.y * 2 - 1) * TanHalf, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(new Vector3(s.x / pixelWidth, s.y / pixelHeight, 0));
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f, intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        Material[] mats = new Material[0];
        // The array is copied in and out, as the engine does.
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        internal override void OnCloned() => mats = (Material[])mats.Clone();
        /// <summary>
        /// The block is ignored here; Unity stores it on the renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock b) { }
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
        // World box around the eight corners of the local bounds.
        public Bounds bounds { get { var b = localBounds; return Physics.WorldBox(transform, b.center, b.size); } }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds { get { var m = GetComponent<MeshFilter>()?.sharedMesh; return m != null ? m.bounds : base.localBounds; } }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        public IndexFormat indexFormat;
        public Bounds bounds;
        // Arrays are copied in and out, as the engine does.
        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 1 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); } }
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; RecalculateBounds(); } }
        public void SetTriangles(int[] t, int sub, bool calculateBounds = true) { subs[sub] = (int[])t.Clone(); if (calculateBounds) RecalculateBounds(); }
        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            Vector3 lo = v[0], hi = v[0]; foreach (var p in v) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        // The upload is the renderer's; the data and bounds stay.
        public void UploadMeshData(bool markNoLongerReadable) { }
        internal override void OnCloned() { subs = subs.Select(s => (int[])s.Clone()).ToList(); }

        static readonly Dictionary<PrimitiveType, Mesh> prims = new Dictionary<PrimitiveType, Mesh>();
        // The built-in shapes as boxes of their size (a unit cube, a 2 m tall cylinder).
        internal static Mesh Primitive(PrimitiveType t)
        {
            if (prims.TryGetValue(t, out var m) && m) return m;
            var h = t == PrimitiveType.Cylinder ? new Vector3(0.5f, 1f, 0.5f) : new Vector3(0.5f, 0.5f, 0.5f);
            m = new Mesh { name = t.ToString() };
            var vs = new Vector3[8]; for (int i = 0; i < 8; i++) vs[i] = Vector3.Scale(h, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            m.vertices = vs;
            m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
            return prims[t] = m;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        internal HashSet<string> props = new HashSet<string>();
        // Stub hook: the stand-in world names the shaders that exist and the properties each declares.
        public static Shader Register(string name, params string[] properties)
        {
            if (!known.TryGetValue(name, out var s) || !s) known[name] = s = new Shader { name = name };
            s.props.UnionWith(properties);
            return s;
        }
        public static Shader Find(string name) => known.TryGetValue(name, out var s) && s ? s : null;
    }

    public class Material : Object
    {
        Dictionary<string, object> vals = new Dictionary<string, object>();
        HashSet<string> keys = new HashSet<string>();
        Dictionary<string, string> tags = new Dictionary<string, string>();
        public Shader shader;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        public bool doubleSidedGI;
        int? queue;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }
        public void CopyPropertiesFromMaterial(Material m) { shader = m.shader; queue = m.queue; vals = new Dictionary<string, object>(m.vals); keys = new HashSet<string>(m.keys); tags = new Dictionary<string, string>(m.tags); }
        internal override void OnCloned() => CopyPropertiesFromMaterial(this);
        /// <summary>
        /// With no queue set, the queue comes from the RenderType override tag here (Transparent
        /// gives 3000, anything else 2000); Unity takes it from the shader, and an override tag
        /// does not change it.
        /// </summary>
        public int renderQueue { get => queue ?? (tags.TryGetValue("RenderType", out var t) && t == "Transparent" ? 3000 : 2000); set => queue = value; }
        /// <summary>
        /// A name counts as a property here once any value is set under it, even if the shader does
        /// not declare it; Unity answers from the shader alone.
        /// </summary>
        public bool HasProperty(string n) => vals.ContainsKey(n) || shader && shader.props.Contains(n);
        T Get<T>(string n, T d) => vals.TryGetValue(n, out var o) && o is T t ? t : d;
        public void SetFloat(string n, float f) => vals[n] = f;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetColor(string n, Color c) => vals[n] = c;
        public void SetTexture(string n, Texture t) => vals[n] = t;
        public void SetTextureScale(string n, Vector2 s) => vals[n + "_ST.scale"] = s;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST.scale", new Vector2(1, 1));
        string MainTex => HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex";
        public Vector2 mainTextureScale { get => GetTextureScale(MainTex); set => SetTextureScale(MainTex, value); }
        public void EnableKeyword(string k) => keys.Add(k);
        public void DisableKeyword(string k) => keys.Remove(k);
        public bool IsKeywordEnabled(string k) => keys.Contains(k);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
        /// <summary>
        /// Passes are never turned off here; Unity disables the named pass.
        /// </summary>
        public void SetShaderPassEnabled(string pass, bool on) { }
    }

    // Per-renderer overrides only drawing would read.
    public class MaterialPropertyBlock
    {
        public void Clear() { }
        public void SetColor(string n, Color c) { }
    }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    public class Texture2D : Texture
    {
        Color32[] px;
        public bool isReadable = true;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Reinitialize(width, height);
        // New textures start blank (transparent black here); the engine leaves them undefined.
        public bool Reinitialize(int width, int height) { w = Math.Max(1, width); h = Math.Max(1, height); px = new Color32[w * h]; return true; }
        Color32[] Px { get { if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable."); return px; } }
        /// <summary>
        /// Coordinates outside the texture are ignored here; Unity clamps or repeats them according
        /// to wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) Px[y * w + x] = c; }
        public Color32[] GetPixels32() => (Color32[])Px.Clone();
        public void SetPixels(Color[] c) { var p = Px; for (int i = 0; i < Math.Min(p.Length, c.Length); i++) p[i] = c[i]; }
        public void SetPixels32(Color32[] c) { var p = Px; Array.Copy(c, p, Math.Min(p.Length, c.Length)); }
        // Reads the active render target; renders draw nothing, so the pixels come out blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var p = Px;
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++)
                if (destX + x < w && destY + y < h) p[(destY + y) * w + destX + x] = default;
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }
        internal override void OnCloned() { px = (Color32[])px.Clone(); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        public void Release() { }
    }

    public static class ImageConversion
    {
        // No image decoder: the size is read from the PNG or JPEG header and the pixels are left
        // blank (grey), which is all a world that draws nothing needs.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || !Size(data, out int w, out int h)) return false;
            tex.Reinitialize(w, h); var g = new Color32[w * h]; Array.Fill(g, new Color32(128, 128, 128, 255)); tex.SetPixels32(g);
            return true;
        }
        static bool Size(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = BE(d, 16, 4); h = BE(d, 20, 4); return w > 0 && h > 0; }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int mk = d[i + 1];
                if (mk >= 0xC0 && mk <= 0xCF && mk != 0xC4 && mk != 0xC8 && mk != 0xCC) { h = BE(d, i + 5, 2); w = BE(d, i + 7, 2); return w > 0 && h > 0; }
                if (mk == 0xD8 || mk == 0x01 || (mk >= 0xD0 && mk <= 0xD7) || mk == 0xFF) { i += mk == 0xFF ? 1 : 2; continue; }
                i += 2 + BE(d, i + 2, 2);
            }
            return false;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[at + i]; return v; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Only the texture is kept; rect, pivot, pixelsPerUnit and the other arguments are ignored
        /// here, unlike Unity, where the sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, name = texture ? texture.name : "" };
    }

    public class Font : Object
    {
        // No font files here: the font is a named record.
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => CreateDynamicFontFromOSFont(new[] { fontname }, size);
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames.FirstOrDefault() ?? "" };
    }
}
