/*
 * Runs random market events that move coin prices and post news, and puts the crypto trader app on
 * the game's phone, alongside the Unity UI helpers that build its screens. CheckEvent gates
 * SpawnEvent by schedule, a daily cap, a cooldown and a one-per-catch-up rule; SpawnEvent chooses
 * an event type and hands each price move to Push, which stores it on the coin as a per-minute
 * drift, then records the headline through AddNews. The phone side finds the game's phone types by
 * reflection and reaches them through helper calls. EnsureContainer must build appRoot before
 * SetAppOpen can show it, and the close hook, the ESC listener and the home-screen icon all end up
 * in SetAppOpen. The flags isOpen, uiBuilt and forceRefresh are shared across these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using MelonLoader.Utils;
using Il2CppScheduleOne.Core;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Called with the current game minute already in totalGameMin; batch is true while minutes
        /// are being caught up in bulk. Nothing happens until nextEventMin is reached. With events
        /// turned off the schedule is still rolled forward, so switching them back on does not
        /// trigger an overdue event at once.
        /// </summary>
        void CheckEvent(bool batch)
        {
            if (totalGameMin < nextEventMin) return;
            if (!eventsOn)
            {
                ScheduleNextEvent(totalGameMin);
                return;
            }

            // A game day is 1440 minutes, so minute 3000 falls in day 2; the daily counter resets
            // the first time a new day index is seen.
            long day = totalGameMin / 1440;
            if (day != eventDayIdx)
            {
                eventDayIdx = day;
                eventsToday = 0;
            }
            // Example: capped on day 2, the next check moves to 2880 plus a random offset from
            // Pts1H up to but excluding 720 minutes, because the integer Random.Range leaves out
            // its upper bound.
            if (eventsToday >= EventsPerDayMax)
            {
                // daily cap reached: defer to the next day instead of skipping
                nextEventMin = (day + 1) * 1440 + UnityEngine.Random.Range(Pts1H, 12 * 60);
                return;
            }

            // hard floor between any two events, even on catch-up batches
            if (totalGameMin - lastEventMin < EventCooldown)
            {
                // The retry lands after the cooldown ends, plus a random extra from ByteLogMax up
                // to but excluding 240 minutes, so events don't pile up right at the cooldown
                // edge.
                nextEventMin = lastEventMin + EventCooldown + UnityEngine.Random.Range(ByteLogMax, 240);
                return;
            }

            // at most one event per catch-up batch; a fresh roll is scheduled instead
            if (batch && catchUpEventFired)
            {
                // catchUpEventFired is only set here and never cleared in this method, so it has
                // to be reset outside it before the next catch-up run.
                ScheduleNextEvent(totalGameMin);
                return;
            }

            // The order matters: the event fires, then counts toward today's cap, then sets the
            // cooldown start, then the next roll is scheduled from this same minute.
            SpawnEvent();
            eventsToday++;
            lastEventMin = totalGameMin;
            if (batch) catchUpEventFired = true;
            ScheduleNextEvent(totalGameMin);
        }

        /// <summary>
        /// Builds a new list on every call, holding every coin not flagged Stable, so stablecoins
        /// never receive event moves or count toward the mood average.
        /// </summary>
        List<Coin> Tradable()
        {
            List<Coin> list = new List<Coin>();
            foreach (Coin c in coins) if (!c.Stable) list.Add(c);
            return list;
        }

        /// <summary>
        /// Picks one random tradable coin up front for the single-coin events, then rolls 0–99 for
        /// the event type. After a crash the recovery branch is checked first and takes rolls 0–34.
        /// Because the crash band (16–28) and the bull band (0–15) sit inside that range, a crash
        /// can never directly follow a crash, and a bull run can't directly follow one either.
        /// </summary>
        void SpawnEvent()
        {
            List<Coin> tradable = Tradable();
            Coin pick = tradable[UnityEngine.Random.Range(0, tradable.Count)];
            int roll = UnityEngine.Random.Range(0, 100);
            bool wasCrash = false;

            if (lastEventWasCrash && roll < 35)
            {
                // Recovery applies one 3–6% magnitude to every tradable coin, scaled only by its
                // EventSens and not by random jitter, spread over 8–15 game hours.
                float up = UnityEngine.Random.Range(0.03f, 0.06f);
                foreach (Coin c in tradable) Push(c, up * c.EventSens, UnityEngine.Random.Range(8 * 60, 15 * 60));
                AddNews("Market recovering after the sell-off", true);
            }
            else if (roll < 16)                       // 16% broad bull run
            {
                // Example: up = 0.05, EventSens 1.2, jitter 1.0 gives a total move of 0.06, which
                // Push spreads over 240–599 minutes.
                float up = UnityEngine.Random.Range(0.04f, 0.09f);
                foreach (Coin c in tradable)
                    Push(c, up * c.EventSens * UnityEngine.Random.Range(0.6f, 1.3f),
                            UnityEngine.Random.Range(4 * 60, 10 * 60));
                AddNews("Bull run: crypto prices are climbing", true);
            }
            else if (roll < 29)                       // 13% broad crash
            {
                // Crashes play out faster than rallies: 2–6 hours against 4–10, so the drops are
                // steeper per minute.
                float down = UnityEngine.Random.Range(0.06f, 0.13f);
                foreach (Coin c in tradable)
                    Push(c, -down * c.EventSens * UnityEngine.Random.Range(0.6f, 1.3f),
                            UnityEngine.Random.Range(120, 6 * 60));
                AddNews("Market crash: heavy selling across crypto", false);
                wasCrash = true;
            }
            else if (roll < 49)                       // 20% hype pump
            {
                // With the 1.4 limit on EventSens the largest hype move is 0.22 × 1.4 = 0.308,
                // which stays under Push's +0.45 clamp.
                float up = UnityEngine.Random.Range(0.1f, 0.22f)
                         * Mathf.Min(pick.EventSens, 1.4f);   // bounded attention, not quadratic
                Push(pick, up, UnityEngine.Random.Range(120, 8 * 60));
                AddNews(pick.Name + " hype: buyers pile in", true);
            }
            else if (roll < 66)                       // 17% bad news
            {
                float down = UnityEngine.Random.Range(0.08f, 0.16f) * Mathf.Min(pick.EventSens, 1.4f);
                Push(pick, -down, UnityEngine.Random.Range(60, 5 * 60));
                AddNews("Bad news hits " + pick.Name, false);
            }
            else if (roll < 77)                       // 11% volatility
            {
                // Volatility skips Push and leaves drift alone. Every tradable coin gets its own
                // multiplier from 1.8 to 2.6, but all of them share one tick count, so the boost
                // ends for all of them together.
                int ticks = UnityEngine.Random.Range(240, 480);
                foreach (Coin c in tradable)
                {
                    c.VolBoost = UnityEngine.Random.Range(1.8f, 2.6f);
                    c.VolBoostTicks = ticks;
                }
                AddNews("Unexpected volatility shakes the market", false);
            }
            else                                      // 23% altcoin rotation
            {
                // Draws 3–6 distinct coins without replacement from a copy of the list, so
                // Tradable's result stays intact. With fewer tradable coins the loop stops once
                // the pool runs out.
                List<Coin> pool = new List<Coin>(tradable);
                int n = UnityEngine.Random.Range(3, 7);
                List<Coin> chosen = new List<Coin>();
                for (int i = 0; i < n && pool.Count > 0; i++)
                {
                    int k = UnityEngine.Random.Range(0, pool.Count);
                    chosen.Add(pool[k]);
                    pool.RemoveAt(k);
                }
                // One shared direction, 55% up, and one base magnitude for the whole group; only
                // EventSens and the duration differ from coin to coin.
                bool up = UnityEngine.Random.value < 0.55f;
                float m = UnityEngine.Random.Range(0.05f, 0.12f);
                StringBuilder names = new StringBuilder();
                for (int i = 0; i < chosen.Count; i++)
                {
                    Push(chosen[i], (up ? m : -m) * chosen[i].EventSens,
                                    UnityEngine.Random.Range(3 * 60, 9 * 60));
                    if (i > 0) names.Append(", ");
                    names.Append(chosen[i].Symbol);
                }
                AddNews((up ? "Altcoin rally: " : "Altcoins slide: ") + names, up);
            }

            // Only the broad crash sets this flag, so any other event, recovery included, clears
            // it.
            lastEventWasCrash = wasCrash;
        }

        /// <summary>
        /// Replaces any event drift already on the coin instead of adding to it. The clamp keeps 1
        /// + totalMove at 0.65 or more, so the log stays finite. The log spread evenly over the
        /// minutes sums to ln(1 + totalMove) across EventTicks. Example: a move of 0.10 over 300
        /// minutes gives ln(1.1)/300 ≈ 0.000318 per minute. Max(1, …) guards against a duration of
        /// zero.
        /// </summary>
        void Push(Coin c, float totalMove, int minutes)
        {
            // hard cap, independent of EventSens
            totalMove = Mathf.Clamp(totalMove, -0.35f, 0.45f);
            c.EventDrift = Mathf.Log(1f + totalMove) / Mathf.Max(1, minutes);
            c.EventTicks = minutes;
        }

        /// <summary>
        /// Newest headlines go first and the list keeps at most 12, dropping the oldest. A headline
        /// counts as unread unless the app is open and the news view is showing. A toast appears
        /// only when the app is open and its UI is built. forceRefresh makes the visible screens
        /// redraw.
        /// </summary>
        void AddNews(string text, bool positive)
        {
            NewsItem n = new NewsItem();
            n.Text = text;
            n.Positive = positive;
            n.Time = GameStamp();
            news.Insert(0, n);
            if (news.Count > 12) news.RemoveAt(news.Count - 1);
            if (!newsOpen || !isOpen) unread++;
            if (isOpen && uiBuilt) Toast(text, positive ? cUp : cDown);
            LoggerInstance.Msg("Market event: " + text);
            forceRefresh = true;
        }

        /// <summary>
        /// Averages the 24-hour ChangePct over the tradable coins and sorts the result with a ±2
        /// threshold in ChangePct's units. With no tradable coins the Max(1, …) divisor leaves the
        /// average at 0, so the answer is "Stable".
        /// </summary>
        string MarketMood()
        {
            float avg = 0f;
            List<Coin> tradable = Tradable();
            foreach (Coin c in tradable) avg += c.ChangePct(Pts24H);
            avg /= Mathf.Max(1, tradable.Count);
            return avg > 2f ? "Bullish" : avg < -2f ? "Bearish" : "Stable";
        }

        /// <summary>
        /// Returns early only once phoneType has been found, so a failed lookup is tried again on
        /// the next call. AppsCanvas falls back to a search by name when the full type name isn't
        /// found.
        /// </summary>
        void InitTypes()
        {
            if (phoneType != null) return;
            Assembly asm = typeof(HomeScreen).Assembly;
            phoneType = asm.GetType("Il2CppScheduleOne.UI.Phone.Phone");
            appsCanvasType = asm.GetType("Il2CppScheduleOne.UI.Phone.AppsCanvas");
            if (appsCanvasType == null) appsCanvasType = FindTypeByName("AppsCanvas");
        }

        void ToggleApp()
        {
            SetAppOpen(!isOpen);
        }

        /// <summary>
        /// Does nothing if the app is already in the requested state. Opening needs the app
        /// container, and the phone singletons are looked up on every call. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        void SetAppOpen(bool open)
        {
            if (open == isOpen) return;
            try
            {
                InitTypes();
                if (!EnsureContainer())
                {
                    Warn("Could not find the phone's app area.");
                    return;
                }
                object ph = GetPlayerSingleton(phoneType);
                object appsCanvas = GetPlayerSingleton(appsCanvasType);
                HomeScreen home = PlayerSingleton<HomeScreen>.Instance;

                if (open)
                {
                    // never force another app off the stack
                    GameObject activeApp = GetStatic(phoneType, "ActiveApp") as GameObject;
                    if (activeApp != null && activeApp != appRoot) return;

                    CallMethod(appsCanvas, "SetIsOpen", true);
                    appRoot.SetActive(true);
                    // The UI is built lazily on the first open, after appRoot is active. The phone
                    // is switched to landscape and its look offset is scaled by ScrW, and both are
                    // undone on close.
                    if (!uiBuilt) BuildUi();
                    if (home != null) home.SetIsOpen(false);
                    CallMethod(ph, "SetIsHorizontal", true);
                    CallMethod(ph, "SetLookOffsetMultiplier", ScrW);
                    SetStatic(phoneType, "ActiveApp", appRoot);
                    isOpen = true;
                    forceRefresh = true;
                    // Marking the charts dirty and setting the fade to 1 makes the first frame
                    // after opening redraw the chart and sparklines completely.
                    chartDirty = sparkDirty = true;
                    chartFade = 1f;
                }
                else
                {
                    // isOpen is cleared before the game calls below, so any SetAppOpen(false) they
                    // lead to, for example through OnPhoneCloseApps, stops at the first check.
                    isOpen = false;
                    CallMethod(appsCanvas, "SetIsOpen", false);
                    if (home != null) home.SetIsOpen(true);
                    GameObject cur = GetStatic(phoneType, "ActiveApp") as GameObject;
                    // ActiveApp is cleared only while it still points at this app, so another app
                    // that took over is left alone.
                    if (cur == appRoot) SetStatic(phoneType, "ActiveApp", null);
                    CallMethod(ph, "SetIsHorizontal", false);
                    CallMethod(ph, "SetLookOffsetMultiplier", 1f);
                    if (appRoot != null) appRoot.SetActive(false);
                }
            }
            catch (Exception e)
            {
                Warn("Open/close failed: " + e);
            }
        }

        /// <summary>
        /// Hides the app and clears the flag without touching the phone's canvas, orientation or
        /// ActiveApp.
        /// </summary>
        void SoftClose()
        {
            isOpen = false;
            if (appRoot != null) appRoot.SetActive(false);
        }

        /// <summary>
        /// Attaches OnPhoneCloseApps to the phone's closeApps delegate once for each phone
        /// instance. hookedPhone skips phones already hooked. Any failure is ignored, so a later
        /// call can try again.
        /// </summary>
        void HookPhoneEvents()
        {
            try
            {
                InitTypes();
                object ph = GetPlayerSingleton(phoneType);
                if (ph == null || ph == hookedPhone) return;
                Il2CppScheduleOne.UI.Phone.Phone phone = ph as Il2CppScheduleOne.UI.Phone.Phone;
                if (phone == null) return;
                // The converted delegate is cached so that the same object is passed to
                // Delegate.Remove and Delegate.Combine; a new wrapper on each call would not match
                // and could not be removed.
                if (closeAppsIl == null) closeAppsIl = Compat.GA(OnPhoneCloseApps);
                // detach an earlier copy first so the handler is not added twice
                Il2CppSystem.Action cur = phone.closeApps;
                if (cur != null) cur = Il2CppSystem.Delegate.Remove(cur, closeAppsIl)?.TryCast<Il2CppSystem.Action>();
                phone.closeApps = cur == null ? closeAppsIl : Il2CppSystem.Delegate.Combine(cur, closeAppsIl).Cast<Il2CppSystem.Action>();
                hookedPhone = ph;
            }
            catch { }
        }

        void OnPhoneCloseApps()
        {
            if (isOpen) SetAppOpen(false);
        }

        bool PhoneIsOpen()
        {
            // If IsOpen can't be read as a bool, the phone is treated as open. PhoneAcceptingInput
            // below defaults the same way, to true.
            object v = GetMember(GetPlayerSingleton(phoneType), "IsOpen");
            return !(v is bool) || (bool)v;
        }

        bool PhoneAcceptingInput()
        {
            object st = GetMember(GetPlayerSingleton(phoneType), "State");
            object acc = GetMember(st, "IsAcceptingInput");
            return !(acc is bool) || (bool)acc;
        }

        /// <summary>
        /// Reports whether the mouse is over a collider named "Button" on the Overlay layer, looked
        /// up within 2 units of the overlay camera.
        /// </summary>
        bool HoveringPhoneButton()
        {
            try
            {
                int layer = LayerMask.NameToLayer("Overlay");
                if (layer < 0) return false;
                // The camera is found once and cached. A camera that renders only the Overlay
                // layer is preferred; for example, layer 5 means a culling mask of exactly 32.
                // Otherwise the first camera whose mask includes that layer is used.
                if (overlayCam == null)
                {
                    Camera[] cams = Camera.allCameras;
                    for (int i = 0; i < cams.Length; i++)
                        if (cams[i].cullingMask == (1 << layer)) { overlayCam = cams[i]; break; }
                    if (overlayCam == null)
                        for (int i = 0; i < cams.Length; i++)
                            if ((cams[i].cullingMask & (1 << layer)) != 0) { overlayCam = cams[i]; break; }
                }
                if (overlayCam == null) return false;
                Ray ray = overlayCam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out RaycastHit hit, 2f, 1 << layer))
                    return hit.collider.gameObject.name == "Button";
            }
            catch { }
            return false;
        }

        /// <summary>
        /// exitRegistered becomes true only once registration succeeds. The cached delegate is
        /// deregistered first, so a repeated call leaves one listener in place rather than two.
        /// </summary>
        void TryRegisterExit()
        {
            exitRegistered = false;
            try
            {
                if (exitIl == null)
                    exitIl = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<Il2CppScheduleOne.GameInput.ExitDelegate>(
                        new Action<Il2CppScheduleOne.ExitAction>((Il2CppScheduleOne.ExitAction a) => OnExitAction(a)));
                try { Il2CppScheduleOne.GameInput.DeregisterExitListener(exitIl); } catch { }
                Il2CppScheduleOne.GameInput.RegisterExitListener(exitIl, 1);
                exitRegistered = true;
            }
            catch (Exception e)
            {
                LoggerInstance.Warning("ESC hook not available, using fallback: " + e.Message);
            }
        }

        /// <summary>
        /// Skips the action if the app is closed, if the action is already marked Used, or if the
        /// phone isn't accepting input. Otherwise it marks the action Used so other exit listeners
        /// ignore it, then closes only this app.
        /// </summary>
        void OnExitAction(object action)
        {
            try
            {
                if (!isOpen || action == null) return;
                object used = GetMember(action, "Used");
                if (used is bool && (bool)used) return;
                if (!PhoneAcceptingInput()) return;
                SetMember(action, "Used", true);
                SetAppOpen(false);
            }
            catch { }
        }

        /// <summary>
        /// Clones the home screen's own icon prefab into its icon container, so the new icon
        /// matches the built-in ones. appIcon is set right after Instantiate, so the guard above
        /// stops a second icon even if a later step throws.
        /// </summary>
        void TryAddPhoneIcon()
        {
            if (appIcon != null) return;
            try
            {
                HomeScreen home = PlayerSingleton<HomeScreen>.Instance;
                if (home == null) return;
                RectTransform container = Compat.Get(home, "appIconContainer") as RectTransform;
                GameObject prefab = Compat.Get(home, "appIconPrefab") as GameObject;
                if (container == null || prefab == null) return;

                appIcon = UnityEngine.Object.Instantiate(prefab, container);
                appIcon.name = "CryptoTrader_AppIcon";

                Transform lbl = appIcon.transform.Find("Label");
                if (lbl != null)
                {
                    Text t = lbl.GetComponent<Text>();
                    if (t != null)
                    {
                        t.text = Lang.T("Crypto");
                        // The font of the cloned label is kept as uiFont, which lets the app's
                        // text match the phone when EnsureContainer later looks for a font.
                        if (t.font != null) uiFont = t.font;
                    }
                }
                if (iconSprite == null) iconSprite = MakeIcon();
                Transform img = appIcon.transform.Find("Mask/Image");
                if (img != null) img.GetComponent<Image>().sprite = iconSprite;

                Transform notif = appIcon.transform.Find("Notifications");
                if (notif != null) notif.gameObject.SetActive(false);
                // Besides the known "Notifications" child, any child whose lowercase name contains
                // notif, badge, bubble or count is hidden, so no unread marker shows on the icon.
                for (int i = 0; i < appIcon.transform.childCount; i++)
                {
                    Transform ch = appIcon.transform.GetChild(i);
                    string n = ch.name.ToLower();
                    if (n.Contains("notif") || n.Contains("badge") || n.Contains("bubble") || n.Contains("count"))
                        ch.gameObject.SetActive(false);
                }

                Button btn = appIcon.GetComponent<Button>();
                // The cloned button's runtime listeners are cleared first, so the click only
                // toggles this app.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(Compat.UA(delegate { ToggleApp(); }));

                // register with the phone's UI system for controller selection
                Il2CppSystem.Collections.Generic.List<Button> icons = home.appIcons;
                if (icons != null && !icons.Contains(btn)) icons.Add(btn);
                // Registering with the panel's selectable list goes through reflection and is
                // optional; if it fails, the icon still works by mouse.
                try
                {
                    object panel = Compat.Get(home, "uiPanel");
                    System.Type selType = FindTypeByName("UISelectable");
                    Component selectable = selType != null ? Compat.GetComp(appIcon, selType) : null;
                    if (panel != null && selectable != null) CallMethod(panel, "AddSelectable", selectable);
                }
                catch { }

                // The app container is built ahead of time, so the first tap doesn't also have to
                // search for the reference container.
                InitTypes();
                EnsureContainer();

                LoggerInstance.Msg("Crypto app icon added to phone.");
            }
            catch (Exception e)
            {
                Warn("Phone icon failed: " + e.Message);
            }
        }

        /// <summary>
        /// Builds appRoot only when it doesn't exist (Unity's null check also counts a destroyed
        /// object). A fresh build resets isOpen and uiBuilt, so the UI is rebuilt into the new
        /// root.
        /// </summary>
        bool EnsureContainer()
        {
            if (appRoot != null) return true;
            isOpen = false;
            uiBuilt = false;
            RectTransform src = FindReferenceContainer();
            if (src == null) return false;

            GameObject root = Compat.UiGO("CryptoTrader_AppScreen");
            RectTransform rt = Compat.RT(root.transform);
            // Copying the parent, anchors, offsets, scale, rotation and layer of another app's
            // container makes this app fill exactly the same part of the phone screen.
            rt.SetParent(src.parent, false);
            rt.anchorMin = src.anchorMin;
            rt.anchorMax = src.anchorMax;
            rt.pivot = src.pivot;
            rt.offsetMin = src.offsetMin;
            rt.offsetMax = src.offsetMax;
            // copy the transform too
            rt.localScale = src.localScale;
            rt.localRotation = src.localRotation;
            root.layer = src.gameObject.layer;
            root.SetActive(false);

            appRoot = root;
            rootRT = rt;
            refLayer = src.gameObject.layer;

            // Font order: the label font from the icon, then the first font found among the
            // reference container's Text components (inactive ones included), then the OS font
            // Arial at size SlotFan0.
            if (uiFont == null)
            {
                Text[] texts = src.GetComponentsInChildren<Text>(true);
                for (int i = 0; i < texts.Length; i++)
                    if (texts[i].font != null) { uiFont = texts[i].font; break; }
            }
            if (uiFont == null) uiFont = Font.CreateDynamicFontFromOSFont("Arial", SlotFan0);

            TryRegisterExit();
            return true;
        }

        /// <summary>
        /// Scans the game assembly for concrete types whose direct base type is the generic App`1,
        /// and returns the appContainer of the first one that has a live player singleton. Only the
        /// immediate base is checked, and failures on a single type are skipped.
        /// </summary>
        RectTransform FindReferenceContainer()
        {
            try
            {
                Type[] types = SafeTypes(typeof(HomeScreen).Assembly);
                for (int i = 0; i < types.Length; i++)
                {
                    Type t = types[i];
                    Type bt = t.BaseType;
                    if (t.IsAbstract || bt == null || !bt.IsGenericType) continue;
                    if (bt.GetGenericTypeDefinition().Name != "App`1") continue;
                    try
                    {
                        object app = GetPlayerSingleton(t);
                        if (app == null) continue;
                        RectTransform c = Compat.Get(app, "appContainer") as RectTransform;
                        if (c != null) return c;
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                Warn("Reference app search failed: " + e.Message);
            }
            return null;
        }

        Sprite MakeIcon()
        {
            try
            {
                // Tries three icon sources in order: the embedded resource, then CryptoIcon.png in
                // the Mods folder, then a plain purple 64×64 square.
                using (Stream s = typeof(Core).Assembly.GetManifestResourceStream("CryptoMod.CryptoIcon.png"))
                {
                    if (s != null)
                    {
                        byte[] data = new byte[s.Length];
                        int read = 0;
                        // Stream.Read may return fewer bytes than asked for, so it loops until the
                        // buffer is full or the stream ends.
                        while (read < data.Length)
                        {
                            int r = s.Read(data, read, data.Length - read);
                            if (r <= 0) break;
                            read += r;
                        }
                        // The 2×2 size is only a starting size; LoadImage resizes the texture to
                        // the decoded image, and a failed decode moves on to the file fallback.
                        Texture2D tex = new Texture2D(2, 2);
                        if (ImageConversion.LoadImage(tex, data))
                            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    }
                }
                string icoPath = Path.Combine(MelonEnvironment.ModsDirectory, "CryptoIcon.png");
                if (File.Exists(icoPath))
                {
                    Texture2D tex = new Texture2D(2, 2);
                    ImageConversion.LoadImage(tex, File.ReadAllBytes(icoPath));
                    return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                LoggerInstance.Warning("CryptoIcon.png not found in Mods folder.");
            }
            catch (Exception e)
            {
                LoggerInstance.Warning("Icon load failed: " + e.Message);
            }
            Texture2D fb = new Texture2D(64, 64);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    fb.SetPixel(x, y, new Color(0.45f, 0.2f, 0.7f));
            fb.Apply();
            return Sprite.Create(fb, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        // helpers for building the app UI (fractions in 0..1, y from the top)
        RectTransform NewRT(string name, Transform parent, float x0, float y0, float x1, float y1)
        {
            GameObject go = Compat.UiGO(name);
            RectTransform rt = Compat.RT(go.transform);
            rt.SetParent(parent, false);
            // Fractions are given with y measured from the top and flipped into Unity's bottom-up
            // anchors: y0 = 0.1 and y1 = 0.3 become anchor y 0.7 to 0.9. Zero offsets make the
            // rect fill its anchors exactly, so layouts scale with the parent.
            rt.anchorMin = new Vector2(x0, 1f - y1);
            rt.anchorMax = new Vector2(x1, 1f - y0);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return rt;
        }

        Image NewImage(string name, Transform parent, float x0, float y0, float x1, float y1, Color c, bool border = false)
        {
            RectTransform rt = NewRT(name, parent, x0, y0, x1, y1);
            Image img = rt.gameObject.AddComponent<Image>();
            img.color = c;
            // Images ignore raycasts by default; buttons and inputs switch that back on, so clicks
            // only go to interactive elements.
            img.raycastTarget = false;
            if (border)
            {
                img.sprite = roundSprite;
                img.type = Image.Type.Sliced;
                // Bordered images use the shared rounded sprite, sliced, with cornerMult setting
                // the corner radius.
                img.pixelsPerUnitMultiplier = cornerMult;
            }
            return img;
        }

        Image NewIcon(string name, Transform parent, float x0, float y0, float x1, float y1, Sprite sp, Color c)
        {
            Image img = NewImage(name, parent, x0, y0, x1, y1, c, false);
            img.sprite = sp;
            img.preserveAspect = true;
            return img;
        }

        // a rounded panel with border
        Image NewPanel(string name, Transform parent, float x0, float y0, float x1, float y1, Color fill)
        {
            // The outer image draws the border colour, and the inner fill sits inset by borderW on
            // all sides. The inner image is returned, so content goes inside the border.
            Image border = NewImage(name + "Border", parent, x0, y0, x1, y1, cBorder, true);
            Image inner = NewImage(name, border.transform, 0f, 0f, 1f, 1f, fill, true);
            inner.rectTransform.offsetMin = new Vector2(borderW, borderW);
            inner.rectTransform.offsetMax = new Vector2(-borderW, -borderW);
            return inner;
        }

        Text NewText(string name, Transform parent, float x0, float y0, float x1, float y1,
                     string s, float sizeU, Color? col = null, TextAnchor anchor = TextAnchor.MiddleLeft, bool bold = false)
        {
            RectTransform rt = NewRT(name, parent, x0, y0, x1, y1);
            Text t = rt.gameObject.AddComponent<Text>();
            t.font = uiFont;
            // Size is in U units, with sizeU at least 1.8 and the result at least 10 px. Example
            // with U = 10: sizeU 2.3 gives round(24.84) = 25, and best fit may shrink it to
            // round(18) = 18, which is 72%.
            int size = Mathf.Max(10, Mathf.RoundToInt(Mathf.Max(sizeU, 1.8f) * 1.08f * U));
            t.fontSize = size;
            t.resizeTextForBestFit = true;
            t.resizeTextMaxSize = size;
            t.resizeTextMinSize = Mathf.Max(8, Mathf.RoundToInt(size * 0.72f));
            t.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            t.color = col ?? cText;
            t.alignment = anchor;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Truncate;
            t.lineSpacing = 0.95f;
            t.supportRichText = false;
            t.raycastTarget = false;
            // Every label goes through Lang.T, so the strings passed in are translation keys.
            t.text = Lang.T(s);
            return t;
        }

        /// <summary>
        /// normalTint darkens the resting colour, and hovering brightens it to white, which gives
        /// the hover feedback.
        /// </summary>
        void Style(Selectable s, Graphic g, float normalTint = 1f)
        {
            s.targetGraphic = g;
            s.transition = Selectable.Transition.ColorTint;
            // no d-pad navigation between sibling buttons
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.None;
            s.navigation = nav;
            ColorBlock cb = ColorBlock.defaultColorBlock;
            cb.normalColor = new Color(normalTint, normalTint, normalTint, 1f);
            cb.highlightedColor = Color.white;
            cb.pressedColor = new Color(0.6f, 0.6f, 0.6f, 1f);
            cb.selectedColor = new Color(normalTint, normalTint, normalTint, 1f);
            cb.disabledColor = new Color(0.4f, 0.4f, 0.4f, 0.6f);
            cb.colorMultiplier = 1f;
            cb.fadeDuration = 0.08f;
            s.colors = cb;
        }

        void Wire(Button b, Action onClick)
        {
            // After each click the EventSystem selection is cleared; otherwise the button would
            // keep its selectedColor tint until something else is clicked.
            b.onClick.AddListener(Compat.UA(delegate
            {
                onClick();
                // don't leave a highlighted state behind
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            }));
        }

        Button NewBtn(string name, Transform parent, float x0, float y0, float x1, float y1, Color fill,
                      string label, float sizeU, Color labelCol, Action onClick, float tint)
        {
            Image bg = NewImage(name, parent, x0, y0, x1, y1, fill, true);
            // This overrides NewImage's default, so the button's background receives clicks.
            bg.raycastTarget = true;
            Button b = bg.gameObject.AddComponent<Button>();
            Style(b, bg, tint);
            NewText("Label", bg.transform, 0.04f, 0f, 0.96f, 1f, label, sizeU, labelCol, TextAnchor.MiddleCenter, true);
            Wire(b, onClick);
            return b;
        }

        // icon-only button
        Button NewIconBtn(string name, Transform parent, float x0, float y0, float x1, float y1,
                          Sprite sp, Color iconCol, Color fill, Action onClick)
        {
            Image bg = NewImage(name, parent, x0, y0, x1, y1, fill, true);
            bg.raycastTarget = true;
            Button b = bg.gameObject.AddComponent<Button>();
            Style(b, bg, 0.8f);
            NewIcon("Icon", bg.transform, 0.2f, 0.2f, 0.8f, 0.8f, sp, iconCol);
            Wire(b, onClick);
            return b;
        }

        // text field on a rounded panel, with a dimmed placeholder
        InputField NewInput(string name, Transform parent, float x0, float y0, float x1, float y1,
                            string placeholder, bool numeric, Action<string> onChange)
        {
            Image bg = NewImage(name, parent, x0, y0, x1, y1, cPanel2, true);
            bg.raycastTarget = true;
            Text txt = NewText("Text", bg.transform, 0.07f, 0f, 0.93f, 1f, "", 2.3f, cText, TextAnchor.MiddleLeft, false);
            // The typed text turns off best fit and overflows sideways, so the input keeps one
            // font size and stays on one line while the user types.
            txt.resizeTextForBestFit = false;
            txt.horizontalOverflow = HorizontalWrapMode.Overflow;
            Text ph = NewText("Placeholder", bg.transform, 0.07f, 0f, 0.93f, 1f, placeholder, 2.1f, cDim, TextAnchor.MiddleLeft, false);
            InputField f = bg.gameObject.AddComponent<InputField>();
            Style(f, bg, 0.85f);
            f.textComponent = txt;
            f.placeholder = ph;
            f.lineType = InputField.LineType.SingleLine;
            // Numeric fields accept only decimal input and up to 16 characters; text fields use
            // SlotFan0 as their limit. onChange runs on every edit, not only on submit.
            f.characterValidation = numeric ? InputField.CharacterValidation.Decimal : InputField.CharacterValidation.None;
            f.characterLimit = numeric ? 16 : SlotFan0;
            f.onValueChanged.AddListener(Compat.UA<string>(delegate(string v) { onChange(v); }));
            return f;
        }

        PointerZone AddZone(GameObject go)
        {
            // The Image is made a raycast target so pointer events reach the PointerZone attached
            // to the same object.
            UnityEngine.UI.Image img = go.GetComponent<UnityEngine.UI.Image>();
            if (img != null) img.raycastTarget = true;
            return PointerZone.Attach(go);
        }
    }
}
