// Part of the System.Data.OleDb stand-in (SQL Server through OLE DB, not to be had here): turns the
// T-SQL that the library writes into statements SQLite takes, and carries out itself the SQL Server
// statements that SQLite has no form for. String literals' and bracketed names' contents are left
// alone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class SqlServerDialect
    {
        private const string IDENT = @"(\[(?:[^\]]|\]\])*\]|\w+)";
        private const string LITERAL = "\u0001(\\d+)\u0002";
        private const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>One statement: SQLite text to run, or an action carried out on the connection.</summary>
        internal class Statement
        {
            public string Sql;
            public bool NeedsCatalog;
            public Action<OleDbConnection> Native;
            /// <summary>Other databases of the server that the statement names, to be attached under their own names.</summary>
            public List<string> Databases = new List<string>();
        }

        /// <summary>currentDatabase is the connection's database: three-part names in it lose their prefix.</summary>
        public static List<Statement> Translate(string text, string currentDatabase)
        {
            // String literals are masked while the text is rewritten, so nothing inside them changes.
            // A bracketed name is matched first where it starts first, so a ' inside it is no literal.
            List<string> literals = new List<string>();
            string masked = Regex.Replace(text, @"\[(?:[^\]]|\]\])*\]|'(?:[^']|'')*'", m =>
            {
                if (m.Value[0] == '[') return m.Value;
                literals.Add(m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0002";
            });
            // As in a SQL Server batch, a statement may also end where a line outside parentheses starts the next one.
            string batch = Regex.Replace(masked, @"^(?=[ \t]*(?:SET\s+\w+\s+(?:ON|OFF)\s*$|CREATE\s|ALTER\s|DROP\s|INSERT\s|UPDATE\s|DELETE\s))",
                m => masked.Take(m.Index).Sum(c => c == '(' ? 1 : c == ')' ? -1 : 0) == 0 ? ";" : "", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            List<Statement> statements = new List<Statement>();
            foreach (string part in SqliteTableDef.SplitTopLevel(batch, ';'))
            {
                if (part.Trim() != "") statements.Add(TranslateOne(part.Trim(), literals, currentDatabase));
            }
            return statements;
        }

        private static Statement TranslateOne(string s, List<string> literals, string currentDatabase)
        {
            s = Regex.Replace(s, @"\{\s*ts\s*(" + LITERAL + @")\s*\}", "$1", IC);
            s = Regex.Replace(s, @"(?<![\w\]])N(" + LITERAL + ")", "$1");
            Func<string, string> unmask = x => Regex.Replace(x, LITERAL, m => literals[int.Parse(m.Groups[1].Value)]);
            Func<int, string> literalValue = i => { string l = literals[i]; return l.Substring(1, l.Length - 2).Replace("''", "'"); };
            // A date literal cast to datetime is stored as the library writes dates: yyyy-MM-dd HH:mm:ss[.fff].
            s = Regex.Replace(s, @"\bCAST\s*\(\s*(" + LITERAL + @")\s+AS\s+DATETIME\s*\)", m =>
            {
                int i = int.Parse(m.Groups[2].Value);
                literals[i] = "'" + DateTime.Parse(literalValue(i), CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture) + "'";
                return m.Groups[1].Value;
            }, IC);
            // A + beside a string literal joins text.
            s = Regex.Replace(s, "(" + LITERAL + @")\s*\+", "$1 ||");
            s = Regex.Replace(s, @"\+(\s*" + LITERAL + ")", "||$1");
            // [db].dbo.[table]: the current database is SQLite's main one; another is attached by its name.
            List<string> databases = new List<string>();
            s = Regex.Replace(s, @"(?<![\w\]\.])" + IDENT + @"\s*\.\s*(?:dbo|\[dbo\])?\s*\.\s*(?=[\[\w])", m =>
            {
                string database = SqliteTableDef.Unquote(m.Groups[1].Value);
                if (database.Equals(currentDatabase, StringComparison.OrdinalIgnoreCase)) return "";
                databases.Add(database);
                return SqliteTableDef.Bracket(database) + ".";
            }, IC);
            s = Regex.Replace(s, @"\[dbo\]\.", "", IC);
            // Storage options of scripted tables and indexes have no SQLite form.
            s = Regex.Replace(s, @"\bWITH\s*\([^()]*\)|\bON\s+\[PRIMARY\]", "", IC);

            Match m2;
            if ((m2 = Regex.Match(s, @"^CREATE\s+DATABASE\s+" + IDENT + @"\s*$", IC)).Success)
            {
                string name = SqliteTableDef.Unquote(m2.Groups[1].Value);
                return new Statement { Native = conn => CreateDatabase(conn, name) };
            }
            if (Regex.IsMatch(s, @"^(ALTER\s+DATABASE\b|SET\s+\w+\s+(ON|OFF)$)", IC))
            {
                return new Statement { Native = conn => { } };
            }
            if ((m2 = Regex.Match(s, @"^(?:EXEC(?:UTE)?\s+)?sp_rename\s+" + LITERAL + @"\s*,\s*" + LITERAL, IC)).Success)
            {
                string target = literalValue(int.Parse(m2.Groups[1].Value));
                int dot = target.IndexOf('.');
                string sql = "ALTER TABLE " + SqliteTableDef.Bracket(SqliteTableDef.Unquote(target.Substring(0, dot))) + " RENAME COLUMN " +
                    SqliteTableDef.Bracket(SqliteTableDef.Unquote(target.Substring(dot + 1))) + " TO " + SqliteTableDef.Bracket(literalValue(int.Parse(m2.Groups[2].Value)));
                return SchemaChange(sql);
            }
            if ((m2 = Regex.Match(s, @"^ALTER\s+TABLE\s+" + IDENT + @"\s+DROP\s+COLUMN\s+" + IDENT, IC)).Success)
            {
                string table = SqliteTableDef.Unquote(m2.Groups[1].Value), column = SqliteTableDef.Unquote(m2.Groups[2].Value);
                Statement drop = SchemaChange(unmask(s));
                return new Statement { Native = conn =>
                {
                    // As on SQL Server, a column that an index or key covers is not dropped.
                    List<object[]> indexes = SqliteTableDef.Rows(conn.Sqlite, "SELECT il.name FROM pragma_index_list($p0) AS il, pragma_index_info(il.name) AS ii WHERE ii.name = $p1 COLLATE NOCASE", table, column);
                    if (indexes.Count > 0) throw new InvalidOperationException("The index '" + indexes[0][0] + "' is dependent on column '" + column + "'. ALTER TABLE DROP COLUMN " + column + " failed because one or more objects access this column.");
                    drop.Native(conn);
                } };
            }
            if ((m2 = Regex.Match(s, @"^DROP\s+INDEX\s+" + IDENT + @"\s*\.\s*" + IDENT + @"\s*$", IC)).Success)
            {
                return new Statement { Sql = "DROP INDEX " + m2.Groups[2].Value };
            }
            if ((m2 = Regex.Match(s, @"^ALTER\s+TABLE\s+" + IDENT + @"\s+DROP\s+CONSTRAINT\s+" + IDENT + @"\s*$", IC)).Success)
            {
                string table = SqliteTableDef.Unquote(m2.Groups[1].Value), name = SqliteTableDef.Unquote(m2.Groups[2].Value);
                return new Statement { Native = conn => DropConstraint(conn, table, name) };
            }
            if ((m2 = Regex.Match(s, @"^ALTER\s+TABLE\s+" + IDENT + @"\s+ADD\s+(CONSTRAINT\s*" + IDENT + @"\s*(?:PRIMARY\s+KEY|UNIQUE).*)$", IC)).Success)
            {
                string table = SqliteTableDef.Unquote(m2.Groups[1].Value), constraint = unmask(RewriteTypes(m2.Groups[2].Value));
                return new Statement { Native = conn => ChangeTable(conn, table, def => def.Constraints.Add(constraint)) };
            }
            if ((m2 = Regex.Match(s, @"^ALTER\s+TABLE\s+" + IDENT + @"\s+ALTER\s+COLUMN\s+" + IDENT + @"\s+(.*)$", IC)).Success)
            {
                string table = SqliteTableDef.Unquote(m2.Groups[1].Value), column = SqliteTableDef.Unquote(m2.Groups[2].Value);
                string definition = SqliteTableDef.Bracket(column) + " " + unmask(RewriteTypes(m2.Groups[3].Value));
                return new Statement { Native = conn => ChangeTable(conn, table, def =>
                {
                    int i = def.FindColumn(column);
                    if (i < 0) throw new InvalidOperationException("Invalid column name '" + column + "'.");
                    def.Columns[i] = definition;
                }) };
            }

            s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", IC);
            s = RemoveDoubleParentheses(s);
            s = Regex.Replace(s, @"\bINFORMATION_SCHEMA\.(\w+)", "INFORMATION_SCHEMA_$1", IC);
            s = Regex.Replace(s, @"(?<![\w\.\]])sys\.(\w+)", "sys_$1", IC);
            s = RewriteTypes(s);
            s = Regex.Replace(s, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", IC);
            s = Regex.Replace(s, @"\bOFFSET\s+(\d+)\s+ROWS\s+FETCH\s+NEXT\s+(\d+)\s+ROWS\s+ONLY\b", "LIMIT $2 OFFSET $1", IC);
            s = RewriteTop(s);
            bool needsCatalog = Regex.IsMatch(s, @"\b(sys_\w+|INFORMATION_SCHEMA_\w+|OBJECT_ID\s*\()", IC);
            return new Statement { Sql = unmask(s), NeedsCatalog = needsCatalog, Databases = databases };
        }

        /// <summary>
        /// A column drop or rename, which SQL Server makes under views that read the table: SQLite's
        /// check of every view against the changed schema is turned off while it runs.
        /// </summary>
        private static Statement SchemaChange(string sql)
        {
            return new Statement { Native = conn =>
            {
                SqliteTableDef.Exec(conn.Sqlite, "PRAGMA writable_schema = ON");
                try { SqliteTableDef.Exec(conn.Sqlite, sql); }
                finally { SqliteTableDef.Exec(conn.Sqlite, "PRAGMA writable_schema = OFF"); }
            } };
        }

        /// <summary>Column types as SQLite takes them: no brackets around a type name, (MAX) as (-1), no CLUSTERED.</summary>
        private static string RewriteTypes(string s)
        {
            s = Regex.Replace(s, @"(\]\s*)\[(int|bigint|smallint|tinyint|bit|decimal|numeric|money|float|real|datetime|date|char|nchar|varchar|nvarchar|text|ntext)\]", "$1$2", IC);
            s = Regex.Replace(s, @"\(\s*MAX\s*\)", "(-1)", IC);
            return Regex.Replace(s, @"\b(NON)?CLUSTERED\b", "", IC);
        }

        /// <summary>exists((select ...)) becomes exists(select ...).</summary>
        private static string RemoveDoubleParentheses(string s)
        {
            Match m;
            while ((m = Regex.Match(s, @"\bEXISTS\s*\(\s*(\()", IC)).Success)
            {
                int open = m.Groups[1].Index, close = MatchingClose(s, open + 1);
                if (close < 0) break;
                s = s.Remove(close, 1).Remove(open, 1);
            }
            return s;
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, at the end of that select's scope.</summary>
        private static string RewriteTop(string s)
        {
            MatchCollection matches = Regex.Matches(s, @"\bSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\s", IC);
            foreach (Match m in matches.Cast<Match>().Reverse())
            {
                int end = MatchingClose(s, m.Index + m.Length);
                if (end < 0) end = s.Length;
                s = s.Insert(end, " LIMIT " + m.Groups[2].Value + " ");
                s = s.Remove(m.Index, m.Length).Insert(m.Index, "SELECT" + m.Groups[1].Value + " ");
            }
            return s;
        }

        /// <summary>The index of the ')' that closes the scope starting at from, or -1.</summary>
        private static int MatchingClose(string s, int from)
        {
            int depth = 0;
            for (int i = from; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && depth-- == 0) return i;
            }
            return -1;
        }

        private static void CreateDatabase(OleDbConnection conn, string name)
        {
            string path = Path.Combine(conn.ServerFolder, name + ".db");
            if (File.Exists(path)) throw new InvalidOperationException("Database '" + name + "' already exists. Choose a different database name.");
            using (SqliteConnection created = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
            {
                created.Open();
                SqliteTableDef.Exec(created, "PRAGMA user_version = 1");
            }
        }

        private static SqliteTableDef LoadTable(OleDbConnection conn, string table)
        {
            SqliteTableDef def = SqliteTableDef.Load(conn.Sqlite, table);
            if (def == null) throw new InvalidOperationException("Cannot find the object \"" + table + "\".");
            return def;
        }

        private static void ChangeTable(OleDbConnection conn, string table, Action<SqliteTableDef> change)
        {
            SqliteTableDef def = LoadTable(conn, table);
            change(def);
            def.Save(conn.Sqlite);
        }

        /// <summary>Drops a primary-key or unique constraint; an index made with CREATE INDEX is no constraint.</summary>
        private static void DropConstraint(OleDbConnection conn, string table, string name)
        {
            SqliteTableDef def = LoadTable(conn, table);
            int i = def.Constraints.FindIndex(c => name.Equals(def.ConstraintName(c), StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                def.Constraints.RemoveAt(i);
                def.Save(conn.Sqlite);
                return;
            }
            throw new InvalidOperationException("'" + name + "' is not a constraint. Could not drop constraint.");
        }
    }
}
