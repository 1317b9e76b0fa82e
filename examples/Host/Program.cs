// The example host: the shortest program that does the host service's part for the engine.
// It starts the SQL Server replacement when AOL_SQLSERVER is not set, puts a working copy of the
// sample project (examples/Project) into a work folder and builds its databases there from
// src/Schema plus the project's SQL rows, creates TheEngine as the service does, serves the
// service object on loopback, asks for the licence, loads the project, tries to start it (no
// cycle starts without the licence), registers a console client, runs the model named on the
// command line, stops and unloads.
//
//   mono Host.exe [model file name] [TAG=value ...] [--work folder]
//
// Errors the engine returns are printed as they come.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using AOLEngineDLL;
using AOLServiceDLL;
using AOLUtils;

namespace Host
{
    /// <summary>A client panel that prints what the engine sends it.</summary>
    public class ConsoleClient : MarshalByRefObject, IAOLClientForEngine
    {
        private string m_ClientName;

        public ConsoleClient(string sClientName)
        {
            m_ClientName = sClientName;
        }

        public string ClientID { get; set; } = "";

        public string ClientName
        {
            get { return m_ClientName; }
        }

        public bool Interactive { get; set; }

        public short SaveAfterRun
        {
            get { return 0; }
        }

        public void DataReady(out bool bDataSentAlready)
        {
            bDataSentAlready = false;
            Console.WriteLine("[client] data ready");
        }

        public void EngineError(string sMessage, int iCode)
        {
            Console.WriteLine("[client] engine error " + iCode + ": " + sMessage);
        }

        public void MessageToConsole(string sMessage)
        {
            Console.WriteLine("[client] " + sMessage);
        }

        public void StillAlife()
        {
        }

        public void LoadRTGUI()
        {
            Console.WriteLine("[client] load run-time GUI");
        }

        public void UnloadRTGUI()
        {
            Console.WriteLine("[client] unload run-time GUI");
        }
    }

    /// <summary>Prints the progress messages of a model run; remembers the finish flag.</summary>
    public class RunCallBack : MarshalByRefObject, IModelRunCallBackAgent
    {
        public int m_FinishFlag = -1;

        public void SendMessage(string sModelName, string sMessage, int iFinishFlag)
        {
            m_FinishFlag = iFinishFlag;
            Console.WriteLine("[run " + sModelName + "] " + sMessage + (iFinishFlag == -1 ? "" : " (finish flag " + iFinishFlag + ")"));
        }
    }

    public static class Program
    {
        public const string ProjectName = "Sample";

        private static Process m_SqlServer = null;

        public static int Main(string[] args)
        {
            string sModelName = "";
            string sWorkDir = Path.Combine(Path.GetTempPath(), "AOLSample");
            List<string> lstInput = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--work" && i + 1 < args.Length)
                    sWorkDir = Path.GetFullPath(args[++i]);
                else if (args[i].Contains("="))
                    lstInput.Add(args[i]);
                else
                    sModelName = args[i];
            }

            try
            {
                return Run(sModelName, lstInput, sWorkDir);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Host failed: " + ex);
                return 1;
            }
            finally
            {
                StopSqlServer();
            }
        }

        /// <summary>What the host sets up for the engine: the engine bound to the host's objects and the service served on loopback.</summary>
        public class HostSetup
        {
            public TheEngine Engine;
            public AOLDataServer DataServer;
            public TheAOLDCOM DCOM;
            public TcpChannel Channel;
            public int Port;
            public string TopDir;
        }

        private static int Run(string sModelName, List<string> lstInput, string sWorkDir)
        {
            HostSetup x;
            string sErr = Setup(sWorkDir, out x);
            if (sErr != "")
            {
                Console.WriteLine(sErr);
                return 1;
            }
            TheEngine xEngine = x.Engine;
            AOLDataServer xDataServer = x.DataServer;
            TheAOLDCOM xDCOM = x.DCOM;
            TcpChannel xChannel = x.Channel;
            int iPort = x.Port;
            Console.WriteLine("SQL Server replacement at " + Environment.GetEnvironmentVariable(SQLDBUtils.ServerSettingName));
            Console.WriteLine("Project " + ProjectName + " in " + x.TopDir);
            Console.WriteLine("Run type " + xEngine.RunType + ", save after run " + xEngine.SaveAfterRun + ", process " + xEngine.GetProcInfo + ", busy " + xEngine.IsBusy);

            object oEngObj = xEngine;
            Report("SendEngObjToSvc (port " + iPort + ")", xEngine.SendEngObjToSvc(iPort, ProjectName, ref oEngObj));
            Console.WriteLine("The service holds the engine: " + (xDCOM.GetEngObj(ProjectName) == xEngine) + ", UI culture \"" + Thread.CurrentThread.CurrentUICulture.Name + "\" as the service's \"" + xDCOM.ServerUICulture.Name + "\"");

            bool bHasLic = xEngine.HasLic;
            Console.WriteLine("HasLic: " + bHasLic + (bHasLic ? "" : ", " + xEngine.LicErrMsg));

            string sLoad = xEngine.LoadEngine();
            Report("LoadEngine", sLoad);
            Report("StartEngine", xEngine.StartEngine());
            Console.WriteLine("EngineLoaded: " + xEngine.EngineLoaded + ", EngineRunning: " + xEngine.EngineRunning);

            // a console client; interactive, so that it may set what-if inputs
            xDataServer.UpdateUGUIInteractiveFlag("Console", true);
            IAOLClientForEngine xClient = new ConsoleClient("Console");
            xEngine.AddClient(ref xClient);
            string sClientID = xClient.ClientID;
            Console.WriteLine("Client registered: ID " + sClientID + ", clients " + xEngine.NumberOfClient);

            string sModelNames;
            Report("GetModelNames", xEngine.GetModelNames(out sModelNames));
            Console.WriteLine("Models:");
            foreach (string s in sModelNames.Split(new string[] { AOLConstants.StringSemicolon }, StringSplitOptions.RemoveEmptyEntries))
                Console.WriteLine("  " + s);
            PrintTags(xEngine, sClientID, "Tags:");

            int iRet = sLoad == "" ? 0 : 1;
            if (sModelName != "")
            {
                foreach (string s in lstInput)
                {
                    string[] arr = s.Split('=');
                    string sTID = xEngine.GetTID(arr[0]);
                    if (sTID == "")
                    {
                        Console.WriteLine("No tag " + arr[0]);
                        continue;
                    }
                    xEngine.SetTagDisplayValByTID(sTID, sClientID, double.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture));
                    Console.WriteLine("Input " + arr[0] + " = " + arr[1]);
                }
                if (RunModel(xEngine, sModelName, sClientID) != "")
                    iRet = 1;
                PrintTags(xEngine, sClientID, "Tags after the run:");
            }

            xEngine.RemoveClient(sClientID);
            Report("StopEngine", xEngine.StopEngine());
            Report("UnLoadEngine", xEngine.UnLoadEngine());
            int nLoaded = 0;
            foreach (string s in sModelNames.Split(new string[] { AOLConstants.StringSemicolon }, StringSplitOptions.RemoveEmptyEntries))
                if (xEngine.GetModel(s) != null)
                    nLoaded++;
            Console.WriteLine("After unloading: clients " + xEngine.NumberOfClient + ", models loaded " + nLoaded);
            Console.WriteLine("Engine log: " + AppContentBase.m_fnEngine);

            RemotingServices.Disconnect(xDCOM);
            ChannelServices.UnregisterChannel(xChannel);
            return iRet;
        }

        /// <summary>
        /// Starts the SQL Server replacement, creates the engine and binds it as the service does,
        /// builds the working copy of the sample project and serves the service object on loopback.
        /// </summary>
        public static string Setup(string sWorkDir, out HostSetup x)
        {
            x = new HostSetup();
            string sRepo = FindRepoRoot();
            string sErr = StartSqlServer(sRepo);
            if (sErr != "")
                return "SQL Server replacement: " + sErr;

            // the machine's work folder of the engine (AOLSettings database, process lists)
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(AppContentBase.SysWorkDirSettingName)))
                Environment.SetEnvironmentVariable(AppContentBase.SysWorkDirSettingName, Path.Combine(sWorkDir, "SysWork"));

            // the engine, bound to the host as the service binds it
            TheEngine xEngine = new TheEngine();
            AOLDataServer xDataServer = new AOLDataServer();
            xEngine.ProjectName = ProjectName;
            xEngine.ProjectPath = Path.Combine(sWorkDir, "Projects", ProjectName);
            xEngine.RunType = 1;
            xEngine.DataServer = xDataServer;
            xEngine.ExeAgent = new AOLExeAgent();
            xEngine.SetHostName("", "127.0.0.1");

            // the working copy of the sample project and its databases
            string sTopDir = AppContentBase.ProjectTopDir;
            sErr = PrepareProject(Path.Combine(sRepo, "examples", "Project"), sTopDir, Path.Combine(sRepo, "src", "Schema"));
            if (sErr == "")
                sErr = PrepareSettingsDB(AppContentBase.AOLSysWorkDir);
            if (sErr != "")
                return "Preparing the project: " + sErr;

            // the service object on loopback
            Hashtable hProps = new Hashtable();
            hProps["name"] = "AOLHost";
            hProps["port"] = 0;
            hProps["bindTo"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider xServerSink = new BinaryServerFormatterSinkProvider();
            xServerSink.TypeFilterLevel = TypeFilterLevel.Full;
            TcpChannel xChannel = new TcpChannel(hProps, new BinaryClientFormatterSinkProvider(), xServerSink);
            ChannelServices.RegisterChannel(xChannel, false);
            TheAOLDCOM xDCOM = new TheAOLDCOM();
            xDCOM.SetProjectDir(ProjectName, sTopDir);
            RemotingServices.Marshal(xDCOM, "AOLService");

            x.Engine = xEngine;
            x.DataServer = xDataServer;
            x.DCOM = xDCOM;
            x.Channel = xChannel;
            x.Port = new Uri(((ChannelDataStore)xChannel.ChannelData).ChannelUris[0]).Port;
            x.TopDir = sTopDir;
            return "";
        }

        /// <summary>
        /// Runs a model as a client asks for it; a model in RTO mode runs as the engine's schedule
        /// runs it (client "0"), because the engine refuses on-demand runs of such models.
        /// </summary>
        private static string RunModel(TheEngine xEngine, string sModelName, string sClientID)
        {
            IEngModel xModel = xEngine.GetModel(sModelName);
            if (xModel == null)
            {
                Console.WriteLine("No model " + sModelName);
                return "No model " + sModelName;
            }
            string sRunClientID = xModel.RunModelInRTOMode ? "0" : sClientID;
            RunCallBack xCallBack = new RunCallBack();
            IModelRunCallBackAgent xAgent = xCallBack;
            string sErr = "";
            Console.WriteLine("Running " + sModelName + " for client " + sRunClientID + " ...");
            ((APModel)xModel).RunModel(sRunClientID, ref xAgent, ref sErr);

            // an on-demand run goes on in a thread of its own
            Thread xRun = EngineDLLAppContent.m_OnDemandRunThread;
            if (sErr == "" && sRunClientID != "0" && xRun != null && !xRun.Join(TimeSpan.FromMinutes(10)))
                sErr = "The run did not end within 10 minutes.";
            else if (sErr == "" && sRunClientID != "0" && xCallBack.m_FinishFlag != 0)
                sErr = "The run did not finish (finish flag " + xCallBack.m_FinishFlag + ").";
            Report("RunModel", sErr);
            Console.WriteLine("Last run status of " + sModelName + ": " + xEngine.LastRunStatus(sModelName) + ", engine busy: " + xEngine.IsBusy);
            return sErr;
        }

        /// <summary>
        /// Prints each tag with the value the engine holds for the client and the run-time value
        /// (with quality) that a client panel is shown, which comes through the data server.
        /// </summary>
        private static void PrintTags(TheEngine xEngine, string sClientID, string sTitle)
        {
            string[] arrTID = AppContentBase.m_lstTIDOfTagInEng.ToArray();
            double[] arrValue;
            string[] arrCharVal;
            short[] arrQual;
            bool[] arrIsSet;
            string sMisc;
            string sErr = xEngine.GetRunTimeInfo(sClientID, arrTID.Length, arrTID, out arrValue, out arrCharVal, out arrQual, out arrIsSet, out sMisc);
            Console.WriteLine(sTitle + "  (TID, name, engine value, run-time value and quality)");
            if (sErr != "")
                Console.WriteLine("GetRunTimeInfo: " + sErr);
            for (int i = 0; i < arrTID.Length; i++)
            {
                Console.WriteLine("  " + arrTID[i].PadLeft(4) + "  " + AppContentBase.m_dicTIDTagInEng[arrTID[i]].Name.PadRight(12)
                    + xEngine.GetTagDisplayValByTID(arrTID[i], sClientID).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10)
                    + (sErr == "" ? arrValue[i].ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10) + "  " + arrQual[i] : ""));
            }
        }

        private static void Report(string sWhat, string sErr)
        {
            Console.WriteLine(sWhat + ": " + (sErr == "" ? "OK" : "\r\n" + sErr));
        }

        /// <summary>The repository's top folder: the one above this program that holds stubs/ and examples/.</summary>
        public static string FindRepoRoot()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (sDir != null && !(Directory.Exists(Path.Combine(sDir, "stubs", "SqlServer")) && Directory.Exists(Path.Combine(sDir, "examples", "Project"))))
                sDir = Path.GetDirectoryName(sDir.TrimEnd(Path.DirectorySeparatorChar));
            if (sDir == null)
                throw new DirectoryNotFoundException("No repository folder above " + AppDomain.CurrentDomain.BaseDirectory);
            return sDir;
        }

        /// <summary>
        /// Starts the SQL Server replacement on a free loopback port when AOL_SQLSERVER is not set,
        /// and sets AOL_SQLSERVER to its address. Returns "" on success.
        /// </summary>
        public static string StartSqlServer(string sRepo)
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SQLDBUtils.ServerSettingName)))
                return "";
            string sProject = Path.Combine(sRepo, "stubs", "SqlServer", "SqlServer.csproj");
            string sDll = Path.Combine(sRepo, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            if (!File.Exists(sDll))
            {
                using (Process p = Process.Start(new ProcessStartInfo("dotnet", "build \"" + sProject + "\" -v q -nologo") { UseShellExecute = false }))
                {
                    p.WaitForExit();
                }
            }
            ProcessStartInfo xInfo = new ProcessStartInfo("dotnet", "\"" + sDll + "\" 0");
            xInfo.UseShellExecute = false;
            xInfo.RedirectStandardOutput = true;
            m_SqlServer = Process.Start(xInfo);
            string sLine = m_SqlServer.StandardOutput.ReadLine();
            if (sLine == null || !sLine.StartsWith("listening on "))
                return "did not start (" + sDll + " said: " + sLine + ")";
            Environment.SetEnvironmentVariable(SQLDBUtils.ServerSettingName, "127.0.0.1," + sLine.Substring("listening on ".Length).Trim());
            return "";
        }

        /// <summary>Ends the SQL Server replacement if this program started it.</summary>
        public static void StopSqlServer()
        {
            if (m_SqlServer != null)
            {
                try { m_SqlServer.Kill(); } catch { }
                m_SqlServer = null;
                Environment.SetEnvironmentVariable(SQLDBUtils.ServerSettingName, null);
            }
        }

        /// <summary>
        /// Copies the sample project to sTopDir (replacing an earlier copy) and builds a database
        /// for each of its SQL files: NAME.sql becomes NAME.mdf next to it, made from the schema
        /// src/Schema/NAME.sql (or, for "Model_VarList.sql", VarList.sql) and then the file's rows.
        /// Returns "" on success.
        /// </summary>
        public static string PrepareProject(string sSourceDir, string sTopDir, string sSchemaDir)
        {
            string sErr = "";
            try
            {
                // the engine's databases of an earlier copy are detached before their files go
                if (Directory.Exists(sTopDir))
                {
                    foreach (string sFile in Directory.GetFiles(sTopDir, "*.mdf", SearchOption.AllDirectories))
                        DetachDB(ProjectDBName(sFile));
                    Directory.Delete(sTopDir, true);
                }
                CopyFolder(sSourceDir, sTopDir);
                Directory.CreateDirectory(Path.Combine(sTopDir, "History"));

                foreach (string sSqlFile in Directory.GetFiles(sTopDir, "*.sql", SearchOption.AllDirectories))
                {
                    string sName = Path.GetFileNameWithoutExtension(sSqlFile);
                    string sSchema = Path.Combine(sSchemaDir, sName + ".sql");
                    if (!File.Exists(sSchema))
                        sSchema = Path.Combine(sSchemaDir, sName.Substring(sName.LastIndexOf('_') + 1) + ".sql");
                    string sMdf = Path.ChangeExtension(sSqlFile, ".mdf");
                    sErr = BuildDB(ProjectDBName(sMdf), sMdf, File.ReadAllText(sSchema), File.ReadAllText(sSqlFile), sTopDir);
                    if (sErr != "")
                        break;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            if (sErr != "")
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sErr;
        }

        /// <summary>
        /// Makes sure the machine's settings database (AOLSettings.mdf in the engine's work folder)
        /// exists and lists the project. Returns "" on success.
        /// </summary>
        public static string PrepareSettingsDB(string sSysWorkDir)
        {
            string sErr = "";
            try
            {
                string sMdf = Path.Combine(sSysWorkDir, FileNames.AOLSettingsDataFileName);
                if (!File.Exists(sMdf))
                    sErr = BuildDB("AOLSettings", sMdf, File.ReadAllText(Path.Combine(FindRepoRoot(), "src", "Schema", "AOLSettings.sql")), "", "");
                if (sErr == "")
                {
                    using (SqlConnection cn = new SqlConnection(SQLDBUtils.GetConnectionString(sMdf)))
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO AOLProjects (Name, EORunActive) SELECT @Name, 0 WHERE NOT EXISTS (SELECT 1 FROM AOLProjects WHERE Name = @Name)", cn))
                    {
                        cn.Open();
                        cmd.Parameters.AddWithValue("@Name", ProjectName);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            if (sErr != "")
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sErr;
        }

        /// <summary>
        /// Creates the database sDBName in the new file sMdf, runs the schema and the rows on it
        /// (the rows get the project's folders as the parameters @OnLinePath and @HistoryRoot)
        /// and detaches it again, so that the engine attaches it itself. Returns "" on success.
        /// </summary>
        private static string BuildDB(string sDBName, string sMdf, string sSchema, string sRows, string sTopDir)
        {
            string sErr = SQLDBUtils.AttachDB(sDBName, sMdf, Path.Combine(Path.GetDirectoryName(sMdf), Path.GetFileNameWithoutExtension(sMdf) + "_log.ldf"));
            if (sErr != "")
                return sErr;
            using (SqlConnection cn = new SqlConnection(SQLDBUtils.GetConnectionString(sMdf)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand(sSchema, cn))
                {
                    cmd.ExecuteNonQuery();
                }
                if (sRows.Contains("INSERT"))
                {
                    using (SqlCommand cmd = new SqlCommand(sRows, cn))
                    {
                        if (sRows.Contains("@OnLinePath"))
                            cmd.Parameters.AddWithValue("@OnLinePath", Path.Combine(sTopDir, "Online"));
                        if (sRows.Contains("@HistoryRoot"))
                            cmd.Parameters.AddWithValue("@HistoryRoot", Path.Combine(sTopDir, "History"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return DetachDB(sDBName);
        }

        /// <summary>The name under which the engine attaches a database file of the project.</summary>
        private static string ProjectDBName(string sMdf)
        {
            string sDBName;
            SQLDBUtils.GetDBNameByProjectNameDataFileFullName(ProjectName, sMdf, out sDBName);
            return sDBName;
        }

        /// <summary>Detaches the database sDBName from the server (nothing happens when it is not attached).</summary>
        private static string DetachDB(string sDBName)
        {
            string sErr = "";
            try
            {
                SqlConnectionStringBuilder xBuilder = new SqlConnectionStringBuilder(SQLDBUtils.GetConnectionString(""));
                xBuilder.InitialCatalog = "master";
                using (SqlConnection cn = new SqlConnection(xBuilder.ConnectionString))
                using (SqlCommand cmd = new SqlCommand("EXEC sp_detach_db @dbname = @Name", cn))
                {
                    cn.Open();
                    cmd.Parameters.AddWithValue("@Name", sDBName);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErr;
        }

        private static void CopyFolder(string sFrom, string sTo)
        {
            Directory.CreateDirectory(sTo);
            foreach (string sFile in Directory.GetFiles(sFrom))
                File.Copy(sFile, Path.Combine(sTo, Path.GetFileName(sFile)));
            foreach (string sDir in Directory.GetDirectories(sFrom))
                CopyFolder(sDir, Path.Combine(sTo, Path.GetFileName(sDir)));
        }
    }
}
