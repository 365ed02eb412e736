using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared.Logging;
using Spellbook.Transport.Base;
using Spellbook.Transport.Server;
using Xunit;

namespace Tests.Transport {
  /// <summary>
  /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
  /// own server.
  /// </summary>
  public class TransportTests : IDisposable {
    private TransportServer _server;

    private int StartServer(TransportHeader header) {
      _server = new TransportServer(header, new SpellbookNullLogger());
      // The port actually bound is returned.
      return _server.Start(0);
    }

    public void Dispose() {
      if (_server != null)
        _server.Stop();
    }

    /// <summary>
    /// BitConverter writes the host's byte order, which matches the little-endian U32 header only
    /// on little-endian hosts.
    /// </summary>
    private static byte[] Frame(byte[] payload) {
      return BitConverter.GetBytes(payload.Length).Concat(payload).ToArray();
    }

    [Fact]
    public void ConnectCompletesTheIVHandshakeOrFailsOnce() {
      var client = TestClient.Connect(StartServer(TransportHeader.HEADER_U32), TransportHeader.HEADER_U32);
      Assert.Equal(1, client.Connects);
      Assert.Equal(16, client.Connection.IV.Length);
      Assert.True(client.Connection.IsConnected());
      // The IV is 16 bytes and arrives during the handshake before Connected is called.
      Assert.Equal(1, client.Connection.stats.numConnected);

      var refused = TestClient.Connect(TestClient.ClosedPort(), TransportHeader.HEADER_U32);
      Assert.Equal(1, refused.Failures);
      Assert.Equal(0, refused.Connects);
      Assert.Equal(1, refused.Connection.stats.numConnectionFailures);
      Assert.False(refused.Connection.Send(new byte[1]));
    }

    [Fact]
    public void ASilentServerEndsInOneConnectFailureAtTheTimeout() {
      using (var listener = TestClient.Listen()) {
        // The listener's backlog completes the TCP connect, but nothing ever sends the IV, so only
        // the one-second timeout can end the attempt.
        var client = TestClient.Connect(TestClient.Port(listener), TransportHeader.HEADER_U32, 1);
        Assert.Equal(1, client.Failures);
        Assert.Equal(0, client.Connects);
        Assert.Null(client.Connection.IV);
      }
    }

    [Theory]
    [InlineData(TransportHeader.HEADER_U8, 255)]
    [InlineData(TransportHeader.HEADER_U16, 65535)]
    [InlineData(TransportHeader.HEADER_U32, 300000)]
    public void MessagesOfEachHeaderSizeAreEchoedAndCounted(TransportHeader header, int max) {
      var client = TestClient.Connect(StartServer(header), header);
      var connection = client.Connection;
      var sizes = new[] { 1, 200, max };
      foreach (var size in sizes) {
        var message = new byte[size];
        new Random(size).NextBytes(message);
        Assert.True(connection.Send(message));
        Assert.Equal(message, client.Next());
      }
      // No U32 message here is big enough to reach that header's limit.
      if (header != TransportHeader.HEADER_U32)
        Assert.Throws<ArgumentException>(() => connection.Send(new byte[max + 1]));

      // Each message costs its payload plus one header, where the header's int value is its byte
      // size. With U16 that is 1 + 200 + 65535 + 3 * 2 = 65742.
      var bytes = sizes.Sum() + sizes.Length * (int)header;
      // Echoes can arrive before the send counters update, so this waits for them.
      Assert.True(SpinWait.SpinUntil(() => connection.stats.numCompletedSends == sizes.Length, 5000));
      Assert.Equal(bytes, connection.stats.numBytesSent);
      // One extra receive and 16 + header bytes come from the IV frame.
      Assert.Equal(sizes.Length + 1, connection.stats.numCompletedReceives);
      Assert.Equal(bytes + 16 + (int)header, connection.stats.numBytesReceived);
    }

    [Fact]
    public void AHeaderlessSendMayBeFollowedByAFramedOne() {
      var client = TestClient.Connect(StartServer(TransportHeader.HEADER_U8), TransportHeader.HEADER_U8);
      // With HEADER_NONE the caller writes the header itself. The leading 2 is the U8 length of
      // the two bytes after it.
      Assert.True(client.Connection.Send(new byte[] { 2, 7, 8 }, 3, TransportHeader.HEADER_NONE));
      Assert.Equal(new byte[] { 7, 8 }, client.Next());
      Assert.True(client.Connection.Send(new byte[] { 9 }));
      Assert.Equal(new byte[] { 9 }, client.Next());
    }

    [Fact]
    public void HeadersHoldTheLengthLittleEndianWithinTheirLimits() {
      var buffer = new byte[4];
      TransportUtil.PopulateHeader(buffer, 300, TransportHeader.HEADER_U16);
      // 300 is 0x012C, written low byte first.
      Assert.Equal(new byte[] { 0x2C, 0x01 }, buffer.Take(2));
      Assert.Equal(300, TransportUtil.GetPayloadSizeU16(buffer));
      TransportUtil.PopulateHeader(buffer, 0x12345678, TransportHeader.HEADER_U32);
      Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, buffer);
      Assert.Equal(0x12345678, TransportUtil.GetPayloadSizeU32(buffer));
      TransportUtil.PopulateHeader(buffer, 255, TransportHeader.HEADER_U8);
      Assert.Equal(255, buffer[0]);
      Assert.Throws<ArgumentException>(() => TransportUtil.PopulateHeader(buffer, 256, TransportHeader.HEADER_U8));
      Assert.Throws<ArgumentException>(() => TransportUtil.PopulateHeader(buffer, 65536, TransportHeader.HEADER_U16));
    }

    [Fact]
    public void PartialReadsAreJoinedIntoWholeMessages() {
      using (var listener = TestClient.Listen()) {
        var client = TestClient.Start(TestClient.Port(listener), TransportHeader.HEADER_U32);
        using (var peer = listener.Accept()) {
          peer.NoDelay = true;
          var message = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
          // The bytes are a 16-byte IV frame and then the message, 324 bytes in all. The pieces
          // below add up to the same total and split both headers across reads.
          var bytes = Frame(new byte[16]).Concat(Frame(message)).ToArray();
          var written = 0;
          foreach (var piece in new[] { 1, 3, 10, 8, 2, 100, 200 }) {
            peer.Send(bytes, written, piece, SocketFlags.None);
            written += piece;
            // the next piece goes only after the client has read this one
            Assert.True(SpinWait.SpinUntil(() => client.Connection.stats.numBytesReceived == written, 5000));
          }
          Assert.Equal(bytes.Length, written);
          Assert.True(client.Done.Wait(5000));
          Assert.Equal(1, client.Connects);
          Assert.Equal(message, client.Next());
        }
      }
    }

    [Fact]
    public void QueuedSendsGoInOrderAndFinishSendsDisconnectsAfterThem() {
      using (var listener = TestClient.Listen()) {
        var client = TestClient.Start(TestClient.Port(listener), TransportHeader.HEADER_U32);
        using (var peer = listener.Accept()) {
          peer.Send(Frame(new byte[16]));
          Assert.True(client.Done.Wait(5000));
          var connection = client.Connection;
          // the first send outgrows the socket buffers, so the later ones wait in the queue
          var big = new byte[32 << 20];
          Assert.True(connection.Send(big));
          for (var i = 1; i <= 20; i++)
            Assert.True(connection.Send(Enumerable.Repeat((byte)i, i).ToArray()));
          connection.Disconnect(true, true);
          Assert.False(connection.Send(new byte[1]));

          using (var reader = new BinaryReader(new NetworkStream(peer))) {
            Assert.Equal(big.Length, reader.ReadBytes(reader.ReadInt32()).Length);
            for (var i = 1; i <= 20; i++)
              Assert.Equal(Enumerable.Repeat((byte)i, i).ToArray(), reader.ReadBytes(reader.ReadInt32()));
            // -1 means the peer closed right after the last queued message.
            Assert.Equal(-1, reader.PeekChar());
          }
          Assert.True(client.Gone.Wait(5000));
          Assert.Equal(1, client.Disconnects);
          Assert.Equal(21, connection.stats.numCompletedSends);
          // The small messages hold 1 + 2 + ... + 20 = 210 bytes, and all 21 sends carry a 4-byte
          // header.
          Assert.Equal(big.Length + 210 + 21 * 4, connection.stats.numBytesSent);
        }
      }
    }

    [Fact]
    public void DisconnectCallsDisconnectedOnce() {
      var port = StartServer(TransportHeader.HEADER_U8);
      var client = TestClient.Connect(port, TransportHeader.HEADER_U8);
      client.Connection.Disconnect(true);
      // This is checked without waiting, so Disconnected has already run when Disconnect returns.
      Assert.Equal(1, client.Disconnects);
      Assert.False(client.Connection.IsConnected());
      Assert.False(client.Connection.Send(new byte[1]));

      // disconnecting from Received: the receive loop must stop rather than read its last bytes again
      var inside = TestClient.Connect(port, TransportHeader.HEADER_U8);
      inside.OnReceived = () => inside.Connection.Disconnect(true);
      Assert.True(inside.Connection.Send(new byte[] { 97 }));
      Assert.True(inside.Gone.Wait(5000));
      // During 300 ms there must be neither a second Disconnected nor a repeated message.
      Assert.False(SpinWait.SpinUntil(() => inside.Disconnects > 1 || inside.Messages.Count > 1, 300));
      Assert.Equal(1, client.Disconnects);
    }
  }
}
