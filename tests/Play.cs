using CryptoMod;
using Game;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // One start of the game in a fresh working folder, as the player would run it; everything the
    // game and the mod print is kept for the test to read.
    public sealed class Play : IDisposable
    {
        public readonly StringWriter Out = new StringWriter();
        public readonly GameHost Host;
        public readonly string Dir;
        readonly TextWriter was = Console.Out;

        // files: writes into the working folder before the game starts (e.g. UserData/...).
        public Play(bool load = true, string web = "http://127.0.0.1:9", Action<string> files = null)
        {
            Dir = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            files?.Invoke(Dir);
            Directory.SetCurrentDirectory(Dir);
            Environment.SetEnvironmentVariable("CRYPTOTRADER_WEB", web);
            Console.SetOut(Out);
            Host = new GameHost(Out);
            Host.Start();
            if (load) Do("load save");
        }

        public string Save => Path.Combine(Dir, "save");

        // The save's crypto file as the game last wrote it.
        public string SaveFile => Path.Combine(Save, Core.SaveFileName);
        public string[] SaveLines => File.ReadAllLines(SaveFile);

        // A file in the mod's settings folder.
        public string UserData(string name) => Path.Combine(Dir, "UserData", name);

        // A started game with a save whose crypto file holds these lines, loaded.
        public static Play WithSave(string crypto) => new Play(files: d => Write(d, "save/" + Core.SaveFileName, crypto));

        public static void Write(string dir, string rel, string text)
        {
            string f = Path.Combine(dir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, text);
        }

        // The phone taken out and the Crypto app opened by its icon (shown a second after the
        // load), then the further commands.
        public Play App(params string[] more)
        {
            Do("wait 1.1", "phone", "click CryptoTrader_AppIcon");
            Do(more);
            return this;
        }

        // The text (or input field value) `screen` printed last for the object whose path ends so.
        public static string At(string screen, string end)
        {
            foreach (var l in screen.Split('\n').Reverse())
                foreach (var sep in new[] { ": ", " = " })
                    if (l.Contains("/" + end + sep)) return l.Substring(l.IndexOf("/" + end + sep) + end.Length + 1 + sep.Length).Trim();
            throw new Xunit.Sdk.XunitException("'" + end + "' is not on the screen");
        }

        // Runs the commands; returns what they printed.
        public string Do(params string[] commands)
        {
            var sb = Out.GetStringBuilder();
            int from = sb.Length;
            foreach (var c in commands) Host.Run(c);
            return sb.ToString(from, sb.Length - from);
        }

        public void Dispose() { Console.SetOut(was); }
    }
}
