/*
 * Holds in memory the field lists and defaults of four configuration tables (Setup, Models, Tags,
 * Forms) and the default tag names of the model-wise signals. AOLFieldInfo describes one field,
 * AOLTableInfo collects fields in column order, and AOLSystemHelper keeps every table in two
 * shared static dictionaries, one by upper-case name and one by numeric table ID. The static
 * constructor fills both the signal names and the tables before any member is first used. The
 * ID-based getters read the ID dictionary and report an unknown ID or an out-of-range field as an
 * error text, returning "" on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>One field of a configuration table: name, SQL type, flags and default.</summary>
    public class AOLFieldInfo
    {
        internal string Name;
        /// <summary>
        /// The SQL type as plain text, such as "smallint" or "nvarchar"; nothing here checks that
        /// StringDefault fits it.
        /// </summary>
        internal string FieldType;
        /// <summary>1 = part of the key, 0 = plain field.</summary>
        internal short Flag;
        /// <summary>The default as text ("" = none).</summary>
        public string StringDefault = "";

        /// <summary>
        /// Built only through AOLTableInfo.Add, which also records the field in its table's list
        /// and dictionary.
        /// </summary>
        internal AOLFieldInfo(string sName, string sFieldType, short iFlag, string sDefault)
        {
            Name = sName;
            FieldType = sFieldType;
            Flag = iFlag;
            // A null default becomes "", so both parse methods below always get a string and
            // return 0 for it.
            StringDefault = sDefault ?? "";
        }

        /// <summary>
        /// Turns the text default into a double, with 0 when it is empty or not a number: "14.696"
        /// gives 14.696, while "" (as for a datetime field) gives 0.
        /// </summary>
        public double GetDefaultValueForDouble()
        {
            double d;
            // The invariant culture makes "14.696" parse the same on every machine; under a
            // culture with a comma decimal separator the current-culture parse would not read it
            // as 14.696.
            return double.TryParse(StringDefault, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0d;
        }

        /// <summary>
        /// Turns the text default into an int, with 0 on failure: "1000000" gives 1000000, but
        /// "14.696" gives 0 because the Integer style allows no decimal point, and a value outside
        /// the int range also gives 0.
        /// </summary>
        public int GetDefaultValueForInt()
        {
            int i;
            return int.TryParse(StringDefault, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }
    }

    /// <summary>A configuration table: its ID, name and fields in column order.</summary>
    public class AOLTableInfo
    {
        /// <summary>
        /// The key under which AOLSystemHelper's ID dictionary stores the table.
        /// </summary>
        internal int TableID;
        internal string Name;
        /// <summary>
        /// The list order is the 0-based field index that GetSchemaInfoForAField reads, so the
        /// order of the Add calls sets the column positions.
        /// </summary>
        internal List<AOLFieldInfo> lstAOLFieldInfo = new List<AOLFieldInfo>();
        /// <summary>Fields keyed by upper-case name.</summary>
        public Dictionary<string, AOLFieldInfo> dicAOLFieldInfo = new Dictionary<string, AOLFieldInfo>();

        internal AOLTableInfo(int iTableID, string sName)
        {
            TableID = iTableID;
            Name = sName;
        }

        /// <summary>
        /// Returns the same table so the field definitions can be chained; a repeated name stays
        /// twice in the list but only the last one remains in the dictionary, so the two can differ
        /// in count.
        /// </summary>
        internal AOLTableInfo Add(string sName, string sFieldType, short iFlag, string sDefault)
        {
            AOLFieldInfo x = new AOLFieldInfo(sName, sFieldType, iFlag, sDefault);
            lstAOLFieldInfo.Add(x);
            // The key is upper-cased with the invariant culture, so a caller looking a field up
            // must upper-case the name the same way; a null name throws here.
            dicAOLFieldInfo[sName.ToUpperInvariant()] = x;
            return this;
        }
    }

    /// <summary>
    /// Metadata of the configuration database (the tables whose defaults or field lists the engine
    /// reads) and the system's signal names.
    /// </summary>
    public static class AOLSystemHelper
    {
        /// <summary>
        /// The table IDs are 1, 2, 9 and 29, not contiguous, so only these four values are found by
        /// the ID-based getters and any other ID gives the unknown-table error.
        /// </summary>
        private const int TABLEID_SETUP = 1;
        private const int TABLEID_MODELS = 2;
        private const int TABLEID_TAGS = 9;
        private const int TABLEID_FORMS = 29;

        /// <summary>Tables keyed by upper-case table name.</summary>
        public static Dictionary<string, AOLTableInfo> dicAOLTableInfo = new Dictionary<string, AOLTableInfo>();
        /// <summary>
        /// A second index over the same AOLTableInfo objects as dicAOLTableInfo, keyed by TableID;
        /// AddTable writes both so they stay in step.
        /// </summary>
        private static Dictionary<int, AOLTableInfo> m_dicTableIDTableInfo = new Dictionary<int, AOLTableInfo>();

        /// <summary>Model-wise signals: upper-case signal name to its default tag name.</summary>
        public static Dictionary<string, string> m_dicModelWiseSigNameUDefTagName = new Dictionary<string, string>();

        /// <summary>Signals that a model owns (each model has its own tag for them).</summary>
        private static readonly string[] m_arrModelWiseSigNames = new string[]
        {
            "SigApoElapTime", "SigAutoAcceptReject", "SigFullDate", "SigFullTime", "SigImplCurMon", "SigImplLast24",
            "SigImplLastMon", "SigLastImplStat", "SigLoopNotOpt", "SigLoopOffCtl", "SigLoopOffOpt", "SigLoopOnCtl",
            "SigLoopOnOpt", "SigLoopOpt", "SigLoopTotal", "SigNewSetpointsAlarm", "SigOperAcceptReject", "SigOptDate",
            "SigOptTime", "SigProcCase2", "SigProcRamp", "SigRmpDate", "SigRmpOnOff",
            "SigRmpTime", "SigScanAlt", "SigScanBad", "SigScanClamp", "SigScanOvr", "SigScanTotal",
            "SigSolCurMon", "SigSolLast24", "SigSolLastMon", "SigStartCycle"
        };

        /// <summary>
        /// Runs once, before the first use of any member of this class; the error texts both calls
        /// return are not examined here.
        /// </summary>
        static AOLSystemHelper()
        {
            InitializeAOLSignalInDB();
            InitializeSchema();
        }

        /// <summary>Fills the model-wise signal names. Returns "" on success.</summary>
        public static string InitializeAOLSignalInDB()
        {
            try
            {
                // Clearing first makes a repeated call rebuild the signal names instead of adding
                // to the old set.
                m_dicModelWiseSigNameUDefTagName.Clear();
                // The key is the upper-cased signal name and the value drops the first three
                // characters: "SigApoElapTime" gives the key "SIGAPOELAPTIME" and the default tag
                // name "ApoElapTime"; every name in the array starts with "Sig".
                foreach (string s in m_arrModelWiseSigNames)
                {
                    // default tag name: the signal name without "Sig"
                    m_dicModelWiseSigNameUDefTagName[s.ToUpperInvariant()] = s.Substring(3);
                }
                return "";
            }
            catch (Exception ex)
            {
                // Same error format as the rest of the engine: the exception message, a new line,
                // then "Routine=" and the class and method name.
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Fills the table metadata. Returns "" on success.</summary>
        public static string InitializeSchema()
        {
            try
            {
                // Both dictionaries are cleared together so a repeated call leaves no table from
                // an earlier run; tables fetched earlier keep their fields but are no longer
                // reachable here.
                dicAOLTableInfo.Clear();
                m_dicTableIDTableInfo.Clear();

                // Setup has no key field, since every flag is 0; its defaults are text and are
                // read through the field's parse methods, so AmbientPressure gives 14.696 and
                // MaxLogFileSize gives 1000000.
                AddTable(new AOLTableInfo(TABLEID_SETUP, "Setup")
                    .Add("MessageLevel", "smallint", 0, "1")
                    .Add("Version", "nvarchar", 0, "")
                    .Add("AmbientPressure", "float", 0, "14.696")
                    .Add("Description", "nvarchar", 0, "")
                    .Add("FTPassword", "nvarchar", 0, "")
                    .Add("MaxLogFileSize", "int", 0, "1000000")
                    .Add("UpdateInterval", "smallint", 0, "1")
                    .Add("SSColFreq", "real", 0, "1")
                    .Add("SSCalcFreq", "real", 0, "1")
                    .Add("SSOffset", "smallint", 0, "0")
                    .Add("SSResFreq", "real", 0, "1")
                    .Add("SSMaxBADVALues", "smallint", 0, "0")
                    .Add("SSMaxBadTags", "smallint", 0, "0")
                    .Add("SSCycleTol", "real", 0, "0")
                    .Add("SSDevStatFlag", "smallint", 0, "0")
                    .Add("SSFlatLineCount", "smallint", 0, "0")
                    .Add("CVTBSaveFreq", "smallint", 0, "0")
                    .Add("EOModel", "int", 0, "0")
                    .Add("ModelWDogCount", "smallint", 0, "0")
                    .Add("SysLogResetCount", "smallint", 0, "0")
                    .Add("NumHistDir", "smallint", 0, "10")
                    .Add("MinHistFailedDir", "smallint", 0, "1")
                    .Add("MinHistSolveDir", "smallint", 0, "1")
                    .Add("SaveFilesToHist", "nvarchar", 0, "")
                    .Add("AddFilesToHist", "nvarchar", 0, "")
                    .Add("DisableCimio", "smallint", 0, "0")
                    .Add("RestInitSpecs", "smallint", 0, "0")
                    .Add("ConnectListSize", "smallint", 0, "100")
                    .Add("CimioSmartDesc", "nvarchar", 0, "")
                    .Add("CimioSmartUnits", "nvarchar", 0, "")
                    .Add("CimioAGDesc", "nvarchar", 0, "")
                    .Add("CimioAGUnits", "nvarchar", 0, "")
                    .Add("TreatSuspectedAsGood", "bit", 0, "0")
                    .Add("DebugPrintLevel", "smallint", 0, "0")
                    .Add("AllowNonCritWrFails", "smallint", 0, "0")
                    .Add("DisSpecChanges", "smallint", 0, "0")
                    .Add("UseProjectWideSchedule", "bit", 0, "0")
                    .Add("RunSequenceAOAP", "bit", 0, "0")
                    .Add("RunSequenceInterval", "float", 0, "1")
                    .Add("RunSequenceIntervalUnits", "int", 0, "1")   // 1 = hours
                    .Add("TaskCheckInterval", "int", 0, "10"));

                // MID is the only key field of Models (flag 1) and has no default, so both parse
                // methods return 0 for it; the HEO solution modes are nvarchar but their defaults
                // "1" and "3" still parse as ints 1 and 3.
                AddTable(new AOLTableInfo(TABLEID_MODELS, "Models")
                    .Add("MID", "int", 1, "")
                    .Add("ModelName", "nvarchar", 0, "")
                    .Add("ObjectToRun", "nvarchar", 0, "")
                    .Add("PathToAIBlockCfgXML", "nvarchar", 0, "")
                    .Add("ObjectList", "nvarchar", 0, "")
                    .Add("LoadOnce", "bit", 0, "0")
                    .Add("RunModelInRTOMode", "bit", 0, "0")
                    .Add("ModelPath", "nvarchar", 0, "")
                    .Add("OnLinePath", "nvarchar", 0, "")
                    .Add("HistoryRoot", "nvarchar", 0, "")
                    .Add("ApRunType", "smallint", 0, "0")
                    .Add("AcmRunType", "smallint", 0, "0")
                    .Add("Ncases", "smallint", 0, "1")
                    .Add("SSDRequired", "bit", 0, "0")
                    .Add("DataValidationRequired", "bit", 0, "0")
                    .Add("AcmWeightType", "smallint", 0, "0")
                    .Add("WatchDog", "int", 0, "0")
                    .Add("InitTimeOut", "real", 0, "5")
                    .Add("Case1MaxExecTime", "real", 0, "5")
                    .Add("CaseFlag1", "smallint", 0, "0")
                    .Add("Case1SolMode", "smallint", 0, "0")
                    .Add("Case1TimeOut", "real", 0, "5")
                    .Add("CaseFlag2", "smallint", 0, "0")
                    .Add("Case2SolMode", "smallint", 0, "0")
                    .Add("Case2TimeOut", "real", 0, "5")
                    .Add("HEOCase1SolMode", "nvarchar", 0, "1")        // parameter estimation
                    .Add("HEOCase2SolMode", "nvarchar", 0, "3")      // optimization
                    .Add("FullCaseFlag", "smallint", 0, "0")
                    .Add("IsDynamicCase", "bit", 0, "0")
                    .Add("LookAheadInterval", "float", 0, "0")
                    .Add("TerminateModelOnErrorEvenIfLoadOnceIsOn", "bit", 0, "0")
                    .Add("WaitAfterOpen", "int", 0, "0")
                    .Add("WaitPostSimulation", "int", 0, "0")
                    .Add("WaitAfterOpenUserEntered", "bit", 0, "0")
                    .Add("WaitBeforeClose", "int", 0, "0")
                    .Add("SaveModelAfterSuccRun", "bit", 0, "0")
                    .Add("TimeRequiredToConfirmCompletion", "int", 0, "0")
                    .Add("PreRunCondition", "int", 0, "0")
                    .Add("NumConsecutiveSuccRuns", "int", 0, "0")
                    .Add("DateOfLastSuccessfulRun", "int", 0, "0")
                    .Add("TimeOfLastSuccessfulRun", "int", 0, "0")
                    .Add("TagToResetAfterSuccRun", "int", 0, "0")
                    .Add("ModelRunStatus", "int", 0, "0")
                    .Add("PostRunWait", "float", 0, "0")
                    .Add("PostRunWaitUnits", "int", 0, "0")
                    .Add("RunOrder", "int", 0, "0")
                    .Add("ScrVarList", "nvarchar", 0, "")
                    .Add("ScrInit", "nvarchar", 0, "")
                    .Add("ScrResetBaseSpec", "nvarchar", 0, "")
                    .Add("ScrEndCycle", "nvarchar", 0, "")
                    .Add("Case1Command", "nvarchar", 0, "")
                    .Add("Case2Command", "nvarchar", 0, "")
                    .Add("FullCaseCommand", "nvarchar", 0, "")
                    .Add("EndCycleCommand", "nvarchar", 0, "")
                    .Add("UpdateOnlineCmd", "nvarchar", 0, "")
                    .Add("UpdateOnlineFiles", "nvarchar", 0, "")
                    .Add("JournalLevel", "smallint", 0, "0")
                    .Add("JouInit", "nvarchar", 0, "")
                    .Add("DisableReplayJou", "smallint", 0, "0")
                    .Add("XFileBaseRefWrf", "int", 0, "0")
                    .Add("ReadSuppInput", "smallint", 0, "0")
                    .Add("RampTimeOut", "real", 0, "0")
                    .Add("SolutionLineout", "real", 0, "0")
                    .Add("RampOffset", "real", 0, "0")
                    .Add("RampDelay", "real", 0, "0")
                    .Add("NonRampWait", "real", 0, "0")
                    .Add("RmpOutReset", "real", 0, "0")
                    .Add("ImplBoundsHonored", "smallint", 0, "0")
                    .Add("ExtTargetType", "smallint", 0, "0")
                    .Add("DefLoopStart", "bit", 0, "0")
                    .Add("ImplSPFromStart", "smallint", 0, "0")
                    .Add("ResRampPVCals", "smallint", 0, "0")
                    .Add("ZeroStepBound", "float", 0, "0")
                    .Add("MsgFlagParamName", "nvarchar", 0, "")
                    .Add("MsgTextParamName", "nvarchar", 0, "")
                    .Add("OnlOutReset", "real", 0, "0")
                    .Add("FailWaitTime", "real", 0, "0")
                    .Add("StartCycDataSource", "smallint", 0, "0")
                    .Add("FailIfInactiveSpecGroups", "bit", 0, "0")
                    .Add("WaitOtherPlant", "smallint", 0, "0")
                    .Add("NonRampVarBoundsGVC", "bit", 0, "0")
                    .Add("UseFixInterval", "bit", 0, "1")
                    .Add("UseFixTime", "bit", 0, "0")
                    .Add("NFixTime", "smallint", 0, "0")
                    .Add("RetryAfter", "smallint", 0, "0")
                    .Add("FixTime1", "datetime", 0, "")
                    .Add("FixTime2", "datetime", 0, "")
                    .Add("FixTime3", "datetime", 0, "")
                    .Add("FixTime4", "datetime", 0, "")
                    .Add("FixTime5", "datetime", 0, "")
                    .Add("FixTime6", "datetime", 0, "")
                    .Add("FixTime7", "datetime", 0, "")
                    .Add("FixTime8", "datetime", 0, "")
                    .Add("ExecutionInterval", "float", 0, "60")
                    .Add("StartAt", "datetime", 0, ""));

                // TID is the key field of Tags; among the defaults, ValueDataType gives 2 and
                // WeightGood gives 1, while every other numeric default is 0.
                AddTable(new AOLTableInfo(TABLEID_TAGS, "Tags")
                    .Add("TID", "int", 1, "")
                    .Add("TagName", "nvarchar", 0, "")
                    .Add("TagType", "smallint", 0, "0")
                    .Add("ValueDataType", "smallint", 0, "2")
                    .Add("OutputToIMD", "int", 0, "0")
                    .Add("Description", "nvarchar", 0, "")
                    .Add("Caption", "nvarchar", 0, "")
                    .Add("UnitType", "int", 0, "0")
                    .Add("SourceUnits", "int", 0, "0")
                    .Add("DisplayUnits", "int", 0, "0")
                    .Add("LowLimit", "float", 0, "0")
                    .Add("UpperLimit", "float", 0, "0")
                    .Add("LowLimitClampFlag", "smallint", 0, "0")
                    .Add("UpperLimitClampFlag", "smallint", 0, "0")
                    .Add("WeightGood", "real", 0, "1")
                    .Add("WeightBad", "real", 0, "0")
                    .Add("TestValue", "float", 0, "0")
                    .Add("TestValueString", "nvarchar", 0, "")
                    .Add("TestValueStatus", "smallint", 0, "0")
                    .Add("AveragePeriod", "int", 0, "0")
                    .Add("TrendOn", "bit", 0, "0")
                    .Add("SSTimeSpan", "int", 0, "0")
                    .Add("SSOutputTag", "int", 0, "0")
                    .Add("AverageTag", "int", 0, "0")
                    .Add("IfNotGood", "smallint", 0, "0")
                    .Add("OverrideTag", "int", 0, "0")
                    .Add("OverrideValue", "float", 0, "0")
                    .Add("OverrideValueString", "nvarchar", 0, "")
                    .Add("ParameterName", "nvarchar", 0, "")
                    .Add("ParamDataType", "smallint", 0, "0")
                    .Add("ParamDefaultValue", "float", 0, "0")
                    .Add("ParamDefaultCharValue", "nvarchar", 0, "")
                    .Add("UseBasicTableUnits", "bit", 0, "0")
                    .Add("ParamUnits", "nvarchar", 0, "")
                    .Add("InputBeforeCase1", "bit", 0, "0")
                    .Add("InputBeforeCase2", "bit", 0, "0")
                    .Add("OutputAfterCase1", "bit", 0, "0")
                    .Add("OutputAfterCase2", "bit", 0, "0")
                    .Add("OutputAfterFullCase", "bit", 0, "0")
                    .Add("OnBadInput", "smallint", 0, "0")
                    .Add("OnNoLastGoodValue", "smallint", 0, "0")
                    .Add("CIMIODevice", "nvarchar", 0, "")
                    .Add("CIMIOFormat", "nvarchar", 0, "")
                    .Add("CIMIOSource", "nvarchar", 0, "")
                    .Add("CIMIOUnit", "nvarchar", 0, "")
                    .Add("DataSource", "nvarchar", 0, "")
                    .Add("UseDSForOnline", "bit", 0, "0")
                    .Add("InitTag", "int", 0, "0")
                    .Add("ManualInputValue", "float", 0, "0")
                    .Add("ManualInputValueString", "nvarchar", 0, "")
                    .Add("Formula", "nvarchar", 0, ""));

                // Forms has one field, its key FormName, so its field count is 1 and only index 0
                // is valid.
                AddTable(new AOLTableInfo(TABLEID_FORMS, "Forms")
                    .Add("FormName", "nvarchar", 1, ""));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>
        /// A table with the same upper-case name or the same ID replaces the earlier entry in that
        /// dictionary.
        /// </summary>
        private static void AddTable(AOLTableInfo x)
        {
            dicAOLTableInfo[x.Name.ToUpperInvariant()] = x;
            m_dicTableIDTableInfo[x.TableID] = x;
        }

        /// <summary>
        /// Error text shared by the ID-based getters, naming the ID that was not found and the
        /// routine that looked it up.
        /// </summary>
        private static string UnknownTable(int iTableID, MethodBase m)
        {
            return "Unknown table ID " + iTableID.ToString() + "." + "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>Number of fields of the table with the given ID. Returns "" on success.</summary>
        public static string GetNumberOfFieldsForATable(int iTableID, out int iFieldCount)
        {
            // The count is set before the lookup so the caller gets 0 together with the error text
            // when the ID is unknown.
            iFieldCount = 0;
            AOLTableInfo x;
            if (!m_dicTableIDTableInfo.TryGetValue(iTableID, out x))
                return UnknownTable(iTableID, MethodBase.GetCurrentMethod());
            // Counts the list, so a repeated field name would be counted twice.
            iFieldCount = x.lstAOLFieldInfo.Count;
            return "";
        }

        /// <summary>Name, SQL type and flag of field iField (0-based) of a table. Returns "" on success.</summary>
        public static string GetSchemaInfoForAField(int iTableID, short iField, out string sFieldName, out string sFieldType, out short iFlag)
        {
            // The outputs are cleared first so a failed lookup returns empty texts and flag 0
            // alongside the error text.
            sFieldName = "";
            sFieldType = "";
            iFlag = 0;
            AOLTableInfo x;
            if (!m_dicTableIDTableInfo.TryGetValue(iTableID, out x))
                return UnknownTable(iTableID, MethodBase.GetCurrentMethod());
            // Both negative and too-large indexes are rejected: for Forms, index 0 is FormName and
            // index 1 gives the no-field error.
            if (iField < 0 || iField >= x.lstAOLFieldInfo.Count)
                return "Table " + x.Name + " has no field " + iField.ToString() + "."
                    + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            // Reads the list, not the dictionary, so the index follows the order of the Add calls:
            // Models field 0 is MID with flag 1 and field 1 is ModelName.
            AOLFieldInfo f = x.lstAOLFieldInfo[iField];
            sFieldName = f.Name;
            sFieldType = f.FieldType;
            iFlag = f.Flag;
            return "";
        }
    }
}
