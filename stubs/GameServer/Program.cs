// Stand-in for the game server: the console start. Arguments: [game port] [HTTP port]
// (defaults 12530 and the port of Constants.WorldUploadURL); stdin commands: "kick NAME", "quit".
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 12530;
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : new Uri(Constants.WorldUploadURL).Port;
            var server = new Server(port, httpPort, Path.Combine(Path.GetTempPath(), "game-server-worlds"));
            server.Start();
            Console.WriteLine("Game server on 127.0.0.1:{0}, worlds over HTTP on 127.0.0.1:{1}", server.Port, server.Worlds.Port);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                if (line.StartsWith("kick "))
                    Console.WriteLine(server.Kick(line.Substring(5).Trim()) ? "kicked" : "no such player");
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
