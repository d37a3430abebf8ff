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

        // Runs the commands; returns what they printed.
        public string Do(params string[] commands)
        {
            int from = Out.GetStringBuilder().Length;
            foreach (var c in commands) Host.Run(c);
            return Out.ToString().Substring(from);
        }

        public void Dispose() { Console.SetOut(was); }
    }
}
