// Stands in for the Spellbook transport's server program: one listener per header size.
using System;
using System.Threading;
using NUtility.Shared.Logging;
using Spellbook.Transport.Base;

namespace Spellbook.Transport.Server {
  public static class Program {
    /// <summary>
    /// Listens on PORT with U8 headers, PORT+1 with U16 and PORT+2 with U32 (PORT defaults to 26400).
    /// </summary>
    public static void Main(string[] args) {
      var port = args.Length > 0 ? int.Parse(args[0]) : 26400;
      var headers = new[] { TransportHeader.HEADER_U8, TransportHeader.HEADER_U16, TransportHeader.HEADER_U32 };
      for (var i = 0; i < headers.Length; i++) {
        new TransportServer(headers[i], new SpellbookNullLogger()).Start(port + i);
        Console.WriteLine("Listening on 127.0.0.1:" + (port + i) + " with " + headers[i]);
      }
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
