/*
 * Builds count and schema SQL by hand and runs it through the base class's ExecuteScalar. The
 * count helpers turn any failure into -1, and Exits looks the table up in sqlite_master.
 * CreateTable(Type) maps an entity's public properties to columns, asks Exits, and only issues
 * CREATE TABLE when the table is absent.
 */
using Dapper.Contrib.Extensions;
using POS.Business.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace POS.Business.Contrib
{
    public class DBManager : DbBaseManager
    {
        private static string EscapeSql(string value) => value?.Replace("'", "''");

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
        public static int GetCount(string TableName,string Propertie,string Vaule)
        {
            try
            {
                // Only the value is escaped and quoted. Table and column names go in as given, so
                // they must be plain identifiers.
                var strsql = "select count(*) from " + TableName+ " where "+ Propertie + " = '"+EscapeSql(Vaule)+"';";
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
        /// 判断表是否存在
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static bool Exits(string TableName)
        {
            // The name is lower-cased before it is compared with sqlite_master.name. A non-numeric
            // result makes int.Parse throw instead of returning false.
            var strsql = "select COUNT(*) from sqlite_master where type='table' AND name = '" + EscapeSql(TableName.ToLower()) + "';";
            var reuslt = ExecuteScalar(strsql);
            return int.Parse(reuslt.ToString()) == 1;
        }


        /// <summary>
        /// Every column is TEXT, and the key column is also NOT NULL. For example, table t with
        /// columns A and B and key A gives CREATE TABLE "t" ("A" TEXT NOT NULL,"B" TEXT,PRIMARY KEY
        /// ("A")). The key clause is added whenever the key name occurs as a substring of any built
        /// definition.
        /// </summary>
        public static void CreateTable(string TableName,List<string> cols, string primaryKey)
        {
            var ss = new List<string>();
            foreach (var e in cols)
            {
                var s = $"\"{e}\" TEXT";
                if (e == primaryKey)
                {
                    s += " NOT NULL";
                }
                ss.Add(s);
            }
            if (!string.IsNullOrEmpty(primaryKey) && ss.Any(x => x.Contains(primaryKey)))
            {
                ss.Add($"PRIMARY KEY (\"{primaryKey}\")");
            }

            var sql = $"CREATE TABLE \"{TableName}\" ({string.Join(",", ss)})";
            ExecuteScalar(sql);
        }


        public static void CreateTable<T>() where T:new()
        {
            var result = new T();
            var type = result.GetType();
            var tableAttr = type.GetCustomAttribute<TableAttribute>();
        }

        public static void CreateTable(string TableName,List<DBTableColumn> columns)
        {
            var ss = new List<string>();
            foreach (var e in columns)
            {
                var s = new StringBuilder();
                s.Append(e.Name);
                s.Append(" ");
                s.Append(e.Type.ToString());
                s.Append(" ");
                if (e.IsPrimaryKey)
                {
                    s.Append("NOT NULL");
                }
            }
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
                    var ss = new List<string>();
                    foreach (var e in DBCollection)
                    {
                        var s = $"\"{e.Name}\" {e.Type}";
                        if (e.IsPrimaryKey)
                        {
                            s += " NOT NULL";
                        }
                        ss.Add(s);
                    }
                    // Every property marked with an attribute named ExplicitKeyAttribute gets NOT
                    // NULL, but Find puts only the first one into the PRIMARY KEY clause. For
                    // example, an [ExplicitKey] string Id plus a byte[] Photo gives ("Id" TEXT NOT
                    // NULL,"Photo" BLOB,PRIMARY KEY ("Id")).
                    var prim = DBCollection.Find(x => x.IsPrimaryKey == true);
                    if(prim != null)
                    {
                        ss.Add($"PRIMARY KEY (\"{prim.Name}\")");
                    }
                    // The table takes the CLR type name, not any name given in the TableAttribute.
                    var sql = $@"CREATE TABLE ""{type.Name}"" ({string.Join(",", ss)})";
                    ExecuteScalar(sql);
                }
                return DBCollection;
            }
            return null;
        }
    }
}
