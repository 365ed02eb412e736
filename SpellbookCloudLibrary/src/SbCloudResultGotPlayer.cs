using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultGotPlayer : SbCloudRequestResult
    {
        /// <summary>
        /// Stored as passed in; the constructor does not check for null.
        /// </summary>
        public SbCloudPlayer Player { get; private set; }

        public SbCloudResultGotPlayer(int requestId, SbCloudPlayer player)
            : base(requestId)
        {
            Player = player;
        }
    }
}
