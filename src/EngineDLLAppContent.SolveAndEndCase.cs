/*
 * Runs one solution case of an engine model and then closes it out, branching throughout on
 * whether the model is an APlus model, a HYSYS or HYSYS Dynamics model, or another model type.
 * Solve checks for enabled-but-inactive spec groups, runs the solver, checks convergence and zero
 * iterations, runs a failure script when needed, saves base values after case 1 and saves the
 * result X file. EndCase runs the PostSolve script and external I/O, logs completion counts and
 * timing, and for a successful case 2 optimization implements the solution and stores the line-out
 * end time. Both methods read and update the RTOCase entry in xModel.RTOCaseCol and shared static
 * fields such as m_RTOSolution. Both report problems through ostat and also rethrow collected
 * error text as an Exception.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

using APSERVERDLLLib;
using APConnect;

using AOLDUtilM;
using AOLLocalization.Properties;
using AOLServiceDLL;
using AOLUtils;

using System.Data.OleDb;

using ASCClassLib380;
using SimulatorUtils;

#endregion

namespace AOLEngineDLL
{
    /// <summary>
    /// Contains the framework functions that do the actual work. Includes top-level methods of class Engineappcontent.
    /// </summary>

    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Ends the current AOL Engine case
        /// </summary>
        /// <remarks>
        /// Invokes the user-written PostSolve script, writes to External I/O, logs the case completion
        /// and, after a successful optimization in case 2, implements the solution and sets the line-out end time.
        /// </remarks>
        /// <param name="xModel">[in]: the XMOdel object associated with a given Engine listening on a Port</param>
        /// <param name="iCaseNo">[in]: case number between 1 and 3</param>
        /// <param name="cmstat">[in]: status code: 0 ==> case ended normally without error</param>
        /// <param name="iCasePhase">[in]: the casephase at end of case</param>
        /// <param name="ostat">[out]: status code</param>
        /// <returns>None</returns>
        static 
        public void EndCase(IEngModel xModel, short iCaseNo, int cmstat, ref short iCasePhase,

                            out int ostat)
        {

            // Collects text that, if non-empty at the exit label, is rethrown as an Exception; the
            // Do_Err paths leave it empty, so they end without throwing and report only through
            // ostat.
            string
                sErrorText              = "";

            int
                 istat                  = 0;

            short
                iXFileWriteFlag         = 0;

            string
                sCaseModeString         = "",
                sText                   = "";

            // Floats because AOLSigIO exchanges signal values by ref as float; fRampOnOff receives
            // the ramp switch and xlo carries the APO status value out.
            float
                fRampOnOff              = 0.0f,
                xlo                     = 0.0f;

            RTOCase
                theRTOCase;

            // Starts at 0 so a case that passes every step reports success; each Do_Err call
            // overwrites it through its out parameter.
            ostat = 0;

            try
            {
                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - start of routine --- cmstat = {0}", cmstat));

                string sSolnCase;

                // Label used only in error text: case 1 gives "case 1", case 2 gives "case 2", any
                // other number (for example 3) gives "full case".
                if (iCaseNo == 1)
                {
                    sSolnCase = "case 1";
                }
                else if (iCaseNo == 2)
                {
                    sSolnCase = "case 2";
                }
                else
                {
                    sSolnCase = "full case";
                }

                // Phase is reset to NullPhase before PostSolve, which receives it by ref and may
                // change it; the caller sees whatever phase this method last assigned.
                iCasePhase = (short)ModelCasePhaseType.NullPhase;

                // Invoke user-written script for post-solve activities

                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - before PostSolve  --- CasePhase = {0}", iCasePhase));

                // m_RTOSolution.ModelPath is passed to the post-solve script, and its returned
                // status decides whether the rest of the case runs.
                istat = PostSolve(xModel, m_RTOSolution.ModelPath, iCaseNo, ref iCasePhase);

                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - after  PostSolve  ---      stat = {0}", istat));

                // Both negative and positive PostSolve statuses stop the method before external
                // I/O: negative goes through Do_Err with -11, positive with 11, and because
                // sErrorText stays empty nothing is thrown.
                if (istat < 0)
                {
                    Do_Err(1, -11, istat, "Problem doing PostSolve", "", out ostat);
                    goto L_9999;
                }
                else if (istat > 0)
                {
                    Do_Err(0, 11, istat, "Problem doing PostSolve", "",out ostat);
                    goto L_9999;
                }
              
                // Phase moves to ModeMainCMat before ExternalIO so the write is made under that
                // phase; if the method ends normally this is also the value returned through
                // iCasePhase.
                iCasePhase = (short)ModelCasePhaseType.ModeMainCMat;    // Group Values

                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - before ExternalIO --- CasePhase = {0}", iCasePhase));

                ExternalIO(xModel, iCaseNo, iCasePhase, out istat);                   

                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - after  ExternalIO ---      stat = {0}", istat));

                // A negative ExternalIO status is catastrophic: FailStatus is recorded and the
                // method jumps to the exit. A positive status records a recoverable FailStatus and
                // reports it, but execution continues, so completion logging and implementation
                // still run.
                if (istat < 0)
                {
                    m_RTOSolution.FailStatus = (float)ModelCritCaseErrorType.ExternalIOWriteCatastrophic;

                    Do_Err(1, -13, istat, "Problem writing " + sSolnCase + " data", "", out ostat);

                    goto L_9999;
                }
                else if (istat > 0)
                {
                    m_RTOSolution.FailStatus = (float)ModelCritCaseErrorType.ExternalIOWriteRecoverable;

                    Do_Err(0, 13, istat, "Problem writing " + sSolnCase + " data", "", out ostat);
                }


                // The case record is looked up by the case number as a string key, for example
                // iCaseNo 2 becomes "2".
                theRTOCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];

                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - before end-of-case msg", 0));
                Trace.WriteLine(String.Format("In EOSolutionMod.EndCase - before end-of-case msg --- cmstat = {0}", cmstat));

                // Completion is counted and logged only when the caller passes cmstat 0; any other
                // value skips straight to the implementation check, which also requires cmstat 0.
                if (cmstat == 0)
                {
                    // The count is bumped before the message is built, so the log reports this run
                    // among the completed cases out of CaseStartCount attempts.
                    theRTOCase.CaseCompleteCount = theRTOCase.CaseCompleteCount + 1;

                    if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
                    {

                        string sCaseModeStr;

                        // Only the second out string, sCaseModeStr, is used in the message;
                        // sCaseModeString is filled but not read afterwards.
                        FileFolderUtils.GetSolModeStr(theRTOCase.SolMode, theRTOCase.CaseFlag, out sCaseModeString, out sCaseModeStr);

                        // CaseStartTime is held as an OLE Automation date, so this difference is a
                        // fraction of a day.
                        double dblElapsedTimeSinceStart = DateTime.Now.ToOADate() - ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).CaseStartTime;

                        sText = string.Format( Resources.CompletedCaseOutOfAttempts,
                                              xModel.ModelName, sCaseModeStr, theRTOCase.CaseCompleteCount, theRTOCase.CaseStartCount);

                        // Days times 24 times 60 gives minutes: 0.0125 days becomes 18 minutes,
                        // printed as "18.00" by the "###0.00" format.
                        sText = sText + " " + string.Format(Resources.ElapsedTimeMinutes, (dblElapsedTimeSinceStart * 24 * 60).ToString("###0.00"));

                        sText = sText + ", " + string.Format(Resources.IterationsArgs, theRTOCase.NumIter.ToString());

                        theRTOCase.CaseState = "SUCCESSFUL";

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sText);
                    }
                    else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                             xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                    {
                        // Same elapsed-time calculation as the branch above; the HYSYS message
                        // names the case by number instead of by the solution mode string.
                        double dblElapsedTimeSinceStart = DateTime.Now.ToOADate() - ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).CaseStartTime;

                        sText = string.Format( Resources.CompletedCaseOutOfAttemptsB,
                                              xModel.ModelName,
                                              iCaseNo.ToString(),
                                              theRTOCase.CaseCompleteCount, theRTOCase.CaseStartCount);

                        sText = sText + " " + string.Format(Resources.ElapsedTimeMinutes, (dblElapsedTimeSinceStart * 24 * 60).ToString("###0.00"));

                        // HYSYS iteration counts arrive as a preformatted per-subflowsheet string
                        // and are placed on a new line, unlike the single NumIter count used
                        // above.
                        sText = sText + ", " + Resources.Iterations + " \r\n" + theRTOCase.NumberOfIternationsForTopHEOSubflowsheets;

                        theRTOCase.CaseState = "SUCCESSFUL";

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sText);

                        // Solution-mode file names are printed after the completion message; a
                        // non-empty returned error jumps to the exit, where it is rethrown with
                        // the routine name.
                        sErrorText = PrintAllSolutionModeFileNames(xModel, theRTOCase, "", false, true);

                        if (sErrorText != "")
                        {
                            goto L_9999;
                        }
                    }
                }

                // Implement Solution. Be careful where this is done if there are two cases.

                if (iCaseNo == 2 && theRTOCase.SolMode == (short)AMSolutionMode.Optimization && cmstat == 0)
                {
                    // Implementation happens only after a successful case 2 in Optimization mode.
                    // The ramp on/off switch is read first with mode 1 of AOLSigIO; a nonzero
                    // status aborts with -22 before anything is sent.
                    AOLSigIO(1, xModel, "SigRmpOnOff", ref fRampOnOff, out istat);

                    if (istat != 0)
                    {
                        Do_Err(1, -22, istat, "Problem getting Implementation ON/OFF switch", "", out ostat);

                        goto L_9999;
                    }

                    // Stays 0 when SigProcRamp is not defined for the model, and is then compared
                    // against Proceed exactly like a value that was read.
                    float fProcRampMV = 0;

                    if (SigDefined("SigProcRamp", xModel))
                    {
                        AOLSigIO(1, xModel, "SigProcRamp", ref fProcRampMV, out istat);

                        if (istat != 0)
                        {
                            Do_Err(1, -22, istat, "Problem reading SigProcRamp", "", out ostat);

                            goto L_9999;
                        }
                    }

                    // The APO ready status is written only when ramping is Allowed, the process
                    // ramp value equals Proceed and SolImplIni is nonzero; otherwise no status is
                    // sent, but the run end time and ImplementSolution below still run.
                    if (fRampOnOff == (float)(ModelRampOnOffType.Allowed))
                    {
                        if (fProcRampMV == (float)(ModelRampProceedType.Proceed)
                          && m_RTOSolution.SolImplIni != 0)
                        {
                            //  Generate APO-OK signal to indicate APO ready to implement solution

                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, String.Format( Resources.StartingSetpointImplementation, xModel.ModelName ) );

                            xlo = (float)ModelApoStatusType.ReadyToSent;

                            // Written with mode 2 and no model; xlo is passed by ref, so it must
                            // hold ReadyToSent before the call. A nonzero status aborts with -23.
                            AOLSigIO(2, null, "SigApoStatus", ref xlo, out istat);

                            if (istat != 0)
                            {
                                Do_Err(1, -23, istat, "Problem setting APO status signal", "", out ostat);

                                goto L_9999;
                            }

                        }
                    }

                    // Run end time in OLE date days: ramp timeout, ramp delay and 3 extra minutes
                    // are divided by 1440 minutes per day. Example: 10 + 5 + 3 = 18 minutes gives
                    // now plus 0.0125 days.
                    m_ModelRunEndTime = DateTime.Now.ToOADate() +
                        (xModel.RampTimeOut + xModel.RampDelay + 3.0f) / 1440.0f;

                    // iXFileWriteFlag is filled by this call and decides below how a positive
                    // status is treated.
                    ImplementSolution(xModel, 13, ref iXFileWriteFlag, out istat);

                    // A negative status records a catastrophic failure and aborts with -25. A
                    // positive status aborts with 25 only when iXFileWriteFlag is nonzero; a
                    // positive status with a zero flag falls through, leaving SolImplememted as it
                    // was while ImplementedTime is still stamped.
                    if (istat < 0)
                    {
                        m_RTOSolution.FailStatus = (float)
                            ModelCritCaseErrorType.ImplementationFailureCatastrophic;

                        Do_Err(1, -25, istat, " Problem Implementing Solution", "", out ostat);

                        goto L_9999;
                    }
                    else if (istat > 0 && iXFileWriteFlag != 0)
                    {
                        m_RTOSolution.FailStatus = (float)
                            ModelCritCaseErrorType.ImplementationFailureRecoverable;

                        Do_Err(0, 25, istat, " Problem Implementing Solution", "", out ostat);

                        goto L_9999;
                    }

                    // Only a status of exactly 0 marks the solution as implemented here.
                    if (istat == 0)
                    {
                        m_RTOSolution.SolImplememted = 1;
                    }

                    m_RTOSolution.ImplementedTime = DateTime.Now.ToOADate();

                    // Set shutoff time for line out

                    if (m_RTOSolution.SolImplememted != 0)
                    {
                        // ImplementedTime and SolutionLineout are added as OLE date values, so
                        // SolutionLineout acts as a number of days: 0.5 puts the line-out end 12
                        // hours after implementation.
                        m_EndLineOut = (m_RTOSolution.ImplementedTime + xModel.SolutionLineout);

                        // The end time is stored as the "LineOutEnd" global timestamp in the
                        // run-info database; an empty returned string means the write succeeded.
                        sErrorText = SQLDBUtils.SetGlobalTimeStampByCN(RunInfoDBUtils.m_cnRunInfoDBSQL, "LineOutEnd", m_EndLineOut);

                        // A database error is logged and shown on client panels, then cleared so
                        // it does not reach the exit and become an exception; the case still ends
                        // normally.
                        if (sErrorText != "")
                        {
                            sErrorText = sErrorText + "\r\n" +
                                "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                            MessageToClientPanels(sErrorText);

                            sErrorText = "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any unexpected exception becomes its message plus stack trace, which the exit
                // block rethrows with the routine name appended.
                sErrorText = e.Message + "\r\n" + e.StackTrace;
            }

            // Every abort path jumps here. Only non-empty sErrorText makes the method throw, so
            // Do_Err failures return normally with their ostat.
            L_9999:

            if (sErrorText.Length > 0)
            {
                // MethodBase.GetCurrentMethod supplies the declaring type and the method
                // signature, so the thrown text shows which routine failed.
                sErrorText = sErrorText + "\r\n" +
                    "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                throw new Exception(sErrorText);
            }

            return;

        } // End of Method EndCase

        /// <summary>
        /// Runs the solver for one case and reports the outcome through ostat. Values are 0 on
        /// success; 1 when the solve failed or was skipped for inactive spec groups; -1 for a
        /// solver error or a zero-iteration solve; -4 for failure-script or iteration-check
        /// problems; -6, -41 and -42 for base-file save problems; -46 for an X file save failure.
        /// Script statuses 1020 and -1021 pass through unchanged. sFailText receives the
        /// convergence summary or the inactive-spec-group message.
        /// </summary>
        static 
        public void Solve(IEngModel xModel, short iCaseNo, ref short iCasePhase, out string sFailText, out int ostat)
        {
            // sAMFamily only builds the inactive-spec-group log text here; sErrorText, when
            // non-empty at the exit label, is rethrown as an Exception.
            string
                sErrorText              = "",
                sIDText                 = "",
                sOutputFileName         = "",
                sBaseFileName           = "",
                sTempOutputFileName     = "",
                sOnDirFileName          = "",
                sScriptName             = "",
                sAMFamily               = "",
                sLogMessage             = "";

            string[] sEnabledButInactiveSpecGroupsArray;
                
            int  
                mstat                   = 0;

            // Fifteen flags passed to the base-reference update; all are cleared and only index 3
            // is set before that call.
            int[] 
                iAryBaseRef = new int[15];

            int numInactiveEnabledSpecGroups;

            int
                iStatus                 = 0
                ;
            
            RTOCase
                theRTOCase              = null;

            short
                iXFileWriteFlag         = 0,
                iXFileId                = 0,
                aa
                ;

            string
                ModelOnDirModelFolder   = ""
                ;

            bool
                   bScriptFilesExist,
                   InvalidFilesSpecified,
                   InvalidTopLevelHYSYSEOSubflowsheet;

            List<string>
                   ListOfFiles,
                   ListOfInvalidFiles,
                   ListOfBaseFiles;

            // Filled by the AM run methods through their out parameter and turned into iStatus
            // after the run.
            bool CxsSolverFailed = false;

            bool ZeroIttSolve;
            string HEOSubflowsheetZeroIr;

            // Temporary file stem: the base file is copied to "tmpval" plus the extension and then
            // renamed to the output name.
            string sTempSubString = "tmpval";

            string sAPO_ExtFileExtension;

            ostat = 0;

            sFailText = "";

            try
            {
                // -1 means enabled-but-inactive spec groups were found and the model is set to
                // fail on them; the solve is then skipped, but scripts, file naming and the X file
                // save still run.
                int SpecsGroupFailStatus = 0;

                // Extension for the temporary copies: ".x" for APlus and HYSYS models, ".asnp" for
                // every other model.
                if (xModel.IsAPlusModel ||
                    xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                    xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    sAPO_ExtFileExtension = ".x";
                }
                else
                {
                    sAPO_ExtFileExtension = ".asnp";
                }

                ModelOnDirModelFolder = xModel.OnDirModelFolder;

                // Fetched up front because the exit code reads its ResXFileID even after an early
                // jump.
                theRTOCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];

                if (xModel.IsAPlusModel)
                {
                    //   check for enabled and INACTIVE spec groups

                    long
                    NumEnabledInactiveSpecGroups;

                    string
                    InactiveSpecGroups = "";

                    // The server returns the count and fills InactiveSpecGroups with the names;
                    // any positive count is logged whether or not it blocks the solve.
                    NumEnabledInactiveSpecGroups = xModel.APServer.InqEnabledInactiveSpecGroups(ref InactiveSpecGroups, 0);

                    if (NumEnabledInactiveSpecGroups > 0)
                    {
                        sAMFamily = String.Format( Resources.EnabledButInactiveSpecGroupsFound, NumEnabledInactiveSpecGroups.ToString());

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, String.Format( Resources.EnabledButInactiveSpecGroupsFound, NumEnabledInactiveSpecGroups.ToString()));

                        if (xModel.FailIfInactiveSpecGroups)
                        {
                            SpecsGroupFailStatus = -1;

                            sAMFamily = sAMFamily + "\r\n" + Resources.NoSolutionWillBeAttempedBecauseOfThis;
                        }
                        else
                        {
                            sAMFamily = sAMFamily + "\r\n" + Resources.ASolutionWillBeAttemped;
                        }

                        // Names are split into one entry each and joined with a newline plus
                        // indentation, so they print as an indented column.
                        sEnabledButInactiveSpecGroupsArray = InactiveSpecGroups.Split(AOLConstants.CharArrayNewLineWOR);

                        sAMFamily = sAMFamily + "\r\n " + Resources.SpecGroupNames + "\r\n                    ";

                        sAMFamily = sAMFamily + string.Join("\r\n                    ", sEnabledButInactiveSpecGroupsArray);

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sAMFamily);
                    }
                }
                else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                         xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    // HYSYS models report per EO model, with a count, a model name and a name list
                    // at the same index. A non-empty error ends the method with an exception.
                    sErrorText = GetInactiveEnabledSpecGroups(xModel, out List<int> numberOfInactiveEnabledSpecGroups,
                                                              out List<string> EOmodelname, out List<string> sEnabledButInactiveSpecGrpNames);

                    if (sErrorText != "")
                    {
                        goto L_9999;
                    }

                    if (numberOfInactiveEnabledSpecGroups.Count > 0)
                    {
                        numInactiveEnabledSpecGroups = 0;

                        // Counts are summed across EO models, so [2, 1] reports 3 in the log
                        // message.
                        foreach (int x in numberOfInactiveEnabledSpecGroups)
                        {
                            numInactiveEnabledSpecGroups = numInactiveEnabledSpecGroups + x;
                        }

                        sAMFamily = string.Format( Resources.EnabledButInactiveSpecGroupsFound, numInactiveEnabledSpecGroups.ToString());

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, string.Format( Resources.EnabledButInactiveSpecGroupsFound, numInactiveEnabledSpecGroups.ToString()));

                        if (xModel.FailIfInactiveSpecGroups)
                        {
                            SpecsGroupFailStatus = -1;

                            sAMFamily = sAMFamily + "\r\n " + Resources.NoSolutionWillBeAttempedBecauseOfThis;
                        }
                        else
                        {
                            sAMFamily = sAMFamily + "\r\n " + Resources.ASolutionWillBeAttemped;
                        }

                        // The log is written inside the loop after each model's names are
                        // appended, so each entry repeats the text already built for earlier
                        // models.
                        for (int i2 = 0; i2 < sEnabledButInactiveSpecGrpNames.Count; i2++)
                        {
                            sEnabledButInactiveSpecGroupsArray = sEnabledButInactiveSpecGrpNames[i2].Split(AOLConstants.CharArrayNewLineWOR);

                            sAMFamily = sAMFamily + "\r\n " + string.Format( Resources.SpecGroupNamesIn, EOmodelname[i2]);

                            sAMFamily = sAMFamily +
                                string.Join("\r\n                    ", sEnabledButInactiveSpecGroupsArray);

                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sAMFamily);
                        }
                    }
                }

                // The solve block runs only when spec groups did not block it; otherwise sFailText
                // gets the inactive-spec-group message instead.
                if (SpecsGroupFailStatus != -1)
                {

                    // Solver work is bracketed by "{{APO" and "}}APO" journal comments; an error
                    // writing either one ends the method with an exception.
                    sErrorText = JournalComment(xModel, "{{APO");

                    if (sErrorText != "")
                    {
                        goto L_9999;
                    }

                    if (xModel.IsAPlusModel)
                    {
                        xModel.APServer.SetInt(1);
                    }

                    try
                    {
                        // A PID file is written before the solve and removed after it; a jump to
                        // the exit or an exception from inside this try leaves the file in place.
                        CreatePIDFile(xModel.OnDirModelFolder, "ApSparseExePID.txt");

                        if (xModel.IsAPlusModel)
                        {
                            iStatus = xModel.APServer.Solve();
                        }
                        else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                                 xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                        {
                            sErrorText = SolveHYSYSCase(xModel);

                            if (sErrorText != "")
                            {
                                goto L_9999;
                            }

                            // For HYSYS, the shared m_CxsSolverFailed flag set during
                            // SolveHYSYSCase becomes the status: failed gives 1, otherwise 0.
                            iStatus = m_CxsSolverFailed ? 1 : 0;
                        }
                        else
                        {
                            // Other models choose the run type from the case's SolMode; an unknown
                            // mode becomes error text and the method throws.
                            short iSolMode = ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).SolMode;

                            if (iSolMode == (short)AMSolutionMode.SimulationOnly)
                            {
                                sErrorText = DoAMSimRun(false, "", xModel, "", null, false, false, out CxsSolverFailed);

                                if (sErrorText != "")
                                {
                                    goto L_9999;
                                }
                            }
                            else if (iSolMode == (short)AMSolutionMode.Reconciliation)
                            {
                                sErrorText = DoAMRecRun(false, "", xModel, "", null, false, false, false, out CxsSolverFailed);

                                if (sErrorText != "")
                                {
                                    goto L_9999;
                                }
                            }
                            else if (iSolMode == (short)AMSolutionMode.Optimization)
                            {
                                sErrorText = DoAMOptRun(false, "", xModel, "", null, false, false, out CxsSolverFailed);

                                if (sErrorText != "")
                                {
                                    goto L_9999;
                                }
                            }
                            else
                            {
                                sErrorText = string.Format( Resources.UnexpectedSolutionModeEncountered, iSolMode.ToString());

                                goto L_9999;
                            }

                            // iStatus comes from the run's out flag: true gives 0 and false gives
                            // 1. Only a nonzero iStatus is handled as a solve error below.
                            iStatus = CxsSolverFailed ? 0 : 1;
                        }

                        DeletePIDFile(xModel.OnDirModelFolder, "ApSparseExePID.txt");
                    }
                    catch (Exception)
                    {
                        // If the EO connection was lost, the EO is freed, RTOInitialized is
                        // cleared and Solve returns at once, without the closing journal comment,
                        // cleanup or X file save. Any other exception is ignored, and execution
                        // continues with iStatus as it stood.
                        if (m_EO_Killed)// EO ConnectionProblems
                        {
                            xModel.FreeUpAPEO();
                            xModel.RTOInitialized = false;
                            return;
                        }
                    }

                    sErrorText = JournalComment(xModel, "}}APO");

                    if (sErrorText != "")
                    {
                        goto L_9999;
                    }

                    // A nonzero solver status sets ostat -1 and jumps to the exit; with sErrorText
                    // empty this skips the convergence checks and scripts, but CaseCleanup and the
                    // X file save still run.
                    if (iStatus != 0)
                    {
                        mstat = iStatus;

                        ostat = -1;

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.ErrorSolvingCase);

                        goto L_9999;
                    }

                    // Check Convergence status

                    if (xModel.IsAPlusModel)
                    {
                        // Convergence is queried only for APlus and HYSYS models, and the
                        // resulting mstat feeds the failure decision below; other models keep
                        // mstat 0.
                        InquireConvgSumForAPEO(xModel.APServer, out sFailText, out mstat);
                    }
                    else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                             xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                    {
                        InquireConvgSumForHYSYS(xModel, out sFailText, out mstat);
                    }
                }
                else
                {
                    sFailText = Resources.EnabledButInactiveSpecGroupsFound;
                }

                if (xModel.IsAPlusModel)
                {
                    // A solve that reports zero iterations is treated as failed even when
                    // convergence looked fine.
                    if (InqNoIter(xModel) == 0)
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.ErrorSolvingCaseZeroIterations);

                        mstat = -1;
                    }
                }
                else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                         xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    // An error from the zero-iteration check is logged and also counts as a
                    // failure; ZeroIttSolve is assigned by this call.
                    sErrorText = CheckZeroIterationForHYSYS(xModel, theRTOCase, out ZeroIttSolve, out HEOSubflowsheetZeroIr);

                    if (sErrorText != "")
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                           Resources.ErrorEncounteredWhileCheckingForZeroIterations + "\r\n" + sErrorText);
                        mstat = -1;
                    }

                    if (ZeroIttSolve == true)
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                           string.Format(Resources.ErrorSolvingCaseZeroIterationFor, HEOSubflowsheetZeroIr) + ".");

                        mstat = -1;
                    }
                }

                // Failure path: ostat becomes 1, the phase is set to AcqProdCatSend, and the
                // script configured for this case and phase is run. A blank script name means
                // nothing runs and ostat stays 1.
                if (mstat != 0 || SpecsGroupFailStatus == -1)
                {
                    ostat = 1;

                    // Call scripts

                    iCasePhase = (short)ModelCasePhaseType.AcqProdCatSend;

                    sScriptName = GetScriptName(xModel, iCaseNo, iCasePhase, out iStatus);

                    if (!String.IsNullOrWhiteSpace(sScriptName))
                    {
                        // Checks the named script files. A check error, a missing file or an
                        // invalid top-level HYSYS EO subflowsheet name sets ostat -4 and ends the
                        // method without throwing, because sErrorText is cleared first.
                        sErrorText = ScriptFilesExist(xModel,
                                                      xModel.OnDirModelFolder,
                                                      sScriptName,
                                                      MessageUtils.m_fnEngine,
                                                      out bScriptFilesExist,
                                                      out InvalidFilesSpecified,
                                                      out InvalidTopLevelHYSYSEOSubflowsheet,
                                                      out ListOfFiles,
                                                      out ListOfInvalidFiles);

                        if (sErrorText != "")
                        {
                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                String.Format( Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, sScriptName) + "\r\n" + sErrorText);

                            sErrorText = "";

                            ostat = -4;

                            goto L_9999;
                        }

                        if (InvalidFilesSpecified)
                        {
                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.OneOrMoreSpecifiedScriptFileIsMissing);

                            ostat = -4;

                            goto L_9999;
                        }

                        if (InvalidTopLevelHYSYSEOSubflowsheet)
                        {
                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered);

                            ostat = -4;

                            goto L_9999;
                        }

                        // The script driver matches the model type; for other model types nothing
                        // is invoked, and iStatus keeps the value returned by GetScriptName.
                        if (bScriptFilesExist)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer,
                                                                                xModel.SimEng,
                                                                                xModel.OnDirModelFolder,
                                                                                sScriptName,
                                                                                xModel.MsgTextParamName,
                                                                                xModel.MsgFlagParamName,
                                                                                MessageUtils.m_fnEngine,
                                                                                ref iStatus);
                            }
                            else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                                     xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                            {
                                HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase,
                                                                        xModel.OnDirModelFolder,
                                                                        sScriptName,
                                                                        ListOfFiles,
                                                                        ListOfInvalidFiles,
                                                                        xModel.MsgTextParamName,
                                                                        xModel.MsgFlagParamName,
                                                                        MessageUtils.m_fnEngine,
                                                                        ref iStatus);
                            }

                            // Script statuses 1020 and -1021 are handed back as ostat unchanged;
                            // any other nonzero status becomes -4 with a logged message.
                            if (iStatus == 1020 || iStatus == -1021)
                            {
                                ostat = iStatus;

                                goto L_9999;
                            }
                            else if (iStatus != 0)
                            {
                                ostat = -4;

                                MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.ProblemInvokingScript + " " + sScriptName);

                                goto L_9999;
                            }
                        }
                    }
                }

                // The iteration count stored on the case is what EndCase prints in its completion
                // message; it is 0 when the solve was skipped.
                if (xModel.IsAPlusModel)
                {
                    if (SpecsGroupFailStatus != -1)
                    {
                        ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).NumIter = InqNoIter(xModel);
                    }
                    else
                    {
                        ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).NumIter = 0;
                    }
                }
                else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                         xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    if (SpecsGroupFailStatus != -1)
                    {
                        // An error from this check sets ostat -4 and is logged, then cleared so it
                        // does not throw. When the solve was skipped, the per-subflowsheet
                        // iteration text is cleared instead.
                        sErrorText = CheckZeroIterationForHYSYS(xModel,(RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()],out ZeroIttSolve,out HEOSubflowsheetZeroIr);

                        if (sErrorText != "")
                        {
                            ostat = -4;

                            MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.ErrorEncounteredWhileCheckingForZeroIterations + "\r\n" + sErrorText);

                            sErrorText = "";
                        }
                    }
                    else
                    {
                        ((RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()]).NumberOfIternationsForTopHEOSubflowsheets = "";
                    }
                }

                if (xModel.IsAPlusModel ||
                    xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                    xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    // Output (post-case reference) and base (solution-cycle reference) file names
                    // are built from the SolMode of all three cases. Naming errors are logged and
                    // cleared, not fatal.
                    sErrorText =

                    
                    FileFolderUtils.XFileName((short)ModelFilesFolderType.PostCaseRefFold, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                             ((RTOCase)xModel.RTOCaseCol[2]).SolMode, ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                             "", out sOutputFileName, out iStatus);

                    if (sErrorText != "")
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                        sErrorText = "";
                    }

                    sErrorText =

                        FileFolderUtils.XFileName((short)ModelFilesFolderType.SolCycRefFold, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                                 ((RTOCase)xModel.RTOCaseCol[2]).SolMode, ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                                 "", out sBaseFileName, out iStatus);

                    if (sErrorText != "")
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                        sErrorText = "";
                    }
                }
                else
                {
                    // Other models use snapshot names built from the same folder types and modes.
                    sErrorText =

                        GetAMSnapshotName((short)ModelFilesFolderType.PostCaseRefFold, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                                  ((RTOCase)xModel.RTOCaseCol[2]).SolMode, ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                                  "", out sOutputFileName);

                    if (sErrorText != "")
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                        sErrorText = "";
                    }

                    sErrorText =

                        GetAMSnapshotName((short)ModelFilesFolderType.SolCycRefFold, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
                                          ((RTOCase)xModel.RTOCaseCol[2]).SolMode, ((RTOCase)xModel.RTOCaseCol[3]).SolMode,
                                          "", out sBaseFileName);

                    if (sErrorText != "")
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                        sErrorText = "";
                    }
                }

                // Whether the base reference file exists decides if base values can be saved after
                // case 1. For HYSYS, the helper also fills sIDText, which the not-saved message
                // uses in place of a file name.
                bool bBaseXFileExists = false;

                if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
                {
                    bBaseXFileExists = File.Exists(Path.Combine(ModelOnDirModelFolder, sBaseFileName));
                }
                else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                         xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                {
                    sErrorText = BaseBaseREfXFileExistsForHEO(xModel, sBaseFileName, out bBaseXFileExists, out sIDText, out ListOfBaseFiles);

                    if (sErrorText != "")
                    {
                        goto L_9999;
                    }
                }

                // Base values are saved only when nothing has failed, this is case 1, the
                // start-of-cycle data source is 1 and the base file exists. ostat is already 1
                // after a failed solve, so a failed case 1 never reaches the save.
                if (ostat == 0 && iCaseNo == 1 && xModel.StartCycDataSource == 1 && bBaseXFileExists)
                {
                    if (AppContentBase.m_MessageLevel >= 2)
                    {
                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, Resources.SavingBaseValuesToBaseX);
                    }

                    // Save base values to the base reference file

                    for (aa = 0; aa < iAryBaseRef.Length; aa++)
                    {
                        iAryBaseRef[aa] = 0;
                    }

                    // All fifteen flags are zeroed and only index 3 is set, so the update receives
                    // exactly one set flag; a nonzero return sets ostat -6.
                    iAryBaseRef[3] = 1;

                    iStatus = AOLUpdateVariablesInBaseBaseRefFile(xModel, sBaseFileName, iAryBaseRef);

                    if (iStatus != 0)
                    {
                        ostat = -6;

                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, string.Format( Resources.ProblemLoading, sBaseFileName));

                        goto L_9999;
                    }

                    // The write flag for the post-case reference folder decides whether the base
                    // file is also copied over the output file.
                    GetXFileWriteFlag(xModel, (short)ModelFilesFolderType.PostCaseRefFold, out iXFileWriteFlag, out iStatus);

                    if (iXFileWriteFlag != 0)
                    {
                        // APlus and ACMAMR models copy a single file; every other model type
                        // copies one file per top-level HEO subflowsheet.
                        if (xModel.IsAPlusModel || xModel.IsACMAMRModel)
                        {
                            sTempOutputFileName = sTempSubString + sAPO_ExtFileExtension;

                            // Copy to a temporary file with overwrite, delete the old output, then
                            // move the temporary file into place. File.Move does not overwrite, so
                            // the delete must come first. Example: "base.x" is copied to
                            // "tmpval.x", which is then moved to the output name.
                            File.Copy(Path.Combine(ModelOnDirModelFolder, sBaseFileName),
                                      Path.Combine(ModelOnDirModelFolder, sTempOutputFileName), true);

                            if (iStatus != 0)
                            {
                                ostat = -42;

                                MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                   string.Format( Resources.ProblemCopyingToTemporary, sBaseFileName));

                                goto L_9999;
                            }

                            sOnDirFileName = Path.Combine(ModelOnDirModelFolder, sOutputFileName);

                            // A delete that throws sets ostat -41 and stops before the move.
                            if (File.Exists(sOnDirFileName))
                            {
                                try
                                {
                                    File.Delete(sOnDirFileName);
                                }
                                catch (Exception)
                                {
                                    ostat = -41;

                                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                       string.Format( Resources.ProblemDeletingFile, sOnDirFileName));

                                    goto L_9999;
                                }
                            }

                            try
                            {
                                // The temporary file is located through xModel.OnDirModelFolder,
                                // the same folder captured in ModelOnDirModelFolder at the start;
                                // a failed move also sets -41.
                                File.Move(Path.Combine(xModel.OnDirModelFolder, sTempOutputFileName), sOnDirFileName);
                            }
                            catch (Exception)
                            {
                                ostat = -41;

                                MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                   string.Format( Resources.ProblemRenamingTemporaryTo, sOutputFileName));

                                goto L_9999;
                            }
                        }
                        else
                        {
                            // Construct Temporary and do file copy 
                            string sTempSnapshotNameEXT;

                            // Stems of the base and output names are kept so each pass rebuilds
                            // full names from them. Example: subflowsheet "FEED", base "base.x"
                            // and output "post.x" give "base_FEED.x", copied to "tmpval_FEED.x"
                            // and moved to "post_FEED.x".
                            String s1 = Path.GetFileNameWithoutExtension(sBaseFileName);

                            String s2 = Path.GetFileNameWithoutExtension(sOutputFileName);

                            foreach (string top_level_subflowsheet in xModel.HEOTopLevelSubflowsheetList)
                            {
                                sTempSnapshotNameEXT = "_" + top_level_subflowsheet + sAPO_ExtFileExtension;

                                sTempOutputFileName = sTempSubString + sTempSnapshotNameEXT;

                                // sBaseFileName and sOutputFileName are overwritten on each pass,
                                // so after the loop they hold the last subflowsheet's names.
                                sBaseFileName = s1 + sTempSnapshotNameEXT;

                                sOutputFileName = s2 + sTempSnapshotNameEXT;

                                File.Copy(Path.Combine(ModelOnDirModelFolder, sBaseFileName),
                                          Path.Combine(ModelOnDirModelFolder, sTempOutputFileName), true);

                                if (iStatus != 0)
                                {
                                    ostat = -42;

                                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                       string.Format( Resources.ProblemCopyingToTemporary, sBaseFileName));

                                    goto L_9999;
                                }

                                sOnDirFileName = Path.Combine(ModelOnDirModelFolder, sOutputFileName);

                                // Same delete-then-move order as the single-file path, with the
                                // same -41 code on either failure.
                                if (File.Exists(sOnDirFileName))
                                {
                                    try
                                    {
                                        File.Delete(sOnDirFileName);
                                    }
                                    catch (Exception)
                                    {
                                        ostat = -41;

                                        MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                           string.Format( Resources.ProblemDeletingFile, sOnDirFileName));

                                        goto L_9999;
                                    }
                                }

                                try
                                {
                                    File.Move(Path.Combine(xModel.OnDirModelFolder, sTempOutputFileName), sOnDirFileName);
                                }
                                catch (Exception)
                                {
                                    ostat = -41;

                                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                                       string.Format( Resources.ProblemRenamingTemporaryTo, sOutputFileName));

                                    goto L_9999;
                                }
                            }
                        }
                    }
                }
                else if (iCaseNo == 1)
                {
                    // Reached for case 1 when base values were not saved. The reason is chosen in
                    // order: case failure, missing base file, data source other than the X file,
                    // otherwise unknown.
                    if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
                    {
                        // HYSYS uses sIDText from the base-file check in place of a single file
                        // name.
                        sLogMessage = string.Format( Resources.BaseValuesNotSavedToFileAfterCase1, sBaseFileName, "\r\n");
                    }
                    else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                             xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
                    {
                        sLogMessage = string.Format( Resources.BaseValuesNotSavedToFileAfterCase1, sIDText, "\r\n");
                    }

                    if (ostat != 0)
                    {
                        sLogMessage = sLogMessage + string.Format( Resources.DueToCaseFailure, sLogMessage);
                    }
                    else if (!bBaseXFileExists)
                    {
                        sLogMessage = string.Format( Resources.AboveFileDoesNotExist, sLogMessage);
                    }
                    else if (xModel.StartCycDataSource != (short)ModelStartCyDsType.XFile)
                    {
                        sLogMessage = sLogMessage + " " + Resources.StartOfCycleDataSourceDefault;
                    }
                    else
                    {
                        sLogMessage = string.Format( Resources.ForUnknownReason, sLogMessage);
                    }

                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sLogMessage);
                }
            }
            catch (Exception e)
            {
                // Errors caught here are logged and then cleared, so they never throw. Unless the
                // EO connection was lost, execution continues to cleanup and the X file save with
                // ostat as it was.
                sErrorText = e.Message + "\r\n" + e.StackTrace;

                sErrorText = sErrorText + "\r\n" +
                    "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, sErrorText);

                sErrorText = "";

                if (m_EO_Killed) // EO ConnectionProblems
                {
                    return;
                }
            }

        // Non-empty error text here comes only from early jumps that carry an error; it is
        // rethrown, and cleanup and the X file save are skipped.
        L_9999:

            if (sErrorText.Length > 0)
            {
                sErrorText = sErrorText + "\r\n" +
                    "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                throw new Exception(sErrorText);
            }

            // Save XFile always for diagnostic purpose      

            if (ostat != 0)
            {
                // CaseCleanup runs for any nonzero ostat, including script and base-file failures,
                // with the phase as last set.
                iStatus = CaseCleanup(xModel, iCaseNo, iCasePhase);
            }

            // The result X file is saved for every outcome that reaches this point, using the
            // case's ResXFileID.
            iXFileId = theRTOCase.ResXFileID;

            XFileSave(xModel, iXFileId, out iStatus);

            // A save failure sets -46 only when no earlier failure is recorded, so the first
            // failure code is kept.
            if (iStatus != 0 && ostat == 0)
            {
                ostat = -46;

                MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine, string.Format( Resources.ProblemSavingXFileId, iXFileId.ToString()));
            }

            // The final zero-iteration check overrides ostat with -1; for APlus models the method
            // also returns at once.
            if (xModel.IsAPlusModel)
            {
                if (InqNoIter(xModel) == 0)
                {
                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                       Resources.AbortingEngineDueToZeroIterationSolve);

                    ostat = -1;

                    return;
                }
            }
            else if (xModel.ModelType == (short)AMSolverType.AspenHYSYSSolver ||
                     xModel.ModelType == (short)AMSolverType.AspenHYSYSDynamicsSolver)
            {
                // For HYSYS, either a check error or a zero-iteration subflowsheet sets -1;
                // ZeroIttSolve is reassigned by this call.
                sErrorText = CheckZeroIterationForHYSYS(xModel, theRTOCase, out ZeroIttSolve, out HEOSubflowsheetZeroIr);

                if (sErrorText != "")
                {
                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                                       Resources.ErrorEncounteredWhileCheckingForZeroIterations + "\r\n" +
                                                       sErrorText);
                    ostat = -1;
                }

                if (ZeroIttSolve)
                {
                    MessageUtils.LogMessageToEngineLog(MessageUtils.m_fnEngine,
                                       string.Format( Resources.AbortingEngineDueToZeroIterationSolveForEOSubflowsheet,
                                                     HEOSubflowsheetZeroIr));
                    ostat = -1;
                }
            }
        } // End of method Solve
    } // End class EngineDLLAppContent
} //End namespace AOLEngineDLL
