using System.Collections.Generic;
using UnityEngine;

namespace CryptoMod
{
    // ---------------------------------------------------------------
    // Public API for OTHER MelonLoader mods.
    //
    //   if (CryptoTraderApi.IsReady)
    //   {
    //       CryptoTraderApi.GiveCoins("BTC", 100f);
    //       float price    = CryptoTraderApi.GetPrice("BTC");
    //       string folder  = CryptoTraderApi.SaveFolder;
    //   }
    //
    // Every call is safe to make even before the game / mod finished loading:
    // a mutating call simply returns false (or 0) until IsReady is true. Call these
    // from Unity/MelonLoader hooks (OnUpdate etc.), not background threads.
    // ---------------------------------------------------------------
    public static class CryptoTraderApi
    {
        /// <summary>
        /// Being const, this value is copied into a calling mod when that mod is compiled. A caller
        /// therefore sees the version it was built against, not the one loaded at run time.
        /// </summary>
        public const string Version = Core.ModVersion;

        /// <summary>
        /// This reads Core.Instance on every access rather than caching it, so each call sees the
        /// current instance. It is null until the mod loads, and most members below test it.
        /// </summary>
        private static Core Mod { get { return Core.Instance; } }

        /// <summary>True once the Crypto Trader mod has finished loading.</summary>
        public static bool IsReady { get { return Mod != null && Mod.ApiReady; } }

        /// <summary>Folder the mod's save lives in. Null if the mod isn't loaded.</summary>
        public static string SaveFolder { get { return Mod != null ? Mod.ApiSaveFolder : null; } }

        // ------------------------------------------------------------------
        // Computers
        // ------------------------------------------------------------------
        public static int ComputerCount { get { return IsReady ? Mod.ApiComputers().Count : 0; } }
        /// <summary>
        /// When not ready, each call returns a new empty list, so callers may add to it freely.
        /// </summary>
        public static List<ComputerInfo> GetComputers() { return IsReady ? Mod.ApiComputers() : new List<ComputerInfo>(); }

        /// <summary>True while the player is choosing where to put a computer. False if the mod isn't ready.</summary>
        public static bool IsPlacingComputer { get { return IsReady && Mod.ApiPlacing; } }
        /// <summary>True while the computer screen app is open. False if the mod isn't ready.</summary>
        public static bool IsUsingComputer { get { return IsReady && Mod.ApiUsing; } }

        /// <summary>Put a computer into PLACE mode.
        /// Returns false if none is available or the mod isn't ready.</summary>
        public static bool StartPlacingComputer() { return IsReady && Mod.ApiStartPlacing(); }

        /// <summary>Put computers[id] into MOVE mode.
        /// Returns false if id is unknown or the mod isn't ready.</summary>
        public static bool MoveComputer(int id) { return IsReady && Mod.ApiMove(id); }

        /// <summary>Open computers[id]. Returns false if the mod isn't ready.</summary>
        public static bool OpenComputer(int id) { return IsReady && Mod.ApiOpen(id); }

        /// <summary>Remove a computer. Returns false if the mod isn't ready or id is unknown.</summary>
        public static bool RemoveComputer(int id) { return IsReady && Mod.ApiRemove(id); }

        /// <summary>Remove every computer. Returns how many were removed (0 if the mod isn't ready).</summary>
        public static int RemoveAllComputers() { return IsReady ? Mod.ApiRemoveAll() : 0; }

        /// <summary>Rebuild every placed computer's in-world model.</summary>
        public static void RebuildComputerModels() { if (IsReady) Mod.ApiRebuildModels(); }

        // ------------------------------------------------------------------
        // Market — the same coins you see in the Crypto Trader app.
        // ------------------------------------------------------------------
        public static string[] CoinSymbols { get { return Mod != null ? Mod.ApiSymbols() : new string[0]; } }

        /// <summary>Current price of a coin. 0 if the mod isn't loaded.</summary>
        public static float GetPrice(string symbol) { return Mod != null ? Mod.ApiPrice(symbol) : 0f; }

        /// <summary>How much of a coin you hold. 0 if not ready.</summary>
        public static float GetOwned(string symbol) { return IsReady ? Mod.ApiOwned(symbol) : 0f; }

        /// <summary>Gift coins, in coin units.
        /// Returns false if the mod isn't ready or the symbol is unknown.</summary>
        public static bool GiveCoins(string symbol, float units) { return IsReady && Mod.ApiGive(symbol, units); }

        /// <summary>Fire a random market event.
        /// Returns false if the mod isn't ready yet.</summary>
        public static bool TriggerMarketEvent() { return IsReady && Mod.ApiEvent(); }

        /// <summary>Jump the market forward.</summary>
        public static void FastForwardMarket(int minutes) { if (IsReady) Mod.ApiFastForward(minutes); }

        /// <summary>Whether the market events are running.</summary>
        public static bool EventsEnabled
        {
            // Events are gated only on a loaded Core, not on IsReady, so they can be read and
            // toggled before the mod finishes loading.
            get { return Mod != null && Mod.ApiEventsOn; }
            set { if (Mod != null) Mod.ApiEventsOn = value; }
        }

        // ------------------------------------------------------------------
        // Parts
        // ------------------------------------------------------------------

        /// <summary>Catalogue part ids.</summary>
        public static string[] PartIds
        {
            get
            {
                // This getter never checks Mod, so the catalogue is readable without a loaded mod.
                // Hardware.Init runs on every read, before All is used.
                Hardware.Init();
                // ToArray returns a new array on each read, so callers may change it without
                // touching the catalogue.
                return Hardware.All.ConvertAll(d => d.Id).ToArray();
            }
        }
        /// <summary>
        /// An unknown id comes back unchanged as its own name, so a caller always gets a
        /// displayable string.
        /// </summary>
        public static string PartName(string id) { var d = Hardware.Get(id); return d != null ? d.Name : id; }
        /// <summary>
        /// Unlike PartName, an unknown id gives an empty string here, not the id.
        /// </summary>
        public static string PartKindName(string id) { var d = Hardware.Get(id); return d != null ? Hardware.KindName(d.Kind) : ""; }
        public static Texture2D PartIcon(string id)
        {
            var d = Hardware.Get(id);
            // Both an unknown id and a part without an icon sprite end in null, never an exception
            // from this method.
            var s = d != null ? Hardware.Icon(d) : null;
            return s != null ? s.texture : null;
        }

        /// <summary>Give <paramref name="count"/> of a part. No-op if not ready.</summary>
        public static void GivePart(string id, int count)
        {
            if (IsReady) Mod.ApiGivePart(id, count);
        }
        /// <summary>How many of a part are in the parts box. 0 if the mod isn't ready.</summary>
        public static int PartsBoxCount(string id) { return IsReady ? Mod.ApiBoxCount(id) : 0; }
        /// <summary>Empty the parts box.</summary>
        public static void ClearPartsBox() { if (IsReady) Mod.ApiClearBox(); }

        // ------------------------------------------------------------------
        // Mining speed
        // ------------------------------------------------------------------

        /// <summary>How much faster computers mine, as a multiple of real time.
        /// Clamped to 1..1000. 1 if the mod isn't loaded.</summary>
        public static float MiningSpeed
        {
            // Like the events toggle, this needs only a loaded Core, not IsReady, so the speed can
            // be set early.
            get { return Mod != null ? Mod.MiningSpeed : 1f; }
            // Out-of-range values are pinned rather than rejected: 0.5 becomes 1 and 5000 becomes
            // 1000.
            set { if (Mod != null) Mod.MiningSpeed = Mathf.Clamp(value, 1f, 1000f); }
        }

        /// <summary>Credit mining for `minutes`. No-op if not ready.</summary>
        public static void SimulateMining(int minutes) { if (IsReady) Mod.ApiSimulateMining(minutes); }

        /// <summary>Summary of a computer's rigs as a string. Empty if not ready.</summary>
        public static string GetRigSummary(int computerId) { return IsReady ? Mod.ApiRigSummary(computerId) : ""; }

        /// <summary>USD in the mod's mining wallet. 0 if not ready.</summary>
        public static float MinedWalletUsd { get { return IsReady ? Mod.ApiWalletUsd() : 0f; } }

        // ------------------------------------------------------------------
        // Held-box tuning (developers only) — nudge the computer box in your hand live.
        // ------------------------------------------------------------------
        public static Vector3 HeldBoxOffset { get { return Core.HeldOffset; } set { Core.HeldOffset = value; } }
        /// <summary>
        /// The held-box values go straight to Core's statics, with no readiness check and no
        /// clamping.
        /// </summary>
        public static float HeldBoxPitch { get { return Core.HeldPitch; } set { Core.HeldPitch = value; } }
        public static float HeldBoxYaw { get { return Core.HeldYaw; } set { Core.HeldYaw = value; } }

        // ------------------------------------------------------------------
        // Meeting Byte in person (the computer dealer)
        // ------------------------------------------------------------------

        /// <summary>What the mod knows about the meeting. "mod not loaded" until the mod is loaded.</summary>
        public static string MeetingState { get { return Mod != null ? Mod.ApiMeetState() : "mod not loaded"; } }

        /// <summary>Trigger the meeting now at the given spot. No-op if the mod isn't loaded.</summary>
        public static void MeetNow(int spot) { if (Mod != null) Mod.ApiMeetNow(spot); }

        /// <summary>Add a meeting spot at the player's position and facing.</summary>
        public static void AddMeetSpotHere() { Core.ApiAddSpotHere(); }

        /// <summary>Remove a spot from the roster. <paramref name="i"/> is 0-based.</summary>
        public static void RemoveMeetSpot(int i) { if (Mod != null) Mod.ApiRemoveSpot(i); }

        /// <summary>Move the player to a spot. Returns false if it can't.</summary>
        public static bool TeleportToMeetSpot(int i) { return Core.ApiTeleportToSpot(i); }

        /// <summary>Stop an in-progress meeting.</summary>
        public static void CancelMeeting() { if (Mod != null) Mod.ApiMeetCancel(); }

        /// <summary>How many meeting spots are on the roster.</summary>
        public static int MeetSpotCount { get { return Core.MeetSpots.Count; } }

        /// <summary>World position of spot <paramref name="i"/> (0-based), or zero if out of range.</summary>
        public static Vector3 GetMeetSpot(int i)
        {
            // Core.MeetSpots is static, so this works without a loaded mod. A negative index falls
            // into the same zero result as one past the end.
            return i >= 0 && i < Core.MeetSpots.Count ? Core.MeetSpots[i].Pos : Vector3.zero;
        }

        /// <summary>Heading (degrees) at spot <paramref name="i"/>; 0 if out of range.</summary>
        public static float GetMeetSpotYaw(int i)
        {
            // This uses the same bounds rule as GetMeetSpot, so a bad index yields 0, which is
            // indistinguishable from a real heading of 0.
            return i >= 0 && i < Core.MeetSpots.Count ? Core.MeetSpots[i].Yaw : 0f;
        }

        /// <summary>Save the live roster now.</summary>
        public static bool SaveMeetSpots() { return Core.SaveMeetSpots(); }

        /// <summary>Reset the roster to the defaults.</summary>
        public static void ResetMeetSpots() { Core.ResetMeetSpots(); }

        /// <summary>Put the computer box into the player's inventory.
        /// False if the mod isn't loaded or the item can't be given.</summary>
        public static bool GiveComputerBox() { return Mod != null && Mod.InvGive(Core.PcItemId); }

        // ------------------------------------------------------------------
        // Byte Chat (crypto chat with Byte on the phone)
        // ------------------------------------------------------------------

        /// <summary>What the chat on the phone is doing. "mod not loaded" until the mod is loaded.</summary>
        public static string ByteChatState { get { return Mod != null ? Mod.ApiByteState() : "mod not loaded"; } }

        /// <summary>Send the next text right now. No-op if the mod isn't loaded.</summary>
        public static void ByteTextNow() { if (Mod != null) Mod.ApiByteTextNow(); }

        /// <summary>Restart the chat. No-op if the mod isn't loaded.</summary>
        public static void ByteRestartChat() { if (Mod != null) Mod.ApiByteRestart(); }

        // ---- The dealer in person ------------------------------------------------

        /// <summary>The dealer's name.</summary>
        public static string SupplierName { get { return Core.SupplierName; } }

        /// <summary>Whether Byte is currently spawned.</summary>
        public static bool IsSupplierSpawned { get { return Mod != null && Mod.SupplierSpawned; } }

        /// <summary>Spawn Byte with his feet at <paramref name="feet"/>, facing <paramref name="yaw"/>.
        /// Returns false if the mod isn't ready or the spawn failed.</summary>
        public static bool SpawnSupplier(Vector3 feet, float yaw) { return IsReady && Mod.SpawnSupplier(feet, yaw); }

        /// <summary>Despawn Byte. No-op if the mod isn't loaded.</summary>
        public static void DespawnSupplier() { if (Mod != null) Mod.DespawnSupplier(); }

        /// <summary>The supplier's log. Empty if the mod isn't loaded.</summary>
        public static string SupplierLog { get { return Mod != null ? Mod.SupplierLog : ""; } }

        /// <summary>Byte's portrait texture, or null if there is none yet.</summary>
        public static Texture2D SupplierPortrait
        {
            get
            {
                // SupplierPicture may return null, for example before any photo exists. That case
                // and a missing mod both end in a null texture.
                var s = Mod != null ? Mod.SupplierPicture() : null;
                return s != null ? s.texture : null;
            }
        }

        /// <summary>Whether a real photo of Byte has been taken.</summary>
        public static bool HasSupplierPhoto { get { return Mod != null && Mod.HasSupplierPhoto; } }

        /// <summary>Take a fresh photo now. No-op if not ready.</summary>
        public static void RetakeSupplierPhoto() { if (IsReady) Mod.EnsureSupplierPhoto(true); }

        /// <summary>Whether a photo is currently being taken.</summary>
        public static bool SupplierPhotoBusy { get { return Mod != null && Mod.SupplierPhotoBusy; } }

        /// <summary>Save the current photo camera settings as the defaults.
        /// Returns false if they couldn't be saved.</summary>
        public static bool SavePhotoCameraAsDefault() { return Core.SavePhotoSettings(); }

        /// <summary>Reset the photo camera settings to the mod's own defaults.</summary>
        public static void ResetPhotoCamera() { Core.ResetPhotoSettings(); }

        // Live views of the photo camera's tunables.
        // Each clamps to its setter's own range.
        public static float PhotoDistance { get { return Core.PhotoDistance; } set { Core.PhotoDistance = Mathf.Clamp(value, 0.5f, 3f); } }
        /// <summary>
        /// The clamp pins out-of-range input rather than rejecting it: 90 becomes 40 and 2 becomes
        /// 8.
        /// </summary>
        public static float PhotoFov { get { return Core.PhotoFov; } set { Core.PhotoFov = Mathf.Clamp(value, 8f, 40f); } }
        /// <summary>
        /// The yaw is limited to 60 either side of zero, so -75 becomes -60.
        /// </summary>
        public static float PhotoYaw { get { return Core.PhotoYaw; } set { Core.PhotoYaw = Mathf.Clamp(value, -60f, 60f); } }
        /// <summary>
        /// The lift is limited to 0.3 either side of zero, so 1 becomes 0.3.
        /// </summary>
        public static float PhotoLift { get { return Core.PhotoLift; } set { Core.PhotoLift = Mathf.Clamp(value, -0.3f, 0.3f); } }
        /// <summary>
        /// A negative light value becomes 0, and anything above 8 becomes 8.
        /// </summary>
        public static float PhotoLight { get { return Core.PhotoLight; } set { Core.PhotoLight = Mathf.Clamp(value, 0f, 8f); } }

        // The dealer's look.
        /// <summary>The outfit slot names.</summary>
        public static string[] SupplierOutfitSlots { get { return Core.SupSlots; } }
        /// <summary>Options for a given slot; empty for an out-of-range slot.</summary>
        public static string[] GetSupplierOutfitOptions(int slot) { return slot >= 0 && slot < Core.SupOptions.Length ? Core.SupOptions[slot] : new string[0]; }
        /// <summary>Current option index in that slot; 0 if the mod isn't loaded or there's no such slot.</summary>
        public static int GetSupplierOutfit(int slot) { return Mod != null && slot >= 0 && slot < Mod.SupPick.Length ? Mod.SupPick[slot] : 0; }
        /// <summary>Set that slot's option; wraps around the option count.</summary>
        public static void SetSupplierOutfit(int slot, int option)
        {
            // A missing mod or a slot outside SupPick returns silently, leaving every pick
            // unchanged.
            if (Mod == null || slot < 0 || slot >= Mod.SupPick.Length) return;
            // The bounds check above uses Mod.SupPick.Length, but the divisor comes from
            // Core.SupOptions[slot]. This relies on SupOptions having an entry for every slot that
            // SupPick has.
            int n = Core.SupOptions[slot].Length;
            // C# keeps the sign of the dividend in %, so a plain option % n would give a negative
            // index for negative input. Adding n and taking % again maps any int into 0..n-1. With
            // 5 options, -1 becomes 4 and 7 becomes 2. The slot must have at least one option,
            // because n is the divisor.
            Mod.SupPick[slot] = ((option % n) + n) % n;
        }
        /// <summary>The colour names.</summary>
        public static string[] SupplierColorNames { get { return Core.SupColorNames; } }
        /// <summary>Current index into that colour list; 0 if the mod isn't loaded or there's no such slot.</summary>
        public static int GetSupplierColor(int slot) { return Mod != null && slot >= 0 && slot < Mod.SupColor.Length ? Mod.SupColor[slot] : 0; }
        /// <summary>Set that colour; wraps around the colour count.</summary>
        public static void SetSupplierColor(int slot, int color)
        {
            // A missing mod or a slot outside SupColor returns silently, leaving every colour
            // unchanged.
            if (Mod == null || slot < 0 || slot >= Mod.SupColor.Length) return;
            int n = Core.SupColorNames.Length;
            // This uses the same wrap as the outfit setter, but over the shared colour list, so
            // every slot has the same count. With 6 colours, -2 becomes 4. The colour list must
            // not be empty.
            Mod.SupColor[slot] = ((color % n) + n) % n;
        }
        /// <summary>The skin-tone names.</summary>
        public static string[] SupplierSkinNames { get { return Core.SupSkinNames; } }
        /// <summary>Current index into that tone list; 0 if the mod isn't loaded.</summary>
        public static int SupplierSkin { get { return Mod != null ? Mod.SupSkin : 0; } set { if (Mod != null) { int n = Core.SupSkinNames.Length; Mod.SupSkin = ((value % n) + n) % n; } } }
        /// <summary>Body build, 0..1; 0 if the mod isn't loaded.</summary>
        public static float SupplierBuild { get { return Mod != null ? Mod.SupWeight : 0f; } set { if (Mod != null) Mod.SupWeight = Mathf.Clamp01(value); } }
        /// <summary>The whole look as one persistable string. Empty if the mod isn't loaded.</summary>
        public static string SupplierLook { get { return Mod != null ? Mod.SupLookString() : ""; } set { if (Mod != null) Mod.SupLoadLookString(value); } }

        // ------------------------------------------------------------------
        // Bank (advanced)
        // ------------------------------------------------------------------
        public static float GetBankBalance() { return IsReady ? Mod.ApiBalance() : 0f; }

        /// <summary>Add money to the bank with a note. The amount can be negative (withdraw).
        /// No-op if the mod isn't ready.</summary>
        public static void AddBankMoney(float amount, string note) { if (IsReady) Mod.ApiAddMoney(amount, note); }
    }
}
