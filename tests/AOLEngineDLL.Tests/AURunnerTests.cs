/*
 * Runs the sample's Reactor.aum model on demand for the fixture's client and checks the finish
 * flag, tag values and history folder that each run leaves. Run names the model file in the
 * engine's save-to-history list, starts the run, waits on the on-demand thread, puts the list back
 * and picks out the one new history folder. Tag reads a display value by tag name. A test that
 * changes the model file puts the original text back afterwards, because the engine is shared by
 * all tests.
 */
using System.IO;
using System.Linq;
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>The modeler document Reactor.aum run on demand through AURunner.</summary>
    [Collection("Engine")]
    public class AURunnerTests
    {
        private readonly EngineFixture m_F;

        public AURunnerTests(EngineFixture f)
        {
            m_F = f;
        }

        /// <summary>
        /// Runs the model as the example host does, with the model file saved to history; returns
        /// the finish flag the callback was told and the run's new history folder.
        /// </summary>
        private int Run(out string sHist)
        {
            IEngModel xModel = m_F.Engine.GetModel("Reactor.aum");
            string[] arrBefore = Directory.GetDirectories(xModel.HistoryRoot);
            global::Host.RunCallBack xCallBack = new global::Host.RunCallBack();
            IModelRunCallBackAgent xAgent = xCallBack;
            string sErr = "";
            string sSaveFiles = EngineDLLAppContent.m_SaveFilesToHist;
            // Naming the model file here makes the run copy Reactor.aum into its history folder;
            // the earlier list is put back in finally even when an assert throws.
            EngineDLLAppContent.m_SaveFilesToHist = "REACTOR.AUM";
            try
            {
                ((APModel)xModel).RunModel(m_F.ClientID, ref xAgent, ref sErr);
                Assert.Equal("", sErr);
                // The client's run goes on in its own thread; the join waits up to 60 seconds and
                // fails the test if the thread has not ended by then.
                Assert.True(EngineDLLAppContent.m_OnDemandRunThread.Join(60000));
            }
            finally
            {
                EngineDLLAppContent.m_SaveFilesToHist = sSaveFiles;
            }
            Assert.False(m_F.Engine.IsBusy);
            Assert.Null(xModel.AMObj);
            // The set difference against the folders listed before the run, with Single, requires
            // exactly one new folder.
            sHist = Directory.GetDirectories(xModel.HistoryRoot).Except(arrBefore).Single();
            return xCallBack.m_FinishFlag;
        }

        private double Tag(string sName)
        {
            return m_F.Engine.GetTagDisplayValByTID(m_F.Engine.GetTID(sName), m_F.ClientID);
        }

        [Fact]
        public void SteadyStateRunTakesTheOutputFromTheInputs()
        {
            string sTI = m_F.Engine.GetTID("TI201");
            string sHist;
            m_F.Engine.SetTagDisplayValByTID(sTI, m_F.ClientID, 330);
            // Finish flag 0 marks a successful run; with Tin at 330 the test expects AI202 to be
            // 0.8, and after Tin is set to 320 it expects 0.7.
            Assert.Equal(0, Run(out sHist));
            Assert.Equal(0.8, Tag("AI202"), 9);
            Assert.EndsWith(" Successful", sHist);
            Assert.Contains("Reactor.Tin = 330", File.ReadAllText(Path.Combine(sHist, "Reactor.aum")));
            m_F.Engine.SetTagDisplayValByTID(sTI, m_F.ClientID, 320);
            Assert.Equal(0, Run(out sHist));
            Assert.Equal(0.7, Tag("AI202"), 9);
        }

        [Fact]
        public void SteadyStateFailureEndsAsAFailedRun()
        {
            string sFile = Path.Combine(m_F.Engine.GetModel("Reactor.aum").OnDirModelFolder, "Reactor.aum");
            string sGood = File.ReadAllText(sFile);
            double dBefore = Tag("AI202");
            try
            {
                // A formula naming Reactor.Nothing makes the steady-state run fail; the test
                // expects finish flag 2, AI202 left at its earlier value, and a Failed folder that
                // still holds the model file.
                File.WriteAllText(sFile, "Reactor.Tin = 300\nReactor.Conv = [Reactor.Nothing] / 100\n");
                string sHist;
                Assert.Equal(2, Run(out sHist));
                Assert.Equal(dBefore, Tag("AI202"));
                Assert.EndsWith(" Failed", sHist);
                Assert.True(File.Exists(Path.Combine(sHist, "Reactor.aum")));
            }
            finally
            {
                File.WriteAllText(sFile, sGood);
            }
        }
    }
}
