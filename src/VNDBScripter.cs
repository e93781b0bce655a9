/*
 * Builds SQL Server databases from a folder tree of scripts. CreateDBsFromFolder treats each
 * subfolder as one database and calls CreateDBFromScripts, which reads the name from DBInfo.ini,
 * logs in as SA, and creates the database only if sys.databases has no row for it. It then logs
 * into the new database as the application user and runs every .sql file in Schema whole, then, if
 * all of them succeeded, splits each file in Data at its INSERT statements and runs the pieces one
 * by one through ExecuteSQL. Failures are logged and turned into false results rather than thrown.
 */
using System;
using System.IO;
using System.IO.Compression;

using MqDBTools404;
using MqUtilsNET;


namespace CyneZo
{
    //***********************************
    /// <summary>
    /// Runs a series of ScriptProcessors
    /// </summary>
    public class VNDBScripter
    {
        //*********************************************
        #region Startup Handlers
        //*********************************************

        public bool CreateDBsFromFolder(string sFolder, string sSQLServer)
        {

            try
            {
                bool bRes = true;
                // Only immediate subfolders are used; a failed folder is logged and the rest still
                // run, but the overall result becomes false.
                string[] sDBFolders = Directory.GetDirectories(sFolder);
                foreach (string sDBFolder in sDBFolders)
                {
                    if (!CreateDBFromScripts(sDBFolder, sSQLServer))
                    {
                        MqEventLog.LogWarning("VNDBScripter.CreateDBsFromFolder - failed with folder " + sDBFolder);
                        bRes = false;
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

        private bool CreateDBFromScripts(string sDBInfoFolder, string sSQLServer)
        {
            try
            {
                // Stays false unless the data scripts run, so a missing ini, empty name, failed
                // login, existing database or missing Schema or Data folder all return false.
                bool bRes = false;

                string sIniName = Path.Combine(sDBInfoFolder, "DBInfo.ini");
                if (File.Exists(sIniName))
                {

                    VNIniMgr mgrSettings = new VNIniMgr(sIniName);
                    string sDBName = mgrSettings.Read("Name", "DBInfo");
                    string sUserName = "censusapplication";
                    string sPassword = CEN_PASSWORD();

                    // An empty Name stops here with false and no log entry.
                    if (sDBName != "")
                    {
                        CMqSQLServer objSQLSvr = new CMqSQLServer();

                        string sError = "";
                        bool bTrusted = true;
                        // sError, sSQLServer and bTrusted are passed by ref, so this call may
                        // change them.
                        if (objSQLSvr.LogInSA(ref sError, ref sSQLServer, ref bTrusted))
                        {
                            // Single quotes are doubled for the T-SQL string literal, so a name
                            // a'b is matched as 'a''b'.
                            string sSQL = "SELECT COUNT(*) FROM sys.databases WHERE Name='" + sDBName.Replace("'", "''") + "'";

                            sError = null;
                            int iCount = objSQLSvr.RunStoredProcedureOneResult(ref sSQL, ref sError);
                            if (iCount == 0)
                            {
                                MqEventLog.LogInformation("Creating Database " + sDBName);
                                // A closing bracket is doubled inside the bracketed identifier, so
                                // a]b becomes [a]]b].
                                sSQL = "CREATE DATABASE [" + sDBName.Replace("]", "]]") + "]";
                                bTrusted = false;
                                int lRecords = 0;
                                int lID = 0;
                                if (objSQLSvr.RunStoredProcedureNoResults(ref sSQL, ref bTrusted, ref lRecords, ref lID))
                                {
                                    // Turning AUTO_CLOSE off is best effort: its result is not
                                    // checked and an exception only logs a warning, so the scripts
                                    // still run.
                                    try
                                    {
                                        sSQL = "ALTER DATABASE [" + sDBName.Replace("]", "]]") + "] SET AUTO_CLOSE OFF";
                                        bTrusted = false;
                                        lID = 0;
                                        lRecords = 0;
                                        objSQLSvr.RunStoredProcedureNoResults(ref sSQL, ref bTrusted, ref lID, ref lRecords);
                                    }
                                    catch (Exception ex)
                                    {
                                        MqEventLog.LogWarning("Unable to set Auto Close to off for " + sDBName + ex.Message);
                                    }

                                    //log into new DB as application
                                    if (objSQLSvr.LogIn(ref sUserName, ref sPassword, ref sDBName, ref sSQLServer))
                                    {
                                        string sSchemaFolder = Path.Combine(sDBInfoFolder, "Schema");
                                        string sDataFolder = Path.Combine(sDBInfoFolder, "Data");
                                        // Both Schema and Data must exist; if either is missing no
                                        // scripts run and the result stays false, though the
                                        // database has already been created.
                                        if (Directory.Exists(sSchemaFolder))
                                        {
                                            if (Directory.Exists(sDataFolder))
                                            {
                                                // Data scripts run only when every schema file
                                                // ran without failing.
                                                if (ExecuteSQLFiles(sSchemaFolder, objSQLSvr, false))
                                                {
                                                    bRes = ExecuteSQLFiles(sDataFolder, objSQLSvr, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MqEventLog.LogWarning("CreateDBFromScripts - " + sDBName + " not created because it already exists on server " + sSQLServer);
                            }
                        }
                    }
                }
                else
                {
                    MqEventLog.LogWarning("Unable to create DB, " + sIniName + " doesn't exist");
                }

                return bRes;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// executes SQL scripts in the specified folder
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="oSQLSvr"></param>
        /// <param name="bRunSingleLine"></param>
        /// <returns></returns>
        private bool ExecuteSQLFiles(string sFolder, CMqSQLServer oSQLSvr, bool bRunSingleLine)
        {
            try
            {
                bool bRes = true;

                // Files run in the order Directory.GetFiles returns them, and every file is
                // attempted even after one fails.
                string[] sFiles = Directory.GetFiles(sFolder, "*.sql");

                foreach (string sFile in sFiles)
                {
                    string sAllSQL = File.ReadAllText(sFile);
                    // iStartIndex is one past the start of the current chunk. With INSERT [dbo].
                    // found at 10 and 40, the chunks are characters 0 to 8, 9 to 38 and 39 to the
                    // end, so the text is covered without gaps and each later chunk starts one
                    // character before its INSERT.
                    int iStartIndex = 1;
                    int iSearchIndex = 0;
                    string sSQL = "";

                    // An empty file is skipped and does not affect the result.
                    if (sAllSQL != "")
                    {
                        if (bRunSingleLine)
                        {
                            while (iStartIndex > 0)
                            {
                                // The search starts past the current INSERT, so the marker that
                                // began this chunk is not found again; -1 on no further match
                                // makes the next step take the rest of the text and ends the loop.
                                iSearchIndex = sAllSQL.IndexOf("INSERT [dbo].", iStartIndex + 1);
                                if ((iSearchIndex - iStartIndex) > 0)
                                    sSQL = sAllSQL.Substring(iStartIndex - 1, iSearchIndex - iStartIndex);
                                else
                                    sSQL = sAllSQL.Substring(iStartIndex - 1);

                                // Every chunk runs, and one failed chunk makes the result false.
                                bRes &= ExecuteSQL(sSQL, oSQLSvr);

                                iStartIndex = iSearchIndex;
                            }
                        }
                        else
                        {
                            // Schema files run as one batch each.
                            bRes &= ExecuteSQL(sAllSQL, oSQLSvr);
                        }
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

        /// <summary>
        /// executes an indididual SQL statement
        /// </summary>
        /// <param name="sSQL"></param>
        /// <param name="oSQLSvr"></param>
        /// <returns></returns>
        private bool ExecuteSQL(string sSQL, CMqSQLServer oSQLSvr)
        {
            try
            {
                bool bRes = true;
                // An empty chunk counts as success without running anything.
                if (sSQL != "")
                {
                    try
                    {
                        bool bTrusted = false;
                        int lRecords = 0;
                        int lID = 0;
                        // A false return and an exception both log the SQL text and give false, so
                        // the caller can continue with the next chunk.
                        if (!oSQLSvr.RunStoredProcedureNoResults(ref sSQL, ref bTrusted, ref lRecords, ref lID))
                        {
                            MqEventLog.LogWarning("VNDBScripter.ExecuteSQLFiles - failed with " + sSQL);
                            bRes = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MqEventLog.LogError(ex);
                        MqEventLog.LogWarning("VNDBScripter.ExecuteSQLFiles - failed with " + sSQL);
                        bRes = false;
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

        /// <summary>
        /// Returns the password for the application user's login to the new database.
        /// </summary>
        private string CEN_PASSWORD()
        {
            string sPWD = "<DB_PASSWORD>";

            try
            {
                return sPWD;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return sPWD;
            }
        }


        #endregion
        //***********************************
    }//VNDBScripter
}
