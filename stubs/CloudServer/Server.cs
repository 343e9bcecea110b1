// Stand-in for the cloud CRM/OCC service, written for this program's tests and tries.
// HTTP/1.1 on 127.0.0.1 (a small reader over TcpListener), the envelope {code,msg,result,status,type,data}, routing,
// the CRM endpoints, heartbeat, table sync and the face photos. The sales, nutrition and upload
// endpoints are in Occ.cs.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CloudServer
{
    /// <summary>
    /// The stand-in server. <c>using (var s = Server.StartNew(0, dataDir)) { … s.BaseUrl … }</c>;
    /// port 0 takes a free port.
    /// </summary>
    public sealed partial class Server : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private const int MaxBody = 64 * 1024 * 1024;
        private readonly object gate = new object();
        private readonly HashSet<TcpClient> open = new HashSet<TcpClient>();
        private TcpListener listener;
        private Thread loop;
        private DataStore store;
        private volatile bool running;

        public int Port { get; private set; }
        public string DataDir { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>Rows per page of /k-occ/sync/table.</summary>
        public int PageSize { get; set; } = 100;
        /// <summary>No request lines on the console.</summary>
        public bool Quiet { get; set; }

        /// <summary>The data folder beside the exe.</summary>
        public static string DefaultDataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public Server(int port, string dataDir = null)
        {
            Port = port;
            DataDir = Path.GetFullPath(string.IsNullOrWhiteSpace(dataDir) ? DefaultDataDir : dataDir);
        }

        public static Server StartNew(int port, string dataDir = null)
        {
            var s = new Server(port, dataDir);
            s.Start();
            return s;
        }

        /// <summary>
        /// Loads the data folder and listens on 127.0.0.1:Port (port 0: a free one, see Port).
        /// HTTP/1.1 is read here over a TcpListener rather than HttpListener: mono's HttpListener
        /// answers 411 to a POST without Content-Length, which is how the client's HttpWebRequest
        /// sends the body-less heartbeat.
        /// </summary>
        public void Start()
        {
            if (running) return;
            store = new DataStore(DataDir);
            lock (gate) EnsurePlatoonToday();
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            loop = new Thread(Loop) { IsBackground = true, Name = "CloudServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (!running) return;
            running = false;
            try { listener.Stop(); } catch (Exception) { }
            lock (open)
            {
                foreach (var c in open) try { c.Close(); } catch (Exception) { }
                open.Clear();
            }
            loop?.Join(2000);
        }

        public void Dispose() => Stop();

        private void Loop()
        {
            while (running)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (!running) return; continue; }
                lock (open) open.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "CloudServer connection" }.Start();
            }
        }

        #region request / reply

        /// <summary>One request as the handlers see it.</summary>
        private sealed class Req
        {
            public string Method, Path, Body, Host;
            public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Q(string k) => Query.TryGetValue(k, out var v) ? v : null;
        }

        private sealed class Reply
        {
            public int Http = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Body;
            public static Reply Json(JObject o, int http = 200) => new Reply { Http = http, Body = Utf8.GetBytes(o.ToString(Formatting.None)) };
        }

        /// <summary>A refusal raised anywhere in a handler: answered as result false with the code and msg.</summary>
        private sealed class Refusal : Exception
        {
            public string Code { get; }
            public Refusal(string code, string msg) : base(msg) { Code = code; }
        }

        /// <summary>
        /// One connection: requests are answered in turn while the client keeps it open
        /// (HTTP/1.1 keep-alive, as HttpWebRequest pools connections); idle for 10 min (longer than
        /// the client pool's idle time, so the client is the one to drop it), it is closed.
        /// </summary>
        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ns = client.GetStream())
                using (var io = new BufferedStream(ns))  // reads only; replies go straight to ns
                {
                    ns.ReadTimeout = 600000;
                    while (running)
                    {
                        var line = ReadLine(io);
                        if (line == null) return;
                        if (line.Length == 0) continue;
                        var parts = line.Split(' ');
                        if (parts.Length < 3) { Write(ns, 400, Reply.Json(Fail("4000", "bad request line")), false, false); return; }
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (var h = ReadLine(io); !string.IsNullOrEmpty(h); h = ReadLine(io))
                        {
                            int c = h.IndexOf(':');
                            if (c > 0) headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
                        }
                        headers.TryGetValue("Connection", out var conn);
                        conn = conn ?? "";
                        bool keep = parts[2].EndsWith("1.1")
                            ? conn.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0
                            : conn.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (headers.TryGetValue("Expect", out var ex) && ex.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                            ns.Write(cont, 0, cont.Length);
                        }
                        byte[] body;
                        if (headers.TryGetValue("Transfer-Encoding", out var te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                            body = ReadChunked(io);
                        else if (headers.TryGetValue("Content-Length", out var cl) && long.TryParse(cl, out long len) && len > 0)
                        {
                            if (len > MaxBody) { Write(ns, 413, Reply.Json(Fail("4130", "请求过大")), false, false); return; }
                            body = ReadExact(io, (int)len);
                        }
                        else body = new byte[0];
                        headers.TryGetValue("Host", out var host);
                        var method = parts[0].ToUpperInvariant();
                        var reply = Handle(method, parts[1], host, Utf8.GetString(body));
                        Write(ns, reply.Http, reply, method == "HEAD", keep);
                        if (!keep) return;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                if (running && !Quiet) Console.Error.WriteLine("CloudServer connection error: " + e.Message);
            }
            finally
            {
                lock (open) open.Remove(client);
            }
        }

        private static string ReadLine(Stream s)
        {
            var b = new List<byte>();
            while (true)
            {
                int c = s.ReadByte();
                if (c < 0) return b.Count == 0 ? null : Encoding.UTF8.GetString(b.ToArray());
                if (c == '\n') break;
                if (c != '\r') b.Add((byte)c);
                if (b.Count > 65536) throw new IOException("header line too long");
            }
            return Encoding.UTF8.GetString(b.ToArray());
        }

        private static byte[] ReadExact(Stream s, int len)
        {
            var buf = new byte[len];
            for (int off = 0; off < len;)
            {
                int n = s.Read(buf, off, len - off);
                if (n <= 0) throw new IOException("body cut short");
                off += n;
            }
            return buf;
        }

        private static byte[] ReadChunked(Stream s)
        {
            var ms = new MemoryStream();
            while (true)
            {
                var size = (ReadLine(s) ?? "0").Split(';')[0].Trim();
                int n = Convert.ToInt32(size.Length == 0 ? "0" : size, 16);
                if (n == 0) { while (!string.IsNullOrEmpty(ReadLine(s))) { } return ms.ToArray(); }
                if (ms.Length + n > MaxBody) throw new IOException("body too large");
                var chunk = ReadExact(s, n);
                ms.Write(chunk, 0, n);
                ReadLine(s);
            }
        }

        private static void Write(Stream s, int code, Reply r, bool headOnly, bool keepAlive)
        {
            var reason = code == 200 ? "OK" : code == 404 ? "Not Found" : code == 400 ? "Bad Request" : code == 413 ? "Payload Too Large" : "Internal Server Error";
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: " + r.ContentType +
                "\r\nContent-Length: " + r.Body.Length + "\r\nConnection: " + (keepAlive ? "keep-alive" : "close") + "\r\n\r\n");
            s.Write(head, 0, head.Length);
            if (!headOnly) s.Write(r.Body, 0, r.Body.Length);
            s.Flush();
        }

        private Reply Handle(string method, string target, string host, string body)
        {
            var r = new Req { Method = method, Body = body, Host = string.IsNullOrWhiteSpace(host) ? "127.0.0.1:" + Port : host };
            Reply reply;
            try
            {
                if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(target, UriKind.Absolute, out var abs))
                    target = abs.PathAndQuery;
                // The target is split by hand: query values are only percent-unescaped ('+' stays '+').
                int q = target.IndexOf('?');
                r.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
                if (q >= 0)
                    foreach (var part in target.Substring(q + 1).Split('&'))
                    {
                        if (part.Length == 0) continue;
                        int e = part.IndexOf('=');
                        var k = Uri.UnescapeDataString(e < 0 ? part : part.Substring(0, e));
                        r.Query[k] = e < 0 ? "" : Uri.UnescapeDataString(part.Substring(e + 1));
                    }
                reply = Route(r);
            }
            catch (Refusal f)
            {
                reply = Reply.Json(Fail(f.Code, f.Message));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CloudServer error on " + r.Path + ": " + e);
                reply = Reply.Json(Fail("9999", "服务器内部错误：" + e.Message), 500);
            }
            if (!Quiet) Console.WriteLine($"{DateTime.Now:HH:mm:ss} {r.Method} {r.Path} -> {reply.Http}");
            return reply;
        }

        private Reply Route(Req r)
        {
            var p = r.Path.TrimEnd('/');
            if (p.StartsWith("/face/", StringComparison.OrdinalIgnoreCase) && (r.Method == "GET" || r.Method == "HEAD"))
                return FacePhoto(p.Substring(6));
            Func<Req, JObject> h;
            switch (p.ToLowerInvariant())
            {
                case "/k-crm/machine/bind/config/mac": h = CrmBind; break;
                case "/k-crm/machine/config/mobile/edit": h = CrmConfigMobile; break;
                case "/k-occ/sync/heart": h = Heart; break;
                case "/k-occ/sync/synctablerecord": h = SyncTableRecord; break;
                case "/k-occ/sync/check": h = SyncCheck; break;
                case "/k-occ/sync/table": h = SyncTableData; break;
                case "/k-occ/consume/online": h = ConsumeOnline; break;
                case "/k-occ/consume/inline": h = ConsumeInline; break;
                case "/k-occ/device/reverse/scan": h = DeviceScan; break;
                case "/k-occ/pay/reverse/scan": h = PayScan; break;
                case "/k-occ/dish/identification/upload/photo": h = UploadPhoto; break;
                case "/k-occ/commodity/ai/img/upload/base": h = AiImgUpload; break;
                case "/k-occ/device/dish/details": h = DishDetails; break;
                case "/k-occ/device/dish/nutrition/details": h = NutritionDetails; break;
                default:
                    return Reply.Json(Fail("404", "接口不存在：" + r.Path), 404);
            }
            JObject answer;
            lock (gate) answer = h(r);
            return Reply.Json(answer);
        }

        /// <summary>Success: result true and code "0000" both, as every caller reads one or the other.</summary>
        private static JObject Ok(JToken data, string msg = "成功") => new JObject
        {
            ["code"] = "0000",
            ["msg"] = msg,
            ["result"] = true,
            ["status"] = 200,
            ["type"] = "success",
            ["data"] = data ?? JValue.CreateNull(),
        };

        /// <summary>Refusal: result false, a code other than "0000", and the msg the client shows.</summary>
        private static JObject Fail(string code, string msg) => new JObject
        {
            ["code"] = code,
            ["msg"] = msg,
            ["result"] = false,
            ["status"] = int.TryParse(code, out var n) ? n : 500,
            ["type"] = "error",
            ["data"] = JValue.CreateNull(),
        };

        /// <summary>
        /// The JSON of a body: "data=" + form-encoded JSON ('+' for a space), or raw JSON, with or
        /// without "data="; a JSON string holding JSON is opened once more.
        /// </summary>
        private static JToken ParseData(string text)
        {
            var t = (text ?? "").TrimStart('\uFEFF').Trim();
            if (t.StartsWith("data=", StringComparison.Ordinal)) t = t.Substring(5).Trim();
            if (t.Length == 0) return null;
            JToken tok;
            try { tok = JToken.Parse(t); }
            catch (JsonException)
            {
                if (!t.StartsWith("%")) throw new Refusal("4000", "请求数据不是JSON");
                try { tok = JToken.Parse(Uri.UnescapeDataString(t.Replace('+', ' '))); }
                catch (JsonException) { throw new Refusal("4000", "请求数据不是JSON"); }
            }
            if (tok.Type == JTokenType.String)
            {
                var s = ((string)tok).Trim();
                if (s.StartsWith("{") || s.StartsWith("["))
                    try { tok = JToken.Parse(s); } catch (JsonException) { }
            }
            return tok;
        }

        private static JObject DataObject(string text) =>
            ParseData(text) as JObject ?? throw new Refusal("4000", "请求数据为空或不是JSON对象");

        /// <summary>Appends a row to a kept list and writes it.</summary>
        private void Keep(string rel, JObject row)
        {
            store.Array(rel).Add(row);
            store.Save(rel);
        }

        #endregion

        #region CRM

        /// <summary>
        /// The licence server stand-in: every bind or check is refused (never a config), as the
        /// client expects a refusal: result false, code "1001", msg. The attempt is kept.
        /// </summary>
        private JObject CrmBind(Req r)
        {
            JObject d = null;
            try { d = ParseData(r.Body) as JObject; } catch (Refusal) { }
            var answer = Fail("1001", "设备未授权");
            Keep("received/crm_bind_requests.json", new JObject
            {
                ["TIME"] = J.Now(),
                ["machineNo"] = J.S(d, "machineNo"),
                ["mac"] = J.S(d, "mac"),
                ["code"] = "1001",
                ["msg"] = "设备未授权",
            });
            return answer;
        }

        /// <summary>Keeps the settings sent per machine, merged into received/config_mobile.json.</summary>
        private JObject CrmConfigMobile(Req r)
        {
            var d = DataObject(r.Body);
            var machine = J.S(d, "machineNo");
            if (J.Empty(machine)) throw new Refusal("4001", "机器编号为空");
            var content = d.GetValue("content", StringComparison.OrdinalIgnoreCase) as JArray;
            if (content == null) throw new Refusal("4001", "参数数组为空");
            var all = store.Object("received/config_mobile.json");
            var mine = all[machine] as JObject ?? new JObject();
            int n = 0;
            foreach (var kv in content.OfType<JObject>())
            {
                var key = J.S(kv, "englishValue");
                if (J.Empty(key)) continue;
                mine[key] = kv.GetValue("parameterValue", StringComparison.OrdinalIgnoreCase)?.DeepClone() ?? JValue.CreateNull();
                n++;
            }
            mine["UPDATETIME"] = J.Now();
            all[machine] = mine;
            store.Save("received/config_mobile.json");
            return Ok(new JObject { ["machineNo"] = machine, ["count"] = n });
        }

        #endregion

        #region heartbeat, sync

        private JObject Heart(Req r)
        {
            var hb = store.Object("received/heartbeat.json");
            hb["LAST_HEARTBEAT"] = J.Now();
            hb["COUNT"] = (J.Long(J.S(hb, "COUNT")) + 1).ToString(J.Inv);
            store.Save("received/heartbeat.json");
            return Ok(J.Now());
        }

        /// <summary>The sync list rows (sync_table_record.json) of the asking client/store.</summary>
        private List<JObject> SyncList(string client, string storeCode) =>
            (store.Table("sync_table_record") ?? new List<JObject>())
                .Where(x => OfStore(x, client, storeCode)).ToList();

        /// <summary>
        /// A row belongs to the asker unless it names another client or store (a blank value on
        /// either side does not filter).
        /// </summary>
        private static bool OfStore(JObject row, string client, string storeCode) =>
            Same(J.S(row, "CLIENT_CODE"), client) && Same(J.S(row, "STORE_CODE"), storeCode);

        private static bool Same(string have, string want) => J.Empty(have) || J.Empty(want) || have == want;

        /// <summary>
        /// The tables served, as [SyncTable] (times in epoch ms), JSON text encoded for the client's
        /// MD5s.Decode: base64 of the UTF-8 JSON.
        /// </summary>
        private JObject SyncTableRecord(Req r)
        {
            var list = new JArray(SyncList(r.Q("client_code"), r.Q("store_code")).Select(x => new JObject
            {
                ["ANOTHER_NAME"] = J.S(x, "ANOTHER_NAME"),
                ["CLIENT_CODE"] = J.S(x, "CLIENT_CODE"),
                ["CREATETIME"] = J.EpochMs(J.S(x, "CREATETIME")),
                ["INIT_STATUS"] = J.S(x, "INIT_STATUS"),
                ["ISM_STATUS"] = J.S(x, "ISM_STATUS"),
                ["PRIMARYKEY"] = J.S(x, "PRIMARYKEY"),
                ["QUESTTIME"] = J.Long(J.S(x, "QUESTTIME")),
                ["SEQNO"] = J.S(x, "SEQNO"),
                ["STORE_CODE"] = J.S(x, "STORE_CODE"),
                ["TABLENAME"] = J.S(x, "TABLENAME"),
                ["UPDATETIME"] = J.EpochMs(J.S(x, "UPDATETIME")),
            }));
            return Ok(Encode(list.ToString(Formatting.None)));
        }

        /// <summary>The codec of the table list (client: POS.Common.MD5s.Decode).</summary>
        public static string Encode(string text) => Convert.ToBase64String(Utf8.GetBytes(text));

        /// <summary>
        /// Rows of a served table for the asker, changed after `updatetime`, ordered by UPDATETIME
        /// (then key). Times are compared to the second; a blank or unreadable `updatetime` means
        /// "from the start". An unknown table has no rows.
        /// </summary>
        private List<JObject> Changed(Req r)
        {
            var table = r.Q("tableName");
            var entry = SyncList(r.Q("client_code"), r.Q("store_code"))
                .FirstOrDefault(x => string.Equals(J.S(x, "TABLENAME"), table, StringComparison.OrdinalIgnoreCase));
            if (entry == null) return new List<JObject>();
            table = J.S(entry, "TABLENAME");
            var key = J.S(entry, "PRIMARYKEY") ?? "";
            if (table == "platoon_record") EnsurePlatoonToday();
            var rows = store.Table(table) ?? new List<JObject>();
            bool all = !J.TryTime(r.Q("updatetime"), out var after) || after.Year < 1900;
            return rows
                .Select(x => new { x, t = J.TryTime(J.S(x, "UPDATETIME"), out var t) ? t : DateTime.MinValue })
                .Where(a => OfStore(a.x, r.Q("client_code"), r.Q("store_code")) && (all || a.t > after))
                .OrderBy(a => a.t).ThenBy(a => J.S(a.x, key) ?? "", StringComparer.Ordinal)
                .Select(a => a.x).ToList();
        }

        private JObject SyncCheck(Req r) => Ok(Changed(r).Count);

        private JObject SyncTableData(Req r)
        {
            int page = (int)Math.Max(0, J.Long(r.Q("pageNo")));
            var rows = Changed(r).Skip(page * PageSize).Take(PageSize).Select(x =>
            {
                var o = J.AsStrings(x);
                // Photo paths are kept relative and served on this server's own host and port.
                foreach (var col in new[] { "MI_PHOTO_URL", "MEMBER_IMG" })
                {
                    var v = J.S(o, col);
                    if (v != null && v.StartsWith("/")) o[col] = "http://" + r.Host + v;
                }
                return o;
            });
            return Ok(new JArray(rows));
        }

        /// <summary>
        /// The menu plan (platoon_record) is per date. When today has none, the plan of the latest
        /// earlier day (else the earliest day) is copied to today, as a kitchen repeats a menu, so
        /// the seed keeps working on any day.
        /// </summary>
        private void EnsurePlatoonToday()
        {
            var rows = store.Table("platoon_record");
            if (rows == null || rows.Count == 0) return;
            var today = DateTime.Now.ToString("yyyy-MM-dd", J.Inv);
            if (rows.Any(x => J.S(x, "DATE") == today)) return;
            var dates = rows.Select(x => J.S(x, "DATE")).Where(d => !J.Empty(d)).Distinct().OrderBy(d => d, StringComparer.Ordinal).ToList();
            if (dates.Count == 0) return;
            var from = dates.LastOrDefault(d => string.CompareOrdinal(d, today) < 0) ?? dates.First();
            var stamp = NextUpdateTime(rows);
            var arr = store.Array("platoon_record.json");
            int n = 0;
            foreach (var x in rows.Where(x => J.S(x, "DATE") == from).ToList())
            {
                var c = (JObject)x.DeepClone();
                c["SEQNO"] = DateTime.Now.ToString("yyyyMMdd", J.Inv) + "-" + (++n).ToString("00", J.Inv);
                c["DATE"] = today;
                c["CREATETIME"] = stamp;
                c["UPDATETIME"] = stamp;
                arr.Add(c);
            }
            store.SaveTable("platoon_record");
        }

        /// <summary>
        /// The UPDATETIME for a changed row: now, but always later than every row of the table,
        /// so a client whose watermark is the table's latest time never misses the change.
        /// </summary>
        private static string NextUpdateTime(IEnumerable<JObject> rows)
        {
            var now = J.Trunc(DateTime.Now);
            foreach (var x in rows)
                if (J.TryTime(J.S(x, "UPDATETIME"), out var t) && t >= now) now = t.AddSeconds(1);
            return now.ToString(J.TimeFormat, J.Inv);
        }

        #endregion

        #region face photos

        private Reply FacePhoto(string name)
        {
            var file = Path.GetFileName(name);
            var path = Path.Combine(DataDir, "face", file);
            if (file != name || file.Length == 0 || !File.Exists(path))
                return Reply.Json(Fail("404", "图片不存在：" + name), 404);
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return new Reply
            {
                Body = File.ReadAllBytes(path),
                ContentType = ext == ".png" ? "image/png" : ext == ".bmp" ? "image/bmp" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : "application/octet-stream",
            };
        }

        #endregion
    }
}
