using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// Names of the engine's files (databases, logs) and of the processes it watches, and the
    /// rules that derive file names from others.
    /// </summary>
    public static class FileNames
    {
        // databases of a project (ProjectTopDir) and of the machine (AOLSysWorkDir)
        public const string ConfigDataFileName = "Config.mdf";
        public const string ConfigLogFileName = "Config_log.ldf";
        public const string RunInfoDataFileName = "RunInfo.mdf";
        public const string RunInfoLogFileName = "RunInfo_log.ldf";
        public const string SSDRTConfigDataFileName = "SSDRTConfig.mdf";
        public const string SSDRTConfigLogFileName = "SSDRTConfig_log.ldf";
        public const string EngRTConfigDataFileName = "EngRTConfig.mdf";
        public const string EngRTConfigLogFileName = "EngRTConfig_log.ldf";
        public const string AOLSettingsDataFileName = "AOLSettings.mdf";

        // process names (without extension) of the programs the engine starts or watches
        public const string APOEngineNNN_EXE = "AOLEngine";
        public const string APCONSVR = "EOConnectServer";
        public const string APMAIN = "EOMain";
        public const string APSPARSEEXE = "EOSparse";
        public const string ASPENHYSYS = "Simulator";
        public const string ASPENMODELER = "Modeler";

        /// <summary>Number of history file names of a modeler run (one per run stage).</summary>
        private const int m_NumberOfAMHistFiles = 13;

        /// <summary>
        /// A file name of an EO subflowsheet: the subflowsheet name goes before the extension,
        /// "par.itr" with "FS1" gives "par_FS1.itr".
        /// </summary>
        public static string GenericFileNameToHEOFileName(string sGenericFileName, string sSubflowsheetName)
        {
            if (string.IsNullOrEmpty(sSubflowsheetName))
                return sGenericFileName;
            string sExt = Path.GetExtension(sGenericFileName);
            string sName = sGenericFileName.Substring(0, sGenericFileName.Length - sExt.Length);
            return sName + "_" + sSubflowsheetName + sExt;
        }

        /// <summary>
        /// The files a modeler run exports to its history folder, indexed by run stage (AMHISTFILENAME):
        /// "model_NN.ext". Returns "" on success.
        /// </summary>
        public static string GetAMHistFielNames(string sModelFileName, out string[] arrHistFileNames)
        {
            arrHistFileNames = new string[m_NumberOfAMHistFiles];
            try
            {
                string sExt = Path.GetExtension(sModelFileName);
                string sName = Path.GetFileNameWithoutExtension(sModelFileName);
                for (int i = 0; i < m_NumberOfAMHistFiles; i++)
                {
                    arrHistFileNames[i] = sName + "_" + i.ToString("00") + sExt;
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>
        /// Which history files to save: sSaveFilesToHist is a semicolon-separated list of file filters
        /// (case ignored); flag i is set when a filter matches arrHistFileNames[i]; bSaveAllFiles is set
        /// when a filter matches the model file itself. Returns "" on success.
        /// </summary>
        public static string ModelSaveFlags(string sSaveFilesToHist, string sModelFileName, out bool bSaveAllFiles, string[] arrHistFileNames, out bool[] arrFlags)
        {
            bSaveAllFiles = false;
            arrFlags = new bool[arrHistFileNames == null ? 0 : arrHistFileNames.Length];
            string sMsg = "";
            try
            {
                if (string.IsNullOrEmpty(sSaveFilesToHist))
                    return "";
                foreach (string s in sSaveFilesToHist.Split(';'))
                {
                    string sp = s.Trim();
                    if (sp.Length == 0)
                        continue;
                    string sPat;
                    sMsg = StringUtils.FilterToPattern(sp, out sPat);
                    if (sMsg != "")
                        break;
                    if (Regex.IsMatch(sModelFileName ?? "", sPat, RegexOptions.IgnoreCase))
                        bSaveAllFiles = true;
                    for (int i = 0; i < arrFlags.Length; i++)
                    {
                        if (!arrFlags[i] && Regex.IsMatch(arrHistFileNames[i] ?? "", sPat, RegexOptions.IgnoreCase))
                            arrFlags[i] = true;
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            if (sMsg != "")
                sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sMsg;
        }
    }
}
