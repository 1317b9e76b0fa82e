/*
 * Builds and maintains the engine's CIMIO tag lists, runtime configuration files and daily model
 * schedule, using the shared tag, variable and model tables held on AppContentBase and this class.
 * SetIOForSM registers tags into two CIMIO lists and then resolves them, and SetReadIgnore flags
 * every tag that other tags or variables point at as outputs. When CIMIO is disabled,
 * InitializeTagValuesByTestValues seeds tag values from their test values instead. StopEngineB,
 * GetNewEngRTConfigFiles and ShouldReLoad stop the models, replace the EngRTConfig files and
 * decide from file times and the database change time whether a reload is due.
 * GenScheduleListWithCn expands each model's fixed times and intervals into one sorted day list,
 * and each string-returning method reports failure as non-empty text with the routine name
 * appended.
 */
using Properties = AOLLocalization.Properties;
using AOLUtils;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {

        /// <summary>
        /// Checks readiness, starts list 7 (paired with the read-list messages) and list 8 (paired
        /// with the write-list messages), sorts each tag into at most one list by type, then
        /// resolves list 8 before list 7. It returns "" on success, and the first non-empty error
        /// text ends the run at LFin. ostat is overwritten by every add and resolve call, so it
        /// holds the status of the last of these calls that ran.
        /// </summary>
        static string SetIOForSM(out int ostat)
        {
            // elval is filled only by the two StartCIMIOList calls; its last value is the one
            // copied into ostat after the write-list resolve when it is non-zero.
            int elval = 0;
            ostat = 0;

            string errMsg = "";
            try
            {
                List<string> lstProgIDsOfEngSpecialRTDatas;
                // The readiness check must pass before either list is started. The ProgID list it
                // returns is not used later in this method.
                errMsg = CheckPDBackupReadinessForEXIORDSMEXIOWRSM(out lstProgIDsOfEngSpecialRTDatas);
                if (errMsg != "")
                {
                    goto LFin;
                }

                // The SL and RL failure flags are passed by ref here so the start call can set
                // them. Later add calls receive the SL flag by value and can only read it, while
                // RL and AI stay by ref.
                errMsg = StartCIMIOList(7, m_EXIORDSM_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORInitializingIOReadListReturnedCode, ref m_EXIORDSM_SL_Failed, ref m_EXIORDSM_RL_Failed, out elval);
                if (errMsg != "")
                {
                    goto LFin;
                }
                errMsg = StartCIMIOList(8, m_EXIOWRSM_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORInitializingIOWriteListReturnedCode, ref m_EXIOWRSM_SL_Failed, ref m_EXIOWRSM_RL_Failed, out elval);
                if (errMsg != "")
                {
                    goto LFin;
                }


                // Tags are taken in the order of m_lstTIDOfTagInEng. A TID missing from
                // m_dicTIDTagInEng throws, and the catch below turns that into errMsg.
                for (int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
                {
                    string tiditems = AppContentBase.m_lstTIDOfTagInEng[i];
                    TagInEng tag = AppContentBase.m_dicTIDTagInEng[tiditems];
                    string tidstr = tag.TID.ToString();
                    string hDevice = tag.CIMIODevice;
                    Int16 itags = (Int16)(tag.TagType);
                    switch (itags)
                    {
                        case (Int16)TagTypeEnum.eTagInDCS:
                            {
                                // A DCS tag with no device name is only logged. It still goes on
                                // to the read-list step unless the filter below skips it.
                                if (hDevice == "")
                                {
                                    WriteEngineLog(string.Format(
                                    Properties.Resources.ServerErrorDCSTagDoesNotHaveCIMIODeviceName, tag.Name));
                                }

                                // Averaged, steady-state-span and trended DCS tags are left out of
                                // the read list, and goto LNext jumps to the end of this
                                // iteration.
                                if (tag.AveragePeriod > 0 || tag.SSTimeSpan > 0 || tag.TrendOn)
                                {
                                    // ignore these tags
                                    goto LNext;
                                }


                                // A non-empty error ends the whole routine, so later tags are not
                                // added and neither list is resolved.
                                errMsg = AddItemToCIMIOList(7, tag.TID, tag.Name, m_EXIORDSM_PDBackupStatus, "SetIO: " + Properties.Resources.ErrorAddingToIOReadListReturnedCode, m_EXIORDSM_SL_Failed, ref m_EXIORDSM_RL_Failed, ref m_EXIORDSM_AI_Failed, out ostat);
                                if (errMsg != "" || elval != 0)
                                {
                                    goto LFin;
                                }

                                break;
                            }
                        // AI tags and both constraint output types are placed in neither list.
                        case (Int16)TagTypeEnum.eTagInAI:
                        case (Int16)TagTypeEnum.eTagOutLimitConstraint:
                        case (Int16)TagTypeEnum.eTagOutFixedValueConstraint:
                            {
                                break;
                            }

                        default:
                            {
                                // Any other tag type joins list 8 only when OutPutToIMD is set;
                                // otherwise it is in neither list.
                                if (tag.OutPutToIMD)
                                {
                                    errMsg = AddItemToCIMIOList(8, tag.TID, tag.Name, m_EXIOWRSM_PDBackupStatus, AOLLocalization.Properties.Resources.ErrorAddingToIOWriteListReturnedCode, m_EXIOWRSM_SL_Failed, ref m_EXIOWRSM_RL_Failed, ref m_EXIOWRSM_AI_Failed, out ostat);
                                    if (errMsg != "" || elval != 0)
                                    {
                                        goto LFin;
                                    }

                                    if (errMsg != "" || elval != 0)
                                    {
                                        goto LFin;
                                    }

                                    // For float outputs, a limit beyond ±9.999e19 only adds a
                                    // warning to the log. For example, ULimit 1e20 is above
                                    // 9.999e19 and is logged, but the tag stays in list 8.
                                    if ((Int16)(tag.ValueDataType) == (Int16)TagValueTypeEnum.FloatData)
                                    {
                                        if (tag.LLimit < -9.999e19 || tag.ULimit > 9.999e19)
                                        {
                                            WriteEngineLog(
                                            string.Format(
                                            Properties.Resources.WarningEventOccurredInSetupServerProcedureTagIsAIMSOutputTagWithoutUpperOrLowerLimit, tag.Name));
                                        }
                                    }
                                }

                                break;
                            }
                    }

                    // Jump target for the skip from the DCS branch. The empty statement gives the
                    // label something to mark.
                    LNext:
                    ;
                }

                // The write list is resolved first, with separate fatal and nonfatal message
                // texts. A non-zero elval replaces the status this call leaves in ostat.
                errMsg = ResolveCIMIOList(8, m_EXIOWRSM_PDBackupStatus, "SetIO: " + AOLLocalization.Properties.Resources.ErrorResolvingWriteListReturnedCode, "SetIO: " + AOLLocalization.Properties.Resources.NonfatalErrorResolvingWriteListReturnedCode, m_EXIOWRSM_SL_Failed, ref m_EXIOWRSM_RL_Failed, out ostat);
                if (elval != 0)
                {
                    ostat = elval;
                }

                if (errMsg != "")
                {
                    goto LFin;
                }
                // This runs only when the write-list resolve returned no error text. Its status
                // replaces whatever ostat held, so the caller sees the read-list result.
                errMsg = ResolveCIMIOList(7, m_EXIORDSM_PDBackupStatus, AOLLocalization.Properties.Resources.SetIOErrorResolvingReadListReturnedCode, AOLLocalization.Properties.Resources.SetIONonfatalErrorResolvingReadListReturnedCode, m_EXIORDSM_SL_Failed, ref m_EXIORDSM_RL_Failed, out ostat);
            }
            catch (Exception ex2)
            {
                // Exceptions become message plus stack trace, so the caller always gets text
                // rather than a throw.
                errMsg = ex2.Message + "\r\n" + ex2.StackTrace;
            }

            // Common exit for every path: success, early error and exception.
            LFin:
            ;

            if (errMsg != "")
            {
                // Appends the declaring type and method signature so a logged error shows which
                // routine failed.
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return errMsg;
        }





       


        /// <summary>
        /// Runs only when AppContentBase.m_DisableCimio is non-zero. It collects every tag that has
        /// a device name and an ENABLED test value, then sends them to m_DMaster in one batch of
        /// (TID, test value as float, TestValueChar), in m_lstTIDOfTagInEng order. It returns ""
        /// when CIMIO is enabled, when no tag qualifies, or when the batch call succeeds.
        /// </summary>
        static string InitializeTagValuesByTestValues()
        {
            string errmsg = "";
            try
            {
                if (AppContentBase.m_DisableCimio == 0)
                {
                    //init by test values only if CIMIO IO lists are disabled
                    goto LFin;
                }

                List<Tuple<string, float, string>> tagsToInit = new List<Tuple<string, float, string>>();
                for (int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
                {
                    TagInEng tag = AppContentBase.m_dicTIDTagInEng[AppContentBase.m_lstTIDOfTagInEng[i]];
                    var dcsProgId = tag.CIMIODevice;
                    // A device of "None" in any letter case counts the same as no device. The
                    // Abs(ENABLED - status) == 0 test holds only when TestValueStatus equals
                    // ENABLED.
                    if (!string.IsNullOrEmpty(dcsProgId) &&
                        string.Compare(dcsProgId, "None", true) != 0 &&
                        (Int16)System.Math.Abs((Int16)TagInEng.TestValueStatusEnum.ENABLED - tag.TestValueStatus) == 0
                        )
                    {
                        tagsToInit.Add(new Tuple<string, float, string>(AppContentBase.m_lstTIDOfTagInEng[i], Convert.ToSingle(tag.TestValue), tag.TestValueChar));
                    }
                }
                // An empty batch skips the m_DMaster call entirely, and errmsg stays "".
                if (tagsToInit.Count > 0)
                {
                    errmsg = AppContentBase.m_DMaster.InitializeTagValueByTestValue(tagsToInit);
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            LFin:
            ;

            if (errmsg != "")
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return errmsg;
        }


        /// <summary>
        /// Clears DCSReadIgnore on every engine tag, then sets it to 1 on each tag another tag or
        /// variable references as an output. The clearing pass must come first, so a tag that is no
        /// longer referenced loses its flag. A TID of zero or less means no reference. A positive
        /// TID that is missing from m_dicTIDTagInEng throws; flags set before that point keep their
        /// values and the error is returned as text.
        /// </summary>
        public static string SetReadIgnore()
        {
            string errmsg = "";
            try
            {
                for (int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
                {
                    string tagtid = AppContentBase.m_lstTIDOfTagInEng[i];
                    var tagintagineng = AppContentBase.m_dicTIDTagInEng[tagtid];
                    tagintagineng.DCSReadIgnore = 0;
                }
                for (int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
                {
                    string tagtid = AppContentBase.m_lstTIDOfTagInEng[i];
                    TagInEng tagintagineng = AppContentBase.m_dicTIDTagInEng[tagtid];
                    int TID;
                    TID = tagintagineng.AvgOutTID;
                    if (TID > 0)
                    {
                        // Keys are the TID as text, so AvgOutTID 42 marks the tag stored under
                        // "42".
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }

                    TID = tagintagineng.SSOutTID;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                }

                // For each variable, twelve fields are checked in turn, from TargetTag through
                // DMCPUpdateFlag, and each positive one marks its tag. A tag named by several
                // fields or variables is simply set to 1 again.
                for (int i = 0; i < AppContentBase.m_lstVID.Count; i++)
                {
                    string tagvid = AppContentBase.m_lstVID[i];
                    AOLVar aolvar = AppContentBase.m_dicVIDVar[tagvid];
                    int TID = 0;
                    TID = aolvar.TargetTag;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.RTOResultsValue;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.FCaseOutTag;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.ShadowPrice;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.ActiveConstraint;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.RTOResultsMove;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.ImplFlag;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.ImplMove;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.ImplTarget;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.CtrlLastUpdateTime1;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.CtrlLastUpdateTime2;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                    TID = aolvar.DMCPUpdateFlag;
                    if (TID > 0)
                    {
                        AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore = 1;
                    }
                }
                for (int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
                {
                    string tagtid = AppContentBase.m_lstTIDOfTagInEng[i];
                    TagInEng tag = AppContentBase.m_dicTIDTagInEng[tagtid];
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errmsg != "")
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return errmsg;
        }
        /// <summary>
        /// Terminates every model in m_dicMIDAPModel and cleans up its non-RTO processes. Unless
        /// this is a pre-reload stop, it also calls CleanUpForRTO. Errors go to the engine log
        /// instead of being returned.
        /// </summary>
        public static void StopEngineB(bool bPreReloading, bool bInitGlobalStatus)
        {
            // Starts as null and is passed by ref to each cleanup call, so one command list can be
            // built and shared across all models.
            List<string> lstCommands = null;
            string errmsg = "";
            try
            {
                foreach (APModel aplm in m_dicMIDAPModel.Values)
                {
                    aplm.TerminateApp();
                    ModelUtils.CleanNonRTOModelProcesses(aplm, bPreReloading, ref lstCommands);
                }
                // A pre-reload stop skips CleanUpForRTO but still reaches the status reset at
                // LFin.
                if (bPreReloading == true)
                {
                    goto LFin;
                }




                errmsg = CleanUpForRTO(bInitGlobalStatus);
            }

            catch (Exception aex2)
            {
                errmsg = aex2.Message + "\r\n" + aex2.StackTrace;
            }

            LFin:
            ;
            // Runs on every path, including the pre-reload exit and after an exception, whenever
            // bInitGlobalStatus is set.
            if (bInitGlobalStatus)
            {
                InitGlobalRunningStatus();
            }
            if (errmsg != "")
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, errmsg, true);
            }
        }


        /// <summary>
        /// Replaces the engine's runtime config data and log files. First it unloads the client GUI
        /// and closes the config connection, then it deletes the current files. It uses the staged
        /// _Next pair when both staged files exist, or otherwise asks m_AOLDCOM to copy from the
        /// SSD config, and finally reopens the connection. It returns "" on success.
        /// </summary>
        public static string GetNewEngRTConfigFiles()
        {
            string errmsg = "";
            bool bLocked = false;
            bool bSrvAppRenamedToLocked = false;
            try
            {
                // The GUI is unloaded and m_CliRTGUIUnloaded set before anything else, so the
                // later steps run with the GUI already down.
                UnloadCliRTGUI();
                m_CliRTGUIUnloaded = true;

                // If closing the connection fails, nothing is deleted or copied.
                errmsg = CloseEngRTCfgDBCn();
                if (errmsg != "")
                {
                    goto LFin;
                }

                try
                {
                    // A failed delete is ignored here. The overwriting copy below replaces the
                    // file anyway, and the m_AOLDCOM branch is left to deal with whatever remains.
                    if (System.IO.File.Exists(AppContentBase.m_EngRTConfigDataFilePathName) == true)
                    {
                        System.IO.File.Delete(AppContentBase.m_EngRTConfigDataFilePathName);
                    }
                }
                catch (Exception aex)
                {
                }

                try
                {
                    if (System.IO.File.Exists(AppContentBase.m_EngRTConfigLogFilePathName) == true)
                    {
                        System.IO.File.Delete(AppContentBase.m_EngRTConfigLogFilePathName);
                    }
                }
                catch (Exception aex)
                {
                }

                // Both staged files must exist. If only one is present, the m_AOLDCOM copy is used
                // instead.
                if (System.IO.File.Exists(AppContentBase.m_EngRTConfigDataFilePathName_Next) == true && System.IO.File.Exists(AppContentBase.m_EngRTConfigLogFilePathName_Next) == true)
                {
                    // Waits on the two _Next locker files. When it reports bLocked, the flag below
                    // makes LFin delete the SSD_Next locker file if the swap does not finish.
                    errmsg = AppContentBase.WaitForLokcerFileToDisappear(AppContentBase.SSD_Next_LockerFilePathName, AppContentBase.Engine_Next_LockerFilePathName, out bLocked);
                    if (errmsg != "")
                    {
                        goto LFin;
                    }
                    if (bLocked)
                    {
                        bSrvAppRenamedToLocked = true;
                    }
                    // Two-second pauses come before and after the copies, so each staged swap
                    // takes at least four seconds. Both copies overwrite their targets.
                    Thread.Sleep(2000);
                    System.IO.File.Copy(AppContentBase.m_EngRTConfigDataFilePathName_Next, AppContentBase.m_EngRTConfigDataFilePathName, true);
                    System.IO.File.Copy(AppContentBase.m_EngRTConfigLogFilePathName_Next, AppContentBase.m_EngRTConfigLogFilePathName, true);
                    Thread.Sleep(2000);
                    // Staged files are deleted after copying so the next call does not copy the
                    // same pair again. Delete failures are ignored.
                    try {
                    if (System.IO.File.Exists(AppContentBase.m_EngRTConfigDataFilePathName_Next) == true)
                    {
                        System.IO.File.Delete(AppContentBase.m_EngRTConfigDataFilePathName_Next);
                    }
                    }
                    catch (Exception aex)
                    {

                    }
                    try
                    {
                        if (System.IO.File.Exists(AppContentBase.m_EngRTConfigLogFilePathName_Next) == true)
                        {
                            System.IO.File.Delete(AppContentBase.m_EngRTConfigLogFilePathName_Next);
                        }
                    }
                    catch (Exception aex)
                    {

                    }
                    // The flag is cleared only when this step completes without throwing. The
                    // SSD_Next locker deletion at LFin therefore happens only when an earlier step
                    // failed or this delete threw.
                    try
                    {
                        if (System.IO.File.Exists(AppContentBase.Engine_Next_LockerFilePathName))
                        {
                            System.IO.File.Delete(AppContentBase.Engine_Next_LockerFilePathName);
                        }
                        bSrvAppRenamedToLocked = false;
                    }
                    catch (Exception aex)
                    {

                    }
                }
                else
                {
                    // Without a complete staged pair, the copy is left to m_AOLDCOM for the
                    // current project.
                    errmsg = m_AOLDCOM.CopySSDRTConfigToEngRTConfig(AppContentBase.ProjectName);
                }

                if (errmsg != "")
                {
                    goto LFin;
                }



                // The connection is reopened only after a successful copy; on any error it stays
                // closed.
                GetEngRTCfgDBCn();
            }
            catch (Exception aex2)
            {
                errmsg = aex2.Message + "\r\n" + aex2.StackTrace;
            }

            LFin:
            ;
            if (bSrvAppRenamedToLocked)
            {
                try
                {
                    if (System.IO.File.Exists(AppContentBase.SSD_Next_LockerFilePathName) == true)
                    {
                        System.IO.File.Delete(AppContentBase.SSD_Next_LockerFilePathName);
                    }
                    bSrvAppRenamedToLocked = false;
                }
                catch (Exception aex)
                {
                }
            }
            // A non-empty message gets the routine name appended before it is returned.
            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return errmsg;
        }








        /// <summary>
        /// Returns true when EngRTConfig is missing, when SSDRTConfig was written later than
        /// EngRTConfig, or when the two times are equal and the signal tags are not yet loaded. If
        /// the DBChange timestamp is newer than SSDRTConfig, it first raises SigResolveSS and waits
        /// for it to clear. Errors are logged and leave the result false.
        /// </summary>
        public static bool ShouldReLoad()
        {
            string errmsg = "";
           
            int iret2;
            bool bReLoad = false;


            double t2;
            double t5;
            double nDBChangedTime;
            double t1;
            // Set to 1 to request SSD resolution, and polled until it is no longer 1.
            float sSSDResolveFlag = 0;
            bReLoad = false;
            try
            {
                if (AppContentBase.m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: Config.MDB " + string.Format(AOLLocalization.Properties.Resources.PathName, m_ConfigDataFilePathName), true);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: SSDRTConfig.MDB " + string.Format(AOLLocalization.Properties.Resources.PathName, m_SSDRTConfigDataFilePathName), true);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: EngRTConfig.MDB " + string.Format(AOLLocalization.Properties.Resources.PathName, AppContentBase.m_EngRTConfigDataFilePathName), true);
                }
                if (System.IO.File.Exists(AppContentBase.m_EngRTConfigDataFilePathName) == false)
                {
                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: EngRTConfig.MDB " + string.Format(AOLLocalization.Properties.Resources.PathNameDoesNotExist, AppContentBase.m_EngRTConfigDataFilePathName), true);
                    }
                    bReLoad = true;
                }
                else
                {
                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: " + string.Format(AOLLocalization.Properties.Resources.GEngRTCfgPathNameExists, AppContentBase.m_EngRTConfigDataFilePathName), true);
                    }
                    // All times are OLE Automation dates (days as a double), so the comparisons
                    // below are plain number comparisons.
                    t5 = System.IO.File.GetLastWriteTime(m_SSDRTConfigDataFilePathName).ToOADate();
                    t2 = System.IO.File.GetLastWriteTime(AppContentBase.m_EngRTConfigDataFilePathName).ToOADate();
                    // A failure to read the DBChange timestamp is logged and ends the check with
                    // bReLoad still false, so no reload happens.
                    errmsg = SQLDBUtils.GetGlobalTimeStampByCN(RunInfoDBUtils.m_cnRunInfoDBSQL, "DBChange",  out nDBChangedTime);
                    t1 = System.IO.File.GetLastWriteTime(m_ConfigDataFilePathName).ToOADate();
                    AOLSigIO(1, null, "SigResolveSS", ref sSSDResolveFlag, out iret2);
                    if (errmsg != "")
                    {
                        errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, errmsg + "\r\nShouldReLoad: " + AOLLocalization.Properties.Resources.ErrorGettingDBTimestampReloadingSkipped, true);

                        goto LFin;
                    }
                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: Config.MDB " + string.Format(AOLLocalization.Properties.Resources.LastWriteTime, t1), true);
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: Config.MDB last " + string.Format(AOLLocalization.Properties.Resources.ChangeTime, nDBChangedTime), true);
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: SSDRTConfig.MDB " + string.Format(AOLLocalization.Properties.Resources.LastWriteTime, t5), true);
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: EngRTConfig.MDB  " + string.Format(AOLLocalization.Properties.Resources.LastWriteTime, t2), true);
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: sSSDResolveFlag = " + sSSDResolveFlag, true);
                    }
                    // For example, if the DBChange value is larger than t5, the definition
                    // database changed after SSDRTConfig was last written, and this branch
                    // requests resolution.
                    if (nDBChangedTime > t5)
                    {
                        //Program Definition Database was changed later than
                        //the exection of SSDRTEngine last time.
                        //SSDRTEngine is not executed after the change of the Definition Database.
                        //So SSD should be resolved before loading latest Definition Database info

                        //time to resolve SSD
                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: >>> " + string.Format(AOLLocalization.Properties.Resources.NeedToResolveSSDFirst), true);
                        }
                        // A failed read here skips the request, and the method goes straight to
                        // LFin with bReLoad false.
                        AOLSigIO(1, null, "SigResolveSS", ref sSSDResolveFlag, out iret2);
                        if (iret2 != 0)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ERROR " + string.Format(AOLLocalization.Properties.Resources.ERRORGettingSignal, "SigResolveSS"));
                            goto LFin;
                        }
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: " + AOLLocalization.Properties.Resources.EngineRequestingSSDResolution, true);
                        // The flag is set to 1 locally and sent in the mode-2 call. The wait below
                        // then polls it with mode-1 reads.
                        sSSDResolveFlag = 1;
                        int ti;
                        ti = 0;

                        AOLSigIO(2, null, "SigResolveSS", ref sSSDResolveFlag, out iret2);
                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: sSSDResolveFlag = " + sSSDResolveFlag + " --- " + ti + " " + AOLLocalization.Properties.Resources.Seconds, true);
                        }
                        // The goto pair forms a loop that tests first: while the flag is 1 and ti
                        // is below m_SSColFreq*60+30, it reads the flag, sleeps one second and
                        // counts. With m_SSColFreq 5 the limit is 330, about five and a half
                        // minutes. Running out of time is not an error; the check goes on with the
                        // comparison.
                        goto LStart1;
                        LCont1:
                        ;
                        ti = ti + 1;
                        AOLSigIO(1, null, "SigResolveSS", ref sSSDResolveFlag, out iret2);
                        if (iret2 != 0)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORGettingSignal, "SigResolveSS"));
                            goto LFin;
                        }
                        Thread.Sleep(1000);
                        LStart1:
                        ;
                        if (sSSDResolveFlag == 1 && ti < AppContentBase.m_SSColFreq * 60 + 30)
                        {
                            goto LCont1;
                        }
                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ShouldReLoad: sSSDResolveFlag = " + sSSDResolveFlag + " --- " + ti + " " + AOLLocalization.Properties.Resources.Seconds, true);
                        }


                        // A further two-second pause before the SSDRTConfig time is read again.
                        Thread.Sleep(2000);

                    }



                    //In the rare case that SSDRTEngine is still resolving SS
                    //Gets Updated LastWriteTime of SSDRTConfigDataFilePathName
                    t5 = System.IO.File.GetLastWriteTime(m_SSDRTConfigDataFilePathName).ToOADate();


                    // If SSDRTConfig was written at a later moment than EngRTConfig, the SSD side
                    // holds newer configuration and a reload is requested.
                    if (t5 > t2)
                    {
                        bReLoad = true;
                    }
                    else if (t5 < t2)
                    {
                        //No Reloading even if t1 > t2
                        //because AOLEngine is updating SSDRTConfig, after update EngRTConfig
                    }
                    else
                    {
                        //For the case SSDRTEngine has not been started, yet. 
                        if (m_SigTagsLoaded == false)
                        {
                            // Equal times reload only when m_SigTagsLoaded is false. Once signal
                            // tags are loaded, equal times mean nothing to reload.
                            bReLoad = true;
                        }
                        else
                        {
                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " APOEngine: " + AOLLocalization.Properties.Resources.ThereIsNoDifferenceBetweenConfigurationInfoAbsorbedBySSDProgramAndThatAbsorbedByCurrentEnBBB, true);
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " APOEngine: " + AOLLocalization.Properties.Resources.ThereIsNoNeedToReloadConfigurationInfo, true);
                            }
                        }




                    }
                }
            }
            catch (Exception aex2)
            {
                errmsg = aex2.Message + "\r\n" + aex2.StackTrace;
            }

            LFin:
            ;
            // Errors are only logged here; the caller receives only the boolean.
            if (errmsg.Length > 0)
            {
                errmsg = errmsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, errmsg, true);
            }
            return bReLoad;
        }

        /// <summary>
        /// Reads the Models table and turns each model's fixed times into type-2 tasks and its
        /// fixed interval into type-1 tasks, each keyed by its slot in lstST. It records each
        /// model's first and next run, sorts all slots by time of day and drops same-model,
        /// same-type duplicates at equal times. The survivors go into m_ScheduleList in time order,
        /// and entries already past today are marked as run. m_HasArranged is set on every exit,
        /// including errors and empty results.
        /// </summary>
        public static string GenScheduleListWithCn(System.Data.SqlClient.SqlConnection cn)
        {
            string errmsg = "";

            System.Data.DataTable tb = null;
            string modelName;
            Int16 retryinterval;
            Int16 nt;
            AOLTask aoltask;
            double t;
            
            Dictionary<int, AOLTask> dicSQ = null;
            List<double> lstST = null;
            double tnow = DateTime.Now.ToOADate();

            try
            {

                // The integer part of an OLE Automation date is the day number. Storing it in
                // DayOfLastRun marks a task as already run today.
                int curday = (int)DateTime.Now.ToOADate();

                m_IdxPreviousModelRun = -1;

                // The previous list is emptied and replaced on every call, so an early exit leaves
                // m_ScheduleList as a new empty collection.
                if (m_ScheduleList != null)
                {
                    AOLUtils.CollectionUtils.ClearMyCol(m_ScheduleList);
                    m_ScheduleList = null;
                }
                m_ScheduleList = new Microsoft.VisualBasic.Collection();
                string strsql = "SELECT ModelName, RetryAfter, SSDRequired, DataValidationRequired, UseFixTime, NFixTime, FixTime1, FixTime2, FixTime3, FixTime4, FixTime5, FixTime6, FixTime7, FixTime8, UseFixInterval, ExecutionInterval, StartAt FROM Models";
                errmsg = AOLUtils.SQLDBUtils.GetCliRS(cn, strsql,  out tb);
                if (errmsg != "")
                {
                    goto LFin;
                }

                // No models means an empty schedule and a return of "".
                if (tb.Rows.Count == 0)
                {
                    goto LFin;
                }


                lstST = new List<double>();
                dicSQ = new Dictionary<int, AOLTask>();
                double t2,t3,t1;
                foreach (System.Data.DataRow tr in tb.Rows)
                {
                    modelName = tr["ModelName"].ToString();
                    // Unboxing with (Int16) needs the column to hold a 16-bit integer. Any other
                    // stored type throws, and the catch turns that into errmsg.
                    retryinterval = (Int16)tr["RetryAfter"];
                    // Marks where this model's slots start in lstST, so FirstSchedule is taken
                    // from its own slots only.
                    int iFirstSlot = lstST.Count;


                    if ((bool)tr["UseFixTime"] == true)
                    {
                        nt = (Int16)tr["NFixTime"];
                        t1 = System.DateTime.Now.ToOADate();
                        // Keeps only the time-of-day fraction of now. For example, 18:00 becomes
                        // 0.75.
                        t1 = t1 - Math.Truncate(t1);

                        for (int j = 1; j <= nt; j++)
                        {
                            aoltask = new AOLTask();
                            aoltask.ModelName = modelName;
                            // Only the time of day is kept, so 07:30 becomes 0.3125 whatever date
                            // part the column holds.
                            t = Convert.ToDateTime(tr["FixTime" + j.ToString()].ToString()).ToOADate();
                            t = t - (int)t;
                            aoltask.RunAt = t;
                            // Times at or before now get DayOfLastRun set to today, so they count
                            // as already run on curday.
                            if (t <= t1)
                            {
                                aoltask.DayOfLastRun = curday;
                            }


                            aoltask.RetryAfter = retryinterval;
                            aoltask.ScheduleType = 2;
                            // Each key is the slot's index in lstST, which keeps dicSQ and lstST
                            // aligned for the index-based sort below.
                            dicSQ.Add(lstST.Count, aoltask);
                            lstST.Add(t);
                        }
                    }

                    if (Convert.ToBoolean(tr["UseFixInterval"]) == true)
                    {
                        t3 = Convert.ToDouble(tr["ExecutionInterval"]);
                        t = Convert.ToDateTime(tr["StartAt"].ToString()).ToOADate();
                        t = t - (int)t;
                        t2 = t;

                        t1 = System.DateTime.Now.ToOADate();
                        t1 = t1 - Math.Truncate(t1);
                        // Expands a fixed-interval model into runs across one day.
                        // ExecutionInterval is in minutes and is turned into a day fraction by
                        // dividing by 1440. For example, StartAt 06:00 (0.25) with an interval of
                        // 360 gives runs at 0.25, 0.5 and 0.75. The loop ends once the time passes
                        // 0.999999, and an interval of zero or less adds no runs.
                        while (t2 <= 0.999999 && t3 > 0)
                        {
                            aoltask = new AOLTask();
                            aoltask.ModelName = modelName;
                            aoltask.RunAt = t2;
                            aoltask.ScheduleType = 1;
                            // Interval runs at or before now are marked as run today, the same way
                            // as fixed times.
                            if (t2 <= t1)
                            {
                                aoltask.DayOfLastRun = curday;
                            }
                            dicSQ.Add(lstST.Count, aoltask);
                            lstST.Add(t2);
                            t2 = t2 + t3 / 1440;
                        }
                    }

                    // The model's earliest slot of the day is its first schedule (0 = none), read by NextScheduleAt.
                    ((APModel)m_ModelCol[modelName]).MHistory.FirstSchedule = lstST.Count > iFirstSlot ? System.Linq.Enumerable.Min(lstST.GetRange(iFirstSlot, lstST.Count - iFirstSlot)) : 0;
                    // Its next slot today is the first one after the current time of day.
                    SetNextRunScheduled(modelName, dicSQ.Values, curday);




                }

                if (lstST.Count == 0)
                {
                    goto LFin;
                }

                // larr1 starts as 0..n-1 and is passed to the sort along with the times. After the
                // sort, larr1[i] gives the original slot of the i-th earliest time, and both loops
                // below depend on that.
                var lstDobarray = lstST.ToArray();
                int[] larr1 = new int[lstDobarray.Length];
                for (int i = 0; i < lstDobarray.Length; i++)
                {
                    larr1[i] = i;
                }

                errmsg = AOLSort.ShellSortDoubles(ref lstDobarray, ref larr1);
                if (errmsg != "")
                {
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, errmsg, true);
                    goto LFin;
                }

                bool bvalidneeded;
                AOLTask aoltask2;
                // Each task with Removable 0 scans back over earlier entries that have the same
                // time. If one is also Removable 0, of the same ScheduleType and for the same
                // model (ignoring case), this later entry is marked for removal. Two 08:00 fixed
                // times for one model keep only the first, but an 08:00 fixed time and an 08:00
                // interval run for that model both stay.
                for (int i = 0; i < larr1.Length; i++)
                {
                    aoltask = dicSQ[larr1[i]];
                    double tasktime = lstST[larr1[i]];

                    bvalidneeded = true;
                    if (aoltask.Removable == 0)
                    {
                        for (int j = i - 1; j >= 0; j += -1)
                        {
                            // Entries are in ascending order, so the first smaller time ends the
                            // scan; only equal times can be duplicates.
                            if (lstST[larr1[j]] < tasktime)
                            {
                                break;
                            }
                            aoltask2 = dicSQ[larr1[j]];
                            if (aoltask2.Removable == 0 &&
                                aoltask.ScheduleType == aoltask2.ScheduleType &&
                                string.Compare(aoltask.ModelName, aoltask2.ModelName, true) == 0)
                            {
                                bvalidneeded = false;
                                break;
                            }
                        }

                    }


                    if (bvalidneeded == false)
                    {
                        aoltask.ShouldRemove = true;
                    }
                }


                // m_NumTasks counts only the tasks that survive, so it matches
                // m_ScheduleList.Count.
                m_NumTasks = 0;
                for (int i = 0; i < larr1.Length; i++)
                {
                    aoltask = dicSQ[larr1[i]];

                    if (aoltask.ShouldRemove == false)
                    {
                        // Added without a key, in sorted order. The loop below reads the
                        // collection with 1-based indexes.
                        m_ScheduleList.Add(aoltask, null, null, null);
                        m_NumTasks = m_NumTasks + 1;
                    }
                }



                if (m_ScheduleList.Count == 0)
                {
                    goto LFin;
                }

                t1 = System.DateTime.Now.ToOADate();
                t1 = t1 - Math.Truncate(t1);

                // With fewer than 1440 entries, entries up to the current time are marked as run
                // today, and the loop stops at the first later entry because the list is sorted.
                // For entries 0.25, 0.5 and 0.75 at 0.6, the first two are marked. With 1440 or
                // more entries this pass is skipped.
                if (m_ScheduleList.Count < 1440)
                {
                    for (int i = 1; i <= m_ScheduleList.Count; i++)
                    {
                        aoltask = (AOLTask)(m_ScheduleList[i]);
                        if (aoltask.RunAt > t1)
                        {
                            break;
                        }
                        aoltask.DayOfLastRun = (int)curday;
                    }
                }





            }

            catch (Exception ex)
            {
                errmsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            LFin:
            ;
            // The table and the work collections are released on every path, including errors.
            if (tb != null)
            {
                tb.Clear();
                tb.Dispose();
                tb = null;
            }

            if (dicSQ != null)
            {
                dicSQ.Clear();
                dicSQ = null;
            }

            if (lstST != null)
            {
                lstST.Clear();
                lstST = null;
            }
            // Set even when the build failed or produced no tasks.
            m_HasArranged = true;

            if (errmsg != "")
            {
                errmsg = errmsg + "\r\nRoutine= " + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return errmsg;
        }




    }
}
