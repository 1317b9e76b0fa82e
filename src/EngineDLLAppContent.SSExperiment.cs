/*
 * Builds a steady-state data-reconciliation experiment on the model's simulation and fills it with
 * measurement values for each engine variable that belongs to that model. For each variable whose
 * source tag is an input, it picks the source, alternative or override tag from the per-variable
 * flags, converts numeric values into the variable's units, writes a run-log line, and passes the
 * value and a weight to ApplyWeightFactor. Character values are set directly on the resolved
 * flowsheet element. Variables with a target tag also get an echo record in the run log. The
 * experiment is added to the simulation at the end, and the outputs report how many variables were
 * mapped and whether estimation may proceed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Reflection;
using Microsoft.VisualBasic;
using AOLUtils;
using System.Diagnostics;

// ASPEN ONLINE OPTIMIZATION ENGINE ------------------------------ EngineDLL


namespace AOLEngineDLL
{
    // ============================ EngineDLLAppContent
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// The value and flag arrays are read at the running mapped-variable index, which starts at
        /// 1. The caller must size them to at least that count plus one and fill them in the order
        /// of m_lstVID. Run-log lines are appended to lstLineForFileOutput. Configuration failures
        /// return early with bEstimationOK false. Exceptions while mapping are logged, not thrown.
        /// Exceptions outside the mapping block are rethrown at the end.
        /// </summary>
        public static void CreateSSExpt(ref List<string> lstLineForFileOutput, IEngModel xModel, string sClientID,
    double[] arrVarValue, string[] arrVarCharVal, bool[] arrAltSourceUsed, bool[] arrOverrideTagUsed, short iWeightType,
out int nMappedVariableCount, out bool bEstimationOK)
        {
            string result = "";
            string sExptErrorMessage = "";
            dynamic oSimulation = null;
            dynamic oExperiments = null;
            short iExptError = 0;
            string sSPVarName = "";
            string sVariableName = "";
            string sStatus;
            string sUnitsName;
            bool bFirst;
            int nConversion;
            int nEngineUnitsType;
            int nSourceUnits;
            int nVariableUnits;
            double dWeightFactor;
            dynamic flowsheet;
            dynamic oInputElem;
            int iModelID;
            string sModelName;


            AOLVar oAOLVar;
            TagInEng oTagInEng;

            ValueObject oV;

            string sFromUnitsName;
            string sToUnitsName;
            // Holds the latest numeric measurement. It is not reset for each variable, so it keeps
            // its value across loop iterations.
            double dVarValue = 1e35;
            double dValue;
            string sCharValue;
            sCharValue = "";
            // Estimation is assumed possible until a failure path clears this flag. Every early
            // return and every catch sets it to false before leaving, except the unit-name check
            // on the target-tag path.
            bEstimationOK = true;
            nMappedVariableCount = 0;
            try
            {
                bool bNeedToAttachCxsToCase = xModel.NeedToAttachCxsToCase;
                // The flowsheet is taken through the modeler document interface so that variable
                // names in model format can later be resolved to elements through Resolve.
                flowsheet = ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Flowsheet; // get flowsheet from Model
                iModelID = xModel.ModelID;
                sModelName = xModel.ModelName;

                iExptError = 0;
                bFirst = true;

                // One simulation object is used for the reset, for creating the experiment and for
                // the final AddExperiment, so all three act on the same estimation.
                oSimulation = xModel.AMObj.Simulation;
                // --------------------------
                oSimulation.ResetEstimation();
                // ----------------------------
                oExperiments = oSimulation.newexperiment("DataRecon", "Steady State");
                // -------------------------------------
                try {
                    // Build Experiment
                    int i = 0;
                    // ----- Echo
                    if (m_MessageLevel >= 3) { WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.TotalOfVars, m_lstVID.Count.ToString())); }
                    // The order of m_lstVID sets both the order of run-log records and which array
                    // slot each mapped variable reads. The arrays must be built by walking the
                    // same list in the same order.
                    foreach (string sKey in m_lstVID)
                    {
                        oAOLVar = m_dicVIDVar[sKey];
                        sSPVarName = oAOLVar.DisplayName;
                        sVariableName = oAOLVar.NameInAMFormat;
                        // Variables of other models are skipped without advancing the mapped
                        // counter. They take no array slot.
                        if (oAOLVar.ModelID == iModelID)
                        {
                            i++;
                            if (m_MessageLevel >= 3)
                            {
                                WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VarIDICount, oAOLVar.VarID.ToString(), i.ToString()));
                                WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameSourceTagID, sSPVarName, oAOLVar.SourceTag.ToString()));
                            }
                            // Only variables fed from an input source tag are mapped. The
                            // target-tag echo sits inside this block, so a variable without an
                            // input source tag gets no echo either.
                            if (oAOLVar.HasSourceTagAsInput)
                            {
                                // Source Tag is an input
                                oInputElem = ((dynamic)flowsheet).Resolve(oAOLVar.NameInAMFormat);
                                // The counter is incremented before it is used as an index. The
                                // first mapped variable reads slot 1 of each array and slot 0 is
                                // never read.
                                nMappedVariableCount += 1;
                                // There are four cases. With both flags set, the alternative tag's
                                // record is looked up, its OverrideTag id is read, and that tag is
                                // used. With only the override flag, the same is done starting
                                // from the normal source tag. Without the override flag, the
                                // alternative or source tag is used directly. A missing key throws
                                // and ends the loop in the inner catch.
                                if (arrAltSourceUsed[nMappedVariableCount])
                                {
                                    if (arrOverrideTagUsed[nMappedVariableCount]) oTagInEng =
                                            m_dicTIDTagInEng[m_dicTIDTagInEng[oAOLVar.AltSourceTag.ToString()].OverrideTag.ToString()];
                                    else oTagInEng = m_dicTIDTagInEng[oAOLVar.AltSourceTag.ToString()];
                                }
                                else
                                {
                                    if (arrOverrideTagUsed[nMappedVariableCount]) oTagInEng =
                                            m_dicTIDTagInEng[m_dicTIDTagInEng[oAOLVar.SourceTag.ToString()].OverrideTag.ToString()];
                                    else oTagInEng = m_dicTIDTagInEng[oAOLVar.SourceTag.ToString()];
                                }
                                // At message level 3 or higher, the log names whichever of the
                                // four tags was chosen, so the choice can be checked against the
                                // flags.
                                if (m_MessageLevel >= 3)
                                {
                                    if (arrAltSourceUsed[nMappedVariableCount])
                                    {
                                        if (arrOverrideTagUsed[nMappedVariableCount]) WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameNameOfOverrideTagForAlternativeSourceTag, sSPVarName, oTagInEng.Name));
                                        else WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameAlternativeSourceTagName, sSPVarName, oTagInEng.Name));
                                    }
                                    else
                                    {
                                        if (arrOverrideTagUsed[nMappedVariableCount]) WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameNameOfOverrideTagForSourceTag, sSPVarName, oTagInEng.Name));
                                        else WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameSourceTagName, sSPVarName, oTagInEng.Name));
                                    }
                                }
                                // Character-valued tags skip unit checks, conversion and
                                // weighting. The string is logged and written straight into the
                                // flowsheet element.
                                if (oTagInEng.ValueDataType == ASCClassLib380.ASCClassEnumerations.TagDataType.DATATYPE_CHARSTRING)
                                {
                                    sCharValue = arrVarCharVal[nMappedVariableCount];
                                    // Only the first record of the run gets record id 1 and the
                                    // model name. All later records use id 0. The flag is shared
                                    // by every branch that writes a record.
                                    if (bFirst)
                                    {
                                        // Write ID=1 record -- first record of run
                                        WriteRunLog(ref lstLineForFileOutput, sClientID, sSPVarName, oTagInEng.Name, 0, "", "", (short)1, sModelName, sCharValue);
                                        bFirst = false;
                                    }
                                    else
                                    {
                                        WriteRunLog(ref lstLineForFileOutput, sClientID,
                                        sSPVarName, oTagInEng.Name, 0, "", "", (short)0, "", sCharValue);
                                    }
                                    oInputElem.Value = sCharValue;
                                }
                                else
                                {
                                    nEngineUnitsType = oTagInEng.UnitType;
                                    nConversion = oAOLVar.VarUnitsType;
                                    // The tag's unit type must equal the variable's unit type, or
                                    // conversion would be meaningless. For example, tag type 3
                                    // against variable type 5 logs the client and variable and
                                    // returns. The return leaves the method before AddExperiment,
                                    // so no experiment is added.
                                    if (nConversion != nEngineUnitsType)
                                    {
                                        bEstimationOK = false;
                                        WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunProgressProcedureCybercode77693ClientTriedToRunAndFailedDueToUnitsConveBBB, sClientID, sModelName, oAOLVar.NameInAMFormat));
                                        return;
                                    }
                                    nSourceUnits = oTagInEng.SourceUnits;
                                    nVariableUnits = oAOLVar.VariableUnits;
                                    // GetUnitNames reports failure by returning a non-empty
                                    // message. An empty string means the unit names were found and
                                    // sFromUnitsName and sToUnitsName are set.
                                    result = GetUnitNames(nConversion, nVariableUnits, out sFromUnitsName, out sToUnitsName);

                                    if (result != "")
                                    {
                                        bEstimationOK = false;
                                        WriteEngineLog(result);
                                        result = "";
                                        return;
                                    }
                                    // Same convention as GetUnitNames: the weight is valid only
                                    // when the returned message is empty. Otherwise the method
                                    // logs and returns before the experiment is added.
                                    result = GetWeightFactor(sClientID, oAOLVar, oTagInEng, out dWeightFactor);

                                    if (result != "")
                                    {
                                        bEstimationOK = false;
                                        WriteEngineLog(result);
                                        result = "";
                                        return;
                                    }
                                    if (m_MessageLevel >= 3) WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.VariableNameWeightForEstimation, sSPVarName, dWeightFactor));
                                    // For the value 44 the measurement goes to ApplyWeightFactor
                                    // without any unit conversion, as the raw array value.
                                    if (nConversion != 44)    // neither oV nor old converted value is not character
                                    {
                                        // Conversion runs only when the tag's source units differ
                                        // from the variable's units. The unit group is looked up
                                        // by the engine unit type, and the array value is
                                        // converted from the source units into the variable units.
                                        if (nSourceUnits != nVariableUnits)
                                        {
                                            // The converted value, not the raw measurement, is
                                            // both logged and passed on as the experiment
                                            // measurement.
                                            dVarValue = m_TheStaticProjInfo.theUnitsGroup.dicUnitType[nEngineUnitsType.ToString()].UnitsConversion(arrVarValue[nMappedVariableCount], nSourceUnits, nVariableUnits);
                                            if (bFirst)
                                            {
                                                // Write ID=1 record -- first record of run
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                sSPVarName, oTagInEng.Name, dVarValue, sFromUnitsName, sToUnitsName, (short)1, sModelName);
                                                bFirst = false;
                                            }
                                            else
                                            {
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                sSPVarName, oTagInEng.Name, dVarValue, sFromUnitsName, sToUnitsName);
                                            }
                                            // ApplyWeightFactor receives the simulation, the
                                            // experiment, the flowsheet and the weight type, and
                                            // places the weighted measurement. An empty return
                                            // string means success. Any message aborts the run
                                            // before AddExperiment.
                                            result = ApplyWeightFactor(oSimulation, oExperiments,
                                                flowsheet, iWeightType, oAOLVar, oTagInEng,
                                            sSPVarName, oAOLVar.NameInAMFormat, dWeightFactor, dVarValue);

                                            if (result != "")
                                            {
                                                bEstimationOK = false;
                                                WriteEngineLog(result);
                                                result = "";
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            if (bFirst)
                                            {
                                                // Write ID=1 record -- first record of run
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                sSPVarName, oTagInEng.Name, arrVarValue[nMappedVariableCount], sFromUnitsName, sToUnitsName, (short)1, sModelName);
                                                bFirst = false;
                                            }
                                            else
                                            {
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                sSPVarName, oTagInEng.Name, arrVarValue[nMappedVariableCount], sFromUnitsName, sToUnitsName);
                                            }
                                            // When the units already match, the raw array value is
                                            // used unchanged for both the log and the experiment.
                                            dVarValue = arrVarValue[nMappedVariableCount];
                                            result = ApplyWeightFactor(oSimulation, oExperiments,
                                                flowsheet, iWeightType, oAOLVar, oTagInEng,
                                            sSPVarName,
                                                oAOLVar.NameInAMFormat, dWeightFactor, dVarValue);
                                            if (result != "")
                                            {
                                                bEstimationOK = false;
                                                WriteEngineLog(result);
                                                result = "";
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (bFirst)
                                        {
                                            // Write ID=1 record -- first record of run
                                            WriteRunLog(ref lstLineForFileOutput, sClientID, sSPVarName, oTagInEng.Name,
                                                arrVarValue[nMappedVariableCount], sFromUnitsName, sToUnitsName, (short)1, sModelName);
                                            bFirst = false;
                                        }
                                        else
                                        {
                                            WriteRunLog(ref lstLineForFileOutput, sClientID, sSPVarName, oTagInEng.Name,
                                                arrVarValue[nMappedVariableCount], sFromUnitsName, sToUnitsName);
                                        }
                                        // Same as the matching-units path: the raw array value is
                                        // logged and passed on unconverted.
                                        dVarValue = arrVarValue[nMappedVariableCount];
                                        result = ApplyWeightFactor(oSimulation, oExperiments,
                                            flowsheet, iWeightType, oAOLVar, oTagInEng,
                                            sSPVarName,
                                            oAOLVar.NameInAMFormat, dWeightFactor, dVarValue);
                                        if (result != "")
                                        {
                                            bEstimationOK = false;
                                            WriteEngineLog(result);
                                            result = "";
                                            return;
                                        }
                                    }
                                }   // if (oTagInEng.ValueDataType == DATATYPE_CHARSTRING)
                                // A non-zero target tag id means the variable also has a target
                                // tag, and an echo record is produced for it.
                                if (oAOLVar.TargetTag != 0)
                                {
                                    oTagInEng = m_dicTIDTagInEng[oAOLVar.TargetTag.ToString()];
                                    oInputElem = ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Flowsheet.Resolve(oAOLVar.NameInAMFormat);   // need to be re-resolved for another object
                                    // For a dimensionless variable an empty units name is passed
                                    // to Value. Otherwise the variable's model units name is used.
                                    if (oAOLVar.VariableUnits == ASCClassLib380.ASCClassEnumerations.UnitsType.DIMLESS) sUnitsName = "";
                                    else sUnitsName = oAOLVar.UnitsInModel;
                                    dValue = (double)oInputElem.Value(sUnitsName);
                                    dValue = dVarValue;
                                    // Debug-only message to the client panels. It does not affect
                                    // the run log or the experiment.
                                    if (AOLUtils.AOLDebug.IsAOLDebug())
                                        MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.EchoTargetTagVariableNameValue,
                                            oAOLVar.TargetTag, oAOLVar.NameInAMFormat, dValue));
                                    // A character target tag only produces an echo record, and
                                    // only at message level 2 or higher. Nothing is written to the
                                    // model here.
                                    if (oTagInEng.ValueDataType == ASCClassLib380.ASCClassEnumerations.TagDataType.DATATYPE_CHARSTRING)
                                    {
                                        sCharValue = arrVarCharVal[nMappedVariableCount];
                                        // ----------
                                        if (m_MessageLevel >= 2)
                                        {
                                            // ----------------- ID=2 Target Echo to Run
                                            sExptErrorMessage = "Echo " + sSPVarName;
                                            if (bFirst)
                                            {
                                                // Write ID=2 record -- OR first record of run??
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                    sExptErrorMessage, oTagInEng.Name, dValue, "", "", (short)2, "", sCharValue);
                                                bFirst = false;
                                            }
                                            else
                                            {
                                                WriteRunLog(ref lstLineForFileOutput, sClientID, sExptErrorMessage, oTagInEng.Name,
                                                    dValue, "", "", (short)0, "", sCharValue);
                                            }
                                            if (AOLUtils.AOLDebug.IsAOLDebug())
                                                MessageToClientPanels(AOLLocalization.Properties.Resources.RunLogDataWritten);
                                        }
                                    }
                                    else
                                    {
                                        // The unit data is read from the target tag, so the unit
                                        // names in the echo can differ from those used for the
                                        // source tag.
                                        nEngineUnitsType = oTagInEng.UnitType;
                                        nConversion = oAOLVar.VarUnitsType;
                                        nSourceUnits = oTagInEng.SourceUnits;
                                        nVariableUnits = oAOLVar.VariableUnits;
                                        result = GetUnitNames(nConversion, nVariableUnits, out sFromUnitsName, out sToUnitsName);
                                        if (result != "")
                                        {
                                            return;
                                        }
                                        // ----------
                                        if (m_MessageLevel >= 2)
                                        {
                                            // ----------------- ID=2 Target Echo to Run
                                            sExptErrorMessage = "Echo " + sSPVarName;
                                            if (bFirst)
                                            {
                                                // Write ID=2 record -- OR first record of run??
                                                WriteRunLog(ref lstLineForFileOutput, sClientID,
                                                    sExptErrorMessage, oTagInEng.Name, dValue, sFromUnitsName, sToUnitsName, (short)2);
                                                bFirst = false;
                                            }
                                            else
                                            {
                                                WriteRunLog(ref lstLineForFileOutput, sClientID, sExptErrorMessage, oTagInEng.Name,
                                                    dValue, sFromUnitsName, sToUnitsName);
                                            }
                                            if (AOLUtils.AOLDebug.IsAOLDebug())
                                                MessageToClientPanels(AOLLocalization.Properties.Resources.RunLogDataWritten);
                                        }

                                        // -------------------
                                        if (nConversion != nEngineUnitsType)
                                        {
                                            WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EventOccurredInRunProgressProcedureCybercode77821ClientRunModelAndFailedToRetrieveResultDBBB, sClientID, sModelName));
                                        }
                                        // The tag's value object is keyed by client id and is used
                                        // here only for the debug display. A missing key throws
                                        // into the inner catch.
                                        oV = oTagInEng.ValueObjects[sClientID];
                                        if (AOLUtils.AOLDebug.IsAOLDebug())
                                            MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.TagDisplayValue, oV.DisplayValue));
                                    }
                                }
                            }   // if (oAOLVar.HasSourceTagAsInput)
                        }   // if (((AOLVar)m_dicVIDVar[sKey]).ModelID == iModelID)
                    }   // foreach (string sKey in m_lstVID)
                    if (m_MessageLevel >= 3) { WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.MappingCompleted)); }
                }
                catch (Exception ex)
                {
                    // One failing variable stops the whole loop. sVariableName still holds the
                    // name of the last variable read, which is reported as the failing one. The
                    // experiment built so far is still added afterwards.
                    sExptErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
                    bEstimationOK = false;
                    iExptError++;
                    MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.ErrorSubmittingMeasurementFor, sVariableName, sExptErrorMessage));
                    // Both branches log the same message. The id "0" is written as the literal
                    // text "0".
                    if (sClientID != "0")
                    {
                        sStatus = string.Format(AOLLocalization.Properties.Resources.ClientErrorSubmittingMeasurementFor, sClientID, sVariableName, sExptErrorMessage);
                        MessageUtils.WriteEngineLog(sStatus, m_fnEngine, m_MaxLogFileSize);
                    }
                    else
                    {
                        sStatus = string.Format(AOLLocalization.Properties.Resources.ClientErrorSubmittingMeasurementFor, "0", sVariableName, sExptErrorMessage);
                        MessageUtils.WriteEngineLog(sStatus, m_fnEngine, m_MaxLogFileSize);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the mapping block, such as ResetEstimation or
                // newexperiment. The message is kept in result, AddExperiment is still attempted,
                // and the exception is rethrown at the end.
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            try
            {
                // The mapping-error count also clears bEstimationOK. The experiment is then added
                // whether or not the mapping completed, unless an early return already left the
                // method.
                if (iExptError > 0) { bEstimationOK = false; }
                // ---------------- Add Estimation Experiment
                oSimulation.AddExperiment(oExperiments);
            }
            catch (Exception ex)
            {
                // A failure to add the experiment is logged and reported to the client panels but
                // not rethrown. The caller sees it only through bEstimationOK.
                sExptErrorMessage = ex.Message + "\r\n" + ex.StackTrace;
                bEstimationOK = false;
                MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.ErrorCreatingEstimationExperiment, sExptErrorMessage));
                if (sClientID != "0")
                {
                    sStatus = string.Format(AOLLocalization.Properties.Resources.ClientErrorCreatingEstimationExperiment, sClientID, sExptErrorMessage);
                    MessageUtils.WriteEngineLog(sStatus, m_fnEngine, m_MaxLogFileSize);
                }
                else
                {
                    sStatus = string.Format(AOLLocalization.Properties.Resources.ClientErrorCreatingEstimationExperiment, "0", sExptErrorMessage);
                    MessageUtils.WriteEngineLog(sStatus, m_fnEngine, m_MaxLogFileSize);
                }
                sExptErrorMessage = "";
            }
            // Only exceptions from the outer catch reach here. The routine name is appended before
            // rethrowing, so the message ends with a line such as Routine=EngineDLLAppContent.
            // followed by the method signature text.
            if (result.Length > 0)
            {
                result += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(result);
            }
            else
            {
                return;
            }
        }   // public static void CreateSSExpt(ref List<string> lstLineForFileOutput, IEngModel xModel, string sClientID, 

    }   // public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
}   // namespace AOLEngineDLL
