/*
 * Builds and maintains the 3D computer-case model for each owned rig from meshes stored in CTM
 * part files. BuildCase3D creates the case hierarchy once: chassis pieces sit fixed under a root,
 * while the board, fan slots and part visuals live under an interior group that can be hidden as a
 * whole. It then registers named parts and fan rotors, adds an interaction box that enters the
 * build view, and calls RefreshCase. RefreshCase matches the per-slot visuals, board and fan
 * tints, slot covers, riser and cables to the rig's current hardware and the build-room hide
 * flags. UpdateCases runs per frame: it toggles interiors by camera distance, spins rotors and
 * cycles the shared ARGB hue. Materials are clones of an opaque URP Lit material found among the
 * loaded game assets, with textures stripped and the surface forced solid, and they are cached by
 * name in pcMats.
 */
using System;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Core;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;


namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Resolves each material name on the mesh object through PcMat in slot order, so the array
        /// lines up with the mesh's submeshes.
        /// </summary>
        private Material[] PcMats(CtmObj c)
        {
            var m = new Material[c.Mats.Length];
            for (int i = 0; i < m.Length; i++) m[i] = PcMat(c.Mats[i]);
            return m;
        }
        /// <summary>
        /// Creates one child named after the mesh object, placed at its pivot in parent-local space
        /// and sharing the loaded mesh. Only shadow casting varies per call: every renderer
        /// receives shadows, ignores light probes and blends reflection probes.
        /// </summary>
        private Transform Spawn(CtmObj c, Transform parent, bool shadows)
        {
            var go = new GameObject(c.Name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = c.Pivot;
            go.AddComponent<MeshFilter>().sharedMesh = c.Mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = PcMats(c);
            mr.shadowCastingMode = shadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            mr.receiveShadows = true;
            mr.lightProbeUsage = LightProbeUsage.Off;
            mr.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            return go.transform;
        }
        private static int FanIndexOf(string name)
        {                                                        // 0-1 front, 2-5 bottom, 6-9 top; rear takes the first top index
            // Strips the frame and rotor suffixes so both halves of one fan map to the same slot,
            // e.g. "CASE_FanBottom_2_Rotor" becomes "CASE_FanBottom_2".
            var bare = name.Replace("_Frame", "").Replace("_Rotor", "");
            if (bare == "CASE_FanRear") return 6;
            // The number is the text after the last underscore: "CASE_FanBottom_2" gives 2 + 2 =
            // 4, and "CASE_FanFront_1" gives 0. A name with no trailing number returns -1, which
            // callers treat as no fan slot.
            if (!int.TryParse(bare.Substring(bare.LastIndexOf('_') + 1), out int n)) return -1;
            if (bare.StartsWith("CASE_FanFront"))  return n - 1;
            if (bare.StartsWith("CASE_FanBottom")) return 2 + n;
            if (bare.StartsWith("CASE_FanTop"))    return 6 + n;
            return -1;
        }
        /// <summary>
        /// Board meshes are the "BOARD" object plus any "MB_" object; BuildCase3D and MakeVisual
        /// use this test to group them.
        /// </summary>
        private static bool IsBoardObj(string n) { return n == "BOARD" || n.StartsWith("MB_"); }
        /// <summary>
        /// Spawns a shadowless copy of only the chassis pieces, picked by the same name rule
        /// BuildCase3D uses, under a child named CasePreviewName at CaseKitPos. It does nothing
        /// when the PC assets can't be prepared.
        /// </summary>
        private void BuildCaseGhost(Transform model)
        {
            if (!EnsurePcAssets()) return;
            var g = new GameObject(CasePreviewName).transform; g.SetParent(model, false);
            g.localPosition = CaseKitPos;
            foreach (var c in LoadCtm("pc_case.ctm"))
            {
                bool wanted = c.Name == "CASE" || c.Name.StartsWith("CASE_SideGlass") || c.Name.StartsWith("CASE_Thumb") || c.Name == "CASE_BackPanel";
                if (wanted) Spawn(c, g, false);
            }
        }
        // Build the whole case as data: the chassis in place, everything inside it under one group so it can be toggled wholesale while the chassis holds still.
        private void BuildCase3D(PcData pc, Transform model)
        {
            // When the assets aren't ready, the method returns before pc.Case is assigned, so no
            // case exists for this rig.
            if (!EnsurePcAssets()) return;
            var objs = LoadCtm("pc_case.ctm");
            var cs = new PcCase3D();
            cs.Root = new GameObject("Case3D").transform; cs.Root.SetParent(model, false); cs.Root.localPosition = CaseKitPos;
            cs.BasePos = CaseKitPos;
            cs.Interior = new GameObject("Interior").transform; cs.Interior.SetParent(cs.Root, false);
            cs.Board = new GameObject("Board").transform; cs.Board.SetParent(cs.Interior, false);
            // One empty group per fan slot. Each starts hidden until RefreshCase finds a fan
            // installed there, and the case file's fan meshes are parented into these groups
            // below.
            for (int i = 0; i < FanSlots; i++) { cs.Fan[i] = new GameObject("Fan" + i).transform; cs.Fan[i].SetParent(cs.Interior, false); cs.Fan[i].gameObject.SetActive(false); }
            foreach (var c in objs)
            {
                bool chassis = c.Name == "CASE" || c.Name.StartsWith("CASE_SideGlass") || c.Name.StartsWith("CASE_Thumb") || c.Name == "CASE_BackPanel";
                int fan = c.Name.StartsWith("CASE_Fan") ? FanIndexOf(c.Name) : -1;
                // Parent choice runs in order: chassis names, then board objects, then CASE_Fan
                // names that map to a slot, and everything else goes into the interior group. A
                // fan name whose index is -1 falls through to the interior.
                var parent = chassis ? cs.Root : IsBoardObj(c.Name) ? cs.Board : fan >= 0 ? cs.Fan[fan] : cs.Interior;
                // Only the main "CASE" shell casts shadows.
                var t = Spawn(c, parent, c.Name == "CASE");
                // Parts maps object names to transforms for later lookups by RefreshCase and
                // Cable; if two objects share a name, the later one replaces the earlier entry.
                cs.Parts[c.Name] = t;
                // Rotors and RotorAxis are parallel lists, and entry i of RotorAxis is the local
                // spin axis UpdateCases uses for rotor i. Bottom and top fans spin about up, the
                // rear fan about right, and the rest about forward.
                if (c.Name.EndsWith("_Rotor") && fan >= 0) {
                    cs.Rotors.Add(t);
                    cs.RotorAxis.Add(c.Name.Contains("Bottom") || c.Name.Contains("Top") ? Vector3.up : c.Name.Contains("Rear") ? Vector3.right : Vector3.forward);
                }
            }
            // The riser bracket starts hidden; RefreshCase decides when it shows.
            if (cs.Parts.TryGetValue("CASE_Riser", out var riserT)) riserT.gameObject.SetActive(false);
            // The board group stays hidden until RefreshCase sees an installed board.
            cs.Board.gameObject.SetActive(false);
            // Single use point on the case opens the whole case.
            var useGo = new GameObject("CaseUse"); useGo.transform.SetParent(cs.Root, false);
            // Reads kit.UseLayer, so the kit must already exist when a case is built.
            useGo.layer = kit.UseLayer;
            var useBox = useGo.AddComponent<BoxCollider>();
            // The box is in case-root local units, with its vertical centre taken from FrameLeft,
            // and covers the case body as one target.
            useBox.center = new Vector3(0, FrameLeft, 0.025f); useBox.size = new Vector3(0.54f, 0.52f, 0.34f);
            cs.Use = useBox;
            var useIo = useGo.AddComponent<InteractableObject>();
            useIo.SetMessage(Lang.T("Open case")); useIo.MaxInteractionRange = 2.6f;
            // Starting the interaction calls EnterBuild for this rig; the lambda is passed through
            // Compat.UA before being added as a listener.
            useIo.onInteractStart.AddListener(Compat.UA(() => EnterBuild(pc)));
            // pc.Case must be set before RefreshCase, which reads the case from pc and returns
            // when it is null.
            pc.Case = cs;
            RefreshCase(pc);
        }
        private Transform SpawnPart(string file, string objName, Transform parent)
        {         // one named object out of a part file, or null when the file lacks it
            // LoadCtm loads the whole file and CtmFind picks the object by name; when the lookup
            // returns null, nothing is spawned.
            var o = CtmFind(LoadCtm(file), objName);
            return o == null ? null : Spawn(o, parent, false);
        }
        private Vector3 FinalPos(int slot)
        {        // the seated place of a slot inside the case, case-local
            // Slots 0-3 take GPU poses from the layout. Every other slot sits at the interior
            // origin because its meshes already carry in-case pivots.
            return slot < 4 ? SlotPos(slot) : Vector3.zero;        // cooler/pads/power/fans are already in place
        }
        private Quaternion FinalRot(int slot)
        {
            return slot < 4 ? SlotRot(slot) : Quaternion.identity;
        }
        /// <summary>
        /// True for slot 7 and the HDD slot.
        /// </summary>
        private static bool BackSlot(int slot) { return slot == 7 || slot == SlotHdd; }
        // A computer-specific look: a Lit colour built once and cached under its own name.
        private Material FanLook(string key, Color linear, float emit)
        {
            // A cache hit returns at once; a cached null entry falls through and is built again.
            if (pcMats.TryGetValue(key, out var m) && m != null) return m;
            var col = linear.gamma;                                 // colours picked in linear space, sent through gamma
            // Smoothness 0.45, with DefPhotoLift passed as metallic. The result is null while no
            // Lit base material has been found.
            m = MakeMat(key, col, 0.45f, DefPhotoLift);
            // Emission is added only when emit > 0, as linear × emit × 0.8, sent through gamma.
            // For example, fan6's 2.6 gives 2.08 times its colour. The GI flags are cleared so the
            // glow doesn't feed global illumination.
            if (emit > 0f && m != null) {
                m.EnableKeyword("_EMISSION");
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", (linear * emit * 0.8f).gamma);
                m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            }
            // A null result is stored too, and the null check above rebuilds it on the next call.
            pcMats[key] = m;
            return m;
        }
        // The ring material of each fan model
        private Material FanRing(string fanId)
        {
            // fan2 and fan4 reuse materials from the case file. fan6 and fan5 get cached colours.
            // Every other id, including fan1 and fan3, gets the near-black ring with no glow.
            switch (fanId) {
                case "fan2": return PcMat("CASE_FanFront_1_RGB");
                case "fan4": return PcMat("CASE_Fan_ARGB");
                case "fan6": return FanLook("PC_FanRingQX", new Color(0.55f, 0.90f, 1f), 2.6f);
                case "fan5": return FanLook("PC_FanFrameNoctua", new Color(0.70f, 0.58f, 0.44f), 0f); // Noctua signature brown
                default:     return FanLook("PC_FanRingOff", new Color(0.012f, 0.012f, 0.014f), 0f);
            }
        }

        // The blades over the neutral rotor, per fan model
        private Material FanBlade(string fanId)
        {
            // A null result makes TintFan skip blade overrides, so blade slots drop to their stock
            // PcMat material.
            switch (fanId) {
                case "fan5": return FanLook("PC_FanBladeNoctua", new Color(0.24f, 0.12f, 0.08f), 0f);
                // fan2's blade uses DefPhotoLift for its red and green channels.
                case "fan2": return FanLook("PC_FanBladeGrey", new Color(DefPhotoLift, DefPhotoLift, 0.11f), 0f);
                case "fan3": return FanLook("PC_FanBladeSlim", new Color(0.07f, 0.07f, 0.075f), 0f);
                case "fan1": case "fan4": case "fan6": return FanLook("PC_FanBladeBlack", new Color(0.02f, 0.02f, 0.022f), 0f);
                default: return null;
            }
        }

        // Dress a fan as its product: blades and ring from that product alone
        private void TintFan(Transform group, string fanId)
        {
            var ring = FanRing(fanId);
            var blade = FanBlade(fanId);
            // The hub override exists only for fan5 and reuses the same cached frame material as
            // its ring.
            var neutralHub = fanId == "fan5" ? FanLook("PC_FanFrameNoctua", new Color(0.70f, 0.58f, 0.44f), 0f) : null;
            foreach (var mr in group.GetComponentsInChildren<MeshRenderer>(true)) {
                var mats = mr.sharedMaterials;
                var mf = mr.GetComponent<MeshFilter>();
                // Each renderer is matched back to its source object in pc_case.ctm by shared mesh
                // identity to recover its material names. Renderers with no match are left
                // untouched.
                CtmObj co = null; foreach (var o in LoadCtm("pc_case.ctm")) if (mf != null && o.Mesh == mf.sharedMesh) { co = o; break; }
                if (co == null) continue;
                // Precedence runs _RGB ring, then blades, then the hub, and every other slot is
                // reset to its stock PcMat. Because of this reset, retinting a group for another
                // model also clears the previous model's overrides.
                for (int s = 0; s < mats.Length && s < co.Mats.Length; s++) {
                    var matName = co.Mats[s];
                    if (matName.EndsWith("_RGB")) mats[s] = ring;                 // the illuminated ring of every model
                    else if (blade != null && (matName.StartsWith("Blade") || matName.StartsWith("FanBlade"))) mats[s] = blade;
                    else if (neutralHub != null && (matName == "Black" || matName == "FanHub")) mats[s] = neutralHub;   // a Noctua's hub takes its own colours
                    else mats[s] = PcMat(matName);
                }
                // The sharedMaterials getter returns a copy of the array, so the edited array has
                // to be assigned back.
                mr.sharedMaterials = mats;
            }
        }
        // The ARGB material cycles its hue while the player is close
        private void CycleArgb()
        {
            // Does nothing until a "PC_ARGB" material is in the cache.
            if (!pcMats.TryGetValue("PC_ARGB", out var m) || m == null) return;
            // The hue wraps every 1 / 0.12 ≈ 8.3 seconds; at Time.time = 5 it is 0.6.
            Color hue = Color.HSVToRGB(Mathf.Repeat(Time.time * 0.12f, 1f), 0.85f, 1f);
            // Editing the shared material recolours every renderer using it at once; emission is
            // the hue × 2.2.
            SetMatColor(m, hue); if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", hue * 2.2f);
        }

        // ---------------------------------------------------------------- an owned case: the chassis with its parts
        private Transform MakeVisual(PcData pc, int slot, string id, Transform parent)
        {
            // The group name combines slot and part id, and the group is placed at the slot's
            // seated pose.
            var vis = new GameObject("Vis" + slot + "_" + id).transform; vis.SetParent(parent, false);
            vis.localPosition = FinalPos(slot);
            vis.localRotation = FinalRot(slot);
            Transform main = null;
            // Loaded up front so the AIO branch can scan it for extra pieces.
            var parts = LoadCtm("pc_parts.ctm");
            if (slot < 4) {                                               // GPU: its own model file
                var gpuObjs = LoadCtm(id + "_pc.ctm");
                // Only the first object of "<id>_pc.ctm" is used, and its position is zeroed so
                // the card sits exactly at the slot pose whatever its pivot in the file.
                if (gpuObjs != null && gpuObjs.Count > 0) { main = Spawn(gpuObjs[0], vis, false); main.localPosition = Vector3.zero; }
            } else if (slot == 4) main = SpawnPart("pc_parts.ctm", "CPU", vis);
            else if (slot == 7) main = SpawnPart("pc_parts.ctm", "PSU_" + id, vis);
            else if (slot == 8) {                                         // cooling: the block, plus the AIO tubes, rad and fans
                var cool = CoolerModel(id);
                main = SpawnPart("pc_parts.ctm", cool, vis);
                // Substring(8) drops "COOL_aio" (8 characters), so cool3 gives prefix "AIO_AIO3",
                // and every object with that prefix is spawned alongside the block. Air and stock
                // coolers add nothing.
                if (cool.StartsWith("COOL_aio")) { var prefix = "AIO_AIO" + cool.Substring(8); foreach (var c in parts) if (c.Name.StartsWith(prefix)) Spawn(c, vis, false); }
            }
            else if (slot == 9 || slot == 10) { main = SpawnPart("pc_parts.ctm", "RAM_" + id, vis); if (main != null && slot == 10) main.localPosition += new Vector3(LayF("ram_step", 0), 0, 0); }
            else if (slot == SlotSsd) main = SpawnPart("pc_parts.ctm", "SSD_" + id, vis);
            else if (slot == SlotHdd) main = SpawnPart("pc_parts.ctm", "HDD_" + id, vis);
            else if (slot == SlotBoard) {                            // the whole board
                // The board slot spawns its own copy of every board mesh from the case file inside
                // this visual.
                foreach (var c in LoadCtm("pc_case.ctm")) if (IsBoardObj(c.Name)) Spawn(c, vis, false);
                TintBoard(vis, id);                                       // each board's own accent on its shroud
            }
            else if (slot >= SlotFan0) {                             // a case fan: its frame and rotor, tinted as its model
                // The fan slot index is relative to SlotFan0. For example, SlotFan0 + 2 spawns the
                // meshes FanIndexOf maps to 2.
                int fi = slot - SlotFan0;
                foreach (var c in LoadCtm("pc_case.ctm")) if (c.Name.StartsWith("CASE_Fan") && FanIndexOf(c.Name) == fi) Spawn(c, vis, false);
                TintFan(vis, id);
            }
            // The group is returned even when no mesh was found, so an empty visual still marks
            // the slot as built.
            return vis;
        }
        // Dress each board: its own accent colour on the shroud, and its own PCIe slot count
        private void TintBoard(Transform group, string id)
        {
            var d = Hardware.Get(id);
            // Unknown board ids leave the group untouched.
            if (d == null) return;
            string k = "PC_MBAccent_" + id;
            // One clone of MB_Accent per board id; for example, accent (1, 0.5, 0) becomes (0.8,
            // 0.4, 0).
            if (!pcMats.TryGetValue(k, out var m) || m == null)
            {
                m = new Material(PcMat("MB_Accent"));
                // The shroud sits darker than its raw accent, at 80 percent
                SetMatColor(m, new Color(d.Accent.r * 0.8f, d.Accent.g * 0.8f, d.Accent.b * 0.8f, 1f));                       // this board's accent, darkened
                pcMats[k] = m;                                                   // cached under an accent-specific name
            }
            foreach (var mr in group.GetComponentsInChildren<MeshRenderer>(true))
            {
                var mf = mr.GetComponent<MeshFilter>();
                // Matches renderers to case-file objects by shared mesh, stopping at the first
                // match.
                foreach (var c in LoadCtm("pc_case.ctm")) if (mf != null && c.Mesh == mf.sharedMesh) {
                    var mats = mr.sharedMaterials;
                    for (int s = 0; s < mats.Length && s < c.Mats.Length; s++) if (c.Mats[s] == "MB_Accent") mats[s] = m;
                    mr.sharedMaterials = mats;
                    // PCIe slots and latches 1-3 show while i ≤ min(3, Slots). A 2-slot board
                    // hides slot 3, and a board with 4 or more slots still shows three here.
                    for (int i = 1; i <= 3; i++) if (c.Name == "MB_PCIe_" + i || c.Name == "MB_PCIeLatch_" + i) mr.gameObject.SetActive(i <= Mathf.Min(3, d.Slots));
                    break;
                }
            }
        }
        // Sync everything variable from the rig's current hardware and build state, creating or dropping visuals as needed
        private void RefreshCase(PcData pc)
        {
            var cs = pc.Case;
            // Nothing to sync until BuildCase3D has stored a case.
            if (cs == null || cs.Root == null) return;
            var r = RigOf(pc);
            // Parts: one visual per occupied slot, torn down the moment its slot empties
            // A slot hidden by the build room shows nothing while the bench is carrying this rig
            int[] vslots = { 0, 1, 2, 3, 4, 7, 8, 9, 10, SlotSsd, SlotHdd };
            foreach (int s in vslots)
            {
                // want is null when the build room hides this slot for this rig; otherwise it is
                // the installed part id.
                string want = buildHide[s] && buildPc == pc ? null : SlotPart(r, s);
                // Skips when the id is unchanged and either empty or its visual still exists; a
                // visual that now compares null is rebuilt with the same id.
                if (want == cs.VisId[s] && (want == null || cs.Vis[s] != null)) continue;
                // Unity destroys the old visual at the end of the frame, and the slot reference is
                // cleared right away.
                if (cs.Vis[s] != null) UnityEngine.Object.Destroy(cs.Vis[s].gameObject);
                cs.Vis[s] = null;
                cs.VisId[s] = want;
                if (want != null) cs.Vis[s] = MakeVisual(pc, s, want, cs.Interior);
                // For the cooler slot, rotor entries that compare null are removed from both
                // parallel lists together. The walk runs backwards so removals don't shift
                // unvisited indices.
                if (s == 8) { for (int i = cs.Rotors.Count - 1; i >= 0; i--) if (cs.Rotors[i] == null) { cs.Rotors.RemoveAt(i); cs.RotorAxis.RemoveAt(i); } }
                // The new cooler's "AIO_…_Rotor" children join the spin list with the up axis.
                if (s == 8 && cs.Vis[s] != null) { foreach (var t in cs.Vis[s].GetComponentsInChildren<Transform>(true)) if (t.name.StartsWith("AIO_") && t.name.EndsWith("_Rotor")) { cs.Rotors.Add(t); cs.RotorAxis.Add(Vector3.up); } }
            }
            // Board: its accent colour and PCIe count track the installed model
            string bd = buildHide[SlotBoard] && buildPc == pc ? null : r.Board;
            if (cs.Board.gameObject.activeSelf != (bd != null)) cs.Board.gameObject.SetActive(bd != null);
            if (bd != null && bd != cs.BoardId) { TintBoard(cs.Board, bd); cs.BoardId = bd; }
            // Fans: each model's colours and glow, shown while occupied
            for (int i = 0; i < FanSlots; i++) { string fd = buildHide[SlotFan0 + i] && buildPc == pc ? null : r.Fans[i]; bool fanShown = fd != null; if (cs.Fan[i].gameObject.activeSelf != fanShown) cs.Fan[i].gameObject.SetActive(fanShown); if (fanShown && cs.FanId[i] != fd) { TintFan(cs.Fan[i], fd); cs.FanId[i] = fd; } }
            // Vents: a filler plate hides for every slot a seated card crosses
            for (int s = 1; s <= 13; s++)
            {
                // Each cover plate present in the case is tested against GPU slots 0-2. A card
                // spans from its slot height + 0.003 down by its card height, with a 0.002 margin.
                // For example, slot y 0.30 and height 0.06 span 0.243-0.303, so a plate at 0.25
                // hides.
                if (!cs.Parts.TryGetValue("CASE_SlotCover_" + s, out var plate)) continue;
                float by = Lay("cover" + s).y;
                bool covered = false;
                for (int slot = 0; slot < 3; slot++)
                {
                    if (r.Gpu[slot] == null) continue;
                    float top = Lay("gpu" + slot).y + 0.003f;
                    float bot = top - CardSize(r.Gpu[slot]).y;
                    if (by < top + 0.002f && by > bot - 0.002f) covered = true;
                }
                // SetActive is called only when the state actually changes.
                if (plate.gameObject.activeSelf == covered) plate.gameObject.SetActive(!covered);
            }
            // Riser: a 4th GPU mounts the riser bracket with its ribbon
            var bo = Hardware.Get(r.Board);
            if (cs.Parts.TryGetValue("CASE_Riser", out var riser))
            {
                // The riser shows for a fourth GPU, or while this rig is in the build room on a
                // board with 4 or more slots. Without a board, only the fourth GPU counts.
                bool want = r.Gpu[3] != null || (buildPc == pc && bo != null && bo.Slots >= 4);
                if (riser.gameObject.activeSelf != want) riser.gameObject.SetActive(want);
            }
            // Cables need a PSU that the build room isn't hiding.
            bool wiring = r.Psu != null && !(buildHide[7] && buildPc == pc);
            // The 24-pin and EPS cables also need a board, and each GPU cable follows the visual
            // of slots 0-2.
            Cable(cs, "CABLE_24", wiring && bd != null);
            Cable(cs, "CABLE_EPS", wiring && bd != null);
            Cable(cs, "CABLE_BACK", wiring);
            for (int s = 0; s < 3; s++) Cable(cs, "CABLE_GPU" + s, wiring && cs.Vis[s] != null);
        }
        // Cables: spawned once from the parts file, then shown or hidden
        private void Cable(PcCase3D cs, string name, bool show)
        {
            // Cables spawn lazily into the interior on first show and are then cached in Parts. A
            // hide request for an unspawned cable does nothing, and an object missing from the
            // parts file caches nothing, so it is looked up again next time.
            if (!cs.Parts.TryGetValue(name, out var t))
            {
                if (!show) return;
                t = SpawnPart("pc_parts.ctm", name, cs.Interior);
                if (t == null) return;
                cs.Parts[name] = t;
            }
            if (t.gameObject.activeSelf != show) t.gameObject.SetActive(show);
        }
        // The cooler in the machine: each model's own object, the stock one otherwise
        private static string CoolerModel(string id)
        {
            // cool3-5 map to AIO objects, which MakeVisual extends with tubes, radiator and fans;
            // any unknown id gets the stock cooler.
            switch (id) {
                case "cool1": return "COOL_cool1";
                case "cool2": return "COOL_cool2";
                case "cool3": return "COOL_aio3";
                case "cool4": return "COOL_aio4";
                case "cool5": return "COOL_aio5";
                default: return "COOL_stock";
            }
        }
        /// <summary>
        /// Spawns the first object of "&lt;id&gt;_pc.ctm" at its file pivot, or returns null when
        /// the file yields no objects.
        /// </summary>
        private Transform SpawnGpu(string id, Transform parent)
        {
            var objs = LoadCtm(id + "_pc.ctm");
            if (objs == null || objs.Count == 0) return null;
            return Spawn(objs[0], parent, false);
        }
        private Vector3 CardSize(string id)
        {
            // Reads a "size_<id>" layout entry with at least three values; otherwise it falls back
            // to 0.28 × 0.06 × 0.125.
            if (id != null && pcLay != null && pcLay.TryGetValue("size_" + id, out var s) && s.Length >= 3) return new Vector3(s[0], s[1], s[2]);
            return new Vector3(0.28f, 0.06f, 0.125f);
        }
        private Vector3 SlotPos(int slot) { return Lay("gpu" + slot); }
        private Quaternion SlotRot(int slot)
        {                                  // GPU rides level in slots 0-2, the fourth takes the laid-out rotation
            if (slot < 3) return Quaternion.identity;
            // "rot_gpu3" needs six floats, a forward vector then an up vector, for LookRotation;
            // anything shorter leaves the card level.
            if (pcLay != null && pcLay.TryGetValue("rot_gpu3", out var f) && f.Length >= 6)
                return Quaternion.LookRotation(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]));
            return Quaternion.identity;
        }
        // ---------------------------------------------------------------- case fan spin + interior LOD (visual only)
        private void UpdateCases(float dt)
        {
            if (pcs == null || pcs.Count == 0) return;
            // argbNear from the previous frame gates the cycle. It is then reset and rebuilt in
            // the loop below, so the hue follows interior visibility one frame late.
            if (argbNear) CycleArgb();
            argbNear = false;
            Camera cam = Camera.main;
            // The interior check runs only every 0.5 s; the timer counts down by dt and resets
            // when it fires.
            caseLodTimer -= dt;
            bool lod = caseLodTimer <= 0f;
            if (lod) caseLodTimer = 0.5f;
            foreach (var data in pcs)
            {
                var cs = data.Case;
                if (cs == null || cs.Root == null) continue;
                if (lod && cam != null)
                {
                    // Comparing squared distance against 14² = 196 avoids a square root. The rig
                    // in the build room always counts as near.
                    float d2 = (cam.transform.position - cs.Root.position).sqrMagnitude;         // squared
                    bool near = d2 < 14f * 14f || buildPc == data;
                    // InteriorOn caches the shown state, so SetActive runs only on a change.
                    if (near != cs.InteriorOn) { cs.InteriorOn = near; cs.Interior.gameObject.SetActive(near); }
                }
                if (cs.InteriorOn) argbNear = true;
                // Rotors spin only with the interior shown, a rig attached, powered on and
                // CaseRunning.
                if (!cs.InteriorOn || data.Rig == null || !data.Rig.On || !data.Rig.CaseRunning) continue;
                // 1100 degrees per second, about 18.3 degrees per frame at 60 fps.
                float deg = 1100f * dt;
                // Skips rotors that are destroyed or inactive in the hierarchy, such as those in
                // hidden fan groups.
                for (int i = 0; i < cs.Rotors.Count; i++) if (cs.Rotors[i] != null && cs.Rotors[i].gameObject.activeInHierarchy) cs.Rotors[i].Rotate(cs.RotorAxis[i], deg, Space.Self);
            }
        }
        private bool EnsureKit()
        {
            // A kit that still reports Alive is reused; otherwise it is dropped and rebuilt.
            if (kit != null && kit.Alive()) return true;
            kit = null;
            // BuildKit's exception message is logged only while no failure has been logged. The
            // "will retry" line is then logged once, and every failing call returns false so
            // callers can try again later.
            try { var k = BuildKit(); if (k != null) { kit = k; return true; } }
            catch (Exception ex) { if (!kitFailedLogged) LoggerInstance.Warning("Computer model failed: " + ex.Message); }
            if (!kitFailedLogged) { kitFailedLogged = true; LoggerInstance.Warning("Could not build the computer model yet, will retry."); }
            return false;
        }
        private Material FindGameMaterial(string name)
        {
            // Returns the first loaded material with that exact name and a shader;
            // FindObjectsOfTypeAll also sees materials not used in the scene.
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                if (m != null && m.name == name && m.shader != null) return m;
            return null;
        }
        private Material LitBase()
        {
            // Once a base is found it is cached; while none exists, every call scans again.
            if (litBase != null) return litBase;
            Material plain = null;
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
            {
                // Only URP Lit materials are considered.
                if (m == null || m.shader == null || m.shader.name != "Universal Render Pipeline/Lit") continue;
                bool opaque = true;                          // read the state in one guarded pass: some shared materials reject the query
                try {
                    if (m.HasProperty("_Surface") && m.GetFloat("_Surface") > 0.5f) opaque = false;
                    if (m.HasProperty("_AlphaClip") && m.GetFloat("_AlphaClip") > 0.5f) opaque = false;
                    // Queue 2450 is Unity's AlphaTest queue, so anything at or beyond it is
                    // treated as not opaque.
                    if (m.renderQueue >= 2450) opaque = false;
                    if (m.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT") || m.IsKeywordEnabled("_ALPHATEST_ON")) opaque = false;
                } catch { }
                if (!opaque) continue;
                // The first opaque material becomes the fallback. Either of the two named
                // materials replaces it and ends the scan.
                if (plain == null) plain = m;
                if (m.name == "oldcomputer_greymat" || m.name == "plastictable_legmat") { plain = m; break; }     // preferred: a real neutral flat colour
            }
            litBase = plain;                               // null while the game's materials haven't loaded yet: retried later
            // Logs on every call that reaches this point, so "none" repeats while nothing has been
            // found.
            try { LoggerInstance.Msg("Computer look: base material '" + (plain != null ? plain.name : "none") + "'."); } catch { }
            return plain;
        }
        private Material MakeMat(string name, Color c, float smooth, float metal)
        {
            var src = LitBase();
            if (src == null) return null;                      // not ready yet: caller skips this prop for now
            // Clones the base so later edits never touch the game's own material.
            var m = new Material(src);
            m.name = "CryptoPC_" + name;                       // unique name, never shared with the copied material
            // Clears every texture slot so only the flat colour remains.
            foreach (var prop in new[] { "_BaseMap", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_OcclusionMap", "_EmissionMap", "_SpecGlossMap" })
                if (m.HasProperty(prop)) m.SetTexture(prop, null);
            // Turns off the keywords tied to the cleared maps, plus emission, which FanLook
            // re-enables when needed.
            m.DisableKeyword("_NORMALMAP"); m.DisableKeyword("_METALLICSPECGLOSSMAP"); m.DisableKeyword("_OCCLUSIONMAP"); m.DisableKeyword("_EMISSION");
            MakeSolid(m);                             // forces Surface to Opaque so no part renders as a glass pane
            SetMatColor(m, c);
            // Both smoothness names are set so either shader variant picks up the value.
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            return m;
        }
        // Force a copied material to render solid: inherits the blend state of whatever transparent material it was cloned from
        private static void MakeSolid(Material m)
        {
            // The whole sequence sits in one guard, so a throw skips the remaining steps.
            try {
                if (m.HasProperty("_Surface")) m.SetFloat("_Surface", 0);            // 0 = Opaque
                if (m.HasProperty("_AlphaClip")) m.SetFloat("_AlphaClip", 0);
                if (m.HasProperty("_Cutoff")) m.SetFloat("_Cutoff", 0);
                if (m.HasProperty("_SrcBlend")) m.SetFloat("_SrcBlend", 1);          // One
                if (m.HasProperty("_DstBlend")) m.SetFloat("_DstBlend", 0);          // Zero
                if (m.HasProperty("_ZWrite")) m.SetFloat("_ZWrite", 1);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 2);                  // Back
                m.SetOverrideTag("RenderType", "Opaque");
                m.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
                m.DisableKeyword("_ALPHATEST_ON");
                m.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // Keeps the shadow and depth passes on so solid parts cast shadows and write
                // depth.
                m.SetShaderPassEnabled("ShadowCaster", true);
                m.SetShaderPassEnabled("DepthOnly", true);
                m.renderQueue = 2000;                                                // Geometry
            } catch { }
        }
        private static void SetMatColor(Material m, Color c)
        {
            // Sets both the URP _BaseColor and the legacy _Color when present; a material with
            // neither property is left unchanged.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Color")) m.SetColor("_Color", c);
        }
    }
}
