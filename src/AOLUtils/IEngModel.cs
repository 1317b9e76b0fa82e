/*
 * Declares the model contract that the engine's runners and utilities work through. It covers
 * configuration values, model-type and run-type codes stored as short, many Scr* and XFile*
 * settings, sets of output tag IDs, and calls for memory checks, run status and shutdown.
 * ModelUtils shows one path through it: it joins OnDirModelFolder and ModelName into the model
 * file path, casts ModelType and ApRunType to their enums to find the program's process name, and
 * ends the matching processes and then the recorded PID. Because these codes are typed as short,
 * callers cast them to ModelTypeEnum, APlusRunType or AcmRunTypeEnum themselves.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using WelviNor;
using AspenTech.AspenCxs;

namespace AOLUtils
{
	/// <summary>
	/// A model as the engine's runners see it. APModel implements it; the members are the ones
	/// the engine calls through this interface, with APModel's signatures.
	/// </summary>
	public interface IEngModel
	{
		/// <summary>
		/// Holds an AcmRunTypeEnum code as a short: 1 normal, 2 data reconciliation, 5
		/// optimization. The enum's aliases share these values, so IL_Normal and Normal are the
		/// same code.
		/// </summary>
		short AcmRunType { get; set; }
		/// <summary>APModel keeps it as object; dynamic here lets the runners call the modeler flowsheet late-bound.</summary>
		dynamic AMFlowsheet { get; set; }
		AspenUtilities AMObj { get; set; }
		APConnect.APEngConnect APEOCom { get; set; }
		/// <summary>
		/// Holds an APlusRunType code, where 1 is a direct run and 2 is RTO mode; ModelUtils casts
		/// it to APlusRunType and passes it with ModelType to look up the model's process name.
		/// </summary>
		short ApRunType { get; set; }
		APSERVERDLLLib.IAPServerRte APServer { get; set; }
		float Case1MaxExecTime { get; set; }
		string CheckMemoryUsage(out bool bShouldUnload);
		string ClearEOOutputTIDHashSets();
		string CloseAndThenKillHYSYSCase();
		double CurrentPrivateMem { get; set; }
		double CurrentWorkingSet { get; set; }
		CxsCase CxsCase { get; set; }
		short DefLoopStart { get; set; }
		short DisableReplayJou { get; set; }
		string EndCycleCommand { get; set; }
		Collection EOHistCol { get; set; }
		short ExtTargetType { get; set; }
		bool FailIfInactiveSpecGroups { get; set; }
		float FailWaitTime { get; set; }
		void FreeUpAPEO();
		short FullCase { get; set; }
		short FulReq { get; set; }
		string GetTIDBySigName(string sSigName, out int iTID);
		List<string> HEOTopLevelSubflowsheetList { get; }
		HashSet<string> HEOTopLevelSubflowsheetUHashSet { get; }
		string HistoryRoot { get; set; }
		/// <summary>
		/// Each Hs*TID set holds integer tag IDs and is get-only, so callers can fill or clear its
		/// contents but cannot replace the set itself.
		/// </summary>
		HashSet<int> HsCase1FormulaOutputTID { get; }
		HashSet<int> HsCase1OutputTID { get; }
		HashSet<int> HsCase2FormulaOutputTID { get; }
		HashSet<int> HsCase2OutputTID { get; }
		HashSet<int> HsFullCaseFormulaOutputTID { get; }
		HashSet<int> HsFullCaseOutputTID { get; }
		HashSet<int> HsLookaheadResultTID { get; }
		HashSet<int> HsPostRunIndicatorTID { get; }
		HashSet<int> HsRampActualFormulaOutputTID { get; }
		HashSet<int> HsRampActualOutputTID { get; }
		HashSet<int> HsRampFormulaOutputTID { get; }
		HashSet<int> HsRampOutputTID { get; }
		HashSet<int> HsResultTID { get; }
		short ImplBoundsHonored { get; set; }
		short ImplSPFromStart { get; set; }
		double InitialPrivateMem { get; set; }
		double InitialWorkingSet { get; set; }
		float InitTimeOut { get; set; }
		/// <summary>APModel has only the field m_IncludeSPECWhenLoadXFileForFullCase: it needs this read-only property.</summary>
		bool IncludeSPECWhenLoadXFileForFullCase { get; }
		bool IsACMAMRModel { get; }
		bool IsAPlusModel { get; }
		bool IsAUModel { get; }
		bool IsDynamicCase { get; set; }
		string IsRTORunSucessful(out bool bSucessful, out short iCase);
		string JouInit { get; set; }
		short JournalLevel { get; set; }
		bool LoadOnce { get; set; }
		double LookAheadInterval { get; set; }
		ModelHistory MHistory { get; }
		/// <summary>
		/// ModelUtils combines OnDirModelFolder with this name, treating null as empty, into the
		/// path it searches for case-insensitively in process command lines.
		/// </summary>
		int ModelID { get; set; }
		string ModelName { get; set; }
		/// <summary>
		/// Read-only short holding a ModelTypeEnum value that cleanup casts back to the enum;
		/// aliases such as HYSYS and EOHYSYS are both 5, so either name matches the same model.
		/// </summary>
		short ModelType { get; }
		string MsgFlagParamName { get; set; }
		string MsgTextParamName { get; set; }
		bool NeedToAttachCxsToCase { get; }
		bool NonRampVarBoundsGVC { get; set; }
		float NonRampWait { get; set; }
		short NumberOfCases { get; set; }
		string ObjectToRun { get; set; }
		string OnDirModelFolder { get; }
		string OnLinePath { get; set; }
		void OnRunnerExit(string sClientID);
		void OnSuccessfulModelOpen();
		List<string> PathToAIBlockList { get; }
		/// <summary>
		/// Recorded process ID; cleanup ends it only when it is above 0 and ProcessExists finds it
		/// under the process name for ModelType and ApRunType, so 0 means no process.
		/// </summary>
		int PID { get; set; }
		string PostFailedRunActions(ModelRunStatusEnum iModelRunStatus, short iCase);
		float RampDelay { get; set; }
		float RampOffset { get; set; }
		float RampTimeOut { get; set; }
		short ReadSuppInput { get; set; }
		short ResRampPVCals { get; set; }
		Collection RmpCol { get; }
		Collection RTOCaseCol { get; }
		bool RTOInitialized { get; set; }
		/// <summary>
		/// When true, CleanNonRTOModelProcesses returns at once and leaves this model's processes
		/// running.
		/// </summary>
		bool RunModelInRTOMode { get; set; }
		bool SaveModelAfterSuccRun { get; set; }
		string ScrCase1Fail { get; set; }
		string ScrCase1ParamReadSup { get; set; }
		string ScrCase1PostDCS { get; set; }
		string ScrCase1PostSolution { get; set; }
		string ScrCase1PreSetup { get; set; }
		string ScrCase1PreVC { get; set; }
		string ScrCase1ReadSup { get; set; }
		string ScrCase1Setup { get; set; }
		string ScrCase1VCReadSup { get; set; }
		string ScrCase2Fail { get; set; }
		string ScrCase2ParamReadSup { get; set; }
		string ScrCase2PostDCS { get; set; }
		string ScrCase2PostSolution { get; set; }
		string ScrCase2PreSetup { get; set; }
		string ScrCase2PreVC { get; set; }
		string ScrCase2ReadSup { get; set; }
		string ScrCase2Setup { get; set; }
		string ScrCase2VCReadSup { get; set; }
		string ScrEndCycle { get; set; }
		string ScrFullFail { get; set; }
		string ScrFullPostDCS { get; set; }
		string ScrFullPostSolution { get; set; }
		string ScrFullPreSetup { get; set; }
		string ScrFullPreVC { get; set; }
		string ScrFullSetup { get; set; }
		string ScrInit { get; set; }
		string ScrResetBaseSpec { get; set; }
		string SetHEOBlockNameMapping();
		/// <summary>
		/// The argument's aliases collapse: CONVERGED, FullConvergence and
		/// ExecutionCompletedSuccessfully are all 1, while PartialConvergence is 2, the same value
		/// as CONVERGED_WITH_SNAP_WARNINGS.
		/// </summary>
		string SetModelRunStatusToSuccessful(ConvergenceStatusEnum iConvergenceStatus);
		ASCClassLib380.ASCSimulation SimEng { get; set; }
		float SolutionLineout { get; set; }
		short StartCycDataSource { get; set; }
		void TerminateApp();
		bool TerminateModelOnErrorEvenIfLoadOnceIsOn { get; set; }
		int TimeRequiredToConfirmCompletion { get; set; }
		int WaitAfterModelOpen { get; set; }
		bool WaitAfterModelOpenUserEnteredFlag { get; set; }
		string WaitAfterSuccesfulRun();
		int WaitBeforeClose { get; set; }
		short WaitOtherPlant { get; set; }
		int WaitPostSimulation { get; set; }
		int WatchDog { get; set; }
		short WeightType { get; set; }
		short XFileBaseRefWrf { get; set; }
		short XFileCase1DCSWrf { get; set; }
		short XFileCase1InpWrf { get; set; }
		short XFileCase1ResWrf { get; set; }
		short XFileCase1VCWrf { get; set; }
		short XFileCase2DCSWrf { get; set; }
		short XFileCase2InpWrf { get; set; }
		short XFileCase2ResWrf { get; set; }
		short XFileCase2VCWrf { get; set; }
		short XFileFullInpWrf { get; set; }
		short XFileFullResWrf { get; set; }
		short XFileFullVCWrf { get; set; }
		double ZeroStepBound { get; set; }
	}
}
