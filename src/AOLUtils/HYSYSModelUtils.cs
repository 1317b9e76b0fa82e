using System;
using System.Collections.Generic;
using System.Reflection;
using AspenTech.AspenCxs;

namespace AOLUtils
{
    /// <summary>
    /// Process-simulator cases and their equation-oriented (EO) subflowsheets. A model's ObjectList
    /// names its EO subflowsheets, separated by ';'; a nested one is written "Top/Inner". Its EO
    /// variables are shown as "Top:Name" (NameUtils). In the case, subflowsheet S is at
    /// "UnitOps.S" (CxsUtils); an object there whose "Type" is "Calibration" is a calibration
    /// object, one whose "Type" is "Stream" a stream, any other child a block.
    /// </summary>
    public static class HYSYSModelUtils
    {
        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>
        /// Opens the model file in the simulator (stand-in: in the engine's process) and attaches the
        /// solver case to it. Returns "" on success.
        /// </summary>
        public static string LaunchAndAttachHYSYS(string sModelFilePathName, bool bRTOFlag, CxsCase xCase)
        {
            return CxsUtils.OpenCaseFile(xCase, sModelFilePathName);
        }

        /// <summary>
        /// Whether the simulator is started for RTO (its EO subflowsheets solved by the engine): a
        /// steady-state case with EO subflowsheets. Returns "" on success.
        /// </summary>
        public static string GetHYSYSRTOFlag(AOLServiceRunnerEnum eServiceType, bool bForce, bool bIsDynamicCase, int iNumberOfTopLevelEOSubflowsheets, out bool bRTOFlag)
        {
            bRTOFlag = bForce || (!bIsDynamicCase && iNumberOfTopLevelEOSubflowsheets > 0);
            return "";
        }

        /// <summary>
        /// Splits the model's ObjectList into its EO subflowsheets (all), the top-level ones (first
        /// part of each), their upper-case set, and the variable-name prefixes ("Top:"). Returns "" on success.
        /// </summary>
        public static string SetHYSYSEOSubflowsheetListAndHEOVarPrefixList(string sObjectList, ref List<string> lstSubflowsheet, ref List<string> lstTopLevelSubflowsheet, ref HashSet<string> hsTopLevelSubflowsheetU, ref List<string> lstVarPrefix)
        {
            try
            {
                lstSubflowsheet = new List<string>();
                lstTopLevelSubflowsheet = new List<string>();
                hsTopLevelSubflowsheetU = new HashSet<string>();
                lstVarPrefix = new List<string>();
                foreach (string sItem in (sObjectList ?? "").Split(';'))
                {
                    string s = sItem.Trim();
                    if (s == "")
                        continue;
                    if (!lstSubflowsheet.Contains(s))
                        lstSubflowsheet.Add(s);
                    string sTop = s.Split('/')[0].Trim();
                    if (sTop != "" && hsTopLevelSubflowsheetU.Add(sTop.ToUpper()))
                    {
                        lstTopLevelSubflowsheet.Add(sTop);
                        lstVarPrefix.Add(sTop + NameUtils.PrefixSeparator);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The kind of a model variable from its display name: an EO variable (AMSEO_MEAS) of a
        /// process-simulator case when it starts with one of the prefixes ("Top:"), with that
        /// top-level subflowsheet; otherwise a standard case variable. Returns "" on success.
        /// </summary>
        public static string GetVariableType(short iModelType, short iApRunType, List<string> lstVarPrefix, string sDisplayName, out VariableTypeEnum eVariableType, out string sTopLevelSubflowsheet)
        {
            eVariableType = VariableTypeEnum.CX_StandardVar;
            sTopLevelSubflowsheet = "";
            ModelTypeEnum e = (ModelTypeEnum)iModelType;
            if ((e == ModelTypeEnum.HYSYS || e == ModelTypeEnum.HYSYSWithFlipbook) && lstVarPrefix != null && sDisplayName != null)
            {
                foreach (string sPrefix in lstVarPrefix)
                {
                    if (sDisplayName.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        eVariableType = VariableTypeEnum.AMSEO_MEAS;
                        sTopLevelSubflowsheet = sPrefix.Substring(0, sPrefix.Length - 1);
                        break;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The blocks and streams of each EO subflowsheet, keyed by upper-case subflowsheet path and
        /// upper-case name, giving the name as the case spells it. Returns "" on success.
        /// </summary>
        public static string SetHEOBlockStreamNameMapping(CxsCase xCase, List<string> lstSubflowsheet, out Dictionary<string, Dictionary<string, string>> dicBlocks, out Dictionary<string, Dictionary<string, string>> dicStreams)
        {
            dicBlocks = new Dictionary<string, Dictionary<string, string>>();
            dicStreams = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                if (xCase == null || xCase.Data == null || lstSubflowsheet == null)
                    return "";
                List<string> lstPaths = xCase.Data.Paths();
                foreach (string sSub in lstSubflowsheet)
                {
                    string sSubPath = CxsUtils.SubflowsheetPath(sSub.Replace('/', '.'));
                    Dictionary<string, string> dicB = new Dictionary<string, string>();
                    Dictionary<string, string> dicS = new Dictionary<string, string>();
                    string sStart = sSubPath + ".";
                    foreach (string sPath in lstPaths)
                    {
                        if (!sPath.StartsWith(sStart, StringComparison.OrdinalIgnoreCase))
                            continue;
                        string sChild = sPath.Substring(sStart.Length).Split('.')[0];
                        if (sChild == "" || dicB.ContainsKey(sChild.ToUpper()) || dicS.ContainsKey(sChild.ToUpper()))
                            continue;
                        object oType = xCase.BatchGet(sStart + sChild, "Type", "");
                        if (oType != null && string.Compare(oType.ToString(), "Stream", true) == 0)
                            dicS.Add(sChild.ToUpper(), sChild);
                        else
                            dicB.Add(sChild.ToUpper(), sChild);
                    }
                    dicBlocks[sSubPath.ToUpper()] = dicB;
                    dicStreams[sSubPath.ToUpper()] = dicS;
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Solution mode number (0 simulation, 1 parameter estimation, 2 reconciliation,
        /// 3 optimization) to the subflowsheet's mode name and mode code. Returns "" on success.
        /// </summary>
        public static string HEOSolutionModeI2S(short iSolMode, out string sSolMode, out int iStat)
        {
            switch (iSolMode)
            {
                case 0: sSolMode = "Simulation"; iStat = 1; break;
                case 1: sSolMode = "Parameter Estimation"; iStat = 3; break;
                case 2: sSolMode = "Reconciliation"; iStat = 4; break;
                case 3: sSolMode = "Optimization"; iStat = 5; break;
                default:
                    sSolMode = "";
                    iStat = 0;
                    return "Unknown solution mode " + iSolMode.ToString() + "." + Routine(MethodBase.GetCurrentMethod());
            }
            return "";
        }

        /// <summary>
        /// Whether the object to run is a calibration object of the flowsheet ("Type" =
        /// "Calibration"); its name when it is. Returns "" on success.
        /// </summary>
        public static string EnterCalibrationEnv(CxsCase xCase, string sObjectToRun, out bool bIsCalibrationObject, out string sCalibrationObjectName)
        {
            bIsCalibrationObject = false;
            sCalibrationObjectName = "";
            try
            {
                if (string.IsNullOrWhiteSpace(sObjectToRun))
                    return "";
                object oType = xCase.BatchGet(CxsPath.CombinePathAndId(AOLConstants.PathToUnitOps, sObjectToRun.Trim()), "Type", "");
                if (oType != null && string.Compare(oType.ToString(), "Calibration", true) == 0)
                {
                    bIsCalibrationObject = true;
                    sCalibrationObjectName = sObjectToRun.Trim();
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Whether the object to run is an EO subflowsheet of the case (the case has paths under
        /// it); its name when it is. Returns "" on success.
        /// </summary>
        public static string GetHEOSubflowsheetName(CxsCase xCase, string sObjectToRun, out bool bIsSubflowsheet, out string sSubflowsheetName)
        {
            bIsSubflowsheet = false;
            sSubflowsheetName = "";
            try
            {
                if (string.IsNullOrWhiteSpace(sObjectToRun) || xCase.Data == null)
                    return "";
                string sStart = CxsUtils.SubflowsheetPath(sObjectToRun.Trim()) + ".";
                foreach (string sPath in xCase.Data.Paths())
                {
                    if (sPath.StartsWith(sStart, StringComparison.OrdinalIgnoreCase))
                    {
                        bIsSubflowsheet = true;
                        sSubflowsheetName = sObjectToRun.Trim();
                        break;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>The case path of an EO subflowsheet. Returns "" on success.</summary>
        public static string GetPathToHEOSubflowsheet(string sSubflowsheet, out string sPath)
        {
            sPath = CxsUtils.SubflowsheetPath((sSubflowsheet ?? "").Trim());
            return "";
        }

        /// <summary>
        /// Iterations of the last solve of a subflowsheet: its "NumberIter" attribute when the model
        /// has one, else the number of equations the last run evaluated. Returns "" on success.
        /// </summary>
        public static string InqNumberOfIterForAHYSYSSubflowsheet(CxsCase xCase, string sPath, out short iNumberIter)
        {
            iNumberIter = 0;
            try
            {
                double? d = CxsConverter.ValueToDouble(xCase.BatchGet(sPath, "NumberIter", ""));
                if (d != null)
                    iNumberIter = (short)d.Value;
                else if (xCase.Data != null)
                    iNumberIter = (short)Math.Min(short.MaxValue, xCase.Data.LastEvaluatedCount);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Convergence summary of an EO subflowsheet: iStat 0 and "Converged", or 1 with the
        /// reason. Returns "" on success.
        /// </summary>
        public static string InquireConvgSumForHYSYSEOSubflowsheet(CxsCase xCase, string sPath, out string sConvStatus, out int iStat)
        {
            sConvStatus = "";
            iStat = 0;
            ConvergenceStatusEnum e;
            List<string> lstMsg;
            string s = CxsUtils.CheckHYSYSConvergence(xCase, false, new List<string>(), new List<string>() { sPath }, out e, out lstMsg);
            if (s != "")
                return s;
            if (e == ConvergenceStatusEnum.NOT_CONVERGED)
            {
                iStat = 1;
                sConvStatus = lstMsg.Count > 0 ? string.Join(" ", lstMsg) : "Not converged";
            }
            else
            {
                sConvStatus = e == ConvergenceStatusEnum.CONVERGED_WITH_SNAP_WARNINGS ? "Converged with warnings" : "Converged";
            }
            return "";
        }

        /// <summary>
        /// Ends the simulator processes that have the model file open (on their command line);
        /// lstSessionID lists them.
        /// </summary>
        public static void CleanHYSYSProcess(string sModelPathName, out List<string> lstSessionID)
        {
            lstSessionID = new List<string>();
            try
            {
                int iSelf = System.Diagnostics.Process.GetCurrentProcess().Id;
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName(FileNames.ASPENHYSYS))
                {
                    if (p.Id == iSelf)
                        continue;
                    string sCmdLine = "";
                    string sFile = "/proc/" + p.Id.ToString() + "/cmdline";
                    if (System.IO.File.Exists(sFile))
                        sCmdLine = System.IO.File.ReadAllText(sFile).Replace('\0', ' ');
                    if (sCmdLine.IndexOf(sModelPathName ?? "", StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    bool bKilled;
                    AppUtils.TerminateAnAOLProcess(p.Id, out bKilled);
                    if (bKilled)
                        lstSessionID.Add(p.Id.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ex.Message + Routine(MethodBase.GetCurrentMethod()), true);
            }
        }
    }
}
