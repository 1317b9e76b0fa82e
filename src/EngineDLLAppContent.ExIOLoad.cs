/*
 * ExIOLoad moves plant data between the engine and the CIM-IO read and write lists for one case
 * and phase. In phase 3 it builds list 1 from the engine's tags, then resolves and reads it,
 * unless m_RWSup is 3, where case 1 calls UseProcVal instead. It then evaluates formulas, pulls
 * SSD information and copies good-quality readings into each tag's last-value fields. In phase 6,
 * and only when m_RWSup is 1, it evaluates formulas and adds formula-driven outputs to write list
 * 2. It then flags those outputs, resolves the list and puts it. Failures set a negative ostat;
 * any error text left in outerr at CleanUp is thrown as an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using AOLUtils;
using AOLLocalization.Properties;
using AOLServiceDLL;
using APSERVERDLLLib;
using APConnect;
using AspenTech.AspenCxs;
using SimulatorUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        public static void ExIOLoad(IEngModel xModel, short iCase, short iPhase, out int ostat)
        {
            string outerr = "";
            ostat = 0;
            try
            {
                // ostat is used to allow for different codes for debugging.
                // negative codes go with ERRORx type messages
                // positive codes go with nonfatal: indeterminate rrt, notcollm, limited w/ or w/o deriv, infeasible

                int iCount = 0;

                // Case 3 in phase 3 returns at once with ostat 0 and no exception.
                if (iCase == 3 && iPhase == 3)
                    // No need to get DOW data.  It already has been done for Cases 1 and 2
                    goto CleanUp;

                if (iPhase == 3)
                {
                    // A non-empty string from the readiness check stops the phase with ostat still
                    // 0, and CleanUp throws it.
                    outerr = CheckPDBackupReadinessForEXIORDEO(xModel, iCase, iPhase, out List<string> WM_NConnFailed, out iCount);
                    if (outerr != "") goto CleanUp;

                    // This resets read list 1. A non-zero count is mapped to -62 and stops the
                    // run, even when no error text came back.
                    outerr = StartCIMIOList(1, m_EXIORDEO_PDBackupStatus, Resources.ERRORResettingIOReadListReturnedCode,
                        ref m_EXIORDEO_SL_Failed, ref m_EXIORDEO_RL_Failed, out iCount);
                    if (iCount != 0) ostat = -62;
                    if (outerr != "" || iCount != 0) goto CleanUp;

                    // Every engine tag is visited in m_lstTIDOfTagInEng order, and its TagInEng
                    // object is looked up by TID.
                    foreach (string strTID in m_lstTIDOfTagInEng)
                    {
                        TagInEng xTag = m_dicTIDTagInEng[strTID];
                        bool addTag;

                        //do not read average or SS readings
                        if (xTag.AveragePeriod > 1 || xTag.SSTimeSpan > 0 || xTag.VarLinkType == 14 || xTag.VarLinkType == 15 || 
                            xTag.VarLinkType == 16 || xTag.TagType == TagTypeConst.Mode) 
                            addTag = false;
                        else
                            addTag = true;

                        //parameter name should be a numeric parameters for numeric tags ad string parameters for string tags
                        if (xTag.ParameterName != "")
                        {
                            string msg = "";
                            // A data-type mismatch is only logged. The tag keeps the addTag value
                            // decided above, and the InputBeforeCase filter in the else branch is
                            // not applied to it. Tags with an empty ParameterName skip both the
                            // type check and that filter.
                            if (xTag.ValueDataType != 4 && xTag.ParamDataType == 2)
                            {
                                msg = Resources.NumericTagConnectedToStringParameter;
                            }
                            else if (xTag.ValueDataType == (short)TagDataType.String && xTag.ParamDataType != 2)
                            {
                                msg = Resources.StringTagConnectedToNumericParameter;
                            }
                            else
                            {
                                // In phase 3, case 1 reads only tags flagged InputBeforeCase1 and
                                // case 2 only those flagged InputBeforeCase2. Any other case keeps
                                // every tag that passed the first filter.
                                if (iCase == 1 && iPhase == 3 && !xTag.InputBeforeCase1)
                                    addTag = false;
                                if (iCase == 2 && iPhase == 3 && !xTag.InputBeforeCase2)
                                    addTag = false;
                            }

                            if (msg != "")
                            {
                                msg += "\r\n" + Resources.TagName + "=" + xTag.Name;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, msg, true);
                            }
                        }

                        if (addTag)
                        {
                            // AddItemToCIMIOList writes ostat directly, so a per-item status can
                            // stand until ResolveCIMIOList overwrites it below.
                            outerr = AddItemToCIMIOList(1, xTag.TID, xTag.Name, m_EXIORDEO_PDBackupStatus, Resources.ErrorResettingIOReadListReturnedCodeArgs,
                                m_EXIORDEO_SL_Failed, ref m_EXIORDEO_RL_Failed, ref m_EXIORDEO_AI_Failed, out ostat);
                            if (outerr != "" || iCount != 0) goto CleanUp;
                        }
                    }

                    // Any non-zero resolve status becomes -64. The run stops only if error text
                    // was also returned, so a non-fatal resolve leaves -64 in ostat while the
                    // phase goes on.
                    outerr = ResolveCIMIOList(1, m_EXIORDEO_PDBackupStatus, Resources.ErrorResolvingIOReadListReturnedCode, Resources.NonfatalErrorResolvingIOReadListReturnedCode,
                        m_EXIORDEO_SL_Failed, ref m_EXIORDEO_RL_Failed, out ostat);
                    if (ostat != 0) ostat = -64;
                    if (outerr != "") goto CleanUp;
                }

                if (iPhase == 3)
                {
                    // With m_RWSup equal to 3, no CIM-IO read or formula evaluation happens here.
                    // Case 1 takes its values from UseProcVal, and other cases go straight on to
                    // the SSD step.
                    if (m_RWSup == 3)
                    {
                        if (iCase == 1)
                        {
                            outerr = UseProcVal();
                        }
                    }
                    else
                    {
                        // This reads list 1 into m_dicDSNameUTagNameUTagPDIOEXIORDEO. A non-zero
                        // count becomes -61. Either failure logs the formatted message, shows it
                        // on client panels when m_MessageLevel is at least 3, and stops.
                        outerr = GetCIMIOList(1, m_EXIORDEO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIORDEO,
                            Resources.ErrorGettingDataForReadListReturnedCode, Resources.NonfatalErrorGettingDataForReadListReturnedCode,
                            Resources.ThereWasErrorResolvingReadList, m_EXIORDEO_RL_Failed, out iCount);
                        if (outerr != "" || iCount != 0)
                        {
                            if (iCount != 0) ostat = -61;
                            string mssg23 = string.Format(Resources.ErrorGettingDataForReadListReturnedCode, iCount.ToString());
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, mssg23, true);
                            if (m_MessageLevel >= 3) MessageToClientPanels(mssg23);
                            goto CleanUp;
                        }

                        // This must be immediately after GetCIMIOList because evaluations of Excel formulas whose tags are
                        // obtained via TagEvaluation call GetTagDataFromModel1() which wil overwrite the most current
                        // PDI data.  In addition, since FormulaUtils.CheckAOLExcel() It must precede EvaluateAllFormula.
                        FormulaUtils.CheckAOLExcel();
                        EvaluateAllFormula("0", m_fnEngine);
                    }

                    // Unlike the phase 6 failures, an SSD error keeps its text in outerr. That
                    // text is logged, ostat becomes -71, and CleanUp throws it.
                    outerr = GetRTInfoFromSSD(false);
                    if (outerr != "")
                    {
                        ostat = -71;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORGettingDataForSSD + "\r\n" + outerr, true);
                        goto CleanUp;
                    }

                    //Store the latest PD readings as 'LastVal' or 'LastCharVal'
                    foreach (string strTID in m_lstTIDOfTagInEng)
                    {
                        TagInEng xTag = m_dicTIDTagInEng[strTID];
                        // Only readings whose quality GoodQual rates as 1 refresh LastVal or
                        // LastCharVal and set LastAvailable. Tags with other qualities keep their
                        // previous last values.
                        if (QualUtils.GoodQual(xTag.ValQual) == 1)
                        {
                            if (xTag.ValueDataType == (short)TagDataType.String)
                                xTag.LastCharVal = xTag.CharVal;
                            else
                                xTag.LastVal = xTag.Value;
        
                            xTag.LastAvailable = true;                    
                        }
                    }
                }
                else if (iPhase == 6)
                {
                    // Phase 6 writes nothing unless m_RWSup is 1. It returns with ostat 0 in that
                    // case.
                    if (m_RWSup != 1)
                        goto CleanUp;

                    // Formulas are evaluated before the dependent outputs are found and written,
                    // so the written values come from this evaluation.
                    FormulaUtils.CheckAOLExcel();
                    EvaluateAllFormula("0", m_fnEngine);

                    // Cases 1 and 2 each use their own output sets. Any other case number falls to
                    // the full-case sets.
                    if (iCase == 1)
                    {
                        // Each failure in this case block is logged, given its own ostat code and
                        // then cleared from outerr. The caller sees only the code, with no
                        // exception.
                        outerr = IdentifyDependentFormulaTIDs(xModel.HsCase1OutputTID, xModel.HsCase1FormulaOutputTID);
                        if (outerr != "")
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                            ostat = -681;
                            outerr = "";
                            goto CleanUp;
                        }

                        // Only formula outputs that are not already direct case outputs are added.
                        // For example, outputs {5, 7} with formula outputs {7, 9} add and flag
                        // only 9.
                        foreach (int intListIndex in xModel.HsCase1FormulaOutputTID)
                        {
                            if (!xModel.HsCase1OutputTID.Contains(intListIndex))
                            {
                                // A non-empty error gives -682. A non-zero count with no error
                                // text gives -683 and skips logging.
                                outerr = AddTagToEXIOWREOList(intListIndex, out iCount);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -682;
                                    outerr = "";
                                    goto CleanUp;
                                }
                                else if (iCount != 0)
                                {
                                    ostat = -683;
                                    goto CleanUp;
                                }
                            }
                        }

                        // The write flags are set in a second pass, after every qualifying tag has
                        // been added to the write list.
                        foreach (int intListIndex in xModel.HsCase1FormulaOutputTID)
                        {
                            if (!xModel.HsCase1OutputTID.Contains(intListIndex))
                            {
                                outerr = SetWriteFlagForOutputTag(intListIndex, m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -684;
                                    outerr = "";
                                    goto CleanUp;
                                }
                            }
                        }
                    }
                    else if (iCase == 2)
                    {
                        // Case 2 repeats the case 1 steps on HsCase2OutputTID and
                        // HsCase2FormulaOutputTID, with codes -685 to -687. A non-zero add count
                        // gives -68.
                        outerr = IdentifyDependentFormulaTIDs(xModel.HsCase2OutputTID, xModel.HsCase2FormulaOutputTID);
                        if (outerr != "")
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                            ostat = -685;
                            outerr = "";
                            goto CleanUp;
                        }

                        foreach (int intListIndex in xModel.HsCase2FormulaOutputTID)
                        {
                            if (!xModel.HsCase2OutputTID.Contains(intListIndex))
                            {
                                outerr = AddTagToEXIOWREOList(intListIndex, out iCount);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -686;
                                    outerr = "";
                                    goto CleanUp;
                                }
                                else if (iCount != 0)
                                {
                                    ostat = -68;
                                    goto CleanUp;
                                }
                            }
                        }

                        foreach (int intListIndex in xModel.HsCase2FormulaOutputTID)
                        {
                            if (!xModel.HsCase2OutputTID.Contains(intListIndex))
                            {
                                outerr = SetWriteFlagForOutputTag(intListIndex, m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -687;
                                    outerr = "";
                                    goto CleanUp;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The full case repeats the same steps on HsFullCaseOutputTID and
                        // HsFullCaseFormulaOutputTID, with codes -688 to -691.
                        outerr = IdentifyDependentFormulaTIDs(xModel.HsFullCaseOutputTID, xModel.HsFullCaseFormulaOutputTID);
                        if (outerr != "")
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                            ostat = -688;
                            outerr = "";
                            goto CleanUp;
                        }

                        foreach (int intListIndex in xModel.HsFullCaseFormulaOutputTID)
                        {
                            if (!xModel.HsFullCaseOutputTID.Contains(intListIndex))
                            {
                                outerr = AddTagToEXIOWREOList(intListIndex, out iCount);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -689;
                                    outerr = "";
                                    goto CleanUp;
                                }
                                else if (iCount != 0)
                                {
                                    ostat = -690;
                                    goto CleanUp;
                                }                               
                            }
                        }

                        foreach (int intListIndex in xModel.HsFullCaseFormulaOutputTID)
                        {
                            if (!xModel.HsFullCaseOutputTID.Contains(intListIndex))
                            {
                                outerr = SetWriteFlagForOutputTag(intListIndex, m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO);
                                if (outerr != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, outerr, true);
                                    ostat = -691;
                                    outerr = "";
                                    goto CleanUp;
                                }
                            }
                        }
                    }

                    // This resolves write list 2. A non-zero status becomes -68, the same code as
                    // a case 2 add failure, and the run stops only when error text is returned.
                    outerr = ResolveCIMIOList(2, m_EXIOWREO_PDBackupStatus, Resources.ErrorResolvingIOReadListReturnedCode,
                            Resources.NonfatalErrorResolvingIOReadListReturnedCode, m_EXIOWREO_SL_Failed, ref m_EXIOWREO_RL_Failed, out ostat);
                    if (ostat != 0) ostat = -68;
                    if (outerr != "") goto CleanUp;

                    // Putting the list sends the flagged values from
                    // m_dicDSNameUTagNameUTagPDIOEXIOWREO. A non-zero count becomes -69 and ends
                    // the phase.
                    outerr = PutCIMIOList(2, m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, Resources.ImpPutErrorPuttingDataForWriteListReturnedCode,
                        Resources.ThereWasErrorResolvingOutputList, m_EXIOWREO_RL_Failed, out iCount);
                    if (outerr != "" || iCount != 0)
                    {
                        if (iCount != 0) ostat = -69;
                        goto CleanUp;
                    }
                }
                else
                {
                    // Any phase other than 3 or 6 is logged and returns -6 without throwing,
                    // because outerr stays empty.
                    ostat = -6;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " ExIOLoad: " +
                        string.Format(Resources.ERRORInvalidPHASE, iPhase.ToString()), true);
                    goto CleanUp;
                }
            }
            catch (Exception ex)
            {
                // Any exception caught here becomes error text with its stack trace, and CleanUp
                // throws it again.
                outerr = ex.Message + "\r\n" + ex.StackTrace;
            }

CleanUp:
            if (outerr .Length > 0)
            {
                // The class name and method signature are appended, so the thrown message shows
                // where the error came from.
                outerr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(outerr);
            }
        }
    }
}
