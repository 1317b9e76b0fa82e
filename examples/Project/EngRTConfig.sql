-- The sample project's configuration: the rows of the engine's run-time configuration database
-- (EngRTConfig.mdf), applied over src/Schema/EngRTConfig.sql. Columns left out take the schema's
-- defaults. The host passes the folders as parameters: @OnLinePath (the folder that holds one
-- folder per model, named after the model file with '.' as '_') and @HistoryRoot.

-- Plant I/O is off (DisableCimio 1): input tags start from their test values. EOModel is the
-- MID of the model watched as the RTO model.
INSERT INTO Setup (MessageLevel, Version, Description, DisableCimio, EOModel, UpdateInterval, NumHistDir)
VALUES (2, '1', 'Sample project', 1, 3, 1, 10);

-- Tags. TagType: 1 input, 2 output; ValueDataType 2 = number. Units 0 = no units.
-- Inputs have a device (CIMIODevice) and an enabled test value (TestValueStatus 1).
INSERT INTO Tags (TID, TagName, TagType, ValueDataType, OutputToIMD, Description, LowLimit, UpperLimit, TestValue, TestValueStatus, CIMIODevice, CIMIOSource) VALUES
(101, 'FI101', 1, 2, 0, 'Mixer feed 1 flow', 0, 1000, 10, 1, 'IODEV', 'FI101'),
(102, 'FI102', 1, 2, 0, 'Mixer feed 2 flow', 0, 1000, 5, 1, 'IODEV', 'FI102'),
(103, 'FI103', 2, 2, 1, 'Mixer product flow', 0, 1000, 0, 0, 'IODEV', 'FI103'),
(201, 'TI201', 1, 2, 0, 'Reactor inlet temperature', 0, 1000, 320, 1, 'IODEV', 'TI201'),
(202, 'AI202', 2, 2, 1, 'Reactor conversion', 0, 1, 0, 0, 'IODEV', 'AI202'),
(301, 'FI301', 1, 2, 0, 'Optimizer feed flow', 0, 1000, 50, 1, 'IODEV', 'FI301'),
(302, 'FI302', 1, 2, 0, 'Optimizer product flow', 0, 1000, 44, 1, 'IODEV', 'FI302'),
(303, 'FC301_SP', 2, 2, 1, 'Optimizer feed flow set point', 0, 1000, 50, 1, 'IODEV', 'FC301_SP'),
(304, 'FC301_OPT', 2, 2, 0, 'Optimizer feed flow optimum', 0, 1000, 0, 0, 'IODEV', 'FC301_OPT'),
(305, 'EFF301', 2, 2, 0, 'Optimizer estimated yield', 0, 1, 0, 0, 'IODEV', 'EFF301'),
(306, 'PROFIT301', 2, 2, 0, 'Optimizer profit', -1000, 1000, 0, 0, 'IODEV', 'PROFIT301'),
(901, 'APO_STATUS', 2, 2, 0, 'Signal: optimizer status', 0, 100, 0, 0, 'IODEV', 'APO_STATUS'),
(902, 'RESOLVE_SS', 2, 2, 0, 'Signal: resolve steady state', 0, 1, 0, 0, 'IODEV', 'RESOLVE_SS');

-- Inputs of the RTO model are read before its cases, its results written after them.
UPDATE Tags SET InputBeforeCase1 = 1, InputBeforeCase2 = 1 WHERE TID IN (301, 302);
UPDATE Tags SET OutputAfterCase1 = 1, OutputAfterCase2 = 1, OutputAfterFullCase = 1 WHERE TID IN (303, 304, 305, 306);

-- Signals (system-wide) and their tags.
INSERT INTO SigTIDs (SigName, TID) VALUES ('SigApoStatus', 901), ('SigResolveSS', 902);

-- Models. The model type comes from the file extension: .apwn (flowsheet model, ApRunType 1 =
-- direct run) goes to CxsRunner, .aum (modeler document) to AURunner (AcmRunType 1 = steady
-- state), .acmf (custom-modeler document) in RTO mode to RTORunner with three cases:
-- estimation (Case1SolMode 2), optimisation (Case2SolMode 3) and the full case.
-- Every model is scheduled hourly from 00:30 (UseFixInterval, ExecutionInterval in minutes).
INSERT INTO Models (MID, ModelName, ModelPath, OnLinePath, HistoryRoot, ApRunType, AcmRunType, RunModelInRTOMode, Ncases,
    CaseFlag1, Case1SolMode, CaseFlag2, Case2SolMode, FullCaseFlag, UseFixInterval, ExecutionInterval, StartAt) VALUES
(1, 'Mixer.apwn', @OnLinePath, @OnLinePath, @HistoryRoot, 1, 1, 0, 1, 1, 0, 0, 0, 0, 1, 60, '2000-01-01 00:30:00'),
(2, 'Reactor.aum', @OnLinePath, @OnLinePath, @HistoryRoot, 0, 1, 0, 1, 1, 0, 0, 0, 0, 1, 60, '2000-01-01 00:30:00'),
(3, 'Optimizer.acmf', @OnLinePath, @OnLinePath, @HistoryRoot, 0, 5, 1, 3, 1, 2, 1, 3, 1, 1, 60, '2000-01-01 00:30:00');

-- Variables: model paths (as in the model files) mapped to tags. SourceTag feeds the variable
-- (SourceTagType 1 = input tag), TargetTag takes its result, RTOResultsValue its optimum;
-- ImplementationPeriod 0 with a SetPoint tag makes Feed.Flow a ramped set point.
INSERT INTO Variables (VarID, MID, Name, SourceTag, SourceTagType, TargetTag, RTOResultsValue, ImplementationPeriod, SetPoint) VALUES
(1, 1, 'Feed1.Flow', 101, 1, 0, 0, -1, 0),
(2, 1, 'Feed2.Flow', 102, 1, 0, 0, -1, 0),
(3, 1, 'Product.Flow', 0, 0, 103, 0, -1, 0),
(4, 2, 'Reactor.Tin', 201, 1, 0, 0, -1, 0),
(5, 2, 'Reactor.Conv', 0, 0, 202, 0, -1, 0),
(6, 3, 'Feed.Flow', 301, 1, 0, 304, 0, 303),
(7, 3, 'Product.Meas', 302, 1, 0, 0, -1, 0),
(8, 3, 'Eff', 0, 0, 305, 0, -1, 0),
(9, 3, 'Profit', 0, 0, 0, 306, -1, 0);

-- RTO implementation of Optimizer.acmf: Feed.Flow's set point FC301_SP is ramped toward the optimum
-- FC301_OPT (which starts at the set point) within the bounds FC301_HI/FC301_LO while its loop is on
-- (FC301_CTL 1); FC301_MOVE takes the optimiser's move. The signals the cycle reads: optimizer on,
-- plant steady, no forced steady state, no ramp print, and the model's closed loop (ramping on).
-- A negative RampOffset implements at once instead of waiting for the next ramp period.
INSERT INTO Tags (TID, TagName, TagType, ValueDataType, OutputToIMD, Description, LowLimit, UpperLimit, TestValue, TestValueStatus, CIMIODevice, CIMIOSource) VALUES
(307, 'FC301_HI', 1, 2, 0, 'Optimizer feed flow set point upper bound', 0, 1000, 80, 1, 'IODEV', 'FC301_HI'),
(308, 'FC301_LO', 1, 2, 0, 'Optimizer feed flow set point lower bound', 0, 1000, 20, 1, 'IODEV', 'FC301_LO'),
(309, 'FC301_CTL', 1, 2, 0, 'Optimizer feed flow loop control status', 0, 1, 1, 1, 'IODEV', 'FC301_CTL'),
(310, 'FC301_MOVE', 2, 2, 0, 'Optimizer feed flow move', -1000, 1000, 0, 1, 'IODEV', 'FC301_MOVE'),
(903, 'APO_ONOFF', 2, 2, 0, 'Signal: optimizer on', 0, 1, 1, 1, 'IODEV', 'APO_ONOFF'),
(904, 'RMP_SSD', 2, 2, 0, 'Signal: plant steady for implementation', 0, 1, 1, 1, 'IODEV', 'RMP_SSD'),
(905, 'RMP_FORCESS', 2, 2, 0, 'Signal: force steady state for implementation', 0, 1, 0, 1, 'IODEV', 'RMP_FORCESS'),
(906, 'RMP_PRINT', 2, 2, 0, 'Signal: print ramp details', 0, 1, 0, 1, 'IODEV', 'RMP_PRINT'),
(911, 'RMP_ONOFF', 2, 2, 0, 'Signal: Optimizer.acmf closed loop (ramping on)', 0, 1, 1, 1, 'IODEV', 'RMP_ONOFF');
UPDATE Tags SET TestValue = 50, TestValueStatus = 1 WHERE TID = 304;
INSERT INTO SigTIDs (SigName, TID) VALUES ('SigApoOnOff', 903), ('SigRmpSSDetect', 904), ('SigRmpForceSS', 905), ('SigRmpPrint', 906);
INSERT INTO SigTIDMIDs (MID, SigName, TID) VALUES (3, 'SigRmpOnOff', 911);
UPDATE Models SET RampOffset = -1, FullCaseFlag = 2 WHERE MID = 3;
UPDATE Variables SET BoundsUpper1Tag = 307, BoundsLower1Tag = 308, CtrlDV1 = 309, RTOResultsMove = 310 WHERE VarID = 6;
-- The optimisation case saves its plant-data file, which the full case starts from.
INSERT INTO XFiles (ID, MID, Name, Case1, Case2, FullCase) VALUES (1, 3, 'DCS', 1, 1, NULL);
-- The model's statistics and time-stamp signals, which the cycle writes (tags named as the signals
-- without "Sig").
INSERT INTO Tags (TID, TagName, TagType, ValueDataType, OutputToIMD, Description, LowLimit, UpperLimit, TestValue, TestValueStatus, CIMIODevice, CIMIOSource) VALUES
(921, 'ApoElapTime', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ApoElapTime'),
(922, 'FullDate', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'FullDate'),
(923, 'FullTime', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'FullTime'),
(924, 'LoopNotOpt', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopNotOpt'),
(925, 'LoopOffCtl', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopOffCtl'),
(926, 'LoopOffOpt', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopOffOpt'),
(927, 'LoopOnCtl', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopOnCtl'),
(928, 'LoopOnOpt', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopOnOpt'),
(929, 'LoopOpt', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopOpt'),
(930, 'LoopTotal', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'LoopTotal'),
(931, 'OptDate', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'OptDate'),
(932, 'OptTime', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'OptTime'),
(933, 'RmpDate', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'RmpDate'),
(934, 'RmpTime', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'RmpTime'),
(935, 'ScanAlt', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ScanAlt'),
(936, 'ScanBad', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ScanBad'),
(937, 'ScanClamp', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ScanClamp'),
(938, 'ScanOvr', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ScanOvr'),
(939, 'ScanTotal', 2, 2, 0, 'Signal of Optimizer.acmf', -1E10, 1E10, 0, 0, 'IODEV', 'ScanTotal');
INSERT INTO SigTIDMIDs (MID, SigName, TID) VALUES
(3, 'SigApoElapTime', 921), (3, 'SigFullDate', 922), (3, 'SigFullTime', 923),
(3, 'SigLoopNotOpt', 924), (3, 'SigLoopOffCtl', 925), (3, 'SigLoopOffOpt', 926),
(3, 'SigLoopOnCtl', 927), (3, 'SigLoopOnOpt', 928), (3, 'SigLoopOpt', 929), (3, 'SigLoopTotal', 930),
(3, 'SigOptDate', 931), (3, 'SigOptTime', 932), (3, 'SigRmpDate', 933), (3, 'SigRmpTime', 934),
(3, 'SigScanAlt', 935), (3, 'SigScanBad', 936), (3, 'SigScanClamp', 937), (3, 'SigScanOvr', 938),
(3, 'SigScanTotal', 939);
