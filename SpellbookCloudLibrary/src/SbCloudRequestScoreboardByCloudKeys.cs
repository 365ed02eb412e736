using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for one scoreboard restricted to the players named by the given cloud keys.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoreboardByCloudKeys : SbCloudRequest<SbCloudResultGotScoreboard>
    {
        public string ScoreName { get; private set; }
        public string[] CloudKeys { get; private set; }

        public SbCloudRequestScoreboardByCloudKeys(int requestId, string gameName, string scoreName, string[] cloudKeys)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            CloudKeys = cloudKeys;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
            // Only a null array is rejected. An empty array passes, and entries are not checked
            // for null, empty or duplicates.
            Check(CloudKeys != null, "CloudKeys");
        }
    }
}
