/*
 * Builds and drives the screen-space overlay for the computer build view, and loads the 3D case
 * assets it points at. BuildOverlayInit creates pooled rings, leader lines, dots and label boxes
 * under a canvas root. BuildOverlayUpdate then runs each frame with the camera: it projects fitted
 * parts, ghost slots and clickable case parts to canvas points, places the pooled widgets there,
 * and every SewerChance seconds calls BuildImpactRefresh to redraw the power and cooling forecast.
 * BuildOverlayClear drops the pools so Init can run again. The lower half reads gzipped CTM1
 * meshes, the material and layout tables, and textures from embedded resources, caching each
 * result. EnsurePcAssets must run before PcMat, because PcMat reads the dictionaries it creates.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Both anchors sit at the parent's centre, so anchoredPosition is an offset from the
        /// canvas centre; the caller's pivot decides which point of the rect lands there.
        /// </summary>
        RectTransform AbsRT(string name, Transform parent, Vector2 pivot)
        {
            var go = Compat.UiGO(name);
            var rt = Compat.RT(go.transform);
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = pivot;
            return rt;
        }
        void BuildOverlayInit(RectTransform root)
        {
            buildLabels.Clear();
            buildTargetRings.Clear();
            // The overlay stretches over the whole root. As first sibling it is drawn beneath the
            // root's other children.
            buildOverlay = NewRT("Overlay", root, 0, 0, 1, 1);
            buildOverlay.SetAsFirstSibling();
            // Three pooled rings are enough for BuildOverlayUpdate's targets: two thumb screws
            // plus the side glass, or the back panel alone.
            for (int t = 0; t < 3; t++)
            {
                var tr = AbsRT("Target" + t, buildOverlay, new Vector2(0.5f, 0.5f));
                var ringImg = tr.gameObject.AddComponent<Image>();
                ringImg.sprite = FullRing(); ringImg.raycastTarget = false;
                tr.gameObject.SetActive(false);
                buildTargetRings.Add(tr);
            }
            // One label per slot is enough: a slot is either fitted or free for a ghost, never both.
            for (int li = 0; li < SlotCount; li++)
            {
                var l = new BuildLabel();
                l.Ring = AbsRT("Ring" + li, buildOverlay, new Vector2(0.5f, 0.5f));
                l.RingImg = l.Ring.gameObject.AddComponent<Image>();
                l.RingImg.sprite = FullRing(); l.RingImg.raycastTarget = false;
                // A left-middle pivot lets the line grow and rotate from its start point toward
                // the part.
                l.Line = AbsRT("Line" + li, buildOverlay, new Vector2(0f, 0.5f));
                l.LineImg = l.Line.gameObject.AddComponent<Image>();
                l.LineImg.raycastTarget = false;
                l.Dot = AbsRT("Dot" + li, buildOverlay, new Vector2(0.5f, 0.5f));
                l.Dot.sizeDelta = new Vector2(16, 16);
                l.DotImg = l.Dot.gameObject.AddComponent<Image>();
                l.DotImg.sprite = Gfx.Circle; l.DotImg.raycastTarget = false;
                // A right-middle pivot puts the box's right edge at its anchoredPosition, so the
                // box extends left of the point given.
                l.Box = AbsRT("Label" + li, buildOverlay, new Vector2(1f, 0.5f));
                l.Box.sizeDelta = new Vector2(ByteUnlockSpent, 56);
                l.BoxImg = l.Box.gameObject.AddComponent<Image>();
                l.BoxImg.color = bPaper;
                l.BoxImg.raycastTarget = false;     // never steal the cursor from the game
                var frame = Frame("F", l.Box, 0, 0, 1, 1, bInk, 3f);
                l.Edge = new RectTransform[4];
                // Edge keeps the first four children of the frame.
                for (int ei = 0; ei < 4; ei++) l.Edge[ei] = Compat.RT(frame.GetChild(ei));
                l.Icon = NewIcon("Icon", l.Box, 0.02f, DefPhotoLift, 0.19f, 0.9f, Gfx.Circle, Color.white);
                l.State = NewText("State", l.Box, BoxGlow, 0.06f, 0.98f, 0.44f, "", 1.8f, bDim,
                    TextAnchor.MiddleLeft, true);
                l.Name = NewText("Name", l.Box, BoxGlow, 0.40f, 0.98f, 0.96f, "", 1.9f, bInk,
                    TextAnchor.MiddleLeft, true);
                // Both texts use best fit. They shrink to no less than 9 and start at their
                // maximum: 15 for State, MeetLeadMin for Name.
                foreach (var t in new[] { l.State, l.Name })
                {
                    t.resizeTextMinSize = 9;
                    t.resizeTextMaxSize = t == l.State ? 15 : MeetLeadMin;
                    t.fontSize = t.resizeTextMaxSize;
                }
                SetLabelVisible(l, false);
                buildLabels.Add(l);
            }
        }
        /// <summary>
        /// Box, Line and Dot are toggled together, and only when the state changes, which avoids a
        /// SetActive call every frame. Ring is only switched off here; BuildOverlayUpdate turns it
        /// on, and only for fitting ghosts.
        /// </summary>
        static void SetLabelVisible(BuildLabel l, bool on)
        {
            if (l.Box.gameObject.activeSelf != on)
            {
                l.Box.gameObject.SetActive(on);
                l.Line.gameObject.SetActive(on);
                l.Dot.gameObject.SetActive(on);
            }
            if (!on && l.Ring.gameObject.activeSelf) l.Ring.gameObject.SetActive(false);
        }
        void BuildOverlayUpdate(Camera cam)
        {
            // RigOf and every later step need the case, the overlay and a camera, so the method
            // does nothing without them.
            if (buildOverlay == null || buildPc == null || buildPc.Case == null || cam == null) return;
            var rig = RigOf(buildPc);
            var info = new List<LabelInfo>();
            Bounds wb;
            // What is genuinely fitted, one label per part.
            bool caseOpen = CaseOpen;
            int fanCount = 0;
            Vector3 firstFan = Vector3.zero;
            string firstFanId = null;
            for (int i = 0; i < SlotCount; i++)
            {
                string pid = SlotPart(rig, i);
                if (!(caseOpen && pid != null && BackSlot(i) == backView)) continue;           // only fitted parts on the side in view, with the case open
                if (i < buildHide.Length && buildHide[i]) continue;                               // split part, one label for the lot
                var o = SlotObject(i);
                // A slot with no object or no measurable bounds gets no label.
                if (o == null || !GroupBounds(o, out wb)) { continue; }
                var def = Hardware.Get(pid);
                // Slots from SlotFan0 upward are fans and collapse into one label placed at the
                // first fan's centre. For example, three fitted fans give "3 / FanSlots case
                // fans".
                if (i >= SlotFan0)
                {
                    if (fanCount == 0) { firstFan = wb.center; firstFanId = pid; }
                    fanCount++;
                    continue;
                }
                info.Add(new LabelInfo { World = wb.center, Fit = false,
                    State = "INSTALLED - " + SlotShort(i), Name = def != null ? def.Short : pid,
                    Icon = def != null ? Hardware.Icon(def) : null });
            }
            if (fanCount > 0)
            {
                var fd = Hardware.Get(firstFanId);
                info.Add(new LabelInfo { World = firstFan, Fit = false, State = "INSTALLED - FANS",
                    Name = fanCount + " / " + FanSlots + " case fans", Icon = fd != null ? Hardware.Icon(fd) : null });
            }
            // What fits what is being carried.
            PartDef held = Hardware.Get(dragId ?? buildSel);
            // The loop is bounded by both lists, so it never reads past the shorter one.
            for (int i = 0; i < ghosts.Count && i < ghostSlot.Count; i++)
            {
                if (ghosts[i] == null || !GroupBounds(ghosts[i], out wb)) continue;
                info.Add(new LabelInfo { World = wb.center, Fit = true, State = "YOUR PART FITS",
                    Name = (held != null ? held.Short + " -> " : "") + SlotName(ghostSlot[i]),
                    Icon = held != null ? Hardware.Icon(held) : null });
            }
            // The overlay fills its parent, so the parent's rect is the space the labels are
            // placed in.
            var canvasRT = Compat.RT(buildOverlay.parent);
            var canvasPts = new List<KeyValuePair<Vector2, LabelInfo>>();
            foreach (var li in info)
            {
                Vector3 sp = cam.WorldToScreenPoint(li.World);
                // A point with z at or below zero is behind the camera and would project mirrored.
                if (sp.z <= 0) continue;                                           // behind the camera
                // A null camera is the form ScreenPointToLocalPointInRectangle takes for a
                // screen-space overlay canvas.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, sp, null, out var lp)) continue;
                canvasPts.Add(new KeyValuePair<Vector2, LabelInfo>(lp, li));
            }
            // Stack high to low
            canvasPts.Sort((a, b) => b.Key.y.CompareTo(a.Key.y));
            // The box sits to the left of its point, kept on screen.
            float hw = canvasRT.rect.width * 0.5f, hh = canvasRT.rect.height * 0.5f;
            // The floor starts at MaxValue, so the highest label is not constrained.
            float floor = float.MaxValue;                                         // the label above must not reach the one below
            // blink swings between 0 and 1 about every 1.26 s. It runs on unscaled time, so it
            // keeps pulsing while game time is paused.
            float blink = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f);
            for (int i = 0; i < buildLabels.Count; i++)
            {
                var l = buildLabels[i];
                // Labels beyond the visible points are hidden. Points beyond the pool size get no
                // label.
                if (i >= canvasPts.Count) { SetLabelVisible(l, false); continue; }
                var pos = canvasPts[i].Key;
                var li = canvasPts[i].Value;
                var hi = li.Fit ? lblFit : lblOk;

                // The box's right edge goes 150 left of its point, kept inside a 21.5% margin on
                // each side, plus 310 more on the left. On a 1920-wide canvas the range is -237.2
                // to 547.2, so a point at x = -500 puts the box at -237.2.
                float bx = Mathf.Clamp(pos.x - 150f, -hw + canvasRT.rect.width * 0.215f + 310f, hw - canvasRT.rect.width * 0.215f);
                float by = pos.y + 30f;
                // The box sits 30 above its point but at least 62 below the label above. With the
                // previous box at 200 and this point at 190, by goes 220, then 138.
                float space = floor - 62f; if (by > space) by = space;     // avoid the label above
                by = Mathf.Max(by, -hh + 90f); floor = by;
                SetLabelVisible(l, true);
                l.Box.anchoredPosition = new Vector2(bx, by);
                l.BoxImg.color = li.Fit ? bYellow : bPaper;                        // a fitting part is shown in yellow
                // The "* " or "+ " marker is part of the string passed to Lang.T.
                l.State.text = Lang.T((li.Fit ? "* " : "+ ") + li.State);
                l.State.color = li.Fit ? bInk : bDim;
                l.Name.text = Lang.T(li.Name);
                l.Icon.sprite = li.Icon != null ? li.Icon : Gfx.Circle;
                l.Icon.color = li.Icon != null ? Color.white : bInk;
                // The lead line runs from the box to the point.
                Vector2 p = new Vector2(bx, by), d = pos - p;
                l.Line.anchoredPosition = p;
                l.Line.sizeDelta = new Vector2(d.magnitude, 3f);
                l.Line.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
                l.LineImg.color = li.Fit ? bYellow : new Color(0.95f, 0.95f, 0.95f, 0.85f);
                l.Dot.anchoredPosition = pos; l.DotImg.color = li.Fit ? bYellow : bPaper;
                // A pulsing ring marks where a carried part fits.
                bool ring = li.Fit;
                if (l.Ring.gameObject.activeSelf != ring) l.Ring.gameObject.SetActive(ring);
                if (ring)
                {
                    // The ring grows by up to RoomTemp and fades from 0.85 to 0.45 alpha as blink
                    // rises.
                    float big = MeetSeeRange + RoomTemp * blink;
                    l.Ring.anchoredPosition = pos;
                    l.Ring.sizeDelta = new Vector2(big, big);
                    l.RingImg.color = new Color(hi.r, hi.g, hi.b, 0.85f - 0.4f * blink);
                }
            }
            // Ring what to click next while the case is shut: the thumb screws, the side glass, or the back panel.
            var targets = new List<Transform>();
            // Click targets show only while the case is shut and no build action is running. The
            // side glass needs at least two screws out, and it is not checked for being active.
            if (!CaseOpen && !BuildBusy)
            {
                if (!backView)
                {
                    foreach (string n in new[] { "CASE_Thumb_1", "CASE_Thumb_2" })
                    { var g = CasePart(n); if (g != null && g.gameObject.activeInHierarchy) targets.Add(g); }
                    if (screwsOut >= 2) { var g = CasePart("CASE_SideGlass"); if (g != null) targets.Add(g); }
                }
                else { var g = CasePart("CASE_BackPanel"); if (g != null && g.gameObject.activeInHierarchy) targets.Add(g); }
            }
            // Ring ti follows target ti. It turns off when there is no target, no bounds, or the
            // point is behind the camera.
            for (int ti = 0; ti < buildTargetRings.Count; ti++)
            {
                var tr = buildTargetRings[ti];
                bool on = false;
                if (ti < targets.Count && GroupBounds(targets[ti], out wb))
                {
                    var sp = cam.WorldToScreenPoint(wb.center);
                    if (sp.z > 0 && RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, sp, null, out var lp))
                    {
                        on = true;
                        // Panels get a 120 ring, screws a 46 ring, and both grow by up to 22 with
                        // blink.
                        float big = (targets[ti].name == "CASE_SideGlass" || targets[ti].name == "CASE_BackPanel") ? 120f : 46f;
                        float sz = big + 22f * blink;
                        tr.anchoredPosition = lp;
                        tr.sizeDelta = new Vector2(sz, sz);
                        tr.GetComponent<Image>().color = new Color(1f, 0.82f, 0.24f, 0.9f - 0.45f * blink);
                    }
                }
                if (tr.gameObject.activeSelf != on) tr.gameObject.SetActive(on);
            }

            // The impact panel refreshes on a countdown of unscaled time rather than every frame.
            buildOverlayTimer -= Time.unscaledDeltaTime;
            if (buildOverlayTimer <= 0f) { buildOverlayTimer = SewerChance; BuildImpactRefresh(); }
        }
        void BuildImpactRefresh()
        {
            if (buildImpact == null || buildPc == null) return;
            // A hovered part takes priority over a dragged one, and a dragged one over the
            // selection.
            var def = Hardware.Get(buildHover ?? dragId ?? buildSel);
            // The panel hides when there is no part, the part's kind has no build tab, or the case
            // is closed.
            if (def == null || BuildTabOf(def.Kind) < 0 || !CaseOpen)
            { if (buildImpact.gameObject.activeSelf) buildImpact.gameObject.SetActive(false); return; }
            RigState cur = RigOf(buildPc);
            // Any exception from EvaluateRig is ignored, and the panel is still filled from cur.
            try { EvaluateRig(cur, false); } catch { }
            PartDef curPsu = Hardware.Get(cur.Psu), curCooler = Hardware.Get(cur.Cooler);
            // With no PSU the available watts are 0. With no cooler, MeetSeeRange stands in as
            // cooling, and each fitted fan's Cooling is added on top.
            float curLoad = cur.CaseLoad, curPsuW = curPsu != null ? curPsu.Watts : 0f, curFan = 0f;
            foreach (string f in cur.Fans) { var fd = Hardware.Get(f); if (fd != null) curFan += fd.Cooling; }
            float curCool = (curCooler != null ? curCooler.Cooling : MeetSeeRange) + curFan;
            // A PSU replaces the watts and a cooler replaces the cooler while keeping the fans.
            // Any other part adds its watts, and a fan also adds cooling. With 300 W load, a 500 W
            // PSU and a 250 W part, load becomes 550.
            float load = curLoad, psuW = curPsuW, cool = curCool;                        // the rig WITH the hovered part fitted
            if (def.Kind == PartKind.PSU) psuW = def.Watts;
            else if (def.Kind == PartKind.Cooler) cool = def.Cooling + curFan;
            else { load = curLoad + def.Watts; if (def.Kind == PartKind.Fan) cool = curCool + def.Cooling; }
            impIcon.sprite = Hardware.Icon(def) ?? Gfx.Circle;
            impName.text = Lang.T(def.Name);
            impPow.text = Lang.T("power      " + curLoad.ToString("0", Inv) + " -> " + load.ToString("0", Inv)
                                  + " / " + psuW.ToString("0", Inv) + " W");
            // Having no PSU (psuW of 0 or less) also counts as too big.
            bool tooBig = psuW <= 0f || load > psuW;
            impPow.color = tooBig ? bRed : bInk;
            // Both bars share a scale of at least 1, so there is no division by zero. With load
            // 550, PSU 500 and current 300, the old span is 0 to 0.545 and the new span runs to 1.
            float hi = Mathf.Max(1f, Mathf.Max(psuW, load));
            SetSpan(impPowBar, 0f, Mathf.Min(curLoad, load) / hi);
            SetSpan(impPowNew, Mathf.Min(curLoad, load) / hi, load / hi);
            impPowNew.color = tooBig ? bRed : bGreen;
            // Heat is load over cooling, each divisor at least 1. Load 550 over cooling 400 gives
            // 1.375, above 1.1666666, so it counts as hot.
            float heat = load / Mathf.Max(1f, cool), heatCur = curLoad / Mathf.Max(1f, curCool);
            impCool.text = Lang.T("cooling    " + load.ToString("0", Inv) + " W heat / " + cool.ToString("0", Inv)
                                  + " W" + (cool != curCool ? "  (was " + curCool.ToString("0", Inv) + ")" : ""));
            bool hot = heat > 1.1666666f;
            impCool.color = hot ? bRed : bInk;
            // The heat bars are scaled by DeskW and clamped to 0..1.
            SetSpan(impCoolBar, 0f, Mathf.Clamp01(Mathf.Min(heat, heatCur) / DeskW));
            SetSpan(impCoolNew, Mathf.Clamp01(Mathf.Min(heat, heatCur) / DeskW), Mathf.Clamp01(heat / DeskW));
            impCoolNew.color = hot ? bRed : bGreen;
            float earn = 0f;
            // Earnings are computed only for parts with an Algo. On an exception they stay 0 and
            // the text is empty.
            try { if (def.Algo != Algo.None) earn = PartUsdPerDay(cur, def); } catch { }
            impEarn.text = Lang.T(earn > 0f ? "earnings   +" + Money(earn) + " / day" : "");
            // For example, heat 1.375 gives RoomTemp + 66.
            float temp = RoomTemp + 48f * heat;
            string line = "";
            // The power problem is reported before the heat problem.
            if (tooBig) line = "! The power supply can't carry this - get a bigger PSU first.";
            else if (hot) line = "! About " + temp.ToString("0", Inv) + " C: it will run slower. Add fans or a bigger cooler.";
            else line = "About " + temp.ToString("0", Inv) + " C - stays cool.";
            impWarn.text = Lang.T(line);
            // The colour is chosen from the untranslated line's leading "!".
            impWarn.color = line.StartsWith("!") ? bRed : bGreen;
            if (!buildImpact.gameObject.activeSelf) buildImpact.gameObject.SetActive(true);
        }
        /// <summary>
        /// Only the anchors are set: the image spans fractions a..b of its parent's width at full
        /// height. Both are clamped to 0..1, and b below a gives zero width.
        /// </summary>
        static void SetSpan(Image img, float a, float b)
        {
            var rt = img.rectTransform;
            rt.anchorMin = new Vector2(Mathf.Clamp01(a), 0); rt.anchorMax = new Vector2(Mathf.Clamp01(Mathf.Max(a, b)), 1);
        }
        void BuildOverlayClear()
        {
            // Only references are dropped; the next BuildOverlayInit refills both lists.
            buildOverlay = null; buildImpact = null;
            buildLabels.Clear(); buildTargetRings.Clear();
        }
        // ------------------------------------------------------------------ 3D computer case
        // The case model is read from gzipped CTM1 mesh resources, once per file.

        static List<CtmObj> LoadCtm(string file)
        {
            // Null results are cached too, so a file that failed is not read again.
            if (ctmCache.TryGetValue(file, out var hit)) return hit;
            List<CtmObj> res = null;
            try
            {
                byte[] raw = ReadResource("CryptoMod.Pc." + file);
                if (raw != null)
                {
                    byte[] data;
                    using (var inp = new MemoryStream(raw))
                    using (var gz = new GZipStream(inp, CompressionMode.Decompress))
                    using (var outp = new MemoryStream())
                    { gz.CopyTo(outp); data = outp.ToArray(); }
                    using (var br = new BinaryReader(new MemoryStream(data)))
                    {
                        // The layout is: "CTM1", an object count, then per object a name, a pivot
                        // of three floats and a vertex count. Eight floats per vertex follow
                        // (position, normal, uv), then a submesh count. Each submesh has a
                        // material name, an index count and int32 indices.
                        string magic = new string(br.ReadChars(4));
                        if (magic != "CTM1") throw new Exception("bad file");
                        int n = br.ReadInt32();
                        res = new List<CtmObj>(n);
                        for (int o = 0; o < n; o++)
                        {
                            var ob = new CtmObj();
                            ob.Name = ReadStr(br);
                            ob.Pivot = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            int nv = br.ReadInt32();
                            var v = new Vector3[nv]; var nrm = new Vector3[nv]; var uv = new Vector2[nv];
                            for (int i = 0; i < nv; i++)
                            { v[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                              nrm[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                              uv[i] = new Vector2(br.ReadSingle(), br.ReadSingle()); }
                            int sm = br.ReadInt32();
                            var m = new Mesh();
                            m.name = "CryptoTrader_" + ob.Name;
                            // Above 65000 vertices the mesh switches to 32-bit indices.
                            if (nv > 65000) m.indexFormat = IndexFormat.UInt32;       // more vertices than 16-bit indices can address
                            m.vertices = v; m.normals = nrm; m.uv = uv;
                            // Set the submesh count before filling each submesh's triangles.
                            m.subMeshCount = sm;
                            ob.Mats = new string[sm];
                            for (int k = 0; k < sm; k++)
                            {
                                ob.Mats[k] = ReadStr(br);
                                int nt = br.ReadInt32();
                                var t = new int[nt];
                                for (int i = 0; i < nt; i++) t[i] = br.ReadInt32();
                                // Bounds are skipped per submesh and computed once afterwards.
                                m.SetTriangles(t, k, false);
                            }
                            m.RecalculateBounds();
                            // UploadMeshData(true) frees the CPU copy, so scripts can no longer
                            // read the vertices.
                            m.UploadMeshData(true);
                            ob.Mesh = m;
                            res.Add(ob);
                        }
                    }
                }
            }
            catch (Exception e) { MelonLogger.Warning("PC model " + file + ": " + e.Message); res = null; }
            ctmCache[file] = res;
            return res;
        }

        /// <summary>
        /// A string is an int32 byte length followed by that many UTF-8 bytes.
        /// </summary>
        static string ReadStr(BinaryReader br)
        { int ln = br.ReadInt32(); return Encoding.UTF8.GetString(br.ReadBytes(ln)); }

        /// <summary>
        /// Returns the first object with the exact name, or null when the list is null or has no
        /// match.
        /// </summary>
        static CtmObj CtmFind(List<CtmObj> l, string name)
        { if (l != null) foreach (var o in l) if (o.Name == name) return o; return null; }

        // ---------------------------------------------------------------- materials + layout
        bool EnsurePcAssets()
        {
            // Assets are tried once; every later call returns the first outcome.
            if (pcAssetsTried) return pcAssetsOk;
            pcAssetsTried = true;
            try
            {
                pcMatDefs = new Dictionary<string, string[]>();
                byte[] mraw = ReadResource("CryptoMod.Pc.pc_mats.txt");
                // Material rows are split on ';', keyed by their first field and stored whole, so
                // field 1 is the red channel. Rows with fewer than SlotHdd fields are skipped.
                foreach (string line in Encoding.UTF8.GetString(mraw).Split('\n'))
                {
                    string[] f = line.Trim().Split(';');
                    if (f.Length >= SlotHdd) pcMatDefs[f[0]] = f;
                }
                pcLay = new Dictionary<string, float[]>();
                byte[] lraw = ReadResource("CryptoMod.Pc.pc_layout.txt");
                foreach (string line in Encoding.UTF8.GetString(lraw).Split('\n'))
                {
                    string[] f = line.Trim().Split(';');
                    if (f.Length < 2) continue;
                    var v = new float[f.Length - 1];
                    // Numbers use the invariant culture, and a field that fails to parse stays 0.
                    for (int i = 1; i < f.Length; i++) float.TryParse(f[i], NumberStyles.Float, Inv, out v[i - 1]);
                    pcLay[f[0]] = v;
                }
                pcMats = new Dictionary<string, Material>();
                // Success needs both the case mesh and LitBase.
                pcAssetsOk = LoadCtm("pc_case.ctm") != null && LitBase() != null;
                if (pcAssetsOk) LoggerInstance.Msg("3D computer case loaded.");
            }
            catch (Exception e)
            {
                LoggerInstance.Warning("3D case unavailable, using the simple tower: " + e.Message);
                pcAssetsOk = false;
            }
            return pcAssetsOk;
        }

        Vector3 Lay(string key)
        {
            float[] f;
            // Returns the first three numbers of the row, or zero when the row is missing or too
            // short.
            if (pcLay != null && pcLay.TryGetValue(key, out f) && f.Length >= 3) return new Vector3(f[0], f[1], f[2]);
            return Vector3.zero;
        }

        float LayF(string key, int i)
        {
            float[] f;
            // i counts from the first number after the key; a missing value reads as 0.
            if (pcLay != null && pcLay.TryGetValue(key, out f) && f.Length > i) return f[i];
            return 0f;
        }

        Texture2D PcTexture(string file)
        {
            if (string.IsNullOrEmpty(file)) return null;
            Texture2D tex;
            if (pcTex.TryGetValue(file, out tex) && tex != null) return tex;
            // the jpg of the same stem first, then the file as named
            byte[] raw = ReadResource("CryptoMod.PcTex." + System.IO.Path.GetFileNameWithoutExtension(file) + ".jpg")
                         ?? ReadResource("CryptoMod.PcTex." + file);
            if (raw == null) return null;
            // The 2x2 size is a start value; LoadImage resizes the texture to the image.
            tex = new Texture2D(2, 2, UnityEngine.TextureFormat.RGBA32, true);
            // A failed decode is not cached, so it is tried again on the next call.
            if (!ImageConversion.LoadImage(tex, raw)) return null;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            // Apply(true, true) builds the mipmaps and drops the CPU copy.
            tex.Apply(true, true);
            pcTex[file] = tex;
            return tex;
        }

        /// <summary>
        /// Text that fails to parse gives 0.
        /// </summary>
        static float ParseF(string s) { float v; float.TryParse(s, NumberStyles.Float, Inv, out v); return v; }

        Material PcMat(string name)
        {
            // RGB and ARGB parts share one material per group
            string key = name.EndsWith("_ARGB") ? "PC_ARGB"
                         : (name.EndsWith("_RGB") && (name.StartsWith("CASE_Fan") || name.StartsWith("AIOFan"))) ? "PC_RGB"
                         : name.EndsWith("_RGB") && name.StartsWith("AIO") && name.Length > 4 ? "PC_RGB_" + name.Substring(0, 4)
                         : name;
            Material hit;
            // Materials are cached by group key, so the first part of a group sets the material
            // for the whole group. For example, "CASE_Fan1_RGB" maps to PC_RGB and "AIOPump_RGB"
            // to "PC_RGB_AIOP".
            if (pcMats.TryGetValue(key, out hit) && hit != null) return hit;
            string[] f;
            // The definition row is looked up by the part's own name. An unknown name gets a dark
            // grey default row.
            if (!pcMatDefs.TryGetValue(name, out f))
                f = new[] { name, "0.1", "0.1", "0.1", "1", "0", "0.5", "0", "0", "0", "0", "", "0" };
            // ARGB parts always use this fixed row, whatever the table says.
            if (key == "PC_ARGB")
                f = new[] { name, "1", "0.3", "0.8", "1", "0", "0.5", "1", "0.3", "0.8", "3", "", "0" };
            // .gamma converts the linear albedo values from the table into gamma space.
            Color alb = new Color(ParseF(f[1]), ParseF(f[2]), ParseF(f[3])).gamma;
            float metal = ParseF(f[4]), gloss = ParseF(f[5]), roughness = ParseF(f[6]), emStr = ParseF(f[10]);
            Color em = new Color(ParseF(f[7]) * emStr, ParseF(f[8]) * emStr, ParseF(f[9]) * emStr);
            // Roughness 0.5 gives a value of 0.45 for MakeMat, passed along with gloss.
            Material m = MakeMat("PC_" + key, alb, Mathf.Clamp01(1f - roughness) * 0.9f, gloss);
            // The texture file name is read from field SlotBoard.
            Texture2D tex = PcTexture(f[SlotBoard]);
            if (tex != null)
            {
                // The texture goes into both the URP and built-in slots that exist, and the base
                // colour is set to white.
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                SetMatColor(m, Color.white);
                // Textures whose names start with "mesh" are tiled 14 times each way.
                if (f[SlotBoard].StartsWith("mesh"))
                {
                    if (m.HasProperty("_BaseMap")) m.SetTextureScale("_BaseMap", new Vector2(14, 14));
                    m.mainTextureScale = new Vector2(14, 14);
                }
            }
            // Emission is enabled only above a strength of 0.01, at 80% of the table colour.
            if (emStr > 0.01f)
            {
                m.EnableKeyword("_EMISSION");                                  // _EMISSION must be ON or the emission is ignored
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", (em * 0.8f).gamma);
                if (tex != null && m.HasProperty("_EmissionMap")) m.SetTexture("_EmissionMap", tex);
                // With no GI flags, the emission does not feed global illumination.
                m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            }
            // The glass alpha comes from the metal field, clamped between DefPhotoLift and 0.5.
            if (f[12] == "1")                            // the glass panel
                MakeTransparent(m, new Color(0.62f, 0.62f, 0.68f, Mathf.Clamp(metal, DefPhotoLift, 0.5f)), 0.95f);
            pcMats[key] = m;
            return m;
        }

        // Switches a URP Lit material to alpha-blended transparency.
        static void MakeTransparent(Material m, Color tint, float smooth)
        {
            // _Surface 1 selects the transparent surface and _Blend 0 selects alpha blending.
            if (m.HasProperty("_Surface")) m.SetFloat("_Surface", 1f);
            if (m.HasProperty("_Blend")) m.SetFloat("_Blend", 0f);
            m.SetOverrideTag("RenderType", "Transparent");
            // Blend factor 5 is SrcAlpha, 10 is OneMinusSrcAlpha and 1 is One, giving standard
            // alpha blending.
            if (m.HasProperty("_SrcBlend")) m.SetFloat("_SrcBlend", 5f);
            if (m.HasProperty("_DstBlend")) m.SetFloat("_DstBlend", 10f);
            if (m.HasProperty("_SrcBlendAlpha")) m.SetFloat("_SrcBlendAlpha", 1f);
            if (m.HasProperty("_DstBlendAlpha")) m.SetFloat("_DstBlendAlpha", 10f);
            if (m.HasProperty("_ZWrite")) m.SetFloat("_ZWrite", 0f);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            m.DisableKeyword("_ALPHATEST_ON");
            m.renderQueue = (int)RenderQueue.Transparent;
            // With the shadow and depth passes off, the glass casts no shadow and writes no depth.
            m.SetShaderPassEnabled("ShadowCaster", false);
            m.SetShaderPassEnabled("DepthOnly", false);
            SetMatColor(m, tint);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
        }
    }
}
