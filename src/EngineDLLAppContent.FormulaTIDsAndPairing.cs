/*
 * Finds which formula tags depend, directly or through other formulas, on a set of tag IDs, and
 * keeps those bound to a CIMIO device. It also pushes a post-run indicator for a set of tag IDs
 * through a fixed chain of CIMIO list calls: readiness check, optional start, add, set write flag,
 * resolve, put, then clear each list write flag. Pairing checks the spec types of two variables
 * against a pair type and, when they match, writes new specs to both and logs the change. Most
 * methods return an error string that is empty on success, with the routine name appended, and
 * report status through out ints. They share the static tag and formula dictionaries and the
 * EXIOWREO list fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using AOLUtils;
using AspenTech.AO.DUtils;
using ASCClassLib380;
using AOLLocalization.Properties;

namespace AOLEngineDLL
{
    /// <summary>
    /// Wrapper class around the BelneLia.AOL (APPContent)
    /// to provide common tools for building and managing a 
    /// dll engine server.
    /// </summary>
    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region Methods
        #region Adaptive Real-time Optimization Public Methods
        /// <summary>
        /// Identifies the dependent formula tag IDs.
        /// </summary>
        /// <param name="xHsTID">xHsTID.</param>
        /// <param name="xOutputFormulaTID">xOutputFormulaTID</param>
        /// <returns>blank or error message.</returns>
        public static String IdentifyDependentFormulaTIDs(HashSet<int> xHsTID, HashSet<int> xOutputFormulaTID)
        {
            // An empty string means success. Every failure path jumps to L0, where the routine
            // name is appended.
            String error = "";
            try
            {
                String TIDStr;
                // A copy of the input is passed to the helper, which adds each dependent TID it
                // finds to the set it receives, so the caller's xHsTID is left unchanged.
                HashSet<int> hsTID = new HashSet<int>();
                // Collects every dependent formula TID before the device filter below narrows it.
                HashSet<int> hsOutputFormulaTID = new HashSet<int>();
                foreach (int TID in xHsTID)
                    if (!hsTID.Contains(TID))
                        hsTID.Add(TID);
                // The helper searches the shared formula dictionary, m_dicTIDFormulaTag.
                error = EngineDLLAppContent.IdentifyDependentFormulaTIDsB(hsTID, AppContentBase.m_dicTIDFormulaTag, hsOutputFormulaTID);
                if (error != "")
                    goto L0;
                // Only formula tags with a non-blank CIMIO device other than "None" (any case) are
                // added to the caller's set. For example, a dependent tag whose device is blank is
                // dropped.
                foreach (int TID in hsOutputFormulaTID)
                {
                    TIDStr = TID.ToString();
                    // A dependent TID missing from the tag dictionary stops the loop with an
                    // error. TIDs already added to xOutputFormulaTID stay there.
                    if (!AppContentBase.m_dicTIDTagInEng.ContainsKey(TIDStr))
                    {
                        error = String.Format(AOLLocalization.Properties.Resources.TagIDDoesNotExistInTagDictionary, TIDStr);
                        goto L0;
                    }
                    TagInEng xTag = AppContentBase.m_dicTIDTagInEng[TIDStr];
                    if (!String.IsNullOrWhiteSpace(xTag.CIMIODevice) &&
                        !xTag.CIMIODevice.Equals("None", StringComparison.InvariantCultureIgnoreCase) &&
                        !xOutputFormulaTID.Contains(TID))
                        xOutputFormulaTID.Add(TID);
                }
            }
            catch (Exception Ex)
            {
                // Any exception, such as a null set, becomes its message plus stack trace.
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        // Shared exit. The routine name is added only when there is an error.
        L0:;
            if (error != "")
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return error;
        }
        /// <summary>
        /// Finds dependents level by level through recursion. Each pass scans every formula tag for
        /// each TID in a snapshot of xHsTID and adds any formula whose RHS lists that TID. New
        /// formula TIDs go into both xHsTID and xOutputFormulaTID, then another pass runs. Example:
        /// input {5}, formula 7 has "5" on its RHS, formula 9 has "7". Pass 1 adds 7. Pass 2 on
        /// {5,7} adds 9. Pass 3 finds nothing and stops, giving output {7,9}. TIDs already in the
        /// input are never added to the output.
        /// </summary>
        private static String IdentifyDependentFormulaTIDsB(HashSet<int> xHsTID, Dictionary<String, FormulaTag> xDicFormulaTag, HashSet<int> xOutputFormulaTID)
        {
            String error = "";
            try
            {
                String TIDStr;
                // The snapshot is needed because xHsTID grows inside the loop. Enumerating it
                // while adding would throw.
                HashSet<int> hsTID = new HashSet<int>();
                foreach (int TID in xHsTID)
                    if (!hsTID.Contains(TID))
                        hsTID.Add(TID);
                // Set when this pass found at least one new TID. That decides whether a deeper
                // pass is needed.
                bool bMakeAnotherPass = false;
                foreach (int TID in hsTID)
                {
                    TIDStr = TID.ToString();
                    foreach (FormulaTag xFormulaTag in xDicFormulaTag.Values)
                    {
                        // RHS entries are stored as strings, which is why the TID was turned into
                        // text above.
                        if (xFormulaTag.m_lstTIDOnRHS.Contains(TIDStr))
                        {
                            // The value taken is the formula tag's own TID, not the RHS entry that
                            // matched.
                            int RHSTID = xFormulaTag.TID;
                            if (!xHsTID.Contains(RHSTID))
                            {
                                xHsTID.Add(RHSTID);
                                if (!xOutputFormulaTID.Contains(RHSTID))
                                    xOutputFormulaTID.Add(RHSTID);
                                bMakeAnotherPass = true;
                            }
                        }
                    }
                }
                // Recursion ends once a pass adds nothing. Each deeper call adds at least one TID,
                // so the depth is bounded by the number of formula tags.
                if (!bMakeAnotherPass) goto L0;
                error = EngineDLLAppContent.IdentifyDependentFormulaTIDsB(xHsTID, xDicFormulaTag, xOutputFormulaTID);
                if (error != "")
                    goto L0;
            }
            catch (Exception Ex)
            {
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        L0:;
            if (error != "")
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return error;
        }
        /// <summary>
        /// Adds each TID to the CIMIO list of the PD backup status item, using the tag name from
        /// m_dicTIDTagInEng. The first failure stops the loop. An error string is logged and
        /// cleared, and ostat becomes -60 only when the returned stat is non-zero. A TID missing
        /// from the tag dictionary throws, and the catch block turns that into the returned error.
        /// </summary>
        public static String AddPostRunIndicatorToCIMIOList(HashSet<int> hsTID, out int ostat)
        {
            String error = "";
            // 0 means every TID was added.
            ostat = 0;
            try
            {
                int stat;
                foreach (int TID in hsTID)
                {
                    // The RL and AI failure fields are passed by ref and may be updated by the add
                    // call.
                    error = AddItemToCIMIOList((int)PDBackupStatusEnum.PDBackupStatusEngineCrashPDUpdateComplete, TID, AppContentBase.m_dicTIDTagInEng[TID.ToString()].Name,
                    EngineDLLAppContent.m_EXIOWREO_PDBackupStatus, AOLLocalization.Properties.Resources.ErrorAddingTagToOutputListReturnedCode,
                    EngineDLLAppContent.m_EXIOWREO_SL_Failed, ref EngineDLLAppContent.m_EXIOWREO_RL_Failed, ref EngineDLLAppContent.m_EXIOWREO_AI_Failed, out stat);
                    if (error != "" || stat != 0)
                    {
                        if (error != "")
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, error, true);
                            error = "";
                        }
                        if (stat != 0)
                            ostat = -60;
                        goto L0;
                    }
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        L0:;
            if (error != "")
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return error;
        }
        /// <summary>
        /// Sets the write flag of each TID on the PD backup status list, using the DSName
        /// dictionary. The first failure is logged to the engine log, ostat is set to -684 and the
        /// error is cleared, so the caller sees only the status.
        /// </summary>
        public static String SetWriteFlagForPostRunIndicatorToCIMIOList(HashSet<int> hsTID, out int ostat)
        {
            String error = "";
            ostat = 0;
            try
            {
                foreach (int TID in hsTID)
                {
                    error = EngineDLLAppContent.SetWriteFlagForOutputTag(TID, EngineDLLAppContent.m_EXIOWREO_PDBackupStatus, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIOWREO);
                    if (error != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, error, true);
                        ostat = -684;
                        error = "";
                        goto L0;
                    }
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        L0:;
            if (error != "")
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return error;
        }
        /// <summary>
        /// Runs the whole post-run output for the TIDs in a fixed order, and each step must succeed
        /// before the next. When the project-wide schedule is off, the method returns an empty
        /// string at once.
        /// </summary>
        public static String OutputDataForRTO(IEngModel xModel, HashSet<int> hsTID, Int16 iCase)
        {
            String error = "";
            try
            {
                if (!m_UseProjectWideSchedule)
                    goto L0;
                int stat;
                List<string> lstNamesOfVariablesNotFoundInPDFile;
                // Only a returned error ends the run here. The stat and the list of variables not
                // found are not checked afterwards.
                error = EngineDLLAppContent.CheckPDBackupReadinessForEXIOWREO(xModel, iCase, 6, out lstNamesOfVariablesNotFoundInPDFile, out stat);
                if (error != "") goto L0;
                // The list is started only when m_ST_Status is 0. Otherwise the items are added to
                // the list as it already stands.
                if (m_ST_Status == 0)
                {
                    error = EngineDLLAppContent.StartCIMIOList((int)PDBackupStatusEnum.PDBackupStatusEngineCrashPDUpdateComplete, EngineDLLAppContent.m_EXIOWREO_PDBackupStatus, AOLLocalization.Properties.Resources.ErrorResettingIOWriteListReturnedCode,
                        ref EngineDLLAppContent.m_EXIOWREO_SL_Failed, ref EngineDLLAppContent.m_EXIOWREO_RL_Failed, out stat);
                    if (stat != 0)
                        stat = -62;
                    // Either an error or a non-zero status ends the sequence before any item is
                    // added.
                    if (error != "" || stat != 0) goto L0;
                }
                error = AddPostRunIndicatorToCIMIOList(hsTID, out stat);
                if (error != "" || stat != 0)
                {
                    // The failure is logged and shown on client panels here and then cleared, so
                    // L0 does not report it again.
                    if (error != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, error, true);
                        EngineDLLAppContent.MessageToClientPanels(error);
                        error = "";
                    }
                    if (stat != 0)
                        stat = -60;
                    goto L0;
                }
                error = EngineDLLAppContent.SetWriteFlagForPostRunIndicatorToCIMIOList(hsTID, out stat);
                if (error != "" || stat != 0)
                {
                    if (error != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, error, true);
                        EngineDLLAppContent.MessageToClientPanels(error);
                        error = "";
                    }
                    if (stat != 0)
                        stat = -60;
                    goto L0;
                }
                error = EngineDLLAppContent.ResolveCIMIOList((int)PDBackupStatusEnum.PDBackupStatusEngineCrashPDUpdateComplete, EngineDLLAppContent.m_EXIOWREO_PDBackupStatus, AOLLocalization.Properties.Resources.ErrorResolvingIOReadListReturnedCode,
                    AOLLocalization.Properties.Resources.NonfatalErrorResolvingIOReadListReturnedCode, EngineDLLAppContent.m_EXIOWREO_SL_Failed, ref EngineDLLAppContent.m_EXIOWREO_RL_Failed, out stat);
                // A non-zero resolve status alone does not stop the run. Only an error string
                // skips the put.
                if (stat != 0)
                    stat = -68;
                if (error != "") goto L0;
                error = EngineDLLAppContent.PutCIMIOList((int)PDBackupStatusEnum.PDBackupStatusEngineCrashPDUpdateComplete, EngineDLLAppContent.m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO,
                    AOLLocalization.Properties.Resources.ImpPutErrorPuttingDataForWriteListReturnedCode, AOLLocalization.Properties.Resources.ThereWasErrorResolvingOutputList,
                    EngineDLLAppContent.m_EXIOWREO_RL_Failed, out stat);
                // Clearing the write flags below happens only after a put with no error and a zero
                // status.
                if (error != "" || stat != 0)
                {
                    if (stat != 0)
                        stat = -69;
                    goto L0;
                }
                // Resets the list write flag of each TID to 0 once its data has been put.
                foreach (int TID in hsTID)
                {
                    // The shared monitor object serializes access to Lstio. Pulse in the finally
                    // block wakes a waiting thread before the lock is released, even if apo_lstwfl
                    // throws.
                    Monitor.Enter(Lstio.monitorSyncObject);
                    try
                    {
                        Lstio.apo_lstwfl(TID, 0);
                    }
                    finally
                    {
                        Monitor.Pulse(Lstio.monitorSyncObject);
                        Monitor.Exit(Lstio.monitorSyncObject);
                    }
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        L0:;
            // Unlike the helpers, this method writes its own error to the engine log and to the
            // client panels before returning it.
            if (error != "")
            {
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(error);
                EngineDLLAppContent.MessageToClientPanels(error);
            }
            return error;
        }
        #endregion
        #region Public OnLine Pair Methods

        /// <summary>
        /// Complete pairing of vars.
        /// This function parallels the analogous APCO project
        /// funcion.
        /// </summary>
        /// <param name="xModel">AOL model object.</param>
        /// <param name="iSolMode">Solution mode.</param>
        /// <param name="iType">Pair type.</param>
        /// <param name="xVar">xVar.</param>
        /// <param name="xEOVar">xEOVar.</param>
        /// <param name="xPVar">xPVar.</param>
        /// <param name="xEOPVar">xEOPVar.</param>
        /// <param name="sComment">sComment.</param>
        /// <param name="ostat">Value of 0 indicates success and no warnings, while positive values indicate warnings.</param>
        /// <exception cref="Exception">Exception</exception>
        public static void AOLPair(IEngModel xModel, Int16 iSolMode, Int16 iType, AOLVar xVar, ASCVariable xEOVar, AOLVar xPVar, ASCVariable xEOPVar, String sComment, out int ostat)
        {
            // Validates first, then changes specs. ostat codes: -1 bad iType, -10/-11 spec type
            // not recognized, 1 to 6 a spec-state warning with no change made, -2 to -7 a
            // WriteSpec failure. Only a spec-type lookup error or an exception ends in a thrown
            // Exception. WriteSpec errors are logged and cleared, so callers see them through
            // ostat alone.
            Int16 iXSpecTy = 0, iPairSpecTy = 0;
            String error = "";
            String vname;
            String pname;
            String msg;
            Int16 iXfix;
            Int16 iPfix;
            Int16 iX2spec;
            Int16 iP2spec;
            String xspecstr = "";
            String pspecstr = "";
            ostat = 0;
            try
            {
                // Pairing messages go to prmgvc.log in the model's online folder. CheckFileSize is
                // called with m_MaxLogFileSize before each write.
                String logFileName = Path.Combine(xModel.OnDirModelFolder, "prmgvc.log");
                // ACM AMR and AU models are skipped entirely, with ostat left at 0.
                if (xModel.IsACMAMRModel || xModel.IsAUModel)
                    goto L2;
                vname = xVar.Name;
                pname = xPVar.Name;
                // The spec type comes from the EO variable's Spec for A Plus models, from a
                // CxsUtils lookup for HYSYS EO and fleet models, and is 1 for every other model
                // type.
                if (xModel.IsAPlusModel)
                    iXSpecTy = (short)xEOVar.Spec;
                else
                {
                    if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
                    {
                        error = CxsUtils.GetHEOVarSpecType(xModel, xVar, ref iXSpecTy);
                        if (error != "")
                            goto L2;
                    }
                    else
                        iXSpecTy = 1;
                }
                if (xModel.IsAPlusModel)
                    iPairSpecTy = (short)xEOPVar.Spec;
                else
                {
                    if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
                    {
                        error = CxsUtils.GetHEOVarSpecType(xModel, xPVar, ref iPairSpecTy);
                        if (error != "")
                            goto L2;
                    }
                    else
                        iPairSpecTy = 1;
                }
                // Only pair types 0, 1 and 2 are accepted.
                if (!(iType >= 0 && iType <= 2))
                {
                    ostat = -1;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        String.Format(AOLLocalization.Properties.Resources.ErrorBadValueOfITYPEFlag, iType) + iType, true);
                    goto L2;
                }
                // IsFixFree returns 0 for a spec type it does not recognize. Going by the warning
                // messages, the checks below read 1 as fixed and 2 as free.
                iXfix = IsFixFree(iSolMode, iXSpecTy);
                if (iXfix == 0)
                {
                    ostat = -10;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        String.Format(AOLLocalization.Properties.Resources.ErrorXSPECFlag, iXSpecTy), true);
                    goto L2;
                }
                iPfix = IsFixFree(iSolMode, iPairSpecTy);
                if (iPfix == 0)
                {
                    ostat = -11;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                        String.Format(AOLLocalization.Properties.Resources.ErrorPairSPECFlag, iPairSpecTy), true);
                    goto L2;
                }
                // Required states: type 0 needs X free and the pair variable fixed; types 1 and 2
                // need X fixed and the pair variable free. Checks run in order and the first miss
                // sets a warning from 1 to 6. Example: iType 1 with iXfix 2 gives ostat 2 and no
                // spec is written.
                if (iType == 0 && iXfix != 2)
                {
                    ostat = 1;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFree, ostat) +
                    "\r\n           Param   " + vname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                if (iType == 1 && iXfix != 1)
                {
                    ostat = 2;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFIXED, ostat) +
                    "\r\n           Meas    " + vname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                if (iType == 2 && iXfix != 1)
                {
                    ostat = 3;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFIXED, ostat) +
                    "\r\n           Meas    " + vname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                if (iType == 0 && iPfix != 1)
                {
                    ostat = 4;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFIXED, ostat) +
                    "\r\n           Meas    " + pname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                if (iType == 1 && iPfix != 2)
                {
                    ostat = 5;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFIXED, ostat) +
                    "\r\n           Param   " + pname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                if (iType == 2 && iPfix != 2)
                {
                    ostat = 6;
                    msg = "\r\n  apoPair: " + String.Format(AOLLocalization.Properties.Resources.WarningPairVariableNotSpecifiedAsFree, ostat) +
                    "\r\n           Alt     " + pname;
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                    goto L2;
                }
                // -1 marks that no new spec has been computed yet.
                iX2spec = -1;
                iP2spec = -1;
                // All three types flip both specs the same way. They differ only in their ostat
                // codes and log labels. X is written before the pair variable, so if the second
                // write fails, X keeps its new spec.
                if (iType == 0)
                {
                    FlipSpec(iSolMode, iXSpecTy, out iX2spec);
                    error = WriteSpec(xModel, xVar, iX2spec, sComment);
                    if (error != "")
                    {
                        ostat = -2;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            vname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    FlipSpec(iSolMode, iPairSpecTy, out iP2spec);
                    error = WriteSpec(xModel, xPVar, iP2spec, sComment);
                    if (error != "")
                    {
                        ostat = -3;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            pname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    // The new spec codes are turned into text only for the log message.
                    EngineDLLAppContent.GetSpecStr(iP2spec, ref pspecstr);
                    EngineDLLAppContent.GetSpecStr(iX2spec, ref xspecstr);
                    // Type 0 labels the pair variable as Meas and X as Param. Types 1 and 2 below
                    // label X as Meas.
                    msg = "\r\n Pair: " +
                    "\r\n  Meas   " + String.Format(AOLLocalization.Properties.Resources.SetTo, xPVar.Name, pspecstr) +
                    "\r\n  Param  " + String.Format(AOLLocalization.Properties.Resources.SetTo, xVar.NameWORoot, xspecstr);
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                }
                else if (iType == 1)
                {
                    FlipSpec(iSolMode, iXSpecTy, out iX2spec);
                    error = WriteSpec(xModel, xVar, iX2spec, sComment);
                    if (error != "")
                    {
                        ostat = -4;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            vname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    FlipSpec(iSolMode, iPairSpecTy, out iP2spec);
                    error = WriteSpec(xModel, xPVar, iP2spec, sComment);
                    if (error != "")
                    {
                        ostat = -5;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            pname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    EngineDLLAppContent.GetSpecStr(iP2spec, ref pspecstr);
                    EngineDLLAppContent.GetSpecStr(iX2spec, ref xspecstr);
                    msg = "\r\n Pair: " +
                    "\r\n  Meas   " + String.Format(AOLLocalization.Properties.Resources.SetTo, xVar.NameWORoot, xspecstr) +
                    "\r\n  Param  " + String.Format(AOLLocalization.Properties.Resources.SetTo, xPVar.Name, pspecstr);
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                }
                else if (iType == 2)
                {
                    FlipSpec(iSolMode, iXSpecTy, out iX2spec);
                    error = WriteSpec(xModel, xVar, iX2spec, sComment);
                    if (error != "")
                    {
                        ostat = -6;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            vname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    FlipSpec(iSolMode, iPairSpecTy, out iP2spec);
                    error = WriteSpec(xModel, xPVar, iP2spec, sComment);
                    if (error != "")
                    {
                        ostat = -7;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ErrorSettingVariableSpec + " \r\n" +
                            pname + "\r\n" + error + "\r\n\r\n", true);
                        error = "";
                        goto L2;
                    }
                    EngineDLLAppContent.GetSpecStr(iP2spec, ref pspecstr);
                    EngineDLLAppContent.GetSpecStr(iX2spec, ref xspecstr);
                    msg = "\r\n Pair: " +
                    "\r\n  Meas   " + String.Format(AOLLocalization.Properties.Resources.SetTo, xVar.NameWORoot, xspecstr) +
                    "\r\n  Alt    " + String.Format(AOLLocalization.Properties.Resources.SetTo, xPVar.Name, pspecstr);
                    MessageUtils.CheckFileSize(logFileName, AppContentBase.m_MaxLogFileSize);
                    MessageUtils.LogMessage(logFileName, msg);
                }
            }
            catch (Exception Ex)
            {
                // An exception, such as a null variable, becomes the error that is thrown at L2.
                error = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        // When the error string is empty, the method returns normally and reports its result
        // through ostat alone.
        L2:;
            if (error.Length > 0)
            {
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(error);
            }
        }
        #endregion
        #endregion
    }
}
