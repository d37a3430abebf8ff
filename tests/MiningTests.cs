/*
 * Tests the mining simulation: earnings into the mined wallet, power billing, the status line that
 * blocks a rig, overheating, the miner, hardware, stats and wallet apps, and what the save keeps.
 * Each test starts from a session built with a part list, an on flag and extra save lines, and
 * most then log in before pressing app keys. Num pulls numbers out of screen text so amounts can
 * be compared.
 */
using System.Text.RegularExpressions;
using CryptoMod;
using Il2CppScheduleOne.Money;
using Xunit;

namespace Tests
{
    public class MiningTests
    {
        /// <summary>
        /// Finds the label, skips an optional $, captures digits, dots and commas, drops the commas
        /// and parses in invariant culture. For example, "MV0: $1,234.50" gives 1234.5. With no
        /// match the captured value is empty and float.Parse throws.
        /// </summary>
        static float Num(string s, string after) => float.Parse(Regex.Match(s, Regex.Escape(after) + @"\$?([0-9.,]+)").Groups[1].Value.Replace(",", ""), System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void ARunningRigMinesIntoTheWalletPaysItsPowerAndIsSavedWithTheGame()
        {
            using var p = Pc.Load(Pc.Stock, on: true, more: Pc.Box("fan1"));
            p.Do("wait 1000");
            float wallet = CryptoTraderApi.MinedWalletUsd;
            // After 1000 waited the wallet must exceed $1, and exactly one electricity charge of
            // -1 must be recorded, checked to 2 decimals.
            Assert.True(wallet > 1f, "mined $" + wallet);
            Assert.Equal(-1f, MoneyManager.Instance.Transactions.Single(t => t.Note == "Electricity (mining)").Total, 2);
            p.Do("save");
            var lines = p.SaveLines;
            // The save must hold the computer line, the hardware line with its slots, the boxed
            // fan1, the leftover power debt and the XMR coin line.
            Assert.Contains("PC;1;0;0;-0.06;180", lines);
            Assert.Contains(lines, l => l.StartsWith("PCH;1;1;-,-,-,-;cpu0;-,-;psu0;cool0;") && l.EndsWith(";ram0,-;mb0;ssd0;-;fan0,fan0,fan0,-,-,-,-,-,-,-;v2"));
            Assert.Contains("BOX;fan1;1", lines);
            Assert.Contains(lines, l => l.StartsWith("PWR;0."));
            Assert.Contains(lines, l => l.StartsWith("C;XMR;0;0;0.0"));
            p.Do("leave", "load save", "wait 4");
            Assert.StartsWith("MINING", CryptoTraderApi.GetRigSummary(1));
            // After reload the rig is mining again, and the wallet is within 0.1 of its value
            // before saving.
            Assert.InRange(CryptoTraderApi.MinedWalletUsd, wallet - 0.1f, wallet + 0.1f);
            Assert.Equal(1, CryptoTraderApi.PartsBoxCount("fan1"));
        }

        // What stops a switched-on rig, in the order the rig is checked.
        [Theory]
        [InlineData("", "NO MINING HARDWARE")]
        [InlineData("cpu0 cool0 ram0 ssd0 psu0", "NO MOTHERBOARD")]
        [InlineData("mb0 cool0 ram0 ssd0 psu0", "NO PROCESSOR")]
        [InlineData("mb0 cpu0 ram0 ssd0 psu0", "NO CPU COOLER")]
        [InlineData("mb0 cpu0 cool0 ssd0 psu0", "NO MEMORY")]
        [InlineData("mb0 cpu0 cool0 ram0 psu0", "NO SSD")]
        [InlineData("mb0 cpu0 cool0 ram0 ssd0 psu0 gpu1", "NOT ENOUGH POWER")]
        public void AMissingPartStopsTheRigWithItsStatus(string rig, string status)
        {
            using var p = Pc.Load(rig, on: true);
            // Carriage returns are stripped so the "\n" after the status matches on any line
            // ending.
            Assert.Contains("Lock/Status: " + status + "\n", p.Do("wait 60", "screen").Replace("\r", ""));
            Assert.Equal(0f, CryptoTraderApi.MinedWalletUsd);
        }

        [Fact]
        public void AnOverheatedRigCoolsDownAndMinesAgain()
        {
            using var p = Pc.Load("mb0 cpu3 cool0 ram0 ssd0 psu1", on: true);
            var seen = new List<string>();
            // Samples the status 12 times, 2 apart. Trim drops the trailing spaces the character
            // class can capture.
            for (int i = 0; i < 12; i++) seen.Add(Regex.Match(p.Do("wait 2", "screen"), @"Lock/Status: ([A-Z -]+)").Groups[1].Value.Trim());
            int hot = seen.IndexOf("OVERHEATED - COOLING DOWN");
            Assert.True(hot >= 0, string.Join(" / ", seen));
            // MINING must appear at or after the first overheated sample, showing the rig
            // recovered.
            Assert.Contains("MINING", seen.Skip(hot));
        }

        // Debt is billed to the bank in whole cents once it reaches a dollar.
        [Theory]
        [InlineData("1.237", "1998.77", 0.007f)]
        [InlineData("0.9", "2000.00", 0.9f)]
        public void ThePowerDebtIsBilledInWholeCents(string debt, string bank, float left)
        {
            // A debt of 1.237 bills 1.23, leaving 0.007 and a bank of 2000-1.23 = 1998.77. A debt
            // of 0.9 is under a dollar, so nothing is billed.
            using var p = Pc.Load(Pc.Stock, more: "PWR;" + debt + "\n");
            Assert.Contains("bank " + bank, p.Do("wait 6", "status", "save"));
            // Compared to 4 decimal places, since 0.007 is not exact as a float.
            Assert.Equal(left, Num(string.Join("\n", p.SaveLines), "PWR;"), 4);
        }

        [Fact]
        public void TheMinerAppSwitchesCoinAndTheLeverStopsAndStarts()
        {
            // With the ASIC added the miner shows BTC. Sw switches to BCH, and the lever stops and
            // restarts mining.
            using var p = Pc.Load(Pc.Stock + " asic1", on: true);
            p.Do(Pc.Use);
            var s = p.Do("key 1", "wait 0.5", "screen");
            Assert.Contains("Mon1/Scr/C: coin: BTC", s);
            Assert.Contains("Content/Status: ● MINING", s);
            Assert.Contains("LampT0: 2 GROUPS ONLINE", s);
            s = p.Do("click Sw", "wait 0.5", "screen");
            Assert.Contains("Msg: Now mining BCH with SHA-256.", s);
            Assert.Contains("Mon1/Scr/C: coin: BCH", s);
            s = p.Do("click Lever", "wait 0.5", "screen");
            Assert.Contains("Msg: Mining stopped.", s);
            Assert.Contains("Content/Status: ● STOPPED", s);
            Assert.Contains("Mon0/Scr/E: est. $", s);
            Assert.Contains("Msg: Mining started.", p.Do("click Lever", "wait 0.5", "screen"));
        }

        [Fact]
        public void TheHardwareAppPlugsInAndUnplugsAnAsicAndPagesTheBin()
        {
            using var p = Pc.Load(Pc.Stock, on: true, more: Pc.Box("asic2", "gpu1", "hdd1", "fan1", "fan2"));
            p.Do(Pc.Use);
            var s = p.Do("key 2", "wait 0.5", "screen");
            // Power and cooling totals are pinned. The bin lists its 5 boxed parts over 2 pages.
            Assert.Contains("Content/POWERV: 124 / 250 W", s);
            Assert.Contains("Content/COOLINGV: 124 / 190 W", s);
            Assert.Contains("Bin/BinH: PARTS BIN   5 items", s);
            Assert.Contains("Bin/P0/N: IceRiver KS0", s);
            Assert.Contains("Bin/Page: 2 / 2", p.Do("click Bin/Next", "wait 0.2", "screen"));
            // Clicking slot U12 then Inst plugs the ASIC into port 1. Clicking the slot again and
            // Remove sends it to the inventory.
            s = p.Do("click U12/Hit", "wait 0.2", "click A0/Inst", "wait 0.2", "screen");
            Assert.Contains("Msg: KS0 connected (ASIC port 1).", s);
            Assert.Contains("U12/Name: KS0", s);
            s = p.Do("click U12/Hit", "wait 0.2", "click Card/Remove", "wait 0.2", "screen");
            Assert.Contains("Msg: KS0 moved to your inventory.", s);
            Assert.Contains("U12/Name: -- empty --  click to plug in", s);
        }

        [Fact]
        public void TheStatsAppShowsTheTilesAndDiagnosesTheHeat()
        {
            // Without case fans the stock parts slowly heat past the throttle point.
            using var p = Pc.Load("mb0 cpu0 cool0 ram0 ssd0 psu0", on: true);
            p.Do(Pc.Use);
            // After 20 waited there are no alarms yet. After 40 more the heat passes throttling
            // and the diagnosis gives the heat and cooler watts.
            var s = p.Do("wait 20", "key 3", "wait 1", "screen");
            Assert.Contains("ChipT: ALARMS OK", s);
            Assert.Contains("Content/B1: 1.2 kH/s", s);
            Assert.Matches(@"Money/MV3: 0h 2[0-9]m", s);
            Assert.True(Num(s, "Money/MV0: ") > 0.02f);
            s = p.Do("wait 40", "screen");
            Assert.Contains("ChipT: ! TEMP HIGH - THROTTLING", s);
            Assert.Contains("DT: DIAGNOSIS: cooling too weak - parts make 118 W of heat, the cooler handles about 100 W.", s);
        }

        [Fact]
        public void TheWalletAppSendsCoinsToThePhoneApp()
        {
            using var p = Pc.Load(Pc.Stock, on: true, more: "C;BTC;0;0;0.0001\nC;DOGE;0;0;100\n");
            p.Do(Pc.Use);
            var s = p.Do("wait 61", "key 4", "wait 0.5", "screen");
            // The shown card values must add up to the total within 0.02.
            float total = Num(s, "Content/Total: "), btc = Num(s, "CardBTC/V: "), doge = Num(s, "CardDOGE/V: "), xmr = Num(s, "CardXMR/V: ");
            Assert.InRange(btc + doge + xmr, total - 0.02f, total + 0.02f);
            Assert.True(Num(s, "Content/Today: +") > 0.05f);
            // The cards are paged. Sending DOGE removes its card, so the count drops from 3 to 2.
            Assert.Contains("Content/Cnt: 1 of 3 coins", s);
            Assert.Contains("Panel/W0: mined by your computers", s);
            s = p.Do("click CardDOGE/Send", "wait 0.2", "screen");
            Assert.Contains("Msg: Sent 100.00 DOGE ($", s);
            Assert.Equal(100f, CryptoTraderApi.GetOwned("DOGE"));
            Assert.Contains("Content/Cnt: 1 of 2 coins", s);
            s = p.Do("click Content/Next", "wait 0.2", "screen");
            Assert.Contains("Content/Cnt: 2 of 2 coins", s);
            Assert.Contains("CardBTC/Send", s);
            // Sending everything leaves the mined wallet at about zero.
            Assert.Contains("Msg: Sent 2 coins worth $", p.Do("click Panel/All", "wait 0.2", "screen"));
            // GetOwned BTC must be exactly 0.0001 after sending everything.
            Assert.Equal(0.0001f, CryptoTraderApi.GetOwned("BTC"));
            Assert.Equal(0f, CryptoTraderApi.MinedWalletUsd, 2);
            p.Do("save");
            // The save records the sent DOGE with a MINED tag.
            Assert.Contains(p.SaveLines, l => l.Contains(";MINED;DOGE;100;"));
        }

        [Fact]
        public void TheDesktopAndLockScreenFollowTheRig()
        {
            using var p = Pc.Load("mb0 cpu0 cool0 ram0 ssd0 psu0", on: true);
            var s = p.Do("wait 60", "screen");
            // Without case fans the lock screen shows mining at a temperature from 82 to 89 C.
            Assert.Matches(@"Lock/Status: MINING  \$[0-9.]+/DAY  8[2-9]C", s);
            p.Do(Pc.Use);
            s = p.Do("key 1", "wait 1.1", "screen");
            Assert.Contains("LiveIn/Chip/ChipT: HOT", s);
            Assert.Contains("LiveIn/Hash: HASH   1.2 kH/s", s);
            Assert.Contains("LiveIn/Coin: COIN   XMR", s);
            // The LED value and the daily figure must match.
            Assert.Equal(Num(s, "Led/V0: "), Num(s, "LiveIn/Day: "));
        }
    }
}
