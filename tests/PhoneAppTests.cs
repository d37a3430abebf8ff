/*
 * Drives the phone's Crypto app through Play scripts. Each test opens the app, sends input
 * commands with Do, and reads the returned screen dump with At or with the helpers here. Shown
 * turns a failed GameHost.Find into a visibility check, and Ink counts the opaque pixels a chart
 * painted. Field reaches private Core fields, so a test can put the mod into a state it otherwise
 * reaches only when the game misbehaves. The tests touch game-wide statics such as Phone,
 * MessagesApp, AppsCanvas and MoneyManager, and each one wraps its Play in using.
 */
using System.Globalization;
using System.Reflection;
using CryptoMod;
using Game;
using Il2CppScheduleOne;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    // The phone's Crypto app: opening and closing it, the Home, coin and Market pages.
    public class PhoneAppTests
    {
        /// <summary>
        /// Only ArgumentException, which Find throws when no object matches the path, counts as
        /// hidden. Any other exception still fails the test instead of reading as "not shown".
        /// </summary>
        static bool Shown(string path) { try { GameHost.Find(path); return true; } catch (ArgumentException) { return false; } }

        // Solid pixels (the line or the bars, not the faint grid) a chart painted into its texture.
        static int Ink(string path) => ((Texture2D)GameHost.Find(path).GetComponent<RawImage>().texture).GetPixels32().Count(c => c.a > 200);

        /// <summary>
        /// Only non-public instance fields are looked up. A wrong name returns null, and the later
        /// GetValue or SetValue call then throws.
        /// </summary>
        static FieldInfo Field(string name) => typeof(Core).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Each row closes the app a different way. homeShown says whether the phone's home screen,
        /// with its app icons, is still on screen afterwards. Whichever way is used, no app may
        /// stay active and the phone must be upright again.
        /// </summary>
        [Theory]
        [InlineData("key Escape", true)]   // the exit listener takes Esc: the phone stays out on its home screen
        [InlineData("click Button", true)] // the home bar under the overlay camera
        [InlineData("phone", false)]       // putting the phone away
        public void TheIconOpensTheAppAndEachWayClosesIt(string close, bool homeShown)
        {
            using var p = new Play().App();
            // The app opens on Home, showing the $2,000 bank balance a fresh Play starts with.
            Assert.Contains("PageHome/Bal: $2,000", p.Do("screen"));
            string s = p.Do(close, "screen");
            Assert.DoesNotContain("CryptoTrader_AppScreen", s);
            Assert.Equal(homeShown, s.Contains("AppIcons/CryptoTrader_AppIcon"));
            Assert.Null(Phone.ActiveApp);
            Assert.False(Phone.Instance.IsHorizontal);
        }

        [Fact]
        public void EscClosesTheAppByTheFallbackWhenNoExitListenerIsRegistered()
        {
            using var p = new Play().App();
            // As when the game refused the listener: none registered, and the mod knows it.
            GameInput.DeregisterExitListener((GameInput.ExitDelegate)Field("exitIl").GetValue(p.Host.Mod));
            Field("exitRegistered").SetValue(p.Host.Mod, false);
            Assert.DoesNotContain("CryptoTrader_AppScreen", p.Do("key Escape", "screen"));
        }

        [Fact]
        public void AnotherAppOpeningDetachesTheScreenAndLeavesThePhoneToIt()
        {
            using var p = new Play().App();
            // Messages is opened directly rather than through the Crypto app. After a short wait
            // the Crypto screen must be gone, Messages must own the phone, and the apps canvas
            // must stay open.
            MessagesApp.Instance.SetOpen(true); // as the game opens an app over this one
            Assert.DoesNotContain("CryptoTrader_AppScreen", p.Do("wait 0.1", "screen"));
            Assert.Same(MessagesApp.Instance.gameObject, Phone.ActiveApp);
            Assert.True(AppsCanvas.Instance.isOpen);
            // Esc then closes Messages, and the icon must reopen the Crypto app on Home, so the
            // detached screen is still usable.
            Assert.Contains("PageHome/Bal:", p.Do("key Escape", "click CryptoTrader_AppIcon", "screen"));
        }

        [Fact]
        public void AFailingChartIsReportedOnce()
        {
            using var p = new Play().App();
            var go = new GameObject("Broken");
            go.AddComponent<RectTransform>();
            // The broken chart throws on every frame for a whole second of frames. The log must
            // still hold exactly one "drawing failed" line, not one per frame.
            BrokenChart.Make(go);
            string s = p.Do("wait 1");
            // The object is destroyed before the assert so that no later frame draws it again.
            UnityEngine.Object.DestroyImmediate(go);
            Assert.Single(s.Split('\n'), l => l.Contains("UI shim: drawing failed"));
        }

        /// <summary>
        /// Make hides the base static Make with new, so the attached component is a BrokenChart.
        /// Draw marks its vertices dirty before throwing, so the graphic is queued to draw, and
        /// fail, again on the next frame.
        /// </summary>
        class BrokenChart : LineGraphic
        {
            public static new void Make(GameObject go) => new BrokenChart().Attach(go);
            protected override void Draw(float unit) { SetVerticesDirty(); throw new InvalidOperationException("drawing failed"); } // fails each frame
        }

        [Fact]
        public void HomeShowsTheTotalWithTheBankHoldingsFavouritesAndNews()
        {
            using var p = new Play().App();
            // With nothing owned, the Home sell button only shows a toast.
            Assert.Equal("You have no coins to sell yet", At(p.Do("click PageHome/Round#2", "screen"), "Toast/T"));
            // Buys 0.005 of the first coin and stars it, then buys 0.3 of the second favourite,
            // returns Home and raises the bank to 5000. The later asserts show the starred coin is
            // BTC and the second is ETH.
            p.Do("click Nav0", "click PageHome/Round#1", "type Qty 0.005", "click PageCoin/Round#1", "click CStar",
                 "click Back", "click Fav1", "type Qty 0.3", "click PageCoin/Round#1", "click Nav0", "set bank 5000");
            string s = p.Do("wait 0.5", "screen");
            // The expected total is recomputed from live API prices at assert time. For example,
            // 5000 + 0.005 × about 81,300 for BTC + 0.3 × the ETH price.
            double total = 5000 + new[] { "BTC", "ETH" }.Sum(c => (double)CryptoTraderApi.GetOwned(c) * CryptoTraderApi.GetPrice(c));
            // Only whole dollars are compared: the total is floored and grouped with invariant
            // commas. The label goes on with a size tag after those digits.
            Assert.StartsWith("$" + Math.Floor(total).ToString("N0", CultureInfo.InvariantCulture) + "<size", At(s, "PageHome/Bal"));
            Assert.EndsWith("today</color>", At(s, "PageHome/Chg"));
            Assert.Equal("ETH", At(s, "Hold0/Sym")); // largest holding first
            Assert.Equal("BTC", At(s, "Hold1/Sym"));
            Assert.Equal("Favourites", At(s, "FavT"));
            Assert.Equal("BTC", At(s, "Fav0/Sym"));  // the favourite, then popular coins
            Assert.Equal("ETH", At(s, "Fav1/Sym"));
            Assert.True(Ink("Fav0/Spark") > 0);

            // The news dot appears only after a market event and clears once the News tab has been
            // viewed.
            Assert.False(Shown("NewsDot"));
            p.Do("api TriggerMarketEvent");
            Assert.True(Shown("NewsDot"));
            p.Do("click TabNews");
            Assert.False(Shown("NewsDot"));
            // Clicking the news item removes its text row from the screen.
            Assert.DoesNotContain("News/Txt0", p.Do("click NewsBorder/News", "screen"));
            // The fourth Home button leads to the Market page.
            Assert.Equal("Market", At(p.Do("click PageHome/Round#3", "screen"), "Content/Title"));
        }

        [Fact]
        public void TheCoinPageDrawsItsChartsAndFollowsRangesZoomPanAndHover()
        {
            // Ink counts only pixels with alpha above 200. The half-second wait lets the fade-in
            // finish so that the line's pixels pass that threshold.
            using var p = new Play().App("click Fav0", "wait 0.5"); // the chart fades in
            Assert.True(Ink("Plot/Line") > 0);
            // The price label's suffix follows the chosen range: "1h" for Range0, and "view" once
            // the chart is zoomed.
            Assert.EndsWith("1h</color></size>", At(p.Do("click Range0", "screen"), "CPrice"));
            Assert.Equal("Now", At(p.Do("click Range3", "screen"), "PageCoin/X4"));
            Assert.EndsWith("view</color></size>", At(p.Do("click ZoomIn", "screen"), "CPrice"));
            string before = At(p.Do("screen"), "PageCoin/X0");
            // Zooming with the wheel around the pointer shifts the time window, so the leftmost
            // axis label X0 changes.
            string s = p.Do("hover Plot", "wheel 1", "screen");               // zooms in around the pointer
            Assert.NotEqual(before, At(s, "PageCoin/X0"));
            Assert.Contains("since view start", At(s, "TipL2"));               // the hover tooltip
            // Live returns the chart to the present, with "Now" at the right edge, and hides its
            // own button.
            Assert.Equal("Now", At(p.Do("click Live", "screen"), "PageCoin/X4"));
            Assert.False(Shown("PageCoin/Live"));
            // Dragging from the plot onto an axis label pans back in time. The LIVE button comes
            // back, and because the pointer ends outside the chart the tooltip closes.
            s = p.Do("press Plot", "hover PageCoin/X4", "release", "screen");
            Assert.Contains("Live/Label: LIVE", s);                             // dragged back in time
            Assert.NotEqual("Now", At(s, "PageCoin/X4"));
            Assert.DoesNotContain("Tip/TipL1", s);                               // the pointer left the chart
            // Switching to candles must paint candle bars, and their tooltip starts with the High
            // value.
            p.Do("click StyleCandles", "hover Plot", "wait 0.5");
            Assert.True(Ink("Plot/Candles") > 0);
            Assert.StartsWith("High ", At(p.Do("screen"), "TipL2"));
        }

        [Fact]
        public void TheTradePanelFillsTheAmountBySteps()
        {
            using var p = new Play().App("click Fav0", "set bank 1000", "api GiveCoins BTC 0.1"); // BTC near $81,000: steps of 0.001
            // Pct3 in buy mode fills what the bank can pay for, rounded to the 0.001 step, which
            // comes to $999.99, a cent under the $1,000 balance.
            string s = p.Do("click Pct3", "screen");
            Assert.Equal("BTC  =  $999.99", At(s, "PageCoin/Worth"));
            // In ModeOwn the percentages apply to the 0.1 BTC held. Pct1 gives 0.05, Plus adds one
            // step to make 0.051, Minus returns it to 0.05, and Pct2 gives 0.075.
            Assert.Equal("0.051", At(p.Do("click ModeOwn", "click Pct1", "click Plus", "screen"), "PageCoin/Qty"));
            Assert.Equal("0.05", At(p.Do("click Minus", "screen"), "PageCoin/Qty"));
            Assert.Equal("0.075", At(p.Do("click Pct2", "screen"), "PageCoin/Qty"));
        }

        [Fact]
        public void TheMarketScrollsSearchesFiltersAndTradesFromTheDetailPanel()
        {
            using var p = new Play().App("click Nav3");
            // All 40 coins are listed, 9 rows at a time. MDown moves the window from 1 to 9, one
            // wheel notch moves it back 2 (from 9 to 7), and MUp returns it to the top.
            Assert.Equal("1 | - | 9 |  | of | 40", At(p.Do("screen"), "MCount"));
            Assert.Equal("9 | - | 17 |  | of | 40", At(p.Do("click MDown", "screen"), "MCount"));
            Assert.Equal("7 | - | 15 |  | of | 40", At(p.Do("hover MList", "wheel 1", "screen"), "MCount"));
            Assert.Equal("1 | - | 9 |  | of | 40", At(p.Do("click MUp", "screen"), "MCount"));
            // Searching "doge" leaves a single row.
            string s = p.Do("type SearchInput doge", "screen");
            Assert.Equal("DOGE", At(s, "Row0/Sym"));
            Assert.False(Shown("MList/Row1"));
            Assert.Equal("Dogecoin", At(p.Do("click Row0", "screen"), "CName"));
            // Back returns to the Market with the detail panel still showing the coin.
            Assert.Equal("Dogecoin", At(p.Do("click Back", "screen"), "Detail/Name"));
            // MMax followed by MBuy spends the whole $2,000 bank. The 1999–2000 range allows for
            // the amount being rounded to a step.
            p.Do("click MMax", "click MBuy");
            float owned = CryptoTraderApi.GetOwned("DOGE");
            Assert.InRange(owned * CryptoTraderApi.GetPrice("DOGE"), 1999f, 2000f);
            Assert.StartsWith("Sold 1,000", At(p.Do("type MQty 1000", "click MSell", "screen"), "Toast/T"));
            // After selling 1000, the holding must drop by 1000, within one coin.
            Assert.Equal(owned - 1000f, CryptoTraderApi.GetOwned("DOGE"), 1f);
            // MMax now fills the whole holding, written with at most two decimals.
            Assert.Equal(CryptoTraderApi.GetOwned("DOGE").ToString("0.##", CultureInfo.InvariantCulture), At(p.Do("click MMax", "screen"), "MQty"));
            // After DOGE is starred, the search is cleared and the favourites filter is turned on,
            // DOGE must be the only row.
            s = p.Do("click Detail/Fav", "type SearchInput", "click FavFilter", "screen");
            Assert.Equal("DOGE", At(s, "Row0/Sym"));
            Assert.False(Shown("MList/Row1"));
            Assert.Equal("Dogecoin", At(p.Do("click MChart", "screen"), "CName"));
        }

        /// <summary>
        /// first is the direction of the first click: 1 for ascending, -1 for descending. The loop
        /// clicks the same header twice and expects the opposite order the second time.
        /// </summary>
        [Theory]
        [InlineData("Sort0", "Name", 1)]   // by name: A to Z first
        [InlineData("Sort1", "Price", -1)] // by price, 24h and 7d change: highest first
        [InlineData("Sort2", "C24", -1)]
        [InlineData("Sort4", "C7", -1)]
        public void EachHeaderSortsItsColumnAndASecondClickReverses(string header, string column, int first)
        {
            using var p = new Play().App("click Nav3");
            foreach (int dir in new[] { first, -first })
            {
                string s = p.Do("click " + header, "screen");
                var v = Enumerable.Range(0, 9).Select(i => At(s, "Row" + i + "/" + column)).ToList();
                // Equal neighbours pass. For example, descending prices 5 then 3 give Cmp = 1, and
                // -1 × 1 ≤ 0 holds.
                for (int i = 1; i < v.Count; i++) Assert.True(dir * Cmp(v[i - 1], v[i]) <= 0, header + ": " + string.Join(", ", v));
            }
        }

        /// <summary>
        /// Compares numerically when both strings parse once $, commas and % are stripped:
        /// "$1,234.50" becomes 1234.5 and "-3.2%" becomes -3.2. Otherwise, including when only one
        /// side parses, it compares as case-insensitive ordinal text.
        /// </summary>
        static int Cmp(string a, string b)
        {
            static double? N(string t) => double.TryParse(t.Replace("$", "").Replace(",", "").Replace("%", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;
            return N(a) is double x && N(b) is double y ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
