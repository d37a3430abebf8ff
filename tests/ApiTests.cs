/*
 * Drives CryptoTraderApi through the `api` console command of a Play and checks the text that each
 * Do returns. Every test starts a Play with no save loaded, so the first calls must give their
 * refusing answers (False, 0, null or an empty string). Then it runs "load save" and checks that
 * the same calls act on the world, the inventory, the bank or the files. Some checks read the
 * API's static members directly or look objects up by name. One test puts the mining speed back to
 * 1 before it ends.
 */
using CryptoMod;
using Game;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    // CryptoTraderApi as another mod calls it (the start's `api` command): each group gives its
    // not-ready answer in the menu, then works on the loaded save.
    public class ApiTests
    {
        /// <summary>
        /// GameObject.Find by name gives null once the object is gone, and the removal checks rely
        /// on that.
        /// </summary>
        static GameObject Obj(string name) => GameObject.Find(name);

        [Fact]
        public void ComputersAreGivenPlacedOpenedAndRemoved()
        {
            using var p = new Play(load: false);
            var o = p.Do("api IsReady", "api SaveFolder", "api StartPlacingComputer", "api GiveComputerBox", "api ComputerCount");
            foreach (var s in new[] { "IsReady = False", "SaveFolder = null", "StartPlacingComputer = False", "GiveComputerBox = False", "ComputerCount = 0" })
                Assert.Contains(s, o);
            p.Do("load save");
            // After loading, the folder is reported in quotes and equals the Play's Save.
            Assert.Contains("SaveFolder = \"" + p.Save + "\"", p.Do("api SaveFolder"));
            Assert.Contains("inventory: Mining Computer x1", p.Do("api GiveComputerBox", "status"));
            // The held box follows the pose another mod sets.
            p.Do("equip Mining Computer", "api HeldBoxOffset 0 0 0");
            var box = GameHost.Find("Box").transform;
            Vector3 was = box.position, right = Camera.main.transform.right;
            p.Do("api HeldBoxOffset 0.5 0 0");
            // An x offset of 0.5 moves the box 0.5 along the camera's right, to within 0.01.
            Assert.True(Vector3.Distance(was + right * 0.5f, box.position) < 0.01f);
            p.Do("equip none", "api HeldBoxOffset 0 -0.26 0");
            // Pc.Place gives a box, enters placing, aims at the floor and clicks, so one computer
            // exists after it.
            p.Do(Pc.Place);
            Assert.Contains("ComputerCount = 1", p.Do("api ComputerCount"));
            Assert.Contains("{Id=1, Position=", p.Do("api GetComputers"));
            Assert.NotNull(Obj("CryptoTrader_PC_1"));
            // Opening computer 1 by its id counts as using it.
            Assert.Contains("IsUsingComputer = True", p.Do("api OpenComputer 1", "api IsUsingComputer"));
            Assert.Contains("RemoveComputer = True", p.Do("api RemoveComputer 1"));
            Assert.Null(Obj("CryptoTrader_PC_1"));
            // A second removal of the same id answers False because computer 1 no longer exists.
            Assert.Contains("RemoveComputer = False", p.Do("api RemoveComputer 1"));
        }

        [Fact]
        public void CoinsGivenShowInHoldingsAndTheSave()
        {
            using var p = new Play(load: false);
            // The coin list is fixed: all 40 symbols are there before any save is loaded.
            Assert.Equal(40, CryptoTraderApi.CoinSymbols.Count());   // known before a save
            var o = p.Do("api GiveCoins BTC 2", "api GetOwned BTC", "api TriggerMarketEvent");
            Assert.Contains("GiveCoins = False", o);
            Assert.Contains("GetOwned = 0", o);
            Assert.Contains("TriggerMarketEvent = False", o);
            p.Do("load save");
            // An unknown symbol is refused even with a save loaded.
            Assert.Contains("GiveCoins = False", p.Do("api GiveCoins NOPE 2"));
            Assert.Contains("GetOwned = 2", p.Do("api GiveCoins BTC 2", "api GetOwned BTC"));
            Assert.Contains("Market event:", p.Do("api TriggerMarketEvent"));
            float was = CryptoTraderApi.GetPrice("BTC");
            // Sixty seconds of market time move the BTC price, and the save then holds a C line
            // for BTC with the 2 coins given.
            p.Do("api FastForwardMarket 60", "save");
            Assert.NotEqual(was, CryptoTraderApi.GetPrice("BTC"));
            Assert.Contains(p.SaveLines, l => l.StartsWith("C;BTC;2;"));
        }

        [Fact]
        public void PartsGivenFillTheInventoryThenTheBox()
        {
            using var p = new Play(load: false);
            Assert.Contains("PartsBoxCount = 0", p.Do("api GivePart gpu1 3", "api PartsBoxCount gpu1"));
            p.Do("load save");
            // Of the 100 gpu1 given, the status lists ten in the inventory and the saved BOX line
            // holds 20; clearing the box takes those 20 away, which leaves 80 counted.
            Assert.Contains("PartsBoxCount = 100", p.Do("api GivePart gpu1 100", "api PartsBoxCount gpu1"));
            Assert.Contains("ASUS TUF RTX 3060 12GB x10", p.Do("status"));
            p.Do("save");
            Assert.Contains("BOX;gpu1;20", p.SaveLines);
            Assert.Contains("PartsBoxCount = 80", p.Do("api ClearPartsBox", "api PartsBoxCount gpu1"));
        }

        [Fact]
        public void SimulatedMiningFillsTheWalletAtTheSetSpeed()
        {
            using var p = new Play(load: false);
            var o = p.Do("api MiningSpeed 5000", "api SimulateMining 60", "api MinedWalletUsd", "api GetRigSummary 1");
            // Before a save the speed is still taken, held to at most 1000 (5000 is answered as
            // 1000), while the simulation, the wallet and the rig summary give nothing.
            Assert.Contains("MiningSpeed = 1000", o);
            Assert.Contains("MinedWalletUsd = 0", o);
            Assert.Contains("GetRigSummary = \"\"", o);
            // Speed 1 is restored before loading, so the reference mining below runs at normal
            // speed.
            p.Do("api MiningSpeed 1", "load save");
            p.Do(Pc.Place);
            // An ASIC plugged in from the Hardware app's bin, the Miner's lever up.
            p.Do("api GivePart asic1 1", "api OpenComputer 1", "key 2", "click Bin/P0/Inst", "key Backspace", "key 1", "click Content/Lever");
            Assert.Contains("GetRigSummary = \"MINING", p.Do("api GetRigSummary 1"));
            // The reference amount: 600 seconds at speed 1.
            p.Do("api SimulateMining 600");
            float one = CryptoTraderApi.MinedWalletUsd;
            Assert.True(one > 0);
            p.Do("api MiningSpeed 10", "api SimulateMining 60");
            // Ten times the speed: an hour mines what ten did (the coin's price moves a little).
            Assert.InRange(CryptoTraderApi.MinedWalletUsd / one, 1.9f, 2.1f);
            // The test leaves the speed at 1 when it ends.
            p.Do("api MiningSpeed 1");
        }

        [Fact]
        public void AMeetingStartedShowsItsStateAndSpotsAreKept()
        {
            using var p = new Play(load: false);
            // ResetMeetSpots first puts the spot list back to its default, which the counts below
            // rely on; with no save, MeetNow starts nothing.
            Assert.Contains("MeetingState = \"No meeting", p.Do("api ResetMeetSpots", "api MeetNow 0", "api MeetingState"));
            Assert.Contains("TeleportToMeetSpot = False", p.Do("api TeleportToMeetSpot 0"));
            p.Do("load save");
            // MeetNow 1 is reported as spot 2, and the meeting keeps a quest object in the world
            // until it is cancelled.
            Assert.Contains("MeetingState = \"Meeting at spot 2", p.Do("api MeetNow 1", "api MeetingState"));
            Assert.NotNull(Obj("CryptoTrader_MeetByteQuest"));
            Assert.Contains("MeetingState = \"No meeting", p.Do("api CancelMeeting", "api MeetingState"));
            Assert.Null(Obj("CryptoTrader_MeetByteQuest"));
            // The player is moved to spot 2 and a spot is added where they stand, so the new spot
            // sits at spot 2's position; saving then writes the file.
            p.Do("api TeleportToMeetSpot 2", "api AddMeetSpotHere", "api SaveMeetSpots");
            Assert.True(Vector3.Distance(CryptoTraderApi.GetMeetSpot(2), PlayerMovement.Instance.transform.position) < 0.5f);
            // The default list holds 7 spots, so one added gives 8, and the file has one line per
            // spot.
            Assert.Contains("MeetSpotCount = 8", p.Do("api MeetSpotCount"));
            string file = p.UserData("CryptoTrader_MeetSpots.txt");
            Assert.Equal(8, File.ReadAllLines(file).Length);
            // Removing spot 7 brings the count back to 7; a reset then deletes the saved file.
            Assert.Contains("MeetSpotCount = 7", p.Do("api RemoveMeetSpot 7", "api MeetSpotCount"));
            p.Do("api ResetMeetSpots");
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ByteTextsNowAndSpawnsInTheWorld()
        {
            using var p = new Play(load: false);
            // The supplier can't be spawned without a save.
            Assert.Contains("SpawnSupplier = False", p.Do("api SpawnSupplier 1 0 3 90"));
            p.Do("load save");
            Assert.Contains("0 messages", p.Do("api ByteChatState"));
            // ByteTextNow sends the first message, and two seconds later it shows in the messages.
            Assert.Contains("them: yo. heard you're into crypto.", p.Do("api ByteTextNow", "wait 2", "msgs"));
            // Restarting the chat clears it back to 0 messages.
            Assert.Contains(", 0 messages", p.Do("api ByteRestartChat", "api ByteChatState"));
            Assert.Contains("SpawnSupplier = True", p.Do("api SpawnSupplier 1 0 3 90"));
            // The first three numbers given to SpawnSupplier are the position the body is placed
            // at, here (1, 0, 3), and the log records that position with two decimals.
            Assert.Equal(new Vector3(1, 0, 3), ByteSteps.Body().transform.position);
            Assert.Contains("Spawned at (1.00,0.00,3.00)", p.Do("api SupplierLog"));
            // Despawning takes effect after a short wait, and after it no body is found.
            Assert.Contains("IsSupplierSpawned = False", p.Do("api DespawnSupplier", "wait 0.1", "api IsSupplierSpawned"));
            Assert.Null(ByteSteps.Body());
        }

        [Fact]
        public void ByteLookAndPhotoCameraSettingsAreKept()
        {
            using var p = new Play(load: false);
            // No photo is taken before a save, so the photo is never busy.
            Assert.Contains("SupplierPhotoBusy = False", p.Do("api RetakeSupplierPhoto", "api SupplierPhotoBusy"));
            p.Do("load save");
            // Out-of-range look values are accepted and reported by name; build 2 is reported as
            // Build=1.
            var o = p.Do("api SetSupplierOutfit 0 -1", "api SetSupplierColor 0 -2", "api SupplierSkin -1", "api SupplierBuild 2", "api SupplierLook");
            Assert.Contains("SupplierLook = \"Hair=None/Orange;", o);
            Assert.Contains(";Skin=Dark;Build=1\"", o);
            string file = p.UserData("CryptoTrader_PhotoCamera.txt");
            // The file holds the five camera settings in the order they were set, each held to its
            // range: fov 90 becomes 40, distance 9 becomes 3, yaw -75 becomes -60, lift 1 becomes
            // 0.3 and light -1 becomes 0.
            p.Do("api PhotoFov 90", "api PhotoDistance 9", "api PhotoYaw -75", "api PhotoLift 1", "api PhotoLight -1", "api SavePhotoCameraAsDefault");
            Assert.Equal("40;3;-60;0.3;0", File.ReadAllText(file));
            // A reset followed by a save writes the default values instead.
            p.Do("api ResetPhotoCamera", "api SavePhotoCameraAsDefault");
            Assert.Equal("11.25;1.73;0;0.1;3", File.ReadAllText(file));
        }

        [Fact]
        public void MoneyAddedIsInTheBank()
        {
            using var p = new Play(load: false);
            // Money added with no save loaded is lost, so the balance stays 0.
            Assert.Contains("GetBankBalance = 0", p.Do("api AddBankMoney 100 gift", "api GetBankBalance"));
            // With the bank set to 2000, adding 100 gives 2100, which status shows with two
            // decimals and which is recorded as the last transaction with its note.
            p.Do("load save", "set bank 2000");
            Assert.Contains("GetBankBalance = 2100", p.Do("api AddBankMoney 100 gift", "api GetBankBalance"));
            Assert.Contains("bank 2100.00", p.Do("status"));
            Assert.Equal("gift", MoneyManager.Instance.Transactions.Last().Note);
        }
    }
}
