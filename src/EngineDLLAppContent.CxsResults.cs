/*
 * Moves simulation results out of a CXS case into engine tags, and manages the life of the
 * simulator case behind a model: opening the model file, closing or killing it, and cleaning up
 * its processes. CxsVariableValuesToTags reads the shared static maps m_lstVID, m_dicVIDVar and
 * m_dicTIDTagInEng and writes into each tag's per-client value object. OpenModelFile first calls
 * TerminateCxsCase if a case is still attached. It then records the processes that appear while
 * the case is created, so TerminateCxsCase can later remove them. The dynamic-model helpers read
 * the step size and keep a time baseline file. Every method returns an error string that is empty
 * on success, with the routine name appended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using AspenTech.AspenCxs;
using AOLLocalization.Properties;
using AOLUtils;


namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
		/// <summary>
		/// Walks the variable IDs in m_lstVID in order and skips variables of other models. For
		/// each one it picks a target tag ID from the run mode, reads the value from the case with
		/// BatchGet, logs it, and stores it in the tag's value object for sClientID. The first
		/// error stops the loop through break, so tags written before it keep their new values.
		/// hsTIDLinkedToOutputVar is filled with every target tag ID reached, even one whose read
		/// then fails.
		/// </summary>
		public static string CxsVariableValuesToTags(ref List<string> lstLineForFileOutput,
			IEngModel xModel, string sClientID, bool bIsForLookAhead, AcmRunTypeEnum iAcmRunType,
			HashSet<int> hsTIDLinkedToOutputVar
		)
		{
			// Every step that sets sRc to a non-empty value is followed by break, so the loop ends
			// at the first failing variable and that message is returned.
			string sRc = "";


			try {
				AOLVar aolVarGet;
				TagInEng xTagInEngSet;
				string sAPIDRef, sErrorMsg;
				int iTIDSet, iSourceUnits, iVarUnitsFromXL, iVarUnitsFromTag, iVarUnitsFromModel;
				ModelTypeEnum iModelType;
				string sUnitsGet, sUnitsForCxs;
				object oVarValue;
				double dVarValue;
				bool bIsFirstLine = true;
				ValueObject xValueObject;


				iModelType = (ModelTypeEnum)xModel.ModelType;
				foreach (string sKey in m_lstVID) {
					// A variable ID missing from m_dicVIDVar throws here, and the outer catch
					// turns it into the returned error.
					aolVarGet = m_dicVIDVar[sKey];
					// The stored name is converted from its ADO-ready form before it is used as
					// the CXS variable path.
					sAPIDRef = StringUtils.FromADOReadyString(aolVarGet.Name);
					if (xModel.ModelID != aolVarGet.ModelID)
						continue;

					// Look-ahead takes priority over the run type. IL_Normal and IL_Extra both use
					// TargetTag and RTO uses RTOResultsValue. Any other run type leaves 0, so the
					// variable is skipped.
					iTIDSet = 0;
					if (bIsForLookAhead) 
						iTIDSet = aolVarGet.LookAheadResult;
					else if (iAcmRunType == AcmRunTypeEnum.IL_Normal)
						iTIDSet = aolVarGet.TargetTag;
					else if (iAcmRunType == AcmRunTypeEnum.IL_Extra)
						iTIDSet = aolVarGet.TargetTag;
					else if (iAcmRunType == AcmRunTypeEnum.RTO)
						iTIDSet = aolVarGet.RTOResultsValue;
					if (iTIDSet == 0)
						continue;

					// The tag ID is recorded before the value is read, so the caller sees it
					// linked even when a later step fails.
					if (!hsTIDLinkedToOutputVar.Contains(iTIDSet))
						hsTIDLinkedToOutputVar.Add(iTIDSet);

					// Tags are keyed by the string form of the tag ID, and each tag keeps a
					// separate value object per client ID.
					xTagInEngSet = m_dicTIDTagInEng[iTIDSet.ToString()];
					xValueObject = xTagInEngSet.ValueObjects[sClientID];
					//Assign values

					if (xTagInEngSet.ValueDataType == (int)TagDataEnum.SP_CHAR) {
						// Character tags are read with an empty units string and get no
						// conversion, missing-value or quality handling. A null result leaves
						// CharVal unchanged and is not treated as an error.
						sUnitsForCxs = "";
						oVarValue = xModel.CxsCase.BatchGet(sAPIDRef, "value", sUnitsForCxs);
						if (oVarValue != null) {
							string sCharVal = oVarValue.ToString();
							// Only the first line written in this call, whether character or
							// numeric, asks WriteRunLog for descriptors.
							if (bIsFirstLine) {
								WriteRunLog(ref lstLineForFileOutput, sClientID, sAPIDRef, xTagInEngSet.Name, 0, "", "", (short)need_descriptors.yes, "", sCharVal);
								bIsFirstLine = false;
							}
							else
								WriteRunLog(ref lstLineForFileOutput, sClientID, sAPIDRef, xTagInEngSet.Name, 0, "", "", (short)need_descriptors.no, "", sCharVal);

							xValueObject.CharVal = sCharVal;
						}
						continue;
					}
					//Get units conversion
					iVarUnitsFromModel = aolVarGet.VarUnitsType;
					iVarUnitsFromTag = xTagInEngSet.UnitType;
					iSourceUnits = xTagInEngSet.SourceUnits;
					iVarUnitsFromXL = aolVarGet.VariableUnits;
					// Only the error return of this lookup is used here; the unit name it yields
					// is replaced on the next line by UnitsInModel.
					sRc = m_TheStaticProjInfo.theUnitsGroup.GetUNameByIDs(iModelType, iVarUnitsFromModel, iVarUnitsFromXL, out sUnitsGet);
					if (sRc.Length > 0)
						break;

					sUnitsGet = aolVarGet.UnitsInModel; //CxsCase.BatchGet wants extended units here

					//NOTE: the next IF is for Aspen Plus ONLY. The cxsvar units must be in the same physical
					//type PMass, not exactly @iVarUnitsFromXLID. We could retrieve the mass rates as molar rates
					//and then convert back... c'mon.
					if (iVarUnitsFromXL == (int)unit_type.csuKEYDEFINED)  {
						switch (iModelType) {
							case ModelTypeEnum.APlusModel_WithAMProcess:
							case ModelTypeEnum.APlusDyn_WithAMProcess:
							case ModelTypeEnum.Unknown:
								sUnitsGet = ""; break;
						}
					}

					// Unlike the character branch, a null numeric result is an error and ends the
					// loop.
					oVarValue = xModel.CxsCase.BatchGet(sAPIDRef, "value", sUnitsGet);
					if (oVarValue == null) {
						dVarValue = 1e+35;
						sRc = string.Format(Resources.ResultForVariableIsNotAvailable, sAPIDRef) + "\r\n";
						break;
					}

					try {
						// Unboxing succeeds only when the object holds exactly a double. Any other
						// boxed type, for example a float 1.5, throws here and falls back to
						// parsing its text "1.5" with the current culture.
						dVarValue = (double)oVarValue;
					}
					catch {
						try {
							string sTestParse = oVarValue.ToString().Trim();
							bool bRcConv=Double.TryParse(sTestParse, out dVarValue);
							if (!bRcConv) {
								sRc = string.Format(Resources.TheValueForVariableCannotBeParsedAsADouble, sTestParse, sAPIDRef);
								break;
							}
						}
						catch(Exception e) {
							sRc = string.Format(Resources.ErrorEncounteredWhileProcessingRetrievedResultObjectForVariable, sAPIDRef) + "\r\n" + e.Message + "\r\n" + e.StackTrace;
							break;
						}
					}

					// These unit names are used for the run log line only. The stored value is
					// converted further down using the unit IDs.
					sRc = GetUnitNames(iVarUnitsFromModel, iVarUnitsFromXL, out sUnitsGet, out sErrorMsg);
					if (sRc.Length > 0)
						break;

					// Logging happens before the physical-type check below, so a mismatched
					// variable still appears in the run log before the error stops the loop.
					if (bIsFirstLine) {
						WriteRunLog(ref lstLineForFileOutput, sClientID, sAPIDRef, xTagInEngSet.Name, dVarValue, sUnitsGet, sErrorMsg, (short)need_descriptors.yes);
						bIsFirstLine=false;
					}
					else
                        WriteRunLog(ref lstLineForFileOutput, sClientID, sAPIDRef, xTagInEngSet.Name, dVarValue, sUnitsGet, sErrorMsg);
                    //line below added for mantis 10642: Error converting value from KPA to KILOBAR During ModelDLL Execution."if source and target are not the same units"
                    if (iVarUnitsFromTag != iVarUnitsFromModel)
                    {
                         sRc = string.Concat(string.Format(Resources.ErrorEncounteredWhileRunning, xModel.ModelName), "\r\n", string.Format(Resources.PhysicalTypeMismatchBetweenVariable, sAPIDRef), "\r\n", string.Format(Resources.AndTag, xTagInEngSet.Name));
                        break;
                    }
                    else if (iVarUnitsFromModel != (int)unit_type.csuKeyPressure) {
						//mantis 8689: KAMO should use Kiloactual for absolute Pressure
						//Since the APIs have a problem using system K and their bar units (K), we'll use system K only for Delta P 
						//and Kg/cm2g for Pressure. Let's do a manual conversion here. The cxsvar units must be the same as in tag
						if (iSourceUnits != iVarUnitsFromXL) {
							// The missing-value sentinel is never converted; it becomes -9999.0
							// with quality 1. Good values never call SetQuality here.
							if (NumericalUtils.EqualsToRMiss(dVarValue)) {
								xValueObject.Value = -9999.0;
								xValueObject.SetQuality(1);
							}
							else
								xValueObject.Value = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType[iVarUnitsFromTag.ToString()].UnitsConversion(dVarValue, iVarUnitsFromXL, iSourceUnits);
						}
                        else if (NumericalUtils.EqualsToRMiss(dVarValue))
                        {
                            xValueObject.Value = -9999.0;
                            xValueObject.SetQuality(1);
                        }
                        else
                        {
                            xValueObject.Value = dVarValue;
                        }
                    } else if (NumericalUtils.EqualsToRMiss(dVarValue))
                    {
                        xValueObject.Value = -9999.0;
                        xValueObject.SetQuality(1);
                    }
                    else
                    {
                        xValueObject.Value = dVarValue;
                    }					
                }
		
			}
			catch (Exception e) {
				// Any exception, such as a missing tag or client key, becomes its message plus
				// stack trace.
				sRc = e.Message + "\r\n" + e.StackTrace;
			}

			if (sRc != "") {
				// Every method here appends the declaring type and method signature to a non-empty
				// error, so the log shows where it came from.
				sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}

			return sRc;
		}

		/// <summary>
		/// Joins the collected run log lines with CRLF and passes them to PutFileContent. A null or
		/// empty list, or an empty path, writes nothing. Errors are not returned: they go to the
		/// engine log and to the client panels.
		/// </summary>
		public static void PrintOutputToFile (List<string> lstLineForFileOutput, string sOutputFilePathName)
		{
			string sError="";

			try {
				if (lstLineForFileOutput!=null && lstLineForFileOutput.Count > 0 && !string.IsNullOrEmpty(sOutputFilePathName)) {
					//merge into file
					sError = FileFolderUtils.PutFileContent(sOutputFilePathName, string.Join("\r\n", lstLineForFileOutput));
				}
			}
			catch(Exception e) {
				sError = e.Message + "\r\n" + e.StackTrace;
			}

			if (sError != "") {
				sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				//log
				MessageUtils.WriteEngineLog(sError, m_fnEngine, m_MaxLogFileSize);
				MessageToClientPanels(sError);
			}
		}

        /// <summary>
        /// Closes the simulator case attached to a model and removes its processes. AU models, and
        /// ACM AMR models that attach CXS or run with an RTO model name, are closed through
        /// TerminateAMCase; all others through CxsCase. For client "0" with LoadOnce, the case is
        /// kept open unless the memory check or a caller error with
        /// TerminateModelOnErrorEvenIfLoadOnceIsOn asks for termination.
        /// </summary>
        public static string TerminateCxsCase(bool bCallerHasError, bool bWait, ref IEngModel xModel, string sClientID)
        {
            bool bTerminateProcess = false;
            bool bTerminateForMemory = false;
            bool bProcessEnded;
            string sRc = "";
            double dPrivateMem;
            float fWorkingSet;
            bool bRegDel = true;

            try
            {
                bool bIsAUModelOrACMAMRModel;
                ModelTypeEnum iModelType = (ModelTypeEnum)xModel.ModelType;

                // An ACM AMR model counts as AM-handled only when it must attach CXS to the case
                // or a global RTO model name is set.
                bIsAUModelOrACMAMRModel = xModel.IsAUModel || (xModel.IsACMAMRModel && (xModel.NeedToAttachCxsToCase || !string.IsNullOrWhiteSpace(EngineDLLAppContent.m_RTOModelName)));
                if (!bIsAUModelOrACMAMRModel)
                {
                    if (xModel.CxsCase == null)
                    {
                        // With no live handle there is nothing to close, but leftover processes
                        // for this model file or PID are still cleaned before returning success.
                        ModelUtils.CleanModelProcessesByModelFilePathNameAndThenByPID(xModel, ref bTerminateProcess);
                        DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, iModelType, APlusRunType.NormalRun, xModel.RunModelInRTOMode);

                        goto ExitPoint;
                    }
                }
                else
                {
                    if (xModel.AMObj == null)
                    {
                        ModelUtils.CleanModelProcessesByModelFilePathNameAndThenByPID(xModel, ref bTerminateProcess);
                        DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, iModelType, APlusRunType.NormalRun, xModel.RunModelInRTOMode);

                        goto ExitPoint;
                    }
                }

				//ONLY CLOSE TO RECLAIM MEMORY IF GLOBAL ENGINE - NOT LinkID
                if (sClientID.Equals("0", StringComparison.InvariantCultureIgnoreCase) && xModel.LoadOnce)
                {
                    // A failing memory check is logged only at message level 3 or higher and then
                    // discarded, so it never blocks the decision below.
                    sRc = xModel.CheckMemoryUsage(out bTerminateForMemory);
                    if (sRc != "")
                    {
                        if (m_MessageLevel >= 3)
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sRc, true);

                        sRc = "";
                    }

                    // Example: LoadOnce on, memory within limits and no caller error, so the
                    // method returns with the case still open for the next run.
                    if (!bTerminateForMemory && !(xModel.TerminateModelOnErrorEvenIfLoadOnceIsOn && bCallerHasError))
                        goto ExitPoint;
                }

                //model is not closed, close
                try
                {
                    // Only the plain Aspen Plus types wait, sleeping WaitBeforeClose seconds one
                    // second at a time, and only when bWait is set.
                    if (iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusDyn || iModelType == ModelTypeEnum.APlusRTOModel)
                    {
                        int iWaitBeforeClose = xModel.WaitBeforeClose;

                        if (bWait)
                        {

                            if (m_MessageLevel >= 3)
                            {
                                string msg = string.Format(Resources.WaitingSecondsBeforeClosingModel, iWaitBeforeClose);
                                MessageUtils.WriteEngineLog(msg, m_fnEngine, m_MaxLogFileSize);
                                MessageToClientPanels(msg);
                            }

                            for (int ii = 0; ii < iWaitBeforeClose; ii++)
                                Thread.Sleep(1000);
                        }
                    }
					
                    // Errors from the AM close are logged and cleared, so they never reach the
                    // caller.
                    if (bIsAUModelOrACMAMRModel)
                    {
                        sRc = TerminateAMCase((APModel)xModel);
                        if (sRc != "")
                        {
                            MessageUtils.WriteEngineLog(sRc, m_fnEngine, m_MaxLogFileSize);
                            MessageToClientPanels(sRc);
                            sRc = "";
                        }
                    }
                    else
                    {
                        //mantis 10252: After failure to solve, do not try to save case.
                        try {
						    // A dynamic LoadOnce case that is not saved after each run is saved
						    // just before closing. Any save failure is swallowed so the close
						    // still proceeds.
						    if (xModel.IsDynamicCase && !xModel.SaveModelAfterSuccRun && xModel.LoadOnce) {
							    //8997: save dynamic model to avoid cxErrSet for Close, followed by KillProcess
							    xModel.CxsCase.Save();
						    }
                        }
                        catch (Exception) {
                        }

						// These types are killed instead of closed. HYSYS types go through
						// CloseAndThenKillHYSYSCase, and the others through KillCase.
						if (iModelType == ModelTypeEnum.EDRModel ||
							iModelType == ModelTypeEnum.HYSYS ||
							iModelType == ModelTypeEnum.HYSYS_DYN ||
							iModelType == ModelTypeEnum.APlusModel_WithAMProcess ||
							iModelType == ModelTypeEnum.APlusDyn_WithAMProcess ||
							iModelType == ModelTypeEnum.Unknown ||
							(!bRegDel && (iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusDyn || iModelType == ModelTypeEnum.APlusRTOModel))
							)
						{

							//mantis 8843: Local Service won't save on destroy
							//also, we can't leave a Save in the Cxs Destroy, because if we do, and LoadOnce is ON, 
							//cxErrSet with HYSYS will occur
							// (there may be several models opned by now: some AOL and some PCE)


							if (iModelType==ModelTypeEnum.HYSYS || iModelType==ModelTypeEnum.HYSYS_DYN) {
								xModel.CloseAndThenKillHYSYSCase();
							}
							else {
								xModel.CxsCase.KillCase();
							}


						}
						else
						{
							// All remaining types close normally through CXS.
							xModel.CxsCase.CloseCase();
						}
					}
				}
                catch {
					//try to kill the process ourselves
				}
                finally
                {
                    string sModelProcessName;
                    // If no process name is known for this model type and run type, the wait is
                    // skipped and the lookup error is dropped.
                    string sError = AppUtils.GetModelProcessName(iModelType, (APlusRunType)xModel.ApRunType, out sModelProcessName);
                    if (sError == "" && sModelProcessName != "") {
                        AppUtils.WaitForProcessToEnd(sModelProcessName, xModel.PID, out bProcessEnded, out fWorkingSet);
                    }
                    else {
                        sError = "";
                    }

                    //user may have left something hanging
                    ModelUtils.CleanModelProcessesByModelFilePathNameAndThenByPID(xModel, ref bTerminateProcess);

                    //ALSO, for AM Models, they only dump the extraneous process to the file if all processes fail to exit
                    //so we want to delete the file if the model has run & terminated successfully
                    DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, iModelType, APlusRunType.NormalRun, xModel.RunModelInRTOMode);
						
					//free reference		
					xModel.CxsCase = null;

					// This has to run before the PID is reset to 0 below, because it removes the
					// record for xModel.PID.
					sRc = ATProcessInfo.RemoveAPID(xModel.PID);
                    if (sRc.Length > 0)
                    {
                        if (m_MessageLevel >= 3)
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sRc, true);

                        sRc = "";
                    }

					//clean up process info
					xModel.PID = 0;
					// The memory and working-set counters are zeroed so the next open starts from
					// fresh values.
					dPrivateMem=0;
					xModel.InitialPrivateMem = dPrivateMem;
					xModel.CurrentPrivateMem = dPrivateMem;
					fWorkingSet = 0;
					xModel.InitialWorkingSet = fWorkingSet;
					xModel.CurrentWorkingSet = fWorkingSet;
					// This repeats the process-record deletion with the model's own run type,
					// where the earlier call used NormalRun.
					DeleteModelProcesses(Path.Combine(xModel.OnDirModelFolder, xModel.ModelName), xModel.ModelName, iModelType, (APlusRunType)xModel.ApRunType, xModel.RunModelInRTOMode);
				}
            }
            catch (Exception e)
            {
                // An exception outside the close attempt, for example while reading model
                // properties, is returned as message plus stack trace.
                sRc = e.Message + "\r\n" + e.StackTrace;
            }

        // The early exits jump here with sRc empty, so they report success.
        ExitPoint:
			if (sRc.Length > 0) {
				sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}

			return sRc;
		}

		/// <summary>
		/// Opens the model file in a new CXS case. It first closes any case still attached, checks
		/// that the file exists, and cleans the AM working-directory registry value. It then
		/// snapshots the process list, creates the case and launches it in a way chosen by model
		/// type. After that it records the simulator PID, waits for HYSYS if needed and sets window
		/// visibility. Once the first snapshot is taken, the ExitPoint block always runs the
		/// process bookkeeping, even after a failure.
		/// </summary>
		private static string OpenModelFile (ref IEngModel xModel, string sClientID)
		{
			string sRc="";
			string sModelFilePathName, sBeforeCreateProcListFilePathName="", sAfterCreateProcListFilePathName="";
			string sProcNameDiffFrmNormal = "";
			Dictionary<int, ATProcessInfo> difference = null;
			int iWait;
			bool bHYSYSRTOFlag=false;
			bool bCreatedCaseByMyself=false;
			ModelTypeEnum iModelType = (ModelTypeEnum)xModel.ModelType;
			// Caps the attempts to set Visible. With 500 ms between attempts, 600 attempts allow
			// at most 599 sleeps, about 300 seconds.
			const int RETRIES_SIM_VISIBLE_MAX = 600; //10mins in V8
			bool IsAtEndOfLifeRegValueSet = true;
			// Filled only by the AM launcher. The two lists are index-aligned: the PID at position
			// i belongs to the process name at position i.
			System.Collections.Generic.List<int> iPIDListToBeAdded = new System.Collections.Generic.List<int>();
			System.Collections.Generic.List<string> sProcessNameToBeAdded = new System.Collections.Generic.List<string>();


			try {
				//terminate
				if (xModel.CxsCase != null) { //still open from the previous run. Close it now.
					// Closes without a caller error and without waiting; any error from the close
					// aborts the open.
					sRc = TerminateCxsCase(false, false, ref xModel, sClientID);
					if (sRc.Length > 0)
						goto ExitPoint;
				}

				sModelFilePathName = Path.Combine(xModel.OnDirModelFolder, xModel.ModelName);
				// A missing file fails before any snapshot is taken, so ExitPoint skips the
				// process diff.
				if (!File.Exists(sModelFilePathName)) {
					sRc = string.Format(Resources.FileDoesNotExist, sModelFilePathName);
					goto ExitPoint;
				}

				//Clean registry entry if folder doesn't exist anymore
				sRc=AMModelUtils.DeleteAMWorkingDirectoryRegValueIfFolderDoesNotExist(iModelType);
				if (sRc != "")
					goto ExitPoint;

				//generate process list file to diff before and after case creation
				GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.NormalRun, true, out sBeforeCreateProcListFilePathName);
				bCreatedCaseByMyself = true;

				//we'll need this case pointer created
				xModel.CxsCase = new CxsCase();

				// The exact default simulator version is requested for types that open through
				// OpenCase rather than through a launch-and-attach helper.
				if (iModelType != ModelTypeEnum.EDRModel &&
					iModelType != ModelTypeEnum.HYSYS &&
					iModelType != ModelTypeEnum.HYSYS_DYN &&
					iModelType != ModelTypeEnum.APlusModel_WithAMProcess &&
					iModelType != ModelTypeEnum.APlusDyn_WithAMProcess &&
					iModelType != ModelTypeEnum.Unknown &&
					(IsAtEndOfLifeRegValueSet ||
					(iModelType != ModelTypeEnum.APlusModel &&
					iModelType != ModelTypeEnum.APlusDyn &&
					iModelType != ModelTypeEnum.APlusRTOModel))
					)
				{
					xModel.CxsCase.VersionRequirements.VersionOption = CxsVersionOption.cxVersionExact;
					xModel.CxsCase.VersionRequirements.VersionString = VersionHelper.DefaultSimulatorExternalVersion;
				}

				xModel.CxsCase.CaseFilePath = sModelFilePathName;
				if (iModelType == ModelTypeEnum.HYSYS || iModelType == ModelTypeEnum.HYSYS_DYN) {
					// The HYSYS RTO flag depends on the service type, whether the case is dynamic,
					// and the number of top-level subflowsheets.
					sRc = HYSYSModelUtils.GetHYSYSRTOFlag(AppContentBase.AOLServiceType, false, xModel.IsDynamicCase, xModel.HEOTopLevelSubflowsheetList.Count, out bHYSYSRTOFlag);
					if (sRc != "")
						goto ExitPoint;
				}

				if (iModelType == ModelTypeEnum.EDRModel) {									
						// Launch-and-attach types skip OpenCase and jump straight to the shared
						// post-open steps; a launch error goes to ExitPoint.
						sRc = EDRModelUtils.LaunchAndAttachEDR(sModelFilePathName, xModel.CxsCase);
						if (sRc == "") 
							goto OpenAsThoughFirstTime;
						else
						 	goto ExitPoint;
				}
				else if (iModelType == ModelTypeEnum.HYSYS || iModelType == ModelTypeEnum.HYSYS_DYN) {					
						sRc = HYSYSModelUtils.LaunchAndAttachHYSYS(sModelFilePathName, bHYSYSRTOFlag, xModel.CxsCase);
						if (sRc == "")
							goto OpenAsThoughFirstTime;
						else
							goto ExitPoint;
				}
				else if (iModelType == ModelTypeEnum.APlusModel_WithAMProcess ||
						 iModelType == ModelTypeEnum.APlusDyn_WithAMProcess ||
						 iModelType == ModelTypeEnum.Unknown
					) {
						sRc = AMModelUtils.LaunchAndAttachToCxs(iModelType, sModelFilePathName, xModel.CxsCase, out iPIDListToBeAdded, out sProcessNameToBeAdded);
					if (sRc == "") 
						goto OpenAsThoughFirstTime;
					else
						goto ExitPoint;
				}
				else if (IsAtEndOfLifeRegValueSet == false && (iModelType == ModelTypeEnum.APlusModel || iModelType == ModelTypeEnum.APlusDyn || iModelType == ModelTypeEnum.APlusRTOModel)) {
						sRc = APlusModelUtils.LaunchAndAttachAPlus(sModelFilePathName, xModel.CxsCase);
					if (sRc == "")
						goto OpenAsThoughFirstTime;
					else
						goto ExitPoint;		
				}

				// All types not handled by a launcher above are opened by CXS itself.
				xModel.CxsCase.OpenCase();

			// The PID is read right after opening and before visibility is changed, so it is
			// captured even if the visibility step fails.
			OpenAsThoughFirstTime:
				xModel.OnSuccessfulModelOpen(); //model needs to reload, too, in the next test

				//RECORD PID - BEFORE CXSVIS
				xModel.PID = xModel.CxsCase.SimulatorProcessId;

				//DO EXTRA MODEL PROCESSING
				if (iModelType == ModelTypeEnum.HYSYS || iModelType == ModelTypeEnum.HYSYS_DYN) {

					//only for generic tag simulators: CXS fails if CXSVIS is invoked while it is still updating external tags
					if (xModel.WaitAfterModelOpenUserEnteredFlag)
						iWait = xModel.WaitAfterModelOpen;
					else {
						// Without a user-entered wait, the number of seconds is derived from the
						// model file size.
						sRc=FileFolderUtils.GetSecondsToWaitAfterOpenedModelFileFromFileSize(xModel.OnDirModelFolder, xModel.ModelName, out iWait);
						if (sRc != "")
							goto ExitPoint;
					}

					if (iWait > 0) {
						//wait before CXSVIS
						if (m_MessageLevel >= 3) {
							string msg=string.Format(Resources.WaitingSecondsAfterModelOpen, iWait);
							MessageUtils.WriteEngineLog(msg, m_fnEngine, m_MaxLogFileSize);
							MessageToClientPanels(msg);
						}
						for (int ii = 0; ii < iWait; ii++) {
							Thread.Sleep(1000);
						}		
					}
				}

				//8847: Local Service Server needs to make non-AM models visible to show window on Server.
				if (AppContentBase.AOLServiceType != AOLServiceRunnerEnum.Server) {
					// Outside the Server service type, the simulator window is hidden.
					xModel.CxsCase.Visible = false;
				}
				else {
					if (iModelType == ModelTypeEnum.HYSYS || iModelType == ModelTypeEnum.HYSYS_DYN) {
						//Visible will throw errors when HYSYSServer gets too busy while trying to open up the model,
						//so we'll retry every 500ms.
						bool IsSucceed = false; int iRetryCount = 0;
						// Setting Visible on HYSYS can throw while the server is busy, so it is
						// retried every 500 ms up to the cap. If every attempt fails, the method
						// still returns without an error.
						do
						{
							iRetryCount++;

							try
							{
								xModel.CxsCase.Visible = true; //launch has window visible
								IsSucceed = true;
							}
							catch (Exception)
							{
								//component busy; Ignore
							}

							if (!IsSucceed)
							{
								//wait 0.5 seconds
								if (iRetryCount < RETRIES_SIM_VISIBLE_MAX) Thread.Sleep(500);
							}

						} while (!IsSucceed && (iRetryCount < RETRIES_SIM_VISIBLE_MAX));
				}
					else
						xModel.CxsCase.Visible = true; //launch doesn't have window visible
				}
			}
			catch (Exception e) {
				// The exception text is returned, but the process bookkeeping below still runs if
				// the case was created.
				sRc = e.Message + "\r\n" + e.StackTrace;
			}
		// Reached on success, on error, and on exception alike. The bookkeeping depends only on
		// whether the "before" snapshot was taken.
		ExitPoint:

			//xModel.PID may not be zero as abnormal terminations may have not cleared the PID value on 9/28/07
			if (bCreatedCaseByMyself) {
				//generate process list file to diff before and after case creation
				GeneratePIDFile(xModel.ModelName, (ModelTypeEnum)xModel.ModelType, APlusRunType.NormalRun, false, out sAfterCreateProcListFilePathName);

				// difference holds the processes that appeared between the two snapshots.
				DiffProcessFiles(m_ProcessUserName, xModel.ModelName, sBeforeCreateProcListFilePathName, sAfterCreateProcListFilePathName, (ModelTypeEnum)xModel.ModelType, APlusRunType.NormalRun, out difference);
				GetModelProcessName((ModelTypeEnum)xModel.ModelType, APlusRunType.NormalRun, out sProcNameDiffFrmNormal);
				// A main PID that the scan did not capture is logged here and added to the records
				// below.
				if (xModel.PID > 0)
				{
					// We should make an entry to the process log (file and registry) if the process scanning fails to identify the main process
					if (!difference.ContainsKey(xModel.PID))
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sProcNameDiffFrmNormal + " " + string.Format(Resources.ProcessIDNotCapturedByProcessScanningWillBeAdded, xModel.PID.ToString()), true);
					}
				}
				// Entries with the normal simulator process name are removed, and only the case's
				// own PID is added back. Other new processes with that name are therefore not
				// recorded.
				RemoveProcessByProcessName(ref difference, sProcNameDiffFrmNormal);

				if (xModel.PID > 0 && (!difference.ContainsKey(xModel.PID)))
				{
					difference.Add(xModel.PID, new ATProcessInfo(sProcNameDiffFrmNormal, xModel.PID, m_ProcessUserName, xModel.ModelName, ""));
				}

				// PIDs reported by the AM launcher are added under their own process names, unless
				// the scan already found them.
				for (int counter=0; counter < iPIDListToBeAdded.Count; counter++)
                {
					if (!difference.ContainsKey(iPIDListToBeAdded[counter]))
                    {
						difference.Add(iPIDListToBeAdded[counter], new ATProcessInfo(sProcessNameToBeAdded[counter], iPIDListToBeAdded[counter], m_ProcessUserName, xModel.ModelName, ""));
                    }
                }

                // The recorded processes are what TerminateCxsCase and DeleteModelProcesses later
                // clean up.
                AddProcessInfoToFile(difference);
				

                //CLEAN UP
				try {
					//in case someone aborted the process
					if (File.Exists(sBeforeCreateProcListFilePathName)) {
						// Both snapshot files are temporary; failures to delete them are ignored.
						File.Delete(sBeforeCreateProcListFilePathName);
					}
				}
				catch {
				}

				try {
					if (File.Exists(sAfterCreateProcListFilePathName)) {
						File.Delete(sAfterCreateProcListFilePathName);
					}
				}
				catch {
				}
			}

            if (sRc.Length > 0) {
				sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
            return sRc;
		}

		/// <summary>
		/// Reads the dynamic step size and its time units from the case and converts the step into
		/// days. HYSYS types read the integrator step size; all other types read the dynamic run
		/// update interval. A null, empty or non-numeric result leaves the step at 0, and that 0 is
		/// still converted.
		/// </summary>
		private static string GetDynamicInfo(IEngModel xModel, ModelTypeEnum iModelType, out string sStepTimeUnits, out double dStepSize, out double dStepSizeInDays)
		{
			string sRc="";
			string sBuf;
			sStepTimeUnits="";
			dStepSize=0;
			dStepSizeInDays=0;

			try {
				if (iModelType == ModelTypeEnum.HYSYS || iModelType == ModelTypeEnum.HYSYS_DYN )  {		
					sStepTimeUnits = xModel.CxsCase.Solver.SimulationTimeUnits;
					sBuf = "Top.appModel.FlowSheetObjects.Variables.Flowsheet Solver.Integrator.Step Size";

					CxsBatchRequestData xCxsBatchRequestData = new CxsBatchRequestData();
					xCxsBatchRequestData.AddRequest(sBuf, "value");
					object[] varResults = xModel.CxsCase.BatchGet(xCxsBatchRequestData);
					
					
					if (varResults!=null && varResults.Length > 0) {
						// ValueToDouble returns null for values it cannot convert, so the step
						// keeps its initial 0.
						var value = CxsConverter.ValueToDouble(varResults[0]);
						if (value != null)
						{
							dStepSize = (double)value;
						}
					}
				}
				else {
					sStepTimeUnits = xModel.CxsCase.Solver.SimulationTimeUnits; //"sec";

					sBuf="Top.Solver.DynamicRunUpdateInterval";
					CxsBatchRequestData xCxsBatchRequestData = new CxsBatchRequestData();
					xCxsBatchRequestData.AddRequest(sBuf, "value");
					object[] varResults = xModel.CxsCase.BatchGet(xCxsBatchRequestData);
					
					dStepSize = 0;
					if (varResults!=null && varResults.Length > 0) {
						var value = CxsConverter.ValueToDouble(varResults[0]);
						if (value != null)
						{
							dStepSize = (double)value;
						}
					}
				}
		
				// A conversion error, such as units the helper does not recognise, is returned as
				// the method's error.
				sRc=AOLUtils.AOLTime.ConvertTimeToBeInDays(dStepSize, sStepTimeUnits, out dStepSizeInDays);
		
				if (sRc != "")
					goto ExitPoint;

			}
			catch (Exception e) {
				sRc = e.Message + "\r\n" + e.StackTrace;
			}
ExitPoint:
			if (sRc != "") {
				sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}

			return sRc;
		}




	/// <summary>
	/// Writes the time baseline file as two semicolon-separated lines. The first is
	/// "CurrentTimeAtFirstRun;&lt;simulation time in days&gt;;days". The second is
	/// "WallTimeAtFirstRun;&lt;OLE date&gt;;&lt;local date-time text&gt;". Both numbers are
	/// formatted with the current culture, and GetDynamicModelBaseline parses them back with that
	/// culture.
	/// </summary>
	private static string EstablishDynamicModelBaseline(IEngModel xModel, string sFilePathName, out double dCurrentTimeAtFirstRun, out double dWallTimeAtFirstRun) {
		string sRc="";
		dCurrentTimeAtFirstRun=0;
		dWallTimeAtFirstRun=0;
		
		try {
			string[] sContentLines = new string[2];
			string[] sContentFields = new string[3];
			
			sContentFields[0] = "CurrentTimeAtFirstRun";
		
			// The solver's simulation time is converted to days before it is stored.
			sRc = AOLUtils.AOLTime.ConvertTimeToBeInDays((double)xModel.CxsCase.Solver.SimulationTime.Value, xModel.CxsCase.Solver.SimulationTimeUnits, out dCurrentTimeAtFirstRun);
			if (sRc != "")
				goto ExitPoint;
			
			sContentFields[1] = dCurrentTimeAtFirstRun.ToString(Thread.CurrentThread.CurrentCulture);
			sContentFields[2] = "days";
		
			sContentLines[0] = String.Join(";", sContentFields);
		
			sContentFields[0] = "WallTimeAtFirstRun";
			
			DateTime iWallTimeAtFirstRun = DateTime.Now;	//get current wall time
			// An OLE date counts days since 30 December 1899 with the time of day as the fraction;
			// for example, 6 p.m. ends in .75.
			dWallTimeAtFirstRun = iWallTimeAtFirstRun.ToOADate ();
			sContentFields[1] = dWallTimeAtFirstRun.ToString(Thread.CurrentThread.CurrentCulture);
			// The third field is readable text only; the reader ignores it.
			sContentFields[2] = iWallTimeAtFirstRun.ToString(Thread.CurrentThread.CurrentCulture);
			
			sContentLines[1] = String.Join(";", sContentFields);
			
			sRc = FileFolderUtils.PutFileContent(sFilePathName, String.Join("\r\n", sContentLines));
			if (sRc != "")
				goto ExitPoint;			

		} catch (Exception e) {
			sRc = e.Message + "\r\n" + e.StackTrace;
		}

ExitPoint:
		if (sRc != "") {
			sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
		}
		
		return sRc;
	}


	/// <summary>
	/// Reads the baseline file written by EstablishDynamicModelBaseline. A missing, unreadable,
	/// empty or malformed file makes it rebuild the baseline from the case's current time and the
	/// wall clock. It then sets bBaselineReestablished so the caller knows the baseline restarted
	/// now.
	/// </summary>
	private static string GetDynamicModelBaseline(IEngModel xModel, string sFilePathName, out bool bBaselineReestablished,
		out double dCurrentTimeAtFirstRun, out double dWallTimeAtFirstRun)
	{
		string sRc="";
		bBaselineReestablished = false;
		dCurrentTimeAtFirstRun=0;
		dWallTimeAtFirstRun=0;
		
		try {			
			//file with the current time baseline
			//read from currentdir file: current time that has elapsed since FIRST LOAD of this dynamic model
			if (!File.Exists(sFilePathName)) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;			
			}
			
			//check the two lines for the baseline for current time and wall clock time
			string sBuffer;
			if (!FileFolderUtils.GetFileContent(sFilePathName, out sBuffer)) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			sBuffer = sBuffer.Trim();
			if (String.IsNullOrEmpty(sBuffer)) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			// The first two lines must both be non-blank. Any lines after the second are ignored.
			string[] sContentLine = sBuffer.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);
			if (sContentLine.Length < 2) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			else if (sContentLine[0].Trim().Length == 0 || sContentLine[1].Trim().Length == 0) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			string[] sContentFields = sContentLine[0].Split(AOLConstants.CharArraySemicolon);
				
			// Each line must have exactly three fields. Only the second field is parsed; the label
			// in the first field is not checked.
			if (sContentFields.Length != 3) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			// Parsed with the current culture because the writer formatted with it. A value that
			// fails to parse counts as malformed and triggers a rebuild.
			if (!double.TryParse(sContentFields[1], NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out dCurrentTimeAtFirstRun)) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			sContentFields = sContentLine[1].Split(AOLConstants.CharArraySemicolon);
				
			if (sContentFields.Length != 3) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			if (!double.TryParse(sContentFields[1], NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out dWallTimeAtFirstRun)) {
				bBaselineReestablished = true;
				goto GetValuesFromCurrentTimeAndWallTime;
			}
			
			goto ExitPoint;

// Rebuild path: the file is rewritten from current values.
GetValuesFromCurrentTimeAndWallTime:
			
			sRc = EstablishDynamicModelBaseline(xModel, sFilePathName, out dCurrentTimeAtFirstRun, out dWallTimeAtFirstRun);
			if (sRc != "")
				goto ExitPoint;
				
			// The freshly written file is read back through a second call, so the returned values
			// are the ones parsed from the file.
			sRc = EngineDLLAppContent.GetDynamicModelBaseline(xModel, sFilePathName, out _, out dCurrentTimeAtFirstRun, out dWallTimeAtFirstRun);
			
			
			
		} catch (Exception e) {
			sRc = e.Message + "\r\n" + e.StackTrace;
		}

ExitPoint:
		if (sRc != "") {
			sRc = sRc + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
		}
		
		return sRc;
	}
	}
}
