// Part of the System.Data.OleDb stand-in (SQL Server through OLE DB, not to be had here): turns
// SQLite's values into the types SQL Server gives, so integers that fit come back as int, as from
// SQL Server's int columns, COUNT(*) and CASE.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class SqlServerResults
    {
        internal static object ToSqlServerValue(object value)
        {
            if (value is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
            return value;
        }

        /// <summary>
        /// Reads a result set into a table. A column whose values are all integers that fit is int;
        /// a column of one other type keeps it; a column of mixed types is text.
        /// </summary>
        internal static DataTable ReadTable(SqliteDataReader reader, string tableName)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            DataTable table = new DataTable(tableName);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (name == "") name = "Column" + (i + 1);
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++) unique = name + n;
                table.Columns.Add(unique, ColumnType(rows, i));
            }
            foreach (object[] values in rows)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < values.Length; i++)
                {
                    object value = values[i];
                    if (value != DBNull.Value && value.GetType() != table.Columns[i].DataType)
                    {
                        value = table.Columns[i].DataType == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture) : ToSqlServerValue(value);
                    }
                    row[i] = value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static Type ColumnType(List<object[]> rows, int column)
        {
            Type type = null;
            bool fitsInt = true;
            foreach (object[] values in rows)
            {
                object value = values[column];
                if (value == DBNull.Value) continue;
                if (type != null && type != value.GetType()) return typeof(string);
                type = value.GetType();
                if (value is long l && (l < int.MinValue || l > int.MaxValue)) fitsInt = false;
            }
            if (type == null) return typeof(string);
            if (type == typeof(long) && fitsInt) return typeof(int);
            return type;
        }
    }
}
