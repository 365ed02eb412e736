using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudRequestAddCloudKey : SbCloudRequest<SbCloudResultGotPlayer>
    {
        public string CloudKey { get; private set; }
        public string NewCloudKey { get; private set; }
        public string Secret { get; private set; }

        public SbCloudRequestAddCloudKey(int requestId, string gameName, string cloudKey, string newCloudKey, string secret)
            : base(requestId, gameName)
        {
            CloudKey = cloudKey;
            NewCloudKey = newCloudKey;
            Secret = secret;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        /// <summary>
        /// All three strings must be non-empty, or the request is marked Error without being sent.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
            Check(!String.IsNullOrEmpty(NewCloudKey), "NewCloudKey");
            Check(!String.IsNullOrEmpty(Secret), "Secret");
        }
    }
}
