using System;
using System.IO;
using System.Reflection;
using AspenTech.AspenCxs;

namespace AOLUtils
{
    /// <summary>Opening flowsheet-simulator models in a solver case, and ending their helper programs.</summary>
    public static class APlusModelUtils
    {
        /// <summary>
        /// Opens the model file in the simulator (stand-in: in the engine's process) and attaches the
        /// solver case to it. Returns "" on success.
        /// </summary>
        public static string LaunchAndAttachAPlus(string sModelFilePathName, CxsCase xCase)
        {
            return CxsUtils.OpenCaseFile(xCase, sModelFilePathName);
        }

        /// <summary>
        /// Ends the program whose process ID is in the file sPIDFileName of sFolder (when it still
        /// runs under sExeName) and deletes the file.
        /// </summary>
        public static void KillExeViaPIDFile(string sFolder, string sPIDFileName, string sExeName)
        {
            try
            {
                string sFile = Path.Combine(sFolder ?? "", sPIDFileName);
                if (!File.Exists(sFile))
                    return;
                int iPID;
                if (int.TryParse(File.ReadAllText(sFile).Trim(), out iPID) && iPID > 0)
                {
                    bool bExists;
                    AppUtils.ProcessExists(iPID, sExeName, out bExists);
                    if (bExists)
                    {
                        bool bKilled;
                        string s = AppUtils.TerminateAnAOLProcess(iPID, out bKilled);
                        if (s != "")
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s, true);
                    }
                }
                File.Delete(sFile);
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, true);
            }
        }
    }
}
