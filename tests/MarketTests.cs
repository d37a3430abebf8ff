using System.Text.RegularExpressions;
using CryptoMod;
using Game;
using Il2CppScheduleOne.GameTime;
using Xunit;

namespace Tests
{
    // The market clock, market events and the catch-up after a pause.
    public class MarketTests
    {
        // The game saves; the fields of the crypto file's T line: minutes simulated, next event,
        // last event, event day, events that day.
        static long[] T(Play p)
        {
            p.Do("save");
            string t = p.SaveLines.First(l => l.StartsWith("T;"));
            return t.Split(';').Skip(1).Select(long.Parse).ToArray();
        }

        // A save whose crypto file holds only this T line (no identity: it counts as this game).
        static Play WithClock(string t) => Play.WithSave("T;" + t + "\n");

        [Fact]
        public void PricesStepOnceEachGameMinute()
        {
            using var p = new Play();
            float before = CryptoTraderApi.GetPrice("BTC");
            int from = TimeManager.Instance.DailyMinSum;
            p.Do("wait 10");
            Assert.NotEqual(before, CryptoTraderApi.GetPrice("BTC"));
            Assert.Equal(TimeManager.Instance.DailyMinSum - from, T(p)[0]);
        }

        [Fact]
        public void WithoutAReadableGameClockTheMarketRunsOnRealSeconds()
        {
            using var p = new Play();
            UnityEngine.Object.Destroy(TimeManager.Instance);   // the game clock is gone: nothing to read
            Assert.Contains("Could not read the in-game clock, using real time (1 market minute per second).", p.Do("wait 9"));
            long m = T(p)[0];
            p.Do("wait 5");
            Assert.Equal(m + 5, T(p)[0]);
        }

        [Fact]
        public void ALongPauseIsCaughtUp()
        {
            using var p = new Play();
            p.Do("wait 1");
            int skipped = 780 - TimeManager.Instance.DailyMinSum;
            // the game's clock jumps ahead, as when the player sleeps
            Assert.Contains("Market caught up " + skipped + " in-game minutes.", p.Do("set time 1300"));
        }

        [Fact]
        public void ACatchUpIsCappedAtTwoDaysWithOneEvent()
        {
            using var p = WithClock("1000;1000;-100000;0;0;0");
            string log = p.Do("api FastForwardMarket 5000");
            Assert.Contains("Market caught up 2880 in-game minutes.", log);
            Assert.Single(Regex.Matches(log, "Market event: "));
            Assert.InRange(T(p)[0], 3880, 3882);
        }

        [Fact]
        public void AnEventAddsNewsAndAToastWhileTheAppIsOpen()
        {
            using var p = WithClock("1000;1005;-100000;0;0;0").App();
            string log = p.Do("wait 5", "screen");
            string news = Regex.Match(log, "Market event: (.+)").Groups[1].Value.Trim();
            Assert.NotEqual("", news);
            Assert.Contains("/Toast/T: " + news, log);
            Assert.Contains("/News/Txt0: " + news, p.Do("click TabNews", "screen"));
        }

        [Theory]
        [InlineData(-100000, 0, true, 1361, 6761)]   // due: fires, the next at least six hours on
        [InlineData(-100000, 2, false, 1500, 2159)]  // two today already: put off to the next day
        [InlineData(900, 1, false, 1290, 1499)]      // the last one under six hours ago: put off
        public void EventsComeAtMostTwiceADaySixHoursApart(long last, int today, bool fires, long nextFrom, long nextTo)
        {
            using var p = WithClock("1000;1000;" + last + ";0;" + today + ";0");
            Assert.Equal(fires, p.Do("wait 1.5").Contains("Market event: "));
            Assert.InRange(T(p)[1], nextFrom, nextTo);
        }
    }
}
