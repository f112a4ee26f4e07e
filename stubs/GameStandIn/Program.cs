// GameStandIn: a plain stand-in for the game, which is not rebuilt here. It plays the game's side
// of the profiler's protocol (src/Types.cs) on loopback: the handshake, the description boards
// and frames built from a small event list of its own, with tags, hardware counters, resource
// accesses, page faults and network traffic (Scene.cs).
//
// Usage: mono GameStandIn.exe [port]      (default port 31313; Enter or Ctrl+C stops it)
using System;
using System.Threading;

namespace GameStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = Server.DefaultPort;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine("Usage: GameStandIn.exe [port]   (default {0})", Server.DefaultPort);
                return 1;
            }

            Server server = new Server();
            server.Log = message => Console.WriteLine("[{0:HH:mm:ss.fff}] {1}", DateTime.Now, message);
            server.Start(port);

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            Thread input = new Thread(() =>
            {
                // With no console input (e.g. started in the background) ReadLine returns null at
                // once; then only Ctrl+C or a signal ends the program.
                if (Console.ReadLine() != null)
                {
                    quit.Set();
                }
            });
            input.IsBackground = true;
            input.Start();
            Console.WriteLine("Press Enter or Ctrl+C to stop.");

            quit.WaitOne();
            server.Stop();
            Console.WriteLine("Stopped.");
            return 0;
        }
    }
}
