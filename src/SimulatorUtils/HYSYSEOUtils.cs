using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AspenTech.AspenCxs;

namespace SimulatorUtils
{
    /// <summary>
    /// Script commands, scripts, journal, solution mode and named parameters of the top-level
    /// equation-oriented subflowsheets of a process-simulator case, through the solver case.
    /// A subflowsheet FS is the case path UnitOps.FS; it takes script commands as the flowsheet
    /// message "ExecuteScriptCXS command"; its parameters are the paths UnitOps.FS.Variables.NAME.
    /// Routines return "" on success, else the error text.
    /// </summary>
    public static class HYSYSEOUtils
    {
        // case paths (as AOLUtils.AOLConstants.PathToUnitOps / Variables give them to the engine)
        private const string PathToUnitOps = "UnitOps";
        private const string Variables = "Variables";
        // the subflowsheet variable that takes journal comments, as EOHistory takes history lines
        private const string EO_Journal_Line = "EOJournal";
        // subflowsheet attributes that hold the solution mode (number) and the run mode (name)
        private const string SolutionModeAttribute = "SolutionMode";
        private const string RunModeAttribute = "RunMode";

        private static string SubflowsheetPath(string sTopLevelEOSubflowsheet)
        {
            return CxsPath.CombinePaths(PathToUnitOps, sTopLevelEOSubflowsheet.Trim());
        }

        private static string ParamPath(string sBlockName, string sVarName)
        {
            return CxsPath.CombinePaths(CxsPath.CombinePaths(SubflowsheetPath(sBlockName), Variables), sVarName.Trim());
        }

        private static void SetValue(CxsCase xCxsCase, string sPath, string sAttribute, string sUnits, object oValue)
        {
            CxsBatchRequestData xCxsBatchRequestData = new CxsBatchRequestData();
            xCxsBatchRequestData.AddRequest(sPath, sAttribute, sUnits, oValue);
            xCxsCase.BatchSet(xCxsBatchRequestData);
        }

        #region ExecuteScriptCommand
        /// <summary>
        /// Sends one script command to a top-level EO subflowsheet; gives "" or the error text.
        /// </summary>
        private static string ExecuteScriptCommand(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sCommand)
        {
            try
            {
                xCxsCase.InvokeAction(SubflowsheetPath(sTopLevelEOSubflowsheet), "SendMessageFS", new object[] { "ExecuteScriptCXS " + sCommand });
            }
            catch (Exception ex2)
            {
                return sTopLevelEOSubflowsheet + ": " + sCommand + "\r\n" + ex2.Message;
            }
            return "";
        }
        #endregion

        #region ScriptFilesExist
        /// <summary>
        /// Decodes a script file specification for the top-level EO subflowsheets and checks the
        /// files in sEOOnlDir. "file" runs the same script in every top-level subflowsheet;
        /// "FS1:file1|FS2:file2" names the subflowsheet of each script. lstHEOTopLevelSubflowsheetName
        /// and lstScriptFile (full paths) come back aligned. A name that is not a top-level EO
        /// subflowsheet (or a part without one ':') sets bHasInvalidName, a missing file sets
        /// bScriptFileMissing; both are logged when sLogFilePathName is given. bExist is true
        /// when there is at least one script and nothing is wrong. A blank specification gives
        /// bExist false.
        /// </summary>
        public static string ScriptFilesExist(short iModelType, List<string> lstHEOTopLevelSubflowsheet, HashSet<string> hsHEOTopLevelSubflowsheetU,
            string sEOOnlDir, string sScriptFileNameSpec, string sLogFilePathName,
            ref bool bExist, ref bool bScriptFileMissing, ref bool bHasInvalidName,
            ref List<string> lstHEOTopLevelSubflowsheetName, ref List<string> lstScriptFile)
        {
            string sRetString = "";

            bExist = false;
            bScriptFileMissing = false;
            bHasInvalidName = false;
            lstHEOTopLevelSubflowsheetName = new List<string>();
            lstScriptFile = new List<string>();

            try
            {
                if (String.IsNullOrWhiteSpace(sScriptFileNameSpec))
                {
                    goto L1;
                }
                string sSpec = sScriptFileNameSpec.Trim();

                List<string> lstName = new List<string>();
                List<string> lstFile = new List<string>();
                if (sSpec.IndexOf(':') < 0)
                {
                    // one script for every top-level subflowsheet
                    foreach (string sTopLevelEOSubflowsheet in lstHEOTopLevelSubflowsheet)
                    {
                        lstName.Add(sTopLevelEOSubflowsheet);
                        lstFile.Add(sSpec);
                    }
                }
                else
                {
                    foreach (string sPart in sSpec.Split('|'))
                    {
                        string[] arrWord = sPart.Trim().Split(':');
                        if (arrWord.Length != 2 || !hsHEOTopLevelSubflowsheetU.Contains(arrWord[0].Trim().ToUpper()))
                        {
                            bHasInvalidName = true;
                            if (sLogFilePathName.Length > 0)
                            {
                                SimLog.Log(sLogFilePathName, string.Format(AOLLocalization.Properties.Resources.IsNotAValidTopLevelHYSYSEOSubflowsheetName, sPart.Trim()));
                            }
                            continue;
                        }
                        // the subflowsheet is named as the model lists it
                        string sName = arrWord[0].Trim();
                        foreach (string sTopLevelEOSubflowsheet in lstHEOTopLevelSubflowsheet)
                        {
                            if (string.Compare(sTopLevelEOSubflowsheet, sName, true) == 0)
                            {
                                sName = sTopLevelEOSubflowsheet;
                                break;
                            }
                        }
                        lstName.Add(sName);
                        lstFile.Add(arrWord[1].Trim());
                    }
                }

                for (int i = 0; i < lstName.Count; i++)
                {
                    string sPathName = Path.Combine(sEOOnlDir, lstFile[i]);
                    if (!File.Exists(sPathName))
                    {
                        bScriptFileMissing = true;
                        if (sLogFilePathName.Length > 0)
                        {
                            SimLog.Log(sLogFilePathName, string.Format(AOLLocalization.Properties.Resources.InformationFileDoesNotExist, sPathName));
                        }
                    }
                    lstHEOTopLevelSubflowsheetName.Add(lstName[i]);
                    lstScriptFile.Add(sPathName);
                }

                bExist = lstScriptFile.Count > 0 && !bScriptFileMissing && !bHasInvalidName;
            }
            catch (Exception ex)
            {
                sRetString = ex.Message + "\r\n" + ex.StackTrace;
            }
        L1:
            if (sRetString != "")
            {
                sRetString += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sRetString;
        }
        #endregion

        #region InvokeScriptSlvrForHYSYSEO
        /// <summary>
        /// Runs a script file in one top-level EO subflowsheet: each non-blank line is sent as a
        /// script command, in file order; an error stops the script.
        /// </summary>
        public static string InvokeScriptSlvrForHYSYSEO(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sScriptFile)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () => SimCall.RunScriptLines(sScriptFile, sLine => ExecuteScriptCommand(xCxsCase, sTopLevelEOSubflowsheet, sLine)));
        }
        #endregion

        #region InvokeScriptDrvrForHYSYSEO
        /// <summary>
        /// Runs the scripts that ScriptFilesExist decoded (lstScriptFile[i] in
        /// lstHEOTopLevelSubflowsheetName[i], relative names taken from sDir). Around each script
        /// the subflowsheet's message flag parameter is set to 0 and read back; a non-zero flag
        /// becomes iStatus (1020 / -1021 suspend the run), its message text goes to the log and no
        /// further script runs. A failing script gives iStatus -1 and a log line.
        /// </summary>
        public static void InvokeScriptDrvrForHYSYSEO(CxsCase xCxsCase, string sDir, string sScriptFileNameSpec,
            List<string> lstHEOTopLevelSubflowsheetName, List<string> lstScriptFile,
            string sMsgTextParamName, string sMsgFlagParamName, string sLogFilePathName, ref int iStatus)
        {
            int iFlag = 0;
            string sErrMsg = SimCall.Run(nameof(HYSYSEOUtils), () =>
            {
                string sErr = "";
                for (int i = 0; i < lstHEOTopLevelSubflowsheetName.Count && sErr == "" && iFlag == 0; i++)
                {
                    string sTop = lstHEOTopLevelSubflowsheetName[i];
                    string sScriptFile = lstScriptFile[i];
                    sErr = SimCall.RunScriptWithFlag(() => InvokeScriptSlvrForHYSYSEO(xCxsCase, sTop, Path.Combine(sDir, sScriptFile)),
                        (sName, iValue) => SetEBSIntParamForHYSYSEO(xCxsCase, sTop, sName, iValue, sScriptFileNameSpec),
                        (string sName, ref short iValue) => GetEBSIntParamForHYSYSEO(xCxsCase, sTop, sName, ref iValue),
                        (string sName, ref string sValue) => GetEBSStringParamForHYSYSEO(xCxsCase, sTop, sName, ref sValue, 0),
                        sMsgTextParamName, sMsgFlagParamName, sLogFilePathName, sTop + ": " + sScriptFile + ": ", ref iFlag);
                }
                return sErr;
            });
            iStatus = sErrMsg == "" ? iFlag : -1;
            SimLog.Log(sLogFilePathName, sErrMsg);
        }
        #endregion

        #region JournalCommentForHYSYSEO
        /// <summary>
        /// Writes a comment line to the journal of a top-level EO subflowsheet.
        /// </summary>
        public static string JournalCommentForHYSYSEO(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sComment)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () =>
            {
                SetValue(xCxsCase, CxsPath.CombinePaths(CxsPath.CombinePaths(SubflowsheetPath(sTopLevelEOSubflowsheet), Variables), EO_Journal_Line),
                    "value", "", sComment);
                return "";
            }, sTopLevelEOSubflowsheet + ": ");
        }
        #endregion

        #region SetSolutionModeForHEOSubflowsheet
        /// <summary>
        /// Sets the solution mode (number) and the run mode (its name, e.g. "Parameter
        /// Estimation") of a top-level EO subflowsheet; both stay for the following runs.
        /// </summary>
        public static string SetSolutionModeForHEOSubflowsheet(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, int iSolutionMode, string sRunMode)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () =>
            {
                CxsBatchRequestData xCxsBatchRequestData = new CxsBatchRequestData();
                xCxsBatchRequestData.AddRequest(SubflowsheetPath(sTopLevelEOSubflowsheet), SolutionModeAttribute, "", (double)iSolutionMode);
                xCxsBatchRequestData.AddRequest(SubflowsheetPath(sTopLevelEOSubflowsheet), RunModeAttribute, "", sRunMode);
                xCxsCase.BatchSet(xCxsBatchRequestData);
                return "";
            }, sTopLevelEOSubflowsheet + ": ");
        }
        #endregion

        #region SetEORunModeForHEOSubflowsheet
        /// <summary>
        /// Sets the run mode (by name) of a top-level EO subflowsheet, leaving its solution mode.
        /// </summary>
        public static string SetEORunModeForHEOSubflowsheet(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sRunMode)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () =>
            {
                SetValue(xCxsCase, SubflowsheetPath(sTopLevelEOSubflowsheet), RunModeAttribute, "", sRunMode);
                return "";
            }, sTopLevelEOSubflowsheet + ": ");
        }
        #endregion

        #region Parameter values
        /// <summary>
        /// Writes one parameter value. sComment (the tag or a note) goes into the error text.
        /// </summary>
        private static string SetParam(CxsCase xCxsCase, string sBlockName, string sVarName, string sUnits, object oValue, string sComment)
        {
            try
            {
                SetValue(xCxsCase, ParamPath(sBlockName, sVarName), "value", sUnits, oValue);
            }
            catch (Exception ex1)
            {
                return AOLLocalization.Properties.Resources.ErrorSettingParameterValue + ": " + ParamPath(sBlockName, sVarName) +
                    " (" + sComment + ")\r\n" + ex1.Message;
            }
            return "";
        }

        /// <summary>
        /// Reads one parameter value: a boxed double or a string, null when it has none.
        /// </summary>
        private static object GetParam(CxsCase xCxsCase, string sBlockName, string sVarName)
        {
            return xCxsCase.BatchGet(ParamPath(sBlockName, sVarName), "value", "");
        }
        #endregion

        #region SetEBSStringParamForHYSYSEO
        public static string SetEBSStringParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, string sValue, string sTagName)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () => SetParam(xCxsCase, sBlockName, sVarName, "", sValue ?? "", sTagName));
        }
        #endregion

        #region SetEBSIntParamForHYSYSEO
        public static string SetEBSIntParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, short iValue, string sComment)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () => SetParam(xCxsCase, sBlockName, sVarName, "", (double)iValue, sComment));
        }
        #endregion

        #region SetEBSRealParamForHYSYSEO
        /// <summary>
        /// Sets a number parameter; sUOM goes to the case with the value.
        /// </summary>
        public static string SetEBSRealParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, double dValue, string sUOM, string sTagName)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), () => SetParam(xCxsCase, sBlockName, sVarName, sUOM ?? "", dValue, sTagName));
        }
        #endregion

        #region GetEBSStringParamForHYSYSEO
        /// <summary>
        /// Reads a parameter as text, cut to iMaxResultSize characters (0 = no limit).
        /// </summary>
        public static string GetEBSStringParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, ref string sResult, short iMaxResultSize)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), ref sResult, (ref string s) =>
            {
                object oVal = GetParam(xCxsCase, sBlockName, sVarName);
                if (oVal == null)
                {
                    return AOLLocalization.Properties.Resources.ErrorREADINGTypeStringParameterValue + ": " + ParamPath(sBlockName, sVarName);
                }
                s = SimCall.Cut(Convert.ToString(oVal, System.Globalization.CultureInfo.InvariantCulture), iMaxResultSize);
                return "";
            });
        }
        #endregion

        #region GetEBSIntParamForHYSYSEO
        /// <summary>
        /// Reads a number parameter as an integer; a fraction is dropped.
        /// </summary>
        public static string GetEBSIntParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, ref short iResult)
        {
            return SimCall.Run(nameof(HYSYSEOUtils), ref iResult, (ref short i) =>
            {
                double? dVal = CxsConverter.ValueToDouble(GetParam(xCxsCase, sBlockName, sVarName));
                if (dVal == null)
                {
                    return AOLLocalization.Properties.Resources.ErrorREADINGTypeIntegerParameterValue + ": " + ParamPath(sBlockName, sVarName);
                }
                i = Convert.ToInt16(Math.Truncate(dVal.Value));
                return "";
            });
        }
        #endregion

        #region GetEBSRealParamForHYSYSEO
        /// <summary>
        /// Reads a number parameter and its units (the parameter's UOM attribute, cut to
        /// iUOMLength characters; "" when it has none).
        /// </summary>
        public static string GetEBSRealParamForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, ref double dResult, ref string sUOM, short iUOMLength)
        {
            string sUnits = sUOM;
            string sErrMsg = SimCall.Run(nameof(HYSYSEOUtils), ref dResult, (ref double d) =>
            {
                double? dVal = CxsConverter.ValueToDouble(GetParam(xCxsCase, sBlockName, sVarName));
                if (dVal == null)
                {
                    return AOLLocalization.Properties.Resources.ErrorREADINGTypeRealParameterValue + ": " + ParamPath(sBlockName, sVarName);
                }
                d = dVal.Value;
                object oUnits = xCxsCase.BatchGet(ParamPath(sBlockName, sVarName), "UOM", "");
                sUnits = SimCall.Cut(oUnits == null ? "" : oUnits.ToString().Trim(), iUOMLength);
                return "";
            });
            sUOM = sUnits;
            return sErrMsg;
        }
        #endregion

        #region InqEBSParamTypeForHYSYSEO
        /// <summary>
        /// Type of a parameter: 0 not defined, 2 text, 3 number.
        /// </summary>
        public static string InqEBSParamTypeForHYSYSEO(CxsCase xCxsCase, string sBlockName, string sVarName, ref short iResult)
        {
            iResult = SimCall.PARAM_TYPE_UNDEFINED;
            return SimCall.Run(nameof(HYSYSEOUtils), ref iResult, (ref short iType) =>
            {
                object oVal = GetParam(xCxsCase, sBlockName, sVarName);
                iType = oVal == null ? SimCall.PARAM_TYPE_UNDEFINED : oVal is string ? SimCall.PARAM_TYPE_STRING : SimCall.PARAM_TYPE_REAL;
                return "";
            });
        }
        #endregion
    }
}
