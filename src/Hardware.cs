/*
 * Builds a fixed catalogue of part definitions once, then offers lookups and display helpers over
 * it. The static constructor calls Init, which calls Add for each part. Add fills in a default
 * accent colour by kind and registers each PartDef in two places: All, which keeps the listed
 * order, and byId, which Get searches. The naming and formatting helpers depend only on the enum
 * or number they are given. Icon draws one silhouette sprite per kind on first request and reuses
 * it after that.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CryptoMod
{
    /// <summary>
    /// Add picks a default accent by indexing a ten-entry array with (int)kind, so these ten values
    /// must stay in this order and count; a new or reordered kind needs that array changed too, or
    /// Add indexes past its end.
    /// </summary>
    public enum PartKind { GPU, CPU, ASIC, PSU, Cooler, RAM, Board, SSD, HDD, Fan }

    // What a part mines with: each algorithm has its own coins (AlgoCoins).
    public enum Algo { None, Sha256, Scrypt, RandomX, KHeavyHash, Etchash }

    // The order of the No* values follows the checks in EvaluateRig.
    public enum RigStatus { Off, Mining, NoHardware, NoBoard, NoProcessor, NoCooler, NoMemory, NoStorage, NoPower, Overheated }

    // One placed computer, as other mods see it (CryptoTraderApi.GetComputers).
    public struct ComputerInfo
    {
        public int Id;
        public Vector3 Position;
        public float Yaw;
        public bool InUse;
        public string Property;
    }

    /// <summary>
    /// The hardware catalogue. Numbers are set so the rig rules hold what the blurbs promise: the
    /// stock set runs cool on the stock supply, a card needs a bigger supply and cooler, the 2400 W
    /// supply runs three RTX 5090s and the 3000 W one four, and the best cooling keeps four cool.
    /// Watts of a cooler are not counted (EvaluateRig leaves it out); a supply's Watts is its rating.
    /// Hash is in H/s; EarnPerDay is USD a day at the coin's reference price.
    /// </summary>
    public static class Hardware
    {
        /// <summary>
        /// Holds parts in the order Init adds them: grouped by kind and, within a kind, in rising
        /// tier.
        /// </summary>
        public static readonly List<PartDef> All = new List<PartDef>();
        /// <summary>
        /// Maps each id to its definition; if an id were added twice, this map would keep only the
        /// later part while All kept both.
        /// </summary>
        static readonly Dictionary<string, PartDef> byId = new Dictionary<string, PartDef>();
        /// <summary>
        /// One sprite per kind, filled lazily by Icon, so every part of the same kind shows the
        /// same silhouette.
        /// </summary>
        static readonly Dictionary<PartKind, Sprite> icons = new Dictionary<PartKind, Sprite>();
        /// <summary>
        /// Formatting with the invariant culture keeps FmtHash's decimal point a "." whatever the
        /// machine's locale is.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Runs Init before any member of Hardware is first used, so All and byId are never read
        /// empty.
        /// </summary>
        static Hardware() { Init(); }

        public static void Init()
        {
            // The catalogue is only ever filled once; without this guard a second call would
            // append a duplicate of every part to All.
            if (All.Count > 0) return;
            // A processor's socket and a stick's memory type use the same constants as the boards.
            // For example, cpu2 and cpu4 are AM5, which matches mb2 and mb4, and DDR5 sticks ram2
            // to ram5 match every board from mb2 up.
            const string I = "LGA1700", A = "AM5", T = "sTR5", D4 = "DDR4", D5 = "DDR5";
            const PartKind G = PartKind.GPU, C = PartKind.CPU, R = PartKind.RAM, P = PartKind.PSU, K = PartKind.Cooler,
                B = PartKind.Board, S = PartKind.SSD, F = PartKind.Fan, X = PartKind.ASIC;
            // Graphics cards mine Etchash; a card runs at full speed up to one tier above the processor.
            Add(G, "gpu1", 1, "ASUS TUF RTX 3060 12GB", "RTX 3060", "Tough dual-fan TUF card. A cheap way into mining.", 450, 170, Algo.Etchash, 49e6f, 22, accent: 0xFFB020);
            Add(G, "gpu2", 2, "Gigabyte RTX 3070 Windforce", "RTX 3070", "Twin-fan Windforce card. Solid and still worth mining with.", 700, 220, Algo.Etchash, 61e6f, 34, accent: 0xFF7A1A);
            Add(G, "gpu3", 3, "Gigabyte RTX 4070 Ti Gaming OC 12GB", "RTX 4070 Ti", "Triple-fan Gaming OC with 12 GB. A great mining card.", 1100, 285, Algo.Etchash, 78e6f, 52, accent: 0x40B8FF);
            Add(G, "gpu4", 4, "NVIDIA RTX 4080 Super", "RTX 4080 Super", "Very efficient: high hashrate for little power.", 1600, 240, Algo.Etchash, 105e6f, 80, accent: 0x76B900);
            Add(G, "gpu5", 5, "MSI RTX 5090 Suprim", "RTX 5090", "The fastest card there is. Needs a huge power supply and serious cooling.", 3200, 575, Algo.Etchash, 160e6f, 150, accent: 0xFF3B3B);
            // Processors mine Monero (RandomX); the socket must match the board's.
            Add(C, "cpu0", 0, "Intel Pentium Gold G7400 (stock)", "Pentium G7400", "The processor every new computer comes with.", 80, 46, Algo.RandomX, 1.2e3f, 4, socket: I);
            Add(C, "cpu1", 1, "Intel Core i3-12100F", "i3-12100F", "Four cores. A small step up for Monero.", 140, 58, Algo.RandomX, 3.2e3f, 8, socket: I);
            Add(C, "cpu2", 2, "AMD Ryzen 5 7600X", "Ryzen 5 7600X", "Six fast cores. Very good Monero miner for the money.", 260, 105, Algo.RandomX, 9.5e3f, 18, socket: A);
            Add(C, "cpu3", 3, "Intel Core i5-14600K", "i5-14600K", "Fourteen cores. Strong all-rounder.", 380, 150, Algo.RandomX, 13e3f, 26, socket: I);
            Add(C, "cpu4", 4, "AMD Ryzen 9 7950X", "Ryzen 9 7950X", "Sixteen cores, 32 threads. A Monero monster.", 620, 170, Algo.RandomX, 23e3f, 42, socket: A);
            Add(C, "cpu5", 5, "AMD Threadripper 7980X", "Threadripper 7980X", "64 cores. Needs the TRX50 workstation board.", 2400, 350, Algo.RandomX, 90e3f, 140, socket: T);
            // Memory: Boost is the processor bonus the texts show (RamBoost gives half a stick's each).
            Add(R, "ram0", 0, "8GB DDR4-2666 (stock)", "8GB DDR4", "Plain stock memory.", 30, 3, mem: D4);
            Add(R, "ram1", 1, "Corsair Vengeance LPX 16GB DDR4-3200", "Vengeance LPX", "Faster memory: +4% processor mining.", 60, 4, mem: D4, boost: 0.04f);
            Add(R, "ram2", 2, "Kingston Fury Beast 16GB DDR5-5600", "Fury Beast", "Fast DDR5: +8% processor mining.", 95, 5, mem: D5, boost: 0.08f);
            Add(R, "ram3", 3, "G.Skill Ripjaws S5 32GB DDR5-6000", "Ripjaws S5", "DDR5 bandwidth: +13% processor mining.", 150, 6, mem: D5, boost: 0.13f);
            Add(R, "ram4", 4, "Corsair Vengeance RGB 32GB DDR5-6400", "Vengeance RGB", "Fast DDR5 with RGB: +18% processor mining.", 220, 7, mem: D5, boost: 0.18f, accent: 0xB070FF);
            Add(R, "ram5", 5, "G.Skill Trident Z5 RGB 64GB DDR5-8000", "Trident Z5", "The best memory: +25% processor mining.", 380, 8, mem: D5, boost: 0.25f, accent: 0xFF50A0);
            // Supplies: the stock 124 W build fits in 250 W, a first card does not.
            Add(P, "psu0", 0, "Basic 250W power supply (stock)", "250W PSU", "Stock power supply. Enough for the basic computer.", 45, 250, eff: 0.80f);
            Add(P, "psu1", 1, "Corsair CX650", "CX650", "650 W. Fine for one or two small cards.", 85, 650, eff: 0.85f);
            Add(P, "psu2", 2, "ASUS TUF Gaming 750W", "TUF 750W", "750 W, military-grade parts, quiet fan.", 120, 750, eff: 0.88f);
            Add(P, "psu3", 3, "Corsair RM1000x", "RM1000x", "1000 W, fully modular. For a proper multi-card rig.", 210, 1000, eff: 0.90f);
            Add(P, "psu4", 4, "Corsair HX1500i", "HX1500i", "1500 W of clean, efficient power.", 380, 1500, eff: 0.94f);
            Add(P, "psu5", 5, "2400W Mining PSU", "Mining PSU", "A real mining power supply. Runs three RTX 5090s.", 520, 2400, eff: 0.92f);
            // psu6 shares tier 5 with psu5, so a tier does not single out a part; only the id
            // does.
            Add(P, "psu6", 5, "3000W Workstation PSU", "3000W PSU", "3000 W workstation power supply. Runs four RTX 5090s.", 850, 3000, eff: 0.92f);
            // Coolers: cool3-cool5 are the water coolers (IsAio).
            Add(K, "cool0", 0, "Intel stock cooler (stock)", "Stock cooler", "Keeps a basic computer cool. Not much more.", 20, cooling: 100);
            Add(K, "cool1", 1, "Cooler Master Hyper 212", "Hyper 212", "The classic tower cooler.", 45, cooling: 260);
            Add(K, "cool2", 2, "be quiet! Dark Rock Pro 5", "Dark Rock Pro 5", "All-black dual tower, dual fan. Big, quiet air cooling.", 110, cooling: 380);
            Add(K, "cool3", 3, "Corsair H100i 240", "H100i 240", "Liquid cooling with a 240 mm radiator.", 150, cooling: 550);
            Add(K, "cool4", 4, "NZXT Kraken 360 RGB", "Kraken 360", "Triple-fan 360 mm liquid cooler with ARGB fans. Quiet and cold.", 230, cooling: 850, accent: 0x8A5CFF);
            Add(K, "cool5", 5, "Arctic Liquid Freezer III 360 A-RGB", "Liquid Freezer 360", "The best cooling: thick 360 mm radiator and three rainbow ARGB fans.", 320, cooling: 1200, accent: 0xFF4FD8);
            // Boards: Slots 4 is three card slots plus the vertical riser.
            Add(B, "mb0", 0, "Intel H610 board (stock)", "H610 board", "Basic Intel board. One graphics card slot, DDR4 memory.", 90, 25, socket: I, mem: D4, slots: 1);
            Add(B, "mb1", 1, "MSI PRO B760-P DDR4", "B760-P", "Intel board for DDR4 memory. Two graphics card slots.", 150, 30, socket: I, mem: D4, slots: 2);
            Add(B, "mb2", 2, "MSI MAG B650 Tomahawk", "B650 Tomahawk", "AMD Ryzen board, DDR5. Two graphics card slots.", 230, 35, socket: A, mem: D5, slots: 2, accent: 0xD02030);
            Add(B, "mb3", 3, "ASUS ROG Strix Z790-E", "Z790-E", "Intel DDR5 board. Three card slots + the vertical riser.", 380, 45, socket: I, mem: D5, slots: 4, accent: 0xE0245E);
            Add(B, "mb4", 4, "ASUS ROG Crosshair X670E Hero", "X670E Hero", "Top AMD Ryzen board. Three card slots + the vertical riser.", 560, 50, socket: A, mem: D5, slots: 4, accent: 0xFF2A2A);
            Add(B, "mb5", 5, "ASUS Pro WS TRX50-SAGE", "TRX50-SAGE", "Workstation board for Threadripper. Three card slots + the riser.", 950, 70, socket: T, mem: D5, slots: 4, accent: 0x3A9BFF);
            // The SSD tiers are 0, 1, 3 and 5, so no SSD has tier 2 or 4.
            Add(S, "ssd0", 0, "256GB M.2 SSD (stock)", "256GB SSD", "Stock M.2 SSD. The computer needs one to start.", 40, 4);
            Add(S, "ssd1", 1, "Crucial P3 Plus 1TB", "P3 Plus", "Fast budget M.2 SSD. Boots the miner quickly.", 70, 5);
            Add(S, "ssd2", 3, "Samsung 990 Pro 1TB", "990 Pro 1TB", "One of the fastest M.2 SSDs there is.", 160, 6);
            Add(S, "ssd3", 5, "Samsung 990 Pro 2TB", "990 Pro 2TB", "The top M.2 SSD, with twice the space.", 300, 7);
            Add(PartKind.HDD, "hdd1", 1, "Seagate BarraCuda 2TB", "BarraCuda 2TB", "Extra storage for mining logs. Optional.", 60, 8);
            // Fans: ids follow their looks in Core.Case3D.cs (fan2 the case's own ring fan), listed by tier.
            Add(F, "fan0", 0, "Case fan 120mm (stock)", "Stock fan", "Basic black 120 mm case fan.", 8, 2, cooling: 30);
            Add(F, "fan3", 1, "Arctic P12 Slim", "P12 Slim", "Thin 15 mm black fan. Cheap, a bit more air than the stock one.", 12, 1.5f, cooling: 35);
            Add(F, "fan1", 2, "Arctic P12 PWM PST", "Arctic P12", "Black high-pressure fan. The best airflow for the money.", 18, 2, cooling: 65);
            Add(F, "fan2", 2, "Cooler Master MF120 Halo", "MF120 Halo", "Rainbow ring-light fan. Looks great through the glass.", 22, 3, cooling: 50, accent: 0xFF60C0);
            Add(F, "fan4", 3, "Lian Li UNI FAN AL120", "UNI FAN AL120", "RGB fan with strong airflow, lit on both edges.", 30, 3, cooling: 80, accent: 0x50D0FF);
            Add(F, "fan5", 4, "Noctua NF-A12x25", "NF-A12x25", "The quiet airflow king, in classic Noctua brown.", 38, 2, cooling: 120, accent: 0xB39470);
            Add(F, "fan6", 5, "Corsair iCUE QX120 RGB", "QX120 RGB", "The best fan: huge airflow and bright RGB rings.", 55, 4, cooling: 185, accent: 0x8CE6FF);
            // ASIC miners: their own power and fans, plugged in beside the computer.
            Add(X, "asic1", 1, "Bitmain Antminer S9 (used)", "Antminer S9", "Worn-out Bitcoin miner. Loud, hot, barely profitable.", 350, 1323, Algo.Sha256, 13.5e12f, 20);
            // 100e9 H/s reaches GH/s at exactly 100, so the "0" format applies and FmtHash shows
            // "100 GH/s".
            Add(X, "asic2", 1, "IceRiver KS0", "KS0", "Tiny, quiet Kaspa miner that sips power.", 500, 65, Algo.KHeavyHash, 100e9f, 25);
            Add(X, "asic3", 2, "Goldshell Mini-DOGE", "Mini-DOGE", "Small home Scrypt miner for Litecoin and Dogecoin.", 900, 233, Algo.Scrypt, 185e6f, 45);
            Add(X, "asic4", 3, "Bitmain Antminer L7", "Antminer L7", "Serious Scrypt miner. Your neighbours will hear it.", 3500, 3425, Algo.Scrypt, 9.5e9f, 230);
            Add(X, "asic5", 4, "IceRiver KS3", "KS3", "Big Kaspa machine.", 5000, 3200, Algo.KHeavyHash, 8e12f, 330);
            Add(X, "asic6", 4, "Bitmain Antminer S21", "Antminer S21", "Efficient modern Bitcoin miner.", 4200, 3500, Algo.Sha256, 200e12f, 290);
            Add(X, "asic7", 5, "Bitmain Antminer L9", "Antminer L9", "The best Scrypt miner there is.", 9000, 3360, Algo.Scrypt, 16e9f, 520);
            Add(X, "asic8", 5, "Bitmain Antminer S21 XP", "Antminer S21 XP", "Top-of-the-line Bitcoin miner.", 12000, 3645, Algo.Sha256, 270e12f, 640);
        }

        /// <summary>
        /// Every optional argument has a neutral default: Algo.None, no hash, earnings, cooling,
        /// boost, socket, memory type or slots, and an Efficiency of 1. An accent of 0 means "not
        /// given" and is replaced by the kind's default, so a part can never have pure black as its
        /// accent.
        /// </summary>
        static void Add(PartKind kind, string id, int tier, string name, string shortName, string blurb, float price, float watts = 0f,
            Algo algo = Algo.None, float hash = 0f, float earn = 0f, float cooling = 0f, float boost = 0f,
            string socket = null, string mem = null, int slots = 0, float eff = 1f, uint accent = 0)
        {
            // Without its own accent a part takes its kind's.
            if (accent == 0) accent = new uint[] { 0x76B900, 0x4A90E2, 0xF7A600, 0xC8C8C8, 0x5AC8FA, 0x34C759, 0x2E7D32, 0x8E8E93, 0x9E9E9E, 0x607D8B }[(int)kind];
            // The accent is split into red, green and blue bytes and each is scaled to 0..1; for
            // example, 0xFF8000 gives (1, 0.502, 0). The three-argument Unity Color sets alpha to
            // 1.
            var d = new PartDef { Id = id, Name = name, Short = shortName, Blurb = blurb, Kind = kind, Tier = tier, Price = price, Algo = algo,
                Hash = hash, EarnPerDay = earn, Watts = watts, Cooling = cooling, Boost = boost, Socket = socket, Mem = mem, Slots = slots,
                Efficiency = eff, Accent = new Color((accent >> 16 & 255) / 255f, (accent >> 8 & 255) / 255f, (accent & 255) / 255f) };
            // All keeps the part even if its id is already present, while the next line replaces
            // the older entry in byId.
            All.Add(d);
            byId[id] = d;
        }

        public static PartDef Get(string id)
        {
            PartDef d;
            // A null id returns null instead of reaching TryGetValue, which would throw on a null
            // key; an unknown id also returns null, so callers must check the result.
            return id != null && byId.TryGetValue(id, out d) ? d : null;
        }

        public static string KindName(PartKind k)
        {
            switch (k)
            {
                case PartKind.GPU: return "Graphics card";
                case PartKind.CPU: return "Processor";
                case PartKind.ASIC: return "ASIC miner";
                case PartKind.PSU: return "Power supply";
                case PartKind.Cooler: return "Cooler";
                case PartKind.RAM: return "Memory";
                case PartKind.Board: return "Motherboard";
                case PartKind.SSD: return "SSD";
                case PartKind.HDD: return "Hard drive";
                // Fan and any value outside the enum both land here.
                default: return "Case fan";
            }
        }

        public static string AlgoName(Algo a)
        {
            switch (a)
            {
                case Algo.Sha256: return "SHA-256";
                case Algo.Scrypt: return "Scrypt";
                case Algo.RandomX: return "RandomX";
                case Algo.KHeavyHash: return "kHeavyHash";
                case Algo.Etchash: return "Etchash";
                // Algo.None and any value outside the enum both give "none".
                default: return "none";
            }
        }

        // The coins each algorithm can mine, the default first; only SHA-256 and Scrypt can switch.
        public static string[] AlgoCoins(Algo a)
        {
            // Each call returns a new array, so a caller can change it without affecting other
            // callers; Algo.None gives an empty array.
            switch (a)
            {
                case Algo.Sha256: return new[] { "BTC", "BCH" };
                case Algo.Scrypt: return new[] { "LTC", "DOGE" };
                case Algo.RandomX: return new[] { "XMR" };
                case Algo.KHeavyHash: return new[] { "KAS" };
                case Algo.Etchash: return new[] { "ETC" };
                default: return new string[0];
            }
        }

        // Hash is kept in H/s and shown with the largest unit that keeps it at 1 or more.
        public static string FmtHash(float h, Algo a)
        {
            // Parts with no algorithm show "-" rather than "0 H/s".
            if (a == Algo.None) return "-";
            string[] units = { "H/s", "kH/s", "MH/s", "GH/s", "TH/s", "PH/s" };
            int u = 0;
            // The loop stops at PH/s, so anything at or above 1e18 stays in PH/s; for example,
            // 5e18 shows as "5000 PH/s".
            while (h >= 1000f && u < units.Length - 1) { h /= 1000f; u++; }
            // The number of decimals shrinks as the value grows, keeping about three significant
            // figures: 1.23 stays "1.23", 61.4 becomes "61.4", and 160 becomes "160".
            return h.ToString(h < 10f ? "0.##" : h < 100f ? "0.#" : "0", Inv) + " " + units[u];
        }

        // A white silhouette per kind, made once; the caller's image colour tints it.
        public static Sprite Icon(PartDef d)
        {
            if (d == null) return null;
            Sprite s;
            // A destroyed Unity sprite compares equal to null, so a cached sprite that was
            // destroyed is drawn again instead of returned.
            if (icons.TryGetValue(d.Kind, out s) && s != null) return s;
            // Each silhouette is a test that says whether the point (x, y) is filled. The tests
            // are built from centred rectangles (Abs(x) < w), Ring bands and stripes made with
            // Mathf.Repeat.
            System.Func<float, float, bool> f;
            switch (d.Kind)
            {
                // The card body has two fan holes, ring bands centred at x = -0.42 and x = 0.42,
                // with a connector strip below the body's lower edge.
                case PartKind.GPU: f = (x, y) => (Mathf.Abs(x) < 0.9f && Mathf.Abs(y) < 0.4f && !Ring(x + 0.42f, y, 0.1f, 0.3f) && !Ring(x - 0.42f, y, 0.1f, 0.3f)) || (x > -0.6f && x < 0.2f && y <= -0.4f && y > -0.58f); break;
                // The inner square is the chip. Around it, within 0.8, a band where one coordinate
                // stays under 0.45 is filled with diagonal stripes: Repeat((x + y) * 5, 1) < 0.5
                // fills half of every 0.2 step along x + y.
                case PartKind.CPU: f = (x, y) => (Mathf.Abs(x) < 0.55f && Mathf.Abs(y) < 0.55f) || (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) < 0.8f && Mathf.Min(Mathf.Abs(x), Mathf.Abs(y)) < 0.45f && Mathf.Repeat((x + y) * 5f, 1f) < 0.5f); break;
                // The gap near x = -0.2 in the lower half of the stick is its key notch.
                case PartKind.RAM: f = (x, y) => Mathf.Abs(x) < 0.95f && Mathf.Abs(y) < 0.28f && !(Mathf.Abs(x + 0.2f) < 0.05f && y < -0.1f); break;
                // A small slit at the right end marks the M.2 connector.
                case PartKind.SSD: f = (x, y) => Mathf.Abs(x) < 0.9f && Mathf.Abs(y) < 0.2f && !(x > 0.7f && Mathf.Abs(y) < 0.06f); break;
                // The ring band, shifted up by 0.15, outlines the platter.
                case PartKind.HDD: f = (x, y) => Mathf.Abs(x) < 0.6f && Mathf.Abs(y) < 0.85f && !Ring(x, y - 0.15f, 0.1f, 0.42f); break;
                // The solid disc is cut out (Ring with r0 0), then a vertical bar and a horizontal
                // bar are cut out, leaving holes in the board.
                case PartKind.Board: f = (x, y) => Mathf.Abs(x) < 0.85f && Mathf.Abs(y) < 0.85f && !Ring(x + 0.2f, y - 0.25f, 0f, 0.25f) && !(x > 0.35f && x < 0.45f && y > -0.1f && y < 0.7f) && !(Mathf.Abs(y + 0.5f) < 0.06f && x > -0.7f && x < 0.5f); break;
                // Stripes with a period of 1/6, 55% filled, make the fins, and the band where |x|
                // < 0.12 joins them into a spine.
                case PartKind.Cooler: f = (x, y) => Mathf.Abs(x) < 0.7f && Mathf.Abs(y) < 0.8f && (Mathf.Repeat(y * 6f, 1f) < 0.55f || Mathf.Abs(x) < 0.12f); break;
                // Multiplying the angle by 5 / (2 * PI) gives five blades, and adding half the
                // radius bends them as they go outward. The frame ring and the hub disc are added
                // whole.
                case PartKind.Fan: f = (x, y) => Ring(x, y, 0.75f, 0.92f) || Ring(x, y, 0f, 0.2f) || (Ring(x, y, 0f, 0.75f) && Mathf.Repeat(Mathf.Atan2(y, x) * 5f / (2f * Mathf.PI) + Mathf.Sqrt(x * x + y * y) * 0.5f, 1f) < 0.4f); break;
                default: f = (x, y) => Mathf.Abs(x) < 0.85f && Mathf.Abs(y) < 0.7f && !Ring(x, y, 0.15f, 0.5f); break;   // PSU and ASIC: a box with a fan grille
            }
            // The sprite is stored under its kind, so the shape test runs only on the first
            // request for that kind.
            s = Gfx.Shape(48, f);
            icons[d.Kind] = s;
            return s;
        }

        static bool Ring(float x, float y, float r0, float r1)
        {
            // Comparing squared distances avoids a square root. Both bounds are inclusive and r0 =
            // 0 gives a full disc; for example, (0.3, 0.4) has distSq 0.25, which passes Ring(x,
            // y, 0.1f, 0.5f) because 0.01 ≤ 0.25 ≤ 0.25.
            float distSq = x * x + y * y;
            return distSq >= r0 * r0 && distSq <= r1 * r1;
        }
    }
}
