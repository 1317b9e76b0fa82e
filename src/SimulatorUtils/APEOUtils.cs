using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using APSERVERDLLLib;
using ASCClassLib380;

namespace SimulatorUtils
{
    /// <summary>
    /// Script commands, scripts and named parameters of the equation-oriented model of a
    /// sequential-modular simulator case: commands and solver-side scripts go to the simulation
    /// (ASCSimulation), parameters are read and written on the server (IAPServerRte).
    /// Routines return "" on success, else the error text.
    /// </summary>
    public static class APEOUtils
    {
        // Parameter type codes returned by InqEBSParamTypeForAPEO (the engine compares with them).
        private const short PARAM_TYPE_UNDEFINED = 0;
        private const short PARAM_TYPE_STRING = 2;
        private const short PARAM_TYPE_REAL = 3;

        // SetVarAttr attribute code that sets the value of a variable.
        private const int SET_ESTIMATE = 5;

        #region ExecuteScriptCommandForAPEO
        /// <summary>
        /// Runs one script command ("set mode=opt", "reset scope", "save variables ... to \"f\"", ...)
        /// in the simulation.
        /// </summary>
        public static string ExecuteScriptCommandForAPEO(ASCSimulation xSimEng, string sCommand)
        {
            string sErrMsg = "";
            try
            {
                if (xSimEng == null)
                {
                    sErrMsg = "No simulation to run the command: " + sCommand;
                    goto Cleanup;
                }
                // the simulation answers "" when the command ran, else the error text
                string sRet = ((dynamic)xSimEng).ExecuteScriptCommand(sCommand);
                if (!string.IsNullOrEmpty(sRet))
                {
                    sErrMsg = sCommand + "\r\n" + sRet;
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = sCommand + "\r\n" + ex1.Message + "\r\n" + ex1.StackTrace;
            }
        Cleanup:
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region InvokeScriptSlvrForAPEO
        /// <summary>
        /// Has the simulation run a script file itself (a relative name is taken from the
        /// simulation's working directory, the model's online folder).
        /// </summary>
        public static string InvokeScriptSlvrForAPEO(ASCSimulation xSimEng, string sScriptFile)
        {
            string sErrMsg = "";
            try
            {
                if (xSimEng == null)
                {
                    sErrMsg = "No simulation to run the script: " + sScriptFile;
                    goto Cleanup;
                }
                string sRet = ((dynamic)xSimEng).InvokeScriptFile(sScriptFile.Trim());
                if (!string.IsNullOrEmpty(sRet))
                {
                    sErrMsg = string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, sScriptFile) + "\r\n" + sRet;
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, sScriptFile) + "\r\n" + ex1.Message + "\r\n" + ex1.StackTrace;
            }
        Cleanup:
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region InvokeScriptDrvrForAPEO
        /// <summary>
        /// Runs a script file from the model folder command by command (one command a line, blank
        /// lines skipped). The message flag parameter is set to 0 first; when the script leaves it
        /// non-zero, its value becomes iStatus (1020 / -1021 suspend the run) and the message text
        /// parameter goes to the log. A missing file or a failing command gives iStatus -1 and a
        /// log line.
        /// </summary>
        public static void InvokeScriptDrvrForAPEO(IAPServerRte xAPServer, ASCSimulation xSimEng, string sDir, string sScriptFile,
            string sMsgTextParamName, string sMsgFlagParamName, string sLogFilePathName, ref int iStatus)
        {
            string sErrMsg = "";
            iStatus = 0;
            try
            {
                string sPathName = Path.Combine(sDir, sScriptFile.Trim());
                if (!File.Exists(sPathName))
                {
                    sErrMsg = string.Format(AOLLocalization.Properties.Resources.InformationFileDoesNotExist, sPathName);
                    goto Cleanup;
                }

                bool bHasFlag = !string.IsNullOrWhiteSpace(sMsgFlagParamName);
                if (bHasFlag)
                {
                    sErrMsg = SetEBSIntParamForAPEO(xAPServer, sMsgFlagParamName, 0, sScriptFile);
                    if (sErrMsg != "")
                    {
                        goto Cleanup;
                    }
                }

                foreach (string sLine in File.ReadAllLines(sPathName))
                {
                    if (sLine.Trim() == "")
                    {
                        continue;
                    }
                    sErrMsg = ExecuteScriptCommandForAPEO(xSimEng, sLine.Trim());
                    if (sErrMsg != "")
                    {
                        sErrMsg = string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, sPathName) + "\r\n" + sErrMsg;
                        goto Cleanup;
                    }
                }

                if (bHasFlag)
                {
                    short iFlag = 0;
                    sErrMsg = GetEBSIntParamForAPEO(xAPServer, sMsgFlagParamName, ref iFlag);
                    if (sErrMsg != "")
                    {
                        goto Cleanup;
                    }
                    if (iFlag != 0)
                    {
                        iStatus = iFlag;
                        if (!string.IsNullOrWhiteSpace(sMsgTextParamName))
                        {
                            string sText = "";
                            sErrMsg = GetEBSStringParamForAPEO(xAPServer, sMsgTextParamName, ref sText, 0);
                            if (sErrMsg != "")
                            {
                                goto Cleanup;
                            }
                            SimLog.Log(sLogFilePathName, sScriptFile + ": " + sMsgFlagParamName + " = " + iFlag.ToString() + " " + sText);
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
        Cleanup:
            if (sErrMsg.Length > 0)
            {
                iStatus = -1;
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                SimLog.Log(sLogFilePathName, sErrMsg);
            }
        }
        #endregion

        #region Parameter values
        /// <summary>
        /// The value of a parameter as the server gives it: its text, "" when it has none.
        /// </summary>
        private static string ParamText(IAPServerRte xAPServer, string sParamName)
        {
            string s = xAPServer.get_ParamStringValue(sParamName);
            return s ?? "";
        }

        private static bool TryParseReal(string sText, out double dValue)
        {
            return double.TryParse(sText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
        }

        private static string SetNumber(IAPServerRte xAPServer, string sParamName, double dValue, string sComment)
        {
            int iSearchType = 0;
            int iRet = xAPServer.SetVarAttr(sParamName, ref iSearchType, SET_ESTIMATE, dValue, "", 0);
            if (iRet != 0)
            {
                return AOLLocalization.Properties.Resources.ErrorSettingParameterValue + ": " + sParamName + " (" + sComment + "), status " + iRet.ToString();
            }
            return "";
        }
        #endregion

        #region InqEBSParamTypeForAPEO
        /// <summary>
        /// Type of a parameter: 0 not defined, 2 text, 3 number.
        /// </summary>
        public static string InqEBSParamTypeForAPEO(IAPServerRte xAPServer, string sParamName, ref short iParamType)
        {
            string sErrMsg = "";
            iParamType = PARAM_TYPE_UNDEFINED;
            try
            {
                string sText = ParamText(xAPServer, sParamName);
                double d;
                if (sText == "")
                {
                    iParamType = PARAM_TYPE_UNDEFINED;
                }
                else if (TryParseReal(sText, out d))
                {
                    iParamType = PARAM_TYPE_REAL;
                }
                else
                {
                    iParamType = PARAM_TYPE_STRING;
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region GetEBSRealParamForAPEO
        /// <summary>
        /// Reads a number parameter and its units (the parameter's UOM attribute, cut to
        /// iUnitsLength characters; "" when it has none).
        /// </summary>
        public static string GetEBSRealParamForAPEO(IAPServerRte xAPServer, string sParamName, ref double dValue, ref string sUnits, int iUnitsLength)
        {
            string sErrMsg = "";
            try
            {
                string sText = ParamText(xAPServer, sParamName);
                if (!TryParseReal(sText, out dValue))
                {
                    sErrMsg = AOLLocalization.Properties.Resources.ErrorREADINGTypeRealParameterValue + ": " + sParamName + " = \"" + sText + "\"";
                    goto Cleanup;
                }
                sUnits = ParamText(xAPServer, sParamName + ".UOM").Trim();
                if (iUnitsLength > 0 && sUnits.Length > iUnitsLength)
                {
                    sUnits = sUnits.Substring(0, iUnitsLength);
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
        Cleanup:
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region GetEBSIntParamForAPEO
        /// <summary>
        /// Reads an integer parameter; a fraction is dropped.
        /// </summary>
        public static string GetEBSIntParamForAPEO(IAPServerRte xAPServer, string sParamName, ref short iValue)
        {
            string sErrMsg = "";
            try
            {
                string sText = ParamText(xAPServer, sParamName);
                double d;
                if (!TryParseReal(sText, out d))
                {
                    sErrMsg = AOLLocalization.Properties.Resources.ErrorREADINGTypeIntegerParameterValue + ": " + sParamName + " = \"" + sText + "\"";
                    goto Cleanup;
                }
                iValue = Convert.ToInt16(Math.Truncate(d));
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
        Cleanup:
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region GetEBSStringParamForAPEO
        /// <summary>
        /// Reads a text parameter, cut to iMaxLength characters (0 = no limit).
        /// </summary>
        public static string GetEBSStringParamForAPEO(IAPServerRte xAPServer, string sParamName, ref string sValue, int iMaxLength)
        {
            string sErrMsg = "";
            try
            {
                sValue = ParamText(xAPServer, sParamName);
                if (iMaxLength > 0 && sValue.Length > iMaxLength)
                {
                    sValue = sValue.Substring(0, iMaxLength);
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region SetEBSRealParamForAPEO
        /// <summary>
        /// Sets a number parameter. The value is taken in the model's units (sUnits is not
        /// converted). sComment (the tag) goes into the error text.
        /// </summary>
        public static string SetEBSRealParamForAPEO(IAPServerRte xAPServer, string sParamName, double dValue, string sUnits, string sComment)
        {
            string sErrMsg = "";
            try
            {
                sErrMsg = SetNumber(xAPServer, sParamName, dValue, sComment);
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region SetEBSIntParamForAPEO
        /// <summary>
        /// Sets an integer parameter (CYCLE_CASE_NUMBER, the message flag, tag values).
        /// </summary>
        public static string SetEBSIntParamForAPEO(IAPServerRte xAPServer, string sParamName, short iValue, string sComment)
        {
            string sErrMsg = "";
            try
            {
                sErrMsg = SetNumber(xAPServer, sParamName, iValue, sComment);
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion

        #region SetEBSStringParamForAPEO
        /// <summary>
        /// Sets a text parameter.
        /// </summary>
        public static string SetEBSStringParamForAPEO(IAPServerRte xAPServer, string sParamName, string sValue, string sComment)
        {
            string sErrMsg = "";
            try
            {
                int iRet = ((dynamic)xAPServer).SetParamStringValue(sParamName, sValue ?? "");
                if (iRet != 0)
                {
                    sErrMsg = AOLLocalization.Properties.Resources.ErrorSettingParameterValue + ": " + sParamName + " (" + sComment + "), status " + iRet.ToString();
                }
            }
            catch (Exception ex1)
            {
                sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErrMsg;
        }
        #endregion
    }
}
