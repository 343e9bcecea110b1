using NLog;
using POS.Business;
using POS.Common.Threading;
using POS.Data.Request;
using POS.Web.Contract;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Core
{
    /// <summary>
    /// The program's background state: the OCC heartbeat, the upload of sales booked offline and
    /// the debug switch.
    /// </summary>
    public static class AppManager
    {
        private static readonly MethodSingleton Singleton = new MethodSingleton();

        /// <summary>
        /// Whether the last heartbeat reached OCC; payments go online only then.
        /// </summary>
        public static bool HasHeartbeat { get; private set; }

        public static bool IsDebug { get; private set; }

        /// <summary>
        /// The connection to OCC came or went: (has it, milliseconds of the heartbeat).
        /// </summary>
        public static event Action<bool, long> NetChanged;

        /// <summary>
        /// Each heartbeat: (answered, milliseconds, or -1 without an answer).
        /// </summary>
        public static event Action<bool, long> Heartbeat;

        /// <summary>
        /// True while offline sales are being uploaded.
        /// </summary>
        public static event Action<bool> UpdatingChanged;

        public static event Action<bool> DebugChanged;

        public static void SetDebug()
        {
            IsDebug = !IsDebug;
            DebugChanged?.Invoke(IsDebug);
        }

        /// <summary>
        /// One heartbeat now, in the background.
        /// </summary>
        public static void RunNetCheck()
        {
            Task.Run(() => CheckHeartbeat());
        }

        /// <summary>
        /// Starts the heartbeat every 5 s; later calls do nothing.
        /// </summary>
        public static void RunHeartbeat()
        {
            if (Singleton.IsRuning(nameof(RunHeartbeat))) return;
            MethodSingleton.RunWhile(() => CheckHeartbeat(), 5000, CancellationToken.None);
        }

        /// <summary>
        /// Starts the upload of offline sales every 30 s while OCC answers; later calls do nothing.
        /// </summary>
        public static void RunUpload()
        {
            if (Singleton.IsRuning(nameof(RunUpload))) return;
            MethodSingleton.RunWhile(() =>
            {
                if (HasHeartbeat) Upload();
            }, 30000, CancellationToken.None);
        }

        public static bool CheckHeartbeat()
        {
            var sw = Stopwatch.StartNew();
            bool ok = OccService.Heartbeat();
            long ms = ok ? sw.ElapsedMilliseconds : -1;
            Heartbeat?.Invoke(ok, ms);
            if (ok != HasHeartbeat)
            {
                HasHeartbeat = ok;
                NetChanged?.Invoke(ok, ms);
            }
            return ok;
        }

        /// <summary>
        /// Sends each order booked offline with its card and detail records, and marks the ones OCC
        /// took as sent. Gives the number sent.
        /// </summary>
        public static int Upload()
        {
            var orders = ConsumeDBM.GetConsumeOrderOff();
            if (orders.Count == 0) return 0;
            int sent = 0;
            UpdatingChanged?.Invoke(true);
            try
            {
                foreach (var order in orders)
                {
                    var inline = new ConsumeInline
                    {
                        card = ConsumeDBM.GetConsumeCard(order.COR_ID).Select(ConsumeCard.Parse).ToList(),
                        details = ConsumeDBM.GetConsumeDetail(order.COR_ID).Select(ConsumeDetail.Parse).ToList(),
                        order = new[] { ConsumeOrder.Parse(order) }.ToList()
                    };
                    if (OccService.ConsumeInline(inline))
                    {
                        ConsumeDBM.SetIsmStatus(order.COR_ID);
                        sent++;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
            finally
            {
                UpdatingChanged?.Invoke(false);
            }
            return sent;
        }
    }
}
