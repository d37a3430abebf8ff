using CryptoMod;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLoadedModHasItsFortyCoins()
        {
            using var p = new Play(load: false);
            Assert.Contains("loaded (40 coins)", p.Out.ToString());
            Assert.Equal(40, CryptoTraderApi.CoinSymbols.Count());
            Assert.Contains("BTC", CryptoTraderApi.CoinSymbols);
        }
    }
}
