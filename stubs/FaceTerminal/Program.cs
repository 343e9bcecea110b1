// Stand-in for the face-payment terminal, written for this program's tests and tries.
// Usage: mono FaceTerminal.exe <posIp> <posHeartPort> <posDataPort> <myHeartPort> <myDataPort> [personNo]
// Person numbers typed on stdin (one per line) are sent as pay/face too. Ctrl+C ends it.
using System;
using System.Threading;

namespace FaceTerminal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int[] p = new int[4];
            if (args.Length < 5 || args.Length > 6)
                return Usage();
            for (int i = 0; i < 4; i++)
                if (!int.TryParse(args[i + 1], out p[i]) || p[i] <= 0 || p[i] > 65535)
                    return Usage();

            using (var t = new Terminal())
            {
                t.Log += Console.WriteLine;
                t.Start(args[0], p[0], p[1], p[2], p[3]);
                Console.WriteLine($"FaceTerminal (stand-in for the face-payment terminal): listening heart 127.0.0.1:{p[2]}, data 127.0.0.1:{p[3]}; POS at {args[0]} heart {p[0]}, data {p[1]}");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                if (args.Length == 6)
                    Pay(t, args[5]);
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        if (line.Trim().Length > 0) Pay(t, line.Trim());
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }

        private static void Pay(Terminal t, string personNo)
        {
            // Waits a little for the data connection so a person number given on the command line
            // is not sent before the POS is reachable.
            for (int i = 0; i < 50 && !t.DataConnected; i++) Thread.Sleep(200);
            if (!t.SendPay(personNo)) Console.WriteLine("data  ! could not send pay/face for " + personNo);
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: FaceTerminal.exe <posIp> <posHeartPort> <posDataPort> <myHeartPort> <myDataPort> [personNo]");
            return 2;
        }
    }
}
