using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// One row of a score result, holding a player with its rank and value.
    /// </summary>
    [Serializable]
    public class SbCloudPlayerScore
    {
        public SbCloudPlayer Player { get; private set; }
        public int Rank { get; private set; }
        public int Value { get; private set; }

        public SbCloudPlayerScore(SbCloudPlayer player, int rank, int value)
        {
            Player = player;
            Rank = rank;
            Value = value;
        }
    }
}
