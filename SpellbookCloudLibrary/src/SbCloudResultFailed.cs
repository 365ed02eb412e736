using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultFailed : SbCloudRequestResult
    {
        public string Reason { get; private set; }

        public SbCloudResultFailed(int requestId, string reason)
            : base(requestId)
        {
            Reason = reason;
        }

        /// <summary>
        /// A null Reason prints as nothing after the colon, e.g. "SbCloudResultFailed #7: ".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ": " + Reason;
        }
    }
}
