using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Sets a named score for a cloud key; the reply is the same type used for score lookups.
    /// </summary>
    [Serializable]
    public class SbCloudRequestSetScore : SbCloudRequest<SbCloudResultGotScore>
    {
        public string ScoreName { get; private set; }
        public string CloudKey { get; private set; }
        /// <summary>
        /// Value is not range-checked, so zero and negatives pass validation.
        /// </summary>
        public int Value { get; private set; }
        public string Secret { get; private set; }

        public SbCloudRequestSetScore(int requestId, string gameName, string scoreName, string cloudKey, int value, string secret)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            CloudKey = cloudKey;
            Value = value;
            Secret = secret;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
            // All three strings must be non-empty; the base checks run before them.
            Check(!String.IsNullOrEmpty(Secret), "Secret");
        }
    }
}
