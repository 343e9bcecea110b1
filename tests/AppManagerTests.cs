using POS.Business;
using POS.Core;
using POS.Data.DB;
using POS.Data.Request;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace POS.Tests
{
    public class AppManagerTests
    {
        [Fact]
        public void TheHeartbeatFollowsTheServerAndNetChangedSaysSo()
        {
            using (var cloud = Stands.StartCloud())
            {
                var changes = new List<bool>();
                Action<bool, long> onNet = (hasNet, ms) => changes.Add(hasNet);
                AppManager.NetChanged += onNet;
                try
                {
                    Assert.True(AppManager.CheckHeartbeat());
                    Assert.True(AppManager.HasHeartbeat);

                    cloud.Stop();
                    Assert.False(AppManager.CheckHeartbeat());
                    Assert.False(AppManager.HasHeartbeat);

                    cloud.Start();
                    Assert.True(AppManager.CheckHeartbeat());
                }
                finally
                {
                    AppManager.NetChanged -= onNet;
                }
                Assert.Equal(new[] { false, true }, changes.GetRange(changes.Count - 2, 2));
            }
        }

        [Fact]
        public void UploadSendsTheSalesBookedOfflineAndMarksThemSent()
        {
            using (var cloud = Stands.StartCloud())
            {
                TestDb.Reset(typeof(tf_consume_card_record), typeof(tf_consume_order_record), typeof(tf_consume_details_record));
                var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                ConsumeDBM.AddConsumeCard(new ConsumeCard { CCR_ID = "CCR9", COR_ID = "COR9", CCR_MONEY = "5.00", CCR_PAY_TYPE = "1", MI_ID = "M001", MT_ID = "2", CREATETIME = now, CCR_STATUS = "1", ISM_STATUS = "0", CLIENT_CODE = "C001", STORE_CODE = "S001" });
                ConsumeDBM.AddConsumeOrder(new ConsumeOrder { COR_ID = "COR9", COR_MONERY = "5.00", COR_AMOUNT = "1", CREATETIME = now, UPDATETIME = now, MI_ID = "M001" });
                ConsumeDBM.AddConsumeDetails(new List<ConsumeDetail> { new ConsumeDetail { CDR_ID = "CDR9", COR_ID = "COR9", CDR_NO = "1004", CDR_NUMBER = "1", CDR_UNIT_PRICE = "5.00", CDR_MONEY = "5.00", CREATETIME = now } });

                Assert.Equal(1, AppManager.Upload());

                Assert.Empty(ConsumeDBM.GetConsumeOrderOff());
                Assert.Contains("COR9", File.ReadAllText(Path.Combine(cloud.DataDir, "received", "tf_consume_order_record.json")));
                Assert.Contains("CDR9", File.ReadAllText(Path.Combine(cloud.DataDir, "received", "tf_consume_details_record.json")));
                Assert.Equal(0, AppManager.Upload());
            }
        }
    }
}
