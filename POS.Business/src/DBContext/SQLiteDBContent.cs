/*
 * Implements IDBContext on SQLite through the SqlDapperUtil that the constructor creates for
 * "sqlite". Every method opens its own connection from SqlDapper and writes a Trace line of the
 * form ORM -> method -> type -> payload. It then makes one Dapper or Dapper.Contrib call and
 * disposes the connection, so no connection outlives a call. Only GetAll catches errors, to log
 * them; every method lets exceptions reach the caller.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;
using POS.Business.Model;
using POS.Common;
using POS.Common.Extensions;
using POS.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace POS.Business.DBContext
{
    public class SQLiteDBContent : IDBContext
    {
        public SqlDapperUtil SqlDapper { get; private set; }

        public SQLiteDBContent()
        {
            SqlDapper = new SqlDapperUtil("sqlite");
        }


        #region Query


        /// <summary>
        /// On any error the full exception is logged and rethrown, so DbBaseManager can repair
        /// and retry.
        /// </summary>
        public  List<T> GetAll<T>() where T : class
        {
            try
            {
                using (IDbConnection conn = SqlDapper.GetDbConnection())
                {
                    LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name);
                    return conn.GetAll<T>()?.ToList();
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e.ToString());
                throw;
            }
        }

        public List<T> Query<T>(string sql) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + sql);
                return conn.Query<T>(sql).ToList();
            }
        }
        #endregion

        #region Add

        /// <summary>
        /// For a single entity, Dapper.Contrib returns the new row's id.
        /// </summary>
        public long Insert<T>(T ent) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + ent.ToJson());
                return conn.Insert(ent);
            }
        }

        /// <summary>
        /// For a list, Dapper.Contrib inserts each element and returns how many rows were inserted.
        /// </summary>
        public long Insert<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + ent.ToJson());
                return conn.Insert(ent);
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Rows are matched on the key properties Dapper.Contrib finds on T, and true means at
        /// least one row changed.
        /// </summary>
        public bool Update<T>(T t) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + t.ToJson());
                return conn.Update(t);
            }
        }

        public bool Update<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + ent.ToJson());
                return conn.Update(ent);
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes by T's key properties and returns false when no row matched.
        /// </summary>
        public bool Delete<T>(T t) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + t.ToJson());
                return conn.Delete(t);
            }
        }

        public bool Delete<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name + " -> " + ent.ToJson());
                return conn.Delete(ent);
            }
        }

        /// <summary>
        /// Empties T's table; a table that is already empty returns false.
        /// </summary>
        public bool DeleteAll<T>() where T : class
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + typeof(T).Name);
                return conn.DeleteAll<T>();
            }
        }
        #endregion

        #region Execute
        public int Execute(string sql)
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + sql);
                // The statement, or a batch of several like SetIsmStatus sends, runs between
                // BeginTransaction and Commit. If Execute throws, Commit is skipped and the
                // transaction ends with the connection.
                var trans = conn.BeginTransaction();
                var result = conn.Execute(sql);
                trans.Commit();
                return result;
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (IDbConnection conn = SqlDapper.GetDbConnection())
            {
                LogManager.GetCurrentClassLogger().Trace("ORM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -> " + sql);
                // Returns the first column of the first row, or null when there is none. COUNT(*)
                // callers convert it through ToString.
                return conn.ExecuteScalar(sql);
            }
        }
        #endregion
    }
}
