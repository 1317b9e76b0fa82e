// Stand-in for the equation-oriented server's libraries (namespaces APConnect, APSERVERDLLLib,
// ASCClassLib380): the connection loads the model file named to InitFromPDFFile from the client
// working directory (Simulators.ModelData, file syntax described there), the server solves it and
// sets variable attributes, and the simulation's flowsheet hands out the variables by name.
// A variable X keeps its attributes as paths X.UPPER, X.LOWER, X.STEP, X.SPEC (spec code: 0 CALC, 1 CONST, 2 INDEP, 3 MEAS, 4 PARAM, 5 OPTIM, 6 RECON, 7 INIT),
// X.QUALITY, X.SHADOW (shadow price) and X.UOM. Solve evaluates the unmarked expression lines, then
// the @Estimation lines when some variable has spec RECON and the @Optimization lines when some
// variable has spec OPTIM. A variable's active bound is computed: at or above its upper bound
// ABS_HIGH, at or below its lower bound ABS_LOW, else NONE.
// SetVarAttr attribute codes: 1 upper bound, 2 lower bound, 3 move (step), 4 spec (from the int
// argument), 5 estimate (the value), 6 quality (from the int argument).
// It runs inside the caller's process: ProcessHandle is 0.
using System;
using System.Collections.Generic;
using System.IO;
using ASCClassLib380;
using Simulators;

namespace APSERVERDLLLib
{
    public interface IAPServerRte
    {
        double Rmiss { get; }
        int NumberIter { get; }
        int get_BlockStatus(string sBlockName);
        int get_Converged(ref string sFailText);
        int Solve();
        void SetInt(int iValue);
        void SetInt(short iPropID, int iValue);
        int SetVarAttr(string sName, ref int iSearchType, int iAttribute, double dValue, string sIndex, int iValue);
        int InqEnabledInactiveSpecGroups(ref string sGroups, int iOption);
        void ProcessVarQuality();
        void WriteHistory(string sLine);
        void JournalComment(string sText);
        string get_ParamStringValue(string sCommand);
    }

    public class APServerRte : IAPServerRte
    {
        public const int SET_HIGH_BOUND = 1;
        public const int SET_LOW_BOUND = 2;
        public const int SET_MOVE_SUPPLIED = 3;
        public const int SET_SPEC = 4;
        public const int SET_ESTIMATE = 5;
        public const int SET_QUALITY = 6;
        // spec codes, as the engine's CSpecCode gives them
        public const int SPEC_CALC = 0;
        public const int SPEC_OPTIM = 5;
        public const int SPEC_RECON = 6;

        private ModelData m_Data;
        private string m_sWorkDir;
        private string m_sModelName;
        private string m_sLastError = "";
        private Dictionary<int, int> m_dicInt = new Dictionary<int, int>();

        public APServerRte(ModelData xData, string sWorkDir)
        {
            m_Data = xData;
            m_sWorkDir = sWorkDir;
            m_sModelName = Path.GetFileNameWithoutExtension(xData.FilePath);
        }

        public double Rmiss { get { return 1e35; } }
        public int NumberIter { get; private set; }

        public int get_BlockStatus(string sBlockName)
        {
            return m_sLastError == "" ? 0 : 1;
        }

        public int get_Converged(ref string sFailText)
        {
            sFailText = m_sLastError;
            return m_sLastError == "" ? 0 : 1;
        }

        public int Solve()
        {
            bool bRecon = false, bOptim = false;
            foreach (string s in m_Data.Paths())
                if (s.EndsWith(".SPEC", StringComparison.OrdinalIgnoreCase))
                {
                    double d = m_Data.GetDouble(s, 0);
                    if (d == APServerRte.SPEC_RECON) bRecon = true;
                    if (d == APServerRte.SPEC_OPTIM) bOptim = true;
                }
            m_sLastError = m_Data.Evaluate(true, "");
            int n = m_Data.LastEvaluatedCount;
            if (m_sLastError == "" && bRecon) { m_sLastError = m_Data.Evaluate(false, "Estimation"); n += m_Data.LastEvaluatedCount; }
            if (m_sLastError == "" && bOptim) { m_sLastError = m_Data.Evaluate(false, "Optimization"); n += m_Data.LastEvaluatedCount; }
            NumberIter = n;
            return m_sLastError == "" ? 0 : 1;
        }

        public void SetInt(int iValue)
        {
            m_dicInt[0] = iValue;
        }

        public void SetInt(short iPropID, int iValue)
        {
            m_dicInt[iPropID] = iValue;
        }

        /// <summary>
        /// Sets one attribute of a variable. 0 on success, 1 for an unknown variable or attribute.
        /// </summary>
        public int SetVarAttr(string sName, ref int iSearchType, int iAttribute, double dValue, string sIndex, int iValue)
        {
            if (!m_Data.Has(sName)) return 1;
            switch (iAttribute)
            {
                case SET_HIGH_BOUND: m_Data.Set(sName + ".UPPER", dValue); break;
                case SET_LOW_BOUND: m_Data.Set(sName + ".LOWER", dValue); break;
                case SET_MOVE_SUPPLIED: m_Data.Set(sName + ".STEP", dValue); break;
                case SET_SPEC: m_Data.Set(sName + ".SPEC", (double)iValue); break;
                case SET_ESTIMATE: m_Data.Set(sName, dValue); break;
                case SET_QUALITY: m_Data.Set(sName + ".QUALITY", (double)iValue); break;
                default: return 1;
            }
            return 0;
        }

        public int InqEnabledInactiveSpecGroups(ref string sGroups, int iOption)
        {
            sGroups = "";
            return 0;
        }

        public void ProcessVarQuality()
        {
        }

        public void WriteHistory(string sLine)
        {
            File.AppendAllText(Path.Combine(m_sWorkDir, m_sModelName + ".his"), sLine + "\r\n");
        }

        public void JournalComment(string sText)
        {
            File.AppendAllText(Path.Combine(m_sWorkDir, m_sModelName + ".jnl"), sText + "\r\n");
        }

        public string get_ParamStringValue(string sCommand)
        {
            return "";
        }
    }
}

namespace APConnect
{
    using APSERVERDLLLib;

    public class APEngConnect
    {
        private string m_sWorkDir = "";
        private ModelData m_Data = null;

        public int ProcessHandle { get { return 0; } }

        public void SetClientWorkingDirectory(string sDir)
        {
            m_sWorkDir = sDir;
        }

        public void RunSettingsOther(string sFilePath)
        {
        }

        public void SetCommandAttribute(string sAttribute)
        {
        }

        /// <summary>
        /// Loads the model file (relative to the client working directory). 0 = loaded.
        /// </summary>
        public int InitFromPDFFile(string sFile)
        {
            ModelData xData;
            if (ModelData.Load(Path.Combine(m_sWorkDir, sFile), out xData) != "") return 1;
            m_Data = xData;
            return 0;
        }

        public void SynchronizeEO()
        {
        }

        public object GetEngineSimulation()
        {
            return m_Data == null ? null : new ASCSimulation(m_Data);
        }

        public object GetAPServer()
        {
            return m_Data == null ? null : new APServerRte(m_Data, m_sWorkDir);
        }
    }
}

namespace ASCClassLib380
{
    using APSERVERDLLLib;

    public enum ASCActiveBound
    {
        ASC_BOUND_NONE,
        ASC_BOUND_ABS_HIGH,
        ASC_BOUND_ABS_LOW,
        ASC_BOUND_ABS_TOL,
        ASC_BOUND_DEV_HIGH,
        ASC_BOUND_DEV_LOW,
        ASC_BOUND_DEV_TOL,
        ASC_BOUND_EXT_HIGH,
        ASC_BOUND_EXT_LOW,
        ASC_BOUND_JOB_HIGH,
        ASC_BOUND_JOB_LOW,
        ASC_BOUND_JOB_TOL,
        ASC_BOUND_SHIL,
        ASC_BOUND_SHUT,
        ASC_BOUND_SHUTIL
    }

    /// <summary>
    /// Data type and units codes, as the engine's tags and variables carry them.
    /// </summary>
    public static class ASCClassEnumerations
    {
        public static class TagDataType
        {
            public const int DATATYPE_CHARSTRING = 4;
        }

        public static class UnitsType
        {
            public const int DIMLESS = 0;
        }
    }

    public interface IASCVariable
    {
        string Name { get; }
        double Value { get; }
        double UpperBound { get; }
        double LowerBound { get; }
        double Step { get; }
        int Spec { get; }
        int Quality { get; }
    }

    public class ASCVariable : IASCVariable
    {
        private ModelData m_Data;

        public ASCVariable(ModelData xData, string sName)
        {
            m_Data = xData;
            Name = sName;
        }

        public string Name { get; private set; }
        public double Value { get { return m_Data.GetDouble(Name, 1e35); } }
        public double UpperBound { get { return m_Data.GetDouble(Name + ".UPPER", 1e35); } }
        public double LowerBound { get { return m_Data.GetDouble(Name + ".LOWER", -1e35); } }
        public double Step { get { return m_Data.GetDouble(Name + ".STEP", 0); } }
        public int Spec { get { return (int)m_Data.GetDouble(Name + ".SPEC", APServerRte.SPEC_CALC); } }
        public int Quality { get { return (int)m_Data.GetDouble(Name + ".QUALITY", 0); } }
        public double ShadowPrice { get { return m_Data.GetDouble(Name + ".SHADOW", 0); } }

        public string UOM
        {
            get
            {
                object o = m_Data.Get(Name + ".UOM");
                return o == null ? "" : ModelData.ValueToString(o);
            }
        }

        public ASCActiveBound ActiveBound
        {
            get
            {
                if (m_Data.Has(Name + ".UPPER") && Value >= UpperBound) return ASCActiveBound.ASC_BOUND_ABS_HIGH;
                if (m_Data.Has(Name + ".LOWER") && Value <= LowerBound) return ASCActiveBound.ASC_BOUND_ABS_LOW;
                return ASCActiveBound.ASC_BOUND_NONE;
            }
        }
    }

    public interface IASCVariableCollection
    {
        int Count { get; }
        ASCVariable get_Variable(string sName);
    }

    /// <summary>
    /// The variables of the model: every path that is not an attribute (X.UPPER, ...) of another.
    /// </summary>
    public class ASCVariableCollection : IASCVariableCollection
    {
        private static string[] m_arrAttr = { ".UPPER", ".LOWER", ".STEP", ".SPEC", ".QUALITY", ".SHADOW", ".UOM" };
        private ModelData m_Data;

        public ASCVariableCollection(ModelData xData)
        {
            m_Data = xData;
        }

        public int Count
        {
            get
            {
                int n = 0;
                foreach (string s in m_Data.Paths())
                {
                    bool bAttr = false;
                    foreach (string a in m_arrAttr) if (s.EndsWith(a, StringComparison.OrdinalIgnoreCase)) bAttr = true;
                    if (!bAttr) n++;
                }
                return n;
            }
        }

        public ASCVariable get_Variable(string sName)
        {
            if (!m_Data.Has(sName)) throw new ArgumentException("No variable " + sName);
            return new ASCVariable(m_Data, sName);
        }
    }

    public interface IASCBlock
    {
        ASCVariableCollection Variables { get; }
    }

    public class ASCBlock : IASCBlock
    {
        public ASCBlock(ModelData xData)
        {
            Variables = new ASCVariableCollection(xData);
        }

        public ASCVariableCollection Variables { get; private set; }
    }

    public interface IASCSimulation2
    {
        IASCBlock Flowsheet { get; }
    }

    public class ASCSimulation : IASCSimulation2
    {
        public ASCSimulation(ModelData xData)
        {
            Flowsheet = new ASCBlock(xData);
        }

        public IASCBlock Flowsheet { get; private set; }
    }
}
