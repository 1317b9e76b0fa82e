/*
 * Static helpers that drive a modeler application through its automation object stored on an
 * IEngModel. RunAMPreOptScripts runs a "PreOpt" library script on the open flowsheet, and
 * GetEstimationState turns a numeric estimation status into a localized message. SetUpAMObj
 * prepares a fresh session: it shuts down any earlier application object and its processes,
 * creates a per-model working folder and launches the modeler on the model file. It stores the
 * resulting application object and process id on xModel and, if requested, attaches a case to the
 * running document. Launched processes are found by diffing a process scan taken just before
 * launch with one taken afterwards, and the difference is saved through AddProcessInfoToFile.
 * Errors come back as a non-empty returned string, while the ref flags (iFinishFlag,
 * bSuccessfulRun, bNotify) or the callback object tell the caller how the run ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AOLLocalization.Properties;
using AOLUtils;
using WelviNor;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Returns an empty string on success; otherwise it returns the exception text with its
        /// stack trace and the routine name, so callers test for "" rather than catching.
        /// </summary>
        public static string RunAMPreOptScripts(IEngModel xModel)
        {
            string sMsg = "";
            try
            {
                // IsAUModel selects the "Utilities" script library, and every other model uses the
                // "Modeler" library; both run the script named "PreOpt".
                if (xModel.IsAUModel)
                {
                    // Any exception here, including a null xModel or AMObj, reaches the outer
                    // catch and becomes the returned message.
                    xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Utilities", "PreOpt");
                    // The confirmation is written to the engine log and client panels only when
                    // the message level is STANDARD or higher.
                    if (m_MessageLevel >= Convert.ToInt16(MessageLevelEnum.STANDARD))
                    {
                        string sTmpMsg = Resources.AfterPreoptScript;
                        WriteEngineLog(sTmpMsg);
                        MessageToClientPanels(sTmpMsg);
                    }
                }
                else
                {
                    // Because this inner catch swallows everything, a failure in this branch, even
                    // a null AMObj, leaves sMsg empty and the method reports success.
                    try
                    {
                        xModel.AMObj.ActiveDocument.Flowsheet.InvokeLibraryScript("Modeler", "PreOpt");
                        if (m_MessageLevel >= Convert.ToInt16(MessageLevelEnum.STANDARD))
                        {
                            string sTmpMsg = Resources.AfterPreoptScript;
                            WriteEngineLog(sTmpMsg);
                            MessageToClientPanels(sTmpMsg);
                        }
                    }
                    catch (Exception) { }  //ignore error; Modeler is not available in A One Applications, while that will not cause ASPEN ONLINE NOT to run.  Instead of going against this as an error, and to save code, treat it as OK.
                }
            }
            catch (Exception ex2)
            {
                // Only failures from the IsAUModel branch, or from reading xModel itself, get
                // here.
                sMsg = ex2.Message + "\r\n" + ex2.StackTrace;
            }
            if (sMsg != "")
            {
                // The routine name is appended only to a real error, so an empty string still
                // means success.
                sMsg = sMsg + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        /// <summary>
        /// Maps codes 0 to 8 and 255 to their messages, and any other value to Unknown; for example
        /// iState = 7 gives StoppedAtMaximumNumberOfIterations and iState = 9 gives Unknown. Unlike
        /// the other helpers, an error here is thrown rather than returned.
        /// </summary>
        public static string GetEstimationState(Int16 iState)
        {
            string sReturn = "";
            // Starting at Unknown means the value is already the fallback before the switch runs.
            string sMessTemp = Resources.Unknown;
            try
            {
                switch (iState)
                {
                    case 0:
                        sMessTemp = Resources.StillRunning;
                        break;
                    case 1:
                        sMessTemp = Resources.SolutionConvergence;
                        break;
                    case 2:
                        sMessTemp = Resources.RelativeFunctionConvergence;
                        break;
                    case 3:
                        sMessTemp = Resources.SolutionAndRelativeFunctionConvergence;
                        break;
                    case 4:
                        sMessTemp = Resources.AbsoluteFunctionConvergence;
                        break;
                    case 5:
                        sMessTemp = Resources.SingularConvergence;
                        break;
                    case 6:
                        sMessTemp = Resources.FalseConvergence;
                        break;
                    case 7:
                        sMessTemp = Resources.StoppedAtMaximumNumberOfIterations;
                        break;
                    case 8:
                        sMessTemp = Resources.NonSpecificErrorCondition;
                        break;
                    case 255:
                        sMessTemp = Resources.NotRun2;
                        break;
                    default:
                        sMessTemp = Resources.Unknown;
                        break;
                }
            }
            catch (Exception ex2)
            {
                sReturn = ex2.Message + "\r\n" + ex2.StackTrace;
            }
            // A captured error is rethrown as a plain Exception carrying the message, stack trace
            // and routine name, so callers never get a status text built from a failed lookup.
            if (sReturn.Length > 0)
            {
                sReturn = sReturn + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sReturn);
            }
            return sMessTemp;
        }

        /// <summary>
        /// Returns "" when the application object was created, or an error message otherwise. The
        /// failure branches below also set iFinishFlag to UNSUCCESSFUL_WITH_ERRORS, and most also
        /// set bSuccessfulRun to false. For a client other than "0", the caller is told either
        /// through bNotify (when bCalledByRunner) or directly through xNotifiedObject.SendMessage.
        /// Every early exit jumps to resumeLine so process bookkeeping and teardown still run.
        /// </summary>
        public static string SetUpAMObj(ref IEngModel xModel, string sClientID, ref IModelRunCallBackAgent xNotifiedObject, out string sAppType,  
                                              ref bool bSuccessfulRun, bool bCalledByRunner, ref bool bNotify, ref Int16 iFinishFlag)
        {
            string sReturn = "";
            string sModelFolder;
            string sModelFileName = "";
            string sAspenAMLockFile;
            // iStep records how far setup got and is reported as "EI=" in the exception message;
            // for example, a failure while setting WorkingFolder reports EI=11.
            Int16 iStep = 0;
            List<String> sArrProcessNames;
            object objmodel = null;
            string sAppName = "";
            ModelTypeEnum eModelType;
            string sTempFileName = "";

            // These two lists are filled in parallel by LaunchAMModelAndGetObject, so the process
            // id at index j belongs with the name at index j when both are added to dicDiff after
            // launch.
            var ChangedUserDict = new List<int>();
            var ChangedUserName = new List<string>();
            int iPid = 0;

            Dictionary<int, ATProcessInfo> dicDiff = null;

            string sProcessScanBeforeFile = "";
            string sProcessScanAfterFile = "";
            // Set only once the before-launch scan file exists, so the after-scan and diff at
            // resumeLine run only when a launch was attempted.
            bool bLogFirstProcessScan = false;

            // The out parameter is assigned up front because early gotos can leave the method
            // before GetAMAppType sets it.
            sAppType = "";

            try
            {
                iStep = 1;

                sModelFileName = xModel.ModelName;
                eModelType = (ModelTypeEnum)xModel.ModelType;

                // With case attachment on, the running application for this client is closed
                // before anything else is set up.
                if (xModel.NeedToAttachCxsToCase)  //has attachment option be turned on, we need to clean up the process first
                {
                    CloseAMApp(xModel, sClientID);
                }

                // PLANTWIDE models keep their full name in the folder name, while others drop the
                // extension; for example, model "Reactor.xyz" gives folder "AM_Reactor" under
                // OnDirModelFolder.
                if (eModelType == ModelTypeEnum.PLANTWIDE)
                {
                    sTempFileName = sModelFileName;
                }
                else
                {
                    sTempFileName = Path.ChangeExtension(sModelFileName, null);
                }
                sModelFolder = Path.Combine(xModel.OnDirModelFolder, "AM_" + sTempFileName);
                iStep = 2;
                if (!Directory.Exists(sModelFolder))
                {
                    Directory.CreateDirectory(sModelFolder);
                }
                iStep = 3;
                string sFullModelFileName = Path.Combine(xModel.OnDirModelFolder, sModelFileName);
                // An application object left from an earlier run is shut down and dropped, so the
                // new launch never reuses it.
                if (xModel.AMObj != null)
                {
                    iStep = 4;
                    xModel.AMObj.CloseDocument(false);
                    xModel.AMObj.ClearApplicationData();
                    xModel.AMObj.Quit();
                }
                xModel.AMObj = null;

                DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.RUN, xModel.RunModelInRTOMode);

                iStep = 5;
                // A missing model file stops setup. For client "0", the termination text goes to
                // the panels instead of to a callback.
                if (!File.Exists(sFullModelFileName))
                {
                    iFinishFlag = Convert.ToInt16(InternalStatusCodeEnum.UNSUCCESSFUL_WITH_ERRORS);
                    sReturn = string.Format(Resources.ErrorDoesNotExist, sFullModelFileName);
                    MessageToClientPanels(sReturn);
                    MessageUtils.WriteEngineLog(sReturn, m_fnEngine, m_MaxLogFileSize);
                    if (sClientID != "0")
                    {
                        sReturn = string.Format(Resources.ClientRunTerminatedWithError, " ", sClientID);
                        MessageUtils.WriteEngineLog(sReturn, m_fnEngine, m_MaxLogFileSize);
                        // When called by the runner, only bNotify is set and the caller sends the
                        // notification; otherwise it is sent here with the finish flag as an int.
                        if (bCalledByRunner)
                        {
                            bNotify = true;
                        }
                        else
                        {
                            xNotifiedObject.SendMessage(sModelFileName, "", Convert.ToInt32(iFinishFlag));
                        }
                    }
                    else
                    {
                        sReturn = string.Format(Resources.Client0RunTerminatedWithError, " ");
                        MessageUtils.WriteEngineLog(sReturn, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sReturn);
                    }
                    goto resumeLine;
                }
                iStep = 6;
                // GetAMAppType and GetAMAppName report problems as non-empty strings, and any such
                // string becomes this method's result.
                sReturn = AMModelUtils.GetAMAppType(eModelType, out sAppType);
                if (sReturn != "")
                {
                    goto resumeLine;
                }

                sReturn = AMModelUtils.GetAMAppName(eModelType, out sAppName);
                if (sReturn != "")
                {
                    goto resumeLine;
                }
                MessageToClientPanels(string.Format(Resources.OpeningModel2, sAppType, sModelFileName));
                iStep = 7;
                // Resolves the version-specific application name; an empty result means no
                // compatible installed version and is handled at step 8.
                sAppName = VersionHelper.GetACMAppName(sAppName, VersionHelper.InternalVersion);
                if (m_MessageLevel >= Convert.ToInt16(MessageLevelEnum.STANDARD))
                {
                    WriteEngineLog(string.Format(Resources.AppNameInternalVersion, sAppName, VersionHelper.InternalVersion));
                    MessageToClientPanels(string.Format(Resources.AppNameInternalVersion, sAppName, VersionHelper.InternalVersion));
                }
                iStep = 8;
                if (sAppName == "")
                {
                    sReturn = string.Format(Resources.ModelFailedToOpenDueToIncompatibleACMACMRelatedProductVersion, sAppType, sModelFileName);
                    MessageToClientPanels(sReturn);
                    WriteEngineLog(sReturn);
                    iFinishFlag = Convert.ToInt16(InternalStatusCodeEnum.UNSUCCESSFUL_WITH_ERRORS);
                    bSuccessfulRun = false;
                    if (sClientID != "0")
                    {
                        if (bCalledByRunner)
                        {
                            bNotify = true;
                        }
                        else
                        {
                            xNotifiedObject.SendMessage(sModelFileName, "", Convert.ToInt32(iFinishFlag));
                        }
                    }
                    goto resumeLine;
                }

                iStep = 9;
                // Removes a stale working-directory registry value when its folder no longer
                // exists; a returned error aborts setup.
                sReturn = AMModelUtils.DeleteAMWorkingDirectoryRegValueIfFolderDoesNotExist(eModelType);
                if (sReturn != "")
                {
                    goto resumeLine;
                }
                // The lock file in the model's working folder is removed before launching.
                sAspenAMLockFile = Path.Combine(sModelFolder, "AspenAMLock.aml");
                if (File.Exists(sAspenAMLockFile))
                {
                    File.Delete(sAspenAMLockFile);
                }
                if (!File.Exists(sAspenAMLockFile))
                {
                    iStep = 10;
                    // Old modeler and model processes are cleared before the "before" scan, so the
                    // later diff shows only what this launch starts.
                    AMModelUtils.CleanAMProcesses(eModelType, sFullModelFileName, out sArrProcessNames);
                    DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.RUN, xModel.RunModelInRTOMode);
                    GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.RUN, true, out sProcessScanBeforeFile);
                    bLogFirstProcessScan = true;
                    // On success objmodel holds the opened document, and the id lists hold extra
                    // processes reported by the launch helper.
                    sReturn = AMModelUtils.LaunchAMModelAndGetObject(eModelType, sFullModelFileName, out objmodel, out ChangedUserDict, out ChangedUserName);
                    if (sReturn != "")
                    {
                        goto resumeLine;
                    }
                    // The application is reached through the document, and its processId becomes
                    // xModel.PID, which the diff at resumeLine relies on.
                    xModel.AMObj = (AspenUtilities)((IAspenModelerDocument)objmodel).Application;
                    iPid = (int)xModel.AMObj.processId;
                    xModel.PID = iPid;
                    xModel.OnSuccessfulModelOpen();
                    // Shown only when the service runs through the UI.
                    if (AOLServiceType == AOLServiceRunnerEnum.VIAUI)
                    {
                        xModel.AMObj.Visible = true;
                    }
                    iStep = 11;
                    ((WelviNor.IAspenModeler)xModel.AMObj.Application).WorkingFolder = sModelFolder;
                    iStep = 12;
                    if (m_MessageLevel >= Convert.ToInt16(MessageLevelEnum.STANDARD))
                    {
                        MessageToClientPanels(string.Format(Resources.WorkingFolder, ((WelviNor.IAspenModeler)xModel.AMObj.Application).WorkingFolder));
                    }
                    iStep = 13;
                    // objmodel is replaced by ActiveDocument, and this is the value the null check
                    // at step 16 tests.
                    objmodel = xModel.AMObj.ActiveDocument;
                    iStep = 14;
                }
                else
                {
                    sReturn = string.Format(Resources.IsOpenAlreadyOutsideAspenOnLineUnableToProceedFurther, sAppType);
                    MessageToClientPanels(sReturn);
                    WriteEngineLog(sReturn);
                    iFinishFlag = Convert.ToInt16(InternalStatusCodeEnum.UNSUCCESSFUL_WITH_ERRORS);
                    bSuccessfulRun = false;
                    if (sClientID != "0")
                    {
                        if (bCalledByRunner)
                        {
                            bNotify = true;
                        }
                        else
                        {
                            xNotifiedObject.SendMessage(sModelFileName, "", Convert.ToInt32(iFinishFlag));
                        }
                    }
                    goto resumeLine;
                }
                iStep = 15;
                if (AOLServiceType == AOLServiceRunnerEnum.VIAUI)
                {
                    xModel.AMObj.Visible = true;
                }
                iStep = 16;
                // A null active document is treated as a failed open, with the same reporting as
                // the other failure branches.
                if (objmodel == null)
                {
                    sReturn = string.Format(Resources.ModelFailedToOpen, sAppType, sModelFileName);
                    MessageToClientPanels(sReturn);
                    WriteEngineLog(sReturn);
                    iFinishFlag = Convert.ToInt16(InternalStatusCodeEnum.UNSUCCESSFUL_WITH_ERRORS);
                    bSuccessfulRun = false;
                    if (sClientID != "0")
                    {
                        if (bCalledByRunner)
                        {
                            bNotify = true;
                        }
                        else
                        {
                            xNotifiedObject.SendMessage(sModelFileName, "", Convert.ToInt32(iFinishFlag));
                        }
                    }
                    goto resumeLine;
                }
                else
                {
                    MessageToClientPanels(sAppType + string.Format(Resources.ModelOpened, sModelFileName));
                }

                // The case is attached to the running document using the full model path.
                if (xModel.NeedToAttachCxsToCase)
                {
                    xModel.CxsCase = new AspenTech.AspenCxs.CxsCase();
                    xModel.CxsCase.CaseFilePath = sFullModelFileName;
                    xModel.CxsCase.AttachToRunningCase(objmodel);
                }
                iStep = 17;
            }
            catch (Exception ex2)
            {
                // The message carries the model name and the last iStep reached, then control
                // falls through to resumeLine like the early exits.
                sReturn = ex2.Message + "\r\n" + ex2.StackTrace;
                sReturn = sReturn + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString() + "  " + Resources.ModelName + "=" + sModelFileName + "  EI=" + iStep.ToString();
                WriteEngineLog(sReturn);
            }

        // Reached on success, after every early exit, and after an exception; sReturn tells which.
        resumeLine:

            if (bLogFirstProcessScan)
            {
                // The second scan, diffed against the first, yields the processes that appeared
                // during launch, keyed by process id.
                GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.RUN, false, out sProcessScanAfterFile);
                DiffProcessFiles(m_ProcessUserName,
                                 xModel.ModelName,
                                 sProcessScanBeforeFile,
                                 sProcessScanAfterFile,
                                 (ModelTypeEnum)xModel.ModelType,
                                 APlusRunType.RUN,
                                 out dicDiff);

                //The actual process id discovered by process scanner may not match the one captured by processId.  If xModel.PID is valid but does not get captured by process scanner, it is logged and added below - 258340-B
                if (xModel.PID > 0 && !dicDiff.ContainsKey(xModel.PID))
                {
                    // The PID reported by the application is logged if the scan missed it.
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, FileNames.ASPENMODELER + " " + string.Format(Resources.ProcessIDNotCapturedByProcessScanningWillBeAdded, xModel.PID.ToString()), true);
                }

                // Scanned entries with the modeler's process name are dropped, and the reported
                // PID is added back below, so the PID from the application object is the one
                // recorded under that name.
                RemoveProcessByProcessName(ref dicDiff, FileNames.ASPENMODELER);

                if (xModel.PID > 0 && !dicDiff.ContainsKey(xModel.PID))
                {
                    ATProcessInfo oInfo = new ATProcessInfo(FileNames.ASPENMODELER, xModel.PID, EngineDLLAppContent.m_ProcessUserName, xModel.ModelName, "");
                    dicDiff.Add(xModel.PID, oInfo);
                }
                //Seems ACM hosted a zombie EXE internally and that one is reported by the code above, while the one really got launched is another - 258340-E
                for (int j = 0; j < ChangedUserDict.Count; j++)
                {
                    if (!dicDiff.ContainsKey(ChangedUserDict[j]))
                    {
                        ATProcessInfo oInfo = new ATProcessInfo(ChangedUserName[j], ChangedUserDict[j], EngineDLLAppContent.m_ProcessUserName, xModel.ModelName, "");
                        dicDiff.Add(ChangedUserDict[j], oInfo);
                    }
                }

                // The final set of process ids is saved for this model.
                AddProcessInfoToFile(dicDiff);

                try
                {
                    // Scan files are temporary; deletion errors are ignored so they cannot replace
                    // the setup result.
                    if (File.Exists(sProcessScanBeforeFile))
                        File.Delete(sProcessScanBeforeFile);
                }
                catch { }

                try
                {
                    if (File.Exists(sProcessScanAfterFile))
                        File.Delete(sProcessScanAfterFile);
                }
                catch { }
            }

            // On any failure the application is quit and its automation object released, and PID
            // is reset to 0 so no stale process id stays on the model.
            if (sReturn != "")
            {
                if (xModel.AMObj != null)
                {
                    xModel.AMObj.ClearApplicationData();
                    xModel.AMObj.Quit();
                    // ReleaseComObject returns the remaining reference count, so the loop releases
                    // until it reaches zero before the field is cleared.
                    do
                    {
                    } while (Marshal.ReleaseComObject(xModel.AMObj) != 0);
                    xModel.AMObj = null;
                }

                iPid = 0;
                xModel.PID = iPid;
            }
            if (sReturn.Length > 0)
            {
                // The routine name is appended to every failure message, including ones that
                // already contain it from the catch block.
                sReturn = sReturn + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sReturn;
        }
    }
}
