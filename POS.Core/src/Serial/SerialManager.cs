/*
 * Runs the two kinds of card reader in the background and raises CardOut with each card number as
 * a ten-digit, zero-padded string. RunD3 keeps a D3Serial for the configured port open and builds
 * a new one when the port setting changes. RunD8 keeps a DeCardD8 open and polls it, and both
 * readers' callbacks log the number before forwarding it.
 */
using NLog;
using POS.Common.Extensions;
using POS.Common.Threading;
using POS.Common.Write;
using POS.Data.Cache;
using POS.Data.Exceptions;
using POS.Data.Request;
using POS.Web.Contract;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace POS.Core.Serial
{
    /// <summary>
    /// 读卡器管理
    /// <para>D3 + D8读卡器的实现</para>
    /// </summary>
    public class SerialManager
    {
        /// <summary>
        /// 功放类读卡器
        /// <para> </para>
        /// </summary>
        static D3Serial D3S;

        public static event Action<string> CardOut;
        static MethodSingleton MethodSingleton { set; get; } = new MethodSingleton();

        /// <summary>
        /// 运行D3读卡器类
        /// D3 = 功放类读卡器
        /// </summary>
        public static void RunD3()
        {
            // When MethodSingleton reports RunD3 as running the call returns, and the loop below
            // keeps going only while it reports so.
            if (MethodSingleton.IsRuning(nameof(RunD3))) return;

            Task.Run(async () =>
            {
                while (MethodSingleton.IsRuning(nameof(RunD3)))
                {
                    try
                    {
                        // Each pass waits 3 seconds in the finally block, also after the continue
                        // below, so a changed port name gets a fresh reader on the next pass.
                        if (D3S == null)
                        {
                            D3S = new D3Serial(DataCache.ConfigCould.D3Serial);
                            D3S.CardCallBack += D3SP_CallBack;
                        }
                        else if(D3S.Serial.PortName != DataCache.ConfigCould.D3Serial)
                        {
                            LogManager.GetCurrentClassLogger().Info($"串口设置变更：{ D3S.Serial.PortName} -> {DataCache.ConfigCould.D3Serial}");
                            // The handler is removed before closing so the discarded reader cannot
                            // raise CardOut.
                            D3S.CardCallBack -= D3SP_CallBack;
                            D3S.Close();
                            D3S = null;
                            continue;
                        }

                        if (!D3S.IsOpen)
                        {
                            D3S.Open();
                        }

                        // D3State mirrors whether the port is open after each pass; an exception
                        // leaves it at its last value.
                        D3State = D3S.IsOpen;

                    }
                    catch (Exception ex)
                    {
                        WriteHelper.Error("D3串口", ex);
                    }
                    finally { await Task.Delay(3000); }
                }
            });
        }
        public static bool D3State { set; get; } = false;

        private static void D3SP_CallBack(string cardNo)
        {
            WriteHelper.Info("D3读卡器", cardNo);
            CardOut?.Invoke(cardNo);

        }

        /// <summary>
        /// 运行D8读卡器
        /// </summary>
        public static void RunD8()
        {
            if (MethodSingleton.IsRuning(nameof(RunD8))) return;
            Task.Factory.StartNew(() =>
            {
                // Unlike RunD3, this loop has no exit. While the reader is open, ReadBuffer is
                // called again at once, and while it stays closed each pass waits 3 seconds.
                while (true)
                {
                    try
                    {
                        if (D8 == null)
                        {
                            D8 = new DeCard.D8.DeCardD8();
                            D8.DataReceived += D8_DataReceived;
                        }
                        if (D8.IsOpen)
                        {
                            D8.ReadBuffer();
                        }
                        else
                        {
                            D8.Open();
                        }

                        if (!D8.IsOpen)
                        {
                            Task.Delay(3000).Wait();
                        }
                    }
                    catch (Exception )
                    {
                        // After any error the reader is closed and dropped, and a new one is built
                        // after 5 seconds.
                        D8?.Close();
                        D8 = null;
                        Task.Delay(5000).Wait();
                    }
                }
            });
        }

        private static DeCard.D8.DeCardD8 D8;

        private static void D8_DataReceived(object sender, byte[] data)
        {
            // The first four bytes are read in the machine's byte order; on a little-endian
            // machine 01 00 00 00 gives 1, sent as "0000000001".
            uint cardnoLong = BitConverter.ToUInt32(data, 0);
            var cardNo = cardnoLong.ToString().PadLeft(10, '0');
            WriteHelper.Info("D8读卡器", cardNo);
            CardOut?.Invoke(cardNo);
        }
    }
}
