using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudRequestBlob : SbCloudRequest<SbCloudResultGotBlob>
    {
        public string CloudKey { get; private set; }
        public string Secret { get; private set; }
        public int BlobIndex { get; private set; }
        /// <summary>
        /// The blob id the caller already holds, matching SbCloudBlob.LastId.
        /// </summary>
        public int LastKnownBlobId { get; private set; }

        public SbCloudRequestBlob(int requestId, string gameName, string cloudKey, string secret, int blobIndex, int lastKnownBlobId)
            : base(requestId, gameName)
        {
            CloudKey = cloudKey;
            Secret = secret;
            BlobIndex = blobIndex;
            LastKnownBlobId = lastKnownBlobId;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
            Check(!String.IsNullOrEmpty(Secret), "Secret");
            // Index 0 is allowed; only negative indexes are rejected.
            Check(BlobIndex >= 0, "BlobIndex");
        }
    }
}
