/*
 * Tests data access in three cases. Commodity queries leave out stopped dishes and pick a size
 * norm by area, and a write to a missing column succeeds once the column is added. MySqlDBContext
 * runs insert, update, delete, query, scalar and delete-all against MariaDB. Each SQLite test
 * first hands TestDb.Reset the tables it uses.
 */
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
        public void StoppedDishesAreLeftOutAndAnAreaOnASizeLimitTakesTheLargerSize()
        {
            TestDb.Reset(typeof(tf_erp_commodity), typeof(tf_erp_commodity_norm));
            DbBaseManager.Insert(new List<tf_erp_commodity>
            {
                new tf_erp_commodity { CI_ID = "CI001", CI_NAME = "红烧肉", CI_ATTR = "0", CI_TYPE = "T1", CI_STATUS = "0" },
                new tf_erp_commodity { CI_ID = "CI003", CI_NAME = "停售菜", CI_ATTR = "0", CI_TYPE = "T1", CI_STATUS = "1" },
            });
            DbBaseManager.Insert(new List<tf_erp_commodity_norm>
            {
                new tf_erp_commodity_norm { N_ID = "N1", CI_ID = "CI001", N_Price = 8, N_AREA_MIN = 0, N_AREA_MAX = 0.05, STATUS = "0" },
                new tf_erp_commodity_norm { N_ID = "N2", CI_ID = "CI001", N_Price = 15, N_AREA_MIN = 0.05, N_AREA_MAX = 1, STATUS = "0" },
            });

            // CI003 has CI_STATUS "1" and must be left out, so exactly one commodity comes back.
            Assert.Equal("CI001", Assert.Single(ErpCommodityDBM.GetAllByType("0", "T1")).CI_ID);
            // Area 0.05 lies on the edge of both norms (N1 up to 0.05, N2 from 0.05), and the
            // larger size N2 is expected.
            Assert.Equal("N2", NormDBM.GetNorms("CI001", 0.05).N_ID);
        }

        [Fact]
        public void AMissingColumnIsAddedAndTheWriteRetried()
        {
            TestDb.Reset(typeof(tf_consume_order_record));

            // CHIP_ID is expected to be missing from the table Reset created, so this insert has
            // to succeed only after the column is added.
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
            // The type of COUNT(*) depends on the driver, so the result is compared through
            // Convert.ToInt64.
            Assert.Equal(1L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM tf_cardinfo")));
            Assert.True(db.DeleteAll<tf_cardinfo>());
            Assert.Empty(db.GetAll<tf_cardinfo>());
        }
    }
}
