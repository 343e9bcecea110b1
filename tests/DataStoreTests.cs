using POS.Business;
using POS.Business.DBContext;
using POS.Data.DB;
using POS.Data.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace POS.Tests
{
    public class DataStoreTests
    {
        [Fact]
        public void ConsumeRecordsAreBookedReadBackAndMarkedSent()
        {
            TestDb.Reset(typeof(tf_consume_card_record), typeof(tf_consume_order_record), typeof(tf_consume_details_record));
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            ConsumeDBM.AddConsumeCard(new ConsumeCard { CCR_ID = "CCR1", COR_ID = "COR1", CCR_MONEY = "12.5", CCR_PAY_TYPE = "1", MI_ID = "M001", IC_ID = "0000000001", CREATETIME = now, CCR_STATUS = "1", ISM_STATUS = "0" });
            ConsumeDBM.AddConsumeOrder(new ConsumeOrder { COR_ID = "COR1", COR_MONERY = "12.5", COR_AMOUNT = "12.5", CREATETIME = now, UPDATETIME = now, MI_ID = "M001", IS_MEMBER = "1", CHIP_ID = "" });
            ConsumeDBM.AddConsumeDetails(new List<ConsumeDetail>
            {
                new ConsumeDetail { CDR_ID = "CDR1", COR_ID = "COR1", CDR_NO = "CI001", CDR_NUMBER = "1", CDR_UNIT_PRICE = "10", CDR_MONEY = "10", CREATETIME = now, TEPS_ID = "T1" },
                new ConsumeDetail { CDR_ID = "CDR2", COR_ID = "COR1", CDR_NO = "CI002", CDR_NUMBER = "1", CDR_UNIT_PRICE = "2.5", CDR_MONEY = "2.5", CREATETIME = now },
            });

            var card = Assert.Single(ConsumeDBM.GetConsumeCard("COR1"));
            Assert.Equal(12.5m, card.CCR_MONEY);
            Assert.Equal("M001", card.MI_ID);
            Assert.Equal(12.5m, Assert.Single(ConsumeDBM.GetConsumeOrder("COR1")).COR_MONERY);
            Assert.Equal(new[] { "CI001", "CI002" }, ConsumeDBM.GetConsumeDetail("COR1").Select(d => d.CDR_NO).OrderBy(x => x));
            Assert.Single(ConsumeDBM.GetConsumeCard(DateTime.Today, DateTime.Today));
            Assert.Equal(2, ConsumeDBM.GetConsumeDetail(DateTime.Today, DateTime.Today).Count);
            Assert.Single(ConsumeDBM.GetConsumeOrderOff());
            Assert.Single(ConsumeDBM.GetConsumeCardOff());

            ConsumeDBM.SetIsmStatus("COR1");

            Assert.Empty(ConsumeDBM.GetConsumeOrderOff());
            Assert.Empty(ConsumeDBM.GetConsumeCardOff());
        }

        [Fact]
        public void MembersCardsAndAccountsAreFound()
        {
            TestDb.Reset(typeof(tf_memberinfo), typeof(tf_cardinfo), typeof(tf_member_account_record));
            DbBaseManager.Insert(new tf_memberinfo { MI_ID = "M001", MI_NO = "1001", MI_NAME = "张三" });
            DbBaseManager.Insert(new tf_cardinfo { IC_ID = "0000000001", MI_ID = "M001", IC_STATUS = 1 });
            DbBaseManager.Insert(new List<tf_member_account_record>
            {
                new tf_member_account_record { ACCOUNT_ID = "A1", MI_ID = "M001", BALANCE = 50.5, ACCOUNT_TYPE = 0 },
                new tf_member_account_record { ACCOUNT_ID = "A2", MI_ID = "M002", BALANCE = 9 },
            });

            Assert.Equal("张三", MemberDBM.FindForMIID("M001").MI_NAME);
            Assert.Equal("M001", MemberDBM.FindOfNo("1001").MI_ID);
            Assert.Null(MemberDBM.FindForMIID("M009"));
            var card = CardDbm.QueryCard("0000000001");
            Assert.Equal("M001", card.MI_ID);
            Assert.Equal(1, card.IC_STATUS);
            Assert.Null(CardDbm.QueryCard("0000000009"));
            Assert.Equal(50.5, Assert.Single(AccountDbm.QueryByMIID("M001")).BALANCE);
        }

        [Fact]
        public void CatalogueQueriesSelectByTheirKeys()
        {
            TestDb.Reset(typeof(tf_erp_commodity), typeof(tf_erp_commodity_norm), typeof(setmeal_record), typeof(tf_erp_point_sale_commodity));
            DbBaseManager.Insert(new List<tf_erp_commodity>
            {
                new tf_erp_commodity { CI_ID = "CI001", CI_NO = "6901", CI_NAME = "红烧肉", CI_ATTR = "1", CI_TYPE = "T1", CI_STATUS = "0", SALE_PRICE = 12, MEMBER_PRICE = 10, Food_Type = 0 },
                new tf_erp_commodity { CI_ID = "CI002", CI_NO = "6902", CI_NAME = "可乐", CI_ATTR = "0", CI_TYPE = "T2", CI_STATUS = "0", SALE_PRICE = 3, MEMBER_PRICE = 3, Food_Type = 5 },
            });
            DbBaseManager.Insert(new List<tf_erp_commodity_norm>
            {
                new tf_erp_commodity_norm { N_ID = "N1", CI_ID = "CI001", N_Price = 8, N_AREA_MIN = 0, N_AREA_MAX = 0.05, STATUS = "0" },
                new tf_erp_commodity_norm { N_ID = "N2", CI_ID = "CI001", N_Price = 15, N_AREA_MIN = 0.05, N_AREA_MAX = 1, STATUS = "0" },
            });
            DbBaseManager.Insert(new setmeal_record { SEQNO = "S1", MEAT_DIET_NUM = "1", VEGETABLES_NUM = "2", SOUP_NUM = "0", MAIN_NUM = "1", PRICE = "15", PRICE_TYPE = 0 });
            DbBaseManager.Insert(new tf_erp_point_sale_commodity { SEQNO = "P1", TEPS_ID = "T1", CI_ID = "CI001" });

            Assert.Equal("红烧肉", ErpCommodityDBM.GetCommodity("CI001").CI_NAME);
            Assert.Equal(12, ErpCommodityDBM.GetCommodityByNo("6901").SALE_PRICE);
            Assert.Equal("CI002", Assert.Single(ErpCommodityDBM.GetAllByAttr("0")).CI_ID);
            Assert.Equal("CI001", Assert.Single(ErpCommodityDBM.GetAllByType("1", "T1")).CI_ID);
            Assert.Equal("N1", NormDBM.GetNorms("CI001", 0.02).N_ID);
            Assert.Equal("N2", NormDBM.GetNorms("CI001", 0.05).N_ID);
            Assert.Equal("15", Assert.Single(SetmealDBM.GetAllByNum(1, 2, 0, 1)).PRICE);
            Assert.Empty(SetmealDBM.GetAllByNum(1, 1, 0, 1));
            Assert.Equal("CI001", Assert.Single(ErpPointDBM.GetCIIDForTeps("T1")).CI_ID);
        }

        [Fact]
        public void AMissingColumnIsAddedAndTheWriteRetried()
        {
            TestDb.Reset(typeof(tf_consume_order_record));

            DbBaseManager.Execute("INSERT INTO tf_consume_order_record (COR_ID, CHIP_ID) VALUES ('COR1', '0012')");

            Assert.Equal("0012", DbBaseManager.ExecuteScalar("SELECT CHIP_ID FROM tf_consume_order_record WHERE COR_ID = 'COR1'"));
        }

        [Fact]
        public void MySqlContextDoesTheSameOperationsOnMariaDb()
        {
            IDBContext db = new MySqlDBContext();
            db.Execute("DROP TABLE IF EXISTS tf_cardinfo");
            db.Execute("CREATE TABLE tf_cardinfo (IC_ID VARCHAR(20) PRIMARY KEY, MI_ID TEXT, IC_STATUS INT, CREATETIME TEXT, UPDATETIME TEXT, CLIENT_CODE TEXT, STORE_CODE TEXT)");

            db.Insert(new List<tf_cardinfo> { new tf_cardinfo { IC_ID = "1", MI_ID = "M001" }, new tf_cardinfo { IC_ID = "2", MI_ID = "M002" } });
            db.Update(new tf_cardinfo { IC_ID = "1", MI_ID = "M001", IC_STATUS = 1 });
            db.Delete(new tf_cardinfo { IC_ID = "2" });

            var card = Assert.Single(db.GetAll<tf_cardinfo>());
            Assert.Equal(1, card.IC_STATUS);
            Assert.Equal("M001", db.Query<tf_cardinfo>("SELECT * FROM tf_cardinfo WHERE IC_ID = '1'").Single().MI_ID);
            Assert.Equal(1L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM tf_cardinfo")));
            Assert.True(db.DeleteAll<tf_cardinfo>());
            Assert.Empty(db.GetAll<tf_cardinfo>());
        }
    }
}
