using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace AOLUtils
{
    /// <summary>
    /// The engine's SQL Server databases: connection strings, database names, attach, queries into
    /// DataTables, table export and the global time stamps of the run-info database.
    /// The server address comes from the environment variable AOL_SQLSERVER ("host,port");
    /// without it the local default instance is used. Routines return "" on success.
    /// </summary>
    public static class SQLDBUtils
    {
        /// <summary>Name of the setting (environment variable) that holds the server address.</summary>
        public const string ServerSettingName = "AOL_SQLSERVER";

        /// <summary>Login name the engine uses with the server.</summary>
        private const string m_UserID = "AOLEngine";

        /// <summary>Table of the run-info database that keeps the global time stamps.</summary>
        private const string m_GlobalTimeStampsTable = "GlobalTimeStamps";

        /// <summary>The server address from the setting.</summary>
        private static string GetServerAddress()
        {
            string sServer = Environment.GetEnvironmentVariable(ServerSettingName);
            if (string.IsNullOrEmpty(sServer))
            {
                sServer = "localhost";
            }
            return sServer;
        }

        private static SqlConnectionStringBuilder NewConnectionStringBuilder()
        {
            SqlConnectionStringBuilder hBuilder = new SqlConnectionStringBuilder();
            hBuilder.DataSource = GetServerAddress();
            hBuilder.IntegratedSecurity = false;
            hBuilder.UserID = m_UserID;
            hBuilder.Password = "";
            hBuilder.Pooling = false;
            return hBuilder;
        }

        /// <summary>
        /// Connection string of the database kept in the data file sDataFile (.mdf): the server
        /// opens the database that the file is attached as, or attaches the file.
        /// </summary>
        public static string GetConnectionString(string sDataFile)
        {
            SqlConnectionStringBuilder hBuilder = NewConnectionStringBuilder();
            hBuilder.AttachDBFilename = sDataFile;
            return hBuilder.ConnectionString;
        }

        /// <summary>Connection string of the server's master database (attach, create).</summary>
        private static string GetMasterConnectionString()
        {
            SqlConnectionStringBuilder hBuilder = NewConnectionStringBuilder();
            hBuilder.InitialCatalog = "master";
            return hBuilder.ConnectionString;
        }

        /// <summary>
        /// The database name of a project's data file: "ProjectName_FileName" (file name without
        /// extension), so that each project's copy of a database has its own name.
        /// </summary>
        public static string GetDBNameByProjectNameDataFileFullName(string sProjectName, string sDataFile, out string sDBName)
        {
            string sErrMsg = "";
            sDBName = "";
            try
            {
                sDBName = sProjectName + "_" + Path.GetFileNameWithoutExtension(sDataFile);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Attaches the existing data file sDataFile (log file sLogFile) as the project's database.
        /// The data file must exist.
        /// </summary>
        public static string CreateSqlDBFromProjectNameExistingFiles(string sProjectName, string sDataFile, string sLogFile)
        {
            string sErrMsg = "";
            string sDBName;
            try
            {
                if (!File.Exists(sDataFile))
                {
                    sErrMsg = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sDataFile);
                    goto OnErr;
                }
                sErrMsg = GetDBNameByProjectNameDataFileFullName(sProjectName, sDataFile, out sDBName);
                if (sErrMsg != "")
                {
                    goto OnErr;
                }
                sErrMsg = AttachDB(sDBName, sDataFile, sLogFile);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
            }
        OnErr:
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Makes sDataFile the database sDBName on the server: attaches the file when it exists,
        /// otherwise creates a new, empty database in it. Attaching a file that is already attached
        /// under the same name succeeds.
        /// Names and file paths cannot be parameters of CREATE DATABASE; they go in as quoted
        /// identifier and quoted literals.
        /// </summary>
        public static string AttachDB(string sDBName, string sDataFile, string sLogFile)
        {
            string sSQL = "CREATE DATABASE [" + sDBName.Replace("]", "]]") + "] ON (FILENAME = N'" + sDataFile.Replace("'", "''") + "')"
                + " LOG ON (FILENAME = N'" + sLogFile.Replace("'", "''") + "')";
            if (File.Exists(sDataFile))
            {
                sSQL += " FOR ATTACH";
            }
            return ExecuteOnMaster(sSQL, null, MethodBase.GetCurrentMethod());
        }

        /// <summary>Runs sSQL on the server's master database; sName, when given, is its @Name.</summary>
        private static string ExecuteOnMaster(string sSQL, string sName, MethodBase m)
        {
            string sErrMsg = "";
            SqlConnection cn = null;
            try
            {
                cn = new SqlConnection(GetMasterConnectionString());
                cn.Open();
                using (SqlCommand cmd = new SqlCommand(sSQL, cn))
                {
                    if (sName != null)
                    {
                        cmd.Parameters.AddWithValue("@Name", sName);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
            }
            CloseDBConnection(ref cn, true);
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Detaches the database sDBName from the server, which frees its files.
        /// </summary>
        internal static string DetachDB(string sDBName)
        {
            return ExecuteOnMaster("EXEC sp_detach_db @dbname = @Name", sDBName, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Creates (when its file is missing) and attaches the project's run-info database in
        /// sProjectTopDir, and opens RunInfoDBUtils.m_cnRunInfoDBSQL on it. A new database gets the
        /// global time stamps table.
        /// </summary>
        public static string CreateRunInfoDB(string sProjectName, string sProjectTopDir)
        {
            string sErrMsg = "";
            string sDBName;
            try
            {
                string sDataFile = Path.Combine(sProjectTopDir, FileNames.RunInfoDataFileName);
                string sLogFile = Path.Combine(sProjectTopDir, FileNames.RunInfoLogFileName);
                bool bNew = !File.Exists(sDataFile);

                CloseDBConnection(ref RunInfoDBUtils.m_cnRunInfoDBSQL, true);
                sErrMsg = GetDBNameByProjectNameDataFileFullName(sProjectName, sDataFile, out sDBName);
                if (sErrMsg != "")
                {
                    goto OnErr;
                }
                sErrMsg = AttachDB(sDBName, sDataFile, sLogFile);
                if (sErrMsg != "")
                {
                    goto OnErr;
                }
                RunInfoDBUtils.m_cnRunInfoDBSQL = new SqlConnection(GetConnectionString(sDataFile));
                RunInfoDBUtils.m_cnRunInfoDBSQL.Open();
                if (bNew)
                {
                    using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + m_GlobalTimeStampsTable
                        + " (Name nvarchar(50) NOT NULL PRIMARY KEY, TimeStamp float NOT NULL DEFAULT 0)", RunInfoDBUtils.m_cnRunInfoDBSQL))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
            }
        OnErr:
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Closes cn. bRelease also disposes it and sets cn to null, so that the next user
        /// connects anew.
        /// </summary>
        public static string CloseDBConnection(ref SqlConnection cn, bool bRelease)
        {
            string sErrMsg = "";
            try
            {
                if (cn != null)
                {
                    if (cn.State != ConnectionState.Closed)
                    {
                        cn.Close();
                    }
                    if (bRelease)
                    {
                        cn.Dispose();
                        cn = null;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>Runs the query sSQL on cn and returns its rows in dt.</summary>
        public static string GetCliRS(SqlConnection cn, string sSQL, out DataTable dt)
        {
            string sErrMsg = "";
            dt = null;
            try
            {
                dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(sSQL, cn))
                {
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                dt = null;
                sErrMsg = ex.Message + "\r\nSQL=" + sSQL + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>Runs a count query (first column of the first row) on cn.</summary>
        public static string CountRs(SqlConnection cn, string sSQL, out int iCount)
        {
            string sErrMsg = "";
            iCount = 0;
            try
            {
                using (SqlCommand cmd = new SqlCommand(sSQL, cn))
                {
                    object oCount = cmd.ExecuteScalar();
                    if (oCount != null && oCount != DBNull.Value)
                    {
                        iCount = Convert.ToInt32(oCount);
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nSQL=" + sSQL + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Writes the rows of the query sSQL to the text file sFilePath: first the header line
        /// sHeader, then one line a row with the values separated by sSeparator; text values in
        /// double quotes (inner quotes doubled), NULL as nothing.
        /// </summary>
        public static string ExecuteExportTableInfo2TxtFile(SqlConnection cn, string sSQL, string sFilePath, string sSeparator, string sHeader)
        {
            string sErrMsg = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(sHeader).Append("\r\n");
                using (SqlCommand cmd = new SqlCommand(sSQL, cn))
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            if (i > 0)
                            {
                                sb.Append(sSeparator);
                            }
                            object oValue = rdr.GetValue(i);
                            if (oValue == DBNull.Value)
                            {
                                continue;
                            }
                            if (oValue is string)
                            {
                                sb.Append("\"").Append(((string)oValue).Replace("\"", "\"\"")).Append("\"");
                            }
                            else if (oValue is DateTime)
                            {
                                sb.Append(((DateTime)oValue).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                sb.Append(Convert.ToString(oValue, CultureInfo.InvariantCulture));
                            }
                        }
                        sb.Append("\r\n");
                    }
                }
                File.WriteAllText(sFilePath, sb.ToString());
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nSQL=" + sSQL + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Reads the global time stamp sName (an OLE Automation date) from the run-info database
        /// on cn; a time stamp never set reads as 0.
        /// </summary>
        public static string GetGlobalTimeStampByCN(SqlConnection cn, string sName, out double dTimeStamp)
        {
            string sErrMsg = "";
            dTimeStamp = 0;
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (SqlCommand cmd = new SqlCommand("SELECT TimeStamp FROM " + m_GlobalTimeStampsTable + " WHERE Name = @Name", cn))
                {
                    cmd.Parameters.AddWithValue("@Name", sName);
                    object oValue = cmd.ExecuteScalar();
                    if (oValue != null && oValue != DBNull.Value)
                    {
                        dTimeStamp = Convert.ToDouble(oValue);
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }

        /// <summary>Stores the global time stamp sName (an OLE Automation date) in the run-info database on cn.</summary>
        public static string SetGlobalTimeStampByCN(SqlConnection cn, string sName, double dTimeStamp)
        {
            string sErrMsg = "";
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                int iRows;
                using (SqlCommand cmd = new SqlCommand("UPDATE " + m_GlobalTimeStampsTable + " SET TimeStamp = @TimeStamp WHERE Name = @Name", cn))
                {
                    cmd.Parameters.AddWithValue("@TimeStamp", dTimeStamp);
                    cmd.Parameters.AddWithValue("@Name", sName);
                    iRows = cmd.ExecuteNonQuery();
                }
                if (iRows == 0)
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + m_GlobalTimeStampsTable + " (Name, TimeStamp) VALUES (@Name, @TimeStamp)", cn))
                    {
                        cmd.Parameters.AddWithValue("@Name", sName);
                        cmd.Parameters.AddWithValue("@TimeStamp", dTimeStamp);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
    }
}
