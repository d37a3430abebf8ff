/*
 * Keeps the mod's crypto market and portfolio in step with the game's save slots, and turns game
 * time into market ticks. HookSaveSystem keeps the mod's file off the game's outdated-save
 * clean-up list and subscribes to save start and save completion. OnGameSaveStart snapshots all
 * state as semicolon-separated text lines, and OnGameSaveComplete writes that snapshot into the
 * save folder. TrackActiveSave notices entering, leaving or switching a save, then calls
 * ResetSession and LoadSession, which either parses the file or seeds a new market. Settings and
 * downloaded reference prices live in their own files in the user data folder, and
 * UpdateMarketClock converts in-game minutes, or real seconds as a fallback, into DoTick calls.
 */
using MelonLoader;
using MelonLoader.Utils;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Il2CppScheduleOne.UI.Phone;

namespace CryptoMod
{
	public partial class Core : MelonMod
	{
		/// <summary>
		/// Builds a slash-joined path from the root down to t. Paths longer than 160 characters
		/// keep only their last 160, prefixed with "...", so a 200-character path becomes 163
		/// characters.
		/// </summary>
		private static string ObjPath(Transform t)
		{
			string path = t.name;
			for (Transform p = t.parent; p != null; p = p.parent)
				path = p.name + "/" + path;
			return path.Length > 160 ? "..." + path.Substring(path.Length - 160) : path;
		}

		/// <summary>
		/// cleanupPatched makes the Harmony patch run once, even when it fails. The listener step
		/// is retried on each call until the SaveManager singleton exists, and saveHooks then stops
		/// duplicate listeners from being added on later calls.
		/// </summary>
		private void HookSaveSystem()
		{
			if (!cleanupPatched)
			{
				cleanupPatched = true;
				try
				{
					System.Reflection.MethodInfo original = HarmonyLib.AccessTools.Method(typeof(Il2CppScheduleOne.Persistence.SaveManager), "ClearBaseLevelOutdatedSaves");
					// CleanupPrefix is private static, so it is found by reflection with the
					// AnyStatic flags rather than referenced directly.
					System.Reflection.MethodInfo prefix = typeof(Core).GetMethod("CleanupPrefix", AnyStatic);
					if (original != null && prefix != null)
						HarmonyInstance.Patch(original, new HarmonyMethod(prefix));
					else
						LoggerInstance.Warning("Could not find the game's save clean-up method.");
				}
				catch (Exception e)
				{
					LoggerInstance.Warning("Save clean-up patch failed: " + e.Message);
				}
			}
			if (saveHooks || !Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.SaveManager>.InstanceExists)
				return;
			Il2CppScheduleOne.Persistence.SaveManager saveManager = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.SaveManager>.Instance;
			saveManager.onSaveStart.AddListener(Compat.UA(OnGameSaveStart));
			saveManager.onSaveComplete.AddListener(Compat.UA(OnGameSaveComplete));
			saveHooks = true;
		}

		/// <summary>
		/// Harmony prefix that runs before the game's ClearBaseLevelOutdatedSaves. It adds the
		/// mod's file name to the instance's ApprovedBaseLevelPaths, skipping it if already
		/// present. Errors are swallowed so the game's own method still runs.
		/// </summary>
		private static void CleanupPrefix(Il2CppScheduleOne.Persistence.SaveManager __instance)
		{
			try
			{
				var list = __instance.ApprovedBaseLevelPaths;
				if (list != null && !list.Contains(SaveFileName))
					list.Add(SaveFileName);
			}
			catch { }
		}

		/// <summary>
		/// The snapshot is taken at save start so the data matches the moment the game saves. It is
		/// cleared first so a skipped or failed capture never writes an older snapshot. The folder
		/// is recorded alongside it so the write goes where the capture was made.
		/// </summary>
		private void OnGameSaveStart()
		{
			pendingSnapshot = null;
			if (!sessionLoaded || string.IsNullOrEmpty(currentSavePath))
				return;
			try
			{
				pendingSnapshot = BuildSaveString();
				pendingSnapshotPath = currentSavePath;
			}
			catch (Exception e)
			{
				LoggerInstance.Warning("Could not capture crypto data for saving: " + e.Message);
			}
		}

		private void OnGameSaveComplete()
		{
			if (pendingSnapshot == null || string.IsNullOrEmpty(pendingSnapshotPath))
				return;
			try
			{
				if (!Directory.Exists(pendingSnapshotPath))
					return;
				string p = Path.Combine(pendingSnapshotPath, SaveFileName);
				// Writes to a temporary file first, then replaces the real file. A failed write
				// therefore leaves the previous save file untouched.
				string tmp = p + ".tmp";
				File.WriteAllText(tmp, pendingSnapshot);
				if (File.Exists(p))
					File.Delete(p);
				File.Move(tmp, p);
				LoggerInstance.Msg("Crypto data saved with the game (" + Path.GetFileName(pendingSnapshotPath) + ").");
			}
			catch (Exception e)
			{
				LoggerInstance.Warning("Could not write crypto save file: " + e.Message);
			}
			// Cleared after a write attempt, whether it succeeded or not.
			pendingSnapshot = null;
		}

		/// <summary>
		/// The game counts as "in game" only when LoadManager reports a loaded game and the phone
		/// HomeScreen exists; an exception counts as not in game. Leaving unloads the session. The
		/// same folder does nothing. A different folder resets the session before loading the new
		/// one.
		/// </summary>
		private void TrackActiveSave()
		{
			bool inGame = false;
			string path = null;
			try
			{
				if (Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.InstanceExists)
				{
					var lm = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.Instance;
					inGame = lm.IsGameLoaded && Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.UI.Phone.HomeScreen>.InstanceExists;
					path = lm.LoadedGameFolderPath;
				}
			}
			catch { inGame = false; }
			if (!inGame)
			{
				if (sessionLoaded)
				{
					ResetSession();
					LoggerInstance.Msg("Left the save, crypto data unloaded.");
				}
				return;
			}
			if (sessionLoaded && path == currentSavePath)
				return;
			if (sessionLoaded)
				ResetSession();
			currentSavePath = path;
			LoadSession(path);
			sessionLoaded = true;
		}

		/// <summary>
		/// Returns every per-save field to its starting value, including the UI references and
		/// uiBuilt, so the app is built again for the next save. Coin anchors fall back to
		/// FallbackPrice here. Reference prices are applied only later, by NewMarket.
		/// </summary>
		private void ResetSession()
		{
			PcReset();
			MiningReset();
			MeetReset();
			ByteReset();
			if (isOpen)
			{
				try
				{
					SetAppOpen(false);
				}
				catch { }
			}
			isOpen = false;
			sessionLoaded = false;
			currentSavePath = null;
			pendingSnapshot = null;
			foreach (var c in coins)
			{
				c.Pts.Clear();
				c.Owned = 0f;
				c.Invested = 0f;
				c.Trend = 0f;
				c.EventTicks = 0;
				c.EventDrift = 0f;
				c.VolBoostTicks = 0;
				c.VolBoost = 1f;
				c.Anchor = c.FallbackPrice;
			}
			for (int i = 0; i < pending.Length; i++)
				pending[i] = 0f;
			for (int i = 0; i < rigCount.Length; i++)
				rigCount[i] = 0;
			history.Clear();
			news.Clear();
			realized = 0f;
			minedUsd = 0f;
			mineCoin = 0;
			totalGameMin = 0L;
			nextEventMin = -1L;
			lastEventMin = -100000L;
			eventDayIdx = -1L;
			eventsToday = 0;
			lastEventWasCrash = false;
			lastDaily = -1;
			timeMode = 0;
			timeFailTimer = 0f;
			sel = 0;
			viewOffset = 0;
			unread = 0;
			qty = 0f;
			mQty = 0f;
			portSel = -1;
			pSellQty = 0f;
			appIcon = null;
			appRoot = null;
			uiBuilt = false;
		}

		/// <summary>
		/// ok becomes true only if the file exists and ParseSaveString accepts its identity;
		/// otherwise a new market is generated. Any coin still holding fewer than two points
		/// afterwards, for example one with no M line, is seeded on its own from its current
		/// anchor. An event is scheduled if none was restored, and the dirty flags force a full
		/// redraw.
		/// </summary>
		private void LoadSession(string folder)
		{
			bool ok = false;
			string f = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, SaveFileName);
			try
			{
				if (f != null && File.Exists(f))
				{
					ok = ParseSaveString(File.ReadAllLines(f));
					if (ok)
						LoggerInstance.Msg("Loaded crypto data for this save (" + Path.GetFileName(folder) + ").");
					else
						LoggerInstance.Msg("Crypto data in this save belongs to an older game in the same slot, starting fresh.");
				}
			}
			catch (Exception e)
			{
				LoggerInstance.Warning("Could not read crypto save file, starting fresh: " + e.Message);
				ok = false;
			}
			if (!ok)
			{
				NewMarket();
				LoggerInstance.Msg("No crypto data in this save yet: empty portfolio.");
			}
			foreach (var c in coins)
				if (c.Pts.Count < 2)
					SeedCoins(new List<Coin> { c }, MaxPoints);
			if (nextEventMin < 0L)
				ScheduleNextEvent(totalGameMin);
			SetRange(rangeSel);
			lastShownPrice = coins[sel].Price;
			forceRefresh = true;
			chartDirty = true;
			sparkDirty = true;
		}

		/// <summary>
		/// Anchors each coin at its reference price, generates MaxPoints of history, then passes
		/// the history with the same price to ScaleHistory. The clock is reset so LoadSession
		/// schedules the first event from minute zero.
		/// </summary>
		private void NewMarket()
		{
			foreach (var c in coins)
				c.Anchor = RefPrice(c);
			SeedCoins(coins, MaxPoints);
			foreach (var c in coins)
				ScaleHistory(c, RefPrice(c));
			totalGameMin = 0L;
			nextEventMin = -1L;
		}

		/// <summary>
		/// Uses a downloaded or cached price only when it is positive, otherwise the coin's
		/// FallbackPrice.
		/// </summary>
		private float RefPrice(Coin c)
		{
			float p;
			return (refPrices.TryGetValue(c.Symbol, out p) && p > 0f) ? p : c.FallbackPrice;
		}

		/// <summary>
		/// Turns semicolons into commas and line breaks into spaces, so free text can never split a
		/// field or a record; null becomes an empty string.
		/// </summary>
		private static string Esc(string s)
		{
			return (s ?? "").Replace(';', ',').Replace('\n', ' ').Replace('\r', ' ');
		}

		/// <summary>
		/// Returns "creation ticks;escaped organisation name" for the active save, or an empty
		/// string when there is no save info or reading it throws.
		/// </summary>
		private string SaveIdentity()
		{
			try
			{
				var si = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.Instance.ActiveSaveInfo;
				if (si != null)
				{
					return si.DateCreated.Ticks.ToString(Inv) + ";" + Esc(si.OrganisationName);
				}
			}
			catch { }
			return "";
		}

		/// <summary>
		/// An empty identity on either side cannot be compared, so it counts as a match. Different
		/// organisation names mean a different game. If both tick values parse, the game matches
		/// only when the creation times are under 15 hours apart, so a 20-hour gap returns false.
		/// Otherwise it matches.
		/// </summary>
		private static bool SameGame(string stored, string current)
		{
			if (string.IsNullOrEmpty(stored) || string.IsNullOrEmpty(current))
				return true;
			string[] a = stored.Split(';');
			string[] b = current.Split(';');
			if (a.Length >= 2 && b.Length >= 2 && a[1].Trim() != b[1].Trim())
				return false;
			long ta, tb;
			if (long.TryParse(a[0], NumberStyles.Integer, Inv, out ta) && long.TryParse(b[0], NumberStyles.Integer, Inv, out tb))
				return Math.Abs(new TimeSpan(ta - tb).TotalHours) < 15d;
			return true;
		}

		/// <summary>
		/// One record per line, tag first. The order is V, ID, R, T, one C per coin, the sub-system
		/// lines, three RIG lines, H, N, and one M per coin. Floats use round-trip "R" with the
		/// invariant culture so they reload exactly.
		/// </summary>
		private string BuildSaveString()
		{
			var sb = new StringBuilder(coins.Count * 2000 * 9);
			sb.Append("V;5\n");
			sb.Append("ID;").Append(SaveIdentity()).Append('\n');
			sb.Append("R;").Append(realized.ToString("R", Inv)).Append(';')
			  .Append(minedUsd.ToString("R", Inv)).Append(';')
			  .Append(mineCoin).Append('\n');
			sb.Append("T;").Append(totalGameMin).Append(';')
			  .Append(nextEventMin).Append(';')
			  .Append(lastEventMin).Append(';')
			  .Append(eventDayIdx).Append(';')
			  .Append(eventsToday).Append(';')
			  .Append(lastEventWasCrash ? 1 : 0).Append('\n');
			for (int i = 0; i < coins.Count; i++)
				sb.Append("C;").Append(coins[i].Symbol).Append(';')
				  .Append(coins[i].Owned.ToString("R", Inv)).Append(';')
				  .Append(coins[i].Invested.ToString("R", Inv)).Append(';')
				  .Append(pending[i].ToString("R", Inv)).Append('\n');
			PcAppendSave(sb);
			MiningAppendSave(sb);
			ByteAppendSave(sb);
			MeetAppendSave(sb);
			for (int i = 0; i < 3; i++)
				sb.Append("RIG;").Append(i).Append(';').Append(rigCount[i]).Append('\n');
			foreach (var r in history)
				sb.Append("H;").Append(Esc(r.Time)).Append(';').Append(r.Kind).Append(';').Append(r.Symbol).Append(';')
				  .Append(r.Units.ToString("R", Inv)).Append(';').Append(r.Price.ToString("R", Inv)).Append(';')
				  .Append(r.Total.ToString("R", Inv)).Append('\n');
			// News is written newest-last, because parsing inserts each item at the front, which
			// restores the original order.
			for (int i = news.Count - 1; i >= 0; i--)
				sb.Append("N;").Append(news[i].Positive ? 1 : 0).Append(';').Append(Esc(news[i].Time)).Append(';').Append(Esc(news[i].Text)).Append('\n');
			// Each M line compresses history. Points before the last Pts24H are kept only every
			// Pts1H-th, lined up so the last kept one sits Pts1H before start; then the alignment
			// offset is written, then the last Pts24H points in full. With Pts1H = 4, Pts24H = 10
			// and n = 25: start = 15, sparse samples at 3, 7 and 11, offset 3, full points 15..24.
			foreach (var c in coins)
			{
				int n = c.Pts.Count;
				int start = Mathf.Max(0, n - Pts24H);
				sb.Append("M;").Append(c.Symbol).Append(';')
				  .Append(c.Anchor.ToString("R", Inv)).Append(';')
				  .Append(c.Trend.ToString("R", Inv)).Append(';')
				  .Append(c.EventDrift.ToString("R", Inv)).Append(';')
				  .Append(c.EventTicks).Append(';')
				  .Append(c.VolBoost.ToString("R", Inv)).Append(';')
				  .Append(c.VolBoostTicks).Append(';');
				bool first = true;
				for (int i = start % Pts1H; i < start; i += Pts1H)
				{
					if (!first) sb.Append(',');
					sb.Append(c.Pts[i].ToString("G7", Inv));
					first = false;
				}
				sb.Append(';').Append(start % Pts1H).Append(';');
				for (int i = start; i < n; i++)
				{
					if (i > start) sb.Append(',');
					sb.Append(c.Pts[i].ToString("G7", Inv));
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>
		/// The first pass checks every ID line and returns false before any state changes. In the
		/// second pass each line sits in its own try, so a malformed line is skipped and the rest
		/// still load. Unknown tags are ignored.
		/// </summary>
		private bool ParseSaveString(string[] lines)
		{
			// Make sure this file belongs to the current game before touching anything
			string mine = SaveIdentity();
			foreach (string l in lines)
			{
				if (l.StartsWith("ID;"))
				{
					if (!SameGame(l.Substring(3).Trim(), mine))
						return false;
				}
			}
			int marketsRestored = 0;
			foreach (string line in lines)
			{
				string[] f = line.Split(';');
				try
				{
					if (f[0] == "R" && f.Length >= 4)
					{
						realized = float.Parse(f[1], Inv);
						minedUsd = float.Parse(f[2], Inv);
						// Clamped so a saved mining coin always indexes an existing coin.
						mineCoin = Mathf.Clamp(int.Parse(f[3], Inv), 0, coins.Count - 1);
					}
					else if (f[0] == "T" && f.Length >= 6)
					{
						totalGameMin = long.Parse(f[1], Inv);
						nextEventMin = long.Parse(f[2], Inv);
						lastEventMin = long.Parse(f[3], Inv);
						eventDayIdx = long.Parse(f[4], Inv);
						eventsToday = int.Parse(f[5], Inv);
						// The seventh field is optional, so T lines with six fields still load.
						if (f.Length >= 7)
							lastEventWasCrash = (f[6] == "1");
					}
					else if (f[0] == "C" && f.Length >= 5)
					{
						// Coins are matched by symbol, not position; unknown symbols are skipped.
						// pending shares the coin's index.
						int ci = IndexOf(f[1]);
						if (ci < 0) continue;
						coins[ci].Owned = Mathf.Max(0f, float.Parse(f[2], Inv));
						coins[ci].Invested = Mathf.Max(0f, float.Parse(f[3], Inv));
						pending[ci] = Mathf.Max(0f, float.Parse(f[4], Inv));
					}
					else if (f[0] == "RIG" && f.Length >= 3)
					{
						int ri = int.Parse(f[1], Inv);
						if (ri >= 0 && ri < 3)
							rigCount[ri] = Mathf.Max(0, int.Parse(f[2], Inv));
					}
					else if (f[0] == "PC" && f.Length >= 6)
						PcParseLine(f);
					else if (f[0] == "PCH" && f.Length >= 8)
						RigParseLine(f);
					else if (f[0] == "BOX" || f[0] == "PWR")
						MiningParseLine(f);
					else if (f[0] == "BYT" || f[0] == "BYM")
						ByteParseLine(f);
					else if (f[0] == "BMT")
						MeetParseLine(f);
					else if (f[0] == "H" && f.Length >= 7)
					{
						history.Add(new TradeRecord
						{
							Time = f[1], Kind = f[2], Symbol = f[3],
							Units = float.Parse(f[4], Inv), Price = float.Parse(f[5], Inv), Total = float.Parse(f[6], Inv)
						});
					}
					else if (f[0] == "N" && f.Length >= 4)
					{
						// Each item goes to the front, and the list is capped at 12 by dropping
						// the last entry.
						news.Insert(0, new NewsItem { Positive = (f[1] == "1"), Time = f[2], Text = f[3] });
						if (news.Count > 12)
							news.RemoveAt(news.Count - 1);
					}
					else if (f[0] == "M" && f.Length >= 11)
					{
						int ci = IndexOf(f[1]);
						if (ci < 0) continue;
						if (RestoreMarket(coins[ci], f))
							marketsRestored++;
					}
				}
				catch { }
			}
			return true;
		}

		/// <summary>
		/// A non-positive anchor or fewer than two recent points rejects the line before the coin
		/// changes, leaving it to be seeded by LoadSession. The sparse samples plus the first
		/// recent point form nodes. Each consecutive pair is filled with Pts1H bridged points, then
		/// the recent points follow, and the front is trimmed to MaxPoints. Three samples give four
		/// nodes, hence three bridges.
		/// </summary>
		private bool RestoreMarket(Coin c, string[] f)
		{
			float anchor = float.Parse(f[2], Inv);
			if (anchor <= 0f) return false;
			var hourly = ParseList(f[8]);
			int headStart = int.Parse(f[9], Inv);
			var recent = ParseList(f[10]);
			if (recent.Count < 2) return false;
			c.Anchor = anchor;
			c.Trend = float.Parse(f[3], Inv);
			c.EventDrift = float.Parse(f[4], Inv);
			c.EventTicks = int.Parse(f[5], Inv);
			c.VolBoost = float.Parse(f[6], Inv);
			c.VolBoostTicks = int.Parse(f[7], Inv);
			c.Pts.Clear();
			var nodes = new List<float>(hourly);
			nodes.Add(recent[0]);
			// The coin's DailyVol divided by Coin.SqrtDay is the noise scale passed to every
			// bridge.
			float sigma = c.DailyVol / Coin.SqrtDay;
			for (int i = 0; i < nodes.Count - 1; i++)
				AppendBridge(c.Pts, nodes[i], nodes[i + 1], Pts1H, sigma);
			c.Pts.AddRange(recent);
			if (c.Pts.Count > MaxPoints)
				c.Pts.RemoveRange(0, c.Pts.Count - MaxPoints);
			return true;
		}

		private static void AppendBridge(List<float> dst, float a, float b, int steps, float sigma)
		{
			// a geometric random walk that arrives exactly at b at the end
			float la = Mathf.Log(Mathf.Max(a, 1e-12f));
			// Prices are floored at 1e-12 so the logarithm is always defined.
			float lb = Mathf.Log(Mathf.Max(b, 1e-12f));
			float[] w = new float[steps + 1];
			for (int i = 1; i <= steps; i++)
				w[i] = w[i - 1] + Coin.Gauss() * sigma;
			// Subtracting t times the walk's end value pins the noise to zero at both ends, so the
			// path starts exactly at a and heads to b. Only points for t < 1 are added, so b
			// itself comes from the next segment or the recent list. With steps = 2, the middle
			// point is the geometric mean of a and b plus noise.
			for (int i = 0; i < steps; i++)
			{
				float t = (float)i / steps;
				float noisy = w[i] - t * w[steps];
				dst.Add(Mathf.Exp(Mathf.Lerp(la, lb, t) + noisy));
			}
		}

		/// <summary>
		/// Entries that fail to parse or are not positive are dropped silently.
		/// </summary>
		private static List<float> ParseList(string s)
		{
			var r = new List<float>();
			if (string.IsNullOrEmpty(s))
				return r;
			foreach (var p in s.Split(','))
			{
				float v;
				if (float.TryParse(p, NumberStyles.Float, Inv, out v) && v > 0f)
					r.Add(v);
			}
			return r;
		}

		private string DataDir => MelonEnvironment.UserDataDirectory;
		private string SettingsPath => Path.Combine(DataDir, "CryptoTraderSettings.txt");

		/// <summary>
		/// The S line holds, in order, candle mode, events, range, currency index, alert index,
		/// home mining and Spanish, followed by one FAV line per favourite. Any error is ignored.
		/// </summary>
		private void SaveSettings()
		{
			try
			{
				var sb = new StringBuilder();
				sb.Append("S;").Append(candleMode ? 1 : 0).Append(';').Append(eventsOn ? 1 : 0).Append(';').Append(rangeSel).Append(';')
				  .Append(curIdx).Append(';').Append(alertIdx).Append(';').Append(homeMine ? 1 : 0).Append(';')
				  .Append(Lang.Es ? 1 : 0).Append('\n');
				foreach (string s in favs)
					sb.Append("FAV;").Append(s).Append('\n');
				if (!Directory.Exists(DataDir))
					Directory.CreateDirectory(DataDir);
				File.WriteAllText(SettingsPath, sb.ToString());
			}
			catch { }
		}

		/// <summary>
		/// Older, shorter S lines still load. Four fields set the first three options, seven add
		/// currency, alert and home mining, and eight add the language. Indexes are clamped to
		/// their tables, and duplicate favourites are skipped.
		/// </summary>
		private void LoadSettings()
		{
			try
			{
				Lang.Set(Application.systemLanguage == SystemLanguage.Spanish); // default until the player chooses otherwise
				if (!File.Exists(SettingsPath)) return;
				foreach (string line in File.ReadAllLines(SettingsPath))
				{
					string[] f = line.Split(';');
					if (f[0] == "S" && f.Length >= 4)
					{
						candleMode = (f[1] == "1");
						eventsOn = (f[2] == "1");
						int v;
						if (int.TryParse(f[3], NumberStyles.Integer, Inv, out v))
							rangeSel = Mathf.Clamp(v, 0, 3);
						if (f.Length >= 7)
						{
							if (int.TryParse(f[4], NumberStyles.Integer, Inv, out v))
								curIdx = Mathf.Clamp(v, 0, CurSigns.Length - 1);
							if (int.TryParse(f[5], NumberStyles.Integer, Inv, out v))
								alertIdx = Mathf.Clamp(v, 0, AlertSteps.Length - 1);
							homeMine = (f[6] == "1");
						}
						if (f.Length >= 8)
							Lang.Set(f[7] == "1");
					}
					else if (f[0] == "FAV" && f.Length >= 2 && !favs.Contains(f[1]))
						favs.Add(f[1]);
				}
			}
			catch { }
		}

		private string RefCachePath => Path.Combine(DataDir, "CryptoReferencePrices.txt");

		/// <summary>
		/// TIME holds UTC ticks. Only positive prices are kept, and any price loaded marks the
		/// reference prices as live.
		/// </summary>
		private void LoadRefCache()
		{
			try
			{
				if (!File.Exists(RefCachePath)) return;
				foreach (string line in File.ReadAllLines(RefCachePath))
				{
					string[] f = line.Split(';');
					if (f[0] == "TIME" && f.Length >= 2)
					{
						long t;
						if (long.TryParse(f[1], NumberStyles.Integer, Inv, out t))
							refFetched = new DateTime(t, DateTimeKind.Utc);
					}
					else if (f[0] == "P" && f.Length >= 3)
					{
						float p;
						if (float.TryParse(f[2], NumberStyles.Float, Inv, out p) && p > 0f)
							refPrices[f[1]] = p;
					}
				}
				if (refPrices.Count > 0)
				{
					refLive = true;
					refStatus = "CoinGecko prices from " + refFetched.ToLocalTime().ToString("dd MMM HH:mm", Inv);
				}
			}
			catch { }
		}

		private void SaveRefCache()
		{
			try
			{
				var sb = new StringBuilder();
				sb.Append("TIME;").Append(refFetched.Ticks).Append('\n');
				foreach (var kv in refPrices)
					sb.Append("P;").Append(kv.Key).Append(';').Append(kv.Value.ToString("R", Inv)).Append('\n');
				if (!Directory.Exists(DataDir))
					Directory.CreateDirectory(DataDir);
				File.WriteAllText(RefCachePath, sb.ToString());
			}
			catch { }
		}
		/// <summary>
		/// refFetching allows only one download at a time. It is cleared in the routine's finally
		/// block.
		/// </summary>
		private void FetchReferencePrices(bool applyToMarket)
		{
			if (refFetching)
				return;
			refFetching = true;
			refStatus = "Downloading prices from CoinGecko...";
			MelonCoroutines.Start(this.FetchRoutine(applyToMarket));
		}

		/// <summary>
		/// Joins every coin's id with commas onto the base URL, with a 12-second timeout. The
		/// request is sent before the try, because C# does not allow yield return inside a try that
		/// has a catch.
		/// </summary>
		private IEnumerator FetchRoutine(bool applyToMarket)
		{
			var ids = new StringBuilder();
			foreach (var c in coins)
			{
				if (ids.Length > 0) ids.Append(',');
				ids.Append(c.GeckoId);
			}
			var req = UnityEngine.Networking.UnityWebRequest.Get(GeckoUrl + ids);
			req.timeout = 12;
			req.SetRequestHeader("Accept", "application/json");
			yield return req.SendWebRequest();
			try
			{
				if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
				{
					// HTTP 429 gets a rate-limit message; other failures show the request error.
					string why = (req.responseCode == 429L) ? "rate limit reached, try again later" : (req.error ?? "no connection");
					refStatus = (refLive ? "Using saved prices. " : "Using built-in prices. ") + "Download failed: " + why;
					LoggerInstance.Msg("Reference prices not updated (" + why + ").");
				}
				else
				{
					int found = 0;
					string body = req.downloadHandler.text ?? "";
					foreach (var c in coins)
					{
						// Each coin's "usd" value is pulled out with a regular expression instead
						// of a JSON parser. Coins missing from the reply keep their previous
						// reference price.
						var m = Regex.Match(body, "\"" + Regex.Escape(c.GeckoId) + "\"\\s*:\\s*\\{\\s*\"usd\"\\s*:\\s*([0-9eE\\.\\-\\+]+)");
						float v;
						if (m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.Float, Inv, out v) && v > 0f)
						{
							refPrices[c.Symbol] = v;
							found++;
						}
					}
					if (found > 0)
					{
						refFetched = DateTime.UtcNow;
						refLive = true;
						SaveRefCache();
						refStatus = "CoinGecko prices from " + refFetched.ToLocalTime().ToString("dd MMM HH:mm", Inv) + " (" + found + " coins)";
						LoggerInstance.Msg("Downloaded real-world reference prices for " + found + " coins.");
						// Prices are pushed into the market only when the caller asked for it and
						// a save is loaded.
						if (applyToMarket && sessionLoaded)
							ApplyReferenceToMarket();
					}
					else
					{
						refStatus = "Download returned no prices, keeping current ones";
					}
				}
			}
			catch (Exception e)
			{
				refStatus = "Price download failed";
				LoggerInstance.Warning("Reference price download failed: " + e.Message);
			}
			finally
			{
				refFetching = false;
				req.Dispose();
				forceRefresh = true;
			}
		}

		/// <summary>
		/// Only non-stable coins change, and only their Anchor is set; current prices and history
		/// stay as they are.
		/// </summary>
		private void ApplyReferenceToMarket()
		{
			foreach (var c in coins)
			{
				if (c.Stable)
					continue;
				float r;
				if (refPrices.TryGetValue(c.Symbol, out r) && r > 0f)
					c.Anchor = r;
			}
			Toast("Market will now drift toward real-world prices", cAccent);
		}

		/// <summary>
		/// timeMode 0 means not yet decided, 1 means game clock and 2 means real time, and real
		/// time stays until ResetSession. On the game clock the first reading only sets a baseline.
		/// Going from 1430 to 5 gives -1425 + 1440 = 15 ticks. Failed reads add up dt, and after 8
		/// seconds the market switches to real time: one tick per second, at most five per call,
		/// with the remainder left in realTickTimer.
		/// </summary>
		private void UpdateMarketClock(float dt)
		{
			if (timeMode != 2)
			{
				int dailyMinutes;
				if (TryReadDailyMinutes(out dailyMinutes))
				{
					if (timeMode != 1)
					{
						timeMode = 1;
						LoggerInstance.Msg("Market runs on the in-game clock.");
					}
					timeFailTimer = 0f;
					if (lastDaily < 0)
					{
						lastDaily = dailyMinutes;
						return;
					}
					int delta = dailyMinutes - lastDaily;
					if (delta == 0)
						return;
					if (delta < 0)
						delta += 1440; // midnight rollover
					lastDaily = dailyMinutes;
					RunTicks(delta);
					return;
				}
				timeFailTimer += dt;
				if (timeFailTimer < 8f)
					return; // keep trying to read the in-game clock for a while
				timeMode = 2;
				LoggerInstance.Warning("Could not read the in-game clock, using real time (1 market minute per second).");
			}
			realTickTimer += dt;
			int n = 0;
			while (realTickTimer >= 1f && n < 5)
			{
				realTickTimer -= 1f;
				n++;
			}
			if (n > 0)
				RunTicks(n);
		}

		/// <summary>
		/// Clamped to MaxCatchUp. When more than ByteLogMax ticks run, batch mode passes the flag
		/// to CheckEvent, skips price alerts and logs one summary.
		/// </summary>
		private void RunTicks(int n)
		{
			n = Mathf.Clamp(n, 0, MaxCatchUp);
			catchUpEventFired = false;
			bool batch = n > ByteLogMax;
			for (int i = 0; i < n; i++)
				DoTick(batch);
			if (batch)
				LoggerInstance.Msg("Market caught up " + n + " in-game minutes.");
		}

		/// <summary>
		/// The TimeManager type is resolved once, first by full name, then by scanning for a
		/// TimeManager in an Il2CppScheduleOne namespace, and cached in timeType. DailyMinSum is
		/// accepted only within [0, 100000); any exception returns false.
		/// </summary>
		private bool TryReadDailyMinutes(out int minutes)
		{
			minutes = 0;
			try
			{
				if (timeType == null)
				{
					var asm = typeof(HomeScreen).Assembly;
					timeType = asm.GetType("Il2CppScheduleOne.GameTime.TimeManager");
					if (timeType == null)
					{
						foreach (var t in SafeTypes(asm))
							if (t.Name == "TimeManager" && (t.Namespace != null) && t.Namespace.StartsWith("Il2CppScheduleOne"))
							{
								timeType = t;
								break;
							}
					}
					if (timeType == null)
						return false;
				}
				var tm = GetNetworkSingleton(timeType);
				if (tm == null)
					return false;
				var dms = GetMember(tm, "DailyMinSum");
				if (dms == null)
					return false;
				minutes = Convert.ToInt32(dms, Inv);
				return minutes >= 0 && minutes < 100000;
			}
			catch
			{
				return false;
			}
		}

		private string ClockAgo(int minutesAgo)
		{
			if (timeMode != 1 || lastDaily < 0 || timeType == null)
				return null;
			try
			{
				// Wraps into 0..1439 even when negative: lastDaily 30 with minutesAgo 90 gives
				// (-60 % 1440 + 1440) % 1440 = 1380.
				int m = (int)((((long)lastDaily - minutesAgo) % 1440L + 1440L) % 1440L);
				if (miTo24 == null) miTo24 = FindStatic(timeType, "Get24HourTimeFromMinSum", typeof(int));
				if (miTo12 == null) miTo12 = FindStatic(timeType, "Get12HourTime", typeof(float));
				if (miTo24 == null || miTo12 == null)
					return null;
				object t24 = InvokeStatic(miTo24, m);
				if (t24 == null)
					return null;
				object t12 = InvokeStatic(miTo12, Convert.ToSingle(t24, Inv));
				return t12 as string;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Days are 1-based and counted from totalGameMin, so 3000 minutes is day 3. The clock time
		/// is appended only when ClockAgo can produce it.
		/// </summary>
		private string GameStamp()
		{
			string t = ClockAgo(0);
			long day = totalGameMin / 1440L + 1L;
			return (t == null) ? ("Day " + day) : ("Day " + day + ", " + t);
		}

		/// <summary>
		/// Every non-stable coin starts at its anchor times a random 0.88 to 1.12 factor; stable
		/// coins start exactly at the anchor. Every step then shares one Gaussian draw across the
		/// list, so coins seeded together move together.
		/// </summary>
		private void SeedCoins(List<Coin> list, int n)
		{
			foreach (var c in list)
			{
				c.Pts.Clear();
				c.Trend = 0f;
				c.EventTicks = 0;
				c.VolBoostTicks = 0;
				c.Pts.Add(c.Anchor * (c.Stable ? 1f : UnityEngine.Random.Range(0.88f, 1.12f)));
			}
			for (int i = 0; i < n; i++)
			{
				float common = Coin.Gauss();
				foreach (var c in list)
					c.Step(common);
			}
		}

		/// <summary>
		/// One market minute: every coin steps with a shared draw, mining and events advance, and
		/// the chart caches are marked dirty.
		/// </summary>
		private void DoTick(bool batch)
		{
			float common = Coin.Gauss();
			foreach (var c in coins)
				c.Step(common);
			totalGameMin += 1L;
			MineMinute();
			if (viewOffset > 0)
				viewOffset++;
			CheckEvent(batch);
			if (!batch)
				CheckPriceAlerts();
			chartDirty = true;
			sparkDirty = true;
		}

		/// <summary>
		/// An exponential wait: EventCooldown plus EventMeanExtra times -ln u, with u clamped so
		/// the logarithm stays finite; u = 0.5 adds about 0.693 of EventMeanExtra. The wait is
		/// capped at EventMaxGap minus up to 600 random minutes, then rounded and held to at least
		/// EventCooldown.
		/// </summary>
		private void ScheduleNextEvent(long from)
		{
			float u = Mathf.Clamp(UnityEngine.Random.value, 0.0001f, 0.9999f);
			float interval = EventCooldown - Mathf.Log(u) * EventMeanExtra;
			interval = Mathf.Min(interval, EventMaxGap - UnityEngine.Random.Range(0f, 600f));
			nextEventMin = from + Mathf.Max(EventCooldown, Mathf.RoundToInt(interval));
		}
	}
}
