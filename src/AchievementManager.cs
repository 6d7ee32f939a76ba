/*
 * Keeps the game's local achievement progress and syncs it with the Social platform backed by Play
 * Games. The single instance loads the saved list from AchievementStorage or builds one at zero.
 * Initialize authenticates and merges the remote percentages into the local list, and remote
 * reporting can only happen after it succeeds. After each game, callers fill gameReport and call
 * HandleGameReport, which feeds the persistent trackers, recomputes each achievement by list
 * position, reports, saves and raises the event with the achievements still flagged new.
 * OnNoAdsBought and ResetAllNew change the list outside a game and raise the same event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.SocialPlatforms;


public class AchievementManager
{
    /// <summary>
    /// Receives the achievements whose isNew flag is set at the moment the event is raised, not
    /// only the ones changed by that call.
    /// </summary>
    public delegate void OnNewArchivementCompletedUpdated(Achievement[] newAchievements);

    private static AchievementManager _instance;

    /// <summary>
    /// May stay null: every event send goes through ?., so a null sender just skips the
    /// completed-achievement events.
    /// </summary>
    public Callevel.CallevelEventSender callevelEventSender;

    public event OnNewArchivementCompletedUpdated onNewArchivementCompletedUpdatedDelegate;

    private AchievementStorage _storage;

    /// <summary>
    /// Each tracker reads its count from its own file at construction, keyed by the string given
    /// here, so these totals persist across sessions.
    /// </summary>
    private EventOccurenceCountTraker _nbGamePlayedTraker = new EventOccurenceCountTraker("nb-game-played");
    private EventOccurenceCountTraker _nbGameResumedTraker = new EventOccurenceCountTraker("nb-game-resumed");
    private EventOccurenceCountTraker _nbTilesPassedTraker = new EventOccurenceCountTraker("nb-tiles-passed");
    private EventOccurenceCountTraker _nbPerfectDoneTraker = new EventOccurenceCountTraker("nb-perfect-done");
    private ConsecutivePlayingDayTraker _consecutivePlayingDayTraker = new ConsecutivePlayingDayTraker();
    /// <summary>
    /// The skin id "default" is excluded, so only other skins count toward the different-player
    /// achievements.
    /// </summary>
    private DifferentPlayerUsedTraker _differentPlayerUsedTraker = new DifferentPlayerUsedTraker(new List<string> { "default" }) ;

    bool _authenticated = false;

    public AchievementManager()
    {
        
        _storage = new AchievementStorage();
        this.gameReport = new AchievementGameReport();
        this.endGameNewAchivements = new List<Achievement>();

        // A null result means there is no save file yet. A fresh list is then made with one entry
        // per id in Achievement.Ids at 0 and written at once. HandleGameReport indexes this list
        // by position, so the saved list must keep that id order.
        var achievementsSave = _storage.GetSavedAchievements();
        if (achievementsSave == null)
        {
            this.achievements = Achievement.Ids.Select(c => new Achievement(c, 0)).ToList();
            _storage.SaveAchievements(this.achievements);
        }
        else
        {
            this.achievements = achievementsSave;
        }


        // Activate makes the Play Games platform the one behind Social, which Initialize then uses
        // for authentication and for loading achievements.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    public static AchievementManager instance
    {
        get
        {
            // The first access builds the manager, which reads the save file and initializes Play
            // Games; later accesses return that same object.
            return _instance ?? (_instance = new AchievementManager());
        }
    }


    public List<Achievement> achievements { get; private set; }

    public List<Achievement> endGameNewAchivements { get; private set; }

    public AchievementGameReport gameReport { get; private set; }

    public void Initialize(Callevel.CallevelEventSender callevelEventSender = null, Action callback = null)
    {
        this.callevelEventSender = callevelEventSender;
        // The visit is counted before authentication and whatever its result, so the
        // consecutive-day streak updates even when sign-in fails.
        this._consecutivePlayingDayTraker.OnUserComeBack();

        // The callback is invoked on every path: failed sign-in, an empty remote list, or after
        // the merge even when the merge throws.
        Social.localUser.Authenticate((bool success) =>
        {
            _authenticated = success;
            Debug.Log("Authentication "+success);

            if (success)
            {
                Social.LoadAchievements(achievemeents =>
                {
                    // An empty or null remote list has nothing to merge, but the caller is still
                    // notified.
                    if (achievemeents == null || achievemeents.Length == 0)
                    {
                        if (callback != null) callback();
                        return;
                    }

					try {
						UpdateLocalAchievementWithReomote(achievemeents);
					} catch (Exception e) {
						Crashlytics.RecordCustomException ("AchievementManager Initialize", "catch exception on  UpdateLocalAchievementWithReomote to avoid application crash", e.StackTrace);
					}
                    if (callback != null) callback();
                });
            }
            else
            {
                if (callback != null) callback();
            }
        });
    }

    public void SaveLocally()
    {
        this._storage.SaveAchievements(achievements);
    }

    /// <summary>
    /// Without a successful sign-in nothing is sent and the flags are left as they are, so a later
    /// call can still report them. The list is copied with ToList before iterating, and each
    /// successful report saves the whole list locally.
    /// </summary>
    public void SendAllProgressIfNeeded()
    {
        if (!_authenticated)
        {
            return;
        }

        this.achievements
            .Where(c => c.needReportProgress)
            .ToList()
            .ForEach(c =>
            {
                c.ReportProgress(success =>
                {
                    if (success) this.SaveLocally();
                });
            });
    }

    /// <summary>
    /// Call this after gameReport is filled for the finished game. The trackers are updated first
    /// so the cumulative counts include this game. Each achievement is then recomputed by its fixed
    /// position in the list, and one that goes from not completed to completed is added to
    /// endGameNewAchivements.
    /// </summary>
    public List<Achievement> HandleGameReport()
    {
        this._nbGamePlayedTraker.IncrementOccurence();
        this._nbTilesPassedTraker.IncrementOccurence(this.gameReport.nbTilesPassed);
        this._nbPerfectDoneTraker.IncrementOccurence(this.gameReport.nbPerfect);
        if (this.gameReport.hasResume) this._nbGameResumedTraker.IncrementOccurence();
        if (!String.IsNullOrEmpty(this.gameReport.playerSkinId))
            this._differentPlayerUsedTraker.OnPlayerUsed(this.gameReport.playerSkinId);

        // Cleared per call, so the list only holds achievements completed by this game.
        this.endGameNewAchivements.Clear();

        Achievement achievementToUpdate = this.achievements[0];
        var achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min(this.gameReport.score / achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[1];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min(this.gameReport.score / achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[2];
        achievementWasCompleted = achievementToUpdate.completed;
        // The percent is the ratio capped at 1 and scaled to 100: nbPerfect 3 with countTarget 10
        // gives 30, while 15 against 10 is capped at 100.
        achievementToUpdate.percentCompleted = Math.Min((float)this.gameReport.nbPerfect / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[3];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_nbGamePlayedTraker.count / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[4];
        achievementWasCompleted = achievementToUpdate.completed;
        // All or nothing: 100 once the streak reaches countTarget, otherwise 0, and it falls back
        // to 0 if the streak drops below the target.
        achievementToUpdate.percentCompleted = _consecutivePlayingDayTraker.nbConsecutivePlayingDay >= achievementToUpdate.countTarget ? 100 : 0;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[5];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_nbGameResumedTraker.count / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[6];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_nbGameResumedTraker.count / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        //the noAds achievement is updated else where

        achievementToUpdate = this.achievements[8];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min(this.gameReport.score / achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[9];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_differentPlayerUsedTraker.nbDifferentPlayerUsed / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);


        achievementToUpdate = this.achievements[10];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_consecutivePlayingDayTraker.nbConsecutivePlayingDay / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[11];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)this.gameReport.nbCheckpointPassed / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[12];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)this.gameReport.nbCheckpointPassed / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[13];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_nbTilesPassedTraker.count / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[14];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_nbPerfectDoneTraker.count / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[15];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_consecutivePlayingDayTraker.nbConsecutivePlayingDay / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);

        achievementToUpdate = this.achievements[16];
        achievementWasCompleted = achievementToUpdate.completed;
        achievementToUpdate.percentCompleted = Math.Min((float)_differentPlayerUsedTraker.nbDifferentPlayerUsed / (float)achievementToUpdate.countTarget, 1) * 100;
        if (achievementToUpdate.completed && !achievementWasCompleted) this.endGameNewAchivements.Add(achievementToUpdate);


        // The report is cleared so the next game starts from zero. Progress is sent only when
        // signed in, and the list is saved either way.
        this.gameReport.Reset();
        SendAllProgressIfNeeded();
        SaveLocally();

        this.endGameNewAchivements.ForEach(c => {
            callevelEventSender?.SendAchievementCompletedEvent(c.id);
        });

        // Listeners get every achievement still flagged new, including ones from earlier games not
        // yet cleared by ResetAllNew.
        if (this.onNewArchivementCompletedUpdatedDelegate != null) this.onNewArchivementCompletedUpdatedDelegate(this.achievements.Where(c => c.isNew).ToArray());

        // This is the same list instance that the next call clears, so callers that keep it should
        // copy it.
        return this.endGameNewAchivements;
    }

    public void OnNoAdsBought()
    {
        // Position 7 is the one HandleGameReport leaves alone. The completed event below is sent
        // on each call, even when the achievement was already at 100.
        var achievement = this.achievements[7];
        achievement.percentCompleted = 100;

        if (_authenticated)
        {
            achievement.ReportProgress(success =>
            {
                if (success) this.SaveLocally();
            });
        }

        callevelEventSender?.SendAchievementCompletedEvent(achievement.id);
        this.SaveLocally();
        if (this.onNewArchivementCompletedUpdatedDelegate != null) this.onNewArchivementCompletedUpdatedDelegate(this.achievements.Where(c => c.isNew).ToArray());
    }

    public void ResetAllNew()
    {
        this.achievements.ForEach(c => c.MarkAsNotNew());
        SaveLocally();

        if (this.onNewArchivementCompletedUpdatedDelegate != null) this.onNewArchivementCompletedUpdatedDelegate(this.achievements.Where(c => c.isNew).ToArray());
    }

    /// <summary>
    /// Merges remote percentages into the local list. Each remote id is mapped to the local id, and
    /// the local value is replaced when the remote one is at least as high, so the merge never
    /// lowers progress. For example local 40 and remote 60 give 60, while local 80 and remote 60
    /// keep 80. The file is written once at the end if any entry was taken.
    /// </summary>
    private void UpdateLocalAchievementWithReomote(IAchievement[] remotes)
    {
        var hasChangedSomething = false;
        foreach (var remote in remotes)
        {
            var candidateId = Achievement.RemapAndroidIdToCrossPlatformId(remote.id);
			Achievement local;

			// First throws when no id matches; that remote is recorded and skipped, and the merge
			// goes on with the others.
			try{
				local = this.achievements.First(c => c.id.Equals(candidateId));
			}catch (Exception e){

				Crashlytics.RecordCustomException ("UpdateLocalAchievementWithReomote", "non matching local achievement for: "+remote.id, e.StackTrace);
				continue;
			}
            if (local == null) continue;

            // Equal values also count as a change, so a merge where nothing differs still leads to
            // a save.
            if (local.percentCompleted <= remote.percentCompleted)
            {
                local.percentCompleted = remote.percentCompleted;
                hasChangedSomething = true;
            }
        }

        if (hasChangedSomething) SaveLocally();
    }
}
