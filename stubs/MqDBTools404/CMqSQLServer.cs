// Stand-in for CMqSQLServer of MqDBTools404 (the maker's COM data-store library), which is not to
// be had here: a login to a SQL Server, or to one of its databases, that runs statements through
// the System.Data.OleDb stand-in.
using System;
using System.Data.OleDb;
using MqUtilsNET;

namespace MqDBTools404
{
    public class CMqSQLServer
    {
        private string _connStr;

        /// <summary>Connects to the server itself.</summary>
        public bool LogInSA(ref string error, ref string server, ref bool trusted)
        {
            string connStr = "Provider=SQLOLEDB;Data Source=" + server;
            if (trusted) connStr += ";Integrated Security=SSPI";
            return TryLogIn(connStr, ref error);
        }

        /// <summary>Connects to one database; false when it does not exist.</summary>
        public bool LogIn(ref string userName, ref string password, ref string database, ref string server)
        {
            string error = "";
            return TryLogIn("Provider=SQLOLEDB;Data Source=" + server + ";Initial Catalog=" + database +
                ";User ID=" + userName + ";Password=" + password, ref error);
        }

        /// <summary>The statement's first value as int.</summary>
        public int RunStoredProcedureOneResult(ref string sql, ref string error)
        {
            using (OleDbConnection conn = new OleDbConnection(_connStr))
            {
                conn.Open();
                return new OleDbCommand(sql, conn).ExecuteScalar().IfNullL();
            }
        }

        /// <summary>Runs the statement; records gets the rows it changed. False when it fails.</summary>
        public bool RunStoredProcedureNoResults(ref string sql, ref bool trusted, ref int records, ref int id)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(_connStr))
                {
                    conn.Open();
                    records = new OleDbCommand(sql, conn).ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        private bool TryLogIn(string connStr, ref string error)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(connStr))
                {
                    conn.Open();
                }
                _connStr = connStr;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
