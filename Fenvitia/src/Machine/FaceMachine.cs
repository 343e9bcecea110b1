/*
 * Links the checkout to the face terminal over TCP by listening on port 8898 for heartbeat
 * connections and on port 8890 for data connections, with each accepted connection read in its own
 * Accept loop. Only data-port clients are recorded in DicTcpClient, so SendToMachine broadcasts to
 * those and never to heartbeat connections. Every message in either direction is UTF-8 text ending
 * with EndStr. Each incoming message is acknowledged, raised raw through FaceResult, then routed
 * by its method field to Heart or PayFace. Init must run before anything can arrive or be sent,
 * and lockobj serializes the client table and all stream writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using POS.Common.Extensions;
using POS.Common.Write;

namespace Fenvitia.Machine
{
    public class FaceMachine
    {
        private FaceMachine()
        {
        }

        static FaceMachine _Instance;

        public static FaceMachine Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new FaceMachine();
                }

                return _Instance;
            }
        }

        string EndStr { get; } = "####";
        /// <summary>
        /// Keys are the open data connections, and each value is the time the connection was
        /// accepted.
        /// </summary>
        Dictionary<TcpClient,DateTime> DicTcpClient { get; set; } = new Dictionary<TcpClient,DateTime>();

        /// <summary>
        /// Static, so every instance shares it; it guards DicTcpClient and each stream write, so an
        /// ack and a broadcast never interleave their bytes on one socket.
        /// </summary>
        static object lockobj = new object();

        /// <summary>
        /// 接收到人脸机的数据
        /// </summary>
        public event Action<string> FaceResult;

        /// <summary>
        /// 心跳监听器
        /// </summary>
        TcpListener HeartListener { get; set; }
        /// <summary>
        /// 数据监听器
        /// </summary>
        TcpListener DataListener { get; set; }

        /// <summary>
        /// 心跳或数据
        /// </summary>
        public event Action<int,string> FaceIconChanged;

        public event Action<object,HeartRes> Heart;
        public event Action<object,PayFaceRes> PayFace;

        /// <summary>
        /// Each init returns early when its listener already exists, so repeating Init does not
        /// bind twice; a bind failure resets the listener to null, so the next Init tries again.
        /// </summary>
        public void Init()
        {
            HeartListenerInit();
            DataListenerInit();
        }

        /// <summary>
        /// 担保人脸信息
        /// </summary>
        /// <param name="amount">金额，单位为分</param>
        /// <param name="count">当前次数</param>
        public Task OpenFace(int amount, int count)
        {
            // The returned task ends after the broadcast; write errors are logged per client and
            // never fault it.
            return Task.Run(() =>
            {
                OpenFaceReq req = new OpenFaceReq()
                {
                    amount = amount,
                    count = count
                };
                SendToMachine(req);
            });
        }
        /// <summary>
        /// 通知人脸机已经支付成功
        /// </summary>
        /// <returns></returns>
        public Task PaySuccess(int amount,int balance,string type="4")
        {
            return Task.Run(() =>
            {
                // Code 0000 marks success, and amount and balance are passed on unchanged.
                PayResultReq res = new PayResultReq()
                {
                    code = "0000",
                    message = "支付成功",
                    data = new PayResultDataReq()
                    {
                        type = type,
                        amount = amount,
                        balance = balance,
                    }
                };
                SendToMachine(res);
            });
        }
        /// <summary>
        /// 支付失败
        /// </summary>
        /// <param name="msg">失败描述</param>
        /// <returns></returns>
        public Task PayFail(string msg,string type="4")
        {
            return Task.Run(() =>
            {
                // Code 9999 marks failure, with amount 0 and no balance set.
                PayResultReq res = new PayResultReq()
                {
                    code = "9999",
                    message = msg,
                    data = new PayResultDataReq()
                    {
                        type = type,
                        amount = 0
                    }
                };
                SendToMachine(res);
            });
        }

        /// <summary>
        /// 向人脸机发送数据
        /// </summary>
        /// <param name="req"></param>
        public void SendToMachine(ReqBase req)
        {
            SendToMachine(req.ToJson());
        }
        /// <summary>
        /// 向人脸机发送数据
        /// </summary>
        /// <param name="json"></param>
        public void SendToMachine(string json)
        {
            lock (lockobj)
            {
                // For example, {"a":1} goes out as the UTF-8 bytes of {"a":1}####.
                string sendstr = json + EndStr;
                byte[] sendbyte = Encoding.UTF8.GetBytes(sendstr);
                // Disconnected clients are skipped here but stay in the table until Accept removes
                // them; a write error on one client is logged and the loop goes on to the next.
                foreach (TcpClient client in DicTcpClient.Keys)
                {
                    try
                    {
                        if (client.Connected)
                        {
                            client.GetStream().Write(sendbyte, 0, sendbyte.Length);
                            WriteHelper.Info("人脸机（发送数据）", sendstr);
                        }
                    }
                    catch (Exception ex)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(ex);
                    }
                }
            }
        }
        void HeartListenerInit()
        {
            try
            {
                if (HeartListener != null)
                {
                    return;
                }

                HeartListener = new TcpListener(IPAddress.Any, 8898);
                HeartListener.Start();
                // Heartbeat clients go straight to Accept without being entered in DicTcpClient,
                // so broadcasts never reach them.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        TcpClient client = HeartListener.AcceptTcpClient();
                        Accept(client);
                    }
                });
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error($"监听[{HeartListener?.LocalEndpoint}]失败：{ex.Message}");
                HeartListener = null;
            }
        }
        void DataListenerInit()
        {
            try
            {
                if (DataListener != null)
                {
                    return;
                }

                DataListener = new TcpListener(IPAddress.Any, 8890);
                DataListener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        TcpClient client = DataListener.AcceptTcpClient();
                        lock (lockobj)
                        {
                            // TcpClient keys compare by reference, so each newly accepted client
                            // takes the Add branch.
                            if (DicTcpClient.ContainsKey(client))
                            {
                                DicTcpClient[client] = DateTime.Now;
                            }
                            else
                            {
                                DicTcpClient.Add(client, DateTime.Now);
                            }
                        }
                        Accept(client);
                    }
                });
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error($"监听[{DataListener?.LocalEndpoint}]失败：{ex.Message}");
                DataListener = null;
            }
        }
        /// <summary>
        /// Runs the same accept-and-register loop as the data listener for whichever listener is
        /// passed in; the loop has no exit.
        /// </summary>
        Task Start(TcpListener listener)
        {
            return Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (lockobj)
                    {
                        if (DicTcpClient.ContainsKey(client))
                        {
                            DicTcpClient[client] = DateTime.Now;
                        }
                        else
                        {
                            DicTcpClient.Add(client, DateTime.Now);
                        }
                    }
                    Accept(client);
                }
            });
        }
        Task Accept(TcpClient client)
        {
            return Task.Run(() =>
            {
                // Text is kept across reads until its terminator arrives; each whole message is handled on its own.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                string received = "";
                while (true)
                {
                    try
                    {
                        NetworkStream netstream = client.GetStream();
                        byte[] resultBuffer = new byte[4096];
                        // A read happens only when no whole message is buffered, so several
                        // messages that arrive in one read are handled one per pass before the
                        // next read.
                        if (received.IndexOf(EndStr) < 0)
                        {
                            // A read of 0 bytes means the peer closed the connection; it is raised
                            // as IOException so the catch below removes and closes the client.
                            int iRead = netstream.Read(resultBuffer, 0, resultBuffer.Length);
                            if (iRead == 0)
                            {
                                throw new IOException("人脸机已断开连接");
                            }
                            // The decoder keeps a multi-byte sequence split across two reads, so a
                            // character cut between reads still decodes whole.
                            char[] chars = new char[decoder.GetCharCount(resultBuffer, 0, iRead)];
                            received += new string(chars, 0, decoder.GetChars(resultBuffer, 0, iRead, chars, 0));
                            continue;
                        }
                        // For example, {"method":"heart"}####{"me gives resultStr
                        // {"method":"heart"} and leaves {"me buffered.
                        string resultStr = received.Substring(0, received.IndexOf(EndStr));
                        received = received.Substring(resultStr.Length + EndStr.Length);
                        WriteHelper.Info("人脸机（收到数据）", resultStr);
                        FaceIconChanged?.Invoke(1, "正常");
                        // Every whole message is acknowledged before it is parsed, unknown or
                        // unparseable ones included.
                        byte[] ack = Encoding.UTF8.GetBytes("{\"code\":\"0000\",\"message\":\"\"}" + EndStr);
                        lock (lockobj)
                        {
                            netstream.Write(ack, 0, ack.Length);
                        }

                        FaceResult?.Invoke(resultStr);
                        ReqBase BaseReq = resultStr.FromJson<ReqBase>();
                        // Only heart and pay/face reach a typed event; any other method is traced
                        // and dropped.
                        switch (BaseReq.method)
                        {
                            case "heart":
                                Heart?.Invoke(this, resultStr.FromJson<HeartRes>());
                                break;
                            case "pay/face":
                                PayFace?.Invoke(this, resultStr.FromJson<PayFaceRes>());
                                break;
                            default:
                                NLog.LogManager.GetCurrentClassLogger().Trace("人脸机未处理数据：" + resultStr);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(ex);
                        // A failed or closed connection ends the loop, heartbeat or data; a message that fails to parse does not.
                        if (ex is IOException || !client.Connected)
                        {
                            lock (lockobj)
                            {
                                DicTcpClient.Remove(client);
                            }
                            client.Close();
                            FaceIconChanged?.Invoke(0, "异常");
                            return;
                        }
                    }
                }
            });
        }
    }
}
