/*
 * Builds the PC wallet window from the coins' pending amounts, the rigs that are mining, and the
 * transfer log. BuildWalletApp orders the coins into a deck and places up to three cards made by
 * CoinCard, each of which returns an action that rewrites its own value text. It stores a
 * WinRefresh closure that reruns those actions and updates the headline, so values stay current
 * without rebuilding the window. The selected coin is kept in pc.WalletSel, and every navigation
 * button sets it and calls ReopenApp to rebuild the whole window. DrawTrace and EcgTex render a
 * line graph into a texture, using a pixel buffer that is reused between calls.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Il2CppInterop.Runtime;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ---------------- the wallet app ----------------
        // Coins waiting to be sent, shown as a deck of cards, plus recent transfers and a
        // button that sends everything to the Crypto app on the phone.
        private void BuildWalletApp(PcData pc)
        {
            // The PC's window, on a black background.
            Transform win = pc.WinContent;
            pc.WinBg.color = Color.black;
            // A dark gradient with a faint violet glow behind the panels.
            NewRaw("Bg", win, 0f, 0f, 1f, 1f, GradTex(HexColor("#0b0b14"), HexColor("#1a1030"), false), Color.white);
            NewRaw("Glow", win, 0.02f, 0.15f, 0.58f, 0.95f, GradTex(new Color(0.59f, 0.35f, 1f, 0.3f), new Color(0.59f, 0.35f, 1f, 0f), true), Color.white);
            NewText("L", win, 0.04f, 0.04f, 0.5f, 0.09f, "Mining wallet", 2.4f, HexColor("#c8cce0"), TextAnchor.MiddleLeft, bold: true);
            // Total and Today start empty and are only filled by the WinRefresh closure at the end
            // of this method.
            Text total = NewText("Total", win, 0.04f, 0.09f, ScrW, 0.24f, "", 8f, Color.white, TextAnchor.MiddleLeft, bold: true);
            Text today = NewText("Today", win, 0.042f, 0.24f, ScrW, 0.29f, "", 2.2f, HexColor("#9dffb4"), TextAnchor.MiddleLeft, bold: true);
            // The coin deck: coins with something waiting first, then coins currently being
            // mined. Each coin appears once.
            var rows = new List<int>();
            // A coin's index in rows is its index in coins and in pending, so the two lists must
            // stay aligned.
            for (int i = 0; i < coins.Count; i++) if (pending[i] > 0f) rows.Add(i);
            rows.Sort((a, b) => pending[b].CompareTo(pending[a]));                    // most waiting first
            List<string> earning = new List<string>();
            float dayUsd = 0f;
            foreach (PcData other in Pcs)
            {
                if (other.Rig == null) continue;
                // Parts whose Algo is None are skipped, and each coin name is added only once,
                // even when several rigs or parts mine the same coin.
                foreach (PartDef pd in CaseParts(other.Rig))
                    if (pd.Algo != Algo.None) { string n = CoinFor(other.Rig, pd.Algo); if (!earning.Contains(n)) earning.Add(n); }
                // ASIC entries are ids that are looked up with Hardware.Get, and ids that return
                // null are ignored.
                foreach (string a in other.Rig.Asic) { PartDef pd = Hardware.Get(a); if (pd != null) { string n = CoinFor(other.Rig, pd.Algo); if (!earning.Contains(n)) earning.Add(n); } }
                // UsdPerDay already counts a running case at its throttle.
                if (other.Rig.On) dayUsd += other.Rig.UsdPerDay;
            }
            // Coins that are being mined but have nothing pending go after the sorted pending
            // coins. Names for which IndexOf returns a negative value are skipped, and Contains
            // keeps each coin in the deck only once.
            foreach (string name in earning) { int ix = IndexOf(name); if (ix >= 0 && !rows.Contains(ix)) rows.Add(ix); }
            // When no rig contributes, the line is left blank. When rigs exist but dayUsd sums to
            // zero or less, "(mining is off)" is shown in place of a daily figure.
            NewText("Into", win, 0.042f, 0.29f, 0.62f, 0.335f,
                earning.Count == 0 ? "" :
                "mining into this wallet:  " + string.Join(" + ", earning.ToArray()) + (dayUsd > 0f ? "   ~" + Money(dayUsd) + " a day" : "   (mining is off)"),
                1.9f, HexColor("#c8cce0"), TextAnchor.MiddleLeft);
            // sel is the front card's position in rows, not a coin index. If the stored coin is no
            // longer in the deck, the front falls back to the first row, and WalletSel becomes -1
            // when the deck is empty.
            int sel = rows.IndexOf(pc.WalletSel);
            if (sel < 0) { sel = 0; pc.WalletSel = rows.Count > 0 ? rows[0] : -1; }
            var refresh = new List<System.Action>();
            if (rows.Count == 0)
            {
                Image empty = NewImage("Empty", win, 0.2f, 0.36f, 0.55f, 0.79f, new Color(1f, 1f, 1f, DefPhotoLift), border: true);
                empty.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 4f);
                Frame("F", empty.transform, 0f, 0f, 1f, 1f, new Color(1f, 1f, 1f, SewerChance), 2f);
                NewText("T", empty.transform, 0.05f, 0.2f, 0.95f, 0.8f, "Nothing mined yet.\nStart mining in the Miner app.", 2.6f, HexColor("#c8cce0"), TextAnchor.MiddleCenter, bold: true);
            }
            else
            {
                // Up to three cards at once: the front card and the ones behind it, fanned out.
                int cardCount = Mathf.Min(3, rows.Count);
                float[,] lpPos = new float[,] { { 0.08f, SlideOut, -8f }, { 0.15f, 0.39f, -2f }, { 0.24f, 0.36f, +5f } };
                for (int slot = cardCount - 1; slot >= 0; slot--)                        // furthest card first, so the front one draws on top
                {
                    // Cards wrap around the deck. For example, with 4 rows and sel 3, slot 0 shows
                    // rows[3], slot 1 shows rows[0] and slot 2 shows rows[1].
                    int ci = rows[(sel + slot) % rows.Count];
                    // The front card always uses position 2 of lpPos. With three cards, slots 2, 1
                    // and 0 map to positions 0, 1 and 2. With two cards, slot 1 maps to position 1
                    // and slot 0 maps to position 2.
                    int lp = 2 - slot; if (cardCount == 2) lp = slot == 0 ? 2 : 1; if (cardCount == 1) lp = 2;    // which position a card takes
                    refresh.Add(CoinCard(pc, win, ci, lpPos[lp, 0], lpPos[lp, 1], lpPos[lp, 2], front: slot == 0));
                }
                // Step through the coins.
                if (rows.Count > 1)
                {
                    int count = rows.Count;
                    NewBtn("Prev", win, 0.2f, 0.84f, FrameLeft, 0.9f, new Color(1f, 1f, 1f, 0.15f), "<", 2.2f, Color.white, () =>
                    {
                        // sel is captured by the closure. Adding count before the modulo keeps the
                        // result non-negative, so with count 4 and sel 0, Prev gives 3.
                        sel = (sel + count - 1) % count;
                        pc.WalletSel = rows[sel];
                        // Only the stored WalletSel survives this rebuild, and the next build
                        // recomputes sel from it.
                        ReopenApp(pc, "");
                    }, 0.9f);
                    NewText("Cnt", win, FrameLeft, 0.84f, 0.44f, 0.9f, (sel + 1) + " of " + count + " coins", 1.9f, HexColor("#c8cce0"), TextAnchor.MiddleCenter, bold: true);
                    NewBtn("Next", win, 0.44f, 0.84f, 0.5f, 0.9f, new Color(1f, 1f, 1f, 0.15f), ">", 2.2f, Color.white, () =>
                    {
                        sel = (sel + 1) % count;
                        pc.WalletSel = rows[sel];
                        ReopenApp(pc, "");
                    }, 0.9f);
                }
            }
            Transform box = NewImage("Panel", win, 0.645f, 0.05f, 0.965f, 0.86f, new Color(0.07f, 0.07f, 0.12f, 0.94f), true).transform;
            NewBtn("All", box, 0.06f, 0.035f, 0.94f, 0.13f, HexColor("#2a8a3e"), "SEND ALL TO CRYPTO APP", 2.2f, Color.white, () => SendWalletAll(pc), 0.9f);
            NewText("Info", box, 0.06f, 0.14f, 0.94f, 0.22f, "Sent coins appear in the Crypto app on your phone, ready to sell.", 1.8f, HexColor("#9aa0b8"), TextAnchor.MiddleCenter);
            // Recent wallet transfers, up to eight.
            NewText("RecH", box, 0.06f, 0.24f, 0.94f, 0.29f, "RECENT", 1.9f, HexColor("#9aa0b8"), bold: true);
            if (walletLog.Count == 0) NewText("RecN", box, 0.06f, 0.3f, 0.94f, 0.4f, "nothing yet - mined coins are listed every in-game hour", 1.8f, HexColor("#777b90"));
            // Each log entry is read as four strings: the amount line, the left and right detail
            // texts, and a "+" marker that turns the amount green, with any other marker shown in
            // orange.
            for (int r = 0; r < walletLog.Count && r < 8; r++)
            {
                string[] e = walletLog[r];
                // Rows are spaced 0.085 apart from 0.30, so the eighth row starts at 0.895, and
                // its separator sits just under the next row's start.
                float y = 0.30f + r * 0.085f;
                NewImage("Sep" + r, box, 0.06f, y + 0.082f, 0.94f, y + 0.084f, new Color(1f, 1f, 1f, 0.06f));
                MonoText("A" + r, box, 0.06f, y, 0.94f, y + 0.042f, e[0], 1.8f, e[3] == "+" ? HexColor("#3ee07a") : HexColor("#ff8a6a")).fontStyle = FontStyle.Bold;
                NewText("W" + r, box, 0.06f, y + 0.04f, 0.7f, y + 0.08f, e[1], 1.8f, HexColor("#c8cce0"));
                NewText("T" + r, box, 0.7f, y + 0.04f, 0.94f, y + 0.08f, e[2], 1.8f, HexColor("#9aa0b8"), TextAnchor.MiddleRight);
            }
            NewText("Hint", win, 0.645f, 0.87f, 0.965f, 0.92f, rows.Count > 1 ? "click a card to bring it to the front" : "", 1.8f, HexColor("#c8cce0"), TextAnchor.MiddleCenter);
            CloseX(pc, win, 0.92f, 0.005f, 0.975f, 0.045f, HexColor("#c0303c"), Color.white, "X");   // the window's close button
            pc.WinRefresh = () =>                                                               // keeps the cards' values and the headline current
            {
                // The card actions run first, and then the totals are recomputed. Today is the sum
                // of every rig's Hour values, and PCs without a rig add 0.
                foreach (System.Action r in refresh) r();
                total.text = Lang.T(Money(PendingUsd()));
                today.text = Lang.T("+" + Money(Pcs.Sum(o => o.Rig != null ? o.Rig.Hour.Sum() : 0f)) + " mined in the last 24 h");
            };
        }

        // One coin card: symbol, name, value and amount waiting, change today, and a Send
        // button on the front card. Returns its refresh action.
        private System.Action CoinCard(PcData pc, Transform t, int ci, float x0, float y0, float rot, bool front)
        {
            Coin c = coins[ci];
            // Back cards use the coin's accent blended 25% toward black, so the front card stands
            // out.
            Color accent = front ? c.Accent : Color.Lerp(c.Accent, Color.black, 0.25f);
            Image card = NewImage("Card" + c.Symbol, t, x0, y0, x0 + 0.33f, y0 + 0.4f, accent, border: true);
            // The angle is negated, so positive rot values in the layout table tilt the card
            // clockwise.
            card.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -rot);
            Outline shadow = card.gameObject.AddComponent<Outline>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.35f); shadow.effectDistance = new Vector2(4f, -6f);
            NewRaw("Shade", card.transform, 0f, 0f, 1f, 1f, DiagTex(), Color.white);       // diagonal shade
            NewIcon("Deco", card.transform, 0.7f, -0.02f, 1f, 0.42f, Gfx.Circle, new Color(1f, 1f, 1f, 0.08f));
            Image chip = NewIcon("Chip", card.transform, 0.06f, 0.07f, 0.17f, 0.25f, Gfx.Circle, new Color(0f, 0f, 0f, 0.3f));
            NewText("S", chip.transform, 0f, 0f, 1f, 1f, c.Symbol, 1.8f, Color.white, TextAnchor.MiddleCenter, bold: true);
            NewText("N", card.transform, 0.2f, 0.07f, 0.95f, 0.25f, c.Name, 2.8f, Color.white, bold: true);
            Text val = NewText("V", card.transform, 0.06f, 0.3f, 0.95f, ScrW, "", 6.2f, Color.white, bold: true);
            Text units = MonoText("U", card.transform, 0.06f, 0.6f, 0.95f, 0.74f, "", 2.4f, new Color(1f, 1f, 1f, 0.88f));
            float change = c.ChangePct(Pts24H);     // change over the last day
            NewText("Ch", card.transform, 0.06f, 0.8f, 0.55f, 0.93f, (change >= 0 ? "+" : "") + change.ToString("0.0", Inv) + "% today", 1.9f, new Color(1f, 1f, 1f, 0.85f), bold: true);
            // Only the front card gets an action. It offers Send while something is pending, and
            // otherwise shows a waiting note. Back cards are covered by a full-size hit button
            // that makes their coin the selection.
            if (front && pending[ci] > 0f) NewBtn("Send", card.transform, 0.62f, 0.78f, 0.95f, 0.94f, new Color(0f, 0f, 0f, 0.35f), "Send  >", 2.0f, Color.white, () => ReopenApp(pc, SendMined(ci)), 0.9f);
            else if (front) NewText("Wait", card.transform, 0.55f, 0.78f, 0.95f, 0.94f, "first coins soon", 1.8f, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleRight, bold: true);
            else HitBtn("Front", card.transform, 0f, 0f, 1f, 1f, new Color(1f, 1f, 1f, 0.12f), () => { pc.WalletSel = ci; ReopenApp(pc, ""); });
            // The returned closure reads pending[ci] and c.Price each time it runs, so later
            // changes show up on the next refresh without rebuilding the card.
            return () =>
            {
                val.text = Lang.T(Money(pending[ci] * c.Price));
                units.text = Lang.T(FmtQty(pending[ci]) + " " + c.Symbol);
            };
        }

        // Draws the values as a glowing line into the texture; `limit` adds a dashed line at that value.
        private void DrawTrace(Texture2D tex, float[] v, float lo, float hi, Color c, float limit)
        {
            const int W = TraceW, H = TraceH;
            // The buffer is shared across calls and is only reallocated when the texture size
            // changes. Every pixel is then cleared, because the buffer still holds the last drawn
            // graph.
            if (traceBuf == null || traceBuf.Length != W * H) traceBuf = new Color32[W * H];
            Color32 clear = new Color32(0, 0, 0, 0), redDim = new Color32(255, 74, 74, 200);
            for (int i = 0; i < traceBuf.Length; i++) traceBuf[i] = clear;
            // The dashed limit line.
            if (limit > lo && limit < hi)
            {
                // Values map linearly onto rows, with lo at row 4 and hi at row 108. The line is
                // two rows thick and drawn in runs of 8 pixels on and 8 pixels off.
                int ly = Mathf.RoundToInt((limit - lo) / (hi - lo) * 104f) + 4;
                for (int x = 0; x < W; x++)
                {
                    if ((x / 8) % 2 == 0) { traceBuf[ly * W + x] = redDim; traceBuf[(ly + 1) * W + x] = redDim; }
                }
            }
            Color32 line = c, glow = new Color(c.r, c.g, c.b, BoxGlow);
            int prevRow = -1;
            for (int x = 0; x < W; x++)
            {
                // Columns are spread evenly across the array. The first column reads v[0], the
                // last column reads v[v.Length - 1], and the columns in between interpolate the
                // two nearest values.
                float k = x / (W - 1f) * (v.Length - 1);   // position in the value array for this column
                int i0 = Mathf.FloorToInt(k), i1 = Mathf.Min(v.Length - 1, i0 + 1);
                float val = Mathf.Lerp(v[i0], v[i1], k - i0);
                // The Max guards against a zero range, and the clamp keeps out-of-range values on
                // the texture.
                int row = Mathf.Clamp(Mathf.RoundToInt((val - lo) / Mathf.Max(1e-3f, hi - lo) * 104f) + 4, 0, H - 1);
                // Fill from the previous row to this one, with a soft glow around the line.
                int r0 = prevRow < 0 ? row : Mathf.Min(prevRow, row), r1 = prevRow < 0 ? row : Mathf.Max(prevRow, row);
                // Steep jumps are joined vertically. With prevRow 20 and row 30, rows 19 to 31 get
                // the line color, and rows 16 to 18 and 32 to 34 get the glow. The first column
                // has no previous row, so it draws only around its own row.
                for (int y = Mathf.Max(0, r0 - 4); y <= Mathf.Min(H - 1, r1 + 4); y++)
                    traceBuf[y * W + x] = (y >= r0 - 1 && y <= r1 + 1) ? line : glow;
                prevRow = row;
            }
            tex.SetPixels32(traceBuf);
            // Apply uploads the pixels to the GPU without generating mipmaps.
            tex.Apply(false);
        }

        // A heartbeat-style pulse trace (or a flat line) in the given color.
        private Texture2D EcgTex(Color c, bool flat)
        {
            Texture2D t = new Texture2D(TraceW, TraceH, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            float[] beat = { 0, 0, 2, -2, 0, 0, BaseSystemWatts, -30, 6, 0, 0, 0, 4, 6, 3, 0 };   // the pulses
            // The beat pattern is repeated six times to give 96 samples. When flat is set, all
            // samples are zero and the result is a straight line at the middle of the range.
            float[] v = new float[beat.Length * 6]; for (int i = 0; i < v.Length; i++) v[i] = flat ? 0f : beat[i % beat.Length];
            // A limit of -999 lies below lo, so DrawTrace skips the dashed line.
            DrawTrace(t, v, -45f, 45f, c, -999f);   // no limit line
            return t;
        }
    }
}
