using System;
using System.Collections.Generic;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.State;
using Il2CppScheduleOne.Storage;
using Il2CppScheduleOne.UI.Compass;
using Il2CppScheduleOne.UI.Phone.Messages;

namespace CryptoMod;

public partial class Core : MelonMod
{
    public const string ModVersion = "1.1.2";

    // =========================================================== Byte
    // An unlockable contact who texts the player through the phone's messages.

    private const string ByteConvId = "cryptotrader_byte";
    private const int ByteLogMax = 30;
    private bool byteKnown;
    private Il2CppScheduleOne.Messaging.MSGConversation byteConv;
    private Il2CppScheduleOne.Messaging.SendableMessage byteSendable;
    private float byteQueueClock;   // unscaled seconds, the pace between bursts
    private float byteRetry;
    private bool byteForce;

    // Game minutes from the unlock to the first message.
    private const int ByteFirstDelayMin = 15;

    // Unlocks on its own once the player is Hoodlum-ranked AND has spent
    // $300 or more on crypto across their whole career.
    private const float ByteUnlockSpent = 300f;
    private float byteUnlockCheck;   // real-time gate so we don't hit the save data every frame
    private bool byteUnlocked;
    /// <summary>
    /// 24 * 60 = 1440 game minutes, one full day before an ignored contact tries again.
    /// </summary>
    private const int ByteRetryDelayMin = 24 * 60;

    // =========================================================== Byte's missions

    private Il2CppScheduleOne.Quests.Quest meetQuest;
    private float meetQuestTimer;
    private const string MeetQuestName = "CryptoTrader_MeetByteQuest";

    public static Core Instance;

    // ============================================================ chart and page sizes
    public const int MaxPoints = 20160;
    public const int Pts1H = 60;
    public const int Pts24H = 1440;
    /// <summary>
    /// 7 * 1440 = 10080 minutes, one point per game minute over a week.
    /// </summary>
    public const int Pts7D = 10080;
    private const int StripCards = 3;
    private const int PortRows = 6;
    private const int HistRows = 9;
    private const int MarketRows = 9;
    /// <summary>
    /// 2880 minutes is two game days.
    /// </summary>
    private const int MaxCatchUp = 2880;
    private const float FontScale = 1f;

    // ============================================================ the market
    private const int EventCooldown = 6 * 60;
    private const float EventMeanExtra = 1960f;        // exponential wait after the cooldown, mean for that alone
    /// <summary>
    /// 4 * 24 * 60 = 5760 game minutes, four days.
    /// </summary>
    private const int EventMaxGap = 4 * 24 * 60;
    private const int EventsPerDayMax = 2;

    public const string SaveFileName = "CryptoTrader.txt";

    // Playable without a network connection: if the request fails the prices
    // keep their last real values, or their built-in ones the first time.
    private const string GeckoUrl = "https://api.coingecko.com/api/v3/simple/price?vs_currencies=usd&ids=";
    private const double RefCacheHours = 12;

    // ============================================================ pages
    private const int PDash = 0;
    private const int PMarket = 1;
    private const int PPort = 2;
    private const int PHist = 3;
    private const int PSet = 4;
    private const int PHome = 5;

    // ============================================================ state data
    private float[] pending     = new float[Pts7D];   // mined this in-game minute
    private float minedUsd;                           // mined, not yet paid out
    private float realized;                           // Realized P/L from real sells
    private int mineCoin = -1;                        // coin being mined; -1 = nothing yet
    private string currentSavePath;
    private bool sessionLoaded;
    // Stashed snapshot when the player saves while on the main menu; applied
    // once the new session's SaveManager exists.
    private string pendingSnapshot;
    private string pendingSnapshotPath;
    private bool saveHooks;

    private static bool cleanupPatched;

    private bool candleMode;           // Candles on (the stock look) vs Lines on
    private bool refLive, refFetching;      // reference prices below are real when refLive is true

    // ======================================================= world clock
    private System.Type timeType;     // typeof(Il2CppScheduleOne.GameTime.TimeManager)
    /// <summary>
    /// A long keeps the minute count from overflowing over a very long career.
    /// </summary>
    private long totalGameMin;              // global in-game minutes since the FIRST session ever
    private int eventsToday;
    private int timeMode;             // 0 = undecided, 1 = in-game clock (TimeManager), 2 = free
    private float timeFailTimer;      // retry backoff while the source is unreadable
    private float realTickTimer;      // seconds since we last ticked, measured with REAL time

    private bool lastEventWasCrash;
    private bool catchUpEventFired;

    // ============================================================ UI state
    private MethodInfo miTo24, miTo12;   // SettingsApp.To24Hour / To12Hour
    private int sel = 0;         // coins[sel] is the open chart; the first coin until one is picked (LoadSession reads it)
    private int page = PDash;     // current page, one of the P* constants
    private int stripScroll;     // first coin card shown in the market strip
    private int histScroll;      // first history row
    private int portScroll;      // first holding row
    private int marketScroll;    // first market row
    private int unread;
    private int viewOffset;      // horizontal pan in candles; 0 shows the most recent
    private bool sortDesc;       // holdings: biggest value first
    private float panRemainder;  // wheel clicks not yet counted as candles (pan smoothing)
    private bool favOnly;        // market list filtered to favourites
    private bool newsOpen;       // the news drawer, separate from the Home feed
    private float qty;           // buy order, whole coins
    private float mQty = 1f;     // per-coin order box, whole coins
    private float iconTimer, uiTimer, toastTimer, resetArm, flash, lastShownPrice = float.NaN, chartFade;
    private bool flashIsUp;      // which way the cached price is flashing
    private GameObject appIcon, appRoot;
    private RectTransform rootRT;
    private int refLayer;
    private bool isOpen, uiBuilt, exitRegistered, forceRefresh, chartDirty, warnedOnce;

    private Type phoneType, appsCanvasType;
    private Font uiFont;
    private Camera overlayCam;
    private Sprite iconSprite, roundSprite;
    private Transform content;
    private GameObject pageDash, pageMarket, pagePort, pageHist, pageSet, newsPanel, searchBox, favBtnGo;
    private Image[] navBg, navIcon, navBar;
    private Text[] navLabel;
    private Text hdrTitle, bellCount;
    private Image bellBadge, favFilterImg, toastBg;
    private Text toastText;
    private InputField searchField, qtyField, mQtyField;

    // Dashboard controls
    private MarketCard[] cards;                 // fixed-size pool, filled per page
    private PointerZone stripZone, chartZone, histZone, portZone, marketZone;
    private Text stripEmpty;
    private Image ctIcon, ctStarImg, chartBg, tagImg, hoverTagImg, sideBuyImg, sideSellImg, actionImg, liveImg;
    private Text ctLetter, ctName, ctTicker, ctPrice, ctChange, actionLabel, totalTxt, balTxt, ownedTxt;
    private Text tipL1, tipL2, tipL3, hoverTagText;
    private LineGraphic line;
    private ChartGraphic candleChart;           // the other look; one of the two is always hidden
    private RectTransform tagRT, tipRT, crossV, crossH, crossDot, hoverTagRT;
    private Text tagText;
    private int vStart, vN, vBuckets;           // the drawn window and how many candles fill it
    private float vLo, vHi;                     // the price scale

    // Market page
    private MarketRow[] mRows;
    private Text mEmpty, mCount;
    private Image mdIcon, mdStar;
    private Text mdLetter, mdName, mdSym, mdPrice, mdOwned, mdValue, mdPl, mdTotal;
    private LineGraphic mdSpark;                // 24h sparkline for the chosen coin

    // Home
    private Text rTotal, rPl, rCash, rHold, dCenter1, dCenter2, rNewsEmpty;
    private Image cardIcon0;
    private Text[] newsTexts;
    private Text[] newsTimes;
    private Image[] newsDots;
    private Text newsEmpty;

    // Portfolio
    private Text pEmpty, pCount;
    private float pSellQty;                 // how much of the viewed holding the sell panel takes
    private InputField pSellField;
    private Image pSellIcon;
    private Text pSellName, pSellOwned, pSellTotal, pSellHint, pSellBtnLabel;
    private GameObject[] pSellParts;        // the bottom bars, hidden when there's nothing held
    private Transform pSellPctRoot;          // the 25/50/75/Max row

    // History
    private Text hEmpty;

    // reset
    private Text resetLabel, refLabel;

    // Close the phone's sub-app. The Il2Cpp delegates are cached so the same
    // instance can be removed again later.
    private object hookedPhone;
    private Action closeAppsHandler;
    private Il2CppSystem.Action closeAppsIl;
    private Il2CppScheduleOne.GameInput.ExitDelegate exitIl;
    private Delegate exitDelegate;

    private const BindingFlags AnyInst = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    private const BindingFlags AnyStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

    // ===================================================== in-game items

    // In-game items use this ID prefix.
    public const string ItemPrefix = "cryptotrader_";

    private GameObject boxEquipPrefab;
    private float itemCheckTimer;
    private bool itemsLogged;
    private bool itemsFailedLogged;

    private static Dictionary<string, Vector3> pkgSizes;

    internal const string PcItemId = "pc";
    internal const string PcItemName = "Mining Computer";
    internal const float PcItemPrice = 950f;

    private StoredItem genericStored;
    private bool storedSearched;

    internal const float BoxGlow = 0.22f;
    private static Mesh boxMesh;
    private Equippable heldEq;           // the box currently in the hand, null when empty-handed
    private HeldBoxView heldView;
    private bool heldWarned;

    // =========================================================== the meeting

    private const float SewerChance = 0.25f;
    private const int MeetLeadMin = 20;
    private const int MeetLeadMax = 40;
    private const int MeetWait = 120;        // game minutes to turn up
    private const int MeetEarly = 10;
    private const int CooldownAfterDeal = 3 * 60;
    private const int CooldownNoShow = 24 * 60;
    private const int CooldownCancel = 6 * 60;

    private int meetStage;
    private int meetDeals;
    private GameObject meetMarker;
    private GameObject meetPoiGo;
    private Il2CppScheduleOne.UI.Compass.CompassManager.Element meetCompass;
    private bool meetByteHere;
    private float meetAwakeTimer;
    private float meetFaceTimer;

    private SendableMessage sendNeedParts;
    private SendableMessage sendWhere;
    private SendableMessage sendCancel;

    private const float MeetFarSpot = 80f;
    private const float MeetSeeRange = 70f;

    // =========================================================== rig hardware

    private const float RoomTemp = 26f;          // C
    private const float ThrottleTemp = 82f;
    private const float MaxTemp = 100f;
    private const float RestartTemp = 68f;          // lower than 82, so it can rest before coming warm again
    private const float BaseSystemWatts = 40f;          // before any GPU

    private Dictionary<string, int> partsBoxData;
    private float powerDebt;
    private float powerBillTimer;
    private const int SlotCount = 24;
    internal const int SlotBoard = 11;
    internal const int SlotSsd = 12;
    internal const int SlotHdd = 13;
    internal const int SlotFan0 = 14;

    // =========================================================== placed PCs

    private const string PcUiName = "CryptoTrader_PC";      // world-space screen canvases
    private List<PcData> pcs = new List<PcData>();
    private PcKit kit;
    private bool pcsSpawned;
    private bool kitFailedLogged;
    private float pcSpawnTimer;
    private float pcClockTimer;
    private PcData usingPc;          // whose screen the player is sitting at
    private MonoState useState;
    private MonoState placeState;

    private GameObject stateGo;
    private bool statesTried;
    private bool placing;
    private bool placeValid;
    private bool placeCommitted;
    private PcData placeTarget;

    // =========================================================== placement

    private GameObject ghost;
    private float placeYaw;
    private float placeDelay;
    private bool placeYawSet;
    private Vector3 placeOrigPos;
    private float placeOrigYaw;
    private Transform placeOrigParent;
    private GameObject hintCanvas;
    private Text hintMain, hintStatus;
    private GameObject hintKeys;
    private CanvasGroup hintPlaceKey;
    private float noticeTimer;
    private MaterialPropertyBlock tintBlock;

    private PcData pendingMove;     // the pickup, waiting for the confirming click
    private bool placeFromBox;
    private bool pendingNew;
    private PcData ghostData;

    private static System.Type playerType;

    // =========================================================== the build view

    private const string BuildUiName = "CryptoTrader_Build";
    private const float SlideOut = 0.42f;
    private const int TilesPerPage = 12;

    private MonoState buildState;
    private PcData buildPc;
    private GameObject buildCanvas;
    private Transform buildPanel;
    private Text buildHint, buildMsgText;
    private bool panelOff, backOff;
    private bool backView;
    private int screwsOut;
    private int buildTab;
    private int buildPage;
    private string buildSel;       // chosen-but-not-fitted part, shown in the preview
    private string buildHover;     // what the cursor last pointed at
    private bool dragging;
    private Transform dragVis;
    private string dragId;                 // which catalogue entry is in the hand
    private Vector3 dragCenter;
    private float dragStartY;
    private Material ghostMat, ghostHotMat;

    private const float FrameLeft = 0.26f;
    private const float FrameRight = 0.985f;
    private const float CaseHalfW = 0.275f;
    private static bool roomWarned;

    private float buildErrTimer;
    private RectTransform buildCard;
    private Text detailName, detailSpec, detailFit;
    private RectTransform buildOverlay, buildImpact;
    private Text impTitle, impName, impPow, impCool, impEarn, impWarn;
    private Image impPowBar, impPowNew, impCoolBar, impCoolNew, impIcon;
    private float buildOverlayTimer;

    private bool argbNear;
    private Dictionary<string, Material> pcMats = new Dictionary<string, Material>();
    private Dictionary<string, string[]> pcMatDefs;
    private Dictionary<string, float[]> pcLay;
    private bool pcAssetsTried;
    private bool pcAssetsOk;

    private float caseLodTimer;

    private const string CasePreviewName = "Case3DPreview";

    // ============================================================ the desk area

    private const float DeskW = 1.4f, DeskD = 0.72f, DeskH = 0.75f, TopT = 0.035f;
    /// <summary>
    /// ScrH = 0.6 * 9 / 16 = 0.3375, a 16:9 screen.
    /// </summary>
    private const float ScrW = 0.6f, ScrH = ScrW * 9f / 16f;
    private const float MonZ = -0.21f;
    private const float MonY = 1.075f;   // 0.75 + 0.035 + 0.29
    private const float CanvasPx = 1600f;

    private Material litBase;

    private Sprite fanSprite, outlineSprite, interiorSprite;
    internal const int FanSlots = 10;
    private Sprite wallpaper;
    private Font monoFont;   // monospace, falls back to the normal font only if the game has none
    private static Texture2D scanTex, vignetteTex, diagTex, gridTex;

    private float[] walletSnap = new float[] { float.NaN, -1f, -1f };
    private bool hudHidden;

    private static Sprite fullRing;

    // Trace buffer, allocated once, reused every frame.
    private const int TraceW = 640, TraceH = 112;
    /// <summary>
    /// The buffer holds 640 * 112 = 71680 pixels.
    /// </summary>
    private Color32[] traceBuf = new Color32[TraceW * TraceH];

    // ---------------------------------------------------------------- screen HOME

    private Transform scr;
    private GameObject pageHome;
    private Text hBalance, hChange, hCoinsTotal, hFavTitle, hNoCoins;

    private HoldRow[] hHold;

    private const int FavRows = 7;
    private FavRow[] hFav;

    // First visible row of the favourites list.
    private int favScroll;
    private PointerZone favZone;
    private Text cStats, cWorth;
    private Text modeOwnLabel;

    // Two-step confirm for "Sell all".
    private float sellAllArm;

    private static int curIdx;

    private int alertIdx;
    private bool homeMine;

    // ============================================================ Byte's shop

    private const string ShopUiName = "CryptoTrader_ByteShop";
    private const int ShopPerPage = 15;
    private const int ShopMaxQty = 10;
    private MonoState shopState;
    private bool shopOpen;
    private GameObject shopCanvas;
    private Transform shopPanel;
    private int shopTab;
    private int shopPage;
    private static Texture2D brickTex;
    private static Texture2D plankTex;
    private RectTransform shopHover;
    private Text shopHoverName;
    private Text shopHoverSpec;
    private Transform shopHoverStars;
    private static Texture2D shadowTex;

    // ============================================================ the supplier

    public const string SupplierName = "Byte";
    public const string SupplierUnknownName = "Unknown";
    internal const string DefaultSupplierLook = "Hair=Bowl Cut/Navy;Facial hair=None/Default;Face=Neutral Face/Default;Eye detail=None/Default;Hat=None/Black;Glasses=None/Black;Face wear=None/Default;Jacket=Open Vest/Black;Top=T-Shirt/Navy;Bottom=Cargo Pants/Dark grey;Shoes=None/Tan;Hands=Gloves/Black;Neck=Chain/Default;Waist=None/Black;Wrist=Polex/Default;Full body=Hazmat Suit/Charcoal;Skin=Medium;Build=0.31";
    private GameObject supplier;
    private Sprite supplierPortrait;
    private string supplierLog;
    private const int ShoesSlot = 10;
    private const int FullBodySlot = 15;
    private Sprite supplierPhoto;
    private bool supplierPhotoBusy;
    private const int PhotoRender = 1024;
    private const int PhotoSize = 512;
    private string photoKeyInUse;
    private string photoCheckedKey;
    internal const float DefPhotoFov = 11.25f;
    internal const float DefPhotoDistance = 1.73f;
    internal const float DefPhotoYaw = 0f;
    internal const float DefPhotoLift = 0.1f;
    internal const float DefPhotoLight = 3f;

    // ============================================================ developer API

    internal bool ApiReady => sessionLoaded;

    internal string ApiSaveFolder => currentSavePath;

    internal bool ApiPlacing => placing;

    internal bool ApiUsing => usingPc != null;

    internal List<ComputerInfo> ApiComputers()
    {
        var list = new List<ComputerInfo>();
        foreach (var pc in Pcs)
        {
            ComputerInfo info = default;
            info.Id = pc.Id;
            info.Position = pc.Pos;
            info.Yaw = pc.Yaw;
            info.InUse = pc == usingPc;
            GameOwnedPropertyName(pc.Pos, out info.Property);
            list.Add(info);
        }
        return list;
    }

    private static void GameOwnedPropertyName(Vector3 p, out string name)
    {
        // The name is empty when no property holds the point or the lookup throws.
        name = "";
        try
        {
            Il2CppScheduleOne.Property.Property prop = PropertyAt(p);
            if (prop != null) name = prop.PropertyName;
        }
        catch { }
    }

    private PcData FindPc(int id)
    {
        foreach (var pc in Pcs)
            if (pc.Id == id) return pc;
        return null;
    }

    internal bool ApiStartPlacing()
    {
        // Placement cannot start while another placement is running or while the player is at a
        // PC.
        if (placing || usingPc != null) return false;
        StartPlacement();
        return true;
    }

    internal bool ApiMove(int id)
    {
        var pc = FindPc(id);
        if (pc == null || pc.Root == null || placing) return false;
        // The player leaves any PC screen first. The move itself is only queued here as
        // pendingMove with a 0.3 s timer.
        if (usingPc != null) LeavePc();
        // pendingNew is cleared so the queued move is treated as an existing PC rather than a new
        // one.
        pendingNew = false;
        pendingMove = pc;
        pendingMoveTimer = 0.3f;
        return true;
    }

    internal bool ApiOpen(int id)
    {
        var pc = FindPc(id);
        if (pc == null || pc.Root == null || placing || usingPc != null) return false;
        OpenPcView(pc);
        // The result reports whether OpenPcView actually seated the player at this PC, not just
        // that the call was made.
        return usingPc == pc;
    }

    internal bool ApiRemove(int id)
    {
        var pc = FindPc(id);
        if (pc == null) return false;
        // If this PC is the one being placed, the placement is ended before the PC leaves the
        // list.
        if (placing && ghostData == pc) FinishPlacement(false);
        if (usingPc == pc) LeavePc();
        Pcs.Remove(pc);
        // Data is removed even when the PC has no model in the world.
        if (pc.Root != null) UnityEngine.Object.Destroy(pc.Root);
        return true;
    }

    internal int ApiRemoveAll()
    {
        var ids = new List<int>();
        // The ids are copied first because ApiRemove takes items out of Pcs. Removing from a List
        // while a foreach walks it throws.
        foreach (var pc in Pcs) ids.Add(pc.Id);
        foreach (int id in ids) ApiRemove(id);
        return ids.Count;
    }

    internal void ApiRebuildModels()
    {
        // Placement and PC use are ended first because both refer to models destroyed below.
        if (placing) FinishPlacement(false);
        if (usingPc != null) LeavePc();
        foreach (var pc in Pcs)
        {
            if (pc.Root != null)
            {
                UnityEngine.Object.Destroy(pc.Root);
                pc.Root = null;
            }
        }
        // The PcData entries stay in the list with no Root. Clearing the kit and spawn flag, with
        // a 0.1 s timer, lets the models be built again from that data.
        kit = null;
        kitFailedLogged = false;
        pcsSpawned = false;
        pcSpawnTimer = 0.1f;
    }

    internal string[] ApiSymbols()
    {
        var syms = new string[coins.Count];
        for (int i = 0; i < coins.Count; i++) syms[i] = coins[i].Symbol;
        return syms;
    }

    internal float ApiPrice(string sym)
    {
        int i = IndexOf(sym);
        // An unknown symbol reads as a price of 0.
        return i >= 0 ? coins[i].Price : 0f;
    }

    internal float ApiOwned(string sym)
    {
        int i = IndexOf(sym);
        return i >= 0 ? coins[i].Owned : 0f;
    }

    internal bool ApiGive(string sym, float units)
    {
        int i = IndexOf(sym);
        // Unknown symbols and zero or negative amounts are refused and change nothing.
        if (i < 0 || units <= 0f) return false;
        var c = coins[i];
        c.Owned += units;
        // The given units are booked at the current price, so their profit starts at zero. They
        // are not added to CryptoSpent, so they never count toward the unlock.
        c.Invested += units * c.Price;
        forceRefresh = true;
        return true;
    }

    internal bool ApiEvent()
    {
        SpawnEvent();
        forceRefresh = true;
        chartDirty = true;
        sparkDirty = true;
        return true;
    }

    internal void ApiFastForward(int minutes)
    {
        RunTicks(minutes);
        forceRefresh = true;
        chartDirty = true;
        sparkDirty = true;
    }

    internal bool ApiEventsOn
    {
        get => eventsOn;
        set
        {
            eventsOn = value;
            SaveSettings();
            forceRefresh = true;
        }
    }

    internal void ApiGivePart(string id, int n)
    {
        // A count of zero or less gives nothing but still refreshes the open window.
        for (int i = 0; i < n; i++) GiveSpare(id);
        RefreshOpenApp();
    }

    internal int ApiBoxCount(string id) => SpareCount(id);

    internal void ApiClearBox()
    {
        partsBox.Clear();
        RefreshOpenApp();
    }

    internal float ApiWalletUsd() => PendingUsd();

    internal void ApiSimulateMining(int minutes)
    {
        // The simulation is capped at Pts7D = 10080 minutes, seven game days, and a negative count
        // runs nothing.
        minutes = Mathf.Clamp(minutes, 0, Pts7D);
        for (int i = 0; i < minutes; i++)
        {
            totalGameMin++;
            MineMinute();
        }
        // The clock is stepped forward once per simulated minute so each MineMinute call sees a
        // distinct minute. It is then wound back by the same amount, so the world clock ends where
        // it started.
        totalGameMin -= minutes;
        RefreshOpenApp();
    }

    internal string ApiRigSummary(int id)
    {
        var pc = FindPc(id);
        if (pc == null) return "";
        var rig = RigOf(pc);
        EvaluateRig(rig, false);
        // Invariant formatting keeps the summary identical whatever the system culture is.
        return StatusText(rig.Status) + ", " + rig.Temp.ToString("0", Inv) + " C, $" + rig.UsdPerDay.ToString("N0", Inv)
            + "/day, " + rig.WallWatts.ToString("0", Inv) + " W, mined $" + rig.TotalUsd.ToString("N2", Inv);
    }

    private void RefreshOpenApp()
    {
        // A negative WinApp means no window is open on that PC, so there is nothing to redraw.
        if (usingPc == null || usingPc.WinApp < 0) return;
        // A failure while redrawing is ignored so the developer call itself still completes.
        try { OpenPcWindow(usingPc, usingPc.WinApp); }
        catch { }
    }

    internal float ApiBalance() => GetBalance();

    internal void ApiAddMoney(float amount, string note)
    {
        // A null or empty note is recorded as "Developer".
        AddBalance(amount, string.IsNullOrEmpty(note) ? "Developer" : note);
    }

    // ============================================================ Byte's unlock

    // The sum of every BUY total, which sells never reduce; rebuilt from the
    // history when unknown.
    internal float CryptoSpent
    {
        get
        {
            // A negative cryptoSpent means the total is unknown. The first read rebuilds it from
            // the BUY entries in the history and caches it.
            if (cryptoSpent < 0f)
            {
                float sum = 0f;
                foreach (var t in history)
                    if (t.Kind == "BUY") sum += t.Total;
                cryptoSpent = sum;
            }
            return cryptoSpent;
        }
    }

    internal void NoteCryptoBuy(float cost)
    {
        // The total is read through CryptoSpent so an unknown total is rebuilt first. Adding
        // straight onto the negative marker would undercount.
        cryptoSpent = CryptoSpent + cost;
    }

    private static bool RankAtLeastHoodlum()
    {
        try
        {
            // If there is no LevelManager, or reading the rank throws, the player counts as below
            // Hoodlum.
            if (!NetworkSingleton<LevelManager>.InstanceExists) return false;
            return NetworkSingleton<LevelManager>.Instance.Rank >= ERank.Hoodlum;
        }
        catch { return false; }
    }

    private bool ByteUnlocked(float dt)
    {
        // Once the unlock is true it stays true for the session and the checks stop.
        if (byteUnlocked) return true;
        byteUnlockCheck -= dt;
        if (byteUnlockCheck > 0f) return false;
        // Rank and history are re-checked at most every 2 seconds of the time passed in as dt.
        byteUnlockCheck = 2f;
        byteUnlocked = RankAtLeastHoodlum() && CryptoSpent >= ByteUnlockSpent;
        return byteUnlocked;
    }

    private void ByteUpdate(float dt)
    {
        if (!EnsureByteConversation(dt)) return;

        // Real-time clock that paces the queued replies.
        byteQueueClock += dt;
        // Only the head entry is compared with the clock, so the queue must stay ordered by due
        // time. An earlier entry sitting behind a later one waits until the head fires.
        while (byteQueue.Count > 0 && byteQueue[0].Key <= byteQueueClock)
        {
            var act = byteQueue[0].Value;
            // The entry is removed before it runs, so an action that throws is logged once and
            // never retried. The rest of the queue still drains.
            byteQueue.RemoveAt(0);
            try { act(); }
            catch (Exception e) { LoggerInstance.Warning("Byte message failed: " + e.Message); }
        }
        // Nothing new until the current reply burst has actually gone out.
        if (byteQueue.Count > 0) return;

        if (byteStage == ByteStage.NotMet || byteStage == ByteStage.Ignored)
        {
            // A NotMet contact opens only once unlocked or forced. An Ignored contact skips the
            // unlock check and only waits out its retry delay.
            if (byteStage == ByteStage.NotMet && !byteForce && !ByteUnlocked(dt)) return;
            if (byteForce)
            {
                byteForce = false;
                // Forcing makes the opening due at the current game minute, which replaces any
                // delay already scheduled.
                byteNextMin = totalGameMin;
            }
            // A negative byteNextMin means nothing is scheduled yet. From NotMet the wait is 15
            // game minutes; from Ignored it is 24 * 60 = 1440, one game day.
            if (byteNextMin < 0) byteNextMin = totalGameMin + (byteStage == ByteStage.NotMet ? ByteFirstDelayMin : ByteRetryDelayMin);
            if (totalGameMin >= byteNextMin) ByteOpening();
        }

        // The read flag is copied back every update so byteRead follows what the player has seen
        // in the Messages app.
        if (byteConv != null) byteRead = byteConv.Read;

        // Keep asking for the contact photo at a slow pace.
        bytePhotoRetry -= dt;
        // The photo request repeats every 30 seconds.
        if (bytePhotoRetry <= 0f)
        {
            bytePhotoRetry = 30f;
            EnsureSupplierPhoto(false);
        }
    }

    private bool EnsureByteConversation(float dt)
    {
        // Until the chat exists, a build is attempted at most once a second. A failed build backs
        // off for 5 seconds.
        if (byteConv != null) return true;
        byteRetry -= dt;
        if (byteRetry > 0f) return false;
        byteRetry = 1f;
        try
        {
            if (!MessagingManager.InstanceExists || !MessagesApp.InstanceExists) return false;
            var mgr = MessagingManager.Instance;
            // Remove a leftover conversation under the same id before building ours.
            MSGConversation leftover = null;
            // A conversation already registered under the same id is dropped first, so only one
            // conversation uses ByteConvId.
            if (mgr.TryGetConversation(ByteConvId, ref leftover) && leftover != null) DropConversation(leftover);
            EnsureSupplierPhoto(false);
            // Unsubscribing before subscribing keeps the handler attached once even when the chat
            // is rebuilt several times.
            SupplierPhotoChanged -= ByteRefreshPicture;
            SupplierPhotoChanged += ByteRefreshPicture;
            var contact = new Il2CppScheduleOne.Messaging.MessageContactInfo(SupplierName, ByteConvId,
                SupplierPicture(), false, false);
            byteConv = new Il2CppScheduleOne.Messaging.MSGConversation(contact, ByteConvId);
            byteConv.SetCategories(Compat.GL(new List<EConversationCategory> { EConversationCategory.Supplier }));
            byteConv.SetIsKnown(byteKnown);
            // Saved lines are replayed into the fresh conversation in their stored order.
            foreach (var ln in byteLog)
                byteConv.SendMessage(new Message(Lang.T(ln.Text), ln.Player ? Message.ESenderType.Player : Message.ESenderType.Other, ln.End, -1), false, false);
            // The conversation entry is made visible only when there is history to show.
            if (byteLog.Count > 0) byteConv.SetEntryVisibility(true);
            byteConv.SetRead(byteRead);
            byteSendable = byteConv.CreateSendableMessage(Lang.T("Ok, what have you got?"));
            // This reply is offered only while the contact is active and waiting at the
            // Introduced stage.
            byteSendable.ShouldShowCheck = Check(m => byteActive && byteStage == ByteStage.Introduced);
            byteSendable.disableDefaultSendBehaviour = false;
            byteSendable.onSent = Compat.GA(ByteReplyChosen);
            ByteAddMeetingTexts();
            ByteResumeResponses();
            LoggerInstance.Msg("Byte's chat is ready (" + byteLog.Count + " messages, stage " + byteStage + ").");
            return true;
        }
        catch (Exception e)
        {
            LoggerInstance.Warning("Could not create Byte's chat yet: " + e.Message);
            byteConv = null;
            byteRetry = 5f;
            return false;
        }
    }

    /// <summary>
    /// The conversation is taken out of the app's lists and the sender map, and its entry and
    /// container UI objects are destroyed. Any failure part way is swallowed, leaving whatever
    /// cleanup already happened.
    /// </summary>
    static void DropConversation(Il2CppScheduleOne.Messaging.MSGConversation c)
    {
        try
        {
            MessagesApp.Conversations.Remove(c);
            MessagesApp.ActiveConversations.Remove(c);
            foreach (string n in new[] { "entry", "container" })
            {
                // The entry and container are read by field name through Compat.Get. A missing or
                // non-RectTransform value is skipped.
                var rt = Compat.Get(c, n) as RectTransform;
                if (rt != null) UnityEngine.Object.Destroy(rt.gameObject);
            }
            if (MessagingManager.InstanceExists)
            {
                var map = MessagingManager.Instance._senderIdConversationMap;
                if (map != null) map.Remove(ByteConvId);
            }
        }
        catch { }
    }
}
