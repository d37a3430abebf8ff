// Stand-in for MelonLoader: the mod base class, the logger (to standard output), coroutines stepped
// once per frame by the start program, and the UserData/Mods folders under the working folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }
        public HarmonyLib.Harmony HarmonyInstance { get; private set; }

        // Stub hook: what the loader does to a mod before OnInitializeMelon.
        public void Setup(string name)
        {
            LoggerInstance = new MelonLogger.Instance(name);
            HarmonyInstance = new HarmonyLib.Harmony(name);
            MelonLogger.DefaultName = name;
        }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
    }

    public static class MelonLogger
    {
        // The static calls log under the loaded mod's name, as the loader finds the calling mod.
        public static string DefaultName = "MelonLoader";

        public static void Warning(string s) => Write(DefaultName, "WARNING", s);
        public static void Error(string s) => Write(DefaultName, "ERROR", s);

        static void Write(string name, string tag, string s) =>
            Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] [" + name + "] " + (tag == null ? "" : "[" + tag + "] ") + s);

        public class Instance
        {
            readonly string name;
            public Instance(string name) { this.name = name; }
            public void Msg(string s) => Write(name, null, s);
            public void Warning(string s) => Write(name, "WARNING", s);
        }
    }

    public static class MelonCoroutines
    {
        sealed class Routine
        {
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public UnityEngine.YieldInstruction Wait;
            public bool Skip, Done;
        }

        static readonly List<Routine> running = new List<Routine>();
        static bool stepping;

        // Runs to the first yield at once, as Unity does.
        public static object Start(IEnumerator e)
        {
            var r = new Routine();
            r.Stack.Push(e);
            Advance(r);
            // Started outside Step (e.g. in OnUpdate): this frame's Step must not advance it again.
            if (!r.Done) { r.Skip = !stepping; running.Add(r); }
            return r;
        }

        // Stub hook: advances every running coroutine by one frame.
        public static void Step()
        {
            stepping = true;
            try
            {
                foreach (var r in running.ToArray())
                {
                    if (r.Skip) { r.Skip = false; continue; }
                    if (r.Wait != null && r.Wait.KeepWaiting) continue;
                    Advance(r);
                }
            }
            finally { stepping = false; }
            running.RemoveAll(r => r.Done);
        }

        static void Advance(Routine r)
        {
            r.Wait = null;
            try
            {
                while (r.Stack.Count > 0 && !r.Done)
                {
                    var top = r.Stack.Peek();
                    if (!top.MoveNext()) { r.Stack.Pop(); continue; }
                    // A nested routine runs at once in place of its parent until it ends.
                    if (top.Current is IEnumerator inner) { r.Stack.Push(inner); continue; }
                    r.Wait = top.Current as UnityEngine.YieldInstruction;
                    return;
                }
            }
            catch (Exception e) { MelonLogger.Error("Coroutine failed: " + e); }
            r.Done = true;
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        public static string UserDataDirectory => Dir("UserData");
        public static string ModsDirectory => Dir("Mods");

        static string Dir(string name)
        {
            var d = Path.Combine(Directory.GetCurrentDirectory(), name);
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
