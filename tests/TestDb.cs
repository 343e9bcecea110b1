using POS.Business;
using System;
using System.Linq;

namespace POS.Tests
{
    /// <summary>
    /// Test helper: empties the program's SQLite file and makes tables from row classes, as the sync does.
    /// </summary>
    static class TestDb
    {
        public static void Reset(params Type[] rowTypes)
        {
            var tables = DbBaseManager.Query<TableName>("SELECT name FROM sqlite_master WHERE type='table'");
            foreach (var table in tables)
                DbBaseManager.Execute($"DROP TABLE \"{table.name}\"");
            foreach (var type in rowTypes)
                DBManager.CreateTable(type);
        }

        class TableName
        {
            public string name { get; set; }
        }
    }
}
