/*
 * Pulls incremental table data from the remote service into the local database, then downloads
 * member face photos and rebuilds their feature rows. SyncStart runs on a background task: it
 * fetches the table list, calls SyncTable for each table while raising progress events, then syncs
 * faces and reloads the local cache. SyncTable pages through one table from a stored watermark and
 * turns each page into delete-plus-insert SQL. When a new column causes a DbException,
 * DbExceptionExecute adds the column and the same page is retried. The nested SyncCheckpoint class
 * stores one watermark per table so that an interrupted table resumes from where it stopped.
 */
using POS.Business;
using POS.Common;
using POS.Common.Extensions;
using POS.Common.Net;
using POS.Common.Write;
using POS.Core.Video;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Exceptions;
using POS.Data.Response;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NLog;

namespace POS.Core
{
    public class SyncManger
    {
        /// <summary>
        /// 数据同步 连接
        /// </summary>
        public static event Action<int, string> SyncIconChanged;
        /// <summary>
        /// 数据同步 进度
        /// </summary>
        public static event Action<int, int> SyncPar;

        /// <summary>
        /// Guards RunSync so that only one periodic loop is started; this class never sets it back
        /// to false.
        /// </summary>
        static bool AutoSync;
        /// <summary>
        /// 数据同步启动
        /// </summary>
        /// <returns></returns>
        public static Task SyncStart()
        {
            // Raised on the caller's thread before the task starts; the progress and ready events
            // that follow are raised from the background thread.
            SyncIconChanged?.Invoke(1, "正在同步");
            return Task.Run(() =>
            {
                try
                {
                    var tables = OccService.GetSyncTable(new SyncTableDto { client_code = DataCache.ConfigCould?.clientCode, store_code = DataCache.ConfigCould?.storeCode });
                    // A null table list ends the run early, but the finally block still reports
                    // the ready state.
                    if (tables == null) return;

                    WriteHelper.Info("数据同步", "要同步的表：" + string.Join(",", tables.Select(x => x.TABLENAME)));
                    for (int i = 0; i < tables.Count; i++)
                    {
                        WriteHelper.Info("数据同步", $"{i + 1:00}/{tables.Count} ：{tables[i].TABLENAME}。");
                        SyncPar?.Invoke(i + 1, tables.Count);
                        SyncTable(tables[i]);
                    }
                    FileOut.Out();
                    GetFaceToDB();
                    DataManager.Init(); //更新本地缓存
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    SyncIconChanged?.Invoke(2, "就绪");
                }
            });
        }

        /// <summary>
        /// 更新表数据
        /// </summary>
        /// <param name="tableInfo"></param>
        private static void SyncTable(SyncTable tableInfo)
        {
            // A missing checkpoint, or one that failed to read, falls back to the newest local
            // UPDATETIME for the table.
            var updatetime = SyncCheckpoint.Get(tableInfo.TABLENAME);
            if (string.IsNullOrWhiteSpace(updatetime))
            {
                updatetime = DBManager.GetMaxUpdate(tableInfo.TABLENAME, "UPDATETIME");
            }

            // The same updatetime is sent for every page, and only pageNo moves forward.
            int pageNo = 0;
            bool pageCompleted = false; // 标记表是否同步完成

            while (true)
            {
                try
                {
                    var dto = new SyncTableDataDto
                    {
                        pageNo = pageNo,
                        client_code = tableInfo.CLIENT_CODE,
                        store_code = tableInfo.STORE_CODE,
                        tableName = tableInfo.TABLENAME,
                        updatetime = updatetime,
                    };
                    var data = OccService.GetSyncTableData(dto);
                    // Completion is recognised only by a page with no rows, so any earlier break
                    // leaves pageCompleted false.
                    if (data.IsNullOrZero())
                    {
                        pageCompleted = true; // 数据已全部拉取
                        break;
                    }

                    // 表不存在时用 union 方式建表；已存在就不再替换列
                    if (!DBManager.Exits(tableInfo.TABLENAME))
                    {
                        // 使用所有记录的列 union 建表
                        var allColumns = new List<string>();
                        // Columns are merged across every record in the page; for example, records
                        // with keys {ID,A} and {ID,B} create columns ID, A and B. Columns that
                        // first appear in later pages are added through DbExceptionExecute.
                        foreach (var dic in data)
                            allColumns = allColumns.Union(dic.Keys.ToList()).ToList();
                        DBManager.CreateTable(tableInfo.TABLENAME, allColumns, tableInfo.PRIMARYKEY);
                        LogManager.GetCurrentClassLogger().Info($"创建表 -> {tableInfo.TABLENAME}");
                    }

                    // 构建 SQL：每条记录只处理自己的列，增量列兼容
                    var sql = new StringBuilder();
                    // Each record is deleted by its primary key and then inserted again, so a
                    // record that already exists is replaced rather than duplicated.
                    foreach (var dic in data)
                    {
                        if (!dic.ContainsKey(tableInfo.PRIMARYKEY))
                        {
                            LogManager.GetCurrentClassLogger().Warn($"数据同步跳过(缺主键)：表={tableInfo.TABLENAME}, 主键={tableInfo.PRIMARYKEY}");
                            continue;
                        }
                        try
                        {
                            sql.Append(DbBaseManager.GetDelete(tableInfo.TABLENAME, tableInfo.PRIMARYKEY, dic[tableInfo.PRIMARYKEY]));
                            sql.Append(DbBaseManager.GetInsert(tableInfo.TABLENAME, dic));
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetCurrentClassLogger().Error($"数据同步组装SQL语句异常(跳过该条)：{ex.Message}" + $"\r\n数据：{tableInfo}");
                        }
                    }

                    try
                    {
                        // The whole page runs as one batch of SQL.
                        DbBaseManager.Execute(sql.ToString());
                    }
                    catch (System.Data.Common.DbException ex)
                    {
                        LogManager.GetCurrentClassLogger().Error(ex.Message);
                        if (DbExceptionExecute(ex))
                        {
                            // pageNo is not incremented here, so the same page is fetched and
                            // applied again once the missing column has been added.
                            continue;
                        }
                        else
                        {
                            // An error that cannot be repaired stops this table and keeps the old
                            // watermark.
                            break;
                        }
                    }
                    // Reached only after the page was written, so a failed page is never skipped.
                    pageNo++;
                }
                catch (ResultMsgException ex)
                {
                    // Service or other errors end this table's loop without marking it complete,
                    // so the next run resumes from the same watermark.
                    LogManager.GetCurrentClassLogger().Error(ex);
                    break;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                    break;
                }
            }

            if (pageCompleted)
            {
                // The saved watermark is the local maximum UPDATETIME after all pages were
                // applied, not a value taken from the server.
                SyncCheckpoint.Set(tableInfo.TABLENAME, DBManager.GetMaxUpdate(tableInfo.TABLENAME, "UPDATETIME"));
            }
            else
            {
                LogManager.GetCurrentClassLogger().Warn($"表 {tableInfo.TABLENAME} 同步未完成，保留水位线 {updatetime} 待续传");
            }
        }

        /// <summary>
        /// 同步人脸数据 - 服务端有而本地没有人脸的
        /// </summary>
        public static void GetFaceToDB()
        {
            // The engines must be ready before GetFace extracts features below.
            FaceVideo.Singleton.InitEngines();

            var faces = FaceDBM.GetFaceAllNoSDK();
            foreach (var item in faces)
            {
                // MI_ID becomes part of a file path, so values that are not a single valid file
                // name are skipped.
                if (!IsFileNameSegment(item.MI_ID))
                {
                    LogManager.GetCurrentClassLogger().Warn($"人脸同步跳过(会员ID不能用作文件名)：{item.MI_ID}");
                    continue;
                }
                try
                {
                    // The photo is downloaded to a separate "_new" file first, and any stale
                    // leftover file is removed before the download.
                    var strTaskPath = FileAndFolderConstants.GetFacePath(item.MI_ID + "_new");
                    if (File.Exists(strTaskPath))
                    {
                        File.Delete(strTaskPath);
                    }
                    HTTP.DownloadFile(item.MI_PHOTO_URL, strTaskPath);

                    var strFaceFile = FileAndFolderConstants.GetFacePath(item.MI_ID);
                    // The new photo replaces the existing one only after the download has
                    // succeeded.
                    File.Delete(strFaceFile);
                    File.Move(strTaskPath, strFaceFile);

                    var feature = FaceVideo.Singleton.GetFace(strFaceFile);
                    // When no feature is extracted, the photo stays on disk but no tf_face row is
                    // written.
                    if (feature != null)
                    {
                        var faceData = new tf_face()
                        {
                            MI_ID = item.MI_ID,
                            SEQNO = item.SEQNO,
                            CREATETIME = item.CREATETIME,
                            UPDATETIME = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                            PHOTR_LOCAL_URL = strFaceFile,
                            SDK_Face = feature
                        };
                        // A row with the same SEQNO is removed first, so the insert acts as a
                        // replace.
                        var count = DBManager.GetCount("tf_face", "SEQNO", item.SEQNO);
                        if (count > 0)
                        {
                            FaceDBM.Delete(faceData);
                        }
                        FaceDBM.Insert(faceData);
                    }
                }
                catch (HttpException ex)
                {
                    // HTTP failures are logged at info level, and the loop moves on to the next
                    // face.
                    WriteHelper.Info("HTTP", ex.Message);
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            }
        }

        /// <summary>
        /// Rejects empty names, "." and "..", and any name containing a character that is invalid
        /// in file names, such as a path separator like '/'.
        /// </summary>
        private static bool IsFileNameSegment(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static void RunSync()
        {
            if (AutoSync) return;
            AutoSync = true;
            Task.Run(async () =>
            {
                while (AutoSync)
                {
                    await SyncStart();
                    // The 30-second wait starts after each sync finishes, so runs start 30 seconds
                    // plus the sync's duration apart.
                    await Task.Delay(30000);
                }
            });
        }

        /// <summary>
        /// Syncs a single table directly through SyncTable, with no progress events and no cache
        /// reload.
        /// </summary>
        public static void SyncAccount()
        {
            var table = new SyncTable
            {
                CLIENT_CODE = DataCache.ConfigCould.clientCode,
                STORE_CODE = DataCache.ConfigCould.storeCode,
                PRIMARYKEY = "ACCOUNT_ID",
                TABLENAME = "tf_member_account_record",
            };
            SyncTable(table);
        }


        #region 监听数据同步情况，自动重试修复可能的错误
        /// <summary>
        /// Handles the "table X has no column named Y" message. For example, "table tf_goods has no
        /// column named PRICE2" adds PRICE2 to tf_goods. It returns true only when the column was
        /// added, which tells SyncTable to retry the page.
        /// </summary>
        private static bool DbExceptionExecute(System.Data.Common.DbException ex)
        {
            // 定义正则表达式来匹配错误消息
            string pattern = @"table\s+(\w+)\s+has\s+no\s+column\s+named\s+(\w+)";
            Match match = Regex.Match(ex.Message, pattern);
            if (match.Success)
            {
                // 添加列
                string tableName = match.Groups[1].Value;
                string columnName = match.Groups[2].Value;

                if (DBManager.TableAddColumn(tableName, columnName))
                {
                    LogManager.GetCurrentClassLogger().Info($"表 {tableName} 添加字段 {columnName} 成功");
                    return true;
                }
                else
                {
                    //同步失败
                    LogManager.GetCurrentClassLogger().Info($"表 {tableName} 添加字段 {columnName} 失败");
                }
            }
            return false;
        }
        #endregion 监听数据同步情况，自动重试修复可能的错误

        #region 同步水位线（续传）
        /// <summary>
        /// 基于 updatetime 的增量同步水位线，同步失败可续传。
        /// 存在本地 sync_checkpoint 表中：主键=表名，值=最后一次成功拉取的 MAX(updatetime)。
        /// </summary>
        private static class SyncCheckpoint
        {
            private const string TableName = "sync_checkpoint";
            /// <summary>
            /// Set only after the CREATE succeeds, so a failed creation is attempted again on the
            /// next Get or Set.
            /// </summary>
            private static bool _initialized;

            private static void EnsureTable()
            {
                if (_initialized) return;
                try
                {
                    DbBaseManager.Execute(@"CREATE TABLE IF NOT EXISTS sync_checkpoint (
                        TABLENAME TEXT PRIMARY KEY,
                        WATERMARK TEXT,
                        UPDATETIME TEXT)");
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error("同步水位线表创建失败：" + ex.Message);
                }
            }

            /// <summary>
            /// Doubles single quotes so that values can be placed inside SQL string literals; for
            /// example, a'b becomes a''b.
            /// </summary>
            private static string Quote(string value) => value?.Replace("'", "''");

            public static string Get(string tableName)
            {
                EnsureTable();
                try
                {
                    var watermark = DbBaseManager.ExecuteScalar($"SELECT WATERMARK FROM sync_checkpoint WHERE TABLENAME='{Quote(tableName)}'");
                    // A missing row yields null, just as a read error does in the catch block
                    // below, so SyncTable falls back to the local maximum.
                    return watermark != null ? watermark.ToString() : null;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error($"读取同步水位线失败 {tableName}：{ex.Message}");
                    return null;
                }
            }

            public static void Set(string tableName, string watermark)
            {
                EnsureTable();
                try
                {
                    // INSERT OR REPLACE on the TABLENAME primary key keeps one row per table. The
                    // UPDATETIME column records the local time the watermark was written.
                    DbBaseManager.Execute($"INSERT OR REPLACE INTO sync_checkpoint (TABLENAME, WATERMARK, UPDATETIME) VALUES ('{Quote(tableName)}', '{Quote(watermark)}', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}')");
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error($"写入同步水位线失败 {tableName}：{ex.Message}");
                }
            }
        }
        #endregion 同步水位线（续传）
    }
}
