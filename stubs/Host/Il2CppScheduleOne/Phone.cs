// Stand-in for the game's phone: the phone taken out and put away, its home screen of app icons, the
// canvas the apps draw in, the app base class, and the messages app.
using System;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Messaging;
using UnityEngine;
using UnityEngine.UI;
using IL = Il2CppSystem.Collections.Generic;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.UI.Phone
{
    /// <summary>
    /// Each app's Start adds a home-screen icon that opens it and chains its close action onto
    /// Phone.closeApps, so putting the phone away shuts any open app. Opening an app sets the
    /// static Phone.ActiveApp, hides the home screen and shows the apps canvas; closing reverses
    /// this and clears ActiveApp only if this app held it. The phone ignores Esc while an app holds
    /// ActiveApp, so Esc closes the app first and a second Esc puts the phone away. MessagesApp
    /// keeps chats in static lists emptied on Awake, gives each an entry button and a hidden
    /// container, and shows one chat at a time, dropping it when the app closes.
    /// </summary>
    public class Phone : PlayerSingleton<Phone>
    {
        // The app that owns the screen; apps claim it when they open.
        public static GameObject ActiveApp;
        public bool IsOpen, IsHorizontal;
        // The phone's screen (home screen and apps), shown while the phone is out.
        public GameObject container;
        public Il2CppSystem.Action closeApps;
        public InputState State => new InputState { phone = this };

        public class InputState
        {
            public Phone phone;
            public bool IsAcceptingInput => phone != null && phone.IsOpen;
        }

        GameInput.ExitDelegate exit;

        void Start() { GameInput.RegisterExitListener(exit = OnExit, 0); }

        protected override void OnDestroy() { base.OnDestroy(); GameInput.DeregisterExitListener(exit); }

        // Esc on the home screen puts the phone away; an open app answers it first.
        void OnExit(ExitAction a)
        {
            if (a.Used || !IsOpen || ActiveApp != null) return;
            a.Used = true;
            SetIsOpen(false);
        }

        // Putting the phone away closes every app first (closeApps), then hides the screen.
        public void SetIsOpen(bool open)
        {
            if (!open && IsOpen) closeApps?.Invoke();
            IsOpen = open;
            if (container != null) container.SetActive(open);
        }

        public void SetIsHorizontal(bool horizontal) { IsHorizontal = horizontal; }
        public void SetLookOffsetMultiplier(float m) { }
    }

    public class HomeScreen : PlayerSingleton<HomeScreen>
    {
        public Canvas canvas;
        public RectTransform appIconContainer;
        public GameObject appIconPrefab;
        public UIPanel uiPanel;
        public IL.List<Button> appIcons = new IL.List<Button>();

        public void SetIsOpen(bool open)
        {
            if (canvas != null) canvas.enabled = open; else gameObject.SetActive(open);
        }

        // An app's icon: a copy of the icon prefab with the app's name and picture.
        public Button GenerateAppIcon(string name, Sprite icon, Action onClick)
        {
            if (appIconPrefab == null || appIconContainer == null) return null;
            var go = Object.Instantiate(appIconPrefab, appIconContainer);
            go.name = name ?? "App";
            go.SetActive(true);
            var label = go.transform.Find("Label");
            if (label != null && label.GetComponent<Text>() != null) label.GetComponent<Text>().text = name;
            var img = go.transform.Find("Mask/Image");
            if (img != null && img.GetComponent<Image>() != null && icon != null) img.GetComponent<Image>().sprite = icon;
            var b = go.GetComponent<Button>();
            if (b == null) return null;
            b.onClick.AddListener(() => onClick());
            appIcons.Add(b);
            return b;
        }
    }

    public class AppsCanvas : PlayerSingleton<AppsCanvas>
    {
        public Canvas canvas;
        public bool isOpen;

        public void SetIsOpen(bool open)
        {
            isOpen = open;
            if (canvas != null) canvas.enabled = open; else gameObject.SetActive(open);
        }
    }

    public abstract class App<T> : PlayerSingleton<T> where T : App<T>
    {
        public string AppName;
        public Sprite AppIcon;
        public RectTransform appContainer;
        public bool isOpen;
        GameInput.ExitDelegate exit;

        protected override void OnDestroy() { base.OnDestroy(); GameInput.DeregisterExitListener(exit); }

        protected virtual void Start()
        {
            if (appContainer != null) appContainer.gameObject.SetActive(false);
            if (PlayerSingleton<HomeScreen>.InstanceExists) PlayerSingleton<HomeScreen>.Instance.GenerateAppIcon(AppName, AppIcon, () => SetOpen(true));
            if (PlayerSingleton<Phone>.InstanceExists)
            {
                var ph = PlayerSingleton<Phone>.Instance;
                var close = DelegateSupport.ConvertDelegate<Il2CppSystem.Action>(new Action(() => { if (isOpen) SetOpen(false); }));
                ph.closeApps = ph.closeApps == null ? close : Il2CppSystem.Delegate.Combine(ph.closeApps, close).Cast<Il2CppSystem.Action>();
            }
            GameInput.RegisterExitListener(exit = OnExit, 1);
        }

        void OnExit(ExitAction a)
        {
            if (a.Used || !isOpen) return;
            a.Used = true;
            SetOpen(false);
        }

        // Opening claims the phone's screen (from the home screen or the app shown); closing gives it back.
        public virtual void SetOpen(bool open)
        {
            if (open == isOpen) return;
            isOpen = open;
            Phone.ActiveApp = open ? gameObject : (Phone.ActiveApp == gameObject ? null : Phone.ActiveApp);
            if (PlayerSingleton<HomeScreen>.InstanceExists) PlayerSingleton<HomeScreen>.Instance.SetIsOpen(!open);
            if (PlayerSingleton<AppsCanvas>.InstanceExists) PlayerSingleton<AppsCanvas>.Instance.SetIsOpen(open);
            if (appContainer != null) appContainer.gameObject.SetActive(open);
        }
    }
}

namespace Il2CppScheduleOne.UI.Phone.Messages
{
    public class MessagesApp : App<MessagesApp>
    {
        public static IL.List<MSGConversation> Conversations = new IL.List<MSGConversation>();
        public static IL.List<MSGConversation> ActiveConversations = new IL.List<MSGConversation>();
        public RectTransform conversationEntryContainer, conversationContainer;
        public MSGConversation currentConversation;

        // A new scene's messages app starts with no chats.
        protected override void Awake() { base.Awake(); Conversations.Clear(); ActiveConversations.Clear(); }

        public void CreateUI(MSGConversation c)
        {
            if (conversationEntryContainer != null)
            {
                c.entry = NewLine(conversationEntryContainer, "Entry_" + c.contactName, "");
                c.entry.gameObject.AddComponent<Button>().onClick.AddListener(() => SetCurrentConversation(c));
                c.entry.gameObject.SetActive(c.EntryVisible);
            }
            if (conversationContainer != null)
            {
                var go = new GameObject("Conversation_" + c.contactName);
                c.container = go.AddComponent<RectTransform>();
                c.container.SetParent(conversationContainer, false);
                go.SetActive(false);
            }
        }

        // Opening a chat shows its messages and marks it read.
        public void SetCurrentConversation(MSGConversation c)
        {
            if (currentConversation != null && currentConversation.container != null) currentConversation.container.gameObject.SetActive(false);
            currentConversation = c;
            if (c == null) return;
            if (c.container != null) c.container.gameObject.SetActive(true);
            c.SetRead(true);
        }

        public override void SetOpen(bool open)
        {
            base.SetOpen(open);
            if (!open) SetCurrentConversation(null);
        }

        internal static RectTransform NewLine(Transform parent, string name, string text)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            go.AddComponent<Text>().text = text;
            return rt;
        }
    }
}
