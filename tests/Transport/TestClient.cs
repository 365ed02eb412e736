using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared.Logging;
using Spellbook.Transport.Base;
using Spellbook.Transport.Client;

namespace Tests.Transport {
  /// <summary>
  /// Records what a TransportClientConnection reports to its game interface.
  /// </summary>
  public class TestClient : TransportToGameClientInterface<object> {
    /// <summary>
    /// Done is set by Connected or ConnectFailure, and Gone by Disconnected, so a test can wait for
    /// either outcome.
    /// </summary>
    public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
    public readonly ManualResetEventSlim Gone = new ManualResetEventSlim();
    public readonly BlockingCollection<byte[]> Messages = new BlockingCollection<byte[]>();
    /// <summary>
    /// Callbacks may run on threads other than the test's, so these counters are only changed
    /// through Interlocked.
    /// </summary>
    public int Connects, Failures, Disconnects;
    public Action OnReceived;
    public TransportClientConnection<object> Connection;

    /// <summary>
    /// Starts connecting; Done is set once Connected or ConnectFailure has been called.
    /// </summary>
    public static TestClient Start(int port, TransportHeader header, int timeout = 5) {
      var client = new TestClient();
      client.Connection = new TransportClientConnection<object>(IPAddress.Loopback, port, client, header, header, null,
        new SpellbookNullLogger(), timeout);
      client.Connection.Connect();
      return client;
    }

    public static TestClient Connect(int port, TransportHeader header, int timeout = 5) {
      var client = Start(port, header, timeout);
      // Allows the whole connect timeout plus three seconds of slack; the default of 5 gives 8000
      // ms.
      Xunit.Assert.True(client.Done.Wait(timeout * 1000 + 3000));
      return client;
    }

    public byte[] Next() {
      byte[] message;
      // Fails the test if no message arrives within five seconds instead of blocking forever.
      Xunit.Assert.True(Messages.TryTake(out message, 5000));
      return message;
    }

    public void Connected(TransportClientConnection<object> connection, object state) {
      Interlocked.Increment(ref Connects);
      Done.Set();
    }

    public void ConnectFailure(TransportClientConnection<object> connection, object state) {
      Interlocked.Increment(ref Failures);
      Done.Set();
    }

    public void Disconnected(TransportClientConnection<object> connection, object state) {
      Interlocked.Increment(ref Disconnects);
      Gone.Set();
    }

    public void Received(TransportClientConnection<object> connection, byte[] bytes, int length, object state) {
      // Only the first length bytes are the message, and copying keeps the stored array apart from
      // the passed buffer.
      var message = new byte[length];
      Buffer.BlockCopy(bytes, 0, message, 0, length);
      Messages.Add(message);
      if (OnReceived != null)
        OnReceived();
    }

    /// <summary>
    /// A listening socket on a free loopback port, and a port where nothing listens.
    /// </summary>
    public static Socket Listen() {
      var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      // Port 0 lets the system choose a free port.
      listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
      listener.Listen(4);
      return listener;
    }

    public static int Port(Socket listener) {
      return ((IPEndPoint)listener.LocalEndPoint).Port;
    }

    /// <summary>
    /// Disposing the listener frees its port, so a connect there is refused unless something else
    /// takes the port first.
    /// </summary>
    public static int ClosedPort() {
      using (var listener = Listen())
        return Port(listener);
    }
  }
}
