/*
 * Runs one optimization cycle for a model and coordinates engine runs through a shared lock file.
 * RTORunner prepares the online model folder and builds a fresh RTOSolution. It initializes the
 * solver when needed, finishes any pending line-out and starts the cycle. For each case it starts,
 * solves, spawns the post-solution command, classifies the solver status and ends the case.
 * Labeled jumps then report status, end the cycle and tear down by model type. Static fields carry
 * state between these steps: m_RTOSolution, m_RTO_Status, m_UserPhase, m_GoToFlag and m_EO_Killed.
 * ConstrainTypeAP2AOL maps solver bound kinds to engine constraint codes. WaitForOtherProject,
 * CreateLock and ClearLock share one lock file in the executable folder.
 */
using System;
using AOLUtils;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using AOLDUtilM;
using AOLLocalization.Properties;
using ASCClassLib380;
using System.Linq;
//Project client
using static AOLUtils.AppContentBase;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region RTO Routines

        /// <summary>
        /// Control moves forward through labels rather than returns. An error with m_GoToFlag other
        /// than -1 jumps to BeforeReportingCycleError, which still writes the status signal and
        /// calls EndCycle. An error with m_GoToFlag equal to -1 jumps to FatalError, which skips
        /// EndCycle and calls OnFatalError. Every path, including the missing-file exit, ends at
        /// AllDone, which tears down by model type and calls OnRunnerExit. Within this method
        /// SuccessRun and NotifiedObject are not read or assigned.
        /// </summary>
        static public void RTORunner(ref IEngModel xModel, string ClientID, ref IModelRunCallBackAgent NotifiedObject, ref bool SuccessRun)
        {
            string CmdLogFileName;

            string errmsg;
            string errdescr;

            string StatusMsg;

            string Msg1;
            int monitfail = 0;
            int CMntStatus = 0;

            float rjust;

            float e1;

            short istat = 0;

            float e2;
            string pathName;

            int i;

            string dmsg;

            RTOCase xCase;

            int solStat = 0;
            string sSlvMsg = "";

            List<short> mySolModeActionList;
            List<string> myCaseCommandList;
            float ApoStatus;
            bool myRunSuccesful = false;
            ModelTypeEnum localModelType = (ModelTypeEnum) xModel.ModelType;

            m_RTOModelName = xModel.ModelName;  //Used in HEO scripts
            // Full path of the model file inside the online model folder. Its existence is checked
            // below, and if it is absent the cycle is skipped.
            string OnDirFolderAndModelName = Path.Combine(xModel.OnDirModelFolder, xModel.ModelName);

            // These two calls run before the existence check, so they happen even when the model
            // file is missing and the cycle is abandoned.
            xModel.ClearEOOutputTIDHashSets();

            BackupFiles(xModel);

            if (m_CleanEOOnlDir == true) //this is per cycle
            {
                // The flag is cleared before deleting, so a single request triggers a single
                // clean. DelAPFiles is called up to three times, and the loop stops at the first
                // call that returns false.
                m_CleanEOOnlDir = false;
                bool Deleted = false;
                for (int j = 1; j <= 3; j++)
                {
                    Deleted = FileFolderUtils.DelAPFiles(xModel.OnDirModelFolder);
                    if (Deleted == false)
                    {
                        break;
                    }
                }
            }

            // A missing model file jumps to CycleDone, so no case runs and neither EndCycle nor
            // the SigApoStatus write happens. The model-type teardown and OnRunnerExit at AllDone
            // still run.
            if (File.Exists(OnDirFolderAndModelName) == false)
            {
                errmsg = string.Format(Resources.ErrorDoesNotExist, OnDirFolderAndModelName);
                WriteEngineLog(errmsg);
                MessageToClientPanels(errmsg);
                goto CycleDone;
            }

            try //APEngine
            {
                if (m_RTOSolution != null)
                {
                    // The old solution is dropped before the new one is built. If the constructor
                    // throws, m_RTOSolution stays null, and the failure handling below falls back
                    // to setting m_RTO_Status instead of FailStatus.
                    m_RTOSolution = null;
                }
                m_RTOSolution = new RTOSolution(xModel.ModelName);
                m_RTO_Status = GlobalConstants.ModelRunStatusEnum.EONotApplicable;  //This is set in various points in the APCOREEngine routines but this section covers those few instances when it is the initialization that has a problem
                m_RTOSolution.FailStatus = m_RTO_Status;
                m_RTOSolution.ModelPath = xModel.OnDirModelFolder;
                m_RTOSolution.ModelID = xModel.ModelID;
                m_RTOSolution.HistRoot = xModel.HistoryRoot;
                m_RTOSolution.NCases = xModel.NumberOfCases;

                // For HEO models a missing CxsCase forces reinitialization, and for ACM AMR or AU
                // models a missing AMObj does the same. A lost solver handle is therefore rebuilt
                // even if RTOInitialized was true.
                if (xModel.ModelType == (short)ModelTypeEnum.APlusHeo || xModel.ModelType == (short)ModelTypeEnum.AsmHeo)
                {
                    if (xModel.CxsCase == null)
                    {
                        xModel.RTOInitialized = false;
                    }
                }
                else if (xModel.IsACMAMRModel || xModel.IsAUModel)
                {
                    if (xModel.AMObj == null)
                    {
                        xModel.RTOInitialized = false;
                    }
                }

                if (!xModel.RTOInitialized)
                {

                    // Writes the setup-connect status to the SigApoStatus signal before
                    // initialization starts.
                    ApoStatus = (float)GlobalConstants.APCServerStatus.APCServerSetupConnect;
                    AOLSigIO((int)GlobalConstants.IoReadOption.Write, null, "SigApoStatus", ref ApoStatus, out monitfail);  //SigApoStatus

                    MessageToClientPanels(string.Format(Resources.InitializingEOModel, xModel.ModelName));
                    InitializeRTO(ref xModel, ref monitfail);
                    // A nonzero monitfail from InitializeRTO is reported through Do_Err. Routing
                    // then follows the m_GoToFlag rule used after every failing step in this
                    // method.
                    if (monitfail != 0)   // initialized ...report it and exit
                    {
                        Do_Err(1, GlobalConstants.MonitorErrInitializing, monitfail, Resources.ProblemInitializingSolver, "", out CMntStatus);
                        if (m_GoToFlag != -1)
                        {
                            goto BeforeReportingCycleError;
                        }
                        goto FatalError;
                    }
                    MessageToClientPanels(Resources.EOModelInitializationFinished);
                }

                if (m_FinishPreviousLineOut == true)
                {
                    // A negative m_EndLineOut means the line-out end time is not yet known, so it
                    // is read from the run-info database. On a database error the message is
                    // logged and shown, but LocalEndLineOut is still copied into m_EndLineOut.
                    if (m_EndLineOut < 0)
                    {
                        double LocalEndLineOut;
                        errmsg = SQLDBUtils.GetGlobalTimeStampByCN(RunInfoDBUtils.m_cnRunInfoDBSQL, GlobalConstants.LineOutDirFormat.LineOutEnd.ToString(), out LocalEndLineOut);
                        if (errmsg != "")
                        {
                            errmsg = errmsg + "\r\nRoutine= " + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, errmsg, true);
                            MessageToClientPanels(errmsg); errmsg = "";
                        }
                        m_EndLineOut = LocalEndLineOut;
                    }
                    // OLE automation dates count days, so multiplying by 1440 gives the minutes
                    // remaining. For example, an end time 0.01 day ahead gives 14.4 minutes.
                    // AOL_LineOut runs only when time remains.
                    e1 = (float)(((m_EndLineOut) - DateTime.Now.ToOADate()) * 1440.0);
                    if (e1 > 0)
                    {
                        // Pushes the run expiration 1000 days ahead, so the timer cannot expire
                        // while AOL_LineOut waits.
                        m_ModelRunEndTime = (float)(DateTime.Now.ToOADate() + 1000.0);  //This sets the expiration timer
                        ApoStatus = (float)GlobalConstants.APCServerStatus.Wait;
                        AOLSigIO((int)GlobalConstants.IoReadOption.Write, null, "SigApoStatus", ref ApoStatus, out monitfail);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, xModel.ModelName + string.Format(Resources.CompletingLineoutPeriodFromPreviousRunWillCheckForSteadyStateInApproximatelyMinutes, e1.ToString("###0.0")), true);
                        AOL_LineOut(xModel, e1, out monitfail);
                    }
                }
                m_FinishPreviousLineOut = false;  //Set this to false in any case independent of the result of AOL_LineOut


                MessageToClientPanels(xModel.ModelName + ": " + Resources.StartingCycle);
                MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.RTORunnerJustBeforeCallingStartCycle, true);
                // StartCycle must succeed before any case runs. A nonzero CMntStatus leaves
                // without touching cases.
                StartCycle(xModel, xModel.WatchDog, out CMntStatus);
                if (CMntStatus != 0)
                {
                    if (m_GoToFlag != -1)
                    {
                        goto BeforeReportingCycleError;
                    }
                    goto FatalError;
                }

                MessageToClientPanels(xModel.ModelName + ": " + Resources.CycleStarted);
                // Cases are numbered from 1 and looked up in RTOCaseCol by their number as a
                // string key. With zero cases the loop body never runs, and control falls to
                // BeforeReportingCycleError with the zero status from StartCycle, which goes
                // straight to nextStep.
                for (i = 1; i <= xModel.NumberOfCases; i++)
                {
                    if (i == 1)
                    {
                        // Timeouts are in minutes and OLE dates in days, hence the division by
                        // 1440. For example, m_Case1TimeOut of 30 sets the end time about 0.0208
                        // day from now. Case 1 uses its own timeout and all later cases share
                        // m_Case2TimeOut.
                        m_ModelRunEndTime = (DateTime.Now.ToOADate() + (m_Case1TimeOut / 1440.0));
                    }
                    else
                    {
                        m_ModelRunEndTime = (DateTime.Now.ToOADate() + (m_Case2TimeOut / 1440.0));
                    }

                    // m_UserPhase records the current case so the error paths after the loop know
                    // which failure status to set.
                    m_UserPhase = (short)i;
                    xCase = (RTOCase)xModel.RTOCaseCol[i.ToString()];

                    // The full case runs only when all of these hold: case 2 is an optimization
                    // case, FullCase is On or FullCaseOnForAllCycles, the X-file DCS write is not
                    // Off, and reads are not suppressed. When FullCase is FullCaseOnForAllCycles,
                    // the ramping and full-results checks are bypassed. Any failed check skips the
                    // case without an error status.
                    if (i == GlobalConstants.Case_3)
                    {
                        bool FullCaseRunFlag = true;
                        string FullCaseOffReasonStr = "";
                        if (((RTOCase)xModel.RTOCaseCol[GlobalConstants.Case_2]).SolMode != (short)GlobalConstants.SolutionModeEnumMod.Optimization)
                        {
                            FullCaseRunFlag = false;
                            FullCaseOffReasonStr = Resources.FullCaseWillNotBeRunBecauseCase2IsNotAnOptimizationCase;
                            MessageToClientPanels(FullCaseOffReasonStr);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, FullCaseOffReasonStr, true);
                        }
                        else if (xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.On && xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.FullCaseOnForAllCycles)
                        {
                            FullCaseRunFlag = false;
                        }

                        if (FullCaseRunFlag == true && xModel.XFileCase2DCSWrf == (short)GlobalConstants.XFileCase2DCSWrfEnum.Off)
                        {
                            FullCaseOffReasonStr = Resources.FullCaseONButCannotBeRunBecauseRequiredXFileOpt_dcsXSaveTurnedOff;
                            MessageToClientPanels(FullCaseOffReasonStr);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, FullCaseOffReasonStr, true);
                            FullCaseRunFlag = false;
                        }

                        if (FullCaseRunFlag == true && m_RWSup == (short)GlobalConstants.RWSupEnum.DCSReadRW)
                        {
                            FullCaseOffReasonStr = Resources.FullCaseONButNotRunDueReadSuppress;
                            MessageToClientPanels(FullCaseOffReasonStr);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, FullCaseOffReasonStr, true);
                            FullCaseRunFlag = false;
                        }

                        if (FullCaseRunFlag == true && m_RTOSolution.SolImplememted == (short)GlobalConstants.SolutionImplementFlagEnum.AOLNotWriteXFile_XSaveRampSovleOff && xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.Off && xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.FullCaseOnForAllCycles)
                        {
                            FullCaseOffReasonStr = Resources.FullCaseONButNotRunDueToNoRamping;
                            MessageToClientPanels(FullCaseOffReasonStr);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, FullCaseOffReasonStr, true);
                            FullCaseRunFlag = false;
                        }

                        if (FullCaseRunFlag == true && xModel.FulReq == (short)GlobalConstants.FullResultsRequirementEnum.Off && xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.Off && xModel.FullCase != (short)GlobalConstants.FullCaseFlagEnum.FullCaseOnForAllCycles)
                        {
                            FullCaseOffReasonStr = Resources.FullCaseONButNotRequired + "\r\n" +Resources.FullResultsWrittenWithOptimizeCase;
                            MessageToClientPanels(FullCaseOffReasonStr);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, FullCaseOffReasonStr, true);
                            FullCaseRunFlag = false;
                        }

                        if (FullCaseRunFlag == false)
                        {
                            continue; // go on to ending the cycle
                        }
                    }

                    MessageToClientPanels(string.Format(Resources.StartingCase, i.ToString()));
                    // StartCase can succeed while the user kills the run. Both outcomes are
                    // checked, and a kill is turned into the user-killed code so it is handled as
                    // a cycle error.
                    StartCase(ref xModel, (short)i, ref istat, out CMntStatus);
                    if (CMntStatus != 0)
                    {
                        if (m_GoToFlag != -1)
                        {
                            goto BeforeReportingCycleError;
                        }
                        goto FatalError;
                    }
                    else if (m_EO_Killed == true)
                    {
                        CMntStatus = (int)GlobalConstants.MonitorAPErrEnum.MonitorErrUserKilled;
                        goto BeforeReportingCycleError;
                    }
                    MessageToClientPanels(string.Format(Resources.CaseStarted, i.ToString()));

                    MessageToClientPanels(Resources.Solving);
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner - before Solve  --- slvstat = {0}", solStat));
                    // Solve returns solStat and the solver message sSlvMsg, which are used after
                    // the post-solution command to classify the outcome. A kill during the solve
                    // is checked right away.
                    Solve(xModel, (short)i, ref istat, out sSlvMsg, out solStat);
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner -  after Solve  --- slvstat = {0}", solStat));
                    if (m_EO_Killed == true)
                    {
                        CMntStatus = (int)GlobalConstants.MonitorAPErrEnum.MonitorErrUserKilled;
                        goto BeforeReportingCycleError;
                    }

                    CmdLogFileName = m_RTOSolution.ModelPath;
                    StatusMsg = xCase.CaseCommand;
                    // The command log lives in the model folder under the case's own log file
                    // name. All spawned commands for this case write there.
                    CmdLogFileName = Path.Combine(CmdLogFileName, xCase.CmdLogFileName);

                    // An empty case command means nothing is spawned, and the outcome rests on
                    // solStat alone.
                    if (StatusMsg != "")
                    {
                        // For these model types one command is spawned. It is the case command, a
                        // space, and the degree-of-freedom type that GetSolModeStr derives from
                        // the case's solution mode and flag. A " T" or " F" marker for solve
                        // success or failure is passed alongside.
                        if (xModel.IsAPlusModel || xModel.IsACMAMRModel || xModel.IsAUModel)
                        {
                            string localDofType;
                            FileFolderUtils.GetSolModeStr(xCase.SolMode, xCase.CaseFlag, out localDofType, out pathName);

                            StatusMsg = StatusMsg + " ";
                            StatusMsg = StatusMsg + localDofType;

                            string localSuccessFailString;
                            if (solStat == 0)
                                localSuccessFailString = " T";
                            else
                                localSuccessFailString = " F";

                            dmsg = string.Format(Resources.Spawning, StatusMsg) + localSuccessFailString + "\r\n " + string.Format(Resources.OutputTo) + CmdLogFileName;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, dmsg, true);

                            // ExecuteBat returning any text counts as a spawn failure (monitfail
                            // 1). That failure is treated as an error only when the solve itself
                            // succeeded.
                            monitfail = ExecuteBat(StatusMsg, localSuccessFailString, xModel.OnDirModelFolder, CmdLogFileName) == "" ? 0 : 1;

                            if (solStat == 0 && monitfail != 0)
                            {
                                Do_Err((int)GlobalConstants.MsgSuppFlags.NOALARM,
                                    GlobalConstants.MonitorErrSpawning, monitfail, " ERROR spawning post solution command", "", out CMntStatus);
                                if (m_GoToFlag != -1)
                                {
                                    goto BeforeReportingCycleError;
                                }
                                goto FatalError;

                            }
                        }
                        else
                        {
                            if (xModel.ModelType == (short)ModelTypeEnum.APlusHeo || xModel.ModelType == (short)ModelTypeEnum.AsmHeo)
                            {
                                // HEO models translate the case's HEO solution mode into one mode
                                // per top-level subflowsheet. A translation error is only logged,
                                // and the command split continues.
                                errmsg = HEOSolModeToOOMFSolMode(xModel, xCase.HEOSolMode, out mySolModeActionList);
                                if (errmsg != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, errmsg, true);
                                    errmsg = "";
                                }

                                // DecodeCaseCommand splits the case command into a list indexed
                                // like HEOTopLevelSubflowsheetList. If decoding reports an error,
                                // nothing is spawned for this case.
                                errmsg = DecodeCaseCommand(xModel, StatusMsg, out myCaseCommandList);
                                if (errmsg == "")
                                {
                                    for (int localIndex = 0; localIndex < xModel.HEOTopLevelSubflowsheetList.Count; localIndex++)
                                    {
                                        if (myCaseCommandList != null)
                                        {
                                            // Each non-blank entry becomes a command of the entry,
                                            // the subflowsheet name and the DOF type for that
                                            // subflowsheet's mode. Blank entries are skipped, so a
                                            // subflowsheet can have no post-solution step.
                                            StatusMsg = myCaseCommandList[localIndex];

                                            if (!String.IsNullOrWhiteSpace(StatusMsg))
                                            {
                                                string localDofType;
                                                FileFolderUtils.GetSolModeStr(mySolModeActionList[localIndex], xCase.CaseFlag, out localDofType, out pathName);

                                                StatusMsg = StatusMsg + " ";
                                                StatusMsg = StatusMsg + xModel.HEOTopLevelSubflowsheetList[localIndex];
                                                StatusMsg = StatusMsg + " ";
                                                StatusMsg = StatusMsg + localDofType;

                                                string localSuccessFailString;
                                                if (solStat == 0)
                                                    localSuccessFailString = " T";
                                                else
                                                    localSuccessFailString = " F";

                                                dmsg = string.Format(Resources.Spawning, StatusMsg) + localSuccessFailString + "\r\n " + string.Format(Resources.OutputTo) + CmdLogFileName;
                                                MessageUtils.LogMessageToEngineLog(m_fnEngine, dmsg, true);

                                                monitfail = ExecuteBat(StatusMsg, localSuccessFailString, xModel.OnDirModelFolder, CmdLogFileName) == "" ? 0 : 1;

                                                if (solStat == 0 && monitfail != 0)
                                                {
                                                    Do_Err((int)GlobalConstants.MsgSuppFlags.NOALARM,
                                                        GlobalConstants.MonitorErrSpawning, monitfail, " ERROR spawning post solution command", "", out CMntStatus);
                                                    if (m_GoToFlag != -1)
                                                    {
                                                        goto BeforeReportingCycleError;
                                                    }
                                                    goto FatalError;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner - after post case command  --- slvstat = {0}", solStat));
                    //now we know the solution status from the solution command

                    monitfail = solStat;

                    if (monitfail < 0)
                    {
                        // The failure status is chosen from m_UserPhase, so case 1, case 2 and the
                        // full case each record their own failed state on the solution.
                        if (m_UserPhase == GlobalConstants.Case_1)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle1SolFailed;
                        }
                        else if (m_UserPhase == GlobalConstants.Case_2)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle2SolFailed;
                        }
                        else if (m_UserPhase == GlobalConstants.Case_3)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.FullSolFailed;
                        }
                        StatusMsg = string.Format(Resources.ProblemDuringSolverSolutionProcessingCase, i.ToString());
                        Do_Err((int)GlobalConstants.MsgSuppFlags.NOALARM,
                            GlobalConstants.MonitorErrProcessingSolution, monitfail, StatusMsg, "", out CMntStatus);

                        MessageToClientPanels(string.Format(Resources.ProblemDuringSolverSolutionProcessingCase, i.ToString()));
                        if (m_GoToFlag != -1)
                        {
                            goto BeforeReportingCycleError;
                        }
                        goto FatalError;
                    }
                    else if (monitfail > 0)
                    {
                        if (m_UserPhase == GlobalConstants.Case_1)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle1SolFailed;
                        }
                        else if (m_UserPhase == GlobalConstants.Case_2)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle2SolFailed;
                        }
                        else if (m_UserPhase == GlobalConstants.Case_3)
                        {
                            m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.FullSolFailed;
                        }
                        // Cases 1 and 2 get a numbered message and the full case gets its own
                        // text. The solver message is appended in quotes, or the unspecified-error
                        // text when the solver gave none.
                        if (i < GlobalConstants.Case_3)
                        {
                            StatusMsg = string.Format(Resources.CaseFailedDueTo, i.ToString());
                        }
                        else
                        {
                            StatusMsg = Resources.FullCaseFailedDueTo;
                        }
                        if (sSlvMsg != "")
                        {
                            StatusMsg = StatusMsg + "\"" + sSlvMsg + "\"";
                        }
                        else
                        {
                            StatusMsg = StatusMsg + " " + Resources.UnspecifiedSolverError;
                        }
                        MessageToClientPanels(StatusMsg);
                        Do_Err((int)GlobalConstants.MsgSuppFlags.SHOWALARM, GlobalConstants.MonitorErrSolving, monitfail, StatusMsg, sSlvMsg, out CMntStatus);

                        if (m_GoToFlag != -1)
                        {
                            goto BeforeReportingCycleError;
                        }
                        goto FatalError;
                    }
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner - after misc fail checks  --- stat = {0}", monitfail));

                    //now monitfail.status>=0 -- solution was successful 
                    MessageToClientPanels(Resources.FinishedSolution);

                    int cmntStatus1;
                    // monitfail is zero at this point, so EndCase always receives a success status
                    // from this loop.
                    cmntStatus1 = monitfail;

                    MessageToClientPanels(string.Format(Resources.EndingCase, i.ToString()));
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner - before EndCase  --- cmstat = {0}", cmntStatus1));
                    // EndCase can fail or be interrupted by a kill, each handled like StartCase
                    // above.
                    EndCase(xModel, (short)i, cmntStatus1, ref istat, out CMntStatus);
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner -  after EndCase  --- cmstat = {0}", cmntStatus1));
                    System.Diagnostics.Trace.WriteLine(string.Format("In APEORunnerMod.APEORunner -  after EndCase  ---   stat = {0}", monitfail));
                    if (CMntStatus != 0)
                    {
                        if (m_GoToFlag != -1)
                        {
                            goto BeforeReportingCycleError;
                        }
                        goto FatalError;
                    }
                    else if (m_EO_Killed == true)
                    {
                        CMntStatus = (int)GlobalConstants.MonitorAPErrEnum.MonitorErrUserKilled;
                        goto BeforeReportingCycleError;
                    }

                    MessageToClientPanels(string.Format(Resources.CaseEnded, i.ToString()));

                    if (i == GlobalConstants.Case_1)
                    {
                        //Check for Execution Time Exceeding specified Threshold
                        xCase = (RTOCase)xModel.RTOCaseCol[i.ToString()];
                        // OLE dates are in days and the limit is in minutes, so both are converted
                        // to seconds. For example, a 10 minute limit gives 600 seconds, and a case
                        // started 0.01 day ago ran 864 seconds and trips the check. CMntStatus is
                        // still zero from EndCase here, so the jump lands on case 0 and goes to
                        // nextStep. The remaining cases are skipped with no failure status
                        // written, and the cycle ends normally.
                        int localCase1ExecTime = (int)((DateTime.Now.ToOADate() - xCase.CaseStartTime) * 86400);  //seconds
                        int localCase1MaxExecTime = (int)(m_Case1MaxExecTime * 60);  //seconds
                        if(localCase1ExecTime > localCase1MaxExecTime)
                        {
                            dmsg = string.Format(Resources.Case1ExecutionTimeSecondsExceedsMaximumSpecifiedSeconds,localCase1ExecTime.ToString(),localCase1MaxExecTime.ToString());
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, dmsg, true);
                            MessageToClientPanels(dmsg);
                            goto BeforeReportingCycleError;
                        }

                        //Check for Proc(2) being valued
                        if (SigDefined("SigProcCase2", xModel))   //SigProcCase2
                        {
                            rjust = 0;
                            AOLSigIO((int)GlobalConstants.IoReadOption.ReadOptional, xModel, "SigProcCase2", ref rjust, out monitfail);

                            if (monitfail != 0)
                            {
                                StatusMsg = Resources.ProblemReadingSigProcCase2;
                                Do_Err((int)GlobalConstants.MsgSuppFlags.NOALARM,
                                    GlobalConstants.MonitorErrReadingProc2, monitfail, StatusMsg, "", out CMntStatus);

                                MessageToClientPanels(StatusMsg);
                                if (m_GoToFlag != -1)
                                {
                                    goto BeforeReportingCycleError;
                                }
                                goto FatalError;
                            }
                            else if (rjust == 0)
                            {
                                StatusMsg = Resources.SigProcCase2HasAValueOfZero;
                                MessageToClientPanels(StatusMsg);
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, StatusMsg, true);
                                goto BeforeReportingCycleError;
                            }
                        }
                    }
                } // End of for
            } // End of Try --APEngine
            catch (Exception e)
            {
                // The exception text and routine name are logged only when the run was not killed.
                // Only in that branch is CMntStatus set to MonitorErrVariable, so after a kill it
                // keeps its last value.
                errmsg = e.Message + "\r\n" + e.StackTrace;
                errdescr = "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                errmsg = errmsg + errdescr;

                if (m_EO_Killed == false) // if the EO model was killed, don't log this message
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, errmsg, true);
                    CMntStatus = (int)GlobalConstants.MonitorAPErrEnum.MonitorErrVariable;
                    MessageToClientPanels(errmsg);
                    Msg1 = "Simulator executables will be cleaned up and will be restarted at the beginning of the next cycle.";
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, Msg1, true);
                    MessageToClientPanels(Msg1);
                }
            }  // End of APEngine

        // Routes by the status left by the last step. Zero skips the failure bookkeeping and the
        // status write. Killed, timed-out and exception codes record a phase failure. Any other
        // code logs m_CycleMsg and only writes the status.
        BeforeReportingCycleError:

            switch (CMntStatus)
            {
                case 0:
                    goto nextStep;
                case (int)GlobalConstants.MonitorAPErrEnum.MonitorErrUserKilled:   // This case is when the simulator crashed but no RPC error was returned. You just froze
                case (int)GlobalConstants.MonitorAPErrEnum.MonitorErrOperationTimedOut:
                case (int)GlobalConstants.MonitorAPErrEnum.MonitorErrVariable:
                    break;
                default:
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, m_CycleMsg, true);
                    goto StopCycle;
            }

            // After an exception the engine is stopped, which leads to the simulator cleanup
            // announced in the catch block.
            if (CMntStatus == (int)GlobalConstants.MonitorAPErrEnum.MonitorErrVariable)
            {
                StopEngineB(false, false);
            }

            // When m_RTOSolution was never built, the phase failure goes to m_RTO_Status instead,
            // so StopCycle still has a status to report.
            if (m_UserPhase == GlobalConstants.Case_1)
            {
                if (m_RTOSolution == null)
                {
                    m_RTO_Status = GlobalConstants.ModelRunStatusEnum.Cycle1SolFailed;
                }
                else
                {
                    m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle1SolFailed;
                }
            }
            else if (m_UserPhase == GlobalConstants.Case_2)
            {
                if (m_RTOSolution == null)
                {
                    m_RTO_Status = GlobalConstants.ModelRunStatusEnum.Cycle2SolFailed;
                }
                else
                {
                    m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.Cycle2SolFailed;
                }
            }
            else if (m_UserPhase == GlobalConstants.Case_3)
            {
                if (m_RTOSolution == null)
                {
                    m_RTO_Status = GlobalConstants.ModelRunStatusEnum.FullSolFailed;
                }
                else
                {
                    m_RTOSolution.FailStatus = GlobalConstants.ModelRunStatusEnum.FullSolFailed;
                }
            }

        StopCycle:

            if (m_RTOSolution == null)
            {
                e2 = m_RTO_Status;
            }
            else
            {
                e2 = m_RTOSolution.FailStatus;
            }

            AOLSigIO((int)GlobalConstants.IoReadOption.Write, null, "SigApoStatus", ref e2, out monitfail);

        //After ACTCYCLE is signaled to indicate the end of an Engine Cycle, the client application should set APCSERVERStatus to MODELSOLVED if the model was successfully solved,
        //MODELNOTSOLVED(by default) if a solution was attempted but not yet completed within the allotted AOLDTLTWTimeOut time,
        //INFEASIBLE if the model could not be solved due to infeasibility,
        //or SOLVERERROR if some error has occured in the solution attempt.

        nextStep:

            MessageToClientPanels(xModel.ModelName + ": " + Resources.EndingCycle);
            // EndCycle receives CMntStatus by reference and reports its own result in monitfail.
            // Its result decides whether success is evaluated or the run is treated as fatal.
            EndCycle(xModel, ref CMntStatus, out monitfail);

            // A failed EndCycle is still tolerated when m_GoToFlag is not -1. Only when both fail
            // does control go to FatalError.
            if (monitfail == 0 || m_GoToFlag != -1) // we need to keep going through here
            {


                MessageToClientPanels(xModel.ModelName + ": " + Resources.CycleEnded);
                string myErrorMessage = "";
                short myReason = GlobalConstants.ModelRunStatusOffReasonEnumMod.UnspecifiedModelRunOffReason;

                // The model decides whether the run succeeded and, if not, why. Success leads to
                // the post-run wait, and failure passes the reason to PostFailedRunActions.
                myErrorMessage = xModel.IsRTORunSucessful(out myRunSuccesful, out myReason);
                if (myErrorMessage != "")
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, myErrorMessage, true);
                    MessageToClientPanels(myErrorMessage);
                    myErrorMessage = "";
                }
                if (myRunSuccesful == true)
                {
                    xModel.WaitAfterSuccesfulRun();
                }
                else
                {
                    xModel.PostFailedRunActions(ModelRunStatusEnum.EONotRunning, myReason);
                }
            }
            else
            {
                goto FatalError;
            }

        // Reached from the missing-file exit and by falling through after a completed cycle. The
        // FatalError path skips this reset of m_GoToFlag and m_CycleMsg.
        CycleDone:
            m_GoToFlag = 0;
            m_CycleMsg = "";
            goto AllDone;

        // OnFatalError then falls through to AllDone, so the teardown below runs on fatal paths
        // too.
        FatalError:

            OnFatalError(xModel, CMntStatus);

        AllDone:

            string retMsg;

            // These four model types have their application terminated after every cycle unless
            // the model is loaded once. HEO types terminate the CXS case instead.
            if (localModelType == ModelTypeEnum.CapOpenPlusUnitCE
                || localModelType == ModelTypeEnum.CapOpenPlusUnitVBK
                || localModelType == ModelTypeEnum.AMR_Mimelix
                || localModelType == ModelTypeEnum.ACMAMR)
            {
                if (xModel.LoadOnce == false)
                {
                    xModel.TerminateApp();
                }
            }
            else if (localModelType == ModelTypeEnum.APlusHeo || localModelType == ModelTypeEnum.AsmHeo)
            {
                // myRunSuccesful starts false and is set only after EndCycle. Any path that
                // skipped that evaluation therefore passes true as the first argument.
                retMsg = TerminateCxsCase(!myRunSuccesful, true, ref xModel, "0");
                if (retMsg.Length > 0)
                {
                    MessageUtils.WriteEngineLog(retMsg, m_fnEngine, m_MaxLogFileSize);
                    MessageToClientPanels(retMsg);
                }
            }

            // Called on every path through the method, including skipped and fatal cycles.
            xModel.OnRunnerExit(ClientID);
        }



        #endregion

        #region Utils

        /// <summary>
        /// Maps a solver active-bound kind to the engine's ConstrainType code, returned as a float.
        /// Values without a case map to NotConstrained, the same as ASC_BOUND_NONE. A caught
        /// exception is rethrown as a new Exception whose message carries the original text, stack
        /// trace and routine name.
        /// </summary>
        public static float ConstrainTypeAP2AOL(ASCActiveBound acBound)
        {
            string errmsg = "";
            float RetVal = 0.0f;

            try
            {
                switch (acBound)
                {
                    case ASCActiveBound.ASC_BOUND_ABS_HIGH:
                        RetVal = (float)ConstrainType.ConstrainHighAbsolute;
                        break;
                    case ASCActiveBound.ASC_BOUND_ABS_LOW:
                        RetVal = (float)ConstrainType.ConstrainLowAbsolute;
                        break;
                    case ASCActiveBound.ASC_BOUND_ABS_TOL:
                        RetVal = (float)ConstrainType.ConstrainAbsolute;
                        break;
                    case ASCActiveBound.ASC_BOUND_DEV_HIGH:
                        RetVal = (float)ConstrainType.ConstrainHighDeviation;
                        break;
                    case ASCActiveBound.ASC_BOUND_DEV_LOW:
                        RetVal = (float)ConstrainType.ConstrainLowDeviation;
                        break;
                    case ASCActiveBound.ASC_BOUND_DEV_TOL:
                        RetVal = (float)ConstrainType.ConstrainDeviation;
                        break;
                    case ASCActiveBound.ASC_BOUND_EXT_HIGH:
                        RetVal = (float)ConstrainType.ConstrainHighExtended;
                        break;
                    case ASCActiveBound.ASC_BOUND_EXT_LOW:
                        RetVal = (float)ConstrainType.ConstrainLowExtended;
                        break;
                    case ASCActiveBound.ASC_BOUND_JOB_HIGH:
                        RetVal = (float)ConstrainType.ConstrainHighJob;
                        break;
                    case ASCActiveBound.ASC_BOUND_JOB_LOW:
                        RetVal = (float)ConstrainType.ConstrainLowJob;
                        break;
                    case ASCActiveBound.ASC_BOUND_JOB_TOL:
                        RetVal = (float)ConstrainType.ConstrainJob;
                        break;
                    case ASCActiveBound.ASC_BOUND_NONE:
                        RetVal = (float)ConstrainType.NotConstrained;
                        break;
                    case ASCActiveBound.ASC_BOUND_SHIL:
                        RetVal = (float)ConstrainType.ConstrainShil;
                        break;
                    case ASCActiveBound.ASC_BOUND_SHUT:
                        RetVal = (float)ConstrainType.ConstrainShut;
                        break;
                    case ASCActiveBound.ASC_BOUND_SHUTIL:
                        RetVal = (float)ConstrainType.ConstrainShutil;
                        break;
                    default:
                        RetVal = (float)ConstrainType.NotConstrained;
                        break;
                }
            }
            catch (Exception e)
            {
                errmsg = e.Message + "\r\n" + e.StackTrace;
                
            }

            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(errmsg);
            }

            return RetVal;
        }
        



        #endregion

        #region Locking the run from other projects

        /// <summary>
        /// Creates an empty AOLEngine.Lock file in the executable folder. It returns quietly when
        /// the folder cannot be found or the file already exists. Errors are logged, not thrown.
        /// Unlike the other two lock routines, it does not check m_WaitForOtherProject.
        /// </summary>
        static public void CreateLock()
        {
            string errmsg = "";
            short stat = 0;
            string lockFileName;
            FileStream myStream = null;
            string AOLXeqDir = "";

            try
            {
                // create the lock file
                errmsg = AppUtils.GetAOLXeqDir(out AOLXeqDir);
                if (errmsg.Length > 0)
                {
                    goto AllDone;
                }

                lockFileName = Path.Combine(AOLXeqDir, "AOLEngine.Lock");

                if (File.Exists(lockFileName))

                {
                    goto AllDone;
                }

                // File.Create returns an open stream, which is closed at once. Only the file's
                // existence acts as the lock.
                myStream = File.Create(lockFileName);
                if (myStream != null)
                {
                    myStream.Close();
                    myStream = null;
                }
            }
            catch (Exception e)
            {
                errmsg = e.Message + "\r\n" + e.StackTrace;
            }
        // Closes the stream again for the case where an exception was thrown after the file was
        // created but before the close above.
        AllDone:

            //make sure the file is closed
            if (myStream != null)
            {
                myStream.Close();
                myStream = null;
            }

            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(string.Format(Resources.RoutineEIErrDescription, MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().ToString(), stat.ToString(), errmsg));
            }
        }
        /// <summary>
        /// Deletes the lock file only when m_WaitForOtherProject is set. A missing file is not an
        /// error, and failures are logged rather than thrown.
        /// </summary>
        static public void ClearLock()
        {
            //delete the lock file
            string errmsg = "";
            short stat = 0;
            string lockFileName;
            string AOLXeqDir = "";

            try
            {
                if (m_WaitForOtherProject == false)
                {
                    goto AllDone;
                }

                errmsg = AppUtils.GetAOLXeqDir(out AOLXeqDir);
                if (errmsg.Length > 0)
                {
                    goto AllDone;
                }

                lockFileName = Path.Combine(AOLXeqDir, "AOLEngine.Lock");

                if (File.Exists(lockFileName) == false)
                {
                    goto AllDone;
                }

                File.Delete(lockFileName);
            }
            catch (Exception e)
            {
                errmsg = e.Message + "\r\n" + e.StackTrace;
            }
        AllDone:

            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(string.Format(Resources.RoutineEIErrDescription, MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().ToString(), stat.ToString(), errmsg));
            }
        }
        /// <summary>
        /// Does nothing unless m_WaitForOtherProject is set. With no lock file it creates one at
        /// once. Otherwise it polls until the other run deletes the file and then takes the lock.
        /// </summary>
        static public void WaitForOtherProject()
        {
            string errmsg = "";
            short stat = 0;
            string lockFileName;
            string AOLXeqDir = "";
            int mwaitTime;
            int i;

            try
            {
                if (m_WaitForOtherProject == false)
                {
                    goto AllDone;
                }

                errmsg = AppUtils.GetAOLXeqDir(out AOLXeqDir);
                if (errmsg.Length > 0)
                {
                    goto AllDone;
                }

                lockFileName = Path.Combine(AOLXeqDir, "AOLEngine.Lock");

                if (File.Exists(lockFileName) == false)
                {
                    CreateLock();
                    goto AllDone;
                }

                // Polls twice a second, so m_MaximumWaitTime is in seconds. For example, 60 gives
                // 120 polls of 500 ms. If the file never disappears, a timeout message is logged
                // and the method returns without creating the lock.
                mwaitTime = 2 * m_MaximumWaitTime;
                for (i = 0; i < mwaitTime; i++)
                {
                    System.Threading.Thread.Sleep(500);

                    if (File.Exists(lockFileName) == false)
                    {
                        CreateLock();
                        goto AllDone;
                    }
                }

                WriteEngineLog("Routine: " + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + ".  " + string.Format(Resources.MaximumWaitingTimeExceeded, m_MaximumWaitTime.ToString()));
            }
            catch (Exception e)
            {
                errmsg = e.Message + "\r\n" + e.StackTrace;
            }
        AllDone:

            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(string.Format(Resources.RoutineEIErrDescription, MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().ToString(), stat.ToString(), errmsg));
            }
        }

        #endregion
    }
}
