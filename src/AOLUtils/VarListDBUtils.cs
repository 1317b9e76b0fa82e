using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// The variable-list database of a model (made by the Offline-to-Online step). Connecting
    /// attaches its file to the server, which keeps the file in use (locked); unlocking detaches
    /// it again, so that the next Offline-to-Online can replace the file.
    /// </summary>
    public static class VarListDBUtils
    {
        /// <summary>Attached (locked) variable-list files and their database names.</summary>
        private static Dictionary<string, string> m_dicLockedDBs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Attaches the variable-list database file sVarListDBPathName of project sProjectName and
        /// opens cn on it. bLocked tells whether the file was attached (and must be unlocked).
        /// </summary>
        public static string ConnectToVarListDB(string sProjectName, string sVarListDBPathName, out bool bLocked, out SqlConnection cn)
        {
            string sErrMsg = "";
            string sDBName;
            bLocked = false;
            cn = null;
            try
            {
                sErrMsg = SQLDBUtils.GetDBNameByProjectNameDataFileFullName(sProjectName, sVarListDBPathName, out sDBName);
                if (sErrMsg != "")
                {
                    goto OnErr;
                }
                sErrMsg = SQLDBUtils.CreateSqlDBFromProjectNameExistingFiles(sProjectName, sVarListDBPathName, System.IO.Path.ChangeExtension(sVarListDBPathName, ".ldf"));
                if (sErrMsg != "")
                {
                    goto OnErr;
                }
                lock (m_dicLockedDBs)
                {
                    m_dicLockedDBs[sVarListDBPathName] = sDBName;
                }
                bLocked = true;
                cn = new SqlConnection(SQLDBUtils.GetConnectionString(sVarListDBPathName));
                cn.Open();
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

        /// <summary>Detaches the variable-list database file sVarListDBPathName that ConnectToVarListDB attached.</summary>
        public static string UnlockVarListDB(string sVarListDBPathName)
        {
            string sErrMsg = "";
            string sDBName;
            try
            {
                lock (m_dicLockedDBs)
                {
                    if (!m_dicLockedDBs.TryGetValue(sVarListDBPathName, out sDBName))
                    {
                        return "";
                    }
                    m_dicLockedDBs.Remove(sVarListDBPathName);
                }
                sErrMsg = SQLDBUtils.DetachDB(sDBName);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
    }
}
