// Stand-in for the AI recognition service, written for this program's tests and tries.
//
// HTTP on http://127.0.0.1:<port>/ ; every endpoint takes POST with a raw UTF-8 JSON body
// {"image_base64":"…","library_id":"1"} (any Content-Type or none) and answers
// {"state":int,"message":str,"result":…} with HTTP 200 (404/405/500 only for unknown paths,
// wrong methods and internal faults). library_id is accepted and ignored.
//
// POST /recognition/stream/judge_foreground/base64   (also /recognition/stream/judge_foreground)
//   The image is reduced to a judge grid (64x48 cells, each the mean colour of its block).
//   foreground = share of cells whose colour is farther than background.tolerance from the
//   background colour (Euclidean RGB). The previous frame is the last one this server got.
//     300  foreground < judge.min_foreground                    (no tray / dish)
//     301  not 300, and there was no previous frame or it was 300  (tray entering)
//     303  not 300, and the share of cells whose colour changed by more than
//          judge.cell_tolerance (largest channel difference) against the previous frame
//          is > judge.move_fraction                               (moving)
//     302  otherwise                                                (still)
//   result: {"foreground":share,"changed":share}, which the clients ignore.
//
// POST /recognition/image/base64_base64
//   The image is sampled on a grid (step = ceil(longer side / recognition.grid_max_side) px).
//   Each cell is background, an 'ignore' colour (tray), a table item (the nearest whose
//   distance <= its tolerance) or unknown. Only cells whose whole (2*erode+1)^2 neighbourhood
//   has the same class are kept (this drops the blended rims JPEG leaves between colours);
//   4-connected groups of kept cells of one class with at least recognition.min_area of the
//   grid become regions, boxed and grown back by 'erode' cells. Each region gives one entry of
//   dish_information_array, ordered by left then top, with location as fractions (0..1) of the
//   sent image and up to recognition.candidates matches, best first:
//     similarity = 1 - 0.15 * d / tolerance          when d <= tolerance (0.85 .. 1)
//                = min(0.3, 0.3 * tolerance / d)     otherwise
//   (d = distance of the region's mean colour to the item colour). A region of unknown colour
//   has all similarities capped at 0.3, so its best match stays below any sensible threshold.
//   result: {cut_image_base64:"", image_base64:"", dish_information_array:[…]}.
//
// Malformed input (bad JSON, no image_base64, bad Base64, an image that cannot be decoded):
//   state 400 with a message; the judge history is left unchanged.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AIServer
{
    public sealed class Server : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private HttpListener listener;
        private Thread loop;
        private volatile bool running;
        private readonly object judgeGate = new object();
        private int[] lastFrame;           // judge grid of the last frame, null before the first
        private bool lastEmpty = true;

        public int Port { get; private set; }
        public string DataDir { get; }
        /// <summary>The value for ConfigCould.AI_IP: http://127.0.0.1:port with no trailing slash.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public ColourTable Table { get; }
        /// <summary>No request lines on the console.</summary>
        public bool Quiet { get; set; }

        /// <summary>The data folder beside the exe.</summary>
        public static string DefaultDataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        private Server(int port, string dataDir)
        {
            Port = port;
            DataDir = Path.GetFullPath(string.IsNullOrWhiteSpace(dataDir) ? DefaultDataDir : dataDir);
            Table = ColourTable.Load(Path.Combine(DataDir, "colour_table.json"));
        }

        /// <summary>Loads dataDir/colour_table.json and listens on 127.0.0.1:port (0 = a free port).</summary>
        public static Server Start(int port, string dataDir = null, bool quiet = false)
        {
            var s = new Server(port, dataDir) { Quiet = quiet };
            if (s.Port == 0) s.Port = FreePort();
            s.listener = new HttpListener();
            s.listener.Prefixes.Add(s.BaseUrl + "/");
            s.listener.Start();
            s.running = true;
            s.loop = new Thread(s.Loop) { IsBackground = true, Name = "AIServer" };
            s.loop.Start();
            return s;
        }

        public void Stop()
        {
            if (!running) return;
            running = false;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
            loop?.Join(2000);
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private void Loop()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (!running) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        #region HTTP

        private sealed class BadRequest : Exception
        {
            public BadRequest(string msg) : base(msg) { }
        }

        private static JObject Answer(int state, string message, JToken result = null) =>
            new JObject { ["state"] = state, ["message"] = message, ["result"] = result ?? new JObject() };

        private void Handle(HttpListenerContext ctx)
        {
            string method = ctx.Request.HttpMethod.ToUpperInvariant();
            string path = (ctx.Request.Url?.AbsolutePath ?? "/").TrimEnd('/').ToLowerInvariant();
            int http = 200;
            JObject reply;
            try
            {
                string body;
                using (var sr = new StreamReader(ctx.Request.InputStream, Utf8))
                    body = sr.ReadToEnd();
                Func<JObject, JObject> h = null;
                switch (path)
                {
                    case "/recognition/stream/judge_foreground/base64":
                    case "/recognition/stream/judge_foreground": h = Judge; break;
                    case "/recognition/image/base64_base64": h = Recognize; break;
                }
                if (path == "" && (method == "GET" || method == "HEAD"))
                    reply = Answer(0, "AIServer: stand-in for the AI recognition service");
                else if (h == null) { http = 404; reply = Answer(404, "接口不存在：" + path); }
                else if (method != "POST") { http = 405; reply = Answer(405, "只接受 POST"); }
                else
                {
                    try { reply = h(ParseBody(body)); }
                    catch (BadRequest b) { reply = Answer(400, b.Message); }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AIServer error on " + path + ": " + e);
                http = 500;
                reply = Answer(500, "识别服务内部错误：" + e.Message);
            }
            if (!Quiet)
            {
                var n = (reply["result"]?["dish_information_array"] as JArray)?.Count;
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {method} {path} -> {reply["state"]}" + (n != null ? $" ({n} regions)" : ""));
            }
            try
            {
                var bytes = Utf8.GetBytes(reply.ToString(Formatting.None));
                ctx.Response.StatusCode = http;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                if (method != "HEAD") ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception) { }
        }

        private static JObject ParseBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) throw new BadRequest("请求体为空");
            try { return JObject.Parse(body); }
            catch (JsonException) { throw new BadRequest("请求体不是 JSON 对象"); }
        }

        /// <summary>Decodes image_base64 (optionally a data: URL) as any format System.Drawing reads.</summary>
        private static Picture ReadImage(JObject body)
        {
            var b64 = body["image_base64"]?.Type == JTokenType.String ? (string)body["image_base64"] : null;
            if (string.IsNullOrWhiteSpace(b64)) throw new BadRequest("缺少 image_base64");
            int comma = b64.IndexOf(',');
            if (b64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0) b64 = b64.Substring(comma + 1);
            byte[] bytes;
            try { bytes = Convert.FromBase64String(b64.Trim()); }
            catch (FormatException) { throw new BadRequest("image_base64 不是有效的 Base64"); }
            try { return Picture.Decode(bytes); }
            catch (Exception e) { throw new BadRequest("图片无法解码：" + e.Message); }
        }

        #endregion

        #region judge_foreground

        private JObject Judge(JObject body)
        {
            var pic = ReadImage(body);
            var j = Table.Judge;
            int gw = j.GridWidth, gh = j.GridHeight, n = gw * gh;
            var grid = pic.BlockMeans(gw, gh);
            int fg = 0;
            for (int i = 0; i < n; i++)
                if (ColourTable.Dist(grid[i], Table.Background.Rgb) > Table.Background.Tolerance) fg++;
            double foreground = (double)fg / n, changed = 0;
            bool empty = foreground < j.MinForeground;
            int state;
            lock (judgeGate)
            {
                if (!empty && lastFrame != null)
                {
                    int c = 0;
                    for (int i = 0; i < n; i++)
                        if (ColourTable.MaxChannelDiff(grid[i], lastFrame[i]) > j.CellTolerance) c++;
                    changed = (double)c / n;
                }
                if (empty) state = 300;
                else if (lastFrame == null || lastEmpty) state = 301;
                else state = changed > j.MoveFraction ? 303 : 302;
                lastFrame = grid;
                lastEmpty = empty;
            }
            string msg = state == 300 ? "无餐盘" : state == 301 ? "餐盘进入" : state == 303 ? "餐盘移动中" : "餐盘稳定";
            return Answer(state, msg, new JObject { ["foreground"] = Math.Round(foreground, 4), ["changed"] = Math.Round(changed, 4) });
        }

        #endregion

        #region recognition

        private const int Background = -3, Ignored = -2, Unknown = -1;

        private JObject Recognize(JObject body)
        {
            var pic = ReadImage(body);
            var rc = Table.Recognition;
            int step = Math.Max(1, (int)Math.Ceiling(Math.Max(pic.Width, pic.Height) / (double)rc.GridMaxSide));
            int gw = Math.Max(1, pic.Width / step), gh = Math.Max(1, pic.Height / step), n = gw * gh;

            // 1. class of each grid cell (sampled at the centre of its step x step block)
            var colour = new int[n];
            var cls = new int[n];
            for (int gy = 0; gy < gh; gy++)
                for (int gx = 0; gx < gw; gx++)
                {
                    int c = pic.At(Math.Min(pic.Width - 1, gx * step + step / 2), Math.Min(pic.Height - 1, gy * step + step / 2));
                    colour[gy * gw + gx] = c;
                    cls[gy * gw + gx] = Table.Classify(c);
                }

            // 2. keep cells whose whole neighbourhood has their class
            int r = rc.Erode;
            var core = new bool[n];
            for (int gy = 0; gy < gh; gy++)
                for (int gx = 0; gx < gw; gx++)
                {
                    int k = cls[gy * gw + gx];
                    if (k == Background || k == Ignored) continue;
                    bool ok = true;
                    for (int y = Math.Max(0, gy - r); ok && y <= Math.Min(gh - 1, gy + r); y++)
                        for (int x = Math.Max(0, gx - r); x <= Math.Min(gw - 1, gx + r); x++)
                            if (cls[y * gw + x] != k) { ok = false; break; }
                    core[gy * gw + gx] = ok;
                }

            // 3. 4-connected regions of one class
            var seen = new bool[n];
            var queue = new int[n];
            var order = new List<(int left, int top, JObject o)>();
            int minCells = Math.Max(1, (int)Math.Ceiling(rc.MinArea * n));
            for (int start = 0; start < n; start++)
            {
                if (!core[start] || seen[start]) continue;
                int k = cls[start], head = 0, tail = 0;
                int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
                long sr = 0, sg = 0, sb = 0;
                queue[tail++] = start; seen[start] = true;
                while (head < tail)
                {
                    int i = queue[head++], x = i % gw, y = i / gw;
                    x0 = Math.Min(x0, x); x1 = Math.Max(x1, x); y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                    sr += (colour[i] >> 16) & 255; sg += (colour[i] >> 8) & 255; sb += colour[i] & 255;
                    foreach (int j in new[] { x > 0 ? i - 1 : -1, x < gw - 1 ? i + 1 : -1, y > 0 ? i - gw : -1, y < gh - 1 ? i + gw : -1 })
                        if (j >= 0 && core[j] && !seen[j] && cls[j] == k) { seen[j] = true; queue[tail++] = j; }
                }
                if (tail < minCells) continue;
                int mean = (int)((sr / tail) << 16 | (sg / tail) << 8 | (sb / tail));
                int px0 = Math.Max(0, (x0 - r) * step), py0 = Math.Max(0, (y0 - r) * step);
                int px1 = x1 + r + 1 >= gw ? pic.Width : (x1 + r + 1) * step;
                int py1 = y1 + r + 1 >= gh ? pic.Height : (y1 + r + 1) * step;
                order.Add((px0, py0, DishInformation(k, mean, px0, py0, px1, py1, pic.Width, pic.Height)));
            }
            var array = new JArray(order.OrderBy(o => o.left).ThenBy(o => o.top).Select(o => o.o));
            var result = new JObject
            {
                ["cut_image_base64"] = "",
                ["image_base64"] = "",
                ["dish_information_array"] = array,
            };
            return Answer(0, array.Count == 0 ? "未发现菜品" : "识别成功", result);
        }

        private JObject DishInformation(int k, int mean, int px0, int py0, int px1, int py1, int w, int h)
        {
            var items = Table.Items;
            var matches = items
                .Select(it =>
                {
                    double d = ColourTable.Dist(mean, it.Rgb);
                    double sim = d <= it.Tolerance ? 1 - 0.15 * d / it.Tolerance : Math.Min(0.3, 0.3 * it.Tolerance / Math.Max(d, 1e-9));
                    if (k == Unknown) sim = Math.Min(sim, 0.3);
                    return (it, sim);
                })
                .OrderByDescending(m => m.sim)
                .Take(Math.Max(1, Table.Recognition.Candidates))
                .Select(m => new JObject
                {
                    ["similarity"] = Math.Round(m.sim, 3),
                    ["dish_id"] = m.it.DishId ?? "",
                    ["dish_name"] = m.it.DishName ?? "",
                    ["pan_id"] = m.it.PanId ?? "",
                    ["pan_name"] = m.it.PanName ?? "",
                });
            var own = k >= 0 ? items[k] : null;
            int price = own?.Price ?? 0;
            var nutrition = new JObject { ["sodium"] = 0, ["carbohydrate"] = 0, ["fiber"] = 0, ["fat"] = 0, ["protein"] = 0, ["calorie"] = 0 };
            if (own?.Nutrition != null) nutrition.Merge(own.Nutrition);
            return new JObject
            {
                ["price"] = new JObject { ["price1"] = price, ["price2"] = price, ["price3"] = price, ["price4"] = price },
                ["nutrition"] = nutrition,
                ["location"] = new JObject
                {
                    ["left"] = Math.Round((double)px0 / w, 4),
                    ["top"] = Math.Round((double)py0 / h, 4),
                    ["width"] = Math.Round((double)(px1 - px0) / w, 4),
                    ["height"] = Math.Round((double)(py1 - py0) / h, 4),
                },
                ["match_information_array"] = new JArray(matches),
            };
        }

        #endregion
    }

    /// <summary>A decoded image as 0xRRGGBB ints, row by row.</summary>
    internal sealed class Picture
    {
        public int Width, Height;
        public int[] Pixels;

        public int At(int x, int y) => Pixels[y * Width + x];

        public static Picture Decode(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var img = Image.FromStream(ms))
            {
                if ((long)img.Width * img.Height > 40_000_000) throw new ArgumentException("图片过大");
                using (var bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
                    }
                    var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        var p = new Picture { Width = bmp.Width, Height = bmp.Height, Pixels = new int[bmp.Width * bmp.Height] };
                        for (int y = 0; y < p.Height; y++)
                            Marshal.Copy(data.Scan0 + y * data.Stride, p.Pixels, y * p.Width, p.Width);
                        for (int i = 0; i < p.Pixels.Length; i++) p.Pixels[i] &= 0xFFFFFF;
                        return p;
                    }
                    finally { bmp.UnlockBits(data); }
                }
            }
        }

        /// <summary>gw x gh cells, each the mean colour of its block (sampled on at most 8x8 points).</summary>
        public int[] BlockMeans(int gw, int gh)
        {
            var grid = new int[gw * gh];
            for (int cy = 0; cy < gh; cy++)
                for (int cx = 0; cx < gw; cx++)
                {
                    int xa = cx * Width / gw, xb = Math.Max(xa + 1, (cx + 1) * Width / gw);
                    int ya = cy * Height / gh, yb = Math.Max(ya + 1, (cy + 1) * Height / gh);
                    int sx = Math.Max(1, (xb - xa) / 8), sy = Math.Max(1, (yb - ya) / 8);
                    long r = 0, g = 0, b = 0, c = 0;
                    for (int y = ya; y < Math.Min(yb, Height); y += sy)
                        for (int x = xa; x < Math.Min(xb, Width); x += sx)
                        {
                            int v = Pixels[y * Width + x];
                            r += (v >> 16) & 255; g += (v >> 8) & 255; b += v & 255; c++;
                        }
                    grid[cy * gw + cx] = c == 0 ? 0 : (int)((r / c) << 16 | (g / c) << 8 | (b / c));
                }
            return grid;
        }
    }

    /// <summary>data/colour_table.json.</summary>
    public sealed class ColourTable
    {
        public sealed class Entry
        {
            public string Name, DishId, DishName, PanId, PanName;
            public int Rgb;            // 0xRRGGBB
            public double Tolerance;
            public int Price;
            public JObject Nutrition;
        }
        public sealed class JudgeSettings
        {
            public int GridWidth = 64, GridHeight = 48;
            public double MinForeground = 0.01, CellTolerance = 24, MoveFraction = 0.004;
        }
        public sealed class RecognitionSettings
        {
            public int GridMaxSide = 320, Erode = 2, Candidates = 3;
            public double MinArea = 0.002;
        }

        public Entry Background;
        public List<Entry> Ignore = new List<Entry>();
        public List<Entry> Items = new List<Entry>();
        public JudgeSettings Judge = new JudgeSettings();
        public RecognitionSettings Recognition = new RecognitionSettings();

        public static ColourTable Load(string file)
        {
            var o = JObject.Parse(File.ReadAllText(file, Encoding.UTF8));
            var t = new ColourTable
            {
                Background = o["background"] is JObject b ? ReadEntry(b) : new Entry { Name = "backdrop", Rgb = 0xE8E8E4, Tolerance = 40 },
            };
            foreach (var e in (o["ignore"] as JArray ?? new JArray()).OfType<JObject>()) t.Ignore.Add(ReadEntry(e));
            foreach (var e in (o["items"] as JArray ?? new JArray()).OfType<JObject>()) t.Items.Add(ReadEntry(e));
            if (t.Items.Count == 0) throw new InvalidDataException(file + ": no items");
            if (o["judge"] is JObject j)
            {
                t.Judge.GridWidth = (int?)j["grid_width"] ?? t.Judge.GridWidth;
                t.Judge.GridHeight = (int?)j["grid_height"] ?? t.Judge.GridHeight;
                t.Judge.MinForeground = (double?)j["min_foreground"] ?? t.Judge.MinForeground;
                t.Judge.CellTolerance = (double?)j["cell_tolerance"] ?? t.Judge.CellTolerance;
                t.Judge.MoveFraction = (double?)j["move_fraction"] ?? t.Judge.MoveFraction;
            }
            if (o["recognition"] is JObject r)
            {
                t.Recognition.GridMaxSide = Math.Max(8, (int?)r["grid_max_side"] ?? t.Recognition.GridMaxSide);
                t.Recognition.Erode = Math.Max(0, (int?)r["erode"] ?? t.Recognition.Erode);
                t.Recognition.MinArea = (double?)r["min_area"] ?? t.Recognition.MinArea;
                t.Recognition.Candidates = (int?)r["candidates"] ?? t.Recognition.Candidates;
            }
            return t;
        }

        private static Entry ReadEntry(JObject e)
        {
            var rgb = (e["rgb"] as JArray)?.Select(v => Math.Max(0, Math.Min(255, (int)v))).ToArray();
            if (rgb == null || rgb.Length != 3) throw new InvalidDataException("colour_table.json: rgb must be [r,g,b] in " + e.ToString(Formatting.None));
            return new Entry
            {
                Name = (string)e["name"],
                DishId = (string)e["dish_id"], DishName = (string)e["dish_name"],
                PanId = (string)e["pan_id"], PanName = (string)e["pan_name"],
                Rgb = rgb[0] << 16 | rgb[1] << 8 | rgb[2],
                Tolerance = (double?)e["tolerance"] ?? 40,
                Price = (int?)e["price"] ?? 0,
                Nutrition = e["nutrition"] as JObject,
            };
        }

        public static double Dist(int a, int b)
        {
            int dr = ((a >> 16) & 255) - ((b >> 16) & 255), dg = ((a >> 8) & 255) - ((b >> 8) & 255), db = (a & 255) - (b & 255);
            return Math.Sqrt(dr * dr + dg * dg + db * db);
        }

        public static int MaxChannelDiff(int a, int b) =>
            Math.Max(Math.Abs(((a >> 16) & 255) - ((b >> 16) & 255)),
            Math.Max(Math.Abs(((a >> 8) & 255) - ((b >> 8) & 255)), Math.Abs((a & 255) - (b & 255))));

        /// <summary>-3 background, -2 an ignore colour, -1 unknown, else the index of the nearest item within its tolerance.</summary>
        public int Classify(int c)
        {
            if (Dist(c, Background.Rgb) <= Background.Tolerance) return -3;
            double best = double.MaxValue; int k = -1;
            for (int i = 0; i < Items.Count; i++)
            {
                double q = Dist(c, Items[i].Rgb) / Items[i].Tolerance;
                if (q <= 1 && q < best) { best = q; k = i; }
            }
            foreach (var e in Ignore)
            {
                double q = Dist(c, e.Rgb) / e.Tolerance;
                if (q <= 1 && q < best) { best = q; k = -2; }
            }
            return k;
        }
    }
}
