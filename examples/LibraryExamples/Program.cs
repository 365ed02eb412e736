using System;

namespace LibraryExamples {
  /// <summary>
  /// One example per library; the first argument chooses it.
  /// </summary>
  public static class Program {
    public static int Main(string[] args) {
      switch (args.Length > 0 ? args[0] : "") {
        case "nutility":
          NUtilityExample.Run();
          return 0;
        case "transport":
          TransportExample.Run(args.Length > 1 ? int.Parse(args[1]) : 26400);
          return 0;
        case "cloud":
          CloudExample.Run(args.Length > 1 ? int.Parse(args[1]) : 26393);
          return 0;
        default:
          Console.WriteLine("Usage: LibraryExamples nutility | transport [port] | cloud [port]");
          return 1;
      }
    }
  }
}
