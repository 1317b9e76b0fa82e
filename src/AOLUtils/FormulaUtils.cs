using System;
using System.Reflection;
using FormulaSheetApp;

namespace AOLUtils
{
    /// <summary>
    /// The spreadsheet program behind the formula tags: started when the engine loads, restarted
    /// when it has gone, closed when the engine unloads.
    /// </summary>
    public static class FormulaUtils
    {
        private static readonly object m_Lock = new object();
        private static FormulaSheet m_Sheet = null;

        /// <summary>The running spreadsheet program (null before LoadExcel).</summary>
        internal static FormulaSheet Sheet
        {
            get { lock (m_Lock) { return m_Sheet; } }
        }

        /// <summary>Starts the spreadsheet program. Returns "" on success.</summary>
        public static string LoadExcel()
        {
            try
            {
                lock (m_Lock)
                {
                    if (m_Sheet == null || !m_Sheet.IsRunning)
                        m_Sheet = new FormulaSheet();
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Makes sure the spreadsheet program runs, starting it again when it has gone.</summary>
        public static void CheckAOLExcel()
        {
            string s = LoadExcel();
            if (s != "")
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s, true);
        }

        /// <summary>Closes the spreadsheet program.</summary>
        public static void UnloadExcel()
        {
            lock (m_Lock)
            {
                if (m_Sheet != null)
                {
                    m_Sheet.Quit();
                    m_Sheet = null;
                }
            }
        }
    }
}
