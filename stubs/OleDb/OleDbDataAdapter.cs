// Stand-in for System.Data.OleDb.OleDbDataAdapter to SQL Server, which neither exists here nor
// runs off Windows. Fill adds a table for each result set, as SQL Server gives them: a statement
// that gives no result set adds none, a SELECT that finds no rows adds an empty one.
using System;
using System.Data;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            int rows = 0;
            SelectCommand.Run(reader =>
            {
                DataTable table = SqlServerResults.ReadTable(reader, dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                dataSet.Tables.Add(table);
                rows += table.Rows.Count;
            });
            return rows;
        }
    }
}
