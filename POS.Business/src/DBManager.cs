using POS.Business.Models;
using POS.Common.Extensions;
using POS.Data.DB;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using Dapper.Contrib.Extensions;

namespace POS.Business
{
    /// <summary>
    /// Schema and utility operations on the local database.
    /// </summary>
    public class DBManager : DbBaseManager
    {
        /// <summary>
        /// The table name goes in unquoted. -1 comes back when the query throws, yields null, or
        /// gives a result that does not parse as an int.
        /// </summary>
        public static int GetCount(string tableName)
        {
            try
            {
                var strsql = "SELECT COUNT(*) FROM " + tableName + ";";
                var reuslt = ExecuteScalar(strsql);
                if (int.TryParse(reuslt.ToString(), out int count))
                    return count;
                else
                    return -1;
            }
            catch (Exception)
            {

                return -1;
            }
        }
        /// <summary>
        /// 查询相关的记录数
        /// </summary>
        /// <returns></returns>
        public static int GetCount(string TableName, string Propertie, string Vaule)
        {
            var sql = $"select count(*) from {TableName} where {Propertie}='{SqlEscape(Vaule)}';";
            object obj = ExecuteScalar(sql);
            // This throws if the scalar result is null. -1 means the count could not be parsed.
            if (Int32.TryParse(obj.ToString(), out int count))
            {
                return count;
            }
            else
            {
                return -1; 
            }
        }

        /// <summary>
        ///  查询某个表是否存在
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static bool Exits(string TableName)
        {
            // Names match without regard to case, as SQLite itself resolves table names.
            string sql = $"select COUNT(*) from sqlite_master where type='table' AND name = '{SqlEscape(TableName)}' COLLATE NOCASE;";
            object obj = DbBaseManager.ExecuteScalar(sql);
            return (Int32.Parse(obj.ToString()) == 1);
        }
        /// <summary>
        /// 创建数据库表
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static void CreateTable(string TableName, List<string> cols, string primaryKey)
        {
            var colsstr = new List<string>();
            foreach (var item in cols)
            {
                // Every column is created as quoted TEXT. Only the primary key column gets NOT
                // NULL.
                var col = $"\"{item}\" TEXT";
                if (item == primaryKey)
                {
                    col += $" NOT NULL";
                }
                colsstr.Add(col);
            }
            // Contains is a substring test, so a column whose name merely includes the key name
            // also passes.
            if (!string.IsNullOrEmpty(primaryKey) && colsstr.Any(x => x.Contains(primaryKey)))
            {
                colsstr.Add($"PRIMARY KEY (\"{primaryKey}\")");
            }
            string sql = $"CREATE TABLE \"{TableName}\" ({string.Join(",", colsstr)})";
            DbBaseManager.ExecuteScalar(sql);
        }

        /// <summary>
        /// 表增加列
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        public static bool TableAddColumn(string TableName, string ColumnName)
        {
            try
            {
                // Added columns are always TEXT. Any failure, including "duplicate column", gives
                // false.
                string sql = $"ALTER TABLE {TableName} ADD COLUMN {ColumnName} TEXT";
                DbBaseManager.ExecuteScalar(sql);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// 表增加列
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Col"></param>
        /// <returns></returns>
        public static bool TableAddColumn(string TableName, DBTableColumn Col)
        {
            try
            {
                // Col.Type is written as its ToString text. When only Name is set, the type is
                // whatever the model defaults to.
                string sql = $"ALTER TABLE {TableName} ADD COLUMN {Col.Name} {Col.Type}";
                DbBaseManager.ExecuteScalar(sql);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// 获取收银的最后更新时间
        /// </summary>
        /// <returns></returns>
        public static string GetMaxUpdate(string TableName, string updatetimeColName = "UPDATETIME")
        {
            DateTime last = DateTime.MinValue;
            try
            {
                // The selected column is always UPDATETIME; only the ORDER BY uses the parameter.
                string strWhere = $"SELECT UPDATETIME FROM \'{TableName}\' ORDER BY {updatetimeColName} DESC";
                var latest = ExecuteScalar(strWhere)?.ToString();

                if (latest == null)
                {
                    last = DateTime.MinValue;
                }
                else if (long.TryParse(latest, out long milliseconds))
                {
                    last = milliseconds.ToDateTime();
                }
                else if (DateTime.TryParse(latest, out last))
                {
                }
                else
                {
                    // Text that is neither whole-number milliseconds nor a date falls back to the
                    // current time.
                    last = DateTime.Now;
                }
            }
            catch (Exception) { }
            return DateFormat(last);
        }

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static void CreateTable(string TableName, List<DBTableColumn> columns)
        {
            var colsstr = new List<string>();
            foreach (var item in columns)
            {
                var strval = new StringBuilder();
                strval.Append($"{item.Name}");
                strval.Append($" {item.Type.ToString()} ");
                if (item.IsPrimaryKey)
                {
                    strval.Append($"NOT NULL");
                }
            }
        }

        public static void CreateTable<T>() where T:new()
        {
            var result = new T();
            var type = result.GetType();
            var tableAttr = type.GetCustomAttribute<TableAttribute>();
        }

        /// <summary>
        /// Returns null unless the type carries an attribute whose class name is TableAttribute.
        /// Otherwise the column list is returned whether or not a table was created.
        /// </summary>
        public static List<DBTableColumn> CreateTable(Type type)
        {
            if (type.CustomAttributes.ToList().Any(x => x.AttributeType.Name == "TableAttribute"))   //实体类中是否存在做数据表特性
            {
                List<DBTableColumn> DBCollection = new List<DBTableColumn>();
                foreach (PropertyInfo property in type.GetProperties())
                {
                    //把实体中的所有属性类型和数据表的字段类型一一对应
                    DBTableColumn dbModel = new DBTableColumn()
                    {
                        Name = property.Name,
                        IsNullable = false,
                        IsPrimaryKey = property.CustomAttributes.ToList().Any(x => x.AttributeType.Name == "ExplicitKeyAttribute"),
                        Type = DataType.TEXT
                    };
                    // Only byte[] properties become BLOB; every other type, numbers included,
                    // becomes TEXT.
                    switch (property.PropertyType.Name)
                    {
                        case "Byte[]":
                            dbModel.Type = DataType.BLOB;
                            break;
                        default:
                            dbModel.Type = DataType.TEXT;
                            break;
                    }
                    DBCollection.Add(dbModel);
                }
                if (!Exits(type.Name))
                {
                    var colsstr = new List<string>();
                    foreach (var column in DBCollection)
                    {
                        var col = $"\"{column.Name}\" {column.Type}";
                        if (column.IsPrimaryKey)
                        {
                            col += " NOT NULL";
                        }
                        colsstr.Add(col);
                    }
                    // Every property marked with an attribute named ExplicitKeyAttribute gets NOT
                    // NULL, but Find puts only the first one into the PRIMARY KEY clause. For
                    // example, an [ExplicitKey] string Id plus a byte[] Photo gives ("Id" TEXT NOT
                    // NULL,"Photo" BLOB,PRIMARY KEY ("Id")).
                    var prim = DBCollection.Find(x => x.IsPrimaryKey == true);
                    if(prim != null)
                    {
                        colsstr.Add($"PRIMARY KEY (\"{prim.Name}\")");
                    }
                    // The table takes the CLR type name, not any name given in the TableAttribute.
                    var sql = $@"CREATE TABLE ""{type.Name}"" ({string.Join(",", colsstr)})";
                    ExecuteScalar(sql);
                }
                return DBCollection;
            }
            return null;
        }
    }
}
