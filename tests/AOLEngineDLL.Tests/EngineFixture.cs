using System;
using System.IO;
using AOLEngineDLL;
using AOLUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AOLEngineDLL.Tests
{
    /// <summary>
    /// The engine as the example host joins it, on a fresh copy of the sample project: bound to the
    /// host's objects, registered with the service, loaded, and one interactive client added.
    /// The engine's state is static, so the tests share this one engine.
    /// </summary>
    public class EngineFixture : IDisposable
    {
        public Host.Program.HostSetup Host;
        public TheEngine Engine;
        public string ClientID;
        public string LoadResult;
        public string SendResult;

        public EngineFixture()
        {
            string sWorkDir = Path.Combine(Path.GetTempPath(), "AOLTests-" + Guid.NewGuid().ToString("N"));
            string sErr = global::Host.Program.Setup(sWorkDir, out Host);
            if (sErr != "")
                throw new Exception(sErr);
            Engine = Host.Engine;
            object oEngObj = Engine;
            SendResult = Engine.SendEngObjToSvc(Host.Port, global::Host.Program.ProjectName, ref oEngObj);
            LoadResult = Engine.LoadEngine();
            Host.DataServer.UpdateUGUIInteractiveFlag("Tester", true);
            IAOLClientForEngine xClient = new global::Host.ConsoleClient("Tester");
            Engine.AddClient(ref xClient);
            ClientID = xClient.ClientID;
        }

        public void Dispose()
        {
            Engine.UnLoadEngine();
            global::Host.Program.StopSqlServer();
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
