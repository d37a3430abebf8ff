// Stand-in for UnityEngine's physics queries (Physics.Raycast/RaycastAll/OverlapBox) and colliders
// (Collider, BoxCollider, MeshCollider, CharacterController), RaycastHit and LayerMask. Every
// collider is a box in its object's space (a mesh collider is its mesh's bounds), tested exactly
// through the transform; the mod only asks whether a collider is a character controller.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static readonly Dictionary<int, string> extra = new Dictionary<int, string>();
        // Stub hook: the stand-in world names its own layers (6..31).
        public static void Define(int layer, string name) => extra[layer] = name;
        public static string LayerToName(int layer) => extra.TryGetValue(layer, out var n) ? n : layer >= 0 && layer < names.Length ? names[layer] : "";
        public static int NameToLayer(string name) { for (int i = 0; i < 32; i++) if (name != "" && LayerToName(i) == name) return i; return -1; }
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        internal override void Register() { base.Register(); all.Add(this); }
        public bool enabled = true, isTrigger;
        internal virtual bool LocalBox(out Vector3 center, out Vector3 size) { center = size = Vector3.zero; return false; }
        internal virtual bool HitsFromInside => false;
        public Bounds bounds => LocalBox(out var c, out var s) ? Physics.WorldBox(transform, c, s) : new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override bool LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; return true; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override bool LocalBox(out Vector3 c, out Vector3 s) { c = sharedMesh ? sharedMesh.bounds.center : default; s = sharedMesh ? sharedMesh.bounds.size : default; return sharedMesh; }
        // A hollow mesh (a room) is hit on its far side from within.
        internal override bool HitsFromInside => !convex;
    }

    /// <summary>
    /// LocalBox keeps the base false result, so Raycast and OverlapBox never find a
    /// CharacterController here. In Unity it is a capsule that both queries can hit.
    /// </summary>
    public class CharacterController : Collider { }

    public static class Physics
    {
        public const int AllLayers = -1, DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q) => Collider.all.Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy
            && (mask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || q != QueryTriggerInteraction.Ignore)).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
            hit = all.Length == 0 ? default : all.OrderBy(h => h.distance).First();
            return all.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, q)) if (Cast(c, ray, maxDistance, out var h)) hits.Add(h);
            return hits.ToArray();
        }
        // Slab test in the collider's space; the ray parameter stays the world distance because the
        // direction is mapped linearly (not renormalised).
        static bool Cast(Collider c, Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            if (!c.LocalBox(out var ctr, out var size)) return false;
            var t = c.transform;
            Vector3 o = t.InverseTransformPoint(ray.origin) - ctr, d = t.InverseTransformVector(ray.direction), e = size * 0.5f;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity; int a0 = -1, a1 = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), ei = MathF.Abs(Get(e, i));
                if (MathF.Abs(di) < 1e-12f) { if (oi < -ei || oi > ei) return false; continue; }
                float n = (-ei - oi) / di, f = (ei - oi) / di; if (n > f) (n, f) = (f, n);
                if (n > t0) { t0 = n; a0 = i; }
                if (f < t1) { t1 = f; a1 = i; }
                if (t0 > t1) return false;
            }
            float dist; Vector3 nl = Vector3.zero;
            if (t0 >= 0 && a0 >= 0) { dist = t0; Set(ref nl, a0, -MathF.Sign(Get(d, a0))); }
            else if (c.HitsFromInside && t1 >= 0 && a1 >= 0) { dist = t1; Set(ref nl, a1, -MathF.Sign(Get(d, a1))); }
            else return false;   // a ray starting inside a solid collider does not hit it
            if (dist > max) return false;
            var s = t.lossyScale;
            hit = new RaycastHit { collider = c, distance = dist, point = ray.origin + ray.direction * dist,
                normal = t.TransformDirection(new Vector3(nl.x / Nz(s.x), nl.y / Nz(s.y), nl.z / Nz(s.z))).normalized };
            return true;
        }
        static float Nz(float f) => MathF.Abs(f) < 1e-9f ? 1e-9f : f;
        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static void Set(ref Vector3 v, int i, float f) { if (i == 0) v.x = f; else if (i == 1) v.y = f; else v.z = f; }

        // Separating-axis test between the query box and each collider's box.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var A = new[] { orientation * new Vector3(halfExtents.x, 0, 0), orientation * new Vector3(0, halfExtents.y, 0), orientation * new Vector3(0, 0, halfExtents.z) };
            var r = new List<Collider>();
            foreach (var c in Candidates(layerMask, q))
            {
                if (!c.LocalBox(out var ctr, out var size)) continue;
                var t = c.transform; var e = size * 0.5f;
                var B = new[] { t.TransformVector(new Vector3(e.x, 0, 0)), t.TransformVector(new Vector3(0, e.y, 0)), t.TransformVector(new Vector3(0, 0, e.z)) };
                if (Overlap(center, A, t.TransformPoint(ctr), B)) r.Add(c);
            }
            return r.ToArray();
        }
        static bool Overlap(Vector3 ca, Vector3[] A, Vector3 cb, Vector3[] B)
        {
            var axes = new List<Vector3>(15);
            axes.AddRange(A); axes.AddRange(B);
            foreach (var a in A) foreach (var b in B) axes.Add(Vector3.Cross(a, b));
            var d = cb - ca;
            foreach (var l in axes)
            {
                if (l.sqrMagnitude < 1e-12f) continue;
                float ra = 0, rb = 0; foreach (var a in A) ra += MathF.Abs(Vector3.Dot(a, l)); foreach (var b in B) rb += MathF.Abs(Vector3.Dot(b, l));
                if (MathF.Abs(Vector3.Dot(d, l)) > ra + rb) return false;
            }
            return true;
        }

        // World-aligned box around the eight corners of a box given in t's space.
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }
}
