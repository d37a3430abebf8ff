// ==========================================================================
//  Crypto Trader: buyable computer(s) + in-game flow.
// ==========================================================================
using MelonLoader;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Reflection;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.State;
using Property = Il2CppScheduleOne.Property.Property;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // =======================================================================
        //  Computer persistence (per-save lines; saved with the save itself)
        // =======================================================================
        void RigParseLine(string[] f)
        {
            int id = int.Parse(f[1], Inv);
            PcData pc = null;
            foreach (var p in Pcs) if (p.Id == id) pc = p;
            if (pc == null) return;

            // RigOf supplies the rig record that the fields below are written into.
            var r = RigOf(pc);
            r.On = f[2] == "1";
            var g = f[3].Split(',');
            // Slot lists are comma-separated. A slot with no entry in the list becomes null, and
            // entries beyond the array length are ignored. For example, "a,b" for four GPU slots
            // fills slots 0 and 1 and clears slots 2 and 3.
            for (int i = 0; i < r.Gpu.Length; i++) r.Gpu[i] = i < g.Length ? Unslot(g[i]) : null;
            r.Cpu = Unslot(f[4]);
            var a = f[5].Split(',');
            for (int i = 0; i < r.Asic.Length; i++) r.Asic[i] = i < a.Length ? Unslot(a[i]) : null;
            r.Psu = Unslot(f[6]);
            r.Cooler = Unslot(f[7]);
            // The two coin choices exist only on lines with at least ten fields (indices 8 and 9).
            if (f.Length > 9) { r.ShaCoin = f[8]; r.ScryptCoin = f[9]; }
            // Temperature, totals and uptime sit at index 10, SlotBoard, 12 and SlotHdd, and they
            // are read only when the line reaches past SlotHdd.
            if (f.Length > SlotHdd)
            {
                r.Temp = float.Parse(f[10], Inv);
                r.TotalUsd = float.Parse(f[SlotBoard], Inv);
                r.PowerUsd = float.Parse(f[12], Inv);
                r.UptimeMin = long.Parse(f[SlotHdd], Inv);
            }
            // The hourly history is copied up to SlotCount entries or the list length, whichever
            // is smaller. Any Hour entries beyond that keep their earlier values.
            if (f.Length > 15)
            {
                r.HourSlot = int.Parse(f[SlotFan0], Inv);
                var h = f[15].Split(',');
                for (int i = 0; i < SlotCount && i < h.Length; i++) r.Hour[i] = float.Parse(h[i], Inv);
            }
            if (f.Length > 16)
            {
                var rm = f[16].Split(',');
                for (int i = 0; i < r.Ram.Length; i++) r.Ram[i] = i < rm.Length ? Unslot(rm[i]) : null;
            }
            else r.Ram[0] = "ram0";
            // Only a line with the literal "v2" at index 21 carries board, SSD, HDD and fan slots.
            // Any other line is handed to MigrateOldRig instead.
            if (f.Length > 21 && f[21] == "v2")
            {
                r.Board = Unslot(f[17]); r.Ssd = Unslot(f[18]); r.Hdd = Unslot(f[19]);
                var fs = f[20].Split(',');
                for (int i = 0; i < r.Fans.Length; i++) r.Fans[i] = i < fs.Length ? Unslot(fs[i]) : null;
            }
            else MigrateOldRig(r);
        }

        /// <summary>
        /// Handles the global mining lines. A BOX line sets the stock of one part id, and it is
        /// kept only for a positive count of an id that Hardware.Get knows. A later BOX line for
        /// the same id overwrites the earlier one. A PWR line restores the unpaid power bill,
        /// clamped so it is never negative.
        /// </summary>
        void MiningParseLine(string[] f)
        {
            if (f[0] == "BOX" && f.Length >= 3)
            {
                int n = int.Parse(f[2], Inv);
                if (n > 0 && Hardware.Get(f[1]) != null) partsBox[f[1]] = n;
            }
            else if (f[0] == "PWR" && f.Length >= 2) powerDebt = Mathf.Max(0f, float.Parse(f[1], Inv));
        }

        /// <summary>
        /// Clears the part stock and the power bill state before another save is loaded.
        /// </summary>
        void MiningReset()
        {
            partsBox.Clear();
            powerDebt = 0f;
            powerBillTimer = 0f;
        }

        /// <summary>
        /// Maps a rig status to its on-screen label. Off and any status not listed fall through to
        /// "STOPPED".
        /// </summary>
        static string StatusText(RigStatus s)
        {
            switch (s)
            {
                case RigStatus.Mining: return "MINING";
                case RigStatus.NoHardware: return "NO MINING HARDWARE";
                case RigStatus.NoProcessor: return "NO PROCESSOR";
                case RigStatus.NoMemory: return "NO MEMORY";
                case RigStatus.NoBoard: return "NO MOTHERBOARD";
                case RigStatus.NoCooler: return "NO CPU COOLER";
                case RigStatus.NoStorage: return "NO SSD";
                case RigStatus.NoPower: return "NOT ENOUGH POWER";
                case RigStatus.Overheated: return "OVERHEATED - COOLING DOWN";
                default: return "STOPPED";
            }
        }

        /// <summary>
        /// Mining uses cUp, Off uses cDim and Overheated uses orange. Every other problem status
        /// shares cDown.
        /// </summary>
        Color StatusColor(RigStatus s)
        {
            if (s == RigStatus.Mining) return cUp;
            if (s == RigStatus.Off) return cDim;
            if (s == RigStatus.Overheated) return new Color(1f, 0.55f, 0.2f);
            return cDown;
        }

        /// <summary>
        /// Lazily creates the list, so callers never see null. Code that reads pcs directly must
        /// still check for null.
        /// </summary>
        List<PcData> Pcs { get { if (pcs == null) pcs = new List<PcData>(); return pcs; } }

        /// <summary>
        /// Writes one "PC;id;x;y;z;yaw" line per computer, for example "PC;3;1.5;0;-2;90". Numbers
        /// use the "R" round-trip format with Inv, so parsing gives back the same floats. All PC
        /// lines are written before any rig line, which lets RigParseLine find its computer on
        /// load.
        /// </summary>
        void PcAppendSave(System.Text.StringBuilder sb)
        {
            if (pcs == null) return;
            foreach (var pc in pcs)
                sb.Append("PC;").Append(pc.Id).Append(';')
                  .Append(pc.Pos.x.ToString("R", Inv)).Append(';').Append(pc.Pos.y.ToString("R", Inv)).Append(';').Append(pc.Pos.z.ToString("R", Inv)).Append(';')
                  .Append(pc.Yaw.ToString("R", Inv)).Append('\n');
            foreach (var pc in pcs) RigAppendSave(sb, pc);
        }

        /// <summary>
        /// Recreates a computer record from a PC line. No scene object is created here; that
        /// happens later in TrySpawnAll. All fields are parsed before the duplicate check, so a
        /// malformed line throws even if its id is already known.
        /// </summary>
        void PcParseLine(string[] f)
        {
            var pc = new PcData();
            pc.Id = int.Parse(f[1], Inv);
            pc.Pos = new Vector3(float.Parse(f[2], Inv), float.Parse(f[3], Inv), float.Parse(f[4], Inv));
            pc.Yaw = float.Parse(f[5], Inv);
            // Duplicate ids are ignored, so the first line for an id wins.
            foreach (var p in Pcs) if (p.Id == pc.Id) return;
            Pcs.Add(pc);
            // Keeps new ids above every loaded one. For example, loading ids 2 and 5 after a reset
            // leaves pcNextId at 6.
            if (pc.Id >= pcNextId) pcNextId = pc.Id + 1;
        }

        void PcReset()
        {
            // Teardown that touches the game is wrapped in a try. The field resets that follow run
            // whether or not it throws.
            try { if (placing) EndPlacement(false); if (usingPc != null) ClosePcView(); BuildReset(); } catch { }
            placing = false; usingPc = null; placeTarget = null;
            pendingMove = null; pendingMoveTimer = -1f; pendingNew = false; ghostData = null;
            if (pcs != null)
            {
                // Destroys every spawned computer before dropping the records.
                foreach (var pc in pcs) if (pc.Root != null) UnityEngine.Object.Destroy(pc.Root);
                pcs.Clear();
            }
            if (ghost != null) UnityEngine.Object.Destroy(ghost); ghost = null;
            if (stateGo != null) UnityEngine.Object.Destroy(stateGo); stateGo = null;
            useState = null; placeState = null; shopState = null; buildState = null; statesTried = false;
            if (hintCanvas != null) UnityEngine.Object.Destroy(hintCanvas); hintCanvas = null;
            // The 3-second timer delays the first spawn attempt after a reset, and ids start again
            // from 1.
            pcsSpawned = false; pcSpawnTimer = 3f; pcNextId = 1;
            DespawnSupplier();
        }

        /// <summary>
        /// Per-frame driver. It spawns the saved computers, runs delayed placement requests,
        /// advances placement or the notice timer, keeps an open computer's view and screen alive,
        /// bills power, updates cases and building, and once per second refreshes clocks and ticks
        /// every computer.
        /// </summary>
        void PcUpdate(float dt)
        {
            // Spawn the computer(s) once the world + kit are ready.
            if (!pcsSpawned)
            {
                // Until spawning succeeds, TrySpawnAll is retried every second.
                pcSpawnTimer -= dt;
                if (pcSpawnTimer <= 0f) { pcSpawnTimer = 1f; TrySpawnAll(); }
            }

            // Pending phone-action continuation (close phone, then act).
            if (pendingMoveTimer >= 0f)
            {
                // A pendingMoveTimer of -1 means nothing is waiting. Zero or more counts down to
                // the delayed action that follows closing the phone or the computer view.
                pendingMoveTimer -= dt;
                if (pendingMoveTimer < 0f)
                {
                    var pm = pendingMove; pendingMove = null;
                    // A pending move takes priority over a new placement and cancels it.
                    if (pm != null) { pendingNew = false; BeginPlacement(pm); }
                    else if (pendingNew) BeginPlacement(null);
                }
            }

            if (placing)
            {
                UpdatePlacement(dt);
            }
            else if (noticeTimer > 0f)
            {
                noticeTimer -= dt;
                // The notice only times out while no placement is running.
                if (noticeTimer <= 0f && hintCanvas != null) hintCanvas.SetActive(false);
            }

            // HUD hiding is re-applied every frame while a computer is open or buildPc is set.
            try { HudHide(usingPc != null || buildPc != null); } catch { }

            // While the computer is open: keep the view fixed and handle keys.
            if (usingPc != null)
            {
                // The computer object has been destroyed, so the view is closed and the rest of
                // this frame is skipped.
                if (usingPc.Root == null) { ClosePcView(); return; }
                // Escape is handled here only with the simple controls. With a game state, leaving
                // goes through the state stack and OnUseStateRemoved.
                if (useState == null && Input.GetKeyDown(KeyCode.Escape)) ClosePcView();
                // usingPc is checked again because the line above may have closed the view. After
                // an exception, AppAnim is cleared so the failing animation does not run again.
                if (usingPc != null) { try { PcFrame(usingPc, dt); } catch (Exception e) { LoggerInstance.Warning("Computer screen: " + e.Message); usingPc.AppAnim = null; } }

                // The first click on "Pick up" only asks for confirmation.
                if (usingPc != null && usingPc.PickArm > 0f)
                {
                    // The confirmation from PickUpPc lasts 3 seconds. When it runs out, the label
                    // goes back and the next click only arms it again.
                    usingPc.PickArm -= dt;
                    if (usingPc.PickArm <= 0f && usingPc.PickLabel != null) usingPc.PickLabel.text = Lang.T("Pick up");
                }
            }

            if (pcs != null && pcs.Count > 0)
            {
                // Power is billed only while at least one computer exists.
                BillPower(dt);
            }

            // Both updates share one try, so an exception in UpdateCases also skips BuildUpdate
            // for that frame.
            try { UpdateCases(dt); BuildUpdate(dt); } catch (Exception e) { LoggerInstance.Warning("Case: " + e.Message); }

            // Clear the status message once its timer runs out.
            if (usingPc != null && usingPc.WinMsgTimer > 0f)
            {
                // The status line is blanked and its background made fully transparent when its
                // timer ends.
                usingPc.WinMsgTimer -= dt;
                if (usingPc.WinMsgTimer <= 0f && usingPc.WinMsg != null)
                {
                    usingPc.WinMsg.text = "";
                    if (usingPc.WinMsgBg != null) usingPc.WinMsgBg.color = new Color(0, 0, 0, 0);
                }
            }

            // While there are no computers this timer keeps falling below zero, so the first
            // computer placed gets its refresh on the next frame.
            pcClockTimer -= dt;
            if (pcClockTimer <= 0f && pcs != null && pcs.Count > 0)
            {
                pcClockTimer = 1f;
                try { WalletTick(); } catch { }
                // The clock falls back to "--:--" when ClockAgo has no time.
                string now = ClockAgo(0) ?? "--:--";
                // Day number from game minutes at 1440 per day, starting at Day 1. For example,
                // totalGameMin 3000 gives 3000 / 1440 = 2, shown as "Day 3".
                string date = "Day " + (totalGameMin / 1440L + 1L);
                foreach (var pc in pcs)
                {
                    if (pc.Root == null) continue;
                    if (pc.LockClock != null) pc.LockClock.text = Lang.T(now);
                    if (pc.LockDate != null) pc.LockDate.text = Lang.T(date);
                    if (pc.TopClock != null) pc.TopClock.text = Lang.T(date + "   " + now);
                    try { RefreshRigVisual(pc); } catch { }
                    try { PcTick(pc); } catch (Exception e) { LoggerInstance.Warning("Computer tick: " + e.Message); }
                    // A desktop or app refresh runs only for the open computer. A refresh that
                    // throws is dropped so it stops failing every second.
                    if (pc == usingPc && pc.DeskRefresh != null) { try { pc.DeskRefresh(); } catch (Exception e) { LoggerInstance.Warning("Computer desktop: " + e.Message); pc.DeskRefresh = null; } }
                    if (pc == usingPc && pc.Window != null && pc.Window.activeSelf && pc.WinRefresh != null) { try { pc.WinRefresh(); } catch (Exception e) { LoggerInstance.Warning("Computer app: " + e.Message); pc.WinRefresh = null; } }
                }
            }
        }

        // =======================================================================
        //  Spawning the computer(s)
        // =======================================================================
        void TrySpawnAll()
        {
            // If the kit is not ready, pcsSpawned stays false and PcUpdate calls this again a
            // second later. Once it is set, only records without an object are built here;
            // computers added later get their objects elsewhere.
            if (!EnsureKit()) return;
            // No PC in the world until the player buys one.
            pcsSpawned = true;
            foreach (var pc in Pcs)
                if (pc.Root == null) BuildPcObject(pc, false);
            if (Pcs.Count > 0) LoggerInstance.Msg("Spawned " + Pcs.Count + " mining computer(s) for this save.");
        }

        /// <summary>
        /// Assembles a computer in the scene under one root: kit meshes, glows, ASIC boxes, the 3D
        /// case or its preview, colliders, a prompt point, a camera point, the screen and an
        /// interaction. The ghost variant is left without colliders or interaction and is not
        /// parented to a property.
        /// </summary>
        GameObject BuildPcObject(PcData pc, bool asGhost)
        {
            var root = new GameObject("CryptoTrader_PC_" + pc.Id);

            // Visual model (original scale; the usability zones below are generous)
            var model = new GameObject("Model").transform;
            model.SetParent(root.transform, false);

            pc.Chair = new List<GameObject>();
            for (int i = 0; i < kit.Parts.Count; i++)
            {
                var part = kit.Parts[i];
                var go = new GameObject(part.Name);
                // Every kit part from ChairStart onward is recorded as chair. A negative
                // ChairStart means no chair parts.
                if (kit.ChairStart >= 0 && i >= kit.ChairStart) pc.Chair.Add(go);
                go.transform.SetParent(model, false);
                // Each part's matrix gives its local position (column 3), rotation and scale.
                go.transform.localPosition = part.M.GetColumn(3);
                go.transform.localRotation = part.M.rotation;
                go.transform.localScale = part.M.lossyScale;
                go.AddComponent<MeshFilter>().sharedMesh = part.Mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = part.Mats;
            }
            BuildGlows(model);                    // Screen / indicator LEDs as emissive glow
            BuildAsicBoxes(pc, model);            // Pulled-out ASICs as shelf boxes
            if (kit.Case3D && !asGhost)
            {
                try { BuildCase3D(pc, model); } catch (Exception e) { LoggerInstance.Warning("3D case: " + e.Message); }
            }
            else if (kit.Case3D && asGhost)
            {
                // While placing, preview the case the player has already bought.
                try { BuildCaseGhost(model); } catch (Exception e) { LoggerInstance.Warning("3D case preview: " + e.Message); }
            }

            var cols = new List<Collider>();
            // With the 3D case, the desk collider is only a 0.14-thick slab ending at TableTop.
            // For TableTop 0.75 it spans 0.61 to 0.75. Without the case, it is a solid block from
            // the floor up to TableTop.
            if (kit.Case3D) cols.Add(AddBox(root.transform, "DeskCollider", new Bounds(new Vector3(kit.Desk.center.x, kit.TableTop - 0.07f, kit.Desk.center.z),
                new Vector3(kit.Desk.size.x, 0.14f, kit.Desk.size.z)), 0, false));
            else cols.Add(AddBox(root.transform, "DeskCollider", new Bounds(new Vector3(kit.Desk.center.x, kit.TableTop * 0.5f, kit.Desk.center.z),
                new Vector3(kit.Desk.size.x, kit.TableTop, kit.Desk.size.z)), 0, false));
            if (kit.HasChair) cols.Add(AddBox(root.transform, "ChairCollider", kit.Chair, 0, false));
            // Bounds is a struct, so expanding the copy leaves kit.Computer unchanged. Expand
            // grows the size, which adds 0.06 on each side in x and z and 0.04 in y.
            var use = kit.Computer; use.Expand(new Vector3(0.12f, 0.08f, 0.12f));
            // The use zone is a trigger on kit.UseLayer and the only trigger among these
            // colliders.
            cols.Add(AddBox(root.transform, "UseZone", use, kit.UseLayer, true));
            pc.Cols = cols.ToArray();

            var promptPt = new GameObject("PromptPoint").transform;
            promptPt.SetParent(root.transform, false);
            promptPt.localPosition = kit.PromptPos;

            // OpenPcView moves the player camera to this point.
            pc.CamPoint = new GameObject("CameraPoint").transform;
            pc.CamPoint.SetParent(root.transform, false);
            pc.CamPoint.localPosition = kit.CamPos;
            pc.CamPoint.localRotation = kit.CamRot;

            BuildPcScreen(pc, root.transform);

            // Interaction works from up to 2.6 units away, shows its prompt at promptPt and opens
            // this computer's view.
            var io = root.AddComponent<InteractableObject>();
            io.SetMessage(Lang.T("Use computer"));
            io.MaxInteractionRange = 2.6f;
            io.displayLocationPoint = promptPt;
            io.onInteractStart.AddListener(Compat.UA(() => OpenPcView(pc)));

            pc.Io = io;
            pc.Root = root;
            // The world pose is set from the record before any parenting.
            root.transform.position = pc.Pos;
            root.transform.rotation = Quaternion.Euler(0f, pc.Yaw, 0f);

            // The computer is parented to the owned property it stands in.
            if (asGhost) SetPcPhysical(pc, false);
            else AttachToProperty(pc);
            return root;
        }

        /// <summary>
        /// Creates a child box collider on the given layer, matching the bounds in the parent's
        /// local space.
        /// </summary>
        Collider AddBox(Transform parent, string name, Bounds b, int layer, bool trigger)
        {
            var go = new GameObject(name);
            go.layer = layer;
            go.transform.SetParent(parent, false);
            var bc = go.AddComponent<BoxCollider>();
            bc.center = b.center;
            bc.size = b.size;
            bc.isTrigger = trigger;
            return bc;
        }

        /// <summary>
        /// Turns the colliders and the interaction on or off together. Null colliders are skipped.
        /// </summary>
        void SetPcPhysical(PcData pc, bool on)
        {
            if (pc.Cols != null) foreach (var c in pc.Cols) if (c != null) c.enabled = on;
            if (pc.Io != null) pc.Io.enabled = on;
        }

        // Which owned property (if any) contains this point.
        static Property PropertyAt(Vector3 p)
        {
            try
            {
                var owned = Compat.ML<Property>(Property.OwnedProperties);
                if (owned == null) return null;
                var q = p + Vector3.up * 0.3f;
                foreach (var prop in owned)
                    if (prop != null && prop.DoBoundsContainPoint(q)) return prop;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Parents the computer to the Container of the property it stands in, falling back to the
        /// property's transform. With no property it ends up without a parent. The pose is then
        /// re-applied from the record so parenting cannot shift it.
        /// </summary>
        void AttachToProperty(PcData pc)
        {
            if (pc.Root == null) return;
            Transform parent = null;
            var prop = PropertyAt(pc.Pos);
            if (prop != null)
            {
                try { if (prop.Container != null) parent = prop.Container.transform; } catch { }
                if (parent == null) parent = prop.transform;
            }
            pc.Root.transform.SetParent(parent, true);
            pc.Root.transform.SetPositionAndRotation(pc.Pos, Quaternion.Euler(0f, pc.Yaw, 0f));
        }

        // =======================================================================
        //  Game UI states
        // =======================================================================
        void EnsureStates()
        {
            if (statesTried) return;
            statesTried = true;
            try
            {
                var ss = SceneState.Current;
                // statesTried is reset so the next call tries again.
                if (ss == null || ss.InGame == null) { statesTried = false; return; }   // retry later (scene not ready)
                MonoState sample = null;
                Type liType = FindTypeByName("LaunderingInterface");
                if (liType != null)
                    foreach (var o in Compat.FindAll(liType))
                    {
                        sample = GetMember(o, "mainState") as MonoState;
                        if (sample != null) break;
                    }

                stateGo = new GameObject("CryptoTrader_States");
                // The state holder outlives scene loads, and PcReset destroys it explicitly.
                UnityEngine.Object.DontDestroyOnLoad(stateGo);

                // Shared state used while looking at the computer.
                useState = stateGo.AddComponent<MonoState>();
                if (sample != null)
                {
                    foreach (var f in new[] { "_preset", "_customStateProperties", "_properties", "_autoSetupExitListeners", "_exitListenerPriority" })
                        SetMember(useState, f, GetMember(sample, f));
                }
                else SetEnum(useState, "_preset", 5);
                SetMember(useState, "_autoSetupExitListeners", true);
                // An empty flag array leaves these states with no flags.
                SetFlags(useState, new int[] { });
                useState.InitializeDefaultParent(ss.InGame);
                useState.OnRemovedFromStack += Compat.GA(OnUseStateRemoved);

                // One Shop state, created once and shared by the computer UIs.
                shopState = stateGo.AddComponent<MonoState>();
                if (sample != null)
                {
                    foreach (var f in new[] { "_preset", "_customStateProperties", "_properties", "_autoSetupExitListeners", "_exitListenerPriority" })
                        SetMember(shopState, f, GetMember(sample, f));
                }
                else SetEnum(shopState, "_preset", 5);
                SetMember(shopState, "_autoSetupExitListeners", true);
                SetFlags(shopState, new int[] { });
                shopState.InitializeDefaultParent(ss.InGame);
                shopState.OnRemovedFromStack += Compat.GA(OnShopStateRemoved);

                // State used while working with the opened computer.
                buildState = stateGo.AddComponent<MonoState>();
                if (sample != null)
                {
                    foreach (var f in new[] { "_preset", "_customStateProperties", "_properties", "_autoSetupExitListeners", "_exitListenerPriority" })
                        SetMember(buildState, f, GetMember(sample, f));
                }
                else SetEnum(buildState, "_preset", 5);
                SetMember(buildState, "_autoSetupExitListeners", true);
                SetFlags(buildState, new int[] { });
                buildState.InitializeDefaultParent(ss.InGame);
                buildState.OnRemovedFromStack += Compat.GA(OnBuildStateRemoved);

                // State used while placing the computer in the world.
                placeState = stateGo.AddComponent<MonoState>();
                // Placement builds its own StateProperties by reflection, and each enum field is
                // given by its raw value.
                var props = Activator.CreateInstance(typeof(Il2CppScheduleOne.State.StateProperties));
                SetEnumField(props, "MouseState", 2);
                SetEnumField(props, "Crosshair", 1);
                SetEnumField(props, "Equipping", 2);
                SetEnumField(props, "Inventory", 3);
                SetEnumField(props, "HUD", 1);
                SetEnumField(props, "Compass", 0);
                SetEnumField(props, "Movement", 1);
                SetEnumField(props, "CameraLook", 1);
                SetEnumField(props, "Blur", 2);
                SetEnumField(props, "CameraMode", 0);
                SetMember(placeState, "_customStateProperties", true);
                SetMember(placeState, "_properties", props);
                SetMember(placeState, "_autoSetupExitListeners", true);
                if (sample != null) SetMember(placeState, "_exitListenerPriority", GetMember(sample, "_exitListenerPriority"));
                SetFlags(placeState, new int[] { 1 });
                placeState.InitializeDefaultParent(ss.InGame);
                placeState.OnRemovedFromStack += Compat.GA(OnPlaceStateRemoved);
            }
            catch (Exception e)
            {
                LoggerInstance.Warning("Game UI states unavailable, using simple controls: " + e.Message);
                useState = null; placeState = null; shopState = null; buildState = null;
            }
        }

        /// <summary>
        /// Sets a field or property, including non-public setters, found by FindMember. The int is
        /// converted to that member's enum type. A missing member or a read-only property is
        /// silently skipped.
        /// </summary>
        static void SetEnum(object o, string field, int v)
        {
            o = Compat.Actual(o);          // il2cpp class instances wrap behind Il2CppObjectBase
            var m = FindMember(o.GetType(), field, false);
            var fld = m as FieldInfo; var prop = m as PropertyInfo;
            if (fld != null) fld.SetValue(o, Enum.ToObject(fld.FieldType, v));
            else if (prop != null && prop.GetSetMethod(true) != null) prop.GetSetMethod(true).Invoke(o, new object[] { Enum.ToObject(prop.PropertyType, v) });
        }
        /// <summary>
        /// Looks up the field on the object's own runtime type and does nothing when it is absent.
        /// </summary>
        static void SetEnumField(object boxed, string field, int v)
        {
            var fi = boxed.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (fi != null) fi.SetValue(boxed, Enum.ToObject(fi.FieldType, v));
        }
        /// <summary>
        /// Converts the int flags into an Il2Cpp array of EFlag and replaces the state's flags with
        /// it.
        /// </summary>
        static void SetFlags(MonoState s, int[] flags)
        {
            var arr = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Il2CppScheduleOne.State.IState.EFlag>(flags.Length);
            for (int i = 0; i < flags.Length; i++) arr[i] = (Il2CppScheduleOne.State.IState.EFlag)flags[i];
            s._flags = arr;
        }

        /// <summary>
        /// Does nothing while a computer is open, during placement, or for a computer with no
        /// object. The phone app is closed first.
        /// </summary>
        void OpenPcView(PcData pc)
        {
            if (usingPc != null || placing || pc == null || pc.Root == null) return;
            if (isOpen) { try { SetAppOpen(false); } catch { } }
            EnsureStates();
            var pcam = PlayerSingleton<PlayerCamera>.Instance;
            if (pcam == null) return;
            usingPc = pc;
            // The interaction is disabled so the open computer cannot be triggered again.
            // ClosePcView restores it.
            if (pc.Io != null) pc.Io.SetInteractableState(InteractableObject.EInteractableState.Invalid);

            // Over 0.15 seconds the camera moves to the computer's camera point and the FOV to 65.
            // ClosePcView undoes both with the same timing.
            pcam.OverrideTransform(pc.CamPoint.position, pc.CamPoint.rotation, 0.15f, false);
            pcam.OverrideFOV(65f, 0.15f);
            pcam.AddActiveUIElement(PcUiName);
            if (pc.Screen != null) pc.Screen.worldCamera = (pcam.Camera != null) ? pcam.Camera : Camera.main;
            SetPcScreenMode(pc, true);

            bool entered = false;
            if (useState != null)
            {
                try { useState.PushToDefaultParent(); entered = true; }
                catch (Exception e) { LoggerInstance.Warning("Could not enter the computer state: " + e.Message); }
            }
            if (!entered)
            {
                // If the state cannot be pushed, useState is dropped. Every later open in this
                // session then uses the simple controls, and ClosePcView knows to restore mouse
                // and movement itself.
                useState = null;
                try { pcam.FreeMouse(true); pcam.SetCanLook(false); PlayerSingleton<PlayerMovement>.Instance.CanMove = false; } catch { }
            }
        }

        /// <summary>
        /// Pops the use state when it is active, otherwise removes it. Popping can already close
        /// the view through OnUseStateRemoved, so ClosePcView is called only if the computer is
        /// still open.
        /// </summary>
        void LeavePc()
        {
            if (usingPc == null) return;
            if (useState != null) { try { if (useState.IsActive) useState.PopFromDefaultParent(); else useState.RemoveFromDefaultParent(); } catch { } }
            if (usingPc != null) ClosePcView();
        }

        void OnUseStateRemoved()
        {
            ClosePcView();
        }

        /// <summary>
        /// usingPc is cleared first, so a nested call, such as the state-removal callback, returns
        /// early. The camera is restored inside a try so the interaction and screen are reset even
        /// if it fails.
        /// </summary>
        void ClosePcView()
        {
            var pc = usingPc;
            if (pc == null) return;
            usingPc = null;
            try
            {
                var p = PlayerSingleton<PlayerCamera>.Instance;
                if (p != null)
                {
                    p.StopTransformOverride(0.15f, true, true);
                    p.StopFOVOverride(0.15f);
                    p.RemoveActiveUIElement(PcUiName);
                    // Mouse, look and movement are handed back here only when no game state took
                    // them.
                    if (useState == null) { p.LockMouse(true); p.SetCanLook(true); PlayerSingleton<PlayerMovement>.Instance.CanMove = true; }
                }
            }
            catch (Exception e) { LoggerInstance.Warning("Leaving the computer: " + e.Message); }
            if (pc.Io != null) pc.Io.SetInteractableState(InteractableObject.EInteractableState.Default);
            SetPcScreenMode(pc, false);
            // Clearing the UI selection stops a focused screen control from keeping keyboard
            // input.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }

        // Move the computer from its own menu: leave the view first, then start placement.
        void MovePcFromMenu(PcData pc)
        {
            // PcUpdate starts placement 0.3 seconds later, after the view has closed.
            LeavePc();                      // back to the first-person view, then pick it up
            pendingMove = pc;
            pendingMoveTimer = 0.3f;
        }

        // The computer goes back into its box and back into the inventory.
        // Two-step confirmation (clicking once only asks "are you sure?").
        void PickUpPc(PcData pc)
        {
            // The first click arms a 3-second window that PcUpdate counts down. A second click
            // inside it either refuses for lack of room, which disarms it, or packs the computer
            // up.
            if (pc.PickArm <= 0f)
            {
                pc.PickArm = 3f;
                if (pc.PickLabel != null) pc.PickLabel.text = Lang.T("Click again to pick up");
            }
            else if (!InvCanFit(PcItemId))
            {
                pc.PickArm = 0f;
                if (pc.PickLabel != null) pc.PickLabel.text = Lang.T("No room in your inventory");
                PcMessage(pc, "Make room in your inventory first - the computer goes back into its box.");
            }
            else
            {
                // Order matters: the view is left and the rig parts returned before the box item
                // is given and the record and object removed.
                LeavePc();
                ReturnRigParts(pc);
                InvGive(PcItemId);
                Pcs.Remove(pc);
                if (pc.Root != null) UnityEngine.Object.Destroy(pc.Root);
                PcNotice("Computer packed into its box", "It is in your inventory - hold it and click to set it up again");
                LoggerInstance.Msg("Mining computer " + pc.Id + " removed.");
            }
        }

        internal void StartPlacementFromBox()
        {
            // Refused before a session is loaded, during placement, while a computer is open, or
            // while a placement request is pending.
            if (!sessionLoaded || placing || usingPc != null || pendingNew || pendingMove != null) return;
            // Ignore the same E press that just closed placement mode.
            if (Time.realtimeSinceStartup - placeEndedAt < ScrW) return;
            if (InvCount(PcItemId) <= 0) return;
            StartPlacement();
            // StartPlacement clears placeFromBox, so the flag is set only after it returns.
            placeFromBox = true;
        }

        /// <summary>
        /// Closes the app and the phone, then asks PcUpdate to begin a new placement 0.35 seconds
        /// later. Any pending move is discarded.
        /// </summary>
        void StartPlacement()
        {
            if (!sessionLoaded) return;
            placeFromBox = false;
            try { SetAppOpen(false); } catch { }
            try { CallMethod(GetPlayerSingleton(phoneType), "SetIsOpen", new object[] { false }); } catch { }
            pendingMove = null; pendingMoveTimer = 0.35f; pendingNew = true;
        }
    }
}
