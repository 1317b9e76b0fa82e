/*
 * Controls the engine's lifecycle through static state guarded by a lock on the EngineManager
 * type. HasLic checks out a licence and marks the engine loaded, and LoadEngine prepares the
 * working folder and the server. StartEngine then launches two background threads that loop while
 * m_EngineTimerEnabled is true: EngineCycleA validates the licence, refreshes data and counts down
 * model watchdog tags, and EngineCycleB picks and runs scheduled models under ModelRunLock.
 * StopEngine clears the flag and aborts both threads; UnLoadEngine also returns licences,
 * terminates the models and, through UnLoadEngineB, releases collections, Excel and database
 * connections. The string-returning methods report failure as returned text rather than by
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AOLUtils;
using AOLServiceDLL;
using Microsoft.VisualBasic;

namespace AOLEngineDLL
{
    public class EngineManager
    {
        /// <summary>
        /// Set to true only by the HasLic getter after a successful licence checkout; StartEngine
        /// does nothing until it is true.
        /// </summary>
        private static bool m_EngineLoaded = false;
        /// <summary>
        /// True from a successful StartEngine until StopEngine or UnLoadEngine stops the cycles;
        /// written under the type lock.
        /// </summary>
        private static bool m_EngineRunning = false;
        private static Thread m_EngineCycleAThread = null;
        private static Thread m_EngineCycleBThread = null;
        /// <summary>
        /// Loop condition of both cycle threads; clearing it lets each thread leave its loop at its
        /// next check.
        /// </summary>
        private static bool m_EngineTimerEnabled = false;

        /// <summary>
        /// Fixed pause between passes of EngineCycleA.
        /// </summary>
        private static int m_EngineCycleInterval_A = 2000;         // milli seconds
        /// <summary>
        /// Pause between passes of EngineCycleB; StartEngine overwrites it from
        /// m_DMaster.EngineCycleInterval on every start.
        /// </summary>
        public static int m_EngineCycleInterval_B = 2000;          // milli seconds

        /// <summary>
        /// Retry time of a failed scheduled task, as a fraction of the current day; written only by
        /// EngineCycleB.
        /// </summary>
        private static double NewRunAt;

        /// <summary>
        /// Must be assigned through ExeAgent before UnLoadEngineB runs, because that method calls
        /// EndExe on it.
        /// </summary>
        private static IAOLExeAgent m_EngineExeAgent;
        public static IAOLExeAgent ExeAgent
        {
            set
            {
                m_EngineExeAgent = value;
            }
        }


        public static bool EngineLoaded
        {
            get
            {
                // Uses the same type lock that LoadEngine, UnLoadEngine, StartEngine and
                // StopEngine hold, so a read waits until any of those has finished its locked
                // section.
                lock (typeof(AOLEngineDLL.EngineManager))
                {
                    return m_EngineLoaded;
                }
            }
        }

        public static bool EngineRunning
        {
            get
            {
                lock (typeof(AOLEngineDLL.EngineManager))
                {
                    return m_EngineRunning;
                }
            }
        }

        public static string LoadEngine(string sProjectNameModified)
        {
            string retStr = "";
            // Progress marker added to the error text as "EI = n" to show how far loading got. For
            // example, EI = 45 points at SetupServer, and EI = 50 at UpdateData.
            int ei = 0;

            try
            {
                lock (typeof(AOLEngineDLL.EngineManager))
                {
                    ei = 0;

                    retStr = "";

                    // Cleared on every load to mark that no configuration scan has happened since
                    // this load.
                    EngineDLLAppContent.m_HaveScannedConfigDBAfterEngineLoad = false;
                    
                    ei = 10;
                    retStr = AppUtils.CheckWorkDir(AppContentBase.AOLSysWorkDir);
                    ei = 20;
                    if (retStr != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, retStr, true);
                        // Now I still load engine even though working directory cannot be created
                        // because it may have existed already and this check is too stringent.
                        retStr = "";
                    }

                    ei = 30;
                    // Example: project "P1" gives AOLSysWorkDir\P1\Eng.
                    EngineDLLAppContent.AOLSysWorkDirTop = Path.Combine(AppContentBase.AOLSysWorkDir, sProjectNameModified, "Eng");
                    ei = 40;

                    // Need to enable this so that model terminate all its processes at the end of run
                    EngineDLLAppContent.DeleteAllModelProcesses("");
                    ei = 45;

                    // From version 38, we have got rid of projects loaded from DB
                    // and there will be nothing in the DB except allowed users
                    retStr = EngineDLLAppContent.SetupServer();
                    // UpdateData runs only when SetupServer reported no error; otherwise
                    // SetupServer's error text becomes the return value.
                    if (retStr == "")
                    {
                        ei = 50;
                        EngineDLLAppContent.UpdateData ();
                        ei = 60;
                    }
                }
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI = " + ei.ToString();

                try
                {
                    // The failure is also appended to the engine executable's log in the work
                    // folder, stamped in the UI culture's date format. A failure to write that log
                    // is ignored, so the original error is still returned.
                    File.AppendAllText(Path.Combine(AppContentBase.AOLSysWorkDir,
                                        FileNames.APOEngineNNN_EXE + ".log"),
                                        DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture) + "  " + retStr);
                }
                catch
                { }
            }

            // An empty string means success. Loading does not set m_EngineLoaded; HasLic does
            // that.
            return retStr;
        }

        public static string UnLoadEngine()
        {
            string retStr = "";
            int ei = 0;

            // Captured before the lock so that the entry and exit log lines and the error suffix
            // use the same name.
            string currentMethodFullName = MethodBase.GetCurrentMethod().ToString();

            // At level 3 or higher, entry and exit are traced both to the engine log and to the
            // client panels.
            if (AppContentBase.m_MessageLevel >= 3)
            {
                string info = currentMethodFullName + AOLLocalization.Properties.Resources.EnteringRoutine;

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, info, true);

                EngineDLLAppContent.MessageToClientPanels(info);
            }

            // The whole teardown runs under the type lock, so StartEngine or StopEngine cannot
            // interleave with it.
            lock (typeof(AOLEngineDLL.EngineManager))
            {
                try
                {
                    // Sep 20, 2018, Following 2 blocks moved from UnloadEngineB() to eliminate multi-thread interference
                    if (ServiceContent.m_HasLic)
                    {
                        // This returns all the licenses
                        ServiceContent.ReturnLic(EngineDLLAppContent.m_fnEventLog);
                    }

                    // The cycles are stopped only while running, as StopEngine stops them. If
                    // StopEngineB throws, m_EngineRunning stays true and the error is returned.
                    if (m_EngineRunning)
                    {
                        try
                        {
                            // Follows the same order as StopEngine: clear the loop flag, abort
                            // cycle A, let StopEngineB finish the engine-side work, then abort
                            // cycle B. Unloading below continues after a failure here, and a later
                            // failure replaces this error text.
                            m_EngineTimerEnabled = false;
                            m_EngineCycleAThread.Abort();
                            m_EngineCycleAThread = null;

                            EngineDLLAppContent.StopEngineB(false, true);  // Nov 16, 2018

                            m_EngineCycleBThread.Abort();
                            m_EngineCycleBThread = null;

                            m_EngineRunning = false;
                        }
                        catch (Exception exc)
                        {
                            retStr = exc.Message + "\r\n" + exc.StackTrace;
                        }
                    }

                    try
                    {
                        // Each model deletes its dynamic baseline text file and terminates its
                        // application. The first failure ends the loop and is ignored, so the
                        // remaining models are skipped.
                        foreach (APModel xModel in EngineDLLAppContent.m_ModelCol)
                        {
                            xModel.DeleteDynamicModelBaselineTextFile();

                            xModel.TerminateApp();
                        }
                    }
                    catch
                    { }

                    // Its returned error text is discarded here; it logs its own configuration-DB
                    // close error itself.
                    UnLoadEngineB();

                    // May 24, 2023, make sure we also kill the processes within these Engine, i.e. D1.exe, D2.exe ... 
                    EngineDLLAppContent.DeleteAllModelProcesses (EngineDLLAppContent.m_ProcessUserName);
                }
                catch (Exception ex)
                {
                    retStr = ex.Message + "\r\n" + ex.StackTrace;
                }

                if (retStr.Length > 0)
                {
                    retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + currentMethodFullName + "  EI = " + ei.ToString();
                }
            }

            if (AppContentBase.m_MessageLevel >= 3)
            {
                string info = currentMethodFullName + ": Exiting.";

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, info, true);

                EngineDLLAppContent.MessageToClientPanels(info);
            }

            return retStr;
        }

        /// <summary>
        /// Releases what the engine holds, in order: clients, models, schedule, licences, formula
        /// tags, Excel, both database connections, and finally the executable agent. It is called
        /// from UnLoadEngine under the type lock and from EngineCycleA when licence validation
        /// fails.
        /// </summary>
        private static string UnLoadEngineB()
        {
            string retStr = "";

            try
            {
                EngineDLLAppContent.m_EndPostModelSuccRunPostCycleWaiting = true;

                if (AppContentBase.m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " UnloadEngineB: " + AOLLocalization.Properties.Resources.EnteringRoutine, true);
                }

                // Client registrations are dropped first.
                EngineDLLAppContent.m_dicClient.Clear();

                try   // Oct 20, 2023
                {
                    // RTK runs on each model before the collection is cleared. Any failure stops
                    // the loop and is ignored.
                    if (EngineDLLAppContent.m_ModelCol != null)
                    {
                        foreach (APModel xModel in EngineDLLAppContent.m_ModelCol)
                        {
                            xModel.RTK();
                        }
                    }
                }
                catch (Exception)
                {   }

                // Both collections are emptied and then set to null, so m_ModelCol and
                // m_ScheduleList are left null after unloading.
                CollectionUtils.ClearMyCol(EngineDLLAppContent.m_ModelCol);

                CollectionUtils.ClearMyCol(EngineDLLAppContent.m_ScheduleList);
                EngineDLLAppContent.m_ScheduleList = null;

                EngineDLLAppContent.m_ModelCol = null;

                EngineDLLAppContent.m_dicMIDAPModel.Clear();

                if (ServiceContent.m_HasLic)
                {
                    ServiceContent.ReturnLic(EngineDLLAppContent.m_fnEventLog);
                }


                // Following is to eliminate Excel OLE memory leak
                foreach (FormulaTag tmpTag in AppContentBase.m_dicTIDFormulaTag.Values)
                {
                    // Each formula tag is disposed before the dictionary and the TID list are
                    // cleared.
                    tmpTag.Dispose();
                }

                AppContentBase.m_dicTIDFormulaTag.Clear();
                AppContentBase.m_lstFormulaTID.Clear();

                // Nov 8, 2013

                FormulaUtils.UnloadExcel();

                // The configuration-DB connection is closed under its own lock object, so it does
                // not close while another holder of that lock is using it.
                lock (EngineDLLAppContent.m_cnEngRTCfgDBSQLLockObject)
                {
                    retStr = EngineDLLAppContent.CloseEngRTCfgDBCn();
                }

                // A close error is only logged; retStr is cleared so the rest of the teardown
                // still runs.
                if (retStr != "")
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, retStr, true);
                    retStr = "";
                }

                SQLDBUtils.CloseDBConnection(ref RunInfoDBUtils.m_cnRunInfoDBSQL, false);

                // Last step. It throws if ExeAgent was never assigned, and that error is then
                // returned.
                m_EngineExeAgent.EndExe();
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            if (AppContentBase.m_MessageLevel >= 3)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " UnloadEngineB: ... Get_Out", true);
            }
            return retStr;
        }

        public static string StartEngine()
        {
            string retStr = "";

            lock (typeof(AOLEngineDLL.EngineManager))
            {
                try
                {
                    retStr = "";
                    // If the engine is already running or not yet loaded, the jump skips all work
                    // with retStr empty, so the caller receives an empty string just as on
                    // success.
                    if (m_EngineRunning) goto ERR1;

                    // makes no sense to Start engine without loading FIRST.
                    if (!m_EngineLoaded) goto ERR1;

                    // Cycle B's period is read from the master configuration on every start.
                    m_EngineCycleInterval_B = AppContentBase.m_DMaster.EngineCycleInterval;

                    //  set it to be very big so that to let the 1st run LOAD initialize
                    EngineDLLAppContent.m_ModelRunEndTime = DateTime.Now.ToOADate() + 1000;

                    // Must be true before either thread starts, because each loop checks it on
                    // entry and would otherwise exit at once.
                    m_EngineTimerEnabled = true;  // engine loaded, but not running

                    EngineDLLAppContent.m_EO_Killed = false;

                    // Cycle A starts before cycle B, and Sleep(0) after each start yields the
                    // processor so the new thread can begin.
                    m_EngineCycleAThread = new Thread(new ThreadStart(EngineCycleA));
                    m_EngineCycleAThread.Start();

                    Thread.Sleep(0);

                    m_EngineCycleBThread = new Thread(new ThreadStart(EngineCycleB));
                    m_EngineCycleBThread.Start();

                    Thread.Sleep(0);

                    // Set only after both threads have started; an exception before this leaves it
                    // false and the error is returned.
                    m_EngineRunning = true;
                }
                catch (Exception ex)
                {
                    retStr = ex.Message + "\r\n" + ex.StackTrace;
                }

            ERR1:
                if (retStr.Length > 0)
                {
                    retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                }
            }
            return retStr;
        }

        private static void EngineCycleA()
        {
            string retStr = "";

            try
            {
                // A negative update interval becomes 1. Zero is kept, and it makes the update run
                // on every pass.
                if (EngineDLLAppContent.m_UpdateInterval < 0)
                {
                    EngineDLLAppContent.m_UpdateInterval = 1;
                }

                DateTime rn = DateTime.Now;

                // The first data update is due at once.
                double nextPostUtilsUpdateDataTimeInOADate = rn.ToOADate();

                while (m_EngineTimerEnabled == true)
                {
                    // The licence is validated on every pass, one pass every
                    // m_EngineCycleInterval_A milliseconds.
                    retStr = ServiceContent.ValidateLic(EngineDLLAppContent.m_fnEventLog, AppContentBase.m_MessageLevel);

                    // On failure, each client panel is told, with a panel that throws skipped;
                    // then the engine is unloaded and the thread ends without logging.
                    if (retStr != "")
                    {
                        // Dec 19, 2015
                        // Failed to renew, notify all the clients

                        foreach (IAOLClientForEngine clientPanel in EngineDLLAppContent.m_dicClient.Values)
                        {
                            try
                            {
                                // Dec 21, 2015
                                clientPanel.EngineError(string.Format(AOLLocalization.Properties.Resources.LicenseFailure, ServiceContent.m_LicErrMsg), 0);
                            }
                            catch
                            { }
                        }

                        // Turn the engine off
                        UnLoadEngineB();

                        // Clear retStr so that it will not be err loged
                        retStr = "";

                        goto ERR1;
                    }

                    // The interval is treated as minutes and converted to days. Example: 5 adds
                    // 5/1440, about 0.00347 day.
                    if (DateTime.Now.ToOADate() >= nextPostUtilsUpdateDataTimeInOADate)
                    {
                        EngineDLLAppContent.UpdateData();
                    }

                    if (DateTime.Now.ToOADate() >= nextPostUtilsUpdateDataTimeInOADate)
                    {
                        // The due time advances by one interval from its previous value, not from
                        // now, so after a long stall several consecutive passes may each run the
                        // update.
                        nextPostUtilsUpdateDataTimeInOADate += (EngineDLLAppContent.m_UpdateInterval / 1440.0d);

                        // Count down the watchdog tag of each model
                        for (int i = 1; i <= EngineDLLAppContent.m_ModelCol.Count; i++)
                        {
                            // Here m_ModelCol is indexed from 1 to Count. Models whose WatchDog
                            // tag id is 0 or less are skipped.
                            APModel xModel = (APModel)EngineDLLAppContent.m_ModelCol[i];

                            int watchDogTID = xModel.WatchDog;

                            if (watchDogTID > 0)
                            {
                                try
                                {
                                    // Reads the value object with key "0" of the watchdog tag. A
                                    // missing tag throws, and the error is logged per model
                                    // without stopping the loop.
                                    ValueObject watchDogValue = AppContentBase.m_dicTIDTagInEng[watchDogTID.ToString()].ValueObjects["0"];

                                    int watchDogCount = Convert.ToInt32(watchDogValue.Value);

                                    // The count drops by one per update interval and stops at 0;
                                    // for example, 3 becomes 2, 1, then 0 over three intervals.
                                    // The value goes through Convert.ToInt32 first, so 2.7 becomes
                                    // 3 before the decrement.
                                    if (watchDogCount > 0)
                                    {
                                        watchDogValue.Value = (double)Convert.ToSingle(watchDogCount - 1);
                                    }
                                    else
                                    {
                                        watchDogValue.Value = 0d;
                                    }
                                }
                                catch (Exception exc)
                                {
                                    EngineDLLAppContent.WriteEngineLog(string.Format("{0}{1}{2}{3}{4}", xModel.ModelName, "\r\n", exc.Message, "\r\n", exc.StackTrace));
                                }
                            }
                        }
                    }

                    Thread.Sleep(m_EngineCycleInterval_A);
                }
            // Reached after a licence failure; the loop is left without logging.
            ERR1:
                ;
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, retStr);
            }
        }

        /// <summary>
        /// 
        /// The medium level Threading Running to check Scheduled model to run
        /// 
        /// </summary>
        private static void EngineCycleB()
        {
            string retStr = "";
            string tmpStr = "";
            string runRetStr = "";
            int mi = 0;

            try
            {
                string sMethodFullName = MethodBase.GetCurrentMethod().ToString();

                // Each pass works only if ModelRunLock can be obtained; otherwise it just sleeps
                // and tries again.
                while (m_EngineTimerEnabled == true)
                {
                    if (ModelRunLock.ObtainLock())
                    {
                        try
                        {
                            double tmp3;
                            int n;
                            int n1;

                            // Each pass drops lost clients, reloads the runtime configuration when
                            // ShouldReLoad asks for it, checks Excel, and then handles the
                            // schedule below.
                            EngineDLLAppContent.RemoveLostClients();

                            if (EngineDLLAppContent.ShouldReLoad())
                            {
                                EngineDLLAppContent.ReloadRTCfg(out mi);
                                // A reload is reported, at level 2 or higher, only when
                                // ReloadRTCfg leaves m_GoToFlag at -1.
                                if (EngineDLLAppContent.m_GoToFlag == -1)
                                {
                                    if (AppContentBase.m_MessageLevel >= 2)
                                    {
                                        tmpStr = " " + sMethodFullName + ": " + AOLLocalization.Properties.Resources.ProjectConfigurationReloaded;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, tmpStr);

                                        EngineDLLAppContent.MessageToClientPanels(tmpStr);
                                    }
                                }
                            }

                            // Current time as an OADate: the integer part is the day number and
                            // the fraction is the time of day.
                            tmp3 = DateTime.Now.ToOADate();

                            FormulaUtils.CheckAOLExcel();   // Dec 29, 2011

                            // There are two scheduling modes: a project-wide schedule, in which
                            // GetNextModelToRun names at most one model per pass, or the task list
                            // below.
                            if (EngineDLLAppContent.m_UseProjectWideSchedule == true)
                            {
                                string mid;
                                EngineDLLAppContent.GetNextModelToRun(out mid);

                                if (!String.IsNullOrWhiteSpace(mid))
                                {
                                    // In both modes, "0" is passed as the run argument and no
                                    // callback agent is given.
                                    tmpStr = "0";

                                    APModel xModel = (APModel)EngineDLLAppContent.m_ModelCol[mid];

                                    xModel.PreRunActions();

                                    IModelRunCallBackAgent cbAgent = null; // no call back action needed here

                                    xModel.RunModel(tmpStr, ref cbAgent, ref runRetStr);
                                }
                            }
                            else
                            {
                                // The task list is built once, on first use.
                                if (EngineDLLAppContent.m_HasArranged == false) EngineDLLAppContent.GenScheduleList();

                                // m_NumTasks is refreshed only on the first pass, when
                                // m_TodayInBook is still 0. When the integer day changes later,
                                // only the previous-run index is reset, to -1.
                                if (EngineDLLAppContent.m_TodayInBook == 0)
                                {
                                    EngineDLLAppContent.m_NumTasks = EngineDLLAppContent.m_ScheduleList.Count;   // in case there is someone added tasks after the original arrangement;
                                                                           // don't sort the tasks, sorting combined with Removable will not work

                                    EngineDLLAppContent.m_TodayInBook = (int)tmp3;   // ready for Non0 Today;

                                    EngineDLLAppContent.m_IdxPreviousModelRun = -1;  // Added: Nov 30, 2007
                                }
                                else
                                {
                                    if (EngineDLLAppContent.m_TodayInBook != (int)tmp3)
                                    {
                                        // It is a new day now
                                        EngineDLLAppContent.m_TodayInBook = (int)tmp3;

                                        EngineDLLAppContent.m_IdxPreviousModelRun = -1;  // Added: Nov 30, 2007
                                    }
                                }

                                // tmp3 now holds the fraction of the current day, from 0 to just
                                // under 1, matching task.RunAt. Example: 18:00 gives 0.75.
                                tmp3 -= EngineDLLAppContent.m_TodayInBook;
                                // this number tmp3 has been reduced from the whole time value

                                // start seeking task from this idx number 
                                double tolerance10min = 0.00694444446708076;
                                // The search starts ten minutes back (0.00694444 day), so a task
                                // that fell due up to ten minutes ago can still be found.
                                EngineDLLAppContent.FindTheNextTaskToRun(tmp3 - tolerance10min, out n1, out n);

                                // n selects where the scan starts: 0 means task 1, -1 means one
                                // before n1 but not below 1, and anything else means n1. Example:
                                // n = -1 and n1 = 5 start the scan at 4.
                                if (n == 0)
                                {
                                    n = 1;
                                    // it will start with 1;  will be fast
                                }
                                else if (n == -1)
                                {
                                    n = n1 - 1;
                                    if (n < 1) n = 1;
                                    EngineDLLAppContent.m_IdxPreviousModelRun = n;
                                    // Added: Nov 30, 2007
                                    // ALL TASKS PRIOR TO THE LAST TASK HAS FINISHED ACCORDING TO THE FILED TASK COMPLETION HIST
                                }
                                else
                                {
                                    n = n1;
                                    EngineDLLAppContent.m_IdxPreviousModelRun = n;
                                }

                                // To get the task that should be run right at this moment
                                for (int i = n; i <= EngineDLLAppContent.m_NumTasks; i++)
                                {
                                    // Tasks are read from index n up to m_NumTasks; the list is
                                    // 1-based.
                                    AOLTask task = (AOLTask)EngineDLLAppContent.m_ScheduleList[i];

                                    if (task.HasRunToday == false)
                                    {
                                        // ds is how long ago the task fell due, in days.
                                        double ds = tmp3 - task.RunAt;

                                        // The first unrun task still in the future ends the scan.
                                        if (ds < 0)
                                        {
                                            break;
                                        }
                                        else if (ds >= 0 && ds < tolerance10min)
                                        {
                                            // A task runs only if it fell due less than ten
                                            // minutes ago; older unrun tasks are passed over.
                                            IModelRunCallBackAgent cbAgent = null; // no call back action needed here

                                            ((APModel)EngineDLLAppContent.m_ModelCol[task.ModelName]).RunModel("0", ref cbAgent, ref runRetStr);

                                            // A one-off task is removed from the list. A recurring
                                            // task records today as its last run day and has its
                                            // next run scheduled.
                                            if (task.Removable != 0)
                                            {
                                                EngineDLLAppContent.m_ScheduleList.Remove(i);
                                            }
                                            else
                                            {
                                                task.DayOfLastRun = EngineDLLAppContent.m_TodayInBook;
                                                EngineDLLAppContent.SetNextRunScheduled(task.ModelName, EngineDLLAppContent.m_ScheduleList, EngineDLLAppContent.m_TodayInBook);
                                            }

                                            // After a successful run the scan ends, so at most one
                                            // task runs successfully per pass.
                                            if (runRetStr == "")
                                            {
                                                break;
                                            }

                                            // There is error to run the selected task.
                                            int sd = task.RetryAfter;

                                            // On failure, a one-off retry is scheduled RetryAfter
                                            // minutes later; the factor is a tenth of the
                                            // ten-minute tolerance. Example: RetryAfter 5 at 0.5
                                            // gives about 0.50347. A retry that would fall at or
                                            // after midnight is not added, and the scan continues
                                            // with the next task.
                                            NewRunAt = tmp3 + (6.94444446708076E-04 * sd);

                                            if (NewRunAt < 1.0d)
                                            {
                                                AOLTask ttask = new AOLTask();

                                                EngineDLLAppContent.CopyAPOTask(task, ref ttask);
                                                ttask.RunAt = NewRunAt;
                                                ttask.Removable = 1;  // a Forced one , will definitely be removed after run                                                   

                                                EngineDLLAppContent.AddToScheduleList(ref ttask);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            // The lock is released even after an exception, which the empty catch
                            // above absorbs so that the loop keeps going.
                            ModelRunLock.UnLock();
                        }
                    }

                    // Checked again after releasing the lock, so a stop request skips the sleep.
                    if (!m_EngineTimerEnabled) break;

                    Thread.Sleep(m_EngineCycleInterval_B);
                }
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, retStr);
            }
        }

        public static string StopEngine()
        {
            string retStr = "";

            if (AppContentBase.m_MessageLevel >= 3)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " StopEngine: " + AOLLocalization.Properties.Resources.EnteringRoutine, true);
            }

            lock (typeof(AOLEngineDLL.EngineManager))
            {
                try
                {
                    // When the engine is not running, the method returns an empty string without
                    // doing anything.
                    if (m_EngineRunning == false) goto ERR1;

                    // Only cycle B's abort has its own guard: a failure there is ignored and the
                    // state is still cleared, whereas a failure in an earlier step leaves
                    // m_EngineRunning true and is returned.
                    m_EngineTimerEnabled = false;  // engine loaded, but not running
                    m_EngineCycleAThread.Abort();
                    m_EngineCycleAThread = null;

                    EngineDLLAppContent.StopEngineB(false, true);  // Nov 16, 2018

                    try
                    {
                        m_EngineCycleBThread.Abort();
                    }
                    catch
                    { }

                    m_EngineCycleBThread = null;

                    m_EngineRunning = false;
                }
                catch (Exception ex)
                {
                    retStr = ex.Message + "\r\n" + ex.StackTrace;
                }

            ERR1:
                if (retStr.Length > 0)
                {
                    retStr = retStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                }
            }

            if (AppContentBase.m_MessageLevel >= 3)
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " StopEngine: ... Get_Out", true);
            }
            return retStr;
        }

        public static bool HasLic
        {
            get
            {
                // A getter with side effects: each read resets the licence state, checks out a
                // licence again and, on success, marks the engine loaded.
                string errStr = "";

                try
                {
                    ServiceContent.m_HasLic = false;
                    ServiceContent.m_LicErrMsg = "";
                    errStr = ServiceContent.CheckoutLic(EngineDLLAppContent.m_fnEventLog);
                    if (errStr != "")
                    {
                        goto ERR1;
                    }

                    // CheckoutLic can return no error and still leave m_HasLic false; that case
                    // gets the localized checkout-failure text.
                    if (ServiceContent.m_HasLic == false)
                    {
                        errStr = AOLLocalization.Properties.Resources.FailedToCheckoutAspenOnLineLicense;

                        goto ERR1;
                    }

                    m_EngineLoaded = true;
                }
                catch (Exception ex)
                {
                    errStr = ex.Message + "\r\n" + ex.StackTrace;
                }

            ERR1:
                if (errStr.Length > 0)
                {
                    errStr = errStr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                    // The error, with the routine name, is kept in m_LicErrMsg because the getter
                    // itself returns only a bool.
                    ServiceContent.m_LicErrMsg = errStr;
                }

                return ServiceContent.m_HasLic;
            }
        }
    }
}
