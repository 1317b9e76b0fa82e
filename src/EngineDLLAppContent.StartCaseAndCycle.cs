/*
 * Runs the start of an optimization cycle, each of its numbered cases, solution-mode changes and
 * the end-of-cycle cleanup for one engine model. StartCycle replaces the shared m_RTOSolution
 * status object, may reinitialize the model, saves every case and initializes history. StartCase
 * writes to that object and then runs a fixed chain of pre-solve, data-read and validity steps for
 * case 1, 2 or 3. CycleCleanup checks flags on m_RTOSolution so that history update, end-of-cycle
 * script and command each run at most once per cycle. Expected failures are reported through
 * Do_Err or return codes, and caught exceptions are rethrown with the routine name appended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AOLUtils;
using SimulatorUtils;
using APSERVERDLLLib;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
		//-----------------------------
		/// <summary>
		/// Start Case
		/// </summary>
		/// <param name="xModel"></param>
		/// <param name="iCaseNo"></param>
		/// <param name="iCasePhase"></param>
		public static void StartCase(ref IEngModel xModel, short iCaseNo, ref short iCasePhase, out int ostat)
		{
			// Any text left here when the finally block runs becomes a thrown exception. Failures
			// reported through Do_Err leave it empty, so they only set ostat.
			string sRetMessage = AOLConstants.EmptyString;
			int iStat = 0;
			string s1 = "", s2 = "", sCaseName = "";
			short iSolMode = 0;
			ostat = 0;
			try
			{
				iStat = 0;
				// FailStatus gets a per-case value first (31, 33 or 35 for cases 1, 2 and 3), and
				// a later data-read failure replaces it with 30 or 29. Any other case number
				// leaves FailStatus unchanged and sCaseName empty.
				if (iCaseNo == 1)
				{
					m_RTOSolution.FailStatus = 31f;
					sCaseName = "case 1";
				}
				else if (iCaseNo == 2)
				{
					sCaseName = "case 2";
					m_RTOSolution.FailStatus = 33f;
				}
				else if (iCaseNo == 3)
				{
					sCaseName = "full case";
					m_RTOSolution.FailStatus = 35f;
				}
				// The case is looked up by its number as a string key, e.g. "2". It is marked
				// FAILED before any step runs, and nothing later in this method changes that
				// state, so every early return leaves the case FAILED. CaseStartCount counts
				// attempts and is shown in the log line, and CaseStartTime is stored as an OLE
				// Automation date.
				RTOCase xSCase = (RTOCase)(xModel.RTOCaseCol[(iCaseNo).ToString()]);
				xSCase.CaseState = "FAILED";
				xSCase.CaseStartCount = xSCase.CaseStartCount + 1;
				xSCase.CaseStartTime = System.DateTime.Now.ToOADate();

				float fTemp;
				// Writes a case-specific value to SigApoStatus: 7 for case 1, 10 for case 2 and 14
				// for case 3. No model is passed.
				if (iCaseNo == 1)
				{
					fTemp = 7f;
					AOLSigIO(2, null, "SigApoStatus", ref fTemp, out iStat);
				}
				else if (iCaseNo == 2)
				{
					fTemp = 10f;
					AOLSigIO(2, null, "SigApoStatus", ref fTemp, out iStat);
				}
				else if (iCaseNo == 3)
				{
					fTemp = 14f;
					AOLSigIO(2, null, "SigApoStatus", ref fTemp, out iStat);
				}

				// These model types build the log line from the text solution mode that
				// GetSolModeStr returns as s2. Case 1 gets a row of asterisks, and read or write
				// suppression (m_RWSup 3 or 2) appends a note.
				if (xModel.IsAPlusModel || xModel.IsAUModel || xModel.IsACMAMRModel)
				{
					FileFolderUtils.GetSolModeStr(xSCase.SolMode, xSCase.CaseFlag, out s1, out s2);
					s1 = String.Format(AOLLocalization.Properties.Resources.StartingCaseAttempt,
						xModel.ModelName, s2, xSCase.CaseStartCount.ToString());
					if (iCaseNo == 1)
					{
						s1 += "  *********************";
					}

					if (m_RWSup == 3)
					{
						s1 = s1 + " " + AOLLocalization.Properties.Resources.ReadSuppressEnabled;
					}

					if (m_RWSup == 2)
					{
						s1 = s1 + " " + AOLLocalization.Properties.Resources.WriteSuppressEnabled;
					}
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s1);
				}
				else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
				{
					// HYSYS EO models show the case number where the other types show the mode
					// text, and they also print the solution-mode file names.
					s1 = String.Format(AOLLocalization.Properties.Resources.StartingCaseAttemptB,
						xModel.ModelName, iCaseNo.ToString(), xSCase.CaseStartCount.ToString());
					if (iCaseNo == 1)
					{
						s1 += "  *********************";
					}

					if (m_RWSup == 3)
					{
						s1 = s1 + " " + AOLLocalization.Properties.Resources.ReadSuppressEnabled;
					}

					if (m_RWSup == 2)
					{
						s1 = s1 + " " + AOLLocalization.Properties.Resources.WriteSuppressEnabled;
					}

					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s1);

					sRetMessage = PrintAllSolutionModeFileNames(xModel, xSCase, AOLConstants.EmptyString, false, true);
					// A non-empty message returns here without calling Do_Err, so the finally
					// block throws it as an exception.
					if (sRetMessage != AOLConstants.EmptyString)
					{
						return;
					}
				}

				// Stores the case number as CYCLE_CASE_NUMBER in the model: through the APServer
				// for these models, or on every top-level flowsheet for HYSYS EO. A failure sets
				// iStat to -8 and reports code -200.
				if (xModel.IsAPlusModel)
				{
					sRetMessage = APEOUtils.SetEBSIntParamForAPEO(xModel.APServer, "CYCLE_CASE_NUMBER", iCaseNo,
						"set CYCLE_CASE_NUMBER = " + iCaseNo.ToString());
					if (sRetMessage != AOLConstants.EmptyString)
					{
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ProblemSettingIntegerParameterCycle_Case_Number);
						iStat = -8;
						Do_Err(1, -200, iStat, "Problem setting CYCLE_CASE_NUMBER.", "", out ostat);
						return;
					}
				}
				else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
				{
					sRetMessage = SetEBSIntParamForAllHYSYSTopLevelFlowsheet(xModel, "CYCLE_CASE_NUMBER", iCaseNo,
						"set CYCLE_CASE_NUMBER = " + iCaseNo.ToString());
					if (sRetMessage != AOLConstants.EmptyString)
					{
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ProblemSettingIntegerParameterCycle_Case_Number);
						iStat = -8;
						Do_Err(1, -200, iStat, "Problem setting CYCLE_CASE_NUMBER.", "", out ostat);
						return;
					}
				}
				// Only case 2 initializes solution implementation, using ImplementSolution mode
				// 12. A negative status aborts the case. Success sets SolImplIni to 1, and a
				// positive status continues without setting it.
				if (iCaseNo == 2)
				{
					ImplementSolution(xModel, (short)12, ref iSolMode, out iStat);  // initialize solution implementation
					if (iStat < 0)
					{
						Do_Err(1, -16, iStat, "Solution Implementation initializaion error", "", out ostat);
						return;
					}
					else if (iStat == AOLConstants.STATUS_SUCCESS)
					{
						m_RTOSolution.SolImplIni = 1;
					}
				}
				// Log files are initialized again for each case.
				iStat = InitializeLogging(xModel, iCaseNo);  // Initialize Logfiles
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(1, -201, iStat, "Problem initializing log files", "", out ostat);
					return;
				}

				// iCasePhase is set before each step (15, 2, 7, then 8) and passed by ref, so the
				// step can update it. Do_Err gets severity 1 and a negative code for a negative
				// status, or 0 and the mirrored positive code otherwise. For example, a status of
				// 3 gives Do_Err(0, 8, 3, ...), and -4 gives Do_Err(1, -8, -4, ...).
				iCasePhase = 15;     // PreSolve0 phase 0
				iStat = PreSolve0(xModel, iCaseNo, ref iCasePhase);
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(iStat < 0 ? 1 : 0, iStat < 0 ? -8 : 8, iStat, "Problem during solver pre0case processing", "", out ostat);
					return;
				}

				// ExternalIO mode 3 reads case data after PreSolve0. A negative status sets
				// FailStatus to 30 and a positive one sets it to 29, and either ends the case.
				ExternalIO(xModel, iCaseNo, 3, out iStat); // read data case after preslv0
				if (iStat < 0)
				{
					m_RTOSolution.FailStatus = 30f;
					Do_Err(1, -202, iStat, "Problem reading " + sCaseName + " data", "", out ostat);
					return;
				}
				else if (iStat > 0)
				{
					m_RTOSolution.FailStatus = 29f;
					Do_Err(0, 202, iStat, "Problem reading " + sCaseName + " data", "", out ostat);
					return;
				}

				iCasePhase = 2;     // PreSolve1 phase 0
				iStat = PreSolve1(xModel, iCaseNo, ref iCasePhase);
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(iStat < 0 ? 1 : 0, iStat < 0 ? -8 : 8, iStat, "Problem during solver pre1case processing", "", out ostat);
					return;
				}

				// Mode 4 is the read after PreSolve1, with the same status handling but codes -9
				// and 9.
				ExternalIO(xModel, iCaseNo, 4, out iStat); // read data case after presolve1
				if (iStat < 0)
				{
					m_RTOSolution.FailStatus = 30f;
					Do_Err(1, -9, iStat, "Problem reading " + sCaseName + " data", "", out ostat);
					return;
				}
				else if (iStat > 0)
				{
					m_RTOSolution.FailStatus = 29f;
					Do_Err(0, 9, iStat, "Problem reading " + sCaseName + " data", "", out ostat);
					return;
				}

				iCasePhase = 7;
				iStat = PreVC(xModel, iCaseNo, ref iCasePhase); // pre VC approx
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(iStat < 0 ? 1 : 0, iStat < 0 ? -500 : 500, iStat, "Problem during solver pre1 VC processing", "", out ostat);
					return;
				}

				// Unlike the earlier reads, a validity-check failure does not return, so PreSolve2
				// still runs. If PreSolve2 also fails, its Do_Err call assigns ostat again.
				ExternalIO(xModel, iCaseNo, 5, out iStat); //Read validity check data
				if (iStat < 0)
				{
					m_RTOSolution.FailStatus = 30f;
					Do_Err(1, -501, iStat, "Problem performing validity check", "", out ostat);
				}
				else if (iStat > 0)
				{
					m_RTOSolution.FailStatus = 29f;
					Do_Err(0, 501, iStat, "Problem performing validity check", "", out ostat);
				}

				iCasePhase = 8;
				iStat = PreSolve2(xModel, iCaseNo, ref iCasePhase);
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(iStat < 0 ? 1 : 0, iStat < 0 ? -100 : 100, iStat, "Problem during solver pre2case processing", "", out ostat);
				}
			}
			catch (Exception e)
			{
				// Exceptions become a message here, and the finally block appends the routine name
				// and rethrows.
				sRetMessage = e.Message + "\r\n" + e.StackTrace;
			}
			finally
			{
				if (sRetMessage.Length > 0)
				{
					// Adds the declaring type name and the method signature from reflection.
					sRetMessage += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sRetMessage);
				}
			}
		}

		/// <summary>
		/// At the beginning of a cycle, initialize the related cycle and solution status variables
		/// </summary>
		/// <param name="xModel">The engine object</param>
		/// <param name="iWatchDog">Model's cycle watchdog</param>
		/// <param name="ostat">Exit code</param>
		public static void StartCycle(IEngModel xModel, int iWatchDog, out int ostat)
		{
			// Stays empty on every early return in this method, so those returns never throw.
			string sRetMessage = AOLConstants.EmptyString;
			int iStat = 0;
			ostat = 0;
			bool bReInitializeRTO;
			try
			{
				// Each cycle gets a new status object, seeded with FailStatus from m_RTO_Status
				// and with model path, ID, history root and case count from the model. StartCase
				// and CycleCleanup read and write this object.
				if (m_RTOSolution != null)
				{
					m_RTOSolution = null;
				}
				m_RTOSolution = new RTOSolution(xModel.ModelName);
				m_RTOSolution.FailStatus = m_RTO_Status;
				m_RTOSolution.ModelPath = xModel.OnDirModelFolder;
				m_RTOSolution.ModelID = xModel.ModelID;
				m_RTOSolution.HistRoot = xModel.HistoryRoot;
				m_RTOSolution.NCases = xModel.NumberOfCases;

				// The decision uses the model's WatchDog property.
				bReInitializeRTO = ShouldReInitializeRTO(xModel.WatchDog);
				if (bReInitializeRTO)
				{
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
						AOLLocalization.Properties.Resources.ModelWatchdogCountIsZeroOrNegativeRTOModelWillBeReinitialized);
					// For these models the CleanUpForRTO result is not checked. For others, a
					// non-empty result is logged and cleared, so no exception follows, and ostat
					// is set to -10.
					if (xModel.IsAPlusModel)
					{
						CleanUpForRTO(false);
					}
					else
					{
						sRetMessage = CleanUpForRTO(false);
						if (sRetMessage.Length > 0)
						{
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sRetMessage);
							sRetMessage = AOLConstants.EmptyString;
							ostat = -10;
							return;
						}
					}
				}

				// Only a status of -10 from InitializeRTO stops the cycle.
				if (bReInitializeRTO)
				{
					InitializeRTO(ref xModel, ref iStat);
					if (iStat == -10)
					{
						ostat = -10;
						return;
					}
				}

				// Save off solution cases to iteration file
				foreach (RTOCase s in xModel.RTOCaseCol)
				{
					// Every case saves its iteration file and is reset to "NOT RUN". StartCase
					// later overwrites this with "FAILED" when the case starts.
					s.SaveItrFile(xModel);
					s.CaseState = "NOT RUN";
				}

				float fTemp;
				// Signals are written only if the model defines them. The SigStartCycle write
				// status is not checked, unlike the two writes below.
				if (SigDefined("SigStartCycle", xModel))
				{
					fTemp = 1f;
					AOLSigIO(2, xModel, "SigStartCycle",
						ref fTemp, out iStat);
				}

				//------- History System Initialization 
				apo_HistInit(xModel, out iStat);
				// A history init failure reports code -27. Success sets HistiniDone, which
				// CycleCleanup requires before it updates history.
				if (iStat != AOLConstants.STATUS_SUCCESS)
				{
					Do_Err(1, -27, iStat, "Problem initializing case history system", "", out ostat);
					return;
				}
				m_RTOSolution.HistiniDone = 1;

				// Both optional signals report code -28 if their write fails.
				if (SigDefined("SigProcCase2", xModel))
				{
					fTemp = 1f;
					AOLSigIO(2, xModel, "SigProcCase2", ref fTemp, out iStat);
					if (iStat != AOLConstants.STATUS_SUCCESS)
					{
						Do_Err(1, -28, iStat, "Problem initializing SigProcCase2", "", out ostat);
						return;
					}
				}

				if (SigDefined("SigProcRamp", xModel))
				{
					fTemp = 1f;
					AOLSigIO(2, xModel, "SigProcRamp", ref fTemp, out iStat);
					if (iStat != AOLConstants.STATUS_SUCCESS)
					{
						Do_Err(1, -28, iStat, "Problem initializing SigProcRamp", "", out ostat);
						return;
					}
				}
			}
			catch (Exception e)
			{
				sRetMessage = e.Message + "\r\n" + e.StackTrace;
			}

			// There is no finally here, so only the catch path or normal completion reaches this
			// check.
			if (sRetMessage.Length > 0)
			{
				sRetMessage += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sRetMessage);
			}
		}

		/// <summary>
		/// Inquire how many iterations were used
		/// </summary>
		/// <param name="xModel">The engine object</param>
		/// <returns>The number of iterations are used</returns>
		public static short InqNoIter(IEngModel xModel)
		{
			string sRetMessage = AOLConstants.EmptyString;
			short iNo = 0;
			try
			{
				// NumberIter is cast to short. In the default unchecked context, a value outside
				// the short range keeps only its low 16 bits.
				iNo = (short)(xModel.APServer.NumberIter);
			}
			catch (Exception e)
			{
				sRetMessage = e.Message + "\r\n" + e.StackTrace;
			}
			if (sRetMessage.Length > 0)
			{
				sRetMessage += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(sRetMessage);
			}
			return iNo;
		}

		/// <summary>
		/// Changes the solution mode for an engine.
		/// </summary>
		/// <param name="xModel">The engine being considered</param>
		/// <param name="iSolMode">The solution mode</param>
		/// <param name="sHEOSolMode">Relevant only for HYSYS EO models. A more detailed solution mode specification used only for HYSYS EO models. It is a solution mode specification
		/// for each HYSYS EO subflowsheet</param>
		/// <returns>Returns 0 if all is well. Returns -1 if an invalid solution mode is encountered. Throws an exception if the solution mode cannot be set.</returns>
		public static int ChangeSolMode(IEngModel xModel, short iSolMode, string sHEOSolMode)
		{
			// Every return below that leaves this non-empty ends in the finally block throwing. In
			// those cases the caller gets an exception instead of retval.
			string sRetMessage = AOLConstants.EmptyString;
			string s1 = AOLConstants.EmptyString;
			string sExpression = "";
			int iStat;
			short i;
			int retval = 0;
			// Chooses the HYSYS call: SetSolutionModeForHEOSubflowsheet takes both the numeric and
			// text mode, while SetEORunModeForHEOSubflowsheet takes only the text.
			bool bRetainHYSYSRunModeDuringIterations = true;

			try
			{
				if (xModel.IsAPlusModel)
				{
					// Modes 0 to 3 map to sim, par, rec and opt. Any other value sets retval to
					// -1, leaves s1 empty, and the command is still sent.
					if (iSolMode == 0)
					{		// SIM mode
						s1 = "sim";
					}
					else if (iSolMode == 1)
					{		// PAR mode
						s1 = "par";
					}
					else if (iSolMode == 2)
					{		// REC mode
						s1 = "rec";
					}
					else if (iSolMode == 3)
					{		// OPT mode
						s1 = "opt";
					}
					else
					{
						retval = -1;
					}
					sExpression = "set mode=" + s1;
					sRetMessage = APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, sExpression);
					if (sRetMessage != AOLConstants.EmptyString)
					{
						return retval;
					}
				}
				else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
				{
					// A blank spec throws through the finally block.
					if (String.IsNullOrWhiteSpace(sHEOSolMode))
					{
						sRetMessage = AOLLocalization.Properties.Resources.BlankSolutionModeSpecificationEncountered;
						return retval;
					}

					// Without '|', the spec is split into keys and values by OneEntryToArray
					// against the top-level subflowsheet list. Keys are uppercased for
					// case-insensitive matching. Two keys that differ only in case make
					// Dictionary.Add throw, and that exception is rethrown.
					if (sHEOSolMode.IndexOf('|') < 0)
					{
						List<string> keys = new List<string>();
						List<string> values = new List<string>();
						sRetMessage = StringUtils.OneEntryToArray(xModel.HEOTopLevelSubflowsheetList, sHEOSolMode, false, ref keys, ref values);
						if (sRetMessage != "")
						{
							return retval;
						}

						Dictionary<string, string> keyDictionary = new Dictionary<string, string>();
						for (int j = 0; j < keys.Count; j++)
						{
							keyDictionary.Add(keys[j].ToUpper(), values[j]);
						}

						// Every top-level subflowsheet is set. One named in the spec gets its
						// parsed mode, and one not named gets "Parameter Estimation" with code 3.
						// For example, with list [A, B] and a spec naming only A, B is set to
						// Parameter Estimation.
						for (int j = 0; j < xModel.HEOTopLevelSubflowsheetList.Count; j++)
						{
							string UpperKey = xModel.HEOTopLevelSubflowsheetList[j].ToUpper();
							if (keyDictionary.ContainsKey(UpperKey))
							{
								sHEOSolMode = keyDictionary[UpperKey];
								short iSolMode0;
								if (!short.TryParse(sHEOSolMode, out iSolMode0))
								{
									sRetMessage = String.Format(AOLLocalization.Properties.Resources.FailedToParseSolutionModelSpecificationIntoAnInteger, sHEOSolMode);
									return retval;
								}
								// A conversion failure is logged and sent to client panels and
								// sets retval to -1. The loop then continues with the outputs the
								// conversion returned.
								sRetMessage = HYSYSModelUtils.HEOSolutionModeI2S(iSolMode0, out s1, out iStat);
								if (sRetMessage != "")
								{
									MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sRetMessage);
									MessageToClientPanels(sRetMessage);
									sRetMessage = AOLConstants.EmptyString;
									retval = -1;
								}
							}
							else
							{
								s1 = "Parameter Estimation";
								iStat = 3;
							}
							if (bRetainHYSYSRunModeDuringIterations)
							{
								sRetMessage = HYSYSEOUtils.SetSolutionModeForHEOSubflowsheet(xModel.CxsCase, xModel.HEOTopLevelSubflowsheetList[j], iStat, s1);
								if (sRetMessage != "")
								{
									return retval;
								}
							}
							else
							{
								sRetMessage = HYSYSEOUtils.SetEORunModeForHEOSubflowsheet(xModel.CxsCase, xModel.HEOTopLevelSubflowsheetList[j], s1);
								if (sRetMessage != "")
								{
									return retval;
								}
							}
						}
					}
					else
					{
						// With '|', each segment must split on CharArrayColon into exactly a
						// subflowsheet name and an integer mode. All segments are validated in
						// this loop before the second loop applies any of them, so a bad name or
						// number means no mode is changed.
						string[] segments = (sHEOSolMode.Trim()).Split(AOLConstants.CharArrayVerticalBar);
						List<string> fsNames = new List<string>();
						List<string> hysysSolModeSpecs = new List<string>();
						List<int> solModes = new List<int>();

						for (i = 0; i < segments.Length; i++)
						{
							string[] words = segments[i].Trim().Split(AOLConstants.CharArrayColon);
							if (words.Length != 2)
							{
								sRetMessage = String.Format(AOLLocalization.Properties.Resources.IncorrectSolutionModeSpecificationEncountneredExpectHYSYSEOSubflowsheetNameAndAnIntegerFoBBB, segments[i].Trim());
								return retval;
							}

							string s2 = words[0].Trim();

							// Names are checked in uppercase against the model's uppercase hash
							// set. The original spelling is kept for the HYSYS call.
							if (!xModel.HEOTopLevelSubflowsheetUHashSet.Contains(s2.ToUpper()))
							{
								sRetMessage = String.Format(AOLLocalization.Properties.Resources.IsNotAValidTopLevelHYSYSEOSubflowsheetName, s2);
								return retval;
							}

							short iSolMode0;
							if (!short.TryParse(words[1].Trim(), out iSolMode0))
							{
								sRetMessage = String.Format(AOLLocalization.Properties.Resources.FailedToParseSolutionModelSpecificationForHYSYSEOSubflowsheetIntoAnInteger, words[1].Trim(), s2);
								return retval;
							}
							sRetMessage = HYSYSModelUtils.HEOSolutionModeI2S(iSolMode0, out s1, out iStat);
							if (sRetMessage != "")
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sRetMessage);
								MessageToClientPanels(sRetMessage);
								sRetMessage = AOLConstants.EmptyString;
								retval = -1;
							}

							fsNames.Add(s2);
							hysysSolModeSpecs.Add(s1);
							solModes.Add(iStat);
						}

						for (i = 0; i < fsNames.Count; i++)
						{
							if (bRetainHYSYSRunModeDuringIterations)
							{
								sRetMessage = HYSYSEOUtils.SetSolutionModeForHEOSubflowsheet(xModel.CxsCase, fsNames[i], solModes[i], hysysSolModeSpecs[i]);
								if (sRetMessage != "")
								{
									return retval;
								}
							}
							else
							{
								sRetMessage = HYSYSEOUtils.SetEORunModeForHEOSubflowsheet(xModel.CxsCase, fsNames[i], hysysSolModeSpecs[i]);
								if (sRetMessage != "")
								{
									return retval;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				sRetMessage = e.Message + "\r\n" + e.StackTrace;
			}
			finally
			{
				if (sRetMessage.Length > 0)
				{
					sRetMessage += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sRetMessage);
				}
			}
			return retval;
		} // CLOSE FUNCTION ChangeSolMode

		/// <summary>
		/// "Perform end of cycle cleanup"
		/// </summary>
		/// <param name="xModel"></param>
		/// <param name="sModelPath"></param>
		/// <returns></returns>
		public static int CycleCleanup(IEngModel xModel, string sModelPath)
		{
			string sRetMessage = AOLConstants.EmptyString;
			int iStat = 0, iRetVal = 0;
			string s1, s2 = "", s3;
			try
			{
				// Runs only after the cycle has started. A null m_RTOSolution would throw, be
				// caught and be rethrown.
				if (m_RTOSolution.CycleStarted != 0)
				{
					string sMsgPreamble = AOLTime.AOLTimeStampWithMSEnUS() + " " + xModel.ModelName;
					// History is updated only if init succeeded and no update was done yet. The
					// update gets the states of cases 1, 2 and 3. A failure returns -1 without an
					// exception.
					if (m_RTOSolution.HistupdDone == 0 && m_RTOSolution.HistiniDone != 0)
					{
						apo_HistUpd(xModel, sMsgPreamble, ((RTOCase)(xModel.RTOCaseCol[1])).CaseState,
							((RTOCase)xModel.RTOCaseCol[2]).CaseState, ((RTOCase)xModel.RTOCaseCol[3]).CaseState,
							m_RTOSolution.NCases, out iStat);
						if (iStat != AOLConstants.STATUS_SUCCESS)
						{
							iRetVal = -1;
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ProblemUpdatingHistorySystem);
							return iRetVal;
						}
					}
					// With the EO killed, the end-of-cycle script and command are skipped and
					// iRetVal, still 0, is returned.
					if (m_EO_Killed)        // EO killed
					{
						return iRetVal;
					}
					// The flag is set before the script runs, so a failed script is not retried on
					// a later call in the same cycle. Script kind 14 is looked up, and a blank
					// name skips the step.
					if (m_RTOSolution.ScrendcycleDone == 0)
					{
						// Add script at end of cycle
						m_RTOSolution.ScrendcycleDone = 1;
						s2 = GetScriptName(xModel, 0, 14, out iStat);
						if (!String.IsNullOrWhiteSpace(s2))
						{
							// Problems found in the script spec are logged and return -1.
							// sRetMessage is cleared first, so no exception is thrown.
							sRetMessage = ScriptFilesExist(xModel, xModel.OnDirModelFolder, s2, AppContentBase.m_fnEngine, out bool bInvolveSlvr, out bool bMissingScriptFiles, out bool bInvalidHYSYSEOTopLevelFlowsheetSpec, out List<string> flowsheetList, out List<string> solModeList);
							if (sRetMessage != "")
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, s2) + "\r\n" + sRetMessage);
								sRetMessage = "";
								iRetVal = -1;
								return iRetVal;
							}
							if (bMissingScriptFiles)
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing);
								iRetVal = -1;
								return iRetVal;
							}
							if (bInvalidHYSYSEOTopLevelFlowsheetSpec)
							{
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(AOLLocalization.Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered));
								iRetVal = -1;
								return iRetVal;
							}

							// The solver is invoked only when the script involves it. APlus models
							// run the named script, and HYSYS EO models use the flowsheet and mode
							// lists from ScriptFilesExist. Other model types leave sRetMessage
							// empty here.
							if (bInvolveSlvr)
							{
								if (xModel.IsAPlusModel)
								{
									sRetMessage = APEOUtils.InvokeScriptSlvrForAPEO(xModel.SimEng, s2);
								}
								else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
								{
									sRetMessage = InvokeScriptSlvrForHYSYSEO(xModel.CxsCase, flowsheetList, solModeList);
								}
								if (sRetMessage != "")
								{
									MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
										AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + s2 + "\r\n" + sRetMessage);
									iRetVal = -1;
									return iRetVal;
								}
								// iStat here is still the status from GetScriptName.
								if (iStat != AOLConstants.STATUS_SUCCESS)
								{
									iRetVal = -1;
									MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
										AOLLocalization.Properties.Resources.ProblemInvokingScript + " " + s2);
									return iRetVal;
								}
							}
						}
					}
					// The end-of-cycle command is spawned at most once, with its output sent to
					// endcyclecmd.log in the model folder. A blank command skips the step.
					if (m_RTOSolution.CmdendcycleDone == 0)
					{
						// Add command line at end of cycle
						m_RTOSolution.CmdendcycleDone = 1;

						s3 = xModel.EndCycleCommand;
						if (s3 != "")
						{
							s1 = m_RTOSolution.ModelPath;
							s1 = Path.Combine(s1, "endcyclecmd.log");
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
								xModel.ModelName + String.Format(AOLLocalization.Properties.Resources.Spawning, s3) +
								" \r\n " + String.Format(AOLLocalization.Properties.Resources.OutputTo) + s1);
							ExecuteBat(s3, AOLConstants.EmptyString, xModel.OnDirModelFolder, s1);
							// ExecuteBat does not assign iStat, so this check tests the status
							// left by earlier calls, and -2 marks it.
							if (iStat != AOLConstants.STATUS_SUCCESS)
							{
								iRetVal = -2;
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
									AOLLocalization.Properties.Resources.ProblemInvokingEndOfCycleScript + " " + s2);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				sRetMessage = e.Message + "\r\n" + e.StackTrace;
			}
			finally
			{
				if (sRetMessage.Length > 0)
				{
					sRetMessage += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
					throw new Exception(sRetMessage);
				}
			}

			// Returns 0 when all went well, -1 after a history or script problem, and -2 after the
			// command check.
			return iRetVal;
		}
	}
}
