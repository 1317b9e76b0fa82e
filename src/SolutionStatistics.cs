/*
 * Keeps counters for solution statistics, split into the current month and the previous month,
 * plus a 3000-slot timestamp array. Both constructors reset every field through Initialize. The
 * parameterless constructor uses DateTime.Now; the other uses the given date.
 */
using System;
using System.Linq;

namespace AOLEngineDLL
{
    /// <summary>
    /// Marked serializable so the counters and the timestamp array can be saved and restored as a
    /// whole.
    /// </summary>
    [Serializable]
    public class SolutionStatistics
    {
        //Declare variables that are used to calculate
        //solution statistics:
        //"Total" means sum from all months, except the current month.
        public int CurrentMonthTotal;
        public int CurrentMonthAbsoluteMonth;
        public int LastMonthTotal;
        /// <summary>
        /// Starts at -1, one before the first array index 0.
        /// </summary>
        public int PositionOfLastSolution;
        public double[] m_arrTimeStamp;

        public SolutionStatistics()
        {
            Initialize();
        }

        public SolutionStatistics(DateTime dtIn)
        {
            Initialize(dtIn);
        }

        private void Initialize()
        {
            string sErr = "";

            try
            {
                // An error from the inner Initialize is wrapped again here, so the message carries
                // both routine names.
                Initialize(DateTime.Now);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErr.Length > 0)
            {
                sErr += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErr);
            }
        }

        private void Initialize(DateTime dtIn)
        {
            string sErr = "";

            try
            {
                CurrentMonthTotal = 0;
                LastMonthTotal = 0;
                PositionOfLastSolution = -1;
                // Counts months on one continuous scale. Month 12 of year Y gives 12+12Y and month
                // 1 of year Y+1 gives 13+12Y, so adjacent months differ by exactly 1, even across
                // a year change.
                CurrentMonthAbsoluteMonth = dtIn.Month + 12 * dtIn.Year;
                m_arrTimeStamp = new double[3000];
                for (int i = 0; i < m_arrTimeStamp.Length; i++)
                {
                    this.m_arrTimeStamp[i] = 0;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErr.Length > 0)
            {
                sErr += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErr);
            }
        }
    }
}
