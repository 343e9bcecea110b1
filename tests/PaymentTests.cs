/*
 * Tests paying at the till. Each test orders dishes through OrderManager, then calls a PosBase
 * method by name the way a scan or card swipe arrives, and waits for PayManager's PayResult event.
 * Balance reads an account straight from the cloud server's JSON, so the tests see what the server
 * booked. The cases are online card pay, offline booking with later upload, a refused low balance
 * followed by the set-meal amount, and a scanned code charged on the server. Order, PayTheOrder
 * and Balance are internal so other test classes reuse them.
 */
using Newtonsoft.Json.Linq;
using POS.Business;
using POS.Core;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Data.Entity;
using POS.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace POS.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Orders 红烧肉 (12.00) and pays for it at the till.
        /// </summary>
        static PayResult PayAtTheTill(string method, string code)
        {
            Order("1001");
            return PayTheOrder(method, code);
        }

        /// <summary>
        /// Resets the pay state and the order, then adds each dish number from the catalogue. A
        /// repeated number adds that dish again.
        /// </summary>
        internal static void Order(params string[] dishes)
        {
            PayManager.SetPayState(PayState.Normal);
            OrderManager.Clear();
            foreach (var no in dishes)
                OrderManager.AddOrder(CommoditieService.GetCommodity(no, CommoditieSource.Click));
        }

        /// <summary>
        /// Sends what arrives to the till as the program does (a scanner's code, a card swipe or a
        /// payment); gives the payment's result.
        /// </summary>
        internal static PayResult PayTheOrder(string method, params object[] args)
        {
            // Sets Normal again right before calling, as an earlier payment can have left another
            // state.
            PayManager.SetPayState(PayState.Normal);
            var result = new TaskCompletionSource<PayResult>();
            // TrySetResult keeps only the first result, so later events are ignored.
            Func<PayResult, Task> onResult = r => { result.TrySetResult(r); return Task.CompletedTask; };
            PayManager.PayResult += onResult;
            try
            {
                // Builds a fresh PosBase for each payment and calls the method by name, e.g.
                // "OnQrCode" with the card code.
                ViewModels.Call(new PosBase(null), method, args);
                // Fails the test if no result comes within 15 s.
                Assert.True(result.Task.Wait(15000), "no PayResult");
                return result.Task.Result;
            }
            finally
            {
                PayManager.PayResult -= onResult;
            }
        }

        internal static double Balance(CloudServer.Server cloud, string accountId) =>
            (double)JArray.Parse(File.ReadAllText(Path.Combine(cloud.DataDir, "tf_member_account_record.json")))
                .Single(a => (string)a["ACCOUNT_ID"] == accountId)["BALANCE"];

        [Fact]
        public void ACardPaidOnlineIsDeductedOnTheServer()
        {
            using (var cloud = Stands.StartCloudAndSync())
            {
                // Card 1000000001 is paid online: 12 is taken, leaving A0012 at 50 − 12 = 38. The
                // card record has status "1" and nothing is queued offline.
                var result = PayAtTheTill("OnQrCode", "1000000001");

                Assert.True(result.State, result.Msg);
                Assert.True(result.IsOnline);
                Assert.Equal(12, result.PayMoney);
                Assert.Equal(50 - 12, Balance(cloud, "A0012"));
                Assert.Equal("1", ConsumeDBM.GetConsumeCard(result.COR_ID).Single().CCR_STATUS);
                Assert.Empty(ConsumeDBM.GetConsumeOrderOff());
            }
        }

        [Fact]
        public void WithoutTheServerACardIsBookedLocallyAndUploadedLater()
        {
            using (var cloud = Stands.StartCloudAndSync())
            {
                // With the server stopped, the heartbeat fails, so the next payment is booked
                // locally.
                cloud.Stop();
                Assert.False(AppManager.CheckHeartbeat());

                // A sale whose lines cannot be saved fails and leaves no card or order to upload.
                DbBaseManager.Execute("DROP TABLE tf_consume_details_record");
                Assert.False(PayAtTheTill("SerialManager_CardOut", "1000000001").State);
                Assert.Empty(ConsumeDBM.GetConsumeCard());
                Assert.Empty(ConsumeDBM.GetConsumeOrderOff());
                DBManager.CreateTable(typeof(POS.Data.DB.tf_consume_details_record));

                var result = PayAtTheTill("SerialManager_CardOut", "1000000001");

                Assert.True(result.State, result.Msg);
                Assert.False(result.IsOnline);
                // The offline sale is the one order waiting for upload.
                Assert.Equal(result.COR_ID, ConsumeDBM.GetConsumeOrderOff().Single().COR_ID);

                cloud.Start();
                // Upload reports the one order sent. The server then holds it and A0012 is at 38.
                Assert.Equal(1, AppManager.Upload());
                Assert.Empty(ConsumeDBM.GetConsumeOrderOff());
                Assert.Contains(result.COR_ID, File.ReadAllText(Path.Combine(cloud.DataDir, "received", "tf_consume_order_record.json")));
                Assert.Equal(50 - 12, Balance(cloud, "A0012"));
            }
        }

        [Fact]
        public void ABalanceTooLowIsRefusedAndTheNextCardIsChargedTheSetMealsAmount()
        {
            using (var cloud = Stands.StartCloudAndSync())
            {
                // The four dishes cost 21.5 as a set meal. Card 1000000002's account A0021 holds
                // 3, so it is refused and left unchanged.
                Order("1001", "1002", "1004", "1007");
                var poor = PayTheOrder("OnQrCode", "1000000002");
                Assert.False(poor.State);
                Assert.StartsWith("余额不足", poor.Msg);
                Assert.Equal(3, Balance(cloud, "A0021"));
                var result = PayTheOrder("OnQrCode", "1000000001");

                Assert.True(result.State, result.Msg);
                Assert.Equal(21.5, result.PayMoney);
                Assert.Equal(50 - 21.5, Balance(cloud, "A0012"));
            }
        }

        [Fact]
        public void AScannedWeChatCodeIsChargedOnTheServer()
        {
            using (var cloud = Stands.StartCloudAndSync())
            {
                // The 18-digit code is sent to the server's scan endpoint. The local card record
                // gets CCR_PAY_TYPE "2".
                var result = PayAtTheTill("OnQrCode", "134567890123456789");

                Assert.True(result.State, result.Msg);
                Assert.Equal(PayType.WeXin, result.PayMod);
                Assert.Contains("134567890123456789", File.ReadAllText(Path.Combine(cloud.DataDir, "received", "scan_pay.json")));
                Assert.Equal("2", ConsumeDBM.GetConsumeCard(result.COR_ID).Single().CCR_PAY_TYPE);
            }
        }
    }
}
