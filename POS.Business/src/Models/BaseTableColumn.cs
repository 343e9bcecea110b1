/*
 * Describes one table column for generated CREATE TABLE text. DataType lists SQLite's storage
 * classes, and its member names are written into the SQL as they are.
 */
using System;

namespace POS.Business.Models
{
    public class DBTableColumn
    {
        public string Name { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsUnique { get; set; }

        public bool IsNullable { get; set; }

        public DataType Type { get; set; }

        public bool IsForeignKey { get; set; } = false;
    }

    public enum DataType
    {
        NULL, INTEGER, REAL, TEXT, BLOB
    }
}
