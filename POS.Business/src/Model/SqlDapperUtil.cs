using MySql.Data.MySqlClient;
using POS.Common;
using System;
using System.Data;
using System.Data.SQLite;

namespace POS.Business.Model
{
    /// <summary>
    /// Opens connections to the local store: "sqlite" is the file FileAndFolderConstants.DbPath,
    /// "mysql" the connection string under sqlStr in pos.ini.
    /// </summary>
    public class SqlDapperUtil
    {
        private readonly string kind;

        public SqlDapperUtil(string kind)
        {
            this.kind = kind;
        }

        /// <summary>
        /// A new open connection; the caller disposes it.
        /// </summary>
        public IDbConnection GetDbConnection()
        {
            IDbConnection conn;
            switch (kind)
            {
                case "sqlite":
                    conn = new SQLiteConnection($"Data Source={FileAndFolderConstants.DbPath}");
                    break;
                case "mysql":
                    conn = new MySqlConnection(INI.Read("sqlStr"));
                    break;
                default:
                    throw new NotSupportedException(kind);
            }
            conn.Open();
            return conn;
        }
    }
}
