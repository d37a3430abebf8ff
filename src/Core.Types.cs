/*
 * Declares the nested data holders that Core's partial files share: widget sets for market,
 * favourite and holding rows, per-rig and per-computer state, tweens, 3D case and kit geometry,
 * shop items and dialogue lines. It also holds handlers for the Byte contact: news and tip replies
 * and a cancel-meeting reply, each with a check that gates when it is offered. A comparer orders
 * coins by the value held.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Widget references for one market card; each card gets its own 40-float buf, while a
        /// MarketRow gets 32.
        /// </summary>
        class MarketCard
        {
            public GameObject root;
            public Image bg, bar, icon;
            public Image star;
            public Text letter, sym, name, price, ch1, ch24;
            public LineGraphic spark;
            public float[] buf = new float[40];
        }

        class MarketRow
        {
            public GameObject root;
            public Image bg, icon, star;
            public Text letter, name, sym, price, c24, c7;
            public LineGraphic spark;
            public float[] buf = new float[32];
        }

        /// <summary>
        /// A world position plus a yaw; the constructor packs x, y and z into Pos.
        /// </summary>
        internal struct MeetSpot
        {
            public Vector3 Pos;
            public float Yaw;
            public MeetSpot(float x, float y, float z, float yaw) { Pos = new Vector3(x, y, z); Yaw = yaw; }
        }

        /// <summary>
        /// Per-rig hardware and run state. The slot arrays are fixed at 4 Gpu, 2 Asic and 2 Ram
        /// entries plus FanSlots fans, and each entry is null until assigned. Temp starts at
        /// RoomTemp and Throttle starts at 1.
        /// </summary>
        class RigState
        {
            public string[] Gpu = new string[4];
            public string[] Asic = new string[2];
            public string[] Ram = new string[2];
            public string[] Fans = new string[FanSlots];
            public string Cpu, Psu, Cooler, Board;
            public string Ssd, Hdd;
            public bool On, Cooldown;
            public string ShaCoin = "BTC", ScryptCoin = "LTC";
            public float TotalUsd, PowerUsd;
            public float Temp = RoomTemp;
            public long UptimeMin;
            public RigStatus Status;
            public float CaseLoad;
            public float WallWatts, UsdPerDay, CostPerDay;
            public bool CaseRunning;
            /// <summary>
            /// Hour has 24 slots; HourSlot starts at -1, which matches none of them.
            /// </summary>
            public float[] Hour = new float[24];
            public int HourSlot = -1;
            public float Throttle = 1f;
        }

        /// <summary>
        /// Everything tied to one placed computer: its transform, interaction object, screen canvas
        /// and layers, the open window and its RigState. WinApp, SelSlot and WalletSel start at -1,
        /// which matches no index.
        /// </summary>
        class PcData
        {
            public int Id;
            public Vector3 Pos;
            public float Yaw;
            public GameObject Root;
            public Il2CppScheduleOne.Interaction.InteractableObject Io;
            public Transform CamPoint;
            public Canvas Screen;
            public GraphicRaycaster Raycaster;
            public Collider[] Cols;
            public GameObject LockLayer, DesktopLayer, Window;
            public GameObject PowerMenu;
            public Text LockClock, LockDate, TopClock, WinTitle, PickLabel;
            public Text WidgetTitle, WidgetSub;
            public Image WidgetBar, WinIcon;
            public float PickArm;
            public RigState Rig;
            public RectTransform WinContent;
            public Action WinRefresh;
            public int WinApp = -1;
            public int SelSlot = -1;
            public int BoxPage;
            public string SelBox;
            public Text WinMsg;
            public float WinMsgTimer;
            public List<UnityEngine.Object> AppOwned = new List<UnityEngine.Object>();
            public RectTransform InsideRoot;
            public GameObject[] AsicObj;
            public PcCase3D Case;
            public List<GameObject> Chair;
            public int WalletSel = -1;
            public Image WinBg, WinMsgBg;
            public Text LockStatus;
            public Action DeskRefresh;
            public Action<float> DeskAnim;
            public Action<float> AppAnim;
            public List<string> Log;
            public float[] TempHist, WattHist;
            public int HistTick;
            public int TempState;
            public long LastShareMin;
        }

        class Tween { public float T, Dur; public Action<float> Step; public Action Done; }

        class BuildLabel
        {
            public RectTransform Box, Line, Dot, Ring;
            public Image BoxImg, Icon, LineImg, DotImg, RingImg;
            public Text State, Name;
            public RectTransform[] Edge;
        }
        class CtmObj
        {
            public string Name;
            public Vector3 Pivot;
            public Mesh Mesh;
            public string[] Mats;
        }
        /// <summary>
        /// Scene transforms for one 3D case. Fan and FanId are both sized FanSlots, and Vis and
        /// VisId are both sized SlotCount.
        /// </summary>
        class PcCase3D
        {
            public Transform Root, Interior, Board;
            public string BoardId;
            public readonly Dictionary<string, Transform> Parts = new Dictionary<string, Transform>();
            public readonly List<Transform> Rotors = new List<Transform>();
            public readonly List<Vector3> RotorAxis = new List<Vector3>();
            public readonly Transform[] Fan = new Transform[FanSlots];
            public readonly string[] FanId = new string[FanSlots];
            public readonly Transform[] Vis = new Transform[SlotCount];
            public readonly string[] VisId = new string[SlotCount];
            public bool InteriorOn = true;
            public Vector3 BasePos;
            public Collider Use;
        }

        class KitPart { public string Name; public Mesh Mesh; public Material[] Mats; public Matrix4x4 M; }
        enum GlowKind { Outline, Solid, Fan, Dot, Interior }
        class KitGlow { public string Name; public Vector3 Pos; public Quaternion Rot; public Vector2 Size; public GlowKind Kind; public Color Col; }
        class PcKit
        {
            public readonly List<KitPart> Parts = new List<KitPart>();
            public readonly List<KitGlow> Glows = new List<KitGlow>();
            public int ChairStart = -1;
            public Vector3 CamPos, ScrPos, ScrPivot, PromptPos;
            public Quaternion CamRot, ScrRot;
            public Vector2 ScrSize;
            public Vector3 ScrScale;
            public Bounds Desk, Chair, All, Computer;
            public bool HasChair;
            public float TableTop;
            public Mesh Cube, Cylinder;
            public int UseLayer;
            public bool WoodFromGame;
            public Material AsicMat, AsicDark;
            public bool Case3D;
            /// <summary>
            /// Reports whether the kit can still be used. It needs at least one part, both
            /// primitive meshes, and every part with a mesh and a first material. Unity's == treats
            /// destroyed objects as null, so assets destroyed after the kit was built also fail.
            /// </summary>
            public bool Alive()
            {
                if (Parts.Count == 0 || Cube == null || Cylinder == null) return false;
                foreach (var p in Parts) if (p.Mesh == null || p.Mats == null || p.Mats[0] == null) return false;
                return true;
            }
        }

        class ShopItem
        {
            public string Id, Name, Sub;
            public int Tier;
            public float Price;
            public Sprite Icon;
            public int Tab;
        }

        struct ByteLine
        {
            public bool Player;
            public string Text;
            public bool End;
        }

        internal enum ByteStage { NotMet, Asking, Ignored, Closing, Introduced }

        struct LabelInfo
        {
            public Vector3 World;
            public bool Fit;
            public string State, Name;
            public Sprite Icon;
        }

        /// <summary>
        /// Logs the player's question, then hands ByteSay one of six replies chosen by Pick.
        /// </summary>
        void ByteNews()
        {
            ByteLog(true, "What's new?", true);
            ByteSay(Pick("heard the 5090s are flying off the trucks this week.",
                         "cops raided a mining farm in the north. idiots ran it in their garage.",
                         "bitcoin's moving. good time to have hardware.",
                         "got a guy who sells used ASICs. loud, but they print money.",
                         "nothing. same old. you buying or what?",
                         "some kid tried to pay me in gift cards. gift cards."), 2f, true);
        }
        /// <summary>
        /// Chat options appear only once byteStage is Introduced and byteQueue is empty; the
        /// message argument is not read.
        /// </summary>
        bool ByteCanChat(Il2CppScheduleOne.Messaging.SendableMessage msg) { return byteStage == ByteStage.Introduced && byteQueue.Count == 0; }
        /// <summary>
        /// Same shape as ByteNews, with six tip lines passed through Pick.
        /// </summary>
        void ByteTips()
        {
            ByteLog(true, "Any tips?", true);
            ByteSay(Pick("a cheap processor holds a big card back. match them.",
                         "more cards = more heat. get real cooling or it throttles.",
                         "check the power supply before you buy a monster card.",
                         "two memory sticks beat one. dual channel.",
                         "ASICs don't care about your processor. plug and print.",
                         "watch your power bill. efficient cards pay off."), 2f, true);
        }
        /// <summary>
        /// Cancelling is offered only while meetStage is 1 and nothing waits in byteQueue.
        /// </summary>
        bool ByteCanCancel(Il2CppScheduleOne.Messaging.SendableMessage m) { return meetStage == 1 && byteQueue.Count == 0; }
        void ByteCancelMeet()
        {
            ByteLog(true, "Can't make it.", true);
            // Checks the stage again, so a call with no meet at stage 1 only gets a reply and
            // leaves the meet and cooldown as they were.
            if (meetStage != 1) { ByteSay("make what? we got nothing planned.", 2f, true); return; }
            ByteSay(Pick("whatever. don't waste my time again.",
                         "great. thanks for nothing.",
                         "next time don't text me if you're not serious.",
                         "fine. i got other customers."), 2f, true);
            // Clearing the meet and starting the cooldown go through ByteThen instead of running
            // here; the cooldown ends CooldownCancel past totalGameMin.
            ByteThen(delegate { MeetClear(); meetCooldownUntil = totalGameMin + CooldownCancel; }, 0f);
        }
        class HoldRow { public GameObject root; public Image icon; public Text letter, sym, val; public RectTransform fill; public int coin = -1; }
        class FavRow
        {
            public GameObject root;
            public Image icon;
            public Text letter, name, sym, price, chg;
            public LineGraphic spark;
            public float[] buf = new float[40];
            public int coin = -1;
        }

        /// <summary>
        /// Orders coin indices by held value, Owned times Price, largest first, because b is
        /// compared against a. For example, a worth 50 and b worth 200 gives a positive result,
        /// which puts b before a; equal values compare as 0.
        /// </summary>
        int CompareHoldings(int a, int b)
        {
            return (coins[b].Owned * coins[b].Price).CompareTo(coins[a].Owned * coins[a].Price);
        }
    }
}
