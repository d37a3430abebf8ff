// Stand-in for Il2CppInterop: here interop is the identity. Type handles wrap System.Type, delegate
// conversion adapts a managed delegate to the target type, objects get a unique fake native pointer,
// and native arrays wrap managed ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(Type t) => Il2CppSystem.Type.Wrap(t);
    }

    public static class DelegateSupport
    {
        // T is a plain .NET delegate type or an Il2CppSystem.Delegate subclass; a subclass gets, as
        // its Managed delegate, the Action/Func matching its own Invoke method.
        public static T ConvertDelegate<T>(Delegate d) where T : class
        {
            if (d == null) return null;
            var t = typeof(T);
            if (!typeof(Il2CppSystem.Delegate).IsAssignableFrom(t)) return (T)(object)Adapt(d, t);
            var inv = t.GetMethod("Invoke");
            var m = Adapt(d, Expression.GetDelegateType(inv.GetParameters().Select(p => p.ParameterType).Append(inv.ReturnType).ToArray()));
            return (T)(object)Il2CppSystem.Delegate.Make(t, m);
        }

        // The same signature (or one that variance allows) under another delegate type.
        static Delegate Adapt(Delegate d, Type to) => to.IsInstanceOfType(d) ? d : Delegate.CreateDelegate(to, d, d.GetType().GetMethod("Invoke"));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public abstract class Il2CppObjectBase
    {
        static long next;
        public IntPtr Pointer { get; }

        protected Il2CppObjectBase() { Pointer = new IntPtr(Interlocked.Increment(ref next) * 16); }

        public T Cast<T>() where T : Il2CppObjectBase => this as T ?? throw new InvalidCastException(GetType() + " is not " + typeof(T));
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T> : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase, IEnumerable<T>
    {
        readonly T[] items;
        protected Il2CppArrayBase(T[] items) { this.items = items; }

        public T this[int i] { get => items[i]; set => items[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
    }
}
