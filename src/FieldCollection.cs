/*
 * Loads field definitions from a settings table in the cenDef data store into an in-memory list of
 * Field objects, then answers lookups on that list by ID, GID, caption, name, table and
 * relationship type. Construction runs the load at once, and Reload clears the list and reads the
 * same table again, so every lookup sees whatever the last load produced. Lookups that miss
 * usually log a warning naming the source database and table. Several lookups fall back from one
 * key to another, so one call can write more than one log entry. The choice-name and choice-ID
 * conversions resolve the field the same way before reading its choice table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using MqUtilsNET;

namespace CyneZo
{
    public class FieldCollection
    {
        #region properties/members
        /// <summary>
        /// Kept so that each loaded Field, and the queries built later, reach the same data stores.
        /// </summary>
        VNDataStoreCollection _dsColl;
        /// <summary>
        /// Holds at most one Field per ID, in the row order the load query returned; the single-key
        /// lookups below scan in this order.
        /// </summary>
        List<Field> _fields = new List<Field>();
        /// <summary>
        /// Database and table label added to log messages; it keeps its earlier value if the cenDef
        /// store can't be fetched.
        /// </summary>
        string _source = "";
        /// <summary>
        /// Recorded by LoadFromDB so that Reload reads the same table the collection was built
        /// from.
        /// </summary>
        string _srcTable = "tblDtsFields";

        /// <summary>
        /// Loads from the default field table.
        /// </summary>
        public FieldCollection(VNDataStoreCollection dsColl)
        {
            _dsColl = dsColl;
            LoadFromDB("tblDtsFields");
        }
        public FieldCollection(VNDataStoreCollection dsColl, string srcTable)
        {
            //No try catch as probably don't need one...just throw the exception
            _dsColl = dsColl;
            // LoadFromDB catches and logs its own exceptions, so construction completes with an
            // empty or partly filled list when the query fails.
            LoadFromDB(srcTable);
        }

        /// <summary>
        /// Appends rows from srcTable to the current list without clearing it, which is why Reload
        /// clears first. The log text is built up in sLog and written once at the end, even after a
        /// failure, so the verbose entry shows how far the load got.
        /// </summary>
        private void LoadFromDB(string srcTable)
        {

            StringBuilder sLog = new StringBuilder(3000);
            // Stored before the try so that Reload targets this table even when this load fails.
            _srcTable = srcTable;
            try
            {
                //Load the fields in
                string s = "SELECT * FROM [" + (srcTable ?? "").Replace("]", "]]") + "]";
                // The cenDef data store is the one whose database holds the field settings, and its
                // name is also used to build _source for the log messages.
                VNDataStore ds = _dsColl.Get(VNDataStore.DataStoreType.cenDef);
                // Set before the query runs so that messages logged after a failed query still
                // name the source.
                _source = ds.DatabaseName + " >> " + srcTable;
                DataSet dsFields = ds.ExecuteQuery(s);
                // The rows come from the first table of the result set, which is disposed once
                // every row has been copied into a Field.
                using (DataTable tblFields = dsFields.Tables[0])
                {
                    sLog.Append(" with SQL:" + s + ", Count:" + tblFields.Rows.Count);
                    foreach (DataRow oRow in tblFields.Rows)
                    {
                        Field oFld = new Field(_dsColl);
                        oFld.LoadFromDatarow(oRow);
                        // A repeated ID keeps the first row read and skips the later ones without
                        // a log line; Exists scans the whole list, so the load grows quadratically
                        // with the row count.
                        if (!Exists(oFld.ID))
                        {
                            sLog.Append("\nAdding Dts Field: " + oFld.Name + ", ID:" + oFld.ID);
                            _fields.Add(oFld);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and fields added before it stay in the
                // list.
                MqEventLog.LogError(ex);
            }
            MqEventLog.LogInformation("FieldCollection.LoadFromDB, Loading Dts Fields: " + sLog, MqEventLog.EventLogLevel.Verbose);
        }


        /// <summary>
        /// Linear scan comparing each field's ID.
        /// </summary>
        public bool Exists(int ID)
        {
            bool ret = _fields.Exists(x => (x.ID.Equals(ID)));
            return ret;
        }


        /// <summary>
        /// Returns the matching field with the lowest ID that also appears in possibleFieldIDs, or
        /// null when none does.
        /// </summary>
        public Field GetFirstField(string sFieldName, TableRelationshipType iRelationShipType, int[] possibleFieldIDs)
        {
            //This method goes through and checks IDs against the possible field ids.
            int iSearchFromFldID = 0;
            bool keepGoing = true;
            bool found = false;
            Field ret = null;
            while (keepGoing)
            {
                // The next candidate is the lowest ID above the last one tried, so no candidate is
                // skipped whatever the order of the list.
                ret = _fields.Where(x => x.Name.Equals(sFieldName, StringComparison.CurrentCultureIgnoreCase) && x.RelationshipType == iRelationShipType && x.ID > iSearchFromFldID).OrderBy(x => x.ID).FirstOrDefault();
                if (ret == null)
                {
                    keepGoing = false;
                    MqEventLog.LogInformation("FieldCollection.GetFirstField, No field found for name: " + sFieldName + " Relationship type:" + iRelationShipType + " and ID>" + iSearchFromFldID + "\nSource:" + _source, MqEventLog.EventLogLevel.Verbose);
                    break;
                }
                // Example: fields named Status on the main table with IDs 5, 9 and 12, and
                // possibleFieldIDs {9, 20}. ID 5 is tried and logged as missing, the search
                // resumes above 5, and 9 is in the set, so it is returned. With {20}, all three
                // are tried and the result is null.
                if (possibleFieldIDs.Contains(ret.ID))
                {
                    keepGoing = false;
                    found = true;
                    break;
                }
                else
                {
                    MqEventLog.LogInformation(ret.ID.ToString() + " not found in possible field IDs\nSource: " + _source, MqEventLog.EventLogLevel.Verbose);
                }
                // Raising the floor to the ID just tried is what ends the loop, because each pass
                // must find a strictly larger ID.
                iSearchFromFldID = ret.ID;
            }

            if (!found)
                return null;

            return ret;
        }

        /// <summary>
        /// Takes the first match in list order, not the lowest ID. On a miss the name is retried
        /// through GetField as a GID and then as a caption, with no relationship-type filter, so
        /// the result may come from another table type.
        /// </summary>
        public Field GetFirstField(string sFieldName, TableRelationshipType iRelationShipType)
        {
            Field ret = _fields.Where(x => x.Name.Equals(sFieldName, StringComparison.CurrentCultureIgnoreCase) && x.RelationshipType == iRelationShipType).FirstOrDefault();
            if (ret == null)
                ret = GetField(sFieldName, true);
            // GetField logs its own misses, so a full miss with a non-empty name writes up to
            // three warnings.
            if (ret == null)
                MqEventLog.LogWarning("FieldCollection.GetFirstField, No field found for name: [" + sFieldName + "], and relationship type:" + iRelationShipType + "\nSource:" + _source);
            return ret;
        }

        /// <summary>
        /// Name and table are compared ignoring case, and the data-store type is compared by its
        /// integer value; no fallback lookup is tried.
        /// </summary>
        public Field GetFirstField(string sFieldName, string sTableName, int dsType)
        {
            Field ret = _fields.Where(x => x.Name.Equals(sFieldName,StringComparison.CurrentCultureIgnoreCase) && x.Table.Equals(sTableName, StringComparison.CurrentCultureIgnoreCase) && (int)x.TableDSType == dsType).FirstOrDefault();
            if (ret == null)
                MqEventLog.LogWarning("FieldCollection.GetFirstField, No field found for name: [" + sFieldName+ "], and table type:" + sTableName + ", and ds type:" + dsType + "\nSource:" + _source);
            return ret;
        }
        /// <summary>
        /// Name is compared ignoring case, but Table is compared with ordinal ==, so tables whose
        /// names differ only in case don't match. A field taken from this collection matches
        /// itself.
        /// </summary>
        public List<Field> GetFields_SameDBField(Field field)
        {
            List<Field> ret = _fields.FindAll(x => x.Name.Equals(field.Name, StringComparison.CurrentCultureIgnoreCase) && x.TableDSType == field.TableDSType && x.Table == field.Table);
            return ret;
        }
        /// <summary>
        /// Returns null rather than an empty array when nothing matches, and logs the IDs found on
        /// every call, with no level passed.
        /// </summary>
        public int[] GetFieldIDs_SameDBField(Field field)
        {
            int[] ret = null;
            var flds = GetFields_SameDBField(field);
            if (flds != null && flds.Count > 0)
            {
                ret = new int[flds.Count];
                int i = 0;
                foreach (Field f in flds)
                {
                    ret[i] = f.ID;
                    i++;
                }
            }
            string sel = "";
            // An empty list is logged as an empty string.
            if (ret != null)
                sel = string.Join(",", ret);
            MqEventLog.LogInformation("FieldCollection.GetFieldIDs, For Field: " + field.Caption + ", ID:" + field.ID +"\nIDs found: " + sel);
            return ret;
        }
        /// <summary>
        /// The string is tried first against GID_DB and then against Caption, both ignoring case. A
        /// null or empty string returns null without any log.
        /// </summary>
        public Field GetField(string GID, bool warningIfItDoesNotExist = true)
        {
            Field ret = null;

            if (!string.IsNullOrEmpty(GID))
            {
                ret = _fields.Where(x => x.GID_DB.Equals(GID, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if (ret == null)
                {
                    if (warningIfItDoesNotExist)
                    {
                        // The stack trace is captured so the warning shows which caller asked for
                        // the missing GID.
                        var st = new System.Diagnostics.StackTrace();
                        MqEventLog.LogWarning("FieldCollection.GetField, No field found for gid: " + GID + "\nSource:" + _source +"\nStack:" + st);
                    }
                    //try finding field by caption instead of GID
                    ret = _fields.Where(x => x.Caption.Equals(GID, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (ret == null && warningIfItDoesNotExist)
                    {
                        MqEventLog.LogWarning("FieldCollection.GetField, No field found for caption: " + GID + "\nSource:" + _source);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A non-zero ID is used alone, with no fallback if it misses. Otherwise the GID is tried,
        /// then the name on the main table, then the name on a 1:1 table. Null input returns null.
        /// </summary>
        public Field GetField(DeclaredDtsField field)
        {
            Field ret = null;
            if (field != null)
            {
                //Try by ID first
                if (field.ID != 0)
                {
                    ret = GetField(field.ID);
                }
                else
                {
                    //try by GID first
                    if (!string.IsNullOrEmpty(field.GID))
                    {
                        ret = GetField(field.GID, true);
                        //a log will be put in GetField (if it's not found), so don't put one in here as well
                    }
                    //try name then
                    if (ret == null && !string.IsNullOrEmpty(field.Name))
                    {
                        // GetFirstField already retries the name as a GID and as a caption, so the
                        // 1:1 attempt runs only when those also miss.
                        ret = GetFirstField(field.Name, TableRelationshipType.RelationshipTypeMainTable);
                        if (ret == null)
                        {
                            ret = GetFirstField(field.Name, TableRelationshipType.RelationshipType1_1Table);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the field with that ID; the load keeps IDs unique, so at most one can match.
        /// </summary>
        public Field GetField(int iFieldID)
        {
            Field ret = null;
            ret = _fields.Where(x => x.ID == iFieldID).FirstOrDefault();
            if (ret == null)
            {
                MqEventLog.LogWarning("FieldCollection.GetField, No field found for id: " + iFieldID + "\nSource:" + _source);
            }

            return ret;
        }

        /// <summary>
        /// Builds, but does not run, a query for nID filtered on nDestinationTabID. It names
        /// tblDtsFields whatever table this collection was loaded from.
        /// </summary>
        public SQLStatementBuilder GetQuery_FieldIDsInTab(int tabID)
        {
            //For doing a sql in statement to get the field ids
            SQLStatementBuilder sql = new SQLStatementBuilder();
            // The inner "].dbo.[" yields a database.dbo.table name only when the builder wraps the
            // whole text in square brackets.
            sql.Select("nID", _dsColl.Get(VNDataStore.DataStoreType.cenDef).DatabaseName + "].dbo.[tblDtsFields");
            sql.AddEqualCondition("nDestinationTabID", tabID);
            return sql;
        }
        /// <summary>
        /// Returns the choice name for id on the main-table field of that name, or an empty string
        /// when the field is missing or the lookup throws.
        /// </summary>
        public string GetLookupTableName(string fieldName, int id)
        {
            string ret = string.Empty;
            try
            {
                Field fld = GetFirstField(fieldName, TableRelationshipType.RelationshipTypeMainTable);
                if (fld != null)
                {
                    ret = fld.ChoiceValues.GetName(id);
                }
                return ret;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns the first field, in list order, whose RelatedField equals the given ID, or null
        /// when none does.
        /// </summary>
        public Field FirstWithRelatedField(int fieldIDToSearch)
        {
            Field ret = _fields.Where(x => x.RelatedField == fieldIDToSearch).FirstOrDefault();
            return ret;
        }
        /// <summary>
        /// Returns the live list, so changes made through it change this collection and are lost on
        /// Reload.
        /// </summary>
        public List<Field> List { get { return _fields; } }

        /// <summary>
        /// Reloads from the table the collection was built from.
        /// </summary>
        public void Reload()
        {
            MqEventLog.LogInformation("Reloading fields " + _source, MqEventLog.EventLogLevel.Verbose);
            // Clearing first is needed because LoadFromDB only appends; if the reload fails, the
            // collection stays empty or partly filled.
            _fields.Clear();
            LoadFromDB(_srcTable);
        }

        /// <summary>
        /// Returns a new list of the matches; the Field objects in it are the same instances this
        /// collection holds.
        /// </summary>
        public List<Field> FindAll(Predicate<Field> match)
        {
            List<Field> ret = _fields.FindAll(match);
            return ret;
        }
        #endregion

        /// <summary>
        /// Resolves the field in the same order as GetField(DeclaredDtsField), then reads the name
        /// for choiceID from the field's choice table. Returns an empty string when the field or
        /// choice table is missing or when anything throws.
        /// </summary>
        public string ConvertToChoiceName(DeclaredDtsField dtsFld, int choiceID)
        {
            string ret = "";
            try
            {
                ChoiceTable ct = null;
                Field fld = GetField(dtsFld);
                if (fld != null)
                {
                    ct = fld.ChoiceValues;
                    if (ct != null)
                        ret = ct.GetName(choiceID);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }
        /// <summary>
        /// Returns ChoiceTable.ID_NotFound if the field or choice table can't be found, or if the lookup throws.
        /// </summary>
        public int ConvertToChoiceID(DeclaredDtsField dtsFld, string choiceName)
        {
            int ret = ChoiceTable.ID_NotFound;
            try
            {
                ChoiceTable ct = null;
                Field fld = GetField(dtsFld);
                if (fld != null)
                {
                    ct = fld.ChoiceValues;
                    if (ct != null)
                        ret = ct.GetID(choiceName);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return ret;
        }


        /// <summary>
        /// Lists the IDs of fields in tableName that have the given relationship type, in
        /// collection order, comparing the table name with ordinal ==. When checkFieldsExist is
        /// true, one DBTable checks each field's Name against the real table, and missing fields
        /// are logged and left out.
        /// </summary>
        public List<int> GetFieldIDsInTable(string tableName, TableRelationshipType relType, VNDataStore ds, bool checkFieldsExist)
        {
            List<int> ret = new List<int>();
            DBTable oTbl = new DBTable(ds, tableName);
            foreach (Field fld in _fields)
            {
                if (fld.Table == tableName && fld.RelationshipType == relType)
                {
                    //Also don't add fields that begin with < or end with >
                    //These are probably 'virtual' ie not real fields so they won't
                    //exist in the table
                    if (!fld.Caption.StartsWith("<") && !fld.Caption.EndsWith(">"))
                    {
                        if (!checkFieldsExist)
                        {
                            ret.Add(fld.ID);
                        }
                        else
                        {
                            //Check that the table actually has that field
                            if (oTbl.FieldExists(fld.Name))
                            {
                                ret.Add(fld.ID);
                            }
                            else
                            {
                                MqEventLog.LogWarning("Not adding field " + fld.ID + " to the field collection for table " + tableName + " because it doesn't exist in the table");
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
