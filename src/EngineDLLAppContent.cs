using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.EnterpriseServices;
using System.Windows.Threading;
using Microsoft.VisualBasic;

using System.Reflection;

//--------- Add the following for new engine
using ASCServerLib380;
using System.Collections.ObjectModel;
using APEngServerLib;
using APSERVERDLLLib;
using APSTDMODELLib;
using AspenTech.APCStdModel;
using System.Threading;

using Utils;
using HYSYSUtils;
using AOLServiceDLL;
using AOLUtils;
using AspenTech.AspenCxs;
using AOLLocalization;
using SimulatorUtils;

namespace AOLEngineDLL
{
    public class EngineDLLAppContent : ClientAppContent
    {

        public static bool m_CleanEOOnlDir;
        public static int m_EOAPMainPID;
        public static int m_ApConSvrPID;

        public static double m_InitTimeOut;
        public static double m_Case1TimeOut;
        public static double m_Case2TimeOut;
        public static Int16 m_GoToFlag;

        // APC Message
        public static String m_CycleMsg;

        public static bool m_IO_Inited;
        public static Int16 m_UserPhase;
        public static Single m_RTO_Status;

        public static bool m_EO_Killed;
        public static RTOSolution m_RTOSolution;

        private static String m_MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach = AOLLocalization.Properties.Resources.MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach;
        private static String m_MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode = AOLLocalization.Properties.Resources.MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode;

        private static String m_Format_RTOWatchModelNotAplusHYSYS =AOLLocalization.Properties.Resources.Format_RTOWatchModelNotAplusHYSYS;


		
		
		public static bool m_HaveScannedConfigDBAfterEngineLoad;
        public static bool m_StatisticsFileInUse;

        //------ Normal code ------//
        public static Dictionary<int, APModel> m_dicMIDAPModel; //APModel Col
        public static Microsoft.VisualBasic.Collection m_ModelCol;
        public static Microsoft.VisualBasic.Collection m_ScheduleList;
        public static Thread m_OnDemandRunThread;

        public static TheAOLDCOM m_AOLDCOM;


        public static double m_IntegrationInterval;
        public static string m_RunningModelName;
        public static double m_ModelRunEndTime;


        public static bool m_FirstDBLoad; // Flag to indicate that list database is empty and this is the first time thru
        public static bool m_ListStarted; //Flag to indicate that AOL was started from list utility


        //-------- Project Specific Variables --------//
        public static string m_ThisPCName;
        public static string m_RTOWatchModelOnlineDir;


        public static int m_NxClientID; //Client ID for this workstation
        public static int m_URunAgentID; // Run agent ID for this model
        public static short m_AOLRunType; //Run type parameter supplied by Run Agent database (e.g.-1,0,1,2,-2)
        public static int m_TodayInBook;

        public static bool m_HasArranged; //Flag for arranging services

        public static int m_NumTasks;
        public static Int16 m_SchedulerSaveFlag; //Flag to diagnose when scheduler table changes,saves to registry at some point

        //------ New 08-11-03 moved here as public for multi_model ------//
        public static int m_APServerType;
        public static int m_APServerVersion;


        public static int m_PID; //AOL Process ID, parent process ID if multi-model



        //------ New 09-30-03 for service account ------//
        public static String m_ProcessUserName;

        //------------ Wait variables ------------------//
        public static bool m_WaitForOtherProject;
        public static int m_MaximumWaitTime;

        //------- Public Table Variables ----//
        public static short m_SigOnline;

        //-------- Public Variables for widespread use ---------//
        public static string m_fnEventLog;
        public static string m_fnEngLstIOLog;
        public static double m_EndLineOut; //Used in RDSigAI when LIM_ERR
        public static bool m_FinishPreviousLineOut; //New 08-10-03 to wait for previous cycle's Cycle Complete
        public static int m_SysLogCount;


        //--- New 090110 ----
        public static Int16 m_HistAccess;
        public static Int16 m_XFileAccess;

        //--- New 092110 ----
        public static double m_RMiss;

        //--- Use ActivatorAlways ----
        public static bool m_UseActivator;


        //--- New 061910  Node and User where APLUS PROXY RESIDES ---//
        public static string m_APNodeName; //Node where APlus Server Resides
        public static string m_APUserName; //User that instantiates the APlus Server object via ApConnect Object
        public static string m_APPassword; //Want to verify the user account and prevent somebody from hijacking
        public static string m_APWorkDir;  //Directory/folder on APlus Server Node from where it was launched
        //--- Enhancement to QA ---//
        public static Int16 m_RWSup;

        //--- Variables for Property Form Panel Display
        public static Single m_RampFreq;

        // Fields Merged from Model DB and RunInfo DB
        public static string m_Version;
        public static string m_Description;
        public static string m_Password;
        public static string m_FTPassword;
        public static Int16 m_UpdateInterval;
        public static Single m_Case1MaxExecTime;

        //--- Enhancement to Steady State Resonance Detection Feature ---//
        public static Int16 m_SSOffset;
        public static Single m_SSResFreq;
        public static Single m_SSCycleTol;
        public static Int16 m_CVTBSaveFreq;

        //--- RTOpt
        public static string m_RTOModelName; //Contains Model Name used for RTO watch
        /// <summary>
        /// m_RTOModelName is not kept in step with this MID, so compare MIDs rather than names when
        /// identifying the RTO watch model.
        /// </summary>
        public static int m_MID_ForRTOWatch; //Contains MID for RTOWatch, notice rTOModelName is not strictly synchronized to MID
        public static int m_MID_ForRTOWatch_FromSetup; //Contains MID for RTOWatch, notice rTOModelName is not strictly synchronized to MID


        //--- APLUS 7.2 Admin Test
        public static string m_APlusExternalVersion;
        public static string m_APlusInternalVersion;

        public static Int16 m_ModelWDogCount;

        public static short m_SysLogResetCount;

        public static bool m_bUpdateAPEOEngLog;

        public static Int16 m_NumHistDirPerModel;
        public static Int16 m_MinHistFailedDirPerModel;
        public static Int16 m_MinHistSolveDirPerModel;
        public static String m_SaveFilesToHist;
        public static String m_AddFilesToHist;

        //--- New 070713 Advanced settings ---
        public static Int16 m_RestInitSpecs;
        public static Int16 m_AllowNonCritWrFails;
        public static Int16 m_DisSpecChanges;

        private static String m_AOLSysWorkDirTop;

        public static String m_PwOnServer;


        //--- Flag that indicates the Pathway signals have been read from the tag database. Load them only once.
        public static bool m_SigTagsLoaded = false;

        //--- Keep track of the available models, so that if the configuration database is re-read, newly added models will
        //    be "discovered".
        public static List<string> m_lstModelName = new List<string>();

        //--- Synchronizing calls to open, close and write to the LstIO debug file. ---//
        static object m_LstIOLogFIleLockingObject = new object();

        //-----++++ SYNCHRONIZE all of the new data read and paste threads ++++-----//
        static object m_UpdateDataLockObj = new object();


        //-----++++ Need this to make C# code to compile ++++-----//
        static object varObj = new object();


        //---- Collection of AOLClients and torubleshooters (which are also clients)-----//
        public static Dictionary<string, IAOLClientForEngine> m_dicClient = new Dictionary<string, IAOLClientForEngine>();


        //------ From EngineDLL.cs
        public static String[] m_TableContent = new String[30];
        /// <summary>
        /// m_TableContent and m_TableRs are both sized 30, so valid indexes are 0 to 29. Any code
        /// that grows one array must grow the other to match.
        /// </summary>
        public static DataTable[] m_TableRs = new DataTable[30];

        //-------- Public vars -----//

        //------ For RT Operation summary failure report ------//
        public static Int16 m_NumberOfRampLoopOn;
        public static Int16 m_LocOperOK;

        public static bool m_bCritOff; //True if any model with at least one critical click off is running

        //-------- From Read & Write Signals
        public static string m_sCtrlState;
        public static float m_fOV_RFlag;

        //-------- Read File Names during Pre Client Task
        public static string m_ConfigDataFilePathName;
        public static string m_ConfigLogFilePathName;
        public static string m_RunInfoDataFilePathName;
        public static string m_RunInfoLogFilePathName;

        //--- SSDRT ---//
        public static string m_SSDRTConfigDataFilePathName;
        public static string m_SSDRTConfigLogFilePathName;


        //---- RTOpt Enhancement to CxC connection --//
        public static SqlConnection m_cnEngRTCfgDBSQL = new SqlConnection();
        /////new object to simplify code since VB6 Form is not impacted by this issue
        public static object m_cnEngRTCfgDBSQLLockObject = new object();


        private static bool m_CliRTGUIUnloaded; //Pair with RTOModule in RTO
        // Code in RTO must not know about this var
        private static int m_NumberOfUserForms;
        public static int m_IdxPreviousModelRun;

        public static int m_ST_Status; //7/17/2013 to compile

        /// <summary>
        /// There is one failure flag per I/O group and access type, set apart by the SL, AI and RL
        /// suffixes. All start false.
        /// </summary>
        public static bool m_SIGRD_SL_Failed = false;
        public static bool m_SIGWR_SL_Failed = false;
        public static bool m_EXIORDSM_SL_Failed = false;
        public static bool m_EXIOWRSM_SL_Failed = false;
        public static bool m_EXIORDEO_SL_Failed = false;
        public static bool m_EXIOWREO_SL_Failed = false;
        public static bool m_IMPLRD_SL_Failed = false;
        public static bool m_IMPLWR_SL_Failed = false;
        public static bool m_SIGRD_AI_Failed = false;
        public static bool m_SIGWR_AI_Failed = false;
        public static bool m_EXIORDSM_AI_Failed = false;
        public static bool m_EXIOWRSM_AI_Failed = false;
        public static bool m_EXIORDEO_AI_Failed = false;
        public static bool m_EXIOWREO_AI_Failed = false;
        public static bool m_IMPLRD_AI_Failed = false;
        public static bool m_IMPLWR_AI_Failed = false;
        public static bool m_SIGRD_RL_Failed = false;
        public static bool m_SIGWR_RL_Failed = false;
        public static bool m_EXIORDSM_RL_Failed = false;
        public static bool m_EXIOWRSM_RL_Failed = false;
        public static bool m_EXIORDEO_RL_Failed = false;
        public static bool m_EXIOWREO_RL_Failed = false;
        public static bool m_IMPLRD_RL_Failed = false;
        public static bool m_IMPLWR_RL_Failed = false;

        /// <summary>
        /// Backup status per I/O group. Each starts as NotUsed until a group is found to use the
        /// data-store backup.
        /// </summary>
        public static PDBackupStatusEnum m_SIGRD_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_SIGWR_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.NotUsed;
        public static PDBackupStatusEnum m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.NotUsed;

        /// <summary>
        /// These maps are keyed first by data-store name, then by tag name. Each I/O group has its
        /// own map, created empty here.
        /// </summary>
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIORDSM = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIOWRSM = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIORDEO = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOEXIOWREO = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOSIGRD = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOSIGWR = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOIMPLRD = new Dictionary<string, Dictionary<string, TagPDIO>>();
        public static Dictionary<string, Dictionary<string, TagPDIO>> m_dicDSNameUTagNameUTagPDIOIMPLWR = new Dictionary<string, Dictionary<string, TagPDIO>>();

        //--- New 05-08-12 Project-Wide Schedule ---//
        public static bool m_UseProjectWideSchedule;

        //--- New 2015-03-19 Model Sequence ---//
        public static bool m_RunSequenceAOAP;
        /// <summary>
        /// With units 2 (hours), a value of 0.5 under this decimal convention would be half an
        /// hour. m_RunSequenceIntervalInDays holds the same period expressed in days for the
        /// scheduler.
        /// </summary>
        public static double m_RunSequenceInterval;     // Decimal format: a period of 12 hours is expressed as 0.5
        public static int m_RunSequenceIntervalUnits;   // 1: minutes, 2: hours, 3: days
        public static double m_RunSequenceIntervalInDays; // Convert the units of interval to days, for APC scheduler purpose.
        public static List<string> m_lstModelSequence = new List<string>();
        /// <summary>
        /// Position in m_lstModelSequence of the next model to run in the sequence.
        /// </summary>
        static int m_IdxNextModelToRun;

        //--- New 05-28-13 Unique ID and optimized tag reference ---//
        public static Dictionary<Int32, AOLSignal> m_dicSigTIDSignal = new Dictionary<Int32, AOLSignal>();
        public static Dictionary<string, Int32> m_dicPWSigNameTID = new Dictionary<string, Int32>();
        public static List<Int32> m_lstSigTID = new List<Int32>();

        //--- Variables for Run Sequence...
        public static double m_SequenceStartTime;

        public static bool m_EndPostModelSuccRunPostCycleWaiting;

        //-------- Use to store AP signal index for IO tag (a reduction of ~ 15 ms execution time) ---//
        //        Now is limited to 4096.
        //        Two offset: IOffset = 1 for Modable, IOffset = 3 for RO, Modable and other =2 for RO and other =0
        private const Int16 IOffSet = 4;

        private static bool m_CxsSolverFailed = false;
        private static bool m_CxsSolverCompleted = false;
        /// <summary>
        /// The value -1 is set before any Cxs message time has been stored.
        /// </summary>
        private static double m_TimeOfTheLatestCxsMessage = -1;



        //-------- 2022-09-27
        //        Allow alternative simulation engines to provide its own "Set" method for Simulator.
        private static bool m_RunningHYSYSObject = false;



        /// <summary>
        /// Maps a case (1, 2, or 3 for the full case) and a script phase of the model cycle to the
        /// script name stored on xModel. The case check keeps the case 1, case 2 and full scripts
        /// apart for the same stage. A phase that does not belong to the given case returns an
        /// empty name.
        /// </summary>
        public static string GetScriptName(IEngModel xModel, Int16 iCase, Int16 iPhase, out int stat)
        {
	        string sError = "";
            string sScriptName = "";
            // stat is set to 0 here and is not changed anywhere below, so it never reports a
            // failure. Failures surface only as the exception thrown after the catch.
            stat = 0;


            try
            {

                // Check each case
                if (iPhase == ModelScriptPhase.INIT)  //1
                {
                    // Return initialization script
                    sScriptName = xModel.ScrInit;

                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.PRECASE1)  //15
                {
                    // Return precase1 script
                    sScriptName = xModel.ScrCase1PreSetup;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.CASE1)  //2
                {
                    // Return case1 script
                    sScriptName = xModel.ScrCase1Setup;

                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.PRESIM1)  //7
                {
                    // Return case1 preSim script
                    sScriptName = xModel.ScrCase1PreVC;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.POSTDCS)  //8
                {
                    // Return case1 checkout script
                    sScriptName = xModel.ScrCase1PostDCS;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.CASE1END)  //10
                {
                    // Return case1 end script
                    sScriptName = xModel.ScrCase1PostSolution;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.FAIL1)  //11
                {
                    // Return case1 fixup script
                    sScriptName = xModel.ScrCase1Fail;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.PRECASE2)  //15
                {
                    // Return precase2 script
                    sScriptName = xModel.ScrCase2PreSetup;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.CASE2)  //2
                {
                    // Return case2 script
                    sScriptName = xModel.ScrCase2Setup;
                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.PRESIM2)  //7
                {
                    // Return case2 preSim script
                    sScriptName = xModel.ScrCase2PreVC;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.POST2DCS)  //8
                {
                    // Return case2 checkout script
                    sScriptName = xModel.ScrCase2PostDCS;
                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.CASE2END)  //10
                {
                    // Return case2 end script
                    sScriptName = xModel.ScrCase2PostSolution;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.FAIL2)  //11
                {
                    // Return case2 fixup script
                    sScriptName = xModel.ScrCase2Fail;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.PREFULL)  //15
                {
                    // Return precasefull script
                    sScriptName = xModel.ScrFullPreSetup;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FULL)  //2
                {
                    // Return casefull script
                    sScriptName = xModel.ScrFullSetup;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.PRESIMFULL)  //7
                {
                    // Return casefull preSim script
                    sScriptName = xModel.ScrFullPreVC;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.POSTFULLDCS)  //8
                {
                    // Return casefull checkout script
                    sScriptName = xModel.ScrFullPostDCS;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FULLEND)  //10
                {
                    // Return casefull post solution script
                    sScriptName = xModel.ScrFullPostSolution;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FAILFULL)  //11
                {
                    // Return casefull fixup script
                    sScriptName = xModel.ScrFullFail;

                }
                else if (iPhase == ModelScriptPhase.ENDCYCLE)  //14
                {
                    // Return end cycle script
                    sScriptName = xModel.ScrEndCycle;

                }
                else
                {
                    // Return nothing
                    sScriptName = "";

                }



            }
            catch (Exception err)
            {
                // Any exception, for example from a null xModel, is caught and rebuilt below as a
                // plain Exception. Its text holds the message, stack and routine name, but the
                // original exception type is lost.
                sError = err.Message + "\r\n" + err.StackTrace;
            }



            if (sError.Length > 0)
            {
                sError = sError + "\r\n" +
                       "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                                   System.Reflection.MethodBase.GetCurrentMethod().ToString();
                // Unlike UseProcVal, this method throws rather than returning the error text.
                throw new Exception(sError);
            }



            return sScriptName;
        }//GetScriptName

        //------ From Write Signal
        //--- New 07/02/13 compile AOL Engine ---
        public static string UseProcVal()
        {
	        string functionReturnValue = "";
            string sError = "";
            short nMaxAttempts = 50;

            try
            {

                short attempts = 0;

                while (true)
                {

                    attempts++;
                    // attempts is counted up before this check, so with nMaxAttempts at 50 the
                    // restore runs at most 49 times. After that the method reports
                    // FailedToAccessProcessValuesTable instead of the last RETRY.
                    if (attempts >= nMaxAttempts)
                    {
                        sError = AOLLocalization.Properties.Resources.FailedToAccessProcessValuesTable;
                        break;
                    }


                    // Each pass calls RestoreFromProcVals once. Only the exact text RETRY (any
                    // letter case) means the process values table was busy, so the loop tries
                    // again. Any other reply, including an error text, ends the loop and is passed
                    // back unchanged.
                    sError = m_DMaster.RestoreFromProcVals();
                    if (!sError.Equals("RETRY", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }

                    //--- Wait for an average of 0.5 seconds plus a random part (to make sure that the clients don't ---//
                    //--- retry almost simultaneously ---//
                    Thread.Sleep((int)(1000F * AOLTime.RandomMiniSeconds(0.3F, 0.7F)));

                }

                //MSGBOX or error tagging will happen in the calling routine

            }
            catch (Exception err)
            {
                // Exceptions are never rethrown here. They become returned text, so the caller
                // must inspect the result string rather than rely on a catch.
                sError = err.Message + "\r\n" + err.StackTrace;
            }



            // The routine name is appended only to a non-empty result. A result from
            // RestoreFromProcVals with any content, including one that ends the loop normally,
            // gets this suffix too.
            if (sError.Length > 0)
            {
                sError = sError + "\r\n" +
                       "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                                   System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }


            functionReturnValue = sError;
            return functionReturnValue;
        }  //UseProcVal


    }
}
