/*
 * Validates every ramp variable in an engine model, then builds the CIM-IO read and write lists
 * that carry its tags, all inside the single static method ImpPrm. A first pass over the model's
 * ramp collection checks each variable in turn: ramp type, DMC limits, bounds, control status,
 * move, ramp and delay times, start position and, for PRC targets, timestamps. It stops at the
 * first failure and sets a negative ostat. Next comes a PD backup readiness check and, when
 * m_ST_Status is 0, a start of both lists. A second pass then adds each variable's tags in a fixed
 * order, appends formula outputs not already in the ramp output set to the write list, and
 * resolves both lists. List state moves between calls through shared static fields: the IMPLRD and
 * IMPLWR PD backup statuses and their failure flags.
 */
using AOLUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Writes the imp parameters and lists of engine tags.
        /// </summary>
        /// <param name="xModel">Model data.</param>
        /// <param name="bCheck">Not used.</param>
        /// <param name="ostat">Status code: 0 on success, negative when a definition or list error was found.</param>
        public static void ImpPrm(IEngModel xModel, bool bCheck, out int ostat) {

            //local stuff
            string ostr = "";
            // Holds the status from the most recent CIM-IO helper call; a nonzero value, like a
            // non-empty ostr, ends list building at l_Error.
            int stat = 0;

            // Both are reused by the two passes over RmpCol; Var is the variable found in the
            // shared VarID dictionary for the current ramp entry.
            RampVar rampVar;
            AOLVar Var;

            bool noRampLogic; //if this var doesn't use ramping logic
            // Each failing no-ramp-logic check overwrites this text, so only the message from the
            // last failing check is logged.
            string msg = "";

            // An out parameter must be assigned before any return; it stays 0 unless a check or
            // list call below sets a negative code.
            ostat = 0;

            // Every early exit inside the try jumps to l_Error, and an exception is turned into
            // ostr in the catch block, which reaches the same exit.
            try
            {
                // First pass: validates each ramp variable before this method touches any CIM-IO
                // list, and the first failing variable ends the whole method.
                foreach (RampVar rampVarIter in xModel.RmpCol)
                {
                    rampVar = (RampVar)rampVarIter;

                    //internal var:
                    Var = AppContentBase.m_dicVIDVar[rampVar.VarID.ToString()];

                    // Reset for each variable so a flag set for the previous variable does not
                    // carry over.
                    noRampLogic = false;

                    //go through the error checks
                    if (rampVar.RampType != (int)RampVarRampType.setpoint)
                    {
                        // Example: RampType none with DMCHigh 5 and DMCLow 0 passes through all
                        // three checks, sets noRampLogic and ends with the UndefinedDMCLowLimit
                        // message, because that check runs last.
                        if (rampVar.RampType == (int)RampVarRampType.none)
                        {
                            noRampLogic = true;
                            msg = AOLLocalization.Properties.Resources.NoActiveDMCLimitDefined;
                        }
                        // A DMCHigh or DMCLow tag ID of 0 or below counts as undefined; the same
                        // positive test decides later whether these tags are added to the lists.
                        if (Var.DMCHigh <= 0)
                        {
                            noRampLogic = true;
                            msg = AOLLocalization.Properties.Resources.UndefinedDMCHighLimit;
                        }
                        if (Var.DMCLow <= 0)
                        {
                            noRampLogic = true;
                            msg = AOLLocalization.Properties.Resources.UndefinedDMCLowLimit;
                        }
                    }
                    // All three no-ramp-logic cases share ostat -8.
                    if (noRampLogic)
                    {
                        ostat = -8; //no ramping logic
                        // The variable's Name is appended here, while every later validation
                        // message is formatted with DisplayName instead.
                        msg = msg + " " + Var.Name;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, msg, true);
                        // Jumping to l_Error with ostr still empty throws nothing: the method
                        // returns normally and the caller sees only the negative ostat.
                        goto l_Error;
                    }

                    // Only the first upper and lower bound tags are required; UB2TID and LB2TID
                    // are optional and are added in the second pass only when positive.
                    if (rampVar.UB1TID <= 0 || rampVar.LB1TID <= 0)
                    {     //make sure they have valid bounds at least
                        ostat = -9;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORMissingOrInvalidBoundsFor, Var.DisplayName), true);
                        goto l_Error;
                    }
                    // CtrlDV1 is mandatory, while CtrlDV2 and CtrlDV3 are read later only if
                    // positive.
                    if (Var.CtrlDV1 <= 0)
                    {     //make sure they have valid ctrl status
                        ostat = -10;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORMissingOrInvalidCtlStatusDV, Var.DisplayName), true);
                        goto l_Error;
                    }
                    // The move tag is required because the second pass adds RTOResultsMove to the
                    // read list for every variable without a positive check.
                    if (Var.RTOResultsMove <= 0)
                    {     //make sure they have valid move
                        ostat = -11;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORMissingOrInvalidMovePV, Var.DisplayName), true);
                        goto l_Error;
                    }

                    // Example: ImplPeriod 10 and ImplDelay 20 sum to 30 and pass; 20 and 15 sum to
                    // 35 and fail with -12, as does any single negative value.
                    if (Var.ImplPeriod < 0 || Var.ImplDelay < 0 || (Var.ImplPeriod + Var.ImplDelay) > 30)
                    {   //make sure the ramp and delay times aren't negative and don't add up to more than 30
                        ostat = -12;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORInvalidRAMPDELAYTimesFor, Var.DisplayName), true);
                        goto l_Error;
                    }


                    // StartPos is required only for limitPairs ramps; for other ramp types a
                    // StartPos of 0 or below just means no current value is read for that
                    // variable.
                    if (Var.StartPos <= 0 && rampVar.RampType == (int)RampVarRampType.limitPairs)
                    {        //if RampPairs then Startpos must be >0
                        ostat = -13;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORStartPositionTagRequiredWhenRampingLimitPairs, Var.DisplayName), true);
                        goto l_Error;
                    }

                    //if they are using one of the main targets (and direct access) then the timestamps need to either all be defined or none
                    if (xModel.ExtTargetType == (int)ExtTargetTypeEnum.PRC)
                    {
                        // Two passes over the four timestamp IDs: the first finds whether any is
                        // positive, and the second, run only in that case, finds whether all are.
                        bool someDefined = false;
                        if (rampVar.RT1ID > 0)
                            someDefined = true;
                        if (rampVar.RT2ID > 0)
                            someDefined = true;
                        if (rampVar.UT1ID > 0)
                            someDefined = true;
                        if (rampVar.UT2ID > 0)
                            someDefined = true;

                        // Example: RT1ID 7 with RT2ID, UT1ID and UT2ID all 0 sets someDefined in
                        // the first pass, clears it in the second, and fails with -53. All four at
                        // 0 skips the check and passes.
                        if (someDefined)
                        {
                            someDefined = true;
                            if (rampVar.RT1ID <= 0)
                                someDefined = false;
                            if (rampVar.RT2ID <= 0)
                                someDefined = false;
                            if (rampVar.UT1ID <= 0)
                                someDefined = false;
                            if (rampVar.UT2ID <= 0)
                                someDefined = false;

                            if (!someDefined)
                            {

                                ostat = -53; //timestamp RT1, RT2, UT1, or UT2 not defined
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORAll4TimestampsMustBeDefined, Var.DisplayName), true);
                                goto l_Error;

                            }
                        }
                    }
                }

                // Check to see if PD backup is ready to backup the read and write lists in the engine model if PD backup is enabled

                List<String> errorTags;
                // A non-empty result is error text, so jumping to l_Error throws it as an
                // exception; ostat stays 0 in this case.
                ostr = CheckPDBackupReadinessForIMPLRDIMPLWR(xModel,out errorTags);
                if (ostr != "")
                {
                    goto l_Error;
                }

                // Both lists are started here only when m_ST_Status is 0; otherwise the items
                // below are added without this step.
                if ( m_ST_Status == 0)
                {
                      // StartCIMIOList updates the read list's SL and RL failure fields by
                      // reference. Later Add calls get the SL field by value and pass AI and RL by
                      // reference, so these fields carry list state from call to call.
                      ostr =  StartCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS, m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORResettingIOReadList + " " + AOLLocalization.Properties.Resources.ReturnedCode0, ref m_IMPLRD_SL_Failed, ref m_IMPLRD_RL_Failed, out stat);
                       // A nonzero stat sets -62 and stops. A non-empty ostr with stat 0 also
                       // stops, leaving ostat unchanged, and is thrown at l_Error.
                       if (stat != 0) ostat = -62;
                       if (ostr != "" || stat != 0) goto l_Error;

                        // The write list is started only after the read list started without
                        // error, using its own PD backup status and failure fields.
                        ostr =  StartCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS, m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORResettingIOWriteList + " " + AOLLocalization.Properties.Resources.ReturnedCode0, ref m_IMPLWR_SL_Failed, ref m_IMPLWR_RL_Failed, out stat);
                       if (stat != 0) ostat = -62;
                       if (ostr != "" || stat != 0) goto l_Error;

                }

                stat = 0;//this would be redundant since it  would be 0 at this point from earlier statuses, but to be safe:

                //go through and add everything.  order is important here for the driver

                foreach (RampVar rampVarIter in xModel.RmpCol)
                {
                    // Second pass: every variable here passed validation, so each has UB1TID,
                    // LB1TID, CtrlDV1 and a move tag. The dictionary lookup repeats the one from
                    // the first pass.
                    rampVar = (RampVar)rampVarIter;
                    Var = AppContentBase.m_dicVIDVar[rampVar.VarID.ToString()];

                    //the current value goes into the read list
                    if (Var.StartPos > 0)
                    {
                        // Read-list items use the IMPLRD status and failure fields. Each add stops
                        // on a non-empty ostr or nonzero stat; if only stat is nonzero, the method
                        // returns with ostat still 0.
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                    //v3.2: native; StartPos is FloatPV
                                                    Var.StartPos,
                                                     Var.DisplayName,
                                                    m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingCurrentValueToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                        if (ostr != "" || stat != 0) goto l_Error;
                    }

                    //v3.2: native; RTOResultsValue is FloatPV
                    ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                Var.RTOResultsValue,
                                                 Var.DisplayName,
                                                m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingTargetToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                    if (ostr != "" || stat != 0) goto l_Error;


                    //Setpoints: SP, DMCHigh and DMCLow

                    if (Var.SetPoint > 0 && rampVar.RampType == (int)RampVarRampType.setpoint)
                    {
                        // outputOnly is fixed at 0, so the setpoint tag always goes into the read
                        // list first and then into the write list.
                        int outputOnly = 0; //the setpoint is read as well as written
                        int d = Var.SetPoint;
                        if (outputOnly == 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        //v3.2: native Int, only calc is active is native float
                                                        d,
                                                         Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                            if (ostr != "" || stat != 0) goto l_Error;
                        }

                        // Write-list items use the IMPLWR status and failure fields in place of
                        // the IMPLRD ones.
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                    //v3.2: native Int
                                                    d,
                                                     Var.DisplayName,
                                                    m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);
                        if (ostr != "" || stat != 0) goto l_Error;
                    }
                    // DMC limits are read whenever their tag ID is positive but written only for
                    // non-setpoint ramp types; for setpoint ramps, SetPoint is the only tag this
                    // group writes.
                    if (Var.DMCHigh > 0)
                    {
                        //v3.2: native; all DMC's are int
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                    Var.DMCHigh,
                                                     Var.DisplayName,
                                                    m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointHighToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                        if (ostr != "" || stat != 0) goto l_Error;

                        if (rampVar.RampType != (int)RampVarRampType.setpoint)
                        {
                            //v3.2: native
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                        Var.DMCHigh,
                                                         Var.DisplayName,
                                                        m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointHighToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);
                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }
                    // DMCLow follows the same pattern as DMCHigh and is added after it, so the
                    // high limit always precedes the low one in both lists.
                    if (Var.DMCLow > 0)
                    {
                        //native v3.2: next all DMC's are int
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                    Var.DMCLow,
                                                     Var.DisplayName,
                                                    m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointLowToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                        if (ostr != "" || stat != 0) goto l_Error;

                        if (rampVar.RampType != (int)RampVarRampType.setpoint)
                        {
                            //v3.2: next is native
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                        Var.DMCLow,
                                                         Var.DisplayName,
                                                        m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingSetpointLowToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);
                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }

                    //v3.2: native
                    if (Var.OptDV > 0)
                    {
                        // OptDV is read only when its tag ID is positive and has no write-list
                        // counterpart.
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                    Var.OptDV,
                                                    Var.DisplayName,
                                                    m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingOptimizationStatusDVToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                        if (ostr != "" || stat != 0) goto l_Error;
                    }


                    //v3.2: native
                    for (int k = 1; k <= 3; k++)
                    {
                        // k selects CtrlDV1, CtrlDV2 and CtrlDV3 in turn; CtrlDV1 is positive
                        // after validation, so at least one control status DV is read for each
                        // variable.
                        int d;
                        if (k == 1)
                            d = Var.CtrlDV1;
                        else if (k == 2)
                            d = Var.CtrlDV2;
                        else
                            d = Var.CtrlDV3;

                        if (d > 0)
                        {
                            // string.Format puts k into the message and puts a literal {0} in the
                            // second slot, so the text handed to AddItemToCIMIOList still carries
                            // a {0} placeholder.
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        d,
                                                        Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, string.Format(AOLLocalization.Properties.Resources.ERRORAddingControlStatusDVToInputList, k.ToString(), "{0}") + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);
                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }


                    //this needs to go into the read list since it changes dynamically
                    if (rampVar.StepBoundTID > 0)
                    {
                        //v3.2: native for both tag types
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                    //v3.2: StepBoundTID is FloatPV
                                                    rampVar.StepBoundTID,
                                                     Var.DisplayName,
                                                    m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingStepBoundToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                        if (ostr != "" || stat != 0) goto l_Error;
                    }

                    //v3.2: native; move is floatPV
                    ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                Var.RTOResultsMove,
                                                 Var.DisplayName,
                                                m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingMoveToInputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                    if (ostr != "" || stat != 0) goto l_Error;

                    //do bound tags -- these need to go in the read list too.

                    //v3.2: native for both tag types
                    for (int k = 1; k <= 2; k++)
                    {
                        // k 1 picks UB1TID and LB1TID, both positive after validation, and k 2
                        // picks the optional UB2TID and LB2TID. Each upper bound is added before
                        // its lower bound, giving the read order UB1, LB1, UB2, LB2.
                        int d;
                        if (k == 1) d = rampVar.UB1TID;
                        else d = rampVar.UB2TID;

                        if (d > 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        //v3.2: this var is FloatPV
                                                        d,
                                                        Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, string.Format(AOLLocalization.Properties.Resources.ERRORAddingUpperBoundInputListFor, k.ToString(), "{0}") + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }

                        if (k == 1) d = rampVar.LB1TID;
                        else d = rampVar.LB2TID;

                        if (d > 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        //v3.2: this var is FloatPV
                                                        d,
                                                        Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, string.Format(AOLLocalization.Properties.Resources.ERRORAddingLowerBoundInputListFor, k.ToString(), "{0}") + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }

                    //do the output tags - these will be driven by the implementer. no status bit necessary.  

                    if (Var.ImplFlag > 0)
                    {//v3.2: native
                        // ImplFlag, ImplMove and ImplTarget go only to the write list, in that
                        // order, each only when its tag ID is positive.
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                    Var.ImplFlag,
                                                     Var.DisplayName,
                                                    m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingNoRampFlagToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                        if (ostr != "" || stat != 0) goto l_Error;
                    }
                    if (Var.ImplMove > 0)
                    {//v3.2: native
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                    Var.ImplMove,
                                                     Var.DisplayName,
                                                    m_IMPLWR_PDBackupStatus,
                                                    AOLLocalization.Properties.Resources.ERRORAddingRampMoveToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                        if (ostr != "" || stat != 0) goto l_Error;
                    }

                    if (Var.ImplTarget > 0)
                    {//v3.2: native; ImplTarget is FloatPV
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                    Var.ImplTarget,
                                                     Var.DisplayName,
                                                    m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingRampTargetToOutputListFor + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                        if (ostr != "" || stat != 0) goto l_Error;
                    }

                    // For PRC targets, RT1 and RT2 are read and UT1 and UT2 are written. The first
                    // pass ensured the four IDs are either all positive or all 0 or below.
                    if (xModel.ExtTargetType == (int)ExtTargetTypeEnum.PRC)
                    {
                        //use the timestamps too

                        //these read list items are only available if the targets are PRCs

                        if (rampVar.RT1ID > 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        //v3.2: this var is FloatPV
                                                        rampVar.RT1ID,
                                                        Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingControllerRunTimeStamp1For + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                        if (rampVar.RT2ID > 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS,
                                                        //v3.2: this var is FloatPV
                                                        rampVar.RT2ID,
                                                        Var.DisplayName,
                                                        m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingControllerRunTimeStamp2For + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_AI_Failed, ref m_IMPLRD_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                        // Unlike RT1ID and RT2ID, the update timestamps go to the write list.
                        if (rampVar.UT1ID > 0)
                        {
                            //v3.2: this var is IntPV
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                        rampVar.UT1ID,
                                                        Var.DisplayName,
                                                        m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingLoopUpdateTimeStamp1For + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                        if (rampVar.UT2ID > 0)
                        {
                            //v3.2: this var is IntPV
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                        rampVar.UT2ID,
                                                        Var.DisplayName,
                                                        m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingLoopUpdateTimeStamp2For + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }
                    else //otherwise use a single flag output that can be used to trigger the external implementation software
                    {
                        // For non-PRC targets, DMCPUpdateFlag takes the place of the four
                        // timestamps and is written only when positive.
                        if (Var.DMCPUpdateFlag > 0)
                        {
                            ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                        //v3.2: this var is IntPV
                                                        Var.DMCPUpdateFlag,
                                                        Var.DisplayName,
                                                        m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORAddingExternalTargetUpdateFlag + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                            if (ostr != "" || stat != 0) goto l_Error;
                        }
                    }

                }


                //ramp formula tagInEng outputs that are not already included in the output list will do in the write not in list.
                //these were any outputs that don't have an MV or OV and aren't specified as outputs

                //first outputs from math formulas:
                foreach (int TID in xModel.HsRampFormulaOutputTID)
                {
                    // Only formula outputs not in HsRampOutputTID are added here, so a tag already
                    // in the ramp output set is skipped by this loop.
                    if (!xModel.HsRampOutputTID.Contains(TID))
                    {
                        string strKey = TID.ToString();
                        // The tag is looked up by the TID's string form; a missing key throws and
                        // leads to the catch block.
                        TagInEng tagInEng = AppContentBase.m_dicTIDTagInEng[strKey];

                        //v3.2: all math formula outputs are native
                        ostr = AddItemToCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS,
                                                    TID,
                                                    tagInEng.Name,
                                                    m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ErrorEncounteredWhileAddingTagToLST_IMPLWRReturnedCode, m_IMPLWR_SL_Failed, ref m_IMPLWR_AI_Failed, ref m_IMPLWR_RL_Failed, out stat);

                        // A failed add here sets -41, whether the failure came from stat or from
                        // ostr.
                        if (stat != 0)
                        {
                            ostat = -41;
                        }
                        if (ostr != "" || stat != 0)
                        {
                            ostat = -41;
                            // The error text is logged and cleared, so this failure returns
                            // normally with ostat -41 rather than being thrown at l_Error.
                            if (ostr != "")
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, ostr, true);
                                ostr = "";//cleared since it is logged here 
                            }

                            goto l_Error;
                        }
                    }
                }


                //then resolve the CIM-IO read and write lists; a nonzero status alone is nonfatal

                    ostr = ResolveCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_READ_NO_SPEC_IDS, m_IMPLRD_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORResolvingInputList + " " + AOLLocalization.Properties.Resources.ReturnedCode1, AOLLocalization.Properties.Resources.NonfatalERRORResolvingInputList + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLRD_SL_Failed, ref m_IMPLRD_RL_Failed, out stat);
                    // A nonzero stat with an empty ostr sets -41 but still goes on to resolve the
                    // write list; only a non-empty ostr stops here.
                    if (stat != 0)
                        ostat = -41;
                    if (ostr != "")
                        goto l_Error;

                    // The write list is resolved even after a nonfatal read-list status, so an
                    // ostat of -41 can come from either list or from the formula loop.
                    ostr = ResolveCIMIOList((int)CIMIO.EngineTagManage.CALL_IS_WRITE_NO_SPEC_IDS, m_IMPLWR_PDBackupStatus, AOLLocalization.Properties.Resources.ERRORResolvingOutputList + " " + AOLLocalization.Properties.Resources.ReturnedCode1, AOLLocalization.Properties.Resources.NonfatalERRORResolvingOutputList + " " + AOLLocalization.Properties.Resources.ReturnedCode1, m_IMPLWR_SL_Failed, ref m_IMPLWR_RL_Failed, out stat);
                    if (stat != 0)
                        ostat = -41;
                    if (ostr != "")
                        goto l_Error;


            } //end of try
            catch (Exception e)
            {
                // An exception, such as a missing dictionary key, becomes ostr with its message
                // and stack trace. ostat keeps whatever value it had, so it can still be 0.
                ostr = e.Message + "\r\n" + e.StackTrace;
            }

            // Every exit reaches this label: an empty ostr returns normally with ostat as set, and
            // a non-empty one is thrown as a new Exception.
            l_Error:

            if (ostr.Length > 0)
            {
                // Appends the reflected class name and the method signature so the thrown message
                // names this routine.
                ostr = ostr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new System.Exception(ostr);
            }
        }
       

    }
}
