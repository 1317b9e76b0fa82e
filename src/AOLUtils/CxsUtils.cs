using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using AspenTech.AspenCxs;

namespace AOLUtils
{
    /// <summary>
    /// Driving a solver case: opening it, waiting for a run, checking convergence, script
    /// commands and reading/writing variables and their attributes.
    /// An equation-oriented (EO) subflowsheet S lives at the case path "UnitOps.S"; its variable V
    /// at "UnitOps.S.V", with attributes "UnitOps.S.V.UPPER", ".LOWER", ".STEP", ".SPEC",
    /// ".QUALITY", ".SHADOW", ".ACTIVEBOUND"; a block B's status (2 = included) at
    /// "UnitOps.S.B.STATUS". An object's "Converged" attribute (1 converged, 2 converged with
    /// warnings, 0 not), when the model has one, tells the convergence of its last solve.
    /// </summary>
    public static class CxsUtils
    {
        /// <summary>The outcome of a case's last run, as its Message event reported it.</summary>
        private class RunRecord
        {
            public bool Completed = false;
            public bool Failed = false;
            public string Text = "";
            public int Count = 0;
        }

        private static ConditionalWeakTable<Case, RunRecord> m_cwtRunRecord = new ConditionalWeakTable<Case, RunRecord>();

        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>Starts recording the outcome of the case's runs (once per case).</summary>
        internal static void TrackRuns(Case xCase)
        {
            RunRecord x;
            lock (m_cwtRunRecord)
            {
                if (m_cwtRunRecord.TryGetValue(xCase, out x))
                    return;
                x = new RunRecord();
                m_cwtRunRecord.Add(xCase, x);
            }
            xCase.Message += delegate (object sender, CxsMessageEventArgs e)
            {
                foreach (CxsMessage m in e.Messages)
                {
                    lock (x)
                    {
                        if (m.MessageType == CxsMessageType.CxsMessageTypeRunCompleted || m.MessageType == CxsMessageType.CxsMessageTypeOptimizerCompleted)
                        {
                            x.Completed = true;
                            x.Failed = false;
                            x.Text = "";
                            x.Count++;
                        }
                        else if (m.MessageType == CxsMessageType.CxsMessageTypeRunFailed)
                        {
                            x.Completed = true;
                            x.Failed = true;
                            x.Text = m.Text ?? "";
                            x.Count++;
                        }
                    }
                }
            };
        }

        private static RunRecord GetRunRecord(Case xCase)
        {
            RunRecord x;
            lock (m_cwtRunRecord)
            {
                if (xCase != null && m_cwtRunRecord.TryGetValue(xCase, out x))
                    return x;
            }
            return null;
        }

        /// <summary>Opens a model file in a solver case and records its runs. Returns "" on success.</summary>
        internal static string OpenCaseFile(Case xCase, string sModelFilePathName)
        {
            try
            {
                xCase.CaseFilePath = sModelFilePathName;
                xCase.OpenCase();
                TrackRuns(xCase);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>The case path of an EO subflowsheet.</summary>
        internal static string SubflowsheetPath(string sSubflowsheet)
        {
            return CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sSubflowsheet);
        }

        /// <summary>The case path of a model variable (see the class notes). Returns "" on success.</summary>
        private static string VariablePath(AOLVar xVar, out string sPath)
        {
            sPath = "";
            if (xVar.VariableType == VariableTypeEnum.AMSEO_MEAS)
            {
                string sEOName;
                string s = NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out sEOName);
                if (s != "")
                    return s;
                sPath = CxsPath.CombinePaths(SubflowsheetPath(xVar.HEOTopLevelSubflowsheetName), sEOName);
            }
            else
            {
                sPath = StringUtils.FromADOReadyString(xVar.Name);
            }
            return "";
        }

        /// <summary>An attribute of a variable as a number. Returns "" on success.</summary>
        private static string GetVarAttribute(IEngModel xModel, AOLVar xVar, string sAttribute, out double dValue)
        {
            dValue = 0d;
            try
            {
                if (xModel.CxsCase == null)
                    return "Model " + xModel.ModelName + " has no open case.";
                string sPath;
                string s = VariablePath(xVar, out sPath);
                if (s != "")
                    return s;
                object o = xModel.CxsCase.BatchGet(sPath, sAttribute, xVar.UnitsInModel);
                double? d = CxsConverter.ValueToDouble(o);
                if (d == null)
                    return "Variable " + sPath + " has no " + sAttribute + ".";
                dValue = d.Value;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static string WithRoutine(string s, MethodBase m)
        {
            return s == "" ? "" : s + Routine(m);
        }

        private static string GetAttribute(IEngModel xModel, AOLVar xVar, string sAttribute, ref double dValue, MethodBase m)
        {
            double d;
            string s = GetVarAttribute(xModel, xVar, sAttribute, out d);
            if (s == "")
                dValue = d;
            return WithRoutine(s, m);
        }

        /// <summary>The value of a model variable. Returns "" on success.</summary>
        public static string GetVariableValue(IEngModel xModel, AOLVar xVar, ref double dValue)
        {
            return GetAttribute(xModel, xVar, "value", ref dValue, MethodBase.GetCurrentMethod());
        }

        /// <summary>The value of a model variable. Returns "" on success.</summary>
        public static string GetVariableValue(IEngModel xModel, AOLVar xVar, ref float fValue)
        {
            double d = 0d;
            string s = GetVariableValue(xModel, xVar, ref d);
            if (s == "")
                fValue = (float)d;
            return s;
        }

        /// <summary>The upper bound of an EO variable. Returns "" on success.</summary>
        public static string GetHEOVarUpperBound(IEngModel xModel, AOLVar xVar, ref double dValue)
        {
            return GetAttribute(xModel, xVar, "UPPER", ref dValue, MethodBase.GetCurrentMethod());
        }

        /// <summary>The lower bound of an EO variable. Returns "" on success.</summary>
        public static string GetHEOVarLowerBound(IEngModel xModel, AOLVar xVar, ref double dValue)
        {
            return GetAttribute(xModel, xVar, "LOWER", ref dValue, MethodBase.GetCurrentMethod());
        }

        /// <summary>The step bound of an EO variable. Returns "" on success.</summary>
        public static string GetHEOVarStepBound(IEngModel xModel, AOLVar xVar, ref double dValue)
        {
            return GetAttribute(xModel, xVar, "STEP", ref dValue, MethodBase.GetCurrentMethod());
        }

        /// <summary>The shadow price of an EO variable. Returns "" on success.</summary>
        public static string GetHEOVarShadowPrice(IEngModel xModel, AOLVar xVar, ref double dValue)
        {
            return GetAttribute(xModel, xVar, "SHADOW", ref dValue, MethodBase.GetCurrentMethod());
        }

        /// <summary>The active bound (ASCActiveBound code) of an EO variable; 0 when it has none. Returns "" on success.</summary>
        public static string GetHEOVarActiveBound(IEngModel xModel, AOLVar xVar, ref int iActiveBound)
        {
            double d;
            string s = GetVarAttribute(xModel, xVar, "ACTIVEBOUND", out d);
            iActiveBound = s == "" ? (int)d : 0;
            return "";
        }

        /// <summary>
        /// The spec of an EO variable as its value (TypeUtils.GetAPEOSpecStringBySpecValue); the
        /// attribute may hold the number or the keyword. Returns "" on success.
        /// </summary>
        public static string GetHEOVarSpecType(IEngModel xModel, AOLVar xVar, ref short iSpec)
        {
            string sMsg = "";
            try
            {
                string sPath;
                sMsg = VariablePath(xVar, out sPath);
                if (sMsg == "")
                {
                    object o = xModel.CxsCase.BatchGet(sPath, "SPEC", "");
                    double? d = CxsConverter.ValueToDouble(o);
                    if (d != null)
                        iSpec = (short)d.Value;
                    else if (o is string && TypeUtils.GetAPEOSpecValueBySpecString((string)o) >= 0)
                        iSpec = TypeUtils.GetAPEOSpecValueBySpecString((string)o);
                    else
                        sMsg = "Variable " + sPath + " has no spec.";
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The quality of an EO variable (AOLConstants.msc_lng_DATA_QUAL_* codes; the attribute may
        /// hold the number or the keyword); good when the model gives none. Returns "" on success.
        /// </summary>
        public static string GetHEOVarQuality(IEngModel xModel, AOLVar xVar, ref short iQual)
        {
            string sMsg = "";
            try
            {
                string sPath;
                sMsg = VariablePath(xVar, out sPath);
                if (sMsg == "")
                {
                    object o = xModel.CxsCase.BatchGet(sPath, "QUALITY", "");
                    double? d = CxsConverter.ValueToDouble(o);
                    if (d != null)
                        iQual = (short)d.Value;
                    else if (o == null)
                        iQual = AOLConstants.msc_lng_DATA_QUAL_GOOD;
                    else
                    {
                        switch (o.ToString().Trim().ToUpperInvariant())
                        {
                            case "GOOD": iQual = AOLConstants.msc_lng_DATA_QUAL_GOOD; break;
                            case "WARNING": iQual = AOLConstants.msc_lng_DATA_QUAL_WARNING; break;
                            case "USERSET": iQual = AOLConstants.msc_lng_DATA_QUAL_USERSET; break;
                            default: iQual = AOLConstants.msc_lng_DATA_QUAL_BAD; break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The status of the block an EO variable belongs to (2 = included in the solve, the default
        /// when the model gives none). Returns "" on success.
        /// </summary>
        public static string GetBlockStatusForHEO(IEngModel xModel, AOLVar xVar, ref short iStatus)
        {
            string sMsg = "";
            try
            {
                string sPath;
                sMsg = VariablePath(xVar, out sPath);
                if (sMsg == "")
                {
                    int i = sPath.LastIndexOf('.');
                    string sBlockPath = i < 0 ? sPath : sPath.Substring(0, i);
                    double? d = CxsConverter.ValueToDouble(xModel.CxsCase.BatchGet(sBlockPath, "STATUS", ""));
                    iStatus = d == null ? (short)2 : (short)d.Value;
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>Writes a value to a model variable. Returns "" on success.</summary>
        public static string WriteValueViaCxs(IEngModel xModel, AOLVar xVar, double dValue)
        {
            string sMsg = "";
            try
            {
                string sPath;
                sMsg = VariablePath(xVar, out sPath);
                if (sMsg == "")
                {
                    CxsBatchRequestData x = new CxsBatchRequestData();
                    x.AddRequest(sPath, "value", xVar.UnitsInModel, dValue);
                    xModel.CxsCase.BatchSet(x);
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        private static string SetAttribute(Case xCase, string sPath, string sAttribute, string sUnits, object oValue)
        {
            CxsBatchRequestData x = new CxsBatchRequestData();
            x.AddRequest(sPath, sAttribute, sUnits, oValue);
            xCase.BatchSet(x);
            return "";
        }

        /// <summary>Sets the upper limit of a modeler variable (attribute Upper). Returns "" on success.</summary>
        public static string SetAMUpperLimit(Case xCase, string sVarName, string sUnits, double dValue)
        {
            try
            {
                return SetAttribute(xCase, sVarName, "Upper", sUnits, dValue);
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>Sets the lower limit of a modeler variable (attribute Lower). Returns "" on success.</summary>
        public static string SetAMLowerLimit(Case xCase, string sVarName, string sUnits, double dValue)
        {
            try
            {
                return SetAttribute(xCase, sVarName, "Lower", sUnits, dValue);
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Runs a script command in an EO subflowsheet. An assignment "name = value {units}" (or
        /// "set name=value") sets that path of the subflowsheet; a value that reads as a number is
        /// set as a number, anything else as text. Other commands are sent to the subflowsheet as
        /// script messages ("solve" solves it). Returns "" on success.
        /// </summary>
        public static string ExecuteScriptCommandForHEOSubflowsheet(Case xCase, string sSubflowsheet, string sCommand)
        {
            string sMsg = "";
            try
            {
                if (xCase == null)
                    return "No open case." + Routine(MethodBase.GetCurrentMethod());
                string sSubPath = SubflowsheetPath(sSubflowsheet);
                string sCmd = (sCommand ?? "").Trim();
                int iEq = sCmd.IndexOf('=');
                string sLhs = iEq > 0 ? sCmd.Substring(0, iEq).Trim() : "";
                if (sLhs.StartsWith("set ", StringComparison.OrdinalIgnoreCase))
                    sLhs = sLhs.Substring(4).Trim();
                if (iEq > 0 && sLhs.Length > 0 && sLhs.IndexOf(' ') < 0 && sLhs.IndexOf('"') < 0)
                {
                    string sRhs = sCmd.Substring(iEq + 1).Trim();
                    string sUnits = "";
                    int iBrace = sRhs.IndexOf('{');
                    if (iBrace >= 0)
                    {
                        int iEnd = sRhs.IndexOf('}', iBrace);
                        sUnits = (iEnd > iBrace ? sRhs.Substring(iBrace + 1, iEnd - iBrace - 1) : sRhs.Substring(iBrace + 1)).Trim();
                        sRhs = sRhs.Substring(0, iBrace).Trim();
                    }
                    double d;
                    object oValue = double.TryParse(sRhs, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : (object)sRhs.Trim('"');
                    SetAttribute(xCase, CxsPath.CombinePaths(sSubPath, sLhs), "value", sUnits, oValue);
                }
                else
                {
                    xCase.InvokeAction(sSubPath, "SendMessageFS", new object[] { "ExecuteScriptCXS " + sCmd });
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Waits until the case's solve is over: the run reported completion (bCompleted, set by
        /// the engine's message handler) and the case has been idle ("Holding") for
        /// iSecondsToConfirm seconds, or it has been idle for 15 s without any report. Gives up
        /// after iTimeOutMS (bInterrupted, bFailed set). Returns "" unless the case closed.
        /// </summary>
        public static string WaitForHYSYSToComplete(Case xCase, int iSecondsToConfirm, bool bDynamic, ref bool bFailed, ref bool bCompleted, int iTimeOutMS, out bool bInterrupted)
        {
            bInterrupted = false;
            string sMsg = "";
            try
            {
                Stopwatch swAll = Stopwatch.StartNew();
                Stopwatch swIdle = new Stopwatch();
                RunRecord xRec = GetRunRecord(xCase);
                while (true)
                {
                    string sStatus = xCase.Status ?? "";
                    if (string.Compare(sStatus, "Closed", true) == 0)
                    {
                        sMsg = "The case " + xCase.CaseFilePath + " closed while waiting for its solve.";
                        bFailed = true;
                        break;
                    }
                    if (string.Compare(sStatus, "Holding", true) == 0)
                    {
                        if (!swIdle.IsRunning)
                            swIdle.Start();
                        bool bReported = bCompleted || (xRec != null && xRec.Completed);
                        if (bReported && swIdle.Elapsed.TotalSeconds >= Math.Max(0, iSecondsToConfirm))
                            break;
                        if (swIdle.Elapsed.TotalSeconds >= 15d)
                            break;
                    }
                    else
                    {
                        swIdle.Reset();
                    }
                    if (swAll.ElapsedMilliseconds > iTimeOutMS)
                    {
                        bInterrupted = true;
                        bFailed = true;
                        break;
                    }
                    Thread.Sleep(100);
                }
                if (xRec != null && xRec.Completed)
                {
                    bCompleted = true;
                    if (xRec.Failed)
                        bFailed = true;
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The convergence of one object: the model's "Converged" attribute when it has one,
        /// else the outcome of the case's last run (converged when it did not fail).
        /// </summary>
        private static ConvergenceStatusEnum ObjectConvergence(Case xCase, string sPath, List<string> lstMsg)
        {
            double? d = CxsConverter.ValueToDouble(xCase.BatchGet(sPath, "Converged", ""));
            if (d != null)
            {
                if (d.Value == 1d)
                    return ConvergenceStatusEnum.CONVERGED;
                if (d.Value == 2d)
                {
                    lstMsg.Add(sPath + " converged with warnings.");
                    return ConvergenceStatusEnum.CONVERGED_WITH_SNAP_WARNINGS;
                }
                lstMsg.Add(sPath + " did not converge.");
                return ConvergenceStatusEnum.NOT_CONVERGED;
            }
            RunRecord xRec = GetRunRecord(xCase);
            if (xRec != null && xRec.Failed)
                return ConvergenceStatusEnum.NOT_CONVERGED;
            return ConvergenceStatusEnum.CONVERGED;
        }

        /// <summary>Worst of two convergence results.</summary>
        private static ConvergenceStatusEnum Worse(ConvergenceStatusEnum a, ConvergenceStatusEnum b)
        {
            return (int)a >= (int)b ? a : b;
        }

        /// <summary>
        /// Convergence of the process-simulator case: of each top-level EO subflowsheet (or of the
        /// flowsheet when it has none) and of each block in lstAIBlockPath. lstMsg takes the
        /// warnings and failures. Returns "" on success.
        /// </summary>
        public static string CheckHYSYSConvergence(Case xCase, bool bFlowsheetCalibrationRun, List<string> lstTopLevelSubflowsheet, List<string> lstAIBlockPath, out ConvergenceStatusEnum eStatus, out List<string> lstMsg)
        {
            eStatus = ConvergenceStatusEnum.NO_STATUS;
            lstMsg = new List<string>();
            string sMsg = "";
            try
            {
                ConvergenceStatusEnum e = ConvergenceStatusEnum.CONVERGED;
                if (lstTopLevelSubflowsheet == null || lstTopLevelSubflowsheet.Count == 0 || bFlowsheetCalibrationRun)
                    e = Worse(e, ObjectConvergence(xCase, "Top", lstMsg));
                else
                {
                    foreach (string s in lstTopLevelSubflowsheet)
                        e = Worse(e, ObjectConvergence(xCase, SubflowsheetPath(s), lstMsg));
                }
                if (lstAIBlockPath != null)
                {
                    foreach (string s in lstAIBlockPath)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                            e = Worse(e, ObjectConvergence(xCase, s.Trim(), lstMsg));
                    }
                }
                RunRecord xRec = GetRunRecord(xCase);
                if (xRec != null && xRec.Failed && xRec.Text != "")
                    lstMsg.Add(xRec.Text);
                eStatus = e;
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
            return WithRoutine(sMsg, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Convergence of a flowsheet-simulator case (ExecutionCompletedSuccessfully[WithWarning] or
        /// not) and of the blocks in lstAIBlockPath. Returns "" on success.
        /// </summary>
        public static string GetAPConvergenceStatus(Case xCase, List<string> lstAIBlockPath, out ConvergenceStatusEnum eStatus, out List<string> lstMsg)
        {
            return CheckHYSYSConvergence(xCase, true, null, lstAIBlockPath, out eStatus, out lstMsg);
        }

        /// <summary>
        /// Whether the flowsheet-simulator model's input is complete: the model's
        /// "Top.InputComplete" (0 = incomplete) when it has one, else complete. Returns "" on success.
        /// </summary>
        public static string GetAPSMInputCompletion(Case xCase, out APSMInputCompletionStatusEnum eCompletion)
        {
            eCompletion = APSMInputCompletionStatusEnum.Complete;
            try
            {
                // a case the engine opened itself is recorded from this check on, which comes
                // before its run, so that GetAPConvergenceStatus sees the run's outcome
                TrackRuns(xCase);
                double? d = CxsConverter.ValueToDouble(xCase.BatchGet("Top", "InputComplete", ""));
                if (d != null && d.Value == 0d)
                    eCompletion = APSMInputCompletionStatusEnum.Incomplete;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }
    }
}
