// Stands in for the Google Play Games plug-in (GooglePlayGames): a local player who always signs in, has no friends
// and sees no scores; the platform makes itself Social.Active when activated.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public string userName => authenticated ? "Player" : string.Empty;

        public string id => authenticated ? SystemInfo.deviceUniqueIdentifier : string.Empty;

        public string Email => authenticated ? "player@example.com" : string.Empty;

        public IUserProfile[] friends => new IUserProfile[0];

        public bool authenticated { get; internal set; }

        /// <summary>
        /// Always succeeds at once, unlike the plug-in, whose sign-in can fail.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback(true);
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesClientConfiguration _configuration;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();

        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Null until Activate, unlike the plug-in, which makes a default instance when read first.
        /// </summary>
        public static PlayGamesPlatform Instance { get; private set; }

        public ILocalUser localUser => _localUser;

        public ISavedGameClient SavedGame { get; }

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            SavedGame = configuration.SavedGamesEnabled ? new SavedGameClient() : null;
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => _configuration = configuration;

        public static PlayGamesPlatform Activate()
        {
            Instance = Instance ?? new PlayGamesPlatform(_configuration);
            Social.Active = Instance;
            return Instance;
        }

        public bool IsAuthenticated() => _localUser.authenticated;

        public void SignOut() => _localUser.authenticated = false;

        public string GetUserId() => _localUser.id;

        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
            LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            callback(new LeaderboardScoreData(leaderboardId, ResponseStatus.Success));
        }

        public void LoadScores(string leaderboardId, Action<IScore[]> callback) => callback(new IScore[0]);

        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback) => callback(new IUserProfile[0]);

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }
    }
}
