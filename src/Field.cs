/*
 * Describes one field of the DTS definition and turns its values between choice IDs and choice
 * names. For SingleChoice fields, ChoiceValues builds a ChoiceTable on first use from the data
 * store collection given to the constructor and reuses it, and the conversion methods go through
 * it. GetChoiceList instead builds a new DataAccessChoiceTable from the collection passed in,
 * using the field's choice table, choice data store type and where clause. IsInTable matches the
 * field against a table definition by data store and name.
 */
using System;
using System.Data.OleDb;
using MqUtilsNET;

namespace CyneZo
{
    public class Field : DtsFieldDef
    {
        public const string TBL_DTS_FIELDS  = "tblDtsFields";
        public const string FLD_ID = "nID";
        public const string FLD_CAPTION = "tCaption";
        public const string FLD_BOUND_CONTROL = "tBoundControlName";
        public const string FLD_DATA_TYPE = "nDataType";
        public const string FLD_TAB_ID = "nDestinationTabID";

        /// <summary>
        /// Created on the first read of ChoiceValues and null until then; later reads reuse it.
        /// </summary>
        private ChoiceTable _choiceTable;
        private DataAccessChoiceTable _dataAccessChoiceTable;

        private VNDataStoreCollection _dsColl;

        public Field(VNDataStoreCollection dsColl)
        {
            _dsColl = dsColl;
        }

        public ChoiceTable ChoiceValues
        {
            get
            {
                if (_choiceTable == null)
                {
                    _choiceTable = new ChoiceTable(this, _dsColl);
                }
                return _choiceTable;
            }
        }


        public DataAccessChoiceTable GetChoiceList(VNDataStoreCollection dataStores)
        {
            // Cleared first, so a failed build leaves null stored rather than the previous list;
            // the exception is logged and then rethrown to the caller.
            _dataAccessChoiceTable = null;
            try
            {
                VNDataStore choiceDS = dataStores.Get(this.ChoiceTable_DSType);

                _dataAccessChoiceTable = new DataAccessChoiceTable(choiceDS, this.ChoiceTable);
                _dataAccessChoiceTable.WhereConditions = this.ChoiceTable_Where;
            }
            catch (Exception exp)
            {
                MqEventLog.LogError(exp);
                throw;
            }
            return _dataAccessChoiceTable;
        }


        public string ConvertToChoiceNameIfNeeded(string value)
        {
            int id;
            // Only numeric strings of a SingleChoice field are converted. A number that is itself
            // an existing choice value is kept as it is; otherwise it is read as an ID, so "12"
            // becomes GetName(12) unless "12" is a value.
            if (this.DataType == DataType.SingleChoice && int.TryParse(value, out id))
            {
                if (!this.ChoiceValues.ValueExists(value))
                {
                    value = this.ChoiceValues.GetName(id);
                }
            }
            return value;
        }

        public string[] ConvertToChoiceNameIfNeeded(string[] values)
        {
            // Stays null for a field that is not SingleChoice, so callers get null back, not the
            // input array.
            string[] retValue = null;
            if (this.DataType == DataType.SingleChoice)
            {
                retValue = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    retValue[i] = ConvertToChoiceNameIfNeeded(values[i]);
                }
            }
            return retValue;
        }

        public int ConvertToChoiceIDIfNeeded(string value)
        {
            // ID_NotFound is returned for a non-SingleChoice field, and when the ID lookup fails. A
            // numeric string returns its own number without checking that it is a valid choice ID.
            int id = DBTable.ID_NotFound;
            try
            {
                if (this.DataType == DataType.SingleChoice && !int.TryParse(value, out id))
                {
                    id = this.ChoiceValues.GetID(value);
                }
            }
            catch (Exception exp)
            {
                MqEventLog.LogError(exp);
                // Any lookup failure is logged and reported as ID_NotFound instead of being
                // thrown.
                id = DBTable.ID_NotFound;
            }
            return id;
        }

        public enum DataSizeEnum : int
        {
            Integer = 3,
            Long = 4,
            Double = 7
        }

        /// <summary>
        /// Checks whether this field belongs to the given table
        /// </summary>
        /// <param name="tableDef"></param>
        /// <returns></returns>
        public bool IsInTable(IVNTableDef tableDef)
        {
            bool retVal = false;
            // Data stores must match exactly; the table names are compared case-insensitively by
            // lowering both.
            if (tableDef.DataStore == this.TableDSType)
            {
                retVal = tableDef.Name.ToLower() == this.Table.ToLower();
            }
            return retVal;
        }
    }
}
