/*
 * Talks to the cloud server over one TCP session. It sends each request as a serialized,
 * compressed message and completes it when a result with the same RequestId comes back. Init
 * stores the init request and starts a TcpConnector, whose callback creates the session and sends
 * that init request first. Every later call needs IsInitialized, builds a request with a fresh ID,
 * and passes it to Send, which validates it, records it in _requestsById and writes it out. OnData
 * reverses those steps and sets the request's result and status, while _netLock guards the shared
 * state and Disconnect clears it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared;
using NUtility.Shared.Logging;
using NUtility.Shared.Network;

namespace Spellbook.Cloud.Library
{
    public class SbCloudClient : ISbCloudClient
    {
        /// <summary>
        /// Static, so request IDs are unique across all client instances in the process, not per
        /// instance.
        /// </summary>
        private static int _requestIdInc;
        private readonly INCompressionProvider _compression;
        private readonly string _gameName;
        private readonly ISpellbookLogger _logger;
        /// <summary>
        /// Guards every mutable field below. The C# lock is reentrant, so code that already holds
        /// it can still use the locking properties and Send.
        /// </summary>
        private readonly object _netLock = new object();
        private readonly INSerializeProvider _serializer = new NBinarySerializer();
        /// <summary>
        /// Requests sent and awaiting a result, keyed by RequestId. OnData removes an entry when
        /// its result arrives, and Reset drops them all.
        /// </summary>
        private readonly Dictionary<int, SbCloudRequest> _requestsById = new Dictionary<int, SbCloudRequest>();
        private bool _isConnecting;
        private TcpConnector _connector;
        private SbCloudClientSession _session;
        /// <summary>
        /// The init request. It is non-null from Init until Reset, and its CloudKey and Secret are
        /// copied into the later requests that write data.
        /// </summary>
        private SbCloudRequestInit _init;
        /// <summary>
        /// Per blob index, the hash of the compressed blob last stored successfully. Reset does not
        /// clear it, so it survives reconnects.
        /// </summary>
        private readonly Dictionary<int, int> _lastHashes = new Dictionary<int, int>();

        public bool IsConnecting
        {
            get
            {
                bool connecting;
                lock (_netLock) { connecting = _isConnecting; }
                return connecting;
            }
        }

        public bool IsConnected
        {
            get
            {
                bool connected;
                lock (_netLock) { connected = _session != null && _session.IsConnected; }
                return connected;
            }
        }

        public bool IsInitialized
        {
            get
            {
                bool success;
                // True as soon as Init has run and the socket has connected, which is before the
                // server has replied to the init request.
                lock (_netLock) { success = _init != null && IsConnected; }
                return success;
            }
        }

        public SbCloudPlayer MyPlayer
        {
            get
            {
                SbCloudPlayer player;
                // Null before Init and after any Disconnect, since Reset clears _init.
                lock (_netLock) { player = _init == null ? null : _init.MyPlayer; }
                return player;
            }
        }

        public SbCloudClient(INCompressionProvider compression, string gameName, ISpellbookLogger logger)
        {
            _compression = compression;
            _gameName = gameName;
            _logger = logger;
            Reset();
        }

        private int GetNextRequestId()
        {
            // Increment returns the new value, so subtracting one makes the first ID 0: the
            // counter goes from 0 to 1 and 0 is returned.
            return Interlocked.Increment(ref _requestIdInc) - 1;
        }

        private void Reset()
        {
            lock (_netLock)
            {
                // Requests still waiting are forgotten here. A later result for them finds no
                // entry in OnData, and their status stays Pending.
                _requestsById.Clear();
                _isConnecting = false;
                _init = null;
            }
        }

        public void Dispose()
        {
            // Disposing is only a disconnect, so nothing stops the client from calling Init again
            // afterwards.
            Disconnect("Disposed");
        }

        public void Disconnect()
        {
            Disconnect("Disconnected");
        }

        public void Disconnect(string reason)
        {
            SbCloudClientSession session;
            TcpConnector connector;
            lock (_netLock)
            {
                // clear them first to make sure that callbacks don't preserve them
                Reset();

                // then clear them for real
                session = _session;
                _session = null;

                // If the session's disconnect calls back into Disconnect, _session is already
                // null, so the nested call only resets again.
                if (session != null)
                    session.Disconnect(reason);

                // then clear them for real
                connector = _connector;
                _connector = null;

                if (connector != null)
                    connector.Stop();
            }
        }

        public SbCloudRequestInit Init(IPAddress ip, int port, string myCloudKey, string myPlayerName, string mySecret)
        {
            // A null or an empty value both throw ArgumentNullException.
            if (String.IsNullOrEmpty(myCloudKey))
                throw new ArgumentNullException("myCloudKey");
            if (String.IsNullOrEmpty(myPlayerName))
                throw new ArgumentNullException("myPlayerName");
            if (String.IsNullOrEmpty(mySecret))
                throw new ArgumentNullException("mySecret");

            lock (_netLock)
            {
                // Both checks re-enter _netLock, which this thread already holds.
                if (IsConnecting)
                    throw new Exception("Client is already connecting!");
                if (IsConnected)
                    throw new Exception("Client is already connected!");
                Reset();

                // Created before connecting so SocketConnectedCallback can send it. A Disconnect
                // in between nulls it, which cancels the attempt.
                _init = new SbCloudRequestInit(GetNextRequestId(), _gameName, myCloudKey, myPlayerName, mySecret);
                _isConnecting = true;
                _logger.I(this, "Init", "Server at " + ip + ":" + port);
                // A connector left from an earlier attempt is stopped so that only one connection
                // attempt is live.
                if(_connector != null)
                    _connector.Stop();
                _connector = new TcpConnector(_logger, SocketConnectedCallback, ip, port, true, 6000);
                _connector.TryConnect();
            }

            // The caller gets the init request at once. Its status is first set when the socket
            // connects and Send runs.
            return _init;
        }

        private bool SocketConnectedCallback(Socket socket)
        {
            _logger.I(this, "Connected", "Connected to " + socket.RemoteEndPoint);
            lock (_netLock)
            {
                // A Disconnect while connecting has cleared _init; the socket is refused and closed.
                if (_init == null)
                    return false;

                // The session must exist before Send, which refuses to send while IsConnected is
                // false.
                _session = new SbCloudClientSession(_logger, socket, this);
                _isConnecting = false;

                // Registered like any other request, so the server's reply is matched in OnData. A
                // failed reply to it disconnects the client.
                Send(_init);
            }

            return true;
        }

        private void OnData(SbCloudClientSession session, byte[] data)
        {
            // Guarded so the message string is only built when debug logging is on.
            if (_logger.Debug)
                _logger.D(this, "Received", "Got " + data.Length + " bytes from " + session.RemoteIdentity);

            lock (_netLock)
            {
                // Data from a session that was replaced or disconnected is dropped.
                if (_session != session)
                    return;

                // Undoes the compression Send applies. The payload must deserialize to an
                // SbCloudRequestResult or the cast throws.
                data = _compression.Decompress(data, data.Length);

                SbCloudRequestResult result = (SbCloudRequestResult)_serializer.Deserialize(data);

                _logger.I(this, "Received", "Result: " + result);

                SbCloudRequest request;
                if (_requestsById.TryGetValue(result.RequestId, out request))
                {
                    // Removed before any status is set, so each ID completes at most once.
                    _requestsById.Remove(result.RequestId);

                    SbCloudResultFailed fail = result as SbCloudResultFailed;
                    if (fail != null)
                    {
                        // The message is stored before the status, so once the status reads Failed
                        // the reason is already in place.
                        request.SetErrorMessage(fail.Reason);
                        request.SetStatus(SbCloudRequestStatus.Failed);

                        // A refused init ends the connection. Disconnect re-enters the lock this
                        // thread already holds.
                        if (request == _init)
                            Disconnect(fail.Reason);

                        return;
                    }

                    SbCloudResultGotBlob blob = result as SbCloudResultGotBlob;
                    // Blob data in a result is decompressed, mirroring the compression SetBlob
                    // applies before sending.
                    if (blob != null && blob.Blob != null && blob.Blob.Data != null)
                        blob.Blob.Data = _compression.Decompress(blob.Blob.Data);

                    SbCloudRequestSetBlob setBlob = request as SbCloudRequestSetBlob;
                    // Only a successful SetBlob records its hash, so after a failure the same blob
                    // will be sent again.
                    if (setBlob != null)
                        _lastHashes[setBlob.BlobIndex] = Arrays.ComputeHash(setBlob.Blob);

                    request.SetErrorMessage(null);
                    request.SetResult(result);
                    // The status is set last, after the result and the cleared message.
                    request.SetStatus(SbCloudRequestStatus.Success);
                }
                else
                {
                    // Results whose ID is not pending are logged and discarded.
                    _logger.E(this, "Received", "Got result without matching RequestID! (" + result + ")", true);
                }
            }
        }

        public SbCloudRequestPlayerByCloudKey GetPlayer(string cloudKey)
        {
            SbCloudRequestPlayerByCloudKey request;
            lock (_netLock)
            {
                // Every request method below follows this pattern: it fails fast when not
                // initialized, takes a new ID, and lets Send set the request's status.
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestPlayerByCloudKey(GetNextRequestId(), _gameName, cloudKey);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoresByCloudKey GetAllScores(string cloudKey)
        {
            SbCloudRequestScoresByCloudKey request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestScoresByCloudKey(GetNextRequestId(), _gameName, cloudKey);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoresByPlayer GetAllScores(SbCloudPlayer player)
        {
            SbCloudRequestScoresByPlayer request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // A null player throws a NullReferenceException here. Only its Id goes into the
                // request.
                request = new SbCloudRequestScoresByPlayer(GetNextRequestId(), _gameName, player.Id);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreboardByPage GetScoreboard(string scoreName, int index, int count, CloudTimeFilter filter)
        {
            SbCloudRequestScoreboardByPage request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestScoreboardByPage(GetNextRequestId(), _gameName, scoreName, index, count, filter);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreboardByCloudKeys GetScoreboard(string scoreName, string[] cloudKeys)
        {
            SbCloudRequestScoreboardByCloudKeys request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestScoreboardByCloudKeys(GetNextRequestId(), _gameName, scoreName, cloudKeys);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreboardByPlayers GetScoreboard(string scoreName, SbCloudPlayer[] players)
        {
            SbCloudRequestScoreboardByPlayers request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // Players are sent as their Ids, in the same order. A null array or a null element
                // throws.
                int[] playerIds = new int[players.Length];
                for (int i = 0; i < players.Length; i++)
                    playerIds[i] = players[i].Id;

                request = new SbCloudRequestScoreboardByPlayers(GetNextRequestId(), _gameName, scoreName, playerIds);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreByCloudKey GetScore(string scoreName, string cloudKey)
        {
            SbCloudRequestScoreByCloudKey request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestScoreByCloudKey(GetNextRequestId(), _gameName, scoreName, cloudKey);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreByPlayer GetScore(string scoreName, SbCloudPlayer player)
        {
            SbCloudRequestScoreByPlayer request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestScoreByPlayer(GetNextRequestId(), _gameName, scoreName, player.Id);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestScoreByPlayer GetScore(string scoreName)
        {
            SbCloudRequestScoreByPlayer request;
            lock (_netLock)
            {
                // MyPlayer is known only once the server has answered the init request.
                if (!IsInitialized || _init.MyPlayer == null)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // Calls the player overload, which takes the already-held lock again.
                request = GetScore(scoreName, _init.MyPlayer);
            }

            return request;
        }

        public SbCloudRequestAddCloudKey AddCloudKey(string newCloudKey)
        {
            SbCloudRequestAddCloudKey request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // The current key and secret from init are sent along with the new key.
                request = new SbCloudRequestAddCloudKey(GetNextRequestId(), _gameName, _init.CloudKey, newCloudKey, _init.Secret);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestSetScore SetScore(string scoreName, int value)
        {
            SbCloudRequestSetScore request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // The write goes out under the init CloudKey and Secret, not a key chosen by the
                // caller.
                request = new SbCloudRequestSetScore(GetNextRequestId(), _gameName, scoreName, _init.CloudKey, value, _init.Secret);
                Send(request);
            }

            return request;
        }

        public SbCloudRequestSetBlob SetBlob(int blobIndex, byte[] blob)
        {
            // Compressed once here, so both the hash below and the bytes sent are of the
            // compressed form.
            blob = _compression.Compress(blob);

            int currentHash = Arrays.ComputeHash(blob);
            SbCloudRequestSetBlob request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                request = new SbCloudRequestSetBlob(GetNextRequestId(), _gameName, _init.CloudKey, blobIndex, blob, _init.Secret);

                // Only a blob the server took for this index counts as the last one sent.
                int lastHash;
                if (!_lastHashes.TryGetValue(blobIndex, out lastHash) || currentHash != lastHash)
                {
                    Send(request);
                }
                else
                {
                    // An Ignored request never enters _requestsById and never receives a result.
                    request.SetStatus(SbCloudRequestStatus.Ignored);
                }
            }

            return request;
        }

        public SbCloudRequestBlob TryGetBlob(int blobIndex, int lastKnownBlobId)
        {
            SbCloudRequestBlob request;
            lock (_netLock)
            {
                if (!IsInitialized)
                    throw new Exception("Spellbook Cloud is not initialized!");

                // lastKnownBlobId is passed to the server unchanged.
                request = new SbCloudRequestBlob(GetNextRequestId(), _gameName, _init.CloudKey, _init.Secret, blobIndex, lastKnownBlobId);
                Send(request);
            }

            return request;
        }

        private void Send(SbCloudRequest request)
        {
            _logger.I(this, "Send", request.ToString());
            try
            {
                // Validation runs before the lock is taken. An invalid request is marked Error and
                // is never registered or sent.
                request.Validate();
            }
            catch (Exception e)
            {
                _logger.E(this, "Send", e, true);
                request.SetStatus(SbCloudRequestStatus.Error);
                request.SetErrorMessage(e.Message);
                return;
            }

            lock (_netLock)
            {
                // Error means the request never left this client, unlike Failed, which OnData sets
                // from a server reply.
                if (!IsConnected)
                {
                    _logger.W(this, "Send", "Failed: Not Connected!");
                    request.SetStatus(SbCloudRequestStatus.Error);
                    request.SetErrorMessage("Not connected to Spellbook Cloud!");
                    return;
                }

                // A repeated ID leaves the earlier entry and its status untouched and sends
                // nothing.
                if (_requestsById.ContainsKey(request.RequestId))
                {
                    _logger.W(this, "Send", "Already sent RequestID #" + request.RequestId);
                    return;
                }

                // Registered before writing. OnData needs _netLock too, so it cannot look up the
                // reply until this method returns.
                _requestsById[request.RequestId] = request;

                request.SetStatus(SbCloudRequestStatus.Pending);
                request.SetErrorMessage(null);

                byte[] data;
                int length;
                // The serializer may return a buffer longer than the message, so only the first
                // length bytes are compressed.
                _serializer.Serialize(request, out data, out length);
                data = _compression.Compress(data, length);

                if (_logger.Debug)
                    _logger.D(this, "Send", "Sending " + data.Length + " bytes (Compressed: " + (length - data.Length) + ")");

                _session.Send(data, data.Length);
            }
        }

        /// <summary>
        /// Network session that forwards its events back to the owning client.
        /// </summary>
        private class SbCloudClientSession : NetSession
        {
            private readonly SbCloudClient _client;

            public SbCloudClientSession(ISpellbookLogger logger, Socket socket, SbCloudClient client)
                : base(logger, socket, true, 40960)
            {
                _client = client;
            }

            protected override void OnDisconnect(string reason)
            {
                // Any drop of the socket clears the whole client, including its pending requests.
                _client.Disconnect(reason);
            }

            protected override void OnData(byte[] data)
            {
                // Passes itself along so the client can ignore data from a session it no longer
                // uses.
                _client.OnData(this, data);
            }
        }
    }
}
