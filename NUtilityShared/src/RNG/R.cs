using System;

namespace NUtility.Shared.RNG {
  /// <summary>
  /// Shared random numbers, safe to call from any thread.
  /// </summary>
  public static class R {
    public static int Next(int maxValue) {
      return Random.Shared.Next(maxValue);
    }

    public static void NextBytes(byte[] buffer) {
      Random.Shared.NextBytes(buffer);
    }
  }
}
