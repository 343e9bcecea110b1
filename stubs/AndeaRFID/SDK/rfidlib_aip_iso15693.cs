// Stand-in for AndeaRFID.SDK.rfidlib_aip_iso15693, written for this program: the ISO 15693
// inventory parameter and its block-read setting, kept but not acted on.
using System;
using System.Collections.Generic;

namespace AndeaRFID.SDK
{
    public static class rfidlib_aip_iso15693
    {
        /// <summary>Adds an ISO 15693 inventory parameter to the list; UIntPtr.Zero for an unknown
        /// list.</summary>
        public static UIntPtr ISO15693_CreateInvenParam(UIntPtr invenParamSpecList, byte antennaId, byte enableAfi, byte afi, byte slotType)
        {
            if (!(rfidlib_reader.Find(invenParamSpecList) is List<UIntPtr> list))
            {
                return UIntPtr.Zero;
            }
            UIntPtr param = rfidlib_reader.NewHandle(new ReadParam());
            list.Add(param);
            return param;
        }

        /// <summary>Stores which blocks an inventory would read; 0, or -3 for an unknown parameter.</summary>
        public static int ISO15693_SetInvenReadParam(UIntPtr invenParam, byte readSecureStatus, uint startBlock, uint blocksToRead)
        {
            if (!(rfidlib_reader.Find(invenParam) is ReadParam param))
            {
                return rfidlib_reader.ErrorParameter;
            }
            param.ReadSecureStatus = readSecureStatus;
            param.StartBlock = startBlock;
            param.BlocksToRead = blocksToRead;
            return rfidlib_reader.NoError;
        }

        private sealed class ReadParam
        {
            public byte ReadSecureStatus { get; set; }
            public uint StartBlock { get; set; }
            public uint BlocksToRead { get; set; }
        }
    }
}
