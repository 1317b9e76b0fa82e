/*
 * Moves process-data tag values between the engine and external data sources, and prepares and
 * tears down a simulation model for RTO runs. GetCIMIOList and PutCIMIOList drive the list read
 * (op code 5) and list write (op code 6) through Lstio.apo_lstio. When the list call fails or was
 * never resolved, they fall back to the backup dictionary through ReadCurrentValues or
 * WriteCurrentValues, but only if the backup status is pdbscBadUseBackupData. SetWriteOutFlag
 * marks which backup tags WriteCurrentValues will push. InitializeRTO stores m_RTOModelName, which
 * CleanUpForRTO later reads to pick the cleanup routine. Most methods return "" on success and
 * otherwise an error text ending in a Routine= suffix; progress is logged to m_fnEngine and also
 * shown on client panels depending on m_MessageLevel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

using AOLUtils;
using SimulatorUtils;
using AspenTech.AO.DUtils;
using Properties = AOLLocalization.Properties;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
        /// <summary>
        /// Returns "" on success or an error message; iOutStatus carries the status set by
        /// apo_lstio, and any recovered case clears it to 0. A negative status is fatal unless
        /// backup data is available. A positive status is always treated as nonfatal. When
        /// b_RL_Failed is true the list call is skipped, and the result depends only on
        /// iPDBackupStatus.
        /// </summary>
        public static string GetCIMIOList(int iListID, PDBackupStatusEnum iPDBackupStatus, Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIO,
            string sFormatFatal, string sFormatNonFatal, string sDidNotResolveMessage, bool b_RL_Failed, out int iOutStatus)
		{
			string sRetString = "";

			// The out parameter is assigned before the try so that every path, including the
			// catch, leaves it defined.
			iOutStatus = 0;
			try
			{
				if (!b_RL_Failed)
				{
					// cimio list (loop), connect client edb tags with Aspen One tags that will be in the cimio list
					Lstio.apo_lstio(5, iListID, 0, new GetAValueDelegate(GetAValue), ref iOutStatus);
					if (iOutStatus != 0)
					{
						string sMessage = "";
						// With a negative status and backup available, the status is cleared, the
						// condition is logged, and values come from the backup dictionary. Only a
						// failure of that backup read is returned to the caller.
						if (iOutStatus < 0)
						{
							// general error
							// if here then it also means that there were NO unresolved tags (there were no exceptions)
							// if no backup, get out, else resolve RL_ for list, CLEAR iOutStatus, set variables, log message to engine log
							//    return to SteadyState_LoopEntryPoint, to run model with iteration error, if iteration error got raised
							//    which it will if there are any NULL initials
							if (iPDBackupStatus != PDBackupStatusEnum.pdbscBadUseBackupData)
							{
								// Without backup, iOutStatus keeps its negative value, so the
								// caller sees both the message and the code. For example, status
								// -3 is formatted into sFormatFatal as "-3".
								sRetString = string.Format(sFormatFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
							}
							else
							{
								sMessage = string.Format(sFormatFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
								iOutStatus = 0;
								MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage);
								// The engine log always gets the message; client panels get it
								// only at message level 3 or higher.
								if (m_MessageLevel >= 3)
								{
									MessageToClientPanels(sMessage);
								}

								// read from data backup CIMIO in dictionary arguments (part of Engine_ProcessData.cs file)
								sRetString = ReadCurrentValues(dicDSNameUTagNameUTagPDIO);
								// In the negative-status case, a backup read error becomes the
								// fatal return value.
								if (sRetString != "")
								{
									goto L1;
								}
							}
						}   // Status = nothing found, something found, something found ok, something found not ok
						else
						{
							// A positive status leaves iOutStatus at 0 in both branches, so the
							// caller continues as if the list had resolved.
							if (iPDBackupStatus != PDBackupStatusEnum.pdbscBadUseBackupData)
							{
								sMessage = string.Format(sFormatNonFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
								iOutStatus = 0;
								MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage);
								if (m_MessageLevel >= 3)
								{
									MessageToClientPanels(sMessage);
								}
							}
							else
							{
								sMessage = string.Format(sFormatNonFatal, iOutStatus.ToString()) + "  " + Properties.Resources.ProcessDataWillBeUsedAsBackup;
								iOutStatus = 0;    // treat as nonfatal, try to use backup values; returning made it a fatal error, without possibly using PD backup
								MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage);
								if (m_MessageLevel >= 3)
								{
									MessageToClientPanels(sMessage);
								}
								// read from data backup CIMIO in dictionary arguments (part of Engine_ProcessData.cs file)
								sRetString = ReadCurrentValues(dicDSNameUTagNameUTagPDIO);
								// Unlike the negative case, a backup read failure here is only
								// logged and then cleared, so the method still returns "".
								if (sRetString != "")
								{
									MessageUtils.LogMessageToEngineLog(m_fnEngine, sRetString);
									if (m_MessageLevel >= 3)
									{
										MessageToClientPanels(sRetString);
									}
									sRetString = "";
								}
							}
						}
					}   // something passed back, or iOutStatus = 0 if all tag resolved fine
				}   // nothing passed back, list was not added and iOutStatus = 0 if it is any length except 0
				else
				{
					// list id passes back 0 if nothing to add (no tags listed)
					if (iPDBackupStatus == PDBackupStatusEnum.pdbscBadUseBackupData)
					{
						// read from
						sRetString = ReadCurrentValues(dicDSNameUTagNameUTagPDIO);
						if (sRetString != "")
						{
							goto L1;
						}
					}
					else
					{
						// An unresolved list with no backup returns the caller-supplied message,
						// while iOutStatus stays 0.
						sRetString = sDidNotResolveMessage + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
					}
				}
				L1:;
			}
			catch (Exception ex)
			{
				// A caught exception turns into message plus stack trace; iOutStatus keeps
				// whatever value it had reached.
				sRetString = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (sRetString != "")
			{
				// The suffix is added to every non-empty result, so callers only need to test for
				// "".
				sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sRetString;
		}

		/// <summary>
		/// Mirrors GetCIMIOList for writing (op code 6), but the list status lives in the local
		/// status variable. iOutStatus is set only when the write fails without backup. On success,
		/// or after a good backup write, the list is torn down with apo_lstwflcl.
		/// </summary>
		public static string PutCIMIOList(int iListID, PDBackupStatusEnum iPDBackupStatus, Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIO,
			string sFormat, string sDidNotResolveMessage, bool b_RL_Failed, out int iOutStatus)
		{   // sDidNotResolveMessage is for cimio list not resolved, to use when the list is already resolved
			string sRetString = "";
			string sMessage;
			int status = 0;

			iOutStatus = 0;
			try
			{
				if (!b_RL_Failed)
				{
					// The status goes to a local variable, so a failure that the backup recovers
					// never reaches iOutStatus.
					Lstio.apo_lstio(6, iListID, 0, new GetAValueDelegate(GetAValue), ref status);

					if (status != 0)
					{
						// If the backup write succeeds, execution falls through to the list
						// teardown below. If it fails, the teardown is skipped.
						if (iPDBackupStatus == PDBackupStatusEnum.pdbscBadUseBackupData)
						{   // try to write to cimio backup, because the resolve returned without any tags yet
							sRetString = WriteCurrentValues(dicDSNameUTagNameUTagPDIO);
							if (sRetString != "")
							{
								goto L1;
							}
							status = 0;
							sMessage = string.Format(sFormat, status.ToString()) + "  " + Properties.Resources.WillTryToUseProcessData;
							MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage);
							if (m_MessageLevel >= 3)
							{
								MessageToClientPanels(sMessage);
							}
						}
						else
						{
							// This maps any nonzero status to plus or minus 2: status -7 gives 7 /
							// -7 = -1, so -2; status 5 gives 2. The enclosing test guarantees
							// status is not 0, so the division is safe.
							iOutStatus = 2 * (Math.Abs(status) / status);
							sRetString = string.Format(sFormat, status.ToString()) + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
							// The jump skips the list teardown.
							goto L1;
						}
					}
					// cim list teardown
					Monitor.Enter(Lstio.monitorSyncObject);
					try
					{
						Lstio.apo_lstwflcl();
					}
					finally
					{
						Monitor.Pulse(Lstio.monitorSyncObject);
						Monitor.Exit(Lstio.monitorSyncObject);
					}
				}   // nothing passed back, list was not added and iOutStatus = 0 if it is any length except 0
				else
				{
					// The not-resolved path never runs the teardown. Here both the log and the
					// panel message require level 2, not 3.
					if (iPDBackupStatus == PDBackupStatusEnum.pdbscBadUseBackupData)
					{
						sMessage = sDidNotResolveMessage + "  " + Properties.Resources.WillTryToUseProcessData;
						if (m_MessageLevel >= 2)
						{
							MessageUtils.LogMessageToEngineLog(m_fnEngine, sMessage);
							MessageToClientPanels(sMessage);
						}
						// write out to data backup CIMIO in dictionary arguments (part of Engine_ProcessData.cs file)
						sRetString = WriteCurrentValues(dicDSNameUTagNameUTagPDIO);
						if (sRetString != "")
						{
							goto L1;
						}
					}
					else
					{
						sRetString = sDidNotResolveMessage + "  " + Properties.Resources.ProcessDataBackupIsNotAvailable;
					}
				}
				L1:;
			}
			catch (Exception ex)
			{
				sRetString = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (sRetString != "")
			{
				sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sRetString;
		}   // return from function put cimio list

		/// <summary>
		/// The outer key is the data source name and the inner key is the tag name. For each
		/// source, the method gets a helper, connects if needed, collects the tags flagged WriteOut
		/// whose engine value has status 0, and writes them in one call. It stops at the first
		/// failing source, so sources already processed stay written.
		/// </summary>
		public static string WriteCurrentValues(Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIO)
		{
			string sRetString = "";
			try
			{
				string sDataSrce;
				ProcessDataHelperBase xProcessDataHelperX;
				bool bConnectedOK;
				// The list is reused and cleared for each data source, so one source's tags never
				// go to another.
				List<TagPDIO> lstTagPDIO = new List<TagPDIO>();
				ValueObject xValueObject;

				foreach (KeyValuePair<string, Dictionary<string, TagPDIO>> kvpx in dicDSNameUTagNameUTagPDIO)
				{
					sDataSrce = kvpx.Key;
					sRetString = PDUtils.GetProcessDataHelper(sDataSrce, out xProcessDataHelperX);
					if (sRetString != "")
					{
						sRetString = string.Format(Properties.Resources.CannotRetrieveProcessDataHelperObjectForDataSource, sDataSrce) + "\r\n" + sRetString;
						goto L1;
					}
					// A connection can fail two ways: an error string comes back, or no error but
					// bConnectedOK is false. In the second case the helper's DSConnectionError is
					// reported.
					sRetString = xProcessDataHelperX.ConnectToDataSourceIfNotYet(sDataSrce, out bConnectedOK);
					if (sRetString != "")
					{
						sRetString = string.Format(Properties.Resources.CannotConnectToDataSource, sDataSrce) + "\r\n" + sRetString;
						goto L1;
					}
					if (!bConnectedOK)
					{
						sRetString = xProcessDataHelperX.DSConnectionError;
						sRetString = string.Format(Properties.Resources.CannotConnectToDataSource, sDataSrce) + "\r\n" + sRetString;
						goto L1;
					}
					// valid data source at this point, now write out
					lstTagPDIO.Clear();
					foreach (KeyValuePair<string, TagPDIO> kvpy in kvpx.Value)
					{
						if (kvpy.Value.WriteOut)
						{
							// The tag name is mapped to an ID, then to the engine tag, whose value
							// entry "0" is read. A missing key throws and is returned as an error
							// text.
							xValueObject = m_dicTIDTagInEng[m_dicTagNameUTID[kvpy.Key]].ValueObjects["0"];
							// Engine values with a nonzero status are skipped silently, so the
							// backup keeps its previous value for those tags.
							if (xValueObject.Status == 0)
							{
								// The value is stored as float together with its character value
								// before being queued.
								kvpy.Value.Value = (float)xValueObject.Value;
								kvpy.Value.CharVal = xValueObject.CharVal;
								lstTagPDIO.Add(kvpy.Value);
							}
						}
					}
					// When no tag qualifies, the helper's write is not called for that source.
					if (lstTagPDIO.Count > 0)
					{
						sRetString = xProcessDataHelperX.WriteCurrentValues(sDataSrce, lstTagPDIO);
						if (sRetString != "")
						{
							goto L1;
						}
					}
				}   // next data source
			}
			catch (Exception ex)
			{
				sRetString = ex.Message + "\r\n" + ex.StackTrace;
			}
			// The label sits after the catch, so jumps from inside the try leave it and still get
			// the routine suffix.
			L1:
			if (sRetString != "")
			{
				sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sRetString;
		}   // WriteCurrentValues

		/// <summary>
		/// Sets a tag's WriteOut flag only when backup data is in use, bUseDSForOnline is true and
		/// a data source is given; otherwise it does nothing and returns "". Both keys are
		/// upper-cased, so the dictionary is expected to use upper-case keys. An unknown source or
		/// tag throws and comes back as an error text.
		/// </summary>
		public static string SetWriteOutFlag(PDBackupStatusEnum iPDBackupStatus, Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIO, string sDataSource, string sTagName,
			bool bUseDSForOnline, bool bWriteOut)
		{
			string sRetString = "";
			string sTemp1;
			string sTemp2;

			try
			{
				if (iPDBackupStatus == PDBackupStatusEnum.pdbscBadUseBackupData && bUseDSForOnline && !string.IsNullOrEmpty(sDataSource))
				{
					sTemp1 = sDataSource.ToUpper();
					sTemp2 = sTagName.ToUpper();
					dicDSNameUTagNameUTagPDIO[sTemp1][sTemp2].WriteOut = bWriteOut;
				}
			}
			catch (Exception ex)
			{
				sRetString = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (sRetString != "")
			{
				sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sRetString;
		}   // SetWriteOutFlag

		/// <summary>
		/// Opens the model for its type, sets m_RMiss, starts journaling, runs the optional
		/// initialization script, calls ReInclude, then loads, saves and copies the base files.
		/// Failures set ostat: -10 open, -2 journal device, -3 script, -4 ReInclude, -5 load, -6
		/// create or copy. Those paths clear sError, so they return normally. Errors left in
		/// sError, such as journal comment failures and exceptions, are thrown instead.
		/// </summary>
		public static void InitializeRTO(ref IEngModel xModel, ref int ostat)
		{
			string sError = "";
			int iStatus = 0;
			bool bExist = false;

			try
			{
				m_RTOModelName = xModel.ModelName;
                // An OLE Automation date counts days, so dividing by 1440 treats m_InitTimeOut as
                // minutes; for example, 30 adds 0.0208 days.
                m_ModelRunEndTime = DateTime.Now.ToOADate() + m_InitTimeOut / (24.0 * 60.0);

                if (xModel.IsAPlusModel)
				{
					// The Aspen Plus opener reports its status through iStatus, not ostat; any
					// error string still maps to -10.
					sError = OpenAPlusEOModel(ref xModel, ref iStatus);
					if (sError != "")
					{
						ostat = -10;
						sError = "";
						goto L1;
					}
				}
				else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					sError = OpenHYSYSModelForRTOMode(ref xModel, ref ostat);
					if (sError != "")
					{
						ostat = -10;
						sError = "";
						goto L1;
					}
					if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
					{
						// After opening, the HYSYS model runs ApplyEOChanges on every top-level EO
						// subflowsheet. A failure there is also reported as -10.
						sError = ExecuteCommandForAllTopLevelHEOSubflowsheets(xModel, "ApplyEOChanges");
						if (sError != "")
						{
							ostat = -10;
							sError = "";
							goto L1;
						}
					}
				}
				else
				{   // AM
					sError = OpenAMModelForRTOMode(ref xModel, ref ostat);
					if (sError != "")
					{
						ostat = -10;
						sError = "";
						goto L1;
					}
				}

				// This trace needs a message level of exactly 3, not 3 or more.
				if (m_MessageLevel == 3 && xModel.IsAPlusModel)
				{
					MessageToClientPanels(Properties.Resources.BeforeInqRmiss);
				}

				// application api inqrmiss for aspen plus
				if (xModel.IsAPlusModel)
				{
					// Only Aspen Plus asks the server for its RMISS value; the other types use
					// 1.0E35.
					InqRmissForAPEO(xModel.APServer, m_fnEngine, out m_RMiss);
				}
				else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					// RMISS value is not used except for setting HYSYS EO solve ON mode\ps
					m_RMiss = 1.0E35;
				}
				else
				{
					m_RMiss = 1.0E35;
				}

				if (m_MessageLevel == 3 && xModel.IsAPlusModel)
				{
					MessageToClientPanels(String.Format(Properties.Resources.AfterInqRmissRMiss, m_RMiss.ToString()));
				}

				// set CNBLDIT to true when here
				xModel.RTOInitialized = true;

				// jou init for apo and simulation client jou files
				if (xModel.JouInit != "")
				{
                    sError = SetJournalDeviceToFile(xModel, xModel.JouInit);
					if (sError != "")
					{
						ostat = -2;

						MessageUtils.LogMessageToEngineLog(m_fnEngine,
							String.Format(Properties.Resources.ErrorSettingUpJournalingTo, xModel.JouInit) + "\r\n" + sError);
						sError = "";
						goto L1;
					}
                    SetJournalLevel(xModel);
					sError = JournalComment(xModel, "{{APO");
					if (sError != "")
					{
						goto L1;
					}
					sError = JournalComment(xModel, "--");
					if (sError != "")
					{
						goto L1;
					}
					string sMessage = "-- Aspen OnLine Initializing " + AOLTime.AOLTimeStamp() + " --";
					sError = JournalComment(xModel, sMessage);
					if (sError != "")
					{
						goto L1;
					}
					sError = JournalComment(xModel, "--");
					if (sError != "")
					{
						goto L1;
					}
				}

				if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos20); }
				// 3f and 3g
				// inqvlist3f (setup for all and current where\how needed) and execute script
				string ScriptFile = GetScriptName(xModel, 0, 1, out iStatus);
				if (!String.IsNullOrWhiteSpace(ScriptFile))
				{
                    // Missing files, invalid subflowsheet names and checker errors are each logged
                    // and end initialization with ostat -3.
                    sError = ScriptFilesExist(xModel, xModel.OnDirModelFolder, ScriptFile, m_fnEngine, out bExist, out var bScriptFileMissing,
                        out var bHasInvalidName, out var lstHEOTopLevelSubflowsheetName, out var lstScriptFile);
                    if (sError != "")
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, ScriptFile) + "\r\n" + sError);
						sError = "";
						ostat = -3;
						goto L1;
					}
					if (bScriptFileMissing)
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing);
						ostat = -3;
						goto L1;
					}
					if (bHasInvalidName)
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered);
						ostat = -3;
						goto L1;
					}
					// For model types other than Aspen Plus and HYSYS, bExist is true but no
					// script is invoked, so iStatus keeps the value set by GetScriptName.
					if (bExist)
					{
						if (xModel.IsAPlusModel)
						{
							APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer, xModel.SimEng, xModel.OnDirModelFolder, ScriptFile,
								xModel.MsgTextParamName, xModel.MsgFlagParamName, m_fnEngine, ref iStatus);
						}
						else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
						{
							HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase, xModel.OnDirModelFolder, ScriptFile, lstHEOTopLevelSubflowsheetName, lstScriptFile,
								xModel.MsgTextParamName, xModel.MsgFlagParamName, m_fnEngine, ref iStatus);
						}
					}
					else
					{
						iStatus = 0;   // script file is optional at this point
					}

					if (iStatus != 0)
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Properties.Resources.ErrorInvokingInitializationScript, ScriptFile));
						ostat = -3;
						goto L1;
					}
				}

				// 3h
				// splr/mscr setup
				sError = ReInclude(xModel);
				if (sError != "")
				{
					ostat = -4;
					MessageUtils.LogMessageToEngineLog(m_fnEngine,
						" Error from ReInclude.\r\n" + sError + "\r\n");
					sError = "";
					goto L1;
				}

				if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos30); }
				// 3i
				// apo_eojrnl initialization comments (open journal) (add time stamps?)
				sError = JournalComment(xModel, "}}APO");
				if (sError != "")
				{
					goto L1;
				}

				// 4a
				// if base refer X-file exists, load it; else create one

				// get base base refer file name
				string sFileName = "";
				string sFileName2 = "";
				string sFileName3;
                // The same fifteen flags are cleared and reused, first for loading the base file
                // and then for saving it.
                int[] msgList = new int[15];
				bool bExist3;
				string sScriptsList = "";
				List<string> lstMCFileName = null;

				if (xModel.IsAPlusModel || xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					// Selector 1 names the base file and selector 11, further down, names the copy
					// target; both use the solve modes of RTOCaseCol entries 1 to 3. Naming errors
					// are only logged, and the run continues with whatever name came back.
					sError = FileFolderUtils.XFileName(1, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
												((RTOCase)xModel.RTOCaseCol[2]).SolMode,
												((RTOCase)xModel.RTOCaseCol[3]).SolMode,
												"", out sFileName, out iStatus);
					if (sError != "")
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
						sError = "";
					}
				}
				else
				{
					sError = GetAMSnapshotName(1, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
									((RTOCase)xModel.RTOCaseCol[2]).SolMode,
									((RTOCase)xModel.RTOCaseCol[3]).SolMode,
									"", out sFileName);
					if (sError != "")
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
						sError = "";
					}
				}

				// if the base base refer X-file exists, will continue below by executing script and then initializing variables from it
				if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
				{
					// Aspen Plus, AU and ACM AMR models check one file in the model folder. HYSYS
					// uses a helper that also returns a script list and the file names it found.
					bExist = File.Exists(Path.Combine(xModel.OnDirModelFolder, sFileName));
				}
				else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					sError = BaseBaseREfXFileExistsForHEO(xModel, sFileName, out bExist, out sScriptsList,
						out lstMCFileName);
					if (sError != "")
					{
						goto L1;
					}
				}
				if (xModel.IsAPlusModel || xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					sError = FileFolderUtils.XFileName(11, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
												((RTOCase)xModel.RTOCaseCol[2]).SolMode,
												((RTOCase)xModel.RTOCaseCol[3]).SolMode,
												"", out sFileName2, out iStatus);
					if (sError != "")
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
						sError = "";
					}
				}
				else
				{
					sError = GetAMSnapshotName(11, ((RTOCase)xModel.RTOCaseCol[1]).SolMode,
										((RTOCase)xModel.RTOCaseCol[2]).SolMode,
										((RTOCase)xModel.RTOCaseCol[3]).SolMode,
										"", out sFileName2);
					if (sError != "")
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
						sError = "";
					}
				}
				// If the base file exists, its values are loaded with only flag 3 set; a load
				// failure gives -5.
				if (bExist)
				{
					if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine,
							String.Format(Properties.Resources.BaseValuesFileLocatedValuesWillBeLoadedAndANewBaseFileCreated, sFileName));
					}
					else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
					{
						MessageUtils.LogMessageToEngineLog(m_fnEngine,
							String.Format(Properties.Resources.BaseValuesFilesLocatedValuesWillBeLoadedAndNewBaseFilesCreated));
						if (lstMCFileName != null && lstMCFileName.Count > 0)
						{
							MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Join("\r\n", lstMCFileName), false);
						}
					}
					for (int i = 0; i < msgList.Length; i++)
					{
						msgList[i] = 0;
					}
					msgList[3] = 1;   // load flags
					sError = AOLRestoreVariablesFromBaseBaseRefFile(xModel, sFileName, msgList);
					if (sError != "")
					{
						ostat = -5;
						MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
						sError = "";
						MessageUtils.LogMessageToEngineLog(m_fnEngine,
							String.Format(Properties.Resources.ProblemLoading, sFileName));
						goto L1;
					}
				}
				else
				{
					// sFileName3 only feeds the log message; for HYSYS it shows the script list
					// instead of one file name.
					if (xModel.IsAPlusModel)
					{
						sFileName3 = sFileName;
					}
					else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
					{
						sFileName3 = sScriptsList;
					}
					else
					{   // am
						sFileName3 = sFileName;
					}
					MessageUtils.LogMessageToEngineLog(m_fnEngine,
						String.Format(Properties.Resources.NoBaseValuesFileLocatedOneWillBeCreatedFromInitialValues, sFileName3));
				}

				if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos40); }
				// 4b
				// create/replace BASE X-file and then make a copy
				//  would need scratch (engine\\server work) directory (C:\AOL-ENG) to be writable by every client and engine (security issue)
				for (int i = 0; i < msgList.Length; i++)
				{
					msgList[i] = 0;
				}
				msgList[0] = 1;   // a-plus case1 dcs
				msgList[2] = 1;   // a-plus full vc
				msgList[3] = 1;   // a-plus full inp
				msgList[4] = 1;   // a-plus full res
				msgList[8] = 1;   // a-plus between B and Inputs or before B and after A depending on start method
				msgList[7] = 1;   // start method flags

				// added for no X-File in use mode; 11/29/2012; Jira 4632
				string sAllXFilesWRFlags = xModel.XFileCase1DCSWrf.ToString() + xModel.XFileCase1VCWrf.ToString() + xModel.XFileCase1InpWrf.ToString() + xModel.XFileCase1ResWrf.ToString() +
										   xModel.XFileCase2DCSWrf.ToString() + xModel.XFileCase2VCWrf.ToString() + xModel.XFileCase2InpWrf.ToString() + xModel.XFileCase2ResWrf.ToString() +
										   xModel.XFileFullVCWrf.ToString() + xModel.XFileFullInpWrf.ToString() + xModel.XFileFullResWrf.ToString() +
                                           xModel.XFileBaseRefWrf.ToString() + xModel.StartCycDataSource.ToString();
				string sTestString = "000000000000" + "2";
				if (sAllXFilesWRFlags == sTestString)
				{
					MessageUtils.LogMessageToEngineLog(m_fnEngine, "InitializeEO: " +
						String.Format(Properties.Resources.NoXFilesInUseNOTWritingBASEX));
				}
				else
				{
					iStatus = AOLSaveVariablesToBaseBaseRef(xModel, sFileName, msgList);
				}
				// A nonzero status from the save, or one left over when the save is skipped, ends
				// initialization with -6.
				if (iStatus != 0)
				{
					ostat = -6;
					MessageUtils.LogMessageToEngineLog(m_fnEngine,
						String.Format(Properties.Resources.ProblemCreating, sFileName));
					goto L1;
				}

				if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos50); }
				// copy in operation would be playback option - copy case3 to live
				if (xModel.IsAPlusModel)
				{
					// Existence is checked again after the save, because in the no-write case the
					// base file may still be missing.
					bExist3 = File.Exists(Path.Combine(xModel.OnDirModelFolder, sFileName));
				}
				else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
				{
					sError = BaseBaseREfXFileExistsForHEO(xModel, sFileName, out bExist3, out sScriptsList,
						out lstMCFileName);
					if (sError != "")
					{
						goto L1;
					}
				}
				else
				{
					bExist3 = File.Exists(Path.Combine(xModel.OnDirModelFolder, sFileName));
				}
				// base may not have been written - if no X-File in use mode; 11/29/2012; Jira 4632
				if ((xModel.XFileFullVCWrf != 0) && bExist3)
				{
					if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
					{
						// should be full refer case, so copy base to base refer
						try
						{
							File.Copy(Path.Combine(xModel.OnDirModelFolder, sFileName),
								Path.Combine(xModel.OnDirModelFolder, sFileName2), true);
						}
						catch
						{
							ostat = -6;
							MessageUtils.LogMessageToEngineLog(m_fnEngine,
								String.Format(Properties.Resources.FailedToCopyTo, sFileName, sFileName2));
							goto L1;
						}
					}
					else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
					{
						// should be full refer case, so copy base to base refer
						sError = CopyBaseXFileForHEO(xModel, sFileName, sFileName2);
						if (sError != "")
						{
							ostat = -6;
							MessageUtils.LogMessageToEngineLog(m_fnEngine, sError);
							sError = "";
							goto L1;
						}
					}
				}

				if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos60); }
				// end copy in operation (playback option)
			}
			catch (Exception ex)
			{
				// An exception falls to L1 and is rethrown as a plain Exception, so the original
				// exception type is lost; its message and stack trace survive as text.
				sError = ex.Message + "\r\n" + ex.StackTrace;
			}

			// Paths that cleared sError before jumping here still reset the journal to the
			// terminal and post the final progress messages. Only the throw skips that reset.
			L1:
			if (sError.Length > 0)
			{
				sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sError);
			}

			if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos70); }
			// set journal back to terminal
			if (xModel.JouInit != "")
			{
				SetJournalDeviceToTerminal(xModel);
			}

			if (m_MessageLevel == 3) { MessageToClientPanels(Properties.Resources.InitializeEOPos80); }
		}   // InitializeRTO

		/// <summary>
		/// Uses m_RTOModelName from InitializeRTO; if it is blank, nothing is cleaned and "" is
		/// returned. The model type comes from the name, the online folder is built under
		/// m_RTOWatchModelOnlineDir, and Aspen Plus types use CleanAPMainForRTO while all others
		/// use CleanHYSYSAMForRTO. Errors are logged here as well as returned.
		/// </summary>
		public static string CleanUpForRTO(bool bSetEOKillFlag)
		{
			string sRetString = "";
			string sModelName = "";

			try
			{
				if (String.IsNullOrWhiteSpace(m_RTOModelName))
				{
					goto L1;
				}
				sModelName = m_RTOModelName;
				// delete EO-specific files, close simulator

				ModelTypeEnum eModelType = (ModelTypeEnum)TypeUtils.GetModelType(sModelName);
				string sOnModelFolder = Path.Combine(m_RTOWatchModelOnlineDir, sModelName);
				if (eModelType == ModelTypeEnum.apes || eModelType == ModelTypeEnum.apcasc || eModelType == ModelTypeEnum.aperate)
				{
					sRetString = CleanAPMainForRTO(eModelType, bSetEOKillFlag);
					if (sRetString != "")
					{
						goto L1;
					}
				}
				else if (eModelType == ModelTypeEnum.hysys || eModelType == ModelTypeEnum.hysysplus)
				{
					sRetString = CleanHYSYSAMForRTO(sOnModelFolder, eModelType, bSetEOKillFlag);
					if (sRetString != "")
					{
						goto L1;
					}
				}
				else
				{
					// Jira 5009; keep model running in case of cleanup error
					sRetString = CleanHYSYSAMForRTO(sOnModelFolder, eModelType, bSetEOKillFlag);
				}
			}
			catch (Exception ex)
			{
				sRetString = ex.Message + "\r\n" + ex.StackTrace;
			}

			L1:
			if (sRetString != "")
			{
				sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(m_fnEngine, sRetString);
			}
			return sRetString;
		}

        /// <summary>
        /// Returns "" with every flag false and empty lists when the spec is blank. Aspen Plus
        /// checks one file under sEOOnlDir and sets bScriptFileMissing if it is absent, logging
        /// only when a log path is given. HYSYS delegates to HYSYSEOUtils. Every other model type
        /// reports bExist true without looking at the disk.
        /// </summary>
        public static string ScriptFilesExist(IEngModel xModel, string sEOOnlDir, string sScriptFileNameSpec, string sLogFilePathName,
            out bool bExist, out bool bScriptFileMissing, out bool bHasInvalidName, out List<string> lstHEOTopLevelSubflowsheetName, out List<string> lstScriptFile)
        {
            string sRetString = "";

            bExist = false;
            bScriptFileMissing = false;
            bHasInvalidName = false;
            // Both lists are created before the try, so callers get non-null lists on early exit
            // or exception; the HYSYS helper receives them by ref and may replace them.
            lstHEOTopLevelSubflowsheetName = new List<string>();
            lstScriptFile = new List<string>();

            try
            {
                if (String.IsNullOrWhiteSpace(sScriptFileNameSpec))
                {
                    goto L1;
                }
                if (xModel.IsAPlusModel)
                {
                    // Fix3 and InvokeScriptDrvrForAPEO uses backslash for file paths in scriptfile string
                    string sPathName = Path.Combine(sEOOnlDir, sScriptFileNameSpec);
                    bExist = File.Exists(sPathName);
                    if (!bExist)
                    {
                        bScriptFileMissing = true;
                        string sMessage = string.Format(Properties.Resources.InformationFileDoesNotExist, sPathName);
                        if (sLogFilePathName.Length > 0)
                        {
                            MessageUtils.LogMessageToEngineLog(sLogFilePathName, sMessage);
                        }
                    }
                }
                else if (xModel.ModelType == (int)ModelTypeEnum.hysys || xModel.ModelType == (int)ModelTypeEnum.hysysplus)
                {
                    // The HYSYS check validates names against both the subflowsheet list and the
                    // hash set, and it fills the flags and the matched subflowsheet and script
                    // lists used for invocation.
                    sRetString = SimulatorUtils.HYSYSEOUtils.ScriptFilesExist(xModel.ModelType, xModel.HEOTopLevelSubflowsheetList, xModel.HEOTopLevelSubflowsheetUHashSet,
                        sEOOnlDir, sScriptFileNameSpec, sLogFilePathName, ref bExist, ref bScriptFileMissing, ref bHasInvalidName, ref lstHEOTopLevelSubflowsheetName, ref lstScriptFile);
                    if (sRetString != "")
                    {
                        goto L1;
                    }
                }
                else
                {   // aspen custom modeler and monitor, and aspen operations
                    bExist = true;
                }
            }
            catch (Exception ex)
            {
                sRetString = ex.Message + "\r\n" + ex.StackTrace;
            }
            L1:
            if (sRetString != "")
            {
                sRetString = sRetString + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }
            return sRetString;
        }   // ScriptFilesExist
    }
}
