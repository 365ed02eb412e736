using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultSetBlob : SbCloudRequestResult
    {
        /// <summary>
        /// Taken from the constructor without any range or sign check.
        /// </summary>
        public int BlobId { get; private set; }

        public SbCloudResultSetBlob(int requestId, int blobId)
            : base(requestId)
        {
            BlobId = blobId;
        }
    }
}
