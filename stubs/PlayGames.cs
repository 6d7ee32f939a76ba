// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi) and Unity's Social API
// (UnityEngine.Social, UnityEngine.SocialPlatforms): activating Play Games makes it Social's platform; sign-in
// succeeds; reported progress is kept for the life of the process (never lowered) and returned by LoadAchievements.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Social here starts with no platform, so Social.localUser and its other calls throw a
    /// NullReferenceException until PlayGamesPlatform.Activate sets one; Unity's Social falls back
    /// to a default platform instead. Sign-in always succeeds at once. LoadAchievements lists only
    /// the achievements reported in this process, each at its highest reported progress, while Play
    /// Games lists every achievement of the game.
    /// </summary>
    public interface IAchievement
    {
        string id { get; }
        float percentCompleted { get; }
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }
}

namespace UnityEngine
{
    /// <summary>Hands every call on to the active platform (set by PlayGamesPlatform.Activate).</summary>
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active.localUser;

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) =>
            Active.ReportProgress(achievementID, progress, callback);
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        private static readonly Dictionary<string, double> progressById = new Dictionary<string, double>();
        private static PlayGamesPlatform instance;

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Debug.Log("[PlayGames] InitializeInstance");
            instance = new PlayGamesPlatform();
        }

        internal static void ResetStub() => progressById.Clear();

        public static PlayGamesPlatform Activate()
        {
            Debug.Log("[PlayGames] Activate");
            Social.Active = instance ?? (instance = new PlayGamesPlatform());
            return instance;
        }

        public ILocalUser localUser => this;

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[PlayGames] Authenticate -> signed in");
            callback?.Invoke(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] achievements = progressById.Select(p => (IAchievement)new Achievement(p.Key, (float)p.Value)).ToArray();
            Debug.Log("[PlayGames] LoadAchievements -> " + achievements.Length);
            callback?.Invoke(achievements);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double kept;
            progressById.TryGetValue(achievementID, out kept);
            progressById[achievementID] = Math.Max(kept, progress);
            Debug.Log("[PlayGames] ReportProgress " + achievementID + " " + progress);
            callback?.Invoke(true);
        }

        private class Achievement : IAchievement
        {
            public Achievement(string id, float percentCompleted)
            {
                this.id = id;
                this.percentCompleted = percentCompleted;
            }

            public string id { get; }
            public float percentCompleted { get; }
        }
    }
}
