/*
 * Checks the quality and override settings of each variable in the shared ID list whose ModelID
 * matches the given model. It writes override values and may pair variables to swap specs. It
 * reports clamped, alternate-source and bad inputs to a prmgvc.log file in the model folder. The
 * single method brackets its work with journal comments, then for each variable reads block
 * status, value, spec type and quality through the route that fits the model kind. It then
 * branches either on the variable's override settings or on its input quality. Counts come back
 * through out parameters and ostat carries a status code. Any error text still pending at the end
 * is thrown as an exception naming the routine.
 */
using System;
using System.Reflection;
using ASCClassLib380;
using AOLUtils;
using AOLLocalization.Properties;
#nullable disable
namespace AOLEngineDLL;

public partial class EngineDLLAppContent : ClientAppContent
{
	/// <summary>
	/// nOvr counts overrides written. nScan counts variables with a nonzero source tag that were
	/// judged by quality; of those, nClamp had quality 2, nAlt quality 6 or 7, and nBad any other
	/// nonzero quality. ostat is 0 on normal completion, 2 when an included critical variable was
	/// bad, or one of several negative codes on an abort.
	/// </summary>
	public static void PrmGVcCk(
	  IEngModel xModel,
	  short iSolMode,
	  out int nOvr,
	  out int nBad,
	  out int nClamp,
	  out int nScan,
	  out int nAlt,
	  out int ostat)
	{
		// All outputs are zeroed first so that an early abort still returns defined counts.
		ostat = 0;
		int pairResult = 0;
		nOvr = 0;
		nBad = 0;
		nClamp = 0;
		nScan = 0;
		nAlt = 0;
		// str holds pending error text for the whole method; anything non-empty at the end is
		// thrown, so paths that only set ostat clear it before leaving.
		string str = "";
		try
		{
			string log_path = System.IO.Path.Combine(xModel.OnDirModelFolder, "prmgvc.log");
			bool criticalBad = false;
			// Read once so that every spec swap and pairing step in this pass sees the same
			// setting; only the value 1 enables them.
			short disSpecChanges = m_DisSpecChanges;
			// Each journal call runs only while the previous one returned empty text; a non-empty
			// return stops the chain and is later thrown.
			str = EngineDLLAppContent.JournalComment(xModel, "{{APO-PD");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "--");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "-- Aspen OnLine Starting Param Generic validity check --");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "--");
			bool aborted = str != "";
			if (!aborted)
			{
				// A non-empty result stops the check with ostat -120. The text goes only to the
				// log and str is cleared, so no exception is raised and the closing journal
				// comments are still written.
				string RTInfoFromSsd = EngineDLLAppContent.GetRTInfoFromSSD(false);
				if (RTInfoFromSsd != "")
				{
					ostat = -120;
					str = RTInfoFromSsd + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
					MessageUtils.LogMessage(log_path, str, true);
					str = "";
					aborted = true;
				}
			}
			if (!aborted)
			{
				short statusForApeo = 0;
				short pairStatus = 0;
				double val = 0.0;
				short vtype = 0;
				short qual = 0;
				short pairQual = 0;
				short vType;
				// var is filled only for IsAPlusModel; it, xVar and pmVar are dereferenced only on
				// the IsAPlusModel paths.
				ASCVariableCollection var = null;
				ASCVariable xVar = null;
				ASCVariable pmVar = null;
				if (xModel.IsAPlusModel)
					var = ((IASCBlock) ((IASCSimulation2) xModel.SimEng).Flowsheet).Variables;
				// A break anywhere below leaves the whole loop, while a continue moves on to the
				// next ID.
				foreach (string vid in ClientAppContent.m_lstVID)
				{
					AOLVar x = ClientAppContent.m_dicVIDVar[vid];
					if (xModel.ModelID == x.ModelID)
					{
						AOLVar yVar;
						string contents;
						string page_note;
						bool isSpecVar;
						// Spec handling covers every variable of an IsAPlusModel, only
						// CX_StandardVar variables of the ASPENHYSYSEO and ASPENHYSYSEOFleet
						// types, and nothing for other model kinds.
						if (xModel.IsAPlusModel)
							isSpecVar = true;
						else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
							isSpecVar = x.VariableType == VariableTypeEnum.CX_StandardVar;
						else
							isSpecVar = false;
						if (xModel.IsAPlusModel)
						{
							try
							{
								// A failed lookup by NameWORoot aborts with ostat -51 and no
								// exception, because str is empty at this point.
								xVar = ((IASCVariableCollection) var).get_Variable(x.NameWORoot);
							}
							catch (Exception)
							{
								ostat = -51;
								MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.ERRORGettingASCVariableObjectFor, x.NameWORoot), true);
								aborted = true;
								break;
							}
						}
						if (xModel.IsAPlusModel)
						{
							// Model kinds with no block status lookup get a fixed 2, the status
							// treated below as included in the model; any other status is logged
							// as excluded.
							statusForApeo = EngineDLLAppContent.GetBlockStatusForAPEO(xModel.APServer, StringUtils.GetSubStringInFrontOfDelimiter(x.NameWORoot, "."));
						}
						else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
						{
							// On the EO paths, helper failures return error text that stays in str
							// and is thrown after the loop, leaving ostat unchanged.
							str = CxsUtils.GetBlockStatusForHEO(xModel, x, ref statusForApeo);
							if (str != "")
							{
								aborted = true;
								break;
							}
						}
						else
							statusForApeo = 2;
						if (xModel.IsAPlusModel)
							val = ((IASCVariable) xVar).Value;
						else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
						{
							str = CxsUtils.GetVariableValue(xModel, x, ref val);
							if (str != "")
							{
								aborted = true;
								break;
							}
						}
						else
						{
							// Other model kinds read the value through GetValueForAMVariable,
							// which also reports failure as text.
							str = EngineDLLAppContent.GetValueForAMVariable(xModel, x, out val);
							if (str != "")
							{
								aborted = true;
								break;
							}
						}
						// vtype defaults to 1 for non-spec variables; it is only consumed by
						// IsFixFree in the override path.
						if (xModel.IsAPlusModel)
							vtype = (short) ((IASCVariable) xVar).Spec;
						else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
						{
							if (isSpecVar)
							{
								str = CxsUtils.GetHEOVarSpecType(xModel, x, ref vtype);
								if (str != "")
								{
									aborted = true;
									break;
								}
							}
							else
								vtype = 1;
						}
						else
							vtype = 1;
						// Quality 0 means nothing to report. Non-spec variables and other model
						// kinds always get 0, so for them only the override path can act.
						if (xModel.IsAPlusModel)
							qual = (short) ((IASCVariable) xVar).Quality;
						else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
						{
							if (isSpecVar)
							{
								str = CxsUtils.GetHEOVarQuality(xModel, x, ref qual);
								if (str != "")
								{
									aborted = true;
									break;
								}
							}
							else
								qual = 0;
						}
						else
							qual = 0;
						int sourceTag = x.SourceTag;
						int altSourceTag = x.AltSourceTag;
						string src_note = " ";
						bool useOverride = false;
						// OverrideValue above -1E+20 counts as set. Flag 1 always applies it. Flag
						// 2 applies it only when the variable has a source tag and GoodQual does
						// not return 1. For example, OverrideValue 5.0 with flag 2, SourceTag 17
						// and a bad qual writes 5.0 and adds the bad-input note.
						if (x.OverrideValue > -1E+20)
						{
							if (x.OverrideFlag == 1)
								useOverride = true;
							else if (x.OverrideFlag == 2 && sourceTag != 0 && QualUtils.GoodQual(qual) != 1)
							{
								useOverride = true;
								src_note = ": " + Resources.InputQualityBad;
							}
						}
						if (useOverride)
						{
							++nOvr;
							page_note = " *Override*";
							// The override is written with quality 2, and qual keeps that value
							// for the rest of this variable.
							qual = 2;
							str = EngineDLLAppContent.WriteValue(xModel, x, x.OverrideValue, qual, x.MeasProcFlag, page_note);
							if (str != "")
							{
								// A write failure is logged with its text, then str is cleared so
								// ostat -52 is returned without an exception.
								ostat = -52;
								MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, "\r\n ***********************************************\r\n" + string.Format(Resources.ErrorSettingVariableValue, x.DisplayName) + "\r\n" + str, true);
								str = "";
								aborted = true;
								break;
							}
							contents = "\r\n " + string.Format(Resources.OverrideValueOfUsed, x.NameWORoot, x.OverrideValue.ToString(), src_note);
							MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
							MessageUtils.LogMessage(log_path, contents);
							// With spec changes enabled, IsFixFree judges a spec variable for the
							// current solution mode. A result of 0 is an untranslatable spec and
							// aborts with -57, 2 leads to pairing with the variable in PairedTo,
							// and any other result needs no swap.
							if (disSpecChanges == 1)
							{
								if (isSpecVar)
								{
									short fixFree = EngineDLLAppContent.IsFixFree(iSolMode, vtype);
									if (fixFree == 0)
									{
										ostat = -57;
										MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, "\r\n ***********************************************\r\n" + string.Format(Resources.ERRORTranslatingSpec, vtype) + "\r\n\r\n" + x.Name, true);
										aborted = true;
										break;
									}
									if (fixFree == 2)
									{
										// A PairedTo of zero or less means no partner, so only a
										// warning is logged.
										if (x.PairedTo <= 0)
										{
											contents = "\r\n " + string.Format(Resources.WARNINGNoMeasPairedWithParamForOverride, x.DisplayName);
											MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
											MessageUtils.LogMessage(log_path, contents);
										}
										else
										{
											// PairedTo is used as a variable ID key into the
											// shared dictionary.
											yVar = ClientAppContent.m_dicVIDVar[x.PairedTo.ToString()];
											if (xModel.IsAPlusModel)
												pairStatus = EngineDLLAppContent.GetBlockStatusForAPEO(xModel.APServer, StringUtils.GetSubStringInFrontOfDelimiter(yVar.NameWORoot, "."));
											else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
											{
												str = CxsUtils.GetBlockStatusForHEO(xModel, yVar, ref pairStatus);
												if (str != "")
												{
													aborted = true;
													break;
												}
											}
											else
												pairStatus = 2;
											// The swap needs both this variable and its partner at
											// status 2; otherwise the reason is logged and no
											// pairing happens.
											if (statusForApeo != 2)
											{
												contents = "\r\n " + x.NameWORoot + " " + Resources.NoOverrideSpecSwapPerformed + "\r\n " + x.NameWORoot + " " + Resources.ParamExcludedFromModel + "   ";
												MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
												MessageUtils.LogMessage(log_path, contents);
											}
											else if (pairStatus != 2)
											{
												contents = "\r\n " + yVar.Name + " " + Resources.NoOverrideSpecSwapPerformed + "\r\n " + yVar.Name + " " + string.Format(Resources.MeasExcludedFromModel) + "   ";
												MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
												MessageUtils.LogMessage(log_path, contents);
											}
											else
											{
												if (xModel.IsAPlusModel)
												{
													try
													{
														pmVar = ((IASCVariableCollection) var).get_Variable(yVar.NameWORoot);
													}
													catch (Exception)
													{
														ostat = -53;
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.ERRORGettingASCVariableObjectFor, yVar.NameWORoot), true);
														aborted = true;
														break;
													}
												}
												if (xModel.IsAPlusModel)
													pairQual = (short) ((IASCVariable) pmVar).Quality;
												else if (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
												{
													str = CxsUtils.GetHEOVarQuality(xModel, yVar, ref pairQual);
													if (str != "")
													{
														aborted = true;
														break;
													}
												}
												else
													pairQual = 0;
												// vType 0 marks an override swap for AOLPair; the
												// secondary-measurement path passes 2 and the
												// parameter path passes 1. A negative pairResult
												// aborts with ostat -4.
												vType = 0;
												page_note = " *Override*";
												EngineDLLAppContent.AOLPair(xModel, iSolMode, vType, x, xVar, yVar, pmVar, page_note, out pairResult);
												if (pairResult < 0)
												{
													ostat = -4;
													MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, "\r\n ***********************************************\r\n" + Resources.ErrorInPairingOperationFor + "\r\n\r\n" + x.Name, true);
													aborted = true;
													break;
												}
											}
										}
									}
								}
							}
						}
						else
						{
							// Without an override, quality is judged only for variables with a
							// nonzero source tag. Each such variable adds one to nScan whatever
							// its quality.
							int tagId = x.SourceTag;
							if (tagId != 0)
							{
								TagInEng tag;
								// When the case map says the override tag was used, the reported
								// tag is the one named by the source tag's OverrideTag rather than
								// the source tag itself.
								if (x.Case1Map_OverrideTagUsed)
									tag = ClientAppContent.m_dicTIDTagInEng[ClientAppContent.m_dicTIDTagInEng[tagId.ToString()].OverrideTag.ToString()];
								else
									tag = ClientAppContent.m_dicTIDTagInEng[tagId.ToString()];
								++nScan;
								short case1MapValQual = x.Case1Map_ValQual;
								// Quality 0 needs no report, 2 is logged as clamped, 6 or 7 as an
								// alternate source in use, and every other value as bad, each
								// raising its own counter.
								if (qual != 0)
								{
									string tagName = tag.Name;
									if (qual == 2)
									{
										++nClamp;
										string upperClamp;
										// A limit is printed only when its clamp flag is 2;
										// otherwise a blank takes its place.
										if (tag.ULimitClampFlag == 2)
											upperClamp = tag.ULimit.ToString();
										else
											upperClamp = " ";
										string lowerClamp;
										if (tag.LLimitClampFlag == 2)
											lowerClamp = tag.LLimit.ToString();
										else
											lowerClamp = " ";
										contents = "\r\n " + string.Format(Resources.CurrentValueClamped, x.RTODisplayName(xModel), val.ToString()) + "\r\n  " + string.Format(Resources.InputTag, tag.Name) + "\r\n  " + Resources.Value + " : " + tag.Value.ToString() + " " + QualUtils.QualInt2C(case1MapValQual) + " " + string.Format(Resources.LowerClamp, lowerClamp) + " " + string.Format(Resources.UpperClamp, upperClamp);
										MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
										MessageUtils.LogMessage(log_path, contents);
									}
									else if (qual == 6 || qual == 7)
									{
										++nAlt;
										string QualStr = QualUtils.GetQualStr(x.Case1Map_ValQual);
										TagInEng altTag;
										// The alternate tag is resolved from AltSourceTag the same
										// way the primary tag was resolved.
										if (x.Case1Map_OverrideTagUsed)
											altTag = ClientAppContent.m_dicTIDTagInEng[ClientAppContent.m_dicTIDTagInEng[altSourceTag.ToString()].OverrideTag.ToString()];
										else
											altTag = ClientAppContent.m_dicTIDTagInEng[altSourceTag.ToString()];
										string altQualStr = QualUtils.GetQualStr(x.Case1Map_AltSrcTagValQual);
										contents = "\r\n " + string.Format(Resources.CurrentValueAlternateUsed, x.NameWORoot, val.ToString()) + "\r\n  " + string.Format(Resources.PrimaryTagValue, tag.Name, x.Case1Map_Value.ToString()) + " " + QualStr + "\r\n  " + string.Format(Resources.AlternateTagValue, altTag.Name, x.Case1Map_AltSrcTagValue.ToString()) + " " + altQualStr;
										MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
										MessageUtils.LogMessage(log_path, contents);
									}
									else
									{
										++nBad;
										string critNote;
										// criticalBad is set only for a critical variable whose
										// block status is 2, and after the loop it becomes ostat
										// 2. Excluded or non-critical variables are labelled but
										// do not change the result.
										if (x.Critical)
										{
											if (statusForApeo == 2)
											{
												criticalBad = true;
												critNote = "** " + Resources.CriticalVariable + " * *";
											}
											else
												critNote = "** " + Resources.ExcludedCriticalVariable + " * *";
										}
										else if (statusForApeo == 2)
											critNote = Resources.NonCriticalVariable;
										else
											critNote = Resources.ExcludedNonCriticalVariable;
										string qualNote;
										// Quality 3 is reported as a validity-limit violation and
										// 1 as bad quality; any other value is shown through
										// QualInt2C as an unknown flag.
										if (qual == 3)
											qualNote = Resources.ViolatesValidityLimits;
										else if (qual == 1)
											qualNote = Resources.HasBadQuality;
										else
											qualNote = string.Format(Resources.HasUnknownQualityFlag, QualUtils.QualInt2C(case1MapValQual));
										string avgOrVal;
										// A tag whose AvgQual is 5 is reported by its raw value.
										// Any other AvgQual reports the average and adds a line
										// with AvgVal.
										if (tag.AvgQual != 5)
											avgOrVal = "AVG";
										else
											avgOrVal = "VAL";
										contents = "\r\n " + x.NameWORoot + " : " + critNote + "\r\n  " + Resources.Input + " " + avgOrVal + " : " + tag.Name + " " + qualNote + "\r\n  " + Resources.Value + " : " + tag.Value.ToString() + " " + QualUtils.QualInt2C(tag.ValQual) + " " + string.Format(Resources.LowerVal, tag.LLimit) + " " + string.Format(Resources.UpperVal, tag.ULimit);
										MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
										MessageUtils.LogMessage(log_path, contents);
										if (tag.AvgQual != 5)
										{
											MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
											MessageUtils.LogMessage(log_path, "   Avg   : " + tag.AvgVal + " " + QualUtils.QualInt2C(tag.AvgQual));
										}
										// An included critical input is also written to the engine
										// log, so it shows outside prmgvc.log.
										if (x.Critical && statusForApeo == 2)
										{
											ostat = 9;
											contents = " " + string.Format(Resources.CritInputTag, tag.Name, qualNote);
											contents = contents + "\r\n " + Resources.Value + " : " + val.ToString() + " " + case1MapValQual.ToString() + " " + string.Format(Resources.LowerVal, tag.LLimit) + " " + string.Format(Resources.UpperVal, tag.ULimit);
											MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, "\r\n ***********************************************\r\n" + contents, true);
											ostat = 0;
										}
										bool secMeasDone = false;
										// A bad measurement with a SecMeas partner is first paired
										// with it. This happens only with spec changes enabled,
										// only for IsAPlusModel or the two EO types, and only if
										// the partner's quality is 0.
										if (x.SecMeas > 0 && disSpecChanges == 1)
										{
											if (xModel.IsAPlusModel || xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
											{
												yVar = ClientAppContent.m_dicVIDVar[x.SecMeas.ToString()];
												if (xModel.IsAPlusModel)
												{
													try
													{
														pmVar = ((IASCVariableCollection) var).get_Variable(yVar.NameWORoot);
													}
													catch (Exception)
													{
														ostat = -54;
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.ERRORGettingASCVariableObjectFor, yVar.NameWORoot), true);
														aborted = true;
														break;
													}
												}
												if (xModel.IsAPlusModel)
													pairQual = (short) ((IASCVariable) pmVar).Quality;
												else
												{
													str = CxsUtils.GetHEOVarQuality(xModel, yVar, ref pairQual);
													if (str != "")
													{
														aborted = true;
														break;
													}
												}
												if (pairQual == 0)
												{
													if (xModel.IsAPlusModel)
														pairStatus = EngineDLLAppContent.GetBlockStatusForAPEO(xModel.APServer, StringUtils.GetSubStringInFrontOfDelimiter(yVar.NameWORoot, "."));
													else
													{
														str = CxsUtils.GetBlockStatusForHEO(xModel, yVar, ref pairStatus);
														if (str != "")
														{
															aborted = true;
															break;
														}
													}
													// If either side is not at status 2 the swap is
													// skipped, but secMeasDone is still set, so the
													// parameter pairing below is not tried.
													if (statusForApeo != 2)
													{
														contents = "\r\n ***********************************************\r\n\r\n " + x.NameWORoot + " " + Resources.NoAltMeasSpecSwapPerformed + "\r\n " + x.NameWORoot + " " + Resources.MeasExcludedFromModel + "   ";
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, contents, true);
														secMeasDone = true;
													}
													else if (pairStatus != 2)
													{
														contents = "\r\n ***********************************************\r\n\r\n " + x.NameWORoot + " " + Resources.NoAltMeasSpecSwapPerformed + "\r\n " + yVar.Name + " " + Resources.AltExcludedFromModel + "   ";
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, contents, true);
														secMeasDone = true;
													}
													else
													{
														vType = 2;
														page_note = " *\r\n\r\n" + tagName + "\r\n\r\n Bad - Meas/Secon pairing* ";
														EngineDLLAppContent.AOLPair(xModel, iSolMode, vType, x, xVar, yVar, pmVar, page_note, out pairResult);
														if (pairResult < 0)
														{
															MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, Resources.ErrorInPairingOperationFor + "\r\n\r\n" + x.Name, true);
															ostat = -8;
															aborted = true;
															break;
														}
														// A positive pairResult moves straight to the next
														// variable, skipping the parameter step and the
														// last-good-value note; a result of zero marks the
														// secondary pairing as done.
														if (pairResult > 0)
															continue;
														secMeasDone = true;
													}
												}
											}
										}
										// Parameter pairing is the fallback when no secondary step
										// ran, for example when SecMeas is 0 or the partner's
										// quality was not 0.
										if (!secMeasDone && x.ParameterPair > 0 && disSpecChanges == 1)
										{
											if (xModel.IsAPlusModel || xModel.ModelType == ModelFileTypes.ASPENHYSYSEO || xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet)
											{
												yVar = ClientAppContent.m_dicVIDVar[x.ParameterPair.ToString()];
												if (xModel.IsAPlusModel)
													pairStatus = EngineDLLAppContent.GetBlockStatusForAPEO(xModel.APServer, StringUtils.GetSubStringInFrontOfDelimiter(yVar.NameWORoot, "."));
												else
												{
													str = CxsUtils.GetBlockStatusForHEO(xModel, yVar, ref pairStatus);
													if (str != "")
													{
														aborted = true;
														break;
													}
												}
												if (statusForApeo != 2)
												{
													contents = "\r\n ***********************************************\r\n\r\n " + x.NameWORoot + " " + Resources.NoMeasParamSpecSwapPerformed + "\r\n " + x.NameWORoot + " " + Resources.MeasExcludedFromModel + "   ";
													MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, contents, true);
												}
												else if (pairStatus != 2)
												{
													contents = "\r\n ***********************************************\r\n\r\n " + x.NameWORoot + " " + Resources.NoMeasParamSpecSwapPerformed + "\r\n " + yVar.Name + " " + Resources.ParamExcludedFromModel + "   ";
													MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, contents, true);
												}
												else
												{
													if (xModel.IsAPlusModel)
													{
														try
														{
															pmVar = ((IASCVariableCollection) var).get_Variable(yVar.NameWORoot);
														}
														catch (Exception)
														{
															ostat = -54;
															MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.ERRORGettingASCVariableObjectFor, yVar.NameWORoot), true);
															aborted = true;
															break;
														}
													}
													if (xModel.IsAPlusModel)
														pairQual = (short) ((IASCVariable) pmVar).Quality;
													else
													{
														str = CxsUtils.GetHEOVarQuality(xModel, yVar, ref pairQual);
														if (str != "")
														{
															aborted = true;
															break;
														}
													}
													vType = 1;
													page_note = " *\r\n\r\n" + tagName + "\r\n\r\n Bad - Meas/Param pairing*";
													EngineDLLAppContent.AOLPair(xModel, iSolMode, vType, x, xVar, yVar, pmVar, page_note, out pairResult);
													if (pairResult < 0)
													{
														ostat = -8;
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.ERRORPerformingPairingFunctionFor) + " \r\n\r\n" + x.Name, true);
														aborted = true;
														break;
													}
													if (pairResult > 0)
														continue;
													// After a pairing that returned zero, a set
													// ParamValue with ParamFlag 1 is written to the
													// paired variable, using the paired quality and the
													// paired variable's MeasProcFlag. A write failure
													// aborts with -56.
													if (x.ParamFlag == 1 && x.ParamValue > -1E+20)
													{
														page_note = " *\r\n\r\n" + tagName + "\r\n\r\n Bad - Parameter Override*";
														str = EngineDLLAppContent.WriteValue(xModel, yVar, x.ParamValue, pairQual, yVar.MeasProcFlag, page_note);
														if (str != "")
														{
															ostat = -56;
															MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, Resources.ErrorSettingVariableValue + "\r\n\r\n" + yVar.Name + "\r\n" + str, true);
															str = "";
															aborted = true;
															break;
														}
														contents = "\r\n ***********************************************\r\n\r\n " + string.Format(Resources.ParamOverrideOfUsed, yVar.Name, x.ParamValue.ToString());
														MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, contents, true);
													}
												}
											}
										}
										// The last-good-value note is logged for critical
										// variables and for variables whose block status is not 2.
										if (x.Critical || statusForApeo != 2)
										{
											contents = "\r\n " + string.Format(Resources.LastGoodValueOfUsed, x.NameWORoot, val.ToString());
											MessageUtils.CheckFileSize(log_path, ClientAppContent.m_MaxLogFileSize);
											MessageUtils.LogMessage(log_path, contents);
										}
									}
								}
							}
						}
					}
				}
				// ostat 2 is reported only when the loop ran to the end and some included critical
				// variable was bad.
				if (!aborted && criticalBad)
				{
					ostat = 2;
					MessageUtils.LogMessageToEngineLog(ClientAppContent.m_fnEngine, string.Format(Resources.CriticalVariableHasBadQUALITYCheckPRMGVCLogFile, log_path), true);
				}
			}
		}
		catch (Exception ex)
		{
			// An unexpected exception replaces str with its message and stack trace; this skips
			// the closing journal comments, and the text is rethrown below.
			str = ex.Message + "\r\n" + ex.StackTrace;
		}
		// The closing journal comments mirror the opening chain and are written only when no error
		// text is pending.
		if (str.Length == 0)
		{
			str = EngineDLLAppContent.JournalComment(xModel, "--");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "-- Aspen OnLine Complete Param Generic validity check --");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "--");
			if (str == "")
				str = EngineDLLAppContent.JournalComment(xModel, "}}APO-PD");
		}
		if (str.Length > 0)
		{
			// Any remaining text, whether from a journal call, a helper or a caught exception, is
			// thrown with the class and method name appended.
			str = str + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			throw new Exception(str);
		}
	}
}
