using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// Ends the processes a model leaves behind: those of the model type's program that have the
    /// model file on their command line, and the process the model recorded (its PID). The
    /// engine's own process is never ended; a PID of 0 means no process.
    /// </summary>
    public static class ModelUtils
    {
        /// <summary>The command line of a process ("" when it cannot be read).</summary>
        internal static string GetCommandLine(int iPID)
        {
            try
            {
                string sFile = "/proc/" + iPID.ToString() + "/cmdline";
                if (File.Exists(sFile))
                    return File.ReadAllText(sFile).Replace('\0', ' ');
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Ends the processes of the model type's program that run the given model file. lstMsg
        /// tells what was ended or failed.
        /// </summary>
        public static void CleanModelProcessesByModelFilePathName(string sModelFilePathName, ModelTypeEnum iModelType, out List<string> lstMsg)
        {
            lstMsg = new List<string>();
            try
            {
                string sProcessName;
                TypeUtils.GetProcessNameWOExt(iModelType, APlusRunType.None, out sProcessName);
                if (string.IsNullOrEmpty(sProcessName) || string.IsNullOrEmpty(sModelFilePathName))
                    return;
                int iSelf = Process.GetCurrentProcess().Id;
                foreach (Process p in Process.GetProcessesByName(sProcessName))
                {
                    if (p.Id == iSelf)
                        continue;
                    if (GetCommandLine(p.Id).IndexOf(sModelFilePathName, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    bool bKilled;
                    string s = AppUtils.TerminateAnAOLProcess(p.Id, out bKilled);
                    if (s != "")
                        lstMsg.Add(s);
                    else if (bKilled)
                        lstMsg.Add("Ended process " + sProcessName + " (" + p.Id.ToString() + ") of " + sModelFilePathName + ".");
                }
            }
            catch (Exception ex)
            {
                lstMsg.Add(ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Ends the processes of a model: first those running its file, then the process it recorded
        /// (when it is still the model type's program). bProcessesCleaned is set when any was ended.
        /// </summary>
        public static void CleanModelProcessesByModelFilePathNameAndThenByPID(IEngModel xModel, ref bool bProcessesCleaned)
        {
            try
            {
                List<string> lstMsg;
                string sPath = Path.Combine(xModel.OnDirModelFolder ?? "", xModel.ModelName ?? "");
                CleanModelProcessesByModelFilePathName(sPath, (ModelTypeEnum)xModel.ModelType, out lstMsg);
                foreach (string s in lstMsg)
                {
                    if (s.StartsWith("Ended"))
                        bProcessesCleaned = true;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s, true);
                }

                if (xModel.PID > 0)
                {
                    string sProcessName;
                    AppUtils.GetModelProcessName((ModelTypeEnum)xModel.ModelType, (APlusRunType)xModel.ApRunType, out sProcessName);
                    bool bExists;
                    AppUtils.ProcessExists(xModel.PID, sProcessName, out bExists);
                    if (bExists && sProcessName != "")
                    {
                        bool bKilled;
                        string s = AppUtils.TerminateAnAOLProcess(xModel.PID, out bKilled);
                        if (s != "")
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s, true);
                        if (bKilled)
                            bProcessesCleaned = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// When the engine stops: ends the processes of a model that does not run in RTO mode (RTO
        /// models are cleaned by their own shutdown). lstCommands collects what was done.
        /// </summary>
        public static void CleanNonRTOModelProcesses(IEngModel xModel, bool bPreReloading, ref List<string> lstCommands)
        {
            if (lstCommands == null)
                lstCommands = new List<string>();
            if (xModel.RunModelInRTOMode)
                return;
            bool bCleaned = false;
            CleanModelProcessesByModelFilePathNameAndThenByPID(xModel, ref bCleaned);
            if (bCleaned)
                lstCommands.Add("Ended the processes of model " + xModel.ModelName + ".");
        }
    }
}
