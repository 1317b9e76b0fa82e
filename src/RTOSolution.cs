/*
 * Holds the status of one RTOSolution run in public fields that callers read and set. The
 * constructor stamps the start time and sets the starting flag values, and Dispose only marks the
 * object as disposed. Dispose(bool) is called by the public Dispose and by the finalizer.
 */
using System;
using System.Reflection;
using AOLUtils;

namespace AOLEngineDLL
{
#region "RTO public class definition"
    public class RTOSolution
    {
        #region " Members definition"
        bool m_Disposed = false;
        public Int32 ModelID;
        public String ModelPath;
        public String HistRoot;
        public Int16 CasePhase;  //1=Main:1st case update; 2= 2nd case update
        public string StartDateTimeWithMSEnUSModelName;
        public System.DateTime StartTimeInDateTime;
        public string EndTime;
        public Int16 SolImplememted;
        public double ImplementedTime;
        public Int16 HistupdDone;
        public Int16 HistiniDone;
        public Int16 CycleStarted;
        public Int16 ScrendcycleDone;
        public Int16 CmdendcycleDone;
        public Single FailStatus;
        public Int16 SolImplIni;
        public Int16 NCases;
        #endregion
        public RTOSolution(string sModelName)
        {
            CasePhase = 1;
            StartTimeInDateTime = DateTime.Now;
            // The key is the AOLTime timestamp of the start time, a space, then the model name.
            StartDateTimeWithMSEnUSModelName = AOLTime.AOLTimeStampWithMSEnUS(StartTimeInDateTime) + " " + sModelName;
            SolImplememted = 0; 	//Solution implementation status is 0: Off
            HistupdDone = 0;
            HistiniDone = 0;
            // CycleStarted starts at 1, while the other done flags start at 0.
            CycleStarted = 1;
            ScrendcycleDone = 0;
            CmdendcycleDone = 0;
            FailStatus = (Single)(-3);
            SolImplIni = 0;
        }
        #region " Class Methods"
        public void Dispose()
        {
            string tempErrMsg = ""; //internal error message
            // Exceptions from disposal are caught here, so Dispose never throws to its caller.
            try
            {
                Dispose(true);
                // This runs after Dispose(true), so the finalizer will not call Dispose(false)
                // again.
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                tempErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (tempErrMsg.Length > 0)
            {
                tempErrMsg = tempErrMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }
        protected virtual void Dispose(bool IsDisposing)
        {
            // This guard makes a second Dispose call do nothing.
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
        }
        ~RTOSolution()
        {
            Dispose(false);
        }
        #endregion
    }

    }

#endregion
