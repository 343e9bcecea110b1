/*
 * Stand-in for Dapper.Contrib.Extensions, written for this program (Dapper.Contrib is not served here).
 * Only what the program calls: [Table], [ExplicitKey], and GetAll, Insert, Update, Delete (an item or
 * a list) and DeleteAll on IDbConnection, over plain Dapper. The table is the [Table] value, else the
 * class name; the columns are the public properties; the key is the [ExplicitKey] property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) { Name = tableName; }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        public static IEnumerable<T> GetAll<T>(this IDbConnection connection) where T : class
        {
            return connection.Query<T>($"SELECT * FROM {TableName(typeof(T))}");
        }

        /// <summary>
        /// Inserts the item, or each item of a list; gives the number of rows inserted.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entityToInsert) where T : class
        {
            return ForEach(entityToInsert, item =>
            {
                var columns = Columns(item.GetType());
                var sql = $"INSERT INTO {TableName(item.GetType())} ({string.Join(",", columns.Select(p => p.Name))}) VALUES ({string.Join(",", columns.Select(p => "@" + p.Name))})";
                return connection.Execute(sql, Parameters(item, columns));
            });
        }

        /// <summary>
        /// Updates the columns other than the key, where the key matches; true when a row changed.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entityToUpdate) where T : class
        {
            return ForEach(entityToUpdate, item =>
            {
                var key = Key(item.GetType());
                var columns = Columns(item.GetType());
                var sets = columns.Where(p => p != key).Select(p => $"{p.Name}=@{p.Name}");
                var sql = $"UPDATE {TableName(item.GetType())} SET {string.Join(",", sets)} WHERE {key.Name}=@{key.Name}";
                return connection.Execute(sql, Parameters(item, columns));
            }) > 0;
        }

        /// <summary>
        /// Deletes the row of the item's key, or of each item of a list; true when a row went.
        /// </summary>
        public static bool Delete<T>(this IDbConnection connection, T entityToDelete) where T : class
        {
            return ForEach(entityToDelete, item =>
            {
                var key = Key(item.GetType());
                var sql = $"DELETE FROM {TableName(item.GetType())} WHERE {key.Name}=@{key.Name}";
                return connection.Execute(sql, Parameters(item, new[] { key }));
            }) > 0;
        }

        public static bool DeleteAll<T>(this IDbConnection connection) where T : class
        {
            return connection.Execute($"DELETE FROM {TableName(typeof(T))}") > 0;
        }

        private static long ForEach(object entity, Func<object, int> action)
        {
            if (entity is IEnumerable list && !(entity is string))
            {
                long count = 0;
                foreach (var item in list)
                    count += action(item);
                return count;
            }
            return action(entity);
        }

        private static string TableName(Type type)
        {
            return type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
        }

        private static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.First()).ToArray();
        }

        private static PropertyInfo Key(Type type)
        {
            return Columns(type).FirstOrDefault(p => p.GetCustomAttribute<ExplicitKeyAttribute>() != null)
                ?? throw new DataException($"{type.Name} has no [ExplicitKey] property");
        }

        private static DynamicParameters Parameters(object item, IEnumerable<PropertyInfo> columns)
        {
            var parameters = new DynamicParameters();
            foreach (var p in columns)
                parameters.Add(p.Name, p.GetValue(item));
            return parameters;
        }
    }
}
