using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using ADODB;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using MqDBTools404;
using MqUtilsNET;
using MqUtilsNET.Lists;

namespace CyneZo
{
	/// <summary>
	/// This is a modernized version of the CMQDataStore class, with the same functionality at least.
	/// Use this wrapper to work with datastores, record sets and querying.
	/// </summary>
	public class VNDataStore
	{
		public enum DataStoreType
		{
			NotDefined = 0,
			cenClientDB = 0x1,
			cenAdmin = 0x2, 
			cenLibrary = 0x4, 
			cenLicenses = 0x8, 
			cenUsers = 0x10, 
			cenDat = 0x20,
			cenDef = 0x40,
			cenUsr = 0x80,
			cenWeb = 0x100,
			cenSystemDB = 0x200,
			cenAssetsDat = 0x800,
			cenDiscAppsDat = 0x801,
			anyOrVAM = 0x802,
			cenInstallationsDat = 0x803,
			cenLicensesDat = 0x4001,
			cenPurchasesDat = 0x2002,
			cenSecuredDB = 0x00010000,
			cenAuth = 0x00020000
		};
		public enum ProviderTypeEnum
		{
			cenJetDataStore = 1,
			cenSQLServerDataStore = 2,
			cenOracleDataStore = 4,
			cenXMLDataStore = 64,
			cenXLSDataStore = 128
		};

		private const string FIELD_NAME = "tName";
		private const string FIELD_LOCATION = "tLocation";
		private const string FLD_ALTLOCATION = "tAltLocation";
		private const string FIELD_PROVIDER_TYPE = "nProviderType";
		private const string FIELD_DS_TYPE = "nDSType";
		private const string FIELD_ALT_CONN_STRING = "tAltConnString";
		private const string FIELD_ALT_CONN_STRING_OPERATION = "nAltConnStringOperation";
		private const string FIELD_SECURITY_ACCESS = "tSecurityAccess";

		private const string TIMEOUTCOMMAND = "TimeoutCommand";
		/// <summary>
		/// Read from HKEY_LOCAL_MACHINE, read-only.
		/// </summary>
		private const string SERVER_REGISTRYKEY = @"SOFTWARE\PelsaVik\CensusWeb\Server\1.0\";
		private const char SECURITY_ACCESS_SEPARATOR = ':';
		public const string SQL_WIN_AUTH = @"Integrated Security=SSPI";
		private const char CONN_STR_DELIM = ';';

		/// MQData store instance 
		private MqDBTools404.CMqDataStore _oMQDataStore = null;
		public MqDBTools404.CMqDataStore MQDataStore { get { return _oMQDataStore; } }
		/// <summary>
		/// Connection string to establish an adonet database connection
		/// </summary>
		private string _connStr = "";
		private string _dbName = "";

		public string LastErrorMessage { get;internal set; } = "";

		public VNDataStore(MqDBTools404.CMqDataStore oMQDataStore)
		{
			_oMQDataStore = oMQDataStore;
		}
		public VNDataStore(string connectionString, string dbName)
		{
			_connStr = connectionString;
			_dbName = dbName;
		}

		public string ConnectionString
		{
			get
			{
				// An empty string means not yet fetched; the first read asks the wrapped store and
				// caches the result until Init clears it.
				if (_connStr == "") { _connStr = _oMQDataStore.ConnectionString(); }
				return _connStr;
			}
		}

		private string DataStoreName
		{
			get
			{
				if (_dbName == "") { _dbName = _oMQDataStore.DataStoreName; }
				return _dbName;
			}
		}
		/// <summary>
		/// Constructor for DataStore
		/// </summary>
		/// <param name="rowDSInfo">a datarow that has datastore information</param>
		public VNDataStore(DataRow rowDSInfo)
		{
			try
			{
				DataStoreInfo info = new DataStoreInfo();
				info.Name = VNDataRow.Get(rowDSInfo, FIELD_NAME);
				info.Location = VNDataRow.Get(rowDSInfo, FIELD_LOCATION);
				info.DSType = VNDataRow.GetL(rowDSInfo, FIELD_DS_TYPE);
				info.Provider = VNDataRow.GetL(rowDSInfo, FIELD_PROVIDER_TYPE);
				// Parse out the username/password from the security access field
				String[] SecurityLoginComp = VNDataRow.Get(rowDSInfo, FIELD_SECURITY_ACCESS).Split(SECURITY_ACCESS_SEPARATOR);
				info.Username = SecurityLoginComp[0];
				info.Password = "";
				if (SecurityLoginComp.Length > 1)
				{
					// Crypt is never set on this freshly created info, so this branch always takes
					// MqCenUtils.Decrypt.
					if (string.IsNullOrEmpty(info.Crypt))
					{
						info.Password = MqCenUtils.Decrypt(SecurityLoginComp[1]);
					}
					else
					{
						info.Password = Crypto.Decrypt(SecurityLoginComp[1], "<ENCRYPTION_KEY>");
					}
				}
				info.AltConnString = VNDataRow.Get(rowDSInfo, FIELD_ALT_CONN_STRING);
				info.AltConnStringOperation = VNDataRow.GetL(rowDSInfo, FIELD_ALT_CONN_STRING_OPERATION);
				info.AltLocation = VNDataRow.Get(rowDSInfo, FLD_ALTLOCATION);
				Init(info);
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}
		/// <summary>
		/// Constructor for DataStore
		/// </summary>
		/// <param name="dsInfo">DataStoreInfo object</param>
		public VNDataStore(DataStoreInfo dsInfo)
		{
			Init(dsInfo);
		}
		/// <summary>
		/// Initializes the datastore.
		/// This method serves the given DataStoreInfo object to the internal(or legacy) datastore library 
		/// that use DCOM hooksup.
		/// The MqDataStore class calls the actual set directly, later on this should be removed.
		/// </summary>
		/// <param name="dsInfo"></param>
		private void Init(DataStoreInfo dsInfo)
		{
			try
			{
				_oMQDataStore = new CMqDataStore();
				_oMQDataStore.Initialize(dsInfo.Name,
					   dsInfo.Location,
					   (cenDataStoreType)dsInfo.DSType,
					   (cenProviderType)dsInfo.Provider,
					   dsInfo.Username,
					   dsInfo.Password);
				_oMQDataStore.AltConnString = dsInfo.AltConnString;
				_oMQDataStore.AltConnStringOperation = (cenConnectionOperation)dsInfo.AltConnStringOperation;
				// Windows authentication forces append mode and adds the integrated-security
				// clause to the alternate connection string.
				if (dsInfo.WindowsAuthentication)
				{
					_oMQDataStore.AltConnString += ";" + SQL_WIN_AUTH;
					_oMQDataStore.AltConnStringOperation = cenConnectionOperation.cenConnAppend;
				}
				// TestConnection reads ProviderType from the store just initialised, so it must
				// follow Initialize. On failure the store is re-initialised at AltLocation without
				// retesting, the alternate string settings are kept, and the connection string that
				// the test cached is cleared so that later queries go to AltLocation.
				if (TestConnection() == false)
				{
					_oMQDataStore.Initialize(dsInfo.Name, // Careful change to name,
						dsInfo.AltLocation,
						(cenDataStoreType)dsInfo.DSType,
						(cenProviderType)dsInfo.Provider,
						dsInfo.Username,
						dsInfo.Password);
					_connStr = "";
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}

		public object ExecuteScalar(SQLStatementBuilder sql)
		{
			return ExecuteScalar(sql.ToString());
		}
		public object ExecuteScalar(SQLStatement sql)
		{
			return ExecuteScalar(sql.ToString());
		}
		public object ExecuteScalar(string SQLQuery)
		{
			// The connection is closed and disposed in finally; on error the result stays null,
			// and LastErrorMessage keeps the last error and is never cleared on success.
			OleDbConnection oConn = new OleDbConnection(this.ConnectionString);
			object objValue = null;
			try
			{
				oConn.Open();
				MqEventLog.LogInformation("VNDataStore.ExecuteScalar, executing query: [" + SQLQuery + "] on " + DataStoreName, (MqEventLog.EventLogLevel)MqEventLog.EL_SUBDETAIL, "ExecuteScalar", @"C:\GARNENO\Main\Dlls\CyneZo\VNDataStore.cs");
				OleDbCommand cmd = new OleDbCommand(SQLQuery, oConn);
				objValue = cmd.ExecuteScalar();
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				StackTrace t = new StackTrace();
				MqEventLog.LogError("VNDataStore.ExecuteScalar, Error executing query: [" + SQLQuery + "] on " + DataStoreName + "\nStack:" + t);
				MqEventLog.LogError(ex);
			}
			finally
			{
				oConn.Close();
				oConn.Dispose();
			}
			return objValue;
		}
		public int ExecuteNonQuery(SQLStatementBuilder sql)
		{
			return ExecuteNonQuery(sql.ToString());
		}
		public int ExecuteNonQuery(string SQLQuery)
		{
			OleDbConnection oConn = new OleDbConnection(this.ConnectionString);
			int nRetState = 0;
			try
			{
				oConn.Open();
				MqEventLog.LogInformation("VNDataStore.ExecuteNonQuery, executing query: [" + SQLQuery + "] on " + DataStoreName, (MqEventLog.EventLogLevel)MqEventLog.EL_SUBDETAIL, "ExecuteNonQuery", @"C:\GARNENO\Main\Dlls\CyneZo\VNDataStore.cs");
				OleDbCommand cmd = new OleDbCommand(SQLQuery, oConn);
				// A failure returns 0, which cannot be told apart from a statement that affected
				// no rows.
				nRetState = cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				StackTrace t = new StackTrace();
				MqEventLog.LogError("VNDataStore.ExecuteNonQuery, Error executing query: [" + SQLQuery + "] on " + DataStoreName + "\nStack:" + t);
				MqEventLog.LogError(ex);
			}
			finally
			{
				oConn.Close();
				oConn.Dispose();
			}
			return nRetState;
		}
		public System.Data.DataSet ExecuteQuery(SQLStatementBuilder sql)
		{
			return ExecuteQuery(sql.ToString());
		}
		public VNDataRowCollection ExecuteQuery_GetRows(SQLStatementBuilder sql)
		{
			VNDataRowCollection retVal = null;
			DataSet ds = this.ExecuteQuery(sql);
			if(ds != null && ds.Tables.Count > 0) { retVal = new VNDataRowCollection(ds); }
			return retVal;
		}
		public System.Data.DataSet ExecuteQuery(string SQLQuery)
		{
			return ExecuteQuery(SQLQuery, true);
		}
		/// <param name="logErrors">
		/// if false, SQL Query Errors are not logged. This is done
		/// by code which is insensitive to SQL Query errors, in that
		/// the code calling this function checks for a dataset with data
		/// or it does not check for an empty dataset at all and therefore
		/// supports the empty or non-empty case. This is currently done 
		/// by customised screens.
		/// </param>
		public System.Data.DataSet ExecuteQuery(string SQLQuery, bool logErrors)
		{
			OleDbConnection oConn = new OleDbConnection(this.ConnectionString);
			MqEventLog.LogInformation("SQL:" + SQLQuery, (MqEventLog.EventLogLevel)MqEventLog.EL_SUBDETAIL, "ExecuteQuery", @"C:\GARNENO\Main\Dlls\CyneZo\VNDataStore.cs");
			OleDbDataAdapter oAdapter = new OleDbDataAdapter(SQLQuery, oConn);
			DataSet ds = new DataSet();
			try
			{
				oConn.Open();
				// The timeout is set only here; ExecuteScalar and ExecuteNonQuery use the provider
				// default.
				oAdapter.SelectCommand.CommandTimeout = GetCommandTimeout();
				oAdapter.Fill(ds);
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				if (logErrors)
				{
					StackTrace t = new StackTrace();
					MqEventLog.LogError("VNDataStore.ExecuteQuery, Error executing query: [" + SQLQuery + "] on " + DataStoreName + "\nStack:" + t);
					MqEventLog.LogError(ex);
				}

				// The retry runs inside catch, so a second failure propagates to the caller,
				// unlike the first. Rows from a partial first Fill are cleared first.
				if (ex.Message.ToLower().Contains("timeout"))
				{
					// try a bit longer, if it fails again, it fails
					MqEventLog.LogWarning("Increasing the timeout and trying again", (MqEventLog.EventLogLevel)MqEventLog.EL_OVERVIEW);
					// With the default of 30 seconds the retry allows 90.
					oAdapter.SelectCommand.CommandTimeout = GetCommandTimeout() * 3;
					ds.Reset();
					oAdapter.Fill(ds);
				}
			}
			finally
			{
				if (oConn.State != ConnectionState.Closed) oConn.Close();
				oConn.Dispose();
			}
			// On failure the DataSet may have no tables, so callers indexing Tables[0] will throw.
			return ds;
		}
		/// <summary>
		/// Returns an array of values based off the first column in a SQL statement returned result.
		/// </summary>
		/// <param name="sql">SQL statement to execute.</param>
		/// <returns>Array of string values.</returns>
		public string[] ExecuteScalarList(SQLStatementBuilder sql)
		{
			System.Data.DataSet ds = ExecuteQuery(sql);
			string[] vals = null;
			// Returns null, not an empty array, when there are no rows or the query failed.
			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				vals = new string[ds.Tables[0].Rows.Count];
				int i = 0;
				foreach(DataRow row in ds.Tables[0].Rows)
				{
					vals[i] = MqCenUtils.IfNull(row[0]);
					i++;
				}
			}
			return vals;
		}

		public string ExecuteScalarList(string sSQL, string sValDelimiter, string sValWrapChar)
		{
			System.Data.DataSet ds = ExecuteQuery(sSQL);
			// The delimiter is passed as the row delimiter with no column delimiter, so only the
			// first column makes sense, and the result ends with a trailing delimiter. A failed
			// query gives "".
			return ds.Tables.Count > 0 ? VNDataSet.ToCSV(ds.Tables[0], false, sValDelimiter, "", sValWrapChar) : "";
		}

		public int[] Execute_GetIDs(SQLStatement sql)
		{
			return Execute_GetIDs(sql.GetSQL());
		}

		public int Execute_GetID(SQLStatement sql)
		{
			// ID_NotFound marks "no value"; it is also returned when the query fails, since
			// ExecuteScalar returns null then.
			int retVal = DBTable.ID_NotFound;
			try
			{
				var val = ExecuteScalar(sql);
				if(val!=System.DBNull.Value && val != null)
				{
					retVal = MqCenUtils.IfNullL(val);
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}

			return retVal;
		}
		public int[] Execute_GetIDs(SQLStatementBuilder sql)
		{
			return Execute_GetIDs(sql.ToString());
		}
		public int[] Execute_GetIDs(string sql)
		{
			System.Data.DataSet ds = ExecuteQuery(sql);
			int[] retVal = null;
			// Returns null for no rows or a failed query; null cells go through IfNullL.
			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				retVal = new int[ds.Tables[0].Rows.Count];
				int i = 0;
				foreach(DataRow row in ds.Tables[0].Rows)
				{
					retVal[i] = MqCenUtils.IfNullL(row[0]);
					i++;
				}
			}
			return retVal;
		}

		public int ProviderType
		{
			get { return (int)_oMQDataStore.get_GeneralProviderType(); }
		}

		public int ID
		{
			get { return (int)_oMQDataStore.DataStoreType; }
		}                   

		public string DatabaseName 
		{ 
			get { return DataStoreName; }
		}

		public string Server
		{
			get { return _oMQDataStore.Location; }
		}

		public string DatabaseFullName
		{
			get { return this.Server + "." + this.DatabaseName; }
		}

		public ADODB.Connection GetADOConnection()
		{
			var ret = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
			return _oMQDataStore.GetConnection(ref ret);
		}

		public void Load<T>(SQLStatementBuilder sql, List<T> list) where T : IDataLoadable, new()
		{
			try
			{
				// A null sql leaves the list unchanged; errors are logged and items already added
				// stay in the list.
				if (sql != null)
				{
					MqEventLog.LogInformation("VNDataStore.Load, loading items of type " + typeof(T).ToString() + " into a list using sql: " + sql.ToString(), (MqEventLog.EventLogLevel)MqEventLog.EL_SUBDETAIL,
						"Load", @"C:\GARNENO\Main\Dlls\CyneZo\VNDataStore.cs");
					using (var ds = ExecuteQuery(sql))
					{
						if (ds.Tables[0].Rows.Count > 0)
						{
							foreach (var row in ds.Tables[0].Rows.OfType<DataRow>())
							{
								var instance = new T();
								instance.Load(row);
								list.Add(instance);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
		}
		public bool Load<T>(SQLStatementBuilder sql, T objectToLoad) where T : IDataLoadable
		{
			// Only the first row is used; false means no row, bad arguments or an error.
			var loaded = false;
			try
			{
				if (sql != null && objectToLoad != null)
				{
					using (var ds = ExecuteQuery(sql))
					{
						if (ds.Tables[0].Rows.Count > 0)
						{
							var row = ds.Tables[0].Rows[0];
							objectToLoad.Load(row);
							loaded = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return loaded;
		}

		public DBTable GetTable(string tableName)
		{
			return new DBTable(this, tableName);
		}

		public int GetCount(SQLStatement sql)
		{
			int retVal = 0;
			// A count query built from a DISTINCT select may count the wrong thing, so such
			// queries are counted by fetching every row instead.
			if (sql.Select.IndexOf("DISTINCT ", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				retVal = GetRowCount(sql);
			}
			else
			{
				SQLStatement cloned_sql = sql.GetCountSQL();
				retVal = MqCenUtils.IfNullL(ExecuteScalar(cloned_sql.GetSQL()));
			}
			return retVal;
		}

		public int GetRowCount(SQLStatementBuilder sql) { return GetRowCount(sql.GetSQL()); }
		public int GetRowCount(SQLStatement sql)
		{
			int retVal = 0;
			DataSet ds = ExecuteQuery(sql.GetSQL());
			if (ds != null && ds.Tables.Count > 0)
			{
				retVal = ds.Tables[0].Rows.Count;
			}
			return retVal;
		}

		public VNDataRow GetRow(SQLStatementBuilder sql) { return GetRow(sql.GetSQL()); }
		public VNDataRow GetRow(SQLStatement sql)
		{
			VNDataRow retVal = null;
			if (sql != null)
			{
				DataSet ds = ExecuteQuery(sql.GetSQL());
				if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				{
					retVal = new VNDataRow(ds.Tables[0].Rows[0]);
				}
			}
			return retVal;
		}

		public bool TestConnection()
		{
			var success = false;
			try
			{
				// Only SQL Server is really tested, with SELECT 1; provider 0 fails and every
				// other provider is assumed reachable without any check.
				if (ProviderType == (int)ProviderTypeEnum.cenSQLServerDataStore)
				{
					if (string.IsNullOrWhiteSpace(DataStoreName) == false && string.IsNullOrWhiteSpace(Server) == false)
					{
						var sql = @"SELECT 1";
						var obj = this.ExecuteScalar(sql);
						if(obj != null) { success = true; }
					}
				}
				else if (ProviderType == 0)
				{
					success = false;
				}
				else
				{
					// we dont care, we know other types!
					success = true;
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return success;
		}

		/// <summary>
		/// Get the global timeout used in all queries
		/// </summary>
		public static int GetCommandTimeout()
		{
			// this is used for large databases where possibly a lot more time is needed for each query
			// to complete
			int timeoutInSeconds = 30;
			try
			{
				// The value is read from the registry once per process and cached in
				// GlobalVariables; a later registry change is not seen.
				if (GlobalVariables.Exists(TIMEOUTCOMMAND) == false)
				{
					using RegistryKey oKeyLocal_MachineServer = Registry.LocalMachine.OpenSubKey(SERVER_REGISTRYKEY, false);
					if (oKeyLocal_MachineServer != null)
					{
						var value = oKeyLocal_MachineServer.GetValue(TIMEOUTCOMMAND);
						if (value != null)
						{
							// A non-numeric registry value throws and is logged, and the cache is
							// then not set, so the registry is read again on every call.
							timeoutInSeconds = Convert.ToInt32(value);
							MqEventLog.LogInformation("Using custom timeout command: " + timeoutInSeconds, (MqEventLog.EventLogLevel)MqEventLog.EL_OVERVIEW,
								"GetCommandTimeout", @"C:\GARNENO\Main\Dlls\CyneZo\VNDataStore.cs");
						}
					}
					GlobalVariables.Set(TIMEOUTCOMMAND, timeoutInSeconds);
				}
				else
				{
					timeoutInSeconds = GlobalVariables.GetL(TIMEOUTCOMMAND);
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return timeoutInSeconds;
		}

		public DataStoreInfo ToDSInfo()
		{
			DataStoreInfo retVal = null;
			try
			{
				retVal = new DataStoreInfo();
				retVal.AltConnString = _oMQDataStore.AltConnString;
				retVal.AltConnStringOperation = (int)_oMQDataStore.AltConnStringOperation;
				retVal.Crypt = "";
				retVal.DSType = (int)_oMQDataStore.DataStoreType;
				retVal.Location = _oMQDataStore.Location;
				retVal.Name = _oMQDataStore.DataStoreName;
				// The password is read back as stored, and Crypt is left empty to match.
				retVal.Password = _oMQDataStore.Password as string;
				retVal.Provider = (int)_oMQDataStore.get_GeneralProviderType();
				retVal.Username = _oMQDataStore.UserName;
				// Windows authentication is worked out by searching the connection string text for
				// the SSPI clause.
				if (_oMQDataStore.ConnectionString().Contains(VNDataStore.SQL_WIN_AUTH))
				{
					retVal.WindowsAuthentication = true;
				}
				else
				{
					retVal.WindowsAuthentication = false;
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return retVal;
		}


		public string Collation()
		{
			var retVal = "";
			try
			{
				var columnName = "collation_name";
				// Quotes are doubled so that a name containing an apostrophe stays a valid string
				// literal.
				var sql = "SELECT " + columnName + " FROM sys.databases WHERE name='" + (DatabaseName ?? "").Replace("'", "''") + "'";
				var ds = ExecuteQuery(sql);
				using (var table = ds.Tables[0])
				{
					if (table.Rows.Count > 0)
					{
						var row = table.Rows[0];
						retVal = VNDataRow.Get(row, columnName);
					}
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return retVal;
		}

		public List<string> DataTables()
		{
			var retVal = new List<string>();
			try
			{
				var columnName = "TABLE_NAME";
				// Lists all tables and views through INFORMATION_SCHEMA, which may not be
				// available on non-SQL Server providers.
				var sql = "SELECT " + columnName + " FROM INFORMATION_SCHEMA.TABLES";
				var ds = ExecuteQuery(sql);
				if(ds != null)
				{
					foreach (var row in ds.Tables[0].Rows.OfType<DataRow>())
					{
						var tableName = VNDataRow.Get(row, columnName);
						retVal.Add(tableName);
					}
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}
			return retVal;
		}
	}
}
