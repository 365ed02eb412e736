extern alias cloudserver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using cloudserver::Spellbook.Cloud.Server;
using NUtility.Shared.Logging;
using Spellbook.Cloud.Library;
using Xunit;

namespace Tests.Cloud
{
    /// <summary>
    /// The client's jobs: SbCloudClient against the stand-in server started in the test process.
    /// </summary>
    public class CloudJobTests : IDisposable
    {
        private const string Kills = "Lifetime Kills";
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// server and starts with no players or scores.
        /// </summary>
        private readonly SpellbookCloudServer _server = new SpellbookCloudServer(0, 0);
        private readonly List<SbCloudClient> _clients = new List<SbCloudClient>();

        public CloudJobTests()
        {
            _server.Start();
        }

        public void Dispose()
        {
            foreach (SbCloudClient client in _clients)
                client.Dispose();
            _server.Stop();
        }

        /// <summary>
        /// Polls until the request leaves Pending (5 s at most).
        /// </summary>
        public static T Wait<T>(T request) where T : SbCloudRequest
        {
            // Gives up after 5 s and returns the request still Pending, so the caller's status
            // assertion fails instead of the test hanging.
            Stopwatch watch = Stopwatch.StartNew();
            while (request.Status == SbCloudRequestStatus.Pending && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(2);
            return request;
        }

        private SbCloudClient NewClient()
        {
            // Every client is listed so that Dispose closes it, even when the test fails partway.
            SbCloudClient client = new SbCloudClient(new cloudserver::UnityGZipCompression(), "Test Game", new SpellbookNullLogger());
            _clients.Add(client);
            return client;
        }

        private SbCloudRequestInit Init(SbCloudClient client, string cloudKey, string name, string secret)
        {
            // The server is started in the constructor, so its Port is known by the time any
            // client connects.
            return Wait(client.Init(IPAddress.Loopback, _server.Port, cloudKey, name, secret));
        }

        private SbCloudClient Player(string cloudKey, string name)
        {
            SbCloudClient client = NewClient();
            // The secret comes from the name, so "Alice" signs in with "Alice-secret"; the same
            // name always gives the same secret.
            Assert.Equal(SbCloudRequestStatus.Success, Init(client, cloudKey, name, name + "-secret").Status);
            return client;
        }

        private static T Ok<T>(T request) where T : SbCloudRequest
        {
            Assert.Equal(SbCloudRequestStatus.Success, Wait(request).Status);
            return request;
        }

        private static string Row(SbCloudPlayerScore score)
        {
            return score.Rank + " " + score.Player.Name + " " + score.Value;
        }

        [Fact]
        public void InitRegistersThePlayer_AWrongSecretFailsAndDisconnects()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            Assert.True(alice.IsInitialized);
            Assert.Equal("Alice", alice.MyPlayer.Name);

            SbCloudClient other = NewClient();
            // key-a already belongs to Alice, so signing in with it under another secret must
            // fail.
            SbCloudRequestInit init = Init(other, "key-a", "Mallory", "wrong");
            Assert.Equal(SbCloudRequestStatus.Failed, init.Status);
            Assert.Contains("Wrong secret", init.ErrorMessage);
            Assert.False(other.IsConnected);
            Assert.False(other.IsInitialized);
        }

        [Fact]
        public void AnAddedCloudKeyReachesTheSamePlayer()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            Ok(alice.AddCloudKey("key-a2"));
            Assert.Equal(alice.MyPlayer.Id, Ok(alice.GetPlayer("key-a2")).Result.Player.Id);
        }

        [Fact]
        public void SetScoreAnswersTheRankedScore()
        {
            // Bob's 20 is set first, so Alice's 10 comes back ranked 2: the higher value takes
            // rank 1.
            Ok(Player("key-b", "Bob").SetScore(Kills, 20));
            SbCloudRequestSetScore set = Ok(Player("key-a", "Alice").SetScore(Kills, 10));
            Assert.Equal(Kills, set.Result.ScoreName);
            Assert.Equal("2 Alice 10", Row(set.Result.Score));
        }

        [Fact]
        public void GetScoreMineByPlayerAndByCloudKey()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            SbCloudClient bob = Player("key-b", "Bob");
            Ok(alice.SetScore(Kills, 10));
            Ok(bob.SetScore(Kills, 20));

            Assert.Equal("2 Alice 10", Row(Ok(alice.GetScore(Kills)).Result.Score));
            Assert.Equal("1 Bob 20", Row(Ok(alice.GetScore(Kills, bob.MyPlayer)).Result.Score));
            Assert.Equal("1 Bob 20", Row(Ok(alice.GetScore(Kills, "key-b")).Result.Score));

            // Connected to a server that has not answered the init yet: no player to ask for.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                SbCloudClient early = NewClient();
                early.Init(IPAddress.Loopback, ((IPEndPoint)silent.LocalEndpoint).Port, "key-c", "Carol", "Carol-secret");
                // The listener accepts the connection but never answers, so IsInitialized turns
                // true while MyPlayer is still unset.
                Assert.True(SpinWait.SpinUntil(() => early.IsInitialized, 5000));
                Assert.Throws<Exception>(() => early.GetScore(Kills));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void GetScoreboardByPageWithEachFilterByPlayersAndByCloudKeys()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            SbCloudClient bob = Player("key-b", "Bob");
            Ok(alice.SetScore(Kills, 10));
            Ok(bob.SetScore(Kills, 20));

            // Both scores were just set, so every time filter must give the same two rows.
            foreach (CloudTimeFilter filter in Enum.GetValues(typeof(CloudTimeFilter)))
            {
                SbCloudRequestScoreboardByPage page = Ok(alice.GetScoreboard(Kills, 0, 10, filter));
                Assert.Equal(Kills, page.Result.ScoreName);
                Assert.Equal(new[] { "1 Bob 20", "2 Alice 10" }, page.Result.Scores.Select(Row));
            }
            // Starting at 1 and taking 1 skips Bob's row and leaves only Alice's.
            Assert.Equal(new[] { "2 Alice 10" }, Ok(alice.GetScoreboard(Kills, 1, 1, CloudTimeFilter.All)).Result.Scores.Select(Row));
            Assert.Equal(new[] { "2 Alice 10" }, Ok(bob.GetScoreboard(Kills, new[] { alice.MyPlayer })).Result.Scores.Select(Row));
            // An unknown key (key-x) is left out of the board instead of failing the request.
            Assert.Equal(new[] { "1 Bob 20" }, Ok(alice.GetScoreboard(Kills, new[] { "key-b", "key-x" })).Result.Scores.Select(Row));
        }

        [Fact]
        public void GetAllScoresByPlayerAndByCloudKey()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            Ok(alice.SetScore("1", 5));
            Ok(alice.SetScore("2", 7));

            // Alice is the only one scoring on each board, so both rows rank 1. The lists come
            // back in no fixed order, hence the sorting.
            foreach (SbCloudResultGotScores scores in new[] { Ok(alice.GetAllScores(alice.MyPlayer)).Result, Ok(alice.GetAllScores("key-a")).Result })
            {
                Assert.Equal(new[] { "1", "2" }, scores.ScoreNames.OrderBy(n => n));
                Assert.Equal(new[] { "1 Alice 5", "1 Alice 7" }, scores.Scores.Select(Row).OrderBy(r => r));
            }
        }

        [Fact]
        public void GetPlayerByCloudKey()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            Player("key-b", "Bob");
            Assert.Equal("Bob", Ok(alice.GetPlayer("key-b")).Result.Player.Name);
            SbCloudRequestPlayerByCloudKey unknown = Wait(alice.GetPlayer("key-x"));
            Assert.Equal(SbCloudRequestStatus.Failed, unknown.Status);
            Assert.Contains("key-x", unknown.ErrorMessage);
        }

        [Fact]
        public void SetBlobIgnoresTheSameBytes_TryGetBlobGivesTheNewerBlobOrFails()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            byte[] save = Enumerable.Range(0, 1800).Select(i => (byte)(i % 7)).ToArray();
            int id = Ok(alice.SetBlob(0, save)).Result.BlobId;
            SbCloudRequestSetBlob again = alice.SetBlob(0, save);
            // Checked without Wait: the client itself sees the same bytes for the same index and
            // answers Ignored at once, with no result.
            Assert.Equal(SbCloudRequestStatus.Ignored, again.Status);
            Assert.Null(again.Result);

            SbCloudRequestBlob fetch = Ok(alice.TryGetBlob(0, 0));
            Assert.Equal(id, fetch.Result.Blob.LastId);
            Assert.Equal(save, fetch.Result.Blob.Data);
            // Asking with the id already held means nothing newer exists, so the request fails.
            Assert.Equal(SbCloudRequestStatus.Failed, Wait(alice.TryGetBlob(0, id)).Status);

            // The same bytes to another index, and bytes whose earlier set failed, are sent.
            Ok(alice.SetBlob(1, save));
            byte[] other = { 1, 2, 3 };
            // Checked without Wait: the client rejects index -1 itself. Because the set failed,
            // the same bytes to index 0 below must still be sent.
            Assert.Equal(SbCloudRequestStatus.Error, alice.SetBlob(-1, other).Status);
            Ok(alice.SetBlob(0, other));
        }

        [Fact]
        public void BadFieldIsAnError_DisconnectAndDisposeEndTheClient_CallsBeforeInitThrow()
        {
            SbCloudClient alice = Player("key-a", "Alice");
            // An empty score name is rejected by the client at once, and the message names the
            // field.
            SbCloudRequestSetScore bad = alice.SetScore("", 1);
            Assert.Equal(SbCloudRequestStatus.Error, bad.Status);
            Assert.Contains("ScoreName", bad.ErrorMessage);

            alice.Disconnect();
            Assert.False(alice.IsConnected);
            Assert.Throws<Exception>(() => alice.GetPlayer("key-a"));

            SbCloudClient bob = Player("key-b", "Bob");
            bob.Dispose();
            Assert.False(bob.IsInitialized);
            // A client that was never initialised throws instead of returning a request.
            Assert.Throws<Exception>(() => NewClient().SetScore(Kills, 1));
        }
    }
}
