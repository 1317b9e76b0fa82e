namespace AOLUtils
{
	/// <summary>Tag type (Tags.TagType, smallint). 1 is a plant input read through the I/O lists; 5 and 7 stay out of both I/O lists.</summary>
	public enum TagTypeConst : short
	{
		Input = 1,
		AnalogType = 1,
		Output = 2,
		ControlVariable = 3,
		ControlConstant = 4,
		FormulaTag = 5,
		ATTR_UI = 6,
		Mode = 7,
		File = 8,
		CondFile = 9,
		DiscreteType = 10,
	}

	/// <summary>The role a tag plays for a variable (TagInEng.VarLinkType).</summary>
	public enum TagType : short
	{
		SourceTag = 1,
		AlternateSourceTag = 2,
		SetPoint = 3,
		StartPos = 4,
		Step = 5,
		LowerBound1 = 6,
		UpperBound1 = 7,
		LowerBound2 = 8,
		UpperBound2 = 9,
		DMCHigh = 10,
		DMCLow = 11,
		ImplTarget = 12,
		ImplMove = 13,
		ImplFlag = 14,
		RTOResultsValue = 15,
		RTOResultsMove = 16,
		LookAheadResult = 17,
		ShadowPriceTag = 18,
		ActiveConstraintTag = 19,
		WeightTag = 20,
		FullCaseOutputTag = 21,
		OptDV = 22,
		CtrlDV1 = 23,
		CtrlDV2 = 24,
		CtrlDV3 = 25,
		CtrlLastRunTime1 = 26,
		CtrlLastRunTime2 = 27,
		CtrlLastUpdateTime1 = 28,
		CtrlLastUpdateTime2 = 29,
		DMCPUpdateFlag = 30,
	}

	/// <summary>Tag value data type (Tags.ValueDataType, smallint: 2 numeric, 4 string).</summary>
	public enum TagDataType : short
	{
		CEReal = 2,
		CEChar = 4,
		String = 4,
	}

	/// <summary>Tag value data types, as plain numbers.</summary>
	public static class TagDataEnum
	{
		public const short SP_CHAR = 4;
	}

	public static class TagValueTypeEnum
	{
		public const short FloatData = 2;
		public const short NumberTag = 2;
	}

	/// <summary>Parameter data type of a tag (Tags.ParamDataType, 2 = char).</summary>
	public static class ParamTypeConst
	{
		public const short CEString = 2;
	}

	/// <summary>
	/// Tag types as the plant I/O lists see them (Tags.TagType): plant inputs, and the types kept
	/// off the plant lists (5 and 7 as CheckPDBackupReadinessForEXIORDSMEXIOWRSM leaves them out).
	/// </summary>
	public enum TagTypeEnum : short
	{
		eTagInDCS = 1,
		eTagInAI = 5,
		eTagOutLimitConstraint = 6,
		eTagOutFixedValueConstraint = 7,
	}

	/// <summary>What to do when an input tag is not good (Tags.IfNotGood).</summary>
	public enum IfTagNotGoodEnum : short
	{
		UseLastGood = 0,
		/// <summary>Treat the tag as bad.</summary>
		IsBad = 1,
		/// <summary>Use the override tag, else the override value, when the tag is not good.</summary>
		UseOverride = 2,
	}

	public enum ValueSourceEnum : short
	{
		PresentValue = 0,
		OverrideValue = 1,
	}

	/// <summary>Variable kind (Variables.VariableType, smallint).</summary>
	public enum VariableTypeEnum : short
	{
		CX_StandardVar = 0,
		Integer = 1,
		AMSEO_MEAS = 2,
		ByVidType_HEVariable = 3,
	}

	/// <summary>What a model run does with a bad input (AOLVar.BadDataFlag).</summary>
	public enum BadDataHandlingOptionEnum : short
	{
		UseDefaultValue = 0,
		ContinueWithLastValidValue = 1,
		StopModelRun = 2,
	}

	/// <summary>How a solver case's source tags are processed (0 none, 1 all, 2 bias calibration only).</summary>
	public enum SourceTagProcessingEnum : short
	{
		None = 0,
		DataReconOnly = 1,
		SimulationRunOnly = 2,
	}

	/// <summary>Status of a model's last run (the value written to its ModelRunStatus tag).</summary>
	public enum ModelRunStatusEnum : short
	{
		Failed = -5,
		StandaloneRunAndConvergenceFail = -4,
		StandaloneRunFail = -3,
		RunConvergenceFail = -2,
		RunFail = -1,
		EONotRunning = 0,
		FullCaseSuccess = 1,
		Case2Success = 2,
		StandaloneFullCaseSuccess = 3,
		StandAloneCase2Success = 4,
		AM_DynamicRun = 5,
		InputIncomplete = 6,
	}

	/// <summary>UpdateStatistics' request: 1 refreshes both counters, 2 bumps solutions written, 3 solutions implemented.</summary>
	public enum StatisticsUpdateFlagEnum : short
	{
		all = 1,
		Normal = 1,
		onlySolutionWritten = 2,
		onlySolutionImplemented = 3,
		StatFlagCalcTimes_ValidResultsInDynMdlDataOnly = 3,	// ImplementSolution's request after a successful implementation
	}

	/// <summary>Backup state of one process-data list (plant I/O with the data source as backup).</summary>
	public enum PDBackupStatusEnum : short
	{
		Uninitialized = 0,
		Normal = 1,
		NotUsed = 2,
		Not_UsedBypassed = 3,
		Active = 4,
		Active_UseIOLists = 5,
		Complete = 6,
		IndividualFailure = 7,
		IsN = 8,
		IsY = 9,
		IsYButNotEnabled = 10,
		pdbscBadUseBackupData = 11,
		PDBackupStatusEngineCrashPDUpdateComplete = 12,
	}

	/// <summary>The equation-oriented files a client can ask for (GetEOFileContent).</summary>
	public enum EOFileEnum : short
	{
		TxtFileForCase1 = 1,
		TxtFileForCase2 = 2,
		TxtFileForFullMove = 3,
		MoveRptFile = 4,
		FullMoveRptFile = 5,
		ImportFileForAspenPlus = 6,
		OptFileForAspenPlus = 7,
		FullFileForAspenPlus = 8,
	}

	/// <summary>Where a model run was asked from (the client id string of the run).</summary>
	public enum ModelDblRunEnum : short
	{
		FROM_ENGINEER = -1,
		FROM_ENVOY = -2,
	}

	public enum APSMInputCompletionStatusEnum : short
	{
		Complete = 0,
		Incomplete = 1,
	}

	/// <summary>How the host runs the engine.</summary>
	public enum AOLServiceRunnerEnum : short
	{
		Server = 0,
		COM = 1,
		VIAUI = 2,
		AppengineTest = 3,
	}

	public enum AOLAppTypeEnum : short
	{
		AppServer = 0,
		AppClient = 1,
	}

	/// <summary>Ramp kind of a variable's ramp entry (RampVar.RampType).</summary>
	public static class RampType
	{
		public const short None = 0;
		public const short SetPoint = 1;
		public const short DMCHigh = 2;
		public const short DMCLow = 3;
		public const short DMCHighDMCLow = 4;
	}

	/// <summary>The same ramp kinds by their ramping names (limit pairs = high and low limits).</summary>
	public enum RampVarRampType : short
	{
		none = RampType.None,
		setpoint = RampType.SetPoint,
		limitPairs = RampType.DMCHighDMCLow,
	}

	public static class RampTypeConst
	{
		public const short RT_SPRamp = RampType.SetPoint;
	}

	/// <summary>Case-script phases (the phase numbers the RTO cycle passes to its scripts).</summary>
	public static class ModelScriptPhase
	{
		public const short INIT = 1;
		public const short CASE1 = 2;
		public const short CASE2 = 2;
		public const short FULL = 2;
		public const short PRESIM1 = 7;
		public const short PRESIM2 = 7;
		public const short PRESIMFULL = 7;
		public const short POSTDCS = 8;
		public const short POST2DCS = 8;
		public const short POSTFULLDCS = 8;
		public const short CASE1END = 10;
		public const short CASE2END = 10;
		public const short FULLEND = 10;
		public const short FAIL1 = 11;
		public const short FAIL2 = 11;
		public const short FAILFULL = 11;
		public const short ENDCYCLE = 14;
		public const short PRECASE1 = 15;
		public const short PRECASE2 = 15;
		public const short PREFULL = 15;
	}

	/// <summary>Solution mode of a solver case (Models.Case1SolMode/Case2SolMode).</summary>
	public static class AMSolutionMode
	{
		public const short SimulationOnly = 1;
		public const short Reconciliation = 2;
		public const short Optimization = 3;
	}

	/// <summary>The same solution modes by the RTO case's names.</summary>
	public static class RTOCaseSolverModeEnum
	{
		public const short Predict = AMSolutionMode.SimulationOnly;
		public const short model = AMSolutionMode.Reconciliation;
		public const short SOMax = AMSolutionMode.Optimization;
	}

	/// <summary>Case phases: ModeMainCMat is ExIO's put phase (6), AcqProdCatSend the failure-script phase (11).</summary>
	public static class ModelCasePhaseType
	{
		public const short NullPhase = 0;
		public const short ModeMainCMat = 6;
		public const short AcqProdCatSend = 11;
	}

	public static class ModelFilesFolderType
	{
		public const short SolCycRefFold = 1;
		public const short PostCaseRefFold = 2;
	}

	public static class ModelCritCaseErrorType
	{
		public const short ImplementationFailureRecoverable = -20;
		public const short ImplementationFailureCatastrophic = -21;
		public const short ExternalIOWriteRecoverable = -22;
		public const short ExternalIOWriteCatastrophic = -23;
	}

	public static class ModelApoStatusType
	{
		public const short ReadyToSent = 3;
	}

	public static class ModelRampOnOffType
	{
		public const short Allowed = 1;
	}

	public static class ModelRampProceedType
	{
		public const short Proceed = 1;
	}

	/// <summary>Where the cycle's start data come from (Models.StartCycDataSource).</summary>
	public static class ModelStartCyDsType
	{
		public const short Plant = 0;
		public const short XFile = 1;
	}

	public static class ApoStatus
	{
		public const short APO_NOT_RUNNING = 0;
	}

	public static class WaitRTOnOffReasonEnum
	{
		public const short OOS = 1;
		public const short SSS = 2;
	}

	/// <summary>Full-case flag (Models.FullCase) for the short case set.</summary>
	public static class CaseScriptTypeEnum
	{
		public const short ShortCase = 0;
	}

	/// <summary>Read/write suppression (m_RWSup).</summary>
	public static class WriteSupressFlagEnum
	{
		public const short None = 0;
		public const short Read = 1;
		public const short Write = 2;
		public const short Both = 3;
	}

	public static class WritebackSuppressModeEnum
	{
		public const short RunModelImmediately = 4;
	}

	public static class ExtTargetTypeEnum
	{
		public const short PRC = 1;
	}

	public static class ECOutputType
	{
		public const short FlowsheetVariables = 1;
		public const short Properties = 2;
		public const short Performance = 3;
	}

	public static class Phase
	{
		public const short ini = 12;	// ImplementSolution's initialisation phase
	}

	public static class DynamicParams
	{
		public static class DefLoopStartOptions
		{
			public const short sp = 1;
		}
	}

	/// <summary>Specification codes of equation-oriented variables.</summary>
	public static class CSpecCode
	{
		public const short CALC = 0;
		public const short CONST = 1;
		public const short INDEP = 2;
		public const short MEAS = 3;
		public const short PARAM = 4;
		public const short OPTIM = 5;
		public const short RECON = 6;
		public const short INIT = 7;
	}

	public static class ConstrainType
	{
		public const short NotConstrained = 0;
		public const short ConstrainLowAbsolute = 1;
		public const short ConstrainHighAbsolute = 2;
		public const short ConstrainAbsolute = 3;
		public const short ConstrainLowDeviation = 4;
		public const short ConstrainHighDeviation = 5;
		public const short ConstrainDeviation = 6;
		public const short ConstrainLowJob = 7;
		public const short ConstrainHighJob = 8;
		public const short ConstrainJob = 9;
		public const short ConstrainLowExtended = 10;
		public const short ConstrainHighExtended = 11;
		public const short ConstrainShil = 12;
		public const short ConstrainShut = 13;
		public const short ConstrainShutil = 14;
	}

	public static class VariableUnits
	{
		public const int AOL_ANY = 0;
	}

	public static class VariableUnitEnum
	{
		public const int cNotApplicable = -1;
	}

	public static class ObjectTypeEnum
	{
		public const short AUSimFlowsheet = 1;
	}

	/// <summary>Status and error codes of the RTO cycle (0 is success).</summary>
	public static class AOLStatus
	{
		public const int AOLSTATUS_OK = 0;
	}

	public static class EOExitStatus
	{
		public const int CycleCleanupFailed = -30;
	}

	public static class RTOModelExitStatus
	{
		public const int AOL_LineOutFailed = -31;
	}

	public static class OP_ErrorValueEnum
	{
		public const int enumAPlusUndefinedError = -32;
	}

	public static class InternalStatusCodeEnum
	{
		public const short UNSUCCESSFUL_WITH_ERRORS = -1;
	}

	public static class RTOSolutionStatus
	{
		public const short SolutionImplemented = 1;
		public const short NonImplementaionDelay = 2;
	}

	/// <summary>Signal I/O commands and their result.</summary>
	public static class AOLSigIOEnum
	{
		public const short AOLASIREAD = 1;
		public const short AOLASIRSET = 2;
	}

	public static class AOLSigIOError
	{
		public const int AOLASIO_NOERR = 0;
	}

	public static class AOLBaseLib
	{
		public static class SigIOCmd
		{
			public const short WRITE = AOLSigIOEnum.AOLASIRSET;
		}
	}

	public static class PathTypeEnum
	{
		public const short Write = AOLSigIOEnum.AOLASIRSET;
	}

	/// <summary>Arguments of Do_Err.</summary>
	public static class Verbosity
	{
		public const short NoBFB = 0;
	}

	public static class SeverityLevel
	{
		public const int Warning = -100;
	}

	/// <summary>Message levels (m_MessageLevel: higher logs more).</summary>
	public static class AOLMessageLevel
	{
		public const short Normal = 2;
	}

	public static class MessageLevelEnum
	{
		public const short STANDARD = 2;
	}

	public static class EnumMessageLevel
	{
		public const short Warning = 1;
	}

	public static class AOLLogTypeEnum
	{
		public const short FullMessagesLogOnly = 4;
	}

	public static class AOLTimerActionEnum
	{
		public const short charSLEEP = 1;
	}

	/// <summary>Files kept in a modeler run's history folder (index into its file name array).</summary>
	public enum AMHISTFILENAME
	{
		APW_RUN_EST_UPDATED = 0,
		APW_RUN_EST_RECONCILED = 1,
		APW_VAR_APPLY_DONE = 2,
	}

	/// <summary>Plant I/O list calls (CIMIO list functions): the implementation's read and write lists
	/// (ids 3 and 4, which ImpGet and ImpPut read and send).</summary>
	public static class CIMIO
	{
		public enum EngineTagManage
		{
			CALL_IS_READ_NO_SPEC_IDS = 3,
			CALL_IS_WRITE_NO_SPEC_IDS = 4,
		}
	}

	/// <summary>Equation-oriented server constants.</summary>
	public static class ASCConstants
	{
		public static class Units
		{
			public enum UnitType
			{
				CATEGORY = 1,
			}
		}

		public enum VariableDataType
		{
			REAL = 2,
			CHAR = 4,
		}
	}

	/// <summary>Setup data types and numbers of the setup and tag tables.</summary>
	public static class EnumAOLDataType
	{
		public const short VarDataTypeInteger = 1;
		public const short VarDataTypeFloat = 2;
		public const short VarDataTypeString = 4;
	}

	/// <summary>Access to the current-value table: 1 read and write (on-line run), 2 read only.</summary>
	public static class EnumCVTBAccess
	{
		public const short EnumCVTBAccessReadOnly = 2;
	}

	public static class EnumDataSourceCategory
	{
		// the ids of the plant read and write lists that SetIOForSM builds
		public const short DSCMRead = 7;
		public const short DSCMWrite = 8;
	}

	public static class EnumTaskNumber
	{
		public const int STSetup = 1;
		public const int STCfg = 2;
		public const int STVal = 3;
		public const int STFNN = 4;
		public const int STLogEntry = 5;
		public const int STLstIOLogEntry = 6;
	}

	public static class EnumVariableNumber
	{
		public const int SVNRunlogLevel = 1;
		public const int SVNCimioSmartDesc = 2;
		public const int SVNCimioSmartUnits = 3;
		public const int SVNDisableCimio = 4;
		public const int SVNTreatSuspectedAsGood = 5;
		public const int SVNCimioAGDesc = 6;
		public const int SVNCimioAGUnits = 7;
		public const int SVNConnectListSize = 8;
		public const int STTagname = 101;
		public const int STindevicereadignore = 102;
		public const int STvaluedatatype = 103;
		public const int STicimiodevice = 104;
		public const int STicimioformat = 105;
		public const int STicimiosource = 106;
		public const int STicimiounit = 107;
		public const int STAG_InputPortStatus = 108;
		public const int STAG_ValInPort = 109;
		public const int STag_ValuesCVS = 110;
	}

	/// <summary>Constants of the RTO cycle.</summary>
	public static class GlobalConstants
	{
		public const short Case_1 = 1;
		public const short Case_2 = 2;
		public const short Case_3 = 3;

		public const int MonitorErrInitializing = -101;
		public const int MonitorErrSpawning = -102;
		public const int MonitorErrReadingProc2 = -103;
		public const int MonitorErrSolving = -104;
		public const int MonitorErrProcessingSolution = -105;

		public static class APCServerStatus
		{
			public const short Wait = 1;
			public const short APCServerSetupConnect = 2;
		}

		public static class FullCaseFlagEnum
		{
			public const short Off = 0;
			public const short On = 1;
			public const short FullCaseOnForAllCycles = 2;
		}

		public static class FullResultsRequirementEnum
		{
			public const short Off = 0;
		}

		public static class IoReadOption
		{
			public const short ReadOptional = 1;
			public const short Write = 2;
		}

		public enum LineOutDirFormat
		{
			LineOutStart,
			LineOutEnd,
		}

		public static class ModelRunStatusEnum
		{
			public const short EONotApplicable = 0;
			public const short Cycle1SolFailed = -1;
			public const short Cycle2SolFailed = -2;
			public const short FullSolFailed = -3;
		}

		public static class ModelRunStatusOffReasonEnumMod
		{
			public const short UnspecifiedModelRunOffReason = 0;
		}

		public static class MonitorAPErrEnum
		{
			public const int MonitorErrVariable = -110;
			public const int MonitorErrOperationTimedOut = -111;
			public const int MonitorErrUserKilled = -112;
		}

		public static class MsgSuppFlags
		{
			public const short NOALARM = 0;
			public const short SHOWALARM = 1;
		}

		public static class RWSupEnum
		{
			public const short DCSReadRW = WriteSupressFlagEnum.Both;	// read suppression (WaitSS sets Both)
		}

		public static class SolutionImplementFlagEnum
		{
			public const short AOLNotWriteXFile_XSaveRampSovleOff = 0;
		}

		public static class SolutionModeEnumMod
		{
			public const short Optimization = AMSolutionMode.Optimization;
		}

		public static class XFileCase2DCSWrfEnum
		{
			public const short Off = 0;
		}
	}
}
