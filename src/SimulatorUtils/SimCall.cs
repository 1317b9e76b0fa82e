using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SimulatorUtils
{
    /// <summary>
    /// What the routines of APEOUtils and HYSYSEOUtils share: the error handling around a
    /// routine's body, the parameter type codes, cutting a text, running a script file line by
    /// line and the message flag around a script.
    /// </summary>
    internal static class SimCall
    {
        // Parameter type codes the InqEBSParamType routines give (the engine compares with them).
        public const short PARAM_TYPE_UNDEFINED = 0;
        public const short PARAM_TYPE_STRING = 2;
        public const short PARAM_TYPE_REAL = 3;

        public delegate string Body<T>(ref T value);

        public delegate string Get<T>(string sParamName, ref T value);

        /// <summary>
        /// Runs the body of routine sType.sRoutine and gives its error text ("" on success). A
        /// thrown exception gives sErrPrefix, its message and stack. An error text ends with
        /// "\r\nRoutine=" and the routine's name.
        /// </summary>
        public static string Run(string sType, Func<string> fBody, string sErrPrefix = "", [CallerMemberName] string sRoutine = "")
        {
            string sErrMsg;
            try
            {
                sErrMsg = fBody();
            }
            catch (Exception ex1)
            {
                sErrMsg = sErrPrefix + ex1.Message + "\r\n" + ex1.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + sType + "." + sRoutine;
            }
            return sErrMsg;
        }

        /// <summary>
        /// Run for a body that sets the routine's ref parameter value.
        /// </summary>
        public static string Run<T>(string sType, ref T value, Body<T> fBody, [CallerMemberName] string sRoutine = "")
        {
            T v = value;
            string sErrMsg = Run(sType, () => fBody(ref v), "", sRoutine);
            value = v;
            return sErrMsg;
        }

        public static string Cut(string s, int iMaxLength)
        {
            if (iMaxLength > 0 && s.Length > iMaxLength)
            {
                return s.Substring(0, iMaxLength);
            }
            return s;
        }

        /// <summary>
        /// Runs a script file command by command (one command a line, blank lines skipped;
        /// fCommand gives "" or the command's error text). A missing file or the first failing
        /// command is the error.
        /// </summary>
        public static string RunScriptLines(string sPathName, Func<string, string> fCommand)
        {
            if (!File.Exists(sPathName))
            {
                return string.Format(AOLLocalization.Properties.Resources.InformationFileDoesNotExist, sPathName);
            }
            foreach (string sLine in File.ReadAllLines(sPathName))
            {
                if (sLine.Trim() == "")
                {
                    continue;
                }
                string sErrMsg = fCommand(sLine.Trim());
                if (sErrMsg != "")
                {
                    return string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, sPathName) + "\r\n" + sErrMsg;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs a script (fRun) between setting its message flag parameter to 0 and reading it
        /// back (when sMsgFlagParamName is given). A non-zero flag becomes iFlag and, with the
        /// message text parameter, goes to the log after sLogPrefix. Gives the first error text.
        /// </summary>
        public static string RunScriptWithFlag(Func<string> fRun, Func<string, short, string> fSetInt, Get<short> fGetInt, Get<string> fGetString,
            string sMsgTextParamName, string sMsgFlagParamName, string sLogFilePathName, string sLogPrefix, ref int iFlag)
        {
            bool bHasFlag = !string.IsNullOrWhiteSpace(sMsgFlagParamName);
            string sErrMsg = bHasFlag ? fSetInt(sMsgFlagParamName, 0) : "";
            if (sErrMsg == "")
            {
                sErrMsg = fRun();
            }
            if (sErrMsg != "" || !bHasFlag)
            {
                return sErrMsg;
            }
            short iValue = 0;
            sErrMsg = fGetInt(sMsgFlagParamName, ref iValue);
            if (sErrMsg != "" || iValue == 0)
            {
                return sErrMsg;
            }
            iFlag = iValue;
            if (string.IsNullOrWhiteSpace(sMsgTextParamName))
            {
                return "";
            }
            string sText = "";
            sErrMsg = fGetString(sMsgTextParamName, ref sText);
            if (sErrMsg == "")
            {
                SimLog.Log(sLogFilePathName, sLogPrefix + sMsgFlagParamName + " = " + iValue.ToString() + " " + sText);
            }
            return sErrMsg;
        }
    }
}
