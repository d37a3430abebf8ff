// Stand-in for the web price service the mod asks for reference prices (GeckoUrl): a small HTTP
// server on 127.0.0.1 that answers /api/v3/simple/price?vs_currencies=usd&ids=a,b,... with
// {"a":{"usd":N},...} for each id found in its price file ("id price" a line); unknown ids are
// left out, any other path answers 404.
using System.Globalization;
using System.Net;
using System.Text;

namespace Prices
{
    public sealed class PriceServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string file;
        public string Address { get; }

        public PriceServer(string priceFile, int port)
        {
            file = priceFile;
            Address = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Loop);
        }

        // Read on each request, so a test can change the file between calls.
        Dictionary<string, string> Load()
        {
            var d = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(file))
            {
                var p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 2 && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) d[p[0]] = p[1];
            }
            return d;
        }

        public string Answer(string path, string query)
        {
            if (path != "/api/v3/simple/price") return null;
            var q = System.Web.HttpUtility.ParseQueryString(query ?? "");
            if (q["vs_currencies"] != "usd") return null;
            var prices = Load();
            var parts = new List<string>();
            foreach (var id in (q["ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (prices.TryGetValue(id, out var v)) parts.Add("\"" + id + "\":{\"usd\":" + v + "}");
            return "{" + string.Join(",", parts) + "}";
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                string body = Answer(ctx.Request.Url.AbsolutePath, ctx.Request.Url.Query);
                ctx.Response.StatusCode = body == null ? 404 : 200;
                ctx.Response.ContentType = "application/json";
                byte[] b = Encoding.UTF8.GetBytes(body ?? "{\"error\":\"not found\"}");
                await ctx.Response.OutputStream.WriteAsync(b);
                ctx.Response.Close();
            }
        }

        public void Dispose() { listener.Stop(); listener.Close(); }
    }

    static class Program
    {
        // dotnet run --project stubs/Prices -- PRICEFILE [PORT]
        static void Main(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: Prices PRICEFILE [PORT]"); Environment.Exit(2); }
            using var s = new PriceServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 5077);
            Console.WriteLine("Price service on " + s.Address + " from " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
