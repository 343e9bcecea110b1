// Stand-in for the cloud CRM/OCC service, written for this program's tests and tries.
// Usage: mono CloudServer.exe <port> [dataDir]   (default dataDir: the data folder beside the exe)
using System;
using System.Threading;

namespace CloudServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: CloudServer.exe <port> [dataDir]");
                return 2;
            }
            using (var server = Server.StartNew(port, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("CloudServer (stand-in for the cloud CRM/OCC service) on " + server.BaseUrl);
                Console.WriteLine("data: " + server.DataDir);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
