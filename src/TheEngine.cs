/*
 * Exposes the simulation engine to remote clients through .NET Remoting: TheEngine is a
 * MarshalByRefObject implementing IAOLEngine, and its members mostly forward to static state in
 * EngineDLLAppContent, AppContentBase, ServiceContent and EngineManager, so every instance reads
 * and writes the same tags, clients and models. Tags are found by upper-cased name in
 * m_dicTagNameUTID and then by TID in m_dicTIDTagInEng. Each tag holds value objects keyed by
 * client ID for interactive clients and under "0" for the rest. AddClient must register a client,
 * assigning its ID, before the per-client tag calls can find it. String results use "" for success
 * and otherwise carry a message, stack trace and a Routine= suffix, while the tag getters swallow
 * failures and return a default.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using AOLServiceDLL;
using WelviNor;
using AOLUtils;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Data;
using System.Runtime.CompilerServices;

namespace AOLEngineDLL
{
    /// <summary>
    /// The constructor stores a new EngineDLLAppContent in a static field, so creating a second
    /// TheEngine replaces the instance that every other TheEngine reads through
    /// m_EngineDLLAppContent.
    /// </summary>
    public class TheEngine : MarshalByRefObject, IAOLEngine
    {
        #region Member Variables
        /// <summary>
        /// Static and shared by all TheEngine instances; the constructor assigns it, and
        /// ProjectPassword and GetUnitString read through it.
        /// </summary>
        public static EngineDLLAppContent m_EngineDLLAppContent; 
        /// <summary>
        /// Only stored and returned by WatchMode; setting it also triggers DataReadyForClients.
        /// </summary>
        private bool m_Watch;
        /// <summary>
        /// Filled by the ProjectName setter through AppUtils.ModifyProjectName and passed to
        /// EngineManager.LoadEngine, so ProjectName has to be set before LoadEngine or this is
        /// still null.
        /// </summary>
        private string m_ProjectNameModified;
        #endregion Member Variables

        public bool EngineRunning
        {
            get { return EngineManager.EngineRunning; }
        }

        public bool EngineLoaded
        {
            get { return EngineManager.EngineLoaded; }
        }
        
        /// <summary>
        /// Loads with the modified project name, not ProjectName itself; see the ProjectName
        /// setter.
        /// </summary>
        public string LoadEngine()
        {
            return EngineManager.LoadEngine(m_ProjectNameModified);
        }

        public string ProjectName
        {
            get { return AppContentBase.ProjectName; }
            set
            {
                string Rt = "";
                AppContentBase.ProjectName = value;
                // The derived name goes into m_ProjectNameModified; a non-empty return is an error
                // text, which is logged to the engine log rather than thrown, and the raw name
                // stays assigned.
                Rt = AppUtils.ModifyProjectName(AppContentBase.ProjectName, out m_ProjectNameModified);
                if (Rt != "")
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Rt, true);
                    Rt = "";
                }
            }
        }

        public string ProjectPath
        {
            get { return AppContentBase.ProjectPath; }
            set { AppContentBase.ProjectPath = value; }
        }

        #region "Gets reference to a simulator model object"
        /// <summary>
        /// Looks the model up by name in m_ModelCol and returns null when the lookup or the cast
        /// throws.
        /// </summary>
        public IEngModel GetModel(string sModelName)
        {
            string Rt = "";
            IEngModel Mo = null;
            try
            {
                Mo = (IEngModel)(EngineDLLAppContent.m_ModelCol[sModelName]);
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return Mo;
        }
        #endregion

        #region "Returns whether the simulator model is running or busy"
        /// <summary>
        /// Read straight from ModelRunLock.IsBusy; nothing in this class sets it.
        /// </summary>
        public bool IsBusy
        {
            get { return ModelRunLock.IsBusy; }
        }
        #endregion

        #region "Sets value of the Simulator Save-After-Run flag"
        public short SaveAfterRun
        {
            get { return EngineDLLAppContent.m_SchedulerSaveFlag; }
            set { EngineDLLAppContent.m_SchedulerSaveFlag = value; }
        }
        #endregion

        /// <summary>
        /// Shared data server; AddClient and CliSessionOptChanged call through it, so it has to be
        /// set before clients register.
        /// </summary>
        public IAOLDataServer DataServer
        {
            get { return AppContentBase.m_DMaster; }
            set { AppContentBase.m_DMaster = value; }
        }
        #region "Common routines by the online DCOM object and the online web service"

        #region "Get Tag value set status"

        /// <summary>
        /// Interactive clients read their own value object keyed by the client ID; all others read
        /// the shared one under "0". An unknown client or tag, or a client that is not an
        /// IAOLClientForEngine (the as-cast yields null), throws inside the try and yields false.
        /// </summary>
        private bool IsTagValSet(string sTID, string sClientID)
        {
            bool _IsTagValSet = false;
            try
            {
                if (((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    _IsTagValSet = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].IsSet;
                else
                    _IsTagValSet = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects["0"].IsSet;
            }
            catch (Exception) { }

            return _IsTagValSet;
        }

        /// <summary>
        /// Translates the name to a TID first; the key is upper-cased, so names match
        /// case-insensitively, e.g. "fic101" and "FIC101" give the same TID. If the lookup throws,
        /// sUTID stays "" and the result is false without checking any value.
        /// </summary>
        public bool IsTagValueSet(string sTagName, string sClientID)
        {
            string sUTID;
            bool _IsTagValueSet = false;
            sUTID = "";
            try
            {
                sUTID = (string)AppContentBase.m_dicTagNameUTID[sTagName.ToUpper()];
            }
            catch (Exception) { }
            if (sUTID != "")
                _IsTagValueSet = IsTagValSet(sUTID, sClientID);
            return _IsTagValueSet;
        }

        public bool IsTagValueSetByTID(string sTID, string sClientID)
        {
            return IsTagValSet(sTID, sClientID);
        }
        #endregion

        #region "Indicates whether the Engine in Watch mode; when it is true, each blocking client will be notified whenever new data is available"
        /// <summary>
        /// The setter calls DataReadyForClients after storing the flag, so every change of mode is
        /// followed by a notification pass.
        /// </summary>
        public bool WatchMode
        {
            get { return m_Watch; }
            set
            {
                m_Watch = value;
                EngineDLLAppContent.DataReadyForClients();
            }
        }
        #endregion

        #region "Get tag's type"
        /// <summary>
        /// Writes the type into iTagType and returns "" on success; for an unknown TID the lookup
        /// or the member access throws, iTagType keeps the caller's value and the message is
        /// returned.
        /// </summary>
        public string GetTagTypeByID(string sTID, ref TagTypeConst iTagType)
        {
            string Rt = "";
            try
            {
                TagInEng theTag;
                theTag = (TagInEng)AppContentBase.m_dicTIDTagInEng[sTID];

                iTagType = theTag.TagType;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return Rt;
        }
        #endregion

        #region "Gets tag display value"

        /// <summary>
        /// 1e+35 is returned when the client or tag can't be resolved. Non-interactive clients read
        /// value object "0", interactive ones their own.
        /// </summary>
        public double GetTagDisplayValByTID(string sTID, string sClientID)
        {
            double d = 1e+35;
            try
            {
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    d = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects["0"].DisplayValue;
                else
                    d = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].DisplayValue;
            }
            catch { }

            return d;
        }
        #endregion

        #region "Sets tag display value"
        /// <summary>
        /// Only interactive clients may write; a non-interactive one returns without change, so the
        /// shared "0" value cannot be set through here. If the client lookup throws, the exception
        /// is swallowed and the write is still passed to EngineDLLAppContent, where any failure is
        /// swallowed as well.
        /// </summary>
        public void SetTagDisplayValByTID(string sTID, string sClientID, double dIn)
        {
            try
            {
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    return;
            }
            catch (Exception) { }

            try
            {
                EngineDLLAppContent.SetTagDisplayValByTID(sTID, sClientID, dIn);
            }
            catch (Exception) { }

            return;
        }
        #endregion

        #region "Gets tag display value"
        /// <summary>
        /// Same client resolution as GetTagDisplayValByTID but for CharVal, with "" as the
        /// fallback.
        /// </summary>
        public string GetTagDisplayCharValByTID(string sTID, string sClientID)
        {
            string sd = "";
            try
            {
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    sd = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects["0"].CharVal;
                else
                    sd = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].CharVal;
            }
            catch (Exception) { }

            return sd;
        }
        #endregion

        #region "Sets tag display value"
        /// <summary>
        /// Like SetTagDisplayValByTID, but writes CharVal directly into the client's own value
        /// object instead of going through EngineDLLAppContent; the non-interactive check and
        /// swallowed errors are the same.
        /// </summary>
        public void SetTagDisplayCharValByTID(string sTID, string sClientID, string sIn)
        {
            try
            {
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    return;
            }
            catch (Exception) { }

            try
            {
                ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].CharVal = sIn;
            }
            catch (Exception) { }

            return;
        }
        #endregion

        #region "Gets tag status"
        /// <summary>
        /// Returns 0 when the client or tag lookup fails, so 0 doubles as the not-found status.
        /// </summary>
        private short GetTagStatus(string sTID, string sClientID)
        {
            short _GetTagStatus = 0;
            try
            {
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                    _GetTagStatus = ((TagInEng)(AppContentBase.m_dicTIDTagInEng[sTID])).ValueObjects["0"].Status;
                else
                    _GetTagStatus = ((TagInEng)(AppContentBase.m_dicTIDTagInEng[sTID])).ValueObjects[sClientID].Status;
            }
            catch (Exception) { }

            return _GetTagStatus;
        }
        #endregion

        #region "Gets tag's data type"
        /// <summary>
        /// The data type belongs to the tag, not to a client; 0 on any failure.
        /// </summary>
        private short GetTagDataType(string sTID)
        {
            short _GetTagDataType = 0;

            try
            {
                _GetTagDataType = ((TagInEng)(AppContentBase.m_dicTIDTagInEng[sTID])).ValueDataType;
            }
            catch (Exception) { }

            return _GetTagDataType;
        }
        #endregion

        #region "Get TagID by TagName"
        /// <summary>
        /// Upper-cases the name before lookup; returns "" when the lookup throws.
        /// </summary>
        public string GetTID(string sTagName)
        {
            string sTID = "";

            try
            {
                sTID = (string)AppContentBase.m_dicTagNameUTID[sTagName.ToUpper()];
            }
            catch (Exception) { }

            return sTID;
        }
        #endregion

        #region "Gets the number of clients connected to theEngine"
        /// <summary>
        /// Counts the entries in m_dicClient, which AddClient fills.
        /// </summary>
        public int NumberOfClient
        {
            get { return EngineDLLAppContent.m_dicClient.Count; }
        }
        #endregion

        #region "Licensing property"
        public bool HasLic
        {
            get { return EngineManager.HasLic; }

        }
        #endregion

        #region "Licensing error message property"
        public string LicErrMsg
        {
            get { return ServiceContent.m_LicErrMsg; }

        }
        #endregion

        #region "Sets project password property"

        /// <summary>
        /// Write-only: the value goes both to the shared content instance's Pw and to the static
        /// m_PwOnServer, which SetHostName compares against.
        /// </summary>
        public string ProjectPassword
        {
            set 
            { 
                m_EngineDLLAppContent.Pw = value;
                EngineDLLAppContent.m_PwOnServer = value; 
            }
        }
        #endregion

        /// <summary>
        /// The process ID from EngineDLLAppContent.m_PID, returned as text.
        /// </summary>
        public string GetProcInfo
        {
            get { return EngineDLLAppContent.m_PID.ToString(); }
        }
        #region "Returns TureAlive status of TheEngine"
        /// <summary>
        /// Always true; the answer only shows that the remote call got through.
        /// </summary>
        public bool StillAlive
        {
            get { return true; }
        }
        #endregion

        #region "Indicates whether the Engine in online mode or study mode"
        /// <summary>
        /// Setting 1 sets the history, external file, CVTB and RWSup access flags to 1; any other
        /// value sets the first three to 2, sets m_DisableCimio to 1 and still sets m_RWSup to 1.
        /// m_AOLRunType also decides in AddClient whether tags get per-client value objects.
        /// </summary>
        public short RunType
        {
            get { return EngineDLLAppContent.m_AOLRunType; }
            set
            {
                EngineDLLAppContent.m_AOLRunType = value;
                if (EngineDLLAppContent.m_AOLRunType == 1)
                {
                    EngineDLLAppContent.m_HistAccess = 1;
                    EngineDLLAppContent.m_XFileAccess = 1;
                    AppContentBase.m_CVTBAccess = 1;
                    EngineDLLAppContent.m_RWSup = 1;
                }
                else
                {
                    EngineDLLAppContent.m_HistAccess = 2;
                    EngineDLLAppContent.m_XFileAccess = 2;
                    AppContentBase.m_DisableCimio = 1;
                    AppContentBase.m_CVTBAccess = 2;
                    EngineDLLAppContent.m_RWSup = 1;
                }
            }
        }
        #endregion

        public string SendEngObjToSvc(int iTCPPort, string sProjectname, ref object oEngObj)
        {
            string Rt = "";

            try
            {
                EngineDLLAppContent.m_AOLDCOM = (TheAOLDCOM)Activator.GetObject(typeof(AOLServiceDLL.TheAOLDCOM),
                "tcp://" + EngineDLLAppContent.m_ThisPCName + ":" + iTCPPort.ToString() + "/AOLService");
                if (EngineDLLAppContent.m_AOLDCOM == null)
                {
                    Rt = AOLLocalization.Properties.Resources.FailedToCreateTheSingletonRemoteObject;
                    goto lblNoWork;
                }

                L10nUtils.ServerUICulture = EngineDLLAppContent.m_AOLDCOM.ServerUICulture;
                Thread.CurrentThread.CurrentUICulture = L10nUtils.ServerUICulture;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = L10nUtils.ServerUICulture;

                Rt = EngineDLLAppContent.m_AOLDCOM.SetEngObj(sProjectname, ref oEngObj);
                if (Rt != "")
                    goto lblNoWork;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

            lblNoWork:
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return Rt;
        }

        #region "Registers a TheEngine client"
        /// <summary>
        /// Asks the data server for the client's stored interactive flag, numbers the client with
        /// the next counter value, stores it in m_dicClient and, when m_AOLRunType is 1, gives
        /// every tag a value object for the new ID. Errors are only logged, with the last reached
        /// stage after EI=, e.g. EI=11 means the dictionary add failed, such as for a duplicate ID.
        /// </summary>
        public void AddClient(ref IAOLClientForEngine CliObj)
        {
            bool ui;
            short stage = 0;
            string Rt = "";

            try
            {
                stage = 1;
                Rt = DataServer.GetUGUIInteractiveFlag(CliObj.ClientName, out ui);
                if (Rt != "")
                    goto lblNoWork;
                stage = 7;
                CliObj.Interactive = ui;

                stage = 10;

                // The counter is bumped before the add, and here it only grows, so a registration
                // that fails later still consumes its number.
                EngineDLLAppContent.m_NxClientID = EngineDLLAppContent.m_NxClientID + 1;
                CliObj.ClientID = EngineDLLAppContent.m_NxClientID.ToString();

                stage = 11;
                EngineDLLAppContent.m_dicClient.Add(CliObj.ClientID, CliObj);
                stage = 12;

                if (EngineDLLAppContent.m_AOLRunType == 1)
                {
                    foreach (string sTID in AppContentBase.m_lstTIDOfTagInEng)
                    {
                        // Tags are keyed by string TID while AddValueObject gets the numeric ID;
                        // this is what lets ValueObjects[sClientID] resolve in the per-client
                        // getters.
                        AppContentBase.m_dicTIDTagInEng[sTID].AddValueObject(EngineDLLAppContent.m_NxClientID);
                    }
                }

                stage = 13;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

        lblNoWork:
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + " EI=" + stage.ToString() + ".  ";
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Rt, true);
            }

        }
        #endregion

        #region "Removes a TheEngine client"
        public void RemoveClient(string sClientID)
        {
            EngineDLLAppContent.RemoveAClient(sClientID);
        }
        #endregion

        #region "Creates the engine and initializes its application content"
        /// <summary>
        /// Any failure, including the inner exception's message, is appended to a log file under
        /// AOLSysWorkDir named from APOEngineNNN_EXE plus ".log", not to the engine log, and the
        /// constructor still completes.
        /// </summary>
        public TheEngine()
        {
            string Rt = "";

            try
            {
                m_EngineDLLAppContent = new EngineDLLAppContent();
                Rt = EngineDLLAppContent.OneTimeInitialization();
            }
            catch (Exception Ex)
            {
                Rt = "Inner exception message: " + (Ex.InnerException != null ? Ex.InnerException.Message : "") + "\r\nException message: " + Ex.Message + "\r\n" + Ex.StackTrace;
            }
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                System.IO.File.AppendAllText(Path.Combine(AppContentBase.AOLSysWorkDir, AOLUtils.FileNames.APOEngineNNN_EXE + ".log"), Rt);
            }

        }
        #endregion

        #region "Client sends project options changes"
        /// <summary>
        /// Writes the client's current Interactive flag back through the data server, the reverse
        /// of the read in AddClient; an unknown CliID throws and comes back as the message.
        /// </summary>
        public string CliSessionOptChanged(string CliID)
        {
            IAOLClientForEngine aCli;
            string Rt = "";

            try
            {
                aCli = (IAOLClientForEngine)(EngineDLLAppContent.m_dicClient[CliID]);
                Rt = DataServer.UpdateUGUIInteractiveFlag(aCli.ClientName, aCli.Interactive);
                if (Rt != "")
                    goto lblNoWork;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

        lblNoWork:
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return Rt;
        }
        #endregion

        #region "Return a timestamp of current time of day"
        public DateTime CurrentTime()
        {
            return System.DateTime.Now;
        }
        #endregion

        #region "Gets a client file that is in the same directory where the project file is located with ASCII encoding default. The path of the client file may contain backslash characters"
        /// <summary>
        /// Passes Encoding.Default, the system's default code page, to the general reader.
        /// </summary>
        public bool GetFileContentWithASCIIEncodingDefault(string sDir, string sName, out string sFileContent)
        {
            sFileContent = "";

            return this.GetFileContentWithEncoding(sDir, sName, System.Text.Encoding.Default, out sFileContent);
        }
        #endregion

        #region "Gets the file in the folder ProjectName.RTO\\online with ASCII encoding default"
        public string GetFileContentFromRTOOnlineDirWithASCIIEncodingDefault(string sName, out string sFileContent)
        {
            return EngineDLLAppContent.GetFileContentFromRTOOnlineDirWithASCIIEncodingDefault(sName, out sFileContent);
        }
        #endregion

        #region "Gets a client file that is in the same directory where the project file is located. The path of the client file may contain backslash characters"
        /// <summary>
        /// Builds the path under ProjectTopDir, with sDir inserted when it is not "", and refuses
        /// any result that resolves outside that folder, returning false with empty content.
        /// Because Path.Combine drops earlier parts when a later one is rooted, an absolute sName
        /// replaces the project folder and passes only if it still lies inside it.
        /// </summary>
        public bool GetFileContentWithEncoding(string sDir, string sName, System.Text.Encoding xEncoding, out string sFileContent)
        {
            sFileContent = "";

            string sFilename;
            if (sDir == "")
            {
                sFilename = Path.Combine(AppContentBase.ProjectTopDir, sName);
            }
            else
            {
                sFilename = Path.Combine(AppContentBase.ProjectTopDir, sDir, sName);
            }

            if (!IsWithinProjectTopDir(sFilename))
                return false;

            return FileFolderUtils.GetFileContentWithEncoding(sFilename, xEncoding, out sFileContent);
        }

        /// <summary>
        /// Normalizes both paths and requires the file to start with the folder plus one separator,
        /// compared without case. The added separator keeps a sibling prefix from matching: with
        /// base C:\P, the file C:\P2\a.txt does not start with C:\P\, so false; ..\x.txt resolves
        /// to C:\x.txt and is refused too. An empty ProjectTopDir stands for the current directory;
        /// any exception gives false.
        /// </summary>
        private static bool IsWithinProjectTopDir(string sFilename)
        {
            try
            {
                string sBase = AppContentBase.ProjectTopDir;
                string sBaseFull = Path.GetFullPath(string.IsNullOrEmpty(sBase) ? "." : sBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string sFull = Path.GetFullPath(sFilename);
                return sFull.StartsWith(sBaseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region "Unloads the Engine"
        public string UnLoadEngine()
        {
            return EngineManager.UnLoadEngine();
        }
        #endregion

        #region "Starts Engine"
        public string StartEngine()
        {
           return EngineManager.StartEngine();
        }
        #endregion

        #region "Stops Engine"
        public string StopEngine()
        {
            return EngineManager.StopEngine();
        }
        #endregion

        #region "Returns if a tagname is in the tag collection of theEngine"
        /// <summary>
        /// Upper-cases like GetTID; a null name throws inside the try and gives false.
        /// </summary>
        public bool InTagNameCol(string sTagName)
        {
            bool b = false;
            try
            {
                b = AppContentBase.m_dicTagNameUTID.ContainsKey(sTagName.ToUpper());
            }
            catch (Exception ) { }

            return b;
        }
        #endregion

        #region "Returns if a tag is in the tag collection of theEngine"
        /// <summary>
        /// TIDs are matched as stored, without any case change.
        /// </summary>
        public bool InTagCol(string sTID)
        {
            bool b = false;
            try
            {
                b = AppContentBase.m_dicTIDTagInEng.ContainsKey(sTID);
            }
            catch (Exception ) { }

            return b;
        }
        #endregion

        #region "Initiates User Input tags of a client to their values previously obtained"
        /// <summary>
        /// Only for interactive clients: for each user-input tag (ATTR_UI) not marked OutPutToIMD
        /// with InitTag &gt; 0, copies the client's value from the tag whose TID is InitTag as
        /// text, e.g. InitTag 42 reads key "42", and only when that value is set. Returns true
        /// after the full pass; an exception stops the loop, leaves earlier copies in place, is
        /// logged and returns false.
        /// </summary>
        public bool InitiateUserInput(ref string ErrMsg, string sClientID)
        {
            bool bFunRst = false;
            string sTID;
            TagInEng tag;
            int iInitTag;
            string Rt = "";

            try
            {
                // Non-interactive clients get a localized message in ErrMsg and false without
                // touching tags; nothing is logged because Rt stays empty.
                if (!((EngineDLLAppContent.m_dicClient[sClientID]) as IAOLClientForEngine).Interactive)
                {
                    ErrMsg = AOLLocalization.Properties.Resources.YouAreInWatchModeAndCannotInitiateUserInput;
                    bFunRst = false;
                    goto lblNoWork;
                }

                foreach (string stID in AppContentBase.m_lstTIDOfTagInEng)
                {
                    sTID = (String)stID;

                    tag = (TagInEng)AppContentBase.m_dicTIDTagInEng[sTID];
                    // With bool operands, & evaluates both sides but gives the same result as &&.
                    if ((tag.TagType == TagTypeConst.ATTR_UI) & (!tag.OutPutToIMD))
                    {
                        iInitTag = tag.InitTag;  // This is an original tag ID, not translated TID. 
                        if (iInitTag > 0)
                        {
                            sTID = iInitTag.ToString();
                            if (((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].IsSet)
                                tag.ValueObjects[sClientID].Value = ((TagInEng)AppContentBase.m_dicTIDTagInEng[sTID]).ValueObjects[sClientID].Value;
                        }
                    }
                }

                bFunRst = true;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        lblNoWork:
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Rt, true);
            }

            return bFunRst;
        }
        #endregion

        #region "Asks for the time when the lastest run is finished"
        /// <summary>
        /// Returns default(DateTime) when the model is missing or not an APModel.
        /// </summary>
        public DateTime LastRunFinished(string ModelName)
        {
            DateTime? dtFinished = null;
            try
            {
                dtFinished = ((APModel)(EngineDLLAppContent.m_ModelCol[ModelName])).MHistory.LastRunCompleted;
            }
            catch (Exception) { }

            return dtFinished.GetValueOrDefault();
        }
        #endregion

        #region "Asks for the simulator model's lastest run's time period on clock"
        /// <summary>
        /// The run duration from the model history, or 0 on any failure.
        /// </summary>
        public int LastRunTakes(string ModelName)
        {
            int iTimeTakes = 0;
            try
            {
                iTimeTakes = ((APModel)(EngineDLLAppContent.m_ModelCol[ModelName])).MHistory.LastRunLasted;
            }
            catch (Exception) { }

            return iTimeTakes;
        }
        #endregion

        #region "Asks for the time for the next scheduled run"
        /// <summary>
        /// Returns default(DateTime) unless FirstSchedule is positive. Both branches add a day
        /// fraction to today's midnight, taken by truncating the OLE date. E.g. now 45000.6 and no
        /// next run stored: 45000 + 1 + 0.25 gives tomorrow 06:00; with NextRunScheduled at 0.75 it
        /// gives today 18:00. Errors are logged.
        /// </summary>
        public DateTime NextScheduleAt(string ModelName)
        {
            DateTime? dtNext = null;
            ModelHistory mhst;
            string Rt = "";
            try
            {
                mhst = ((APModel)(EngineDLLAppContent.m_ModelCol[ModelName])).MHistory;
                if (mhst.FirstSchedule > 0.0)
                {
                    if (mhst.NextRunScheduled.ToOADate() == 0.0)
                        dtNext = DateTime.FromOADate((int)System.DateTime.Now.ToOADate() + 1 + mhst.FirstSchedule);
                    else
                        dtNext = DateTime.FromOADate((int)System.DateTime.Now.ToOADate() + mhst.NextRunScheduled.ToOADate());
                }
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Rt, true);
            }

            return dtNext.GetValueOrDefault();
        }
        #endregion

        #region "Asks for the simulator model's lastest run's status"

        /// <summary>
        /// Returns 0 on failure, and the failure is also logged.
        /// </summary>
        public short LastRunStatus(string sModelName)
        {
            short iFinStatus = 0;
            string Rt = "";
            try
            {
                iFinStatus = ((APModel)(EngineDLLAppContent.m_ModelCol[sModelName])).MHistory.LastRunStatus;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Rt, true);
            }

            return iFinStatus;
        }
        #endregion

        #region "Returns unit strings"
        /// <summary>
        /// Both indexes become string keys, e.g. row 3, column 2 reads
        /// dicUnitType["3"].dicUnits["2"]; any missing key gives "".
        /// </summary>
        public string GetUnitString(int UnitRow, int UnitCol)
        {
            string sUnit = "";
            try
            {
                sUnit = m_EngineDLLAppContent.TheProjInfo.theUnitsGroup.dicUnitType[UnitRow.ToString()].dicUnits[UnitCol.ToString()].Name.GetStringValue();
            }
            catch (Exception) { }

            return sUnit;
        }
        #endregion

        #region "Returns model name when provided model ID"
        /// <summary>
        /// Linear scan of m_ModelCol returning the first matching name, or "" when no model matches
        /// or an element is not an APModel.
        /// </summary>
        public string GetModelNameByMID(int lMID)
        {
            
            string sMName = "";
            try
            {
                
                foreach (APModel mdl in EngineDLLAppContent.m_ModelCol)
                {
                    if (mdl.ModelID == lMID)
                    {
                        sMName = mdl.ModelName;
                        break;
                    }
                }
            }
            catch (Exception) { }

            return sMName;
        }
        #endregion

        #region "Put a copy of file content to the run-time workding folder and get folder name"
        public string GetHistRootAndAddFilesToHist(out string sHistRoot, out string sAddHist)
        {
            string funRst = EngineDLLAppContent.GetHistRootAndAddFilesToHist(out sHistRoot, out sAddHist);

            return funRst;
        }

        #endregion

        #region "Creates a data file either for all tables or the specified one"

        public string GetTableContent(int iTableID, string sTableName, string sOrder, out string sTableContent)
        {
            return EngineDLLAppContent.GetTableContent(iTableID, sTableName, sOrder, out sTableContent);
        }
        #endregion

        #region "Creates a data file that will be used to populate the engineering object .DATA tab page clients"
        public string GetHContent(string sStartTime, out string sHContent)
        {
            return EngineDLLAppContent.GetHContent(sStartTime, out sHContent);
        }

        public string GetHList(out string sHList)
        {
            return EngineDLLAppContent.GetHList(out sHList);
        }
        #endregion

        #region "Get the modified model names and model names"
        public string GetModelNames(out string sModelNames)
        {
            return EngineDLLAppContent.GetModelNames(out sModelNames);
        }
        #endregion

        #region "Gets a copy of simulator text input files and creation timestamps"
        public string GetEOFileContent(AOLUtils.EOFileEnum iEOFileID, out string sFilecontent, out List<string> lstHEOTopLevelSubflowsheetName, out List<string> lstFileName)
        {
            return EngineDLLAppContent.GetEOFileContent(iEOFileID, out sFilecontent, out lstHEOTopLevelSubflowsheetName, out lstFileName);
        }
        #endregion

        #region "Save a client's GU values locally in engine"
        public string SaveLocalValue(string sClientID, string sCliPCName)
        {
            return EngineDLLAppContent.SaveLocalValue(sClientID, sCliPCName);
        }
        #endregion

        #region "Retrieves a client's locally saved GU values in engine"
        public string LoadLocalValue(string sClientID, string sCliPCName)
        {
            return EngineDLLAppContent.LoadLocalValue(sClientID, sCliPCName);
        }
        #endregion

        #region "Puts a file content to the project folder"
        /// <summary>
        /// Rejects paths that leave ProjectTopDir with a message instead of writing; otherwise the
        /// result comes from FileFolderUtils.PutFileContent.
        /// </summary>
        public string PutContentToProjFolder(string sPathName, string FileContent)
        {
            string sFilename = Path.Combine(AppContentBase.ProjectTopDir, sPathName);
            if (!IsWithinProjectTopDir(sFilename))
                return "The path is not within the project folder: " + sPathName;

            return FileFolderUtils.PutFileContent(sFilename, FileContent);
        }
        #endregion

        #region "Return DataTblse for GUI when it is requested"
        public string GetRTGUIRS(string[] arrSQL, short[] arrTableID, ref System.Data.DataTable[] arrRs, out string sTagsTableAndModelsTable)
        {
            return EngineDLLAppContent.GetRTGUIRS(arrSQL, arrTableID, ref arrRs, out sTagsTableAndModelsTable);
        }
        #endregion

        #region "Returns run-time information of tags for a client"
        public string GetRunTimeInfo(string sClientID, int NTags,
                            string[] arrTID, out double[] arrValue, out string[] arrCharVal, out short[] arrQual, out bool[] arrIsSet, out string sMisc)
        {
            return EngineDLLAppContent.GetTagRunTimeInfo(sClientID, NTags, arrTID, out arrValue, out arrCharVal, out arrQual, out arrIsSet, out sMisc);
        }
        #endregion

        /// <summary>
        /// Adds the Routine= suffix to any error from EngineDLLAppContent.CheckModelRun, including
        /// a thrown one; sMisc is passed through by reference.
        /// </summary>
        public string CheckModelRun(ref string sMisc)
        {
            string Rt = "";
            try
            {
                Rt = EngineDLLAppContent.CheckModelRun(ref sMisc);
                if (Rt != "")
                    goto lblNoWork;
            }
            catch (Exception Ex)
            {
                Rt = Ex.Message + "\r\n" + Ex.StackTrace;
            }

        lblNoWork:
            if (Rt != "")
            {
                Rt = Rt + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return Rt;
        }

        #region "ExeAgent"
        /// <summary>
        /// Write-only; the agent is stored on EngineManager.
        /// </summary>
        public IAOLExeAgent ExeAgent
        {
            set { EngineManager.ExeAgent = value; }
        }
        #endregion

        /// <summary>
        /// Changes m_ThisPCName, which SendEngObjToSvc uses for its URL, only when sPw equals the
        /// password set through ProjectPassword; a mismatch is ignored without any message.
        /// </summary>
        public void SetHostName(string sPw, string sHostNameIn)
        {
            if (sPw == EngineDLLAppContent.m_PwOnServer)
                EngineDLLAppContent.m_ThisPCName = sHostNameIn;
        }

        #endregion

        public override object InitializeLifetimeService()
        {
            //Returning null creates lease with infinite lifetime
            return null;
        }

        #region "Denied message"
        public string DenialMessage
        {
            get { return ServiceContent.m_DenialMessageForEngine; }
            set { ServiceContent.m_DenialMessageForEngine = value; }
        }
        #endregion Denied message

        #region "Licensing information"
        public string LInfo
        {
            get { return ServiceContent.m_LInfo; }
            set { ServiceContent.m_LInfo = value; }
        }
        #endregion Licensing information
    }
}
