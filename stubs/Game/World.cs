// Stand-in for the game itself: the objects its scenes hold. The menu keeps the load and save
// managers, the item registry, the exit input and the event system; loading a save builds the main
// scene: the player with camera and inventory, an owned property with its floor, the street (lower on the west side), the
// phone with its home screen, apps canvas and Messages app, the money, time, rank and messaging
// managers, notifications, compass, HUD, map, interaction, quest template, state stack and the
// townspeople the mod copies.
using Il2CppScheduleOne;
using Il2CppScheduleOne.AvatarFramework;
using Il2CppScheduleOne.Core.Avatar;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.State;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Compass;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game
{
    public static class World
    {
        public const int OverlayLayer = 9;
        public static readonly Vector3 PropertyCenter = Vector3.zero;
        public const float PropertySize = 12f;

        // The menu's objects, kept across scenes as the game keeps its managers.
        public static void BuildMenu()
        {
            // A new start (as each test makes) begins from an empty world.
            foreach (var g in Resources.FindObjectsOfTypeAll<GameObject>()) if (g.transform.parent == null) UnityEngine.Object.DestroyImmediate(g);
            // Unity has no LayerMask.Define. Layer names come from the project's Tags and Layers
            // settings and are only read at run time, so this stub gives layer 9 its name in code.
            // The phone overlay camera and its home bar below rely on that layer.
            LayerMask.Define(OverlayLayer, "Overlay");
            // Unity has no Shader.Register. Shader.Find there only returns shaders that ship with
            // the build, and each shader's properties come from its source. This stub declares
            // each shader by name together with the property names its materials accept, before
            // any material or Shader.Find call uses them.
            Shader.Register("Universal Render Pipeline/Lit", "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_EmissionColor", "_EmissionMap",
                "_Smoothness", "_Metallic", "_Surface", "_AlphaClip", "_Cull", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_BumpMap", "_OcclusionMap");
            Shader.Register("Universal Render Pipeline/Unlit", "_BaseColor", "_BaseMap", "_Color", "_MainTex");
            Shader.Register("UI/Default", "_Color", "_MainTex");
            // One of the game's own opaque lit materials, the base the computer model copies.
            new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "oldcomputer_greymat" };
            var m = new GameObject("Managers");
            m.AddComponent<LoadManager>();
            m.AddComponent<SaveManager>();
            m.AddComponent<Registry>();
            m.AddComponent<GameInput>();
            m.AddComponent<EventSystem>();
            UnityEngine.Object.DontDestroyOnLoad(m);
        }

        static GameObject Go(string name, Transform parent, Vector3 pos = default)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            return g;
        }

        static RectTransform Ui(string name, Transform parent, bool stretch = true)
        {
            var g = new GameObject(name);
            var rt = g.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            if (stretch) { rt.anchorMin = Vector2.zero; rt.anchorMax = new Vector2(1, 1); rt.sizeDelta = Vector2.zero; }
            return rt;
        }

        static Canvas OverlayCanvas(string name, int order, Transform parent = null)
        {
            var rt = parent == null ? new GameObject(name).AddComponent<RectTransform>() : Ui(name, parent);
            var c = rt.gameObject.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = order;
            if (parent == null)
            {
                var s = rt.gameObject.AddComponent<CanvasScaler>();
                s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                s.referenceResolution = new Vector2(1920, 1080);
            }
            rt.gameObject.AddComponent<GraphicRaycaster>();
            return c;
        }

        static BoxCollider Box(string name, Transform parent, Vector3 pos, Vector3 size)
        {
            var b = Go(name, parent, pos).AddComponent<BoxCollider>();
            b.size = size;
            return b;
        }

        // The main scene, built when a save is loaded.
        public static void BuildScene()
        {
            SceneManager.LoadScene("Main");
            var mgr = Go("GameManagers", null);
            var money = mgr.AddComponent<MoneyManager>();
            money.cashBalance = 500f;
            money.onlineBalance = 2000f;
            mgr.AddComponent<TimeManager>();
            mgr.AddComponent<LevelManager>();
            mgr.AddComponent<MessagingManager>();
            mgr.AddComponent<InteractionManager>();
            var map = mgr.AddComponent<Map>();
            map.Regions.Add(new Map.Region { Id = EMapRegion.Downtown, Center = new Vector3(0, 0, 0) });
            map.Regions.Add(new Map.Region { Id = EMapRegion.Docks, Center = new Vector3(-120, 0, 60) });
            map.Regions.Add(new Map.Region { Id = EMapRegion.Northside, Center = new Vector3(20, 0, 140) });
            map.Regions.Add(new Map.Region { Id = EMapRegion.Westside, Center = new Vector3(-140, 0, -40) });
            var state = mgr.AddComponent<SceneState>();
            state.InGame = Go("InGame", mgr.transform).AddComponent<MonoState>();
            state.InGame._preset = EStatePreset.Gameplay;

            // The ground: the street everywhere, the owned property's floor around the start.
            Box("Street", null, new Vector3(0, -0.06f, 0), new Vector3(80, 0.1f, 600));
            Box("Street_East", null, new Vector3(170, -0.06f, 0), new Vector3(260, 0.1f, 600));
            // The west side lies 1.5 m lower, as the city's ground does there.
            Box("Street_West", null, new Vector3(-170, -1.6f, 0), new Vector3(260, 0.1f, 600));
            var prop = Go("Property_Home", null, PropertyCenter).AddComponent<Il2CppScheduleOne.Property.Property>();
            prop.PropertyName = "Home";
            prop.BoundsCenter = new Vector3(0, 2, 0);
            prop.BoundsSize = new Vector3(PropertySize, 4, PropertySize);
            prop.Container = Go("Container", prop.transform);
            prop.SetOwned();
            Box("Floor", prop.transform, new Vector3(0, -0.05f, 0), new Vector3(PropertySize, 0.1f, PropertySize));
            Box("Wall_North", prop.transform, new Vector3(0, 2, PropertySize / 2), new Vector3(PropertySize, 4, 0.2f));

            // The player: feet at the origin, the eye 1.7 m up.
            var player = Go("Player", null, new Vector3(0, 0, -2));
            player.AddComponent<Player>();
            player.AddComponent<PlayerMovement>();
            var eye = Go("Camera", player.transform, new Vector3(0, 1.7f, 0));
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>().fieldOfView = 70f;
            eye.AddComponent<PlayerCamera>();
            var inv = player.AddComponent<PlayerInventory>();
            inv.EquipContainer = Go("EquipContainer", eye.transform, new Vector3(0.3f, -0.3f, 0.5f)).transform;

            // The phone's overlay camera and its home bar (the collider named "Button").
            var oc = Go("PhoneOverlayCamera", null, new Vector3(0, -500, 0));
            var ocam = oc.AddComponent<Camera>();
            ocam.cullingMask = 1 << OverlayLayer;
            ocam.fieldOfView = 40f;
            var bar = Box("Button", oc.transform, new Vector3(0, -0.28f, 1f), new Vector3(0.2f, 0.03f, 0.01f));
            bar.gameObject.layer = OverlayLayer;

            BuildPhone();
            BuildHud();

            // The quest template the mod copies for its meetings, with its map point and icon.
            var prefabs = Go("Prefabs", null);
            prefabs.SetActive(false);
            var poi = Go("PoI", prefabs.transform);
            poi.AddComponent<POI>();
            var icon = Ui("QuestIcon", prefabs.transform, false);
            icon.gameObject.AddComponent<Image>();
            var q = Go("Quest_Deliver", Go("Quests", null).transform).AddComponent<Quest>();
            q.title = "Deliver";
            q.PoIPrefab = poi;
            q.IconPrefab = icon;

            // Townspeople: the mod copies one of them for Byte's body.
            Person("Sam", EGender.Male, new Vector3(30, 0, 30), false);
            Person("George", EGender.Male, new Vector3(-30, 0, 25), true);
            Person("Kim", EGender.Female, new Vector3(25, 0, -35), false);
        }

        static void Person(string first, EGender g, Vector3 at, bool respirator)
        {
            var npc = Go("NPC_" + first, null, at).AddComponent<NPC>();
            npc.FirstName = first;
            var av = Go("Avatar", npc.transform);
            npc.Avatar = av.AddComponent<Avatar>();
            npc.Avatar.Appearance.Gender = g;
            npc.Avatar.Appearance.Layers.Add("Shirt");
            var body = Go("Body", av.transform, new Vector3(0, 0.9f, 0));
            body.AddComponent<MeshRenderer>();
            body.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1.8f, 0.3f);
            Go("LeftFoot", av.transform);
            Go("RightFoot", av.transform);
            if (respirator) Go("Respirator", av.transform).AddComponent<AvatarObject>().Name = "Respirator";
        }

        static void BuildPhone()
        {
            var canvas = OverlayCanvas("PhoneCanvas", 10);
            var phone = canvas.gameObject.AddComponent<Phone>();
            var screen = Ui("Screen", canvas.transform, false);
            screen.sizeDelta = new Vector2(1200, 700);
            phone.container = screen.gameObject;

            var homeC = OverlayCanvas("HomeScreen", 11, screen);
            var home = homeC.gameObject.AddComponent<HomeScreen>();
            home.canvas = homeC;
            home.uiPanel = homeC.gameObject.AddComponent<UIPanel>();
            home.appIconContainer = Ui("AppIcons", homeC.transform);

            var holder = Go("IconPrefabHolder", screen);
            holder.SetActive(false);
            var iconRt = Ui("AppIcon", holder.transform, false);
            iconRt.sizeDelta = new Vector2(120, 140);
            iconRt.gameObject.AddComponent<Image>();
            iconRt.gameObject.AddComponent<Button>();
            iconRt.gameObject.AddComponent<UISelectable>();
            Ui("Label", iconRt).gameObject.AddComponent<Text>().font = Font.CreateDynamicFontFromOSFont("Arial", 14);
            Ui("Image", Ui("Mask", iconRt)).gameObject.AddComponent<Image>();
            Ui("Notifications", iconRt).gameObject.AddComponent<Text>().text = "1";
            home.appIconPrefab = iconRt.gameObject;

            var appsC = OverlayCanvas("AppsCanvas", 12, screen);
            var apps = appsC.gameObject.AddComponent<AppsCanvas>();
            apps.canvas = appsC;
            appsC.enabled = false;

            var msgRoot = Ui("Messages", appsC.transform);
            var msg = msgRoot.gameObject.AddComponent<MessagesApp>();
            msg.AppName = "Messages";
            msg.appContainer = Ui("Container", msgRoot);
            msg.conversationEntryContainer = Ui("Entries", msg.appContainer);
            msg.conversationContainer = Ui("Conversation", msg.appContainer);
        }

        static void BuildHud()
        {
            var c = OverlayCanvas("HUD", 5);
            var hud = c.gameObject.AddComponent<HUD>();
            hud.canvas = c;
            hud.QuestEntryContainer = Ui("QuestEntries", c.transform);
            c.gameObject.AddComponent<NotificationsManager>().EntryContainer = Ui("Notifications", c.transform);
            c.gameObject.AddComponent<CompassManager>().ElementContainer = Ui("Compass", c.transform);
            var mapRt = Ui("MapPoIs", c.transform);
            mapRt.gameObject.SetActive(false);
            Map.Instance.PoIContainer = mapRt;
        }

        // After the first frame woke every app, the phone goes into the pocket.
        public static void AfterFirstFrame() { if (Phone.InstanceExists) Phone.Instance.SetIsOpen(false); }
    }
}
