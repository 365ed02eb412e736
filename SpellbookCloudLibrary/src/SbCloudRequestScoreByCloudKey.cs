using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for one named score belonging to the player behind a cloud key.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoreByCloudKey : SbCloudRequest<SbCloudResultGotScore>
    {
        public string ScoreName { get; private set; }
        public string CloudKey { get; private set; }

        public SbCloudRequestScoreByCloudKey(int requestId, string gameName, string scoreName, string cloudKey)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            CloudKey = cloudKey;
        }

        /// <summary>
        /// Passing this picks the server overload for this request type by static overload
        /// resolution.
        /// </summary>
        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            // Both names must be non-empty, and they are checked only after the base checks pass.
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
        }
    }
}
