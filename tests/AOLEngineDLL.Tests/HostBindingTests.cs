/*
 * Tests the shared engine of the "Engine" collection: how it is bound to the host, the flags its
 * run type sets, its hand-off to the service over remoting, the refused licence, unload and
 * reload, the ending of processes listed in a PID file, and reading the setup table from a freshly
 * built database. Every test works on the one engine and its static settings. Most tests that
 * change a value put it back, in a finally block or at their end, so a later test still sees what
 * the fixture built.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using AOLServiceDLL;
using AOLUtils;
using Xunit;

namespace AOLEngineDLL.Tests
{
    /// <summary>The engine bound to the host, the service, the licence, stop and unload; a configuration table read from a database made from the schema.</summary>
    [Collection("Engine")]
    public class HostBindingTests
    {
        /// <summary>
        /// The fixture instance xUnit injects into each class of the collection; tests that re-add
        /// the client write the new ClientID back here so later tests use it.
        /// </summary>
        private readonly EngineFixture m_F;

        public HostBindingTests(EngineFixture f)
        {
            m_F = f;
        }

        [Fact]
        public void EngineIsBoundAsTheHostBindsIt()
        {
            TheEngine e = m_F.Engine;
            // The engine's top work folder is expected at Sample/Eng under the system work folder,
            // the layout the host's setup produced.
            Assert.Equal(Path.Combine(AppContentBase.AOLSysWorkDir, "Sample", "Eng"), EngineDLLAppContent.AOLSysWorkDirTop);
            Assert.Same(m_F.Host.DataServer, e.DataServer);
            // The engine runs inside the test process, so its process info is this process's id as
            // text.
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), e.GetProcInfo);
            Assert.False(e.IsBusy);
            // The single client is the interactive console client the fixture added.
            Assert.Equal(1, e.NumberOfClient);

            // the host name changes only with the project password
            string sHost = EngineDLLAppContent.m_ThisPCName;
            e.ProjectPassword = "pw";
            e.SetHostName("", "elsewhere");
            Assert.Equal(sHost, EngineDLLAppContent.m_ThisPCName);
            e.SetHostName("pw", "elsewhere");
            Assert.Equal("elsewhere", EngineDLLAppContent.m_ThisPCName);
            // The original name is restored while the password is still "pw", because a change
            // made without the password would be ignored; only then is the password cleared.
            e.SetHostName("pw", sHost);
            e.ProjectPassword = "";
        }

        [Fact]
        public void RunTypeSetsOnlineOrStudyAccess()
        {
            TheEngine e = m_F.Engine;
            // RunType 2 forces m_DisableCimio to 1, so the old value is kept for the finally
            // block.
            short iCimio = AppContentBase.m_DisableCimio;
            try
            {
                e.RunType = 2;
                Assert.Equal(new short[] { 2, 2, 2, 1 }, new short[] { EngineDLLAppContent.m_HistAccess, EngineDLLAppContent.m_XFileAccess, AppContentBase.m_CVTBAccess, AppContentBase.m_DisableCimio });
                e.RunType = 1;
                Assert.Equal(new short[] { 1, 1, 1 }, new short[] { EngineDLLAppContent.m_HistAccess, EngineDLLAppContent.m_XFileAccess, AppContentBase.m_CVTBAccess });
                // SaveAfterRun is passed straight through to the scheduler's save flag.
                e.SaveAfterRun = 1;
                Assert.Equal(1, EngineDLLAppContent.m_SchedulerSaveFlag);
            }
            finally
            {
                e.RunType = 1;
                e.SaveAfterRun = 0;
                AppContentBase.m_DisableCimio = iCimio;
            }
        }

        [Fact]
        public void SendEngObjToSvcHandsTheEngineToTheServiceAndTakesItsCulture()
        {
            // The service object is built while the UI culture is fr-FR and keeps that culture;
            // the thread's culture is reset right after so only the service carries it.
            CultureInfo xOld = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            TheAOLDCOM xDCOM = new TheAOLDCOM();
            Thread.CurrentThread.CurrentUICulture = xOld;
            // The host's service object is unpublished and the new one is published under the same
            // "AOLService" URI, so the engine's call on the host port reaches the new object.
            RemotingServices.Disconnect(m_F.Host.DCOM);
            RemotingServices.Marshal(xDCOM, "AOLService");
            object o = m_F.Engine;
            try
            {
                // An empty string means the hand-off succeeded; the engine is then found under the
                // name "Other", and it has taken the service's culture for both L10nUtils and the
                // current thread.
                Assert.Equal("", m_F.Engine.SendEngObjToSvc(m_F.Host.Port, "Other", ref o));
                Assert.Same(m_F.Engine, xDCOM.GetEngObj("Other"));
                Assert.Equal("fr-FR", L10nUtils.ServerUICulture.Name);
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                // Puts the host's own service object back and registers the engine with it again
                // under the project name, as the fixture did.
                RemotingServices.Disconnect(xDCOM);
                RemotingServices.Marshal(m_F.Host.DCOM, "AOLService");
                m_F.Engine.SendEngObjToSvc(m_F.Host.Port, global::Host.Program.ProjectName, ref o);
            }
        }

        [Fact]
        public void LicenceIsRefusedSoTheEngineStartsNoCycle()
        {
            TheEngine e = m_F.Engine;
            // The sample has no licence, so loading leaves the engine unloaded, and StartEngine
            // and StopEngine return "" without a cycle ever running.
            Assert.False(e.HasLic);
            Assert.Contains(ServiceContent.LicRefusedMessage, e.LicErrMsg);
            Assert.False(e.EngineLoaded);
            Assert.Equal("", e.StartEngine());
            Assert.False(e.EngineRunning);
            Assert.Equal("", e.StopEngine());
            Assert.False(e.EngineRunning);
        }

        [Fact]
        public void UnLoadEngineEndsModelsClientsDatabasesAndExeAgent()
        {
            TheEngine e = m_F.Engine;
            // Processes added to the exe agent are ended by UnLoadEngine; the "sleep" child proves
            // it by having exited when the call returns.
            AOLExeAgent xAgent = new AOLExeAgent();
            e.ExeAgent = xAgent;
            using (Process p = Process.Start("sleep", "60"))
            {
                xAgent.AddExe(p.Id);
                Assert.Equal("", e.UnLoadEngine());
                Assert.True(p.HasExited);
            }
            // After unloading, the models, the schedule list and the clients are gone, the config
            // connection is null and the run-info connection is closed.
            Assert.Null(e.GetModel("Mixer.apwn"));
            Assert.Null(EngineDLLAppContent.m_ScheduleList);
            Assert.Equal(0, e.NumberOfClient);
            object cn = EngineDLLAppContent.cnEngRTCfgDBSQL;
            Assert.Null(cn);
            Assert.Equal(ConnectionState.Closed, RunInfoDBUtils.m_cnRunInfoDBSQL.State);

            // loaded again as the fixture left it
            Assert.Equal("", e.LoadEngine());
            IAOLClientForEngine xClient = new global::Host.ConsoleClient("Tester");
            e.AddClient(ref xClient);
            m_F.ClientID = xClient.ClientID;
            Assert.NotNull(e.GetModel("Mixer.apwn"));
        }

        [Fact]
        public void APIDFileKeepsOnlyTheProcessesThatDidNotEnd()
        {
            // the engine's own process is never ended, so its PID stays in the file
            string sFile = Path.Combine(AppContentBase.AOLSysWorkDir, "Test.pid");
            string sOwnPID = Process.GetCurrentProcess().Id.ToString();
            List<string> lstMessage = new List<string>();
            using (Process p = Process.Start("sleep", "60"))
            {
                // One PID per line: the child first, then this process.
                File.WriteAllText(sFile, p.Id.ToString() + "\r\n" + sOwnPID);
                // The call ends the listed processes it can and rewrites the file with the PIDs
                // that still run, so only this process's PID is left.
                Assert.Equal("", EngineDLLAppContent.DeleteProcessInPIDFile(sFile, ref lstMessage));
                Assert.True(p.HasExited);
            }
            Assert.Equal(sOwnPID, File.ReadAllText(sFile).Trim());
        }

        [Fact]
        public void LoadSetupReadsANewDatabaseMadeFromTheSchema()
        {
            string sMdf = Path.Combine(AppContentBase.ProjectTopDir, "New", "EngRTConfig.mdf");
            Directory.CreateDirectory(Path.GetDirectoryName(sMdf));
            // A new database is attached from files under ProjectTopDir/New; the schema script
            // then creates its tables.
            Assert.Equal("", SQLDBUtils.AttachDB("New_EngRTConfig", sMdf, Path.ChangeExtension(sMdf, ".ldf")));
            int ostat;
            try
            {
                using (SqlConnection cn = new SqlConnection(SQLDBUtils.GetConnectionString(sMdf)))
                using (SqlCommand cmd = new SqlCommand(File.ReadAllText(Path.Combine(global::Host.Program.FindRepoRoot(), "src", "Schema", "EngRTConfig.sql"))
                    + "\nINSERT INTO Setup (AmbientPressure, DisableCimio) VALUES (@P, 1)", cn))
                {
                    cn.Open();
                    cmd.Parameters.AddWithValue("@P", 2.0);
                    cmd.ExecuteNonQuery();
                    Assert.Equal("", EngineDLLAppContent.LoadSetup(cn, out ostat));
                    // LoadSetup converts the pressure from psi to pascals: 2 × 6894.7573 =
                    // 13789.5146.
                    Assert.Equal(2 * 6894.7573, AppContentBase.m_AmbientPressure, 6);
                }
            }
            finally
            {
                // Loads the setup again from the engine's own config database so the static
                // settings go back to the sample's values.
                EngineDLLAppContent.LoadSetup(EngineDLLAppContent.GetEngRTCfgDBCn(), out ostat);
            }
        }
    }
}
