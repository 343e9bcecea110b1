/*
 * Connects the checkout flow to the optional face-payment machine. Initiate creates the machine
 * only when the cloud config switch is 1, listens on the configured local ports and forwards its
 * icon changes to a static event. A person number coming back from the machine is paid through Pay
 * as a face-machine payment, and PayManager_PayResult reports success or failure back to the
 * machine. Refresh and Dispose cancel any payment the machine still holds. Every use of FM
 * tolerates null, so all of this is skipped when the switch is off.
 */
using NLog;
using POS.Common.Extensions;
using POS.Common.Speech;
using POS.Core.Face.FaceMachine;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Core.Pay.Fenvitia;
using POS.Core.Serial;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Message;
using System;
using System.Threading.Tasks;

namespace POS.ViewModels
{
    public class UserPos : PosBase
    {
        private readonly static NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        public UserPos(Prism.Events.IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
        /// <summary>
        /// Static, so subscribers get icon changes from whichever instance currently owns a machine
        /// without holding a reference to it.
        /// </summary>
        public static event Action<int, string> FaceIconChanged;
        internal Core.Face.FaceMachine.FaceMachine FM { get; set; }
        #region
        internal override void PrePay()
        {
            base.PrePay();
            var list = OrderManager.GetCommoditie();
            // The logged amount is taken from the order manager's items in cents, for example
            // 12.50 becomes 1250. The machine itself is given OrderCount and OrderTotal, converted
            // to cents the same way.
            int amount = Convert.ToInt32(OrderManager.GetMoney(list) * 100);
            Logger.Info($"人脸机-发起支付: amount={amount}分, count={list.Count}");
            FM?.OpenFace(OrderCount, (int)(OrderTotal * 100));
        }
        #endregion
        #region 生命周期
        internal override void Initiate()
        {
            base.Initiate();
            if (DataCache.ConfigCould.FM_Switch == 1)
            {
                FM = new Core.Face.FaceMachine.FaceMachine(DataCache.ConfigCould.FM_Remote_IP, DataCache.ConfigCould.FM_Remote_Heart_Port, DataCache.ConfigCould.FM_Remote_Data_Port);
                FM.Listener(DataCache.ConfigCould.FM_Local_Heart_Port, DataCache.ConfigCould.FM_Local_Data_Port);
                FM.PayCallback += FM_PayCallback;
                FM.FaceIconChanged += (s, e) =>
                {
                    FaceIconChanged?.Invoke(s, e);
                };
            }
            else
            {
                FM = null;
            }
            // Runs after FM is set, so the refresh also cancels any payment left pending on a
            // newly created machine.
            ExecuteRefreshCommand();
        }
        private void FM_PayCallback(FM_Res_Pay obj)
        {
            try
            {
                Logger.Info($"人脸机-支付回调: person_no={obj?.person_no}");
                // A null callback object throws here and is only logged, the same as any failure
                // inside Pay.
                Pay(new FenvitiaFaceMachinePay(obj.person_no), null);
            }
            catch (Exception e)
            {
                Logger.Error($"人脸机-支付回调异常: {e.GetType().Name}: {e.Message}");
            }
        }
        internal override void ExecuteRefreshCommand()
        {
            base.ExecuteRefreshCommand();
            FM?.PayCancel();
        }
        internal override async Task PayManager_PayResult(PayResult result)
        {
            await base.PayManager_PayResult(result);
            if (result?.State ?? false)
            {
                // A PayMoney of 12.50 becomes 1250 cents and is sent as both amount and
                // cash_money.
                int amount = (int)result.PayMoney.MultiplyDecimal(100);
                // A missing member or an unparsable balance leaves balance at 0, so the machine is
                // sent a zero balance.
                double.TryParse(result.FenvitiaMember?.BALANCE ?? "0", out double balance);
                FM_Req_Data data = new FM_Req_Data()
                {
                    type = ((int)result.PayMod).ToString(),
                    amount = amount,
                    balance = (int)balance.MultiplyDecimal(100),
                    cash_money = amount,
                    user_name = "",
                };
                FM?.PaySuccess(data);
            }
            else
            {
                FM?.PayFail(result?.Msg);
            }
        }
        public override async void Dispose()
        {
            base.Dispose();
            FixedPrice = 0;
            SpeakHelper.Stop();
            if (FM == null)
            {
                return;
            }
            // Because of the await, unsubscribing and disposing run after Dispose has already
            // returned to its caller.
            await FM?.PayCancel();
            FM.PayCallback -= FM_PayCallback;
            FM?.Dispose();
        }
        #endregion
    }
}
