/*
 * Turns user input into changes to the crypto app's shared view and trading state, then redraws
 * the screens from that state. Input handlers select a coin, sort, change the chart range, zoom,
 * pan or edit quantities; they set fields such as sel, viewSpan, viewOffset, qty and mQty and
 * raise the forceRefresh, chartDirty and sparkDirty flags. ExecuteTrade moves money through
 * AddBalance before it changes holdings and appends the trade to a capped history. Each frame,
 * UpdateUi reads scroll and drag from the pointer zones and calls RefreshAll when forced or when
 * its timer runs out. It rebuilds the chart only on the dashboard while chartDirty is set, then
 * counts down the fade, flash, toast and confirm timers and updates the hover crosshair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        private void SelectCoin(int i)
        {
            // An out-of-range index is ignored. Picking the coin that is already selected still
            // snaps the chart back to the newest data.
            if (i < 0 || i >= coins.Count) return;
            if (i != sel)
            {
                // Sharp switch: the incoming coin's line fades in instead of appearing instantly.
                chartFade = 1f;
                // The market quantity is in units of the previous coin, so it is cleared, together
                // with its text field, when the coin changes.
                mQty = 0f;
                if (mQtyField != null) mQtyField.SetTextWithoutNotify("");
            }
            sel = i;
            viewOffset = 0;
            lastShownPrice = coins[sel].Price;
            flash = 0f;
            forceRefresh = true; chartDirty = true; sparkDirty = true;
        }

        private void SetSort(int key)
        {
            // Clicking the active column flips the direction. A new column starts ascending for
            // key 0 (name) and descending for every other key.
            if (sortKey == key) sortDesc = !sortDesc;
            else { sortKey = key; sortDesc = key != 0; }
            marketScroll = 0;
            forceRefresh = true; sparkDirty = true;
        }

        private void SetRange(int idx)
        {
            rangeSel = idx;
            // Indices 0 to 2 pick fixed point counts. Any other index means the whole history,
            // because int.MaxValue is later clamped to total - 1.
            viewSpan = idx == 0 ? Pts1H : idx == 1 ? Pts24H : idx == 2 ? Pts7D : int.MaxValue;
            viewOffset = 0;
            forceRefresh = true; chartDirty = true; chartFade = 1f;
            // Saving is skipped until the UI exists, so a call made during setup does not write
            // settings.
            if (uiBuilt) SaveSettings();
        }

        private void SetCandleMode(bool on)
        {
            candleMode = on;
            SaveSettings();
            forceRefresh = true; chartDirty = true; chartFade = 1f;
        }

        /// <summary>
        /// Zooms around a fraction of the plot width, where anchor 1 is the right (newest) edge and
        /// 0 the left edge. viewOffset counts points back from the newest sample. Example: span
        /// 100, start 0, anchor 0.5 gives anchorAbs 50; factor 0.8 gives newSpan 80 and newStart 50
        /// - 0.5*80 = 10, so the point under the cursor stays put.
        /// </summary>
        private void Zoom(float factor, float anchor)
        {
            int total = coins[sel].Pts.Count;
            if (total < ByteLogMax) return;
            int span = Mathf.Clamp(viewSpan, MeetLeadMin, total - 1);
            int start = Mathf.Clamp(viewOffset, 0, total - 1 - span);
            float anchorAbs = start + (1f - anchor) * span;
            int newSpan = Mathf.Clamp(Mathf.RoundToInt(span * factor), MeetLeadMin, total - 1);
            int newStart = Mathf.RoundToInt(anchorAbs - (1f - anchor) * newSpan);
            // Tracked right edge stays tracked when zooming.
            if (start == 0 && anchor >= 0.97f) newStart = 0;
            viewSpan = newSpan;
            viewOffset = Mathf.Clamp(newStart, 0, total - 1 - newSpan);
            // A manual zoom no longer matches a preset range button, so no button stays
            // highlighted.
            rangeSel = -1;
            forceRefresh = true; chartDirty = true;
        }

        private void Pan(float points)
        {
            int total = coins[sel].Pts.Count;
            int span = Mathf.Clamp(viewSpan, MeetLeadMin, total - 1);
            // Accumulate fractional movement so nothing is lost at deep zoom.
            panRemainder += points;
            // The cast truncates toward zero, so -0.4 stays in the remainder just as +0.4 does. A
            // positive value moves the view back in time.
            int whole = (int)panRemainder;
            if (whole == 0) return;
            // Example: two calls of 0.6 give a remainder of 1.2, one whole point is applied, and
            // 0.2 is carried forward.
            panRemainder -= whole;
            int before = viewOffset;
            viewOffset = Mathf.Clamp(viewOffset + whole, 0, total - 1 - span);
            if (viewOffset != before)
            {
                // An "all history" span is pinned to its clamped value so that later clamps keep
                // the panned window the same width.
                if (viewSpan == int.MaxValue) viewSpan = span;
                rangeSel = -1;
                chartDirty = true; forceRefresh = true;
            }
        }

        private bool IsFav(string sym) { return favs.Contains(sym); }
        private void ToggleFav(string sym)
        {
            if (favs.Contains(sym)) favs.Remove(sym); else favs.Add(sym);
            SaveSettings();
            forceRefresh = true; sparkDirty = true;
        }

        private void Toast(string msg, Color col)
        {
            if (toastBg == null) return;
            // The message goes through Lang.T before it is shown. UpdateUi hides the toast once
            // toastTimer runs out.
            toastText.text = Lang.T(msg);
            toastText.color = col;
            toastBg.gameObject.SetActive(true);
            toastTimer = 3f;
        }

        /// <summary>
        /// Examples: "1,5" gives 1.5, "-2" gives 0, and text that does not parse gives 0, so
        /// callers never receive a negative, infinite or NaN quantity.
        /// </summary>
        private static float ParseQty(string s)
        {
            // Tolerant parse: commas read as dots; only a finite non-negative quantity is kept.
            string t = (s ?? "").Replace(',', '.');
            float v;
            if (float.TryParse(t, NumberStyles.Float, Inv, out v)
                && v >= 0f && !float.IsInfinity(v) && !float.IsNaN(v))
                return v;
            return 0f;
        }

        private void OnQtyChanged(string s)
        {
            qty = ParseQty(s);
            forceRefresh = true;
        }

        // Same as OnQtyChanged but drives the Market trade panel, which keeps its own quantity.
        private void OnMQtyChanged(string s)
        {
            mQty = ParseQty(s);
            forceRefresh = true;
        }

        private void SetQty(float v)
        {
            qty = Mathf.Max(0f, v);
            // SetTextWithoutNotify keeps the field from firing OnQtyChanged and parsing the
            // formatted text back into qty.
            if (qtyField != null) qtyField.SetTextWithoutNotify(qty > 0f ? FmtQtyInput(qty) : "");
            forceRefresh = true;
        }

        private void StepQty(int dir)
        {
            float price = coins[sel].Price;
            // The step is a power of ten taken from MaxTemp / price, so a cheaper coin gets a
            // larger step. The result is rounded to a multiple of that step, and SetQty keeps it
            // from going below zero.
            float scale = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(MaxTemp / price)));
            SetQty(Mathf.Round((qty + dir * scale) / scale) * scale);
        }

        private float MaxBuyUnits(Coin c)
        {
            // The balance is rounded down to a multiple of 1/MaxTemp and then shaved by 0.99999,
            // so units * price rounded by Round2 does not exceed the card balance.
            return Mathf.Floor(GetBalance() * MaxTemp) / MaxTemp / c.Price * 0.99999f;
        }

        private void SetQtyPercent(float pct)
        {
            Coin c = coins[sel];
            // In buy mode the percent is taken from the most that can be bought; in sell mode it
            // is taken from the holding.
            SetQty((buyMode ? MaxBuyUnits(c) : c.Owned) * pct);
        }

        private void MarketMax()
        {
            Coin c = coins[sel];
            // If the coin is held, the field is filled with the whole holding (a sell-all amount);
            // otherwise it gets the most that can be bought.
            mQty = c.Owned > 0f ? c.Owned : MaxBuyUnits(c);
            if (mQtyField != null) mQtyField.SetTextWithoutNotify(mQty > 0f ? FmtQtyInput(mQty) : "");
            forceRefresh = true;
        }

        private void DoTrade()
        {
            ExecuteTrade(coins[sel], qty, buyMode);
        }

        private void MarketTrade(bool buy)
        {
            ExecuteTrade(coins[sel], mQty, buy);
        }

        /// <summary>
        /// Returns false and shows a toast on every rejected case. Holdings and cost basis change
        /// only after AddBalance has succeeded, so a failed balance update leaves the coin
        /// untouched.
        /// </summary>
        private bool ExecuteTrade(Coin c, float units, bool buy)
        {
            if (!sessionLoaded) return false;
            if (units <= 0f) { Toast("Enter an amount first", cDown); return false; }

            if (buy)
            {
                // Cost is rounded to cents. The 0.004 tolerance lets a total that only exceeds the
                // balance by rounding still go through.
                float total = Round2(units * c.Price);
                if (total < 0.01f) { Toast("Amount is too small", cDown); return false; }
                if (total > GetBalance() + 0.004f)
                {
                    Toast("Not enough card balance (need " + Mon(total.ToString("N2", Inv)) + ")", cDown);
                    return false;
                }
                if (!AddBalance(-total, "Bought " + c.Symbol)) { Toast("Transaction failed", cDown); return false; }
                c.Owned += units;
                c.Invested += total;
                NoteCryptoBuy(total);
                AddHistory("BUY", c.Symbol, units, c.Price, total);
                Toast("Bought " + FmtQty(units) + " " + c.Symbol + " for " + Mon(total.ToString("N2", Inv)), cUp);
            }
            else
            {
                if (c.Owned <= 0f) { Toast("You do not own any " + c.Symbol, cDown); return false; }
                // Selling over what you own is not allowed.
                if (units > c.Owned * 1.00001f + 0.000000000001f)
                {
                    Toast("You only own " + FmtQty(c.Owned) + " " + c.Symbol, cDown);
                    return false;
                }
                units = Mathf.Min(units, c.Owned);
                float total = Round2(units * c.Price);
                if (total < 0.01f) { Toast("Amount is too small", cDown); return false; }
                if (!AddBalance(total, "Sold " + c.Symbol)) { Toast("Transaction failed", cDown); return false; }
                // Cost basis is removed in proportion to the share sold. Example: owning 2 with
                // 100 invested, selling 0.5 at price 80 gives total 40, soldFrac 0.25 and costPart
                // 25; realized rises by 15, Invested becomes 75 and Owned becomes 1.5.
                float soldFrac = Mathf.Clamp01(units / c.Owned);
                float costPart = c.Invested * soldFrac;
                realized += total - costPart;
                c.Invested = Mathf.Max(0f, c.Invested - costPart);
                c.Owned -= units;
                // Leftover dust worth less than 0.0001 is cleared along with its cost basis, so
                // the coin no longer counts as held.
                if (c.Owned < c.Price * 0f + 0.000000000001f || c.Owned * c.Price < 0.0001f)
                {
                    c.Owned = 0f; c.Invested = 0f;
                }
                AddHistory("SELL", c.Symbol, units, c.Price, total);
                Toast("Sold " + FmtQty(units) + " " + c.Symbol + " for " + Mon(total.ToString("N2", Inv)), cUp);
            }
            forceRefresh = true;
            return true;
        }

        private void AddHistory(string kind, string sym, float units, float price, float total)
        {
            TradeRecord r = new TradeRecord();
            r.Time = GameStamp();
            r.Kind = kind; r.Symbol = sym; r.Units = units; r.Price = price; r.Total = total;
            history.Add(r);
            // The history keeps the newest 300 trades, dropping the oldest entry first.
            if (history.Count > 300) history.RemoveAt(0);
        }

        // Regenerate price history for all coins. Two taps within 3 s confirms.
        private void ResetMarket()
        {
            // The first call only arms a 3 s window; UpdateUi counts resetArm down and refreshes
            // the button when it lapses. A second call inside the window performs the reset.
            if (resetArm <= 0f) { resetArm = 3f; forceRefresh = true; return; }
            resetArm = 0f;
            // Old values, so the current price can be carried over to the new history instead
            // of the market jumping to an unrelated price when the reset lands.
            List<float> oldPrice = new List<float>();
            foreach (Coin c in coins) oldPrice.Add(c.Price);
            SeedCoins(coins, MaxPoints);
            // oldPrice is indexed in the same order as coins, so SeedCoins must keep the coin list
            // and its order.
            for (int i = 0; i < coins.Count; i++) ScaleHistory(coins[i], oldPrice[i]);
            news.Clear(); unread = 0; viewOffset = 0;
            lastShownPrice = coins[sel].Price;
            Toast("New price history. Save the game to keep it.", cAccent);
            forceRefresh = true; chartDirty = true; sparkDirty = true;
        }

        // Rescales a coin's whole history so its end (and anchor) land on targetLast.
        private static void ScaleHistory(Coin c, float targetLast)
        {
            if (c.Pts.Count == 0 || targetLast <= 0f) return;
            // Every point is scaled by one factor, so the shape of the history is kept. Example:
            // last point 50 and target 100 give f = 2. An empty history or a non-positive target
            // leaves the coin unchanged.
            float f = targetLast / c.Pts[c.Pts.Count - 1];
            for (int i = 0; i < c.Pts.Count; i++) c.Pts[i] *= f;
            if (!c.Stable) c.Anchor *= f;
        }

        // Scroll amount for a zone this frame: event-style scrolling beats polling.
        // Polling is only a delta sign, never magnitude.
        private float Wheel(PointerZone z)
        {
            // When the pointer is outside the zone, any pending scroll is still drained so it
            // cannot fire later when the pointer enters.
            if (z == null || !z.Inside) { if (z != null) z.TakeScroll(); return 0f; }
            float ev = z.TakeScroll();
            if (z.GotScrollEvent) return ev;
            float poll = 0f;
            try { poll = Input.mouseScrollDelta.y; } catch { }
            return Mathf.Abs(poll) > 0.01f ? Mathf.Sign(poll) : 0f;
        }

        private void UpdateUi(float dt)
        {
            if (!uiBuilt) return;

            if (!newsOpen)
            {
                if (page == PDash)
                {
                    float stripWheel = Wheel(stripZone);
                    // A positive wheel value (scrolling up) moves the list toward its start.
                    if (stripWheel != 0f) { stripScroll += stripWheel > 0f ? -1 : 1; sparkDirty = true; forceRefresh = true; }
                    float chartWheel = Wheel(chartZone);
                    if (chartWheel != 0f)
                    {
                        float plotFrac = 1f - line.AxisFrac;
                        // FracX is measured across the whole zone, including the axis column, so
                        // it is rescaled to the plot width. Without a pointer position the zoom
                        // anchors at the newest edge. Wheel up zooms in by 0.8 and wheel down
                        // zooms out by 1.25.
                        float anc = chartZone.FracX >= 0f ? Mathf.Clamp01(chartZone.FracX / plotFrac) : 1f;
                        Zoom(chartWheel > 0f ? 0.8f : 1.25f, anc);
                    }
                    float drag = chartZone.TakeDragX();
                    if (Mathf.Abs(drag) > 0.0001f)
                    {
                        int span = Mathf.Clamp(viewSpan, MeetLeadMin, Mathf.Max(21, coins[sel].Pts.Count - 1));
                        float w = chartZone.Width * (1f - line.AxisFrac);
                        // Pixels are turned into data points using the points-per-pixel of the
                        // current span, so the chart moves with the cursor at any zoom.
                        if (w > 1f) Pan(drag / w * span); // grab-the-chart feel
                    }
                }
                else if (page == PHome)
                {
                    float fw = Wheel(favZone);
                    if (fw != 0f) { favScroll += fw > 0f ? -1 : 1; forceRefresh = true; sparkDirty = true; }
                }
                else if (page == PMarket)
                {
                    float ww = Wheel(marketZone);
                    // The market table scrolls two rows per wheel step; RefreshShown clamps the
                    // result.
                    if (ww != 0f) { marketScroll += ww > 0f ? -2 : 2; forceRefresh = true; sparkDirty = true; }
                }
                else if (page == PHist)
                {
                    float ww = Wheel(histZone);
                    if (ww != 0f) { histScroll += ww > 0f ? -1 : 1; forceRefresh = true; }
                }
                else if (page == PPort)
                {
                    float ww = Wheel(portZone);
                    if (ww != 0f) { portScroll += ww > 0f ? -1 : 1; forceRefresh = true; }
                }
            }

            uiTimer += dt;
            // A full refresh runs at once when forced; otherwise it runs each time uiTimer passes
            // SewerChance.
            if (forceRefresh || uiTimer >= SewerChance)
            {
                uiTimer = 0f;
                forceRefresh = false;
                RefreshAll();
            }

            // Chart rebuilds wait for the dashboard, so chartDirty set on another page is kept
            // until the user returns there.
            if (chartDirty && page == PDash)
            {
                chartDirty = false;
                RefreshChart();
                // Resetting lastHoverKey forces UpdateHover to redraw the crosshair against the
                // new view instead of skipping the cached sample.
                lastHoverKey = int.MinValue;
            }

            flash = Mathf.Max(0f, flash - dt);
            if (ctPrice != null)
                ctPrice.color = flash > 0f ? Color.Lerp(cText, flashIsUp ? cUp : cDown, flash / 0.8f) : cText;

            // Sharp-switch chart fade, eased toward the new coin.
            if (chartFade > 0f)
            {
                // The fade runs from 1 to 0 in about 0.29 s at 3.5 per second. Alpha rises from
                // 0.15 to 1 over that time, and only the visible chart type is redrawn.
                chartFade = Mathf.Max(0f, chartFade - dt * 3.5f);
                float ca = 1f - chartFade * 0.85f;
                line.Alpha = ca; candleChart.Alpha = ca;
                if (candleMode) candleChart.SetVerticesDirty(); else line.SetVerticesDirty();
            }

            if (toastTimer > 0f)
            {
                toastTimer -= dt;
                if (toastTimer <= 0f) toastBg.gameObject.SetActive(false);
            }

            if (sellAllArm > 0f)
            {
                sellAllArm -= dt;
                // When a two-tap confirm window expires, a refresh is forced so its armed state
                // stops showing.
                if (sellAllArm <= 0f) forceRefresh = true;
            }
            if (resetArm > 0f)
            {
                resetArm -= dt;
                if (resetArm <= 0f) forceRefresh = true;
            }
            UpdateHover();
        }
        private void SetHoverVisible(bool on)
        {
            crossV.gameObject.SetActive(on);
            crossH.gameObject.SetActive(on);
            crossDot.gameObject.SetActive(on);
            hoverTagRT.gameObject.SetActive(on);
            tipRT.gameObject.SetActive(on);
        }

        /// <summary>
        /// lastHoverKey caches the sample under the cursor, so unchanged frames return early.
        /// int.MinValue + 1 marks the hidden state, so the crosshair objects are switched off only
        /// once.
        /// </summary>
        private void UpdateHover()
        {
            if (page != PDash || newsOpen || vN < 2 || chartZone == null || !chartZone.Inside || chartZone.FracX < 0f)
            {
                if (lastHoverKey != int.MinValue + 1) { SetHoverVisible(false); lastHoverKey = int.MinValue + 1; }
                return;
            }
            float plotFrac = 1f - line.AxisFrac;
            float fx = chartZone.FracX / plotFrac;
            // A value above 1 means the pointer is over the price-axis column to the right of the
            // plot.
            if (fx > 1f)
            {
                if (lastHoverKey != int.MinValue + 1) { SetHoverVisible(false); lastHoverKey = int.MinValue + 1; }
                return;
            }
            fx = Mathf.Clamp01(fx);

            Coin c = coins[sel];
            float basePrice, tPrice;
            int tIdx;
            string l1, l2;
            Color l1col = cText;

            if (!candleMode)
            {
                // Example: vStart 100, vN 61 and fx 0.5 give tIdx 100 + round(30) = 130.
                tIdx = Mathf.Clamp(vStart + Mathf.RoundToInt(fx * (vN - 1)), 0, c.Pts.Count - 1);
                if (tIdx == lastHoverKey) return;
                tPrice = c.Pts[tIdx];
                // x follows the sample that is actually returned, not the raw mouse position.
                fx = (tIdx - vStart) / (float)(vN - 1);
                float basis = c.Pts[vStart];            // fixed start: hovering never changes this
                // The percent is measured against the first visible point, so panning changes it
                // but hovering does not.
                float from = basis > 0f ? (tPrice - basis) / basis * MaxTemp : 0f;
                l1 = Mon(FmtPrice(tPrice));
                l2 = Pct(from, "0.00") + " since view start";
            }
            else
            {
                if (vBuckets <= 0 || viewCandles.Count == 0) return;
                // The hovered candle's key is the last data index in its bucket, using the same
                // integer boundaries as BuildCandles.
                int bucket = Mathf.Clamp(Mathf.FloorToInt(fx * vBuckets), 0, viewCandles.Count - 1);
                tIdx = vStart + (int)(((long)(bucket + 1) * vN) / vBuckets) - 1;
                tIdx = Mathf.Clamp(tIdx, 0, c.Pts.Count - 1);
                if (tIdx == lastHoverKey) return;
                Candle cd = viewCandles[bucket];
                tPrice = cd.C;
                // In candle mode the crosshair snaps to the centre of the candle.
                fx = (bucket + 0.5f) / vBuckets;
                l1 = Mon(FmtPrice(cd.C));
                l1col = cd.C >= cd.O ? cUp : cDown;
                l2 = "High " + FmtPrice(cd.H) + "  Low " + FmtPrice(cd.L);
            }
            lastHoverKey = tIdx;

            int ago = c.Pts.Count - 1 - tIdx;
            string clock = ClockAgo(ago);
            string l3 = (clock != null ? (clock + "  |  " + AgoLong(ago)) : AgoLong(ago));

            float spany = Mathf.Max(vHi - vLo, 1e-12f);
            // Prices map into the 5%–95% band of the plot height, the same mapping RefreshChart
            // uses for the axis labels and the tag.
            float fyHover = 0.05f + (tPrice - vLo) / spany * 0.9f;
            float zoneX = fx * plotFrac;
            float px = Mathf.Max(1f, U * 0.2f);
            Place(crossV, zoneX, 0f, zoneX, 1f);
            crossV.offsetMin = new Vector2(-px * 0.5f, 0f);
            crossV.offsetMax = new Vector2(px * 0.5f, 0f);
            Place(crossH, 0f, fyHover, plotFrac, fyHover);
            crossH.offsetMin = new Vector2(0f, -px * 0.5f);
            crossH.offsetMax = new Vector2(0f, px * 0.5f);
            float d = U * DeskH;
            Place(crossDot, zoneX, fyHover, zoneX, fyHover);
            crossDot.offsetMin = new Vector2(-d, -d);
            crossDot.offsetMax = new Vector2(d, d);

            SetLabelY(hoverTagRT, Mathf.Clamp(fyHover, 0.06f, 0.94f));
            hoverTagText.text = Lang.T(FmtPrice(tPrice));

            float tw = 0.34f, th = 0.33f;
            // The tooltip sits right of the cursor in the left 55% of the plot and left of it
            // otherwise, then is clamped to stay inside the plot. It drops to the bottom when the
            // hovered price is in the upper part.
            float tx = zoneX < plotFrac * 0.55f ? zoneX + 0.02f : zoneX - 0.02f - tw;
            tx = Mathf.Clamp(tx, 0.005f, plotFrac - tw - 0.005f);
            float ty = fyHover > 0.55f ? 0.04f : 0.63f;
            Place(tipRT, tx, ty, tx + tw, ty + th);
            tipL1.text = Lang.T(l1);
            tipL2.text = Lang.T(l2);
            tipL3.text = Lang.T(l3);
            tipL1.color = l1col;

            SetHoverVisible(true);
        }
        /// <summary>
        /// Rebuilds the list of coin indices that pass the favourites filter and the
        /// case-insensitive name/symbol search, then keeps scroll positions within the new list.
        /// </summary>
        private void RefreshShown()
        {
            shown.Clear();
            string q = search.Trim().ToLowerInvariant();
            for (int i = 0; i < coins.Count; i++)
            {
                Coin c = coins[i];
                if (favOnly && !IsFav(c.Symbol)) continue;
                if (q.Length > 0 && !c.Name.ToLowerInvariant().Contains(q) && !c.Symbol.ToLowerInvariant().Contains(q)) continue;
                shown.Add(i);
            }
            // The strip offset is kept between 0 and shown.Count - 3.
            stripScroll = Mathf.Clamp(stripScroll, 0, Mathf.Max(0, shown.Count - 3));
            // Sorted copy for the market table; the dashboard strip stays in catalog order.
            marketOrder.Clear();
            marketOrder.AddRange(shown);
            // Key 3 leaves the table in catalog order. Other keys sort by name, price, 24h change
            // or 7d change; equal values fall back to catalog index so rows keep a stable order.
            if (sortKey != 3)
            {
                // The key and direction are copied into locals before the comparison delegate
                // reads them.
                int key = sortKey;
                bool desc = sortDesc;
                marketOrder.Sort(delegate(int a, int b)
                {
                    int r;
                    if (key == 0) r = string.Compare(coins[a].Name, coins[b].Name, StringComparison.OrdinalIgnoreCase);
                    else if (key == 1) r = coins[a].Price.CompareTo(coins[b].Price);
                    else if (key == 2) r = coins[a].ChangePct(Pts24H).CompareTo(coins[b].ChangePct(Pts24H));
                    else r = coins[a].ChangePct(Pts7D).CompareTo(coins[b].ChangePct(Pts7D));
                    if (desc) r = -r;
                    return r != 0 ? r : a.CompareTo(b);
                });
            }
            marketScroll = Mathf.Clamp(marketScroll, 0, Mathf.Max(0, marketOrder.Count - MarketRows));
        }

        private void RefreshAll()
        {
            // Keep the overlay's actual visibility in step with the flag on every tick.
            if (newsPanel != null && newsPanel.activeSelf != newsOpen) newsPanel.SetActive(newsOpen);
            // A failure while drawing news is logged through UiWarn and does not stop the page
            // refresh below.
            if (newsOpen) { try { RefreshNews(); } catch (Exception e) { UiWarn("news", e); } }
            if (bellBadge != null) bellBadge.gameObject.SetActive(unread > 0 && !newsOpen);
            if (favFilterImg != null) favFilterImg.color = favOnly ? cGold : cDim;
            RefreshShown();

            switch (page)
            {
                case PHome: RefreshHome(); break;
                case PDash: RefreshDash(); break;
                case PMarket: RefreshMarket(); break;
                case PPort: RefreshPortfolio(); break;
                case PHist: RefreshHistory(); break;
                case PSet: RefreshSettings(); break;
            }
            // sparkDirty is cleared only after the page refresh, so sparklines are rebuilt on the
            // one refresh that follows a change.
            sparkDirty = false;
        }

        private void RefreshNews()
        {
            // News items beyond the number of slots are not shown; unused slots are hidden.
            for (int i = 0; i < newsTexts.Length; i++)
            {
                bool has = i < news.Count;
                newsTexts[i].gameObject.SetActive(has);
                newsTimes[i].gameObject.SetActive(has);
                newsDots[i].gameObject.SetActive(has);
                if (!has) continue;
                newsTexts[i].text = Lang.T(news[i].Text);
                newsTimes[i].text = Lang.T(news[i].Time);
                newsDots[i].color = news[i].Positive ? cUp : cDown;
            }
            newsEmpty.gameObject.SetActive(news.Count == 0);
        }

        private static string Pct(float v, string fmt)
        {
            // Non-negative values get an explicit plus sign, so 0 shows as "+0.0%".
            return (v >= 0f ? "+" : "") + v.ToString(fmt, Inv) + "%";
        }

        // m points sampled evenly across the last rangePts points of the coin's history.
        private void FillSeries(Coin c, int rangePts, float[] buf, int m)
        {
            // Example: rangePts 100, 500 points and m 5 give start 400 and indices 400, 424, 449,
            // 474, 499. m must be at least 2, since the step divides by m - 1.
            int span = Mathf.Min(rangePts, c.Pts.Count);
            int start = c.Pts.Count - span;
            for (int i = 0; i < m; i++)
            {
                int idx = start + (int)((long)i * (span - 1) / (m - 1));
                buf[i] = c.Pts[idx];
            }
        }

        private void RefreshMarket()
        {
            mEmpty.gameObject.SetActive(marketOrder.Count == 0);
            // Narrow page-indicator column: the visible row range stacked on separate lines.
            mCount.text = Lang.T(marketOrder.Count > MarketRows
                ? (marketScroll + 1) + "\n-\n" + Mathf.Min(marketOrder.Count, marketScroll + MarketRows) + "\n\nof\n" + marketOrder.Count
                : "");
            for (int i = 0; i < 5; i++)
            {
                // No sort label or arrow is drawn for key 3, the catalog order.
                if (i == 3) continue;
                bool on = sortKey == i;
                sortLabels[i].color = on ? cText : cDim;
                sortArrows[i].gameObject.SetActive(on);
                sortArrows[i].sprite = sortDesc ? Gfx.TriDown : Gfx.TriUp;
            }

            for (int r = 0; r < MarketRows; r++)
            {
                MarketRow row = mRows[r];
                int m = marketScroll + r;
                if (m >= marketOrder.Count)
                {
                    row.root.SetActive(false);
                    continue;
                }
                row.root.SetActive(true);
                int ci = marketOrder[m];
                Coin c = coins[ci];
                row.bg.color = (ci == sel) ? cRowSel : cPanel2;
                row.icon.color = c.Accent;
                row.letter.text = Lang.T(c.Symbol.Substring(0, 1));
                row.sym.text = Lang.T(c.Symbol);
                row.name.text = Lang.T(c.Name);
                row.star.gameObject.SetActive(IsFav(c.Symbol));
                row.price.text = Lang.T(Mon(FmtPrice(c.Price)));
                float ch24 = c.ChangePct(Pts24H), ch7 = c.ChangePct(Pts7D);
                row.c24.text = Lang.T(Pct(ch24, "0.0"));
                row.c24.color = ch24 >= 0f ? cUp : cDown;
                row.c7.text = Lang.T(Pct(ch7, "0.0"));
                row.c7.color = ch7 >= 0f ? cUp : cDown;
                if (sparkDirty)
                {
                    FillSeries(c, Pts7D, row.buf, row.buf.Length);
                    row.spark.Pts = row.buf;
                    row.spark.Count = row.buf.Length;
                    // The sparkline is coloured up when the newest sample is at or above the
                    // oldest sample over the 7d window.
                    row.spark.LineColor = (row.buf[row.buf.Length - 1] >= row.buf[0]) ? cUp : cDown;
                    row.spark.SetVerticesDirty();
                }
            }

            Coin selCoin = coins[sel];
            mdIcon.color = selCoin.Accent;
            mdLetter.text = Lang.T(selCoin.Symbol.Substring(0, 1));
            mdName.text = Lang.T(selCoin.Name);
            mdSym.text = Lang.T(selCoin.Symbol + " / USD");
            mdStar.color = IsFav(selCoin.Symbol) ? cGold : cDim;
            mdPrice.text = Lang.T(Mon(FmtPrice(selCoin.Price)));
            int[] ranges = { Pts1H, Pts24H, Pts7D };
            for (int i = 0; i < 3; i++)
            {
                float ch = selCoin.ChangePct(ranges[i]);
                mdChg[i].text = Lang.T(Pct(ch, "0.0"));
                mdChg[i].color = ch >= 0f ? cUp : cDown;
                Color pc = ch >= 0f ? cUp : cDown;
                mdChgBg[i].color = new Color(pc.r, pc.g, pc.b, 0.12f);
            }
            if (sparkDirty)
            {
                FillSeries(selCoin, Pts24H, mdBuf, mdBuf.Length);
                mdSpark.Pts = mdBuf;
                mdSpark.Count = mdBuf.Length;
                mdSpark.LineColor = (mdBuf[mdBuf.Length - 1] >= mdBuf[0]) ? cUp : cDown;
                mdSpark.SetVerticesDirty();
            }
            float holdValue = selCoin.Owned * selCoin.Price;
            mdOwned.text = Lang.T(FmtQty(selCoin.Owned) + " " + selCoin.Symbol);
            mdValue.text = Lang.T(Mon(holdValue.ToString("N2", Inv)));
            // Profit and loss is holding value minus remaining cost basis, shown only while the
            // coin is held.
            if (selCoin.Owned > 0f)
            {
                float pl = holdValue - selCoin.Invested;
                mdPl.text = Lang.T(SignedMoney(pl));
                mdPl.color = pl >= 0f ? cUp : cDown;
            }
            else mdPl.text = "";
            float total = Round2(mQty * selCoin.Price);
            mdTotal.text = Lang.T(mQty > 0f
                ? "Total: " + Mon(total.ToString("N2", Inv)) + "   Card: " + Mon(GetBalance().ToString("N0", Inv))
                : "Card balance: " + Mon(GetBalance().ToString("N2", Inv)));
        }
        private void RefreshChart()
        {
            Coin c = coins[sel];
            int total = c.Pts.Count;
            // Histories shorter than 21 points are left undrawn, and the previous chart stays on
            // screen.
            if (total < 21) return;
            int per = Mathf.Clamp(viewSpan, MeetLeadMin, total - 1);
            viewOffset = Mathf.Clamp(viewOffset, 0, total - 1 - per);
            // end is the newest visible index; the window holds per + 1 points ending there.
            int end = total - 1 - viewOffset;
            int start = end - per;
            int count = per + 1;

            vStart = start; vN = count;
            float lo = float.MaxValue, hi = float.MinValue;

            if (!candleMode) // ----- LINE -----
            {
                // The line is downsampled to at most lineBuf.Length points, evenly spread across
                // the window, and the first and last points are always included.
                int m = Mathf.Min(count, lineBuf.Length);
                for (int s = 0; s < m; s++)
                {
                    int idx = start + (int)((m == 1) ? 0 : (((long)s * (count - 1)) / (m - 1)));
                    float v = c.Pts[idx];
                    lineBuf[s] = v;
                    if (v < lo) lo = v;
                    if (v > hi) hi = v;
                }
                // Also cover data points that fall between samples.
                if (count > m)
                {
                    for (int s = start; s <= end; s++)
                    {
                        float v = c.Pts[s];
                        if (v < lo) lo = v;
                        if (v > hi) hi = v;
                    }
                }
                // Padding is 8% of the range, but at least 0.05% of the price, so a flat series
                // still has height. Example: lo 100 and hi 110 become 99.2 and 110.8.
                float pad = Mathf.Max((hi - lo) * 0.08f, c.Price * 0.0005f);
                lo -= pad; hi += pad;
                line.Pts = lineBuf;
                line.Count = m;
                line.Lo = lo; line.Hi = hi;
                line.LineColor = (lineBuf[m - 1] >= lineBuf[0]) ? cUp : cDown;
                // The live marker is drawn only when the view reaches the newest point.
                line.LiveLine = viewOffset == 0;
                line.SetVerticesDirty();
                line.gameObject.SetActive(true);
                candleChart.gameObject.SetActive(false);
                vBuckets = 0;
            }
            else // ----- CANDLES -----
            {
                // Candle mode uses at most 56 buckets, or one bucket per point when the window is
                // smaller.
                vBuckets = Mathf.Min(56, count);
                viewCandles = BuildCandles(c.Pts, start, count, vBuckets);
                for (int i = 0; i < viewCandles.Count; i++)
                {
                    if (viewCandles[i].L < lo) lo = viewCandles[i].L;
                    if (viewCandles[i].H > hi) hi = viewCandles[i].H;
                }
                float pad = Mathf.Max((hi - lo) * 0.08f, c.Price * 0.0005f);
                lo -= pad; hi += pad;
                candleChart.Source = viewCandles;
                candleChart.Lo = lo; candleChart.Hi = hi;
                candleChart.LiveLine = viewOffset == 0;
                candleChart.SetVerticesDirty();
                candleChart.gameObject.SetActive(true);
                line.gameObject.SetActive(false);
            }

            // vLo and vHi store the padded range so UpdateHover can place the crosshair with the
            // same mapping.
            vLo = lo; vHi = hi;
            float span = Mathf.Max(hi - lo, 1e-12f);
            for (int i = 0; i < 5; i++)
            {
                float frac = 0.05f + (i / 4f) * 0.9f;
                SetLabelY(yLabels[i].rectTransform, frac);
                yLabels[i].text = Lang.T(FmtPrice(lo + span * (i / 4f)));
            }

            // Tag tracks the chart's right-edge sample (vStart+vN-1).
            float cur = c.Pts[end];
            float fy = (cur - lo) / span * 0.9f + 0.05f;
            SetLabelY(tagRT, Mathf.Clamp(fy, 0.06f, 0.94f));
            tagImg.color = (cur >= c.Pts[start]) ? cUp : cDown;
            tagText.text = Lang.T(FmtPrice(cur));

            for (int i = 0; i < 5; i++)
            {
                // Labels run from the left edge (i = 0, per points before the right edge) to the
                // right edge (i = 4, viewOffset back). Wall-clock labels are tried only for spans
                // up to Pts24H.
                int agoPts = viewOffset + Mathf.RoundToInt(per * (4 - i) / 4f);
                string clock = (per <= Pts24H) ? ClockAgo(agoPts) : null;
                xLabels[i].text = Lang.T(clock ?? (agoPts == 0 ? "Now" : FmtAgo(agoPts)));
            }
        }

        private static List<Candle> BuildCandles(List<float> pts, int start, int count, int buckets)
        {
            List<Candle> vc = new List<Candle>();
            if (count <= 0) return vc; // zero-length slice yields an empty candle set
            buckets = Mathf.Min(buckets, count);
            for (int b = 0; b < buckets; b++)
            {
                // Integer boundaries spread the leftover points across the buckets. Example: count
                // 10 and 4 buckets give the slices 0–2, 2–5, 5–7 and 7–10.
                int s = start + (int)(((long)b * count) / buckets);
                int e = start + (int)(((long)(b + 1) * count) / buckets);
                if (e <= s) e = s + 1;
                Candle cd = new Candle(pts[s]);
                if (vc.Count > 0)
                {
                    // Each candle after the first opens at the previous close, so the bodies join
                    // up; high and low are widened to include that open.
                    cd.O = vc[vc.Count - 1].C;
                    cd.H = Mathf.Max(cd.H, cd.O);
                    cd.L = Mathf.Min(cd.L, cd.O);
                }
                // The loop is also bounded by pts.Count, so it stops at the end of the list.
                for (int i = s; i < e && i < pts.Count; i++)
                {
                    float v = pts[i];
                    if (v > cd.H) cd.H = v;
                    if (v < cd.L) cd.L = v;
                    cd.C = v;
                }
                vc.Add(cd);
            }
            return vc;
        }

        private static void SetLabelY(RectTransform rt, float yf)
        {
            Vector2 min = rt.anchorMin, max = rt.anchorMax;
            // The label gets a band 10% of the parent's height centred on yf, and zero offsets let
            // the anchors alone set its size.
            min.y = yf - 0.05f; max.y = yf + 0.05f;
            rt.anchorMin = min; rt.anchorMax = max;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        }
    }
}
