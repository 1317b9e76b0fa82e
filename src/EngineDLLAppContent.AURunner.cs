/*
 * Runs one model execution, either for a client or for the scheduler (client ID "0"), and reports
 * the outcome through ref parameters and a callback agent. AURunner first prepares a history
 * folder, a timestamped working-file name and the loaded model object. It then branches on
 * xModel.AcmRunType: steady state writes mapped input values into the flowsheet and runs it,
 * estimation builds an experiment and runs pre-recon, estimation and steady-state passes, and type
 * 6 adds an optimization stage and a final simulation. Control from all branches ends at the
 * PrematureExit label, which finishes output, logs errors, moves files into history, closes the
 * application and notifies the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;

using AOLUtils;
using WelviNor;
using Aset = AOLLocalization.Properties.Resources;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Controls the run of ACM Simulation Configurations.
        /// </summary>
        /// <param name="xModel">AOL object representing the Aspen Custom Modeler model</param>
        /// <param name="sClientID">Client ID. Value of "0" is used for the Scheduler</param>
        /// <param name="xNotifiedObject">Messaging tool between the Aspen OnLine Scheduler and Clients.</param>
        /// <param name="VarValue">Array of updated values for Mapped Input Variables</param>
        /// <param name="VarCharVal">Array of updated values for Mapped Input Variables of string type.</param>
        /// <param name="xAltSourceUsed">True if Mapped Input Variable used its Alt. Source Tag for this run.</param>
        /// <param name="xOverrideTagUsed">True if Mapped Input Variable used its Override Tag for this run.</param>
        /// <param name="bSuccessRun">True if the model simulation result is considered to represent successful run result.</param>
        public static void AURunner(ref IEngModel xModel, string sClientID, ref IModelRunCallBackAgent xNotifiedObject, Object VarValue, Object VarCharVal, Object xAltSourceUsed, Object xOverrideTagUsed, ref bool bSuccessRun)
        {
            // sError holds the first failure message returned by a helper. An empty value means no
            // error, and each check below compares it with empty to decide whether to jump to
            // PrematureExit.
            string sError = "";
            string sOutputMsg = "";

            // This is the initial name used in messages. SetUpAMObj overwrites it through its out
            // parameter whenever it runs, so the value survives only when an already loaded model
            // object is reused. The type 6 branch compares sAppName against this same literal.
            string sAppName = "Aspen Utilities";
            // dtStart is set again just before the history folder is created. That later value is
            // the one used to compute LastRunLasted after a successful scheduler run.
            DateTime dtStart; dtStart = DateTime.Now; // start time of the model run

            //---------------------- Local Variables -----------------------
            dynamic ACMDoc = null;
            bool bExptCreated = false;
            string sMsg;
            double dRunValue;
            bool bFirstLogLine = false;
            // nRunStatus is sent to the client at the end and decides scheduler follow-up. In the
            // shown paths it is 0 after a success, 2 after a failed run, and 3 for rejected run
            // types, unit mismatches and the estimation-phase failure on the type 6 path.
            short nRunStatus = 0;
            int nVarIndex = 0;
            string sUnitTypeName = "";
            string sUnitsName = "";
            string sCharValue = "";
            string sClientName = "";
            string sModelFileName = "";
            string sWorkingFile = "";
            string sHistFolderName = "";
            string sHistFolderPath = "";
            string sHistFolderPathWithSep = "";
            string sTimeStamp = "";
            bool bSaveAllFiles = false;
            string sModelNameNoExt = "";
            // When true, the callback agent is told at the end that the run finished, and the
            // message carries nRunStatus. Every assignment of true here is guarded by a client ID
            // other than "0", so scheduler runs are not notified this way.
            bool bNotifyClient = false;
            string sEstimationState = "";
            // This initial value is what gets reported as the least-squares error if reading the
            // objective after the estimation run throws, because that block swallows its
            // exceptions.
            double dLeastSquares = 1.2345;
            // The typed arrays below are filled by casts inside the first try block from the
            // object arguments passed in.
            double[] dVarValues = null;
            string[] sVarCharValues = null;
            bool[] bAltSourceUsed = null;
            bool[] bOverrideTagUsed = null;
            bool bRunOk = false;
            bool bIsClientRun = false;
            // tmpHistFileNames and tmpsFlags are parallel arrays: tmpHistFileNames[i] is saved
            // into the history folder at a given stage when tmpsFlags[i] is true. The stages use
            // indices 0 to 12, so the type 6 path needs at least 13 entries to reach its last
            // stage.
            string[] tmpHistFileNames = null;
            bool[] tmpsFlags = null;
            // This flag is set only after OutputData has run on the scheduler success path. It
            // gates the output-file processing after PrematureExit.
            bool bOutputWritten = false;
            // nErrIndex is a breadcrumb updated before and after risky calls and appended as EI=
            // to error messages. For example, EI=80 in a log means the exception came from
            // resolving an input variable against the flowsheet.
            int nErrIndex = 0;

            //---------------------- Pause for Debugging -------------------
            string sPauseFile = "";
            bool bUsePause = false;

            //---------- For processing ACM Simulation Configuration Variables ---------------
            List<string> tmpList = null;
            // aHSIDList is passed to every AcmVarToTag call. It is later handed to
            // AddLinesForTagsNotDirectlyLinkedToOutputVars together with the combined result and
            // indicator tag set.
            HashSet<int> aHSIDList = new HashSet<int>();

            // These two paths are filled only when writeback is suppressed. PrintOutputToFile
            // later writes tmpList to sxOutputFileNameAndPath.
            string sxOutputFileName = "";
            string sxOutputFileNameAndPath = "";

            // This reads the property and discards the value, so any effect comes only from the
            // property getter.
            _ = xModel.NeedToAttachCxsToCase;

            // Setup phase. An exception here lands in the catch below, while a helper that returns
            // an error jumps straight to PrematureExit and skips the loading-error messages that
            // follow this block.
            try
            {
                nErrIndex = 10;
                // Client ID "0" means the scheduler. bIsClientRun decides at the end whether the
                // scheduler's failed-run handling or its wait-after-success handling runs.
                bIsClientRun = !sClientID.Equals("0", StringComparison.InvariantCultureIgnoreCase);
                bNotifyClient = false;
                // A cast throws InvalidCastException if the array has another element type, and
                // the catch below turns that into a loading error. A null argument casts to null
                // and fails only later, when it is indexed.
                dVarValues = (double[])VarValue;
                sVarCharValues = (string[])VarCharVal;
                bAltSourceUsed = (bool[])xAltSourceUsed;
                bOverrideTagUsed = (bool[])xOverrideTagUsed;
                // Passing null to ChangeExtension strips the extension, so a model name Plant.dat
                // becomes Plant. This bare name is passed to UpdateHistFolderForACM at the end.
                sModelNameNoExt = Path.ChangeExtension(xModel.ModelName, null);
                // The resolved client name is used in log messages. It is also compared with "0"
                // when deciding whether the model object has to be reloaded.
                sClientName = GetClientNameByID(sClientID);
                nErrIndex = 20;

                // Debug pauses are possible only for COM service runs, and only when a Pause.txt
                // file exists in the model folder. That file is deleted at the very end of the
                // run.
                if (AOLServiceType == AOLServiceRunnerEnum.COM)
                {
                    sPauseFile = Path.Combine(xModel.OnDirModelFolder, "Pause.txt");
                    if (File.Exists(sPauseFile)) bUsePause = true;
                }

                // When writeback is suppressed, run-log lines are gathered in tmpList and an
                // output file path is resolved. Otherwise tmpList stays null, and each WriteRunLog
                // call receives that null by reference.
                if (WritebackSuppressed(xModel))
                {
                    tmpList = new List<string>();
                    sError = FileFolderUtils.GetOutputFilePathName(xModel, ref sxOutputFileName, ref sxOutputFileNameAndPath);
                    if (sError != "") goto PrematureExit;
                }

                // The first WriteRunLog call in a batch passes 1 and the model name, and later
                // calls pass 0 and an empty name, so only one heading line is written per batch.
                // This flag records whether the next call is the first.
                bFirstLogLine = true;

                dtStart = DateTime.Now; // start time of the model run
                // CreateHistFolder creates this run's history folder under HistoryRoot. It returns
                // the folder name and the timestamp that prefixes the working file name.
                sError = CreateHistFolder(true, xModel.HistoryRoot, xModel.ModelName, out sHistFolderName, out sTimeStamp);

                if (sError != "") goto PrematureExit;

                sHistFolderPath = Path.Combine(xModel.HistoryRoot, sHistFolderName);
                // This is the same path with a trailing separator, so the working file can be
                // moved into it by plain concatenation at the end.
                sHistFolderPathWithSep = string.Concat(Path.Combine(xModel.HistoryRoot, sHistFolderName), Path.DirectorySeparatorChar.ToString());

                sModelFileName = xModel.ModelName;            // model file name, with extension
                // The working copy is saved on request or after a failure. Its path is the model
                // folder plus the timestamp, a space and the file name: timestamp T and model
                // Plant.dat give "T Plant.dat" in the model folder. At the end it is moved into
                // the history folder under the plain model name.
                sWorkingFile = Path.Combine(xModel.OnDirModelFolder, string.Concat(sTimeStamp, " ", sModelFileName));

                // GetAMHistFielNames supplies the history file names for this model file.
                // ModelSaveFlags then sets a flag for each name from m_SaveFilesToHist and reports
                // whether every file should be saved.
                sError = FileNames.GetAMHistFielNames(sModelFileName, out tmpHistFileNames);
                if (sError != "") goto PrematureExit;

                sError = FileNames.ModelSaveFlags(m_SaveFilesToHist, sModelFileName, out bSaveAllFiles, tmpHistFileNames, out tmpsFlags);
                if (sError != "") goto PrematureExit;

                // The loaded model object is reused only when LoadOnce is set, the client name
                // equals "0" and AMObj already exists. Any other combination loads the object
                // again through SetUpAMObj, which can also change sAppName, bSuccessRun,
                // bNotifyClient and nRunStatus.
                if (!xModel.LoadOnce || sClientName != "0" || (xModel.AMObj == null))
                {
                    sError = SetUpAMObj(ref xModel, sClientName, ref xNotifiedObject, out sAppName, ref bSuccessRun, true, ref bNotifyClient, ref nRunStatus);
                    if (sError != "") goto PrematureExit;
                }

                //------------------ Simulation Configurations --------------------------------
                nErrIndex = 30;
                // ACMDoc is the flowsheet of the simulation document. Every mapped input variable
                // is resolved against it and written through it.
                ACMDoc = ((IAspenModelerDocument)xModel.AMObj.Simulation).Flowsheet;
                nErrIndex = 40;
            }
            catch (Exception)
            {
                // Appending the routine name makes sError non-empty even when the exception
                // arrived with no earlier message, so any exception in the setup phase takes the
                // loading-error branch below.
                sError = sError + "\r\nRoutine= " + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            // Only errors caught by the catch above reach this branch. Helper errors that jumped
            // to PrematureExit are logged there instead, with the EI breadcrumb.
            if (sError != "")
            {
                MessageToClientPanels(string.Format(Aset.ErrorLoadingPleaseCheckThatIsCorrectlyInstalled, sAppName, sAppName));
                // Client runs log the loading-error text together with the details and flag a
                // client notification. Scheduler runs log a message that names the client, the
                // application and the model.
                if (sClientID != "0")
                {
                    sMsg = string.Format(Aset.ErrorLoadingPleaseCheckThatIsCorrectlyInstalled, sAppName, sAppName) + "\r\n" + sError;
                    MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                    bNotifyClient = true;
                }
                else
                {
                    sMsg = string.Format(Aset.ClientEncounteredErrorLoadingModelExecution, sClientName, sAppName, xModel.ModelName) + "\r\n" + sError;
                    MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                }
            }
            else
            {
                // An m_MessageLevel of 3 or higher turns on the extra progress messages used
                // throughout the run.
                if (m_MessageLevel >= 3)
                {
                    WriteEngineLog(Aset.AboutToRunInitialisationScript);
                    MessageToClientPanels(Aset.AboutToRunInitialisationScript);
                }

                //--------------- Initialize -------------------
                nErrIndex = 50;
                // Exceptions from the flowsheet's Initialise script are swallowed, so a failed
                // initialisation never stops the run.
                try
                {
                    ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.Initialise();
                }
                catch { }

                nErrIndex = 60;
                // Run-type dispatch. Each failing branch sets nRunStatus and bSuccessRun,
                // optionally saves the working file and jumps to PrematureExit, and each
                // successful branch jumps to PrematureCompletion. An exception anywhere in this
                // block goes to the catch at its end, which logs EI and saves the working file
                // under the usual rules.
                try
                {
                    // Run type 0 fails with status 3 before anything is written to the model. The
                    // client is flagged for notification, while the scheduler only gets log and
                    // panel messages.
                    if (xModel.AcmRunType == 0) // Not Configured
                    {
                        bSuccessRun = false;
                        nRunStatus = 3;
                        MessageToClientPanels(Aset.ErrorUnknownRunTypeSelected);
                        MessageUtils.WriteEngineLog(Aset.ErrorInvalidRunTypeSelected, m_fnEngine, m_MaxLogFileSize);
                        if (sClientID != "0")
                        {
                            sMsg = string.Format(Aset.ClientRunTerminatedWithError, " ", sClientName);
                            MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                            bNotifyClient = true;
                        }
                        else
                        {
                            sMsg = string.Format(Aset.Client0RunTerminatedWithError, " ");
                            MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                            MessageToClientPanels(sMsg);
                        }

                        goto PrematureExit;
                    }
                    else if (xModel.AcmRunType == 1) // Steady State
                    {
                        MessageToClientPanels(Aset.SteadyStateRunUpdatingMappedInputVariables);

                        // nVarIndex counts matching input variables in m_lstVID order and is
                        // incremented before it is used, so the value arrays are read from index
                        // 1. The first matching variable uses slot 1, the second slot 2, and slot
                        // 0 is never read in this loop.
                        nVarIndex = 0;
                        nErrIndex = 70;
                        //----------------------- Update Mapped Input Tags --------------------------
                        foreach (string sVID in m_lstVID)
                        {
                            // An ID in m_lstVID that is missing from m_dicVIDVar throws
                            // KeyNotFoundException, which the outer catch reports with the current
                            // EI.
                            AOLVar aolVar = m_dicVIDVar[sVID];
                            // Only variables that belong to this model and take their value from a
                            // source tag are written into the flowsheet. Every other variable
                            // leaves nVarIndex unchanged.
                            if (aolVar.ModelID == xModel.ModelID && aolVar.HasSourceTagAsInput)
                            {
                                // The name is restored with real double quotes for the run log.
                                // The model itself is addressed through NameInAMFormat.
                                string sVarUnmodifiedName = aolVar.Name.Replace(AOLConstants.DoubleQuoteReplacement, "\"");

                                nErrIndex = 80;
                                // This is a late-bound call, so a name the flowsheet cannot
                                // resolve throws at run time and is reported with EI=80.
                                dynamic ModelVar = ACMDoc.Resolve(aolVar.NameInAMFormat);
                                nErrIndex = 90;

                                nVarIndex++;    // index of source variable

                                // Picks the tag whose unit type, units and name describe the
                                // incoming value. An override tag is found through the OverrideTag
                                // ID stored on the source or alternative-source tag entry. With
                                // both flags set, the chain is alternative-source tag, then its
                                // override tag.
                                TagInEng tagInEng;
                                if (bAltSourceUsed[nVarIndex])
                                {
                                    if (bOverrideTagUsed[nVarIndex])
                                    {
                                        // The inner lookup reads the alternative-source tag entry
                                        // only to get its OverrideTag ID. The outer lookup turns
                                        // that ID, as a string, into the tag actually used.
                                        tagInEng = m_dicTIDTagInEng[m_dicTIDTagInEng[aolVar.AltSourceTag.ToString()].OverrideTag.ToString()];
                                    }
                                    else
                                    {
                                        tagInEng = m_dicTIDTagInEng[aolVar.AltSourceTag.ToString()];
                                    }
                                }
                                else if (bOverrideTagUsed[nVarIndex])
                                {
                                    tagInEng = m_dicTIDTagInEng[m_dicTIDTagInEng[aolVar.SourceTag.ToString()].OverrideTag.ToString()];
                                }
                                else
                                {
                                    // This is the default case: the variable's own source tag,
                                    // keyed by its ID as a string.
                                    tagInEng = m_dicTIDTagInEng[aolVar.SourceTag.ToString()];
                                }

                                // This debug-only trace shows which tag fed each variable, using
                                // the same four cases as the selection above.
                                if (AOLDebug.IsAOLDebug())
                                {
                                    if (bAltSourceUsed[nVarIndex])
                                    {
                                        if (bOverrideTagUsed[nVarIndex])
                                        {
                                            MessageToClientPanels("Variable name: " + aolVar.NameInAMFormat + "   Name of override tag for alternative source tag: " + tagInEng.Name);
                                        }
                                        else
                                        {
                                            MessageToClientPanels(string.Format(Aset.VariableNameAlternativeSourceTagName, aolVar.NameInAMFormat, tagInEng.Name));
                                        }
                                    }
                                    else if (bOverrideTagUsed[nVarIndex])
                                    {
                                        MessageToClientPanels("Variable name: " + aolVar.NameInAMFormat + "   Name of override tag for source tag: " + tagInEng.Name);
                                    }
                                    else
                                    {
                                        MessageToClientPanels(string.Format(Aset.VariableNameSourceTagName, aolVar.NameInAMFormat, tagInEng.Name));
                                    }
                                }

                                // String tags skip the unit check. The string value is logged with
                                // a numeric value of 0 and written directly to the model variable.
                                if (tagInEng.ValueDataType == (short)TagDataType.String)
                                {
                                    if (bFirstLogLine)
                                    {
                                        WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, 0, "", "", 1, xModel.ModelName, sVarCharValues[nVarIndex]);
                                        bFirstLogLine = false;
                                    }
                                    else
                                    {
                                        WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, 0, "", "", 0, "", sVarCharValues[nVarIndex]);
                                    }

                                    sCharValue = sVarCharValues[nVarIndex];
                                    nErrIndex = 100;
                                    ModelVar.Value = sCharValue;
                                    nErrIndex = 110;
                                }
                                else
                                {
                                    // The tag's unit type must equal the variable's unit type. If
                                    // they differ, the run stops with status 3, the message goes
                                    // to both the panels and the engine log, and a client run is
                                    // flagged for notification.
                                    int newUnitID = tagInEng.UnitType;
                                    int modelVarUnitID = aolVar.VarUnitsType;

                                    if (modelVarUnitID != newUnitID)
                                    {
                                        string sMessage = string.Format(Aset.EventOccurredInRunProgressProcedureCybercode77693ClientTriedToRunAndFailedDueToUnitsConveBBB, sClientID, xModel.ModelName, aolVar.NameInAMFormat);
                                        MessageToClientPanels(string.Format(Aset.EventOccurredInRunProgressProcedureCybercode77693ClientTriedToRunAndFailedDueToUnitsConveBBB, sClientID, xModel.ModelName, aolVar.NameInAMFormat));
                                        MessageUtils.WriteEngineLog(sMessage, m_fnEngine, m_MaxLogFileSize);
                                        nRunStatus = 3;
                                        bSuccessRun = false;
                                        if (sClientID != "0") bNotifyClient = true;
                                        goto PrematureExit;
                                    }
                                    else
                                    {
                                        // Unit Processing....
                                        int sStreamUnits = tagInEng.SourceUnits;
                                        // aStreamUnits is the variable's units and sStreamUnits
                                        // the tag's source units. The value is converted from the
                                        // tag's units to the variable's units.
                                        int aStreamUnits = aolVar.VariableUnits;

                                        // GetUnitNames resolves display names for the variable's
                                        // unit type and units. They are used only in the run-log
                                        // lines.
                                        sError = GetUnitNames(modelVarUnitID, aStreamUnits, out sUnitTypeName, out sUnitsName);
                                        if (sError != "") goto PrematureExit;

                                        // *************** If Units is 44 - just take as is ****************
                                        if (modelVarUnitID != 44)
                                        {
                                            // For unit type 44 the else branch below passes the
                                            // value through unchanged. For any other unit type,
                                            // the value is converted only when the tag's source
                                            // units differ from the variable's units, and equal
                                            // units pass straight through.
                                            if (sStreamUnits != aStreamUnits)
                                            {
                                                // newUnitID equals modelVarUnitID here, so the
                                                // conversion uses the variable's own unit type from
                                                // dicUnitType, keyed by its ID as a string.
                                                dRunValue = m_TheStaticProjInfo.theUnitsGroup.dicUnitType[newUnitID.ToString()].UnitsConversion(dVarValues[nVarIndex], sStreamUnits, aStreamUnits);
                                                if (bFirstLogLine)
                                                {
                                                    WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dRunValue, sUnitTypeName, sUnitsName, 1, xModel.ModelName);
                                                    bFirstLogLine = false;
                                                }
                                                else
                                                {
                                                    WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dRunValue, sUnitTypeName, sUnitsName);
                                                }

                                                //-------------------- Set up MV in model -----------------
                                                nErrIndex = 120;
                                                // The converted value is written with the variable's
                                                // model units. All three numeric branches use this
                                                // same call, differing only in whether the value was
                                                // converted.
                                                SetAUVariableValueWithUnit(aolVar, ACMDoc, aolVar.UnitsInModel, dRunValue);
                                                nErrIndex = 130;
                                            }
                                            else
                                            {
                                                // No conversion is needed: the incoming value is
                                                // logged and written exactly as received.
                                                if (bFirstLogLine)
                                                {
                                                    WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dVarValues[nVarIndex], sUnitTypeName, sUnitsName, 1, xModel.ModelName);
                                                    bFirstLogLine = false;
                                                }
                                                else
                                                {
                                                    WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dVarValues[nVarIndex], sUnitTypeName, sUnitsName);
                                                }

                                                dRunValue = dVarValues[nVarIndex];

                                                //-------------------- Set up MV in model -----------------
                                                nErrIndex = 140;
                                                SetAUVariableValueWithUnit(aolVar, ACMDoc, aolVar.UnitsInModel, dRunValue);
                                                nErrIndex = 150;
                                            }
                                        }
                                        else
                                        {
                                            // For unit type 44 the value is logged and written
                                            // exactly as received, whatever units the tag carries.
                                            if (bFirstLogLine)
                                            {
                                                WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dVarValues[nVarIndex], sUnitTypeName, sUnitsName, 1, xModel.ModelName);
                                                bFirstLogLine = false;
                                            }
                                            else
                                            {
                                                WriteRunLog(ref tmpList, sClientID, sVarUnmodifiedName, tagInEng.Name, dVarValues[nVarIndex], sUnitTypeName, sUnitsName);
                                            }

                                            dRunValue = dVarValues[nVarIndex];

                                            //-------------------- Set up MV in model -----------------
                                            nErrIndex = 160;
                                            SetAUVariableValueWithUnit(aolVar, ACMDoc, aolVar.UnitsInModel, dRunValue);
                                            nErrIndex = 170;
                                        }
                                    }
                                }
                            }
                        }

                        // All inputs are set. A client, but not the scheduler, is told the model
                        // is running, with -1 as the status value.
                        MessageToClientPanels(Aset.StartingSteadyStateRun);
                        if (sClientID != "0")
                        {
                            xNotifiedObject.SendMessage(xModel.ModelName, Aset.ModelIsRunning, -1);
                        }
                        sMsg = string.Format(Aset.ClientStartedSteadyStateSimulationOfModel, sClientName, xModel.ModelName);
                        MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sMsg);

                        // DoAMSimRun performs the steady-state run and the history saves
                        // controlled by flags 0 and 1. A non-empty sError means the run could not
                        // be carried out at all, while bRunOk reports whether the run itself
                        // succeeded.
                        sError = DoAMSimRun(bUsePause, sPauseFile, xModel, sHistFolderPath, tmpHistFileNames, tmpsFlags[0], tmpsFlags[1], out bRunOk);
                        if (sError != "") goto PrematureExit;

                        if (bRunOk)
                        {
                            nRunStatus = 0;
                            bSuccessRun = true;
                            MessageToClientPanels(string.Format(Aset.ModelSteadyStateSimulationCompleted, sAppName, xModel.ModelName));
                            // Resets the heading flag so the output lines written by AcmVarToTag
                            // start with their own heading line. The estimation and optimization
                            // paths do the same before their AcmVarToTag calls.
                            bFirstLogLine = true;

                            nErrIndex = 180;
                            AcmVarToTag(ref tmpList, xModel, sClientID, ref bFirstLogLine, "Simulation", aHSIDList);
                            nErrIndex = 190;

                            goto PrematureCompletion;
                        }
                        else
                        {
                            // A failed simulation gives status 2. The working file is saved when
                            // the client's SaveAfterRun, or for the scheduler m_SchedulerSaveFlag,
                            // is above 0, or when all files are to be saved.
                            nRunStatus = 2;
                            bSuccessRun = false;
                            MessageToClientPanels(string.Format(Aset.ModelSteadyStateSimulationFailure, sAppName, xModel.ModelName));
                            WriteEngineLog(string.Format(Aset.ModelSteadyStateSimulationFailure, sAppName, xModel.ModelName));
                            if (sClientID != "0")
                            {
                                bNotifyClient = true;
                                if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }
                            }
                            else
                            {
                                if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }
                            }

                            goto PrematureExit;
                        }
                    }
                    else if (xModel.AcmRunType == 2) // Estimation...
                    {
                        // Estimation run. It defines an experiment from the input values, then
                        // runs the pre-recon script, a steady-state pass, the estimation and a
                        // final steady-state pass, saving history files between stages when their
                        // flags are set.
                        nErrIndex = 200;
                        MessageToClientPanels(Aset.StartingEstimationRun);
                        if (sClientID != "0")
                        {
                            xNotifiedObject.SendMessage(xModel.ModelName, Aset.ModelIsRunning, -1);
                        }

                        sMsg = string.Format(Aset.ClientStartedEstimationRunOfModel, sClientName, xModel.ModelName);
                        MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sMsg);

                        // -------------------------- Create Expt --------------------------
                        nErrIndex = 210;
                        // CreateSSExpt takes the same value arrays and override flags as the
                        // steady-state loop, plus the model's weight type. It reports an index
                        // through nVarIndex and reports whether the experiment exists through
                        // bExptCreated.
                        CreateSSExpt(ref tmpList, xModel, sClientID, dVarValues, sVarCharValues, bAltSourceUsed, bOverrideTagUsed, xModel.WeightType, out nVarIndex, out bExptCreated);
                        nErrIndex = 220;

                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(Aset.CompletedEstimationProblemDefinition);
                            MessageToClientPanels(Aset.CompletedEstimationProblemDefinition);
                        }

                        // Without an experiment the run stops with status 2, after the working
                        // file is saved under the usual rules.
                        if (!bExptCreated)
                        {
                            nRunStatus = 2;
                            MessageToClientPanels(Aset.ErrorOccurredDuringSetUpOfEstimationProblem);

                            if (sClientID != "0")
                            {
                                sMsg = string.Format(Aset.ClientErrorOccurredDuringSetUpOfEstimationProblem, sClientName);
                                MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                                if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }

                                bNotifyClient = true;
                            }
                            else
                            {
                                if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }

                                // **** Just send through the AOL engine log with the client number of 0
                                sMsg = string.Format(Aset.ClientErrorOccurredDuringSetUpOfEstimationProblem, "0");
                                if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles) xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                            }

                            goto PrematureExit;
                        }

                        // -------------------- Pre-Reconciliation Run ------------------------
                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(Aset.AboutToRunPreReconScript);
                            MessageToClientPanels(Aset.AboutToRunPreReconScript);
                        }

                        // --------------- debug pause ----------
                        if (bUsePause)
                        {
                            // Each debug pause sits between stages. An error returned by Pause
                            // ends the run like any other helper error.
                            sError = Pause(sPauseFile);
                            if (sError != "") goto PrematureExit;
                        }

                        // History save for stage 2, before the pre-recon script. The same
                        // flag-and-save pattern, each followed by an optional pause, repeats for
                        // stages 3, 4, 5 and 7 on this path.
                        if (tmpsFlags[2])
                        {
                            sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[2]);
                            if (sError != "") goto PrematureExit;

                            // --------------- debug pause ----------
                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }
                        }

                        //Run pre recon script
                        nErrIndex = 230;
                        // Errors from the flowsheet's PreRecon script are swallowed, and the run
                        // carries on to the steady-state pass.
                        try
                        {
                            ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.PreRecon();
                        }
                        catch { }
                        nErrIndex = 250;

                        if (bUsePause)
                        {
                            sError = Pause(sPauseFile);
                            if (sError != "") goto PrematureExit;
                        }

                        if (tmpsFlags[3])
                        {
                            sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[3]);
                            if (sError != "") goto PrematureExit;

                            // --------------- debug pause ----------
                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }
                        }

                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(Aset.StartingSteadyStateRun);
                            MessageToClientPanels(Aset.StartingSteadyStateRun);
                        }

                        // This is the steady-state pass before estimation. Exceptions from the
                        // mode change or from Run go to the outer catch, with EI 260 or 270.
                        nErrIndex = 260;
                        ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Steady State";
                        nErrIndex = 270;
                        ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
                        nErrIndex = 280;

                        // ------------------------- Do the Parameter Estimation ------------------
                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(Aset.StartingEstimationRun);
                            MessageToClientPanels(Aset.StartingEstimationRun);
                        }

                        // --------------- debug pause ----------
                        if (bUsePause)
                        {
                            sError = Pause(sPauseFile);
                            if (sError != "") goto PrematureExit;
                        }

                        if (tmpsFlags[4])
                        {
                            sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[4]);
                            if (sError != "") goto PrematureExit;

                            // --------------- debug pause ----------
                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }
                        }

                        //**************** After call to Run, need to check results to see if it succeeded *****
                        try
                        {
                            nErrIndex = 290;
                            ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Estimation";
                            nErrIndex = 300;
                            ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
                            nErrIndex = 310;

                            short nEstimationRunState = (short)((IAspenModelerDocument)xModel.AMObj.Simulation).EstimationRunState;
                            nErrIndex = 320;
                            dLeastSquares = (double)((IAspenModelerDocument)xModel.AMObj.Simulation).LeastSquaresObjective;
                            nErrIndex = 330;
                            // GetEstimationState turns the numeric EstimationRunState into the
                            // text logged below at message level 3.
                            sEstimationState = GetEstimationState(nEstimationRunState);
                            nErrIndex = 340;
                        }
                        catch { }

                        // ------------------------------ Post Reconciliation's Messages & save ---------------
                        // --------------- debug pause ----------
                        if (bUsePause)
                        {
                            sError = Pause(sPauseFile);
                            if (sError != "") goto PrematureExit;
                        }

                        if (tmpsFlags[5])
                        {
                            sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[5]);
                            if (sError != "") goto PrematureExit;

                            // --------------- debug pause ----------
                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }
                        }

                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(string.Format(Aset.EstimationRunCompletedWith, sEstimationState));
                            WriteEngineLog(string.Format(Aset.LeastSquareErrorIs, dLeastSquares));
                            MessageToClientPanels(string.Format(Aset.EstimationRunCompletedWith, sEstimationState));
                            MessageToClientPanels(string.Format(Aset.LeastSquareErrorIs, dLeastSquares));
                        }

                        // ------------- Set the RunMode to 'Steady State' ---------------------
                        nErrIndex = 350;
                        ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Steady State";
                        nErrIndex = 360;
                        ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
                        nErrIndex = 370;

                        if ((bool)((IAspenModelerDocument)xModel.AMObj.Simulation).Successful)
                        {
                            sMsg = string.Format(Aset.ModelSteadyStateEstimationPhaseCompleted, sAppName, xModel.ModelName);
                            WriteEngineLog(sMsg);
                            MessageToClientPanels(sMsg);

                            // Exceptions from the stage 7 save and from the PostRecon script are
                            // swallowed here. A goto from inside this try still leaves for
                            // PrematureExit when Pause or a save returns an error.
                            try
                            {
                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }

                                if (tmpsFlags[7])
                                {
                                    sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[7]);
                                    if (sError != "") goto PrematureExit;

                                    // --------------- debug pause ----------
                                    if (bUsePause)
                                    {
                                        sError = Pause(sPauseFile);
                                        if (sError != "") goto PrematureExit;
                                    }
                                }

                                // ----------------------- Run post Reconciliation script ------------------------
                                nErrIndex = 380;
                                ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.PostRecon();
                                nErrIndex = 390;
                            }
                            catch { }

                            // The estimation path succeeds with status 0, and AcmVarToTag is
                            // called under the Estimation label.
                            bSuccessRun = true;
                            nRunStatus = 0;
                            sMsg = string.Format(Aset.ModelSteadyStateEstimationCompleted, sAppName, xModel.ModelName);
                            WriteEngineLog(sMsg);
                            MessageToClientPanels(sMsg);

                            bFirstLogLine = true;
                            nErrIndex = 400;
                            AcmVarToTag(ref tmpList, xModel, sClientID, ref bFirstLogLine, "Estimation", aHSIDList);
                            nErrIndex = 410;
                            goto PrematureCompletion;
                        }
                        else
                        {
                            // A failed final steady-state pass gives status 2, with the usual save
                            // rules for the client or the scheduler.
                            nRunStatus = 2;
                            bSuccessRun = false;
                            sMsg = string.Format(Aset.ModelSteadyStateEstimationFailure, sAppName, xModel.ModelName);
                            MessageToClientPanels(sMsg);
                            WriteEngineLog(sMsg);
                            if (sClientID != "0")
                            {
                                bNotifyClient = true;
                                if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }
                            }
                            else
                            {
                                if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                {
                                    xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                }
                            }

                            goto PrematureExit;
                        }
                    }
                    else if (xModel.AcmRunType == 3) // Initialization
                    {
                        // Run types 3, 4 and 5 are rejected with status 3 before any model work. A
                        // client run is flagged for notification.
                        nRunStatus = 3;
                        bSuccessRun = false;
                        MessageToClientPanels(Aset.InitializationRunsAreNotCurrentlySupported);
                        MessageUtils.WriteEngineLog(Aset.ErrorInvalidRunTypeSelected, m_fnEngine, m_MaxLogFileSize);
                        if (sClientID != "0")
                        {
                            bNotifyClient = true;
                        }

                        goto PrematureExit;
                    }
                    else if (xModel.AcmRunType == 4) // Dynamics
                    {
                        nRunStatus = 3;
                        bSuccessRun = false;
                        MessageToClientPanels(Aset.DynamicsRunsAreNotCurrentlySupported);
                        MessageUtils.WriteEngineLog(Aset.ErrorInvalidRunTypeSelected, m_fnEngine, m_MaxLogFileSize);
                        if (sClientID != "0")
                        {
                            bNotifyClient = true;
                        }

                        goto PrematureExit;
                    }
                    else if (xModel.AcmRunType == 5) // Optimization
                    {
                        nRunStatus = 3;
                        bSuccessRun = false;
                        MessageToClientPanels(Aset.OptimizationRunsAreNotCurrentlySupported);
                        MessageUtils.WriteEngineLog(Aset.ErrorInvalidRunTypeSelected, m_fnEngine, m_MaxLogFileSize);
                        if (sClientID != "0")
                        {
                            bNotifyClient = true;
                        }

                        goto PrematureExit;
                    }
                    else if (xModel.AcmRunType == 6) // Estimation and optimization using AU
                    {
                        // Type 6 chains an estimation stage, pre-optimization scripts, the
                        // optimization and a final simulation, each gated by its own status check.
                        nErrIndex = 430;
                        MessageToClientPanels(Aset.StartingAspenUtilitiesOptimizationRun);

                        if (sClientID != "0")
                        {
                            xNotifiedObject.SendMessage(xModel.ModelName, Aset.ModelIsRunning, -1);
                        }

                        sMsg = string.Format(Aset.ClientStartedAspenUtilitiesOptimizationRunOfModel, sClientName, xModel.ModelName);
                        MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sMsg);

                        // This branch runs only when sAppName still equals its initial value. That
                        // holds when SetUpAMObj was skipped or returned the same name; otherwise
                        // the run stops with status 3 at the else below.
                        if (sAppName == "Aspen Utilities")            // Setting up estimation Experiment
                        {
                            if (AOLDebug.IsAOLDebug())
                            {
                                sMsg = Aset.SettingUpEstimationRun;
                            }

                            // --- setup estimation expt ---
                            nErrIndex = 440;
                            CreateSSExpt(ref tmpList, xModel, sClientID, dVarValues, sVarCharValues, bAltSourceUsed, bOverrideTagUsed, xModel.WeightType, out nVarIndex, out bExptCreated);
                            nErrIndex = 450;

                            if (m_MessageLevel >= 3)
                            {
                                WriteEngineLog(string.Format(Aset.CompletedEstimationProblemDefinition));
                                MessageToClientPanels(string.Format(Aset.CompletedEstimationProblemDefinition));
                            }

                            // Without an experiment the run stops with status 2. This is the same
                            // handling as on the estimation path, except that the scheduler
                            // message names sClientName.
                            if (!bExptCreated)
                            {
                                nRunStatus = 2;
                                MessageToClientPanels(Aset.ErrorOccurredDuringSetUpOfEstimationProblem);

                                if (sClientID != "0")
                                {
                                    sMsg = string.Format(Aset.ClientErrorOccurredDuringSetUpOfEstimationProblem, sClientName);
                                    MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                                    if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }

                                    bNotifyClient = true;
                                }
                                else
                                {
                                    if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }

                                    sMsg = string.Format(Aset.ClientErrorOccurredDuringSetUpOfEstimationProblem, sClientName);
                                    if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles) xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                                }

                                goto PrematureExit;
                            }

                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }

                            if (tmpsFlags[2])
                            {
                                sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[2]);
                                if (sError != "") goto PrematureExit;

                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }
                            }

                            //Invoke pre recon script
                            if (m_MessageLevel >= 3)
                            {
                                MessageToClientPanels(Aset.AboutToRunPreReconScript);
                            }

                            nErrIndex = 460;
                            ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.InvokeLibraryScript("Utilities", "PreRecon");
                            nErrIndex = 470;

                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }

                            if (tmpsFlags[3])
                            {
                                sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[3]);
                                if (sError != "") goto PrematureExit;

                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }
                            }

                            // --- do reconciliation run ---
                            sError = DoAMRecRun(bUsePause, sPauseFile, xModel, sHistFolderPath, tmpHistFileNames, tmpsFlags[4], tmpsFlags[5], tmpsFlags[6], out bRunOk);
                            if (sError != "") goto PrematureExit;

                            if (bRunOk)
                            {
                                sMsg = string.Format(Aset.ModelSteadyStateEstimationPhaseCompleted, sAppName, xModel.ModelName);
                                WriteEngineLog(sMsg);
                                MessageToClientPanels(sMsg);

                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }

                                if (tmpsFlags[7])
                                {
                                    sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[7]);
                                    if (sError != "") goto PrematureExit;

                                    // --------------- debug pause ----------
                                    if (bUsePause)
                                    {
                                        sError = Pause(sPauseFile);
                                        if (sError != "") goto PrematureExit;
                                    }
                                }

                                //------------- Invoke the PostRecon script ----------------------
                                nErrIndex = 480;
                                ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.InvokeLibraryScript("Utilities", "PostRecon");
                                nErrIndex = 490;

                                bFirstLogLine = true;

                                nErrIndex = 500;
                                AcmVarToTag(ref tmpList, xModel, sClientID, ref bFirstLogLine, "Estimation", aHSIDList);
                                nErrIndex = 510;
                            }
                            else
                            {
                                // An estimation-phase failure on this path sets status 3, while
                                // the other run failures in this method set 2.
                                nRunStatus = 3;
                                bSuccessRun = false;
                                sMsg = string.Format(Aset.ModelFailedDuringEstimationPhase, sAppName, xModel.ModelName);
                                MessageToClientPanels(sMsg);
                                WriteEngineLog(sMsg);
                                if (sClientID != "0")
                                {
                                    bNotifyClient = true;
                                    if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }
                                else
                                {
                                    if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }

                                goto PrematureExit;
                            }

                            // ------ Optimization run ------
                            if (bUsePause)
                            {
                                sError = Pause(sPauseFile);
                                if (sError != "") goto PrematureExit;
                            }

                            // History save for stage 8, before the pre-optimization scripts.
                            // Stages 11 and 12 follow the same pattern after a successful
                            // optimization.
                            if (tmpsFlags[8])
                            {
                                sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[8]);
                                if (sError != "") goto PrematureExit;

                                // --------------- debug pause ----------
                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }
                            }

                            //---------------------------- Run Pre Opt AM Macros -----------
                            nErrIndex = 530;
                            // The pre-optimization scripts run before the optimization, and an
                            // error string from them stops the run.
                            sError = RunAMPreOptScripts(xModel);
                            if (sError != "") goto PrematureExit;

                            // --------------- do optimization run ---
                            nErrIndex = 540;
                            // DoAMOptRun performs the optimization and the saves for stages 9 and
                            // 10. Its bRunOk decides between the post-optimization steps and a
                            // status 2 failure.
                            sError = DoAMOptRun(bUsePause, sPauseFile, xModel, sHistFolderPath, tmpHistFileNames, tmpsFlags[9], tmpsFlags[10], out bRunOk);
                            if (sError != "") goto PrematureExit;

                            if (bRunOk)
                            {
                                sMsg = string.Format(Aset.AspenUtilitiesModelOptimizationCompleted, xModel.ModelName);
                                WriteEngineLog(sMsg);
                                MessageToClientPanels(sMsg);

                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }

                                if (tmpsFlags[11])
                                {
                                    sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[11]);
                                    if (sError != "") goto PrematureExit;

                                    // --------------- debug pause ----------
                                    if (bUsePause)
                                    {
                                        sError = Pause(sPauseFile);
                                        if (sError != "") goto PrematureExit;
                                    }
                                }

                                //------------- Invoke the PostOpt script ----------------------
                                nErrIndex = 540;
                                ((dynamic)xModel.AMObj.ActiveDocument).Flowsheet.InvokeLibraryScript("Utilities", "PostOpt");
                                // PostOpt runs before the final simulation at the optimized
                                // values. That simulation's Successful flag is checked right after
                                // this if/else.
                                nErrIndex = 550;

                                if (bUsePause)
                                {
                                    sError = Pause(sPauseFile);
                                    if (sError != "") goto PrematureExit;
                                }

                                if (tmpsFlags[12])
                                {
                                    sError = SaveFileToHistFolder(xModel, sHistFolderPath, tmpHistFileNames[12]);
                                    if (sError != "") goto PrematureExit;

                                    // --------------- debug pause ----------
                                    if (bUsePause)
                                    {
                                        sError = Pause(sPauseFile);
                                        if (sError != "") goto PrematureExit;
                                    }
                                }

                                //------------- Do final simulation at Optimized Expt/Rec values --
                                nErrIndex = 560;
                                ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
                                nErrIndex = 570;
                            }
                            else
                            {
                                bSuccessRun = false;
                                nRunStatus = 2;
                                sMsg = string.Format(Aset.AspenUtilitiesModelFailedDuringOptimizationRun, xModel.ModelName);
                                MessageToClientPanels(sMsg);
                                WriteEngineLog(sMsg);
                                if (sClientID != "0")
                                {
                                    bNotifyClient = true;
                                    if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }
                                else
                                {
                                    if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }

                                goto PrematureExit;
                            }

                            // Final check for type 6: the post-optimal simulation must report
                            // Successful for the run to end with status 0.
                            if (((IAspenModelerDocument)xModel.AMObj.Simulation).Successful == true)
                            {
                                nRunStatus = 0;
                                bSuccessRun = true;
                                sMsg = string.Format(Aset.AspenUtilitiesModelPostOptimalSimulationCompleted, xModel.ModelName);
                                WriteEngineLog(sMsg);
                                MessageToClientPanels(sMsg);

                                bFirstLogLine = true;

                                nErrIndex = 580;
                                AcmVarToTag(ref tmpList, xModel, sClientID, ref bFirstLogLine, "Optimization", aHSIDList);
                                nErrIndex = 590;

                                goto PrematureCompletion;
                            }
                            else
                            {
                                nRunStatus = 2;
                                bSuccessRun = false;
                                sMsg = string.Format(Aset.AspenUtilitiesModelFailedDuringPostOptimalSimulationRun, xModel.ModelName);
                                MessageToClientPanels(sMsg);
                                WriteEngineLog(sMsg);
                                if (sClientID != "0")
                                {
                                    bNotifyClient = true;
                                    if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }
                                else
                                {
                                    if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                                    {
                                        xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                                    }
                                }

                                goto PrematureExit;
                            }
                        }
                        else
                        {
                            // A type 6 request with a different application name is rejected with
                            // status 3, and a client is flagged for notification.
                            MessageToClientPanels(string.Format(Aset.ThisRunOptionIsNotSupportedBy, sAppName));
                            nRunStatus = 3;
                            bSuccessRun = false;
                            if (sClientID != "0")
                            {
                                bNotifyClient = true;
                            }
                            goto PrematureExit;
                        }
                    }
                    else
                    {
                        // An unknown run type logs a message and exits. nRunStatus and bSuccessRun
                        // keep whatever values they had at that point.
                        sMsg = Aset.ErrorUnknownRunTypeSelected;
                        WriteEngineLog(sMsg);
                        MessageToClientPanels(sMsg);
                        goto PrematureExit;
                    }

                    //----------------------------------------- Successful Completion -------------------------------
                    PrematureCompletion:; // A Label for premature successful completion of a model run

                    // This code is reached only through the three success gotos, from the
                    // steady-state, estimation and type 6 paths.
                    sMsg = string.Format(Aset.ModelRunSuccessfully, sAppName, xModel.ModelName);
                    WriteEngineLog(sMsg);
                    MessageToClientPanels(sMsg);

                    // Scheduler runs record the status, the completion time and the duration on
                    // the model history.
                    if (sClientID == "0")
                    {
                        xModel.MHistory.LastRunStatus = nRunStatus;
                        xModel.MHistory.LastRunCompleted = DateTime.Now;
                        // The OLE Automation day difference is converted back through FromOADate
                        // and scaled by 1440 minutes per day, then truncated by the int cast. A
                        // difference of 0.25 days gives 360, and fractions of a minute are
                        // dropped.
                        xModel.MHistory.LastRunLasted = ((int)((DateTime.FromOADate(xModel.MHistory.LastRunCompleted.ToOADate() - dtStart.ToOADate())).ToOADate() * 1440));
                    }
                    // Marks the model run as converged. An error string ends the run at this point
                    // and skips formula evaluation and output.
                    sError = xModel.SetModelRunStatusToSuccessful(ConvergenceStatusEnum.Converged);
                    if (sError != "") goto PrematureExit;

                    //--------------------------- Do Final AOL Excel Processing -------
                    nErrIndex = 600;
                    // The Excel check and the formula evaluation for this client run only after
                    // the model has been marked successful.
                    FormulaUtils.CheckAOLExcel();
                    nErrIndex = 610;
                    AppContentBase.EvaluateAllFormula(sClientID, AppContentBase.m_fnEngine);
                    nErrIndex = 620;

                    // When a watchdog tag is configured, it receives m_ModelWDogCount as its
                    // client "0" value. A failure is logged and does not fail the run.
                    if (sClientID == "0" && xModel.WatchDog > 0)
                    {
                        // only use 0 Client 
                        try
                        {
                            AppContentBase.m_dicTIDTagInEng[xModel.WatchDog.ToString()].ValueObjects["0"].Value = (double)m_ModelWDogCount;
                        }
                        catch (Exception ex04)
                        {
                            string sWatchDogErr = ex04.Message + "\r\n" + ex04.StackTrace;
                            sWatchDogErr = string.Format(Aset.ErrorEncounteredWhileResettingModelWatchdogValueForModel, xModel.ModelName) + "\r\n" + sWatchDogErr;
                            WriteEngineLog(sWatchDogErr);
                        }
                    }
                    // Client runs are logged under the client's name and flagged for the
                    // completion message sent at the end.
                    if (sClientID != "0")
                    {
                        //** Log on Client only 
                        sMsg = string.Format(Aset.ClientFinishedRunningModelSuccessfully, sClientName, xModel.ModelName);
                        MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sMsg);

                        bNotifyClient = true; // Flag for msg to return to Client

                        // A successful client run saves the working file only when SaveAfterRun is
                        // exactly 1 or all files are saved. The failure paths save for any value
                        // above 0, so a setting of 2 saves only failed runs.
                        if ((m_dicClient[sClientID].SaveAfterRun == 1) | bSaveAllFiles)
                        {
                            //save the model after run, if option is set to 1
                            xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                        }
                    }
                    else
                    {
                        // **** Just send through the AOL engine log with the client number of 0
                        sMsg = string.Format(Aset.ClientFinishedRunningModelSuccessfully, "0", xModel.ModelName);
                        MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(sMsg);

                        // The scheduler uses the same rule with m_SchedulerSaveFlag: a value of 1
                        // saves after success, and any value above 0 saves after a failure.
                        if ((m_SchedulerSaveFlag == 1) | bSaveAllFiles)
                        {
                            //save the model after run, if option is set to 1
                            xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                        }

                        // SaveModelAfterSuccRun saves the loaded document itself, separately from
                        // the timestamped working copy.
                        if (xModel.SaveModelAfterSuccRun) xModel.AMObj.SaveDocument();

                        // ************************ Put all required outputs on the server ********************************
                        nErrIndex = 630;
                        // OutputData writes the model's result and post-run indicator tags.
                        // bOutputWritten then lets PrematureExit complete the output file.
                        OutputData(xModel, xModel.HsResultTID, xModel.HsPostRunIndicatorTID);
                        nErrIndex = 640;
                        // *************************************************************************************************
                        bOutputWritten = true;
                    }
                }
                catch (Exception ex05)
                {
                    // Any exception in the run phase is logged with its stack trace and the EI
                    // breadcrumb, and the working file is saved under the same rules as other
                    // failures. nRunStatus and bSuccessRun keep the values they held when the
                    // exception occurred.
                    sMsg = ex05.Message + "\r\n" + ex05.StackTrace;
                    sMsg = string.Format(Aset.ErrorEncounteredDuringModelExecution, sAppName, xModel.ModelName) + "\r\n" + sMsg + "\r\nEI=" + nErrIndex.ToString();
                    MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
                    MessageToClientPanels(sMsg);
                    if (sClientID != "0")
                    {
                        if ((m_dicClient[sClientID].SaveAfterRun > 0) | bSaveAllFiles)
                        {
                            xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                        }
                        bNotifyClient = true;
                    }
                    else
                    {
                        if ((m_SchedulerSaveFlag > 0) | bSaveAllFiles)
                        {
                            xModel.AMObj.SaveDocumentAs(sWorkingFile, (object)true);
                        }
                    }
                }
            }

            // Control from all branches continues here: output file, error log, history folder
            // handling, application close, client notification and scheduler follow-up, in that
            // order.
            PrematureExit:; // A label for unsuccessful premature completion of a model run

            if (bOutputWritten)
            {
                // Result and indicator tag IDs are merged into one set without duplicates; for
                // example {5,7} and {7,9} give {5,7,9}.
                HashSet<int> tmpAllHSIDList = new HashSet<int>();

                foreach (int nIndicatorTID in xModel.HsPostRunIndicatorTID)
                {
                    if (!tmpAllHSIDList.Contains(nIndicatorTID)) tmpAllHSIDList.Add(nIndicatorTID);
                }
                foreach (int nResultTID in xModel.HsResultTID)
                {
                    if (!tmpAllHSIDList.Contains(nResultTID)) tmpAllHSIDList.Add(nResultTID);
                }

                // AddLinesForTagsNotDirectlyLinkedToOutputVars works from the merged set and
                // aHSIDList, adds lines to tmpList and returns a message. A non-empty message is
                // logged with the routine name, and tmpList is then written to the output file.
                sOutputMsg = AddLinesForTagsNotDirectlyLinkedToOutputVars(sClientID, tmpAllHSIDList, aHSIDList, sxOutputFileNameAndPath, ref tmpList);
                if (sOutputMsg.Length > 0)
                {
                    sOutputMsg = sOutputMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sOutputMsg, true);
                    MessageToClientPanels(sOutputMsg);
                    sOutputMsg = "";
                }
                PrintOutputToFile(tmpList, sxOutputFileNameAndPath);
            }

            // An sError set anywhere, including on the loading-error path, is logged here with the
            // routine name and the EI breadcrumb.
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI=" + nErrIndex.ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sError, true);
                MessageToClientPanels(sError);
            }

            // ** bring working output file to the history folder
            if (File.Exists(sWorkingFile))
            {
                // The working copy exists only if a save happened. It is moved into the history
                // folder under the plain model file name, dropping the timestamp prefix. Its
                // destination was built from the folder name before RenameHistFolderOnSuccess
                // runs, so the move has to come first.
                File.Move(sWorkingFile, sHistFolderPathWithSep + sModelFileName);
            }

            // History maintenance: update the model's history folder, rename this run's folder
            // only on success, then call CleanUpHistoryFolders for the model.
            UpdateHistFolderForACM(xModel.OnDirModelFolder, xModel.HistoryRoot, sModelNameNoExt, xModel.ModelName);

            if (bSuccessRun) RenameHistFolderOnSuccess(true, xModel.HistoryRoot, sHistFolderName);

            CleanUpHistoryFolders(true, xModel.HistoryRoot, xModel.ModelName);

            try
            {
                // Closing the application and sending the final client message share one try. An
                // exception in either is swallowed, so OnRunnerExit and the scheduler follow-up
                // still run. The client receives nRunStatus, and clearing the ref parameter clears
                // the caller's reference too.
                CloseAMApp(xModel, sClientName);
                if (bNotifyClient)
                {
                    // Notify Client that model run is completed
                    xNotifiedObject.SendMessage(xModel.ModelName, "", nRunStatus);
                }
                xNotifiedObject = null;
            }
            catch { }

            // OnRunnerExit is called on every path that reaches this point, for clients and the
            // scheduler alike.
            xModel.OnRunnerExit(sClientID);

            // For scheduler runs only, any error text or a non-zero status counts as a failed run.
            // Otherwise WaitAfterSuccesfulRun is called.
            if (!bIsClientRun)
            {
                if (sError != "" || nRunStatus != 0)
                {
                    xModel.PostFailedRunActions(ModelRunStatusEnum.Failed, (short)0);
                }
                else
                {
                    xModel.WaitAfterSuccesfulRun();
                }
            }

            // The pause file is removed, so the next run does not pause unless the file is created
            // again. A failure to delete it is ignored.
            if (bUsePause && !string.IsNullOrEmpty(sPauseFile))
            {
                try
                {
                    if (File.Exists(sPauseFile)) File.Delete(sPauseFile);
                }
                catch { }
            }
        }
    }
}
