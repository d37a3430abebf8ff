/*
 * Translates the mod's English interface text into Spanish at runtime while Spanish is switched
 * on, and otherwise hands every string back unchanged. Callers go through T or F, which filter out
 * text without ASCII letters, consult a results cache and fall back to the input on any exception;
 * Set switches the language and empties that cache. On first use Init turns the three paired
 * English/Spanish arrays at the bottom into an exact-match dictionary, a list of anchored template
 * regexes ordered most specific first, and one whole-word phrase regex. Translate then tries these
 * in turn, recursing into marked lines, template values, rich-text runs and separate rows, with a
 * depth counter that limits how far template values, tags and rows are followed. All state is
 * static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CryptoMod
{
    /// <summary>
    /// Runtime English -> Spanish translation for all mod texts (phone, computer and Byte).
    ///
    /// Lookup order:
    ///   1. exact: the whole string is a known sentence
    ///   2. line: the text without leading/trailing spaces/tabs is a known sentence
    ///   3. templates: "{0} is now {1}" style sentences with values inside
    ///   4. phrases: common words/phrases replaced inside the sentence
    /// Strings without any letters are never translated.
    /// </summary>
    internal static class Lang
    {
        /// <summary>
        /// Read by T before anything else; while false, T returns its input untouched. Assigning it
        /// directly instead of through Set changes the language without emptying the cache.
        /// </summary>
        public static bool Es;            // true = show Spanish

        /// <summary>
        /// Switches the output language and keeps the cache consistent with it.
        /// </summary>
        public static void Set(bool spanish)
        {
            // When the setting is unchanged nothing happens, so repeated calls with the same value
            // keep every cached result.
            if (Es == spanish) return;
            Es = spanish;
            // A real change drops every cached result. The cache is only written while Es is true,
            // so it holds Spanish output keyed by English input; emptying it makes the next
            // Spanish session translate from scratch instead of reading entries stored before the
            // switch.
            cache.Clear();
        }

        // ----------------------------------------------------------- public
        public static string T(string s)
        {
            // Entry point for single strings. With Spanish off, or for null or empty input, the
            // same reference comes straight back and the cache is not touched.
            if (!Es || string.IsNullOrEmpty(s)) return s;
            // only look at strings that actually contain letters
            bool letter = false;
            // Only ASCII A-Z and a-z count here. Text made of digits, signs and symbols, such as
            // "+12.5%" or "$1,204", is returned unchanged and is not cached; accented letters on
            // their own do not count either.
            for (int i = 0; i < s.Length; i++) { char c = s[i]; if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) { letter = true; break; } }
            if (!letter) return s;
            string r;
            // A hit returns the stored result, which may equal the input when no rule matched.
            // Misses are cached as well, so an untranslatable string is only worked through once
            // per cache lifetime.
            if (cache.TryGetValue(s, out r)) return r;
            // Init builds the tables on the first string that gets this far. Any exception thrown
            // while building or translating is swallowed and the input text becomes the result,
            // and that fallback is cached like a normal translation.
            try { Init(); r = Translate(s, 0); } catch { r = s; }
            // A size cap rather than eviction: once the cache holds more than 6000 entries, all of
            // them are dropped before the new one is stored, so it peaks at 6001 entries and then
            // refills.
            if (cache.Count > 6000) cache.Clear();
            cache[s] = r;
            return r;
        }
        /// <summary>
        /// Translates the format pattern, not the arguments, then formats. For F("Day {0}", 3) the
        /// pattern reaches the "Day {0}" template with "{0}" as its value; that value has no space
        /// and no exact entry, so it is copied back literally, giving "Día {0}" and finally "Día
        /// 3". Argument values such as coin names stay exactly as passed.
        /// </summary>
        public static string F(string pattern, params object[] args) { return string.Format(T(pattern), args); }

        /// <summary>
        /// Maps each raw input string, including its surrounding spaces and tabs, to its result.
        /// The default string comparer is ordinal, so "Buy" and "buy" are separate entries. It is
        /// private, so only T, Set and Test read or change it.
        /// </summary>
        private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

        // ----------------------------------------------------------- tables
        private static Dictionary<string, string> exact;
        /// <summary>
        /// Built by Init in descending order of literal length, so the first regex that matches in
        /// Translate is also the most specific one.
        /// </summary>
        private static List<Tpl> tpls;
        /// <summary>
        /// One alternation of every phrase key, or null when EsPhrases is empty; Translate checks
        /// for null before using it.
        /// </summary>
        private static Regex phraseRe;
        /// <summary>
        /// Lookup used by the replacement callback to turn each matched key into its Spanish text.
        /// </summary>
        private static Dictionary<string, string> phrases;
        /// <summary>
        /// The capturing group makes Regex.Split keep each tag as its own array element, so tags
        /// and text alternate in order and can be rejoined. A tag is any run from '&lt;' to the
        /// next '&gt;'.
        /// </summary>
        private static readonly Regex tagRe = new Regex("(<[^>]+>)", RegexOptions.Compiled);

        /// <summary>
        /// One prepared template: the anchored English pattern, its Spanish output, and two values
        /// used for sorting and pre-filtering.
        /// </summary>
        private class Tpl
        {
            /// <summary>
            /// Anchored with ^ and \z; each placeholder becomes one capture group, numbered in the
            /// order the placeholders appear in the English text.
            /// </summary>
            public Regex Re;
            /// <summary>
            /// Spanish text with {0}, {1} ... markers that Translate replaces with the captured
            /// values.
            /// </summary>
            public string Out;
            /// <summary>
            /// When two literal parts are equally long, the earlier one is kept because Init
            /// compares with a strict greater-than.
            /// </summary>
            public string Key;   // longest literal part, quick pre-check
            /// <summary>
            /// Primary sort key, so templates with more fixed text are tried before shorter, more
            /// general ones.
            /// </summary>
            public int Len;      // length of the literal text without placeholders
        }

        /// <summary>
        /// Builds all lookup tables on first use. T calls it inside its try block, and Known and
        /// Test call it directly, so each path into Translate has the tables ready.
        /// </summary>
        private static void Init()
        {
            // Lazy guard: exact is the first table assigned, so once it is set Init returns at
            // once.
            if (exact != null) return;
            // Ordinal comparer: matching is exact and case-sensitive, which is why the table lists
            // "Now" and "now", or "ALL", "All" and "all", as separate entries.
            exact = new Dictionary<string, string>(StringComparer.Ordinal);
            // Walks the table two entries at a time, English then Spanish; the i + 1 bound skips a
            // trailing unpaired entry. When an English key appears twice, the ContainsKey test
            // keeps the first translation.
            for (int i = 0; i + 1 < EsExact.Length; i += 2)
                if (!exact.ContainsKey(EsExact[i])) exact[EsExact[i]] = EsExact[i + 1];

            // Each template pair becomes one Tpl. After the loop the list is sorted by literal
            // length, longest first, and by key length on ties. For example "Let go: {0} -> {1}"
            // (12 literal characters) is tried before "{0} -> {1}" (4), which would otherwise also
            // match "Let go: A -> B", with "Let go: A" as its first value.
            tpls = new List<Tpl>();
            for (int i = 0; i + 1 < EsTemplates.Length; i += 2)
            {
                // src is the English side. The regex is assembled piece by piece from its literal
                // runs, key tracks the longest run seen so far, and pos marks where the current
                // run starts.
                string src = EsTemplates[i];
                StringBuilder re = new StringBuilder("^");
                string key = "";
                int pos = 0;
                // Only single-digit placeholders {0} to {9} are recognised. Regex groups are
                // numbered by position, not by the digit written, so Translate fills {0} of the
                // output from the first placeholder in the English, {1} from the second, and so
                // on; the English side has to list them in ascending order for that mapping to
                // hold.
                foreach (Match m in Regex.Matches(src, "\\{(\\d)\\}"))
                {
                    // Literal text from the previous placeholder, or from the start, up to this
                    // one. It is empty for templates that begin with a placeholder, such as "{0}m
                    // ago".
                    string lit = src.Substring(pos, m.Index - pos);
                    if (lit.Length > key.Length) key = lit;
                    // Each placeholder becomes a lazy group of at least one character, so an empty
                    // value never matches. With the ^ and \z anchors, the earliest fit of the next
                    // literal wins: "{0} -> {1}" on "a -> b -> c" gives {0} = "a" and {1} = "b ->
                    // c". No RegexOptions are set, so '.' stops at '\n' and a value cannot span
                    // rows. Newlines written into the source literal itself, as in
                    // "{0}\n-\n{1}\n\nof\n{2}", still match.
                    re.Append(Regex.Escape(lit)).Append("(.+?)");
                    // Steps past the three-character placeholder so the next literal starts right
                    // after it.
                    pos = m.Index + m.Length;
                }
                // This is the text after the last placeholder. The \z anchor keeps a template from
                // matching a longer line that merely starts the same way, or one ending in a newline.
                string tail = src.Substring(pos);
                // The tail is often the best key: for "{0}m ago" the only literal is "m ago", and
                // for "{0}h ago" it is "h ago".
                if (tail.Length > key.Length) key = tail;
                re.Append(Regex.Escape(tail)).Append("\\z");
                // Literal length used for sorting is the source with every placeholder removed.
                // "Day {0}, {1}" gives "Day , ", length 6, so it sorts ahead of "Day {0}" with
                // length 4.
                int len = Regex.Replace(src, "\\{\\d\\}", "").Length;
                // Each literal went through Regex.Escape, so characters such as '(', '.', '$' and
                // '+' in the English, as in "${0}/day   {1} C" or "+{0}% mining", match
                // themselves.
                tpls.Add(new Tpl { Re = new Regex(re.ToString()), Out = EsTemplates[i + 1], Key = key, Len = len });
            }
            // most specific templates first
            tpls.Sort((x, y) => y.Len != x.Len ? y.Len.CompareTo(x.Len) : y.Key.Length.CompareTo(x.Key.Length));

            // Phrases are matched case-sensitively, like the exact table.
            phrases = new Dictionary<string, string>(StringComparer.Ordinal);
            // Keys are collected separately so they can be sorted by length before the alternation
            // is built.
            List<string> keys = new List<string>();
            // Pairs are read two at a time like the other tables; a repeated key keeps its last
            // translation in the dictionary.
            for (int i = 0; i + 1 < EsPhrases.Length; i += 2)
            {
                phrases[EsPhrases[i]] = EsPhrases[i + 1];
                keys.Add(EsPhrases[i]);
            }
            // Longest first matters because .NET alternation takes the first alternative that
            // matches at a position, not the longest one. With the current keys the order is "sell
            // gives" (10), "(stock)" (7), "(used)" (6).
            keys.Sort((x, y) => y.Length.CompareTo(x.Length));
            // With an empty phrase table phraseRe stays null, and Translate skips the phrase step.
            if (keys.Count > 0)
            {
                StringBuilder alt = new StringBuilder();
                foreach (string k in keys)
                {
                    if (alt.Length > 0) alt.Append('|');
                    // Escaping turns the brackets in "(stock)" and "(used)" into literal
                    // characters instead of regex groups.
                    alt.Append(Regex.Escape(k));
                }
                // The lookarounds keep matches on word edges: no ASCII letter may touch a key on
                // either side, so "sell gives" is not found inside "resell gives". For a key such
                // as "(stock)", the check applies to the characters outside the brackets. Matching
                // is case-sensitive and the keys are escaped literals, so m.Value is always one
                // of the keys and the lookup in the replace step cannot miss.
                phraseRe = new Regex("(?<![A-Za-z])(" + alt.ToString() + ")(?![A-Za-z])", RegexOptions.Compiled);
            }
        }

        // ----------------------------------------------------------- core
        private static string Translate(string s, int depth)
        {
            string v;
            // Whole-string hit first, so exact entries with their own inner spacing, such as
            // "[ESC] LEAVE     click or press 1-4", win before any trimming or splitting.
            if (exact.TryGetValue(s, out v)) return v;

            // leading/trailing whitespace and tabs stay (icon rows start with a space)
            int a = 0, b = s.Length;
            while (a < b && (s[a] == ' ' || s[a] == '\t')) a++;
            while (b > a && (s[b - 1] == ' ' || s[b - 1] == '\t')) b--;
            // Example: " Buy\t" gives pre " ", core "Buy" and post "\t", and the result is "
            // Comprar\t". Only spaces and tabs are trimmed; a newline at either end stays part of
            // core.
            string core = s.Substring(a, b - a);
            string pre = s.Substring(0, a);
            string post = s.Substring(b);
            // A string of nothing but spaces and tabs, including the empty rows that splitting
            // produces, comes back unchanged.
            if (core.Length == 0) return s;
            // core differs from s only when something was trimmed, so this avoids repeating the
            // lookup just done on s.
            if (core != s && exact.TryGetValue(core, out v)) return pre + v + post;

            // marked lines keep their marker
            string[] markers = new[] { "! ", "!", "> ", "\u25cf " };
            // A marker is only peeled off when the rest translates. If the inner text stays the
            // same, the loop moves on and afterwards the full core, marker included, goes to the
            // templates, which is how "! About {0} C: ..." and "! {0} in your bag ..." still
            // match.
            for (int i = 0; i < markers.Length; i++)
            {
                // The length test requires text after the marker, so a lone "!" or "> " is not
                // stripped. "! " is listed before "!" so that on a hit the space stays with the
                // marker: "! Pick up" becomes "! Recoger".
                if (core.StartsWith(markers[i]) && core.Length > markers[i].Length)
                {
                    // inner still holds any extra spaces after the marker; the recursive call
                    // trims them into its own pre and puts them back.
                    string inner = core.Substring(markers[i].Length);
                    // Marker recursion is not limited by depth, but each step removes at least one
                    // character, so it ends. Passing depth + 1 still limits what the inner text
                    // may do further, such as translating template values and splitting rows.
                    string translated = Translate(inner, depth + 1);
                    if (translated != inner) return pre + markers[i] + translated + post;
                }
            }

            // templates with values
            for (int i = 0; i < tpls.Count; i++)
            {
                Tpl t = tpls[i];
                // Cheap ordinal substring test before running the regex: a template whose longest
                // literal does not occur in core cannot match. A template with an empty key would
                // go straight to the regex.
                if (t.Key.Length > 0 && core.IndexOf(t.Key, StringComparison.Ordinal) < 0) continue;
                // The match runs on core, so spaces and tabs around the line do not enter a value,
                // and pre and post put them back around the Spanish.
                Match m = t.Re.Match(core);
                if (!m.Success) continue;
                // o starts as the Spanish text and receives the captured values one at a time.
                string o = t.Out;
                // Group 0 is the whole match, so capture g fills placeholder {g - 1}. For "You own
                // {0}" on "You own 0.5 BTC", capture 1 is "0.5 BTC"; it has a space, but
                // translating it one level deeper changes nothing, so the output becomes "Tienes
                // 0.5 BTC".
                for (int g = 1; g < m.Groups.Count; g++)
                {
                    // Values are only translated at depth 0 and 1. An exact hit is used directly:
                    // with "Bought {0}", "Bought Graphics card" becomes "Compra de Tarjeta
                    // gráfica".
                    string value = m.Groups[g].Value;
                    string tr;
                    // Otherwise a value with a space after its first character is translated as a
                    // sentence of its own, one level deeper. A single word with no exact entry,
                    // such as a ticker in "Sold ETH", is copied unchanged, giving "Venta de ETH".
                    if (depth < 2 && exact.TryGetValue(value, out tr)) value = tr;
                    else if (depth < 2 && value.IndexOf(' ') > 0) value = Translate(value, depth + 1);
                    // Replace swaps every occurrence of the marker, so a Spanish output that used
                    // the same placeholder twice would get the value in both places.
                    o = o.Replace("{" + (g - 1) + "}", value);
                }
                // Spanish contractions after substitution. "come to the docks. look for the guy in
                // the vest." yields "ven a el puerto. ..." from the template and the exact value,
                // and this turns it into "ven al puerto. ..."; "de el" becomes "del" the same way.
                // Both need a space on each side.
                o = o.Replace(" de el ", " del ").Replace(" a el ", " al ");
                // The first template that matches decides the result; shorter templates and the
                // later steps are not tried for this string.
                return pre + o + post;
            }

            // untranslatable long strings (stat blocks, paragraphs): split rows, try each
            if (depth < 3)
            {
                // rich text: translate the words between <tags>, keep the tags
                if (core.IndexOf('<') >= 0 && tagRe.IsMatch(core))
                {
                    // Split keeps the captured tags, so "<b>Buy</b>" gives "", "<b>", "Buy",
                    // "</b>", "" and comes back as "<b>Comprar</b>".
                    string[] parts = tagRe.Split(core);
                    // Set when any text run changed; only then is the rebuilt string returned.
                    bool any = false;
                    for (int p = 0; p < parts.Length; p++)
                    {
                        // Any element starting with '<' is left as it is, which covers every tag
                        // element; empty elements at the ends are skipped too.
                        if (parts[p].Length == 0 || parts[p][0] == '<') continue;   // tag
                        // Each text run is translated on its own, one level deeper, so a run can
                        // still hit the exact, trimmed, template or row handling.
                        string translated = Translate(parts[p], depth + 1);
                        if (translated != parts[p]) { parts[p] = translated; any = true; }
                    }
                    // When no run changed, control falls through to the row split and then to the
                    // phrase step on the whole core.
                    if (any) return pre + string.Concat(parts) + post;
                }
                // Template placeholders cannot span a newline, so the rows of a multi-row block
                // are matched one at a time here.
                if (core.IndexOf('\n') >= 0)
                {
                    // Only '\n' separates rows; each row keeps its own leading spaces, which the
                    // recursive call trims and restores.
                    string[] rows = core.Split('\n');
                    bool any = false;
                    for (int i = 0; i < rows.Length; i++)
                    {
                        // Example: "Nothing to send.\nMining is off." becomes "No hay nada que
                        // enviar.\nLa minería está apagada.", with each row found in the exact
                        // table; rows that do not translate are joined back unchanged.
                        string translated = Translate(rows[i], depth + 1);
                        if (translated != rows[i]) { rows[i] = translated; any = true; }
                    }
                    // If no row changed, the phrase step below still gets the whole core.
                    if (any) return pre + string.Join("\n", rows) + post;
                }
            }

            // common words inside a sentence (longest first)
            if (phraseRe != null)
            {
                // Only the matched keys change and the rest of the line stays as it was, so a line
                // reaching this step that ends in " (used)" keeps the rest of its text and gets "
                // (usado)".
                string t = phraseRe.Replace(core, m => phrases[m.Value]);
                // A change is reported only when at least one phrase was replaced; otherwise the
                // input is returned below.
                if (t != core) return pre + t + post;
            }
            // Returning the input unchanged is the miss signal: each recursive caller compares
            // with != and keeps its own text. A pair whose Spanish equals its English, such as
            // "CPU", also looks like a miss to those callers, and the visible text is the same
            // either way.
            return s;
        }

        /// <summary>
        /// Reports whether Translate changes s, forcing Spanish for the call and then restoring the
        /// previous flag. It calls Translate directly, so it skips T's letter check, cache and
        /// exception handling. Entries translated to identical text, such as "CPU" or "Esc", return
        /// false.
        /// </summary>
        internal static bool Known(string s) { Init(); bool wasEs = Es; Es = true; string t = Translate(s, 0); Es = wasEs; return t != s; }
        /// <summary>
        /// Runs s through the full T path with Spanish forced on. The cache is emptied before the
        /// call so the result is computed now rather than read back, and emptied again afterwards
        /// so the call leaves no entries behind; Es is then restored without going through Set.
        /// </summary>
        internal static string Test(string s) { Init(); bool wasEs = Es; Es = true; cache.Clear(); string t = T(s); Es = wasEs; cache.Clear(); return t; }

        // ----------------------------------------------------------- data
        private static readonly string[] EsExact = new string[]
        {
            "Crypto", "Crypto",
            "Coin", "Moneda",
            "Market", "Mercado",
            "Wallet", "Cartera",
            "History", "Historial",
            "Settings", "Ajustes",
            "Home", "Inicio",
            "Trade", "Operar",
            "Built-in reference prices", "Precios de referencia integrados",
            "Downloading prices from CoinGecko...", "Descargando precios de CoinGecko...",
            "rate limit reached, try again later", "límite alcanzado, inténtalo más tarde",
            "no connection", "sin conexión",
            "Download returned no prices, keeping current ones", "La descarga no trajo precios, se mantienen los actuales",
            "Market will now drift toward real-world prices", "El mercado irá acercándose a los precios reales",
            "Market recovering after the sell-off", "El mercado se recupera tras la venta masiva",
            "Bull run: crypto prices are climbing", "Mercado alcista: los precios cripto suben",
            "Market crash: heavy selling across crypto", "Desplome: fuertes ventas en todo el mercado cripto",
            "Unexpected volatility shakes the market", "Una volatilidad inesperada sacude el mercado",
            "Bullish", "Alcista",
            "Bearish", "Bajista",
            "Stable", "Estable",
            "COIN", "MONEDA",
            "PRICE", "PRECIO",
            "24H", "24H",
            "7D", "7D",
            "No coins match your search.", "Ninguna moneda coincide con tu búsqueda.",
            "LAST 24H", "ÚLTIMAS 24H",
            "YOU OWN", "TIENES",
            "Quantity", "Cantidad",
            "MAX", "MÁX",
            "BUY", "COMPRAR",
            "SELL", "VENDER",
            "OPEN CHART", "ABRIR GRÁFICO",
            "TOTAL VALUE", "VALOR TOTAL",
            "CARD BALANCE", "SALDO DE TARJETA",
            "UNREALIZED P/L", "G/P NO REALIZADA",
            "REALIZED P/L", "G/P REALIZADA",
            "AMOUNT", "CANTIDAD",
            "AVG BUY", "COMPRA MEDIA",
            "VALUE", "VALOR",
            "P/L", "G/P",
            "P/L %", "G/P %",
            "SELL ALL", "VENDER TODO",
            "SURE?", "¿SEGURO?",
            "No coins yet. Buy one on the Market or Home page.", "Aún no tienes monedas. Compra una en Mercado o en Inicio.",
            "Amount", "Cantidad",
            "Press SELL next to a coin to sell it here.", "Pulsa VENDER junto a una moneda para venderla aquí.",
            "Pick a coin first", "Elige primero una moneda",
            "TIME", "HORA",
            "TYPE", "TIPO",
            "TOTAL", "TOTAL",
            "RIG", "EQUIPO",
            "No transactions in this save yet.", "Aún no hay operaciones en esta partida.",
            "Chart style", "Estilo del gráfico",
            "Line chart or candle bars", "Gráfico de línea o de velas",
            "LINE", "LÍNEA",
            "BARS", "VELAS",
            "Line", "Línea",
            "Bars", "Velas",
            "Tips", "Consejos",
            "Buy: tap a coin on Home or Market, type an amount and press the round Buy button.", "Comprar: toca una moneda en Inicio o Mercado, escribe una cantidad y pulsa el botón redondo Comprar.",
            "Sell: open a coin you own, pick Mine, choose 25% - MAX and press Sell (or use Wallet).", "Vender: abre una moneda que tengas, elige Mías, escoge 25% - MÁX y pulsa Vender (o usa Cartera).",
            "Chart: mouse wheel zooms, drag looks back in time, hover shows the exact price.", "Gráfico: la rueda del ratón hace zoom, arrastra para ver el pasado, pasa el ratón para ver el precio exacto.",
            "P/L is how much your coins gained or lost since you bought them.", "G/P es cuánto han ganado o perdido tus monedas desde que las compraste.",
            "Market news", "Noticias del mercado",
            "No market news in this save yet.", "Aún no hay noticias del mercado en esta partida.",
            "Enter an amount first", "Escribe primero una cantidad",
            "Amount is too small", "La cantidad es demasiado pequeña",
            "New price history. Save the game to keep it.", "Nuevo historial de precios. Guarda la partida para conservarlo.",
            "Now", "Ahora",
            "now", "ahora",
            "1 rig", "1 equipo",
            "Search coin or ticker", "Buscar moneda o símbolo",
            "News", "Noticias",
            "Total balance", "Saldo total",
            "Buy", "Comprar",
            "Sell", "Vender",
            "Your coins", "Tus monedas",
            "No coins yet.", "Aún no tienes monedas.",
            "Pick one on the right and press Buy.", "Elige una a la derecha y pulsa Comprar.",
            "Favourites", "Favoritas",
            "See all", "Ver todas",
            "My coins", "Mis monedas",
            "Popular coins", "Monedas populares",
            "You have no coins to sell yet", "Aún no tienes monedas para vender",
            "LIVE", "EN VIVO",
            "You own", "Tienes",
            "Card", "Tarjeta",
            "Mine", "Mías",
            "Type an amount, then press Buy or Sell", "Escribe una cantidad y pulsa Comprar o Vender",
            "Not enough card money", "No hay suficiente dinero en la tarjeta",
            "Prices move every in-game minute.", "Los precios cambian cada minuto del juego.",
            "Money sign", "Símbolo de moneda",
            "Only the sign changes, not the amount", "Solo cambia el símbolo, no la cantidad",
            "Price alerts", "Alertas de precio",
            "Phone message when a favourite moves this much in 24h", "Mensaje cuando un favorito se mueve tanto en 24 h",
            "OFF", "NO",
            "Home list", "Lista de inicio",
            "What the list on the Home screen shows", "Qué muestra la lista de la pantalla de inicio",
            "FAVOURITES", "FAVORITAS",
            "MY COINS", "MIS MONEDAS",
            "Language", "Idioma",
            "Text of the whole mod: phone, computer, Byte", "Texto de todo el mod: teléfono, ordenador, Byte",
            "Crypto Trader", "Crypto Trader",
            "Not enough card money to buy", "No hay suficiente dinero en la tarjeta para comprar",
            "Buy costs", "Comprar cuesta",
            "24h high", "Máx 24h",
            "24h low", "Mín 24h",
            "1h", "1h",
            "7d", "7d",
            "since you bought", "desde que compraste",
            "today", "hoy",
            "ALL", "TODO",
            "all", "todo",
            "view", "vista",
            "All", "Todo",
            "CPU", "CPU",
            "RAM", "RAM",
            "Storage", "Almac.",
            "GPU", "GPU",
            "Fans", "Vent.",
            "Empty case. Take the glass off (click the two screws at the back), then drag the motherboard in.", "Torre vacía. Quita el cristal (haz clic en los dos tornillos de atrás) y arrastra la placa base dentro.",
            "Click the two screws at the back of the case to take the glass off.", "Haz clic en los dos tornillos de la parte trasera de la torre para quitar el cristal.",
            "Back room is open: power supply, hard drive and cables go here.", "La parte trasera está abierta: aquí van la fuente, el disco duro y los cables.",
            "Back panel is on.", "El panel trasero está puesto.",
            "Back room: drop the power supply or hard drive in.", "Parte trasera: suelta aquí la fuente o el disco duro.",
            "Click the back panel to take it off.", "Haz clic en el panel trasero para quitarlo.",
            "Front side.", "Parte delantera.",
            "Click the two screws at the back to take the glass off.", "Haz clic en los dos tornillos de atrás para quitar el cristal.",
            "That goes in the back room - press \"Show back\".", "Eso va en la parte trasera - pulsa \"Ver detrás\".",
            "Take the back panel off first: click it.", "Quita primero el panel trasero: haz clic en él.",
            "That goes in the front - press \"Show front\".", "Eso va delante - pulsa \"Ver delante\".",
            "Take the glass panel off first: click the two screws at the back of the case.", "Quita primero el cristal: haz clic en los dos tornillos de la parte trasera de la torre.",
            "Turning the case: this part goes in the back room.", "Girando la torre: esta pieza va en la parte trasera.",
            "Turning the case to the front.", "Girando la torre hacia delante.",
            "Drag onto a glowing spot", "Arrástrala a un hueco iluminado",
            "No free spot for this right now", "Ahora mismo no hay hueco libre para esto",
            "Click to unscrew", "Clic para desatornillar",
            "Now click the glass to take it off.", "Ahora haz clic en el cristal para quitarlo.",
            "One more screw.", "Un tornillo más.",
            "Click to take the glass off", "Clic para quitar el cristal",
            "Click to take the back panel off", "Clic para quitar el panel trasero",
            "Click to install here", "Clic para instalar aquí",
            "Extras", "Extras",
            "missing", "falta",
            "Nothing extra in your bag.", "No llevas nada extra.",
            "Graphics cards, fans and drives from Byte go here.", "Aquí van las tarjetas gráficas, ventiladores y discos de Byte.",
            "Buy one in Byte's van.", "La furgoneta de Byte tiene de todo.",
            "open the case first", "abre primero la torre",
            "goes in the back", "va detrás",
            "Show front", "Ver delante",
            "Show back", "Ver detrás",
            "Power off", "Apagar",
            "Power on", "Encender",
            "Esc", "Esc",
            "done", "listo",
            "basic", "básica",
            "Needs", "Necesita",
            "any processor", "cualquier procesador",
            "Socket", "Zócalo",
            "Plugs in", "Se conecta",
            "next to the computer", "junto al ordenador",
            "Type", "Tipo",
            "no bonus", "sin bonus",
            "Card slots", "Ranuras de tarjeta",
            "3 + riser", "3 + riser",
            "M.2 drive", "Disco M.2",
            "Note", "Nota",
            "needed to start", "necesario para arrancar",
            "3.5\" drive", "Disco de 3,5\"",
            "Heat / cooling", "Calor / refrigeración",
            "stock part", "pieza de serie",
            "WITH THIS CARD", "CON ESTA TARJETA",
            "WITH THIS PART", "CON ESTA PIEZA",
            "Drag a part into the case", "Arrastra una pieza a la torre",
            "Green dot = fits now, yellow = something has to go in first, red = doesn't fit this build.", "Punto verde = encaja ya, amarillo = antes hay que poner otra cosa, rojo = no encaja en este montaje.",
            "Right-click a part in the case to take it out.", "Clic derecho en una pieza de la torre para sacarla.",
            "M.2 NVMe - needed to start", "M.2 NVMe - necesario para arrancar",
            "3.5\" drive in the back room (optional)", "disco de 3,5\" en la parte trasera (opcional)",
            "YOUR PART FITS", "TU PIEZA ENCAJA",
            "INSTALLED - FANS", "INSTALADO - VENTILADORES",
            "! The power supply can't carry this - get a bigger PSU first.", "! La fuente no puede con esto - consigue antes una fuente más grande.",
            "Cooler", "Disipador",
            "Glass is off. Drag a part from your bag on the left into the case.", "Cristal quitado. Arrastra una pieza de tu inventario (a la izquierda) a la torre.",
            "Glass panel is back on.", "El cristal vuelve a estar puesto.",
            "part", "pieza",
            "I need parts.", "Necesito piezas.",
            "Where are you?", "¿Dónde estás?",
            "What's new?", "¿Qué hay de nuevo?",
            "Any tips?", "¿Algún consejo?",
            "Can't make it.", "No puedo ir.",
            "Ok, what have you got?", "Vale, ¿qué tienes?",
            "Who is this?", "¿Quién eres?",
            "What kind of parts?", "¿Qué tipo de piezas?",
            "Not interested.", "No me interesa.",
            "Deal.", "Trato hecho.",
            "Sounds shady.", "Suena turbio.",
            "i'm here. hurry up.", "ya estoy aquí. date prisa.",
            "already here. waiting on you.", "ya estoy aquí. te estoy esperando.",
            "here. look for the guy with the chain.", "aquí. busca al tío de la cadena.",
            "standing right where i said. move.", "estoy justo donde te dije. muévete.",
            "on my way.", "voy de camino.",
            "almost there. relax.", "casi llego. tranqui.",
            "give me a minute.", "dame un minuto.",
            "close. don't wander off.", "estoy cerca. no te vayas.",
            "heard the 5090s are flying off the trucks this week.", "dicen que esta semana las 5090 se caen solas de los camiones.",
            "cops raided a mining farm in the north. idiots ran it in their garage.", "la poli asaltó una granja de minería en el norte. los idiotas la tenían en el garaje.",
            "bitcoin's moving. good time to have hardware.", "bitcoin se está moviendo. buen momento para tener hardware.",
            "got a guy who sells used ASICs. loud, but they print money.", "conozco a un tío que vende ASICs usados. hacen ruido, pero imprimen dinero.",
            "nothing. same old. you buying or what?", "nada. lo de siempre. ¿compras o qué?",
            "some kid tried to pay me in gift cards. gift cards.", "un crío intentó pagarme con tarjetas regalo. tarjetas regalo.",
            "a cheap processor holds a big card back. match them.", "un procesador barato frena una tarjeta grande. combínalos bien.",
            "more cards = more heat. get real cooling or it throttles.", "más tarjetas = más calor. pon buena refrigeración o se ralentiza.",
            "check the power supply before you buy a monster card.", "mira la fuente antes de comprar una tarjeta monstruosa.",
            "two memory sticks beat one. dual channel.", "dos módulos de memoria mejor que uno. doble canal.",
            "ASICs don't care about your processor. plug and print.", "a los ASICs les da igual tu procesador. enchufa e imprime.",
            "watch your power bill. efficient cards pay off.", "vigila la factura de la luz. las tarjetas eficientes salen a cuenta.",
            "make what? we got nothing planned.", "¿ir a qué? no tenemos nada quedado.",
            "whatever. don't waste my time again.", "lo que sea. no me hagas perder el tiempo otra vez.",
            "great. thanks for nothing.", "genial. gracias por nada.",
            "next time don't text me if you're not serious.", "la próxima vez no me escribas si no vas en serio.",
            "fine. i got other customers.", "vale. tengo otros clientes.",
            "we already got a meeting. focus.", "ya tenemos una cita. concéntrate.",
            "one thing at a time. i'm waiting for you.", "una cosa cada vez. te estoy esperando.",
            "you forgot already? come to the spot.", "¿ya se te ha olvidado? ven al sitio.",
            "not today.", "hoy no.",
            "after last time? not today.", "¿después de la última vez? hoy no.",
            "nah. tomorrow.", "nah. mañana.",
            "not now. i'm restocking.", "ahora no. estoy reponiendo.",
            "truck's not back yet.", "el camión aún no ha vuelto.",
            "busy. got another buyer.", "ocupado. tengo otro comprador.",
            "shelves are empty right now.", "ahora mismo no me queda nada.",
            "no good spots around here. later.", "no hay buenos sitios por aquí. luego.",
            "ok.", "vale.",
            "aight.", "va.",
            "bet.", "hecho.",
            "fine. got stuff for you.", "vale. tengo cosas para ti.",
            "sure. bring cash.", "claro. trae efectivo.",
            "you didn't show.", "no apareciste.",
            "i waited. you didn't come.", "esperé. no viniste.",
            "really? i stood there for two hours.", "¿en serio? estuve ahí dos horas.",
            "i don't wait around for nobody. try tomorrow.", "yo no espero a nadie. prueba mañana.",
            "lost a whole evening on you. tomorrow, maybe.", "perdí toda una tarde por ti. mañana, quizá.",
            "don't text me till tomorrow.", "no me escribas hasta mañana.",
            "the docks", "el puerto",
            "the usual place", "el sitio de siempre",
            "yo. heard you're into crypto.", "ey. me han dicho que te va lo cripto.",
            "trading on your phone is small money. mining is where it's at.", "operar con el móvil da poco dinero. lo bueno es minar.",
            "i can get you a mining rig and parts. cheap. no receipts.", "te puedo conseguir un equipo de minería y piezas. barato. sin facturas.",
            "still mining on stock parts?", "¿sigues minando con piezas de serie?",
            "offer's still open.", "la oferta sigue en pie.",
            "friend of a friend.", "amigo de un amigo.",
            "call me Byte.", "llámame Byte.",
            "full mining computers. graphics cards. processors. ASIC miners.", "ordenadores de minería completos. tarjetas gráficas. procesadores. mineros ASIC.",
            "stuff that fell off a truck, if you know what i mean.", "cosas que se cayeron de un camión, ya me entiendes.",
            "name's Byte.", "me llamo Byte.",
            "your call.", "tú decides.",
            "you'll think about me when the power bill comes.", "te acordarás de mí cuando llegue la factura de la luz.",
            "i don't do shops. i don't do deliveries.", "no tengo tienda. no hago envíos.",
            "we meet in person. you bring cash, you get the box.", "quedamos en persona. tú traes efectivo, tú te llevas la caja.",
            "text me when you need something.", "escríbeme cuando necesites algo.",
            "good.", "bien.",
            "it is. that's why it's cheap.", "lo es. por eso es barato.",
            "Meet Byte", "Ver a Byte",
            "Byte is waiting with his stock. Bring cash.", "Byte te espera con su mercancía. Trae efectivo.",
            "Unknown", "Desconocido",
            "Byte is in the sewers", "Byte está en las alcantarillas",
            "The meeting spot is underground - find a way down", "El punto de encuentro está bajo tierra - busca cómo bajar",
            "Graphics card", "Tarjeta gráfica",
            "ASIC miner", "Minero ASIC",
            "Memory", "Memoria",
            "Hard drive", "Disco duro",
            "Case fan", "Ventilador de torre",
            "Stock cooler", "Disipador de serie",
            "Stock fan", "Ventilador de serie",
            "Intel stock cooler (stock)", "Disipador de serie Intel (de serie)",
            "Case fan 120mm (stock)", "Ventilador de torre 120 mm (de serie)",
            "Tough dual-fan TUF card. A cheap way into mining.", "Robusta TUF de doble ventilador. Una forma barata de empezar a minar.",
            "Twin-fan Windforce card. Solid and still worth mining with.", "Windforce de doble ventilador. Sólida y todavía merece la pena para minar.",
            "Triple-fan Gaming OC with 12 GB. A great mining card.", "Gaming OC de triple ventilador con 12 GB. Una gran tarjeta para minar.",
            "Very efficient: high hashrate for little power.", "Muy eficiente: mucho hashrate con poco consumo.",
            "The fastest card there is. Needs a huge power supply and serious cooling.", "La tarjeta más rápida que existe. Necesita una fuente enorme y buena refrigeración.",
            "The processor every new computer comes with.", "El procesador que trae todo ordenador nuevo.",
            "Four cores. A small step up for Monero.", "Cuatro núcleos. Una pequeña mejora para Monero.",
            "Six fast cores. Very good Monero miner for the money.", "Seis núcleos rápidos. Muy buen minero de Monero por su precio.",
            "Fourteen cores. Strong all-rounder.", "Catorce núcleos. Muy completo.",
            "Sixteen cores, 32 threads. A Monero monster.", "Dieciséis núcleos, 32 hilos. Un monstruo para Monero.",
            "64 cores. Needs the TRX50 workstation board.", "64 núcleos. Necesita la placa de estación de trabajo TRX50.",
            "Plain stock memory.", "Memoria de serie normal.",
            "Faster memory: +4% processor mining.", "Memoria más rápida: +4% de minería del procesador.",
            "Fast DDR5: +8% processor mining.", "DDR5 rápida: +8% de minería del procesador.",
            "DDR5 bandwidth: +13% processor mining.", "Ancho de banda DDR5: +13% de minería del procesador.",
            "Fast DDR5 with RGB: +18% processor mining.", "DDR5 rápida con RGB: +18% de minería del procesador.",
            "The best memory: +25% processor mining.", "La mejor memoria: +25% de minería del procesador.",
            "Stock power supply. Enough for the basic computer.", "Fuente de serie. Suficiente para el ordenador básico.",
            "650 W. Fine for one or two small cards.", "650 W. Vale para una o dos tarjetas pequeñas.",
            "750 W, military-grade parts, quiet fan.", "750 W, componentes de grado militar, ventilador silencioso.",
            "1000 W, fully modular. For a proper multi-card rig.", "1000 W, totalmente modular. Para un buen equipo de varias tarjetas.",
            "1500 W of clean, efficient power.", "1500 W de energía limpia y eficiente.",
            "A real mining power supply. Runs three RTX 5090s.", "Una fuente de minería de verdad. Mueve tres RTX 5090.",
            "3000 W workstation power supply. Runs four RTX 5090s.", "Fuente de estación de trabajo de 3000 W. Mueve cuatro RTX 5090.",
            "Keeps a basic computer cool. Not much more.", "Mantiene fresco un ordenador básico. No mucho más.",
            "The classic tower cooler.", "El clásico disipador de torre.",
            "All-black dual tower, dual fan. Big, quiet air cooling.", "Doble torre toda negra, doble ventilador. Refrigeración por aire grande y silenciosa.",
            "Liquid cooling with a 240 mm radiator.", "Refrigeración líquida con radiador de 240 mm.",
            "Triple-fan 360 mm liquid cooler with ARGB fans. Quiet and cold.", "Refrigeración líquida de 360 mm con tres ventiladores ARGB. Silenciosa y fría.",
            "The best cooling: thick 360 mm radiator and three rainbow ARGB fans.", "La mejor refrigeración: radiador grueso de 360 mm y tres ventiladores ARGB arcoíris.",
            "Basic Intel board. One graphics card slot, DDR4 memory.", "Placa Intel básica. Una ranura de tarjeta gráfica, memoria DDR4.",
            "Intel board for DDR4 memory. Two graphics card slots.", "Placa Intel para memoria DDR4. Dos ranuras de tarjeta gráfica.",
            "AMD Ryzen board, DDR5. Two graphics card slots.", "Placa AMD Ryzen, DDR5. Dos ranuras de tarjeta gráfica.",
            "Intel DDR5 board. Three card slots + the vertical riser.", "Placa Intel DDR5. Tres ranuras de tarjeta + el riser vertical.",
            "Top AMD Ryzen board. Three card slots + the vertical riser.", "La mejor placa AMD Ryzen. Tres ranuras de tarjeta + el riser vertical.",
            "Workstation board for Threadripper. Three card slots + the riser.", "Placa de estación de trabajo para Threadripper. Tres ranuras de tarjeta + el riser.",
            "Stock M.2 SSD. The computer needs one to start.", "SSD M.2 de serie. El ordenador necesita uno para arrancar.",
            "Fast budget M.2 SSD. Boots the miner quickly.", "SSD M.2 rápido y barato. Arranca el minero en un momento.",
            "One of the fastest M.2 SSDs there is.", "Uno de los SSD M.2 más rápidos que existen.",
            "The top M.2 SSD, with twice the space.", "El mejor SSD M.2, con el doble de espacio.",
            "Extra storage for mining logs. Optional.", "Almacenamiento extra para los registros de minería. Opcional.",
            "Basic black 120 mm case fan.", "Ventilador de torre negro básico de 120 mm.",
            "Thin 15 mm black fan. Cheap, a bit more air than the stock one.", "Ventilador negro fino de 15 mm. Barato, algo más de aire que el de serie.",
            "Black high-pressure fan. The best airflow for the money.", "Ventilador negro de alta presión. El mejor flujo de aire por su precio.",
            "Rainbow ring-light fan. Looks great through the glass.", "Ventilador con anillo de luz arcoíris. Queda genial a través del cristal.",
            "RGB fan with strong airflow, lit on both edges.", "Ventilador RGB con mucho flujo de aire, iluminado por ambos lados.",
            "The quiet airflow king, in classic Noctua brown.", "El rey del flujo de aire silencioso, en el clásico marrón Noctua.",
            "The best fan: huge airflow and bright RGB rings.", "El mejor ventilador: muchísimo aire y anillos RGB brillantes.",
            "Worn-out Bitcoin miner. Loud, hot, barely profitable.", "Minero de Bitcoin gastado. Ruidoso, caliente y apenas rentable.",
            "Tiny, quiet Kaspa miner that sips power.", "Minero de Kaspa pequeño y silencioso que apenas consume.",
            "Small home Scrypt miner for Litecoin and Dogecoin.", "Pequeño minero Scrypt doméstico para Litecoin y Dogecoin.",
            "Serious Scrypt miner. Your neighbours will hear it.", "Minero Scrypt serio. Tus vecinos lo van a oír.",
            "Big Kaspa machine.", "Gran máquina de Kaspa.",
            "Efficient modern Bitcoin miner.", "Minero de Bitcoin moderno y eficiente.",
            "The best Scrypt miner there is.", "El mejor minero Scrypt que existe.",
            "Top-of-the-line Bitcoin miner.", "Minero de Bitcoin de gama más alta.",
            "Mining", "Minando",
            "Open Miner to start", "Abre Minero para empezar",
            "No mining hardware", "Sin hardware de minería",
            "No processor", "Sin procesador",
            "No memory", "Sin memoria",
            "No motherboard", "Sin placa base",
            "No cpu cooler", "Sin disipador de CPU",
            "No ssd", "Sin SSD",
            "Not enough power", "Energía insuficiente",
            "Overheated - cooling down", "Sobrecalentado - enfriando",
            "Stopped", "Parado",
            "mined by your computers", "minado por tus ordenadores",
            "sent to the Crypto app", "enviado a la app Crypto",
            "MINER", "MINERO",
            "HARDWARE", "HARDWARE",
            "STATS", "ESTADÍSTICAS",
            "WALLET", "CARTERA",
            "start / stop, pick coin", "iniciar / parar, elegir moneda",
            "parts, temps, fans", "piezas, temperaturas, ventiladores",
            "earnings + graphs", "ganancias + gráficos",
            "balance, send to phone", "saldo, enviar al teléfono",
            "[P] POWER", "[P] ENERGÍA",
            "[ESC] LEAVE     click or press 1-4", "[ESC] SALIR     clic o pulsa 1-4",
            "STATUS", "ESTADO",
            "HOT", "CALIENTE",
            "MINING", "MINANDO",
            "IDLE", "INACTIVO",
            "COIN   -  (nothing can mine)", "MONEDA -  (nada puede minar)",
            "POWER", "ENERGÍA",
            "> MOVE COMPUTER", "> MOVER ORDENADOR",
            "Pick up", "Recoger",
            "> LOG OFF", "> CERRAR SESIÓN",
            "Click again to pick up", "Haz clic otra vez para recoger",
            "No room in your inventory", "No hay sitio en tu inventario",
            "PRESS E TO LOG IN", "PULSA E PARA ENTRAR",
            "This app could not open (see the MelonLoader log). Press Backspace to go back.", "Esta app no se pudo abrir (mira el registro de MelonLoader). Pulsa Retroceso para volver.",
            "BACK", "VOLVER",
            "NOTHING CAN MINE", "NADA PUEDE MINAR",
            "install a processor, graphics card or ASIC miner (Hardware app / build mode)", "instala un procesador, una tarjeta gráfica o un minero ASIC (app Hardware / modo montaje)",
            "INCOME / DAY", "INGRESOS / DÍA",
            "ELECTRICITY", "ELECTRICIDAD",
            "PROFIT / DAY", "BENEFICIO / DÍA",
            "TEMP", "TEMP",
            "Mining started.", "Minería iniciada.",
            "Mining stopped.", "Minería detenida.",
            "THROTTLE (too hot)", "LIMITADO (demasiado caliente)",
            "TOO HOT - COOLING DOWN", "DEMASIADO CALIENTE - ENFRIANDO",
            "NO POWER", "SIN ENERGÍA",
            "CASE OFF", "TORRE APAGADA",
            "pull the lever down to stop", "baja la palanca para parar",
            "push the lever up to start", "sube la palanca para empezar",
            "-- empty --  click to plug in", "-- vacío --  clic para conectar",
            "-- empty --", "-- vacío --",
            "COOLING", "REFRIG.",
            "UNPLUG", "DESCONECTAR",
            "You have no ASIC miner yet.", "Aún no tienes ningún minero ASIC.",
            "Buy one in Byte's van (ASIC tab), then come back here.", "Compra uno en la furgoneta de Byte (pestaña ASIC) y vuelve aquí.",
            "Pick a part in the parts bin below, or build it in build mode (E on the case).", "Elige una pieza en la caja de piezas de abajo, o móntala en el modo montaje (E en la torre).",
            "Click a unit in the rack or a part in the bin", "Haz clic en una unidad del rack o en una pieza de la caja",
            "to see what it does and if it fits.", "para ver qué hace y si encaja.",
            "empty - parts you buy from Byte show up here", "vacío - aquí aparecen las piezas que compras a Byte",
            "ONLINE", "EN LÍNEA",
            "OFFLINE", "DESCONECTADO",
            "3 card slots + riser", "3 ranuras de tarjeta + riser",
            "the drive the computer starts from", "el disco desde el que arranca el ordenador",
            "extra storage (optional)", "almacenamiento extra (opcional)",
            "Too weak for your parts", "Demasiado débil para tus piezas",
            "Your processor is too weak for it", "Tu procesador es demasiado débil para esto",
            "Your processor slows it down", "Tu procesador la frena",
            "Not enough cooling for your parts", "No hay suficiente refrigeración para tus piezas",
            "Needs a processor first", "Primero necesita un procesador",
            "Power supply too weak", "Fuente de alimentación demasiado débil",
            "No power supply", "Sin fuente de alimentación",
            "Processor too slow for the graphics card", "Procesador demasiado lento para la tarjeta gráfica",
            "Send  >", "Enviar  >",
            "first coins soon", "primeras monedas pronto",
            "TEMP C", "TEMP C",
            "HASH", "HASH",
            "POWER W", "ENERGÍA W",
            "MINED TOTAL", "TOTAL MINADO",
            "ELECTRICITY PAID", "ELECTRICIDAD PAGADA",
            "PROFIT", "BENEFICIO",
            "UPTIME", "TIEMPO ACTIVO",
            "! TOO HOT - STOPPED, COOLING DOWN", "! DEMASIADO CALIENTE - PARADO, ENFRIANDO",
            "! NO POWER", "! SIN ENERGÍA",
            "ALARMS OK", "ALARMAS OK",
            "STANDBY - NOT MINING", "EN ESPERA - SIN MINAR",
            "nothing installed", "nada instalado",
            "Processor", "Procesador",
            "Power supply", "Fuente de alimentación",
            "Cooling", "Refrigeración",
            "Motherboard", "Placa base",
            "M.2 SSD", "SSD M.2",
            "Drive bay", "Bahía de disco",
            "NO MINING HARDWARE", "SIN HARDWARE DE MINERÍA",
            "NO PROCESSOR", "SIN PROCESADOR",
            "NO MEMORY", "SIN MEMORIA",
            "NO MOTHERBOARD", "SIN PLACA BASE",
            "NO CPU COOLER", "SIN DISIPADOR DE CPU",
            "NO SSD", "SIN SSD",
            "NOT ENOUGH POWER", "ENERGÍA INSUFICIENTE",
            "OVERHEATED - COOLING DOWN", "SOBRECALENTADO - ENFRIANDO",
            "STOPPED", "PARADO",
            "no processor", "sin procesador",
            "no power supply", "sin fuente de alimentación",
            "no memory", "sin memoria",
            "power supply too weak", "fuente de alimentación demasiado débil",
            "too hot, cooling down", "demasiado caliente, enfriando",
            "case parts are off", "las piezas de la torre están apagadas",
            "Miner", "Minero",
            "Hardware", "Hardware",
            "Statistics", "Estadísticas",
            "STOCK", "DE SERIE",
            "stock", "de serie",
            "CPU too weak", "CPU demasiado débil",
            "COOLER", "DISIPADOR",
            "BOARD", "PLACA",
            "FAN", "VENT.",
            "Board", "Placa base",
            "Fan", "Ventilador",
            "Build check: no processor - nothing inside the case can run.", "Revisión: sin procesador - nada dentro de la torre puede funcionar.",
            "Build check: no memory - the computer cannot start.", "Revisión: sin memoria - el ordenador no puede arrancar.",
            "Build check: no power supply.", "Revisión: sin fuente de alimentación.",
            "Build check: the power supply is too weak for these parts.", "Revisión: la fuente de alimentación es demasiado débil para estas piezas.",
            "Capacity", "Capacidad",
            "Efficiency", "Eficiencia",
            "Your parts", "Tus piezas",
            "Why", "Por qué",
            "cooler parts = full mining speed", "piezas más frías = minería a toda velocidad",
            "Spec", "Ficha",
            "Power", "Consumo",
            "Where", "Dónde",
            "case fan spots (build mode)", "huecos de ventilador de la torre (modo montaje)",
            "CPU bonus", "Bonus CPU",
            "none (basic memory)", "ninguno (memoria básica)",
            "Two sticks", "Dos módulos",
            "+5% extra (dual channel)", "+5% extra (doble canal)",
            "Mines", "Mina",
            "Speed", "Velocidad",
            "Earns", "Gana",
            "No processor installed: graphics cards cannot run.", "No hay procesador instalado: las tarjetas gráficas no pueden funcionar.",
            "Separate box with its own power and fans. Plugs in next to the computer.", "Caja aparte con su propia alimentación y ventiladores. Se conecta junto al ordenador.",
            "The computer needs a drive to start.", "El ordenador necesita un disco para arrancar.",
            "Optional extra storage.", "Almacenamiento extra opcional.",
            "More fans = cooler parts = full mining speed.", "Más ventiladores = piezas más frías = minería a toda velocidad.",
            "Two memory slots. Faster memory makes the processor mine more.", "Dos ranuras de memoria. Una memoria más rápida hace que el procesador mine más.",
            "basic memory", "memoria básica",
            "M.2 NVMe SSD, needed to start", "SSD M.2 NVMe, necesario para arrancar",
            "3.5\" hard drive, optional", "disco duro de 3,5\", opcional",
            "Nothing to send.", "No hay nada que enviar.",
            "Nothing to send yet.", "Aún no hay nada que enviar.",
            "You don't have that part.", "No tienes esa pieza.",
            "All 4 card slots are full. Remove a card first.", "Las 4 ranuras de tarjeta están llenas. Quita primero una tarjeta.",
            "Both ASIC ports are used. Remove one first.", "Los dos puertos ASIC están ocupados. Quita uno primero.",
            "That slot is empty.", "Esa ranura está vacía.",
            "Electricity (mining)", "Electricidad (minería)",
            "MINED", "MINADO",
            "your inventory", "tu inventario",
            "the computer's storage", "el almacenamiento del ordenador",
            "INSTALL", "INSTALAR",
            "PLUG IN", "CONECTAR",
            "build mode", "modo montaje",
            "Nothing in this box.", "No hay nada en esta caja.",
            "Nothing mined yet.\nStart mining in the Miner app.", "Aún no se ha minado nada.\nEmpieza a minar en la app Minero.",
            "SEND ALL TO CRYPTO APP", "ENVIAR TODO A LA APP CRYPTO",
            "Sent coins appear in the Crypto app on your phone, ready to sell.", "Las monedas enviadas aparecen en la app Crypto de tu teléfono, listas para vender.",
            "X  CLOSE", "X  CERRAR",
            "click a card to bring it to the front", "haz clic en una tarjeta para ponerla delante",
            "nothing yet - mined coins are listed every in-game hour", "aún nada - las monedas minadas se apuntan cada hora del juego",
            "More than you own", "Más de lo que tienes",
            "TOO HOT - stopped, cooling down", "DEMASIADO CALIENTE - parado, enfriando",
            "Mining is off.", "La minería está apagada.",
            "Rear fan", "Ventilador trasero",
            "Unknown part.", "Pieza desconocida.",
            "That part doesn't go there.", "Esa pieza no va ahí.",
            "Install the motherboard first.", "Instala primero la placa base.",
            "Install the CPU first - the cooler sits on it.", "Instala primero la CPU - el disipador va encima.",
            "Take the top fans out first - the radiator goes there.", "Quita primero los ventiladores de arriba - ahí va el radiador.",
            "Take out the graphics card in PCIe slot 1 first - it covers the M.2 slot.", "Saca primero la tarjeta gráfica de la ranura PCIe 1 - tapa la ranura M.2.",
            "The water cooler's radiator is in the top fan spots.", "El radiador de la refrigeración líquida ocupa los huecos de ventilador de arriba.",
            "an AMD AM5 board", "una placa AMD AM5",
            "the TRX50 Threadripper board", "la placa Threadripper TRX50",
            "an Intel LGA1700 board", "una placa Intel LGA1700",
            "Nothing there.", "Ahí no hay nada.",
            "Take out the CPU, cooler, RAM and SSD first.", "Saca primero la CPU, el disipador, la RAM y el SSD.",
            "Take out the graphics cards first.", "Saca primero las tarjetas gráficas.",
            "Take the cooler off first - it sits on the CPU.", "Quita primero el disipador - va encima de la CPU.",
            "Take out the graphics card in PCIe slot 1 first - it covers the SSD.", "Saca primero la tarjeta gráfica de la ranura PCIe 1 - tapa el SSD.",
            "No room for it.", "No hay sitio para ella.",
            "Use computer", "Usar ordenador",
            "Open case", "Abrir torre",
            "Make room in your inventory first - the computer goes back into its box.", "Haz sitio primero en tu inventario - el ordenador vuelve a su caja.",
            "Computer packed into its box", "Ordenador guardado en su caja",
            "It is in your inventory - hold it and click to set it up again", "Está en tu inventario - sujétalo y haz clic para volver a montarlo",
            "Computer models are not loaded yet", "Los modelos del ordenador aún no se han cargado",
            "Try again in a moment", "Inténtalo de nuevo en un momento",
            "Aim at the floor", "Apunta al suelo",
            "Not your property", "No es tu propiedad",
            "No room here", "Aquí no hay sitio",
            "Place here", "Colocar aquí",
            "Empty case placed", "Torre vacía colocada",
            "Press E on the case to build it - the stock parts are in its storage", "Pulsa E en la torre para montarla - las piezas de serie están en su almacenamiento",
            "Computer placed", "Ordenador colocado",
            "Save the game to keep it", "Guarda la partida para conservarlo",
            "LMB", "Clic izq.",
            "Place", "Colocar",
            "R", "R",
            "Rotate", "Girar",
            "Cancel", "Cancelar",
            "PCs", "PCs",
            "PSU", "FUENTE",
            "ASIC", "ASIC",
            "Desk, monitor, chair, empty case + stock parts to build it", "Escritorio, monitor, silla, torre vacía + piezas de serie para montarla",
            "Total", "Total",
            "Could not check your inventory - try again.", "No se pudo revisar tu inventario - inténtalo de nuevo.",
            "No room in your inventory.", "No hay sitio en tu inventario.",
            "Byte: \"pleasure doing business.\"", "Byte: \"un placer hacer negocios.\"",
            "Something went wrong - try again.", "Algo salió mal - inténtalo de nuevo.",
            "Mining Computer", "Ordenador de minería",
            "A complete mining computer: desk, monitor, chair and a tower with stock parts. Hold it and left click to set it up in a property you own.", "Un ordenador de minería completo: escritorio, monitor, silla y una torre con piezas de serie. Sujétalo y haz clic izquierdo para montarlo en una propiedad tuya.",
            "graphics card", "tarjeta gráfica",
            "processor", "procesador",
            "asic miner", "minero ASIC",
            "power supply", "fuente de alimentación",
            "cooling", "refrigeración",
            "memory", "memoria",
            "motherboard", "placa base",
            "ssd", "SSD",
            "hard drive", "disco duro",
            "case fan", "ventilador de torre",
            "cooler", "disipador",
            "card slot 1", "ranura de tarjeta 1",
            "card slot 2", "ranura de tarjeta 2",
            "card slot 3", "ranura de tarjeta 3",
            "card slot 4", "ranura de tarjeta 4",
            "m.2 ssd", "SSD M.2",
            "drive bay", "bahía de disco",
            "memory slot 1", "ranura de memoria 1",
            "memory slot 2", "ranura de memoria 2",
            "Byte's van", "Furgoneta de Byte",
            "Esc - walk away", "Esc - irse",
            "open now", "abierto ahora",
            "YOUR BAG", "TU BOLSA",
            "Empty.\nClick a box on the shelf\nto put it in the bag.", "Vacía.\nHaz clic en una caja de la estantería\npara meterla en la bolsa.",
            "PAY CASH", "PAGAR EN EFECTIVO",
            "click: into the bag", "clic: a la bolsa",
            "Byte: \"cash only. no receipts. no refunds.\"", "Byte: \"solo efectivo. sin facturas. sin devoluciones.\"",
            "STORAGE", "ALMAC.",
            "FANS", "VENT.",
            "PCS", "PCS",
        };

        /// <summary>
        /// English/Spanish pairs with {n} placeholders. Their order here does not decide which is
        /// tried first, because Init sorts them by literal length. Singular and plural forms are
        /// separate entries told apart by the \z anchor: "3 card slots" matches "{0} card slots"
        /// but not "{0} card slot". Entries without placeholders, such as "try again in a day.",
        /// work as whole-line matches tried after the exact and trimmed lookups.
        /// </summary>
        private static readonly string[] EsTemplates = new string[]
        {
            "Using saved prices. Download failed: {0}", "Usando precios guardados. Falló la descarga: {0}",
            "Using built-in prices. Download failed: {0}", "Usando precios integrados. Falló la descarga: {0}",
            "Day {0}, {1}", "Día {0}, {1}",
            "Day {0}", "Día {0}",
            "{0} hype: buyers pile in", "Euforia con {0}: los compradores se lanzan",
            "Bad news hits {0}", "Malas noticias para {0}",
            "Altcoin rally: {0}", "Subida de altcoins: {0}",
            "Altcoins slide: {0}", "Caída de altcoins: {0}",
            "Bought {0}", "Compra de {0}",
            "Sold {0}", "Venta de {0}",
            "You do not own any {0}", "No tienes {0}",
            "You only own {0}", "Solo tienes {0}",
            "{0} since view start", "{0} desde el inicio de la vista",
            "High {0}  Low {1}", "Máx {0}  Mín {1}",
            "{0}\n-\n{1}\n\nof\n{2}", "{0}\n-\n{1}\n\nde\n{2}",
            "You own {0}", "Tienes {0}",
            "SELL {0}", "VENDER {0}",
            "{0}d {1}h ago", "hace {0}d {1}h",
            "{0}h {1}m ago", "hace {0}h {1}m",
            "{0}m ago", "hace {0}m",
            "{0}h ago", "hace {0}h",
            "{0} up {1}% today", "{0} sube {1}% hoy",
            "{0} down {1}% today", "{0} baja {1}% hoy",
            "{0} is now {1}", "{0} está ahora a {1}",
            "Your {0} is worth", "Tu {0} vale",
            "·  sell gives", "·  vender da",
            "·  sell gives {0}", "·  vender da {0}",
            "{0}  =  {1}", "{0}  =  {1}",
            "card {0}  ·  no coins yet", "tarjeta {0}  ·  aún sin monedas",
            "{0}  ·  {1} coins", "{0}  ·  {1} monedas",
            "Let go: {0} -> {1}", "Suelta: {0} -> {1}",
            "{0}  -  press X to take it out", "{0}  -  pulsa X para sacarla",
            "You have no {0}.", "No tienes {0}.",
            "fits: {0}", "encaja: {0}",
            "cools {0} W", "enfría {0} W",
            "{0} · +{1}% processor", "{0} · +{1}% procesador",
            "{0} · basic", "{0} · básica",
            "{0} · {1} · {2} card slots", "{0} · {1} · {2} ranuras de tarjeta",
            "{0} · {1} · {2} card slot", "{0} · {1} · {2} ranura de tarjeta",
            "M.2 drive · {0}", "Disco M.2 · {0}",
            "3.5\" drive · {0}", "Disco de 3,5\" · {0}",
            "+{0} W cooling · {1}", "+{0} W de refrigeración · {1}",
            "tier {0}+ processor", "procesador de nivel {0}+",
            "about {0} W", "unos {0} W",
            "+{0}% mining", "+{0}% de minería",
            "{0} W, no power supply", "{0} W, sin fuente",
            "{0} W, no cooler", "{0} W, sin disipador",
            "{0}  -  {1}  -  3 card slots + riser", "{0}  -  {1}  -  3 ranuras de tarjeta + riser",
            "{0}  -  {1}  -  {2} card slots", "{0}  -  {1}  -  {2} ranuras de tarjeta",
            "{0}  -  {1}  -  {2} card slot", "{0}  -  {1}  -  {2} ranura de tarjeta",
            "+{0} W cooling", "+{0} W de refrigeración",
            "{0}     x{1} in stock", "{0}     x{1} disponibles",
            "Fits: {0} (back room)", "Encaja: {0} (parte trasera)",
            "Fits: {0}", "Encaja: {0}",
            "INSTALLED - {0}", "INSTALADO - {0}",
            "power      {0} -> {1} / {2} W", "energía    {0} -> {1} / {2} W",
            "cooling    {0} W heat / {1} W  (was {2})", "refrig.    {0} W calor / {1} W  (antes {2})",
            "cooling    {0} W heat / {1} W", "refrig.    {0} W calor / {1} W",
            "earnings   +{0} / day", "ganancias  +{0} / día",
            "! About {0} C: it will run slower. Add fans or a bigger cooler.", "! Unos {0} C: irá más lento. Añade ventiladores o un disipador mayor.",
            "About {0} C - stays cool.", "Unos {0} C - se mantiene fresco.",
            "try again in a day.", "prueba otra vez en un día.",
            "try again in {0} hours.", "prueba otra vez en {0} horas.",
            "try again in {0} hour.", "prueba otra vez en {0} hora.",
            "{0}. you'll find me.", "{0}. ya me encontrarás.",
            "meet me in {0}.", "nos vemos en {0}.",
            "{0}. quiet spot, away from the cops.", "{0}. un sitio tranquilo, lejos de la poli.",
            "come to {0}. look for the guy in the vest.", "ven a {0}. busca al tío del chaleco.",
            "{0}. don't bring friends.", "{0}. no traigas amigos.",
            "be there by {0}. i leave at {1}.", "llega antes de las {0}. me voy a las {1}.",
            "i wait till {0}. cash only.", "espero hasta las {0}. solo efectivo.",
            "you got till {0}. don't be late.", "tienes hasta las {0}. no llegues tarde.",
            "i'm there till {0}. after that i'm gone.", "estoy ahí hasta las {0}. luego me largo.",
            "{0}: \"Not here. Check your phone.\"", "{0}: \"Aquí no. Mira el móvil.\"",
            "Be there before {0}", "Llega antes de las {0}",
            "Byte is waiting until {0}", "Byte espera hasta las {0}",
            "Byte is waiting - until {0}", "Byte espera - hasta las {0}",
            "Meet Byte before {0}", "Ver a Byte antes de las {0}",
            "Meet Byte ({0}m)", "Ver a Byte ({0} m)",
            "Buy from {0}", "Comprar a {0}",
            "Talk to {0}", "Hablar con {0}",
            "i'm in the sewers today. under {0}.", "hoy estoy en las alcantarillas. debajo de {0}.",
            "meet me down in the sewers, under {0}. bring a flashlight.", "nos vemos abajo en las alcantarillas, debajo de {0}. trae una linterna.",
            "sewers, under {0}. cops don't go down there.", "alcantarillas, debajo de {0}. la poli no baja ahí.",
            "underground today. the sewers under {0}. don't ask.", "hoy bajo tierra. las alcantarillas debajo de {0}. no preguntes.",
            "Be there before {0} - in the sewers", "Llega antes de las {0} - en las alcantarillas",
            "Meet Byte before {0} (sewers){1}", "Ver a Byte antes de las {0} (alcantarillas){1}",
            "Mining {0}", "Minando {0}",
            "${0}/day   {1} C", "${0}/día   {1} C",
            "share accepted  +{0}", "share aceptado  +{0}",
            "CRYPTO-OS v5.4   host: {0}   uptime {1}", "CRYPTO-OS v5.4   host: {0}   activo {1}",
            "COIN   {0}", "MONEDA {0}",
            "HASH   {0}", "HASH   {0}",
            "TEMP  {0}", "TEMP  {0}",
            "POWER {0}", "ENERG {0}",
            "est. {0}/DAY", "est. {0}/DÍA",
            "{0}/DAY", "{0}/DÍA",
            "est. {0}/day", "est. {0}/día",
            "{0}/day", "{0}/día",
            "WALLET {0} not sent yet", "CARTERA {0} aún sin enviar",
            "! {0} in your bag - open [2] HARDWARE to plug it in", "! {0} en tu inventario - abre [2] HARDWARE para conectarlo",
            "crypto-os ready.  mining is on.", "crypto-os listo.  la minería está activa.",
            "crypto-os ready.  open MINER to start mining.", "crypto-os listo.  abre MINERO para empezar a minar.",
            "CRYPTO-OS v5.4  -  {0}", "CRYPTO-OS v5.4  -  {0}",
            "{0} x GRAPHICS CARDS", "{0} x TARJETAS GRÁFICAS",
            "{0} x GRAPHICS CARD", "{0} x TARJETA GRÁFICA",
            "coin: {0}", "moneda: {0}",
            "Now mining {0} with {1}.", "Ahora se mina {0} con {1}.",
            "SWITCH > {0}", "CAMBIAR > {0}",
            "{0} {1} a day   (not running)", "{0} {1} al día   (parado)",
            "{0} {1} a day", "{0} {1} al día",
            "Only the ASIC miners run: {0}", "Solo funcionan los mineros ASIC: {0}",
            "{0} / {1} case fans", "{0} / {1} ventiladores",
            "{0} is free - an ASIC miner plugs in here (no build mode needed)", "{0} está libre - aquí se conecta un minero ASIC (sin modo montaje)",
            "{0} is empty.", "{0} está libre.",
            "{0} card slots", "{0} ranuras de tarjeta",
            "{0} card slot", "{0} ranura de tarjeta",
            "+{0} mined in the last 24 h", "+{0} minado en las últimas 24 h",
            "DAY {0}   {1}", "DÍA {0}   {1}",
            "! TEMP HIGH - THROTTLING {0}%", "! TEMPERATURA ALTA - LIMITANDO {0}%",
            "INCOME PER HOUR - LAST 24 IN-GAME HOURS     now {0}/h     best {1}/h", "INGRESOS POR HORA - ÚLTIMAS 24 HORAS DEL JUEGO     ahora {0}/h     mejor {1}/h",
            "Card slot {0}", "Ranura de tarjeta {0}",
            "ASIC port {0}", "Puerto ASIC {0}",
            "Memory slot {0}", "Ranura de memoria {0}",
            "{0}% speed", "{0}% de velocidad",
            "Build check: {0} holds the {1} back ({2}%). Use a tier {3}+ processor.", "Revisión: {0} frena a la {1} ({2}%). Usa un procesador de nivel {3}+.",
            "{0}%  (less wasted power)", "{0}%  (menos energía desperdiciada)",
            "{0} W needed", "{0} W necesarios",
            "about {0} W of heat", "unos {0} W de calor",
            "{0} W of heat", "{0} W de calor",
            "+{0} W each", "+{0} W cada uno",
            "+{0}% processor mining", "+{0}% de minería del procesador",
            "{0} W  ({1} a day)", "{0} W  ({1} al día)",
            "about {0} a day", "unos {0} al día",
            "Fits: your {0} can run this card at full speed.", "Encaja: tu {0} puede mover esta tarjeta a toda velocidad.",
            "Your {0} is far too weak: this card will NOT run. Needs a tier {1}+ processor.", "Tu {0} es demasiado débil: esta tarjeta NO funcionará. Necesita un procesador de nivel {1}+.",
            "Your {0} holds it back to {1}% speed. Tier {2}+ processor for full speed.", "Tu {0} la limita al {1}% de velocidad. Procesador de nivel {2}+ para ir a tope.",
            "Too weak for your best graphics card (tier {0}): it will slow it down.", "Demasiado débil para tu mejor tarjeta gráfica (nivel {0}): la frenará.",
            "Runs every graphics card up to tier {0} at full speed.", "Mueve cualquier tarjeta gráfica hasta nivel {0} a toda velocidad.",
            "Too weak: your parts need {0} W.", "Demasiado débil: tus piezas necesitan {0} W.",
            "Your parts need {0} W - enough power.", "Tus piezas necesitan {0} W - energía suficiente.",
            "Your parts need {0} W.", "Tus piezas necesitan {0} W.",
            "Your parts make {0} W of heat - this cooler cannot keep up.", "Tus piezas generan {0} W de calor - este disipador no da abasto.",
            "Keeps your {0} W of parts cool.", "Mantiene frías tus piezas de {0} W.",
            "Holds every other part. {0} processors, {1} memory.", "Sujeta todas las demás piezas. Procesadores {0}, memoria {1}.",
            "{0} W, {1}% efficient", "{0} W, {1}% de eficiencia",
            "cools about {0} W", "enfría unos {0} W",
            "goes in the case fan spots, +{0} W cooling each", "va en los huecos de ventilador de la torre, +{0} W de refrigeración cada uno",
            "{0} installed in card slot {1}.", "Instalado: {0} en la ranura de tarjeta {1}.",
            "{0} connected (ASIC port {1}).", "Conectado: {0} (puerto ASIC {1}).",
            "{0} installed in memory slot {1}.", "Instalado: {0} en la ranura de memoria {1}.",
            "{0} installed. The old {1} went to {2}.", "Instalado: {0}. La pieza anterior ({1}) se guardó en {2}.",
            "{0} installed.", "Instalado: {0}.",
            "{0} moved to {1}.", "{0} se guardó en {1}.",
            "Sent {0} {1} (${2}) to your Crypto app.", "Enviado {0} {1} (${2}) a tu app Crypto.",
            "Sent {0} coins worth ${1} to your Crypto app.", "Enviadas {0} monedas por valor de ${1} a tu app Crypto.",
            "Sent {0} coin worth ${1} to your Crypto app.", "Enviada {0} moneda por valor de ${1} a tu app Crypto.",
            "{0}  ·  {1}  ·  3 card slots + riser", "{0}  ·  {1}  ·  3 ranuras de tarjeta + riser",
            "{0}  ·  {1}  ·  {2} card slots", "{0}  ·  {1}  ·  {2} ranuras de tarjeta",
            "{0}  ·  {1}  ·  {2} card slot", "{0}  ·  {1}  ·  {2} ranura de tarjeta",
            "{0} -> {1}", "{0} -> {1}",
            "{0} GROUPS ONLINE", "{0} GRUPOS EN LÍNEA",
            "{0} GROUP ONLINE", "{0} GRUPO EN LÍNEA",
            "{0} GROUPS READY", "{0} GRUPOS LISTOS",
            "{0} GROUP READY", "{0} GRUPO LISTO",
            "PARTS BIN   {0} items", "CAJA DE PIEZAS   {0} piezas",
            "PARTS BIN   {0} item", "CAJA DE PIEZAS   {0} pieza",
            "mining into this wallet:  {0}   ~{1} a day", "minando en esta cartera:  {0}   ~{1} al día",
            "mining into this wallet:  {0}   (mining is off)", "minando en esta cartera:  {0}   (minería apagada)",
            "{0}   BED {1}   Mining Computer #{2}", "{0}   PUESTO {1}   Ordenador de minería #{2}",
            "{0} / USD", "{0} / USD",
            "temp {0}C - slowing down", "temp {0}C - ralentizando",
            "temp {0}C ok", "temp {0}C ok",
            "Temperature {0} C  -  slowed down by heat", "Temperatura {0} C  -  ralentizado por el calor",
            "Temperature {0} C", "Temperatura {0} C",
            "Parts need {0} W, power supply gives {1} W", "Las piezas necesitan {0} W, la fuente da {1} W",
            "Side fan {0}", "Ventilador lateral {0}",
            "Bottom fan {0}", "Ventilador inferior {0}",
            "Top fan {0}", "Ventilador superior {0}",
            "{0} is already used.", "{0} ya está en uso.",
            "Wrong socket: this CPU needs {0}, the board is {1}.", "Zócalo incorrecto: esta CPU necesita {0}, la placa es {1}.",
            "Wrong memory: this board takes {0}, this is {1}.", "Memoria incorrecta: esta placa usa {0}, esta es {1}.",
            "{0} has 3 slots + riser.", "{0} tiene 3 ranuras + riser.",
            "{0} has {1} card slots.", "{0} tiene {1} ranuras de tarjeta.",
            "{0} has {1} card slot.", "{0} tiene {1} ranura de tarjeta.",
            "All {0} spots are full.", "Todos los huecos de {0} están llenos.",
            "{0} installed ({1}).", "Instalado: {0} ({1}).",
            "Day {0}", "Día {0}",
            "{0}  -  tier {1} of 5  -  {2}", "{0}  -  nivel {1} de 5  -  {2}",
            "Not enough cash on you ({0}).", "No llevas suficiente efectivo ({0}).",
            "Not enough space in your inventory. Free {0} more slots or take less.", "No hay suficiente espacio en tu inventario. Libera {0} huecos más o lleva menos.",
            "Not enough space in your inventory. Free {0} more slot or take less.", "No hay suficiente espacio en tu inventario. Libera {0} hueco más o lleva menos.",
            "Paid for {0}. No room for {1} more - make space and pay again.", "Pagado {0}. No hay sitio para {1} más - haz sitio y paga otra vez.",
            "{0} (tier {1} of 5). {2} Install it in your computer's Hardware app.", "{0} (nivel {1} de 5). {2} Se instala en la app Hardware de tu ordenador.",
            "{0} (stock part). {1} Install it in your computer's Hardware app.", "{0} (pieza de serie). {1} Se instala en la app Hardware de tu ordenador.",
            "your cash  {0}", "tu efectivo  {0}",
            "open until {0}", "abierto hasta las {0}",
            "shelf {0} / {1}", "estante {0} / {1}",
            "PAY {0} CASH", "PAGAR {0}",
            "+ {0} more", "+ {0} más",
        };

        /// <summary>
        /// Last-resort pairs, replaced inside a line that no earlier step at that level translated,
        /// and only where no ASCII letter touches the key on either side.
        /// </summary>
        private static readonly string[] EsPhrases = new string[]
        {
            "sell gives", "vender da",
            "(stock)", "(de serie)",
            "(used)", "(usado)",
        };
    }
}
