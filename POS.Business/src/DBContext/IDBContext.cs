/*
 * Contract that the SQLite and MySQL contexts declare: raw SQL query, execute and scalar calls,
 * plus entity insert, update and delete. Inserts return a long, updates and deletes a bool, and
 * Execute an int affected-row count.
 */
using System.Collections.Generic;
using POS.Business.Model;

namespace POS.Business.DBContext
{
    public interface IDBContext
    {
        SqlDapperUtil SqlDapper { get;}

        List<T> GetAll<T>() where T : class;

        List<T> Query<T>(string sql) where T : class;


        #region Execute

        int Execute(string sql);

        object ExecuteScalar(string sql);

        #endregion

        #region Insert

        long Insert<T>(T t) where T : class;

        long Insert<T>(List<T> ent) where T : class;

        #endregion



        #region Delete

        bool Delete<T>(T t) where T : class;

        bool Delete<T>(List<T> ent) where T : class;

        bool DeleteAll<T>() where T : class;

        #endregion

        #region Update

        bool Update<T>(T t) where T : class;

        bool Update<T>(List<T> ent) where T : class;

        #endregion
    }
}
