// Stand-in for the game's server, written from the client's calls: runs it alone until Ctrl+C.
using System;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8008;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length)
                port = int.Parse(args[i + 1]);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            GameServer.Start(port);
            Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
            stop.WaitOne();
            GameServer.Stop();
        }
    }
}
