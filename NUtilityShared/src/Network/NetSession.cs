using System;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared.Logging;

namespace NUtility.Shared.Network {
  /// <summary>
  /// One connected socket that exchanges messages, each framed by a 4-byte little-endian length.
  /// Receiving starts at once on a background thread; OnData gets each whole message and
  /// OnDisconnect is called once, whichever side ends the session.
  /// </summary>
  public abstract class NetSession : INetSession {
    private readonly ISpellbookLogger _logger;
    private readonly Socket _socket;
    private readonly int _maxMessageSize;
    private readonly object _sendLock = new object();
    /// <summary>
    /// Set to 1 only by the Interlocked.Exchange in Disconnect; any nonzero value means the session
    /// has ended.
    /// </summary>
    private int _disconnected;

    public string RemoteIdentity { get; private set; }

    public bool IsConnected { get { return _disconnected == 0 && _socket.Connected; } }

    /// <summary>
    /// A message longer than maxMessageSize ends the session.
    /// </summary>
    protected NetSession(ISpellbookLogger logger, Socket socket, bool noDelay, int maxMessageSize) {
      _logger = logger;
      _socket = socket;
      _socket.NoDelay = noDelay;
      _maxMessageSize = maxMessageSize;
      RemoteIdentity = Convert.ToString(socket.RemoteEndPoint);
      // Receiving begins here, before any derived constructor body has run.
      new Thread(ReceiveLoop) { IsBackground = true, Name = "NetSession " + RemoteIdentity }.Start();
    }

    protected abstract void OnData(byte[] data);

    protected abstract void OnDisconnect(string reason);

    public void Send(byte[] data, int length) {
      // Frame is a 4-byte length followed by the payload; a length of 10 gives a 14-byte frame.
      var frame = new byte[length + 4];
      BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), length);
      // The header is little-endian on every machine, which matches the shift decode in
      // ReceiveLoop.
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(frame, 0, 4);
      Buffer.BlockCopy(data, 0, frame, 4, length);
      try {
        // The lock keeps frames from concurrent callers from interleaving on the stream.
        lock (_sendLock) {
          _socket.Send(frame);
        }
      } catch (Exception ex) {
        // A failed send ends the session, and OnDisconnect still runs only once.
        Disconnect("Send failed: " + ex.Message);
      }
    }

    public void Disconnect(string reason) {
      // Only the first caller goes on, so OnDisconnect runs once even when a sender and the
      // receive thread fail together.
      if (Interlocked.Exchange(ref _disconnected, 1) != 0)
        return;
      try {
        // Shutdown can throw on a socket that is already closed; that error is ignored so that
        // Close still runs.
        _socket.Shutdown(SocketShutdown.Both);
      } catch (Exception) { }
      _socket.Close();
      try {
        // A throwing handler is logged rather than passed up to the caller, which may be the
        // receive thread.
        OnDisconnect(reason);
      } catch (Exception ex) {
        if (_logger != null)
          _logger.E(this, "Disconnect", ex);
      }
    }

    private void ReceiveLoop() {
      var header = new byte[4];
      var reason = "Remote closed the connection";
      try {
        while (ReadExactly(header)) {
          // Little-endian decode: bytes 2C 01 00 00 give 300. If the top bit is set, the result is
          // negative and is rejected below.
          var length = header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
          if (length < 0 || length > _maxMessageSize) {
            reason = "Invalid message size " + length;
            break;
          }
          // A zero length is allowed; ReadExactly returns true at once, and OnData gets an empty
          // array.
          var data = new byte[length];
          if (!ReadExactly(data))
            break;
          try {
            // A throwing handler is logged, and the loop goes on reading the next message.
            OnData(data);
          } catch (Exception ex) {
            if (_logger != null)
              _logger.E(this, "OnData", ex);
          }
        }
      } catch (Exception ex) {
        // This includes the error Receive raises after Disconnect has closed the socket from
        // another thread.
        reason = ex.Message;
      }
      // Runs on every way out of the loop, and does nothing if the session has already ended.
      Disconnect(reason);
    }

    private bool ReadExactly(byte[] buffer) {
      var read = 0;
      while (read < buffer.Length) {
        var n = _socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
        // Zero bytes means the peer closed the connection, even partway through a message.
        if (n == 0)
          return false;
        read += n;
      }
      return true;
    }
  }
}
