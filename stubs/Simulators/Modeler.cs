// Stand-in for the modeler program's library (namespace WelviNor): the application
// (AspenUtilities, implementing the engine's IAspenModeler), its open document (the simulation)
// with run modes, estimation and results, and the flowsheet whose variables are reached by path.
// The document keeps the model's variables by path (Simulators.ModelData, file syntax described
// there). It runs inside the caller's process: processId is 0.
//
// Run modes: every run evaluates the unmarked expression lines; "Estimation" and "Optimization"
// runs then evaluate the lines marked @Estimation / @Optimization. An estimation run first gives
// each estimated variable the weighted mean of its measure points (AddSSMeasurePoint) as its
// predicted value; LeastSquaresObjective is the sum of weight * (measured - predicted)^2 over the
// points. Scripts (PreRecon, PostRecon, PostSim, Initialise, InvokeLibraryScript(lib, name))
// evaluate the lines marked with the script's name. The application's optimiser
// (applicationData(...).OnlineOptimise) runs the "Optimization" mode and sets Global.OptStat to 1
// on success, 0 on failure.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using Simulators;

namespace WelviNor
{
    public interface IAspenModelerDocument
    {
        object Application { get; }
        dynamic Flowsheet { get; }
        dynamic Results { get; }
        string RunMode { get; set; }
        bool Successful { get; }
        short EstimationRunState { get; }
        double LeastSquaresObjective { get; }
        dynamic EstimatedVariables { get; }
        void Run(bool bWait);
        void Run(bool bWait, object oOption);
        dynamic GetEstimationPredictedValues(string sExperimentName, string sVariableName);
    }

    public class AspenUtilities : IAspenModeler
    {
        private object m_Visible = false;
        private object m_WorkingFolder = "";

        public AspenUtilities()
        {
        }

        /// <summary>
        /// Opens a model file as the active document and returns the document.
        /// </summary>
        public ModelerDocument OpenDocument(string sFilePath)
        {
            ModelData xData;
            string sErr = ModelData.Load(sFilePath, out xData);
            if (sErr != "") throw new IOException(sErr);
            ActiveDocument = new ModelerDocument(this, xData);
            return ActiveDocument;
        }

        public object Application { get { return this; } set { } }
        public object Visible { get { return m_Visible; } set { m_Visible = value; } }
        public dynamic Simulation { get { return ActiveDocument; } set { ActiveDocument = value; } }
        public object processId { get { return 0; } set { } }
        public dynamic ActiveDocument { get; set; }
        public object WorkingFolder { get { return m_WorkingFolder; } set { m_WorkingFolder = value; } }

        public void Quit()
        {
            ActiveDocument = null;
        }

        public object CloseDocument(object saveChanges)
        {
            if (ActiveDocument != null && saveChanges is bool && (bool)saveChanges) SaveDocument();
            ActiveDocument = null;
            return null;
        }

        public void SaveDocument()
        {
            ModelerDocument xDoc = CheckOpen();
            string sErr = xDoc.Data.Save(xDoc.Data.FilePath);
            if (sErr != "") throw new IOException(sErr);
        }

        public void SaveDocumentAs(object vPathName, object vReplace)
        {
            ModelerDocument xDoc = CheckOpen();
            string sPath = vPathName.ToString();
            if (File.Exists(sPath) && !(vReplace is bool && (bool)vReplace)) throw new IOException("File exists: " + sPath);
            string sErr = xDoc.Data.Save(sPath);
            if (sErr != "") throw new IOException(sErr);
        }

        public void ClearApplicationData()
        {
        }

        /// <summary>
        /// The application's optimiser object.
        /// </summary>
        public dynamic applicationData(string sName)
        {
            return new ModelerOptimiser(CheckOpen());
        }

        private ModelerDocument CheckOpen()
        {
            if (ActiveDocument == null) throw new InvalidOperationException("No document is open");
            return (ModelerDocument)ActiveDocument;
        }
    }

    public class ModelerOptimiser
    {
        private ModelerDocument m_Doc;
        private bool m_bInputCreated = false;

        public ModelerOptimiser(ModelerDocument xDoc)
        {
            m_Doc = xDoc;
        }

        public void CreateOptInput(int iOption)
        {
            m_bInputCreated = true;
        }

        public void OnlineOptimise()
        {
            bool bOk = false;
            if (m_bInputCreated)
            {
                m_Doc.RunMode = "Optimization";
                m_Doc.Run(true);
                bOk = m_Doc.Successful;
            }
            m_Doc.Data.Set("Global.OptStat", bOk ? 1.0 : 0.0);
        }
    }

    public class ModelerExperiment
    {
        public class MeasurePoint
        {
            public string Name;
            public double Value;
            public double Weight;
        }

        public string Name { get; private set; }
        public List<MeasurePoint> Points { get; } = new List<MeasurePoint>();

        public ModelerExperiment(string sName)
        {
            Name = sName;
        }

        public void AddSSMeasurePoint(string sName, double dValue, double dWeight)
        {
            Points.Add(new MeasurePoint { Name = sName, Value = dValue, Weight = dWeight });
        }
    }

    public class ModelerDocument : IAspenModelerDocument
    {
        private AspenUtilities m_App;
        private List<string> m_lstEstimated = new List<string>();
        private List<ModelerExperiment> m_lstExperiment = new List<ModelerExperiment>();
        private Dictionary<string, double> m_dicPredicted = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        public ModelerDocument(AspenUtilities xApp, ModelData xData)
        {
            m_App = xApp;
            Data = xData;
            Results = new ModelerResults(this);
        }

        public ModelData Data { get; private set; }

        public object Application { get { return m_App; } }
        public dynamic Flowsheet { get { return new ModelerNode(this, ""); } }
        public dynamic Results { get; private set; }
        public string RunMode { get; set; } = "Steady State";
        public bool Successful { get; private set; }
        public short EstimationRunState { get; private set; } = 255;
        public double LeastSquaresObjective { get; private set; }

        public dynamic EstimatedVariables
        {
            get
            {
                List<ModelerNode> lst = new List<ModelerNode>();
                foreach (string s in m_lstEstimated) lst.Add(new ModelerNode(this, s));
                return lst;
            }
        }

        public void Run(bool bWait)
        {
            Run(bWait, null);
        }

        public void Run(bool bWait, object oOption)
        {
            string sMode = (RunMode ?? "").Replace(" ", "");
            string sErr = "";
            if (string.Compare(sMode, "Estimation", true) == 0)
                sErr = Estimate();
            if (sErr == "")
                sErr = Data.Evaluate(true, sMode);
            Successful = sErr == "";
            if (string.Compare(sMode, "Estimation", true) == 0)
                EstimationRunState = (short)(sErr == "" ? 1 : 8);
        }

        public dynamic GetEstimationPredictedValues(string sExperimentName, string sVariableName)
        {
            if (!m_dicPredicted.ContainsKey(sVariableName)) throw new ArgumentException("No predicted value for " + sVariableName);
            return new object[] { m_dicPredicted[sVariableName] };
        }

        public void ResetEstimation()
        {
            m_lstEstimated.Clear();
            m_lstExperiment.Clear();
            m_dicPredicted.Clear();
            EstimationRunState = 255;
            LeastSquaresObjective = 0;
        }

        public ModelerExperiment newexperiment(string sName, string sType)
        {
            return new ModelerExperiment(sName);
        }

        public void AddExperiment(ModelerExperiment xExperiment)
        {
            m_lstExperiment.Add(xExperiment);
        }

        public void AddEstimateVariable(string sName)
        {
            if (!m_lstEstimated.Contains(sName)) m_lstEstimated.Add(sName);
        }

        public void FileExport(string sFilePath, bool b1, string s1, bool b2, bool b3, string s2)
        {
            string sErr = Data.Save(sFilePath);
            if (sErr != "") throw new IOException(sErr);
        }

        /// <summary>
        /// Gives each estimated variable the weighted mean of its measure points and sums the
        /// weighted squared residuals of all points.
        /// </summary>
        private string Estimate()
        {
            m_dicPredicted.Clear();
            double dSum = 0;
            foreach (string sName in m_lstEstimated)
            {
                double dW = 0, dWV = 0;
                int n = 0;
                foreach (ModelerExperiment x in m_lstExperiment)
                    foreach (ModelerExperiment.MeasurePoint p in x.Points)
                        if (string.Compare(p.Name, sName, true) == 0)
                        {
                            dW += p.Weight;
                            dWV += p.Weight * p.Value;
                            n++;
                        }
                if (n == 0) continue;
                if (dW == 0) return "Measure points of " + sName + " have no weight";
                m_dicPredicted[sName] = dWV / dW;
                Data.Set(sName, dWV / dW);
            }
            foreach (ModelerExperiment x in m_lstExperiment)
                foreach (ModelerExperiment.MeasurePoint p in x.Points)
                {
                    object o = Data.Get(p.Name);
                    if (o == null || o is string) return "Measured variable " + p.Name + " has no number";
                    double r = p.Value - ModelData.ToDouble(o);
                    dSum += p.Weight * r * r;
                }
            LeastSquaresObjective = dSum;
            return "";
        }
    }

    /// <summary>
    /// A flowsheet block or variable, reached by path: Resolve(path), or member access
    /// (Flowsheet.Global.OptStat). Value/value reads and writes the path's value; Value() gives it
    /// as text, Value(units) as a number.
    /// </summary>
    public class ModelerNode : DynamicObject
    {
        private ModelerDocument m_Doc;
        private string m_sPath;

        public ModelerNode(ModelerDocument xDoc, string sPath)
        {
            m_Doc = xDoc;
            m_sPath = sPath;
        }

        public string Name { get { return m_sPath; } }

        public ModelerNode Resolve(string sPath)
        {
            string sFull = Combine(m_sPath, sPath);
            if (!m_Doc.Data.Has(sFull)) throw new ArgumentException("Cannot resolve " + sFull);
            return new ModelerNode(m_Doc, sFull);
        }

        public double Upper(string sUnits)
        {
            return ReadNumber(m_sPath + ".Upper");
        }

        public double Lower(string sUnits)
        {
            return ReadNumber(m_sPath + ".Lower");
        }

        public void SetVariableValuesWithUnits(object[] arrNames, object[] arrValues, object[] arrUnits)
        {
            for (int i = 0; i < arrNames.Length; i++)
                m_Doc.Data.Set(Combine(m_sPath, arrNames[i].ToString()), arrValues[i]);
        }

        public void Initialise() { RunScript("Initialise"); }
        public void PreRecon() { RunScript("PreRecon"); }
        public void PostRecon() { RunScript("PostRecon"); }
        public void PostSim() { RunScript("PostSim"); }

        public void InvokeLibraryScript(string sLibrary, string sScript)
        {
            RunScript(sScript);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (IsValueName(binder.Name))
                result = ReadValue();
            else
                result = new ModelerNode(m_Doc, Combine(m_sPath, binder.Name));
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            m_Doc.Data.Set(IsValueName(binder.Name) ? m_sPath : Combine(m_sPath, binder.Name), value);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            if (!IsValueName(binder.Name)) return false;
            if (args.Length == 0)
                result = ModelData.ValueToString(ReadValue());
            else
                result = ModelData.ToDouble(ReadValue());
            return true;
        }

        private void RunScript(string sScript)
        {
            string sErr = m_Doc.Data.Evaluate(false, sScript);
            if (sErr != "") throw new InvalidOperationException(sErr);
        }

        private object ReadValue()
        {
            object o = m_Doc.Data.Get(m_sPath);
            if (o == null) throw new ArgumentException("No value for " + m_sPath);
            return o;
        }

        private double ReadNumber(string sPath)
        {
            object o = m_Doc.Data.Get(sPath);
            if (o == null) throw new ArgumentException("No value for " + sPath);
            return ModelData.ToDouble(o);
        }

        private static bool IsValueName(string sName)
        {
            return string.Compare(sName, "Value", true) == 0;
        }

        private static string Combine(string sPath1, string sPath2)
        {
            return sPath1 == "" ? sPath2 : sPath1 + "." + sPath2;
        }
    }

    /// <summary>
    /// The document's results: snapshots of the variable map, each with a description, and the
    /// snapshot files of the document's folder.
    /// </summary>
    public class ModelerResults
    {
        private ModelerDocument m_Doc;
        private List<ModelerSnapshot> m_lstSnapshot = new List<ModelerSnapshot>();

        public ModelerResults(ModelerDocument xDoc)
        {
            m_Doc = xDoc;
        }

        public int SnapshotCount { get { return m_lstSnapshot.Count; } }
        public int ResultCount { get { return m_lstSnapshot.Count; } }

        /// <summary>
        /// Adds the snapshot files (.asnp) of the document's folder that the list does not hold yet.
        /// </summary>
        public void Refresh()
        {
            string sDir = Path.GetDirectoryName(m_Doc.Data.FilePath ?? "");
            if (sDir == "" || !Directory.Exists(sDir)) return;
            foreach (string f in Directory.GetFiles(sDir, "*.asnp"))
                if (!m_lstSnapshot.Exists(x => string.Compare(x.Description, Path.GetFileNameWithoutExtension(f), true) == 0)) Import(f);
        }

        public ModelerSnapshot GetSnapshot(int i) { return m_lstSnapshot[i]; }
        public ModelerSnapshot GetSnapshot(string sName, int i) { return m_lstSnapshot[i]; }
        public ModelerSnapshot GetResult(int i) { return m_lstSnapshot[i]; }

        public void Delete(ModelerSnapshot xSnapshot)
        {
            m_lstSnapshot.Remove(xSnapshot);
        }

        public void TakeSnapshot(string sDescription)
        {
            m_lstSnapshot.Add(new ModelerSnapshot(sDescription, m_Doc.Data.Copy()));
        }

        public void Import(string sFilePath)
        {
            ModelData xData;
            string sErr = ModelData.Load(sFilePath, out xData);
            if (sErr != "") throw new IOException(sErr);
            m_lstSnapshot.Add(new ModelerSnapshot(Path.GetFileNameWithoutExtension(sFilePath), xData));
        }

        /// <summary>
        /// Copies the snapshot's values (paths other than .Spec attributes) into the document.
        /// </summary>
        public void CopyValues(ModelerSnapshot xSnapshot)
        {
            foreach (string s in xSnapshot.Data.Paths())
                if (!s.EndsWith(".Spec", StringComparison.OrdinalIgnoreCase) && xSnapshot.Data.Get(s) != null) m_Doc.Data.Set(s, xSnapshot.Data.Get(s));
        }

        /// <summary>
        /// Copies the snapshot's .Spec attributes into the document.
        /// </summary>
        public void CopySpecs(ModelerSnapshot xSnapshot)
        {
            foreach (string s in xSnapshot.Data.Paths())
                if (s.EndsWith(".Spec", StringComparison.OrdinalIgnoreCase) && xSnapshot.Data.Get(s) != null) m_Doc.Data.Set(s, xSnapshot.Data.Get(s));
        }
    }

    public class ModelerSnapshot
    {
        public ModelerSnapshot(string sDescription, ModelData xData)
        {
            Description = sDescription;
            Data = xData;
        }

        public string Description { get; private set; }
        public ModelData Data { get; private set; }

        public void Export(string sFilePath)
        {
            string sErr = Data.Save(sFilePath);
            if (sErr != "") throw new IOException(sErr);
        }
    }
}
