/*
 * Part of the mod's main class. It fills the phone app's portfolio, history and settings views
 * from the shared coin list, trade history and the game's online balance, and it formats every
 * price, quantity and amount shown. It also reaches into the game through name-based reflection,
 * with a process-wide member cache. Hardware boxes and the mining computer are registered as
 * storable items, polled every two seconds until the game's registry exists. Package icons and
 * sizes are read from embedded resources and cached per id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.UI;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Phone;

namespace CryptoMod
{
    public partial class Core : MelonLoader.MelonMod
    {
        // ----------------------------------------------------------------------------------
        // Money helpers.
        private float HoldingsValue()
        {
            // Market value of everything held: each coin's owned units times its current price,
            // summed.
            float v = 0f;
            foreach (Coin c in coins) v += c.Owned * c.Price;
            return v;
        }

        private float TotalInvested()
        {
            // Cost basis across all coins; HoldingsValue minus this gives unrealized profit or
            // loss.
            float v = 0f;
            foreach (Coin c in coins) v += c.Invested;
            return v;
        }

        private void RefreshPortfolio()
        {
            // The four summary cards are net worth (cash plus holdings), cash, unrealized P/L
            // against cost basis, and the realized total; the two P/L cards are coloured by sign,
            // with zero counting as up.
            float cash = GetBalance();
            float holdings = HoldingsValue();
            float pl = holdings - TotalInvested();
            pCardVal[0].text = Lang.T(Mon((cash + holdings).ToString("N2", Inv)));
            pCardVal[1].text = Lang.T(Mon(cash.ToString("N2", Inv)));
            pCardVal[2].text = Lang.T(SignedMoney(pl));
            pCardVal[2].color = pl >= 0f ? cUp : cDown;
            pCardVal[3].text = Lang.T(SignedMoney(realized));
            pCardVal[3].color = realized >= 0f ? cUp : cDown;

            // rows is the portOrder field itself, not a copy, so the list is rebuilt in place and
            // holds coin indices rather than coins.
            List<int> rows = portOrder;
            rows.Clear();
            for (int i = 0; i < coins.Count; i++) if (coins[i].Owned > 0f) rows.Add(i);
            // Sorts by position value, largest first; b and a are swapped in the comparison to
            // make it descending.
            rows.Sort((a, b) => (coins[b].Owned * coins[b].Price).CompareTo(coins[a].Owned * coins[a].Price));

            // Scroll is clamped after the list is rebuilt so a shrinking portfolio cannot leave
            // the window past the end; with no more rows than PortRows the only valid offset is 0.
            portScroll = Mathf.Clamp(portScroll, 0, Mathf.Max(0, rows.Count - PortRows));
            // A selected coin that has been fully sold drops the selection, which hides the sell
            // panel below.
            if (portSel >= 0 && coins[portSel].Owned <= 0f) portSel = -1; // asset gone

            bool hasSel = portSel >= 0;
            foreach (var go in pSellParts) go.SetActive(hasSel);
            for (int i = 0; i < pSellPctRoot.childCount; i++)
            {
                Transform ch = pSellPctRoot.GetChild(i);
                // Only children whose names are exactly two characters starting with 'P' follow
                // the selection; any other child of pSellPctRoot is left as it is.
                if (ch.name.Length == 2 && ch.name[0] == 'P') ch.gameObject.SetActive(hasSel);
            }
            // The hint shows only when something can be picked: nothing is selected and at least
            // one row exists.
            pSellHint.gameObject.SetActive(!hasSel && rows.Count > 0);
            if (hasSel)
            {
                Coin c = coins[portSel];
                pSellIcon.color = c.Accent;
                pSellName.text = Lang.T(c.Symbol);
                pSellOwned.text = Lang.T("You own " + FmtQty(c.Owned));
                // A small relative and absolute tolerance keeps float noise in the typed amount
                // from flagging a full sale, e.g. owning 2.5 and typing 2.500001 stays under 2.5 ×
                // 1.00001 = 2.500025.
                bool over = pSellQty > c.Owned * 1.00001f + 1e-12f;
                pSellTotal.text = Lang.T(over ? "More than you own" : Mon(Round2(pSellQty * c.Price).ToString("N2", Inv)));
                pSellTotal.color = over ? cDown : cText;
                pSellBtnLabel.text = Lang.T("SELL " + c.Symbol);
            }
            // When the list overflows the window the counter shows the first and last visible
            // 1-based positions and the total, stacked on separate lines; otherwise it is blanked.
            pCount.text = Lang.T(rows.Count > PortRows ? (portScroll + 1) + "\n-\n" + Mathf.Min(rows.Count, portScroll + PortRows) + "\n\nof\n" + rows.Count : "");

            for (int r = 0; r < PortRows; r++)
            {
                // Each on-screen slot r maps to sorted position portScroll + r; slots past the end
                // are hidden rather than cleared.
                int idx = portScroll + r;
                bool on = idx < rows.Count;
                pRow[r].SetActive(on);
                if (!on) continue;
                Coin c = coins[rows[idx]];
                float rowValue = c.Owned * c.Price;
                float rowPl = rowValue - c.Invested;
                // Percent is only computed when there is a meaningful cost basis, which avoids
                // dividing by zero for coins acquired at no recorded cost.
                float rowPlPct = c.Invested > 0.0001f ? rowPl / c.Invested * MaxTemp : 0f;
                // Average entry price is cost basis per unit owned, guarded for zero units.
                float avg = c.Owned > 0f ? c.Invested / c.Owned : 0f;
                pRowBg[r].color = rows[idx] == portSel ? cRowSel : cPanel2;
                pIcon[r].color = c.Accent;
                pTxt[r][0].text = Lang.T(c.Symbol);
                pTxt[r][1].text = Lang.T(FmtQty(c.Owned));
                pTxt[r][2].text = Lang.T(Mon(FmtPrice(c.Price)));
                pTxt[r][3].text = Lang.T(Mon(FmtPrice(avg)));
                pTxt[r][4].text = Lang.T(Mon(FmtMoneyShort(rowValue)));
                pTxt[r][5].text = Lang.T(SignedMoneyShort(rowPl));
                pTxt[r][5].color = rowPl >= 0f ? cUp : cDown;
                // The sell-all button shows a confirmation prompt only on the row whose coin is
                // currently armed.
                pSellAllLabel[r].text = Lang.T(sellAllArm > 0f && sellAllCoin == rows[idx] ? "SURE?" : "SELL ALL");
                pTxt[r][6].text = Lang.T(Pct(rowPlPct, "0.0"));
                pTxt[r][6].color = rowPl >= 0f ? cUp : cDown;
            }
            pEmpty.gameObject.SetActive(rows.Count == 0);
        }

        // Newest trade first.
        private void RefreshHistory()
        {
            // Clamp keeps the window inside the history whenever trades have been removed or are
            // fewer than HistRows.
            histScroll = Mathf.Clamp(histScroll, 0, Mathf.Max(0, history.Count - HistRows));
            hEmpty.gameObject.SetActive(history.Count == 0);
            for (int r = 0; r < HistRows; r++)
            {
                // Counts back from the end of the list, so slot 0 at scroll 0 shows the last
                // record appended; with 5 trades and no scroll the slots show indices 4, 3, 2, 1,
                // 0.
                int idx = history.Count - 1 - (histScroll + r);
                bool on = idx >= 0 && idx < history.Count;
                hRow[r].SetActive(on);
                if (!on) continue;
                TradeRecord t = history[idx];
                // Buys are coloured up, sells down, and any other kind, RIG included, uses the
                // accent colour; the kind badge gets the same colour at low alpha.
                Color kc = t.Kind == "BUY" ? cUp : t.Kind == "SELL" ? cDown : cAccent;
                hKindBg[r].color = new Color(kc.r, kc.g, kc.b, 0.18f);
                hTxt[r][0].text = Lang.T(t.Time);
                hTxt[r][1].text = Lang.T(t.Kind);
                hTxt[r][1].color = kc;
                hTxt[r][2].text = Lang.T(t.Symbol);
                // Rig purchases have no unit count or unit price, so those cells show a fixed
                // label and an empty string.
                hTxt[r][3].text = Lang.T(t.Kind == "RIG" ? "1 rig" : FmtQty(t.Units));
                hTxt[r][4].text = Lang.T(t.Kind == "RIG" ? "" : Mon(FmtPrice(t.Price)));
                hTxt[r][5].text = Lang.T(Mon(t.Total.ToString("N2", Inv)));
            }
        }

        private void RefreshSettings()
        {
            // Exactly one of the two chart-style buttons is highlighted: index 0 for line mode,
            // index 1 for candle mode.
            setStyleImg[0].color = !candleMode ? cAccent : cPanel;
            setStyleImg[1].color = candleMode ? cAccent : cPanel;
            RefreshMoreSettings();
        }

        // The game's online (bank) balance.
        private float GetBalance()
        {
            // Any failure reading the balance, such as no money manager yet, reads as zero cash
            // rather than throwing into the UI refresh.
            try { return NetworkSingleton<Il2CppScheduleOne.Money.MoneyManager>.Instance.onlineBalance; }
            catch { return 0f; }
        }

        // False when the bank did not take the transaction; every failure is logged.
        private bool AddBalance(float amount, string note)
        {
            // The amount is passed straight through, so its sign decides whether money is added or
            // taken; the quantity is fixed at 1.
            try { NetworkSingleton<Il2CppScheduleOne.Money.MoneyManager>.Instance.CreateOnlineTransaction("Crypto Trader", amount, 1f, Lang.T(note)); return true; }
            catch (Exception e) { LoggerInstance.Warning("Transaction failed: " + e.Message); return false; }
        }

        /// <summary>
        /// Linear search by exact symbol; returns -1 when no coin matches, so callers must check
        /// before indexing.
        /// </summary>
        private int IndexOf(string sym) { for (int i = 0; i < coins.Count; i++) if (coins[i].Symbol == sym) return i; return -1; }

        /// <summary>
        /// Scales by MaxTemp, rounds to the nearest whole, then scales back, snapping a value to
        /// that step.
        /// </summary>
        private static float Round2(float v) { return Mathf.Round(v * MaxTemp) / MaxTemp; }

        // ======================================================================
        // FORMATTING
        // ======================================================================
        private static string FmtPrice(float p)
        {
            // Decimal places grow as the price shrinks so small prices stay readable, e.g. 1234.5
            // gives "1,234.50", 12.3456 gives "12.3456" and 0.5 gives "0.5000".
            if (p >= 1000f) return p.ToString("N2", Inv);
            if (p >= 1f) return p.ToString("0.00##", Inv);
            if (p >= 0.01f) return p.ToString("0.0000", Inv);
            if (p >= 0.0001f) return p.ToString("0.000000", Inv);
            return p.ToString("0.00000000", Inv);
        }

        private static string FmtQty(float u)
        {
            // Millions are abbreviated and large counts drop decimals, e.g. 2,500,000 gives "2.5M"
            // and 12345 gives "12,345"; fractional amounts keep up to six decimals.
            if (u >= 1000000f) return (u / 1000000f).ToString("0.##", Inv) + "M";
            if (u >= 10000f) return u.ToString("N0", Inv);
            if (u >= MaxTemp) return u.ToString("N2", Inv);
            if (u >= 1f) return u.ToString("0.####", Inv);
            return u.ToString("0.######", Inv);
        }

        // Editable amount text: exact, dot-decimal, locale-proof (French etc.).
        private static string FmtQtyInput(float u)
        {
            // Uses the invariant culture and no group separators, so the text parses back the same
            // way on any system locale.
            if (u >= 1000f) return u.ToString("0.##", Inv);
            return u.ToString("0.######", Inv);
        }

        private static string FmtShort(float v)
        {
            // 1,500,000 gives "1.50M" and 25,000 gives "25.0K"; below 10,000 the value is shown
            // whole with separators.
            if (v >= 1000000f) return (v / 1000000f).ToString("0.00", Inv) + "M";
            if (v >= 10000f) return (v / 1000f).ToString("0.0", Inv) + "K";
            return v.ToString("N0", Inv);
        }

        // Money cells only: full detail when small, short when money-big.
        private static string FmtMoneyShort(float v)
        {
            // The threshold compares the absolute value, so large losses are shortened too, e.g.
            // 250,000 gives "250.0K" while 99,999.5 keeps "99,999.50".
            return Mathf.Abs(v) >= 100000f ? FmtShort(v) : v.ToString("N2", Inv);
        }

        private static string SignedMoney(float v)
        {
            // The sign is written explicitly and the magnitude formatted, so zero shows as "+" and
            // -12.5 becomes "-" followed by Mon("12.50").
            return (v >= 0f ? "+" : "-") + Mon(Mathf.Abs(v).ToString("N2", Inv));
        }

        private static string SignedMoneyShort(float v)
        {
            // Same sign rule as SignedMoney, with the magnitude passed through FmtMoneyShort.
            return (v >= 0f ? "+" : "-") + Mon(FmtMoneyShort(Mathf.Abs(v)));
        }
        private static string FmtAgo(float minutes)
        {
            // Anything under half a minute is "Now"; otherwise the value is rounded to whole
            // minutes, e.g. 45.6 gives "-46m", and larger spans switch to hours and then days.
            if (minutes < 0.5f) return "Now";
            int m = Mathf.RoundToInt(minutes);
            if (m < 90) return "-" + m + "m";
            if (m < MaxCatchUp) return "-" + Mathf.RoundToInt(m / 60f) + "h";
            return "-" + Mathf.RoundToInt(m / 1440f) + "d";
        }
        // Trade stamps: how long ago a minute stamp was.
        private static string AgoLong(int minutes)
        {
            // Splits the count into days, hours and minutes using the Pts24H and Pts1H units and
            // shows only the two largest non-zero levels.
            if (minutes <= 0) return "now";
            int d = minutes / Pts24H, h = minutes % Pts24H / Pts1H, m = minutes % Pts1H;
            if (d > 0) return d + "d " + h + "h ago";
            if (h > 0) return h + "h " + m + "m ago";
            return m + "m ago";
        }

        // ----------------------------------------------------------------------------------
        // Warns once.
        private void Warn(string msg)
        {
            // The flag is never reset here, so after the first call every later message is dropped
            // for the rest of the session.
            if (warnedOnce) return;
            warnedOnce = true;
            LoggerInstance.Warning(msg);
        }

        // ============ IL2CPP reflection bridge ============
        // Game members used here are resolved BY NAME through reflection,
        // across base types, so nothing is compiled against a signature that
        // can change between game builds.
        // ============
        private static System.Type[] SafeTypes(Assembly a)
        {
            // When some types in the assembly fail to load, the ones that did load are still
            // returned instead of losing the whole list.
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException ex)
            {
                var loaded = new List<System.Type>();
                foreach (System.Type t in ex.Types) if (t != null) loaded.Add(t);
                return loaded.ToArray();
            }
        }

        private static System.Type FindTypeByName(string name)
        {
            // Only the assembly containing HomeScreen is searched, and the first type whose short
            // name matches wins; null when none does.
            System.Type[] all = SafeTypes(typeof(HomeScreen).Assembly);
            for (int i = 0; i < all.Length; i++)
                if (all[i].Name == name) return all[i];
            return null;
        }

        private static object SingletonOf(System.Type generic, System.Type t)
        {
            if (t == null) return null;
            try
            {
                // Closes the generic singleton base over the target type and reads its static
                // Instance property.
                System.Type closed = generic.MakeGenericType(t);
                PropertyInfo pi = closed.GetProperty("Instance", (BindingFlags)MeetWait);
                object inst = pi != null ? pi.GetValue(null, null) : null;
                UnityEngine.Object uo = inst as UnityEngine.Object;
                // The UnityEngine.Object conversion filters out missing or destroyed instances, so
                // callers get null instead of a dead wrapper; any reflection error also gives
                // null.
                return uo != null ? inst : null;   // null before the scene exists
            }
            catch { return null; }
        }

        // The game's own live objects. Not cached.
        private static object GetPlayerSingleton(System.Type t)
        {
            // Each call looks the instance up again, so a scene change is picked up automatically.
            return SingletonOf(typeof(PlayerSingleton<>), t);
        }

        private static object GetNetworkSingleton(System.Type t)
        {
            return SingletonOf(typeof(NetworkSingleton<>), t);
        }

        // Unified member bridge: property OR field by name, walking base types.
        // Member resolution is cached for the process, null results included.
        private static MemberInfo FindMember(System.Type t, string name, bool isStatic)
        {
            // The key combines type, member name and static flag; misses are cached as null too,
            // so a name absent in this build is searched only once.
            string key = t.FullName + "|" + name + "|" + isStatic;
            MemberInfo cached;
            if (memberCache.TryGetValue(key, out cached)) return cached;
            MemberInfo found = null;
            for (System.Type cur = t; cur != null && found == null; cur = cur.BaseType)
            {
                // DeclaredOnly restricts each pass to one class level, so the nearest declaration
                // wins while walking from the type up through its bases.
                BindingFlags f = (isStatic ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                PropertyInfo pp = null;
                foreach (PropertyInfo p in cur.GetProperties(f))
                    if (p.Name == name && p.GetIndexParameters().Length == 0) { pp = p; break; }
                if (pp != null) { found = pp; break; }
                FieldInfo fi = cur.GetField(name, f);
                if (fi != null) found = fi;
            }
            memberCache[key] = found;
            return found;
        }

        private static object ReadMember(MemberInfo m, object o)
        {
            PropertyInfo p = m as PropertyInfo;
            // Write-only properties read as null rather than throwing.
            if (p != null) return p.CanRead ? p.GetValue(o, null) : null;
            FieldInfo f = m as FieldInfo;
            return f != null ? f.GetValue(o) : null;
        }

        private static void WriteMember(MemberInfo m, object o, object value)
        {
            PropertyInfo p = m as PropertyInfo;
            if (p != null)
            {
                // Non-public setters are accepted; a property with no setter is silently left
                // unchanged.
                MethodInfo setter = p.GetSetMethod(true);
                if (setter != null) setter.Invoke(o, new object[] { value });
                return;
            }
            FieldInfo f = m as FieldInfo;
            if (f != null) f.SetValue(o, value);
        }

        private static object GetMember(object o, string name)
        {
            if (o == null) return null;
            // The object is passed through Compat.Actual before its runtime type is used for the
            // member lookup.
            o = Compat.Actual(o);
            MemberInfo m = FindMember(o.GetType(), name, false);
            // Null comes back both when the member is missing and when its value is null; callers
            // cannot tell the two apart.
            return m != null ? ReadMember(m, o) : null;
        }

        private static void SetMember(object o, string name, object value)
        {
            if (o == null) return;
            o = Compat.Actual(o);
            MemberInfo m = FindMember(o.GetType(), name, false);
            if (m != null) WriteMember(m, o, value);
        }

        private static object GetStatic(System.Type t, string name)
        {
            if (t == null) return null;
            // Uses the static branch of the shared cache, so a static and an instance member with
            // the same name are cached separately.
            MemberInfo m = FindMember(t, name, true);
            return m != null ? ReadMember(m, null) : null;
        }

        private static void SetStatic(System.Type t, string name, object value)
        {
            if (t == null) return;
            MemberInfo m = FindMember(t, name, true);
            if (m != null) WriteMember(m, null, value);
        }

        // Static methods only: first parameter matched, the rest optional.
        private static MethodInfo FindStatic(System.Type t, string name, System.Type firstParam)
        {
            for (System.Type cur = t; cur != null; cur = cur.BaseType)
            {
                foreach (MethodInfo m in cur.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    // The first parameter's type must match exactly, not merely be assignable;
                    // parameterless overloads are never chosen.
                    if (ps.Length == 0 || ps[0].ParameterType != firstParam) continue;
                    bool restOptional = true;
                    for (int i = 1; i < ps.Length; i++) if (!ps[i].IsOptional) { restOptional = false; break; }
                    if (restOptional) return m;
                }
            }
            return null;
        }

        private static object InvokeStatic(MethodInfo m, object firstArg)
        {
            // Relies on FindStatic's guarantee of at least one parameter; every later parameter
            // receives its declared default.
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            args[0] = firstArg;
            for (int i = 1; i < ps.Length; i++) args[i] = ps[i].DefaultValue;
            return m.Invoke(null, args);
        }

        private static object CallMethod(object target, string name, params object[] args)
        {
            if (target == null) return null;
            target = Compat.Actual(target);
            MethodInfo m = null;
            for (System.Type cur = target.GetType(); cur != null && m == null; cur = cur.BaseType)
            {
                foreach (MethodInfo c in cur.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (c.Name != name) continue;
                    ParameterInfo[] ps = c.GetParameters();
                    // An overload matches when it has at least as many parameters as arguments,
                    // each non-null argument fits its parameter type, and every extra parameter is
                    // optional.
                    if (ps.Length < args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < args.Length; i++)
                        if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) { ok = false; break; }
                    for (int i = args.Length; i < ps.Length && ok; i++)
                        if (!ps[i].IsOptional) ok = false;
                    if (ok) { m = c; break; }
                }
            }
            if (m == null) return null;
            ParameterInfo[] mp = m.GetParameters();
            object[] full = new object[mp.Length];
            // Omitted trailing parameters get Type.Missing so reflection substitutes their
            // defaults.
            for (int i = 0; i < mp.Length; i++) full[i] = i < args.Length ? args[i] : System.Type.Missing;
            return m.Invoke(target, full);
        }

        /// <summary>
        /// Game item ids are the part id behind the mod's prefix; PartIdOf reverses this.
        /// </summary>
        internal static string ItemId(string partId) { return ItemPrefix + partId; }

        internal static string PartIdOf(string itemId)
        {
            if (itemId == null || !itemId.StartsWith(ItemPrefix)) return null;
            string rest = itemId.Substring(ItemPrefix.Length);
            // Returns the part id only for a known hardware part or the mining computer, so
            // foreign ids and unknown prefixed ids both give null.
            return Hardware.Get(rest) != null || rest == PcItemId ? rest : null;
        }

        private void UpdateItems(float dt)
        {
            // Throttles registration checks to one every two seconds of accumulated frame time.
            itemCheckTimer -= dt;
            if (itemCheckTimer > 0f) return;
            itemCheckTimer = 2f;
            try { EnsureItems(); }
            catch (Exception e)
            {
                // Only the first failure is logged, to avoid repeating the warning every two
                // seconds while the game is still loading.
                if (!itemsFailedLogged) { itemsFailedLogged = true; LoggerInstance.Warning("Hardware items not registered yet: " + e.Message); }
            }
        }

        private void EnsureItems()
        {
            // Does nothing until the game's registry exists; UpdateItems keeps retrying.
            if (!Singleton<Il2CppScheduleOne.Registry>.InstanceExists) return;
            Il2CppScheduleOne.Registry reg = Singleton<Il2CppScheduleOne.Registry>.Instance;
            Hardware.Init();
            int added = 0;
            foreach (PartDef d in Hardware.All)
            {
                string id = ItemId(d.Id);
                // Ids already registered are skipped, so repeated calls add only what is missing.
                if (Il2CppScheduleOne.Registry.ItemExists(id)) continue;
                Il2CppScheduleOne.ItemFramework.StorableItemDefinition def;
                // A definition created earlier is reused from itemDefs rather than recreated when
                // it has to be registered again.
                if (!itemDefs.TryGetValue(d.Id, out def) || def == null) { def = CreateItem(d); itemDefs[d.Id] = def; }
                reg.AddToRegistry(def);
                added++;
            }
            // The mining-computer box rides the same prefix.
            if (!Il2CppScheduleOne.Registry.ItemExists(ItemId(PcItemId)))
            {
                Il2CppScheduleOne.ItemFramework.StorableItemDefinition def;
                if (!itemDefs.TryGetValue(PcItemId, out def) || def == null) { def = CreatePcItem(); itemDefs[PcItemId] = def; }
                reg.AddToRegistry(def);
                added++;
            }
            // Logs the count once, on the first pass that adds anything.
            if (added > 0 && !itemsLogged) { itemsLogged = true; LoggerInstance.Msg("Registered " + added + " hardware items (boxes) in the game."); }
        }

        private static void ItemTexts(Il2CppScheduleOne.ItemFramework.StorableItemDefinition def, PartDef d)
        {
            if (d == null)
            {
                // A null part stands for the mining-computer item, which has its own fixed name
                // and description.
                def.Name = Lang.T(PcItemName);
                def.Description = Lang.T("A complete mining computer: desk, monitor, chair and a tower with stock parts. Hold it and left click to set it up in a property you own.");
                return;
            }
            def.Name = Lang.T(d.Name);
            // Stock parts (tier 0) are labelled as such; upgraded parts show their tier out of
            // five.
            def.Description = Lang.T(Hardware.KindName(d.Kind)
                + (d.Tier > 0 ? " (tier " + d.Tier + " of 5)" : " (stock part)")
                + ". " + d.Blurb + " Install it in your computer's Hardware app.");
        }

        // Re-applies names and descriptions to every created item.
        internal void RefreshItemTexts()
        {
            foreach (var kv in itemDefs)
                if (kv.Value != null)
                {
                    // The mining-computer entry is keyed by PcItemId and gets the null-part texts;
                    // errors on one item are swallowed so the others still update.
                    try { ItemTexts(kv.Value, kv.Key == PcItemId ? null : Hardware.Get(kv.Key)); }
                    catch { }
                }
        }

        private Il2CppScheduleOne.ItemFramework.StorableItemDefinition CreateItem(PartDef d)
        {
            // Set everything BEFORE AddToRegistry.
            var def = ScriptableObject.CreateInstance<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>();
            def.name = ItemId(d.Id);
            def.ID = ItemId(d.Id);
            ItemTexts(def, d);
            def.Icon = PackageIcon(d);
            def.Category = Il2CppScheduleOne.Core.Items.Framework.EItemCategory.Tools;
            // Parts stack up to 10 and resell for half their base price.
            def.StackLimit = 10;
            def.BasePurchasePrice = d.Price;
            def.ResellMultiplier = 0.5f;
            FillIfNull(def, "ShopCategories");
            // Every box shares the one held-object prefab and its Equippable component.
            def.Equippable = BoxEquippablePrefab().GetComponent<Il2CppScheduleOne.Equipping.Equippable>();
            def.StoredItem = GenericStoredItem();
            def.UsableInFilters = true;
            return def;
        }

        // The mining computer's own item, one per stack.
        private Il2CppScheduleOne.ItemFramework.StorableItemDefinition CreatePcItem()
        {
            var def = ScriptableObject.CreateInstance<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>();
            def.name = ItemId(PcItemId);
            def.ID = ItemId(PcItemId);
            ItemTexts(def, null);
            def.Icon = PackageIcon(PcItemId, null);
            def.Category = Il2CppScheduleOne.Core.Items.Framework.EItemCategory.Tools;
            // Unlike the parts, the computer does not stack.
            def.StackLimit = 1;
            def.BasePurchasePrice = PcItemPrice;
            def.ResellMultiplier = 0.5f;
            FillIfNull(def, "ShopCategories");
            def.Equippable = BoxEquippablePrefab().GetComponent<Il2CppScheduleOne.Equipping.Equippable>();
            def.StoredItem = GenericStoredItem();
            def.UsableInFilters = true;
            return def;
        }

        private static void FillIfNull(object o, string field)
        {
            // A public or non-public field is preferred; if it exists and is null it gets a new
            // instance from the parameterless constructor of the field type.
            FieldInfo f = o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null && f.GetValue(o) == null) f.SetValue(o, Activator.CreateInstance(f.FieldType));
            // The property path is tried only when no field of that name exists, and only if a
            // setter is available.
            PropertyInfo p = f == null ? o.GetType().GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
            if (p != null && p.GetValue(o, null) == null && p.GetSetMethod(true) != null)
                p.GetSetMethod(true).Invoke(o, new object[] { Activator.CreateInstance(p.PropertyType) });
        }

        // Borrowed stack view: any game item's own 1x1 box model works for our stack.
        private Il2CppScheduleOne.Storage.StoredItem GenericStoredItem()
        {
            // The search runs once; storedSearched is set before the attempt, so a failed or empty
            // search keeps returning null.
            if (storedSearched) return genericStored;
            storedSearched = true;
            try
            {
                Il2CppScheduleOne.Storage.StoredItem fallback = null;
                Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemDefinition>.Enumerator e = Singleton<Il2CppScheduleOne.Registry>.Instance.GetAllItems().GetEnumerator();
                while (e.MoveNext())
                {
                    Il2CppScheduleOne.ItemFramework.StorableItemDefinition sid = Compat.As<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>(e.Current);
                    // The mod's own items are excluded so a box never borrows another mod box's
                    // model.
                    if (sid == null || sid.StoredItem == null || sid.ID.StartsWith(ItemPrefix)) continue;
                    string n = sid.StoredItem.name.ToLowerInvariant();
                    // The first model whose name mentions 1x1 or box wins; otherwise the first
                    // storable item found with any model is used.
                    if (n.Contains("1x1") || n.Contains("box")) { genericStored = sid.StoredItem; break; }
                    if (fallback == null) fallback = sid.StoredItem;
                }
                if (genericStored == null) genericStored = fallback;
                if (genericStored != null) LoggerInstance.Msg("Hardware boxes use the storage model '" + genericStored.name + "'.");
            }
            catch { }
            return genericStored;
        }

        // What you hold while carrying a hardware box: an inactive, persistent
        // object carrying the game's Equippable.
        private UnityEngine.GameObject BoxEquippablePrefab()
        {
            // Created once and reused; DontDestroyOnLoad keeps it across scene loads, and it stays
            // inactive as a template rather than a live object.
            if (boxEquipPrefab != null) return boxEquipPrefab;
            boxEquipPrefab = new UnityEngine.GameObject("CryptoTrader_HeldBox");
            boxEquipPrefab.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(boxEquipPrefab);
            boxEquipPrefab.AddComponent<Il2CppScheduleOne.Equipping.Equippable>();
            return boxEquipPrefab;
        }

        // ======================================================================
        // PACKAGE ART: embedded package images and sizes.
        // ======================================================================
        private static byte[] ReadResource(string name)
        {
            using (Stream s = typeof(Core).Assembly.GetManifestResourceStream(name))
            {
                // A missing resource gives null rather than an exception.
                if (s == null) return null;
                byte[] data = new byte[s.Length];
                int read = 0;
                while (read < data.Length)
                {
                    // Stream.Read may return fewer bytes than requested, so reading repeats until
                    // the buffer is full or the stream ends.
                    int n = s.Read(data, read, data.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
                return data;
            }
        }

        private static Texture2D LoadTex(string resource, bool mips)
        {
            byte[] data = ReadResource(resource);
            if (data == null) return null;
            // The 2×2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, mips);
            if (!ImageConversion.LoadImage(tex, data)) return null;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 9;
            if (mips) tex.mipMapBias = -0.4f;
            // Uploads to the GPU, rebuilding mipmaps when requested, and marks the texture no
            // longer readable to free its CPU copy.
            tex.Apply(mips, true);
            return tex;
        }

        internal static Sprite PackageIcon(PartDef d)
        {
            return PackageIcon(d.Id, d);
        }

        // Package image if one is embedded, else the part's own icon.
        internal static Sprite PackageIcon(string id, PartDef d)
        {
            Sprite icon;
            // Cached per id; a cached null is not used, so an id with no image and no part is
            // looked up again each call.
            if (pkgIcons.TryGetValue(id, out icon) && icon != null) return icon;
            // Embedded package images follow the resource name pattern
            // CryptoMod.Packages.<id>_pkg.png.
            Texture2D tex = LoadTex("CryptoMod.Packages." + id + "_pkg.png", true);
            icon = tex != null
                ? Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), MaxTemp)
                : (d != null ? Hardware.Icon(d) : null);
            pkgIcons[id] = icon;
            return icon;
        }

        // Lines of "id;x;y;z"; unknown parts get a default size.
        internal static Vector3 PackageSize(string partId)
        {
            // The table is parsed once on first use and kept for the process; a missing resource
            // leaves it empty.
            if (pkgSizes == null)
            {
                pkgSizes = new Dictionary<string, Vector3>();
                byte[] data = ReadResource("CryptoMod.Packages.sizes.txt");
                if (data != null)
                {
                    foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
                    {
                        string[] parts = line.Trim().Split(';');
                        // Blank or short lines are skipped; extra fields are ignored, and a
                        // non-numeric size makes float.Parse throw.
                        if (parts.Length < 4) continue;
                        pkgSizes[parts[0]] = new Vector3(float.Parse(parts[1], Inv), float.Parse(parts[2], Inv), float.Parse(parts[3], Inv));
                    }
                }
            }
            Vector3 size;
            // Unknown parts get 25 × 20 × 15.
            return pkgSizes.TryGetValue(partId, out size) ? size : new Vector3(25f, 20f, 15f);
        }
    }
}
