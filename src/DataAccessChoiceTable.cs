/*
 * Lists every value of one choice table. GetAll builds a SELECT * on the table given at
 * construction, ANDs in WhereConditions, logs the SQL and the row count, and maps each row's nID
 * and tName into a ChoiceValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MqUtilsNET;

namespace CyneZo
{
    /// <summary>
    /// Loads the values of one choice table, filtered by WhereConditions when it is set, as
    /// ChoiceValue objects holding only ID and name.
    /// </summary>
    public class DataAccessChoiceTable
    {
        private string _tableName;
        public IChoiceValue Data { get; set; }
        public VNDataStore VNDataStore { get; set; }
        public SQLStatementBuilder QueryHelper { get; set; }
        /// <summary>
        /// Condition text that GetAll ANDs onto its query; set it before calling GetAll.
        /// </summary>
        public string WhereConditions { get; set; }

        public DataAccessChoiceTable(VNDataStore vNDataStore, String tableName)
        {
            QueryHelper = new SQLStatementBuilder();
            VNDataStore = vNDataStore;
            _tableName = tableName;
        }        

        public IEnumerable<IChoiceValue> GetAll()
        {
            // Unlike the alias lookup, no matching rows give an empty list, not null.
            List<IChoiceValue> result = new List<IChoiceValue>();
            // A fresh query each call, filtered by WhereConditions when it is set.
            QueryHelper = new SQLStatementBuilder();
            QueryHelper.SelectAll(_tableName);
            QueryHelper.AndToAllWhere(WhereConditions);
            MqUtilsNET.MqEventLog.LogInformation("DataAccesChoiceTable.GetAll sql:" + QueryHelper.ToString());
            // There is no catch here, so a failing query, or a null nID turned into an empty
            // string for Convert.ToInt32, throws to the caller.
            using (DataSet ds = VNDataStore.ExecuteQuery(QueryHelper.ToString()))
            {
                MqEventLog.LogInformation("DataAccesChoiceTable.GetAll Rows Count:" + ds.Tables[0].Rows.Count);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        result.Add(new ChoiceValue()
                        {
                            ID = Convert.ToInt32(dr[ChoiceValue.FLD_ID].ToString()),
                            Name = dr[ChoiceValue.FLD_NAME].ToString()
                        });
                    }
                }
            }

            return result;
        }
    }
}
