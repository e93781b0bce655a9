/*
 * Represents one row of a choice table. Load fills ID, name, custom ID and dependent value from a
 * data row using the column-name constants. Update and SetImportedTS write changes back to the row
 * whose nID matches this object's ID, through the parent ChoiceTable's data store and source
 * table. Both writers catch and log any exception rather than throwing, so callers get no sign of
 * a failed write.
 */
using System;
using MqUtilsNET;
namespace CyneZo
{
    public class ChoiceValue : IChoiceValue
    {
        /// <summary>
        /// Column names of a choice table row; Load and the two writers below use the name, ID,
        /// custom ID, dependent ID and last-imported-date columns.
        /// </summary>
        public const string FLD_NAME = "tName"
            , FLD_ID = "nID"
            , FLD_CUSTOM_ID = "nChoiceID"
            , FLD_DEPENDENT_ID = "nDependentFieldID"
            , FLD_SHORT_NAME = "Short_Name"
            , FLD_ALERT_DETAILS = "Alert_Details"
            , FLD_LAST_IMPORTED_DATE = "Last_Imported_Date"
            , FLD_SHORT_NAME_BACKWARDS_COMPATIBLE = "tShortName";
        public int ID { get; set; }
        public int CustomID { get; set; }
        public string Name { get; set; }
        public int DependentValue { get; set; }
        /// <summary>
        /// Copies nID, nChoiceID and nDependentFieldID as integers and tName as a string from the
        /// row.
        /// </summary>
        public bool Load(VNDataRow dr)
        {
            this.ID = dr.GetL(FLD_ID);
            this.Name = dr.Get(FLD_NAME);
            this.CustomID = dr.GetL(FLD_CUSTOM_ID);
            this.DependentValue = dr.GetL(FLD_DEPENDENT_ID);
            return false;
        }
        public void Update(ChoiceValue newChoice, ChoiceTable parentTable)
        {
            try
            {
                // Used just to ask whether the dependent ID column exists; the last-imported-date
                // check goes through parentTable.Table instead.
                DBTable dbt = new DBTable(parentTable.ChoicesDataStore, parentTable.SourceTableName);
                SQLStatementBuilder sql= new SQLStatementBuilder();
                sql.Start_Update(parentTable.SourceTableName);
                // Only nonzero numbers and non-empty names are written, so this cannot set a
                // column to 0 or an empty string; for example a newChoice with Name "Red" and
                // zeros elsewhere changes only tName, plus the import date when that column
                // exists.
                if(newChoice.ID!=0)
                    sql.AddUpdateSet(FLD_ID,newChoice.ID);
                if(!string.IsNullOrEmpty(newChoice.Name))
                    sql.AddUpdateSet(FLD_NAME,newChoice.Name);
                if(newChoice.CustomID!=0)
                    sql.AddUpdateSet(FLD_CUSTOM_ID, newChoice.CustomID);
                if (newChoice.DependentValue != 0 && dbt.FieldExists(FLD_DEPENDENT_ID))
                    sql.AddUpdateSet(FLD_DEPENDENT_ID, newChoice.DependentValue);
                if (parentTable.Table.FieldExists(FLD_LAST_IMPORTED_DATE))
                    sql.AddUpdateSet(FLD_LAST_IMPORTED_DATE, DateTime.Now);
                // The row is found by this object's ID, not newChoice.ID, so a nonzero
                // newChoice.ID renumbers that row.
                sql.AddEqualCondition(FLD_ID, this.ID);
                parentTable.ChoicesDataStore.ExecuteScalar(sql);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Set the LAST_IMPORTED_DATE to the current date
        /// </summary>
        /// <param name="parentTable"></param>
        public void SetImportedTS(ChoiceTable parentTable)
        {
            try
            {                
                // Does nothing when the table has no Last_Imported_Date column; otherwise it
                // stamps only the row whose nID equals this ID.
                if (parentTable.Table.FieldExists(FLD_LAST_IMPORTED_DATE))
                {
                    SQLStatementBuilder sql = new SQLStatementBuilder();
                    sql.Start_Update(parentTable.SourceTableName);
                    sql.AddUpdateSet(FLD_LAST_IMPORTED_DATE, DateTime.Now);
                    sql.AddEqualCondition(FLD_ID, this.ID);
                    parentTable.ChoicesDataStore.ExecuteScalar(sql);
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }
    }
}
