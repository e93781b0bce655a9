/*
 * Looks up rows in an alias table that sits beside a base table, named by adding _Alias to the
 * table name given at construction. MatchValue selects every column where one field equals the
 * filter and turns each row's nId and tName into an AliasTable.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CyneZo
{
    public class DataAccessAliasTable : IDAC<AliasTable>
    {
        /// <summary>
        /// Columns read into AliasTable.Id and AliasTable.Name.
        /// </summary>
        private const string
            NameColumn = "tName",
            ForeignIdColumn = "nId";
        public VNDataStore VNDataStore { get; set; }
        public SQLStatementBuilder QueryHelper { get; set; }
        public AliasTable Data { get; set; }
        private string _TableName;

        public DataAccessAliasTable(VNDataStore vNDataStore, String tableName)
        {
            QueryHelper = new SQLStatementBuilder();
            VNDataStore = vNDataStore;
            _TableName = tableName;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches, so callers must check for null
        /// before iterating. Each call starts a new QueryHelper, so it queries only its own condition.
        /// </summary>
        public IEnumerable<AliasTable> MatchValue(string queryField, string filter)
        {
            IList<AliasTable> result = new List<AliasTable>();
            try
            {
                QueryHelper = new SQLStatementBuilder();
                // For a table name Colors this reads Colors_Alias.
                QueryHelper.SelectAll(_TableName + "_Alias");
                QueryHelper.AddEqualCondition(queryField, filter);
                using (DataSet rs = VNDataStore.ExecuteQuery(QueryHelper.ToString()))
                {
                    if (rs.Tables[0].Rows.Count > 0)
                    {

                        foreach (DataRow dr in rs.Tables[0].Rows)
                        {
                            // Id is parsed from the column's string form, so a null nId gives an
                            // empty string and Convert throws a FormatException, which reaches the
                            // caller.
                            result.Add(new AliasTable()
                            {
                                Id = Convert.ToInt32(dr[ForeignIdColumn].ToString()),
                                Name = dr[NameColumn].ToString()
                            });
                        }
                    }
                    else
                    {
                        result = null;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so any exception reaches the caller.
                throw;
            }
            return result;
        }
    }
}
