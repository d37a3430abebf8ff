using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryptoMod
{
    /// <summary>
    /// Helpers for working with the IL2CPP build of the game: delegate conversion,
    /// list conversion, component lookup and reflection-based member access.
    /// </summary>
    public static class Compat
    {
        /// <summary>Build/metadata banner.</summary>
        public const string Branch = "normal (IL2CPP) branch";

        private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Managed delegates cannot be handed to native UnityEvents directly; ConvertDelegate wraps
        /// them in the native delegate type.
        /// </summary>
        public static UnityAction UA(Action a) => DelegateSupport.ConvertDelegate<UnityAction>(a);
        public static UnityAction<T> UA<T>(Action<T> a) => DelegateSupport.ConvertDelegate<UnityAction<T>>(a);
        public static Il2CppSystem.Action GA(Action a) => DelegateSupport.ConvertDelegate<Il2CppSystem.Action>(a);
        public static D GD<D>(Delegate d) where D : Il2CppSystem.Delegate => DelegateSupport.ConvertDelegate<D>(d);

        // Returns a fresh GameObject with a RectTransform, for UI construction.
        public static GameObject UiGO(string name) { var g = new GameObject(name); g.AddComponent<RectTransform>(); return g; }

        /// <summary>Il2CppSystem.Collections.Generic.List&lt;T&gt; from a managed List.</summary>
        public static Il2CppSystem.Collections.Generic.List<T> GL<T>(List<T> l) { var r = new Il2CppSystem.Collections.Generic.List<T>(); if (l != null) foreach (var x in l) r.Add(x); return r; }

        /// <summary>Materialize an Il2CppSystem list into a managed List&lt;T&gt;, enumerating by index.</summary>
        public static List<T> ML<T>(Il2CppSystem.Collections.Generic.List<T> l)
        {
            var r = new List<T>();
            // A null list yields an empty managed list rather than null.
            if (l != null) { for (int i = 0; i < l.Count; i++) r.Add(l[i]); }
            return r;
        }

        // Looks up a component by managed Type through Il2CppType.From(t).
        public static Component GetComp(GameObject go, Type t)
        {
            if (go == null || t == null) return null;
            // GetComponent needs the native type, so the managed Type is mapped through
            // Il2CppType.From.
            var c = go.GetComponent(Il2CppType.From(t));
            // Re-wrapped so callers can cast the result to its concrete wrapper type.
            return c == null ? null : (Component)Actual(c);
        }

        public static Component GetCompInParent(Component from, Type t) { if (from == null || t == null) return null; var c = from.GetComponentInParent(Il2CppType.From(t)); return c == null ? null : (Component)Actual(c); }

        /// <summary>Resources.FindObjectsOfTypeAll(Type) copied into a managed Object[].</summary>
        public static UnityEngine.Object[] FindAll(Type t) { if (t == null) return new UnityEngine.Object[0]; var a = Resources.FindObjectsOfTypeAll(Il2CppType.From(t)); var r = new UnityEngine.Object[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (UnityEngine.Object)Actual(a[i]); return r; }

        /// <summary>Re-wraps an Il2Cpp object as its most specific managed wrapper type,
        /// found by the object's Il2Cpp type name (with or without the "Il2Cpp" prefix).
        /// The lookup is cached per type name.</summary>
        private static readonly Dictionary<string, Type> typeByName = new Dictionary<string, Type>();
        /// <summary>
        /// Never throws; any failure, or a non-Il2Cpp input, returns the original object unchanged.
        /// </summary>
        public static object Actual(object o)
        {
            var iso = o as Il2CppSystem.Object;
            if (iso == null) return o;
            try
            {
                var il2cppType = iso.GetIl2CppType();
                if (il2cppType == null) return o;
                string typeName = il2cppType.FullName;
                if (string.IsNullOrEmpty(typeName)) return o;
                // Misses are cached as null as well, so each type name scans the assemblies only
                // once.
                if (!typeByName.TryGetValue(typeName, out var wrapperType))
                {
                    wrapperType = null;
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // For native name "A.B", "Il2CppA.B" is tried before "A.B"; only
                        // Il2CppObjectBase subclasses are accepted.
                        wrapperType = a.GetType("Il2Cpp" + typeName, false) ?? a.GetType(typeName, false);
                        if (wrapperType != null && typeof(Il2CppObjectBase).IsAssignableFrom(wrapperType)) break;
                        wrapperType = null;
                    }

                    typeByName[typeName] = wrapperType;
                }
                if (wrapperType == null || wrapperType == o.GetType()) return o;
                if (!(o.GetType().IsAssignableFrom(wrapperType)) && !wrapperType.IsSubclassOf(typeof(Il2CppObjectBase))) return o;
                // The new wrapper points at the same native object; nothing native is copied.
                return Activator.CreateInstance(wrapperType, iso.Pointer);
            }
            catch { return o; }
        }

        public static RectTransform RT(this Transform t) => t == null ? null : t.TryCast<RectTransform>();

        /// <summary>Casts to T directly, falling back to TryCast for Il2Cpp wrappers.</summary>
        public static T As<T>(object o) where T : Il2CppObjectBase
        {
            var b = o as Il2CppObjectBase;
            if (b == null) return null;
            // A plain cast works when the wrapper is already of type T; TryCast checks the native
            // type instead.
            return b as T ?? b.TryCast<T>();
        }

        /// <summary>Reads a property or field by name, walking up the type hierarchy.</summary>
        public static object Get(object o, string name)
        {
            if (o == null) return null;
            o = Actual(o);
            // DeclaredOnly with a manual base walk also reaches private members declared on base
            // classes; the most-derived match wins.
            const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, F);
                // Indexers are skipped because they need arguments.
                if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(o, null);
                var f = t.GetField(name, F);
                if (f != null) return f.GetValue(o);
            }
            return null;
        }

        /// <summary>Writes a property or field by name, walking up the type hierarchy.</summary>
        public static bool Set(object o, string name, object value)
        {
            if (o == null) return false;
            o = Actual(o);
            const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, F);
                // A matching property without any setter stops the search and returns false, even
                // if a base type has a field of that name.
                if (p != null) { var s = p.GetSetMethod(true); if (s != null) { s.Invoke(o, new object[] { value }); return true; } return false; }
                var f = t.GetField(name, F);
                if (f != null) { f.SetValue(o, value); return true; }
            }
            return false;
        }

        /// <summary>Invokes a parameterless instance method by name.</summary>
        public static void Call(object o, string name)
        {
            if (o == null) return;
            o = Actual(o);
            // Only the parameterless overload is matched; a missing method is silently ignored.
            var m = o.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m != null) m.Invoke(o, null);
        }
    }
}
