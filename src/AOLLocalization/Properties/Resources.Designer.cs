namespace AOLLocalization.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the engine's message texts in Resources.resx.
    /// </summary>
    public class Resources
    {
        private static ResourceManager m_ResourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (m_ResourceManager == null)
                    m_ResourceManager = new ResourceManager("AOLLocalization.Properties.Resources", typeof(Resources).Assembly);
                return m_ResourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string APConSvrProcessIDNotCapturedByProcessScanningWillBeAdded => ResourceManager.GetString("APConSvrProcessIDNotCapturedByProcessScanningWillBeAdded", Culture);

        public static string APOSwitchOFFSigApoOnOff => ResourceManager.GetString("APOSwitchOFFSigApoOnOff", Culture);

        public static string ASolutionWillBeAttemped => ResourceManager.GetString("ASolutionWillBeAttemped", Culture);

        public static string AbortingEngineDueToZeroIterationSolve => ResourceManager.GetString("AbortingEngineDueToZeroIterationSolve", Culture);

        public static string AbortingEngineDueToZeroIterationSolveForEOSubflowsheet => ResourceManager.GetString("AbortingEngineDueToZeroIterationSolveForEOSubflowsheet", Culture);

        public static string AboutToDoSteadyStateRun => ResourceManager.GetString("AboutToDoSteadyStateRun", Culture);

        public static string AboutToRunInitialisationScript => ResourceManager.GetString("AboutToRunInitialisationScript", Culture);

        public static string AboutToRunPostSimScript => ResourceManager.GetString("AboutToRunPostSimScript", Culture);

        public static string AboutToRunPreReconScript => ResourceManager.GetString("AboutToRunPreReconScript", Culture);

        public static string AboveConditionsPreventImplementation => ResourceManager.GetString("AboveConditionsPreventImplementation", Culture);

        public static string AboveFileDoesNotExist => ResourceManager.GetString("AboveFileDoesNotExist", Culture);

        public static string AbsoluteFunctionConvergence => ResourceManager.GetString("AbsoluteFunctionConvergence", Culture);

        public static string AfterCallToUnloadEngine => ResourceManager.GetString("AfterCallToUnloadEngine", Culture);

        public static string AfterCreateOptInputCall => ResourceManager.GetString("AfterCreateOptInputCall", Culture);

        public static string AfterCreatingApwnDocument => ResourceManager.GetString("AfterCreatingApwnDocument", Culture);

        public static string AfterInqRmissRMiss => ResourceManager.GetString("AfterInqRmissRMiss", Culture);

        public static string AfterModelFileIsOpened => ResourceManager.GetString("AfterModelFileIsOpened", Culture);

        public static string AfterPreoptScript => ResourceManager.GetString("AfterPreoptScript", Culture);

        public static string AfterSetGAPServer => ResourceManager.GetString("AfterSetGAPServer", Culture);

        public static string AfterSetGSimEng => ResourceManager.GetString("AfterSetGSimEng", Culture);

        public static string AllLoopsOffControlOptClosedLoop => ResourceManager.GetString("AllLoopsOffControlOptClosedLoop", Culture);

        public static string AllLoopsOffControlOptOpenLoop => ResourceManager.GetString("AllLoopsOffControlOptOpenLoop", Culture);

        public static string AltExcludedFromModel => ResourceManager.GetString("AltExcludedFromModel", Culture);

        public static string AlternateSourceTagValuesUsed => ResourceManager.GetString("AlternateSourceTagValuesUsed", Culture);

        public static string AlternateTagValue => ResourceManager.GetString("AlternateTagValue", Culture);

        public static string AndTag => ResourceManager.GetString("AndTag", Culture);

        public static string ApmainProcessIDNotCapturedByProcessScanningWillBeAdded => ResourceManager.GetString("ApmainProcessIDNotCapturedByProcessScanningWillBeAdded", Culture);

        public static string AppNameInternalVersion => ResourceManager.GetString("AppNameInternalVersion", Culture);

        public static string AspenOnLineEngineLogFileCreated => ResourceManager.GetString("AspenOnLineEngineLogFileCreated", Culture);

        public static string AspenPlusMove => ResourceManager.GetString("AspenPlusMove", Culture);

        public static string AspenPlusTarget => ResourceManager.GetString("AspenPlusTarget", Culture);

        public static string AspenUtilitiesModelFailedDuringOptimizationRun => ResourceManager.GetString("AspenUtilitiesModelFailedDuringOptimizationRun", Culture);

        public static string AspenUtilitiesModelFailedDuringPostOptimalSimulationRun => ResourceManager.GetString("AspenUtilitiesModelFailedDuringPostOptimalSimulationRun", Culture);

        public static string AspenUtilitiesModelOptimizationCompleted => ResourceManager.GetString("AspenUtilitiesModelOptimizationCompleted", Culture);

        public static string AspenUtilitiesModelPostOptimalSimulationCompleted => ResourceManager.GetString("AspenUtilitiesModelPostOptimalSimulationCompleted", Culture);

        public static string AuxInputsTxtDoesNotExist => ResourceManager.GetString("AuxInputsTxtDoesNotExist", Culture);

        public static string AuxInputsTxtIsEmpty => ResourceManager.GetString("AuxInputsTxtIsEmpty", Culture);

        public static string AuxInputsTxtProcessed => ResourceManager.GetString("AuxInputsTxtProcessed", Culture);

        public static string BadFlaggedParameters => ResourceManager.GetString("BadFlaggedParameters", Culture);

        public static string BadFlaggedScanPoints => ResourceManager.GetString("BadFlaggedScanPoints", Culture);

        public static string BadQualityFlagFor => ResourceManager.GetString("BadQualityFlagFor", Culture);

        public static string BaseValuesFileLocatedValuesWillBeLoadedAndANewBaseFileCreated => ResourceManager.GetString("BaseValuesFileLocatedValuesWillBeLoadedAndANewBaseFileCreated", Culture);

        public static string BaseValuesFilesLocatedValuesWillBeLoadedAndNewBaseFilesCreated => ResourceManager.GetString("BaseValuesFilesLocatedValuesWillBeLoadedAndNewBaseFilesCreated", Culture);

        public static string BaseValuesNotSavedToFileAfterCase1 => ResourceManager.GetString("BaseValuesNotSavedToFileAfterCase1", Culture);

        public static string BeforeCallToUnloadEngine => ResourceManager.GetString("BeforeCallToUnloadEngine", Culture);

        public static string BeforeCreatingApwnDocument => ResourceManager.GetString("BeforeCreatingApwnDocument", Culture);

        public static string BeforeInitFromArchive2 => ResourceManager.GetString("BeforeInitFromArchive2", Culture);

        public static string BeforeInqRmiss => ResourceManager.GetString("BeforeInqRmiss", Culture);

        public static string BeforeSetGAPServer => ResourceManager.GetString("BeforeSetGAPServer", Culture);

        public static string BeforeSetGSimEng => ResourceManager.GetString("BeforeSetGSimEng", Culture);

        public static string BlankSolutionModeSpecificationEncountered => ResourceManager.GetString("BlankSolutionModeSpecificationEncountered", Culture);

        public static string Bounds => ResourceManager.GetString("Bounds", Culture);

        public static string BoundsForOpened => ResourceManager.GetString("BoundsForOpened", Culture);

        public static string CIMIOErrorEncounteredCheckFileOnServerMachineForMoreDetails => ResourceManager.GetString("CIMIOErrorEncounteredCheckFileOnServerMachineForMoreDetails", Culture);

        public static string CIMIOIsDisabledOutputsFromModelExecutionWillNotBeSentBackToHistorian => ResourceManager.GetString("CIMIOIsDisabledOutputsFromModelExecutionWillNotBeSentBackToHistorian", Culture);

        public static string CalibrationRunForStarted => ResourceManager.GetString("CalibrationRunForStarted", Culture);

        public static string CannotConnectToDataSource => ResourceManager.GetString("CannotConnectToDataSource", Culture);

        public static string CannotRetrieveProcessDataHelperObjectForDataSource => ResourceManager.GetString("CannotRetrieveProcessDataHelperObjectForDataSource", Culture);

        public static string Caption => ResourceManager.GetString("Caption", Culture);

        public static string Case1ExecutionTimeSecondsExceedsMaximumSpecifiedSeconds => ResourceManager.GetString("Case1ExecutionTimeSecondsExceedsMaximumSpecifiedSeconds", Culture);

        public static string CaseEnded => ResourceManager.GetString("CaseEnded", Culture);

        public static string CaseFailedDueTo => ResourceManager.GetString("CaseFailedDueTo", Culture);

        public static string CaseInputParameterValidityCheckReport => ResourceManager.GetString("CaseInputParameterValidityCheckReport", Culture);

        public static string CaseStarted => ResourceManager.GetString("CaseStarted", Culture);

        public static string ChangeTime => ResourceManager.GetString("ChangeTime", Culture);

        public static string ClampedParameters => ResourceManager.GetString("ClampedParameters", Culture);

        public static string ClampedScanPoints => ResourceManager.GetString("ClampedScanPoints", Culture);

        public static string CleanupSpecsTableLoaded => ResourceManager.GetString("CleanupSpecsTableLoaded", Culture);

        public static string ClearNewSetpointsAlarm => ResourceManager.GetString("ClearNewSetpointsAlarm", Culture);

        public static string ClearNewSetpointsAlarmFNewSetpointsAlarm => ResourceManager.GetString("ClearNewSetpointsAlarmFNewSetpointsAlarm", Culture);

        public static string Client => ResourceManager.GetString("Client", Culture);

        public static string Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItFailedInValidityChecking => ResourceManager.GetString("Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItFailedInValidityChecking", Culture);

        public static string Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItIsNotInGoodStatus => ResourceManager.GetString("Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItIsNotInGoodStatus", Culture);

        public static string Client0RunTerminatedWithError => ResourceManager.GetString("Client0RunTerminatedWithError", Culture);

        public static string ClientEncounteredErrorLoadingModelExecution => ResourceManager.GetString("ClientEncounteredErrorLoadingModelExecution", Culture);

        public static string ClientErrorCreatingEstimationExperiment => ResourceManager.GetString("ClientErrorCreatingEstimationExperiment", Culture);

        public static string ClientErrorOccurredDuringSetUpOfEstimationProblem => ResourceManager.GetString("ClientErrorOccurredDuringSetUpOfEstimationProblem", Culture);

        public static string ClientErrorSubmittingMeasurementFor => ResourceManager.GetString("ClientErrorSubmittingMeasurementFor", Culture);

        public static string ClientFinishedRunningModelSuccessfully => ResourceManager.GetString("ClientFinishedRunningModelSuccessfully", Culture);

        public static string ClientFinishesRunningModel => ResourceManager.GetString("ClientFinishesRunningModel", Culture);

        public static string ClientIsNoLongerConnectedAndItWillBeRemoved => ResourceManager.GetString("ClientIsNoLongerConnectedAndItWillBeRemoved", Culture);

        public static string ClientRemovedSuccessfully => ResourceManager.GetString("ClientRemovedSuccessfully", Culture);

        public static string ClientRunTerminatedWithError => ResourceManager.GetString("ClientRunTerminatedWithError", Culture);

        public static string ClientStartedAspenUtilitiesOptimizationRunOfModel => ResourceManager.GetString("ClientStartedAspenUtilitiesOptimizationRunOfModel", Culture);

        public static string ClientStartedEstimationRunOfModel => ResourceManager.GetString("ClientStartedEstimationRunOfModel", Culture);

        public static string ClientStartedOptimizationRunOfModel => ResourceManager.GetString("ClientStartedOptimizationRunOfModel", Culture);

        public static string ClientStartedSteadyStateSimulationOfModel => ResourceManager.GetString("ClientStartedSteadyStateSimulationOfModel", Culture);

        public static string ClientStartsRunningModel => ResourceManager.GetString("ClientStartsRunningModel", Culture);

        public static string CollectModelOutputTagIDs => ResourceManager.GetString("CollectModelOutputTagIDs", Culture);

        public static string CommandStarted => ResourceManager.GetString("CommandStarted", Culture);

        public static string CompleteCase1Fetch => ResourceManager.GetString("CompleteCase1Fetch", Culture);

        public static string CompleteCase1Put => ResourceManager.GetString("CompleteCase1Put", Culture);

        public static string CompleteCase1ValidityCheck => ResourceManager.GetString("CompleteCase1ValidityCheck", Culture);

        public static string CompleteCase2Fetch => ResourceManager.GetString("CompleteCase2Fetch", Culture);

        public static string CompleteCase2GenericValidityCheck => ResourceManager.GetString("CompleteCase2GenericValidityCheck", Culture);

        public static string CompleteCase2Put => ResourceManager.GetString("CompleteCase2Put", Culture);

        public static string CompleteFullCaseFetch => ResourceManager.GetString("CompleteFullCaseFetch", Culture);

        public static string CompleteFullCaseGenericValidityCheck => ResourceManager.GetString("CompleteFullCaseGenericValidityCheck", Culture);

        public static string CompleteFullCasePut => ResourceManager.GetString("CompleteFullCasePut", Culture);

        public static string CompleteUpdateOfHistDatRecCount => ResourceManager.GetString("CompleteUpdateOfHistDatRecCount", Culture);

        public static string CompletedCaseOutOfAttempts => ResourceManager.GetString("CompletedCaseOutOfAttempts", Culture);

        public static string CompletedCaseOutOfAttemptsB => ResourceManager.GetString("CompletedCaseOutOfAttemptsB", Culture);

        public static string CompletedEstimationProblemDefinition => ResourceManager.GetString("CompletedEstimationProblemDefinition", Culture);

        public static string CompletingLineoutPeriodFromPreviousRunWillCheckForSteadyStateInApproximatelyMinutes => ResourceManager.GetString("CompletingLineoutPeriodFromPreviousRunWillCheckForSteadyStateInApproximatelyMinutes", Culture);

        public static string ConfigurationFile => ResourceManager.GetString("ConfigurationFile", Culture);

        public static string ConfigurationInformationReLoadingByEngineCompleted => ResourceManager.GetString("ConfigurationInformationReLoadingByEngineCompleted", Culture);

        public static string ConstrainedRampPoints => ResourceManager.GetString("ConstrainedRampPoints", Culture);

        public static string ConstraintCause => ResourceManager.GetString("ConstraintCause", Culture);

        public static string ControlStatus => ResourceManager.GetString("ControlStatus", Culture);

        public static string ControlStatusArg => ResourceManager.GetString("ControlStatusArg", Culture);

        public static string ControlStatusDVBadFor => ResourceManager.GetString("ControlStatusDVBadFor", Culture);

        public static string ControllerLastRunTimeStamp1BadFor => ResourceManager.GetString("ControllerLastRunTimeStamp1BadFor", Culture);

        public static string ControllerLastRunTimeStamp2BadFor => ResourceManager.GetString("ControllerLastRunTimeStamp2BadFor", Culture);

        public static string CritInputTag => ResourceManager.GetString("CritInputTag", Culture);

        public static string Critical => ResourceManager.GetString("Critical", Culture);

        public static string CriticalERRORInCase1ReportFiles => ResourceManager.GetString("CriticalERRORInCase1ReportFiles", Culture);

        public static string CriticalVariable => ResourceManager.GetString("CriticalVariable", Culture);

        public static string CriticalVariableBoundsCrossed => ResourceManager.GetString("CriticalVariableBoundsCrossed", Culture);

        public static string CriticalVariableBoundsCrossedImplementationStopped => ResourceManager.GetString("CriticalVariableBoundsCrossedImplementationStopped", Culture);

        public static string CriticalVariableHasBadQUALITYCheckPRMGVCLogFile => ResourceManager.GetString("CriticalVariableHasBadQUALITYCheckPRMGVCLogFile", Culture);

        public static string CriticalVariableOff => ResourceManager.GetString("CriticalVariableOff", Culture);

        public static string CriticalVariableOffControlOptInInitPhaseClosedLoop => ResourceManager.GetString("CriticalVariableOffControlOptInInitPhaseClosedLoop", Culture);

        public static string CriticalVariableOffControlOptInInitPhaseOpenLoop => ResourceManager.GetString("CriticalVariableOffControlOptInInitPhaseOpenLoop", Culture);

        public static string CriticalVariableOffOnInitialization => ResourceManager.GetString("CriticalVariableOffOnInitialization", Culture);

        public static string CriticalVariableOffSolutionImplementationStopped => ResourceManager.GetString("CriticalVariableOffSolutionImplementationStopped", Culture);

        public static string CriticalVariableSOffImplementationStopped => ResourceManager.GetString("CriticalVariableSOffImplementationStopped", Culture);

        public static string CriticalVariableSOffOnInitialization => ResourceManager.GetString("CriticalVariableSOffOnInitialization", Culture);

        public static string CriticalVariableSPChangedImplementationStopped => ResourceManager.GetString("CriticalVariableSPChangedImplementationStopped", Culture);

        public static string CriticalVariableSPLimitsCrossed => ResourceManager.GetString("CriticalVariableSPLimitsCrossed", Culture);

        public static string CriticalVariableSPLimitsCrossedImplementationStopped => ResourceManager.GetString("CriticalVariableSPLimitsCrossedImplementationStopped", Culture);

        public static string CriticalVariableSWithBoundsCrossedImplementationStopped => ResourceManager.GetString("CriticalVariableSWithBoundsCrossedImplementationStopped", Culture);

        public static string CriticalVariableSWithSetPointLimitsCrossedImplementationStopped => ResourceManager.GetString("CriticalVariableSWithSetPointLimitsCrossedImplementationStopped", Culture);

        public static string CurrentValueAlternateUsed => ResourceManager.GetString("CurrentValueAlternateUsed", Culture);

        public static string CurrentValueClamped => ResourceManager.GetString("CurrentValueClamped", Culture);

        public static string CycleEnded => ResourceManager.GetString("CycleEnded", Culture);

        public static string CycleStarted => ResourceManager.GetString("CycleStarted", Culture);

        public static string DEFFileWASFound => ResourceManager.GetString("DEFFileWASFound", Culture);

        public static string DEFFileWasNOTFound => ResourceManager.GetString("DEFFileWasNOTFound", Culture);

        public static string DLOPTFile => ResourceManager.GetString("DLOPTFile", Culture);

        public static string DLOPTLine => ResourceManager.GetString("DLOPTLine", Culture);

        public static string DataFitRunStarted => ResourceManager.GetString("DataFitRunStarted", Culture);

        public static string DataServerConfigurationFile => ResourceManager.GetString("DataServerConfigurationFile", Culture);

        public static string DefaultValueOfUsed => ResourceManager.GetString("DefaultValueOfUsed", Culture);

        public static string Description => ResourceManager.GetString("Description", Culture);

        public static string DoesNotContainSignal => ResourceManager.GetString("DoesNotContainSignal", Culture);

        public static string DoesNotContainTagName => ResourceManager.GetString("DoesNotContainTagName", Culture);

        public static string DueToCaseFailure => ResourceManager.GetString("DueToCaseFailure", Culture);

        public static string DynamicsRunsAreNotCurrentlySupported => ResourceManager.GetString("DynamicsRunsAreNotCurrentlySupported", Culture);

        public static string EOCaseCollectionHasNotBeenCreatedYet => ResourceManager.GetString("EOCaseCollectionHasNotBeenCreatedYet", Culture);

        public static string EOModelInitializationFinished => ResourceManager.GetString("EOModelInitializationFinished", Culture);

        public static string ERRORAddingControlStatusDVToInputList => ResourceManager.GetString("ERRORAddingControlStatusDVToInputList", Culture);

        public static string ERRORAddingControllerRunTimeStamp1For => ResourceManager.GetString("ERRORAddingControllerRunTimeStamp1For", Culture);

        public static string ERRORAddingControllerRunTimeStamp2For => ResourceManager.GetString("ERRORAddingControllerRunTimeStamp2For", Culture);

        public static string ERRORAddingCurrentValueToInputListFor => ResourceManager.GetString("ERRORAddingCurrentValueToInputListFor", Culture);

        public static string ERRORAddingExternalTargetUpdateFlag => ResourceManager.GetString("ERRORAddingExternalTargetUpdateFlag", Culture);

        public static string ERRORAddingLoopUpdateTimeStamp1For => ResourceManager.GetString("ERRORAddingLoopUpdateTimeStamp1For", Culture);

        public static string ERRORAddingLoopUpdateTimeStamp2For => ResourceManager.GetString("ERRORAddingLoopUpdateTimeStamp2For", Culture);

        public static string ERRORAddingLowerBoundInputListFor => ResourceManager.GetString("ERRORAddingLowerBoundInputListFor", Culture);

        public static string ERRORAddingMoveToInputListFor => ResourceManager.GetString("ERRORAddingMoveToInputListFor", Culture);

        public static string ERRORAddingNoRampFlagToOutputListFor => ResourceManager.GetString("ERRORAddingNoRampFlagToOutputListFor", Culture);

        public static string ERRORAddingOptimizationStatusDVToInputListFor => ResourceManager.GetString("ERRORAddingOptimizationStatusDVToInputListFor", Culture);

        public static string ERRORAddingRampMoveToOutputListFor => ResourceManager.GetString("ERRORAddingRampMoveToOutputListFor", Culture);

        public static string ERRORAddingRampTargetToOutputListFor => ResourceManager.GetString("ERRORAddingRampTargetToOutputListFor", Culture);

        public static string ERRORAddingSetpointHighToInputListFor => ResourceManager.GetString("ERRORAddingSetpointHighToInputListFor", Culture);

        public static string ERRORAddingSetpointHighToOutputListFor => ResourceManager.GetString("ERRORAddingSetpointHighToOutputListFor", Culture);

        public static string ERRORAddingSetpointLowToInputListFor => ResourceManager.GetString("ERRORAddingSetpointLowToInputListFor", Culture);

        public static string ERRORAddingSetpointLowToOutputListFor => ResourceManager.GetString("ERRORAddingSetpointLowToOutputListFor", Culture);

        public static string ERRORAddingSetpointToInputListFor => ResourceManager.GetString("ERRORAddingSetpointToInputListFor", Culture);

        public static string ERRORAddingSetpointToOutputListFor => ResourceManager.GetString("ERRORAddingSetpointToOutputListFor", Culture);

        public static string ERRORAddingStepBoundToInputListFor => ResourceManager.GetString("ERRORAddingStepBoundToInputListFor", Culture);

        public static string ERRORAddingTargetToInputListFor => ResourceManager.GetString("ERRORAddingTargetToInputListFor", Culture);

        public static string ERRORAddingUpperBoundInputListFor => ResourceManager.GetString("ERRORAddingUpperBoundInputListFor", Culture);

        public static string ERRORAll4TimestampsMustBeDefined => ResourceManager.GetString("ERRORAll4TimestampsMustBeDefined", Culture);

        public static string ERRORDoingFullFetch => ResourceManager.GetString("ERRORDoingFullFetch", Culture);

        public static string ERRORDoingPartialDataFetch => ResourceManager.GetString("ERRORDoingPartialDataFetch", Culture);

        public static string ERRORFromCase1GenericVC => ResourceManager.GetString("ERRORFromCase1GenericVC", Culture);

        public static string ERRORFromCase2GenericVC => ResourceManager.GetString("ERRORFromCase2GenericVC", Culture);

        public static string ERRORFromFullCaseGenericVC => ResourceManager.GetString("ERRORFromFullCaseGenericVC", Culture);

        public static string ERRORGettingASCVariableObjectFor => ResourceManager.GetString("ERRORGettingASCVariableObjectFor", Culture);

        public static string ERRORGettingControlOptStatus => ResourceManager.GetString("ERRORGettingControlOptStatus", Culture);

        public static string ERRORGettingDataForSSD => ResourceManager.GetString("ERRORGettingDataForSSD", Culture);

        public static string ERRORGettingRampDBParameters => ResourceManager.GetString("ERRORGettingRampDBParameters", Culture);

        public static string ERRORGettingSignal => ResourceManager.GetString("ERRORGettingSignal", Culture);

        public static string ERRORGettingValueForAPOOnOffSignal => ResourceManager.GetString("ERRORGettingValueForAPOOnOffSignal", Culture);

        public static string ERRORGettingValueForClosedLoopSignal => ResourceManager.GetString("ERRORGettingValueForClosedLoopSignal", Culture);

        public static string ERRORGettingValueForImplementationOnOffSignal => ResourceManager.GetString("ERRORGettingValueForImplementationOnOffSignal", Culture);

        public static string ERRORGettingValueForRTEOnOffSignal => ResourceManager.GetString("ERRORGettingValueForRTEOnOffSignal", Culture);

        public static string ERRORGettingValueForRTEStatusSignal => ResourceManager.GetString("ERRORGettingValueForRTEStatusSignal", Culture);

        public static string ERRORGettingValueForReadSuppressFlag => ResourceManager.GetString("ERRORGettingValueForReadSuppressFlag", Culture);

        public static string ERRORGettingValueForSteadyStateSignal => ResourceManager.GetString("ERRORGettingValueForSteadyStateSignal", Culture);

        public static string ERRORGettingValueForWriteSuppressFlag => ResourceManager.GetString("ERRORGettingValueForWriteSuppressFlag", Culture);

        public static string ERRORGettingValuePrintFlag => ResourceManager.GetString("ERRORGettingValuePrintFlag", Culture);

        public static string ERRORGettingVariableValue => ResourceManager.GetString("ERRORGettingVariableValue", Culture);

        public static string ERRORInInitialFetchOfImplementationData => ResourceManager.GetString("ERRORInInitialFetchOfImplementationData", Culture);

        public static string ERRORInitializingIOReadListReturnedCode => ResourceManager.GetString("ERRORInitializingIOReadListReturnedCode", Culture);

        public static string ERRORInitializingIOWriteListReturnedCode => ResourceManager.GetString("ERRORInitializingIOWriteListReturnedCode", Culture);

        public static string ERRORInvalidPHASE => ResourceManager.GetString("ERRORInvalidPHASE", Culture);

        public static string ERRORInvalidRAMPDELAYTimesFor => ResourceManager.GetString("ERRORInvalidRAMPDELAYTimesFor", Culture);

        public static string ERRORLoadingOnlineCommonToProcessDataBaseCode => ResourceManager.GetString("ERRORLoadingOnlineCommonToProcessDataBaseCode", Culture);

        public static string ERRORLoadingProcessData => ResourceManager.GetString("ERRORLoadingProcessData", Culture);

        public static string ERRORLoadingProcessDataBaseIntoOnlineCommon => ResourceManager.GetString("ERRORLoadingProcessDataBaseIntoOnlineCommon", Culture);

        public static string ERRORMappingOnlineCommonToParameters => ResourceManager.GetString("ERRORMappingOnlineCommonToParameters", Culture);

        public static string ERRORMappingOnlineCommonToXVectorCode => ResourceManager.GetString("ERRORMappingOnlineCommonToXVectorCode", Culture);

        public static string ERRORMappingOnlineDataToParameters => ResourceManager.GetString("ERRORMappingOnlineDataToParameters", Culture);

        public static string ERRORMappingXVectorToOnlineCommonCode => ResourceManager.GetString("ERRORMappingXVectorToOnlineCommonCode", Culture);

        public static string ERRORMissingOrInvalidBoundsFor => ResourceManager.GetString("ERRORMissingOrInvalidBoundsFor", Culture);

        public static string ERRORMissingOrInvalidCtlStatusDV => ResourceManager.GetString("ERRORMissingOrInvalidCtlStatusDV", Culture);

        public static string ERRORMissingOrInvalidMovePV => ResourceManager.GetString("ERRORMissingOrInvalidMovePV", Culture);

        public static string ERRORPerformingGenericValidityCheck => ResourceManager.GetString("ERRORPerformingGenericValidityCheck", Culture);

        public static string ERRORPerformingPairingFunctionFor => ResourceManager.GetString("ERRORPerformingPairingFunctionFor", Culture);

        public static string ERRORQualityOnLowerBound1BadFor => ResourceManager.GetString("ERRORQualityOnLowerBound1BadFor", Culture);

        public static string ERRORQualityOnLowerBound2BadFor => ResourceManager.GetString("ERRORQualityOnLowerBound2BadFor", Culture);

        public static string ERRORQualityOnStepBoundBadFor => ResourceManager.GetString("ERRORQualityOnStepBoundBadFor", Culture);

        public static string ERRORQualityOnUpperBound1BadFor => ResourceManager.GetString("ERRORQualityOnUpperBound1BadFor", Culture);

        public static string ERRORQualityOnUpperBound2BadFor => ResourceManager.GetString("ERRORQualityOnUpperBound2BadFor", Culture);

        public static string ERRORReading => ResourceManager.GetString("ERRORReading", Culture);

        public static string ERRORReadingSigProcRamp => ResourceManager.GetString("ERRORReadingSigProcRamp", Culture);

        public static string ERRORResettingIOReadList => ResourceManager.GetString("ERRORResettingIOReadList", Culture);

        public static string ERRORResettingIOReadListReturnedCode => ResourceManager.GetString("ERRORResettingIOReadListReturnedCode", Culture);

        public static string ERRORResettingIOWriteList => ResourceManager.GetString("ERRORResettingIOWriteList", Culture);

        public static string ERRORResolvingInputList => ResourceManager.GetString("ERRORResolvingInputList", Culture);

        public static string ERRORResolvingOutputList => ResourceManager.GetString("ERRORResolvingOutputList", Culture);

        public static string ERRORSendingLoopUpdateTimeStamp1For => ResourceManager.GetString("ERRORSendingLoopUpdateTimeStamp1For", Culture);

        public static string ERRORSendingLoopUpdateTimeStamp2For => ResourceManager.GetString("ERRORSendingLoopUpdateTimeStamp2For", Culture);

        public static string ERRORSettingUpInternalTimer => ResourceManager.GetString("ERRORSettingUpInternalTimer", Culture);

        public static string ERRORStartPositionTagRequiredWhenRampingLimitPairs => ResourceManager.GetString("ERRORStartPositionTagRequiredWhenRampingLimitPairs", Culture);

        public static string ERRORTranslatingSpec => ResourceManager.GetString("ERRORTranslatingSpec", Culture);

        public static string ERRORWriting => ResourceManager.GetString("ERRORWriting", Culture);

        public static string ERRORWritingAtTheEndOfImplementation => ResourceManager.GetString("ERRORWritingAtTheEndOfImplementation", Culture);

        public static string ERRORWritingOutNewSetpoints => ResourceManager.GetString("ERRORWritingOutNewSetpoints", Culture);

        public static string ERRORWritingOutOutputIndicators => ResourceManager.GetString("ERRORWritingOutOutputIndicators", Culture);

        public static string EchoTargetTagVariableNameValue => ResourceManager.GetString("EchoTargetTagVariableNameValue", Culture);

        public static string ElapsedTimeMinutes => ResourceManager.GetString("ElapsedTimeMinutes", Culture);

        public static string EmptyHistoryFolderNameEncountered => ResourceManager.GetString("EmptyHistoryFolderNameEncountered", Culture);

        public static string EmptyHistoryRootFolderNameEncountered => ResourceManager.GetString("EmptyHistoryRootFolderNameEncountered", Culture);

        public static string EmptyOnlineFolderNameEncountered => ResourceManager.GetString("EmptyOnlineFolderNameEncountered", Culture);

        public static string EnabledButInactiveSpecGroupsFound => ResourceManager.GetString("EnabledButInactiveSpecGroupsFound", Culture);

        public static string EndingCase => ResourceManager.GetString("EndingCase", Culture);

        public static string EndingCycle => ResourceManager.GetString("EndingCycle", Culture);

        public static string EngineConfigurationFile => ResourceManager.GetString("EngineConfigurationFile", Culture);

        public static string EngineRequestingSSDResolution => ResourceManager.GetString("EngineRequestingSSDResolution", Culture);

        public static string EnteringRoutine => ResourceManager.GetString("EnteringRoutine", Culture);

        public static string Error => ResourceManager.GetString("Error", Culture);

        public static string ErrorAddingSignalToIOListSignalNameReturnedCode => ResourceManager.GetString("ErrorAddingSignalToIOListSignalNameReturnedCode", Culture);

        public static string ErrorAddingTagToOutputListReturnedCode => ResourceManager.GetString("ErrorAddingTagToOutputListReturnedCode", Culture);

        public static string ErrorAddingToIOReadListReturnedCode => ResourceManager.GetString("ErrorAddingToIOReadListReturnedCode", Culture);

        public static string ErrorAddingToIOWriteListReturnedCode => ResourceManager.GetString("ErrorAddingToIOWriteListReturnedCode", Culture);

        public static string ErrorBadValueOfITYPEFlag => ResourceManager.GetString("ErrorBadValueOfITYPEFlag", Culture);

        public static string ErrorClosingLogDevices => ResourceManager.GetString("ErrorClosingLogDevices", Culture);

        public static string ErrorCreatingEstimationExperiment => ResourceManager.GetString("ErrorCreatingEstimationExperiment", Culture);

        public static string ErrorDoesNotExist => ResourceManager.GetString("ErrorDoesNotExist", Culture);

        public static string ErrorEncounteredDuringModelExecution => ResourceManager.GetString("ErrorEncounteredDuringModelExecution", Culture);

        public static string ErrorEncounteredForVariable => ResourceManager.GetString("ErrorEncounteredForVariable", Culture);

        public static string ErrorEncounteredLocationDescription => ResourceManager.GetString("ErrorEncounteredLocationDescription", Culture);

        public static string ErrorEncounteredWhileAddingTagToLST_EXIOWRReturnedCode => ResourceManager.GetString("ErrorEncounteredWhileAddingTagToLST_EXIOWRReturnedCode", Culture);

        public static string ErrorEncounteredWhileAddingTagToLST_IMPLWRReturnedCode => ResourceManager.GetString("ErrorEncounteredWhileAddingTagToLST_IMPLWRReturnedCode", Culture);

        public static string ErrorEncounteredWhileApplyingWeightingFactorForVariable => ResourceManager.GetString("ErrorEncounteredWhileApplyingWeightingFactorForVariable", Culture);

        public static string ErrorEncounteredWhileCheckingForZeroIterations => ResourceManager.GetString("ErrorEncounteredWhileCheckingForZeroIterations", Culture);

        public static string ErrorEncounteredWhileCheckingScriptFileSpecification => ResourceManager.GetString("ErrorEncounteredWhileCheckingScriptFileSpecification", Culture);

        public static string ErrorEncounteredWhileProcessingRetrievedResultObjectForVariable => ResourceManager.GetString("ErrorEncounteredWhileProcessingRetrievedResultObjectForVariable", Culture);

        public static string ErrorEncounteredWhileResettingModelWatchdogValueForModel => ResourceManager.GetString("ErrorEncounteredWhileResettingModelWatchdogValueForModel", Culture);

        public static string ErrorEncounteredWhileRetrieveValueForVariable => ResourceManager.GetString("ErrorEncounteredWhileRetrieveValueForVariable", Culture);

        public static string ErrorEncounteredWhileRetrievingModelWatchdogCount => ResourceManager.GetString("ErrorEncounteredWhileRetrievingModelWatchdogCount", Culture);

        public static string ErrorEncounteredWhileRetrievingModelWatchdogCountForRTOModel => ResourceManager.GetString("ErrorEncounteredWhileRetrievingModelWatchdogCountForRTOModel", Culture);

        public static string ErrorEncounteredWhileRunning => ResourceManager.GetString("ErrorEncounteredWhileRunning", Culture);

        public static string ErrorEncounteredWhileSendingMessageToClient => ResourceManager.GetString("ErrorEncounteredWhileSendingMessageToClient", Culture);

        public static string ErrorEncounteredWhileSettingValueForAVariable => ResourceManager.GetString("ErrorEncounteredWhileSettingValueForAVariable", Culture);

        public static string ErrorEncounteredWhileWriting => ResourceManager.GetString("ErrorEncounteredWhileWriting", Culture);

        public static string ErrorEncoutneredWhileWritingALineToHistoryFor => ResourceManager.GetString("ErrorEncoutneredWhileWritingALineToHistoryFor", Culture);

        public static string ErrorGettingCurrentOptimizationSystemStatusValues => ResourceManager.GetString("ErrorGettingCurrentOptimizationSystemStatusValues", Culture);

        public static string ErrorGettingCurrentUnitsFor => ResourceManager.GetString("ErrorGettingCurrentUnitsFor", Culture);

        public static string ErrorGettingDBTimestampReloadingSkipped => ResourceManager.GetString("ErrorGettingDBTimestampReloadingSkipped", Culture);

        public static string ErrorGettingDataForReadListReturnedCode => ResourceManager.GetString("ErrorGettingDataForReadListReturnedCode", Culture);

        public static string ErrorGettingImplementationSteadyStateDetectionSignalSigRmpSSDetect => ResourceManager.GetString("ErrorGettingImplementationSteadyStateDetectionSignalSigRmpSSDetect", Culture);

        public static string ErrorGettingImplemetationForceSignalSigRmpForceSS => ResourceManager.GetString("ErrorGettingImplemetationForceSignalSigRmpForceSS", Culture);

        public static string ErrorGettingParameterTypeFor => ResourceManager.GetString("ErrorGettingParameterTypeFor", Culture);

        public static string ErrorGettingParameterTypeTagParameterName => ResourceManager.GetString("ErrorGettingParameterTypeTagParameterName", Culture);

        public static string ErrorGettingSignalReadListReturnedCode => ResourceManager.GetString("ErrorGettingSignalReadListReturnedCode", Culture);

        public static string ErrorGettingWeightFactorForVariable => ResourceManager.GetString("ErrorGettingWeightFactorForVariable", Culture);

        public static string ErrorImplReadingInputListReturnedCode => ResourceManager.GetString("ErrorImplReadingInputListReturnedCode", Culture);

        public static string ErrorInPairingOperationFor => ResourceManager.GetString("ErrorInPairingOperationFor", Culture);

        public static string ErrorInitializingIOListsReturnedErrorCodeWillCheckWhetherProcessDataCanBeUsedAsBackupLater => ResourceManager.GetString("ErrorInitializingIOListsReturnedErrorCodeWillCheckWhetherProcessDataCanBeUsedAsBackupLater", Culture);

        public static string ErrorInitializingImplemetationForceSignalSigRmpForceSS => ResourceManager.GetString("ErrorInitializingImplemetationForceSignalSigRmpForceSS", Culture);

        public static string ErrorInitializingSignalIOReadListReturnedCode => ResourceManager.GetString("ErrorInitializingSignalIOReadListReturnedCode", Culture);

        public static string ErrorInitializingSignalIOWriteListReturnedCode => ResourceManager.GetString("ErrorInitializingSignalIOWriteListReturnedCode", Culture);

        public static string ErrorInvalidRunTypeSelected => ResourceManager.GetString("ErrorInvalidRunTypeSelected", Culture);

        public static string ErrorInvokingHISTORYDEVICECommand => ResourceManager.GetString("ErrorInvokingHISTORYDEVICECommand", Culture);

        public static string ErrorInvokingInitializationScript => ResourceManager.GetString("ErrorInvokingInitializationScript", Culture);

        public static string ErrorLoadingPleaseCheckThatIsCorrectlyInstalled => ResourceManager.GetString("ErrorLoadingPleaseCheckThatIsCorrectlyInstalled", Culture);

        public static string ErrorOccurredDuringSetUpOfEstimationProblem => ResourceManager.GetString("ErrorOccurredDuringSetUpOfEstimationProblem", Culture);

        public static string ErrorPairSPECFlag => ResourceManager.GetString("ErrorPairSPECFlag", Culture);

        public static string ErrorPuttingSignalWriteListViaCIMIOReturnedCodeProcessDataBackupIsNotAvailable => ResourceManager.GetString("ErrorPuttingSignalWriteListViaCIMIOReturnedCodeProcessDataBackupIsNotAvailable", Culture);

        public static string ErrorPuttingSignalWriteListViaCIMIOReturnedCodeWillTryToUseProcessData => ResourceManager.GetString("ErrorPuttingSignalWriteListViaCIMIOReturnedCodeWillTryToUseProcessData", Culture);

        public static string ErrorREADINGTypeIntegerParameterValue => ResourceManager.GetString("ErrorREADINGTypeIntegerParameterValue", Culture);

        public static string ErrorREADINGTypeRealParameterValue => ResourceManager.GetString("ErrorREADINGTypeRealParameterValue", Culture);

        public static string ErrorREADINGTypeStringParameterValue => ResourceManager.GetString("ErrorREADINGTypeStringParameterValue", Culture);

        public static string ErrorReadingImpInputListReturnedCode => ResourceManager.GetString("ErrorReadingImpInputListReturnedCode", Culture);

        public static string ErrorReadingRecordFromStatsFile => ResourceManager.GetString("ErrorReadingRecordFromStatsFile", Culture);

        public static string ErrorReadingSignalInputListReturnedCode => ResourceManager.GetString("ErrorReadingSignalInputListReturnedCode", Culture);

        public static string ErrorResettingIOReadListReturnedCodeArgs => ResourceManager.GetString("ErrorResettingIOReadListReturnedCodeArgs", Culture);

        public static string ErrorResettingIOWriteListReturnedCode => ResourceManager.GetString("ErrorResettingIOWriteListReturnedCode", Culture);

        public static string ErrorResettingIOWriteListReturnedCodeArgs => ResourceManager.GetString("ErrorResettingIOWriteListReturnedCodeArgs", Culture);

        public static string ErrorResettingJournaling => ResourceManager.GetString("ErrorResettingJournaling", Culture);

        public static string ErrorResolvingIOReadListReturnedCode => ResourceManager.GetString("ErrorResolvingIOReadListReturnedCode", Culture);

        public static string ErrorResolvingSignalReadListReturnedCode => ResourceManager.GetString("ErrorResolvingSignalReadListReturnedCode", Culture);

        public static string ErrorResolvingSignalWriteListReturnedCode => ResourceManager.GetString("ErrorResolvingSignalWriteListReturnedCode", Culture);

        public static string ErrorResolvingWriteListReturnedCode => ResourceManager.GetString("ErrorResolvingWriteListReturnedCode", Culture);

        public static string ErrorSavingOPTDCSXFile => ResourceManager.GetString("ErrorSavingOPTDCSXFile", Culture);

        public static string ErrorSavingOPTVCXFile => ResourceManager.GetString("ErrorSavingOPTVCXFile", Culture);

        public static string ErrorSavingPRMDCSXFile => ResourceManager.GetString("ErrorSavingPRMDCSXFile", Culture);

        public static string ErrorSavingPRMVCXFile => ResourceManager.GetString("ErrorSavingPRMVCXFile", Culture);

        public static string ErrorSettingParameterValue => ResourceManager.GetString("ErrorSettingParameterValue", Culture);

        public static string ErrorSettingTimer => ResourceManager.GetString("ErrorSettingTimer", Culture);

        public static string ErrorSettingUpJournalingTo => ResourceManager.GetString("ErrorSettingUpJournalingTo", Culture);

        public static string ErrorSettingVariableLowerBound => ResourceManager.GetString("ErrorSettingVariableLowerBound", Culture);

        public static string ErrorSettingVariableSpec => ResourceManager.GetString("ErrorSettingVariableSpec", Culture);

        public static string ErrorSettingVariableStepBound => ResourceManager.GetString("ErrorSettingVariableStepBound", Culture);

        public static string ErrorSettingVariableUpperBound => ResourceManager.GetString("ErrorSettingVariableUpperBound", Culture);

        public static string ErrorSettingVariableValue => ResourceManager.GetString("ErrorSettingVariableValue", Culture);

        public static string ErrorSolvingCase => ResourceManager.GetString("ErrorSolvingCase", Culture);

        public static string ErrorSolvingCaseZeroIterationFor => ResourceManager.GetString("ErrorSolvingCaseZeroIterationFor", Culture);

        public static string ErrorSolvingCaseZeroIterations => ResourceManager.GetString("ErrorSolvingCaseZeroIterations", Culture);

        public static string ErrorSubmittingMeasurementFor => ResourceManager.GetString("ErrorSubmittingMeasurementFor", Culture);

        public static string ErrorUnknownRunTypeSelected => ResourceManager.GetString("ErrorUnknownRunTypeSelected", Culture);

        public static string ErrorWritingOutputListReturnedCode => ResourceManager.GetString("ErrorWritingOutputListReturnedCode", Culture);

        public static string ErrorXSPECFlag => ResourceManager.GetString("ErrorXSPECFlag", Culture);

        public static string EstimationRunCompletedWith => ResourceManager.GetString("EstimationRunCompletedWith", Culture);

        public static string EstvarName => ResourceManager.GetString("EstvarName", Culture);

        public static string EstvarValue => ResourceManager.GetString("EstvarValue", Culture);

        public static string EventOccurredInRunModelProcedureClientTriedToRunFailedToDetermineWhetherAnotherEORunIsUndBBB => ResourceManager.GetString("EventOccurredInRunModelProcedureClientTriedToRunFailedToDetermineWhetherAnotherEORunIsUndBBB", Culture);

        public static string EventOccurredInRunModelProcedureClientTriedToRunFailedToSetEORunActiveFlagForThisRunErr => ResourceManager.GetString("EventOccurredInRunModelProcedureClientTriedToRunFailedToSetEORunActiveFlagForThisRunErr", Culture);

        public static string EventOccurredInRunModelProcedureClientTriedToRunWaitForOtherAspenPlusEORunSToCompleteOnThBBB => ResourceManager.GetString("EventOccurredInRunModelProcedureClientTriedToRunWaitForOtherAspenPlusEORunSToCompleteOnThBBB", Culture);

        public static string EventOccurredInRunModelProcedureCybercode77572ClientTriedToRunAndFailedDueToTagNotHavingABBB => ResourceManager.GetString("EventOccurredInRunModelProcedureCybercode77572ClientTriedToRunAndFailedDueToTagNotHavingABBB", Culture);

        public static string EventOccurredInRunModelProcedureCybercode77756ClientTriedToRunAndFailedDueToGrossErrorDetBBB => ResourceManager.GetString("EventOccurredInRunModelProcedureCybercode77756ClientTriedToRunAndFailedDueToGrossErrorDetBBB", Culture);

        public static string EventOccurredInRunModelProcedureCybercode77939ClientTriedToRunNotAllowedDueToSteadyStateDBBB => ResourceManager.GetString("EventOccurredInRunModelProcedureCybercode77939ClientTriedToRunNotAllowedDueToSteadyStateDBBB", Culture);

        public static string EventOccurredInRunModelProcedureCybercode77985ClientTriedToRunAndFailedDueToTagNotHavingABBB => ResourceManager.GetString("EventOccurredInRunModelProcedureCybercode77985ClientTriedToRunAndFailedDueToTagNotHavingABBB", Culture);

        public static string EventOccurredInRunProgressProcedureCybercode77693ClientTriedToRunAndFailedDueToUnitsConveBBB => ResourceManager.GetString("EventOccurredInRunProgressProcedureCybercode77693ClientTriedToRunAndFailedDueToUnitsConveBBB", Culture);

        public static string EventOccurredInRunProgressProcedureCybercode77821ClientRunModelAndFailedToRetrieveResultDBBB => ResourceManager.GetString("EventOccurredInRunProgressProcedureCybercode77821ClientRunModelAndFailedToRetrieveResultDBBB", Culture);

        public static string EventOccurredWithClientEI => ResourceManager.GetString("EventOccurredWithClientEI", Culture);

        public static string ExIOMapProblemLoadingOPTCaseDCSXFile => ResourceManager.GetString("ExIOMapProblemLoadingOPTCaseDCSXFile", Culture);

        public static string ExcludedCriticalVariable => ResourceManager.GetString("ExcludedCriticalVariable", Culture);

        public static string ExcludedNonCriticalVariable => ResourceManager.GetString("ExcludedNonCriticalVariable", Culture);

        public static string ExecutionTimeForModelExceededTimeoutExecutionWillBeTerminated => ResourceManager.GetString("ExecutionTimeForModelExceededTimeoutExecutionWillBeTerminated", Culture);

        public static string FailedRecheckingLicense => ResourceManager.GetString("FailedRecheckingLicense", Culture);

        public static string FailedToAccessProcessValuesTable => ResourceManager.GetString("FailedToAccessProcessValuesTable", Culture);

        public static string FailedToCheckoutAspenOnLineLicense => ResourceManager.GetString("FailedToCheckoutAspenOnLineLicense", Culture);

        public static string FailedToConvertToAnInteger => ResourceManager.GetString("FailedToConvertToAnInteger", Culture);

        public static string FailedToConvertValueForTag => ResourceManager.GetString("FailedToConvertValueForTag", Culture);

        public static string FailedToCopyTo => ResourceManager.GetString("FailedToCopyTo", Culture);

        public static string FailedToCreateAPConnectAPEngConnectObjectMakeSureAspenPlusAreFunctionalOnTheServerMachine => ResourceManager.GetString("FailedToCreateAPConnectAPEngConnectObjectMakeSureAspenPlusAreFunctionalOnTheServerMachine", Culture);

        public static string FailedToCreateTheSingletonRemoteObject => ResourceManager.GetString("FailedToCreateTheSingletonRemoteObject", Culture);

        public static string FailedToDumpTableToTextFile => ResourceManager.GetString("FailedToDumpTableToTextFile", Culture);

        public static string FailedToGetContentFromFile => ResourceManager.GetString("FailedToGetContentFromFile", Culture);

        public static string FailedToParseSolutionModelSpecificationForHYSYSEOSubflowsheetIntoAnInteger => ResourceManager.GetString("FailedToParseSolutionModelSpecificationForHYSYSEOSubflowsheetIntoAnInteger", Culture);

        public static string FailedToParseSolutionModelSpecificationIntoAnInteger => ResourceManager.GetString("FailedToParseSolutionModelSpecificationIntoAnInteger", Culture);

        public static string FailedToRetrieveContentFromFile => ResourceManager.GetString("FailedToRetrieveContentFromFile", Culture);

        public static string FailedToRetrieveFile => ResourceManager.GetString("FailedToRetrieveFile", Culture);

        public static string FailedToRetrieveFileContentBeforeAppending => ResourceManager.GetString("FailedToRetrieveFileContentBeforeAppending", Culture);

        public static string FailedToRetrieveInputFileContent => ResourceManager.GetString("FailedToRetrieveInputFileContent", Culture);

        public static string FailedToSetTagObjectForTag => ResourceManager.GetString("FailedToSetTagObjectForTag", Culture);

        public static string FalseConvergence => ResourceManager.GetString("FalseConvergence", Culture);

        public static string FileDoesNotExist => ResourceManager.GetString("FileDoesNotExist", Culture);

        public static string FileFOUND => ResourceManager.GetString("FileFOUND", Culture);

        public static string FileIdentifiedButDoesNotExist => ResourceManager.GetString("FileIdentifiedButDoesNotExist", Culture);

        public static string FileIsEmpty => ResourceManager.GetString("FileIsEmpty", Culture);

        public static string FinishedSolution => ResourceManager.GetString("FinishedSolution", Culture);

        public static string FolderDoesNotExist => ResourceManager.GetString("FolderDoesNotExist", Culture);

        public static string ForUnknownReason => ResourceManager.GetString("ForUnknownReason", Culture);

        public static string Format_RTOWatchModelNotAplusHYSYS => ResourceManager.GetString("Format_RTOWatchModelNotAplusHYSYS", Culture);

        public static string Full => ResourceManager.GetString("Full", Culture);

        public static string FullCaseFailedDueTo => ResourceManager.GetString("FullCaseFailedDueTo", Culture);

        public static string FullCaseONButCannotBeRunBecauseRequiredXFileOpt_dcsXSaveTurnedOff => ResourceManager.GetString("FullCaseONButCannotBeRunBecauseRequiredXFileOpt_dcsXSaveTurnedOff", Culture);

        public static string FullCaseONButNotRequired => ResourceManager.GetString("FullCaseONButNotRequired", Culture);

        public static string FullCaseONButNotRunDueReadSuppress => ResourceManager.GetString("FullCaseONButNotRunDueReadSuppress", Culture);

        public static string FullCaseONButNotRunDueToNoRamping => ResourceManager.GetString("FullCaseONButNotRunDueToNoRamping", Culture);

        public static string FullCaseWillNotBeRunBecauseCase2IsNotAnOptimizationCase => ResourceManager.GetString("FullCaseWillNotBeRunBecauseCase2IsNotAnOptimizationCase", Culture);

        public static string FullOptimizationCaseSimulationOfAllLoopsOn => ResourceManager.GetString("FullOptimizationCaseSimulationOfAllLoopsOn", Culture);

        public static string FullResultsWrittenWithOptimizeCase => ResourceManager.GetString("FullResultsWrittenWithOptimizeCase", Culture);

        public static string GEngRTCfgPathNameExists => ResourceManager.GetString("GEngRTCfgPathNameExists", Culture);

        public static string GVCBoundProcessingForNonRampedVariablesIsDISABLED => ResourceManager.GetString("GVCBoundProcessingForNonRampedVariablesIsDISABLED", Culture);

        public static string GVCBoundProcessingForNonRampedVariablesIsENABLED => ResourceManager.GetString("GVCBoundProcessingForNonRampedVariablesIsENABLED", Culture);

        public static string GeneratingSchedule => ResourceManager.GetString("GeneratingSchedule", Culture);

        public static string GrossErrorDetectionFailed => ResourceManager.GetString("GrossErrorDetectionFailed", Culture);

        public static string GrowthInPrivateMemoryGrowthInWorkingSet => ResourceManager.GetString("GrowthInPrivateMemoryGrowthInWorkingSet", Culture);

        public static string HasBadQuality => ResourceManager.GetString("HasBadQuality", Culture);

        public static string HasUnknownQualityFlag => ResourceManager.GetString("HasUnknownQualityFlag", Culture);

        public static string HistoryInformationIsNotAvailableOnMemoryYetPleaseTryLater => ResourceManager.GetString("HistoryInformationIsNotAvailableOnMemoryYetPleaseTryLater", Culture);

        public static string ImpPutErrorPuttingDataForWriteListReturnedCode => ResourceManager.GetString("ImpPutErrorPuttingDataForWriteListReturnedCode", Culture);

        public static string ImplMove => ResourceManager.GetString("ImplMove", Culture);

        public static string ImplTarget => ResourceManager.GetString("ImplTarget", Culture);

        public static string ImplementSolutionRawStatusCodeReturnedFromImpGet => ResourceManager.GetString("ImplementSolutionRawStatusCodeReturnedFromImpGet", Culture);

        public static string ImplementationReport => ResourceManager.GetString("ImplementationReport", Culture);

        public static string ImplementationStoppedDueToUnsteadyPlant => ResourceManager.GetString("ImplementationStoppedDueToUnsteadyPlant", Culture);

        public static string IncorrectCaseCommandSpecificationEncounteredForHYSYSEOSubflowsheet => ResourceManager.GetString("IncorrectCaseCommandSpecificationEncounteredForHYSYSEOSubflowsheet", Culture);

        public static string IncorrectSolutionModeSpecificationEncountneredExpectHYSYSEOSubflowsheetNameAndAnIntegerFoBBB => ResourceManager.GetString("IncorrectSolutionModeSpecificationEncountneredExpectHYSYSEOSubflowsheetNameAndAnIntegerFoBBB", Culture);

        public static string IncrMove => ResourceManager.GetString("IncrMove", Culture);

        public static string InformationFileDoesNotExist => ResourceManager.GetString("InformationFileDoesNotExist", Culture);

        public static string InitialMoveValueBadFor => ResourceManager.GetString("InitialMoveValueBadFor", Culture);

        public static string InitialPrivateMemoryInKBInitialWorkingSetInKB => ResourceManager.GetString("InitialPrivateMemoryInKBInitialWorkingSetInKB", Culture);

        public static string InitialSetpointHiValueBadFor => ResourceManager.GetString("InitialSetpointHiValueBadFor", Culture);

        public static string InitialSetpointLoValueBadFor => ResourceManager.GetString("InitialSetpointLoValueBadFor", Culture);

        public static string InitialSetpointValueBadFor => ResourceManager.GetString("InitialSetpointValueBadFor", Culture);

        public static string InitialStepBoundValueBadFor => ResourceManager.GetString("InitialStepBoundValueBadFor", Culture);

        public static string InitialUpperBoundValueBadFor => ResourceManager.GetString("InitialUpperBoundValueBadFor", Culture);

        public static string InitializationRunsAreNotCurrentlySupported => ResourceManager.GetString("InitializationRunsAreNotCurrentlySupported", Culture);

        public static string InitializeEOFailedToLoadFile => ResourceManager.GetString("InitializeEOFailedToLoadFile", Culture);

        public static string InitializeEOPos20 => ResourceManager.GetString("InitializeEOPos20", Culture);

        public static string InitializeEOPos30 => ResourceManager.GetString("InitializeEOPos30", Culture);

        public static string InitializeEOPos40 => ResourceManager.GetString("InitializeEOPos40", Culture);

        public static string InitializeEOPos50 => ResourceManager.GetString("InitializeEOPos50", Culture);

        public static string InitializeEOPos60 => ResourceManager.GetString("InitializeEOPos60", Culture);

        public static string InitializeEOPos70 => ResourceManager.GetString("InitializeEOPos70", Culture);

        public static string InitializeEOPos80 => ResourceManager.GetString("InitializeEOPos80", Culture);

        public static string InitializingEOModel => ResourceManager.GetString("InitializingEOModel", Culture);

        public static string InitializingModel => ResourceManager.GetString("InitializingModel", Culture);

        public static string Input => ResourceManager.GetString("Input", Culture);

        public static string InputFileDoesNotExist => ResourceManager.GetString("InputFileDoesNotExist", Culture);

        public static string InputQualityBad => ResourceManager.GetString("InputQualityBad", Culture);

        public static string InputTag => ResourceManager.GetString("InputTag", Culture);

        public static string InputVariables => ResourceManager.GetString("InputVariables", Culture);

        public static string InvalidCaseTypeRequested => ResourceManager.GetString("InvalidCaseTypeRequested", Culture);

        public static string InvalidMappingOptionIn => ResourceManager.GetString("InvalidMappingOptionIn", Culture);

        public static string InvalidPHASE => ResourceManager.GetString("InvalidPHASE", Culture);

        public static string InvalidParameterNameSpecificationForTagEncountered => ResourceManager.GetString("InvalidParameterNameSpecificationForTagEncountered", Culture);

        public static string InvalidReadWriteFlag => ResourceManager.GetString("InvalidReadWriteFlag", Culture);

        public static string InvalidRequestFlag => ResourceManager.GetString("InvalidRequestFlag", Culture);

        public static string InvalidTopLevelHYSYSEOSubflowsheetNameEncountered => ResourceManager.GetString("InvalidTopLevelHYSYSEOSubflowsheetNameEncountered", Culture);

        public static string IsNotAValidTopLevelEOSubflowsheetName => ResourceManager.GetString("IsNotAValidTopLevelEOSubflowsheetName", Culture);

        public static string IsNotAValidTopLevelHYSYSEOSubflowsheetName => ResourceManager.GetString("IsNotAValidTopLevelHYSYSEOSubflowsheetName", Culture);

        public static string IsOpenAlreadyOutsideAspenOnLineUnableToProceedFurther => ResourceManager.GetString("IsOpenAlreadyOutsideAspenOnLineUnableToProceedFurther", Culture);

        public static string Iterations => ResourceManager.GetString("Iterations", Culture);

        public static string IterationsArgs => ResourceManager.GetString("IterationsArgs", Culture);

        public static string LastGoodValueOfUsed => ResourceManager.GetString("LastGoodValueOfUsed", Culture);

        public static string LastWriteTime => ResourceManager.GetString("LastWriteTime", Culture);

        public static string LeastSquareErrorIs => ResourceManager.GetString("LeastSquareErrorIs", Culture);

        public static string LeftHandSideIsMissingForLineIgnored => ResourceManager.GetString("LeftHandSideIsMissingForLineIgnored", Culture);

        public static string LettingPlantSettleAfterSolutionImplemented => ResourceManager.GetString("LettingPlantSettleAfterSolutionImplemented", Culture);

        public static string LicenseFailure => ResourceManager.GetString("LicenseFailure", Culture);

        public static string LimitViolationDetectedOnVariable => ResourceManager.GetString("LimitViolationDetectedOnVariable", Culture);

        public static string LineDoesnTContainAnEqualSignIgnored => ResourceManager.GetString("LineDoesnTContainAnEqualSignIgnored", Culture);

        public static string LineHasFewerThan2Fields => ResourceManager.GetString("LineHasFewerThan2Fields", Culture);

        public static string ListFailedToResolveViaCIMIOAndProcessDataCannotBeUsedAsBackup => ResourceManager.GetString("ListFailedToResolveViaCIMIOAndProcessDataCannotBeUsedAsBackup", Culture);

        public static string ListFailedToResolveViaCIMIOProcessDataIsUsed => ResourceManager.GetString("ListFailedToResolveViaCIMIOProcessDataIsUsed", Culture);

        public static string LoadingCleanUpSpecsTable => ResourceManager.GetString("LoadingCleanUpSpecsTable", Culture);

        public static string LoadingModelsTable => ResourceManager.GetString("LoadingModelsTable", Culture);

        public static string LoadingOnlineCommonToProcessDataBaseCode => ResourceManager.GetString("LoadingOnlineCommonToProcessDataBaseCode", Culture);

        public static string LoadingSetupTable => ResourceManager.GetString("LoadingSetupTable", Culture);

        public static string LoadingTagsTable => ResourceManager.GetString("LoadingTagsTable", Culture);

        public static string LoadingUnitsTable => ResourceManager.GetString("LoadingUnitsTable", Culture);

        public static string LoadingVariablesTable => ResourceManager.GetString("LoadingVariablesTable", Culture);

        public static string LoopsBeingOptimized => ResourceManager.GetString("LoopsBeingOptimized", Culture);

        public static string LoopsNotBeingOptimized => ResourceManager.GetString("LoopsNotBeingOptimized", Culture);

        public static string LoopsOffControl => ResourceManager.GetString("LoopsOffControl", Culture);

        public static string LoopsOffOptimization => ResourceManager.GetString("LoopsOffOptimization", Culture);

        public static string LoopsOnControl => ResourceManager.GetString("LoopsOnControl", Culture);

        public static string LoopsOnOptimization => ResourceManager.GetString("LoopsOnOptimization", Culture);

        public static string LowerBound => ResourceManager.GetString("LowerBound", Culture);

        public static string LowerClamp => ResourceManager.GetString("LowerClamp", Culture);

        public static string LowerVal => ResourceManager.GetString("LowerVal", Culture);

        public static string MappingCompleted => ResourceManager.GetString("MappingCompleted", Culture);

        public static string MappingOnlineCommonToXVectorCode => ResourceManager.GetString("MappingOnlineCommonToXVectorCode", Culture);

        public static string MappingXVectorToOnlineCommonCode => ResourceManager.GetString("MappingXVectorToOnlineCommonCode", Culture);

        public static string MaximumWaitingTimeExceeded => ResourceManager.GetString("MaximumWaitingTimeExceeded", Culture);

        public static string MeasExcludedFromModel => ResourceManager.GetString("MeasExcludedFromModel", Culture);

        public static string MemoryUsageForModelHasGrownTimesTheModelWillBeUnloaded => ResourceManager.GetString("MemoryUsageForModelHasGrownTimesTheModelWillBeUnloaded", Culture);

        public static string MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach => ResourceManager.GetString("MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach", Culture);

        public static string MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode => ResourceManager.GetString("MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode", Culture);

        public static string MiscellaneousInformation => ResourceManager.GetString("MiscellaneousInformation", Culture);

        public static string ModelFailedDuringEstimationPhase => ResourceManager.GetString("ModelFailedDuringEstimationPhase", Culture);

        public static string ModelFailedToOpen => ResourceManager.GetString("ModelFailedToOpen", Culture);

        public static string ModelFailedToOpenDueToIncompatibleACMACMRelatedProductVersion => ResourceManager.GetString("ModelFailedToOpenDueToIncompatibleACMACMRelatedProductVersion", Culture);

        public static string ModelIsRunning => ResourceManager.GetString("ModelIsRunning", Culture);

        public static string ModelName => ResourceManager.GetString("ModelName", Culture);

        public static string ModelOpened => ResourceManager.GetString("ModelOpened", Culture);

        public static string ModelOptimizationCompleted => ResourceManager.GetString("ModelOptimizationCompleted", Culture);

        public static string ModelPostOptimalSimulationCompleted => ResourceManager.GetString("ModelPostOptimalSimulationCompleted", Culture);

        public static string ModelRunSuccessfully => ResourceManager.GetString("ModelRunSuccessfully", Culture);

        public static string ModelSteadyStateEstimationCompleted => ResourceManager.GetString("ModelSteadyStateEstimationCompleted", Culture);

        public static string ModelSteadyStateEstimationFailure => ResourceManager.GetString("ModelSteadyStateEstimationFailure", Culture);

        public static string ModelSteadyStateEstimationPhaseCompleted => ResourceManager.GetString("ModelSteadyStateEstimationPhaseCompleted", Culture);

        public static string ModelSteadyStateSimulationCompleted => ResourceManager.GetString("ModelSteadyStateSimulationCompleted", Culture);

        public static string ModelSteadyStateSimulationFailure => ResourceManager.GetString("ModelSteadyStateSimulationFailure", Culture);

        public static string ModelSuccessfullyOpened => ResourceManager.GetString("ModelSuccessfullyOpened", Culture);

        public static string ModelVariableListDatabaseDoesNotExistPleasePerformOfflineToOnlineForThisModelFirst => ResourceManager.GetString("ModelVariableListDatabaseDoesNotExistPleasePerformOfflineToOnlineForThisModelFirst", Culture);

        public static string ModelWatchdogCountIsZeroOrNegativeRTOModelWillBeReinitialized => ResourceManager.GetString("ModelWatchdogCountIsZeroOrNegativeRTOModelWillBeReinitialized", Culture);

        public static string ModelsTableLoaded => ResourceManager.GetString("ModelsTableLoaded", Culture);

        public static string MoveType => ResourceManager.GetString("MoveType", Culture);

        public static string NeedToResolveSSDFirst => ResourceManager.GetString("NeedToResolveSSDFirst", Culture);

        public static string NewSetpointsAvailableSigNewSetpointsAlarm => ResourceManager.GetString("NewSetpointsAvailableSigNewSetpointsAlarm", Culture);

        public static string NoActiveDMCLimitDefined => ResourceManager.GetString("NoActiveDMCLimitDefined", Culture);

        public static string NoAltMeasSpecSwapPerformed => ResourceManager.GetString("NoAltMeasSpecSwapPerformed", Culture);

        public static string NoBaseValuesFileLocatedOneWillBeCreatedFromInitialValues => ResourceManager.GetString("NoBaseValuesFileLocatedOneWillBeCreatedFromInitialValues", Culture);

        public static string NoControlDVDefinedForRampTag => ResourceManager.GetString("NoControlDVDefinedForRampTag", Culture);

        public static string NoGoodValueAvailableForOneOrMoreParameter => ResourceManager.GetString("NoGoodValueAvailableForOneOrMoreParameter", Culture);

        public static string NoImplementationDueToUnsteadyPlant => ResourceManager.GetString("NoImplementationDueToUnsteadyPlant", Culture);

        public static string NoImplementationPointsDetectedOpenLoop => ResourceManager.GetString("NoImplementationPointsDetectedOpenLoop", Culture);

        public static string NoImplementionPointsDetectedClosedLoop => ResourceManager.GetString("NoImplementionPointsDetectedClosedLoop", Culture);

        public static string NoMeasParamSpecSwapPerformed => ResourceManager.GetString("NoMeasParamSpecSwapPerformed", Culture);

        public static string NoOverrideSpecSwapPerformed => ResourceManager.GetString("NoOverrideSpecSwapPerformed", Culture);

        public static string NoPointsDetectedClosedLoop => ResourceManager.GetString("NoPointsDetectedClosedLoop", Culture);

        public static string NoPointsDetectedOpenLoop => ResourceManager.GetString("NoPointsDetectedOpenLoop", Culture);

        public static string NoSolutionWillBeAttempedBecauseOfThis => ResourceManager.GetString("NoSolutionWillBeAttempedBecauseOfThis", Culture);

        public static string NoValueAvailableRunAborted => ResourceManager.GetString("NoValueAvailableRunAborted", Culture);

        public static string NoVariablesAvailableForSolutionImplementation => ResourceManager.GetString("NoVariablesAvailableForSolutionImplementation", Culture);

        public static string NoXFilesInUseNOTWritingBASEX => ResourceManager.GetString("NoXFilesInUseNOTWritingBASEX", Culture);

        public static string NonCritical => ResourceManager.GetString("NonCritical", Culture);

        public static string NonCriticalCimioWriteFailuresWillNotBeAllowed => ResourceManager.GetString("NonCriticalCimioWriteFailuresWillNotBeAllowed", Culture);

        public static string NonCriticalVariable => ResourceManager.GetString("NonCriticalVariable", Culture);

        public static string NonCriticalVariableBoundsCrossed => ResourceManager.GetString("NonCriticalVariableBoundsCrossed", Culture);

        public static string NonCriticalVariableBoundsCrossedPointOff => ResourceManager.GetString("NonCriticalVariableBoundsCrossedPointOff", Culture);

        public static string NonCriticalVariableOff => ResourceManager.GetString("NonCriticalVariableOff", Culture);

        public static string NonCriticalVariableSPChangedPointOff => ResourceManager.GetString("NonCriticalVariableSPChangedPointOff", Culture);

        public static string NonCriticalVariableSPLimitsCrossed => ResourceManager.GetString("NonCriticalVariableSPLimitsCrossed", Culture);

        public static string NonCriticalVariableSPLimitsCrossedPointOff => ResourceManager.GetString("NonCriticalVariableSPLimitsCrossedPointOff", Culture);

        public static string NonImplementationCause => ResourceManager.GetString("NonImplementationCause", Culture);

        public static string NonRampedPoints => ResourceManager.GetString("NonRampedPoints", Culture);

        public static string NonSpecificErrorCondition => ResourceManager.GetString("NonSpecificErrorCondition", Culture);

        public static string NonfatalERRORResolvingInputList => ResourceManager.GetString("NonfatalERRORResolvingInputList", Culture);

        public static string NonfatalERRORResolvingOutputList => ResourceManager.GetString("NonfatalERRORResolvingOutputList", Culture);

        public static string NonfatalErrorGettingDataForReadListReturnedCode => ResourceManager.GetString("NonfatalErrorGettingDataForReadListReturnedCode", Culture);

        public static string NonfatalErrorGettingSignalReadListReturnedCode => ResourceManager.GetString("NonfatalErrorGettingSignalReadListReturnedCode", Culture);

        public static string NonfatalErrorImplReadingInputListReturnedCode => ResourceManager.GetString("NonfatalErrorImplReadingInputListReturnedCode", Culture);

        public static string NonfatalErrorReadingImpInputListReturnedCode => ResourceManager.GetString("NonfatalErrorReadingImpInputListReturnedCode", Culture);

        public static string NonfatalErrorResolvingIOReadListReturnedCode => ResourceManager.GetString("NonfatalErrorResolvingIOReadListReturnedCode", Culture);

        public static string NonfatalErrorResolvingSignalReadListReturnedCode => ResourceManager.GetString("NonfatalErrorResolvingSignalReadListReturnedCode", Culture);

        public static string NonfatalErrorResolvingSignalWriteListReturnedCode => ResourceManager.GetString("NonfatalErrorResolvingSignalWriteListReturnedCode", Culture);

        public static string NonfatalErrorResolvingWriteListReturnedCode => ResourceManager.GetString("NonfatalErrorResolvingWriteListReturnedCode", Culture);

        public static string Normal => ResourceManager.GetString("Normal", Culture);

        public static string NotRun2 => ResourceManager.GetString("NotRun2", Culture);

        public static string NumericTagConnectedToStringParameter => ResourceManager.GetString("NumericTagConnectedToStringParameter", Culture);

        public static string NumericTagConnectedToStringParameterForOutput => ResourceManager.GetString("NumericTagConnectedToStringParameterForOutput", Culture);

        public static string OnDemandModelRunIsNotAllowedWhenTheProjectRunsInRTOMode => ResourceManager.GetString("OnDemandModelRunIsNotAllowedWhenTheProjectRunsInRTOMode", Culture);

        public static string OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered => ResourceManager.GetString("OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered", Culture);

        public static string OneOrMoreSpecifiedScriptFileIsMissing => ResourceManager.GetString("OneOrMoreSpecifiedScriptFileIsMissing", Culture);

        public static string OnlineOptimiseReturnCode => ResourceManager.GetString("OnlineOptimiseReturnCode", Culture);

        public static string OpeningModel => ResourceManager.GetString("OpeningModel", Culture);

        public static string OpeningModel2 => ResourceManager.GetString("OpeningModel2", Culture);

        public static string OptimStatus => ResourceManager.GetString("OptimStatus", Culture);

        public static string OptimizationCase => ResourceManager.GetString("OptimizationCase", Culture);

        public static string OptimizationRunsAreNotCurrentlySupported => ResourceManager.GetString("OptimizationRunsAreNotCurrentlySupported", Culture);

        public static string OptimizationSolutionMoveReport => ResourceManager.GetString("OptimizationSolutionMoveReport", Culture);

        public static string OptimizationStatus => ResourceManager.GetString("OptimizationStatus", Culture);

        public static string OptimizationTarget => ResourceManager.GetString("OptimizationTarget", Culture);

        public static string Optimize => ResourceManager.GetString("Optimize", Culture);

        public static string OptimizeCaseInputVariableValidityCheckReport => ResourceManager.GetString("OptimizeCaseInputVariableValidityCheckReport", Culture);

        public static string OptimizeStatusDVBadFor => ResourceManager.GetString("OptimizeStatusDVBadFor", Culture);

        public static string OptimizeValue => ResourceManager.GetString("OptimizeValue", Culture);

        public static string OptimizerStarted => ResourceManager.GetString("OptimizerStarted", Culture);

        public static string OutputTo => ResourceManager.GetString("OutputTo", Culture);

        public static string OutputVariables => ResourceManager.GetString("OutputVariables", Culture);

        public static string OverrideValueOfUsed => ResourceManager.GetString("OverrideValueOfUsed", Culture);

        public static string PIDIsZeroAndWillNotBeAdded => ResourceManager.GetString("PIDIsZeroAndWillNotBeAdded", Culture);

        public static string ParamExcludedFromModel => ResourceManager.GetString("ParamExcludedFromModel", Culture);

        public static string ParamOverrideOfUsed => ResourceManager.GetString("ParamOverrideOfUsed", Culture);

        public static string Parameter => ResourceManager.GetString("Parameter", Culture);

        public static string ParameterCaseInputVariableValidityCheckReport => ResourceManager.GetString("ParameterCaseInputVariableValidityCheckReport", Culture);

        public static string ParameterNotDefinedNoWriteToDCSPerformed => ResourceManager.GetString("ParameterNotDefinedNoWriteToDCSPerformed", Culture);

        public static string ParameterTag => ResourceManager.GetString("ParameterTag", Culture);

        public static string ParameterValue => ResourceManager.GetString("ParameterValue", Culture);

        public static string PathName => ResourceManager.GetString("PathName", Culture);

        public static string PathNameDoesNotExist => ResourceManager.GetString("PathNameDoesNotExist", Culture);

        public static string PhysicalTypeMismatchBetweenVariable => ResourceManager.GetString("PhysicalTypeMismatchBetweenVariable", Culture);

        public static string PhysicalTypeMismatchPleaseFixUnitMismatchBetweenTagsAndVariablesThatAreLinked => ResourceManager.GetString("PhysicalTypeMismatchPleaseFixUnitMismatchBetweenTagsAndVariablesThatAreLinked", Culture);

        public static string PreRunConditionTagIDDoesNotExistInDictionaryForModel => ResourceManager.GetString("PreRunConditionTagIDDoesNotExistInDictionaryForModel", Culture);

        public static string PrimaryTagValue => ResourceManager.GetString("PrimaryTagValue", Culture);

        public static string PrivateMemoryInKBWorkingSetInKB => ResourceManager.GetString("PrivateMemoryInKBWorkingSetInKB", Culture);

        public static string ProblemCallingCycleCleanup => ResourceManager.GetString("ProblemCallingCycleCleanup", Culture);

        public static string ProblemCopyingToTemporary => ResourceManager.GetString("ProblemCopyingToTemporary", Culture);

        public static string ProblemCreating => ResourceManager.GetString("ProblemCreating", Culture);

        public static string ProblemDeletingFile => ResourceManager.GetString("ProblemDeletingFile", Culture);

        public static string ProblemDuringSolverSolutionProcessingCase => ResourceManager.GetString("ProblemDuringSolverSolutionProcessingCase", Culture);

        public static string ProblemExecutingScript => ResourceManager.GetString("ProblemExecutingScript", Culture);

        public static string ProblemGeneratingMoveReport => ResourceManager.GetString("ProblemGeneratingMoveReport", Culture);

        public static string ProblemGettingXFileNameFor => ResourceManager.GetString("ProblemGettingXFileNameFor", Culture);

        public static string ProblemGettingXFileWriteFlagFor => ResourceManager.GetString("ProblemGettingXFileWriteFlagFor", Culture);

        public static string ProblemInitializingAccessToDCS => ResourceManager.GetString("ProblemInitializingAccessToDCS", Culture);

        public static string ProblemInitializingJournalDevice => ResourceManager.GetString("ProblemInitializingJournalDevice", Culture);

        public static string ProblemInitializingSolver => ResourceManager.GetString("ProblemInitializingSolver", Culture);

        public static string ProblemInvokingEndOfCycleScript => ResourceManager.GetString("ProblemInvokingEndOfCycleScript", Culture);

        public static string ProblemInvokingPreOptimizationScripts => ResourceManager.GetString("ProblemInvokingPreOptimizationScripts", Culture);

        public static string ProblemInvokingScript => ResourceManager.GetString("ProblemInvokingScript", Culture);

        public static string ProblemLoading => ResourceManager.GetString("ProblemLoading", Culture);

        public static string ProblemProcessingExternalData => ResourceManager.GetString("ProblemProcessingExternalData", Culture);

        public static string ProblemReadingSigProcCase2 => ResourceManager.GetString("ProblemReadingSigProcCase2", Culture);

        public static string ProblemRenamingTemporaryTo => ResourceManager.GetString("ProblemRenamingTemporaryTo", Culture);

        public static string ProblemSavingSnapshot => ResourceManager.GetString("ProblemSavingSnapshot", Culture);

        public static string ProblemSavingXFile => ResourceManager.GetString("ProblemSavingXFile", Culture);

        public static string ProblemSavingXFileId => ResourceManager.GetString("ProblemSavingXFileId", Culture);

        public static string ProblemSettingCycle_Case_Number => ResourceManager.GetString("ProblemSettingCycle_Case_Number", Culture);

        public static string ProblemSettingHistoryDevice => ResourceManager.GetString("ProblemSettingHistoryDevice", Culture);

        public static string ProblemSettingIntegerParameter => ResourceManager.GetString("ProblemSettingIntegerParameter", Culture);

        public static string ProblemSettingIntegerParameterCycle_Case_Number => ResourceManager.GetString("ProblemSettingIntegerParameterCycle_Case_Number", Culture);

        public static string ProblemUpdatingHistoryList => ResourceManager.GetString("ProblemUpdatingHistoryList", Culture);

        public static string ProblemUpdatingHistorySystem => ResourceManager.GetString("ProblemUpdatingHistorySystem", Culture);

        public static string ProblemWaitingForSteadyState => ResourceManager.GetString("ProblemWaitingForSteadyState", Culture);

        public static string ProcessDataBackupIsNotAvailable => ResourceManager.GetString("ProcessDataBackupIsNotAvailable", Culture);

        public static string ProcessDataWillBeUsedAsBackup => ResourceManager.GetString("ProcessDataWillBeUsedAsBackup", Culture);

        public static string ProcessIDNotCapturedByProcessScanningWillBeAdded => ResourceManager.GetString("ProcessIDNotCapturedByProcessScanningWillBeAdded", Culture);

        public static string ProcessingAuxInputsTxt => ResourceManager.GetString("ProcessingAuxInputsTxt", Culture);

        public static string ProjectConfigurationReloaded => ResourceManager.GetString("ProjectConfigurationReloaded", Culture);

        public static string Quality => ResourceManager.GetString("Quality", Culture);

        public static string RTOMove => ResourceManager.GetString("RTOMove", Culture);

        public static string RTOOnlineDirectoryNameIsBlank => ResourceManager.GetString("RTOOnlineDirectoryNameIsBlank", Culture);

        public static string RTORunnerJustBeforeCallingStartCycle => ResourceManager.GetString("RTORunnerJustBeforeCallingStartCycle", Culture);

        public static string RamperCalculationsOutputToDCSIMS => ResourceManager.GetString("RamperCalculationsOutputToDCSIMS", Culture);

        public static string RawStatusCodeReturnedFromExIOLoad => ResourceManager.GetString("RawStatusCodeReturnedFromExIOLoad", Culture);

        public static string RawStatusCodeReturnedFromExIOMap => ResourceManager.GetString("RawStatusCodeReturnedFromExIOMap", Culture);

        public static string RawStatusCodeReturnedFromExIOMapP => ResourceManager.GetString("RawStatusCodeReturnedFromExIOMapP", Culture);

        public static string RawStatusCodeReturnedFromImpGet => ResourceManager.GetString("RawStatusCodeReturnedFromImpGet", Culture);

        public static string RawStatusCodeReturnedFromImpPut => ResourceManager.GetString("RawStatusCodeReturnedFromImpPut", Culture);

        public static string RawStatusCodeReturnedFromImpPutOI => ResourceManager.GetString("RawStatusCodeReturnedFromImpPutOI", Culture);

        public static string ReSimulationRunComplete => ResourceManager.GetString("ReSimulationRunComplete", Culture);

        public static string ReadSuppressEnabled => ResourceManager.GetString("ReadSuppressEnabled", Culture);

        public static string ReadSuppressScriptDoesNotExist => ResourceManager.GetString("ReadSuppressScriptDoesNotExist", Culture);

        public static string ReadSuppressionEnabled => ResourceManager.GetString("ReadSuppressionEnabled", Culture);

        public static string RelativeFunctionConvergence => ResourceManager.GetString("RelativeFunctionConvergence", Culture);

        public static string RemovingClient => ResourceManager.GetString("RemovingClient", Culture);

        public static string RequiredInputIsIncompleteForModel => ResourceManager.GetString("RequiredInputIsIncompleteForModel", Culture);

        public static string ResetOperatorAcceptRejectAtTheEndOfImplementation => ResourceManager.GetString("ResetOperatorAcceptRejectAtTheEndOfImplementation", Culture);

        public static string ResetOperatorAcceptRejectSigOperAcceptReject => ResourceManager.GetString("ResetOperatorAcceptRejectSigOperAcceptReject", Culture);

        public static string ResultForVariableIsNotAvailable => ResourceManager.GetString("ResultForVariableIsNotAvailable", Culture);

        public static string RetrievedEOInactiveEnabledSpecGroupNameForIsBlank => ResourceManager.GetString("RetrievedEOInactiveEnabledSpecGroupNameForIsBlank", Culture);

        public static string RetrievedEOInactiveEnabledSpecGroupNameForIsNull => ResourceManager.GetString("RetrievedEOInactiveEnabledSpecGroupNameForIsNull", Culture);

        public static string RetrievedNumberOfInactiveEnabledSpecGroupsForEOSubflowsheetIsNull => ResourceManager.GetString("RetrievedNumberOfInactiveEnabledSpecGroupsForEOSubflowsheetIsNull", Culture);

        public static string ReturnedCode0 => ResourceManager.GetString("ReturnedCode0", Culture);

        public static string ReturnedCode1 => ResourceManager.GetString("ReturnedCode1", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableLowerBound => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableLowerBound", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableQuality => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableQuality", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableSpec => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableSpec", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableStepBound => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableStepBound", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableUpperBound => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableUpperBound", Culture);

        public static string ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableValue => ResourceManager.GetString("ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableValue", Culture);

        public static string ReturnedTagValueSetFlagIsBlank => ResourceManager.GetString("ReturnedTagValueSetFlagIsBlank", Culture);

        public static string RightHandSideIsMissingForLineIgnored => ResourceManager.GetString("RightHandSideIsMissingForLineIgnored", Culture);

        public static string RightHandSideShouldBeANumericValueSpecificationIgnored => ResourceManager.GetString("RightHandSideShouldBeANumericValueSpecificationIgnored", Culture);

        public static string RoutineEIErrDescription => ResourceManager.GetString("RoutineEIErrDescription", Culture);

        public static string RunLogDataWritten => ResourceManager.GetString("RunLogDataWritten", Culture);

        public static string Running => ResourceManager.GetString("Running", Culture);

        public static string SavingBaseValuesToBaseX => ResourceManager.GetString("SavingBaseValuesToBaseX", Culture);

        public static string ScheduleGenerated => ResourceManager.GetString("ScheduleGenerated", Culture);

        public static string ScheduledModelExecutionForTheNext3Hours => ResourceManager.GetString("ScheduledModelExecutionForTheNext3Hours", Culture);

        public static string SchedulerDetectedBadSystemStatus => ResourceManager.GetString("SchedulerDetectedBadSystemStatus", Culture);

        public static string SchedulerDetectedWatchdogKillRequest => ResourceManager.GetString("SchedulerDetectedWatchdogKillRequest", Culture);

        public static string SchedulerDetectedWatchdogProcessFailure => ResourceManager.GetString("SchedulerDetectedWatchdogProcessFailure", Culture);

        public static string Seconds => ResourceManager.GetString("Seconds", Culture);

        public static string SeeFile => ResourceManager.GetString("SeeFile", Culture);

        public static string ServerErrorDCSTagDoesNotHaveCIMIODeviceName => ResourceManager.GetString("ServerErrorDCSTagDoesNotHaveCIMIODeviceName", Culture);

        public static string ServerIsBusyPleaseTryLater => ResourceManager.GetString("ServerIsBusyPleaseTryLater", Culture);

        public static string SetDCSReadIgnoreFlag => ResourceManager.GetString("SetDCSReadIgnoreFlag", Culture);

        public static string SetIOErrorResolvingReadListReturnedCode => ResourceManager.GetString("SetIOErrorResolvingReadListReturnedCode", Culture);

        public static string SetIONonfatalErrorResolvingReadListReturnedCode => ResourceManager.GetString("SetIONonfatalErrorResolvingReadListReturnedCode", Culture);

        public static string SetPoint => ResourceManager.GetString("SetPoint", Culture);

        public static string SetPointHigh => ResourceManager.GetString("SetPointHigh", Culture);

        public static string SetPointLow => ResourceManager.GetString("SetPointLow", Culture);

        public static string SetPoints => ResourceManager.GetString("SetPoints", Culture);

        public static string SetTo => ResourceManager.GetString("SetTo", Culture);

        public static string SetpointImplementationReportPrinted => ResourceManager.GetString("SetpointImplementationReportPrinted", Culture);

        public static string SetpointImplementationReportUpdated => ResourceManager.GetString("SetpointImplementationReportUpdated", Culture);

        public static string SetpointRamping => ResourceManager.GetString("SetpointRamping", Culture);

        public static string SetpointRampingStart => ResourceManager.GetString("SetpointRampingStart", Culture);

        public static string SetpointReviewApoWakeUpDetected => ResourceManager.GetString("SetpointReviewApoWakeUpDetected", Culture);

        public static string SetpointReviewFinished => ResourceManager.GetString("SetpointReviewFinished", Culture);

        public static string SetpointReviewITime => ResourceManager.GetString("SetpointReviewITime", Culture);

        public static string SetpointReviewStartingGRampDelay => ResourceManager.GetString("SetpointReviewStartingGRampDelay", Culture);

        public static string SetpointsAcceptedByOperator => ResourceManager.GetString("SetpointsAcceptedByOperator", Culture);

        public static string SetpointsAutoAccepted => ResourceManager.GetString("SetpointsAutoAccepted", Culture);

        public static string SetpointsAutoRejected => ResourceManager.GetString("SetpointsAutoRejected", Culture);

        public static string SetpointsRejectedByOperator => ResourceManager.GetString("SetpointsRejectedByOperator", Culture);

        public static string SettingUpEstimationRun => ResourceManager.GetString("SettingUpEstimationRun", Culture);

        public static string SetupTableLoaded => ResourceManager.GetString("SetupTableLoaded", Culture);

        public static string SigProcCase2HasAValueOfZero => ResourceManager.GetString("SigProcCase2HasAValueOfZero", Culture);

        public static string SignalNameEquals => ResourceManager.GetString("SignalNameEquals", Culture);

        public static string SingularConvergence => ResourceManager.GetString("SingularConvergence", Culture);

        public static string SnapshotDoesNotExist => ResourceManager.GetString("SnapshotDoesNotExist", Culture);

        public static string SnapshotNotFound => ResourceManager.GetString("SnapshotNotFound", Culture);

        public static string SolutionAndRelativeFunctionConvergence => ResourceManager.GetString("SolutionAndRelativeFunctionConvergence", Culture);

        public static string SolutionConvergence => ResourceManager.GetString("SolutionConvergence", Culture);

        public static string SolutionImplementationBookTitle => ResourceManager.GetString("SolutionImplementationBookTitle", Culture);

        public static string SolutionImplementationSwitchOFF => ResourceManager.GetString("SolutionImplementationSwitchOFF", Culture);

        public static string Solving => ResourceManager.GetString("Solving", Culture);

        public static string Spawning => ResourceManager.GetString("Spawning", Culture);

        public static string SpecGroupNames => ResourceManager.GetString("SpecGroupNames", Culture);

        public static string SpecGroupNamesIn => ResourceManager.GetString("SpecGroupNamesIn", Culture);

        public static string SpecifiedDLOPTFileWASFound => ResourceManager.GetString("SpecifiedDLOPTFileWASFound", Culture);

        public static string StartAtModelName => ResourceManager.GetString("StartAtModelName", Culture);

        public static string StartOfCycleDataSourceDefault => ResourceManager.GetString("StartOfCycleDataSourceDefault", Culture);

        public static string StartPositionValueBadFor => ResourceManager.GetString("StartPositionValueBadFor", Culture);

        public static string StartSource => ResourceManager.GetString("StartSource", Culture);

        public static string StartValue => ResourceManager.GetString("StartValue", Culture);

        public static string StartedSolvingHYSYSEOSubflowsheet => ResourceManager.GetString("StartedSolvingHYSYSEOSubflowsheet", Culture);

        public static string StartingAspenUtilitiesOptimizationRun => ResourceManager.GetString("StartingAspenUtilitiesOptimizationRun", Culture);

        public static string StartingCalibrationRunFor => ResourceManager.GetString("StartingCalibrationRunFor", Culture);

        public static string StartingCase => ResourceManager.GetString("StartingCase", Culture);

        public static string StartingCase1 => ResourceManager.GetString("StartingCase1", Culture);

        public static string StartingCase1Put => ResourceManager.GetString("StartingCase1Put", Culture);

        public static string StartingCase1ValidityCheck => ResourceManager.GetString("StartingCase1ValidityCheck", Culture);

        public static string StartingCase2Fetch => ResourceManager.GetString("StartingCase2Fetch", Culture);

        public static string StartingCase2GenericValidityCheck => ResourceManager.GetString("StartingCase2GenericValidityCheck", Culture);

        public static string StartingCase2Put => ResourceManager.GetString("StartingCase2Put", Culture);

        public static string StartingCaseAttempt => ResourceManager.GetString("StartingCaseAttempt", Culture);

        public static string StartingCaseAttemptB => ResourceManager.GetString("StartingCaseAttemptB", Culture);

        public static string StartingCommand => ResourceManager.GetString("StartingCommand", Culture);

        public static string StartingCycle => ResourceManager.GetString("StartingCycle", Culture);

        public static string StartingDataFitRun => ResourceManager.GetString("StartingDataFitRun", Culture);

        public static string StartingEstimationRun => ResourceManager.GetString("StartingEstimationRun", Culture);

        public static string StartingFullCaseFetch => ResourceManager.GetString("StartingFullCaseFetch", Culture);

        public static string StartingFullCaseGenericValidityCheck => ResourceManager.GetString("StartingFullCaseGenericValidityCheck", Culture);

        public static string StartingFullCasePut => ResourceManager.GetString("StartingFullCasePut", Culture);

        public static string StartingImplementationPhase => ResourceManager.GetString("StartingImplementationPhase", Culture);

        public static string StartingInitializationPhase => ResourceManager.GetString("StartingInitializationPhase", Culture);

        public static string StartingOptimizationRun => ResourceManager.GetString("StartingOptimizationRun", Culture);

        public static string StartingOptimizer => ResourceManager.GetString("StartingOptimizer", Culture);

        public static string StartingSetpointImplementation => ResourceManager.GetString("StartingSetpointImplementation", Culture);

        public static string StartingSolvingHYSYSEOSubflowsheet => ResourceManager.GetString("StartingSolvingHYSYSEOSubflowsheet", Culture);

        public static string StartingSteadyStateRun => ResourceManager.GetString("StartingSteadyStateRun", Culture);

        public static string StartingUpdateOfHistDatRecCount => ResourceManager.GetString("StartingUpdateOfHistDatRecCount", Culture);

        public static string SteadyStateDetectionFailed => ResourceManager.GetString("SteadyStateDetectionFailed", Culture);

        public static string SteadyStateRunUpdatingMappedInputVariables => ResourceManager.GetString("SteadyStateRunUpdatingMappedInputVariables", Culture);

        public static string StepBound => ResourceManager.GetString("StepBound", Culture);

        public static string StepBoundForSetTo00 => ResourceManager.GetString("StepBoundForSetTo00", Culture);

        public static string StillRunning => ResourceManager.GetString("StillRunning", Culture);

        public static string StoppedAtMaximumNumberOfIterations => ResourceManager.GetString("StoppedAtMaximumNumberOfIterations", Culture);

        public static string StringTagConnectedToNumericParameter => ResourceManager.GetString("StringTagConnectedToNumericParameter", Culture);

        public static string StringTagConnectedToNumericParameterForOutput => ResourceManager.GetString("StringTagConnectedToNumericParameterForOutput", Culture);

        public static string StringTypeSignalsNotCurrentlySupported => ResourceManager.GetString("StringTypeSignalsNotCurrentlySupported", Culture);

        public static string Successfully => ResourceManager.GetString("Successfully", Culture);

        public static string SynchronizationComplete => ResourceManager.GetString("SynchronizationComplete", Culture);

        public static string SynchronizingEO => ResourceManager.GetString("SynchronizingEO", Culture);

        public static string SyncronizingTimerWithRampFreqAndRampOffset => ResourceManager.GetString("SyncronizingTimerWithRampFreqAndRampOffset", Culture);

        public static string TIDTagName => ResourceManager.GetString("TIDTagName", Culture);

        public static string Tag => ResourceManager.GetString("Tag", Culture);

        public static string TagAndItsOverrideTagHaveDifferentValueDataType => ResourceManager.GetString("TagAndItsOverrideTagHaveDifferentValueDataType", Culture);

        public static string TagDictionaryDoesNotContainTID => ResourceManager.GetString("TagDictionaryDoesNotContainTID", Culture);

        public static string TagDisplayValue => ResourceManager.GetString("TagDisplayValue", Culture);

        public static string TagExistsInLocalValueFileButNotInTheRunningSystem => ResourceManager.GetString("TagExistsInLocalValueFileButNotInTheRunningSystem", Culture);

        public static string TagIDDoesNotExistInTagDictionary => ResourceManager.GetString("TagIDDoesNotExistInTagDictionary", Culture);

        public static string TagIDForSignalDoesNotExistInM_dicTIDTagInEng => ResourceManager.GetString("TagIDForSignalDoesNotExistInM_dicTIDTagInEng", Culture);

        public static string TagIsNotConfiguredToUseProcessDataAsBackup => ResourceManager.GetString("TagIsNotConfiguredToUseProcessDataAsBackup", Culture);

        public static string TagIsNotSteadyWhenClientTriedToRunModel => ResourceManager.GetString("TagIsNotSteadyWhenClientTriedToRunModel", Culture);

        public static string TagIsUsedMoreThanOnceAnd => ResourceManager.GetString("TagIsUsedMoreThanOnceAnd", Culture);

        public static string TagName => ResourceManager.GetString("TagName", Culture);

        public static string TagValueWasOutOfBoundWhenClientRanModelRunProceeded => ResourceManager.GetString("TagValueWasOutOfBoundWhenClientRanModelRunProceeded", Culture);

        public static string TagsTableLoaded => ResourceManager.GetString("TagsTableLoaded", Culture);

        public static string TargetTagVariableNameValue => ResourceManager.GetString("TargetTagVariableNameValue", Culture);

        public static string TargetValueBadFor => ResourceManager.GetString("TargetValueBadFor", Culture);

        public static string TerminatedDueToTimeOut => ResourceManager.GetString("TerminatedDueToTimeOut", Culture);

        public static string TheAverageOfPreConditionTagExceededValidityLimitModelWillNotRun => ResourceManager.GetString("TheAverageOfPreConditionTagExceededValidityLimitModelWillNotRun", Culture);

        public static string TheAverageQualityOfPreConditionTagIsBadModelWillNotRun => ResourceManager.GetString("TheAverageQualityOfPreConditionTagIsBadModelWillNotRun", Culture);

        public static string TheAverageValueOfPreConditionTagIsFrozenModelWillNotRun => ResourceManager.GetString("TheAverageValueOfPreConditionTagIsFrozenModelWillNotRun", Culture);

        public static string TheModelHasMoreThanOneEOSubflowsheetParameterNameSpecificationForTagMustIncludeHYSYSEOSubBBB => ResourceManager.GetString("TheModelHasMoreThanOneEOSubflowsheetParameterNameSpecificationForTagMustIncludeHYSYSEOSubBBB", Culture);

        public static string TheNextSequenceCycleWillStartAround => ResourceManager.GetString("TheNextSequenceCycleWillStartAround", Culture);

        public static string TheQualityOfPreConditionTagIsNeverSetModelWillNotRun => ResourceManager.GetString("TheQualityOfPreConditionTagIsNeverSetModelWillNotRun", Culture);

        public static string TheQualityOfTheAverageValueOfPreConditionTagIsNeverSetModelWillNotRun => ResourceManager.GetString("TheQualityOfTheAverageValueOfPreConditionTagIsNeverSetModelWillNotRun", Culture);

        public static string TheSelectedHistoryFolderMayNoLongerInMemoryAnyMore => ResourceManager.GetString("TheSelectedHistoryFolderMayNoLongerInMemoryAnyMore", Culture);

        public static string TheStatusOfPreConditionTagIsBadModelWillNotRun => ResourceManager.GetString("TheStatusOfPreConditionTagIsBadModelWillNotRun", Culture);

        public static string TheTagIDOfTheTagForStoringModelRunStatusForModelDoesNotExistInDictionary => ResourceManager.GetString("TheTagIDOfTheTagForStoringModelRunStatusForModelDoesNotExistInDictionary", Culture);

        public static string TheTagIDOfTheTagForStoringTheConsecutiveNumberOfSuccessfulRunsForModelDoesNotExistInDictiBBB => ResourceManager.GetString("TheTagIDOfTheTagForStoringTheConsecutiveNumberOfSuccessfulRunsForModelDoesNotExistInDictiBBB", Culture);

        public static string TheTagIDOfTheTagForStoringTheDateOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary => ResourceManager.GetString("TheTagIDOfTheTagForStoringTheDateOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary", Culture);

        public static string TheTagIDOfTheTagForStoringTheTimeOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary => ResourceManager.GetString("TheTagIDOfTheTagForStoringTheTimeOfTheLastSuccessfulRunsForModelDoesNotExistInDictionary", Culture);

        public static string TheTagIDOfTheTagToResetAfterSuccessfulRunForModelDoesNotExistInDictionary => ResourceManager.GetString("TheTagIDOfTheTagToResetAfterSuccessfulRunForModelDoesNotExistInDictionary", Culture);

        public static string TheValueForVariableCannotBeParsedAsADouble => ResourceManager.GetString("TheValueForVariableCannotBeParsedAsADouble", Culture);

        public static string TheValueOfPreConditionTagExceededValidityLimitModelWillNotRun => ResourceManager.GetString("TheValueOfPreConditionTagExceededValidityLimitModelWillNotRun", Culture);

        public static string TheValueOfPreConditionTagIsBlankOrContainsSpaceOnlyModelWillNotRun => ResourceManager.GetString("TheValueOfPreConditionTagIsBlankOrContainsSpaceOnlyModelWillNotRun", Culture);

        public static string TheValueOfPreConditionTagIsFrozenModelWillNotRun => ResourceManager.GetString("TheValueOfPreConditionTagIsFrozenModelWillNotRun", Culture);

        public static string TheValueOfPreConditionTagIsModelRunWillProceed => ResourceManager.GetString("TheValueOfPreConditionTagIsModelRunWillProceed", Culture);

        public static string TheValueOfPreConditionTagIsModelWillNotRun => ResourceManager.GetString("TheValueOfPreConditionTagIsModelWillNotRun", Culture);

        public static string ThereIsNoDifferenceBetweenConfigurationInfoAbsorbedBySSDProgramAndThatAbsorbedByCurrentEnBBB => ResourceManager.GetString("ThereIsNoDifferenceBetweenConfigurationInfoAbsorbedBySSDProgramAndThatAbsorbedByCurrentEnBBB", Culture);

        public static string ThereIsNoNeedToReloadConfigurationInfo => ResourceManager.GetString("ThereIsNoNeedToReloadConfigurationInfo", Culture);

        public static string ThereIsNoRecordInSetupTable => ResourceManager.GetString("ThereIsNoRecordInSetupTable", Culture);

        public static string ThereWasErrorResolvingImpInputList => ResourceManager.GetString("ThereWasErrorResolvingImpInputList", Culture);

        public static string ThereWasErrorResolvingOutputList => ResourceManager.GetString("ThereWasErrorResolvingOutputList", Culture);

        public static string ThereWasErrorResolvingReadList => ResourceManager.GetString("ThereWasErrorResolvingReadList", Culture);

        public static string ThereWasErrorResolvingSignalReadList => ResourceManager.GetString("ThereWasErrorResolvingSignalReadList", Culture);

        public static string ThisOperationIsOnlyApplicableWhenAnAspenPlusOrAspenHYSYSModelIsRunningInRTOModeAndRTOCyclBBB => ResourceManager.GetString("ThisOperationIsOnlyApplicableWhenAnAspenPlusOrAspenHYSYSModelIsRunningInRTOModeAndRTOCyclBBB", Culture);

        public static string ThisRunOptionIsNotSupportedBy => ResourceManager.GetString("ThisRunOptionIsNotSupportedBy", Culture);

        public static string TimeStamp => ResourceManager.GetString("TimeStamp", Culture);

        public static string TotalConstrainedRampPoints => ResourceManager.GetString("TotalConstrainedRampPoints", Culture);

        public static string TotalLoops => ResourceManager.GetString("TotalLoops", Culture);

        public static string TotalNonRampedPoints => ResourceManager.GetString("TotalNonRampedPoints", Culture);

        public static string TotalOfVars => ResourceManager.GetString("TotalOfVars", Culture);

        public static string TotalScanPoints => ResourceManager.GetString("TotalScanPoints", Culture);

        public static string UOM2 => ResourceManager.GetString("UOM2", Culture);

        public static string UnableToCreatePlantDataJournalFileNoCaseJournalFileSpecified => ResourceManager.GetString("UnableToCreatePlantDataJournalFileNoCaseJournalFileSpecified", Culture);

        public static string UnableToCreatePlantParametersJournalFileNoCaseJournalFileSpecified => ResourceManager.GetString("UnableToCreatePlantParametersJournalFileNoCaseJournalFileSpecified", Culture);

        public static string UnableToCreatePlantVCJournalFileNoCaseJournalFileSpecified => ResourceManager.GetString("UnableToCreatePlantVCJournalFileNoCaseJournalFileSpecified", Culture);

        public static string UnableToCreateReplayJournalFileNoCaseJournalFileSpecified => ResourceManager.GetString("UnableToCreateReplayJournalFileNoCaseJournalFileSpecified", Culture);

        public static string UnableToDetermineParameterTypeForWriteToDCS => ResourceManager.GetString("UnableToDetermineParameterTypeForWriteToDCS", Culture);

        public static string UndefinedDMCHighLimit => ResourceManager.GetString("UndefinedDMCHighLimit", Culture);

        public static string UndefinedDMCLowLimit => ResourceManager.GetString("UndefinedDMCLowLimit", Culture);

        public static string UnexpectedModelTypeEncountered => ResourceManager.GetString("UnexpectedModelTypeEncountered", Culture);

        public static string UnexpectedSolutionModeEncountered => ResourceManager.GetString("UnexpectedSolutionModeEncountered", Culture);

        public static string UnexpectedSolutionTypeForCase1 => ResourceManager.GetString("UnexpectedSolutionTypeForCase1", Culture);

        public static string UnexpectedSolutionTypeForCase2 => ResourceManager.GetString("UnexpectedSolutionTypeForCase2", Culture);

        public static string UnexpectedTableIDEncountered => ResourceManager.GetString("UnexpectedTableIDEncountered", Culture);

        public static string UnitsConversionFailed => ResourceManager.GetString("UnitsConversionFailed", Culture);

        public static string UnitsTableLoaded => ResourceManager.GetString("UnitsTableLoaded", Culture);

        public static string Unknown => ResourceManager.GetString("Unknown", Culture);

        public static string UnknownEOFileID => ResourceManager.GetString("UnknownEOFileID", Culture);

        public static string UnknownSignalNameEncountered => ResourceManager.GetString("UnknownSignalNameEncountered", Culture);

        public static string UnknownSpecificationIgnored => ResourceManager.GetString("UnknownSpecificationIgnored", Culture);

        public static string UnspecifiedSolverError => ResourceManager.GetString("UnspecifiedSolverError", Culture);

        public static string UpdateRamperCalculationsOutputToDCSIMS => ResourceManager.GetString("UpdateRamperCalculationsOutputToDCSIMS", Culture);

        public static string UpdatingEngineDatabase => ResourceManager.GetString("UpdatingEngineDatabase", Culture);

        public static string UpperBound => ResourceManager.GetString("UpperBound", Culture);

        public static string UpperClamp => ResourceManager.GetString("UpperClamp", Culture);

        public static string UpperVal => ResourceManager.GetString("UpperVal", Culture);

        public static string Value => ResourceManager.GetString("Value", Culture);

        public static string ValueArg => ResourceManager.GetString("ValueArg", Culture);

        public static string ValueLowerValUpperVal => ResourceManager.GetString("ValueLowerValUpperVal", Culture);

        public static string ValueViolatesLimitsOnCriticalVariable => ResourceManager.GetString("ValueViolatesLimitsOnCriticalVariable", Culture);

        public static string VarIDICount => ResourceManager.GetString("VarIDICount", Culture);

        public static string VariableIsCriticalAndDidNotHaveAValidValueWhenClientRanModelRunSuspended => ResourceManager.GetString("VariableIsCriticalAndDidNotHaveAValidValueWhenClientRanModelRunSuspended", Culture);

        public static string VariableName => ResourceManager.GetString("VariableName", Culture);

        public static string VariableNameAlternativeSourceTagName => ResourceManager.GetString("VariableNameAlternativeSourceTagName", Culture);

        public static string VariableNameArg => ResourceManager.GetString("VariableNameArg", Culture);

        public static string VariableNameNameOfOverrideTagForAlternativeSourceTag => ResourceManager.GetString("VariableNameNameOfOverrideTagForAlternativeSourceTag", Culture);

        public static string VariableNameNameOfOverrideTagForSourceTag => ResourceManager.GetString("VariableNameNameOfOverrideTagForSourceTag", Culture);

        public static string VariableNameSourceTagID => ResourceManager.GetString("VariableNameSourceTagID", Culture);

        public static string VariableNameSourceTagName => ResourceManager.GetString("VariableNameSourceTagName", Culture);

        public static string VariableNameTagName => ResourceManager.GetString("VariableNameTagName", Culture);

        public static string VariableNameWeightForEstimation => ResourceManager.GetString("VariableNameWeightForEstimation", Culture);

        public static string VariablesTableLoaded => ResourceManager.GetString("VariablesTableLoaded", Culture);

        public static string ViolatesValidityLimits => ResourceManager.GetString("ViolatesValidityLimits", Culture);

        public static string WARNINGNoMeasPairedWithParamForOverride => ResourceManager.GetString("WARNINGNoMeasPairedWithParamForOverride", Culture);

        public static string WaitForHourSAfterSuccessfulModelRun => ResourceManager.GetString("WaitForHourSAfterSuccessfulModelRun", Culture);

        public static string WaitForMinuteSAfterSuccessfulModelRun => ResourceManager.GetString("WaitForMinuteSAfterSuccessfulModelRun", Culture);

        public static string WaitForSecondSAfterSuccessfulModelRun => ResourceManager.GetString("WaitForSecondSAfterSuccessfulModelRun", Culture);

        public static string WaitForSigApoOnOffSignalToBeOn => ResourceManager.GetString("WaitForSigApoOnOffSignalToBeOn", Culture);

        public static string WaitForSteadyState => ResourceManager.GetString("WaitForSteadyState", Culture);

        public static string WaitingAfter => ResourceManager.GetString("WaitingAfter", Culture);

        public static string WaitingNonImplementationDelay => ResourceManager.GetString("WaitingNonImplementationDelay", Culture);

        public static string WaitingSecondsAfterModelOpen => ResourceManager.GetString("WaitingSecondsAfterModelOpen", Culture);

        public static string WaitingSecondsBeforeClosingModel => ResourceManager.GetString("WaitingSecondsBeforeClosingModel", Culture);

        public static string WaitingSecondsBeforeRetrievingResults => ResourceManager.GetString("WaitingSecondsBeforeRetrievingResults", Culture);

        public static string WarningEventOccurredInSetupServerProcedureTagIsAIMSOutputTagWithoutUpperOrLowerLimit => ResourceManager.GetString("WarningEventOccurredInSetupServerProcedureTagIsAIMSOutputTagWithoutUpperOrLowerLimit", Culture);

        public static string WarningPairVariableNotSpecifiedAsFIXED => ResourceManager.GetString("WarningPairVariableNotSpecifiedAsFIXED", Culture);

        public static string WarningPairVariableNotSpecifiedAsFree => ResourceManager.GetString("WarningPairVariableNotSpecifiedAsFree", Culture);

        public static string WillCheckForSteadyStateInApproximatelyMinutes => ResourceManager.GetString("WillCheckForSteadyStateInApproximatelyMinutes", Culture);

        public static string WillTryToUseProcessData => ResourceManager.GetString("WillTryToUseProcessData", Culture);

        public static string WithError => ResourceManager.GetString("WithError", Culture);

        public static string WithWarning => ResourceManager.GetString("WithWarning", Culture);

        public static string WorkingFolder => ResourceManager.GetString("WorkingFolder", Culture);

        public static string WriteSuppressEnabled => ResourceManager.GetString("WriteSuppressEnabled", Culture);

        public static string WriteSuppressEnabledNoActionTaken => ResourceManager.GetString("WriteSuppressEnabledNoActionTaken", Culture);

        public static string WriteSuppressIsEnabledOutputValuesNotSentBackToHistorian => ResourceManager.GetString("WriteSuppressIsEnabledOutputValuesNotSentBackToHistorian", Culture);

        public static string WriteSuppressIsEnabledTagValueForSignalIsNotSentBackToHistorian => ResourceManager.GetString("WriteSuppressIsEnabledTagValueForSignalIsNotSentBackToHistorian", Culture);

        public static string WriteSuppressionEnabled => ResourceManager.GetString("WriteSuppressionEnabled", Culture);

        public static string WrongOpenModeForOutputFile => ResourceManager.GetString("WrongOpenModeForOutputFile", Culture);

        public static string XFileLoadProblemGettingXFileNameForID => ResourceManager.GetString("XFileLoadProblemGettingXFileNameForID", Culture);

        public static string XFileLoadProblemRestoringXFile => ResourceManager.GetString("XFileLoadProblemRestoringXFile", Culture);

        public static string XVariablesOverriddenByInsertedValues => ResourceManager.GetString("XVariablesOverriddenByInsertedValues", Culture);

        public static string YouAreInWatchModeAndCannotInitiateUserInput => ResourceManager.GetString("YouAreInWatchModeAndCannotInitiateUserInput", Culture);
    }
}
