// Stand-in for DeCard.D8.DeCardD8 (the D8 card reader), written for this program. How it is fed:
// - Serial port: Open opens PortName, or the environment variable DECARD_PORT when PortName is
//   empty, through System.IO.Ports.SerialPort (8N1 at BaudRate). Each ReadBuffer waits up to
//   500 ms for bytes, collects a burst until the line is quiet for 50 ms and raises DataReceived
//   with it. A card is 4 bytes, its number little-endian: printf '\x01\x00\x00\x00' into the
//   other end gives card 0000000001.
//   Under Mono, SerialPort cannot open a pseudo-terminal (setting DTR fails), so there a port
//   name that is an existing file, such as one end of a socat pair
//   (socat pty,raw,echo=0,link=/tmp/ttyA pty,raw,echo=0,link=/tmp/ttyB), is read as a plain
//   file: ReadBuffer then blocks until bytes arrive and raises what one read returns.
// - DECARD_CARD: when set to a number (0 to 4294967295), the first ReadBuffer in the process
//   raises it once as those 4 bytes, as if the card were presented. With no port named, Open
//   then succeeds without a port.
// With neither, Open leaves the reader closed.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using DeCard.D8.Enum;

namespace DeCard.D8
{
    public class DeCardD8
    {
        private const int ReadTimeout = 500;
        private const int QuietGap = 50;

        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
        private static readonly object CardLock = new object();
        private static bool cardPresented;

        private SerialPort port;
        private FileStream terminal;
        private bool openWithoutPort;

        /// <summary>Raised with the bytes of one card (or whatever burst the port delivered).</summary>
        public event Action<object, byte[]> DataReceived;

        /// <summary>The serial port; empty means DECARD_PORT.</summary>
        public string PortName { get; set; }

        public D8BaudRate BaudRate { get; set; } = D8BaudRate.B9600;

        public bool IsOpen => port != null ? port.IsOpen : terminal != null || openWithoutPort;

        /// <summary>Opens the port; throws when the named port cannot be opened.</summary>
        public void Open()
        {
            if (IsOpen)
            {
                return;
            }
            string name = string.IsNullOrWhiteSpace(PortName) ? Environment.GetEnvironmentVariable("DECARD_PORT") : PortName;
            if (string.IsNullOrWhiteSpace(name))
            {
                openWithoutPort = PresetCard() != null;
                return;
            }
            name = name.Trim();
            var serial = new SerialPort(name, (int)BaudRate, Parity.None, 8, StopBits.One) { ReadTimeout = ReadTimeout };
            try
            {
                serial.Open();
                port = serial;
            }
            catch (IOException) when (OnMono && File.Exists(name))
            {
                serial.Dispose();
                terminal = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            }
        }

        public void Close()
        {
            openWithoutPort = false;
            if (port != null)
            {
                port.Close();
                port.Dispose();
                port = null;
            }
            if (terminal != null)
            {
                terminal.Dispose();
                terminal = null;
            }
        }

        /// <summary>Raises DataReceived for a preset card or for the next burst from the port;
        /// returns after 500 ms when nothing came from a serial port.</summary>
        public void ReadBuffer()
        {
            byte[] card = TakePresetCard();
            if (card != null)
            {
                DataReceived?.Invoke(this, card);
                return;
            }
            byte[] data;
            if (port != null)
            {
                data = ReadBurst();
            }
            else if (terminal != null)
            {
                data = ReadTerminal();
            }
            else
            {
                Thread.Sleep(ReadTimeout);
                return;
            }
            if (data != null)
            {
                DataReceived?.Invoke(this, data);
            }
        }

        private byte[] ReadBurst()
        {
            var burst = new MemoryStream();
            port.ReadTimeout = ReadTimeout;
            try
            {
                burst.WriteByte((byte)port.ReadByte());
            }
            catch (TimeoutException)
            {
                return null;
            }
            port.ReadTimeout = QuietGap;
            try
            {
                while (true)
                {
                    burst.WriteByte((byte)port.ReadByte());
                }
            }
            catch (TimeoutException)
            {
            }
            return burst.ToArray();
        }

        /// <summary>One read from the file; throws when the other end has gone.</summary>
        private byte[] ReadTerminal()
        {
            var buffer = new byte[256];
            int count = terminal.Read(buffer, 0, buffer.Length);
            if (count <= 0)
            {
                throw new EndOfStreamException("The card reader's port was closed.");
            }
            Array.Resize(ref buffer, count);
            return buffer;
        }

        /// <summary>The DECARD_CARD number as 4 little-endian bytes; null when unset or not a number.</summary>
        private static byte[] PresetCard()
        {
            string text = Environment.GetEnvironmentVariable("DECARD_CARD");
            return uint.TryParse(text?.Trim(), out uint number) ? BitConverter.GetBytes(number) : null;
        }

        private static byte[] TakePresetCard()
        {
            lock (CardLock)
            {
                if (cardPresented)
                {
                    return null;
                }
                byte[] card = PresetCard();
                cardPresented = card != null;
                return card;
            }
        }
    }
}
