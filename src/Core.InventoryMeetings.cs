/*
 * Provides cached box materials and meshes for package items (textured from embedded images,
 * modelled from embedded .obj files, or a generated unit cube), wraps the game's player inventory
 * so spare parts can be counted, taken and given with the computer's box storage as fallback,
 * keeps a custom held-box view in step with the equipped item, and runs the meetings with Byte.
 * Meeting spots load from and save to a text file in the user data folder, falling back to the
 * built-in list. A meeting moves through meetStage: 0 is none, MeetRequest picks a spot and time
 * window and MeetArrange sets 1, MeetDealDone sets 2, and MeetClear returns to 0. MeetUpdate runs
 * each frame: it spawns the supplier out of sight, turns him toward the player, extends or ends
 * the window, and sets cooldowns in game minutes against totalGameMin.
 */
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Returns the cached material for a part; on a miss it builds one, loading the texture as
        /// a .jpg resource first and then as .png. A null texture is stored in pkgAtlas but
        /// reloaded on the next miss, because the lookup also rejects null entries.
        /// </summary>
        internal Material PackageMaterial(string partId)
        {
            Material pm;
            if (pkgMats.TryGetValue(partId, out pm) && pm != null) return pm;
            Texture2D tex;
            if (!pkgAtlas.TryGetValue(partId, out tex) || tex == null)
            {
                tex = LoadTex("CryptoMod.Packages." + partId + "_box.jpg", true)
                   ?? LoadTex("CryptoMod.Packages." + partId + "_box.png", true);
                pkgAtlas[partId] = tex;
            }
            pm = MakeMat("Box_" + partId, Color.white, SewerChance, 0f);
            if (pm != null && tex != null)
            {
                // Sets both texture property names, so the box is textured whichever of the two
                // names the shader uses.
                if (pm.HasProperty("_BaseMap")) pm.SetTexture("_BaseMap", tex);
                if (pm.HasProperty("_MainTex")) pm.SetTexture("_MainTex", tex);
                // The texture also drives emission at BoxGlow grey, so the box art shows at that
                // brightness whatever the scene light is. Without the _EMISSION keyword the shader
                // ignores the emission values, and the GI flag keeps the glow out of global
                // illumination.
                if (pm.HasProperty("_EmissionMap") && pm.HasProperty("_EmissionColor"))
                {
                    pm.SetTexture("_EmissionMap", tex);
                    pm.SetColor("_EmissionColor", new Color(BoxGlow, BoxGlow, BoxGlow, 1f));
                    pm.EnableKeyword("_EMISSION");
                    pm.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
                }
            }
            if (pm != null && pm.HasProperty("_Cull")) pm.SetFloat("_Cull", 0f); // two-sided
            // Matches lighting to the two-sided rendering set on the _Cull property, so back faces
            // are lit too.
            if (pm != null) pm.doubleSidedGI = true;
            pkgMats[partId] = pm;
            return pm;
        }
        // Low-poly model: positions, normals, UVs and faces (fan-
        // triangulated) from an .obj
        internal static Mesh PackageModel(string partId)
        {
            // Cached per part, null included: a missing resource or a failed parse is stored as
            // null and never retried, so callers must handle a null mesh.
            Mesh mesh;
            if (modelMeshes.TryGetValue(partId, out mesh)) return mesh;
            try
            {
                var bytes = ReadResource("CryptoMod.Models." + partId + "_box.obj");
                if (bytes != null) mesh = ObjMesh(Encoding.UTF8.GetString(bytes), partId + "_box");
            }
            catch (Exception ex) { MelonLogger.Warning("Box model " + partId + ": " + ex.Message); }
            modelMeshes[partId] = mesh;
            return mesh;
        }
        // Fan-triangulated, welded, not double-sided
        internal static Mesh ObjMesh(string text, string name)
        {
            // The input lists hold the file's v, vn and vt entries in order, and the out lists
            // hold one entry per unique face corner. The map keys each corner by its raw token,
            // such as "7/3/2", so a repeated corner reuses its vertex instead of adding a new one.
            var pos = new List<Vector3>(); var nrm = new List<Vector3>(); var uvs = new List<Vector2>();
            var outPos = new List<Vector3>(); var outNrm = new List<Vector3>(); var outUv = new List<Vector2>();
            var tris = new List<int>();
            var map = new Dictionary<string, int>();
            char[] ws = { ' ', '\t' };
            foreach (var line in text.Split('\n'))
            {
                var l = line.Trim();
                // Skips blank lines, comments and any line too short to hold a keyword; other
                // keywords such as o, g, s or usemtl fall through the switch unused.
                if (l.Length < 2 || l[0] == '#') continue;
                var p = l.Split(ws, StringSplitOptions.RemoveEmptyEntries);
                switch (p[0])
                {
                    case "v": // mirrored X (left-handed)
                        pos.Add(new Vector3(-float.Parse(p[1], Inv), float.Parse(p[2], Inv), float.Parse(p[3], Inv))); break;
                    case "vn":
                        // Normals get the same X mirror as the positions, so they stay
                        // perpendicular to the mirrored surfaces.
                        nrm.Add(new Vector3(-float.Parse(p[1], Inv), float.Parse(p[2], Inv), float.Parse(p[3], Inv))); break;
                    case "vt":
                        uvs.Add(new Vector2(float.Parse(p[1], Inv), float.Parse(p[2], Inv))); break;
                    case "f":
                        var vi = new int[p.Length - 1];
                        for (int i = 1; i < p.Length; i++)
                        {
                            int oi;
                            if (!map.TryGetValue(p[i], out oi))
                            {
                                // OBJ indices are 1-based: the token "7/3/2" takes position 6, UV
                                // 2 and normal 1 from the lists. An empty or absent UV field gives
                                // (0,0), and an absent normal gives straight up.
                                var ic = p[i].Split('/');
                                int vp = int.Parse(ic[0], Inv) - 1;
                                outPos.Add(pos[vp]);
                                outUv.Add(ic.Length > 1 && ic[1].Length > 0 ? uvs[int.Parse(ic[1], Inv) - 1] : Vector2.zero);
                                outNrm.Add(ic.Length > 2 && ic[2].Length > 0 ? nrm[int.Parse(ic[2], Inv) - 1] : Vector3.up);
                                oi = outPos.Count - 1; map[p[i]] = oi;
                            }
                            vi[i - 1] = oi;
                        }
                        // Fans each face from its first corner with the order reversed (0, i+1,
                        // i), which undoes the winding flip caused by mirroring X. A quad a,b,c,d
                        // yields (a,c,b) and (a,d,c), a triangle yields one triangle, and a face
                        // with fewer than three corners yields none.
                        for (int i = 1; i + 1 < vi.Length; i++) { tris.Add(vi[0]); tris.Add(vi[i + 1]); tris.Add(vi[i]); }
                        break;
                }
            }
            var mesh = new Mesh();
            mesh.name = "CryptoTrader_" + name;
            // 16-bit indices address at most 65535 vertices, so larger models switch to 32-bit
            // indices before any data is assigned.
            if (outPos.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = outPos.ToArray(); mesh.uv = outUv.ToArray(); mesh.normals = outNrm.ToArray(); mesh.triangles = tris.ToArray();
            // Normals come from the file, so only the bounds are recomputed here.
            mesh.RecalculateBounds();
            return mesh;
        }
        /// <summary>
        /// Builds the cached unit cube, centred on the origin, from six quads with 24 vertices and
        /// 12 triangles. The texture is an atlas: front and back faces use the band across the
        /// upper 62.5% of the image, left and right use the lower-left half, and top and bottom use
        /// the lower-right half.
        /// </summary>
        internal static Mesh PackageMesh()
        {
            if (boxMesh != null) return boxMesh;
            var band = new Rect(0, 0.375f, 1, 0.625f);
            var side = new Rect(0, 0f, 0.5f, 0.375f);
            var lid = new Rect(0.5f, 0f, 0.5f, 0.375f);
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var nrm = new List<Vector3>(); var tri = new List<int>();
            Quad(v, uv, nrm, tri, new Vector3(-0.5f, -0.5f, -0.5f), Vector3.right, Vector3.up, Vector3.back, band, false);
            Quad(v, uv, nrm, tri, new Vector3(0.5f, -0.5f, 0.5f), Vector3.left, Vector3.up, Vector3.forward, band, false);
            Quad(v, uv, nrm, tri, new Vector3(0.5f, -0.5f, -0.5f), Vector3.forward, Vector3.up, Vector3.right, side, false);
            Quad(v, uv, nrm, tri, new Vector3(-0.5f, -0.5f, 0.5f), Vector3.back, Vector3.up, Vector3.left, side, false);
            Quad(v, uv, nrm, tri, new Vector3(-0.5f, 0.5f, -0.5f), Vector3.right, Vector3.forward, Vector3.up, lid, false);
            Quad(v, uv, nrm, tri, new Vector3(-0.5f, -0.5f, 0.5f), Vector3.right, Vector3.back, Vector3.down, lid, false);
            boxMesh = new Mesh();
            boxMesh.name = "CryptoTrader_PackageBox";
            boxMesh.vertices = v.ToArray(); boxMesh.uv = uv.ToArray(); boxMesh.normals = nrm.ToArray(); boxMesh.triangles = tri.ToArray();
            boxMesh.RecalculateBounds();
            return boxMesh;
        }
        /// <summary>
        /// Appends one face from corner o along edges u and w, with UV corners taken from r. Seen
        /// from the side that normal points to, u must run right and w up, so both triangles wind
        /// clockwise, which Unity renders as the front. Swapping u and w would hide the face from
        /// outside.
        /// </summary>
        static void Quad(List<Vector3> v, List<Vector2> uv, List<Vector3> n, List<int> tri,
                         Vector3 o, Vector3 u, Vector3 w, Vector3 normal, Rect r, bool flip)
        {
            int i = v.Count;
            v.Add(o); v.Add(o + u); v.Add(o + u + w); v.Add(o + w);
            uv.Add(new Vector2(r.xMin, r.yMin)); uv.Add(new Vector2(r.xMax, r.yMin));
            uv.Add(new Vector2(r.xMax, r.yMax)); uv.Add(new Vector2(r.xMin, r.yMax));
            for (int k = 0; k < 4; k++) n.Add(normal);
            tri.Add(i); tri.Add(i + 2); tri.Add(i + 1);
            tri.Add(i); tri.Add(i + 3); tri.Add(i + 2);
        }
        // Inventory counts
        static PlayerInventory PlayerInv()
        {
            // Null when the player inventory singleton does not exist yet, or when checking it
            // throws.
            try { return PlayerSingleton<PlayerInventory>.InstanceExists ? PlayerSingleton<PlayerInventory>.Instance : null; }
            catch { return null; }
        }
        internal int InvCount(string partId)
        {
            // Reports 0 until the item registry knows this mod's items, so an early call reads as
            // "none" rather than failing.
            var inv = PlayerInv(); if (inv == null || !ItemsReady()) return 0;
            try { return (int)inv.GetAmountOfItem(ItemId(partId)); } catch { return 0; }
        }
        bool ItemsReady()
        {
            // Treats the registry as ready once the item built from "cpu0" is registered.
            try { return Singleton<Registry>.InstanceExists && Registry.ItemExists(ItemId("cpu0")); }
            catch { return false; }
        }
        internal bool InvCanFit(string partId)
        {
            var inv = PlayerInv(); if (inv == null || !ItemsReady()) return false;
            try
            {
                var def = Registry.GetItem(ItemId(partId));
                // Checks whether a single default instance would fit; larger amounts are not
                // considered.
                return def != null && inv.CanItemFitInInventory(def.GetDefaultInstance(1), 1);
            }
            catch { return false; }
        }
        // Slots a shopping list would need: hotbar stack slots and empty
        // hotbar slots only.
        internal int InvSlotsShort(List<KeyValuePair<string, int>> want)
        {
            // 99 is the "cannot tell" result, returned when there is no inventory, the registry is
            // not ready, an item is unknown or something throws. Callers can therefore treat any
            // positive result as "will not fit".
            var inv = PlayerInv(); if (inv == null || !ItemsReady()) return 99;
            try
            {
                var slots = inv.hotbarSlots;   // Il2Cpp property call, cache it
                if (slots == null) return 99;
                // Works on copies of the hotbar's IDs, counts and limits, so the simulation never
                // touches the real slots.
                var ids = new List<string>(); var cnt = new List<int>(); var lim = new List<int>();
                for (int i = 0; i < slots.Count; i++)
                {
                    var inst = slots[i] != null ? slots[i].ItemInstance : null;
                    ids.Add(inst != null ? inst.ID : null);
                    cnt.Add(inst != null ? inst.Quantity : 0);
                    lim.Add(inst != null ? inst.StackLimit : 0);
                }
                int slotsShort = 0;
                // Entries are simulated in order and cumulatively, so space used by one entry is
                // no longer free for the next. For example, asking for 25 of an item that stacks
                // to 10, with one slot holding 8 and one empty slot: 2 top up the stack, 10 fill
                // the empty slot, and the remaining 13 need (13+9)/10 = 2 more slots.
                foreach (var req in want)
                {
                    var def = Registry.GetItem(ItemId(req.Key));
                    if (def == null) return 99;
                    string itemId = def.ID; int stack = Mathf.Max(1, def.StackLimit);
                    int left = req.Value;
                    for (int i = 0; i < ids.Count && left > 0; i++)
                    {
                        if (ids[i] != itemId) continue;
                        // Free room uses the smaller of the item's stack size and the slot's own
                        // limit, when the slot reports one, and never goes below zero.
                        int room = Mathf.Max(0, Mathf.Min(stack, lim[i] > 0 ? lim[i] : stack) - cnt[i]);
                        int take = Mathf.Min(room, left);
                        cnt[i] += take; left -= take;
                    }
                    for (int i = 0; i < ids.Count && left > 0; i++)
                    {
                        if (ids[i] != null) continue;
                        int put = Mathf.Min(stack, left);
                        // Marks the slot as holding this item, so a later entry for the same item
                        // tops it up and other items skip it.
                        ids[i] = itemId; cnt[i] = put; lim[i] = stack; left -= put;
                    }
                    if (left > 0) slotsShort += (left + stack - 1) / stack;
                }
                return slotsShort;
            }
            catch (Exception ex) { LoggerInstance.Warning("Inventory check: " + ex.Message); return 99; }
        }
        internal bool InvTake(string partId)
        {
            // InvCount also covers the registry check and returns 0 when it fails, so only one
            // unit is removed and only when at least one is held.
            var inv = PlayerInv(); if (inv == null || InvCount(partId) <= 0) return false;
            try { inv.RemoveAmountOfItem(ItemId(partId), 1); return true; } catch { return false; }
        }
        internal bool InvGive(string partId)
        {
            var inv = PlayerInv(); if (inv == null || !ItemsReady()) return false;
            try
            {
                var def = Registry.GetItem(ItemId(partId)); if (def == null) return false;
                var inst = def.GetDefaultInstance(1);
                if (!inv.CanItemFitInInventory(inst, 1)) return false;   // false on a full inv
                inv.AddItemToInventory(inst); return true;
            }
            catch (Exception ex) { LoggerInstance.Warning("Could not put " + partId + " in the inventory: " + ex.Message); return false; }
        }
        // A part on the person counts ahead of the racks
        internal int SpareCount(string partId) { return InvCount(partId) + BoxCount(partId); }
        internal bool TakeSpare(string partId)
        {
            // Spends a part carried by the player before touching the racks' storage.
            if (InvTake(partId)) return true;
            if (BoxCount(partId) > 0) { BoxAdd(partId, -1); return true; }
            return false;
        }
        internal string GiveSpare(string partId)
        {
            // Never fails: if the inventory cannot take the part, it goes to box storage. The
            // returned phrase names where the part ended up.
            if (InvGive(partId)) return "your inventory";
            BoxAdd(partId, 1); return "the computer's storage";
        }
        /// <summary>
        /// Called with late set on one pass and clear on the other: the late pass positions the
        /// view with Place, the other advances it with Tick.
        /// </summary>
        void UpdateHeldBox(bool late)
        {
            try
            {
                if (!PlayerSingleton<PlayerInventory>.InstanceExists) { heldEq = null; heldView = null; return; }
                var eq = PlayerSingleton<PlayerInventory>.Instance.Equippable;
                // Recognises this mod's held box by its GameObject name prefix; any other equipped
                // item drops the cached view.
                bool mine = eq != null && eq.gameObject.name.StartsWith("CryptoTrader_HeldBox");
                if (!mine) { heldEq = null; heldView = null; return; }
                // Rebuilds the view when a different equippable appears (compared by native
                // pointer rather than wrapper reference) or when the old view is no longer alive.
                // The object is activated first so Build works on a live hierarchy.
                if (heldEq == null || heldEq.Pointer != eq.Pointer || heldView == null || !heldView.Alive)
                {
                    heldEq = eq;
                    heldView = new HeldBoxView();
                    if (!eq.gameObject.activeSelf) eq.gameObject.SetActive(true);
                    var held = eq.itemInstance;
                    heldView.Build(eq.transform, held != null ? held.ID : null);
                    if (!heldView.Alive) { heldView = null; return; }
                }
                if (late) heldView.Place(); else heldView.Tick();
            }
            catch (Exception ex)
            {
                // Logs only the first failure, so an error repeating every frame does not flood
                // the log.
                if (!heldWarned) { heldWarned = true; Warn("Held box: " + ex.Message); }
            }
        }
        // The man's spots around the map
        internal static bool IsSewerSpot(Vector3 p)
        {
            // A spot counts as sewer when it lies within 6 units of SewerSpot horizontally and
            // below a height of -2.5. A point 4 units away at y = -3 qualifies; the same point at
            // y = 0 does not.
            return FlatDist(p, SewerSpot) < 6f && p.y < -2.5f;
        }
        /// <summary>
        /// False when no meeting spot is set or the index is outside the current list.
        /// </summary>
        bool MeetInSewers { get { return meetSpot >= 0 && meetSpot < MeetSpots.Count && IsSewerSpot(MeetSpots[meetSpot].Pos); } }
        static string SpotsFile { get { return Path.Combine(MelonEnvironment.UserDataDirectory, "CryptoTrader_MeetSpots.txt"); } }
        // CryptoTrader_MeetSpots.txt: one line per spot, "x;y;z;yaw" in plain
        // numbers.
        internal static void LoadMeetSpots()
        {
            try
            {
                // A missing file, a file with no usable rows or any unparsable number keeps the
                // current list, because the new list only replaces it once every row has been
                // read.
                if (!File.Exists(SpotsFile)) return;
                var spots = new List<MeetSpot>();
                foreach (var row in File.ReadAllLines(SpotsFile))
                {
                    var p = row.Trim().Split(';');
                    if (p.Length < 4) continue;
                    spots.Add(new MeetSpot(float.Parse(p[0], Inv), float.Parse(p[1], Inv), float.Parse(p[2], Inv), float.Parse(p[3], Inv)));
                }
                if (spots.Count > 0) { MeetSpots.Clear(); MeetSpots.AddRange(spots); }
            }
            catch { /* keep the built-in list */ }
        }
        internal static bool SaveMeetSpots()
        {
            try
            {
                var sb = new StringBuilder();
                // Writes the same "x;y;z;yaw" rows that LoadMeetSpots reads, with positions at two
                // decimals and yaw rounded to a whole number. Returns false when the write fails.
                foreach (var s in MeetSpots)
                    sb.Append(s.Pos.x.ToString("0.00", Inv)).Append(';').Append(s.Pos.y.ToString("0.00", Inv)).Append(';').Append(s.Pos.z.ToString("0.00", Inv)).Append(';').Append(s.Yaw.ToString("0", Inv)).Append('\n');
                File.WriteAllText(SpotsFile, sb.ToString());
                return true;
            }
            catch { return false; }
        }
        internal static void ResetMeetSpots()
        {
            // Deleting the file means LoadMeetSpots finds nothing on the next start, so the
            // built-in list stays.
            MeetSpots.Clear(); MeetSpots.AddRange(BuiltInSpots);
            try { if (File.Exists(SpotsFile)) File.Delete(SpotsFile); } catch { }
        }
        void ByteAddMeetingTexts()
        {
            if (byteConv == null) return;
            sendNeedParts = byteConv.CreateSendableMessage(Lang.T("I need parts.")); sendNeedParts.ShouldShowCheck = Check(m => meetStage == 1 && meetSpot >= 0 && !MeetInSewers); sendNeedParts.onSent = Compat.GA(() => { ByteLog(true, "I need parts.", true); ByteSay(Pick("i can sort that. there's a crate over there."), 0.5f, false); ByteSay("there's a crate over there.", 2f, true); SupplierCrateSpot(); });
            sendWhere = byteConv.CreateSendableMessage(Lang.T("Where are you?")); sendWhere.ShouldShowCheck = Check(m => meetStage == 1 && meetSpot >= 0 && !MeetInSewers); sendWhere.onSent = Compat.GA(() => { ByteLog(true, "Where are you?", true); MeetWhereReply(); });
            // News and tips are offered only after a deal (stage 2).
            var sendNews = byteConv.CreateSendableMessage(Lang.T("What's new?")); sendNews.ShouldShowCheck = Check(m => meetStage == 2); sendNews.onSent = Compat.GA(ByteNews);
            var sendTips = byteConv.CreateSendableMessage(Lang.T("Any tips?")); sendTips.ShouldShowCheck = Check(m => meetStage == 2); sendTips.onSent = Compat.GA(ByteTips);
            // Cancelling a pending meeting blocks new requests for six hours (ByteCancelMeet).
            sendCancel = byteConv.CreateSendableMessage(Lang.T("Can't make it.")); sendCancel.ShouldShowCheck = Check(m => meetStage >= 1); sendCancel.onSent = Compat.GA(ByteCancelMeet);
        }
        void MeetRequest()
        {
            // Only one meeting can be pending; asking again while in stage 1 just gets a reminder.
            if (meetStage == 1) { ByteSay(Pick("we already got a meeting. focus.", "one thing at a time. i'm waiting for you.", "you forgot already? come to the spot."), 2f, true); return; }
            if (meetCooldownUntil > totalGameMin)
            {
                // Remaining cooldown in hours, rounded up and at least 1: 61 minutes left gives
                // (61+59)/60 = 2. Twelve or more hours are phrased as "a day".
                long h = Math.Max(1, (meetCooldownUntil - totalGameMin + 59) / 60);
                ByteSay(h >= 12 ? Pick("not today.", "after last time? not today.", "nah. tomorrow.") : Pick("not now. i'm restocking.", "truck's not back yet.", "busy. got another buyer.", "shelves are empty right now."), 2f, false);
                ByteSay("try again in " + (h >= 12 ? "a day" : h + (h == 1 ? " hour" : " hours")) + ".", 2f, true);
                return;
            }
            if (MeetSpots.Count == 0) { ByteSay("no good spots around here. later.", 2f, true); return; }
            var playerPos = PlayerPosition();
            var pool = new List<int>();
            // Candidates exclude the previous meeting's spot and any spot within MeetFarSpot of
            // the player horizontally.
            for (int i = 0; i < MeetSpots.Count; i++)
                if (i != meetLastSpot && FlatDist(MeetSpots[i].Pos, playerPos) > MeetFarSpot) pool.Add(i);
            int spot;
            if (pool.Count > 0)
            {
                // Sewer spots weigh less than street spots, so Byte meets
                // under the streets less often.
                float wsum = 0f; foreach (var pi in pool) wsum += IsSewerSpot(MeetSpots[pi].Pos) ? SewerChance : 1f;
                // Weighted draw: street spots weigh 1 and sewer spots weigh SewerChance. With
                // three street spots, one sewer spot and SewerChance 0.25, wsum is 3.25 and the
                // sewer spot wins 0.25/3.25 of the time, about 8%. Starting at the last candidate
                // covers float rounding that leaves r just above zero.
                float r = UnityEngine.Random.value * wsum; spot = pool[pool.Count - 1];
                foreach (var pi in pool) { r -= IsSewerSpot(MeetSpots[pi].Pos) ? SewerChance : 1f; if (r <= 0f) { spot = pi; break; } }
            }
            else
            {
                // nothing far enough: take the farthest spot
                spot = 0; for (int i = 1; i < MeetSpots.Count; i++) if (FlatDist(MeetSpots[i].Pos, playerPos) > FlatDist(MeetSpots[spot].Pos, playerPos)) spot = i;
            }
            // Random.Range excludes its upper bound for integers, so the +1 makes MeetLeadMax
            // itself possible.
            long lead = UnityEngine.Random.Range(MeetLeadMin, MeetLeadMax + 1);
            long start = totalGameMin + lead;
            // Rounds the start up to the next quarter hour: at minute 607, 607 % 15 = 7 and (15 -
            // 7) % 15 = 8, giving 615. A start already on the quarter adds (15 - 0) % 15 = 0.
            start += (15 - ByteMinuteOfDay(start) % 15) % 15; // on the quarter hour
            long end = start + MeetWait;
            string where = AreaName(MeetSpots[spot].Pos);
            ByteSay(Pick("ok.", "aight.", "bet.", "fine. got stuff for you.", "sure. bring cash."), 1.5f, false);
            bool inSewer = IsSewerSpot(MeetSpots[spot].Pos);
            if (inSewer) ByteSay(Pick("i'm in the sewers today. under " + where + ".", "meet me down in the sewers, under " + where + ". bring a flashlight.", "sewers, under " + where + ". cops don't go down there.", "underground today. the sewers under " + where + ". don't ask."), 2.5f, false);
            else ByteSay(Pick(where + ". you'll find me.", "meet me in " + where + ".", where + ". quiet spot, away from the cops.", "come to " + where + ". look for the guy in the vest.", where + ". don't bring friends."), 2.5f, false);
            ByteSay(Pick("be there by " + MeetClock(start) + ". i leave at " + MeetClock(end) + ".", "i wait till " + MeetClock(end) + ". cash only.", "you got till " + MeetClock(end) + ". don't be late.", "i'm there till " + MeetClock(end) + ". after that i'm gone."), 2.5f, true);
            // The meeting state is recorded through ByteThen, queued after the messages above.
            ByteThen(() => MeetArrange(spot, start, end), 0f);
            if (inSewer) ByteThen(SewerNotice, 0.5f);
        }
        void MeetArrange(int spot, long start, long end)
        {
            // Clears any earlier meeting first, so its marker and supplier do not linger.
            MeetClear();
            // meetLastSpot lets the next request skip this spot.
            meetStage = 1; meetSpot = spot; meetStart = start; meetEnd = end; meetLastSpot = spot;
            MeetShowMarker();
            LoggerInstance.Msg("Meeting with Byte at spot " + (spot + 1) + ", " + MeetClock(start) + " - " + MeetClock(end) + ".");
        }
        void MeetUpdate(float dt)
        {
            if (meetStage == 0) return;
            // Drops a meeting whose spot index no longer exists, for example after the spot list
            // was reset or reloaded.
            if (meetSpot < 0 || meetSpot >= MeetSpots.Count) { MeetClear(); return; }
            if (meetStage == 1 && meetMarker == null) MeetShowMarker();
            MeetUpdateQuest(dt);
            // Keep the supplier's avatar awake, every half second.
            if (meetByteHere && supplier != null)
            {
                meetAwakeTimer -= dt;
                // Throttled to one call every 0.5 seconds rather than every frame.
                if (meetAwakeTimer <= 0f) { meetAwakeTimer = 0.5f; KeepAwake(supplier.GetComponent<Il2CppScheduleOne.AvatarFramework.Avatar>(), supplier, false); }
            }
            var s = MeetSpots[meetSpot];
            Vector3 p = PlayerPosition();
            // Horizontal distance only, so height differences such as sewer depth do not count.
            float d = Vector3.Distance(new Vector3(p.x, 0f, p.z), new Vector3(s.Pos.x, 0f, s.Pos.z));
            // Spawn only while the player can't see the spot, so the body
            // doesn't pop in under the player's eyes.
            if (meetStage == 1 && !meetByteHere && totalGameMin < meetEnd && !CouldSeeSpot(s.Pos, d))
            {
                Vector3 at = GroundBelow(s.Pos);
                meetByteHere = true;
                // If spawning fails, the window ends at once. Because meetByteHere is false again,
                // the expiry check below clears the meeting without setting a no-show cooldown.
                if (!SpawnSupplier(at, s.Yaw + 180f)) { meetByteHere = false; meetEnd = totalGameMin; }
            }
            // Face the player when close.
            if (meetByteHere && supplier != null && d < 15f)
            {
                Vector3 toward = p - supplier.transform.position; toward.y = 0f;
                // Skips the turn when the player is almost directly at his position, where
                // LookRotation has no usable direction; at 3 per second, the turn closes about a
                // third of the angle in the first second.
                if (toward.sqrMagnitude > 0.01f)
                    supplier.transform.rotation = Quaternion.Slerp(supplier.transform.rotation,
                        Quaternion.LookRotation(toward), Mathf.Clamp01(dt * 3f));
            }
            // While the shop is open the meeting can neither expire nor be cleared.
            if (shopOpen) return;
            if (meetStage == 1 && totalGameMin >= meetEnd)
            {
                // He waits while the player is still right there - a quarter
                // of an hour grace at a time.
                if (meetByteHere && d < 10f) { meetEnd = totalGameMin + 15; return; }
                // Read before MeetClear resets the flag. The no-show cooldown applies only if he
                // actually spawned; a meeting where he never appeared because the spot stayed in
                // view ends silently.
                bool waited = meetByteHere;
                MeetClear();
                if (waited)
                {
                    meetCooldownUntil = totalGameMin + CooldownNoShow;
                    ByteSay(Pick("you didn't show.", "i waited. you didn't come.", "really? i stood there for two hours."), 0.5f, false);
                    ByteSay(Pick("i don't wait around for nobody. try tomorrow.", "lost a whole evening on you. tomorrow, maybe.", "don't text me till tomorrow."), 2.5f, true);
                }
            }
            else if (meetStage == 2 && (d > 25f || totalGameMin >= meetEnd + 60)) MeetClear();
        }
        void OnSupplierInteract()
        {
            // The shop opens only when he is spawned and a meeting is pending or already done;
            // otherwise the player gets a notice instead.
            if (meetByteHere && (meetStage == 1 || meetStage == 2)) OpenByteShop();
            else PcNotice("Byte: \"Not here. Check your phone.\"", "");
        }
        void MeetDealDone()
        {
            meetDeals++;
            // Stage 2 keeps him at the spot for the news and tips replies until MeetUpdate clears
            // the meeting.
            meetStage = 2;
            meetCooldownUntil = totalGameMin + CooldownAfterDeal;   // three quiet hours between meetings
            MeetHideMarker(true);
        }
        void MeetClear()
        {
            MeetHideMarker(false);
            if (meetByteHere) DespawnSupplier();
            // Resets the sentinels: -1 marks no spot or times, and stage 0 makes MeetUpdate return
            // at once.
            meetByteHere = false; meetStage = 0; meetSpot = -1; meetStart = meetEnd = -1;
        }
    }
}
