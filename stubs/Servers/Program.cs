// Stand-in for the maker's servers: starts StubServer and serves until killed.
// Usage: Servers [--port N] [--fish-port N] [--config server-config.json]
using System;
using System.Threading;

namespace StubServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            int fishPort = 0;
            string config = "server-config.json";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--fish-port":
                        fishPort = int.Parse(args[i + 1]);
                        break;
                    case "--config":
                        config = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return;
                }
            }
            using (var server = StubServer.Start(port, fishPort, config))
            {
                Console.WriteLine("STUB_HOSTS=" + server.HostsSetting);
                Console.WriteLine("Stub servers at " + server.BaseUrl + " (config " + config + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
