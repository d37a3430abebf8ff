/*
 * Builds and refreshes two screens of the mod's UI: the home screen and the single-coin
 * chart-and-trade screen. Both are full-screen rects under scr, with controls placed by anchors
 * from AnchorX and AnchorY. BuildHome and BuildCoinPage create the widgets once and keep
 * references in shared fields such as hBalance, hHold, hFav, line, candleChart and qtyField.
 * RefreshHome later rewrites those widgets from the coins list, the card balance and the holdings.
 * Buttons pass their work on to ShowPage, OpenCoin, SetRange, ExecuteTrade and similar methods, or
 * flip flags such as newsOpen, buyMode and forceRefresh. Each list row remembers the coin index it
 * shows, with -1 for a hidden row, so its click handler can ignore empty slots.
 */
using MelonLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod {
    public partial class Core : MelonMod {
        // ======================================================
        //  BUILD - HOME (page 5)
        // ======================================================
        void BuildHome() {
            // The page covers the whole screen rect, and every child below is positioned in anchor
            // space through AnchorX and AnchorY.
            pageHome = NewRT("PageHome", scr, 0f, 0f, 1f, 1f).gameObject;
            var T = pageHome.transform;

            // top bar: title, wallet, news
            var logo = NewText("TabCrypto", T, AnchorX(BaseSystemWatts), AnchorY(20), AnchorX(150), AnchorY(58), "Crypto", 3.0f, cText);
            logo.fontStyle = FontStyle.Bold;
            NewImage("TabLine", T, AnchorX(BaseSystemWatts), AnchorY(60), AnchorX(126), AnchorY(63), cAccent, false);

            var walBtn = NewBtn("TabWallet", T, AnchorX(156), AnchorY(20), AnchorX(270), AnchorY(58), new Color(1, 1, 1, 0), "Wallet", 3.0f, cNavDim, () => ShowPage(PPort), 0.9f);
            walBtn.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Bold;
            // Opening the news panel clears the unread count and closing it leaves the count
            // alone; forceRefresh is set either way.
            var newsBtn = NewBtn("TabNews", T, AnchorX(276), AnchorY(20), AnchorX(370), AnchorY(58), new Color(1, 1, 1, 0), "News", 3.0f, cNavDim, () => { newsOpen = !newsOpen; if (newsOpen) unread = 0; forceRefresh = true; }, 0.9f);
            newsBtn.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Bold;
            // The count text is a child of the dot, so it moves and hides together with the dot at
            // the right edge of the News tab.
            bellBadge = NewIcon("NewsDot", T, AnchorX(364), AnchorY(22), AnchorX(376), AnchorY(34), Gfx.Circle, cDown);
            bellCount = NewText("NewsCount", bellBadge.transform, 0, 0, 1, 1, "", 1.8f, Color.clear, TextAnchor.MiddleCenter, false);

            // wealth glance
            NewText("BalL", T, AnchorX(30), AnchorY(88), AnchorX(590), AnchorY(114), "Total balance", 2.0f, cDim, TextAnchor.MiddleCenter);
            // Rich text is enabled because RefreshHome writes size and color tags into both the
            // balance and the change lines.
            hBalance = NewText("Bal", T, AnchorX(30), AnchorY(112), AnchorX(590), AnchorY(190), "", 7.2f, cText, TextAnchor.MiddleCenter, false);
            hBalance.supportRichText = true;
            hChange = NewText("Chg", T, AnchorX(30), AnchorY(190), AnchorX(590), AnchorY(216), "", 2.0f, cDim, TextAnchor.MiddleCenter, true);
            hChange.supportRichText = true;
            // The home Buy button opens the selected coin in card (buy) mode, while Sell first
            // goes through HomeSell to pick a coin.
            RoundAct(T, 96, 296, 72, "+", null, "Buy", () => OpenCoin(sel, true));
            RoundAct(T, 238, 296, 72, "-", null, "Sell", HomeSell);
            RoundAct(T, 380, 296, 72, null, Gfx.Market, "Market", () => ShowPage(PMarket));
            RoundAct(T, 524, 296, 72, null, Gfx.History, "History", () => ShowPage(PHist));

            // left: your coins
            NewText("YC", T, AnchorX(BaseSystemWatts), AnchorY(428), AnchorX(400), AnchorY(458), "Your coins", 2.5f, cText, TextAnchor.MiddleLeft);
            hCoinsTotal = NewText("YCT", T, AnchorX(400), AnchorY(428), AnchorX(580), AnchorY(458), "", 2.0f, cDim, TextAnchor.MiddleRight, true);
            // There are exactly three holding rows, stacked 46 units apart and 38 units tall;
            // RefreshHome fills them with the largest holdings and hides the rest.
            hHold = new HoldRow[3];
            for (int i = 0; i < 3; i++) {
                // The loop index is copied because the lambda below captures slot, and capturing i
                // would leave every row seeing the loop's final value.
                int slot = i;
                var r = new HoldRow();
                float yA = 466 + i * 46;
                var row = NewImage("Hold" + i, T, AnchorX(BaseSystemWatts), AnchorY(yA), AnchorX(580), AnchorY(yA + 38), cPanel2, true);
                // The row image must accept raycasts for the Button added to it to receive clicks.
                row.raycastTarget = true;
                var bh = row.gameObject.AddComponent<Button>();
                Style(bh, row);
                // coin is -1 on hidden rows, so a click on an empty slot does nothing.
                Wire(bh, () => { if (hHold[slot].coin >= 0) OpenCoin(hHold[slot].coin); });
                r.root = row.gameObject;
                r.icon = CoinDot("Icon", row.transform, 0.025f, 0.13f, 0.08f, 0.87f, out r.letter, 1.8f);
                r.sym = NewText("Sym", row.transform, DefPhotoLift, 0, FrameLeft, 1, "", 2.1f, cText, TextAnchor.MiddleLeft);
                // The track spans x 0.28 to 0.78, a width of 0.5. The fill starts at half of that
                // width, and RefreshHome moves its right anchor to show the coin's share of all
                // holdings.
                NewImage("Track", row.transform, 0.28f, SlideOut, 0.78f, 0.58f, new Color(0.137f, 0.149f, 0.18f), true);
                r.fill = NewImage("Fill", row.transform, 0.28f, SlideOut, 0.53f, 0.58f, cAccent, true).rectTransform;
                r.val = NewText("Val", row.transform, 0.78f, 0, 0.97f, 1, "", 2.1f, cText, TextAnchor.MiddleRight);
                hHold[i] = r;
            }
            // This placeholder overlaps the holdings area and is shown by RefreshHome only when no
            // holding qualifies for a row.
            hNoCoins = NewText("NoCoins", T, AnchorX(BaseSystemWatts), AnchorY(466), AnchorX(580), AnchorY(560), "No coins yet.\nPick one on the right and press Buy.", 2.1f, cDim, TextAnchor.MiddleCenter, false);

            // right: favourites (each with 24h sparkline)
            hFavTitle = NewText("FavT", T, AnchorX(640), AnchorY(20), AnchorX(1100), AnchorY(52), "Favourites", 2.6f, cText);
            // See all goes to the same market page as the Market round button.
            NewBtn("SeeAll", T, AnchorX(1320), AnchorY(20), AnchorX(1430), AnchorY(52), new Color(1, 1, 1, 0), "See all", 2.0f, cAccent, () => ShowPage(PMarket), 0.9f);
            var favZoneImg = NewImage("FavZone", T, AnchorX(640), AnchorY(60), AnchorX(1430), AnchorY(596), new Color(0, 0, 0, 0), false);
            // AddZone registers the transparent area behind the favourite rows; the rows
            // themselves are separate siblings under T.
            favZone = AddZone(favZoneImg.gameObject);
            hFav = new FavRow[FavRows];
            for (int i = 0; i < FavRows; i++) {
                int slot = i;
                var r = new FavRow();
                // Rows start at 62, step by 76 and are 66 tall, which leaves a 10-unit gap between
                // rows inside the zone that ends at 596.
                float yA = 62 + i * 76;
                var row = NewImage("Fav" + i, T, AnchorX(640), AnchorY(yA), AnchorX(1430), AnchorY(yA + 66), cPanel2, true);
                row.raycastTarget = true;
                var bh = row.gameObject.AddComponent<Button>();
                Style(bh, row);
                Wire(bh, () => { if (hFav[slot].coin >= 0) OpenCoin(hFav[slot].coin); });
                r.root = row.gameObject;
                var fr = row.transform;
                r.icon = CoinDot("Icon", fr, 0.022f, 0.2f, 0.07f, 0.8f, out r.letter, 1.9f);
                r.name = NewText("Name", fr, 0.09f, 0.08f, 0.38f, 0.56f, "", 2.2f, cText); r.name.fontStyle = FontStyle.Bold;
                r.sym = NewText("Sym", fr, 0.09f, 0.52f, 0.38f, 0.92f, "", 1.8f, cDim, TextAnchor.MiddleLeft, false);
                var sr = NewRT("Spark", fr, 0.4f, 0.18f, 0.68f, 0.82f);
                r.spark = LineGraphic.Make(sr.gameObject);
                // AutoRange scales each sparkline to its own data, and the line width is floored
                // at 1 so it never vanishes when U is small.
                r.spark.raycastTarget = false; r.spark.AutoRange = true; r.spark.FillAlpha = 0; r.spark.Thin = Mathf.Max(1f, U * FrameLeft);
                r.spark.LineColor = cSpark;
                r.price = NewText("Price", fr, 0.7f, 0.08f, 0.975f, 0.56f, "", 2.2f, cText, TextAnchor.MiddleRight);
                r.chg = NewText("Chg", fr, 0.7f, 0.52f, 0.975f, 0.92f, "", 1.8f, cUp, TextAnchor.MiddleRight);
                hFav[i] = r;
            }
        }

        /// <summary>
        /// Picks the coin that the Sell shortcut opens. It takes the largest holding by value
        /// unless the selected coin is owned. For example, with 200 held in coin B and 50 in the
        /// selected coin A, it opens A; if A is not owned, it opens B.
        /// </summary>
        void HomeSell() {
            int pick = -1;
            for (int i = 0; i < coins.Count; i++)
                if (coins[i].Owned > 0f && (pick < 0 || coins[i].Owned * coins[i].Price > coins[pick].Owned * coins[pick].Price)) pick = i;
            // The selected coin wins whenever it is owned, even over a larger holding.
            if (coins[sel].Owned > 0f) pick = sel;
            // When nothing is owned anywhere, the method shows a toast and stays on the home page.
            if (pick < 0) { Toast("You have no coins to sell yet", cDown); return; }
            OpenCoin(pick, false);
        }

        /// <summary>
        /// Out-of-range indexes return silently. A non-null cardMode sets buy (true) or sell
        /// (false). With null, the current mode is kept, unless the coin is not owned; then buy
        /// mode is forced, since there is nothing to sell.
        /// </summary>
        void OpenCoin(int i, bool? cardMode = null) {
            if (i < 0 || i >= coins.Count) return;
            SelectCoin(i);
            if (cardMode != null) buyMode = cardMode.Value;
            else if (coins[i].Owned <= 0f) buyMode = true;
            ShowPage(PDash);
        }

        /// <summary>
        /// Rewrites every home widget from the card balance, the holdings value and each coin's
        /// price series. All text passes through Lang.T, and sparklines are only rebuilt when
        /// sparkDirty is set.
        /// </summary>
        void RefreshHome() {
            float bal = GetBalance();
            float hv = HoldingsValue();
            float total = bal + hv;
            // "$123,456.78" with the cents dialed down in the big number, the code dim beside it
            string big = Mathf.Floor(total).ToString("N0", Inv);
            // The fraction is scaled by MaxTemp, rounded and clamped to 0..99, so it always prints
            // as exactly two digits.
            string small = Mathf.Clamp(Mathf.RoundToInt((total - Mathf.Floor(total)) * MaxTemp), 0, 99).ToString("00", Inv);
            string smallRich = "<size=" + RichSize(5.0f) + ">." + small + "</size>";
            string code = " <size=" + RichSize(3.2f) + "><color=" + Hex(cDim) + ">" + CurCodes[curIdx] + "</color></size>";
            // CurSuffix decides whether the currency sign follows the number (just before the
            // code) or leads it.
            hBalance.text = Lang.T(CurSuffix ? big + smallRich + " <size=" + RichSize(5.0f) + ">" + CurSigns[curIdx] + "</size>" + code
                                        : CurSigns[curIdx] + big + smallRich + code);
            // today's swing, in dollars AND percent
            float delta = 0;
            foreach (Coin c in coins) {
                // Unowned coins and series with fewer than two points add nothing to today's
                // swing.
                if (c.Owned <= 0f || c.Pts.Count < 2) continue;
                // The reference price is Pts24H points back from the latest point, and shorter
                // series fall back to the first point; for example, 10 points with Pts24H of 20
                // give index max(0, -11) = 0.
                float old = c.Pts[Mathf.Max(0, c.Pts.Count - 1 - Pts24H)];
                delta += c.Owned * (c.Price - old);
            }
            // Holdings worth a cent or less show the card balance line instead of a change figure.
            if (hv > 0.01f) {
                // start estimates the holdings value before today's move, and the 0.01 floor
                // avoids a zero or negative divisor. For example, hv 110 with delta 10 gives start
                // 100 and a ratio of 0.1, which is scaled by MaxTemp before Pct formats it.
                float start = Mathf.Max(0.01f, hv - delta);
                Color cc = delta >= 0 ? cUp : cDown;
                hChange.text = Lang.T("<color=" + Hex(cc) + ">" + Pct(delta / start * MaxTemp, "0.0") + "</color>  <color=#3A4766>|</color>  <color=" + Hex(cc) + ">" + SignedMoney(delta) + "</color>  <color=" + Hex(cDim) + ">today</color>");
            }
            else hChange.text = Lang.T("<color=" + Hex(cDim) + ">card " + Mon(bal.ToString("N2", Inv)) + "  ·  no coins yet</color>");

            // biggest holdings on the left
            var order = new List<int>();
            // order lists owned coins worth at least 0.005, and the sort compares b to a so it
            // runs from largest value to smallest.
            for (int i = 0; i < coins.Count; i++)
                if (coins[i].Owned > 0f && coins[i].Owned * coins[i].Price >= 0.005f) order.Add(i);
            order.Sort((a, b) => (coins[b].Owned * coins[b].Price).CompareTo(coins[a].Owned * coins[a].Price));
            // The coin count is appended only past three holdings, which is the number of rows
            // shown.
            hCoinsTotal.text = Lang.T(order.Count > 0
                ? (Mon(hv.ToString("N2", Inv)) + (order.Count > 3 ? "  ·  " + order.Count + " coins" : ""))
                : "");
            hNoCoins.gameObject.SetActive(order.Count == 0);
            for (int i = 0; i < hHold.Length; i++) {
                var r = hHold[i];
                bool on = i < order.Count;
                r.root.SetActive(on);
                r.coin = on ? order[i] : -1;
                if (!on) continue;
                var c = coins[order[i]];
                float val = c.Owned * c.Price;
                r.icon.color = c.Accent;
                r.letter.text = Lang.T(c.Symbol.Substring(0, 1));
                r.sym.text = Lang.T(c.Symbol);
                r.val.text = Lang.T(Mon(val.ToString("N2", Inv)));
                // frac is the coin's share of holdings, and the fill's right anchor becomes 0.28 +
                // 0.5·max(0.02, frac). A 50% share reaches 0.53, and a tiny share still shows a
                // sliver ending at 0.29.
                float frac = hv > 0f ? Mathf.Clamp01(val / hv) : 0f;
                r.fill.anchorMax = new Vector2(0.28f + 0.5f * Mathf.Max(0.02f, frac), r.fill.anchorMax.y);
            }

            // favourites (or popular coins until the player builds a list) with a price line each
            favOrder.Clear();
            // With homeMine set and something held, the right-hand list shows every holding in
            // value order.
            if (homeMine && order.Count > 0) {
                favOrder.AddRange(order); // "My coins" - everything you hold
                hFavTitle.text = Lang.T("My coins");
            } else {
                // Favourites are added first, in coins order. A list that already has entries
                // keeps the Favourites title even when it is padded afterwards.
                for (int i = 0; i < coins.Count; i++) if (IsFav(coins[i].Symbol)) favOrder.Add(i);
                bool custom = favOrder.Count > 0;
                hFavTitle.text = Lang.T(custom ? "Favourites" : "Popular coins");
                // Padding appends non-stable coins not yet listed until FavRows entries exist; a
                // favourite list already at or past FavRows gets no padding and scrolls instead.
                for (int i = 0; i < coins.Count && favOrder.Count < FavRows; i++) if (!favOrder.Contains(i) && !coins[i].Stable) favOrder.Add(i);
            }
            // The clamp keeps the visible window inside the list: with N entries favScroll ranges
            // over 0..N-FavRows, and it is 0 when the list fits.
            favScroll = Mathf.Clamp(favScroll, 0, Mathf.Max(0, favOrder.Count - FavRows));
            for (int i = 0; i < FavRows; i++) {
                var r = hFav[i];
                int at = favScroll + i;
                bool on = at < favOrder.Count;
                r.root.SetActive(on);
                r.coin = on ? favOrder[at] : -1;
                if (!on) continue;
                var c = coins[favOrder[at]];
                r.icon.color = c.Accent;
                r.letter.text = Lang.T(c.Symbol.Substring(0, 1));
                r.name.text = Lang.T(c.Name);
                r.sym.text = Lang.T(c.Symbol);
                r.price.text = Lang.T(Mon(FmtPrice(c.Price)));
                float ch = c.ChangePct(Pts24H);
                r.chg.text = Lang.T(Pct(ch, "0.0"));
                r.chg.color = ch >= 0 ? cUp : cDown;
                // FillSeries writes the 24h window into the row's buffer, which becomes the
                // sparkline's points before its mesh is marked dirty.
                if (sparkDirty) { FillSeries(c, Pts24H, r.buf, r.buf.Length); r.spark.Pts = r.buf; r.spark.Count = r.buf.Length; r.spark.LineColor = cSpark; r.spark.SetVerticesDirty(); }
            }
        }


        // ======================================================
        //  BUILD - COIN CHART (page 0)
        // ======================================================
        void BuildCoinPage() {
            // The coin page is kept in pageDash, the page reached through ShowPage(PDash).
            pageDash = NewRT("PageCoin", scr, 0f, 0f, 1f, 1f).gameObject;
            var T = pageDash.transform;

            // ---- header: back, icon, name, price -----
            var back = NewIcon("Back", T, AnchorX(30), AnchorY(28), AnchorX(MeetSeeRange), AnchorY(RestartTemp), Gfx.Circle, cPanel2);
            back.raycastTarget = true;
            var bb = back.gameObject.AddComponent<Button>();
            Style(bb, back);
            // Back returns to the previous page, but goes home when there is no previous page or
            // it is this page, which would otherwise loop back here.
            Wire(bb, () => ShowPage(prevPage >= 0 && prevPage != PDash ? prevPage : PHome));
            NewIcon("Arrow", back.transform, 0.3f, 0.28f, 0.66f, DeskD, Gfx.TriLeft, cDim);
            ctIcon = CoinDot("CIcon", T, AnchorX(84), AnchorY(RoomTemp), AnchorX(128), AnchorY(MeetSeeRange), out ctLetter, 2.0f);
            ctName = NewText("CName", T, AnchorX(142), AnchorY(24), AnchorX(600), AnchorY(52), "", 2.8f, cText); ctName.fontStyle = FontStyle.Bold;
            ctTicker = NewText("CTicker", T, AnchorX(142), AnchorY(52), AnchorX(600), AnchorY(74), "", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            // The star toggles the favourite state of whichever coin is selected at click time,
            // not when the page is built.
            var starBtn = NewIconBtn("CStar", T, AnchorX(860), AnchorY(28), AnchorX(904), AnchorY(MeetSeeRange), Gfx.Star, cDim, cPanel2, () => ToggleFav(coins[sel].Symbol));
            ctStarImg = starBtn.transform.GetChild(0).GetComponent<Image>();
            ctPrice = NewText("CPrice", T, AnchorX(30), AnchorY(84), AnchorX(904), AnchorY(156), "", 6.0f, cText, TextAnchor.MiddleLeft, false);
            ctPrice.supportRichText = true;

            // ---- time on the left, chart style on the right -----
            string[] rg = { "1H", "24H", "7D", "ALL" };
            for (int ri = 0; ri < 4; ri++) {
                // idx is copied for the same closure reason as slot on the home rows, and each
                // range button keeps its image in rangeImg by index.
                int idx = ri;
                float bx = ByteLogMax + ri * 62;
                var bnr = NewBtn("Range" + ri, T, AnchorX(bx), AnchorY(162), AnchorX(bx + 54), AnchorY(194), cPanel2, rg[ri], 1.9f, cText, () => SetRange(idx), 0.85f);
                rangeImg[ri] = bnr.image;
            }
            // LIVE resets viewOffset to 0 and sets both chartDirty and forceRefresh.
            var liveBtn = NewBtn("Live", T, AnchorX(282), AnchorY(162), AnchorX(346), AnchorY(194), cAccentSoft, "LIVE", 1.8f, cText, () => { viewOffset = 0; chartDirty = true; forceRefresh = true; }, 0.85f);
            liveImg = liveBtn.image;
            // Zoom's second argument is 1 while viewOffset is 0 (the live edge) and 0.5 once the
            // view is scrolled back.
            NewBtn("ZoomOut", T, AnchorX(460), AnchorY(162), AnchorX(500), AnchorY(194), cPanel2, "-", 2.4f, cDim, () => Zoom(1.6f, viewOffset == 0 ? 1f : 0.5f), 0.85f);
            NewBtn("ZoomIn", T, AnchorX(506), AnchorY(162), AnchorX(546), AnchorY(194), cPanel2, "+", 2.4f, cDim, () => Zoom(ScrW, viewOffset == 0 ? 1f : 0.5f), 0.85f);
            // line/candles toggle, right above the axis labels
            NewImage("StyleBg", T, AnchorX(560), AnchorY(160), AnchorX(680), AnchorY(196), cPanel2, true);
            var lnBtn = NewBtn("StyleLine", T, AnchorX(563), AnchorY(163), AnchorX(619), AnchorY(193), new Color(0, 0, 0, 0), "Line", 1.9f, cText, () => SetCandleMode(false), 0.9f);
            var csBtn = NewBtn("StyleCandles", T, AnchorX(621), AnchorY(163), AnchorX(677), AnchorY(193), new Color(0, 0, 0, 0), "Bars", 1.9f, cText, () => SetCandleMode(true), 0.9f);
            styleImg[0] = lnBtn.image; styleImg[1] = csBtn.image;

            // ---- chart ----
            chartBg = NewImage("ChartBg", T, AnchorX(30), AnchorY(210), AnchorX(904), AnchorY(600), cPanel2, true);
            // Plot insets the chart background horizontally from 0.014 to 0.992, and the x labels
            // below reuse these two numbers so they line up.
            var plot = NewImage("Plot", chartBg.transform, 0.014f, TopT, 0.992f, 0.965f, new Color(0, 0, 0, 0), false);
            chartZone = AddZone(plot.gameObject); // the drag layer for the chart (above labels and line)
            var pt = plot.transform;
            var lRT = NewRT("Line", pt, 0, 0, 1, 1);
            // AutoRange is off for the main line, unlike the sparklines, so its range is not taken
            // from the data automatically.
            line = LineGraphic.Make(lRT.gameObject); line.raycastTarget = false; line.ShowGrid = true; line.ShowAxis = true; line.AutoRange = false;
            line.Thin = Mathf.Max(1f, U * 0.32f);
            line.FillAlpha = 0.18f;
            var cRT = NewRT("Candles", pt, 0, 0, 1, 1);
            candleChart = ChartGraphic.Make(cRT.gameObject); candleChart.raycastTarget = false;
            candleChart.Thin = Mathf.Max(1f, U * 0.24f);
            candleChart.Up = cUp; candleChart.Down = cDown;
            // The candles copy the line's AxisFrac so both leave the same right-hand strip. ax is
            // where that strip begins, and the y labels, the price tag and the hover tag all sit
            // in it.
            candleChart.AxisFrac = line.AxisFrac;
            float ax = 1f - line.AxisFrac;
            for (int i = 0; i < 5; i++) yLabels[i] = NewText("Y" + i, pt, ax + 0.004f, 0.4f, 0.996f, 0.46f, "", 1.8f, cNavDim, TextAnchor.MiddleCenter, false);
            tagImg = NewImage("Tag", pt, ax + 0.003f, 0.40f, 0.998f, 0.46f, cUp, true);
            tagRT = Compat.RT(tagImg.transform);
            tagText = NewText("TagText", tagImg.transform, 0.03f, 0f, 0.97f, 1f, "", 1.8f, new Color(0.03f, 0.03f, 0.05f, 1f), TextAnchor.MiddleCenter);
            Color wash = new Color(1f, 1f, 1f, 0.35f);
            crossV = NewImage("CrossV", pt, 0f, 0f, 0f, 1f, wash, false).rectTransform;
            // The horizontal crosshair ends at ax so it does not run across the axis labels.
            crossH = NewImage("CrossH", pt, 0f, 0f, ax, 0f, wash, false).rectTransform;
            crossDot = NewIcon("CrossDot", pt, 0f, 0f, 0f, 0f, Gfx.Circle, Color.white).rectTransform;
            hoverTagImg = NewImage("HoverTag", pt, ax + 0.003f, 0.40f, 0.998f, 0.46f, new Color(0.88f, 0.9f, 0.95f, 1f), true);
            hoverTagRT = Compat.RT(hoverTagImg.transform);
            hoverTagText = NewText("HoverTagText", hoverTagImg.transform, 0.03f, 0f, 0.97f, 1f, "", 1.8f, new Color(0.03f, 0.03f, 0.05f, 1f), TextAnchor.MiddleCenter);
            var tipImg = NewImage("Tip", pt, DefPhotoLift, 0.62f, SlideOut, 0.96f, new Color(0.137f, 0.149f, 0.18f, 0.97f), true);
            tipRT = Compat.RT(tipImg.transform);
            tipL1 = NewText("TipL1", tipImg.transform, 0.06f, 0.04f, 0.94f, 0.40f, "", 2.3f, cText);
            tipL2 = NewText("TipL2", tipImg.transform, 0.06f, 0.38f, 0.94f, 0.68f, "", 1.8f, cDim, TextAnchor.MiddleLeft, false);
            tipL3 = NewText("TipL3", tipImg.transform, 0.06f, 0.66f, 0.94f, 0.96f, "", 1.8f, cDim, TextAnchor.MiddleLeft, false);
            // The crosshair, the hover tag and the tooltip start hidden.
            SetHoverVisible(false);

            // These lines convert the plot's inset edges into screen anchors, at 0.014 and 0.992
            // of the chart background's width.
            float plX0 = AnchorX(30) + 0.014f * (AnchorX(904) - AnchorX(30)), plX1 = AnchorX(30) + 0.992f * (AnchorX(904) - AnchorX(30));
            for (int i = 0; i < 5; i++) {
                // Five labels are spread over the plotted part only (fraction ax) at steps of i/4,
                // each one 0.1 wide and centred on xx.
                float xx = plX0 + (plX1 - plX0) * ax * i / 4f;
                xLabels[i] = NewText("X" + i, T, xx - 0.05f, AnchorY(600), xx + 0.05f, AnchorY(622), "", 1.8f, cNavDim, TextAnchor.MiddleCenter, false);
            }
            // The end labels are aligned inward, and the first is pinned to start at plX0, so
            // neither overhangs the plot.
            xLabels[0].alignment = TextAnchor.MiddleLeft; xLabels[0].rectTransform.anchorMin = new Vector2(plX0, xLabels[0].rectTransform.anchorMin.y);
            xLabels[4].alignment = TextAnchor.MiddleRight;
            cStats = NewText("Stats", T, AnchorX(30), AnchorY(628), AnchorX(904), AnchorY(656), "", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            cStats.supportRichText = true;

            // ---- right: trade panel ----
            NewImage("TradePanel", T, AnchorX(980), AnchorY(24), AnchorX(1430), AnchorY(696), cPanel2, true);
            NewText("OwnL", T, AnchorX(1002), AnchorY(44), AnchorX(1210), AnchorY(66), "You own", 2.0f, cDim);
            ownedTxt = NewText("Own", T, AnchorX(1002), AnchorY(66), AnchorX(1240), AnchorY(102), "", 2.9f, cText, TextAnchor.MiddleLeft, false);
            NewText("CardL", T, AnchorX(1240), AnchorY(44), AnchorX(1408), AnchorY(66), "Card", 2.0f, cDim, TextAnchor.MiddleRight);
            balTxt = NewText("Card", T, AnchorX(1240), AnchorY(66), AnchorX(1408), AnchorY(102), "", 2.9f, cText, TextAnchor.MiddleRight, false);
            NewImage("Sep", T, AnchorX(1002), AnchorY(120), AnchorX(1408), AnchorY(121.5f), new Color(1, 1, 1, 0.07f), false);

            NewText("AmtL", T, AnchorX(1008), AnchorY(144), AnchorX(1200), AnchorY(172), "Amount", 2.0f, cDim);
            NewImage("ModeBg", T, AnchorX(1232), AnchorY(142), AnchorX(1408), AnchorY(174), cPanel, true);
            // The mode buttons set buyMode (Card true, Mine false) and then forceRefresh;
            // modeOwnLabel keeps a reference to the Mine label's text.
            var buyM = NewBtn("ModeCard", T, AnchorX(1235), AnchorY(145), AnchorX(1318), AnchorY(171), new Color(0, 0, 0, 0), "Card", 1.8f, cText, () => { buyMode = true; forceRefresh = true; }, 0.9f);
            var sellM = NewBtn("ModeOwn", T, AnchorX(1322), AnchorY(145), AnchorX(1405), AnchorY(171), new Color(0, 0, 0, 0), "Mine", 1.8f, cText, () => { buyMode = false; forceRefresh = true; }, 0.9f);
            sideBuyImg = buyM.image; sideSellImg = sellM.image; modeOwnLabel = sellM.transform.GetChild(0).GetComponent<Text>();

            var minus = NewIcon("Minus", T, AnchorX(1008), AnchorY(188), AnchorX(1052), AnchorY(232), Gfx.Circle, cPanel);
            minus.raycastTarget = true;
            var bm = minus.gameObject.AddComponent<Button>();
            Style(bm, minus);
            Wire(bm, () => StepQty(-1));
            NewText("M", minus.transform, 0, 0, 1, 1, "-", 2.8f, cText, TextAnchor.MiddleCenter);
            // Edits go to OnQtyChanged, and the background is made transparent so only the number
            // shows between the minus and plus circles.
            qtyField = NewInput("Qty", T, AnchorX(1060), AnchorY(180), AnchorX(1370), AnchorY(222), "0", true, OnQtyChanged);
            qtyField.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            qtyField.textComponent.alignment = TextAnchor.MiddleCenter;
            qtyField.textComponent.fontSize = RichSize(3.4f);
            // Best fit is off and overflow is allowed on both axes, which keeps the font at a
            // fixed large size; long numbers spill out instead of shrinking or wrapping.
            qtyField.textComponent.resizeTextForBestFit = false;
            qtyField.textComponent.verticalOverflow = VerticalWrapMode.Overflow;
            qtyField.textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;
            qtyField.textComponent.color = Color.white;
            // The placeholder gets the same size and alignment, so switching between it and typed
            // text does not shift the layout.
            var qph = Compat.As<Text>(qtyField.placeholder);
            qph.alignment = TextAnchor.MiddleCenter;
            qph.fontSize = RichSize(3.4f);
            qph.resizeTextForBestFit = false;
            qph.verticalOverflow = VerticalWrapMode.Overflow;
            var pls = NewIcon("Plus", T, AnchorX(1376), AnchorY(188), AnchorX(1420), AnchorY(232), Gfx.Circle, cPanel);
            pls.raycastTarget = true;
            var bp = pls.gameObject.AddComponent<Button>();
            Style(bp, pls);
            Wire(bp, () => StepQty(1));
            NewText("P", pls.transform, 0, 0, 1, 1, "+", 2.8f, cText, TextAnchor.MiddleCenter);
            totalTxt = NewText("Worth", T, AnchorX(1060), AnchorY(222), AnchorX(1370), AnchorY(246), "", 1.9f, cDim, TextAnchor.MiddleCenter, false);
            float[] fracs = { SewerChance, 0.50f, DeskH, 1.0f };
            string[] pctLabels = { "25%", "50%", "75%", "MAX" };
            // Each percentage button passes its entry from fracs to SetQtyPercent, and frac is a
            // local per iteration so each lambda keeps its own value.
            for (int i = 0; i < 4; i++) {
                float frac = fracs[i];
                float px = 1008 + i * 104;
                NewBtn("Pct" + i, T, AnchorX(px), AnchorY(258), AnchorX(px + 96), AnchorY(288), cPanel, pctLabels[i], 1.8f, new Color(0.67f, 0.7f, 0.78f, 1), () => SetQtyPercent(frac), 0.85f);
            }
            // Buy and Sell read coins[sel] and qty at click time, so they follow later changes to
            // the selection and the quantity.
            RoundAct(T, 1100, 324, 84, "+", null, "Buy", () => ExecuteTrade(coins[sel], qty, true));
            RoundAct(T, 1305, 324, 84, "-", null, "Sell", () => ExecuteTrade(coins[sel], qty, false));
            actionLabel = NewText("Status", T, AnchorX(1002), AnchorY(474), AnchorX(1408), AnchorY(504), "", 1.9f, cDim, TextAnchor.MiddleCenter, false);
            actionLabel.supportRichText = true;
            // Both the status line and the worth box enable rich text so that markup written into
            // them renders.
            cWorth = NewText("Worth2", T, AnchorX(1002), AnchorY(560), AnchorX(1408), AnchorY(660), "", 1.9f, cDim, TextAnchor.MiddleCenter, false);
            cWorth.supportRichText = true;
        }
    }
}
