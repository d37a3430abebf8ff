/*
 * Covers the Wallet and History pages, bank-funded buying and selling, and favourite price alerts.
 * Trade types an amount on the coin page and presses Round#1 to buy or Round#2 to sell, then
 * returns the toast. Money effects are checked against MoneyManager's balance and transaction
 * list.
 */
using CryptoMod;
using Il2CppScheduleOne.Money;
using Xunit;
using static Tests.Play;

namespace Tests
{
    // The phone app's Wallet and History pages, trading through the bank, and price alerts.
    public class TradingTests
    {
        static string Trade(Play p, string qty, int round) =>
            At(p.Do("type PageCoin/Qty " + qty, "click PageCoin/Round#" + round, "screen"), "Toast/T");

        [Fact]
        public void WalletListsHoldingsLargestFirstSellsFromTheBarAndSellsAllOnTheSecondClick()
        {
            using var p = new Play().App();
            // Buys 0.01 BTC and then 0.2 ETH. The Wallet lists BTC first because it is the larger
            // holding.
            p.Do("click Trade"); Trade(p, "0.01", 1);
            p.Do("click Nav0", "click Fav1"); Trade(p, "0.2", 1);
            string s = p.Do("click Nav1", "screen");
            Assert.Equal(("BTC", "ETH"), (At(s, "PRow0/C0"), At(s, "PRow1/C0")));
            // PCard1 shows the bank balance, formatted with N2 in the current culture.
            Assert.Equal("$" + MoneyManager.Instance.onlineBalance.ToString("N2"), At(s, "PCard1/V"));

            // P1 on the ETH sell bar fills half of the 0.2 held, which is 0.1.
            s = p.Do("click PRow1/Sell", "click SellBar/P1", "screen");
            Assert.Contains("SellBar/Qty = 0.1", s);
            Assert.StartsWith("Sold 0.1 ETH", At(p.Do("click SellNow", "screen"), "Toast/T"));
            Assert.Equal(0.1f, CryptoTraderApi.GetOwned("ETH"), 4);

            // The first Sell All click only changes the label to SURE?; the second one sells.
            Assert.Equal("SURE?", At(p.Do("click PRow0/SellAll", "screen"), "PRow0/SellAll/Label"));
            Assert.Equal(0.01f, CryptoTraderApi.GetOwned("BTC"), 5);
            p.Do("click PRow0/SellAll");
            Assert.Equal(0f, CryptoTraderApi.GetOwned("BTC"));
        }

        [Fact]
        public void HistoryListsBuySellAndMinedRowsNewestFirst()
        {
            // The save holds one MINED line. After a buy and a sell, history lists SELL, BUY,
            // MINED, newest first.
            using var p = Play.WithSave("V;5\nH;Day 1, 6:00 AM;MINED;BTC;0.001;80000;80\n").App("click Trade");
            Trade(p, "0.01", 1); Trade(p, "0.01", 2);
            string s = p.Do("click Nav0", "click PageHome/Round#4", "screen");
            Assert.Equal(("SELL", "BUY", "MINED"), (At(s, "HRow0/Kind/C1"), At(s, "HRow1/Kind/C1"), At(s, "HRow2/Kind/C1")));
            // The mined row shows the saved line's fields: 0.001 BTC and $80.00.
            Assert.Equal(("BTC", "0.001", "$80.00"), (At(s, "HRow2/C2"), At(s, "HRow2/C3"), At(s, "HRow2/C5")));
        }

        [Fact]
        public void BuyingPaysFromTheBankAndSellingPaysBack()
        {
            using var p = new Play().App();
            var mm = MoneyManager.Instance;
            p.Do("click Trade");
            string toast = Trade(p, "0.01", 1);
            var t = mm.Transactions.Last();
            Assert.Equal(("Crypto Trader", "Bought BTC"), (t.Name, t.Note));
            // Total is negative for a purchase, so the toast shows -Total and the balance becomes
            // 2000 + Total.
            Assert.Equal("Bought 0.01 BTC for $" + (-t.Total).ToString("N2"), toast);
            Assert.Equal(2000f + t.Total, mm.onlineBalance, 2);

            toast = Trade(p, "0.01", 2);
            t = mm.Transactions.Last();
            Assert.Equal(("Sold BTC", "Sold 0.01 BTC for $" + t.Total.ToString("N2")), (t.Note, toast));
            Assert.Equal(0f, CryptoTraderApi.GetOwned("BTC"));
        }

        [Fact]
        public void EachRefusedTradeShowsItsToastAndMovesNoMoney()
        {
            using var p = new Play().App();
            p.Do("click Trade", "set bank 100");
            var mm = MoneyManager.Instance;
            // With $100 in the bank the refusals come in this order: no amount, dust, too little
            // balance, and nothing owned. None of them records a transaction.
            Assert.Equal("Enter an amount first", At(p.Do("click PageCoin/Round#1", "screen"), "Toast/T"));
            Assert.Equal("Amount is too small", Trade(p, "0.00000001", 1));
            Assert.StartsWith("Not enough card balance (need $", Trade(p, "0.01", 1));
            Assert.Equal("You do not own any BTC", Trade(p, "0.01", 2));
            Assert.Empty(mm.Transactions);
            // 0.001 BTC, about $81, fits in $100. Overselling or selling dust afterwards is
            // refused, leaving one transaction.
            Assert.StartsWith("Bought", Trade(p, "0.001", 1));
            Assert.Equal("You only own 0.001 BTC", Trade(p, "0.002", 2));
            Assert.Equal("Amount is too small", Trade(p, "0.00000001", 2));
            Assert.Single(mm.Transactions);
            Assert.Equal(0.001f, CryptoTraderApi.GetOwned("BTC"), 6);
            // A sale the bank can not take (its money manager not there) keeps the coins.
            MoneyManager.Instance = null;
            Assert.Equal("Transaction failed", Trade(p, "0.001", 2));
            Assert.Equal(0.001f, CryptoTraderApi.GetOwned("BTC"), 6);
            MoneyManager.Instance = mm;
        }

        [Fact]
        public void PriceAlertNotifiesOnceForAFavouriteThatMovedPastTheStep()
        {
            // 24 day points at 0.08 with DOGE now at 0.088 make a 10% rise, and XRP at 0.16
            // doubles. DOGE becomes a favourite through Fav5 and CStar.
            string day = string.Join(",", Enumerable.Repeat("0.08", 24));
            // DOGE (to be a favourite) rose 10% in the last day, XRP (not one) doubled.
            using var p = Play.WithSave("V;5\nM;DOGE;0.088;0;0;0;1;0;" + day + ";0;0.088,0.088\n"
                + "M;XRP;0.16;0;0;0;1;0;" + day + ";0;0.16,0.16\n").App("click Fav5", "click CStar", "click Nav4", "click SAlert3", "wait 12");
            // Under the SAlert3 step the 10% move does not notify, and XRP never does because it
            // is not a favourite.
            Assert.DoesNotContain("notification: ", p.Do("status"));
            p.Do("click SAlert1", "wait 12");
            // With SAlert1 the DOGE move does notify. Twenty more seconds bring no repeat.
            Assert.Matches(@"notification: DOGE up \d+\.\d% today - Dogecoin is now \$0\.0", p.Do("status").Trim());
            Assert.DoesNotContain("notification: ", p.Do("wait 20", "status"));
        }
    }
}
