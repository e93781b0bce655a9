using System;
using System.Data;
using ADODB;
using MqUtilsNET;
using MqDBTools404;

namespace CyneZo
{
  /// <summary>
  /// Chooses how a new record ID is generated and where the ID counter is stored.
  /// </summary>
  public class IDGeneratorParams
  {
    public enum cenNewIDMechanism
    {
      cenGetNewID_NextMax = 1,
      cenGetNewID_CustomFunction = 2,
      cenGetNewID_None = 3,
      cenGetNewID_FromTable = 4
    }


    public cenNewIDMechanism NewIDMechanism { get; set; }
    public string IDsTableName { get; set; }
    public string IDsFieldName { get; set; }

    /// <summary>
    /// The NextMax mechanism reads WhereCondition from this property, so it must be set for
    /// NextMax.
    /// </summary>
    public SQLStatementBuilder IDsFilterWhere { get; set; }
    /// <summary>
    /// The name (tName) of the counter row in tblNextID, written into the row that FromTable
    /// inserts when there is none yet.
    /// </summary>
    public string IDsName { get; set; }
    public VNDataStore.DataStoreType IDsTableDSType { get; set; }
  }

  public class IDGenerator
  {
    private const int NEXT_ID_INCREMENT = 1;
    private const int FIRST_DEFAULT_ID = 1;
    private const string TBL_NEXT_ID = "tblNextID";
    private const string FLD_NEXT_ID_NAME = "tName";
    private const string FLD_NEXT_ID_ID = "nID";

    #region new id mechanism functional code
    /// <summary>
    /// Returns the next ID for tableName from the counter row named after that table in tblNextID.
    /// tblSystemCustomQueries uses the unfiltered nNewQueryID column of tblNextObjectID instead.
    /// </summary>
    public static int GetNextID(string tableName, VNDataStore dsSource)
    {
      
      IDGeneratorParams genParams = new IDGeneratorParams();
      int newID = 0;
      //by default a table id comes from the nID field in the general table tblNextID
      genParams.NewIDMechanism = IDGeneratorParams.cenNewIDMechanism.cenGetNewID_FromTable;
      genParams.IDsFieldName = FLD_NEXT_ID_ID;
      genParams.IDsTableName = TBL_NEXT_ID;
      if (tableName == "tblSystemCustomQueries")
      {
        //the id of a new query is generated in tblNextObjectID
        genParams.IDsFieldName = "nNewQueryID";
        genParams.IDsTableName = "tblNextObjectID";
      }
      else
      {
        // the records of tblNextID are named after the table they generate ids for
        SQLStatementBuilder condition = new SQLStatementBuilder();
        condition.AddEqualCondition(FLD_NEXT_ID_NAME, tableName);
        genParams.IDsFilterWhere = condition;
        genParams.IDsName = tableName;
      }
      genParams.IDsTableDSType = VNDataStore.DataStoreType.cenDef;

      newID = IDGenerator.GetNextID(genParams, dsSource);
      return newID;
    }

    /// <summary>
    /// Only NextMax and FromTable produce an ID; CustomFunction and None return 0.
    /// </summary>
    public static int GetNextID(IDGeneratorParams newIDGenParams, VNDataStore dsSource)
    {
      int result = 0;
      switch (newIDGenParams.NewIDMechanism)
      {
        case IDGeneratorParams.cenNewIDMechanism.cenGetNewID_NextMax:
          CMQADOUtilities util = new CMQADOUtilities();
          cenDSConnectionReturnEnum dsConnectionReturn = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
          string tableName = newIDGenParams.IDsTableName;
          string columnName = newIDGenParams.IDsFieldName;
          string whereCondition = newIDGenParams.IDsFilterWhere.WhereCondition;
          Connection connection = dsSource.MQDataStore.GetConnection(ref dsConnectionReturn);
          // Max of the column under the filter plus 1; for example, a max of 41 gives 42. The read
          // and the later insert are not atomic.
          result = util.GetMaxID(ref connection, ref tableName, ref columnName, ref whereCondition) +
            NEXT_ID_INCREMENT;
          break;
        case IDGeneratorParams.cenNewIDMechanism.cenGetNewID_FromTable:
          result = GetNewID_FromTable(dsSource, newIDGenParams.IDsTableName,
                                              newIDGenParams.IDsFieldName,
                                              newIDGenParams.IDsFilterWhere, newIDGenParams.IDsName);
          break;
        default:
          break;
      }
      return result;
    }
    /// <summary>
    /// Returns the stored counter and moves it on by one, so a stored 57 returns 57 and leaves 58.
    /// When there is no row, a row holding 2, named idsName when it is given, is inserted and 1 is
    /// returned. An error is logged and thrown, so no ID is handed out.
    /// </summary>
    private static int GetNewID_FromTable(VNDataStore dsSource, string strIDTable, string strIDField,
                                                                  SQLStatementBuilder sqlWhere = null, string idsName = null)
    {
      //get next available unique ID from a table like tblNextID that is meant to
      //keep generating unique IDs for a list of multiple tables.

      int newID = 0;
      try
      {
        SQLStatementBuilder sqlStmnt;
        if (sqlWhere == null)
        {
          sqlStmnt = new SQLStatementBuilder();
        }
        else
        {
          // The caller's where builder is reused and gets the SELECT added to it, so that builder
          // is modified.
          sqlStmnt = sqlWhere;
        }
        sqlStmnt.Select(strIDField, strIDTable);
        sqlStmnt.Sort(strIDField);
        DataSet rst = dsSource.ExecuteQuery(sqlStmnt);

        //No records: start with the first default id and store the next one
        if (rst.Tables[0].Rows.Count == 0)
        {
          newID = FIRST_DEFAULT_ID;
          sqlStmnt = new SQLStatementBuilder();
          sqlStmnt.Start_Insert(strIDTable);
          // The inserted row gets the counter's name, so a later filtered lookup finds it.
          if (idsName != null) sqlStmnt.AddInsertField(FLD_NEXT_ID_NAME, idsName);
          sqlStmnt.AddInsertField(strIDField, newID + NEXT_ID_INCREMENT);
          sqlStmnt.FinishInsert();
          dsSource.ExecuteNonQuery(sqlStmnt);
        }
        else
        {
          //Set return value to the stored ID
          newID = VNDataRow.GetL(rst.Tables[0].Rows[0], strIDField);

          //If one record exists only update it with new id
          if (rst.Tables[0].Rows.Count == 1)
          {
            sqlStmnt = new SQLStatementBuilder();
            sqlStmnt.Start_Update(strIDTable);
            // Only the row the caller's where picked is moved on.
            sqlStmnt.AddUpdateSet(strIDField, newID + NEXT_ID_INCREMENT);
            if (sqlWhere != null) sqlStmnt.AndToAllWhere(sqlWhere.WhereCondition);
            dsSource.ExecuteScalar(sqlStmnt);
          }
          else
          {
            //more than one record exists:
            //delete the records holding the returned id
            sqlStmnt = new SQLStatementBuilder();
            // With several matching rows the lowest ID is used up by deleting its row, and nothing
            // is incremented. Only rows the caller's where picked are deleted.
            sqlStmnt.Start_Delete(strIDTable);
            sqlStmnt.AddEqualCondition(strIDField, newID);
            if (sqlWhere != null) sqlStmnt.AndToAllWhere(sqlWhere.WhereCondition);
            dsSource.ExecuteScalar(sqlStmnt);
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        throw;
      }

      return newID;
    }

    /// <summary>
    /// Registers tableName in tblNextID once. The counter starts at 10000, or at one past the
    /// table's current max nID if that is higher; for example, a max of 12000 gives 12001. An
    /// existing row is left unchanged, and errors are logged and thrown.
    /// </summary>
    public static void Add(string tableName, VNDataStore dsDef)
    {
      // Add the newly created table ID to the TBL_NEXT_ID table.

      try
      {
        DBTable tblNew = dsDef.GetTable(tableName);
        DBTable tblNextID = dsDef.GetTable(TBL_NEXT_ID);
        SQLStatementBuilder sqlWhere = new SQLStatementBuilder();
        sqlWhere.AddEqualCondition(FLD_NEXT_ID_NAME, tableName);
        //If the record for the given table already exists , ignore
        if (!tblNextID.RecordExists(sqlWhere))
        {
          int maxId = tblNew.GetMax(FLD_NEXT_ID_ID);
          int next_id = 0;

          if (maxId < 10000)
          {
            next_id = 10000;
          }
          else
          {
            next_id = maxId + NEXT_ID_INCREMENT;
          }

          SQLStatementBuilder sqlStatement = new SQLStatementBuilder();

          sqlStatement.Start_Insert(TBL_NEXT_ID);
          sqlStatement.AddInsertField(FLD_NEXT_ID_NAME, tableName);
          sqlStatement.AddInsertField(FLD_NEXT_ID_ID, next_id);
          sqlStatement.FinishInsert();
          dsDef.ExecuteQuery(sqlStatement);
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        throw;
      }
    }
    #endregion
  }


  public class SQLBoolean
  {
    public enum BooleanInt


    {
      False = 0,
      True = 1
    }
  }
    class SQLCollationFieldInfo
    {
      internal string TableName { get; set; }
      internal string FieldName { get; set; }
      internal string FieldDataType { get; set; }
      internal bool FieldIsNullable { get; set; }

    }
 }
