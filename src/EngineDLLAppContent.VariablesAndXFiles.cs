/*
 * Writes single attributes of equation-oriented variables into a simulation model: upper, lower
 * and step bounds, spec, value and quality. It also saves, updates and restores groups of variable
 * attributes to and from files, including the numbered X files handled by XFileSave and XFileLoad.
 * Each operation branches on the model kind. Models flagged IsAPlusModel go through
 * APServer.SetVarAttr or script commands sent to SimEng, HYSYS and UniSim Design models get script
 * commands per top-level subflowsheet of the CxsCase, and other models use CxsUtils or snapshot
 * routines. Errors travel as message strings ending in a "Routine=" line; some methods return
 * them, while GetVMask, AOLSaveVariables, AOLUpdateVariablesInBaseBaseRefFile and the X-file
 * routines throw them.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Reflection;
using System.Linq;

using System.Data.SqlClient;
using System.Collections.Generic;

using Microsoft.Win32;

using AMONEIMODEL = APSERVERDLLLib;

using AOLUtils;
using AOLDUtilM;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        //  Sets upper bound for EOV
        static public string WriteUpperBound(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, double dVal, string sComment)
        {
            // An empty s2Ret means success, and every early exit jumps to ExitLabel carrying
            // whatever message s2Ret holds at that point.
            string s2Ret = "";

            // liVarSearchType goes to SetVarAttr by ref, so the call may change it, and lsVarIndex
            // is passed as an empty index; both are set again inside the try before use.
            int liVarSearchType = 0;
            string lsVarIndex = "";
            int liRetCode = 0;

            try
            {
                liVarSearchType = 0;
                lsVarIndex = "";

                // A non-empty comment is journaled before anything is written, so a journaling
                // failure leaves the model untouched.
                if (sComment != "")
                {
                    s2Ret = JournalComment(xModel, sComment);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                // Only one branch runs; a model that is neither APlus, HYSYS/UniSim nor ACM/AMR
                // gets no write and the method returns an empty string.
                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The high-bound attribute code tells SetVarAttr to store dVal as the upper
                    // bound; the final integer argument is 0 here, the slot WriteSpec uses for the
                    // spec value.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarSearchType, AOLUtils.AOLConstants.msc_lng_APServerSET_HIGH_BOUND, dVal, lsVarIndex, 0);

                    // Any nonzero SetVarAttr code counts as failure and is formatted into the
                    // localized message.
                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableUpperBound,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    // For HYSYS and UniSim only AMSEO_MEAS variables are written; any other
                    // variable type falls through with no change and no error.
                    if (xVar.VariableType == AOLUtils.VariableTypeEnum.AMSEO_MEAS)
                    {
                        // Turns the display name into the variable name used by the
                        // equation-oriented script; a non-empty result is an error and stops the
                        // write.
                        s2Ret = AOLUtils.NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out string sAPEOName_WROOOT);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }

                        // For name N, dVal 12.5 and units C this builds "N.UPPER = 12.5 {C}"; the
                        // number is formatted with Culture_enUS instead of the current culture.
                        string sCmd = sAPEOName_WROOOT + ".UPPER = " + dVal.ToString(AOLUtils.AOLConstants.Culture_enUS) +
                                      " {" + xVar.UnitsInModel + "}";

                        // The command runs inside the variable's own top-level subflowsheet of the
                        // case.
                        s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sCmd);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                }
                else if (xModel.IsACMAMRModel)
                {
                    // ACM/AMR models set the limit by display name and model units; a returned
                    // message stays in s2Ret and gets the routine suffix below.
                    s2Ret = AOLUtils.CxsUtils.SetAMUpperLimit(xModel.CxsCase, xVar.DisplayName, xVar.UnitsInModel, dVal);
                    if (s2Ret != "")
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception becomes its message plus stack trace, handled like any other
                // error.
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            // Reached both by goto and by falling through, so the suffix below is added exactly
            // once.
            ExitLabel:;

            // A failure gets "\r\nRoutine=" plus the reflected type name and the method signature
            // text from MethodBase.ToString, so logs show which writer failed.
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        //  Sets lower bound for EOV
        static public string WriteLowerBound(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, double dVal, string sComment)
        {
            // Same flow as WriteUpperBound, with the low-bound attribute code and the LOWER script
            // attribute.
            string s2Ret = "";

            int liVarSearchType = 0;
            string lsVarIndex = "";
            int liRetCode = 0;

            try
            {
                liVarSearchType = 0;
                lsVarIndex = "";

                // Journaling comes first; its failure skips the bound write.
                if (sComment != "")
                {
                    s2Ret = JournalComment(xModel, sComment);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The low-bound code makes SetVarAttr store dVal as the lower bound.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarSearchType, AOLUtils.AOLConstants.msc_lng_APServerSET_LOW_BOUND, dVal, lsVarIndex, 0);

                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableLowerBound,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    // Non-AMSEO_MEAS variables on HYSYS or UniSim are left unchanged without an
                    // error.
                    if (xVar.VariableType == AOLUtils.VariableTypeEnum.AMSEO_MEAS)
                    {
                        s2Ret = AOLUtils.NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out string sAPEOName_WROOOT);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }

                        // E.g. "N.LOWER = 0.5 {kg/h}" for dVal 0.5 and units kg/h.
                        string sCmd = sAPEOName_WROOOT + ".LOWER = " + dVal.ToString(AOLUtils.AOLConstants.Culture_enUS) +
                                      " {" + xVar.UnitsInModel + "}";

                        s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sCmd);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                }
                else if (xModel.IsACMAMRModel)
                {
                    // ACM/AMR lower limits go through CxsUtils by display name and model units.
                    s2Ret = AOLUtils.CxsUtils.SetAMLowerLimit(xModel.CxsCase, xVar.DisplayName, xVar.UnitsInModel, dVal);
                    if (s2Ret != "")
                    {
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            // Adds the routine suffix to any message before returning it.
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        //  Sets step bound for EOV
        static public string WriteStepBound(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, double dVal, string sComment)
        {
            // Same flow as the other bound writers, but there is no ACM/AMR branch, so those
            // models return success with nothing written.
            string s2Ret = "";

            int liVarSearchType = 0;
            string lsVarIndex = "";
            int liRetCode = 0;

            try
            {
                liVarSearchType = 0;
                lsVarIndex = "";

                if (sComment != "")
                {
                    s2Ret = JournalComment(xModel, sComment);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The step bound is written with the MOVE_SUPPLIED attribute code.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarSearchType, AOLUtils.AOLConstants.msc_lng_APServerSET_MOVE_SUPPLIED, dVal, lsVarIndex, 0);

                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableStepBound,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    // Only AMSEO_MEAS variables get a STEP command on HYSYS or UniSim.
                    if (xVar.VariableType == AOLUtils.VariableTypeEnum.AMSEO_MEAS)
                    {
                        s2Ret = AOLUtils.NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out string sAPEOName_WROOOT);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }

                        // E.g. "N.STEP = 2 {bar}" for dVal 2 and units bar.
                        string sCmd = sAPEOName_WROOOT + ".STEP = " + dVal.ToString(AOLUtils.AOLConstants.Culture_enUS) +
                                      " {" + xVar.UnitsInModel + "}";

                        s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sCmd);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            if (s2Ret.Length > 0)
            {
                // Adds the routine suffix to any message before returning it.
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        //  Sets spec for a EOV from either HYSYS or CYDAR
        static public string SetHEOVarSpec(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, int iSpec)
        {
            // Used by WriteSpec for HYSYS and UniSim models; it takes the spec as an integer code
            // rather than a keyword.
            string s2Ret = "";

            try
            {
                // A variable that is not AMSEO_MEAS returns an empty string with no change.
                if (xVar.VariableType != VariableTypeEnum.AMSEO_MEAS)
                {
                    goto ExitLabel;
                }

                s2Ret = AOLUtils.NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out string sAPEOName_WROOOT);

                if (s2Ret != "")
                {
                    goto ExitLabel;
                }

                // Maps the integer spec code to the spec keyword of the script language; a code
                // with no mapping returns an error message here.
                s2Ret = AOLUtils.TypeUtils.GetAPEOSpecStringBySpecValue(iSpec, out string sSpec);

                if (s2Ret != "")
                {
                    goto ExitLabel;
                }

                // Unlike the bound commands, the spec command carries no units: "N.SPEC = "
                // followed by the keyword.
                string sSpecCmd = sAPEOName_WROOOT + ".SPEC = " + sSpec;

                s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sSpecCmd);

                if (s2Ret != "")
                {
                    goto ExitLabel;
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            // Checks for a non-empty message before adding the routine suffix, like the other
            // methods.
            if (s2Ret != "")
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        //  Sets spec for a EOV
        static public string WriteSpec(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, Int16 iVal, string sComment)
        {
            string s2Ret = "";
            // liVarIndex goes to SetVarAttr by ref; ldTemp is the double argument, held at 0
            // because a spec carries no real value.
            int liVarIndex = 0;
            string lsVarIndex = "";
            double ldTemp = 0;
            int liRetCode = 0;

            try
            {
                liVarIndex = 0;
                lsVarIndex = "";
                ldTemp = 0;

                // Journals the comment first; a journaling failure stops before the spec is
                // written.
                if (sComment != "")
                {
                    s2Ret = JournalComment(xModel, sComment);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The spec travels in the final integer argument (iVal), not in the double
                    // argument.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarIndex, AOLUtils.AOLConstants.msc_lng_APServerSET_SPEC, ldTemp, lsVarIndex, iVal);

                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableSpec,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    // HYSYS and UniSim delegate to SetHEOVarSpec, which itself ignores variables
                    // that are not AMSEO_MEAS; ACM/AMR and other models get no spec write.
                    s2Ret = SetHEOVarSpec(xModel, xVar, iVal);
                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        //  Sets value of a EOV
        static public string WriteValue(AOLUtils.IEngModel xModel, AOLUtils.AOLVar xVar, double dVal,
            Int16 iQualIn, Int16 iMeasProcFlag, string sComment)
        {
            // Writes the value first and then a quality code; a failure in the value phase skips
            // the quality phase.
            string s2Ret = "";
            // liVarIndex is reused by the quality call, so it receives whatever the first by-ref
            // SetVarAttr call left in it.
            int liVarIndex;
            string lsVarIndex;
            int liRetCode = 0;
            Int16 liQualVal;
            string sVarCmd;
            // Declared outside the branches so the quality command can reuse the name resolved
            // during the value write.
            string sEOVarName = "";

            try
            {
                liVarIndex = 0;
                lsVarIndex = "";

                // A comment is journaled before any write; a journaling failure returns at once.
                if (sComment != "")
                {
                    s2Ret = JournalComment(xModel, sComment);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The estimate attribute code stores dVal as the variable's value; the integer
                    // argument is -1 here.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarIndex, AOLUtils.AOLConstants.msc_lng_APServerSET_ESTIMATE, dVal, lsVarIndex, -1);

                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableValue,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    if (xVar.VariableType == AOLUtils.VariableTypeEnum.AMSEO_MEAS)
                    {
                        // Fills sEOVarName, which the quality step later relies on for AMSEO_MEAS
                        // variables.
                        s2Ret = AOLUtils.NameUtils.GetAPEONameFromHYSYSEOVar(xVar.VariableType, xVar.DisplayName, out sEOVarName);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }

                        // Value commands assign to the bare name with no attribute suffix, e.g. "N
                        // = 40 {C}".
                        sVarCmd = sEOVarName + " = " + dVal.ToString(AOLUtils.AOLConstants.Culture_enUS) +
                                      " {" + xVar.UnitsInModel + "}";

                        s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sVarCmd);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                    else
                    {
                        // Non-AMSEO_MEAS variables on HYSYS or UniSim are written through
                        // WriteValueViaCxs instead of a script command.
                        s2Ret = AOLUtils.CxsUtils.WriteValueViaCxs(xModel, xVar, dVal);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                }
                else
                {
                    // Every model that is neither APlus nor HYSYS/UniSim, ACM/AMR included, goes
                    // through SetValueForAMVariable.
                    s2Ret = SetValueForAMVariable(xModel, xVar, dVal);
                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }

                //  Handles quality
                if (iQualIn == AOLConstants.msc_lng_DATA_QUAL_USERSET)
                {
                    // A user-set quality code is passed through unchanged.
                    liQualVal = iQualIn;
                }
                else if (AOLUtils.QualUtils.GoodQual(iQualIn) != 0)
                {
                    // A nonzero GoodQual result maps the incoming code to the single GOOD code.
                    liQualVal = AOLConstants.msc_lng_DATA_QUAL_GOOD;
                }
                else
                {
                    // A non-good input depends on iMeasProcFlag: 0 gives WARNING and any nonzero
                    // flag gives BAD, so a bad input with flag 1 becomes BAD.
                    if (iMeasProcFlag == 0)
                    {
                        liQualVal = AOLConstants.msc_lng_DATA_QUAL_WARNING;
                    }
                    else
                    {
                        liQualVal = AOLConstants.msc_lng_DATA_QUAL_BAD;
                    }
                }

                // The quality is written only for APlus models and for AMSEO_MEAS variables on
                // HYSYS or UniSim; other models get the value but no quality.
                if (xModel.IsAPlusModel)
                {
                    AMONEIMODEL.IAPServerRte lxAPServer = xModel.APServer;

                    // The quality code travels in the integer argument; dVal is passed again but
                    // the QUALITY attribute code selects what is set.
                    liRetCode = lxAPServer.SetVarAttr(
                        xVar.NameWORoot,
                        ref liVarIndex, AOLUtils.AOLConstants.msc_lng_APServerSET_QUALITY, dVal, lsVarIndex, liQualVal);

                    if (liRetCode != 0)
                    {
                        s2Ret = string.Format(AOLLocalization.Properties.Resources.ReturnedCodeFromM_APServerSetVarAttrWhileSettingVariableQuality,
                            liRetCode.ToString());

                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)AOLUtils.EngModelType.Eng_UNISIM_DESIGN)
                {
                    if (xVar.VariableType == AOLUtils.VariableTypeEnum.AMSEO_MEAS)
                    {
                        // APEOQualInt2C turns the integer quality into the form the script expects
                        // after ".QUALITY = ".
                        sVarCmd = sEOVarName + ".QUALITY = "  + AOLUtils.QualUtils.APEOQualInt2C(liQualVal);

                        s2Ret = AOLUtils.CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, xVar.HEOTopLevelSubflowsheetName, sVarCmd);

                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            if (s2Ret.Length > 0)
            {
                // Adds the routine suffix to any message before returning it.
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        /// <summary>
        /// Turns a mask array into the bracketed attribute list used by the save, update and
        /// restore commands. Only slots equal to exactly 1 count, and the keywords always come out
        /// in the order checked below, whatever order the caller set them in. The array must be
        /// long enough for every mask index constant; a shorter or null array throws, and that is
        /// caught and rethrown below.
        /// </summary>
        static public string GetVMask(int[] arrEOVMask)
        {
            string s2Ret = "";
            string sMask = "";

            List<string> aList = new List<string>();

            try
            {
                // Each slot index comes from an AOLConstants mask constant, and each keyword is
                // the attribute name written into the command text.
                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_NAME] == 1)
                {
                    aList.Add("name");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_TYPE] == 1)
                {
                    aList.Add("physical_type");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_LOW_BOUND] == 1)
                {
                    aList.Add("lower");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_VALUE] == 1)
                {
                    aList.Add("value");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_HIGH_BOUND] == 1)
                {
                    aList.Add("upper");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_SCALE_VALUE] == 1)
                {
                    aList.Add("scale");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_UOM] == 1)
                {
                    aList.Add("uom");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_SPEC] == 1)
                {
                    aList.Add("spec");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_MOVE] == 1)
                {
                    aList.Add("step");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_WEIGHT] == 1)
                {
                    aList.Add("sbweight");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_SHADOW] == 1)
                {
                    aList.Add("shadow");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_STATUS] == 1)
                {
                    aList.Add("active");
                }

                if (arrEOVMask[AOLConstants.msc_lng_VALUE_MASK_QUALITY] == 1)
                {
                    aList.Add("quality");
                }

                // With no slot set the mask is empty, so a command reads e.g. "save variables to"
                // with no attribute list.
                if (aList.Count == 0)
                {
                    sMask = "";
                }
                else
                {
                    // The X-file mask (name, low bound, value, high bound, move, spec) yields "
                    // [name, lower, value, upper, spec, step] "; the surrounding spaces let
                    // callers concatenate it directly between the verb and "to" or "from".
                    sMask = " [" + string.Join(", ", aList) + "] ";
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                // Throws instead of returning the error, so callers receive either a mask string
                // or an exception.
                throw new Exception(s2Ret);
            }

            return sMask;
        }

        /// <summary>
        /// Returns 0 on success and 1 on failure; failures are logged to the engine log instead of
        /// being thrown.
        /// </summary>
        static public int AOLSaveVariablesToBaseBaseRef(AOLUtils.IEngModel xModel, string fName, int[] arrEOVMask)
        {
            string s2Ret = "";
            int liRetCode = 0;

            try
            {
                if (xModel.IsAPlusModel)
                {
                    // AOLSaveVariables returns 0 or throws; a throw is caught below and logged,
                    // giving 1.
                    liRetCode = AOLSaveVariables(xModel, fName, arrEOVMask);
                }
                else
                {
                    if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)EngModelType.Eng_UNISIM_DESIGN)
                    {
                        // The HYSYS routine takes the mask before the file name, the reverse of
                        // the other calls here.
                        s2Ret = AOLSaveVariablesToBaseBaseRefForHYSYS(xModel, arrEOVMask, fName);
                        if (s2Ret != "")
                        {
                            goto ExitLabel;
                        }
                    }
                    else
                    {
                        // A non-empty snapshot result still reaches the check after ExitLabel,
                        // where it is logged and the method returns 1.
                        s2Ret = SaveASnapshot(xModel, fName);
                        if (s2Ret != "")
                        {
                            //  Ignore error.
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;
            
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();

                // The message goes to the engine log and is cleared; the caller sees only the code
                // 1.
                AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                s2Ret = "";
                liRetCode = 1;
            }

            return liRetCode;
        }

        /// <summary>
        /// Builds a "save variables" script command from the mask and file name and runs it on
        /// SimEng; returns 0 or throws.
        /// </summary>
        static public int AOLSaveVariables(AOLUtils.IEngModel xModel, string fName, int[] arrEOVMask)
        {
            string s2Ret = "";
            string sVMask;
            string sCmd;
            int liRetCode = 0;

            try
            {
                // GetVMask may throw; that exception is caught below and rethrown with a second
                // routine suffix.
                sVMask = GetVMask(arrEOVMask);
                // For mask " [name, value] " and file a.var this gives "save variables  [name,
                // value] to \"a.var\"", with the file name quoted so paths with spaces survive.
                sCmd = "save variables " + sVMask + "to \"" + fName + "\"";

                // A non-empty result from the script call is not returned; it is thrown with the
                // routine suffix below.
                s2Ret = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, sCmd);
                if (s2Ret != "")
                {

                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                // Throws, so the return value is always 0 when the method returns normally.
                throw new Exception(s2Ret);
            }

            return liRetCode;
        }

        static public int AOLUpdateVariablesInBaseBaseRefFile(AOLUtils.IEngModel xModel, string fName, int[] arrEOVMask)
        {
            string s2Ret = "";
            string sVMask;
            string sCmd;
            int liRetCode = 0;

            try
            {

                // The mask text and command are built first; only the APlus branch runs sCmd,
                // while the HYSYS branch gets the mask text itself.
                sVMask = GetVMask(arrEOVMask);
                // Same command shape as the save command, with the verb "update".
                sCmd = "update variables " + sVMask + "to \"" + fName + "\"";
                if (xModel.IsAPlusModel)
                {
                    s2Ret = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, sCmd);
                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)EngModelType.Eng_UNISIM_DESIGN)
                {
                    // HYSYS and UniSim receive the already-formatted mask string, not the flag
                    // array.
                    s2Ret = AOLUpdateVariablesInBaseBaseRefFileForHYSYS(xModel, sVMask, fName);
                        
                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }
                else
                {
                    // Other models save a whole snapshot; a non-empty result is not cleared, so it
                    // reaches the check after ExitLabel and is thrown.
                    s2Ret = SaveASnapshot(xModel, fName);
                    if (s2Ret != "")
                    {
                        //  Ignore error.
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                // Any message is rethrown with the routine suffix; the return value is 0 when no
                // exception occurs.
                throw new Exception(s2Ret);
            }

            return liRetCode;
        }

        /// <summary>
        /// Restores variable attributes from a file and returns an error message, empty on success.
        /// </summary>
        static public string AOLRestoreVariablesFromBaseBaseRefFile(AOLUtils.IEngModel xModel, string fName, int[] arrEOVMask)
        {
            string s2Ret = "";

            try
            {
                if (xModel.IsAPlusModel)
                {
                    // APlus models run a "restore variables" script command.
                    s2Ret = AOLRestoreVariables(xModel, fName, arrEOVMask);

                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)EngModelType.Eng_UNISIM_DESIGN)
                {
                    // The HYSYS routine takes the mask before the file name.
                    s2Ret = AOLRestoreVariablesFromBaseBaseRefForHYSYS(xModel, arrEOVMask, fName);
                    if (s2Ret != "")
                    {
                        goto ExitLabel;
                    }
                }
                else
                {
                    // Other models read the snapshot file with the same mask; a non-empty result
                    // is not cleared, so it is returned with the routine suffix.
                    s2Ret = UpdateVariablesFromSnapshotFile(xModel, fName, arrEOVMask);
                    if (s2Ret != "")
                    {
                        //  Ignore error.
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            if (s2Ret.Length > 0)
            {
                // Adds the routine suffix to any message before returning it.
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        /// <summary>
        /// Counterpart of AOLSaveVariables that returns its error message instead of throwing.
        /// </summary>
        static public string AOLRestoreVariables(AOLUtils.IEngModel xModel, string fName, int[] arrEOVMask)
        {
            string s2Ret = "";
            string sVMask;
            string sCmd;


            try
            {
                // A throw from GetVMask is caught below and returned as a message.
                sVMask = GetVMask(arrEOVMask);
                // Uses "from" where the save and update commands use "to", e.g. "restore variables
                // [name] from \"a.var\"".
                sCmd = "restore variables " + sVMask + "from \"" + fName + "\"";

                s2Ret = SimulatorUtils.APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, sCmd);

                if (s2Ret != "")
                {
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            if (s2Ret.Length > 0)
            {
                // Adds the routine suffix to any message before returning it.
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return s2Ret;
        }

        /// <summary>
        /// Saves the variables for X file iFilID. ostat reports the outcome: 0 for success or
        /// skipped, -1 when the write flag cannot be read, -2 when the file name cannot be built,
        /// -4 when the save fails.
        /// </summary>
        static public void XFileSave(AOLUtils.IEngModel xModel, Int16 iFilID, out int ostat)
        {
            string s2Ret = "";
            Int16 liRunMode;
            string fName;
            int liXFile;
            List<string> aXFileList;

            // The fixed 15 slots assume every mask index constant is below 15.
            int[] iMask = new int[15];

            ostat = 0;

            try
            {
                // X-file access must be 1; any other value skips the save and leaves ostat at 0.
                if (m_XFileAccess != 1)
                {
                    goto ExitLabel;
                }

                // Reads the run mode for this file ID and a status; a nonzero status means the
                // flag could not be read.
                GetXFileWriteFlag(xModel, iFilID, out liRunMode, out liXFile);
                if (liXFile != 0)
                {
                    ostat = -1;
                    AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, 
                        string.Format(AOLLocalization.Properties.Resources.ProblemGettingXFileWriteFlagFor, iFilID.ToString()), true);
                    goto ExitLabel;
                }

                // Run mode 0 means this file is not written at this point, and that is not an
                // error.
                if (liRunMode == 0)
                {
                    goto ExitLabel;
                }

                // Clears every slot before the chosen attributes are set.
                for (Int32 i = 0; i < iMask.Length; i++)
                {
                    iMask[i] = 0;
                }

                // Saves name, bounds, value, move and spec; XFileLoad uses the same set but
                // includes spec only when the model asks for it.
                iMask[AOLConstants.msc_lng_VALUE_MASK_NAME] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_LOW_BOUND] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_VALUE] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_HIGH_BOUND] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_MOVE] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_SPEC] = 1;

                if (xModel.IsAPlusModel)
                {
                    // The file name depends on the file ID and on the SolMode of the base, min and
                    // max cases in RTOCaseCol, which the casts expect to be RTOCase objects.
                    AOLUtils.FileFolderUtils.XFileName(iFilID,
                       ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).SolMode,
                       ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).SolMode,
                       ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).SolMode,
                       "",
                       out fName, out liXFile);

                    if (liXFile != 0)
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.ProblemGettingXFileNameFor, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    // AOLSaveVariables throws on failure; the catch below rethrows with this
                    // routine's suffix.
                    AOLSaveVariables(xModel, fName, iMask);

                    if (liXFile != 0)
                    {
                        ostat = -4;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.ProblemSavingXFile, fName), true);
                        goto ExitLabel;
                    }

                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)EngModelType.Eng_UNISIM_DESIGN)
                {
                    // HYSYS and UniSim get one file name per top-level subflowsheet, chosen from
                    // the cases' HEOSolMode; both the status and the message are checked.
                    s2Ret = XFileNamesForHYSYS(xModel, iFilID, ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).HEOSolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).HEOSolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).HEOSolMode,
                        "",
                        out aXFileList, out liXFile);


                    if (liXFile != 0)
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                        string.Format(AOLLocalization.Properties.Resources.ProblemGettingXFileNameFor, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    if (s2Ret != "")
                    {
                        s2Ret = "";
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.ProblemGettingXFileNameFor, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    // aXFileList is indexed in step with HEOTopLevelSubflowsheetList, so it must
                    // hold at least one name per subflowsheet.
                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        s2Ret = AOLSaveVariablesForHEOSubflowsheet(xModel, xModel.HEOTopLevelSubflowsheetList[i], iMask, aXFileList[i]);

                        // The first failing subflowsheet stops the loop; subflowsheets before it
                        // have already been saved.
                        if (s2Ret != "")
                        {
                            ostat = -4;
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                            s2Ret = "";
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                string.Format(AOLLocalization.Properties.Resources.ProblemSavingXFile, aXFileList[i]), true);
                            goto ExitLabel;
                        }
                    }
                }
                else
                {
                    // Other models save a snapshot whose name comes from the same file ID and case
                    // SolModes.
                    s2Ret = GetAMSnapshotName(iFilID, ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).SolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).SolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).SolMode,
                        "",
                        out fName);

                    if (s2Ret != "")
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";
                        goto ExitLabel;
                    }

                    // A snapshot failure is logged with ostat -4 and not thrown, since s2Ret is
                    // cleared.
                    s2Ret = SaveASnapshot(xModel, fName);
                    if (s2Ret != "")
                    {
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";

                        ostat = -4;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.ProblemSavingSnapshot, fName), true);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception becomes a message that is rethrown below with the routine suffix.
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

            ExitLabel:;

            // Any message still in s2Ret at this point is thrown; ostat keeps whatever value it
            // had been given.
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                throw new Exception(s2Ret);
            }
        }

        /// <summary>
        /// Loads X file iFilID back into the model with the same ostat codes as XFileSave, except
        /// that -1 is never set and no access flag or run mode is checked.
        /// </summary>
        static public void XFileLoad(AOLUtils.IEngModel xModel, Int16 iFilID, out int ostat)
        {
            string s2Ret = "";
            string fName = "";
            List<string> aXFileList;
            int liXFile;

            // The fixed 15 slots assume every mask index constant is below 15.
            int[] iMask = new int[15];
            ostat = 0;

            try
            {
                liXFile = 0;

                for (Int32 i = 0; i < iMask.Length; i++)
                {
                    iMask[i] = 0;
                }

                iMask[AOLConstants.msc_lng_VALUE_MASK_NAME] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_LOW_BOUND] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_VALUE] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_HIGH_BOUND] = 1;
                iMask[AOLConstants.msc_lng_VALUE_MASK_MOVE] = 1;
                // Spec is restored only when the model sets IncludeSPECWhenLoadXFileForFullCase,
                // so by default loading leaves the current specs in place.
                if (xModel.IncludeSPECWhenLoadXFileForFullCase)
                {
                    iMask[AOLConstants.msc_lng_VALUE_MASK_SPEC] = 1;
                }

                if (xModel.IsAPlusModel)
                {
                    // The file name is built exactly as XFileSave builds it, so a load reads the
                    // file saved under the same ID and case SolModes.
                    AOLUtils.FileFolderUtils.XFileName(iFilID,
                    ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).SolMode,
                    ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).SolMode,
                    ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).SolMode,
                    "",
                    out fName, out liXFile);

                    if (liXFile != 0)
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, 
                            string.Format(AOLLocalization.Properties.Resources.XFileLoadProblemGettingXFileNameForID, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    // AOLRestoreVariables returns its error rather than throwing, so the message
                    // is logged here with ostat -4.
                    s2Ret = AOLRestoreVariables(xModel, fName, iMask);
                    if (s2Ret != "")
                    {
                        ostat = -4;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.XFileLoadProblemRestoringXFile, fName), true);
                        goto ExitLabel;
                    }
                }
                else if (xModel.ModelType == (int)AOLUtils.EngModelType.Eng_HYSYS || xModel.ModelType == (int)EngModelType.Eng_UNISIM_DESIGN)
                {
                    // One file per top-level subflowsheet, named from the cases' HEOSolMode as in
                    // XFileSave.
                    s2Ret = XFileNamesForHYSYS(xModel, iFilID, ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).HEOSolMode,
                         ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).HEOSolMode,
                         ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).HEOSolMode,
                         "",
                         out aXFileList, out liXFile);

                    if (liXFile != 0)
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.XFileLoadProblemGettingXFileNameForID, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    if (s2Ret != "")
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                            string.Format(AOLLocalization.Properties.Resources.XFileLoadProblemGettingXFileNameForID, iFilID.ToString()), true);
                        goto ExitLabel;
                    }

                    // Restores each subflowsheet from the file at the same index; the first
                    // failure stops the loop and leaves earlier ones restored.
                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        s2Ret = AOLRestoreVariablesForHEOSubflowsheet(xModel, xModel.HEOTopLevelSubflowsheetList[i], iMask, aXFileList[i]);
                        if (s2Ret != "")
                        {
                            ostat = -4;
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                            s2Ret = "";
                            AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine,
                                string.Format(AOLLocalization.Properties.Resources.XFileLoadProblemRestoringXFile, aXFileList[i]), true);
                            goto ExitLabel;
                        }
                    }
                }
                else
                {
                    // Other models locate the snapshot by the same file ID and case SolModes.
                    s2Ret = GetAMSnapshotName(iFilID, ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_BASE_ORD]).SolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MIN_ORD]).SolMode,
                        ((RTOCase)xModel.RTOCaseCol[AOLConstants.msc_lng_MAX_ORD]).SolMode,
                        "",
                        out fName);

                    if (s2Ret != "")
                    {
                        ostat = -2;
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";
                        goto ExitLabel;
                    }

                    // Copies values and specs from the result named by the snapshot file name
                    // without its extension, e.g. "X1" for "X1.snp".
                    s2Ret = CopyValuesSpecsFromResult(xModel, Path.GetFileNameWithoutExtension(fName), iMask);
                    if (s2Ret != "")
                    {
                        // ostat becomes -4 and the message is logged, but s2Ret is cleared, so
                        // nothing is thrown.
                        ostat = -4;
                        //  Ignore if snapshot file is not there, it may just be a temporatory condition.
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, s2Ret, true);
                        s2Ret = "";
                    }
                }
            }
            catch (Exception e)
            {
                s2Ret = e.Message + "\r\n" + e.StackTrace;
            }

        ExitLabel:;

            // Any message still in s2Ret here, such as an exception caught above, is thrown with
            // the routine suffix.
            if (s2Ret.Length > 0)
            {
                s2Ret = s2Ret + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();

                throw new Exception(s2Ret);
            }
        }
    }
}
