/*
 * Holds one scheduled model run: model name, run time, retry interval, schedule type and removal
 * flags, plus the day it last ran. A new task gets its default values in Initialize, and
 * HasRunToday compares that day with the engine's shared current day.
 */
using System;
using System.Timers;
using AOLUtils;

namespace AOLEngineDLL
{
  #region Task Structure
    public class AOLTask
    {

        public string ModelName;

        public double RunAt;

        public int RetryAfter;

        public short Removable;

        public short ScheduleType;

        public bool ShouldRemove;
        private int m_DayOfLastRun;
        public bool HasRunToday {
            get { return EngineDLLAppContent.m_TodayInBook == m_DayOfLastRun; }
        }
        public int DayOfLastRun {
		    get { return m_DayOfLastRun; }
		    set { m_DayOfLastRun = value; }
        }

        public AOLTask()
        {
            Initialize();
        }
        
        private void Initialize()
        {
            string Err = "";
            try {
                // -1 records no run yet, so HasRunToday stays false unless the shared day is also
                // -1.
                m_DayOfLastRun = -1;
                ModelName = "";
                Removable = 0;
                ScheduleType = 1;
                ShouldRemove = false;
            }
            catch (Exception e) {
                Err = e.Message + "\r\n" + e.StackTrace;
            }
            if ( Err.Length > 0 ) {
                Err = Err + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(Err);
            }

        }
    }
    #endregion
}
