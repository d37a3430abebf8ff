/*
 * Checks the mod's hardware items and the whole life of a mining computer: registration, held box,
 * placement rules, logging in, its apps and power menu, moving, packing up, and reload. Placing
 * gives and equips the box, then clicks after a short wait to enter placement. Placed goes on to
 * aim at the origin and click to put the computer down. Both return sessions the caller disposes
 * with using. Item looks up a registered definition so its stack limit, price and name can be
 * checked.
 */
using System.Text.RegularExpressions;
using CryptoMod;
using Game;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The hardware items, the held computer box, placing a mining computer and using it.
    public class ComputerTests
    {
        /// <summary>
        /// The wait before lmb matters because a click right after equipping is ignored, as the
        /// first test shows.
        /// </summary>
        static Play Placing()
        {
            var p = new Play();
            p.Do("api GiveComputerBox", "equip cryptotrader_pc", "wait 0.5", "lmb", "wait 1");
            return p;
        }

        static Play Placed()
        {
            var p = Placing();
            p.Do("look 0 0 0", "lmb", "wait 1");
            return p;
        }

        /// <summary>
        /// Adds the same cryptotrader_ prefix the equip command uses. The cast throws if the
        /// registered item is not storable.
        /// </summary>
        static StorableItemDefinition Item(string id) => (StorableItemDefinition)Registry.GetItem("cryptotrader_" + id);

        [Fact]
        public void PartsAndTheComputerAreGameItemsAndTheHeldBoxStartsPlacing()
        {
            using var p = new Play();
            p.Do("wait 5");
            // Single fails if the registration message is logged zero or several times. The count
            // must equal every part plus one for the computer.
            var reg = Regex.Matches(p.Out.ToString(), @"Registered (\d+) hardware items \(boxes\) in the game\.");
            Assert.Equal((CryptoTraderApi.PartIds.Length + 1).ToString(), Assert.Single(reg).Groups[1].Value);
            Assert.All(CryptoTraderApi.PartIds, id => Assert.Equal(10, Item(id).StackLimit));
            var pc = Item("pc");
            // Compares all five properties at once as a tuple.
            Assert.Equal(("Mining Computer", EItemCategory.Tools, 1, 950f, 0.5f), (pc.Name, pc.Category, pc.StackLimit, pc.BasePurchasePrice, pc.ResellMultiplier));
            // Switching language renames the item at once, and switching back restores the English
            // name.
            p.App("click Nav4", "click SLang1", "wait 1");
            Assert.Equal("Ordenador de minería", pc.Name);
            p.Do("click SLang0", "wait 1", "phone");
            Assert.Equal("Mining Computer", pc.Name);

            // The box shows in front of the camera; the click right after equipping is ignored.
            p.Do("api GiveComputerBox", "equip cryptotrader_pc", "lmb", "wait 1");
            var cam = Camera.main.transform;
            // A dot above 0.3 means the box lies in front of the camera.
            Assert.True(Vector3.Dot(GameHost.Find("CryptoTrader_HeldBox(Clone)/Box").transform.position - cam.position, cam.forward) > 0.3f);
            // The first lmb, sent with no wait after equipping, left placement off. A later click
            // turns it on.
            Assert.False(CryptoTraderApi.IsPlacingComputer);
            Assert.Contains("PlaceHint/Tag/T: Aim at the floor", p.Do("lmb", "wait 1", "screen"));
            Assert.True(CryptoTraderApi.IsPlacingComputer);
        }

        [Fact]
        public void APlacedComputerTakesTheBoxStocksItsStorageAndComesBackAfterLoad()
        {
            using var p = Placing();
            // The wheel and R key turn the preview before it is placed.
            Assert.Contains("Place here", p.Do("look 0 0 0", "wheel -2", "key R", "screen"));
            var o = p.Do("lmb", "screen", "status");
            Assert.Contains("Empty case placed", o);
            Assert.Contains("inventory: empty", o);
            // Placing stocks one mb0 box and three fan0 boxes in the computer's storage.
            Assert.Equal((1, 3), (CryptoTraderApi.PartsBoxCount("mb0"), CryptoTraderApi.PartsBoxCount("fan0")));
            var c = Assert.Single(CryptoTraderApi.GetComputers());
            Assert.Equal((255f, "Home"), (c.Yaw, c.Property));   // faces the player (180), -15, +90
            Assert.Contains("CryptoTrader_PC_1/Screen/Lock/Host: CRYPTO-OS v5.4  -  MINER-01", p.Do("wait 1", "screen"));

            p.Do("save", "leave", "load save", "wait 2");
            // Right after load the computer is not there yet. After 1.5 more it exists under the
            // property's container at the exact saved position.
            Assert.DoesNotContain("CryptoTrader_PC_1", p.Do("screen"));
            Assert.Contains("Property_Home/Container/CryptoTrader_PC_1/Screen/Lock/E: PRESS E TO LOG IN", p.Do("wait 1.5", "screen"));
            Assert.Equal(c.Position, GameHost.Find("CryptoTrader_PC_1").transform.position);
        }

        [Fact]
        public void PlacingIsRefusedOffTheFloorOutsideTheOwnedPropertyAndWithoutRoom()
        {
            using var p = Placing();
            // Covers the refusals in turn: wall instead of floor, no space near 5.7, and outside
            // the owned property.
            p.Do("go 0 0 3");
            Assert.Contains("Aim at the floor", p.Do("look Wall_North", "screen"));
            Assert.Contains("No room here", p.Do("look 0 0 5.7", "screen"));
            p.Do("go 0 0 -5.5");
            Assert.Contains("Not your property", p.Do("look 0 0 -8", "lmb", "wait 0.5", "screen"));
            Assert.Empty(CryptoTraderApi.GetComputers());
            // Right-click cancels placement and the box is back in the inventory.
            Assert.Contains("*Mining Computer x1", p.Do("rmb", "wait 1", "status"));
            Assert.False(CryptoTraderApi.IsPlacingComputer);
        }

        [Fact]
        public void TheSeatedPlayerOpensEachAppByKeyAndClickAndUsesThePowerMenu()
        {
            using var p = Placed();
            Assert.Contains("Lock/E: PRESS E TO LOG IN", p.Do("screen"));
            p.Do("look CryptoTrader_PC_1", "interact", "wait 1");
            Assert.True(CryptoTraderApi.IsUsingComputer);
            Assert.False(HUD.Instance.canvas.enabled);
            // For each app, key i+1 opens it and Backspace closes it. Clicking Menu i opens the
            // same app, so menu order matches key order.
            string[] marks = { "push the lever up to start", "RACK 01", "INCOME PER HOUR", "Mining wallet" };
            for (int i = 0; i < 4; i++)
            {
                Assert.Contains(marks[i], p.Do("key " + (i + 1), "screen"));
                Assert.DoesNotContain(marks[i], p.Do("key Backspace", "screen"));
                Assert.Contains(marks[i], p.Do("click Menu" + i, "screen", "key Backspace"));
            }
            Assert.Contains("PowerMenu/OffL: > LOG OFF", p.Do("key P", "screen"));
            p.Do("click Off", "wait 1");
            Assert.False(CryptoTraderApi.IsUsingComputer);
            Assert.True(HUD.Instance.canvas.enabled);

            // Power then Move puts the computer back into placement mode. It is then set at
            // (1,0,1) and logged into again to leave with Escape.
            p.Do("interact", "wait 1", "click Power", "click Move", "wait 1");
            Assert.True(CryptoTraderApi.IsPlacingComputer);
            p.Do("look 1 0 1", "lmb", "wait 1", "go 1 0 -1", "look CryptoTrader_PC_1", "interact", "wait 1", "key Escape", "wait 1");
            Assert.True(Vector3.Distance(new Vector3(1, 0, 1), Assert.Single(CryptoTraderApi.GetComputers()).Position) < 0.01f);
            Assert.False(CryptoTraderApi.IsUsingComputer);

            // The first Pick click only asks for confirmation. The second packs the computer.
            Assert.Contains("PickL: Click again to pick up", p.Do("interact", "wait 1", "key P", "click Pick", "screen"));
            var o = p.Do("click Pick", "wait 0.5", "screen", "status");
            Assert.Contains("Computer packed into its box", o);
            Assert.Contains("inventory: Mining Computer x1", o);
            Assert.Empty(CryptoTraderApi.GetComputers());
            // Once packed, no computer remains and no mb0 box is counted.
            Assert.Equal(0, CryptoTraderApi.PartsBoxCount("mb0"));
            Assert.False(CryptoTraderApi.IsUsingComputer);
        }

        [Fact]
        public void PickingUpWithAFullInventoryIsRefused()
        {
            using var p = Placed();
            // Eight parts fill the inventory, so the pick is refused and the player stays seated
            // at the computer.
            foreach (var id in CryptoTraderApi.PartIds.Take(8)) p.Do("api GivePart " + id + " 1");
            p.Do("look CryptoTrader_PC_1", "interact", "wait 1", "key P", "click Pick");
            Assert.Contains("PickL: No room in your inventory", p.Do("click Pick", "screen"));
            Assert.Single(CryptoTraderApi.GetComputers());
            Assert.True(CryptoTraderApi.IsUsingComputer);
        }
    }
}
