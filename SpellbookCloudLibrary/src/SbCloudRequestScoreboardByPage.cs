using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for one page of a scoreboard, starting at Index and holding at most Count rows.
    /// </summary>
    [Serializable]
    public class SbCloudRequestScoreboardByPage : SbCloudRequest<SbCloudResultGotScoreboard>
    {
        public string ScoreName { get; private set; }
        public int Index { get; private set; }
        public int Count { get; private set; }
        public CloudTimeFilter Filter { get; private set; }

        public SbCloudRequestScoreboardByPage(int requestId, string gameName, string scoreName, int index, int count, CloudTimeFilter filter)
            : base(requestId, gameName)
        {
            ScoreName = scoreName;
            Index = index;
            Count = count;
            Filter = filter;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(ScoreName), "ScoreName");
            // Index 0 is the first allowed start. Count must be at least 1, e.g. index 0, count
            // 10. Filter is not checked.
            Check(Index >= 0, "Index");
            Check(Count > 0, "Count");
        }
    }
}
