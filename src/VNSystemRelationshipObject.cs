/*
 * Static helpers for rows in link tables identified by up to five key columns: existence checks,
 * delete, insert, and insert-or-update. Each helper builds its statement with SQLStatementBuilder
 * and runs it on the VNDataStore passed in, using ExecuteScalar for checks and ExecuteNonQuery for
 * writes. Every ExistsInDB, Delete and Add catches exceptions, logs them and returns false or
 * nothing, so a failed query looks the same as a missing row. AddOrUpdate calls one ExistsInDB to
 * choose between UPDATE and INSERT, and it is the only helper that lets a failed write throw to
 * its caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MqUtilsNET;

namespace CyneZo
{
    public class VNSystemRelationshipObject
    {
        #region statics&constants
        /// <summary>
        /// Returns true when the query returns any non-null scalar. Because fkField1 is both the
        /// selected column and filtered to fkValue1, a found row returns that value.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                object obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Besides a non-null result, this overload requires the scalar, read through
        /// MqCenUtils.IfNullL, to equal fkValue1. Example: a row with fkField1 = 7 and fkField2 =
        /// "A" returns 7, so asking for (7, "A") gives true.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, string fkValue2, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// The value in getValueOfField comes back through valueOfField. It stays DBTable.ID_NotFound when no row
        /// is found, when no field name is given, or when the query fails.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, int fkValue3, VNDataStore ds, string getValueOfField, out int valueOfField)
        {
            bool exists = false;
            // An out parameter must be set on every path, including the catch, so the not-found
            // value is assigned before the try.
            valueOfField = DBTable.ID_NotFound;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                if (string.IsNullOrWhiteSpace(getValueOfField))
                {
                    sql.Select(fkField1, table);
                }
                else
                {
                    sql.Select(getValueOfField, table);
                }
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                object obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null)
                {
                    exists = true;
                    if (!string.IsNullOrWhiteSpace(getValueOfField))
                    {
                        valueOfField = MqCenUtils.IfNullL(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Takes four integer keys and returns true only when the returned scalar, read through
        /// IfNullL, equals fkValue1.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, int fkValue3, string fkField4, int fkValue4, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                sql.AddEqualCondition(fkField4, fkValue4);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Same shape as the three-key out overload with a fourth key added; the third key is
        /// compared as a string.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, string fkValue3, string fkField4, int fkValue4, VNDataStore ds, string getValueOfField, out int valueOfField)
        {
            bool exists = false;
            valueOfField = DBTable.ID_NotFound;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                if (string.IsNullOrWhiteSpace(getValueOfField))
                {
                    sql.Select(fkField1, table);
                }
                else
                {
                    sql.Select(getValueOfField, table);
                }
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                sql.AddEqualCondition(fkField4, fkValue4);
                object obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null)
                {
                    exists = true;
                    if (!string.IsNullOrWhiteSpace(getValueOfField))
                    {
                        valueOfField = MqCenUtils.IfNullL(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Takes five keys, with the third and fifth compared as strings; valueOfField is set in
        /// the same way as in the other out overloads.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, string fkValue3, string fkField4, int fkValue4, string fkField5, string fkValue5, VNDataStore ds, string getValueOfField, out int valueOfField)
        {
            bool exists = false;
            valueOfField = DBTable.ID_NotFound;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                if (string.IsNullOrWhiteSpace(getValueOfField))
                {
                    sql.Select(fkField1, table);
                }
                else
                {
                    sql.Select(getValueOfField, table);
                }
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                sql.AddEqualCondition(fkField4, fkValue4);
                sql.AddEqualCondition(fkField5, fkValue5);
                object obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null)
                {
                    exists = true;
                    if (!string.IsNullOrWhiteSpace(getValueOfField))
                    {
                        valueOfField = MqCenUtils.IfNullL(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// The fourth condition requires the fkField4ISNULL column to be NULL in the row, rather
        /// than equal to a value.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, int fkValue3, string fkField4ISNULL, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                sql.AddCondition_IsNull(fkField4ISNULL);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Single-key check that returns true when the returned scalar equals fkValue1.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Takes one integer key followed by two string keys, and still compares the scalar with
        /// fkValue1.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, string fkValue2, string fkField3, string fkValue3, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Takes integer, integer and string keys; AddOrUpdate uses this overload for its check.
        /// </summary>
        public static bool ExistsInDB(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, string fkField3, string fkValue3, VNDataStore ds)
        {
            bool exists = false;
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Select(fkField1, table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
                var obj = ds.ExecuteScalar(sql);
                //If there, then it must only set the values once...
                if (obj != null && MqCenUtils.IfNullL(obj) == fkValue1)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return exists;
        }

        /// <summary>
        /// Deletes every row that matches both keys. A failure is only logged, so the caller can't
        /// tell whether any rows were removed.
        /// </summary>
        public static void Delete(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, VNDataStore ds)
        {
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Start_Delete(table);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                ds.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Nothing here checks for an existing row, so calling it twice with the same pair sends
        /// two inserts; a failure is logged and swallowed.
        /// </summary>
        public static void Add(string table, string fkField1, int fkValue1, string fkField2, int fkValue2, VNDataStore ds)
        {
            try
            {
                SQLStatementBuilder sql = new SQLStatementBuilder();
                sql.Start_Insert(table);
                sql.AddInsertField(fkField1, fkValue1);
                sql.AddInsertField(fkField2, fkValue2);
                sql.FinishInsert();
                ds.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Returns true whenever ExecuteNonQuery doesn't throw, including an update that changes no
        /// rows. Nothing here catches, so a failed write throws to the caller.
        /// </summary>
        public static bool AddOrUpdate(string table, string setFieldName, string setValue, 
                                 string fkField1, int fkValue1, 
                                 string fkField2, int fkValue2, 
                                 string fkField3, string fkValue3,  
                                 VNDataStore ds)
        {
            SQLStatementBuilder sql = new SQLStatementBuilder();
            // A failed check reads as false and leads to the INSERT branch. Example: if a row with
            // keys (1, 2, "A") exists, its setFieldName is set to setValue; otherwise a new row is
            // inserted with setValue and all three keys.
            if (ExistsInDB(table, fkField1, fkValue1, fkField2, fkValue2, fkField3, fkValue3, ds))
            {
                sql.Start_Update(table);
                sql.AddUpdateSet(setFieldName, setValue);
                sql.AddEqualCondition(fkField1, fkValue1);
                sql.AddEqualCondition(fkField2, fkValue2);
                sql.AddEqualCondition(fkField3, fkValue3);
            }
            else
            {
                sql.Start_Insert(table);
                sql.AddInsertField(setFieldName, setValue);
                sql.AddInsertField(fkField1, fkValue1);
                sql.AddInsertField(fkField2, fkValue2);
                sql.AddInsertField(fkField3, fkValue3);
                sql.FinishInsert();
            }
            ds.ExecuteNonQuery(sql);
            return true;
        }
        #endregion
    }
}
