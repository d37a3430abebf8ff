// Stand-in for the game's quests: a quest with its entries, their states and map points, the static
// quest lists, and the quest's line on the HUD; an active entry shows on the map and the compass.
using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Compass;
using UnityEngine;
using UnityEngine.UI;
using IL = Il2CppSystem.Collections.Generic;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.Quests
{
    public enum EQuestState { Inactive, Active, Completed, Cancelled }

    public class QuestEntryData
    {
        public string Name;
        public EQuestState State;
        public QuestEntryData(string name, EQuestState state) { Name = name; State = state; }
    }

    public class QuestEntry : MonoBehaviour
    {
        public string Title;
        public EQuestState State;
        public Quest ParentQuest;
        public Transform PoILocation;
        public bool AutoCreatePoI = true, AutoUpdatePoILocation;
        public POI PoI;
        CompassManager.Element compass;

        public void SetEntryTitle(string title)
        {
            Title = title;
            if (PoI != null) PoI.SetMainText(title);
        }

        public void SetState(EQuestState state, bool network = true)
        {
            State = state;
            if (state == EQuestState.Active) { if (AutoCreatePoI && PoI == null) CreatePoI(); }
            else DestroyPoI();
            if (ParentQuest != null) ParentQuest.UpdateHUDUI();
        }

        // The map point comes from the quest's prefab and sits at the entry's location.
        public void CreatePoI()
        {
            if (ParentQuest == null || ParentQuest.PoIPrefab == null || PoILocation == null) return;
            DestroyPoI();
            var go = Object.Instantiate(ParentQuest.PoIPrefab, PoILocation.position, Quaternion.identity);
            go.name = "PoI_" + Title;
            PoI = go.GetComponent<POI>();
            var icon = ParentQuest.IconPrefab;
            if (icon != null && Singleton<CompassManager>.InstanceExists) compass = Singleton<CompassManager>.Instance.AddElement(PoILocation, icon, true);
            if (PoI == null) return;
            PoI.SetMainText(Title);
            PoI.UpdatePosition();
            // The quest's icon goes on the map point once the map has drawn it.
            var poi = PoI;
            Action addIcon = () => { if (poi != null && poi.IconContainer != null && icon != null) Object.Instantiate(icon.gameObject, poi.IconContainer); };
            if (poi.UISetup) addIcon(); else poi.onUICreated.AddListener(() => addIcon());
        }

        public void DestroyPoI()
        {
            if (PoI != null) Object.Destroy(PoI.gameObject);
            PoI = null;
            if (compass != null && Singleton<CompassManager>.InstanceExists) Singleton<CompassManager>.Instance.RemoveElement(compass, true);
            compass = null;
        }

        void OnDestroy() => DestroyPoI();
    }

    public class Quest : MonoBehaviour
    {
        public static IL.List<Quest> Quests = new IL.List<Quest>();
        public static IL.List<Quest> ActiveQuests = new IL.List<Quest>();

        public string title;
        public EQuestState State;
        public bool autoInitialize = true, IsTracked;
        public RectTransform IconPrefab;
        public GameObject PoIPrefab;
        public bool TrackOnBegin, AutoStartFirstEntry = true, AutoCompleteOnAllEntriesComplete, PlayQuestCompleteSound = true;
        public int CompletionXP;
        public IL.List<QuestEntry> Entries = new IL.List<QuestEntry>();
        public QuestHUDUI hudUI;

        void Start()
        {
            // A quest placed in the world sets itself up from the entries under it.
            if (!autoInitialize || Quests.Contains(this)) return;
            foreach (var e in GetComponentsInChildren<QuestEntry>(true)) if (!Entries.Contains(e)) { e.ParentQuest = this; Entries.Add(e); }
            Quests.Add(this);
        }

        void OnDestroy() { Quests.Remove(this); ActiveQuests.Remove(this); }

        public void InitializeQuest(string title, string description, QuestEntryData[] entries, string guid)
        {
            this.title = title;
            foreach (var d in entries)
            {
                var go = new GameObject(d.Name);
                go.transform.SetParent(transform, false);
                var e = go.AddComponent<QuestEntry>();
                e.Title = d.Name;
                e.State = d.State;
                e.ParentQuest = this;
                Entries.Add(e);
            }
            if (!Quests.Contains(this)) Quests.Add(this);
            if (Singleton<Persistence.SaveManager>.InstanceExists) Singleton<Persistence.SaveManager>.Instance.RegisterSaveable(this);
        }

        public void Begin(bool network = true)
        {
            State = EQuestState.Active;
            if (!ActiveQuests.Contains(this)) ActiveQuests.Add(this);
            CreateHUDUI();
            if (TrackOnBegin) SetIsTracked(true);
            if (AutoStartFirstEntry && Entries.Count > 0 && Entries[0].State == EQuestState.Inactive) Entries[0].SetState(EQuestState.Active, network);
            UpdateHUDUI();
        }

        public void Complete()
        {
            if (CompletionXP > 0 && NetworkSingleton<Levelling.LevelManager>.InstanceExists) NetworkSingleton<Levelling.LevelManager>.Instance.AddXP(CompletionXP);
            SetQuestState(EQuestState.Completed);
        }

        public void Cancel() { SetQuestState(EQuestState.Cancelled); }

        public void SetQuestState(EQuestState state)
        {
            State = state;
            foreach (QuestEntry e in Entries) if (e.State == EQuestState.Active) e.SetState(state, false);
            End();
        }

        // Leaves the active list and takes its map points and HUD line down.
        public void End()
        {
            ActiveQuests.Remove(this);
            foreach (QuestEntry e in Entries) if (e != null) e.DestroyPoI();
            if (hudUI != null) Object.Destroy(hudUI.gameObject);
            hudUI = null;
        }

        public void SetIsTracked(bool tracked)
        {
            IsTracked = tracked;
            if (hudUI != null) hudUI.gameObject.SetActive(tracked);
        }

        void CreateHUDUI()
        {
            if (hudUI != null || !Singleton<HUD>.InstanceExists || Singleton<HUD>.Instance.QuestEntryContainer == null) return;
            var go = new GameObject("QuestHUD_" + title);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(Singleton<HUD>.Instance.QuestEntryContainer, false);
            hudUI = go.AddComponent<QuestHUDUI>();
            hudUI.Quest = this;
            go.SetActive(IsTracked);
        }

        public void UpdateHUDUI() { if (hudUI != null) hudUI.Refresh(); }
    }
}

namespace Il2CppScheduleOne.UI
{
    // One quest's lines on the HUD: its title, then each active entry.
    public class QuestHUDUI : MonoBehaviour
    {
        public Quests.Quest Quest;
        public Text Label;

        public void Refresh()
        {
            if (Label == null) Label = Il2CppScheduleOne.UI.Phone.Messages.MessagesApp.NewLine(transform, "Text", "").GetComponent<Text>();
            string s = Quest == null ? "" : Quest.title;
            if (Quest != null) foreach (Quests.QuestEntry e in Quest.Entries) if (e.State == Quests.EQuestState.Active) s += "\n- " + e.Title;
            Label.text = s;
        }
    }
}
