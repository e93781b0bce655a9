// Part of the System.Data.OleDb stand-in (SQL Server through OLE DB, not to be had here): the SQL
// Server catalog views the library reads, made as temporary tables of the connection from SQLite's
// own schema before a statement that names them runs. Names match without regard to case; the
// database collation is SQLite's default, BINARY, and a column declared COLLATE NOCASE reports
// NOCASE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Drops and recreates the catalog temp tables on each Refresh, fills the type and database
    /// lists, then walks every table and view in sqlite_master in rowid order, adding its columns
    /// and, for tables, its indexes, and renumbering the connection's ObjectIds to match.
    /// </summary>
    internal static class SqlServerCatalog
    {
        private const string DB_COLLATION = "BINARY";

        private static readonly string[] Tables =
        {
            "INFORMATION_SCHEMA_TABLES (TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT, TABLE_NAME TEXT COLLATE NOCASE, TABLE_TYPE TEXT)",
            "INFORMATION_SCHEMA_COLUMNS (TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT, TABLE_NAME TEXT COLLATE NOCASE, COLUMN_NAME TEXT COLLATE NOCASE, " +
                "ORDINAL_POSITION INT, IS_NULLABLE TEXT, DATA_TYPE TEXT, CHARACTER_MAXIMUM_LENGTH INT, COLLATION_NAME TEXT)",
            "sys_objects (object_id INT, name TEXT COLLATE NOCASE, type TEXT COLLATE RTRIM)",
            "sys_tables (object_id INT, name TEXT COLLATE NOCASE)",
            "sys_views (object_id INT, name TEXT COLLATE NOCASE)",
            "sys_columns (object_id INT, column_id INT, name TEXT COLLATE NOCASE, system_type_id INT, max_length INT, is_nullable INT, collation_name TEXT)",
            "sys_types (system_type_id INT, name TEXT COLLATE NOCASE)",
            "sys_indexes (object_id INT, index_id INT, name TEXT COLLATE NOCASE, is_primary_key INT, is_unique INT, is_unique_constraint INT)",
            "sys_index_columns (object_id INT, index_id INT, column_id INT)",
            "sys_databases (name TEXT COLLATE NOCASE, collation_name TEXT)"
        };

        /// <summary>SQL Server's type name and system_type_id for each type a declared type can map to.</summary>
        private static readonly Dictionary<string, int> TypeIDs = new Dictionary<string, int>
        {
            { "int", 56 }, { "bigint", 127 }, { "smallint", 52 }, { "tinyint", 48 }, { "bit", 104 }, { "decimal", 106 },
            { "money", 60 }, { "float", 62 }, { "datetime", 61 }, { "char", 175 }, { "nchar", 239 }, { "varchar", 167 },
            { "nvarchar", 231 }, { "text", 35 }, { "ntext", 99 }, { "sql_variant", 98 }
        };

        public static void Refresh(OleDbConnection conn)
        {
            SqliteConnection db = conn.Sqlite;
            foreach (string table in Tables)
            {
                string name = table.Substring(0, table.IndexOf(' '));
                SqliteTableDef.Exec(db, "DROP TABLE IF EXISTS temp." + name);
                SqliteTableDef.Exec(db, "CREATE TEMP TABLE " + table);
            }
            foreach (var type in TypeIDs) Insert(db, "sys_types", type.Value, type.Key);
            if (Directory.Exists(conn.ServerFolder))
            {
                // Only the .db files of the server folder are listed, unlike SQL Server, whose
                // sys.databases also lists master, tempdb, model and msdb.
                foreach (string file in Directory.GetFiles(conn.ServerFolder, "*.db").OrderBy(f => f))
                {
                    Insert(db, "sys_databases", Path.GetFileNameWithoutExtension(file), DB_COLLATION);
                }
            }

            conn.ObjectIds.Clear();
            List<object[]> objects = SqliteTableDef.Rows(db, "SELECT type, name, sql FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY rowid");
            long objectID = 0;
            foreach (object[] obj in objects)
            {
                // IDs count up from 1 in sqlite_master order, unlike SQL Server's, so dropping an
                // earlier object shifts the IDs of later ones.
                objectID++;
                bool isTable = (string)obj[0] == "table";
                string name = (string)obj[1];
                conn.ObjectIds[name.ToLowerInvariant()] = objectID;
                Insert(db, "INFORMATION_SCHEMA_TABLES", conn.DatabaseName, "dbo", name, isTable ? "BASE TABLE" : "VIEW");
                Insert(db, "sys_objects", objectID, name, isTable ? "U " : "V ");
                Insert(db, isTable ? "sys_tables" : "sys_views", objectID, name);
                SqliteTableDef def = isTable ? SqliteTableDef.Parse(name, (string)obj[2]) : null;
                List<object[]> columns;
                try
                {
                    columns = SqliteTableDef.Rows(db, "SELECT cid, name, type, \"notnull\" FROM pragma_table_info($p0)", name);
                }
                catch (SqliteException) when (!isTable)
                {
                    // A view whose tables changed under it is still listed, as on SQL Server, without columns.
                    columns = new List<object[]>();
                }
                foreach (object[] col in columns)
                {
                    AddColumn(db, conn.DatabaseName, objectID, name, def, col);
                }
                if (isTable) AddIndexes(db, objectID, def);
            }
        }

        private static void AddColumn(SqliteConnection db, string dbName, long objectID, string table, SqliteTableDef def, object[] col)
        {
            string column = (string)col[1];
            Match m = Regex.Match((string)col[2], @"^\s*(\w+)\s*(?:\(\s*(-?\d+)\s*(?:,\s*\d+\s*)?\))?");
            string type = m.Groups[1].Value.ToLowerInvariant();
            int length = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
            bool isNullable = (long)col[3] == 0;
            switch (type)
            {
                case "integer": type = "int"; break;
                case "numeric": type = "decimal"; break;
                case "real": case "double": type = "float"; break;
                case "date": type = "datetime"; break;
            }
            if (!TypeIDs.ContainsKey(type)) type = "sql_variant";

            object charLength = DBNull.Value, collation = DBNull.Value;
            int maxLength;
            switch (type)
            {
                case "nvarchar": case "nchar": maxLength = length < 0 ? -1 : 2 * length; charLength = length; break;
                case "varchar": case "char": maxLength = length; charLength = length; break;
                // ntext reports a character maximum of int.MaxValue here, unlike SQL Server, which
                // gives 1073741823 for ntext.
                case "text": case "ntext": maxLength = 16; charLength = int.MaxValue; break;
                case "int": case "money": case "datetime": case "float": maxLength = type == "int" ? 4 : 8; break;
                case "bit": case "tinyint": maxLength = 1; break;
                case "smallint": maxLength = 2; break;
                case "bigint": maxLength = 8; break;
                // Every decimal reports 9 bytes, unlike SQL Server, where max_length follows the
                // precision, from 5 to 17.
                case "decimal": maxLength = 9; break;
                default: maxLength = 8016; break;
            }
            if (charLength != DBNull.Value)
            {
                collation = DB_COLLATION;
                int i = def == null ? -1 : def.FindColumn(column);
                Match c = i < 0 ? Match.Empty : Regex.Match(def.Columns[i], @"\bCOLLATE\s+[""\[]?(\w+)", RegexOptions.IgnoreCase);
                if (c.Success) collation = c.Groups[1].Value.ToUpperInvariant();
            }
            long columnID = (long)col[0] + 1;
            Insert(db, "INFORMATION_SCHEMA_COLUMNS", dbName, "dbo", table, column, columnID, isNullable ? "YES" : "NO", type, charLength, collation);
            Insert(db, "sys_columns", objectID, columnID, column, TypeIDs[type], maxLength, isNullable ? 1 : 0, collation);
        }

        /// <summary>
        /// The table's indexes; the primary key's own index is index 1, named as its constraint.
        /// </summary>
        private static void AddIndexes(SqliteConnection db, long objectID, SqliteTableDef def)
        {
            // No index_id 0 row is added for a table without a primary key, unlike SQL Server's
            // sys.indexes, which lists such a heap.
            long nextID = 2;
            foreach (object[] index in SqliteTableDef.Rows(db, "SELECT name, \"unique\", origin FROM pragma_index_list($p0)", def.Name))
            {
                string name = (string)index[0];
                string origin = (string)index[2];
                List<object[]> columns = SqliteTableDef.Rows(db, "SELECT cid, name FROM pragma_index_info($p0) ORDER BY seqno", name);
                long indexID = origin == "pk" ? 1 : nextID++;
                if (origin != "c")
                {
                    List<string> names = columns.Select(c => (string)c[1]).ToList();
                    string constraint = def.Constraints.FirstOrDefault(c => SqliteTableDef.IsPrimaryKey(c) == (origin == "pk") &&
                        SqliteTableDef.ConstraintColumns(c).SequenceEqual(names, StringComparer.OrdinalIgnoreCase));
                    name = (constraint == null ? null : def.ConstraintName(constraint)) ?? (origin == "pk" ? "PK_" + def.Name : name);
                }
                Insert(db, "sys_indexes", objectID, indexID, name, origin == "pk" ? 1 : 0, (long)index[1], origin == "u" ? 1 : 0);
                foreach (object[] column in columns) Insert(db, "sys_index_columns", objectID, indexID, (long)column[0] + 1);
            }
        }

        private static void Insert(SqliteConnection db, string table, params object[] values)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO temp." + table + " VALUES (" + string.Join(", ", values.Select((v, i) => "$p" + i)) + ")";
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
