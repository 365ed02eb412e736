// Stands in for the Spellbook Cloud service: starts it and runs until the process is ended.
using System;
using System.Threading;

namespace Spellbook.Cloud.Server
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [cloud port (26393)] [HTTP port (26380)].
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 26393;
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : 26380;
            SpellbookCloudServer server = new SpellbookCloudServer(port, httpPort);
            server.Start();
            Console.WriteLine("Spellbook Cloud stand-in on 127.0.0.1:" + server.Port + ", HTTP on 127.0.0.1:" + server.HttpPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
