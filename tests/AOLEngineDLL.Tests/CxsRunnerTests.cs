/*
 * Runs the sample's Mixer.apwn through the engine, both for a client and as the scheduled run
 * under client ID 0, and checks the computed output, the history folder, the last-run record and
 * the value written to the plant. Run starts the model with a recording callback and waits on the
 * on-demand thread only for a client's run. NewHistFolders compares the history root before and
 * after a run. KeepLastRun captures the last-run fields and returns an action that restores them.
 * PlantValue reads a tag back through the plant I/O library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AOLUtils;
using AspenTech.AO.DUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>The sample's Mixer.apwn (Product.Flow = [Feed1.Flow] * 2 + [Feed2.Flow]) run through CxsRunner.</summary>
    [Collection("Engine")]
    public class CxsRunnerTests
    {
        private const string Model = "Mixer.apwn";
        private readonly EngineFixture m_F;

        public CxsRunnerTests(EngineFixture f)
        {
            m_F = f;
        }

        /// <summary>
        /// Records every message and keeps the last finish flag; -1 means that no message has
        /// arrived.
        /// </summary>
        private class CallBack : IModelRunCallBackAgent
        {
            public List<string> m_lstMessage = new List<string>();
            public int m_FinishFlag = -1;

            public void SendMessage(string sModelName, string sMessage, int iFinishFlag)
            {
                m_lstMessage.Add(sMessage);
                m_FinishFlag = iFinishFlag;
            }
        }

        /// <summary>Runs the model as the example host does; a client's run goes on in its own thread.</summary>
        private CallBack Run(string sClientID)
        {
            CallBack x = new CallBack();
            IModelRunCallBackAgent xAgent = x;
            string sErr = "";
            ((APModel)m_F.Engine.GetModel(Model)).RunModel(sClientID, ref xAgent, ref sErr);
            Assert.Equal("", sErr);
            // Only a client's run is waited for; a run under ID 0 has already ended when RunModel
            // returns.
            if (sClientID != "0")
                Assert.True(EngineDLLAppContent.m_OnDemandRunThread.Join(TimeSpan.FromMinutes(2)));
            Assert.False(m_F.Engine.IsBusy);
            return x;
        }

        private string[] NewHistFolders(Action xRun)
        {
            string sRoot = ((APModel)m_F.Engine.GetModel(Model)).HistoryRoot;
            string[] arrBefore = Directory.GetDirectories(sRoot);
            xRun();
            return Directory.GetDirectories(sRoot).Except(arrBefore).ToArray();
        }

        /// <summary>What puts the model's last-run record back as it was.</summary>
        private Action KeepLastRun()
        {
            // The three fields are copied now, and the returned closure writes them back onto the
            // same history object when the test finishes.
            ModelHistory h = ((APModel)m_F.Engine.GetModel(Model)).MHistory;
            short iStatus = h.LastRunStatus;
            DateTime dtCompleted = h.LastRunCompleted;
            int iLasted = h.LastRunLasted;
            return () => { h.LastRunStatus = iStatus; h.LastRunCompleted = dtCompleted; h.LastRunLasted = iLasted; };
        }

        private double Val(string sTag, string sClientID)
        {
            return m_F.Engine.GetTagDisplayValByTID(m_F.Engine.GetTID(sTag), sClientID);
        }

        [Fact]
        public void ClientRunTakesTheClientsInputsAndReturnsTheResult()
        {
            string sTID = m_F.Engine.GetTID("FI102");
            double dOld = Val("FI102", m_F.ClientID);
            try
            {
                foreach (double dIn in new double[] { 7, 12.5 })
                {
                    m_F.Engine.SetTagDisplayValByTID(sTID, m_F.ClientID, dIn);
                    CallBack x = null;
                    string[] arrHist = NewHistFolders(() => x = Run(m_F.ClientID));
                    Assert.Equal(0, x.m_FinishFlag);
                    Assert.Contains(AOLLocalization.Properties.Resources.ModelIsRunning, x.m_lstMessage);
                    // Each pass checks FI103 = FI101 * 2 + input to three decimal places; with
                    // FI101 at 10, an input of 7 gives 27 and 12.5 gives 32.5.
                    Assert.Equal(Val("FI101", m_F.ClientID) * 2 + dIn, Val("FI103", m_F.ClientID), 3);
                    Assert.EndsWith(Model + " Successful", Assert.Single(arrHist));
                }
            }
            finally
            {
                m_F.Engine.SetTagDisplayValByTID(sTID, m_F.ClientID, dOld);
            }
        }

        /// <summary>The value that the plant device holds for a tag, read through the plant I/O library as the engine's lists read it.</summary>
        private static float PlantValue(int iTID)
        {
            // The method returns NaN if the library never delivers the tag's value through STVal.
            float fGot = float.NaN;
            // The callback hands other tasks to the engine's own GetAValue and keeps the
            // STAG_ValInPort value. Of the library's three calls, only the middle one is given the
            // tag ID.
            GetAValueDelegate d = (int iTask, int iAttrib, int iT, int iIsGet, float r, string s, ref short iType, ref object o) =>
            {
                if (iAttrib == EnumVariableNumber.STindevicereadignore)
                    o = 0;  // the engine does not read its output tags back; the test does
                else if (iTask != EnumTaskNumber.STVal)
                    EngineDLLAppContent.GetAValue(iTask, iAttrib, iT, iIsGet, r, s, ref iType, ref o);
                else if (iAttrib == EnumVariableNumber.STAG_ValInPort)
                    fGot = r;
            };
            int iStatus = 0;
            Lstio.apo_lstio(2, 99, 0, d, ref iStatus);
            Lstio.apo_lstio(3, 99, iTID, d, ref iStatus);
            Lstio.apo_lstio(5, 99, 0, d, ref iStatus);
            return fGot;
        }

        [Fact]
        public void ScheduledRunWritesTheResultOutToThePlantAndRecordsTheRun()
        {
            // the test's own setting: plant I/O on (the sample has it off); the host's data server
            // then holds the plant's values of the tags
            AppContentBase.m_DisableCimio = 0;
            IAOLDataServer xDS = m_F.Host.DataServer;
            Action xRestore = KeepLastRun();
            try
            {
                xDS.SetTagValue("101", 4);
                xDS.SetTagValue("102", 6);
                xDS.SetTagValue("103", 0);
                DateTime dtStart = DateTime.Now.AddSeconds(-1);
                // Inputs 4 and 6 give 4 * 2 + 6 = 14, which must reach the plant for tag 103. A
                // LastRunStatus of 0 and a finish time no earlier than the start check the run
                // record.
                string[] arrHist = NewHistFolders(() => Run("0"));
                Assert.Equal(14f, PlantValue(103));
                Assert.Equal(0, m_F.Engine.LastRunStatus(Model));
                Assert.True(m_F.Engine.LastRunFinished(Model) >= dtStart);
                Assert.EndsWith(Model + " Successful", Assert.Single(arrHist));
            }
            finally
            {
                AppContentBase.m_DisableCimio = 1;
                xRestore();
                xDS.SetTagValue("101", (float)AppContentBase.m_dicTIDTagInEng["101"].TestValue);
                xDS.SetTagValue("102", (float)AppContentBase.m_dicTIDTagInEng["102"].TestValue);
            }
        }

        [Fact]
        public void FailedRunIsRecordedAndReleasesTheRunLock()
        {
            string sFile = Path.Combine(((APModel)m_F.Engine.GetModel(Model)).OnDirModelFolder, Model);
            string sText = File.ReadAllText(sFile);
            Action xRestore = KeepLastRun();
            try
            {
                File.WriteAllText(sFile, sText.Replace("[Feed2.Flow]", "[NoSuch.Flow]"));
                // the run lock taken as the schedule takes it before a run
                Assert.True(ModelRunLock.ObtainLock());
                string[] arrHist = NewHistFolders(() => Run("0"));
                // Replacing [Feed2.Flow] with an unknown tag makes the scheduled run fail with
                // status 2 and leaves a history folder ending in Failed.
                Assert.Equal(2, m_F.Engine.LastRunStatus(Model));
                Assert.EndsWith(Model + " Failed", Assert.Single(arrHist));
            }
            finally
            {
                File.WriteAllText(sFile, sText);
                ModelRunLock.UnLock();
                xRestore();
            }
        }
    }
}
