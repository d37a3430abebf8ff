/*
 * Runs the 3D build screen where parts go into a PC case. Clicks take off the thumb screws, side
 * glass and back panel, and the case turns to its back side. Green "ghost" copies appear on every
 * open slot for the selected part, and a part dragged or clicked onto a ghost plays an animation
 * and is committed when it ends. Ghosts and ghostSlot are parallel lists whose indexes are shared
 * by ghostHot and the picking code. BuildUpdate runs each frame to advance tweens, pick objects
 * under the mouse and place the hint. BuildRebuild redraws the side panel whenever state changes.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine.EventSystems;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // Putting the panel back reverses taking it off: the glass goes on first, then the
        // two thumb screws go back in, one after the other. From behind, the back panel goes on.
        void PutPanelBack()
        {
            // A drag in progress is cancelled and the selection dropped before anything goes back
            // on.
            if (BuildBusy) return;
            EndDrag();
            buildSel = null;
            // From behind, only the back panel can go back on, and only if it is off; the glass is
            // left alone.
            if (backView)
            {
                if (backOff) BackOn(() => { BuildSay("Back panel is on.", cDim); BuildRebuild(); });
                BuildRebuild();
                return;
            }
            // Nothing happens when the glass is already on, so the screws are never driven in
            // twice.
            if (!panelOff) return;
            Transform screw1 = CasePart("CASE_Thumb_1"), screw2 = CasePart("CASE_Thumb_2");
            // The steps are chained through completion callbacks: the second screw starts only
            // after the first has finished, and the message shows only at the end. If the first
            // screw object is not found, the chain stops there.
            GlassOn(() =>
            {
                if (screw1 != null) ScrewIn(screw1, () =>
                {
                    if (screw2 != null) ScrewIn(screw2, () => { BuildSay("Glass panel is back on.", cDim); BuildRebuild(); });
                });
            });
            // The panel is redrawn straight away, while the animation is still running, and again
            // when the chain finishes.
            BuildRebuild();
        }

        // Behind the case, or in front of it: the case turns half a circle about a point
        // just behind its base.
        void TurnCase(bool toBack)
        {
            // A request for the side already showing, or one made while busy, is ignored.
            if (buildPc == null || BuildBusy || toBack == backView) return;
            PcCase3D cs = buildPc.Case;
            EndDrag();
            // Ghosts belong to the side being left, so they are cleared now and rebuilt for the
            // new side when the turn ends.
            ClearGhosts();
            Vector3 basePos = cs.BasePos + new Vector3(0f, 0f, buildSlide);
            Vector3 hinge = new Vector3(0f, 0f, 0.025f);
            float a0 = toBack ? 0f : 180f, a1 = toBack ? 180f : 0f;
            AddTween(0.8f, k => {
                Quaternion q = Quaternion.Euler(0f, Mathf.Lerp(a0, a1, Ease(k)), 0f);
                cs.Root.localRotation = q;
                // Subtracting the rotated hinge keeps the hinge point fixed while the case spins.
                // At 180 degrees q*hinge is (0,0,-0.025), so the root sits at basePos plus
                // (0,0,0.05).
                cs.Root.localPosition = basePos + hinge - q * hinge;
            }, () => {
                // backView flips only when the turn finishes, so during the 0.8 s turn SideReady
                // still answers for the old side.
                backView = toBack;
                BuildSay(toBack
                    ? (backOff ? "Back room: drop the power supply or hard drive in." : "Click the back panel to take it off.")
                    : (panelOff ? "Front side." : "Click the two screws at the back to take the glass off."),
                    cDim);
                if (buildSel != null) ShowGhosts(buildSel);
                BuildRebuild();
            });
            BuildRebuild();
        }

        // Back-room slots need the back view with the back panel off; all others need the
        // front view with the glass off.
        bool SideReady(int slot, out string why)
        {
            // why stays null when the slot's side is ready.
            why = null;
            if (BackSlot(slot))
            {
                if (!backView) { why = "That goes in the back room - press \"Show back\"."; return false; }
                if (!backOff)  { why = "Take the back panel off first: click it."; return false; }
            }
            else
            {
                if (backView) { why = "That goes in the front - press \"Show front\"."; return false; }
                if (!panelOff) { why = "Take the glass panel off first: click the two screws at the back of the case."; return false; }
            }
            return true;
        }

        // ---- Ghosts on the free slots -------------------------------------

        void EnsureGhostMats()
        {
            // Both materials are built once and kept; later calls only rebuild one if it is
            // missing.
            if (ghostMat == null)
            {
                ghostMat = MakeMat("PC_Ghost", new Color(0.25f, 1f, 0.55f, 1f), 0.5f, 0f);
                MakeTransparent(ghostMat, new Color(0.25f, 1f, 0.55f, 0.25f), 0.5f);
                ghostMat.EnableKeyword("_EMISSION");
                if (ghostMat.HasProperty("_EmissionColor")) ghostMat.SetColor("_EmissionColor", new Color(0.1f, 0.7f, 0.3f, 1f));
            }
            if (ghostHotMat == null)
            {
                // The hot material copies the ghost material, then gets a higher alpha and an
                // emission above 1 so the hovered ghost stands out from the others.
                ghostHotMat = new Material(ghostMat);
                SetMatColor(ghostHotMat, new Color(0.45f, 1f, 0.7f, 0.45f));
                if (ghostHotMat.HasProperty("_EmissionColor")) ghostHotMat.SetColor("_EmissionColor", new Color(0.3f, 1.4f, 0.6f, 1f));
            }
        }

        // Every slot of the part's kind that would accept it right now.
        List<int> OpenSlots(PartDef d)
        {
            var open = new List<int>();
            // Without a rig or a known part, the list is empty and no ghosts appear.
            if (buildPc == null || d == null) return open;
            RigState st = RigOf(buildPc);
            foreach (int slot in SlotsFor(d.Kind))
                if (WhyNotInstall(st, d, slot) == null) open.Add(slot);
            return open;
        }

        /// <summary>
        /// Replaces all ghosts with one ghost per open slot on the side now shown and opened. Each
        /// ghost is added to ghosts and ghostSlot at the same index, and both SetHot and the
        /// install code rely on that.
        /// </summary>
        void ShowGhosts(string id)
        {
            ClearGhosts();
            PartDef d = Hardware.Get(id);
            if (buildPc == null || d == null) return;
            EnsureGhostMats();
            foreach (int slot in OpenSlots(d))
            {
                string why;
                // Open slots on the other side, or behind a closed panel, get no ghost.
                if (!SideReady(slot, out why)) continue;
                Transform g = MakeVisual(buildPc, slot, id, buildPc.Case.Interior);
                g.name = "Ghost" + slot;
                SetAllMats(g, ghostMat);
                ghosts.Add(g);
                ghostSlot.Add(slot);
            }
        }

        /// <summary>
        /// Every material slot on every renderer, inactive ones included, gets the one material,
        /// keeping each renderer's slot count. Shadows are turned off so the see-through copy casts
        /// none.
        /// </summary>
        static void SetAllMats(Transform t, Material m)
        {
            foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material[] mats = new Material[r.sharedMaterials.Length];
                for (int i = 0; i < mats.Length; i++) mats[i] = m;
                r.sharedMaterials = mats;
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Ghosts already destroyed elsewhere are skipped. The hot index is reset because it would
        /// point into the emptied list.
        /// </summary>
        void ClearGhosts()
        {
            foreach (Transform g in ghosts) if (g != null) UnityEngine.Object.Destroy(g.gameObject);
            ghosts.Clear();
            ghostSlot.Clear();
            ghostHot = -1;
        }

        /// <summary>
        /// -1 means no ghost is hot. The old hot ghost goes back to the normal material before the
        /// new one turns bright, and indexes out of range are only recorded.
        /// </summary>
        void SetHot(int i)
        {
            if (i == ghostHot) return;
            if (ghostHot >= 0 && ghostHot < ghosts.Count && ghosts[ghostHot] != null) SetAllMats(ghosts[ghostHot], ghostMat);
            ghostHot = i;
            if (i >= 0 && i < ghosts.Count && ghosts[i] != null) SetAllMats(ghosts[i], ghostHotMat);
        }

        // World bounds of every active mesh under the transform; false when there is none.
        static bool GroupBounds(Transform t, out Bounds b)
        {
            b = default(Bounds);
            bool any = false;
            // An inactive object counts as having no bounds, so hidden parts can't be hovered.
            if (t == null || !t.gameObject.activeInHierarchy) return false;
            foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(false))
            {
                // The first renderer seeds the box and each later one grows it.
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
            }
            return any;
        }

        // Is the mouse inside the screen rectangle of the object's bounds, widened by pad pixels?
        static bool MouseOver(Camera cam, Transform t, float pad)
        {
            Bounds bb;
            if (!GroupBounds(t, out bb)) return false;
            Vector2 lo = new Vector2(float.MaxValue, float.MaxValue), hi = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                // The three low bits of i choose the sign on each axis, which walks all eight
                // corners. For i = 5 (binary 101) the corner is +x, -y, +z.
                Vector3 corner = bb.center + Vector3.Scale(bb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 sp = cam.WorldToScreenPoint(corner);
                // If any corner is behind the camera, the projected rectangle would be wrong, so
                // the object counts as not hovered.
                if (sp.z < 0f) return false;
                lo = Vector2.Min(lo, sp);
                hi = Vector2.Max(hi, sp);
            }
            Vector2 mp = Input.mousePosition;
            // pad widens the rectangle on every side, which gives small targets such as the thumb
            // screws a larger click area.
            return mp.x >= lo.x - pad && mp.x <= hi.x + pad && mp.y >= lo.y - pad && mp.y <= hi.y + pad;
        }

        /// <summary>
        /// Maps a slot to its scene object: the board, a fan indexed from SlotFan0, or the case's
        /// Vis entry for every other slot.
        /// </summary>
        Transform SlotObject(int slot)
        {
            PcCase3D cs = buildPc.Case;
            if (slot == SlotBoard) return cs.Board;
            if (slot >= SlotFan0) return cs.Fan[slot - SlotFan0];
            return cs.Vis[slot];
        }

        // ---- Installing what you hold -------------------------------------
        void BeginDrag(string id)
        {
            if (buildPc == null || BuildBusy) return;
            PartDef d = Hardware.Get(id);
            // No drag starts without at least one spare of the part.
            if (d == null || SpareCount(id) <= 0) return;
            if (buildCard != null) buildCard.gameObject.SetActive(false);
            RigState st = RigOf(buildPc);
            buildSel = id;                // dragging a part also selects it
            string why;
            // The drag aims at the first slot the rig would accept. If there is none, the reason
            // is shown in red and the drag is dropped.
            int want = FirstFreeSlot(st, d, out why);
            if (want < 0) { BuildSay(why, cDown); ClearGhosts(); BuildRebuild(); return; }
            string sideWhy;
            if (!SideReady(want, out sideWhy))
            {
                // When the slot is on the other side, the case turns and the drag does not start,
                // so the player has to drag again once the turn is done. When the side is right
                // but closed, only the reason is shown.
                if (BackSlot(want) != backView) { TurnCase(BackSlot(want)); BuildSay(BackSlot(want) ? "Turning the case: this part goes in the back room." : "Turning the case to the front.", cGold); }
                else BuildSay(sideWhy, cGold);
                return;
            }
            ShowGhosts(id);
            // Ghosts come first so the drag pivot in BuildUpdate can use the first ghost's centre.
            // Any old dragged visual is then destroyed before the new one is made.
            EndDrag();
            dragVis = MakeVisual(buildPc, want, id, buildPc.Case.Interior);
            dragVis.name = "Dragged";
            // dragCenter is the bounds centre in the visual's local space. BuildUpdate subtracts
            // it so the middle of the part follows the cursor, not its pivot.
            Bounds b; dragCenter = GroupBounds(dragVis, out b) ? dragVis.InverseTransformPoint(b.center) : Vector3.zero;
            dragId = id;
            dragging = true;
            dragStartY = Input.mousePosition.y;
            BuildRebuild();
        }

        /// <summary>
        /// Destroys the dragged visual, if any, and clears all drag state. Callers that hand the
        /// visual to an animation null dragVis first so it is not destroyed here.
        /// </summary>
        void EndDrag()
        {
            if (dragVis != null) UnityEngine.Object.Destroy(dragVis.gameObject);
            dragVis = null;
            dragging = false;
            dragId = null;
        }

        // A part comes in along z: back-room slots from behind, everything else from the front.
        Vector3 ApproachDir(int slot) { return BackSlot(slot) ? new Vector3(0, 0, -1) : new Vector3(0, 0, 1); }

        /// <summary>
        /// Returns null when no rig or case is loaded, and the callers skip missing latches.
        /// </summary>
        Transform SocketPart(string n)
        {
            return buildPc != null && buildPc.Case != null ? Child(buildPc.Case.Board, n) : null;
        }

        // A socket's latches swing open relative to their rest pose: the CPU plate by -105 and
        // its lever by 95 about x, the DIMM clip by -32 about x, the PCIe latch by 25 about y.
        // They turn at the given speed and close again over the seated part.
        void OpenBits(int slot, bool open, float dur)
        {
            var bits = new List<KeyValuePair<Transform, Quaternion>>();
            if (slot == 4)
            {
                Transform plate = SocketPart("MB_SocketPlate"), lever = SocketPart("MB_SocketLever");
                if (plate != null) bits.Add(new KeyValuePair<Transform, Quaternion>(plate, Quaternion.Euler(-105f, 0f, 0f)));
                if (lever != null) bits.Add(new KeyValuePair<Transform, Quaternion>(lever, Quaternion.Euler(95f, 0f, 0f)));
            }
            else if (slot == 9 || slot == 10)
            {
                // Slot 9 uses MB_DIMMLatch_2 and slot 10 uses MB_DIMMLatch_4.
                Transform lt = SocketPart(slot == 9 ? "MB_DIMMLatch_2" : "MB_DIMMLatch_4");
                if (lt != null) bits.Add(new KeyValuePair<Transform, Quaternion>(lt, Quaternion.Euler(-32f, 0f, 0f)));
            }
            else if (slot < 3)
            {
                // Slots below 3 map to latches numbered from 1, so slot 0 uses MB_PCIeLatch_1.
                Transform lp = SocketPart("MB_PCIeLatch_" + (slot + 1));
                if (lp != null) bits.Add(new KeyValuePair<Transform, Quaternion>(lp, Quaternion.Euler(0f, 25f, 0f)));
            }
            foreach (KeyValuePair<Transform, Quaternion> bit in bits)
            {
                Transform t = bit.Key;
                // The opening offset is applied in the rest pose's own frame. Each tween starts
                // from the current rotation, so a latch reversed mid-swing moves on from where it
                // is.
                Quaternion rest = Rest(t).rotation, opened = rest * bit.Value;
                Quaternion from = t.localRotation, to = open ? opened : rest;
                AddTween(dur, k =>
                {
                    if (t != null) t.localRotation = Quaternion.Slerp(from, to, Ease(k));
                }, null);
            }
        }

        void InstallPart3D(int slot, Transform vis, string id)
        {
            PcData pc = buildPc;
            if (pc == null || vis == null) return;
            // dragVis is cleared without destroying it: the animation now owns the visual, and
            // CommitInstall destroys it.
            dragVis = null; dragging = false;
            ClearGhosts();
            Vector3 p0 = vis.localPosition, fin = FinalPos(slot);
            // pre is a staging point just out along the approach direction; the board stands off
            // 0.14 and every other part DefPhotoLift. The part eases to pre while turning to its
            // final rotation over 0.34 s, then speeds up (k*k) into place over 0.24 s.
            Vector3 pre = fin + ApproachDir(slot) * (slot == SlotBoard ? 0.14f : DefPhotoLift);
            Quaternion q0 = vis.localRotation, q1 = FinalRot(slot);
            OpenBits(slot, true, 0.20f);
            // The motherboard's own screws are hidden for now and spun into place one after
            // another once the board has settled.
            var screws = new List<Transform>();
            if (slot == SlotBoard)
                for (int i = 1; i <= 9; i++)
                {
                    Transform s = Child(vis, "MB_Screw_" + i);
                    if (s != null) { screws.Add(s); s.gameObject.SetActive(false); }
                }
            AddTween(0.34f, k =>
            {
                float e = Ease(k);
                vis.localPosition = Vector3.Lerp(p0, pre, e);
                vis.localRotation = Quaternion.Slerp(q0, q1, e);
            }, () => AddTween(0.24f, k => vis.localPosition = Vector3.Lerp(pre, fin, k * k), () =>
            {
                OpenBits(slot, false, 0.16f);
                // after starts at 0.18 so the commit waits for the 0.16 s latch close even when
                // there are no screws.
                float after = 0.18f;
                for (int i = 0; i < screws.Count; i++)
                {
                    Transform s = screws[i];
                    Pose home = new Pose(s.localPosition, s.localRotation);
                    // Screws are staggered 0.06 s apart. With nine screws the last starts at 0.48
                    // s and ends at 0.78 s, so after becomes 0.78.
                    float delay = i * 0.06f;
                    after = Mathf.Max(after, delay + 0.3f);
                    AddTween(delay + 0.3f, k =>
                    {
                        // Each screw's tween lasts delay + 0.3, so k*(delay+0.3) is the time
                        // elapsed. e stays 0 until the delay passes, then rises to 1 over 0.3 s.
                        // For the third screw (delay 0.12) at k = 0.5, elapsed is 0.21 and e =
                        // 0.3.
                        float e = Mathf.Clamp01((k * (delay + 0.3f) - delay) / 0.3f);
                        // The screw stays hidden until its own delay has passed.
                        s.gameObject.SetActive(k * (delay + 0.3f) >= delay);
                        // drawn in as it spins home
                        s.localPosition = home.position + new Vector3(0, 0, 0.012f * (1 - e));
                        s.localRotation = home.rotation * Quaternion.AngleAxis(720f * (1 - e), Vector3.forward);
                    }, null);
                }
                // An empty tween of length after holds the commit until the last screw and the
                // latches have finished.
                AddTween(after, k => { }, () => CommitInstall(pc, slot, id, vis));
            }));
        }

        /// <summary>
        /// Applies the install to the rig's data after the animation and updates the scene. A
        /// message starting with "!" means the install was refused: the rest of the message shows
        /// in red and the case is refreshed so the part does not appear.
        /// </summary>
        void CommitInstall(PcData pc, int slot, string id, Transform vis)
        {
            string msg = BuildInstall(pc, id, slot);
            // The animated visual is destroyed whether or not the install went through;
            // RefreshCase then draws what the rig actually holds.
            if (vis != null) UnityEngine.Object.Destroy(vis.gameObject);
            if (msg.StartsWith("!")) { BuildSay(msg.Substring(1), cDown); RefreshCase(pc); BuildRebuild(); return; }
            PcCase3D cs = pc.Case;
            // For ordinary slots, below SlotCount and neither the board nor a fan, VisId is set to
            // "?" before the refresh.
            if (slot < SlotCount && slot != SlotBoard && slot < SlotFan0) cs.VisId[slot] = "?";
            RefreshCase(pc);
            Flash(SlotObject(slot));
            BuildSay(msg, cUp);
            buildStepSel = -1;
            if (SpareCount(id) <= 0) buildSel = null;   // out of parts: nothing offered until you return one
            // pc was captured at the start of the animation. If the build screen has since moved
            // to another rig or closed, ghosts and the panel are left alone.
            if (buildPc == pc)
            {
                if (buildSel != null) ShowGhosts(buildSel);
                BuildRebuild();
            }
        }


        // A slightly larger copy of the seated part glows over it and fades out within half a
        // second, then is destroyed.
        void Flash(Transform t)
        {
            // Does nothing if there is no part to flash or no rig loaded.
            if (t == null || buildPc == null) return;
            EnsureGhostMats();
            Transform f = UnityEngine.Object.Instantiate(t.gameObject, t.parent).transform;
            f.localPosition = t.localPosition; f.localRotation = t.localRotation;
            // The 0.4% larger scale keeps the glow's surfaces just outside the part's surfaces
            // instead of overlapping them.
            f.localScale = t.localScale * 1.004f;
            f.gameObject.SetActive(true);
            // A separate material copy lets the fade change alpha without touching the shared hot
            // ghost material. The copy is destroyed with the flash object.
            Material m = new Material(ghostHotMat);
            SetAllMats(f, m);
            AddTween(0.45f, k => SetMatColor(m, new Color(0.45f, 1f, 0.7f, 0.5f * (1 - k))), () =>
            {
                UnityEngine.Object.Destroy(f.gameObject);
                UnityEngine.Object.Destroy(m);
            });
        }

        // ---- Putting things back ------------------------------------------

        // The part backs out the way it came in, then lifts away and shrinks before it is
        // taken off the rig.
        void RemovePart3D(int slot)
        {
            PcData pc = buildPc;
            // Refused while busy, for an empty slot, when the rig forbids removal (shown in red)
            // or when the slot's side is not open (shown in gold).
            if (pc == null || BuildBusy) return;
            RigState st = RigOf(pc);
            string id = SlotPart(st, slot);
            if (id == null) return;
            string why = WhyNotRemove(st, slot);
            if (why != null) { BuildSay(why, cDown); return; }
            if (!SideReady(slot, out why)) { BuildSay(why, cGold); return; }
            EndDrag();
            ClearGhosts();
            // The seated part is hidden and a temporary visual plays the removal in its place.
            // buildHide is cleared again before the real removal.
            buildHide[slot] = true;
            RefreshCase(pc);
            Transform vis = MakeVisual(pc, slot, id, pc.Case.Interior);
            Vector3 fin = FinalPos(slot), dir = ApproachDir(slot), pre = fin + dir * DefPhotoLift;
            OpenBits(slot, true, 0.18f);
            // 1-(1-k)^2 is an ease-out: the part pulls out fast and slows as it reaches the
            // staging point.
            AddTween(0.24f, k => vis.localPosition = Vector3.Lerp(fin, pre, 1 - (1 - k) * (1 - k)), () =>
                AddTween(0.35f, k =>
                {
                    float e = Ease(k);
                    vis.localPosition = pre + dir * (SewerChance * e) + new Vector3(0f, 0.06f * e, 0f);
                    // By the end of the lift the part is 0.06 higher and shrunk to 55% of its
                    // size.
                    vis.localScale = Vector3.one * (1f - 0.45f * e);
                }, () =>
                {
                    OpenBits(slot, false, 0.14f);
                    UnityEngine.Object.Destroy(vis.gameObject);
                    buildHide[slot] = false;
                    string msg = BuildRemove(pc, slot);
                    if (slot < SlotFan0 && slot != SlotBoard) pc.Case.VisId[slot] = "?";
                    RefreshCase(pc);
                    // A "!" prefix marks a failed removal: the prefix is stripped and the message
                    // shows in red instead of dim.
                    BuildSay(msg.TrimStart('!'), msg.StartsWith("!") ? cDown : cDim);
                    if (buildPc == pc) { if (buildSel != null) ShowGhosts(buildSel); BuildRebuild(); }
                }));
        }

        // ---- Contextual 3D picking ----------------------------------------

        void BuildUpdate(float dt)
        {
            // Tweens advance before anything else so animation callbacks act on this frame's
            // state.
            UpdateTweens(dt);
            // When a red message's timer runs out, the panel is redrawn so the message clears.
            if (buildErrTimer > 0f) { buildErrTimer -= dt; if (buildErrTimer <= 0f) BuildRebuild(); }
            if (buildPc == null) return;
            // If the rig's scene objects are gone, the build screen is left rather than using
            // destroyed transforms.
            if (buildPc.Root == null || buildPc.Case == null) { LeaveBuild(); return; }
            PcCase3D cs = buildPc.Case;
            Camera cam = (PlayerSingleton<PlayerCamera>.InstanceExists && PlayerSingleton<PlayerCamera>.Instance.Camera != null)
                        ? PlayerSingleton<PlayerCamera>.Instance.Camera : Camera.main;
            if (cam == null) return;
            if (ghostMat != null)
            {
                // The ghost alpha swings between 0.16 and 0.28 about 0.64 times a second, using
                // unscaled time.
                float pulse = 0.16f + 0.12f * (0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f));
                SetMatColor(ghostMat, new Color(SewerChance, 1f, 0.55f, pulse));
            }
            // Anything above the playfield (the buttons, the balance) gets the click first:
            // ghosts and screws sitting behind the panel must not catch it. A drag in hand
            // is never interrupted.
            bool onPanel = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            string hintTxt = null;
            Vector2 mp = Input.mousePosition;
            // Pixel pads and radii are tuned for a 1080-pixel-high screen and scaled to the real
            // height.
            float mscale = Screen.height / 1080f;

            if (dragging && dragVis != null)
            {
                Bounds gb;
                // The drag plane faces the camera and runs through the first ghost's centre, or a
                // fixed point in the case when there is no ghost. It sits 0.06 toward the camera
                // so the part floats in front of the slots.
                Vector3 pivot = ghosts.Count > 0 && GroupBounds(ghosts[0], out gb) ? gb.center : cs.Interior.TransformPoint(new Vector3(0f, 0.26f, 0.05f));
                Ray ray = cam.ScreenPointToRay(mp);
                Plane pl = new Plane(-cam.transform.forward, pivot - cam.transform.forward * 0.06f);
                float dist;
                if (pl.Raycast(ray, out dist))
                {
                    Vector3 want = ray.GetPoint(dist) - dragVis.rotation * dragCenter;
                    // 1 - exp(-25 dt) smooths the motion the same way at any frame rate. At 60 fps
                    // it closes about 34% of the gap each frame.
                    dragVis.position = Vector3.Lerp(dragVis.position, want, 1f - Mathf.Exp(-dt * 25f));
                }
                int hot = -1;
                // The nearest ghost centre within 230 px at 1080p wins. pickR shrinks to each
                // better distance, and centres behind the camera are skipped.
                float pickR = 230f * mscale;
                for (int i = 0; i < ghosts.Count; i++)
                {
                    Bounds bb;
                    if (!GroupBounds(ghosts[i], out bb)) continue;
                    Vector3 sc = cam.WorldToScreenPoint(bb.center);
                    float sd = Vector2.Distance(mp, new Vector2(sc.x, sc.y));
                    if (sc.z > 0f && sd < pickR) { pickR = sd; hot = i; }
                }
                SetHot(hot);
                PartDef pd = Hardware.Get(dragId);
                hintTxt = hot >= 0 ? "Let go: " + (pd != null ? pd.Short : "part") + " -> " + SlotName(ghostSlot[hot])
                                   : (ghosts.Count > 0 ? "Drag onto a glowing spot" : "No free spot for this right now");
                // Letting go of the button ends the drag: it installs if a ghost is hot and the
                // pointer is not over the UI, and otherwise it cancels.
                if (!Input.GetMouseButton(0))
                {
                    if (hot >= 0 && !onPanel) InstallPart3D(ghostSlot[hot], dragVis, dragId);
                    else { EndDrag(); BuildRebuild(); }
                }
            }
            else if (!BuildBusy && !onPanel)
            {
                // With no drag, clicks follow the case state: screws and then glass when the front
                // is closed, the back panel when the back is closed, and ghosts or seated parts
                // once the side is open.
                if (!backView && !panelOff)
                {
                    Transform screw1 = CasePart("CASE_Thumb_1"), screw2 = CasePart("CASE_Thumb_2"), sg = CasePart("CASE_SideGlass");
                    Transform target = MouseOver(cam, screw1, 14f * mscale) ? screw1 : MouseOver(cam, screw2, 14f * mscale) ? screw2 : null;
                    if (target != null)
                    {
                        hintTxt = "Click to unscrew";
                        // The glass only becomes clickable once screwsOut reaches 2.
                        if (Input.GetMouseButtonDown(0)) Unscrew(target, () => { BuildSay(screwsOut >= 2 ? "Now click the glass to take it off." : "One more screw.", cDim); BuildRebuild(); });
                    }
                    else if (screwsOut >= 2 && MouseOver(cam, sg, 0f))
                    {
                        hintTxt = "Click to take the glass off";
                        if (Input.GetMouseButtonDown(0)) GlassOff(null);
                    }
                }
                else if (backView && !backOff)
                {
                    Transform bp = CasePart("CASE_BackPanel");
                    if (MouseOver(cam, bp, 0f)) { hintTxt = "Click to take the back panel off"; if (Input.GetMouseButtonDown(0)) BackOff(); }
                }
                else
                {
                    int hit = -1;
                    for (int i = 0; i < ghosts.Count; i++) if (MouseOver(cam, ghosts[i], 0f)) { hit = i; break; }
                    SetHot(hit);
                    if (hit >= 0 && buildSel != null)
                    {
                        hintTxt = "Click to install here";
                        // A click install makes a fresh visual rather than using a drag. It is
                        // placed 0.28 out along the approach and 0.05 up, so InstallPart3D flies
                        // it in from there.
                        if (Input.GetMouseButtonDown(0) && SpareCount(buildSel) > 0)
                        {
                            int slot = ghostSlot[hit];
                            Transform nv = MakeVisual(buildPc, slot, buildSel, cs.Interior);
                            nv.localPosition = FinalPos(slot) + ApproachDir(slot) * 0.28f + new Vector3(0f, 0.05f, 0f);
                            InstallPart3D(slot, nv, buildSel);
                        }
                    }
                    else
                    {
                        RigState st = RigOf(buildPc);
                        // RemoveOrder is walked and the first seated part on this side under the
                        // mouse takes the hint. The break stops later slots from overwriting it.
                        foreach (int slot in RemoveOrder)
                        {
                              if (SlotPart(st, slot) == null || BackSlot(slot) != backView) continue;
                              if (!MouseOver(cam, SlotObject(slot), 0f)) continue;
                            PartDef pd = Hardware.Get(SlotPart(st, slot));
                            hintTxt = (pd != null ? pd.Short : SlotName(slot)) + "  -  press X to take it out";
                            if (Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.Delete)) RemovePart3D(slot);
                            break;
                        }
                    }
                }
            }

            // A failing label overlay must not take the build screen down with it: it is
            // logged and the labels are cleared.
            try { BuildOverlayUpdate(cam); }
            catch (Exception ex) { LoggerInstance.Warning("Build labels: " + ex.Message); BuildOverlayClear(); }

            // The hint shows only when some branch above set text. Its bottom-left anchor puts it
            // in screen pixels, offset from the cursor.
            if (buildHint != null)
            {
                bool show = hintTxt != null;
                if (buildHint.gameObject.activeSelf != show) buildHint.gameObject.SetActive(show);
                if (show)
                {
                    buildHint.text = Lang.T(hintTxt);
                    buildHint.rectTransform.position = new Vector3(mp.x + 18f * mscale, mp.y - 26f * mscale, 0f);
                }
            }
        }

        void BuildSay(string s, Color c)
        {
            // Only the red colours cDown and bRed count as errors and hold the message for 4
            // seconds.
            bool err = c == cDown || c == bRed;
            buildMsg = s; buildMsgCol = c;
            float was = buildErrTimer;
            buildErrTimer = err ? 4f : 0f;
            // Other messages redraw at once only if an error was still showing, so the new text
            // replaces it. Otherwise they wait for the caller's next BuildRebuild.
            if (err || was > 0f) BuildRebuild();
        }

        // ---- UI -----------------------------------------------------------

        // A full-screen overlay canvas holding the build panel and a hint that follows the mouse.
        void BuildOpenUi()
        {
            // Any earlier canvas is destroyed so reopening never stacks two overlays.
            if (buildCanvas != null) UnityEngine.Object.Destroy(buildCanvas);
            buildCanvas = new GameObject(BuildUiName);
            Canvas cv = buildCanvas.AddComponent<Canvas>();
            cv.renderMode = RenderMode.ScreenSpaceOverlay; cv.sortingOrder = 55;
            CanvasScaler cs = buildCanvas.AddComponent<CanvasScaler>();
            // The UI scales from a 1920x1080 layout, weighing width and height equally.
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1920f, 1080f); cs.matchWidthOrHeight = 0.5f;
            buildCanvas.AddComponent<GraphicRaycaster>();
            RectTransform root = buildCanvas.transform.RT();
            ShopUi(() =>
            {
                buildPanel = NewRT("Panel", root, 0f, 0f, 1f, 1f);

                buildHint = NewText("Hint", root, 0f, 0f, 0.30f, 0.04f, "", 1.8f, cText, TextAnchor.UpperLeft, true);
                RectTransform hr = buildHint.transform.RT();
                hr.anchorMin = hr.anchorMax = Vector2.zero; hr.pivot = new Vector2(0f, 1f); hr.sizeDelta = new Vector2(620f, 40f);
                Outline o = buildHint.gameObject.AddComponent<Outline>();
                o.effectColor = new Color(0f, 0f, 0f, 0.9f); o.effectDistance = new Vector2(1.5f, -1.5f);
                // The hint ignores raycasts, so it never blocks clicks or counts as UI under the
                // pointer.
                buildHint.raycastTarget = false; buildHint.gameObject.SetActive(false);

                // A failing label setup is logged and cleared instead of stopping the screen from
                // opening.
                try { BuildOverlayInit(root); }
                catch (Exception ex) { LoggerInstance.Warning("Build labels: " + ex.Message); BuildOverlayClear(); }
            });
            BuildRebuild();
        }

        // The panel is cleared and drawn again from scratch.
        void BuildRebuild()
        {
            // Nothing is drawn until the canvas exists and a rig is loaded.
            if (buildPanel == null || buildPc == null) return;
            // Children are removed from the last to the first, so each index is still valid when
            // it is reached.
            for (int i = buildPanel.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(buildPanel.GetChild(i).gameObject);
            ShopUi(() => BuildPanelUi());
            LetTextShrink(buildPanel);
        }

        // Which side panel tab a part kind belongs to; the two drive kinds share one.
        static int BuildTabOf(PartKind k)
        {
            // Any other kind returns -1, which means no tab.
            switch (k)
            {
                case PartKind.Board:              return 1;
                case PartKind.CPU:                return 2;
                case PartKind.Cooler:             return 3;
                case PartKind.RAM:                return 4;
                case PartKind.SSD: case PartKind.HDD: return 5;
                case PartKind.GPU:                return 6;
                case PartKind.PSU:                return 7;
                case PartKind.Fan:                return 8;
                default:                          return -1;
            }
        }
    }
}
