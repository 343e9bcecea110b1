// Stand-in for the face-payment terminal, written for this program's tests and tries.
// Plain TCP, UTF-8 JSON messages ending in "####". The POS dials our heart and data ports and we dial
// its heart and data ports: heartbeats go out on our heart connection, pay/face on our data connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FaceTerminal
{
    /// <summary>One message the stand-in received (the "####" already removed).</summary>
    public sealed class Message
    {
        /// <summary>
        /// "heart-in"/"data-in": sent by the POS to our listening heart/data port.
        /// "heart-reply"/"data-reply": read back on the connection we opened to the POS's heart/data port.
        /// </summary>
        public string Kind { get; }
        public string Text { get; }
        /// <summary>False when the text came without the "####" terminator.</summary>
        public bool Terminated { get; }

        public Message(string kind, string text, bool terminated) { Kind = kind; Text = text; Terminated = terminated; }

        public override string ToString() => $"{Kind,-11} < {Text}" + (Terminated ? "" : "   (no ####)");
    }

    /// <summary>Stand-in for the face-payment terminal; usable in-process by tests.</summary>
    public sealed class Terminal : IDisposable
    {
        public const string End = "####";

        /// <summary>Heartbeat period on our heart connection to the POS.</summary>
        private const int HeartbeatMs = 3000;
        private const string HeartbeatJson = "{\"beartbeta\": 1}";

        /// <summary>One printable line per message received or sent and per connection change.</summary>
        public event Action<string> Log;

        /// <summary>Ports we listen on (useful when Start was given 0).</summary>
        public int HeartPort { get; private set; }
        public int DataPort { get; private set; }
        public bool DataConnected => dataOut != null;

        private readonly List<Message> messages = new List<Message>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly object connectGate = new object();
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private TcpListener heartListener, dataListener;
        private volatile TcpClient heartOut, dataOut;
        private volatile bool stopped;
        private string posIp;
        private int posHeartPort, posDataPort;

        public void Start(string posIp, int posHeartPort, int posDataPort, int myHeartPort, int myDataPort)
        {
            this.posIp = posIp;
            this.posHeartPort = posHeartPort;
            this.posDataPort = posDataPort;
            heartListener = Listen(myHeartPort, "heart-in");
            dataListener = Listen(myDataPort, "data-in");
            HeartPort = ((IPEndPoint)heartListener.LocalEndpoint).Port;
            DataPort = ((IPEndPoint)dataListener.LocalEndpoint).Port;
            Run(HeartLoop);
        }

        /// <summary>Sends {"method":"pay/face",...}#### on the data connection; false if the POS is unreachable.</summary>
        public bool SendPay(string personNo) =>
            SendData("{\"method\":\"pay/face\",\"card_id\":\"\",\"person_no\":" + Quote(personNo) + ",\"person_phone\":\"\"}");

        /// <summary>Sends json + "####" on the data connection (connecting first if needed; two tries).</summary>
        public bool SendData(string json)
        {
            for (int i = 0; i < 2; i++)
            {
                var c = DataOut();
                if (c != null && Write(c, "data-out", json)) return true;
                Drop(c);
            }
            return false;
        }

        public void Clear() { lock (messages) messages.Clear(); }

        /// <summary>Returns the first received message (already there or arriving) that matches, or null after the timeout.</summary>
        public Message WaitFor(Func<Message, bool> match, int timeoutMs)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (messages)
            {
                while (true)
                {
                    var m = messages.FirstOrDefault(match);
                    if (m != null) return m;
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || stopped) return null;
                    Monitor.Wait(messages, left);
                }
            }
        }

        /// <summary>First message of this kind whose text contains the given text (e.g. "pay/result"), or null.</summary>
        public Message WaitFor(string kind, string contains, int timeoutMs) =>
            WaitFor(m => m.Kind == kind && m.Text.Contains(contains), timeoutMs);

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            stopEvent.Set();
            try { heartListener?.Stop(); } catch { }
            try { dataListener?.Stop(); } catch { }
            lock (clients) { foreach (var c in clients) try { c.Close(); } catch { } clients.Clear(); }
            lock (messages) Monitor.PulseAll(messages);
        }

        public void Dispose() => Stop();

        // ---- internals ----

        private void HeartLoop()
        {
            while (!stopped)
            {
                TcpClient h;
                lock (connectGate) h = heartOut ?? (heartOut = Connect(posHeartPort, "heart-reply"));
                if (h != null && !Write(h, "heart-out", HeartbeatJson)) Drop(h);
                DataOut();
                stopEvent.WaitOne(HeartbeatMs);
            }
        }

        private TcpClient DataOut()
        {
            lock (connectGate) return dataOut ?? (dataOut = Connect(posDataPort, "data-reply"));
        }

        private TcpListener Listen(int port, string kind)
        {
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            Run(() =>
            {
                while (!stopped)
                {
                    try
                    {
                        var c = l.AcceptTcpClient();
                        Say($"{kind,-11} + connection from {c.Client.RemoteEndPoint}");
                        Track(c);
                        Run(() => ReadLoop(c, kind));
                    }
                    catch (Exception) { if (!stopped) Thread.Sleep(100); }
                }
            });
            return l;
        }

        private TcpClient Connect(int port, string kind)
        {
            if (stopped) return null;
            var c = new TcpClient();
            try { c.Connect(posIp, port); }
            catch (Exception) { c.Close(); return null; }
            Say($"{kind.Replace("-reply", "-out"),-11} + connected to {posIp}:{port}");
            Track(c);
            Run(() => ReadLoop(c, kind));
            return c;
        }

        private bool Write(TcpClient c, string kind, string json)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(json + End);
                lock (c) c.GetStream().Write(bytes, 0, bytes.Length);
                Say($"{kind,-11} > {json}{End}");
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Splits what arrives on "####". A reply the POS sends without "####" is still taken
        /// as one message (flagged Terminated=false) once nothing more is waiting and it ends in '}'.</summary>
        private void ReadLoop(TcpClient c, string kind)
        {
            var decoder = Encoding.UTF8.GetDecoder();
            var bytes = new byte[4096];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
            var pending = "";
            try
            {
                var s = c.GetStream();
                int n;
                while ((n = s.Read(bytes, 0, bytes.Length)) > 0)
                {
                    pending += new string(chars, 0, decoder.GetChars(bytes, 0, n, chars, 0));
                    int i;
                    while ((i = pending.IndexOf(End, StringComparison.Ordinal)) >= 0)
                    {
                        Add(kind, pending.Substring(0, i), true);
                        pending = pending.Substring(i + End.Length);
                    }
                    if (pending.TrimEnd().EndsWith("}") && !s.DataAvailable)
                    {
                        Add(kind, pending, false);
                        pending = "";
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (!stopped) Say($"{kind,-11} - closed");
                Drop(c);
            }
        }

        private void Add(string kind, string text, bool terminated)
        {
            text = text.Trim();
            if (text.Length == 0) return;
            var m = new Message(kind, text, terminated);
            lock (messages) { messages.Add(m); Monitor.PulseAll(messages); }
            Say(m.ToString());
        }

        private void Drop(TcpClient c)
        {
            if (c == null) return;
            if (heartOut == c) heartOut = null;
            if (dataOut == c) dataOut = null;
            lock (clients) clients.Remove(c);
            try { c.Close(); } catch { }
        }

        private void Track(TcpClient c) { lock (clients) clients.Add(c); }

        private void Say(string line) { try { Log?.Invoke(line); } catch { } }

        private static void Run(ThreadStart f) => new Thread(f) { IsBackground = true }.Start();

        private static string Quote(string s)
        {
            var b = new StringBuilder("\"");
            foreach (char ch in s ?? "")
            {
                if (ch == '"' || ch == '\\') b.Append('\\').Append(ch);
                else if (ch < ' ') b.AppendFormat("\\u{0:x4}", (int)ch);
                else b.Append(ch);
            }
            return b.Append('"').ToString();
        }
    }
}
