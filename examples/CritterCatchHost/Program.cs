using System;

namespace CritterCatchHost
{
    /// <summary>
    /// The game's start: Main (or the scene the first argument names) is loaded, then each line of standard
    /// input is one command (see the README); the game's output goes to standard output. The end of the input
    /// quits the game, as closing it does.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new GameHost(Console.Out, 1000.0 / 60, args.Length > 0 ? args[0] : null);
            string line;
            while (!host.HasQuit && (line = Console.ReadLine()) != null)
            {
                // Typed commands show on the terminal; piped ones are echoed so the output reads as a session.
                if (Console.IsInputRedirected) Console.Out.WriteLine("> " + line);
                host.Do(line);
            }
            host.Do("quit");
            Console.Out.Flush();
        }
    }
}
