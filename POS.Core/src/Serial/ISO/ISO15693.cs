/*
 * Opens an ISO 15693 reader through the rfidlib SDK the same way ISO14443A does, and also sets the
 * inventory read parameters. Reading and writing tags throw NotSupportedException.
 */
using AndeaRFID.SDK;
using POS.Common.Write;
using System;
using System.Collections.Generic;
using System.IO.Ports;


namespace POS.Core.Serial.ISO
{
    class ISO15693 : ISOBase
    {
        /// <summary>
        /// These three values are used only inside Open, so they must be set before Open to take
        /// effect; all of them start at 0.
        /// </summary>
        internal byte IsReadSecureStatusBytes = 0;
        internal uint StartAddr = 0;
        internal uint NumOfToReadBlocks = 0;

        public override bool Open(string connStr)
        {
            int ifret = rfidlib_reader.RDR_Open(connStr, ref hreader);   //打开读卡器，给 hreader 赋值
            // -19 counts as success as well; any other non-zero result resets hreader and the
            // states and returns false.
            if ((ifret != 0) && (ifret != -19))//-19 -->已经建立通信链路和 Application 
            {
                this.hreader = UIntPtr.Zero;
                RFIDReadState = 0;
                RFIDState = false;
                return false;
            }
            //--------------- 创建盘存参数列表 ---------------

            m_hInvenParamSpecList = rfidlib_reader.RDR_CreateInvenParamSpecList();
            if (UIntPtr.Zero == m_hInvenParamSpecList)
                return false;
            //--------------- 创建 InvenParam对象 ---盘存命令的配置参数
            UIntPtr hInvenParam = rfidlib_aip_iso15693.ISO15693_CreateInvenParam(m_hInvenParamSpecList, 0x00, 0x00, 0x00, 0x00);
            if (UIntPtr.Zero == hInvenParam)
                return false;

            rfidlib_aip_iso15693.ISO15693_SetInvenReadParam(hInvenParam, IsReadSecureStatusBytes, StartAddr, NumOfToReadBlocks);

            RFIDState = true;
            return true;


        }
        //-------------- ISO15693下列为标签操作函数 --------- 
        public override List<long> Read()
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer)
        {
            throw new NotSupportedException();
        }
    }
}
