// Stand-in for the host's exe agent (the object the host hands to the engine as its IAOLExeAgent).
// The host gives it the process ids of the programs started for the engine; EndExe ends them.
// A pid of 0 or the host's own process is never ended.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AOLUtils;

namespace AOLServiceDLL
{
    public class AOLExeAgent : IAOLExeAgent
    {
        private readonly object m_Lock = new object();
        private readonly List<int> m_lstPID = new List<int>();

        /// <summary>Adds a process for EndExe to end.</summary>
        public void AddExe(int iPID)
        {
            lock (m_Lock)
            {
                if (!m_lstPID.Contains(iPID))
                    m_lstPID.Add(iPID);
            }
        }

        /// <summary>Ends every process it was given and forgets them; those already gone are skipped.</summary>
        public void EndExe()
        {
            int iOwnPID = Process.GetCurrentProcess().Id;
            List<int> lstPID;

            lock (m_Lock)
            {
                lstPID = new List<int>(m_lstPID);
                m_lstPID.Clear();
            }

            foreach (int iPID in lstPID)
            {
                if (iPID == 0 || iPID == iOwnPID)
                    continue;
                try
                {
                    using (Process p = Process.GetProcessById(iPID))
                    {
                        p.Kill();
                        p.WaitForExit(10000);
                    }
                }
                catch (ArgumentException) { }       // no longer running
                catch (InvalidOperationException) { }   // exited meanwhile
            }
        }
    }
}
