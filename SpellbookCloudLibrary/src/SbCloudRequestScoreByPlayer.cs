using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for one named score by numeric player id rather than by cloud key.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoreByPlayer : SbCloudRequest<SbCloudResultGotScore>
    {
        public string ScoreName { get; private set; }
        public int PlayerId { get; private set; }

        public SbCloudRequestScoreByPlayer(int requestId, string gameName, string scoreName, int playerId)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            PlayerId = playerId;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            // PlayerId is not checked, so zero and negative ids pass validation.
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
        }
    }
}
