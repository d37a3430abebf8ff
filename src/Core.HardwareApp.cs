/*
 * Builds and refreshes the hardware app window for one rig PC. The rack of slots goes on the left,
 * and power and cooling dials, a selected-part card and a paged parts bin go on the right. Every
 * click only changes the PC's selection or page fields, or calls InstallPart or RemovePart, and
 * then calls ReopenApp, which rebuilds the window from that state. Live values are not drawn at
 * build time; they come from the WinRefresh delegate, which re-evaluates the rig and moves the
 * dial needles, lamp and check line. The dials are layered radially filled ring images with a
 * separately rotated needle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MelonLoader;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIText = UnityEngine.UI.Text;
using UIButton = UnityEngine.UI.Button;
using UILayoutElement = UnityEngine.UI.LayoutElement;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;

namespace CryptoMod;

public partial class Core : MelonMod
{
    /* ----------------- the rack app: cards, buttons, lamps ----------------- */

    void BuildHardwareApp(PcData pc)
    {
        var r = RigOf(pc);
        var t = pc.WinContent;
        pc.WinBg.color = HexColor("#1a1b20");

        /* left: the rack, top unit = top shelf */
        var rack = NewImage("Rack", t, 0.02f, 0.025f, 0.505f, 0.975f, HexColor("#2d2f36"), true);
        var inner = NewImage("In", rack.transform, 0.018f, 0.012f, 0.982f, 0.988f, HexColor("#111216"), true);
        var rt = inner.transform;
        // Rack order from top to bottom, one entry per drawn unit. The value -100 is a sentinel
        // for the row that groups all case fans. Slots 5 and 6 are the slots treated as
        // ASIC-pluggable throughout this method. With 14 entries, each unit gets a height of H =
        // 1/14 of the inner rack.
        int[] units = { SlotBoard, 4, 8, 9, 10, SlotSsd, 0, 1, 2, 3, -100, 7, 5, 6 };
        float H = 1f / units.Length;
        for (int i = 0; i < units.Length; i++)
        {
            int s = units[i];
            bool fans = s == -100;
            int nf = 0; float fw = 0f; int firstFan = -1;
            // Only the fan row sums over every fan slot: nf counts fitted fans, fw adds up their
            // watts, and firstFan remembers the first filled slot so that a click selects it.
            if (fans) for (int x = 0; x < FanSlots; x++)
            { var p = Hardware.Get(r.Fans[x]); if (p != null) { nf++; fw += p.Watts; if (firstFan < 0) firstFan = x; } }
            var part = fans ? null : Hardware.Get(SlotPart(r, s));
            bool has = fans ? nf > 0 : part != null;
            // A bin selection overrides the rack, so no unit is highlighted while SelBox is set.
            // The fan row counts as selected for any slot at or above SlotFan0.
            bool selected = pc.SelBox == null && (fans ? pc.SelSlot >= SlotFan0 : pc.SelSlot == s);
            // Each unit is inset by 9% of its height on both edges, which leaves a gap between
            // shelves. The selected unit is shifted right by 0.025 to stand out.
            float y0 = i * H + H * 0.09f, y1 = (i + 1) * H - H * 0.09f;
            float xo = selected ? 0.025f : 0f;
            var u = NewImage("U" + i, rt, 0.02f + xo, y0, 0.98f + xo * 0.4f, y1, selected ? HexColor("#3e4048") : HexColor("#30333a"), true);
            var ut = u.transform;
            // If no fan is fitted, Mathf.Max turns firstFan -1 into 0, so clicking the fan row
            // selects the first fan slot.
            int target = fans ? SlotFan0 + Mathf.Max(0, firstFan) : s;
            HitBtn("Hit", ut, 0f, 0f, 1f, 1f, new Color(1, 1, 1, 0.07f), () => { pc.SelSlot = target; pc.SelBox = null; ReopenApp(pc); });
            if (selected) Frame("Sel", ut, 0f, 0f, 1f, 1f, rackSel, 2.5f);
            NewImage("Top", ut, 0.005f, 0f, 0.995f, 0.06f, new Color(1, 1, 1, 0.08f));
            NewIcon("Led", ut, 0.018f, 0.32f, 0.04f, 0.68f, Gfx.Circle, has ? HexColor("#3ee07a") : HexColor("#2c2c2c"));
            var tag = NewImage("Tag", ut, 0.055f, 0.2f, 0.185f, 0.8f, has ? TagColor(fans ? SlotFan0 : s) : HexColor("#6a6a6a"));
            MonoText("TagT", tag.transform, 0f, 0f, 1f, 1f, fans ? "FANS" : SlotShort(s), 1.8f, HexColor("#111111"), TextAnchor.MiddleCenter).fontStyle = FontStyle.Bold;
            string name = fans ? nf + " / " + FanSlots + " case fans"
                : part != null ? part.Short : s == 5 || s == 6 ? "-- empty --  click to plug in" : "-- empty --";
            MonoText("Name", ut, 0.2f, 0f, 0.66f, 1f, name, 1.9f, has ? HexColor("#eeeeee") : HexColor("#666666"));
            string right = ""; Color rc = HexColor("#aaaaaa");
            if (part != null)
            {
                // A warning from PartWarning takes priority over the wattage text and turns it
                // red. A PSU shows its capacity as "max", and other parts show their draw only
                // when it is above zero.
                var why = PartWarning(r, part);
                if (why != null) { right = why; rc = cDown; }
                else if (part.Watts > 0f && part.Kind != PartKind.PSU) right = part.Watts.ToString("0", Inv) + "W";
                else if (part.Kind == PartKind.PSU) right = "max " + part.Watts.ToString("0", Inv) + "W";
            }
            else if (fans && fw > 0f) right = fw.ToString("0", Inv) + "W";
            MonoText("R", ut, 0.66f, 0f, 0.86f, 1f, right, 1.8f, rc, TextAnchor.MiddleRight);
            for (int g = 0; g < 6; g++)
                NewImage("V" + g, ut, 0.875f + g * 0.019f, 0.25f, 0.883f + g * 0.019f, 0.75f, HexColor("#1a1b1f"));
        }

        /* right: header, the two needles, then what is selected (and the parts bin below) */
        NewText("Head", t, 0.53f, 0.025f, 0.8f, 0.095f, "RACK " + pc.Id.ToString("00", Inv), 3.6f);
        var online = NewText("Online", t, 0.7f, 0.025f, 0.88f, 0.095f, "", 2f, HexColor("#3ee07a"));
        CloseX(pc, t, 0.9f, 0.03f, 0.975f, 0.09f, HexColor("#c0303c"));

        Gauge(t, 0.575f, 0.11f, "POWER", out var powFill, out var powNeedle, out var powVal);
        Gauge(t, 0.775f, 0.11f, "COOLING", out var heatFill, out var heatNeedle, out var heatVal);
        /* one line under the needles: all fine, or the single plain-English problem */
        var check = NewText("Check", t, 0.53f, 0.365f, 0.975f, 0.405f, "", 1.8f, cUp);
        {

        /* the selected part, shown like a store page */
        var card = NewImage("Card", t, 0.53f, 0.415f, 0.975f, 0.7f, HexColor("#26282f"), true);
        var ct = card.transform;
        var shown = pc.SelBox != null ? Hardware.Get(pc.SelBox)
            : pc.SelSlot >= 0 ? Hardware.Get(SlotPart(r, pc.SelSlot)) : null;
        // This is the free-ASIC-slot case: the rack selection is slot 5 or 6, it is empty, and
        // nothing is picked in the bin. It lists spare ASIC miners with direct plug-in buttons
        // instead of the empty hint.
        bool free = pc.SelBox == null && (pc.SelSlot == 5 || pc.SelSlot == 6) && shown == null;
        if (free)
        {
            NewText("AH", ct, 0.03f, 0.03f, 0.97f, 0.17f,
                SlotName(pc.SelSlot) + " is free - an ASIC miner plugs in here (no build mode needed)",
                1.9f);
            /* every ASIC miner in the bin */
            var fits = new List<PartDef>();
            foreach (var d in Hardware.All) if (d.Kind == PartKind.ASIC && SpareCount(d.Id) > 0)
                    fits.Add(d);
            if (fits.Count == 0) NewText("AN", ct, 0.05f, 0.25f, 0.95f, 0.85f,
                "You have no ASIC miner yet.\nBuy one in Byte's van (ASIC tab), then come back here.",
                2f, cDim, TextAnchor.MiddleCenter, false);
            // At most three ASIC cards fit in the card, so any further spare ASIC types are
            // reachable only through the parts bin below.
            for (int i = 0; i < fits.Count && i < 3; i++)
            {
                var d = fits[i]; string id = d.Id;
                float sy = 0.2f + i * 0.26f;
                var c = NewImage("A" + i, ct, 0.03f, sy, 0.97f, sy + 0.23f, HexColor("#30323a"), true);
                NewIcon("Ic", c.transform, 0.01f, 0.06f, 0.12f, 0.94f, Hardware.Icon(d), Color.white);
                NewText("N", c.transform, 0.14f, 0.04f, 0.7f, 0.52f, d.Name + "   x" + SpareCount(id), 1.9f);
                MonoText("S", c.transform, 0.14f, 0.5f, 0.7f, 0.96f, PartSpec(d), 1.8f, HexColor("#aaaaaa"));
                // The id is copied into a local so that each button's closure installs its own
                // part rather than the last one in the loop.
                NewBtn("Inst", c.transform, 0.72f, 0.14f, 0.98f, 0.86f, HexColor("#2a8a3e"), "PLUG IN", 1.9f, Color.white,
                    () => { var msg = InstallPart(pc, id); ReopenApp(pc, msg); }, 0.9f);
            }
        }
        else if (shown == null)
        {
            NewText("Hint", ct, 0.05f, 0.1f, 0.95f, 0.9f,
                pc.SelSlot >= 0 ? SlotName(pc.SelSlot) + " is empty.\nPick a part in the parts bin below, or build it in build mode (E on the case)."
                                 : "Click a unit in the rack or a part in the bin\nto see what it does and if it fits.", 2f, cDim, TextAnchor.MiddleCenter, false);
        }
        else
        {
            var pic = NewImage("PicBg", ct, 0.03f, 0.1f, 0.29f, 0.9f, HexColor("#1c1d23"), true);
            NewIcon("Pic", pic.transform, 0.06f, 0.06f, 0.94f, 0.94f, Hardware.Icon(shown), Color.white);
            NewText("Name", ct, 0.33f, 0.16f, 0.97f, 0.38f, shown.Name, 2.4f);
            if (shown.Tier > 0) TierStars(ct, 0.33f, 0.42f, 0.56f, 0.54f, shown.Tier);
            else NewText("Stock", ct, 0.33f, 0.4f, 0.7f, 0.56f, "stock part", 1.8f, HexColor("#888888"), TextAnchor.MiddleLeft, false);
            // FitNote marks a blocking problem with a leading '!'. Only then is the red line
            // shown, shortened by ShortFit.
            var fit = FitNote(r, shown, pc.SelBox != null);
            bool bad = fit.StartsWith("!");
            NewText("Line", ct, 0.33f, 0.58f, 0.97f, 0.76f, OneLine(r, shown), 1.9f, HexColor("#cfcfcf"), TextAnchor.MiddleLeft, false);
            if (bad) NewText("Bad", ct, 0.33f, 0.76f, 0.97f, 0.92f, ShortFit(fit), 1.8f, cDown);
            // The ASIC buttons depend on where the selection came from: a part picked in the bin
            // gets PLUG IN, and a part picked in the rack gets UNPLUG. Other kinds get no button
            // here, because they are changed in build mode.
            if (shown.Kind == PartKind.ASIC && pc.SelBox != null)
            {
                string pid = shown.Id;
                NewBtn("Install", ct, 0.74f, 0.74f, 0.97f, 0.92f, HexColor("#2a8a3e"), "PLUG IN", 1.9f, Color.white,
                    () => { var msg = InstallPart(pc, pid); if (SpareCount(pid) <= 0) pc.SelBox = null; ReopenApp(pc, msg); }, 0.9f);
            }
            else if (shown.Kind == PartKind.ASIC && pc.SelSlot >= 0)
            {
                int slot = pc.SelSlot;
                NewBtn("Remove", ct, 0.74f, 0.74f, 0.97f, 0.92f, HexColor("#c0303c"), "UNPLUG", 1.9f, Color.white,
                    () => { var msg = RemovePart(pc, slot); ReopenApp(pc, msg); }, 0.9f);
            }
        }

        /* the parts bin, ASIC miners first */
        var bin = NewImage("Bin", t, 0.53f, 0.715f, 0.975f, 0.975f, HexColor("#26282f"), true);
        var bt = bin.transform;
        var owned = new List<PartDef>();
        // There are two passes over Hardware.All, so ASIC miners come first and everything else
        // follows, each group in Hardware.All order.
        foreach (var d in Hardware.All) if (SpareCount(d.Id) > 0 && d.Kind == PartKind.ASIC) owned.Add(d);
        foreach (var d in Hardware.All) if (SpareCount(d.Id) > 0 && d.Kind != PartKind.ASIC) owned.Add(d);
        // Four entries fit on a page and the page count is rounded up, with a minimum of 1. For
        // example, 9 items give (9+3)/4 = 3 pages, and 0 items still give 1 page.
        int pages = Mathf.Max(1, (owned.Count + 4 - 1) / 4);
        // The Prev and Next buttons change BoxPage without bounds. This clamp on the next rebuild
        // pulls it back, so pressing Prev on page 1 stays on page 1.
        pc.BoxPage = Mathf.Clamp(pc.BoxPage, 0, pages - 1);
        NewText("BinH", bt, 0.03f, 0.02f, ScrW, 0.17f, "PARTS BIN   " + owned.Count + " item" + (owned.Count == 1 ? "" : "s"), 2f, HexColor("#aaaaaa"));
        if (pages > 1)
        {
            NewBtn("Prev", bt, 0.66f, 0.03f, 0.73f, 0.16f, HexColor("#3a3c44"), "<", 1.9f, cText, () => { pc.BoxPage--; ReopenApp(pc); }, 0.9f);
            NewText("Page", bt, 0.73f, 0.03f, 0.9f, 0.16f, (pc.BoxPage + 1) + " / " + pages, 1.8f, cDim, TextAnchor.MiddleCenter, false);
            NewBtn("Next", bt, 0.9f, 0.03f, 0.97f, 0.16f, HexColor("#3a3c44"), ">", 1.9f, cText, () => { pc.BoxPage++; ReopenApp(pc, ""); }, 0.9f);
        }
        if (owned.Count == 0) NewText("None", bt, 0.03f, 0.25f, 0.97f, 0.9f, "empty - parts you buy from Byte show up here", 1.9f, cDim, TextAnchor.MiddleCenter, false);
        for (int i = 0; i < 4; i++)
        {
            // Items are taken from the current page window. On page 2 of 9 items, i = 0..3 gives
            // indexes 4..7, and the loop stops early on a short last page.
            int idx = pc.BoxPage * 4 + i;
            if (idx >= owned.Count) break;
            var d = owned[idx]; string id = d.Id;
            float y0 = 0.19f + i * 0.2f;
            var cv = NewImage("P" + i, bt, 0.02f, y0, 0.98f, y0 + 0.18f, pc.SelBox == id ? HexColor("#3e4048") : HexColor("#30323a"), true).transform;
            HitBtn("Hit", cv, 0f, 0f, 1f, 1f, new Color(1, 1, 1, 0.07f), () => { pc.SelBox = id; ReopenApp(pc); });
            if (pc.SelBox == id) Frame("Sel", cv, 0f, 0f, 1f, 1f, rackSel, 2f);
            NewIcon("Ic", cv, 0.01f, 0.06f, 0.1f, 0.94f, Hardware.Icon(d), Color.white);
            NewText("N", cv, 0.12f, 0.02f, 0.62f, 0.55f, d.Name, 1.9f);
            MonoText("S", cv, 0.12f, 0.52f, 0.62f, 0.98f, PartSpec(d), 1.8f, HexColor("#aaaaaa"));
            NewText("X", cv, 0.62f, 0f, 0.71f, 1f, "x" + SpareCount(id), 1.9f, cGold, TextAnchor.MiddleCenter);
            // Only ASIC miners can be installed from the bin. Every other kind gets a plain "build
            // mode" label instead of a button.
            if (d.Kind == PartKind.ASIC) NewBtn("Inst", cv, 0.73f, 0.15f, 0.98f, 0.85f, HexColor("#2a8a3e"), "INSTALL", 1.8f, Color.white, () =>
            {
                var msg = InstallPart(pc, id);
                // The bin selection is cleared only if it pointed at this part and no spare copy
                // of it is left.
                if (SpareCount(id) <= 0 && pc.SelBox == id) pc.SelBox = null;
                ReopenApp(pc, msg);
            }, 0.9f);
            else NewText("BM", cv, 0.73f, 0f, 0.98f, 1f, "build mode", 1.8f, HexColor("#888888"), TextAnchor.MiddleCenter, false);
        }
        }
        /* keep the needles, check line, and online lamp live */
        pc.WinRefresh = () =>
        {
            // Runs on every refresh tick rather than once per build, so the status, dials and
            // check line follow the rig as it changes without reopening the window.
            EvaluateRig(r, false);
            bool mining = r.On && r.Status == RigStatus.Mining;
            online.text = Lang.T("● " + (mining ? "ONLINE" : r.On ? StatusText(r.Status) : "OFFLINE"));
            online.color = mining ? HexColor("#3ee07a") : r.On ? cDown : HexColor("#888888");
            float pW = PsuWatts(r);
            var ck = Hardware.Get(r.Cooler);
            // Without a cooler, a base cooling of 70 W is assumed, and each fitted fan adds its
            // own Cooling to that.
            float cool = ck != null ? ck.Cooling : 70f;
            foreach (var f in r.Fans) { var fk = Hardware.Get(f); if (fk != null) cool += fk.Cooling; }
            // The rig's actual case load is used when it is known. If it is zero, the estimate
            // from PotentialLoad fills in, so the dials still mean something while the rig is off.
            float draw = r.CaseLoad > 0f ? r.CaseLoad : PotentialLoad(r);
            // The power needle turns warm above 90% of PSU capacity and red beyond it. For
            // example, a draw of 450 W on a 500 W PSU is not above 450, so it stays yellow at frac
            // 0.9. With no PSU watts, the needle is pinned at full.
            var powColor = draw > pW ? cDown : draw > pW * 0.9f ? hwWarm : HexColor("#ffd23d");
            SetGauge(powFill, powNeedle, pW > 0f ? draw / pW : 1f, powColor);
            powVal.text = Lang.T(draw.ToString("0", Inv) + " / " + pW.ToString("0", Inv) + " W");
            powVal.color = draw > pW ? cDown : Color.white;
            // The cooling dial's full scale is 130% of cooling, and it turns warm once draw
            // exceeds cooling. For example, cooling 200 W and draw 230 W give the warm colour at
            // frac 230/260, about 0.88.
            var hc = draw > cool * 1.3f ? cDown : draw > cool ? hwWarm : HexColor("#ffd23d");
            SetGauge(heatFill, heatNeedle, cool > 0f ? draw / (cool * 1.3f) : 1f, hc);
            heatVal.text = Lang.T(draw.ToString("0", Inv) + " / " + cool.ToString("0", Inv) + " W");
            heatVal.color = draw > cool ? hc : Color.white;
            // BuildProblem returns null when the build is fine. In that case the check line is
            // emptied and set back to the OK colour.
            string problem = BuildProblem(r);
            check.text = Lang.T(problem != null ? ShortProblem(problem) : "");
            check.color = problem != null ? cDown : cUp;
        };
    }

    /// <summary>
    /// Produces the one-line summary on the selected-part card. The text depends on the part kind,
    /// and every kind not listed below is treated as a miner.
    /// </summary>
    string OneLine(RigState r, PartDef d)
    {
        switch (d.Kind)
        {
            case PartKind.PSU: return d.Watts.ToString("0", Inv) + " W  ·  " + (d.Efficiency * 100f).ToString("0", Inv) + "% efficient";
            case PartKind.Cooler: return "cools " + d.Cooling.ToString("0", Inv) + " W of heat";
            case PartKind.Fan: return "+" + d.Cooling.ToString("0", Inv) + " W cooling  ·  " + d.Watts.ToString("0", Inv) + " W";
            case PartKind.RAM: return (d.Boost > 0 ? "+" + (d.Boost * 100f).ToString("0", Inv) + "% processor mining" : "basic memory") + "  ·  " + d.Watts.ToString("0", Inv) + " W";
            // Boards with four or more slots are described as three card slots plus a riser, not
            // by their raw slot count.
            case PartKind.Board: return d.Socket + "  ·  " + d.Mem + "  ·  " + (d.Slots >= 4 ? "3 card slots + riser" : d.Slots + " card slot" + (d.Slots > 1 ? "s" : ""));
            case PartKind.SSD: return "the drive the computer starts from";
            case PartKind.HDD: return "extra storage (optional)";
            default:
            {
                // The daily earning is rescaled from the coin's reference price to its current
                // price. For example, 10 a day at a reference price of 100 and a current price of
                // 120 shows 12. Mathf.Max prevents division by a zero reference price, and an
                // unknown coin shows 0.
                int i = IndexOf(CoinFor(r, d.Algo)); float a = i >= 0 ? d.EarnPerDay / Mathf.Max(1e-9f, RefPrice(coins[i])) * coins[i].Price : 0f;
                return Hardware.FmtHash(d.Hash, d.Algo) + "  ·  " + Money(a) + " a day  ·  " + d.Watts.ToString("0", Inv) + " W";
            }
        }
    }

    /* The complaint that is stopping the rig, cut to fit the unit's small screen. */
    static string ShortFit(string fit)
    {
        // Drops the '!' marker that FitNote adds. The checks run in order, so the first matching
        // phrase decides the short text.
        fit = fit.TrimStart('!');
        if (fit.StartsWith("Too weak")) return "Too weak for your parts";
        if (fit.Contains("will NOT run")) return "Your processor is too weak for it";
        if (fit.Contains("holds it back")) return "Your processor slows it down";
        if (fit.Contains("cannot keep up")) return "Not enough cooling for your parts";
        if (fit.Contains("No processor")) return "Needs a processor first";
        // A text without a known phrase is cut to 46 characters plus "..." once it is longer than
        // 48, so a 60-character note becomes 49 characters.
        return fit.Length > 48 ? fit.Substring(0, 46) + "..." : fit;
    }

    /* What is wrong, said short enough for the unit. */
    static string ShortProblem(string p)
    {
        // Maps known BuildProblem phrases to short labels, checked in this order. Any other text
        // only loses its "Build check: " prefix.
        if (p.Contains("power supply is too weak")) return "Power supply too weak";
        if (p.Contains("no processor")) return "No processor";
        if (p.Contains("no memory")) return "No memory";
        if (p.Contains("no power supply")) return "No power supply";
        if (p.Contains("holds the")) return "Processor too slow for the graphics card";
        return p.Replace("Build check: ", "");
    }

    /* ------------------------------- the two dials: drawn in-game around a real pivot ------------------------------- */

    static Sprite FullRing()
    {
        // Created once and kept in the static fullRing, so every dial layer shares one sprite. It
        // is a 256-sized shape whose points lie between 0.766 and 0.984 from the centre, which
        // forms a thin annulus.
        if (fullRing == null) fullRing = Gfx.Shape(256, (x, y) => { float d = Mathf.Sqrt(x * x + y * y); return d > 0.766f && d < 0.984f; });
        return fullRing;
    }

    UnityEngine.UI.Image RingPart(Transform t, string name, float x0, float y0, Color c, UnityEngine.UI.Image.Origin360 origin, bool clockwise, float amount)
    {
        // Every layer of one dial uses the same fixed rectangle, 0.19 wide and 0.338 high from x0,
        // y0, so the track, red zone and fill lie exactly on top of each other.
        var i = NewImage(name, t, x0, y0, x0 + 0.19f, y0 + 0.338f, c);
        // A Radial360 fill draws only a fraction of the ring. The origin and direction chosen by
        // the caller decide which arc is visible.
        i.sprite = FullRing(); i.type = UnityEngine.UI.Image.Type.Filled; i.fillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
        i.fillOrigin = (int)origin; i.fillClockwise = clockwise; i.fillAmount = amount;
        return i;
    }

    void Gauge(Transform t, float x0, float y0, string label,
               out UnityEngine.UI.Image fill, out RectTransform needle, out UIText value)
    {
        // cx and cy are the centre of the ring rectangle, at half of 0.19 and half of 0.338. The
        // needle and hub are placed from these values.
        float x1 = x0 + 0.19f, cy = y0 + 0.169f, cx = x0 + 0.095f;
        /* the track, the red zone, then the fill, all on one ring */
        RingPart(t, label + "Track", x0, y0, HexColor("#3a3c44"), UnityEngine.UI.Image.Origin360.Left, true, 0.5f);
        // 8% of the full circle, about 29 degrees, is filled counter-clockwise from the right,
        // which marks the overload end of the arc.
        RingPart(t, label + "Red", x0, y0, HexColor("#c0303c"), UnityEngine.UI.Image.Origin360.Right, false, 0.08f);
        // Starts empty. SetGauge later sets it to half of the gauge fraction, because the visible
        // sweep is only half of the ring.
        fill = RingPart(t, label + "Fill", x0, y0, HexColor("#ffd23d"), UnityEngine.UI.Image.Origin360.Left, true, 0f);
        /* the hand rotates about its own pivot, so it never wanders off its straight lines */
        var nh = NewRT(label + "Needle", t, cx - 0.002f, y0 + 0.02f, cx + 0.002f, cy);
        // The pivot is set to the bottom middle, so a rotation in SetGauge turns the needle around
        // the hub end instead of its centre.
        nh.pivot = new Vector2(0.5f, 0f);
        var nhImg = nh.gameObject.AddComponent<UnityEngine.UI.Image>();
        nhImg.color = Color.white; nhImg.raycastTarget = false;
        needle = nh;
        NewIcon(label + "Hub", t, cx - 0.011f, cy - 0.018f, cx + 0.011f, cy + 0.018f, Gfx.Circle, HexColor("#dddddd"));
        NewText(label + "L", t, x0, cy + 0.012f, x1, cy + 0.052f, label, 2f, HexColor("#aaaaaa"), TextAnchor.MiddleCenter);
        value = MonoText(label + "V", t, x0 + 0.005f, cy + 0.05f, x1 - 0.005f, cy + 0.09f, "", 1.9f, Color.white, TextAnchor.MiddleCenter);
    }

    /* frac 0..1 of the 180 degree sweep. Pivot at bottom-middle, so 50% is straight up. */
    static void SetGauge(UnityEngine.UI.Image fill, RectTransform needle, float frac, Color c)
    {
        // Values above 1 are clamped, so an overloaded rig pins the needle at the right end
        // instead of turning past it.
        frac = Mathf.Clamp01(frac);
        // The fill covers half of the ring at most, matching the half-ring track drawn in Gauge.
        fill.fillAmount = frac * 0.5f;
        fill.color = c;
        /* right end of the arc is -90 deg, top is 0, left end is +90 */
        needle.localRotation = Quaternion.Euler(0f, 0f, 90f - 180f * frac);
    }
}
