/*
 * Builds the phone app's whole UI tree in one pass and holds the handlers behind the portfolio
 * sell bar. BuildUi sets the size unit U and the border values from the parent canvas. It then
 * calls one builder per page (Market, Portfolio, History, Settings, News) and the toast last, each
 * filling fields that refresh code reads. Row buttons store only a slot index and resolve it
 * through the current scroll offset and order list when clicked. Most handlers change state and
 * set forceRefresh instead of writing to the UI directly.
 */
using System;
using System.IO;
using System.Linq;
using MelonLoader;
using HarmonyLib;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Money;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Object = UnityEngine.Object;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Draws a 32x32 white rounded square with radius-10 corners and soft edges, sliced with
        /// 10-pixel borders so only the middle stretches. Each pixel centre is clamped into the
        /// inner square from 10 to 22, and alpha is r minus the distance plus 0.5. Pixel (0,0) has
        /// centre (0.5,0.5), clamps to (10,10) and sits 13.4 away, so its alpha is 0. Pixel (16,0)
        /// is 9.5 straight below the inner square, so its alpha is 1.
        /// </summary>
        Sprite MakeRoundSprite()
        {
            const int size = 32; const int r = 10;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float px = x + 0.5f, py = y + 0.5f;
                    float cx = Mathf.Clamp(px, r, size - r), cy = Mathf.Clamp(py, r, size - r);
                    float d = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(r - d + 0.5f)));
                }
            // Apply uploads the SetPixel writes to the GPU, and the sprite would show nothing
            // without it.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f),
                MaxTemp, 0u, SpriteMeshType.FullRect, new Vector4(r, r, r, r));
        }

        /// <summary>
        /// Sets the layer on the transform and on every descendant, depth first.
        /// </summary>
        static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        /// <summary>
        /// Stretches the rect to fill the given fraction box of its parent with zero pixel offsets,
        /// so only the anchors decide its size.
        /// </summary>
        static void Place(RectTransform rt, float x0, float y0, float x1, float y1)
        {
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// uiBuilt is set first, so the flag is already true while the build runs. The order of
        /// steps matters: measurements and U come before any builder, because every builder sizes
        /// text and borders from U.
        /// </summary>
        void BuildUi()
        {
            uiBuilt = true;
            // Design to the parent canvas's own logical size; fall back to a
            // 500-tall design size if the rect is unusable.
            Canvas.ForceUpdateCanvases();
            // A rect that has not been laid out can report near-zero size. Anything under 20 units
            // on either axis is treated as unusable and replaced by the 500x900 design size.
            float screenH = rootRT.rect.height, screenW = rootRT.rect.width;
            if (screenH < 20f || screenW < 20f) { screenH = 500f; screenW = 900f; }
            U = screenH / MaxTemp * FontScale;
            // borderW never drops below one unit, so borders stay visible on small canvases.
            cornerMult = Mathf.Clamp(10f / (U * 1.3f), SewerChance, 6f);
            borderW = Mathf.Max(1f, U * 0.2f);

            // The shared graphics and the round sprite are made before the builders, which use
            // them for icons and panels.
            Gfx.Init();
            roundSprite = MakeRoundSprite();
            if (iconSprite == null) iconSprite = MakeIcon();

            BuildShell();
            BuildMarket();
            BuildPortfolio();
            BuildHistory();
            BuildSettings();
            BuildNews();
            // The news panel is built but starts hidden.
            if (newsPanel != null) newsPanel.SetActive(false);
            // Built last, so the toast comes after the pages in content's child order and draws above
            // them.
            BuildToast();

            // Runs after every builder, so all created objects share refLayer. Objects added to
            // appRoot later would not be covered.
            SetLayerRecursive(appRoot.transform, refLayer);
            lastShownPrice = coins[sel].Price;
            // Setting page to -1 means no valid page index equals PHome when ShowPage runs.
            page = -1;
            ShowPage(PHome);
        }

        // ---------------- Market ----------------

        void BuildMarket()
        {
            pageMarket = NewRT("PageMarket", content, 0f, 0f, 1f, 1f).gameObject;
            var t = pageMarket.transform;

            // Header index 3 has zero-width anchors and is skipped in the loop, so sortLabels and
            // sortArrows stay empty at slot 3. SetSort(3) is reachable only through the hidden
            // reset button.
            string[] hn = { "COIN", "PRICE", "24H", "#", "7D" };
            float[] hx0 = { 0.02f, 0.30f, 0.44f, 0f, 0.535f };
            float[] hx1 = { 0.29f, 0.43f, 0.53f, 0f, 0.625f };
            for (int i = 0; i < 5; i++)
            {
                if (i == 3) continue;
                // The loop variable is copied into key so each lambda captures its own header
                // index rather than the shared i.
                int key = i;
                var hd = NewImage("Sort" + i, t, hx0[i], 0.092f, hx1[i], 0.142f, new Color(1f, 1f, 1f, 0.04f), true);
                hd.raycastTarget = true;
                var hb = hd.gameObject.AddComponent<Button>();
                Style(hb, hd, 1.0f);
                Wire(hb, () => SetSort(key));
                // Only the COIN header puts its label on the left with the arrow after it. The
                // other headers right-align the label so it sits over the right-aligned numbers.
                bool active = i == 0;
                sortLabels[i] = NewText("L", hd.transform, active ? 0.06f : 0.04f, 0f, active ? 0.80f : 0.74f, 1f,
                    hn[i], 1.8f, cDim, active ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, true);
                sortArrows[i] = NewIcon("A", hd.transform, active ? 0.82f : 0.76f, SewerChance, 0.96f, DeskH,
                    Gfx.TriDown, cAccent);
            }
            // The reset button has zero width and is turned off right away, so it takes no space
            // and gets no clicks.
            var resetBtn = NewBtn("SortReset", t, 0.02f, 0.092f, 0.02f, 0.142f, cPanel2, "", 1f, cText,
                () => SetSort(3), 0.85f);
            resetBtn.gameObject.SetActive(false);

            var mlist = NewImage("MList", t, 0.012f, 0.15f, 0.632f, 0.988f, new Color(0f, 0f, 0f, 0f), false);
            marketZone = AddZone(mlist.gameObject);
            mRows = new MarketRow[MarketRows];
            // Rows are laid out in ninths of the list height with a 0.005 gap at each end, so nine
            // rows fill it. Each row is a fixed view slot that shows whichever coin its slot maps
            // to after scrolling.
            for (int i = 0; i < MarketRows; i++)
            {
                int slot = i; var row = new MarketRow();
                float f = i / 9f;
                row.bg = NewImage("Row" + i, mlist.transform, 0f, f + 0.005f, 0.955f, f + 1f / 9f - 0.005f, cPanel2, true);
                row.bg.raycastTarget = true;
                row.root = row.bg.gameObject;
                var rb = row.root.AddComponent<Button>();
                Style(rb, row.bg, 0.8f);
                // Resolves the coin on click as marketScroll + slot, so it follows the current
                // scroll and sort. Clicks on slots past the end of marketOrder do nothing.
                Wire(rb, () => { int idx = marketScroll + slot; if (idx < marketOrder.Count) OpenCoin(marketOrder[idx]); });
                var rt = row.root.transform;
                row.icon = NewIcon("Icon", rt, 0.012f, 0.18f, 0.062f, 0.82f, Gfx.Circle, cAccent);
                row.letter = NewText("L", row.icon.transform, 0f, 0f, 1f, 1f, "B", 1.6f, new Color(0.05f, 0.05f, 0.08f, 1f), TextAnchor.MiddleCenter, true);
                row.sym = NewText("Sym", rt, 0.075f, 0.04f, 0.30f, 0.54f, "", 2.2f, cText, TextAnchor.MiddleLeft, true);
                row.name = NewText("Name", rt, 0.075f, 0.50f, 0.30f, 0.96f, "", 1.7f, cDim, TextAnchor.MiddleLeft, false);
                row.star = NewIcon("Fav", rt, 0.30f, 0.3f, 0.34f, 0.7f, Gfx.Star, cGold);
                row.price = NewText("Price", rt, 0.34f, 0f, 0.555f, 1f, "", 2.2f, cText, TextAnchor.MiddleRight, true);
                row.c24 = NewText("C24", rt, 0.56f, 0f, 0.705f, 1f, "", 2.1f, cUp, TextAnchor.MiddleRight, true);
                row.c7 = NewText("C7", rt, 0.71f, 0f, 0.855f, 1f, "", 2.1f, cUp, TextAnchor.MiddleRight, true);
                // The sparkline scales itself (AutoRange), has no fill, and is not clickable, so
                // clicks reach the row button.
                var sra = NewRT("Spark", rt, 0.87f, 0.20f, FrameRight, 0.80f);
                row.spark = LineGraphic.Make(sra.gameObject);
                row.spark.raycastTarget = false;
                row.spark.AutoRange = true;
                row.spark.FillAlpha = 0f;
                row.spark.Thin = Mathf.Max(1f, U * FrameLeft);
                mRows[i] = row;
            }
            // Scroll buttons move eight rows per press and mark both the rows and the sparklines
            // for redraw. This method does not clamp the offset.
            NewIconBtn("MUp", mlist.transform, 0.962f, 0.005f, 1f, 0.105f, Gfx.TriUp, cText, cPanel2, () => { marketScroll -= 8; forceRefresh = true; sparkDirty = true; });
            NewIconBtn("MDown", mlist.transform, 0.962f, 0.895f, 1f, 0.995f, Gfx.TriDown, cText, cPanel2, () => { marketScroll += 8; forceRefresh = true; sparkDirty = true; });
            mCount = NewText("MCount", mlist.transform, 0.958f, 0.12f, 1f, 0.88f, "", 1.5f, cDim, TextAnchor.MiddleCenter, false);
            mEmpty = NewText("MEmpty", mlist.transform, 0.05f, 0.30f, 0.90f, 0.50f, "No coins match your search.", 2.3f, cDim, TextAnchor.MiddleCenter, false);

            var detail = NewPanel("Detail", t, 0.642f, 0.092f, 0.988f, 0.988f, cPanel2);
            var dt = detail.transform;
            mdIcon = NewIcon("Icon", dt, 0.05f, 0.025f, 0.2f, 0.105f, Gfx.Circle, cAccent);
            mdLetter = NewText("L", mdIcon.transform, 0f, 0f, 1f, 1f, "B", 2f, new Color(0.05f, 0.05f, 0.08f, 1f), TextAnchor.MiddleCenter, true);
            mdName = NewText("Name", dt, 0.23f, 0.02f, 0.83f, 0.068f, "", 2.4f, cText, TextAnchor.MiddleLeft, true);
            mdSym = NewText("Sym", dt, 0.23f, 0.064f, 0.83f, 0.105f, "", 1.8f, cDim, TextAnchor.MiddleLeft, false);
            // Clicking the star toggles the favourite for coins[sel]. sel is read at click time,
            // not when the button is built.
            var mdStarB = NewIconBtn("Fav", dt, 0.84f, 0.03f, 0.96f, DefPhotoLift, Gfx.Star, cDim, cPanel, () => ToggleFav(coins[sel].Symbol));
            // Keeps the star's icon image, the first child of the button, so it can be recoloured
            // later.
            mdStar = mdStarB.transform.GetChild(0).GetComponent<Image>();
            mdPrice = NewText("Price", dt, 0.05f, 0.115f, 0.95f, 0.190f, "", 3.4f, cText, TextAnchor.MiddleLeft, true);
            string[] cmLab = { "1H", "24H", "7D" };
            for (int i = 0; i < 3; i++)
            {
                // Three equal change boxes step 0.305 apart with width 0.29: 0.05–0.34,
                // 0.355–0.645, 0.66–0.95.
                float a0 = 0.05f + i * 0.305f;
                mdChgBg[i] = NewImage("ChgBg" + i, dt, a0, 0.200f, a0 + 0.29f, CaseHalfW, cPanel, true);
                NewText("CL" + i, mdChgBg[i].transform, 0.08f, 0f, 0.45f, 1f, cmLab[i], 1.6f, cDim, TextAnchor.MiddleLeft, true);
                mdChg[i] = NewText("CV" + i, mdChgBg[i].transform, 0.40f, 0f, 0.94f, 1f, "", 1.9f, cUp, TextAnchor.MiddleRight, true);
            }
            var mdb = NewImage("SparkBg", dt, 0.05f, 0.290f, 0.95f, 0.500f, cPanel, true);
            NewText("SparkL", mdb.transform, 0.03f, 0.02f, ScrW, BoxGlow, "LAST 24H", 1.5f, cDim, TextAnchor.MiddleLeft, true);
            var mdsr = NewRT("Spark", mdb.transform, 0.03f, BoxGlow, 0.97f, 0.95f);
            mdSpark = LineGraphic.Make(mdsr.gameObject);
            mdSpark.raycastTarget = false;
            mdSpark.AutoRange = true;
            // The detail spark uses a thicker line than the row sparks (U * 0.3) and a 0.2 fill
            // under the line.
            mdSpark.FillAlpha = 0.2f;
            mdSpark.Thin = Mathf.Max(1f, U * 0.3f);

            NewText("OwnL", dt, 0.05f, 0.515f, 0.50f, 0.550f, "YOU OWN", 1.5f, cDim, TextAnchor.MiddleLeft, true);
            mdOwned = NewText("Own", dt, 0.05f, 0.548f, 0.95f, 0.590f, "", 2.1f, cText, TextAnchor.MiddleLeft, true);
            mdValue = NewText("Val", dt, 0.05f, 0.588f, 0.52f, 0.628f, "", 1.9f, cText, TextAnchor.MiddleLeft, false);
            mdPl = NewText("Pl", dt, 0.50f, 0.588f, 0.95f, 0.628f, "", 1.9f, cDim, TextAnchor.MiddleRight, true);

            mQtyField = NewInput("MQty", dt, 0.05f, 0.645f, 0.66f, 0.715f, "Quantity", true, OnMQtyChanged);
            NewBtn("MMax", dt, 0.680f, 0.645f, 0.95f, 0.715f, cPanel, "MAX", 1.8f, cText, MarketMax, 0.85f);
            mdTotal = NewText("MTotal", dt, 0.05f, 0.722f, 0.95f, 0.760f, "", 1.8f, cDim, TextAnchor.MiddleLeft, false);
            NewBtn("MBuy", dt, 0.05f, 0.768f, 0.49f, 0.858f, cBuy, "BUY", 2.4f, Color.white, () => MarketTrade(true), 0.85f);
            NewBtn("MSell", dt, 0.51f, 0.768f, 0.95f, 0.858f, cSell, "SELL", 2.4f, Color.white, () => MarketTrade(false), 0.85f);
            // Opens the chart page scrolled back to the newest data and marks the chart for
            // redraw.
            NewBtn("MChart", dt, 0.05f, 0.875f, 0.95f, 0.965f, cAccentSoft, "OPEN CHART", 2.1f, cText,
                () => { ShowPage(PDash); viewOffset = 0; chartDirty = true; }, 0.9f);
        }

        // ---------------- Portfolio ----------------

        void BuildPortfolio()
        {
            pagePort = NewRT("PagePort", content, 0f, 0f, 1f, 1f).gameObject;
            var t = pagePort.transform;

            string[] ptitle = { "TOTAL VALUE", "CARD BALANCE", "UNREALIZED P/L", "REALIZED P/L" };
            for (int i = 0; i < 4; i++)
            {
                // Four cards step 0.2465 with width 0.2385, so card 3 spans 0.7515–0.99.
                float x = 0.012f + i * 0.2465f;
                var card = NewPanel("PCard" + i, t, x, 0.090f, x + 0.2385f, 0.215f, cPanel2);
                NewText("L", card.transform, 0.07f, 0.06f, 0.95f, 0.38f, ptitle[i], 1.7f, cDim, TextAnchor.MiddleLeft, true);
                pCardVal[i] = NewText("V", card.transform, 0.07f, 0.38f, 0.95f, 0.92f, "$0.00", 2.8f, cText, TextAnchor.MiddleLeft, true);
            }
            string[] colHeads = { "COIN", "AMOUNT", "PRICE", "AVG BUY", "VALUE", "P/L", "P/L %" };
            float[] p0 = { 0.065f, 0.17f, 0.295f, 0.415f, 0.535f, 0.655f, 0.770f };
            float[] p1 = { 0.170f, 0.295f, 0.415f, 0.535f, 0.655f, 0.770f, 0.865f };
            // Column headers map each row fraction p through 0.012 + 0.935 * p, because rows live
            // inside PList, which spans x 0.012–0.947. For example, p0[1] = 0.17 lands at 0.171.
            // Without this mapping the headers would not line up with the row cells.
            for (int i = 0; i < 7; i++)
                NewText("H" + i, t, 0.012f + 0.935f * p0[i], 0.222f, 0.012f + 0.935f * p1[i], 0.262f,
                    colHeads[i], 1.7f, cDim, i == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, true);
            var plist = NewImage("PList", t, 0.012f, 0.265f, 0.947f, 0.835f, new Color(0f, 0f, 0f, 0f), false);
            portZone = AddZone(plist.gameObject);
            // Portfolio rows use sixths of the list height, with 0.008 gaps.
            for (int i = 0; i < PortRows; i++)
            {
                int slot = i; float f = i / 6f;
                var row = NewImage("PRow" + i, plist.transform, 0f, f + 0.008f, 1f, f + 1f / 6f - 0.008f, cPanel2, true);
                row.raycastTarget = true;
                var prb = row.gameObject.AddComponent<Button>();
                Style(prb, row, 0.85f);
                // Clicking the row and clicking its SELL button both only load the coin into the
                // sell bar. Neither one sells.
                Wire(prb, () => PickPortfolioCoin(slot));
                pRow[i] = row.gameObject;
                pRowBg[i] = row;
                pIcon[i] = NewIcon("Icon", row.transform, 0.012f, 0.20f, 0.052f, 0.8f, Gfx.Circle, cAccent);
                pTxt[i] = new Text[7];
                for (int c = 0; c < 7; c++)
                    pTxt[i][c] = NewText("C" + c, row.transform, p0[c], 0f, p1[c] - 0.005f, 1f, "", 2.1f, cText,
                        c == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, c == 0 || c >= 5);
                NewBtn("Sell", row.transform, 0.872f, 0.16f, 0.930f, 0.84f, cSell, "SELL", 1.8f, Color.white,
                    () => PickPortfolioCoin(slot), 0.9f);
                var sall = NewBtn("SellAll", row.transform, 0.935f, 0.16f, 0.996f, 0.84f, new Color(0.13f, 0.62f, 0.38f, 1f),
                    "SELL ALL", 1.8f, Color.white, () => SellAllRow(slot), 0.9f);
                // Keeps the SELL ALL caption so its text can change later.
                pSellAllLabel[i] = sall.transform.GetChild(0).GetComponent<Text>();
            }
            // Portfolio and history scroll by one row per press. Clamping is left to the refresh
            // code.
            NewIconBtn("PUp", t, 0.952f, 0.265f, 0.99f, 0.340f, Gfx.TriUp, cText, cPanel2, () => { portScroll--; forceRefresh = true; });
            NewIconBtn("PDown", t, 0.952f, 0.760f, 0.99f, 0.835f, Gfx.TriDown, cText, cPanel2, () => { portScroll++; forceRefresh = true; });
            pCount = NewText("PCount", t, 0.948f, 0.35f, 0.995f, DeskH, "", 1.5f, cDim, TextAnchor.MiddleCenter, false);
            pEmpty = NewText("Empty", t, 0.08f, 0.40f, 0.92f, ScrW, "No coins yet. Buy one on the Market or Home page.", 2.4f, cDim, TextAnchor.MiddleCenter, false);

            // Sell bar
            var bar = NewPanel("SellBar", t, 0.012f, 0.848f, 0.988f, 0.988f, cPanel2);
            var bt = bar.transform;
            pSellIcon = NewIcon("Icon", bt, 0.012f, BoxGlow, 0.052f, 0.78f, Gfx.Circle, cAccent);
            pSellName = NewText("Coin", bt, 0.06f, 0.04f, 0.19f, 0.52f, "", 2.2f, cText, TextAnchor.MiddleLeft, true);
            pSellOwned = NewText("Owned", bt, 0.06f, 0.50f, 0.19f, 0.96f, "", 1.7f, cDim, TextAnchor.MiddleLeft, false);
            // Every edit re-parses the amount into pSellQty, so pSellQty always follows what was
            // typed.
            pSellField = NewInput("Qty", bt, 0.195f, 0.16f, 0.36f, 0.84f, "Amount", true, s => { pSellQty = ParseQty(s); forceRefresh = true; });
            // Each percent button captures its own pct copy. A value of 1.0 or more is treated as
            // the whole holding by SetSellPercent.
            float[] pcts = { SewerChance, 0.50f, DeskH, 1.0f };
            string[] pctLabels = { "25%", "50%", "75%", "100%" };
            for (int i = 0; i < 4; i++)
            {
                float pct = pcts[i];
                float fx = 0.368f + i * 0.062f;
                NewBtn("P" + i, bt, fx, 0.16f, fx + 0.057f, 0.84f, cPanel, pctLabels[i], 1.8f, cText, () => SetSellPercent(pct), 0.85f);
            }
            pSellTotal = NewText("Total", bt, 0.62f, 0.04f, 0.80f, 0.96f, "", 2.0f, cText, TextAnchor.MiddleLeft, true);
            var sellnow = NewBtn("SellNow", bt, 0.80f, 0.14f, 0.99f, 0.86f, cSell, "SELL", 2.3f, Color.white, PortfolioSell, 0.85f);
            pSellBtnLabel = sellnow.transform.GetChild(0).GetComponent<Text>();
            pSellHint = NewText("Hint", bt, 0.03f, 0f, 0.97f, 1f, "Press SELL next to a coin to sell it here.", 2.0f, cDim, TextAnchor.MiddleCenter, false);
            // Collects the sell-bar controls that depend on a chosen coin. The percent buttons
            // have no fields and are reached through pSellPctRoot instead.
            pSellParts = new[] { pSellIcon.gameObject, pSellName.gameObject, pSellOwned.gameObject, pSellField.gameObject, pSellTotal.gameObject, sellnow.gameObject };
            pSellPctRoot = bt;
        }

        /// <summary>
        /// Turns a visible slot into a coin index through portScroll and portOrder. Slots outside
        /// the list are ignored.
        /// </summary>
        void PickPortfolioCoin(int slot)
        {
            int idx = portScroll + slot;
            if (idx < 0 || idx >= portOrder.Count) return;
            int c = portOrder[idx];
            // Choosing a different coin clears the typed amount. Choosing the same coin again
            // keeps it. SetTextWithoutNotify skips the change callback, so pSellQty is not parsed
            // again from the cleared field.
            if (portSel != c) { pSellQty = 0f; pSellField.SetTextWithoutNotify(""); }
            portSel = c;
            forceRefresh = true;
        }

        /// <summary>
        /// Does nothing until a coin is picked.
        /// </summary>
        void SetSellPercent(float pct)
        {
            if (portSel < 0) return;
            var coin = coins[portSel];
            // A share of 1 or more uses Owned exactly instead of multiplying, so "100%" cannot
            // leave a float remainder.
            pSellQty = pct >= 1f ? coin.Owned : coin.Owned * pct;
            pSellField.SetTextWithoutNotify(pSellQty > 0f ? FmtQtyInput(pSellQty) : "");
            forceRefresh = true;
        }

        /// <summary>
        /// If the amount is within 0.001% of the holding, the whole holding is sold. For example,
        /// with 2.5 owned, typing 2.49999 gives a difference of 0.00001, which is at most 0.000025,
        /// so 2.5 is sold and no dust remains.
        /// </summary>
        void PortfolioSell()
        {
            if (portSel < 0) { Toast("Pick a coin first", cDown); return; }
            var coin = coins[portSel];
            float sellQty = Mathf.Abs(pSellQty - coin.Owned) <= coin.Owned * 0.00001f ? coin.Owned : pSellQty;
            // Input is cleared only when the trade succeeds. A failed trade keeps the amount for
            // another try. The coin is deselected once nothing of it is left.
            if (ExecuteTrade(coin, sellQty, false))
            {
                pSellQty = 0f;
                pSellField.SetTextWithoutNotify("");
                if (coin.Owned <= 0f) portSel = -1;
            }
        }

        // ---------------- History ----------------

        void BuildHistory()
        {
            pageHist = NewRT("PageHist", content, 0f, 0f, 1f, 1f).gameObject;
            var t = pageHist.transform;

            string[] htitle = { "TIME", "TYPE", "COIN", "AMOUNT", "PRICE", "TOTAL" };
            float[] h0 = { 0.015f, 0.210f, 0.330f, 0.440f, 0.610f, 0.790f };
            float[] h1 = { 0.200f, 0.320f, 0.440f, 0.610f, 0.790f, FrameRight };
            // Uses the same 0.012 + 0.935 * h header mapping as the portfolio, to match rows
            // inside HList. The first three columns are left-aligned and the number columns are
            // right-aligned.
            for (int i = 0; i < 6; i++)
                NewText("H" + i, t, 0.012f + 0.935f * h0[i], 0.092f, 0.012f + 0.935f * h1[i], 0.135f,
                    htitle[i], 1.7f, cDim, i < 3 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, true);
            var hl = NewImage("HList", t, 0.012f, 0.140f, 0.947f, 0.988f, new Color(0f, 0f, 0f, 0f), false);
            histZone = AddZone(hl.gameObject);
            // History rows are fixed display slots, spaced in ninths of the list height.
            for (int i = 0; i < HistRows; i++)
            {
                float f = i / 9f;
                var row = NewImage("HRow" + i, hl.transform, 0f, f + 0.005f, 1f, f + 1f / 9f - 0.005f, cPanel2, true);
                hRow[i] = row.gameObject;
                hKindBg[i] = NewImage("Kind", row.transform, h0[1], 0.18f, h1[1] - 0.01f, 0.82f, cAccentSoft, true);
                hTxt[i] = new Text[6];
                for (int c = 0; c < 6; c++)
                {
                    // The TYPE text (column 1) sits inside its coloured badge and fills most of
                    // it. The other columns sit on the row itself.
                    var parent = c == 1 ? hKindBg[i].transform : row.transform;
                    float x0 = c == 1 ? 0.04f : h0[c];
                    float x1 = c == 1 ? 0.96f : h1[c] - 0.005f;
                    hTxt[i][c] = NewText("C" + c, parent, x0, 0f, x1, 1f, "", 2.1f, cText,
                        c == 1 ? TextAnchor.MiddleCenter : (c < 3 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight), c == 1 || c == 5);
                }
            }
            NewIconBtn("HUp", t, 0.952f, 0.140f, 0.99f, BoxGlow, Gfx.TriUp, cText, cPanel2, () => { histScroll--; forceRefresh = true; });
            NewIconBtn("HDown", t, 0.952f, 0.908f, 0.99f, 0.988f, Gfx.TriDown, cText, cPanel2, () => { histScroll++; forceRefresh = true; });
            hEmpty = NewText("Empty", t, DefPhotoLift, 0.45f, 0.90f, 0.65f, "No transactions in this save yet.", 2.4f, cDim, TextAnchor.MiddleCenter, false);
        }

        // ---------------- Settings ----------------

        void BuildSettings()
        {
            pageSet = NewRT("PageSet", content, 0f, 0f, 1f, 1f).gameObject;
            var t = pageSet.transform;
            var chartCard = NewPanel("SChart", t, 0.012f, 0.092f, 0.988f, 0.202f, cPanel2);
            NewText("T", chartCard.transform, 0.03f, 0.08f, ScrW, 0.52f, "Chart style", 2.6f, cText, TextAnchor.MiddleLeft, true);
            NewText("D", chartCard.transform, 0.03f, 0.52f, ScrW, 0.92f, "Line chart or candle bars", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            string[] smodes = { "LINE", "BARS" };
            for (int i = 0; i < 2; i++)
            {
                // idx is copied per iteration so that button 1 (BARS) turns candle mode on and
                // button 0 (LINE) turns it off.
                int idx = i; float fx = 0.620f + i * 0.180f;
                var b = NewBtn("S" + i, chartCard.transform, fx, BoxGlow, fx + 0.165f, 0.78f, cPanel, smodes[i], 2.0f, cText,
                    () => SetCandleMode(idx == 1), 0.85f);
                // Keeps each mode button's background image so the active mode can be highlighted.
                setStyleImg[i] = b.image;
            }
            // The extra settings are built between the chart card and the tips panel.
            BuildMoreSettings(t);
            var tips = NewPanel("STips", t, 0.012f, 0.684f, 0.988f, 0.988f, cPanel2);
            NewText("T", tips.transform, 0.03f, 0.04f, 0.97f, 0.20f, "Tips", 2.5f, cText, TextAnchor.MiddleLeft, true);
            NewText("D1", tips.transform, 0.03f, BoxGlow, 0.97f, SlideOut, "Buy: tap a coin on Home or Market, type an amount and press the round Buy button.", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            NewText("D2", tips.transform, 0.03f, SlideOut, 0.97f, 0.62f, "Sell: open a coin you own, pick Mine, choose 25% - MAX and press Sell (or use Wallet).", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            NewText("D3", tips.transform, 0.03f, 0.62f, 0.97f, 0.82f, "Chart: mouse wheel zooms, drag looks back in time, hover shows the exact price.", 1.9f, cDim, TextAnchor.MiddleLeft, false);
            NewText("D4", tips.transform, 0.03f, 0.82f, 0.97f, 0.98f, "P/L is how much your coins gained or lost since you bought them.", 1.9f, cDim, TextAnchor.MiddleLeft, false);
        }

        // ---------------- News ----------------

        void BuildNews()
        {
            // newsPanel holds the parent of the returned panel, so showing or hiding it affects
            // that whole wrapper and not just the inner panel.
            var panel = NewPanel("News", content, SewerChance, 0.085f, FrameRight, 0.700f, cPanel2);
            newsPanel = panel.transform.parent.gameObject;
            var np = panel.transform;
            // The whole news panel acts as a close button: any click on it clears newsOpen. If
            // adding the button fails, a warning is logged and the panel is still built, but it
            // cannot be closed by clicking.
            try
            {
                panel.raycastTarget = true;
                var nclose = panel.gameObject.AddComponent<Button>();
                nclose.transition = Selectable.Transition.None;
                nclose.onClick.AddListener(Compat.UA(() => { newsOpen = false; forceRefresh = true; }));
            }
            catch (Exception e) { LoggerInstance.Warning("News close: " + e.Message); }
            NewText("Title", np, 0.04f, 0.02f, ScrW, 0.12f, "Market news", 2.6f, cText, TextAnchor.MiddleLeft, true);
            newsTexts = new Text[7];
            newsTimes = new Text[7];
            newsDots = new Image[7];
            // Seven news lines step 0.122 down from 0.14. The last one spans 0.872–0.987. Each
            // line has a dot, a message and a right-aligned time.
            for (int i = 0; i < 7; i++)
            {
                float fy = 0.14f + i * 0.122f;
                newsDots[i] = NewIcon("Dot" + i, np, TopT, fy + TopT, 0.065f, fy + 0.085f, Gfx.Circle, cUp);
                newsTexts[i] = NewText("Txt" + i, np, 0.08f, fy, DeskD, fy + 0.115f, "", 2.0f, cText, TextAnchor.MiddleLeft, false);
                newsTimes[i] = NewText("Tm" + i, np, DeskD, fy, 0.97f, fy + 0.115f, "", 1.7f, cDim, TextAnchor.MiddleRight, false);
            }
            newsEmpty = NewText("None", np, 0.05f, 0.40f, 0.95f, ScrW, "No market news in this save yet.", 2.3f, cDim, TextAnchor.MiddleCenter, false);
        }

        // ---------------- Toast ----------------

        void BuildToast()
        {
            // Sits at the top edge of content, across the middle 70%, and starts hidden until a
            // toast is shown.
            toastBg = NewImage("Toast", content, 0.15f, 0.010f, 0.85f, 0.08f, new Color(0.03f, 0.03f, 0.05f, 0.97f), true);
            toastText = NewText("T", toastBg.transform, 0.03f, 0f, 0.97f, 1f, "", 2.1f, cText, TextAnchor.MiddleCenter, true);
            toastBg.gameObject.SetActive(false);
        }
    }
}
