using System;
using System.Collections.Generic;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultGotScoreboard : SbCloudRequestResult
    {
        public string ScoreName { get; private set; }
        /// <summary>
        /// The list is stored as given, so the creator and this result share one instance.
        /// </summary>
        public List<SbCloudPlayerScore> Scores { get; private set; }

        public SbCloudResultGotScoreboard(int requestId, string scoreName, List<SbCloudPlayerScore> scores)
            : base(requestId)
        {
            ScoreName = scoreName;
            Scores = scores;
        }
    }
}
