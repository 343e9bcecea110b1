using POS.Common.Extensions;
using POS.Common.Write;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace POS.Core.Serial
{
    /// <summary>
    /// D3
    /// 功放类读卡器
    /// </summary>
    class D3Serial : SerialBase
    {

        /// <summary>
        /// This buffer is static, so every D3Serial instance shares it. It is filled on the serial
        /// event thread and drained by the polling loop, both under its lock.
        /// </summary>
        static System.Collections.Generic.List<byte> SerialBuffer { get; set; } = new System.Collections.Generic.List<byte>();

        /// <summary>
        /// Held while the polling loop sends and while Close closes the port, so a send never
        /// opens the port again after Close.
        /// </summary>
        private readonly object PortLock = new object();

        public D3Serial(string ComName) : base(ComName)
        {

        }
        public event Action<string> CardCallBack;

        public override void Open()
        {
            base.Open();
            ReadCard();
        }
        public override void Close()
        {
            lock (PortLock) base.Close();
        }
        public override void SP_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] data = Read();
            if (data.Length > 0)
            {
                lock (SerialBuffer) SerialBuffer.AddRange(data);
            }
        }

        private byte[] ReadBuffer()
        {
            lock (SerialBuffer)
            {
                var data = SerialBuffer.ToArray();
                SerialBuffer.Clear();
                return data;
            }
        }

        /// <summary>
        /// The bytes a frame's hex text names.
        /// </summary>
        private static byte[] Frame(string hex) => hex.Split(2).Select(h => Convert.ToByte(h, 16)).ToArray();

        /// <summary>
        /// Polls every 200 ms. It sends the detect frame until the reader reports a card, then
        /// sends the read frame; a card read is reported once, until the reader reports no card.
        /// The loop ends when the port is closed. A failed send or reply is logged and closes the
        /// port, which SerialManager.RunD3 opens again, starting a new loop.
        /// </summary>
        private void ReadCard()
        {

            Task.Run(async () =>
            {
                FindFlag ff = FindFlag.NotFound;
                while (IsOpen)
                {
                    lock (PortLock)
                    {
                        if (!IsOpen) break;
                        if (ff == FindFlag.FoundIt)
                        {
                            // Frames are sent as the bytes these hex strings name, and replies are
                            // compared as hex text.
                            Send(Frame("5507D10000000000D8"));
                        }
                        else
                        {
                            Send(Frame("5503D000D3"));
                        }
                    }

                    await Task.Delay(200);

                    #region [ 处理数据 ]
                    var readStr = ReadBuffer().ToHexString("");

                    if (readStr == "AAFF010001")
                    {
                        ff = FindFlag.NotFound;
                    }
                    else if (readStr == "AA0002040006")
                    {
                        ff = ff == FindFlag.Readed ? ff : FindFlag.FoundIt;
                    }
                    else if (readStr.Length == 16)
                    {
                        ff = FindFlag.Readed;
                        var cardData = readStr.Substring(6, 8).Split(2).ToList();

                        var cardList = new System.Collections.Generic.List<byte>();
                        foreach (var item in cardData)
                        {
                            var value = Convert.ToByte(item, 16);
                            cardList.Add(value);
                        }
                        string cardNo = BitConverter.ToUInt32(cardList.ToArray(), 0).ToString().PadLeft(10, '0');
                        CardCallBack?.Invoke(cardNo);
                    }
                    else
                    {
                        // Any unexpected reply, including an empty one, goes back to card
                        // detection.
                        ff = FindFlag.NotFound;
                    }
                    #endregion
                }

            }).ContinueWith(t =>
            {
                WriteHelper.Error("D3串口", t.Exception);
                Close();
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
