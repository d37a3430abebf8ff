/*
 * Builds the build-mode interface for assembling a computer: a numbered steps panel, a hover card
 * for each part and a one-line detail readout. Everything is drawn from the rig state of buildPc,
 * the Hardware catalog and the spare-part stock. The shared fields buildStepSel, buildPage,
 * buildSel and buildHover choose what BuildPanelUi lists and what UpdateDetail describes.
 * BuildPanelUi creates buildCard hidden, and each part row's pointer handlers receive the row's
 * top so ShowBuildCard can fill and place the card beside it. FinishBuild closes the case with
 * chained animations before LeaveBuild runs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MelonLoader;
using Fact = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<string, UnityEngine.Color>>;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ---- building a PC: steps panel, part card, detail line ------------------

        static void OnPointer(GameObject g, EventTriggerType type, Action a)
        {
            // Reuses an EventTrigger already on the object. Each call appends a new entry, so two
            // calls with the same event type make both actions fire.
            EventTrigger trigger = g.GetComponent<EventTrigger>() ?? g.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            // The discard parameter drops the event data, so the handler only runs the given
            // action.
            entry.callback.AddListener(Compat.UA<BaseEventData>(new Action<BaseEventData>(_ => a())));
            trigger.triggers.Add(entry);
        }

        void FinishBuild()
        {
            // Ignored with no computer in build mode or while BuildBusy is set, so a second
            // request cannot start a second closing sequence.
            if (buildPc == null || BuildBusy) return;
            // Drag, ghost previews and selection are cleared before any animation starts, so
            // nothing stays attached to the cursor while the case closes.
            EndDrag();
            ClearGhosts();
            buildSel = null;
            // Only the side currently being looked at is closed: the back cover in back view, the
            // glass panel in front view. If that side is already shut, LeaveBuild runs at once.
            if (backView && backOff)
            {
                BackOn(() => LeaveBuild());
            }
            else if (!backView && panelOff)
            {
                Transform s1 = CasePart("CASE_Thumb_1");
                Transform s2 = CasePart("CASE_Thumb_2");
                // Each step starts from the previous step's completion callback: glass, then thumb
                // screw 1, then screw 2, then LeaveBuild. A screw that CasePart cannot find is
                // skipped rather than stopping the chain.
                GlassOn(() =>
                {
                    if (s1 != null)
                        ScrewIn(s1, () =>
                        {
                            if (s2 != null) ScrewIn(s2, () => LeaveBuild());
                            else LeaveBuild();
                        });
                    else LeaveBuild();
                });
            }
            else LeaveBuild();
        }

        Image BuildBox(string name, Transform p, float x0, float y0, float x1, float y1)
        {
            // The shadow is created first, so the box drawn after it sits on top. Both offsets are
            // the same (7, -7), so the shadow is the box's full size, moved right and down.
            Image shadow = NewImage(name + "Shadow", p, x0, y0, x1, y1, bInk, false);
            shadow.rectTransform.offsetMin = new Vector2(7f, -7f);
            shadow.rectTransform.offsetMax = new Vector2(7f, -7f);
            Image box = NewImage(name, p, x0, y0, x1, y1, bPaper, false);
            // Makes the box catch pointer input, so clicks on it do not reach whatever lies behind
            // it.
            box.raycastTarget = true;
            Frame("Ink", box.transform, 0f, 0f, 1f, 1f, bInk, 4f);
            return box;
        }

        /// <summary>
        /// Maps a part kind to its place in the build order. GPU, HDD and Fan share step 6, the
        /// optional extras. Any other kind gets -1, so it is never listed in the steps panel.
        /// </summary>
        static int StepOf(PartKind k)
        {
            switch (k)
            {
                case PartKind.Board: return 0;
                case PartKind.CPU: return 1;
                case PartKind.Cooler: return 2;
                case PartKind.RAM: return 3;
                case PartKind.SSD: return 4;
                case PartKind.PSU: return 5;
                case PartKind.GPU:
                case PartKind.HDD:
                case PartKind.Fan:
                    return 6;
                default: return -1;
            }
        }

        /// <summary>
        /// Returns the part id installed for a required step (0-5). Step 6 and out-of-range steps
        /// give null, so extras never count as done.
        /// </summary>
        static string StepPart(RigState r, int step)
        {
            switch (step)
            {
                case 0: return r.Board;
                case 1: return r.Cpu;
                case 2: return r.Cooler;
                // The RAM step counts as filled when either memory slot holds a stick.
                case 3: return r.Ram[0] ?? r.Ram[1];
                case 4: return r.Ssd;
                case 5: return r.Psu;
                default: return null;
            }
        }

        /// <summary>
        /// The first required step with nothing installed. For example, with board and CPU placed
        /// but no cooler it returns 2. It returns 6 once all six required steps are filled, even if
        /// an earlier one was filled out of order.
        /// </summary>
        static int CurrentStep(RigState r)
        {
            for (int s = 0; s < 6; s++) if (StepPart(r, s) == null) return s;
            return 6;
        }

        /// <summary>
        /// Whether the side facing the player is open: the back cover in back view, the glass panel
        /// in front view.
        /// </summary>
        bool CaseOpen => backView ? backOff : panelOff;

        /// <summary>
        /// Rebuilds the steps panel from scratch. All heights are first summed in panel units into
        /// total, then each is divided by total to get fractions inside the Steps image. For
        /// example, with nothing installed, step 0 shown, one part, one page, no turn, power or
        /// error rows: 0.02 + 7×0.043 + 0.088 + 0.012 + 0.015 = 0.436.
        /// </summary>
        void BuildPanelUi()
        {
            Transform root = buildPanel;
            RigState rig = RigOf(buildPc);
            Color gold = new Color(1f, 0.824f, 0.239f, 1f);
            Color grey = new Color(0.36f, 0.36f, 0.36f, 1f);
            Color soft = new Color(0.72f, 0.72f, 0.72f, 1f);
            Color warn = new Color(1f, 0.42f, 0.37f, 1f);
            int current = CurrentStep(rig);
            // A step the player clicked overrides the first unfilled step.
            int shown = buildStepSel >= 0 ? buildStepSel : current;

            List<PartDef> parts = new List<PartDef>();
            foreach (PartDef d in Hardware.All)
                if (StepOf(d.Kind) == shown && SpareCount(d.Id) > 0) parts.Add(d);
            // Four parts per page, with the page count rounded up and at least 1. Nine parts give
            // (9 + 3) / 4 = 3 pages. On page index 2, first is 8 and rows is 1.
            int pages = Mathf.Max(1, (parts.Count + 4 - 1) / 4);
            buildPage = Mathf.Clamp(buildPage, 0, pages - 1);
            int first = buildPage * 4;
            // At least one row is reserved, so an empty list still has room for the "None"
            // message.
            int rows = Mathf.Min(4, Mathf.Max(1, parts.Count - first));

            // Index 6 is never set here, because StepPart returns null for step 6, so the extras
            // step never shows a tick.
            bool[] done = new bool[7];
            for (int s = 0; s < 6; s++) done[s] = StepPart(rig, s) != null;
            string missing = MissingForStart(rig);
            // The turn button is offered from the front only for the power supply step, or the
            // extras step when some listed part belongs in the back room. In back view it is
            // always offered so the player can turn back.
            bool showTurn = !backView && (shown == 5 || (shown == 6 && parts.Exists(BackRoomPart)));
            bool showErr = buildErrTimer > 0f && !string.IsNullOrEmpty(buildMsg);

            float total = 0.02f;
            // Must use the same rule as filled and stepH in the loop below: a completed step that
            // isn't shown is taller, to make room for its part name. Otherwise the rows drift off
            // the panel.
            for (int s = 0; s < 7; s++) total += done[s] && s != shown ? 0.052f : 0.043f;
            total += rows * 0.088f + (pages > 1 ? 0.04f : 0f) + 0.012f + (showTurn || backView ? 0.05f : 0f)
                   + (missing == null ? 0.06f : 0f) + (showErr ? 0.05f : 0f) + 0.015f;

            Image steps = NewImage("Steps", root, 0.014f, TopT, 0.235f, TopT + total, new Color(0.04f, 0.04f, 0.04f, 0.92f), true);
            steps.raycastTarget = true;
            Transform t = steps.transform;
            // From here y is a fraction of the Steps image, advanced by each block's height
            // divided by total.
            float y = 0.02f / total;
            float rowH = 0.088f / total;

            for (int step = 0; step < 7; step++)
            {
                // Copied per pass because a C# for-loop variable is shared by every lambda created
                // in the loop. Without the copy, every step button would report the final value.
                int thisStep = step;
                PartDef placed = Hardware.Get(StepPart(rig, step));
                bool active = step == shown;
                bool filled = done[step] && !active;
                float stepH = (filled ? 0.052f : 0.043f) / total;
                float lineH = 0.043f / total;
                bool later = false;
                for (int j = step + 1; j < 6; j++) if (done[j]) later = true;
                // A required step is flagged "missing" when it is empty and not shown but some
                // later required step is already filled, for example a CPU placed with no board.
                bool skipped = step < 6 && !done[step] && !active && later;

                // The gold bar runs from the active step's title down through its part rows and
                // pager, trimmed by 12% of a line at both ends.
                if (active)
                    NewImage("Bar", t, 0.035f, y + lineH * 0.12f, 0.047f,
                             y + lineH + rows * rowH + (pages > 1 ? 0.04f / total : 0f) - lineH * 0.12f, gold, false);
                HitBtn("Step" + step, t, 0.03f, y, 0.97f, y + stepH, new Color(1f, 1f, 1f, 0.06f), () => OnBuildStepClick(thisStep));
                Color numCol = active ? gold : skipped ? warn : done[step] ? soft : grey;
                Color nameCol = active ? Color.white : skipped ? new Color(0.87f, 0.87f, 0.87f, 1f) : done[step] ? soft : grey;
                float lineBot = y + lineH;
                NewText("N", t, 0.08f, y, 0.15f, lineBot, (step + 1) + ".", 1.9f, numCol, TextAnchor.MiddleLeft, true);
                NewText("T", t, 0.15f, y, 0.8f, lineBot, BuildSteps[step], active ? 2.1f : 1.9f, nameCol, TextAnchor.MiddleLeft, active);
                if (done[step]) NewText("Ok", t, 0.84f, y, 0.95f, lineBot, "✓", 1.9f, gold, TextAnchor.MiddleRight, true);
                else if (skipped) NewText("Miss", t, 0.62f, y, 0.95f, lineBot, "missing", 1.8f, warn, TextAnchor.MiddleRight, true);
                // The second line of a collapsed, completed step names the installed part. It is
                // blank when the id isn't in the catalog.
                if (filled) NewText("P", t, 0.15f, y + lineH * 0.78f, 0.95f, y + stepH, placed != null ? placed.Short : "", 1.8f, grey, TextAnchor.MiddleLeft, false);
                y += stepH;
                // Only the shown step expands into its part list.
                if (!active) continue;

                if (parts.Count == 0)
                {
                    NewText("None", t, 0.08f, y, 0.95f, y + rowH,
                            step == 6 ? "Nothing extra in your bag.\nGraphics cards, fans and drives from Byte go here."
                                      : "You have no " + BuildSteps[step].ToLowerInvariant() + ".\nBuy one in Byte's van.",
                            1.8f, soft, TextAnchor.MiddleLeft, false);
                    y += rowH;
                    continue;
                }

                for (int n = 0; n < rows && first + n < parts.Count; n++)
                {
                    PartDef part = parts[first + n];
                    string why;
                    // FirstFreeSlot gives a slot index, or a negative value with the reason in
                    // why.
                    int slot = FirstFreeSlot(rig, part, out why);
                    bool fits = slot >= 0;
                    // Highlighted if it is the selected part. With nothing selected, the very
                    // first part of the list is highlighted instead, but only on the first page,
                    // when it fits and the shown step is the current one. This affects only the
                    // drawing; buildSel is not changed.
                    bool sel = buildSel == part.Id || (buildSel == null && fits && first + n == 0 && step == current);
                    float rowTop = y + rowH * 0.05f;
                    float rowBot = y + rowH * 0.95f;
                    Image row = NewImage("Row" + n, t, 0.08f, rowTop, 0.96f, rowBot,
                                         sel ? new Color(1f, 0.824f, 0.239f, 0.13f) : new Color(1f, 1f, 1f, 0.05f), true);
                    row.raycastTarget = true;
                    Transform rt = row.transform;
                    if (sel) Frame("Sel", rt, 0f, 0f, 1f, 1f, gold, 2f);
                    Sprite icon = PackageIcon(part);
                    if (icon != null) NewIcon("Icon", rt, 0.03f, 0.08f, 0.22f, 0.92f, icon, fits ? Color.white : new Color(1f, 1f, 1f, 0.5f));
                    NewText("N", rt, 0.25f, 0.04f, 0.84f, 0.38f, part.Short, 1.9f, Color.white, TextAnchor.MiddleLeft, true);
                    NewText("C", rt, 0.84f, 0.04f, 0.97f, 0.38f, "x" + SpareCount(part.Id), 1.8f, soft, TextAnchor.MiddleRight, true);
                    NewText("Spec", rt, 0.25f, 0.36f, 0.98f, 0.66f, BuildRowSpec(part), 1.8f, new Color(0.82f, 0.82f, 0.82f, 1f), TextAnchor.MiddleLeft, false);
                    // Priority: a closed case blocks everything. Then a fitting part meant for a
                    // back slot while viewing the front says so. Then the slot name, and otherwise
                    // the refusal reason.
                    string status = !CaseOpen ? "open the case first"
                                  : fits ? (BackSlot(slot) && !backView ? "goes in the back" : "fits: " + SlotName(slot).ToLowerInvariant())
                                  : why;
                    // Gold means it can go in now, soft means it fits once the case is open, warn
                    // means it doesn't fit.
                    NewText("S", rt, 0.25f, 0.64f, 0.98f, 0.96f, status, 1.8f, fits && CaseOpen ? gold : fits ? soft : warn, TextAnchor.MiddleLeft, true);
                    string id = part.Id;
                    // Turns the row's top back into panel units (TopT plus fraction times total),
                    // the same units ShowBuildCard takes as top.
                    float cardTop = TopT + rowTop * total;
                    OnPointer(row.gameObject, EventTriggerType.PointerDown, () => OnPartDown(id));
                    OnPointer(row.gameObject, EventTriggerType.PointerEnter, () => OnPartEnter(id, cardTop));
                    OnPointer(row.gameObject, EventTriggerType.PointerExit, () => OnPartExit(id));
                    y += rowH;
                }
                for (int n = Mathf.Max(0, parts.Count - first); n < rows; n++) y += rowH;

                // The pager appears only with more than four parts. Prev and Next are left out on
                // the first and last pages.
                if (pages > 1)
                {
                    float pageH = 0.04f / total;
                    if (buildPage > 0)
                        NewBtn("Prev", t, 0.08f, y + pageH * 0.1f, 0.24f, y + pageH * 0.9f, new Color(1f, 1f, 1f, 0.1f),
                               "<", 1.8f, Color.white, () => OnBuildPage(-1), 0.95f);
                    NewText("Pg", t, 0.26f, y, 0.78f, y + pageH, (buildPage + 1) + " / " + pages, 1.8f, soft, TextAnchor.MiddleCenter, true);
                    if (buildPage < pages - 1)
                        NewBtn("Next", t, 0.8f, y + pageH * 0.1f, 0.96f, y + pageH * 0.9f, new Color(1f, 1f, 1f, 0.1f),
                               ">", 1.8f, Color.white, () => OnBuildPage(1), 0.95f);
                    y += pageH;
                }
            }

            y += 0.012f / total;
            float btnH = 0.05f / total;
            if (showTurn || backView)
            {
                NewBtn("Turn", t, 0.08f, y, 0.96f, y + btnH * 0.85f, new Color(1f, 1f, 1f, 0.1f),
                       backView ? "Show front" : "Show back", 1.8f, Color.white, () => OnTurnCase(), 0.95f);
                y += btnH;
            }
            // Power control appears only when MissingForStart reports nothing missing. It is gold
            // when the rig is off and grey when on.
            if (missing == null)
            {
                float powerH = 0.06f / total;
                NewBtn("Power", t, 0.08f, y, 0.96f, y + powerH * 0.85f,
                       rig.On ? new Color(1f, 1f, 1f, 0.12f) : gold,
                       rig.On ? "Power off" : "Power on", 2f,
                       rig.On ? Color.white : new Color(0.07f, 0.07f, 0.07f, 1f),
                       () => OnPowerToggle(rig), 0.95f);
                y += powerH;
            }
            // Reset on every rebuild, so it is only non-null while the error line exists.
            buildMsgText = null;
            if (showErr)
                buildMsgText = NewText("Err", t, 0.08f, y, 0.96f, y + btnH, buildMsg, 1.8f, new Color(1f, 0.45f, 0.4f, 1f), TextAnchor.MiddleLeft, false);

            // Clearing these makes UpdateDetail return at once while this panel is in use.
            detailFit = null;
            detailSpec = null;
            detailName = null;

            // Created hidden. ShowBuildCard fills it, moves it vertically and shows it.
            buildCard = NewImage("PartCard", root, 0.241f, 0.2f, 0.446f, 0.5f, new Color(0.04f, 0.04f, 0.04f, 0.94f), true).rectTransform;
            buildCard.gameObject.SetActive(false);

            Image esc = NewImage("EscKey", root, 0.935f, 0.955f, 0.958f, 0.985f, new Color(0.13f, 0.13f, 0.13f, 1f), true);
            NewText("K", esc.transform, 0f, 0f, 1f, 1f, "Esc", 1.8f, Color.white, TextAnchor.MiddleCenter, true);
            Text doneText = NewText("Done", root, 0.962f, 0.955f, 0.995f, 0.985f, "done", 1.8f, Color.white, TextAnchor.MiddleLeft, true);
            // The outline keeps the small "done" label readable over any background.
            Outline outline = doneText.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.8f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);
        }

        /// <summary>
        /// One-line summary for a part row. GPU, CPU and ASIC fall to the default: hash rate plus
        /// watts. Numbers are shown as whole values.
        /// </summary>
        static string BuildRowSpec(PartDef d)
        {
            string w = d.Watts.ToString("0", Inv) + " W";
            switch (d.Kind)
            {
                case PartKind.PSU:
                    return w + " · " + (d.Efficiency * 100f).ToString("0", Inv) + "%";
                case PartKind.Cooler:
                    return "cools " + d.Cooling.ToString("0", Inv) + " W";
                case PartKind.RAM:
                    return d.Mem + " · " + (d.Boost > 0f ? "+" + (d.Boost * 100f).ToString("0", Inv) + "% processor" : "basic");
                case PartKind.Board:
                    // Boards with four or more slots read "3 + riser". The plural "s" is added for
                    // more than one slot, so 1 gives "1 card slot" and 4 gives "3 + riser card
                    // slots".
                    return d.Socket + " · " + d.Mem + " · " + (d.Slots >= 4 ? "3 + riser" : d.Slots.ToString(Inv)) + " card slot" + (d.Slots > 1 ? "s" : "");
                case PartKind.SSD:
                    return "M.2 drive · " + w;
                case PartKind.HDD:
                    return "3.5\" drive · " + w;
                case PartKind.Fan:
                    return "+" + d.Cooling.ToString("0", Inv) + " W cooling · " + w;
                default:
                    return Hardware.FmtHash(d.Hash, d.Algo) + " · " + w;
            }
        }

        /// <summary>
        /// Power draw of the rig as it stands: BaseSystemWatts, plus every part CaseParts returns,
        /// plus every id from BuildParts. Ids not in the catalog add nothing.
        /// </summary>
        static float BuildLoad(RigState r)
        {
            float load = BaseSystemWatts;
            foreach (PartDef p in CaseParts(r)) load += p.Watts;
            foreach (string id in BuildParts(r))
            {
                PartDef p = Hardware.Get(id);
                if (p != null) load += p.Watts;
            }
            return load;
        }

        /// <summary>
        /// Extra cooling from installed fans only. The main cooler's Cooling is added separately by
        /// the caller.
        /// </summary>
        static float BuildFanCooling(RigState r)
        {
            float cooling = 0f;
            foreach (string id in BuildParts(r))
            {
                PartDef p = Hardware.Get(id);
                if (p != null && p.Kind == PartKind.Fan) cooling += p.Cooling;
            }
            return cooling;
        }

        void ShowBuildCard(string id, float top)
        {
            if (buildCard == null) return;
            PartDef d = Hardware.Get(id);
            // The card is hidden for an unknown id, with no computer being built, or during a
            // drag.
            if (d == null || buildPc == null || dragging)
            {
                buildCard.gameObject.SetActive(false);
                return;
            }
            // Children are removed last to first, then rebuilt below for the new part.
            for (int n = buildCard.childCount - 1; n >= 0; n--)
                UnityEngine.Object.Destroy(buildCard.GetChild(n).gameObject);

            RigState rig = RigOf(buildPc);
            Color soft = new Color(0.72f, 0.72f, 0.72f, 1f);
            Color good = new Color(0.36f, 1f, 0.54f, 1f);
            Color bad = new Color(1f, 0.42f, 0.37f, 1f);
            Color meh = new Color(1f, 0.824f, 0.239f, 1f);
            List<Fact> facts = new List<Fact>();
            // Each fact is a label, a value text and a value color.
            Action<string, string, Color> add = (k, v, c) => facts.Add(new Fact(k, new KeyValuePair<string, Color>(v, c)));
            PartDef board = Hardware.Get(rig.Board);
            PartDef cpu = Hardware.Get(rig.Cpu);
            string watts = d.Watts.ToString("0", Inv) + " W";

            switch (d.Kind)
            {
                case PartKind.GPU:
                case PartKind.CPU:
                case PartKind.ASIC:
                    add("Mines", string.Join(" / ", Hardware.AlgoCoins(d.Algo)) + " (" + Hardware.AlgoName(d.Algo) + ")", Color.white);
                    add("Speed", Hardware.FmtHash(d.Hash, d.Algo), Color.white);
                    add("Power", watts, Color.white);
                    if (d.Kind == PartKind.GPU)
                    {
                        int tier = CpuTierNeeded(d);
                        float factor = GpuFactor(rig, d);
                        // Color follows compatibility with the installed CPU: soft when none is
                        // installed, good when GpuFactor is 1 or more, meh when between 0 and 1,
                        // bad at 0 or below.
                        add("Needs", tier <= 0 ? "any processor" : "tier " + tier + "+ processor",
                            cpu == null ? soft : factor >= 1f ? good : factor > 0f ? meh : bad);
                    }
                    else if (d.Kind == PartKind.CPU)
                        add("Socket", d.Socket ?? "", board == null ? soft : board.Socket == d.Socket ? good : bad);
                    else
                        add("Plugs in", "next to the computer", soft);
                    break;
                case PartKind.PSU:
                    add("Capacity", watts, Color.white);
                    add("Efficiency", (d.Efficiency * 100f).ToString("0", Inv) + "%", Color.white);
                    break;
                case PartKind.Cooler:
                    add("Cooling", "about " + d.Cooling.ToString("0", Inv) + " W", Color.white);
                    break;
                case PartKind.RAM:
                    // Memory type is green when it matches the board's Mem, red when not, and soft
                    // with no board yet.
                    add("Type", d.Mem ?? "", board == null ? soft : board.Mem == d.Mem ? good : bad);
                    add("Processor", d.Boost > 0f ? "+" + (d.Boost * 100f).ToString("0", Inv) + "% mining" : "no bonus", Color.white);
                    add("Power", watts, Color.white);
                    break;
                case PartKind.Board:
                    // Socket is checked against the installed CPU, the mirror of the CPU case
                    // above.
                    add("Socket", d.Socket ?? "", cpu == null ? soft : cpu.Socket == d.Socket ? good : bad);
                    add("Memory", d.Mem ?? "", Color.white);
                    add("Card slots", d.Slots >= 4 ? "3 + riser" : d.Slots.ToString(Inv), Color.white);
                    break;
                case PartKind.SSD:
                    add("Type", "M.2 drive", Color.white);
                    add("Power", watts, Color.white);
                    add("Note", "needed to start", soft);
                    break;
                case PartKind.HDD:
                    add("Type", "3.5\" drive", Color.white);
                    add("Power", watts, Color.white);
                    break;
                case PartKind.Fan:
                    add("Cooling", "+" + d.Cooling.ToString("0", Inv) + " W", Color.white);
                    add("Power", watts, Color.white);
                    break;
            }

            List<Fact> with = new List<Fact>();
            // The "with this part" block predicts power and heat as if this part were added. ASICs
            // skip it because they sit outside the case.
            if (d.Kind != PartKind.ASIC)
            {
                PartDef psu = Hardware.Get(rig.Psu);
                PartDef cooler = Hardware.Get(rig.Cooler);
                // A PSU's or cooler's own Watts is not added to the load. A PSU's Watts is used as
                // capacity on the next line instead. Example: current load 180 W plus a 120 W GPU
                // with a 500 W supply gives "300 / 500 W" in green.
                float load = BuildLoad(rig) + (d.Kind == PartKind.PSU || d.Kind == PartKind.Cooler ? 0f : d.Watts);
                // A PSU being viewed replaces the installed one for the check. With neither,
                // capacity is 0 and the line is red.
                float cap = d.Kind == PartKind.PSU ? d.Watts : psu != null ? psu.Watts : 0f;
                string power = cap > 0f
                    ? load.ToString("0", Inv) + " / " + cap.ToString("0", Inv) + " W"
                    : load.ToString("0", Inv) + " W, no power supply";
                with.Add(new Fact("Power", new KeyValuePair<string, Color>(power, cap > 0f && load <= cap ? good : bad)));

                PartDef cool = d.Kind == PartKind.Cooler ? d : cooler;
                // A cooler being viewed replaces the installed one. A fan being viewed adds to the
                // fans already installed.
                float cooling = (cool != null ? cool.Cooling : 0f) + BuildFanCooling(rig) + (d.Kind == PartKind.Fan ? d.Cooling : 0f);
                string heat;
                Color heatCol;
                if (cool == null)
                {
                    heat = load.ToString("0", Inv) + " W, no cooler";
                    heatCol = bad;
                }
                else
                {
                    // The divisor is at least 1, so zero cooling cannot divide by zero. Green up
                    // to 100%, yellow up to 115%, red beyond. For example, 345 W against 300 W is
                    // 1.15, yellow; 346 W is red.
                    float ratio = load / Mathf.Max(1f, cooling);
                    heat = load.ToString("0", Inv) + " / " + cooling.ToString("0", Inv) + " W";
                    heatCol = ratio <= 1f ? good : ratio <= 1.15f ? meh : bad;
                }
                with.Add(new Fact("Heat / cooling", new KeyValuePair<string, Color>(heat, heatCol)));
            }

            // Card height: 0.014 top padding plus a 0.085 header, one 0.034 row per fact, the
            // 0.032 "with" label and its rows, and 0.014 bottom padding. A GPU with 4 facts and 2
            // predictions gives 0.349.
            float hgt = 0.099f + facts.Count * 0.034f + (with.Count > 0 ? 0.032f + with.Count * 0.034f : 0f) + 0.014f;
            // Keeps the card between 0.02 and 0.98 from the top. With hgt 0.349 and top 0.8, m
            // becomes 0.631.
            float m = Mathf.Clamp(top, 0.02f, 0.98f - hgt);
            // Anchors measure from the bottom, so distances from the top are flipped with 1 minus.
            // The example gives anchors from 0.02 to 0.369.
            buildCard.anchorMin = new Vector2(buildCard.anchorMin.x, 1f - (m + hgt));
            buildCard.anchorMax = new Vector2(buildCard.anchorMax.x, 1f - m);

            ShopUi(() =>
            {
                Transform c = buildCard;
                // Child positions inside the card are fractions of the card, so panel-unit heights
                // are divided by hgt.
                float yy = 0.014f / hgt;
                float head = 0.085f / hgt;
                Sprite pic = Hardware.Icon(d);
                if (pic != null) NewIcon("Pic", c, 0.04f, yy + head * 0.08f, 0.24f, yy + head * 0.92f, pic, Color.white);
                NewText("Name", c, 0.28f, yy, 0.96f, yy + head * 0.66f, d.Name, 1.9f, Color.white, TextAnchor.MiddleLeft, true);
                if (d.Tier > 0) TierStars(c, 0.28f, yy + head * 0.66f, 0.62f, yy + head * 0.98f, d.Tier);
                else NewText("Stock", c, 0.28f, yy + head * 0.66f, 0.96f, yy + head, "stock part", 1.8f, soft, TextAnchor.MiddleLeft, false);
                yy += head;
                float rh = 0.034f / hgt;
                // Shared row writer for both lists. It captures yy and moves it down one row per
                // fact, drawing a thin separator at each row's top.
                Action<List<Fact>> rows = list =>
                {
                    foreach (Fact f in list)
                    {
                        NewImage("Line", c, 0.04f, yy, 0.96f, yy + 0.0015f / hgt * 1.5f, new Color(1f, 1f, 1f, 0.08f), false);
                        NewText("K", c, 0.04f, yy, 0.46f, yy + rh, f.Key, 1.8f, soft, TextAnchor.MiddleLeft, false);
                        NewText("V", c, 0.4f, yy, 0.96f, yy + rh, f.Value.Key, 1.8f, f.Value.Value, TextAnchor.MiddleRight, true);
                        yy += rh;
                    }
                };
                rows(facts);
                if (with.Count > 0)
                {
                    NewText("With", c, 0.04f, yy, 0.96f, yy + 0.032f / hgt, d.Kind == PartKind.GPU ? "WITH THIS CARD" : "WITH THIS PART",
                            1.8f, soft, TextAnchor.LowerLeft, true);
                    yy += 0.032f / hgt;
                    rows(with);
                }
            });
            LetTextShrink(buildCard);
            buildCard.gameObject.SetActive(true);
            // Last sibling is drawn over the other children of the same parent, so the card sits
            // above the steps panel.
            buildCard.SetAsLastSibling();
        }

        void UpdateDetail()
        {
            // Does nothing while the detail texts are missing, which BuildPanelUi ensures by
            // clearing them.
            if (detailName == null || buildPc == null) return;
            // A hovered part takes precedence over the selected one. With neither, instructions
            // are shown.
            PartDef p = Hardware.Get(buildHover ?? buildSel);
            if (p == null)
            {
                detailName.text = Lang.T("Drag a part into the case");
                detailSpec.text = Lang.T("Green dot = fits now, yellow = something has to go in first, red = doesn't fit this build.");
                detailFit.text = Lang.T("Right-click a part in the case to take it out.");
                detailFit.color = bDim;
                return;
            }
            detailName.text = Lang.T(p.Name);
            string spec = PartSpec(p);
            // Replaces or prefixes the generic PartSpec text with the facts that decide where the
            // part goes, using the same "3 + riser" rule as BuildRowSpec.
            if (p.Kind == PartKind.Board)
                spec = p.Socket + "  -  " + p.Mem + "  -  " + (p.Slots >= 4 ? "3 card slots + riser" : p.Slots + " card slot" + (p.Slots > 1 ? "s" : ""));
            else if (p.Kind == PartKind.CPU) spec = p.Socket + "  -  " + spec;
            else if (p.Kind == PartKind.RAM) spec = p.Mem + "  -  " + spec;
            else if (p.Kind == PartKind.Fan) spec = "+" + p.Cooling.ToString("0", Inv) + " W cooling";
            else if (p.Kind == PartKind.SSD) spec = "M.2 NVMe - needed to start";
            else if (p.Kind == PartKind.HDD) spec = "3.5\" drive in the back room (optional)";
            detailSpec.text = Lang.T(spec + "     x" + SpareCount(p.Id) + " in stock");
            string why;
            int slot = FirstFreeSlot(RigOf(buildPc), p, out why);
            detailFit.text = Lang.T(slot >= 0 ? "Fits: " + SlotName(slot) + (BackSlot(slot) ? " (back room)" : "") : why);
            // Green when it fits. Red when the reason starts with "Wrong" or contains " has ". Any
            // other reason stays ink-colored.
            detailFit.color = slot >= 0 ? bGreen : (why.StartsWith("Wrong") || why.Contains(" has ")) ? bRed : bInk;
            // Any exception from BuildImpactRefresh is discarded, so the texts already set above
            // stay on screen.
            try
            {
                BuildImpactRefresh();
            }
            catch
            {
            }
        }
    }
}
