using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for one scoreboard restricted to the given numeric player ids.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoreboardByPlayers : SbCloudRequest<SbCloudResultGotScoreboard>
    {
        public string ScoreName { get; private set; }
        public int[] PlayerIds { get; private set; }

        public SbCloudRequestScoreboardByPlayers(int requestId, string gameName, string scoreName, int[] playerIds)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            PlayerIds = playerIds;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
            // Only a null array is rejected. An empty array and duplicate or negative ids all
            // pass.
            Check(PlayerIds != null, "PlayerIds");
        }
    }
}
