// Stands in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): calls go to the active platform,
// which a platform plug-in sets when it activates itself.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadScores(string leaderboardId, Action<IScore[]> callback);
        void LoadUsers(string[] userIds, Action<IUserProfile[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>
        /// Null until set, so the calls below throw; Unity supplies a default platform.
        /// </summary>
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active.localUser;

        public static void LoadScores(string leaderboardId, Action<IScore[]> callback) => Active.LoadScores(leaderboardId, callback);

        public static void LoadUsers(string[] userIds, Action<IUserProfile[]> callback) => Active.LoadUsers(userIds, callback);

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();

        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
