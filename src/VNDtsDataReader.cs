/*
 * Reads and writes DataRow cells addressed by DTS field rather than by column name. A field GID is
 * resolved through the FieldCollection to its ID, and GetRowColumnName turns the ID into the row's
 * column name. A missing field or column, or any exception, is logged and gives null or false from
 * the accessors instead of being thrown.
 */
using System;

using System.Data;

using MqSQL10;
using MqUtilsNET;


namespace CyneZo
{
    public partial class VNDtsDataReader
    {
        //Wraps SQL or f/w reader
        private FieldCollection m_oFlds;
        private CMqSQLFieldCol m_oSQLFlds;

        public VNDtsDataReader(FieldCollection oFlds, CMqSQLFieldCol oSQLFlds)
        {
            m_oFlds = oFlds;
            m_oSQLFlds = oSQLFlds;
        }

        public object GetItem(string sFieldGID, DataRow oRow)
        {
            try
            {
                object oVal = null;
                Field oFld = m_oFlds.GetField(sFieldGID, true);
                if (oFld != null)
                {
                    oVal = GetItem(oFld.ID, oRow);
                }

                return oVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }

        public object GetItem(int iFldID, DataRow oRow)
        {
            try
            {
                object oVal = null;
                string sDbColumnName = GetRowColumnName(iFldID);
                if (sDbColumnName != null)
                {
                    // A column absent from the row throws, is logged and returns null, the same as
                    // an unknown field, while a DBNull cell comes back as DBNull.
                    oVal = oRow[sDbColumnName];
                }

                return oVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }

        public bool SetItem(string sFieldGID, DataRow oRow, object value)
        {
            try
            {
                bool bRes = false;
                Field oFld = m_oFlds.GetField(sFieldGID, true);
                if (oFld != null)
                {
                    string sDbColumnName = GetRowColumnName(oFld.ID);
                    if (sDbColumnName != null)
                    {
                        // True only after the value is written; a value the column rejects throws,
                        // which is logged and returns false.
                        oRow[sDbColumnName] = value;
                        bRes = true;
                    }
                }

                return bRes;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }
    }
}
