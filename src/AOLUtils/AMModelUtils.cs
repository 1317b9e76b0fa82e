using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using AspenTech.AspenCxs;
using WelviNor;

namespace AOLUtils
{
    /// <summary>
    /// Models of the modeler program (custom-modeler and model-runner documents): which
    /// application opens them, launching it with the model, attaching a solver case, and ending
    /// its processes. The modeler stand-in runs inside the engine's process (process ID 0), so
    /// launching adds no process to watch.
    /// </summary>
    public static class AMModelUtils
    {
        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        private static bool IsAMType(ModelTypeEnum e)
        {
            return e == ModelTypeEnum.ACMModel || e == ModelTypeEnum.AMR_Mimelix || e == ModelTypeEnum.AUModel
                || e == ModelTypeEnum.APlusModel_WithAMProcess || e == ModelTypeEnum.APlusDyn_WithAMProcess || e == ModelTypeEnum.PLANTWIDE;
        }

        /// <summary>The kind of application that opens the model type (for messages). Returns "" on success.</summary>
        public static string GetAMAppType(ModelTypeEnum eModelType, out string sAppType)
        {
            sAppType = "";
            switch (eModelType)
            {
                case ModelTypeEnum.ACMModel: sAppType = "Custom modeler"; break;
                case ModelTypeEnum.AMR_Mimelix: sAppType = "Model runner"; break;
                case ModelTypeEnum.AUModel: sAppType = "Modeler"; break;
                case ModelTypeEnum.PLANTWIDE: sAppType = "Plant-wide modeler"; break;
                default:
                    if (!IsAMType(eModelType))
                        return "Model type " + eModelType.ToString() + " is not opened by the modeler." + Routine(MethodBase.GetCurrentMethod());
                    sAppType = "Modeler";
                    break;
            }
            return "";
        }

        /// <summary>
        /// The application name of the model type (VersionHelper.GetACMAppName adds the version);
        /// "" when no installed application opens it. Returns "" on success.
        /// </summary>
        public static string GetAMAppName(ModelTypeEnum eModelType, out string sAppName)
        {
            sAppName = IsAMType(eModelType) ? FileNames.ASPENMODELER + ".Document" : "";
            return "";
        }

        /// <summary>
        /// The modeler keeps a working folder setting; one that names a folder that no longer exists
        /// is dropped. The stand-in keeps no machine-wide setting, so there is nothing to drop.
        /// Returns "" on success.
        /// </summary>
        public static string DeleteAMWorkingDirectoryRegValueIfFolderDoesNotExist(ModelTypeEnum eModelType)
        {
            return "";
        }

        /// <summary>
        /// Ends the modeler processes that have the model file open (on their command line) before
        /// it is opened again; lstProcessNames tells which were ended.
        /// </summary>
        public static void CleanAMProcesses(ModelTypeEnum eModelType, string sModelFilePathName, out List<string> lstProcessNames)
        {
            lstProcessNames = new List<string>();
            try
            {
                int iSelf = Process.GetCurrentProcess().Id;
                foreach (Process p in Process.GetProcessesByName(FileNames.ASPENMODELER))
                {
                    if (p.Id == iSelf || ModelUtils.GetCommandLine(p.Id).IndexOf(sModelFilePathName ?? "", StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    bool bKilled;
                    AppUtils.TerminateAnAOLProcess(p.Id, out bKilled);
                    if (bKilled)
                        lstProcessNames.Add(FileNames.ASPENMODELER + " (" + p.Id.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ex.Message + Routine(MethodBase.GetCurrentMethod()), true);
            }
        }

        /// <summary>
        /// Ends the modeler process of a model after its application was released (when it still
        /// runs); lstProcessNames tells which were ended.
        /// </summary>
        public static void CleanAMProcesses(IEngModel xModel, ref List<string> lstProcessNames)
        {
            if (lstProcessNames == null)
                lstProcessNames = new List<string>();
            try
            {
                bool bExists;
                AppUtils.ProcessExists(xModel.PID, FileNames.ASPENMODELER, out bExists);
                if (bExists)
                {
                    bool bKilled;
                    AppUtils.TerminateAnAOLProcess(xModel.PID, out bKilled);
                    if (bKilled)
                        lstProcessNames.Add(FileNames.ASPENMODELER + " (" + xModel.PID.ToString() + ")");
                }
                List<string> lst;
                CleanAMProcesses((ModelTypeEnum)xModel.ModelType, Path.Combine(xModel.OnDirModelFolder ?? "", xModel.ModelName ?? ""), out lst);
                lstProcessNames.AddRange(lst);
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ex.Message + Routine(MethodBase.GetCurrentMethod()), true);
            }
        }

        /// <summary>
        /// Starts the modeler with the model file and returns its document (whose Application is
        /// the modeler application). lstPID/lstProcessName list the processes started for it (none
        /// for the in-process stand-in). Returns "" on success.
        /// </summary>
        public static string LaunchAMModelAndGetObject(ModelTypeEnum eModelType, string sModelFilePathName, out object oDocument, out List<int> lstPID, out List<string> lstProcessName)
        {
            oDocument = null;
            lstPID = new List<int>();
            lstProcessName = new List<string>();
            try
            {
                if (!File.Exists(sModelFilePathName))
                    return "Model file " + sModelFilePathName + " does not exist." + Routine(MethodBase.GetCurrentMethod());
                AspenUtilities xApp = new AspenUtilities();
                oDocument = xApp.OpenDocument(sModelFilePathName);
                int iPID = Convert.ToInt32(xApp.processId);
                if (iPID > 0)
                {
                    lstPID.Add(iPID);
                    lstProcessName.Add(FileNames.ASPENMODELER);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Opens the model file in the modeler and attaches the solver case to the running document,
        /// so that both share the model. Returns "" on success.
        /// </summary>
        public static string LaunchAndAttachToCxs(ModelTypeEnum eModelType, string sModelFilePathName, CxsCase xCase, out List<int> lstPID, out List<string> lstProcessName)
        {
            object oDocument;
            string s = LaunchAMModelAndGetObject(eModelType, sModelFilePathName, out oDocument, out lstPID, out lstProcessName);
            if (s != "")
                return s;
            try
            {
                xCase.CaseFilePath = sModelFilePathName;
                xCase.AttachToRunningCase(oDocument);
                CxsUtils.TrackRuns(xCase);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }
    }
}
