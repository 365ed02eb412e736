/*
 * Runs one framed TCP connection over a socket, where every message is a length header followed by
 * a payload. Receiving is a two-phase loop: read exactly the header bytes, decode the payload
 * length, read exactly that many bytes, hand them to the derived class's Received, then go back to
 * the header. Sending puts the header and payload into one gather write, and while a send is in
 * flight later sends wait in a FIFO queue that SendCompleted drains. Derived classes own the
 * socket and call SetIV once the link is ready, which unlocks sending, then StartReceive. They
 * override Received and DisconnectInterface.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NUtility;
using NUtility.Shared.Logging;

namespace Spellbook.Transport.Base
{
    /// <summary>
    /// Generic over a reference-type per-connection state object; a derived class sets socket,
    /// remote and local before StartReceive runs.
    /// </summary>
    public class TransportBaseConnection<T> : IDisposable where T : class
    {
        // send members
        private class QueuedSend
        {
            /// <summary>
            /// Array to send; the queue holds a reference to the caller's array, not a copy, so the
            /// caller should leave it unchanged until the send finishes.
            /// </summary>
            public byte[] Buffer;
            public int Length;
            /// <summary>
            /// Prebuilt header bytes, or null when the header type is HEADER_NONE.
            /// </summary>
            public byte[] Header;
            /// <summary>
            /// Header byte count taken from the enum's integer value; zero makes SendSocket send
            /// the buffer alone.
            /// </summary>
            public int HeaderLength;

            /// <summary>
            /// Drops the array references so a finished queued send no longer keeps the caller's
            /// buffers alive.
            /// </summary>
            public void Reset()
            {
                Buffer = null;
                Header = null;
                Length = 0;
                HeaderLength = 0;
            }
        }
        /// <summary>
        /// Each is reused for every operation in its direction, so at most one receive and one send
        /// may be outstanding at a time.
        /// </summary>
        private readonly SocketAsyncEventArgs _recvArgs, _sendArgs;
        private readonly Stack<QueuedSend> _poolQs = new Stack<QueuedSend>();
        /// <summary>
        /// Sends waiting behind the in-flight send, in submission order.
        /// </summary>
        private readonly Queue<QueuedSend> _toSend;
        /// <summary>
        /// Guards _toSend and the in-flight marker _sendArgs.UserToken, which InternalSend,
        /// Disconnect and SendCompleted all read to decide whether a send is running.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Upper bound on a decoded payload length; zero means no limit.
        /// </summary>
        private readonly int _maxReceive;

        /// <summary>
        /// The enum's integer value doubles as the header's byte count throughout this class.
        /// </summary>
        private readonly TransportHeader _receiveHeader, _sendHeader;
        /// <summary>
        /// Non-null only between SetIV and the next InternalDisconnect; fullyConnected and the Send
        /// gates depend on it.
        /// </summary>
        private byte[] _iv;

        protected Socket socket;
        protected T state;

        // recv members
        private bool _behaviorHeader;
        /// <summary>
        /// Grows but never shrinks; the same array is refilled by every receive.
        /// </summary>
        private byte[] _recvBuffer;
        /// <summary>
        /// Bytes wanted for the current phase and bytes gathered so far; a phase completes when
        /// they are equal.
        /// </summary>
        private int _expectedReceive, _bytesReceived;

        public byte[] IV { get { return _iv; } }

        public IPEndPoint remote { get; protected set; }
        public IPEndPoint local { get; protected set; }
        public TransportStats stats { get; protected set; }

        protected ISpellbookLogger _logger;

        // if there are pending sends and disconnect is called with finishSends == true
        private bool _disconOnSendComplete, _disconCallInterface;

        /// <summary>
        /// Sending is refused until SetIV supplies a non-null IV.
        /// </summary>
        protected bool fullyConnected { get { return _iv != null; } }
        private bool _disposed;

        /// <summary>
        /// Starts in header phase with the receive buffer armed for exactly one header; cache is
        /// the initial buffer size and maxreceive the payload cap.
        /// </summary>
        public TransportBaseConnection(TransportHeader receiveHeader, TransportHeader sendHeader, 
            int cache, int maxreceive, ISpellbookLogger logger, T state = null)
        {
            _receiveHeader = receiveHeader;
            _sendHeader = sendHeader;
            _logger = logger;
            _maxReceive = maxreceive;
            this.state = state;

            // A receive header is required, since payload lengths come only from it.
            if (receiveHeader == TransportHeader.HEADER_NONE)
                throw new ArgumentException("Receive header cannot be HEADER_NONE");

            // Raises cache so the first header read always fits in the buffer.
            if (cache < (int)receiveHeader)
                cache = (int)receiveHeader;

            _recvBuffer = new byte[cache];

            stats = new TransportStats();
            _toSend = new Queue<QueuedSend>();

            _recvArgs = new SocketAsyncEventArgs();
            _sendArgs = new SocketAsyncEventArgs();

            _recvArgs.Completed += ReceiveCompleted;
            _sendArgs.Completed += SendCompleted;

            _behaviorHeader = true;
            _expectedReceive = (int)receiveHeader;
            _bytesReceived = 0;
            // Armed here but not issued; the derived class calls StartReceive once the socket
            // exists.
            _recvArgs.SetBuffer(_recvBuffer, 0, _expectedReceive);
        }

        /// <summary>
        /// Finalizer path touches no managed objects, so it only marks the instance disposed.
        /// </summary>
        ~TransportBaseConnection()
        {
            Dispose(false);
        }

        #region Disposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the two event-args objects; the socket is closed by InternalDisconnect,
        /// not here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _recvArgs.Dispose();
                _sendArgs.Dispose();
            }

            _disposed = true;
        }

        #endregion

        public bool IsConnected()
        {
            return socket != null && socket.Connected;
        }

        /// <summary>
        /// Setting a non-null IV makes the connection fully connected and lets Send work.
        /// </summary>
        protected void SetIV(byte[] iv)
        {
            _iv = iv;
        }

        /// <summary>
        /// Disconnect (returns true if socket was connected!)
        /// </summary>
        /// <returns></returns>
        protected bool InternalDisconnect(bool callInterface)
        {
            // Clearing _iv before closing means a second call returns false and skips
            // DisconnectInterface, so the callback fires at most once per connected period.
            if (socket == null)
                return false;

            var wasconnected = false;
            try
            {
                wasconnected = fullyConnected;
                _iv = null;

                try
                {
                    // Shutdown can throw on a socket that is already closed or never connected;
                    // that is ignored so Close still runs.
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) { }
                socket.Close();
                
                DisconnectCompleted();
            }
            catch (Exception ) { }

            // A socket that never got an IV is closed without notifying the derived class.
            if (wasconnected)
            {
                if (callInterface)
                    DisconnectInterface();
            }

            return wasconnected;
        }

        protected virtual void DisconnectCompleted()
        {
            // no operation in base class
        }

        /// <summary>
        /// Disconnect normally calls DisconnectInterface if it was connected
        /// at time of disconnect.
        /// </summary>
        protected virtual void DisconnectInterface()
        {
            // must be implemented by derived class
            throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// With finishSends, the disconnect is postponed while a send is in flight or queued, and
        /// SendCompleted performs it with the stored callInterface once the queue is empty.
        /// </summary>
        public void Disconnect(bool callInterface, bool finishSends = false)
        {
            var donow = true;
            if (finishSends)
            {
                lock (_sendLock)
                {
                    // wait to disconnect until after completed queue
                    if (_sendArgs.UserToken != null || _toSend.Count > 0)
                    {
                        donow = false;
                        _disconOnSendComplete = true;
                        _disconCallInterface = callInterface;
                    }
                }
            }

            if (donow)
                InternalDisconnect(callInterface);
        }

        /// <summary>
        /// If the socket throws at once, the connection is torn down with the callback instead of
        /// the exception propagating.
        /// </summary>
        protected void StartReceive()
        {
            // kind of cheating in that receive is constructed in base, but started from derived

            var pending = false;
            try
            {
                pending = socket.ReceiveAsync(_recvArgs);
            }
            catch (Exception)
            {
                InternalDisconnect(true);
                return;
            }

            // A synchronous completion raises no Completed event, so the handler runs directly.
            if (!pending)
                ReceiveCompleted(null, _recvArgs);
        }

        /// <summary>
        /// Loops over synchronous completions instead of recursing, so a fast peer cannot deepen
        /// the stack; any break out of the loop disconnects except the pending-receive exit.
        /// </summary>
        private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                var disconnect = true;
                do
                {
                    // Zero bytes with success means the peer closed its side.
                    if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                        break;

                    // Example with a two-byte header: one byte arrives, remaining is 1, and the
                    // buffer is re-armed at offset 1 for one byte; the next byte makes remaining 0
                    // and HandleReceived runs.
                    _bytesReceived += e.BytesTransferred;
                    var remaining = _expectedReceive - _bytesReceived;
                    // The buffer is armed for exactly the remaining count, so overshoot would mean
                    // corrupt state and ends the connection.
                    if (remaining < 0)
                        break;

                    stats.numBytesReceived += e.BytesTransferred;
                    if (remaining != 0)
                        _recvArgs.SetBuffer(_recvBuffer, _bytesReceived, remaining);
                    else
                    {
                        try
                        {
                            // Header validation failures surface here as
                            // SpellbookTransportException and drop the connection.
                            HandleReceived();
                        }
                        catch (SpellbookTransportException ex)
                        {
                            _logger.E(this, "ReceiveCompleted", ex);
                            break;
                        }
                    }

                    var pending = false;
                    try
                    {
                        pending = socket.ReceiveAsync(_recvArgs);
                    }
                    catch (ObjectDisposedException) { break; }
                    catch (Exception ex)
                    {
                        _logger.E(this, "ReceiveCompleted", ex);
                        break;
                    }

                    if (!pending)
                        continue;   // completed synchronously, no event will fire, continue here

                    // The outstanding receive now owns the continuation through its Completed
                    // event.
                    disconnect = false; // no need (will happen after either event or end of while true)
                    break;
                } while (true);

                if (disconnect)
                    InternalDisconnect(true);
            }
            catch (ObjectDisposedException)
            {
                // don't care -- thrown because disconnection happened
            }
            catch (Exception ex)
            {
                _logger.E(this, "ReceiveCompleted", ex);
            }
        }

        /// <summary>
        /// Runs when a phase's bytes are complete, decides the next phase's length and re-arms the
        /// receive.
        /// </summary>
        private void HandleReceived()
        {
            // reset back to start
            _bytesReceived = 0;

            if (_behaviorHeader)
            {
                // read in the header
                switch (_receiveHeader)
                {
                    case TransportHeader.HEADER_U8:
                        // A one-byte header is its own length value, so payloads top out at 255
                        // bytes.
                        _expectedReceive = _recvBuffer[0];
                        break;
                    case TransportHeader.HEADER_U16:
                        _expectedReceive = TransportUtil.GetPayloadSizeU16(_recvBuffer);
                        break;
                    case TransportHeader.HEADER_U32:
                        _expectedReceive = TransportUtil.GetPayloadSizeU32(_recvBuffer);
                        break;
                    default:
                        throw new SpellbookTransportException("Invalid header size");
                }

                // check for readiness
                if (_expectedReceive <= 0)
                    throw new SpellbookTransportException("Invalid data size");
                // Example: with _maxReceive 4096, a header decoding to 5000 throws and the
                // connection is dropped.
                if (_maxReceive != 0 && _expectedReceive > _maxReceive)
                    throw new SpellbookTransportException("Invalid data size");
            }
            else
            {
                // Exceptions from Received are logged and swallowed, so a failing handler does not
                // close the connection.
                stats.numCompletedReceives++;
                try
                {
                    // The next receive writes into the same array, so Received must copy any bytes
                    // it keeps beyond the call.
                    Received(_recvBuffer, _expectedReceive);
                }
                catch (Exception ex)
                {
                    _logger.E(this, "HandleReceived", ex);
                }
                // Back to reading a header; the buffer is already at least header size, so the
                // resize check below leaves it alone.
                _expectedReceive = (int)_receiveHeader;
            }

            // handle if the recv buffer is too small (happens due to payloads sent)
            if (_recvBuffer.Length < _expectedReceive)
            {
                // Rounds up to the next multiple of 1024 above the size: 3000 gives (2 + 1) * 1024
                // = 3072, and exactly 2048 gives 3072 as well.
                var newsize = (_expectedReceive / 1024 + 1) * 1024;
                // Bytes in the old buffer are not carried over; none are needed because the next
                // phase starts at offset 0.
                _recvBuffer = new byte[newsize];
            }

            _recvArgs.SetBuffer(_recvBuffer, 0, _expectedReceive);

            // toggle between reading a header and reading a payload
            _behaviorHeader = !_behaviorHeader;
        }

        protected virtual void Received(byte[] buffer, int contentLength)
        {
            // must be implemented in derived class
            throw new NotSupportedException("not supported");
        }

        /// <summary>
        /// Returns false without sending before SetIV, after disconnect, or once a deferred
        /// disconnect is pending.
        /// </summary>
        public bool Send(byte[] bytes)
        {
            if (!fullyConnected)
                return false;
            if (_disconOnSendComplete)
                return false;

            InternalSend(bytes, bytes.Length, _sendHeader);
            return true;
        }

        public bool Send(byte[] bytes, int length)
        {
            if (!fullyConnected)
                return false;
            if (_disconOnSendComplete)
                return false;

            InternalSend(bytes, length, _sendHeader);
            return true;
        }

        public bool Send(byte[] bytes, int length, TransportHeader header)
        {
            if (!fullyConnected)
                return false;
            if (_disconOnSendComplete)
                return false;

            InternalSend(bytes, length, header);
            return true;
        }

        /// <summary>
        /// Throws for a null array or a length outside 1..bytes.Length; the header is built outside
        /// the lock so the locked section stays short.
        /// </summary>
        protected void InternalSend(byte[] bytes, int length, TransportHeader header)
        {
            if (bytes == null)
                throw new ArgumentException("bytes cannot be null");
            if (length <= 0 || length > bytes.Length)
                throw new ArgumentException("Invalid byte size");

            byte[] cachedHeader = null;
            // The header's length field describes only the payload length, not the header itself.
            if (header != TransportHeader.HEADER_NONE)
            {
                cachedHeader = new byte[(int)header];
                TransportUtil.PopulateHeader(cachedHeader, length, header);
            }

            lock (_sendLock)
            {
                // don't pile up the queue with waiting if we don't need to
                if (_toSend.Count == 0 && _sendArgs.UserToken == null)
                {
                    // start the send
                    SendSocket(bytes, length, cachedHeader, (int) header);
                }
                else
                {
                    // Reuses a pooled holder if one is available, otherwise allocates one.
                    var q = _poolQs.Count > 0 ? _poolQs.Pop() : new QueuedSend();
                    q.Buffer = bytes;
                    q.Length = length;
                    q.Header = cachedHeader;
                    q.HeaderLength = (int) header;
                    _toSend.Enqueue(q);
                }
            }
        }

        /// <summary>
        /// Called with _sendLock held, from InternalSend and SendCompleted; returns true if the
        /// send finishes later through SendCompleted.
        /// </summary>
        private bool SendSocket(byte[] bytes, int length, byte[] bheader, int lheader)
        {
            var pending = false;
            // A non-null UserToken marks a send in flight for InternalSend and Disconnect.
            _sendArgs.UserToken = this;

            if (lheader == 0)
            {
                // send only via the buffer
                _sendArgs.BufferList = null;
                _sendArgs.SetBuffer(bytes, 0, length);
            }
            else
            {
                // send a header too, we make a list, it has two items
                var list = new List<ArraySegment<byte>>();

                // first arraysegment is the header
                var seg = new ArraySegment<byte>(bheader, 0, lheader);
                list.Add(seg);

                // second arraysegment is the buffer
                seg = new ArraySegment<byte>(bytes, 0, length);
                list.Add(seg);

                // set it; a single buffer left by a HEADER_NONE send is cleared first
                _sendArgs.SetBuffer(null, 0, 0);
                // The socket sends the segments in order, so the header goes out right before its
                // payload in one operation.
                _sendArgs.BufferList = list;
            }
             

            var disconnect = true;
            try
            {
                _sendArgs.UserToken = this; // mark we are sending so we can actually detect send complete
                // A throw leaves the send unissued and the connection is torn down below.
                pending = socket.SendAsync(_sendArgs);
                disconnect = false;
            }
            catch (ObjectDisposedException)
            {
                // disposed on disconnect
            }
            catch (Exception ex)
            {
                _logger.E(this, "SendSocket", ex);
            }

            if (disconnect)
                InternalDisconnect(true);

            // if pending, we will lazily receive the event
            // if not pending, the send is done now
            if (!pending)
            {
                // A synchronous completion raises no event, so it is recorded here and the
                // in-flight marker is released.
                _sendArgs.UserToken = null;
                stats.numCompletedSends++;
                stats.numBytesSent += _sendArgs.BytesTransferred;
            }

            return pending;
        }

        /// <summary>
        /// Counts the completed send, then under the lock starts the next queued send, repeating
        /// for each one that finishes synchronously.
        /// </summary>
        private void SendCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Only the send that raised the event is counted here; queued sends that complete
            // synchronously in the loop were counted by SendSocket.
            var counted = false;
            try
            {
                while (true)
                {
                    // Any socket error ends the connection and abandons the queued sends.
                    if (e.SocketError != SocketError.Success)
                    {
                        _sendArgs.UserToken = null;
                        InternalDisconnect(true);
                        break;
                    }

                    if (!counted)
                    {
                        stats.numCompletedSends++;
                        stats.numBytesSent += e.BytesTransferred;
                        counted = true;
                    }

                    lock (_sendLock)
                    {
                        // Released before checking the queue, so an empty queue leaves the
                        // connection idle for InternalSend's direct path.
                        _sendArgs.UserToken = null;
                        // The queue is drained here, so a disconnect deferred by
                        // Disconnect(finishSends) runs now.
                        if (_toSend.Count == 0)
                        {
                            // A deferred disconnect runs here with the callInterface flag saved by
                            // Disconnect.
                            if (_disconOnSendComplete)
                                InternalDisconnect(_disconCallInterface);

                            break;
                        }

                        var q = _toSend.Dequeue();
                        // Synchronous completions were already counted inside SendSocket, which is
                        // why the counted flag stops recounting.
                        var pending = SendSocket(q.Buffer, q.Length, q.Header, q.HeaderLength);

                        // The holder is cleared but not returned to _poolQs.
                        q.Reset();

                        // if the send is pending, this handler will be re-invoked
                        // otherwise we just loop around and continue the stuff in sendqueue
                        if (_poolQs.Count < 1000 && pending)
                            break;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // don't care -- thrown because disconnection happened
            }
            catch (Exception ex)
            {
                _logger.E(this, "SendCompleted", ex);
            }
        }
    }

    /// <summary>
    /// Exceptions that bubble up into these connection things should be handled
    /// inside the connection too, so they're usually 'dropped'
    /// </summary>
    [Serializable]
    public class SpellbookTransportException : Exception
    {
        /// <summary>
        /// Thrown by header validation, where ReceiveCompleted catches it, logs it and disconnects.
        /// </summary>
        public SpellbookTransportException() : base() { }
        public SpellbookTransportException(string message) : base(message) { }
        public SpellbookTransportException(string message, Exception inner) : base(message, inner) { }
        protected SpellbookTransportException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Derives from SpellbookTransportException, so a catch of the base type also catches this one.
    /// </summary>
    [Serializable]
    public class SpellbookTransportConnectException : SpellbookTransportException
    {
        public SpellbookTransportConnectException() : base() { }
        public SpellbookTransportConnectException(string message) : base(message) { }
        public SpellbookTransportConnectException(string message, Exception inner) : base(message, inner) { }
        protected SpellbookTransportConnectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Like the connect variant, it is caught by any handler for the base transport exception.
    /// </summary>
    [Serializable]
    public class SpellbookTransportInProgressException : SpellbookTransportException
    {
        public SpellbookTransportInProgressException() : base() { }
        public SpellbookTransportInProgressException(string message) : base(message) { }
        public SpellbookTransportInProgressException(string message, Exception inner) : base(message, inner) { }
        protected SpellbookTransportInProgressException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Also a SpellbookTransportException subtype and handled the same way by base-type catches.
    /// </summary>
    [Serializable]
    public class SpellbookTransportAlreadyConnectedException : SpellbookTransportException
    {
        public SpellbookTransportAlreadyConnectedException() : base() { }
        public SpellbookTransportAlreadyConnectedException(string message) : base(message) { }
        public SpellbookTransportAlreadyConnectedException(string message, Exception inner) : base(message, inner) { }
        protected SpellbookTransportAlreadyConnectedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
