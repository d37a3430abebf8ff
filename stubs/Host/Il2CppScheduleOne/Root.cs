// Stand-in for the game's root namespace: the item registry and the exit (Esc) input with its
// prioritised listeners.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne
{
    public class Registry : Singleton<Registry>
    {
        readonly Dictionary<string, ItemDefinition> items = new Dictionary<string, ItemDefinition>(StringComparer.OrdinalIgnoreCase);
        readonly Il2CppSystem.Collections.Generic.List<ItemDefinition> allItems = new Il2CppSystem.Collections.Generic.List<ItemDefinition>();

        public void AddToRegistry(ItemDefinition def)
        {
            if (def == null || string.IsNullOrEmpty(def.ID)) return;
            if (items.TryGetValue(def.ID, out var old)) allItems.Remove(old);
            items[def.ID] = def; allItems.Add(def);
        }
        public Il2CppSystem.Collections.Generic.List<ItemDefinition> GetAllItems() => allItems;
        public static bool ItemExists(string id) => GetItem(id) != null;
        public static ItemDefinition GetItem(string id) => id != null && InstanceExists && Instance.items.TryGetValue(id, out var d) && d != null ? d : null;
    }

    public class ExitAction : Il2CppSystem.Object
    {
        public bool Used;
    }

    // Lives on a manager object; each frame Esc goes to the exit listeners, highest priority first.
    public class GameInput : MonoBehaviour
    {
        public delegate void ExitDelegate(ExitAction action);
        static readonly List<(ExitDelegate d, int p)> listeners = new List<(ExitDelegate, int)>();

        public static void RegisterExitListener(ExitDelegate d, int priority = 0)
        {
            if (d == null) return;
            int i = listeners.FindIndex(l => l.p < priority);
            listeners.Insert(i < 0 ? listeners.Count : i, (d, priority));
        }
        public static void DeregisterExitListener(ExitDelegate d) => listeners.RemoveAll(l => l.d == d);
        // A new start's exit input has no listeners yet (none left from an earlier start's objects).
        void Awake() => listeners.Clear();

        // Stub hook: one exit press, as the Esc key gives.
        public static ExitAction Exit()
        {
            var a = new ExitAction();
            foreach (var l in listeners.ToArray()) l.d(a);
            return a;
        }
        void Update() { if (Input.GetKeyDown(KeyCode.Escape)) Exit(); }
    }
}
