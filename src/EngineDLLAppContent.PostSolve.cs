/*
 * Runs the post-solve step for one optimisation case and then finalises that case's journaling and
 * solver files. PostSolve finds the case's script and checks that its files exist. It then runs
 * the script in the way that suits the model type: an Aspen Plus EO driver, a per-subflowsheet
 * HYSYS EO driver, or a Modeler library script. Last it calls CaseCleanup. CaseCleanup resets
 * history and journal devices and builds the replay and plant journal files from the case journal.
 * It then saves time-stamped copies of the solver files in the model's online folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AOLUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        /// <summary>
        /// Returns 0, or -101 when the journal device could not be reset to the terminal; any
        /// exception from the journaling part is rethrown with this routine's name appended, while
        /// failures in the file-saving part are swallowed.
        /// </summary>
        public static int CaseCleanup(AOLUtils.IEngModel xModel, short iCaseNo, short iCasePhase)
        {
            // Error text carried to label L0; a non-empty value there is turned into a thrown
            // exception, so each handled error clears it before jumping.
            string e_Msg = "";

            // Name of the case journal; stays empty unless the case and phase qualify, and an
            // empty value blocks creation of every derived journal below.
            string fnJouNow = "";
            string strJouDeviceName = "";

            int iRetval = 0;

            string strAspenSaveFileTime = "";
            string strAspenSaveFileMode = "";
            string strAspenSaveFileNoDateTime = "";
            string strAspenSaveFile = "";
            string strAspenSaveFileOnline = "";
            string strCommand = "";
            string strSubflowsheetName = "";

            string strPlantDataJouFileName = "";
            string strPlantParamJouFileName = "";
            string strPlantVCJouFileName = "";

            int iJouNo = 0;

            RTOCase xCase;

            try
            {
                // History is reset with empty names for Aspen Plus models, and once per top-level
                // subflowsheet for HYSYS EO and fleet models; other model types skip this step.
                if (xModel.IsAPlusModel)
                {
                    SetHistoryDeviceDvr(xModel, "", ""); //set HISTORY
                }
                else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet) // HYSYS or OTS
                {
                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        SetHistoryDeviceDvrForHEOSubflowsheet(xModel, xModel.HEOTopLevelSubflowsheetList[i], "", "");//set HISTORY
                    }
                }

                fnJouNow = "";

                //Finalize the journal file that has been storing the calculation results for the case
                //reset the journal file to device no. 1 and close the device for the journal file
                xCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];

                // Only cases 1 to 3 in phase 10 or 11 produce a case journal and replay name; for
                // example, case 3 in phase 10 gets a replay file but no plant journals, which are
                // limited to cases 1 and 2.
                if (iCaseNo > 0 && iCaseNo < 4)
                {
                    if (iCasePhase == 10 || iCasePhase == 11)
                    {
                        fnJouNow = xCase.JouFile;
                        strJouDeviceName = xCase.ReplayJouFile;
                    }
                }

                if (fnJouNow != "")
                {
                    // The journal device must be moved back to the terminal before the case
                    // journal is read or copied into other journal files.
                    e_Msg = SetJournalDeviceToTerminal(xModel);
                    if (e_Msg != "")
                    {
                        iRetval = -101;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ErrorResettingJournaling + " \r\n" + e_Msg, true);
                        e_Msg = "";
                        // e_Msg was cleared, so L0 does not throw; the derived journals are
                        // skipped, the solver files are still saved, and -101 is returned.
                        goto L0;
                    }
                }

                //Save journal file for replay
                if (strJouDeviceName != "")
                {
                    // The missing-journal condition is only logged; the return value is put back
                    // to 0, so the caller still sees success.
                    if (fnJouNow == "")
                    {
                        iRetval = 101;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.UnableToCreateReplayJournalFileNoCaseJournalFileSpecified, true);
                        iRetval = 0;
                    }
                    else if (xModel.JouInit == "")
                    {
                        // When both the case journal and the model's initial journal are known,
                        // the replay file is built on device 2: it is first written from the
                        // initial journal and then the case journal is appended.
                        iRetval = 102;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.UnableToCreateReplayJournalFileNoCaseJournalFileSpecified, true);
                        iRetval = 0;
                    }
                    else
                    {
                        //Create a new journal file from the original journal.in file
                        AddJournal(xModel, m_RTOSolution.ModelPath, "w", xModel.JouInit, strJouDeviceName, 2, out iJouNo);
                        //Append the replay journal file  from the case's journal file
                        AddJournal(xModel, m_RTOSolution.ModelPath, "a", fnJouNow, strJouDeviceName, 2, out iJouNo);
                    }
                }

                //Log plant terminal output
                strPlantDataJouFileName = "";
                // The plant data, parameter and VC journals are each written fresh ("w") from the
                // case journal on devices 3, 4 and 5 respectively, and only for cases 1 and 2 in
                // phase 10 or 11.
                if (iCaseNo == 1 || iCaseNo == 2)
                {
                    if (iCasePhase == 10 || iCasePhase == 11)
                    {
                        strPlantDataJouFileName = xCase.DcsJouFile;
                    }
                }

                if (strPlantDataJouFileName != "")
                {
                    //create a journal file 
                    if (fnJouNow == "")
                    {
                        // As with the replay journal, this error code is logged only and then
                        // reset to 0.
                        iRetval = 103;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.UnableToCreatePlantDataJournalFileNoCaseJournalFileSpecified, true);
                        iRetval = 0;
                    }
                    else
                    {
                        AddJournal(xModel, m_RTOSolution.ModelPath, "w", fnJouNow, strPlantDataJouFileName, 3, out iJouNo);
                    }
                }

                //Log plant parameter info
                strPlantParamJouFileName = "";
                if (iCaseNo == 1 || iCaseNo == 2)
                {
                    if (iCasePhase == 10 || iCasePhase == 11)
                    {
                        strPlantParamJouFileName = xCase.ParamJouFile;
                    }
                }

                if (strPlantParamJouFileName != "")
                {
                    //create a journal file 
                    if (fnJouNow == "")
                    {
                        // Same handling as the plant data journal: log, then keep the return value
                        // at 0.
                        iRetval = 103;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.UnableToCreatePlantParametersJournalFileNoCaseJournalFileSpecified, true);
                        iRetval = 0;
                    }
                    else
                    {
                        AddJournal(xModel, m_RTOSolution.ModelPath, "w", fnJouNow, strPlantParamJouFileName, 4, out iJouNo);
                    }
                }

                //Log plant VC info
                strPlantVCJouFileName = "";
                if (iCaseNo == 1 || iCaseNo == 2)
                {
                    if (iCasePhase == 10 || iCasePhase == 11)
                    {
                        strPlantVCJouFileName = xCase.VCJouFile;
                    }
                }
                if (strPlantVCJouFileName != "")
                {
                    //create a journal file 
                    if (fnJouNow == "")
                    {
                        // Same handling as above: log, then keep the return value at 0.
                        iRetval = 103;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.UnableToCreatePlantVCJournalFileNoCaseJournalFileSpecified, true);
                        iRetval = 0;
                    }
                    else
                    {
                        AddJournal(xModel, m_RTOSolution.ModelPath, "w", fnJouNow, strPlantVCJouFileName, 5, out iJouNo);
                    }

                }
            }
            catch (Exception ex)
            {
                // Message and stack trace are kept so the exception rethrown at L0 carries both.
                e_Msg = ex.Message + "\r\n" + ex.StackTrace;
            }
L0:
            if (e_Msg.Length > 0)
            {
                // Appends the declaring type and method signature so the engine log shows where
                // the failure came from.
                e_Msg = e_Msg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw (new Exception(e_Msg));
            }

            //Save copies of the solver files under time-stamped names for later use
            try
            {
                // This second phase runs even after the -101 path, because that path reaches L0
                // with an empty message.
                if (xModel.IsAPlusModel)
                {
                    // An empty base name means there is no temp solver file to copy, so the whole
                    // save step is skipped.
                    strAspenSaveFileNoDateTime = AOLUtils.FileFolderUtils.GetAPTempFileName(xModel.OnDirModelFolder);
                    if (strAspenSaveFileNoDateTime == "")
                    {
                        goto L1;
                    }

                    // Each of the three solver files is handled on its own; a missing one is
                    // skipped without affecting the others.
                    string[] saExt = { ".atslv", ".atact", ".his" };

                    for (int i = 0; i < saExt.Length; i++)
                    {
                        strAspenSaveFile = Path.Combine(xModel.OnDirModelFolder, strAspenSaveFileNoDateTime + saExt[i]);
                        if (File.Exists(strAspenSaveFile))
                        {
                            // Case 3 passes flag 2 to GetSolModeStr and other cases pass 1; the
                            // returned time string becomes the base of the copy's name, e.g.
                            // <time>.atslv in the online folder.
                            if (iCaseNo == 3)
                            {
                                // Here the case is fetched from RTOCaseCol by integer index, while
                                // the journaling part above uses the case number's string key.
                                AOLUtils.FileFolderUtils.GetSolModeStr(((RTOCase)xModel.RTOCaseCol[(int)iCaseNo]).SolMode, 2, out strAspenSaveFileMode, out strAspenSaveFileTime);
                            }
                            else
                            {
                                AOLUtils.FileFolderUtils.GetSolModeStr(((RTOCase)xModel.RTOCaseCol[(int)iCaseNo]).SolMode, 1, out strAspenSaveFileMode, out strAspenSaveFileTime);
                            }
                            strAspenSaveFileOnline = Path.Combine(xModel.OnDirModelFolder, strAspenSaveFileTime + saExt[i]);

                            try
                            {
                                // The copy overwrites any existing file of that name, and copy
                                // errors are ignored so the ASPEN ONLINE command still runs.
                                File.Copy(strAspenSaveFile, strAspenSaveFileOnline, true);
                            }
                            catch
                            {
                            }
                            // The command text is sent through get_ParamStringValue and names the
                            // untimed temp file, not the time-stamped copy.
                            strCommand = "ASPEN ONLINE " + Path.Combine(xModel.OnDirModelFolder, strAspenSaveFileNoDateTime + saExt[i]);
                            xModel.APServer.get_ParamStringValue(strCommand);
                        }
                    }
                }
                else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)// HYSYS or OTS
                {
                    xCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];
                    // Converts the case's HYSYS EO solution mode into one mode per top-level
                    // subflowsheet; a conversion error is only logged, and the loop still indexes
                    // the returned list.
                    e_Msg = HEOSolModeToOOMFSolMode(xModel, xCase.HEOSolMode, out List<short> shSolModeCol);

                    if (e_Msg != "")
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, e_Msg, true);
                        e_Msg = "";
                    }
                    // shSolModeCol is read by the same index as the subflowsheet list; if it has
                    // fewer entries, the resulting exception is swallowed by the outer catch and
                    // the remaining files are not saved.
                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        // The case's CaseFlag selects the time-string form, and each saved file is
                        // named <time>_<subflowsheet>.atact or .atslv.
                        AOLUtils.FileFolderUtils.GetSolModeStr(shSolModeCol[i], xCase.CaseFlag, out strAspenSaveFileMode, out strAspenSaveFileTime);
                        strSubflowsheetName = xModel.HEOTopLevelSubflowsheetList[i];
                        //save .atact file
                        e_Msg = SaveAtactFileHYSYSEO(xModel.CxsCase, strSubflowsheetName, Path.Combine(xModel.OnDirModelFolder,
                            strAspenSaveFileTime + "_" + strSubflowsheetName + ".atact"));
                        // Errors from each save are logged and cleared, so one failed file does
                        // not stop the other file or the other subflowsheets.
                        if (e_Msg != "")
                        {
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, e_Msg, true);
                            e_Msg = "";
                        }
                        //save .atslv file
                        e_Msg = SaveAtslvFileHYSYSEO(xModel.CxsCase, strSubflowsheetName, Path.Combine(xModel.OnDirModelFolder,
                            strAspenSaveFileTime + "_" + strSubflowsheetName + ".atslv"));
                        if (e_Msg != "")
                        {
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, e_Msg, true);
                            e_Msg = "";
                        }
                    }
                }
            }
            catch
            {
            }

// Reached both normally and when Aspen Plus has no temp file base name; returns the journaling
// status only.
L1:

            return iRetval;
        }

        /// <summary>
        /// Invoke Post-Solve script in form of vba file or library subroutine, install Case plot file in *Online sub-folder
        /// then close Journaling
        /// </summary>
        public static int PostSolve(AOLUtils.IEngModel xModel, string sModelPath, short iCaseNo, ref short iCasePhase)
        {
            // Returns 0 on success; -4 for script specification or invocation problems; -3 when a
            // script problem is followed by a cleanup failure; or 1020 or -1021 passed straight
            // through from the script driver. Unhandled errors are rethrown, and CaseCleanup is
            // skipped in that case.
            string e_Msg = "";

            int iStatus = 0;
            int iRetval = 0;

            try
            {
                // iStatus starts with the value GetScriptName reports and is later passed by
                // reference to the script drivers, so whatever status they leave there is what the
                // checks after the script test.
                string fn = GetScriptName(xModel, iCaseNo, iCasePhase, out iStatus);

                // With no script name the method goes straight to CaseCleanup and returns 0 unless
                // cleanup throws.
                if (!string.IsNullOrWhiteSpace(fn))
                {
                    // Also returns the HYSYS EO function names and their target top-level
                    // subflowsheets, which the HYSYS driver uses as paired lists.
                    e_Msg = ScriptFilesExist(xModel, xModel.OnDirModelFolder, fn, AppContentBase.m_fnEngine, out bool bInvokeScript,
                        out bool bMissingScriptFile,
                        out bool bInvalidSubflowsheetNameEncountered, out List<string> strHEOExecuteFuncNameCol,
                        out List<string> strExecuteToTopLevelSubflowsheetNameCol);

                    if (e_Msg != "")
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, fn)
                            + "\r\n" + e_Msg, true);
                        e_Msg = "";
                        // The message is cleared before the jump, so L0 does not throw and
                        // CaseCleanup still runs; iRetval stays -4.
                        iRetval = -4;
                        goto L0;
                    }

                    // Missing files and invalid subflowsheet names are each treated like a
                    // specification error: log, return -4, still clean up.
                    if (bMissingScriptFile)
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing), true);
                        iRetval = -4;
                        goto L0;
                    }

                    if (bInvalidSubflowsheetNameEncountered)
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered), true);
                        iRetval = -4;
                        goto L0;
                    }

                    // When the check reports nothing to invoke, the script is skipped and the
                    // status checks below are not made.
                    if (bInvokeScript)
                    {
                        if (xModel.IsAPlusModel)
                        {
                            // The Aspen Plus driver reports its result through iStatus and uses
                            // the message parameter names for script output.
                            SimulatorUtils.APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer, xModel.SimEng, xModel.OnDirModelFolder, fn,
                                xModel.MsgTextParamName, xModel.MsgFlagParamName, AppContentBase.m_fnEngine, ref iStatus);
                        }
                        else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet) // HYSYS or OTS
                        {
                            SimulatorUtils.HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase, xModel.OnDirModelFolder, fn,
                                strHEOExecuteFuncNameCol, strExecuteToTopLevelSubflowsheetNameCol,
                                xModel.MsgTextParamName, xModel.MsgFlagParamName, AppContentBase.m_fnEngine, ref iStatus);
                        }
                        else
                        {
                            // Modeler-based models use the case's solution mode: 0 runs nothing, 2
                            // runs the reconciliation script, and any other value runs the
                            // optimisation script.
                            e_Msg = GetSolMode(xModel, iCaseNo, out short sngSimMode);
                            if (e_Msg != "")
                            {
                                // Unlike the script-check failures, this path keeps the message,
                                // so L0 throws and CaseCleanup is not called.
                                goto L0;
                            }

                            if (sngSimMode != 0)
                            {
                                if (sngSimMode == 2)// if openloop mode
                                {
                                    if (xModel.IsAUModel)
                                    {
                                        // Utilities models use the "Utilities" library, and
                                        // exceptions here reach the outer catch; other Modeler
                                        // models use the "Modeler" library with exceptions
                                        // ignored.
                                        xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Utilities", "PostRecon");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // instance of Modeler document
                                            xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PostRecon");
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                                else
                                {
                                    if (xModel.IsAUModel)
                                    {
                                        MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.AspenUtilitiesModelOptimizationCompleted, xModel.ModelName));
                                        // After PostOpt, Utilities models run a post-optimal
                                        // simulation, and only its failure sets iStatus to -4;
                                        // success only sends a message to the client panels.
                                        xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Utilities", "PostOpt");
                                        ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
                                        if (((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Successful == true)
                                        {
                                            MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.AspenUtilitiesModelPostOptimalSimulationCompleted,
                                            xModel.ModelName));
                                        }
                                        else
                                        {
                                            MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.AspenUtilitiesModelFailedDuringPostOptimalSimulationRun,
                                            xModel.ModelName));
                                            iStatus = -4;
                                        }

                                    }
                                    else
                                    {
                                        // Errors from the generic Modeler PostOpt script are
                                        // ignored, so iStatus keeps its earlier value.
                                        try
                                        {
                                            // instance of Modeler document
                                            xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PostOpt");
                                        }
                                        catch (Exception)
                                        {

                                        }

                                    }

                                }
                            }
                        }
                        // These two statuses end the case early: the phase is forced to 11 for the
                        // caller through the ref parameter, and cleanup runs for phase 11.
                        if (iStatus == 1020
                        || iStatus == -1021)
                        {
                            iCasePhase = 11;
                            // The cleanup result is not checked here, and the script status is
                            // returned as it is.
                            CaseCleanup(xModel, iCaseNo, iCasePhase);
                            iRetval = iStatus;
                            return iRetval;
                        }

                        // Any other non-zero status, including one left over from GetScriptName,
                        // is reported as a script invocation problem.
                        if (iStatus != 0)
                        {
                            iRetval = -4;
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                                AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + fn, true);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Caught errors are rethrown at L0 with the routine name, and the normal cleanup
                // below is then skipped.
                e_Msg = ex.Message + "\r\n" + ex.StackTrace;
            }
        L0:
            if (e_Msg.Length > 0)
            {
                e_Msg = e_Msg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw (new Exception(e_Msg));
            }

            // Cleanup runs with the possibly updated phase after every non-throwing path through
            // the script step.
            int iStatus1 = CaseCleanup(xModel, iCaseNo, iCasePhase);
            // The result becomes -3 only when both the script step and cleanup failed; a cleanup
            // failure after a successful script leaves the result at 0.
            if (iStatus1 != 0 && iRetval != 0)
            {
                iRetval = -3;
                AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ErrorClosingLogDevices, true);
            }
            return iRetval;
        }

    }
}
