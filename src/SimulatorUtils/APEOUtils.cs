using System;
using System.Globalization;
using System.IO;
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
        // SetVarAttr attribute code that sets the value of a variable.
        private const int SET_ESTIMATE = 5;

        #region ExecuteScriptCommandForAPEO
        /// <summary>
        /// Runs one script command ("set mode=opt", "reset scope", "save variables ... to \"f\"", ...)
        /// in the simulation.
        /// </summary>
        public static string ExecuteScriptCommandForAPEO(ASCSimulation xSimEng, string sCommand)
        {
            return SimCall.Run(nameof(APEOUtils), () =>
            {
                if (xSimEng == null)
                {
                    return "No simulation to run the command: " + sCommand;
                }
                // the simulation answers "" when the command ran, else the error text
                string sRet = ((dynamic)xSimEng).ExecuteScriptCommand(sCommand);
                return string.IsNullOrEmpty(sRet) ? "" : sCommand + "\r\n" + sRet;
            }, sCommand + "\r\n");
        }
        #endregion

        #region InvokeScriptSlvrForAPEO
        /// <summary>
        /// Has the simulation run a script file itself (a relative name is taken from the
        /// simulation's working directory, the model's online folder).
        /// </summary>
        public static string InvokeScriptSlvrForAPEO(ASCSimulation xSimEng, string sScriptFile)
        {
            string sProblem = string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, sScriptFile) + "\r\n";
            return SimCall.Run(nameof(APEOUtils), () =>
            {
                if (xSimEng == null)
                {
                    return "No simulation to run the script: " + sScriptFile;
                }
                string sRet = ((dynamic)xSimEng).InvokeScriptFile(sScriptFile.Trim());
                return string.IsNullOrEmpty(sRet) ? "" : sProblem + sRet;
            }, sProblem);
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
            int iFlag = 0;
            string sErrMsg = SimCall.Run(nameof(APEOUtils), () =>
            {
                string sPathName = Path.Combine(sDir, sScriptFile.Trim());
                if (!File.Exists(sPathName))
                {
                    return string.Format(AOLLocalization.Properties.Resources.InformationFileDoesNotExist, sPathName);
                }
                return SimCall.RunScriptWithFlag(() => SimCall.RunScriptLines(sPathName, sLine => ExecuteScriptCommandForAPEO(xSimEng, sLine)),
                    (sName, iValue) => SetEBSIntParamForAPEO(xAPServer, sName, iValue, sScriptFile),
                    (string sName, ref short iValue) => GetEBSIntParamForAPEO(xAPServer, sName, ref iValue),
                    (string sName, ref string sValue) => GetEBSStringParamForAPEO(xAPServer, sName, ref sValue, 0),
                    sMsgTextParamName, sMsgFlagParamName, sLogFilePathName, sScriptFile + ": ", ref iFlag);
            });
            iStatus = sErrMsg == "" ? iFlag : -1;
            SimLog.Log(sLogFilePathName, sErrMsg);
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
            iParamType = SimCall.PARAM_TYPE_UNDEFINED;
            return SimCall.Run(nameof(APEOUtils), ref iParamType, (ref short iType) =>
            {
                string sText = ParamText(xAPServer, sParamName);
                double d;
                iType = sText == "" ? SimCall.PARAM_TYPE_UNDEFINED : TryParseReal(sText, out d) ? SimCall.PARAM_TYPE_REAL : SimCall.PARAM_TYPE_STRING;
                return "";
            });
        }
        #endregion

        #region GetEBSRealParamForAPEO
        /// <summary>
        /// Reads a number parameter and its units (the parameter's UOM attribute, cut to
        /// iUnitsLength characters; "" when it has none).
        /// </summary>
        public static string GetEBSRealParamForAPEO(IAPServerRte xAPServer, string sParamName, ref double dValue, ref string sUnits, int iUnitsLength)
        {
            string sUOM = sUnits;
            string sErrMsg = SimCall.Run(nameof(APEOUtils), ref dValue, (ref double d) =>
            {
                string sText = ParamText(xAPServer, sParamName);
                if (!TryParseReal(sText, out d))
                {
                    return AOLLocalization.Properties.Resources.ErrorREADINGTypeRealParameterValue + ": " + sParamName + " = \"" + sText + "\"";
                }
                sUOM = SimCall.Cut(ParamText(xAPServer, sParamName + ".UOM").Trim(), iUnitsLength);
                return "";
            });
            sUnits = sUOM;
            return sErrMsg;
        }
        #endregion

        #region GetEBSIntParamForAPEO
        /// <summary>
        /// Reads an integer parameter; a fraction is dropped.
        /// </summary>
        public static string GetEBSIntParamForAPEO(IAPServerRte xAPServer, string sParamName, ref short iValue)
        {
            return SimCall.Run(nameof(APEOUtils), ref iValue, (ref short i) =>
            {
                string sText = ParamText(xAPServer, sParamName);
                double d;
                if (!TryParseReal(sText, out d))
                {
                    return AOLLocalization.Properties.Resources.ErrorREADINGTypeIntegerParameterValue + ": " + sParamName + " = \"" + sText + "\"";
                }
                i = Convert.ToInt16(Math.Truncate(d));
                return "";
            });
        }
        #endregion

        #region GetEBSStringParamForAPEO
        /// <summary>
        /// Reads a text parameter, cut to iMaxLength characters (0 = no limit).
        /// </summary>
        public static string GetEBSStringParamForAPEO(IAPServerRte xAPServer, string sParamName, ref string sValue, int iMaxLength)
        {
            return SimCall.Run(nameof(APEOUtils), ref sValue, (ref string s) =>
            {
                s = SimCall.Cut(ParamText(xAPServer, sParamName), iMaxLength);
                return "";
            });
        }
        #endregion

        #region SetEBSRealParamForAPEO
        /// <summary>
        /// Sets a number parameter. The value is taken in the model's units (sUnits is not
        /// converted). sComment (the tag) goes into the error text.
        /// </summary>
        public static string SetEBSRealParamForAPEO(IAPServerRte xAPServer, string sParamName, double dValue, string sUnits, string sComment)
        {
            return SimCall.Run(nameof(APEOUtils), () => SetNumber(xAPServer, sParamName, dValue, sComment));
        }
        #endregion

        #region SetEBSIntParamForAPEO
        /// <summary>
        /// Sets an integer parameter (CYCLE_CASE_NUMBER, the message flag, tag values).
        /// </summary>
        public static string SetEBSIntParamForAPEO(IAPServerRte xAPServer, string sParamName, short iValue, string sComment)
        {
            return SimCall.Run(nameof(APEOUtils), () => SetNumber(xAPServer, sParamName, iValue, sComment));
        }
        #endregion

        #region SetEBSStringParamForAPEO
        /// <summary>
        /// Sets a text parameter.
        /// </summary>
        public static string SetEBSStringParamForAPEO(IAPServerRte xAPServer, string sParamName, string sValue, string sComment)
        {
            return SimCall.Run(nameof(APEOUtils), () =>
            {
                int iRet = ((dynamic)xAPServer).SetParamStringValue(sParamName, sValue ?? "");
                return iRet == 0 ? "" : AOLLocalization.Properties.Resources.ErrorSettingParameterValue + ": " + sParamName + " (" + sComment + "), status " + iRet.ToString();
            });
        }
        #endregion
    }
}
