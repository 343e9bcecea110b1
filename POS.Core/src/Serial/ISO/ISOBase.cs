/*
 * Base for the rfidlib reader wrappers. It holds the reader handle, the inventory parameter list
 * and the current report handle, which the subclasses fill in Open and Read, and it defines the
 * open, read and write contract. It also turns SDK return codes into Chinese messages.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace POS.Core.Serial.ISO
{
    /// <summary>
    /// ISO基类
    /// </summary>
    abstract class ISOBase
    {
        /// <summary>
        /// The subclasses set RFIDReadState to 0 and RFIDState to false when opening fails, and
        /// they set RFIDState to true when it succeeds.
        /// </summary>
        public int RFIDReadState { set; get; } = 0;
        public bool RFIDState { get; set; }
        /// <summary>
        /// Zero means no reader is open; a subclass Open sets this through RDR_Open and clears it
        /// again when the open fails.
        /// </summary>
        internal UIntPtr hreader = UIntPtr.Zero;
        internal UIntPtr m_hInvenParamSpecList = UIntPtr.Zero;
        /// <summary>
        /// Holds the report being parsed during Read; it is zero once the reports are used up.
        /// </summary>
        internal UIntPtr dnhReport = UIntPtr.Zero;

        public abstract bool Open(string connStr);
        public abstract List<long> Read();
        public abstract void Write(byte[] buffer);

        /// <summary>
        /// Looks up a fixed message for each code from 0 to -39, several of which are marked
        /// reserved. Any other code, positive or below -39, gives an empty string. For example, -19
        /// gives the "resource already in use" message that the subclass Open treats as success.
        /// </summary>
        public string GetRrrInfo(int code)
        {
            string msg = "";
            switch (code)
            {
                case 0: msg = "无错误，表示 API 调用成功"; break;
                case -1: msg = "未知错误"; break;
                case -2: msg = "与读卡器硬件的通信失败"; break;
                case -3: msg = "API 的传入参数有误"; break;
                case -4: msg = "API 的传入参数的值不支持，如参数值只能是 0-5，如果传入6 那么会返回该错误"; break;
                case -5: msg = "超时，发送到读卡器的命令，在设定时间内等不到数据返回"; break;
                case -6: msg = "API 申请内存失败"; break;
                case -7: msg = "功能未开启或者连接链路出错"; break;
                case -8: msg = "ERR_BUSY，忙"; break;
                case -9: msg = "保留"; break;
                case -10: msg = "保留"; break;
                case -11: msg = "ERR_SIZE，消息长度不正确"; break;
                case -12: msg = "读卡器返回的数据包长度有误"; break;
                case -13: msg = "保留"; break;
                case -14: msg = "-ERR_CLOSED，通信资源已关闭"; break;
                case -15: msg = "保留"; break;
                case -16: msg = "ERR_LOWER，版本太低"; break;
                case -17: msg = "读卡器返回操作失败标识数据包，可用 API RDR_GetReaderLastReturnError 获取该失败的错误代码"; break;
                case -18: msg = "ERR_CHECKSUM，校验字节部分不正确，通信帧无效"; break;
                case -19: msg = "ERR_USED，通信资源已被占用"; break;
                case -20: msg = "保留"; break;
                case -21: msg = "Inventory 的停止触发器发生，举个例子：假设设定 1 秒为Inventory 的最大读卡时间，如果在 1 秒钟内还没读完所有的标签，读卡器会终止 Inventory，那么 API 会返回该错误告诉应用程序，可能还有标签没读完"; break;
                case -22: msg = "标签操作命令不支持"; break;
                case -23: msg = "传入 RDR_SetConfig 或 RDR_GetConfig 的配置项不支持"; break;
                case -24: msg = "保留"; break;
                case -25: msg = "TCP socket 错误，API 返回该错误表明 TCP 连接已断开"; break;
                case -26: msg = "应用层传入的缓冲区太小"; break;
                case -27: msg = "与读卡器返回的数据有误"; break;
                case -28: msg = "保留"; break;
                case -29: msg = "保留"; break;
                case -30: msg = "ERR_WSANOTCONN，没有建立连接"; break;
                case -31: msg = "ERR_WSAEWOULDBLOCK，需要阻塞并查验连接或则发送、接收状态"; break;
                case -32: msg = "ERR_WSAESHUTDOWN，以太网接口断开"; break;
                case -33: msg = "ERR_NOCONN，没有连接"; break;
                case -34: msg = "保留"; break;
                case -35: msg = "ERR_QUICKEXIT，快速退出 API 标识被置位"; break;
                case -36: msg = "ERR_ANTENNAPARAMETER，天线参数出错警告或者温度警告"; break;
                case -37: msg = "ERR_CFGBLOCKLOCK，读写器配置块已经上锁"; break;
                case -38: msg = "ERR_TRANSPORTRECERVE，透传数据到标签失败"; break;
                case -39: msg = "ERR_NOTONSHEFT，未上架"; break;
            }
            return msg;
        }
    }
}
