// Stand-in for the points service (Fenvitia FuFen deduction), written for this program's tests and tries.
// POST /account/deductionApi/deduction with the body "data=" + marker + base64(RSA PKCS#1 v1.5 blocks
// of the DeductionDto JSON), as Fenvitia FuFenService sends it; the answer is DeductionRes JSON.
// data/private_key.xml  the RSA private key (RSACryptoServiceProvider XML)
// data/public_key.txt   the public key, base64 DER SubjectPublicKeyInfo (fenvitia.json RSA_Public_Key)
// data/points.json      accounts (userAccount -> points in yuan) and the deductions done (payOrderNo -> record)
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PointsServer
{
    /// <summary>
    /// The stand-in server: <c>using (var s = new Server()) { s.Start(port, dataDir); … }</c>.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public const string DeductionPath = "/account/deductionApi/deduction";
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly object gate = new object();
        private HttpListener listener;
        private Thread loop;
        private RSACryptoServiceProvider rsa;
        private volatile bool running;

        public int Port { get; private set; }
        public string DataDir { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>The public key string the client must have as RSA_Public_Key.</summary>
        public string PublicKey { get; private set; }
        /// <summary>GetCode(PublicKey): the 8-character marker in front of the cipher text.</summary>
        public string Marker { get; private set; }
        /// <summary>No request lines on the console.</summary>
        public bool Quiet { get; set; }

        public static string DefaultDataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private string PointsFile => Path.Combine(DataDir, "points.json");

        public void Start(int port, string dataDir = null)
        {
            if (running) throw new InvalidOperationException("already started");
            DataDir = Path.GetFullPath(string.IsNullOrWhiteSpace(dataDir) ? DefaultDataDir : dataDir);
            LoadKeys();
            LoadPoints(); // fail early on a bad data file
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            running = true;
            loop = new Thread(Loop) { IsBackground = true, Name = "PointsServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (!running) return;
            running = false;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
            loop?.Join(2000);
            rsa?.Dispose();
            rsa = null;
        }

        public void Dispose() => Stop();

        // ---- keys ----

        private void LoadKeys()
        {
            string xml = File.ReadAllText(Path.Combine(DataDir, "private_key.xml"));
            int at = xml.IndexOf("<RSAKeyValue", StringComparison.Ordinal);
            if (at < 0) throw new InvalidDataException("private_key.xml has no <RSAKeyValue>");
            rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            rsa.FromXmlString(xml.Substring(at));

            PublicKey = File.ReadAllLines(Path.Combine(DataDir, "public_key.txt"))
                .Select(l => l.Trim()).LastOrDefault(l => l.Length > 0 && !l.StartsWith("#"));
            string derived = Convert.ToBase64String(SubjectPublicKeyInfo(rsa.ExportParameters(false)));
            if (PublicKey != derived)
                throw new InvalidDataException("public_key.txt does not match private_key.xml; it should be " + derived);
            Marker = GetCode(PublicKey);
        }

        /// <summary>As Fenvitia FuFenService.GetCode: the characters at len-1, len-3, …, len-15.</summary>
        public static string GetCode(string publicKey)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < 8; i++) sb.Append(publicKey[publicKey.Length - 1 - 2 * i]);
            return sb.ToString();
        }

        /// <summary>DER SubjectPublicKeyInfo { {rsaEncryption, NULL}, BIT STRING {n, e} }.</summary>
        public static byte[] SubjectPublicKeyInfo(RSAParameters p)
        {
            byte[] alg = Der(0x30, new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 });
            byte[] key = Der(0x30, DerInt(p.Modulus).Concat(DerInt(p.Exponent)).ToArray());
            return Der(0x30, alg.Concat(Der(0x03, new byte[] { 0 }.Concat(key).ToArray())).ToArray());
        }

        private static byte[] DerInt(byte[] v) => Der(0x02, (v[0] & 0x80) != 0 ? new byte[] { 0 }.Concat(v).ToArray() : v);

        private static byte[] Der(byte tag, byte[] value)
        {
            var o = new List<byte> { tag };
            int n = value.Length;
            if (n < 0x80) o.Add((byte)n);
            else
            {
                var len = new List<byte>();
                for (; n > 0; n >>= 8) len.Insert(0, (byte)n);
                o.Add((byte)(0x80 | len.Count));
                o.AddRange(len);
            }
            o.AddRange(value);
            return o.ToArray();
        }

        // ---- http ----

        private void Loop()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (running) continue; return; }
                try { Handle(ctx); }
                catch (Exception ex) { if (!Quiet) Console.WriteLine("error: " + ex); }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            JObject res;
            int code = 200;
            if (!string.Equals(path, DeductionPath, StringComparison.OrdinalIgnoreCase))
            {
                code = 404;
                res = Fail("no such path: " + path);
            }
            else if (ctx.Request.HttpMethod != "POST")
            {
                code = 405;
                res = Fail("POST only");
            }
            else
            {
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Utf8)) body = reader.ReadToEnd();
                lock (gate) res = Deduct(body);
            }
            if (!Quiet) Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + res.ToString(Formatting.None));
            byte[] bytes = Utf8.GetBytes(res.ToString(Formatting.None));
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // ---- deduction ----

        /// <summary>The whole deduction on a raw request body; returns the DeductionRes JSON.</summary>
        public JObject Deduct(string body)
        {
            body = (body ?? "").Trim();
            // The body is not form-encoded by the client: take it as text, so '+' in the base64 survives.
            if (!body.StartsWith("data=", StringComparison.Ordinal))
                return Fail("body must be data=<marker><base64 cipher text>");
            string data = body.Substring(5);
            if (data.Length <= 8 || data.Substring(0, 8) != Marker)
                return Fail("bad marker: the data must start with GetCode(public key)");

            JObject dto;
            try
            {
                string json = Decrypt(data.Substring(8));
                using (var reader = new JsonTextReader(new StringReader(json)) { FloatParseHandling = FloatParseHandling.Decimal })
                    dto = JObject.Load(reader);
            }
            catch (Exception)
            {
                return Fail("cannot decrypt the data to DeductionDto JSON");
            }

            string orderNo = (string)dto["payOrderNo"];
            string account = ((string)dto["userAccount"])?.Trim();
            decimal? money;
            try { money = (decimal?)dto["payMoney"]; } catch (Exception) { money = null; }
            if (string.IsNullOrWhiteSpace(orderNo)) return Fail("payOrderNo missing");
            if (string.IsNullOrEmpty(account)) return Fail("userAccount missing");
            if (money == null || money <= 0 || decimal.Round(money.Value, 2) != money)
                return Fail("payMoney must be a positive amount in yuan with at most two decimals");

            JObject file = LoadPoints();
            var accounts = (JObject)file["accounts"];
            var orders = (JObject)file["orders"];
            decimal? balance = (decimal?)accounts[account];

            if (orders[orderNo] is JObject done)
            {
                if ((string)done["userAccount"] != account || (decimal)done["payMoney"] != money)
                    return Fail("payOrderNo " + orderNo + " was used for another deduction", repeat: true);
                return Answer(true, "repeat request: already deducted", (decimal)done["realFee"], balance ?? 0m, true);
            }
            if (balance == null) return Fail("unknown account: " + account);
            if (balance < money)
                return Answer(false, "insufficient points: " + balance + " left, " + money + " asked", 0m, balance.Value, false);

            decimal left = balance.Value - money.Value;
            accounts[account] = left;
            orders[orderNo] = new JObject
            {
                ["userAccount"] = account,
                ["payMoney"] = money.Value,
                ["realFee"] = money.Value,
                ["lastFee"] = left,
                ["payTime"] = dto["payTime"],
                ["deductedAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            SavePoints(file);
            return Answer(true, "success", money.Value, left, false);
        }

        private string Decrypt(string base64)
        {
            byte[] cipher = Convert.FromBase64String(base64);
            int block = rsa.KeySize / 8;
            if (cipher.Length == 0 || cipher.Length % block != 0) throw new CryptographicException("cipher length");
            var plain = new List<byte>();
            for (int i = 0; i < cipher.Length; i += block)
            {
                var part = new byte[block];
                Array.Copy(cipher, i, part, 0, block);
                plain.AddRange(rsa.Decrypt(part, false));
            }
            return new UTF8Encoding(false, true).GetString(plain.ToArray());
        }

        private JObject LoadPoints()
        {
            using (var reader = new JsonTextReader(new StreamReader(PointsFile, Utf8)) { FloatParseHandling = FloatParseHandling.Decimal })
            {
                var file = JObject.Load(reader);
                if (!(file["accounts"] is JObject)) file["accounts"] = new JObject();
                if (!(file["orders"] is JObject)) file["orders"] = new JObject();
                return file;
            }
        }

        private void SavePoints(JObject file)
        {
            string tmp = PointsFile + ".tmp";
            File.WriteAllText(tmp, file.ToString(Formatting.Indented) + "\n", Utf8);
            File.Delete(PointsFile);
            File.Move(tmp, PointsFile);
        }

        private static JObject Fail(string msg, bool repeat = false) => Answer(false, msg, 0m, 0m, repeat);

        private static JObject Answer(bool status, string msg, decimal realFee, decimal lastFee, bool repeat) => new JObject
        {
            ["status"] = status,
            ["msg"] = msg,
            ["realFee"] = realFee,
            ["lastFee"] = lastFee,
            ["repeatRequest"] = repeat,
        };
    }
}
