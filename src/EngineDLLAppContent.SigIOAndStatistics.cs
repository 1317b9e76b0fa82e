/*
 * Moves single process signals between an engine model and the DCS, and keeps per-model counts of
 * solutions written and implemented. AOLSigIO resolves a signal name to a TID and finds the signal
 * and tag for it. On a read it refreshes the signal read list and returns the tag's cached value.
 * On a write it stores the value in the tag and pushes it through the CIMIO write list or the
 * ProcessData backup. UpdateStatistics loads a binary stats file per model, rolls the monthly
 * totals, records timestamps in a 3000-entry ring, counts the entries from the past day, and
 * publishes the counts through AOLSigIO writes and ResAry. Both methods report failures by logging
 * a message that ends with the routine name and setting ostat to a nonzero code.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Reflection;          //added for MethodInfo and MethodBase and BindingFlags
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Microsoft.VisualBasic;

using AspenTech.AO.DUtils;
using SimulatorUtils;
using AOLUtils;
using AOLServiceDLL;
using AspenTech.AspenCxs;
using APSERVERDLLLib;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Guards only the test-and-set of m_StatisticsFileInUse; the stats file itself is
        /// protected by that flag, which is cleared at the end of UpdateStatistics.
        /// </summary>
        private static readonly object m_StatisticsFileLock = new object();

        /// <summary>
        /// iAct 1 reads the tag value into rVal, iAct 2 writes rVal out, and any other value sets
        /// ostat to -8. ostat stays 0 on success, is -3 for a bad-quality read, ±2 or ±7 for list
        /// errors, and -622 whenever an error message was built.
        /// </summary>
        public static void AOLSigIO(short iAct, IEngModel xModel, string sSigName, ref float rVal, out int ostat)
        {
            int TID = 0;
            string sRetStat = "";
            int iOstat2 = 0;
            short iStepID = 0;
            AOLSignal pSig;
            string TIDKey;
            TagInEng xTag;
            short iFlag;
            short iPIHoldFlag;
            string sMsg;
            AspenTech.AO.DUtils.GetAValueDelegate GetAValueDelegate;
            ostat = 0;
            iStepID = 0;

            try
            {
                iOstat2 = 0;
                // iStepID records how far the method got and is appended as EI= to the error text,
                // so a caught exception can be placed between lookups.
                iStepID = 10;

                // The membership test uses the upper-cased name, so names in that dictionary are
                // matched regardless of case; all other names go through m_dicPWSigNameTID with
                // the name exactly as given.
                if (AOLSystemHelper.m_dicModelWiseSigNameUDefTagName.ContainsKey(sSigName.ToUpper()))
                {
                    sRetStat = xModel.GetTIDBySigName(sSigName, out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }
                }
                else
                {
                    TID = m_dicPWSigNameTID[sSigName];
                }
                // m_dicTIDTagInEng is keyed by the TID as a string, while m_dicSigTIDSignal uses
                // the integer TID.
                TIDKey = TID.ToString();

                iStepID = 20;
                pSig = (AOLSignal)m_dicSigTIDSignal[TID];
                iStepID = 30;
                xTag = (TagInEng)m_dicTIDTagInEng[TIDKey];

                iStepID = 40;

                iFlag = 0;
                // iPIHoldFlag is set on the TID while the CIMIO write list runs, and iFlag (0) is
                // written back once the write finishes.
                iPIHoldFlag = 1;
                iStepID = 50;
                if (iAct == 1) // Read from DCS.
                {
                    // DcsFlag 2 or 3 marks a signal that is read from the DCS, and 1 or 3 one that
                    // is written, so a flag of 3 takes part in both directions.
                    if (pSig.DcsFlag == 3 || pSig.DcsFlag == 2)
                    {
                        // Execute only if DCS is ON
                        if (m_SigOnline == 0)
                        {
                            // Resolves the signal read list before the value is taken from the
                            // tag. When m_SigOnline is not 0, or the signal is not a read signal,
                            // the tag's current cached value is returned unchanged.
                            sRetStat = GetCIMIOList(5, m_SIGRD_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOSIGRD, AOLLocalization.Properties.Resources.ErrorGettingSignalReadListReturnedCode, AOLLocalization.Properties.Resources.NonfatalErrorGettingSignalReadListReturnedCode, AOLLocalization.Properties.Resources.ThereWasErrorResolvingSignalReadList, m_SIGRD_RL_Failed, out iOstat2);
                            if (sRetStat != "" || iOstat2 != 0)
                            {
                                if (iOstat2 != 0)
                                {
                                    // Reduces the code to its sign times 2, so -5 gives -2 and 5
                                    // gives 2. The division only runs when iOstat2 is nonzero. If
                                    // sRetStat is also set, PublicExit replaces this value with
                                    // -622.
                                    ostat = 2 * (Math.Abs(iOstat2) / iOstat2);
                                }
                                sMsg = string.Format(AOLLocalization.Properties.Resources.ErrorReadingSignalInputListReturnedCode, iOstat2.ToString());
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg, true);
                                if(m_MessageLevel >= 3)
                                {
                                    MessageToClientPanels(sMsg);
                                }             
                                goto PublicExit;
                            }
                        }
                    }

                    // The value is taken from value object "0" and cast to float, so the stored
                    // Value must box a float for the cast to succeed.
                    rVal = (float)xTag.ValueObjects["0"].Value;
                    // A nonzero status still returns the value in rVal, but ostat -3 tells the
                    // caller that the value is questionable.
                    if (xTag.ValueObjects["0"].Status != 0)
                    {
                        ostat = -3;    // Indicate the return value is questionable
                        sMsg = " " + string.Format(AOLLocalization.Properties.Resources.BadQualityFlagFor, sSigName);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg, true);
                        MessageToClientPanels(sMsg);

                    }
                }
                else if (iAct == 2) // Write to DCS
                {
                    // The tag is updated with good status before any DCS check, so the engine copy
                    // changes even when nothing is sent out.
                    xTag.ValueObjects["0"].Value = rVal;
                    xTag.ValueObjects["0"].Status = 0;

                    if (pSig.DcsFlag == 3 || pSig.DcsFlag == 1)  // Execute only if DCS is ON
                    {
                        if (m_SigOnline == 0)
                        {
                            // With writeback suppressed the value stays only in the tag, and the
                            // message is shown only when the message level is 3 or more.
                            if (WritebackSuppressed(xModel))
                            {
                                if (m_MessageLevel >= 3)
                                {
                                    sMsg = string.Format(AOLLocalization.Properties.Resources.WriteSuppressIsEnabledTagValueForSignalIsNotSentBackToHistorian, xTag.Name, sSigName);
                                    MessageUtils.LogMessageToSSDLog(m_fnEngine, sMsg, true);
                                    MessageToClientPanels(sMsg);
                                }
                            }
                            else
                            {
                                // The CIMIO path is used only while the signal write list
                                // resolved. Otherwise the else branch goes straight to ProcessData
                                // or fails.
                                if (m_SIGWR_RL_Failed == false)
                                {
                                    // Each flag change is made under the Lstio monitor and
                                    // followed by Monitor.Pulse in finally, so a thread waiting on
                                    // monitorSyncObject is woken even if apo_lstwfl throws.
                                    lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(TID, iPIHoldFlag); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }
                                    GetAValueDelegate = GetAValue;
                                    // GetAValue is passed as the callback through which the list
                                    // I/O obtains values. A nonzero iOstat2 is the failure signal
                                    // tested below.
                                    Lstio.apo_lstio(6, 6, TID, GetAValueDelegate, ref iOstat2);
                                    if (iOstat2 != 0)
                                    {
                                        // On a CIMIO failure with an active ProcessData backup,
                                        // iOstat2 is cleared and the value is written through
                                        // PDUtils, so the call can still succeed with ostat 0.
                                        if (m_SIGWR_PDBackupStatus == PDBackupStatusEnum.Active)
                                        {
                                            sMsg = string.Format(AOLLocalization.Properties.Resources.ErrorPuttingSignalWriteListViaCIMIOReturnedCodeWillTryToUseProcessData, iOstat2.ToString());
                                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg, true);
                                            if(m_MessageLevel >= 3)
                                            {
                                                MessageToClientPanels(sMsg);
                                            }
                                            iOstat2 = 0;
                                            sRetStat = PDUtils.WriteCurrentValue(xTag.DataSource, xTag.Name, (TagDataType)xTag.ValueDataType, xTag.Value, xTag.CharVal);
                                            if(sRetStat != "")
                                            {
                                                goto PublicExit;
                                            }
                                        }
                                        else
                                        {
                                            // Without a backup, ostat becomes ±7 by the sign of
                                            // iOstat2. For example, -3 gives -7. sRetStat stays
                                            // empty, so -7 survives PublicExit.
                                            ostat = 7 * (Math.Abs(iOstat2) / iOstat2);
                                            sMsg = string.Format(AOLLocalization.Properties.Resources.ErrorPuttingSignalWriteListViaCIMIOReturnedCodeProcessDataBackupIsNotAvailable, iOstat2.ToString());
                                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg, true);
                                            MessageToClientPanels(sMsg);
                                            goto PublicExit;
                                        }
                                    }
                                }
                                else
                                {
                                    // When the write list failed to resolve, ProcessData becomes
                                    // the only route. Without it, the error text below turns ostat
                                    // into -622.
                                    if (m_SIGWR_PDBackupStatus == PDBackupStatusEnum.Active)
                                    {
                                        sRetStat = PDUtils.WriteCurrentValue(xTag.DataSource, xTag.Name, (TagDataType)xTag.ValueDataType, xTag.Value, xTag.CharVal);
                                        if(sRetStat != "")
                                        {
                                            goto PublicExit;
                                        }
                                        sMsg = "SIGWR " + AOLLocalization.Properties.Resources.ListFailedToResolveViaCIMIOProcessDataIsUsed;
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg, true);
                                        if(m_MessageLevel >= 3)
                                        {
                                            MessageToClientPanels(sMsg);
                                        }
                                    }
                                    else
                                    {
                                        sRetStat = "SIGWR " + AOLLocalization.Properties.Resources.ListFailedToResolveViaCIMIOAndProcessDataCannotBeUsedAsBackup;
                                        goto PublicExit;
                                    }
                                }
                            }

                        }
                    }

                    // Reached after every write path that did not exit early, including suppressed
                    // or offline writes. It resets the TID flag to 0 and then marks the tag for
                    // write-out through SetWriteOutFlag.
                    lock (Lstio.monitorSyncObject) { try { Lstio.apo_lstwfl(TID, iFlag); } finally { Monitor.Pulse(Lstio.monitorSyncObject); } }
                    sRetStat = SetWriteOutFlag(m_SIGWR_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOSIGWR, xTag.DataSource, xTag.Name, xTag.UseDSForOnline, false);
                    if(sRetStat != "")
                    {
                        goto PublicExit;
                    }
                }
                else
                {
                    // An unknown action is logged, but sRetStat stays empty, so ostat -8 reaches
                    // the caller unchanged.
                    ostat = -8;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + string.Format(AOLLocalization.Properties.Resources.InvalidReadWriteFlag, iAct.ToString(), sSigName));
                }

            }
            catch (Exception e)
            {
                // A caught exception is turned into message text so that PublicExit reports it
                // like any other error, together with the iStepID reached.
                sRetStat = e.Message + "\r\n" + e.StackTrace;
            }

        // Every goto and normal completion lands here. Only a nonempty sRetStat adds the routine
        // name, step and signal name, and then logs the text to both the engine log and the client
        // panels.
        PublicExit:
            if (sRetStat.Length > 0)
            {
                sRetStat = sRetStat + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                sRetStat = sRetStat + " EI=" + iStepID.ToString();
                sRetStat = sRetStat + "  " + string.Format(AOLLocalization.Properties.Resources.SignalNameEquals, sSigName);
                // This overrides any ±2 or ±7 code set earlier, so callers see -622 whenever error
                // text exists.
                ostat = -622;
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sRetStat, true);
                MessageToClientPanels(sRetStat);
            }
        }

        /// <summary>
        /// ResAry receives the written counts in slots 1 to 3 and the implemented counts in slots 4
        /// to 6. With the all flag it must therefore hold at least 7 elements, and slot 0 is never
        /// touched.
        /// </summary>
        public static void UpdateStatistics(StatisticsUpdateFlagEnum iFlag, IEngModel xModel, ref float[] ResAry, out int ostat)
        {
            int TID = 0;
            string sRetStat = "";
            short solAbsMonth, nowAbsMonth;
            int LogCount, i, CurMonPer, LastMonPer;
            DateTime dtNow;
            double nowR8, day_before_R8;
            float f_count, f_curMon, f_lastMon;
            int index;
            bool bChanged;
            double solFStampR8 = 0;
            int ostat2 = 0;
            AllSolutionStatistics sts;
            Stream fs = null;

            ostat = 0;

            try
            {
                //iFlag = 1 to refresh both counters
                //iFlag = 2 to bump solutions written
                //iFlag = 3 to bump solutions implemented
                //test if in range
                if (iFlag < StatisticsUpdateFlagEnum.all || iFlag > StatisticsUpdateFlagEnum.onlySolutionImplemented)
                {
                    // The invalid flag value is also kept in ostat2. The jump to PublicExit
                    // happens before the stats file is opened.
                    ostat = -1;
                    ostat2 = (short)(iFlag);
                    MessageUtils.CheckEngineLogSize(m_fnEngine, m_MaxLogFileSize, m_bOneRTOModelOnly, m_bUpdateAPEOEngLog);
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.InvalidRequestFlag);
                    goto PublicExit;
                }

                // All timestamps are OLE Automation dates, where the whole number counts days.
                // Subtracting 1 therefore gives the point exactly 24 hours before now.
                dtNow = DateTime.Now;
                nowR8 = dtNow.ToOADate();
                // Months are counted continuously so that a year boundary still differs by 1. For
                // example, month 12 of year Y is 12+12Y, and month 1 of year Y+1 is 13+12Y.
                nowAbsMonth = (short)(dtNow.Month + dtNow.Year * 12);
                solFStampR8 = nowR8;
                day_before_R8 = nowR8 - 1;

                // -- now read record
                lock (m_StatisticsFileLock)
                {
                    // One caller waits here, polling every 500 ms while holding the lock, so
                    // further callers queue on the lock itself until the flag is cleared at
                    // PublicExit.
                    while (m_StatisticsFileInUse == true)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    m_StatisticsFileInUse = true;
                }
                string strfile = System.IO.Path.GetFileNameWithoutExtension(xModel.ModelName);
                string xfile;
                // Each model gets its own file, stats_<model name without extension>.dat, in the
                // project top folder.
                xfile = System.IO.Path.Combine(AppContentBase.ProjectTopDir, "stats_" + strfile + ".dat");
                // A missing file is created with fresh statistics and then read back through the
                // same path as an existing file.
                if (System.IO.File.Exists(xfile) == false)
                {
                    sts = new AllSolutionStatistics(dtNow);

                    fs = File.Create(xfile);
                    BinaryFormatter formatter1 = new BinaryFormatter();
                    formatter1.Serialize(fs, sts);
                    fs.Close();
                    fs = null;
                }

                fs = File.OpenRead(xfile);
                BinaryFormatter bf = new BinaryFormatter();
                sts = (AllSolutionStatistics)bf.Deserialize(fs);
                fs.Close();
                fs = null;

                SolutionStatistics sol;
                // -- first do written count
                if (iFlag == StatisticsUpdateFlagEnum.all || iFlag == StatisticsUpdateFlagEnum.onlySolutionWritten)
                {
                    bChanged = false;
                    sol = sts.SolutionWritten;

                    CurMonPer = sol.CurrentMonthTotal;
                    solAbsMonth = (short)sol.CurrentMonthAbsoluteMonth;
                    LastMonPer = sol.LastMonthTotal;
                    LogCount = sol.PositionOfLastSolution;

                    // On a new month, the current total moves to last month only if exactly one
                    // month passed. For example, stored 100 and now 101 gives last = current. Now
                    // 103 sets last to 0. Either way current restarts at 0.
                    if (nowAbsMonth != solAbsMonth)
                    {
                        bChanged = true;
                        if (nowAbsMonth - solAbsMonth == 1)
                        {
                            LastMonPer = CurMonPer;
                        }
                        else
                        {
                            LastMonPer = 0;
                        }
                        CurMonPer = 0;
                        solAbsMonth = nowAbsMonth;
                    }

                    // The all flag only recomputes and publishes the counters. Flags 2 and 3 add
                    // one solution and log its timestamp.
                    if (iFlag != StatisticsUpdateFlagEnum.all)
                    {
                        bChanged = true;
                        CurMonPer = CurMonPer + 1;
                        LogCount = LogCount + 1;
                        // PositionOfLastSolution is the slot of the newest entry in a 3000-entry
                        // ring, so after slot 2999 the next solution goes to slot 0 and overwrites
                        // the oldest entry.
                        if (LogCount >= 3000)
                        {        //wrap around
                            LogCount = 0;
                        }
                        sol.m_arrTimeStamp[LogCount] = solFStampR8;
                    }

                    // Fields are written back only when something changed. The record in sts is
                    // saved to disk only at the end of the method.
                    if (bChanged == true)
                    {
                        sol.CurrentMonthTotal = CurMonPer;
                        sol.CurrentMonthAbsoluteMonth = solAbsMonth;
                        sol.LastMonthTotal = LastMonPer;
                        sol.PositionOfLastSolution = LogCount;
                    }
                    if (ostat2 != 0)
                    {
                        ostat = -6;
                        MessageUtils.CheckEngineLogSize(m_fnEngine, m_MaxLogFileSize, m_bOneRTOModelOnly, m_bUpdateAPEOEngLog);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorReadingRecordFromStatsFile);
                        goto PublicExit;
                    }

                    /*---first tally the last 24 hrs for solutions written--*/
                    index = 0;
                    // The count starts at the newest slot and walks backward. This is only correct
                    // because every entry is written as "now", so the ring stays in time order.
                    i = LogCount;
                    if (i < 0)     /*negative index causes crash*/
                    {
                        i = 0;
                    }
                    // The loop counts consecutive entries no older than one day and stops at the
                    // first older or never-set entry. For example, with newest slot 5 and slots 5,
                    // 4 and 3 recent but 2 old, index becomes 3. Walking below 0 wraps to 2999,
                    // and at most 3000 entries are counted.
                    for (LogCount = 0; LogCount < 3000; ++LogCount)
                    {
                        if (sol.m_arrTimeStamp[i] >= day_before_R8)
                        {
                            i = i - 1;
                            if (i < 0)
                            {
                                i = (3000 - 1);
                            }
                            index = index + 1;
                        }
                        else
                        {
                            break;
                        }
                    }

                    /*index contains # of solutions within the last 24 hours*/
                    f_count = index;
                    f_curMon = CurMonPer;
                    f_lastMon = LastMonPer;

                    // Each output signal is optional. A lookup error aborts the method, but a TID
                    // of 0 or less simply skips that write.
                    sRetStat = xModel.GetTIDBySigName("SigSolLast24", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }

                    if (TID > 0)
                    {
                        // Each AOLSigIO call overwrites ostat2 and reports its own errors, so a
                        // failed signal write does not stop the remaining writes or the save.
                        AOLSigIO(2, xModel, "SigSolLast24", ref f_count, out ostat2);
                    }

                    sRetStat = xModel.GetTIDBySigName("SigSolCurMon", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }
                    if (TID > 0)
                    {
                        AOLSigIO(2, xModel, "SigSolCurMon", ref f_curMon, out ostat2);
                    }

                    sRetStat = xModel.GetTIDBySigName("SigSolLastMon", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }
                    if (TID > 0)
                    {
                        AOLSigIO(2, xModel, "SigSolLastMon", ref f_lastMon, out ostat2);
                    }
                    // ResAry is filled even when some of the signals above were skipped.
                    ResAry[1] = f_count;
                    ResAry[2] = f_curMon;
                    ResAry[3] = f_lastMon;
                }

                // The implemented record goes through the same rollover, ring and 24-hour count as
                // the written record, but writes to the Impl signals and to ResAry slots 4 to 6.
                if (iFlag == StatisticsUpdateFlagEnum.all || iFlag == StatisticsUpdateFlagEnum.onlySolutionImplemented)
                {
                    bChanged = false;
                    // Cleared so that an ostat2 left by the signal writes of the written branch
                    // does not trip the check below.
                    ostat2 = 0;
                    sol = sts.SolutionImplemented;

                    CurMonPer = sol.CurrentMonthTotal;
                    solAbsMonth = (short)sol.CurrentMonthAbsoluteMonth;
                    LastMonPer = sol.LastMonthTotal;
                    LogCount = sol.PositionOfLastSolution;

                    if (nowAbsMonth != solAbsMonth)
                    {
                        bChanged = true;
                        if (nowAbsMonth - solAbsMonth == 1)
                        {
                            LastMonPer = CurMonPer;
                        }
                        else
                        {
                            LastMonPer = 0;
                        }
                        CurMonPer = 0;
                        solAbsMonth = nowAbsMonth;
                    }

                    if (iFlag != StatisticsUpdateFlagEnum.all)
                    {
                        bChanged = true;
                        CurMonPer = CurMonPer + 1;
                        LogCount = LogCount + 1;
                        if (LogCount >= 3000)
                        {        //wrap around
                            LogCount = 0;
                        }
                        sol.m_arrTimeStamp[LogCount] = solFStampR8;
                    }

                    if (bChanged == true)
                    {
                        sol.CurrentMonthTotal = CurMonPer;
                        sol.CurrentMonthAbsoluteMonth = solAbsMonth;
                        sol.LastMonthTotal = LastMonPer;
                        sol.PositionOfLastSolution = LogCount;
                    }

                     if (ostat2 != 0)
                    {
                        ostat = -6;
                        MessageUtils.CheckEngineLogSize(m_fnEngine, m_MaxLogFileSize, m_bOneRTOModelOnly, m_bUpdateAPEOEngLog);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorReadingRecordFromStatsFile);
                        goto PublicExit;
                    }

                    /*---first tally the last 24 hrs for solutions implemented--*/
                    index = 0;
                    // Same backward walk as for written solutions, starting at the newest
                    // implemented slot.
                    i = LogCount;
                    if (i < 0)     /*negative index causes crash*/
                    {
                        i = 0;
                    }
                    for (LogCount = 0; LogCount < 3000; ++LogCount)
                    {
                        if (sol.m_arrTimeStamp[i] >= day_before_R8)
                        {
                            i = i - 1;
                            if (i < 0)
                            {
                                i = (3000 - 1);
                            }
                            index = index + 1;
                        }
                        else
                        {
                            break;
                        }
                    }

                    /* index contains # of solutions within the last 24 hours*/
                    f_count = index;
                    f_curMon = CurMonPer;
                    f_lastMon = LastMonPer;

                    // Missing Impl signals are skipped in the same way as the Sol signals above.
                    sRetStat = xModel.GetTIDBySigName("SigImplLast24", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }

                    if (TID > 0)
                    {
                        AOLSigIO(2, xModel, "SigImplLast24", ref f_count, out ostat2);
                    }

                    sRetStat = xModel.GetTIDBySigName("SigImplCurMon", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }

                    if (TID > 0)
                    {
                        AOLSigIO(2, xModel, "SigImplCurMon", ref f_curMon, out ostat2);
                    }

                    sRetStat = xModel.GetTIDBySigName("SigImplLastMon", out TID);
                    if (sRetStat != "")
                    {
                        goto PublicExit;
                    }

                    if (TID > 0)
                    {
                        AOLSigIO(2, xModel, "SigImplLastMon", ref f_lastMon, out ostat2);
                    }
                    // Slots 4 to 6 mirror slots 1 to 3, for implemented rather than written
                    // solutions.
                    ResAry[4] = f_count;
                    ResAry[5] = f_curMon;
                    ResAry[6] = f_lastMon;
                }

                // The file is replaced by deleting it and serializing the whole updated object
                // again. Both records are saved, even if only one was changed.
                if (System.IO.File.Exists(xfile) == true)
                {
                    System.IO.File.Delete(xfile);
                    fs = File.Create(xfile);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fs, sts);
                    fs.Close();
                    fs = null;
                }
            }
            catch (Exception e)
            {
                sRetStat = e.Message + "\r\n" + e.StackTrace;
            }

        // Clears the busy flag on every exit, including the exception path, so the next waiting
        // caller can open the stats file.
        PublicExit:
            m_StatisticsFileInUse = false;

            // -- make sure to close any open files
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }

            // Here ostat is not changed. A method that failed only with an exception or a signal
            // lookup error can still return ostat 0, with the error visible only in the logs.
            if (sRetStat.Length > 0)
            {
                sRetStat = sRetStat + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sRetStat, true);
                MessageToClientPanels(sRetStat);
            }
        }//end of function
   }
}
