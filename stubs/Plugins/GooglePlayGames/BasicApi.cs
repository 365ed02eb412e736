// Stands in for the Google Play Games plug-in's basic API (GooglePlayGames.BasicApi): configuration, leaderboard
// request values and results.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public bool SavedGamesEnabled { get; private set; }

        public class Builder
        {
            private bool _savedGames;

            public Builder EnableSavedGames()
            {
                _savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { SavedGamesEnabled = _savedGames };
        }
    }

    public enum ResponseStatus
    {
        Success,
        SuccessWithStale,
        LicenseCheckFailed,
        InternalError,
        NotAuthorized,
        VersionUpdateRequired,
        Timeout
    }

    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    public enum LeaderboardStart
    {
        TopScores,
        PlayerCentered
    }

    public enum LeaderboardCollection
    {
        Public
    }

    public enum LeaderboardTimeSpan
    {
        AllTime
    }

    public class LeaderboardScoreData
    {
        public string Id { get; }
        public ResponseStatus Status { get; }
        public bool Valid => Status == ResponseStatus.Success || Status == ResponseStatus.SuccessWithStale;

        public LeaderboardScoreData(string id, ResponseStatus status)
        {
            Id = id;
            Status = status;
        }
    }
}
