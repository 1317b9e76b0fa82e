/*
 * Gathers static helpers for a real-time optimization engine. They map spec codes to text, query a
 * simulation server for residuals, block status and convergence, and read a tag's value with
 * fallbacks to override tags and override values. They also set up per-case journal and history
 * files, locate a DLOPT file named in a DEF file, keep a model watchdog counter in a tag value,
 * and finish a cycle with status signals and a wait. Most methods catch exceptions, append
 * "Routine=" with the class and method signature, and then either throw, log, or return the text.
 * An empty returned string means success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using AspenTech.AspenCxs;
using SimulatorUtils;

using AOLUtils;

using APSERVERDLLLib;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {

        /// <summary>
        /// Translates a CSpecCode value into its short text name, writing it both to CSpec and to
        /// the return value. Any code outside the listed eight becomes "?????" instead of failing.
        /// Only an exception raised inside the switch is rethrown, with the routine name appended.
        /// </summary>
        public static string GetSpecStr(short iSpec, ref string CSpec)
        {
            string sErrMess = "";
            try
            {
                switch (iSpec)
                {
                    case (short)CSpecCode.CALC:
                        CSpec = "CALC";
                        break;
                    case (short)CSpecCode.CONST:
                        CSpec = "CONST";
                        break;
                    case (short)CSpecCode.INDEP:
                        CSpec = "INDEP";
                        break;
                    case (short)CSpecCode.MEAS:
                        CSpec = "MEAS";
                        break;
                    case (short)CSpecCode.PARAM:
                        CSpec = "PARAM";
                        break;
                    case (short)CSpecCode.OPTIM:
                        CSpec = "OPTIM";
                        break;
                    case (short)CSpecCode.RECON:
                        CSpec = "RECON";
                        break;
                    case (short)CSpecCode.INIT:
                        CSpec = "INIT";
                        break;
                    default:
                        CSpec = "?????";
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are combined first; the routine name is appended
                // below, only when something failed.
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
            return CSpec;
        }

        /// <summary>
        /// Reads the server's Rmiss value into dRMiss. If the read throws, dRMiss stays 0.0 and the
        /// error goes to the log file passed in rather than being thrown, so callers cannot tell a
        /// failed read from a real zero.
        /// </summary>
        public static void InqRmissForAPEO(IAPServerRte xAPServer, string sLogFilePathName, out double dRMiss)
        {
            string sErrMess = "";
            dRMiss = 0.0;
            try
            {
                dRMiss = xAPServer.Rmiss;
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                // Logs to the caller's log path instead of the shared engine log, and the method
                // returns normally afterwards.
                MessageUtils.LogMessageToEngineLog(sLogFilePathName, sErrMess);
            }
        }

        /// <summary>
        /// Returns the server's status for one block as a short. Any failure on the server call is
        /// rethrown with the routine name attached.
        /// </summary>
        public static short GetBlockStatusForAPEO(IAPServerRte xAPServer, string sBlockName)
        {
            string sErrMess = "";
            short iBlockStatus = 0;
            try
            {
                // The status object is cast to int first and then narrowed to short.
                iBlockStatus = (short)(int)xAPServer.get_BlockStatus(sBlockName);
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
            return iBlockStatus;
        }

        /// <summary>
        /// Asks the server for its convergence result, fills sFailText with the server's text, and
        /// keeps only the last decimal digit as ostat.
        /// </summary>
        public static void InquireConvgSumForAPEO(IAPServerRte xAPServer,
            out string sFailText, out int ostat)
        {
            string sErrMess = "";
            ostat = 0;
            sFailText = "";
            int iTemp;
            try
            {
                iTemp = xAPServer.get_Converged(ref sFailText);
                // Only the last digit is kept, e.g. a result of 23 gives ostat 3. A negative
                // result keeps its sign under C# remainder, e.g. -13 gives -3.
                ostat = iTemp % 10;
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
        }
        // Parameter fX_Val represents the tag value in SI units.
        // The autoget parameters 7, 8 and 9 are in their English units.
        // The original AOL autoget feature had these parameters in SI units.
        // Here, before applying the limits on the value being retrieved,
        // the value is changed to SI units (but in the monikers, in the map
        // fields and when logging the output it is still the "english" value) .
        public static string GetSourceTagValue(AOLUtils.AOLVar xVar, int iTIDIn, bool bDoNotUseOverrideTag,
            bool bForAltSrcTag, out int iJOuID, out short iQual, out float fX_Val, out int ostat)
        {
            // Tags are always SI for a given element unless they are part of an AUX_INPUT
            // element.
            string sErrMess = "";
            // The tag is found through the static map of tags keyed by tag id as a string. If the
            // id is missing, the lookup throws and the catch turns that into the returned message.
            string sID;
            TagInEng xTag;
            // fIn_Val and fX_Val start at 1e+35, so a caller that gets no usable value sees that
            // marker rather than zero.
            float fIn_Val = 1e+35f;
            bool bNotGood;
            IfTagNotGoodEnum iIfTagNotGood;
            bool bOverrideFlagIsOn;
            ValueSourceEnum iValueSource;
            bool bValueSourceIsOverLoaded;
            TagDataType iValueDataType;
            TagInEng xOverRideTag;
            int iOverRideTID;
            short iOverRideQual;
            float fOverRideVal;
            double xValue = 1e+35;
            string sString = "";
            iJOuID = 0;
            // iQual starts at 1. When the tag is flagged IsBad, this is the quality reported
            // unless an override supplies another.
            iQual = 1;
            fX_Val = 1e+35f;
            ostat = 0;
            try
            {
                // The output tag id starts as the requested one. It is replaced only when an
                // override tag's value is used.
                iJOuID = iTIDIn;
                sID = iTIDIn.ToString();
                xTag = (TagInEng)AppContentBase.m_dicTIDTagInEng[sID];
                // IfNotGood serves two purposes here: it can mark the tag bad outright, and later
                // it decides whether an override is allowed.
                iIfTagNotGood = (IfTagNotGoodEnum)xTag.IfNotGood;
                iValueSource = ValueSourceEnum.PresentValue;
                iValueDataType = (TagDataType)xTag.ValueDataType;
                //IfTagNotGoodEnum.IsBad might already have been checked but included here includes use of override and override tag.
                if (iIfTagNotGood == IfTagNotGoodEnum.IsBad)
                    bNotGood = true;
                else
                {
                    // An AvgQual of 5 selects the present value and its ValQual. Any other AvgQual
                    // is itself taken as the quality of the averaged value.
                    if (xTag.AvgQual == 5)   // use present value
                    {
                        iQual = xTag.ValQual;
                        // The raw value is converted only when its quality is good. Otherwise
                        // fX_Val keeps its 1e+35 start.
                        if (QualUtils.GoodQual(iQual) == 1)
                        {
                            fIn_Val = (float)xTag.Value;
                            // applies PROCESS_UNITS
                            sErrMess = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTag, xVar, fIn_Val, out fX_Val);
                            if (sErrMess != "")
                            {
                                ostat = -101;
                                MessageUtils.LogMessageToEngineLog(
                                    AppContentBase.m_fnEngine,
                                    sErrMess,
                                    true
                                );
                                sErrMess = "";
                                goto AllExit;
                            }
                        }
                    }
                    else    // use average value
                    {
                        iQual = xTag.AvgQual;
                        if (QualUtils.GoodQual(iQual) == 1)
                        {
                            fIn_Val = (float)xTag.AvgVal;
                            // Same conversion and error handling as the present-value branch,
                            // applied to AvgVal.
                            sErrMess = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTag, xVar, fIn_Val, out fX_Val);
                            if (sErrMess != "")
                            {
                                ostat = -101;
                                MessageUtils.LogMessageToEngineLog(
                                    AppContentBase.m_fnEngine,
                                    sErrMess,
                                    true
                                );
                                sErrMess = "";
                                goto AllExit;
                            }

                        }
                    }
                    // && binds tighter than ||. A critical variable therefore needs quality
                    // exactly 0, while any other variable only needs GoodQual to return 1. For
                    // example, a good quality of 2 is accepted for a non-critical variable but
                    // rejected for a critical one.
                    bNotGood = xVar.Critical && iQual != 0 || QualUtils.GoodQual(iQual) != 1;
                    // If we have a good fX_Val, we're done.
                    if (!bNotGood)
                    {
                        // Results for an alternate source tag go to the AltSrcTag fields, so the
                        // primary fields are left untouched.
                        if (bForAltSrcTag)
                        {
                            xVar.Case1Map_AltSrcTagValue = fX_Val;
                            xVar.Case1Map_AltSrcTagValQual = iQual;
                        }
                        else
                        {
                            xVar.Case1Map_Value = fX_Val;
                            xVar.Case1Map_ValQual = iQual;
                        }
                        goto AllExit;
                    }
                }
                //If we Do Not have a Good value at this point, we will try override and override tag.
                if (!bNotGood)
                    goto AllExit;
                // From here on the tag is not good, including the IsBad case. GetOverrideFlag
                // decides from IfNotGood whether any override may be tried; if not, the method
                // returns with the bad quality and the 1e+35 value.
                sErrMess = TagInEng.GetOverrideFlag(iIfTagNotGood, out bOverrideFlagIsOn);
                if (sErrMess != "")
                    goto AllExit;
                if (!bOverrideFlagIsOn)
                    goto AllExit;
                //If Here the tag has an overrideflag value that is true, - and maybe an override option that is true too.
                if (xTag.OverrideTag != 0 && bDoNotUseOverrideTag == false)
                {
                    // The override tag is looked up by its own id. A missing entry throws into the
                    // catch below.
                    xOverRideTag = (TagInEng)AppContentBase.m_dicTIDTagInEng[xTag.OverrideTag.ToString()];
                    // An override tag must carry the same value data type as the tag it stands in
                    // for. Otherwise the method returns an error message naming both tags.
                    if (xOverRideTag.ValueDataType != xTag.ValueDataType)
                    {
                        sErrMess = string.Format(AOLLocalization.Properties.Resources.TagAndItsOverrideTagHaveDifferentValueDataType, xTag.Name, xOverRideTag.Name);
                        goto AllExit;
                    }
                    // The recursive call passes true for bDoNotUseOverrideTag, so the override
                    // tag's own override tag is never followed and recursion stops after one
                    // level. That call may still fall back to the override tag's override value.
                    // When it finds a good value, it also writes the Case1Map fields itself before
                    // this level does.
                    sErrMess = GetSourceTagValue(xVar, xTag.OverrideTag, true, bForAltSrcTag, out iOverRideTID, out iOverRideQual, out fOverRideVal, out ostat);
                    if (sErrMess != "")
                    {
                        ostat = -101;
                        MessageUtils.LogMessageToEngineLog(
                            AppContentBase.m_fnEngine,
                            sErrMess,
                            true
                        );
                        sErrMess = "";
                        goto AllExit;
                    }
                    // A non-zero ostat from the recursive call, such as -101 from unit conversion,
                    // ends the search without using the override.
                    if (ostat != 0)
                        goto AllExit;
                    // The override value must pass the same quality test as the original. If it
                    // fails, nothing is written, and the method returns the original tag's quality
                    // and value with an empty message.
                    if (!(xVar.Critical && iOverRideQual != 0 || QualUtils.GoodQual(iOverRideQual) != 1))
                    {
                        iJOuID = iOverRideTID;
                        iQual = iOverRideQual;
                        fX_Val = fOverRideVal;
                        // Case1Map_OverrideTagUsed is set only on this path, when a good override
                        // tag value replaced the original.
                        xVar.Case1Map_OverrideTagUsed = true;
                        if (bForAltSrcTag)
                        {
                            xVar.Case1Map_AltSrcTagValue = fX_Val;
                            xVar.Case1Map_AltSrcTagValQual = iQual;
                        }
                        else
                        {
                            xVar.Case1Map_Value = fX_Val;
                            xVar.Case1Map_ValQual = iQual;
                        }
                        goto AllExit;
                    }
                }
                else
                {
                    // No override tag is given. Will look to override value instead.
                    sErrMess = TagInEng.GetOverrideValue("0", xTag, ref xValue, ref sString, ref iValueSource, out bValueSourceIsOverLoaded);
                    if (sErrMess != "")
                        goto AllExit;
                    // When the override source is not in effect, the method leaves with the tag's
                    // original bad quality.
                    if (!bValueSourceIsOverLoaded)
                        goto AllExit;
                    // Override values are reported with quality 0.
                    iQual = 0;
                    // String-typed tags leave fX_Val unchanged, because the override arrives as a
                    // string in sString, which this method does not return.
                    if (iValueDataType != TagDataType.String)
                        fX_Val = (float)xValue;
                    if (bForAltSrcTag)
                    {
                        xVar.Case1Map_AltSrcTagValue = fX_Val;
                        xVar.Case1Map_AltSrcTagValQual = iQual;
                    }
                    else
                    {
                        xVar.Case1Map_Value = fX_Val;
                        xVar.Case1Map_ValQual = iQual;
                    }
                    goto AllExit;
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions become the returned message; unlike several methods below,
                // this one never throws.
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Every exit path ends here. The routine name is appended only when a message exists, and
        // the message is returned rather than thrown.
        AllExit:
            if (sErrMess != "")
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErrMess;
        }

        /// <summary>
        /// Runs "reset scope" and then "include blocks all" on the model's simulator, so every
        /// block is back in scope. The reset must come first. Plus-type models run the commands
        /// once on SimEng; full and partial HEO models run them on each top-level subflowsheet. Any
        /// other model type does nothing and returns "".
        /// </summary>
        public static string ReInclude(IEngModel xModel)
        {
            string sErrMess = "";
            try
            {
                if (xModel.IsAPlusModel)
                {
                    sErrMess = APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng,
                        "reset scope");
                    if (sErrMess != "")
                    {
                        // A failed reset skips the include, so the model is never left half
                        // re-included by a second command.
                        goto HandleErrorAndExit;
                    }
                    sErrMess = APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng,
                        "include blocks all");
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                }
                else if (xModel.ModelType == AOLConstants.MODELTYPE_HEO_FULL
                        || xModel.ModelType == AOLConstants.MODELTYPE_HEO_PARTIAL
                )
                {
                    sErrMess = ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(xModel,
                        "reset scope");
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                    sErrMess = ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(xModel,
                        "include blocks all");
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
        HandleErrorAndExit:
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErrMess;
        }

        /// <summary>
        /// Prepares per-case logging: an optional journal file with header comments, then the
        /// history device files. ACM/AMR and AU models skip all of it and return 0. Journal device
        /// failure returns -1 and history device failure returns -2; both are logged rather than
        /// thrown. Other errors are thrown with the routine name attached.
        /// </summary>
        public static int InitializeLogging(IEngModel xModel, short iCaseNo)
        {
            string sErrMess = "";
            int ostat = 0;
            string sSolStatusCR = "";
            string sSolModeForSetHistoryDeviceDvrFileName = "";
            string sJouFile;
            string sJouComment = "";

            try
            {
                if (xModel.IsACMAMRModel || xModel.IsAUModel)
                {
                    goto DoneWithoutError;
                }
                // The case is looked up by its number as a string. A missing case throws and ends
                // up rethrown.
                RTOCase xRTOCase = (RTOCase)xModel.RTOCaseCol[iCaseNo.ToString()];
                if (xModel.IsAPlusModel)
                {
                    // For Plus models the solution-mode text computed here is reused later, both
                    // in the journal header and in the history file name.
                    FileFolderUtils.GetSolModeStr(xRTOCase.SolMode, xRTOCase.CaseFlag,
                        out sSolModeForSetHistoryDeviceDvrFileName, out sSolStatusCR);
                }
                else if (xModel.ModelType == AOLConstants.MODELTYPE_HEO_FULL)
                {
                    // Will not yet be able to write particular
                    // .jou and .itr for each Sm_iPCntl.
                }

                sJouFile = xRTOCase.JouFile;

                // An empty JouFile means no journal is written, but history devices are still set
                // below.
                if (sJouFile != "")
                {
                    // The journal device is set first; level and comments depend on it.
                    sErrMess = SetJournalDeviceToFile(xModel, sJouFile);
                    if (sErrMess != "")
                    {
                        ostat = -1;
                        MessageUtils.LogMessageToEngineLog(
                            AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ProblemInitializingJournalDevice +
                                AOLConstants.vbCrLf + sErrMess,
                            true
                        );
                        // The message is cleared so the failure returns -1 instead of being
                        // thrown.
                        sErrMess = "";
                        goto HandleErrorAndExit;
                    }
                    SetJournalLevel(xModel);
                    sErrMess = JournalComment(xModel, "--");
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                    if (xModel.IsAPlusModel)
                    {
                        // The Plus header carries the solution status text, while the HEO header
                        // carries the case number instead. Other model types get an empty comment.
                        sJouComment = "-- " + AOLConstants.AOL_NAME + " " +
                            sSolStatusCR + " case " +
                            AOLTime.AOLTimeStamp() + " --";
                    }
                    else if (xModel.ModelType == AOLConstants.MODELTYPE_HEO_FULL
                      || xModel.ModelType == AOLConstants.MODELTYPE_HEO_PARTIAL)
                    {
                        sJouComment = "-- " + AOLConstants.AOL_NAME + " " +
                            " case " + iCaseNo.ToString() + " " +
                            AOLTime.AOLTimeStamp() + " --";
                    }
                    sErrMess = JournalComment(xModel, sJouComment);
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                    if (xModel.ModelType == AOLConstants.MODELTYPE_HEO_FULL
                        || xModel.ModelType == AOLConstants.MODELTYPE_HEO_PARTIAL)
                    {
                        // HEO journals also list every solution-mode file name, prefixed with "--
                        // ", between the header and the closing "--" line.
                        sErrMess = PrintAllSolutionModeFileNames(xModel, xRTOCase, "-- ", true, false);
                        if (sErrMess != "")
                        {
                            goto HandleErrorAndExit;
                        }
                    }
                    sErrMess = JournalComment(xModel, "--");
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                }
                if (xModel.IsAPlusModel)
                {
                    // Plus models get a single history file named from the solution status plus
                    // DOT_ITR. A non-zero return gives -2 without a thrown exception.
                    if (SetHistoryDeviceDvr(xModel,
                        sSolStatusCR + AOLConstants.DOT_ITR,
                        sSolStatusCR
                    ) != 0)
                    {
                        ostat = -2;
                        MessageUtils.LogMessageToEngineLog(
                            AppContentBase.m_fnEngine,
                            AOLLocalization.Properties.Resources.ProblemSettingHistoryDevice,
                            true
                        );
                        goto HandleErrorAndExit;
                    }
                }
                else if (xModel.ModelType == AOLConstants.MODELTYPE_HEO_FULL
                    || xModel.ModelType == AOLConstants.MODELTYPE_HEO_PARTIAL
                )
                {
                    List<Int16> iaSolMode;
                    // The HEO solution mode is turned into a list that is read by subflowsheet
                    // index. It therefore needs at least as many entries as
                    // HEOTopLevelSubflowsheetList.
                    sErrMess = HEOSolModeToOOMFSolMode(xModel, xRTOCase.HEOSolMode, out iaSolMode);
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                    for (int ix = 0; ix < xModel.HEOTopLevelSubflowsheetList.Count; ix++)
                    {
                        FileFolderUtils.GetSolModeStr(iaSolMode[ix], xRTOCase.CaseFlag,
                                            out sSolModeForSetHistoryDeviceDvrFileName, out sSolStatusCR);
                        // Each subflowsheet gets its own history file. For example, status text X
                        // and subflowsheet S1 give X_S1 followed by DOT_ITR.
                        string sNextBaseFileName = sSolStatusCR + "_" + xModel.HEOTopLevelSubflowsheetList[ix] + AOLConstants.DOT_ITR;

                        sErrMess = SetHistoryDeviceDvrForHEOSubflowsheet(xModel, xModel.HEOTopLevelSubflowsheetList[ix],
                                            sNextBaseFileName, sSolStatusCR);
                        if (sErrMess != "")
                        {
                            ostat = -2;
                            AOLUtils.MessageUtils.LogMessageToEngineLog(
                                AppContentBase.m_fnEngine,
                                sErrMess,
                                true
                            );
                            // The detailed message is logged and cleared so that the generic
                            // message follows and -2 is returned rather than an exception.
                            sErrMess = "";
                            AOLUtils.MessageUtils.LogMessageToEngineLog(
                                AppContentBase.m_fnEngine,
                                AOLLocalization.Properties.Resources.ProblemSettingHistoryDevice,
                                true
                            );
                            goto HandleErrorAndExit;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
        HandleErrorAndExit:
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
        // Early-exit target for model types that have no logging to initialize; it skips error
        // handling and returns 0.
        DoneWithoutError:
            return ostat;
        }

        /// <summary>
        /// Finds the DLOPT file named in a DEF file. If the DEF file is missing, the result is ""
        /// with no error. An unreadable or empty DEF file throws. Lines are trimmed and
        /// upper-cased, text after "#" is dropped, and lines matching the DLOPT* pattern give the
        /// text after their first colon as a path. Each matching line overwrites the earlier
        /// result, so the last one decides. A matching line whose file cannot be found resets the
        /// result to "".
        /// </summary>
        public static string IdentifyDLOPTFile(string sModelPath, string sDEFFile)
        {
            string sErrMess = "";
            string sDLOpTFile = "";
            try
            {
                if (File.Exists(sDEFFile))
                {
                    // Level 3 and above adds trace messages for each step.
                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.DEFFileWASFound, sDEFFile), true);
                    }
                    // GetFileContent returning false is reported as a missing file.
                    if (!FileFolderUtils.GetFileContent(sDEFFile, out string sContent))
                    {
                        sErrMess = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sDEFFile);
                        goto HandleErrorAndExit;
                    }
                    sContent = sContent.Trim();
                    if (sContent == "")
                    {
                        sErrMess = string.Format(AOLLocalization.Properties.Resources.FileIsEmpty, sDEFFile);
                        goto HandleErrorAndExit;
                    }
                    // The wildcard "DLOPT*" is turned into a regular expression used for each line
                    // below.
                    sErrMess = StringUtils.FilterToPattern("DLOPT*", out string FilterPattern);
                    if (sErrMess != "")
                    {
                        goto HandleErrorAndExit;
                    }
                    // Lines are split on the newline strings in StringArrayNewLine, and blank
                    // lines are kept.
                    string[] asSplitLine = sContent.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);
                    string sLine;
                    int iPos;
                    int iLen;
                    foreach (string sChar in asSplitLine)
                    {
                        // Upper-casing applies to the whole line, so the returned file path is
                        // upper case as well.
                        sLine = sChar.Trim().ToUpper();
                        // eliminate files commented lines
                        iPos = sLine.IndexOf("#");
                        // A "#" in the first column discards the line.
                        if (iPos == 0)
                        {
                            // blank out the commented line
                            continue;
                        }
                        // A "#" later in the line removes the rest of the line. A line with only
                        // whitespace before the "#" is discarded too.
                        if (iPos > 0)
                        {
                            // trim off all from the command char
                            sLine = sLine.Substring(0, iPos);
                            sLine = sLine.Trim();
                            if (sLine == "")
                            {
                                // we tossed the line as a commented line
                                continue;
                            }
                        }
                        if (Regex.IsMatch(sLine, FilterPattern, RegexOptions.IgnoreCase))
                        {
                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                    " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.DLOPTLine, sLine), true);
                            }
                            iPos = sLine.IndexOf(AOLConstants.COLON);
                            iLen = sLine.Length;
                            // At least three characters must follow the first colon. For example,
                            // "DLOPT:ABC" has length 9 and colon at 5, so 9 > 8 and ABC is taken;
                            // "DLOPT: A" has length 8 and is skipped.
                            if (!((iPos < 0) || (iLen <= (iPos + 3))))
                            {
                                sLine = sLine.Substring(iPos + 1);
                                sLine = sLine.Trim();
                                sDLOpTFile = sLine;
                                if (AppContentBase.m_MessageLevel >= 3)
                                {
                                    AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                        " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.DLOPTFile, sDLOpTFile), true);
                                }
                                // The path is first tried as written, absolute or relative to the
                                // current directory, and only then under sModelPath.
                                if (File.Exists(sDLOpTFile))
                                {
                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                                " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.FileFOUND, sDLOpTFile), true);
                                    }
                                }
                                else
                                {
                                    sDLOpTFile = System.IO.Path.Combine(sModelPath, sDLOpTFile);
                                    if (File.Exists(sDLOpTFile))
                                    {
                                        if (AppContentBase.m_MessageLevel >= 3)
                                        {
                                            AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                                    " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.FileFOUND, sDLOpTFile), true);
                                        }
                                    }
                                    else
                                    {
                                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                            " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.FileIdentifiedButDoesNotExist, sDLOpTFile), true);
                                        // A named but absent file clears the result, even if an
                                        // earlier line had found one.
                                        sDLOpTFile = "";
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            " IdentifyDLOPTFile: " + string.Format(AOLLocalization.Properties.Resources.DEFFileWasNOTFound, sDEFFile), true);
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
        HandleErrorAndExit:
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
            return sDLOpTFile;
        }

        /// <summary>
        /// Resets the watchdog tag's value under key "0" to m_ModelWDogCount. A watchdog id of 0 or
        /// less means no watchdog, and nothing happens. Errors are logged to the engine log and
        /// returned, not thrown.
        /// </summary>
        public static string InitializeModelWatchDogCount(string sModelName, int iWatchDog)
        {
            string sErrMess = "";
            try
            {
                if (iWatchDog > 0)
                {
                    AppContentBase.m_dicTIDTagInEng[iWatchDog.ToString()].ValueObjects["0"].Value =
                        (double)m_ModelWDogCount;
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sErrMess);
            }
            return sErrMess;
        }

        /// <summary>
        /// Returns true when the watchdog tag's value under key "0" has dropped to 0 or below.
        /// EndCycle decrements it on each failed cycle and resets it on each normal one, so with a
        /// start count of 3, three failed cycles in a row make this true. Ids of 0 or less always
        /// give false.
        /// </summary>
        public static bool ShouldReInitializeRTO(int iWatchDog)
        {
            string sErrMess = "";
            ValueObject xValueObject = null;
            bool bResult = false;
            try
            {
                if (iWatchDog > 0)
                {
                    try
                    {
                        // A lookup failure here is logged with a specific message before the outer
                        // handler sees any later error.
                        xValueObject = AppContentBase.m_dicTIDTagInEng[iWatchDog.ToString()].ValueObjects["0"];
                    }
                    catch (Exception ex)
                    {
                        WriteEngineLog(AOLLocalization.Properties.Resources.ErrorEncounteredWhileRetrievingModelWatchdogCountForRTOModel + "\r\n" +
                             ex.Message + "\r\n" + ex.StackTrace
                        );
                    }
                    // The stored value is cast to int before the comparison.
                    if ((int)xValueObject.Value <= 0)
                    {
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sErrMess);
            }
            return bResult;
        }

        /// <summary>
        /// Lowers the watchdog tag's value under key "0" by one after a failed cycle, e.g. 3
        /// becomes 2. Ids of 0 or less do nothing. Errors are logged and returned as text.
        /// </summary>
        public static string OnCycleNonFatalError(int iWatchDog)
        {
            string sErrMess = "";
            int iWDogCount;
            ValueObject xValueObject = null;
            try
            {
                if (iWatchDog > 0)
                {
                    try
                    {
                        xValueObject = AppContentBase.m_dicTIDTagInEng[iWatchDog.ToString()].ValueObjects["0"];
                    }
                    catch (Exception ex)
                    {
                        WriteEngineLog(AOLLocalization.Properties.Resources.ErrorEncounteredWhileRetrievingModelWatchdogCount + "\r\n" +
                             ex.Message + "\r\n" + ex.StackTrace
                        );
                    }
                    iWDogCount = (int)xValueObject.Value;
                    // The decremented count is written back as a float.
                    xValueObject.Value = (float)(iWDogCount - 1);
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sErrMess);
            }
            return sErrMess;
        }

        //----------------------------------------------------------------------------------
        // If "Abnormal" conclusion to Model run (ExitStatus=1 and TAG_SATUS shall go to 15),
        // then do waitwaitwait before ending this thread of the EO.
        // If cmstat or "cycle mode status" is 0, then "Normal" conclusion from last run.
        public static void EndCycle(IEngModel xModel, ref int cmstat, out int ostat)
        {
            // Finishes one model cycle. On a normal end (cmstat 0) it resets the watchdog and
            // signals elapsed time; otherwise it signals the failure status and decrements the
            // watchdog. It then runs CycleCleanup, picks a wait time from the outcome, records run
            // history, and waits for lineout. ostat reports failures; unexpected exceptions are
            // thrown.
            string sErrMess = "";
            int iOstat;
            string sDesc = "";
            string sString = "";

            ostat = 0;
            try
            {
                // OLE Automation dates count days, so this sets the run end time 1000 days ahead.
                m_ModelRunEndTime = DateTime.Now.ToOADate() + 1000.0;
                double xTemp;
                float fIn_Val;
                if (cmstat == 0)
                {
                    InitializeModelWatchDogCount(xModel.ModelName, xModel.WatchDog);
                    // Elapsed time is a difference of OLE Automation dates, so it is in days, not
                    // minutes.
                    fIn_Val = (float)(DateTime.Now.ToOADate() - m_RTOSolution.StartTimeInDateTime.ToOADate());
                    AOLSigIO(2, xModel, "SigApoElapTime", ref fIn_Val, out iOstat);
                }
                else
                {
                    AOLSigIO(2, null, "SigApoStatus", ref m_RTOSolution.FailStatus, out iOstat);
                    OnCycleNonFatalError(xModel.WatchDog);
                }
                // Cleanup runs for normal and failed cycles alike, after the status signals above.
                iOstat = CycleCleanup(xModel, m_RTOSolution.ModelPath);
                // Codes 1020 and -1021 are passed back through both ostat and cmstat. -1021 ends
                // the cycle here, while 1020 continues on to the wait, and the replaced cmstat is
                // what gets recorded as the last run status.
                if (iOstat == 1020 || iOstat == -1021)
                {
                    ostat = iOstat;
                    cmstat = iOstat;
                    if (iOstat == -1021)
                        goto HandleErrorAndExit;
                }
                else if (iOstat != 0)
                {
                    // Any other non-zero cleanup code ends the cycle as CycleCleanupFailed without
                    // waiting.
                    ostat = (int)EOExitStatus.CycleCleanupFailed;
                    MessageUtils.LogMessageToEngineLog(
                        AppContentBase.m_fnEngine,
                        AOLLocalization.Properties.Resources.ProblemCallingCycleCleanup,
                        true
                    );
                    goto HandleErrorAndExit;
                }
                // Three cases pick the wait. An implemented solution waits until m_EndLineOut,
                // converted from days to minutes by 1440. A normal run without implementation
                // waits NonRampWait. A failed run waits FailWaitTime.
                if (m_RTOSolution.SolImplememted != 0)
                {
                    /*
                    We Do Not want to hard-wait or force /wait=time on this thread of the Energy Optimizer
                    or on any AspenPlus model thread because of RTO models that have connected RTO models.
                    Instead, we will use a calculation status tag that invites application level signalling
                    that the RTO model is not accepting calculation requests. The only things that it should
                    accept are sheet recalcs. and then changing the status tag.
                    */
                    xTemp = (m_EndLineOut - DateTime.Now.ToOADate()) * 1440.0;
                    sString = string.Format(AOLLocalization.Properties.Resources.LettingPlantSettleAfterSolutionImplemented, xModel.ModelName);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sString, true);
                    MessageToClientPanels(sString);
                    fIn_Val = (float)RTOSolutionStatus.SolutionImplemented;
                    AOLSigIO(2, null, "SigApoStatus", ref fIn_Val, out iOstat);
                }
                else if (cmstat == 0)
                {
                    xTemp = xModel.NonRampWait;
                    sString = string.Format(AOLLocalization.Properties.Resources.WaitingNonImplementationDelay,xModel.ModelName);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sString, true);
                    MessageToClientPanels(sString);
                    fIn_Val = (float)RTOSolutionStatus.NonImplementaionDelay;
                    AOLSigIO(2, null, "SigApoStatus", ref fIn_Val, out iOstat);
                }
                else  // abnormal, fatal error
                {
                    // Only the failure branch looks up a description of the failure status for the
                    // message; it sends no new status signal.
                    xTemp = xModel.FailWaitTime;
                    AppUtils.ApoSigTxt("SigApoStatus", m_RTOSolution.FailStatus,
                        out sDesc, out iOstat);
                    sString = string.Format(AOLLocalization.Properties.Resources.WaitingAfter, xModel.ModelName,sDesc);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sString, true);
                    MessageToClientPanels(sString);
                }
                sString = string.Format(AOLLocalization.Properties.Resources.WillCheckForSteadyStateInApproximatelyMinutes, 
                    xModel.ModelName, xTemp.ToString("###0.0").PadLeft(5));
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sString, true);

                xModel.MHistory.LastRunStatus = (short)cmstat;
                xModel.MHistory.LastRunCompleted = DateTime.Now;

                if (xModel.RTOCaseCol.Count > 0)
                {
                    // Run length in minutes is measured from the start time of the case stored
                    // under 1 to the completion time just recorded. It is skipped when there are
                    // no cases.
                    xModel.MHistory.LastRunLasted = (int)((xModel.MHistory.LastRunCompleted.ToOADate() - 
                        ((RTOCase)xModel.RTOCaseCol[1]).CaseStartTime) * 1440);
                }

                // A wait of zero or less, for example when m_EndLineOut has already passed, skips
                // lineout and counts as success.
                if (xTemp > 0)
                    AOL_LineOut(xModel, (float)xTemp, out iOstat);
                else
                    iOstat = (int)AOLStatus.AOLSTATUS_OK;
                if (iOstat != (int)AOLStatus.AOLSTATUS_OK)
                {
                    ostat = (int)RTOModelExitStatus.AOL_LineOutFailed;
                    // Do_Err sets the final ostat for a lineout failure.
                    Do_Err(
                        1, (int)RTOModelExitStatus.AOL_LineOutFailed, iOstat,
                        " Problem waiting for lineout", "", out ostat
                    );
                }
            }
            catch (Exception ex)
            {
                sErrMess = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Also reached on the -1021 and cleanup-failure exits. With no message these simply return
        // with the ostat already set.
        HandleErrorAndExit:
            if (sErrMess.Length > 0)
            {
                sErrMess = sErrMess + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrMess);
            }
        }

    }
}
