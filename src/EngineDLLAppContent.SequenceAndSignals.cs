/*
 * Handles four jobs for the engine: reading files from the online model directory, asking a HYSYS
 * EO subflowsheet to print its ATACT or ATSLV report, stepping through models in run order with
 * pre-run condition checks, and loading signals into the read and write I/O lists. Every method
 * here reports trouble the same way. It returns an empty string on success, or the exception
 * message and stack trace plus a "Routine=" suffix. The methods that return nothing log that text
 * instead. SetModelExecutionSequence builds m_lstModelSequence, and GetNextModelToRun walks it one
 * model per call using m_IdxNextModelToRun and m_SequenceStartTime. When the walk wraps,
 * GetNextModelToRun calls WaitBeforeTheNExtCycle. LoadSigs must run before InitializeSignalLists,
 * because the latter iterates m_lstSigTID and m_dicSigTIDSignal, which LoadSigs fills.
 */
using ASCClassLib380;
using AspenTech.AO.DUtils;
using AspenTech.AspenCxs;
using AOLUtils;
using Microsoft.Win32;
using SimulatorUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region .out file reading function
        /// <summary>
        /// Reads file sName from m_RTOWatchModelOnlineDir through
        /// FileFolderUtils.GetFileContentWOLocking and returns its error text. sFileContent starts
        /// as "" and stays "" when the directory is blank.
        /// </summary>
        public static string GetFileContentFromRTOOnlineDirWithASCIIEncodingDefault(string sName, out string sFileContent)
        {
            string s = "";
            sFileContent = "";
            try
            {

                // Path.Combine("", sName) would return sName alone, which resolves against the
                // process's current directory, so a blank directory is reported as an error
                // instead.
                if (m_RTOWatchModelOnlineDir == "")
                {
                    s = string.Format(AOLLocalization.Properties.Resources.RTOOnlineDirectoryNameIsBlank);
                    // Skips the read but keeps the message, so the routine suffix below is still
                    // appended.
                    goto Rtn;
                }

                s = FileFolderUtils.GetFileContentWOLocking(Path.Combine(m_RTOWatchModelOnlineDir, sName), out sFileContent);
                Rtn:;
            }

            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            // The routine suffix is added only to a non-empty message, so a successful call
            // returns exactly "".
            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }
        #endregion .out file reading function

        /// <summary>
        /// Writes sAtactFilePathName into the EO_ATACT_File_PATH variable under UnitOps, then the
        /// subflowsheet, then Variables, and then sends "PrintAtactReportAOL" to the subflowsheet.
        /// The batch set is issued before the action is invoked, so the print request follows the
        /// new file name.
        /// </summary>
        public static string SaveAtactFileHYSYSEO(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sAtactFilePathName)
        {
            CxsBatchRequestData xCxsBatchRequest;
            string sVarPath;

            string s = "";
            try
            {
                // Each CombinePaths call adds one level to the path: unit operations, then the
                // named top-level EO subflowsheet, then its Variables collection, then the
                // file-path variable.
                sVarPath = CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet);
                sVarPath = CxsPath.CombinePaths(sVarPath, AOLConstants.Variables);
                sVarPath = CxsPath.CombinePaths(sVarPath, AOLConstants.EO_ATACT_File_PATH);

                xCxsBatchRequest = new CxsBatchRequestData();
                // Only one request goes in the batch: the "value" attribute of the file-path
                // variable, set to the given path with an empty third argument.
                xCxsBatchRequest.AddRequest(sVarPath, "value", "", sAtactFilePathName);
                xCxsCase.BatchSet(xCxsBatchRequest);
                // The action is sent to the subflowsheet object itself, not to its variable. Its
                // single argument names the report to print.
                xCxsCase.InvokeAction(AOLConstants.PathToUnitOps + "." + sTopLevelEOSubflowsheet, "SendMessageFS", new object[] { "PrintAtactReportAOL" });
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            if (s.Length > 0)
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        /// <summary>
        /// Works like SaveAtactFileHYSYSEO but targets the EO_ATSLV_File_PATH variable and sends
        /// "PrintAtslvReportAOL". Again the file name is set before the print message is sent.
        /// </summary>
        public static string SaveAtslvFileHYSYSEO(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sAtslvFilePathName)
        {
            CxsBatchRequestData xCxsBatchRequest;
            string sVarPath;

            string s = "";
            try
            {
                sVarPath = CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet);
                sVarPath = CxsPath.CombinePaths(sVarPath, AOLConstants.Variables);
                sVarPath = CxsPath.CombinePaths(sVarPath, AOLConstants.EO_ATSLV_File_PATH);

                xCxsBatchRequest = new CxsBatchRequestData();
                xCxsBatchRequest.AddRequest(sVarPath, "value", "", sAtslvFilePathName);
                xCxsCase.BatchSet(xCxsBatchRequest);
                xCxsCase.InvokeAction(AOLConstants.PathToUnitOps + "." + sTopLevelEOSubflowsheet, "SendMessageFS", new object[] { "PrintAtslvReportAOL" });
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            if (s.Length > 0)
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        #region logic to run models in sequence
        /// <summary>
        /// Empties the schedule and resets the cursor and cycle start time. Until
        /// SetModelExecutionSequence rebuilds the list, GetNextModelToRun returns an empty model
        /// name at once.
        /// </summary>
        public static string ReInitializeProjectSchedule()
        {
            string s = "";
            try
            {
                m_lstModelSequence.Clear();
                m_IdxNextModelToRun = 0;
                m_SequenceStartTime = 0;
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        /// <summary>
        /// Rebuilds m_lstModelSequence from m_ModelCol, ordered by RunOrder ascending, and converts
        /// the cycle interval to days for WaitBeforeTheNExtCycle. Models with RunOrder of zero or
        /// less are left out.
        /// </summary>
        public static string SetModelExecutionSequence()
        {
            string s = "";
            try
            {
                // The list is cleared first, so it stays empty when an error or an empty model set
                // ends the method early.
                m_lstModelSequence.Clear();

                //set up a list of models to be run
                List<string> lstModel = new List<string>();
                List<int> lstRunOrder = new List<int>();

                //set m_RunSequenceIntervalInDays
                if (m_RunSequenceIntervalUnits == 0)
                {
                    m_RunSequenceIntervalInDays = m_RunSequenceInterval;
                }
                else if (m_RunSequenceIntervalUnits == 1)
                {
                    m_RunSequenceIntervalInDays = m_RunSequenceInterval / 24.0;
                }
                else if (m_RunSequenceIntervalUnits == 2)
                {
                    m_RunSequenceIntervalInDays = m_RunSequenceInterval / 24.0 / 60.0;
                }
                else
                {
                    m_RunSequenceIntervalInDays = m_RunSequenceInterval / 24.0 / 3600.0;
                }


                //add model to the list 
                foreach (APModel oAPModel in m_ModelCol)
                {

                    // A RunOrder of zero or a negative value excludes the model from the automatic
                    // sequence. lstModel and lstRunOrder stay index-aligned because both are added
                    // together.
                    if (oAPModel.RunOrder <= 0) continue;
                    lstModel.Add(oAPModel.ModelName);
                    lstRunOrder.Add(oAPModel.RunOrder);
                }

                // No schedulable models is not an error: s is still "" and the sequence stays
                // empty.
                if (lstModel.Count == 0)
                {
                    goto Rtn;
                }

                //setup array for sorting
                string[] arrModel = lstModel.ToArray();
                int[] arrRunOrder = lstRunOrder.ToArray();
                // arrPos starts as the identity permutation 0..n-1. ShellSortInts receives it by
                // ref alongside the run orders, and the loop below reads it as indices into
                // arrModel.
                int[] arrPos = new int[arrRunOrder.Length];
                for (int i = 0; i < arrPos.Length; i++)
                {
                    arrPos[i] = i;
                }

                //sort
                s = AOLSort.ShellSortInts(ref arrRunOrder, ref arrPos);
                if (s != "")
                {
                    goto Rtn;
                }

                //finally set m_lstModelSequence with the sorted list.
                for (int i = 0; i < arrPos.Length; i++)
                {
                    m_lstModelSequence.Add(arrModel[arrPos[i]]);
                }
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            // The label sits outside the try so that both the early exits and the catch path reach
            // the same suffix handling.
            Rtn:;
            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        /// <summary>
        /// Blocks the calling thread until the next cycle is due. It returns at once when
        /// m_RunSequenceAOAP is set or the deadline has passed. Otherwise it polls every 250 ms and
        /// leaves early when m_EndPostModelSuccRunPostCycleWaiting is set or SigApoWakeUp reads
        /// exactly 1. Errors are logged here as well as returned.
        /// </summary>
        private static string WaitBeforeTheNExtCycle()
        {
            string s = "";
            double dDateTimeToWaitTill;
            // Starts as a value other than 1, so the loop only breaks on the signal after a read
            // has actually returned 1. This covers the cases where m_DMaster is null or the read
            // fails.
            float fSigValue = 1e+35f;
            try
            {
                if (m_RunSequenceAOAP)
                {
                    goto Rtn;
                }

                // OLE Automation dates count days as doubles, so the interval in days adds
                // directly. For example, a start of 45000.5 (noon) plus 0.25 gives a deadline of
                // 45000.75, which is 18:00 that day.
                dDateTimeToWaitTill = m_SequenceStartTime + m_RunSequenceIntervalInDays;
                if (DateTime.Now.ToOADate() >= dDateTimeToWaitTill)
                {
                    goto Rtn;
                }

                DateTime dt = DateTime.FromOADate(dDateTimeToWaitTill);
                string sMessage = string.Format(AOLLocalization.Properties.Resources.TheNextSequenceCycleWillStartAround,
                    dt.ToString(Thread.CurrentThread.CurrentUICulture));

                MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                MessageToClientPanels(sMessage);

                // DateTime.Now is read on each pass, so the wait ends at the deadline even if
                // reads or sleeps run long.
                while (DateTime.Now.ToOADate() < dDateTimeToWaitTill)
                {
                    if (m_EndPostModelSuccRunPostCycleWaiting)
                    {
                        break;
                    }

                    //Read SigApoWakeUp
                    if(m_DMaster != null)
                    {
                        // A failed read is logged and s is cleared. A transient read error
                        // therefore neither ends the wait nor is returned to the caller.
                        s = m_DMaster.ReadSig("SigApoWakeUp", ref fSigValue);
                        if (s != "")
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);
                            MessageToClientPanels(s);
                            s = "";
                        }
                    }

                    // An exact float comparison: only a value of exactly 1 ends the wait early.
                    if (fSigValue == 1)
                    {
                        break;
                    }
                    Thread.Sleep(250);
                }
            }

            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            Rtn:;
            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);
                MessageToClientPanels(s);
            }

            return s;
        }

        /// <summary>
        /// Returns, through sModelNameOut, the next model in sequence whose pre-run condition
        /// passes. It returns "" when nothing should run on this call. Each call examines exactly
        /// one model. Whether that model runs or is skipped, the cursor moves past it, so a skipped
        /// model waits for the next cycle. Errors are logged, not returned.
        /// </summary>
        public static void GetNextModelToRun(out string sModelNameOut)
        {
            string s = "";
            string sModelName;
            TagInEng xTagInEng;
            int iTID;
            string sTID;
            string sMessage = "";

            sModelNameOut = "";
            try
            {
                // An empty sequence returns "" without touching the cursor or waiting.
                if (m_lstModelSequence.Count == 0)
                {
                    goto Rtn;
                }

                //if it is the end of the sequence, wait.
                if (m_IdxNextModelToRun >= m_lstModelSequence.Count)
                {
                    m_IdxNextModelToRun = 0;

                    WaitBeforeTheNExtCycle();
                }

                //reset m_SequenceStartTime
                if (m_IdxNextModelToRun == 0)
                {
                    // Stamped only when index 0 is about to be examined, so the interval covers a
                    // whole pass over the sequence, not each model.
                    m_SequenceStartTime = DateTime.Now.ToOADate();
                }

                // Data refresh, formula evaluation and the real-time info read run on every call,
                // before the pre-run tag is read, so the tag value reflects this call's update.
                UpdateData();

                //update formula, if the formula don't exist or 
                //update failed, then exit because without the pre-run
                //condition tags nothing needs to be done.
                FormulaUtils.CheckAOLExcel();
                EvaluateAllFormula("0", m_fnEngine);

                // If this read fails, the method exits before the cursor advances, so the same
                // model is tried again on the next call.
                s = GetRTInfoFromSSD(true);
                if (s != "")
                {
                    goto Rtn;
                }

                sModelName = m_lstModelSequence[m_IdxNextModelToRun];

                //pre-run condition tag rule:
                //  1)  if tag is not defined, the model is good to go.
                iTID = ((APModel)m_ModelCol[sModelName]).PreRunConditionTID;
                if (iTID == 0)
                {
                    sModelNameOut = sModelName;
                    m_IdxNextModelToRun++;
                    goto Rtn;
                }
                sTID = iTID.ToString();
                // A condition tag ID missing from m_dicTIDTagInEng skips the model with a message
                // rather than raising an error.
                if (!m_dicTIDTagInEng.ContainsKey(sTID))
                {
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(
                        AOLLocalization.Properties.Resources.PreRunConditionTagIDDoesNotExistInDictionaryForModel,
                        sTID, "m_dicTIDTagInEng", sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);

                    goto Rtn;
                }
                xTagInEng = m_dicTIDTagInEng[sTID];

                short sStatus;
                float fValue;
                string sValue;
                Boolean bValueAssigned;
                Boolean bBadQualityAvg;
                Boolean bFrozenAvg;
                // Reads the current value and quality. sStatus values 1, 3, 5 and 4 each skip the
                // model. In each of those cases, bBadQualityAvg chooses between the wording for
                // the averaged value and the wording for the plain value. Any other status goes on
                // to the value test below.
                xTagInEng.GetValueAndQuality(false, "0", out sStatus, out fValue, out sValue, out bValueAssigned, out bBadQualityAvg, out bFrozenAvg);
                if (sStatus == 1)
                {
                    if (bBadQualityAvg)
                    {
                        m_IdxNextModelToRun++;
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheAverageQualityOfPreConditionTagIsBadModelWillNotRun,
                            xTagInEng.Name, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);

                        goto Rtn;
                    }
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheStatusOfPreConditionTagIsBadModelWillNotRun,
                        xTagInEng.Name, sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);

                    goto Rtn;
                }

                if (sStatus == 3)
                {
                    if (bBadQualityAvg)
                    {
                        m_IdxNextModelToRun++;
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheAverageOfPreConditionTagExceededValidityLimitModelWillNotRun,
                            xTagInEng.Name, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);


                        goto Rtn;
                    }
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagExceededValidityLimitModelWillNotRun,
                        xTagInEng.Name, sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);


                    goto Rtn;
                }

                if (sStatus == 5)
                {
                    if (bBadQualityAvg)
                    {
                        m_IdxNextModelToRun++;
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheQualityOfTheAverageValueOfPreConditionTagIsNeverSetModelWillNotRun,
                            xTagInEng.Name, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);


                        goto Rtn;
                    }
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheQualityOfPreConditionTagIsNeverSetModelWillNotRun,
                        xTagInEng.Name, sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);


                    goto Rtn;
                }

                if (sStatus == 4)
                {
                    if (bBadQualityAvg)
                    {
                        m_IdxNextModelToRun++;
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheAverageValueOfPreConditionTagIsFrozenModelWillNotRun,
                            xTagInEng.Name, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);


                        goto Rtn;
                    }
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagIsFrozenModelWillNotRun,
                        xTagInEng.Name, sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);


                    goto Rtn;
                }

                //string type tags
                if (xTagInEng.ValueDataType == (short)TagDataType.String)
                {
                    if (string.IsNullOrWhiteSpace(sValue))
                    {
                        m_IdxNextModelToRun++;
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagIsBlankOrContainsSpaceOnlyModelWillNotRun,
                            xTagInEng.Name, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);


                        goto Rtn;
                    }

                    //valid model is found.
                    m_IdxNextModelToRun++;
                    sModelNameOut = sModelName;
                    // The "will proceed" message is only written at message level 3 or higher.
                    // Skip messages are always written.
                    if(AppContentBase.m_MessageLevel >= 3)
                    {
                        sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagIsModelRunWillProceed,
                            xTagInEng.Name, sValue, sModelName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                        MessageToClientPanels(sMessage);
                    }
                    goto Rtn;
                }
                // A numeric condition counts as false only when its magnitude is below 1e-15. For
                // example, 0 skips the model, while 0.5 or -1 lets it run.
                if (Math.Abs(fValue) < 1e-15d)
                {
                    m_IdxNextModelToRun++;
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagIsModelWillNotRun,
                        xTagInEng.Name, fValue.ToString(StringUtils.DigitalFormat), sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);


                    goto Rtn;
                }


                //valid model is found.
                m_IdxNextModelToRun++;
                sModelNameOut = sModelName;
                if (AppContentBase.m_MessageLevel >= 3)
                {
                    sMessage = string.Format(AOLLocalization.Properties.Resources.TheValueOfPreConditionTagIsModelRunWillProceed,
                        xTagInEng.Name, fValue.ToString(StringUtils.DigitalFormat), sModelName);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage, true);
                    MessageToClientPanels(sMessage);
                }
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

            // The method returns void, so errors surface only through the engine log and the
            // client panels, and sModelNameOut stays "".
            Rtn:;
            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);
                MessageToClientPanels(s);
            }
        }
        #endregion logic to run models in sequence

        #region signal initialization
        /// <summary>
        /// Prepares the signal read list (list 5) and write list (list 6) for every TID in
        /// m_lstSigTID and returns on the first failure. The order is: check PD backup readiness,
        /// create the lists if they are not yet started, reset each signal's side data and
        /// write-out flag, add each signal with a CIMIO device to the list or lists its SrcFlag
        /// selects, then resolve the write list and the read list.
        /// </summary>
        public static string InitializeSignalLists(out int iOutStatus)
        {
            AOLSignal xAOLSignal;
            TagInEng xTagInEng;
            int iTID;
            string sTID;
            string s = "";

            iOutStatus = 0;
            try
            {
                //(103) check pd supression and backup situation 
                List<string> lstApoPDFilePathName;
                // Readiness is checked before any list is created or changed, so a failure here
                // leaves the lists as they were.
                s = CheckPDBackupReadinessForSIGRDSIGWR(out lstApoPDFilePathName);
                if (s != "")
                {
                    goto Rtn;
                }



                //check signal list status, if list is not yet initialized
                //create new ones.
                if (m_ST_Status == 0)
                {
                    //(104) create signal list for read and write
                    s = StartCIMIOList(5, m_SIGRD_PDBackupStatus,
                        AOLLocalization.Properties.Resources.ErrorInitializingSignalIOReadListReturnedCode,
                        ref m_SIGRD_SL_Failed,
                        ref m_SIGRD_RL_Failed,
                        out iOutStatus);
                    if (s != "")
                    {
                        goto Rtn;
                    }

                    s = StartCIMIOList(6, m_SIGWR_PDBackupStatus,
                        AOLLocalization.Properties.Resources.ErrorInitializingSignalIOWriteListReturnedCode,
                        ref m_SIGWR_SL_Failed,
                        ref m_SIGWR_RL_Failed,
                        out iOutStatus);
                    if (s != "")
                    {
                        goto Rtn;
                    }
                }

                m_SigOnline = 0;



                for (int i = 0; i < m_lstSigTID.Count; i++)
                {
                    // m_lstSigTID and m_dicSigTIDSignal are filled together by LoadSigs, so each
                    // TID in the list has an entry in the dictionary.
                    xAOLSignal = m_dicSigTIDSignal[m_lstSigTID[i]];
                    iTID = xAOLSignal.TID;
                    sTID = iTID.ToString();

                    if (!m_dicTIDTagInEng.ContainsKey(sTID))
                    {
                        // A signal whose tag is unknown stops initialization with iOutStatus -1.
                        // The string-type case just below returns a message without changing
                        // iOutStatus.
                        iOutStatus = -1;
                        s = string.Format(AOLLocalization.Properties.Resources.TagIDForSignalDoesNotExistInM_dicTIDTagInEng,
                            xAOLSignal.Name);
                        goto Rtn;
                    }
                    xTagInEng = m_dicTIDTagInEng[sTID];

                    //(107) if signal is a string type tag, then this is not
                    //currently supported
                    if (xTagInEng.ValueDataType == (short)TagDataType.String)
                    {
                        s = string.Format(AOLLocalization.Properties.Resources.StringTypeSignalsNotCurrentlySupported,
                            xAOLSignal.Name);
                        goto Rtn;
                    }

                    //(106) reset side data
                    Monitor.Enter(Lstio.monitorSyncObject);
                    try
                    {
                        try
                        {
                            Lstio.apo_lstwfl(iTID, 0);
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    finally
                    {
                        Monitor.Pulse(Lstio.monitorSyncObject);
                        Monitor.Exit(Lstio.monitorSyncObject);
                    }

                    // The write-out flag is reset for every signal, including those without a
                    // CIMIO device that are never added to a list.
                    s = SetWriteOutFlag(m_SIGWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOSIGWR, xTagInEng.DataSource,
                        xTagInEng.Name, xTagInEng.UseDSForOnline, false);
                    if (s != "")
                    {
                        goto Rtn;
                    }

                    //The handling of CIMIO Signals
                    if (xTagInEng.CIMIODevice != "")
                    {
                        // SrcFlag "B" gives DcsFlag 3, which adds the signal to both lists. "D"
                        // gives 2, the read list only. Any other flag, including blank, gives 1,
                        // the write list only.
                        if (xAOLSignal.SrcFlag == "B")
                        {
                            xAOLSignal.DcsFlag = 3;
                        }
                        else if (xAOLSignal.SrcFlag == "D")
                        {
                            xAOLSignal.DcsFlag = 2;
                        }
                        else
                        {
                            xAOLSignal.DcsFlag = 1;
                        }

                        if (xAOLSignal.DcsFlag == 3)
                        {

                            s = AddItemToCIMIOList(6, iTID, xAOLSignal.Name, m_SIGWR_PDBackupStatus,
                                AOLLocalization.Properties.Resources.ErrorAddingSignalToIOListSignalNameReturnedCode,
                                m_SIGWR_SL_Failed, ref m_SIGWR_RL_Failed, ref m_SIGWR_AI_Failed, out iOutStatus);
                            // Both an error string and a non-zero status count as failure, so the
                            // loop stops at the first signal that cannot be added.
                            if ((s != "") || (iOutStatus != 0))
                            {
                                goto Rtn;
                            }



                            s = AddItemToCIMIOList(5, iTID, xAOLSignal.Name, m_SIGRD_PDBackupStatus,
                                AOLLocalization.Properties.Resources.ErrorAddingSignalToIOListSignalNameReturnedCode,
                                m_SIGRD_SL_Failed, ref m_SIGRD_RL_Failed, ref m_SIGRD_AI_Failed, out iOutStatus);
                            if ((s != "") || (iOutStatus != 0))
                            {
                                goto Rtn;
                            }


                            // The continue statements end this signal's processing; no further
                            // steps follow them in the loop body.
                            continue;
                        }
                        else if (xAOLSignal.DcsFlag == 1)
                        {

                            s = AddItemToCIMIOList(6, iTID, xAOLSignal.Name, m_SIGWR_PDBackupStatus,
                                AOLLocalization.Properties.Resources.ErrorAddingSignalToIOListSignalNameReturnedCode,
                                m_SIGWR_SL_Failed, ref m_SIGWR_RL_Failed, ref m_SIGWR_AI_Failed, out iOutStatus);
                            if ((s != "") || (iOutStatus != 0))
                            {
                                goto Rtn;
                            }
                            continue;
                        }
                        else
                        {

                            s = AddItemToCIMIOList(5, iTID, xAOLSignal.Name, m_SIGRD_PDBackupStatus,
                                AOLLocalization.Properties.Resources.ErrorAddingSignalToIOListSignalNameReturnedCode,
                                m_SIGRD_SL_Failed, ref m_SIGRD_RL_Failed, ref m_SIGRD_AI_Failed, out iOutStatus);
                            if ((s != "") || (iOutStatus != 0))
                            {
                                goto Rtn;
                            }

                            continue;
                        }
                    }
                }



                //resolve signal write list (asynchronous/non-blocking call).
                s = ResolveCIMIOList(6, m_SIGWR_PDBackupStatus,
                    AOLLocalization.Properties.Resources.ErrorResolvingSignalWriteListReturnedCode,
                    AOLLocalization.Properties.Resources.NonfatalErrorResolvingSignalWriteListReturnedCode,
                    m_SIGWR_SL_Failed, ref m_SIGWR_RL_Failed, out iOutStatus);
                if (s != "")
                {
                    goto Rtn;
                }




                //resolve signal read list (synchronous/blocking call).
                s = ResolveCIMIOList(5, m_SIGRD_PDBackupStatus,
                    AOLLocalization.Properties.Resources.ErrorResolvingSignalReadListReturnedCode,
                    AOLLocalization.Properties.Resources.NonfatalErrorResolvingSignalReadListReturnedCode,
                    m_SIGRD_SL_Failed, ref m_SIGRD_RL_Failed, out iOutStatus);
                if (s != "")
                {
                    goto Rtn;
                }
            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }

        Rtn:;
            if (s != "")
            {
                s = s + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                          MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }
        #endregion signal initialization

        #region load signal to dictionary
        /// <summary>
        /// Rebuilds the signal tables from the database. It first loads system-wide signals from
        /// SigTIDs in TID order, then adds each model's signals. Every signal is checked by
        /// CheckDoubleUseOfSignalTag before it is added, so a tag used twice stops loading with a
        /// message naming both users.
        /// </summary>
        public static string LoadSigs(SqlConnection cn)
        {
            string s = "";

            DataTable dt = null;
            try
            {
                //clear signal design
                m_dicSigTIDSignal.Clear();
                m_dicPWSigNameTID.Clear();
                m_lstSigTID.Clear();
                
                //(a) System wide signals
                string sSql = "SELECT * FROM SigTIDs ORDER BY TID";
                s = SQLDBUtils.GetCliRS(cn, sSql, out dt);
                if (s != "")
                {
                    goto Rtn;
                }


                AOLSignal xAOLSignal;
                int TID;
                foreach (DataRow dr in dt.Rows)
                {
                    TID = (int)dr["TID"];
                    // A row with TID 0 has no tag and is skipped.
                    if (TID == 0) continue;

                    xAOLSignal = new AOLSignal(dr["SigName"].ToString());
                    xAOLSignal.TID = TID;

                    s = CheckDoubleUseOfSignalTag(xAOLSignal);
                    if (s != "")
                    {
                        goto Rtn;
                    }

                    // System-wide signals also go into m_dicPWSigNameTID by name. A duplicate name
                    // would make Dictionary.Add throw, which the catch turns into the returned
                    // message.
                    m_dicSigTIDSignal.Add(TID, xAOLSignal);
                    m_dicPWSigNameTID.Add(xAOLSignal.Name, TID);
                    m_lstSigTID.Add(TID);
                }

                
                // The table is released as soon as the rows are read. Setting dt to null keeps the
                // cleanup after Rtn from running twice, while that cleanup still covers the early
                // exits.
                dt.Clear();
                dt.Dispose();
                dt = null;


                // Model signals are added only to the TID dictionary and list, not to the name
                // map. m_lstSigTID therefore holds the system signals in ascending TID order,
                // followed by the model signals.
                foreach (APModel oAPModel in m_dicMIDAPModel.Values)
                {
                    foreach (AOLSignal oAOLSignal in oAPModel.m_dicSigNameUAOLSingal.Values)
                    {
                        s = CheckDoubleUseOfSignalTag(oAOLSignal);
                        if (s != "")
                        {
                            goto Rtn;
                        }

                        TID = oAOLSignal.TID;
                        // Model signals with TID 0 pass the duplicate check and are then left out
                        // of both collections.
                        if (TID != 0)
                        {
                            m_dicSigTIDSignal.Add(TID, oAOLSignal);
                            m_lstSigTID.Add(TID);
                        }
                    }
                }


            }
            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }


        Rtn:;

            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            if (s.Length > 0)
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        /// <summary>
        /// Returns "" when the signal has no tag (TID 0) or its TID is not registered yet.
        /// Otherwise it returns a message naming the tag and describing both the existing user and
        /// the new one.
        /// </summary>
        private static string CheckDoubleUseOfSignalTag(AOLSignal xAOLSignalToBeAdded)
        {
            string s = "";
            try
            {
                int TID = xAOLSignalToBeAdded.TID;
                if (TID == 0)
                {
                    goto Rtn;
                }

                string sTID = TID.ToString();
                if (!m_dicSigTIDSignal.ContainsKey(TID))
                {
                    goto Rtn;
                }

                string sPhrase1;
                // Describes the signal already registered under this TID first, then the one being
                // added, so the message gives the earlier user first.
                s = PhraseForASigTag(m_dicSigTIDSignal[TID], out sPhrase1);
                if (s != "")
                {
                    goto Rtn;
                }

                string sPhrase2;
                s = PhraseForASigTag(xAOLSignalToBeAdded, out sPhrase2);
                if (s != "")
                {
                    goto Rtn;
                }


                // The tag name is looked up in m_dicTIDTagInEng by the TID's string form. If the
                // key is missing, the catch returns an error instead, so loading stops either way.
                s = string.Format(
                    AOLLocalization.Properties.Resources.TagIsUsedMoreThanOnceAnd,
                    m_dicTIDTagInEng[sTID].Name, sPhrase1, sPhrase2);
            }

            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }


        Rtn:;
            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }

        /// <summary>
        /// Builds text such as "for signal FEED in model CDU". The model part is added only when
        /// MID is positive, so system-wide signals get just "for signal FEED".
        /// </summary>
        private static string PhraseForASigTag(AOLSignal xAOLSignal, out string sPhrase)
        {

            string s = "";
            sPhrase = "";
            try
            {
                int MID = xAOLSignal.MID;
                sPhrase = "for signal " + xAOLSignal.Name;
                if (MID > 0)
                {
                    sPhrase += " in model " + m_dicMIDAPModel[MID].ModelName;
                }
            }

            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }


            if (s != "")
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s;
        }
        #endregion load signal to dictionary

        #region signal related function


        /// <summary>
        /// Returns true only when the signal resolves to a positive TID. A name found, in upper
        /// case, among the model-wise signal names is resolved through xModel. Any other name is
        /// looked up in m_dicPWSigNameTID, where a missing key throws and is caught. Errors are
        /// logged and give false.
        /// </summary>
        public static bool SigDefined(string sSigName, IEngModel xModel)
        {
            int iTID=0;
            bool bSigDefined = false;
            string s = "";
            try
            {
                if(AOLSystemHelper.m_dicModelWiseSigNameUDefTagName.ContainsKey(sSigName.ToUpper()))
                {
                    // Both lookups receive sSigName as given; only the containment test above uses
                    // the upper-cased name.
                    s = xModel.GetTIDBySigName(sSigName, out iTID);
                    if (s != "")
                    {
                        goto Rtn;
                    }                    
                }
                else
                {
                    iTID = m_dicPWSigNameTID[sSigName];
                }

                // A TID of 0 means the signal exists but has no tag, so it counts as not defined.
                bSigDefined = iTID > 0;
            }

            catch (Exception e)
            {
                s = e.Message + "\r\n" + e.StackTrace;
            }


        Rtn:;
            if (s.Length > 0)
            {
                s += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, s);
            }
            return bSigDefined;
        }
        #endregion signal related Information
    }
}
