/*
 * Holds the full definition of one field and moves it between forms. It can be filled from a
 * DeclaredDtsField, copied from a Field, loaded from a field-definition DataRow, or written out as
 * a query string keyed by the numeric FLD_ID_* constants. The ID, Caption and DataType setters
 * also change other members (the bound control name, the label caption and the data size). Because
 * of this, the order in which the copy and load methods assign properties decides which value
 * wins. The class also builds the SQL join to a main table from AliasSourceTable, and it rewrites
 * names so that characters rejected by VNString.IsAlphaNum become underscores.
 */
using MqUtilsNET;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;

namespace CyneZo
{
  //--------------------------------------------------------------------
  /// <summary>
  /// Defines the columns returned to the client during a tab definition retrieval.
  /// </summary>
  public class DtsFieldDef
  {

    /// <summary>
    /// columns returned in a GetField query results
    /// </summary>
    public class FieldNames
    {
      /// <summary>
      /// Column names read by LoadFromDatarow. The GID is read from the tOrigCaption column, and an
      /// empty value there makes GID fall back to Caption.
      /// </summary>
      public const string FLD_ID = "nID";
      public const string FLD_TABLE_NAME = "tTableName";
      public const string FLD_TABLE_DS_TYPE = "nTableDSType";
      public const string FLD_NAME = "tName";
      public const string FLD_DATA_VIEW_ID = "nDataViewID";
      public const string FLD_DATA_TYPE = "nDataType";
      public const string FLD_DATA_SIZE = "nDataSize";
      public const string FLD_CAPTION = "tCaption";
      public const string FLD_CHOICE_ORDER = "fChoiceOrder";
      public const string FLD_REQUIRED = "fRequired";
      public const string FLD_VALUE_TABLE = "tFieldValuesTable";
      public const string FLD_VALUE_TABLE_DS_TYPE = "nValueTableDSType";
      public const string FLD_ENABLED = "fEnabled";
      public const string FLD_KEEP_HISTORY = "fKeepHistory";
      public const string FLD_CAN_QUERY_BY = "fCanQueryBy";
      public const string FLD_EDITABLE = "fEditable";
      public const string FLD_VISIBLE = "fVisible";
      public const string FLD_RELATED_FIELD = "nRelatedField";
      public const string FLD_LABEL_CAPTION = "tLabelCaption";
      public const string FLD_ALIAS_SOURCE_TABLE = "tAliasSourceTable";
      public const string FLD_BOUND_CTRL = "tBoundControlName";
      public const string FLD_TAB_ID = "nDestinationTabID";
      public const string FLD_WHERE = "tWhere";
      public const string FLD_INC_IN_DEF_RPTS = "fIncludeInDefaultReports";
      public const string FLD_REL_TYPE = "nRelationshipType";
      public const string FLD_CONTAINER_TYPE = "nContainerType";
      public const string FLD_CONTROL_TYPE = "nControlType";
      public const string FLD_VALUE_TABLE_ID_FIELD = "tValueTableIDFld";
      public const string FLD_VALUE_TABLE_NAME_FIELD = "tValueTableNameFld";
      public const string FLD_GID = "tOrigCaption";
    }
    /// <summary>
    /// Keys used by ToString, where each included property is written as key=value, so an ID of 7
    /// appears as 1=7. Changing a number here changes the key in every string produced.
    /// </summary>
    public const int FLD_ID_ID = 1;
    public const int FLD_ID_TABLE_NAME = 2;
    public const int FLD_ID_TABLE_DS_TYPE = 3;
    public const int FLD_ID_NAME = 4;
    public const int FLD_ID_DATA_VIEW_ID = 5;
    public const int FLD_ID_DATA_TYPE = 6;
    public const int FLD_ID_DATA_SIZE = 7;
    public const int FLD_ID_CAPTION = 8;
    public const int FLD_ID_CHOICE_ORDER = 9;
    public const int FLD_ID_REQUIRED = 10;
    public const int FLD_ID_VALUE_TABLE = 11;
    public const int FLD_ID_VALUE_TABLE_DS_TYPE = 12;
    public const int FLD_ID_ENABLED = 13;
    public const int FLD_ID_KEEP_HISTORY = 14;
    public const int FLD_ID_CAN_QUERY_BY = 15;
    public const int FLD_ID_EDITABLE = 17;
    public const int FLD_ID_VISIBLE = 18;
    public const int FLD_ID_RELATED_FIELD = 19;
    public const int FLD_ID_LABEL_CAPTION = 20;
    public const int FLD_ID_ALIAS_SOURCE_TABLE = 21;
    public const int FLD_ID_BOUND_CTRL = 22;
    public const int FLD_ID_TAB_ID = 23;
    public const int FLD_ID_WHERE = 24;
    public const int FLD_ID_INC_IN_DEF_RPTS = 25;
    public const int FLD_ID_REL_TYPE = 26;
    public const int FLD_ID_CONTAINER_TYPE = 27;
    public const int FLD_ID_CONTROL_TYPE = 28;
    public const int FLD_ID_VALUE_TABLE_ID_FIELD = 29;
    public const int FLD_ID_VALUE_TABLE_NAME_FIELD = 30;
    public const int FLD_ID_GID = 31;
    public const int FLD_ID_MASK = 32;
    public const int FLD_ID_TOOLTIP = 33;
    /// <summary>
    /// Separates the two join fields held in AliasSourceTable when GetJoinWithMainTable splits it.
    /// </summary>
    public const char JOIN_FIELDS_DELIMITER = ';';
    public const string FIELD_DELIMITER = "&";
    public const string VALUE_DELIMITER = "=";
    /// <summary>
    /// For a related table this holds join field names rather than a table name; see
    /// GetJoinWithMainTable.
    /// </summary>
    public string AliasSourceTable;
    private string _boundControlName;
    public bool CanQueryBy;
    public int ContainerType;
    public int ControlType;
    public bool EditableInFieldEditor;
    public bool Enabled;
    private string _caption;
    private int _dataSize;
    private DataType _dataType;
    private int _ID;
    public string Name;
    /// <summary>
    /// The table that contains the list of choices.
    /// In the tblFields table, this is called tFieldValuesTable
    /// </summary>       
    public string ChoiceTable;
    public VNDataStore.DataStoreType ChoiceTable_DSType;
    public string ChoiceTable_IDField;
    public string ChoiceTable_NameField;
    public string ChoiceTable_Where;
    public bool ChoiceTable_ChoiceOrder;
    public bool KeepHistory;
    private string _labelCaption;
    public string GID;
    /// <summary>
    /// Raw value of the tOrigCaption column. GID equals this value, or Caption when this is empty.
    /// </summary>
    public string GID_DB;
    public int RelatedField;
    public TableRelationshipType RelationshipType;
    public bool Required;
    public VNDataStore.DataStoreType TableDSType;
    public string Table;
    public int TabID;
    public bool Visible;
    /// <summary>
    /// Starts at 1. CopyFrom(Field) and LoadFromDatarow overwrite it, while
    /// CopyFrom(DeclaredDtsField) leaves it at 1.
    /// </summary>
    public int DataViewID = 1;

    public DtsFieldDef() { }
    
    public DtsFieldDef(DeclaredDtsField copyFromField)
    {
      CopyFrom(copyFromField);
    }

    /// <summary>
    /// Setting ID first fills an empty bound control name with the ID text, and the next line then
    /// sets the name to that same text, replacing any name already present. Caption, LabelCaption
    /// and GID are changed only when the declared field has a GID; a declared field without one
    /// leaves them as they were.
    /// </summary>
    public void CopyFrom(DeclaredDtsField copyFromField)
    {
      ID = copyFromField.ID;
      Name = copyFromField.Name;
      BoundControlName = copyFromField.ID.ToString() ;
      // Caption falls back to GID, and LabelCaption falls back to Caption and then to GID. For
      // example, GID "Cost" with both captions empty makes Caption and LabelCaption both "Cost".
      if (!String.IsNullOrEmpty(copyFromField.GID))
      {
        if (!String.IsNullOrEmpty(copyFromField.Caption))
        {
          Caption = copyFromField.Caption;
        }
        else
        {
          Caption = copyFromField.GID;
        }
        // Every branch assigns LabelCaption, so whatever the Caption setter just copied into it is
        // replaced.
        if (!String.IsNullOrEmpty(copyFromField.LabelCaption))
        {
          LabelCaption = copyFromField.LabelCaption;
        }
        else if (!String.IsNullOrEmpty(copyFromField.Caption))
        {
          LabelCaption = copyFromField.Caption;
        }
        else
        {
          LabelCaption = copyFromField.GID;
        }
        GID = copyFromField.GID;
      }
      // For SingleChoice, the DataType setter also sets DataSize to Field.DataSizeEnum.Integer.
      // For other types DataSize keeps its previous value, because this method never sets it.
      DataType = copyFromField.DataType;
      Enabled = copyFromField.Enabled;
      KeepHistory = copyFromField.KeepHistory;
      TabID = copyFromField.Tab;
      Visible = copyFromField.Visible;
    }

    public DtsFieldDef(Field copyFromField)
    {
      CopyFrom(copyFromField);
    }

    /// <summary>
    /// Copies the members one for one, but the order matters. DataSize is set before DataType, so a
    /// SingleChoice field ends with the integer size whatever the source held. LabelCaption is set
    /// after Caption, so the source label replaces what the Caption setter copied. BoundControlName
    /// is set before ID, so an empty source name is filled with the ID text.
    /// </summary>
    public void CopyFrom(Field copyFromField)
    {
      AliasSourceTable = copyFromField.AliasSourceTable;
      BoundControlName = copyFromField.BoundControlName;
      CanQueryBy = copyFromField.CanQueryBy;
      Caption = copyFromField.Caption;
      ChoiceTable = copyFromField.ChoiceTable;
      ChoiceTable_Where = copyFromField.ChoiceTable_Where;
      ChoiceTable_ChoiceOrder = copyFromField.ChoiceTable_ChoiceOrder;
      ChoiceTable_DSType = copyFromField.ChoiceTable_DSType;
      ChoiceTable_IDField = copyFromField.ChoiceTable_IDField;
      ChoiceTable_NameField = copyFromField.ChoiceTable_NameField;
      ControlType = copyFromField.ControlType;
      ContainerType = copyFromField.ContainerType;
      DataViewID = copyFromField.DataViewID;
      DataSize = copyFromField.DataSize;
      DataType = copyFromField.DataType;
      EditableInFieldEditor = copyFromField.EditableInFieldEditor;
      Enabled = copyFromField.Enabled;
      GID = copyFromField.GID;
      GID_DB = copyFromField.GID_DB;
      ID = copyFromField.ID;
      LabelCaption = copyFromField.LabelCaption;
      KeepHistory = copyFromField.KeepHistory;
      Name = copyFromField.Name;
      RelatedField = copyFromField.RelatedField;
      RelationshipType = copyFromField.RelationshipType;
      Required = copyFromField.Required;
      TabID = copyFromField.TabID;
      Table = copyFromField.Table;
      TableDSType = copyFromField.TableDSType;
      Visible = copyFromField.Visible;
    }

    /// <summary>
    /// Does nothing for a null row. Any exception, such as one from a missing column, is logged and
    /// swallowed; members assigned before it keep their new values and the rest are unchanged.
    /// </summary>
    internal void LoadFromDatarow(DataRow row)
    {
      try
      {
        if (row != null)
        {
          Name = MqCenUtils.IfNull(row[FieldNames.FLD_NAME]);
          // ID is set before BoundControlName, so the row's own bound control name, read further
          // down, replaces any default the ID setter fills in.
          ID = MqCenUtils.IfNullL(row[FieldNames.FLD_ID]);
          Caption = MqCenUtils.IfNull(row[FieldNames.FLD_CAPTION]);
          Table = MqCenUtils.IfNull(row[FieldNames.FLD_TABLE_NAME]);
          RelationshipType = (TableRelationshipType)MqCenUtils.IfNullL(row[FieldNames.FLD_REL_TYPE]);
          TableDSType = (VNDataStore.DataStoreType)MqCenUtils.IfNullL(row[FieldNames.FLD_TABLE_DS_TYPE]);
          // DataType is set before DataSize here, the reverse of CopyFrom(Field), so the row's
          // data size wins even for SingleChoice.
          DataType = (DataType)MqCenUtils.IfNullL(row[FieldNames.FLD_DATA_TYPE]);
          ChoiceTable_Where = MqCenUtils.IfNull(row[FieldNames.FLD_WHERE]);
          ChoiceTable = MqCenUtils.IfNull(row[FieldNames.FLD_VALUE_TABLE]);
          ChoiceTable_DSType = (VNDataStore.DataStoreType)MqCenUtils.IfNullL(row[FieldNames.FLD_VALUE_TABLE_DS_TYPE]);
          TabID = MqCenUtils.IfNullL(row[FieldNames.FLD_TAB_ID]);
          ControlType = MqCenUtils.IfNullL(row[FieldNames.FLD_CONTROL_TYPE]);
          ContainerType = MqCenUtils.IfNullL(row[FieldNames.FLD_CONTAINER_TYPE]);
          DataViewID = MqCenUtils.IfNullL(row[FieldNames.FLD_DATA_VIEW_ID]);
          DataSize = MqCenUtils.IfNullL(row[FieldNames.FLD_DATA_SIZE]);
          ChoiceTable_ChoiceOrder = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_CHOICE_ORDER]);
          Required = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_REQUIRED]);
          Enabled = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_ENABLED]);
          KeepHistory = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_KEEP_HISTORY]);
          CanQueryBy = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_CAN_QUERY_BY]);
          EditableInFieldEditor = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_EDITABLE]);
          Visible = MqCenUtils.IfNullBoolean(row[FieldNames.FLD_VISIBLE]);
          RelatedField = MqCenUtils.IfNullL(row[FieldNames.FLD_RELATED_FIELD]);
          // LabelCaption is read after Caption, so the row's label replaces whatever the Caption
          // setter copied.
          LabelCaption = MqCenUtils.IfNull(row[FieldNames.FLD_LABEL_CAPTION]);
          AliasSourceTable = MqCenUtils.IfNull(row[FieldNames.FLD_ALIAS_SOURCE_TABLE]);
          BoundControlName = MqCenUtils.IfNull(row[FieldNames.FLD_BOUND_CTRL]);
          ChoiceTable_IDField = MqCenUtils.IfNull(row[FieldNames.FLD_VALUE_TABLE_ID_FIELD]);
          // An empty choice ID column falls back to nID, and an empty name column falls back to
          // tName, so both column names are non-empty after loading.
          if (String.IsNullOrEmpty(ChoiceTable_IDField))
          {
            ChoiceTable_IDField = "nID";
          }
          ChoiceTable_NameField = MqCenUtils.IfNull(row[FieldNames.FLD_VALUE_TABLE_NAME_FIELD]);
          if (String.IsNullOrEmpty(ChoiceTable_NameField))
          {
            ChoiceTable_NameField = "tName";
          }
          VNDataRow rw = new VNDataRow(row);
          GID_DB = rw.Get(FieldNames.FLD_GID);
          // For example, an empty tOrigCaption with Caption "Amount" gives GID "Amount" and GID_DB
          // "", while a tOrigCaption of "AMT" gives GID "AMT".
          if (GID_DB == "")
          {
            GID = Caption;
          }
          else
          {
            GID = GID_DB;
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    public string BoundControlName
    {
      get
      {
        return _boundControlName;
      }

      set
      {
        _boundControlName = value;
      }
    }

    public int DataSize
    {
      get
      {
        return _dataSize;
      }

      set
      {
        _dataSize = value;
      }
    }

    public DataType DataType
    {
      get
      {
        return _dataType;
      }

      set
      {
        _dataType = value;
        // Choosing SingleChoice forces the data size to the integer size. Switching to another
        // type later does not restore the earlier size.
        if (_dataType == DataType.SingleChoice)
        {
          _dataSize = (int)Field.DataSizeEnum.Integer;
        }
      }
    }

    public int ID
    {
      get
      {
        return _ID;
      }

      set
      {
        _ID = value;
        // Only an empty bound control name receives the default, so an explicit name survives
        // later ID changes. The default is the ID text, so ID 42 gives "42".
        if (string.IsNullOrEmpty(_boundControlName))
        {
          _boundControlName = GetDefaultBoundControlName(_ID);
        }
      }
    }

    public string LabelCaption
    {
      get
      {
        return _labelCaption;
      }

      set
      {
        _labelCaption = value;
      }
    }

    public string Caption
    {
      get
      {
        return _caption;
      }

      set
      {
        _caption = value;
        // Caption seeds the label only while the label is empty. Once a label exists, later
        // caption changes leave it alone.
        if (string.IsNullOrEmpty(_labelCaption))
        {
          _labelCaption = _caption;
        }
      }
    }

    /// <summary>
    /// Replaces each character that VNString.IsAlphaNum reports as bad with an underscore, using a
    /// random four-digit token as an intermediate step. Any exception, including the one a null
    /// name causes at IndexOf, is logged and the name is returned unchanged.
    /// </summary>
    public static string EscapeFieldName(string name)
    {
      try
      {
        string strReplace;
        Random rand = new Random();
        // Next(1000, 9999) yields 1000 to 9998. A token already present in the name is redrawn, so
        // the final Replace does not turn digits the name already had into underscores. For
        // example, "a b" with token 4821 becomes "a4821b" and then "a_b".
        string numStr = rand.Next(1000, 9999).ToString();
        while (name.IndexOf(numStr) >= 0)
        {
          numStr = rand.Next(1000, 9999).ToString();
        }
        strReplace = name;
        char firstBadChar = new char();
        // IsAlphaNum reports the first rejected character through firstBadChar. Each pass replaces
        // every occurrence of that character, and the loop stops once the string passes the check.
        while (!VNString.IsAlphaNum(strReplace, ref firstBadChar))
        {
          strReplace = strReplace.Replace(firstBadChar.ToString(), numStr);
        }
        strReplace = strReplace.Replace(numStr, "_");
        return strReplace;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex, MqEventLog.EventLogLevel.Max);
        return name;
      }
    }

    /// <summary>
    /// The ID text is the default control name, which the ID setter applies when no name is set.
    /// </summary>
    public static string GetDefaultBoundControlName(int fieldID)
    {
      return fieldID.ToString();
    }
    
    /// <summary>
    /// Builds a URL-encoded query string through the collection that ParseQueryString returns; its
    /// ToString joins the entries as key=value pairs separated by &amp;. A null or empty list
    /// includes every key written below; otherwise only the listed IDs appear, in the order of
    /// these calls. For example, ToString(FLD_ID_ID, FLD_ID_NAME) on ID 7 and Name "Cost" gives
    /// "1=7&amp;4=Cost", and booleans are written as True or False.
    /// </summary>
    public string ToString(params int[] fieldIDsToInclude)
    {
      NameValueCollection fieldInfo = HttpUtility.ParseQueryString(string.Empty);

      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_ID, ID);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_TABLE_NAME, Table);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_TABLE_DS_TYPE, (int)TableDSType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_NAME, Name);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_DATA_VIEW_ID, DataViewID);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_DATA_TYPE, (int)DataType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_DATA_SIZE, DataSize);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_CAN_QUERY_BY, CanQueryBy);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_CAPTION, Caption);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_CHOICE_ORDER, ChoiceTable_ChoiceOrder);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_REQUIRED, Required);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_VALUE_TABLE, ChoiceTable);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_VALUE_TABLE_DS_TYPE, (int)ChoiceTable_DSType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_ENABLED, Enabled);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_KEEP_HISTORY, KeepHistory);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_EDITABLE, EditableInFieldEditor);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_VISIBLE, Visible);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_RELATED_FIELD, RelatedField);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_LABEL_CAPTION, LabelCaption);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_ALIAS_SOURCE_TABLE, AliasSourceTable);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_BOUND_CTRL, BoundControlName);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_TAB_ID, TabID);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_WHERE, ChoiceTable_Where);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_REL_TYPE, (int)RelationshipType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_CONTAINER_TYPE, ContainerType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_CONTROL_TYPE, ControlType);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_VALUE_TABLE_ID_FIELD, ChoiceTable_IDField);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_VALUE_TABLE_NAME_FIELD, ChoiceTable_NameField);
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, FLD_ID_GID, GID);

      return fieldInfo.ToString();
    }
    /// <summary>
    /// The indexer sets the key, so a second call with the same ID replaces the earlier value
    /// rather than adding another one.
    /// </summary>
    private void AddFieldToQueryString(NameValueCollection fieldInfo, int[] fieldIDsToInclude, int fieldID, string fieldValue)
    {
      bool include = false;
      if (fieldIDsToInclude == null || fieldIDsToInclude.Length == 0)
      {
        include = true;
      }
      else if (fieldIDsToInclude.Contains(fieldID))
      {
        include = true;
      }

      if (include)
      {
        fieldInfo[fieldID.ToString()] = fieldValue;
      }
    }
    /// <summary>
    /// The int and bool overloads convert the value with ToString and then pass it through the same
    /// include filter.
    /// </summary>
    private void AddFieldToQueryString(NameValueCollection fieldInfo, int[] fieldIDsToInclude, int fieldID, int fieldValue)
    {
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, fieldID, fieldValue.ToString());
    }
    private void AddFieldToQueryString(NameValueCollection fieldInfo, int[] fieldIDsToInclude, int fieldID, bool fieldValue)
    {
      AddFieldToQueryString(fieldInfo, fieldIDsToInclude, fieldID, fieldValue.ToString());
    }
    public SQLTableJoin GetJoinWithMainTable(string mainTable)
    {
      SQLTableJoin tableJoin = new SQLTableJoin();
      // A field of the main table needs no join, so in that case the SQLTableJoin is returned
      // unfilled.
      if (RelationshipType != TableRelationshipType.RelationshipTypeMainTable)
      {
        // AliasSourceTable holds one or two join fields separated by JOIN_FIELDS_DELIMITER:
        // the first is a join field in mainTable and the second is a join field in Table
        string[] joinFields = AliasSourceTable.Split(JOIN_FIELDS_DELIMITER);
        tableJoin.Field1 = joinFields[0];
        if (String.IsNullOrEmpty(tableJoin.Field1))
        {
          tableJoin.Field1 = "nID";
        }
        tableJoin.Table1 = mainTable;
        // For example, AliasSourceTable "nCustomerID;nOwnerID" joins mainTable.nCustomerID to
        // Table.nOwnerID. "nCustomerID" alone, or an empty second part, joins to Table.nID, and an
        // empty value uses nID on both sides.
        if (joinFields.Count() > 1)
        {
          tableJoin.Field2 = joinFields[1];
        }
        if (String.IsNullOrEmpty(tableJoin.Field2))
        {
          tableJoin.Field2 = "nID";
        }
        tableJoin.Table2 = Table;
      }
      return tableJoin;
    }
    public void SetChoiceTable(ChoiceTableDef tableDef)
    {
      ChoiceTable = tableDef.SourceTableName;
      ChoiceTable_ChoiceOrder = tableDef.CustomOrder;
      // cenDef is rewritten to cenUsers on the caller's tableDef object itself, so the passed
      // definition changes as well as this field.
      if (tableDef.DSType == VNDataStore.DataStoreType.cenDef)
      {
        tableDef.DSType = VNDataStore.DataStoreType.cenUsers;
      }
      ChoiceTable_DSType = tableDef.DSType;
    }
    public enum ControlTypeEnum
    {
      Number = 1,
      Text = 2,
      YesNo = 3,
      ReadOnlyDiv = 5
    }
    public enum JSONPropertyMapping
    {
      ID = 1,
      GID = 2,
      Caption = 3
    }
  }
}
