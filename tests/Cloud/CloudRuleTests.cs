extern alias cloudserver;
using System;
using System.Linq;
using cloudserver::Spellbook.Cloud.Server;
using Spellbook.Cloud.Library;
using Xunit;

namespace Tests.Cloud
{
    /// <summary>
    /// The rules the cloud jobs rest on: requests handed straight to the stand-in's SbCloudMemoryServer.
    /// </summary>
    public class CloudRuleTests
    {
        private const string Game = "Test Game";
        private const string Kills = "Lifetime Kills";
        private readonly SbCloudMemoryServer _cloud = new SbCloudMemoryServer();
        /// <summary>
        /// The server reads the time through Now, so moving this field orders the score sets and
        /// ages them without any real waiting.
        /// </summary>
        private DateTime _now = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);

        public CloudRuleTests()
        {
            // The lambda reads the field on every call, so each later assignment to _now is seen
            // without setting Now again.
            _cloud.Now = () => _now;
        }

        private T Run<T>(SbCloudRequest request) where T : SbCloudRequestResult
        {
            // Assert.IsType fails the test when the result is any other type, a failure result
            // included, and hands the result back typed.
            return Assert.IsType<T>(request.Execute(_cloud, null));
        }

        private string Fails(SbCloudRequest request)
        {
            return Run<SbCloudResultFailed>(request).Reason;
        }

        private SbCloudPlayer Init(string cloudKey, string name)
        {
            // Each player's secret is its name plus "-secret" ("A" gives "A-secret"), the same
            // pattern that every later request of these tests uses.
            return Run<SbCloudResultGotPlayer>(new SbCloudRequestInit(1, Game, cloudKey, name, name + "-secret")).Player;
        }

        private SbCloudPlayerScore SetScore(string name, int value)
        {
            // The cloud key is built as Init builds it, "key-" + name, so a score lands on the
            // player that Init made.
            return Run<SbCloudResultGotScore>(new SbCloudRequestSetScore(1, Game, Kills, "key-" + name, value, name + "-secret")).Score;
        }

        private string[] Board(CloudTimeFilter filter, int index = 0, int count = 10)
        {
            // Each row becomes "rank name value", e.g. "1 D 40", so a whole page compares as one
            // string array.
            return Run<SbCloudResultGotScoreboard>(new SbCloudRequestScoreboardByPage(1, Game, Kills, index, count, filter)).Scores
                .Select(s => s.Rank + " " + s.Player.Name + " " + s.Value).ToArray();
        }

        [Fact]
        public void RanksGoByValueHigherFirst_TheEarlierSetFirstOnATie_ASetReplacesTheOldValue()
        {
            foreach (string name in new[] { "A", "B", "C", "D" })
                Init("key-" + name, name);
            SetScore("A", 50);
            SetScore("B", 30);
            // B sets its 30 before the clock moves and C sets its 30 after, so the tie is decided
            // by which was set first.
            _now = _now.AddMinutes(1);
            SetScore("C", 30);
            // The rank a set returns is the one it holds right after the set: D's 40 sits below
            // A's 50.
            Assert.Equal(2, SetScore("D", 40).Rank);
            // A drops from 50 to 5 and ranks fourth, behind 40, 30 and 30, so a set replaces the
            // old value rather than keeping the best one.
            Assert.Equal(4, SetScore("A", 5).Rank);

            Assert.Equal(new[] { "1 D 40", "2 B 30", "3 C 30", "4 A 5" }, Board(CloudTimeFilter.All));
            // The index is a zero-based row offset and ranks stay board-wide: rows 1 and 2 are
            // ranks 2 and 3.
            Assert.Equal(new[] { "2 B 30", "3 C 30" }, Board(CloudTimeFilter.All, 1, 2));
            // A count that runs past the end gives the rows that are left rather than failing.
            Assert.Equal(new[] { "4 A 5" }, Board(CloudTimeFilter.All, 3, 5));
        }

        [Fact]
        public void EachTimeFilterKeepsTheScoresSetWithinItsDays()
        {
            DateTime start = _now;
            // Each age falls inside one window less than the one before: 400 days lies outside the
            // year, 200 outside the month, 20 outside the week and 3 outside the day, while 0.5
            // lies inside every window.
            double[] daysAgo = { 400, 200, 20, 3, 0.5 };
            for (int i = 0; i < daysAgo.Length; i++)
            {
                string name = "P" + i;
                Init("key-" + name, name);
                // The score is set at its past time, then the clock goes back, so the next
                // player's Init runs at the start time.
                _now = start.AddDays(-daysAgo[i]);
                SetScore(name, i);
                _now = start;
            }

            Assert.Equal(5, Board(CloudTimeFilter.All).Length);
            Assert.Equal(4, Board(CloudTimeFilter.Year).Length);
            Assert.Equal(3, Board(CloudTimeFilter.Month).Length);
            Assert.Equal(2, Board(CloudTimeFilter.Week).Length);
            // Only P4 was set half a day back, and its value is its index, 4.
            Assert.Equal(new[] { "1 P4 4" }, Board(CloudTimeFilter.Day));
        }

        [Fact]
        public void EachSetBlobGetsANewId_AFetchOfTheCurrentIdOrOfNoBlobFails()
        {
            Init("key-A", "A");
            int first = Run<SbCloudResultSetBlob>(new SbCloudRequestSetBlob(1, Game, "key-A", 0, new byte[] { 1 }, "A-secret")).BlobId;
            int second = Run<SbCloudResultSetBlob>(new SbCloudRequestSetBlob(1, Game, "key-A", 0, new byte[] { 2 }, "A-secret")).BlobId;
            // Every set gives a new id, even for the same player and slot.
            Assert.NotEqual(first, second);

            // A fetch that passes an older id gets the current blob along with that blob's id, the
            // second one.
            SbCloudBlob blob = Run<SbCloudResultGotBlob>(new SbCloudRequestBlob(1, Game, "key-A", "A-secret", 0, first)).Blob;
            Assert.Equal(second, blob.LastId);
            Assert.Equal(new byte[] { 2 }, blob.Data);
            // Passing the current id fails as unchanged, so a client sends its last id and gets
            // data back only when something newer exists.
            Assert.Contains("unchanged", Fails(new SbCloudRequestBlob(1, Game, "key-A", "A-secret", 0, second)));
            // Slot 1 was never set.
            Assert.Contains("No blob", Fails(new SbCloudRequestBlob(1, Game, "key-A", "A-secret", 1, 0)));
        }

        [Fact]
        public void AKnownKeyNeedsItsSecret_InitWithItRenames_KeysBelongToOnePlayerPerGame()
        {
            int id = Init("key-A", "A").Id;
            Init("key-B", "B");
            // B's secret on A's key fails, even though B is a known player.
            Assert.Contains("Wrong secret", Fails(new SbCloudRequestInit(1, Game, "key-A", "X", "B-secret")));
            // With the right secret, Init keeps the player's id and takes the new name.
            SbCloudPlayer renamed = Run<SbCloudResultGotPlayer>(new SbCloudRequestInit(1, Game, "key-A", "A2", "A-secret")).Player;
            Assert.Equal(id, renamed.Id);
            Assert.Equal("A2", renamed.Name);

            // Each request on a key checks that key's secret, not just that some player's secret
            // is right.
            Fails(new SbCloudRequestAddCloudKey(1, Game, "key-A", "key-new", "B-secret"));
            Fails(new SbCloudRequestSetScore(1, Game, Kills, "key-A", 1, "B-secret"));
            Fails(new SbCloudRequestSetBlob(1, Game, "key-A", 0, new byte[1], "B-secret"));
            Fails(new SbCloudRequestBlob(1, Game, "key-A", "B-secret", 0, 0));
            // A key that already belongs to B cannot be added to A.
            Assert.Contains("another player", Fails(new SbCloudRequestAddCloudKey(1, Game, "key-A", "key-B", "A-secret")));
            // Keys are per game: the same key in another game makes a new player with a secret of
            // its own.
            Run<SbCloudResultGotPlayer>(new SbCloudRequestInit(1, "Other Game", "key-A", "A", "other-secret"));
        }

        [Fact]
        public void ValidateThrowsOnABadField()
        {
            // Each request has exactly one bad field: an empty or null string, a negative index or
            // slot, a count of 0, or null data or a null array.
            SbCloudRequest[] bad =
            {
                new SbCloudRequestInit(1, "", "key", "name", "secret"),
                new SbCloudRequestInit(1, Game, "key", "name", null),
                new SbCloudRequestAddCloudKey(1, Game, "key", "", "secret"),
                new SbCloudRequestPlayerByCloudKey(1, Game, null),
                new SbCloudRequestScoresByCloudKey(1, Game, ""),
                new SbCloudRequestScoreboardByPage(1, Game, Kills, -1, 10, CloudTimeFilter.All),
                new SbCloudRequestScoreboardByPage(1, Game, Kills, 0, 0, CloudTimeFilter.All),
                new SbCloudRequestScoreboardByCloudKeys(1, Game, Kills, null),
                new SbCloudRequestScoreboardByPlayers(1, Game, "", new int[0]),
                new SbCloudRequestScoreByCloudKey(1, Game, Kills, ""),
                new SbCloudRequestScoreByPlayer(1, Game, null, 1),
                new SbCloudRequestSetScore(1, Game, Kills, "key", 1, ""),
                new SbCloudRequestSetBlob(1, Game, "key", -1, new byte[1], "secret"),
                new SbCloudRequestSetBlob(1, Game, "key", 0, null, "secret"),
                new SbCloudRequestBlob(1, Game, "key", "secret", -1, 0),
            };
            foreach (SbCloudRequest request in bad)
                Assert.Throws<ArgumentException>(() => request.Validate());
            // An index and an id of 0 are valid, so the lower bound is 0 and not 1.
            new SbCloudRequestBlob(1, Game, "key", "secret", 0, 0).Validate();
        }
    }
}
