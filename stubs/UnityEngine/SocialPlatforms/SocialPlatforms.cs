// Stand-in for Unity's UnityEngine.SocialPlatforms interfaces and UnityEngine.Social. The default
// platform signs nobody in: authentication answers false, loads answer empty, reports answer
// false; nothing is sent anywhere. Answers are delivered at once.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        Offline
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string title { get; }
        string achievedDescription { get; }
        string unachievedDescription { get; }
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; set; }
        int rank { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }

    /// <summary>
    /// Unity's Local, the platform Social.Active holds until another is set: no account, no service.
    /// </summary>
    public class Local : ISocialPlatform
    {
        private readonly LocalUser user = new LocalUser();

        public virtual ILocalUser localUser { get { return user; } }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            if (callback != null)
                callback(new IUserProfile[0]);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null)
                callback(new IAchievement[0]);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        private class LocalUser : ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return ""; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return UserState.Offline; } }

            /// <summary>
            /// Answers false at once, so nobody is ever signed in here; Unity's Local instead signs
            /// a fixed sample user in and answers true.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get { return active ?? (active = new Local()); }
            set { active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Active.LoadAchievements(callback);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }
    }
}
