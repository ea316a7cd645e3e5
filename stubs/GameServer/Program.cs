// Stand-in for the game's servers: command line. dotnet run --project stubs/GameServer [-- --http N --push N --room N --wall N --data seed.json --wall-open S --wall-time S]
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int http = 18080, push = 19501, room = 17777, wall = 17778, open = 0, time = 600;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--http": http = int.Parse(v); break;
                    case "--push": push = int.Parse(v); break;
                    case "--room": room = int.Parse(v); break;
                    case "--wall": wall = int.Parse(v); break;
                    case "--data": data = v; break;
                    case "--wall-open": open = int.Parse(v); break;
                    case "--wall-time": time = int.Parse(v); break;
                    default:
                        Console.Error.WriteLine("usage: GameServer [--http N] [--push N] [--room N] [--wall N] [--data seed.json] [--wall-open S] [--wall-time S]");
                        return 2;
                }
            }
            var server = new Server(http, push, room, wall, data) { WallOpenDelay = open, WallDuration = time };
            server.Start();
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
