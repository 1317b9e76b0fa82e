/*
 * Maps one model's variables to and from process tags in a single pass, chosen by a case (1
 * optimizer or pre-run, 2 RTO, 3 off-line) and a phase (4 reads inputs, 6 writes results). On the
 * read phase it takes each variable's source tag value, falling back to an alternate tag when
 * quality is not good, and pushes that value into the model together with lower, upper and step
 * bounds read from bound tags. On the write phase it reads results from the model, converts them
 * to tag units and queues them on output tags through Lstio and the write-out flags. Variables
 * come from the shared m_lstVID and m_dicVIDVar tables and tags from m_dicTIDTagInEng, filtered to
 * the model's ID. Errors come back as ostat codes and log entries, and any message still pending
 * at exit is rethrown as an exception from the finally block.
 */
using AOLLocalization.Properties;
using AOLUtils;
using AspenTech.AO.DUtils;
using System;
using System.Collections.Generic;
using ASCClassLib380;
using System.Reflection;
using System.Threading;

namespace AOLEngineDLL
{
    #region EngineDLLAppContent

    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region ExIOMap

        /// <summary>
        /// ostat is 0 on success and set to a code on failure, grouped by stage: -1 bad phase, -60
        /// and -62 output list, -65 values file or report move, -101 source input, -102 bounds,
        /// -103 step, -104 result lookup or conversion, -120 real-time info, and 1 for a bad or
        /// unconvertible bound tag. Branches that leave a message in strReturnedMsg end in a thrown
        /// exception rather than an ostat code.
        /// </summary>
        public static void ExIOMap(IEngModel xModel, short iCase, short iPhase, out int ostat)
        {
            //CIO only.  Called from RunEVAOL and BuildMod only.
            //Maps Variables and Input/Output tags at a specific instant in 
            //time during Optimization, Pre-run, RTO or Off-line Mode.
            //iCase = 1 is for Optimizer and Pre-run/Initiate.
            //iCase = 2 is for RTO.
            //iPhase = 4 is called from W/C and R Commands.
            //iPhase = 6 is called from W0 and WQ Commands.
            //
            //IQ input quality flags:
            //- 1 = stale
            //- 2 = bad
            //- 3 = IO Manager down
            //- 4 = BC Aborted
            //- 5 = BC Completed
            //- 6 = Good raw value, badly filtered
            //- 7 = Good, averaged filtered
            //
            //OQ output quality flags:
            //- 0 = OK
            //- 1 = Send Failed
            //- 2 = No Write Privileges
            //- 3 = IO Man. Down
            //- 4 = Invalid Send

            float tmpValueSingle = 0;
            // True only on the write phase (6) when m_RWSup is 1. It selects the output-list path,
            // and it stops the journal header and footer from being written.
            bool aUBlock = false;
            string miscMsg;
            int iLB1ID;
            int iTagID;
            int iAltTagID;
            int iOutTagID;
            string strKey;
            int iLB2ID;
            string strLB2Key;
            bool bDoLBUpdate;
            int iUB1ID;
            int iUB2ID;
            string strUB2Key;
            bool bDoUBUpdate;
            int iStepID;
            string strStepKey;
            bool bDoStepUpdate;
            // Case that bound and step flags are compared with on the read phase. It is 1 for
            // iCase 1 and 2 for any other case. A flag of 0 matches either value.
            int iToStateCase = 0;
            int iActiveCaseType = 0;
            short statusInput;
            int iSHADOWPRID;
            int iAConID;
            float testtag = 0;
            double dTestStep = 0;
            short shortTmpValue = 0;
            short shortTmpQ2 = 0;
            float tmpTTValue1;
            float tmpTTValue2;
            double tmpStepValue;
            float TLB1sv = 0;
            float TLB2sv = 0;
            float TUB1sv = 0;
            float TUB2sv = 0;
            double TStepsv;
            float TTValue = 1.0E+35f;
            double dShadowValue;
            double dTempValue = 1.0E+35;
            int nRetStat = 0;
            int iReturn_Status = 0;
            TagInEng objTagInEng;
            TagInEng objTagLB2;
            TagInEng objTagUB2;
            ValueObject objValueObj;

            // Stays null for models that are not APlus models. Those models read values through
            // CxsUtils or GetValueForAMVariable instead.
            ASCVariableCollection objSimContainer = null;
            ASCVariable objImportVar = null;
            ASCActiveBound constraintEnum = default(ASCActiveBound);
            // Keeps the enum default unless SetSourceTagProcessingFlag fills it, which only
            // happens for IsAUModel or IsACMAMRModel models on phase 4. Only DataReconOnly and
            // SimulationRunOnly change how source values reach the model.
            AOLUtils.SourceTagProcessingEnum SourceTagProcessingSetting = default(AOLUtils.SourceTagProcessingEnum);
            // Late-bound handles used only on the DataReconOnly path. AppContainer is the model's
            // simulation object, and AspenTechApplication is the experiment created on it before
            // the loop and added back after it.
            dynamic AspenTechApplication = default(object);
            double theRawWeight = 1.0E+35;
            dynamic AppContainer = default(object);

            // Holds the pending error text. Anything left here when the method exits is turned
            // into an exception by the finally block. For that reason, error branches that report
            // only through ostat clear it before returning.
            var strReturnedMsg = "";

            short ostatus;

            ostat = 0;

            try
            {

                // Status value passed to every Lstio.apo_lstwfl call below; nothing later in the
                // method changes it.
                ostatus = 1;

                // Only phases 4 and 6 are handled. Any other phase is logged and fails with ostat
                // -1 before any tag or model work is done.
                if (!(iPhase == 6 | iPhase == 4))
                {
                    ostat = -1;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.InvalidMappingOptionIn, iPhase.ToString()), true);
                    return;
                }

                // The source tag processing mode is looked up only for IsAUModel or IsACMAMRModel
                // models on the read phase. A returned message ends the pass and is rethrown by
                // the finally block.
                if ((xModel.IsAUModel | xModel.IsACMAMRModel) && iPhase == 4)
                {
                    strReturnedMsg = SetSourceTagProcessingFlag(xModel, iCase, out SourceTagProcessingSetting);

                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;
                }

                //Read/Write Optimization Report (only applies to W command)
                if (iPhase == 6)
                {
                    // With m_RWSup set to anything other than 1, the write phase does nothing and
                    // returns with ostat still 0.
                    if (m_RWSup != 1)
                    {
                        return;
                    }
                    else
                    {
                        aUBlock = true;
                    }
                }
                else
                {
                    aUBlock = false;
                    // Case 3 also maps to 2 here. However, case 3 on phase 4 returns at the values
                    // file load below, before any bound is used.
                    if (iCase == 1)
                    {
                        iToStateCase = 1;
                    }
                    else
                    {
                        iToStateCase = 2;
                    }
                }

                // The journal header lines are written only on the read phase. The finally block
                // writes the matching footer under the same aUBlock test, so the two stay paired.
                if (!aUBlock)
                {
                    strReturnedMsg = JournalComment(xModel, "{{APO-PD");
                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;

                    strReturnedMsg = JournalComment(xModel, "--");
                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;

                    strReturnedMsg = JournalComment(xModel, "-- Aspen OnLine Starting Model variable updates from DCS --");
                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;

                    // Adds an extra journal line when m_RWSup is 3, recording that values are read
                    // from the values file.
                    if (m_RWSup == 3)
                    {
                        strReturnedMsg = JournalComment(xModel, "-- Read suppress enabled, Source = Values File");
                        if (!string.IsNullOrEmpty(strReturnedMsg)) return;
                    }

                    strReturnedMsg = JournalComment(xModel, "--");
                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;
                }

                // The off-line read (case 3, phase 4) loads the values file through XFileLoad with
                // mode 7 instead of mapping variables. A non-zero status sets ostat -65 and logs a
                // message. The variable loop never runs for this case.
                if (iCase == 3 && iPhase == 4)
                {
                    XFileLoad(xModel, 7, out nRetStat);
                    if (nRetStat != 0)
                    {
                        ostat = -65;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ExIOMapProblemLoadingOPTCaseDCSXFile, true);
                    }
                    return;
                }

                //7-22-2016 - Some things only need to get done once when RTO is ran within a Project Wide Schedule.
                #region Project Wide Schedule Specific Logic - Write Write Flag for Run Indicator Once Before HOST Call - For Project Wide Schedule

                if (aUBlock)
                {
                    List<string> objPostRunIndicatorList = default(List<string>);

                    //7-4-2016 - Check to see if PostRun Indicator is still 0, if not we don't want to write anything
                    //we want to leave EXIODCSPD to EXIOWREO as is.

                    strReturnedMsg = CheckPDBackupReadinessForEXIOWREO(xModel, iCase, iPhase, out objPostRunIndicatorList,
                        out iReturn_Status);

                    // A readiness message from CheckPDBackupReadinessForEXIOWREO ends the write
                    // phase before anything is queued, and the finally block rethrows it.
                    if (!string.IsNullOrEmpty(strReturnedMsg)) return;

                    // When m_ST_Status is 0, output list 2 is restarted with StartCIMIOList before
                    // any tag is added to it. A non-zero status returns with ostat -62, and a
                    // message is rethrown.
                    if (m_ST_Status == 0)
                    {
                        strReturnedMsg = StartCIMIOList(2,
                            m_EXIOWREO_PDBackupStatus, Resources.ErrorResettingIOWriteListReturnedCode, ref m_EXIOWREO_SL_Failed,
                            ref m_EXIOWREO_RL_Failed, out iReturn_Status);

                        if (iReturn_Status != 0)
                        {
                            ostat = -62;
                        }

                        if (!string.IsNullOrEmpty(strReturnedMsg) || iReturn_Status != 0) return;
                    }

                    //Append and Write Post Run Indicator
                    if (m_UseProjectWideSchedule & (xModel.NumberOfCases == 1 && iCase == 1 || xModel.NumberOfCases >= 2 && iCase == 2))
                    {
                        // This block is reached only when the project-wide schedule is on and this
                        // is the model's last case: iCase 1 of a single-case model, or iCase 2 of
                        // a model with two or more cases. For example, with NumberOfCases 2 and
                        // iCase 1 the block is skipped, so the indicator is queued once per run.
                        strReturnedMsg = AddPostRunIndicatorToCIMIOList(xModel.HsPostRunIndicatorTID, out iReturn_Status);

                        // Unlike the checks above, messages here are logged, shown on client
                        // panels and then cleared. The method therefore returns through ostat (-60
                        // on a bad status) instead of throwing.
                        if (!string.IsNullOrEmpty(strReturnedMsg) || iReturn_Status != 0)
                        {
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                MessageToClientPanels(strReturnedMsg);
                                strReturnedMsg = "";
                            }

                            if (iReturn_Status != 0)
                            {
                                ostat = -60;
                            }

                            return;
                        }

                        //7-29-2016 - Add Run Status Indicator as something that needs to be written
                        strReturnedMsg = xModel.SetModelRunStatusToSuccessful(default(ConvergenceStatusEnum));
                        // A failure to mark the run as successful is reported but does not stop
                        // the write flag from being set next.
                        if (!string.IsNullOrEmpty(strReturnedMsg))
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                            MessageToClientPanels(strReturnedMsg);
                            strReturnedMsg = "";
                        }

                        // The indicator must already be in the list from
                        // AddPostRunIndicatorToCIMIOList before its write flag can be set.
                        // Failures follow the same log, show and clear pattern as above.
                        strReturnedMsg = SetWriteFlagForPostRunIndicatorToCIMIOList(xModel.HsPostRunIndicatorTID, out iReturn_Status);

                        if (!string.IsNullOrEmpty(strReturnedMsg) || iReturn_Status != 0)
                        {
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                MessageToClientPanels(strReturnedMsg);
                                strReturnedMsg = "";
                            }

                            if (iReturn_Status != 0)
                            {
                                ostat = -60;
                            }

                            return;
                        }

                    }
                }

                #endregion Project Wide Schedule Specific Logic - Write Write Flag for Run Indicator Once Before HOST Call - For Project Wide Schedule

                // miscMsg carries the name of the tag that supplied a value or bound to the write
                // calls below. A single space is used when no tag ID is known.
                miscMsg = "";

                //11-8-2022 - Get AM Data All at Once Now, Instead of One RT Call Iteration Per Variable.
                if (iCase == 1 | iCase == 2)
                {
                    // Real-time info is fetched once for the whole pass, only on the read phase of
                    // cases 1 and 2. A failure gives ostat -120 and is logged with the routine
                    // name appended. The message is cleared, so it is not thrown.
                    if (iPhase == 4)
                    {
                        strReturnedMsg = GetRTInfoFromSSD(false); //Via AM Client

                        if (!string.IsNullOrEmpty(strReturnedMsg)) {

                            ostat = -120;
                            strReturnedMsg = strReturnedMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                            strReturnedMsg = "";

                            return;
                        }
                    }
                }

                // For data reconciliation, estimation is reset and a new steady-state experiment
                // is started before the loop. Each variable's weighted measurement is applied to
                // that experiment, and the experiment is added back to the simulation after the
                // loop.
                if (SourceTagProcessingSetting == SourceTagProcessingEnum.DataReconOnly)
                {
                    AppContainer = xModel.AMObj.Simulation;
                    AppContainer.ResetEstimation();
                    AspenTechApplication = AppContainer.newexperiment("DataRecon", "Steady State");
                }

                // For APlus models, the flowsheet's variable collection is fetched once here and
                // reused for every variable lookup in the loop.
                if (xModel.IsAPlusModel)
                {
                    objSimContainer = ((IASCBlock)((IASCSimulation2)xModel.SimEng).Flowsheet).Variables;
                }

                // Walks every registered variable in m_lstVID order. Variables whose ModelID
                // differs from this model are skipped, so a pass only touches the tags of its own
                // model.
                foreach (string itemVID in m_lstVID)
                {
                    AOLVar varVar = m_dicVIDVar[itemVID];
                    if (xModel.ModelID != varVar.ModelID)
                        //skip
                        continue;

                    if (xModel.IsAPlusModel)
                    {
                        // A failed lookup by NameWORoot ends the whole pass with ostat -104. The
                        // message is logged rather than thrown.
                        try
                        {
                            objImportVar = objSimContainer.get_Variable(varVar.NameWORoot);
                        }
                        catch (Exception)
                        {
                            ostat = -104;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine,
                                string.Format(Resources.ERRORGettingVariableValue, varVar.NameWORoot), true);

                            return;
                        }
                    }


                    //Get value of variable.  Note AMObj.Get("Variable", "value") is actually a single file read at iCase=1 and iPhase=4
                    if (xModel.IsAPlusModel)
                    {
                        // The model's current value is read for every variable on every phase and
                        // stored on varVar.Value. On the write phase, this value is the result
                        // that goes to the output tags.
                        tmpValueSingle = (float)objImportVar.Value;
                    }
                    else
                    {
                        // APEX and SimSuite models are read through CxsUtils, and all other models
                        // through GetValueForAMVariable. A returned message stops the pass and is
                        // rethrown by the finally block.
                        if (xModel.ModelType == (int)ModelTypeEnum.APEX | xModel.ModelType == (int)ModelTypeEnum.SimSuite)
                        {
                            strReturnedMsg = CxsUtils.GetVariableValue(xModel, varVar, ref tmpValueSingle);
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                                return;
                        }
                        else
                        {
                            strReturnedMsg = GetValueForAMVariable(xModel, varVar, out tmpValueSingle);
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                                return;
                        }
                    }

                    varVar.Value = tmpValueSingle;

                    // On the write phase, each of the variable's six output tags with a positive
                    // ID is added to output list 2 before any value is written: target, full-case,
                    // active constraint, shadow price, RTO value and RTO move. Each later add runs
                    // only while iReturn_Status is still 0.
                    if (aUBlock)
                    {
                        iReturn_Status = 0;
                        iOutTagID = varVar.TargetTag;

                        if ((iOutTagID > 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            // Either a logged message or a bad status ends the pass. ostat becomes
                            // -60 only when the status is bad.
                            if (!string.IsNullOrEmpty(strReturnedMsg) || iReturn_Status != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        iOutTagID = varVar.FCaseOutTag;

                        if ((iOutTagID > 0 & iReturn_Status == 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            if (!string.IsNullOrEmpty(strReturnedMsg) || ostat != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        iOutTagID = varVar.ActiveConstraint;

                        if ((iOutTagID > 0 & iReturn_Status == 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            if (!string.IsNullOrEmpty(strReturnedMsg) || ostat != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        iOutTagID = varVar.ShadowPrice;

                        if ((iOutTagID > 0 & iReturn_Status == 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            if (!string.IsNullOrEmpty(strReturnedMsg) || ostat != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        iOutTagID = varVar.RTOResultsValue;

                        if ((iOutTagID > 0 & iReturn_Status == 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            if (!string.IsNullOrEmpty(strReturnedMsg) || ostat != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        iOutTagID = varVar.RTOResultsMove;

                        if ((iOutTagID > 0 & iReturn_Status == 0))
                        {
                            strReturnedMsg = AddItemToCIMIOList(2, iOutTagID,
                                m_dicTIDTagInEng[iOutTagID.ToString()].Name, m_EXIOWREO_PDBackupStatus,
                                Resources.ErrorAddingTagToOutputListReturnedCode, m_EXIOWREO_SL_Failed,
                                ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out iReturn_Status);

                            if (!string.IsNullOrEmpty(strReturnedMsg) || ostat != 0)
                            {
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                }

                                if (iReturn_Status != 0)
                                {
                                    ostat = -60;
                                }

                                return;
                            }
                        }

                        // Catches a non-zero status left by the last add in the chain and ends the
                        // pass with ostat -60.
                        if ((iReturn_Status != 0))
                        {
                            ostat = -60;
                            return;
                        }
                    }

                    //Optimizer, Pre-run, Initiate
                    if (iCase == 1 & iPhase == 4)
                    {
                        //WORK list MV output tag values
                        strReturnedMsg = varVar.ReInitializeCase1MapValueAndQuality();

                        // ReInitializeCase1MapValueAndQuality runs for every variable of this
                        // model on the optimizer read, including variables without a source tag. A
                        // message gives ostat -101.
                        if (!string.IsNullOrEmpty(strReturnedMsg))
                        {
                            ostat = -101;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                            strReturnedMsg = "";
                            return;
                        }

                        //MV's, READ ONLY csv or READ ONLY eds or new DMCplus measure tag.
                        iTagID = varVar.SourceTag;

                        // If variable has a source tag.
                        if (varVar.HasSourceTagAsInput)
                        {
                            // GetSourceTagValue returns, through iTagID, the tag it actually used,
                            // along with the raw quality and the value. It also sets ostat, so a
                            // non-zero ostat from this call ends the pass without a message.
                            strReturnedMsg = GetSourceTagValue(varVar, iTagID, false, false, out iTagID, out statusInput,
                                out tmpValueSingle, out ostat);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = -101;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";
                                return;
                            }

                            //103015, if it is unit conversion error, quality should be treated bad
                            if (ostat != 0)
                            {
                                return;
                            }

                            //get alt source tag
                            iAltTagID = varVar.AltSourceTag;

                            // The alternate source tag is tried only when the primary reading is
                            // not good and an alternate is configured. This second call overwrites
                            // the tag ID, quality, value and ostat from the primary reading.
                            if ((QualUtils.GoodQual(statusInput) != 1) && (iAltTagID > 0))
                            {
                                strReturnedMsg = GetSourceTagValue(varVar, iAltTagID, false, true, out iTagID, out statusInput,
                                    out tmpValueSingle, out ostat);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -101;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                    return;
                                }

                                if (ostat != 0)
                                {
                                    return;
                                }

                                //set to source_tag_from_alt_tag
                                if ((QualUtils.GoodQual(statusInput) == 1))
                                {
                                    // A good alternate reading has its quality replaced before
                                    // ToAOLQual converts it: a status of 2 becomes 7, and anything
                                    // else becomes 6.
                                    if (statusInput == 2)
                                    {
                                        statusInput = 7;
                                    }
                                    else
                                    {
                                        statusInput = 6;
                                    }
                                }
                            }

                            //Update the variable with the new source tag values
                            if ((iTagID > 0))
                            {
                                // The name of the tag that supplied the value is passed to
                                // WriteValue as its label. With no positive ID there is no tag
                                // object, so GetWeightFactor and ApplyWeightFactor receive null
                                // for the tag.
                                objTagInEng = m_dicTIDTagInEng[iTagID.ToString()];
                                miscMsg = objTagInEng.Name;
                            }
                            else
                            {
                                miscMsg = " ";
                                objTagInEng = null;
                            }

                            short measTag = varVar.MeasProcFlag;

                            // Convert quality from A1 to AOL
                            QualUtils.ToAOLQual(statusInput, out shortTmpValue);
                            // The processing mode decides what happens to the source value.
                            // DataReconOnly applies a weight to the reconciliation experiment
                            // instead of writing the value. SimulationRunOnly writes nothing.
                            // Every other mode writes the value and the converted quality through
                            // WriteValue.
                            if (SourceTagProcessingSetting == SourceTagProcessingEnum.DataReconOnly)
                            {
                                // If GetWeightFactor fails, its returned text is discarded. A
                                // message naming the variable is logged instead, and ostat is set
                                // to -101.
                                strReturnedMsg = GetWeightFactor("0", varVar, objTagInEng, out theRawWeight);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -101;
                                    strReturnedMsg = string.Format(Resources.ErrorGettingWeightFactorForVariable, varVar.DisplayName);
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                    return;
                                }

                                // The raw weight and the source value are applied through
                                // ApplyWeightFactor. A failure is logged with both the weight and
                                // the variable name, and ostat is set to -101.
                                strReturnedMsg = ApplyWeightFactor(AppContainer, AspenTechApplication, xModel.AMFlowsheet,
                                    xModel.WeightType, varVar, objTagInEng, varVar.DisplayName, varVar.NameInAMFormat, theRawWeight,
                                    tmpValueSingle);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -101;
                                    strReturnedMsg = string.Format(Resources.ErrorEncounteredWhileApplyingWeightingFactorForVariable, theRawWeight.ToString(), varVar.DisplayName);
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";
                                    return;
                                }
                            }
                            // No weighting factor applied in this case.
                            else if (SourceTagProcessingSetting != SourceTagProcessingEnum.SimulationRunOnly)
                            {
                                strReturnedMsg = WriteValue(xModel, varVar, tmpValueSingle, shortTmpValue, measTag, miscMsg);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -101;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine,
                                        string.Format(Resources.ErrorSettingVariableValue, varVar.DisplayName) + "\r\n" + strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }
                            }

                        }
                    }

                    //Optimizer, write results
                    if (iCase == 1 & iPhase == 6)
                    {
                        // The optimizer result goes only to the target tag. It is converted from
                        // variable units to tag units, stored in the tag's "0" value object with
                        // status 0, recorded in HsCase1OutputTID and then flagged for writing.
                        iTagID = varVar.TargetTag;

                        if ((iTagID != 0))
                        {
                            strKey = iTagID.ToString();
                            objTagInEng = m_dicTIDTagInEng[strKey];
                            // Write the output tag field for current instant 0
                            objValueObj = objTagInEng.ValueObjects["0"];

                            // Assume valid
                            objValueObj.Status = 0;

                            strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng, tmpValueSingle, out TTValue);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = -101;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";

                                return;
                            }
                            //REQ: need to write out at once!
                            objValueObj.Value = TTValue;

                            AddTIDToHashSet(xModel.HsCase1OutputTID, iTagID);
                            // apo_lstwfl is called while holding Lstio.monitorSyncObject. Pulse
                            // wakes one thread waiting on that object before the lock is released.
                            // Every output write below uses the same pattern.
                            Monitor.Enter(Lstio.monitorSyncObject);
                            try
                            {
                                Lstio.apo_lstwfl(iTagID, ostatus);
                            }
                            finally
                            {
                                Monitor.Pulse(Lstio.monitorSyncObject);
                                Monitor.Exit(Lstio.monitorSyncObject);
                            }
                            // SetWriteOutFlag marks the tag in the write-out table for its data
                            // source. A returned message ends the pass and is rethrown.
                            strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO,
                             objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                return;
                            }
                        }

                        //Always update the save value
                        varVar.ValueSave = tmpValueSingle;
                    }

                    //Optimizer, Pre-run and RTO, Initiate
                    if ((iCase == 1 & iPhase == 4) |
                        (iCase == 2 & iPhase == 4))
                    {
                        // Bounds and steps are pushed into the model on the read phase of both the
                        // optimizer and RTO cases, after any source value for the same variable.
                        iLB1ID = varVar.LB1;
                        iLB2ID = varVar.LB2;

                        //Optimizer, Pre-run and RTO, Initiate
                        if ((iLB1ID != 0 | iLB2ID != 0))
                        {
                            // The chosen tag and the update flag are reset for each variable, so a
                            // bound selected for an earlier variable cannot carry over to this
                            // one.
                            iTagID = 0;
                            bDoLBUpdate = false;

                            if ((iLB1ID != 0))
                            {
                                strKey = iLB1ID.ToString();
                                objTagInEng = m_dicTIDTagInEng[strKey];
                                // A bad-quality bound tag is not skipped. It ends the whole pass
                                // with ostat 1, and the same rule holds for the other bound tags
                                // and the step tag.
                                if (QualUtils.GoodQual(objTagInEng.ValQual) != 1)
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORQualityOnLowerBound1BadFor, varVar.DisplayName), true);
                                    return;
                                }

                                tmpTTValue1 = objTagInEng.Value;

                                // Bound tag values are converted from tag units into the
                                // variable's units, which is the opposite direction from the
                                // output writes.
                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(objTagInEng, varVar, tmpTTValue1,
                                    out TLB1sv);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }

                                shortTmpValue = varVar.LB1Flag;

                                // A negative LB1 flag is treated as 0, which matches any case.
                                if (shortTmpValue < 0)
                                {
                                    shortTmpValue = 0;
                                }
                            }

                            if ((iLB2ID != 0))
                            {
                                strLB2Key = iLB2ID.ToString();
                                objTagLB2 = m_dicTIDTagInEng[strLB2Key];

                                if (QualUtils.GoodQual(objTagLB2.ValQual) != 1)
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORQualityOnLowerBound2BadFor, varVar.DisplayName), true);
                                    return;
                                }

                                tmpTTValue2 = objTagLB2.Value;

                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(objTagLB2, varVar, tmpTTValue2,
                                    out TLB2sv);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }

                                shortTmpQ2 = varVar.LB2Flag;
                            }

                            // Picks which lower bound to write. LB1 is used when present and its
                            // flag is 0 or equals iToStateCase. If LB2 also qualifies and is
                            // larger, it replaces LB1, so the tighter bound wins. For example, LB1
                            // 10 and LB2 12 with both flags 0 writes 12 from LB2. If LB1 does not
                            // qualify, LB2 is used alone when its flag qualifies.
                            if ((iLB1ID != 0) && (shortTmpValue == iToStateCase | shortTmpValue == 0))
                            {
                                bDoLBUpdate = true;
                                testtag = TLB1sv;
                                iTagID = iLB1ID;

                                if (((iLB2ID != 0) && (shortTmpQ2 == iToStateCase | shortTmpQ2 == 0)) &&
                                    (testtag < TLB2sv))
                                {
                                    testtag = TLB2sv;
                                    iTagID = iLB2ID;
                                }
                            }
                            else
                            {
                                if ((iLB2ID != 0))
                                {
                                    if ((shortTmpQ2 == iToStateCase | shortTmpQ2 == 0))
                                    {
                                        bDoLBUpdate = true;
                                        testtag = TLB2sv;
                                        iTagID = iLB2ID;
                                    }
                                }
                            }

                            if ((bDoLBUpdate))
                            {
                                if (iTagID > 0)
                                {
                                    miscMsg = m_dicTIDTagInEng[iTagID.ToString()].Name;
                                }
                                else
                                {
                                    miscMsg = " ";
                                }

                                // WriteLowerBound receives the chosen value and the name of the
                                // tag it came from. A message is logged with the variable name,
                                // and ostat is set to -102.
                                strReturnedMsg = WriteLowerBound(xModel, varVar, testtag, miscMsg);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -102;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableLowerBound, varVar.DisplayName) + "\r\n" + strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }
                            }
                        }

                        //Optimizer, Pre-run and RTO, Initiate
                        iUB1ID = varVar.UB1;
                        iUB2ID = varVar.UB2;

                        //Optimizer, Pre-run and RTO, Initiate
                        if ((iUB1ID != 0 | iUB2ID != 0))
                        {
                            iTagID = 0;
                            bDoUBUpdate = false;

                            if ((iUB1ID != 0))
                            {
                                strKey = iUB1ID.ToString();
                                objTagInEng = m_dicTIDTagInEng[strKey];

                                if (QualUtils.GoodQual(objTagInEng.ValQual) != 1)
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORQualityOnUpperBound1BadFor, varVar.DisplayName), true);
                                    return;
                                }

                                tmpTTValue1 = objTagInEng.Value;

                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(objTagInEng, varVar, tmpTTValue1,
                                    out TUB1sv);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }

                                shortTmpValue = varVar.UB1Flag;
                            }

                            if ((iUB2ID != 0))
                            {
                                strUB2Key = iUB2ID.ToString();

                                objTagUB2 = m_dicTIDTagInEng[strUB2Key];

                                if (QualUtils.GoodQual(objTagUB2.ValQual) != 1)
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORQualityOnUpperBound2BadFor, varVar.DisplayName), true);
                                    return;
                                }

                                tmpTTValue2 = objTagUB2.Value;

                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(objTagUB2, varVar, tmpTTValue2,
                                    out TUB2sv);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = 1;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }

                                shortTmpQ2 = varVar.UB2Flag;
                            }

                            // Mirrors the lower-bound choice but keeps the smaller upper bound.
                            // For example, UB1 20 and UB2 18 with both flags 0 writes 18 from UB2.
                            // With iToStateCase 2 and a UB1 flag of 1, UB1 is ignored and UB2 is
                            // used if its flag qualifies.
                            if ((iUB1ID != 0) && (shortTmpValue == iToStateCase | shortTmpValue == 0))
                            {
                                bDoUBUpdate = true;
                                testtag = TUB1sv;
                                iTagID = iUB1ID;

                                if (((iUB2ID != 0) && (shortTmpQ2 == iToStateCase | shortTmpQ2 == 0)) &&
                                    (testtag > TUB2sv))
                                {
                                    testtag = TUB2sv;
                                    iTagID = iUB2ID;
                                }
                            }
                            else
                            {
                                if ((iUB2ID != 0))
                                {
                                    if ((shortTmpQ2 == iToStateCase | shortTmpQ2 == 0))
                                    {
                                        bDoUBUpdate = true;
                                        testtag = TUB2sv;
                                        iTagID = iUB2ID;
                                    }
                                }
                            }

                            if ((bDoUBUpdate))
                            {
                                if (iTagID > 0)
                                {
                                    miscMsg = m_dicTIDTagInEng[iTagID.ToString()].Name;
                                }
                                else
                                {
                                    miscMsg = " ";
                                }

                                // A failure to set the upper bound is logged with the variable
                                // name, and ostat is set to -102.
                                strReturnedMsg = WriteUpperBound(xModel, varVar, testtag, miscMsg);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -102;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine,
                                        string.Format(Resources.ErrorSettingVariableUpperBound, varVar.DisplayName) + "\r\n" + strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }
                            }
                        }

                        //Optimizer, Pre-run and RTO, Initiate
                        iStepID = varVar.Step_Renamed;

                        // The single step tag is written only when its StepCase flag is 0 or
                        // matches iToStateCase. A bad-quality or unconvertible step tag still ends
                        // the pass, because those checks come before the flag test.
                        if ((iStepID != 0))
                        {
                            strStepKey = iStepID.ToString();

                            objTagInEng = m_dicTIDTagInEng[strStepKey];
                            iTagID = 0;
                            bDoStepUpdate = false;

                            if (QualUtils.GoodQual(objTagInEng.ValQual) != 1)
                            {
                                ostat = 1;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORQualityOnStepBoundBadFor, varVar.DisplayName), true);
                                return;
                            }

                            tmpStepValue = objTagInEng.Value;

                            strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(objTagInEng, varVar, tmpStepValue,
                                out TStepsv);
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = 1;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";

                                return;
                            }

                            shortTmpValue = varVar.StepCase;

                            if ((shortTmpValue == iToStateCase | shortTmpValue == 0))
                            {
                                bDoStepUpdate = true;
                                dTestStep = TStepsv;
                                iTagID = iStepID;
                            }

                            if ((bDoStepUpdate))
                            {
                                if (iTagID > 0)
                                {
                                    miscMsg = m_dicTIDTagInEng[iTagID.ToString()].Name;
                                }
                                else
                                {
                                    miscMsg = " ";
                                }

                                // WriteStepBound receives the converted step and the tag name. A
                                // failure gives ostat -103.
                                strReturnedMsg = WriteStepBound(xModel, varVar, dTestStep, miscMsg);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -103;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableStepBound, varVar.DisplayName) + "\r\n" + strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }
                            }
                        }
                    }

                    //RTO, WO
                    if (iCase == 2 & iPhase == 6)
                    {
                        // On the RTO write phase, the result value, the move, the shadow price,
                        // the active constraint and, when required, the full-case output each go
                        // to their own tag. Every one of them is recorded in HsCase2OutputTID.
                        iOutTagID = varVar.RTOResultsValue;

                        if (iOutTagID != 0)
                        {
                            strKey = iOutTagID.ToString();
                            objTagInEng = m_dicTIDTagInEng[strKey];

                            objValueObj = objTagInEng.ValueObjects["0"];

                            // Assume valid
                            objValueObj.Status = 0;

                            strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng, tmpValueSingle,
                                out TTValue);
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = -104;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";

                                return;
                            }

                            objValueObj.Value = TTValue;

                            AddTIDToHashSet(xModel.HsCase2OutputTID, iOutTagID);
                            Monitor.Enter(Lstio.monitorSyncObject);
                            try
                            {
                                Lstio.apo_lstwfl(iOutTagID, ostatus);
                            }
                            finally
                            {
                                Monitor.Pulse(Lstio.monitorSyncObject);
                                Monitor.Exit(Lstio.monitorSyncObject);
                            }

                            strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                return;
                            }
                        }

                        iOutTagID = varVar.RTOResultsMove;

                        if (iOutTagID > 0)
                        {
                            strKey = iOutTagID.ToString();
                            objTagInEng = m_dicTIDTagInEng[strKey];

                            objValueObj = objTagInEng.ValueObjects["0"];

                            // Assume valid
                            objValueObj.Status = 0;

                            // The move is the RTO value minus ValueSave from the optimizer write
                            // phase. Each value is converted before subtracting, so an offset-based
                            // unit change cancels out of the difference.
                            strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng,
                                tmpValueSingle, out TTValue);
                            if (string.IsNullOrEmpty(strReturnedMsg))
                            {
                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng,
                                    (float)varVar.ValueSave, out tmpTTValue1);
                                // Worked example: an RTO value of 105 and a ValueSave of 100 in
                                // Celsius, written to a Fahrenheit tag, convert to 221 and 212,
                                // giving a move of 9.
                                TTValue = TTValue - tmpTTValue1;
                            }
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = -104;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";

                                return;
                            }

                            objValueObj.Value = TTValue;

                            AddTIDToHashSet(xModel.HsCase2OutputTID, iOutTagID);
                            Monitor.Enter(Lstio.monitorSyncObject);
                            try
                            {
                                Lstio.apo_lstwfl(iOutTagID, ostatus);
                            }
                            finally
                            {
                                Monitor.Pulse(Lstio.monitorSyncObject);
                                Monitor.Exit(Lstio.monitorSyncObject);
                            }

                            strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                return;
                            }
                        }

                        iSHADOWPRID = varVar.ShadowPrice;

                        if (iSHADOWPRID != 0)
                        {
                            strKey = iSHADOWPRID.ToString();

                            objTagInEng = m_dicTIDTagInEng[strKey];

                            // The shadow price comes from the APlus variable, or from CxsUtils for
                            // APEX and SimSuite. Other model types leave dTempValue unchanged.
                            if (xModel.IsAPlusModel)
                            {
                                dTempValue = objImportVar.ShadowPrice;
                            }
                            else if (xModel.ModelType == (int)ModelTypeEnum.APEX | xModel.ModelType == (int)ModelTypeEnum.SimSuite)
                            {
                                strReturnedMsg = CxsUtils.GetHEOVarShadowPrice(xModel, varVar, ref dTempValue);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    return;
                                }
                            }

                            // A shadow price equal to m_RMiss is written as -9999 without unit
                            // conversion.
                            if (dTempValue == m_RMiss)
                            {
                                dShadowValue = -9999.0;
                                TTValue = (float)dShadowValue;
                            }
                            else
                            {
                                if (xModel.IsAPlusModel)
                                {
                                    dShadowValue = objImportVar.ShadowPrice;
                                }
                                else if (xModel.ModelType == (int)ModelTypeEnum.APEX | xModel.ModelType == (int)ModelTypeEnum.SimSuite)
                                {
                                    dShadowValue = dTempValue;
                                }
                                else
                                {
                                    dShadowValue = 1.0E+35;
                                }

                                // Conversion and the tag write are both skipped for IsAUModel and
                                // IsACMAMRModel models, so those models never update the shadow
                                // price tag.
                                if ((!xModel.IsAUModel && !xModel.IsACMAMRModel))
                                {
                                    strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng, (float)dShadowValue,
                                        out TTValue);
                                    if (!string.IsNullOrEmpty(strReturnedMsg))
                                    {
                                        ostat = -104;
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                        strReturnedMsg = "";

                                        return;
                                    }
                                }
                            }

                            if ((!xModel.IsAUModel && !xModel.IsACMAMRModel))
                            {
                                objValueObj = objTagInEng.ValueObjects["0"];

                                // Assume valid
                                objValueObj.Status = 0;
                                // At this point TTValue is either -9999 for a missing price or the
                                // converted shadow price.
                                objValueObj.Value = TTValue;

                                AddTIDToHashSet(xModel.HsCase2OutputTID, iSHADOWPRID);
                                Monitor.Enter(Lstio.monitorSyncObject);
                                try
                                {
                                    Lstio.apo_lstwfl(iSHADOWPRID, ostatus);
                                }
                                finally
                                {
                                    Monitor.Pulse(Lstio.monitorSyncObject);
                                    Monitor.Exit(Lstio.monitorSyncObject);
                                }

                                strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    return;
                                }
                            }
                        }

                        iAConID = varVar.ActiveConstraint;

                        if (iAConID != 0)
                        {
                            strKey = iAConID.ToString();
                            objTagInEng = m_dicTIDTagInEng[strKey];
                            objValueObj = objTagInEng.ValueObjects["0"];

                            // Assume valid
                            objValueObj.Status = 0;

                            // The active bound comes from the APlus variable or, for APEX and
                            // SimSuite, from CxsUtils as an integer cast to ASCActiveBound.
                            // ConstrainTypeAP2AOL then maps it to the value stored on the tag.
                            if (xModel.IsAPlusModel)
                            {
                                constraintEnum = objImportVar.ActiveBound;
                            }
                            else if (xModel.ModelType == (int)ModelTypeEnum.APEX | xModel.ModelType == (int)ModelTypeEnum.SimSuite)
                            {
                                strReturnedMsg = CxsUtils.GetHEOVarActiveBound(xModel, varVar, ref iActiveCaseType);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    return;
                                }

                                constraintEnum = (ASCActiveBound)iActiveCaseType;
                            }
                            if ((!xModel.IsAUModel && !xModel.IsACMAMRModel))
                            {
                                objValueObj.Value = ConstrainTypeAP2AOL(constraintEnum);

                                AddTIDToHashSet(xModel.HsCase2OutputTID, iAConID);
                                Monitor.Enter(Lstio.monitorSyncObject);
                                try
                                {
                                    Lstio.apo_lstwfl(iAConID, ostatus);
                                }
                                finally
                                {
                                    Monitor.Pulse(Lstio.monitorSyncObject);
                                    Monitor.Exit(Lstio.monitorSyncObject);
                                }

                                strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    return;
                                }
                            }
                        }

                        // Write out full case results if needed
                        if (OutputFullCaseResultAtEndOfCase2(xModel))
                        {
                            // Full-case results are written at the end of the RTO case only when
                            // OutputFullCaseResultAtEndOfCase2 allows it. The converted model
                            // value goes to FCaseOutTag.
                            iOutTagID = varVar.FCaseOutTag;
                            if (iOutTagID != 0)
                            {
                                strKey = iOutTagID.ToString();
                                objTagInEng = m_dicTIDTagInEng[strKey];
                                objValueObj = objTagInEng.ValueObjects["0"];

                                // Assume valid
                                objValueObj.Status = 0;

                                strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng, tmpValueSingle,
                                    out TTValue);
                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    ostat = -104;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                    strReturnedMsg = "";

                                    return;
                                }

                                objValueObj.Value = TTValue;

                                AddTIDToHashSet(xModel.HsCase2OutputTID, iOutTagID);
                                Monitor.Enter(Lstio.monitorSyncObject);
                                try
                                {
                                    Lstio.apo_lstwfl(iOutTagID, ostatus);
                                }
                                finally
                                {
                                    Monitor.Pulse(Lstio.monitorSyncObject);
                                    Monitor.Exit(Lstio.monitorSyncObject);
                                }
                                strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                                if (!string.IsNullOrEmpty(strReturnedMsg))
                                {
                                    return;
                                }
                            }
                        }
                    }

                    //Off-Line
                    if (iCase == 3 & iPhase == 6)
                    {
                        // The off-line write sends the model value to FCaseOutTag and records the
                        // ID in HsFullCaseOutputTID rather than in the case-2 set.
                        iOutTagID = varVar.FCaseOutTag;

                        if (iOutTagID != 0)
                        {
                            strKey = iOutTagID.ToString();
                            objTagInEng = m_dicTIDTagInEng[strKey];

                            objValueObj = objTagInEng.ValueObjects["0"];

                            // Assume valid
                            objValueObj.Status = 0;
                            strReturnedMsg = m_TheStaticProjInfo.theUnitsGroup.UnitConversion(varVar, objTagInEng, tmpValueSingle,
                                out TTValue);
                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                ostat = -104;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strReturnedMsg, true);
                                strReturnedMsg = "";

                                return;
                            }

                            objValueObj.Value = TTValue;

                            AddTIDToHashSet(xModel.HsFullCaseOutputTID, iOutTagID);
                            Monitor.Enter(Lstio.monitorSyncObject);
                            try
                            {
                                Lstio.apo_lstwfl(iOutTagID, ostatus);
                            }
                            finally
                            {
                                Monitor.Pulse(Lstio.monitorSyncObject);
                                Monitor.Exit(Lstio.monitorSyncObject);
                            }
                            strReturnedMsg = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);

                            if (!string.IsNullOrEmpty(strReturnedMsg))
                            {
                                return;
                            }
                        }
                    }
                }

                // Clean Up COM Objects
                objImportVar = null;
                // The COM references are dropped once every variable has been mapped.
                objSimContainer = null;

                // The experiment built up in the loop is added to the simulation only after every
                // variable has been weighted. Any early return skips this step.
                if (SourceTagProcessingSetting == SourceTagProcessingEnum.DataReconOnly)
                {
                    AppContainer.AddExperiment(AspenTechApplication);
                }
            }

            catch (Exception ex)
            {
                // Any exception is turned into message text so that the finally block can append
                // the routine name and rethrow it as a plain Exception.
                strReturnedMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            finally
            {
                //ALWAYS output "Aspen OnLine Complete Model variable updates from DCS" to the Journal file.
                while (true)
                {
                    // A pending message is rethrown at the top of this loop. A journal failure
                    // therefore reports itself by continuing back to the top, and success on the
                    // last line breaks out. A throw here also skips the report move below.
                    if (strReturnedMsg.Length > 0)
                    {
                        strReturnedMsg = strReturnedMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                        //Return error information in an error.
                        throw (new Exception(strReturnedMsg));
                    }

                    // The write phase wrote no journal header, so no footer is written for it
                    // either.
                    if (aUBlock)
                    {
                        break;
                    }

                    strReturnedMsg = JournalComment(xModel, "--");
                    if (!string.IsNullOrEmpty(strReturnedMsg))
                        continue;

                    strReturnedMsg = JournalComment(xModel, "-- Aspen OnLine Complete Model variable updates from DCS --");
                    if (!string.IsNullOrEmpty(strReturnedMsg))
                        continue;

                    strReturnedMsg = JournalComment(xModel, "--");
                    if (!string.IsNullOrEmpty(strReturnedMsg))
                        continue;

                    strReturnedMsg = JournalComment(xModel, "}}APO-PD");
                    if (string.IsNullOrEmpty(strReturnedMsg))
                        break;
                }

                //Move Report file to output
                if ((ostat == 0))
                {
                    // The report is moved to output only when ostat is still 0 and this is the
                    // write phase of the RTO or off-line case. A failure sets ostat -65 and is
                    // logged.
                    if (iCase == 2 & iPhase == 6 || iCase == 3 & iPhase == 6)
                    {
                        MoveRpt(xModel, iCase, iPhase, out iReturn_Status);
                        if (iReturn_Status != 0)
                        {
                            ostat = -65;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ProblemGeneratingMoveReport, true);
                        }
                    }
                }
            }
        }
        #endregion ExIOMap
    }
    #endregion EngineDLLAppContent
}
