// Stands in for the Spellbook transport's server side of one connection: IV first, then an echo of each message.
using System;
using System.Net;
using System.Net.Sockets;
using NUtility.Shared.Logging;
using NUtility.Shared.RNG;
using Spellbook.Transport.Base;

namespace Spellbook.Transport.Server {
  public class ServerConnection : TransportBaseConnection<TransportServer> {
    public ServerConnection(Socket socket, TransportHeader header, ISpellbookLogger logger, TransportServer server)
      : base(header, header, 4096, 0, logger, server) {
      this.socket = socket;
      socket.NoDelay = true;
      remote = (IPEndPoint)socket.RemoteEndPoint;
      local = (IPEndPoint)socket.LocalEndPoint;
      var iv = new byte[16];
      R.NextBytes(iv);
      SetIV(iv);
      Send(iv);
      StartReceive();
    }

    protected override void Received(byte[] buffer, int contentLength) {
      // the receive buffer is reused, and a queued send keeps its array until it is sent
      var echo = new byte[contentLength];
      Buffer.BlockCopy(buffer, 0, echo, 0, contentLength);
      Send(echo);
    }

    protected override void DisconnectInterface() {
      state.Remove(this);
    }
  }
}
