using MqUtilsNET;
using System;

namespace CyneZo
{
	/// <summary>
	/// Manages Sql views, at a basic level.
	/// </summary>
	public class SQLViewMgr
	{

		public SQLViewMgr(VNDataStore ds)
		{
			_ds = ds;
		}

		const string FLD_OBJECT_ID = "object_id";
		const string TBL_SYS_VIEWS = "sys.views";

		VNDataStore _ds = null;

		/// <summary>
		/// Escapes a view name for use inside a bracketed identifier.
		/// </summary>
		private static string EscapeViewName(string viewName)
		{
			// Doubling ']' keeps a name that contains it inside the bracketed identifier. Null
			// becomes empty.
			return (viewName ?? "").Replace("]", "]]");
		}

		/// <summary>
		/// Create a sql view if it doesn't already exist.
		/// </summary>
		/// <param name="viewName">Name of viw.</param>
		/// <param name="sqlOfView">The source sql for view.</param>
		public void Create(string viewName, string sqlOfView)
		{
			// An existing view is left as it is, even if sqlOfView differs. ReCreate replaces it.
			if (ExistsInDB(viewName) == false)
			{

				// Code to create the database view.
				string sqlCreateView =
					"CREATE VIEW [dbo].[" + EscapeViewName(viewName) + "] AS \n" +
					sqlOfView;

				// Errors from here propagate to the caller, unlike in ExistsInDB and Delete.
				_ds.ExecuteScalar(sqlCreateView);
				MqEventLog.LogInformation("SQLViewMgr.Create: Created view:" + viewName, MqEventLog.EventLogLevel.DebugExecutionTrace);
			}
		}

		/// <summary>
		/// Check whether a sql given sql view exists in db.
		/// </summary>
		/// <param name="viewName">Name of sql view to search for.</param>
		/// <returns><code>true</code> if view exists, else <code>false</code></returns>
		public bool ExistsInDB(string viewName)
		{
			bool retVal = false;
			try
			{
				// The name is escaped for brackets first and then has its quotes doubled for the
				// N'' literal. The order matters, because the literal wraps the bracketed name.
				string sql =
					"SELECT Count(*) FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[" + EscapeViewName(viewName).Replace("'", "''") + "]')";
				int res = _ds.ExecuteScalar(sql).IfNullL();
				if (res > 0)
				{
					retVal = true;
				}
				MqEventLog.LogInformation("SQLViewMgr.ExistsInDB: View:" + viewName + " exists? " + retVal, MqEventLog.EventLogLevel.DebugExecutionTrace);
			}
			catch (Exception ex)
			{
				// Any failure is logged and reported as "does not exist".
				MqEventLog.LogError(ex);
			}
			return retVal;
		}

		/// <summary>
		/// Delete a Sql View by name.
		/// </summary>
		/// <param name="viewName"></param>
		public void Delete(string viewName)
		{
			try
			{
				if (ExistsInDB(viewName))
				{
					// Code to drop the database view.
					string delCmd =
						"DROP VIEW [dbo].[" + EscapeViewName(viewName) + "] ";
					_ds.ExecuteNonQuery(delCmd);
					MqEventLog.LogInformation("SQLViewMgr.Delete: view:" + viewName, MqEventLog.EventLogLevel.DebugExecutionTrace);
				}
			}
			catch (Exception ex)
			{
				MqEventLog.LogError(ex);
			}

		}

		/// <summary>
		/// Re-Creates a sql view.
		/// </summary>
		public void ReCreate(string viewName, string sqlOfView)
		{
			// Delete only logs its errors. If the drop fails, Create still finds the old view and
			// keeps it.
			Delete(viewName);
			Create(viewName, sqlOfView);
		}
	}
}
