using Newtonsoft.Json.Linq;
using POS.Business;
using POS.Core;
using POS.Core.Sync;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace POS.Tests
{
    public class SyncTests
    {
        [Fact]
        public void SyncAllFillsTheTablesThenBringsOnlyChangedRows()
        {
            using (var cloud = Stands.StartCloud())
            {
                TestDb.Reset();
                var synced = new Dictionary<string, int>();
                // Records each table's reported row count by type name. The lock keeps the
                // dictionary whole should tables finish on different threads.
                Action<Type, int> onTable = (type, count) => { lock (synced) synced[type.Name] = count; };
                DataDown.TableSyncFinish += onTable;
                try
                {
                    DataDown.SyncAll();

                    Assert.Equal(11, DbBaseManager.GetAll<tf_erp_commodity>().Count);
                    Assert.Equal(4, DbBaseManager.GetAll<tf_memberinfo>().Count);
                    Assert.Equal(5, DbBaseManager.GetAll<tf_cardinfo>().Count);
                    Assert.Equal(8, DbBaseManager.GetAll<tf_member_account_record>().Count);
                    Assert.Equal(3, DbBaseManager.GetAll<tf_mealtimes>().Count);
                    Assert.Equal("9999", DbBaseManager.GetAll<tf_store_record>().Single().PRICING);

                    cloud.Stop();
                    var file = Path.Combine(cloud.DataDir, "tf_erp_commodity.json");
                    var rows = JArray.Parse(File.ReadAllText(file));
                    var row = rows.First(r => (string)r["CI_ID"] == "1001");
                    row["SALE_PRICE"] = "13.00";
                    row["UPDATETIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    File.WriteAllText(file, rows.ToString());
                    cloud.Start();
                    // Cleared so that the counts below come from the second pull alone.
                    synced.Clear();

                    DataDown.SyncAll();

                    Assert.Equal(13, ErpCommodityDBM.GetCommodity("1001").SALE_PRICE);
                    // One commodity row and no member rows show that the second pull asks only for
                    // changed rows.
                    Assert.Equal(1, synced["tf_erp_commodity"]);
                    Assert.Equal(0, synced["tf_memberinfo"]);
                }
                finally
                {
                    // The event is static, so the handler is removed even when an assertion fails.
                    // Otherwise it would go on recording the syncs of later tests.
                    DataDown.TableSyncFinish -= onTable;
                }

                // The caches are emptied first, so the asserts show LoadDbData refilling them from
                // the synced tables.
                DataCache.MealtimeList = null;
                DataCache.StoreConfig = null;
                DataManager.LoadDbData().Wait();
                Assert.Equal(3, DataCache.MealtimeList.Count);
                Assert.Equal("9999", DataCache.StoreConfig.PRICING);
            }
        }

        [Fact]
        public void SyncMangerTakesTheServersTableListAndFillsTheCaches()
        {
            using (var cloud = Stands.StartCloud())
            {
                // tf_face is a local table that the program's first sync (DataDown) makes.
                TestDb.Reset(typeof(tf_face));
                // The server names the set meals' table in capitals and sends a row a page, so each
                // page after the first finds the table the first made.
                cloud.Stop();
                var list = Path.Combine(cloud.DataDir, "sync_table_record.json");
                File.WriteAllText(list, File.ReadAllText(list).Replace("\"setmeal_record\"", "\"SETMEAL_RECORD\""));
                cloud.PageSize = 1;
                cloud.Start();
                DataCache.MemberList = null;
                DataCache.StoreConfig = null;

                SyncManger.SyncStart().Wait();
                // SyncStart ends by starting DataManager.Init without waiting for it.
                for (int i = 0; i < 50 && DataCache.StoreConfig == null; i++) System.Threading.Thread.Sleep(100);

                // SQLite matches table names regardless of case, so the lowercase query finds the
                // table made as SETMEAL_RECORD. Both of its rows arrived, one per page.
                Assert.Equal("20.00", DbBaseManager.ExecuteScalar("SELECT PRICE FROM setmeal_record WHERE MEAT_DIET_NUM = '2'"));
                Assert.Equal(2L, DbBaseManager.ExecuteScalar("SELECT COUNT(*) FROM setmeal_record"));
                Assert.Equal(4, DataCache.MemberList.Count);
                Assert.Equal("9999", DataCache.StoreConfig.PRICING);
            }
        }
    }
}
