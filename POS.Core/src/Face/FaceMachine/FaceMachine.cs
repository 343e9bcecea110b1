/*
 * Links the POS to a face machine over two pairs of TCP connections: it listens on local heart and
 * data ports for connections the machine opens, and it opens its own client connections to the
 * machine's remote heart and data ports. Listener starts both accept loops and a heartbeat sender
 * that writes every 3 seconds; all of them check the shared TokenSource, which Dispose cancels.
 * Messages in both directions are UTF-8 JSON ended by EndStr, and TakeMessage splits them back out
 * of the incoming stream. Incoming payment messages are raised through PayCallback, and heartbeat
 * health through FaceIconChanged, with 1 after a successful heartbeat and 0 on failure or
 * disconnect.
 */
using NLog;
using POS.Common.Extensions;
using POS.Common.Write;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Core.Face.FaceMachine
{
    /// <summary>
    /// Owns the sockets and the token for one face machine; the constructor only stores the remote
    /// endpoint, and nothing is opened until Listener is called.
    /// </summary>
    public class FaceMachine : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 人脸机更改的事件
        /// </summary>
        public event Action<int, string> FaceIconChanged;
        #region SingleModel
        /// <summary>
        /// 终止符
        /// </summary>
        private string EndStr { get; } = "####";
        /// <summary>
        /// Local ports this POS listens on; Listener overwrites both defaults before the accept
        /// loops start.
        /// </summary>
        private int LocalHeartPort { get; set; } = 8898;
        private int LocalDataPort { get; set; } = 8891;
        /// <summary>
        /// 人脸机IP
        /// </summary>
        public string RemoteIP { get; set; }
        /// <summary>
        /// 人脸机心跳端口
        /// </summary>
        public int RemoteHeartPort { get; set; } = 8888;
        /// <summary>
        /// 人脸机数据端口
        /// </summary>
        public int RemoteDataPort { get; set; } = 8870;

        /// <summary>
        /// 心跳TCP
        /// </summary>
        private System.Net.Sockets.TcpClient HeartTcpClient { get; set; }
        /// <summary>
        /// 数据TCP
        /// </summary>
        private System.Net.Sockets.TcpClient DataTcpClient { get; set; }
        /// <summary>
        /// Kept as properties so Dispose can stop them, which makes the blocking AcceptTcpClient
        /// calls in the listener loops throw and return control to the loop condition.
        /// </summary>
        private System.Net.Sockets.TcpListener HeartTcpListener { get; set; }
        private System.Net.Sockets.TcpListener DataTcpListener { get; set; }
        #endregion

        #region function


        /// <summary>
        /// 人脸机
        /// </summary>
        /// <param name="ip">人脸机-IP</param>
        /// <param name="heartPort">人脸机心跳端口</param>
        /// <param name="dataPort">人脸机数据端口</param>
        public FaceMachine(string ip, int heartPort, int dataPort)
        {
            RemoteIP = ip;
            RemoteHeartPort = heartPort;
            RemoteDataPort = dataPort;
        }

        /// <summary>
        /// 通知人脸机-开启侦听
        /// </summary>
        /// <param name="heartPort"></param>
        /// <param name="dataPort"></param>
        public void Listener(int heartPort, int dataPort)
        {
            LocalHeartPort = heartPort;
            LocalDataPort = dataPort;
            Logger.Info($"人脸机-监听启动: RemoteIP={RemoteIP}, RemoteHeartPort={RemoteHeartPort}, RemoteDataPort={RemoteDataPort}");
            Logger.Info($"人脸机-监听启动: LocalHeartPort={heartPort}, LocalDataPort={dataPort}");

            // The token source must exist before the three calls below, because the one-argument
            // listener overloads read TokenSource and HeartSend receives it directly. None of the
            // three tasks is awaited, so Listener returns at once and startup errors only show up
            // in the logs.
            TokenSource = new CancellationTokenSource();
            Task heart = HeartListener(LocalHeartPort);
            Task data = DataListener(LocalDataPort);
            Task send = HeartSend(TokenSource);
        }

        #region heat
        private CancellationTokenSource TokenSource { get; set; }
        /// <summary>
        /// Binds the loop to whatever TokenSource holds at call time; Listener sets it just before
        /// calling.
        /// </summary>
        private Task HeartListener(int port)
        {
            return HeartListener(port, TokenSource);
        }
        /// <summary>
        /// Accepts heart connections on every local interface in a loop on its own task. Only the
        /// most recently accepted heart connection is kept open: a newer one closes the previous
        /// socket before its own HeartAccept reader starts.
        /// </summary>
        private Task HeartListener(int port,CancellationTokenSource tokenSource)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    HeartTcpListener = new TcpListener(IPAddress.Any, port);
                    HeartTcpListener.Start();
                    POS.Common.Write.WriteHelper.Info("人脸机", "心跳监听：" + HeartTcpListener.LocalEndpoint.ToString());
                    NLog.LogManager.GetCurrentClassLogger().Debug("人脸机 -> 心跳监听：" + HeartTcpListener.LocalEndpoint.ToString());
                    // Tracks the latest accepted heart connection so that the next accepted one
                    // can replace it.
                    System.Net.Sockets.TcpClient client = null;/*长连接Socket*/
                    while (!TokenSource.IsCancellationRequested)
                    {
                        try
                        {
                            System.Net.Sockets.TcpClient item = HeartTcpListener.AcceptTcpClient();
                            // A connection whose remote address does not match RemoteIP is closed
                            // and skipped, and the current heart client is left untouched.
                            if (!IsFaceMachine(item))
                            {
                                Logger.Warn($"人脸机-心跳: 拒绝非人脸机连接 {item.Client.RemoteEndPoint}");
                                SafeClose(item);
                                continue;
                            }
                            NLog.LogManager.GetCurrentClassLogger().Debug($"人脸机 -> 心跳：{item.Client.RemoteEndPoint} 已连接！");
                            // Closing the previous socket keeps at most one heart connection open.
                            if (client?.Connected == true)
                            {
                                client.Close();
                            }
                            client = item;
                            // HeartAccept's task is not awaited, so the loop goes straight back to
                            // AcceptTcpClient while the reader runs on its own task.
                            HeartAccept(item, tokenSource);
                        }
                        catch (Exception)
                        {
                            // Any accept failure, including the throw after Dispose stops the
                            // listener, reports the icon as abnormal; the loop then rechecks
                            // cancellation.
                            FaceIconChanged?.Invoke(0, "异常");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteHelper.Error("人脸机", ex);
                    NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                }
            }, tokenSource.Token);
        }
        /// <summary>
        /// Reads one heart connection until cancellation, a zero-byte read or an error. For every
        /// complete message that parses as FM_Res_Heart, it replies with a success JSON and reports
        /// the icon as normal.
        /// </summary>
        private Task HeartAccept(TcpClient client,CancellationTokenSource tokenSource)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Text after the last EndStr is kept until the rest of its message arrives.
                    string pending = "";
                    while (!TokenSource.IsCancellationRequested && client.Connected)
                    {
                        // The buffer is sized to the socket's receive buffer, and only the first
                        // bytesRead bytes are decoded.
                        byte[] recBytes = new byte[client.ReceiveBufferSize];
                        System.Net.Sockets.NetworkStream netstream = client.GetStream();
                        int bytesRead = netstream.Read(recBytes, 0, recBytes.Length);
                        // A zero-byte read means the machine closed its side of the connection.
                        if (bytesRead <= 0) break;
                        string reqData = Encoding.UTF8.GetString(recBytes.Take(bytesRead).ToArray());
                        Logger.Info("人脸机-心跳 ↓ " + reqData);
                        pending += reqData;
                        // Example: pending "{a}####{b" yields "{a}" on the first pass and keeps
                        // "{b" until its EndStr arrives in a later read.
                        while (TakeMessage(ref pending, out reqData))
                        {
                            var heart = reqData.FromJson<FM_Res_Heart>();
                            // The beartbeta value is not inspected; only a non-null parse result
                            // matters.
                            if (heart != null)
                            {
                                // The reply is framed with EndStr, like every other message
                                // written by this class.
                                string json  = "{\"code\":\"0000\",\"message\":\"success\"}" + EndStr;
                                byte[] send = System.Text.Encoding.UTF8.GetBytes(json);
                                netstream.Write(send, 0, send.Length);
                                FaceIconChanged?.Invoke(1, "正常");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                }
                finally
                {
                    // The endpoint is read before Close, which would make reading it throw.
                    NLog.LogManager.GetCurrentClassLogger().Debug($"人脸机 -> 心跳：{client.Client.RemoteEndPoint} 已断开！");
                    // Runs however the reader ends, so any exit closes the socket and reports the
                    // heartbeat as lost with code 0.
                    client.Close();
                    FaceIconChanged?.Invoke(0, "");
                }
            }, tokenSource.Token);

        }
        #endregion

        #region data

        public event Action<FM_Res_Pay> PayCallback;

        /// <summary>
        /// 人脸机-数据监听
        /// </summary>
        /// <param name="port">人脸机-数据端口</param>
        private Task DataListener(int port)
        {
            return DataListener(port, TokenSource);
        }
        /// <summary>
        /// Accepts data connections from the face machine. Unlike the heart side, each accepted
        /// connection gets its own DataAccept reader, and earlier connections stay open.
        /// </summary>
        private Task DataListener(int port,CancellationTokenSource tokenSource)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DataTcpListener = new TcpListener(IPAddress.Any, port);
                    DataTcpListener.Start();
                    WriteHelper.Info("人脸机", "数据监听：" + DataTcpListener.LocalEndpoint.ToString());
                    NLog.LogManager.GetCurrentClassLogger().Debug("人脸机 -> 数据监听：" + DataTcpListener.LocalEndpoint.ToString());
                    while (!tokenSource.IsCancellationRequested)
                    {/*每一个新到来的请求就在线程池加入一个Socket*/
                        try
                        {
                            System.Net.Sockets.TcpClient item = DataTcpListener.AcceptTcpClient();
                            if (!IsFaceMachine(item))
                            {
                                Logger.Warn($"人脸机-数据: 拒绝非人脸机连接 {item.Client.RemoteEndPoint}");
                                SafeClose(item);
                                continue;
                            }
                            NLog.LogManager.GetCurrentClassLogger().Debug($"人脸机 -> 数据：{item.Client.RemoteEndPoint} 已连接！");
                            DataAccept(item, tokenSource);
                        }
                        catch (Exception ex)
                        {
                            NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteHelper.Error("人脸机", ex);
                    NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                }
                finally
                {
                    // Stopping the listener in finally frees the local data port once the accept
                    // loop exits.
                    DataTcpListener.Stop();
                }
            }, tokenSource.Token);

        }
        /// <summary>
        /// Reads payment messages from one data connection and raises PayCallback for each complete
        /// message that TryFromJson accepts as FM_Res_Pay. Handlers run on this reader's task, not
        /// on a UI thread.
        /// </summary>
        private Task DataAccept(TcpClient client,CancellationTokenSource tokenSource)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    string pending = "";
                    while (!tokenSource.IsCancellationRequested && client.Connected)
                    {
                        byte[] recBytes = new byte[client.ReceiveBufferSize];
                        System.Net.Sockets.NetworkStream netstream = client.GetStream();
                        int bytesRead = netstream.Read(recBytes, 0, recBytes.Length);
                        string reqData = Encoding.UTF8.GetString(recBytes.Take(bytesRead).ToArray());
                        Logger.Info("人脸机-数据 ↓ " + reqData);
                        // Besides the zero-byte read noted on the next line, a chunk that contains
                        // only whitespace also ends the reader, and any partial message still in
                        // pending is dropped.
                        if (String.IsNullOrWhiteSpace(reqData))
                            break;   // 客户端断开连接时，bytesRead<=0
                        pending += reqData;
                        // Several messages arriving in one read are raised one by one in order,
                        // and text after the last EndStr waits in pending.
                        while (TakeMessage(ref pending, out reqData))
                        {
                            if (reqData.TryFromJson(out FM_Res_Pay pay))
                            {
                                Logger.Info($"人脸机-收到支付结果: person_no={pay?.person_no}");
                                PayCallback?.Invoke(pay);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("人脸机-数据监听Accept异常: " + ex.GetType().Name + ": " + ex.Message);
                    NLog.LogManager.GetCurrentClassLogger().Error(ex.ToString());
                }
                finally
                {
                    // The connection is closed on every exit path, including exceptions thrown by
                    // PayCallback handlers.
                    client.Close();
                    Logger.Info("人脸机-数据: TCP断开");
                }
            }, tokenSource.Token);
        }
        #endregion

        #region send
        /// <summary>
        /// Every 3 seconds sends {"beartbeta": 1} plus EndStr to the machine's heart port,
        /// reconnecting whenever the client is missing or disconnected. StartNew with an async
        /// lambda returns a Task&lt;Task&gt;, and Unwrap makes the returned task follow the whole
        /// loop rather than end at the lambda's first await.
        /// </summary>
        private Task HeartSend(CancellationTokenSource tokenSource)
        {
            return Task.Factory.StartNew(async () =>
            {
                Logger.Info($"人脸机-心跳发送启动: RemoteIP={RemoteIP}, RemoteHeartPort={RemoteHeartPort}");

                while (!tokenSource.IsCancellationRequested)
                {
                    try
                    {
                        // A new TcpClient is created on the first pass and after every failure,
                        // because the catch block sets HeartTcpClient to null.
                        if (HeartTcpClient?.Connected != true)
                        {
                            // 人脸机-连接Server
                            HeartTcpClient = new TcpClient(RemoteIP, RemoteHeartPort);
                            Logger.Info($"人脸机-心跳发送: 新建TcpClient → {RemoteIP}:{RemoteHeartPort}");
                        }

                        string sendStr = "{\"beartbeta\": 1}" + EndStr;
                        byte[] send = Encoding.UTF8.GetBytes(sendStr);
                        LogManager.GetCurrentClassLogger().Debug("人脸机 -> 心跳 ↑ " + sendStr);
                        HeartTcpClient.GetStream().Write(send, 0, send.Length);
                        // A successful write reports the icon as normal even when no heart
                        // connection has been accepted on the local port.
                        FaceIconChanged?.Invoke(1, "正常");
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"人脸机-心跳发送异常: RemoteIP={RemoteIP}, RemoteHeartPort={RemoteHeartPort}, {ex.GetType().Name}: {ex.Message}");
                        // Dropping the broken client makes the next pass reconnect instead of
                        // writing to a dead stream.
                        SafeClose(HeartTcpClient);
                        HeartTcpClient = null;
                    }
                    finally
                    {
                        // The delay sits in finally, so failed connects are also retried at the
                        // 3-second pace rather than in a tight loop.
                        await Task.Delay(3000);
                    }
                }
                // Reached only after cancellation, and it leaves the icon at 0.
                FaceIconChanged?.Invoke(0, "");
            }, tokenSource.Token).Unwrap();
        }

        #region 发送：数据发送（Data）

        /// <summary>
        /// 通知人脸机-开启人脸识别机
        /// </summary>
        /// <param name="count"></param>
        /// <param name="amount"></param>
        public Task OpenFace(int count, int amount)
        {
            // The returned task completes once the write succeeds or both attempts fail. Failures
            // are logged by DataSend and are not passed back to the caller.
            return DataSend(new FM_Req_OpenFace()
            {
                method = "open/face",
                count = count,
                amount = amount
            });
        }

        /// <summary>
        /// 发送-业务：数据发送（Data）
        /// </summary>
        /// <returns></returns>
        public Task PaySuccess(FM_Req_Data data)
        {
            return DataSend(FM_Req.GetResultSuccess("支付成功", data));
        }

        public Task PayFail(string msg)
        {
            // Sends failure code "0001" with a data block of type "1" and amount 0.
            return DataSend(new FM_Req("0001", msg, new FM_Req_Data()
            {
                type = "1",
                amount = 0
            }));
        }

        public Task PayCancel()
        {
            // Sends cancel code "0002" with an empty message and null data.
            return DataSend(new FM_Req("0002"));
        }

        /// <summary>
        /// Serializes dto, appends EndStr and writes it on the outgoing data client, with at most
        /// two attempts. A failed attempt closes DataTcpClient and sets it to null, so the second
        /// attempt opens a fresh connection to RemoteIP:RemoteDataPort. Errors inside the retry
        /// loop are logged, not thrown, so the task ends normally either way.
        /// </summary>
        public Task DataSend<T>(T dto) where T : new()
        {
            return Task.Run(() =>
            {
                string json = dto.ToJson() + EndStr;

                byte[] request_content = Encoding.UTF8.GetBytes(json);
                for (int i = 1; i <= 2; i++)
                {
                    try  
                    {
                        if (DataTcpClient?.Connected != true)
                        {
                            // 人脸机-连接人脸机数据Client
                            SafeClose(DataTcpClient);
                            DataTcpClient = new System.Net.Sockets.TcpClient(RemoteIP, RemoteDataPort);
                            Logger.Info($"人脸机-数据发送: 新建TcpClient → {RemoteIP}:{RemoteDataPort}");
                        }
                        var netStream = DataTcpClient.GetStream();
                        netStream.Write(request_content, 0, request_content.Length);
                        Logger.Info("人脸机-数据 ↑ " + json);
                        // Returning here skips the second attempt once a write succeeds.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"人脸机-数据发送异常(尝试{i}/2): RemoteIP={RemoteIP}, RemoteDataPort={RemoteDataPort}, {ex.GetType().Name}: {ex.Message}");
                        SafeClose(DataTcpClient);
                        DataTcpClient = null;
                        // Both attempts log a one-line summary, and only the last one also logs
                        // the full exception.
                        if (i >= 2)
                        {
                            LogManager.GetCurrentClassLogger().Error(ex.ToString());
                        }
                    }
                }
            });
        }
        #endregion

        public void Dispose()
        {
            // Cancelling first lets every loop see cancellation. Closing both clients and stopping
            // both listeners then unblocks any pending accepts, and the token source is disposed
            // last.
            TokenSource?.Cancel();
            SafeClose(DataTcpClient);
            SafeClose(HeartTcpClient);
            DataTcpListener?.Stop();
            HeartTcpListener?.Stop();
            TokenSource?.Dispose();
        }

        /// <summary>
        /// Takes the first whole message, without its EndStr, off the front of pending; false
        /// while no EndStr has arrived.
        /// </summary>
        private bool TakeMessage(ref string pending, out string message)
        {
            // Example: with pending "A####B", end is 1, message becomes "A", pending becomes "B"
            // and the method returns true. A second call finds no EndStr, sets message to null and
            // leaves pending unchanged.
            int end = pending.IndexOf(EndStr);
            message = end < 0 ? null : pending.Substring(0, end);
            if (end >= 0) pending = pending.Substring(end + EndStr.Length);
            return end >= 0;
        }

        private static void SafeClose(TcpClient client)
        {
            // Accepts null, and any exception thrown by Close is ignored.
            try { client?.Close(); }
            catch { }
        }

        private bool IsFaceMachine(TcpClient client)
        {
            try
            {
                var remote = (client?.Client?.RemoteEndPoint as IPEndPoint)?.Address;
                if (remote == null || string.IsNullOrWhiteSpace(RemoteIP)) return false;
                if (remote.IsIPv4MappedToIPv6) remote = remote.MapToIPv4();
                IPAddress[] addresses = IPAddress.TryParse(RemoteIP, out var ip)
                    ? new[] { ip }
                    : Dns.GetHostAddresses(RemoteIP);
                return addresses.Any(a => (a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).Equals(remote));
            }
            catch (Exception ex)
            {
                Logger.Warn($"人脸机-连接校验异常: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }
        #endregion
        #endregion
    }
}
