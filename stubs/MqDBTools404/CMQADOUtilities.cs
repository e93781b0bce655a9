// Stand-in for CMQADOUtilities of MqDBTools404 (the maker's COM data-store library), which is not
// to be had here. It runs on the connection's database through the System.Data.OleDb stand-in.
using System.Data.OleDb;
using MqUtilsNET;

namespace MqDBTools404
{
    public class CMQADOUtilities
    {
        /// <summary>
        /// The largest value of the field in the table under the where (none when it is empty), or
        /// 0 when there is none.
        /// </summary>
        public int GetMaxID(ref ADODB.Connection cnConnection, ref string strTableName, ref string strFieldName, ref string strWhere)
        {
            string sql = "SELECT MAX(" + Bracket(strFieldName) + ") FROM " + Bracket(strTableName);
            if (!string.IsNullOrWhiteSpace(strWhere)) sql += " WHERE " + strWhere;
            using (OleDbConnection conn = new OleDbConnection(cnConnection.ConnectionString))
            {
                conn.Open();
                return new OleDbCommand(sql, conn).ExecuteScalar().IfNullL();
            }
        }

        private static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
