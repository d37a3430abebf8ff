/*
 * Drives the supplier character Byte through scripted player commands and checks the chat text,
 * meeting state, save lines, compass markers and spawned body that result. ByteSteps holds the
 * command sequences the tests share: buying a coin in the phone app, playing the introduction chat
 * to "Deal.", and walking up to the spawned body. Each test builds its own session in a using
 * block, so it is disposed even when an assert fails. The test that edits the meeting spots puts
 * them back in a finally block. Replies and waits run in the order given, and each assert depends
 * on the waits before it.
 */
using System.Text.RegularExpressions;
using CryptoMod;
using Game;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI.Compass;
using UnityEngine;
using Xunit;
using static System.FormattableString;

namespace Tests
{
    // The steps the Byte tests share, as the player takes them.
    static class ByteSteps
    {
        /// <summary>
        /// The reply that asks Byte for a meeting once the introduction is done. Sending it again
        /// while a meeting is pending, or after a cancellation, brings a refusal text instead of a
        /// new meeting.
        /// </summary>
        public const string Ask = "reply Ok, what have you got?";

        // Buys `units` of the second popular coin (Ethereum) in the phone app.
        public static void Buy(Play p, string units) => p.App("click PageHome/Fav1", "type PageCoin/Qty " + units, "click PageCoin/Round#1", "phone");

        // Byte's first texts asked for by another mod, then the chat played to "Deal.".
        public static void Introduce(Play p) =>
            p.Do("api ByteTextNow", "wait 6", "reply What kind of parts?", "wait 16", "reply Deal.", "wait 2");

        /// <summary>
        /// GameObject.Find only returns active objects, so this is null whenever Byte is not
        /// spawned. The cancel and no-show tests rely on that.
        /// </summary>
        public static GameObject Body() => GameObject.Find("CryptoTrader_Supplier");

        // Walks up to Byte (2 m in front on his level), looks at him; returns what `interact` printed.
        public static string ToByte(Play p, bool interact = true)
        {
            // Only z is offset by 2, so the player ends up 2 m along world +z from the body
            // whichever way Byte faces. Invariant keeps the decimal point a dot in every culture
            // so the go command parses.
            var b = Body().transform.position;
            p.Do(Invariant($"go {b.x} {b.y} {b.z + 2}"), "wait 1", "look CryptoTrader_Supplier");
            // With interact false the helper only walks and looks, and returns an empty string.
            return interact ? p.Do("interact", "screen") : "";
        }
    }

    public class ByteTests
    {
        /// <summary>
        /// Returns the printed message list. Tests search it for its "them:", "me:", "reply&gt;"
        /// and "send&gt;" lines, or compare it whole.
        /// </summary>
        static string Chat(Play p) => p.Do("msgs");

        [Fact]
        public void UnlockedByteTextsIntroducesHimselfAndTheChatSurvivesSaveAndLoad()
        {
            // Rank Hoodlum plus a 0.2 purchase meets both unlock conditions that the Theory below
            // breaks one at a time.
            using var p = new Play();
            p.Do("set rank Hoodlum");
            ByteSteps.Buy(p, "0.2");
            // No text after 14 waited but one after 10 more, which pins the first message's delay
            // between those two points.
            p.Do("wait 14");
            Assert.DoesNotContain("them:", Chat(p));
            p.Do("wait 10");
            var o = Chat(p);
            // The sender shows as Unknown until the player asks who it is. The three reply choices
            // must appear in this order.
            Assert.Contains("== Unknown (unread) [Supplier]\n  them: yo. heard you're into crypto.", o);
            Assert.Contains("reply> Who is this?\n  reply> What kind of parts?\n  reply> Not interested.", o);
            p.Do("reply Who is this?", "wait 20");
            o = Chat(p);
            Assert.Contains("== Byte", o);
            Assert.Contains("them: call me Byte.", o);
            Assert.Contains("reply> Deal.\n  reply> Sounds shady.", o);
            p.Do("reply Sounds shady.", "wait 3");
            o = Chat(p);
            Assert.Contains("me: Sounds shady.\n  them: it is. that's why it's cheap.\n  send> Ok, what have you got?", o);
            p.Do("save", "leave", "load save", "wait 2");
            // Comparing the whole log string proves the history, including the pending send
            // choice, comes back exactly after reload.
            Assert.Equal(o, Chat(p));
            var lines = p.SaveLines;
            // Single throws if the save has no BYT line or more than one. Only the leading fields
            // of that line are pinned.
            Assert.StartsWith("BYT;4;1;-1;", lines.Single(l => l.StartsWith("BYT;")));
            // The BYM line count is pinned at 11, so adding or dropping a chat line in this script
            // changes the expected number.
            Assert.Equal(11, lines.Count(l => l.StartsWith("BYM;")));
        }

        /// <summary>
        /// Each row meets one unlock condition and fails the other, so Byte must stay silent in
        /// both.
        /// </summary>
        [Theory]
        [InlineData("Newcomer", "0.2")]   // spent enough, rank too low
        [InlineData("Hoodlum", "0.1")]    // rank enough, spent under $300
        public void ByteStaysQuietBelowHoodlumOrUnder300Spent(string rank, string units)
        {
            using var p = new Play();
            p.Do("set rank " + rank);
            ByteSteps.Buy(p, units);
            // Confirms the buy succeeded, so the silence below cannot come from a failed purchase.
            Assert.Contains("GetOwned = " + units, p.Do("api GetOwned ETH"));   // the purchase went through
            p.Do("wait 40");
            Assert.DoesNotContain("them:", Chat(p));
            Assert.Contains("stage: NotMet", p.Do("api ByteChatState"));
        }

        [Fact]
        public void NotInterestedBringsTheOfferBackADayLater()
        {
            using var p = new Play();
            // ByteTextNow starts his texts with no rank or purchase set up.
            p.Do("api ByteTextNow", "wait 6", "reply Not interested.", "wait 5");
            Assert.Contains("them: you'll think about me when the power bill comes.", Chat(p));
            Assert.Contains("stage: Ignored", p.Do("api ByteChatState"));
            // The refusal reply had 5 waited after it, so the returning offer is bracketed between
            // 1405 and 1465 waited. It restarts the chat at the first reply choice.
            p.Do("wait 1400");
            Assert.DoesNotContain("still mining", Chat(p));
            p.Do("wait 60");
            var o = Chat(p);
            Assert.Contains("them: still mining on stock parts?\n  them: offer's still open.\n  reply> Who is this?", o);
        }

        [Fact]
        public void AskedByteSetsAMeetingWithQuestAndMarkersAndWaitsThere()
        {
            using var p = new Play();
            ByteSteps.Introduce(p);
            // One call sends the ask, waits, and prints messages, meeting state and screen
            // together into a single output.
            var o = p.Do(ByteSteps.Ask, "wait 10", "msgs", "api MeetingState", "screen");
            // Captures hour, minutes and am/pm for the start (groups 1-3) and for the end (groups
            // 4-6).
            var m = Regex.Match(o, @"Meeting at spot \d+, (\d+):(\d\d)(am|pm) - (\d+):(\d\d)(am|pm) \(he is there now\)");
            Assert.True(m.Success, o);
            // Converts a captured time to minutes after midnight. The % 12 maps 12 to 0, so
            // 12:15am gives 15, 12:15pm gives 735, and 3:30pm gives 3*60+30+720 = 930.
            int Min(int i) => int.Parse(m.Groups[i].Value) % 12 * 60 + int.Parse(m.Groups[i + 1].Value) + (m.Groups[i + 2].Value == "pm" ? 720 : 0);
            // The meeting start falls on a quarter hour.
            Assert.Equal(0, Min(1) % 15);
            // Adding 1440 before the modulo keeps the window length positive across midnight. For
            // example, 11:00pm (1380) to 1:00am (60) gives (60-1380+1440)%1440 = 120.
            Assert.Equal(120, (Min(4) - Min(1) + 1440) % 1440);
            Assert.Contains("send> I need parts.\n  send> Where are you?\n  send> Can't make it.", o);
            Assert.Contains("QuestHUD_Meet Byte/Text: Meet Byte (", o);
            // Single throws if the meeting marker is missing or duplicated. Its position is then
            // matched against the map POIs.
            var spot = GameObject.FindObjectsOfType<Transform>().Single(t => t.name == "CryptoTrader_MeetMarker").position;
            // Exactly one compass element exists while the meeting is pending, and a POI sits
            // within 0.01 of the marker.
            Assert.Single(CompassManager.Instance.Elements);
            Assert.Contains(GameObject.FindObjectsOfType<POI>(), x => Vector3.Distance(x.transform.position, spot) < 0.01f);
            Assert.Contains("Spawned at", CryptoTraderApi.SupplierLog);
            Assert.Contains("notification: Meet Byte - Byte is waiting until", p.Do("reply Where are you?", "wait 8", "status"));
            Assert.Contains("them: there's a crate over there.", p.Do("reply I need parts.", "wait 8", "msgs"));

            ByteSteps.ToByte(p, interact: false);
            var body = ByteSteps.Body();
            // The offset is flattened to the horizontal so a height difference does not lower the
            // dot product. A dot above 0.9 means he faces the player within about 26 degrees.
            var toMe = GameHost.Find("Player").transform.position - body.transform.position;
            toMe.y = 0;
            Assert.True(Vector3.Dot(body.transform.forward, toMe.normalized) > 0.9f);
            Assert.Equal("Buy from Byte", InteractionManager.Instance.HoveredObject.message);
            // After being switched off, the body is active again one wait later.
            body.SetActive(false);
            p.Do("wait 1");
            Assert.True(body.activeSelf);
            // Interacting with him opens the shop screen.
            Assert.Contains("== CryptoTrader_ByteShop", p.Do("interact", "screen"));
        }

        [Fact]
        public void CantMakeItCancelsForSixHoursAndThePlayersTextsSurviveReload()
        {
            using var p = new Play();
            ByteSteps.Introduce(p);
            p.Do(ByteSteps.Ask, "wait 10", "reply Where are you?", "wait 8", "reply Can't make it.", "wait 5");
            var o = Chat(p);
            // The player's three texts must appear in order, each followed by at least one of
            // Byte's lines, with his reply closing the log.
            Assert.Matches(@"me: Ok, what have you got\?\n(  them: .*\n)+  me: Where are you\?\n(  them: .*\n)+  me: Can't make it\.\n  them: ", o);
            // 3[45]\d matches 340 to 359 minutes still to go, just under the 6 hours (360) named
            // in his refusal text, with the test's waits already elapsed.
            Assert.Matches(@"No meeting \(he is busy for 3[45]\d more", p.Do("api MeetingState"));
            // Cancelling removes the body and clears the compass.
            Assert.Null(ByteSteps.Body());
            Assert.Empty(CompassManager.Instance.Elements);
            p.Do("save", "leave", "load save", "wait 2");
            Assert.Equal(o, Chat(p));
            Assert.Contains("try again in 6 hours.", p.Do(ByteSteps.Ask, "wait 5", "msgs"));
        }

        [Fact]
        public void NoShowEndsInScoldingAndADayCooldown()
        {
            using var p = new Play();
            ByteSteps.Introduce(p);
            p.Do(ByteSteps.Ask, "wait 10");
            Assert.NotNull(ByteSteps.Body());
            p.Do("wait 180");
            // Several wordings are accepted because the scolding text may be any one of these.
            Assert.Matches("you didn't show|you didn't come|two hours", Chat(p));
            // 1[34]\d\d matches 1300 to 1499 minutes of remaining busy time.
            Assert.Matches(@"No meeting \(he is busy for 1[34]\d\d more", p.Do("api MeetingState"));
            Assert.Null(ByteSteps.Body());
        }

        [Fact]
        public void PendingMeetingIsSavedAndRestoredAndNotAskedTwice()
        {
            using var p = new Play();
            ByteSteps.Introduce(p);
            p.Do(ByteSteps.Ask, "wait 10");
            // Snapshot of the meeting state, compared after the reload.
            var before = CryptoTraderApi.MeetingState;
            p.Do("save");
            // Anchored at both ends, so an added or missing field fails. Each field is pinned only
            // to digit shape, apart from the -1 and the trailing 0.
            Assert.Matches(@"^BMT;1;\d;\d+;\d+;-1;\d;0$", p.SaveLines.Single(l => l.StartsWith("BMT;")));
            p.Do("leave", "load save", "wait 1");
            Assert.Equal(before, CryptoTraderApi.MeetingState);
            Assert.NotNull(ByteSteps.Body());
            Assert.Contains("QuestHUD_Meet Byte", p.Do("screen"));
            // Any of three refusal wordings shows the meeting is not set up twice.
            Assert.Matches("already got a meeting|one thing at a time|you forgot already", p.Do(ByteSteps.Ask, "wait 3", "msgs"));
        }

        [Fact]
        public void AMeetingInTheSewersHasItsNoticeAndByteComesOnlyUnseen()
        {
            using var p = new Play();
            // The spot list is restored in finally, so later sessions see every spot even when an
            // assert here fails.
            try
            {
                // Only the built-in sewer spot is left, so Byte picks it.
                p.Do(new[] { "api ResetMeetSpots" }.Concat(Enumerable.Repeat("api RemoveMeetSpot 1", 6)).ToArray());
                ByteSteps.Introduce(p);
                // 27 m from the spot, looking at it: he does not pop up under the player's eyes.
                var o = p.Do("go 71.89 0 0", ByteSteps.Ask, "wait 10", "status", "msgs");
                // Seen from 27 m while looking at the spot, he does not spawn. Turning to the wall
                // lets him appear within one wait.
                Assert.Null(ByteSteps.Body());
                p.Do("look Wall_North", "wait 1");
                Assert.NotNull(ByteSteps.Body());
                Assert.Contains("notification: Byte is in the sewers - The meeting spot is underground - find a way down", o);
                // Searching only after the player's ask makes sure "sewers" comes from Byte's
                // reply, not from earlier text.
                Assert.Contains("sewers", o.Substring(o.IndexOf("me: Ok, what have you got?")));
                // For the sewer spot "Where are you?" is not offered, while "Can't make it." still
                // is.
                Assert.DoesNotContain("send> Where are you?", o);
                Assert.Contains("send> Can't make it.", o);
            }
            finally { p.Do("api ResetMeetSpots"); }
        }

        [Fact]
        public void LookChangedThroughTheApiIsWornAtTheNextSpawn()
        {
            using var p = new Play();
            // The default look carries an Open Vest in black.
            Assert.Contains("Jacket=Open Vest/Black;", p.Do("api SupplierLook"));
            ByteSteps.Introduce(p);
            // Changes outfit, colour, skin and build, then MeetNow 2 spawns him, so the new look
            // must be applied at that spawn.
            p.Do("api SetSupplierOutfit 7 6", "api SetSupplierColor 7 7", "api SupplierSkin 5", "api SupplierBuild 0.8", "api MeetNow 2", "wait 1");
            Assert.Contains("Dressed in 9 pieces, skin Dark, build 0.8.", CryptoTraderApi.SupplierLog);
            var layers = ByteSteps.Body().GetComponent<Il2CppScheduleOne.AvatarFramework.Avatar>().Appearance.Layers;
            Assert.Contains("Jacket=Tactical Vest/Red", layers);
            // No layer may start with "Hat=".
            Assert.DoesNotContain(layers, l => l.StartsWith("Hat="));
            // The changed look is photographed again; the blank render keeps the fallback (no picture).
            p.Do("wait 31");
            // Counts over all output, so two hits mean the first look and the changed one each
            // produced an empty render.
            Assert.Equal(2, Regex.Matches(p.Out.ToString(), "Byte's photo came out empty").Count);
            Assert.False(CryptoTraderApi.HasSupplierPhoto);
            Assert.Null(CryptoTraderApi.SupplierPortrait);
        }

        [Fact]
        public void LookStringKeepsWhatItCannotRead()
        {
            using var p = new Play();
            // The input mixes an unknown key (Bogus), an unknown item (Cape), a missing colour
            // (Tie Dots), a bad skin (Blue) and an out-of-range build (7).
            p.Do("api SupplierLook Hat=Cap/Red;Bogus=X/Y;Top=Cape/Green;Neck=Tie Dots;Skin=Blue;Build=7");
            var look = p.Do("api SupplierLook");
            Assert.Contains("Hat=Cap/Red;", look);
            // The unknown Top item comes back as T-Shirt but keeps its Green colour, and the
            // missing colour becomes Default.
            Assert.Contains("Top=T-Shirt/Green;", look);
            Assert.Contains("Neck=Tie Dots/Default;", look);
            // Skin Blue comes back as Medium and Build 7 as 1. The quote shows the printed look
            // string ends there.
            Assert.Contains("Skin=Medium;Build=1\"", look);
            Assert.DoesNotContain("Bogus", look);
        }
    }
}
