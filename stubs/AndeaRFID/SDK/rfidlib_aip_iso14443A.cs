// Stand-in for AndeaRFID.SDK.rfidlib_aip_iso14443A, written for this program: the ISO 14443A
// inventory parameter and the parsing of a tag report from rfidlib_reader.
using System;
using System.Collections.Generic;

namespace AndeaRFID.SDK
{
    public static class rfidlib_aip_iso14443A
    {
        /// <summary>The air-interface id this stand-in reports for ISO 14443A tags.</summary>
        private const uint Iso14443A = 1;

        /// <summary>Adds an ISO 14443A inventory parameter to the list; UIntPtr.Zero for an
        /// unknown list.</summary>
        public static UIntPtr ISO14443A_CreateInvenParam(UIntPtr invenParamSpecList, byte antennaId)
        {
            if (!(rfidlib_reader.Find(invenParamSpecList) is List<UIntPtr> list))
            {
                return UIntPtr.Zero;
            }
            UIntPtr param = rfidlib_reader.NewHandle(new object());
            list.Add(param);
            return param;
        }

        /// <summary>Copies the tag's UID into uid (as many bytes as fit) and sets its length,
        /// the air interface, a tag type of 1 and the antenna. 0, or -3 for an unknown report or a
        /// null uid buffer.</summary>
        public static int ISO14443A_ParseTagDataReport(UIntPtr tagReport, ref uint aipId, ref uint tagId, ref uint antennaId, byte[] uid, ref byte uidLength)
        {
            if (!(rfidlib_reader.Find(tagReport) is TagReport report) || uid == null)
            {
                return rfidlib_reader.ErrorParameter;
            }
            int length = Math.Min(uid.Length, report.Uid.Length);
            Array.Copy(report.Uid, uid, length);
            uidLength = (byte)length;
            aipId = Iso14443A;
            tagId = 1;
            antennaId = report.Antenna;
            return rfidlib_reader.NoError;
        }
    }
}
