/*
 * Copies per-model configuration rows into APModel objects, and keeps the engine's model run
 * schedule and control-tag checks. Each Load method scans a DataTable and keeps only rows whose
 * MID equals the model's ModelID. It branches on the Name column to fill script text, journal
 * text, X-file write flags or signal IDs, and returns an empty string on success or the exception
 * text plus the routine name. The schedule helpers share static state: the 1-based m_ScheduleList,
 * m_IdxPreviousModelRun, m_NumTasks, m_RunningModelName, m_ModelRunEndTime and m_ModelCol. With it
 * they find the next due task, log upcoming runs, set a model's next run and stop a run that
 * outlives its end time. CtrlStatus reads up to three control tags and one optimization tag,
 * passes each good-quality reading to AOLCtrlStatus to set on/off flags, and rethrows failures
 * instead of returning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Reflection;
using Microsoft.VisualBasic;
using APSERVERDLLLib;
using AOLUtils;
using AOLServiceDLL;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region Model Scripts
        /// <summary>
        /// For every row whose MID matches the model, the Name column picks one of six script kinds
        /// (PreSetup, Setup, PreVC, PostPlantData, PostSolution, Failure). That row's Default,
        /// Case1, Case2 and FullCase columns then fill the kind's four script properties. Rows with
        /// any other Name are ignored, and a second matching row with the same Name overwrites the
        /// first. Example: Default "a.scr", Case1 DBNull, Case2 "  " and FullCase "b.scr" give
        /// Case1 "a.scr", Case2 "a.scr" and Full "b.scr".
        /// </summary>
        private static string LoadCaseScripts(DataTable rs, APModel xModel)
        {
            string sReturn = "";
            string sScrTypeName = "";
            try
            {
                // The model ID is read once; rows for other models are skipped, so a table holding
                // rows for many models yields only this model's settings.
                int iMID = xModel.ModelID;
                foreach (DataRow row in rs.Rows)
                {
                    // The unboxing cast needs MID to hold an Int32; a DBNull or a value of another
                    // type throws, and the catch then ends the whole scan.
                    if ((int) row["MID"] == iMID)
                    {
                        sScrTypeName = row["Name"].ToString();
                        if (sScrTypeName == "PreSetup")
                        {
                            // Default is assigned first because each case field below falls back
                            // to it; a DBNull default becomes "", so the cases then fall back to
                            // "" as well.
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultPreSetup = "";
                            else
                                xModel.ScrDefaultPreSetup = row["Default"].ToString().Trim();

                            // Case1, Case2 and FullCase each follow one rule: DBNull, or text that
                            // is empty after Trim, takes the kind's default; otherwise the trimmed
                            // text is kept.
                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1PreSetup = xModel.ScrDefaultPreSetup;
                            else
                            {
                                xModel.ScrCase1PreSetup = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1PreSetup == "")
                                    xModel.ScrCase1PreSetup = xModel.ScrDefaultPreSetup;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2PreSetup = xModel.ScrDefaultPreSetup;
                            else
                            {
                                xModel.ScrCase2PreSetup = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2PreSetup == "")
                                    xModel.ScrCase2PreSetup = xModel.ScrDefaultPreSetup;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullPreSetup = xModel.ScrDefaultPreSetup;
                            else
                            {
                                xModel.ScrFullPreSetup = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullPreSetup == "")
                                    xModel.ScrFullPreSetup = xModel.ScrDefaultPreSetup;
                            }
                        }

                        else if (sScrTypeName == "Setup")
                        {
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultSetup = "";
                            else
                                xModel.ScrDefaultSetup = row["Default"].ToString().Trim();

                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1Setup = xModel.ScrDefaultSetup;
                            else
                            {
                                xModel.ScrCase1Setup = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1Setup == "")
                                    xModel.ScrCase1Setup = xModel.ScrDefaultSetup;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2Setup = xModel.ScrDefaultSetup;
                            else
                            {
                                xModel.ScrCase2Setup = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2Setup == "")
                                    xModel.ScrCase2Setup = xModel.ScrDefaultSetup;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullSetup = xModel.ScrDefaultSetup;
                            else
                            {
                                xModel.ScrFullSetup = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullSetup == "")
                                    xModel.ScrFullSetup = xModel.ScrDefaultSetup;
                            }
                        }

                        else if (sScrTypeName == "PreVC")
                        {
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultPreVC = "";
                            else
                                xModel.ScrDefaultPreVC = row["Default"].ToString().Trim();

                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1PreVC = xModel.ScrDefaultPreVC;
                            else
                            {
                                xModel.ScrCase1PreVC = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1PreVC == "")
                                    xModel.ScrCase1PreVC = xModel.ScrDefaultPreVC;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2PreVC = xModel.ScrDefaultPreVC;
                            else
                            {
                                xModel.ScrCase2PreVC = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2PreVC == "")
                                    xModel.ScrCase2PreVC = xModel.ScrDefaultPreVC;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullPreVC = xModel.ScrDefaultPreVC;
                            else
                            {
                                xModel.ScrFullPreVC = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullPreVC == "")
                                    xModel.ScrFullPreVC = xModel.ScrDefaultPreVC;
                            }
                        }

                        else if (sScrTypeName == "PostPlantData")
                        {
                            // The PostPlantData row fills the properties whose names end in
                            // PostDCS, with the same default-fallback rule.
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultPostDCS = "";
                            else
                                xModel.ScrDefaultPostDCS = row["Default"].ToString().Trim();

                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1PostDCS = xModel.ScrDefaultPostDCS;
                            else
                            {
                                xModel.ScrCase1PostDCS = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1PostDCS == "")
                                    xModel.ScrCase1PostDCS = xModel.ScrDefaultPostDCS;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2PostDCS = xModel.ScrDefaultPostDCS;
                            else
                            {
                                xModel.ScrCase2PostDCS = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2PostDCS == "")
                                    xModel.ScrCase2PostDCS = xModel.ScrDefaultPostDCS;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullPostDCS = xModel.ScrDefaultPostDCS;
                            else
                            {
                                xModel.ScrFullPostDCS = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullPostDCS == "")
                                    xModel.ScrFullPostDCS = xModel.ScrDefaultPostDCS;
                            }
                        }

                        else if (sScrTypeName == "PostSolution")
                        {
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultPostSolution = "";
                            else
                                xModel.ScrDefaultPostSolution = row["Default"].ToString().Trim();

                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1PostSolution = xModel.ScrDefaultPostSolution;
                            else
                            {
                                xModel.ScrCase1PostSolution = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1PostSolution == "")
                                    xModel.ScrCase1PostSolution = xModel.ScrDefaultPostSolution;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2PostSolution = xModel.ScrDefaultPostSolution;
                            else
                            {
                                xModel.ScrCase2PostSolution = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2PostSolution == "")
                                    xModel.ScrCase2PostSolution = xModel.ScrDefaultPostSolution;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullPostSolution = xModel.ScrDefaultPostSolution;
                            else
                            {
                                xModel.ScrFullPostSolution = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullPostSolution == "")
                                    xModel.ScrFullPostSolution = xModel.ScrDefaultPostSolution;
                            }
                        }

                        else if (sScrTypeName == "Failure")
                        {
                            if (row["Default"] == DBNull.Value)
                                xModel.ScrDefaultFail = "";
                            else
                                xModel.ScrDefaultFail = row["Default"].ToString().Trim();

                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1Fail = xModel.ScrDefaultFail;
                            else
                            {
                                xModel.ScrCase1Fail = row["Case1"].ToString().Trim();
                                if (xModel.ScrCase1Fail == "")
                                    xModel.ScrCase1Fail = xModel.ScrDefaultFail;
                            }

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2Fail = xModel.ScrDefaultFail;
                            else
                            {
                                xModel.ScrCase2Fail = row["Case2"].ToString().Trim();
                                if (xModel.ScrCase2Fail == "")
                                    xModel.ScrCase2Fail = xModel.ScrDefaultFail;
                            }

                            if (row["FullCase"] == DBNull.Value)
                                xModel.ScrFullFail = xModel.ScrDefaultFail;
                            else
                            {
                                xModel.ScrFullFail = row["FullCase"].ToString().Trim();
                                if (xModel.ScrFullFail == "")
                                    xModel.ScrFullFail = xModel.ScrDefaultFail;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception becomes return text rather than being rethrown; rows after the
                // failing one are not read, and properties already assigned keep their new values.
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn != "")
            {
                // Appending the class name and method signature lets the caller's log show which
                // loader failed; it runs only when there is error text, so success stays "".
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                      + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // LoadCaseScripts
        #endregion Model Scripts

        #region ReadSup Scripts
        /// <summary>
        /// Handles three row kinds, Read, ParamRead and VCRead, each filling only a Case1 and a
        /// Case2 property; the Default and FullCase columns are not read here. Unlike
        /// LoadCaseScripts there is no fallback: DBNull gives "", and a blank value stays "" after
        /// Trim.
        /// </summary>
        private static string LoadReadSupScripts(DataTable rs, APModel xModel)
        {
            string sReturn = "";
            string sScrTypeName = "";
            try
            {
                int iMID = xModel.ModelID;
                foreach (DataRow row in rs.Rows)
                {
                    if ((int) row["MID"] == iMID)
                    {
                        // Any Name other than the three handled here leaves the model unchanged;
                        // the comparison is exact and case-sensitive.
                        sScrTypeName = row["Name"].ToString();
                        if (sScrTypeName == "Read")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1ReadSup = "";
                            else
                                xModel.ScrCase1ReadSup = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2ReadSup = "";
                            else
                                xModel.ScrCase2ReadSup = row["Case2"].ToString().Trim();

                        }

                        else if (sScrTypeName == "ParamRead")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1ParamReadSup = "";
                            else
                                xModel.ScrCase1ParamReadSup = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2ParamReadSup = "";
                            else
                                xModel.ScrCase2ParamReadSup = row["Case2"].ToString().Trim();

                        }

                        else if (sScrTypeName == "VCRead")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.ScrCase1VCReadSup = "";
                            else
                                xModel.ScrCase1VCReadSup = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.ScrCase2VCReadSup = "";
                            else
                                xModel.ScrCase2VCReadSup = row["Case2"].ToString().Trim();

                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Same error contract as the other loaders: return text instead of an exception,
                // with properties set so far left in place.
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn != "")
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                      + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // LoadReadSupScripts
        #endregion ReadSup Scripts

        #region Journal Contents
        /// <summary>
        /// Journal and ReplayJournal rows fill Case1, Case2 and Full journal text, while VCJournal
        /// and ParamJournal rows fill only Case1 and Case2. Each value is trimmed text, or "" for
        /// DBNull, with no fallback between cases, so an empty Case2 stays empty even when Case1 is
        /// set.
        /// </summary>
        private static string LoadJournals(DataTable rs, APModel xModel)
        {
            string sReturn = "";
            string sScrTypeName = "";
            try
            {
                int iMID = xModel.ModelID;
                foreach (DataRow row in rs.Rows)
                {
                    if ((int) row["MID"] == iMID)
                    {
                        sScrTypeName = row["Name"].ToString();
                        if (sScrTypeName == "Journal")
                        {
                            // Example: a Journal row with Case1 " j1.jou ", Case2 DBNull and
                            // FullCase "" sets JouCase1 "j1.jou", JouCase2 "" and JouFull "".
                            if (row["Case1"] == DBNull.Value)
                                xModel.JouCase1 = "";
                            else
                                xModel.JouCase1 = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.JouCase2 = "";
                            else
                                xModel.JouCase2 = row["Case2"].ToString().Trim();

                            if (row["FullCase"] == DBNull.Value)
                                xModel.JouFull = "";
                            else
                                xModel.JouFull = row["FullCase"].ToString().Trim();
                        }

                        else if (sScrTypeName == "VCJournal")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.JouCase1VC = "";
                            else
                                xModel.JouCase1VC = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.JouCase2VC = "";
                            else
                                xModel.JouCase2VC = row["Case2"].ToString().Trim();
                        }

                        else if (sScrTypeName == "ParamJournal")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.JouCase1Param = "";
                            else
                                xModel.JouCase1Param = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.JouCase2Param = "";
                            else
                                xModel.JouCase2Param = row["Case2"].ToString().Trim();
                        }

                        else if (sScrTypeName == "ReplayJournal")
                        {
                            if (row["Case1"] == DBNull.Value)
                                xModel.JouCase1Replay = "";
                            else
                                xModel.JouCase1Replay = row["Case1"].ToString().Trim();

                            if (row["Case2"] == DBNull.Value)
                                xModel.JouCase2Replay = "";
                            else
                                xModel.JouCase2Replay = row["Case2"].ToString().Trim();

                            if (row["FullCase"] == DBNull.Value)
                                xModel.JouFullReplay = "";
                            else
                                xModel.JouFullReplay = row["FullCase"].ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn != "")
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                      + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // LoadJournals
        #endregion Journal Contents

        #region XFile Properties
        /// <summary>
        /// Turns the Case1, Case2 and FullCase columns of Input, VC and Result rows into write
        /// flags through GetWriteFlag; DCS rows set only the Case1 and Case2 flags. GetWriteFlag
        /// receives the raw column value, DBNull included, so it decides how an empty cell is
        /// treated.
        /// </summary>
        private static string LoadXFiles(DataTable rs, APModel xModel)
        {
            string sReturn = "";
            string sType = "";
            try
            {
                int iMID = xModel.ModelID;
                foreach (DataRow row in rs.Rows)
                {
                    if ((int) row["MID"] == iMID)
                    {
                        sType = row["Name"].ToString();
                        if (sType == "Input")
                        {
                            xModel.XFileCase1InpWrf = GetWriteFlag(row["Case1"]);
                            xModel.XFileCase2InpWrf = GetWriteFlag(row["Case2"]);
                            xModel.XFileFullInpWrf = GetWriteFlag(row["FullCase"]);
                        }

                        else if (sType == "DCS")
                        {
                            // The FullCase column of a DCS row is not read by this loader.
                            xModel.XFileCase1DCSWrf = GetWriteFlag(row["Case1"]);
                            xModel.XFileCase2DCSWrf = GetWriteFlag(row["Case2"]);
                        }

                        else if (sType == "VC")
                        {
                            xModel.XFileCase1VCWrf = GetWriteFlag(row["Case1"]);
                            xModel.XFileCase2VCWrf = GetWriteFlag(row["Case2"]);
                            xModel.XFileFullVCWrf = GetWriteFlag(row["FullCase"]);
                        }

                        else if (sType == "Result")
                        {
                            xModel.XFileCase1ResWrf = GetWriteFlag(row["Case1"]);
                            xModel.XFileCase2ResWrf = GetWriteFlag(row["Case2"]);
                            xModel.XFileFullResWrf = GetWriteFlag(row["FullCase"]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn != "")
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                      + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // LoadXFiles
        #endregion XFile Properties

        #region Properties
        /// <summary>
        /// For each row of this model, finds the signal by its upper-cased SigName in
        /// m_dicSigNameUAOLSingal and stamps it with the model's ID and the row's TID. For example,
        /// SigName "fic101.pv" is looked up as "FIC101.PV". The first name not in the dictionary
        /// stops the scan with a localized message. Signals from earlier rows already carry their
        /// new IDs, and later rows are not processed.
        /// </summary>
        private static string LoadSigTIDMIDs(DataTable rs, APModel xModel)
        {
            string sReturn = "";
            try
            {
                string sSig;
                string sSigUP;
                int iMID = xModel.ModelID;
                foreach (DataRow row in rs.Rows)
                {
                    if ((int) row["MID"] == iMID)
                    {
                        sSig = row["SigName"].ToString();
                        sSigUP = sSig.ToUpper();
                        if (!xModel.m_dicSigNameUAOLSingal.ContainsKey(sSigUP))
                        {
                            // The message is the dictionary's name followed by the formatted
                            // resource text holding the signal name as read from the row; it then
                            // gets the same routine suffix as an exception.
                            sReturn = "m_dicSigNameUAOLSingal" + string.Format(AOLLocalization.Properties.Resources.DoesNotContainSignal, sSig);
                            break;
                        }
                        AOLSignal xSig = xModel.m_dicSigNameUAOLSingal[sSigUP];
                        xSig.MID = iMID;
                        // TID is unboxed as an Int32, so a DBNull or non-int TID cell throws after
                        // this signal's MID is already set, leaving its TID unchanged.
                        xSig.TID = (int) row["TID"];
                    }
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn != "")
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                      + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // LoadSigTIDMIDs
        #endregion Properties

        #region Task Properties
        /// <summary>
        /// Stops the named model's run through its TerminateApp, then calls
        /// InitGlobalRunningStatus. An empty name returns at once with nothing done. Any exception,
        /// including one from the lookup or cast, is written to the engine log rather than returned
        /// or thrown.
        /// </summary>
        public static void TerminateModelRunByModelName(string sModelName)
        {
            string sReturn = "";
            try
            {
                if (sModelName == "")
                    return;
                APModel xModel = (APModel) m_ModelCol[sModelName];
                xModel.TerminateApp();
                InitGlobalRunningStatus();
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sReturn);
            }
        } // TerminateModelRunByModelName

        /// <summary>
        /// Returns "" when no model is running or its end time has not passed. Otherwise it logs
        /// the time-out, sends it to client panels, terminates the run and returns the localized
        /// time-out text. That text also gets the routine suffix, because the suffix is added to
        /// any non-empty result.
        /// </summary>
        public static string CheckModelRun(ref string sMisc)
        {
            string sReturn = "";
            try
            {
                if (m_RunningModelName != "")
                {
                    // Both sides are OLE Automation dates counted in days, so one minute is 1/1440
                    // ≈ 0.000694; an end time 0.001 below now means the run is about 1.4 minutes
                    // overdue.
                    if (m_ModelRunEndTime < DateTime.Now.ToOADate())
                    {
                        string sLogMsg = string.Format(AOLLocalization.Properties.Resources.ExecutionTimeForModelExceededTimeoutExecutionWillBeTerminated, m_RunningModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sLogMsg, true);
                        MessageToClientPanels(sLogMsg);
                        // The log and client messages go out before the run is terminated, using
                        // m_RunningModelName as it stands at this point.
                        TerminateModelRunByModelName(m_RunningModelName);
                        sReturn = AOLLocalization.Properties.Resources.TerminatedDueToTimeOut;
                    }
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // CheckModelRun

        // -------------------------- MODEL SCHEDULE ------------------------------
        public static void CopyAPOTask(AOLTask src, ref AOLTask des)
        {
            // Copies ModelName, RunAt, RetryAfter, Removable and ScheduleType from src to des; no
            // other AOLTask member is assigned. Exceptions, such as one from a null argument, are
            // logged to the engine log instead of reaching the caller.
            string sReturn = "";
            try
            {
                des.ModelName = src.ModelName;
                des.RunAt = src.RunAt;
                des.RetryAfter = src.RetryAfter;
                des.Removable = src.Removable;
                des.ScheduleType = src.ScheduleType;
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sReturn);
            }
        } // CopyAPOTask

        /// <summary>
        /// Runs GenScheduleListWithCn while holding m_cnEngRTCfgDBSQLLockObject, so no other code
        /// taking the same lock uses the connection from GetEngRTCfgDBCn at the same time. The
        /// callee's result is returned, and any non-empty text, whether from the callee or from an
        /// exception, gets the routine suffix appended.
        /// </summary>
        public static string GenScheduleList()
        {
            string sReturn = "";
            try
            {
                lock (m_cnEngRTCfgDBSQLLockObject)  // multi db connections
                {
                    sReturn = GenScheduleListWithCn(GetEngRTCfgDBCn());
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        } // GenScheduleList

        /// <summary>
        /// Writes one engine log entry that lists, under a localized heading, each task not yet run
        /// today whose RunAt falls within three hours from now. Tasks already run today are skipped
        /// and do not stop the scan. The scan stops at the first not-yet-run task beyond the
        /// window, so later tasks are never checked, and the listing is complete only when
        /// m_ScheduleList is ordered by RunAt.
        /// </summary>
        public static void PrintScheduledRunsForNextThreeHours()
        {
            string sReturn = "";
            AOLTask xTask;
            List<string> lst = null;

            try
            {
                // 3.0 / 24.0 is 0.125 day in OLE Automation date units, and RunAt is compared
                // against this full date-and-time value.
                double dThreeHrAway = DateTime.Now.ToOADate() + 3.0 / 24.0;
                lst = new List<string>();
                lst.Add(AOLLocalization.Properties.Resources.ScheduledModelExecutionForTheNext3Hours);
                // m_ScheduleList is indexed from 1 through Count, the same way
                // FindTheNextTaskToRun walks it.
                for (int i = 1; i <= m_ScheduleList.Count; i++)
                {
                    xTask = (AOLTask) m_ScheduleList[i];
                    if (!xTask.HasRunToday)
                    {
                        if (xTask.RunAt > dThreeHrAway)
                        {
                            break;
                        }
                        // Each call overwrites sReturn, so only the last conversion's return text
                        // remains; if it is non-empty, it is logged with the routine suffix after
                        // the listing.
                        sReturn = AOLTime.DoubleToHHMMSS(xTask.RunAt, out var sTime);
                        lst.Add("  " + string.Format(AOLLocalization.Properties.Resources.StartAtModelName, sTime, xTask.ModelName));
                    }
                }

                // The heading and task lines go out as one message joined with CRLF; if no task
                // qualifies, only the heading is logged.
                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Join("\r\n", lst));
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sReturn);
            }
        } // PrintScheduledRunsForNextThreeHours

        /// <summary>
        /// Outputs iPos as the 1-based index of the first task at or after dMinimumStartTime that
        /// has not run today, with iFlag -1. If none is found, iPos is the last index and iFlag is
        /// 1; if the list is empty, both stay 0. The scan start comes from shared state. With no
        /// previous run (m_IdxPreviousModelRun -1) and more than 1440 tasks it comes from a binary
        /// search; otherwise it is index 1 or two before the previous run's index.
        /// </summary>
        public static void FindTheNextTaskToRun(double dMinimumStartTime, out int iPos, out int iFlag)
        {
            string sReturn = "";
            AOLTask xTask;
            int i;
            iPos = 0;
            iFlag = 0;

            try
            {
                m_NumTasks = m_ScheduleList.Count;
                if (m_NumTasks == 0)
                    return;

                // With -1 and 1440 or fewer tasks this branch is skipped, and the next one starts
                // the scan at 1.
                if (m_IdxPreviousModelRun == -1 && m_NumTasks > 1440)
                {
                    //initialize
                    iPos = 1;
                    int iPrevPos = iPos;
                    short iPreviousFindFlag = 0;
                    // Bsearch overwrites iPos; a negative flag moves the start one place back,
                    // while any other flag restores the saved start of 1. Example: Bsearch gives
                    // position 500 with flag -1, so the scan begins at 499.
                    Bsearch(dMinimumStartTime, out iPos, out iPreviousFindFlag);
                    if (iPreviousFindFlag < 0)
                    {
                        iPos = iPos - 1;
                    }
                    else
                    {
                        iPos = iPrevPos;
                    }
                }
                else if (m_IdxPreviousModelRun <= 2)
                {
                    iPos = 1;
                }
                else
                {
                    // Example: a previous index of 10 starts the scan at 8, skipping tasks 1 to 7.
                    iPos = m_IdxPreviousModelRun - 2;
                }

                // Only the Bsearch path can leave iPos below 1, for example position 1 with a
                // negative flag giving 0, which is clamped back to 1 here.
                if (iPos < 1)
                {
                    iPos = 1;
                }

                for (i = iPos; i <= m_NumTasks; i++)
                {
                    xTask = (AOLTask) m_ScheduleList[i];
                    // Both conditions must hold: a task earlier than dMinimumStartTime, or one
                    // already run today, is passed over even if it comes first.
                    if (xTask.RunAt >= dMinimumStartTime && !xTask.HasRunToday)
                    {
                        iPos = i;
                        iFlag = -1;
                        return;
                    }
                }

                // iFlag 1 marks that nothing remains; iPos then points at the last task rather
                // than at a due one.
                iPos = m_NumTasks;
                iFlag = 1;
            }
            catch (Exception exc)
            {
                // The error is logged, and iPos and iFlag keep whatever values were set before it.
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sReturn);
            }
        } // FindTheNextTaskToRun

        /// <summary>
        /// Sets the model's NextRunScheduled to the earliest of its tasks that has not run on day
        /// iDay (its RunAt as a time of day), or to DateTime.FromOADate(0) when none is left.
        /// </summary>
        public static void SetNextRunScheduled(string sModelName, System.Collections.IEnumerable tasks, int iDay)
        {
            // The model name match ignores case, and only tasks whose DayOfLastRun differs from
            // iDay count. Example: tasks at 0.75 and 0.25 for this model and 0.1 for another model
            // give dNext 0.25.
            string sReturn = "";
            double dNext = 0;
            try
            {
                foreach (AOLTask xTask in tasks)
                {
                    // A dNext of 0 also means nothing found yet, so a matching task with RunAt 0
                    // holds only until the next match, which replaces it whatever its time.
                    if (xTask.DayOfLastRun != iDay && string.Compare(xTask.ModelName, sModelName, true) == 0 && (dNext == 0 || xTask.RunAt < dNext))
                        dNext = xTask.RunAt;
                }
                ((APModel)m_ModelCol[sModelName]).MHistory.NextRunScheduled = DateTime.FromOADate(dNext);
            }
            catch (Exception exc)
            {
                // Errors are logged, not returned; one example is an element of tasks that is not
                // an AOLTask, which makes the foreach cast throw.
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sReturn);
            }
        } // SetNextRunScheduled
        #endregion Task Properties

        #region Xvar Properties
        /// <summary>
        /// Decides whether one tag reading counts as on. The value is cast to short, truncating
        /// toward zero, so 2.7 becomes 2. Only quality 0 or 2 can give true. For those, flag 1 or 3
        /// needs 0, flag 2 needs 0 or 2, flag 4 needs 6 or 9, flag 5 needs 6, flag 6 needs 0 or
        /// more, and any other flag needs 1.
        /// </summary>
        public static bool AOLCtrlStatus(short iFlag, float fValue, short iQual)
        {
            string sReturn = "";
            bool bReturn = false;

            try
            {
                // initialize
                short iValue = (short) fValue;

                // determine status
                switch (iQual)
                {
                    // The switch has no case for other qualities, so they keep the initial false.
                    case 0:
                    case 2:
                        if (iFlag == 1)
                        {
                            if (iValue == 0)
                                bReturn = true;
                        }
                        else if (iFlag == 2)
                        {
                            if (iValue == 0 || iValue == 2)
                                bReturn = true;
                        }
                        else if (iFlag == 3)
                        {
                            if (iValue == 0)
                                bReturn = true;
                        }
                        else if (iFlag == 4)
                        {
                            if (iValue == 6 || iValue == 9)
                                bReturn = true;
                        }
                        else if (iFlag == 5)
                        {
                            if (iValue == 6)
                                bReturn = true;
                        }
                        else if (iFlag == 6)
                        {
                            // Because of truncation, a reading of -0.9 becomes 0 and counts as on
                            // for flag 6, while -1.2 becomes -1 and does not.
                            if (iValue >= 0)
                                bReturn = true;
                        }
                        else
                        {
                            // Flags not listed above, including 0 and negative flags, need exactly
                            // 1.
                            if (iValue == 1)
                                bReturn = true;
                        }
                        break;
                }

            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                // Errors here are rethrown with the routine suffix rather than logged, so
                // CtrlStatus and its callers see them.
                throw new Exception(sReturn);
            }
            return bReturn;
        } // AOLCtrlStatus

        /// <summary>
        /// Sets bCtlOn and bOptOn from live tag readings, starting both at true. Each configured
        /// control tag (CtrlDV1 to CtrlDV3, TID above 0) with good quality that AOLCtrlStatus
        /// rejects turns bCtlOn off, so one off tag is enough. A configured OptDV then decides
        /// bOptOn by its own reading; without one, bOptOn follows bCtlOn. ostat stays 0 unless a
        /// tag has bad quality: -3 for a control tag, -4 for the optimization tag, and the later
        /// one wins, so bad CtrlDV2 and bad OptDV give -4.
        /// </summary>
        public static void CtrlStatus(AOLVar xVar, ref bool bOptOn, ref bool bCtlOn, bool bIsRampVar, out int ostat)
        {
            string sReturn = "";
            int iTID;
            TagInEng xPlantData;
            float fValue;
            short iValue;
            short iFlag1;
            ostat = 0;

            try
            {
                // initialize
                bOptOn = true;
                bCtlOn = true;
                // loop through each of the ctl_dv's
                for (int i = 1; i <= 3; i++)
                {
                    // The loop index picks which control tag, and below which flag, applies; a TID
                    // of 0 or less marks an unused slot, which is skipped.
                    if (i == 1)
                        iTID = xVar.CtrlDV1;
                    else if (i == 2)
                        iTID = xVar.CtrlDV2;
                    else
                        iTID = xVar.CtrlDV3;

                    // skip if no tag specified
                    if (iTID > 0)
                    {
                        // retrieve current values for this tagid
                        xPlantData =
                            (TagInEng) AppContentBase.m_dicTIDTagInEng[iTID.ToString()];
                        // The tag is looked up by its TID converted to a string, and both its
                        // reading and its status come from the ValueObjects entry keyed "0".
                        fValue = (float) xPlantData.ValueObjects["0"].Value;
                        // Status is the quality code, so AOLCtrlStatus is reached only with
                        // quality 0.
                        iValue = xPlantData.ValueObjects["0"].Status;
                        // get flag
                        if (i == 1)
                            iFlag1 = xVar.CtrlDV1Flag;
                        else if (i == 2)
                            iFlag1 = xVar.CtrlDV2Flag;
                        else
                            iFlag1 = xVar.CtrlDV3Flag;

                        // make sure quality is good
                        if (iValue != 0)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, "CTRLSTATUS: " + xVar.NameWORoot ,true);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, "CTRLSTATUS:   CTL_DV" + i 
                                + " QUALITY is " + iValue + "  (" + xPlantData.Name.Trim() + ")", true);
                            // A bad-quality control tag sets ostat -3 but leaves bCtlOn as it is,
                            // and the loop goes on to the next slot.
                            ostat = -3;
                        }
                        // if quality is good then determine if this ctl_dv is on
                        else if (!AOLCtrlStatus(iFlag1, fValue, iValue))
                        {
                            bCtlOn = false;
                        }
                    }
                }

                // now do the opt_dv
                iTID = xVar.OptDV;
                // OptDV is read the same way; bad quality sets ostat -4 and leaves bOptOn at its
                // initial true.
                if (iTID > 0)
                {
                    // retrieve current values for this tagid
                    xPlantData =
                        (TagInEng) AppContentBase.m_dicTIDTagInEng[iTID.ToString()];
                    fValue = (float) xPlantData.ValueObjects["0"].Value;
                    iValue = xPlantData.ValueObjects["0"].Status;

                    // make sure quality is good
                    if (iValue != 0)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, "CTRLSTATUS: " + xVar.NameWORoot , true);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, "CTRLSTATUS:   OPT_DV QUALITY is " + iValue 
                            + "  (" + xPlantData.Name.Trim() + ")", true);
                        ostat = -4;
                    }
                    else
                    {
                        // determine if this opt_dv is on
                        if (!AOLCtrlStatus(xVar.OptDVFlag, fValue, iValue))
                        {
                            bOptOn = false;
                        }
                    }
                }
                else if (!bCtlOn)
                {
                    // This branch runs only when bCtlOn is false, so both arms leave bOptOn false
                    // whether or not bIsRampVar is set.
                    if (bIsRampVar)
                    {
                        bOptOn = bCtlOn;
                    }
                    else
                    {
                        bOptOn = false;
                    }
                }
            }
            catch (Exception exc)
            {
                sReturn = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sReturn.Length > 0)
            {
                sReturn += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
                        + "." + MethodBase.GetCurrentMethod().ToString();
                // By the time an error is rethrown, bOptOn, bCtlOn and ostat may already hold
                // values from the tags read before the failure.
                throw new Exception(sReturn);
            }
        } // CtrlStatus
        #endregion Xvar Properties

    } // EngineDLLAppContent
}
