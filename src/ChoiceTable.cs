using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;

using MqUtilsNET;


/// <summary>
/// Extends the ChoiceTableDef with methods for getting and updating data in the database
/// </summary>
/// 
namespace CyneZo
{
    public class ChoiceTable : ChoiceTableDef
    {
        /// <summary>
        /// Backing field for ChoicesDataStore. It stays null until it is either set directly or
        /// resolved from _dsColl.
        /// </summary>
        VNDataStore _choicesDS = null;
        public VNDataStore ChoicesDataStore
        {
            get
            {
                // Resolves the store lazily from _dsColl by DSType and caches it. If there is no
                // collection the getter logs a warning and returns null, and it tries again on the
                // next access.
                if (_choicesDS == null)
                {
                    if (_dsColl != null)
                    {
                        _choicesDS = _dsColl.Get(DSType);
                    }
                    else
                    {
                        MqEventLog.LogWarning("ChoiceTable.ChoicesDataStore - _dsColl is null");
                    }
                }
                return _choicesDS;
            }
            set
            {
                _choicesDS = value;
            }
        }


        /// <summary>
        /// Cache of the choice values already loaded from the table
        /// </summary>
        List<ChoiceValue> _choiceValues = new List<ChoiceValue>();
        
        /// <summary>
        /// choiceName used just to check whether a field prefix ("Alias") is found in a table, the choice name is not saved
        /// </summary>
        public const string FLD_ALIAS_PREFIX = "Alias_";

        /// <summary>
        /// Stores the sla value table (r$, US$, Euro etc.). If added any more, then perhaps add it to the system inititalise SQL too
        /// </summary>
        private const string TBL_SLA = "tblSLA";

        /// <summary>
        /// ChoiceTable is based on the DBTable class, store the object by TableName so that we can reuse it
        /// </summary>
        DBTable _dbTable;



        public ChoiceTable()
            : base()
        {
        }


        /// <summary>
        /// Any exception is logged and swallowed, so the object can come back only partly loaded.
        /// Callers cannot tell from the constructor whether loading succeeded.
        /// </summary>
        public ChoiceTable(ChoiceTableDef tblDef, VNDataStoreCollection dsColl): base()
        {
            try
            {
                _dsColl = dsColl;
                Load(tblDef.SourceTableName, tblDef.DSType, tblDef.FilterContext, tblDef.FilterProject, 
                    tblDef.CustomOrder, tblDef.ListType, 0);
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }

        public ChoiceTable(string tableName, VNDataStore.DataStoreType dsType, VNDataStoreCollection dsColl): base()
        {
            try
            {
                _dsColl = dsColl;
                // Without a definition row there are no saved settings to use. A filterProject of
                // -1 and type Unknown mark those settings as not known.
                Load(tableName, dsType, false, -1, false, ChoiceTable.Type.Unknown, 0);
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }

        /// <summary>
        /// Find the lookup table in the selected datastore by using the lookup table name
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="dsColl"></param>
        public ChoiceTable(Field fld, VNDataStoreCollection dsColl): base()
        {
            try
            {
                // Only fields that name a table and have a positive DSType are looked up. Any
                // other field leaves the object empty, with _dsColl unset.
                if (!string.IsNullOrEmpty(fld.ChoiceTable) && fld.ChoiceTable_DSType > 0)
                {
                    _dsColl = dsColl;
                    this.ChoicesDataStore = dsColl.Get(fld.ChoiceTable_DSType);

                    bool foundSpecialTable = false;
                    SQLStatementBuilder sb = new SQLStatementBuilder();
                    sb.SelectAll(TBL_DTS_FIELD_VALUE_TABLES);
                    sb.AddEqualCondition(FLD_SRC_TBL_NAME, fld.ChoiceTable);
                    sb.AddEqualCondition(FLD_DS_TYPE, (int)fld.ChoiceTable_DSType);

                    // The lookup order is the definition store first, then the users store, then
                    // the tables that LoadSpecial handles in code. The definition store is skipped
                    // when the field itself points at the users store.
                    if (fld.ChoiceTable_DSType != VNDataStore.DataStoreType.cenUsers)
                    {
                        // The registration rows live in tblDtsFieldValueTables. That table is
                        // queried in the definition store, even though the choice values
                        // themselves may live in another store.
                        DataSet ds = dsColl.Get(VNDataStore.DataStoreType.cenDef).ExecuteQuery(sb);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            LoadFromDataRow(ds.Tables[0].Rows[0]);
                            foundSpecialTable = true;
                        }
                    }

                    if (foundSpecialTable == false)
                    {
                        DataSet ds = dsColl.Get(VNDataStore.DataStoreType.cenUsers).ExecuteQuery(sb);

                        //if not then look in the users data store
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            LoadFromDataRow(ds.Tables[0].Rows[0]);
                        }
                        else
                        {
                            // LoadSpecial is reached only when no registration row exists in
                            // either store. If it also fails, SourceTableName stays empty and the
                            // overrides below are skipped.
                            if (!LoadSpecial(fld))
                                MqEventLog.LogInformation("ChoiceTable not loaded with SQL " + sb +
                                    " in " + dsColl.Get(VNDataStore.DataStoreType.cenDef).DatabaseName + 
                                    " or " + dsColl.Get(VNDataStore.DataStoreType.cenUsers).DatabaseName);
                        }
                    }

                    // Load resets IDField, NameField and Where to their defaults. The field's
                    // overrides therefore have to be applied after Load, and an empty or null override
                    // keeps the default.
                    if (this.SourceTableName != "")
                    {
                        if (!string.IsNullOrEmpty(fld.ChoiceTable_IDField))
                            IDField = fld.ChoiceTable_IDField;
                        if (!string.IsNullOrEmpty(fld.ChoiceTable_NameField))
                            NameField = fld.ChoiceTable_NameField;
                        if (!string.IsNullOrEmpty(fld.ChoiceTable_Where))
                            Where = fld.ChoiceTable_Where;
                    }
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }

        /// <summary>
        /// The key and name columns start as nID and tName, as Load sets them, so a table made by
        /// CreateAndRegister sorts its choices by name too.
        /// </summary>
        public string IDField { get; set; } = FLD_ID;
        public string NameField { get; set; } = FLD_NAME;
        public string Where { get; set; }

        /// <summary>
        /// It applies to different form layouts
        /// </summary>
        public int Layout { get; set; }

        #region Field names
        public const string TBL_DTS_FIELD_VALUE_TABLES = "tblDtsFieldValueTables";
        public const string FLD_SRC_TBL_NAME = "tSourceTableName";
        public const string FLD_DS_TYPE = "nDSType";
        public const string FLD_ID = "nID";
        public const string FLD_NAME = "tName";
        private const string FLD_CAPTION = "tCaption";
        private const string FLD_CUSTOM_ORDER = "fChoiceOrder";
        private const string FLD_EDITABLE = "fEditable";
        private const string FLD_FILTER_CONTEXT = "fFilterContext";
        private const string FLD_FILTER_PROJECT = "nFilterProject";
        public const string FLD_TYPE = "nType";
        public const string FLD_LAYOUT_ID = "nLayout";
        public const string FLD_DEPENDENT_TABLE = "tDependentTable";
        #endregion


        /// <summary>
        /// Sentinel values. ID_NotFound is what the lookups return when nothing matches.
        /// Take_Next_ID asks AddChoiceToDB to assign the next free ID.
        /// </summary>
        public const int ID_NotFound = -5555;
        public const int Take_Next_ID = -5554;

        /// <summary>
        /// Maps one tblDtsFieldValueTables row onto this definition. Null columns fall back to the
        /// defaults of the MqCenUtils and VNDataRow helpers.
        /// </summary>
        internal void LoadFromDataRow(DataRow row)
        {
            try
            {
                Load(MqCenUtils.IfNull(row[FLD_SRC_TBL_NAME]),
                    (VNDataStore.DataStoreType)MqCenUtils.IfNullL(row[FLD_DS_TYPE]),
                    VNDataRow.GetB(row, FLD_FILTER_CONTEXT),
                    VNDataRow.GetL(row, FLD_FILTER_PROJECT),
                    VNDataRow.GetB(row, FLD_CUSTOM_ORDER),
                    (ChoiceTable.Type)VNDataRow.GetL(row, FLD_TYPE),
                    VNDataRow.GetL(row, FLD_LAYOUT_ID));
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }


        /// <summary>
        /// Load tables stored in program code. I'd rather have had these records in the tblDtsFieldValueTables table than have
        /// to process them in the code. However, this is a temp measure until I have time to move them all to the database
        /// </summary>
        /// <param name="fld">Field object</param>
        /// <returns>True if a special table loaded</returns>
        internal bool LoadSpecial(Field fld)
        {
            bool specialLoaded = false;

            if (fld.ChoiceTable == "tblDtsFields")
            {
                Load(fld.ChoiceTable, fld.ChoiceTable_DSType, false, 0, false, Type.Long_Dynamic_MCol, 0);
                specialLoaded = true;
            }

            if (fld.ChoiceTable == TBL_SLA)
            {
                Load(fld.ChoiceTable, fld.ChoiceTable_DSType, false, 0, false, Type.Short_Dynamic_1Col, 0);
                specialLoaded = true;
            }

            return specialLoaded;
        }

        /// <summary>
        /// Sets every definition property in one place. Exceptions are logged, not thrown.
        /// </summary>
        internal void Load(string sourceTableName, VNDataStore.DataStoreType dsType, bool filterContext, int filterProject, bool customOrder, ChoiceTable.Type type, int layout)
        {
            try
            {
                this.SourceTableName = sourceTableName;
                this.DSType = dsType;

                // Every load resets the key, name and filter columns to nID, tName and no filter.
                // Any custom columns must be set after this call.
                this.IDField = FLD_ID;
                this.NameField = FLD_NAME;
                this.Where = "";

                this.FilterContext = filterContext;
                this.FilterProject = filterProject;
                this.CustomOrder = customOrder;
                this.ListType = type;
                this.Layout = layout;

                // Rebinds the data store to the new DSType. When _dsColl is null this throws and
                // the error is logged, but all the properties above are already set.
                _choicesDS = this._dsColl.Get(this.DSType);
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }

        private VNDataStoreCollection _dsColl = null;



        /// <summary>
        /// Finds the name of the given ID in the ChoiceTable's table
        /// </summary>
        /// <param name="valueID"></param>
        /// <returns></returns>
        public string GetName(int valueID)
        {
            string name = "";
            ChoiceValue retV = GetChoice(valueID);
            if (retV != null)
                name = retV.Name;
            return name;
        }

        /// <summary>
        /// Gets a ChoiceValue from the ValueID (if the object has not already been created)
        /// </summary>
        /// <param name="valueID"></param>
        /// <returns></returns>
        public ChoiceValue GetChoice(int valueID)
        {
            ChoiceValue retV = null;
            if (!_choiceValues.Exists((c) => c.ID == valueID))
            {
                ChoiceValue v = null;
                SQLStatementBuilder sb = new SQLStatementBuilder();
                sb.SelectAll(this.SourceTableName);
                sb.AddEqualCondition(FLD_ID, valueID);

                VNDataRow dr = _choicesDS.GetRow(sb.GetSQL());
                if (dr != null)
                {
                    v = new ChoiceValue();
                    v.Load(dr);
                    _choiceValues.Add(v);
                }
                retV = v;
            }
            else
            {
                // The Exists check above guarantees that First finds a match.
                retV = _choiceValues.First((c) => c.ID == valueID);
            }

            return retV;
        }



        /// <summary>
        /// Check if a certain ID exists in the choice table.
        /// </summary>
        /// <param name="choiceID"></param>
        /// <returns></returns>
        public bool ValueExists(int choiceID)
        {
            string name = GetName(choiceID);
            return name != "";
        }


        /// <summary>
        /// Check if the object that has been passed in is a valid value. Return bool indicating whether the value is valid and whether it is an
        /// ID number or a name (valid value could be 12312312 or "aName").
        /// </summary>
        /// <param name="valIDorName">ID or text, it will attempt to find a valid value in both cases</param>
        /// <param name="valueIsID"></param>
        /// <returns></returns>
        public bool IsValidValue(object valIDorName, out bool valueIsID)
        {
            var valueIsValid = true;
            valueIsID = false;

            if (!MqCenUtils.IsNullOrEmpty(valIDorName))
            {
                var stringVal = MqCenUtils.IfNull(valIDorName);
                int valIDorNameAsInt;

                //Attempt to convert the valIDorName to an int - if success then we need to compare it with the ID
                if (int.TryParse(stringVal, out valIDorNameAsInt))
                {
                    if (!this.ValueExists(valIDorNameAsInt))
                    {
                        // Set to false here, but the name check below can set it back to true.
                        valueIsValid = false;
                    }
                    else
                    {
                        valueIsID = true;
                    }
                }

                //If we havn't found it already by checking as an int, then check by string
                if (!valueIsID)
                {
                    if (!this.ValueExists(stringVal))
                    {
                        valueIsValid = false;
                    }
                    else
                    {
                        valueIsValid = true;
                    }
                }
            }

            return valueIsValid;
        }



        /// <summary>
        /// Check if a choice with the given name exists in the choice table.
        /// </summary>
        /// <param name="choiceName"></param>
        /// <returns></returns>
        public bool ValueExists(string choiceName)
        {
            int retVal = GetID(choiceName);
            return retVal != ID_NotFound;
        }

        /// <summary>
        /// Returns ID_NotFound when the name is blank, when no row matches, or when the lookup
        /// throws. The exception path is logged together with a stack trace.
        /// </summary>
        public int GetID(string sChoiceName)
        {
            int retV = ID_NotFound;
            try
            {
                ChoiceValue v = GetChoice(sChoiceName);
                if (v != null)
                    retV = v.ID;
            }
            catch (Exception x)
            {
                StackTrace st = new StackTrace();
                MqEventLog.LogError("ChoiceTable.GetID, choice: " + sChoiceName + ", Table: " + SourceTableName + ", DB:" +
                    _choicesDS.DatabaseFullName + "\nStack:" + st);
                MqEventLog.LogError(x);
            }
            return retV;
        }

        /// <summary>
        /// Returns ID_NotFound when the choice does not exist. Otherwise it returns the stored
        /// dependent value, which can itself be 0.
        /// </summary>
        public int GetDependentValueID(int valueID)
        {
            int retV = ID_NotFound;

            ChoiceValue ch = GetChoice(valueID);
            if (ch != null)
            {
                retV = ch.DependentValue;
            }
            return retV;
        }

        public int GetDependentValueID(string name)
        {
            int retV = ID_NotFound;

            ChoiceValue ch = GetChoice(name);
            if (ch != null)
            {
                retV = ch.DependentValue;
            }
            return retV;
        }





        /// <summary>
        /// Inserts only the names that are not found yet. Names that already exist get their
        /// imported timestamp refreshed instead, but only when timeStampUpdates is true. Duplicate
        /// names in the input are inserted once, because the first insert is cached only through
        /// later lookups, and the insert path itself checks for the name.
        /// </summary>
        public void AddChoicesToDB(IEnumerable<string> newChoiceNames, bool timeStampUpdates = false)
        {
            foreach (string name in newChoiceNames)
            {
                ChoiceValue existCH = GetChoice(name);
                if (existCH == null)
                {
                    AddChoiceToDB(name);
                }
                else if (timeStampUpdates)
                {
                    existCH.SetImportedTS(this);
                }
            }
        }



        /// <summary>
        /// Returns the ID that was assigned, for example 13 when the current maximum nID is 12. If
        /// the name already exists, no ID is assigned and the return value stays Take_Next_ID.
        /// </summary>
        public int AddChoiceToDB(string newChoiceName)
        {
            ChoiceValue choice = new ChoiceValue();
            choice.ID = Take_Next_ID;
            choice.Name = newChoiceName;
            AddChoiceToDB(choice);
            return choice.ID;
        }

        public bool AddChoiceToDB(ChoiceValue newChoice)
        {
            return AddChoiceToDB(newChoice, null);
        }


        /// <summary>
        /// Returns true whenever no exception occurs and a store is present. That includes the case
        /// where the row already existed and nothing was inserted. With zeroIsID an ID of 0 is
        /// kept as the choice's own ID.
        /// </summary>
        public bool AddChoiceToDB(ChoiceValue newChoice, SQLStatementBuilder additionalInsertFields, bool zeroIsID = false)
        {
            bool retV = false;
            try
            {
                if (ChoicesDataStore == null)
                {
                    MqEventLog.LogWarning("AddChoiceToDB " + newChoice.Name + " to " + this.SourceTableName + " - DataStore is null");
                }
                else
                {
                    MqEventLog.LogInformation("ChoiceTable.AddToDB, Adding a new choice record ID:" + newChoice.ID +
                        ", Name:" + newChoice.Name + ", to table: " + SourceTableName + " in db:" +
                        ChoicesDataStore.DatabaseName);

                    // The name is trimmed before the duplicate check, so " Red " matches an
                    // existing "Red". The trim also changes the caller's object.
                    newChoice.Name = newChoice.Name.Trim();
                    bool choiceInDBAlready = false;

                    // An ID of 0 (unless zeroIsID) or Take_Next_ID means a new ID is assigned as
                    // max(nID) + 1 (max 12 gives 13). The name duplicate check runs only in this
                    // case. A caller-supplied ID skips it and is checked only for ID collisions.
                    if (newChoice.ID == Take_Next_ID || (newChoice.ID == 0 && !zeroIsID))
                    {
                        // Goes through Table rather than the store because RecordExists needs the
                        // source table name.
                        if (this.Table.RecordExists(FLD_NAME, newChoice.Name))       //Table not ChoicesDataStore because we need SourceTableName too
                        {
                            choiceInDBAlready = true;
                        }
                        else
                        {
                            choiceInDBAlready = false;
                            newChoice.ID = this.Table.GetMax(FLD_ID, "") + 1;
                        }
                    }

                    // An existing nID is never overwritten. The insert is skipped and logged.
                    if (!choiceInDBAlready && !this.Table.RecordExists(newChoice.ID, FLD_ID))
                    {
                        SQLStatementBuilder sb;

                        // When a builder is passed in, its extra insert fields are combined with
                        // this insert. The caller's builder object is the one that gets modified.
                        if (additionalInsertFields == null)
                            sb = new SQLStatementBuilder();
                        else
                            sb = additionalInsertFields;

                        sb.Start_Insert(SourceTableName);
                        sb.AddInsertField(FLD_ID, newChoice.ID);
                        sb.AddInsertField(FLD_NAME, newChoice.Name);

                        // Only tables that have an nChoiceID column get a custom order number. A
                        // CustomID of 0 gets max(nChoiceID) + 1, and an explicit CustomID is kept
                        // as given.
                        if (Table.FieldExists("nChoiceID"))
                        {
                            //Possible scenario. ChoiceTable User_Options migrated from FileMaker. No doubt it will be replaced. There were
                            //10 records in the table. When we add the User_Options to the table, we want to add them with an ID=10 too.
                            //The import would have inserted the ChoiceIDs, so we need to add them manually. Only first time though, then when new 
                            //records are added then ID and CustomID are set to the same (see end of if statements)
                            if (newChoice.CustomID == 0)
                                newChoice.CustomID = this.Table.GetMax("nChoiceID", "") + 1;

                            sb.AddInsertField("nChoiceID", newChoice.CustomID);
                        }
                        // A dependent value is written only when it is nonzero and the optional
                        // column exists.
                        if (newChoice.DependentValue != 0 && Table.FieldExists("nDependentFieldID"))
                        {
                            sb.AddInsertField("nDependentFieldID", newChoice.DependentValue);
                        }

                        sb.FinishInsert();

                        ChoicesDataStore.ExecuteScalar(sb);
                    }
                    else
                    {
                        MqEventLog.LogInformation("ChoiceTable.AddToDB, The choice record ID:" + newChoice.ID +
                        " already exists in table: " + SourceTableName + ", db:" + ChoicesDataStore.DatabaseName);
                    }

                    retV = true;
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
            return retV;
        }




        #region Update

        /// <summary>
        /// Always returns true. A missing ID is silently ignored.
        /// </summary>
        public bool UpdateChoice(int choiceIDToUpdate, ChoiceValue newChoice)
        {
            ChoiceValue toUpdate = GetChoice(choiceIDToUpdate);
            if (toUpdate != null)
                toUpdate.Update(newChoice, this);
            return true;
        }

        /// <summary>
        /// Only the name is filled in on the replacement value. ChoiceValue.Update decides how the
        /// other properties are treated.
        /// </summary>
        public bool UpdateChoice(int choiceIDToUpdate, string newChoiceName)
        {
            ChoiceValue newChoice = new ChoiceValue();
            newChoice.Name = newChoiceName;
            return UpdateChoice(choiceIDToUpdate, newChoice);
        }
        #endregion


        #region Delete

        /// <summary>
        /// Doesn't do any checks, just deletes the choice (Should I?)
        /// </summary>
        /// <param name="choiceIDToRemove"></param>
        public void RemoveChoice(int choiceIDToRemove)
        {
            SQLStatementBuilder sb = new SQLStatementBuilder();
            sb.Start_Delete(SourceTableName);
            sb.AddEqualCondition(FLD_ID, choiceIDToRemove);
            ChoicesDataStore.ExecuteNonQuery(sb);
            _choiceValues.RemoveAll(c => c.ID == choiceIDToRemove);
        }
        #endregion


        /// <summary>
        /// Inserts the definition row if there is no row for this table name and DSType yet.
        /// Otherwise it updates the existing row. nType and nLayout are written only when those
        /// optional columns exist.
        /// </summary>
        public void RegisterInDB(VNDataStore defDatastore)
        {
            try
            {
                DBTable tbl = new DBTable(defDatastore, TBL_DTS_FIELD_VALUE_TABLES);
                //Moved this into build SQL, just in case though checking whether the table exists
                if (!tbl.Exists())
                {
                    MqEventLog.LogWarning("ChoiceTable.RegisterInDB, Table " + TBL_DTS_FIELD_VALUE_TABLES +
                        " doesn't exist in " + defDatastore.DatabaseName + " when registering " + SourceTableName +
                        " (" + DSType + ")", MqEventLog.EventLogLevel.Debug3);
                }
                else
                {
                    bool dbExists = VNSystemRelationshipObject.ExistsInDB(TBL_DTS_FIELD_VALUE_TABLES, FLD_DS_TYPE, (int)this.DSType,
                        FLD_SRC_TBL_NAME, SourceTableName, defDatastore);
                    SQLStatementBuilder sb = new SQLStatementBuilder();

                    if (!dbExists)                                         //if it doesn't exist in the table
                    {
                        //Do an insert into the table
                        sb.Start_Insert(TBL_DTS_FIELD_VALUE_TABLES);
                        sb.AddInsertField(FLD_SRC_TBL_NAME, SourceTableName);
                        sb.AddInsertField(FLD_DS_TYPE, (int)DSType);
                        // The registered nID comes from this.ID, and the table name is stored both
                        // as the source name and as the display name.
                        sb.AddInsertField(FLD_ID, this.ID);
                        sb.AddInsertField(FLD_NAME, SourceTableName);
                        sb.AddInsertField(FLD_CAPTION, Caption);
                        sb.AddInsertField(FLD_CUSTOM_ORDER, CustomOrder);
                        sb.AddInsertField(FLD_EDITABLE, Editable);
                        sb.AddInsertField(FLD_FILTER_CONTEXT, FilterContext);
                        sb.AddInsertField(FLD_FILTER_PROJECT, FilterProject);
                        if (tbl.FieldExists(FLD_TYPE))
                            sb.AddInsertField(FLD_TYPE, (int)ListType);
                        if (tbl.FieldExists(FLD_LAYOUT_ID))
                            sb.AddInsertField(FLD_LAYOUT_ID, Layout);

                        sb.FinishInsert();

                        MqEventLog.LogInformation("ChoiceTable.AddToDB, Adding definition of choice table. SQL:" + sb + " in " +
                            defDatastore.DatabaseName, MqEventLog.EventLogLevel.Debug3, "RegisterInDB");

                        defDatastore.ExecuteNonQuery(sb);
                    }
                    else
                    {
                        //update the relationship if required
                        sb.Start_Update(TBL_DTS_FIELD_VALUE_TABLES);

                        // Defaults are never written over stored values. An empty caption, a false
                        // FilterContext, a FilterProject or Layout of 0 or less, and ListType
                        // Unknown all leave the stored column unchanged. The statement is sent
                        // only when at least one value is set.
                        bool somethingToUpdate = false;

                        if (!String.IsNullOrEmpty(SourceTableName))
                        {
                            sb.AddUpdateSet(FLD_NAME, SourceTableName);
                            somethingToUpdate = true;
                        }

                        if (!String.IsNullOrEmpty(Caption))
                        {
                            sb.AddUpdateSet(FLD_CAPTION, Caption);
                            somethingToUpdate = true;
                        }

                        if (FilterContext) // Can not update to false without additional DataType
                        {
                            sb.AddUpdateSet(FLD_FILTER_CONTEXT, FilterContext);
                            somethingToUpdate = true;
                        }

                        if (FilterProject > 0)
                        {
                            sb.AddUpdateSet(FLD_FILTER_PROJECT, FilterProject);
                            somethingToUpdate = true;
                        }

                        if ((int)ListType > 0 && tbl.FieldExists(FLD_TYPE))
                        {
                            sb.AddUpdateSet(FLD_TYPE, (int)ListType);
                            somethingToUpdate = true;
                        }

                        if (this.Layout > 0 && tbl.FieldExists(FLD_LAYOUT_ID))
                        {
                            sb.AddUpdateSet(FLD_LAYOUT_ID, this.Layout);
                            somethingToUpdate = true;
                        }

                        if (somethingToUpdate)
                        {

                            // The row is keyed by source table name plus DSType, which is the same
                            // pair checked by ExistsInDB above.
                            sb.AddEqualCondition(FLD_SRC_TBL_NAME, SourceTableName);
                            sb.AddEqualCondition(FLD_DS_TYPE, (int)DSType);

                            MqEventLog.LogInformation("ChoiceTable.AddToDB, Updating definition of choice table. SQL:" + sb + " in " +
                                defDatastore.DatabaseName, MqEventLog.EventLogLevel.Debug3, "RegisterInDB");

                            defDatastore.ExecuteNonQuery(sb);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }


        /// <summary>
        /// Creates the physical table only if it is missing, with nID as the clustered primary key
        /// plus nChoiceID and tName. The store is assigned afterwards even when it is null or the
        /// table already exists.
        /// </summary>
        public void CreateInDB(VNDataStore dsToCreateIn)
        {
            try
            {
                if (dsToCreateIn != null)
                {
                    if (!dsToCreateIn.GetTable(SourceTableName).Exists())
                    {
                        // ']' is doubled so the name stays inside its bracket quoting, both in the
                        // table name and in the PK_ constraint name.
                        string tableName = (this.SourceTableName ?? "").Replace("]", "]]");
                        string sql = "CREATE TABLE [" + tableName + "](" +
                        " [nID][int] NOT NULL, " +
                        " [nChoiceID] [int] NULL," +
                        " [tName] [varchar] (255) NULL," +
                        " CONSTRAINT[PK_" + tableName + "] PRIMARY KEY CLUSTERED " +
                        "(" +
                        "[nID] ASC" +
                        ")" +
                        " )";
                        dsToCreateIn.ExecuteNonQuery(sql);
                        MqEventLog.LogInformation("ChoiceTable.CreateInDB, Created a new choice table:" + this.SourceTableName +
                            " in " + dsToCreateIn.DatabaseFullName, MqEventLog.EventLogLevel.Debug5, "CreateInDB");
                    }
                    else
                    {
                        MqEventLog.LogInformation("ChoiceTable.CreateInDB, The choice table:" + this.SourceTableName +
                            " already exists", MqEventLog.EventLogLevel.Debug5, "CreateInDB");
                    }
                }
                // Runs after the create step, so ChoicesDataStore points at the store the table
                // was created in.
                ChoicesDataStore = dsToCreateIn;
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }


        /// <summary>
        /// Sorted by nChoiceID when CustomOrder is set, otherwise by the name column. The first row
        /// for each nID is kept and later duplicates are dropped. The results are not added to the
        /// cache.
        /// </summary>
        public List<ChoiceValue> GetChoices(int maxResults)
        {
            List<ChoiceValue> retList = new List<ChoiceValue>();
            SQLStatementBuilder sb = new SQLStatementBuilder();
            sb.SelectAll(SourceTableName, maxResults);
            if (CustomOrder)
                sb.Sort("nChoiceID");
            else
                sb.Sort(NameField);

            DataSet ds = ChoicesDataStore.ExecuteQuery(sb);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                VNDataRow vnDR = new VNDataRow(dr);

                ChoiceValue choice = new ChoiceValue();
                choice.Load(vnDR);

                if (!retList.Exists((x) => x.ID == choice.ID))
                {
                    retList.Add(choice);
                }
            }

            return retList;
        }

        /// <summary>
        /// Passing a layout of 0 keeps the current Layout and FilterProject.
        /// </summary>
        public void SetListType(ChoiceTable.Type listType)
        {
            SetListType(listType, 0, 0);
        }

        /// <summary>
        /// Finds the database this is in, sets the list type and the layout to use it
        /// </summary>
        /// <param name="listType"></param>
        /// <param name="layoutID"></param>
        /// <param name="layoutProjID"></param>
        public void SetListType(ChoiceTable.Type listType, int layoutID, int layoutProjID)
        {
            if (_dsColl != null)
            {
                this.ListType = listType;
                if (layoutID > 0)
                {
                    this.Layout = layoutID;
                    this.FilterProject = layoutProjID;
                }
                RegisterInDB(ChoicesDataStore);
            }
            else
                MqEventLog.LogWarning("ChoiceTable.SetListType _dsColl isn't set");

        }

        /// <summary>
        /// Each enum member becomes a row with its integer value as nID and its name with
        /// underscores turned into spaces. IDs that already exist are skipped, so running this
        /// again adds only new members. A member of value 0 keeps 0 as its ID. The cast to int
        /// assumes the enum is int-based.
        /// </summary>
        public void UpdateFromEnum(System.Type type)
        {
            foreach (int val in Enum.GetValues(type))
            {
                ChoiceValue newChoice = new ChoiceValue();
                newChoice.ID = val;
                newChoice.Name = ConvertEnumToName(type, val);
                AddChoiceToDB(newChoice, null, true);
            }
        }

        /// <summary>
        /// Checks whether the name is an alias of a choice value within the table. If yes, returns the name of the 
        /// choice value, and the ID that was found
        /// </summary>
        /// <param name="nameOrAliasToSearch"></param>
        /// <param name="validFoundChoiceID"></param>
        /// <returns></returns>
        public string FirstNameFromAlias(string nameOrAliasToSearch, out int validFoundChoiceID)
        {
            string retV = "";
            validFoundChoiceID = GetID(nameOrAliasToSearch);

            if (!string.IsNullOrWhiteSpace(nameOrAliasToSearch))
            {
                if (validFoundChoiceID == ChoiceTable.ID_NotFound)
                {
                    //Search through all the alias fields for a match
                    validFoundChoiceID = FirstMatchInFields(nameOrAliasToSearch, ChoiceTable.FLD_ALIAS_PREFIX);

                    //If we did not find a valid entry in an 'Alias' field, then check the 'Import_Alias' fields
                    if (validFoundChoiceID == 0 || validFoundChoiceID == ChoiceTable.ID_NotFound)
                    {
                        validFoundChoiceID = FirstMatchInFields(nameOrAliasToSearch, "Import_Alias_");
                    }

                    if (validFoundChoiceID != 0 && validFoundChoiceID != ChoiceTable.ID_NotFound)
                    {
                        retV = this.GetName(validFoundChoiceID);
                    }
                }
                else
                {
                    retV = nameOrAliasToSearch;
                }
            }

            MqEventLog.LogInformation("Checked if the name [" + nameOrAliasToSearch + "] is an alias of a choice value.\nResult: " + retV,
                MqEventLog.EventLogLevel.Debug5, "FirstNameFromAlias");
            return retV;
        }


        /// <summary>
        /// Returns the ID of the first record where one of the numbered fields with the given prefix matches the value
        /// </summary>
        /// <param name="valueToSearch"></param>
        /// <param name="searchFieldPrefix">Alias_, Import_Alias_</param>
        /// <returns></returns>
        private int FirstMatchInFields(string valueToSearch, string searchFieldPrefix)
        {
            int retV = ChoiceTable.ID_NotFound;
            if (!string.IsNullOrWhiteSpace(valueToSearch))
            {
                for (int i = 0; i < 10; i++)
                {
                    string pName = searchFieldPrefix + i;
                    if (Table.FieldExists(pName))
                    {
                        retV = Table.GetRecordID(pName, valueToSearch, IDField);
                        if (retV != 0 && retV != ChoiceTable.ID_NotFound)
                        {
                            break;
                        }
                    }
                }
            }
            return retV;
        }


        /// <summary>
        /// Get the DBTable object associated with this choice table
        /// </summary>
        public DBTable Table
        {
            get 
            {
                // Created once and then reused. It stays bound to the store and table name that
                // were current at first access, even if SourceTableName or ChoicesDataStore change
                // later.
                if (_dbTable == null)
                {
                    _dbTable = new DBTable(ChoicesDataStore, SourceTableName);
                }
                return _dbTable;
            }
        }


        /// <summary>
        /// Return a ChoiceValue with the given ID, however if no value is returned matching the ID, try and
        /// find the value with the nearest smaller ID. If none either exist, then try and find the nearest greater ID
        /// </summary>
        /// <param name="customIDToSearch"></param>
        /// <returns></returns>
        public ChoiceValue FindBestMatchCustomID(int customIDToSearch)
        {
            ChoiceValue retV = null;
            try
            {
                retV = GetFromCustomID(customIDToSearch);

                if (retV == null && _choiceValues.Exists((c) => c.CustomID == customIDToSearch - 1))
                {
                    retV = _choiceValues.First((c) => c.CustomID == customIDToSearch - 1);
                }

                if (retV == null)
                {
                    ChoiceValue v = null;
                    SQLStatementBuilder sb = new SQLStatementBuilder();
                    sb.SelectAll(this.SourceTableName, 1);
                    sb.AddLTCondition("nChoiceID", customIDToSearch);
                    sb.Sort("nChoiceID", OrderDirection.Descending);

                    VNDataRow dr = _choicesDS.GetRow(sb.GetSQL());
                    if (dr != null)
                    {
                        v = new ChoiceValue();
                        v.Load(dr);
                    }
                    retV = v;
                }

                if (retV == null)
                {
                    ChoiceValue v = null;
                    SQLStatementBuilder sb = new SQLStatementBuilder();
                    sb.SelectAll(this.SourceTableName, 1);
                    sb.AddGTCondition("nChoiceID", customIDToSearch);
                    sb.Sort("nChoiceID");

                    VNDataRow dr = _choicesDS.GetRow(sb.GetSQL());
                    if (dr != null)
                    {
                        v = new ChoiceValue();
                        v.Load(dr);
                    }
                    retV = v;
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
            return retV;
        }

        /// <summary>
        /// Get a ChoiceValue from the custom ID - the one stored in the [nChoiceID] field
        /// </summary>
        /// <param name="customIDToSearch"></param>
        /// <returns></returns>
        public ChoiceValue GetFromCustomID(int customIDToSearch)
        {
            ChoiceValue retV = null;
            try
            {
                if (!_choiceValues.Exists((c) => c.CustomID == customIDToSearch))
                {
                    ChoiceValue v = null;
                    SQLStatementBuilder sb = new SQLStatementBuilder();
                    sb.SelectAll(this.SourceTableName);
                    sb.AddEqualCondition("nChoiceID", customIDToSearch);

                    VNDataRow dr = _choicesDS.GetRow(sb.GetSQL());
                    if (dr != null)
                    {
                        v = new ChoiceValue();
                        v.Load(dr);
                    }
                    retV = v;
                }
                else
                {
                    retV = _choiceValues.First((c) => c.CustomID == customIDToSearch);
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
            return retV;
        }

        /// <summary>
        /// Get a ChoiceValue from the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ChoiceValue GetChoice(string name)
        {
            ChoiceValue retV = null;
            try
            {
                if (!String.IsNullOrWhiteSpace(name))
                {
                    if (!_choiceValues.Exists((c) => c.Name == name))
                    {
                        ChoiceValue v = null;
                        SQLStatementBuilder sb = new SQLStatementBuilder();
                        sb.SelectAll(this.SourceTableName);
                        sb.AddEqualCondition(ChoiceTable.FLD_NAME, name);

                        VNDataRow dr = _choicesDS.GetRow(sb.GetSQL());
                        if (dr != null)
                        {
                            v = new ChoiceValue();
                            v.Load(dr);
                            _choiceValues.Add(v);
                        }
                        retV = v;
                    }
                    else
                    {
                        retV = _choiceValues.First((c) => c.Name == name);
                    }
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
            return retV;
        }


        /// <summary>
        /// Copies the definition only. Layout, the key and name columns, and the data store
        /// collection are not copied.
        /// </summary>
        public void CopyFrom(ChoiceTableDef tableDef)
        {
            ID = tableDef.ID;
            SourceTableName = tableDef.SourceTableName;
            DSType = tableDef.DSType;
            Caption = tableDef.Caption;
            CustomOrder = tableDef.CustomOrder;
            Editable = tableDef.Editable;
            FilterContext = tableDef.FilterContext;
            FilterProject = tableDef.FilterProject;
            ListType = tableDef.ListType;
        }

        /// <summary>
        /// The physical table is created before it is registered, and default choices are added
        /// only after both steps. The object is returned even if a step failed, because errors are
        /// only logged.
        /// </summary>
        public static ChoiceTable CreateAndRegister(ChoiceTableDef tblDef, VNDataStoreCollection dataStores)
        {
            ChoiceTable ch = new ChoiceTable();
            try
            {
                ch.CopyFrom(tblDef);
                // With no data store collection set, both steps use the store passed explicitly.
                // CreateInDB also assigns that store to ChoicesDataStore, so the later inserts
                // have somewhere to go.
                ch.CreateInDB(dataStores.Get(tblDef.DSType));
                ch.RegisterInDB(dataStores.Get(tblDef.DSType));

                if (tblDef.DefaultChoices != null)
                {
                    ch.AddChoicesToDB(tblDef.DefaultChoices);
                }

                if (tblDef.DefaultChoicesEnum != null)
                {
                    ch.UpdateFromEnum(tblDef.DefaultChoicesEnum);
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
            return ch;
        }

        /// <summary>
        /// Add a column to the choice table that will store a fieldID. The FieldValueFilter object will query for that fieldID when 
        /// displaying a field. The fieldID needs to be registered to say that the table is dependent
        /// </summary>
        /// <param name="dependentTable"></param>
        public void CreateDependentValueColumnInTable(string dependentTable)
        {
            Table.AddField("nDependentFieldID", DataType.Number, 0);
            RegisterDependentTable(dependentTable);
        }
        
        private void RegisterDependentTable(string dependentTable)
        {
            try
            {
                // The registration is looked up in the store for this list's own DSType, not in a
                // separate definition store.
                VNDataStore defDataStore = _dsColl.Get(this.DSType); 
                DBTable tbl = new DBTable(defDataStore, TBL_DTS_FIELD_VALUE_TABLES);
                //Moved this into build SQL, just in case though checking whether the table exists
                if (!tbl.Exists())
                {
                    MqEventLog.LogWarning("ChoiceTable.RegisterInDB, Table " + TBL_DTS_FIELD_VALUE_TABLES +
                        " doesn't exist in " + defDataStore.DatabaseName + " when registering " + SourceTableName +
                        " (" + DSType + ")", MqEventLog.EventLogLevel.Debug3);
                }
                else
                {
                    bool dbExists = VNSystemRelationshipObject.ExistsInDB(TBL_DTS_FIELD_VALUE_TABLES, FLD_DS_TYPE, (int)this.DSType,
                        FLD_SRC_TBL_NAME, SourceTableName, defDataStore);

                    // Only an existing registration row is updated. If the table is not registered
                    // yet, nothing is recorded.
                    if (dbExists)                                        
                    {
                        SQLStatementBuilder sb = new SQLStatementBuilder();

                        //update the relationship if required
                        sb.Start_Update(TBL_DTS_FIELD_VALUE_TABLES);

                            sb.AddUpdateSet(FLD_DEPENDENT_TABLE, dependentTable);

                            sb.AddEqualCondition(FLD_SRC_TBL_NAME, SourceTableName);
                            sb.AddEqualCondition(FLD_DS_TYPE, (int)DSType);

                            MqEventLog.LogInformation("ChoiceTable.AddToDB, Updating definition of choice table. SQL:" + sb + " in " +
                                defDataStore.DatabaseName, MqEventLog.EventLogLevel.Debug3, "RegisterDependentTable");

                        defDataStore.ExecuteNonQuery(sb);
                    }
                }
            }
            catch (Exception x)
            {
                MqEventLog.LogError(x);
            }
        }


        /// <summary>
        /// Convert an Enum value into its name, with underscores replaced by spaces
        /// </summary>
        /// <param name="enumObject"></param>
        /// <returns></returns>
        public static string ConvertEnumToName(object enumObject)
        {
            System.Type type = enumObject.GetType();
            return ConvertEnumToName(type, (int)enumObject);
        }

        /// <summary>
        /// Normally use the ConvertEnumToName(object enumObject), but useful to use this when we know the value, eg.
        /// ChoiceOption is 44, so when we know wnat we want to get ConvertEnumToName( typeof(ChoiceOption), 44).
        /// There are no parameters to identify the Enum type, so you must pass the value as an integer.
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string ConvertEnumToName(System.Type enumType, int enumValue)
        {
            return Enum.GetName(enumType, enumValue).Replace('_', ' ');
        }

        /// <summary>
        /// Each value in the table has a Last_Imported_Date, so this function returns the latest recorded Imported Date
        /// by ordering the records by that date.
        /// </summary>
        /// <returns></returns>
        public DateTime GetLatestImportedTS()
        {
            DateTime latestTS = DateTime.MinValue;

            SQLStatementBuilder sb = new SQLStatementBuilder();
            sb.Select("Last_Imported_Date", SourceTableName, 1);
            sb.OrderBy("Last_Imported_Date", OrderDirection.Descending);
            latestTS = MqCenUtils.IfNullDate(ChoicesDataStore.ExecuteScalar(sb));

            return latestTS;
        }

        /// <summary>
        /// Unknown must stay 0. RegisterInDB skips updating nType for values of 0 or below, and a
        /// missing nType column reads as this value.
        /// </summary>
        public enum Type 
        { 
            Unknown, 
            Short_Static_1Col, 
            Short_Dynamic_1Col, 
            Long_Dynamic_1Col, 
            Long_Dynamic_MCol, 
            Short_Static_MCol, 
            Short_Dynamic_MCol 
        };
    }
}
