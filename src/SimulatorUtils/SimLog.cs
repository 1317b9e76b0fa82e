using System;
using System.IO;

namespace SimulatorUtils
{
    /// <summary>
    /// Appends a time-stamped line to a log file (the engine log the callers pass in); an empty
    /// message writes nothing.
    /// </summary>
    internal static class SimLog
    {
        private static readonly object m_LogLock = new object();

        public static void Log(string sFile, string sMessage)
        {
            if (string.IsNullOrEmpty(sFile) || string.IsNullOrEmpty(sMessage))
            {
                return;
            }
            try
            {
                lock (m_LogLock)
                {
                    File.AppendAllText(sFile, DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss") + "  " + sMessage + "\r\n");
                }
            }
            catch
            {
                // a log line that cannot be written is dropped
            }
        }
    }
}
