// Stand-in for the D3 card reader that POS.Core D3Serial polls, written for this program's tests and tries.
// Usage: mono D3Reader.exe <pty end> [card number]   (no card number: no card on the reader)
// Make the pair first, e.g. socat pty,raw,echo=0,link=/tmp/ttyD3 pty,raw,echo=0,link=/tmp/ttyPOS
// and run this on /tmp/ttyD3, the program's D3Serial on /tmp/ttyPOS.
using System;
using System.Threading;

namespace D3Reader
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            uint card = 0;
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !uint.TryParse(args[1], out card)))
            {
                Console.Error.WriteLine("usage: D3Reader.exe <pty end> [card number 0-4294967295]");
                return 2;
            }
            using (var reader = new Reader(args[0], args.Length == 2 ? card : (uint?)null))
            {
                reader.Start();
                Console.WriteLine("D3Reader (stand-in for the D3 card reader) on " + reader.Port
                    + (reader.Card == null ? ", no card" : ", card " + reader.CardNo));
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                WaitHandle.WaitAny(new WaitHandle[] { stop, reader.Ended });
            }
            return 0;
        }
    }
}
