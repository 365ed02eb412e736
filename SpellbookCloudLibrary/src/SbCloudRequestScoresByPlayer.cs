using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Has no Validate override, so only the base checks apply and PlayerId is never range-checked.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoresByPlayer : SbCloudRequest<SbCloudResultGotScores>
    {
        public int PlayerId { get; private set; }

        public SbCloudRequestScoresByPlayer(int requestId, string gameName, int playerId)
            : base(requestId, gameName)
        {
            PlayerId = playerId;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }
    }
}
