/*
 * Runs the pre-solve steps for one engine case on a simulator model, wrapping them in bracketing
 * journal comments and sending script commands either to the single APlus engine or, for HYSYS EO
 * and fleet models, to every top-level HYSYS EO subflowsheet. PreSolve0 switches the solution
 * mode, sets CYCLE_CASE_NUMBER and runs the script for the case and phase. PreSolve1 restores the
 * base specification when a saved base file exists, and for case 2 reloads variable values from a
 * second saved file. It then runs the case/phase script. Both methods report a nonzero status
 * after setting the phase to 11 and calling CaseCleanup, and throw when a journal comment fails or
 * an exception is caught. The journal helpers build "set JOURNAL_..." commands and route them the
 * same way; the device helpers return an error string, while SetJournalLevel throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Principal;
using System.Runtime.InteropServices;

using AOLUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        /// <summary>
        /// Returns 0 on success, -2 when reloading saved values fails and -4 when restoring the
        /// spec or the script step fails; each nonzero result goes through CaseCleanup with
        /// iCasePhase set to 11. Journal failures and caught exceptions are thrown instead, and in
        /// that path CaseCleanup is not called. The steps run in a fixed order: opening "{{APO"
        /// comment, spec restore, case-2 value reload, script, closing "}}APO" comment.
        /// </summary>
        public static int PreSolve1(IEngModel xModel,
                                    short iCaseNo,
                                    ref short iCasePhase)
        {
            string sStat = "";
            // Flag array of 15 entries that is passed to the restore routines; an entry set to 1
            // selects part of what gets restored.
            int[] sFilter = new int[15];
            int ostat = 0;
            int rStat = 0;
            string cfName = "";
            string sModelPath;
            bool cExists = false;
            try
            {

                // Model folder against which every saved-file name below is resolved.
                sModelPath = xModel.OnDirModelFolder;
                // == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = = = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == =

                sStat = JournalComment(xModel, "{{APO");
                // A failed journal comment jumps to lbl_Exit, where the non-empty sStat is turned
                // into a thrown exception.
                if (sStat != "")
                    goto lbl_Exit;


                for (int n = 0; n < sFilter.Length; n++)
                    sFilter[n] = 0;
                sFilter[0] = 1;
                sFilter[2] = 1;
                sFilter[4] = 1;
                sFilter[8] = 1;
                sFilter[7] = 1;
                if (iCaseNo == 1)
                    sFilter[3] = 1;

                // ==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==
                //                              Local Base Saved XFileName

                if (xModel.IsAPlusModel || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    // Selector 1 asks for the base saved file name, built from the SolMode of
                    // cases 1 to 3. A naming error is logged and cleared, so it does not stop the
                    // run and cfName keeps whatever was returned.
                    sStat = AOLUtils.FileFolderUtils.XFileName(1,
                                                               ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                                               ((RTOCase)xModel.RTOCaseCol[2]).SolMode,
                                                               ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                                               "",
                                                               out cfName, out ostat);
                    if (sStat != "")
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           sStat,
                                                           true);
                        sStat = "";
                    }
                }
                else
                {
                    // Model types other than APlus and HYSYS EO take the name from the snapshot
                    // naming routine instead, with the same selector and the same non-fatal error
                    // handling.
                    sStat = GetAMSnapshotName(1,
                                              ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                              ((RTOCase)xModel.RTOCaseCol[2]).SolMode,
                                              ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                              "",
                                              out cfName);

                    if (sStat != "")
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           sStat,
                                                           true);
                        sStat = "";
                    }
                }

                // APlus, AU and ACM models look for the file directly in the model folder. HYSYS
                // EO models delegate the check to a helper. For any other model type cExists stays
                // false, so the spec is not restored.
                if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
                    cExists = File.Exists(Path.Combine(sModelPath, cfName));
                else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    // For HYSYS EO, an error from the existence helper is fatal, unlike naming
                    // errors: it jumps to lbl_Exit and is thrown.
                    sStat = BaseBaseREfXFileExistsForHEO(xModel, cfName, out cExists, out string filenames, out List<string> HYSYSEOSubflowsheetLists);
                    if (sStat != "")
                        goto lbl_Exit;
                }


                // The spec is restored only when the base file exists and m_AOLRunType is not 2.
                // RestoreSpec already logs its own error text, so only its ostat is examined here.
                if (cExists && m_AOLRunType != 2)
                {
                    RestoreSpec(xModel, out ostat);
                    if (ostat != 0)
                    {
                        // Any RestoreSpec failure (ostat -1) becomes -4, and the case is cleaned
                        // up at lbl_Exit.
                        rStat = -4;
                        goto lbl_Exit;
                    }
                }

                // == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = == = ==
                //                              Local Base Saved XFileName

                if (iCaseNo == 2)
                {
                    // Case 2 also reloads values from the selector-6 saved file, with a filter
                    // that has only entry 3 set.
                    for (int n = 0; n < sFilter.Length; n++)
                        sFilter[n] = 0;
                    sFilter[3] = 1;

                    if (xModel.IsAPlusModel)
                    {
                        // Selector 6 names the file whose values are replayed into an APlus model.
                        sStat = AOLUtils.FileFolderUtils.XFileName(6,
                                                                          ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                                                          ((RTOCase)xModel.RTOCaseCol[2]).SolMode,
                                                                          ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                                                          "",
                                                                          out cfName, out ostat);
                        if (sStat != "")
                        {
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               sStat,
                                                               true);
                            sStat = "";
                        }

                        // A missing file is not an error: the reload is skipped and the script
                        // step still runs.
                        if (!File.Exists(Path.Combine(sModelPath, cfName)))
                            goto lbl_1;

                        // When DisableReplayJou is nonzero, two journal comments record that the
                        // replay was turned off, and the reload is skipped.
                        if (xModel.DisableReplayJou != 0)
                        {
                            sStat = JournalComment(xModel, "Replay journal command to restore values from");
                            if (sStat != "")
                                goto lbl_Exit;
                            sStat = JournalComment(xModel, cfName + " turned off in apo.ini file");
                            if (sStat != "")
                                goto lbl_Exit;
                            goto lbl_1;
                        }

                        // A reload failure logs the error text and a "problem loading" line naming
                        // the file, then returns -2 through lbl_Exit.
                        sStat = AOLRestoreVariables(xModel, cfName, sFilter);
                        if (sStat != "")
                        {
                            rStat = -2;
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               sStat,
                                                               true);
                            sStat = "";
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               string.Format(AOLLocalization.Properties.Resources.ProblemLoading, cfName),
                                                               true);
                            goto lbl_Exit;
                        }
                    }
                    else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                    {
                        // HYSYS EO naming uses HEOSolMode and yields one generic name per fleet
                        // member. Its ostat is left set and is checked again inside the loop
                        // below.
                        sStat = XFileNamesForHYSYS(xModel,
                                                   6,
                                                   ((RTOCase)xModel.RTOCaseCol[1]).HEOSolMode,
                                                   ((RTOCase)xModel.RTOCaseCol[2]).HEOSolMode,
                                                   ((RTOCase)xModel.RTOCaseCol[3]).HEOSolMode,
                                                   "",
                                                   out List<string> FleetMemberAccessList,
                                                   out ostat);
                        if (sStat != "")
                        {
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               sStat,
                                                               true);
                            sStat = "";
                        }

                        // Pairs entry ii of HEOTopLevelSubflowsheetList with entry ii of
                        // FleetMemberAccessList, so the access list must have at least as many
                        // entries as there are subflowsheets.
                        for (int ii = 0; ii < xModel.HEOTopLevelSubflowsheetList.Count; ii++)
                        {
                            // Converts the generic name into the file name for this subflowsheet,
                            // which is then looked up in the model folder.
                            cfName = AOLUtils.FileNames.GenericFileNameToHEOFileName(FleetMemberAccessList[ii],
                                                                                     xModel.HEOTopLevelSubflowsheetList[ii]);

                            // A missing file skips only this subflowsheet; the remaining
                            // subflowsheets are still reloaded.
                            if (!File.Exists(Path.Combine(sModelPath, cfName)))
                                continue;

                            if (xModel.DisableReplayJou != 0)
                            {
                                sStat = JournalComment(xModel, "Replay journal command to restore values from");
                                if (sStat != "")
                                    goto lbl_Exit;
                                sStat = JournalComment(xModel, cfName + " turned off in apo.ini file");
                                if (sStat != "")
                                    goto lbl_Exit;
                                // With replay disabled, each existing file gets its own pair of
                                // journal comments before it is skipped.
                                continue;
                            }

                            sStat = AOLRestoreVariablesForHEOSubflowsheet(xModel,
                                                                          xModel.HEOTopLevelSubflowsheetList[ii],
                                                                          sFilter,
                                                                          FleetMemberAccessList[ii]);
                            // ostat still holds the status from XFileNamesForHYSYS here, so a
                            // nonzero naming status also fails the first subflowsheet whose file
                            // exists. Either kind of failure gives -2.
                            if (sStat != "" || ostat != 0)
                            {
                                rStat = -2;
                                MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                                   sStat,
                                                                   true);
                                sStat = "";
                                MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                                   string.Format(AOLLocalization.Properties.Resources.ProblemLoading, cfName),
                                                                   true);
                                goto lbl_Exit;
                            }
                        }


                    }
                    else
                    {
                        // Other model types use the selector-6 snapshot name, again treating a
                        // naming error as non-fatal.
                        sStat = GetAMSnapshotName(6,
                                                  ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                                  ((RTOCase)xModel.RTOCaseCol[2]).SolMode,
                                                  ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                                  "",
                                                  out cfName);
                        if (sStat != "")
                        {
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               sStat,
                                                               true);
                            sStat = "";
                        }

                        if (File.Exists(Path.Combine(sModelPath, cfName)))
                        {
                            // For these models a disabled replay skips the reload silently, with
                            // no journal comments.
                            if (xModel.DisableReplayJou != 0)
                                goto lbl_1;
                            // Loads the filtered values from the snapshot file. A failure is
                            // handled the same way as the APlus reload and gives -2.
                            sStat = UpdateVariablesFromSnapshotFile(xModel, cfName, sFilter);
                            if (sStat != "")
                            {
                                rStat = -2;
                                MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                                   sStat,
                                                                   true);
                                sStat = "";
                                MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                                   string.Format(AOLLocalization.Properties.Resources.ProblemLoading, cfName),
                                                                   true);
                                goto lbl_Exit;
                            }
                        }
                    }


                }

            // Every path that does not exit early arrives here, including skipped reloads.
            // GetScriptName writes its status into ostat, which is checked only after a script is
            // invoked.
            lbl_1:
                cfName = GetScriptName(xModel, iCaseNo, iCasePhase, out ostat);  // get script for this case and this phase
                // A blank name means no script is set for this case and phase, so the method goes
                // straight to the closing journal comment.
                if (string.IsNullOrWhiteSpace(cfName) == false)
                {
                    // Checks the script specification before anything runs. It reports whether an
                    // invocation is present, whether a script file is missing, and whether a named
                    // HYSYS EO subflowsheet is not top level, and it returns the matching
                    // subflowsheet names and paths.
                    sStat = ScriptFilesExist(xModel, xModel.OnDirModelFolder, cfName, EngineDLLAppContent.m_fnEngine,
                                             out bool scriptIinvocationPresent, out bool missingScript,
                                             out bool ssDHEOSubhasNotTopLevel, out List<string> subflowsheetList,
                                             out List<string> subflowsheetpaths);
                    // An error while checking the specification is logged along with the script
                    // name and gives -4.
                    if (sStat != "")
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           string.Concat(string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, cfName),
                                                                         "\r\n", sStat),
                                                           true);
                        sStat = "";
                        rStat = -4;
                        goto lbl_Exit;
                    }

                    // A missing script file gives -4 before any script runs.
                    if (missingScript)
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing,
                                                           true);
                        rStat = -4;
                        goto lbl_Exit;
                    }

                    // Naming a HYSYS EO subflowsheet that is not top level also gives -4.
                    if (ssDHEOSubhasNotTopLevel)
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered,
                                                           true);
                        rStat = -4;
                        goto lbl_Exit;
                    }


                    // The script runs only when the specification contains an invocation. For
                    // model types other than APlus and HYSYS EO nothing is invoked, sStat stays
                    // empty, and only ostat decides the outcome.
                    if (scriptIinvocationPresent)
                    {
                        if (xModel.IsAPlusModel)
                        {
                            sStat = SimulatorUtils.APEOUtils.InvokeScriptSlvrForAPEO(xModel.SimEng, cfName);
                        }
                        else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                        {
                            sStat = InvokeScriptSlvrForHYSYSEO(xModel.CxsCase, subflowsheetList, subflowsheetpaths);
                        }

                        // ostat at this point holds the status from GetScriptName. For a script
                        // error, 1020 or -1021 the case is cleaned up at once and -4 is returned,
                        // without the closing "}}APO" journal comment.
                        if (sStat != "" || ostat == 1020 || ostat == -1021)
                        {
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + cfName + "\r\n" + sStat,
                                                               true);
                            sStat = "";
                            ostat = -4;
                            iCasePhase = 11;
                            CaseCleanup(xModel, iCaseNo, iCasePhase);

                            rStat = ostat;
                            return rStat;
                        }

                        // Any other nonzero status from GetScriptName gives -4, and the case is
                        // cleaned up at lbl_Exit.
                        if (ostat != 0)
                        {
                            rStat = -4;
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + cfName,
                                                               true);
                            goto lbl_Exit;
                        }
                    }
                }

                // Closing bracket for the "{{APO" comment written at the start; it is written only
                // on the success path.
                sStat = JournalComment(xModel, "}}APO");
                if (sStat != "")
                    goto lbl_Exit;

            }
            catch (Exception e)
            {
                // A caught exception becomes sStat, which lbl_Exit throws again with the routine
                // name added, so callers get an exception rather than a status code.
                sStat = e.Message + "\r\n" + e.StackTrace;
            }
        // ==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==

        lbl_Exit:

            if (sStat.Length > 0)
            {
                // Adds the class and method signature, so the thrown message shows which routine
                // failed.
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sStat);
            }

            // send the error code back within the program
            if (rStat != 0)
            {
                // Phase 11 is the phase passed to CaseCleanup on every failure path in this file.
                iCasePhase = 11;
                CaseCleanup(xModel, iCaseNo, iCasePhase);
            }

            return rStat;

        }
        /// <summary>
        /// Runs the commands in xModel.ScrResetBaseSpec one after another, stopping at the first
        /// failure. On failure it sets ostat to -1, logs the message with the routine name and
        /// returns it; otherwise it returns "" with ostat 0.
        /// </summary>
        static string RestoreSpec(IEngModel xModel,
                                          out int ostat)
        {
            string sStat = "";
            int Retval = 0;
            ostat = 0;

            try
            {

                // An empty spec is not an error: the method returns "" with ostat 0.
                if (xModel.ScrResetBaseSpec == "")
                    goto lbl_Exit; ;

                // AU and ACM models skip the spec commands entirely and report success.
                if (xModel.IsACMAMRModel || xModel.IsAUModel)
                    goto lbl_Exit;

                // Splits the spec into separate commands. A split error ends the method through
                // the shared failure handling.
                sStat = StringUtils.SplitStringDelimiteredByNewLineReplacement(xModel.ScrResetBaseSpec,
                                                                               out string[] cmds);
                if (sStat != "")
                    goto lbl_Exit;


                foreach (string cmd in cmds)
                {
                    // Commands are trimmed, and blank lines are skipped.
                    string cmd2 = cmd.Trim();

                    if (cmd2 == "")
                        continue;

                    if (xModel.IsAPlusModel)
                    {
                        // APlus models execute each command directly on the simulation engine.
                        sStat = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, cmd2);
                        if (sStat != "")
                            goto lbl_Exit;
                    }
                    else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                    {
                        // For HYSYS EO, a command that contains .x" (checked case-insensitively)
                        // goes to the restore-spec script runner. Any other command is sent to
                        // every top-level subflowsheet, except APPLY SOLVER SETTINGS, which is
                        // skipped whatever its case.
                        if (cmd2.IndexOf(".x\"", StringComparison.InvariantCultureIgnoreCase) < 0)
                        {
                            if (string.Compare(cmd2, "APPLY SOLVER SETTINGS", true) == 0)
                                continue;
                            sStat = ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(xModel, cmd2);
                            if (sStat != "")
                                goto lbl_Exit;
                        }
                        else
                        {
                            sStat = ExecuteRestoreSpecScriptForHYSYS(xModel, cmd2);
                            if (sStat != "")
                                goto lbl_Exit;
                        }
                    }
                    if (Retval != 0)
                    {
                        sStat = string.Format(AOLLocalization.Properties.Resources.ProblemExecutingScript, cmd2);
                        goto lbl_Exit;
                    }
                }

            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }

        lbl_Exit:
            if (sStat.Length > 0)
            {
                // The caller checks ostat rather than the returned text, and the text is already
                // logged here.
                ostat = -1;
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                   sStat,
                                                   true);
            }

            return sStat;

        }

        /// <summary>
        /// Returns 0 on success, -5 when the case's solution mode cannot be set, -4 for script
        /// failures, or the status written by Do_Err when setting CYCLE_CASE_NUMBER fails. Each
        /// nonzero result goes through CaseCleanup with phase 11. Unlike PreSolve1, the returned
        /// value is held in ostat, and rStat holds the intermediate statuses.
        /// </summary>
        public static int PreSolve0(IEngModel xModel,
                                    short iCaseNo,
                                    ref short iCasePhase)
        {
            string sStat = "";
            int rStat = 0;
            int ostat = 0;
            string cfName = "";
            try
            {
                sStat = JournalComment(xModel, "{{APO-P0");
                if (sStat != "")
                    goto lbl_Exit;

                // Looks up the case using its number converted to a string as the key, then
                // switches the model to that case's SolMode and HEOSolMode.
                RTOCase rtoCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];
                rStat = ChangeSolMode(xModel, rtoCase.SolMode, rtoCase.HEOSolMode);
                if (rStat != 0)
                {
                    // A nonzero result from ChangeSolMode is reported as an invalid case type and
                    // gives -5.
                    ostat = -5;
                    MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                       string.Format(AOLLocalization.Properties.Resources.InvalidCaseTypeRequested, iCaseNo.ToString()),
                                                       true);
                    goto lbl_Exit;
                }

                if (xModel.IsAPlusModel)
                {
                    // Stores the case number in the CYCLE_CASE_NUMBER integer parameter. For HYSYS
                    // EO it is set in every top-level subflowsheet, and each failure is logged
                    // immediately.
                    sStat = SimulatorUtils.APEOUtils.SetEBSIntParamForAPEO(xModel.APServer,
                                                                                            "CYCLE_CASE_NUMBER",
                                                                                            iCaseNo, "set CYCLE_CASE_NUMBER = " + iCaseNo.ToString());
                    if (sStat != "")
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.ProblemSettingIntegerParameter + " CYCLE_CASE_NUMBER",
                                                           true);
                }
                else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    sStat = SetEBSIntParamForAllHYSYSTopLevelFlowsheet(xModel,
                                                                       "CYCLE_CASE_NUMBER",
                                                                       iCaseNo, "set CYCLE_CASE_NUMBER = " + iCaseNo.ToString());
                    if (sStat != "")
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.ProblemSettingIntegerParameter + " CYCLE_CASE_NUMBER",
                                                           true);
                }

                // Either failure is reported through Do_Err, and the value Do_Err writes into
                // ostat becomes the result; sStat is cleared so the method does not throw.
                if (sStat != "")
                {
                    rStat = -4;
                    sStat = "";
                    Do_Err(1, -200, rStat,
                                        AOLLocalization.Properties.Resources.ProblemSettingCycle_Case_Number, "",
                                            out ostat);
                    goto lbl_Exit;
                }

                // rStat is reused here to hold GetScriptName's status.
                cfName = GetScriptName(xModel, iCaseNo, iCasePhase, out rStat);  // get script for this case and this phase
                if (string.IsNullOrWhiteSpace(cfName) == false)
                {
                    sStat = ScriptFilesExist(xModel,
                                             xModel.OnDirModelFolder,
                                             cfName, EngineDLLAppContent.m_fnEngine,
                                             out bool scriptIinvocationPresent, out bool missingScript,
                                             out bool ssDHEOSubhasNotTopLevel, out List<string> subflowsheetList,
                                             out List<string> subflowsheetpaths);

                    if (sStat != "")
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           string.Concat(string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, cfName),
                                                                         "\r\n", sStat),
                                                           true);
                        sStat = "";
                        ostat = -4;
                        goto lbl_Exit;
                    }

                    if (missingScript)
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing,
                                                           true);
                        ostat = -4;
                        goto lbl_Exit;
                    }

                    if (ssDHEOSubhasNotTopLevel)
                    {
                        MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                           AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered,
                                                           true);
                        ostat = -4;
                        goto lbl_Exit;
                    }



                    if (scriptIinvocationPresent)
                    {
                        if (xModel.IsAPlusModel)
                        {
                            sStat = SimulatorUtils.APEOUtils.InvokeScriptSlvrForAPEO(xModel.SimEng, cfName);
                        }
                        else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                        {
                            sStat = InvokeScriptSlvrForHYSYSEO(xModel.CxsCase, subflowsheetList, subflowsheetpaths);
                        }
                        // Any invocation error cleans up at once and returns -4 without the
                        // closing journal comment. Unlike PreSolve1, status codes 1020 and -1021
                        // get no special handling here.
                        if (sStat != "")
                        {
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + cfName + "\r\n" + sStat,
                                                               true);
                            sStat = "";
                            rStat = -4;
                            iCasePhase = 11;
                            CaseCleanup(xModel, iCaseNo, iCasePhase);

                            ostat = rStat;
                            return ostat;
                        }

                        // A nonzero GetScriptName status after a successful invocation gives -4,
                        // with cleanup at lbl_Exit.
                        if (rStat != 0)
                        {
                            ostat = -4;
                            MessageUtils.LogMessageToEngineLog(EngineDLLAppContent.m_fnEngine,
                                                               AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + cfName,
                                                               true);
                            goto lbl_Exit;
                        }
                    }
                }

                // Closing bracket for the "{{APO-P0" comment, written only on the success path.
                sStat = JournalComment(xModel, "}}APO-P0");
                if (sStat != "")
                    goto lbl_Exit;

            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }

        lbl_Exit:

            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sStat);
            }


            // send the error code back within the program
            if (ostat != 0)
            {
                // Failures recorded in ostat clean up the case here; exceptions are thrown before
                // this point.
                iCasePhase = 11;
                CaseCleanup(xModel, iCaseNo, iCasePhase);
            }

            return ostat;

        }
        /// <summary>
        /// Points the journal at the terminal: on the APlus engine directly, or in every top-level
        /// HYSYS EO subflowsheet. Other model types are left unchanged and get "". Errors are
        /// returned with the routine name added, not thrown.
        /// </summary>
        public static string SetJournalDeviceToTerminal(IEngModel xModel)
        {
            string sStat = "";
            try
            {
                string scmd = "set JOURNAL_DEVICE=TERMINAL";
                if (xModel.IsAPlusModel)
                {
                    sStat = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, scmd);
                    if (sStat != "")
                        goto lbl_Exit;
                }
                else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    sStat = ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(xModel, scmd);
                    if (sStat != "")
                        goto lbl_Exit;
                }


            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }
        // ==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==
        lbl_Exit:

            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sStat;

        }
        /// <summary>
        /// Points the journal at file fName. APlus gets one quoted OPENFILE command; HYSYS EO gets
        /// one file per top-level subflowsheet. Errors are returned as text.
        /// </summary>
        public static string SetJournalDeviceToFile(IEngModel xModel, string fName)
        {
            string sStat = "";
            try
            {
                if (xModel.IsAPlusModel)
                {
                    string scmd = "set JOURNAL_DEVICE=OPENFILE(\"" + fName + "\")";
                    sStat = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, scmd);
                    if (sStat != "")
                        goto lbl_Exit;

                }
                else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    sStat = SetJournalDeviceForHYSYS(xModel, fName);
                    if (sStat != "")
                        goto lbl_Exit;
                }

            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }
        // ==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==

        lbl_Exit:

            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            }

            return sStat;

        }
        /// <summary>
        /// Sends each top-level subflowsheet an OPENFILE journal command for a file of its own,
        /// returning error text rather than throwing.
        /// </summary>
        public static string SetJournalDeviceForHYSYS(IEngModel xModel, string sFileNameSpec)
        {
            string sStat = "";
            try
            {
                string fName, fExt;
                // A name with no dot keeps its whole text, directory included. Once a dot is
                // present, Path.GetFileNameWithoutExtension keeps only the file name, so any
                // directory part is dropped.
                if (sFileNameSpec.LastIndexOf('.') < 0)
                {
                    fExt = "";
                    fName = sFileNameSpec;
                }
                else
                {
                    fExt = Path.GetExtension(sFileNameSpec);
                    fName = Path.GetFileNameWithoutExtension(sFileNameSpec);
                }
                // Example: "run.log" with subflowsheets A and B gives "run_A.log" and "run_B.log";
                // "run" with no dot gives "run_A" and "run_B".
                fName += "_";



                foreach (string hysysEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    string FileNameHysysEO = fName + hysysEOSubflowsheet;
                    if (string.IsNullOrWhiteSpace(fExt) == false)
                        FileNameHysysEO += fExt;

                    // Sends the command as a SendMessageFS action to the unit operation at
                    // PathToUnitOps plus the subflowsheet name. An exception stops the loop, so
                    // earlier subflowsheets keep their new journal file.
                    xModel.CxsCase.InvokeAction(AOLConstants.PathToUnitOps + "." + hysysEOSubflowsheet,
                                                                     "SendMessageFS",
                                                                          new object[] {"ExecuteScriptCXS set JOURNAL_DEVICE=OPENFILE(\""+ FileNameHysysEO + "\")"});
                }

            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            }

            return sStat;

        }
        /// <summary>
        /// Sets JOURNAL_LEVEL to xModel.JournalLevel on the APlus engine or on every top-level
        /// HYSYS EO subflowsheet. The method always returns 0; any failure is thrown with the
        /// routine name added.
        /// </summary>
        public static int SetJournalLevel(IEngModel xModel)
        {
            string sStat = "";
            string sCmd;
            int rStat = 0;
            try
            {
                sCmd = "set JOURNAL_LEVEL=" + xModel.JournalLevel.ToString();

                if (xModel.IsAPlusModel)
                {
                    sStat = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, sCmd);
                    if (sStat != "")
                        goto lbl_Exit;
                }
                else if (xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == (int)AOLUtils.ModelFileTypes.ASPENHYSYSEOFleet)
                {
                    sStat = ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(xModel, sCmd);
                    if (sStat != "")
                        goto lbl_Exit;
                }

            }
            catch (Exception e)
            {
                sStat = e.Message + "\r\n" + e.StackTrace;
            }
        // ==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==+==
        lbl_Exit:

            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\n" +
                        "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sStat);
            }

            return rStat;

        }


    }


}
