// Stand-in for System.Data.OleDb.OleDbCommand to SQL Server, which neither exists here nor runs
// off Windows. The SQL Server text is turned into SQLite statements by SqlServerDialect and run on
// the connection's SQLite database; a failing statement throws.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public int CommandTimeout { get; set; } = 30;

        /// <summary>The first value of the first result set, or null when it has no rows.</summary>
        public object ExecuteScalar()
        {
            object result = null;
            bool first = true;
            Run(reader =>
            {
                if (first && reader.Read()) result = SqlServerResults.ToSqlServerValue(reader.GetValue(0));
                first = false;
            });
            return result;
        }

        /// <summary>The number of rows the statements changed.</summary>
        public int ExecuteNonQuery()
        {
            return Run(null);
        }

        /// <summary>Runs each statement, handing every result set to onResultSet.</summary>
        internal int Run(Action<SqliteDataReader> onResultSet)
        {
            int changed = 0;
            foreach (SqlServerDialect.Statement statement in SqlServerDialect.Translate(CommandText, Connection.DatabaseName))
            {
                if (statement.Native != null)
                {
                    statement.Native(Connection);
                    continue;
                }
                foreach (string database in statement.Databases) Connection.Attach(database);
                if (statement.NeedsCatalog) SqlServerCatalog.Refresh(Connection);
                using (SqliteCommand cmd = Connection.Sqlite.CreateCommand())
                {
                    cmd.CommandText = statement.Sql;
                    cmd.CommandTimeout = CommandTimeout;
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount > 0 && onResultSet != null) onResultSet(reader);
                        if (reader.RecordsAffected > 0) changed += reader.RecordsAffected;
                    }
                }
            }
            return changed;
        }
    }
}
