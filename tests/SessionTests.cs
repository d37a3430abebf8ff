/*
 * Checks what the mod reads when it loads and what it keeps per save. It reads settings, meet
 * spots and camera values from UserData, fetches reference prices from a local server, and caches
 * them with a timestamp. It also saves, reloads and discards its per-save file. The price request
 * completes in real time, so Until keeps advancing game frames and polls the log until the
 * expected line appears. Tests that check prices do so only after "load save" has built the
 * market.
 */
using System.Net;
using System.Net.Sockets;
using CryptoMod;
using Il2CppScheduleOne.Persistence;
using Xunit;
using static Tests.Play;

namespace Tests
{
    // What the mod reads at load (UserData/, reference prices) and the per-save file.
    public class SessionTests
    {
        // The price stand-in on a free port, answering from a file of "id price" lines.
        static Prices.PriceServer Server(string prices)
        {
            // Binding to port 0 lets the system choose a free port. The port number is read and
            // the listener released so the price server can take that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string f = Path.GetTempFileName();
            File.WriteAllText(f, prices);
            return new Prices.PriceServer(f, port);
        }

        // The request runs in real time while frames run much faster: keep the game going until the
        // log shows the text or the time is up.
        static bool Until(Play p, string text, double seconds = 5)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // Each pass advances 0.1 s of game time and sleeps 20 ms of real time. Out is re-read
            // on every pass because it keeps growing.
            while (!p.Out.ToString().Contains(text) && DateTime.UtcNow < end) { p.Do("wait 0.1"); Thread.Sleep(20); }
            return p.Out.ToString().Contains(text);
        }

        static string Cache(Play p) => p.UserData("CryptoReferencePrices.txt");

        [Fact]
        public void LoadReadsUserDataAndFetchesMissingReferencePrices()
        {
            using var srv = Server("bitcoin 50000\nsolana 150\n");
            using var p = new Play(false, srv.Address, d =>
            {
                // These files are written before the mod starts, so its first read sees them.
                Write(d, "UserData/CryptoTraderSettings.txt", "S;1;1;2;0;1;0;0\nFAV;SOL\n");
                Write(d, "UserData/CryptoTrader_MeetSpots.txt", "1;0;2;90\n3;0;4;180\n");
                Write(d, "UserData/CryptoTrader_PhotoCamera.txt", "20;1;0;0;3");
            });
            try
            {
                Assert.Contains("loaded (40 coins)", p.Out.ToString());
                // The server's "bitcoin" and "solana" entries are cached as P;BTC and P;SOL lines.
                Assert.True(Until(p, "Downloaded real-world reference prices for 2 coins."));
                string cache = File.ReadAllText(Cache(p));
                Assert.Contains("P;BTC;50000\n", cache);
                Assert.Contains("P;SOL;150\n", cache);
                // Two meet-spot lines give a count of 2, and the camera file's first field gives a
                // field of view of 20.
                Assert.Equal(2, CryptoTraderApi.MeetSpotCount);
                Assert.Equal(20f, CryptoTraderApi.PhotoFov);
                // A settings change writes back everything that was read, with the change.
                p.Do("load save", "api EventsEnabled false");
                // Setting EventsEnabled to false changes only the third field of the S line from 1
                // to 0. The FAV line is written back unchanged.
                Assert.Equal("S;1;0;2;0;1;0;0\nFAV;SOL\n", File.ReadAllText(p.UserData("CryptoTraderSettings.txt")));
                // The new market is scaled to the reference price.
                Assert.Equal(50000, CryptoTraderApi.GetPrice("BTC"), 1.0);
            }
            finally { p.Do("api ResetMeetSpots", "api ResetPhotoCamera"); }
        }

        /// <summary>
        /// The cache's TIME line holds UTC ticks. At 11 hours old the cached 40000 is used; at 13
        /// hours the server's 50000 replaces it. The wait is cut to 1 s when no download is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData(11, false)]
        [InlineData(13, true)]
        public void ACacheOlderThanTwelveHoursIsFetchedAgain(int hoursOld, bool fetched)
        {
            using var srv = Server("bitcoin 50000\n");
            using var p = new Play(false, srv.Address, d => Write(d, "UserData/CryptoReferencePrices.txt",
                "TIME;" + DateTime.UtcNow.AddHours(-hoursOld).Ticks + "\nP;BTC;40000\n"));
            Assert.Equal(fetched, Until(p, "Downloaded real-world reference prices", fetched ? 5 : 1));
            p.Do("load save");
            Assert.Equal(fetched ? 50000 : 40000, CryptoTraderApi.GetPrice("BTC"), 1.0);
        }

        [Fact]
        public void WithThePriceServiceDownTheLogSaysWhyAndTheBuiltInPricesAreUsed()
        {
            // Without a server address the log gives the connection error, BTC falls back to
            // 81300, and no cache file is written.
            using var p = new Play(false);
            Assert.True(Until(p, "Reference prices not updated (Cannot connect to destination host)."));
            p.Do("load save");
            Assert.True(CryptoTraderApi.IsReady);
            Assert.Equal(81300, CryptoTraderApi.GetPrice("BTC"), 1.0);
            Assert.False(File.Exists(Cache(p)));
        }

        /// <summary>
        /// Keeps only the history, news and BTC coin lines, whose content must survive a save,
        /// leave and load round trip.
        /// </summary>
        static string[] Kept(string f) => File.ReadAllLines(f).Where(l => l.StartsWith("H;") || l.StartsWith("N;") || l.StartsWith("C;BTC;")).ToArray();

        [Fact]
        public void SaveLeaveAndLoadAgainRestoresTheCryptoData()
        {
            using var p = new Play();
            string f = p.SaveFile;
            // A purchase and a market event make sure the save holds at least one H line and one N
            // line.
            p.App("click Nav3", "type MQty 0.01", "click MBuy", "api TriggerMarketEvent");
            Assert.Contains("Crypto data saved with the game (save).", p.Do("save"));
            // The prefix on the game's clean-up approved the file, so the game keeps it.
            Assert.True(SaveManager.Instance.ApprovedBaseLevelPaths.Contains(Core.SaveFileName));
            Assert.False(File.Exists(f + ".tmp"));
            var kept = Kept(f);
            Assert.Contains(kept, l => l.StartsWith("H;") && l.Contains(";BUY;BTC;0.01;"));
            Assert.Contains(kept, l => l.StartsWith("N;"));
            Assert.Contains("Left the save, crypto data unloaded.", p.Do("leave"));
            Assert.False(CryptoTraderApi.IsReady);
            Assert.Contains("Loaded crypto data for this save (save).", p.Do("load save"));
            Assert.Equal(0.01f, CryptoTraderApi.GetOwned("BTC"));
            p.Do("save");
            // Saving again after the reload must write the same kept lines in the same order.
            Assert.Equal(kept, Kept(f));
        }

        /// <summary>
        /// A file stays only if the organisation matches and the created time is within the
        /// accepted gap: 1 hour later keeps the 2 BTC, while 20 hours later or another organisation
        /// starts fresh.
        /// </summary>
        [Theory]
        [InlineData("other", 0, false)]
        [InlineData("save", 20, false)]
        [InlineData("save", 1, true)]
        public void AFileFromAnotherGameInTheFolderStartsFresh(string org, int hoursLater, bool kept)
        {
            using var p = new Play();
            p.Do("api GiveCoins BTC 2", "save", "leave");
            string g = Path.Combine(p.Save, SaveManager.GameFile);
            // created= holds ticks, and Substring(8) skips the "created=" prefix. Adding
            // hoursLater × TicksPerHour moves the game's creation time forward.
            File.WriteAllLines(g, File.ReadAllLines(g).Select(l => l.StartsWith("organisation=") ? "organisation=" + org
                : l.StartsWith("created=") ? "created=" + (long.Parse(l.Substring(8)) + hoursLater * TimeSpan.TicksPerHour) : l));
            string log = p.Do("load save");
            Assert.Equal(kept ? 2f : 0f, CryptoTraderApi.GetOwned("BTC"));
            Assert.Equal(!kept, log.Contains("belongs to an older game in the same slot, starting fresh."));
        }
    }
}
