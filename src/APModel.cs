/*
 * Holds the settings and run state of one simulation model and drives each run of it. RunModel is
 * the entry point. It serializes on-demand runs with ModelRunLock, refreshes shared data and
 * checks steady state, then fills the 1-based per-variable arrays through InitVarArrays and
 * TagValToArr. It copies those arrays and the per-case settings into the static ModelRunner,
 * decides whether the loaded simulator must be shut down, and starts ModelRunner.TheRunner on the
 * calling thread for client "0" or on a new thread otherwise. TerminateApp,
 * CloseAndThenKillHYSYSCase and FreeUpAPEO release the simulator by model type, and the
 * run-indicator methods write counters, dates and statuses into value object "0" of tags in
 * AppContentBase.m_dicTIDTagInEng. Most methods return an error text with the routine name
 * appended; the constructor, InitVarArrays, SetEOCaseCol, RunsInRTOMode and the ModelName,
 * OnLinePath and PathToAIBlocks setters throw instead.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using AOLUtils;
using System.Data;
using System.Data.SqlClient;
using WelviNor;
using AspenTech.AspenCxs;

namespace AOLEngineDLL
{


    /// <summary>
    /// Derives from MarshalByRefObject, so an instance can be used by reference across
    /// application-domain boundaries. It implements IEngModel, the interface under which RunModel
    /// hands itself to EngineDLLAppContent.SetUpAMObj and TerminateApp hands itself to ModelUtils.
    /// </summary>
    public class APModel : MarshalByRefObject, IEngModel
    {
		#region Class VariablesAndObjects
		// class variables

		private bool m_AlreadySet;
		/// <summary>
		/// Per-case arrays that Initialize sizes to 4 and that are indexed by case number 1 to 3,
		/// where 3 is the full case as SetEOCaseCol builds it; element 0 is not used. SetTimeOut
		/// keeps TimeOut[3] equal to TimeOut[2] whenever case 2 is set.
		/// </summary>
		private short[] SolutionMode;
		private short[] CaseFlag;
		private double[] TimeOut;
		private string[] HEOSolutionMode;
		/// <summary>
		/// Per-variable slots indexed from 1 in the order of AppContentBase.m_lstVID; element 0 is
		/// not used. InitVarArrays sizes them from the count of all variables with this model ID,
		/// but only variables with a source tag take a slot, so trailing slots may stay unused.
		/// TagValToArr fills them and RunModel passes the value, text and source-flag arrays to
		/// ModelRunner.
		/// </summary>
		private double[] m_arrVarValue;
		private short[] m_arrVarStatus;
		private string[] m_arrVarCharVal;
		private bool[] m_arrAltSourceUsed;
		private bool[] m_arrOverrideTagUsed;

		/// <summary>
		/// Script and command names for this model. These fields, like the journal, x-file and
		/// timing fields down to m_XFileFullResWrf, are plain settings: they are exposed through
		/// the properties below and reset by Initialize.
		/// </summary>
		private string m_ScrVarList;
		private string m_ScrInit;
		private string m_ScrResetBaseSpec;
		private string m_ScrEndCycle;
		private string m_Case1Command;
		private string m_Case2Command;
		private string m_FullCaseCommand;
		private string m_EndCycleCommand;
		private string m_UpdateOnlineCmd;
		private string m_UpdateOnlineFiles;

		private short m_JournalLevel;
		private string m_JouInit;
		private short m_DisableReplayJou;

		private short m_XFileBaseRefWrf;
		private short m_ReadSuppInput;

		private float m_RampTimeOut;
		private float m_SolutionLineout;
		private float m_RampOffset;
		private float m_RampDelay;
		private float m_NonRampWait;
		private float m_RmpOutReset;

		private short m_ImplBoundsHonored;
		private short m_ExtTargetType;
		private short m_DefLoopStart;
		private short m_ImplSPFromStart;
		private short m_ResRampPVCals;
		private double m_ZeroStepBound;

		private string m_MsgFlagParamName;
		private string m_MsgTextParamName;
		private float m_OnlOutReset;
		private float m_FailWaitTime;
		private short m_StartCycDataSource;
		private bool m_FailIfInactiveSpecGroups;
		private short m_WaitOtherPlant;
		private bool m_NonRampVarBoundsGVC;

		private string m_ScrDefaultPreSetup;
		private string m_ScrDefaultSetup;
		private string m_ScrDefaultPreVC;
		private string m_ScrDefaultPostDCS;
		private string m_ScrDefaultPostSolution;
		private string m_ScrDefaultFail;

		private string m_ScrCase1PreSetup;
		private string m_ScrCase1Setup;
		private string m_ScrCase1PreVC;
		private string m_ScrCase1PostDCS;
		private string m_ScrCase1PostSolution;
		private string m_ScrCase1Fail;

		private string m_ScrCase2PreSetup;
		private string m_ScrCase2Setup;
		private string m_ScrCase2PreVC;
		private string m_ScrCase2PostDCS;
		private string m_ScrCase2PostSolution;
		private string m_ScrCase2Fail;

		private string m_ScrFullPreSetup;
		private string m_ScrFullSetup;
		private string m_ScrFullPreVC;
		private string m_ScrFullPostDCS;
		private string m_ScrFullPostSolution;
		private string m_ScrFullFail;

		private string m_ScrCase1ReadSup;
		private string m_ScrCase1ParamReadSup;
		private string m_ScrCase1VCReadSup;
		private string m_ScrCase2ReadSup;
		private string m_ScrCase2ParamReadSup;
		private string m_ScrCase2VCReadSup;

		private string m_JouCase1;
		private string m_JouCase2;
		private string m_JouFull;
		private string m_JouCase1DCS;
		private string m_JouCase1Param;
		private string m_JouCase1VC;
		private string m_JouCase2DCS;
		private string m_JouCase2Param;
		private string m_JouCase2VC;
		private string m_JouCase1Replay ;
		private string m_JouCase2Replay;
		private string m_JouFullReplay;

		private short m_XFileCase1DCSWrf;
		private short m_XFileCase1VCWrf;
		private short m_XFileCase1InpWrf;
		private short m_XFileCase1ResWrf;
		private short m_XFileCase2DCSWrf;
		private short m_XFileCase2VCWrf;
		private short m_XFileCase2InpWrf;
		private short m_XFileCase2ResWrf;
		private short m_XFileFullVCWrf;
		private short m_XFileFullInpWrf;
		private short m_XFileFullResWrf;

        /// <summary>
        /// Automation object for AU models. NeedAMObj probes it to decide whether the simulator
        /// must be reopened, and OnRunnerExit treats null as meaning the simulator is gone.
        /// </summary>
        private AspenUtilities m_AUObj = null;
		public AspenUtilities AMObj
		{
			get { return m_AUObj; }
			set { m_AUObj = value; }
		}

		/// <summary>
		/// Case object set through the write-only APSMEngine property; RunModel passes it to
		/// ModelRunner.m_CaseObj on every run.
		/// </summary>
		private object m_CaseObj = null;

		/// <summary>
		/// True when the last RunModel call on this instance came from a client other than "0". The
		/// next scheduled run then terminates the loaded simulator first, so a scheduled run does
		/// not continue in a session opened by an on-demand run.
		/// </summary>
		private bool m_PreviousIsOnDemandRun = false;

		/// <summary>
		/// Subflowsheet names and variable prefixes filled by
		/// SetHYSYSEOSubflowsheetListAndHEOVarPrefixList from m_ObjectList. GetVariableType reads
		/// the prefix list and SetHEOBlockNameMapping reads the subflowsheet list.
		/// </summary>
		public List<string> m_lstHEOSubflowsheet;
		public List<string> m_lstHEOTopLevelSubflowsheet;
		public HashSet<string> m_hsHEOTopLevelSubflowsheetU;
		public List<string> m_lstHEOVarPrefix;

		/// <summary>
		/// GetUnitOpOrStreamNameFromOOMFName looks these maps up by the uppercased parent path plus
		/// ".UNITOPS" or ".STREAMS", then by the name inside it; both maps stay null until
		/// SetHEOBlockNameMapping builds them.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> m_dicHEOSubflowsheetPathUDicBlockNameUBlockName;
		public Dictionary<string, Dictionary<string, string>> m_dicHEOSubflowsheetPathUDicStreamNameUStreamName;
		//Remark: m_dicHEOSubflowsheetPathUDicBlockNameUBlockName and m_dicHEOSubflowsheetPathUDicStreamNameUStreamName will be created when needed.  It takes
		//quite a while to build these 2 dictionaries with because it may involve a hundred or so subflowsheets.

		public List<string> HEOSubflowsheetList
		{
			get { return m_lstHEOSubflowsheet; }
		}

		public List<string> HEOTopLevelSubflowsheetList
		{
			get { return m_lstHEOTopLevelSubflowsheet; }
		}

		public HashSet<string> HEOTopLevelSubflowsheetUHashSet
		{
			get { return m_hsHEOTopLevelSubflowsheetU; }
		}


		/// <summary>
		/// Tag-ID sets shared by reference through the Hs... properties. PreRunActions and
		/// PostFailedRunActions output whatever m_hsPreRunIndicatorTID holds at that moment.
		/// </summary>
		public HashSet<int> m_hsLookaheadResultTID;
		public HashSet<int> m_hsResultTID;
		public HashSet<int> m_hsPreRunIndicatorTID;
		public HashSet<int> m_hsPostRunIndicatorTID;

        /// <summary>
        /// Null until SetAUHierarchyPathList fills it. Each entry is an uppercased flowsheet path
        /// that ends in a dot.
        /// </summary>
        public List<string> m_lstAUHierarchyPathWithDot;

		/// <summary>
		/// Handle to the loaded simulator case for the case-based model types. TerminateApp closes
		/// or kills it and then sets it to null, and RunModel and OnRunnerExit read null as no
		/// simulator loaded.
		/// </summary>
		private CxsCase m_CxsCase;
		private short m_ModelType;
		/// <summary>
		/// Nullable caches filled on first read of IsAPlusModel, IsACMAMRModel, IsAUModel and
		/// NeedToAttachCxsToCase. Nothing here clears them, so a later change of model type, run
		/// mode or dynamic flag does not change an answer already cached.
		/// </summary>
		private bool? m_IsAPlusModel;
		private bool? m_IsACMAMRModel;
		private bool? m_IsAUModel;
		private bool? m_NeedToAttachCxsToCase;
		private string m_ModelName;
		private string m_ModelFolder;
		private string m_ModelPath;
		private string m_OnLinePath;
		private string m_OnDirModelFolder;
		private string m_HistoryRoot;
		private int m_WatchDog;
		private int m_MID;
		private object m_AUFlowsheet;
		private string m_Description;
		private short m_ApRunType;
		private short m_NumberOfCases;
		private short m_AcmRunType;
		private short m_WeightType;
		private bool m_SSDRequired;
		private bool m_DataVldRequired;
		private float m_InitTimeOut;
		private float m_Case1MaxExecTime;
		private bool m_LoadOnce;
		private bool m_IsDynamicCase;
		private double m_LookAheadInterval;
		/// <summary>
		/// Process ID of the simulator, exposed as PID. CheckMemoryUsage skips its check while it
		/// is 0, and the case-closing branch of TerminateApp sets it back to 0 after removing it
		/// from ATProcessInfo.
		/// </summary>
		private int m_App_PID;
		private int m_WaitAfterModelOpen;
		private bool m_WaitAfterModelOpenUserEnteredFlag;
		private int m_WaitPostSimulation;
		private int m_WaitBeforeClose;
		private bool m_SaveModelAfterSuccRun;
		private int m_TimeRequiredToConfirmCompletion;
		private bool m_TerminateModelOnErrorEvenIfLoadOnceIsOn;
		/// <summary>
		/// Baseline and latest memory readings, in KB, for the simulator process. A baseline of 0
		/// makes the next CheckMemoryUsage call record a new baseline, and TerminateApp resets all
		/// four to 0.
		/// </summary>
		private double m_InitialPrivateMem;
		private double m_CurrentPrivateMem;
		private double m_InitialWorkingSet;
		private double m_CurrentWorkingSet;
		private int m_PreRunConditionTID;
		/// <summary>
		/// Consecutive-success counter. SetModelRunStatusToSuccessful increments it,
		/// PostFailedRunActions sets it to 0, and NumConsecutiveSuccRunsToTagValue copies it into
		/// the tag whose ID is m_NumConsecutiveSuccRunsTID. In all of these indicator fields a tag
		/// ID of 0 means no tag is configured.
		/// </summary>
		private int m_NumConsecutiveSuccRuns;
		private int m_NumConsecutiveSuccRunsTID;
		/// <summary>
		/// Date and time of the last success as filled by AOLTime.AOLDcsDTm;
		/// PostSuccessfulRunIndicatorsToTagValues copies them into their tags.
		/// </summary>
		private float m_DateOfLastSuccessfulRun;
		private float m_TimeOfLastSuccessfulRun;
		private int m_DateOfLastSuccessfulRunTID;
		private int m_TimeOfLastSuccessfulRunTID;
		private int m_TagToResetAfterSuccRunTID;
		private ModelRunStatusEnum m_ModelRunStatus;
		private int m_ModelRunStatusTID;
		/// <summary>
		/// Wait after a successful run. WaitAfterSuccesfulRun reads m_PostRunWaitUnits as 0 for
		/// hours, 1 for minutes and any other value for seconds.
		/// </summary>
		private double m_PostRunWait;
		private int m_PostRunWaitUnits;
		private int m_RunOrder;
		private bool m_IncludeSPECWhenLoadXFileForFullCase;
		private string m_ObjectList;
		private string m_ObjectToRun;
		private string m_PathToAIBlocks;
		/// <summary>
		/// Split form of m_PathToAIBlocks; the PathToAIBlocks setter rebuilds it on every
		/// assignment.
		/// </summary>
		private List<string> m_lstPathToAIBlock;
		private bool m_RunModelInRTOMode;
		/// <summary>
		/// Thread that runs CloseHYSYSDocument while CloseAndThenKillHYSYSCase polls the simulator
		/// process. That method aborts it and clears this field at its exit label.
		/// </summary>
		private Thread m_CloseCaseThread;
		/// <summary>
		/// Token obtained by OnSuccessfulModelOpen and released by RTK or OnRunnerExit; 0 means no
		/// token is held.
		/// </summary>
		private int m_Cookie;


		#endregion

		#region Script, Journal and XFile Properties

		/// <summary>
		/// The properties in this region only store and return their fields, with no checks.
		/// Initialize starts the strings as empty and the numbers at zero, except
		/// ImplBoundsHonored, which starts at 2.
		/// </summary>
		public string ScrVarList
		{
			get { return m_ScrVarList; }
			set { m_ScrVarList = value; }
		}

		public string ScrInit
		{
			get { return m_ScrInit; }
			set { m_ScrInit = value; }
		}

		public string ScrResetBaseSpec
		{
			get { return m_ScrResetBaseSpec; }
			set { m_ScrResetBaseSpec = value; }
		}

		public string ScrEndCycle
		{
			get { return m_ScrEndCycle; }
			set { m_ScrEndCycle = value; }
		}

		public string Case1Command
		{
			get { return m_Case1Command; }
			set { m_Case1Command = value; }
		}

		public string Case2Command
		{
			get { return m_Case2Command; }
			set { m_Case2Command = value; }
		}

		public string FullCaseCommand
		{
			get { return m_FullCaseCommand; }
			set { m_FullCaseCommand = value; }
		}

		public string EndCycleCommand
		{
			get { return m_EndCycleCommand; }
			set { m_EndCycleCommand = value; }
		}

		public string UpdateOnlineCmd
		{
			get { return m_UpdateOnlineCmd; }
			set { m_UpdateOnlineCmd = value; }
		}

		public string UpdateOnlineFiles
		{
			get { return m_UpdateOnlineFiles; }
			set { m_UpdateOnlineFiles = value; }
		}

		public short JournalLevel
		{
			get { return m_JournalLevel; }
			set { m_JournalLevel = value; }
		}

		public string JouInit
		{
			get { return m_JouInit; }
			set { m_JouInit = value; }
		}

		public short DisableReplayJou
		{
			get { return m_DisableReplayJou; }
			set { m_DisableReplayJou = value; }
		}

		public short XFileBaseRefWrf
		{
			get { return m_XFileBaseRefWrf; }
			set { m_XFileBaseRefWrf = value; }
		}

		public short ReadSuppInput
		{
			get { return m_ReadSuppInput; }
			set { m_ReadSuppInput = value; }
		}

		public float RampTimeOut
		{
			get { return m_RampTimeOut; }
			set { m_RampTimeOut = value; }
		}

		public float SolutionLineout
		{
			get { return m_SolutionLineout; }
			set { m_SolutionLineout = value; }
		}

		public float RampOffset
		{
			get { return m_RampOffset; }
			set { m_RampOffset = value; }
		}

		public float RampDelay
		{
			get { return m_RampDelay; }
			set { m_RampDelay = value; }
		}

		public float NonRampWait
		{
			get { return m_NonRampWait; }
			set { m_NonRampWait = value; }
		}

		public float RmpOutReset
		{
			get { return m_RmpOutReset; }
			set { m_RmpOutReset = value; }
		}

		public short ImplBoundsHonored
		{
			get { return m_ImplBoundsHonored; }
			set { m_ImplBoundsHonored = value; }
		}

		public short ExtTargetType
		{
			get { return m_ExtTargetType; }
			set { m_ExtTargetType = value; }
		}

		public short DefLoopStart
		{
			get { return m_DefLoopStart; }
			set { m_DefLoopStart = value; }
		}

		public short ImplSPFromStart
		{
			get { return m_ImplSPFromStart; }
			set { m_ImplSPFromStart = value; }
		}

		public short ResRampPVCals
		{
			get { return m_ResRampPVCals; }
			set { m_ResRampPVCals = value; }
		}

		public double ZeroStepBound
		{
			get { return m_ZeroStepBound; }
			set { m_ZeroStepBound = value; }
		}

		public string MsgFlagParamName
		{
			get { return m_MsgFlagParamName; }
			set { m_MsgFlagParamName = value; }
		}

		public string MsgTextParamName
		{
			get { return m_MsgTextParamName; }
			set { m_MsgTextParamName = value; }
		}

		public float OnlOutReset
		{
			get { return m_OnlOutReset; }
			set { m_OnlOutReset = value; }
		}

		public float FailWaitTime
		{
			get { return m_FailWaitTime; }
			set { m_FailWaitTime = value; }
		}

		public short StartCycDataSource
		{
			get { return m_StartCycDataSource; }
			set { m_StartCycDataSource = value; }
		}

		public bool FailIfInactiveSpecGroups
		{
			get { return m_FailIfInactiveSpecGroups; }
			set { m_FailIfInactiveSpecGroups = value; }
		}

		public short WaitOtherPlant
		{
			get { return m_WaitOtherPlant; }
			set { m_WaitOtherPlant = value; }
		}

		public bool NonRampVarBoundsGVC
		{
			get { return m_NonRampVarBoundsGVC; }
			set { m_NonRampVarBoundsGVC = value; }
		}

		public string ScrDefaultPreSetup
		{
			get { return m_ScrDefaultPreSetup; }
			set { m_ScrDefaultPreSetup = value; }
		}

		public string ScrDefaultSetup
		{
			get { return m_ScrDefaultSetup; }
			set { m_ScrDefaultSetup = value; }
		}

		public string ScrDefaultPreVC
		{
			get { return m_ScrDefaultPreVC; }
			set { m_ScrDefaultPreVC = value; }
		}

		public string ScrDefaultPostDCS
		{
			get { return m_ScrDefaultPostDCS; }
			set { m_ScrDefaultPostDCS = value; }
		}

		public string ScrDefaultPostSolution
		{
			get { return m_ScrDefaultPostSolution; }
			set { m_ScrDefaultPostSolution = value; }
		}

		public string ScrDefaultFail
		{
			get { return m_ScrDefaultFail; }
			set { m_ScrDefaultFail = value; }
		}

		public string ScrCase1PreSetup
		{
			get { return m_ScrCase1PreSetup; }
			set { m_ScrCase1PreSetup = value; }
		}

		public string ScrCase1Setup
		{
			get { return m_ScrCase1Setup; }
			set { m_ScrCase1Setup = value; }
		}

		public string ScrCase1PreVC
		{
			get { return m_ScrCase1PreVC; }
			set { m_ScrCase1PreVC = value; }
		}

		public string ScrCase1PostDCS
		{
			get { return m_ScrCase1PostDCS; }
			set { m_ScrCase1PostDCS = value; }
		}

		public string ScrCase1PostSolution
		{
			get { return m_ScrCase1PostSolution; }
			set { m_ScrCase1PostSolution = value; }
		}

		public string ScrCase1Fail
		{
			get { return m_ScrCase1Fail; }
			set { m_ScrCase1Fail = value; }
		}

		public string ScrCase2PreSetup
		{
			get { return m_ScrCase2PreSetup; }
			set { m_ScrCase2PreSetup = value; }
		}

		public string ScrCase2Setup
		{
			get { return m_ScrCase2Setup; }
			set { m_ScrCase2Setup = value; }
		}

		public string ScrCase2PreVC
		{
			get { return m_ScrCase2PreVC; }
			set { m_ScrCase2PreVC = value; }
		}

		public string ScrCase2PostDCS
		{
			get { return m_ScrCase2PostDCS; }
			set { m_ScrCase2PostDCS = value; }
		}

		public string ScrCase2PostSolution
		{
			get { return m_ScrCase2PostSolution; }
			set { m_ScrCase2PostSolution = value; }
		}

		public string ScrCase2Fail
		{
			get { return m_ScrCase2Fail; }
			set { m_ScrCase2Fail = value; }
		}

		public string ScrFullPreSetup
		{
			get { return m_ScrFullPreSetup; }
			set { m_ScrFullPreSetup = value; }
		}

		public string ScrFullSetup
		{
			get { return m_ScrFullSetup; }
			set { m_ScrFullSetup = value; }
		}

		public string ScrFullPreVC
		{
			get { return m_ScrFullPreVC; }
			set { m_ScrFullPreVC = value; }
		}

		public string ScrFullPostDCS
		{
			get { return m_ScrFullPostDCS; }
			set { m_ScrFullPostDCS = value; }
		}

		public string ScrFullPostSolution
		{
			get { return m_ScrFullPostSolution; }
			set { m_ScrFullPostSolution = value; }
		}

		public string ScrFullFail
		{
			get { return m_ScrFullFail; }
			set { m_ScrFullFail = value; }
		}

		public string ScrCase1ReadSup
		{
			get { return m_ScrCase1ReadSup; }
			set { m_ScrCase1ReadSup = value; }
		}

		public string ScrCase1ParamReadSup
		{
			get { return m_ScrCase1ParamReadSup; }
			set { m_ScrCase1ParamReadSup = value; }
		}

		public string ScrCase1VCReadSup
		{
			get { return m_ScrCase1VCReadSup; }
			set { m_ScrCase1VCReadSup = value; }
		}

		public string ScrCase2ReadSup
		{
			get { return m_ScrCase2ReadSup; }
			set { m_ScrCase2ReadSup = value; }
		}

		public string ScrCase2ParamReadSup
		{
			get { return m_ScrCase2ParamReadSup; }
			set { m_ScrCase2ParamReadSup = value; }
		}

		public string ScrCase2VCReadSup
		{
			get { return m_ScrCase2VCReadSup; }
			set { m_ScrCase2VCReadSup = value; }
		}

		/// <summary>
		/// SetEOCaseCol copies these journal file names, together with Case1Command, Case2Command
		/// and FullCaseCommand, into its three RTOCase objects. They must therefore be set before
		/// that method is called.
		/// </summary>
		public string JouCase1
		{
			get { return m_JouCase1; }
			set { m_JouCase1 = value; }
		}

		public string JouCase2
		{
			get { return m_JouCase2; }
			set { m_JouCase2 = value; }
		}

		public string JouFull
		{
			get { return m_JouFull; }
			set { m_JouFull = value; }
		}

		public string JouCase1DCS
		{
			get { return m_JouCase1DCS; }
			set { m_JouCase1DCS = value; }
		}

		public string JouCase1Param
		{
			get { return m_JouCase1Param; }
			set { m_JouCase1Param = value; }
		}

		public string JouCase1VC
		{
			get { return m_JouCase1VC; }
			set { m_JouCase1VC = value; }
		}

		public string JouCase2DCS
		{
			get { return m_JouCase2DCS; }
			set { m_JouCase2DCS = value; }
		}

		public string JouCase2Param
		{
			get { return m_JouCase2Param; }
			set { m_JouCase2Param = value; }
		}

		public string JouCase2VC
		{
			get { return m_JouCase2VC; }
			set { m_JouCase2VC = value; }
		}

		public string JouCase1Replay
		{
			get { return m_JouCase1Replay; }
			set { m_JouCase1Replay = value; }
		}

		public string JouCase2Replay
		{
			get { return m_JouCase2Replay; }
			set { m_JouCase2Replay = value; }
		}

		public string JouFullReplay
		{
			get { return m_JouFullReplay; }
			set { m_JouFullReplay = value; }
		}

		public short XFileCase1DCSWrf
		{
			get { return m_XFileCase1DCSWrf; }
			set { m_XFileCase1DCSWrf = value; }
		}

		public short XFileCase1VCWrf
		{
			get { return m_XFileCase1VCWrf; }
			set { m_XFileCase1VCWrf = value; }
		}

		public short XFileCase1InpWrf
		{
			get { return m_XFileCase1InpWrf; }
			set { m_XFileCase1InpWrf = value; }
		}

		public short XFileCase1ResWrf
		{
			get { return m_XFileCase1ResWrf; }
			set { m_XFileCase1ResWrf = value; }
		}

		public short XFileCase2DCSWrf
		{
			get { return m_XFileCase2DCSWrf; }
			set { m_XFileCase2DCSWrf = value; }
		}

		public short XFileCase2VCWrf
		{
			get { return m_XFileCase2VCWrf; }
			set { m_XFileCase2VCWrf = value; }
		}

		public short XFileCase2InpWrf
		{
			get { return m_XFileCase2InpWrf; }
			set { m_XFileCase2InpWrf = value; }
		}

		public short XFileCase2ResWrf
		{
			get { return m_XFileCase2ResWrf; }
			set { m_XFileCase2ResWrf = value; }
		}

		public short XFileFullVCWrf
		{
			get { return m_XFileFullVCWrf; }
			set { m_XFileFullVCWrf = value; }
		}

		public short XFileFullInpWrf
		{
			get { return m_XFileFullInpWrf; }
			set { m_XFileFullInpWrf = value; }
		}

		public short XFileFullResWrf
		{
			get { return m_XFileFullResWrf; }
			set { m_XFileFullResWrf = value; }
		}

		#endregion

		#region Constructors And Destructor
		/// <summary>
		/// Runs Initialize and turns any message it returns, or any exception it raises, into an
		/// exception carrying the routine name. The caller therefore gets either a fully
		/// initialized instance or an exception.
		/// </summary>
		public APModel()
		{
            // Constructor

			string sErrMsg = "";

			try
			{
                sErrMsg = Initialize();
                if (sErrMsg != "")
                {

                }

			}
			catch (Exception xExc)
			{
                sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sErrMsg);
			}
		}

		/// <summary>
		/// Finalizer that only drops the references to the automation object and the flowsheet; it
		/// does not stop any simulator process.
		/// </summary>
		~APModel()
		{
			// Destructor

            AMObj = null;
			m_AUFlowsheet = null;
		}

		#endregion

		#region Initialize
		/// <summary>
		/// Sets every field to its starting value; the constructor is its only caller here.
		/// Collections that other methods add to or clear are created here.
		/// m_lstAUHierarchyPathWithDot and the two name-mapping dictionaries stay null so that
		/// their builders run on demand. Returns the signal-dictionary message or the exception
		/// text, with the routine name appended.
		/// </summary>
		private string Initialize()
		{
            // Initialize

			string sErrMsg = "";

			try
			{
                m_Cookie = 0;

				m_ModelFolder = "";
				m_OnDirModelFolder = "";
				m_ObjectList = "";
				m_ObjectToRun = "";
				m_PathToAIBlocks = "";
				m_lstPathToAIBlock = new List<string>();

				m_AlreadySet = false;
                m_CxsCase = null;
                AMObj = null;
				m_AUFlowsheet = null;
				m_PreviousIsOnDemandRun = false;

				m_TerminateModelOnErrorEvenIfLoadOnceIsOn = false;

				// Size 4 so that cases 1 to 3 can be indexed by their own numbers; index 0 is not
				// used.
				SolutionMode = new short[4];
				CaseFlag = new short[4];
				TimeOut = new double[4];
				HEOSolutionMode = new string[4];

				m_lstHEOSubflowsheet = new List<string>();
				m_lstHEOTopLevelSubflowsheet = new List<string>();
				m_hsHEOTopLevelSubflowsheetU = new HashSet<string>();
				m_lstHEOVarPrefix = new List<string>();
				m_dicHEOSubflowsheetPathUDicBlockNameUBlockName = null;
				m_dicHEOSubflowsheetPathUDicStreamNameUStreamName = null;

				m_hsLookaheadResultTID = new HashSet<int>();
				m_hsResultTID = new HashSet<int>();
				m_hsPreRunIndicatorTID = new HashSet<int>();
				m_hsPostRunIndicatorTID = new HashSet<int>();

                // Null tells SetAUHierarchyPathList that the list has not been built yet.
                m_lstAUHierarchyPathWithDot = null;

				// Memory Statistics Related	
				m_InitialPrivateMem = 0;
				m_CurrentPrivateMem = 0;
				m_InitialWorkingSet = 0;
				m_CurrentWorkingSet = 0;

				// Post Run Related

				m_PreRunConditionTID = 0;
				m_NumConsecutiveSuccRuns = 0;
				m_NumConsecutiveSuccRunsTID = 0;
				m_DateOfLastSuccessfulRunTID = 0;
				m_TimeOfLastSuccessfulRunTID = 0;
                m_DateOfLastSuccessfulRun = 0.0f;
                m_TimeOfLastSuccessfulRun = 0.0f;
				m_TagToResetAfterSuccRunTID = 0;
				m_ModelRunStatusTID = 0;

				// Scheduling Related

				m_RunOrder = 0;

				// Final Solution Output Tag IDs

				m_hsCase1OutputTID = new HashSet<int>();
				m_hsCase2OutputTID = new HashSet<int>();
				m_hsFullCaseOutputTID = new HashSet<int>();
				m_hsCase1FormulaOutputTID = new HashSet<int>();
				m_hsCase2FormulaOutputTID = new HashSet<int>();
				m_hsFullCaseFormulaOutputTID = new HashSet<int>();

				m_hsRampOutputTID = new HashSet<int>();
				m_hsRampFormulaOutputTID = new HashSet<int>();
				m_hsRampActualOutputTID = new HashSet<int>();
				m_hsRampActualFormulaOutputTID = new HashSet<int>();

				m_ScrVarList = "";
				m_ScrInit = "";
				m_ScrResetBaseSpec = "";
				m_ScrEndCycle = "";
				m_Case1Command = "";
				m_Case2Command = "";
				m_FullCaseCommand = "";
				m_EndCycleCommand = "";
				m_UpdateOnlineCmd = "";
				m_UpdateOnlineFiles = "";

				m_JournalLevel = 0;
				m_JouInit = "";
				m_DisableReplayJou = 0;

				m_XFileBaseRefWrf = 0;
				m_ReadSuppInput = 0;

				m_RampTimeOut = 0.0f;
				m_SolutionLineout = 0.0f;
				m_RampOffset = 0.0f;
				m_RampDelay = 0.0f;
				m_NonRampWait = 0.0f;
				m_RmpOutReset = 0.0f;

				m_ImplBoundsHonored = 2;
				m_ExtTargetType = 0;
				m_DefLoopStart = 0;
				m_ImplSPFromStart = 0;
				m_ResRampPVCals = 0;
				m_ZeroStepBound = 0.0;

				m_MsgFlagParamName = "";
				m_MsgTextParamName = "";
				m_OnlOutReset = 0.0f;
				m_FailWaitTime = 0.0f;
				m_StartCycDataSource = 0;
				m_FailIfInactiveSpecGroups = false;
				m_WaitOtherPlant = 0;
				m_NonRampVarBoundsGVC = false;

				m_ScrDefaultPreSetup = "";
				m_ScrDefaultSetup = "";
				m_ScrDefaultPreVC = "";
				m_ScrDefaultPostDCS = "";
				m_ScrDefaultPostSolution = "";
				m_ScrDefaultFail = "";

				m_ScrCase1PreSetup = "";
				m_ScrCase1Setup = "";
				m_ScrCase1PreVC = "";
				m_ScrCase1PostDCS = "";
				m_ScrCase1PostSolution = "";
				m_ScrCase1Fail = "";

				m_ScrCase2PreSetup = "";
				m_ScrCase2Setup = "";
				m_ScrCase2PreVC = "";
				m_ScrCase2PostDCS = "";
				m_ScrCase2PostSolution = "";
				m_ScrCase2Fail = "";

				m_ScrFullPreSetup = "";
				m_ScrFullSetup = "";
				m_ScrFullPreVC = "";
				m_ScrFullPostDCS = "";
				m_ScrFullPostSolution = "";
				m_ScrFullFail = "";

				m_ScrCase1ReadSup = "";
				m_ScrCase1ParamReadSup = "";
				m_ScrCase1VCReadSup = "";
				m_ScrCase2ReadSup = "";
				m_ScrCase2ParamReadSup = "";
				m_ScrCase2VCReadSup = "";

				m_JouCase1 = "";
				m_JouCase2 = "";
				m_JouFull = "";
				m_JouCase1DCS = "";
				m_JouCase1Param = "";
				m_JouCase1VC = "";
				m_JouCase2DCS = "";
				m_JouCase2Param = "";
				m_JouCase2VC = "";
				m_JouCase1Replay = "";
				m_JouCase2Replay = "";
				m_JouFullReplay = "";

				m_XFileCase1DCSWrf = 0;
				m_XFileCase1VCWrf = 0;
				m_XFileCase1InpWrf = 0;
				m_XFileCase1ResWrf = 0;
				m_XFileCase2DCSWrf = 0;
				m_XFileCase2VCWrf = 0;
				m_XFileCase2InpWrf = 0;
				m_XFileCase2ResWrf = 0;
				m_XFileFullVCWrf = 0;
				m_XFileFullInpWrf = 0;
				m_XFileFullResWrf = 0;

				m_APEOCom = null;
				m_SimEng = null;
				m_APServer = null;
				// The ModelName setter writes m_MHistory.ModelName, so this object must exist
				// before ModelName is assigned.
				m_MHistory = new ModelHistory();
				m_EOHistCol = null;
				m_RmpCol = new Microsoft.VisualBasic.Collection();
				m_RTOCaseCol = new Microsoft.VisualBasic.Collection();
				m_FullCase = 2;
				m_FulReq = 1;

                m_IncludeSPECWhenLoadXFileForFullCase = true;

				m_ModelWillRun = false;
                m_RTOInitialized = false;

                // Fills the signal-name dictionary that GetTIDBySigName reads. A message from this
                // call becomes the return value of Initialize.
                sErrMsg = SignalUtils.InitializeSignalDictionary(ref m_dicSigNameUAOLSingal);
                if (sErrMsg != "")
                {

                }

			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}
			if (sErrMsg.Length > 0)
			{
                sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sErrMsg;
		}

		#endregion

		#region Model Variable Declarations

		/// <summary>
		/// These properties return the live sets. Adding to HsPreRunIndicatorTID changes what
		/// PreRunActions and PostFailedRunActions output.
		/// </summary>
		public HashSet<int> HsLookaheadResultTID
		{
			get { return m_hsLookaheadResultTID; }
		}

		public HashSet<int> HsResultTID
		{
			get { return m_hsResultTID; }
		}

		public HashSet<int> HsPreRunIndicatorTID
		{
			get { return m_hsPreRunIndicatorTID; }
		}

		public HashSet<int> HsPostRunIndicatorTID
		{
			get { return m_hsPostRunIndicatorTID; }
		}

		public List<string> AUHierarchyPathListWithDot
		{
			get { return m_lstAUHierarchyPathWithDot; }
		}


		/// <summary>
		/// Builds m_lstAUHierarchyPathWithDot once for AU models by reading the names of
		/// AUSimFlowsheet objects from the model's variable-list database in the online folder. It
		/// does nothing when the list already exists or the model is of another type. A missing
		/// database file returns an error and leaves the list null, so the next call tries again.
		/// At the exit label the connection is closed and any lock released on every path.
		/// </summary>
		public string SetAUHierarchyPathList()
		{
			string sErrMsg = "", sFolderFilenameExt, sVarListDBPathName = "", sVarListDBName;
			string sCurr, sSQLComm;
			
			bool bDBLocked = false;
			SqlConnection hVarListDB = null;
			DataTable hDT = null;

			try
			{
				if (m_lstAUHierarchyPathWithDot == null && ModelType == (short)AOLUtils.ModelTypeEnum.AUModel)
				{
					sErrMsg = FileFolderUtils.GetVarListDBName(ModelType, 0, ModelName, out sFolderFilenameExt, out sVarListDBName, out sVarListDBPathName);
					// The path returned by GetVarListDBName is replaced by the database name
					// combined with OnLinePath, so OnLinePath must be set before this is called.
					sVarListDBPathName = System.IO.Path.Combine(OnLinePath, sVarListDBName);

                    if (!File.Exists(sVarListDBPathName))
                    {
                        // Indicates Offline To Online was never run.

                        sErrMsg = string.Format(AOLLocalization.Properties.Resources.ModelVariableListDatabaseDoesNotExistPleasePerformOfflineToOnlineForThisModelFirst, sVarListDBPathName);
						goto ExitingLine;
                    }

					// bDBLocked records whether a lock was taken, so the exit code unlocks only in
					// that case.
					sErrMsg = VarListDBUtils.ConnectToVarListDB(AppContentBase.ProjectName, sVarListDBPathName, out bDBLocked, out hVarListDB);
					if (sErrMsg != "")
					{
						goto ExitingLine;
					}

					// Descending order places a longer path ahead of a shorter path that is its
					// prefix, for example A.B.C before A.B.
					sSQLComm = "SELECT LongName FROM VarList WHERE ObjectType=" + ((short)AOLUtils.ObjectTypeEnum.AUSimFlowsheet).ToString() + " ORDER BY LongName DESC";

					sErrMsg = SQLDBUtils.GetCliRS(hVarListDB, sSQLComm, out hDT);
					if (sErrMsg != "")
					{
						goto ExitingLine;
					}

					m_lstAUHierarchyPathWithDot = new List<string>();

					foreach (DataRow hCurrRow in hDT.Rows)
					{
						if (hCurrRow["LongName"] != DBNull.Value)
						{
							// Rows with a null name are skipped. Others have double quotes
							// restored, are uppercased and get a trailing dot; for example a
							// stored name Area1.Sub2 becomes AREA1.SUB2.
							sCurr = hCurrRow["LongName"].ToString().Replace(AOLConstants.DoubleQuoteReplacement, "\"").ToUpper()+ ".";
							m_lstAUHierarchyPathWithDot.Add(sCurr);
						}
					}
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:

			SQLDBUtils.CloseDBConnection(ref hVarListDB, true);

			if (bDBLocked && !string.IsNullOrEmpty(sVarListDBPathName))
			{
				VarListDBUtils.UnlockVarListDB(sVarListDBPathName);
			}

			if (sErrMsg.Length > 0)
            {
                sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sErrMsg;
		}


        #endregion

        #region Model Running

		/// <summary>
		/// Prepares and starts one run of this model. sClientIDIn "0" marks a scheduled run, which
		/// ModelRunner.TheRunner executes on the calling thread; any other ID is an on-demand run
		/// that must first obtain ModelRunLock and runs on EngineDLLAppContent.m_OnDemandRunThread.
		/// Messages for the client go out through sErrMsg, while internal failures collect in
		/// sErrMsgRM and are logged and sent to client panels at the exit label. Data refresh and
		/// steady-state checks come before the variable arrays are filled, and ModelRunner is
		/// loaded before the simulator is shut down or reopened.
		/// </summary>
		public void RunModel(string sClientIDIn, ref IModelRunCallBackAgent xNotifiedObject, ref string sErrMsg)
		{
			// Error Handling

			string sErrMsgRM = "";

			bool bConnectionToFlwsSuccessful = false;
			string sBkFName = "";

			bool bWriteSwitch = false;
			short iErrInfo = 0;

			int iRetVal, iRetVal2;
			string sClientName, sMessage;
			AOLUtils.TagInEng xTag;
			AOLUtils.AOLVar xVar;
			int iVarLoop;
			bool bModelLockSet = false;
			float fRestartModel = 0.0f;
			List<string> lstMName = null;
			List<short> lstMType = null;
			List<short> lstAPType = null;

			// Only on-demand runs take the lock. If another run holds it, the caller gets a busy
			// message and nothing else happens.
			if (sClientIDIn != "0")
			{
				// On Demand Runs and All Runs will be serialized.
				if (!ModelRunLock.ObtainLock())
				{
					// Return without doing anything.
					sErrMsg = AOLLocalization.Properties.Resources.ServerIsBusyPleaseTryLater;
					goto ExitingLine;
				}
				bModelLockSet = true;
			}

            try
            {
				EngineDLLAppContent.GetWriteSuppressFlag();

				// Collects name, type and run type of every model in the engine so that
				// CleanUpFiles works for all of them, not just this one. A cleanup failure is
				// logged and the run continues.
				lstMName = new List<string>();
				lstMType = new List<short>();
				lstAPType = new List<short>();
				foreach (APModel xCurrModel in EngineDLLAppContent.m_dicMIDAPModel.Values)
				{
					lstMName.Add(xCurrModel.ModelName);
					lstMType.Add(xCurrModel.ModelType);
					lstAPType.Add(xCurrModel.ApRunType);
				}

				sErrMsgRM = FileFolderUtils.CleanUpFiles(AppContentBase.m_fnEngine, AppContentBase.m_lstFileCleanUpInfo, lstMName, lstMType, lstAPType);
				if (sErrMsgRM != "")
				{
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsgRM, true);
					sErrMsgRM = "";
				}

				// In RTO mode on-demand runs are refused, while scheduled runs go on.
				if (m_RunModelInRTOMode && sClientIDIn != "0")
				{
					sErrMsg = AOLLocalization.Properties.Resources.OnDemandModelRunIsNotAllowedWhenTheProjectRunsInRTOMode;
					goto ExitingLine;
				}
	
				// If another model is still recorded as running and its end time has passed, that
				// model is terminated before this run starts. This check is skipped when this
				// model runs in RTO mode.
				if (EngineDLLAppContent.m_RunningModelName != "")
				{
					if (EngineDLLAppContent.m_ModelRunEndTime < DateTime.Now.ToOADate() && !m_RunModelInRTOMode)
					{
						// Time-out Model
						sMessage = string.Format(AOLLocalization.Properties.Resources.ExecutionTimeForModelExceededTimeoutExecutionWillBeTerminated, EngineDLLAppContent.m_RunningModelName);
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
						EngineDLLAppContent.MessageToClientPanels(sMessage);
						EngineDLLAppContent.TerminateModelRunByModelName(EngineDLLAppContent.m_RunningModelName);
					}
				}

				EngineDLLAppContent.m_RunningModelName = "";
				// Clears the running model and moves the end time 1000 days ahead, so the timeout
				// check above cannot fire until the end time is set from TimeOut[1] further down.
				EngineDLLAppContent.m_ModelRunEndTime = System.DateTime.Now.ToOADate() + 1000;

				sClientName = EngineDLLAppContent.GetClientNameByID(sClientIDIn);

				// SigApoStatus gets 17 here; the steady-state failure branch below overwrites it
				// with 2.
				fRestartModel = 17;
                EngineDLLAppContent.AOLSigIO((int)AOLUtils.PathTypeEnum.Write,
                    null, "SigApoStatus", ref fRestartModel, out iRetVal);

                // Outside RTO mode the shared data is refreshed first; in RTO mode only the engine
                // log is checked.
                if (!RunsInRTOMode())
                {
                    EngineDLLAppContent.UpdateData();
                }
                else
                {
                    EngineDLLAppContent.CheckAPEOEngineLog();
                }

				// A failure to read run information is reported as a warning with code -120. When
				// Do_Err sets m_GoToFlag to -1 it is treated as fatal through OnFatalError, and in
				// either case the run stops.
				if (!RunsInRTOMode())
				{
					sErrMsgRM = EngineDLLAppContent.GetRTInfoFromSSD(true);
					if (sErrMsgRM != "")
					{
						iRetVal = -120;
						sErrMsgRM = sErrMsgRM + "\r\nRoutine= " + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + 
						"." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

						EngineDLLAppContent.Do_Err((int)AOLUtils.Verbosity.NoBFB, (int)AOLUtils.SeverityLevel.Warning,
							iRetVal, sErrMsgRM, "", out iRetVal2);
						if (EngineDLLAppContent.m_GoToFlag == -1)
						{
							EngineDLLAppContent.OnFatalError(null, iRetVal2);
							goto ExitingLine;
						}
						sErrMsgRM = "";
						goto ExitingLine;
					}
				}

				// Steady state is checked only when the model requires it. Outside RTO mode the
				// SigSSDetect tag must hold exactly 1. Otherwise each analog tag with a positive
				// steady-state span and SsQual 1 is logged, SigApoStatus is set to 2 and the
				// client gets a failure message.
				if (m_SSDRequired)
				{
					if (!RunsInRTOMode())
					{
						if (AppContentBase.m_dicTIDTagInEng[EngineDLLAppContent.m_dicPWSigNameTID["SigSSDetect"].ToString()].Value != 1)
						{
							EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureCybercode77939ClientTriedToRunNotAllowedDueToSteadyStateDBBB , sClientIDIn, m_ModelName));
							foreach (string sCurrTID in AppContentBase.m_lstTIDOfTagInEng)
							{
								xTag = AppContentBase.m_dicTIDTagInEng[sCurrTID];
								if ((xTag.TagType == TagTypeConst.AnalogType) && (xTag.SSTimeSpan > 0) && (xTag.SsQual == 1))
								{
									EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.TagIsNotSteadyWhenClientTriedToRunModel , new object[] { xTag.Name, sClientIDIn}));
								}
							}
							sErrMsg = AOLLocalization.Properties.Resources.SteadyStateDetectionFailed;
							fRestartModel = 2;
							EngineDLLAppContent.AOLSigIO((int)AOLUtils.PathTypeEnum.Write,
								null, "SigApoStatus", ref fRestartModel, out iRetVal);
							goto ExitingLine;
						}
					}
					else
					{
						// When RTO is used it is not enough just to check SigSSDetect because in the case of internal SSDetection
						// it is too often that the model would fail due to time out.
						EngineDLLAppContent.WaitSS(this, sClientIDIn, m_ModelName, out iRetVal);
						// A nonzero iRetVal from WaitSS is reported as a warning and the run
						// stops.
						if (iRetVal != 0)
						{
							EngineDLLAppContent.Do_Err((int)AOLUtils.Verbosity.NoBFB, (int)AOLUtils.SeverityLevel.Warning,
							iRetVal, AOLLocalization.Properties.Resources.ProblemWaitingForSteadyState, "", out iRetVal2);
							if (EngineDLLAppContent.m_GoToFlag == -1)
							{
								EngineDLLAppContent.OnFatalError(null, iRetVal2);
								return;
							}
							goto ExitingLine;
						}
					}
				}

				// Outside RTO mode the slots are filled in m_lstVID order for the variables of
				// this model. TagValToArr advances iVarLoop only for variables with a source tag.
				// A non-empty return stops the run; for StopModelRun variables, sErrMsg then
				// carries the data-not-ready text for the client.
				if (!RunsInRTOMode())
				{
					InitVarArrays();
					iVarLoop = 0;
					foreach (string sCurrVID in AppContentBase.m_lstVID)
					{
						xVar = AppContentBase.m_dicVIDVar[sCurrVID];
						if (xVar.ModelID == m_MID)
						{
							// DataVld
							sErrMsgRM = TagValToArr(sClientIDIn, ref iVarLoop, xVar, out sErrMsg);
							if (sErrMsgRM != "")
							{
								goto ExitingLine;
							}
						}
					}

					// There was no need to perform Data Validation for each model type
					// It saves our time
					//
					if (m_DataVldRequired)
					{
						// This second pass must advance iVarLoop under the same condition as
						// TagValToArr, a source tag, so that each variable reads its own slot.
						iVarLoop = 0;
						foreach (string sCurrVID in AppContentBase.m_lstVID)
						{
							xVar = AppContentBase.m_dicVIDVar[sCurrVID];
							if (xVar.ModelID == m_MID)
							{
								if (xVar.HasSourceTagAsInput)
								{
									iVarLoop = iVarLoop + 1;
									// A critical variable passes only when its slot status is none
									// of 2, 3, 6, 7 and 8. Otherwise the tag actually used is
									// looked up for the log, whether it is the alternate source,
									// an override or the primary tag, and the run stops with a
									// gross-error message.
									if (xVar.Critical)
									{
										if (m_arrVarStatus[iVarLoop] != 2 && m_arrVarStatus[iVarLoop] != 7 && m_arrVarStatus[iVarLoop] != 3 && m_arrVarStatus[iVarLoop] != 6 && m_arrVarStatus[iVarLoop] != 8)
										{
											// DataVal	// Value Look Good, No message.
											continue;
										}
										// DataVal	
										if (m_arrAltSourceUsed[iVarLoop])
										{
											if (m_arrOverrideTagUsed[iVarLoop])
											{
												// The override of the alternate source is found
												// through the alternate tag's OverrideTag, which
												// matches the choice TagValToArr made for this slot.
												xTag = AppContentBase.m_dicTIDTagInEng[AppContentBase.m_dicTIDTagInEng[xVar.AltSourceTag.ToString()].OverrideTag.ToString()];
											}
											else
											{
												xTag = AppContentBase.m_dicTIDTagInEng[xVar.AltSourceTag.ToString()];
											}
										}
										else if (m_arrOverrideTagUsed[iVarLoop])
										{
											xTag = AppContentBase.m_dicTIDTagInEng[AppContentBase.m_dicTIDTagInEng[xVar.SourceTag.ToString()].OverrideTag.ToString()];
										}
										else
										{
											xTag = AppContentBase.m_dicTIDTagInEng[xVar.SourceTag.ToString()];
										}

										EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableIsCriticalAndDidNotHaveAValidValueWhenClientRanModelRunSuspended, new object[] { 
										xVar.Name, xTag.Name, xTag.ValueObjects[sClientIDIn].Value.ToString(), sClientIDIn, m_ModelName }));
										EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureCybercode77756ClientTriedToRunAndFailedDueToGrossErrorDetBBB, sClientIDIn, m_ModelName));
										sErrMsg = AOLLocalization.Properties.Resources.GrossErrorDetectionFailed;
										goto ExitingLine;
									}
									else
									{
										// For a non-critical variable only status 3, a value
										// beyond a limit without clamping, is logged, and the run
										// proceeds.
										if (m_arrVarStatus[iVarLoop] == 3)
										{
											if (m_arrAltSourceUsed[iVarLoop])
											{
												if (m_arrOverrideTagUsed[iVarLoop])
												{
													xTag = AppContentBase.m_dicTIDTagInEng[AppContentBase.m_dicTIDTagInEng[xVar.AltSourceTag.ToString()].OverrideTag.ToString()];
												}
												else
												{
													xTag = AppContentBase.m_dicTIDTagInEng[xVar.AltSourceTag.ToString()];
												}
											}
											else if (m_arrOverrideTagUsed[iVarLoop])
											{
												xTag = AppContentBase.m_dicTIDTagInEng[AppContentBase.m_dicTIDTagInEng[xVar.SourceTag.ToString()].OverrideTag.ToString()];
											}
											else
											{
												xTag = AppContentBase.m_dicTIDTagInEng[xVar.SourceTag.ToString()];
											}

											EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.TagValueWasOutOfBoundWhenClientRanModelRunProceeded, new object[] { 
											xTag.Name, m_arrVarValue[iVarLoop].ToString(), sClientIDIn, m_ModelName }));
										}
									}
								}
							}
						}
					}
				}

				if (sClientIDIn != "0")
				{
					//Send Message Back to On Demand Runner
					xNotifiedObject.SendMessage(m_ModelName, AOLLocalization.Properties.Resources.InitializingModel, -1);
				}

				//Set up runner thread parameters
				ModelRunner.ClientID = sClientIDIn;
				ModelRunner.NotifiedObject = xNotifiedObject;
				ModelRunner.StartTime = (System.DateTime.Now);
				ModelRunner.VarValue = m_arrVarValue;
				ModelRunner.VarCharVal = m_arrVarCharVal;

				ModelRunner.m_AltSourceUsed = m_arrAltSourceUsed;
				ModelRunner.m_OverrideTagUsed = m_arrOverrideTagUsed;

                // Cases 1 to 3 are copied into ModelRunner; index 0 of the per-case arrays is not
                // used.
                for (short iCurrCaseNo = 1; iCurrCaseNo <= 3; iCurrCaseNo++)
                {
					ModelRunner.SetCaseFlag(iCurrCaseNo, CaseFlag[iCurrCaseNo]);
					ModelRunner.SetCaseMode(this, iCurrCaseNo, SolutionMode[iCurrCaseNo], HEOSolutionMode[iCurrCaseNo]);
				}

				// Each run gets a new ID from an engine-wide counter.
				EngineDLLAppContent.m_URunAgentID = EngineDLLAppContent.m_URunAgentID + 1;
				ModelRunner.ID = (EngineDLLAppContent.m_URunAgentID).ToString();

				// The integration interval follows the case 2 timeout.
				EngineDLLAppContent.m_IntegrationInterval = TimeOut[2];

				// Outside RTO mode, for AU models and the listed case-based types, a loaded
				// simulator is kept only for a scheduled run of a LoadOnce model that still has a
				// live session. On-demand runs, and scheduled runs right after an on-demand run,
				// always start with the simulator terminated. Other model types and run types skip
				// this block.
				if (!m_RunModelInRTOMode)
				{
					//
					//MID ORIENTED APPROACH for AUModelType
					//The following code fragment will terminate an existing aspenone case
					//
					if (ModelType == (short)ModelTypeEnum.AUModel)
					{
						if (sClientIDIn != "0" || m_PreviousIsOnDemandRun == true)
						{
							TerminateApp();
						}

						if (sClientIDIn != "0")
						{
							m_PreviousIsOnDemandRun = true;
						}
						else
						{
							m_PreviousIsOnDemandRun = false;
						}

						// For AU models, a dead or missing automation object is replaced right
						// here through SetUpAMObj, and a failure stops the run.
						if (m_LoadOnce && sClientIDIn == "0")
						{
							if (NeedAMObj(sClientName))
							{
								//Off demand calculations
								TerminateApp();
								IEngModel xModelLocal = (IEngModel)this;
								sErrMsgRM = EngineDLLAppContent.SetUpAMObj(ref xModelLocal, sClientName, ref xNotifiedObject, out sBkFName, ref bWriteSwitch, false, ref bConnectionToFlwsSuccessful, ref iErrInfo);
								if (sErrMsgRM != "")
								{
									goto ExitingLine;
								}
							}
						}
						else
						{
							// Off demand calculations
							TerminateApp();
						}
					}
					else if (ModelType == (short)ModelTypeEnum.ACMModel || ModelType == (short)ModelTypeEnum.OLGA || ModelType == (short)ModelTypeEnum.MDCMModel ||
						ModelType == (short)ModelTypeEnum.FlareNet || ModelType == (short)ModelTypeEnum.FlareSysGns || ModelType == (short) ModelTypeEnum.FlareII || 
						((ModelType == (short)ModelTypeEnum.APlusModel || ModelType == (short)ModelTypeEnum.APlusNonSeqModel || ModelType == (short)ModelTypeEnum.APlus) && m_ApRunType == 1))
					{
						if (sClientIDIn != "0" || m_PreviousIsOnDemandRun == true)
						{
							TerminateApp();
						}

						if (sClientIDIn != "0")
						{
							m_PreviousIsOnDemandRun = true;
						}
						else
						{
							m_PreviousIsOnDemandRun = false;
						}

						if (m_LoadOnce && sClientIDIn == "0")
						{
							// For the case-based types, a LoadOnce scheduled run with no case only
							// gets a cleanup here; nothing in this method opens a new case.
							if (m_CxsCase == null)
							{
								TerminateApp();
							}

						}
						else
						{
							// Off demand calculations
							TerminateApp();
						}
					}
					//
					//End AspenOne/AMR related code fragment
					//
				}

				ModelRunner.m_CaseObj = m_CaseObj;

				EngineDLLAppContent.m_Case1TimeOut = TimeOut[1];
				EngineDLLAppContent.m_Case2TimeOut = TimeOut[2];

				EngineDLLAppContent.m_RunningModelName = m_ModelName;

				// TimeOut[1] is in minutes. With 30, the end time is now plus 30/1440 = 0.0208
				// days, i.e. 30 minutes; once that has passed, a later RunModel call terminates
				// this model.
				EngineDLLAppContent.m_ModelRunEndTime = System.DateTime.Now.ToOADate() + (TimeOut[1] / 1440.0);

				if (sClientIDIn == "0")
				{
					ModelRunner.TheRunner(this);
				}
				else
				{

					// Any previous on-demand thread is aborted first; errors from the abort are
					// ignored and the reference is cleared in any case.
					if (EngineDLLAppContent.m_OnDemandRunThread != null)
					{
						try
						{
							EngineDLLAppContent.m_OnDemandRunThread.Abort();
						}
						catch
						{
						}
						finally
						{
							EngineDLLAppContent.m_OnDemandRunThread = null;
						}
					}

					try
					{
						EngineDLLAppContent.m_OnDemandRunThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunTheModel));
						// Clear the flag now, the thread will clear it when the model completes
						bModelLockSet = false;
						EngineDLLAppContent.m_OnDemandRunThread.Start();
						System.Threading.Thread.Sleep(0);
					}
					catch (Exception)
					{
						if (EngineDLLAppContent.m_OnDemandRunThread != null)
						{
							try
							{
								EngineDLLAppContent.m_OnDemandRunThread.Abort();
							}
							catch
							{
							}
							finally
							{
								EngineDLLAppContent.m_OnDemandRunThread = null;
							}
						}
						// We don't need a message, since it is normal if
						// a new On Demand calculation comes within the timeout interval
						// of the existing thread
					}
				}


			}

			catch (Exception xExc)
			{
				sErrMsgRM = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:

			if (bModelLockSet && sClientIDIn != "0")
			{
				// The lock is released here only while this method still owns it. Once the
				// on-demand thread has started, bModelLockSet is false and this block leaves the
				// lock alone.
				if (ModelRunLock.IsBusy)
				{
					ModelRunLock.UnLock();
				}
			}

			if (sErrMsgRM.Length > 0)
			{
                sErrMsgRM += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsgRM, true);
                EngineDLLAppContent.MessageToClientPanels(sErrMsgRM);
            }

			// Any cycle message left by the engine is logged with this routine's name.
			if (EngineDLLAppContent.m_CycleMsg != "")
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                    "Routine: " + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    System.Reflection.MethodBase.GetCurrentMethod().ToString() + 
                    ".  " + EngineDLLAppContent.m_CycleMsg, true);
            }
		}

        #endregion

		#region Model Attributes

		public CxsCase CxsCase
		{
			get { return m_CxsCase; }
			set { m_CxsCase = value; }
		}

		public short ModelType
		{
			get { return m_ModelType; }
		}

		/// <summary>
		/// True for the APlus, APlusModel and APlusNonSeqModel types; computed once from
		/// m_ModelType and cached.
		/// </summary>
		public bool IsAPlusModel
		{
			get
			{
				if (!m_IsAPlusModel.HasValue)
				{
					m_IsAPlusModel = m_ModelType == (short)ModelTypeEnum.APlus || m_ModelType == (short)ModelTypeEnum.APlusModel ||
						m_ModelType == (short)ModelTypeEnum.APlusNonSeqModel;
				}
				return m_IsAPlusModel.Value;
			}
		}

		/// <summary>
		/// True only for MDCMModel and FlareNet; computed once and cached.
		/// </summary>
		public bool IsACMAMRModel
		{
			get
			{
				if (!m_IsACMAMRModel.HasValue)
				{
					m_IsACMAMRModel = m_ModelType == (short)ModelTypeEnum.MDCMModel || m_ModelType == (short)ModelTypeEnum.FlareNet;
				}
				return m_IsACMAMRModel.Value;
			}
		}

		public bool IsAUModel
		{
			get
			{
				if (!m_IsAUModel.HasValue)
				{
					m_IsAUModel = m_ModelType == (short)ModelTypeEnum.AUModel;
				}
				return m_IsAUModel.Value;
			}
		}

		/// <summary>
		/// Decided once and cached. It is false for any type other than MDCMModel or FlareNet, and
		/// false for a dynamic case. Otherwise it is true in RTO mode, false when AcmRunType is 1,
		/// and true in all remaining cases. For example, a non-dynamic FlareNet model outside RTO
		/// mode with AcmRunType 0 gives true. TerminateApp uses it to decide on TerminateAMCase.
		/// </summary>
		public bool NeedToAttachCxsToCase
		{
			get
			{
				if (!m_NeedToAttachCxsToCase.HasValue)
				{
					if (!IsACMAMRModel)
					{
						m_NeedToAttachCxsToCase = false;
					}
					else if (m_IsDynamicCase)
					{
						m_NeedToAttachCxsToCase = false;
					}
					else if (m_RunModelInRTOMode)
					{
						m_NeedToAttachCxsToCase = true;
					}
					else if (m_AcmRunType == 1)
					{
						m_NeedToAttachCxsToCase = false;
					}
					else
					{
						m_NeedToAttachCxsToCase = true;
					}
				}
				return m_NeedToAttachCxsToCase.Value;
			}
		}

		/// <summary>
		/// Setting the name also derives the model type and the model folder name and copies the
		/// name into the history object. OnLinePath combines itself with that folder, so ModelName
		/// must be set before OnLinePath. Failures become an exception carrying the routine name.
		/// </summary>
		public string ModelName
		{
			get { return m_ModelName; }
			set
			{
				string sErrMsg = "";

				try
				{
					m_ModelName = value;
					m_ModelType = TypeUtils.GetModelType(m_ModelName);
					m_MHistory.ModelName = m_ModelName;
					sErrMsg = StringUtils.ModelNameToModelFolderName(m_ModelName, out m_ModelFolder);
					if (sErrMsg != "")
					{

					}
				}
				catch (Exception xExc)
				{
					sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
				}

				if (sErrMsg != "")
				{
					sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sErrMsg);
				}
			}
		}

		public string ModelFolder
		{
			get { return m_ModelFolder; }
		}

		public string ModelPath
		{
			get { return m_ModelPath; }
			set { m_ModelPath = value; }
		}

		/// <summary>
		/// Also recomputes OnDirModelFolder as this path combined with the folder derived from
		/// ModelName. A null path makes Path.Combine throw, which is rethrown with the routine
		/// name.
		/// </summary>
		public string OnLinePath
		{
			get { return m_OnLinePath; }
			set
			{
				string sErrMsg = "";

				try
				{
					m_OnLinePath = value;
					m_OnDirModelFolder = System.IO.Path.Combine(m_OnLinePath, m_ModelFolder);
				}
				catch (Exception xExc)
				{
					sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
				}

				if (sErrMsg != "")
				{
					sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sErrMsg);
				}
			}
		}

		public string OnDirModelFolder
		{
			get { return m_OnDirModelFolder; }
		}

		public string HistoryRoot
		{
			get { return m_HistoryRoot; }
			set { m_HistoryRoot = value; }
		}

		public int WatchDog
		{
			get { return m_WatchDog; }
			set { m_WatchDog = value; }
		}

		public int ModelID
		{
			get { return m_MID; }
			set { m_MID = value; }
		}

		/// <summary>
		/// Typed dynamic, so member access on the flowsheet is resolved at run time.
		/// </summary>
		public dynamic AMFlowsheet
		{
			get { return m_AUFlowsheet; }
			set { m_AUFlowsheet = value; }
		}

		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		public short ApRunType
		{
			get { return m_ApRunType; }
			set { m_ApRunType = value; }
		}

		public short NumberOfCases
		{
			get { return m_NumberOfCases; }
			set { m_NumberOfCases = value; }
		}

		public short AcmRunType
		{
			get { return m_AcmRunType; }
			set { m_AcmRunType = value; }
		}

		public short WeightType
		{
			get { return m_WeightType; }
			set { m_WeightType = value; }
		}

		public bool SSDRequired
		{
			get { return m_SSDRequired; }
			set { m_SSDRequired = value; }
		}

		public bool DataVldRequired
		{
			get { return m_DataVldRequired; }
			set { m_DataVldRequired = value; }
		}

		public float InitTimeOut
		{
			get { return m_InitTimeOut; }
			set { m_InitTimeOut = value; }
		}

		public float Case1MaxExecTime
		{
			get { return m_Case1MaxExecTime; }
			set { m_Case1MaxExecTime = value; }
		}

		public bool LoadOnce
		{
			get { return m_LoadOnce; }
			set { m_LoadOnce = value; }
		}

		public bool IsDynamicCase
		{
			get { return m_IsDynamicCase; }
			set { m_IsDynamicCase = value; }
		}

		public double LookAheadInterval
		{
			get { return m_LookAheadInterval; }
			set { m_LookAheadInterval = value; }
		}

		public int PID
		{
			get { return m_App_PID; }
			set { m_App_PID = value; }
		}

		public int WaitAfterModelOpen
		{
			get { return m_WaitAfterModelOpen; }
			set { m_WaitAfterModelOpen = value; }
		}

		public bool WaitAfterModelOpenUserEnteredFlag
		{
			get { return m_WaitAfterModelOpenUserEnteredFlag; }
			set { m_WaitAfterModelOpenUserEnteredFlag = value; }
		}

		public int WaitPostSimulation
		{
			get { return m_WaitPostSimulation; }
			set { m_WaitPostSimulation = value; }
		}

		public int WaitBeforeClose
		{
			get { return m_WaitBeforeClose; }
			set { m_WaitBeforeClose = value; }
		}

		public bool SaveModelAfterSuccRun
		{
			get { return m_SaveModelAfterSuccRun; }
			set { m_SaveModelAfterSuccRun = value; }
		}

		public int TimeRequiredToConfirmCompletion
		{
			get { return m_TimeRequiredToConfirmCompletion; }
			set { m_TimeRequiredToConfirmCompletion = value; }
		}

		public bool TerminateModelOnErrorEvenIfLoadOnceIsOn
		{
			get { return m_TerminateModelOnErrorEvenIfLoadOnceIsOn; }
			set { m_TerminateModelOnErrorEvenIfLoadOnceIsOn = value; }
		}

		public double InitialPrivateMem
		{
			get { return m_InitialPrivateMem; }
			set { m_InitialPrivateMem = value; }
		}

		public double CurrentPrivateMem
		{
			get { return m_CurrentPrivateMem; }
			set { m_CurrentPrivateMem = value; }
		}

		public double InitialWorkingSet
		{
			get { return m_InitialWorkingSet; }
			set { m_InitialWorkingSet = value; }
		}

		public double CurrentWorkingSet
		{
			get { return m_CurrentWorkingSet; }
			set { m_CurrentWorkingSet = value; }
		}

		public int PreRunConditionTID
		{
			get { return m_PreRunConditionTID; }
			set { m_PreRunConditionTID = value; }
		}

		public int NumConsecutiveSuccRuns
		{
			get { return m_NumConsecutiveSuccRuns; }
			set { m_NumConsecutiveSuccRuns = value; }
		}

		public int NumConsecutiveSuccRunsTID
		{
			get { return m_NumConsecutiveSuccRunsTID; }
			set { m_NumConsecutiveSuccRunsTID = value; }
		}

		public float DateOfLastSuccessfulRun
		{
			get { return m_DateOfLastSuccessfulRun; }
			set { m_DateOfLastSuccessfulRun = value; }
		}

		public float TimeOfLastSuccessfulRun
		{
			get { return m_TimeOfLastSuccessfulRun; }
			set { m_TimeOfLastSuccessfulRun = value; }
		}

		public int DateOfLastSuccessfulRunTID
		{
			get { return m_DateOfLastSuccessfulRunTID; }
			set { m_DateOfLastSuccessfulRunTID = value; }
		}

		public int TimeOfLastSuccessfulRunTID
		{
			get { return m_TimeOfLastSuccessfulRunTID; }
			set { m_TimeOfLastSuccessfulRunTID = value; }
		}

		public int TagToResetAfterSuccRunTID
		{
			get { return m_TagToResetAfterSuccRunTID; }
			set { m_TagToResetAfterSuccRunTID = value; }
		}

		public ModelRunStatusEnum ModelRunStatus
		{
			get { return m_ModelRunStatus; }
			set { m_ModelRunStatus = value; }
		}

		public int ModelRunStatusTID
		{
			get { return m_ModelRunStatusTID; }
			set { m_ModelRunStatusTID = value; }
		}

		public double PostRunWait
		{
			get { return m_PostRunWait; }
			set { m_PostRunWait = value; }
		}

		public int PostRunWaitUnits
		{
			get { return m_PostRunWaitUnits; }
			set { m_PostRunWaitUnits = value; }
		}

		public int RunOrder
		{
			get { return m_RunOrder; }
			set { m_RunOrder = value; }
		}

		public bool IncludeSPECWhenLoadXFileForFullCase
		{
			get { return m_IncludeSPECWhenLoadXFileForFullCase; }
			set { m_IncludeSPECWhenLoadXFileForFullCase = value; }
		}

		/// <summary>
		/// Thread entry for the on-demand runs that RunModel starts; it calls the same runner as a
		/// scheduled run.
		/// </summary>
		private void RunTheModel()
		{
			ModelRunner.TheRunner(this);
		}

		/// <summary>
		/// Sizes the per-variable arrays on the first call only, with one slot per variable whose
		/// ModelID is this model's ID plus an unused slot 0. Each status starts at 1 and both
		/// source flags at false; for example, 4 such variables give arrays of length 5 with slots
		/// 1 to 4 in use. With no such variables the arrays are not created. Later calls leave the
		/// slots alone, so values and statuses carry over from run to run, and status 1 is set only
		/// here.
		/// </summary>
		private void InitVarArrays()
		{
			string sErrMsg = "";

			try
			{
				if (!m_AlreadySet)
				{
					m_AlreadySet = true;

					int iVarCount = 0;
					foreach (string sCurrVID in AppContentBase.m_lstVID)
					{
						if (AppContentBase.m_dicVIDVar[sCurrVID].ModelID == m_MID)
						{
							iVarCount++;
						}
					}

					if (iVarCount > 0)
					{
						m_arrVarValue = new double[iVarCount + 1];
						m_arrVarStatus = new short[iVarCount + 1];
						m_arrVarCharVal = new string[iVarCount + 1];
						m_arrAltSourceUsed = new bool[iVarCount + 1];
						m_arrOverrideTagUsed = new bool[iVarCount + 1];
					}

					for (int iLoop = 1; iLoop <= iVarCount; iLoop++)
					{
						m_arrVarStatus[iLoop] = 1;
						m_arrAltSourceUsed[iLoop] = false;
						m_arrOverrideTagUsed[iLoop] = false;
					}
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg.Length > 0)
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sErrMsg);
			}
		}

		/// <summary>
		/// Write-only; the stored object reaches ModelRunner.m_CaseObj at the next RunModel.
		/// </summary>
		public object APSMEngine
		{
			set { m_CaseObj = value; }
		}

		public string ObjectList
		{
			get { return m_ObjectList; }
			set { m_ObjectList = value; }
		}

		public string ObjectToRun
		{
			get { return m_ObjectToRun; }
			set { m_ObjectToRun = value; }
		}

		/// <summary>
		/// Keeps the raw string and its split form in step. A null or empty value leaves the list
		/// empty; otherwise the value is split on AOLConstants.CharArrayVerticalBar with empty
		/// pieces kept.
		/// </summary>
		public string PathToAIBlocks
		{
			get { return m_PathToAIBlocks; }
			set
			{
				string sErrMsg = "";

				try
				{
					m_PathToAIBlocks = value;
					m_lstPathToAIBlock.Clear();
					if (!string.IsNullOrEmpty(m_PathToAIBlocks))
					{
						m_lstPathToAIBlock = m_PathToAIBlocks.Split(AOLConstants.CharArrayVerticalBar).ToList();
					}
				}
				catch (Exception xExc)
				{
					sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
				}

				if (sErrMsg != "")
				{
					sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sErrMsg);
				}
			}
		}

		public List<string> PathToAIBlockList
		{
			get { return m_lstPathToAIBlock; }
		}

		public bool RunModelInRTOMode
		{
			get { return m_RunModelInRTOMode; }
			set { m_RunModelInRTOMode = value; }
		}

		/// <summary>
		/// Case numbers 1 to 3 are meaningful, 0 is accepted but unused, and 4 or more throws
		/// IndexOutOfRangeException; the same holds for the other per-case accessors below.
		/// </summary>
		public short GetCaseMode(short iCaseNo)
		{
			return SolutionMode[iCaseNo];
		}

		public void SetCaseMode(short iCaseNo, short iMode)
		{
			SolutionMode[iCaseNo] = iMode;
		}

		public string GetCaseHEOMode(short iCaseNo)
		{
			return HEOSolutionMode[iCaseNo];
		}

		public void SetCaseHEOMode(short iCaseNo, string sHEOMode)
		{
			HEOSolutionMode[iCaseNo] = sHEOMode;
		}

		public short GetCaseFlag(short iCaseNo)
		{
			return CaseFlag[iCaseNo];
		}

		public void SetCaseFlag(short iCaseNo, short iCaseFlag)
		{
			CaseFlag[iCaseNo] = iCaseFlag;
		}

		/// <summary>
		/// Setting case 2 also sets index 3, so the full case gets the case 2 timeout unless case 3
		/// is set afterwards. For example SetTimeOut(2, 15) leaves both TimeOut[2] and TimeOut[3]
		/// at 15.
		/// </summary>
		public void SetTimeOut(short iCaseNo, double dCaseTimeOut)
		{
			TimeOut[iCaseNo] = dCaseTimeOut;
			if (iCaseNo == 2)
			{
				TimeOut[3] = dCaseTimeOut;
			}
		}

		#endregion

        #region Model Specific Run Related Routines and Variables

		/// <summary>
		/// Returns true when the automation object is missing or no longer responds. Reading
		/// Visible is the liveness probe. If it throws, the exception is logged with the client ID
		/// and the EI step, which is 1 while probing and 2 once the read succeeded, and the method
		/// still returns true.
		/// </summary>
		private bool NeedAMObj(string sClientID)
		{
			string sErrMsg = "";
			short iErrInfo = 0;
			bool bNeedAMObj = true;

			try
			{
				iErrInfo = 1;
				if (AMObj == null)
				{
					goto ExitingLine;
				}

				// Touching the automation object fails when the simulator is no longer alive.
				bool bIsVisible = (bool)AMObj.Visible;
				iErrInfo = 2;
				bNeedAMObj = false;
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:
			if (sErrMsg.Length > 0)
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				EngineDLLAppContent.WriteEngineLog(sErrMsg + ".  " + string.Format(AOLLocalization.Properties.Resources.Client, sClientID) + ".  EI=" + iErrInfo.ToString() + ".");
			}

			return bNeedAMObj;
		}

		/// <summary>
		/// Shuts down the simulator for this model in the way its type needs, then removes leftover
		/// model processes and resets the memory baselines. APlus types in Online run type release
		/// their connection objects through FreeUpAPEO. Models that use an AM case go through
		/// EngineDLLAppContent.TerminateAMCase. The other case-based types close or kill m_CxsCase
		/// and wait for the process to end. Errors are logged, not returned.
		/// </summary>
		public void TerminateApp()
		{
			bool bProcessesCleaned = false;
			string sErrMsg = "";
			short iLoop;
			short iMaxLoop = 120;
			int iPID;
			bool bNoLongerExists;
			float fWaitTimeInSeconds;
			string sProcessName;
			bool bUseAMCase;
			AOLUtils.ModelTypeEnum iModelType;
			bool bCloseAPlusCase = true;

			try
			{
				iModelType = (AOLUtils.ModelTypeEnum)m_ModelType;
				// && binds tighter than ||, so AU models always use the AM case, and MDCMModel or
				// FlareNet models use it when a case must be attached or an RTO model name is set.
				bUseAMCase = IsAUModel || IsACMAMRModel && (NeedToAttachCxsToCase || !string.IsNullOrWhiteSpace(EngineDLLAppContent.m_RTOModelName));

				if (m_LoadOnce)
				{
					iMaxLoop = 2;
				}
				else
				{
					iMaxLoop = 120;
				}

				if ((iModelType == ModelTypeEnum.APlus || iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusNonSeqModel) &&
					m_ApRunType == (short)AOLUtils.APlusRunType.Online)
				{
					iPID = PID;
					FreeUpAPEO();
					RTOInitialized = false;
				}
				else if (bUseAMCase)
				{
					sErrMsg = EngineDLLAppContent.TerminateAMCase(this);
					if (sErrMsg != "")
					{
						if (AppContentBase.m_MessageLevel >= 3)
						{
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);
						}
						sErrMsg = "";
					}
				}
				else if (iModelType == ModelTypeEnum.ACMModel || iModelType == ModelTypeEnum.OLGA || iModelType == ModelTypeEnum.MDCMModel ||
					iModelType == ModelTypeEnum.FlareNet || iModelType == ModelTypeEnum.FlareSysGns || iModelType == ModelTypeEnum.FlareII ||
					iModelType == ModelTypeEnum.APlus || iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusNonSeqModel)
				{
					iPID = PID;
					iLoop = 0;

					// While a case is loaded this loop polls every 500 ms. With LoadOnce (limit 2)
					// it sleeps once, about 0.5 s. Otherwise (limit 120) it sleeps 119 times,
					// about 59.5 s, unless m_CxsCase becomes null first.
					if (m_CxsCase != null)
					{
						// Give a running case the chance to finish
						while (true)
						{
							iLoop++;
							try
							{
								if (m_CxsCase == null || iLoop >= iMaxLoop)
								{
									break;
								}
							}
							catch (Exception)
							{
							}

							if (m_CxsCase == null)
							{
								break;
							}
							System.Threading.Thread.Sleep(500);
						}
					}

					try
					{
						try
						{
							if (m_CxsCase != null)
							{
								try
								{
									// A dynamic LoadOnce case is saved before it is closed when
									// the save after a successful run is off; errors from the save
									// are ignored.
									if (m_IsDynamicCase && !SaveModelAfterSuccRun && m_LoadOnce)
									{
										m_CxsCase.Save();
									}
								}
								catch (Exception)
								{
								}

								// ACM and OLGA cases get a close with a bounded wait before a
								// kill. FlareSysGns, MDCMModel, FlareNet and FlareII cases are
								// killed at once, and the APlus types reach CloseCase.
								if (iModelType == ModelTypeEnum.ACMModel || iModelType == ModelTypeEnum.OLGA || iModelType == ModelTypeEnum.FlareSysGns ||
									iModelType == ModelTypeEnum.MDCMModel || iModelType == ModelTypeEnum.FlareNet || iModelType == ModelTypeEnum.FlareII ||
									(!bCloseAPlusCase && (iModelType == ModelTypeEnum.APlus || iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusNonSeqModel)))
								{
									if (iModelType == ModelTypeEnum.ACMModel || iModelType == ModelTypeEnum.OLGA)
									{
										CloseAndThenKillHYSYSCase();
									}
									else
									{
										m_CxsCase.KillCase();
									}
								}
								else
								{
									m_CxsCase.CloseCase();
								}
							}
						}
						catch (Exception)
						{
						}
					}
					finally
					{
						// The finally block runs even if closing threw. It waits for the simulator
						// process to end, cleans processes by model file and PID, drops the case,
						// and removes the PID saved in iPID before PID is set to 0.
						sErrMsg = AppUtils.GetModelProcessName((AOLUtils.ModelTypeEnum)ModelType, (AOLUtils.APlusRunType)ApRunType, out sProcessName);
						if (sErrMsg == "" && sProcessName != "")
						{
							AppUtils.WaitForProcessToEnd(sProcessName, PID, out bNoLongerExists, out fWaitTimeInSeconds);
						}
						else
						{
							sErrMsg = "";
						}

						ModelUtils.CleanModelProcessesByModelFilePathNameAndThenByPID((IEngModel)this, ref bProcessesCleaned);
						m_CxsCase = null;

						sErrMsg = ATProcessInfo.RemoveAPID(iPID);
						if (sErrMsg != "")
						{
							if (AppContentBase.m_MessageLevel >= 3)
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);
							}
							sErrMsg = "";
						}

						RTOInitialized = false;
						PID = 0;
					}
				}

				// Runs for every model type, after any type-specific shutdown above.
				EngineDLLAppContent.DeleteModelProcesses(System.IO.Path.Combine(OnDirModelFolder, ModelName), ModelName, (AOLUtils.ModelTypeEnum)m_ModelType,
					default(AOLUtils.APlusRunType), RunModelInRTOMode);

				// Zero baselines make the next CheckMemoryUsage call record fresh readings for the
				// next simulator process.
				m_InitialPrivateMem = 0;
				m_CurrentPrivateMem = 0;
				m_InitialWorkingSet = 0;
				m_CurrentWorkingSet = 0;
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg.Length > 0)
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);
			}
		}

		/// <summary>
		/// Asks the simulator to end its session on a separate thread, then polls every 250 ms for
		/// up to 600 rounds, about 150 s, until the simulator process is gone. If the process is
		/// still there, or if the process check itself fails, the case is killed. An error text is
		/// returned only for an unexpected exception, and the close thread is aborted and cleared
		/// at the exit label in every case.
		/// </summary>
		public string CloseAndThenKillHYSYSCase()
		{
			string sErrMsg = "";
			int iSimulatorPID;
			bool bProcessExists;
			int iMaxLoop = 600;

			try
			{
				iSimulatorPID = m_CxsCase.SimulatorProcessId;
				sErrMsg = AppUtils.ProcessExists(iSimulatorPID, FileNames.ASPENHYSYS, out bProcessExists);
				if (sErrMsg != "")
				{
					try
					{
						m_CxsCase.KillCase();
					}
					catch (Exception)
					{
					}
					sErrMsg = "";
					goto ExitingLine;
				}

				// No process means there is nothing to close.
				if (!bProcessExists)
				{
					goto ExitingLine;
				}

				// The close call runs on its own thread so that a call that does not return cannot
				// hold up the polling below.
				m_CloseCaseThread = new System.Threading.Thread(new System.Threading.ThreadStart(CloseHYSYSDocument));
				m_CloseCaseThread.Start();
				System.Threading.Thread.Sleep(0);

				int iLoop = 0;
				do
				{
					iLoop++;
					System.Threading.Thread.Sleep(250);

					sErrMsg = AppUtils.ProcessExists(iSimulatorPID, FileNames.ASPENHYSYS, out bProcessExists);
					if (sErrMsg != "")
					{
						try
						{
							m_CxsCase.KillCase();
						}
						catch (Exception)
						{
						}
						sErrMsg = "";
						goto ExitingLine;
					}

					if (!bProcessExists)
					{
						goto ExitingLine;
					}
				} while (iLoop < iMaxLoop);

				// The case did not close in time
				try
				{
					m_CxsCase.KillCase();
				}
				catch (Exception)
				{
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:

			if (m_CloseCaseThread != null)
			{
				try
				{
					m_CloseCaseThread.Abort();
				}
				catch (Exception)
				{
				}
				finally
				{
					m_CloseCaseThread = null;
				}
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return sErrMsg;
		}

		/// <summary>
		/// Thread body for CloseAndThenKillHYSYSCase that invokes the KillSession action on
		/// Top.appModel of the case. Exceptions are caught here so that they do not escape the
		/// thread.
		/// </summary>
		private void CloseHYSYSDocument()
		{
			string sErrMsg = "";

			try
			{
				m_CxsCase.InvokeAction("Top.appModel", "KillSession", null);
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
		}

		//Given a Model Object, this routine sets the data for each
		//ModelVar.  It will use the client tag value unless
		//it is a critical variable and the tag value is unacceptable
		//in which case an alternative tag value will be used.

        //Alternate data source tag considerations incorporated 

        private string TagValToArr(string sClientID, ref int ct, AOLUtils.AOLVar xVar, out string ErrMsg)
        {
			// Error Handling

			string sErrMsg = "";
			string sErrMsgTVTA = "";
			string sDataNotReadyMsg;

			AOLUtils.TagInEng xTag;
			AOLUtils.TagInEng xQTag;

			short iTagInUse, iQTT;
			short iTagInUseVarDataType;

			short iQTDT;
			int iTT;
			bool bUsedAltSource = false;

            double r_tempResult;


            short status, iQStatus;
            float value, fQValue;
            string sCValue, sQCValue;
            bool Invalid; 
            bool bnewdata, bQNewData;
            bool bAuxFlag, bQAuxFlag;
            bool bCuroverridden;

			string sVarNameInPG;
			string sVarNamePrefix = "";


            // ct is the caller's slot counter and is advanced once for each variable that has a
            // source tag, so RunModel's later pass must count the same way. The return value
            // carries only unit-conversion and StopModelRun failures, either of which stops the
            // run. ErrMsg carries the client-facing data-not-ready text for StopModelRun.
            // Exceptions are logged with the variable's display name and are not returned.
            ErrMsg = "";

            //**************** Main Code Begins ********

            try
            {
                if (xVar.HasSourceTagAsInput == false)
                {
                    goto ExitingLine;
                }

				// The name is converted back from its database-ready form and stripped of its
				// prefix; it is used only in the data-not-ready message.
				sVarNameInPG = AOLUtils.StringUtils.FromADOReadyString(xVar.Name);
				sErrMsg = AOLUtils.NameUtils.RemoveVarPrefix(ref sVarNameInPG, ref sVarNamePrefix);
				if (sErrMsg.Length > 0)
				{
					goto ExitingLine;
				}

				sDataNotReadyMsg = "Data is not ready for variable (" + sVarNameInPG + ")";

                ct = ct + 1;

				// The source flags for this slot are reset on every call, so they describe only
				// the current read.
				m_arrAltSourceUsed[ct] = false;
				m_arrOverrideTagUsed[ct] = false;

				xTag = AppContentBase.m_dicTIDTagInEng[xVar.SourceTag.ToString()];
				iTagInUse = (short)xTag.TagType;
				iTagInUseVarDataType = xTag.ValueDataType;

                Invalid = false;

                // Validity of the primary tag: a critical variable needs a status of exactly 0,
                // and a non-critical one needs GoodQual to return 1.
                xTag.GetValueAndQuality(xVar.Critical, sClientID, out status,
                    out value, out sCValue, out bnewdata, out bAuxFlag, out bCuroverridden);

                if (xVar.Critical == true)
                {
                    if (status != 0)
                    {
                        Invalid = true;
                    }
                }
                else if (AOLUtils.QualUtils.GoodQual(status) != 1)
                {
                    Invalid = true;
                }

				// A valid but overridden primary tag is swapped for its override tag. That tag's
				// type, data type and limits are used from here on, and the slot records the
				// override.
				if (Invalid == false && bCuroverridden == true)
				{
					iTT = xTag.OverrideTag;
					xTag = null;
					xTag = AppContentBase.m_dicTIDTagInEng[iTT.ToString()];
					iTagInUse = (short)xTag.TagType;
					iTagInUseVarDataType = xTag.ValueDataType;
					m_arrOverrideTagUsed[ct] = bCuroverridden;
				}

                // An invalid primary tag is replaced by the alternate source only when one is
                // configured, i.e. the ID is nonzero, and the alternate passes the same validity
                // test. The alternate's override tag, if it has one, supplies type and limits. If
                // the alternate also fails, the primary tag and its status stay in use and both
                // slot flags stay false.
                if (Invalid == true && xVar.AltSourceTag != 0)
                {
					xQTag = AppContentBase.m_dicTIDTagInEng[xVar.AltSourceTag.ToString()];
					iQTT = (short)xQTag.TagType;
					iQTDT = xQTag.ValueDataType;

					xQTag.GetValueAndQuality(xVar.Critical, sClientID, out iQStatus,
						out fQValue, out sQCValue, out bQNewData, out bQAuxFlag, out bCuroverridden);

					bUsedAltSource = true;

					if (xVar.Critical == true)
					{
						if (iQStatus != 0)
						{
							bUsedAltSource = false;
						}
					}
					else if (AOLUtils.QualUtils.GoodQual(iQStatus) != 1)
					{
						bUsedAltSource = false;
					}

					if (bUsedAltSource)
					{
						xTag = null;
						if (bCuroverridden == true)
						{
							xTag = AppContentBase.m_dicTIDTagInEng[xQTag.OverrideTag.ToString()];
							iTagInUse = (short)xTag.TagType;
							iTagInUseVarDataType = xTag.ValueDataType;
						}
						else
						{
							xTag = xQTag;
							iTagInUse = iQTT;
							iTagInUseVarDataType = iQTDT;
						}
						xQTag = null;

						// The alternate's status, value, text and new-data flag replace those of
						// the primary for all the tests below.
						status = iQStatus;
						value = fQValue;
						bnewdata = bQNewData;
						sCValue = sQCValue;

						m_arrAltSourceUsed[ct] = true;
						m_arrOverrideTagUsed[ct] = bCuroverridden;
					}
                }

                //Analog Type

                if (iTagInUse == (short)TagTypeConst.AnalogType)

                {

                    // For analog tags, a status of 1 or 3 sends the slot through the BadDataFlag
                    // rules and marks it 8, after which numbers are limit-checked. Any other
                    // status copies the tag's value or text and its status straight into the slot.
                    if ((status == 1) || (status == 3)) //Good or substituted

                    {
                        // UseDefaultValue writes the default, converted from the variable's units
                        // to the tag's units, only while the slot still has status 1. Later calls
                        // keep the stored value and only mark the slot 8 again.
                        if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.UseDefaultValue)
                        {

                            if (m_arrVarStatus[ct] == 1)
                            {
                                if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                                {
									sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
									if (sErrMsgTVTA != "")
									{
										goto ExitingLine;
									}
                                    m_arrVarValue[ct] = r_tempResult;
                                }
                                else
                                {
                                    m_arrVarCharVal[ct] = xVar.DefaultCharVal;
                                }
                            }

                            m_arrVarStatus[ct] = 8;
                        }
                        else if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.StopModelRun)
                        {
                            // StopModelRun fails the run only while the slot has status 1. Once
                            // the slot is marked 8, this rule no longer stops a run.
                            if (m_arrVarStatus[ct] == 1)
                            {
                                EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureCybercode77985ClientTriedToRunAndFailedDueToTagNotHavingABBB, sClientID, m_ModelName, xTag.Name));
                                ErrMsg = sDataNotReadyMsg;
								sErrMsgTVTA = ErrMsg;
                                goto ExitingLine;
                            }

                            m_arrVarStatus[ct] = 8;
                        }
                        else if (xVar.BadDataFlag == ((short)(BadDataHandlingOptionEnum.ContinueWithLastValidValue)))
                        {
                            // ContinueWithLastValidValue writes the converted default on every
                            // call, not only the first.
                            if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                            {
								sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
								if (sErrMsgTVTA != "")
								{
									goto ExitingLine;
								}
                                m_arrVarValue[ct] = r_tempResult;
                            }
                            else
                            {
                                m_arrVarCharVal[ct] = xVar.DefaultCharVal;
                            }

                            //keep statuses 7, and 0

                            m_arrVarStatus[ct] = 8;
                        }

                        // Limit check for numbers. Below LLimit, the value becomes LLimit with
                        // status 2 when clamping is on, and otherwise keeps its value with status
                        // 3; the upper check after it follows the same rule. Example: with LLimit
                        // 0 and clamping on, a value of -5 becomes 0 with status 2; without
                        // clamping it stays -5 with status 3.
                        if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                        {
                            if (m_arrVarValue[ct] < xTag.LLimit)
                            {
                                if (xTag.LLimitClampFlag != 0)
                                {
                                    m_arrVarValue[ct] = xTag.LLimit;
                                    m_arrVarStatus[ct] = 2;
                                }
                                else
                                {
                                    m_arrVarStatus[ct] = 3;
                                }
                            }
                            if (m_arrVarValue[ct] > xTag.ULimit)
                            {
                                if (xTag.ULimitClampFlag != 0)
                                {
                                    m_arrVarValue[ct] = xTag.ULimit;
                                    m_arrVarStatus[ct] = 2;
                                }
                                else
                                {
                                    m_arrVarStatus[ct] = 3;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                        {
                            m_arrVarValue[ct] = value;

                        }
                        else
                        {
                            m_arrVarCharVal[ct] = sCValue;
                        }
                        m_arrVarStatus[ct] = status;

                    }

                }

                //Discrete Type
                else if (iTagInUse == (short)TagTypeConst.DiscreteType)
                {
                    // Discrete tags follow exactly the same rules as analog tags above.
                    if ((status == 1 || (status == 3))) //Good or substituted
                    {
                        if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.UseDefaultValue)
                        {
                            if (m_arrVarStatus[ct] == 1)
                            {
                                if (iTagInUseVarDataType == (long)TagValueTypeEnum.NumberTag)
                                {
									sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
									if (sErrMsgTVTA != "")
									{
										goto ExitingLine;
									}
                                    m_arrVarValue[ct] = r_tempResult;
                                }
                                else
                                {
                                    m_arrVarCharVal[ct] = xVar.DefaultCharVal;
                                }
                            }

                            m_arrVarStatus[ct] = 8;
                        }
                        else if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.StopModelRun)
                        {
                            if (m_arrVarStatus[ct] == 1)
                            {
                                EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureCybercode77985ClientTriedToRunAndFailedDueToTagNotHavingABBB, sClientID, m_ModelName, xTag.Name));
                                ErrMsg = sDataNotReadyMsg;
								sErrMsgTVTA = ErrMsg;
                                goto ExitingLine;
                            }

                            m_arrVarStatus[ct] = 8;
                        }
                        else if (xVar.BadDataFlag == ((short)(BadDataHandlingOptionEnum.ContinueWithLastValidValue)))
                        {
                            if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                            {
								sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
								if (sErrMsgTVTA != "")
								{
									goto ExitingLine;
								}
                                m_arrVarValue[ct] = r_tempResult;
                            }
                            else
                            {
                                m_arrVarCharVal[ct] = xVar.DefaultCharVal;
                            }

                            //keep statuses 7, and 0

                            m_arrVarStatus[ct] = 8;
                        }

                        if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                        {
                            if (m_arrVarValue[ct] < xTag.LLimit)
                            {
                                if (xTag.LLimitClampFlag != 0)
                                {
                                    m_arrVarValue[ct] = xTag.LLimit;
                                    m_arrVarStatus[ct] = 2;
                                }
                                else
                                {
                                    m_arrVarStatus[ct] = 3;
                                }
                            }
                            if (m_arrVarValue[ct] > xTag.ULimit)
                            {
                                if (xTag.ULimitClampFlag != 0)
                                {
                                    m_arrVarValue[ct] = xTag.ULimit;
                                    m_arrVarStatus[ct] = 2;
                                }
                                else
                                {
                                    m_arrVarStatus[ct] = 3;
                                }
                            }

                        }

                    }

                    else //status is neither good or bad
                    {
                        if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
                        {
                            m_arrVarValue[ct] = value;
                        }
                        else
                        {
                            m_arrVarCharVal[ct] = sCValue;
                        }
                        m_arrVarStatus[ct] = status;
                    }
                }

                //String Type
                else if (bnewdata && (status!=1) && (status !=3)) //String type
                {

                   // Tags that are neither analog nor discrete come here when they carry new data
                   // and a status other than 1 or 3. The slot gets status 0 and the raw value or
                   // text, and a number is then limit-checked as above.
                   m_arrVarStatus[ct] = 0;
                    
                   if (iTagInUseVarDataType == (long)TagValueTypeEnum.NumberTag)
                   {
                       m_arrVarValue[ct] = value;
                       
                       if (m_arrVarValue[ct] < xTag.LLimit)
                       {
                           if (xTag.LLimitClampFlag != 0)
                           {
                               m_arrVarValue[ct] = xTag.LLimit;
                               m_arrVarStatus[ct] = 2;
                           }
                           else
                           {
                               m_arrVarStatus[ct] = 3;
                           }
                       }

                       if (m_arrVarValue[ct] > xTag.ULimit)
                       {
                           if (xTag.ULimitClampFlag != 0)
                           {
                               m_arrVarValue[ct] = xTag.ULimit;
                               m_arrVarStatus[ct] = 2;
                           }
                           else
                           {
                               m_arrVarStatus[ct] = 3;
                           }
                       }
                   }

                   else
                   {
                       m_arrVarCharVal[ct] = sCValue;
                   }
                           
                }

                else //Invalid quality
                {

                    // Every other case for such tags, including status 1 or 3 or no new data, goes
                    // through the BadDataFlag rules as above; StopModelRun logs a different
                    // message here.
                    if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.UseDefaultValue)
                    {
						if (m_arrVarStatus[ct] == 1)
						{					
							if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
							{
								sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
								if (sErrMsgTVTA != "")
								{
									goto ExitingLine;
								}
								m_arrVarValue[ct] = r_tempResult;
							}
							else
							{
								m_arrVarCharVal[ct] = xVar.DefaultCharVal;
							}
						}
						m_arrVarStatus[ct] = 8;
					}
                    else if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.StopModelRun)
					{
						if (m_arrVarStatus[ct] == 1)
						{
							EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunModelProcedureCybercode77572ClientTriedToRunAndFailedDueToTagNotHavingABBB, sClientID, m_ModelName, xTag.Name));
							ErrMsg = sDataNotReadyMsg;
							sErrMsgTVTA = ErrMsg;
							goto ExitingLine;
						}
						m_arrVarStatus[ct] = 8;
					}
                    else if (xVar.BadDataFlag == (short)BadDataHandlingOptionEnum.ContinueWithLastValidValue)
                    {
						if (iTagInUseVarDataType == (short)TagValueTypeEnum.NumberTag)
						{
							sErrMsgTVTA = EngineDLLAppContent.ConvertUnit(xVar.VarUnitsType, xVar.VariableUnits, xVar.DefaultValue, xTag.UnitType, xTag.SourceUnits, out r_tempResult);
							if (sErrMsgTVTA != "")
							{
								goto ExitingLine;
							}
							m_arrVarValue[ct] = r_tempResult;
						}
						else 
						{
							m_arrVarCharVal[ct] = xVar.DefaultCharVal; 
						}

                        //keep statuses 7, and 0

                        m_arrVarStatus[ct] = 8;
                    }
                }

                // Null text is stored as an empty string, so readers of the text slots never get
                // null for a filled slot.
                if (string.IsNullOrEmpty(m_arrVarCharVal[ct]))
                {
                    m_arrVarCharVal[ct] = "";
                }
                else
                {
                    m_arrVarCharVal[ct] = m_arrVarCharVal[ct].ToString();
                }
            }

            catch (Exception xExc)
            {
                sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
            }
		ExitingLine:
			if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                    string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileRetrieveValueForVariable, 
                    xVar.DisplayName) + "  " + sErrMsg);
            }

            return sErrMsgTVTA;

        }




        /// <summary>
        /// Releases any token still held, then gets a new one from CTKStandAlone for this model
        /// type, run type and dynamic flag and keeps it in m_Cookie. Errors from either call are
        /// logged only when AOLDebug is on and are otherwise dropped.
        /// </summary>
        public void OnSuccessfulModelOpen()
        {
            string ErrMsg = "";

            try
            {
                if (m_Cookie != 0)
                {
                    ErrMsg = AOLServiceDLL.ServiceContent.RTK(ref m_Cookie);
                    if (ErrMsg != "")
                    {
                        if (AOLUtils.AOLDebug.IsAOLDebug())
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);
                        }
                        ErrMsg = "";
                    }
                }

                // Cleared even if the release reported an error, so the old token is not passed to
                // RTK again.
                m_Cookie = 0;

				// Application Monitoring Section
				ErrMsg = AOLServiceDLL.ServiceContent.CTKStandAlone((AOLUtils.ModelTypeEnum)ModelType,
					(AOLUtils.APlusRunType)m_ApRunType, m_IsDynamicCase, ref m_Cookie);

                if (ErrMsg != "")
                {
                    if (AOLUtils.AOLDebug.IsAOLDebug())
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);
                    }
                    ErrMsg = "";
                }
            }
            catch (Exception e)
            {
                ErrMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (ErrMsg.Length > 0)
            {
                ErrMsg = ErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
            }
        }

        /// <summary>
        /// Releases the token only when the simulator handle for this model type is gone: AMObj for
        /// AU models, m_APEOCom for APlus types in Online run type, and m_CxsCase for all others. A
        /// LoadOnce model whose simulator stays loaded keeps its token for the next run. A model
        /// type of 0 or less is logged as unexpected.
        /// </summary>
        public void OnRunnerExit(string sClientID)
        {
            string ErrMsg = "";
			AOLUtils.ModelTypeEnum iModelType;
			AOLUtils.APlusRunType iAPType;

			bool bNeedAMObj = false;

            try
            {
                if (m_Cookie != 0)
                {
					iModelType = (AOLUtils.ModelTypeEnum)m_ModelType;
					iAPType = (AOLUtils.APlusRunType)m_ApRunType;

					if ((int)iModelType <= 0)
					{
						ErrMsg = string.Format(AOLLocalization.Properties.Resources.UnexpectedModelTypeEncountered, iModelType.ToString());
						// There is no other better choice than the following.
						goto ExitingLine;
					}

					if (iModelType == AOLUtils.ModelTypeEnum.AUModel)
					{
						if (AMObj == null)
						{
							bNeedAMObj = true;
						}
					}
					else if (iAPType == AOLUtils.APlusRunType.Online &&
						(iModelType == AOLUtils.ModelTypeEnum.APlusModel || iModelType == AOLUtils.ModelTypeEnum.APlusNonSeqModel || iModelType == AOLUtils.ModelTypeEnum.APlus))
					{
						if (m_APEOCom == null)
						{
							bNeedAMObj = true;
						}
					}
					else if (m_CxsCase == null)
					{
						bNeedAMObj = true;
					}

					if (ErrMsg == "" && bNeedAMObj == true)
					{
						ErrMsg = AOLServiceDLL.ServiceContent.RTK(ref m_Cookie);
						m_Cookie = 0;
						if (ErrMsg != "")
						{
							if (AOLUtils.AOLDebug.IsAOLDebug())
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);
							}
							ErrMsg = "";
						}
					}
                }
            }
            catch (Exception e)
            {
                ErrMsg = e.Message + "\r\n" + e.StackTrace;
            }

		ExitingLine:

			if (ErrMsg.Length > 0)
            {
                ErrMsg = ErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
            }


        }
        /// <summary>
        /// Releases the token if one is held, whatever the simulator's state; release errors are
        /// logged only when AOLDebug is on.
        /// </summary>
        public void RTK()
        {
            string ErrMsg = "";

            try
            {
                if (m_Cookie != 0)
                {
                    ErrMsg = AOLServiceDLL.ServiceContent.RTK(ref m_Cookie);
                    m_Cookie = 0;
                    if (ErrMsg != "")
                    {
                        if (AOLUtils.AOLDebug.IsAOLDebug())
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);
                        }
                        ErrMsg = "";
                    }
                }
            }
            catch (Exception e)
            {
                ErrMsg = e.Message + "\r\n" + e.StackTrace;
            }

            if (ErrMsg.Length > 0)
            {
                ErrMsg = ErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
            }
        }

		/// <summary>
		/// Parses m_ObjectList into the subflowsheet lists, the uppercased top-level set and the
		/// variable-prefix list. Run it before GetVariableType or SetHEOBlockNameMapping, which
		/// read those lists.
		/// </summary>
		public string SetHYSYSEOSubflowsheetListAndHEOVarPrefixList()
		{
			string sErrMsg = "";

			try
			{
				sErrMsg = HYSYSModelUtils.SetHYSYSEOSubflowsheetListAndHEOVarPrefixList(m_ObjectList, ref m_lstHEOSubflowsheet,
					ref m_lstHEOTopLevelSubflowsheet, ref m_hsHEOTopLevelSubflowsheetU, ref m_lstHEOVarPrefix);
				if (sErrMsg != "")
				{

				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return sErrMsg;

		}


		/// <summary>
		/// Classifies a variable display name using the prefix list. If the call throws before
		/// assigning them, the outputs keep their defaults: Integer and an empty top-level name.
		/// </summary>
		public string GetVariableType(string sVariableDisplayName, out AOLUtils.VariableTypeEnum iVariableType, out string sHEOTopLevelSubflowsheetName)
		{
			string sErrMsg = "";

			iVariableType = AOLUtils.VariableTypeEnum.Integer;
			sHEOTopLevelSubflowsheetName = "";

			try
			{
				sErrMsg = HYSYSModelUtils.GetVariableType(ModelType, ApRunType, m_lstHEOVarPrefix,
					sVariableDisplayName, out iVariableType, out sHEOTopLevelSubflowsheetName);

				if (sErrMsg != "")
				{

				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return sErrMsg;
		}

		/// <summary>
		/// Deletes this model's dynamic-model baseline text file under OnLinePath if the file
		/// exists. A failed delete is ignored, while a failure to build the path is logged.
		/// </summary>
		public void DeleteDynamicModelBaselineTextFile()
		{
			string sErrMsg = "";
			string sTextFilePathName;

			try
			{
				sErrMsg = FileFolderUtils.DynamicModelBaselineTextFilePathName(m_OnLinePath, m_ModelName, out sTextFilePathName);
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

				try
				{
					if (File.Exists(sTextFilePathName))
					{
						File.Delete(sTextFilePathName);
					}
				}
				catch
				{
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:
			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);

			}

			return;
		}

		/// <summary>
		/// Discards both name maps and rebuilds them from the loaded case for every subflowsheet in
		/// m_lstHEOSubflowsheet, so the case must be loaded and the subflowsheet list filled first.
		/// The inner dictionaries are cleared before the outer ones are dropped.
		/// </summary>
		public string SetHEOBlockNameMapping()
		{
			string sErrMsg = "";

			try
			{
				if (m_dicHEOSubflowsheetPathUDicBlockNameUBlockName != null)
				{
					foreach (KeyValuePair<string, Dictionary<string, string>> xSP in m_dicHEOSubflowsheetPathUDicBlockNameUBlockName)
					{
						xSP.Value.Clear();
					}
					m_dicHEOSubflowsheetPathUDicBlockNameUBlockName.Clear();
					m_dicHEOSubflowsheetPathUDicBlockNameUBlockName = null;
				}

				if (m_dicHEOSubflowsheetPathUDicStreamNameUStreamName != null)
				{
					foreach (KeyValuePair<string, Dictionary<string, string>> xSP in m_dicHEOSubflowsheetPathUDicStreamNameUStreamName)
					{
						xSP.Value.Clear();
					}
					m_dicHEOSubflowsheetPathUDicStreamNameUStreamName.Clear();
					m_dicHEOSubflowsheetPathUDicStreamNameUStreamName = null;
				}

				sErrMsg = HYSYSModelUtils.SetHEOBlockStreamNameMapping(m_CxsCase, m_lstHEOSubflowsheet,
					out m_dicHEOSubflowsheetPathUDicBlockNameUBlockName, out m_dicHEOSubflowsheetPathUDicStreamNameUStreamName);
				if (sErrMsg != "")
				{

				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return sErrMsg;

		}

		/// <summary>
		/// Looks the name up first among the unit operations of the uppercased parent path, then
		/// among its streams; for parent Sub1 the keys are SUB1.UNITOPS and SUB1.STREAMS, and the
		/// OOMF name is used as given. A name found in neither map, a missing path, or maps not yet
		/// built all end in a caught exception and an error return, with bIsBlockName left true.
		/// </summary>
		public string GetUnitOpOrStreamNameFromOOMFName(string sParentPath, string sOOMFBlockOrStreamName, out string sHUnitOpOrStreamName, out bool bIsBlockName)
		{
			string sErrMsg = "";
			string sPath;

			sHUnitOpOrStreamName = "";
			bIsBlockName = true;

			try
			{
				sPath = sParentPath.ToUpper() + ".UNITOPS";
				if (m_dicHEOSubflowsheetPathUDicBlockNameUBlockName[sPath].ContainsKey(sOOMFBlockOrStreamName))
				{
					sHUnitOpOrStreamName = m_dicHEOSubflowsheetPathUDicBlockNameUBlockName[sPath][sOOMFBlockOrStreamName];
				}
				else
				{
					sPath = sParentPath.ToUpper() + ".STREAMS";
					sHUnitOpOrStreamName = m_dicHEOSubflowsheetPathUDicStreamNameUStreamName[sPath][sOOMFBlockOrStreamName];
					bIsBlockName = false;
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}
			if (sErrMsg != "")
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return sErrMsg;
		}

		/// <summary>
		/// Tells the caller whether a resident simulator has grown enough to be unloaded. Only
		/// LoadOnce models with a known PID are checked, and APlus types in Online run type are
		/// skipped. The first reading after a reset becomes the baseline, and later readings are
		/// divided by it. For example, a baseline of 200000 KB and a current 500000 KB give a ratio
		/// of 2.5.
		/// </summary>
		public string CheckMemoryUsage(out bool bShouldUnload)
		{
			string sErrMsg = "";
			string sMessage;
			AOLUtils.ModelTypeEnum iModelType;
			string sModelProcessName = "";
			double dPrivateMemSizeInKB, dWorkingSetInKB;
			double dPrivateMemGrowthRatio;
			double dWorkingSetInMBGrowthRatio = 0;
            bool bDebug = false;

            bShouldUnload = false;

			try
			{
				if (!m_LoadOnce || m_App_PID == 0)
				{
					// Only resident simulator process should be checked
					goto ExitingLine;
				}

				iModelType = (AOLUtils.ModelTypeEnum)ModelType;
				AOLUtils.APlusRunType iAPType = (AOLUtils.APlusRunType)m_ApRunType;

				if (iAPType == AOLUtils.APlusRunType.Online &&
					(iModelType == AOLUtils.ModelTypeEnum.APlusModel || iModelType == AOLUtils.ModelTypeEnum.APlusNonSeqModel || iModelType == AOLUtils.ModelTypeEnum.APlus))
				{
					// No APlus process needs to be checked.
					goto ExitingLine;
				}


				sErrMsg = TypeUtils.GetProcessNameWOExt(iModelType, iAPType, out sModelProcessName);
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

				if (string.IsNullOrWhiteSpace(sModelProcessName))
				{
					// Do not create noise
					goto ExitingLine;
				}

				sErrMsg = AppUtils.GetExecutablePrivateMemSize(sModelProcessName, m_App_PID, out dPrivateMemSizeInKB, out dWorkingSetInKB);
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

                // Debug logging is on only when MaximumSimulatorMemoryGrowth.txt exists in the
                // project top folder and the message level is 3 or more.
                bDebug = File.Exists(Path.Combine(AppContentBase.ProjectTopDir, "MaximumSimulatorMemoryGrowth.txt"));
                if (bDebug && AppContentBase.m_MessageLevel >= 3)
                {
                    sMessage = string.Format(AOLLocalization.Properties.Resources.PrivateMemoryInKBWorkingSetInKB
                        , dPrivateMemSizeInKB.ToString(StringUtils.DigitalFormat), dWorkingSetInKB.ToString(StringUtils.DigitalFormat));
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
                }

				// A baseline at or below 1e-15 counts as unset, which is what TerminateApp's reset
				// to 0 produces.
				if (m_InitialPrivateMem <= 1e-15 || m_InitialWorkingSet <= 1e-15)
				{
					m_InitialPrivateMem = dPrivateMemSizeInKB;
					m_InitialWorkingSet = dWorkingSetInKB;

                    // Debug messages are only given when the file can be found.
                    bDebug = File.Exists(Path.Combine(AppContentBase.ProjectTopDir, "MaximumSimulatorMemoryGrowth.txt"));

                    if (bDebug && AppContentBase.m_MessageLevel >= 3)
                    {
                        sMessage = string.Format(AOLLocalization.Properties.Resources.InitialPrivateMemoryInKBInitialWorkingSetInKB, m_InitialPrivateMem.ToString(StringUtils.DigitalFormat), m_InitialWorkingSet.ToString(StringUtils.DigitalFormat));
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
                    }
				}
				else
				{
					m_CurrentPrivateMem = dPrivateMemSizeInKB;
					m_CurrentWorkingSet = dWorkingSetInKB;

					dPrivateMemGrowthRatio = m_CurrentPrivateMem / m_InitialPrivateMem;
					dWorkingSetInMBGrowthRatio = m_CurrentWorkingSet / m_InitialWorkingSet;

                    if (bDebug && AppContentBase.m_MessageLevel >= 3)
                    {
                        sMessage = string.Format(AOLLocalization.Properties.Resources.GrowthInPrivateMemoryGrowthInWorkingSet, dPrivateMemGrowthRatio.ToString(StringUtils.DigitalFormat), dWorkingSetInMBGrowthRatio.ToString(StringUtils.DigitalFormat));
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
                    }

					// Either ratio alone can trigger the unload, though the message reports only
					// the private-memory ratio.
					bShouldUnload = dPrivateMemGrowthRatio > AOLConstants.MaxSimulatorMemGrowth || dWorkingSetInMBGrowthRatio > AOLConstants.MaxSimulatorMemGrowth;
					if (bShouldUnload && AppContentBase.m_MessageLevel >= 3)
					{
						sMessage = string.Format(AOLLocalization.Properties.Resources.MemoryUsageForModelHasGrownTimesTheModelWillBeUnloaded, m_ModelName, dPrivateMemGrowthRatio.ToString(StringUtils.DigitalFormat));
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
					}
				}

			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (sErrMsg != "")
			{
				sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return sErrMsg;
		}

        #endregion

        #region Variables, Attributes and Methods used for Post Run Post Cycle and Various RunIndicator Features

		/// <summary>
		/// With the project-wide schedule on, sets the reset-after-run tag to 0. Only if that tag
		/// is configured and was set, it then outputs the pre-run indicator tags: through
		/// OutputDataForRTO for case 1 in RTO mode and through OutputData otherwise. Errors are
		/// logged, sent to client panels and returned.
		/// </summary>
		public string PreRunActions()
		{
			string sErrMsg = "";

			try
			{
				if (!EngineDLLAppContent.m_UseProjectWideSchedule)
				{
					goto ExitingLine;
				}

				bool bOutputRT;
				sErrMsg = SetValueForTagToResetAfterSuccessfulRun(0, out bOutputRT);
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

				if (bOutputRT)
				{
					if (RunsInRTOMode())
					{
						EngineDLLAppContent.OutputDataForRTO(this, m_hsPreRunIndicatorTID, 1);
					}
					else
					{
						EngineDLLAppContent.OutputData(this, m_hsPreRunIndicatorTID, null);
					}
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (sErrMsg.Length > 0)
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();

				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);

				EngineDLLAppContent.MessageToClientPanels(sErrMsg);
			}

			return sErrMsg;
		}

		/// <summary>
		/// With the project-wide schedule on, copies the success counter, the date and time of the
		/// last success and the run status into their tags, then sets the reset-after-run tag to 1.
		/// A tag ID of 0 skips that value; a nonzero ID missing from m_dicTIDTagInEng stops the
		/// method with an error. Values are only stored in the tags here; nothing is output.
		/// </summary>
		public string PostSuccessfulRunIndicatorsToTagValues()
		{
			string ErrMsg = "";

			try
			{
				if (!EngineDLLAppContent.m_UseProjectWideSchedule)
				{
					goto ExitingLine;
				}

				ErrMsg = NumConsecutiveSuccRunsToTagValue();
				if (ErrMsg != "")
				{
					goto ExitingLine;
				}

				int iTID = DateOfLastSuccessfulRunTID;
				string sTID;

				int iTID2 = TimeOfLastSuccessfulRunTID;
				string sTID2;

				if (iTID != 0 || iTID2 != 0)
				{
					if (iTID != 0)
					{
						sTID = iTID.ToString();
						if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID))
						{
							ErrMsg = string.Format(AOLLocalization.Properties.Resources.TheTagIDOfTheTagForStoringTheDateOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary
								, sTID, ModelName, "m_dicTIDTagInEng");
							goto ExitingLine;
						}
						// Only value object "0" of the tag is written.
						AppContentBase.m_dicTIDTagInEng[sTID].ValueObjects["0"].Value = m_DateOfLastSuccessfulRun;
					}

					if (iTID2 != 0)
					{
						sTID2 = iTID2.ToString();
						if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID2))
						{
							ErrMsg = string.Format(AOLLocalization.Properties.Resources.TheTagIDOfTheTagForStoringTheTimeOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary
								, sTID2, ModelName, "m_dicTIDTagInEng");
							goto ExitingLine;
						}
						AppContentBase.m_dicTIDTagInEng[sTID2].ValueObjects["0"].Value = m_TimeOfLastSuccessfulRun;
					}
				}

				ErrMsg = NumConsecutiveSuccRunsToTagValue();
				if (ErrMsg != "")
				{
					goto ExitingLine;
				}

				ErrMsg = RunStatusToTagValue();
				if (ErrMsg != "")
				{
					goto ExitingLine;
				}

				bool bValueChanged;
				ErrMsg = SetValueForTagToResetAfterSuccessfulRun(1, out bValueChanged);
				if (ErrMsg != "")
				{

				}

			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();

				// Heavy traffic message here
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,ErrMsg, true);
				EngineDLLAppContent.MessageToClientPanels(ErrMsg);
			}

			return ErrMsg;
		}


		/// <summary>
		/// Writes dValue into value object "0" of the tag whose ID is TagToResetAfterSuccRunTID.
		/// bValueSet is true only when the write happens: an ID of 0 returns false with no error,
		/// and an unknown ID returns false with an error. PreRunActions passes 0 and the success
		/// path passes 1.
		/// </summary>
		public string SetValueForTagToResetAfterSuccessfulRun(double dValue, out bool bValueSet)
		{
			string ErrMsg = "";
			bValueSet = false;

			try
			{
				int iTID = TagToResetAfterSuccRunTID;
				if (iTID == 0)
				{
					goto ExitingLine;
				}

				string sTID = iTID.ToString();
				if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID))
				{
					ErrMsg = string.Format(AOLLocalization.Properties.Resources.TheTagIDOfTheTagToResetAfterSuccessfulRunForModelDoesNotExistInDictionary
						, sTID, ModelName, "m_dicTIDTagInEng");
					goto ExitingLine;
				}

				AppContentBase.m_dicTIDTagInEng[sTID].ValueObjects["0"].Value = dValue;
				bValueSet = true;
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return ErrMsg;
		}

		/// <summary>
		/// Records a failed run. The status becomes RunConvergenceFail or RunFail, or their
		/// standalone forms for a dynamic case, and the success counter goes back to 0 whether or
		/// not the project-wide schedule is on. With the schedule on, the counter and status are
		/// also written to their tags and output.
		/// </summary>
		public string PostFailedRunActions(ModelRunStatusEnum iModelRunStatus, short iCase)
		{
			string sErrMsg = "";

			try
			{
				if (IsDynamicCase)
				{
					if (iModelRunStatus == ModelRunStatusEnum.RunConvergenceFail)
					{
						ModelRunStatus = ModelRunStatusEnum.StandaloneRunAndConvergenceFail;
					}
					else
					{
						ModelRunStatus = ModelRunStatusEnum.StandaloneRunFail;
					}
				}
				else
				{
					if (iModelRunStatus == ModelRunStatusEnum.RunConvergenceFail)
					{
						ModelRunStatus = ModelRunStatusEnum.RunConvergenceFail;
					}
					else
					{
						ModelRunStatus = ModelRunStatusEnum.RunFail;
					}
				}

				m_NumConsecutiveSuccRuns = 0;

				if (!EngineDLLAppContent.m_UseProjectWideSchedule)
				{
					goto ExitingLine;
				}

				sErrMsg = NumConsecutiveSuccRunsToTagValue();
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

				sErrMsg = RunStatusToTagValue();
				if (sErrMsg != "")
				{
					goto ExitingLine;
				}

				// In RTO mode only the counter and status tags with positive IDs are output, for
				// the given case; otherwise the pre-run indicator set is output.
				if (RunsInRTOMode())
				{
					HashSet<int> hsTID = new HashSet<int>();

					int iTID;

					iTID = m_NumConsecutiveSuccRunsTID;
					if (iTID > 0 && !hsTID.Contains(iTID))
					{
						hsTID.Add(iTID);
					}

					iTID = m_ModelRunStatusTID;
					if (iTID > 0 && !hsTID.Contains(iTID))
					{
						hsTID.Add(iTID);
					}

					EngineDLLAppContent.OutputDataForRTO(this, hsTID, iCase);
				}
				else
				{
					EngineDLLAppContent.OutputData(this, m_hsPreRunIndicatorTID, null);
				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:



			if (sErrMsg.Length > 0)
			{
				sErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();

				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);

				EngineDLLAppContent.MessageToClientPanels(sErrMsg);
			}

			return sErrMsg;
		}

		/// <summary>
		/// Copies the counter into value object "0" of its tag. An ID of 0 does nothing and an
		/// unknown ID is an error.
		/// </summary>
		public string NumConsecutiveSuccRunsToTagValue()
		{
			string ErrMsg = "";

			try
			{
				int iTID = NumConsecutiveSuccRunsTID;
				if (iTID == 0)
				{
					goto ExitingLine;
				}

				string sTID = iTID.ToString();
				if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID))
				{
					ErrMsg = string.Format(AOLLocalization.Properties.Resources.TheTagIDOfTheTagForStoringTheConsecutiveNumberOfSuccessfulRunsForModelDoesNotExistInDictiBBB
						, sTID, ModelName, "m_dicTIDTagInEng");

					goto ExitingLine;
				}

				AppContentBase.m_dicTIDTagInEng[sTID].ValueObjects["0"].Value = m_NumConsecutiveSuccRuns;
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return ErrMsg;

		}

		/// <summary>
		/// Stores the numeric value of m_ModelRunStatus in value object "0" of the status tag, with
		/// IDs of 0 and unknown IDs handled the same way as for the counter.
		/// </summary>
		private string RunStatusToTagValue()
		{
			string ErrMsg = "";

			try
			{
				int iTID = ModelRunStatusTID;
				if (iTID == 0)
				{
					goto ExitingLine;
				}

				string sTID = iTID.ToString();
				if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID))
				{
					ErrMsg = string.Format(AOLLocalization.Properties.Resources.TheTagIDOfTheTagForStoringModelRunStatusForModelDoesNotExistInDictionary
						, sTID, ModelName, "m_dicTIDTagInEng");
					goto ExitingLine;
				}

				AppContentBase.m_dicTIDTagInEng[sTID].ValueObjects["0"].Value = (double)(m_ModelRunStatus);
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "."

					+ System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return ErrMsg;

		}


		/// <summary>
		/// With the project-wide schedule on and a positive PostRunWait, announces the wait and
		/// then blocks the calling thread until it ends. It stops early when
		/// m_EndPostModelSuccRunPostCycleWaiting is set or SigApoWakeUp reads exactly 1, checked
		/// every 250 ms. Example: PostRunWait 1.5 with units 0 is 5400 s, i.e. 0.0625 days added to
		/// the current OLE date.
		/// </summary>
		public string WaitAfterSuccesfulRun()
		{
			string ErrMsg = "";
			double dPostRunWaitInSeconds;
			string sMessage;
			double dContinueTime, dTimeoutInDays;
			// Starts far from 1, so with m_DMaster null the loop runs until the time is up or the
			// end flag is set.
			float fWakeUpMe = 1e+35f;

			try
			{
				if (!EngineDLLAppContent.m_UseProjectWideSchedule)
				{
					goto ExitingLine;
				}

				if (PostRunWait <= 0.0)
				{
					goto ExitingLine;
				}

				if (PostRunWaitUnits == 0)
				{
					dPostRunWaitInSeconds = PostRunWait * 3600.0;
					sMessage = string.Format(AOLLocalization.Properties.Resources.WaitForHourSAfterSuccessfulModelRun, PostRunWait.ToString(StringUtils.DigitalFormat));

				}
				else if (PostRunWaitUnits == 1)
				{
					dPostRunWaitInSeconds = PostRunWait * 60.0;
					sMessage = string.Format(AOLLocalization.Properties.Resources.WaitForMinuteSAfterSuccessfulModelRun, PostRunWait.ToString(StringUtils.DigitalFormat));
				}
				else
				{
					dPostRunWaitInSeconds = PostRunWait;
					sMessage = string.Format(AOLLocalization.Properties.Resources.WaitForSecondSAfterSuccessfulModelRun, PostRunWait.ToString(StringUtils.DigitalFormat));
				}

				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMessage, true);
				EngineDLLAppContent.MessageToClientPanels(sMessage);

				if (EngineDLLAppContent.m_EndPostModelSuccRunPostCycleWaiting)
				{
					goto ExitingLine;
				}


				dTimeoutInDays = dPostRunWaitInSeconds / 24.0 / 3600.0;
				dContinueTime = DateTime.Now.ToOADate() + dTimeoutInDays;

				while (DateTime.Now.ToOADate() < dContinueTime)
				{
					if (EngineDLLAppContent.m_EndPostModelSuccRunPostCycleWaiting)
					{
						break;
					}

					if (AppContentBase.m_DMaster != null)
					{
						// A failed read is logged and the wait goes on with the last value read.
						ErrMsg = AppContentBase.m_DMaster.ReadSig("SigApoWakeUp", ref fWakeUpMe);
						if (ErrMsg != "")
						{
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
							EngineDLLAppContent.MessageToClientPanels(ErrMsg);
							ErrMsg = "";
						}
					}

					if (fWakeUpMe == 1f)
					{
						break;
					}

					System.Threading.Thread.Sleep(250);
				}
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}


		ExitingLine:

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

			}

			return ErrMsg;
		}

		/// <summary>
		/// Counts the success, records the current date and time, and picks the status. For
		/// ACMModel, OLGA and the three APlus types, FullConvergence gives FullCaseSuccess and any
		/// other convergence gives Case2Success. All other types always get Case2Success, and a
		/// dynamic case gets the standalone form of each. The indicators are then written to their
		/// tags.
		/// </summary>
		public string SetModelRunStatusToSuccessful(ConvergenceStatusEnum iConvergenceStatus)
		{

			string ErrMsg = "";

			string sDCSDate = "";
			string sDCSTime = "";

			try
			{
				m_NumConsecutiveSuccRuns++;

				// AOLDcsDTm fills the date and time fields by reference, so the tags written below
				// get this run's values.
				AOLTime.AOLDcsDTm(0, ref m_DateOfLastSuccessfulRun, ref m_TimeOfLastSuccessfulRun, ref sDCSDate, ref sDCSTime);

				if (ModelType == (short)ModelTypeEnum.ACMModel || ModelType == (short)ModelTypeEnum.OLGA || ModelType == (short)ModelTypeEnum.APlus ||
					ModelType == (short)ModelTypeEnum.APlusModel || ModelType == (short) ModelTypeEnum.APlusNonSeqModel)
				{
					if (iConvergenceStatus == ConvergenceStatusEnum.PartialConvergence)
					{
						if (IsDynamicCase)
						{
							m_ModelRunStatus = ModelRunStatusEnum.StandAloneCase2Success;
						}
						else
						{
							m_ModelRunStatus = ModelRunStatusEnum.Case2Success;
						}
					}
					else if (iConvergenceStatus == ConvergenceStatusEnum.FullConvergence)
					{
						if (IsDynamicCase)
						{
							m_ModelRunStatus = ModelRunStatusEnum.StandaloneFullCaseSuccess;
						}
						else
						{
							m_ModelRunStatus = ModelRunStatusEnum.FullCaseSuccess;
						}
					}
					else
					{
						if (IsDynamicCase)
						{
							m_ModelRunStatus = ModelRunStatusEnum.StandAloneCase2Success;
						}
						else
						{
							m_ModelRunStatus = ModelRunStatusEnum.Case2Success;
						}
					}
				}
				else
				{
					if (IsDynamicCase)
					{
						m_ModelRunStatus = ModelRunStatusEnum.StandAloneCase2Success;
					}
					else
					{
						m_ModelRunStatus = ModelRunStatusEnum.Case2Success;
					}
				}

				ErrMsg = PostSuccessfulRunIndicatorsToTagValues();
				if (ErrMsg != "")
				{
				}
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (ErrMsg.Length > 0)
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return ErrMsg;
		}

        #endregion

        #region Variables, Attributes and Methods used for reporting

		/// <summary>
		/// Output tag-ID sets per case and for ramps. Initialize creates them empty before any of
		/// these properties or ClearEOOutputTIDHashSets can be used, and they are shared by
		/// reference through the properties below.
		/// </summary>
		public HashSet<int> m_hsCase1OutputTID;
		public HashSet<int> m_hsCase2OutputTID;
		public HashSet<int> m_hsFullCaseOutputTID;
		public HashSet<int> m_hsCase1FormulaOutputTID;
		public HashSet<int> m_hsCase2FormulaOutputTID;
		public HashSet<int> m_hsFullCaseFormulaOutputTID;
		public HashSet<int> m_hsRampOutputTID;
		public HashSet<int> m_hsRampFormulaOutputTID;
		public HashSet<int> m_hsRampActualOutputTID;
		public HashSet<int> m_hsRampActualFormulaOutputTID;

		/// <summary>
		/// Signal dictionary filled by SignalUtils.InitializeSignalDictionary during Initialize;
		/// GetTIDBySigName looks it up with the uppercased name.
		/// </summary>
		public Dictionary<string, AOLSignal> m_dicSigNameUAOLSingal;

		public HashSet<int> HsCase1OutputTID
		{
			get { return m_hsCase1OutputTID; }
		}

		public HashSet<int> HsCase2OutputTID
		{
			get { return m_hsCase2OutputTID; }
		}

		public HashSet<int> HsFullCaseOutputTID
		{
			get { return m_hsFullCaseOutputTID; }
		}


		public HashSet<int> HsCase1FormulaOutputTID
		{
			get { return m_hsCase1FormulaOutputTID; }
		}

		public HashSet<int> HsCase2FormulaOutputTID
		{
			get { return m_hsCase2FormulaOutputTID; }
		}

		public HashSet<int> HsFullCaseFormulaOutputTID
		{
			get { return m_hsFullCaseFormulaOutputTID; }
		}

		public HashSet<int> HsRampOutputTID
		{
			get { return m_hsRampOutputTID; }
		}

		public HashSet<int> HsRampFormulaOutputTID
		{
			get { return m_hsRampFormulaOutputTID; }
		}

		public HashSet<int> HsRampActualOutputTID
		{
			get { return m_hsRampActualOutputTID; }
		}

		public HashSet<int> HsRampActualFormulaOutputTID
		{
			get { return m_hsRampActualFormulaOutputTID; }
		}

		/// <summary>
		/// Empties the case, full-case and ramp-actual output sets and their formula sets;
		/// m_hsRampOutputTID and m_hsRampFormulaOutputTID keep their contents.
		/// </summary>
		public string ClearEOOutputTIDHashSets()
		{
			string ErrMsg = "";

			try
			{
				m_hsCase1OutputTID.Clear();
				m_hsCase2OutputTID.Clear();
				m_hsFullCaseOutputTID.Clear();
				m_hsCase1FormulaOutputTID.Clear();
				m_hsCase2FormulaOutputTID.Clear();
				m_hsFullCaseFormulaOutputTID.Clear();

				m_hsRampActualOutputTID.Clear();
				m_hsRampActualFormulaOutputTID.Clear();
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (ErrMsg != "")
			{
				ErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +

				System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return ErrMsg;

		}

		// Given a signal name, this routine returns the corresponding tag ID,
		// if a TID can be found.
		public string GetTIDBySigName(string sSigName, out int iTID)
		{
			string ErrMsg = "";
			string sSigNamePlus;
			iTID = 0;

			try
			{
				// The name is uppercased before the lookup. An unknown name returns an error and
				// leaves iTID at 0.
				sSigNamePlus = sSigName.ToUpper();

				if (!m_dicSigNameUAOLSingal.ContainsKey(sSigNamePlus))
				{
					ErrMsg = string.Format(AOLLocalization.Properties.Resources.UnknownSignalNameEncountered, sSigName);
					goto ExitingLine;
				}

				iTID = m_dicSigNameUAOLSingal[sSigNamePlus].TID;
			}
			catch (Exception xExc)
			{
				ErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:
			if (ErrMsg.Length > 0)
			{
				ErrMsg = ErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}
			return ErrMsg;
		}
        #endregion

        #region Variables, Methods, and attributes for older simulators (A-Plus)
        private APConnect.APEngConnect m_APEOCom = null;
        public APConnect.APEngConnect APEOCom
        {
            get { return m_APEOCom; }
            set { m_APEOCom = value; }
        }

        private ASCClassLib380.ASCSimulation m_SimEng = null;
        public ASCClassLib380.ASCSimulation SimEng
        {
            get { return m_SimEng; }
            set { m_SimEng = value; }
        }

        private APSERVERDLLLib.IAPServerRte m_APServer = null;
        public APSERVERDLLLib.IAPServerRte APServer
        {
            get { return m_APServer; }
            set { m_APServer = value; }
        }

		/// <summary>
		/// Releases the server, simulation and connection objects by calling
		/// Marshal.ReleaseComObject until it reports a count of 0, then sets each reference to
		/// null. The simulation object is released only when m_APlusInternalVersion equals
		/// VersionHelper.InternalVersion. Last, it waits for the FileNames.APCONSVR process with ID
		/// m_ApConSvrPID to end. A null m_APEOCom is what OnRunnerExit reads as the simulator being
		/// gone.
		/// </summary>
		public void FreeUpAPEO()
		{
            // Now, really free it up.
			string sErrMsg = "";

			try
			{
				if (m_APServer != null)
				{
					while (System.Runtime.InteropServices.Marshal.ReleaseComObject(m_APServer) != 0) ;
					m_APServer = null;
				}

				if (EngineDLLAppContent.m_APlusInternalVersion == VersionHelper.InternalVersion)
				{
					if (m_SimEng != null)
					{
						while (System.Runtime.InteropServices.Marshal.ReleaseComObject(m_SimEng) != 0) ;
						m_SimEng = null;
					}
				}

				if (m_APEOCom != null)
				{
					while (System.Runtime.InteropServices.Marshal.ReleaseComObject(m_APEOCom) != 0) ;
					m_APEOCom = null;
				}

				bool bNoLongerExists;
				float fWaitTimeInSeconds;
				AppUtils.WaitForProcessToEnd(FileNames.APCONSVR, EngineDLLAppContent.m_ApConSvrPID,
					out bNoLongerExists, out fWaitTimeInSeconds);
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg.Length > 0)
			{
				sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sErrMsg, true);
			}

			return;
		}

		#endregion
		#region Variables, Methods, and attributes for Old-Style OnLine History ( was Collection based )
		private ModelHistory m_MHistory;
		public ModelHistory MHistory
		{
			get { return m_MHistory; }
		}
		// New Variables and Properties for Old-Style OnLine History (collection egnostic)
		private Collection m_EOHistCol;

		public Collection EOHistCol
		{
			get { return m_EOHistCol; }
			set { m_EOHistCol = value; }
		}

		private Collection m_RmpCol;
		public Collection RmpCol
		{
			get { return m_RmpCol; }
		}
        #endregion

        #region Variables, Methods and Attributes Used for RTO Cases
        private Collection m_RTOCaseCol;
		public Collection RTOCaseCol
		{
			get { return m_RTOCaseCol; }
		}
		/// <summary>
		/// Rebuilds m_RTOCaseCol with three RTOCase objects keyed "1", "2" and "3". Each gets its
		/// solution mode, flag, timeout, journal files and command from this model; cases 1 and 2
		/// also get DCS, parameter and VC journal files, while case 3 gets only the full-case ones.
		/// IsRTORunSucessful later reads the cases by position 1 and 2. Errors are thrown.
		/// </summary>
		public void SetEOCaseCol()
		{
			string sErrMsg = "";

			RTOCase xRTOCase;
			short iLoop;

			try
			{
				if (m_RTOCaseCol != null)
				{
					AOLUtils.CollectionUtils.ClearMyCol(m_RTOCaseCol);
					m_RTOCaseCol = null;
				}

				m_RTOCaseCol = new Collection();

				for (iLoop = 1; iLoop <= 3; iLoop++)
				{
					xRTOCase = new RTOCase();

					xRTOCase.SolMode = SolutionMode[iLoop];
					xRTOCase.CaseFlag = CaseFlag[iLoop];
					xRTOCase.SetTimeOut(iLoop, TimeOut[iLoop]);

					if (iLoop == 1)
					{
						xRTOCase.JouFile = JouCase1;
						xRTOCase.ReplayJouFile = JouCase1Replay;
						xRTOCase.DcsJouFile = JouCase1DCS;
						xRTOCase.ParamJouFile = JouCase1Param;
						xRTOCase.VCJouFile = JouCase1VC;
						xRTOCase.CaseCommand = Case1Command;
						xRTOCase.CmdLogFileName = "case1cmd.log";
						xRTOCase.ResXFileID = 6;
					}
					else if (iLoop == 2)
					{
						xRTOCase.JouFile = JouCase2;
						xRTOCase.ReplayJouFile = JouCase2Replay;
						xRTOCase.DcsJouFile = JouCase2DCS;
						xRTOCase.ParamJouFile = JouCase2Param;
						xRTOCase.VCJouFile = JouCase2VC;
						xRTOCase.CaseCommand = Case2Command;
						xRTOCase.CmdLogFileName = "case2cmd.log";
						xRTOCase.ResXFileID = 10;
					}
					else
					{
						xRTOCase.JouFile = JouFull;
						xRTOCase.ReplayJouFile = JouFullReplay;
						xRTOCase.CaseCommand = FullCaseCommand;
						xRTOCase.CmdLogFileName = "fullcmd.log";
						xRTOCase.ResXFileID = 15;
					}

					m_RTOCaseCol.Add(xRTOCase, iLoop.ToString(), null, null);

				}
			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg.Length > 0)
			{
				sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sErrMsg);
			}
		}

		private short m_FullCase;

		public short FullCase
		{
			get { return m_FullCase; }
			set { m_FullCase = value; }
		}

		private short m_FulReq;

		public short FulReq
		{
			get { return m_FulReq; }
			set { m_FulReq = value; }
		}
        #endregion

        #region Routines and Variables Used in RTO Mode

        /// <summary>
        /// Outside RTO mode it returns false for case 1 without reading the cases. With one
        /// solution case, the result is whether case 1's state is exactly "SUCCESSFUL". With two or
        /// more, case 2's state decides and iCase becomes 2. A count of 0 or less gives false for
        /// case 1. Positions are 1-based, as in Microsoft.VisualBasic.Collection.
        /// </summary>
        public string IsRTORunSucessful(out bool bSucessful, out short iCase)
		{
			string sErrMsg = "";
			RTOCase xRTOCase1 = null;
			RTOCase xRTOCase2 = null;
			RTOCase xRTOCase3;

			bSucessful = false;
			iCase = 1;

			try
			{
				if (!m_RunModelInRTOMode)
				{
					goto ExitingLine;
				}

				short iRTOSolNCase = EngineDLLAppContent.m_RTOSolution.NCases;
				xRTOCase1 = (RTOCase)RTOCaseCol[1];

				if (iRTOSolNCase >= 2)
				{
					xRTOCase2 = (RTOCase)RTOCaseCol[2];
				}

				if (iRTOSolNCase >= 3)
				{
					xRTOCase3 = (RTOCase)RTOCaseCol[3];
				}

				string sState1 = xRTOCase1.CaseState;

				if (iRTOSolNCase == 1)
				{
					bSucessful = sState1 == "SUCCESSFUL";
					goto ExitingLine;
				}

				if (iRTOSolNCase >= 2)
				{
					string sState2 = xRTOCase2.CaseState;
					bSucessful = sState2 == "SUCCESSFUL";
					iCase = 2;
				}
			}

			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

		ExitingLine:

			if (sErrMsg != "")
			{
				sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
			}

			return sErrMsg;
        }

        /// <summary>
        /// APlus types run in RTO mode when their run type is Online, and ACMModel, OLGA, AUModel,
        /// MDCMModel and FlareNet follow m_RunModelInRTOMode. Every other type, including
        /// FlareSysGns and FlareII, returns false.
        /// </summary>
        public bool RunsInRTOMode()
        {
			string sErrMsg = "";
            bool bRunInRTO = false;
            try
            {
				AOLUtils.ModelTypeEnum xModelType = (AOLUtils.ModelTypeEnum)m_ModelType;

				if (xModelType == AOLUtils.ModelTypeEnum.APlusModel || xModelType == AOLUtils.ModelTypeEnum.APlusNonSeqModel ||
					xModelType == AOLUtils.ModelTypeEnum.APlus)
				{
					bRunInRTO = (m_ApRunType == (short)AOLUtils.APlusRunType.Online);
				}
				else if (xModelType == AOLUtils.ModelTypeEnum.ACMModel || xModelType == AOLUtils.ModelTypeEnum.OLGA
					|| xModelType == AOLUtils.ModelTypeEnum.AUModel || xModelType == AOLUtils.ModelTypeEnum.MDCMModel ||
					xModelType == AOLUtils.ModelTypeEnum.FlareNet)
                {
					bRunInRTO = m_RunModelInRTOMode;
                }

			}
			catch (Exception xExc)
			{
				sErrMsg = xExc.Message + "\r\n" + xExc.StackTrace;
			}

			if (sErrMsg != "")
			{
				sErrMsg = sErrMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sErrMsg);
			}

            return bRunInRTO;
        }


        private bool m_ModelWillRun;

        public bool ModelWillRun
        {
            get { return m_ModelWillRun; }
            set { m_ModelWillRun = value; }
        }

        /// <summary>
        /// Cleared by TerminateApp in its APlus-online branch and its case-closing branch.
        /// </summary>
        private bool m_RTOInitialized;

        public bool RTOInitialized
        {
            get { return m_RTOInitialized; }
            set { m_RTOInitialized = value; }
        }

        #endregion

    }

}
