// Stand-in for the points service (Fenvitia FuFen deduction), written for this program's tests and tries.
// Usage: mono PointsServer.exe <port> [dataDir]   (default dataDir: the data folder beside the exe)
using System;
using System.Threading;

namespace PointsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: PointsServer.exe <port> [dataDir]");
                return 2;
            }
            using (var server = new Server())
            {
                server.Start(port, args.Length > 1 ? args[1] : null);
                Console.WriteLine("PointsServer (stand-in for the points service) on " + server.BaseUrl);
                Console.WriteLine("data: " + server.DataDir);
                Console.WriteLine("public key: " + server.PublicKey);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
