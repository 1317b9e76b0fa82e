/*
 * Calls the engine's scheduling steps directly against the shared configuration database and
 * checks the schedule, run records and lock state they leave behind. FindMixerDue rewrites the
 * Models rows so only the Mixer model has a slot a couple of seconds ahead, rebuilds the schedule
 * list, waits, and finds the due task. RunAsScheduler then runs that task under ModelRunLock and
 * advances its schedule. The database rows and the static EngineDLLAppContent state are shared
 * with the fixture, so Dispose puts every model back on the hourly schedule and restores
 * m_TodayInBook after each test. Tests that change tags, variables or setup rows undo them in a
 * finally block and reload the runtime configuration.
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>
    /// Scheduled runs behind the refused licence: the steps of EngineManager's cycle B called as it
    /// calls them, on the test's own Models rows (put back to the sample's hourly schedule from 00:30 after).
    /// </summary>
    [Collection("Engine")]
    public class SchedulerTests : IDisposable
    {
        /// <summary>
        /// Ten minutes as a fraction of a day (10/1440), the unit of OLE Automation dates and of
        /// RunAt; it is the lookback window used when searching for a due slot.
        /// </summary>
        private const double Tolerance10Min = 0.00694444446708076;
        private readonly EngineFixture m_F;
        /// <summary>
        /// Captured at construction because FindMixerDue overwrites this static day number; Dispose
        /// writes it back.
        /// </summary>
        private readonly int m_TodayInBook = EngineDLLAppContent.m_TodayInBook;

        public SchedulerTests(EngineFixture f)
        {
            m_F = f;
        }

        public void Dispose()
        {
            // Runs after every test, including those that narrowed the schedule to one model.
            // Regenerating the list afterwards makes the in-memory schedule follow the restored
            // rows.
            Exec("UPDATE Models SET UseFixInterval = 1, ExecutionInterval = 60, StartAt = '2000-01-01 00:30:00', UseFixTime = 0, NFixTime = 0, RetryAfter = 0", null);
            EngineDLLAppContent.GenScheduleList();
            EngineDLLAppContent.m_TodayInBook = m_TodayInBook;
        }

        private static void Exec(string sSQL, object oTime)
        {
            // The connection is shared with the engine, so each command runs under the same lock
            // object the engine uses for it.
            lock (EngineDLLAppContent.m_cnEngRTCfgDBSQLLockObject)
            {
                SqlCommand cmd = new SqlCommand(sSQL, EngineDLLAppContent.GetEngRTCfgDBCn());
                // @t is bound only when a time is given; statements without a parameter pass null.
                if (oTime != null)
                    cmd.Parameters.AddWithValue("@t", oTime);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Schedules only the Mixer model (MID 1) two seconds from now, builds the list, waits until
        /// the slot is due and finds it as cycle B does (m_TodayInBook today, time of day less 10 min).
        /// </summary>
        private static AOLTask FindMixerDue(string sSet, out double dTimeOfDay)
        {
            DateTime dtAt = DateTime.Now.AddSeconds(2);
            // Turns off both schedule kinds on every model, so the Mixer row set next is the only
            // scheduled model.
            Exec("UPDATE Models SET UseFixInterval = 0, UseFixTime = 0", null);
            Exec("UPDATE Models SET " + sSet + " WHERE MID = 1", dtAt);
            // GenScheduleList reports problems as a string; an empty string means the list was
            // built.
            Assert.Equal("", EngineDLLAppContent.GenScheduleList());
            // Casting the OADate to int keeps only the whole day number, which is the base the
            // time of day below is measured from.
            EngineDLLAppContent.m_TodayInBook = (int)DateTime.Now.ToOADate();
            while (DateTime.Now < dtAt)
                Thread.Sleep(100);

            // The elapsed fraction of today; for example, 14:30 gives about 0.604.
            dTimeOfDay = DateTime.Now.ToOADate() - EngineDLLAppContent.m_TodayInBook;
            int n1, n;
            // Searching from ten minutes back finds a slot that fell due within that window; the
            // Mixer slot is expected at index n1, with n at -1.
            EngineDLLAppContent.FindTheNextTaskToRun(dTimeOfDay - Tolerance10Min, out n1, out n);
            Assert.Equal(-1, n);
            AOLTask xTask = (AOLTask)EngineDLLAppContent.m_ScheduleList[n1];
            Assert.Equal("Mixer.apwn", xTask.ModelName);
            Assert.False(xTask.HasRunToday);
            // The slot's RunAt lies at most ten minutes before now, so it was due when found.
            Assert.InRange(dTimeOfDay - xTask.RunAt, 0.0, Tolerance10Min);
            return xTask;
        }

        private static string RunAsScheduler(AOLTask xTask)
        {
            string sRet = "";
            IModelRunCallBackAgent cbAgent = null;
            // The lock must be free. UnLock in finally keeps a run that throws from leaving the
            // static lock held for later tests.
            Assert.True(ModelRunLock.ObtainLock());
            try
            {
                ((APModel)EngineDLLAppContent.m_ModelCol[xTask.ModelName]).RunModel("0", ref cbAgent, ref sRet);
            }
            finally
            {
                ModelRunLock.UnLock();
            }
            // The task is stamped with today's day number before SetNextRunScheduled computes the
            // model's next slot from the list, the order cycle B uses.
            xTask.DayOfLastRun = EngineDLLAppContent.m_TodayInBook;
            EngineDLLAppContent.SetNextRunScheduled(xTask.ModelName, EngineDLLAppContent.m_ScheduleList, EngineDLLAppContent.m_TodayInBook);
            return sRet;
        }

        [Fact]
        public void DueFixedIntervalModelRunsAsTheScheduler()
        {
            double dTimeOfDay;
            // An hourly interval that starts at the due time, so the slot found is that start.
            AOLTask xTask = FindMixerDue("UseFixInterval = 1, ExecutionInterval = 60, StartAt = @t", out dTimeOfDay);
            // The finish time before the run, so the test can show that a newer finish was
            // recorded.
            DateTime dtBefore = m_F.Engine.LastRunFinished("Mixer.apwn");

            Assert.Equal("", RunAsScheduler(xTask));

            Assert.True(m_F.Engine.LastRunFinished("Mixer.apwn") > dtBefore);
            Assert.Equal(0, m_F.Engine.LastRunStatus("Mixer.apwn"));
            Assert.Equal(0, m_F.Engine.LastRunTakes("Mixer.apwn"));
            Assert.True(xTask.HasRunToday);
            // The next run is the slot an hour on when it falls today, else tomorrow's first slot.
            double dLater = xTask.RunAt + 60.0 / 1440;
            // For example, RunAt 0.5 (12:00) gives 0.5417, which is today at 13:00. RunAt 0.98
            // gives 1.0217, past the day's end, so the expected time is tomorrow at 0.98.
            DateTime dtExpected = DateTime.FromOADate(EngineDLLAppContent.m_TodayInBook + (dLater <= 0.999999 ? dLater : 1 + xTask.RunAt));
            Assert.Equal(dtExpected, m_F.Engine.NextScheduleAt("Mixer.apwn"), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void FailedScheduledRunQueuesARunnableRetry()
        {
            // Data validation is required and the critical variable's tag (FI101, 10) is over its
            // limit, so the run fails its gross error check.
            Exec("UPDATE Tags SET UpperLimit = 5 WHERE TID = 101", null);
            Exec("UPDATE Variables SET Critical = 1 WHERE VarID = 1", null);
            Exec("UPDATE Models SET DataValidationRequired = 1 WHERE MID = 1", null);
            int iStat;
            try
            {
                // The reload lets the engine see the changed limit, criticality and validation
                // flag before the model runs.
                EngineDLLAppContent.ReloadRTCfg(out iStat);
                double dTimeOfDay;
                // A single fixed time at the due moment, with a five-minute retry delay.
                AOLTask xTask = FindMixerDue("UseFixTime = 1, NFixTime = 1, FixTime1 = @t, RetryAfter = 5", out dTimeOfDay);
                Assert.Equal(AOLLocalization.Properties.Resources.GrossErrorDetectionFailed, RunAsScheduler(xTask));
                // The model's only slot has run, so its next run is tomorrow's.
                Assert.Equal(DateTime.FromOADate(EngineDLLAppContent.m_TodayInBook + 1 + xTask.RunAt), m_F.Engine.NextScheduleAt("Mixer.apwn"), TimeSpan.FromSeconds(1));

                // Cycle B queues a removable copy RetryAfter minutes on.
                AOLTask xRetry = new AOLTask();
                EngineDLLAppContent.CopyAPOTask(xTask, ref xRetry);
                // One minute as a day fraction, times RetryAfter; a value of 5 places the retry
                // about 0.00347 of a day after the failure time.
                xRetry.RunAt = dTimeOfDay + 6.94444446708076E-04 * xTask.RetryAfter;
                xRetry.Removable = 1;
                EngineDLLAppContent.AddToScheduleList(ref xRetry);

                int n1, n;
                // The original slot is already stamped as run today, so the search from now is
                // expected to land on the queued retry itself, which Assert.Same checks by
                // reference.
                EngineDLLAppContent.FindTheNextTaskToRun(dTimeOfDay, out n1, out n);
                Assert.Equal(-1, n);
                Assert.Same(xRetry, EngineDLLAppContent.m_ScheduleList[n1]);
                Assert.Equal("Mixer.apwn", xRetry.ModelName);
            }
            finally
            {
                // Restores the sample values and reloads, so the engine's cached configuration
                // drops the failing settings.
                Exec("UPDATE Tags SET UpperLimit = 1000 WHERE TID = 101", null);
                Exec("UPDATE Variables SET Critical = 0 WHERE VarID = 1", null);
                Exec("UPDATE Models SET DataValidationRequired = 0 WHERE MID = 1", null);
                EngineDLLAppContent.ReloadRTCfg(out iStat);
            }
        }

        [Fact]
        public void ProjectWideSequencePicksModelsInRunOrder()
        {
            Exec("UPDATE Setup SET UseProjectWideSchedule = 1", null);
            // 3 - MID gives MID 1 order 2 and MID 2 order 1, reversing the first two models.
            Exec("UPDATE Models SET RunOrder = 3 - MID WHERE MID < 3", null);
            int iStat;
            try
            {
                // The reload makes the setup flag and the new run orders take effect.
                EngineDLLAppContent.ReloadRTCfg(out iStat);
                string sFirst, sSecond;
                // Each call yields the next model in run order.
                EngineDLLAppContent.GetNextModelToRun(out sFirst);
                EngineDLLAppContent.GetNextModelToRun(out sSecond);
                Assert.Equal("Reactor.aum", sFirst);
                Assert.Equal("Mixer.apwn", sSecond);
            }
            finally
            {
                Exec("UPDATE Setup SET UseProjectWideSchedule = 0", null);
                Exec("UPDATE Models SET RunOrder = 0", null);
                EngineDLLAppContent.ReloadRTCfg(out iStat);
            }
        }

        [Fact]
        public void NextScheduleAtGivesNoDateForAModelWithNoSchedule()
        {
            // Model 2 loses its interval flag and model 3 its interval length; Dispose puts both
            // rows back.
            Exec("UPDATE Models SET UseFixInterval = 0 WHERE MID = 2", null);
            Exec("UPDATE Models SET ExecutionInterval = 0 WHERE MID = 3", null);
            Assert.Equal("", EngineDLLAppContent.GenScheduleList());
            // A model with no slot in the list gives default(DateTime) rather than a time.
            Assert.Equal(default(DateTime), m_F.Engine.NextScheduleAt("Reactor.aum"));
            Assert.Equal(default(DateTime), m_F.Engine.NextScheduleAt("Optimizer.acmf"));
        }

        [Fact]
        public void CheckModelRunTerminatesARunPastItsEndTime()
        {
            string sMisc = "";
            // Mixer is marked as running with an end time a minute ahead, which CheckModelRun
            // leaves alone.
            EngineDLLAppContent.m_RunningModelName = "Mixer.apwn";
            EngineDLLAppContent.m_ModelRunEndTime = DateTime.Now.AddMinutes(1).ToOADate();
            Assert.Equal("", m_F.Engine.CheckModelRun(ref sMisc));

            // Moving the end time a minute into the past makes the check report a timeout and
            // clear the running model name.
            EngineDLLAppContent.m_ModelRunEndTime = DateTime.Now.AddMinutes(-1).ToOADate();
            Assert.StartsWith(AOLLocalization.Properties.Resources.TerminatedDueToTimeOut, m_F.Engine.CheckModelRun(ref sMisc));
            Assert.Equal("", EngineDLLAppContent.m_RunningModelName);
        }
    }
}
