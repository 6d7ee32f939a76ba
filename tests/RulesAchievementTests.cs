// Rules of achievements and what they rest on: completion from a game report (new only once, never
// lowered, cumulative counts kept across launches), the no-ads one, the merge with Play Games, the
// trackers' files, and the saves that must survive a damaged file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Callevel;
using UnityEngine;
using Xunit;

/// <summary>
/// Achievement rules are exercised on AchievementManager and its storage directly, without scenes.
/// Play fills the manager's game report and runs HandleGameReport, Percents rounds progress to two
/// decimals for comparison, and Relaunch clears the singleton's private instance so the next access
/// builds a new manager that has to read back what was saved. Trackers are checked by building new
/// instances with the same names and reading their counts; LastVisit rewrites the day tracker's
/// private storage to place the last visit in the past. Broken save files are written last to check
/// that each loader returns defaults and that later saves still round-trip.
/// </summary>
public class RulesAchievementTests : RulesTest
{
    static readonly string[] Ids = Achievement.Ids;

    static AchievementManager Relaunch()
    {
        // Setting the private static field to null makes AchievementManager.instance create a new
        // manager.
        typeof(AchievementManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return AchievementManager.instance;
    }

    static List<Achievement> Play(AchievementManager manager, float score, int perfects, int tiles, int checkpoints, bool resume, string skin)
    {
        var report = manager.gameReport;
        (report.score, report.nbPerfect, report.nbTilesPassed, report.nbCheckpointPassed, report.hasResume, report.playerSkinId) = (score, perfects, tiles, checkpoints, resume, skin);
        // ToList runs the handling at once and keeps the achievements completed by this game.
        return manager.HandleGameReport().ToList();
    }

    /// <summary>
    /// Rounding to two decimals makes thirds comparable; 100 / 15 = 6.666… becomes 6.67.
    /// </summary>
    static float[] Percents(AchievementManager manager, params int[] indices) => indices.Select(i => (float)Math.Round(manager.achievements[i].percentCompleted, 2)).ToArray();

    [Fact]
    public void AGameCompletesEachAchievementOnceKeepsTheBestProgressAndCountsAcrossGamesAndLaunches()
    {
        var manager = AchievementManager.instance;
        manager.Initialize(OfflineSender());
        Achievement[] notified = null;
        manager.onNewArchivementCompletedUpdatedDelegate += a => notified = a;

        // A 60 point game completes the achievements at indices 0 and 11, and the delegate gets
        // the same two.
        var first = Play(manager, 60, 10, 30, 5, true, "ball3");
        Assert.Equal(new[] { Ids[0], Ids[11] }, first.Select(a => a.id));
        Assert.Equal(new[] { 100f, 30f, 20f, 6.67f, 20f, 5f, 12f, 20f, 100f, 50f, 1.5f, 0.5f }, Percents(manager, 0, 1, 2, 3, 5, 6, 8, 9, 11, 12, 13, 14));
        // Handling the report resets it, so the next game starts from zero.
        Assert.Equal(0, manager.gameReport.score);
        Assert.Equal(new[] { Ids[0], Ids[11] }, notified.Select(a => a.id));

        // A weaker game lowers nothing and completes nothing again; counts add up; the default ball is not counted.
        var second = Play(manager, 30, 0, 30, 0, false, "default");
        Assert.Empty(second);
        // Per-game counts add up: index 3 goes from 6.67 to 13.33, and index 13 gains 1.5 for
        // every 30 tiles, 1.5 then 3.
        Assert.Equal(new[] { 100f, 30f, 20f, 13.33f, 20f, 20f, 100f, 3f }, Percents(manager, 0, 1, 2, 3, 5, 9, 11, 13));
        Assert.Equal(new[] { Ids[0], Ids[11] }, notified.Select(a => a.id));

        manager.ResetAllNew();
        // ResetAllNew notifies again with nothing new.
        Assert.Empty(notified);
        manager.OnNoAdsBought();
        Assert.True(manager.achievements[7].completed);
        Assert.Equal(new[] { Ids[7] }, notified.Select(a => a.id));

        var events = new CallevelEventStorage().GetSavedEvents().Where(e => e.event_type == "achievement_completed");
        // Completion events are stored in the order the achievements were completed.
        Assert.Equal(new[] { Ids[0], Ids[11], Ids[7] }, events.Select(e => e.value));

        // Signed in, completed progress went to Play Games.
        var remote = new Dictionary<string, float>();
        Social.LoadAchievements(all => remote = all.ToDictionary(a => a.id, a => a.percentCompleted));
        Assert.Equal(100f, remote[GPGSIds.achievement_score_50_points_in_a_game]);

        var relaunched = Relaunch();
        Assert.True(relaunched.achievements[0].completed);
        Play(relaunched, 0, 0, 30, 0, false, null);
        // After the relaunch, a third game brings index 3 to 20 and index 13 to 4.5, so the counts
        // were saved.
        Assert.Equal(new[] { 100f, 20f, 4.5f }, Percents(relaunched, 0, 3, 13));
    }

    [Fact]
    public void SigningInTakesHigherRemoteProgressAndKeepsHigherLocalProgress()
    {
        var manager = AchievementManager.instance;
        manager.achievements[1].percentCompleted = 50;
        // An id this game does not know is skipped; the merge goes on with the others.
        Social.ReportProgress("achievement_of_another_game", 100, _ => { });
        Social.ReportProgress(GPGSIds.achievement_play_15_games, 60, _ => { });
        Social.ReportProgress(GPGSIds.achievement_score_200_points_in_a_game, 20, _ => { });

        var initialized = false;
        manager.Initialize(OfflineSender(), () => initialized = true);
        Assert.True(initialized);
        // Index 1 keeps its local 50 over the remote 20; index 3 takes the remote 60.
        Assert.Equal(new[] { 50f, 60f }, Percents(manager, 1, 3));
        // The merged value is saved, so a relaunched manager reads 60.
        Assert.Equal(60f, Relaunch().achievements[3].percentCompleted);
    }

    [Fact]
    public void ANewPlayerWithoutRemoteProgressIsInitializedAndAchievementsCompleteWithoutAnEventSender()
    {
        var manager = AchievementManager.instance;
        var initialized = false;
        // No sender is passed: initialization still completes and achievements still complete.
        manager.Initialize(callback: () => initialized = true);
        Assert.True(initialized);

        manager.OnNoAdsBought();
        // No ads was already bought, so only the score achievement is new for this game.
        Assert.Equal(new[] { Ids[0] }, Play(manager, 60, 0, 0, 0, false, null).Select(a => a.id));
        Assert.True(manager.achievements[7].completed);
    }

    static void LastVisit(DateTime when, int days)
    {
        // The day tracker's storage is private, so its fields are set and saved through
        // reflection.
        var storage = Get<object>(new ConsecutivePlayingDayTraker(), "_storage");
        storage.GetType().GetField("lastCommingDate").SetValue(storage, when);
        storage.GetType().GetField("consecutiveDays").SetValue(storage, days);
        Call(storage, "Save");
    }

    static int ComeBack()
    {
        var tracker = new ConsecutivePlayingDayTraker();
        tracker.OnUserComeBack();
        return tracker.nbConsecutivePlayingDay;
    }

    [Fact]
    public void TrackersKeepTheirCountsInTheirOwnFiles()
    {
        var games = new EventOccurenceCountTraker("games");
        games.IncrementOccurence(3);
        games.IncrementOccurence();
        // A new tracker with the same name reads the saved 4; another name has its own count.
        Assert.Equal(4, new EventOccurenceCountTraker("games").count);
        Assert.Equal(0, new EventOccurenceCountTraker("tiles").count);

        var balls = new DifferentPlayerUsedTraker(new List<string> { "default" });
        foreach (var ball in new[] { "a", "a", "default", "b" }) balls.OnPlayerUsed(ball);
        // The default ball is not counted, and a repeated ball counts once: a, a, default, b gives
        // 2.
        Assert.Equal(2, new DifferentPlayerUsedTraker().nbDifferentPlayerUsed);

        Assert.Equal(0, ComeBack());
        LastVisit(DateTime.Now.AddDays(-1), 2);
        // A visit yesterday with 2 days makes 3; a gap of two days brings the streak back to 0.
        Assert.Equal(3, ComeBack());
        Assert.Equal(3, new ConsecutivePlayingDayTraker().nbConsecutivePlayingDay);
        LastVisit(DateTime.Now.AddDays(-2), 3);
        Assert.Equal(0, ComeBack());
    }

    [Fact]
    public void ASecondLaunchTheSameDayKeepsTheStreak()
    {
        LastVisit(DateTime.Now.AddDays(-1), 2);
        Assert.Equal(3, ComeBack());
        // A second visit on the same day leaves the streak at 3.
        Assert.Equal(3, ComeBack());
    }

    [Fact]
    public void SavesFallBackToDefaultsOnADamagedFile()
    {
        var folder = Application.persistentDataPath;
        File.WriteAllText(folder + "/ballSkin.dat", "{\"selectedSkin\":");
        File.WriteAllText(folder + "/iapData.dat", "not json");
        // Each save file is cut short or is not JSON.
        File.WriteAllText(folder + "/tutorial.dat", "{{");
        Assert.Equal("default", BallSkinStorage.loadFromFile("default").selectedSkin);
        Assert.Empty(IAPStorage.loadFromFile().unlockedIAPs);
        Assert.False(TutorialPersistance.loadFromFile().hasPlayedTutorial);

        // An empty JSON object still yields an empty list of purchases.
        File.WriteAllText(folder + "/iapData.dat", "{}");
        Assert.Empty(IAPStorage.loadFromFile().unlockedIAPs);

        // After damaged files, normal saves write and read back as usual.
        new BallSkinStorage { selectedSkin = "ball2" }.saveToFile();
        new IAPStorage { unlockedIAPs = { "noads" } }.saveToFile();
        new TutorialPersistance { hasPlayedTutorial = true }.saveToFile();
        Assert.Equal("ball2", BallSkinStorage.loadFromFile("default").selectedSkin);
        Assert.Equal(new[] { "noads" }, IAPStorage.loadFromFile().unlockedIAPs);
        Assert.True(TutorialPersistance.loadFromFile().hasPlayedTutorial);
    }
}
