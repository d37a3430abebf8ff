using System;
using System.Collections;
using System.Globalization;
using System.Text;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Avatar = Il2CppScheduleOne.AvatarFramework.Avatar;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ===================== Byte's look =====================

        // The DefaultSupplierLook format: "Slot=Option/Colour;" for every slot, then skin and build.
        internal string SupLookString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < SupSlots.Length; i++)
                sb.Append(SupSlots[i]).Append('=').Append(SupOptions[i][SupPick[i]]).Append('/').Append(SupColorNames[SupColor[i]]).Append(';');
            return sb.Append("Skin=").Append(SupSkinNames[SupSkin]).Append(";Build=").Append(SupWeight.ToString("0.##", Inv)).ToString();
        }

        // Reads that format back; unknown slots, options and colours leave what was there.
        internal void SupLoadLookString(string look)
        {
            if (string.IsNullOrEmpty(look)) return;
            foreach (string part in look.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim(), val = part.Substring(eq + 1).Trim();
                float w;
                if (key == "Skin") { int k = Array.IndexOf(SupSkinNames, val); if (k >= 0) SupSkin = k; continue; }
                if (key == "Build") { if (float.TryParse(val, NumberStyles.Float, Inv, out w)) SupWeight = Mathf.Clamp01(w); continue; }
                int slot = Array.IndexOf(SupSlots, key);
                if (slot < 0) continue;
                int slash = val.LastIndexOf('/');
                int opt = Array.IndexOf(SupOptions[slot], slash >= 0 ? val.Substring(0, slash) : val);
                if (opt >= 0) SupPick[slot] = opt;
                int col = slash >= 0 ? Array.IndexOf(SupColorNames, val.Substring(slash + 1)) : -1;
                if (col >= 0) SupColor[slot] = col;
            }
        }

        // ===================== Byte's body =====================

        // Keeps the copied body shown: with its NPC gone nothing else wakes it when the game hides it.
        void KeepAwake(Avatar av, GameObject body, bool log)
        {
            if (body == null) return;
            bool woke = !body.activeSelf;
            if (woke) body.SetActive(true);
            if (av != null)
            {
                if (!av.enabled) { av.enabled = true; woke = true; }
                av.SetVisible(true);
            }
            if (woke && log) LoggerInstance.Msg("Supplier: woke the body up.");
        }

        // The copy comes with what made it the NPC it was copied from: that NPC's scripts, its
        // interaction and whatever it wore. They go, so only the body dressed below is left.
        void RemoveLeftovers(GameObject go, Avatar av, StringBuilder log)
        {
            int n = 0;
            foreach (var c in go.GetComponentsInChildren<Il2CppScheduleOne.NPCs.NPC>(true)) { UnityEngine.Object.Destroy(c); n++; }
            foreach (var c in go.GetComponentsInChildren<Il2CppScheduleOne.Interaction.InteractableObject>(true)) { UnityEngine.Object.Destroy(c); n++; }
            foreach (var c in go.GetComponentsInChildren<Il2CppScheduleOne.AvatarFramework.Accessory>(true)) { UnityEngine.Object.Destroy(c.gameObject); n++; }
            foreach (var c in go.GetComponentsInChildren<Il2CppScheduleOne.Core.Avatar.AvatarObject>(true)) { UnityEngine.Object.Destroy(c.gameObject); n++; }
            if (av == null) log.Append("The copy has no avatar.\n");
            log.Append("Removed ").Append(n).Append(" leftover").Append(n == 1 ? "" : "s").Append(" of the original.\n");
        }

        // Puts Byte's look on the avatar: one appearance layer per worn slot ("Jacket=Open Vest/Black"),
        // then his skin and build, in the look string's own terms.
        void DressSupplier(Avatar av, StringBuilder log)
        {
            if (av == null || av.Appearance == null) { log.Append("Not dressed: no appearance.\n"); return; }
            var layers = av.Appearance.Layers;
            layers.Clear();
            foreach (string part in SupLookString().Split(';'))
                if (!part.Contains("=None/")) layers.Add(part);
            log.Append("Dressed in ").Append(layers.Count - 2).Append(" pieces, skin ").Append(SupSkinNames[SupSkin])
               .Append(", build ").Append(SupWeight.ToString("0.##", Inv)).Append(".\n");
        }

        // Bare feet inside a full-body suit poke through its legs, so with a suit and no shoes the
        // topmost foot bones are made smaller.
        void ShrinkFeet(Avatar av, StringBuilder log)
        {
            if (av == null) return;
            if (SupOptions[FullBodySlot][SupPick[FullBodySlot]] == "None" || SupOptions[ShoesSlot][SupPick[ShoesSlot]] != "None")
            { log.Append("Feet as they are.\n"); return; }
            int n = 0;
            foreach (Transform t in av.GetComponentsInChildren<Transform>(true))
                if (IsFoot(t) && (t.parent == null || !IsFoot(t.parent))) { t.localScale = t.localScale * 0.8f; n++; }
            log.Append("Feet shrunk (").Append(n).Append(" bones).\n");
        }

        static bool IsFoot(Transform t) { return t.name.IndexOf("foot", StringComparison.OrdinalIgnoreCase) >= 0; }

        // ===================== Byte's portrait =====================

        const int PhotoLayer = 31;   // nothing else draws on it, so only Byte is in the picture

        internal event Action SupplierPhotoChanged;
        internal bool HasSupplierPhoto { get { return supplierPhoto != null; } }

        internal Sprite SupplierPicture()
        {
            if (supplierPhoto != null) return supplierPhoto;
            return supplierPortrait != null ? supplierPortrait : null;
        }

        // A photo is taken when there is none, the look changed, or force. A look whose photo came
        // out empty is tried again only when forced.
        internal void EnsureSupplierPhoto(bool force)
        {
            string key = SupLookString();
            if (supplierPhotoBusy) return;
            if (!force && (supplierPhoto != null ? photoKeyInUse == key : photoCheckedKey == key)) return;
            supplierPhotoBusy = true;
            MelonCoroutines.Start(SupplierPhotoRoutine(key));
        }

        IEnumerator SupplierPhotoRoutine(string key)
        {
            GameObject body = null, rig = null;
            try { body = PhotoSetup(out rig); }
            catch (Exception e) { LoggerInstance.Warning("Byte's photo: " + e.Message); }
            // Two frames let the dressed clone settle before the shot.
            if (body != null) { yield return null; yield return null; }
            Texture2D pic = null;
            try { if (body != null && rig != null) pic = PhotoShoot(rig.GetComponent<Camera>()); }
            catch (Exception e) { LoggerInstance.Warning("Byte's photo: " + e.Message); }
            if (body != null) UnityEngine.Object.Destroy(body);
            if (rig != null) UnityEngine.Object.Destroy(rig);
            supplierPhotoBusy = false;
            // Nobody to copy yet (no world loaded): ByteUpdate asks again later.
            if (body == null) yield break;
            photoCheckedKey = key;
            if (pic == null || IsEmptyPhoto(pic))
            {
                if (pic != null) UnityEngine.Object.Destroy(pic);
                LoggerInstance.Msg("Byte's photo came out empty; keeping the fallback picture.");
                yield break;
            }
            if (supplierPhoto != null) UnityEngine.Object.Destroy(supplierPhoto.texture);
            supplierPhoto = Sprite.Create(pic, new Rect(0f, 0f, pic.width, pic.height), new Vector2(0.5f, 0.5f), 100f);
            photoKeyInUse = key;
            if (SupplierPhotoChanged != null) SupplierPhotoChanged();
        }

        // A dressed clone far above the map, and a camera with two lights in front of his face.
        GameObject PhotoSetup(out GameObject rig)
        {
            rig = null;
            GameObject body = BuildSupplierBody(PhotoSpot, 180f + PhotoYaw, new StringBuilder());
            if (body == null) return null;
            body.name = "CryptoTrader_SupplierPhoto";
            KeepAwake(body.GetComponent<Avatar>(), body, false);
            foreach (Transform t in body.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = PhotoLayer;
            Vector3 face = PhotoSpot + Vector3.up * 1.6f;
            rig = new GameObject("CryptoTrader_PhotoCam");
            rig.transform.position = face + Vector3.back * PhotoDistance + Vector3.up * PhotoLift;
            rig.transform.rotation = Quaternion.LookRotation(face - rig.transform.position);
            Camera cam = rig.AddComponent<Camera>();
            cam.enabled = false;                                   // renders only when asked
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(1f, 0f, 1f, 0f);       // the magenta key Downsample leaves out
            cam.fieldOfView = PhotoFov;
            cam.nearClipPlane = 0.05f;
            cam.cullingMask = 1 << PhotoLayer;
            cam.targetTexture = new RenderTexture(PhotoRender, PhotoRender, 24);
            AddPhotoLight(rig.transform, new Vector3(0.4f, 0.3f, 0f), PhotoLight, PhotoLayer);
            AddPhotoLight(rig.transform, new Vector3(-0.5f, 0.6f, 0.4f), PhotoLight * 0.5f, PhotoLayer);
            return body;
        }

        static Texture2D PhotoShoot(Camera cam)
        {
            RenderTexture rt = cam.targetTexture, was = RenderTexture.active;
            cam.Render();
            RenderTexture.active = rt;
            var shot = new Texture2D(PhotoRender, PhotoRender, TextureFormat.RGBA32, false);
            shot.ReadPixels(new Rect(0f, 0f, PhotoRender, PhotoRender), 0, 0);
            shot.Apply();
            RenderTexture.active = was;
            cam.targetTexture = null;
            rt.Release();
            UnityEngine.Object.Destroy(rt);
            Texture2D pic = Downsample(shot, PhotoSize);
            UnityEngine.Object.Destroy(shot);
            return pic;
        }

        // ===================== Byte's chat and meetings =====================

        // "Ok, what have you got?" is offered while Byte can chat (nothing still queued).
        bool byteActive { get { return ByteCanChat(null); } }

        void ByteReplyChosen()
        {
            ByteLog(true, "Ok, what have you got?", true);
            MeetRequest();
        }

        // After "I need parts.": the crate is where the meeting is.
        void SupplierCrateSpot() { MeetTellSpot(null); }

        // "Where are you?": there already or on the way, then where and until when.
        void MeetWhereReply()
        {
            MeetTellSpot(meetByteHere
                ? Pick("i'm here. hurry up.", "already here. waiting on you.", "here. look for the guy with the chain.", "standing right where i said. move.")
                : Pick("on my way.", "almost there. relax.", "give me a minute.", "close. don't wander off."));
        }

        // The meeting in its own terms: the area, the time and a notice (MeetUpdate keeps the marker).
        void MeetTellSpot(string first)
        {
            string where = AreaName(MeetSpots[meetSpot].Pos);
            if (first != null) ByteSay(first, 1.5f, false);
            ByteSay(Pick("meet me in " + where + ".", where + ". you'll find me."), 2f, false);
            ByteSay(meetStart > totalGameMin ? "be there by " + MeetClock(meetStart) + ". i leave at " + MeetClock(meetEnd) + "."
                                             : "i'm there till " + MeetClock(meetEnd) + ". after that i'm gone.", 2f, true);
            ByteThen(() =>
            {
                if (meetStage != 1) return;
                try
                {
                    Singleton<NotificationsManager>.Instance.SendNotification(Lang.T("Meet Byte"),
                        Lang.T(meetByteHere ? "Byte is waiting until " + MeetClock(meetEnd) : "Be there before " + MeetClock(meetEnd)),
                        SupplierPicture() ?? iconSprite, 6f, true);
                }
                catch (Exception e) { LoggerInstance.Warning("Meeting notice: " + e.Message); }
            });
        }

        // ===================== The computer's wallet app =====================

        void SendWalletAll(PcData pc) { ReopenApp(pc, SendAllMined()); }

        // ===================== The build panel =====================

        // Parts that go in the back room of the case.
        static readonly Predicate<PartDef> BackRoomPart = d => d.Kind == PartKind.PSU || d.Kind == PartKind.HDD;

        // Shows that step's parts; the current step's own entry goes back to following the build.
        void OnBuildStepClick(int step)
        {
            if (buildPc == null) return;
            buildStepSel = step == CurrentStep(RigOf(buildPc)) ? -1 : step;
            buildPage = 0;
            BuildRebuild();
        }

        void OnPartDown(string id)
        {
            if (buildPc == null) return;
            buildSel = id;
            BeginDrag(id);
            if (!dragging) BuildRebuild();
        }

        void OnPartEnter(string id, float top)
        {
            buildHover = id;
            ShowBuildCard(id, top);
        }

        void OnPartExit(string id)
        {
            if (buildHover == id) buildHover = null;
            if (buildCard != null) buildCard.gameObject.SetActive(false);
        }

        void OnBuildPage(int delta)
        {
            buildPage += delta;
            BuildRebuild();
        }

        void OnTurnCase() { TurnCase(!backView); }

        void OnPowerToggle(RigState r)
        {
            if (buildPc == null) return;
            r.On = !r.On;
            EvaluateRig(r, false);
            RefreshRigVisual(buildPc);
            // A rig switched on that cannot run says why, as an error line.
            if (r.On && r.Status != RigStatus.Mining) { BuildSay(StatusText(r.Status), cDown); return; }
            BuildSay(r.On ? "Mining started." : "Mining stopped.", cGold);
            BuildRebuild();
        }
    }
}
