/*
 * Runs the optimize-case generic validity check and collects the tag-ID sets that each model reads
 * and writes. OptGVc writes a report header and calls OptGVcCk, then appends either loop counts or
 * an error line. OptGVcCk reads each of the model's variables and logs limit violations. For
 * variables that are off control or off optimization, it rewrites step bounds or opens bounds,
 * then sets the model's FulReq, which OutputFullCaseResultAtEndOfCase2 later reads.
 * CollectModelOutputTagIDs and CollectFormulaOutputTIDs_EO fill per-model hash sets of tag IDs and
 * extend them through formula tags that read collected tags. Every method turns a caught exception
 * into text with the routine name appended, and either returns it or rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.VisualBasic;
using ASCClassLib380;
using AOLUtils;
using AOLLocalization.Properties;
using System.IO;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Checks each of xModel's variables in the engine-wide VID list. nLP counts ramped
        /// variables handled here. nLPCtl and nLPOffCtl split them by control status, and nLPOpt
        /// and nLPOffOpt split them by optimization status. nLPOptYes counts those on both, and
        /// nLPOPTNo counts the rest, so nLPOptYes + nLPOPTNo = nLP. ostat is 0 on success, a
        /// negative code from the first failing step, or 7 after a critical limit violation with no
        /// failure. A failed journal comment or an unexpected exception is thrown instead of being
        /// returned in ostat.
        /// </summary>
        public static void OptGVcCk(
			IEngModel xModel,
			short iCase,
			out int nLP,
			out int nLPCtl,
			out int nLPOpt,
			out int nLPOffCtl,
			out int nLPOffOpt,
			out int nLPOPTNo,
			out int nLPOptYes,
			out int ostat)
		{
			double tag = 0;
			double upper = 0, lower = 0, step = 0;
			string text = "";
			string reason = "";
			string logstr = "";
			string actstr = "";
			string ctrlstr = "";
			bool low_value = false;
			bool optOn = false;
			bool ctrlOn = false;
			bool aborted = false;
			AOLVar BVar_ = null;
			ASCVariableCollection colVariable = null;
			ASCVariable ASCVar_ = null;
			// The outputs are zeroed up front, so a return after an aborted loop reports only what
			// was counted before the abort.
			ostat = 0;
			nLP = 0;
			nLPCtl = 0;
			nLPOpt = 0;
			nLPOffCtl = 0;
			nLPOffOpt = 0;
			nLPOPTNo = 0;
			nLPOptYes = 0;
			try
			{
                // Per-variable detail always goes to optgvc.log in the model folder, even when
                // OptGVc writes its header to the engine log.
                string logFile = Path.Combine(xModel.OnDirModelFolder, "optgvc.log");
				// JournalComment returns "" on success. Any other text ends the nesting, skips the
				// whole check and is thrown after the try block with the routine name appended.
				text = EngineDLLAppContent.JournalComment(xModel, "{{APO-PV");
				if (text == "")
				{
					text = EngineDLLAppContent.JournalComment(xModel, "--");
					if (text == "")
					{
						text = EngineDLLAppContent.JournalComment(xModel, "-- Aspen OnLine Starting Opt Generic validity check --");
						if (text == "")
						{
							text = EngineDLLAppContent.JournalComment(xModel, "--");
							if (text == "")
							{
								// Stays true only if no variable reaches the off-control or
								// off-optimization handling. It later decides whether FulReq is
								// cleared to 0.
								bool gvcNoErrOrWarrMsgs = true;
								MessageUtils.LogMessageToEngineLog(m_fnEngine, "OptGVcCk: gNonRampVarBoundsGVC=" + xModel.NonRampVarBoundsGVC.ToString(), true);
								if (xModel.NonRampVarBoundsGVC)
								{
									logstr = "GVC bound processing for non-ramped variables is ENABLED";
									text = EngineDLLAppContent.JournalComment(xModel, "-- " + logstr);
									if (text == "")
									{
										MessageUtils.LogMessage(logFile, "\r\n" + Resources.GVCBoundProcessingForNonRampedVariablesIsENABLED + "\r\n");
									}
								}
								else
								{
									logstr = "GVC bound processing for non-ramped variables is DISABLED";
									text = EngineDLLAppContent.JournalComment(xModel, "-- " + logstr);
									if (text == "")
									{
										MessageUtils.LogMessage(logFile, "\r\n" + Resources.GVCBoundProcessingForNonRampedVariablesIsDISABLED + "\r\n");
									}
								}
								if (text == "")
								{
									text = EngineDLLAppContent.JournalComment(xModel, "--");
									if (text == "")
									{
										// For IsAPlusModel models, the flowsheet variable
										// collection is fetched once, and each variable's value
										// and bounds are read from it. Other model types go
										// through per-variable helper calls.
										if (xModel.IsAPlusModel)
										{
											colVariable = ((IASCBlock)((IASCSimulation2)xModel.SimEng).Flowsheet).Variables;
										}
										// Set when CtrlStatus reports an error for any variable.
										// The loop keeps going; afterwards ostat becomes -4 and
										// FulReq is left unchanged.
										bool ascError = false;
										// Variables of other models are skipped. tag, upper, lower
										// and step are reassigned for each variable on every
										// branch before they are used.
										foreach (string current in ClientAppContent.m_lstVID)
										{
											AOLVar AVar_ = (AOLVar)ClientAppContent.m_dicVIDVar[current];
											if (xModel.ModelID == AVar_.ModelID)
											{
												if (xModel.IsAPlusModel)
												{
													// A failed lookup sets ostat to -51 and stops the
													// loop. text is still empty here, so the method
													// returns the code rather than throwing.
													try
													{
														ASCVar_ = ((IASCVariableCollection)colVariable).get_Variable(AVar_.NameWORoot);
													}
													catch (Exception)
													{
														ostat = -51;
														MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORGettingASCVariableObjectFor, AVar_.NameWORoot), true);
														aborted = true;
														break;
													}
												}
												// Value, upper, lower and step each go through the
												// same three-way split: the ASC variable's
												// properties, CxsUtils for the two EO model types,
												// or the Get...ForAMVariable helpers otherwise. A
												// non-empty message from a helper aborts the loop
												// and is thrown later.
												if (xModel.IsAPlusModel)
												{
													tag = (double)((IASCVariable)ASCVar_).Value;
												}
												else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
												{
													// For the EO model types, a variable whose type is
													// not ByVidType_HEVariable is skipped entirely. It
													// gets no limit check, no counting and no bound
													// change.
													if (AVar_.VariableType != VariableTypeEnum.ByVidType_HEVariable)
													{
														continue;
													}
													text = CxsUtils.GetVariableValue(xModel, AVar_, ref tag);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												else
												{
													text = GetValueForAMVariable(xModel, AVar_, out tag);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												if (xModel.IsAPlusModel)
												{
													upper = (double)((IASCVariable)ASCVar_).UpperBound;
												}
												else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
												{
													text = CxsUtils.GetHEOVarUpperBound(xModel, AVar_, ref upper);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												else
												{
													text = GetUpperForAMVariable(xModel, AVar_, out upper);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												if (xModel.IsAPlusModel)
												{
													lower = (double)((IASCVariable)ASCVar_).LowerBound;
												}
												else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
												{
													text = CxsUtils.GetHEOVarLowerBound(xModel, AVar_, ref lower);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												else
												{
													text = GetLowerForAMVariable(xModel, AVar_, out lower);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												if (xModel.IsAPlusModel)
												{
													step = (double)((IASCVariable)ASCVar_).Step;
												}
												else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
												{
													text = CxsUtils.GetHEOVarStepBound(xModel, AVar_, ref step);
													if (text != "")
													{
														aborted = true;
														break;
													}
												}
												else
												{
													// No step bound is read for these model types. With
													// step = 1E+35, the mode-1 test ZeroStepBound <=
													// step passes for any ZeroStepBound up to 1E+35. The
													// mode-2 step write is excluded by its model-type
													// test.
													step = 1E+35;
												}
												// Violations are only logged; the loop continues.
												// Example: tag 105 with an upper limit of 100 is
												// logged. If the variable is Critical, low_value is
												// set, which turns ostat into 7 at the end unless a
												// failure code was set.
												if (tag > AVar_.OCaseVldULimit || tag < AVar_.OCaseVldLLimit)
												{
													if (AVar_.Critical)
													{
														low_value = true;
														logstr = string.Format(Resources.ValueViolatesLimitsOnCriticalVariable, tag.ToString(StringUtils.DigitalFormat)) + "\r\n" + AVar_.NameWORoot;
														MessageUtils.LogMessageToEngineLog(m_fnEngine, logstr);
														logstr = Resources.Critical;
													}
													else
													{
														logstr = Resources.NonCritical;
													}
													logstr = string.Format(Resources.LimitViolationDetectedOnVariable, logstr, AVar_.NameWORoot) + "\r\n" + Resources.Value + " = " + tag.ToString(StringUtils.DigitalFormat) + " Up lim = " + AVar_.OCaseVldULimit.ToString(StringUtils.DigitalFormat) + "  Lo lim = " + AVar_.OCaseVldLLimit.ToString(StringUtils.DigitalFormat);
													MessageUtils.LogMessage(logFile, logstr);
												}
												// Case 3 skips the ramp and bound handling. The
												// counters stay zero and FulReq ends as 1.
												if (iCase != 3)
												{
													bool isRamped;
													// A variable counts as ramped when RmpCol yields a
													// RampVar for its VarID string. Any exception from
													// the lookup or the cast marks it as non-ramped.
													try
													{
														_ = (RampVar)xModel.RmpCol[AVar_.VarID.ToString()];
														isRamped = true;
													}
													catch (Exception)
													{
														isRamped = false;
													}
													// Non-ramped variables are handled only when
													// NonRampVarBoundsGVC is on. Their bounds can be
													// rewritten, but they never enter the loop counters.
													if (isRamped || xModel.NonRampVarBoundsGVC)
													{
														int ctrlStatusErr;

														// CtrlStatus fills optOn and ctrlOn for this
														// variable. Its error only sets ascError and does
														// not stop processing.
														EngineDLLAppContent.CtrlStatus(AVar_, ref optOn, ref ctrlOn, isRamped, out ctrlStatusErr);
														if (ctrlStatusErr != 0)
														{
															ascError = true;
														}
														if (isRamped)
														{
															nLP++;
															if (ctrlOn)
															{
																nLPCtl++;
															}
															else
															{
																nLPOffCtl++;
															}
															if (optOn)
															{
																nLPOpt++;
															}
															else
															{
																nLPOffOpt++;
															}
															if ((optOn && ctrlOn))
															{
																nLPOptYes++;
															}
															else
															{
																nLPOPTNo++;
															}
														}
														if (optOn)
														{
															actstr = "ON";
														}
														else
														{
															actstr = "OFF";
														}
														if (ctrlOn)
														{
															ctrlstr = "ON";
														}
														else
														{
															ctrlstr = "OFF";
														}
														// A variable that is on both control and
														// optimization needs no action. Otherwise, reason
														// labels the bound writes below.
														if (!optOn || !ctrlOn)
														{
															if (isRamped)
															{
																if ((!optOn && !ctrlOn))
																{
																	reason = " *RTO Setpoint Off Optimize and Control*";
																}
																else if (!ctrlOn)
																{
																	reason = " *RTO Setpoint Off Control*";
																}
																else
																{
																	reason = " *RTO Setpoint Off Optimize*";
																}
															}
															else if (!ctrlOn)
															{
																reason = " *Non-ramped Variable Off Control*";
															}
															// Forcing optOn off when control is off means
															// ActionForOffOptOffCtrl covers every off-control
															// case, and ActionForOffOptOnCtrl covers only the
															// on-control, off-optimization case. actstr was
															// already built from the status CtrlStatus returned,
															// so the log still shows that status.
															if (!ctrlOn)
															{
																optOn = false;
															}
															gvcNoErrOrWarrMsgs = false;
															short act;

															if ((!ctrlOn && !optOn))
															{
																act = AVar_.ActionForOffOptOffCtrl;
															}
															else
															{
																act = AVar_.ActionForOffOptOnCtrl;
															}
															// Action codes map to a mode and a target. 4 does
															// nothing (mode 0). 2 opens bounds on this variable.
															// 3 opens bounds on its ManipulatedPair. 1 writes
															// the zero step bound on the ManipulatedPair. Any
															// other code writes the zero step bound on this
															// variable. Actions 3 and 1 fall back to mode 0 when
															// ManipulatedPair is not positive.
															int tagx = 0;
															short operationMode;
															if (act == 4)
															{
																operationMode = 0;
															}
															else if (act == 2)
															{
																operationMode = 2;
																tagx = AVar_.VarID;
															}
															else if (act == 3)
															{
																if (AVar_.ManipulatedPair > 0)
																{
																	operationMode = 2;
																	tagx = AVar_.ManipulatedPair;
																}
																else
																{
																	operationMode = 0;
																}
															}
															else if (act == 1)
															{
																if (AVar_.ManipulatedPair > 0)
																{
																	operationMode = 1;
																	tagx = AVar_.ManipulatedPair;
																}
																else
																{
																	operationMode = 0;
																}
															}
															else
															{
																operationMode = 1;
																tagx = AVar_.VarID;
															}
															// Every path that picks mode 1 or 2 also sets tagx,
															// so BVar_ is looked up here before those modes use
															// it.
															if (tagx > 0)
															{
																BVar_ = (AOLVar)ClientAppContent.m_dicVIDVar[tagx.ToString()];
																if (xModel.IsAPlusModel)
																{
																	_ = ((IASCVariable)((IASCVariableCollection)colVariable).get_Variable(BVar_.NameWORoot)).Name;
																}
															}
															// The step compared here is the one read for AVar_,
															// even when BVar_ is its manipulated pair. Example:
															// with step 5 and ZeroStepBound 0, the bound is
															// written and logged.
															if (operationMode == 1)
															{
																if (xModel.ZeroStepBound <= step)
																{
																	text = WriteStepBound(xModel, BVar_, (double)xModel.ZeroStepBound, reason);
																	if (text != "")
																	{
																		// A failed write sets ostat (-103 here, -104 to -106
																		// below). It then clears text so nothing is thrown,
																		// and stops the whole variable loop.
																		ostat = -103;
																		MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableStepBound, BVar_.Name) + "\r\n" + text, true);
																		text = "";
																		aborted = true;
																		break;
																	}
																	logstr = "\r\n" + string.Format(Resources.StepBoundForSetTo00, BVar_.Name) + "\r\n  " + string.Format(Resources.OptimizationStatus, actstr) + " " + string.Format(Resources.ControlStatusArg, ctrlstr);
																	MessageUtils.LogMessage(logFile, logstr);
																}
															}
															else if (operationMode == 2)
															{
																// Each bound is written only if the current one is
																// not already beyond the open value. Example: upper
																// 500 and lower 0 are both replaced by 1E+20 and
																// -1E+20, while an upper of 1E+30 is left alone.
																// flag produces a single "opened" log line if
																// anything was written.
																bool flag = false;
																if (1E+20 >= upper)
																{
																	flag = true;
																	text = WriteUpperBound(xModel, BVar_, 1E+20, reason);
																	if (text != "")
																	{
																		ostat = -104;
																		MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableUpperBound, BVar_.Name) + "\r\n" + text, true);
																		text = "";
																		aborted = true;
																		break;
																	}
																}
																if (-1E+20 <= lower)
																{
																	flag = true;
																	text = WriteLowerBound(xModel, BVar_, -1E+20, reason);
																	if (text != "")
																	{
																		ostat = -105;
																		MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableLowerBound, BVar_.Name) + "\r\n" + text, true);
																		text = "";
																		aborted = true;
																		break;
																	}
																}
																// The step bound is opened only for IsAPlusModel and
																// EO models, whose step was actually read above.
																if ((xModel.IsAPlusModel || xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet) && 1E+20 >= step)
																{
																	flag = true;
																	text = WriteStepBound(xModel, BVar_, 1E+20, reason);
																	if (text != "")
																	{
																		ostat = -106;
																		MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ErrorSettingVariableStepBound, BVar_.Name) + "\r\n" + text, true);
																		text = "";
																		aborted = true;
																		break;
																	}
																}
																if (flag)
																{
																	logstr = "\r\n" + string.Format(Resources.BoundsForOpened, BVar_.Name) + " \r\n " + string.Format(Resources.OptimizationStatus, actstr) + " " + string.Format(Resources.ControlStatusArg, ctrlstr);
																	MessageUtils.LogMessage(logFile, logstr);
																}
															}
														}
													}
												}
											}
										}
										// After an abort, ostat and text stay as the failing step
										// set them. An ascError gives -4. Otherwise FulReq becomes
										// 1 and is cleared to 0 only when the case is not 3 and no
										// variable needed action.
										if (!aborted)
										{
											if (ascError)
											{
												ostat = -4;
												MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORGettingControlOptStatus, true);
											}
											else
											{
												ASCVar_ = null;
												colVariable = null;
												xModel.FulReq = 1;
												if (iCase != 3)
												{
													if (gvcNoErrOrWarrMsgs)
													{
														xModel.FulReq = 0;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				text = ex.Message + "\r\n" + ex.StackTrace;
			}
			// Text here comes from a journal or helper failure, or a caught exception. It is
			// thrown with the routine name, so the closing journal comments are skipped.
			if (text.Length > 0)
			{
				text = text + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(text);
			}
			// When a critical limit violation occurs and no step failed, ostat is set to 7.
			if (low_value && ostat == 0)
			{
				ostat = 7;
			}
			// The closing journal block runs whenever nothing was thrown, including after aborts
			// reported only through ostat.
			text = EngineDLLAppContent.JournalComment(xModel, "--");
			if (text == "")
			{
				text = EngineDLLAppContent.JournalComment(xModel, "-- Aspen OnLine Complete Opt Generic validity check --");
				if (text == "")
				{
					text = EngineDLLAppContent.JournalComment(xModel, "--");
					if (text == "")
					{
						text = EngineDLLAppContent.JournalComment(xModel, "}}APO-PV");
					}
				}
			}
			if (text.Length > 0)
			{
				text = text + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(text);
			}
		}

		/// <summary>
		/// Writes the report header, runs OptGVcCk and writes the loop summary. The outputs come
		/// from OptGVcCk, or stay zero when it is not called.
		/// </summary>
		public static void OptGVc(
			IEngModel xModel,
			short iCase,
			short iPhase,
			out int nLP,
			out int nLPCtl,
			out int nLPOpt,
			out int nLPOffCtl,
			out int nLPOffOpt,
			out int nLPOPTNo,
			out int nLPOptYes,
			out int ostat)
		{
			string text = "";
			ostat = 0;
			nLP = 0;
			nLPCtl = 0;
			nLPOpt = 0;
			nLPOffCtl = 0;
			nLPOffOpt = 0;
			nLPOPTNo = 0;
			nLPOptYes = 0;
			try
			{
                string filename;
                string report;
				// When m_AOLRunType is 2, the header and summary go to the engine log file instead
				// of optgvc.log.
				if (m_AOLRunType == 2)
				{
					filename = AppContentBase.m_fnEngine;
				}
				else
				{
                    filename = Path.Combine(xModel.OnDirModelFolder, "optgvc.log");
                }
				// Case 2 is labelled as a normal check; any other case is labelled as a full
				// check.
				report = "\r\n\r\n" + AOLTime.AOLTimeStamp();
				if (iCase == 2)
				{
					report += Resources.Normal + " ";
				}
				else
				{
					report += Resources.Full + "   ";
				}
                report = report + " " + Resources.OptimizeCaseInputVariableValidityCheckReport +
					"\r\n----------- -------- ----------------------------------------------------\r\n"; 
				MessageUtils.LogMessage(filename, report);
                // The check runs only when m_APlusInternalVersion equals
                // VersionHelper.InternalVersion. Otherwise ostat stays 0 and a summary of zero
                // counts is written.
                if (m_APlusInternalVersion == VersionHelper.InternalVersion)
				{
					EngineDLLAppContent.OptGVcCk(xModel, iCase, out nLP, out nLPCtl, out nLPOpt, out nLPOffCtl, out nLPOffOpt, out nLPOPTNo, out nLPOptYes, out ostat);
				}
				if (ostat != 0)
				{
					// Any nonzero code collapses to ±2 by its sign, using integer division. For
					// -51: Math.Abs(-51) / -51 = -1, giving -2. A code of 7 gives 2.
					ostat = 2 * (Math.Abs(ostat) / ostat);
					MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Resources.ERRORPerformingGenericValidityCheck, true);
				}
				else
				{
					// Written only when ostat is 0, using the counters returned by OptGVcCk.
					report = "\r\n\r\n     " + string.Format(Resources.TotalLoops, nLP) + "\r\n     " + string.Format(Resources.LoopsOnControl, nLPCtl) + "\r\n     " + string.Format(Resources.LoopsOffControl, nLPOffCtl) + "\r\n     " + string.Format(Resources.LoopsOnOptimization, nLPOpt) + "\r\n     " + string.Format(Resources.LoopsOffOptimization, nLPOffOpt) + "\r\n     " + string.Format(Resources.LoopsBeingOptimized, nLPOptYes) + "\r\n     " + string.Format(Resources.LoopsNotBeingOptimized, nLPOPTNo) + "\r\n\r\n";
					MessageUtils.LogMessage(filename, report);
				}
            }
			catch (Exception ex)
			{
				text = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (text.Length > 0)
			{
				text = text + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(text);
			}
		}

    #region "** Web Server ************************************************"**
		/// <summary>
		/// Fills each model's pre-run indicator, post-run indicator, result and lookahead result
		/// tag-ID sets. Tag ID 0 means no tag and is never added. Returns "" on success, or error
		/// text with the routine name. A failure breaks out of the model loop, so later models are
		/// not processed.
		/// </summary>
		public static string CollectModelOutputTagIDs(Collection xModelCol, Dictionary<string,AOLVar> xDicVIDVar, Dictionary<string, FormulaTag> xDicFormulaTag)
		{
			int tag;
			string text = "";
			try
            {
                foreach (APModel xModel_ in xModelCol)
                {
                    // isRTO decides where the last-success tags go and whether per-variable result
                    // tags are collected at all.
                    bool isRTO = xModel_.RunsInRTOMode();
                    if (m_UseProjectWideSchedule)
                    {
                        tag = xModel_.TagToResetAfterSuccRunTID;
                        if (tag != 0 && !xModel_.m_hsPreRunIndicatorTID.Contains(tag))
                        {
                            xModel_.m_hsPreRunIndicatorTID.Add(tag);
                        }
                    }
                    // The watchdog tag is a post-run indicator for every model, whatever the
                    // schedule setting.
                    tag = xModel_.WatchDog;
                    if (tag != 0 && !xModel_.m_hsPostRunIndicatorTID.Contains(tag))
                    {
                        xModel_.m_hsPostRunIndicatorTID.Add(tag);
                    }
                    if (m_UseProjectWideSchedule)
                    {
                        tag = xModel_.NumConsecutiveSuccRunsTID;
                        if (tag != 0 && !xModel_.HsPostRunIndicatorTID.Contains(tag))
                        {
                            xModel_.m_hsPostRunIndicatorTID.Add(tag);
                        }
                        tag = xModel_.ModelRunStatusTID;
                        if (tag != 0 && !xModel_.HsPostRunIndicatorTID.Contains(tag))
                        {
                            xModel_.HsPostRunIndicatorTID.Add(tag);
                        }
                    }

                    // For RTO-mode models, the last-success date, time and reset tags are post-run
                    // indicators, so the reset tag can also be a pre-run indicator. Other models
                    // get these tags in a result set through AddTIDToResultHsTID.
                    if (m_UseProjectWideSchedule)
                    {
                        if (isRTO)
                        {
                            tag = xModel_.DateOfLastSuccessfulRunTID;
                            if (tag != 0 && !xModel_.HsPostRunIndicatorTID.Contains(tag))
                            {
                                xModel_.HsPostRunIndicatorTID.Add(tag);
                            }
                            tag = xModel_.TimeOfLastSuccessfulRunTID;
                            if (tag != 0 && !xModel_.HsPostRunIndicatorTID.Contains(tag))
                            {
                                xModel_.HsPostRunIndicatorTID.Add(tag);
                            }
                            tag = xModel_.TagToResetAfterSuccRunTID;
                            if (tag != 0 && !xModel_.HsPostRunIndicatorTID.Contains(tag))
                            {
                                xModel_.HsPostRunIndicatorTID.Add(tag);
                            }
                        }
                        else
                        {
                            tag = xModel_.DateOfLastSuccessfulRunTID;
                            text = AddTIDToResultHsTID(xModel_, tag);
                            if (text != "")
                            {
                                // break leaves the loop over models, so the error text is returned
                                // without processing later models.
                                break;
                            }
                            tag = xModel_.TimeOfLastSuccessfulRunTID;
                            text = AddTIDToResultHsTID(xModel_, tag);
                            if (text != "")
                            {
                                break;
                            }
                            tag = xModel_.TagToResetAfterSuccRunTID;
                            text = AddTIDToResultHsTID(xModel_, tag);
                            if (text != "")
                            {
                                break;
                            }
                        }
                    }
                    // Only non-RTO models collect per-variable result tags.
                    // CollectFormulaOutputTIDs_EO gathers tags only for RTO-mode models.
                    if (!isRTO)
                    {
                        foreach (AOLVar AVar_ in xDicVIDVar.Values)
                        {
                            if (AVar_.ModelID == xModel_.ModelID)
                            {
                                // TargetTag always goes to the result set, even for dynamic cases.
                                // LookAheadResult is added to the lookahead set only for dynamic
                                // cases.
                                tag = AVar_.TargetTag;
                                if (tag != 0 && !xModel_.m_hsResultTID.Contains(tag))
                                {
                                    xModel_.m_hsResultTID.Add(tag);
                                }
                                // RTOResultsValue is collected only for AU models.
                                if (xModel_.ModelType == (short)ModelTypeEnum.AUModel)
                                {
                                    tag = AVar_.RTOResultsValue;
                                    if (tag != 0 && !xModel_.m_hsResultTID.Contains(tag))
                                    {
                                        xModel_.m_hsResultTID.Add(tag);
                                    }
                                }
                                if (xModel_.IsDynamicCase)
                                {
                                    tag = AVar_.LookAheadResult;
                                    if (tag != 0 && !xModel_.m_hsLookaheadResultTID.Contains(tag))
                                    {
                                        xModel_.m_hsLookaheadResultTID.Add(tag);
                                    }
                                }
                            }
                        }

                        // Adds every formula tag that depends, directly or through other formulas,
                        // on a tag already in each set.
                        text = AddDependentFormulaTIDs(xModel_.m_hsResultTID, xDicFormulaTag);
                        if (text != "")
                        {
                            break;
                        }
                        text = AddDependentFormulaTIDs(xModel_.m_hsLookaheadResultTID, xDicFormulaTag);
                        if (text != "")
                        {
                            break;
                        }
                        // The engine-wide manual output tags and local-independent formula tags
                        // are added after the formula expansion, so that expansion does not pull
                        // in formulas that read only these tags. Dynamic cases put them in the
                        // lookahead set; others put them in the result set.
                        if (xModel_.IsDynamicCase)
                        {
                            foreach (int outputManualTagINEng in AppContentBase.m_hsOutputManualTagInEng)
                            {
                                if (!xModel_.m_hsLookaheadResultTID.Contains(outputManualTagINEng))
                                {
                                    xModel_.m_hsLookaheadResultTID.Add(outputManualTagINEng);
                                }
                            }
                            foreach (int ftag_ in AppContentBase.m_hsOutputFTagIndependentOfLocalTagsInEng)
                            {
                                if (!xModel_.m_hsLookaheadResultTID.Contains(ftag_))
                                {
                                    xModel_.m_hsLookaheadResultTID.Add(ftag_);
                                }
                            }
                        }
                        else
                        {
                            foreach (int outputManualTagINEng in AppContentBase.m_hsOutputManualTagInEng)
                            {
                                if (!xModel_.m_hsResultTID.Contains(outputManualTagINEng))
                                {
                                    xModel_.m_hsResultTID.Add(outputManualTagINEng);
                                }
                            }
                            foreach (int ftag_ in AppContentBase.m_hsOutputFTagIndependentOfLocalTagsInEng)
                            {
                                if (!xModel_.m_hsResultTID.Contains(ftag_))
                                {
                                    xModel_.m_hsResultTID.Add(ftag_);
                                }
                            }
                        }
                    }
                }

            }
			catch (Exception ex)
			{
				text = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (text != "")
			{
				text = text + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return text;
		}

        /// <summary>
        /// Adds a nonzero iTID to the lookahead result set for dynamic cases, otherwise to the
        /// result set. 0 and duplicates are ignored. Returns "" on success or error text with the
        /// routine name.
        /// </summary>
        private static string AddTIDToResultHsTID(IEngModel xModel, int iTID)
		{
			string result;
			try
			{
				if (iTID != 0)
				{
					if (xModel.IsDynamicCase)
					{
						if (!xModel.HsLookaheadResultTID.Contains(iTID))
						{
							xModel.HsLookaheadResultTID.Add(iTID);
						}
					}
					else
					{
						if (!xModel.HsResultTID.Contains(iTID))
						{
							xModel.HsResultTID.Add(iTID);
						}
					}
				}
				result = "";
			}
			catch (Exception ex)
			{
				result = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (result != "")
			{
				result = result + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return result;
		}

		/// <summary>
		/// Grows xHsTID until no formula tag reading a collected TID is missing. Example: for {10},
		/// where formula 20 reads 10 and formula 30 reads 20, pass one adds 20, pass two adds 30,
		/// and pass three adds nothing and stops. Each recursion follows a pass that added a new
		/// TID from the finite dictionary, so it ends.
		/// </summary>
		private static string AddDependentFormulaTIDs(HashSet<int> xHsTID, Dictionary<string,FormulaTag> xDicFormulaTag)
		{
			string rv_message = "";
			try
			{
				bool thisToDo = false;
				string tagString;
				// The set is enumerated through a snapshot because adding to a HashSet while
				// enumerating it throws InvalidOperationException.
				HashSet<int> hsTIDCopy = new HashSet<int>();
				foreach (int tIDInner in xHsTID)
				{
					if ((!hsTIDCopy.Contains(tIDInner)))
					{
						hsTIDCopy.Add(tIDInner);
					}
				}
				foreach (int tIDOuter in hsTIDCopy)
				{
					// Right-hand-side lists hold tag IDs as strings, so the integer ID is compared
					// in its ToString form.
					tagString = tIDOuter.ToString();
					foreach (FormulaTag aFormulaTag in xDicFormulaTag.Values)
					{
                        if (aFormulaTag.m_lstTIDOnRHS.Contains(tagString) && (!xHsTID.Contains(aFormulaTag.TID)))
                        {
                            xHsTID.Add(aFormulaTag.TID);
                            thisToDo = true;
                        }
                    }
				}
				if (thisToDo)
				{
					rv_message = AddDependentFormulaTIDs(xHsTID, xDicFormulaTag);
				}
			}
			catch (Exception ex)
			{
				rv_message = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (rv_message != "")
			{
				rv_message = rv_message + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return rv_message;
		}

        /// <summary>
        /// Adds to hsOutputFTagIndependentOfLocalTagsInEng the TID of each formula tag marked
        /// OutPutToIMD that DoIDependOnALocalTag reports as not depending on any tag in hsLocalTID.
        /// </summary>
        public static string CollectFTagIndependentOfLocalTags(Dictionary<string,TagInEng> dicTIDTagInEng, HashSet<string> hsLocalTID, Dictionary<string, FormulaTag> dicTIDFormulaTag, HashSet<int> hsOutputFTagIndependentOfLocalTagsInEng)
		{
			string rv_message = "";
			try
			{

                bool dependsOnLocalTag = false;
                foreach (FormulaTag AFormulaTag in dicTIDFormulaTag.Values)
                {
                    dependsOnLocalTag = false;
                    int tid = AFormulaTag.TID;
                    // Every formula TID must be a key in dicTIDTagInEng. A missing key throws
                    // KeyNotFoundException, which is caught and returned as text.
                    bool toIMD = dicTIDTagInEng[tid.ToString()].OutPutToIMD;
                    if (toIMD)
                    {
                        rv_message = AFormulaTag.DoIDependOnALocalTag(dicTIDFormulaTag, hsLocalTID, out dependsOnLocalTag);
                        if (rv_message != "")
                        {
                            // The first error from the dependency check stops the loop and is
                            // returned with the routine name.
                            break;
                        }
                        if (!dependsOnLocalTag)
                        {
                            if (!hsOutputFTagIndependentOfLocalTagsInEng.Contains(tid))
                            {
                                hsOutputFTagIndependentOfLocalTagsInEng.Add(tid);
                            }

                        }
                    }
                }
            }
			catch (Exception ex)
			{
				rv_message = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (rv_message != "")
			{
				rv_message = rv_message + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return rv_message;
		}

		/// <summary>
		/// Adds iTID once. Unlike the helpers that return text, a failure here, such as a null set,
		/// is rethrown with the routine name.
		/// </summary>
		public static void AddTIDToHashSet(HashSet<int> xHsTID, int iTID)
		{
			string rv_message = "";
			try
			{
				if ((!xHsTID.Contains(iTID)))
				{
					xHsTID.Add(iTID);
				}
			}
			catch (Exception ex)
			{
				rv_message = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (rv_message != "")
			{
				rv_message = rv_message + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(rv_message);
			}
		}

		/// <summary>
		/// Returns true when FullCase is 1 or 3 and FulReq is 0. OptGVcCk sets FulReq to 0 only
		/// when the case is not 3 and no variable needed action. Example: FullCase 3 with FulReq 1
		/// gives false.
		/// </summary>
		public static bool OutputFullCaseResultAtEndOfCase2(IEngModel xModel)
		{
			string rv_message = "";
			bool result = false;
			try
			{
				result = ((xModel.FullCase == 1 || xModel.FullCase == 3) && xModel.FulReq == 0);
			}
			catch (Exception ex)
			{
				rv_message = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (rv_message != "")
			{
				rv_message = rv_message + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				throw new Exception(rv_message);
			}
			return result;
		}
        #endregion "Web server changes code"

        /// <summary>
        /// For RTO-mode models, collects seven per-variable output tags into HsRampOutputTID,
        /// skipping IDs that are not positive. IdentifyDependentFormulaTIDs then fills
        /// HsRampFormulaOutputTID from them. The first error stops the model loop and is returned
        /// with the routine name.
        /// </summary>
        public static string CollectFormulaOutputTIDs_EO(Collection xModelCol, Dictionary<string, AOLVar> xDicVIDVar)
		{
			string text = "";
			int tag;
			IEngModel xModel = null;
			try
			{
				foreach (APModel thisAPMdl in xModelCol)
				{
					if (thisAPMdl.RunsInRTOMode())
					{
						// xModel refers to the same model as thisAPMdl and is used as IEngModel
						// for the formula call below.
						xModel = thisAPMdl;
						foreach (AOLVar AVar_ in xDicVIDVar.Values)
						{
                            if (AVar_.ModelID == thisAPMdl.ModelID)
                            {
                                tag = AVar_.SetPoint;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.DMCHigh;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.DMCLow;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.ImplFlag;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.ImplMove;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.ImplTarget;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                                tag = AVar_.DMCPUpdateFlag;
                                if (tag > 0 && !thisAPMdl.HsRampOutputTID.Contains(tag))
                                {
                                    thisAPMdl.HsRampOutputTID.Add(tag);
                                }
                            }
                        }
						text = EngineDLLAppContent.IdentifyDependentFormulaTIDs(xModel.HsRampOutputTID, xModel.HsRampFormulaOutputTID);
						if (text != "")
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				text = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (text != "")
			{
				text = text + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return text;
		}
	}
}
