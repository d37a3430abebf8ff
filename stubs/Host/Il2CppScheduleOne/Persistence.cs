// Stand-in for the game's save system (Il2CppScheduleOne.Persistence): loading a save folder into the
// managers and the player's hotbar, and saving it back (save start, the game's own files, the clean-up of outdated files at
// the folder's base level, save complete).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Money;
using UnityEngine.Events;

namespace Il2CppScheduleOne.Persistence
{
    /// <summary>
    /// LoadSave makes the folder absolute and creates it. When Game.txt exists, it reads the file
    /// as key=value lines, and the first line for each key wins. It feeds each value that parses
    /// into whichever managers exist and into the hotbar, where a slot holds id;quantity and a
    /// missing or unknown entry empties it. Save runs only for a loaded game that is not already
    /// saving. It writes the same keys in invariant culture, then deletes every file directly in
    /// the folder whose name is not in ApprovedBaseLevelPaths, ignoring case. onSaveStart listeners
    /// run after that list is cleared, so they can add names to keep. Saveables are written as
    /// names only and never read back.
    /// </summary>
    public class SaveInfo : Il2CppSystem.Object
    {
        public string OrganisationName;
        public DateTime DateCreated;
    }

    public class SaveManager : Singleton<SaveManager>
    {
        // The game's own record in each save folder.
        public const string GameFile = "Game.txt";
        public UnityEvent onSaveStart = new UnityEvent(), onSaveComplete = new UnityEvent();
        // Names (relative to the save folder) of what the current save wrote; anything else at the
        // base level is outdated.
        public Il2CppSystem.Collections.Generic.List<string> ApprovedBaseLevelPaths = new Il2CppSystem.Collections.Generic.List<string>();
        public Il2CppSystem.Collections.Generic.List<Il2CppSystem.Object> Saveables = new Il2CppSystem.Collections.Generic.List<Il2CppSystem.Object>();
        public bool IsSaving;

        public void RegisterSaveable(Il2CppSystem.Object s) { if (s != null && !Saveables.Contains(s)) Saveables.Add(s); }

        // Stub hook: the game saves the loaded folder.
        public void Save()
        {
            var lm = LoadManager.Instance;
            if (lm == null || !lm.IsGameLoaded || IsSaving) return;
            IsSaving = true;
            try
            {
                Directory.CreateDirectory(lm.LoadedGameFolderPath);
                ApprovedBaseLevelPaths.Clear();
                onSaveStart.Invoke();
                File.WriteAllText(Path.Combine(lm.LoadedGameFolderPath, GameFile), Write(lm.ActiveSaveInfo));
                ApprovedBaseLevelPaths.Add(GameFile);
                ClearBaseLevelOutdatedSaves();
                onSaveComplete.Invoke();
            }
            finally { IsSaving = false; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearBaseLevelOutdatedSaves()
        {
            string dir = LoadManager.InstanceExists ? LoadManager.Instance.LoadedGameFolderPath : null;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir))
            {
                string n = Path.GetFileName(f);
                bool ok = false;
                for (int i = 0; i < ApprovedBaseLevelPaths.Count && !ok; i++) ok = string.Equals(ApprovedBaseLevelPaths[i], n, StringComparison.OrdinalIgnoreCase);
                if (!ok) File.Delete(f);
            }
        }

        string Write(SaveInfo info)
        {
            var c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.Append("organisation=").Append(info?.OrganisationName).Append('\n');
            sb.Append("created=").Append((info?.DateCreated ?? DateTime.Now).Ticks.ToString(c)).Append('\n');
            if (MoneyManager.InstanceExists) sb.Append("cash=").Append(MoneyManager.Instance.cashBalance.ToString("R", c)).Append("\nbank=").Append(MoneyManager.Instance.onlineBalance.ToString("R", c)).Append('\n');
            if (TimeManager.InstanceExists) sb.Append("time=").Append(TimeManager.Instance.CurrentTime).Append("\ndays=").Append(TimeManager.Instance.ElapsedDays).Append('\n');
            var inv = PlayerScripts.PlayerInventory.Instance;
            if (inv != null)
                for (int i = 0; i < inv.hotbarSlots.Count; i++)
                    if (inv.hotbarSlots[i].ItemInstance is ItemFramework.ItemInstance it) sb.Append("slot").Append(i).Append('=').Append(it.ID).Append(';').Append(it.Quantity).Append('\n');
            if (LevelManager.InstanceExists) sb.Append("rank=").Append(LevelManager.Instance.Rank).Append("\ntier=").Append(LevelManager.Instance.Tier).Append("\nxp=").Append(LevelManager.Instance.XP).Append('\n');
            for (int i = 0; i < Saveables.Count; i++)
                if (Saveables[i] is UnityEngine.Object o && o != null) sb.Append("saveable=").Append(o.name).Append('\n');
            return sb.ToString();
        }
    }

    public class LoadManager : Singleton<LoadManager>
    {
        public bool IsGameLoaded;
        public string LoadedGameFolderPath;
        public SaveInfo ActiveSaveInfo;

        // Stub hook: open a save folder (a new game when it holds no game record yet).
        public void LoadSave(string folder)
        {
            folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(folder);
            var info = new SaveInfo { OrganisationName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)), DateCreated = DateTime.Now };
            string f = Path.Combine(folder, SaveManager.GameFile);
            if (File.Exists(f))
            {
                var c = CultureInfo.InvariantCulture;
                var kv = File.ReadAllLines(f).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
                string v(string k) => kv.TryGetValue(k, out var s) ? s : null;
                if (!string.IsNullOrEmpty(v("organisation"))) info.OrganisationName = v("organisation");
                if (long.TryParse(v("created"), NumberStyles.Integer, c, out long t)) info.DateCreated = new DateTime(t);
                if (MoneyManager.InstanceExists)
                {
                    if (float.TryParse(v("cash"), NumberStyles.Float, c, out float cash)) MoneyManager.Instance.cashBalance = cash;
                    if (float.TryParse(v("bank"), NumberStyles.Float, c, out float bank)) MoneyManager.Instance.onlineBalance = bank;
                }
                if (TimeManager.InstanceExists)
                {
                    if (int.TryParse(v("time"), out int hhmm)) TimeManager.Instance.SetTime(hhmm);
                    if (int.TryParse(v("days"), out int days)) TimeManager.Instance.ElapsedDays = days;
                }
                if (LevelManager.InstanceExists)
                {
                    if (Enum.TryParse(v("rank"), out ERank r)) LevelManager.Instance.Rank = r;
                    if (int.TryParse(v("tier"), out int tier)) LevelManager.Instance.Tier = tier;
                    if (int.TryParse(v("xp"), out int xp)) LevelManager.Instance.XP = xp;
                }
                // The hotbar: each slot's item by its registered id.
                var inv = PlayerScripts.PlayerInventory.Instance;
                if (inv != null)
                    for (int i = 0; i < inv.hotbarSlots.Count; i++)
                    {
                        var it = (v("slot" + i) ?? "").Split(';');
                        var def = Registry.GetItem(it[0]);
                        inv.hotbarSlots[i].ItemInstance = def != null && it.Length == 2 && int.TryParse(it[1], out int q) ? def.GetDefaultInstance(q) : null;
                    }
            }
            ActiveSaveInfo = info;
            LoadedGameFolderPath = folder;
            IsGameLoaded = true;
        }

        // Stub hook: back to the menu; nothing is loaded.
        public void ExitToMenu() { IsGameLoaded = false; LoadedGameFolderPath = null; ActiveSaveInfo = null; }
    }
}
