/*
 * Wraps one named table in a VNDataStore and runs schema and record work against it, through SQL
 * text or SQLStatementBuilder. Schema methods check columns with FieldExists before they add, drop
 * or rename them. AlterFieldType chains GetTableIndexes, RemoveIndex, AddField, DeleteField,
 * RenameField and CreateIndex to change a column's type in place. Record methods look rows up by a
 * field value, fetch single values and save IUpdateableRecord objects as an INSERT or an UPDATE
 * keyed on nID. Names and literals pasted into hand-built SQL pass through SqlName and SqlLiteral.
 * Most public methods catch and log exceptions and return a default such as false, 0, null or
 * ID_NotFound instead of throwing.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System;
using MqUtilsNET;

namespace CyneZo
{
    /// <summary>
    /// Manages a database table
    /// </summary>
    public class DBTable
    {
        /// <summary>
        /// Result of GetTableType.
        /// </summary>
        public enum TableType
        {
            Table = 1,
            View = 2
        }

        /// <summary>
        /// Sentinel that GetRecordID and the out parameter of the SQLStatementBuilder overload of
        /// RecordExists hold when no row is found.
        /// </summary>
        public const int ID_NotFound = -5555;
        /// <summary>
        /// Key column used by SaveRecord and by the SQLStatementBuilder overload of RecordExists.
        /// </summary>
        public const string DEFAULT_FLD_ID = "nID";

        /// <summary>
        /// Store that every query runs on; ExecuteSucceeded also resets and reads its
        /// LastErrorMessage.
        /// </summary>
        private VNDataStore _ds;
        private string _tableName;

        /// <summary>
        /// A parameterized construct of DBTable
        /// </summary>
        /// <param name="ds">data source which the table belongs to</param>
        /// <param name="tableName">the name of the table</param>
        public DBTable(VNDataStore ds, string tableName)
        {
            _ds = ds;
            _tableName = tableName;
        }

        public string TableName
        {
            get { return _tableName; }
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s; null
        /// stays null.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets for use inside [ ] delimiters, so a]b becomes a]]b; null stays
        /// null.
        /// </summary>
        private static string SqlName(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Runs a statement and tells whether it ran without an error, since the store only logs them.
        /// </summary>
        private bool ExecuteSucceeded(string sql)
        {
            // Cleared first so that an error left by an earlier statement is not mistaken for one
            // from this statement.
            _ds.LastErrorMessage = "";
            _ds.ExecuteScalar(sql);
            return _ds.LastErrorMessage == "";
        }

        /// <summary>
        /// Checks if the field exists in the table
        /// </summary>
        /// <param name="fieldName">the field of the table</param>
        /// <returns>true if the field exist; otherwise, false</returns>
        public bool FieldExists(string fieldName)
        {
            // Selects the field from at most one row; the field counts as existing when the store
            // returns a data set with at least one table, so an empty table still reports its
            // columns. There is no catch here, so any exception reaches the caller.
            bool recExists = false;
            SQLStatementBuilder sql = new SQLStatementBuilder();
            sql.Select(fieldName, _tableName, 1);
            DataSet ds = _ds.ExecuteQuery(sql.ToString(), false);
            if (ds != null && ds.Tables.Count > 0)
            {
                recExists = true;
            }
            return recExists;
        }
        /// <summary>
        /// Checks if the table exists in the datastore
        /// </summary>
        /// <returns>true, if the table exists; otherwise, false</returns>
        public bool Exists()
        {
            bool recExists = false;
            try
            {
                // Matches on table name alone, in any schema, through information_schema.tables,
                // which lists views as well; a failure is logged and reads as not existing.
                string sql = "SELECT case when exists((select * from information_schema.tables where table_name = " +
                   "'" + SqlLiteral(_tableName) + "')) then 1 else 0 end";
                recExists = (int)_ds.ExecuteScalar(sql) == 1;
            }
            catch (System.Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return recExists;
        }

        private string GetSQLFieldDefinition(string fieldName, DataType dataType, int dataSize)
        {
            // For example, Text with size 50 gives " [Title] NVARCHAR (50)", since
            // ConvertToSQLName leaves Text and Password without a length. Boolean gives " [Flag]
            // BIT DEFAULT '0'  NOT NULL", and the default is what lets SQL Server add a NOT NULL
            // column to a table that already has rows.
            string type = DataTypeConverter.ConvertToSQLName(dataType, dataSize);
            if (dataType == DataType.Text || dataType == DataType.Password)
                type += " (" + dataSize + ")";
            string defaultStr = "";
            if (dataType == DataType.Boolean)
            {
                defaultStr += " DEFAULT '0' ";
                defaultStr += " NOT NULL";
            }
            string sql = " [" + SqlName(fieldName) + "] " + type + defaultStr;
            return sql;
        }
        /// <summary>
        /// Adds a field to the table
        /// </summary>
        /// <param name="fieldName">the name of the table field</param>
        /// <param name="dataType">one of the CyneZo.DataType</param>
        /// <returns>whether the field was added successfully</returns>
        public bool AddField(string fieldName, DataType dataType, int dataSize)
        {
            bool rc = false;
            try
            {
                // An empty name returns false; a field that already exists returns true without
                // any change, so repeated calls give the same answer.
                if (!String.IsNullOrEmpty(fieldName))
                {
                    if (!FieldExists(fieldName))
                    {
                        string sql = "ALTER TABLE ["+SqlName(_tableName)+"] ADD " + GetSQLFieldDefinition(fieldName, dataType, dataSize);                        
                        _ds.ExecuteScalar(sql);
                        MqEventLog.LogInformation("DBTable.AddField, Field: [" + fieldName + "] added with: " + sql);
                        rc = true;
                    }
                    else rc = true;
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError("DBTable.AddField:" + ex);
            }
            return rc;
        }

        /// <summary>
        /// Deletes a field from the table
        /// </summary>
        /// <param name="fieldName">the name of the field</param>
        /// <returns>true, whether the field has been deleted successfully; otherwise, false</returns>
        public bool DeleteField(string fieldName)
        {
            bool rc = false;
            try
            {
                // An empty name returns false; a field that is already absent returns true.
                if (!String.IsNullOrEmpty(fieldName))
                {
                    if (FieldExists(fieldName))
                    {
                        string sql = "ALTER TABLE [" + SqlName(_tableName) + "] DROP COLUMN [" + SqlName(fieldName) + "] ";                        
                        // A column that an index covers is not dropped, and that is no success.
                        rc = ExecuteSucceeded(sql);
                        MqEventLog.LogInformation("DBTable.DeleteField, Field: [" + fieldName + "] deleted with: " + sql);
                    }
                    else rc = true;
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return rc;
        }

        public bool AlterFieldType(string fieldName, DataType dataType, int dataSize)
        {
            bool rc = false;
            try
            {
                if (!String.IsNullOrEmpty(fieldName))
                {
                    if (FieldExists(fieldName))
                    {
                        // A temporary column left by an earlier run is removed first; otherwise
                        // AddField below would see it, return true and keep its old type.
                        if (FieldExists("AlterTempField"))
                            DeleteField("AlterTempField");
                        // Indexes covering the column are dropped first, since the column cannot
                        // be dropped while an index covers it. They are recreated from the saved
                        // FieldIndexInfo list after the swap.
                        List<string> indexFields = new List<string>();
                        indexFields.Add(fieldName);
                        List<FieldIndexInfo> indexes = GetTableIndexes(indexFields);
                        foreach (FieldIndexInfo index in indexes)
                        {
                            RemoveIndex(index);
                        }
                        // The swap adds AlterTempField with the new type, copies every value
                        // across, drops the original and renames the temporary column to the
                        // original name. For example, changing Price from Text to Decimal leaves a
                        // Decimal column named Price that holds the converted values.
                        AddField("AlterTempField", dataType, dataSize);
                        var sql = "UPDATE [" + SqlName(_tableName) + "] SET [AlterTempField]=[" + SqlName(fieldName) + "]";
                        // Values that do not convert to the new type make this update fail.
                        if (ExecuteSucceeded(sql) && DeleteField(fieldName))
                        {
                            // The rename's result is what this method returns; a missing field, an
                            // empty name or a failed copy or drop returns false.
                            rc = RenameField("AlterTempField", fieldName);
                            foreach (FieldIndexInfo index in indexes)
                            {
                                CreateIndex(index);
                            }

                        }
                        else
                        {
                            // A failed copy or drop keeps the original column: the temporary
                            // column goes and the indexes are rebuilt.
                            DeleteField("AlterTempField");
                            foreach (FieldIndexInfo index in indexes)
                            {
                                CreateIndex(index);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError("DBTable.AddField:" + ex);
            }
            return rc;
        }

        /// <summary>
        /// Drops one index described by FieldIndexInfo; errors are logged and not returned, so the
        /// caller cannot tell whether the drop happened.
        /// </summary>
        private void RemoveIndex(FieldIndexInfo index)
        {
            try
            {
                var sql = "";
                // Primary keys and unique constraints are dropped with ALTER TABLE. Other indexes,
                // unique ones made with CREATE UNIQUE INDEX among them, are dropped with DROP INDEX.
                if (index.IsPrimary)
                    sql = "ALTER TABLE [" + SqlName(_tableName) + "] DROP CONSTRAINT [" + SqlName(index.Name) + "]";
                else if (index.IsUniqueConstraint)
                    sql = "ALTER TABLE [" + SqlName(_tableName) + "] DROP CONSTRAINT [" + SqlName(index.Name) + "]";
                else
                    sql = "DROP INDEX [" + SqlName(_tableName) + "].[" + SqlName(index.Name) + "]";
                if (sql != "")
                {
                    MqEventLog.LogInformation("Remove index with " + sql);
                    _ds.ExecuteQuery(sql);
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Counts sys.indexes rows with this name on the object that OBJECT_ID resolves for the
        /// table name; there is no catch, so failures reach the caller.
        /// </summary>
        public bool IndexExists(string indexName)
        {
            var sql = "SELECT COUNT(*) FROM sys.indexes " +
                " WHERE name = '" + SqlLiteral(indexName) + "' AND object_id = OBJECT_ID('" + SqlLiteral(_tableName) + "')";
            var result = _ds.ExecuteScalar(sql);
            var recCount = MqCenUtils.IfNullL(result);
            return recCount > 0;
        }
        public void CreateIndex(FieldIndexInfo index)
        {
            try
            {
                var sql = "";
                // Null Columns means nothing is created. Otherwise the columns are joined with
                // commas as given, so [nID, tName] gives (nID,tName), and neither they nor the
                // index name are bracketed.
                if (index.Columns != null)
                {
                    string columns = string.Join(",", index.Columns);
                    // Order matters: a primary key is also unique, so it is checked first. A
                    // unique constraint read by GetTableIndexes comes back as a unique index,
                    // because sys.indexes marks it unique and IsUniqueConstraint is not read here.
                    if (index.IsPrimary)
                        sql = "ALTER TABLE [" + SqlName(_tableName) + "] ADD CONSTRAINT [" + SqlName(index.Name) + "] PRIMARY KEY (" + columns + ")";
                    else if (index.IsUnique)
                        sql = "CREATE UNIQUE INDEX " + index.Name + " ON [" + SqlName(_tableName) + "](" + columns + ")";
                    else
                        sql = "CREATE INDEX " + index.Name + " ON [" + SqlName(_tableName) + "](" + columns + ")";
                    if (sql != "")
                    {
                        MqEventLog.LogInformation("Create index with " + sql);
                        _ds.ExecuteQuery(sql);
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
        }
        public bool RenameField(string fieldName, string newFieldName)
        {            
            bool rc = false;
            try
            {
                // Both names are required. The result is false, with a warning, when the source
                // column is missing or the target name is already taken.
                if (!String.IsNullOrEmpty(fieldName) && !String.IsNullOrEmpty(newFieldName))
                {
                    if (FieldExists(fieldName))
                    {
                        if (!FieldExists(newFieldName))
                        {
                            // sp_rename gets the table-qualified bracketed column and the bare new
                            // name, for example 'Items.[Old]', 'New', 'COLUMN'; the whole first
                            // argument then has its quotes doubled.
                            string sql = "sp_rename '" + SqlLiteral(_tableName + ".[" + SqlName(fieldName) + "]") + "', '" + SqlLiteral(newFieldName) + "', 'COLUMN' ";                            
                            _ds.ExecuteScalar(sql);
                            MqEventLog.LogInformation("DBTable.RenameField, Field: [" + fieldName + "] renamed with: " + sql);
                            rc = true;
                        }
                        else
                        {
                            MqEventLog.LogWarning("Not renaming " + fieldName + " to " + newFieldName + " because it already exists in " + _tableName);
                        }
                    }
                    else
                    {
                        MqEventLog.LogWarning("Not renaming " + fieldName + " to " + newFieldName + " because it doesn't exist in " + _tableName);
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError("DBTable.AddField:" + ex);
            }
            return rc;
        }

        /// <summary>
        /// Checks if the id exists in data source
        /// </summary>
        /// <param name="idToSearch">the id you are searching for</param>
        /// <param name="fieldNameToSearchIn">the name of the field you want to search in</param>
        /// <returns>true, if the id exists in data source; otherwise, false</returns>
        public bool RecordExists(int idToSearch, string fieldNameToSearchIn)
        {
            bool recExists = false;
            try
            {
                // Selects the search field itself where it equals the id, so a row exists when the
                // returned value converts back to that id; a null result means no row.
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fieldNameToSearchIn, _tableName); // SELECT fieldName FROM TableName 
                sql.AddEqualCondition(fieldNameToSearchIn, idToSearch); // WHERE id = 1

                object scalar = _ds.ExecuteScalar(sql);
                if (scalar != null)
                {
                    if (Convert.ToInt32(scalar) == idToSearch)
                        recExists = true;
                }
            }
            catch (Exception ex)
            {
                // The stack trace is logged before the exception so that the calling path shows in
                // the log.
                StackTrace stackTrace = new StackTrace();
                MqUtilsNET.MqEventLog.LogError("DBTable.RecordExists, Table: " + TableName + "\nStack:" + stackTrace);
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return recExists;
        }

        public bool RecordExists(SQLStatementBuilder sqlWhere, out int foundRecordID)
        {
            bool rc = false;
            foundRecordID = ID_NotFound;
            try
            {
                // Adds SELECT nID FROM this table to the caller's builder, which already holds the
                // WHERE conditions, so this call changes that builder.
                sqlWhere.Select(DEFAULT_FLD_ID, _tableName);
                foundRecordID =MqCenUtils.IfNullL(_ds.ExecuteScalar(sqlWhere));
                // An ID of 0 counts as not found, and the out value is then set to ID_NotFound
                // (-5555).
                if (foundRecordID!=0)
                    rc = true;
                else
                    foundRecordID = ID_NotFound;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return rc;
        }

        public bool RecordExists(SQLStatementBuilder sqlWhere)
        {
            bool rc = false;
            try
            {
                // Any row that matches the caller's conditions makes this true; a null data set
                // throws inside the try and is logged, giving false.
                sqlWhere.SelectAll(_tableName);                
                DataSet ds = _ds.ExecuteQuery(sqlWhere);
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                    rc = true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return rc;
        }

        public bool RecordExists(string fieldNameToSearchIn, string valueToSearch, out int foundRecordID)
        {
            bool rc = false;
            // The -1 is replaced by the inner call, which sets ID_NotFound first, so a miss
            // returns -5555.
            foundRecordID = -1;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.AddEqualCondition(fieldNameToSearchIn,valueToSearch,true);
                rc = RecordExists(sql, out foundRecordID);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return rc;
        }
        /// <summary>
        /// Checks if the value to search exists in table field
        /// </summary>
        /// <param name="fieldNameToSearchIn">table field to search for</param>
        /// <param name="valueToSearch">the value you're looking for</param>
        /// <returns>true, if the searched value is in table field; otherwise, false</returns>
        public bool RecordExists(string fieldNameToSearchIn, string valueToSearch)
        {            
            int foundRecordID = -1;
            return RecordExists(fieldNameToSearchIn, valueToSearch, out foundRecordID);
        }

        // where: without the word 'where'
        public int GetMax(string fieldForMax, string where = "")
        {
            int result = 0;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                // Takes one row of the field sorted in descending order, which is the largest
                // value; values 3, 9 and 5 give 9. The optional where text is ANDed onto the
                // query, and an error gives 0.
                sql.Select(fieldForMax, _tableName, 1);
                sql.AndToAllWhere(where);
                sql.Sort(fieldForMax, OrderDirection.Descending);
                result = MqCenUtils.IfNullL(_ds.ExecuteScalar(sql));
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return result;
        }
        /// <summary>
        /// Returns the value of searched field from the record you search by value in another field
        /// </summary>
        /// <param name="idToSearch">the value, you are searching for</param>
        /// <param name="fieldNameToSearchIn">the name the field, you are searching in</param>
        /// <param name="fieldNameToReturn">the name the field, you want to get the value from</param>
        /// <returns>the value of searched field is found; otherwise, null</returns>
        public object GetRecordValue(int idToSearch, string fieldNameToSearchIn, string fieldNameToReturn)
        {
            object result = null;

            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fieldNameToReturn, _tableName);  // SELECT fieldNameToReturn FROM TableName
                sql.AddEqualCondition(fieldNameToSearchIn, idToSearch); // WHERE fieldNameToSearchIn = idToSearch
                // Returns the raw scalar, or null when the lookup throws.
                result = _ds.ExecuteScalar(sql);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return result;
        }

        public int GetRecordID(string fieldNameToSearchIn, string searchValue, string fieldNameToReturn)
        {
            // Stays ID_NotFound when no value comes back or the lookup throws; a found value is
            // converted with IfNullL.
            int id = ID_NotFound;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fieldNameToReturn, _tableName);
                sql.AddEqualCondition(fieldNameToSearchIn, searchValue);
                object scalar = _ds.ExecuteScalar(sql);
                if (scalar != null)
                    id =  MqCenUtils.IfNullL(scalar);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return id;
        }

        public int GetRecordID(string fieldNameToSearchIn, int searchValue, string fieldNameToReturn)
        {
            // Same as the string overload, but compares against an integer value.
            int id = ID_NotFound;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fieldNameToReturn, _tableName);
                sql.AddEqualCondition(fieldNameToSearchIn, searchValue);
                object scalar = _ds.ExecuteScalar(sql);
                if (scalar != null)
                    id =  MqCenUtils.IfNullL(scalar);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return id;
        }


        public int GetColumnCount()
        {
            int rc = 0;
            try
            {
                // Counts by table name alone, so same-named tables in several schemas add up; an
                // error gives 0.
                string sql = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS " +
                    "where table_name = '" + SqlLiteral(_tableName) + "'";
                return MqCenUtils.IfNullL(_ds.ExecuteScalar(sql));
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return rc;
        }

        public int GetColumnSize(string columnName)
        {
            int rc = 0;
            try
            {
                // character_maximum_length is the declared length of a character column, -1 for
                // NVARCHAR(MAX) and NULL for other types; an error gives 0.
                string sql = "SELECT character_maximum_length FROM INFORMATION_SCHEMA.COLUMNS " +
                    "where table_name = '" + SqlLiteral(_tableName) + "' AND column_name='" + SqlLiteral(columnName) + "'";
                rc = MqCenUtils.IfNullL(_ds.ExecuteScalar(sql));
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return rc;
        }

        /// <summary>
        /// Deletes a record by where conditions
        /// </summary>
        /// <param name="sqlWhere">statement holding the where conditions</param>
        /// <returns></returns>
        public void DeleteRecord(SQLStatementBuilder sqlWhere)
        {
            try
            {
                // Turns the caller's builder, which holds the conditions, into a DELETE on this
                // table, so every matching row is removed.
                sqlWhere.Start_Delete(this._tableName);
                _ds.ExecuteNonQuery(sqlWhere);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }

        }

        /// <summary>
        /// Deletes a record by id
        /// </summary>
        /// <param name="uniqueField"></param>
        /// <param name="id"></param>
        public void DeleteRecord(string uniqueField, int id)
        {
            // Deletes every row whose uniqueField equals id; there is no catch here, but the
            // called overload logs failures.
            SQLStatementBuilder sql = new SQLStatementBuilder();
            sql.AddEqualCondition(uniqueField, id);
            this.DeleteRecord(sql);
        }

        public TableType GetTableType()
        {
            // Table is the default, and it is kept when the type check does not pass or the query
            // throws.
            TableType result = TableType.Table;
            try
            {
                string sql = "SELECT TYPE FROM SYS.OBJECTS WHERE NAME ='" + SqlLiteral(_tableName) + "'";
                if (String.Compare(MqCenUtils.IfNull(_ds.ExecuteScalar(sql)), "V", true) > 0)
                    result = TableType.View;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return result;
        }

        public List<FieldIndexInfo> GetTableIndexes(List<string> fields)
        {
            List<FieldIndexInfo> list = new List<FieldIndexInfo>();
            try
            {
                // Quotes each field into an IN list, so nID and tName give 'nID','tName'; no
                // fields means no query and an empty list.
                string fieldList = "";
                foreach (string field in fields)
                {
                    if (!string.IsNullOrEmpty(fieldList))
                        fieldList += ",";
                    fieldList += "'" + SqlLiteral(field) + "'";
                }
                if (!string.IsNullOrEmpty(fieldList))
                {
                    // Returns one row for each index and listed column it covers, so an index
                    // covering two listed fields appears twice in the result.
                    string sql = "SELECT sys.indexes.name AS 'IndexName',sys.columns.name AS 'ColumnName',"+
                        "sys.indexes.is_primary_key AS 'IsPrimaryKey',sys.indexes.is_unique AS 'IsUnique',sys.indexes.is_unique_constraint AS 'IsUniqueConstraint' FROM sys.indexes, sys.index_columns, sys.columns, sys.tables " +
                      "WHERE sys.indexes.object_id = sys.index_columns.object_id " +
                      "and sys.indexes.index_id = sys.index_columns.index_id " +
                      "and sys.index_columns.object_id = sys.columns.object_id " +
                      "and sys.index_columns.column_id = sys.columns.column_id " +
                      "and sys.indexes.object_id = sys.tables.object_id " +
                      " and sys.tables.name='" + SqlLiteral(_tableName) + "' " +
                      " and sys.columns.name IN(" + fieldList + ")";
                    DataSet ds = _ds.ExecuteQuery(sql);
                    if (ds != null)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            FieldIndexInfo info = new FieldIndexInfo();
                            info.Name = VNDataRow.Get(dr, "IndexName");
                            info.IsPrimary = VNDataRow.GetB(dr, "IsPrimaryKey");
                            info.IsUnique = VNDataRow.GetB(dr, "IsUnique");
                            info.IsUniqueConstraint = VNDataRow.GetB(dr, "IsUniqueConstraint");
                            // The row names only one column, so a second query fills in every
                            // column of that index.
                            info.Columns = this.GetIndexColumns(info);
                            list.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return list;
        }

        private List<string> GetIndexColumns(FieldIndexInfo index)
        {
            List<string> columns = new List<string>();
            try
            {
                // Lists the columns of the named index on this table; on an error the list keeps
                // whatever was read before it.
                string sql = "SELECT sys.columns.name AS 'ColumnName' FROM sys.indexes, sys.index_columns, sys.columns, sys.tables " +
                      "WHERE sys.indexes.object_id = sys.index_columns.object_id " +
                      "and sys.indexes.index_id = sys.index_columns.index_id " +
                      "and sys.index_columns.object_id = sys.columns.object_id " +
                      "and sys.index_columns.column_id = sys.columns.column_id " +
                      "and sys.indexes.object_id = sys.tables.object_id " +
                      " and sys.tables.name='" + SqlLiteral(_tableName) + "' " +
                      " and sys.indexes.name='" + SqlLiteral(index.Name) + "'";
                DataSet ds = _ds.ExecuteQuery(sql);
                if (ds != null)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        string col = VNDataRow.Get(dr, "ColumnName");
                        columns.Add(col);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return columns;
        }

        /// <summary>
        /// Saves an IUpdateable record. IUpdateable is an interface that provides
        /// for forming an insert or update query based on the fields and ID of the object.
        /// This method does not save related objects.
        /// </summary>
        /// <param name="updateableRecord"></param>
        /// <returns>True if the save was successful</returns>
        /// <remarks>
        /// Objects should use this method to save their own object data, and iterate through any
        /// related/child data to call this method to save them as well.
        /// </remarks>
        public bool SaveRecord(IUpdateableRecord updateableRecord)
        {
            bool rc=false;
            try
            {
                MqEventLog.LogInformation("Saving the record with ID " + updateableRecord.ID + 
                    " in the database:" + this._ds.DatabaseFullName);
                SQLStatementBuilder sql = new SQLStatementBuilder();
                // A row with this record's nID gets an UPDATE of its fields; otherwise an INSERT
                // adds nID first and then the same fields.
                if(this.RecordExists(updateableRecord.ID,DEFAULT_FLD_ID)){
                    sql.Start_Update(TableName);
                    SetUpdateFields(sql, updateableRecord);
                    //WHERE condition                    
                    sql.AddEqualCondition(DEFAULT_FLD_ID, updateableRecord.ID);
                }
                else {
                    sql.Start_Insert(TableName);
                    //first setting the ID 
                    sql.AddInsertField(DEFAULT_FLD_ID, updateableRecord.ID);
                    //Then all the others
                    SetInsertFields(sql, updateableRecord);
                    sql.FinishInsert();
                }
                _ds.ExecuteNonQuery(sql);
                // True once the statement ran without an exception.
                rc = true;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }
            return rc;
        }

        private void SetUpdateFields(SQLStatementBuilder sql, IUpdateableRecord updateableRecord)
        {
            List<FieldValueMapping> list = updateableRecord.FieldValues;
            if (list != null)
            {
                foreach (FieldValueMapping map in list)
                {
                    // Each DataType picks a typed value: Boolean uses ValueB, Currency and Decimal
                    // use ValueC, date and time types use ValueD, text types use ValueS, and
                    // Number and SingleChoice use ValueL; other types are skipped. SetInsertFields
                    // uses the same mapping, so a change here belongs there too.
                    switch (map.DataType)
                    {
                        case DataType.Boolean:
                            sql.AddUpdateSet(map.FieldName, map.ValueB);
                            break;
                        case DataType.Currency:
                        case DataType.Decimal:
                            sql.AddUpdateSet(map.FieldName, map.ValueC);
                            break;
                        case DataType.Date:
                        case DataType.Time:
                        case DataType.DateTime:
                            sql.AddUpdateSet(map.FieldName, map.ValueD);
                            break;
                        case DataType.Text:
                        case DataType.Memo:
                        case DataType.MultiChoice:
                        case DataType.HTML:
                        case DataType.Password:
                            sql.AddUpdateSet(map.FieldName, map.ValueS);
                            break;
                        case DataType.Number:
                        case DataType.SingleChoice:
                            sql.AddUpdateSet(map.FieldName, map.ValueL);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        private void SetInsertFields(SQLStatementBuilder sql, IUpdateableRecord updateableRecord)
        {
            List<FieldValueMapping> list = updateableRecord.FieldValues;
            if (list != null)
            {
                foreach (FieldValueMapping map in list)
                {
                    // Same mapping as SetUpdateFields, but it adds insert columns and values.
                    switch (map.DataType)
                    {
                        case DataType.Boolean:
                            sql.AddInsertField(map.FieldName, map.ValueB);
                            break;
                        case DataType.Currency:
                        case DataType.Decimal:
                            sql.AddInsertField(map.FieldName, map.ValueC);
                            break;
                        case DataType.Date:
                        case DataType.Time:
                        case DataType.DateTime:
                            sql.AddInsertField(map.FieldName, map.ValueD);
                            break;
                        case DataType.Text:
                        case DataType.Memo:
                        case DataType.MultiChoice:
                        case DataType.HTML:
                        case DataType.Password:
                            sql.AddInsertField(map.FieldName, map.ValueS);
                            break;
                        case DataType.Number:
                        case DataType.SingleChoice:
                            sql.AddInsertField(map.FieldName, map.ValueL);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
