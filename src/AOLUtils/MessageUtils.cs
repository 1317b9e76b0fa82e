using System;
using System.IO;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// Appends time-stamped lines to the engine's log files (engine log, event log, list-I/O log,
    /// SSD log) and rolls a log over when it grows past the size the caller passes.
    /// </summary>
    public static class MessageUtils
    {
        private static readonly object m_LogLock = new object();

        /// <summary>The engine log file (the one AppContentBase holds).</summary>
        public static string m_fnEngine
        {
            get { return AppContentBase.m_fnEngine; }
        }

        /// <summary>Time stamp put in front of each line.</summary>
        private static string TimeStamp()
        {
            return DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Appends sMessage to the file sFile, on a new line; bTimeStamp puts the current time in front.
        /// Returns "" on success.
        /// </summary>
        public static string LogMessage(string sFile, string sMessage, bool bTimeStamp = true)
        {
            try
            {
                if (string.IsNullOrEmpty(sFile))
                {
                    return "No log file name.";
                }
                string sLine = bTimeStamp ? TimeStamp() + "  " + sMessage : sMessage;
                lock (m_LogLock)
                {
                    string sDir = Path.GetDirectoryName(sFile);
                    if (!string.IsNullOrEmpty(sDir) && !Directory.Exists(sDir))
                    {
                        Directory.CreateDirectory(sDir);
                    }
                    File.AppendAllText(sFile, sLine + "\r\n");
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Appends a line to the engine log.</summary>
        public static string LogMessageToEngineLog(string fnEngine, string sMessage, bool bTimeStamp = true)
        {
            return LogMessage(fnEngine, sMessage, bTimeStamp);
        }

        /// <summary>Appends a line to the list-I/O log.</summary>
        public static string LogMessageToEngLstIO(string fnEngLstIO, string sMessage, bool bTimeStamp)
        {
            return LogMessage(fnEngLstIO, sMessage, bTimeStamp);
        }

        /// <summary>
        /// Appends a line to the SSD log, which sits next to the engine log file given (SSDLog.log in
        /// the same folder).
        /// </summary>
        public static string LogMessageToSSDLog(string fnEngine, string sMessage, bool bTimeStamp)
        {
            string sDir = Path.GetDirectoryName(fnEngine ?? "");
            return LogMessage(Path.Combine(sDir ?? "", "SSDLog.log"), sMessage, bTimeStamp);
        }

        /// <summary>Rolls the engine log over at maxSize, then appends the message.</summary>
        public static string WriteEngineLog(string sMessage, string fnEngine, int maxSize)
        {
            CheckFileSize(fnEngine, maxSize);
            return LogMessage(fnEngine, sMessage, true);
        }

        /// <summary>
        /// Rolls the file over when it is larger than maxSize bytes (Setup.MaxLogFileSize): the file
        /// is moved to "name_old.ext" (replacing an older one) and a new one starts empty.
        /// maxSize &lt;= 0 means no limit.
        /// </summary>
        public static string CheckFileSize(string sFile, int maxSize)
        {
            try
            {
                if (maxSize <= 0 || string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                {
                    return "";
                }
                lock (m_LogLock)
                {
                    FileInfo fi = new FileInfo(sFile);
                    if (fi.Length > maxSize)
                    {
                        string sOld = Path.Combine(fi.DirectoryName, Path.GetFileNameWithoutExtension(sFile) + "_old" + fi.Extension);
                        if (File.Exists(sOld))
                        {
                            File.Delete(sOld);
                        }
                        File.Move(sFile, sOld);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Rolls the list-I/O log over at maxSize.</summary>
        public static string CheckEngLstIOSize(string fnEngLstIO, int maxSize)
        {
            return CheckFileSize(fnEngLstIO, maxSize);
        }

        /// <summary>
        /// Rolls the engine log over at maxSize. When bUpdateAPEOEngLog is set (first load or after
        /// the periodic count), the other logs in the engine log's folder (the SSD log) are checked
        /// too; with more than one RTO model they grow faster, so they are checked every time.
        /// </summary>
        public static string CheckEngineLogSize(string fnEngine, int maxSize, bool bOneRTOModelOnly, bool bUpdateAPEOEngLog)
        {
            string sRet = CheckFileSize(fnEngine, maxSize);
            if (sRet == "" && (bUpdateAPEOEngLog || !bOneRTOModelOnly))
            {
                string sDir = Path.GetDirectoryName(fnEngine ?? "");
                sRet = CheckFileSize(Path.Combine(sDir ?? "", "SSDLog.log"), maxSize);
            }
            return sRet;
        }
    }
}
