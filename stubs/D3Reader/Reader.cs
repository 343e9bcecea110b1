// Stand-in for the D3 card reader that POS.Core D3Serial polls, written for this program's tests and tries.
// It opens one end of a pseudo-terminal pair (e.g. from socat) as a file, prints the frames it gets and
// answers D3Serial's two commands. A command is 55 len cmd data sum (len counts cmd, data and sum;
// sum = low byte of len + cmd + data); an answer is AA status len data sum (sum = low byte of len + data):
//   detect 55 03 D0 00 D3             card: AA 00 02 04 00 06    no card: AA FF 01 00 01
//   read   55 07 D1 00 00 00 00 00 D8 card: AA 00 04 n0 n1 n2 n3 sum (the number, 4 bytes little-endian)
//                                                              no card: AA FF 01 00 01
// Bytes before a 55, frames with a wrong sum and other commands are printed and not answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace D3Reader
{
    /// <summary>
    /// The reader: <c>using (var r = new Reader(ptyEnd, 12345678)) { r.Start(); … }</c>. Its loop ends when
    /// the other end of the pair is gone (Ended is set).
    /// </summary>
    public sealed class Reader : IDisposable
    {
        private static readonly byte[] NoCard = { 0xAA, 0xFF, 0x01, 0x00, 0x01 };
        private static readonly byte[] CardFound = { 0xAA, 0x00, 0x02, 0x04, 0x00, 0x06 };
        private readonly FileStream input;
        private readonly FileStream output;
        private readonly List<byte> pending = new List<byte>();
        private Thread loop;

        public Reader(string port, uint? card)
        {
            Port = port;
            Card = card;
            input = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public string Port { get; }
        /// <summary>The card lying on the reader; null: none. May be changed while it runs.</summary>
        public uint? Card { get; set; }
        /// <summary>The card as the program shows it: 10 digits.</summary>
        public string CardNo => Card?.ToString().PadLeft(10, '0');
        /// <summary>How many frames it has got.</summary>
        public int Received { get; private set; }
        /// <summary>No lines on the console.</summary>
        public bool Quiet { get; set; }
        public ManualResetEvent Ended { get; } = new ManualResetEvent(false);

        public void Start()
        {
            loop = new Thread(Loop) { IsBackground = true, Name = "D3Reader" };
            loop.Start();
        }

        public void Dispose()
        {
            input.Dispose();
            output.Dispose();
        }

        private void Loop()
        {
            var buffer = new byte[256];
            try
            {
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(count));
                    Frames();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            Print("port closed");
            Ended.Set();
        }

        /// <summary>Answers every whole frame in pending.</summary>
        private void Frames()
        {
            while (pending.Count > 0)
            {
                int start = pending.IndexOf(0x55);
                if (start != 0)
                {
                    int junk = start < 0 ? pending.Count : start;
                    Print("<- not a frame: " + Hex(pending.Take(junk)));
                    pending.RemoveRange(0, junk);
                    continue;
                }
                if (pending.Count < 2 || pending.Count < 2 + pending[1])
                    return;
                byte[] frame = pending.Take(2 + pending[1]).ToArray();
                pending.RemoveRange(0, frame.Length);
                Received++;
                Print("<- " + Hex(frame));
                byte[] answer = Answer(frame);
                if (answer == null)
                {
                    Print("   (not answered)");
                    continue;
                }
                output.Write(answer, 0, answer.Length);
                output.Flush();
                Print("-> " + Hex(answer));
            }
        }

        private byte[] Answer(byte[] frame)
        {
            if (frame.Length < 4 || Sum(frame.Skip(1).Take(frame.Length - 2)) != frame[frame.Length - 1])
                return null;
            uint? card = Card;
            if (frame[2] == 0xD0)
                return card == null ? NoCard : CardFound;
            if (frame[2] == 0xD1)
            {
                if (card == null)
                    return NoCard;
                var data = new List<byte> { 0x04 };
                data.AddRange(BitConverter.GetBytes(card.Value));
                return new byte[] { 0xAA, 0x00 }.Concat(data).Concat(new[] { Sum(data) }).ToArray();
            }
            return null;
        }

        private static byte Sum(IEnumerable<byte> bytes) => (byte)bytes.Sum(b => b);

        private static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

        private void Print(string line)
        {
            if (!Quiet)
                Console.WriteLine(line);
        }
    }
}
