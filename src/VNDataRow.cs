using System;
using System.Data;
using System.Linq;
using MqUtilsNET;

namespace CyneZo
{
    /// <summary>
    /// Utility routines for working with DataRows.
    /// </summary>
    public class VNDataRow
    {
        public VNDataRow() { }

        /// <summary>If constructor used, use this data row as default for this sub-routines.</summary>
        /// <param name="row">The row.</param>
        public VNDataRow(DataRow row)
        {
            DataRow = row;
        }

        /// <summary>Tells whether the given column name is found in the rows table.</summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">The column name.</param>
        public static bool ColumnExists(DataRow row, string columnName)
        {
            bool columnExists = false;
            try
            {
                // A null row throws here and ends up in the catch, which reports false.
                var columns = row.Table.Columns;
                if (columns.Contains(columnName))
                {
                    columnExists = true;
                }
            }
            catch (Exception)
            {
                columnExists = false;
            }
            return columnExists;
        }

        /// <summary>Gets the given database column (using DataRow object default)</summary>
        /// <param name="columnName">The name of the column.</param>
        public string Get(string columnName)
        {
            return Get(DataRow, columnName);
        }

        /// <summary>Gets (resolves to <code>string.Empty</code> if the column doesn't exist the specified data row.</summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">The name of the column.</param>
        public static string Get(DataRow row, string columnName)
        {
            string val = String.Empty;
            if (ColumnExists(row, columnName))
            {
                // A missing column gives the same empty string as the default, so the two cases
                // look alike.
                val = row[columnName].IfNull(); // normal db null values need to be taken into account
            }
            return val;
        }

        /// <summary>
        /// Gets the specified column value as object -- (resolves to <code>null</code> if it doesn't exist).
        /// (using DataRow object default)
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public object GetO(string columnName)
        {
            // There is no null handling here. A DB null comes back as DBNull.Value, and a missing
            // column as null.
            object val = null;
            if (ColumnExists(DataRow, columnName))
            {
                val = DataRow[columnName];
            }
            return val;
        }
        /// <summary>
        /// Gets the specified column value as integer (using DataRow object default).
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public int GetL(string columnName)
        {
            return GetL(DataRow, columnName);
        }

        /// <summary>Gets the integer of the specified data row column name.<example>GetL(row, "TotalQuestions")</example></summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        public static int GetL(DataRow row, string columnName)
        {
            int val = 0;
            if (ColumnExists(row, columnName))
            {
                // A missing column gives 0.
                val = row[columnName].IfNullL(); // normal db null values need to be taken into account
            }
            return val;
        }
        /// <summary>Gets the given date-time column name. <example>GetD(row, "ExpireAt")</example></summary>
        /// <param name="columnName">The name of the column.</param>
        public DateTime GetD(string columnName)
        {
            return GetD(DataRow, columnName);
        }

        /// <summary>Gets the given date-time column name. <example>GetD(row, "ExpireAt")</example></summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">The name of the column.</param>
        public static DateTime GetD(DataRow row, string columnName)
        {
            // A missing column gives new DateTime(0), which equals DateTime.MinValue.
            DateTime val = new DateTime(0);
            if (ColumnExists(row, columnName))
            {
                val = row[columnName].IfNullDate(); // normal db null values need to be taken into account
            }
            return val;
        }
        /// <summary>Gets the given boolean column name. <example>GetB(row, "EmailSent")</example></summary>
        /// <param name="columnName">The name of the column.</param>
        public bool GetB(string columnName)
        {
            return GetB(DataRow, columnName);
        }

        /// <summary>Gets the specified boolean column name(<example>GetB(row, "EmailSent")</example>)</summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">The name of the column.</param>
        public static bool GetB(DataRow row, string columnName)
        {
            // A missing column gives false.
            bool val = false;
            if (ColumnExists(row, columnName))
            {
                val = row[columnName].IfNullBoolean(); // normal db null values need to be taken into account
            }
            return val;
        }
        /// <summary>Gets the currency where this object's DataRow is the default data row.</summary>
        /// <param name="columnName">The name of the column.</param>
        public decimal GetC(string columnName)
        {
            return GetC(DataRow, columnName);
        }

        /// <summary>Gets the currency where the column name given in <code>columnName</code> is the data base column.</summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">The name of the column.</param>
        public static decimal GetC(DataRow row, string columnName)
        {
            // A missing column gives 0.
            decimal val = default(decimal);
            if (ColumnExists(row, columnName))
            {
                val = row[columnName].IfNullCurrency(); // normal db null values need to be taken into account
            }
            return val;
        }

        /// <summary>
        /// Compares a given row from one table with another table.
        /// uses brute force on the underlying table field data. Really should
        /// only be used when the database we are comparing data with
        /// does not support triggers we can use for change detection so
        /// we can provide feedback to the user about pending changes etc.
        /// </summary>
        /// <param name="row">Row to search for in another table.</param>
        /// <param name="dataSearchIn">Table to search in.</param>
        /// <param name="uniqueField">A unique field in the table to identify the row by.</param>
        /// <param name="excludeColumns">array of column names we wont consider for comparison. Usually diagnostic data, like when it was checked, but not irrelevant.</param>
        /// <returns>Whether the row was not found, is the same, or is different.</returns>
        public static ComparisonResults IsChangedInTable(DataRow row, DataTable dataSearchIn, string uniqueField, string[] excludeColumns)
        {
            var retVal = ComparisonResults.NotFound;
            try
            {
                // The ID is read as a string, and the filter compares it as a quoted literal.
                string rowID = VNDataRow.Get(row, uniqueField);

                // find the row in the old table
                var crossIDs = dataSearchIn.Select(uniqueField.BracketString() + "=" + rowID.SurroundSingleQuote());
                // DataTable.Select returns an empty array when nothing matches. Only the first
                // match is compared, so further rows with the same ID are ignored.
                if (crossIDs != null && crossIDs.Count() > 0)
                {
                    var crossIDFound = crossIDs[0];
                    // The row counts as Same until some compared column differs.
                    retVal = ComparisonResults.Same;

                    // find the row in the new table, compare its fields...
                    foreach (DataColumn dCol in row.Table.Columns)
                    {
                        // Only the columns of row's own table are compared. A column missing from
                        // dataSearchIn reads as an empty string through Get. Excluded names are
                        // matched ignoring case.
                        bool shouldCompareField = true;
                        // see if we skip comparing the field...
                        if (excludeColumns != null && excludeColumns.Contains(dCol.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                        {
                            shouldCompareField = false;
                        }
                        if (shouldCompareField == true)
                        {
                            var isNew = Get(row, dCol.ColumnName);
                            var wasOld = Get(crossIDFound, dCol.ColumnName);
                            // The comparison uses Get's string form, not the typed values.
                            if (isNew != wasOld)
                            {
                                MqEventLog.LogInformation("VNDataRow.IsChangedInTable, Value of column [" + dCol.ColumnName
                                    + "] is [" + isNew + "] in row [" + uniqueField + "]=[" + rowID + "], which is different vs Last data: " + wasOld, MqEventLog.EventLogLevel.DebugExecutionTrace);
                                retVal = ComparisonResults.Different;
                                // The first difference ends the scan.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    MqEventLog.LogInformation("VNDataRow.IsChangedInTable, Row with [" + uniqueField + "]=[" + rowID + "] not found in Last data. ", MqEventLog.EventLogLevel.DebugExecutionTrace);
                }
            }
            catch (Exception ex)
            {
                // The value held when the failure happened is returned, which can be Same if it
                // came partway through the scan.
                MqEventLog.LogError(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Trim all string values in this row, in place. Other columns and read-only ones are left
        /// as they are.
        /// </summary>
        /// <param name="row">an arbitrary <c>DataRow</c></param>
        public static void TrimAllValues(DataRow row)
        {
            try
            {
                if (row != null)
                {
                    foreach (DataColumn dCol in row.Table.Columns)
                    {
                        // Only writable string columns that hold a value are touched, so DB nulls
                        // and empty strings stay as they are.
                        if (dCol.DataType == typeof(string) && !dCol.ReadOnly && row[dCol.ColumnName].IsNullOrEmpty() == false)
                        {
                            var oldVal = Get(row, dCol.ColumnName);
                            row[dCol] = oldVal.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the trimming, and columns already processed keep their trimmed
                // values.
                MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Default data row used by the instance methods.
        /// </summary>
        public DataRow DataRow;
    }
}
