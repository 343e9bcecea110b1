/*
 * Drives an ISO 14443A card reader through the rfidlib SDK. Open builds a connection string, opens
 * the reader into hreader and creates the inventory parameter list that Read passes to each tag
 * inventory. Read then walks the tag reports and returns each card serial as a number, and writing
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using AndeaRFID.SDK;
using POS.Common.Write;

namespace POS.Core.Serial.ISO
{
    class ISO14443A : ISOBase
    {
        public int iret = 0;
        /// <summary>
        /// AIType, AntennaSelCount and AntennaSel are handed to RDR_TagInventory as they stand on
        /// each Read.
        /// </summary>
        public byte AIType = 1;
        public byte AntennaSelCount = 0;
        public byte[] AntennaSel = new byte[64];

        public bool Open()
        {
            return Open("RL8000", "COM3", "38400", "8E1", "255");
        }

        public bool Open(string RdType, string ComName, string ComBarud, string ComFrame, string BusAddr)
        {
            // With the defaults of the parameterless Open the string is
            // "RDType=RL8000;CommType=COM;COMName=COM3;BaudRate=38400;Frame=8E1;BusAddr=255".
            string sConnStr = "RDType=" + RdType + ";CommType=COM;COMName=" + ComName + ";BaudRate=" + ComBarud + ";Frame=" + ComFrame + ";BusAddr=" + BusAddr;
            return Open(sConnStr);
        }
        /// <summary>
        /// Any result other than 0 or -19 clears the handle and both states and returns false.
        /// RFIDState becomes true only once the parameter list and the inventory parameter object
        /// are both created.
        /// </summary>
        public override bool Open(string connStr)
        {
            int ifret = rfidlib_reader.RDR_Open(connStr, ref hreader);   //打开读卡器，给 hreader 赋值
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
            {
                return false;
            }

            //--------------- 创建 InvenParam对象 ---盘存命令的配置参数
            UIntPtr hInvenParam = rfidlib_aip_iso14443A.ISO14443A_CreateInvenParam(m_hInvenParamSpecList, 0x00);
            if (UIntPtr.Zero == hInvenParam)
            {
                return false;
            }

            RFIDState = true;
            return true;

        }
        //-------------- ISO14443A下列为标签操作函数 ---------
        public override List<long> Read()
        {
            // Runs one inventory and collects the tag reports it leaves. The first fetch passes 1
            // and each later fetch passes 2, until the SDK returns a zero handle; a report that
            // fails to parse adds nothing.
            List<long> cardRead = new List<long>();

           
            int ifret = rfidlib_reader.RDR_TagInventory(hreader, AIType, AntennaSelCount, AntennaSel, m_hInvenParamSpecList);   //盘点标签，开始读卡
            //--------------- 获取 Report 包 ----------------  
            dnhReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 1);
            while (dnhReport != UIntPtr.Zero)
            {
                int j = 0;
                byte[] cardSerial = new byte[4];   
                byte[] cardSerial1 = new byte[40];
                UInt32 dataReportLength = 0;
                UInt32 dataReportType = 0;
                UInt32 dataReportCount = 0;
                byte cardType = new byte();
                //UInt32存储卡号  
                UInt32 EPCID;
                uint Temp = (uint)cardSerial1.Length;
                ifret = rfidlib_aip_iso14443A.ISO14443A_ParseTagDataReport(dnhReport, ref dataReportLength, ref dataReportType, ref dataReportCount, cardSerial, ref cardType);  //解析卡片内的数据 即ID序列号                 
                if (ifret == 0)
                {
                    while (j < 1)
                    {
                        // The first four serial bytes are read in the machine's byte order; on a
                        // little-endian machine 01 02 03 04 gives 67305985, widened to long in the
                        // list.
                        EPCID = BitConverter.ToUInt32(cardSerial, 0);
                        cardRead.Add(EPCID);
                        j++;
                    }
                }
                dnhReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 2);//2 = RFID_SEEK_MORE_DATAREPORT
            }
            return cardRead;
        }

        public override void Write(byte[] buffer)
        {
            throw new NotSupportedException();
        }
    }
}
