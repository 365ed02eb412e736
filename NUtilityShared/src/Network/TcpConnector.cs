using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared.Logging;

namespace NUtility.Shared.Network {
  /// <summary>
  /// Connects in the background and hands the connected socket to the callback. A callback that
  /// returns false refuses the socket, which is closed. With retry set, a failed or refused attempt
  /// is tried again after retryDelayMs until a socket is taken or Stop is called.
  /// </summary>
  public class TcpConnector {
    private readonly ISpellbookLogger _logger;
    private readonly Func<Socket, bool> _connected;
    private readonly IPEndPoint _remote;
    private readonly bool _retry;
    private readonly int _retryDelayMs;
    private readonly ManualResetEvent _stop = new ManualResetEvent(false);
    private Thread _thread;

    public TcpConnector(ISpellbookLogger logger, Func<Socket, bool> connected, IPAddress address, int port,
      bool retry, int retryDelayMs) {
      _logger = logger;
      _connected = connected;
      _remote = new IPEndPoint(address, port);
      _retry = retry;
      _retryDelayMs = retryDelayMs;
    }

    public void TryConnect() {
      if (_thread != null)
        return;
      _stop.Reset();
      _thread = new Thread(Run) { IsBackground = true, Name = "TcpConnector " + _remote };
      _thread.Start();
    }

    public void Stop() {
      _stop.Set();
    }

    private void Run() {
      do {
        var socket = new Socket(_remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        try {
          var result = socket.BeginConnect(_remote, null, null);
          if (WaitHandle.WaitAny(new[] { result.AsyncWaitHandle, _stop }, _retryDelayMs) == 0) {
            socket.EndConnect(result);
            if (!_stop.WaitOne(0) && _connected(socket)) {
              _thread = null;
              return;
            }
          }
        } catch (Exception ex) {
          if (_logger != null)
            _logger.W(this, "TryConnect", "Connect to " + _remote + " failed: " + ex.Message);
        }
        socket.Close();
      } while (_retry && !_stop.WaitOne(_retryDelayMs));
      _thread = null;
    }
  }
}
