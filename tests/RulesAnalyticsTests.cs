// Rules of analytics: events kept offline (the newest 50, across a restart) and sent in order in one
// batch with the next online event; the game report's tries, totals and window of last platforms.
using System;
using System.Linq;
using Callevel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class RulesAnalyticsTests : RulesTest
{
    [Fact]
    public void OfflineEventsKeepTheNewestFiftyAcrossARestartAndGoOutInOrderWithTheNextOnlineEvent()
    {
        var sender = OfflineSender();
        // Fifty-five events are saved while offline, but only the newest fifty are kept, so e0 to
        // e4 are dropped and e5 to e54 remain.
        for (var i = 0; i < 55; i++) sender.SendInAppPurchasedEvent("e" + i);
        var saved = new CallevelEventStorage().GetSavedEvents();
        Assert.Equal(Enumerable.Range(5, 50).Select(i => "e" + i), saved.Select(e => e.value));
        Assert.All(saved, e => Assert.False(e.online));

        // The variable's earlier value is kept so that the finally block can restore it for later
        // tests.
        var web = Environment.GetEnvironmentVariable("STUB_WEB_BASE");
        try
        {
            Environment.SetEnvironmentVariable("STUB_WEB_BASE", BackendStub.Start());
            // A second sender, built offline after the first one's events were saved, acts as the
            // restart.
            var restarted = OfflineSender();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            restarted.SendApplicationStartEvent();
            // Sending an online event empties the stored list at once, before any frame has run.
            Assert.Empty(new CallevelEventStorage().GetSavedEvents());
            // Frames run until 51 backend lines appear: the fifty saved events and then
            // application_start.
            for (var i = 0; i < 300 && Logged("[Backend] event ").Count < 51; i++) Engine.Frame();

            // In each backend line, the third space-separated field is the event type and the
            // fourth is the value; saved events come first, then the new one with an empty value.
            Assert.Equal(Enumerable.Range(5, 50).Select(i => "inapp_purchased").Append("application_start"), Logged("[Backend] event ").Select(l => l.Split(' ')[2]));
            Assert.Equal(Enumerable.Range(5, 50).Select(i => "value=e" + i).Append("value="), Logged("[Backend] event ").Select(l => l.Split(' ')[3]));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_WEB_BASE", web);
        }
    }

    [Fact]
    public void AReportSumsItsTriesEachKeepingItsLastFivePlatformsAndResetLeavesOneEmptyTry()
    {
        var builder = new GameReportBuilder(OfflineSender());
        builder.SetWorldName("SongA");
        for (var i = 0; i < 3; i++) builder.IncrementTryNbTailsPassed();
        builder.IncrementTryNbPerfects().IncrementTryNbPerfects();
        for (var i = 0; i < 7; i++) builder.AddTailDescription(new GameReportBuilder.TailDescription { index = i });
        // AddGameTry closes the standard try (3 tails, 2 perfects, 7 descriptions, 30 s, score 12)
        // and opens one marked as a continue.
        builder.SetTryDuration(30).SetTrScore(12).AddGameTry(GameReportBuilder.GameTry.continueFromRewardVideoStartOrigine);

        builder.IncrementTryNbTailsPassed().IncrementTryNbTailsPassed().AddTailDescription(new GameReportBuilder.TailDescription { index = 7 });
        // The total counts both tries: 3 + 2 = 5.
        Assert.Equal(5, builder.GetTotalPlatformPassed());
        // The second try lasts 20.5 + 24.5 = 45 s, so the report sums to 30 + 45 = 75 s and a
        // score of 12 + 8 = 20.
        builder.IncrementTryDuration(20.5f).IncrementTryDuration(24.5f).SetTrScore(8);
        builder.SendReport().Reset().SendReport();

        var reports = new CallevelEventStorage().GetSavedEvents().Where(e => e.event_type == "game_report_v2").Select(e => JObject.Parse(e.value)).ToList();
        var report = reports[0];
        var tries = (JArray)report["game_tries"];
        Assert.Equal(("SongA", 75f, 20f, 2), ((string)report["world_name"], (float)report["game_duration"], (float)report["score"], tries.Count));
        Assert.Equal(("standard", 3, 2), ((string)tries[0]["start_origine"], (int)tries[0]["nb_tails_passed"], (int)tries[0]["nb_perfect"]));
        // Of indices 0 to 6, only the last five are kept.
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, tries[0]["last_tails_description"].Select(t => (int)t["index"]));
        Assert.Equal(("continue_from_reward_video", 2, 45f), ((string)tries[1]["start_origine"], (int)tries[1]["nb_tails_passed"], (float)tries[1]["game_duration"]));
        Assert.Equal(new[] { 7 }, tries[1]["last_tails_description"].Select(t => (int)t["index"]));

        // After Reset, the report has an empty world name, one try and zero duration.
        Assert.Equal(("", 1, 0f), ((string)reports[1]["world_name"], ((JArray)reports[1]["game_tries"]).Count, (float)reports[1]["game_duration"]));
    }
}
