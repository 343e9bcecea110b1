// Stand-in for AndeaRFID.SDK.rfidlib_reader, written for this program. How it is fed: an
// inventory finds one tag whose UID is the environment variable ANDEA_TAG, read at each
// inventory as hex bytes in the order written (spaces, ':' and '-' allowed), e.g. 04A1B2C3; it
// finds no tag when ANDEA_TAG is unset or not hex. Open succeeds for any non-empty connection
// string. Return codes: 0 ok, -3 bad parameter, -7 unknown handle.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AndeaRFID.SDK
{
    public static class rfidlib_reader
    {
        internal const int NoError = 0;
        internal const int ErrorParameter = -3;
        internal const int ErrorNoLink = -7;

        private const byte SeekFirst = 1;
        private const byte SeekNext = 2;

        private static readonly object HandleLock = new object();
        private static readonly Dictionary<UIntPtr, object> Handles = new Dictionary<UIntPtr, object>();
        private static ulong lastHandle;

        /// <summary>Opens a reader and puts its handle in hreader.</summary>
        public static int RDR_Open(string connStr, ref UIntPtr hreader)
        {
            if (string.IsNullOrWhiteSpace(connStr))
            {
                return ErrorParameter;
            }
            hreader = NewHandle(new Reader());
            return NoError;
        }

        /// <summary>A list that CreateInvenParam calls add to; UIntPtr.Zero never.</summary>
        public static UIntPtr RDR_CreateInvenParamSpecList()
        {
            return NewHandle(new List<UIntPtr>());
        }

        /// <summary>Looks for tags; the reports are then walked with RDR_GetTagDataReport.</summary>
        public static int RDR_TagInventory(UIntPtr hreader, byte aiType, byte antennaSelCount, byte[] antennaSel, UIntPtr invenParamSpecList)
        {
            if (!(Find(hreader) is Reader reader))
            {
                return ErrorNoLink;
            }
            if (!(Find(invenParamSpecList) is List<UIntPtr>))
            {
                return ErrorParameter;
            }
            lock (HandleLock)
            {
                foreach (UIntPtr report in reader.Reports)
                {
                    Handles.Remove(report);
                }
            }
            reader.Reports.Clear();
            reader.Next = 0;
            byte[] uid = TagFromEnvironment();
            if (uid != null)
            {
                reader.Reports.Add(NewHandle(new TagReport { Uid = uid, Antenna = 1 }));
            }
            return NoError;
        }

        /// <summary>The first report of the last inventory (seek 1) or the next one (seek 2);
        /// UIntPtr.Zero when there is no more.</summary>
        public static UIntPtr RDR_GetTagDataReport(UIntPtr hreader, byte seek)
        {
            if (!(Find(hreader) is Reader reader))
            {
                return UIntPtr.Zero;
            }
            if (seek == SeekFirst)
            {
                reader.Next = 0;
            }
            else if (seek != SeekNext)
            {
                return UIntPtr.Zero;
            }
            return reader.Next < reader.Reports.Count ? reader.Reports[reader.Next++] : UIntPtr.Zero;
        }

        internal static UIntPtr NewHandle(object value)
        {
            lock (HandleLock)
            {
                var handle = new UIntPtr(++lastHandle);
                Handles.Add(handle, value);
                return handle;
            }
        }

        internal static object Find(UIntPtr handle)
        {
            lock (HandleLock)
            {
                return Handles.TryGetValue(handle, out object value) ? value : null;
            }
        }

        private static byte[] TagFromEnvironment()
        {
            string text = Environment.GetEnvironmentVariable("ANDEA_TAG");
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            string hex = text.Replace(" ", "").Replace(":", "").Replace("-", "");
            if (hex.Length == 0 || hex.Length % 2 != 0)
            {
                return null;
            }
            var uid = new byte[hex.Length / 2];
            for (int i = 0; i < uid.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uid[i]))
                {
                    return null;
                }
            }
            return uid;
        }

        private sealed class Reader
        {
            public List<UIntPtr> Reports { get; } = new List<UIntPtr>();
            public int Next { get; set; }
        }
    }

    /// <summary>One tag found by an inventory.</summary>
    internal sealed class TagReport
    {
        public byte[] Uid { get; set; }
        public uint Antenna { get; set; }
    }
}
