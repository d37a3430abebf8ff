/*
 * Builds the coin list and drives the mod from MelonLoader's lifecycle hooks. OnInitializeMelon
 * creates the coins and loads stored settings and caches once. OnUpdate then runs every frame:
 * global hooks and save tracking first, session-only simulation while a save is loaded, and last
 * the phone app's open and close handling and UI refresh. UI errors are logged only once per
 * distinct message.
 */
using System;
using MelonLoader;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Each Add call appends one coin in list order. The two entries passed true as the last
        /// argument are marked stable.
        /// </summary>
        void CreateCoins()
        {
            Add("Bitcoin",          "BTC",   "bitcoin",              81300f,    0.022f, DeskH, 0.8f,  0.97f,0.62f,DefPhotoLift);
            Add("Ethereum",         "ETH",   "ethereum",              2360f,    0.030f, DeskH, 1.0f,  0.50f,0.58f,0.98f);
            Add("Tether",           "USDT",  "tether",              1f,    0.0008f,       0f,    0.00f, 0.15f,0.65f,0.50f, true);
            Add("XRP",              "XRP",   "ripple",                1.33f,      0.040f, ScrW, 1.1f,  0.78f,0.80f,0.88f);
            Add("BNB",              "BNB",   "binancecoin",         750f,    0.025f, 0.65f, 0.9f,  0.95f,DeskH,0.15f);
            Add("Solana",           "SOL",   "solana",              102f,    0.045f, 0.65f, 1.2f,  BoxGlow,0.88f,0.65f);
            Add("USD Coin",         "USDC",  "usd-coin",              1f,    0.0008f,       0f,    0.00f, 0.20f,0.50f,0.88f, true);
            Add("Dogecoin",         "DOGE",  "dogecoin",              0.08f,     0.060f, 0.50f, 1.5f,  0.90f,0.78f,SewerChance);
            Add("Cardano",          "ADA",   "cardano",               0.206f,    0.042f, ScrW, 1.0f,  0.32f,0.48f,0.95f);
            Add("TRON",             "TRX",   "tron",                0.33f,       0.020f, 0.40f, 0.7f,  0.92f,BoxGlow,SewerChance);
            Add("Avalanche",        "AVAX",  "avalanche-2",            9.8f,     0.050f, ScrW, 1.2f,  0.93f,0.33f,0.38f);
            Add("Chainlink",        "LINK",  "chainlink",             11.8f,     0.045f, ScrW, 1.1f,  0.28f,0.45f,0.92f);
            Add("Stellar",          "XLM",   "stellar",             0.173f,    0.038f, 0.55f, 1.0f,  0.85f,0.85f,0.92f);
            Add("Sui",              "SUI",   "sui",                   1.04f,      0.060f, 0.55f, 1.3f,  0.35f,0.70f,1f);
            Add("Toncoin",          "TON",   "the-open-network",         DefPhotoDistance,    0.040f, 0.40f, 1.0f,  DefPhotoLift,ScrW,0.95f);
            Add("Polkadot",         "DOT",   "polkadot",              1.1f,      0.045f, ScrW, 1.1f,  0.92f,0.20f,0.55f);
            Add("Litecoin",         "LTC",   "litecoin",             61.9f,      0.032f, ScrW, 0.9f,  0.65f,0.68f,0.78f);
            Add("Bitcoin Cash",     "BCH",   "bitcoin-cash",         288f,    TopT, ScrW, 0.9f,  0.50f,0.85f,0.35f);
            Add("Shiba Inu",        "SHIB",  "shiba-inu",           5.4e-06f,    0.070f, 0.45f, 1.5f,  0.95f,0.55f,0.20f);
            Add("Uniswap",          "UNI",   "uniswap",               7.56f,     0.048f, 0.55f, 1.1f,  1f,SewerChance,0.55f);
            Add("Cosmos",           "ATOM",  "cosmos",               1.76f,    0.046f, 0.50f, 1.1f,  0.55f,0.55f,DeskH);
            Add("NEAR Protocol",    "NEAR",  "near",                  4.75f,     0.052f, 0.55f, 1.2f,  0.80f,0.82f,0.82f);
            Add("Aptos",            "APT",   "aptos",                 0.646f,    0.055f, 0.55f, 1.2f,  SewerChance,0.80f,0.70f);
            Add("Internet Computer","ICP",   "internet-computer",     3.03f,     0.052f, 0.50f, 1.1f,  0.62f,0.30f,0.8f);
            Add("Ethereum Classic", "ETC",   "ethereum-classic",      8.36f,     0.040f, 0.55f, 1.0f,  0.30f,DeskD,0.35f);
            Add("Monero",           "XMR",   "monero",              599f,    0.030f, 0.30f, 0.8f,  0.98f,0.45f,0.15f);
            Add("Aave",             "AAVE",  "aave",                 157f,      0.048f, 0.55f, 1.1f,  0.70f,0.45f,0.9f);
            Add("Filecoin",         "FIL",   "filecoin",              0.858f,    0.050f, 0.50f, 1.1f,  0.15f,ScrW,0.90f);
            Add("Algorand",         "ALGO",  "algorand",              0.0999f,   0.046f, 0.50f, 1.0f,  0.78f,0.78f,0.80f);
            Add("VeChain",          "VET",   "vechain",               0.00772f,  0.045f, 0.50f, 1.0f,  0.20f,0.65f,0.98f);
            Add("The Sandbox",      "SAND",  "the-sandbox",           0.0405f,   0.055f, 0.50f, 1.2f,  DefPhotoLift,0.70f,0.95f);
            Add("Decentraland",     "MANA",  "decentraland",          0.0755f,   0.055f, 0.50f, 1.2f,  1f,0.35f,0.35f);
            Add("Pepe",             "PEPE",  "pepe",                4.7e-06f,    0.095f, 0.35f, 1.8f,  0.40f,DeskH,0.30f);
            Add("Render",           "RENDER","render-token",           1.5f,      0.060f, 0.50f, 1.3f,  0.95f,0.30f,0.30f);
            Add("Injective",        "INJ",   "injective-protocol",    6.47f,     0.060f, 0.50f, 1.3f,  0.20f,DeskH,0.95f);
            Add("Optimism",         "OP",    "optimism",              0.107f,    0.058f, 0.55f, 1.2f,  1f,0.20f,SewerChance);
            Add("Arbitrum",         "ARB",   "arbitrum",              0.171f,    0.056f, 0.55f, 1.2f,  0.20f,0.55f,0.95f);
            Add("Kaspa",            "KAS",   "kaspa",                 0.0365f,   0.065f, 0.35f, 1.3f,  0.30f,0.85f,0.80f);
            Add("Polygon",          "POL",   "polygon-ecosystem-token", 0.0967f, 0.050f, 0.55f, 1.1f,  0.55f,0.30f,0.90f);
            Add("Hedera",           "HBAR",  "hedera-hashgraph",      0.0801f,   0.048f, 0.50f, 1.1f,  DeskH,DeskH,0.78f);

            // Sized from the finished list, so it must run after every Add. A coin added later
            // would have no slot in pending.
            pending = new float[coins.Count];
        }

        /// <summary>
        /// The last three floats become the coin's Color, and stable defaults to false.
        /// </summary>
        void Add(string name, string sym, string id, float price, float vol, float beta, float sens, float r, float g, float b, bool stable = false)
        {
            coins.Add(new Coin(name, sym, id, price, vol, beta, sens, new Color(r, g, b), stable));
        }

        // ===================== Melon lifecycle =====================

        public override void OnInitializeMelon()
        {
            // Instance is set before anything else so later steps can reach the mod through it.
            Instance = this;
            CreateCoins();
            SupLoadLookString(DefaultSupplierLook);
            LoadPhotoSettings();
            LoadMeetSpots();
            LoadSettings();
            LoadRefCache();
            // Reference prices are fetched only when the cached ones are older than RefCacheHours,
            // measured in UTC against refFetched.
            if ((DateTime.UtcNow - refFetched).TotalHours > RefCacheHours) FetchReferencePrices(false);
            LoggerInstance.Msg("Crypto Trader " + ModVersion + " for the " + Compat.Branch + " loaded (" + coins.Count + " coins). Crypto data is stored per save file.");
        }

        public override void OnLateUpdate()
        {
            // The late-update pass of the held box, run after the normal Update pass called with
            // false.
            UpdateHeldBox(true);
        }

        // ===================== Simulation =====================

        public override void OnUpdate()
        {
            // Unscaled time keeps the mod's timers running at real speed regardless of
            // Time.timeScale.
            float dt = Time.unscaledDeltaTime;
            // A failing shim tick only logs a warning, so the rest of the frame still runs.
            try { ShimHost.Tick(); }
            catch (Exception e) { Warn("UI shim: " + e.Message); }

            UpdateItems(dt);
            ApplyPendingLanguage();
            UpdateHeldBox(false);
            HookSaveSystem();
            TrackActiveSave();
            // Market, phone hooks and the PC, Byte and meeting updates run only while a save
            // session is loaded.
            if (sessionLoaded) UpdateMarketClock(dt);
            iconTimer += dt;
            // Adding the phone icon is retried at most once per second instead of every frame.
            if (iconTimer >= 1f)
            {
                iconTimer = 0f;
                if (sessionLoaded) TryAddPhoneIcon();
            }
            if (sessionLoaded) HookPhoneEvents();
            if (sessionLoaded) { PcUpdate(dt); ByteUpdate(dt); MeetUpdate(dt); }

            // Checked in priority order: app object gone, phone closed, another app active, Escape
            // fallback, home bar click. Only when none applies does the app's UI update for this
            // frame.
            if (isOpen)
            {
                // The app object was destroyed, so the flag is just reset without the normal close
                // path.
                if (appRoot == null) { isOpen = false; }
                else if (!PhoneIsOpen()) { SetAppOpen(false); }
                else
                {
                    GameObject active = GetStatic(phoneType, "ActiveApp") as GameObject;
                    if (active != null && active != appRoot)
                    {
                        SoftClose(); // the user picked another app: just detach, and keep the dock open for it
                    }
                    else if (!exitRegistered && Input.GetKeyDown(KeyCode.Escape))
                    {
                        SetAppOpen(false);                    // fallback when the back arrow has no registered action
                    }
                    else if (Input.GetMouseButtonDown(0) && HoveringPhoneButton())
                    {
                        SetAppOpen(false);                    // clicking the home bar = closing: panel and all
                    }
                    else
                    {
                        try { UpdateUi(dt); }
                        catch (Exception e)
                        {
                            UiWarn("screen", e);
                            // After a UI error, the news panel's active state is forced to match
                            // newsOpen so it isn't left stuck half-toggled.
                            try { if (newsPanel != null && newsPanel.activeSelf != newsOpen) newsPanel.SetActive(newsOpen); } catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by location, exception type and message, so repeats are logged only once. After
        /// more than 50 distinct keys, nothing new is logged.
        /// </summary>
        void UiWarn(string where, Exception e)
        {
            string key = where + ":" + e.GetType().Name + ":" + e.Message;
            if (uiWarned.Count > 50 || !uiWarned.Add(key)) return;
            LoggerInstance.Warning("Phone app (" + where + "): " + e.Message + " | " + Trace(e));
        }

        /// <summary>
        /// Two decimals in the invariant culture, for example (1.234, 0, -2.5) gives
        /// "(1.23,0.00,-2.50)".
        /// </summary>
        static string VecText(Vector3 v) { return "(" + v.x.ToString("0.00", Inv) + "," + v.y.ToString("0.00", Inv) + "," + v.z.ToString("0.00", Inv) + ")"; }
    }
}
