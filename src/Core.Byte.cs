/*
 * Runs the supplier character Byte's phone chat and the temporary "Meet Byte" quest. Byte's lines
 * and follow-up actions go through a time-ordered queue via ByteSay and ByteThen, each scripted
 * reply list moves byteStage forward, and ByteLog keeps a capped history that ByteAppendSave and
 * ByteParseLine write and read as BYT and BYM lines. The meeting quest is built by hand on an
 * inactive GameObject and kept out of save data. It is refreshed every half second with distance
 * and deadline text, then torn down by MeetKillQuest and MeetClearOldQuests, which also remove
 * leftover quests and orphaned HUD entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        /// <summary>
        /// Rebuilds the conversation's private _sender contact info with the current
        /// SupplierPicture(), then reapplies the known flag so the name shown matches byteKnown. A
        /// failure only logs a warning and leaves the old picture in place.
        /// </summary>
        void ByteRefreshPicture()
        {
            if (byteConv == null) return;
            try { Compat.Set(byteConv, "_sender", new MessageContactInfo(SupplierName, ByteConvId, SupplierPicture(), false, false)); byteConv.SetIsKnown(byteKnown); }
            catch (Exception e) { LoggerInstance.Warning("Could not update Byte's picture: " + e.Message); }
        }

        // ===================== Messages =====================
        void ByteOpening()
        {
            // -1 means no timed retry is pending, so an earlier "not interested" delay is cleared
            // once the opening runs.
            byteNextMin = -1;
            // NotMet gets the full pitch. Any other stage, such as Ignored after a refusal, gets
            // the short reminder.
            if (byteStage == ByteStage.NotMet)
            {
                ByteSay("yo. heard you're into crypto.", 0f);
                ByteSay("trading on your phone is small money. mining is where it's at.", 2.5f);
                ByteSay("i can get you a mining rig and parts. cheap. no receipts.", 2.5f, true);
            }
            else
            {
                ByteSay("still mining on stock parts?", 0f);
                ByteSay("offer's still open.", 2f, true);
            }
            // Queued after the last line, so the stage only becomes Asking and the reply buttons
            // only appear once the final message has been sent.
            ByteThen(delegate
            {
                byteStage = ByteStage.Asking;
                ByteResumeResponses();
            });
        }

        void ByteWhoIsThis()
        {
            ByteSay("friend of a friend.", 1.5f);
            ByteSay("call me Byte.", 2f, true);
            // Queued behind "call me Byte.", so the contact stops showing as unknown only when the
            // name is actually said. ByteTerms then queues its lines after this.
            ByteThen(ByteReveal);
            ByteTerms();
        }

        void ByteWhatParts()
        {
            ByteSay("full mining computers. graphics cards. processors. ASIC miners.", 1.5f);
            ByteSay("stuff that fell off a truck, if you know what i mean.", 2.5f);
            ByteSay("name's Byte.", 2f, true);
            ByteThen(ByteReveal);
            ByteTerms();
        }

        void ByteNotInterested()
        {
            ByteSay("your call.", 1.5f);
            ByteSay("you'll think about me when the power bill comes.", 2.5f, true);
            // The retry time is measured in game minutes from now. For example, totalGameMin 600
            // with ByteRetryDelayMin 120 gives byteNextMin 720.
            ByteThen(delegate
            {
                byteStage = ByteStage.Ignored;
                byteNextMin = totalGameMin + ByteRetryDelayMin;
            });
        }

        void ByteTerms()
        {
            ByteSay("i don't do shops. i don't do deliveries.", 3f);
            ByteSay("we meet in person. you bring cash, you get the box.", 3f);
            ByteSay("text me when you need something.", 2.5f, true);
            ByteThen(delegate
            {
                byteStage = ByteStage.Closing;
                ByteResumeResponses();
            });
        }

        /// <summary>
        /// Sets the flag that is saved, and updates the live chat if it exists. Without a chat, the
        /// flag is applied later by ByteRefreshPicture.
        /// </summary>
        void ByteReveal()
        {
            byteKnown = true;
            if (byteConv != null) byteConv.SetIsKnown(true);
        }

        /// <summary>
        /// Offers the reply buttons for the current stage: three for Asking and two for Closing. In
        /// any other stage the list stays empty and nothing is shown.
        /// </summary>
        void ByteResumeResponses()
        {
            if (byteConv == null) return;
            var list = new List<Response>();
            if (byteStage == ByteStage.Asking)
            {
                list.Add(ByteReply("Who is this?", ByteWhoIsThis));
                list.Add(ByteReply("What kind of parts?", ByteWhatParts));
                list.Add(ByteReply("Not interested.", ByteNotInterested));
            }
            else if (byteStage == ByteStage.Closing)
            {
                // Both closing replies end in Introduced, after which no further scripted replies
                // are offered.
                list.Add(ByteReply("Deal.", delegate { ByteSay("good.", 1.5f, true); ByteThen(delegate { byteStage = ByteStage.Introduced; }); }));
                list.Add(ByteReply("Sounds shady.", delegate { ByteSay("it is. that's why it's cheap.", 2f, true); ByteThen(delegate { byteStage = ByteStage.Introduced; }); }));
            }
            if (list.Count > 0) byteConv.ShowResponses(Compat.GL(list), 0.4f, false);
        }

        Response ByteReply(string text, Action then)
        {
            // The label is translated, but the response id and the logged text use the English
            // source string, so ids stay stable when the language changes.
            return new Response(Lang.T(text), "byte_" + text, Compat.GA(delegate
            {
                ByteLog(true, text, true);                // the player's own message, kept in the log
                then();
            }), false);
        }

        /// <summary>
        /// Wraps a managed lambda into the IL2CPP BoolCheck delegate type that SendableMessage
        /// expects.
        /// </summary>
        static SendableMessage.BoolCheck Check(Func<SendableMessage, bool> f)
        { return DelegateSupport.ConvertDelegate<SendableMessage.BoolCheck>(f); }

        // ===================== Message log and queue =====================

        void ByteLanguageChanged()
        {
            // The log stores untranslated source text, so only the live chat reference is dropped
            // here and byteRetry is zeroed.
            if (byteConv != null) { byteConv = null; byteRetry = 0f; }
            if (supplier != null)
            {
                InteractableObject io = supplier.GetComponent<InteractableObject>();
                // Refreshes the supplier's interaction prompt in the new language. The wording
                // depends on whether Byte is at the meeting spot.
                if (io != null) io.SetMessage(Lang.T(meetByteHere ? "Buy from Byte" : "Talk to Byte"));
            }
        }

        /// <summary>
        /// The message is logged in English when it fires and translated only when sent, so a
        /// reloaded history can be shown in any language.
        /// </summary>
        void ByteSay(string text, float delay, bool endOfGroup = false)
        {
            ByteThen(delegate
            {
                ByteLog(false, text, endOfGroup);
                if (byteConv != null) byteConv.SendMessage(new Message(Lang.T(text), Message.ESenderType.Other, endOfGroup, -1), true, false);
            }, delay);
        }

        /// <summary>
        /// Each entry is scheduled after the latest queued entry or the current queue clock,
        /// whichever is later, plus its delay. With an empty queue at clock 10, delays 0, 2.5 and
        /// 2.5 run at 10, 12.5 and 15, and a following ByteThen with delay 0 also runs at 15.
        /// </summary>
        void ByteThen(Action a, float delay = 0f)
        {
            float last = byteQueue.Count > 0 ? byteQueue[byteQueue.Count - 1].Key : byteQueueClock;
            byteQueue.Add(new KeyValuePair<float, Action>(Mathf.Max(last, byteQueueClock) + delay, a));
        }

        /// <summary>
        /// Drops the oldest entries so at most ByteLogMax lines are kept.
        /// </summary>
        void ByteLog(bool player, string text, bool end)
        {
            byteLog.Add(new ByteLine { Player = player, Text = text, End = end });
            while (byteLog.Count > ByteLogMax) byteLog.RemoveAt(0);
        }

        // ===================== Save =====================
        void ByteAppendSave(StringBuilder sb)
        {
            // BYT fields: stage as an int, known, byteNextMin, read, and CryptoSpent with up to
            // two decimals in the invariant culture.
            sb.Append("BYT;").Append((int)byteStage).Append(';').Append(byteKnown ? 1 : 0).Append(';').Append(byteNextMin).Append(';').Append(byteRead ? 1 : 0).Append(';').Append(CryptoSpent.ToString("0.##", Inv)).Append('\n');
            // One BYM line per log entry. The sender flag is 0 for the player. The text is UTF-8
            // Base64, so semicolons or newlines in it cannot split the fields.
            foreach (ByteLine l in byteLog)
                sb.Append("BYM;").Append(l.Player ? 0 : 1).Append(';').Append(l.End ? 1 : 0).Append(';').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(l.Text))).Append('\n');
        }
        void ByteParseLine(string[] f)
        {
            if (f[0] == "BYT")
            {
                if (f.Length < 5) return;
                // Clamps the stored stage into 0..4, the range of the five stages used in this
                // file.
                byteStage = (ByteStage)Mathf.Clamp(int.Parse(f[1], Inv), 0, 4);
                byteKnown = f[2] == "1";
                byteNextMin = long.Parse(f[3], Inv);
                byteRead = f[4] == "1";
                float spent;
                // A BYT line with only five fields leaves cryptoSpent as it was.
                if (f.Length >= 6 && float.TryParse(f[5], System.Globalization.NumberStyles.Float, Inv, out spent)) cryptoSpent = spent;
            }
            else if (f[0] == "BYM") // the message history, oldest first
            {
                // Goes through ByteLog, so the ByteLogMax cap also applies while loading, and
                // lines must arrive oldest first.
                if (f.Length < 4) return;
                string txt = Encoding.UTF8.GetString(Convert.FromBase64String(f[3]));
                ByteLog(f[1] == "0", txt, f[2] == "1");
            }
        }

        /// <summary>
        /// Returns every Byte and meeting-unlock value to its fresh state. byteRead is true so no
        /// unread mark remains, and any live conversation is removed through DropConversation
        /// before its reference is cleared.
        /// </summary>
        void ByteReset()
        {
            byteStage = ByteStage.NotMet;
            byteKnown = false;
            byteRead = true;
            byteNextMin = -1;
            byteLog.Clear();
            byteQueue.Clear();
            byteQueueClock = 0f;
            byteRetry = 0f;
            byteForce = false;
            cryptoSpent = -1f;
            byteUnlocked = false;
            byteUnlockCheck = 0f;
            if (byteConv != null) DropConversation(byteConv);
            byteConv = null;
            byteSendable = null;
        }

        // ===================== API =====================
        internal void ApiByteTextNow() { if (byteStage == ByteStage.NotMet || byteStage == ByteStage.Ignored) byteForce = true; }
        /// <summary>
        /// Reads sessionLoaded before the reset, because ByteReset does not touch it.
        /// </summary>
        internal void ApiByteRestart()
        {
            bool live = sessionLoaded;
            ByteReset();
            if (live) byteRetry = 0f;
        }
        internal string ApiByteState()
        {
            // Example output: "stage: Asking, known as Byte, 6 messages, next text in 30 game min"
            // when byteNextMin is 500 and totalGameMin is 470. The remaining time never goes below
            // 0.
            string s = "stage: " + byteStage + (byteKnown ? ", known as Byte" : ", shown as Unknown") + ", " + byteLog.Count + " messages";
            if (byteNextMin >= 0) s += ", next text in " + Mathf.Max(0f, byteNextMin - totalGameMin) + " game min";
            if (byteConv == null) s += " (chat not created yet)";
            return s;
        }

        // ===================== Meeting quest =====================
        static bool IsMeetQuest(Quest x)
        {
            // Matches by GameObject name. Any exception from touching a destroyed object counts as
            // no match.
            try { return x != null && x.gameObject != null && x.gameObject.name == MeetQuestName; } catch { return false; }
        }

        /// <summary>
        /// Returns false when the quest cannot be built, and the failure log says a plain marker is
        /// used instead. Any previous meeting quest and stray copies are removed first, so only one
        /// exists.
        /// </summary>
        bool MeetCreateQuest(Transform target)
        {
            if (meetQuest != null) { MeetKillQuest(meetQuest); meetQuest = null; }
            MeetClearOldQuests();
            Quest q = null;
            try
            {
                Quest template = QuestTemplate();                    // a real quest's icon and marker prefabs
                if (template == null) return false;
                GameObject go = new GameObject(MeetQuestName);
                // Components added to an inactive object don't run Awake until it is activated,
                // which gives time to set fields first.
                go.SetActive(false);                                 // asleep until entries and events are set up
                q = go.AddComponent<Quest>();
                // Sets autoInitialize to false so the quest waits for the explicit InitializeQuest
                // call below.
                SetMember(q, "autoInitialize", false);
                q.IconPrefab = template.IconPrefab;
                q.PoIPrefab = template.PoIPrefab;
                q.TrackOnBegin = true;
                q.AutoStartFirstEntry = true;
                q.AutoCompleteOnAllEntriesComplete = false;
                q.PlayQuestCompleteSound = true;
                q.CompletionXP = 0;
                if (q.Entries == null) q.Entries = Compat.GL<QuestEntry>(new List<QuestEntry>());
                FillEvents(q);                                       // before the object wakes
                go.SetActive(true);
                meetQuestTitle = "Meet Byte";
                q.InitializeQuest(Lang.T("Meet Byte"), Lang.T("Byte is waiting with his stock. Bring cash."),
                    new QuestEntryData[] { new QuestEntryData(Lang.T("Be there before " + MeetClock(meetEnd) + (MeetInSewers ? " - in the sewers" : "")), EQuestState.Inactive) },
                    Guid.NewGuid().ToString());
                // Without an entry there is nothing to mark on the map, so the half-built quest is
                // removed.
                if (q.Entries.Count == 0) { MeetKillQuest(q); return false; }
                // The entries created by InitializeQuest also get their null UnityEvents filled.
                foreach (QuestEntry ent in q.Entries)
                    FillEvents(ent);
                // Keep it out of save data.
                try
                {
                    var all = Singleton<Il2CppScheduleOne.Persistence.SaveManager>.Instance.Saveables;
                    // Walks backwards so RemoveAt doesn't skip the element that slides into the
                    // removed slot. Matching is by native pointer, not by wrapper identity.
                    for (int i = all.Count - 1; i >= 0; i--)
                    {
                        var sp = all[i];
                        if (sp != null && sp.Pointer == q.Pointer) all.RemoveAt(i);
                    }
                }
                catch (Exception e) { LoggerInstance.Warning("Meeting quest save: " + e.Message); }
            }
            catch (Exception e) { LoggerInstance.Warning("Meeting quest failed, using a plain marker: " + e.Message + " | " + Trace(e)); MeetKillQuest(q); return false; }

            QuestEntry entry = q.Entries[0];
            // Each setup step runs in its own try through MeetStep, so a failing step is logged
            // and the rest still run.
            MeetStep("marker", delegate
            {
                entry.PoILocation = target;
                entry.AutoCreatePoI = true;
                entry.AutoUpdatePoILocation = false;
                entry.CreatePoI();
            });
            MeetStep("track", delegate { q.SetIsTracked(true); });
            MeetStep("begin", delegate { q.Begin(false); });
            MeetStep("entry", delegate { if (entry.State != EQuestState.Active) entry.SetState(EQuestState.Active, false); });
            meetQuest = q;
            meetQuestTimer = 0f;
            // Zeroing the timer and passing 1 second makes the first title and distance refresh
            // happen immediately.
            MeetUpdateQuest(1f);
            return true;
        }

        void MeetStep(string what, Action a)
        {
            try { a(); }
            catch (Exception e) { LoggerInstance.Warning("Meeting quest (" + what + "): " + e.Message + " | " + Trace(e)); }
        }

        static string Trace(Exception ex)
        {
            // Flattens the stack trace to one line and caps it at 400 characters to keep log
            // entries short.
            string s = (ex.StackTrace ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            return s.Length > 400 ? s.Substring(0, 400) : s;
        }

        // Unfilled UnityEvent fields would surface later in Quest.Start as NullReferenceException.
        static void FillEvents(object o)
        {
            if (o == null) return;
            // Walks from the concrete type up to, but not including, MonoBehaviour. Any null field
            // whose type derives from UnityEventBase gets a new instance. Abstract and open
            // generic event types are skipped because they can't be created.
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    try { if (!typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.FieldType.ContainsGenericParameters) continue; if (f.GetValue(o) == null) f.SetValue(o, Activator.CreateInstance(f.FieldType)); }
                    catch { }
                }
            }
            // Same treatment for public, non-indexed properties that can be both read and written.
            // Errors on single members are ignored.
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    try { if (p.GetIndexParameters().Length != 0 || !p.CanRead || !p.CanWrite) continue; if (!typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(p.PropertyType) || p.PropertyType.IsAbstract || p.PropertyType.ContainsGenericParameters) continue; if (p.GetValue(o, null) == null) p.SetValue(o, Activator.CreateInstance(p.PropertyType), null); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// When ended is true the quest has already finished through Complete or Cancel, so End and
        /// the journal and detail cleanup are skipped. The HUD is read first, before End can change
        /// it.
        /// </summary>
        void MeetKillQuest(Quest q, bool ended = false)
        {
            if (q == null) return;
            Component hud = null;
            try { hud = q.hudUI; } catch { }
            if (!ended)
            {
                try { q.End(); } catch { }
                // These methods are looked up by reflection and called only if present, including
                // non-public ones.
                foreach (string m in new[] { "DestroyJournalEntry", "DestroyDetailDisplay" })
                    try { MethodInfo mi = typeof(Quest).GetMethod(m, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance); if (mi != null) mi.Invoke(q, null); } catch { }
            }
            // Each teardown step is wrapped on its own, so the quest is still unregistered and
            // destroyed if the HUD or a marker fails.
            try { if (hud != null && hud.gameObject != null) UnityEngine.Object.Destroy(hud.gameObject); } catch { }
            try
            {
                if (q.Entries != null) foreach (QuestEntry ent in q.Entries)
                        if (ent != null && ent.PoI != null)
                            UnityEngine.Object.Destroy(ent.PoI.gameObject);
            }
            catch { }
            try { Quest.Quests.Remove(q); Quest.ActiveQuests.Remove(q); } catch { }
            try { UnityEngine.Object.Destroy(q.gameObject); } catch { }
        }

        // Remove every other "Meet Byte" quest, and any quest HUD that no longer has a quest behind it.
        void MeetClearOldQuests()
        {
            try
            {
                var stale = new List<Quest>();
                // Gathers every meeting quest except the current one, both from the registered
                // list and from scene objects, without duplicates.
                foreach (Quest q in Quest.Quests)
                {
                    Quest mq = IsMeetQuest(q) ? Compat.As<Quest>(q) : null;
                    if (mq != null && mq != meetQuest) stale.Add(mq);
                }
                foreach (Quest q in UnityEngine.Object.FindObjectsOfType<Quest>()) // including quests not yet registered
                    if (IsMeetQuest(q) && q != meetQuest && !stale.Contains(q)) stale.Add(q);
                foreach (Quest q in stale) MeetKillQuest(q);
            }
            catch { }
            try
            {
                // Also removes HUD entries whose quest is gone or is a stale meeting quest.
                foreach (QuestHUDUI hud in UnityEngine.Object.FindObjectsOfType<QuestHUDUI>())
                {
                    Quest q = null;
                    try { q = hud.Quest; } catch { }
                    if (q == null || (IsMeetQuest(q) && q != meetQuest))
                        UnityEngine.Object.Destroy(hud.gameObject);
                }
            }
            catch { }
        }

        string MeetEntryTitle()
        {
            // Falls back to the bare title when meetSpot is not a valid index into MeetSpots.
            if (meetSpot < 0 || meetSpot >= MeetSpots.Count) return "Meet Byte";
            float d = FlatDist(MeetSpots[meetSpot].Pos, PlayerPosition());
            // Distance is flat and rounded, so 23.6 m shows as " (24m)".
            string dist = " (" + Mathf.RoundToInt(d) + "m)";
            if (meetByteHere) return "Byte is waiting - until " + MeetClock(meetEnd) + dist;
            return "Meet Byte before " + MeetClock(meetEnd) + (MeetInSewers ? " (sewers)" : "") + dist;
        }

        void MeetUpdateQuest(float dt)
        {
            if (meetQuest == null || meetQuest.Entries == null || meetQuest.Entries.Count == 0) return;
            meetQuestTimer -= dt;
            // Throttled: after each refresh the timer is set to 0.5 s, so the work runs at most
            // twice a second.
            if (meetQuestTimer > 0f) return;
            meetQuestTimer = 0.5f;
            try
            {
                // Uses 999 when there is no valid spot, which also keeps the HUD shown by the rule
                // below.
                float d = (meetSpot >= 0 && meetSpot < MeetSpots.Count) ? FlatDist(MeetSpots[meetSpot].Pos, PlayerPosition()) : 999f;
                string title = "Meet Byte (" + Mathf.RoundToInt(d) + "m)";
                string entryTitle = meetByteHere ? "Byte is waiting until " + MeetClock(meetEnd) : "Be there before " + MeetClock(meetEnd) + (MeetInSewers ? " - in the sewers" : "");
                bool changed = false;
                if (meetQuestTitle != title)
                {
                    meetQuestTitle = title;
                    changed = true;
                    SetMember(meetQuest, "title", Lang.T(title));
                }
                string localized = Lang.T(entryTitle);
                if (meetQuest.Entries[0].Title != localized)
                {
                    meetQuest.Entries[0].SetEntryTitle(localized);
                    changed = true;
                }
                // UpdateHUDUI is called only when the title or the entry text actually changed.
                if (changed) meetQuest.UpdateHUDUI();
                Component hud = meetQuest.hudUI; // hidden close to the meeting spot
                if (hud != null)
                {
                    // Hysteresis: a visible HUD hides below 10 m, and a hidden one returns only
                    // above 14 m. At 12 m it keeps whatever state it had, which prevents flicker
                    // at the edge.
                    bool want = hud.gameObject.activeSelf ? d >= 10f : d > 14f;
                    if (hud.gameObject.activeSelf != want) hud.gameObject.SetActive(want);
                }
            }
            catch { }
        }

        void MeetEndQuest(bool done)
        {
            if (meetQuest == null) MeetClearOldQuests();
            else
            {
                // meetQuest is cleared before teardown so MeetClearOldQuests treats nothing as
                // current.
                Quest q = meetQuest;
                meetQuest = null;
                bool ended = false;
                // ended is set only if Complete or Cancel returned normally. Otherwise
                // MeetKillQuest still calls End itself.
                try { if (done) q.Complete(); else q.Cancel(); ended = true; } catch { }
                MeetKillQuest(q, ended);
                MeetClearOldQuests();                                        // and any "Meet Byte" left over from before
            }
        }
    }
}
