using System;

namespace Spellbook.Cloud.Library
{
    /// <summary>
    /// Asks for the player stored under a cloud key; the generic argument ties this request to
    /// SbCloudResultGotPlayer.
    /// </summary>
    [Serializable]
    public class SbCloudRequestPlayerByCloudKey : SbCloudRequest<SbCloudResultGotPlayer>
    {
        public string CloudKey { get; private set; }

        public SbCloudRequestPlayerByCloudKey(int requestId, string gameName, string cloudKey)
            : base(requestId, gameName)
        {
            CloudKey = cloudKey;
        }

        /// <summary>
        /// Passing this picks the server overload for this exact request type by static overload
        /// resolution.
        /// </summary>
        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            // Base checks run first; a null or empty key then fails validation.
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
        }
    }
}
