// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, ScriptableObject): a real hierarchy with components, activation, destroy at the
// end of the frame, deep-copy Instantiate and transforms composed through parents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        // Every live object, in creation order: Resources.FindObjectsOfTypeAll and the searches read it.
        internal static readonly List<Object> live = new List<Object>();
        static readonly List<Object> pending = new List<Object>();
        internal bool destroyed;
        string _name = "";
        public Object() { Register(); }
        internal virtual void Register() => live.Add(this);
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        // Reference identity, so lists of destroyed objects still find the right one.
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object o) { if (Alive(o)) pending.Add(o); }
        public static void DestroyImmediate(Object o) { if (Alive(o)) o.DestroyNow(); }
        public static void DontDestroyOnLoad(Object o) { var go = o as GameObject ?? (o as Component)?.gameObject; if (go != null) go.transform.root.gameObject.keep = true; }
        // Stub hook: carries out the Destroy calls made during the frame.
        public static void FlushDestroyed()
        {
            while (pending.Count > 0) { var l = pending.ToArray(); pending.Clear(); foreach (var o in l) if (Alive(o)) o.DestroyNow(); }
            live.RemoveAll(o => o.destroyed); Collider.all.RemoveAll(o => o.destroyed); MonoBehaviour.all.RemoveAll(o => o.destroyed);
        }
        internal virtual void DestroyNow() => destroyed = true;

        // Components on active objects (and other live objects of the type).
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Resources.FindObjectsOfTypeAll<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var r = Instantiate(original, parent, false); var t = (r as GameObject)?.transform ?? (r as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return r;
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) { var c = original.RawClone(); c.name = original.name + "(Clone)"; c.OnCloned(); return (T)c; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = GameObject.CloneTree(srcGo, map);
            go.name = srcGo.name + "(Clone)";
            Transform st = srcGo.transform, nt = go.transform;
            nt.par = parent;
            if (parent == null) GameObject.roots.Add(go); else parent.kids.Add(nt);
            if (parent == null ? st.par != null : worldPositionStays) { nt.position = st.position; nt.rotation = st.rotation; }
            foreach (var o in map.Values) if (o is Object u) GameObject.Remap(u, map);
            foreach (var o in map.Values) if (o is MonoBehaviour m) m.TryAwake();
            return (T)map[original];
        }
        internal virtual void OnCloned() { }
        internal Object RawClone() { var c = (Object)MemberwiseClone(); c.Register(); return c; }
    }

    /// <summary>
    /// Only two shapes are defined, and their numbers differ from Unity's enum, which also has
    /// Sphere, Capsule, Plane and Quad and puts Cylinder at 2 and Cube at 3.
    /// </summary>
    public enum PrimitiveType { Cylinder, Cube }
    public enum Space { Self }

    public class GameObject : Object
    {
        // Live root objects of the scene, in order (their sibling order).
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal List<Component> comps = new List<Component>();
        internal bool active = true, keep;
        public int layer;
        public string tag = "Untagged";
        public GameObject(string name) { this.name = name; comps.Add(new Transform { go = this }); roots.Add(this); }
        public Transform transform => (Transform)comps[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.par == null || transform.par.gameObject.activeInHierarchy);
        /// <summary>
        /// SetActive only flips the flag. Unlike Unity, it sends no OnEnable or OnDisable, and a
        /// behaviour added while its object was inactive gets Awake only from the next RunUpdates,
        /// not during this call.
        /// </summary>
        public void SetActive(bool v) => active = v;
        public Scene scene => destroyed ? default : new Scene(transform.root.gameObject.keep ? "DontDestroyOnLoad" : SceneManager.active);

        public static GameObject Find(string path)
        {
            path = path.TrimStart('/');
            int s = path.IndexOf('/');
            foreach (var r in roots.ToArray())
            {
                if (!r.activeInHierarchy) continue;
                if (s >= 0) { if (r.name == path.Substring(0, s)) { var t = r.transform.Find(path.Substring(s + 1)); if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; } }
                else { var t = Search(r.transform, path); if (t != null) return t.gameObject; }
            }
            return null;
        }
        static Transform Search(Transform t, string n) { if (t.name == n) return t; foreach (var k in t.kids) if (k.gameObject.active) { var f = Search(k, n); if (f != null) return f; } return null; }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var m = Mesh.Primitive(type);
            g.AddComponent<MeshFilter>().sharedMesh = m;
            g.AddComponent<MeshRenderer>();
            // a box collider for every shape keeps the physics to boxes
            g.AddComponent<BoxCollider>().size = m.bounds.size;
            return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return ReplaceTransform(t);
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true)) if (r.type != null && GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this; comps.Add(c);
            (c as MonoBehaviour)?.TryAwake();
            return c;
        }
        // A RectTransform (or other Transform kind) takes the place of the plain Transform, keeping its links.
        Component ReplaceTransform(Type t)
        {
            var old = transform; if (t.IsInstanceOfType(old)) return old;
            var n = (Transform)Activator.CreateInstance(t, true);
            n.go = this; n.par = old.par; n.lp = old.lp; n.lr = old.lr; n.ls = old.ls; n.kids = old.kids;
            foreach (var k in n.kids) k.par = n;
            if (n.par != null) n.par.kids[n.par.kids.IndexOf(old)] = n;
            comps[0] = n; old.destroyed = true;
            return n;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Il2CppSystem.Type t) => GetComponent(t.Managed);
        public Component GetComponent(Type t) { foreach (var c in comps) if (!c.destroyed && t.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(transform, typeof(T), includeInactive, l); return l.ToArray(); }
        static void Collect<T>(Transform t, Type type, bool inactive, List<T> into)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.comps) if (!c.destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
            foreach (var k in t.kids.ToArray()) Collect(k, type, inactive, into);
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Il2CppSystem.Type t) => GetComponentInParent(t.Managed);
        public Component GetComponentInParent(Type t)
        {
            for (var p = transform; p != null; p = p.par) if (p.gameObject.activeInHierarchy) { var c = p.gameObject.GetComponent(t); if (c != null) return c; }
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (var k in transform.kids.ToArray()) k.gameObject.DestroyNow();
            foreach (var c in comps.ToArray()) if (c is Transform) c.destroyed = true; else c.DestroyNow();
            var p = transform.par;
            if (p != null) p.kids.Remove(transform); else roots.Remove(this);
        }

        // Copies the object, its components and its children; map gets old -> new for each.
        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = (GameObject)src.RawClone(); g.keep = false; map[src] = g;
            g.comps = new List<Component>();
            foreach (var c in src.comps)
            {
                if (c.destroyed) continue;
                var n = (Component)c.RawClone(); n.go = g; n.OnCloned(); map[c] = n; g.comps.Add(n);
            }
            var t = g.transform; t.kids = new List<Transform>();
            foreach (var k in src.transform.kids) { var kg = CloneTree(k.gameObject, map); kg.transform.par = t; t.kids.Add(kg.transform); }
            return g;
        }
        // Field-wise copy: references into the copied tree point at the copies; arrays and lists are copied.
        internal static void Remap(Object o, Dictionary<object, object> map)
        {
            if (o is GameObject || o is Transform) return;
            for (var t = o.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(o);
                    if (v == null || f.FieldType.IsValueType || v is string || v is Delegate) continue;
                    if (v is Object && map.TryGetValue(v, out var n)) f.SetValue(o, n);
                    else if (v is Array a && !a.GetType().GetElementType().IsValueType) { var c = (Array)a.Clone(); for (int i = 0; i < c.Length; i++) if (c.GetValue(i) is Object e && map.TryGetValue(e, out var m)) c.SetValue(m, i); f.SetValue(o, c); }
                    else if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    { var c = (IList)Activator.CreateInstance(v.GetType()); foreach (var e in l) c.Add(e is Object u && map.TryGetValue(u, out var m) ? m : e); f.SetValue(o, c); }
                }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public Component GetComponentInParent(Il2CppSystem.Type t) => go.GetComponentInParent(t);
        internal override void DestroyNow()
        {
            if (this is Transform) { go.DestroyNow(); return; }   // a Transform goes with its object
            destroyed = true; go?.comps.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public virtual Vector3 localPosition { get => lp; set => lp = value; }
        public virtual Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public virtual Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position { get => par == null ? localPosition : par.TransformPoint(localPosition); set => localPosition = par == null ? value : par.InverseTransformPoint(value); }
        public Quaternion rotation { get => par == null ? localRotation : par.rotation * localRotation; set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>
        /// This multiplies scales axis by axis and ignores the parent's rotation. Under a rotated,
        /// non-uniformly scaled parent it therefore differs from Unity, whose lossyScale comes from
        /// the combined world matrix.
        /// </summary>
        public Vector3 lossyScale => par == null ? localScale : Vector3.Scale(par.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion q) { position = p; rotation = q; }

        public Vector3 TransformPoint(Vector3 p) { var v = localRotation * Vector3.Scale(p, localScale) + localPosition; return par == null ? v : par.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 p) { if (par != null) p = par.InverseTransformPoint(p); return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale); }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v) { v = localRotation * Vector3.Scale(v, localScale); return par == null ? v : par.TransformVector(v); }
        public Vector3 InverseTransformVector(Vector3 v) { if (par != null) v = par.InverseTransformVector(v); return Div(Quaternion.Inverse(localRotation) * v, localScale); }
        static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);
        public void Rotate(Vector3 axis, float angle, Space space) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.par) if (t == p) return true; return false; }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == par) return;
            if (p != null && p.IsChildOf(this)) return;   // would make a loop
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            if (par != null) par.kids.Remove(this); else GameObject.roots.Remove(go);
            par = p;
            if (p != null) p.kids.Add(this); else GameObject.roots.Add(go);
            if (worldPositionStays) { position = wp; rotation = wr; localScale = p == null ? ws : Div(ws, p.lossyScale); }
        }
        IList Siblings => par != null ? (IList)par.kids : GameObject.roots;
        object Me => par != null ? this : (object)go;
        public void SetSiblingIndex(int i) { var s = Siblings; s.Remove(Me); s.Insert(Math.Max(0, Math.Min(i, s.Count)), Me); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        // Path lookup among children ("a/b/c"), inactive ones included.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null; foreach (var k in t.kids) if (k.name == part) { next = k; break; }
                if (next == null) return null; t = next;
            }
            return t;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        /// <summary>
        /// Setting enabled sends no OnEnable or OnDisable here, unlike Unity; this stub never calls
        /// either message.
        /// </summary>
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isActiveAndEnabled => enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal override void Register() { base.Register(); all.Add(this); }
        bool awoken, started;
        internal override void OnCloned() { awoken = started = false; }
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Method(Type type, string n)
        {
            if (methods.TryGetValue((type, n), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, n)] = m;
        }
        void Call(string n)
        {
            var m = Method(GetType(), n); if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(GetType().Name + "." + n + ": " + e.InnerException); }
        }
        internal void TryAwake() { if (!awoken && !destroyed && go != null && go.activeInHierarchy) { awoken = true; Call("Awake"); } }
        internal override void DestroyNow() { if (destroyed) return; base.DestroyNow(); if (awoken) Call("OnDestroy"); }
        // Stub hook: one frame of Start/Update for enabled behaviours on active objects, then LateUpdate.
        public static void RunUpdates()
        {
            var l = all.ToArray();
            foreach (var b in l) if (!b.destroyed && b.isActiveAndEnabled) { b.TryAwake(); if (!b.started) { b.started = true; b.Call("Start"); } if (!b.destroyed) b.Call("Update"); }
            foreach (var b in l) if (!b.destroyed && b.started && b.isActiveAndEnabled) b.Call("LateUpdate");
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity sends Awake and OnEnable to a new ScriptableObject, but here the instance is only
        /// constructed and neither is called.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
