/*
 * Runs the Optimizer.acmf and Mixer.apwn models of the shared engine step by step: one scheduled
 * RTO cycle, the substitution of a bad input tag by its override tag or by its last good value,
 * the wait on another plant that shares the run lock, the monthly statistics counters, and the
 * refusal of an on-demand run. The tests read and set tag fields straight in
 * AppContentBase.m_dicTIDTagInEng, looked up by tag ID strings. Where a test changes such fields
 * or the lock flags, its finally block puts them back so later tests see the sample's values.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using AOLUtils;
using APSERVERDLLLib;
using Simulators;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>
    /// Optimizer.acmf (custom-modeler document in RTO mode) through RTORunner: estimation of Eff
    /// from FI301/FI302, optimisation of Feed.Flow up to its upper bound (80), the set point
    /// FC301_SP ramped toward the optimum, the cycle's history entry.
    /// </summary>
    [Collection("Engine")]
    public class RTORunnerTests
    {
        private readonly EngineFixture m_F;

        public RTORunnerTests(EngineFixture f)
        {
            m_F = f;
        }

        /// <summary>
        /// Returns the current value of the value object keyed "0" of the tag with this ID; an
        /// unknown ID throws KeyNotFoundException.
        /// </summary>
        private static double Val(string sTID)
        {
            return AppContentBase.m_dicTIDTagInEng[sTID].ValueObjects["0"].Value;
        }

        [Fact]
        public void OneScheduledCycleWritesOptimumRampsSetPointAndKeepsHistory()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            IModelRunCallBackAgent xAgent = null;
            string sErr = "", sHist;
            try
            {
                // client "0" is the schedule, as cycle B runs it; a client is registered (the fixture's)
                ((APModel)xModel).RunModel("0", ref xAgent, ref sErr);
                Assert.Equal("", sErr);
                Assert.Equal(0, m_F.Engine.LastRunStatus("Optimizer.acmf"));
                // The yield is FI302 over FI301: 44 / 50 = 0.88.
                Assert.Equal(44.0 / 50.0, Val("305"), 4);                   // EFF301: estimated yield
                Assert.Equal(80.0, Val("304"), 4);                          // FC301_OPT: optimum
                // With Feed.Flow at its bound: 80 × 0.88 × 2 − 80 = 60.8.
                Assert.Equal(80.0 * 0.88 * 2 - 80.0, Val("306"), 3);        // PROFIT301 at the optimum
                // The set point moves only part way in one cycle, so it must lie above its old 50
                // and at most the optimum of 80.
                Assert.InRange(Val("303"), 50.0 + 1e-3, 80.0 + 1e-3);       // FC301_SP moved from 50 toward 80
                Assert.Equal("", m_F.Engine.GetHList(out sHist));
                Assert.Contains("Optimizer.acmf", sHist);
            }
            finally
            {
                // the sample's values of the set point and the optimum
                m_F.Host.DataServer.SetTagValue("303", 50f);
                // Both the data server's copy and the engine's copy are reset, since the next
                // cycle reads the engine's.
                m_F.Host.DataServer.SetTagValue("304", 50f);
                AppContentBase.m_dicTIDTagInEng["303"].Value = 50f;
                AppContentBase.m_dicTIDTagInEng["304"].Value = 50f;
            }
        }

        [Fact]
        public void ABadInputTagTakesItsGoodOverrideTagsValue()
        {
            // FI301 (Feed.Flow's source) reads bad (quality 1) with its override on and FI302 as override tag
            TagInEng xTag = AppContentBase.m_dicTIDTagInEng["301"];
            AOLVar xVar = ClientAppContent.m_dicVIDVar["6"];
            short iIfNotGood = xTag.IfNotGood, iValQual = xTag.ValQual;
            int iOverrideTag = xTag.OverrideTag;
            int iTID, ostat;
            short iQual;
            float fVal;
            try
            {
                xTag.IfNotGood = (short)IfTagNotGoodEnum.UseOverride;
                xTag.OverrideTag = 302;
                xTag.ValQual = 1;
                // Returns the tag actually used, its quality and its value; with FI301 bad and its
                // override on, the values come from tag 302.
                Assert.Equal("", EngineDLLAppContent.GetSourceTagValue(xVar, 301, false, false, out iTID, out iQual, out fVal, out ostat));
                Assert.Equal(0, ostat);
                Assert.Equal(302, iTID);
                // 44 is FI302's sample value, the same figure used as the numerator of the yield
                // above.
                Assert.Equal(44f, fVal);
                // The variable records that case 1 took its input from the override tag.
                Assert.True(xVar.Case1Map_OverrideTagUsed);
            }
            finally
            {
                xTag.IfNotGood = iIfNotGood;
                xTag.OverrideTag = iOverrideTag;
                xTag.ValQual = iValQual;
            }
        }

        [Fact]
        public void ABadParameterInputTakesItsLastGoodValue()
        {
            // FI101 feeds the EO parameter Feed1.Flow of Mixer.apwn before case 1; its reading is bad, its last good one 33
            APModel xModel = (APModel)m_F.Engine.GetModel("Mixer.apwn");
            TagInEng xTag = AppContentBase.m_dicTIDTagInEng["101"];
            ModelData xData;
            int ostat;
            short iValQual = xTag.ValQual;
            // The model data is loaded from the model file so the test can read back what the
            // engine writes into it.
            Assert.Equal("", ModelData.Load(Path.Combine(xModel.OnDirModelFolder, "Mixer.apwn"), out xData));
            try
            {
                // The engine is made to write into the in-memory simulator over this data.
                xModel.APServer = new APServerRte(xData, xModel.OnDirModelFolder);
                xTag.ParameterName = "Feed1.Flow";
                xTag.ParamUnits = "KG/HR";
                xTag.InputBeforeCase1 = true;
                xTag.OnBadInput = 2;
                xTag.LastVal = 33f;
                xTag.LastAvailable = true;
                xTag.ValQual = 1;
                // Maps the input tags into the model's parameters; with OnBadInput 2 the bad
                // reading is replaced by LastVal.
                EngineDLLAppContent.ExIOMapP(xModel, 1, 3, out ostat);
                Assert.Equal(0, ostat);
                // Feed1.Flow holds the last good value 33.
                Assert.Equal(33.0, xData.GetDouble("Feed1.Flow", 0), 4);
            }
            finally
            {
                xModel.APServer = null;
                xTag.ParameterName = "";
                xTag.ValQual = iValQual;
            }
        }

        [Fact]
        public void AModelThatSharesTheRunLockWaitsForTheOtherPlantsRunAndThenTakesTheLock()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            // The settings database keeps one AOLProjects row per plant; a row for "OtherPlant"
            // with EORunActive 1 stands for another plant whose run holds the lock.
            string sMdf = Path.Combine(AppContentBase.AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
            bool bOtherSeesThisRun;
            int ostat;
            using (SqlConnection cn = new SqlConnection(SQLDBUtils.GetConnectionString(sMdf)))
            using (SqlCommand cmd = new SqlCommand("INSERT INTO AOLProjects (Name, EORunActive) VALUES (@Name, 1)", cn))
            {
                cn.Open();
                cmd.Parameters.AddWithValue("@Name", "OtherPlant");
                cmd.ExecuteNonQuery();
            }
            // the plant is steady (RMP_SSD is 1) and neither read nor write is suppressed (RMP_FORCESS is 0)
            EngineDLLAppContent.m_dicPWSigNameTID["SigSSDetect"] = 904;
            EngineDLLAppContent.m_dicPWSigNameTID["SigReadSup"] = 905;
            EngineDLLAppContent.m_dicPWSigNameTID["SigWriteSup"] = 905;
            xModel.WaitOtherPlant = 1;
            try
            {
                // the other plant's run ends a second after this one starts waiting
                Thread xOther = new Thread(() => { Thread.Sleep(1000); EngineDLLAppContent.SetEORunActiveOnPC("OtherPlant", 0); });
                xOther.Start();
                // WaitSS returns with status 0 once the other plant is no longer active.
                EngineDLLAppContent.WaitSS(xModel, "0", "Optimizer.acmf", out ostat);
                xOther.Join();
                Assert.Equal(0, ostat);
                Assert.Equal("", EngineDLLAppContent.GetEORunActiveOnPC("OtherPlant", out bOtherSeesThisRun));
                // After the wait, the lock this run took shows as active through the query made
                // with the other plant's name.
                Assert.True(bOtherSeesThisRun);
            }
            finally
            {
                xModel.WaitOtherPlant = 0;
                EngineDLLAppContent.m_dicPWSigNameTID.Remove("SigSSDetect");
                EngineDLLAppContent.m_dicPWSigNameTID.Remove("SigReadSup");
                EngineDLLAppContent.m_dicPWSigNameTID.Remove("SigWriteSup");
                // Clears this project's own flag so the run lock is free for later tests.
                EngineDLLAppContent.SetEORunActiveOnPC(AppContentBase.ProjectName, 0);
            }
        }

        [Fact]
        public void RefreshingBothStatisticsKeepsSolutionsWrittenApartFromSolutionsImplemented()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            float[] fBefore = new float[7], fAfter = new float[7], fBump = new float[4];
            int ostat;
            // The first read of all seven counters is the baseline; the read below the bump is
            // compared with it.
            EngineDLLAppContent.UpdateStatistics(StatisticsUpdateFlagEnum.all, xModel, ref fBefore, out ostat);
            // Bumps only the solutions-written counter, which takes a four-slot array.
            EngineDLLAppContent.UpdateStatistics(StatisticsUpdateFlagEnum.onlySolutionWritten, xModel, ref fBump, out ostat);
            EngineDLLAppContent.UpdateStatistics(StatisticsUpdateFlagEnum.all, xModel, ref fAfter, out ostat);
            Assert.Equal(0, ostat);
            Assert.Equal(fBefore[2] + 1, fAfter[2]);    // solutions written this month
            Assert.Equal(fBefore[5], fAfter[5]);        // solutions implemented this month
        }

        [Fact]
        public void OnDemandRunOfRTOModelIsRefusedAndReleasesTheRunLock()
        {
            IEngModel xModel = m_F.Engine.GetModel("Optimizer.acmf");
            IModelRunCallBackAgent xAgent = null;
            string sErr = "";
            ((APModel)xModel).RunModel(m_F.ClientID, ref xAgent, ref sErr);
            Assert.Equal(AOLLocalization.Properties.Resources.OnDemandModelRunIsNotAllowedWhenTheProjectRunsInRTOMode, sErr);
            // The refused run leaves the engine not busy, which shows that the run lock was
            // released.
            Assert.False(m_F.Engine.IsBusy);
        }
    }
}
