/*
 * Pushes ramped implementation values from a model's ramp collection out to output tags, and
 * writes two tab-delimited text reports about them. ImpPutOI and ImpPut share one pattern: for
 * each RampVar they convert a value into the tag's units and store it in the tag's value object.
 * They then record the tag ID in the model's HsRampActualOutputTID and mark it for writing, and
 * finally evaluate all formulas, flag dependent formula outputs and send the write list with
 * PutCIMIOList. Both clear the model's two actual-output sets on exit so the next call starts
 * empty, and both throw when an error message is still set at the end. ImpPrtNew and MoveRpt only
 * read the ramp data, write a report file and log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Properties = AOLLocalization.Properties;
using APSERVERDLLLib;
using AOLUtils;
using AspenTech.AO.DUtils;


namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Writes up to three tags per RampVar. The ImplFlag tag gets RampFlagVal unconverted, the
        /// ImplMove tag gets RampMoveValue only when RampMoveQual is 0, and the ImplTarget tag gets
        /// RampTargetVal only when RampTargetQual is 0; the last two go through unit conversion.
        /// ostat ends as 0 on success, -1 for a failed move conversion, -2 for a failed target
        /// conversion or formula step, or ±4 from the write list. Errors logged here leave ostat as
        /// the only signal; other errors are thrown.
        /// </summary>
        public static void ImpPutOI(IEngModel xModel, out Int32 ostat)
        {
            String v_smsg = "";
            // Assigned before the try so the out parameter has a value on every path, including
            // the goto and catch paths.
            ostat = 0;
            try
            {
                // Out value of PutCIMIOList; only its sign is used, to set ostat.
                Int32 vRL_Failed = 0;
                // Status written into every value object this method updates.
                Int16 v_QLcl = 0;

                AOLVar xVar; TagInEng xITag; Int32 xTID;
                ValueObject xVO; float xValue, xdback;
                foreach (RampVar xRmpVar in xModel.RmpCol)
                {
                    // Each ramp entry is matched to its variable by the string form of VarID; the
                    // variable supplies the tag IDs used below.
                    xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                    // Only a positive ImplFlag tag ID is written, and the flag value is stored as
                    // is, without unit conversion.
                    xTID = xVar.ImplFlag; if (xTID > 0)
                    {
                        // Only the value object under key "0" of the tag is updated.
                        xITag = m_dicTIDTagInEng[xTID.ToString()]; xVO = xITag.ValueObjects["0"];
                        xVO.Status = v_QLcl; ; xVO.Value = xRmpVar.RampFlagVal;

                        // Recording the tag here lets IdentifyDependentFormulaTIDs find the
                        // formulas that read it once all values are set.
                        AddTIDToHashSet(xModel.HsRampActualOutputTID, xTID);

                        // apo_lstwfl runs while holding Lstio.monitorSyncObject; Pulse sits in the
                        // finally, still inside the lock as Monitor.Pulse requires, so a thread
                        // waiting on that object is woken even if the call throws.
                        lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(xTID, 1); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }

                        // A nonempty message jumps to Go_Err with the text kept, so it is thrown
                        // there while ostat keeps its current value.
                        v_smsg = SetWriteOutFlag(m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, xITag.DataSource, xITag.Name, xITag.UseDSForOnline, true);
                        if (v_smsg != "") { goto Go_Err; }
                    }

                    // A move with nonzero RampMoveQual is skipped, but the target below is still
                    // considered for the same variable.
                    xTID = xVar.ImplMove; if (xTID > 0 && xRmpVar.RampMoveQual == 0)
                    {
                        xITag = m_dicTIDTagInEng[xTID.ToString()]; xVO = xITag.ValueObjects["0"];
                        xValue = xRmpVar.RampMoveValue;
                        // UnitConversion returns an error text and puts the converted value in
                        // xdback; an empty string means success.
                        v_smsg = (m_TheStaticProjInfo.theUnitsGroup).UnitConversion(xVar, xITag, xValue, out xdback);
                        if (v_smsg != "")
                        {
                            ostat = -1;
                            // The message is logged and then cleared, so Go_Err does not throw and
                            // the caller sees only ostat -1.
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); v_smsg = "";
                            goto Go_Err;
                        }

                        xVO.Status = v_QLcl; xVO.Value = xdback;

                        AddTIDToHashSet(xModel.HsRampActualOutputTID, xTID);

                        lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(xTID, 1); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }

                        v_smsg = SetWriteOutFlag(m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, xITag.DataSource, xITag.Name, xITag.UseDSForOnline, true);
                        if (v_smsg != "") { goto Go_Err; }
                    }

                    xTID = xVar.ImplTarget; if (xTID > 0)
                    {
                        // The target block is the last in the loop body, so continue here only
                        // skips this target write and moves on to the next RampVar.
                        if (xRmpVar.RampTargetQual != 0) { continue; }

                        xITag = m_dicTIDTagInEng[xTID.ToString()]; xVO = xITag.ValueObjects["0"];
                        xValue = xRmpVar.RampTargetVal;
                        v_smsg = (m_TheStaticProjInfo.theUnitsGroup).UnitConversion(xVar, xITag, xValue, out xdback);
                        if (v_smsg != "")
                        {
                            ostat = -2;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); v_smsg = "";
                            goto Go_Err;
                        }

                        xVO.Status = v_QLcl; xVO.Value = xdback;

                        AddTIDToHashSet(xModel.HsRampActualOutputTID, xTID);

                        lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(xTID, 1); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }

                        v_smsg = SetWriteOutFlag(m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, xITag.DataSource, xITag.Name, xITag.UseDSForOnline, true);
                        if (v_smsg != "") { goto Go_Err; }
                    }
                }

                // Formulas are evaluated only after every ramp value is stored, so the dependent
                // search below runs against the new inputs.
                FormulaUtils.CheckAOLExcel();
                AppContentBase.EvaluateAllFormula("0", m_fnEngine);

                // Fills HsRampActualFormulaOutputTID with the formula output tags that depend on
                // the tags recorded above.
                v_smsg = IdentifyDependentFormulaTIDs(xModel.HsRampActualOutputTID, xModel.HsRampActualFormulaOutputTID);
                if (v_smsg != "") { MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); ostat = -2; v_smsg = ""; goto Go_Err; }

                // Formula outputs that are also in HsRampOutputTID are left out; only the others
                // are flagged for writing.
                foreach (Int32 xKeyTID in xModel.HsRampActualFormulaOutputTID)
                {
                    if (xModel.HsRampOutputTID.Contains(xKeyTID))
                    { continue; }
                    v_smsg = SetWriteFlagForOutputTag(xKeyTID, m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR);
                    if (v_smsg != "") { MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); ostat = -2; v_smsg = ""; goto Go_Err; }
                }

                // Sends the flagged write list; vRL_Failed carries its failure result.
                v_smsg = PutCIMIOList(4, m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, "ImpPutOI: " + Properties.Resources.ErrorWritingOutputListReturnedCode, Properties.Resources.ThereWasErrorResolvingOutputList, m_IMPLWR_RL_Failed, out vRL_Failed);
                if (v_smsg != "" || vRL_Failed != 0)
                {
                    // Integer division yields the sign: vRL_Failed -3 gives 3 / -3 = -1, so ostat
                    // is -4, while 5 gives 4. A nonempty v_smsg is still thrown at Go_Err.
                    if (vRL_Failed != 0)
                    { ostat = 4 * (Math.Abs(vRL_Failed) / vRL_Failed); }
                }
            }
            catch (Exception ex)
            { v_smsg = ex.Message + "\r\n" + ex.StackTrace; }

        // Reached by goto, by normal completion or after the catch. Both sets are cleared each
        // time so the next call starts empty, and any exception from Clear is ignored.
        Go_Err:;
            try
            {
                (xModel.HsRampActualOutputTID).Clear();
                (xModel.HsRampActualFormulaOutputTID).Clear();
            }
            catch (Exception) { }

            // The routine's type and signature are appended so the thrown text shows where it came
            // from.
            if (v_smsg.Length > 0)
            { v_smsg = v_smsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString(); throw new Exception(v_smsg); }
        }//T:ImpPutOI

        /// <summary>
        /// Writes each moving RampVar to one tag chosen by RampType: 1 the setpoint, 2 the high
        /// limit, 3 the low limit. Type 4 writes both limits over two passes of the outer loop. The
        /// first pass writes one limit and stores in NextWrt which one comes second, and the second
        /// pass writes only that one. Each pass ends with formula evaluation and a write-list send,
        /// so the first limit is sent before the second. ostat is -2 or -3 for logged failures, or
        /// ±2 from the write list.
        /// </summary>
        public static void ImpPut(IEngModel xModel, out Int32 ostat)
        {
            String v_smsg = "";
            Int32 vRL_Failed;
            Boolean vExtTarget; Int16 v_QLcl; Int16 vCurrentStage;

            float xvalue = 0; Int32 xTID = 0;
            ValueObject xVO; TagInEng xITag; float xdback;
            ostat = 0;
            try
            {
                vRL_Failed = 0; v_QLcl = 0;

                // Stage 1 is the first pass; vExtTarget turns true once any moving type-4 entry is
                // seen, and that triggers a second pass.
                vCurrentStage = 1; vExtTarget = false;
                while (true)
                {
                    foreach (RampVar xRmpVar in xModel.RmpCol) {
                    AOLVar xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                    // Entries with CurMoveFlag 0 are skipped in both stages.
                    if (xRmpVar.CurMoveFlag == 0) { continue; }
                    if (xRmpVar.RampType == 1)
                    {
                        // Types 1 to 3 are written only in stage 1; in stage 2 they are skipped so
                        // their tags are not written again.
                        if (vCurrentStage != 1)
                        { continue; }
                        xTID = xVar.SetPoint;
                        xvalue = xRmpVar.SPVal;
                    }
                    else if (xRmpVar.RampType == 2)
                    {
                        if (vCurrentStage != 1)
                        { continue; }
                        xTID = xVar.DMCHigh;
                        xvalue = xRmpVar.DMCHighVal;
                    }
                    else if (xRmpVar.RampType == 3)
                    {
                        if (vCurrentStage != 1)
                        { continue; }
                        xTID = xVar.DMCLow;
                        xvalue = xRmpVar.DMCLowVal;
                    }
                    else if (xRmpVar.RampType == 4)
                    {
                        vExtTarget = true;
                        if (vCurrentStage == 1)
                        {
                            // Stage 1 picks which limit to move first. Example: current high 10,
                            // current low 5, new low 12, new high 15. Since 12 >= 10, the high is
                            // written now as 15 and NextWrt -1 leaves the low of 12 for stage 2,
                            // so the new low is sent only after the high has risen.
                            if (xRmpVar.DMCLowVal >= xRmpVar.CurDMCHighVal)
                            {
                                xTID = xVar.DMCHigh;
                                xvalue = xRmpVar.DMCHighVal;
                                xRmpVar.CurDMCHighVal = xRmpVar.DMCHighVal; xRmpVar.NextWrt = -1;
                            }
                            else if (xRmpVar.DMCHighVal <= xRmpVar.CurDMCLowVal)
                            {
                                // Opposite case, for example a new high of 3 with a current low of
                                // 5: the low is written first and NextWrt 1 makes stage 2 write
                                // the high.
                                xTID = xVar.DMCLow;
                                xvalue = xRmpVar.DMCLowVal;
                                xRmpVar.CurDMCLowVal = xRmpVar.DMCLowVal; xRmpVar.NextWrt = 1;
                            }
                            else
                            {
                                // When the new range overlaps the current one, the high goes
                                // first, as in the first case.
                                xTID = xVar.DMCHigh;
                                xvalue = xRmpVar.DMCHighVal;
                                xRmpVar.CurDMCHighVal = xRmpVar.DMCHighVal; xRmpVar.NextWrt = -1;
                            }
                        }
                        else
                        {
                            // Stage 2 writes the limit not written in stage 1: NextWrt 1 means the
                            // low went first, so the high follows; any other value writes the low.
                            if (xRmpVar.NextWrt == 1)
                            {
                                xTID = xVar.DMCHigh;
                                xvalue = xRmpVar.DMCHighVal;
                                // CurDMCHighVal and CurDMCLowVal keep the last written limits,
                                // which the next stage-1 comparison reads.
                                xRmpVar.CurDMCHighVal = xRmpVar.DMCHighVal;
                            }
                            else
                            {
                                xTID = xVar.DMCLow;
                                xvalue = xRmpVar.DMCLowVal;
                                xRmpVar.CurDMCLowVal = xRmpVar.DMCLowVal;
                            }
                        }
                    }

                    // The status is set before the conversion; on a failed conversion the value
                    // object keeps its old value.
                    xITag = m_dicTIDTagInEng[xTID.ToString()]; xVO = xITag.ValueObjects["0"];
                    xVO.Status = v_QLcl;
                    v_smsg = (m_TheStaticProjInfo.theUnitsGroup).UnitConversion(xVar, xITag, xvalue, out xdback);
                    if (v_smsg != "")
                    {
                        // Logged and cleared so the caller sees ostat -2 and no exception.
                        ostat = -2;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); v_smsg = "";
                        goto Go_Err;
                    }
                    xVO.Value = xdback;

                    // The sets are cleared only at Go_Err, so in stage 2 they still hold stage-1
                    // tags, and those tags' dependent formula outputs are flagged again.
                    AddTIDToHashSet(xModel.HsRampActualOutputTID, xTID);

                    lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(xTID, 1); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }

                    v_smsg = SetWriteOutFlag(m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, xITag.DataSource, xITag.Name, xITag.UseDSForOnline, true);
                    if (v_smsg != "") { goto Go_Err; }

                    // With ExtTargetType 0, RT1Val and RT2Val are written to the UT1ID and UT2ID
                    // tags through SetTagValueForEO; otherwise ETFlagVal goes to the variable's
                    // DMCPUpdateFlag tag when that ID is positive.
                    if (xModel.ExtTargetType == 0)
                    {
                        // Both IDs must be positive; this continue only skips the two writes, as
                        // they end the loop body.
                        if ((xRmpVar.UT1ID <= 0) || (xRmpVar.UT2ID <= 0))
                        { continue; }

                        // A nonzero vRL_Failed stops the method after logging the variable's
                        // display name: -2 for the first write, -3 for the second.
                        SetTagValueForEO(xModel, xRmpVar.UT1ID, xRmpVar.RT1Val, v_QLcl, out vRL_Failed);
                        if ((vRL_Failed != 0) || (v_QLcl != 0))
                        {
                            ostat = -2;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Properties.Resources.ERRORSendingLoopUpdateTimeStamp1For, xVar.DisplayName), true);
                            goto Go_Err;
                        }

                        SetTagValueForEO(xModel, xRmpVar.UT2ID, xRmpVar.RT2Val, v_QLcl, out vRL_Failed);
                        if ((vRL_Failed != 0) || (v_QLcl != 0))
                        {
                            ostat = -3;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Properties.Resources.ERRORSendingLoopUpdateTimeStamp2For, xVar.DisplayName), true);
                            goto Go_Err;
                        }
                    }
                    else
                    {
                        if (xVar.DMCPUpdateFlag > 0)
                        {
                            SetTagValueForEO(xModel, xVar.DMCPUpdateFlag, xRmpVar.ETFlagVal, v_QLcl, out vRL_Failed);
                            if ((vRL_Failed != 0) || (v_QLcl != 0))
                            {
                                ostat = -2;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Properties.Resources.ERRORSendingLoopUpdateTimeStamp1For, xVar.DisplayName), true);
                                goto Go_Err;
                            }
                        }
                    }
                    }

                    // Runs once per stage, after every entry of that stage has been stored.
                    FormulaUtils.CheckAOLExcel();
                    AppContentBase.EvaluateAllFormula("0", m_fnEngine);

                    v_smsg = IdentifyDependentFormulaTIDs(xModel.HsRampActualOutputTID, xModel.HsRampActualFormulaOutputTID);
                    if (v_smsg != "") { MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); ostat = -2; v_smsg = ""; goto Go_Err; }

                    foreach (Int32 xKeyTID in xModel.HsRampActualFormulaOutputTID)
                    {
                        if (xModel.HsRampOutputTID.Contains(xKeyTID))
                        { continue; }
                        v_smsg = SetWriteFlagForOutputTag(xKeyTID, m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR);
                        if (v_smsg != "") { MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); ostat = -2; v_smsg = ""; goto Go_Err; }
                    }

                    v_smsg = PutCIMIOList(4, m_IMPLWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLWR, "ImpPut: " + Properties.Resources.ErrorWritingOutputListReturnedCode, Properties.Resources.ThereWasErrorResolvingOutputList, m_IMPLWR_RL_Failed, out vRL_Failed);
                    if (v_smsg != "" || vRL_Failed != 0)
                    {
                        // Sign example: vRL_Failed -7 gives 7 / -7 = -1, so ostat is -2. Any
                        // message or failure here ends the method before a second stage.
                        if (vRL_Failed != 0)
                        { ostat = ostat = 2 * (Math.Abs(vRL_Failed) / vRL_Failed); }
                        goto Go_Err;
                    }

                    // Only a first stage that met a type-4 entry leads to another pass; after
                    // stage 2 the loop ends, so there are at most two passes.
                    if (!(vExtTarget && vCurrentStage == 1))
                    { break; }
                    ++vCurrentStage;
                }
            }
            catch (Exception ex)
            { v_smsg = ex.Message + "\r\n" + ex.StackTrace; }

        // Both sets are cleared here on every exit path, including after a failed stage 1.
        Go_Err:;
            try
            {
                (xModel.HsRampActualOutputTID).Clear();
                (xModel.HsRampActualFormulaOutputTID).Clear();
            }
            catch (Exception) { }

            if (v_smsg.Length > 0)
            { v_smsg = v_smsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString(); throw new Exception(v_smsg); }
        }//T:ImpPut

        /// <summary>
        /// Writes apoImp.prt in the model folder as six tab-separated tables: ramp moves, bounds,
        /// setpoints, constrained points, non-ramped points and a summary including sImplReport.
        /// Values at or below -9999 print as UNDEF, as do bounds at or beyond ±1E+20. Errors are
        /// logged, not thrown, and ostat is only ever set to 0.
        /// </summary>
        public static void ImpPrtNew(IEngModel xModel, String sImplReport, out Int32 ostat)
        {
            String v_smsg = "";
            Int32 v_noofbounded, v_noofLmt;
            Int32 v_noofNonRmp;
            RampVar xRmpVar; AOLVar xVar; String v_sdir; float v_diff, v_eng, v_sp;
            List<String> v_LstStr = null;
            List<String> v_LstStr1 = null;

            // One joined string per table, six in all.
            String[] v_strs = new String[6];

            ostat = 0;
            try
            {
                // The existing report is backed up before being overwritten; a backup error skips
                // the report and is logged.
                String v_SBackupFn = Path.Combine(xModel.OnDirModelFolder, "apoImp.prt"); v_smsg = BackupAFile(v_SBackupFn);
                if (v_smsg != "")
                {
                    goto Go_Err;
                }

                // v_noofLmt counts entries with a nonzero MoveFlag; v_noofbounded counts those
                // among them that have bound text.
                v_noofbounded = 0;
                v_noofLmt = 0;

                v_LstStr1 = new List<String>();
                v_LstStr = new List<String>();
                v_LstStr1.Add(Properties.Resources.VariableName); v_LstStr1.Add(Properties.Resources.MoveType); v_LstStr1.Add(Properties.Resources.StartSource);
                v_LstStr1.Add(Properties.Resources.StartValue); v_LstStr1.Add(Properties.Resources.ImplTarget); v_LstStr1.Add(Properties.Resources.ImplMove); v_LstStr1.Add(Properties.Resources.IncrMove);

                // The first table carries its own "Table-" prefix; the rest get it from the final
                // join.
                v_LstStr.Add("Table-Ramp"); v_LstStr.Add(String.Join("\t", v_LstStr1));
                foreach (Object xObj in xModel.RmpCol)
                {
                    xRmpVar = (RampVar)xObj;
                    xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                    v_LstStr1.Clear(); v_LstStr1.Add(xVar.NameWORoot);
                    // Direction comes from MoveSign only when MoveFlag is set; otherwise it is
                    // None.
                    if (xRmpVar.MoveFlag != 0)
                    {
                        ++v_noofLmt;
                        if (!(xRmpVar.BNDTxt == ""))
                        { ++v_noofbounded; }

                        if (xRmpVar.MoveSign < 0)
                        { v_sdir = "Down"; }
                        else if (xRmpVar.MoveSign > 0)
                        { v_sdir = "Up"; }
                        else
                        { v_sdir = "Zero"; }
                    }
                    else
                    { v_sdir = "None"; }
                    v_LstStr1.Add(v_sdir);
                    v_LstStr1.Add(xRmpVar.MoveStart);

                    // v_diff only serves as a defined-value check: the move column shows
                    // RampMoveValue when both target and start are above -9999. Example: target 50
                    // and start 40 give a diff of 10, so the move value is printed; a start of
                    // -9999 prints UNDEF.
                    if ((xRmpVar.RampTargetVal > -9999) && (xRmpVar.StartPosVal > -9999))
                    { v_diff = xRmpVar.RampTargetVal - xRmpVar.StartPosVal; }
                    else
                    { v_diff = -9999F; }

                    if (xRmpVar.StartPosVal <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((xRmpVar.StartPosVal).ToString()); }
                    // A target with bound text is shown in brackets, otherwise with a leading
                    // space, so constrained targets can be told apart.
                    if (xRmpVar.RampTargetVal <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else if (xRmpVar.BNDTxt == "")
                    { v_LstStr1.Add(" " + (xRmpVar.RampTargetVal).ToString()); }
                    else
                    { v_LstStr1.Add("[" + (xRmpVar.RampTargetVal).ToString() + "]"); }
                    if (v_diff <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((xRmpVar.RampMoveValue).ToString()); }
                    if (xRmpVar.IncrMove <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((xRmpVar.IncrMove).ToString()); }

                    v_LstStr.Add(String.Join("\t", v_LstStr1));
                }

                v_strs[0] = String.Join("\r\n", v_LstStr);

                v_LstStr1.Clear(); v_LstStr1.Add(Properties.Resources.VariableName); v_LstStr1.Add(Properties.Resources.AspenPlusTarget);
                v_LstStr1.Add(Properties.Resources.AspenPlusMove); v_LstStr1.Add(Properties.Resources.UpperBound); v_LstStr1.Add(Properties.Resources.LowerBound); v_LstStr1.Add(Properties.Resources.StepBound);
                v_LstStr.Clear(); v_LstStr.Add(Properties.Resources.Bounds); v_LstStr.Add(String.Join("\t", v_LstStr1));
                foreach (Object xObj in xModel.RmpCol)
                {
                    xRmpVar = (RampVar)xObj;
                    xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                    v_LstStr1.Clear(); v_LstStr1.Add(xVar.NameWORoot);
                    v_LstStr1.Add(xRmpVar.RTOResultsVal.ToString(StringUtils.DigitalFormat)); v_LstStr1.Add(xRmpVar.RTOResultsMove.ToString(StringUtils.DigitalFormat));
                    // Upper and step bounds at or above 1E+20, and lower bounds at or below
                    // -1E+20, count as absent. An absent step bound with a positive StepBoundTID
                    // shows IGNORED rather than UNDEF.
                    if (xRmpVar.UpboundVal >= 1E+20)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add(xRmpVar.UpboundVal.ToString(StringUtils.DigitalFormat)); }
                    if (xRmpVar.LowboundVal <= -1E+20)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add(xRmpVar.LowboundVal.ToString(StringUtils.DigitalFormat)); }
                    if (xRmpVar.StepBoundVal >= 1E+20)
                    {
                        if (xRmpVar.StepBoundTID > 0)
                        { v_LstStr1.Add("IGNORED"); }
                        else
                        { v_LstStr1.Add("UNDEF"); }
                    }
                    else
                    { v_LstStr1.Add(xRmpVar.StepBoundVal.ToString(StringUtils.DigitalFormat)); }

                    v_LstStr.Add(String.Join("\t", v_LstStr1));
                }
                v_strs[1] = String.Join("\r\n", v_LstStr);

                v_LstStr1.Clear(); v_LstStr1.Add(Properties.Resources.VariableName); v_LstStr1.Add(Properties.Resources.OptimStatus);
                v_LstStr1.Add(Properties.Resources.ControlStatus); v_LstStr1.Add(Properties.Resources.SetPoint); v_LstStr1.Add(Properties.Resources.SetPointHigh); v_LstStr1.Add(Properties.Resources.SetPointLow);
                v_LstStr.Clear(); v_LstStr.Add(Properties.Resources.SetPoints); v_LstStr.Add(String.Join("\t", v_LstStr1));
                foreach (Object xObj in xModel.RmpCol)
                {
                    xRmpVar = (RampVar)xObj;
                    xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                    v_LstStr1.Clear(); v_LstStr1.Add(xVar.NameWORoot);
                    v_eng = xRmpVar.DMCHighVal; v_diff = xRmpVar.DMCLowVal; v_sp = xRmpVar.SPVal;
                    // Type 1 entries show only the setpoint; all others show only the high and low
                    // limits. The unused values are forced to -9999 so they print UNDEF, with
                    // v_diff reused here as the low limit.
                    if (xRmpVar.RampType == 1)
                    { ; v_diff = -9999F; v_eng = -9999F; }
                    else
                    { v_sp = -9999F; }

                    v_LstStr1.Add(xRmpVar.OptState.Trim()); v_LstStr1.Add(xRmpVar.CtrlState.Trim());
                    if (v_sp <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((v_sp).ToString(StringUtils.DigitalFormat)); }
                    if (v_eng <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((v_eng).ToString(StringUtils.DigitalFormat)); }
                    if (v_diff <= -9999)
                    { v_LstStr1.Add("UNDEF"); }
                    else
                    { v_LstStr1.Add((v_diff).ToString(StringUtils.DigitalFormat)); }

                    v_LstStr.Add(String.Join("\t", v_LstStr1));
                }
                v_strs[2] = String.Join("\r\n", v_LstStr);

                v_LstStr.Clear(); v_LstStr.Add(Properties.Resources.ConstrainedRampPoints);
                v_LstStr1.Clear(); v_LstStr1.Add(Properties.Resources.VariableName); v_LstStr1.Add(Properties.Resources.ConstraintCause);
                v_LstStr.Add(String.Join("\t", v_LstStr1));
                // Rows are listed only when at least one moving entry had bound text, and each row
                // needs both bound text and a nonzero MoveFlag.
                if (v_noofbounded > 0)
                {
                    foreach (Object xObj in xModel.RmpCol)
                    {
                        xRmpVar = (RampVar)xObj;
                        if (xRmpVar.BNDTxt == "" || xRmpVar.MoveFlag == 0)
                        { continue; }
                        xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                        v_LstStr1.Clear(); v_LstStr1.Add(xVar.NameWORoot); v_LstStr1.Add(xRmpVar.BNDTxt);
                        v_LstStr.Add(String.Join("\t", v_LstStr1));
                    }
                }
                v_strs[3] = String.Join("\r\n", v_LstStr);

                // Example: 8 entries with 5 moving gives 3 non-ramped points. Rows come from
                // entries with nonempty NRmpTxt, whether moving or not.
                v_noofNonRmp = (xModel.RmpCol).Count - v_noofLmt;

                v_LstStr.Clear(); v_LstStr.Add(Properties.Resources.NonRampedPoints);
                v_LstStr1.Clear(); v_LstStr1.Add(Properties.Resources.VariableName); v_LstStr1.Add(Properties.Resources.NonImplementationCause);
                v_LstStr.Add(String.Join("\t", v_LstStr1));
                if (v_noofNonRmp > 0)
                {
                    foreach (Object xObj in xModel.RmpCol)
                    {
                        xRmpVar = (RampVar)xObj;
                        if (xRmpVar.NRmpTxt == "")
                        { continue; }
                        xVar = m_dicVIDVar[xRmpVar.VarID.ToString()];

                        v_LstStr1.Clear(); v_LstStr1.Add(xVar.NameWORoot); v_LstStr1.Add(xRmpVar.NRmpTxt);
                        v_LstStr.Add(String.Join("\t", v_LstStr1));
                    }
                }
                v_strs[4] = String.Join("\r\n", v_LstStr);

                v_LstStr.Clear(); v_LstStr.Add(Properties.Resources.MiscellaneousInformation);
                v_LstStr.Add(Properties.Resources.TimeStamp + "\t" + AOLTime.AOLTimeStamp()); v_LstStr.Add(Properties.Resources.TotalConstrainedRampPoints + "\t" + (v_noofbounded).ToString());
                v_LstStr.Add(Properties.Resources.TotalNonRampedPoints + "\t" + (v_noofNonRmp).ToString()); v_LstStr.Add(Properties.Resources.ImplementationReport + "\t" + sImplReport);
                v_strs[5] = String.Join("\r\n", v_LstStr);

                // Joining with "\r\nTable-" puts each later table after a line break with a Table-
                // prefix.
                String v_sbuf = String.Join("\r\nTable-", v_strs);
                v_smsg = FileFolderUtils.PutFileContent(v_SBackupFn, v_sbuf);
            }
            catch (Exception ex)
            { v_smsg = ex.Message + "\r\n" + ex.StackTrace; }

        // Report errors are logged with the routine name but not thrown.
        Go_Err:;
            if (v_smsg.Length > 0)
            { v_smsg = v_smsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString(); MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); }
        }//T:ImpPrtNew

        /// <summary>
        /// Writes a move report for one case: case 2 phase 6 goes to move.rpt and case 3 phase 6 to
        /// fullmove.rpt; any other pair sets ostat -1 and logs. Each RampVar gives one row with OPT
        /// and CTL states, saved value, current value and their difference. Live DV status is read
        /// only for case 2; case 3 reports control ON, and optimisation ON wherever OptDV is
        /// positive. Errors are logged, not thrown.
        /// </summary>
        public static void MoveRpt(IEngModel xModel, Int16 iCase, Int16 iPhase, out Int32 ostat)
        {
            String v_smsg = "";
            Boolean v_opton, v_ctlon;
            // Seven columns; the array holds the header first and is then overwritten for each
            // row.
            String[] v_policyfs = new String[7];
            List<String> v_rptfs = null;
            String[] v_outrpt = new String[2];

            ostat = 0;
            try
            {
                AOLVar v_Var;

                String v_slagstamp;
                String v_fn;
                if ((iCase == 2) && (iPhase == 6))
                {
                    v_fn = Path.Combine(xModel.OnDirModelFolder, "move.rpt"); v_slagstamp = Properties.Resources.OptimizationCase;
                }
                else if ((iCase == 3) && (iPhase == 6))
                {
                    v_fn = Path.Combine(xModel.OnDirModelFolder, "fullmove.rpt"); v_slagstamp = Properties.Resources.FullOptimizationCaseSimulationOfAllLoopsOn;
                }
                else
                {
                    ostat = -1;
                    v_smsg = string.Format(Properties.Resources.InvalidPHASE, iPhase.ToString());
                    goto Go_Err;
                }

                String v_sbook = Properties.Resources.OptimizationSolutionMoveReport;

                v_rptfs = new List<String>();
                v_policyfs[0] = Properties.Resources.OptimizationTarget; v_policyfs[1] = "OPT"; v_policyfs[2] = "CTL";
                v_policyfs[3] = Properties.Resources.ParameterValue; v_policyfs[4] = Properties.Resources.OptimizeValue; v_policyfs[5] = Properties.Resources.RTOMove;
                v_policyfs[6] = Properties.Resources.Description;
                v_rptfs.Add(String.Join("\t", v_policyfs));

                TagInEng v_ITag;
                Int32 xTID;
                foreach (RampVar v_RmpVar in (xModel.RmpCol))
                {
                    v_Var = m_dicVIDVar[v_RmpVar.VarID.ToString()];
                    xTID = v_Var.RTOResultsValue;
                    // The tag is looked up before the DV check so the error can name it.
                    v_ITag = m_dicTIDTagInEng[xTID.ToString()];

                    // Every entry needs a positive CtrlDV1; the first one without it stops the
                    // report with ostat -6, and no file is written.
                    if (v_Var.CtrlDV1 <= 0)
                    {
                        ostat = -6;
                        v_smsg = Properties.Resources.NoControlDVDefinedForRampTag + "\r\n" + v_ITag.Name;
                        goto Go_Err;
                    }

                    // Control counts as ON unless a configured DV fails AOLCtrlStatus; in case 3
                    // no DV is read, so it stays ON.
                    v_ctlon = true;
                    if ((iCase == 2) && (iPhase == 6))
                    {
                        // One TagInfo is reused via ReInit for each of the up to three DVs read
                        // from m_DMaster.
                        ITagInfo _tagInfo = new TagInfo();
                        Int16 v_CtrlDVFlag; Int32 v_CtrlDV;

                        for (Int32 j = 1; j <= 3; j++)
                        {
                            if (j == 1)
                            {
                                v_CtrlDV = v_Var.CtrlDV1; v_CtrlDVFlag = v_Var.CtrlDV1Flag;
                            }
                            else if (j == 2)
                            {
                                v_CtrlDV = v_Var.CtrlDV2; v_CtrlDVFlag = v_Var.CtrlDV2Flag;
                            }
                            else
                            {
                                v_CtrlDV = v_Var.CtrlDV3; v_CtrlDVFlag = v_Var.CtrlDV3Flag;
                            }

                            // DV slots with an ID of 0 or less are ignored; any configured one
                            // that fails turns control OFF.
                            if (v_CtrlDV > 0)
                            {
                                _tagInfo.ReInit(v_CtrlDV.ToString());
                                m_DMaster.GetTagInfo(ref _tagInfo);

                                if (!AOLCtrlStatus(v_CtrlDVFlag, _tagInfo.FValue, _tagInfo.Qual))
                                { v_ctlon = false; }
                            }
                        }//for
                    }

                    v_opton = true;
                    // With no positive OptDV the column shows N/A; otherwise it shows ON unless
                    // case 2 finds the DV status off.
                    if ((v_Var.OptDV) > 0)
                    {
                        v_opton = true;

                        if ((iCase == 2) && (iPhase == 6))
                        {
                            ITagInfo _tagInfo = new TagInfo();
                            Int32 v_CtrlDV;

                            v_CtrlDV = v_Var.OptDV;
                            _tagInfo.ReInit(v_CtrlDV.ToString());
                            m_DMaster.GetTagInfo(ref _tagInfo);

                            if (!AOLCtrlStatus(v_Var.OptDVFlag, _tagInfo.FValue, _tagInfo.Qual))
                            { v_opton = false; }
                        }
                    }
                    else
                    { v_opton = false; }

                    // The move is the current value minus the saved value: 105.5 and 100 give 5.5.
                    double v_denergy = v_Var.Value - v_Var.ValueSave;
                    v_policyfs[0] = v_ITag.Name;
                    if (v_Var.OptDV <= 0)
                    { v_policyfs[1] = "N/A"; }
                    else if (v_opton)
                    { v_policyfs[1] = "ON"; }
                    else
                    { v_policyfs[1] = "OFF"; }
                    if (v_ctlon)
                    { v_policyfs[2] = "ON"; }
                    else
                    { v_policyfs[2] = "OFF"; }
                    v_policyfs[3] = (v_Var.ValueSave).ToString(StringUtils.DigitalFormat);
                    v_policyfs[4] = (v_Var.Value).ToString(StringUtils.DigitalFormat);
                    v_policyfs[5] = v_denergy.ToString(StringUtils.DigitalFormat); v_policyfs[6] = v_ITag.Description;

                    v_rptfs.Add(String.Join("\t", v_policyfs));
                }

                v_outrpt[0] = String.Join("\r\n", v_rptfs);
                v_rptfs.Clear();

                v_rptfs.Add(Properties.Resources.SolutionImplementationBookTitle + "\t" + v_sbook);
                v_rptfs.Add(Properties.Resources.Caption + "\t" + v_slagstamp);
                v_rptfs.Add("TimeStamp" + "\t" + AOLTime.AOLTimeStamp());
                v_outrpt[1] = String.Join("\r\n", v_rptfs);

                // The rows and the misc block are separated by a "Misc info:" line.
                String v_buf = String.Join("\r\nMisc info:\r\n", v_outrpt);
                v_smsg = FileFolderUtils.PutFileContent(v_fn, v_buf);
            }
            catch (Exception ex)
            { v_smsg = ex.Message + "\r\n" + ex.StackTrace; }

        // Failures here are logged with the routine name; ostat is returned as it was set above.
        Go_Err:;
            if (v_smsg.Length > 0)
            { v_smsg = v_smsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString(); MessageUtils.LogMessageToEngineLog(m_fnEngine, v_smsg, true); }

        }//T:MoveRpt

    }//PC:EngineDLLAppContent

}//Ns:AOLEngineDLL
