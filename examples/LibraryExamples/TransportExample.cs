using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUtility.Shared.Logging;
using Spellbook.Transport.Base;
using Spellbook.Transport.Client;

namespace LibraryExamples {
  /// <summary>
  /// Talks to the transport stand-in (stubs/TransportServer): PORT uses U8 headers, PORT+1 U16, PORT+2 U32.
  /// </summary>
  public class TransportExample : TransportToGameClientInterface<string> {
    private readonly AutoResetEvent _done = new AutoResetEvent(false);
    private readonly BlockingCollection<byte[]> _echoes = new BlockingCollection<byte[]>();

    public static void Run(int port) {
      var example = new TransportExample();
      example.Talk(port, TransportHeader.HEADER_U8, 100, 255);
      example.Talk(port + 1, TransportHeader.HEADER_U16, 1000, 65535);
      example.Talk(port + 2, TransportHeader.HEADER_U32, 70000, 1000000);

      // a free port: nothing listens there
      var probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
      var closed = ((IPEndPoint)probe.LocalEndPoint).Port;
      probe.Close();
      example.Connect(closed, TransportHeader.HEADER_U32);
    }

    private TransportClientConnection<string> Connect(int port, TransportHeader header) {
      var name = header + " on port " + port;
      var connection = new TransportClientConnection<string>(IPAddress.Loopback, port, this, header, header, name,
        new SpellbookNullLogger());
      connection.Connect();
      _done.WaitOne();
      return connection;
    }

    private void Talk(int port, TransportHeader header, params int[] sizes) {
      var connection = Connect(port, header);
      if (connection.IV == null)
        return;
      Console.WriteLine("  IV: " + connection.IV.Length + " bytes");
      Echo(connection, Encoding.UTF8.GetBytes("hello"));
      foreach (var size in sizes) {
        var message = new byte[size];
        new Random(size).NextBytes(message);
        Echo(connection, message);
      }
      var tooBig = header == TransportHeader.HEADER_U8 ? 256 : header == TransportHeader.HEADER_U16 ? 65536 : 0;
      if (tooBig > 0) {
        try {
          connection.Send(new byte[tooBig]);
        } catch (ArgumentException ex) {
          Console.WriteLine("  send of " + tooBig + " bytes refused: " + ex.Message);
        }
      }
      Console.WriteLine("  " + connection.stats);
      connection.Disconnect(true);
    }

    private void Echo(TransportClientConnection<string> connection, byte[] message) {
      connection.Send(message);
      byte[] echo;
      if (!_echoes.TryTake(out echo, 10000))
        Console.WriteLine("  sent " + message.Length + " bytes, no echo");
      else if (message.Length < 16)
        Console.WriteLine("  sent \"" + Encoding.UTF8.GetString(message) + "\", echo \"" + Encoding.UTF8.GetString(echo) + "\"");
      else
        Console.WriteLine("  sent " + message.Length + " bytes, echo " + echo.Length + " bytes, same: " + echo.AsSpan().SequenceEqual(message));
    }

    public void Connected(TransportClientConnection<string> connection, string state) {
      Console.WriteLine(state + ": Connected");
      _done.Set();
    }

    public void ConnectFailure(TransportClientConnection<string> connection, string state) {
      Console.WriteLine(state + ": ConnectFailure");
      Console.WriteLine("  " + connection.stats);
      _done.Set();
    }

    public void Disconnected(TransportClientConnection<string> connection, string state) {
      Console.WriteLine(state + ": Disconnected");
    }

    public void Received(TransportClientConnection<string> connection, byte[] bytes, int length, string state) {
      var echo = new byte[length];
      Buffer.BlockCopy(bytes, 0, echo, 0, length);
      _echoes.Add(echo);
    }
  }
}
