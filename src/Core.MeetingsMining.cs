/*
 * Runs two game features on a partial class shared with other files. The first is a meeting with
 * the supplier at one of the saved MeetSpots: it shows and hides a map and compass marker, formats
 * and saves the meeting state, and offers Api helpers to start, cancel, add, remove or teleport to
 * spots. The second is the mining rigs: parts sit in numbered slots, EvaluateRig turns the
 * installed parts into power draw, temperature, status and earnings, MineMinute adds coins to the
 * per-coin pending array and electricity to powerDebt, and BillPower later charges that debt.
 * meetStage (0 none, 1 arranged, 2 deal done), meetSpot, pending and powerDebt are the state these
 * methods share, and each save writer has a matching line format.
 */
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Compass;
using Il2CppScheduleOne.Quests;
using System;
using System.Collections.Generic;
using System.Text;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Builds the meeting marker from scratch. It first clears any old one, then creates an
        /// empty anchor object at the spot. If MeetCreateQuest succeeds, that path is used.
        /// Otherwise it clones a stock quest's map point and compass icon onto the anchor. The map
        /// and compass steps each have their own try, so one failing still lets the other appear.
        /// </summary>
        private void MeetShowMarker()
        {
            // Hiding first means a second call never leaves an earlier anchor, PoI or compass
            // element behind.
            MeetHideMarker(false);
            // An out-of-range meetSpot returns before any object is made, so nothing is shown.
            if (meetSpot < 0 || meetSpot >= MeetSpots.Count) return;
            Vector3 spotPos = MeetSpots[meetSpot].Pos;
            meetMarker = new GameObject("CryptoTrader_MeetMarker");
            meetMarker.transform.position = spotPos;
            // On this early return the anchor object still exists; MeetHideMarker destroys it
            // later.
            if (MeetCreateQuest(meetMarker.transform)) return;

            // The map point and compass icon are copied from a stock quest.
            Quest template = QuestTemplate();
            // Without a template the anchor stays in place but nothing is visible on the map or
            // compass.
            if (template == null)
            {
                LoggerInstance.Warning("No quest found to copy the map marker from.");
                return;
            }
            try
            {
                if (template.PoIPrefab != null)
                {
                    meetPoiGo = UnityEngine.Object.Instantiate<GameObject>(template.PoIPrefab);
                    meetPoiGo.name = "CryptoTrader_MeetPoI";
                    meetPoiGo.transform.position = spotPos;
                    Il2CppScheduleOne.Map.POI poi = meetPoiGo.GetComponent<Il2CppScheduleOne.Map.POI>();
                    if (poi != null)
                    {
                        poi.SetMainText(Lang.T("Meet Byte"));
                        poi.UpdatePosition();
                        RectTransform iconPrefab = template.IconPrefab;
                        // The icon may be added later from a UI-created callback, so the lambda
                        // checks again that the captured POI and prefab are still alive before it
                        // instantiates.
                        Action addIcon = () =>
                        {
                            try
                            {
                                if (poi == null || poi.IconContainer == null || iconPrefab == null) return;
                                RectTransform icon = UnityEngine.Object.Instantiate<GameObject>(iconPrefab.gameObject, poi.IconContainer).GetComponent<RectTransform>();
                                // The cloned icon is forced to 20 by 20 whatever size the prefab
                                // has.
                                icon.sizeDelta = new Vector2(20f, 20f);
                            }
                            catch
                            {
                            }
                        };
                        // If the POI's UI is already built, the icon is added at once; otherwise
                        // it is added when onUICreated fires.
                        if (poi.UISetup) addIcon();
                        else poi.onUICreated.AddListener(Compat.UA(addIcon));
                    }
                    // The clone is activated only after its text, position and icon hook are set.
                    meetPoiGo.SetActive(true);
                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Warning("Map marker failed: " + ex.Message);
            }
            try
            {
                // The compass element follows the anchor transform, so it works even when the PoI
                // clone failed.
                if (Singleton<CompassManager>.InstanceExists && template.IconPrefab != null)
                    meetCompass = Singleton<CompassManager>.Instance.AddElement(meetMarker.transform, template.IconPrefab, true);
            }
            catch (Exception ex)
            {
                LoggerInstance.Warning("Compass marker failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the quest, then removes the compass element and destroys the PoI and anchor. The
        /// fields are nulled afterwards, so calling it again only repeats MeetEndQuest.
        /// </summary>
        private void MeetHideMarker(bool done = false)
        {
            MeetEndQuest(done);
            try
            {
                // A compass error is swallowed so the Destroy calls below still run.
                if (meetCompass != null && Singleton<CompassManager>.InstanceExists)
                    Singleton<CompassManager>.Instance.RemoveElement(meetCompass, true);
            }
            catch
            {
            }
            // Cleared even when removal threw, so a stale element is never removed twice.
            meetCompass = null;
            if (meetPoiGo != null) UnityEngine.Object.Destroy(meetPoiGo);
            if (meetMarker != null) UnityEngine.Object.Destroy(meetMarker);
            meetPoiGo = null;
            meetMarker = null;
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns prefab assets that sit in no scene. The
        /// first pass therefore prefers a quest in a valid scene. The second pass takes any quest
        /// that has both prefabs. It returns null if none is found or if the search throws.
        /// </summary>
        private static Quest QuestTemplate()
        {
            try
            {
                // Prefer a quest that lives in a loaded scene, else take any usable one.
                foreach (Quest quest in Resources.FindObjectsOfTypeAll<Quest>())
                    if (quest != null && quest.PoIPrefab != null && quest.IconPrefab != null && quest.gameObject.scene.IsValid())
                        return quest;
                // This fallback pass may return a quest that is only an asset.
                foreach (Quest quest in Resources.FindObjectsOfTypeAll<Quest>())
                    if (quest != null && quest.PoIPrefab != null && quest.IconPrefab != null)
                        return quest;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the player's world position, or Vector3.zero when there is no player or the
        /// lookup throws. Callers cannot tell the origin apart from a failure.
        /// </summary>
        private static Vector3 PlayerPosition()
        {
            try
            {
                if (PlayerSingleton<PlayerMovement>.InstanceExists)
                    return PlayerSingleton<PlayerMovement>.Instance.transform.position;
            }
            catch
            {
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Shows a notice that the meeting spot is underground. It uses the supplier picture and
        /// falls back to iconSprite when that is null. A failure is only logged.
        /// </summary>
        private void SewerNotice()
        {
            try
            {
                Singleton<NotificationsManager>.Instance.SendNotification(Lang.T("Byte is in the sewers"), Lang.T("The meeting spot is underground - find a way down"), SupplierPicture() ?? iconSprite, 6f, true);
            }
            catch (Exception ex)
            {
                LoggerInstance.Warning("Sewer notice: " + ex.Message);
            }
        }

        /// <summary>
        /// UnityEngine.Random.Range with ints excludes the upper bound, so each option from 0 to
        /// Length-1 can come back. At least one option is needed, or the index throws.
        /// </summary>
        private static string Pick(params string[] options)
        {
            return options[UnityEngine.Random.Range(0, options.Length)];
        }

        /// <summary>
        /// Turns the map region at p into lowercase text. Only "docks" gets "the" in front. If
        /// there is no map or the lookup throws, it returns "the usual place".
        /// </summary>
        private static string AreaName(Vector3 p)
        {
            try
            {
                if (Singleton<Il2CppScheduleOne.Map.Map>.InstanceExists)
                {
                    string region = Singleton<Il2CppScheduleOne.Map.Map>.Instance.GetRegionFromPosition(p).ToString().ToLowerInvariant();
                    return region == "docks" ? "the docks" : region;
                }
            }
            catch
            {
            }
            return "the usual place";
        }

        /// <summary>
        /// Horizontal distance only. For example, (0,0,0) and (3,10,4) are 5 apart, because the 10
        /// of height is ignored.
        /// </summary>
        private static float FlatDist(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        /// <summary>
        /// Beyond MeetSeeRange the spot never counts as seen. Under 4 units it always does. In
        /// between, it projects a point one unit above the spot into the viewport and accepts a
        /// 0.15 margin past each edge. z &gt; 0 means the point is in front of the camera. No
        /// camera, or an exception, counts as seen.
        /// </summary>
        private static bool CouldSeeSpot(Vector3 spot, float dist)
        {
            if (dist > MeetSeeRange) return false;
            if (dist < 4f) return true;
            try
            {
                Camera cam = Camera.main;
                if (cam == null) return true;
                Vector3 view = cam.WorldToViewportPoint(spot + Vector3.up);
                return view.z > 0f && view.x > -0.15f && view.x < 1.15f && view.y > -0.15f && view.y < 1.15f;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Casts down from 1.2 above p for 6 units, so it covers 1.2 above to 4.8 below, against
        /// all layers and without triggers. It keeps the highest hit that is not the player and not
        /// more than 0.6 above p. For example, with p.y 10 and hits at 10.5 and 7, it returns the
        /// 10.5 point. With no usable hit it returns p unchanged.
        /// </summary>
        private static Vector3 GroundBelow(Vector3 p)
        {
            Vector3 ground = p;
            float best = float.NegativeInfinity;
            try
            {
                foreach (RaycastHit hit in Physics.RaycastAll(p + Vector3.up * 1.2f, Vector3.down, 6f, -1, QueryTriggerInteraction.Ignore))
                {
                    // Skip the player's own colliders and anything well above the spot.
                    if (hit.collider == null || hit.collider.GetComponentInParent<PlayerMovement>() != null) continue;
                    if (hit.point.y > p.y + 0.6f) continue;
                    if (hit.point.y > best)
                    {
                        best = hit.point.y;
                        ground = hit.point;
                    }
                }
            }
            catch
            {
            }
            // best stays at negative infinity only when no hit was accepted.
            return best > float.NegativeInfinity ? ground : p;
        }

        /// <summary>
        /// In time mode 1, once lastDaily is set, the minute is counted from lastDaily plus how far
        /// gameMin is from totalGameMin. Otherwise it is gameMin modulo Pts24H.
        /// </summary>
        private int ByteMinuteOfDay(long gameMin)
        {
            if (timeMode != 1 || lastDaily < 0) return (int)(gameMin % Pts24H);
            // The double modulo keeps the result non-negative for past times. For example,
            // lastDaily 30 and gameMin 50 minutes before now gives -20, and adding Pts24H before
            // the second modulo gives Pts24H-20.
            return (int)(((lastDaily + (gameMin - totalGameMin)) % Pts24H + Pts24H) % Pts24H);
        }

        /// <summary>
        /// For a past time, the text comes from ClockAgo, lowercased and with spaces removed. For
        /// the present or future it builds its own: 125 minutes ahead gives "in 2h 5min", 45 gives
        /// "in 45min", and zero or less gives "now".
        /// </summary>
        private string MeetClock(long gameMin)
        {
            string ago = ClockAgo((int)(totalGameMin - gameMin));
            if (ago != null) return ago.ToLowerInvariant().Replace(" ", "");
            long ahead = gameMin - totalGameMin;
            return ahead <= 0L ? "now" : "in " + (ahead >= 60L ? (ahead / 60L).ToString() + "h " : "") + (ahead % 60L).ToString() + "min";
        }

        /// <summary>
        /// Writes one BMT line. Its field order must match the indexes MeetParseLine reads, 1 to 7.
        /// </summary>
        private void MeetAppendSave(StringBuilder sb)
        {
            // A finished deal is saved as "hidden".
            int stage = meetStage == 2 ? 0 : meetStage;
            sb.Append("BMT;").Append(stage).Append(';').Append(meetSpot).Append(';').Append(meetStart).Append(';').Append(meetEnd).Append(';').Append(meetCooldownUntil).Append(';').Append(meetLastSpot).Append(';').Append(meetDeals).Append('\n');
        }

        /// <summary>
        /// f[0] holds the line tag, so 8 fields are needed, and a shorter line changes nothing.
        /// Non-numeric text throws from the Parse calls.
        /// </summary>
        private void MeetParseLine(string[] f)
        {
            if (f.Length < 8) return;
            // The clamp means stage 2 is never restored, which matches how the save writes it.
            meetStage = Mathf.Clamp(int.Parse(f[1], Inv), 0, 1);
            meetSpot = int.Parse(f[2], Inv);
            meetStart = long.Parse(f[3], Inv);
            meetEnd = long.Parse(f[4], Inv);
            meetCooldownUntil = long.Parse(f[5], Inv);
            meetLastSpot = int.Parse(f[6], Inv);
            meetDeals = int.Parse(f[7], Inv);
            // A stored meeting whose spot no longer exists, for example after spots were removed,
            // is dropped back to no meeting.
            if (meetStage == 1 && (meetSpot < 0 || meetSpot >= MeetSpots.Count)) meetStage = 0;
        }

        /// <summary>
        /// Returns every meeting field to its empty state. The shop is closed and the marker hidden
        /// first, and the supplier is despawned only if present, before the flags saying so are
        /// cleared. The pending send fields are nulled too.
        /// </summary>
        private void MeetReset()
        {
            CloseByteShop();
            MeetHideMarker(false);
            if (meetByteHere) DespawnSupplier();
            meetByteHere = false;
            meetStage = 0;
            meetSpot = -1;
            meetStart = meetEnd = -1L;
            meetCooldownUntil = -1L;
            meetLastSpot = -1;
            meetDeals = 0;
            sendCancel = null;
            sendWhere = null;
            sendNeedParts = null;
        }

        internal string ApiMeetState()
        {
            // The spot is shown one-based, so meetSpot 0 reads as "spot 1".
            if (meetStage == 1)
                return "Meeting at spot " + (meetSpot + 1).ToString() + ", " + MeetClock(meetStart) + " - " + MeetClock(meetEnd) + (meetByteHere ? " (he is there now)" : "");
            if (meetStage == 2)
                return "Deal done, he leaves when you walk away";
            // The busy note appears only while meetCooldownUntil is still ahead of the current
            // game minute.
            return "No meeting" + (meetCooldownUntil > totalGameMin ? " (he is busy for " + (meetCooldownUntil - totalGameMin).ToString() + " more game minutes)" : "") + ", " + meetDeals.ToString() + " deals so far";
        }

        /// <summary>
        /// Does nothing until a session is loaded and at least one spot exists. An out-of-range
        /// spot picks a random one. The window runs from now to now plus MeetWait.
        /// </summary>
        internal void ApiMeetNow(int spot)
        {
            if (!sessionLoaded || MeetSpots.Count == 0) return;
            if (spot < 0 || spot >= MeetSpots.Count) spot = UnityEngine.Random.Range(0, MeetSpots.Count);
            MeetArrange(spot, totalGameMin, totalGameMin + MeetWait);
        }

        internal void ApiMeetCancel()
        {
            // Also drops any cooldown, not only the meeting itself.
            MeetClear();
            meetCooldownUntil = -1L;
        }

        /// <summary>
        /// Records a new spot at the player's position and camera yaw. The yaw stays 0 if the
        /// camera lookup throws, and the position is the origin if there is no player.
        /// </summary>
        internal static void ApiAddSpotHere()
        {
            Vector3 pos = PlayerPosition();
            float yaw = 0f;
            try
            {
                yaw = PlayerSingleton<PlayerCamera>.Instance.transform.eulerAngles.y;
            }
            catch
            {
            }
            MeetSpots.Add(new MeetSpot(pos.x, pos.y, pos.z, yaw));
        }

        /// <summary>
        /// RemoveAt shifts every later spot down by one, so indices above i are decremented to keep
        /// pointing at the same spot. For example, with spots 0 to 4, removing 2 turns meetSpot 3
        /// into 2. An active meeting at the removed spot is cleared instead.
        /// </summary>
        internal void ApiRemoveSpot(int i)
        {
            if (i < 0 || i >= MeetSpots.Count) return;
            if (meetStage != 0 && meetSpot == i) MeetClear();
            else if (meetSpot > i) meetSpot--;
            if (meetLastSpot == i) meetLastSpot = -1;
            else if (meetLastSpot > i) meetLastSpot--;
            MeetSpots.RemoveAt(i);
        }

        /// <summary>
        /// Places the player DefPhotoLift above the stored spot. Returns false for a bad index or
        /// if the teleport throws.
        /// </summary>
        internal static bool ApiTeleportToSpot(int i)
        {
            if (i < 0 || i >= MeetSpots.Count) return false;
            try
            {
                PlayerSingleton<PlayerMovement>.Instance.Teleport(MeetSpots[i].Pos + Vector3.up * DefPhotoLift, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Created lazily, so callers never see null even if partsBoxData was never loaded.
        /// </summary>
        private Dictionary<string, int> partsBox
        {
            get
            {
                if (partsBoxData == null) partsBoxData = new Dictionary<string, int>();
                return partsBoxData;
            }
        }

        private static RigState NewRig()
        {
            return new RigState();
        }

        /// <summary>
        /// Gives each PC a rig the first time it is asked for one, so later code can assume pc.Rig
        /// is set.
        /// </summary>
        private RigState RigOf(PcData pc)
        {
            if (pc.Rig == null) pc.Rig = NewRig();
            return pc.Rig;
        }

        // Parts that draw power from the case: cards, processor and memory.
        private static IEnumerable<PartDef> CaseParts(RigState r)
        {
            // Yields the cards first, then the processor, then the memory. Ids that Hardware.Get
            // does not know, including empty slots, are skipped.
            foreach (string id in r.Gpu)
            {
                PartDef part = Hardware.Get(id);
                if (part != null) yield return part;
            }
            PartDef cpu = Hardware.Get(r.Cpu);
            if (cpu != null) yield return cpu;
            foreach (string id in r.Ram)
            {
                PartDef part = Hardware.Get(id);
                if (part != null) yield return part;
            }
        }

        /// <summary>
        /// Counts only sticks that Hardware.Get recognizes, so an unknown id in a memory slot means
        /// no memory.
        /// </summary>
        private static bool HasRam(RigState r)
        {
            foreach (string id in r.Ram) if (Hardware.Get(id) != null) return true;
            return false;
        }

        /// <summary>
        /// Each stick adds half its Boost, and exactly two valid sticks add 0.05 more. For example,
        /// two sticks with Boost 0.1 give 1 + 0.05 + 0.05 + 0.05 = 1.15, one such stick gives 1.05,
        /// and none gives 1.
        /// </summary>
        private static float RamBoost(RigState r)
        {
            float boost = 0f;
            int sticks = 0;
            foreach (string id in r.Ram)
            {
                PartDef part = Hardware.Get(id);
                if (part != null)
                {
                    boost += part.Boost * 0.5f;
                    sticks++;
                }
            }
            if (sticks == 2) boost += 0.05f;
            return 1f + boost;
        }

        /// <summary>
        /// Processors scale with RAM, cards with the processor-tier gap, and everything else, such
        /// as ASICs, runs at 1.
        /// </summary>
        private static float PartMult(RigState r, PartDef d)
        {
            if (d.Kind == PartKind.CPU) return RamBoost(r);
            if (d.Kind == PartKind.GPU) return GpuFactor(r, d);
            return 1f;
        }

        // A card far above the processor's tier is held back by it.
        private static float GpuFactor(RigState r, PartDef gpu)
        {
            // With no valid processor every card factor is 0, so cards earn nothing.
            PartDef cpu = Hardware.Get(r.Cpu);
            if (cpu == null) return 0f;
            // For example, a tier 5 card on a tier 2 processor has a gap of 3 and earns 0.4. A gap
            // of 4 or more earns 0, and a card at or below the processor's tier plus one earns in
            // full.
            int gap = gpu.Tier - cpu.Tier;
            if (gap <= 1) return 1f;
            if (gap == 2) return 0.7f;
            if (gap == 3) return 0.4f;
            return 0f;
        }

        /// <summary>
        /// The lowest processor tier at which GpuFactor gives 1. A tier 0 card gives 0, not -1.
        /// </summary>
        private static int CpuTierNeeded(PartDef gpu)
        {
            return Mathf.Max(0, gpu.Tier - 1);
        }

        /// <summary>
        /// SHA-256 and Scrypt follow the rig's chosen coins. Other algorithms take the first coin
        /// in their list, or null when the list is empty.
        /// </summary>
        private string CoinFor(RigState r, Algo a)
        {
            if (a == Algo.Sha256) return r.ShaCoin;
            if (a == Algo.Scrypt) return r.ScryptCoin;
            string[] algoCoins = Hardware.AlgoCoins(a);
            return algoCoins.Length != 0 ? algoCoins[0] : null;
        }

        /// <summary>
        /// Recomputes load, temperature, status, wall draw and daily money for one rig. With
        /// advance false nothing moves, which gives a fresh snapshot. MineMinute calls it with true
        /// once per minute.
        /// </summary>
        private void EvaluateRig(RigState r, bool advance)
        {
            PartDef psu = Hardware.Get(r.Psu);
            PartDef cooler = Hardware.Get(r.Cooler);
            // Case load is the base draw plus the case parts and the build parts. ASIC draw is
            // kept apart and never counts against the power supply.
            float load = BaseSystemWatts;
            bool hasGpu = false;
            foreach (PartDef part in CaseParts(r))
            {
                load += part.Watts;
                if (part.Kind == PartKind.GPU) hasGpu = true;
            }
            float fanCooling = 0f;
            foreach (string id in BuildParts(r))
            {
                PartDef part = Hardware.Get(id);
                if (part == null) continue;
                load += part.Watts;
                if (part.Kind == PartKind.Fan) fanCooling += part.Cooling;
            }
            bool hasCpu = Hardware.Get(r.Cpu) != null;
            bool hasAsic = false;
            float asicWatts = 0f;
            foreach (string id in r.Asic)
            {
                PartDef part = Hardware.Get(id);
                if (part != null)
                {
                    hasAsic = true;
                    asicWatts += part.Watts;
                }
            }
            float psuWatts = psu != null ? psu.Watts : 0f;
            float cooling = (cooler != null ? cooler.Cooling : 70f) + fanCooling;
            bool hasBoard = Hardware.Get(r.Board) != null;
            bool hasSsd = Hardware.Get(r.Ssd) != null;
            bool hasRam = HasRam(r);
            // The case runs only when switched on, with board, processor, cooler, memory, SSD and
            // power supply all present, and with a load the supply can carry.
            bool powered = r.On && hasBoard && hasCpu && cooler != null && hasRam && hasSsd && psu != null && load <= psuWatts;

            // Temperature moves toward its target each step.
            float target = powered && !r.Cooldown ? RoomTemp + 48f * load / Mathf.Max(1f, cooling) : RoomTemp;
            // Each step closes 12% of the gap. For example, going from 40 toward 100 reaches 47.2.
            if (advance) r.Temp += (target - r.Temp) * 0.12f;
            // Cooldown starts at MaxTemp and ends only at RestartTemp, so the rig cannot flicker
            // around one threshold. While cooling, the target is RoomTemp.
            if (r.Temp >= MaxTemp) r.Cooldown = true;
            if (r.Cooldown && r.Temp <= RestartTemp) r.Cooldown = false;
            r.CaseLoad = load;
            // Output drops in a straight line from 1 at ThrottleTemp to 0.4 at 18 degrees above,
            // and Lerp holds it at 0.4 past that. For example, 9 degrees over gives 0.7.
            r.Throttle = r.Temp <= ThrottleTemp ? 1f : Mathf.Lerp(1f, 0.4f, (r.Temp - ThrottleTemp) / 18f);

            bool caseRunning = powered && !r.Cooldown;
            // Efficiency is floored at 0.5, so the wall draw is at most twice the load. For
            // example, a load of 400 at 0.8 draws 500 W before any ASIC draw.
            float efficiency = psu != null ? Mathf.Max(0.5f, psu.Efficiency) : 1f;
            r.WallWatts = (powered ? load / efficiency : 0f) + (r.On ? asicWatts : 0f);

            // The first matching problem wins the status. Any valid ASIC skips every case check,
            // so an ASIC-only rig that is on reports Mining.
            if (!r.On) r.Status = RigStatus.Off;
            else if (!hasGpu && !hasCpu && !hasBoard && !hasAsic) r.Status = RigStatus.NoHardware;
            else if (!hasBoard && !hasAsic) r.Status = RigStatus.NoBoard;
            else if (!hasCpu && !hasAsic) r.Status = RigStatus.NoProcessor;
            else if (cooler == null && !hasAsic) r.Status = RigStatus.NoCooler;
            else if (!hasRam && !hasAsic) r.Status = RigStatus.NoMemory;
            else if (!hasSsd && !hasAsic) r.Status = RigStatus.NoStorage;
            else if ((psu == null || load > psuWatts) && !hasAsic) r.Status = RigStatus.NoPower;
            else if (r.Cooldown && !hasAsic) r.Status = RigStatus.Overheated;
            else r.Status = RigStatus.Mining;

            float usdPerDay = 0f;
            // Case earnings are throttled and need the case running. ASIC earnings below only need
            // the rig switched on.
            if (caseRunning)
            {
                foreach (PartDef part in CaseParts(r)) usdPerDay += PartUsdPerDay(r, part) * r.Throttle;
            }
            if (r.On)
            {
                foreach (string id in r.Asic)
                {
                    PartDef part = Hardware.Get(id);
                    if (part != null) usdPerDay += PartUsdPerDay(r, part);
                }
            }
            r.UsdPerDay = usdPerDay;
            // Kilowatts × 24 hours × 0.55 per kWh. For example, 500 W costs 0.5 × 24 × 0.55 = 6.6
            // a day.
            r.CostPerDay = r.WallWatts / 1000f * 24f * 0.55f;
            r.CaseRunning = caseRunning;
        }

        /// <summary>
        /// Daily dollars scale with the coin's price against its reference price. For example,
        /// EarnPerDay 10, reference 100 and price 150 give 15. The 1e-9 floor avoids dividing by
        /// zero, and an unknown coin earns 0.
        /// </summary>
        private float PartUsdPerDay(RigState r, PartDef d)
        {
            int coin = IndexOf(CoinFor(r, d.Algo));
            if (coin < 0) return 0f;
            float refPrice = Mathf.Max(1e-09f, RefPrice(coins[coin]));
            return d.EarnPerDay * PartMult(r, d) / refPrice * coins[coin].Price;
        }

        /// <summary>
        /// One mining tick for every PC. It advances the rig's temperature, adds coins to pending
        /// and electricity to powerDebt, and updates the rig's totals, its 24 hourly buckets and
        /// its uptime.
        /// </summary>
        private void MineMinute()
        {
            if (pcs == null || pcs.Count == 0) return;
            // The hour of the day comes from total minutes. For example, minute 1500 is hour 25,
            // which wraps to 1.
            int hour = (int)(totalGameMin / 60L % 24L);
            foreach (PcData pc in pcs)
            {
                RigState rig = RigOf(pc);
                if (rig.HourSlot != hour)
                {
                    // Only the bucket being entered is cleared, so Hour holds a rolling record of
                    // the last 24 hours.
                    rig.HourSlot = hour;
                    rig.Hour[hour] = 0f;
                }
                EvaluateRig(rig, true);
                // Switched-off rigs still had their temperature advanced above, but they mine and
                // bill nothing.
                if (!rig.On) continue;
                // The speed is floored at 1, so MiningSpeed can only speed mining up.
                float speed = Mathf.Max(1f, MiningSpeed);
                float minedNow = 0f;
                if (rig.CaseRunning)
                {
                    foreach (PartDef part in CaseParts(rig)) minedNow += Mine(rig, part, rig.Throttle * speed);
                }
                foreach (string id in rig.Asic)
                {
                    PartDef part = Hardware.Get(id);
                    if (part != null) minedNow += Mine(rig, part, speed);
                }
                // The draw for one minute in kilowatt-hours at 0.55 each. It is added to the
                // shared debt and to the rig's own total.
                float powerCost = rig.WallWatts / 1000f / 60f * 0.55f;
                powerDebt += powerCost;
                rig.PowerUsd += powerCost;
                rig.TotalUsd += minedNow;
                rig.Hour[hour] += minedNow;
                // Uptime counts only minutes whose status is Mining.
                if (rig.Status == RigStatus.Mining) rig.UptimeMin++;
            }
        }

        /// <summary>
        /// Adds one Pts24H-th of the part's daily earnings, converted into coin units at the
        /// reference price, to pending. It returns that amount's dollar value at the current price.
        /// </summary>
        private float Mine(RigState r, PartDef d, float mult)
        {
            int coin = IndexOf(CoinFor(r, d.Algo));
            if (coin < 0) return 0f;
            if (d.EarnPerDay <= 0f) return 0f;
            float amount = d.EarnPerDay * PartMult(r, d) / Pts24H / Mathf.Max(1e-09f, RefPrice(coins[coin])) * mult;
            pending[coin] += amount;
            return amount * coins[coin].Price;
        }

        /// <summary>
        /// Charges the electricity debt at most once per 5 accumulated dt. Debts under 1 are left
        /// to grow.
        /// </summary>
        private void BillPower(float dt)
        {
            powerBillTimer += dt;
            if (powerBillTimer < 5f) return;
            // The timer is reset to zero rather than reduced by 5, so any overshoot past 5 is
            // dropped.
            powerBillTimer = 0f;
            if (powerDebt >= 1f)
            {
                // Bill whole cents only; the remainder stays as debt.
                float bill = Mathf.Floor(powerDebt * 100f) / 100f;
                // For example, a debt of 1.237 bills 1.23 and leaves 0.007.
                // A bill the bank did not take stays as debt.
                if (AddBalance(-bill, "Electricity (mining)")) powerDebt -= bill;
            }
        }

        /// <summary>
        /// A part that is not in the box counts as 0.
        /// </summary>
        private int BoxCount(string id)
        {
            int count;
            return partsBox.TryGetValue(id, out count) ? count : 0;
        }

        /// <summary>
        /// n may be negative. Unknown ids are ignored, and a count that falls to zero or below
        /// removes the entry, so the box never holds non-positive counts.
        /// </summary>
        private void BoxAdd(string id, int n)
        {
            if (Hardware.Get(id) == null) return;
            int count = BoxCount(id) + n;
            if (count <= 0) partsBox.Remove(id);
            else partsBox[id] = count;
        }

        /// <summary>
        /// Fails when the part is unknown or there is no spare. Cards and ASICs fill the first
        /// empty slot. Memory fills an empty slot or replaces the lower-tier stick, with slot 0
        /// winning ties. Single-slot parts replace the current one, and any replaced part goes back
        /// through GiveSpare, whose text names where it went.
        /// </summary>
        private string InstallPart(PcData pc, string id)
        {
            PartDef part = Hardware.Get(id);
            RigState rig = RigOf(pc);
            if (part == null || SpareCount(id) <= 0) return "You don't have that part.";
            string old = null;
            string oldWent = null;
            switch (part.Kind)
            {
                // The spare is taken only once a slot is found, so a full card or ASIC bank leaves
                // the spare untouched.
                case PartKind.GPU:
                    for (int i = 0; i < rig.Gpu.Length; i++)
                    {
                        if (rig.Gpu[i] == null)
                        {
                            TakeSpare(id);
                            rig.Gpu[i] = id;
                            return part.Short + " installed in card slot " + (i + 1).ToString() + ".";
                        }
                    }
                    return "All 4 card slots are full. Remove a card first.";
                case PartKind.ASIC:
                    for (int i = 0; i < rig.Asic.Length; i++)
                    {
                        if (rig.Asic[i] == null)
                        {
                            TakeSpare(id);
                            rig.Asic[i] = id;
                            return part.Short + " connected (ASIC port " + (i + 1).ToString() + ").";
                        }
                    }
                    return "Both ASIC ports are used. Remove one first.";
                case PartKind.RAM:
                    for (int i = 0; i < rig.Ram.Length; i++)
                    {
                        if (rig.Ram[i] == null)
                        {
                            TakeSpare(id);
                            rig.Ram[i] = id;
                            return part.Short + " installed in memory slot " + (i + 1).ToString() + ".";
                        }
                    }
                    // Both slots full: replace the weaker stick.
                    int weaker = Hardware.Get(rig.Ram[0]).Tier <= Hardware.Get(rig.Ram[1]).Tier ? 0 : 1;
                    TakeSpare(id);
                    old = rig.Ram[weaker];
                    rig.Ram[weaker] = id;
                    break;
                case PartKind.CPU:
                    TakeSpare(id);
                    old = rig.Cpu;
                    rig.Cpu = id;
                    break;
                case PartKind.PSU:
                    TakeSpare(id);
                    old = rig.Psu;
                    rig.Psu = id;
                    break;
                default:
                    TakeSpare(id);
                    old = rig.Cooler;
                    rig.Cooler = id;
                    break;
            }
            if (old != null) oldWent = GiveSpare(old);
            return part.Short + " installed." + (old != null ? " The old " + Hardware.Get(old).Short + " went to " + oldWent + "." : "");
        }

        /// <summary>
        /// Clears the slot before GiveSpare, so the part is never both installed and spare.
        /// </summary>
        private string RemovePart(PcData pc, int slot)
        {
            RigState rig = RigOf(pc);
            string id = SlotPart(rig, slot);
            if (id == null) return "That slot is empty.";
            SetSlot(rig, slot, null);
            return Hardware.Get(id).Short + " moved to " + GiveSpare(id) + ".";
        }

        /// <summary>
        /// The slot layout is 0-3 cards, 4 processor, 5-6 ASIC ports, 7 power supply, 8 cooling, 9
        /// up to SlotBoard-1 memory, then board, SSD and drive bay, and fans from SlotFan0. SetSlot
        /// and SlotName must use the same layout.
        /// </summary>
        private static string SlotPart(RigState r, int slot)
        {
            if (slot < 4) return r.Gpu[slot];
            if (slot == 4) return r.Cpu;
            if (slot < 7) return r.Asic[slot - 5];
            if (slot == 7) return r.Psu;
            if (slot == 8) return r.Cooler;
            if (slot < SlotBoard) return r.Ram[slot - 9];
            if (slot == SlotBoard) return r.Board;
            if (slot == SlotSsd) return r.Ssd;
            if (slot == SlotHdd) return r.Hdd;
            return slot - SlotFan0 < FanSlots ? r.Fans[slot - SlotFan0] : null;
        }

        /// <summary>
        /// Uses the same layout as SlotPart. A slot past the last fan changes nothing.
        /// </summary>
        private static void SetSlot(RigState r, int slot, string id)
        {
            if (slot < 4) r.Gpu[slot] = id;
            else if (slot == 4) r.Cpu = id;
            else if (slot < 7) r.Asic[slot - 5] = id;
            else if (slot == 7) r.Psu = id;
            else if (slot == 8) r.Cooler = id;
            else if (slot < SlotBoard) r.Ram[slot - 9] = id;
            else if (slot == SlotBoard) r.Board = id;
            else if (slot == SlotSsd) r.Ssd = id;
            else if (slot == SlotHdd) r.Hdd = id;
            else if (slot - SlotFan0 < FanSlots) r.Fans[slot - SlotFan0] = id;
        }

        /// <summary>
        /// Labels are one-based within each group. For example, slot 5 is ASIC port 1 and slot 9 is
        /// memory slot 1.
        /// </summary>
        private static string SlotName(int slot)
        {
            if (slot < 4) return "Card slot " + (slot + 1).ToString();
            if (slot == 4) return "Processor";
            if (slot < 7) return "ASIC port " + (slot - 4).ToString();
            if (slot == 7) return "Power supply";
            if (slot == 8) return "Cooling";
            if (slot < SlotBoard) return "Memory slot " + (slot - 8).ToString();
            if (slot == SlotBoard) return "Motherboard";
            if (slot == SlotSsd) return "M.2 SSD";
            if (slot == SlotHdd) return "Drive bay";
            return FanSlotName(slot - SlotFan0);
        }

        // Tears the rig down. Parts of the start kit are kept back (and taken from the box if already there);
        // everything else goes to the spares.
        private void ReturnRigParts(PcData pc)
        {
            RigState rig = RigOf(pc);
            // StockSet is counted as a multiset. If it lists an id twice, two installed copies are
            // held back and a third goes to the spares.
            Dictionary<string, int> stock = new Dictionary<string, int>();
            foreach (string id in StockSet) stock[id] = (stock.ContainsKey(id) ? stock[id] : 0) + 1;
            for (int slot = 0; slot < SlotCount; slot++)
            {
                string id = SlotPart(rig, slot);
                if (id == null) continue;
                if (stock.ContainsKey(id) && stock[id] > 0) stock[id]--;
                else GiveSpare(id);
            }
            // Kit parts that were not installed are taken from the box instead, but never more
            // than it holds.
            foreach (KeyValuePair<string, int> left in stock)
                if (left.Value > 0) BoxAdd(left.Key, -Mathf.Min(left.Value, BoxCount(left.Key)));
        }

        /// <summary>
        /// The current dollar value of all unsent coins.
        /// </summary>
        private float PendingUsd()
        {
            float usd = 0f;
            for (int i = 0; i < coins.Count; i++) usd += pending[i] * coins[i].Price;
            return usd;
        }

        /// <summary>
        /// Moves one coin's pending amount into the owned balance. Pending is zeroed first, and a
        /// WalletSent error is ignored, so the amount is always credited once. It records history
        /// and flags the views to refresh.
        /// </summary>
        private string SendMined(int coin)
        {
            if (coin < 0 || coin >= coins.Count || pending[coin] <= 0f) return "Nothing to send.";
            Coin c = coins[coin];
            float units = pending[coin];
            float usd = units * c.Price;
            pending[coin] = 0f;
            try
            {
                WalletSent(coin, units);
            }
            catch
            {
            }
            c.Owned += units;
            minedUsd += usd;
            AddHistory("MINED", c.Symbol, units, c.Price, usd);
            forceRefresh = true;
            sparkDirty = true;
            return "Sent " + FmtQty(units) + " " + c.Symbol + " ($" + usd.ToString("N2", Inv) + ") to your Crypto app.";
        }

        /// <summary>
        /// The dollar total is added before SendMined zeroes pending[i], so it is summed first.
        /// </summary>
        private string SendAllMined()
        {
            int sent = 0;
            float usd = 0f;
            for (int i = 0; i < coins.Count; i++)
            {
                if (pending[i] > 0f)
                {
                    usd += pending[i] * coins[i].Price;
                    SendMined(i);
                    sent++;
                }
            }
            return sent == 0 ? "Nothing to send yet." : "Sent " + sent.ToString() + " coin" + (sent > 1 ? "s" : "") + " worth $" + usd.ToString("N2", Inv) + " to your Crypto app.";
        }

        /// <summary>
        /// Empty slots are saved as "-" so the comma and semicolon fields keep their positions.
        /// </summary>
        private static string Slot(string s)
        {
            return string.IsNullOrEmpty(s) ? "-" : s;
        }

        private static string Unslot(string s)
        {
            // Reads "-", empty text or an id Hardware.Get does not know as an empty slot.
            return s == "-" || string.IsNullOrEmpty(s) || Hardware.Get(s) == null ? null : s;
        }

        /// <summary>
        /// Writes one PCH line. Temperature keeps 2 decimals, the totals use round-trip "R" format,
        /// the 24 hourly values keep 3 decimals each, and the line ends with a ";v2" marker.
        /// </summary>
        private void RigAppendSave(StringBuilder sb, PcData pc)
        {
            RigState rig = RigOf(pc);
            sb.Append("PCH;").Append(pc.Id).Append(';').Append(rig.On ? 1 : 0).Append(';')
              .Append(string.Join(",", Array.ConvertAll<string, string>(rig.Gpu, Slot))).Append(';')
              .Append(Slot(rig.Cpu)).Append(';')
              .Append(string.Join(",", Array.ConvertAll<string, string>(rig.Asic, Slot))).Append(';')
              .Append(Slot(rig.Psu)).Append(';').Append(Slot(rig.Cooler)).Append(';')
              .Append(rig.ShaCoin).Append(';').Append(rig.ScryptCoin).Append(';')
              .Append(rig.Temp.ToString("0.##", Inv)).Append(';')
              .Append(rig.TotalUsd.ToString("R", Inv)).Append(';')
              .Append(rig.PowerUsd.ToString("R", Inv)).Append(';')
              .Append(rig.UptimeMin).Append(';').Append(rig.HourSlot).Append(';');
            for (int hour = 0; hour < 24; hour++)
            {
                if (hour > 0) sb.Append(',');
                sb.Append(rig.Hour[hour].ToString("0.###", Inv));
            }
            sb.Append(';').Append(string.Join(",", Array.ConvertAll<string, string>(rig.Ram, Slot)));
            sb.Append(';').Append(Slot(rig.Board)).Append(';').Append(Slot(rig.Ssd)).Append(';').Append(Slot(rig.Hdd)).Append(';').Append(string.Join(",", Array.ConvertAll<string, string>(rig.Fans, Slot))).Append(";v2");
            sb.Append('\n');
        }

        /// <summary>
        /// Writes one BOX line per box entry. A PWR line is written only when there is debt.
        /// </summary>
        private void MiningAppendSave(StringBuilder sb)
        {
            foreach (KeyValuePair<string, int> entry in partsBox) sb.Append("BOX;").Append(entry.Key).Append(';').Append(entry.Value).Append('\n');
            if (powerDebt > 0f) sb.Append("PWR;").Append(powerDebt.ToString("R", Inv)).Append('\n');
        }
    }
}
