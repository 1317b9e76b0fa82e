using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace AOLUtils
{
    /// <summary>
    /// The engine's application helpers: working folders, the project name for folders, the
    /// executable folder, the processes that run models (queries and ending them) and the EO model
    /// state the engine pushes to the data server. A process ID of 0 (or less) means "no process";
    /// the engine's own (host) process is never ended.
    /// </summary>
    public static class AppUtils
    {
        // EO model state pushed to the data server (LoadModels)
        public static short m_EOModelType = (short)ModelTypeEnum.Unknown;
        public static short m_Case1_Solution_Mode = -1;
        public static short m_Case2_Solution_Mode = -1;
        public static string m_HEOCase1_Solution_Mode = "";
        public static string m_HEOCase2_Solution_Mode = "";

        /// <summary>How long WaitForProcessToEnd waits at most.</summary>
        private const int m_MaxWaitForProcessEndMS = 30000;

        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>
        /// Checks that a working folder exists and creates it when it does not (bCreate). Returns ""
        /// when the folder is there.
        /// </summary>
        public static string CheckWorkDir(string sDir, bool bCreate = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sDir))
                    return "No working folder is set." + Routine(MethodBase.GetCurrentMethod());
                if (!Directory.Exists(sDir))
                {
                    if (!bCreate)
                        return "Folder " + sDir + " does not exist." + Routine(MethodBase.GetCurrentMethod());
                    Directory.CreateDirectory(sDir);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The project name as used in folder and file names: characters that a file name cannot
        /// hold become '_', surrounding blanks are dropped. Returns "" on success.
        /// </summary>
        public static string ModifyProjectName(string sProjectName, out string sProjectNameModified)
        {
            sProjectNameModified = "";
            if (string.IsNullOrWhiteSpace(sProjectName))
                return "The project name is empty." + Routine(MethodBase.GetCurrentMethod());
            char[] arr = sProjectName.Trim().ToCharArray();
            char[] arrInvalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < arr.Length; i++)
            {
                if (Array.IndexOf(arrInvalid, arr[i]) >= 0 || arr[i] == ':' || arr[i] == '\\' || arr[i] == '/' || arr[i] == '*' || arr[i] == '?' || arr[i] == '"' || arr[i] == '<' || arr[i] == '>' || arr[i] == '|')
                    arr[i] = '_';
            }
            sProjectNameModified = new string(arr);
            return "";
        }

        /// <summary>The folder the engine's executables are in (the folder of this library). Returns "" on success.</summary>
        public static string GetAOLXeqDir(out string sDir)
        {
            sDir = "";
            try
            {
                sDir = Path.GetDirectoryName(typeof(AppUtils).Assembly.Location);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Checks the executable folder of the equation-oriented server of the given version. Its
        /// stand-in runs inside the engine, so it is the engine's executable folder. Returns "" when
        /// the folder exists.
        /// </summary>
        public static string GetAPXeqDir(string sInternalVersion)
        {
            string sDir;
            string s = GetAOLXeqDir(out sDir);
            if (s != "")
                return s;
            if (!Directory.Exists(sDir))
                return "Executable folder " + sDir + " for version " + sInternalVersion + " does not exist." + Routine(MethodBase.GetCurrentMethod());
            return "";
        }

        /// <summary>The process that runs models of a type and run kind (TypeUtils). Returns "" on success.</summary>
        public static string GetModelProcessName(ModelTypeEnum iModelType, APlusRunType iAPlusRunType, out string sProcessName)
        {
            return TypeUtils.GetProcessNameWOExt(iModelType, iAPlusRunType, out sProcessName);
        }

        /// <summary>The running process with this ID and (when given) this name; null when there is none.</summary>
        private static Process FindProcess(int iPID, string sProcessName)
        {
            if (iPID <= 0)
                return null;
            try
            {
                Process p = Process.GetProcessById(iPID);
                if (p.HasExited)
                    return null;
                if (!string.IsNullOrEmpty(sProcessName) &&
                    !string.Equals(p.ProcessName, Path.GetFileNameWithoutExtension(sProcessName), StringComparison.OrdinalIgnoreCase))
                    return null;
                return p;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Whether a process with this ID and name runs. Returns "" on success.</summary>
        public static string ProcessExists(int iPID, string sProcessName, out bool bExists)
        {
            bExists = FindProcess(iPID, sProcessName) != null;
            return "";
        }

        /// <summary>
        /// Ends the process with this ID. No process (ID 0 or gone) is not an error (bKilled false);
        /// the engine's own process is refused. Returns "" on success.
        /// </summary>
        public static string TerminateAnAOLProcess(int iPID, out bool bKilled)
        {
            bKilled = false;
            try
            {
                if (iPID == Process.GetCurrentProcess().Id)
                    return "Process " + iPID.ToString() + " is the engine's own process and is not ended." + Routine(MethodBase.GetCurrentMethod());
                Process p = FindProcess(iPID, "");
                if (p == null)
                    return "";
                p.Kill();
                p.WaitForExit(10000);
                bKilled = true;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Waits (at most 30 s) for the process with this ID and name to end. bEnded tells whether
        /// it is gone; fWaitTimeInSeconds how long it took. Returns "" on success.
        /// </summary>
        public static string WaitForProcessToEnd(string sProcessName, int iPID, out bool bEnded, out float fWaitTimeInSeconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            bEnded = true;
            Process p = FindProcess(iPID, sProcessName);
            if (p != null && p.Id != Process.GetCurrentProcess().Id)
            {
                try
                {
                    bEnded = p.WaitForExit(m_MaxWaitForProcessEndMS);
                }
                catch (Exception)
                {
                    bEnded = FindProcess(iPID, sProcessName) == null;
                }
            }
            else if (p != null)
            {
                bEnded = false;
            }
            fWaitTimeInSeconds = (float)sw.Elapsed.TotalSeconds;
            return "";
        }

        /// <summary>
        /// Private memory and working set (KB) of the process with this ID and name. Returns "" on
        /// success, an error when no such process runs.
        /// </summary>
        public static string GetExecutablePrivateMemSize(string sProcessName, int iPID, out double dPrivateMemSizeInKB, out double dWorkingSetInKB)
        {
            dPrivateMemSizeInKB = 0d;
            dWorkingSetInKB = 0d;
            try
            {
                Process p = FindProcess(iPID, sProcessName);
                if (p == null)
                    return "Process " + sProcessName + " (" + iPID.ToString() + ") is not running." + Routine(MethodBase.GetCurrentMethod());
                p.Refresh();
                dPrivateMemSizeInKB = p.PrivateMemorySize64 / 1024d;
                dWorkingSetInKB = p.WorkingSet64 / 1024d;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The user a process runs as: the engine's user for the engine's process (the only one it
        /// asks about). Returns "" on success.
        /// </summary>
        public static string GetProcessUserName(int iPID, out string sUserName)
        {
            sUserName = "";
            try
            {
                if (iPID != Process.GetCurrentProcess().Id && FindProcess(iPID, "") == null)
                    return "Process " + iPID.ToString() + " is not running." + Routine(MethodBase.GetCurrentMethod());
                sUserName = Environment.UserName;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The text of a signal's value for messages: for SigApoStatus the optimizer status in
        /// words, for other signals the value. iOstat is 0.
        /// </summary>
        public static void ApoSigTxt(string sSigName, float fValue, out string sDesc, out int iOstat)
        {
            iOstat = 0;
            sDesc = fValue.ToString(CultureInfo.CurrentCulture);
            if (string.Equals(sSigName, "SigApoStatus", StringComparison.OrdinalIgnoreCase))
            {
                short iStatus = (short)Math.Round(fValue);
                if (iStatus == ApoStatus.APO_NOT_RUNNING)
                    sDesc = "Not running";
                else if (iStatus == GlobalConstants.APCServerStatus.Wait)
                    sDesc = "Waiting";
                else if (iStatus == GlobalConstants.APCServerStatus.APCServerSetupConnect)
                    sDesc = "Connecting";
                else if (iStatus == ModelApoStatusType.ReadyToSent)
                    sDesc = "Ready to send";
                else
                    sDesc = "Status " + iStatus.ToString();
            }
        }
    }
}
