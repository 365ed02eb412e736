// Stands in for the Spellbook Cloud service's side of one client connection.
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared;
using NUtility.Shared.Logging;
using NUtility.Shared.Network;
using Spellbook.Cloud.Library;

namespace Spellbook.Cloud.Server
{
    /// <summary>
    /// Each frame holds one compressed, serialized request; the request picks the server's overload
    /// and the result goes back the same way.
    /// </summary>
    public class SbCloudServerSession : NetSession, ISbCloudServerSession
    {
        private readonly ISbCloudServer _server;
        private readonly INCompressionProvider _compression = new UnityGZipCompression();
        private readonly INSerializeProvider _serializer = new NBinarySerializer();
        private readonly ManualResetEventSlim _constructed = new ManualResetEventSlim();

        public SbCloudServerSession(ISpellbookLogger logger, Socket socket, ISbCloudServer server)
            : base(logger, socket, true, 40960)
        {
            _server = server;
            _constructed.Set();
        }

        protected override void OnData(byte[] data)
        {
            // NetSession starts receiving in its constructor, so a request can come before _server is set.
            _constructed.Wait();
            SbCloudRequest request = (SbCloudRequest)_serializer.Deserialize(_compression.Decompress(data, data.Length));
            Send(request.Execute(_server, this));
        }

        protected override void OnDisconnect(string reason)
        {
        }

        public void Send(SbCloudRequestResult result)
        {
            byte[] data;
            int length;
            _serializer.Serialize(result, out data, out length);
            data = _compression.Compress(data, length);
            Send(data, data.Length);
        }

        public void Dispose()
        {
            Disconnect("Disposed");
        }
    }
}
