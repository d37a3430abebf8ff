using Xunit;
using static Tests.Play;

namespace Tests
{
    // The Crypto app's settings page, its file in UserData, and the Spanish texts through Lang.
    public class SettingsTests
    {
        [Fact]
        public void SettingsApplyAtOnceAreSavedAndReadBackAtTheNextStart()
        {
            using var p = new Play().App();
            string file = p.UserData("CryptoTraderSettings.txt");
            p.Do("click Trade", "type PageCoin/Qty 0.01", "click PageCoin/Round#1");
            string s = p.Do("click Nav4", "click S1", "click SCur2", "click SAlert3", "click SHome1", "click SLang1", "wait 1", "screen", "save");
            Assert.Equal("S;1;1;1;2;3;1;1", File.ReadAllText(file).Trim());
            Assert.Equal("Ajustes", At(s, "Content/Title"));
            p.Do("api EventsEnabled false");

            p.Host.Start();
            p.Do("load save");
            Assert.Contains("EventsEnabled = False", p.Do("api EventsEnabled"));
            s = p.App().Do("screen");
            Assert.Equal("Mis monedas", At(s, "PageHome/FavT"));
            Assert.StartsWith("£", At(s, "Hold0/Val"));
            // Only the money sign and the language change here: the rest is written back as read.
            s = p.Do("click Nav4", "click SCur0", "click SLang0", "wait 1", "screen");
            Assert.Equal("Settings", At(s, "Content/Title"));
            Assert.Equal("S;1;0;1;0;3;1;0", File.ReadAllText(file).Trim());
        }

        [Fact]
        public void SpanishLooksUpWholeTextsFirstThenTemplatesThenRowsTagsAndPhrases()
        {
            using var p = new Play().App();
            string s = p.Do("click Nav4", "click SLang1", "wait 1", "click Nav0", "screen");
            // Rows: each line of a two-line text is a sentence of its own.
            Assert.Equal("Aún no tienes monedas. | Elige una a la derecha y pulsa Comprar.", At(s, "NoCoins"));
            s = p.Do("click Trade", "type PageCoin/Qty 0.01", "click PageCoin/Round#1", "screen");
            // Tags kept, the words between them looked up trimmed; text without letters untouched.
            Assert.Matches(@"^Comprar cuesta <b><color=#FFFFFF>\$[\d,.]+</color></b>  ·  vender da <b>", At(s, "PageCoin/Status"));
            s = p.Do("click Nav1", "click PRow0/Sell", "screen");
            // The exact table wins over the template "SELL {0}".
            Assert.Equal(("VENDER TODO", "VENDER BTC", "Tienes 0.01"), (At(s, "SellAll/Label"), At(s, "SellNow/Label"), At(s, "SellBar/Owned")));
            // A phrase inside a longer name.
            Assert.Contains("8GB DDR4-2666 (de serie) x1", p.Do("api GivePart ram0 1", "status"));
        }
    }
}
