/*
 * Runs one model through the CXS case interface and reports the outcome either to the client that
 * asked for it or to the engine's own run path. CxsRunner opens the model case or reuses an open
 * one. For a dynamic case it first advances the model to wall-clock time, then writes tag values
 * into model variables and starts a solve chosen by model type and run type. It waits for the
 * solve, checks convergence, copies results back to tags and moves save copies into a dated
 * history folder. Every step sits in a do/while(false) block, so a failing step breaks straight to
 * a shared epilogue that writes output files, terminates the case, restores the model backup and
 * notifies the client and the model. The fields m_CxsSolverFailed, m_CxsSolverCompleted and
 * m_RunningHYSYSObject hold run state that this method sets and that wait helpers receive or read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using AOLUtils;
using AOLServiceDLL;
using WelviNor;
using AspenTech.AspenCxs;
using APConnect;
using APSERVERDLLLib;
using static AOLUtils.FileFolderUtils;
using System.Security;
using AOLLocalization.Properties;

namespace AOLEngineDLL
{
    /// <summary>
    /// This class maintains engine internally and communicates with outside objects.
    /// </summary>
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /*This method calls the model using CXS interface*/
        public static string CxsRunner(ref IEngModel xModel, string sClientID, ref IModelRunCallBackAgent xNotifiedObject,
            object xVarValue, object xVarCharVal,
            object xAltSourceUsed, object xOverrideTagUsed, System.DateTime dtStartTime, ref Boolean bSuccessRun)
        {
            // sRet carries the error text, and an empty string means the step succeeded. Each step
            // checks it and breaks out of the do/while(false) block when it is not empty, so
            // whatever it holds at the end becomes the method's return value.
            string sRet = "";
            string sClientName;
            bool bRunByClient = false;
            Boolean[] bAltSourceUsed;
            Boolean[] bOverrideTagUsed;
            double[] dVarValue;
            string[] sVarCharVal;
            string HSYearMonth;
            string SaveFolder;
            string strRunFileExtension;
            Boolean SaveAfterRun;
            string strBeforeRunFileName;
            Boolean SaveAfterInputUpdate;
            string strAfterRunFileName;
            string AfterInputUpdateSaveFN;
            string AfterRunSaveFN;
            Boolean bSaveAfterInputUpdate;
            Boolean bSaveOutputAfterRun;
            Boolean bWriteHistory;
            int iSigRet;
            int iVarCharValCount = 0;
            float fSigValue;
            // iErrorInstructionNumber is a progress marker that is set before each stage. On the
            // failure path it is appended to the engine log as "EI=", which shows the last stage
            // the run reached.
            short iErrorInstructionNumber = 0;
            string strMessageText = "";
            // iAlarmCode stays 0 on success and becomes 2 on every reported failure path. It goes
            // to the client in the epilogue's message. For non-client runs, a non-zero value sends
            // the run to PostFailedRunActions even when sRet is empty.
            short iAlarmCode = 0;
            // bModelLocked is set on client-run outcomes. The epilogue then sends the client an
            // empty message that carries iAlarmCode.
            Boolean bModelLocked = false;
            ModelTypeEnum iModelType;
            CxsSolver xCxsSolver;
            bool bIsACMAMDynamicRun;
            string sBackupModelTextFile;
            double dElapsedDays = 0d;
            string ls_Path = "";
            double dSimHSTime;
            double dLookAheadInterval = 0d;
            double dVOA = 0d;
            double dBaselineHSTime;
            double dSimTimeInDays;
            double dBaselineOADate;
            Boolean bIsLookAheadRun;
            string sRet1 = "";
            ConvergenceStatusEnum iConvergenceStatus = ConvergenceStatusEnum.Unknown;
            APSMInputCompletionStatusEnum iInputCompletion;
            // iRunStatus starts as Failed and is changed only for dynamic cases and for incomplete
            // APSM input. It is the status handed to PostFailedRunActions after a failed
            // non-client run.
            ModelRunStatusEnum iRunStatus = ModelRunStatusEnum.Failed;
            string sSuccessFailure;
            // When bModelBackup is set, sModelBackupFullPathName names a timestamped copy of the
            // model file taken before the run. bSaveChanges records whether the case was saved on
            // purpose, and that decides whether the epilogue copies the backup back over the model
            // file.
            string sModelBackupFullPathName = "";
            string sPath = "";
            Boolean bModelBackup = false;
            Boolean bSaveChanges = false;
            Boolean bIsFlowsheetOpenForSimulationObjCalRun = false;
            string sCalObjNameForCalDataRecon = "";
            Boolean bIsFlowsheetOpenForSubFSObjCalRun = false;
            string sObjNameForCalDataRecon = "";
            string sPathToSubflowsheet = "";
            string strEstimationRunStatus = "";
            Boolean bRetVal = true;
            // dLeastSquareError keeps this initial value in the estimation summary log if the
            // estimation run throws before LeastSquaresObjective is read.
            double dLeastSquareError = 99999999999999999999999999999999999.0d;
            string sOutputOwner = "";
            AcmRunTypeEnum iAcmRunType;
            Boolean bSettingUp;
            dynamic xAMRVariable = null;
            dynamic xEstVariables = null;
            string strVarName;
            short iPRDLLVersion = 0;
            System.Collections.Generic.List<string> xSubflowsheetList = new System.Collections.Generic.List<string>();
            // xPsiList stays null unless write-back is suppressed for the model. It is passed by
            // reference to the tag transfer calls and at the end to PrintOutputToFile.
            System.Collections.Generic.List<string> xPsiList = null;
            string sOutputFilePathNameCurRun = "";
            string sOutputCurrentValueDuringRun = "";
            bool bWaitForHYSYSCompletion;
            System.Collections.Generic.List<string> xMsgToClientList;
            // xIDSet is shared by every CxsVariableValuesToTags call in this run and is then
            // handed to AddLinesForTagsNotDirectlyLinkedToOutputVars in the epilogue.
            System.Collections.Generic.HashSet<int> xIDSet = new System.Collections.Generic.HashSet<int>();
            // isCalcSuccess is set once results have been written to result tags, either after the
            // dynamic catch-up run or after a successful non-client run. It gates the output-file
            // step in the epilogue even when a later step fails. isLookAheadCalcSuccess adds the
            // look-ahead result tags to that step.
            bool isCalcSuccess = false;
            bool isLookAheadCalcSuccess = false;
            System.Collections.Generic.HashSet<int> iT5xx;
            bool bRunPaused = false;
            string sPauseFlagFile = "";
            // bSkipConvergenceCheck is set when the estimation run or the steady-state run after
            // it throws. The wait and convergence stage is then skipped, and bRetVal, already
            // false, makes the success test fail.
            bool bSkipConvergenceCheck = false;

            try
            {
                // The block runs exactly once. Each break is an early exit that continues at the
                // epilogue after the catch.
                do
                {
                    iErrorInstructionNumber = 10;
                    // Pausing is possible only under the AppengineTest service type, and only when
                    // a Pause.txt file exists in the model folder at the start of the run. Each
                    // later Pause call passes a label for the point reached, and a non-empty
                    // return aborts the run.
                    if (AppContentBase.AOLServiceType == AOLServiceRunnerEnum.AppengineTest)
                    {
                        sPauseFlagFile = Path.Combine(xModel.OnDirModelFolder, "Pause.txt");
                        if (File.Exists(sPauseFlagFile))
                        {
                            bRunPaused = true;
                        }
                    }

                    iErrorInstructionNumber = 12;
                    // A client ID of "0" marks a run that no client started. That path uses
                    // m_SchedulerSaveFlag for save decisions, updates MHistory, writes
                    // SigApoStatus values and calls OutputData. Client runs instead message the
                    // client and set bModelLocked.
                    bRunByClient = !sClientID.Equals("0", StringComparison.InvariantCultureIgnoreCase);
                    bModelLocked = false;
                    iModelType = (ModelTypeEnum)xModel.ModelType;

                    // sPath is the model file on disk. It is the source of the backup copy, and it
                    // is the file copied into history whenever the case can only Save and not
                    // SaveCopyAs.
                    sPath = Path.Combine(xModel.OnDirModelFolder, xModel.ModelName);
                    // When write-back is suppressed, the path of the output file is resolved here.
                    // sOutputFilePathNameCurRun is the file that PrintOutputToFile writes at the
                    // end.
                    if (WritebackSuppressed(xModel))
                    {
                        xPsiList = new System.Collections.Generic.List<string>();
                        sRet = FileFolderUtils.GetOutputFilePathName(xModel, ref sOutputCurrentValueDuringRun, ref sOutputFilePathNameCurRun);
                        if (sRet != "")
                            break;
                    }

                    // Dynamic cases are recorded as AM_DynamicRun, so a failed dynamic run reaches
                    // PostFailedRunActions with that status rather than Failed.
                    bIsACMAMDynamicRun = xModel.IsDynamicCase;
                    if (bIsACMAMDynamicRun)
                    {
                        iRunStatus = ModelRunStatusEnum.AM_DynamicRun;
                    }
                    // Only non-dynamic models flagged IsACMAMRModel take their run type from the
                    // model; every dynamic case and every other model runs as Normal. This matters
                    // for the success tests, which judge Normal runs by the solver flag and other
                    // run types by bRetVal. SetUpAMObj may later replace sOutputOwner.
                    if ((!bIsACMAMDynamicRun) && (xModel.IsACMAMRModel))
                    {
                        iAcmRunType = (AcmRunTypeEnum)xModel.AcmRunType;
                        if (iModelType == ModelTypeEnum.ACM)
                        {
                            sOutputOwner = "Aspen Custom Modeler";
                        }
                        else
                        {
                            sOutputOwner = "Aspen Model Runner";
                        }
                    }
                    else
                    {
                        iAcmRunType = AcmRunTypeEnum.Normal;
                    }

                    // m_RunningHYSYSObject is true for non-dynamic HYSYS model types whose
                    // ObjectToRun is anything other than "Simulation", compared ignoring case. It
                    // selects the object-specific start actions and affects the wait decision
                    // further down. Example: "simulation" gives false, while "Case Optimizer"
                    // gives true.
                    m_RunningHYSYSObject = (((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook)) && (bIsACMAMDynamicRun == false)
                        && (string.Compare("Simulation", xModel.ObjectToRun, true) != 0));

                    iErrorInstructionNumber = 20;
                    // The arrays arrive typed as object. An argument of another type becomes null
                    // here instead of throwing.
                    bAltSourceUsed = xAltSourceUsed as bool[];
                    bOverrideTagUsed = xOverrideTagUsed as bool[];
                    dVarValue = xVarValue as double[];
                    sVarCharVal = xVarCharVal as string[];

                    iErrorInstructionNumber = 30;
                    // wait for other run agents to complete before terminating executing after run script and terminating CxsCase
                    sRet = TerminateCxsCase(false, false, ref xModel, sClientID);
                    if (sRet.Length > 0)
                        break;

                    iErrorInstructionNumber = 40;
                    sClientName = GetClientNameByID(sClientID);

                    iErrorInstructionNumber = 50;
                    if (bRunByClient)
                    {
                        // Client runs are told at once that the model is running, with code -1.
                        // The epilogue's final message carries iAlarmCode instead.
                        xNotifiedObject.SendMessage(xModel.ModelName, Resources.ModelIsRunning, -1);
                    }

                    iErrorInstructionNumber = 60;
                    strMessageText = string.Format(Resources.ClientStartsRunningModel, sClientName, xModel.ModelName);
                    MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                    MessageToClientPanels(strMessageText);

                    //Context: step1-Model start Run
                    iErrorInstructionNumber = 70;
                    // A case is opened when none exists yet, when the model is not kept loaded
                    // between runs, or when a client starts the run. A non-client run of a
                    // LoadOnce model reuses the case that is already open.
                    if (xModel.CxsCase == null || !xModel.LoadOnce || bRunByClient)
                    {
                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "Before opening model");
                            if (sRet != "")
                                break;
                        }
                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            strMessageText = string.Format(Resources.OpeningModel, xModel.ModelName);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, strMessageText, true);
                            MessageToClientPanels(strMessageText);
                        }

                        // Models that need CXS attached to the case are prepared through
                        // SetUpAMObj, which also returns sOutputOwner. All other models open the
                        // model file directly.
                        if (xModel.NeedToAttachCxsToCase)
                        {
                            sRet = SetUpAMObj(ref xModel, sClientName, ref xNotifiedObject, out sOutputOwner,
                                ref bSuccessRun, false, ref bSuccessRun, ref iPRDLLVersion);
                            if (sRet != "")
                                break;
                        }
                        else
                        {
                            // Open Model
                            sRet = OpenModelFile(ref xModel, sClientID);
                            if (sRet != "")
                                break;

                            // The CxsCase_Message handler is subscribed on the newly opened case
                            // for every model type except the two HYSYS types.
                            switch (iModelType)
                            {
                                case ModelTypeEnum.HYSYS:
                                case ModelTypeEnum.HYSYSWithFlipbook:
                                    break;
                                default:
                                    xModel.CxsCase.Message += CxsCase_Message;
                                    break;
                            }
                        }

                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            strMessageText = string.Format(Resources.ModelSuccessfullyOpened, xModel.ModelName);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, strMessageText, true);
                            MessageToClientPanels(strMessageText);
                        }

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "After the model is opened");
                            if (sRet != "")
                                break;
                        }
                    }

                    // A backup is made only when the model is reopened for each run and the case
                    // cannot write a copy with SaveCopyAs. Its name is sPath followed by the
                    // suffix from TimeAsFileFolderNameSuffix.
                    if (!xModel.LoadOnce && !xModel.CxsCase.CanSaveCopyAs)
                    {
                        bModelBackup = true;
                        sModelBackupFullPathName = sPath + AOLTime.TimeAsFileFolderNameSuffix();
                    }

                    if (bModelBackup)
                    {
                        // File.Copy without overwrite throws if the target exists, so a leftover
                        // backup with the same name is deleted first.
                        if (File.Exists(sModelBackupFullPathName))
                            File.Delete(sModelBackupFullPathName);
                        File.Copy(sPath, sModelBackupFullPathName);
                    }

                    iErrorInstructionNumber = 80;
                    // CreateHistFolder returns HSYearMonth, the subfolder under HistoryRoot that
                    // receives every save copy moved in this run. It also returns SaveFolder,
                    // which is used as the prefix of those file names.
                    sRet = CreateHistFolder(true, xModel.HistoryRoot, xModel.ModelName, out HSYearMonth, out SaveFolder);
                    if (sRet.Length > 0)
                        break;

                    iErrorInstructionNumber = 90;
                    // These are the base names of the three save copies. The run copy uses the
                    // model name, the copy saved after the dynamic catch-up run starts with
                    // "AfterDynamicRun_", and the copy saved after inputs are written starts with
                    // "AfterInputUpdate_".
                    strRunFileExtension = xModel.ModelName;
                    strBeforeRunFileName = "AfterDynamicRun_" + xModel.ModelName;
                    strAfterRunFileName = "AfterInputUpdate_" + xModel.ModelName;

                    // Each out flag is looked up from the name passed just before it. SaveAfterRun
                    // pairs with the model name, SaveAfterInputUpdate with the AfterDynamicRun_
                    // name and bSaveAfterInputUpdate with the AfterInputUpdate_ name. The last two
                    // flags get an empty name.
                    ModelSaveFlags(strRunFileExtension, out SaveAfterRun,
                        strBeforeRunFileName, out SaveAfterInputUpdate,
                        strAfterRunFileName, out bSaveAfterInputUpdate,
                        "", out bSaveOutputAfterRun,
                        "", out bWriteHistory);

                    iErrorInstructionNumber = 100;
                    // The SaveFolder prefix and a space are added only after ModelSaveFlags has
                    // used the bare names. Example: SaveFolder "S" and model "Plant.x" give "S
                    // Plant.x", "S AfterDynamicRun_Plant.x" and "S AfterInputUpdate_Plant.x".
                    strRunFileExtension = SaveFolder + " " + strRunFileExtension;
                    strBeforeRunFileName = SaveFolder + " " + strBeforeRunFileName;
                    strAfterRunFileName = SaveFolder + " " + strAfterRunFileName;

                    // The baseline text file of a dynamic model is resolved for every run, but it
                    // is read only in the dynamic branch below.
                    sRet = FileFolderUtils.DynamicModelBaselineTextFilePathName(xModel.OnLinePath, xModel.ModelName, out sBackupModelTextFile);
                    if (sRet.Length > 0)
                        break;

                    iErrorInstructionNumber = 110;
                    // Before new inputs are sent, a dynamic case is advanced by the whole number
                    // of look-ahead intervals that wall-clock time has gained on the model. Those
                    // results are then copied to tags and output.
                    if (bIsACMAMDynamicRun)
                    {
                        // Handling Dynamic Look Ahead Run - Get OADate and HYSYS Baseline Time; get look ahead interval
                        dElapsedDays = 0d;
                        // The baseline supplies a wall-clock date, dBaselineOADate, and the model
                        // time that went with it, dBaselineHSTime. dBaselineHSTime is in days,
                        // since the next stage subtracts it from day values.
                        sRet = GetDynamicModelBaseline(xModel, sBackupModelTextFile, out bIsLookAheadRun, out dBaselineHSTime, out dBaselineOADate);
                        if (sRet.Length > 0)
                            break;

                        iErrorInstructionNumber = 120;
                        // dLookAheadInterval comes back in days. The stages below turn it into
                        // seconds by multiplying by 24 * 3600.
                        sRet = GetDynamicInfo(xModel, iModelType, out ls_Path,
                            out dSimHSTime, out dLookAheadInterval);
                        if (sRet.Length > 0)
                            break;

                        iErrorInstructionNumber = 130;
                        // The solver's current simulation time is converted from its own units
                        // into days so it can be compared with OADate values.
                        sRet = AOLTime.ConvertTimeToBeInDays((double)xModel.CxsCase.Solver.SimulationTime,
                            xModel.CxsCase.Solver.SimulationTimeUnits,
                            out dSimTimeInDays);
                        if (sRet.Length > 0)
                            break;

                        iErrorInstructionNumber = 140;
                        // dElapsedDays is the wall time not yet simulated: now minus the date that
                        // the current model time corresponds to. Example: a baseline of date
                        // 45000.0 at model time 2.0 days, with the model now at 2.5 days, puts the
                        // model at 45000.5. If now is 45001.2, dElapsedDays is 0.7. A model ahead
                        // of the clock gives a negative value, which is clamped to 0.
                        dElapsedDays = DateTime.Now.ToOADate() - (dBaselineOADate + dSimTimeInDays - dBaselineHSTime);
                        if (dElapsedDays < 0d)
                        {
                            dElapsedDays = 0d;
                        }

                        // Only whole intervals are run. The int cast truncates the quotient, and
                        // the result is turned into days, then seconds, then the solver's time
                        // units. Example: an interval of 0.25 days with 0.7 days elapsed gives 2
                        // intervals, which is 0.5 days or 43200 seconds. Less than 0.25 days
                        // elapsed gives dVOA 0 and no catch-up run.
                        sRet = AOLTime.ConvertTimeFromSecondToTimeUnits(dLookAheadInterval * (int)(dElapsedDays / dLookAheadInterval) * 24d * 3600d,
                            xModel.CxsCase.Solver.SimulationTimeUnits, out dVOA);
                        if (sRet.Length > 0)
                            break;

                        iErrorInstructionNumber = 150;
                        // Both flags are set to failed and not completed before RunFor. The run
                        // therefore counts as failed unless the wait or the convergence check
                        // below clears them.
                        if (dVOA > 0d)
                        {
                            m_CxsSolverFailed = true;
                            m_CxsSolverCompleted = false;
                            iErrorInstructionNumber = 160;
                            xModel.CxsCase.Solver.RunFor(dVOA, xModel.CxsCase.Solver.SimulationTimeUnits);
                            if (bRunPaused)
                            {
                                sRet = Pause(sPauseFlagFile, "After call to RunFor method for dynamic run");
                                if (sRet != "")
                                    break;
                            }

                            iErrorInstructionNumber = 170;
                            xCxsSolver = xModel.CxsCase.Solver;
                            // HYSYS types are awaited with WaitForHYSYSToComplete, which receives
                            // both flags by reference and is told this is a dynamic run. Other
                            // types use WaitForSolverToComplete.
                            if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                            {
                                sRet = CxsUtils.WaitForHYSYSToComplete(xModel.CxsCase,
                                    xModel.TimeRequiredToConfirmCompletion, true,
                                    ref m_CxsSolverFailed, ref m_CxsSolverCompleted, 3600000, out bWaitForHYSYSCompletion);
                                if (sRet != "")
                                    break;
                                iErrorInstructionNumber = 175;
                            }
                            else
                            {
                                sRet = WaitForSolverToComplete(xModel, xCxsSolver);
                                if (sRet != "")
                                    break;
                            }

                            iErrorInstructionNumber = 180;
                            // For HYSYS types the solver flag is then taken from the convergence
                            // status: either successful status clears it, and anything else sets
                            // it. bIsFlowsheetOpenForSimulationObjCalRun is still false here,
                            // because EnterCalibrationEnv runs later.
                            if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                            {
                                // check convergence for HSYS
                                iErrorInstructionNumber = 190;
                                sRet = CxsUtils.CheckHYSYSConvergence(xModel.CxsCase, bIsFlowsheetOpenForSimulationObjCalRun, xModel.HEOTopLevelSubflowsheetList,
                                    xModel.PathToAIBlockList, out iConvergenceStatus, out xMsgToClientList);
                                if (sRet.Length > 0)
                                    break;

                                // Each message from the convergence check goes both to the engine
                                // log and to the client panels.
                                if (xMsgToClientList.Count > 0)
                                {
                                    foreach (var s in xMsgToClientList)
                                    {
                                        MessageUtils.WriteEngineLog(s, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                        MessageToClientPanels(s);
                                    }
                                }

                                iErrorInstructionNumber = 200;
                                if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully)
                                {
                                    m_CxsSolverFailed = false;
                                }
                                else if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning)
                                {
                                    m_CxsSolverFailed = false;
                                }
                                else
                                {
                                    m_CxsSolverFailed = true;
                                }
                            }
                        }
                        else
                        {
                            // With no interval to catch up, the dynamic case counts as solved and
                            // completed.
                            m_CxsSolverFailed = false;
                            m_CxsSolverCompleted = true;
                        }

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "After post dynamic run convergence check");
                            if (sRet != "")
                                break;
                        }

                        iErrorInstructionNumber = 210;
                        // SaveAfterInputUpdate, which was looked up with the AfterDynamicRun_
                        // name, saves the caught-up case. Without SaveCopyAs the case is saved in
                        // place and its file is copied. The copy is then moved to the history
                        // folder. A failed move is ignored and leaves the file in the model
                        // folder, where the sweep at marker 500 tries again.
                        if (SaveAfterInputUpdate)
                        {
                            if (xModel.CxsCase.CanSaveCopyAs)
                            {
                                xModel.CxsCase.SaveCopyAs(Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName));
                            }
                            else
                            {
                                xModel.CxsCase.Save();
                                File.Copy(sPath, Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName));
                            }

                            if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName)) == true)
                            {
                                try
                                {
                                    System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName),
                                        Path.Combine(xModel.HistoryRoot, HSYearMonth, strBeforeRunFileName));
                                }
                                catch
                                {
                                }
                            }
                        }

                        iErrorInstructionNumber = 220;
                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "After saving dynamic model");
                            if (sRet != "")
                                break;
                        }

                        // Catch-up results are published only when the solver flag is clear, or,
                        // for HYSYS types, when the convergence status was successful with or
                        // without a warning.
                        if ((m_CxsSolverFailed == false) || (((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook)) &&
                            ((iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully) ||
                             (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning))))
                        {
                            if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                            {
                                // HYSYS types get PostSolutionWaitForHYSYS before any values are
                                // read from the case.
                                sRet = PostSolutionWaitForHYSYS(xModel);
                                if (sRet != "")
                                    break;
                            }

                            if (bRunPaused)
                            {
                                sRet = Pause(sPauseFlagFile, "Before retrieving dynamic results from model variables");
                                if (sRet != "")
                                    break;
                            }

                            // Catch-up results are read with the dynamic flag false and run type
                            // Normal, and formulas are evaluated. The values are then output to
                            // HsResultTID with no post-run indicator list. Setting isCalcSuccess
                            // makes the epilogue print these results even if the main run fails
                            // afterwards.
                            sRet = CxsVariableValuesToTags(ref xPsiList, xModel, sClientID, false, AcmRunTypeEnum.Normal, xIDSet);
                            if (sRet != "")
                                break;

                            //Context: step7-Calculation-Dynamic Job Having Finished
                            FormulaUtils.CheckAOLExcel();
                            AppContentBase.EvaluateAllFormula(sClientID, m_fnEngine);
                            OutputData(xModel, xModel.HsResultTID, null);
                            isCalcSuccess = true;
                        }
                        iErrorInstructionNumber = 250;
                    }

                    // The main run starts here for every model. SigApoStatus is written as 6, and
                    // both solver flags are reset, so only a later wait or check can mark this run
                    // as solved.
                    iErrorInstructionNumber = 260;
                    /*SIGAPO status:6*/
                    fSigValue = 6f;
                    AOLSigIO(2, null, "SigApoStatus", ref fSigValue, out iSigRet);
                    m_CxsSolverFailed = true;
                    m_CxsSolverCompleted = false;

                    iErrorInstructionNumber = 270;
                    // Auto-solve for non-dynamic HYSYS types is kept off while inputs are written.
                    // It is turned back on at marker 320, just before the solve is started.
                    if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                    {
                        if (!bIsACMAMDynamicRun)
                        {
                            xModel.CxsCase.Solver.AutoSolveValue = CxsAutoSolveValue.Off;
                        }
                    }

                    if (bRunPaused)
                    {
                        sRet = Pause(sPauseFlagFile, "Before sending tag values to model variables");
                        if (sRet != "")
                            break;
                    }

                    // EnterCalibrationEnv reports whether ObjectToRun is a calibration object on
                    // the simulation flowsheet. Only if it is not does GetHEOSubflowsheetName
                    // check for a subflowsheet object, so at most one of the two flags ends up
                    // true.
                    sRet = HYSYSModelUtils.EnterCalibrationEnv(xModel.CxsCase, xModel.ObjectToRun,
                            out bIsFlowsheetOpenForSimulationObjCalRun, out sCalObjNameForCalDataRecon);
                    if (sRet != "")
                        break;

                    if (!bIsFlowsheetOpenForSimulationObjCalRun)
                    {
                        sRet = HYSYSModelUtils.GetHEOSubflowsheetName(xModel.CxsCase, xModel.ObjectToRun, out bIsFlowsheetOpenForSubFSObjCalRun, out sObjNameForCalDataRecon);
                        if (sRet != "")
                            break;
                    }

                    // xSubflowsheetList names the subflowsheets whose convergence is checked after
                    // the run. For a subflowsheet run it holds only the selected one; otherwise it
                    // holds every top-level subflowsheet listed by the model.
                    xSubflowsheetList.Clear();
                    if (bIsFlowsheetOpenForSubFSObjCalRun)
                    {
                        xSubflowsheetList.Add(sObjNameForCalDataRecon);
                    }
                    else
                    {
                        foreach (var s in xModel.HEOTopLevelSubflowsheetList)
                        {
                            xSubflowsheetList.Add(s);
                        }
                    }

                    //Context: step2-Input&Updates-Send Input&Updated Values to the model
                    if (iAcmRunType == AcmRunTypeEnum.DataRecon || iAcmRunType == AcmRunTypeEnum.Optimization)
                    {
                        if (iAcmRunType == AcmRunTypeEnum.DataRecon)
                        {
                            MessageToClientPanels(Resources.StartingEstimationRun);
                            strMessageText = string.Format(Resources.ClientStartedEstimationRunOfModel, sClientName, xModel.ModelName);
                        }
                        else
                        {
                            MessageToClientPanels(Resources.StartingOptimizationRun);
                            strMessageText = string.Format(Resources.ClientStartedOptimizationRunOfModel, sClientName, xModel.ModelName);
                        }

                        MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                        MessageToClientPanels(strMessageText);

                        if (sClientID != "0")
                        {
                            xNotifiedObject.SendMessage(xModel.ModelName, Resources.ModelIsRunning, -1);
                        }

                        if ((iAcmRunType == AcmRunTypeEnum.Optimization) && (AOLDebug.IsAOLDebug()))
                        {
                            strMessageText = Resources.SettingUpEstimationRun;
                        }

                        CreateSSExpt(ref xPsiList, xModel, sClientID, dVarValue, sVarCharVal, bAltSourceUsed,
                            bOverrideTagUsed, xModel.WeightType,
                            out iVarCharValCount, out bSettingUp);

                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            WriteEngineLog(Resources.CompletedEstimationProblemDefinition);
                            MessageToClientPanels(Resources.CompletedEstimationProblemDefinition);
                        }

                        // A failed setup ends the run with alarm code 2 but an empty sRet. The
                        // document is saved under the run-copy name when the client's or
                        // scheduler's save setting, or SaveAfterRun, asks for it. A client run is
                        // marked locked so the epilogue sends it the alarm code.
                        if (bSettingUp == false)
                        {
                            iAlarmCode = 2;
                            MessageToClientPanels(Resources.ErrorOccurredDuringSetUpOfEstimationProblem);
                            if (sClientID != "0")
                            {
                                strMessageText = string.Format(Resources.ClientErrorOccurredDuringSetUpOfEstimationProblem, sClientName);
                                MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                if (ClientAppContent.m_dicClient[sClientID].SaveAfterRun > 0 || SaveAfterRun == true)
                                {
                                    xModel.AMObj.SaveDocumentAs(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension), true);
                                }

                                bModelLocked = true;
                            }
                            else
                            {
                                if (ClientAppContent.m_SchedulerSaveFlag > 0 || SaveAfterRun == true)
                                {
                                    xModel.AMObj.SaveDocumentAs(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension), true);
                                }
                                strMessageText = string.Format(Resources.ClientErrorOccurredDuringSetUpOfEstimationProblem, "0");
                                MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            }

                            break;
                        }
                    }
                    else
                    {
                        sRet = TagValuesToCxsVariables(ref xPsiList, xModel, sClientID, dVarValue, sVarCharVal, bAltSourceUsed,
                            bOverrideTagUsed, out iVarCharValCount);
                        if (sRet != "")
                            break;
                    }

                    if (bRunPaused)
                    {
                        sRet = Pause(sPauseFlagFile, "After sending tag values to model variables");
                        if (sRet != "")
                            break;
                    }

                    //Context: step3-Run-Submit Job and Wait for it to Finish
                    iErrorInstructionNumber = 280;
                    if (bIsACMAMDynamicRun)
                    {
                        // A dynamic case is saved before the look-ahead when results are to be
                        // kept or when the model is reopened for each run. bSaveChanges then stops
                        // the epilogue from copying the backup over that save.
                        if (xModel.SaveModelAfterSuccRun == true || !xModel.LoadOnce)
                        {
                            xModel.CxsCase.Save();
                            bSaveChanges = true;
                        }

                        iErrorInstructionNumber = 290;
                        // The look-ahead length is cut down to whole dynamic intervals; the
                        // division by 60 and by 24 treats xModel.LookAheadInterval as minutes.
                        // Example: 720 minutes is 0.5 days, which with a 0.25-day interval is 2
                        // intervals or 43200 seconds. 90 minutes with the same interval gives 0,
                        // so no look-ahead is run.
                        sRet = AOLTime.ConvertTimeFromSecondToTimeUnits(dLookAheadInterval * (int)(xModel.LookAheadInterval / 60d / 24d / dLookAheadInterval) * 24d * 3600d,
                            xModel.CxsCase.Solver.SimulationTimeUnits, out dVOA);
                        if (sRet != "")
                            break;
                    }
                    else if (bSaveAfterInputUpdate)
                    {
                        // Non-dynamic runs save an after-input-update copy when
                        // bSaveAfterInputUpdate is set. For APSM_BKP models the copy takes ".bkp"
                        // in place of the model's own extension. Example: "S
                        // AfterInputUpdate_Plant.x" becomes "S AfterInputUpdate_Plant.bkp".
                        if (iModelType == ModelTypeEnum.APSM_BKP)
                        {
                            AfterInputUpdateSaveFN = Path.GetFileNameWithoutExtension(strAfterRunFileName) + ".bkp";
                        }
                        else
                        {
                            AfterInputUpdateSaveFN = strAfterRunFileName;
                        }

                        if (xModel.CxsCase.CanSaveCopyAs)
                        {
                            xModel.CxsCase.SaveCopyAs(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN));
                        }
                        else
                        {
                            xModel.CxsCase.Save();
                            File.Copy(sPath, Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN));
                        }

                        if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN)) == true)
                        {
                            try
                            {
                                System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN),
                                    Path.Combine(xModel.HistoryRoot, HSYearMonth, AfterInputUpdateSaveFN));
                            }
                            catch
                            {
                            }
                        }
                    }

                    iErrorInstructionNumber = 300;
                    xCxsSolver = xModel.CxsCase.Solver;
                    // TrackRunState is enabled on the solver before its RunState is read in the
                    // dispatch below.
                    xCxsSolver.TrackRunState = true;
                    // APSM model types are not run when their input is incomplete. The run status
                    // becomes InputIncomplete and the message is returned as the error.
                    if ((iModelType == ModelTypeEnum.APSM_Unknown) || (iModelType == ModelTypeEnum.APSM_Flowsheet) || (iModelType == ModelTypeEnum.APSM_BKP))
                    {
                        sRet = CxsUtils.GetAPSMInputCompletion(xModel.CxsCase, out iInputCompletion);
                        if (sRet.Length > 0)
                            break;

                        if (iInputCompletion == APSMInputCompletionStatusEnum.Incomplete)
                        {
                            iRunStatus = ModelRunStatusEnum.InputIncomplete;
                            sRet = string.Format(Resources.RequiredInputIsIncompleteForModel, xModel.ModelName);
                            break;
                        }
                    }

                    iErrorInstructionNumber = 320;
                    if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                    {
                        if (!bIsACMAMDynamicRun)
                        {
                            xModel.CxsCase.Solver.AutoSolveValue = CxsAutoSolveValue.On;
                        }
                    }

                    // The solve starts here. A synchronous solver runs only the look-ahead for a
                    // dynamic case and a plain Run otherwise. An asynchronous solver gives dynamic
                    // cases the same look-ahead treatment, uses object-specific actions for HYSYS
                    // objects, and starts other models only when they are not already running.
                    if (xCxsSolver.RunIsSynchronous)
                    {
                        if (bIsACMAMDynamicRun)
                        {
                            // A look-ahead needs dVOA above 0 and a model that is not LoadOnce.
                            // With LoadOnce the run is skipped and only the LookAheadNotAllowed
                            // message is logged.
                            if (dVOA > 0d)
                            {
                                if (xModel.LoadOnce)
                                {
                                    MessageUtils.WriteEngineLog(AOLConstants.LookAheadNotAllowed_WhenLoadModelOnceIsOn, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                }
                                else
                                {
                                    xCxsSolver.RunFor(dVOA, xModel.CxsCase.Solver.SimulationTimeUnits);
                                }
                            }
                        }
                        else
                        {
                            xCxsSolver.Run();
                        }
                    }
                    else if (bIsACMAMDynamicRun)
                    {
                        if (dVOA > 0d)
                        {
                            if (xModel.LoadOnce)
                            {
                                MessageUtils.WriteEngineLog(AOLConstants.LookAheadNotAllowed_WhenLoadModelOnceIsOn, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            }
                            else
                            {
                                xCxsSolver.RunFor(dVOA, xModel.CxsCase.Solver.SimulationTimeUnits);
                            }
                        }
                    }
                    else if (m_RunningHYSYSObject)
                    {
                        // "Case Optimizer" is matched exactly, unlike the case-insensitive
                        // "Simulation" test. The case is first awaited as a non-dynamic run, and
                        // then the flags are reset so the wait at marker 330 starts from failed
                        // again.
                        if (xModel.ObjectToRun == "Case Optimizer")
                        {
                            sRet = CxsUtils.WaitForHYSYSToComplete(xModel.CxsCase,
                                xModel.TimeRequiredToConfirmCompletion, false,
                                ref m_CxsSolverFailed, ref m_CxsSolverCompleted, 3600000, out bWaitForHYSYSCompletion);
                            if (sRet != "")
                                break;

                            m_CxsSolverFailed = true;
                            m_CxsSolverCompleted = false;
                            strMessageText = Resources.StartingOptimizer;
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                            xModel.CxsCase.InvokeAction("Top.appModel.Variables.Case Optimizer", "SendMessage", new object[] { "Execute" });
                            strMessageText = Resources.OptimizerStarted;
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                        else if (bIsFlowsheetOpenForSimulationObjCalRun)
                        {
                            strMessageText = string.Format(Resources.StartingCalibrationRunFor, sCalObjNameForCalDataRecon);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                            // A calibration object on the simulation flowsheet is started through
                            // the unit operation path that CombinePathAndId builds from
                            // PathToUnitOps and the object name.
                            xModel.CxsCase.InvokeAction(CxsPath.CombinePathAndId(AOLConstants.PathToUnitOps, sCalObjNameForCalDataRecon), "SendMessage", new object[] { "RunActiveCalibration" });
                            strMessageText = string.Format(Resources.CalibrationRunForStarted, sCalObjNameForCalDataRecon);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                        else if (bIsFlowsheetOpenForSubFSObjCalRun)
                        {
                            strMessageText = string.Format(Resources.StartingSolvingHYSYSEOSubflowsheet, sObjNameForCalDataRecon);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                            // A subflowsheet run resolves the subflowsheet's path first and then
                            // sends "ExecuteEORun" through SendMessageFS. An unresolved path
                            // aborts the run.
                            sRet = HYSYSModelUtils.GetPathToHEOSubflowsheet(sObjNameForCalDataRecon, out sPathToSubflowsheet);
                            if (sRet != "")
                                break;

                            xModel.CxsCase.InvokeAction(sPathToSubflowsheet, "SendMessageFS", new object[] { "ExecuteEORun" });
                            strMessageText = string.Format(Resources.StartedSolvingHYSYSEOSubflowsheet, sObjNameForCalDataRecon);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                        else
                        {
                            strMessageText = string.Format(Resources.StartingDataFitRun, xModel.ObjectToRun);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                            // Any other object is treated as a data fit under "Top.appModel.Data
                            // Fits." and sent "Execute".
                            xModel.CxsCase.InvokeAction("Top.appModel.Data Fits." + xModel.ObjectToRun, "SendMessage", new object[] { "Execute" });
                            strMessageText = string.Format(Resources.DataFitRunStarted, xModel.ObjectToRun);
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                    }
                    else if (xCxsSolver.RunState != CxsSolverRunState.Running)
                    {
                        try
                        {
                            // Estimation and optimization sequence: pre-recon script, steady
                            // state, estimation, optional seeding of the estimated variables,
                            // steady state again, then recon scripts and optimization. Script
                            // errors are swallowed so the sequence goes on. An estimation error
                            // marks the run failed.
                            if (!((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook)))
                            {
                                if ((iAcmRunType == AcmRunTypeEnum.DataRecon) || (iAcmRunType == AcmRunTypeEnum.Optimization))
                                {
                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        WriteEngineLog(Resources.AboutToRunPreReconScript);
                                        MessageToClientPanels(Resources.AboutToRunPreReconScript);
                                    }
                                    try
                                    {
                                        xModel.AMObj.ActiveDocument.Flowsheet.PreRecon();
                                    }
                                    catch
                                    {
                                    }

                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        WriteEngineLog(Resources.StartingSteadyStateRun);
                                        MessageToClientPanels(Resources.StartingSteadyStateRun);
                                    }
                                    ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Steady State";
                                    ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true, Type.Missing);

                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        WriteEngineLog(Resources.StartingEstimationRun);
                                        MessageToClientPanels(Resources.StartingEstimationRun);
                                    }
                                    try
                                    {
                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Estimation";
                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true, Type.Missing);
                                        // The estimation state code is read as a short, and
                                        // GetEstimationState turns it into text for the summary
                                        // log.
                                        short iEstimationRunState = (short)((IAspenModelerDocument)xModel.AMObj.Simulation).EstimationRunState;
                                        dLeastSquareError = (double)((IAspenModelerDocument)xModel.AMObj.Simulation).LeastSquaresObjective;
                                        strEstimationRunStatus = GetEstimationState(iEstimationRunState);
                                    }
                                    catch (Exception Ex)
                                    {
                                        bRetVal = false;
                                        strMessageText = Ex.Message + "\r\n" + Ex.StackTrace;
                                        WriteEngineLog(strMessageText);
                                        MessageToClientPanels(strMessageText);
                                        bSkipConvergenceCheck = true;
                                    }

                                    if (iAcmRunType == AcmRunTypeEnum.Optimization)
                                    {
                                        // For optimization, each estimated variable is seeded with
                                        // the first element of its predicted values from the
                                        // "DataRecon" estimation, before the second steady-state
                                        // run.
                                        xEstVariables = ((IAspenModelerDocument)xModel.AMObj.Simulation).EstimatedVariables;
                                        if (xEstVariables.Count != 0)
                                        {
                                            foreach (dynamic xEstVariable in xEstVariables)
                                            {
                                                strVarName = xEstVariable.Name;
                                                xAMRVariable = ((IAspenModelerDocument)xModel.AMObj.Simulation).GetEstimationPredictedValues("DataRecon", strVarName);
                                                xEstVariable.value = xAMRVariable[0];
                                                if (AppContentBase.m_MessageLevel >= 3)
                                                {
                                                    WriteEngineLog("estvar name = " + xEstVariable.Name);
                                                    WriteEngineLog("estvar.value = " + xEstVariable.value);
                                                    MessageToClientPanels("estvar name = " + xEstVariable.Name);
                                                    MessageToClientPanels("estvar.value = " + xEstVariable.value);
                                                }
                                            }
                                        }
                                        // The late-bound estimation objects are released once
                                        // seeding is done.
                                        xEstVariables = null;
                                        xAMRVariable = null;
                                    }

                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        WriteEngineLog(string.Format(Resources.EstimationRunCompletedWith, strEstimationRunStatus));
                                        WriteEngineLog(string.Format(Resources.LeastSquareErrorIs, dLeastSquareError));
                                        MessageToClientPanels(string.Format(Resources.EstimationRunCompletedWith, strEstimationRunStatus));
                                        MessageToClientPanels(string.Format(Resources.LeastSquareErrorIs, dLeastSquareError));
                                    }

                                    try
                                    {
                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Steady State";
                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true, Type.Missing);
                                    }
                                    catch (Exception Ex)
                                    {
                                        bRetVal = false;
                                        strMessageText = Ex.Message + "\r\n" + Ex.StackTrace;
                                        WriteEngineLog(strMessageText);
                                        MessageToClientPanels(strMessageText);
                                        bSkipConvergenceCheck = true;
                                    }

                                    // Only optimization continues here. A DataRecon run goes on to
                                    // marker 350, where Successful is read again.
                                    if (!bSkipConvergenceCheck && iAcmRunType == AcmRunTypeEnum.Optimization)
                                    {
                                        if (AOLDebug.IsAOLDebug())
                                        {
                                            strMessageText = string.Format(Resources.ReSimulationRunComplete);
                                        }

                                        //see if run is successful
                                        bRetVal = (bool)((IAspenModelerDocument)xModel.AMObj.Simulation).Successful;
                                        // A failure after the re-simulation ends the run with
                                        // alarm code 2 and an empty sRet. A client run is locked,
                                        // and the document is saved under the run-copy name when a
                                        // save setting asks for it.
                                        if (bRetVal == false)
                                        {
                                            iAlarmCode = 2;
                                            bSuccessRun = false;
                                            MessageToClientPanels(string.Format(Resources.ModelFailedDuringEstimationPhase, sOutputOwner, xModel.ModelName));
                                            if (sClientID != "0")
                                            {
                                                bModelLocked = true;
                                                if (ClientAppContent.m_dicClient[sClientID].SaveAfterRun > 0 || SaveAfterRun == true)
                                                {
                                                    xModel.AMObj.SaveDocumentAs(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension), true);
                                                }
                                            }
                                            else if (ClientAppContent.m_SchedulerSaveFlag > 0 || SaveAfterRun == true)
                                            {
                                                xModel.AMObj.SaveDocumentAs(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension), true);
                                            }

                                            break;
                                        }

                                        MessageToClientPanels(string.Format(Resources.ModelSteadyStateEstimationPhaseCompleted, sOutputOwner, xModel.ModelName));

                                        try
                                        {
                                            xModel.AMObj.ActiveDocument.Flowsheet.PostRecon();
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        try
                                        {
                                            xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PostRecon");
                                        }
                                        catch
                                        {
                                        }

                                        // Reconciled values are copied to tags with run type
                                        // DataRecon before the pre-optimization scripts and the
                                        // optimization run. The tags therefore hold estimation
                                        // results even if a later step fails.
                                        sRet = CxsVariableValuesToTags(ref xPsiList, xModel, sClientID, bIsACMAMDynamicRun, AcmRunTypeEnum.DataRecon, xIDSet);
                                        if (sRet != "")
                                            break;

                                        // A RunAMPreOptScripts error aborts the run before
                                        // optimization. An error from the PostOpt library script
                                        // after optimization is ignored.
                                        sRet = RunAMPreOptScripts(xModel);
                                        if (sRet != "")
                                            break;

                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Optimization";
                                        ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true, Type.Missing);

                                        MessageToClientPanels(string.Format(Resources.ModelOptimizationCompleted, xModel.ModelName));
                                        try
                                        {
                                            // Call the PostOptimization subroutine.
                                            xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PostOpt");
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-estimation models get a plain Run, with the flags reset
                                    // to failed first as at every other solve start.
                                    m_CxsSolverFailed = true;
                                    m_CxsSolverCompleted = false;
                                    xCxsSolver.Run();
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            // Any exception not swallowed above aborts the run with its message
                            // and stack trace.
                            sRet = Ex.Message + "\r\n" + Ex.StackTrace;
                            break;
                        }
                    }

                    if (!bSkipConvergenceCheck)
                    {
                        iErrorInstructionNumber = 330;
                        // This is marker 330, which decides whether to wait at all. A dynamic case
                        // with no look-ahead or with LoadOnce counts as solved. So does a
                        // non-dynamic run that is not a HYSYS object run, wrote no character
                        // values, needs no CXS attachment and is not an APSM type. Every other run
                        // waits on the solver.
                        if (bIsACMAMDynamicRun && (dVOA == 0d || xModel.LoadOnce))
                        {
                            m_CxsSolverFailed = false;
                            m_CxsSolverCompleted = true;
                        }
                        else if (!bIsACMAMDynamicRun && !m_RunningHYSYSObject && iVarCharValCount == 0 && !xModel.NeedToAttachCxsToCase &&
                            iModelType != ModelTypeEnum.APSM_Unknown && iModelType != ModelTypeEnum.APSM_Flowsheet && iModelType != ModelTypeEnum.APSM_BKP)
                        {
                            m_CxsSolverFailed = false;
                            m_CxsSolverCompleted = true;
                        }
                        else
                        {
                            // HYSYS types wait with this run's dynamic flag. Other types wait on
                            // the solver unless the model needs CXS attachment. HYSYS types not
                            // set to RunModelInRTOMode then also get PostSolutionWaitForHYSYS.
                            if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                            {
                                sRet = CxsUtils.WaitForHYSYSToComplete(xModel.CxsCase,
                                    xModel.TimeRequiredToConfirmCompletion, bIsACMAMDynamicRun,
                                    ref m_CxsSolverFailed, ref m_CxsSolverCompleted, 3600000, out bWaitForHYSYSCompletion);
                                if (sRet != "")
                                    break;
                            }
                            else if (!xModel.NeedToAttachCxsToCase)
                            {
                                sRet = WaitForSolverToComplete(xModel, xCxsSolver);
                                if (sRet != "")
                                    break;
                            }

                            if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                            {
                                if (!xModel.RunModelInRTOMode)
                                {
                                    sRet = PostSolutionWaitForHYSYS(xModel);
                                    if (sRet != "")
                                        break;
                                }
                            }
                        }

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "Before convergence check.");
                            if (sRet != "")
                                break;
                        }

                        //Context: step4-convergence
                        iErrorInstructionNumber = 350;
                        // Marker 350 judges the run. Estimation-type runs are judged by the
                        // document's Successful property, stored in bRetVal. HYSYS types are
                        // judged by convergence over xSubflowsheetList, and APSM types by
                        // GetAPConvergenceStatus. For other models the solver flag left by the
                        // wait stands.
                        if ((iAcmRunType == AcmRunTypeEnum.DataRecon) || (iAcmRunType == AcmRunTypeEnum.Optimization))
                        {
                            bRetVal = (bool)((IAspenModelerDocument)xModel.AMObj.Simulation).Successful;
                        }
                        else if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook))
                        {
                            sRet = CxsUtils.CheckHYSYSConvergence(xModel.CxsCase, bIsFlowsheetOpenForSimulationObjCalRun, xSubflowsheetList,
                                xModel.PathToAIBlockList, out iConvergenceStatus, out xMsgToClientList);
                            if (sRet.Length > 0)
                                break;

                            if (xMsgToClientList.Count > 0)
                            {
                                foreach (var s in xMsgToClientList)
                                {
                                    MessageUtils.WriteEngineLog(s, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                    MessageToClientPanels(s);
                                }
                            }

                            if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully)
                            {
                                m_CxsSolverFailed = false;
                            }
                            else if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning)
                            {
                                m_CxsSolverFailed = false;
                            }
                            else
                            {
                                m_CxsSolverFailed = true;
                            }
                        }
                        else if ((iModelType == ModelTypeEnum.APSM_Unknown) || (iModelType == ModelTypeEnum.APSM_Flowsheet) || (iModelType == ModelTypeEnum.APSM_BKP))
                        {
                            sRet = CxsUtils.GetAPConvergenceStatus(xModel.CxsCase, xModel.PathToAIBlockList, out iConvergenceStatus, out xMsgToClientList);
                            if (sRet.Length > 0)
                                break;

                            if (xMsgToClientList.Count > 0)
                            {
                                foreach (var s in xMsgToClientList)
                                {
                                    MessageUtils.WriteEngineLog(s, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                    MessageToClientPanels(s);
                                }
                            }

                            if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully)
                            {
                                m_CxsSolverFailed = false;
                            }
                            else if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strMessageText, false);
                                m_CxsSolverFailed = false;
                            }
                            else
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, strMessageText, false);
                                m_CxsSolverFailed = true;
                            }
                        }
                        iErrorInstructionNumber = 360;
                    }

                    iErrorInstructionNumber = 370;
                    // A non-dynamic run that passes the same test as marker 515 is saved in place
                    // when SaveModelAfterSuccRun is set. bSaveChanges then keeps the epilogue from
                    // restoring the backup over that save.
                    if (bIsACMAMDynamicRun == false)
                    {
                        if ((m_CxsSolverFailed == false && iAcmRunType == AcmRunTypeEnum.Normal) ||
                            ((iAcmRunType != AcmRunTypeEnum.Normal) && bRetVal == true) ||
                            (((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook)) &&
                            ((iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully) ||
                             (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning))) ||
                             (((iModelType == ModelTypeEnum.APSM_Unknown) || (iModelType == ModelTypeEnum.APSM_Flowsheet) || (iModelType == ModelTypeEnum.APSM_BKP)) &&
                             ((iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully) ||
                              (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning))))
                        {
                            if (xModel.SaveModelAfterSuccRun)
                            {
                                xModel.CxsCase.Save();
                                bSaveChanges = true;
                            }
                        }
                    }

                    iErrorInstructionNumber = 380;
                    // SaveAfterRun stores a run copy and moves it to the history folder, whether
                    // or not the run succeeded.
                    if (SaveAfterRun)
                    {
                        if (xModel.CxsCase.CanSaveCopyAs)
                        {
                            xModel.CxsCase.SaveCopyAs(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension));
                        }
                        else
                        {
                            xModel.CxsCase.Save();
                            File.Copy(sPath, Path.Combine(xModel.OnDirModelFolder, strRunFileExtension));
                        }

                        if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension)) == true)
                        {
                            try
                            {
                                System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, strRunFileExtension),
                                    Path.Combine(xModel.HistoryRoot, HSYearMonth, strRunFileExtension));
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Markers 390 to 500 sweep any save copies still in the model folder into the
                    // history folder, using the ".bkp" name for APSM_BKP models. File.Move throws
                    // when the target already exists, and such errors are ignored, leaving the
                    // file where it is.
                    iErrorInstructionNumber = 390;
                    if (iModelType == ModelTypeEnum.APSM_BKP)
                    {
                        AfterRunSaveFN = Path.GetFileNameWithoutExtension(strRunFileExtension) + ".bkp";
                    }
                    else
                    {
                        AfterRunSaveFN = strRunFileExtension;
                    }

                    if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, AfterRunSaveFN)) == true)
                    {
                        try
                        {
                            System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, AfterRunSaveFN),
                                Path.Combine(xModel.HistoryRoot, HSYearMonth, AfterRunSaveFN));
                        }
                        catch
                        {
                        }
                    }

                    iErrorInstructionNumber = 500;
                    if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName)) == true)
                    {
                        try
                        {
                            System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, strBeforeRunFileName),
                                Path.Combine(xModel.HistoryRoot, HSYearMonth, strBeforeRunFileName));
                        }
                        catch
                        {
                        }
                    }

                    if (iModelType == ModelTypeEnum.APSM_BKP)
                    {
                        AfterInputUpdateSaveFN = Path.GetFileNameWithoutExtension(strAfterRunFileName) + ".bkp";
                    }
                    else
                    {
                        AfterInputUpdateSaveFN = strAfterRunFileName;
                    }

                    if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN)) == true)
                    {
                        try
                        {
                            System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN),
                                Path.Combine(xModel.HistoryRoot, HSYearMonth, AfterInputUpdateSaveFN));
                        }
                        catch
                        {
                        }
                    }

                    // This is the success test at marker 515. A Normal run needs a clear solver
                    // flag, and other run types need bRetVal. HYSYS and APSM types also pass on a
                    // successful convergence status with or without a warning. Dynamic runs are
                    // always Normal here. Example: an APSM run that finishes with warnings passes
                    // even if m_CxsSolverFailed were still set.
                    iErrorInstructionNumber = 515;
                    if ((m_CxsSolverFailed == false && iAcmRunType == AcmRunTypeEnum.Normal) ||
                            ((iAcmRunType != AcmRunTypeEnum.Normal) && bRetVal == true) ||
                            (((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook)) &&
                            ((iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully) ||
                             (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning))) ||
                             (((iModelType == ModelTypeEnum.APSM_Unknown) || (iModelType == ModelTypeEnum.APSM_Flowsheet) || (iModelType == ModelTypeEnum.APSM_BKP)) &&
                             ((iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully) ||
                             (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning))))
                    {
                        // For DataRecon, PostRecon is invoked here after success. For Optimization
                        // it already ran inside the estimation sequence.
                        if (iAcmRunType == AcmRunTypeEnum.DataRecon)
                        {
                            MessageToClientPanels(string.Format(Resources.ModelSteadyStateEstimationPhaseCompleted, sOutputOwner, xModel.ModelName));
                            try
                            {
                                xModel.AMObj.ActiveDocument.Flowsheet.PostRecon();
                            }
                            catch (Exception)
                            {
                            }
                            MessageToClientPanels(string.Format(Resources.ModelSteadyStateEstimationCompleted, sOutputOwner, xModel.ModelName));
                        }
                        else if (iAcmRunType == AcmRunTypeEnum.Optimization)
                        {
                            MessageToClientPanels(string.Format(Resources.ModelPostOptimalSimulationCompleted, xModel.ModelName));
                        }

                        iAlarmCode = 0;
                        // MHistory is kept only for non-client runs. LastRunLasted is in minutes:
                        // the OADate difference in days times 1440, truncated. Example: 0.0125
                        // days gives 18.
                        if (bRunByClient == false)
                        {
                            xModel.MHistory.LastRunStatus = iAlarmCode;
                            xModel.MHistory.LastRunCompleted = System.DateTime.Now;
                            xModel.MHistory.LastRunLasted = (int)((xModel.MHistory.LastRunCompleted.ToOADate() - dtStartTime.ToOADate()) * 1440d);
                        }

                        iErrorInstructionNumber = 525;
                        //SIGAPO status:11
                        fSigValue = 11f;
                        // SigApoStatus is set to 11 before results are read. The read uses this
                        // run's dynamic flag and run type, so estimation-type runs read their own
                        // result set.
                        AOLSigIO(2, null, "SigApoStatus", ref fSigValue, out iSigRet);

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "Before retrieving results from model variables");
                            if (sRet != "")
                                break;
                        }

                        /*Context: step7-Calculation-Job Having Finished*/
                        sRet = CxsVariableValuesToTags(ref xPsiList, xModel, sClientID, bIsACMAMDynamicRun, iAcmRunType, xIDSet);
                        if (sRet != "")
                            break;

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "After retrieving results from model variables");
                            if (sRet != "")
                                break;
                        }

                        iErrorInstructionNumber = 530;
                        // bSuccessRun is set as soon as results are on the tags. A later failing
                        // step returns an error in sRet but does not clear it.
                        bSuccessRun = true;

                        // The case is terminated here with the second argument true. The epilogue
                        // calls TerminateCxsCase again on every outcome.
                        sRet = TerminateCxsCase(false, true, ref xModel, sClientID);
                        if (sRet.Length > 0)
                            break;

                        if (bRunPaused)
                        {
                            sRet = Pause(sPauseFlagFile, "After the call to TerminateCxsCase method (before the Get_Out label)");
                            if (sRet != "")
                                break;
                        }

                        iErrorInstructionNumber = 550;
                        // The status passed in comes from marker 350 and is still Unknown when no
                        // convergence check set it.
                        sRet = xModel.SetModelRunStatusToSuccessful(iConvergenceStatus);
                        if (sRet != "")
                            break;

                        FormulaUtils.CheckAOLExcel();
                        AppContentBase.EvaluateAllFormula(sClientID, m_fnEngine);

                        iErrorInstructionNumber = 560;
                        // The watchdog tag of a non-client run is reset to m_ModelWDogCount
                        // through its value object "0". A missing tag or value throws, is logged,
                        // and does not fail the run.
                        if (bRunByClient == false && xModel.WatchDog > 0)
                        {
                            try
                            {
                                AppContentBase.m_dicTIDTagInEng[xModel.WatchDog.ToString()].ValueObjects["0"].Value = (double)m_ModelWDogCount;
                            }
                            catch (Exception Ex)
                            {
                                strMessageText = string.Format(Resources.ErrorEncounteredWhileResettingModelWatchdogValueForModel, xModel.ModelName)
                                    + "  " + Ex.Message + "\r\n" + Ex.StackTrace;
                                WriteEngineLog(strMessageText);
                            }
                        }

                        // The completion message suffix depends on the convergence status only for
                        // HYSYS and APSM types. Every other model gets the plain success text.
                        if ((iModelType == ModelTypeEnum.HYSYS) || (iModelType == ModelTypeEnum.HYSYSWithFlipbook) ||
                            (iModelType == ModelTypeEnum.APSM_Unknown) || (iModelType == ModelTypeEnum.APSM_Flowsheet) || (iModelType == ModelTypeEnum.APSM_BKP))
                        {
                            if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfully)
                            {
                                sSuccessFailure = " " + Resources.Successfully;
                            }
                            else if (iConvergenceStatus == ConvergenceStatusEnum.ExecutionCompletedSuccessfullyWithWarning)
                            {
                                sSuccessFailure = " " + Resources.WithWarning;
                            }
                            else
                            {
                                sSuccessFailure = " " + Resources.Successfully;
                            }
                        }
                        else
                        {
                            sSuccessFailure = " " + Resources.Successfully;
                        }

                        if (bRunByClient)
                        {
                            strMessageText = string.Format(Resources.ClientFinishesRunningModel, sClientName, xModel.ModelName) + sSuccessFailure;
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                        else
                        {
                            // Non-client runs log with client "0" and write SigApoStatus 18. They
                            // then output results together with the post-run indicator tags:
                            // look-ahead results for dynamic cases and normal results otherwise.
                            strMessageText = string.Format(Resources.ClientFinishesRunningModel, "0", xModel.ModelName) + sSuccessFailure;
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                            fSigValue = 18f;
                            AOLSigIO(2, null, "SigApoStatus", ref fSigValue, out iSigRet);

                            if (xModel.IsDynamicCase)
                            {
                                OutputData(xModel, xModel.HsLookaheadResultTID, xModel.HsPostRunIndicatorTID);
                                isLookAheadCalcSuccess = true;
                            }
                            else
                            {
                                OutputData(xModel, xModel.HsResultTID, xModel.HsPostRunIndicatorTID);
                            }

                            isCalcSuccess = true;
                        }

                        iErrorInstructionNumber = 565;
                        // Client runs are only marked locked, while non-client runs call
                        // UpdateData.
                        if (bRunByClient)
                        {
                            bModelLocked = true;
                        }
                        else
                        {
                            UpdateData();
                        }

                        iErrorInstructionNumber = 570;
                        // The history folder is renamed only on this success path. The failure
                        // path leaves it as created.
                        RenameHistFolderOnSuccess(true, xModel.HistoryRoot, HSYearMonth);
                        iErrorInstructionNumber = 580;
                    }
                    else
                    {
                        // On failure the run gets alarm code 2. The log line carries the EI marker
                        // of the last stage reached, and a client run is marked locked.
                        iAlarmCode = 2;
                        bSuccessRun = false;
                        if (bRunByClient == false)
                        {
                            xModel.MHistory.LastRunStatus = iAlarmCode;
                        }
                        strMessageText = string.Format(Resources.ClientFinishesRunningModel, "0", xModel.ModelName) + " " + Resources.WithError;
                        MessageUtils.WriteEngineLog(strMessageText + "  EI=" + iErrorInstructionNumber.ToString(), m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                        MessageToClientPanels(strMessageText);
                        if (bRunByClient)
                        {
                            bModelLocked = true;
                        }

                        // Failed estimation-type runs still save a copy under the
                        // AfterInputUpdate_ name. A client run follows its client's save setting
                        // and a non-client run follows m_SchedulerSaveFlag; only the non-client
                        // path switches to ".bkp" for APSM_BKP models.
                        if (iAcmRunType == AcmRunTypeEnum.DataRecon || iAcmRunType == AcmRunTypeEnum.Optimization)
                        {
                            // Save results even if model fails.
                            if (bRunByClient)
                            {
                                if (ClientAppContent.m_dicClient[sClientID].SaveAfterRun > 0 || SaveAfterRun == true)
                                {
                                    if (xModel.CxsCase.CanSaveCopyAs)
                                    {
                                        xModel.CxsCase.SaveCopyAs(Path.Combine(xModel.OnDirModelFolder, strAfterRunFileName));
                                    }
                                    else
                                    {
                                        xModel.CxsCase.Save();
                                        File.Copy(sPath, Path.Combine(xModel.OnDirModelFolder, strAfterRunFileName));
                                    }

                                    if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, strAfterRunFileName)) == true)
                                    {
                                        try
                                        {
                                            System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, strAfterRunFileName),
                                                Path.Combine(xModel.HistoryRoot, HSYearMonth, strAfterRunFileName));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            else if (ClientAppContent.m_SchedulerSaveFlag > 0 || SaveAfterRun == true)
                            {
                                if (iModelType == ModelTypeEnum.APSM_BKP)
                                {
                                    AfterInputUpdateSaveFN = Path.GetFileNameWithoutExtension(strAfterRunFileName) + ".bkp";
                                }
                                else
                                {
                                    AfterInputUpdateSaveFN = strAfterRunFileName;
                                }

                                if (xModel.CxsCase.CanSaveCopyAs)
                                {
                                    xModel.CxsCase.SaveCopyAs(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN));
                                }
                                else
                                {
                                    xModel.CxsCase.Save();
                                    File.Copy(sPath, Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN));
                                }

                                if (System.IO.File.Exists(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN)) == true)
                                {
                                    try
                                    {
                                        System.IO.File.Move(Path.Combine(xModel.OnDirModelFolder, AfterInputUpdateSaveFN),
                                            Path.Combine(xModel.HistoryRoot, HSYearMonth, AfterInputUpdateSaveFN));
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                } while (false);
            }
            catch (Exception Ex)
            {
                // Any exception inside the block ends the run with its message and stack trace,
                // including file errors from copies outside the inner try blocks. The epilogue
                // below still runs.
                sRet = Ex.Message + "\r\n" + Ex.StackTrace;
            }

            //Context: step10-Over
            if (isCalcSuccess == true)
            {
                // The epilogue collects in iT5xx the tag IDs whose results were produced: result
                // tags, post-run indicator tags and, after a successful look-ahead, look-ahead
                // result tags. An ID that appears in several lists is kept once.
                iT5xx = new System.Collections.Generic.HashSet<int>();
                foreach (int i_t in xModel.HsResultTID)
                {
                    if (!iT5xx.Contains(i_t))
                    {
                        iT5xx.Add(i_t);
                    }
                }
                foreach (int i_t in xModel.HsPostRunIndicatorTID)
                {
                    if (!iT5xx.Contains(i_t))
                    {
                        iT5xx.Add(i_t);
                    }
                }
                if (isLookAheadCalcSuccess)
                {
                    foreach (int i_t in xModel.HsLookaheadResultTID)
                    {
                        if (!iT5xx.Contains(i_t))
                        {
                            iT5xx.Add(i_t);
                        }
                    }
                }

                // An error from adding the unlinked-tag lines is logged with the routine name and
                // then cleared, so it never reaches the return value.
                sRet1 = AddLinesForTagsNotDirectlyLinkedToOutputVars(sClientID, iT5xx, xIDSet,
                    sOutputFilePathNameCurRun, ref xPsiList);
                if (sRet1.Length > 0)
                {
                    sRet1 += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sRet1, true);
                    MessageToClientPanels(sRet1);
                    sRet1 = "";
                }
                PrintOutputToFile(xPsiList, sOutputFilePathNameCurRun);
            }

            // TerminateCxsCase gets true as its first argument exactly when the run has an error.
            // Its own error is only logged and does not change the return value.
            sRet1 = TerminateCxsCase((sRet.Length > 0), true, ref xModel, sClientID);
            if (sRet1.Length > 0)
            {
                MessageUtils.WriteEngineLog(sRet1, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                MessageToClientPanels(sRet1);
            }

            if (sRet.Length > 0)
            {
                // The error is tagged with the declaring type's name and the method signature
                // text, both obtained by reflection.
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            // CleanUpHistoryFolders runs on every outcome.
            CleanUpHistoryFolders(true, xModel.HistoryRoot, xModel.ModelName);
            // If the case was not saved on purpose, the model file is replaced by the backup. This
            // undoes in-place saves such as those used to produce copies when SaveCopyAs is
            // unavailable. The backup is deleted either way, and each file step logs its own error
            // without stopping the next.
            if (bModelBackup)
            {
                if (sModelBackupFullPathName != "")
                {
                    if (File.Exists(sModelBackupFullPathName))
                    {
                        if (!bSaveChanges)
                        {
                            try
                            {
                                if (File.Exists(sPath))
                                {
                                    File.Delete(sPath);
                                }
                            }
                            catch (Exception Ex)
                            {
                                strMessageText = Ex.Message + "\r\n" + Ex.StackTrace;
                                MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                MessageToClientPanels(strMessageText);
                            }
                            try
                            {
                                File.Copy(sModelBackupFullPathName, sPath, true);
                            }
                            catch (Exception Ex)
                            {
                                strMessageText = Ex.Message + "\r\n" + Ex.StackTrace;
                                MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                                MessageToClientPanels(strMessageText);
                            }
                        }
                        try
                        {
                            if (File.Exists(sModelBackupFullPathName))
                            {
                                File.Delete(sModelBackupFullPathName);
                            }
                        }
                        catch (Exception Ex)
                        {
                            strMessageText = Ex.Message + "\r\n" + Ex.StackTrace;
                            MessageUtils.WriteEngineLog(strMessageText, m_fnEngine, ClientAppContent.m_MaxLogFileSize);
                            MessageToClientPanels(strMessageText);
                        }
                    }
                }
            }

            if (bModelLocked == true)
            {
                xNotifiedObject.SendMessage(xModel.ModelName, "", iAlarmCode);
            }

            // xNotifiedObject is a ref parameter, so the caller's reference is cleared as well.
            xNotifiedObject = null;
            xModel.OnRunnerExit(sClientID);
            // For non-client runs, an error text or a non-zero alarm code leads to
            // PostFailedRunActions with iRunStatus, and otherwise to WaitAfterSuccesfulRun.
            // Example: a failed estimation setup returns an empty sRet but alarm code 2, so it
            // still goes to PostFailedRunActions.
            if (!bRunByClient)
            {
                if (sRet != "" || iAlarmCode != 0)
                {
                    xModel.PostFailedRunActions(iRunStatus, 0);
                }
                else
                {
                    xModel.WaitAfterSuccesfulRun();
                }
            }
            return sRet;
        }
    }
}
