/*
 * Maps engine tag values to and from model parameters around a case run, and queues output tags
 * for writing. ExIOMapP is the entry point and turns any error text from ExIOMapPRun into an
 * exception. On the read phase (3), ExIOMapPRun validates each input tag's value, falls back to a
 * default or last good value where configured, pushes it into the model, and logs a validity
 * report. It then refreshes the selected parameters. On the write phase (6), it reads parameter
 * values back from the model, stores them on the output tags, adds them to the write list and
 * raises their write flags. Every routine shares the static tag tables m_dicTIDTagInEng and
 * m_lstTIDOfTagInEng, and the write-flag calls are serialised on Lstio.monitorSyncObject.
 */
namespace AOLEngineDLL
{
    using AOLLocalization.Properties;
    using AOLUtils;
    using SimulatorUtils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Adds one engine tag, looked up by TID, to the list-type 2 I/O list through
        /// AddItemToCIMIOList, using the EXIOWREO backup status and failure counters. Returns "" on
        /// success; otherwise it returns error text with the routine name appended. stat carries
        /// AddItemToCIMIOList's status and stays 0 if the lookup throws.
        /// </summary>
        public static string AddTagToEXIOWREOList(int iTID, out int stat)
        {
            string str = "";
            stat = 0;
            try
            {
                TagInEng engineTID;
                // The tag dictionary is keyed by the TID's string form, so 42 is looked up as
                // "42". An unknown TID throws here and is reported through the catch block below.
                engineTID = m_dicTIDTagInEng[iTID.ToString()];
                str = AddItemToCIMIOList(2, iTID, engineTID.Name, m_EXIOWREO_PDBackupStatus, Resources.ErrorEncounteredWhileAddingTagToLST_EXIOWRReturnedCode, m_EXIOWREO_SL_Failed, ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out stat);
            }
            catch (Exception exception1)
            {
                Exception e = exception1;
                str = e.Message + "\r\n" + e.StackTrace;
            }
            // Only a non-empty error is decorated with "Routine=" and the reflected class and
            // method name, so success still returns exactly "".
            if (str != "")
            {
                string[] textArray1 = new string[] { str, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString() };
                str = string.Concat(textArray1);
            }
            return str;
        }

        /// <summary>
        /// Derives a write flag from the tag's current status, pushes it to the list I/O layer, and
        /// records it in the caller's data-source/tag table through SetWriteOutFlag. A missing TID
        /// is reported as text rather than thrown. Any error is prefixed with the TID and tag name.
        /// </summary>
        public static string SetWriteFlagForOutputTag(int iTID, PDBackupStatusEnum iPDBackupStatus, Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIO)
        {
            string str = "";
            TagInEng engineTID = null;
            string key = "";
            string userName = "";
            try
            {
                key = iTID.ToString();
                // ContainsKey is checked first, so an unknown TID gives the localized
                // TagDictionaryDoesNotContainTID message instead of a KeyNotFoundException trace.
                if (!m_dicTIDTagInEng.ContainsKey(key))
                {
                    str = string.Format(Resources.TagDictionaryDoesNotContainTID, key);
                }
                else
                {
                    engineTID = m_dicTIDTagInEng[key];
                    userName = engineTID.Name;
                    // Status 0 on the current value object ("0") yields flag 1; any other status
                    // yields 0. For example, status 2 gives 0, and the tag is then marked as not
                    // to be written.
                    short writeFlag = (engineTID.ValueObjects["0"].Status == 0) ? ((short)1) : ((short)0);
                    // Calls into Lstio are made only while holding monitorSyncObject. Pulse before
                    // Exit wakes one thread waiting on the same object, and the finally block
                    // releases the lock even if apo_lstwfl throws.
                    Monitor.Enter(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                    try
                    {
                        AspenTech.AO.DUtils.Lstio.apo_lstwfl(iTID, writeFlag);
                    }
                    finally
                    {
                        Monitor.Pulse(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                        Monitor.Exit(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                    }
                    // The short flag becomes a bool here, so flag 1 marks the tag for write-out
                    // and 0 clears it, for the tag's data source and UseDSForOnline setting.
                    str = SetWriteOutFlag(iPDBackupStatus, dicDSNameUTagNameUTagPDIO, engineTID.DataSource, engineTID.Name, engineTID.UseDSForOnline, writeFlag != 0);
                }
            }
            catch (Exception exception1)
            {
                Exception e = exception1;
                str = e.Message + "\r\n" + e.StackTrace;
            }
            if (str != "")
            {
                // key and userName are filled before the lookup and the throw points, so the
                // TIDTagName prefix shows whatever was known when the error happened. userName is
                // empty if the TID was missing.
                str = string.Format(Resources.TIDTagName, key, userName) + "\r\n" + str + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return str;
        }

        /// <summary>
        /// Runs ExIOMapPRun and converts any non-empty result, whether returned or caught, into a
        /// thrown Exception with the routine name appended. Callers therefore get either an
        /// exception or a status in ostat. Non-fatal problems are reported only through ostat
        /// values such as -1, -2, 1, 10, -10 or -11, with an empty message.
        /// </summary>
        public static void ExIOMapP(IEngModel xModel, short iCase, short iPhase, out int ostat)
        {
            string str = "";
            ostat = 0;
            try
            {
                // ostat is passed by ref so that statuses set before an exception inside
                // ExIOMapPRun are still visible to the caller.
                str = ExIOMapPRun(xModel, iCase, iPhase, ref ostat);
            }
            catch (Exception exception1)
            {
                Exception e = exception1;
                str = e.Message + "\r\n" + e.StackTrace;
            }
            if (str.Length > 0)
            {
                str = str + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                      MethodBase.GetCurrentMethod().ToString();
                throw new Exception(str);
            }
        }

        /// <summary>
        /// Does the mapping work for one case (iCase) and phase (iPhase), returning "" or fatal
        /// error text and setting ostat for recoverable outcomes. Phase 3 runs the input validation
        /// loop and then the refresh loop; phase 6 runs only the second loop, in write mode. Both
        /// loops walk m_lstTIDOfTagInEng in order and look each TID up in m_dicTIDTagInEng.
        /// </summary>
        private static string ExIOMapPRun(IEngModel xModel, short iCase, short iPhase, ref int ostat)
        {
            string str = "";
            string message = "";
            string logFile = "";
            // The scratch values below are shared by every tag in both loops, so a value or units
            // string left from one tag remains until the next tag overwrites it. writeFlag is
            // never changed and stays 1 for every output tag.
            short writeFlag = 1;
            float numValue = 0f;
            string charValue = "";
            bool failed;
            bool incompatible;
            string units = "";
            short paramType = 0;
            double realValue = 0.0;
            short intValue = 0;
            // Set when the input loop aborts or a parameter has no usable value. It suppresses the
            // summary, the refresh and the write loop, but not the closing journal lines at the
            // end.
            bool skipRefresh = false;

            // Models flagged IsACMAMRModel or IsAUModel are skipped entirely: nothing is journaled
            // and ostat stays 0.
            if (xModel.IsACMAMRModel || xModel.IsAUModel)
            {
                return str;
            }
            // Only phases 6 (write) and 3 (read) are accepted. Any other value logs
            // InvalidMappingOptionIn to the engine log, sets ostat to -1 and returns "", so
            // ExIOMapP does not throw.
            if ((iPhase != 6) && (iPhase != 3))
            {
                ostat = -1;
                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.InvalidMappingOptionIn, iPhase), true);
                return str;
            }
            bool isWrite = iPhase == 6;
            bool isRead = !isWrite;
            // Writing happens only when m_RWSup is 1; otherwise the write phase is a silent no-op
            // returning "".
            if (isWrite && (m_RWSup != 1))
            {
                return str;
            }
            // Either EO type of the isHysysModel family takes the *ForHYSYSEO calls below;
            // IsAPlusModel takes the APEOUtils calls. A model that is neither gets no parameter
            // calls at all.
            bool isHysysModel = (xModel.ModelType == ModelFileTypes.ASPENHYSYSEO) || (xModel.ModelType == ModelFileTypes.ASPENHYSYSEOFleet);

            if (isRead)
            {
                // Opens a journal block in the model with three comment lines. Any journal error
                // aborts before a single parameter is touched.
                str = ExIOMapPJournal(xModel, "{{APO-PP", "--", "-- Aspen OnLine Starting Parameter updates from DCS --");
                if (str != "")
                {
                    return str;
                }
                // m_RWSup value 3 adds one extra journal comment in read mode; it does not change
                // which tags are processed.
                if (m_RWSup == 3)
                {
                    str = JournalComment(xModel, "-- Read suppress enabled, Source = Values File");
                    if (str != "")
                    {
                        return str;
                    }
                }
                str = JournalComment(xModel, "--");
                if (str != "")
                {
                    return str;
                }
                // With run type 2, the validity report is appended to the engine log file.
                // Otherwise a fresh report header is written to prmgvc.log for case 1 or
                // optgvc.log for other cases, in the model's online folder. In this branch iPhase
                // is always 3, so parameterCase reduces to iCase == 1.
                if (m_AOLRunType == 2)
                {
                    logFile = m_fnEngine;
                }
                else
                {
                    bool parameterCase = (iCase == 1) && (iPhase == 3);
                    logFile = Path.Combine(xModel.OnDirModelFolder, parameterCase ? "prmgvc.log" : "optgvc.log");
                    message = "\r\n\r\n" + AOLTime.AOLTimeStamp() + " " + (parameterCase ? Resources.Parameter : Resources.Optimize) + "  " + Resources.CaseInputParameterValidityCheckReport + "\r\n--------- -------- -----------------------------------------------------\r\n\r\n";
                    MessageUtils.LogMessage(logFile, message);
                }

                // failed marks at least one parameter with no usable value. badCount counts
                // bad-quality inputs, paramCount counts processed parameters, and clampCount
                // counts values with status 2.
                failed = false;
                int badCount = 0;
                int paramCount = 0;
                int clampCount = 0;
                foreach (string tid in m_lstTIDOfTagInEng)
                {
                    TagInEng tag = m_dicTIDTagInEng[tid];
                    // Tags with no parameter name are skipped. Case 1 and case 2 keep only tags
                    // flagged InputBeforeCase1 or InputBeforeCase2 respectively, and case 3 skips
                    // every tag in this loop. Other iCase values keep all named tags.
                    if ((tag.ParameterName == "")
                        || ((iCase == 1) && (iPhase == 3) && !tag.InputBeforeCase1)
                        || ((iCase == 2) && (iPhase == 3) && !tag.InputBeforeCase2)
                        || ((iCase == 3) && (iPhase == 3)))
                    {
                        continue;
                    }

                    bool logged = false;
                    bool usedLastGood = false;
                    bool usedDefault = false;
                    bool noValue = true;
                    paramCount++;
                    var current = tag.ValueObjects["0"];

                    // Fallback order for a bad-quality input: OnBadInput 1 uses the configured
                    // default. OnBadInput 2 uses the last good value when LastAvailable is set,
                    // else the default if OnNoLastGoodValue is 1. Any other setting leaves noValue
                    // true, which later aborts the run.
                    if (QualUtils.GoodQual(current.Status) == 1)
                    {
                        // ParamDataType 2 is handled as a string parameter throughout, using
                        // CharVal and the char defaults; every other type uses the numeric value
                        // cast to float.
                        if (tag.ParamDataType != 2)
                        {
                            numValue = (float)current.Value;
                        }
                        else
                        {
                            charValue = current.CharVal;
                        }
                        noValue = false;
                    }
                    else
                    {
                        badCount++;
                        if (tag.OnBadInput == 1)
                        {
                            if (tag.ParamDataType != 2)
                            {
                                numValue = (float)tag.ParamDefaultValue;
                            }
                            else
                            {
                                charValue = tag.ParamDefaultCharValue;
                            }
                            noValue = false;
                            usedDefault = true;
                        }
                        else if (tag.OnBadInput == 2)
                        {
                            // The last good value is used when a good reading was ever stored;
                            // otherwise control falls to OnNoLastGoodValue.
                            if (tag.LastAvailable)
                            {
                                if (tag.ParamDataType != 2)
                                {
                                    numValue = tag.LastVal;
                                }
                                else
                                {
                                    charValue = tag.LastCharVal;
                                }
                                noValue = false;
                                usedLastGood = true;
                            }
                            else if (tag.OnNoLastGoodValue == 1)
                            {
                                if (tag.ParamDataType != 2)
                                {
                                    numValue = (float)tag.ParamDefaultValue;
                                }
                                else
                                {
                                    charValue = tag.ParamDefaultCharValue;
                                }
                                noValue = false;
                                usedDefault = true;
                            }
                        }
                    }

                    // For numeric parameters a bad-quality value is explained by its status: 3
                    // selects ViolatesValidityLimits, 1 selects HasBadQuality, and anything else
                    // prints the raw status. The limits are included in the log text.
                    if (tag.ParamDataType != 2)
                    {
                        if (QualUtils.GoodQual(current.Status) != 1)
                        {
                            string qualityText;
                            if (current.Status == 3)
                            {
                                qualityText = Resources.ViolatesValidityLimits;
                            }
                            else if (current.Status == 1)
                            {
                                qualityText = Resources.HasBadQuality;
                            }
                            else
                            {
                                qualityText = string.Format(Resources.HasUnknownQualityFlag, current.Status.ToString());
                            }
                            message = "\r\n " + tag.ParameterName + " :\r\n  " + string.Format(Resources.InputTag, tag.Name) + " " + qualityText + "\r\n  " + string.Format(Resources.ValueLowerValUpperVal, current.Value.ToString(), current.Status.ToString(), tag.LLimit.ToString(), tag.ULimit.ToString());
                            MessageUtils.LogMessage(logFile, message);
                            logged = true;
                            // The outcome line follows the fallback flags: no value marks the run
                            // as failed, otherwise it names the default or last good value that
                            // was used.
                            if (noValue)
                            {
                                failed = true;
                                message = "\r\n " + string.Format(Resources.NoValueAvailableRunAborted, tag.ParameterName);
                            }
                            else if (usedDefault)
                            {
                                message = "\r\n " + string.Format(Resources.DefaultValueOfUsed, tag.ParameterName, numValue);
                            }
                            else if (usedLastGood)
                            {
                                message = "\r\n " + string.Format(Resources.LastGoodValueOfUsed, tag.ParameterName, numValue);
                            }
                            MessageUtils.LogMessage(logFile, message);
                        }
                        // Status 2 with a usable value is logged as clamped. Each bound is printed
                        // with four decimals only when its clamp flag is 2 and left blank
                        // otherwise. For example, ULimit 100 with flag 2 prints "100.0000".
                        if (!noValue && (current.Status == 2))
                        {
                            clampCount++;
                            string upperClamp = " ";
                            if (tag.ULimitClampFlag == 2)
                            {
                                upperClamp = string.Format("{0:0.0000}", tag.ULimit);
                            }
                            string lowerClamp = " ";
                            if (tag.LLimitClampFlag == 2)
                            {
                                lowerClamp = string.Format("{0:0.0000}", tag.LLimit);
                            }
                            string clampedValue = string.Format("{0:0.0000}", current.Value);
                            message = "\r\n " + string.Format(Resources.CurrentValueClamped, tag.ParameterName, clampedValue) + "\r\n  " + string.Format(Resources.InputTag, tag.Name) + "\r\n  " + string.Format(Resources.ValueArg, clampedValue) + " " + current.Status.ToString() + " " + string.Format(Resources.LowerClamp, lowerClamp) + " " + string.Format(Resources.UpperClamp, upperClamp);
                            MessageUtils.LogMessage(logFile, message);
                            logged = true;
                        }
                    }
                    else if (QualUtils.GoodQual(current.Status) != 1)
                    {
                        message = "\r\n " + tag.ParameterName + " :\r\n  " + string.Format(Resources.InputTag, tag.Name) + " " + Resources.HasBadQuality + "\r\n  " + string.Format(Resources.ValueArg, current.CharVal) + " " + current.Status.ToString();
                        MessageUtils.LogMessage(logFile, message);
                        logged = true;
                        if (noValue)
                        {
                            failed = true;
                            message = "\r\n " + string.Format(Resources.NoValueAvailableRunAborted, tag.ParameterName);
                        }
                        else if (usedDefault)
                        {
                            message = "\r\n " + string.Format(Resources.DefaultValueOfUsed, tag.ParameterName, charValue);
                        }
                        else if (usedLastGood)
                        {
                            message = "\r\n " + string.Format(Resources.LastGoodValueOfUsed, tag.ParameterName, charValue);
                        }
                        MessageUtils.LogMessage(logFile, message);
                    }

                    // A tag that ended with no usable value is not written to the model; it only
                    // contributes to the failed flag.
                    if (!noValue)
                    {
                        if (tag.ParamDataType == 0)
                        {
                            // Real parameters with ParamUnits configured use those units directly.
                            // Otherwise the model is asked for the parameter type, and for type 3
                            // the current units are read back. An empty result or any other type
                            // falls back to "UNITLESS".
                            if (tag.ParamUnits != "")
                            {
                                units = tag.ParamUnits;
                            }
                            else
                            {
                                if (xModel.IsAPlusModel)
                                {
                                    str = APEOUtils.InqEBSParamTypeForAPEO(xModel.APServer, tag.ParameterName, ref paramType);
                                }
                                else if (isHysysModel)
                                {
                                    str = InqEBSParamTypeForHYSYSEO(xModel, tag.Name, tag.ParameterName, out paramType);
                                }
                                // A failed type or units query logs the error to the report, sets
                                // ostat to -2, clears the message so ExIOMapP will not throw, and
                                // stops the whole input loop. Refresh is skipped as well.
                                if (str != "")
                                {
                                    ostat = -2;
                                    MessageUtils.LogMessage(logFile, Resources.ErrorGettingParameterTypeFor + "\r\n" + Resources.Parameter + "= " + tag.ParameterName + " " + Resources.Tag + "= " + tag.Name + "\r\n" + str);
                                    str = "";
                                    skipRefresh = true;
                                    break;
                                }
                                if (paramType == 3)
                                {
                                    if (xModel.IsAPlusModel || isHysysModel)
                                    {
                                        if (xModel.IsAPlusModel)
                                        {
                                            str = APEOUtils.GetEBSRealParamForAPEO(xModel.APServer, tag.ParameterName, ref realValue, ref units, 17);
                                        }
                                        else
                                        {
                                            str = GetEBSRealParamForHYSYSEO(xModel, tag.Name, tag.ParameterName, out realValue, out units, 17);
                                        }
                                        if (str != "")
                                        {
                                            ostat = -2;
                                            MessageUtils.LogMessage(logFile, Resources.ErrorGettingCurrentUnitsFor + "\r\n" + Resources.Parameter + "= " + tag.ParameterName + Resources.Tag + "= " + tag.Name + "\r\n" + str);
                                            str = "";
                                            skipRefresh = true;
                                            break;
                                        }
                                        if (units == "")
                                        {
                                            units = "UNITLESS";
                                        }
                                    }
                                }
                                else
                                {
                                    units = "UNITLESS";
                                }
                            }
                            // The validated float is widened to double before setting, so a value
                            // such as 0.1f reaches the model as about 0.100000001.
                            realValue = numValue;
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSRealParamForAPEO(xModel.APServer, tag.ParameterName, realValue, units, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSRealParamForHYSYSEO(xModel, tag.ParameterName, realValue, units, tag.Name);
                            }
                        }
                        else if (tag.ParamDataType == 1)
                        {
                            // Integer parameters take the float truncated toward zero by the short
                            // cast, so 3.9 becomes 3 and -2.7 becomes -2.
                            intValue = (short)numValue;
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSIntParamForAPEO(xModel.APServer, tag.ParameterName, intValue, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSIntParamForHYSYSEO(xModel, tag.ParameterName, intValue, tag.Name);
                            }
                        }
                        else if (tag.ParamDataType == 2)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSStringParamForAPEO(xModel.APServer, tag.ParameterName, charValue, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSStringParamForHYSYSEO(xModel, tag.ParameterName, charValue, tag.Name);
                            }
                        }
                        // Any set failure logs ErrorSettingParameterValue, sets ostat to -1,
                        // clears the message and ends the input loop, skipping the summary and
                        // refresh.
                        if (str != "")
                        {
                            ostat = -1;
                            MessageUtils.LogMessage(logFile, Resources.ErrorSettingParameterValue + "\r\n" + Resources.Parameter + "= " + tag.ParameterName + " " + Resources.Tag + " " + tag.Name + "\r\n" + str);
                            str = "";
                            skipRefresh = true;
                            break;
                        }
                    }
                    if (logged)
                    {
                        MessageUtils.LogMessage(logFile, "\r\n ***********************************************");
                    }
                }

                // The summary totals are written only when the loop ran to the end. If any
                // parameter lacked a value, ostat becomes 1 and the engine log points to the
                // report file, which also suppresses the refresh loop.
                if (!skipRefresh)
                {
                    message = "\r\n\r\n     " + paramCount + " " + Resources.ErrorSettingParameterValue + "\r\n     " + badCount.ToString() + " " + Resources.BadFlaggedParameters + "\r\n     " + clampCount + " " + Resources.ClampedParameters;
                    MessageUtils.LogMessage(logFile, message);
                    if (failed)
                    {
                        ostat = 1;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.NoGoodValueAvailableForOneOrMoreParameter + string.Format(Resources.SeeFile, logFile), true);
                        skipRefresh = true;
                    }
                }
            }

            if (!skipRefresh)
            {
                // In read mode the refresh starts with its own journal comments; a journal error
                // returns immediately.
                if (isRead)
                {
                    str = ExIOMapPJournal(xModel, "--", "-- Aspen OnLine Starting Parameter Refresh --", "--");
                    if (str != "")
                    {
                        return str;
                    }
                }
                foreach (string tid in m_lstTIDOfTagInEng)
                {
                    TagInEng tag = m_dicTIDTagInEng[tid];
                    // Write phase (6) keeps tags flagged for output after the given case: case 1,
                    // case 2, or the full case (3). In read phase case 1 skips all tags. Case 2
                    // keeps only tags input before case 1 but not case 2. Case 3 keeps tags
                    // flagged for either input case.
                    if ((tag.ParameterName == "")
                        || ((iCase == 1) && (iPhase == 6) && !tag.OutputAfterCase1)
                        || ((iCase == 2) && (iPhase == 6) && !tag.OutputAfterCase2)
                        || ((iCase == 3) && (iPhase == 6) && !tag.OutputAfterFullCase)
                        || ((iCase == 1) && (iPhase == 3))
                        || ((iCase == 2) && (iPhase == 3) && !(tag.InputBeforeCase1 && !tag.InputBeforeCase2))
                        || ((iCase == 3) && (iPhase == 3) && !tag.InputBeforeCase1 && !tag.InputBeforeCase2))
                    {
                        continue;
                    }

                    // Both flags are reset per tag. failed here means a read error, which stops
                    // the loop, while incompatible is logged and the loop moves on to the next
                    // tag.
                    failed = false;
                    incompatible = false;
                    // The parameter type decides how the value is read. A type query error is
                    // fatal and returned as text, so ExIOMapP throws. Models of neither family
                    // fall to type 0 and are reported as undefined.
                    if (xModel.IsAPlusModel)
                    {
                        str = APEOUtils.InqEBSParamTypeForAPEO(xModel.APServer, tag.ParameterName, ref paramType);
                        if (str != "")
                        {
                            return string.Format(Resources.ErrorGettingParameterTypeTagParameterName, tag.Name, tag.ParameterName);
                        }
                    }
                    else if (isHysysModel)
                    {
                        str = InqEBSParamTypeForHYSYSEO(xModel, tag.Name, tag.ParameterName, out paramType);
                        if (str != "")
                        {
                            return string.Format(Resources.ErrorGettingParameterTypeTagParameterName, tag.Name, tag.ParameterName) + "\r\n" + str;
                        }
                    }
                    else
                    {
                        paramType = 0;
                    }

                    // String tags cannot map to real (3) or integer (4) parameters, and numeric
                    // tags cannot map to string (2) parameters. Such pairs are marked incompatible
                    // and not written.
                    if (((paramType == 3) || (paramType == 4)) && (tag.ParamDataType == 2))
                    {
                        message = Resources.StringTagConnectedToNumericParameterForOutput;
                        incompatible = true;
                    }
                    else if ((paramType == 2) && (tag.ParamDataType != 2))
                    {
                        message = Resources.NumericTagConnectedToStringParameterForOutput;
                        incompatible = true;
                    }
                    else if (paramType == 3)
                    {
                        if (xModel.IsAPlusModel || isHysysModel)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.GetEBSRealParamForAPEO(xModel.APServer, tag.ParameterName, ref realValue, ref units, 17);
                            }
                            else
                            {
                                str = GetEBSRealParamForHYSYSEO(xModel, tag.Name, tag.ParameterName, out realValue, out units, 17);
                            }
                            if (str == "")
                            {
                                numValue = (float)realValue;
                            }
                            else
                            {
                                message = str + "\r\n" + Resources.ErrorREADINGTypeRealParameterValue;
                                str = "";
                                failed = true;
                            }
                        }
                    }
                    else if (paramType == 4)
                    {
                        if (xModel.IsAPlusModel || isHysysModel)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.GetEBSIntParamForAPEO(xModel.APServer, tag.ParameterName, ref intValue);
                            }
                            else
                            {
                                str = GetEBSIntParamForHYSYSEO(xModel, tag.Name, tag.ParameterName, out intValue);
                            }
                            if (str == "")
                            {
                                numValue = intValue;
                            }
                            else
                            {
                                message = Resources.ErrorREADINGTypeIntegerParameterValue + "\r\n" + str;
                                str = "";
                                failed = true;
                            }
                        }
                    }
                    else if (paramType == 2)
                    {
                        if (xModel.IsAPlusModel || isHysysModel)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.GetEBSStringParamForAPEO(xModel.APServer, tag.ParameterName, ref charValue, 79);
                            }
                            else
                            {
                                str = GetEBSStringParamForHYSYSEO(xModel, tag.Name, tag.ParameterName, out charValue, 79);
                            }
                            if (str != "")
                            {
                                message = str + "\r\n" + Resources.ErrorREADINGTypeStringParameterValue;
                                str = "";
                                failed = true;
                            }
                        }
                    }
                    else if (paramType == 1)
                    {
                        message = Resources.UnableToDetermineParameterTypeForWriteToDCS;
                        incompatible = true;
                    }
                    else if (paramType == 0)
                    {
                        message = Resources.ParameterNotDefinedNoWriteToDCSPerformed;
                        incompatible = true;
                    }

                    // A read failure sets ostat to -10 and ends the loop without logging. An
                    // incompatible mapping sets ostat to 10, writes the message to the engine log
                    // and continues with the next tag.
                    if (incompatible | failed)
                    {
                        message = message + "\r\n" + string.Format(Resources.ParameterTag, tag.ParameterName, tag.Name);
                        if (!incompatible)
                        {
                            ostat = -10;
                            break;
                        }
                        ostat = 10;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, message, true);
                    }
                    else if (isWrite)
                    {
                        int outputTID = tag.TID;
                        // Adds the output tag to list type 2 for writing. On an error text or a
                        // non-zero ostat the text is sent to the engine log and "" is returned, so
                        // the caller sees only ostat and no exception.
                        str = AddItemToCIMIOList(2, outputTID, tag.Name, m_EXIOWREO_PDBackupStatus, Resources.ErrorResettingIOWriteListReturnedCodeArgs, m_EXIOWREO_SL_Failed, ref m_EXIOWREO_RL_Failed, ref m_EXIOWREO_AI_Failed, out ostat);
                        if ((str != "") || (ostat != 0))
                        {
                            if (str != "")
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, str, true);
                                str = "";
                            }
                            return str;
                        }
                        // After queuing, the tag's status is reset to 0 and the value read from
                        // the model is stored in the tag, unless m_CVTBAccess is 2, in which case
                        // the stored value is left unchanged.
                        tag.ValueObjects["0"].Status = 0;
                        if (tag.ParamDataType != 2)
                        {
                            if (m_CVTBAccess != 2)
                            {
                                m_DMaster.SetTagValue(tag.TID.ToString(), numValue);
                            }
                        }
                        else if (m_CVTBAccess != 2)
                        {
                            m_DMaster.SetTagCharVal(tag.TID.ToString(), charValue);
                        }
                        // Each written TID is recorded in the model's per-case output set. Any
                        // iCase other than 1 or 2 is recorded as a full-case output.
                        if (iCase == 1)
                        {
                            AddTIDToHashSet(xModel.HsCase1OutputTID, outputTID);
                        }
                        else if (iCase == 2)
                        {
                            AddTIDToHashSet(xModel.HsCase2OutputTID, outputTID);
                        }
                        else
                        {
                            AddTIDToHashSet(xModel.HsFullCaseOutputTID, outputTID);
                        }
                        // Raises the write flag (always 1 here) under the same lock, pulse and
                        // exit pattern used in SetWriteFlagForOutputTag, then marks the tag for
                        // write-out in the EXIOWREO table.
                        Monitor.Enter(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                        try
                        {
                            AspenTech.AO.DUtils.Lstio.apo_lstwfl(outputTID, writeFlag);
                        }
                        finally
                        {
                            Monitor.Pulse(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                            Monitor.Exit(AspenTech.AO.DUtils.Lstio.monitorSyncObject);
                        }
                        str = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, tag.DataSource, tag.Name, tag.UseDSForOnline, true);
                        if (str != "")
                        {
                            return str;
                        }
                    }
                    else
                    {
                        // The read-phase refresh writes the value just read back into the same
                        // parameter, with units defaulted to "UNITLESS" for reals. Integers use
                        // intValue and string tags use charValue.
                        if (paramType == 3)
                        {
                            if (units == "")
                            {
                                units = "UNITLESS";
                            }
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSRealParamForAPEO(xModel.APServer, tag.ParameterName, realValue, units, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSRealParamForHYSYSEO(xModel, tag.ParameterName, realValue, units, tag.Name);
                            }
                        }
                        else if (paramType == 4)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSIntParamForAPEO(xModel.APServer, tag.ParameterName, intValue, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSIntParamForHYSYSEO(xModel, tag.ParameterName, intValue, tag.Name);
                            }
                        }
                        else if (tag.ParamDataType == 2)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                str = APEOUtils.SetEBSStringParamForAPEO(xModel.APServer, tag.ParameterName, charValue, tag.Name);
                            }
                            else if (isHysysModel)
                            {
                                str = SetEBSStringParamForHYSYSEO(xModel, tag.ParameterName, charValue, tag.Name);
                            }
                        }
                        // A failed refresh write sets ostat to -11, logs to the engine log, clears
                        // the message and stops refreshing the remaining tags.
                        if (str != "")
                        {
                            ostat = -11;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSettingParameterValue + "\r\n" + Resources.Parameter + "= " + tag.ParameterName + " " + Resources.Tag + "= " + tag.Name + "\r\n" + str, true);
                            str = "";
                            break;
                        }
                    }
                }
            }

            // In read mode the journal block opened at the start is closed even after a skipped
            // refresh. Its result replaces any earlier cleared message and is what the method
            // returns.
            if (!isWrite)
            {
                str = ExIOMapPJournal(xModel, "--", "-- Aspen OnLine Complete Parameter updates from DCS --", "--", "}}APO-PP");
            }
            return str;
        }

        /// <summary>
        /// Writes the given comments to the model journal in argument order, stopping at the first
        /// non-empty error text, which is returned. An empty argument list returns "".
        /// </summary>
        private static string ExIOMapPJournal(IEngModel xModel, params string[] comments)
        {
            foreach (string comment in comments)
            {
                string str = JournalComment(xModel, comment);
                if (str != "")
                {
                    return str;
                }
            }
            return "";
        }
    }
}
