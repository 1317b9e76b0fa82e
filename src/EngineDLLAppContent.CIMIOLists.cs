/*
 * Prepares process-data backup for engine tag I/O and drives list calls through Lstio.apo_lstio.
 * Three readiness checks walk engine tags, model variables and ramp variables. They collect
 * eligible tags, grouped by upper-cased data source, into the static m_dicDSNameUTagNameUTagPDIO*
 * dictionaries, and set the matching m_*_PDBackupStatus to IsN, IsY or IsYButNotEnabled depending
 * on whether a can-backup flag was cleared. ReadCurrentValues takes such a dictionary, reads each
 * data source and copies values and qualities into the tags. StartCIMIOList, AddItemToCIMIOList
 * and ResolveCIMIOList share failure flags by ref, so a failed step makes later steps skip; a list
 * failure is survivable only when the status passed in is IsY.
 */
using APSERVERDLLLib;
using AspenTech.AO.DUtils;
using AspenTech.AspenCxs;
using AOLUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Properties = AOLLocalization.Properties;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Builds the EXIORDEO read dictionary for the given case and phase and sets
        /// m_EXIORDEO_PDBackupStatus. Tags are visited in m_lstTIDOfTagInEng order. Tags excluded
        /// by averaging, steady-state span, link types 14 to 16 or file tag types are never
        /// checked, so they cannot block backup. A checked tag that is not ready clears the flag
        /// and is skipped while the loop goes on, so every unready tag is reported. An error from
        /// adding a tag stops the method at once with the dictionary partly filled.
        /// </summary>
        public static string CheckPDBackupReadinessForEXIORDEO(IEngModel xModel, short iCase, short iPhase, out List<string> lstMessage, out int ostat)
        {
            string sErrorMessage = "";
            lstMessage = new List<string>();
            ostat = 0;
            try
            {
                // With m_DisableCimio non-zero no tag is examined: the status becomes IsN and an
                // empty string is returned.
                if (m_DisableCimio != 0)
                {
                    m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.IsN;
                    goto ES_Exit;
                }
                bool bCanBackupEXIORDEO = true;
                for (int kx = 0; kx < m_lstTIDOfTagInEng.Count; kx++)
                {
                    string sTID = m_lstTIDOfTagInEng[kx];
                    TagInEng xTag = m_dicTIDTagInEng[sTID];
                    bool bShouldCheck;
                    // Example: a tag with AveragePeriod 5, or with AveragePeriod 1 and SSTimeSpan
                    // 0 but TagType File, gets false; a tag with AveragePeriod 1, SSTimeSpan 0,
                    // VarLinkType 3 and a non-file type starts as true.
                    if (xTag.AveragePeriod > 1 || xTag.SSTimeSpan > 0 || xTag.VarLinkType == 14 || xTag.VarLinkType == 15 || xTag.VarLinkType == 16 || xTag.TagType == TagTypeConst.File || xTag.TagType == TagTypeConst.CondFile) bShouldCheck = false; else bShouldCheck = true;

                    // Only tags linked to a parameter get the type and case tests below; unlinked
                    // tags keep the flag from the line above.
                    if (xTag.ParameterName != "")
                    {
                        string sHeader = "";
                        if (xTag.ValueDataType != (short)TagDataType.CEChar && xTag.ParamDataType == ParamTypeConst.CEString) sHeader = Properties.Resources.NumericTagConnectedToStringParameter;
                        if (xTag.ValueDataType == (short)TagDataType.CEChar && xTag.ParamDataType != ParamTypeConst.CEString) sHeader = Properties.Resources.StringTagConnectedToNumericParameter;
                        // A type mismatch is logged and the case/phase exclusions are skipped, so
                        // a mismatched tag that passed the first test is still checked and
                        // collected.
                        if (sHeader != "")
                        {
                            sHeader = sHeader + "\r\n" + Properties.Resources.TagName + "=" + xTag.Name;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sHeader, true);
                        }
                        else
                        {
                            // Example: with iCase 1 and iPhase 3, a linked tag whose
                            // InputBeforeCase1 is false is left out; the same tag stays in for any
                            // other phase, and iCase 3 has no exclusion here.
                            if (iCase == 1 && iPhase == 3 && xTag.InputBeforeCase1 == false) bShouldCheck = false;
                            if (iCase == 2 && iPhase == 3 && xTag.InputBeforeCase2 == false) bShouldCheck = false;
                        }
                    }

                    if (bShouldCheck)
                    {
                        if (xTag.ReadyToBackup == false)
                        {
                            // The reason text is kept only at message level 3 or above, but the
                            // flag is cleared at any level, so the status can end as
                            // IsYButNotEnabled with an empty message list.
                            if (m_MessageLevel >= 3) lstMessage.Add(string.Format(Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, xTag.Name));
                            bCanBackupEXIORDEO = false;
                            continue;
                        }
                        // Upper-casing the data source gives one spelling for names that differ
                        // only in case; a non-empty result from the helper ends the method with
                        // that text.
                        sErrorMessage = ArrayUtils.AddTagNameToDicDSNameUTagNameList(xTag.DataSource.ToUpper(), xTag.Name, (TagDataType)((int)xTag.ValueDataType), m_dicDSNameUTagNameUTagPDIOEXIORDEO);
                        if (sErrorMessage != "") goto ES_Exit;
                    }
                }
                // Collected reasons go to the engine log as one CRLF-joined entry; the same list
                // is also handed back through lstMessage.
                if (lstMessage.Count > 0 && m_MessageLevel >= 3) MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Join("\r\n", lstMessage));

                if (bCanBackupEXIORDEO)
                    m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.IsY;
                else
                    m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.IsYButNotEnabled;
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Early exits and the catch block both land here; only error text gets the Routine= suffix
        // naming the declaring type and method signature.
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }

        /// <summary>
        /// Builds the EXIOWREO write dictionary for one model and sets m_EXIOWREO_PDBackupStatus.
        /// Variable and parameter-linked tags are added only in phase 6 with m_RWSup equal to 1.
        /// The case's formula output tags are added in every phase that reaches that step. Each
        /// addition goes through AddTagToEXIOWRList, which shares the can-backup flag and message
        /// list by ref.
        /// </summary>
        public static string CheckPDBackupReadinessForEXIOWREO(IEngModel xModel, short iCase, short iPhase, out List<string> lstMessage, out int ostat)
        {
            string sErrorMessage = "";
            lstMessage = new List<string>();
            ostat = 0;
            try
            {
                if (m_DisableCimio != 0)
                {
                    m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.IsN;
                    goto ES_Exit;
                }

                bool bCanBackupEXIOWREO = true;
                bool bAddVarTag = false;
                // In phase 6 with m_RWSup other than 1 the method returns an empty string at once,
                // adding nothing and leaving m_EXIOWREO_PDBackupStatus as it was.
                if (iPhase == 6)
                {
                    if (m_RWSup != 1) goto ES_Exit;
                    bAddVarTag = true;
                }
                else bAddVarTag = false;

                foreach (string sVID in m_lstVID)
                {
                    AOLVar xVar = m_dicVIDVar[sVID];
                    // Variables of other models are ignored; the six result tags of a matching
                    // variable are added in a fixed order and the first error stops the method.
                    if (xModel.ModelID != xVar.ModelID) continue;

                    if (bAddVarTag)
                    {
                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.TargetTag, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;

                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.FCaseOutTag, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;

                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.ActiveConstraint, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;

                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.ShadowPrice, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;

                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.RTOResultsValue, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;

                        sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xVar.RTOResultsMove, ref bCanBackupEXIOWREO, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                    }
                }
                for (int k= 0;k<m_lstTIDOfTagInEng.Count;k++)
                {
                    string sTID = m_lstTIDOfTagInEng[k];
                    TagInEng xTag = m_dicTIDTagInEng[sTID];
                    if (xTag.ParameterName == "") continue;
                    // Case 3 is tested with OutputAfterFullCase and other case numbers have no
                    // exclusion; outside phase 6 the bAddVarTag test drops every tag, so this loop
                    // only adds in phase 6.
                    if (iCase == 1 && iPhase == 6 && xTag.OutputAfterCase1 == false) continue;
                    if (iCase == 2 && iPhase == 6 && xTag.OutputAfterCase2 == false) continue;
                    if (iCase == 3 && iPhase == 6 && xTag.OutputAfterFullCase == false) continue;
                    if (bAddVarTag == false) continue;

                    sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, xTag.TID, ref bCanBackupEXIOWREO, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                }

                // IdentifyDependentFormulaTIDs gets the case's output TID set and its formula
                // output set. A failure is logged and turned into a non-zero ostat with an empty
                // return, so callers must read ostat, and the backup status is not updated on that
                // path.
                if (iCase == 1)
                {
                    sErrorMessage = IdentifyDependentFormulaTIDs(xModel.HsCase1OutputTID, xModel.HsCase1FormulaOutputTID);
                    if (sErrorMessage != "")
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMessage, true);
                        ostat = -681;
                        sErrorMessage = "";
                        goto ES_Exit;
                    }
                    // Only formula outputs not already in the output set are added: formula
                    // outputs {12, 40} with outputs {12} add just TID 40.
                    foreach (int iTID in xModel.HsCase1FormulaOutputTID)
                    {
                        if (xModel.HsCase1OutputTID.Contains(iTID) == false)
                        {
                            sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, iTID, ref bCanBackupEXIOWREO, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                }
                else if (iCase == 2)
                {
                    // Case 2 repeats the case 1 steps on the case 2 sets, with ostat -685 on
                    // failure.
                    sErrorMessage = IdentifyDependentFormulaTIDs(xModel.HsCase2OutputTID, xModel.HsCase2FormulaOutputTID);
                    if (sErrorMessage != "")
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMessage, true);
                        ostat = -685;
                        sErrorMessage = "";
                        goto ES_Exit;
                    }
                    foreach (int iTID in xModel.HsCase2FormulaOutputTID)
                    {
                        if (xModel.HsCase2OutputTID.Contains(iTID) == false)
                        {
                            sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, iTID, ref bCanBackupEXIOWREO, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                }
                else
                {
                    // Any iCase other than 1 or 2, including 3, uses the full-case sets, with
                    // ostat -688 on failure.
                    sErrorMessage = IdentifyDependentFormulaTIDs(xModel.HsFullCaseOutputTID, xModel.HsFullCaseFormulaOutputTID);
                    if (sErrorMessage != "")
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMessage, true);
                        ostat = -688;
                        sErrorMessage = "";
                        goto ES_Exit;
                    }
                    foreach (int iTID in xModel.HsFullCaseFormulaOutputTID)
                    {
                        if (xModel.HsFullCaseOutputTID.Contains(iTID) == false)
                        {
                            sErrorMessage = AddTagToEXIOWRList(m_dicDSNameUTagNameUTagPDIOEXIOWREO, iTID, ref bCanBackupEXIOWREO, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                }

                if (lstMessage.Count > 0 && m_MessageLevel >= 3) MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Join("\r\n", lstMessage));

                // The flag can only have been cleared inside AddTagToEXIOWRList; it is read here
                // only after every addition succeeded.
                if (bCanBackupEXIOWREO)
                    m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.IsY;
                else
                    m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.IsYButNotEnabled;

            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }

        /// <summary>
        /// Adds one tag, by TID, to m_dicDSNameUTagNameUTagPDIOIMPLRD. TIDs below 1 count as
        /// unassigned and return an empty string with nothing changed, which is why callers pass
        /// fields such as StartPos untested. A tag not ready for backup is reported at message
        /// level 3 or above, clears bCanBackupIMPLRD and is not added; the flag is never set back
        /// to true here.
        /// </summary>
        public static string AddTagToIMPLRDList(Int32 iTID, ref bool bCanBackupIMPLRD, ref List<string> lstMessage)
        {
            string sErrorMessage = "";
            try
            {
                if (iTID < 1) goto ES_Exit;
                // The TID becomes the string key of m_dicTIDTagInEng; any exception from this
                // lookup is caught below and returned as error text.
                string sTID = iTID.ToString(CultureInfo.CurrentCulture);
                TagInEng xTag = m_dicTIDTagInEng[sTID];
                if (xTag.ReadyToBackup == false)
                {
                    if (m_MessageLevel >= 3) lstMessage.Add(string.Format(Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, xTag.Name));
                    bCanBackupIMPLRD = false;
                    goto ES_Exit;
                }
                sErrorMessage = ArrayUtils.AddTagNameToDicDSNameUTagNameList(xTag.DataSource.ToUpper(), xTag.Name, (TagDataType)((int)xTag.ValueDataType), m_dicDSNameUTagNameUTagPDIOIMPLRD);
                if (sErrorMessage != "") goto ES_Exit;
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }

        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sErrorMessage;
        }

        /// <summary>
        /// Same steps as AddTagToIMPLRDList but for m_dicDSNameUTagNameUTagPDIOIMPLWR and the
        /// IMPLWR flag, so one tag can be collected in both dictionaries independently.
        /// </summary>
        public static string AddTagToIMPLWRList(Int32 iTID, ref bool bCanBackupIMPLWR, ref List<string> lstMessage)
        {
            string sErrorMessage = "";
            try
            {
                if (iTID < 1) goto ES_Exit;

                string sTID = iTID.ToString(CultureInfo.CurrentCulture);
                TagInEng xTag = m_dicTIDTagInEng[sTID];
                if (xTag.ReadyToBackup == false)
                {
                    if (m_MessageLevel >= 3) lstMessage.Add(string.Format(Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, xTag.Name));
                    bCanBackupIMPLWR = false;
                    goto ES_Exit;
                }
                sErrorMessage = ArrayUtils.AddTagNameToDicDSNameUTagNameList(xTag.DataSource.ToUpper(), xTag.Name, (TagDataType)((int)xTag.ValueDataType), m_dicDSNameUTagNameUTagPDIOIMPLWR);
                if (sErrorMessage != "") goto ES_Exit;
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sErrorMessage;
        }

        /// <summary>
        /// Fills the IMPLRD and IMPLWR dictionaries from every ramp variable of the model and sets
        /// both status fields. Each ramp variable's AOLVar is looked up by VarID, and its tags go
        /// to the read list, the write list or both. Both flags start true and can only be cleared.
        /// The first error from any addition ends the method before either status is set, leaving
        /// the dictionaries partly filled.
        /// </summary>
        public static string CheckPDBackupReadinessForIMPLRDIMPLWR(IEngModel xModel, out List<string> lstMessage)
        {
            string sErrorMessage = "";
            lstMessage = new List<string>();
            try
            {
                // With m_DisableCimio non-zero both statuses become IsN and no ramp variable is
                // visited.
                if (m_DisableCimio != 0)
                {
                    m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.IsN;
                    m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.IsN;
                    goto ES_Exit;
                }
                bool bCanBackupIMPLRD = true;
                bool bCanBackupIMPLWR = true;
                foreach (RampVar xRampVar in xModel.RmpCol)
                {
                    AOLVar xVar = m_dicVIDVar[xRampVar.VarID.ToString()];

                    sErrorMessage = AddTagToIMPLRDList(xVar.StartPos, ref bCanBackupIMPLRD, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                    sErrorMessage = AddTagToIMPLRDList(xVar.RTOResultsValue, ref bCanBackupIMPLRD, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;

                    // Example: an RT_SPRamp with SetPoint 7 and DMCHigh 9 reads 7 and 9 but writes
                    // only 7; any other ramp type reads and writes 9, and 7 is not collected at
                    // all.
                    if (xVar.SetPoint > 0 && xRampVar.RampType == RampTypeConst.RT_SPRamp)
                    {
                        Int32 iTID = xVar.SetPoint;
                        if (true)
                        {
                            sErrorMessage = AddTagToIMPLRDList(iTID, ref bCanBackupIMPLRD, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                        sErrorMessage = AddTagToIMPLWRList(iTID, ref bCanBackupIMPLWR, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                    }

                    if (xVar.DMCHigh > 0)
                    {
                        sErrorMessage = AddTagToIMPLRDList(xVar.DMCHigh, ref bCanBackupIMPLRD, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                        if (xRampVar.RampType != RampTypeConst.RT_SPRamp)
                        {
                            sErrorMessage = AddTagToIMPLWRList(xVar.DMCHigh, ref bCanBackupIMPLWR, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                    if (xVar.DMCLow > 0)
                    {
                        sErrorMessage = AddTagToIMPLRDList(xVar.DMCLow, ref bCanBackupIMPLRD, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                        if (xRampVar.RampType != RampTypeConst.RT_SPRamp)
                        {
                            sErrorMessage = AddTagToIMPLWRList(xVar.DMCLow, ref bCanBackupIMPLWR, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                    sErrorMessage = AddTagToIMPLRDList(xVar.OptDV, ref bCanBackupIMPLRD, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                    // CtrlDV1 to CtrlDV3 are tried in that order, each only when positive.
                    for (int k = 1; k<=3; k++)
                    {
                        Int32 iTID;
                        if (k == 1) iTID = xVar.CtrlDV1;
                        else if (k == 2) iTID = xVar.CtrlDV2;
                        else iTID = xVar.CtrlDV3;
                        if (iTID > 0)
                        {
                            sErrorMessage = AddTagToIMPLRDList(iTID, ref bCanBackupIMPLRD, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }
                    sErrorMessage = AddTagToIMPLRDList(xRampVar.StepBoundTID, ref bCanBackupIMPLRD, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                    sErrorMessage = AddTagToIMPLRDList(xVar.RTOResultsMove, ref bCanBackupIMPLRD, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;

                    // Bounds are paired per pass: pass 1 adds UB1TID then LB1TID, pass 2 adds
                    // UB2TID then LB2TID, skipping any that are not positive.
                    for (int k = 1; k <= 2; k = k + 1)
                    {
                        Int32 iTID;
                        if (k == 1) iTID = xRampVar.UB1TID;
                        else iTID = xRampVar.UB2TID;
                        if (iTID > 0)
                        {
                            sErrorMessage = AddTagToIMPLRDList(iTID, ref bCanBackupIMPLRD, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                        if (k == 1) iTID = xRampVar.LB1TID;
                        else iTID = xRampVar.LB2TID;
                        if (iTID > 0)
                        {
                            sErrorMessage = AddTagToIMPLRDList(iTID, ref bCanBackupIMPLRD, ref lstMessage);
                            if (sErrorMessage != "") goto ES_Exit;
                        }
                    }

                    // Implementation flag, move and target are always offered to the write list;
                    // values below 1 are ignored by AddTagToIMPLWRList.
                    sErrorMessage = AddTagToIMPLWRList(xVar.ImplFlag, ref bCanBackupIMPLWR, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                    sErrorMessage = AddTagToIMPLWRList(xVar.ImplMove, ref bCanBackupIMPLWR, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;
                    sErrorMessage = AddTagToIMPLWRList(xVar.ImplTarget, ref bCanBackupIMPLWR, ref lstMessage);
                    if (sErrorMessage != "") goto ES_Exit;

                    // With ExtTargetType 0, RT1ID and RT2ID are read and UT1ID and UT2ID written;
                    // any other value writes only DMCPUpdateFlag.
                    if (xModel.ExtTargetType == 0)
                    {
                        sErrorMessage = AddTagToIMPLRDList(xRampVar.RT1ID, ref bCanBackupIMPLRD, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                        sErrorMessage = AddTagToIMPLRDList(xRampVar.RT2ID, ref bCanBackupIMPLRD, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                        sErrorMessage = AddTagToIMPLWRList(xRampVar.UT1ID, ref bCanBackupIMPLWR, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                        sErrorMessage = AddTagToIMPLWRList(xRampVar.UT2ID, ref bCanBackupIMPLWR, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                    }
                    else
                    {
                        sErrorMessage = AddTagToIMPLWRList(xVar.DMCPUpdateFlag, ref bCanBackupIMPLWR, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                    }
                }
                // Ramp formula outputs that are not ramp outputs are written after all ramp
                // variables: formula outputs {5, 8} with outputs {8} add only TID 5.
                foreach (int iTID in xModel.HsRampFormulaOutputTID)
                {
                    if (xModel.HsRampOutputTID.Contains(iTID) == false)
                    {
                        sErrorMessage = AddTagToIMPLWRList(iTID, ref bCanBackupIMPLWR, ref lstMessage);
                        if (sErrorMessage != "") goto ES_Exit;
                    }
                }

                // The two statuses are decided separately, so an unready tag that was only read
                // leaves IMPLWR at IsY.
                if (bCanBackupIMPLRD)
                    m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.IsY;
                else
                    m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.IsYButNotEnabled;
                if (bCanBackupIMPLWR)
                    m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.IsY;
                else
                    m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.IsYButNotEnabled;


                if (lstMessage.Count > 0 && m_MessageLevel >= 3) MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Join("\r\n", lstMessage));
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sErrorMessage;
        }

        /// <summary>
        /// Reads current values for every data source in the dictionary and copies them into the
        /// engine's tags. For each key it obtains a helper, ensures a connection and has the helper
        /// read the inner TagPDIO dictionary. It then copies each entry into value object "0" of
        /// the tag with that name. Data sources run one at a time, so when one fails, earlier ones
        /// have already updated their tags and later ones are untouched.
        /// </summary>
        public static string ReadCurrentValues(Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIORD)
        {
            string sErrorMessage = "";
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, TagPDIO>> kvp in dicDSNameUTagNameUTagPDIORD)
                {
                    string sDataSource = kvp.Key;
                    // A failure to get the helper is prefixed with
                    // CannotRetrieveProcessDataHelperObjectForDataSource and ends the read.
                    sErrorMessage = PDUtils.GetProcessDataHelper(sDataSource, out ProcessDataHelperBase xPD);
                    if (sErrorMessage != "")
                    {
                        sErrorMessage = string.Format(Properties.Resources.CannotRetrieveProcessDataHelperObjectForDataSource, sDataSource) + "\r\n" + sErrorMessage;
                        goto ES_Exit;
                    }
                    sErrorMessage = xPD.ConnectToDataSourceIfNotYet(sDataSource, out bool bConnected);
                    if (sErrorMessage != "")
                    {
                        sErrorMessage = string.Format(Properties.Resources.CannotConnectToDataSource, sDataSource) + "\r\n" + sErrorMessage;
                        goto ES_Exit;
                    }
                    // No error text but no connection either: the helper's DSConnectionError
                    // becomes the detail under the CannotConnectToDataSource header.
                    if (bConnected == false)
                    {
                        sErrorMessage = xPD.DSConnectionError;
                        sErrorMessage = string.Format(Properties.Resources.CannotConnectToDataSource, sDataSource) + "\r\n" + sErrorMessage;
                        goto ES_Exit;
                    }
                    // The loop below copies from the same TagPDIO entries handed to the helper
                    // here.
                    sErrorMessage = xPD.ReadCurrentValues(sDataSource, kvp.Value);
                    if (sErrorMessage != "") goto ES_Exit;

                    foreach (KeyValuePair<string, TagPDIO> zz in kvp.Value)
                    {
                        string sTagName = zz.Key;
                        // A tag name without an entry in m_dicTagNameUTID stops the whole read
                        // with DoesNotContainTagName, naming that map.
                        if (m_dicTagNameUTID.ContainsKey(sTagName) == false) { sErrorMessage = string.Format(Properties.Resources.DoesNotContainTagName, "m_dicTagNameUTID", sTagName); goto ES_Exit; }
                        TagPDIO xIO = zz.Value;
                        TagInEng xTag = m_dicTIDTagInEng[m_dicTagNameUTID[sTagName]];
                        ValueObject xValue = xTag.ValueObjects["0"];
                        // Quality is always copied; the value goes to Value for CEReal tags and to
                        // CharVal for every other data type.
                        xValue.Status = xIO.ValQual;
                        if (xTag.ValueDataType == (short)TagDataType.CEReal)
                            xValue.Value = (double)xIO.Value;
                        else
                            xValue.CharVal = xIO.CharVal;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }

        /// <summary>
        /// Adds one tag to list iListID by calling Lstio.apo_lstio with 3, the TID and the
        /// GetAValue callback. After the start or an addition has failed, the call is skipped. A
        /// failure sets b_AI_Failed and b_RL_Failed, and the latter makes ResolveCIMIOList skip.
        /// The returned string stays empty in both failure branches, so the outcome is carried by
        /// stat.
        /// </summary>
        public static string AddItemToCIMIOList(int iListID, int iTID, string sName, PDBackupStatusEnum iPDBackupStatus, string sFormat, bool b_SL_Failed, ref bool b_AI_Failed, ref bool b_RL_Failed, out int stat)
        {
            string sErrorMessage = "";
            stat = 0;
            try
            {
                if (b_SL_Failed || b_AI_Failed) goto ES_Exit;

                Lstio.apo_lstio(3, iListID, iTID, new GetAValueDelegate(GetAValue), ref stat);
                if (stat != 0)
                {
                    b_AI_Failed = true;
                    b_RL_Failed = true;
                    string sErrorMsg;
                    if (iPDBackupStatus != PDBackupStatusEnum.IsY)
                    {
                        //Disable CIM-IO or backup is not configured on next use
                        sErrorMsg = string.Format(sFormat, sName, stat.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
                        // Without IsY backup the message goes to the engine log and to client
                        // panels at every message level, and stat keeps the failing value.
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                        MessageToClientPanels(sErrorMsg);
                        goto ES_Exit;
                    }
                    // With IsY backup the failure is logged, shown to clients only at message
                    // level 3 or above, and stat is cleared so the caller carries on; sFormat
                    // takes the tag name as {0} and the status as {1}.
                    sErrorMsg = string.Format(sFormat, sName, stat) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                    if (m_MessageLevel >= 3) MessageToClientPanels(sErrorMsg);
                    stat = 0;
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }

        /// <summary>
        /// Starts list iListID by calling Lstio.apo_lstio with 2 when m_ST_Status is 0; otherwise
        /// nothing is called and iOutStatus stays 0. A failure sets b_SL_Failed and b_RL_Failed, so
        /// later addition and resolve calls that use these flags skip the library call.
        /// </summary>
        public static string StartCIMIOList(int iListID, PDBackupStatusEnum iPDBackupStatus, string sFormat, ref bool b_SL_Failed, ref bool b_RL_Failed, out int iOutStatus)
        {
            string sErrorMessage = "";
            iOutStatus = 0;
            try
            {
                if (m_ST_Status == 0)
                {
                    Lstio.apo_lstio(2, iListID, 0, new GetAValueDelegate(GetAValue), ref iOutStatus);
                    if (iOutStatus != 0)
                    {
                        b_SL_Failed = true;
                        b_RL_Failed = true;
                        // Without IsY backup the failure becomes the returned error text, not
                        // logged here, and iOutStatus keeps the failing value; sFormat takes only
                        // the status as {0}.
                        if (iPDBackupStatus != PDBackupStatusEnum.IsY)
                        {
                            //Disable CIM-IO or backup is not configured on next use
                            sErrorMessage = string.Format(sFormat, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
                            goto ES_Exit;
                        }
                        // With IsY backup the failure is logged, shown to clients at message level
                        // 3 or above, and iOutStatus is cleared so the caller continues on backup
                        // data.
                        string sErrorMsg = string.Format(sFormat, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                        if (m_MessageLevel >= 3) MessageToClientPanels(sErrorMsg);
                        iOutStatus = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }

        /// <summary>
        /// Resolves list iListID by calling Lstio.apo_lstio with 4, skipped when the start or an
        /// addition already failed. Any non-zero status sets b_RL_Failed. Negative statuses use
        /// sFormatFatal and are returned as errors unless backup is IsY. Positive statuses use
        /// sFormatNonFatal and never produce an error or a non-zero iOutStatus.
        /// </summary>
        public static string ResolveCIMIOList(int iListID, PDBackupStatusEnum iPDBackupStatus, string sFormatFatal, string sFormatNonFatal, bool b_SL_Failed, ref bool b_RL_Failed, out int iOutStatus)
        {
            string sErrorMessage = "";
            iOutStatus = 0;
            try
            {
                if (b_SL_Failed || b_RL_Failed) goto ES_Exit;

                Lstio.apo_lstio(4, iListID, 0, new GetAValueDelegate(GetAValue), ref iOutStatus); //'resolve the list with dvs
                if (iOutStatus != 0)
                {
                    b_RL_Failed = true;
                    string sErrorMsg;
                    // Example: -3 with IsN returns the fatal text and leaves iOutStatus at -3; -3
                    // with IsY logs, returns an empty string and sets iOutStatus to 0.
                    if (iOutStatus < 0)
                    {
                        if (iPDBackupStatus != PDBackupStatusEnum.IsY)
                        {
                            //Disable CIM-IO or backup is not configured on next use
                            sErrorMessage = string.Format(sFormatFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
                            goto ES_Exit;
                        }
                        sErrorMsg = string.Format(sFormatFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                        if (m_MessageLevel >= 3) MessageToClientPanels(sErrorMsg);
                        iOutStatus = 0;
                    }
                    else
                    {
                        // Example: a status of 2 is logged either way and iOutStatus becomes 0;
                        // only with IsY does the message also reach client panels, and then only
                        // at message level 3 or above.
                        if (iPDBackupStatus != PDBackupStatusEnum.IsY)
                        {
                            //Disable CIM-IO or backup is not configured on next use
                            sErrorMsg = string.Format(sFormatNonFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
                            iOutStatus = 0;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                        }
                        else
                        {
                            sErrorMsg = string.Format(sFormatNonFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorMsg, true);
                            if (m_MessageLevel >= 3) MessageToClientPanels(sErrorMsg);
                            iOutStatus = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
        ES_Exit:
            if (sErrorMessage != "") sErrorMessage = sErrorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErrorMessage;
        }
    }
}
