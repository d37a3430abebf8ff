/*
 * Runs the mode in which a mining computer is placed or moved, and builds the hint overlay and
 * small UI, money and power helpers used by the computer screens. BeginPlacement picks the object
 * to drag: a fresh preview with Id -1 or an existing computer's root. UpdatePlacement then casts a
 * ray from the player camera every frame, turns and positions that object, checks the floor,
 * property and free room, and tints it. FinishPlacement and EndPlacement then either commit it,
 * which registers a new computer, or cancel it, which destroys the preview or restores the old
 * pose and parent. The steps share ghost, ghostData, placing, placeYaw, placeCommitted and
 * placeState, so EndPlacement must run once for each BeginPlacement that set placing.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Il2CppInterop.Runtime;
using MelonLoader;
using HarmonyLib;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ===================== mining computers (placeable cases) =====================
        void BeginPlacement(PcData moving)
        {
            // Placement cannot start while another placement runs or while a computer is in use.
            if (placing || usingPc != null) return;
            // A null argument means a new computer, and that only proceeds when pendingNew was set
            // beforehand. The flag is consumed at once, so a failed model check below needs a new
            // request.
            bool fresh = moving == null;
            if (fresh && !pendingNew) return;
            pendingNew = false;
            if (!EnsureKit()) { PcNotice("Computer models are not loaded yet", "Try again in a moment"); return; }
            EnsureStates();
            EnsureHint();
            // These are per-session flags. With placeYawSet false, UpdatePlacement keeps turning
            // the ghost to face the player until the player rotates it.
            placeTarget = moving;
            placeCommitted = false;
            placeYawSet = false;
            if (fresh)
            {
                var pc = new PcData();
                pc.Id = -1;
                // The preview data starts far below the world, so the built object is out of sight
                // until the first raycast moves it. Its Id of -1 is how EndPlacement tells a new
                // computer from a moved one.
                pc.Pos = new Vector3(0f, -1000f, 0f);
                ghost = BuildPcObject(pc, true);
                placeTarget = null;
                ghostData = pc;
            }
            else
            {
                // A computer without a root object returns here before placing is set, so
                // placement mode is never entered.
                if (moving.Root == null) return;
                // The original position, yaw and parent are saved so a cancel in EndPlacement can
                // put the computer back exactly.
                placeOrigPos = moving.Pos;
                placeOrigYaw = moving.Yaw;
                placeOrigParent = moving.Root.transform.parent;
                ghost = moving.Root;
                // The root is detached while keeping its world pose. SetPcPhysical(false) here is
                // undone by SetPcPhysical(true) on both the commit and the cancel path of
                // EndPlacement.
                ghost.transform.SetParent(null, true);
                SetPcPhysical(moving, false);
                // A moved computer keeps its current yaw and is not auto-turned toward the player.
                placeYaw = moving.Yaw;
                placeYawSet = true;
                ghostData = moving;
            }
            placing = true;
            // Clicks are ignored for 0.2 s so the click that opened the mode cannot place or
            // cancel at once.
            placeDelay = 0.2f;
            // The countdown of an earlier PcNotice is dropped so it does not carry over into
            // placement.
            noticeTimer = 0f;
            if (hintMain != null) { hintMain.text = ""; hintStatus.text = ""; hintStatus.gameObject.SetActive(false); }
            if (hintKeys != null) hintKeys.SetActive(true);
            if (hintCanvas != null) hintCanvas.SetActive(true);
            // A failure to push the placement state is only logged, and placement continues.
            // OnPlaceStateRemoved ends placement when that state goes away.
            if (placeState != null)
                try { placeState.PushToDefaultParent(); }
                catch (Exception e) { LoggerInstance.Warning("Placement state: " + e.Message); }
        }

        /// <summary>
        /// Runs when the placement state is removed from outside. FinishPlacement sets
        /// placeCommitted before it pops the state, so a commit made there is not turned into a
        /// cancel here.
        /// </summary>
        void OnPlaceStateRemoved()
        {
            if (placing) EndPlacement(placeCommitted);
        }

        void UpdatePlacement(float dt)
        {
            // If the ghost object was destroyed elsewhere, placement ends as a cancel.
            if (ghost == null) { EndPlacement(false); return; }
            if (placeDelay > 0f) placeDelay -= dt;
            PlayerCamera cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam == null) return;
            Transform ct = cam.transform;
            bool hitOk = false;
            RaycastHit hit = new RaycastHit();
            // The ray reaches 6 units on all layers and ignores triggers. RaycastAll returns hits
            // in no set order, so they are sorted to find the nearest one.
            RaycastHit[] all = Physics.RaycastAll(new Ray(ct.position, ct.forward), 6f, ~0, QueryTriggerInteraction.Ignore);
            Array.Sort(all, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in all)
            {
                // Hits on the ghost itself or on the player are skipped, so the first remaining
                // hit is the surface being aimed at.
                if (h.collider == null || IsPlayerOrGhost(h.collider)) continue;
                hit = h; hitOk = true; break;
            }
            float scroll = Input.mouseScrollDelta.y;
            // Each scroll step turns the ghost 15° in the scroll direction, however large the
            // delta, and R turns it 90°. The yaw is only wrapped to 0–360 in EndPlacement.
            if (Mathf.Abs(scroll) > 0.01f) { placeYaw += Mathf.Sign(scroll) * 15f; placeYawSet = true; }
            if (Input.GetKeyDown(KeyCode.R)) { placeYaw += 90f; placeYawSet = true; }

            placeValid = false;
            string problem;
            if (!hitOk)
            {
                problem = "Aim at the floor";
                ghost.SetActive(false);
            }
            else
            {
                Vector3 point = hit.point;
                // Until the player rotates, the ghost faces the camera, snapped to 15°. For
                // example, with the camera 1 unit along +x, to = (1,0,0), Atan2 gives 90°, and
                // 90/15 = 6 rounds to a yaw of 90. When the camera is within 0.1 units
                // horizontally, the last yaw is kept.
                if (!placeYawSet)
                {
                    Vector3 to = ct.position - point; to.y = 0f;
                    if (to.sqrMagnitude > 0.01f) placeYaw = Mathf.Round(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg / 15f) * 15f;
                }
                ghost.SetActive(true);
                ghost.transform.SetPositionAndRotation(point, Quaternion.Euler(0f, placeYaw, 0f));
                // A normal y below 0.8 means a slope steeper than about 36.9°. The checks run in
                // order, floor, then property, then free room, and the first failure supplies the
                // message.
                if (hit.normal.y < 0.8f) problem = "Aim at the floor";
                else if (PropertyAt(point) == null) problem = "Not your property";
                else if (Blocked(ghost.transform)) problem = "No room here";
                else { problem = "Place here"; placeValid = true; }
            }
            // Every mesh is tinted green-ish when the spot is valid and red when it is not.
            Tint(ghost, placeValid ? new Color(0.55f, 1f, ScrW, 1f) : new Color(1f, 0.45f, 0.45f, 1f));

            if (hintMain != null) { hintMain.text = Lang.T(problem); hintMain.color = placeValid ? new Color(0.36f, 1f, 0.54f) : new Color(1f, 0.35f, 0.35f); }
            // The Place key row fades to 40% while placing is not allowed.
            if (hintPlaceKey != null) hintPlaceKey.alpha = placeValid ? 1f : 0.4f;
            // The delay blocks only clicks. Positioning, tint and hint text still update during
            // it.
            if (placeDelay > 0f) return;
            // A right click cancels. A left click commits only on a valid spot.
            if (Input.GetMouseButtonDown(1)) FinishPlacement(false);
            else if (Input.GetMouseButtonDown(0) && placeValid) FinishPlacement(true);
        }

        /// <summary>
        /// Counts a collider as the player or the ghost when it belongs to the ghost hierarchy, has
        /// the game's Player component in its parents, or is a CharacterController.
        /// </summary>
        bool IsPlayerOrGhost(Collider c)
        {
            if (ghost != null && c.transform.IsChildOf(ghost.transform)) return true;
            // The Player type is looked up by name in the assembly of PlayerMovement and cached.
            // If the lookup fails, it stays null and is retried on each call.
            if (playerType == null)
                playerType = typeof(PlayerMovement).Assembly.GetType("Il2CppScheduleOne.PlayerScripts.Player");
            if (playerType != null && Compat.GetCompInParent(c, playerType) != null) return true;
            if (c is CharacterController) return true;
            return false;
        }

        bool Blocked(Transform t)
        {
            // box used for collision: flat (the base/panel for a 3D case, the whole unit for a flat one)
            Bounds b = kit.All;
            // The lower box leaves out the bottom 0.08 units so the floor it stands on does not
            // count. Its footprint is shrunk by 0.03 per side, with each half-extent at least
            // 0.05. Example: extents.x 0.3 and max.y 0.5 give half-extents 0.27 and 0.21, centred
            // at local y 0.29.
            float y0 = 0.08f;
            Vector3 fext = new Vector3(Mathf.Max(0.05f, b.extents.x - 0.03f), Mathf.Max(0.05f, (b.max.y - y0) * 0.5f), Mathf.Max(0.05f, b.extents.z - 0.03f));
            Vector3 fc = t.TransformPoint(new Vector3(b.center.x, y0 + fext.y, b.center.z));
            Collider[] flat = Physics.OverlapBox(fc, fext, t.rotation, ~0, QueryTriggerInteraction.Ignore);
            // wb is the world-space box around the rotated footprint at full width. It is built
            // from 8 corners, where bits 0, 1 and 2 of i pick the sign of x, y and z.
            Vector3 allext = new Vector3(b.extents.x, fext.y, b.extents.z);
            Bounds wb = new Bounds(fc, Vector3.zero);
            for (int i = 0; i < 8; i++)
                wb.Encapsulate(fc + t.rotation * Vector3.Scale(allext, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));

            // A 3D case adds a second box from CaseLocalBox, shrunk by 0.02 per side and starting
            // 0.05 above its bottom. Its hits are appended, and wb grows to cover it too.
            if (kit.Case3D)
            {
                Bounds cb = CaseLocalBox;
                Vector3 ext = new Vector3(cb.extents.x - 0.02f, (cb.size.y - 0.05f) * 0.5f, cb.extents.z - 0.02f);
                Vector3 c = t.TransformPoint(new Vector3(cb.center.x, cb.min.y + 0.05f + ext.y, cb.center.z));
                Collider[] hits2 = Physics.OverlapBox(c, ext, t.rotation, ~0, QueryTriggerInteraction.Ignore);
                var all = new Collider[flat.Length + hits2.Length];
                flat.CopyTo(all, 0); hits2.CopyTo(all, flat.Length);
                flat = all;
                for (int i = 0; i < 8; i++)
                    wb.Encapsulate(c + t.rotation * Vector3.Scale(ext, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
            }

            // Any other collider blocks the spot. The only exception is a non-convex MeshCollider
            // whose bounds contain all of wb, because such a collider encloses the spot rather
            // than sits in it.
            foreach (Collider col in flat)
            {
                if (col == null || IsPlayerOrGhost(col)) continue;
                MeshCollider mc = Compat.As<MeshCollider>(col);
                if (mc != null && !mc.convex && col.bounds.Contains(wb.min) && col.bounds.Contains(wb.max)) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// One shared property block is reused. Both _BaseColor and _Color are set so shaders using
        /// either name pick up the tint, and the materials themselves are left unchanged.
        /// </summary>
        void Tint(GameObject g, Color c)
        {
            if (tintBlock == null) tintBlock = new MaterialPropertyBlock();
            tintBlock.Clear();
            tintBlock.SetColor("_BaseColor", c);
            tintBlock.SetColor("_Color", c);
            foreach (MeshRenderer r in g.GetComponentsInChildren<MeshRenderer>(true)) r.SetPropertyBlock(tintBlock);
        }

        /// <summary>
        /// A null property block removes the tint override from every renderer, inactive ones
        /// included.
        /// </summary>
        static void ClearTint(GameObject g)
        {
            foreach (MeshRenderer r in g.GetComponentsInChildren<MeshRenderer>(true)) r.SetPropertyBlock(null);
        }

        /// <summary>
        /// placeCommitted is set first because popping the state can call OnPlaceStateRemoved,
        /// which ends placement with that flag. Errors from the state are swallowed. The placing
        /// check skips a second EndPlacement if the pop already ended it.
        /// </summary>
        void FinishPlacement(bool commit)
        {
            placeCommitted = commit;
            if (placeState != null)
                try { if (placeState.IsActive) placeState.PopFromDefaultParent(); else placeState.RemoveFromDefaultParent(); }
                catch { }
            if (placing) EndPlacement(commit);
        }

        void EndPlacement(bool commit)
        {
            if (!placing) return;
            placing = false;
            // The end time is taken in real time, so it is unaffected by the game time scale.
            placeEndedAt = Time.realtimeSinceStartup;
            if (hintCanvas != null) hintCanvas.SetActive(false);
            PcData pc = ghostData;
            ghostData = null;
            // With no ghost or no data there is nothing to commit or restore, so only the ghost
            // field is cleared.
            if (ghost == null || pc == null) { ghost = null; return; }

            if (commit && ghost.activeSelf)
            {
                ClearTint(ghost);
                pc.Pos = ghost.transform.position;
                // The yaw is wrapped into 0–360, so 450 becomes 90 and -15 becomes 345.
                pc.Yaw = Mathf.Repeat(placeYaw, 360f);
                // A preview with a negative id becomes a real computer here: it gets the next id
                // and a name, and it joins Pcs.
                if (pc.Id < 0)
                {
                    pc.Id = pcNextId++;
                    ghost.name = "CryptoTrader_PC_" + pc.Id;
                    Pcs.Add(pc);
                    // Its screen was built for the preview's id -1, so it is built again to show the new host name.
                    if (pc.Screen != null) RebuildPcScreen(pc);
                    // An item is taken from the inventory only when placing from a box. Each id in
                    // StockSet is added to the case storage once.
                    if (placeFromBox) InvTake(PcItemId);
                    foreach (string idn in StockSet) BoxAdd(idn, 1);
                    pc.Rig = NewRig();
                    Transform model = ghost.transform.Find("Model");
                    if (model != null)
                    {
                        Transform old = model.Find(CasePreviewName);
                        // The preview case is deactivated before Destroy because Destroy takes
                        // effect only at the end of the frame.
                        if (old != null) { old.gameObject.SetActive(false); UnityEngine.Object.Destroy(old.gameObject); }
                    }
                    // A 3D case is built only if none exists yet. A failure is logged, and the
                    // placement still completes.
                    if (kit.Case3D && pc.Case == null && model != null)
                        try { BuildCase3D(pc, model); } catch (Exception e) { LoggerInstance.Warning("3D case: " + e.Message); }
                }
                SetPcPhysical(pc, true);
                AttachToProperty(pc);
                // A rig with no board part known to Hardware counts as an empty case, and the
                // notice tells the player to build it.
                if (Hardware.Get(RigOf(pc).Board) == null)
                    PcNotice("Empty case placed", "Press E on the case to build it - the stock parts are in its storage");
                else
                    PcNotice("Computer placed", "Save the game to keep it");
                LoggerInstance.Msg("Mining computer " + pc.Id + " placed at " + VecText(pc.Pos) + " yaw " + pc.Yaw.ToString("0", Inv) + ".");
            }
            else if (pc.Id < 0)
            {
                // A cancelled new computer was never added to Pcs, so only its object needs
                // destroying.
                UnityEngine.Object.Destroy(ghost);
            }
            else
            {
                // A cancelled move restores the saved position, yaw, parent and physics. The ghost
                // is reactivated because it may have been hidden while the aim missed.
                ClearTint(ghost);
                ghost.SetActive(true);
                pc.Pos = placeOrigPos;
                pc.Yaw = placeOrigYaw;
                ghost.transform.SetParent(placeOrigParent, true);
                ghost.transform.SetPositionAndRotation(pc.Pos, Quaternion.Euler(0f, pc.Yaw, 0f));
                SetPcPhysical(pc, true);
            }
            // Every path after the early return clears both references, so the next BeginPlacement
            // starts clean.
            ghost = null;
            placeTarget = null;
        }

        internal void PcNotice(string main, string sub)
        {
            // Notices reuse the placement hint canvas: key rows are hidden, the main line turns
            // white and the second line shows only when sub is not empty. noticeTimer gets 2.8 s,
            // and BeginPlacement sets it back to zero.
            EnsureHint();
            if (hintCanvas == null) return;
            hintMain.text = Lang.T(main);
            hintMain.color = Color.white;
            hintStatus.text = Lang.T(sub ?? "");
            hintStatus.gameObject.SetActive(!string.IsNullOrEmpty(sub));
            if (hintKeys != null) hintKeys.SetActive(false);
            hintCanvas.SetActive(true);
            noticeTimer = 2.8f;
        }

        Text HintText(Transform parent, string s, int size, Color col, bool bold, bool shadow)
        {
            // Makes a single-line, left-aligned label that overflows freely, so layout groups size
            // themselves to it. Rich text and raycasts are off, so it never catches clicks. The
            // optional shadow sits 1 px right and 1.5 px down.
            var go = Compat.UiGO("T");
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<Text>();
            t.font = uiFont; t.fontSize = size;
            t.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            t.color = col;
            t.alignment = TextAnchor.MiddleLeft;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.supportRichText = false;
            t.raycastTarget = false;
            t.text = Lang.T(s);
            if (shadow)
            {
                var sh = go.AddComponent<Shadow>();
                sh.effectColor = new Color(0f, 0f, 0f, 0.85f);
                sh.effectDistance = new Vector2(1f, -1.5f);
            }
            return t;
        }

        static T Fit<T>(GameObject g, float spacing, TextAnchor align, RectOffset pad) where T : HorizontalOrVerticalLayoutGroup
        {
            // Children are sized to their preferred size without stretching, and the
            // ContentSizeFitter shrinks the object to its content, so panels grow with their text.
            var lg = g.AddComponent<T>();
            lg.spacing = spacing;
            lg.childAlignment = align;
            lg.padding = pad;
            lg.childControlWidth = true; lg.childControlHeight = true;
            lg.childForceExpandWidth = false; lg.childForceExpandHeight = false;
            var csf = g.AddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return lg;
        }

        GameObject HintKeyRow(Transform parent, string key, string label)
        {
            // Builds a right-aligned row with a key cap followed by its label.
            GameObject row = Compat.UiGO("Key " + key);
            row.transform.SetParent(parent, false);
            Fit<HorizontalLayoutGroup>(row, 9f, TextAnchor.MiddleRight, new RectOffset(0, 0, 0, 0));
            GameObject cap = Compat.UiGO("Cap");
            cap.transform.SetParent(row.transform, false);
            var im = cap.AddComponent<Image>();
            im.color = new Color(0.157f, 0.157f, 0.173f, 0.92f);
            im.raycastTarget = false;
            im.sprite = roundSprite;
            im.type = Image.Type.Sliced;
            im.pixelsPerUnitMultiplier = 2.5f;
            Fit<HorizontalLayoutGroup>(cap, 0f, TextAnchor.MiddleCenter, new RectOffset(8, 8, 0, 0));
            // The cap's own fitter is removed because the row's layout group sizes it. The
            // 30-pixel minimums keep one-letter caps square, while longer key names widen with 8
            // px of padding.
            UnityEngine.Object.Destroy(cap.GetComponent<ContentSizeFitter>());
            var le = cap.AddComponent<LayoutElement>();
            le.minWidth = 30f; le.minHeight = 30f; le.preferredHeight = 30f;
            Text k = HintText(cap.transform, key, 16, Color.white, true, false);
            k.alignment = TextAnchor.MiddleCenter;
            HintText(row.transform, label, 19, Color.white, true, true);
            return row;
        }

        void RebuildPcScreens()
        {
            // Every computer screen except the one in use is rebuilt.
            foreach (PcData p in pcs)
            {
                // The screen of the computer in use is left alone.
                if (p == null || p == usingPc || p.Screen == null) continue;
                RebuildPcScreen(p);
            }
        }

        void RebuildPcScreen(PcData p)
        {
            // Cached refresh and animation delegates are cleared because they point at the
            // destroyed UI.
            Transform par = p.Screen.transform.parent;
            // The old parent is kept so the new screen is built in the same place. WinApp -1 marks
            // no open window, which is the value ReopenApp checks for.
            UnityEngine.Object.Destroy(p.Screen.gameObject);
            p.Screen = null; p.DeskRefresh = null; p.WinRefresh = null; p.AppAnim = null; p.DeskAnim = null; p.WinApp = -1;
            BuildPcScreen(p, par);
            SetPcScreenMode(p, false);
        }

        void ResetHintTexts()
        {
            // Destroying the canvas makes EnsureHint build it again with freshly translated texts.
            // This is skipped during placement, which still uses the hint fields.
            if (placing || hintCanvas == null) return;
            UnityEngine.Object.Destroy(hintCanvas);
            hintCanvas = null;
        }

        void EnsureHint()
        {
            if (hintCanvas != null) return;
            EnsureUiBasics();
            hintCanvas = Compat.UiGO("CryptoTrader_PlaceHint");
            // The canvas is built once and survives scene loads. The scaler matches height fully
            // against 1080p, so sizes follow the screen height.
            UnityEngine.Object.DontDestroyOnLoad(hintCanvas);
            var cv = hintCanvas.AddComponent<Canvas>();
            cv.renderMode = RenderMode.ScreenSpaceOverlay;
            cv.sortingOrder = Pts1H;
            var cs = hintCanvas.AddComponent<CanvasScaler>();
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1920f, 1080f);
            cs.matchWidthOrHeight = 1f;
            RectTransform root = Compat.RT(hintCanvas.transform);

            GameObject tag = Compat.UiGO("Tag");
            tag.transform.SetParent(root, false);
            RectTransform tr = Compat.RT(tag.transform);
            // The text tag is anchored at the screen centre with a left pivot and a 20-unit
            // offset, so it sits just right of the crosshair.
            tr.anchorMin = tr.anchorMax = new Vector2(0.5f, 0.5f);
            tr.pivot = new Vector2(0f, 0.5f);
            tr.anchoredPosition = new Vector2(20f, 0f);
            var tim = tag.AddComponent<Image>();
            tim.color = new Color(0.03f, 0.03f, 0.04f, 0.82f);
            tim.raycastTarget = false;
            tim.sprite = roundSprite;
            tim.type = Image.Type.Sliced;
            tim.pixelsPerUnitMultiplier = 2.5f;
            Fit<VerticalLayoutGroup>(tag, 1f, TextAnchor.MiddleLeft, new RectOffset(SlotBoard, SlotBoard, 5, 6));
            hintMain = HintText(tag.transform, "", 16, Color.white, true, false);
            hintStatus = HintText(tag.transform, "", SlotFan0, new Color(DeskD, DeskD, 0.76f), false, false);

            hintKeys = Compat.UiGO("Keys");
            hintKeys.transform.SetParent(root, false);
            RectTransform kr = Compat.RT(hintKeys.transform);
            // Key rows stack in the bottom-right corner, 26 units in from the edge and 60 up.
            kr.anchorMin = kr.anchorMax = new Vector2(1f, 0f);
            kr.pivot = new Vector2(1f, 0f);
            kr.anchoredPosition = new Vector2(-26f, 60f);
            Fit<VerticalLayoutGroup>(hintKeys, 10f, TextAnchor.LowerRight, new RectOffset(0, 0, 0, 0));
            // The Place row gets a CanvasGroup so UpdatePlacement can fade it when placing is not
            // allowed.
            hintPlaceKey = HintKeyRow(hintKeys.transform, "LMB", "Place").AddComponent<CanvasGroup>();
            HintKeyRow(hintKeys.transform, "R", "Rotate");
            HintKeyRow(hintKeys.transform, "Esc", "Cancel");
            hintCanvas.SetActive(false);
        }

        // The mini screen gets the same UI scale as the big monitor.
        void PcUi(Action build)
        {
            // The globals are scaled from the screen height in kit.ScrSize.y, or 900 without a
            // kit, and restored in finally even if build throws. With 900: U = 12.5, cornerMult ≈
            // 0.794 and borderW ≈ 2.14.
            float prevU = U, prevC = cornerMult, prevB = borderW;
            float refPx = Mathf.Max(1f, kit != null ? kit.ScrSize.y : 900f);
            U = refPx / 72f;
            cornerMult = 10f / Mathf.Max(1f, refPx * 0.014f);
            borderW = Mathf.Max(1f, refPx / 420f);
            try { build(); }
            finally { U = prevU; cornerMult = prevC; borderW = prevB; }
        }

        // Numbers that don't fit shrink instead of jumping to the next size (money, hashrate, watts)
        static void LetTextShrink(Transform root)
        {
            if (root == null) return;
            foreach (Text t in root.GetComponentsInChildren<Text>(true))
            {
                // Best fit can only shrink from the current size, down to a quarter of it but
                // never below 5: size 24 allows 6–24 and size 16 allows 5–16. Wrap and truncate
                // keep the text inside its rect so best fit can take effect.
                t.resizeTextForBestFit = true;
                t.resizeTextMaxSize = t.fontSize;
                t.resizeTextMinSize = Mathf.Max(5, t.fontSize / 4);
                t.horizontalOverflow = HorizontalWrapMode.Wrap;
                t.verticalOverflow = VerticalWrapMode.Truncate;
            }
        }

        void ReopenApp(PcData pc, string msg = "")
        {
            // Only a window that was open, with WinApp 0 or more, is reopened. The rig is then
            // re-evaluated and its visual refreshed.
            int was = pc.WinApp;
            if (was >= 0) OpenPcWindow(pc, was);
            PcMessage(pc, msg);
            EvaluateRig(RigOf(pc), false);
            RefreshRigVisual(pc);
        }

        Image PartIcon(Transform parent, float x0, float y0, float x1, float y1, PartDef d)
        {
            var badge = NewImage("IconBg", parent, x0, y0, x1, y1, new Color(d.Accent.r * SewerChance, d.Accent.g * SewerChance, d.Accent.b * SewerChance, 0.9f), true);
            // The part icon sits inset 8% on each side of its accent-coloured badge.
            return NewIcon("Icon", badge.transform, 0.08f, 0.08f, 0.92f, 0.92f, Hardware.Icon(d), Color.white);
        }

        Image CoinChip(Transform parent, float x0, float y0, float x1, float y1, Coin c)
        {
            Image icon = NewIcon("Coin", parent, x0, y0, x1, y1, Gfx.Circle, c.Accent);
            // The coin's first symbol letter is drawn centred on a circle in the coin's accent
            // colour.
            NewText("L", icon.transform, 0f, 0f, 1f, 1f, c.Symbol.Substring(0, 1), 2f, Color.white, TextAnchor.MiddleCenter, true);
            return icon;
        }

        static string Money(float v)
        {
            // Amounts of 1000 or more in magnitude drop their decimals: 1234.5 gives "$1,235", and
            // 12.3 gives "$12.30".
            string format = Mathf.Abs(v) >= 1000f ? "N0" : "N2";
            return "$" + v.ToString(format, Inv);
        }

        static float PsuWatts(RigState r)
        {
            PartDef p = Hardware.Get(r.Psu);
            // A missing or unknown power supply counts as 0 W.
            return p != null ? p.Watts : 0f;
        }

        // One line: why the case is not running (the status word on the case itself)
        static string CaseProblem(RigState r)
        {
            // The checks run in a fixed order, so the first missing part is reported. The last
            // line is the fallback when nothing specific is found.
            if (Hardware.Get(r.Cpu) == null) return "no processor";
            if (Hardware.Get(r.Psu) == null) return "no power supply";
            if (!HasRam(r)) return "no memory";
            if (r.CaseLoad > PsuWatts(r)) return "power supply too weak";
            if (r.Cooldown) return "too hot, cooling down";
            return "case parts are off";
        }

        // What the current loadout would earn and cost if it were running
        void EvaluatePotential(RigState r, out float usd, out float cost)
        {
            // Income adds up each case part and each known ASIC. Cost is kW × 24 h × 0.55, so 500
            // W costs 0.5 × 24 × 0.55 = 6.6 per day.
            usd = 0f;
            foreach (PartDef part in CaseParts(r)) usd += PartUsdPerDay(r, part);
            foreach (string id in r.Asic) { PartDef a = Hardware.Get(id); if (a != null) usd += PartUsdPerDay(r, a); }
            cost = PotentialWatts(r) / 1000f * 24f * 0.55f;
        }

        // Power that would be drawn at the wall if the case could run this loadout
        static float PotentialWatts(RigState r)
        {
            // Case parts plus BaseSystemWatts are divided by the PSU efficiency, which is floored
            // at 0.5, or 1 with no PSU. ASICs are added after that division. For example, 400 W at
            // 0.8 gives 500, and a 1000 W ASIC makes 1500.
            float load = BaseSystemWatts;
            foreach (PartDef p in CaseParts(r)) load += p.Watts;
            PartDef psu = Hardware.Get(r.Psu);
            float wall = load / (psu != null ? Mathf.Max(0.5f, psu.Efficiency) : 1f);
            foreach (string id in r.Asic) { PartDef a = Hardware.Get(id); if (a != null) wall += a.Watts; }
            return wall;
        }

        Image HwRow(string name, Transform parent, float x0, float y0, float x1, float y1, bool selected, Action onClick)
        {
            Image row = NewImage(name, parent, x0, y0, x1, y1, selected ? hwSel : rowBg, true);
            // Raycasts are turned on so the added Button receives clicks.
            row.raycastTarget = true;
            var btn = row.gameObject.AddComponent<Button>();
            Style(btn, row, 1f);
            Wire(btn, onClick);
            return row;
        }

        void HwMeter(Transform parent, float y0, float y1, string label, out Image fill, out Text value)
        {
            NewText(label, parent, 0.03f, y0, 0.21f, y1, label, 1.8f, cDim, TextAnchor.MiddleLeft, true);
            // The label takes 3–21% of the width. The track, which runs up to 46%, is inset
            // vertically by 30% of the row height on each side. The value is right-aligned in
            // 48–97%.
            float pad = (y1 - y0) * 0.3f;
            Image track = NewImage("Bar", parent, BoxGlow, y0 + pad, 0.46f, y1 - pad, new Color(1f, 1f, 1f, 0.08f), true);
            fill = NewImage("Fill", track.transform, 0f, 0f, 0.5f, 1f, cUp, true);
            value = NewText("Val", parent, 0.48f, y0, 0.97f, y1, "", 1.8f, cText, TextAnchor.MiddleRight, true);
        }

        static void SetMeter(Image fill, float frac, Color c)
        {
            if (fill == null) return;
            RectTransform r = fill.rectTransform;
            // Only the right anchor moves. The clamp keeps a sliver visible at zero and stops
            // overfull values from spilling past the track.
            r.anchorMax = new Vector2(Mathf.Clamp(frac, 0.04f, 1f), r.anchorMax.y);
            fill.color = c;
        }

        // tier as stars (0 = a generic part)
        void TierStars(Transform parent, float x0, float y0, float x1, float y1, int tier)
        {
            // Tier 0 or below shows STOCK across the full height. Otherwise five equal star cells
            // are drawn, and the first tier of them are gold.
            if (tier <= 0) { NewText("Stock", parent, x0, 0f, x1, 1f, "STOCK", 1.8f, cDim, TextAnchor.MiddleRight, true); return; }
            float step = (x1 - x0) / 5f;
            for (int i = 0; i < 5; i++)
                NewIcon("Star" + i, parent, x0 + i * step, y0, x0 + (i + 1) * step, y1, Gfx.Star, i < tier ? cGold : hwOff);
        }

        static string SlotShort(int slot)
        {
            // Slots 0–3 map to GPU 1–4, slot 4 to CPU, 5–6 to ASIC 1–2, 7 to PSU and 8 to COOLER,
            // and slots from 9 up to before SlotBoard to RAM 1 onward (slot 9 gives "RAM 1"). Any
            // slot not matched below is a fan.
            if (slot < 4) return "GPU " + (slot + 1);
            if (slot == 4) return "CPU";
            if (slot < 7) return "ASIC " + (slot - 4);
            if (slot == 7) return "PSU";
            if (slot == 8) return "COOLER";
            if (slot < SlotBoard) return "RAM " + (slot - 8);
            if (slot == SlotBoard) return "BOARD";
            if (slot == SlotSsd) return "SSD";
            if (slot == SlotHdd) return "HDD";
            return "FAN";
        }

        static string KindShort(PartKind k)
        {
            switch (k)
            {
                case PartKind.GPU: return "GPU";
                case PartKind.CPU: return "CPU";
                case PartKind.ASIC: return "ASIC";
                case PartKind.PSU: return "PSU";
                case PartKind.Cooler: return "Cooler";
                case PartKind.RAM: return "RAM";
                case PartKind.Board: return "Board";
                case PartKind.SSD: return "SSD";
                case PartKind.HDD: return "HDD";
                case PartKind.Fan: return "Fan";
            }
            // A kind not listed gives an empty string.
            return "";
        }

        static string Stars(int tier)
        {
            if (tier <= 0) return "stock";
            // Tiers 1–5 give five characters, for example tier 3 gives "***..".
            return new string('*', tier) + new string('.', 5 - tier);
        }

    }
}
