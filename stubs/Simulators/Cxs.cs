// Stand-in for the solver-case library (namespace AspenTech.AspenCxs): a case keeps the model's
// variables by path (Simulators.ModelData, file syntax described there), reads and writes them in
// batches, and its solver evaluates the model's expression lines and reports completion through the
// case's Message event. It runs inside the caller's process: SimulatorProcessId is 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Simulators;
using WelviNor;

namespace AspenTech.AspenCxs
{
    public enum CxsMessageType
    {
        CxsMessageTypeRunCompleted,
        CxsMessageTypeRunFailed,
        CxsMessageTypeOptimizerCompleted,
        CxsMessageTypeRunPaused,
        CxsMessageTypeAccountingStarted,
        CxsMessageTypeAccountingFinished,
        CxsMessageTypeFlowsheetingStarted,
        CxsMessageTypeFlowsheetingFinished,
        CxsMessageTypeIterationStarted,
        CxsMessageTypeIterationFinished,
        CxsMessageTypeModifyOptimizerVariables,
        CxsMessageTypeModifyOptimizerVariablesCompleted,
        CxsMessageTypeModifyOptimizerVariablesFinished,
        CxsMessageTypeUnitProcedureCompleted,
        CxsMessageTypeUnitProcedureError
    }

    public enum CxsAutoSolveValue { Off, On }

    public enum CxsVersionOption { cxVersionAny, cxVersionExact }

    public enum CxsSolverRunState { Holding, Running, CxsSolverRunStatePausedWithError }

    public class CxsMessage
    {
        public CxsMessageType MessageType { get; private set; }
        public string Text { get; private set; }

        public CxsMessage(CxsMessageType iType, string sText)
        {
            MessageType = iType;
            Text = sText;
        }
    }

    public class CxsMessageEventArgs : EventArgs
    {
        public CxsMessage[] Messages { get; private set; }

        public CxsMessageEventArgs(params CxsMessage[] arrMessage)
        {
            Messages = arrMessage;
        }
    }

    public class CxsVersionRequirements
    {
        public CxsVersionOption VersionOption { get; set; }
        public string VersionString { get; set; } = "";
    }

    public static class CxsPath
    {
        public static string CombinePaths(string sPath1, string sPath2)
        {
            if (string.IsNullOrEmpty(sPath1)) return sPath2;
            if (string.IsNullOrEmpty(sPath2)) return sPath1;
            return sPath1 + "." + sPath2;
        }

        public static string CombinePathAndId(string sPath, string sId)
        {
            return CombinePaths(sPath, sId);
        }
    }

    public static class CxsConverter
    {
        /// <summary>
        /// A value read from a case as a number: null when it is neither a number nor numeric text.
        /// </summary>
        public static double? ValueToDouble(object oValue)
        {
            if (oValue == null || oValue is DBNull) return null;
            if (oValue is string)
            {
                double d;
                if (double.TryParse((string)oValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                return null;
            }
            try
            {
                return Convert.ToDouble(oValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }
    }

    public class CxsBatchRequestData
    {
        public class Request
        {
            public string Path;
            public string Attribute;
            public string Units;
            public object Value;
        }

        public List<Request> Requests { get; } = new List<Request>();

        public void AddRequest(string sPath, string sAttribute)
        {
            AddRequest(sPath, sAttribute, "", null);
        }

        public void AddRequest(string sPath, string sAttribute, string sUnits, object oValue)
        {
            Requests.Add(new Request { Path = sPath, Attribute = sAttribute, Units = sUnits, Value = oValue });
        }
    }

    public class CxsSolver
    {
        private Case m_Case;
        private double m_dSimulationTime = 0;

        public CxsSolver(Case xCase)
        {
            m_Case = xCase;
        }

        public bool TrackRunState { get; set; }
        // Run and RunFor return after the run, but completion is reported through the Message
        // event as for a solver that runs on its own.
        public bool RunIsSynchronous { get { return false; } }
        public CxsSolverRunState RunState { get; internal set; } = CxsSolverRunState.Holding;
        public CxsAutoSolveValue AutoSolveValue { get; set; } = CxsAutoSolveValue.On;

        public double? SimulationTime
        {
            get { return m_dSimulationTime; }
        }

        public string SimulationTimeUnits
        {
            get
            {
                object o = m_Case.Data == null ? null : m_Case.Data.Get("Top.Solver.SimulationTimeUnits");
                return o == null ? "sec" : ModelData.ValueToString(o);
            }
        }

        public void Run()
        {
            m_Case.RunModel("");
        }

        public void RunFor(double dTime, string sUnits)
        {
            m_dSimulationTime += dTime;
            if (m_Case.Data != null) m_Case.Data.Set("Top.Solver.SimulationTime", m_dSimulationTime);
            m_Case.RunModel("");
        }
    }

    /// <summary>
    /// The case object; CxsCase is the class callers create.
    /// </summary>
    public class Case
    {
        private ModelData m_Data = null;
        private string m_sStatus = "Closed";

        public Case()
        {
            Solver = new CxsSolver(this);
        }

        public event EventHandler<CxsMessageEventArgs> Message;

        public ModelData Data { get { return m_Data; } }
        public string CaseFilePath { get; set; } = "";
        public CxsVersionRequirements VersionRequirements { get; } = new CxsVersionRequirements();
        public CxsSolver Solver { get; private set; }
        public bool Visible { get; set; }
        public int SimulatorProcessId { get { return 0; } }
        public bool CanSaveCopyAs { get { return m_Data != null; } }
        public string Status { get { return m_sStatus; } }

        public void OpenCase()
        {
            ModelData xData;
            string sErr = ModelData.Load(CaseFilePath, out xData);
            if (sErr != "") throw new IOException(sErr);
            m_Data = xData;
            m_sStatus = "Holding";
        }

        /// <summary>
        /// Attaches to a model already open in the modeler stand-in (its document) or in another
        /// case: both then share one variable map.
        /// </summary>
        public void AttachToRunningCase(object oRunning)
        {
            if (oRunning is ModelerDocument)
                m_Data = ((ModelerDocument)oRunning).Data;
            else if (oRunning is Case)
                m_Data = ((Case)oRunning).Data;
            else
                throw new ArgumentException("Nothing to attach to: " + (oRunning == null ? "null" : oRunning.GetType().Name));
            if (CaseFilePath == "") CaseFilePath = m_Data.FilePath;
            m_sStatus = "Holding";
        }

        public void Save()
        {
            string sErr = CheckOpen();
            if (sErr == "") sErr = m_Data.Save(CaseFilePath);
            if (sErr != "") throw new IOException(sErr);
        }

        public void SaveCopyAs(string sFilePath)
        {
            string sErr = CheckOpen();
            if (sErr == "") sErr = m_Data.Save(sFilePath);
            if (sErr != "") throw new IOException(sErr);
        }

        public void CloseCase()
        {
            m_Data = null;
            m_sStatus = "Closed";
        }

        public void KillCase()
        {
            CloseCase();
        }

        /// <summary>
        /// One attribute of one path: "value" is the path's value, any other attribute the value
        /// of path.attribute. A boxed double or a string; null when there is none.
        /// </summary>
        public object BatchGet(string sPath, string sAttribute, string sUnits)
        {
            if (m_Data == null) return null;
            return m_Data.Get(AttributePath(sPath, sAttribute));
        }

        public object[] BatchGet(CxsBatchRequestData xRequests)
        {
            List<object> lst = new List<object>();
            foreach (CxsBatchRequestData.Request x in xRequests.Requests)
                lst.Add(BatchGet(x.Path, x.Attribute, x.Units));
            return lst.ToArray();
        }

        public void BatchSet(CxsBatchRequestData xRequests)
        {
            string sErr = CheckOpen();
            if (sErr != "") throw new InvalidOperationException(sErr);
            foreach (CxsBatchRequestData.Request x in xRequests.Requests)
                m_Data.Set(AttributePath(x.Path, x.Attribute), x.Value);
        }

        /// <summary>
        /// "KillSession" closes the case. "SendMessage"/"SendMessageFS" with a run command
        /// ("Execute", "RunActiveCalibration", "ExecuteEORun", "ExecuteScriptCXS solve") runs the
        /// model; a run started on an object named "... Optimizer" also reports OptimizerCompleted.
        /// Other commands are accepted and change nothing.
        /// </summary>
        public void InvokeAction(string sPath, string sVerb, object[] arrArgs)
        {
            if (string.Compare(sVerb, "KillSession", true) == 0)
            {
                KillCase();
                return;
            }
            string sCommand = (arrArgs != null && arrArgs.Length > 0 && arrArgs[0] != null) ? arrArgs[0].ToString().Trim() : "";
            if (sVerb.StartsWith("SendMessage", StringComparison.OrdinalIgnoreCase) &&
                (string.Compare(sCommand, "Execute", true) == 0 || string.Compare(sCommand, "RunActiveCalibration", true) == 0 ||
                 string.Compare(sCommand, "ExecuteEORun", true) == 0 || string.Compare(sCommand, "ExecuteScriptCXS solve", true) == 0))
            {
                RunModel(sPath.EndsWith("Optimizer", StringComparison.OrdinalIgnoreCase) ? "Optimization" : "");
            }
        }

        /// <summary>
        /// Evaluates the model (unmarked lines, then lines marked sMark) and reports RunCompleted,
        /// or RunFailed with the error text.
        /// </summary>
        internal void RunModel(string sMark)
        {
            string sErr = CheckOpen();
            if (sErr == "")
            {
                m_sStatus = "Running";
                Solver.RunState = CxsSolverRunState.Running;
                sErr = m_Data.Evaluate(true, sMark);
                Solver.RunState = CxsSolverRunState.Holding;
                m_sStatus = "Holding";
            }
            List<CxsMessage> lst = new List<CxsMessage>();
            lst.Add(new CxsMessage(sErr == "" ? CxsMessageType.CxsMessageTypeRunCompleted : CxsMessageType.CxsMessageTypeRunFailed, sErr));
            if (sErr == "" && sMark == "Optimization")
                lst.Add(new CxsMessage(CxsMessageType.CxsMessageTypeOptimizerCompleted, ""));
            EventHandler<CxsMessageEventArgs> xHandler = Message;
            if (xHandler != null) xHandler(this, new CxsMessageEventArgs(lst.ToArray()));
        }

        private string CheckOpen()
        {
            return m_Data == null ? "The case " + CaseFilePath + " is not open" : "";
        }

        private static string AttributePath(string sPath, string sAttribute)
        {
            if (string.IsNullOrEmpty(sAttribute) || string.Compare(sAttribute, "value", true) == 0) return sPath;
            return sPath + "." + sAttribute;
        }
    }

    public class CxsCase : Case
    {
    }
}
