// Stand-in for the cloud CRM/OCC service, written for this program's tests and tries.
// Its data: one JSON file per table (an array of row objects with string values) in the data
// folder, plus what clients send, kept under data/received/. Loaded at start, written on change.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CloudServer
{
    /// <summary>
    /// The JSON files of the data folder, cached by relative path ("tf_memberinfo.json",
    /// "received/heartbeat.json"). Callers hold the server's lock.
    /// </summary>
    internal sealed class DataStore
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly Dictionary<string, JToken> files = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        public string Dir { get; }

        public DataStore(string dir)
        {
            Dir = Path.GetFullPath(dir);
            if (!Directory.Exists(Dir)) throw new DirectoryNotFoundException("data folder not found: " + Dir);
            // Everything is read now, so a broken file shows at start and not on some request.
            foreach (var f in Directory.GetFiles(Dir, "*.json"))
                Load(Path.GetFileName(f));
            var rec = Path.Combine(Dir, "received");
            if (Directory.Exists(rec))
                foreach (var f in Directory.GetFiles(rec, "*.json"))
                    Load("received/" + Path.GetFileName(f));
        }

        private JToken Load(string rel)
        {
            var path = FullPath(rel);
            if (!File.Exists(path)) return null;
            try
            {
                var tok = JToken.Parse(File.ReadAllText(path, Encoding.UTF8));
                files[rel] = tok;
                return tok;
            }
            catch (JsonException e)
            {
                throw new InvalidDataException("bad JSON in " + path + ": " + e.Message, e);
            }
        }

        public string FullPath(string rel) => Path.Combine(Dir, rel.Replace('/', Path.DirectorySeparatorChar));

        /// <summary>The rows of a table file, or null when the file does not exist.</summary>
        public List<JObject> Table(string name)
        {
            if (!IsPlainName(name)) return null;
            var rel = name + ".json";
            if (!files.TryGetValue(rel, out var tok)) tok = Load(rel);
            return (tok as JArray)?.OfType<JObject>().ToList();
        }

        /// <summary>The rows of a table file, created empty when missing (for what the server keeps).</summary>
        public JArray Array(string rel)
        {
            if (files.TryGetValue(rel, out var tok) && tok is JArray a) return a;
            a = Load(rel) as JArray ?? new JArray();
            files[rel] = a;
            return a;
        }

        /// <summary>An object file, created empty when missing.</summary>
        public JObject Object(string rel)
        {
            if (files.TryGetValue(rel, out var tok) && tok is JObject o) return o;
            o = Load(rel) as JObject ?? new JObject();
            files[rel] = o;
            return o;
        }

        /// <summary>Writes the cached token of a file back to disk.</summary>
        public void Save(string rel)
        {
            if (!files.TryGetValue(rel, out var tok)) return;
            var path = FullPath(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, tok.ToString(Formatting.Indented), Utf8);
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmp, path);
        }

        public void SaveTable(string name) => Save(name + ".json");

        /// <summary>Saves a received file (e.g. an image) under data/received/sub/ and gives its relative path.</summary>
        public string SaveBytes(string sub, string fileName, byte[] bytes)
        {
            var rel = "received/" + sub + "/" + fileName;
            var path = FullPath(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return rel;
        }

        public static bool IsPlainName(string name) =>
            !string.IsNullOrWhiteSpace(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-');
    }

    /// <summary>Small helpers for rows, values and times.</summary>
    internal static class J
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>A property as text, found without regard to case; null when absent or null.</summary>
        public static string S(JToken o, string name)
        {
            if (!(o is JObject obj)) return null;
            var t = obj.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return Text(t);
        }

        public static string Text(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined) return null;
            if (t is JValue v) return Convert.ToString(v.Value, Inv);
            return t.ToString(Formatting.None);
        }

        public static bool Empty(string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>A copy of the row with every value as text (null stays null).</summary>
        public static JObject AsStrings(JObject row)
        {
            var o = new JObject();
            foreach (var p in row.Properties())
            {
                var s = Text(p.Value);
                o[p.Name] = s == null ? JValue.CreateNull() : new JValue(s);
            }
            return o;
        }

        /// <summary>Money or counts sent as text; a decimal comma is accepted too.</summary>
        public static bool TryNumber(string s, out decimal d)
        {
            d = 0;
            if (Empty(s)) return false;
            s = s.Trim();
            if (s.Contains(',') && !s.Contains('.')) s = s.Replace(',', '.');
            return decimal.TryParse(s, NumberStyles.Float, Inv, out d);
        }

        public static decimal Number(string s, decimal fallback = 0) => TryNumber(s, out var d) ? d : fallback;

        public static string Money(decimal d) => d.ToString("0.00", Inv);

        public static string Now() => DateTime.Now.ToString(TimeFormat, Inv);

        private static readonly string[] Formats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd H:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy/M/d H:mm:ss", "yyyy/M/d HH:mm:ss", "yyyy/M/d", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss",
            "MM/dd/yyyy HH:mm:ss", "d.M.yyyy H:mm:ss", "dd/MM/yyyy HH:mm:ss",
        };

        private static readonly CultureInfo[] Cultures = new[] { "zh-CN", "en-US", "en-GB" }
            .Select(n => { try { return CultureInfo.GetCultureInfo(n); } catch { return null; } })
            .Where(c => c != null).ToArray();

        /// <summary>
        /// A time sent by a client or kept in a row: epoch milliseconds, or a date text in the
        /// fixed format or in the way DateTime.ToString() writes it under common cultures. Local
        /// time, cut to whole seconds.
        /// </summary>
        public static bool TryTime(string s, out DateTime t)
        {
            t = DateTime.MinValue;
            if (Empty(s)) return false;
            s = s.Trim();
            if (long.TryParse(s, NumberStyles.Integer, Inv, out long ms))
            {
                try { t = Trunc(DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime); return true; }
                catch (ArgumentOutOfRangeException) { return false; }
            }
            const DateTimeStyles st = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(s, Formats, Inv, st, out t)) { t = Trunc(t); return true; }
            foreach (var c in new[] { Inv, CultureInfo.CurrentCulture }.Concat(Cultures))
                if (DateTime.TryParse(s, c, st, out t)) { t = Trunc(t); return true; }
            t = DateTime.MinValue;
            return false;
        }

        public static DateTime Trunc(DateTime t) => new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, t.Kind);

        public static long EpochMs(string s)
        {
            if (!TryTime(s, out var t) || t.Year < 1971) return 0;
            return new DateTimeOffset(DateTime.SpecifyKind(t, DateTimeKind.Local)).ToUnixTimeMilliseconds();
        }

        public static long Long(string s) => long.TryParse(s, NumberStyles.Integer, Inv, out var v) ? v : 0;
    }
}
