using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudRequestInit : SbCloudRequest<SbCloudResultGotPlayer>
    {
        public string CloudKey { get; private set; }
        public string PlayerName { get; private set; }
        public string Secret { get; private set; }

        /// <summary>
        /// The player the service registered, once the request has succeeded.
        /// </summary>
        public SbCloudPlayer MyPlayer
        {
            // Null until a successful reply is stored; it stays null after a failure.
            get { return Result == null ? null : Result.Player; }
        }

        public SbCloudRequestInit(int requestId, string gameName, string cloudKey, string playerName, string secret)
            : base(requestId, gameName)
        {
            CloudKey = cloudKey;
            PlayerName = playerName;
            Secret = secret;
        }

        public override SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session)
        {
            return server.Execute(session, this);
        }

        public override void Validate()
        {
            base.Validate();
            Check(!String.IsNullOrEmpty(CloudKey), "CloudKey");
            Check(!String.IsNullOrEmpty(PlayerName), "PlayerName");
            Check(!String.IsNullOrEmpty(Secret), "Secret");
        }
    }
}
