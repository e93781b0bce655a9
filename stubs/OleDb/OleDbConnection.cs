// Stand-in for System.Data.OleDb.OleDbConnection to SQL Server, which neither exists here nor runs
// off Windows. It hands on to SQLite (Microsoft.Data.Sqlite): Data Source is the folder that
// stands for the server, Initial Catalog the database, the file <Initial Catalog>.db in that
// folder. With no Initial Catalog the connection is to the server itself. Provider, User ID,
// Password and Integrated Security are accepted and not checked: SQLite has no logins.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private SqliteConnection _sqlite;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public ConnectionState State
        {
            get { return _sqlite == null ? ConnectionState.Closed : _sqlite.State; }
        }

        internal SqliteConnection Sqlite
        {
            get
            {
                if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
                return _sqlite;
            }
        }

        internal string ServerFolder { get; private set; }
        internal string DatabaseName { get; private set; }

        /// <summary>Object IDs by lower-case name, as the catalog last numbered them; read by OBJECT_ID.</summary>
        internal Dictionary<string, long> ObjectIds { get; } = new Dictionary<string, long>();

        public void Open()
        {
            Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in ConnectionString.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) keys[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            string value;
            ServerFolder = keys.TryGetValue("Data Source", out value) ? value : "";
            DatabaseName = keys.TryGetValue("Initial Catalog", out value) ? value : "";
            if (!Directory.Exists(ServerFolder))
            {
                throw new InvalidOperationException("SQL Server does not exist or access denied: " + ServerFolder);
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { Pooling = false };
            if (DatabaseName == "")
            {
                builder.DataSource = ":memory:";
            }
            else
            {
                builder.DataSource = Path.Combine(ServerFolder, DatabaseName + ".db");
                builder.Mode = SqliteOpenMode.ReadWrite;
                if (!File.Exists(builder.DataSource))
                {
                    throw new InvalidOperationException("Cannot open database \"" + DatabaseName + "\" requested by the login. The login failed.");
                }
            }
            _sqlite = new SqliteConnection(builder.ToString());
            _sqlite.Open();
            _sqlite.CreateFunction("OBJECT_ID", (string name) => ObjectId(name));
            // SQLite's own upper() folds ASCII letters only; SQL Server's UPPER folds every letter.
            _sqlite.CreateFunction("UPPER", (string text) => text == null ? null : text.ToUpperInvariant(), true);
        }

        /// <summary>Attaches another database of the server folder under its own name, once.</summary>
        internal void Attach(string database)
        {
            if (SqliteTableDef.Rows(Sqlite, "SELECT 1 FROM pragma_database_list WHERE name = $p0 COLLATE NOCASE", database).Count > 0) return;
            string path = Path.Combine(ServerFolder, database + ".db");
            if (!File.Exists(path)) throw new InvalidOperationException("Database '" + database + "' does not exist.");
            SqliteTableDef.Rows(Sqlite, "ATTACH DATABASE $p0 AS " + SqliteTableDef.Bracket(database), path);
        }

        /// <summary>OBJECT_ID('name') and OBJECT_ID(N'[dbo].[name]'): the catalog's ID, or NULL.</summary>
        private long? ObjectId(string name)
        {
            if (name == null) return null;
            string plain = name.Trim();
            if (plain.StartsWith("[dbo].", StringComparison.OrdinalIgnoreCase)) plain = plain.Substring(6);
            else if (plain.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) plain = plain.Substring(4);
            plain = SqliteTableDef.Unquote(plain).ToLowerInvariant();
            long id;
            return ObjectIds.TryGetValue(plain, out id) ? id : (long?)null;
        }

        public void Close()
        {
            if (_sqlite != null) _sqlite.Close();
        }

        public void Dispose()
        {
            if (_sqlite != null) _sqlite.Dispose();
            _sqlite = null;
        }
    }
}
