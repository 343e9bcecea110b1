// Stand-in for the AI recognition service, written for this program's tests and tries.
// Usage: mono AIServer.exe <port> [dataDir]   (default dataDir: the data folder beside the exe)
using System;
using System.Threading;

namespace AIServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: AIServer.exe <port> [dataDir]");
                return 2;
            }
            using (var server = Server.Start(port, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("AIServer (stand-in for the AI recognition service) on " + server.BaseUrl);
                Console.WriteLine("data: " + server.DataDir);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
