namespace AOLUtils
{
	/// <summary>
	/// Model type, the value of APModel.ModelType (TypeUtils.GetModelType gives it from the model
	/// file's extension). ModelRunner.TheRunner dispatches on the e* names, while the runners and
	/// APModel test other names for the same model types; those names are aliases with the same
	/// value, so that every branch meant for a model type is reached.
	/// </summary>
	public enum ModelTypeEnum : short
	{
		// No model type: TheRunner runs only types above eUndefined.
		eUndefined = 0,
		None = 0,
		Unknown = 0,

		// Steady-state flowsheet-simulator models run from a backup file (TheRunner's eAPlus).
		// ApRunType picks the runner: direct/RMPCTA → CxsRunner (APSM_BKP there), RTO → RTORunner
		// (APlusHeo, apes there); APModel's IsAPlusModel counts APlus and APlusModel.
		eAPlus = 1,
		APlus = 1,
		APlusModel = 1,
		APSM_BKP = 1,
		AspenPlusOnly = 1,
		APlusHeo = 1,
		apes = 1,
		Aspen = 1,
		APlusModel_WithAMProcess = 1,

		// The same simulator's flowsheet (non-sequential) models (TheRunner's eMVGuard).
		eMVGuard = 2,
		APlusNonSeqModel = 2,
		APSM_Flowsheet = 2,
		AspenPlusRTO = 2,
		AsmHeo = 2,
		APlusRTOModel = 2,
		apcasc = 2,
		GDF = 2,

		// The same simulator's dynamic models (TheRunner's eGMPC).
		eGMPC = 3,
		APlusDyn = 3,
		APSM_Unknown = 3,
		AspenPlusRTODetail = 3,
		APlusDyn_WithAMProcess = 3,
		aperate = 3,

		// The modeler documents run by AURunner, or by RTORunner in RTO mode (TheRunner's
		// eDMCplus); APModel's IsAUModel.
		eDMCplus = 4,
		AUModel = 4,

		// Process-simulator steady-state cases (TheRunner's eSSPlus): CxsRunner, or RTORunner in
		// RTO mode (the equation-oriented form, EOHYSYS and ModelFileTypes.ASPENHYSYSEO there).
		eSSPlus = 5,
		HYSYS = 5,
		hysys = 5,
		AspenHYSYS = 5,
		UniSim = 5,
		EOHYSYS = 5,
		APEX = 5,
		RTO_3G = 5,

		// Custom-modeler documents (TheRunner's eASPEN_Optimizer): CxsRunner with the ACM
		// estimation/optimization sequence, RTORunner in RTO mode; APModel's IsACMAMRModel.
		eASPEN_Optimizer = 6,
		ACM = 6,
		ACMModel = 6,
		MDCMModel = 6,
		AspenDynamics = 6,
		ACMAMR = 6,
		CapOpenPlusUnitCE = 6,
		cACMAMRHEO = 6,

		// Model-runner documents (TheRunner's e3rdPartyRTO): CxsRunner, RTORunner in RTO mode
		// because IsACMAMRModel holds for them.
		e3rdPartyRTO = 7,
		FlareNet = 7,
		AMR_Mimelix = 7,
		CapOpenPlusUnitVBK = 7,
		AspenAdsim = 7,
		cACMPMRHEO = 7,

		// Process-simulator dynamic cases (TheRunner's e3rdPartyProTune): CxsRunner.
		e3rdPartyProTune = 8,
		HYSYS_DYN = 8,
		HYSYSDynamic = 8,

		// Heat-exchanger design models (TheRunner's eExcelMPC): CxsRunner only.
		eExcelMPC = 9,
		EDRModel = 9,

		// Process-simulator cases with a flipbook (TheRunner's DMCplusCustomApplication): as
		// eSSPlus.
		DMCplusCustomApplication = 10,
		HYSYSWithFlipbook = 10,
		hysysplus = 10,
		AspenHYSYSShared = 10,
		HETHYSYS = 10,
		SimSuite = 10,
		RTO_4G = 10,

		// Types with no runner of their own (process clean-up lists, folder names only).
		OLGA = 11,
		FlareSysGns = 12,
		FlareII = 13,
		PLANTWIDE = 14,
	}

	/// <summary>Model file types of the equation-oriented process-simulator cases (same values as ModelTypeEnum).</summary>
	public static class ModelFileTypes
	{
		public const short ASPENHYSYSEO = (short)ModelTypeEnum.HYSYS;
		public const short ASPENHYSYSEOFleet = (short)ModelTypeEnum.HYSYSWithFlipbook;
	}

	/// <summary>Model types compared with APModel.ModelType by the equation-oriented server code.</summary>
	public static class AOLModelType
	{
		public const short HXM = (short)ModelTypeEnum.EDRModel;
		public const short GENERICBLACKBOX = (short)ModelTypeEnum.AUModel;
	}

	/// <summary>Model types of the backup-based simulator models (same values as ModelTypeEnum).</summary>
	public static class AspenModelBackupType
	{
		public const short OOMF = (short)ModelTypeEnum.APlus;
		public const short APSSimBridge = (short)ModelTypeEnum.APlusNonSeqModel;
	}

	/// <summary>Solver kinds of the process-simulator cases (same values as ModelTypeEnum).</summary>
	public enum AMSolverType : short
	{
		AspenHYSYSSolver = ModelTypeEnum.HYSYS,
		AspenHYSYSDynamicsSolver = ModelTypeEnum.HYSYS_DYN,
	}

	/// <summary>Process-simulator kinds of the equation-oriented cases.</summary>
	public enum EngModelType : short
	{
		Eng_HYSYS = 1,
		Eng_UNISIM_DESIGN = 2,
	}

	/// <summary>
	/// Run type of the backup-based simulator models (Models.ApRunType, smallint), also the run
	/// kind passed to the process bookkeeping. 1 runs through CxsRunner, 2 is RTO mode
	/// (EngineDLLAppContent.AddToScheduleList.cs:326 forces RTO mode for 2, APModel.cs:4507 reads Online as RTO).
	/// </summary>
	public enum APlusRunType : short
	{
		None = 0,
		// direct runs (CxsRunner)
		eAPlusDirect = 1,
		NormalRun = 1,
		RUN = 1,
		// RTO runs (RTORunner)
		eAPlusRTO = 2,
		Online = 2,
		eRMPCTA = 3,
		eAPlusAll = 4,
		PREDICTION = 5,
		APLUS_EO = 6,
		APLUS_AM = 7,
	}

	/// <summary>
	/// Run type of the modeler documents (Models.AcmRunType, smallint; AURunner reads 1 steady
	/// state, 2 estimation, 5 optimization). CxsVariableValuesToTags writes results for the IL_*
	/// and RTO names; they alias the run types CxsRunner passes: Normal and DataRecon results go
	/// to TargetTag, Optimization results to RTOResultsValue.
	/// </summary>
	public enum AcmRunTypeEnum : short
	{
		Normal = 1,
		IL_Normal = 1,
		DataRecon = 2,
		IL_Extra = 2,
		Optimization = 5,
		RTO = 5,
	}

	/// <summary>
	/// Convergence of a solver run. The process-simulator check (CONVERGED*), the run-status code
	/// (ExecutionCompleted*) and APModel.SetModelRunStatusToSuccessful (Full/PartialConvergence)
	/// name the same three results: full convergence, convergence with warnings, none.
	/// </summary>
	public enum ConvergenceStatusEnum
	{
		Unknown = 0,
		NO_STATUS = 0,
		// converged
		Converged = 1,
		CONVERGED = 1,
		ExecutionCompletedSuccessfully = 1,
		FullConvergence = 1,
		// converged with warnings
		CONVERGED_WITH_SNAP_WARNINGS = 2,
		ExecutionCompletedSuccessfullyWithWarning = 2,
		PartialConvergence = 2,
		// not converged
		NOT_CONVERGED = 3,
	}
}
