/*
 * Starts payments off the caller's thread and turns their results into a shared, static payment
 * state. Pay subscribes the state handler to the payment's result event, then runs the payment on
 * a task. The handler sets Success or Fail and fans the result out to the PayResult listeners.
 * State changes are raised only when the value actually changes.
 */
using NLog;
using POS.Common.Extensions;
using POS.Data.Request;
using POS.Web.Contract;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace POS.Core.Pay
{
    public class PayManager
    {
        public static event Action<PayState> PayStateChanged;
        public static event Func<PayResult, Task> PayResult;

        public static PayState PayState { get; private set; }

        /// <summary>
        /// The returned task finishes when the payment's Pay returns. Null arguments or an empty
        /// basket end it silently, with no state change and no result.
        /// </summary>
        public static Task Pay(IPay Pay, PayArgs args)
        {
            return
                Task.Factory.StartNew(() =>
                {
                    if (Pay == null || args == null) return;
                    if (args.Commodities.Count == 0) return;
                    PayStateChangedInvoke(PayState.Paying);
                    PayStateChangedInvoke(PayState.Paying);
                    // Subscribed before Pay runs, because every payment type shown raises its
                    // result inside Pay.
                    Pay.PayResult += Pay_PayResult;
                    Pay?.Pay(args);
                });
        }

        private static void Pay_PayResult(PayResult result)
        {
            if (result.State)
            {
                PayStateChangedInvoke(PayState.Success);
            }
            else
            {
                PayStateChangedInvoke(PayState.Fail);
            }
            LogManager.GetCurrentClassLogger().Info("支付结果：" + result.ToJson());
            // Each listener runs on its own task, and the WhenAll is not awaited, so this returns
            // without waiting for them; a listener's failure is logged.
            if (PayResult == null) return;
            var taskes = PayResult.GetInvocationList().Cast<Func<PayResult, Task>>().Select(h => Task.Run(() => h(result)));
            Task.WhenAll(taskes).ContinueWith(t => LogManager.GetCurrentClassLogger().Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Lets outside code set the state, for example back to idle, through the same change
        /// guard.
        /// </summary>
        public static void SetPayState(PayState payState)
        {
            PayStateChangedInvoke(payState);
        }

        private static void PayStateChangedInvoke(PayState payState)
        {
            // Setting the current state again raises nothing, e.g. Paying twice gives one event.
            if (PayState == payState) return;
            PayState = payState;
            PayStateChanged?.Invoke(PayState);
        }

        /// <summary>
        /// Exceptions from the upload surface through the returned task instead of being caught.
        /// </summary>
        public static Task<bool> UploadImg(OrderUploadimg dto)
        {
            return Task.Factory.StartNew(() =>
            {
                return OccService.UplodaImg(dto);
            });
        }

        /// <summary>
        /// 异步上传图片（推荐使用，不阻塞主线程）
        /// </summary>
        public static async Task<bool> UploadImgAsync(OrderUploadimg dto)
        {
            // Unlike UploadImg, failures are logged and turned into false, so callers never see an
            // exception.
            var logger = LogManager.GetCurrentClassLogger();
            try
            {
                logger.Info($"UploadImgAsync-开始: orderId={dto.orderId}, photoType={dto.photoType}, base64Len={dto.baseImg?.Length ?? 0}");
                var result = await Task.Run(() => OccService.UplodaImg(dto));
                logger.Info($"UploadImgAsync-完成: orderId={dto.orderId}, result={result}");
                return result;
            }
            catch (Exception ex)
            {
                logger.Error($"UploadImgAsync-异常: orderId={dto.orderId}, {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }
    }
}
