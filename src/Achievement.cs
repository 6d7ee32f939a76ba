using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// One achievement and its progress, saved in a list with BinaryFormatter by AchievementStorage.
/// Progress is a percentage from 0 to 100 and never goes down: a lower value (a weaker game, a
/// broken day streak) keeps the best one, so a completed achievement and its skin stay unlocked.
/// </summary>
[Serializable]
public class Achievement
{
    private class Definition
    {
        public string id;
        public string playGamesId;
        public int countTarget;
        public string description;

        public Definition(string id, string playGamesId, int countTarget, string description)
        {
            this.id = id;
            this.playGamesId = playGamesId;
            this.countTarget = countTarget;
            this.description = description;
        }
    }

    // The index order is fixed: AchievementManager.HandleGameReport and NoAdsHandler (index 7)
    // address achievements by position. Each id is the name of its Play Games constant.
    private static readonly Definition[] Definitions =
    {
        new Definition(nameof(GPGSIds.achievement_score_50_points_in_a_game), GPGSIds.achievement_score_50_points_in_a_game, 50, "Score 50 points in a game"),
        new Definition(nameof(GPGSIds.achievement_score_200_points_in_a_game), GPGSIds.achievement_score_200_points_in_a_game, 200, "Score 200 points in a game"),
        new Definition(nameof(GPGSIds.achievement_succeed_50_perfect_in_a_game), GPGSIds.achievement_succeed_50_perfect_in_a_game, 50, "Succeed 50 perfects in a game"),
        new Definition(nameof(GPGSIds.achievement_play_15_games), GPGSIds.achievement_play_15_games, 15, "Play 15 games"),
        // ConsecutivePlayingDayTraker counts days in a row after the first, so coming back the
        // next day makes 1.
        new Definition(nameof(GPGSIds.achievement_come_back_tomorrow), GPGSIds.achievement_come_back_tomorrow, 1, "Come back tomorrow"),
        new Definition(nameof(GPGSIds.achievement_resume_a_game_5_times), GPGSIds.achievement_resume_a_game_5_times, 5, "Resume a game 5 times"),
        new Definition(nameof(GPGSIds.achievement_resume_a_game_20_times), GPGSIds.achievement_resume_a_game_20_times, 20, "Resume a game 20 times"),
        new Definition(nameof(GPGSIds.achievement_buy_no_ads), GPGSIds.achievement_buy_no_ads, 1, "Buy no ads"),
        new Definition(nameof(GPGSIds.achievement_score_500_points_in_a_game), GPGSIds.achievement_score_500_points_in_a_game, 500, "Score 500 points in a game"),
        new Definition(nameof(GPGSIds.achievement_play_with_5_different_balls), GPGSIds.achievement_play_with_5_different_balls, 5, "Play with 5 different balls"),
        new Definition(nameof(GPGSIds.achievement_play_3_consecutive_days), GPGSIds.achievement_play_3_consecutive_days, 3, "Play 3 consecutive days"),
        // The first checkpoint reads "SPEED 1", so passing N checkpoints reaches speed N.
        new Definition(nameof(GPGSIds.achievement_achieve_speed_5), GPGSIds.achievement_achieve_speed_5, 5, "Achieve speed 5"),
        new Definition(nameof(GPGSIds.achievement_achieve_speed_10), GPGSIds.achievement_achieve_speed_10, 10, "Achieve speed 10"),
        new Definition(nameof(GPGSIds.achievement_jump_2000_tiles), GPGSIds.achievement_jump_2000_tiles, 2000, "Jump 2000 tiles"),
        new Definition(nameof(GPGSIds.achievement_succeed_2000_perfect), GPGSIds.achievement_succeed_2000_perfect, 2000, "Succeed 2000 perfects"),
        new Definition(nameof(GPGSIds.achievement_play_7_consecutive_days), GPGSIds.achievement_play_7_consecutive_days, 7, "Play 7 consecutive days"),
        // Every ball but the default one (not counted by DifferentPlayerUsedTraker) and this
        // achievement's own ball, which it unlocks: one ball per other achievement.
        new Definition(nameof(GPGSIds.achievement_play_with_all_balls), GPGSIds.achievement_play_with_all_balls, 16, "Play with all balls"),
    };

    public static readonly string[] Ids = Definitions.Select(d => d.id).ToArray();

    private float _percentCompleted;

    public Achievement(string id, float percentCompleted)
    {
        this.id = id;
        this._percentCompleted = percentCompleted;
    }

    public string id { get; private set; }

    public bool isNew { get; private set; }

    public bool needReportProgress { get; private set; }

    /// <summary>
    /// 0 to 100. A higher value flags the achievement for a progress report, and marks it new
    /// when it reaches 100 for the first time.
    /// </summary>
    public float percentCompleted
    {
        get { return _percentCompleted; }
        set
        {
            if (value <= _percentCompleted) return;
            bool wasCompleted = completed;
            _percentCompleted = value;
            needReportProgress = true;
            if (completed && !wasCompleted) isNew = true;
        }
    }

    public bool completed { get { return _percentCompleted >= 100; } }

    public int countTarget { get { return definition.countTarget; } }

    /// <summary>
    /// The count the percentage stands for, rounded down; the small margin absorbs float error so
    /// that a percentage made from a whole count gives that count back.
    /// </summary>
    public int currentCount
    {
        get { return Math.Min(countTarget, (int)Math.Floor(_percentCompleted * countTarget / 100.0 + 0.001)); }
    }

    public string description { get { return definition.description; } }

    private Definition definition { get { return Definitions.First(d => d.id == id); } }

    public void MarkAsNotNew()
    {
        isNew = false;
    }

    /// <summary>
    /// Sends the current percentage to Play Games; a success clears needReportProgress unless the
    /// progress moved again meanwhile.
    /// </summary>
    public void ReportProgress(Action<bool> callback)
    {
        float reported = _percentCompleted;
        Social.ReportProgress(definition.playGamesId, reported, success =>
        {
            if (success && reported == _percentCompleted) needReportProgress = false;
            if (callback != null) callback(success);
        });
    }

    /// <summary>
    /// Maps a Play Games achievement id to the id used here; an unknown id comes back unchanged.
    /// </summary>
    public static string RemapAndroidIdToCrossPlatformId(string androidId)
    {
        var match = Definitions.FirstOrDefault(d => d.playGamesId == androidId);
        return match != null ? match.id : androidId;
    }
}
