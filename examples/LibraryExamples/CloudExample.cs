using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Assets.Spellbook.Cloud.Unity;
using NUtility.Shared.Network;
using Spellbook.Cloud.Library;

namespace LibraryExamples {
  /// <summary>
  /// Every ISbCloudClient call for two players against the cloud stand-in (stubs/SpellbookCloudServer), printing
  /// what comes back. cloud.gameservice.example is reached through HOST_MAP. The clients log through the game's
  /// SpellbookUnityCloudLogger, whose lines come out as the Unity console's ([log] ..., [warning] ...).
  /// </summary>
  public static class CloudExample {
    private const string Game = "Example Game";
    private const string Kills = "Lifetime Kills";

    public static void Run(int port) {
      IPAddress ip = null;
      var resolved = new ManualResetEvent(false);
      DnsResolver.Resolve(null, "cloud.gameservice.example", true, (host, address) => {
        ip = address;
        resolved.Set();
      });
      resolved.WaitOne();
      if (ip == null) {
        Console.WriteLine("cloud.gameservice.example has no address; set HOST_MAP=cloud.gameservice.example=127.0.0.1");
        return;
      }

      var alice = NewClient();
      var bob = NewClient();
      Try("GetPlayer before Init", () => alice.GetPlayer("alice-device"));

      Show("Init alice-device Alice", alice.Init(ip, port, "alice-device", "Alice", "alice-secret"), r => Player(r.MyPlayer));
      Show("Init bob-device Bob", bob.Init(ip, port, "bob-device", "Bob", "bob-secret"), r => Player(r.MyPlayer));
      var intruder = NewClient();
      Show("Init alice-device with a wrong secret", intruder.Init(ip, port, "alice-device", "Mallory", "wrong"),
        r => Player(r.MyPlayer));
      Console.WriteLine("   still connected: " + intruder.IsConnected);

      Show("AddCloudKey alice-phone", alice.AddCloudKey("alice-phone"), r => Player(r.Result.Player));
      Show("GetPlayer alice-phone", bob.GetPlayer("alice-phone"), r => Player(r.Result.Player));

      Show("SetScore Alice " + Kills + " 120", alice.SetScore(Kills, 120), r => Score(r.Result.Score));
      Show("SetScore Bob " + Kills + " 250", bob.SetScore(Kills, 250), r => Score(r.Result.Score));
      Show("SetScore Alice Best Time 42", alice.SetScore("Best Time", 42), r => Score(r.Result.Score));

      Show("GetScore mine (Alice)", alice.GetScore(Kills), r => Score(r.Result.Score));
      Show("GetScore of Bob's player", alice.GetScore(Kills, bob.MyPlayer), r => Score(r.Result.Score));
      Show("GetScore of alice-phone", bob.GetScore(Kills, "alice-phone"), r => Score(r.Result.Score));

      foreach (CloudTimeFilter filter in Enum.GetValues(typeof(CloudTimeFilter)))
        Show("GetScoreboard 0..9 " + filter, alice.GetScoreboard(Kills, 0, 10, filter), r => Board(r.Result.Scores));
      Show("GetScoreboard 1..1 All", alice.GetScoreboard(Kills, 1, 1, CloudTimeFilter.All), r => Board(r.Result.Scores));
      Show("GetScoreboard of Bob's player", alice.GetScoreboard(Kills, new[] { bob.MyPlayer }), r => Board(r.Result.Scores));
      Show("GetScoreboard of alice-phone, nobody", bob.GetScoreboard(Kills, new[] { "alice-phone", "nobody" }),
        r => Board(r.Result.Scores));

      Show("GetAllScores of Alice's player", bob.GetAllScores(alice.MyPlayer), r => AllScores(r.Result));
      Show("GetAllScores of bob-device", alice.GetAllScores("bob-device"), r => AllScores(r.Result));

      Show("GetPlayer bob-device", alice.GetPlayer("bob-device"), r => Player(r.Result.Player));
      Show("GetPlayer nobody", alice.GetPlayer("nobody"), r => Player(r.Result.Player));

      var save = new byte[1800];
      new Random().NextBytes(save);
      var set = Show("SetBlob 0, 1800 bytes", alice.SetBlob(0, save), r => "blob id " + r.Result.BlobId);
      Show("SetBlob 0, the same bytes again", alice.SetBlob(0, save), r => "blob id " + r.Result.BlobId);
      var knownId = set.Result == null ? 0 : set.Result.BlobId;
      Show("TryGetBlob 0 knowing id " + knownId, alice.TryGetBlob(0, knownId), r => "blob id " + r.Result.Blob.LastId);
      Show("TryGetBlob 0 knowing id 0", alice.TryGetBlob(0, 0), r => "blob id " + r.Result.Blob.LastId + ", "
        + r.Result.Blob.Data.Length + " bytes, same as sent: " + r.Result.Blob.Data.SequenceEqual(save));

      Show("SetScore with an empty score name", alice.SetScore("", 1), r => Score(r.Result.Score));
      alice.Disconnect();
      Console.WriteLine("Disconnect Alice: connected " + alice.IsConnected + ", initialized " + alice.IsInitialized);
      bob.Dispose();
      Console.WriteLine("Dispose Bob: connected " + bob.IsConnected + ", initialized " + bob.IsInitialized);
      Try("SetScore after Disconnect", () => alice.SetScore(Kills, 1));
    }

    private static SbCloudClient NewClient() {
      return new SbCloudClient(new UnityGZipCompression(), Game, new SpellbookUnityCloudLogger());
    }

    /// <summary>
    /// Waits (10 s at most) until the request leaves Pending and prints its status with the result or the error.
    /// </summary>
    private static T Show<T>(string call, T request, Func<T, string> result) where T : SbCloudRequest {
      var watch = Stopwatch.StartNew();
      while (request.Status == SbCloudRequestStatus.Pending && watch.ElapsedMilliseconds < 10000)
        Thread.Sleep(5);
      var text = request.Status == SbCloudRequestStatus.Success ? result(request)
        : request.ErrorMessage == null ? "" : request.ErrorMessage;
      Console.WriteLine(call + ": " + request.Status + (text.Length > 0 ? " - " + text : ""));
      return request;
    }

    private static void Try(string call, Action action) {
      try {
        action();
        Console.WriteLine(call + ": no exception");
      } catch (Exception ex) {
        Console.WriteLine(call + ": throws " + ex.Message);
      }
    }

    private static string Player(SbCloudPlayer player) {
      return player.Name + " (player #" + player.Id + ")";
    }

    private static string Score(SbCloudPlayerScore score) {
      return "#" + score.Rank + " " + score.Player.Name + " " + score.Value;
    }

    private static string Board(List<SbCloudPlayerScore> scores) {
      return scores.Count == 0 ? "(empty)" : string.Join(", ", scores.Select(Score));
    }

    private static string AllScores(SbCloudResultGotScores result) {
      return string.Join(", ", result.ScoreNames.Select((name, i) => name + " " + Score(result.Scores[i])));
    }
  }
}
