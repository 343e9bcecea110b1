/*
 * Copies table data from the server into the local database, either from the newest local update
 * time or in full. SyncAllCore first creates every local-only table, then syncs each server table
 * on its own task and waits for all of them. It reports progress through SyncPar and the sync
 * state through SyncIconChanged. SyncTable pages through one table's rows and writes each page as
 * a single batch of generated inserts. Start hands SyncAll to MethodSingleton.RunWhile with 30000
 * and a token that Stop cancels.
 */
using NLog;
using POS.Business;
using POS.Business.Models;
using POS.Common.Extensions;
using POS.Common.Threading;
using POS.Common.Write;
using POS.Common.ExecuteTool;
using POS.Data;
using POS.Data.Cache;
using POS.Web.Contract;
using POS.Windows.MySQL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Core.Sync
{
    public class DataDown
    {
        /// <summary>
        /// Both codes are read from the cached configuration on each access, so a configuration
        /// change applies to the next request.
        /// </summary>
        public static string CLIENT_CODE { get { return DataCache.ConfigCould.clientCode; } }
        public static string STORE_CODE { get { return DataCache.ConfigCould.storeCode; } }

        public static event Action<IconStatus, string> SyncIconChanged;
        public static event Action<long, long> SyncPar;

        /// <summary>
        /// Counts finished tables within one SyncAllCore run; it is reset at the start of each run.
        /// </summary>
        private static readonly FrequencyExecute FE = new FrequencyExecute();

        /// <summary>
        /// Raised by SyncTable after a table's pages are done, with the total rows the server
        /// returned, skipped rows included.
        /// </summary>
        public static event Action<Type, int> TableSyncFinish;

        /// <summary>
        /// Every exported [Table] class whose name begins with "tf", "tb", "te" or "ta" is a table
        /// to copy from the server.
        /// </summary>
        public static List<Type> OCC_Types { get; } =
                    (from type in System.Reflection.Assembly.Load(System.Reflection.Assembly.GetAssembly(typeof(POS.Data.DB.tf_mealtimes)).GetName()).ExportedTypes
                     where type.IsDefined(typeof(Dapper.Contrib.Extensions.TableAttribute), false) &&
                     (type.Name.StartsWith("tf") ||
                     type.Name.StartsWith("tb") ||
                     type.Name.StartsWith("te") ||
                     type.Name.StartsWith("ta"))
                     select type).ToList();

        /// <summary>
        /// 只建立本地数据，但是不需要从OCC同步
        /// </summary>
        public static List<Type> Local_Types { get; } =
                (from type in System.Reflection.Assembly.Load(System.Reflection.Assembly.GetAssembly(typeof(POS.Data.DB.tf_mealtimes)).GetName()).ExportedTypes
                 where type.FullName.Contains("tl_") ||
                 type.FullName.Contains("tr_")
                 select type).ToList();

        #region Process

        /// <summary>
        /// Set by Start while the periodic sync runs.
        /// </summary>
        private    static CancellationTokenSource CancelTokenSource { get; set; }

        public static void Start()
        {
            // Started once; later calls do nothing until Stop.
            if (CancelTokenSource != null) return;
            CancelTokenSource = new CancellationTokenSource();
            MethodSingleton.RunWhile(SyncAll, 30000, CancelTokenSource.Token);
        }

        /// <summary>
        /// Clearing the source lets a later Start begin a new periodic sync.
        /// </summary>
        public static void Stop()
        {
            CancelTokenSource?.Cancel();
            CancelTokenSource = null;
        }

        public static void SyncAll()
        {
            SyncAllCore(false);
        }

        /// <summary>
        /// 统一下载所有餐次数据
        /// </summary>              
        public static void SyncAllFull()
        {
            SyncAllCore(true);
        }

        /// <summary>
        /// 统一下载所有餐次数据
        /// </summary>              
        private static void SyncAllCore(bool fullSync)
        {
            SyncIconChanged?.Invoke(IconStatus.Using, "");
            FE.Reset();
            List<Task> taskList = new List<Task>();

            #region [ 验证本地数据库是否存在 ]

            // Local-only tables are only created here and get no data from the server.
            foreach (var type in Local_Types)
            {
                DBManager.CreateTable(type);
            }

            #endregion

            #region [ 从OCC SQlSERVER的指定表数据同步到本机SQLITE中 ]

            foreach (var type in OCC_Types)
            {
                // Each table runs on its own task; the foreach variable is fresh on each pass, so
                // every task sees its own type.
                Task task = Task.Run(() =>
                {
                    try
                    {
                        if (!fullSync)
                        {
                            var dto = new SyncTableDataDto() { client_code = CLIENT_CODE, store_code = STORE_CODE, tableName = type.Name };

                            var SQlSERVERCount = OccService.GetSyncTablCount(dto);

                            var SQliteCount = DBManager.GetCount(type.Name);

                            // In incremental mode, these two tables are emptied before SyncTable
                            // runs when the local copy has more rows than the server. For example,
                            // 120 local rows against 100 on the server clears tf_mk_meter_record.
                            if (SQliteCount > SQlSERVERCount)
                            {
                                switch (type.Name)
                                {
                                    case "tf_mk_meter_record":
                                        LogManager.GetCurrentClassLogger().Info($"{type.Name} 本地数量：{SQliteCount}，后端数量：{SQlSERVERCount}，清空本地数据重新同步。");
                                        DbBaseManager.DeleteAll<tf_mk_meter_record>();
                                        break;
                                    case "tf_meal_line_record":
                                        LogManager.GetCurrentClassLogger().Info($"{type.Name} 本地数量：{SQliteCount}，后端数量：{SQlSERVERCount}，清空本地数据重新同步。");
                                        DbBaseManager.DeleteAll<tf_meal_line_record>();
                                        break;
                                }
                            }


                        }
                        SyncTable(type, fullSync);
                    }
                    catch (Exception ex)
                    {
                        // Failures before SyncTable, such as the count requests, are logged at
                        // debug level; SyncTable logs its own errors.
                        LogManager.GetCurrentClassLogger().Debug($"{type.Name} -> {ex}");
                    }
                    finally
                    {
                        // Progress is counted in finally, so a failed table still advances it;
                        // SyncPar receives the counter's NowNum and the number of server tables.
                        FE.Accumulation(1);
                        SyncPar?.Invoke(FE.NowNum, OCC_Types.Count);
                    }

                });
                taskList.Add(task);
            }

            #endregion

            // The ready icon is shown only after every table task has ended.
            Task.WaitAll(taskList.ToArray());

          
            SyncIconChanged?.Invoke(IconStatus.Ready, "");
        }

        /// <summary>
        /// 同步某表数据到本地
        /// </summary>
        /// <param name="fullSync">全量更新</param>
        public static void SyncTable(Type type, bool fullSync = false)
        {
            try
            {
                // CreateTable also returns the table's columns, from which the primary key is
                // taken below.
                List<DBTableColumn> lsColumn = DBManager.CreateTable(type);
                int stotal = 0;
                // A full sync asks for rows updated since the fixed 1970 timestamp; otherwise it
                // asks from the newest update time stored locally. Pages start at 0.
                SyncTableDataDto syncDto = new SyncTableDataDto()
                {
                    client_code = CLIENT_CODE,
                    store_code = STORE_CODE,
                    tableName = type.Name,
                    updatetime = fullSync ? "1970-01-01 08:00:00" : DbBaseManager.GetMaxUpdate(type.Name),
                    pageNo = 0
                };
                while (true)
                {
                    List<Dictionary<string, string>> lsSyncTableData = OccService.GetSyncTableData(syncDto);
                    WriteHelper.Info("数据同步", string.Format("[{0}] 第{1}页，有{2}条数据 -> {3}", type.Name, syncDto.pageNo, lsSyncTableData?.Count, syncDto.ToJson()));
                    LogManager.GetCurrentClassLogger().Debug($"数据同步 → [{type.Name}] 第{syncDto.pageNo}页，有{lsSyncTableData?.Count}条数据 -> {syncDto.ToJson()}");
                    // The loop ends on a null or empty page. If the server returns pages of 100,
                    // 100 and 20 rows, pages 0 to 3 are requested and stotal ends at 220.
                    if (lsSyncTableData.IsNullOrZero())
                    {
                        break;
                    }
                    stotal += lsSyncTableData.Count;
                    DBTableColumn primaryKey = lsColumn.Find(x => x.IsPrimaryKey);

                    #region [ SqLite：先DataTable Replace Insert操作 ]
                    StringBuilder sbSql = new StringBuilder();
                    foreach (Dictionary<string, string> dic in lsSyncTableData)
                    {
                        // Rows without the primary-key column, or with a blank key, are left out
                        // of the insert but are still counted in stotal and in the page log.
                        if (!dic.ContainsKey(primaryKey.Name))
                        {
                            continue;
                        }
                        switch (type.Name)
                        {
                            case "tf_chipinfo":
                                //后台筹码信息不需要下发到客户端，属于后台提供数据
                                dic.TrySetValue("CP_SYN_STATUS", "1");
                                break;
                            case "tf_tray_record":
                                //后台托盘信息不需要下发到客户端，属于后台提供数据
                                dic.TrySetValue("SYN_STATUS", "1");
                                break;

                        }

                        if (string.IsNullOrWhiteSpace(dic[primaryKey.Name]))
                            continue;


                        // All inserts of a page go into one SQL string that is executed once.
                        sbSql.Append(DbBaseManager.GetInsert(type.Name, dic));
                    }

                    // The logged time covers only the execution of that batch.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    DbBaseManager.Execute(sbSql.ToString());
                    WriteHelper.Info("数据同步", string.Format("[{0}] 添加 {1} 条数据，耗时：{2}ms.", type.Name, lsSyncTableData.Count, sw.ElapsedMilliseconds));
                    LogManager.GetCurrentClassLogger().Debug($"数据同步 → [{type.Name}] 添加 {lsSyncTableData.Count} 条数据，耗时：{sw.ElapsedMilliseconds}ms.");
                    sw.Stop();

                    #endregion

                    syncDto.pageNo++;
                }
                TableSyncFinish?.Invoke(type, stotal);

                WriteHelper.Info("数据同步", string.Format("[{0}] 同步完成，共{1}条数据.", type.Name, stotal));
                LogManager.GetCurrentClassLogger().Debug($"数据同步 → [{type.Name}] 同步完成，共{stotal}条数据.");
            }
            catch (Exception ex)
            {
                // Any error ends this table's sync, whether it comes from a request, from a table
                // without a primary key or from the batch; pages already executed are not undone
                // here.
                LogManager.GetCurrentClassLogger().Error(ex.ToString());
            }
        }

        #endregion
    }

    #region SyncIconStatus
    /// <summary>
    /// Red, Yellow and Green are aliases: Yellow equals Using and Green equals Ready, while Red is
    /// 0 and has no other name.
    /// </summary>
    public enum IconStatus
    {
        Using = 1,

        Ready=2,

        Red = 0,
        Yellow = Using,
        Green = Ready
    }
    #endregion
}
