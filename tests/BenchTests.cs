/*
 * Drives the case-building bench through console commands and checks the screen text it reports.
 * Pc holds the command sequences that place a computer, walk to its bench, open its case and use
 * it. Pc also builds saves that hold computer 1 with chosen parts and extra BOX lines, so a test
 * can start from any half-built rig. Each test picks a part from Row0 of the step panel, by a
 * click or by press, hover and release, and drops it on a Ghost spot. The screen lines then show
 * names, states and refusals.
 */
using CryptoMod;
using Xunit;

namespace Tests
{
    // A placed computer for the bench and mining tests, and the player's ways to it.
    static class Pc
    {
        /// <summary>
        /// Gives the computer box, starts placing, aims at the Floor and clicks, with a one-second
        /// wait on each side of the click.
        /// </summary>
        public static readonly string[] Place = { "api GiveComputerBox", "api StartPlacingComputer", "look Floor", "wait 1", "lmb", "wait 1" };
        /// <summary>
        /// Stands in front of the placed case, aims at CaseUse and interacts to open the bench.
        /// </summary>
        public static readonly string[] Bench = { "go -0.36 0 -2.1", "look CaseUse", "interact", "wait 1" };
        /// <summary>
        /// Two thumbscrews and the side glass, two seconds each, open the case.
        /// </summary>
        public static readonly string[] Open = { "click CASE_Thumb_1", "wait 2", "click CASE_Thumb_2", "wait 2", "click CASE_SideGlass", "wait 2" };
        public static readonly string[] Use = { "go 0 0 -1", "look UseZone", "interact", "wait 1" };
        /// <summary>
        /// The stock parts, written in the form that Load takes.
        /// </summary>
        public const string Stock = "mb0 cpu0 cool0 ram0 ssd0 psu0 fan0 fan0 fan0";

        // A save holding computer 1 with these parts fitted (fans in spot order, "-" an empty
        // spot), switched on or off, and more save lines; loaded, with the computer spawned.
        public static Play Load(string parts, bool on = false, string more = "")
        {
            var ps = parts.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // P gives the first part whose id starts with the prefix, or "-" for an empty spot.
            string P(string k) => ps.FirstOrDefault(x => x.StartsWith(k)) ?? "-";
            // Fans keep their order, and each "-" fills a spot before them: "mb0 cpu0 - - - - - -
            // - fan0" gives -,-,-,-,-,-,-,fan0, which puts fan0 in the eighth spot; with no fans
            // the field is "-".
            string fans = string.Join(",", ps.Where(x => x == "-" || x.StartsWith("fan")).DefaultIfEmpty("-"));
            // The field after PCH;1 is 1 when the computer is on; the P lookups fill the part
            // slots, and the other values are fixed.
            var p = Play.WithSave("V;5\nPC;1;0;0;-0.06;180\n" +
                $"PCH;1;{(on ? 1 : 0)};{P("gpu")},-,-,-;{P("cpu")};{P("asic")},-;{P("psu")};{P("cool")};BTC;LTC;26;0;0;0;-1;0;{P("ram")},-;{P("mb")};{P("ssd")};{P("hdd")};{fans};v2\n" + more);
            // Four seconds let the loaded computer spawn before the test acts.
            p.Do("wait 4");
            return p;
        }

        /// <summary>
        /// Writes one BOX line with a count of 1 per id; for example, Box("cpu0", "gpu1") gives
        /// BOX;cpu0;1 and BOX;gpu1;1.
        /// </summary>
        public static string Box(params string[] ids) => string.Concat(ids.Select(i => "BOX;" + i + ";1\n"));
    }

    public class BenchTests
    {
        [Fact]
        public void APlacedCaseIsBuiltFromItsStockPartsAndPoweredOn()
        {
            using var p = new Play();
            p.Do(Pc.Place);
            p.Do(Pc.Bench);
            // Before the case is open, the board in Row0 is refused with its reason.
            var s = p.Do("screen");
            Assert.Contains("Steps/Row0/N: H610 board", s);
            Assert.Contains("Steps/Row0/S: open the case first", s);
            Assert.Contains("Hint: Click to unscrew", p.Do("hover CASE_Thumb_1", "screen"));
            p.Do(Pc.Open);
            Assert.Contains("Row0/S: fits: motherboard", p.Do("screen"));
            // The board by drag, the processor, cooler, memory and SSD by selecting and clicking.
            Assert.Contains("Overlay/Label0/Name: H610 board -> Motherboard", p.Do("press Row0", "hover Ghost11", "screen"));
            Assert.Contains("Overlay/Label0/State: + INSTALLED - BOARD", p.Do("release", "wait 3", "screen"));
            // Ghost spots 4, 8, 9 and 12 take the processor, cooler, memory and SSD, each in turn
            // the part in Row0.
            foreach (var slot in new[] { 4, 8, 9, 12 }) p.Do("click Row0", "wait 0.1", "click Ghost" + slot, "wait 3");
            // A press and release with no target keeps the PSU in Row0; it is refused until the
            // back panel is open, and the view offers to show the front.
            s = p.Do("press Row0", "release", "wait 1", "screen");
            Assert.Contains("Row0/N: 250W PSU", s);
            Assert.Contains("Turn/Label: Show front", s);
            Assert.Contains("Row0/S: open the case first", s);
            // Opening the back panel lets the PSU be dragged to Ghost7.
            p.Do("click CASE_BackPanel", "wait 2", "press Row0", "hover Ghost7", "release", "wait 3");
            s = p.Do("click Steps/Power", "wait 1", "screen");
            Assert.Contains("Power/Label: Power off", s);
            Assert.Contains("Lock/Status: MINING", s);
            // Powering off and leaving the bench removes the build view and leaves the rig idle;
            // the PSU is in the case, and none is left in the box.
            s = p.Do("click Steps/Power", "key Escape", "wait 3", "screen");
            Assert.DoesNotContain("CryptoTrader_Build", s);
            Assert.Contains("Lock/Status: IDLE", s);
            Assert.Equal(0, CryptoTraderApi.PartsBoxCount("psu0"));
        }

        // Each refusal of the fit rules, shown when the part is picked up.
        [Theory]
        [InlineData("", "cpu0", "Step1", "Install the motherboard first.")]
        [InlineData("mb0", "cpu2", "", "Wrong socket: this CPU needs an AMD AM5 board, the board is LGA1700.")]
        [InlineData("mb0", "cool0", "Step2", "Install the CPU first - the cooler sits on it.")]
        [InlineData("mb0 cpu0 - - - - - - - fan0", "cool3", "", "Take the top fans out first - the radiator goes there.")]
        [InlineData("mb0 cpu0 cool0", "ram2", "", "Wrong memory: this board takes DDR4, this is DDR5.")]
        [InlineData("mb0 cpu0 cool0 ram0 gpu1", "ssd0", "", "Take out the graphics card in PCIe slot 1 first - it covers the M.2 slot.")]
        [InlineData("mb0 cpu0 cool0 ram0 ssd0 psu0 gpu1", "gpu2", "", "H610 board has 1 card slot.")]
        [InlineData("mb0 cpu0 cool3 ram0 ssd0 psu0 fan0 fan0 fan0 fan0 fan0 fan0 fan0", "fan1", "", "The water cooler's radiator is in the top fan spots.")]
        [InlineData("mb0", "mb1", "Step0", "All motherboard spots are full.")]
        public void AWrongPartIsRefusedWithItsReason(string rig, string part, string step, string why)
        {
            // Each rig is loaded with only the tested part in the box; when a step is given,
            // clicking it first brings that step's parts into Row0.
            using var p = Pc.Load(rig, more: Pc.Box(part));
            p.Do(Pc.Bench);
            if (step != "") p.Do("click " + step);
            // Press and release tries to pick the part up; the refusal shows, and the part stays
            // x1 in Row0.
            var s = p.Do("press Row0", "release", "screen");
            Assert.Contains("Steps/Err: " + why, s);
            Assert.Contains("Row0/C: x1", s);
        }

        [Fact]
        public void AFittedPartIsTakenOutAndPutBack()
        {
            using var p = Pc.Load("mb0 cpu0 cool0");
            p.Do(Pc.Bench);
            p.Do(Pc.Open);
            // The board can't come out while parts sit on it, and X over it lists them.
            Assert.Contains("Steps/Err: Take out the CPU, cooler, RAM and SSD first.", p.Do("hover Interior/Board", "key X", "screen"));
            Assert.Contains("Hint: Stock cooler  -  press X to take it out", p.Do("hover CPU", "screen"));
            // Delete takes the hovered cooler out, so it goes to the inventory and the step panel
            // offers cooling again.
            var s = p.Do("key Delete", "wait 2", "screen", "status");
            Assert.Contains("Row0/S: fits: cooling", s);
            Assert.Contains("inventory: Intel stock cooler (stock) x1", s);
            // Fitting it again at Ghost8 takes it from the inventory, which becomes empty.
            s = p.Do("click Row0", "wait 0.1", "click Ghost8", "wait 3", "screen", "status");
            Assert.Contains("Steps/P: Stock cooler", s);
            Assert.Contains("inventory: empty", s);
        }

        [Fact]
        public void ThePanelPicksStepsPagesTurnsAndShowsThePartCard()
        {
            using var p = Pc.Load("mb0", more: Pc.Box("cpu0", "gpu1", "hdd1", "fan0", "fan1", "fan2"));
            p.Do(Pc.Bench);
            // Hovering a part shows its card until it is unhovered; the Pentium's 111 W is shown
            // against no power supply.
            var s = p.Do("hover Row0", "screen");
            Assert.Contains("PartCard/Name: Intel Pentium Gold G7400 (stock)", s);
            Assert.Contains("PartCard/V: 111 W, no power supply", s);
            Assert.DoesNotContain("PartCard", p.Do("unhover Row0", "screen"));
            // Step6 shows the graphics card, and the box parts run over two pages, with MF120 Halo
            // first on the second.
            s = p.Do("click Step6", "screen");
            Assert.Contains("Row0/N: RTX 3060", s);
            Assert.Contains("Steps/Pg: 1 / 2", s);
            // Turn flips the case view, and its label names the side it would show next.
            s = p.Do("click Steps/Next", "click Turn", "wait 1", "screen");
            Assert.Contains("Steps/Pg: 2 / 2", s);
            Assert.Contains("Row0/N: MF120 Halo", s);
            Assert.Contains("Turn/Label: Show front", s);
            Assert.Contains("Turn/Label: Show back", p.Do("click Turn", "wait 1", "screen"));
        }
    }
}
