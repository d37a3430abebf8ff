// Stand-in for Il2CppSystem, the game runtime's base library as the interop layer shows it: the root
// object, type handles, delegate wrappers around managed delegates, and the generic list.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        public Type GetIl2CppType() => Il2CppType.From(GetType());
    }

    public class Type : Object
    {
        // One handle per System.Type, so handles compare equal by reference.
        static readonly Dictionary<System.Type, Type> handles = new Dictionary<System.Type, Type>();
        public System.Type Managed { get; }
        Type(System.Type t) { Managed = t; }

        internal static Type Wrap(System.Type t)
        {
            if (t == null) return null;
            lock (handles)
            {
                if (!handles.TryGetValue(t, out var h)) handles[t] = h = new Type(t);
                return h;
            }
        }

        public string FullName => Managed.FullName;
    }

    // A subclass declares Invoke with its signature and calls Managed, which DelegateSupport sets to
    // the System.Action/Func of that signature. Subclasses need a parameterless constructor.
    public class Delegate : Object
    {
        public System.Delegate Managed;

        internal static Delegate Make(System.Type t, System.Delegate m)
        {
            var d = (Delegate)Activator.CreateInstance(t, true);
            d.Managed = m;
            return d;
        }

        public static Delegate Combine(Delegate a, Delegate b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return Make(a.GetType(), System.Delegate.Combine(a.Managed, b.Managed));
        }

        public static Delegate Remove(Delegate a, Delegate b)
        {
            if (a == null || b == null) return a;
            var m = System.Delegate.Remove(a.Managed, b.Managed);
            return m == null ? null : ReferenceEquals(m, a.Managed) ? a : Make(a.GetType(), m);
        }
    }

    public class Action : Delegate
    {
        public void Invoke() => ((System.Action)Managed)?.Invoke();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Object
    {
        readonly System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>();

        public int Count => items.Count;
        public T this[int i] { get => items[i]; set => items[i] = value; }
        public void Add(T x) => items.Add(x);
        public void Insert(int i, T x) => items.Insert(i, x);
        public bool Remove(T x) => items.Remove(x);
        public void RemoveAt(int i) => items.RemoveAt(i);
        public void Clear() => items.Clear();
        public bool Contains(T x) => items.Contains(x);
        public Enumerator GetEnumerator() => new Enumerator(this);

        public class Enumerator
        {
            readonly List<T> list;
            int i = -1;
            public Enumerator(List<T> list) { this.list = list; }
            public T Current => list[i];
            public bool MoveNext() => ++i < list.Count;
        }
    }
}
