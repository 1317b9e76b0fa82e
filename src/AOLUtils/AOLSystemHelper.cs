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
        internal string FieldType;
        /// <summary>1 = part of the key, 0 = plain field.</summary>
        internal short Flag;
        /// <summary>The default as text ("" = none).</summary>
        public string StringDefault = "";

        internal AOLFieldInfo(string sName, string sFieldType, short iFlag, string sDefault)
        {
            Name = sName;
            FieldType = sFieldType;
            Flag = iFlag;
            StringDefault = sDefault ?? "";
        }

        public double GetDefaultValueForDouble()
        {
            double d;
            return double.TryParse(StringDefault, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0d;
        }

        public int GetDefaultValueForInt()
        {
            int i;
            return int.TryParse(StringDefault, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }
    }

    /// <summary>A configuration table: its ID, name and fields in column order.</summary>
    public class AOLTableInfo
    {
        internal int TableID;
        internal string Name;
        internal List<AOLFieldInfo> lstAOLFieldInfo = new List<AOLFieldInfo>();
        /// <summary>Fields keyed by upper-case name.</summary>
        public Dictionary<string, AOLFieldInfo> dicAOLFieldInfo = new Dictionary<string, AOLFieldInfo>();

        internal AOLTableInfo(int iTableID, string sName)
        {
            TableID = iTableID;
            Name = sName;
        }

        internal AOLTableInfo Add(string sName, string sFieldType, short iFlag, string sDefault)
        {
            AOLFieldInfo x = new AOLFieldInfo(sName, sFieldType, iFlag, sDefault);
            lstAOLFieldInfo.Add(x);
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
        private const int TABLEID_SETUP = 1;
        private const int TABLEID_MODELS = 2;
        private const int TABLEID_FORMS = 29;

        /// <summary>Tables keyed by upper-case table name.</summary>
        public static Dictionary<string, AOLTableInfo> dicAOLTableInfo = new Dictionary<string, AOLTableInfo>();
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
                m_dicModelWiseSigNameUDefTagName.Clear();
                foreach (string s in m_arrModelWiseSigNames)
                {
                    // default tag name: the signal name without "Sig"
                    m_dicModelWiseSigNameUDefTagName[s.ToUpperInvariant()] = s.Substring(3);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Fills the table metadata. Returns "" on success.</summary>
        public static string InitializeSchema()
        {
            try
            {
                dicAOLTableInfo.Clear();
                m_dicTableIDTableInfo.Clear();

                AddTable(new AOLTableInfo(TABLEID_SETUP, "Setup")
                    .Add("RunSequenceInterval", "float", 0, "1")
                    .Add("RunSequenceIntervalUnits", "int", 0, "1"));   // 1 = hours

                AddTable(new AOLTableInfo(TABLEID_MODELS, "Models")
                    .Add("HEOCase1SolMode", "nvarchar", 0, "1")        // parameter estimation
                    .Add("HEOCase2SolMode", "nvarchar", 0, "3"));      // optimization

                AddTable(new AOLTableInfo(TABLEID_FORMS, "Forms")
                    .Add("FormName", "nvarchar", 1, ""));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        private static void AddTable(AOLTableInfo x)
        {
            dicAOLTableInfo[x.Name.ToUpperInvariant()] = x;
            m_dicTableIDTableInfo[x.TableID] = x;
        }

        private static string UnknownTable(int iTableID, MethodBase m)
        {
            return "Unknown table ID " + iTableID.ToString() + "." + "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>Number of fields of the table with the given ID. Returns "" on success.</summary>
        public static string GetNumberOfFieldsForATable(int iTableID, out int iFieldCount)
        {
            iFieldCount = 0;
            AOLTableInfo x;
            if (!m_dicTableIDTableInfo.TryGetValue(iTableID, out x))
                return UnknownTable(iTableID, MethodBase.GetCurrentMethod());
            iFieldCount = x.lstAOLFieldInfo.Count;
            return "";
        }

        /// <summary>Name, SQL type and flag of field iField (0-based) of a table. Returns "" on success.</summary>
        public static string GetSchemaInfoForAField(int iTableID, short iField, out string sFieldName, out string sFieldType, out short iFlag)
        {
            sFieldName = "";
            sFieldType = "";
            iFlag = 0;
            AOLTableInfo x;
            if (!m_dicTableIDTableInfo.TryGetValue(iTableID, out x))
                return UnknownTable(iTableID, MethodBase.GetCurrentMethod());
            if (iField < 0 || iField >= x.lstAOLFieldInfo.Count)
                return "Table " + x.Name + " has no field " + iField.ToString() + "."
                    + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            AOLFieldInfo f = x.lstAOLFieldInfo[iField];
            sFieldName = f.Name;
            sFieldType = f.FieldType;
            iFlag = f.Flag;
            return "";
        }
    }
}
