/*
 * Fills each ramp variable of an engine model with the live tag values, unit-converted values,
 * quality flags and on/off states that ramp implementation needs. The work is done by one static
 * method, ImpGet, in two passes over xModel.RmpCol. The first pass runs only on a full fetch: it
 * loads ramp parameters, reads the implementation input list, evaluates formulas, then reads
 * targets, start positions, setpoints, high/low limits, move times and step bounds. A read that is
 * not a full fetch only refreshes the input list and formulas. The second pass then computes upper
 * and lower bounds, the control and optimisation states and the last-run time stamps. Both passes
 * read tags through the shared dictionaries m_dicVIDVar and m_dicTIDTagInEng. A bad value or bad
 * quality clears the variable's VarOK flag, while any exception or leftover error text ends the
 * call with a thrown Exception.
 */
using System;
using System.Reflection;
using AOLUtils;
using AOLLocalization.Properties;

namespace AOLEngineDLL
{

    //The AppContent class contains shared application-level data and properties
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Reads one model's ramp data for phase iPhase; bCheck is only passed through to ImpPrm.
        /// ostat stays 0 on success. On a ramp-parameter load failure it is the sign of ImpPrm's
        /// status: -1 for a negative status, 1 for a positive one. It is -40 when the full-fetch
        /// list read returns a nonzero status and -41 when the partial read does. Per-variable
        /// problems never change ostat; they only clear RampVar.VarOK.
        /// </summary>
        public static void ImpGet(IEngModel xModel, Int16 iPhase, Boolean bFullFetch, Boolean bCheck, out Int32 ostat)
        {
            // stemp carries error text through the whole method. It must be empty again when the
            // method finishes, because any text left in it is turned into a thrown Exception at
            // the end.
            String stemp = "";
            Int32 istatImpPrm = 0;
            Int32 istatParamRead = 0;
            // ostat must be assigned before the try block because it is an out parameter and the
            // method can still leave through the final throw.
            ostat = 0;
            try
            {
                Int32 iTID;
                Single fVal;
                Int16 iData;
                Int16 iQual;
                Single tVal;
                Single fRohoNumb2;
                Boolean bReadOK = true;
                // Every variable starts each call as OK, so a VarOK of false afterwards reflects
                // only problems found during this call.
                foreach (RampVar xModelRampVar in xModel.RmpCol)
                {
                    xModelRampVar.VarOK = true;
                }
                // Only a full fetch reloads ramp parameters and runs the first pass; without it,
                // the fields set in that pass keep whatever values the RampVar objects already
                // hold.
                if (bFullFetch)
                {
                    ImpPrm(xModel, bCheck, out istatImpPrm);
                    if (istatImpPrm != 0)
                    {
                        // Reduces the status to its sign, for example -7 gives 7 / -7 = -1 and 3
                        // gives 3 / 3 = 1. This branch only runs for a nonzero status, so the
                        // division cannot be by zero.
                        ostat = Math.Abs(istatImpPrm) / istatImpPrm;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Resources.ERRORGettingRampDBParameters, true);
                        bReadOK = false;
                    }
                    else if (xModel.RmpCol.Count <= 0)
                    {
                        // An empty ramp collection skips all reads and the second pass but leaves
                        // ostat at 0, so the caller sees no error.
                        bReadOK = false;
                    }
                    else
                    {
                        // Reads the implementation input list with the ImpInputList messages. Its
                        // status goes to istatParamRead and its returned text goes to stemp.
                        stemp = GetCIMIOList(3, m_IMPLRD_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLRD, Resources.ErrorReadingImpInputListReturnedCode, Resources.NonfatalErrorReadingImpInputListReturnedCode, Resources.ThereWasErrorResolvingImpInputList, m_IMPLRD_RL_Failed, out istatParamRead);
                        // Returned text alone sets no ostat, but it stays in stemp and makes the
                        // method throw at the end. A nonzero status alone sets ostat to -40 and
                        // skips the rest without throwing.
                        if (stemp != "" || istatParamRead != 0)
                        {
                            if (istatParamRead != 0)     //  Severe error.
                                ostat = -40;
                            String.Format(Resources.ErrorReadingImpInputListReturnedCode, istatParamRead.ToString());
                            bReadOK = false;
                        }
                        else
                        {
                            // Formulas are evaluated only after a successful list read and before
                            // any tag value is read in the loop below.
                            FormulaUtils.CheckAOLExcel();
                            EvaluateAllFormula("0", AppContentBase.m_fnEngine);

                            foreach (RampVar xModelRampVar in xModel.RmpCol)
                            {
                                // Each ramp variable is matched to its AOLVar by VarID as a string
                                // key. A missing key, here or in m_dicTIDTagInEng below, raises an
                                // exception that ends the whole call rather than just failing this
                                // variable.
                                AOLVar xAOLVar = m_dicVIDVar[xModelRampVar.VarID.ToString()];

                                // Outside the ini phase, the target value comes from the tag whose
                                // ID is RTOResultsValue. It is stored in RTOResultsVal after unit
                                // conversion.
                                if (iPhase != (Int16)Phase.ini)
                                {
                                    iTID = xAOLVar.RTOResultsValue;
                                    ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                    iQual = xValueObject1.Status;
                                    fVal = (float)xValueObject1.Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                    // UnitConversion returns an empty string on success. On
                                    // failure the message is logged, VarOK is cleared and the
                                    // target field keeps its previous value.
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        // Clearing stemp after logging keeps a per-variable
                                        // conversion error from turning into the exception thrown
                                        // at the end of the method.
                                        stemp = "";
                                    }
                                    else
                                        xModelRampVar.RTOResultsVal = fRohoNumb2;

                                    // Any GoodQual result other than 1 counts as bad quality. Bad
                                    // quality is logged and marks the variable not OK, but the
                                    // converted value is still stored.
                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.TargetValueBadFor, xAOLVar.NameWORoot) + " " +
                                            Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                        xModelRampVar.VarOK = false;
                                    }
                                }

                                // A StartPos tag ID of zero or less means no start-position tag is
                                // configured, and the block is skipped.
                                iTID = xAOLVar.StartPos;
                                if (iTID > 0)
                                {
                                    ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                    iQual = xValueObject1.Status;
                                    fVal = (float)xValueObject1.Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        stemp = "";
                                    }
                                    else
                                        xModelRampVar.StartPosVal = fRohoNumb2;

                                    // StartPosQual holds the raw tag status and is set even when
                                    // unit conversion failed. For non-ini phases it may later be
                                    // overwritten with 0 or 1 by the start-of-move selection
                                    // below.
                                    xModelRampVar.StartPosQual = iQual;
                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.StartPositionValueBadFor, xAOLVar.DisplayName), true);
                                        xModelRampVar.VarOK = false;
                                    }
                                }

                                // Ramp type 1 reads the setpoint tag. In the ini phase the value
                                // and status go to IniSPVal/IniSPQual, and otherwise to
                                // SPVal/SPQual. This block stores the status but does not log bad
                                // quality or clear VarOK for it.
                                if (xModelRampVar.RampType == 1)
                                {
                                    TagInEng xTagNameClass = m_dicTIDTagInEng[xAOLVar.SetPoint.ToString()];
                                    if (iPhase == (Int16)Phase.ini)
                                    {
                                        fVal = (Single)xTagNameClass.ValueObjects["0"].Value;
                                        stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTagNameClass, xAOLVar, fVal, out fRohoNumb2);
                                        if (stemp != "")
                                        {
                                            xModelRampVar.VarOK = false;
                                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                            stemp = "";
                                        }
                                        else
                                            xModelRampVar.IniSPVal = fRohoNumb2;

                                        iQual = xTagNameClass.ValueObjects["0"].Status;
                                        xModelRampVar.IniSPQual = iQual;
                                    }
                                    else
                                    {
                                        fVal = (Single)xTagNameClass.ValueObjects["0"].Value;
                                        stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTagNameClass, xAOLVar, fVal, out fRohoNumb2);
                                        if (stemp != "")
                                        {
                                            xModelRampVar.VarOK = false;
                                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                            stemp = "";
                                        }
                                        else
                                            xModelRampVar.SPVal = fRohoNumb2;

                                        iQual = xTagNameClass.ValueObjects["0"].Status;
                                        xModelRampVar.SPQual = iQual;
                                    }
                                }

                                // Ramp types 2 and 4 read the DMCHigh tag; the phase decides
                                // whether the initial or the current high field receives the
                                // converted value.
                                if (xModelRampVar.RampType == 2
                                    || xModelRampVar.RampType == 4)
                                {
                                    iTID = xAOLVar.DMCHigh;
                                    ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                    iQual = xValueObject1.Status;
                                    fVal = (float)xValueObject1.Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        stemp = "";
                                    }
                                    else
                                    {
                                        if (iPhase == (Int16)Phase.ini)
                                            xModelRampVar.IniDMCHighVal = fRohoNumb2;
                                        else
                                            xModelRampVar.DMCHighVal = fRohoNumb2;
                                    }

                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialSetpointHiValueBadFor, xAOLVar.NameWORoot) + " " +
                                            Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                        xModelRampVar.VarOK = false;
                                    }                                 
                                }

                                // Ramp types 3 and 4 read the DMCLow tag, so type 4 gets both
                                // limits in this pass.
                                if (xModelRampVar.RampType == 3 
                                    || xModelRampVar.RampType == 4)
                                {
                                    iTID = xAOLVar.DMCLow;
                                    ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                    iQual = xValueObject1.Status;
                                    fVal = (float)xValueObject1.Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        stemp = "";
                                    }
                                    else
                                    {
                                        if (iPhase == (Int16)Phase.ini)
                                            xModelRampVar.IniDMCLowVal = fRohoNumb2;
                                        else
                                            xModelRampVar.DMCLowVal = fRohoNumb2;
                                    }

                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialSetpointLoValueBadFor, xAOLVar.NameWORoot) + " " +
                                            Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                        xModelRampVar.VarOK = false;
                                    }
                                }


                                // Outside the ini phase, each variable gets a move start position
                                // and a MoveStart code naming its source. For a successful read
                                // StartPosQual is 0. The cases are StartPos "SPOS", setpoint "SP
                                // ", DMCHigh "SPHI", DMCLow "SPLO" or "UNDEF".
                                if (iPhase != (Int16)Phase.ini)
                                {
                                    if (xModelRampVar.RampType == 1)
                                    {
                                        // For type 1, the StartPos tag takes precedence over the
                                        // setpoint only when the model sets ImplSPFromStart to 1
                                        // and a StartPos tag is configured.
                                        if (xModel.ImplSPFromStart == 1 && xAOLVar.StartPos > 0)
                                        {
                                            fVal = (Single)m_dicTIDTagInEng[xAOLVar.StartPos.ToString()].ValueObjects["0"].Value;
                                            stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[xAOLVar.StartPos.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                            if (stemp != "")
                                            {
                                                xModelRampVar.VarOK = false;
                                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                                stemp = "";
                                            }
                                            else
                                            {
                                                xModelRampVar.StartPosVal = fRohoNumb2;
                                                xModelRampVar.MoveStart = "SPOS";
                                                xModelRampVar.StartPosQual = 0;
                                            }
                                        }
                                        else
                                        {
                                            iTID = xAOLVar.SetPoint;
                                            TagInEng xTagNameClass = m_dicTIDTagInEng[iTID.ToString()];

                                            iQual = xTagNameClass.ValueObjects["0"].Status;
                                            // The setpoint is used only if its quality is good and
                                            // either ImplSPFromStart is 0 or the model's
                                            // DefLoopStart is the sp option. For example,
                                            // ImplSPFromStart 1 with no StartPos tag and a
                                            // different DefLoopStart falls through to UNDEF even
                                            // with good setpoint quality.
                                            if (QualUtils.GoodQual(iQual) == 1
                                                && (xModel.ImplSPFromStart == 0 || xModel.DefLoopStart == Convert.ToInt16(DynamicParams.DefLoopStartOptions.sp)))
                                            {
                                                fVal = (Single)xTagNameClass.ValueObjects["0"].Value;
                                                stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTagNameClass, xAOLVar, fVal, out fRohoNumb2);
                                                if (stemp != "")
                                                {
                                                    xModelRampVar.VarOK = false;
                                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                                    stemp = "";
                                                }
                                                else
                                                {
                                                    xModelRampVar.StartPosVal = fRohoNumb2;
                                                    xModelRampVar.MoveStart = "SP  ";
                                                    xModelRampVar.StartPosQual = 0;
                                                }
                                            }
                                            else
                                            {
                                                // The undefined start is recorded as StartPosQual 1
                                                // with the -9999 marker value.
                                                xModelRampVar.StartPosQual = 1;
                                                xModelRampVar.StartPosVal = -9999.0F;
                                                xModelRampVar.MoveStart = "UNDEF";

                                                // An undefined start is an error only when the
                                                // variable obeys a configured step bound or has a
                                                // positive ImplPeriod. In every other case UNDEF is
                                                // accepted without clearing VarOK.
                                                if ((xModelRampVar.StepBoundTID > 0 && xAOLVar.ObeyStepBoundOnImpl != 0) || (xAOLVar.ImplPeriod > 0))
                                                {
                                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialSetpointValueBadFor, xAOLVar.DisplayName), true);
                                                    xModelRampVar.VarOK = false;
                                                }
                                            }
                                        }
                                    }
                                    else if (xModelRampVar.RampType == 2)
                                    {
                                        // Type 2 starts its move from the converted DMCHigh value.
                                        fVal = (Single)m_dicTIDTagInEng[xAOLVar.DMCHigh.ToString()].ValueObjects["0"].Value;
                                        stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[xAOLVar.DMCHigh.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                        if (stemp != "")
                                        {
                                            xModelRampVar.VarOK = false;
                                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                            stemp = "";
                                        }
                                        else
                                        {
                                            xModelRampVar.StartPosVal = fRohoNumb2;
                                            xModelRampVar.MoveStart = "SPHI";
                                            xModelRampVar.StartPosQual = 0;
                                        }
                                    }
                                    else if (xModelRampVar.RampType == 3)
                                    {
                                        // Type 3 starts its move from the converted DMCLow value.
                                        fVal = (Single)m_dicTIDTagInEng[xAOLVar.DMCLow.ToString()].ValueObjects["0"].Value;
                                        stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[xAOLVar.DMCLow.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                        if (stemp != "")
                                        {
                                            xModelRampVar.VarOK = false;
                                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                            stemp = "";
                                        }
                                        else
                                        {
                                            xModelRampVar.StartPosVal = fRohoNumb2;
                                            xModelRampVar.MoveStart = "SPLO";
                                            xModelRampVar.StartPosQual = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Any other ramp type, including 4, starts from the
                                        // StartPos tag. This read does not check whether StartPos
                                        // is greater than zero.
                                        fVal = (Single)m_dicTIDTagInEng[xAOLVar.StartPos.ToString()].ValueObjects["0"].Value;
                                        stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[xAOLVar.StartPos.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                        if (stemp != "")
                                        {
                                            xModelRampVar.VarOK = false;
                                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                            stemp = "";
                                        }
                                        else
                                        {
                                            xModelRampVar.StartPosVal = fRohoNumb2;
                                            xModelRampVar.MoveStart = "SPOS";
                                            xModelRampVar.StartPosQual = 0;
                                        }
                                    }

                                    // A stored start position equal to -9999 is always flagged
                                    // with quality 1, whichever branch set it. This covers a value
                                    // that was already -9999 when a conversion failed.
                                    if (xModelRampVar.StartPosVal == -9999.0F)
                                        xModelRampVar.StartPosQual = 1;

                                    // Get move time.
                                    iTID = xAOLVar.RTOResultsMove;
                                    // The tag ID comes from the AOLVar's RTOResultsMove, while the
                                    // converted value is written to the RampVar field of the same
                                    // name.
                                    ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                    iQual = xValueObject1.Status;
                                    fVal = (float)xValueObject1.Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out fRohoNumb2);
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        stemp = "";
                                    }
                                    else
                                        xModelRampVar.RTOResultsMove = fRohoNumb2;

                                    // Check for bad quality flags
                                    iQual = m_dicTIDTagInEng[xAOLVar.RTOResultsMove.ToString()].ValueObjects["0"].Status;
                                    // The status checked here is read a second time from the tag's
                                    // value object by the same ID, after conversion.
                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialMoveValueBadFor, xAOLVar.NameWORoot) + " " +
                                            Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                        xModelRampVar.VarOK = false;
                                    }
                                }

                                // Get the step bound.
                                iTID = xModelRampVar.StepBoundTID;
                                // The step bound is read only when the RampVar has a step-bound
                                // tag and the AOLVar obeys step bounds on implementation.
                                // Otherwise StepBoundVal becomes 2.1e+20, which is larger than the
                                // 1e+20 and -1e+20 defaults used for the upper and lower bounds.
                                if (iTID > 0 && xAOLVar.ObeyStepBoundOnImpl != 0)
                                {
                                    TagInEng xTagNameClass = m_dicTIDTagInEng[iTID.ToString()];

                                    iQual = xTagNameClass.ValueObjects["0"].Status;
                                    fVal = (Single)xTagNameClass.ValueObjects["0"].Value;
                                    stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTagNameClass, xAOLVar, fVal, out fRohoNumb2);
                                    if (stemp != "")
                                    {
                                        xModelRampVar.VarOK = false;
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                        stemp = "";
                                    }
                                    else
                                        xModelRampVar.StepBoundVal = fRohoNumb2;

                                    if (QualUtils.GoodQual(iQual) != 1)
                                    {
                                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialStepBoundValueBadFor, xAOLVar.NameWORoot) + " " +
                                            Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                        xModelRampVar.VarOK = false;
                                    }
                                }
                                else
                                    xModelRampVar.StepBoundVal = 2.1e+20F;

                            }
                        }
                    }
                }

                // A read that is not a full fetch still refreshes the same input list and formulas
                // before the second pass. Its failures use the ImplReading messages and ostat -41.
                if (bReadOK && !bFullFetch)
                {
                    stemp = GetCIMIOList(3, m_IMPLRD_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOIMPLRD, Resources.ErrorImplReadingInputListReturnedCode, Resources.NonfatalErrorImplReadingInputListReturnedCode, Resources.ThereWasErrorResolvingImpInputList, m_IMPLRD_RL_Failed, out istatParamRead);
                    if (stemp != "" || istatParamRead != 0)
                    {
                        // As in the full fetch, returned text with a zero status leaves ostat
                        // unchanged but causes the exception at the end.
                        if (istatParamRead != 0)     // Severe error.
                            ostat = -41;
                        String.Format(Resources.ErrorReadingImpInputListReturnedCode, istatParamRead.ToString());
                        bReadOK = false;
                    }
                    else
                    {
                        FormulaUtils.CheckAOLExcel();
                        EvaluateAllFormula("0", AppContentBase.m_fnEngine);
                    }
                }

                // The second pass runs for both kinds of fetch and covers every ramp variable
                // whenever the reads above succeeded, including variables already marked not OK.
                if (bReadOK)
                {
                    foreach (RampVar xModelRampVar in xModel.RmpCol)
                    {
                        AOLVar xAOLVar = m_dicVIDVar[xModelRampVar.VarID.ToString()];

                        // UpboundVal starts at 1e+20 and ends as the smallest usable value of the
                        // UB1 and UB2 tags. For example, UB1 = 50 and UB2 = 40 give 40, and UB1
                        // missing with UB2 = 40 also gives 40.
                        xModelRampVar.UpboundVal = 1e+20F;
                        for (Int32 ix = 1; ix <= 2; ix++)
                        {
                            if (ix == 1)
                                iTID = xModelRampVar.UB1TID;
                            else
                                iTID = xModelRampVar.UB2TID;

                            // A tag ID of zero or less means that bound slot is not configured and
                            // is skipped.
                            if (iTID <= 0)
                                continue;

                            fVal = 1.0e+35f;

                            ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                            iQual = xValueObject1.Status;
                            fVal = (float)xValueObject1.Value;

                            // A converted value only tightens the bound when it is not the missing
                            // marker checked by EqualsToRMiss and is below the current bound. A
                            // conversion error leaves the bound as it was.
                            stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out tVal);
                            if (stemp != "")
                            {
                                xModelRampVar.VarOK = false;
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                stemp = "";
                            }
                            else if ((NumericalUtils.EqualsToRMiss(tVal) == false) && tVal < xModelRampVar.UpboundVal)
                                xModelRampVar.UpboundVal = tVal;

                            if (QualUtils.GoodQual(iQual) != 1)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialUpperBoundValueBadFor, xAOLVar.NameWORoot) + " " +
                                    Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                xModelRampVar.VarOK = false;
                            }
                        }

                        // LowboundVal starts at -1e+20 and ends as the largest usable value of the
                        // LB1 and LB2 tags. For example, LB1 = 5 and LB2 = 8 give 8, and with
                        // neither tag configured it stays at -1e+20.
                        xModelRampVar.LowboundVal = -1.0e+20F;
                        for (Int32 ix = 1; ix <= 2; ix++)
                        {
                            if (ix == 1)
                                iTID = xModelRampVar.LB1TID;
                            else
                                iTID = xModelRampVar.LB2TID;

                            // As for the upper bound, an unconfigured lower-bound slot is skipped.
                            if (iTID <= 0)
                                continue;

                            fVal = 1.0e+35f;

                            ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                            iQual = xValueObject1.Status;
                            fVal = (float)xValueObject1.Value;

                            // Only a converted value that is not the missing marker and is above
                            // the current lower bound replaces it.
                            stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out tVal);
                            if (stemp != "")
                            {
                                xModelRampVar.VarOK = false;
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                stemp = "";
                            }
                            else if ((NumericalUtils.EqualsToRMiss(tVal) == false) && tVal > xModelRampVar.LowboundVal)
                                xModelRampVar.LowboundVal = tVal;

                            if (QualUtils.GoodQual(iQual) != 1)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialUpperBoundValueBadFor, xAOLVar.NameWORoot) + " " +
                                    Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                xModelRampVar.VarOK = false;
                            }
                        }

                        // Type 3 reads its DMCHigh limit here, after reading DMCLow in the
                        // full-fetch pass. A full fetch therefore leaves a type 3 variable with
                        // both limits set.
                        if (xModelRampVar.RampType == 3)
                        {
                            iTID = xAOLVar.DMCHigh;
                            TagInEng xPhysTagName = m_dicTIDTagInEng[iTID.ToString()];

                            iQual = xPhysTagName.ValueObjects["0"].Status;
                            fVal = (Single)xPhysTagName.ValueObjects["0"].Value;

                            stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out tVal);
                            if (stemp != "")
                            {
                                xModelRampVar.VarOK = false;
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                stemp = "";
                            }
                            else
                            {
                                if (iPhase == (Int16)Phase.ini)
                                    xModelRampVar.IniDMCHighVal = tVal;
                                else
                                    xModelRampVar.DMCHighVal = tVal;
                            }

                            if (QualUtils.GoodQual(iQual) != 1)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialSetpointHiValueBadFor, xAOLVar.NameWORoot) + " " +
                                    Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                xModelRampVar.VarOK = false;
                            }
                        }

                        // Type 2 likewise reads its DMCLow limit here, complementing the DMCHigh
                        // value read in the full-fetch pass.
                        if (xModelRampVar.RampType == 2)
                        {
                            iTID = xAOLVar.DMCLow;
                            TagInEng xPhysTagName = m_dicTIDTagInEng[iTID.ToString()];

                            iQual = xPhysTagName.ValueObjects["0"].Status;
                            fVal = (Single)xPhysTagName.ValueObjects["0"].Value;

                            stemp = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(AppContentBase.m_dicTIDTagInEng[iTID.ToString()], xAOLVar, fVal, out tVal);
                            if (stemp != "")
                            {
                                xModelRampVar.VarOK = false;
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, stemp, true);
                                stemp = "";
                            }
                            else
                            {
                                if (iPhase == (Int16)Phase.ini)
                                    xModelRampVar.IniDMCLowVal = tVal;
                                else
                                    xModelRampVar.DMCLowVal = tVal;
                            }

                            if (QualUtils.GoodQual(iQual) != 1)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.InitialSetpointLoValueBadFor, xAOLVar.NameWORoot) + " " +
                                    Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                xModelRampVar.VarOK = false;
                            }
                        }

                        // User control and optimization status
                        if (iPhase == (Int16)Phase.ini)
                            xModelRampVar.IniLoopStatus = true;
                        else
                            xModelRampVar.LoopStatus = true;

                        // Control starts as ON. The padded strings "    ON " and "    OFF" have
                        // the same length.
                        xModelRampVar.CtrlState = "    ON ";

                        // The three control DV tags are checked in order and any one of them can
                        // switch control OFF. Nothing in the loop switches it back on, so control
                        // stays ON only if every configured DV passes.
                        for (Int32 ix = 1; ix <= 3; ix++)                                           //Loop through DV1, DV2, and DV3
                        {
                            if (ix == 1)
                            {
                                iTID = xAOLVar.CtrlDV1;
                                iData = xAOLVar.CtrlDV1Flag;
                            }
                            else if (ix == 2)
                            {
                                iTID = xAOLVar.CtrlDV2;
                                iData = xAOLVar.CtrlDV2Flag;
                            }
                            else
                            {
                                iTID = xAOLVar.CtrlDV3;
                                iData = xAOLVar.CtrlDV3Flag;
                            }
                            if (iTID > 0)
                            {
                                // An unconfigured DV slot, with a tag ID of zero or less, is
                                // skipped and cannot turn control off.
                                ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                iQual = xValueObject1.Status;
                                fVal = (Single)xValueObject1.Value;

                                if (QualUtils.GoodQual(iQual) != 1)
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.ControlStatusDVBadFor, xAOLVar.NameWORoot) + " " +
                                        Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                    xModelRampVar.VarOK = false;
                                }

                                // AOLCtrlStatus decides from the DV's flag, value and quality
                                // whether that DV allows the loop. A false result clears the loop
                                // status field for the current phase and sets CtrlState to OFF.
                                if (AOLCtrlStatus(iData, fVal, iQual) == false)
                                {
                                    if (iPhase == (Int16)Phase.ini)
                                        xModelRampVar.IniLoopStatus = false;
                                    else
                                        xModelRampVar.LoopStatus = false;
                                    xModelRampVar.CtrlState = "    OFF";
                                }
                            }
                        }

                        // Optimisation starts as ON. A configured OptDV tag can turn it OFF and
                        // also clears the loop status for the current phase, so OptDV can stop the
                        // loop independently of the control DVs.
                        xModelRampVar.OptState = "    ON ";
                        iTID = xAOLVar.OptDV;

                        if (iTID > 0)
                        {
                            ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                            iQual = xValueObject1.Status;
                            fVal = (Single)xValueObject1.Value;

                            if (QualUtils.GoodQual(iQual) != 1)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.OptimizeStatusDVBadFor, xAOLVar.NameWORoot) + " " +
                                    Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                xModelRampVar.VarOK = false;
                            }

                            if (AOLCtrlStatus(xAOLVar.OptDVFlag, fVal, iQual) == false)
                            {
                                if (iPhase == (Int16)Phase.ini)
                                    xModelRampVar.IniLoopStatus = false;
                                else
                                    xModelRampVar.LoopStatus = false;
                                xModelRampVar.OptState = "    OFF";
                            }
                        }
                        else
                        {
                            // With no OptDV tag, optimisation is turned OFF only in the ini phase
                            // and only when a loop status is already false. In this phase the
                            // method sets IniLoopStatus but never LoopStatus, so LoopStatus holds
                            // whatever value the object already carried.
                            if (iPhase == (Int16)Phase.ini)
                            {
                                if (xModelRampVar.IniLoopStatus == false)
                                    xModelRampVar.OptState = "    OFF";
                                else if (xModelRampVar.LoopStatus == false)
                                    xModelRampVar.OptState = "    OFF";
                            }
                        }

                        // Gets last run time stamps.
                        if (xModel.ExtTargetType == 0)
                        {
                            // With ExtTargetType 0, the last-run time stamps are read as raw tag
                            // values with no unit conversion. Each stamp's quality is checked
                            // separately, and an unconfigured stamp is skipped.
                            iTID = xModelRampVar.RT1ID;
                            if (iTID > 0)
                            {
                                ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                iQual = xValueObject1.Status;
                                xModelRampVar.RT1Val = (Single)xValueObject1.Value;

                                if (QualUtils.GoodQual(iQual) != 1)
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.ControllerLastRunTimeStamp1BadFor, xAOLVar.NameWORoot) + " " +
                                        Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                    xModelRampVar.VarOK = false;
                                }
                            }

                            iTID = xModelRampVar.RT2ID;
                            if (iTID > 0)
                            {
                                ValueObject xValueObject1 = m_dicTIDTagInEng[iTID.ToString()].ValueObjects["0"];
                                iQual = xValueObject1.Status;
                                xModelRampVar.RT2Val = (Single)xValueObject1.Value;

                                if (QualUtils.GoodQual(iQual) != 1)
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.ControllerLastRunTimeStamp2BadFor, xAOLVar.NameWORoot) + " " +
                                        Resources.Quality + "= " + QualUtils.GetQualStr(iQual), true);
                                    xModelRampVar.VarOK = false;
                                }
                            }
                        }
                        else
                        {
                            // Any nonzero ExtTargetType skips the time stamps and only sets
                            // ETFlagVal to 1.
                            xModelRampVar.ETFlagVal = 1.0F;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dictionaries, casts or utility calls becomes error text,
                // and that text is rethrown below.
                stemp = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Leftover text is thrown as a new Exception. The text is either returned list-read
            // text or an exception's message and stack trace, and it has the type name and method
            // signature appended so the log shows where the error arose.
            if (stemp.Length > 0)
            {
                stemp += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(stemp);
            }
        }
    }
}
