// Stand-in for the game's server (plain): `GameServer [PORT] [DATA_DIR] [RECEIVED_DIR]` answers on 127.0.0.1:PORT
// (8080 unless given) from DATA_DIR (the data/ folder beside the program unless given) until it is stopped, and
// keeps what it receives under RECEIVED_DIR (received/ in the working folder unless given); beside it the ride
// server stand-in (RideServer.cs), which takes its console lines from standard input.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            string received = args.Length > 2 ? args[2] : "received";
            using (Server server = new Server(data, port, Console.Out, received))
            {
                server.Start();
                Console.WriteLine("game server stand-in on 127.0.0.1:" + server.Port + " answering from " + data + ", keeping what it receives in " + Path.GetFullPath(received));
                using (RideServer ride = new RideServer(data, RideServer.PortIn(data), Console.Out))
                {
                    Console.WriteLine("ride server stand-in on 127.0.0.1:" + ride.Port + "; console lines: popup, voice, achievement, hold, release, clock, riders");
                    string line;
                    while ((line = Console.ReadLine()) != null) Console.WriteLine(ride.Command(line));
                    new ManualResetEvent(false).WaitOne();
                }
            }
            return 0;
        }
    }
}
