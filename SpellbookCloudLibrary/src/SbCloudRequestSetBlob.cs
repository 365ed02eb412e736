using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Writes a byte array into a numbered blob slot for a cloud key; the write carries Secret.
    /// </summary>
    [Serializable]
    public class SbCloudRequestSetBlob : SbCloudRequest<SbCloudResultSetBlob>
    {
        public string CloudKey { get; private set; }
        public int BlobIndex { get; private set; }
        /// <summary>
        /// The array is stored by reference, so changes the caller makes later are seen here.
        /// </summary>
        public byte[] Blob { get; private set; }
        public string Secret { get; private set; }

        public SbCloudRequestSetBlob(int requestId, string gameName, string cloudKey, int blobIndex, byte[] blob, string secret)
            : base(requestId, gameName)
        {
            CloudKey = cloudKey;
            BlobIndex = blobIndex;
            Blob = blob;
            Secret = secret;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
            // Slot 0 is allowed. An empty Blob array passes, and only null is rejected.
            Check(BlobIndex >= 0, "BlobIndex");
            Check(Blob != null, "Blob");
            Check(!String.IsNullOrEmpty(Secret), "Secret");
        }
    }
}
