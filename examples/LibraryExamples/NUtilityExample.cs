using System;
using NUtility.Shared;

namespace LibraryExamples {
  /// <summary>
  /// Time texts of a fixed UTC time, and objects built through GetActivator.
  /// </summary>
  public static class NUtilityExample {
    // 2021-03-04 15:06:07 UTC
    private const long UtcTicks = 637504671670000000;

    private class Sample {
      private static int _made;
      private readonly int _number;

      public Sample() {
        _number = ++_made;
      }

      public override string ToString() {
        return "Sample #" + _number;
      }
    }

    public static void Run() {
      Console.WriteLine("TimeHelper.Now: " + TimeHelper.Now);
      Console.WriteLine("GetDisplayTime(" + UtcTicks + "): " + TimeHelper.GetDisplayTime(UtcTicks));
      Console.WriteLine("GetFileNameTime(" + UtcTicks + "): " + TimeHelper.GetFileNameTime(UtcTicks));
      var activator = typeof(Sample).GetConstructor(Type.EmptyTypes).GetActivator<Sample>();
      Console.WriteLine("GetActivator: " + activator() + ", then " + activator());
    }
  }
}
