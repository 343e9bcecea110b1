/*
 * Runs caller-supplied SQL through Dapper. Each method takes an IDbConnection from GetDbConnection
 * inside a using block, makes one Dapper call and disposes the connection. Add, Delete and Update
 * differ only in name, because the SQL text decides what happens. The connection string is read
 * from the INI key sqlStr.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using POS.Business.Model;
using POS.Common;
using POS.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace POS.Business.DBContext
{
    public partial class MySqlDBContext : IDBContext
    {
        public SqlDapperUtil SqlDapper { get;private set; }
      
        public string ConnectionString = INI.Read("sqlStr");
        static string connName = "Mysql";

        public MySqlDBContext()
        {
            ConnectionString = INI.Read("sqlStr");
            SqlDapper = new SqlDapperUtil("mysql");
        }


     

        private IDbConnection GetDbConnection()
        {
            return SqlDapper.GetDbConnection();
        }

        #region MyRegion

        public int Add<T>(string sql, T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        /// <summary>
        /// Given a list, Dapper runs the statement once per element and returns the summed
        /// affected-row count.
        /// </summary>
        public int Add<T>(string sql, List<T> t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        public int Delete<T>(string sql, T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        public int Delete<T>(string sql, List<T> t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        public int Update<T>(string sql, T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        public int Update<T>(string sql, List<T> t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Execute(sql, t);
            }
        }
        /// <summary>
        /// Selects from a table named exactly like T.
        /// </summary>
        public List<T> Query<T>() where T : TFBase
        {
            string sql = "select * from " + typeof(T).Name;
            return Query<T>(sql);
        }
        public List<T> Query<T>(string sql) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Query<T>(sql).ToList();
            }
        }
        /// <summary>
        /// t also serves as the parameter object. SingleOrDefault gives null for no row and throws
        /// if several rows match.
        /// </summary>
        public T Query<T>(string sql, T t) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Query<T>(sql, t).SingleOrDefault();
            }
        }
        public List<T> Query<T>(string sql, int[] ids) where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.Query<T>(sql, new { ids }).ToList();
            }
        }
        /// <summary>
        /// Dapper.Contrib's GetAll reads every row of the table mapped to T.
        /// </summary>
        public List<T> GetAll<T>() where T : class
        {
            using (IDbConnection conn = GetDbConnection())
            {
                return conn.GetAll<T>().ToList();
            }
        }
        #endregion
    }
}
