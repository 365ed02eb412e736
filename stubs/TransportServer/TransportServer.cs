// Stands in for the Spellbook transport's server: sends each client a random IV, then echoes every message.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared.Logging;
using Spellbook.Transport.Base;

namespace Spellbook.Transport.Server {
  /// <summary>
  /// Listens on one port; its connections receive and send with the one header given.
  /// </summary>
  public class TransportServer {
    private readonly TransportHeader _header;
    private readonly ISpellbookLogger _logger;
    private readonly List<ServerConnection> _connections = new List<ServerConnection>();
    private Socket _listener;

    public TransportServer(TransportHeader header, ISpellbookLogger logger) {
      _header = header;
      _logger = logger;
    }

    /// <summary>
    /// Starts listening on 127.0.0.1 and returns the port (a port of 0 takes a free one).
    /// </summary>
    public int Start(int port) {
      _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      _listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
      _listener.Listen(16);
      new Thread(AcceptLoop) { IsBackground = true }.Start(_listener);
      return ((IPEndPoint)_listener.LocalEndPoint).Port;
    }

    public void Stop() {
      _listener.Close();
      lock (_connections) {
        foreach (var connection in _connections.ToArray())
          connection.Disconnect(true);
      }
    }

    internal void Remove(ServerConnection connection) {
      lock (_connections) {
        _connections.Remove(connection);
      }
    }

    private void AcceptLoop(object listener) {
      try {
        while (true) {
          var socket = ((Socket)listener).Accept();
          lock (_connections) {
            _connections.Add(new ServerConnection(socket, _header, _logger, this));
          }
        }
      } catch (Exception) {
        // the listener was closed by Stop
      }
    }
  }
}
