/*
 * Builds and runs a supplier shop: a van-and-shelf catalogue panel with a bag and a pay button,
 * plus a spawned character the player interacts with. ShopBuild draws the whole panel from shared
 * state: the current tab and page, the cart dictionary with its separate insertion-order list, and
 * the warn and info strings. Every handler (ShopAdd, the tab and pager buttons, ShopPay) changes
 * that state and then calls ShopRebuild. ShopPayInner checks cash and inventory room before it
 * hands over any item, and charges only for the units actually given. SpawnSupplier clones an
 * existing city character, chosen by FindSourceAvatar, and makes the clone an interactable
 * trigger.
 */
using MelonLoader;
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        private void ShopBuild()
        {
            // The shorthand P is the parent for every top-level element below. Elements are placed
            // by anchor fractions of this panel: x-min, y-min, x-max, y-max.
            Transform P = shopPanel;
            // The catalogue in the game UI: the van, an icon on a box, a price sticker,
            // stars for how good it is, and a hover sheet.
            float money = CashBalance();

            // the van lot you pull up to, and the van itself
            NewRaw("Sky", P, 0, 0, 1, 1, GradTex(HexColor("#0a0d18"), HexColor("#141a2a"), false), Color.white);
            // The uvRect sets how many times the brick texture repeats: 3 across and 13 down on
            // each side wall.
            var wl = NewRaw("WallL", P, 0, 0, 0.11f, 0.926f, BrickTex(), Color.white); wl.uvRect = new Rect(0, 0, 3, 13);
            var wr = NewRaw("WallR", P, 0.89f, 0, 1, 0.926f, BrickTex(), Color.white); wr.uvRect = new Rect(0, 0, 3, 13);
            NewImage("Ground", P, 0, 0.926f, 1, 1, HexColor("#0e1016"), false);
            NewRaw("VanShadow", P, 0.12f, 0.915f, 0.88f, FrameRight, ShadowTex(), new Color(0, 0, 0, 0.8f));
            // The two x values place the rear wheels. Each wheel is 0.0833 wide, so the first
            // spans 0.208 to 0.2913.
            foreach (float wx in new float[] { 0.208f, 0.708f })
            {
                // Rim and hub are children of the wheel, so their anchors are fractions of the
                // wheel: the rim fills 0.2625 to 0.7375 and the hub 0.38 to 0.62, giving
                // concentric circles.
                var wh = NewIcon("Wheel", P, wx, 0.806f, wx + 0.0833f, 0.954f, Gfx.Circle, HexColor("#0b0b0b"));
                NewIcon("Rim", wh.transform, 0.2625f, 0.2625f, 0.7375f, 0.7375f, Gfx.Circle, HexColor("#3a3d42"));
                NewIcon("Hub", wh.transform, 0.38f, 0.38f, 0.62f, 0.62f, Gfx.Circle, HexColor("#6a6e75"));
            }
            // Anything created after the van on the same parent is drawn over it, so the tail
            // lights and cargo layers come after it.
            var van = NewImage("Van", P, 0.13f, 0.065f, 0.87f, 0.86f, HexColor("#cfd2d6"), true);
            NewImage("Roof", van.transform, 0.02f, 0, 0.98f, 0.03f, HexColor("#e4e6ea"), false);
            var tailL = NewImage("TailL", P, 0.137f, 0.30f, 0.152f, 0.39f, HexColor("#c0303c"), true);
            Glow(tailL, HexColor("#ff3040"));
            var tailR = NewImage("TailR", P, 0.848f, 0.30f, 0.863f, 0.39f, HexColor("#c0303c"), true);
            Glow(tailR, HexColor("#ff3040"));
            // The cargo bed, light beam and shade share one rectangle. They stack in creation
            // order: planks, then the gradient, then the vignette on top.
            var bed = NewRaw("Cargo", P, 0.155f, DefPhotoLift, 0.845f, 0.785f, PlankTex(), Color.white);
            bed.uvRect = new Rect(0, 0, 11, 1);
            var beam = NewRaw("CargoLight", P, 0.155f, DefPhotoLift, 0.845f, 0.785f, GradTex(new Color(1f, 0.78f, 0.47f, SlideOut), new Color(1f, 0.78f, 0.47f, 0f), true), Color.white);
            beam.uvRect = new Rect(-0.15f, -0.45f, 1.2f, DeskW);
            NewRaw("CargoShade", P, 0.155f, DefPhotoLift, 0.845f, 0.785f, VignetteTex(), new Color(0, 0, 0, 0.55f));
            var bumper = NewImage("Bumper", P, 0.155f, 0.795f, 0.845f, 0.845f, HexColor("#9a9ea4"), true);

            // The balance was read once at the top of the build, so it stays fixed until the next
            // rebuild.
            NewText("Cash", P, 0.14f, 0.012f, ScrW, 0.058f, "your cash  " + Cash(money), 2.2f, HexColor("#7dff8a"), TextAnchor.MiddleLeft, true);
            NewText("Esc", P, 0.4f, 0.012f, 0.8f, 0.058f, "Esc - walk away", 1.9f, HexColor("#8a93a6"), TextAnchor.MiddleRight, false);
            // The close button calls LeaveByteShop directly and does not rebuild.
            NewBtn("Close", P, 0.82f, 0.012f, 0.865f, 0.058f, HexColor("#c0303c"), "X", 2.2f, Color.white, () => LeaveByteShop(), 0.9f);

            // The tab strip is 0.445 wide in total and is split evenly. With 5 tabs, each would be
            // 0.089 wide.
            float bw = 0.445f / ShopTabs.Length;
            for (int ti = 0; ti < ShopTabs.Length; ti++)
            {
                // This copies the loop index so each button's lambda keeps its own tab number.
                // Capturing ti itself would give every button the final value.
                int tab = ti;
                float bx = 0.165f + ti * bw;
                // The selected tab is drawn yellow and the others cream. A 0.002 inset on both
                // sides leaves gaps between tabs.
                var b = NewImage("Tab" + ti, P, bx + 0.002f, 0.118f, bx + bw - 0.002f, 0.158f, ti == shopTab ? HexColor("#ffd23d") : HexColor("#e9e1cf"), false);
                // The tilt cycles through -2, 0 and +2 degrees: ti 0 gives -2, ti 1 gives 0, ti 2
                // gives +2, then it repeats.
                b.rectTransform.localRotation = Quaternion.Euler(0, 0, (ti % 3 - 1) * 2f);
                b.raycastTarget = true;
                var btn = b.gameObject.AddComponent<Button>();
                Style(btn, b, 0.92f);
                // Switching tab resets the page to 0 before rebuilding, so the new tab opens on
                // its first shelf.
                Wire(btn, () => { shopTab = tab; shopPage = 0; ShopRebuild(); });
                NewText("L", b.transform, 0.04f, 0, 0.96f, 1, ShopTabs[ti].ToUpperInvariant(), 1.8f, HexColor("#2b2118"), TextAnchor.MiddleCenter, true);
            }

            var shown = new List<ShopItem>();
            // Tab 0 shows every item; any other tab keeps only items whose Tab matches.
            foreach (var it in ShopItems()) if (shopTab == 0 || it.Tab == shopTab) shown.Add(it);
            // Ceiling division with at least one page. If ShopPerPage were 15, 16 items would give
            // (16+14)/15 = 2 pages, and 0 items would still give 1.
            int pages = Mathf.Max(1, (shown.Count + ShopPerPage - 1) / ShopPerPage);
            // The saved page can exceed the new page count after a tab change or when items
            // disappear, so it is clamped back into range.
            shopPage = Mathf.Clamp(shopPage, 0, pages - 1);

            for (int shelf = 0; shelf < 3; shelf++)
            {
                // Three shelves stacked 0.205 apart: y starts at 0.18, 0.385 and 0.59. The slot
                // loop below uses the same spacing, so boxes sit on these planks.
                float sy = 0.18f + shelf * 0.205f;
                var wood = NewImage("Shelf" + shelf, P, 0.165f, sy + 0.168f, 0.61f, sy + 0.188f, HexColor("#8a6038"), false);
                NewImage("ShelfShade", wood.transform, 0, 0.5f, 1, 1, HexColor("#4a3019"), false);
                NewRaw("ShelfShadow", P, 0.165f, sy + 0.188f, 0.61f, sy + 0.200f, GradTex(new Color(0, 0, 0, 0.5f), new Color(0, 0, 0, 0f), false), Color.white);
            }
            for (int slot = 0; slot < ShopPerPage; slot++)
            {
                // The slot maps to an index in the filtered list. The loop stops early on the last
                // page, where fewer items remain.
                int idx = shopPage * ShopPerPage + slot;
                if (idx >= shown.Count) break;
                var it = shown[idx];
                // Five boxes per shelf. For example, slot 7 is row 1, column 2, giving sy = 0.385
                // and bx = 0.172 + 2 × 0.0875 = 0.347.
                int row = slot / 5, col = slot % 5;
                float sy = 0.18f + row * 0.205f;
                float bx = 0.172f + col * 0.0875f;
                var box = NewImage("Box" + slot, P, bx, sy + 0.005f, bx + 0.082f, sy + 0.168f, Color.white, false);
                box.raycastTarget = true;
                var btn = box.gameObject.AddComponent<Button>();
                btn.targetGraphic = box;
                // The button tint is tClear normally and when selected, and a translucent yellow
                // on hover (alpha 0.18) and press (alpha 0.35). The box's own colour is white, so
                // the tint decides what shows.
                var cb = UnityEngine.UI.ColorBlock.defaultColorBlock;
                cb.normalColor = tClear; cb.selectedColor = tClear;
                cb.highlightedColor = new Color(1f, 0.82f, 0.24f, 0.18f);
                cb.pressedColor = new Color(1f, 0.82f, 0.24f, 0.35f);
                btn.colors = cb;
                // The id is copied into a local so the click lambda adds this item and not a later
                // one. Each click adds one unit through ShopAdd.
                string id = it.Id;
                Wire(btn, () => ShopAdd(id, 1));
                var hrt = box.rectTransform;
                // The box's RectTransform is passed to both hover callbacks, so ShopHover knows
                // which box the pointer is over.
                OnHover(box.gameObject, () => ShopHover(it, hrt, true), () => ShopHover(it, hrt, false));

                // Items without an icon still get a clickable box with a price sticker, just no
                // picture.
                if (it.Icon != null)
                {
                    var ic = NewIcon("Icon", box.transform, 0.02f, 0.06f, 0.98f, 0.98f, it.Icon, Color.white);
                    var sh = ic.gameObject.AddComponent<Outline>();
                    sh.effectColor = new Color(0, 0, 0, 0.45f);
                    sh.effectDistance = new Vector2(3, -5);
                }
                // the price sticker
                var tag = NewImage("Price", box.transform, 0.46f, 0.02f, 1.06f, 0.20f, HexColor("#ffd23d"), true);
                // The sticker's x-max of 1.06 pushes it past the box edge, and it is tilted -6
                // degrees.
                tag.rectTransform.localRotation = Quaternion.Euler(0, 0, -6);
                NewText("P", tag.transform, 0.03f, 0, 0.97f, 1, Cash(it.Price), 2f, HexColor("#3a2a00"), TextAnchor.MiddleCenter, true);
                // stars - how good it is
                if (it.Tier > 0)
                {
                    // The star strip only appears when Tier is above zero.
                    var tagb = NewImage("Tier", box.transform, 0.02f, 0.84f, 0.56f, 0.98f, new Color(0, 0, 0, 0.7f), true);
                    TierStars(tagb.transform, 0.06f, 0.15f, 0.94f, 0.85f, it.Tier);
                }
                int inBag;
                // TryGetValue leaves inBag at 0 for items not in the cart, so no badge is drawn
                // for them.
                shopCart.TryGetValue(id, out inBag);
                if (inBag > 0)
                {
                    var inB = NewImage("InBag", box.transform, 0.66f, 0.80f, 1f, 0.98f, HexColor("#2a8a3e"), true);
                    NewText("N", inB.transform, 0, 0, 1, 1, "x" + inBag, 1.8f, Color.white, TextAnchor.MiddleCenter, true);
                }
            }
            // An empty filtered list shows a single message instead of boxes.
            if (shown.Count == 0) NewText("None", P, 0.17f, 0.35f, ScrW, 0.5f, "Nothing in this box.", 2.4f, HexColor("#f3e2c0"), TextAnchor.MiddleCenter, true);

            // the side note and the shelf pager
            NewText("Quote", bumper.transform, 0.02f, 0, 0.55f, 1, "Byte: \"cash only. no receipts. no refunds.\"", 1.8f, HexColor("#2b2b2b"), TextAnchor.MiddleLeft, true);
            // The pager buttons are only built when there is more than one page.
            if (pages > 1)
            {
                // Previous wraps around: on page 0 of 3, (0 - 1 + 3) % 3 = 2, the last page. Next
                // wraps the other way with % pages.
                NewBtn("Prev", bumper.transform, ScrW, 0.12f, 0.66f, 0.88f, HexColor("#5a5e64"), "<", 2f, Color.white, () => { shopPage = (shopPage - 1 + pages) % pages; ShopRebuild(); }, 0.9f);
                NewText("Page", bumper.transform, 0.66f, 0, 0.84f, 1, "shelf " + (shopPage + 1) + " / " + pages, 1.9f, HexColor("#2b2b2b"), TextAnchor.MiddleCenter, true);
                NewBtn("Next", bumper.transform, 0.84f, 0.12f, 0.9f, 0.88f, HexColor("#5a5e64"), ">", 2f, Color.white, () => { shopPage = (shopPage + 1) % pages; ShopRebuild(); }, 0.9f);
            }

            // The bag: every item you pick sits in it as its own tag. Take one back
            // here, then settle the bill underneath.
            var bag = NewImage("Bag", P, 0.625f, 0.115f, 0.835f, 0.775f, new Color(0.08f, 0.06f, 0.04f, 0.82f), true);
            // B is the bag panel. Everything below up to the pay button is anchored inside it, not
            // the main panel.
            var B = bag.transform;
            NewIcon(SupplierName, B, 0.04f, 0.02f, 0.25f, 0.13f, SupplierPicture(), Color.white);
            NewText("Title", B, 0.27f, 0.02f, 0.97f, 0.075f, "Byte's van", 2.4f, HexColor("#ffd23d"), TextAnchor.MiddleLeft, true);
            // A positive meetEnd shows a closing time formatted by MeetClock; otherwise the van
            // reads as simply open.
            NewText("Open", B, 0.27f, 0.075f, 0.97f, 0.12f, meetEnd > 0 ? "open until " + MeetClock(meetEnd) : "open now", 1.8f, HexColor("#e8d8b8"), TextAnchor.MiddleLeft, false);

            NewText("BagL", B, 0.05f, 0.14f, 0.95f, 0.18f, "YOUR BAG", 1.9f, HexColor("#c8b898"), TextAnchor.MiddleLeft, true);
            float total = 0f;
            int chips = 0;
            // The order list is walked rather than the dictionary, so tags appear in the order
            // items were first added. Quantities come from shopCart.
            foreach (string rid in shopCartOrder)
            {
                int q;
                // Ids with no quantity or zero quantity are skipped and do not take a tag slot.
                if (!shopCart.TryGetValue(rid, out q) || q <= 0) continue;
                ShopItem inf = ShopFind(rid);
                // Ids with no catalogue entry add nothing to the total and get no tag.
                if (inf == null) continue;
                // The total counts every valid cart line, including ones past the six visible
                // tags.
                total += inf.Price * q;
                // Only six tags fit. Further lines are still counted in chips so the "+ n more"
                // line can report them.
                if (chips >= 6) { chips++; continue; }
                // Tags are 0.064 tall on a 0.072 pitch. The sixth tag (chips 5) spans 0.55 to
                // 0.614, just above the "more" line at 0.62.
                float cy = 0.19f + chips * 0.072f;
                var chip = NewImage("Tag" + chips, B, 0.04f, cy, 0.96f, cy + 0.064f, HexColor("#f3ead2"), true);
                // Tags tilt -1.2, 0 and +1.2 degrees in turn.
                chip.rectTransform.localRotation = Quaternion.Euler(0, 0, (chips % 3 - 1) * 1.2f);
                NewText("N", chip.transform, 0.04f, 0, 0.56f, 1, ShortName(inf), 1.8f, HexColor("#2b2118"), TextAnchor.MiddleLeft, true);
                NewText("Q", chip.transform, 0.56f, 0, 0.66f, 1, "x" + q, 1.8f, HexColor("#8a6a3a"), TextAnchor.MiddleLeft, true);
                NewText("P", chip.transform, 0.64f, 0, 0.86f, 1, Cash(inf.Price * q), 1.8f, HexColor("#2b2118"), TextAnchor.MiddleRight, true);
                // The minus button removes one unit of this id through ShopAdd; at zero the line
                // leaves the cart.
                NewBtn("Minus", chip.transform, 0.875f, 0.15f, 0.98f, 0.85f, HexColor("#c0303c"), "-", 2f, Color.white, () => ShopAdd(rid, -1), 0.9f);
                chips++;
            }
            if (chips == 0) NewText("Empty", B, 0.06f, 0.20f, 0.94f, 0.42f, "Empty.\nClick a box on the shelf\nto put it in the bag.", 1.9f, HexColor("#c8b898"), TextAnchor.MiddleCenter, false);
            else if (chips > 6) NewText("More", B, 0.06f, 0.62f, 0.94f, 0.66f, "+ " + (chips - 6) + " more", 1.8f, HexColor("#c8b898"), TextAnchor.MiddleCenter, false);

            NewText("TotalL", B, 0.05f, 0.68f, 0.45f, 0.75f, "Total", 2.4f, Color.white, TextAnchor.MiddleLeft, true);
            // The total turns cDown when it exceeds the cash read at the start of the build.
            NewText("TotalV", B, 0.40f, 0.68f, 0.95f, 0.75f, Cash(total), 2.8f, total > money ? cDown : HexColor("#ffd23d"), TextAnchor.MiddleRight, true);
            // A stored warning from a failed payment takes priority. A shortage warning is only
            // generated when none is stored, and info text shows only when there is no warning of
            // either kind.
            string warn = shopWarn;
            if (string.IsNullOrEmpty(warn) && total > money) warn = "Not enough cash on you (" + Money(money) + ").";
            if (!string.IsNullOrEmpty(warn)) NewText("Warn", B, 0.04f, 0.75f, 0.96f, 0.83f, warn, 1.8f, cDown, TextAnchor.MiddleCenter, true);
            else if (!string.IsNullOrEmpty(shopInfo)) NewText("Info", B, 0.04f, 0.75f, 0.96f, 0.83f, shopInfo, 1.8f, cUp, TextAnchor.MiddleCenter, true);
            // canPay only changes the button colour. The click always calls ShopPay, and
            // ShopPayInner repeats the total and cash checks itself.
            bool canPay = total > 0 && total <= money;
            NewBtn("Pay", B, 0.05f, 0.84f, 0.95f, 0.97f, canPay ? HexColor("#2a8a3e") : new Color(0.25f, 0.25f, 0.3f, 1f),
                total > 0 ? "PAY " + Cash(total) + " CASH" : "PAY CASH", 2.4f, Color.white, () => ShopPay(), 0.9f);

            // the hover sheet, off to the side
            var hp = NewImage("Hover", P, 0.2f, 0.2f, 0.4f, 0.4f, HexColor("#f7f0dc"), true);
            var hol = hp.gameObject.AddComponent<Outline>();
            hol.effectColor = new Color(0, 0, 0, 0.55f);
            hol.effectDistance = new Vector2(4, -6);
            // The sheet and its name, stars and spec parts are kept in fields so hover callbacks
            // can reach them after the build returns.
            shopHover = hp.rectTransform;
            shopHoverName = NewText("N", hp.transform, 0.06f, 0.05f, 0.94f, 0.36f, "", 2f, HexColor("#2b2118"), TextAnchor.MiddleLeft, true);
            shopHoverStars = NewRT("Stars", hp.transform, 0.06f, 0.37f, 0.4f, 0.5f);
            shopHoverSpec = NewText("S", hp.transform, 0.06f, 0.51f, 0.94f, 0.71f, "", 1.8f, HexColor("#2b2118"), TextAnchor.MiddleLeft, false);
            var hb = NewImage("Click", hp.transform, 0.06f, 0.75f, 0.94f, 0.94f, HexColor("#2b2118"), true);
            NewText("T", hb.transform, 0, 0, 1, 1, "click: into the bag", 1.8f, HexColor("#ffd23d"), TextAnchor.MiddleCenter, true);

            // The sheet starts hidden; only the hover callbacks bring it up.
            hp.gameObject.SetActive(false);
        }

        /// <summary>
        /// The value is rounded before formatting with no decimals, so 1234.6 shows as 1235.
        /// Mathf.Round sends exact halves to the even number, so 2.5 becomes 2.
        /// </summary>
        private static string Cash(float v) { return "$" + Mathf.Round(v).ToString("N0", Inv); }

        private static string ShortName(ShopItem it)
        {
            // The short name from the Hardware definition is used when one exists; otherwise the
            // item's full name.
            var def = Hardware.Get(it.Id);
            return def != null ? def.Short : it.Name;
        }

        /// <summary>
        /// This changes the cart by delta and keeps shopCart and shopCartOrder in step. Every id in
        /// the order list should have a positive count.
        /// </summary>
        private void ShopAdd(string id, int delta)
        {
            int cur;
            shopCart.TryGetValue(id, out cur);
            // The quantity is clamped to 0 to ShopMaxQty. A -1 on an absent id gives 0, so the
            // removal branch runs and does nothing.
            cur = Mathf.Clamp(cur + delta, 0, ShopMaxQty);
            if (cur > 0)
            {
                shopCart[id] = cur;
                // The Contains check keeps each id in the order list once. A re-added id goes to
                // the end.
                if (!shopCartOrder.Contains(id)) shopCartOrder.Add(id);
            }
            else
            {
                shopCart.Remove(id);
                shopCartOrder.Remove(id);
            }
            // Any cart change clears both messages, so stale payment results are not shown over
            // the new contents.
            shopWarn = ""; shopInfo = "";
            ShopRebuild();
        }

        private void ShopPay()
        {
            // This wraps the purchase so an exception turns into an on-screen warning. The rebuild
            // in the catch is guarded as well, so a second failure is swallowed.
            try { ShopPayInner(); }
            catch (Exception e)
            {
                LoggerInstance.Warning("Paying Byte failed: " + e);
                shopWarn = "Something went wrong - try again.";
                try { ShopRebuild(); } catch { }
            }
        }

        private void ShopPayInner()
        {
            float total = 0f;
            // The total is summed from the dictionary; ids missing from the catalogue contribute
            // nothing.
            foreach (var kv in shopCart)
            {
                var it = ShopFind(kv.Key);
                if (it != null) total += it.Price * kv.Value;
            }
            // An empty cart, or one with only unknown ids, returns without a message or rebuild.
            if (total <= 0f) return;
            // Cash is read again here, not taken from the build, because the balance may have
            // changed since the panel was drawn.
            float money = CashBalance();
            if (total > money)
            {
                // only cash on hand counts here, so say that plainly
                shopWarn = "Not enough cash on you (" + Money(money) + ").";
                ShopRebuild();
                return;
            }

            // work out the whole order up front, so a failed check spends nothing
            var want = new List<KeyValuePair<string, int>>();
            // The request list follows picking order and holds only positive quantities, for the
            // space check.
            foreach (string id in shopCartOrder)
            {
                int q;
                if (shopCart.TryGetValue(id, out q) && q > 0) want.Add(new KeyValuePair<string, int>(id, q));
            }
            // InvSlotsShort reports how many slots are missing. Zero means everything fits, and 99
            // or more is treated as a failed check, not a real count.
            int slots = InvSlotsShort(want);
            if (slots > 0)
            {
                // no room means no sale - a claim that can't actually be handed over is how you
                // lose an item while still paying for it
                shopWarn = slots >= 99
                    ? "Could not check your inventory - try again."
                    : "Not enough space in your inventory. Free " + slots + " more slot" + (slots == 1 ? "" : "s") + " or take less.";
                shopInfo = "";
                ShopRebuild();
                return;
            }

            float paid = 0f;
            int bagged = 0, left = 0;
            // This loops over a copy because finished ids are removed from shopCartOrder inside
            // the loop.
            foreach (string id in new List<string>(shopCartOrder))
            {
                int q;
                // Ids absent from the dictionary are skipped; ids unknown to the catalogue stay in
                // the cart.
                if (!shopCart.TryGetValue(id, out q)) continue;
                var it = ShopFind(id);
                if (it == null) continue;

                int gave = 0;
                // Units are given one at a time until InvGive fails, and each given unit adds its
                // price. With q = 3 and room for 2, gave = 2, paid = 2 × price, and 1 unit stays
                // in the cart.
                while (gave < q && InvGive(id)) { gave++; paid += it.Price; }
                bagged += gave;
                left += q - gave;

                // an item with nowhere to sit stays in the bag for next time, not silently gone
                if (gave >= q) { shopCart.Remove(id); shopCartOrder.Remove(id); }
                else shopCart[id] = q - gave;
            }

            // Money is charged once, after giving, for the given units only. Nothing is charged if
            // no unit was handed over.
            if (paid > 0f)
            {
                try { NetworkSingleton<MoneyManager>.Instance.ChangeCashBalance(-paid, true, true); }
                catch (Exception e) { LoggerInstance.Warning("Cash payment failed: " + e.Message); }
                MeetDealDone();
                LoggerInstance.Msg("Bought " + bagged + " item(s) from Byte for " + Money(paid) + ".");
            }

            // There are three outcomes. Everything fits: no warning and a thank-you. Some fit:
            // "Paid for N, no room for M". Nothing fits: no room.
            shopWarn = left > 0 ? (bagged > 0 ? "Paid for " + bagged + ". No room for " + left + " more - make space and pay again." : "No room in your inventory.") : "";
            shopInfo = left == 0 ? "Byte: \"pleasure doing business.\"" : "";
            ShopRebuild();
        }

        /// <summary>
        /// Any earlier supplier is destroyed first, so at most one exists. Returns true on success,
        /// and SupplierLog holds the steps taken either way.
        /// </summary>
        internal bool SpawnSupplier(Vector3 feet, float yaw)
        {
            DespawnSupplier();
            var sb = new System.Text.StringBuilder();
            try
            {
                var body = BuildSupplierBody(feet, yaw, sb);
                // A null body means no character could be copied; the builder's log line is kept
                // for SupplierLog.
                if (body == null) { supplierLog = sb.ToString(); return false; }
                body.name = "CryptoTrader_Supplier";
                supplier = body;
                KeepAwake(body.GetComponent<Il2CppScheduleOne.AvatarFramework.Avatar>(), body, false);

                // His own collision is switched off so you can walk through him;
                // a trigger box below makes him interactable instead.
                var avatar = body.GetComponent<Il2CppScheduleOne.AvatarFramework.Avatar>();
                try { if (avatar != null) avatar.SetAvatarCollidersEnabled(false); } catch { }
                // Colliders are disabled on inactive children too, since true includes them. Only
                // the trigger box added below remains.
                foreach (var c in body.GetComponentsInChildren<Collider>(true)) c.enabled = false;
                var io = body.AddComponent<Il2CppScheduleOne.Interaction.InteractableObject>();
                // The prompt text depends on meetByteHere and goes through Lang.T.
                io.SetMessage(Lang.T(meetByteHere ? "Buy from Byte" : "Talk to Byte"));
                io.MaxInteractionRange = 2.5f;
                io.onInteractStart.AddListener(Compat.UA(() => OnSupplierInteract()));
                var box = body.AddComponent<BoxCollider>();
                // Box sizes are divided by the body's scale so the trigger keeps its world size.
                // At scale 0.5, the centre 0.9 becomes 1.8 locally, which is 0.9 in the world. The
                // 0.01 floor prevents division by zero.
                float scaleY = Mathf.Max(0.01f, body.transform.localScale.y);
                box.center = new Vector3(0, 0.9f / scaleY, 0);
                box.size = new Vector3(0.7f / scaleY, 1.85f / scaleY, ScrW / scaleY);
                box.isTrigger = true;
                // the interaction layer, so the game's interaction raycast can find him
                box.gameObject.layer = InteractionLayer();

                var anchor = new GameObject("PromptPoint");
                anchor.transform.SetParent(body.transform, false);
                // The prompt anchor sits 1.15 world units up, with the same scale division as the
                // trigger box.
                anchor.transform.localPosition = new Vector3(0, 1.15f / Mathf.Max(0.01f, body.transform.localScale.y), 0);
                io.displayLocationPoint = anchor.transform;

                sb.Append("Spawned at ").Append(VecText(feet)).Append('.');
                supplierLog = sb.ToString();
                LoggerInstance.Msg("Supplier: " + supplierLog.Replace("\n", " | "));
                return true;
            }
            catch (Exception e)
            {
                // On any exception, the partial body is destroyed so SupplierSpawned reports
                // false.
                supplierLog = sb.Append("Spawn failed: ").Append(e.Message).ToString();
                LoggerInstance.Warning("Supplier spawn failed: " + e);
                DespawnSupplier();
                return false;
            }
        }

        // He is built by copying a character who is actually standing in the city,
        // and placed at the given feet position and facing.
        private GameObject BuildSupplierBody(Vector3 feet, float yaw, System.Text.StringBuilder log)
        {
            // The source is an avatar already in the scene. Without one, nothing is built and the
            // caller gets null.
            var source = FindSourceAvatar(log);
            if (source == null) { log.Append("No game character found to copy."); return null; }

            // The clone is placed at the feet position and turned only around the vertical axis by
            // yaw.
            var go = UnityEngine.Object.Instantiate(source.gameObject, feet, Quaternion.Euler(0, yaw, 0));
            // The clone has no parent, so it takes the source's world scale. This keeps its size
            // even if the source sat under a scaled parent.
            go.transform.localScale = source.transform.lossyScale;
            // keep the size he was copied at, and note it in the log
            log.Append("size ").Append(source.transform.lossyScale.y.ToString("0.00", Inv)).Append('\n');
            go.SetActive(true);
            var av = go.GetComponent<Il2CppScheduleOne.AvatarFramework.Avatar>();
            if (av != null) { try { av.SetVisible(true); } catch { } }
            RemoveLeftovers(go, av, log);

            // The order matters: leftovers are removed, then the body is dressed, then layers are
            // repainted, then ShrinkFeet runs on the finished body.
            DressSupplier(av, log);
            // redraw his appearance layers once he is dressed
            try { if (av != null) CallMethod(av.Appearance, "RepaintLayers"); } catch { }
            ShrinkFeet(av, log);
            return go;
        }

        internal void DespawnSupplier()
        {
            // Object.Destroy takes effect at the end of the frame. The field is cleared at once so
            // SupplierSpawned turns false immediately.
            if (supplier != null) UnityEngine.Object.Destroy(supplier);
            supplier = null;
        }

        internal bool SupplierSpawned { get { return supplier != null; } }
        /// <summary>
        /// Never returns null, even before the first spawn.
        /// </summary>
        internal string SupplierLog { get { return supplierLog ?? ""; } }

        private Il2CppScheduleOne.AvatarFramework.Avatar FindSourceAvatar(System.Text.StringBuilder log)
        {
            // Three levels of preference: a first pass looks for one specific first name; the
            // second pass takes the first suitable male avatar and also records the first male as
            // a fallback.
            Il2CppScheduleOne.AvatarFramework.Avatar source = null, fallback = null;
            string sourceName = null, fallbackName = null;
            var npcs = UnityEngine.Object.FindObjectsOfType<Il2CppScheduleOne.NPCs.NPC>();
            // Trent is the preferred body; otherwise a male character with no accessories
            // and no respirator, and failing that the first male character found.
            foreach (var n in npcs)
            {
                try
                {
                    // Each NPC is read inside a try, so one that throws is skipped and the search
                    // goes on.
                    if (n == null || n.FirstName != "Trent" || n.Avatar == null) continue;
                    log.Append("Body copied from Trent.\n");
                    return n.Avatar;
                }
                catch { }
            }
            // The fallback pass runs only if the name search returned nothing.
            foreach (var n in npcs)
            {
                Il2CppScheduleOne.AvatarFramework.Avatar av = null;
                try
                {
                    av = n.Avatar;
                }
                catch { }
                if (av == null) continue;
                bool male = false;
                // The gender text must start with "Male". "Female" contains "male" at index 2, not
                // 0, so it is excluded.
                try { male = av.Appearance != null && av.Appearance.Gender.ToString().IndexOf("Male", StringComparison.OrdinalIgnoreCase) == 0; }
                catch { }
                if (!male) continue;
                // An avatar counts as plain only with no Accessory components, inactive ones
                // included, and no AvatarObject whose name contains "respirator".
                bool clean = av.GetComponentsInChildren<Il2CppScheduleOne.AvatarFramework.Accessory>(true).Length == 0;
                if (clean)
                    foreach (var device in av.GetComponentsInChildren<Il2CppScheduleOne.Core.Avatar.AvatarObject>(true))
                    {
                        if (device == null || (device.Name ?? "").IndexOf("respirator", StringComparison.OrdinalIgnoreCase) < 0) continue;
                        clean = false; // still wearing one
                        break;
                    }
                // One first name is never picked as the plain choice, but that NPC can still
                // become the fallback.
                if (clean && n.FirstName != "George") { source = av; sourceName = n.FirstName; break; }
                // The fallback is the first male seen, whether or not he is plain.
                if (fallback == null) { fallback = av; fallbackName = n.FirstName; }
            }
            // With no plain match the fallback is used; if there were no male avatars at all, the
            // result is null.
            if (source == null) { source = fallback; sourceName = fallbackName; }
            // source equals fallback only when the fallback was used, because a clean match breaks
            // out before fallback is set for that NPC.
            if (source != null) log.Append("Body copied from ").Append(sourceName).Append(source == fallback ? " (no clean character found)" : "").Append(".\n");
            return source;
        }
    }
}
