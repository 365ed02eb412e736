// Stands in for the Spellbook Cloud service's work: players, cloud keys, scores and blobs, kept in memory per game name.
using System;
using System.Collections.Generic;
using System.Linq;
using Spellbook.Cloud.Library;

namespace Spellbook.Cloud.Server
{
    public class SbCloudMemoryServer : ISbCloudServer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Game> _games = new Dictionary<string, Game>();
        private int _nextBlobId = 1;

        /// <summary>
        /// The clock scores are stamped and the time windows measured with.
        /// </summary>
        public Func<DateTime> Now = () => DateTime.UtcNow;

        private class Game
        {
            public readonly Dictionary<string, Player> PlayersByKey = new Dictionary<string, Player>();
            public readonly List<Player> Players = new List<Player>();
        }

        private class Player
        {
            public int Id;
            public string Name;
            public string Secret;
            public readonly Dictionary<string, Score> Scores = new Dictionary<string, Score>();
            public readonly Dictionary<int, SbCloudBlob> Blobs = new Dictionary<int, SbCloudBlob>();

            public SbCloudPlayer ToCloud()
            {
                return new SbCloudPlayer(Id, Name);
            }
        }

        private class Score
        {
            public int Value;
            public DateTime Time;
        }

        private class FailedException : Exception
        {
            public FailedException(string reason)
                : base(reason)
            {
            }
        }

        private SbCloudRequestResult Run(SbCloudRequest request, Func<Game, SbCloudRequestResult> work)
        {
            lock (_lock)
            {
                Game game;
                if (!_games.TryGetValue(request.GameName, out game))
                    _games[request.GameName] = game = new Game();
                try
                {
                    return work(game);
                }
                catch (FailedException e)
                {
                    return new SbCloudResultFailed(request.RequestId, e.Message);
                }
            }
        }

        private static Player ByKey(Game game, string cloudKey)
        {
            Player player;
            if (!game.PlayersByKey.TryGetValue(cloudKey, out player))
                throw new FailedException("Unknown cloud key " + cloudKey);
            return player;
        }

        private static Player ById(Game game, int playerId)
        {
            Player player = game.Players.FirstOrDefault(p => p.Id == playerId);
            if (player == null)
                throw new FailedException("Unknown player #" + playerId);
            return player;
        }

        private static Player Owner(Game game, string cloudKey, string secret)
        {
            Player player = ByKey(game, cloudKey);
            if (player.Secret != secret)
                throw new FailedException("Wrong secret for cloud key " + cloudKey);
            return player;
        }

        /// <summary>
        /// The scores set within the filter's window, higher first (the earlier set first on a tie), ranked from 1.
        /// </summary>
        private List<SbCloudPlayerScore> Board(Game game, string scoreName, CloudTimeFilter filter)
        {
            int days = filter == CloudTimeFilter.Day ? 1 : filter == CloudTimeFilter.Week ? 7 : filter == CloudTimeFilter.Month ? 30 : 365;
            DateTime since = filter == CloudTimeFilter.All ? DateTime.MinValue : Now().AddDays(-days);
            return game.Players.Where(p => p.Scores.ContainsKey(scoreName) && p.Scores[scoreName].Time >= since)
                .OrderByDescending(p => p.Scores[scoreName].Value).ThenBy(p => p.Scores[scoreName].Time)
                .Select((p, i) => new SbCloudPlayerScore(p.ToCloud(), i + 1, p.Scores[scoreName].Value)).ToList();
        }

        private SbCloudRequestResult GotScore(int requestId, Game game, string scoreName, Player player)
        {
            SbCloudPlayerScore score = Board(game, scoreName, CloudTimeFilter.All).FirstOrDefault(s => s.Player.Id == player.Id);
            if (score == null)
                throw new FailedException("No score " + scoreName + " for player #" + player.Id);
            return new SbCloudResultGotScore(requestId, scoreName, score);
        }

        private SbCloudRequestResult GotScores(int requestId, Game game, Player player)
        {
            List<string> names = player.Scores.Keys.ToList();
            List<SbCloudPlayerScore> scores = names.Select(n => Board(game, n, CloudTimeFilter.All).First(s => s.Player.Id == player.Id)).ToList();
            return new SbCloudResultGotScores(requestId, names, scores);
        }

        private SbCloudRequestResult GotScoreboard(int requestId, Game game, string scoreName, IEnumerable<Player> players)
        {
            HashSet<int> ids = new HashSet<int>(players.Select(p => p.Id));
            return new SbCloudResultGotScoreboard(requestId, scoreName, Board(game, scoreName, CloudTimeFilter.All).Where(s => ids.Contains(s.Player.Id)).ToList());
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestPlayerByCloudKey request)
        {
            return Run(request, game => new SbCloudResultGotPlayer(request.RequestId, ByKey(game, request.CloudKey).ToCloud()));
        }

        /// <summary>
        /// A new cloud key makes a new player; a known one needs its player's secret and renames the player.
        /// </summary>
        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestInit request)
        {
            return Run(request, game =>
            {
                Player player;
                if (game.PlayersByKey.ContainsKey(request.CloudKey))
                {
                    player = Owner(game, request.CloudKey, request.Secret);
                    player.Name = request.PlayerName;
                }
                else
                {
                    player = new Player { Id = game.Players.Count + 1, Name = request.PlayerName, Secret = request.Secret };
                    game.Players.Add(player);
                    game.PlayersByKey[request.CloudKey] = player;
                }
                return new SbCloudResultGotPlayer(request.RequestId, player.ToCloud());
            });
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestAddCloudKey request)
        {
            return Run(request, game =>
            {
                Player player = Owner(game, request.CloudKey, request.Secret);
                Player holder;
                if (game.PlayersByKey.TryGetValue(request.NewCloudKey, out holder) && holder != player)
                    throw new FailedException("Cloud key " + request.NewCloudKey + " belongs to another player");
                game.PlayersByKey[request.NewCloudKey] = player;
                return new SbCloudResultGotPlayer(request.RequestId, player.ToCloud());
            });
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByPage request)
        {
            return Run(request, game => new SbCloudResultGotScoreboard(request.RequestId, request.ScoreName,
                Board(game, request.ScoreName, request.Filter).Skip(request.Index).Take(request.Count).ToList()));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByPlayers request)
        {
            return Run(request, game => GotScoreboard(request.RequestId, game, request.ScoreName, game.Players.Where(p => request.PlayerIds.Contains(p.Id))));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByCloudKeys request)
        {
            return Run(request, game => GotScoreboard(request.RequestId, game, request.ScoreName,
                request.CloudKeys.Where(k => k != null && game.PlayersByKey.ContainsKey(k)).Select(k => game.PlayersByKey[k])));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestSetScore request)
        {
            return Run(request, game =>
            {
                Player player = Owner(game, request.CloudKey, request.Secret);
                player.Scores[request.ScoreName] = new Score { Value = request.Value, Time = Now() };
                return GotScore(request.RequestId, game, request.ScoreName, player);
            });
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestSetBlob request)
        {
            return Run(request, game =>
            {
                Player player = Owner(game, request.CloudKey, request.Secret);
                SbCloudBlob blob = new SbCloudBlob(_nextBlobId++, request.Blob);
                player.Blobs[request.BlobIndex] = blob;
                return new SbCloudResultSetBlob(request.RequestId, blob.LastId);
            });
        }

        /// <summary>
        /// Fails when there is no blob at the index or the caller already knows its id.
        /// </summary>
        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestBlob request)
        {
            return Run(request, game =>
            {
                SbCloudBlob blob;
                if (!Owner(game, request.CloudKey, request.Secret).Blobs.TryGetValue(request.BlobIndex, out blob))
                    throw new FailedException("No blob at index " + request.BlobIndex);
                if (blob.LastId == request.LastKnownBlobId)
                    throw new FailedException("Blob " + blob.LastId + " is unchanged");
                return new SbCloudResultGotBlob(request.RequestId, blob);
            });
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoresByPlayer request)
        {
            return Run(request, game => GotScores(request.RequestId, game, ById(game, request.PlayerId)));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoresByCloudKey request)
        {
            return Run(request, game => GotScores(request.RequestId, game, ByKey(game, request.CloudKey)));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreByCloudKey request)
        {
            return Run(request, game => GotScore(request.RequestId, game, request.ScoreName, ByKey(game, request.CloudKey)));
        }

        public SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreByPlayer request)
        {
            return Run(request, game => GotScore(request.RequestId, game, request.ScoreName, ById(game, request.PlayerId)));
        }
    }
}
