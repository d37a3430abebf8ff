/*
 * Builds two pieces of UI in code: a mining computer's stats window and the shell and bottom
 * navigation of a coin-trading app. BuildStatsApp lays out its widgets once, then hands PcData two
 * closures. AppAnim moves the scan bar and the alarm pulse between refreshes. WinRefresh
 * re-evaluates the rig and rewrites every trace, label, bar and tile. The two closures share
 * captured locals, so the refresh's alarm and flat-line decisions drive what the animation shows.
 * BuildShell lays out the header and search, then calls BuildHome, BuildCoinPage and BuildNav in
 * that order, with pixel positions on a 1460×800 layout turned into anchors by AnchorX and
 * AnchorY.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core
    {
        //  mining computer stats window (three live traces, hourly income bars, four money tiles)
        private void BuildStatsApp(PcData pc)
        {
            // Both closures capture this RigState, so every refresh reads the rig's current fields
            // rather than a snapshot.
            RigState r = RigOf(pc);
            Transform cont = pc.WinContent;
            pc.WinBg.color = UnityEngine.Color.black;           // analytics app sits on pitch black
            // "00" pads to at least two digits: Id 3 gives "MINER-03", while Id 123 stays
            // "MINER-123".
            string name = "MINER-" + pc.Id.ToString("00", Inv);

            // Full-window red vignette that starts fully transparent; only AppAnim changes its
            // alpha, and only while alarm is set.
            var glow = NewRaw("Alarm", cont, 0, 0, 1, 1, VignetteTex(), new UnityEngine.Color(1, 0.12f, 0.12f, 0));

            MonoText("Host", cont, 0.02f, 0.02f, 0.45f, 0.07f, name + "   BED " + pc.Id + "   Mining Computer #" + pc.Id, 1.9f, HexColor("#aaaaaa"), TextAnchor.MiddleLeft);
            var chip = NewImage("Chip", cont, 0.40f, 0.022f, 0.70f, 0.068f, HexColor("#1a3a1a"));
            var chipT = MonoText("ChipT", chip.transform, 0, 0, 1, 1, "ALARMS OK", 1.9f, HexColor("#3ee07a"), TextAnchor.MiddleCenter);
            var clock = MonoText("Clock", cont, 0.72f, 0.02f, 0.92f, 0.07f, "", 1.9f, HexColor("#aaaaaa"), TextAnchor.MiddleRight);
            CloseX(pc, cont, 0.93f, 0.02f, 0.98f, 0.07f, HexColor("#3a1010"), HexColor("#ff6a6a"), "X");
            // The temperature and power traces draw into these two textures; DrawTrace repaints
            // them on each refresh instead of creating new ones.
            var texT = new Texture2D(TraceW, TraceH, TextureFormat.RGBA32, false); texT.wrapMode = TextureWrapMode.Clamp;
            var texP = new Texture2D(TraceW, TraceH, TextureFormat.RGBA32, false); texP.wrapMode = TextureWrapMode.Clamp;
            // Every texture the app creates, including each replacement ECG texture, is added to
            // pc.AppOwned.
            pc.AppOwned.Add(texT); pc.AppOwned.Add(texP);

            string[] rows = { "TEMP C", "HASH", "POWER W" };
            UnityEngine.Color[] rowCol = { HexColor("#3ee07a"), tCyan, tYellow };
            var big = new Text[3]; var sub = new Text[3];
            var tr = new UnityEngine.UI.RawImage[3];
            var rowBgs = new UnityEngine.UI.Image[3];
            for (int i = 0; i < 3; i++)
            {
                // Rows start at 0.085, 0.235 and 0.385 and are 0.145 tall, so each 0.005 gap holds
                // that row's separator line at bot.
                float top = 0.085f + i * 0.15f, bot = top + 0.145f;
                rowBgs[i] = NewImage("RowBg" + i, cont, 0.010f, top, 0.990f, bot, tClear);
                NewImage("Sep" + i, cont, 0.020f, bot, 0.980f, bot + 0.002f, HexColor("#1c1c1c"));
                // The middle row gets no texture here; its ECG texture is assigned after the loop.
                tr[i] = NewRaw("Tr" + i, cont, 0.02f, top + 0.008f, 0.64f, bot - 0.008f,
                    i == 0 ? texT : (i == 2 ? texP : null), UnityEngine.Color.white);
                MonoText("L" + i, cont, 0.66f, top, 0.98f, top + 0.035f, rows[i], 1.9f, rowCol[i], TextAnchor.MiddleRight);
                big[i] = MonoText("B" + i, cont, 0.66f, top + 0.03f, 0.98f, top + 0.115f, "", 6.0f, rowCol[i], TextAnchor.MiddleRight, true);
                sub[i] = MonoText("S" + i, cont, 0.62f, top + 0.112f, 0.98f, bot, "", 1.8f, HexColor("#888888"), TextAnchor.MiddleRight);
            }
            // trace 2 is the rig's EKG; it has a flat-line variant while the rig isn't mining,
            // so it's rebuilt when that flips
            bool flatNow = !r.On || r.Status != RigStatus.Mining;
            tr[1].texture = EcgTex(tCyan, flatNow); pc.AppOwned.Add(tr[1].texture);

            // Its y range of 0.243–0.372 is the middle trace's rect (0.235 + 0.008 to 0.380 −
            // 0.008), so the black scan bar crosses only the ECG.
            var sweep = NewImage("Sweep", cont, 0.02f, 0.243f, 0.045f, 0.372f, UnityEngine.Color.black);
            var incL = MonoText("IncL", cont, 0.02f, 0.545f, 0.98f, 0.585f, "", 1.8f, HexColor("#999999"), TextAnchor.MiddleLeft);
            var bars = new RectTransform[SlotCount];
            for (int i = 0; i < SlotCount; i++)
            {
                // Each bar slot is 0.04 wide, inset 0.003 on both sides, and runs from 0.59 to
                // 0.80 down the window.
                float x = 0.02f + i * 0.04f;
                var b = NewImage("Bar" + i, cont, x + 0.003f, 0.59f, x + 0.04f - 0.003f, 0.80f, HexColor("#3ee07a"));
                // The refresh writes anchorMax.y as 0.20 + 0.21·v. 0.20 and 0.41 are 1 − 0.80 and
                // 1 − 0.59, the band the bar was created in, so the bottom edge stays fixed and v
                // = 1 fills the slot.
                b.rectTransform.pivot = new UnityEngine.Vector2(0.5f, 0f);
                bars[i] = b.rectTransform;
            }
            var hourL = new Text[8];
            // Eight labels, each 0.12 wide. The refresh gives each one every third hour slot.
            for (int k = 0; k < 8; k++) hourL[k] = MonoText("H" + k, cont, 0.02f + k * 0.12f, 0.80f, 0.14f + k * 0.12f, 0.835f, "", 1.8f, HexColor("#777777"), TextAnchor.MiddleLeft);

            string[] moneyNames = { "MINED TOTAL", "ELECTRICITY PAID", "PROFIT", "UPTIME" };
            UnityEngine.Color[] moneyCol = { HexColor("#dddddd"), HexColor("#ff8a7a"), HexColor("#3ee07a"), HexColor("#dddddd") };
            var mv = new Text[4];
            // The money tiles and the diagnosis box share this rect, and the refresh shows exactly
            // one of them.
            var moneyRow = NewRT("Money", cont, 0.02f, 0.855f, 0.98f, 0.975f).gameObject;
            for (int i = 0; i < 4; i++)
            {
                // Each tile starts at a 0.25 step of the row width and is 0.242 wide, which leaves
                // a 0.008 gap between frames.
                float x = i * 0.250f + 0.004f, x1 = x + 0.242f;
                Frame("MF" + i, moneyRow.transform, x, 0f, x1, 1f, moneyCol[i], 2f);
                MonoText("ML" + i, moneyRow.transform, x + 0.010f, 0.05f, x1 - 0.010f, 0.40f, moneyNames[i], 1.8f, HexColor("#999999"), TextAnchor.MiddleLeft);
                mv[i] = MonoText("MV" + i, moneyRow.transform, x + 0.010f, 0.38f, x1 - 0.010f, 0.95f, "", 3.0f, moneyCol[i], TextAnchor.MiddleLeft, true);
            }
            // while an alarm is up, a diagnosis box replaces the money row
            var diag = NewImage("Diag", cont, 0.02f, 0.855f, 0.98f, 0.975f, HexColor("#2a0a0a"));
            Frame("DF", diag.transform, 0, 0f, 1f, 1f, tRed, 2f);
            var diagT = MonoText("DT", diag.transform, 0.015f, 0.05f, 0.985f, 0.95f, "", 1.9f, HexColor("#ffb0b0"), TextAnchor.MiddleLeft);
            // Starts hidden; the first refresh decides which of it and the money row is visible.
            diag.gameObject.SetActive(false);

            // WinRefresh writes alarm and flatNow and AppAnim reads them. sweepX and pulse belong
            // to AppAnim alone.
            bool alarm = false; float sweepX = 0f, pulse = 0f;
            // between refreshes the only things moving are the trace's scan bar
            // and the red alarm pulse
            pc.AppAnim = (dt) =>
            {
                // The bar advances 0.12 of the trace width per unit of dt while flat and BoxGlow
                // otherwise. Subtracting 1 keeps any overshoot, so 0.98 + 0.05 wraps to 0.03
                // rather than 0.
                sweepX += dt * (flatNow ? 0.12f : BoxGlow);
                if (sweepX > 1f) sweepX -= 1f;
                var re = sweep.rectTransform;
                // The left edge runs from 0.02 to 0.615, and with the 0.025 width the right edge
                // reaches 0.64, the trace's right edge.
                float l = 0.02f + 0.595f * sweepX;
                re.anchorMin = new UnityEngine.Vector2(l, re.anchorMin.y);
                re.anchorMax = new UnityEngine.Vector2(l + 0.025f, re.anchorMax.y);
                pulse += dt;
                // While alarmed, alpha swings between 0.15 and 0.55 with a period of 2π/5 ≈ 1.26
                // units of accumulated dt. Otherwise it is held at 0.
                glow.color = new UnityEngine.Color(1, 0.12f, 0.12f, alarm ? 0.35f + 0.2f * MathF.Sin(pulse * 5f) : 0f);
            };
            pc.WinRefresh = () =>
            {
                // The rig is evaluated first so that every value read below is current.
                EvaluateRig(r, false);
                // 1440 game minutes make one day, and the day count starts at 1.
                clock.text = Lang.T("DAY " + (totalGameMin / 1440 + 1) + "   " + Now());
                // trace 2 swaps styles with the mining state; rebuild only on a flip
                bool flatN = !r.On || r.Status != RigStatus.Mining;
                // The old texture is destroyed before its replacement is built, and only when the
                // state flips, so steady refreshes allocate no textures.
                if (flatN != flatNow) { flatNow = flatN; UnityEngine.Object.Destroy(tr[1].texture); tr[1].texture = EcgTex(tCyan, flatNow); pc.AppOwned.Add(tr[1].texture); }
                bool hot = r.On && (r.Throttle < 0.99f || r.Cooldown);   // throttling or tripped
                bool noPow = r.On && r.Status == RigStatus.NoPower;
                alarm = hot || noPow;
                // Throttle 0.73 gives a 27% cut in the chip text.
                int pctCut = Mathf.RoundToInt((1f - r.Throttle) * 100f);
                // Chip text goes by priority: cooldown, then throttling, then no power, then
                // "ALARMS OK" while mining. After that, the status text is shown if the rig is on,
                // and standby if it is off.
                chipT.text = Lang.T(r.Cooldown ? "! TOO HOT - STOPPED, COOLING DOWN" : hot ? "! TEMP HIGH - THROTTLING " + pctCut + "%"
                    : (noPow ? "! NO POWER" : (!flatN ? "ALARMS OK" : (r.On ? (StatusText(r.Status)) : "STANDBY - NOT MINING"))));
                // Red for any alarm, green while mining, grey when on but idle or off.
                chip.color = alarm ? HexColor("#c0202c") : (!flatN ? HexColor("#1a3a1a") : HexColor("#222222"));
                chipT.color = alarm ? UnityEngine.Color.white : (!flatN ? HexColor("#3ee07a") : HexColor("#aaaaaa"));
                // graph 1: temperature, redline at the throttle point
                UnityEngine.Color tempColor = hot ? tRed : HexColor("#3ee07a");
                // With no history yet, a two-point array at the current temperature gives
                // DrawTrace a flat line to draw.
                var tempHist = pc.TempHist ?? new float[] { r.Temp, r.Temp };
                // Drawn on a 20 to MaxTemp scale, with ThrottleTemp as the threshold line.
                DrawTrace(texT, tempHist, 20f, MaxTemp, tempColor, ThrottleTemp);
                float peak = 0f;
                foreach (var v in tempHist) peak = Mathf.Max(peak, v);
                big[0].text = Lang.T((r.Temp).ToString("0", Inv));
                big[0].color = tempColor;
                sub[0].text = Lang.T(hot ? "over limit " + ((int)ThrottleTemp) + " !" : "max " + peak.ToString("0", Inv) + "   limit " + ((int)ThrottleTemp));
                rowBgs[0].color = hot ? new UnityEngine.Color(1, 0.16f, 0.16f, 0.12f) : tClear;
                // Each installed algorithm gets an entry even when the rig is off, so it is listed
                // at zero. Case parts count Hash × PartMult × Throttle only while the rig is on
                // and the case is running. ASICs count their full Hash whenever the rig is on,
                // unthrottled. ASIC ids that Hardware.Get cannot resolve are skipped.
                var algoHash = new Dictionary<Algo, float>();
                bool anyDraw = r.On && r.CaseRunning;
                foreach (var part in CaseParts(r))
                    if (part.Algo != Algo.None) algoHash[part.Algo] = (algoHash.TryGetValue(part.Algo, out var sv) ? sv : 0f) + (anyDraw ? part.Hash * PartMult(r, part) * r.Throttle : 0f);
                foreach (var cId in r.Asic) { var p = Hardware.Get(cId); if (p == null) continue;
                    algoHash[p.Algo] = (algoHash.TryGetValue(p.Algo, out var sv) ? sv : 0f) + (r.On ? p.Hash : 0f); }
                // Only the hash string is kept for the big readout, and it shows "--" whenever the
                // trace is flat.
                MainEarner(r, out _, out var hash, out _);
                var algoStrings = new List<string>(); foreach (var kv in algoHash) algoStrings.Add(Hardware.AlgoName(kv.Key) + " " + Hardware.FmtHash(kv.Value, kv.Key));
                big[1].text = Lang.T(!flatN ? hash : "--");
                sub[1].text = Lang.T(((algoStrings.Count) > 0) ? string.Join("   ", algoStrings.ToArray()) : "nothing installed");
                // graph 2: wall-meter history vs the supply's rating (red when out of power)
                float limit = PsuWatts(r);
                var wattHist = pc.WattHist ?? new float[] { 0f, 0f };
                // The scale top is the larger of the supply rating and 1.1× the highest reading,
                // with MaxTemp as a floor. A 500 W supply with a 600 W peak scales to 660.
                float pk = limit; foreach (var v in wattHist) pk = Mathf.Max(pk, v * 1.1f);
                DrawTrace(texP, wattHist, 0f, Mathf.Max(MaxTemp, pk), noPow ? tRed : tYellow, limit);
                big[2].text = Lang.T((r.On ? r.WallWatts : 0f).ToString("0", Inv));
                // A limit of zero or less reads as no power supply at all.
                sub[2].text = Lang.T(limit > 0 ? "of " + limit.ToString("0", Inv) + " W power supply" : "no power supply");
                // graph 3: hourly income, last 24 in-game hours
                float hi = 0.01f; foreach (var v in r.Hour) hi = Mathf.Max(hi, v);
                // The hour of the in-game day, 0–23.
                int curHour = (int)(totalGameMin / 60 % 24);
                for (int i = 0; i < SlotCount; i++)
                {
                    // Slot i shows hour (curHour + 1 + i) mod SlotCount, so the last bar is the
                    // current hour. With curHour 5 and 24 slots, i = 0 is 06:00 and i = 23 is
                    // 05:00.
                    int h = (curHour + 1 + i) % SlotCount;
                    float v = r.Hour[h] / hi;
                    // A 0.02 minimum leaves a visible sliver for hours with no income.
                    bars[i].anchorMax = new UnityEngine.Vector2(bars[i].anchorMax.x, 0.20f + 0.21f * Mathf.Max(0.02f, v));
                    // The last bar, the current hour, is drawn solid and brighter; older bars are
                    // at 55% alpha. Both switch to orange tones during an alarm.
                    bars[i].GetComponent<UnityEngine.UI.Image>().color =
                        i == SlotCount - 1 ? (alarm ? HexColor("#ff8a5a") : HexColor("#7dffa0")) :
                        (alarm ? new UnityEngine.Color(1, 0.45f, 0.30f, 0.55f) : new UnityEngine.Color(0.24f, 0.88f, 0.48f, 0.55f));
                }
                // Labels follow the bars every third slot: with curHour 5 they read 06:00, 09:00 …
                // 03:00.
                for (int i = 0; i < 8; i++) hourL[i].text = Lang.T((((curHour + 1 + i * 3) % SlotCount).ToString("00", Inv)) + ":00");
                incL.text = Lang.T("INCOME PER HOUR - LAST 24 IN-GAME HOURS     now " + Money(r.Hour[curHour]) + "/h     best " + Money(hi) + "/h");
                if (alarm)
                {
                    var cl = Hardware.Get(r.Cooler);
                    // When no cooler part resolves, MeetSeeRange stands in as the cooling figure.
                    float cooling = cl != null ? cl.Cooling : MeetSeeRange;
                    diagT.text = Lang.T(noPow
                        ? "DIAGNOSIS: the power supply is too weak (" + r.CaseLoad.ToString("0", Inv) + " W needed, " + limit.ToString("0", Inv) + " W available).  TREATMENT: a bigger power supply from Byte."
                        : "DIAGNOSIS: cooling too weak - parts make " + r.CaseLoad.ToString("0", Inv) + " W of heat, the cooler handles about "
                          + cooling.ToString("0", Inv)
                          + " W.  TREATMENT: more case fans or a bigger / water cooler (Byte's van, then build mode).");
                }
                // Exactly one of the diagnosis box and the money row is shown.
                diag.gameObject.SetActive(alarm); moneyRow.SetActive(!alarm);
                mv[0].text = Lang.T(Money(r.TotalUsd));
                mv[1].text = Lang.T(Money(r.PowerUsd));
                mv[2].text = Lang.T(Money(r.TotalUsd - r.PowerUsd));
                // Profit turns red once power costs exceed the total mined.
                mv[2].color = r.TotalUsd - r.PowerUsd >= 0f ? HexColor("#3ee07a") : tRed;
                long up = r.UptimeMin;
                // Uptime of at least a day shows days and hours (1500 min → "1d 1h"); otherwise it
                // shows hours and minutes (125 min → "2h 5m").
                mv[3].text = Lang.T(up >= 1440 ? up / 1440 + "d " + (up % 1440 / 60) + "h" : up / 60 + "h " + (up % 60) + "m");
            };
        }



        //  BUILD
        private static float AnchorX(float px) { return px / 1460f; }
        private static float AnchorY(float py) { return py / 800f; }
        private int RichSize(float sizeU)
        {
            // Never returns less than 8.
            return Mathf.Max(8, Mathf.RoundToInt(sizeU * 1.08f * U));
        }
        private static string Hex(UnityEngine.Color c)
        {
            // Channels are truncated, not rounded, and alpha is dropped: (1, 0.5, 0) gives 255,
            // 127, 0 and so "#FF7F00".
            return "#" + ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2");
        }

        /// <summary>
        /// Children are added in drawing order, so the nav strip, built last by BuildNav, draws
        /// over the pages.
        /// </summary>
        private void BuildShell()
        {
            NewImage("Bg", rootRT, 0, 0, 1, 1, cBg);
            // Any exception while making the glow is swallowed, so the shell is still built
            // without it.
            try { var glow = NewRaw("Glow", rootRT, -0.25f, -0.55f, 0.85f, 0.65f, ShadowTex(), new UnityEngine.Color(0.13f, 0.17f, 0.26f, 0.55f)); glow.raycastTarget = false; } catch { }
            scr = NewRT("Screen", rootRT, 0, 0, 1, 1);
            // AnchorY(716) is 0.895; the nav bar takes the strip below it.
            content = NewRT("Content", rootRT, 0, 0, 1, AnchorY(716f));   // content area above the nav bar
            hdrTitle = NewText("Title", content, 0.022f, 0.012f, 0.4f, 0.08f, "", 3.4f, cText, TextAnchor.MiddleLeft, true);
            hdrTitle.fontStyle = FontStyle.BoldAndItalic;
            var searchBg = NewImage("SearchBox", content, 0.45f, 0.016f, 0.83f, 0.075f, cPanel2, true);
            searchBox = searchBg.gameObject;
            NewIcon("SearchIcon", searchBg.transform, 0.03f, 0.20f, 0.10f, 0.8f, Gfx.Search, cDim);
            // Each edit resets both scroll positions and flags the list and sparklines for redraw.
            // The favourites toggle below does the same.
            searchField = NewInput("SearchInput", searchBg.transform, 0.11f, 0.05f, 0.99f, 0.95f, "Search coin or ticker", false, v => { this.search = v; stripScroll = 0; marketScroll = 0; forceRefresh = true; sparkDirty = true; });
            searchField.GetComponent<UnityEngine.UI.Image>().color = new UnityEngine.Color(0, 0, 0, 0);
            var fav = NewIconBtn("FavFilter", content, 0.842f, 0.016f, 0.902f, 0.075f, Gfx.Star, cDim, cPanel2, () => { favOnly = !favOnly; stripScroll = 0; marketScroll = 0; forceRefresh = true; sparkDirty = true; });
            favBtnGo = fav.gameObject;
            // The star icon's Image is read from the button's first child.
            favFilterImg = fav.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
            BuildHome();
            BuildCoinPage();
            BuildNav();
        }

        private void BuildNav()
        {
            // The strip covers 716–800 px, directly under the content area.
            NewImage("NavBg", rootRT, 0, AnchorY(716f), 1, 1, new UnityEngine.Color(0.031f, 0.035f, 0.047f, 0.97f));
            NewImage("NavLine", rootRT, 0, AnchorY(716f), 1, AnchorY(717.5f), new UnityEngine.Color(1, 1, 1, 0.07f));
            // These three arrays are parallel, and a null icon marks the slot drawn as the raised
            // trade round.
            float[] cx = { 0.145f, 0.330f, 0.5f, 0.670f, 0.855f };   // home, wallet, trade, market, settings
            Sprite[] icons = { Gfx.Dashboard, Gfx.Portfolio, null, Gfx.Market, Gfx.Settings };
            string[] labels = { "Home", "Wallet", "Trade", "Market", "Settings" };
            navIcon = new UnityEngine.UI.Image[5]; navLabel = new Text[5]; navBg = new UnityEngine.UI.Image[5]; navBar = new UnityEngine.UI.Image[5];
            for (int n = 0; n < 5; n++)
            {
                // A per-iteration copy, because a lambda that captured n directly would see its
                // final value of 5.
                int idx = n;
                if (icons[n] == null)
                {
                    // Three stacked circles: a 92 px ring in the background colour, an 88 px
                    // accent halo and the 74 px button. They start at 670 px, so the round pokes
                    // above the strip's top edge at 716.
                    NewIcon("TradeRing", rootRT, cx[n] - AnchorX(46f), AnchorY(670f), cx[n] + AnchorX(46f), AnchorY(762f), Gfx.Circle, cBg);
                    NewIcon("TradeGlow", rootRT, cx[n] - AnchorX(44f), AnchorY(672f), cx[n] + AnchorX(44f), AnchorY(760f), Gfx.Circle, new UnityEngine.Color(cAccent.r, cAccent.g, cAccent.b, 0.3f)); // 30% halo behind the round
                    var round = NewIcon("Trade", rootRT, cx[n] - AnchorX(37f), AnchorY(679f), cx[n] + AnchorX(37f), AnchorY(753f), Gfx.Circle, cAccent);
                    round.raycastTarget = true;
                    var rb = round.gameObject.AddComponent<UnityEngine.UI.Button>();
                    Style(rb, round, 1f);
                    // sel is read at click time, so the page opens for whichever coin is selected
                    // then.
                    Wire(rb, () => OpenCoin(sel));
                    NewText("T", round.transform, 0, 0, 1, 1, "$", 3.6f, UnityEngine.Color.white, TextAnchor.MiddleCenter, true);
                    navBtn[n] = rb;
                    navIcon[n] = round; navLabel[n] = null;
                }
                else
                {
                    var holder = NewImage("Nav" + n, rootRT, cx[n] - 0.06f, AnchorY(722f), cx[n] + 0.06f, AnchorY(796f), new UnityEngine.Color(1, 1, 1, 0), true);
                    holder.raycastTarget = true;
                    var b = holder.gameObject.AddComponent<UnityEngine.UI.Button>();
                    Style(b, holder, 1f);
                    var col = b.colors; col.normalColor = new UnityEngine.Color(1, 1, 1, 0);
                    // Setting selected equal to normal keeps a tab from staying highlighted after
                    // it is clicked.
                    col.highlightedColor = new UnityEngine.Color(1, 1, 1, 0.05f); col.pressedColor = new UnityEngine.Color(1, 1, 1, DefPhotoLift); col.selectedColor = col.normalColor;
                    b.colors = col;
                    Wire(b, () => ShowPage(navPages[idx]));
                    navIcon[n] = NewIcon("Icon", holder.transform, 0.36f, 0.12f, 0.64f, 0.52f, icons[n], cNavDim);
                    navLabel[n] = NewText("Label", holder.transform, 0, 0.54f, 1, 0.92f, labels[n], 1.8f, cNavDim, TextAnchor.MiddleCenter, true);
                    navBtn[n] = b; navBg[n] = holder;
                }
            }
            // The power button calls SetAppOpen(false).
            NewIconBtn("Power", rootRT, AnchorX(1400f), AnchorY(738f), AnchorX(1440f), AnchorY(778f), Gfx.Power, cNavDim, new UnityEngine.Color(1, 1, 1, 0.04f), () => SetAppOpen(false));
        }

        private UnityEngine.UI.Button RoundAct(Transform t, float cxPx, float topPx, float sizePx, string glyph, Sprite icon, string label, Action onClick)
        {
            // The glow circle extends 6 px beyond the round on every side.
            float half = sizePx / 2f;
            // same glow recipe as the trade round: an accent-tinted circle behind, 20% alpha
            NewIcon("Glow", t, AnchorX(cxPx - half - 6f), AnchorY(topPx - 6f), AnchorX(cxPx + half + 6f), AnchorY(topPx + sizePx + 6f), Gfx.Circle, new UnityEngine.Color(cAccent.r, cAccent.g, cAccent.b, 0.2f));
            var round = NewIcon("Round", t, AnchorX(cxPx - half), AnchorY(topPx), AnchorX(cxPx + half), AnchorY(topPx + sizePx), Gfx.Circle, cAccent);
            round.raycastTarget = true;
            var b = round.gameObject.AddComponent<UnityEngine.UI.Button>();
            Style(b, round, 1f);
            Wire(b, onClick);
            // An icon wins over the glyph. The glyph's text size scales with the round, so a 72 px
            // round gets size 4.
            if (icon != null) NewIcon("Ic", round.transform, 0.27f, 0.27f, 0.73f, 0.73f, icon, UnityEngine.Color.white);
            else NewText("G", round.transform, 0, 0, 1, 1, glyph, sizePx / 18f, UnityEngine.Color.white, TextAnchor.MiddleCenter, true);
            // The label is 140 px wide and centred 6 px below the round.
            if (label != null)
                NewText("L", t, AnchorX(cxPx - 70f), AnchorY(topPx + sizePx + 6f), AnchorX(cxPx + 70f), AnchorY(topPx + sizePx + 30f),
                    label, 2f, new UnityEngine.Color(0.81f, 0.85f, 0.92f, 1f), TextAnchor.MiddleCenter, true);
            return b;
        }

        private UnityEngine.UI.Image CoinDot(string name, Transform t, float x0, float y0, float x1, float y1, out Text letter, float sizeU)
        {
            // The letter starts empty, and the caller fills it in through the out parameter.
            var dot = NewIcon(name, t, x0, y0, x1, y1, Gfx.Circle, cAccent);
            letter = NewText("L", dot.transform, 0, 0, 1, 1, "", sizeU, new UnityEngine.Color(0.06f, 0.06f, 0.08f, 1f), TextAnchor.MiddleCenter, true);
            return dot;
        }
    }
}
