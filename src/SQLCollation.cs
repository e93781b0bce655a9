/*
 * Finds character columns in user tables whose collation differs from their database's collation.
 * It then either writes scripts that drop and recreate the indexes on those columns, or alters the
 * columns to the database collation. Both public methods walk a list of VNDataStore databases and
 * use GetFieldsWithoutDefaultCollation to pick the columns; GenerateScripts also asks DBTable,
 * through GetTableIndexes, for the indexes that touch them. GenerateScripts has to run before
 * UpdateColumns, because once the columns carry the database collation the query no longer returns
 * them and the scripts hold only the START and END markers. The scripts are written to files and
 * are not executed here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ADODB;
using System.Data;
using MqUtilsNET;

namespace CyneZo
{
    public class SQLCollation
    {
        /// <summary>
        /// Builds two script texts side by side: one of drops and one of matching re-creations.
        /// Each database gets a START and END comment marker even when it yields no statements, and
        /// each statement ends with GO on its own line. Any exception is logged and the method
        /// returns, so an error thrown before the writes leaves neither file written.
        /// </summary>
        public static void GenerateScripts(List<VNDataStore> dbs)
        {
            try
            {
                // Reused for every generated statement. Each Exists check runs at once, so the
                // lambda compares against the statement just built.
                string sql;
                string dropStatement = "";
                string createStatement = "";
                foreach (VNDataStore ds in dbs)
                {
                    dropStatement += "-- " + ds.DatabaseName + " START --\n";
                    createStatement += "-- " + ds.DatabaseName + " START --\n";
                    // Recreated for each database, so duplicate statements are only removed within
                    // one database.
                    List<string> dropQueries = new List<string>();
                    List<string> createQueries = new List<string>();
                    foreach (string tableName in ds.DataTables())
                    {
                        // Passing tableName limits the collation query to this table. A table with
                        // no mismatched columns gets no index lookup.
                        List<SQLCollationFieldInfo> fields = GetFieldsWithoutDefaultCollation(ds, tableName);
                        if (fields.Count > 0)
                        {
                            List<FieldIndexInfo> indexes = GetTableIndexes(ds, tableName, fields);
                            foreach (FieldIndexInfo index in indexes)
                            {
                                // An index without a column list produces no statements.
                                if (index.Columns != null)
                                {
                                    string columnsAsCommaDelim = String.Join(",", index.Columns);
                                    // A primary key index is handled only by this branch, even if
                                    // it is also unique.
                                    if (index.IsPrimary)
                                    {
                                        sql = "ALTER TABLE [" + tableName + "] DROP CONSTRAINT [" + index.Name + "]\nGO\n";
                                        // Exact duplicate strings are kept once, so an index
                                        // returned more than once for a table yields one drop and
                                        // one create.
                                        if (!dropQueries.Exists(x => x == sql)) dropQueries.Add(sql);
                                        // The re-creation carries only the constraint name and the
                                        // comma-joined column list from index.Columns; no other
                                        // index options appear in either script.
                                        sql = "ALTER TABLE [" + tableName + "] ADD CONSTRAINT [" + index.Name + "] PRIMARY KEY (" + columnsAsCommaDelim + ")\nGO\n";
                                        if (!createQueries.Exists(x => x == sql)) createQueries.Add(sql);
                                    }
                                    else if (index.IsUnique)
                                    {
                                        // A unique constraint is dropped as a constraint and a
                                        // unique index with DROP INDEX; both are recreated below
                                        // as a unique index.
                                        if (index.IsUniqueConstraint)
                                            sql = "ALTER TABLE [" + tableName + "] DROP CONSTRAINT [" + index.Name + "]\nGO\n";
                                        else
                                            sql = "DROP INDEX [" + tableName + "].[" + index.Name + "]\nGO\n";
                                        if (!dropQueries.Exists(x => x == sql)) dropQueries.Add(sql);
                                        sql = "CREATE UNIQUE INDEX " + index.Name + " ON [" + tableName + "](" + columnsAsCommaDelim + ")\nGO\n";
                                        if (!createQueries.Exists(x => x == sql)) createQueries.Add(sql);
                                    }
                                    else
                                    {
                                        // Any other index is dropped and recreated as a plain
                                        // non-unique index over the same columns.
                                        sql = "DROP INDEX [" + tableName + "].[" + index.Name + "]\nGO\n";
                                        if (!dropQueries.Exists(x => x == sql)) dropQueries.Add(sql);
                                        sql = "CREATE INDEX " + index.Name + " ON [" + tableName + "](" + columnsAsCommaDelim + ")\nGO\n";
                                        if (!createQueries.Exists(x => x == sql)) createQueries.Add(sql);
                                    }
                                }
                            }
                        }
                    }
                    // The USE line is added only when there is something to run, so a database
                    // with no affected indexes gets just its two markers. The output reads USE
                    // [Db], GO, a blank line, then each statement with its GO, separated by blank
                    // lines.
                    if (dropQueries.Count > 0)
                    {
                        dropStatement += "USE [" + ds.DatabaseName + "]\nGO\n\n" + String.Join("\n", dropQueries);
                    }
                    if (createQueries.Count > 0)
                    {
                        createStatement += "USE [" + ds.DatabaseName + "]\nGO\n\n" + String.Join("\n", createQueries);
                    }
                    dropStatement += "-- " + ds.DatabaseName + " END --\n\n";
                    createStatement += "-- " + ds.DatabaseName + " END --\n\n";
                }
                // Both files go to the Support folder under the tools folder and are overwritten
                // on every run.
                File.WriteAllText(Path.Combine(BRAVOVIOInstallationPaths.ToolsFolder(), @"Support\CollationDropIndexes.sql"), dropStatement);
                File.WriteAllText(Path.Combine(BRAVOVIOInstallationPaths.ToolsFolder(), @"Support\CollationCreateIndexes.sql"), createStatement);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Alters every mismatched column in each database to that database's collation, running
        /// one ALTER TABLE per column immediately through ExecuteQuery. The first exception ends
        /// the whole run: columns already altered stay altered, and the remaining columns and
        /// databases are skipped. The error is only logged.
        /// </summary>
        public static void UpdateColumns(List<VNDataStore> dbs)
        {
            try
            {
                foreach (VNDataStore ds in dbs)
                {
                    string dbCollation = ds.Collation();
                    // A database whose collation comes back null or empty is skipped.
                    if (!String.IsNullOrEmpty(dbCollation))
                    {
                        List<SQLCollationFieldInfo> fields = GetFieldsWithoutDefaultCollation(ds);
                        foreach (SQLCollationFieldInfo field in fields)
                        {
                            // The type text already includes its length, e.g. ALTER TABLE [T]
                            // ALTER COLUMN [C] nvarchar(50) COLLATE followed by the database
                            // collation and NOT NULL.
                            string sql = "ALTER TABLE [" + field.TableName + "] ALTER COLUMN [" + field.FieldName + "] " + field.FieldDataType + " COLLATE " + dbCollation;
                            // The current nullability is written out so the ALTER COLUMN restates
                            // it rather than leaving it to the default.
                            if (field.FieldIsNullable)
                            {
                                sql += " NULL";
                            }
                            else
                            {
                                sql += " NOT NULL";
                            }
                            ds.ExecuteQuery(sql);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Queries the system catalog for columns of user tables ('U') that have a collation not
        /// matching the database's; an empty tableName covers all tables. Tables and types whose
        /// names start with sys are excluded. Returns an empty list, not null, when the database
        /// has no collation, the query returns null, or anything throws.
        /// </summary>
        private static List<SQLCollationFieldInfo> GetFieldsWithoutDefaultCollation(VNDataStore ds, string tableName = "")
        {
            List<SQLCollationFieldInfo> fields = new List<SQLCollationFieldInfo>();
            try
            {
                string dbCollation = ds.Collation();
                if (!String.IsNullOrEmpty(dbCollation))
                {
                    string sql = "SELECT sys.objects.name AS 'TableName', " +
                                 "sys.columns.name AS 'FieldName', sys.types.name AS 'FieldType', " +
                                 "sys.columns.max_length AS 'FieldSize', sys.columns.is_nullable AS 'IsNullable' " +
                                 "FROM sys.columns, sys.objects, sys.types " +
                                 "WHERE sys.columns.object_id = sys.objects.object_id " +
                                 " AND sys.objects.TYPE = 'U' " +
                                 "AND sys.types.system_type_id = sys.columns.system_type_id " +
                                 "AND sys.columns.collation_name IS NOT NULL " +
                                 "AND not sys.columns.collation_name like '" + dbCollation.Replace("'", "''") + "' " +
                                 "AND NOT(sys.objects.NAME LIKE 'sys%') AND NOT(sys.types.name LIKE 'sys%' )";
                    // Single quotes in the collation and the table name are doubled so they stay
                    // inside the SQL string literals.
                    if (!String.IsNullOrEmpty(tableName))
                    {
                        sql += " AND sys.objects.name='" + tableName.Replace("'", "''") + "'";
                    }
                    DataSet fieldsDs = ds.ExecuteQuery(sql);
                    if (fieldsDs != null)
                    {
                        // Only the first result table is read.
                        foreach (DataRow row in fieldsDs.Tables[0].Rows)
                        {
                            SQLCollationFieldInfo field = new SQLCollationFieldInfo();
                            field.TableName = VNDataRow.Get(row, "TableName");
                            field.FieldName = VNDataRow.Get(row, "FieldName");
                            field.FieldIsNullable = VNDataRow.GetB(row, "IsNullable");

                            string fieldType = VNDataRow.Get(row, "FieldType");
                            long fieldSize = VNDataRow.GetL(row, "FieldSize");
                            // A max_length of -1 marks a MAX type, e.g. nvarchar becomes
                            // nvarchar(MAX).
                            if (fieldSize == -1)
                            {
                                fieldType += "(MAX)";
                            }
                            else
                            {
                                // max_length is in bytes, and only nchar and nvarchar take two
                                // bytes per character. For example, nvarchar 100 gives (50) and
                                // varchar 100 gives (100).
                                if (fieldType == "nchar" || fieldType == "nvarchar") fieldSize /= 2;
                                fieldType += "(" + fieldSize + ")";
                            }
                            field.FieldDataType = fieldType;

                            MqEventLog.LogInformation("Adding " + field.TableName + "." + field.FieldName + " to the fields without default collation");

                            fields.Add(field);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return fields;
        }
        /// <summary>
        /// Reduces the fields to their column names and hands them, with the table, to DBTable,
        /// whose GetTableIndexes decides which indexes are returned. There is no catch here, so an
        /// error reaches the catch in GenerateScripts.
        /// </summary>
        private static List<FieldIndexInfo> GetTableIndexes(VNDataStore ds, string tableName, List<SQLCollationFieldInfo> fields)
        {
            List<string> fieldNames = new List<string>();
            foreach (SQLCollationFieldInfo field in fields)
            {
                fieldNames.Add(field.FieldName);
            }
            DBTable table = new DBTable(ds, tableName);
            return table.GetTableIndexes(fieldNames);
        }
    }
}
