/*
 * Opens and tears down the simulation sessions an RTO run depends on: an equation-oriented session
 * driven through a COM connection object, and a modeler session with a cached flowsheet. Every
 * public method returns an empty string on success or an error text ending in "Routine=" plus the
 * class name and method signature, and the open methods also report failure through the ostat
 * argument. OpenAPlusEOModel writes a process-ID file before and after starting the COM server, so
 * the processes it starts can be recorded for later cleanup. The variable accessors read through
 * the AMFlowsheet cached by OpenAMModelForRTOMode, so that method must run first.
 */
using System;
using System.Collections.Generic;
using AOLUtils;
using m_APlus = APConnect;
using ASCClassLib380;
using AOLLocalization.Properties;
using System.IO;
using Microsoft.VisualBasic;
using System.Reflection;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {

        /// <summary>
        /// Some failure paths set ostat without filling the returned string (a missing .appdf or
        /// .inp file, a COM object that could not be created, all three load attempts failing), so
        /// callers must check ostat as well as the return value.
        /// </summary>
        public static string OpenAPlusEOModel(ref IEngModel xModel, ref int ostat)
        {
            string xstr = "";
            string AFRZPath;
            string xTitle;
            string OpenErrDescr = "";
            string TDSFullPath="";

            bool bAPModel = false;
            string APCONSVRPidFileName="";
            string EOAPMAINPidFileName = "";
            Dictionary<int, ATProcessInfo> PostProcHash = null;
            
            try
            {
                // Any earlier EO session on this model is released and its processes deleted
                // before the new server starts, so the process scan below sees only what this call
                // launches.
                xModel.FreeUpAPEO();
                InitializeModelWatchDogCount(xModel.ModelName, xModel.WatchDog);
                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.BeforeCreatingApwnDocument);

                DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName,
                    (ModelTypeEnum)xModel.ModelType, APlusRunType.APLUS_EO, xModel.RunModelInRTOMode);
                // This first PID file (flag true) is taken before the COM server is created, and
                // its name is kept so cleanup can compare it with a second file taken afterwards.
                GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.APLUS_EO, true, out EOAPMAINPidFileName);
                // Set only once the first PID file exists, so the cleanup block builds the process
                // list only when there is a snapshot to compare against.
                bAPModel = true;

                // Exceptions from ProgID lookup or activation are swallowed here, and the null
                // check on APEOCom below is what turns them into an error.
                try
                {
                    FileFolderUtils.CleanUnderbarFiles(xModel.OnDirModelFolder);
                    Type COMobjTypeApconn = null;
                    String prog_id = "";

                    // The ProgID is versioned, so only the connection class registered for
                    // m_APlusInternalVersion is loaded.
                    prog_id = "APConnect.APEngConnect." + m_APlusInternalVersion;

                    COMobjTypeApconn = Type.GetTypeFromProgID(prog_id);
                    xModel.APEOCom = (m_APlus.APEngConnect)Activator.CreateInstance(COMobjTypeApconn);


                }
                catch 
                {
                }

                if (xModel.APEOCom == null)
                {
                    ostat = (int)OP_ErrorValueEnum.enumAPlusUndefinedError;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        " InitializeEO: " + string.Format(Resources.FailedToCreateAPConnectAPEngConnectObjectMakeSureAspenPlusAreFunctionalOnTheServerMachine,
                        m_APlusInternalVersion, m_APlusExternalVersion), true);
                    goto OnCleanUp;
                }

                xModel.OnSuccessfulModelOpen();

                // The server's process handle is stored both globally and on the model, and
                // cleanup adds it to the process list if the scan did not catch it.
                int pidSvr = xModel.APEOCom.ProcessHandle;
                m_ApConSvrPID = pidSvr;
                xModel.PID = pidSvr;

                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.AfterCreatingApwnDocument);


                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.BeforeInitFromArchive2);

                // The working directory must be set before InitFromPDFFile, because that call is
                // given only a bare file name with no folder.
                xModel.APEOCom.SetClientWorkingDirectory(xModel.OnDirModelFolder);

                // Strips the extension, so a model named "Col.bkp" gives "Col", and this line
                // builds "<folder>\Col.inp".
                xTitle = Path.ChangeExtension(xModel.ModelName, null);
                TDSFullPath = Path.Combine(xModel.OnDirModelFolder, xTitle + ".inp");

                // Leftover Col.dll and Col.lib files from an earlier run are deleted before the
                // model is loaded.
                AFRZPath = Path.Combine(xModel.OnDirModelFolder, xTitle + ".dll");
                if (File.Exists(AFRZPath))
                    File.Delete(AFRZPath);

                AFRZPath = Path.Combine(xModel.OnDirModelFolder, xTitle + ".lib");
                if (File.Exists(AFRZPath))
                    File.Delete(AFRZPath);

                string DefFilePath = Path.Combine(xModel.OnDirModelFolder, xTitle + ".def");

                // From here on xTitle holds the bare .appdf name, which is used both for the load
                // call and in log messages.
                xTitle = xTitle + ".appdf";
                AFRZPath = Path.Combine(xModel.OnDirModelFolder, xTitle);
                if (!File.Exists(AFRZPath))
                {
                    ostat = (int)OP_ErrorValueEnum.enumAPlusUndefinedError;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        String.Format(Resources.FileDoesNotExist, AFRZPath), true);
                    goto OnCleanUp;

                }

                if (!File.Exists(TDSFullPath))
                {
                    ostat = (int)OP_ErrorValueEnum.enumAPlusUndefinedError;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        String.Format(Resources.FileDoesNotExist, TDSFullPath), true);
                    goto OnCleanUp;
                }



                // A non-empty result from the executable-directory lookup is treated as an error
                // text and returned as it is.
                xstr = AppUtils.GetAPXeqDir(m_APlusInternalVersion);
                if (xstr != "")
                {
                    goto OnCleanUp;
                }

                // The DLOPT file is applied through RunSettingsOther only if the path found
                // actually exists, so a model without one loads without it.
                string dlOptFilePath = IdentifyDLOPTFile(xModel.OnDirModelFolder, DefFilePath);

                if (File.Exists(dlOptFilePath))
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        " InitializeEO: " + String.Format(Resources.SpecifiedDLOPTFileWASFound, dlOptFilePath), true);
                    xModel.APEOCom.RunSettingsOther(dlOptFilePath);
                }



                // A non-empty return is an error text. The loop below reads attributeArray[0] to
                // [2], so the array needs at least three entries.
                xstr = RegUtils.GetAspenPlusRTOLicenseOptionAndAttributeArray(out string[] attributeArray, out int iArrLen);

                if (xstr.Length > 0)
                    goto OnCleanUp;

                int itry;
                // Up to three load attempts, each with the next command attribute. A return of 0
                // from InitFromPDFFile counts as success and ends the loop with ostat unchanged.
                for (itry = 0; itry < 3; itry++)
                {
                    // Cleared on every pass so only the exception from the final attempt is
                    // logged.
                    OpenErrDescr = "";

                    try
                    {
                        if (itry == 2)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                                " InitializeEO: " + string.Format(Resources.FailedRecheckingLicense, xTitle), true);
                        }
                        xModel.APEOCom.SetCommandAttribute(attributeArray[itry]);
                        if (xModel.APEOCom.InitFromPDFFile(xTitle) == 0)
                        {
                            break;
                        }
                    }
                    catch (Exception Ex)
                    {
                        OpenErrDescr = Ex.Message + "\r\n" + Ex.StackTrace;
                    }


                    // After the third failed attempt the last captured exception (if there is one)
                    // and a load-failure message are logged, and control jumps to cleanup.
                    if (itry == 2)
                    {
                        ostat = (int)OP_ErrorValueEnum.enumAPlusUndefinedError;
                        if (!string.IsNullOrEmpty(OpenErrDescr))
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                                       OpenErrDescr, true);
                        }

                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            " InitializeEO: " + String.Format(Resources.InitializeEOFailedToLoadFile, xTitle), true);
                        goto OnCleanUp;
                    }
                }

                

                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.BeforeSetGSimEng);

                // The engine simulation object is fetched, and the session synchronized if needed,
                // only when the configured version matches VersionHelper.InternalVersion. For
                // other versions SimEng is left as it was.
                if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                {
                    xModel.SimEng = (ASCSimulation)xModel.APEOCom.GetEngineSimulation();
                    if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                        MessageToClientPanels(Resources.AfterSetGSimEng);


                    // An empty variable collection right after loading triggers SynchronizeEO.
                    if (xModel.SimEng.Flowsheet.Variables.Count == 0)
                    {
                        if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                            MessageToClientPanels(Resources.SynchronizingEO);

                        xModel.APEOCom.SynchronizeEO();

                        if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                            MessageToClientPanels(String.Format(Resources.SynchronizationComplete));

                    }
                }

                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.BeforeSetGAPServer);

                xModel.APServer = (APSERVERDLLLib.IAPServerRte)xModel.APEOCom.GetAPServer();

                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.AfterSetGAPServer);

                // Only models flagged IsAPlusModel get their optimization convergence reason set
                // to in progress at open time.
                if (xModel.IsAPlusModel)
                {
                    xModel.APServer.SetInt((short)enumAPStringPropID.enumOptimizationConvergenceReason, (int)enumAPServerOptimConvergence.enumAPServerOptimConvergeInProgress);
                }

            }
            catch (System.Exception e)
            {
                // The exception text becomes the return value, and cleanup below still runs.
                xstr = e.Message + "\r\n" + e.StackTrace;

            }

        // Reached by fall-through after success, by a goto from a failure, or after an exception,
        // so process bookkeeping happens in every case once the first PID file exists.
        OnCleanUp:

            if (bAPModel)
            {
                // This second PID file (flag false) and the first one are compared by
                // DiffProcessFiles, which returns the resulting processes as a dictionary keyed by
                // process ID.
                GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.APLUS_EO, false, out APCONSVRPidFileName);

                DiffProcessFiles(m_ProcessUserName, xModel.ModelName, EOAPMAINPidFileName, APCONSVRPidFileName,
                    (ModelTypeEnum)xModel.ModelType, APlusRunType.APLUS_EO,
                    out PostProcHash);

                if (xModel.PID > 0 && !PostProcHash.ContainsKey(xModel.PID))
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.APConSvrProcessIDNotCapturedByProcessScanningWillBeAdded, xModel.PID.ToString()), true);

                // The APCONSVR entry is then added back under the handle reported by the COM
                // object, so the recorded server ID does not depend on the scan.
                RemoveProcessByProcessName(ref PostProcHash, FileNames.APCONSVR);
                if (xModel.PID > 0 && !PostProcHash.ContainsKey(xModel.PID))
                    PostProcHash.Add(xModel.PID, new ATProcessInfo(FileNames.APCONSVR, xModel.PID, m_ProcessUserName, xModel.ModelName, string.Empty));

                if (m_EOAPMainPID > 0 && !PostProcHash.ContainsKey(m_EOAPMainPID))
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.ApmainProcessIDNotCapturedByProcessScanningWillBeAdded, m_EOAPMainPID.ToString()), true);

                // Same pattern for APMAIN, using the global m_EOAPMainPID instead of the model's
                // PID.
                RemoveProcessByProcessName(ref PostProcHash, FileNames.APMAIN);
                if (m_EOAPMainPID > 0 && !PostProcHash.ContainsKey(m_EOAPMainPID))
                    PostProcHash.Add(m_EOAPMainPID, new ATProcessInfo(FileNames.APMAIN, m_EOAPMainPID, m_ProcessUserName, xModel.ModelName, string.Empty));

                AddProcessInfoToFile(PostProcHash);

                // The temporary PID files are removed after the process list is saved, and errors
                // are ignored so cleanup never replaces the real result.
                try
                {
                    if (File.Exists(EOAPMAINPidFileName))
                        File.Delete(EOAPMAINPidFileName);
                }
                catch
                { }


                try
                {
                    if (File.Exists(APCONSVRPidFileName))
                        File.Delete(APCONSVRPidFileName);
                }
                catch
                { }
            }

            // Appends the calling routine, giving text ending in "Routine=EngineDLLAppContent."
            // followed by the method signature.
            if (xstr.Length > 0)
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();

            return xstr;
        }

        /// <summary>
        /// Tears down the EO session of the model named by m_RTOModelName. It returns "" without
        /// doing anything when that model has no COM object, and it logs any error itself as well
        /// as returning it.
        /// </summary>
        public static string CleanAPMainForRTO(ModelTypeEnum iModelType, bool bSetEOKillFlag)
        {
            string xstr = "";
            string modelName = "";
            try
            {
                modelName = m_RTOModelName;
                // The direct cast and lookup mean a missing or non-APModel entry throws, and the
                // exception is reported through xstr.
                APModel xModel = (APModel)m_ModelCol[modelName];

                if(xModel.APEOCom == null)
                    goto OnClean;

                KillAPSparseExe(xModel);

                DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, modelName), modelName,
                    iModelType, APlusRunType.APLUS_EO, true);


                // The kill flag is set only when the caller asks, after the processes are gone but
                // before the global running state is reset.
                if (bSetEOKillFlag)
                    m_EO_Killed = true;

                InitGlobalRunningStatus();
                xModel.FreeUpAPEO();
                xModel.RTOInitialized = false;


                if (xModel.OnDirModelFolder != "")
                {
                    // The watch directory's files are deleted only when deleting the model
                    // folder's files returns true.
                    if (FileFolderUtils.DelAPFiles(xModel.OnDirModelFolder))
                    {
                        FileFolderUtils.DelAPFiles(m_RTOWatchModelOnlineDir);
                    }

                }

            }
            catch (Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;

            }


        OnClean:

            if (xstr != "")
            {
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, xstr, true);
            }
            return xstr;
        }



        /// <summary>
        /// Any earlier modeler case is terminated first, and a failure there is shown and logged
        /// but does not stop the open.
        /// </summary>
        public static string OpenAMModelForRTOMode(ref IEngModel xModel, ref int ostat)
        {
            string xstr = "";
            string sMess;

            IModelRunCallBackAgent CallBack = null;
			string sFileToOpen;			
            bool bWriteLog = true;
			short iCxsCaseID = 0;
			bool bAutoConnect=false;
			
			try
			{

                                               
				xstr = TerminateAMCase((APModel)xModel);
				if (xstr != "")
				{
					sMess = xstr + "\r\n";
					// Cleared so that a failure from TerminateAMCase is not returned to the
					// caller.
					xstr = "";
                    MessageToClientPanels(sMess);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMess, true);

                }

                InitializeModelWatchDogCount(xModel.ModelName, xModel.WatchDog);
                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.BeforeCreatingApwnDocument);
				
				// A failure here sets ostat and is shown and logged, but xstr is cleared, so the
				// caller sees it only through ostat.
				xstr = SetUpAMObj(ref xModel, "0", ref CallBack, out sFileToOpen,  ref bWriteLog, true, ref bAutoConnect, ref iCxsCaseID);
                if (xstr != "")
                {
                    ostat = (int)OP_ErrorValueEnum.enumAPlusUndefinedError;
                    sMess = xstr + "\r\n";
                    xstr = "";
                    MessageToClientPanels(sMess);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMess, true);
                    goto OnCleanUp;
                }
                

                // The flowsheet is cached on the model, and the variable getters and setter below
                // read through it.
                xModel.AMFlowsheet = ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Flowsheet;
                if (AppContentBase.m_MessageLevel == AppContentBase.ALL_MSG_LEVEL)
                    MessageToClientPanels(Resources.AfterModelFileIsOpened);


			}
			catch (System.Exception e)
			{
				xstr = e.Message + "\r\n" + e.StackTrace;				
			}
			
		OnCleanUp:
			if (xstr.Length > 0)
				xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name  + "." + MethodInfo.GetCurrentMethod().ToString();
			return xstr;
		}

        /// <summary>
        /// Closes and quits the modeler object if one exists, clears the model's modeler
        /// references, and then removes leftover modeler processes.
        /// </summary>
        public static string TerminateAMCase(APModel xModel)
        {
            string xstr = "";
            List<string> PostProcHashList=null;

            try
            {
                if (xModel.AMObj != null)
                {
                    // If CloseDocument or Quit throws, the references below stay set and no
                    // process cleanup happens, and only the error text is returned.
                    xModel.AMObj.CloseDocument(false);
                    xModel.AMObj.Quit();
                }

                xModel.AMObj = null;
                xModel.AMFlowsheet = null;
                xModel.CxsCase = null;

                // Process cleanup runs even when AMObj was already null, so a crashed session
                // still has its processes removed.
                AMModelUtils.CleanAMProcesses(xModel, ref PostProcHashList);

                DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName,
                    (ModelTypeEnum)xModel.ModelType, APlusRunType.APLUS_AM, xModel.RunModelInRTOMode);


            }
            catch (System.Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;
            }

            if (xstr.Length > 0)
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();

            return xstr;
        }

        /// <summary>
        /// Modeler counterpart of CleanAPMainForRTO, acting on m_RunningModel. It returns "" at
        /// once when there is none.
        /// </summary>
        public static string CleanAUForRTO(ModelTypeEnum iModelType, bool bSetEOKillFlag)
        {
            string xstr = "";
            string modelName = "";
            try
            {
                if (m_RunningModel == null)
                    goto OnClean;                

                // An error from TerminateAMCase does not stop the rest of the teardown. It is kept
                // in xstr and logged at the end.
                xstr = TerminateAMCase((APModel)m_RunningModel);

                modelName = m_RTOModelName;

                // Builds the process path from the running model's folder but with m_RTOModelName
                // as the model name.
                DeleteModelProcesses(System.IO.Path.Combine(m_RunningModel.OnDirModelFolder, modelName), modelName,
                    iModelType, APlusRunType.APLUS_AM, true);


                if (bSetEOKillFlag)
                    m_EO_Killed = true;

                InitGlobalRunningStatus();
                m_RunningModel.RTOInitialized = false;

            }
            catch (Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;

            }


        OnClean:

            if (xstr != "")
            {
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, xstr, true);
            }
            return xstr;
        }

        /// <summary>
        /// Writes dVal to the variable in the cached flowsheet, in the variable's model units, and
        /// returns any exception as text.
        /// </summary>
        public static string SetValueForAMVariable(IEngModel xModel, AOLVar xVar, double dVal)
        {
            string xstr = "";

            try
            {
                SetAUVariableValueWithUnit(xVar, xModel.AMFlowsheet, xVar.UnitsInModel, dVal);
            }
            catch (Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;

            }
            if (xstr != "")
            {
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return xstr;
        }

        /// <summary>
        /// Resolves the variable by its modeler-format name on the cached flowsheet and reads its
        /// upper bound through a late-bound call. dVal stays AppContentBase.UNDEF on any failure,
        /// including a flowsheet that was never cached.
        /// </summary>
        public static string GetUpperForAMVariable(IEngModel xModel, AOLVar xVar,
            out double dVal)
        {
            string xstr = "";
            dVal = AppContentBase.UNDEF;
            try
            {
                dynamic obj = xModel.AMFlowsheet.Resolve(xVar.NameInAMFormat);

                string xUnit;
                // Variables marked AOL_ANY are read with an empty unit string. All others are read
                // in UnitsInModel.
                if (xVar.VariableUnits == (int)VariableUnits.AOL_ANY)
                    xUnit = "";
                else
                    xUnit = xVar.UnitsInModel;

                dVal = obj.Upper(xUnit);

            }
            catch (Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;

            }
            if (xstr != "")
            {
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return xstr;
        }

        /// <summary>
        /// Same steps as GetUpperForAMVariable but reads the lower bound. It has the same UNDEF
        /// fallback and the same empty unit string for AOL_ANY variables.
        /// </summary>
        public static string GetLowerForAMVariable(IEngModel xModel, AOLVar xVar, out double dVal)
        {
            string xstr = "";
            dVal = AppContentBase.UNDEF;
            try
            {
                dynamic obj = xModel.AMFlowsheet.Resolve(xVar.NameInAMFormat);

                string xUnit;                
                if (xVar.VariableUnits == (int)VariableUnits.AOL_ANY)
                    xUnit = "";
                else
                    xUnit = xVar.UnitsInModel;

                dVal = obj.Lower( xUnit);

            }
            catch (Exception e)
            {
                xstr = e.Message + "\r\n" + e.StackTrace;

            }
            if (xstr != "")
            {
                xstr = xstr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return xstr;
        }



    }

        
}
