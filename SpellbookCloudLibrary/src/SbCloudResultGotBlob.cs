using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultGotBlob : SbCloudRequestResult
    {
        /// <summary>
        /// Stored as passed in; the constructor does not check for null.
        /// </summary>
        public SbCloudBlob Blob { get; private set; }

        public SbCloudResultGotBlob(int requestId, SbCloudBlob blob)
            : base(requestId)
        {
            Blob = blob;
        }
    }
}
