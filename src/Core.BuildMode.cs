/*
 * Supports build mode for the mod's computer case. It produces the part text shown in the build
 * panel: warnings, spec rows and fit notes. It runs a small tween list that animates the case, the
 * screws, the side glass and the back panel. It also enters and leaves the build view. EnterBuild
 * resets the build fields, measures free room with physics overlap boxes, slides the case out and
 * overrides the camera's pose and field of view. TakePanelOff chains both screws and then the
 * glass through Done callbacks. CloseBuild snaps the panels back, slides the case home and gives
 * camera and movement back to the player.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Object = UnityEngine.Object;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // Short warning for a graphics card that the processor holds back.
        static string PartWarning(RigState r, PartDef d)
        {
            // Only graphics cards can get a warning; every other kind falls through to null.
            if (d.Kind == PartKind.GPU)
            {
                // The shown code reads the factor as follows: zero or less means the card does not
                // run, and below 1 means it runs slowed.
                float f = GpuFactor(r, d);
                if (f <= 0f) return "CPU too weak";
                // The factor is scaled by MaxTemp and formatted with "0", so it is rounded to a
                // whole number before "% speed" is added.
                if (f < 1f) return (f * MaxTemp).ToString("0", Inv) + "% speed";
            }
            return null;
        }

        /// <summary>
        /// Returns the first problem found, checked in a fixed order: processor, memory, power
        /// supply, total load, then each graphics card in turn. Returns null when the build has no
        /// problem.
        /// </summary>
        string BuildProblem(RigState r)
        {
            if (Hardware.Get(r.Cpu) == null) return "Build check: no processor - nothing inside the case can run.";
            if (!HasRam(r)) return "Build check: no memory - the computer cannot start.";
            if (Hardware.Get(r.Psu) == null) return "Build check: no power supply.";
            // CaseLoad is compared with the power supply's rated output, so a load exactly equal
            // to PsuWatts still passes.
            if (r.CaseLoad > PsuWatts(r)) return "Build check: the power supply is too weak for these parts.";
            foreach (string g in r.Gpu)
            {
                PartDef d = Hardware.Get(g);
                // Ids that Hardware does not know are skipped rather than reported.
                if (d == null) continue;
                float f = GpuFactor(r, d);
                // Hardware.Get(r.Cpu) is read here without a null check; this relies on the
                // processor check at the top having already returned for a missing processor. A
                // factor of zero or less gets the same message as a partly slowed card. Only the
                // first slowed card is reported.
                if (f < 1f) return "Build check: " + Hardware.Get(r.Cpu).Short + " holds the " + d.Short + " back (" + (f * MaxTemp).ToString("0", Inv) + "%). Use a tier " + CpuTierNeeded(d) + "+ processor.";
            }
            return null;
        }

        /// <summary>
        /// Builds label/value pairs for the spec table of one part. The rows depend on the part
        /// kind, and the default branch covers every mining part.
        /// </summary>
        List<string[]> SpecRows(RigState r, PartDef d)
        {
            List<string[]> rows = new List<string[]>();
            switch (d.Kind)
            {
                case PartKind.PSU:
                    rows.Add(new string[] { "Capacity", d.Watts.ToString("0", Inv) + " W" });
                    rows.Add(new string[] { "Efficiency", (d.Efficiency * MaxTemp).ToString("0", Inv) + "%  (less wasted power)" });
                    // PotentialLoad counts every part in the case, so this row shows the whole
                    // build's need, not only this power supply's share.
                    rows.Add(new string[] { "Your parts", PotentialLoad(r).ToString("0", Inv) + " W needed" });
                    break;
                case PartKind.Cooler:
                    rows.Add(new string[] { "Cooling", "about " + d.Cooling.ToString("0", Inv) + " W of heat" });
                    rows.Add(new string[] { "Your parts", PotentialLoad(r).ToString("0", Inv) + " W of heat" });
                    rows.Add(new string[] { "Why", "cooler parts = full mining speed" });
                    break;
                case PartKind.Board:
                case PartKind.SSD:
                case PartKind.HDD:
                    rows.Add(new string[] { "Spec", PartSpec(d) });
                    rows.Add(new string[] { "Power", d.Watts.ToString("0", Inv) + " W" });
                    break;
                case PartKind.Fan:
                    rows.Add(new string[] { "Cooling", "+" + d.Cooling.ToString("0", Inv) + " W each" });
                    rows.Add(new string[] { "Power", d.Watts.ToString("0", Inv) + " W" });
                    rows.Add(new string[] { "Where", "case fan spots (build mode)" });
                    break;
                case PartKind.RAM:
                    rows.Add(new string[] { "CPU bonus", d.Boost > 0 ? "+" + (d.Boost * MaxTemp).ToString("0", Inv) + "% processor mining" : "none (basic memory)" });
                    rows.Add(new string[] { "Two sticks", "+5% extra (dual channel)" });
                    rows.Add(new string[] { "Power", d.Watts.ToString("0", Inv) + " W" });
                    break;
                default:
                    int ci = IndexOf(CoinFor(r, d.Algo));
                    // Scales the part's listed daily earnings by the coin's current price against
                    // its reference price. For example, EarnPerDay 10, RefPrice 100 and Price 150
                    // give 15. The Max keeps a zero reference price from dividing by zero, and
                    // when no coin is found for the algorithm the result is 0.
                    float earn = ci >= 0 ? d.EarnPerDay / Mathf.Max(0.000000001f, RefPrice(coins[ci])) * coins[ci].Price : 0f;
                    // Daily running cost: watts to kilowatts, times 24 hours, times 0.55 per kWh.
                    // For example, 200 W gives 0.2 × 24 × 0.55 = 2.64.
                    float cost = d.Watts / 1000f * 24f * 0.55f;
                    rows.Add(new string[] { "Mines", string.Join(" / ", Hardware.AlgoCoins(d.Algo)) + "  (" + Hardware.AlgoName(d.Algo) + ")" });
                    rows.Add(new string[] { "Speed", Hardware.FmtHash(d.Hash, d.Algo) });
                    rows.Add(new string[] { "Power", d.Watts.ToString("0", Inv) + " W  (" + Money(cost) + " a day)" });
                    rows.Add(new string[] { "Earns", "about " + Money(earn) + " a day" });
                    break;
            }
            return rows;
        }

        /// <summary>
        /// Returns one line about how a part fits the current rig; a note that starts with "!" is a
        /// warning. fromBox only affects the power-supply branch: there it turns a too-small supply
        /// into a warning instead of a plain note.
        /// </summary>
        string FitNote(RigState r, PartDef d, bool fromBox)
        {
            PartDef cpu = Hardware.Get(r.Cpu);
            switch (d.Kind)
            {
                case PartKind.GPU:
                    if (cpu == null) return "!No processor installed: graphics cards cannot run.";
                    float f = GpuFactor(r, d);
                    if (f >= 1f) return "Fits: your " + cpu.Short + " can run this card at full speed.";
                    if (f <= 0f) return "!Your " + cpu.Short + " is far too weak: this card will NOT run. Needs a tier " + CpuTierNeeded(d) + "+ processor.";
                    return "!Your " + cpu.Short + " holds it back to " + (f * MaxTemp).ToString("0", Inv) + "% speed. Tier " + CpuTierNeeded(d) + "+ processor for full speed.";
                case PartKind.CPU:
                    int best = 0;
                    // Finds the highest tier among the installed graphics cards, ignoring unknown
                    // ids; it stays 0 when there are none.
                    foreach (string x in r.Gpu) { PartDef g = Hardware.Get(x); if (g != null) best = Mathf.Max(best, g.Tier); }
                    // A processor is flagged only when it is more than one tier below the best
                    // card. With a tier 4 card, a tier 2 processor warns (2 < 3), but a tier 3
                    // processor does not.
                    if (best > 0 && d.Tier < best - 1) return "!Too weak for your best graphics card (tier " + best + "): it will slow it down.";
                    return "Runs every graphics card up to tier " + (d.Tier + 1) + " at full speed.";
                case PartKind.PSU:
                    float need = PotentialLoad(r);
                    if (fromBox && d.Watts < need) return "!Too weak: your parts need " + need.ToString("0", Inv) + " W.";
                    return "Your parts need " + need.ToString("0", Inv) + " W" + (d.Watts >= need ? " - enough power." : ".");
                case PartKind.Cooler:
                    float heat = PotentialLoad(r);
                    // The whole build's watts are compared with the cooler's rating, so load
                    // doubles as heat; equal values count as kept cool.
                    return heat > d.Cooling ? "!Your parts make " + heat.ToString("0", Inv) + " W of heat - this cooler cannot keep up." : "Keeps your " + heat.ToString("0", Inv) + " W of parts cool.";
                case PartKind.ASIC: return "Separate box with its own power and fans. Plugs in next to the computer.";
                case PartKind.Board: return "Holds every other part. " + d.Socket + " processors, " + d.Mem + " memory.";
                case PartKind.SSD: return "The computer needs a drive to start.";
                case PartKind.HDD: return "Optional extra storage.";
                case PartKind.Fan: return "More fans = cooler parts = full mining speed.";
                // Reached for RAM and for any kind not listed above.
                default: return "Two memory slots. Faster memory makes the processor mine more.";
            }
        }
        /// <summary>
        /// Base system draw plus the watts of every part in the case. FitNote and SpecRows use it
        /// both as power need and as heat.
        /// </summary>
        static float PotentialLoad(RigState r)
        {
            float w = BaseSystemWatts;
            foreach (PartDef d in CaseParts(r)) w += d.Watts;
            return w;
        }
        static string PartSpec(PartDef d)
        {
            switch (d.Kind)
            {
                case PartKind.PSU: return d.Watts.ToString("0", Inv) + " W, " + (d.Efficiency * MaxTemp).ToString("0", Inv) + "% efficient";
                case PartKind.Cooler: return "cools about " + d.Cooling.ToString("0", Inv) + " W";
                case PartKind.RAM: return d.Mem + ", " + (d.Boost > 0 ? "+" + (d.Boost * MaxTemp).ToString("0", Inv) + "% processor mining" : "basic memory");
                // Boards with four or more slots are shown as three card slots plus a riser. Fewer
                // slots are shown as a count, for example "1 card slot" or "2 card slots".
                case PartKind.Board: return d.Socket + ", " + d.Mem + ", " + (d.Slots >= 4 ? "3 card slots + riser" : d.Slots + " card slot" + (d.Slots > 1 ? "s" : ""));
                case PartKind.SSD: return "M.2 NVMe SSD, needed to start";
                case PartKind.HDD: return "3.5\" hard drive, optional";
                case PartKind.Fan: return "goes in the case fan spots, +" + d.Cooling.ToString("0", Inv) + " W cooling each";
                case PartKind.CPU: return d.Socket + ", " + Hardware.FmtHash(d.Hash, d.Algo) + ", " + d.Watts.ToString("0", Inv) + " W";
                default: return Hardware.FmtHash(d.Hash, d.Algo) + ", " + d.Watts.ToString("0", Inv) + " W";
            }
        }

        // ---- build-mode animations (purely visual) --------------------------

        // Adds a short animation that Update() will step along.
        void AddTween(float dur, Action<float> step, Action done = null)
        {
            // The duration is floored at 0.01 s, so UpdateTweens never divides by zero when it
            // computes T / Dur.
            tweens.Add(new Tween { Dur = Mathf.Max(0.01f, dur), Step = step, Done = done });
        }

        /// <summary>
        /// Steps every tween by dt, with k clamped to 0..1. A throwing Step is swallowed so one
        /// broken animation cannot stop the others. A finished tween is removed before its Done
        /// runs. A follow-up that Done adds with AddTween is appended to the list and gets its first step
        /// in this same pass.
        /// </summary>
        void UpdateTweens(float dt)
        {
            // tweens.Count is read on every pass, so a tween appended during this loop is reached
            // before the loop ends.
            for (int i = 0; i < tweens.Count; i++)
            {
                Tween t = tweens[i];
                t.T += dt;
                float k = Mathf.Clamp01(t.T / t.Dur);
                try { t.Step(k); } catch { }
                if (k < 1f) continue;
                tweens.RemoveAt(i);
                // Stepping back keeps the index on the tween that moved into this slot, so it is
                // not skipped.
                i--;
                if (t.Done != null) { try { t.Done(); } catch (Exception e) { LoggerInstance.Warning("Build mode: " + e.Message); } }
            }
        }

        // Leaving build mode must not find the case still between two positions.
        void FinishTweens()
        {
            // A finished step may start another one (a screw coming out starts the
            // glass), so keep going for a bounded number of rounds.
            for (int guard = 0; guard < MeetLeadMax && tweens.Count > 0; guard++)
            {
                // The list is copied and then cleared, so tweens that a Done callback adds land in
                // the empty list and are finished in the next round. Anything still queued after
                // MeetLeadMax rounds stays in the list.
                List<Tween> all = new List<Tween>(tweens);
                tweens.Clear();
                foreach (Tween t in all)
                {
                    // Step(1f) puts each part at its final pose before Done runs, the same order
                    // UpdateTweens uses.
                    try { t.Step(1f); } catch { }
                    if (t.Done != null) { try { t.Done(); } catch { } }
                }
            }
        }

        /// <summary>
        /// Smoothstep: it maps 0→0, 0.5→0.5 and 1→1 with zero slope at both ends. For example, k =
        /// 0.25 gives 0.15625.
        /// </summary>
        static float Ease(float k) { return k * k * (3f - 2f * k); }

        /// <summary>
        /// True while any animation is queued. TakePanelOff and BackOff check it, so a click during
        /// a move does nothing or skips the animation.
        /// </summary>
        bool BuildBusy { get { return tweens.Count > 0; } }

        /// <summary>
        /// Records a transform's local pose the first time it is asked for, and afterwards always
        /// returns that first record, even after the part has moved. The records are dropped only
        /// by BuildReset.
        /// </summary>
        Pose Rest(Transform t)
        {
            Pose p;
            if (!restPose.TryGetValue(t, out p))
            {
                p = new Pose(t.localPosition, t.localRotation);
                restPose[t] = p;
            }
            return p;
        }

        Transform CasePart(string name)
        {
            Transform t;
            // Null when no build PC is set, when it has no case, or when the case has no part
            // under that name.
            return buildPc != null && buildPc.Case != null && buildPc.Case.Parts.TryGetValue(name, out t) ? t : null;
        }

        static Transform Child(Transform root, string name)
        {
            if (root == null) return null;
            // The search includes inactive objects and the root itself, and returns the first
            // match in GetComponentsInChildren order.
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
                if (all[i].name == name) return all[i];
            return null;
        }
        void EnterBuild(PcData pc)
        {
            // Refuses to start while another build view, the computer's own screen, placement or
            // the shop is active, or when the PC has no case or root.
            if (buildPc != null || usingPc != null || placing || shopOpen || pc == null || pc.Case == null || pc.Root == null) return;
            EnsureStates();
            EnsureUiBasics();
            PlayerCamera cam = PlayerSingleton<PlayerCamera>.InstanceExists ? PlayerSingleton<PlayerCamera>.Instance : null;
            // The build fields are not changed yet, so a missing camera leaves everything as it
            // was.
            if (cam == null) return;
            if (isOpen) { try { SetAppOpen(false); } catch { } }
            // Completes any leftover animation, such as the previous close slide, before the new
            // session resets the flags.
            FinishTweens();
            buildPc = pc;
            panelOff = false;
            backOff = false;
            backView = false;
            screwsOut = 0;
            buildSel = null;
            buildHover = null;
            buildMsg = "";
            dragging = false;
            buildPage = 0;
            buildStepSel = -1;
            buildErrTimer = 0f;
            for (int i = 0; i < buildHide.Length; i++) buildHide[i] = false;

            // switch the view to this case's own inside
            PcCase3D cs = pc.Case;
            // The case's Use component and the chair objects stay off for the whole session;
            // CloseBuild turns them back on only when its slide back ends.
            if (cs.Use != null) cs.Use.enabled = false;
            if (pc.Chair != null) foreach (GameObject c in pc.Chair) if (c != null) c.SetActive(false);
            cs.Interior.gameObject.SetActive(true);
            cs.InteriorOn = true;
            cs.Root.localRotation = Quaternion.identity;
            ResetPanel(cs);
            RefreshCase(pc);

            // how far the case can slide out and the camera pull back before the room gets in the way
            Transform root = cs.Root.parent != null ? cs.Root.parent : pc.Root.transform;
            float camDist;
            BuildRoom(pc, root, out buildSlide, out camDist);

            Vector3 from = cs.Root.localPosition;
            // Slides from wherever the case is now to BasePos pushed out along local z by the
            // measured room.
            Vector3 to = cs.BasePos + new Vector3(0f, 0f, buildSlide);
            AddTween(0.7f, k =>
            {
                if (cs.Root != null) cs.Root.localPosition = Vector3.Lerp(from, to, Ease(k));
            });

            // camera: `camDist` out in front of the case's opening, looking back at it
            const float H = 0.262f;
            // The offsets H and 0.195 match the point BuildRoom used when it tested where the
            // camera can stand.
            Vector3 above = to + new Vector3(0f, H, 0.195f);
            // The fixed direction is scaled so its z part equals camDist. At 0.95 the offset is
            // (0, 0.02, 0.95); at 0.475 it is (0, 0.01, 0.475).
            Vector3 eye = above + new Vector3(0f, 0.02f, 0.95f) * (camDist / 0.95f);
            Vector3 target = above;

            // The closer the camera has to stay, the wider the view, so the case fills about the same part of the screen.
            float fov = Mathf.Clamp(2f * Mathf.Atan(Mathf.Tan(18f * Mathf.Deg2Rad) * 0.95f / camDist) * Mathf.Rad2Deg, 36f, 72f);
            // On a narrow screen the case may not fit inside the frame: widen the view and move camera and target sideways.
            float frameSide = BuildFrameShift(camDist, ref fov);
            if (frameSide != 0f) { eye.x += frameSide; target.x += frameSide; }
            // Local eye and look direction are turned into world space through root. The 0.7 s
            // blend matches the case slide.
            cam.OverrideTransform(root.TransformPoint(eye), Quaternion.LookRotation(root.TransformDirection(target - eye)), 0.7f, false);
            cam.OverrideFOV(fov, 0.7f);

            cam.AddActiveUIElement(BuildUiName);
            // the build UI lives in its own state: it frees the mouse itself and
            // leaves on its own if the player is called away
            bool inState = false;
            if (buildState != null)
            {
                // If the state cannot be pushed, buildState is set to null; the fallback below
                // then runs, and CloseBuild later takes the manual restore path.
                try { buildState.PushToDefaultParent(); inState = true; }
                catch (Exception e) { buildState = null; LoggerInstance.Warning("Could not enter build mode state: " + e.Message); }
            }
            if (!inState)
            {
                try
                {
                    // Manual fallback: free the mouse and stop looking and moving. CloseBuild
                    // undoes this only when buildState is null.
                    cam.FreeMouse(true);
                    cam.SetCanLook(false);
                    PlayerSingleton<PlayerMovement>.Instance.CanMove = false;
                }
                catch { }
            }

            BuildOpenUi();
            // The first hint depends on whether a motherboard is already installed.
            BuildSay(Hardware.Get(RigOf(pc).Board) == null ? "Empty case. Take the glass off (click the two screws at the back), then drag the motherboard in." : "Click the two screws at the back of the case to take the glass off.", cDim);
        }

        // When the case would not fit between the frame edges, widens the view (up to a
        // limit) and returns how far to move the camera sideways so the case sits inside
        // the frame; 0 when it already fits.
        static float BuildFrameShift(float dist, ref float fov)
        {
            // Falls back to a 16:9 aspect when the screen height reads 0.
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
            float vert = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            float horz = vert * aspect;
            // halfFrac is the case's half width as a fraction of the frame width at this distance;
            // the frame is 2 * dist * horz wide. The case fits when its left edge, 0.5 - halfFrac,
            // is not left of FrameLeft.
            float halfFrac = CaseHalfW / (2f * dist * horz);
            // Returns 0 and leaves fov unchanged when the case's left edge already sits at or
            // right of FrameLeft.
            if (0.5f - halfFrac >= FrameLeft) return 0f;
            // The case would span more than 72.5% of the frame. Choose the horizontal half-angle
            // that makes it exactly 0.725, then turn that back into a vertical field of view. The
            // clamp keeps it between the current value (never narrower) and MeetFarSpot, so
            // halfFrac is computed again afterwards.
            if (2f * halfFrac > 0.725f)
            {
                // Solves halfFrac = 0.3625 for the horizontal half-angle tangent, which makes the
                // case exactly 72.5% of the frame width.
                horz = CaseHalfW / (0.725f * dist);
                fov = Mathf.Clamp(2f * Mathf.Atan(horz / aspect) * Mathf.Rad2Deg, fov, MeetFarSpot);
                vert = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
                horz = vert * aspect;
                halfFrac = CaseHalfW / (2f * dist * horz);
            }
            // Puts the case's left edge on FrameLeft unless that would push its right edge past
            // FrameRight; in that case the right limit wins.
            float centerX = Mathf.Min(FrameLeft + halfFrac, FrameRight - halfFrac);
            // Turns the offset from screen centre, a fraction of the frame, into local units. For
            // example, centerX 0.6, dist 0.5 and horz 0.7 give 0.1 × 2 × 0.5 × 0.7 = 0.07.
            return (centerX - 0.5f) * 2f * dist * horz;
        }

        // Where the case can slide to and where the camera can stand: the case slides
        // out step by step until a box in front of it hits something, then the camera
        // moves out step by step until a small box around it hits something.
        void BuildRoom(PcData pc, Transform root, out float slide, out float camDist)
        {
            // These defaults are kept when nothing blocks, and they are restored if the checks
            // throw.
            slide = SlideOut;
            camDist = 0.95f;
            string slideBlocker = "";
            string distBlocker = "";
            try
            {
                PcCase3D cs = pc.Case;
                Quaternion rot = root.rotation;
                Vector3 slab = new Vector3(SewerChance, BoxGlow, 0.15f);
                // Probes 0.06 to 0.42 in 0.06 steps; the 0.421 limit lets the last step pass
                // despite float drift. If nothing blocks, slide stays at SlideOut.
                for (float step = 0.06f; step <= 0.421f; step += 0.06f)
                {
                    Vector3 c = root.TransformPoint(cs.BasePos + new Vector3(0f, 0.29f, 0.025f + step));
                    if (RoomBlocked(c, slab, rot, pc))
                    {
                        // Falls back to the last clear step: a hit at 0.24 gives 0.18, and a hit
                        // on the very first step gives 0.
                        slide = Mathf.Max(0f, step - 0.06f);
                        slideBlocker = roomBlocker;
                        break;
                    }
                }
                // The camera probe starts from the same raised point EnterBuild aims at, using the
                // slide just measured.
                Vector3 high = cs.BasePos + new Vector3(0f, 0.262f, slide + 0.195f);
                Vector3 dir = new Vector3(0f, 0.02f, 0.95f).normalized;
                Vector3 small = new Vector3(0.08f, 0.08f, 0.08f);
                for (float d = 0.15f; d <= 0.951f; d += 0.05f)
                {
                    Vector3 c = root.TransformPoint(high + dir * d);
                    if (RoomBlocked(c, small, rot, pc))
                    {
                        // Falls back to the previous step with a floor of 0.32: a hit at 0.50
                        // gives 0.45, and a hit at 0.20 gives 0.32.
                        camDist = Mathf.Max(0.32f, d - 0.05f);
                        distBlocker = roomBlocker;
                        break;
                    }
                }
                // Logs only when the case or camera got less than nearly full room, naming what
                // stopped each one.
                if (slide < 0.41f || camDist < 0.94f)
                    LoggerInstance.Msg("Build view: little room in front of the desk (case out " + slide.ToString("0.00") + " m, camera " + camDist.ToString("0.00") + " m" + (slideBlocker != "" ? ", case stopped by " + slideBlocker : "") + (distBlocker != "" ? ", camera stopped by " + distBlocker : "") + ")");
            }
            catch (Exception e)
            {
                // roomWarned limits this warning to the first failure.
                if (!roomWarned) { roomWarned = true; LoggerInstance.Warning("Build view room check: " + e.Message); }
                slide = SlideOut;
                camDist = 0.95f;
            }
        }

        // slab box: anything in it that is not our own stuff
        bool RoomBlocked(Vector3 center, Vector3 half, Quaternion rot, PcData pc)
        {
            // Triggers are ignored, and all layers are tested.
            Collider[] hits = Physics.OverlapBox(center, half, rot, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            if (hits == null) return false;
            // a non-convex mesh collider whose bounds enclose the whole test area
            // (a room shell) only blocks with its walls, so it is skipped
            Vector3 wlo = center - new Vector3(0.3f, 0.3f, 0.3f);
            Vector3 whi = center + new Vector3(0.3f, 0.3f, 0.3f);
            Transform camT = null;
            try { if (PlayerSingleton<PlayerCamera>.InstanceExists) camT = PlayerSingleton<PlayerCamera>.Instance.transform; } catch { }
            Transform player = null;
            try { if (PlayerSingleton<PlayerMovement>.InstanceExists) player = PlayerSingleton<PlayerMovement>.Instance.transform.root; } catch { }
            // When the PC sits under the player's root, the player-root filter is turned off so it
            // does not skip every collider under that shared root.
            if (player != null && pc.Root != null && pc.Root.transform.root == player) player = null;
            for (int i = 0; i < hits.Length; i++)
            {
                Collider c = hits[i];
                if (c == null) continue;
                // Colliders that belong to this PC never block its own build view.
                if (pc.Root != null && c.transform.IsChildOf(pc.Root.transform)) continue;
                if (IsPlayerOrGhost(c) || Compat.As<CharacterController>(c) != null) continue;
                if (camT != null && c.transform.IsChildOf(camT)) continue;
                if (player != null && c.transform.root == player) continue;
                MeshCollider mc = Compat.As<MeshCollider>(c);
                // The enclosing test uses a 0.6 m cube around the centre, which can be larger than
                // the probe box itself.
                if (mc != null && !mc.convex && c.bounds.Contains(wlo) && c.bounds.Contains(whi)) continue;
                // Remembers the blocking object's name for BuildRoom's log line.
                roomBlocker = c.gameObject.name;
                return true;
            }
            return false;
        }

        // the build state was removed from outside: close the build view
        void OnBuildStateRemoved() { CloseBuild(); }

        // the player was called away or let go of the computer: same as the close button
        void LeaveBuild()
        {
            if (buildPc == null) return;
            if (buildState != null)
            {
                // An active state is popped; otherwise it is only removed. Errors from either are
                // swallowed.
                try { if (buildState.IsActive) buildState.PopFromDefaultParent(); else buildState.RemoveFromDefaultParent(); } catch { }
            }
            // If removing the state has already closed the view, buildPc is null here and
            // CloseBuild is not called a second time.
            if (buildPc != null) CloseBuild();
        }

        // animated close: put the glass and panel back, then slide the case back in
        void CloseBuild()
        {
            // The PC is kept in a local because buildPc is cleared below while the slide-back
            // lambdas still need it.
            PcData pc = buildPc;
            if (pc == null) return;
            EndDrag();
            // Running animations jump to their end first, so ResetPanel is not overwritten by a
            // later step.
            FinishTweens();
            ClearGhosts();
            for (int i = 0; i < buildHide.Length; i++) buildHide[i] = false;
            buildPc = null;
            buildSel = null;

            PcCase3D cs = pc.Case;
            if (cs != null && cs.Root != null)
            {
                // The glass, screws and back panel snap to their rest poses; only the slide back
                // is animated.
                ResetPanel(cs);
                cs.Root.localRotation = Quaternion.identity;
                RefreshCase(pc);
                Vector3 from = cs.BasePos + new Vector3(0f, 0f, buildSlide);
                Vector3 to = cs.BasePos;
                // The slide always starts from the fully slid-out position, whatever position the
                // case had.
                cs.Root.localPosition = from;
                AddTween(ScrW, k =>
                {
                    if (cs.Root != null) cs.Root.localPosition = Vector3.Lerp(from, to, Ease(k));
                }, () =>
                {
                    // The Use component and the chairs come back only once the case is home.
                    if (cs.Use != null) cs.Use.enabled = true;
                    if (pc.Chair != null) foreach (GameObject c in pc.Chair) if (c != null) c.SetActive(true);
                });
            }

            if (buildCanvas != null) Object.Destroy(buildCanvas);
            buildCanvas = null;
            buildPanel = null;
            buildHint = null;
            buildMsgText = null;
            BuildOverlayClear();

            try
            {
                PlayerCamera cam = PlayerSingleton<PlayerCamera>.InstanceExists ? PlayerSingleton<PlayerCamera>.Instance : null;
                if (cam != null)
                {
                    // The camera returns over ScrW, the same time the case takes to slide in.
                    cam.StopTransformOverride(ScrW, true, true);
                    cam.StopFOVOverride(ScrW);
                    cam.RemoveActiveUIElement(BuildUiName);
                    // Mouse lock, looking and movement are restored by hand only when no build
                    // state handled them.
                    if (buildState == null)
                    {
                        cam.LockMouse(true);
                        cam.SetCanLook(true);
                        PlayerSingleton<PlayerMovement>.Instance.CanMove = true;
                    }
                }
            }
            catch (Exception e) { LoggerInstance.Warning("Leaving build mode: " + e.Message); }
        }

        // Drops all build-mode state, so nothing is left over from the session before.
        void BuildReset()
        {
            // Closes an open view, swallowing errors, then empties every list, so rest poses are
            // recorded afresh next time.
            try { if (buildPc != null) CloseBuild(); } catch { }
            buildPc = null;
            buildState = null;
            tweens.Clear();
            restPose.Clear();
            ghosts.Clear();
            ghostSlot.Clear();
            for (int i = 0; i < buildHide.Length; i++) buildHide[i] = false;
        }

        // ---- build-mode animations -----------------------------------------

        // puts the glass, both screws and the back panel on their rest poses, so a fresh view starts closed
        void ResetPanel(PcCase3D cs)
        {
            // Any of these four parts that is missing or null is skipped. Each one found is moved
            // to its rest pose and made visible again.
            string[] names = new string[] { "CASE_SideGlass", "CASE_Thumb_1", "CASE_Thumb_2", "CASE_BackPanel" };
            for (int i = 0; i < names.Length; i++)
            {
                Transform t;
                if (!cs.Parts.TryGetValue(names[i], out t) || t == null) continue;
                Pose p = Rest(t);
                t.localPosition = p.position;
                t.localRotation = p.rotation;
                t.gameObject.SetActive(true);
            }
            panelOff = false;
            backOff = false;
            backView = false;
            screwsOut = 0;
        }

        // one screw threads out and slides down (panel parts are small: centimetres)
        void Unscrew(Transform t, Action done)
        {
            // Two stages. First, 0.85 s of three full turns (-1080°) about local x while the screw
            // moves 1.4 cm out along x. Then it drifts linearly further out and up over BoxGlow.
            Pose p = Rest(t);
            AddTween(0.85f, k =>
            {
                float e = Ease(k);
                t.localPosition = p.position + new Vector3(0.014f * e, 0f, 0f);
                t.localRotation = p.rotation * Quaternion.AngleAxis(-1080f * e, Vector3.right);
            }, () => AddTween(BoxGlow, k =>
            {
                t.localPosition = p.position + new Vector3(0.014f + 0.030f * k, 0.010f * k, 0.020f * k);
            }, () =>
            {
                // Only at the very end is the screw hidden and counted in screwsOut, before the
                // caller's done runs.
                t.gameObject.SetActive(false);
                screwsOut++;
                if (done != null) done();
            }));
        }

        // the same screw back into its hole (screwsOut is zero again after the last one)
        void ScrewIn(Transform t, Action done)
        {
            Pose p = Rest(t);
            // Reverses the turning stage only: it starts 1.4 cm out and three turns back, not from
            // the drifted pose.
            t.gameObject.SetActive(true);
            AddTween(ScrW, k =>
            {
                float e = Ease(k);
                t.localPosition = p.position + new Vector3(0.014f * (1f - e), 0f, 0f);
                t.localRotation = p.rotation * Quaternion.AngleAxis(-1080f * (1f - e), Vector3.right);
            }, () =>
            {
                // Floored at 0, so extra screw-ins cannot make the count negative.
                screwsOut = Mathf.Max(0, screwsOut - 1);
                if (done != null) done();
            });
        }

        // slides the glass off the side and lifts it clear
        void GlassOff(Action done)
        {
            Transform t = CasePart("CASE_SideGlass");
            if (t == null)
            {
                // A case without glass counts as open at once.
                panelOff = true;
                if (done != null) done();
                return;
            }
            Pose p = Rest(t);
            // Stage one pulls the glass 2.5 cm out along z. Stage two moves it 0.80 m sideways, 4
            // cm down and further out by DefPhotoLift.
            AddTween(SewerChance, k => t.localPosition = p.position + new Vector3(0f, 0f, 0.025f * Ease(k)), () =>
                AddTween(0.55f, k =>
                {
                    float e = Ease(k);
                    t.localPosition = p.position + new Vector3(0.80f * e, -0.040f * e, 0.025f + DefPhotoLift * e);
                }, () =>
                {
                    t.gameObject.SetActive(false);
                    panelOff = true;
                    BuildSay("Glass is off. Drag a part from your bag on the left into the case.", cUp);
                    BuildRebuild();
                    if (done != null) done();
                }));
        }

        // slides the glass back on
        void GlassOn(Action done)
        {
            Transform t = CasePart("CASE_SideGlass");
            // The flag is cleared before the animation starts, not when it ends.
            panelOff = false;
            ClearGhosts();
            if (t == null)
            {
                if (done != null) done();
                return;
            }
            Pose p = Rest(t);
            t.gameObject.SetActive(true);
            AddTween(0.5f, k =>
            {
                // Ease(1 - k) plays the sideways stage backwards, ending 2.5 cm out; the 0.2 s
                // linear stage then closes that gap.
                float e = Ease(1f - k);
                t.localPosition = p.position + new Vector3(0.80f * e, -0.040f * e, 0.025f + DefPhotoLift * e);
            }, () => AddTween(0.2f, k => t.localPosition = p.position + new Vector3(0f, 0f, 0.025f * (1f - k)), done));
        }

        // takes the back panel off
        void BackOff()
        {
            Transform t = CasePart("CASE_BackPanel");
            // If the panel is missing, or while another animation runs, the panel is marked open
            // without moving.
            if (t == null || BuildBusy)
            {
                backOff = true;
                return;
            }
            Pose p = Rest(t);
            // Mirrors GlassOff on the other side, with x and z negated.
            AddTween(SewerChance, k => t.localPosition = p.position + new Vector3(0f, 0f, -0.025f * Ease(k)), () =>
                AddTween(0.55f, k =>
                {
                    float e = Ease(k);
                    t.localPosition = p.position + new Vector3(-0.80f * e, -0.040f * e, -0.025f - DefPhotoLift * e);
                }, () =>
                {
                    t.gameObject.SetActive(false);
                    backOff = true;
                    BuildSay("Back room is open: power supply, hard drive and cables go here.", cUp);
                    BuildRebuild();
                }));
        }

        void BackOn(Action done)
        {
            Transform t = CasePart("CASE_BackPanel");
            // The flag is cleared before the panel animates back in, as in GlassOn.
            backOff = false;
            ClearGhosts();
            if (t == null)
            {
                if (done != null) done();
                return;
            }
            Pose p = Rest(t);
            t.gameObject.SetActive(true);
            AddTween(0.5f, k =>
            {
                float e = Ease(1f - k);
                t.localPosition = p.position + new Vector3(-0.80f * e, -0.040f * e, -0.025f - DefPhotoLift * e);
            }, () => AddTween(0.2f, k => t.localPosition = p.position + new Vector3(0f, 0f, -0.025f * (1f - k)), done));
        }

        // the two screws have to be out before the glass moves
        void TakePanelOff()
        {
            if (BuildBusy) return;
            // In the back view the same click opens the back panel, with no screws involved.
            if (backView)
            {
                if (!backOff) BackOff();
                return;
            }
            if (panelOff) return;
            Transform screw1 = CasePart("CASE_Thumb_1");
            Transform screw2 = CasePart("CASE_Thumb_2");
            // Each step's done starts the next: screw 1, then screw 2, then the glass. A screw
            // that is missing or already hidden is skipped.
            Action glass = () => GlassOff(null);
            Action second = () =>
            {
                if (screw2 != null && screw2.gameObject.activeSelf) Unscrew(screw2, glass); else glass();
            };
            if (screw1 != null && screw1.gameObject.activeSelf) Unscrew(screw1, second); else second();
        }
    }
}
