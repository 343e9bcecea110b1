/*
 * Holds the one shared SQLite context and the data-access helpers that every manager inherits.
 * Writes and Execute/ExecuteScalar run under one static lock, while GetAll and Query read without
 * it. On a missing-column error the handlers parse the name from the message, add it as a TEXT
 * column through DBManager.TableAddColumn and report the call as retryable; a "database is locked"
 * message is also retryable. Query, Execute and ExecuteScalar keep looping until success or until
 * the handler declines, GetAll retries once, and anything unhandled is rethrown. Helpers also
 * build INSERT, DELETE and WHERE text, with quotes doubled in the values.
 */
using NLog;
using POS.Business.DBContext;
using POS.Common;
using POS.Common.Extensions;
using POS.Data.DB;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace POS.Business
{
    public class DbBaseManager : BaseObject
    {
        /// <summary>
        /// Static, so every subclass and thread shares this one context.
        /// </summary>
        protected static IDBContext DBContext = new SQLiteDBContent();

        /// <summary>
        /// C# locks are reentrant on the same thread. This matters because the repair path calls
        /// TableAddColumn, and so ExecuteScalar, while Execute or ExecuteScalar already holds this
        /// lock.
        /// </summary>
        protected static readonly object db_lock = new object();
        public static List<T> GetAll<T>() where T : class
        {
            try
            {
                return DBContext.GetAll<T>();
            }
            catch (SQLiteException sqlex)
            {
                // A repaired column or a locked database allows exactly one more attempt. A second
                // failure of any kind propagates out of the catch block.
                if (SQLiteExceptionExecute<T>(sqlex))
                {
                    return DBContext.GetAll<T>();
                }
                throw sqlex;
            }
        }

        public static List<T> Query<T>(string sql) where T : class
        {
            // There is no attempt limit. The loop ends only on success or when the handler returns
            // false, so a database that stays locked keeps the caller here.
            while (true)
            {
                try
                {
                    return DBContext.Query<T>(sql);
                }
                catch (SQLiteException sqlex)
                {
                    if (SQLiteExceptionExecute<T>(sqlex))
                    {
                        // A query that fails again in a retryable way is tried again by this loop.
                        continue;
                    }
                    throw sqlex;
                }
            }

        }

        public static long Insert<T>(T t) where T : class
        {
            // Inserts, deletes and updates bypass the exception handlers, so a missing column or a
            // locked database surfaces as an exception.
            lock (db_lock)
            {
                return DBContext.Insert(t);
            }

        }

        public static long Insert<T>(List<T> t) where T : class
        {
            lock (db_lock)
            {
                return DBContext.Insert(t);
            }
        }

        public static bool Delete<T>(T t) where T : class
        {
            lock (db_lock)
            {
                return DBContext.Delete(t);
            }
        }

        public static bool DeleteAll<T>() where T : class
        {
            lock (db_lock)
            {
                return DBContext.DeleteAll<T>();
            }
        }

        public static bool Update<T>(T t) where T : class
        {
            lock (db_lock)
            {
                return DBContext.Update(t);
            }
        }

        public static bool Update<T>(List<T> t) where T : class
        {
            lock (db_lock)
            {
                return DBContext.Update(t);
            }
        }


        public static int Execute(string sql)
        {
            // Blank SQL returns 0 without touching the database.
            if (string.IsNullOrWhiteSpace(sql))
                return 0;
            lock (db_lock)
            {
                while (true)
                {
                    try
                    {
                        return DBContext.Execute(sql);
                    }
                    catch (SQLiteException sqlex)
                    {
                        // A locked database counts as retryable, so the statement is run again by this
                        // loop, each try first waiting out SQLite's busy timeout.
                        if (SQLiteExceptionExecute(sqlex))
                        {
                            continue;
                        }
                        throw sqlex;
                    }
                }
            }

        }

        public static object ExecuteScalar(string sql)
        {
            lock (db_lock)
            {
                while (true)
                {
                    try
                    {
                        return DBContext.ExecuteScalar(sql);
                    }
                    catch (SQLiteException sqlex)
                    {
                        if (SQLiteExceptionExecute(sqlex))
                        {
                            continue;
                        }
                        throw sqlex;
                    }
                }
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string SqlEscape(string value)
        {
            // Doubles single quotes so the value stays inside its '...' literal: it's becomes
            // it''s. Null stays null and interpolates as empty text.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 查询最近更新时间
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="TimeColName"></param>
        /// <returns></returns>
        public static string GetMaxUpdate(string TableName, string TimeColName = "UPDATETIME")
        {
            DateTime last = DateTime.MinValue;
            try
            {
                // The first row of the descending order is the largest TimeColName value as SQLite
                // compares it. Any failure, including a missing table, is swallowed, and the
                // minimum date is formatted instead.
                string strWhere = $"SELECT {TimeColName} FROM \'{TableName}\' ORDER BY {TimeColName} DESC";
                var latest = ExecuteScalar(strWhere)?.ToString();
                // A whole number is read as milliseconds and converted by ToDateTime. Otherwise the
                // value is parsed as a date string. If both fail, DateTime.MinValue is kept.
                if (long.TryParse(latest, out long milliseconds))
                {
                    last = milliseconds.ToDateTime();
                }
                else if (DateTime.TryParse(latest, out last))
                {
                }
            }
            catch (Exception) { }
            // The server reads the watermark as yyyy-MM-dd HH:mm:ss.
            return DateFormat(last);
        }

        /// <summary>
        /// 返回insert sql语句
        /// </summary>
        /// <param name="pairs"></param>
        /// <returns></returns>
        public static string GetInsert(string tableName, Dictionary<string, object> pairs)
        {
            var sql = new System.Text.StringBuilder();
            //insert
            sql.Append("Insert into " + tableName);
            sql.Append("(" + string.Join(",", pairs.Keys.ToList().ToArray()) + ")");
            //values
            sql.Append(" values (" + string.Join(",", pairs.Values.ToList().Select(r => string.IsNullOrEmpty(r?.ToString()) ? "null" : "\'" + SqlEscape(r.ToString()) + "\'")) + ");");
            return sql.ToString();
        }

        /// <summary>
        /// 返回insert sql语句
        /// </summary>
        /// <param name="pairs"></param>
        /// <returns></returns>
        public static string GetInsert(string tableName, IDictionary<string, string> pairs)
        {
            var sql = new System.Text.StringBuilder();
            //insert
            sql.Append("INSERT OR REPLACE INTO " + tableName);
            sql.Append("(" + string.Join(",", pairs.Keys.ToList().ToArray()) + ")");
            //values
            sql.Append(" values (" + string.Join(",", pairs.Values.ToList().Select(r => string.IsNullOrEmpty(r) ? "null" : "\'" + SqlEscape(r) + "\'")) + ");");
            return sql.ToString();
        }

        /// <summary>
        /// 返回Delete SQL语句
        /// </summary>
        public static string GetDelete(string tableName, string key, string value)
        {
            // Only the value is escaped: ("t","ID","a'b") gives delete from t where ID = 'a''b';.
            return "delete from " + tableName + " where " + key + " = " + "\'" + SqlEscape(value) + "\';";
        }

        //声明一个返回值为bool类型的方法，该方法的作用是若发生列未创建异常时自动创建该列以处于调用该方法之前的状态，详情参照框架设计上的写法
        public static bool SQLiteExceptionExecute(SQLiteException ex)
        {
            try
            {
                string pattern = @"table\s+(\w+)\s+has\s+no\s+column\s+named\s+(\w+)"; //正则表达式，用户提取报错时候的表名和列名作为后续动作的数据源
                Match match = Regex.Match(ex.Message, pattern);  //这边通过正则表达式来匹配表和列名的信息，因为要拼接字符重新发动命令，
                if (match.Success)  //当匹配成功状态下操作
                {
                    string table_name = match.Groups[1].Value;
                    string col_name = match.Groups[2].Value;
                    // True makes the caller rerun its statement against the widened table. False,
                    // as when the ALTER fails, makes the caller rethrow.
                    if (DBManager.TableAddColumn(table_name, new Models.DBTableColumn() { Name = col_name, Type = Models.DataType.TEXT }))
                    {
                        LogManager.GetCurrentClassLogger().Debug("表 " + table_name + " 添加字段 " + col_name + " 成功");

                        return true;
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Debug("表 " + table_name + " 添加字段 " + col_name + " 失败");
                        return false;
                    }
                }
                else
                {
                    // A locked database is retryable without any change. Every other message, and
                    // any exception inside this handler, yields false.
                    if (ex.Message.Contains("database is locked"))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

        //声明一个返回值为bool类型的方法，该方法的作用是若发生列未创建异常时自动创建该列以处于调用该方法之前的状态，详情参照框架设计上的写法
        public static bool SQLiteExceptionExecute<T>(SQLiteException ex) where T : class
        {
            try
            {
                // "no such column: Y" carries no table name, so the column is added to the table
                // named typeof(T).Name, whatever table the failing SQL referenced.
                string pattern = @"SQL\s+logic\s+error\s+no\s+such\s+column:\s+(\w+)"; //正则表达式，用户提取报错时候的表名和列名作为后续动作的数据源
                Match match = Regex.Match(ex.Message, pattern);  //这边通过正则表达式来匹配表和列名的信息，因为要拼接字符重新发动命令，
                if (match.Success)  //当匹配成功状态下操作
                {
                    string table_name = typeof(T).Name;
                    string col_name = match.Groups[1].Value;
                    if (DBManager.TableAddColumn(table_name, col_name))
                    {
                        LogManager.GetCurrentClassLogger().Debug("表 " + table_name + " 添加字段 " + col_name + " 成功");

                        return true;
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Debug("表 " + table_name + " 添加字段 " + col_name + " 失败");
                        return false;
                    }
                }
                else
                {
                    if (ex.Message.Contains("database is locked"))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// 生成SQL where语句
        /// </summary>
        /// <param name="SqlWhereList"></param>
        /// <returns></returns>
        public static string AddWhere(List<string> SqlWhereList)
        {
            // Conditions are joined with AND behind a leading space, so ["a=1","b=2"] yields "
            // WHERE a=1 AND b=2", ready to append. When IsNullOrZero holds for the list, the
            // result is empty.
            if (SqlWhereList.IsNullOrZero())
                return "";
            return $" WHERE {string.Join(" AND ", SqlWhereList)}";
        }

        /// <summary>
        /// 是否创建数据库表或表是否存在该列
        /// </summary>
        /// <param name="exMsg"></param>
        /// <returns></returns> 
        public static bool DbExceptionExecute(string exMsg)
        {
            try
            {
                // Takes a message string, so callers that catch plain Exception can use it. Unlike
                // the SQLiteException handlers, it does not treat a locked database as retryable.
                string pattern = @"table\s+(\w+)\s+has\s+no\s+column\s+named\s+(\w+)"; //正则表达式，用户提取报错时候的表名和列名作为后续动作的数据源
                Match match = Regex.Match(exMsg, pattern);  //这边通过正则表达式来匹配表和列名的信息，因为要拼接字符重新发动命令，
                if (match.Success)  //当匹配成功状态下操作
                {
                    string table_name = match.Groups[1].Value;
                    string col_name = match.Groups[2].Value;
                    if (DBManager.TableAddColumn(table_name, col_name))
                    {
                        LogManager.GetCurrentClassLogger().Info("表 " + table_name + " 添加字段 " + col_name + " 成功");
                        return true;
                    }
                    LogManager.GetCurrentClassLogger().Info("表 " + table_name + " 添加字段 " + col_name + " 失败");
                }
                return false;
            }
            catch (Exception) { return false; }

        }

        public static List<commodity_record> GetOfLimit(int page, int pageSize)
        {
            // Calls the context directly, so this paged read gets neither the column repair nor
            // the locked retry that Query adds.
            string strWhere = $"select * from commodity_record Limit {pageSize} Offset {((page - 1) * pageSize)}";
            return DBContext.Query<commodity_record>(strWhere);
        }
    }
}
