/*
 * The IDBContext half of MySqlDBContext: entity calls through Dapper.Contrib and raw SQL through
 * Dapper, each on its own connection.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Data;

namespace POS.Business.DBContext
{
    public partial class MySqlDBContext
    {
        /// <summary>
        /// Each call opens its own connection through GetDbConnection and disposes it on return, so
        /// no two calls share a connection or transaction.
        /// </summary>
        public int Execute(string sql)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                // Returns the number of affected rows reported by Dapper.
                return conn.Execute(sql);
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.ExecuteScalar(sql);
            }
        }

        /// <summary>
        /// Dapper.Contrib gives the generated key for a single entity.
        /// </summary>
        public long Insert<T>(T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Insert(t);
            }
        }

        /// <summary>
        /// For a list, Dapper.Contrib gives the number of rows inserted rather than a key.
        /// </summary>
        public long Insert<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Insert(ent);
            }
        }

        /// <summary>
        /// True when a row matching the entity's key was deleted.
        /// </summary>
        public bool Delete<T>(T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Delete(t);
            }
        }

        public bool Delete<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Delete(ent);
            }
        }

        /// <summary>
        /// Removes every row from T's mapped table.
        /// </summary>
        public bool DeleteAll<T>() where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.DeleteAll<T>();
            }
        }

        /// <summary>
        /// True when the row with the entity's key was found and updated.
        /// </summary>
        public bool Update<T>(T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Update(t);
            }
        }

        public bool Update<T>(List<T> ent) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Update(ent);
            }
        }
    }
}
