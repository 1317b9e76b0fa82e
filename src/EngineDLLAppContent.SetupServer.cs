/*
 * Gates and paces optimization runs by polling plant signals through AOLSigIO: OnLineStatus reads
 * the On/Off, steady-state and status signals, and WaitSS loops on it every 10 seconds until the
 * run may start and the run-active flag for this computer is claimed. AOL_LineOut is a timed wait
 * that a wake-up signal can cut short. SetupServer builds the log and configuration paths and
 * reloads runtime configuration. The other routines handle pacing between puts, the write-suppress
 * mode, message flushing and snapshot saving. They share static state such as m_RWSup and the
 * engine log path AppContentBase.m_fnEngine, which SetupServer assigns and the others log to. Most
 * routines gather an error string, jump to Quit_here, append the routine name and log it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using WelviNor;
using AOLUtils;


namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Reads three signals in a fixed order and stops at the first failed read, with ostat -1,
        /// -2 or -3 naming which one failed. WDG_ON is not read from any signal: it is set to 1
        /// only on the success path. An exception is logged but leaves ostat at 0.
        /// </summary>
        public static void OnLineStatus(ref float rApoOnOff, ref float SSD_ON, ref float MSGCOD, ref float WDG_ON, out int ostat)
        {
            string strErr = "";
            int uStat=0;

            ostat = 0;
            try
            {
                // Mode 1 reads the signal into the ref argument; WaitSS uses mode 2 to publish a
                // value to a signal.
                AOLSigIO(1, null, "SigApoOnOff", ref rApoOnOff, out uStat);
                if (uStat != 0)
                {
                    ostat = -1;
                    strErr = AOLLocalization.Properties.Resources.ERRORGettingValueForRTEOnOffSignal;
                    goto Quit_here;
                }
                AOLSigIO(1, null, "SigSSDetect", ref SSD_ON, out uStat);
                if (uStat != 0)
                {
                    ostat = -2;
                    strErr = AOLLocalization.Properties.Resources.ERRORGettingValueForSteadyStateSignal;
                    goto Quit_here;
                }
                AOLSigIO(1, null, "SigApoStatus", ref MSGCOD, out uStat);
                if (uStat != 0)
                {
                    ostat = -3;
                    strErr = AOLLocalization.Properties.Resources.ERRORGettingValueForRTEStatusSignal;
                    goto Quit_here;
                }

                // Reached only when all three reads succeed; after a failure or exception WDG_ON
                // keeps the caller's value.
                WDG_ON = 1f;
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

        // Shared exit for both the goto jumps and the catch block; nothing is logged when no error
        // text was gathered.
        Quit_here:

            if (strErr.Length > 0)
            {
                // Adds the declaring type and method signature so each log entry can be traced to
                // the routine that produced it.
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strErr, true);
            }
        }


        /// <summary>
        /// Blocks until the RTO On/Off and steady-state signals both read exactly 1 and the EO
        /// run-active flag is claimed, polling every 10 seconds. ostat codes: -2 status read
        /// failed, -3 read-suppress read failed, -4 bad status code, -5 watchdog failure, -10
        /// watchdog kill request, -6 write-suppress read failed, -7 run-flag error. On success
        /// ostat is 0 and the run flag stays set for the caller.
        /// </summary>
        public static void WaitSS(IEngModel xModel, string sClientID, string sModelName, out int ostat)
        {
            string strErr = "";
            StatisticsUpdateFlagEnum  nUpdateFlag = AOLUtils.StatisticsUpdateFlagEnum.Normal;
            // Seven-slot statistics buffer passed by ref to every UpdateStatistics call in this
            // routine.
            float[] vector = { 0f, 0f, 0f, 0f, 0f, 0f, 0f };
            float fUS, fMSGCOD, fSSD_ON, fWDG_ON, fReadSup, fWaitSup, fWriteSup, fKillSignal;
            fUS = 0f; fMSGCOD = 0f; fSSD_ON = 0f; fWDG_ON = 0f; fReadSup = 0f; fWaitSup = 0f; fWriteSup = 0f; fKillSignal = 0f;

            int uStat;

            float fLastMsgCode;
            string msg;
            short iStatisticFlag;
            iStatisticFlag = 0;
            bool bOtherPlantIsRunning = false;
            int bIamRunningInMyOwnPlant = 0;
            ostat = 0;
            try
            {
                // Holds the last waiting reason published, so SigApoStatus is written and a log
                // line is added only when the reason changes, not on every pass.
                fLastMsgCode = -999f;
                nUpdateFlag = StatisticsUpdateFlagEnum.Normal;
                ostat = 0;
                // Reset to Read before polling. Inside the loop it can only be raised, to Write or
                // Both, never lowered.
                m_RWSup = (short)WriteSupressFlagEnum.Read;
                // In RTOWatch mode the routine returns at once with ostat 0 and no waiting.
                if (m_AOLRunType == (short)AOLDUtilM.AOLRunTypeEnum.AOLRunType.RTOWatch)
                {
                    goto Quit_here;
                }
                iStatisticFlag = 0;
                // Statistics are refreshed once before polling, then every 31 passes of the loop.
                UpdateStatistics(nUpdateFlag, xModel, ref vector, out uStat);
                for (; ; )
                {
                    OnLineStatus(ref fUS, ref fSSD_ON, ref fMSGCOD, ref fWDG_ON, out uStat);
                    if (uStat != 0)
                    {
                        ostat = -2;
                        strErr = AOLLocalization.Properties.Resources.ErrorGettingCurrentOptimizationSystemStatusValues;
                        goto Quit_here;
                    }
                    AOLSigIO(1, null, "SigReadSup", ref fReadSup, out uStat);
                    if (uStat != 0)
                    {
                        ostat = -3;
                        strErr = AOLLocalization.Properties.Resources.ERRORGettingValueForReadSuppressFlag;
                        goto Quit_here;
                    }
                    // Suppress the report status
                    if (fReadSup == 1f)
                    {
                        // With read suppression the status is overridden: negative codes become 0,
                        // and the watchdog and On/Off values are forced to 1. This means the -4
                        // and -5 exits cannot occur. Steady state is still taken from the signal.
                        if (fMSGCOD < 0f)
                        {
                            fMSGCOD = 0f;
                        }
                        fWDG_ON = 1f;
                        fUS = 1f;
                    }

                    // Only codes below -1 abort. For example, -2 gives ostat -4 with the code in
                    // the message, while -1 and 0 carry on.
                    if (fMSGCOD < -1f)
                    {
                        ostat = -4;
                        strErr = string.Format(AOLLocalization.Properties.Resources.SchedulerDetectedBadSystemStatus, fMSGCOD.ToString());
                        goto Quit_here;
                    }

                    // check if Watch Dog process RTEngine, uses a special onlinestatus signal.
                    if (fWDG_ON == 0f)
                    {
                        // Stays 0 when the kill signal is not defined or its read fails, which
                        // sends control to the -5 exit instead of -10.
                        fWaitSup = 0f;
                        bool x1 = SigDefined("SigWatchDogKill", null);
                        if (x1)
                        {
                            AOLSigIO(1, null, "SigWatchDogKill", ref fWaitSup, out uStat);
                        }
                        if (x1 && fWaitSup == 1f)
                        {
                            ostat = -10;
                            strErr = AOLLocalization.Properties.Resources.SchedulerDetectedWatchdogKillRequest;
                            goto Quit_here;
                        }
                        ostat = -5;
                        strErr = AOLLocalization.Properties.Resources.SchedulerDetectedWatchdogProcessFailure;
                        goto Quit_here;
                    }

                    // the OnOff signal is OFF
                    if (fUS != 1f)
                    {
                        // The On/Off test compares against exactly 1f, so any other value, such as
                        // 0.5, counts as off and publishes the OOS reason code.
                        fKillSignal = (float)AOLUtils.WaitRTOnOffReasonEnum.OOS;
                        if (fLastMsgCode != fKillSignal)
                        {
                            // Mode 2 writes fKillSignal to SigApoStatus so other processes can see
                            // why this run is waiting.
                            AOLSigIO(2, null, "SigApoStatus", ref fKillSignal, out uStat); // let other know
                            fLastMsgCode = fKillSignal;
                            msg = string.Format(AOLLocalization.Properties.Resources.WaitForSigApoOnOffSignalToBeOn, xModel.ModelName, fKillSignal.ToString());
                            MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, msg, true);
                        }
                    }
                    else if (fUS == 1f) // the RTO On/Off signal is ON
                    {
                        // the Steady State signal is OFF
                        if (fSSD_ON != 1f)
                        {
                            // Steady state is checked only when On/Off is on, so an off On/Off
                            // signal takes priority and only OOS is reported then.
                            fKillSignal = (float) AOLUtils.WaitRTOnOffReasonEnum.SSS;
                            if (fLastMsgCode != fKillSignal)
                            {
                                AOLSigIO(2, null, "SigApoStatus", ref fKillSignal, out uStat); // let other know
                                fLastMsgCode = fKillSignal;

                                msg = string.Format(AOLLocalization.Properties.Resources.WaitForSteadyState, xModel.ModelName, fKillSignal.ToString());
                                MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, msg, true);
                            }
                        }
                    }

                    // Re-read on every pass, so a write-suppress request made while waiting still
                    // takes effect.
                    AOLSigIO(1, null, "SigWriteSup", ref fWriteSup, out uStat);
                    if (uStat != 0)
                    {
                        ostat = -6;
                        strErr = AOLLocalization.Properties.Resources.ERRORGettingValueForWriteSuppressFlag;
                        goto Quit_here;
                    }
                    if (fWriteSup == 1f)
                    {
                        m_RWSup = (short)WriteSupressFlagEnum.Write;
                    }
                    // Checked after write suppression, so Both wins when both flags are 1.
                    if (fReadSup == 1f)
                    {
                        m_RWSup = (short)WriteSupressFlagEnum.Both;
                    }

                    // Reset to 2 each pass to mean the run flag was not taken this pass; it
                    // becomes 1 only after SetEORunActiveOnPC succeeds.
                    bIamRunningInMyOwnPlant = 2;
                    // the Steady State signal is ON, we have a good set of conditions so far ... 
                    if (fSSD_ON == 1f && fUS == 1f)
                    {
                        // When WaitOtherPlant is set, the run lock on this computer is shared with
                        // other plants. If another EO run holds it, the routine logs that and
                        // waits another pass without taking the lock.
                        if (xModel.WaitOtherPlant != 0)
                        {
                            // Returns empty text on success and reports through the out parameter
                            // whether another EO run holds the flag for this computer.
                            strErr = GetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, out bOtherPlantIsRunning);
                            if (strErr != "")
                            {
                                strErr = string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureClientTriedToRunFailedToDetermineWhetherAnotherEORunIsUndBBB, sClientID, sModelName) + strErr;
                                ostat = -7;
                                goto Quit_here;
                            }

                            // another EO run is in progress on this computer
                            if (bOtherPlantIsRunning)
                            {
                                // Logged on every 10-second pass while the other run holds the
                                // flag, without the change check used for waiting reasons.
                                MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                 string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureClientTriedToRunWaitForOtherAspenPlusEORunSToCompleteOnThBBB,
                                             sClientID, sModelName), true);
                            }
                            else
                            {
                                // Claims the run flag. On failure the flag is set back to 0 before
                                // returning -7, and the result of that reset is not checked.
                                strErr = SetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, 1);
                                if (strErr != "")
                                {
                                    strErr = string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureClientTriedToRunFailedToSetEORunActiveFlagForThisRunErr, sClientID, sModelName) + strErr;
                                    SetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, 0);
                                    ostat = -7;
                                    goto Quit_here;

                                }

                                bIamRunningInMyOwnPlant = 1;
                            }
                        }
                        else
                        {
                            // Without WaitOtherPlant the flag is set directly, without first
                            // checking whether another run holds it.
                            strErr = SetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, 1);
                            if (strErr != "")
                            {
                                strErr = string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureClientTriedToRunFailedToSetEORunActiveFlagForThisRunErr, sClientID, sModelName) + strErr;
                                SetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, 0);
                                ostat = -7;
                                goto Quit_here;
                            }

                            bIamRunningInMyOwnPlant = 1;
                        }
                    }

                    // Exit test. For example, both signals are 1 and WaitOtherPlant is 1, but
                    // another run holds the flag: bIamRunningInMyOwnPlant stays 2, so the loop
                    // sleeps and polls again.
                    if (fSSD_ON == 1f && fUS == 1f && (xModel.WaitOtherPlant == 0 || bIamRunningInMyOwnPlant == 1))
                    {
                        goto Quit_here;
                    }

                    double tSeconds = 0; 
                    // Sleeps 10 seconds; the second argument is in seconds, as AOL_LineOut passes
                    // minutes times 60.
                    AOLUtils.AOLTime.AOLTimer((short)AOLTimerActionEnum.charSLEEP, 10f, 0f, ref tSeconds, "", ref uStat, ref AppContentBase.m_DMaster);

                    // The counter must pass 30, so statistics refresh after 31 sleeps, about 310
                    // seconds of waiting.
                    iStatisticFlag++;
                    if (iStatisticFlag > 30)
                    {
                        UpdateStatistics(nUpdateFlag, xModel, ref vector, out uStat);
                        iStatisticFlag = 0; // force 
                    }
                }
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

        // The success exit also lands here, but with empty error text, so nothing is logged.
        Quit_here:

            if (strErr.Length > 0)
            {
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strErr, true);
            }
        }

        /// <summary>
        /// Waits the line-out time in 0.1-minute (6-second) steps. It ends early when SigApoWakeUp
        /// reads 1 or when measured wall time passes the limit. ostat is -8 if the timer fails.
        /// Unlike the other routines, an exception is rethrown as a new Exception carrying the
        /// routine name.
        /// </summary>
        public static void AOL_LineOut(IEngModel xModel, float fLineOutTimeInMinutes, out int ostat)
        {
            string strErr = "";
            int uStat;
            float fUniv = 0f;
            float[] vector = { 0, 0, 0, 0, 0, 0, 0 };

            ostat = 0;

            try
            {
                uStat = 0;

                // OADate counts days; multiplying by 60*24 gives minutes, the same unit as
                // fLineOutTimeInMinutes.
                double nTime12 = DateTime.Now.ToOADate() * 60 * 24;
                short iStatisticFlag;
                iStatisticFlag = 0;
                UpdateStatistics(AOLUtils.StatisticsUpdateFlagEnum.Normal, xModel, ref vector, out uStat);

                // Call AOLTimer every 6 seconds
                float fSleepTimeInMinutes = 0.1f;
  
                short iTimeCount;
                // For 3 minutes this gives 30 steps. The short cast truncates, so any time below
                // 0.1 minute gives 0, which is raised to 1 so at least one wake-up check and sleep
                // happen.
                iTimeCount = (short)(fLineOutTimeInMinutes / fSleepTimeInMinutes);
                
                if (iTimeCount <= 0)
                {
                    iTimeCount = 1;
                }
                for (int iax = 0; iax < iTimeCount; iax++)
                {
                    AOLSigIO(1, null, "SigApoWakeUp", ref fUniv, out uStat);
                    // The wake-up signal is written back to 0 so the next line-out is not ended at
                    // once by the same request.
                    if ((short)fUniv == 1)
                    {
                        fUniv = 0f;
                        AOLSigIO(2, null, "SigApoWakeUp", ref fUniv, out uStat);
                        goto Quit_here;
                    }

                    iStatisticFlag++;
                    // The flag must exceed 5, so statistics refresh every 6th step, about every 36
                    // seconds.
                    if (iStatisticFlag > 5) // for time 0.1 min, this is updated every 0.1*5 minute
                    {
                        UpdateStatistics(AOLUtils.StatisticsUpdateFlagEnum.Normal, xModel, ref vector, out uStat);
                        iStatisticFlag = 0; // force 
                    }

                    // Wall time also counts the signal I/O and statistics work, so the step count
                    // is only an upper bound on iterations.
                    if (DateTime.Now.ToOADate() * 60 * 24 - nTime12 > fLineOutTimeInMinutes)
                    {
                        goto Quit_here;
                    }

                    double nTime1 = 0; ;
                    // fSleepTimeInMinutes * 60 is 6 seconds per step.
                    AOLUtils.AOLTime.AOLTimer((short)AOLTimerActionEnum.charSLEEP, fSleepTimeInMinutes * 60f, 0f, ref nTime1, "", ref uStat, ref AppContentBase.m_DMaster);
                    if (uStat != 0)
                    {
                        ostat = -8;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ErrorSettingTimer, true);
                        goto Quit_here;
                    }
                }
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

        Quit_here:
            if (strErr.Length > 0)
            {

                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // Callers receive an exception rather than a log entry; ostat stays 0 on this
                // path.
                throw new Exception(strErr);
            }

        }

        /// <summary>
        /// Returns empty text on success, or error text that is also logged. The engine log path is
        /// assigned only after InitializeNextRelatedNames, so an error before that point is logged
        /// to whatever path m_fnEngine already held.
        /// </summary>
        public static string SetupServer()
        {
            string strErr = "";

            try
            {
                string sTopDir = AppContentBase.ProjectTopDir;


                // initialize variables used for configuration related filenames
                m_ConfigDataFilePathName = Path.Combine(sTopDir, FileNames.ConfigDataFileName);
                m_ConfigLogFilePathName = Path.Combine(sTopDir, FileNames.ConfigLogFileName);
                m_RunInfoDataFilePathName = Path.Combine(sTopDir, FileNames.RunInfoDataFileName);
                m_RunInfoLogFilePathName = Path.Combine(sTopDir, FileNames.RunInfoLogFileName);
                m_SSDRTConfigDataFilePathName = Path.Combine(sTopDir, FileNames.SSDRTConfigDataFileName);
                m_SSDRTConfigLogFilePathName = Path.Combine(sTopDir, FileNames.SSDRTConfigLogFileName);
                AppContentBase.m_EngRTConfigDataFilePathName = Path.Combine(sTopDir, FileNames.EngRTConfigDataFileName);
                AppContentBase.m_EngRTConfigLogFilePathName = Path.Combine(sTopDir, FileNames.EngRTConfigLogFileName);

                // A failure here stops setup before the log file paths are assigned.
                strErr = AppContentBase.InitializeNextRelatedNames(false);
                if (strErr != "")
                {
                    goto Quit_here;
                }

                m_fnEventLog = Path.Combine(sTopDir, "EventLog.log");
                // The event log and EngLstIO logs are each checked against the same
                // m_MaxLogFileSize.
                MessageUtils.CheckFileSize(m_fnEventLog, m_MaxLogFileSize);

                m_fnEngLstIOLog = Path.Combine( sTopDir, "EngLstIO.log");
                AppContentBase.m_fnEngine= Path.Combine(sTopDir, "EngineLog.log");


                // A failure here stops setup before the flags below are reset and before runtime
                // configuration is reloaded.
                strErr = FormulaUtils.LoadExcel();
                if (strErr != "")
                {
                    goto Quit_here;
                }
                m_HasArranged = false;
                m_bUpdateAPEOEngLog = false;
                m_SigTagsLoaded = false;

                m_StatisticsFileInUse = false;

                //check size of EngLstIO.log
                MessageUtils.CheckEngLstIOSize(m_fnEngLstIOLog, m_MaxLogFileSize);

                int ostat;
                // When ReloadRTCfg leaves m_GoToFlag at -1, OnFatalError receives its status.
                // Setup then continues and still returns empty text unless an exception occurred.
                ReloadRTCfg(out ostat);
                if (m_GoToFlag == -1)
                {
                    OnFatalError(null, ostat);
                }

                m_APServerType = 0;

                m_APServerVersion = 2000;
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
             }

        Quit_here:
            if (strErr.Length > 0)
            {

                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strErr, true);
            }

            return strErr;
        }

        /// <summary>
        /// Makes sure at least 1.27315E-05 days (about 1.1 seconds) have passed since dTimeLastPut,
        /// an OADate value. For example, a put 0.4 seconds ago leads to a sleep of about 700 ms. A
        /// put more than 1.1 seconds ago leads to no sleep.
        /// </summary>
        public static void EnsureEnoughElapsedTime(double dTimeLastPut)
        {
            string strErr = "";
            int iTime;
            double dTimeToWait;
            double cnt = 1.27315E-05;
            try
            {

                dTimeToWait = dTimeLastPut + cnt - DateTime.Now.ToOADate();
                if (dTimeToWait > 0.0)
                {
                    // Converts the remaining days to milliseconds: days × 24 hours × 3,600,000 ms.
                    iTime = (int)(dTimeToWait * 24.0 * 3600000.0);
                    if (iTime > 0)
                    {
                        Thread.Sleep(iTime);
                    }
                }
                

            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

            // After an exception a fixed 1100 ms sleep replaces the computed wait; the error text
            // is not logged.
            if (strErr.Length > 0)
            {
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                Thread.Sleep(1100);
            }

        }


        public static void GetWriteSuppressFlag()
        {
            string strErr = "";

            try
            {
                // Runs only when m_MID_ForRTOWatch is 0; otherwise m_RWSup is left unchanged.
                if (m_MID_ForRTOWatch == 0) // this routine is not used by RTOEngine itself.
                {
                    float fGetValue = 0f;
                    string sTemp;
                    int iok;
                    AOLSigIO(1, null, "SigWriteSup", ref fGetValue, out iok);
                    // A failed read is reported to the engine log and client panels, but fGetValue
                    // stays 0, so Read mode is set.
                    if (iok != 0)
                    {
                        sTemp = AOLLocalization.Properties.Resources.ERRORGettingValueForWriteSuppressFlag;
                        MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, sTemp, true);
                        MessageToClientPanels(sTemp);
                    }

                    // Unlike WaitSS, this routine chooses only between Write and Read and never
                    // sets Both.
                    if (fGetValue == 1.0F)
                    {
                        m_RWSup = (short)WriteSupressFlagEnum.Write;
                    }
                    else
                    {
                        m_RWSup = (short)WriteSupressFlagEnum.Read;
                    }

                }
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (strErr != "")
            {
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // Failures while reporting the error are ignored, so the routine itself never
                // throws.
                try
                {
                    MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, strErr, true);
                    MessageToClientPanels(strErr);
                }
                catch
                {
                }

            }
        }




        /// <summary>
        /// Error text and messages are logged and sent to client panels only when the message level
        /// is 3. At any level a normal return clears sErrIn, while lstMessage is only read and
        /// keeps its contents.
        /// </summary>
        public static void LogAndClearErrorAndMessages(ref string sErrIn, List<string> lstMessage)
        {
            string strErr = "";
            try
            {
                if (AppContentBase.m_MessageLevel == 3)
                {
                    if (!string.IsNullOrWhiteSpace(sErrIn))
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrIn, true);
                        MessageToClientPanels(sErrIn);
                        sErrIn = "";
                    }
                    if (lstMessage != null && lstMessage.Count > 0)
                    {
                        // All messages are joined with CRLF into one log entry and one panel
                        // message.
                        string sTemp = string.Join("\r\n", lstMessage );
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sTemp, true);
                        MessageToClientPanels(sTemp);

                    }
                }
                sErrIn = ""; // We can always clear it. It is no harm.
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (strErr != "")
            {
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// The snapshot takes its name from the file name without extension, so "run1.asnp" becomes
        /// "run1". Any existing snapshot with that name is deleted first. A new snapshot is then
        /// taken in the model's results and passed to ExportSnapshotToASNPAndThenDeleteIt. Returns
        /// empty text on success, or the error text with the routine name appended.
        /// </summary>
        public static string SaveASnapshot(IEngModel xModel, string sName)
        {
            string strErr = "";
            dynamic oprofdocs = null;

            try
            {
                string snName = Path.GetFileNameWithoutExtension(sName);
                strErr = DeleteSnapshotByNameIfExists(xModel, snName);
                if (strErr != "" ) { goto Quit_here; }

                // Results is reached through a dynamic reference, so TakeSnapshot is bound at run
                // time; a missing member shows up as an exception caught below.
                oprofdocs = ((IAspenModelerDocument)xModel.AMObj.Simulation).Results;
                oprofdocs.TakeSnapshot(snName);
                strErr = ExportSnapshotToASNPAndThenDeleteIt(xModel, snName);
            }
            catch (Exception exc)
            {
                strErr = exc.Message + "\r\n" + exc.StackTrace;
            }

        Quit_here:
            if (strErr != "")
            {
                strErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return strErr;
        }
    }


}
