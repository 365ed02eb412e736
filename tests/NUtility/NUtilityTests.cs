using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUtility.Shared;
using NUtility.Shared.Logging;
using NUtility.Shared.Network;
using Xunit;

namespace Tests.NUtility {
  public class NUtilityTests {
    public class Made {
      public readonly string Text;

      public Made() {
        Text = "made";
      }
    }

    [Serializable]
    public class Saved {
      public Dictionary<string, int> Scores;
      public List<string> Names;
    }

    private class Session : NetSession {
      public readonly BlockingCollection<byte[]> Data = new BlockingCollection<byte[]>();
      public readonly BlockingCollection<string> Reasons = new BlockingCollection<string>();

      public Session(Socket socket, int maxMessageSize) : base(new SpellbookNullLogger(), socket, true, maxMessageSize) { }

      protected override void OnData(byte[] data) {
        Data.Add(data);
      }

      protected override void OnDisconnect(string reason) {
        Reasons.Add(reason);
      }

      /// <summary>
      /// The wait is at most 5 seconds, so a missing item fails the test instead of hanging it.
      /// </summary>
      public T Next<T>(BlockingCollection<T> items) {
        T item;
        Assert.True(items.TryTake(out item, 5000));
        return item;
      }
    }

    [Fact]
    public void TimeTextsShowUtcTicksInLocalTime() {
      var utc = new DateTime(2021, 3, 4, 15, 6, 7, DateTimeKind.Utc);
      var local = utc.ToLocalTime();
      var display = TimeHelper.GetDisplayTime(utc.Ticks);
      // The display text round-trips back to the same UTC time. The time has no milliseconds, so
      // nothing is lost in the format.
      Assert.Equal(utc, DateTime.ParseExact(display, TimeHelper.DisplayTimeFormat, CultureInfo.CurrentCulture).ToUniversalTime());
      // The file name form is local time as yyyyMMddHHmmss, with no separators.
      Assert.Equal(local.ToString("yyyyMMddHHmmss"), TimeHelper.GetFileNameTime(utc.Ticks));
      var now = DateTime.ParseExact(TimeHelper.Now, TimeHelper.LogTimeFormat, CultureInfo.CurrentCulture);
      Assert.True(Math.Abs((DateTime.Now - now).TotalSeconds) < 5);
    }

    [Fact]
    public void ActivatorBuildsNewObjects() {
      var activator = typeof(Made).GetConstructor(Type.EmptyTypes).GetActivator<Made>();
      var first = activator();
      var second = activator();
      Assert.NotSame(first, second);
      Assert.Equal("made", second.Text);
    }

    [Fact]
    public void BinarySerializerRoundTripsCollections() {
      var saved = new Saved { Scores = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, Names = new List<string> { "x", "y" } };
      byte[] data;
      int length;
      new NBinarySerializer().Serialize(saved, out data, out length);
      // Serialize may return a buffer longer than the data, so only the first length bytes are
      // read back.
      var back = (Saved)new NBinarySerializer().Deserialize(data.Take(length).ToArray());
      Assert.Equal(saved.Scores, back.Scores);
      Assert.Equal(saved.Names, back.Names);
    }

    [Fact]
    public void ComputeHashFollowsContents() {
      // The hash depends on order and length: reversing the bytes or adding a trailing zero
      // changes it.
      var hash = Arrays.ComputeHash(new byte[] { 1, 2, 3 });
      Assert.Equal(hash, Arrays.ComputeHash(new byte[] { 1, 2, 3 }));
      Assert.NotEqual(hash, Arrays.ComputeHash(new byte[] { 1, 2, 4 }));
      Assert.NotEqual(hash, Arrays.ComputeHash(new byte[] { 3, 2, 1 }));
      Assert.NotEqual(hash, Arrays.ComputeHash(new byte[] { 1, 2, 3, 0 }));
    }

    [Fact]
    public void NetSessionFramesMessagesAndEndsOnce() {
      using (var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
        // Port 0 lets the system choose a free port.
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Listen(4);
        Func<int, Session[]> pair = max => {
          var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
          socket.Connect(listener.LocalEndPoint);
          // The client end always allows 1 << 20 (1,048,576) bytes. The accepted end gets the
          // limit under test.
          return new[] { new Session(socket, 1 << 20), new Session(listener.Accept(), max) };
        };

        var sessions = pair(1 << 20);
        var left = sessions[0];
        var right = sessions[1];
        // The count is 3, so only the first three bytes are sent and the 9 never arrives.
        left.Send(new byte[] { 1, 2, 3, 9 }, 3);
        Assert.Equal(new byte[] { 1, 2, 3 }, right.Next(right.Data));
        // The message is 300,000 bytes, under the 1 << 20 limit, and must arrive as one message.
        var big = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
        right.Send(big, big.Length);
        Assert.Equal(big, left.Next(left.Data));
        left.Disconnect("bye");
        Assert.Equal("bye", left.Next(left.Reasons));
        // The far end also gets a disconnect reason, whatever its text.
        right.Next(right.Reasons);
        Assert.False(left.IsConnected);
        Assert.False(right.IsConnected);
        // A second Disconnect adds no reason, so a session ends only once.
        left.Disconnect("again");
        Assert.Empty(left.Reasons);

        // a message over the receiver's limit ends the session
        sessions = pair(1000);
        // 1001 bytes is one over the receiver's limit of 1000. The receiver hands no data on and
        // gives the size in its reason.
        sessions[0].Send(new byte[1001], 1001);
        Assert.Equal("Invalid message size 1001", sessions[1].Next(sessions[1].Reasons));
        sessions[0].Next(sessions[0].Reasons);
        Assert.Empty(sessions[1].Data);
      }
    }
  }

  /// <summary>
  /// Tests that change HOST_MAP share this collection so they never run alongside one another.
  /// </summary>
  [Collection("HOST_MAP")]
  public class DnsResolverTests {
    [Fact]
    public void MappedNamesAnswerAtOnceOthersAskDns() {
      var old = Environment.GetEnvironmentVariable("HOST_MAP");
      try {
        // HOST_MAP holds comma-separated name=address entries, with an optional port. The lookup
        // ignores case ("TEST" matches "test"), and the port is not part of the address returned.
        Environment.SetEnvironmentVariable("HOST_MAP", "other.example=10.1.2.3,test.nutility.example=127.0.0.2:8080");
        IPAddress mapped = null;
        // A mapped name is answered before Resolve returns, so no wait is needed even with a null
        // logger.
        DnsResolver.Resolve(null, "TEST.nutility.example", true, (host, address) => mapped = address);
        Assert.Equal(IPAddress.Parse("127.0.0.2"), mapped);

        IPAddress resolved = null;
        var done = new ManualResetEventSlim();
        DnsResolver.Resolve(new SpellbookNullLogger(), "localhost", true, (host, address) => {
          resolved = address;
          done.Set();
        });
        Assert.True(done.Wait(5000));
        Assert.Equal(IPAddress.Loopback, resolved);
      } finally {
        // The old value is restored even when an assertion fails, so later tests see the same
        // environment.
        Environment.SetEnvironmentVariable("HOST_MAP", old);
      }
    }
  }
}
