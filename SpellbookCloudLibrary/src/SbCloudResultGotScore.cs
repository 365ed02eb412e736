using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultGotScore : SbCloudRequestResult
    {
        /// <summary>
        /// The score name is carried alongside Score. Neither value is checked for null.
        /// </summary>
        public string ScoreName { get; private set; }
        public SbCloudPlayerScore Score { get; private set; }

        public SbCloudResultGotScore(int requestId, string scoreName, SbCloudPlayerScore score)
            : base(requestId)
        {
            ScoreName = scoreName;
            Score = score;
        }
    }
}
