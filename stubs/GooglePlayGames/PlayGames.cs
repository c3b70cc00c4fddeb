// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi). No account
// and no service: sign-in answers false, loads answer empty, reports answer false; nothing is sent
// anywhere. Answers are delivered at once.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    /// <summary>Values above zero are successes, as CommonTypesUtil reads them.</summary>
    public enum ResponseStatus
    {
        Success = 1,
        NotAuthorized = -3
    }

    public enum LeaderboardStart
    {
        TopScores = 1
    }

    public enum LeaderboardCollection
    {
        Public = 1
    }

    public enum LeaderboardTimeSpan
    {
        AllTime = 3
    }

    public class LeaderboardScoreData
    {
        internal LeaderboardScoreData()
        {
            Scores = new IScore[0];
        }

        public IScore[] Scores { get; private set; }
        /// <summary>Null: nobody is signed in.</summary>
        public IScore PlayerScore { get; private set; }
    }

    public struct PlayGamesClientConfiguration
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
    public class PlayGamesUserProfile : IUserProfile
    {
        private readonly string displayName;
        private readonly string playerId;

        protected PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
        {
            this.displayName = displayName;
            this.playerId = playerId;
        }

        public string userName { get { return displayName; } }
        public string id { get { return playerId; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Online; } }
    }

    /// <summary>The local player, never signed in here.</summary>
    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        internal PlayGamesLocalUser()
            : base("", "", "")
        {
        }

        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }
    }

    public class PlayGamesAchievement : IAchievement, IAchievementDescription
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get { return percentCompleted >= 100.0; } }
        public string title { get; private set; }
        public string achievedDescription { get; private set; }
        public string unachievedDescription { get; private set; }
    }

    /// <summary>Answers as Unity's Local platform does: no account, no service.</summary>
    public class PlayGamesPlatform : Local
    {
        internal static PlayGamesPlatform instance;

        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform();
        }

        /// <summary>Makes this platform Social.Active.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public override ILocalUser localUser { get { return user; } }

        /// <summary>Answers with no scores and no player score.</summary>
        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            if (callback != null)
                callback(new LeaderboardScoreData());
        }
    }
}
