/*
 * Holds the shared state and constant tables of the Core mod class, plus the photo-camera settings
 * and two texture helpers. The five static Photo values are read from and written to a
 * semicolon-separated text file in the MelonLoader user data folder. LoadPhotoSettings overwrites
 * them only as far as the file parses, SavePhotoSettings writes them back in the same order, and
 * ResetPhotoSettings restores the Def constants. Downsample shrinks a Texture2D to a square by
 * averaging only visible pixels, and IsEmptyPhoto decides whether a texture holds too little
 * opaque content. Static fields and caches are shared by every Core instance; the other fields are
 * per-instance state for the app pages, build studio, shop and character look.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        #region Byte's photo

        /// <summary>
        /// Built on each read, so it follows whatever MelonEnvironment.UserDataDirectory returns at
        /// the time instead of a cached path.
        /// </summary>
        static string PhotoSettingsFile { get { return Path.Combine(MelonEnvironment.UserDataDirectory, "CryptoTrader_PhotoCamera.txt"); } }

        internal static void LoadPhotoSettings()
        {
            // Every failure is swallowed. A missing file or fewer than five fields leaves all
            // values as they were, while a bad number part-way through keeps the fields parsed
            // before it: "60;2;x;0;1" sets PhotoFov and PhotoDistance and leaves the other three.
            try {
                if (!File.Exists(PhotoSettingsFile)) return;
                // The text is trimmed, then split on ';' in the order fov, distance, yaw, lift,
                // light; any field past the fifth is ignored.
                var p = File.ReadAllText(PhotoSettingsFile).Trim().Split(';');
                if (p.Length < 5) return;
                // Parsing with the invariant culture matches how SavePhotoSettings formats the
                // numbers, so the file reads back the same under any system locale.
                PhotoFov = float.Parse(p[0], Inv); PhotoDistance = float.Parse(p[1], Inv);
                PhotoYaw = float.Parse(p[2], Inv); PhotoLift = float.Parse(p[3], Inv);
                PhotoLight = float.Parse(p[4], Inv);
            } catch { }
        }

        /// <summary>
        /// Returns false instead of throwing when the write fails, so the caller can report it; the
        /// previous file content may or may not survive a failed write.
        /// </summary>
        internal static bool SavePhotoSettings()
        {
            try {
                // Each float is formatted with the invariant culture in the same five-field order
                // that LoadPhotoSettings expects, so a saved file always has exactly five fields.
                File.WriteAllText(PhotoSettingsFile, string.Join(";", new[] { PhotoFov, PhotoDistance, PhotoYaw, PhotoLift, PhotoLight }.Select(v => v.ToString(Inv))));
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// The defaults are the Def constants, which the field initialisers use too.
        /// </summary>
        internal static void ResetPhotoSettings()
        {
            PhotoFov = DefPhotoFov; PhotoDistance = DefPhotoDistance;
            PhotoYaw = DefPhotoYaw; PhotoLift = DefPhotoLift; PhotoLight = DefPhotoLight;
        }

        /// <summary>
        /// Read-only outside view of supplierPhotoBusy; there is no setter.
        /// </summary>
        internal bool SupplierPhotoBusy { get { return supplierPhotoBusy; } }

        /// <summary>
        /// Adds one shadowless point light as a child of rig. SetParent with worldPositionStays
        /// false makes local an offset in the rig's own space. The culling mask is the single bit
        /// for layer, so the light reaches only renderers on that layer; layer must be 0 to 31 for
        /// the shift to select one layer.
        /// </summary>
        static void AddPhotoLight(Transform rig, Vector3 local, float intensity, int layer)
        {
            var go = new GameObject("PhotoLight");
            go.transform.SetParent(rig, false); go.transform.localPosition = local;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point; l.range = 4f; l.intensity = intensity;
            l.color = new Color(1f, 0.97f, 0.92f);
            l.shadows = LightShadows.None; l.cullingMask = 1 << layer;
        }

        /// <summary>
        /// Shrinks src to size by size by averaging step by step blocks, where step = src.width /
        /// size with integer division. Rows are read with the same step, so src needs at least size
        /// * step rows. Leftover columns are dropped: a 250-wide source at size 64 gives step 3 and
        /// reads only 192 columns.
        /// </summary>
        static Texture2D Downsample(Texture2D src, int size)
        {
            Color32[] px = src.GetPixels32();
            int w = src.width, step = w / size;
            var outPx = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float r = 0, g = 0, b = 0, a = 0;
                    for (int dy = 0; dy < step; dy++)
                        for (int dx = 0; dx < step; dx++)
                        {
                            // Row-major index into the source; block (x, y) starts at column x *
                            // step and row y * step.
                            var q = px[(y * step + dy) * w + x * step + dx];
                            // skip transparent and magenta key pixels
                            if (q.a < 8 || q.r > 200 && q.b > 200 && q.g < 70) continue;
                            // a gains 255 for each kept pixel, so a / 255 is the kept count, and
                            // the colour sums include only kept pixels.
                            r += q.r; g += q.g; b += q.b; a += 255f;
                        }
                    // A block with no kept pixels becomes fully transparent black instead of
                    // dividing by zero.
                    if (a <= 0f) { outPx[y * size + x] = new Color32(0, 0, 0, 0); continue; }
                    // k is one over the kept count, so r * k is the mean red of the kept pixels
                    // only. Alpha is a / (step * step), the kept share scaled to 255: with step 4
                    // and 12 of 16 pixels kept, alpha is 12 * 255 / 16 = 191.25, stored as 191.
                    float k = 255f / a;
                    outPx[y * size + x] = new Color32(
                        (byte)Mathf.Clamp(r * k, 0f, 255f), (byte)Mathf.Clamp(g * k, 0f, 255f),
                        (byte)Mathf.Clamp(b * k, 0f, 255f), (byte)Mathf.Clamp(a / (step * step), 0f, 255f));
                }
            // The result is a new RGBA32 texture without mipmaps; Apply uploads the pixels, and
            // src itself is not changed.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.SetPixels32(outPx); tex.Apply();
            return tex;
        }

        /// <summary>
        /// Samples every seventh pixel and calls the image empty when fewer than one in fifty of
        /// those samples is more than half opaque. For 64 by 64: 4096 / 7 = 585, 585 / 50 = 11, so
        /// under 11 opaque samples out of 586 counts as empty. Below 350 pixels the threshold is 0
        /// and the result is always false.
        /// </summary>
        static bool IsEmptyPhoto(Texture2D t)
        {
            var px = t.GetPixels32(); int filled = 0;
            for (int i = 0; i < px.Length; i += 7) if (px[i].a > 128) filled++;
            return filled < (px.Length / 7) / 50;
        }

        #endregion

        #region State — Byte, market and app

        ByteStage byteStage = ByteStage.NotMet;
        bool byteRead = true;
        long byteNextMin = -1;
        readonly List<ByteLine> byteLog = new List<ByteLine>();
        /// <summary>
        /// A list of pairs rather than a dictionary, so equal float keys can coexist and entries
        /// keep their insertion order.
        /// </summary>
        readonly List<KeyValuePair<float, Action>> byteQueue = new List<KeyValuePair<float, Action>>();
        float cryptoSpent = -1f;

        float bytePhotoRetry = 30f;
        string meetQuestTitle = "Meet Byte";

        readonly List<Coin> coins = new List<Coin>();
        readonly List<TradeRecord> history = new List<TradeRecord>();
        readonly List<NewsItem> news = new List<NewsItem>();
        readonly int[] rigCount = new int[3];
        readonly List<string> favs = new List<string>();

        bool eventsOn = true;
        readonly Dictionary<string, float> refPrices = new Dictionary<string, float>();
        DateTime refFetched = DateTime.MinValue;
        string refStatus = "Built-in reference prices";
        int lastDaily = -1;

        long nextEventMin = -1;
        long lastEventMin = -100000;
        long eventDayIdx = -1;

        int rangeSel = 1;
        int sortKey = 3;
        int viewSpan = Pts24H;        // in-game minutes of 1-min candles to show
        bool buyMode = true;
        string search = "";
        bool sparkDirty = true;
        readonly List<int> shown = new List<int>();      // market order (coin idx)
        readonly List<int> marketOrder = new List<int>(); // user's saved column order

        // visuals
        float U = 5f;                       // one design px
        float cornerMult = 1f;
        float borderW = 1f;                 // border thickness multiplier
        Image[] rangeImg = new Image[4];
        Image[] styleImg = new Image[2];
        Text[] yLabels = new Text[5];
        Text[] xLabels = new Text[5];
        /// <summary>
        /// Both buffers are allocated once and the readonly fields keep the same arrays for the
        /// life of the instance, so 240 and 96 are hard caps on what they hold.
        /// </summary>
        readonly float[] lineBuf = new float[240];
        List<Candle> viewCandles = new List<Candle>();
        int lastHoverKey = int.MinValue;

        /// <summary>
        /// sortLabels and sortArrows are parallel five-entry arrays; one index addresses the label
        /// and arrow of the same entry.
        /// </summary>
        Text[] sortLabels = new Text[5];
        Image[] sortArrows = new Image[5];

        Text[] mdChg = new Text[3];
        Image[] mdChgBg = new Image[3];
        readonly float[] mdBuf = new float[96];
        Image[] legDot = new Image[4];
        Text[] legSym = new Text[4];
        Text[] legPct = new Text[4];

        Image[] rNewsDot = new Image[3];
        Text[] rNewsTxt = new Text[3];
        Text[] rNewsTime = new Text[3];

        Text[] cardVal = new Text[4];
        Text[] cardSub = new Text[4];

        Text[] pCardVal = new Text[4];
        /// <summary>
        /// pRow, pIcon, pTxt, pRowBg and pSellAllLabel are all PortRows long and indexed together.
        /// pTxt is jagged, so each inner Text array is null until it is assigned.
        /// </summary>
        GameObject[] pRow = new GameObject[PortRows];
        Image[] pIcon = new Image[PortRows];
        Text[][] pTxt = new Text[PortRows][];
        Image[] pRowBg = new Image[PortRows];
        readonly List<int> portOrder = new List<int>();
        int portSel = -1;

        /// <summary>
        /// hRow, hKindBg and hTxt are all HistRows long; as with pTxt, the inner arrays of hTxt
        /// start out null.
        /// </summary>
        GameObject[] hRow = new GameObject[HistRows];
        Image[] hKindBg = new Image[HistRows];
        Text[][] hTxt = new Text[HistRows][];

        Image[] setStyleImg = new Image[2];
        Image[] setEvImg = new Image[2];
        Button[] navBtn = new Button[5];
        /// <summary>
        /// A set, so each string is held once however often it is added.
        /// </summary>
        readonly HashSet<string> uiWarned = new HashSet<string>();

        #endregion

        #region State — items, meeting and computers

        readonly Dictionary<string, StorableItemDefinition> itemDefs = new Dictionary<string, StorableItemDefinition>();

        int meetSpot = -1;
        long meetStart = -1;
        long meetEnd = -1;
        long meetCooldownUntil = -1;
        int meetLastSpot = -1;
        internal float MiningSpeed = 1f;
        int pcNextId = 1;
        float pendingMoveTimer = -1;
        internal float placeEndedAt = -10f;

        #endregion

        #region State — build view

        float buildSlide = SlideOut;
        readonly List<Tween> tweens = new List<Tween>();
        string buildMsg = "";
        Color buildMsgCol = Color.white;

        // Slots hidden over just now, so one being taken away never reappears
        // for the length of a tween.
        readonly bool[] buildHide = new bool[SlotCount];

        readonly List<Transform> ghosts = new List<Transform>();
        readonly List<int> ghostSlot = new List<int>();
        int ghostHot = -1;

        // Where each part sat before the studio moved it, so closing the tab puts
        // everything back exactly as found.
        readonly Dictionary<Transform, Pose> restPose = new Dictionary<Transform, Pose>();
        string roomBlocker = "";

        int buildStepSel = -1;

        readonly List<BuildLabel> buildLabels = new List<BuildLabel>();
        readonly List<RectTransform> buildTargetRings = new List<RectTransform>();

        #endregion

        #region State — PC textures

        readonly Dictionary<string, Texture2D> pcTex = new Dictionary<string, Texture2D>();

        #endregion

        #region State — wallet log and pages

        List<string[]> walletLog = new List<string[]>();   // date, bought, sold, net, start, end
        long walletHour = -1;
        int prevPage = PHome;
        /// <summary>
        /// Five entries, the same count as navBtn.
        /// </summary>
        readonly int[] navPages = { PHome, PPort, PDash, PMarket, PSet };   // Home, Wallet, Coin, Market, Settings

        #endregion

        #region State — home list, sell all and alerts

        readonly List<int> favOrder = new List<int>();          // dashboard columns, saved
        readonly Text[] pSellAllLabel = new Text[PortRows];
        int sellAllCoin = -1;
        readonly Dictionary<string, long> alertedAt = new Dictionary<string, long>();

        #endregion

        #region Settings and shop

        Image[] setCurImg = new Image[4];
        Image[] setAlertImg = new Image[4];
        Image[] setHomeImg = new Image[2];
        Image[] setLangImg = new Image[2];
        int pendingLang = -1;
        string shopWarn = "";
        string shopInfo = "";

        // Id -> quantity, preserving the order things were added
        readonly Dictionary<string, int> shopCart = new Dictionary<string, int>();
        /// <summary>
        /// Dictionary makes no promise about enumeration order, so this list carries the add order;
        /// an id has to be added to or removed from both collections together.
        /// </summary>
        readonly List<string> shopCartOrder = new List<string>();

        /// <summary>
        /// CurSigns and CurCodes are parallel: index 0 pairs $ with USD, through index 3 pairing zł
        /// with PLN. setCurImg has the same four slots.
        /// </summary>
        internal static readonly string[] CurSigns = { "$", "€", "£", "zł" };
        internal static readonly string[] CurCodes = { "USD", "EUR", "GBP", "PLN" };
        /// <summary>
        /// Four values, as many as setAlertImg, rising from 0 to 20.
        /// </summary>
        static readonly float[] AlertSteps = { 0f, 5f, 10f, 20f };
        static readonly string[] ShopTabs = { "All", "PCs", "GPU", "CPU", "Board", "RAM", "Storage", "PSU", "Cooling", "Fans", "ASIC" };

        #endregion

        #region Byte's look and photo camera

        /// <summary>
        /// SupSlots, SupPick, SupColor, SupNatural and SupOptions each have 16 entries, so one slot
        /// index addresses all of them; SupOptions[i] lists the choices for slot i.
        /// </summary>
        internal readonly int[] SupPick = new int[16];

        /// <summary>
        /// Each starting value lies in 0 to 16, the index range of the 17-entry SupColorNames and
        /// SupColorValues.
        /// </summary>
        internal readonly int[] SupColor =
        {
            0, 0,
            16, 16, 0, 0,
            16, 0,
            2, 2, 11,
            0, 16, 0,
            16, 1
        };

        /// <summary>
        /// Index 2 is Medium in SupSkinNames, and its SupSkinValues colour equals SupSkinCol.
        /// </summary>
        internal int SupSkin = 2;

        internal float SupWeight = 0.25f;

        static readonly Color SupSkinCol = new Color(0.80f, 0.62f, 0.50f, 1f);

        internal static readonly string[] SupSlots =
        {
            "Hair", "Facial hair", "Face", "Eye detail", "Hat", "Glasses", "Face wear",
            "Jacket", "Top", "Bottom", "Shoes", "Hands", "Neck", "Waist", "Wrist", "Full body"
        };

        /// <summary>
        /// True for the first four slots, Hair to Eye detail, and false for the other twelve.
        /// </summary>
        internal static readonly bool[] SupNatural =
        {
            true, true, true, true, false, false, false,
            false, false, false, false, false, false, false, false, false
        };

        /// <summary>
        /// Every list except Face and Bottom has a "None" entry, but at different positions, so the
        /// index of None differs from slot to slot.
        /// </summary>
        internal static readonly string[][] SupOptions =
        {
            new[] { "Close Buzz Cut", "Buzz Cut", "Balding", "Receding", "Spiky", "Mohawk",
                "Peaked", "Mid Fringe", "Tony", "The Franklin", "Hair Bateman", "Bowl Cut",
                "Messy Bob", "Long Slicked Back", "Hair Wavey", "Shoulder Length Hair",
                "Afro", "Monk", "None" },
            new[] { "Stubble", "None", "Goatee", "Beard Full", "Beard Bushy", "Beard Soul Patch",
                "Chevron Mustache", "Beard Handlebar", "Beard Mutton Chops",
                "Beard Bushy Moustache", "Swirl" },
            new[] { "Neutral Face", "Slight Frown", "Agitated Face", "Smug Pout", "Frown Pout",
                "Slight Pout", "Slight Smile", "Smile", "Scared Face", "Surprised Face", "Agape" },
            new[] { "Tired Eyes", "None", "Old Person Wrinkles", "Freckles", "Eye Shadow" },
            new[] { "Beanie", "None", "Cap", "Bucket Hat", "Bandana", "Bandana Flag", "Flat Cap",
                "Porkpie Hat", "Cowboy Hat", "Taco Ticklers Cap", "Police Cap", "Jet Helmet",
                "Panzer Helmet", "Chef Hat", "Santa Hat", "Mushroom Hat", "Trash Crown",
                "Saucepan", "Beer Hat" },
            new[] { "None", "Oakleys", "The Legend Sunglasses", "Shades Shutter", "Shades Heart",
                "Shades Star", "Glasses Aviator Gold", "Glasses Aviator Silver", "Glasses Bateman",
                "Commie Glasses", "Rectangular Frame Glasses", "Small Round Glasses" },
            new[] { "None", "Respirator" },
            new[] { "Biker Jacket", "None", "Leather Jacket", "Collar Jacket", "Blazer", "Open Vest",
                "Tactical Vest", "Police Tactical Vest" },
            new[] { "T-Shirt", "V-Neck", "Button-up Shirt", "Button-up Shirt (Rolled)",
                "Flannel Button-up Shirt", "Tucked T-Shirt", "Singlet Stained", "Jersey", "Top Mesh",
                "Top Tube", "T-Shirt Alpha", "T-Shirt Crack Attack", "T-Shirt Hot", "Gas Mart T-Shirt",
                "Taco Ticklers T-Shirt", "T-Shirt Tie-Dye Aqua", "T-Shirt Tie-Dye Green",
                "T-Shirt Tie-Dye Pink", "T-Shirt Tie-Dye Yellow", "None" },
            new[] { "Jeans", "Cargo Pants", "Jorts", "Skirt", "Long Skirt" },
            new[] { "Combat Boots", "Sneakers", "Dress Shoes", "Flats", "Sandals", "None" },
            new[] { "None", "Gloves", "Fingerless Gloves" },
            new[] { "None", "Chain", "Tie Checked", "Tie Cross", "Tie Dots", "Tie Striped" },
            new[] { "None", "Belt" },
            new[] { "None", "Polex" },
            new[] { "None", "Overalls", "Apron", "Hazmat Suit", "Priest Gown" }
        };

        internal static readonly string[] SupColorNames =
        {
            "Black", "Charcoal", "Dark grey", "Grey", "White", "Navy", "Blue", "Red", "Dark red",
            "Green", "Olive", "Tan", "Brown", "Purple", "Yellow", "Orange", "Default"
        };

        /// <summary>
        /// The last colour, paired with "Default" in SupColorNames, has a red channel of -1; every
        /// channel of the other sixteen lies in 0 to 1.
        /// </summary>
        internal static readonly Color[] SupColorValues =
        {
            new Color(0.07f, 0.07f, 0.08f), new Color(0.14f, 0.14f, 0.16f), new Color(0.24f, 0.25f, 0.28f),
            new Color(0.50f, 0.51f, 0.54f), new Color(0.92f, 0.92f, 0.90f), new Color(0.10f, 0.13f, 0.26f),
            new Color(0.20f, 0.36f, 0.70f), new Color(0.75f, 0.15f, 0.15f), new Color(0.40f, 0.08f, 0.10f),
            new Color(0.18f, 0.50f, 0.25f), new Color(0.33f, 0.36f, 0.20f), new Color(0.60f, 0.45f, 0.28f),
            new Color(0.36f, 0.24f, 0.15f), new Color(0.40f, 0.22f, 0.55f), new Color(0.90f, 0.78f, 0.25f),
            new Color(0.90f, 0.48f, 0.15f),
            new Color(-1, 0, 0)
        };

        internal static readonly string[] SupSkinNames =
        {
            "Light", "Fair", "Medium", "Tan", "Brown", "Dark"
        };

        internal static readonly Color[] SupSkinValues =
        {
            new Color(0.93f, 0.78f, 0.68f), new Color(0.86f, 0.68f, 0.56f), new Color(0.80f, 0.62f, 0.50f),
            new Color(0.68f, 0.50f, 0.37f), new Color(0.50f, 0.34f, 0.24f), new Color(0.32f, 0.21f, 0.15f)
        };

        internal static float PhotoFov = DefPhotoFov;
        internal static float PhotoDistance = DefPhotoDistance;
        internal static float PhotoYaw;
        internal static float PhotoLift = DefPhotoLift;
        internal static float PhotoLight = DefPhotoLight;

        static readonly Vector3 PhotoSpot = new Vector3(0, 1400f, 0);

        #endregion

        #region Skin — tokens

        static readonly Color cBg = new Color(0.031f, 0.035f, 0.047f, 1f);
        static readonly Color cPanel = new Color(0.110f, 0.122f, 0.153f, 1f);
        static readonly Color cPanel2 = new Color(0.078f, 0.086f, 0.110f, 1f);
        static readonly Color cRowSel = new Color(0.090f, 0.150f, 0.25f, 1f);
        static readonly Color cBorder = new Color(1f, 1f, 1f, 0.09f);
        static readonly Color cAccent = new Color(0.122f, 0.561f, 1f, 1f);
        /// <summary>
        /// Same RGB as cAccent and cBuy, at 22 percent alpha.
        /// </summary>
        static readonly Color cAccentSoft = new Color(0.122f, 0.561f, 1f, 0.22f);
        static readonly Color cText = new Color(0.97f, 0.97f, 1f, 1f);
        static readonly Color cDim = new Color(0.541f, 0.588f, 0.698f, 1f);
        static readonly Color cUp = new Color(0.184f, 0.827f, 0.541f, 1f);
        static readonly Color cDown = new Color(1f, 0.361f, 0.424f, 1f);
        static readonly Color cGold = new Color(1f, 0.83f, 0.30f, 1f);
        static readonly Color cBuy = new Color(0.122f, 0.561f, 1f, 1f);
        static readonly Color cSell = new Color(0.78f, 0.25f, 0.31f, 1f);
        static readonly Color cCardBlue = new Color(0.36f, 0.78f, 1f, 1f);
        static readonly Color cNavDim = new Color(0.435f, 0.486f, 0.60f, 1f);
        static readonly Color cSpark = new Color(0.227f, 0.627f, 1f, 1f);
        static readonly Color cToggleOn = new Color(0.165f, 0.18f, 0.22f, 1f);

        static readonly string[] PageNames = { "Coin", "Market", "Wallet", "History", "Settings", "Home" };

        #endregion

        #region Caches and the held box

        /// <summary>
        /// Static, so cached members are shared by every Core instance for as long as the process
        /// runs.
        /// </summary>
        static readonly Dictionary<string, MemberInfo> memberCache = new Dictionary<string, MemberInfo>();

        /// <summary>
        /// Used by both photo settings methods, so the decimal text in the file does not depend on
        /// the system locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Static caches keyed by string, shared by every Core instance.
        /// </summary>
        static readonly Dictionary<string, Texture2D> pkgAtlas = new Dictionary<string, Texture2D>();
        static readonly Dictionary<string, Material> pkgMats = new Dictionary<string, Material>();
        static readonly Dictionary<string, Sprite> pkgIcons = new Dictionary<string, Sprite>();
        static readonly Dictionary<string, Mesh> modelMeshes = new Dictionary<string, Mesh>();

        /// <summary>
        /// Mutable statics, so a change made anywhere applies to every reader at once.
        /// </summary>
        internal static Vector3 HeldOffset = new Vector3(0f, -0.26f, 0f);
        internal static float HeldPitch = 12f;
        internal static float HeldYaw = -14f;

        #endregion

        #region Meet spots

        static readonly MeetSpot[] BuiltInSpots = new[]
        {
            new MeetSpot(71.89f, -4.53f, 27.40f, 45),
            new MeetSpot(92.02f, 5.22f, -129.59f, 359),
            new MeetSpot(136.51f, 0.97f, 30.47f, 330),
            new MeetSpot(-12.82f, -3.16f, 164.20f, 108),
            new MeetSpot(-57.74f, -4.03f, 166.85f, 2),
            new MeetSpot(-55.05f, -1.54f, -85.19f, 59),
            new MeetSpot(-97.88f, -1.53f, -36.17f, 251)
        };

        /// <summary>
        /// The List constructor copies the array's elements, so adding or removing spots in
        /// MeetSpots leaves BuiltInSpots as it was; the list starts with those seven.
        /// </summary>
        internal static readonly List<MeetSpot> MeetSpots = new List<MeetSpot>(BuiltInSpots);

        /// <summary>
        /// Lies about 0.05 units from the first entry of BuiltInSpots.
        /// </summary>
        static readonly Vector3 SewerSpot = new Vector3(71.85f, -4.53f, 27.37f);

        #endregion

        #region Build studio

        static readonly string[] BuildTabs = { "All", "Board", "CPU", "Cooling", "RAM", "Storage", "GPU", "Power", "Fans" };

        #endregion

        #region Part removal order

        /// <summary>
        /// Twenty-two slot indices in a fixed, non-ascending order; no index appears twice.
        /// </summary>
        static readonly int[] RemoveOrder = { 12, 9, 10, 8, 4, 0, 1, 2, 3, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 13, 7, 11 };

        #endregion

        #region Build steps and colours

        static readonly string[] BuildSteps = { "Motherboard", "Processor", "Cooler", "Memory", "SSD", "Power supply", "Extras" };
        static readonly Color bInk = new Color(0.067f, 0.067f, 0.067f, 1f);          // #111
        static readonly Color bPaper = new Color(0.95f, 0.95f, 0.95f, 1f);           // #f2f2f2
        static readonly Color bYellow = new Color(1f, 0.882f, 0.302f, 1f);           // #ffe14d
        static readonly Color bDim = new Color(0.33f, 0.33f, 0.33f, 1f);
        static readonly Color bGreen = new Color(0.10f, 0.50f, 0.22f, 1f);
        static readonly Color bRed = new Color(0.78f, 0.17f, 0.14f, 1f);

        #endregion

        #region Traffic-light labels

        static readonly Color lblOk = new Color(0.243f, 0.878f, 0.478f, 1.0f);   // #3ee07a
        static readonly Color lblFit = new Color(1.0f, 0.824f, 0.239f, 1.0f);    // #ffd23d

        #endregion

        #region Case kit

        static readonly Vector3 CaseKitPos = new Vector3(0.355f, 0f, -0.13f);

        static readonly Dictionary<string, List<CtmObj>> ctmCache = new Dictionary<string, List<CtmObj>>();

        /// <summary>
        /// The centre is CaseKitPos + (0, 0.26, 0.025) = (0.355, 0.26, -0.105) and the height is
        /// 0.52, so the box spans y 0 to 0.52, its floor level with CaseKitPos. Static initialisers
        /// in one file run in textual order, so CaseKitPos must stay declared above this field or
        /// the box would be built from a zero vector.
        /// </summary>
        internal static readonly Bounds CaseLocalBox = new Bounds(
            CaseKitPos + new Vector3(0f, 0.26f, 0.025f), new Vector3(0.54f, 0.52f, 0.34f));

        #endregion

        #region LED palette

        static readonly Color RgbCyan = new Color(0.25f, 0.85f, 1f, 1f);
        static readonly Color RgbViolet = new Color(0.62f, 0.42f, 1f, 1f);
        static readonly Color RgbPink = new Color(1f, 0.32f, 0.62f, 1f);

        static readonly Color FanGrey = new Color(0.30f, 0.31f, 0.34f, 1f);

        static readonly Color TrimGreen = new Color(0.25f, 0.92f, 0.52f, 1f);

        static readonly Vector3[] AsicSpots =
        {
            new Vector3(-0.50f, 0.75f, -0.20f),
            new Vector3(-0.42f, 0f, -0.16f)
        };

        #endregion

        #region Stock parts

        /// <summary>
        /// Nine ids with "fan0" listed three times, so anything that walks the array meets that
        /// part three times.
        /// </summary>
        internal static readonly string[] StockSet = { "mb0", "cpu0", "cool0", "ram0", "ssd0", "psu0", "fan0", "fan0", "fan0" };

        #endregion

        #region Computer screen colours

        static readonly Color osPanel = new Color(0.070f, 0.065f, 0.110f, 0.94f);   // app panel
        static readonly Color osBar = new Color(0.045f, 0.040f, 0.075f, 0.92f);     // top and taskbar

        #endregion

        #region Terminal colours

        static readonly Color tGreen = HexColor("#39ff6a");
        /// <summary>
        /// The same RGB as tGreen at lower alpha, 0.62 and 0.22.
        /// </summary>
        static readonly Color tGreenDim = new Color(0.224f, 1f, 0.416f, 0.62f);
        static readonly Color tGreenFaint = new Color(0.224f, 1f, 0.416f, 0.22f);
        static readonly Color tBg = HexColor("#020502");
        static readonly Color tAmber = HexColor("#ffb030");
        static readonly Color tRed = HexColor("#ff4a4a");
        static readonly Color tCyan = HexColor("#3ad6ff");
        static readonly Color tYellow = HexColor("#ffe14d");
        static readonly Color tClear = new Color(0f, 0f, 0f, 0f);

        static readonly Dictionary<string, Texture2D> gradCache = new Dictionary<string, Texture2D>();

        #endregion

        #region Computer apps

        static readonly Color rowBg = new Color(1f, 1f, 1f, 0.045f);
        static readonly Color hwOff = new Color(1f, 1f, 1f, 0.14f);
        static readonly Color hwWarm = new Color(1f, 0.6f, 0.25f, 1f);
        static readonly Color hwSel = new Color(0.6f, 0.46f, 1f, 0.32f);
        static readonly Color rackSel = HexColor("#ffd23d");

        static readonly string[] AppTitles = { "Miner", "Hardware", "Statistics", "Wallet" };

        #endregion

    }
}
