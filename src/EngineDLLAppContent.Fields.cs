using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using AOLUtils;
using AOLServiceDLL;
using APConnect;
using APSERVERDLLLib;
using ASCClassLib380;
using WelviNor;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Blocks the calling thread for the model's post-simulation wait before results are read,
        /// and never throws. It returns an empty string on success, or the error text followed by
        /// the routine name if anything fails.
        /// </summary>
        public static string PostSolutionWaitForHYSYS(IEngModel xModel)
        {
            string strOut = "";
            try
            {
                int waitTime = xModel.WaitPostSimulation;

                if (strOut != "")
                {
                    MessageUtils.WriteEngineLog(strOut, m_fnEngine, m_MaxLogFileSize);
                    MessageToClientPanels(strOut);
                    strOut = "";
                }

                // A wait of zero or less skips both the log message and the delay.
                if (waitTime > 0)
                {
                    // The waiting notice is written to the engine log and client panels only at
                    // message level 3 or higher. The wait itself happens at every level.
                    if (m_MessageLevel >= 3)
                    {
                        string messStr = string.Format(AOLLocalization.Properties.Resources.WaitingSecondsBeforeRetrievingResults, waitTime);
                        MessageUtils.WriteEngineLog(messStr, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(messStr);
                    }

                    // The wait runs in one-second steps, so it lasts about waitTime seconds. For
                    // example, a value of 5 gives five 1000 ms sleeps, roughly 5 s. A fractional
                    // part cannot occur because the setting is an int.
                    for (int z = 0; z < waitTime; z++)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is turned into returned text, so callers must check for a
                // non-empty string rather than catch.
                strOut = e.Message + "\r\n" + e.StackTrace;
            }

            if (strOut != "")
            {
                // The class name and full method signature are appended so the log shows where the
                // failure came from.
                strOut = strOut + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return strOut;
        }

        private static bool m_CleanEOOnlDir = false;
        public static int m_EOAPMainPID, m_ApConSvrPID = 0;
        public static double m_InitTimeOut, m_Case1TimeOut, m_Case2TimeOut = 0;
        public static short m_GoToFlag = 0;
        public static string m_CycleMsg = "";
        private static bool m_IO_Inited = false;
        private static short m_UserPhase = 0;
        private static float m_RTO_Status = 0;
        public static bool m_EO_Killed = false;
        public static RTOSolution m_RTOSolution = null;
        /// <summary>
        /// User-facing message text for operations that need an Aspen Plus or HYSYS model in RTO
        /// mode selected for RTO Watch.
        /// </summary>
        private static string m_MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach = "This operation is only applicable when an Aspen Plus or Aspen HYSYS model is running in RTO mode and is specified as the model for RTO Watch on the \"Project Configuration | Specifications\" form " +
            "and the RTO cycle has started.";
        private static string m_MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode = "This operation is only applicable when there is at least one model running in RTO mode and the RTO cycle has started.";
        /// <summary>
        /// Format string where {0} is the name of the model chosen for RTO Watch.
        /// </summary>
        private static string m_Format_RTOWatchModelNotAplusHYSYS = "The model specified as the model for RTO Watch on the \"Project Configuration | Specifications\" form ({0}) is not an Aspen Plus or HYSYS model.";
        public static bool m_HaveScannedConfigDBAfterEngineLoad = false;
        private static bool m_StatisticsFileInUse = false;
        public static IEngModel m_RunningModel = null;
        /// <summary>
        /// Keyed by model id. This static state is shared by every user of the class.
        /// </summary>
        public static Dictionary<int, APModel> m_dicMIDAPModel = new Dictionary<int, APModel>();

        public static Microsoft.VisualBasic.Collection m_ModelCol = null;
        /// <summary>
        /// Read-only from outside. It is null until assigned within this class.
        /// </summary>
        public static Microsoft.VisualBasic.Collection ModelCol
        {
            get
            {
                return m_ModelCol;
            }
        }

        public static Microsoft.VisualBasic.Collection m_ScheduleList = null;
        /// <summary>
        /// Read-only from outside. It is null until assigned within this class.
        /// </summary>
        public static Microsoft.VisualBasic.Collection ScheduleList
        {
            get
            {
                return m_ScheduleList;
            }
        }

        public static Thread m_OnDemandRunThread = null;

        public static AOLServiceDLL.TheAOLDCOM m_AOLDCOM = null;
        public static dynamic AOLDCOM
        {
            get
            {
                return m_AOLDCOM;
            }
            set
            {
                m_AOLDCOM = value;
            }
        }

        public static double IntegrationInterval
        {
            get
            {
                return m_IntegrationInterval;
            }
            set
            {
                m_IntegrationInterval = value;
            }
        }

        public static double m_IntegrationInterval = 0.0;
        public static string RunningModelName
        {
            get
            {
                return m_RunningModelName;
            }
            set
            {
                m_RunningModelName = value;
            }
        }

        public static string m_RunningModelName = "";

        public static double ModelRunEndTime
        {
            get
            {
                return m_ModelRunEndTime;
            }

            set
            {
                m_ModelRunEndTime = value;
            }
        }

        public static double m_ModelRunEndTime = 0;

        private static bool m_FirstDBLoad = false;
        private static bool m_ListStarted = false;

        public static string m_ThisPCName = "";

        private static string m_RTOWatchModelOnlineDir = "";
        public static string RTOWatchModelOnlineDir
        {
            get
            {
                return m_RTOWatchModelOnlineDir;
            }
            set
            {
                m_RTOWatchModelOnlineDir = value;
            }
        }

        public static int m_NxClientID = 0;

        public static int m_URunAgentID = 0;
        public static int URunAgentID
        {
            get
            {
                return m_URunAgentID;
            }
            set
            {
                m_URunAgentID = value;
            }
        }

        /// <summary>
        /// Shared by every call in the process. A value of 2 makes PreSolve1 skip RestoreSpec even
        /// when the base file exists.
        /// </summary>
        public static short m_AOLRunType = 0;
        public static short AOLRunType
        {
            get
            {
                return m_AOLRunType;
            }
            set
            {
                m_AOLRunType = value;
            }
        }

        public static int TodayInBook
        {
            get
            {
                return m_TodayInBook;
            }
            set
            {
                m_TodayInBook = value;
            }
        }

        public static int m_TodayInBook = 0;

        public static bool m_HasArranged = false;
        public static int m_NumTasks = 0;
        private static int m_APServerType = 0;
        private static int m_APServerVersion = 0;

        public static int m_PID = 0;
        public static int PID
        {
            get
            {
                return m_PID;
            }
            set
            {
                m_PID = value;
            }
        }

        public static string m_ProcessUserName = "";
        private static bool m_WaitForOtherProject = false;
        private static int m_MaximumWaitTime = 0;
        private static short m_SigOnline;
        public static string m_fnEventLog = "";
        private static string m_fnEngLstIOLog = "";

        /// <summary>
        /// -1 is the starting value, before any line-out end has been recorded.
        /// </summary>
        private static double m_EndLineOut = -1;
        private static bool m_FinishPreviousLineOut = false;

        private static int m_SysLogCount = 0;
        public static short m_HistAccess = 0;
        public static short m_XFileAccess = 0;

        private static double m_RMiss = 0;
        public static double RMiss
        {
            get
            {
                return m_RMiss;
            }
            set
            {
                m_RMiss = value;
            }
        }

        private static bool m_UseActivator = false;

        private static string m_APNodeName = "";
        private static string m_APUserName = "";
        private static string m_APPassword = "";
        private static string m_APWorkDir = "";

        public static short m_RWSup = 0;

        private static float m_RampFreq = 0;
        public static float RampFrequency
        {
            get
            {
                return m_RampFreq;
            }
            set
            {
                m_RampFreq = value;
            }
        }

        private static string m_Version = "";
        private static string m_Description = "";
        private static string m_Password = "";
        private static string m_FTPassword = "";

        /// <summary>
        /// The update interval defaults to 1 rather than 0.
        /// </summary>
        public static short m_UpdateInterval = 1;

        public static float m_Case1MaxExecTime = 0;

        private static short m_SSOffset = 0;

        private static float m_SSResFreq = 0;
        public static float SSResetFrequency
        {
            get
            {
                return m_SSResFreq;
            }
            set
            {
                m_SSResFreq = value;
            }
        }

        private static float m_SSCycleTol = 0;
        public static float SSCycleTolerance
        {
            get
            {
                return m_SSCycleTol;
            }
            set
            {
                m_SSCycleTol = value;
            }
        }

        private static short m_CVTBSaveFreq = 0;
        public static short CaseVarTableSaveFrequency
        {
            get
            {
                return m_CVTBSaveFreq;
            }
            set
            {
                m_CVTBSaveFreq = value;
            }
        }

        public static string m_RTOModelName = "";
        /// <summary>
        /// m_RTOModelName is not kept in step with this MID, so compare MIDs rather than names when
        /// identifying the RTO watch model.
        /// </summary>
        private static int m_MID_ForRTOWatch = 0;
        private static int m_MID_ForRTOWatch_FromSetup = 0;

        /// <summary>
        /// The table content and DataTable arrays have a fixed 45 slots, used as parallel arrays
        /// indexed the same way. The getter hands out the live array, so callers can replace
        /// entries in place.
        /// </summary>
        private static string[] m_TableContent = new string[45];
        private static DataTable[] m_TableRs = new DataTable[45];
        public static DataTable[] TableRs
        {
            get
            {
                return m_TableRs;
            }
        }

        public static string m_APlusInternalVersion = "";
        public static string APlusInternalVersion
        {
            get
            {
                return m_APlusInternalVersion;
            }
        }

        private static string m_APlusExternalVersion = "";

        private static short m_ModelWDogCount = 0;
        private static short m_SysLogResetCount = 0;
        public static bool m_bUpdateAPEOEngLog = false;

        private static short m_NumHistDirPerModel = 0;
        public static short NumHistDirPerModel
        {
            get
            {
                return m_NumHistDirPerModel;
            }
            set
            {
                m_NumHistDirPerModel = value;
            }
        }

        private static short m_MinHistFailedDirPerModel = 0;
        public static short MinHistFailedDirPerModel
        {
            get
            {
                return m_MinHistFailedDirPerModel;
            }
            set
            {
                m_MinHistFailedDirPerModel = value;
            }
        }

        private static short m_MinHistSolveDirPerModel = 0;
        public static short MinHistSolveDirPerModel
        {
            get
            {
                return m_MinHistSolveDirPerModel;
            }
            set
            {
                m_MinHistSolveDirPerModel = value;
            }
        }

        public static string m_SaveFilesToHist = "";
        public static string SaveFilesToHist
        {
            get
            {
                return m_SaveFilesToHist;
            }
            set
            {
                m_SaveFilesToHist = value;
            }
        }

        private static string m_AddFilesToHist = "";
        public static string AddFilesToHist
        {
            get
            {
                return m_AddFilesToHist;
            }
            set
            {
                m_AddFilesToHist = value;
            }
        }

        private static short m_RestInitSpecs = 0;
        public static short RestoreInitialSpecification
        {
            get
            {
                return m_RestInitSpecs;
            }
            set
            {
                m_RestInitSpecs = value;
            }
        }

        private static short m_AllowNonCritWrFails = 0;
        public static short AllowNonCriticalWriteFailures
        {
            get
            {
                return m_AllowNonCritWrFails;
            }
            set
            {
                m_AllowNonCritWrFails = value;
            }
        }

        private static short m_DisSpecChanges = 0;
        public static short DisableSpecChanges
        {
            get
            {
                return m_DisSpecChanges;
            }
            set
            {
                m_DisSpecChanges = value;
            }
        }

        private static string m_AOLSysWorkDirTop = "";
        public static string AOLSysWorkDirTop
        {
            get
            {
                return m_AOLSysWorkDirTop;
            }
            set
            {
                m_AOLSysWorkDirTop = value;
            }
        }

        public static string m_PwOnServer = "";
        public static string PathViaWinNTOnServer
        {
            get
            {
                return m_PwOnServer;
            }
            set
            {
                m_PwOnServer = value;
            }
        }

        private static bool m_SigTagsLoaded = false;

        private static List<string> m_lstModelName = new List<string>();

        /// <summary>
        /// Lock object reserved for access to the I/O log file.
        /// </summary>
        private static object m_LstIOLogFIleLockingObject = new object();

        /// <summary>
        /// Lock object reserved for data updates.
        /// </summary>
        private static object m_UpdateDataLockObj = new object();

        private static dynamic varObj = null;

        /// <summary>
        /// Clients are keyed by string. A Dictionary does not allow two clients with the same key.
        /// </summary>

        private static short m_NumberOfRampLoopOn = 0;

        private static short m_LocOperOK;
        public static short LocOperOK
        {
            get
            {
                return m_LocOperOK;
            }
            set
            {
                m_LocOperOK = value;
            }
        }

        private static bool m_bCritOff = false;

        private static string m_sCtrlState = "";
        public static string CtrlState
        {
            get
            {
                return m_sCtrlState;
            }
            set
            {
                m_sCtrlState = value;
            }
        }

        private static float m_fOV_RFlag;
        public static float OV_RFlag
        {
            get
            {
                return m_fOV_RFlag;
            }
            set
            {
                m_fOV_RFlag = value;
            }
        }

        protected static string m_ConfigDataFilePathName = "";
        public static string ConfigDataFilePathName
        {
            get
            {
                return m_ConfigDataFilePathName;
            }
        }

        protected static string m_ConfigLogFilePathName = "";
        public static string ConfigLogFilePathName
        {
            get
            {
                return m_ConfigLogFilePathName;
            }
        }

        protected static string m_RunInfoDataFilePathName = "";
        public static string RunInfoDataFilePathName
        {
            get
            {
                return m_RunInfoDataFilePathName;
            }
        }

        protected static string m_RunInfoLogFilePathName = "";
        public static string RunInfoLogFilePathName
        {
            get
            {
                return m_RunInfoLogFilePathName;
            }
        }

        protected static string m_SSDRTConfigDataFilePathName = "";
        public static string SSDRTConfigDataFilePathName
        {
            get
            {
                return m_SSDRTConfigDataFilePathName;
            }
        }

        protected static string m_SSDRTConfigLogFilePathName = "";
        public static string SSDRTConfigLogFilePathName
        {
            get
            {
                return m_SSDRTConfigLogFilePathName;
            }
        }

        /// <summary>
        /// Shared connection to the configuration database. Its lock is taken only around reading
        /// and replacing the reference, not around use of the connection.
        /// </summary>
        protected static System.Data.SqlClient.SqlConnection m_cnEngRTCfgDBSQL = null;
        public static object m_cnEngRTCfgDBSQLLockObject = new object();
        /// <summary>
        /// Get or set the ADO.NET connection to the mdb file that contains tables EngRTCfgDB.
        /// </summary>
        public static dynamic cnEngRTCfgDBSQL
        {
            get
            {
                lock (m_cnEngRTCfgDBSQLLockObject)
                {
                    return m_cnEngRTCfgDBSQL;
                }
            }
            // Assigning a new value disposes the connection currently held before storing the new
            // one. Assigning null closes the current connection and leaves none. Assigning the
            // instance already held disposes it before storing it again.
            set
            {
                lock (m_cnEngRTCfgDBSQLLockObject)
                {
                    if (m_cnEngRTCfgDBSQL != null)
                    {
                        try
                        {
                            // A failure while disposing is swallowed so that replacement always
                            // goes ahead.
                            m_cnEngRTCfgDBSQL.Dispose();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Cleared in finally so the old connection is never kept, even if
                            // Dispose throws.
                            m_cnEngRTCfgDBSQL = null;
                        }
                    }

                    m_cnEngRTCfgDBSQL = value;
                }
            }
        }

        public static bool CliRTGUIUnloaded
        {
            get
            {
                return m_CliRTGUIUnloaded;
            }
            set
            {
                m_CliRTGUIUnloaded = value;
            }
        }

        private static bool m_CliRTGUIUnloaded = false;

        private static int m_NumberOfUserForms = 0;
        public static int NumberOfUserForms
        {
            get
            {
                return m_NumberOfUserForms;
            }
            set
            {
                m_NumberOfUserForms = value;
            }
        }

        /// <summary>
        /// -1 means no model has run yet.
        /// </summary>
        public static int m_IdxPreviousModelRun = -1;

        /// <summary>
        /// ST_STATUS
        /// </summary>
        public static int ST_Status
        {
            get
            {
                return m_ST_Status;
            }
            set
            {
                m_ST_Status = value;
            }
        }

        private static int m_ST_Status = 0;

        /// <summary>
        /// Determine what to do when it fails to read all (more than one) tags in wave SIGRD.
        /// When it fails to read all (more than one) tags in wave SIGRD, AOL cannot figure out the status of the models
        /// so that all models are not exceuted in the current cycle.
        /// When the flag is false, AOL repeats the reading of failed tags. Meanwhile, AOL keeps a list of reading failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGRD_SL_Failed
        {
            get
            {
                return m_SIGRD_SL_Failed;
            }

            set
            {
                m_SIGRD_SL_Failed = value;
            }
        }

        /// <summary>
        /// Determine what to do when it fails to write all (more than one) tags in wave SIGWR.
        /// When it fails to write all (more than one) tags in wave SIGWR, AOL cannot inform external systems to use
        /// new specifications from AOL and AOL cannot figure out the status of the models. So AOL does not execute
        /// all models in the current cycle.
        /// When the flag is false, AOL repeats the writing of failed tags. Meanwhile, AOL keeps a list of writing failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGWR_SL_Failed
        {
            get
            {
                return m_SIGWR_SL_Failed;
            }

            set
            {
                m_SIGWR_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDSM.
        /// </summary>
        public static bool EXIORDSM_SL_Failed
        {
            get
            {
                return m_EXIORDSM_SL_Failed;
            }

            set
            {
                m_EXIORDSM_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWRSM.
        /// </summary>
        public static bool EXIOWRSM_SL_Failed
        {
            get
            {
                return m_EXIOWRSM_SL_Failed;
            }

            set
            {
                m_EXIOWRSM_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDEO.
        /// </summary>
        public static bool EXIORDEO_SL_Failed
        {
            get
            {
                return m_EXIORDEO_SL_Failed;
            }

            set
            {
                m_EXIORDEO_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWREO.
        /// </summary>
        public static bool EXIOWREO_SL_Failed
        {
            get
            {
                return m_EXIOWREO_SL_Failed;
            }

            set
            {
                m_EXIOWREO_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for IMPLRD.
        /// </summary>
        public static bool IMPLRD_SL_Failed
        {
            get
            {
                return m_IMPLRD_SL_Failed;
            }

            set
            {
                m_IMPLRD_SL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for IMPLWR.
        /// </summary>
        public static bool IMPLWR_SL_Failed
        {
            get
            {
                return m_IMPLWR_SL_Failed;
            }

            set
            {
                m_IMPLWR_SL_Failed = value;
            }
        }

        /// <summary>
        /// All read and write failure flags for the SL set start false.
        /// </summary>
        private static bool m_SIGRD_SL_Failed = false;
        private static bool m_SIGWR_SL_Failed = false;
        private static bool m_EXIORDSM_SL_Failed = false;
        private static bool m_EXIOWRSM_SL_Failed = false;
        private static bool m_EXIORDEO_SL_Failed = false;
        private static bool m_EXIOWREO_SL_Failed = false;
        private static bool m_IMPLRD_SL_Failed = false;
        private static bool m_IMPLWR_SL_Failed = false;

        /// <summary>
        /// Determine what to do when it fails to read all (more than one) tags in wave SIGRD.
        /// When it fails to read all (more than one) tags in wave SIGRD, AOL cannot figure out the status of the models
        /// so that all models are not exceuted in the current cycle.
        /// When the flag is false, AOL repeats the reading of failed tags. Meanwhile, AOL keeps a list of reading failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGRD_AI_Failed
        {
            get
            {
                return m_SIGRD_AI_Failed;
            }

            set
            {
                m_SIGRD_AI_Failed = value;
            }
        }

        /// <summary>
        /// Determine what to do when it fails to write all (more than one) tags in wave SIGWR.
        /// When it fails to write all (more than one) tags in wave SIGWR, AOL cannot inform external systems to use
        /// new specifications from AOL and AOL cannot figure out the status of the models. So AOL does not execute
        /// all models in the current cycle.
        /// When the flag is false, AOL repeats the writing of failed tags. Meanwhile, AOL keeps a list of writing failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGWR_AI_Failed
        {
            get
            {
                return m_SIGWR_AI_Failed;
            }

            set
            {
                m_SIGWR_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDSM.
        /// </summary>
        public static bool EXIORDSM_AI_Failed
        {
            get
            {
                return m_EXIORDSM_AI_Failed;
            }

            set
            {
                m_EXIORDSM_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWRSM.
        /// </summary>
        public static bool EXIOWRSM_AI_Failed
        {
            get
            {
                return m_EXIOWRSM_AI_Failed;
            }

            set
            {
                m_EXIOWRSM_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDEO.
        /// </summary>
        public static bool EXIORDEO_AI_Failed
        {
            get
            {
                return m_EXIORDEO_AI_Failed;
            }

            set
            {
                m_EXIORDEO_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWREO.
        /// </summary>
        public static bool EXIOWREO_AI_Failed
        {
            get
            {
                return m_EXIOWREO_AI_Failed;
            }

            set
            {
                m_EXIOWREO_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for IMPLRD.
        /// </summary>
        public static bool IMPLRD_AI_Failed
        {
            get
            {
                return m_IMPLRD_AI_Failed;
            }

            set
            {
                m_IMPLRD_AI_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for IMPLWR.
        /// </summary>
        public static bool IMPLWR_AI_Failed
        {
            get
            {
                return m_IMPLWR_AI_Failed;
            }

            set
            {
                m_IMPLWR_AI_Failed = value;
            }
        }

        /// <summary>
        /// All read and write failure flags for the AI set start false.
        /// </summary>
        private static bool m_SIGRD_AI_Failed = false;
        private static bool m_SIGWR_AI_Failed = false;
        private static bool m_EXIORDSM_AI_Failed = false;
        private static bool m_EXIOWRSM_AI_Failed = false;
        private static bool m_EXIORDEO_AI_Failed = false;
        private static bool m_EXIOWREO_AI_Failed = false;
        private static bool m_IMPLRD_AI_Failed = false;
        private static bool m_IMPLWR_AI_Failed = false;

        /// <summary>
        /// Determine what to do when it fails to read all (more than one) tags in wave SIGRD.
        /// When it fails to read all (more than one) tags in wave SIGRD, AOL cannot figure out the status of the models
        /// so that all models are not exceuted in the current cycle.
        /// When the flag is false, AOL repeats the reading of failed tags. Meanwhile, AOL keeps a list of reading failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGRD_RL_Failed
        {
            get
            {
                return m_SIGRD_RL_Failed;
            }

            set
            {
                m_SIGRD_RL_Failed = value;
            }
        }

        /// <summary>
        /// Determine what to do when it fails to write all (more than one) tags in wave SIGWR.
        /// When it fails to write all (more than one) tags in wave SIGWR, AOL cannot inform external systems to use
        /// new specifications from AOL and AOL cannot figure out the status of the models. So AOL does not execute
        /// all models in the current cycle.
        /// When the flag is false, AOL repeats the writing of failed tags. Meanwhile, AOL keeps a list of writing failures.
        /// If the num of failures exceeds AOLMaxWrThresholdToReboot, AOL causes the whole system to reboot.
        /// When the flag is true, AOL does not execute all models in the current cycle.
        /// </summary>
        public static bool SIGWR_RL_Failed
        {
            get
            {
                return m_SIGWR_RL_Failed;
            }

            set
            {
                m_SIGWR_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDSM.
        /// </summary>
        public static bool EXIORDSM_RL_Failed
        {
            get
            {
                return m_EXIORDSM_RL_Failed;
            }

            set
            {
                m_EXIORDSM_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWRSM.
        /// </summary>
        public static bool EXIOWRSM_RL_Failed
        {
            get
            {
                return m_EXIOWRSM_RL_Failed;
            }

            set
            {
                m_EXIOWRSM_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for EXIORDEO.
        /// </summary>
        public static bool EXIORDEO_RL_Failed
        {
            get
            {
                return m_EXIORDEO_RL_Failed;
            }

            set
            {
                m_EXIORDEO_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for EXIOWREO.
        /// </summary>
        public static bool EXIOWREO_RL_Failed
        {
            get
            {
                return m_EXIOWREO_RL_Failed;
            }

            set
            {
                m_EXIOWREO_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGRD_SL_Failed but applicable for IMPLRD.
        /// </summary>
        public static bool IMPLRD_RL_Failed
        {
            get
            {
                return m_IMPLRD_RL_Failed;
            }

            set
            {
                m_IMPLRD_RL_Failed = value;
            }
        }

        /// <summary>
        /// Same as SIGWR_SL_Failed but applicable for IMPLWR.
        /// </summary>
        public static bool IMPLWR_RL_Failed
        {
            get
            {
                return m_IMPLWR_RL_Failed;
            }

            set
            {
                m_IMPLWR_RL_Failed = value;
            }
        }

        /// <summary>
        /// All read and write failure flags for the RL set start false.
        /// </summary>
        private static bool m_SIGRD_RL_Failed = false;
        private static bool m_SIGWR_RL_Failed = false;
        private static bool m_EXIORDSM_RL_Failed = false;
        private static bool m_EXIOWRSM_RL_Failed = false;
        private static bool m_EXIORDEO_RL_Failed = false;
        private static bool m_EXIOWREO_RL_Failed = false;
        private static bool m_IMPLRD_RL_Failed = false;
        private static bool m_IMPLWR_RL_Failed = false;

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum SIGRD_PDBackupStatus
        {
            get
            {
                return m_SIGRD_PDBackupStatus;
            }
            set
            {
                m_SIGRD_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum SIGWR_PDBackupStatus
        {
            get
            {
                return m_SIGWR_PDBackupStatus;
            }
            set
            {
                m_SIGWR_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum EXIORDSM_PDBackupStatus
        {
            get
            {
                return m_EXIORDSM_PDBackupStatus;
            }
            set
            {
                m_EXIORDSM_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum EXIOWRSM_PDBackupStatus
        {
            get
            {
                return m_EXIOWRSM_PDBackupStatus;
            }
            set
            {
                m_EXIOWRSM_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum EXIORDEO_PDBackupStatus
        {
            get
            {
                return m_EXIORDEO_PDBackupStatus;
            }
            set
            {
                m_EXIORDEO_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum EXIOWREO_PDBackupStatus
        {
            get
            {
                return m_EXIOWREO_PDBackupStatus;
            }
            set
            {
                m_EXIOWREO_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum IMPLRD_PDBackupStatus
        {
            get
            {
                return m_IMPLRD_PDBackupStatus;
            }
            set
            {
                m_IMPLRD_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Get or set pseudo device backup status.
        /// </summary>
        public static PDBackupStatusEnum IMPLWR_PDBackupStatus
        {
            get
            {
                return m_IMPLWR_PDBackupStatus;
            }
            set
            {
                m_IMPLWR_PDBackupStatus = value;
            }
        }

        /// <summary>
        /// Every wave starts with its pseudo device backup status at Normal.
        /// </summary>
        private static PDBackupStatusEnum m_SIGRD_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_SIGWR_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.Normal;
        private static PDBackupStatusEnum m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.Normal;

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIORDSM = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIOWRSM = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIORDEO = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIOWREO = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOSIGRD = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOSIGWR = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOIMPLRD = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //Dictionary<DSN, TagPDIO>
        private static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOIMPLWR = new Dictionary<string, Dictionary<string, TagPDIO>>();

        public static bool m_UseProjectWideSchedule = false;
        public static bool UseProjectWideSchedule
        {
            get
            {
                return m_UseProjectWideSchedule;
            }
            set
            {
                m_UseProjectWideSchedule = value;
            }
        }

        private static bool m_RunSequenceAOAP = true;
        public static bool RunSequenceAOAP
        {
            get
            {
                return m_RunSequenceAOAP;
            }
            set
            {
                m_RunSequenceAOAP = value;
            }
        }

        /// <summary>
        /// The interval, its units code and its value in days each start with their own default.
        /// The setters do not keep them consistent with one another.
        /// </summary>
        private static double m_RunSequenceInterval = 2;
        public static double RunSequenceInterval
        {
            get
            {
                return m_RunSequenceInterval;
            }
            set
            {
                m_RunSequenceInterval = value;
            }
        }

        private static int m_RunSequenceIntervalUnits = 1;
        public static int RunSequenceIntervalUnits
        {
            get
            {
                return m_RunSequenceIntervalUnits;
            }
            set
            {
                m_RunSequenceIntervalUnits = value;
            }
        }

        private static double m_RunSequenceIntervalInDays = 2;
        public static double RunSequenceIntervalInDays
        {
            get
            {
                return m_RunSequenceIntervalInDays;
            }
            set
            {
                m_RunSequenceIntervalInDays = value;
            }
        }

        /// <summary>
        /// The getter returns the live list, so edits through it change the sequence directly. The
        /// setter replaces the list outright and keeps whatever reference it is given.
        /// </summary>
        private static List<string> m_lstModelSequence = new List<string>();
        public static List<string> ModelSequence
        {
            get
            {
                return m_lstModelSequence;
            }
            set
            {
                m_lstModelSequence = value;
            }
        }

        private static double m_SequenceStartTime = 0;
        public static double SequenceStartTime
        {
            get
            {
                return m_SequenceStartTime;
            }
            set
            {
                m_SequenceStartTime = value;
            }
        }

        public static bool m_EndPostModelSuccRunPostCycleWaiting = false;
        /// <summary>
        /// Declared with new, so it hides the inherited member of the same name. Access through the
        /// base type reaches the base member, not this flag.
        /// </summary>
        public new static bool EndPostModelSuccRunPostCycleWaiting
        {
            get
            {
                return m_EndPostModelSuccRunPostCycleWaiting;
            }
            set
            {
                m_EndPostModelSuccRunPostCycleWaiting = value;
            }
        }

        /// <summary>
        /// Starts as true, so the solver counts as failed until something sets it otherwise.
        /// </summary>
        private static bool m_CxsSolverFailed = true;
        public static bool CxsSolverFailed
        {
            get
            {
                return m_CxsSolverFailed;
            }
            set
            {
                m_CxsSolverFailed = value;
            }
        }

        private static bool m_CxsSolverCompleted = false;
        public static bool CxsSolverCompleted
        {
            get
            {
                return m_CxsSolverCompleted;
            }
            set
            {
                m_CxsSolverCompleted = value;
            }
        }

        /// <summary>
        /// Starts at 1e35, far beyond any real time value, so any comparison against the latest
        /// solver message time sees no message yet.
        /// </summary>
        private static double m_TimeOfTheLatestCxsMessage = 1e35;
        public static double TimeOfTheLatestCxsMessage
        {
            get
            {
                return m_TimeOfTheLatestCxsMessage;
            }
            set
            {
                m_TimeOfTheLatestCxsMessage = value;
            }
        }

        private static Dictionary<int, AOLSignal> m_dicSigTIDSignal = new Dictionary<int, AOLSignal>();

        /// <summary>
        /// This dictionary is assigned in ScanSIGRD().
        /// This is not shared in FinalizeConfiguration() because it may have a large size.
        /// </summary>
        public static Dictionary<string, int> m_dicPWSigNameTID = new Dictionary<string, int>();
        private static List<int> m_lstSigTID = new List<int>();
    }
}
