/*
 * Plain data records; all four fields of a Candle start at the single price passed to its
 * constructor.
 */
namespace CryptoMod
{
    public class Candle { public float O, H, L, C; public Candle(float p) { O = H = L = C = p; } }

    public class TradeRecord { public string Time, Kind, Symbol; public float Units, Price, Total; }
    public class NewsItem { public string Text, Time; public bool Positive; }
}
