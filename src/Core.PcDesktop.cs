/*
 * Drives the in-game mining computers: it builds each computer's screen, updates its state every
 * tick, handles its keys and animations every frame, and keeps a wallet log of mined coins.
 * BuildTerminal creates the layers in draw order (desktop, power menu, app window, lock screen).
 * It stores their widgets in the computer's PcData and installs the DeskRefresh and DeskAnim
 * closures that later fill and animate them. PcTick turns rig state into temperature and power
 * histories and log lines, while PcFrame reads keys and either opens an app through OpenPcWindow
 * or closes it through ClosePcApp. OpenPcWindow clears the window, builds one of four apps and
 * calls its WinRefresh at once. WalletTick compares the pending coin amounts with a snapshot once
 * per game hour, and WalletSent resets that snapshot for a coin that has been sent.
 */
using MelonLoader;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ---- UI helpers: an invisible button over a box - clear until hovered, then the hover colour; a stronger wash while pressed ----
        private UnityEngine.UI.Button HitBtn(string name, Transform p, float x0, float y0, float x1, float y1, Color hover, Action click) {
            // The image is white so that only the button's ColorBlock tint decides what shows. The
            // pressed tint is the hover alpha times 1.8, capped at 1, so the 0.28 hover alpha used
            // by the menus becomes 0.504 while held.
            Image img = NewImage(name, p, x0, y0, x1, y1, Color.white, false);
            // The invisible image is the button's graphic, so it must catch raycasts for the
            // button to get any pointer events.
            img.raycastTarget = true;
            UnityEngine.UI.Button b = img.gameObject.AddComponent<UnityEngine.UI.Button>();
            b.targetGraphic = img;
            // With navigation off, arrow keys and gamepads never move the selection between these
            // buttons; the digit and letter keys are read directly in PcFrame instead.
            Navigation nav = new Navigation(); nav.mode = Navigation.Mode.None; b.navigation = nav;
            ColorBlock cb = ColorBlock.defaultColorBlock;
            // The selected colour is clear as well, so a button that keeps selection after a click
            // goes back to invisible instead of staying tinted.
            cb.normalColor = tClear; cb.selectedColor = tClear;
            cb.highlightedColor = hover;
            cb.pressedColor = new Color(hover.r, hover.g, hover.b, Mathf.Min(1f, hover.a * 1.8f));
            cb.colorMultiplier = 1f; cb.fadeDuration = 0.06f;
            b.colors = cb;
            Wire(b, click);
            return b;
        }
        // A text bar of n cells, e.g. [####------]
        private static string CharBar(float frac, int n) {
            // The fraction is clamped to 0..1 and scaled by n, so frac 0.37 with n 10 gives 3.7,
            // which rounds to 4 and yields [####------]. Mathf.RoundToInt sends .5 to the even
            // integer, so 0.25 of 10 gives 2 cells.
            int filled = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(frac) * n), 0, n);
            return "[" + new string('#', filled) + new string('-', n - filled) + "]";
        }
        /// <summary>
        /// Falls back to --:-- whenever ClockAgo(0) returns null.
        /// </summary>
        private string Now() { string td = ClockAgo(0); if (td != null) return td; return "--:--"; }

        // The rig's main earner: the part worth most per day, the coin it mines and the rig's total hash on that algorithm
        private void MainEarner(RigState r, out string sym, out string hash, out float usd) {
            // These defaults are what callers get for a rig with no mining part: IndexOf("-") is
            // then expected to find no coin.
            sym = "-"; hash = "-"; usd = 0f;
            PartDef bestPart = null; float bestV = -1f;
            Dictionary<Algo, float> algoH = new Dictionary<Algo, float>();
            // Case parts add their hash times PartMult, and parts with no algorithm are skipped.
            // ASIC slots below add their raw hash and are not filtered by algorithm.
            foreach (PartDef part in CaseParts(r)) {
                if (part.Algo == Algo.None) continue;
                // TryGetValue leaves cur at 0 for an algorithm not seen yet, so the first part of
                // each algorithm starts its sum.
                float cur; algoH.TryGetValue(part.Algo, out cur);
                algoH[part.Algo] = cur + part.Hash * PartMult(r, part);
                float v = PartUsdPerDay(r, part);
                // A strict comparison keeps the earlier part on a tie, and bestV starting at -1
                // means even a part earning 0 per day is chosen.
                if (v > bestV) { bestV = v; bestPart = part; }
            }
            foreach (string id in r.Asic) {
                PartDef part = Hardware.Get(id); if (part == null) continue;
                float cur; algoH.TryGetValue(part.Algo, out cur);
                algoH[part.Algo] = cur + part.Hash;
                float v = PartUsdPerDay(r, part);
                if (v > bestV) { bestV = v; bestPart = part; }
            }
            if (bestPart == null) return;                 // nothing in the rig can mine
            sym = CoinFor(r, bestPart.Algo);
            hash = Hardware.FmtHash(algoH[bestPart.Algo], bestPart.Algo);   // the rig's hash, not that one part's own
            usd = bestV;
        }
        private void PcLog(PcData pc, string line) {
            // Null computers and empty lines are dropped, so PcMessage with an empty message adds
            // nothing to the log.
            if (pc == null || string.IsNullOrEmpty(line)) return;
            if (pc.Log == null) pc.Log = new List<string>();
            // Each entry is prefixed with the current clock; the oldest entries are trimmed from
            // the front once the count passes MeetLeadMax.
            pc.Log.Add(Now() + "  " + line);
            while (pc.Log.Count > MeetLeadMax) pc.Log.RemoveAt(0);
        }

        // Every-frame work per computer.
        private void PcTick(PcData pc) {
            RigState r = RigOf(pc);
            if (pc.TempHist == null) {                    // first tick: fill the temperature history with the current reading
                // Only the temperature history is seeded with the current reading, so the power
                // graph starts from zero and fills in as samples arrive.
                pc.TempHist = new float[MeetWait]; pc.WattHist = new float[MeetWait];
                for (int i = 0; i < MeetWait; i++) pc.TempHist[i] = r.Temp;
            }
            if (++pc.HistTick >= 3) {                     // every third tick: shift the histories by one sample
                pc.HistTick = 0;
                // The arrays shift left by one, so index 0 is the oldest sample and index 119 the
                // newest. Power is recorded as 0 while the rig is off.
                Array.Copy(pc.TempHist, 1, pc.TempHist, 0, 119); pc.TempHist[119] = r.Temp;
                Array.Copy(pc.WattHist, 1, pc.WattHist, 0, 119); pc.WattHist[119] = r.On ? r.WallWatts : 0f;
            }
            // Cooldown outranks throttling. Because only a change of state is logged, each
            // transition writes exactly one line.
            int tempState = r.Cooldown ? 2 : (r.On && r.Throttle < 0.99f ? 1 : 0);
            if (tempState != pc.TempState) { PcLog(pc, tempState == 2 ? "TOO HOT - stopped, cooling down" : tempState == 1 ? "temp " + r.Temp.ToString("0", Inv) + "C - slowing down" : "temp " + r.Temp.ToString("0", Inv) + "C ok"); pc.TempState = tempState; }
            // A non-positive LastShareMin means no interval has started yet, so one starts now.
            if (pc.LastShareMin <= 0) pc.LastShareMin = totalGameMin;
            // A share line is written at most once per 20 game minutes while mining. Its amount is
            // the rig's USD per day times the elapsed minutes over 1440, divided by the main
            // earner's price. For example, $144/day over 20 minutes at a price of 2 gives 1 coin.
            // With no known coin or a zero price nothing is logged, but the interval still
            // restarts.
            if (r.On && r.Status == RigStatus.Mining && totalGameMin - pc.LastShareMin >= 20) {
                string sym, hash; float usd;
                MainEarner(r, out sym, out hash, out usd);
                int ci = IndexOf(sym); if (ci >= 0 && coins[ci].Price > 0f) PcLog(pc, "share accepted  +" + FmtQty(r.UsdPerDay * (totalGameMin - pc.LastShareMin) / 1440f / coins[ci].Price) + " " + sym);
                pc.LastShareMin = totalGameMin;
            } else if (!r.On) pc.LastShareMin = totalGameMin;
            // The lock screen shows the live mining line, the status text when the rig is on but
            // not mining, or IDLE when it is off.
            if (pc.LockStatus != null) pc.LockStatus.text = Lang.T(r.On && r.Status == RigStatus.Mining ? "MINING  " + Money(r.UsdPerDay) + "/DAY  " + r.Temp.ToString("0", Inv) + "C" : (r.On ? StatusText(r.Status) : "IDLE"));
        }

        // YOUR WALLET log lines, each {amount, what, time, sign}, newest first, the last 20 kept
        private void WalletLog(string amount, string what, bool plus) {
            // Each entry is a four-string array (amount, description, time, sign) inserted at the
            // front, so index 0 is always the newest.
            walletLog.Insert(0, new[] { amount, what, Now(), plus ? "+" : "-" });
            // Past 20 entries the last one, which is the oldest, is dropped.
            if (walletLog.Count > 20) walletLog.RemoveAt(walletLog.Count - 1);
        }
        // Once per game hour: logs what the computers added to the pending coins since the last snapshot
        private void WalletTick() {
            if (pending == null || coins == null) return;
            // The first read, or a change in the number of coins, only takes a snapshot, so
            // balances already pending are never reported as freshly mined.
            if (walletSnap == null || walletSnap.Length != pending.Length) {   // first valid read (start-up, a new save)
                walletSnap = (float[])pending.Clone(); walletHour = totalGameMin / 60L;
            } else {
                // The hour number is the total game minutes divided by 60. The method returns
                // early until that number changes, so the comparison below runs once per game
                // hour.
                long h = totalGameMin / 60L;
                if (h == walletHour) return;
                walletHour = h;
                for (int i = 0; i < pending.Length; i++) {
                    float d = pending[i] - walletSnap[i];
                    // Only gains worth at least 0.0005 USD are logged. The snapshot moves on
                    // either way, so a gain too small to log in one hour is not carried into the
                    // next.
                    if (d > 0f && d * coins[i].Price >= 0.0005f) WalletLog("+" + FmtQty(d) + " " + coins[i].Symbol, "mined by your computers", true);
                    walletSnap[i] = pending[i];
                }
            }
        }
        private void WalletSent(int coin, float units) {
            // Zeroing that coin's snapshot makes the next hourly comparison count the coin's whole
            // pending amount from zero.
            if (walletSnap != null && coin >= 0 && coin < walletSnap.Length) walletSnap[coin] = 0f;
            WalletLog("-" + FmtQty(units) + " " + coins[coin].Symbol, "sent to the Crypto app", false);
        }
        // Hides or restores the game's HUD; it is only restored if we hid it ourselves
        private void HudHide(bool hide) {
            // A restore request is ignored unless this code did the hiding, so a HUD hidden by the
            // game itself is left as it is.
            if (!hide && !hudHidden) return;
            if (!Singleton<HUD>.InstanceExists) return;
            Canvas c = Singleton<HUD>.Instance.canvas; if (c == null) return;
            // hudHidden is set even when the canvas was already disabled, so a later restore will
            // enable it.
            if (hide) { if (c.enabled) c.enabled = false; hudHidden = true; } else { c.enabled = true; hudHidden = false; }
        }
        // Per frame: the desktop and app animations, and the keys (1-4 open an app, P the power menu, Backspace back to the desktop).
        private void PcFrame(PcData pc, float dt) {
            // The desktop animation keeps running while an app is open, so the cursor blink never
            // pauses.
            if (pc.DeskAnim != null) pc.DeskAnim(dt);
            bool hasApp = pc.Window != null && pc.Window.activeSelf;
            if (hasApp && pc.AppAnim != null) pc.AppAnim(dt);
            if (!hasApp) {
                // KeyCode.Alpha1 + i and Keypad1 + i rely on consecutive enum values, so keys 1 to
                // 4 open apps 0 to 3. The return stops the same frame from also handling P.
                for (int i = 0; i < 4; i++) { if (Input.GetKeyDown(KeyCode.Alpha1 + i) || Input.GetKeyDown(KeyCode.Keypad1 + i)) { OpenPcWindow(pc, i); return; } }
                if (Input.GetKeyDown(KeyCode.P)) TogglePowerMenu(pc);
            } else if (Input.GetKeyDown(KeyCode.Backspace)) ClosePcApp(pc);   // back to the desktop
        }
        private void ClosePcApp(PcData pc) {
            if (pc.Window != null) pc.Window.SetActive(false);
            // WinApp -1 marks that no app is open. Clearing the callbacks stops the closed app's
            // refresh and animation, while its widgets remain until the next OpenPcWindow destroys
            // them.
            pc.WinRefresh = null; pc.AppAnim = null; pc.WinApp = -1;
        }

        // ---------------- UI builders ----------------
        // Builds a computer's screen UI into rt; a failure is logged instead of breaking the screen.
        private void BuildPcScreenContent(PcData pc, RectTransform rt) {
            // Whatever was built before an exception stays on screen; only the exception itself is
            // contained here.
            try { BuildTerminal(pc, rt); }
            catch (Exception e) { LoggerInstance.Warning("Computer screen failed: " + e.Message + " | " + Trace(e)); }
        }

        // The desktop: the app menu on the left, live status on the right, the log below; then the power menu, the app window layer and the lock screen on top.
        private void BuildTerminal(PcData pc, RectTransform rt) {
            // Siblings created later draw on top, which is why the desktop comes first and the
            // window layer and lock screen are added to rt after it.
            NewRaw("Bg", rt, 0f, 0f, 1f, 1f, GradTex(HexColor("#0a1a0c"), tBg, true), Color.white);
            RectTransform desktop = NewRT("Desktop", rt, 0f, 0f, 1f, 1f);
            pc.DesktopLayer = desktop.gameObject;
            Transform d = desktop;
            // Computer Id 3 gives the host name MINER-03.
            string host = "MINER-" + pc.Id.ToString("00", Inv);

            // header: a frame across the top - host and uptime on the left, the clock on the right
            Frame("Head", d, 0.025f, TopT, 0.975f, DefPhotoLift, tGreen, 2f);
            Text headL = MonoText("HeadL", d, TopT, TopT, 0.7f, DefPhotoLift, "", 2f, tGreen, TextAnchor.MiddleLeft, true);
            pc.TopClock = MonoText("HeadR", d, 0.7f, TopT, 0.965f, DefPhotoLift, "", 2f, tGreen, TextAnchor.MiddleRight, true);
            // the menu: one button per app
            string[] menu = { "MINER", "HARDWARE", "STATS", "WALLET" };
            string[] hints = { "start / stop, pick coin", "parts, temps, fans", "earnings + graphs", "balance, send to phone" };
            for (int i = 0; i < 4; i++) {
                // The for loop shares one variable across iterations, so each lambda needs its own
                // copy to open the right app.
                int idx = i;
                // Rows are 0.085 apart and 0.072 tall; the fourth row spans 0.395 to 0.467.
                float top = 0.14f + i * 0.085f;
                HitBtn("Menu" + i.ToString(), d, 0.025f, top, ScrW, top + 0.072f, new Color(0.224f, 1f, 0.416f, 0.28f), () => OpenPcWindow(pc, idx));   // press 1-4
                MonoText("N", d, TopT, top, 0.3f, top + 0.072f, "[" + (i + 1) + "] " + menu[i], 3f, tGreen, TextAnchor.MiddleLeft, true);
                MonoText("H", d, 0.3f, top, 0.59f, top + 0.072f, "- " + hints[i], 1.8f, tGreenDim, TextAnchor.MiddleLeft, false);
            }
            Text asicHint = MonoText("AsicHint", d, 0.025f, 0.555f, ScrW, ScrW, "", 1.8f, tAmber, TextAnchor.MiddleLeft, true);
            // the power button opens the power menu (also P)
            HitBtn("Power", d, 0.025f, 0.495f, 0.215f, 0.545f, new Color(0.224f, 1f, 0.416f, 0.28f), () => TogglePowerMenu(pc));
            MonoText("PowerL", d, TopT, 0.495f, 0.215f, 0.545f, "[P] POWER", 2f, tGreen, TextAnchor.MiddleLeft, true);
            MonoText("Leave", d, BoxGlow, 0.495f, ScrW, 0.545f, "[ESC] LEAVE     click or press 1-4", 2f, tGreenDim, TextAnchor.MiddleLeft, false);

            // the live dashboard
            Frame("Live", d, 0.63f, 0.14f, 0.975f, ScrW, tGreenDim, 2f);
            Transform liveIn = NewRT("LiveIn", d, 0.645f, 0.15f, 0.965f, 0.59f);
            MonoText("St", liveIn, 0f, 0f, 0.3f, 0.12f, "STATUS", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            Image chip = NewImage("Chip", liveIn, 0.3f, 0.015f, 0.72f, 0.105f, tGreen, false);
            Text chipT = MonoText("ChipT", chip.transform, 0f, 0f, 1f, 1f, "", 1.9f, tBg, TextAnchor.MiddleCenter, false);
            Text coinT = MonoText("Coin", liveIn, 0f, 0.12f, 1f, 0.24f, "", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            Text hashT = MonoText("Hash", liveIn, 0f, 0.24f, 1f, 0.36f, "", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            RectTransform[] spark = new RectTransform[SlotCount];
            for (int h = 0; h < SlotCount; h++) {
                // Each bar takes 1/24 of the width, less a 0.004 gap on each side; the refresh
                // later changes only its anchorMax.y.
                Image bar = NewImage("Sp" + h.ToString(), liveIn, h / 24f + 0.004f, 0.37f, (h + 1) / 24f - 0.004f, 0.46f, tGreen, false);
                spark[h] = bar.rectTransform;
            }
            Text tempT = MonoText("Temp", liveIn, 0f, 0.48f, 1f, 0.59f, "", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            Text powT = MonoText("Pow", liveIn, 0f, 0.59f, 1f, 0.70f, "", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            Text dayT = MonoText("Day", liveIn, 0f, 0.71f, 1f, 0.86f, "", 3.4f, tGreen, TextAnchor.MiddleLeft, true);
            Text walT = MonoText("Wal", liveIn, 0f, 0.87f, 1f, 0.99f, "", 1.9f, tGreen, TextAnchor.MiddleLeft, false);
            // the log
            Text log = MonoText("Log", d, 0.025f, 0.64f, 0.975f, 0.9f, "", 1.8f, tGreenDim, TextAnchor.LowerLeft, false);
            // Best fit is turned off so the log lines keep one size instead of shrinking as more
            // lines arrive.
            log.resizeTextForBestFit = false;
            Text cursor = MonoText("Cursor", d, 0.025f, 0.9f, 0.3f, 0.95f, "> _", 1.9f, tGreen, TextAnchor.MiddleLeft, true);

            // live dashboard refresh
            pc.DeskRefresh = () => {
                // The rig is re-evaluated before any figure is read, so the dashboard reflects its
                // current state.
                RigState r = RigOf(pc); EvaluateRig(r, false);
                // Uptime minutes are split into hours and minutes, so 135 becomes 02:15; past 99
                // hours the hour part simply grows more digits.
                long up = r.UptimeMin; headL.text = Lang.T("CRYPTO-OS v5.4   host: " + host + "   uptime " + (up/60).ToString("00", Inv) + ":" + (up%60).ToString("00", Inv));
                bool mining = r.On && r.Status == RigStatus.Mining;
                // The chip reads HOT in amber when throttled and MINING in green when mining. When
                // the rig is on but not mining it shows the status in red, and when the rig is off
                // it shows IDLE in faint green.
                chipT.text = Lang.T(mining ? (r.Throttle<0.99f?"HOT":"MINING") : (r.On? StatusText(r.Status) : "IDLE"));
                chip.color = mining ? (r.Throttle<0.99f?tAmber:tGreen) : (r.On? tRed : tGreenFaint);
                string sym, hash; float usd; MainEarner(r, out sym, out hash, out usd);
                int cIdx = IndexOf(sym); coinT.text = Lang.T(cIdx >= 0 ? "COIN   " + sym + "  " + Money(coins[cIdx].Price) + "  " + (coins[cIdx].ChangePct(Pts24H) >= 0 ? "▲" : "▼") + Mathf.Abs(coins[cIdx].ChangePct(Pts24H)).ToString("0.0", Inv) + "%" : "COIN   -  (nothing can mine)");
                hashT.text = Lang.T("HASH   " + (mining ? hash : "-"));
                float[] trend = new float[SlotCount];
                // Slot s reads hour (curHour + 1 + s) % 24, so with curHour 10 slot 0 is hour 11
                // and slot 23 is hour 10, the current one. That is why slot 23 is drawn bright.
                int curHour = (int)((totalGameMin / 60) % 24);
                for (int s = 0; s < SlotCount; s++) trend[s] = r.Hour[(curHour + 1 + s) % 24];
                // The 0.0001 floor keeps the division below finite when every hour is zero.
                float tmax = 0.0001f; foreach (float v in trend) tmax = Mathf.Max(tmax, v);
                for (int s = 0; s < SlotCount; s++) {
                    RectTransform bar = spark[s];
                    float f = Mathf.Max(0.08f, trend[s] / tmax);         // every slot a small floor - a fully quiet hour reads as a faint flat line instead of nothing at all
                    bar.anchorMax = new Vector2(bar.anchorMax.x, 0.54f + 0.09f * f);
                    bar.GetComponent<Image>().color = s == 23 ? tGreen : tGreenDim;
                }
                float t = r.Temp; float cap = PsuWatts(r);
                // The bar maps 20 to 100 C onto empty to full, so 60 C fills half. The text turns
                // red from 82 C and amber above 70 C.
                tempT.text = Lang.T("TEMP  " + t.ToString("0", Inv).PadLeft(3) + "C " + CharBar((t - 20f) / 80f, SlotFan0));
                tempT.color = t >= 82f ? tRed : (t > 70f ? tAmber : tGreen);
                float w = r.On ? r.WallWatts : 0f;
                // Power is shown as a share of the PSU's capacity, and the bar stays empty when
                // that capacity is 0.
                powT.text = Lang.T("POWER " + w.ToString("0", Inv).PadLeft(4) + "W" + CharBar(cap > 0 ? w / cap : 0f, SlotFan0));
                // While not mining, the line reads est. followed by the money for 0.
                dayT.text = Lang.T((mining ? "" : "est. ") + Money(mining ? r.UsdPerDay : 0f) + "/DAY");
                walT.text = Lang.T("WALLET " + Money(PendingUsd()) + " not sent yet");
                // The hint names the first spare ASIC in Hardware.All order and is hidden once
                // both ASIC slots are filled.
                string hintAsic = null; foreach (PartDef part in Hardware.All) if (part.Kind == PartKind.ASIC && SpareCount(part.Id) > 0) { hintAsic = part.Short; break; }
                bool slotsFull = r.Asic[0] != null && r.Asic[1] != null;
                asicHint.text = Lang.T(hintAsic != null && !slotsFull ? "! " + hintAsic + " in your bag - open [2] HARDWARE to plug it in" : "");
                // Only the last six log lines are shown, oldest at the top, which suits the
                // lower-left anchor.
                if (pc.Log != null && pc.Log.Count > 0) { int n = Mathf.Min(6, pc.Log.Count); log.text = Lang.T(string.Join("\n", pc.Log.GetRange(pc.Log.Count - n, n).ToArray())); }
                else log.text = Lang.T("crypto-os ready.  " + (r.On ? "mining is on." : "open MINER to start mining."));
            };
            // cursor blink (runs while this computer's desktop is up)
            float blink = 0f; pc.DeskAnim = (float dt) => { blink += dt; cursor.text = Lang.T(blink % 1f < 0.5f ? "> _" : ">"); };

            // The scanlines and vignette are added after the dashboard, so they draw over it.
            Scanlines(d, 225f);
            NewRaw("Vig", d, 0f, 0f, 1f, 1f, VignetteTex(), Color.black);

            // power menu (hidden until P)
            Image pm = NewImage("PowerMenu", d, 0.025f, 0.24f, 0.4f, 0.49f, new Color(0.01f, 0.04f, 0.015f, 0.97f), false);
            pc.PowerMenu = pm.gameObject;
            Frame("F", pm.transform, 0f, 0f, 1f, 1f, tGreen, 2f);
            MonoText("T", pm.transform, 0.06f, 0.02f, 0.94f, 0.24f, "POWER", 2f, tGreenDim, TextAnchor.MiddleLeft, false);
            HitBtn("Move", pm.transform, 0.03f, 0.25f, 0.97f, 0.48f, new Color(0.224f, 1f, 0.416f, 0.28f), () => MovePcFromMenu(pc));
            MonoText("MoveL", pm.transform, 0.06f, 0.25f, 0.94f, 0.48f, "> MOVE COMPUTER", 2f, tGreen, TextAnchor.MiddleLeft, true);
            HitBtn("Pick", pm.transform, 0.03f, 0.49f, 0.97f, 0.72f, new Color(0.224f, 1f, 0.416f, 0.28f), () => PickUpPc(pc));
            pc.PickLabel = MonoText("PickL", pm.transform, 0.06f, 0.49f, 0.94f, 0.72f, "Pick up", 2f, tGreen, TextAnchor.MiddleLeft, true);
            HitBtn("Off", pm.transform, 0.03f, 0.73f, 0.97f, 0.96f, new Color(1f, 0.29f, 0.29f, 0.35f), () => LeavePc());
            MonoText("OffL", pm.transform, 0.06f, 0.73f, 0.94f, 0.96f, "> LOG OFF", 2f, tRed, TextAnchor.MiddleLeft, true);
            // The power menu is a child of the desktop and starts hidden until TogglePowerMenu
            // shows it.
            pc.PowerMenu.SetActive(false);

            // window layer: dim the screen behind it, content below, a message strip at the bottom
            RectTransform winRt = NewRT("Window", rt, 0f, 0f, 1f, 1f);
            pc.Window = winRt.gameObject;
            pc.WinBg = NewImage("WinBg", pc.Window.transform, 0f, 0f, 1f, 1f, Color.black, false);
            pc.WinBg.raycastTarget = true;
            pc.WinContent = NewRT("Content", pc.Window.transform, 0f, 0f, 1f, 1f);
            // The message strip starts fully transparent; PcMessage gives it alpha only while it
            // has text.
            Image msgBg = NewImage("MsgBg", pc.Window.transform, 0.2f, 0.935f, 0.8f, 0.985f, new Color(0f, 0f, 0f, 0f), true);
            pc.WinMsg = NewText("Msg", msgBg.transform, 0.02f, 0f, 0.98f, 1f, "", 2f, cGold, TextAnchor.MiddleCenter, true);
            pc.WinMsgBg = msgBg;
            pc.Window.SetActive(false);

            // lock screen (covers everything while not logged in)
            GameObject lk = NewRT("Lock", rt, 0f, 0f, 1f, 1f).gameObject;
            pc.LockLayer = lk;
            Transform lockT = lk.transform;
            NewRaw("Bg", lockT, 0f, 0f, 1f, 1f, GradTex(HexColor("#0a1a0c"), tBg, true), Color.white);
            MonoText("Host", lockT, 0.05f, 0.06f, 0.95f, 0.13f, "CRYPTO-OS v5.4  -  " + host, 2.2f, tGreenDim, TextAnchor.MiddleCenter, false);
            pc.LockClock = MonoText("Clock", lockT, 0.1f, 0.18f, 0.9f, 0.45f, "--:--", 9f, tGreen, TextAnchor.MiddleCenter, true);
            pc.LockDate = MonoText("Date", lockT, 0.1f, 0.45f, 0.9f, 0.53f, "", 2.8f, tGreen, TextAnchor.MiddleCenter, false);
            pc.LockStatus = MonoText("Status", lockT, 0.1f, 0.56f, 0.9f, 0.63f, "", 2.4f, tAmber, TextAnchor.MiddleCenter, true);
            Frame("Chip", lockT, 0.33f, 0.78f, 0.67f, 0.88f, tGreen, 2f);
            MonoText("E", lockT, 0.33f, 0.78f, 0.67f, 0.88f, "PRESS E TO LOG IN", 2.4f, tGreen, TextAnchor.MiddleCenter, true);
            Scanlines(lockT, 225f);
            NewRaw("Vig", lockT, 0f, 0f, 1f, 1f, VignetteTex(), Color.black);

            LetTextShrink(rt);
            SetPcScreenMode(pc, false);
        }
        // === computer apps ===
        private void OpenPcWindow(PcData pc, int app) {
            // Nothing happens if the window layer was never built, for example after a failed
            // BuildTerminal.
            if (pc.Window == null || pc.WinContent == null) return;
            if (pc.PowerMenu != null) pc.PowerMenu.SetActive(false);
            pc.WinApp = app;
            pc.WinRefresh = null; pc.AppAnim = null;
            // Objects registered by the previous app and every child of the content root are
            // destroyed. Unity only destroys them at the end of the frame, so they still count as
            // children while the new app builds.
            foreach (UnityEngine.Object o in pc.AppOwned) if (o != null) UnityEngine.Object.Destroy(o);
            pc.AppOwned.Clear();
            for (int i = pc.WinContent.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(pc.WinContent.GetChild(i).gameObject);
            pc.Window.SetActive(true);
            PcUi(() => {
                try {
                    // Any app number other than 0, 1 or 2 opens the wallet.
                    switch (app) {
                        case 0: BuildMinerApp(pc); break;
                        case 1: BuildHardwareApp(pc); break;
                        case 2: BuildStatsApp(pc); break;
                        default: BuildWalletApp(pc); break;
                    }
                } catch (Exception e) {
                    LoggerInstance.Warning("Computer app " + app + " failed: " + e.Message + " | " + Trace(e));
                    // Clearing the callbacks keeps the half-built app's refresh from running; an
                    // error text and a back button replace it.
                    pc.WinRefresh = null; pc.AppAnim = null;
                    NewText("Err", pc.WinContent, 0.1f, 0.4f, 0.9f, 0.6f, "This app could not open (see the MelonLoader log). Press Backspace to go back.", 2.4f, cDown, TextAnchor.MiddleCenter, true);
                    NewBtn("Back", pc.WinContent, 0.4f, 0.65f, 0.6f, 0.72f, cSell, "BACK", 2.2f, Color.white, () => ClosePcApp(pc), 0.9f);
                }
            });
            LetTextShrink(pc.WinContent);
            // The builder is what sets WinRefresh, so this call runs the new app's refresh before
            // its first regular update.
            if (pc.WinRefresh != null) pc.WinRefresh();        // fill the new page right away
        }
        private void PcMessage(PcData pc, string msg) {
            if (pc.WinMsg == null) return;
            pc.WinMsg.text = Lang.T(msg); pc.WinMsgTimer = 5f;
            // An empty message clears the strip by making its background transparent. Every
            // message is also passed to PcLog, which drops empty ones.
            if (pc.WinMsgBg != null) pc.WinMsgBg.color = new Color(0f, 0f, 0f, string.IsNullOrEmpty(msg) ? 0f : 0.82f);
            PcLog(pc, msg);
        }
        private UnityEngine.UI.Button CloseX(PcData pc, Transform t, float x0, float y0, float x1, float y1, Color fill, Color? txt = null, string label = "X") {
            // Without a text colour the label is white; the button always closes the open app.
            return NewBtn("Close", t, x0, y0, x1, y1, fill, label, 2.2f, txt ?? Color.white, () => ClosePcApp(pc), 0.9f);
        }
    }
}
