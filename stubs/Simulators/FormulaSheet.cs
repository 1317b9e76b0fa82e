// Stand-in for the spreadsheet program behind the engine's formula tags. The engine starts it
// (FormulaUtils.LoadExcel), checks that it still runs (CheckAOLExcel), hands it formulas whose tag
// references are already replaced by numbers, and closes it (UnloadExcel). It does the
// arithmetic with System.Data's DataTable.Compute.
using System;
using System.Data;
using System.Globalization;

namespace FormulaSheetApp
{
    public class FormulaSheet : IDisposable
    {
        private DataTable m_Table = new DataTable();
        private bool m_Running = true;

        /// <summary>False once the program was closed.</summary>
        public bool IsRunning
        {
            get { return m_Running; }
        }

        /// <summary>
        /// The value of an arithmetic formula (numbers, + - * / %, parentheses, comparisons, IIF).
        /// A leading '=' is allowed. Throws when the formula cannot be computed or gives no number.
        /// </summary>
        public double Evaluate(string sFormula)
        {
            if (!m_Running)
                throw new InvalidOperationException("The formula sheet is closed.");
            string s = (sFormula ?? "").Trim();
            if (s.StartsWith("="))
                s = s.Substring(1);
            object o = m_Table.Compute(s, "");
            if (o == null || o == DBNull.Value)
                throw new InvalidOperationException("The formula '" + sFormula + "' gives no value.");
            if (o is bool)
                return (bool)o ? 1d : 0d;
            return Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        /// <summary>Closes the program.</summary>
        public void Quit()
        {
            m_Running = false;
            if (m_Table != null)
            {
                m_Table.Dispose();
                m_Table = null;
            }
        }

        public void Dispose()
        {
            Quit();
        }
    }
}
