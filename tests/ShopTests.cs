/*
 * Exercises the shop run by the in-game contact Byte. AtTheShop gets introduced through ByteSteps,
 * sets the player's cash, asks for a meeting and walks up to Byte, leaving the shop screen open.
 * The tests then fill the bag and pay, and read cash, inventory and messages from Play's status,
 * screen and msgs output.
 */
using Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// The button that pays for everything in the bag.
        /// </summary>
        const string Pay = "click Panel/Bag/Pay";

        // Introduced, a meeting asked for, walked up to Byte and "Buy from Byte": the shop is open.
        static Play AtTheShop(string cash)
        {
            var p = new Play();
            ByteSteps.Introduce(p);
            // Waiting 10 seconds after asking gives Byte time to show up before the walk.
            p.Do("set cash " + cash, ByteSteps.Ask, "wait 10");
            Assert.Contains("== CryptoTrader_ByteShop", ByteSteps.ToByte(p));
            return p;
        }

        [Fact]
        public void ShopOpensAtByteBagsPaysInCashAndByteLeavesAfterTheDeal()
        {
            using var p = AtTheShop("500");
            var o = p.Do("screen");
            Assert.Contains("Panel/Cash: your cash  $500", o);
            Assert.Contains("Panel/Tab2/L: GPU", o);
            Assert.Contains("Panel/Bumper/Page: shelf 1 / 4", o);
            Assert.Contains("Panel/Box6/Price/P: $140", o);
            // The Ryzen 5 (Box7) is tier 2: two gold stars of five.
            Color Star(int i) => GameHost.Find("Panel/Box7/Tier/Star" + i).GetComponent<UnityEngine.UI.Image>().color;
            // Stars 0 and 1 share the gold colour, star 2 differs, and star 4 matches star 2,
            // giving two stars of five.
            Assert.True(Star(1) == Star(0) && Star(2) != Star(1) && Star(4) == Star(2));
            Assert.Contains("Panel/Hover/N: Intel Core i3-12100F", p.Do("hover Panel/Box6", "screen"));
            Assert.Contains("shelf 2 / 4", p.Do("unhover Panel/Box6", "click Bumper/Next", "screen"));
            Assert.DoesNotContain("Box6/Price/P: $140", p.Do("click Tab2", "screen"));
            // Two Box6 at $140 and one Box7 total $540, which puts Box7 at $260 and the bag over
            // the $500 on hand.
            o = p.Do("click Tab0", "click Panel/Box6", "click Panel/Box6", "click Panel/Box7", "screen");
            Assert.Contains("Bag/Tag0/Q: x2", o);
            Assert.Contains("Bag/TotalV: $540", o);
            Assert.Contains("Bag/Warn: Not enough cash on you ($500.00).", o);
            // Removing one Box6 leaves $140 + $260 = $400, so $100 of cash remains.
            o = p.Do("click Tag0/Minus", Pay, "screen", "status");
            Assert.Contains("Bought 2 item(s) from Byte for $400.00.", o);
            Assert.Contains("Bag/Info: Byte: \"pleasure doing business.\"", o);
            Assert.Contains("cash 100.00", o);
            Assert.Contains("inventory: Intel Core i3-12100F x1 (cryptotrader_cpu1), AMD Ryzen 5 7600X x1 (cryptotrader_cpu2)", o);
            // Close hides the shop, interacting again while next to Byte reopens it, and Esc
            // closes it too.
            Assert.DoesNotContain("ByteShop", p.Do("click Panel/Close", "screen"));
            Assert.Contains("ByteShop", p.Do("interact", "screen"));
            Assert.DoesNotContain("ByteShop", p.Do("key Escape", "screen"));
            Assert.Contains("send> What's new?\n  send> Any tips?", p.Do("msgs"));
            Assert.Contains("me: Can't make it.\n  them: make what? we got nothing planned.", p.Do("reply Can't make it.", "wait 3", "msgs"));
            // Walking 2 units back makes Byte leave, and asking again right away is refused with a
            // three-hour wait.
            p.Do("go 0 0 -2");
            Assert.Null(ByteSteps.Body());
            Assert.Contains("try again in 3 hours.", p.Do(ByteSteps.Ask, "wait 5", "msgs"));
        }

        /// <summary>
        /// Row one: Box7 costs more than the $100 on hand. Row two: 11 clicks stop at 10 in the
        /// bag, and 10 still need 2 more free slots. In both rows, cash and inventory must stay
        /// untouched.
        /// </summary>
        [Theory]
        [InlineData("100", "Box7", 1, "Not enough cash on you ($100.00).")]
        [InlineData("20000", "Box0", 11, "Not enough space in your inventory. Free 2 more slots or take less.")]
        public void PayIsRefusedWhenCashOrRoomIsShort(string cash, string box, int clicks, string warn)
        {
            using var p = AtTheShop(cash);
            p.Do(Enumerable.Repeat("click Panel/" + box, clicks).ToArray());
            var o = p.Do(Pay, "screen", "status");
            Assert.Contains("Bag/Warn: " + warn, o);
            Assert.Contains("Bag/Tag0/Q: x" + Math.Min(clicks, 10), o);
            Assert.Contains("cash " + cash + ".00", o);
            Assert.Contains("inventory: empty", o);
        }
    }
}
