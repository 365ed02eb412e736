using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Base of every reply; the request id is carried so a reply can be matched to its request.
    /// </summary>
    [Serializable]
    public abstract class SbCloudRequestResult
    {
        public int RequestId { get; private set; }

        protected SbCloudRequestResult(int requestId)
        {
            RequestId = requestId;
        }

        /// <summary>
        /// Example output: "SbCloudResultFailed #7".
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " #" + RequestId;
        }
    }
}
