/*
 * Wraps a DataTable to compare its rows with other data and to export it. The compare methods find
 * each row's match by a unique field through VNDataRow.IsChangedInTable, delete rows found
 * unchanged, count changed ones and collect the IDs of rows with no match; SearchRowsInFiles
 * repeats this over a series of ADO XML files, narrowing the IDs each time. The export methods
 * copy the rows into a disconnected ADO Recordset whose fields are all wide strings, optionally
 * filling a merged SID column first, and either save it as ADO XML or turn the rows into a list of
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MqUtilsNET;

using ADODB;
using System.Data;

namespace CyneZo
{
    /// <summary>
    /// Assumes everything being passed in is a data row
    /// </summary>
    public class VNDataTable
    {
        /// <summary>
        /// Public and settable; the instance methods work on whatever table it holds at the time.
        /// </summary>
        public DataTable Table;
        public VNDataTable(DataTable table) 
        {
            Table = table;
        }

        //*************************************************************************
        //****************************** Get Methods ******************************
        //*************************************************************************
        public DataRow GetRow(string uniqueField, string uniqueValue)
        {
            DataRow curRow = null;
            // Filters on the field name passed through BracketString equal to the value in single
            // quotes; Select leaves out rows already deleted, and only the first match is
            // returned, or null when none match.
            DataRow[] rows = Table.Select(MqCenUtils.BracketString(uniqueField) + "=" + MqUtilsNET.VNString.SurroundSingleQuote(uniqueValue));
            if (rows != null && rows.Count() > 0)
            {
                curRow = rows[0];
            }

            return curRow;
        }

        /// <summary>
        /// Removes the rows of this table that are unchanged in the compared table
        /// </summary>
        /// <param name="uniqueField"></param>
        /// <param name="comparisonResults"></param>
        public void CompareAndRemoveUnchanged(DataTable compareToTable, string uniqueField, string[] excludeColumns, out TableComparisonResults comparisonResults)
        {
            // Results start empty and keep whatever was gathered if an exception is logged part
            // way.
            comparisonResults = new TableComparisonResults();
            int rowCount = 0;
            try
            {
                rowCount = Table.Rows.Count;
                // Walks backwards because Delete can remove an added row from Rows at once, which
                // would shift the indexes of rows not yet visited.
                for (int i = rowCount - 1; i >= 0; i--)
                {
                    CompareAndProcessRow(Table.Rows[i], compareToTable, uniqueField, excludeColumns, ref comparisonResults);
                }

                // AcceptChanges removes the rows marked Deleted and resets every remaining row to
                // Unchanged, so the table's earlier change tracking is lost.
                Table.AcceptChanges();  //any changes to the underlying data are persisted
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        //************************************************************************
        public void CompareAndRemoveUnchanged(DataTable compareToTable, List<string> rowIDsToCompare, string uniqueField, string[] excludeColumns, out TableComparisonResults comparisonResults)
        {
            comparisonResults = new TableComparisonResults();
            try
            {
                // A null or empty list compares nothing and skips AcceptChanges. IDs with no row
                // in this table are skipped and never reported as not found.
                if (rowIDsToCompare != null && rowIDsToCompare.Count > 0)
                {
                    foreach (string rowID in rowIDsToCompare)
                    {
                        if (!string.IsNullOrEmpty(rowID))
                        {
                            DataRow curRow = GetRow(uniqueField, rowID);
                            if (curRow != null)
                            {
                                MqEventLog.LogInformation("VNDataTable.CompareAndRemoveUnchanged Rows only, Checking specific rows, found:" + rowID);
                                CompareAndProcessRow(curRow, compareToTable, uniqueField, excludeColumns, ref comparisonResults);
                            }
                        }
                    }
                    Table.AcceptChanges();  //any changes to the underlying data are persisted
                }
            }
            catch (Exception ex)
            {
                // Rows handled before an exception stay marked or counted, but AcceptChanges is
                // skipped.
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        private void CompareAndProcessRow(DataRow row, DataTable data2, string uniqueField, string[] excludeColumns, ref TableComparisonResults comparisonResults)
        {
            try
            {
                if (row != null)
                {
                    // Same deletes the row, NotFound records its unique value, Different only
                    // counts it; any other result leaves the row alone.
                    ComparisonResults result = VNDataRow.IsChangedInTable(row, data2, uniqueField, excludeColumns);
                    switch (result)
                    {
                        case ComparisonResults.Same:
                            // Delete marks the row; rows already in the table are removed by the
                            // caller's AcceptChanges.
                            row.Delete();
                            break;
                        case ComparisonResults.NotFound:
                            comparisonResults.IDsNotFound.Add(VNDataRow.Get(row, uniqueField));
                            break;
                        case ComparisonResults.Different:
                            comparisonResults.ChangedCount++;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Opens the file (XML format) and calls the version of CompareAndRemoveUnchanged that takes DataTable for the compare
        /// </summary>
        /// <param name="fileToCompareTo"></param>
        /// <param name="rowIDsToCompare"></param>
        /// <param name="uniqueField"></param>
        /// <param name="excludeColumns"></param>
        /// <param name="comparisonResults"></param>
        public void CompareAndRemoveUnchanged(string fileToCompareTo, List<string> rowIDsToCompare, string uniqueField, string[] excludeColumns, out TableComparisonResults comparisonResults)
        {
            // A missing file or an unreadable DataSet finds none of the rows, so SearchRowsInFiles
            // goes on to the next file with all of them.
            comparisonResults = new TableComparisonResults();
            // Holds only when the file is missing or cannot be read; otherwise the inner overload
            // starts a new result, whose list holds only IDs present in this table but absent from
            // the file.
            comparisonResults.IDsNotFound.AddRange(rowIDsToCompare);

            MqEventLog.LogInformation("VNDataTable.CompareAndRemoveUnchanged File, Checking in the data of file:" + fileToCompareTo);
            if (!string.IsNullOrEmpty(fileToCompareTo) && System.IO.File.Exists(fileToCompareTo))
            {
                // Only the first table of the loaded DataSet is compared.
                DataSet ds = MqUtilsNET.XML.XMLADOFileToDataSet(fileToCompareTo);
                if (ds != null)
                {
                    CompareAndRemoveUnchanged(ds.Tables[0], rowIDsToCompare, uniqueField, excludeColumns, out comparisonResults);
                }
            }
        }


        /// <summary>
        /// Compare the rows in this table, with rows from files in fileset, so that only rows that 'Changed' or 'NotFound' are left in this table
        /// </summary>
        /// <param name="filesToSearchIn"></param>
        /// <param name="rowIDsToSearch"></param>
        /// <param name="uniqueField"></param>
        /// <param name="excludeColumns"></param>
        /// <param name="comparisonResultsOfSearches"></param>
        public void SearchRowsInFiles(string[] filesToSearchIn, List<string> rowIDsToSearch, string uniqueField, string[] excludeColumns, ref TableComparisonResults comparisonResultsOfSearches)
        {
            // ChangedCount adds up over the files, and comparisonResultsOfSearches must already
            // exist since only its members are set. Example: with IDs A, B and C, if the first
            // file finds A unchanged, B changed and C absent, A's row is deleted, ChangedCount
            // grows by one and only C is searched in the next file.
            if (rowIDsToSearch.Count > 0)
            {
                foreach (string fileToSearchIn in filesToSearchIn)
                {
                    // Null or empty names are skipped without changing the ID list.
                    if (!string.IsNullOrEmpty(fileToSearchIn))
                    {
                        TableComparisonResults comparisonOfCurrentSearch;
                        CompareAndRemoveUnchanged(fileToSearchIn, rowIDsToSearch, uniqueField, excludeColumns, out comparisonOfCurrentSearch);
                        comparisonResultsOfSearches.ChangedCount += comparisonOfCurrentSearch.ChangedCount;
                        // The list is replaced rather than merged, and the next file is searched
                        // only for the IDs this one did not find. The IDs reported are those not
                        // found in the last file searched.
                        comparisonResultsOfSearches.IDsNotFound = comparisonOfCurrentSearch.IDsNotFound; //take the last instance, Each time it will be shorter
                        rowIDsToSearch = comparisonOfCurrentSearch.IDsNotFound;
                        if (comparisonOfCurrentSearch.IDsNotFound.Count == 0)
                        {
                            MqEventLog.LogInformation("VNDataTable.SearchRowsInFiles, \nExiting search after file: " + fileToSearchIn + " because all the rows were found ");
                            break;
                        }
                    }
                }
            }
        }

        //*************************************************************************
        //*************** Convert to ADO Recordset Format *************************
        //*************************************************************************
        public Recordset ConvertToRecordset()
        {
            // No extra fields and no SID merge.
            return ConvertToRecordset(null, null, "", "");
        }

        public Recordset ConvertToRecordset(string[] additionalFields, string[] mergeToSID, string tSIDFieldName, string tSIDFieldsDelimiter)
        {
            Recordset rsOut = null;

            try
            {
                // A null or empty table gives a null Recordset, which SaveToADOXML passes on
                // unchanged.
                if (Table != null && Table.Rows.Count > 0)
                {
                    rsOut = CreateRSToSave(Table.Columns, additionalFields);

                    foreach (DataRow row in Table.Rows)
                    {
                        try
                        {
                            // Each row gets a new record; a failure in one row is logged and the
                            // loop goes on with the next.
                            rsOut.AddNew();

                            //Append the SID (if needed)
                            if (mergeToSID != null)
                            {
                                // Joins the listed fields' values with the delimiter, adding it
                                // only once sid is non-empty: values 1 and 2 with "-" give 1-2,
                                // values empty and 2 give 2, and 1 and empty give 1-.
                                string sid = "";
                                foreach (string sidField in mergeToSID)
                                {
                                    if (!string.IsNullOrEmpty(sid)) sid += tSIDFieldsDelimiter;
                                    sid += VNDataRow.Get(row, sidField);
                                }
                                // Writes into the source DataRow itself, before copying, so the
                                // merged value reaches the record when the table has that column.
                                row[tSIDFieldName] = sid;
                            }

                            DataRowToRecord(row, rsOut);
                            rsOut.Update();
                        }
                        catch (Exception ex)
                        {
                            MqUtilsNET.MqEventLog.LogError(ex);
                        }
                    }
                }//if table
                else
                {
                    MqUtilsNET.MqEventLog.LogInformation("VNDataTable.ConvertToRecordset, Empty table ");
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return rsOut;
        }

        /// <summary>
        /// Copies a Datarow to a Recordset, loops through columns and sets rs.Fields[colname].Value to the column value
        /// </summary>
        /// <param name="row"></param>
        /// <param name="recordset"></param>
        private void DataRowToRecord(System.Data.DataRow row, Recordset recordset)
        {
            //Read colum info
            try
            {
                // Only columns that also exist as recordset fields are copied; extra fields from
                // additionalFields are left unset here.
                foreach (System.Data.DataColumn c in row.Table.Columns)
                {
                    if (MqCenUtils.FieldExistsInRec(recordset, c.ColumnName))
                    {
                        SetRecordField(row, recordset, c.ColumnName);
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }


        private void SetRecordField(System.Data.DataRow row, Recordset recordset, string columnName)
        {
            try
            {
                // A failed field is logged with its value, and the remaining columns are still
                // copied.
                recordset.Fields[columnName].Value = MqCenUtils.IfNull(row[columnName]);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError("SetRecordField, error setting field [" + columnName + "], Value is:" + MqCenUtils.IfNull(row[columnName]));
                MqEventLog.LogError(ex);
            }
        }

        private Recordset CreateRSToSave(DataColumnCollection columns, string[] additionalFields)
        {
            Recordset rs = new ADODB.Recordset();
            // An in-memory recordset with no connection and a client-side cursor; its fields are
            // appended while it is still closed, and it is then opened with no source.
            rs.ActiveConnection = null;
            rs.CursorLocation = CursorLocationEnum.adUseClient;
            rs.CursorType = CursorTypeEnum.adOpenDynamic;
            rs.LockType = LockTypeEnum.adLockOptimistic;
            CreateFieldsInRS(rs, columns, additionalFields);
            rs.Open(Missing.Value, Missing.Value, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);

            return rs;
        }

        private void CreateFieldsInRS(Recordset recordset, DataColumnCollection columns, string[] additionalFields)
        {
            // Extra fields come first and then one field per column, each a variable wide-string
            // field of defined size 500, whatever the column's type.
            if (additionalFields != null)
            {
                foreach (string curField in additionalFields)
                {
                    recordset.Fields.Append(curField, DataTypeEnum.adVarWChar, 500, FieldAttributeEnum.adFldUnspecified, Missing.Value);
                }
            }
            //Create Fields
            foreach (DataColumn column in columns)
            {
                recordset.Fields.Append(column.ColumnName, DataTypeEnum.adVarWChar, 500, FieldAttributeEnum.adFldUnspecified, Missing.Value);
            }


        }

        public void SaveToADOXML(string filePath)
        {
            // Saves all rows with no SID merge; for an empty table the null Recordset is handed to
            // RecordsetToADOXML.
            Recordset rsOut = ConvertToRecordset();
            XML.RecordsetToADOXML(rsOut, filePath);
        }

        public void SaveToADOXML(string filePath, string[] mergeToSID, string tSIDFieldName, string tSIDFieldsDelimiter)
        {
            // Fills tSIDFieldName in each row before saving, which changes this table's own rows.
            Recordset rsOut = ConvertToRecordset(null, mergeToSID, tSIDFieldName, tSIDFieldsDelimiter);
            XML.RecordsetToADOXML(rsOut, filePath);
        }

        public object ToJSON(int maxRows)
        {
            object output = null;
            try
            {
                List<Dictionary<string, object>> outputRows = new List<Dictionary<string, object>>();
                Dictionary<string, object> row;

                // At most maxRows rows; a zero or negative maxRows yields none.
                int i = 0;
                // Each row becomes a dictionary keyed by column name holding the raw cell value,
                // so maxRows 2 on a five-row table gives two dictionaries. An exception returns
                // null.
                foreach (DataRow dr in Table.Rows)
                {
                    if (i >= maxRows)
                    {
                        break;
                    }
                    row = new Dictionary<string, object>();
                    foreach (DataColumn col in Table.Columns)
                    {
                        row.Add(col.ColumnName, dr[col]);
                    }
                    outputRows.Add(row);
                    i++;
                }
                output = outputRows;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return output;
        }

        /// <summary>
        /// Trim all the values in the table to remove trialing spaces
        /// </summary>
        /// <param name="table"></param>
        public static void TrimAllValues(DataTable table)
        {
            try
            {
                // A null table is a no-op.
                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        VNDataRow.TrimAllValues(row);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
    }//class
}//namespace
