// Part of the System.Data.OleDb stand-in (SQL Server through OLE DB, not to be had here): a SQLite
// table's definition, read from its CREATE TABLE text, and the rebuild that SQLite documents for
// the changes its ALTER TABLE cannot make (new table, copy the rows, drop the old, rename,
// recreate its indexes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class SqliteTableDef
    {
        private const string IDENT = @"(\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|`[^`]*`|[^\s(),]+)";
        private const string REBUILD_TABLE = "__cynezo_rebuild";

        public string Name { get; private set; }
        public List<string> Columns { get; } = new List<string>();
        public List<string> Constraints { get; } = new List<string>();

        /// <summary>The table's definition, or null when there is no such table.</summary>
        public static SqliteTableDef Load(SqliteConnection conn, string table)
        {
            List<object[]> rows = Rows(conn, "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = $p0 COLLATE NOCASE", table);
            return rows.Count == 0 ? null : Parse((string)rows[0][0], (string)rows[0][1]);
        }

        public static SqliteTableDef Parse(string name, string createSql)
        {
            SqliteTableDef def = new SqliteTableDef { Name = name };
            int open = createSql.IndexOf('(');
            int close = createSql.LastIndexOf(')');
            foreach (string item in SplitTopLevel(createSql.Substring(open + 1, close - open - 1), ','))
            {
                if (item.Trim() == "") continue;
                if (Regex.IsMatch(item, @"^\s*(CONSTRAINT|PRIMARY|UNIQUE|CHECK|FOREIGN)\b", RegexOptions.IgnoreCase)) def.Constraints.Add(item.Trim());
                else def.Columns.Add(item.Trim());
            }
            return def;
        }

        /// <summary>Splits text at each separator that is outside parentheses, quotes and brackets.</summary>
        public static List<string> SplitTopLevel(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '`') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }

        public static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static string Unquote(string name)
        {
            name = name.Trim();
            if (name.Length >= 2 && name[0] == '[' && name[name.Length - 1] == ']') return name.Substring(1, name.Length - 2).Replace("]]", "]");
            if (name.Length >= 2 && (name[0] == '"' || name[0] == '`') && name[name.Length - 1] == name[0]) return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
            return name;
        }

        /// <summary>The name a column definition starts with.</summary>
        public static string ItemName(string item)
        {
            return Unquote(Regex.Match(item, @"^\s*" + IDENT).Groups[1].Value);
        }

        /// <summary>
        /// The name of a table constraint as SQL Server reports it: the CONSTRAINT name, or PK_table
        /// for an unnamed primary key; null otherwise.
        /// </summary>
        public string ConstraintName(string constraint)
        {
            Match m = Regex.Match(constraint, @"^\s*CONSTRAINT\s*" + IDENT, RegexOptions.IgnoreCase);
            if (m.Success) return Unquote(m.Groups[1].Value);
            return IsPrimaryKey(constraint) ? "PK_" + Name : null;
        }

        public static bool IsPrimaryKey(string constraint)
        {
            return Regex.IsMatch(constraint, @"\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase);
        }

        /// <summary>The columns a PRIMARY KEY or UNIQUE constraint lists.</summary>
        public static List<string> ConstraintColumns(string constraint)
        {
            Match m = Regex.Match(constraint, @"\b(?:KEY|UNIQUE)\s*\((.*)\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) return new List<string>();
            return SplitTopLevel(m.Groups[1].Value, ',').Select(ItemName).ToList();
        }

        public int FindColumn(string column)
        {
            return Columns.FindIndex(c => ItemName(c).Equals(column, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Rebuilds the table under this definition, keeping the rows of the columns that stay.</summary>
        public void Save(SqliteConnection conn)
        {
            List<string> indexSql = Strings(conn, "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = $p0 COLLATE NOCASE AND sql IS NOT NULL", Name);
            List<string> oldColumns = Strings(conn, "SELECT name FROM pragma_table_info($p0)", Name);
            Exec(conn, "PRAGMA legacy_alter_table = ON");
            try
            {
                Exec(conn, "CREATE TABLE [" + REBUILD_TABLE + "] (\n  " + string.Join(",\n  ", Columns.Concat(Constraints)) + "\n)");
                List<string> kept = Strings(conn, "SELECT name FROM pragma_table_info($p0)", REBUILD_TABLE)
                    .Where(c => oldColumns.Contains(c, StringComparer.OrdinalIgnoreCase))
                    .Select(Bracket).ToList();
                string bracketed = Bracket(Name);
                Exec(conn, "INSERT INTO [" + REBUILD_TABLE + "] (" + string.Join(", ", kept) + ") SELECT " + string.Join(", ", kept) + " FROM " + bracketed);
                Exec(conn, "DROP TABLE " + bracketed);
                Exec(conn, "ALTER TABLE [" + REBUILD_TABLE + "] RENAME TO " + bracketed);
                foreach (string sql in indexSql) Exec(conn, sql);
            }
            finally
            {
                Exec(conn, "PRAGMA legacy_alter_table = OFF");
            }
        }

        private static List<string> Strings(SqliteConnection conn, string sql, string name)
        {
            return Rows(conn, sql, name).Select(r => (string)r[0]).ToList();
        }

        internal static void Exec(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The rows of a query whose values are bound as $p0, $p1 and so on.</summary>
        internal static List<object[]> Rows(SqliteConnection conn, string sql, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
