using System;
using System.Collections.Generic;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudResultGotScores : SbCloudRequestResult
    {
        /// <summary>
        /// Both lists are stored as given; their lengths are not compared here.
        /// </summary>
        public List<string> ScoreNames { get; private set; }
        public List<SbCloudPlayerScore> Scores { get; private set; }

        public SbCloudResultGotScores(int requestId, List<string> scoreNames, List<SbCloudPlayerScore> scores)
            : base(requestId)
        {
            ScoreNames = scoreNames;
            Scores = scores;
        }
    }
}
