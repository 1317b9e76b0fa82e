/*
 * Writes a validity-check report for a model's input case and two parameter report files. PrmGVc
 * picks a log target from the run type, writes a timestamped header, hands the check to PrmGVcCk,
 * and then logs either an error or the five counters it returned. ParRpt walks the shared
 * variable-ID list twice for this model's variables that carry a parameter pair, gathering lines
 * for PPARM.RPT and INPPRM.RPT. It writes those files at its exit label even when it stops early
 * on an error. Both methods turn a caught exception into text and rethrow it with the routine name
 * appended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using AOLUtils;
using ASCClassLib380;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
		// PRM  -  Parameter Case Input Variable Validity Check
		public static void PrmGVc(IEngModel xModel, short iSolMode, out int nOvr, out int nBad, out int nClamp, out int nScan, out int nAlt, out int ostat)
		{
			const string strM1 = "PrmGVc";
			string strError = "";
			ostat = 0;
			int oStatus = 0;
			// All out counters start at zero, so if PrmGVcCk is not called the caller still
			// receives zeros.
			nOvr = 0; nBad = 0; nClamp = 0; nScan = 0; nAlt = 0;

			string logFile;
			bool bLogInEngLog;

			// Run type 2 sends the report into the engine log. Any other run type writes to
			// prmgvc.log in the model's folder. Both paths check the log size before each append.
			if(m_AOLRunType == 2)
			{
				logFile = AppContentBase.m_fnEngine;
				bLogInEngLog = true;
			}
			else
			{
				logFile = Path.Combine(xModel.OnDirModelFolder, "prmgvc.log");
				bLogInEngLog = false;
			}

			try
			{
				string strMessage = "\r\n\r\n" + AOLTime.AOLTimeStamp();
				strMessage += " " + AOLLocalization.Properties.Resources.ParameterCaseInputVariableValidityCheckReport + "\r\n" + "----------- -------- ----------------------------------------------------\r\n\r\n";
				// The engine log and the standalone file use different size checks. The engine-log
				// check also takes the single-model and update flags.
				if(bLogInEngLog)
				{
					MessageUtils.CheckEngineLogSize(AppContentBase.m_fnEngine, AppContentBase.m_MaxLogFileSize, AppContentBase.m_bOneRTOModelOnly, m_bUpdateAPEOEngLog);
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage);
				}
				else
				{
					MessageUtils.CheckFileSize(logFile, AppContentBase.m_MaxLogFileSize);
					MessageUtils.LogMessage(logFile, strMessage);
				}

				// check validity of variable values in input case -> DB to PME CASE2
				if(m_APlusInternalVersion == VersionHelper.InternalVersion)
					PrmGVcCk(xModel, iSolMode, out nOvr, out nBad, out nClamp, out nScan, out nAlt, out oStatus);

				// oStatus stays 0 unless PrmGVcCk runs and returns a nonzero status. On 0 the
				// counters are reported as a normal summary.
				if(oStatus != 0)
				{
					// Any nonzero status is reduced to its sign times two. For example, oStatus -7
					// gives 7 / -7 = -1, so ostat = -2, and oStatus 4 gives 2. The detailed code
					// is not passed back.
					ostat = 2 * (Math.Abs(oStatus) / oStatus);
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, AOLLocalization.Properties.Resources.ERRORPerformingGenericValidityCheck, true);
				}
				else
				{
					// The summary lists the five counters in a fixed order: scan points,
					// bad-flagged, overridden X variables, clamped, and alternate-source values.
					strMessage = "\r\n\r\n     " +
						string.Format(AOLLocalization.Properties.Resources.TotalScanPoints, nScan) + "\r\n     " +
						string.Format(AOLLocalization.Properties.Resources.BadFlaggedScanPoints, nBad) + "\r\n     " +
						string.Format(AOLLocalization.Properties.Resources.XVariablesOverriddenByInsertedValues, nOvr) + "\r\n     " +
						string.Format(AOLLocalization.Properties.Resources.ClampedScanPoints, nClamp) + "\r\n     " +
						string.Format(AOLLocalization.Properties.Resources.AlternateSourceTagValuesUsed, nAlt) +
						"\r\n\r\n";
					if(bLogInEngLog)
					{
						MessageUtils.CheckEngineLogSize(AppContentBase.m_fnEngine, AppContentBase.m_MaxLogFileSize, AppContentBase.m_bOneRTOModelOnly, m_bUpdateAPEOEngLog);
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage);
					}
					else
					{
						MessageUtils.CheckFileSize(logFile, AppContentBase.m_MaxLogFileSize);
						MessageUtils.LogMessage(logFile, strMessage);
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are turned into text and rethrown at the exit label, so a logging
				// failure reaches the caller as an exception rather than through ostat.
				strError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(strError.Length > 0)
			{
				// Appends the declaring type and method signature so the rethrown message names
				// where it was raised.
				strError = strError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(strError);
			}
		}


		// Generates parameter report..
		//  For each variable in the model.. check for corresponding PAIR variables, if the
		//  pair variable exists then output the tuple..
		public static void ParRpt(IEngModel xModel, out int ostat)
		{
			const string rM = "ParRpt()";
			string errormessage = "";
			ostat = 0;

			// These working values are declared outside the loops. For non-A+ models pvar and
			// pvar2 stay null, and values come from CxsUtils or GetValueForAMVariable instead.
			short pairSpec = 0;
			double pairValue = 0.0, varValue = 0.0;
			ASCVariableCollection pvars = null;
			ASCVariable pvar = null, pvar2 = null;
			int npr = 0;

			string rptFile, pparmFile;
			string varUnits, updateMark, paddedName;
			AOLVar v, v1;
			string s, s1, s2, s3, s4;
			List<string> lstpp = new List<string>();
			List<string> lstip = new List<string>();

			try
			{
				// AU and ACM AMR models exit at once. npr is still 0, so no report file is touched
				// and nothing is thrown.
				if(xModel.IsAUModel || xModel.IsACMAMRModel)
					goto RoutineExit;

				// Only A+ models supply a flowsheet variable collection. pvars stays null for
				// other models, and every later use of pvars, pvar and pvar2 sits behind the same
				// IsAPlusModel test.
				if(xModel.IsAPlusModel)
					pvars = ((IASCSimulation2)xModel.SimEng).Flowsheet.Variables;

				// m_lstVID fixes the report order and m_dicVIDVar supplies each variable. A
				// variable is reported only if it belongs to this model and its ParameterPair is
				// positive, which is then used as the partner's key.
				foreach(string key in AppContentBase.m_lstVID)
				{
					v = AppContentBase.m_dicVIDVar[key];
					if(xModel.ModelID == v.ModelID && v.ParameterPair > 0)
					{
						npr++;
						// Headers are added only for the first matching variable, so a model with
						// no pairs leaves both lists empty and produces no files.
						if(npr == 1)
						{
							// output the header of PPARM.RPT
							s = " MEASURED VARIABLE                          VALUE           PARAMETER VARIABLE                         VALUE         UPDATE FLAG";
							s += "\r\n\r\n";
							lstpp.Add(s);
							// Output header of INPPRM.RPT
							s = "//\r\n//  PARAMETER VALUES \r\n//";
							lstip.Add(s);
						}

						// The partner is looked up by the pair ID converted to a string key. A
						// missing key throws, and the outer catch turns that into a rethrown
						// error.
						v1 = AppContentBase.m_dicVIDVar[v.ParameterPair.ToString()];
						try
						{
							if(xModel.IsAPlusModel)
								pvar = pvars.get_Variable(v.NameWORoot);
						}
						catch(Exception)
						{
							// A failed lookup of the measured variable gives ostat -3, and of the
							// pair variable -4. Both log and jump to the exit label, which still
							// writes the lines gathered so far and, with errormessage empty, does
							// not throw.
							ostat = -3;
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
								string.Format(AOLLocalization.Properties.Resources.ERRORGettingASCVariableObjectFor, v.NameWORoot), true);
							goto RoutineExit;
						}
						try
						{
							if(xModel.IsAPlusModel)
								pvar2 = pvars.get_Variable(v1.NameWORoot);
						}
						catch(Exception)
						{
							ostat = -4;
							MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
								string.Format(AOLLocalization.Properties.Resources.ERRORGettingASCVariableObjectFor, v1.NameWORoot), true);
							goto RoutineExit;
						}

						// For non-A+ models only HXM and generic black-box types ask CxsUtils for
						// the spec. Every other type takes spec 1, which is reported as not
						// updated.
						if(xModel.IsAPlusModel)
							pairSpec = (short)pvar2.Spec;
						else
						{
							if(xModel.ModelType == AOLModelType.HXM || xModel.ModelType == AOLModelType.GENERICBLACKBOX)
							{
								// A non-empty message from a CxsUtils call ends the loop. At the
								// exit it is rethrown after the report files are written.
								errormessage = CxsUtils.GetHEOVarSpecType(xModel, v1, ref pairSpec);
								if(errormessage != "")
									goto RoutineExit;
							}
							else
								pairSpec = 1;
						}

						if(xModel.IsAPlusModel)
							pairValue = pvar2.Value;
						else
						{
							// Model types other than A+, HXM and generic black box report the
							// fixed value 1e+35 for the pair.
							if(xModel.ModelType == AOLModelType.HXM || xModel.ModelType == AOLModelType.GENERICBLACKBOX)
							{
								errormessage = CxsUtils.GetVariableValue(xModel, v1, ref pairValue);
								if(errormessage != "")
									goto RoutineExit;
							}
							else
								pairValue = 1e+35;
						}

						if(xModel.IsAPlusModel)
							varUnits = pvar2.UOM;
						else
							varUnits = v1.UnitsInModel;

						// The measured value comes from the A+ variable, from CxsUtils for HXM and
						// black-box models, or from GetValueForAMVariable for all other types.
						if(xModel.IsAPlusModel)
							varValue = pvar.Value;
						else
						{
							if(xModel.ModelType == AOLModelType.HXM || xModel.ModelType == AOLModelType.GENERICBLACKBOX)
							{
								errormessage = CxsUtils.GetVariableValue(xModel, v, ref varValue);
								if(errormessage != "")
									goto RoutineExit;
							}
							else
							{
								errormessage = GetValueForAMVariable(xModel, v, out varValue);
								if(errormessage != "")
									goto RoutineExit;
							}
						}

						// Example: a pair with spec 0 gets "U" in PPARM.RPT and an active line
						// such as "   P1 = 12.5 {kg}" in INPPRM.RPT. Any other spec prefixes the
						// line with "// " and ends it with "// Not updated".
						updateMark = pairSpec == 0 ? "U" : " ";
						// Names are padded to 40 characters and values right-aligned in 15 columns
						// with seven decimals, so the rows line up under the header.
						paddedName = StringUtils.AOLFormatStr2(v.Name, 40, true);
						s2 = StringUtils.AOLFormatStr2(v1.Name, 40, true);
						s = " " + paddedName + " " + varValue.ToString("######0.0000000").PadLeft(15) + "   " + s2 + " " + pairValue.ToString("######0.0000000").PadLeft(15) + " " + updateMark;
						lstpp.Add(s);

						if(pairSpec == 0)
						{
							s = "   " + v1.Name + " = " + pairValue.ToString() + " {" + varUnits + "}";
							lstip.Add(s);
						}
						else
						{
							s = "// " + v1.Name + " = " + pairValue.ToString() + " {" + varUnits + "} // Not updated";
							lstip.Add(s);
						}
					} // if(xModel.ModelID == v.ModelID && v.ParameterPair > 0)
				}  // end foreach

				// The second pass appends the measured-values section and repeats the lookups,
				// because the first pass kept no per-pair state. Here units come from the measured
				// variable, and lines use NameWORoot.
				if(npr > 0)
				{
					s = "//\r\n//  MEASURED VALUES \r\n//";
					lstip.Add(s);
					// For each RTO Variable:
					//   Get Type, Values and Units, get corresponding pair, get type and values and units
					foreach(string key in AppContentBase.m_lstVID)
					{
						v = AppContentBase.m_dicVIDVar[key];
						if(xModel.ModelID == v.ModelID && v.ParameterPair > 0)
						{
							v1 = AppContentBase.m_dicVIDVar[v.ParameterPair.ToString()];
							try
							{
								if(xModel.IsAPlusModel)
									pvar = pvars.get_Variable(v.NameWORoot);
							}
							catch(Exception)
							{
								ostat = -3;
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
									string.Format(AOLLocalization.Properties.Resources.ERRORGettingASCVariableObjectFor, v.NameWORoot), true);
								goto RoutineExit;
							}
							try
							{
								if(xModel.IsAPlusModel)
									pvar2 = pvars.get_Variable(v1.NameWORoot);
							}
							catch(Exception)
							{
								ostat = -4;
								MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
									string.Format(AOLLocalization.Properties.Resources.ERRORGettingASCVariableObjectFor, v1.NameWORoot), true);
								goto RoutineExit;
							}

							if(xModel.IsAPlusModel)
								pairSpec = (short)pvar2.Spec;
							else
							{
								if(xModel.ModelType == AOLModelType.HXM || xModel.ModelType == AOLModelType.GENERICBLACKBOX)
								{
									errormessage = CxsUtils.GetHEOVarSpecType(xModel, v1, ref pairSpec);
									if(errormessage != "")
										goto RoutineExit;
								}
								else
									pairSpec = 1;
							}

							if(xModel.IsAPlusModel)
								varUnits = pvar.UOM;
							else
								varUnits = v.UnitsInModel;

							if(xModel.IsAPlusModel)
								varValue = pvar.Value;
							else
							{
								if(xModel.ModelType == AOLModelType.HXM || xModel.ModelType == AOLModelType.GENERICBLACKBOX)
								{
									errormessage = CxsUtils.GetVariableValue(xModel, v, ref varValue);
									if(errormessage != "")
										goto RoutineExit;
								}
								else
								{
									errormessage = GetValueForAMVariable(xModel, v, out varValue);
									if(errormessage != "")
										goto RoutineExit;
								}
							}

							// Whether a measured line is active or commented out follows the
							// pair's spec, not the measured variable's own.
							if(pairSpec == 0)
							{
								s = "   " + v.NameWORoot + " = " + varValue.ToString() + " {" + varUnits + "}";
								lstip.Add(s);
							}
							else
							{
								s = "// " + v.NameWORoot + " = " + varValue.ToString() + " {" + varUnits + "} // Not updated";
								lstip.Add(s);
							}
						} // if(xModel.ModelID == v.ModelID && v.ParameterPair > 0)
					} // Next Key
				} // if(npr > 0)
			}
			catch(Exception ex)
			{
				errormessage = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}

		// Files are written whenever at least one pair was found, including after an early exit on
		// error.
		RoutineExit:
			// Output the report file
			if(npr > 0)
			{
				// Delete existing PPARM.RPT and INPPRM.RPT files , if they exist..
				pparmFile = Path.Combine(AppContentBase.ProjectTopDir, "PPARM.RPT");
				// A failed delete is ignored, and PutFileContent is still called for the file.
				if(File.Exists(pparmFile))
				{
					try
					{
						File.Delete(pparmFile);
					}
					catch
					{ }
				}
				if(lstpp.Count > 0)
				{
					// Lines are joined with CRLF. PutFileContent returns an empty string on
					// success.
					string writeError = FileFolderUtils.PutFileContent(pparmFile, string.Join("\r\n", lstpp));
					if(writeError != "")
					{
						// Write errors are only logged, so a failed report write alone
						// never makes the method throw.
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, writeError, true);
					}
				}

				rptFile = Path.Combine(AppContentBase.ProjectTopDir, "INPPRM.RPT");
				if(File.Exists(pparmFile))
				{
					try
					{
						File.Delete(rptFile);
					}
					catch
					{ }
				}
				if(lstip.Count > 0)
				{
					string writeError = FileFolderUtils.PutFileContent(rptFile, string.Join("\r\n", lstip));
					if(writeError != "")
					{
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, writeError, true);
					}
				}
			} // if(npr > 0)

			// errormessage is set by the outer catch or by a failed helper call. The -3 and -4
			// lookup paths leave it empty and report only through ostat.
			if(errormessage.Length > 0)
			{
				errormessage = errormessage + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(errormessage);
			}
		}
	}
}
