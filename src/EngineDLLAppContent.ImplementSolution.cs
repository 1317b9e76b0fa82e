/*
 * Runs one implementation cycle for a model's ramp points. A call with iPhase 12 fetches
 * setpoints, counts the loops that are on and records whether a critical point is off. A call with
 * iPhase 13 validates each point, computes a target and a per-step increment, optionally waits
 * through an operator or automatic accept/reject review, then steps the setpoints out through
 * ImpPut on a timer until every point finishes or a switch, steady-state or I/O check stops it.
 * The loop count, critical-off flag, overall flag and operation-OK value live in static fields, so
 * a phase 13 call relies on m_NumberOfRampLoopOn and m_bCritOff left by an earlier phase 12 call.
 * Every path except the run-type return ends in the ExitSolution tail. The tail clears a raised
 * new-setpoints alarm, rethrows a caught exception, publishes SigLastImplStat and statistics,
 * resets the accept/reject signal and copies m_LocOperOK into iOperationOK.
 */
using AOLServiceDLL;
using AOLUtils;
using System;

using AspenTech.AO.DUtils;


namespace AOLEngineDLL
{

    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// ostat ends as 0 on success, a positive code for a condition that stopped implementation,
        /// or a negative code for read, write, fetch and timer failures. Callee statuses keep their
        /// sign through products such as 5 * Math.Sign(lstat). fLastImplStat records the outcome
        /// along each decision and is published only when nonzero. iOperationOK is a ref parameter
        /// assigned only on the last line, so it keeps the caller's value on the early return and
        /// when an exception is rethrown.
        /// </summary>
        public static void ImplementSolution(IEngModel xModel, short iPhase, ref short iOperationOK, out int ostat)
        {
            // Holds either a unit-conversion message, which is cleared once logged, or the text of
            // an exception caught around the main body. A non-empty value at the tail is rethrown
            // after the alarm cleanup.
            string sErr = "";

            const string cmRoutineName = "ImplementSolution";

            int lstat;

            short i, k;

            // These are passed to ImpGet. The initialization fetch asks for setpoints without a
            // full fetch, the start of phase 13 asks for both, and each ramp step asks for
            // neither.
            bool GetSP, FullFetch;

            float fDiffVal;
            int iOn;
            AOLVar varr;
            RampVar rv;
            TagInEng xTagIn;

            string sFOV_Text = "";
            bool bItWorked = false;
            bool bPointOff = false;

            float fApoOnOff = 0;
            float fImpOn = 0;
            // Defaults to 1 so that, when SigProcRamp is not defined for the model, every "fImpOn
            // != 1 || fProcRamp != 1" test depends on SigRmpOnOff alone.
            float fProcRamp = 1;

            float fPrint = 0;
            // Published to SigLastImplStat at the tail only if nonzero. A successful
            // initialization never sets it, so nothing is written for that outcome.
            float fLastImplStat = 0;

            string xMess = "";

            float fAOQual;
            float fOutDMCHighVal;
            // Starts at 0 and is reset to 0 before the review. When SigOperAcceptReject is not
            // defined, the "!= 1" test after the review therefore still runs the automatic
            // accept/reject check.
            float fAcceptReject = 0;
            float fAutoAcceptReject = 0;
            float fNewSetpointsAlarm = 0;
            float fApoWakeUp = 0;
            float fRmpSSDetect = 0;
            float fRmpForceSS = 0;

            //  Timestamp used by the internal timer
            double dSolnTimeStamp = 0;

            //  Ramp counters: total ramp steps and ramp steps of the current time step
            short iCnt, iQual;
            float fRampVal;

            //  Per time step counters of critical violations and of variables still moving
            int nCritOff, nBounds, nSPLimits, nRampVariableCount;

            //For UpdateCalcTimeStatistics
            float[] fCalcTimeVals = new float[7];

            //For Date Variable
            float SigRmpDate = 0;
            float SigRmpTime = 0;
            string sSigAppDateString = "";
            string sSigAppTimeString = "";

            // True while SigNewSetpointsAlarm is raised and not yet cleared. The three clearing
            // blocks (after the review, at EndOfRamping and at ExitSolution) each run only while
            // it is true. A failed clear leaves it true, so the next block tries again.
            bool bNewSetpointsAlarmSet = false;
            // OLE Automation date taken when the alarm is raised. It is handed to
            // EnsureEnoughElapsedTime before each attempt to clear the alarm.
            double dNewSetpointsAlarmSetTime = 0;

            ostat = 0;

            try
            {
                //********************************************
                //* Retrieve APOnOff signal
                //********************************************
                lstat = 0;
                bItWorked = false;
                bPointOff = false;
                fLastImplStat = 0;

                fProcRamp = 1;
                // Initialize in case of error getting SigProcRamp
                if (m_AOLRunType == 2)
                {
                    // With m_AOLRunType 2 the method returns at once. No signal is read or
                    // written, ExitSolution is skipped, ostat stays 0 and iOperationOK keeps the
                    // caller's value.
                    return;
                }

                // When m_RWSup is anything but 1, no phase work runs. The jump still reaches the
                // tail, so -16 is written to SigLastImplStat and iOperationOK receives the current
                // m_LocOperOK.
                if (m_RWSup != 1)
                {
                    ostat = 113;       // RWSup set
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.WriteSuppressEnabledNoActionTaken, true);
                    fLastImplStat = -16;
                    goto ExitSolution;
                }

                // The switch reads happen before the phase is examined: SigApoOnOff without a
                // model, then SigRmpOnOff and the optional SigProcRamp for the model. A failure in
                // any of them ends either phase with fLastImplStat -17 before any data is fetched.
                AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigApoOnOff", ref fApoOnOff, out lstat);
                if (lstat != 0)
                {
                    ostat = -3;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORGettingValueForAPOOnOffSignal, true);
                    fLastImplStat = -17;
                    goto ExitSolution;
                }

                AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigRmpOnOff", ref fImpOn, out lstat);
                if (lstat != 0)
                {
                    ostat = -4;

                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORGettingValueForClosedLoopSignal, true);

                    fLastImplStat = -17;
                    goto ExitSolution;
                }


                if (SigDefined("SigProcRamp", xModel))
                {
                    AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigProcRamp", ref fProcRamp, out lstat);
                    if (lstat != 0)
                    {
                        ostat = -4;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORReadingSigProcRamp, true);
                        fLastImplStat = -17;
                        goto ExitSolution;
                    }
                } // If DefinedSig("SigProcRamp",


                // Initialization resets the static state that phase 13 reads, fetches the
                // setpoints and classifies each point by its initial loop status.
                if (iPhase == 12)
                {

                    if (AppContentBase.m_MessageLevel >= 2) { MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.StartingInitializationPhase, true); }

                    // m_LocOperOK starts at 1 here, and this is the only place it is raised; later
                    // steps of both phases only lower it to 0. m_fOV_RFlag is cleared only in this
                    // phase, so the ">= 0" test on it in phase 13 sees 0 unless phase 13 has
                    // already set a flag.
                    m_LocOperOK = 1;
                    m_bCritOff = false;
                    m_NumberOfRampLoopOn = 0;
                    m_fOV_RFlag = 0;

                    // InitVar runs on every point before the fetch below.
                    foreach (RampVar crv in xModel.RmpCol)
                    {
                        rv = crv;
                        rv.InitVar();
                    }

                    GetSP = true;
                    FullFetch = false;

                    ImpGet(xModel, iPhase, GetSP, FullFetch, out lstat);

                    if ((lstat != 0) || (AppContentBase.m_MessageLevel >= 3))
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.RawStatusCodeReturnedFromImpGet, lstat.ToString()), true);
                    }

                    if (lstat != 0)
                    {
                        // Keeps the sign of the fetch status: lstat 3 gives ostat 5 and lstat -7
                        // gives ostat -5.
                        ostat = 5 * Math.Sign(lstat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORInInitialFetchOfImplementationData, true);
                        fLastImplStat = -12;
                        goto ExitSolution;
                    }

                    // An empty collection chooses its status from the switches. SigRmpOnOff or
                    // SigProcRamp exactly 0 gives 100; any other values, including 2, give 101.
                    // Both record fLastImplStat -6.
                    if (xModel.RmpCol.Count <= 0)
                    {
                        m_LocOperOK = 0;    // All loops off due to No Implementation Points detected

                        if ((fImpOn == 0) || (fProcRamp == 0))
                        {
                            ostat = 100;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoImplementationPointsDetectedOpenLoop, true);
                            fLastImplStat = -6;
                            goto ExitSolution;
                        }

                        ostat = 101;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoImplementionPointsDetectedClosedLoop, true);
                        fLastImplStat = -6;
                        goto ExitSolution;
                    }


                    // Counts points whose IniLoopStatus is on into m_NumberOfRampLoopOn. Each
                    // point that is off gets RampFlagVal -2, or -3 when its control state reads
                    // OFF. An off point marked DMCCritical also sets m_bCritOff.
                    foreach (RampVar crv in xModel.RmpCol)
                    {
                        rv = crv;
                        // Any exception from this lookup, or from later point handling, is caught
                        // by the outer catch and rethrown at the tail.
                        varr = AppContentBase.m_dicVIDVar[rv.VarID.ToString()];


                        if (rv.IniLoopStatus == true)
                        {

                            m_NumberOfRampLoopOn += 1;
                        } /* fIniLoopStatus enabled */
                        else
                        {
                            if (varr.DMCCritical)
                            {
                                m_bCritOff = true;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.CriticalVariableOffOnInitialization, varr.DisplayName), true);
                            }

                            rv.RampFlagVal = -2;

                            //  Find control state Auto or Cascade off
                            m_sCtrlState = rv.CtrlState.TrimStart();  // trim off padding for string

                            if (m_sCtrlState == "OFF")
                            {
                                rv.RampFlagVal = -3;
                            }

                            rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                        }
                    }

                    // With no loops implemented, set No Implementation Flag #7

                    if (m_NumberOfRampLoopOn <= 0)
                    {
                        m_LocOperOK = 0;
                    }

                    // Critical Variable Off Flag

                    if (m_bCritOff == true)
                    {
                        // A critical point that is off outranks the loop count. It gives status
                        // 102 and fLastImplStat -8 even when other loops are on.
                        ostat = 102;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.CriticalVariableSOffOnInitialization, true);
                        fLastImplStat = -8;
                        goto ExitSolution;
                    }

                    //  Loop Off for Implementation Points
                    if (m_NumberOfRampLoopOn > 0)
                    {
                        // At least one loop on and no critical point off is the only successful
                        // initialization. The jump lands at the end of the try, fLastImplStat
                        // stays 0 and nothing is written to SigLastImplStat.
                        goto EndOfInitialization;
                    }

                    // All loops are off. Status is 103 when both switches are exactly 1 and 104
                    // otherwise, and both record -7. For example, SigRmpOnOff 1 with SigProcRamp 0
                    // gives 104.
                    if ((fImpOn == 1) && (fProcRamp == 1))
                    {
                        ostat = 103;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, "IMPSOL: " + AOLLocalization.Properties.Resources.AllLoopsOffControlOptClosedLoop, true);
                        fLastImplStat = -7;
                        goto ExitSolution;
                    }

                    ostat = 104;

                    MessageUtils.LogMessageToEngineLog(m_fnEngine, "IMPSOL: " + AOLLocalization.Properties.Resources.AllLoopsOffControlOptOpenLoop, true);
                    fLastImplStat = -7;
                    goto ExitSolution;

                } // 	If iPhase = INITIALIZE Then



                // The implementation phase runs in order: a full fetch, per-point validation and
                // target setup, switch checks, an optional review period, then the stepped ramp.
                if (iPhase == 13)
                {
                    if (AppContentBase.m_MessageLevel >= 2)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.StartingImplementationPhase, true);
                    }

                    // A non-negative RampOffset aligns the timer once here, calling AOLTimer with
                    // the timestamp reset to 0. With a negative offset this call is skipped, and
                    // the first AOLTimer call in the review or ramp gets dSolnTimeStamp 0.
                    if (xModel.RampOffset >= 0.0f)
                    {
                        //  Synchronize Timer with Ramp Frequency and Ramp Offset
                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.SyncronizingTimerWithRampFreqAndRampOffset, m_RampFreq, xModel.RampOffset), true);
                        }

                        dSolnTimeStamp = 0;
                        // The period argument is m_RampFreq * 60. dSolnTimeStamp is passed by ref
                        // and carried into every later AOLTimer call in the review and ramp loops.
                        AOLTime.AOLTimer(4, m_RampFreq * 60, xModel.RampOffset, ref dSolnTimeStamp, "", ref lstat, ref AppContentBase.m_DMaster);
                    }


                    GetSP = true; FullFetch = true;

                    ImpGet(xModel, iPhase, GetSP, FullFetch, out lstat);


                    if (lstat != 0 || AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ImplementSolutionRawStatusCodeReturnedFromImpGet, lstat.ToString()), true);
                    }


                    if (lstat != 0)
                    {
                        // Keeps the sign: a positive ImpGet status gives 11 and a negative one
                        // gives -11.
                        ostat = 11 * Math.Sign(lstat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORDoingFullFetch, true);
                        fLastImplStat = -13;
                        goto ExitSolution;
                    } //  If lStat <> 0 Then


                    // Handles an empty collection the same way as initialization, but with codes
                    // 105 and 106.
                    if (xModel.RmpCol.Count <= 0)
                    {
                        m_LocOperOK = 0;

                        if ((fImpOn == 0) || (fProcRamp == 0))
                        {
                            ostat = 105;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoPointsDetectedOpenLoop, true);
                            fLastImplStat = -6;
                            goto ExitSolution;
                        }
                        ostat = 106;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoPointsDetectedClosedLoop, true);
                        fLastImplStat = -6;
                        goto ExitSolution;
                    }


                    // With no loops implemented, set No Implementation Flag #7

                    if (m_NumberOfRampLoopOn <= 0)
                    {
                        // m_NumberOfRampLoopOn is the count left by the last phase 12 call, not a
                        // recount of this fetch. This case marks the run points-off instead of
                        // exiting, so the output indicators are still written below.
                        m_LocOperOK = 0;

                        if ((fImpOn == 1) && (fProcRamp == 1))
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.AllLoopsOffControlOptClosedLoop, true);
                        }
                        else
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.AllLoopsOffControlOptOpenLoop, true);
                        }


                        fLastImplStat = -7;
                        bPointOff = true;
                    } //  If LoopOnCounter <= 0 Then



                    // Critical Variable Off Flag
                    if (m_bCritOff == true)
                    {
                        // A critical point that was off at initialization sets overall flag -5
                        // when both switches are 1, and -1 otherwise. It marks the run points-off
                        // with fLastImplStat -8 rather than exiting.
                        if ((fImpOn == 1) && (fProcRamp == 1))
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.CriticalVariableOffControlOptInInitPhaseClosedLoop, true);
                            m_fOV_RFlag = -5;
                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                        }
                        else
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.CriticalVariableOffControlOptInInitPhaseOpenLoop, true);
                            m_fOV_RFlag = -1;
                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                        }

                        fLastImplStat = -8;
                        bPointOff = true;
                    } //  If bCritOff = True Then

                    //  Gets the implementation steady state detection flag
                    AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigRmpSSDetect", ref fRmpSSDetect, out lstat);
                    if (lstat != 0)
                    {
                        ostat = -16;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorGettingImplementationSteadyStateDetectionSignalSigRmpSSDetect, true);
                        fLastImplStat = -17;
                        goto ExitSolution;
                    }
                    //  Gets the implementation force steady state flag

                    AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigRmpForceSS", ref fRmpForceSS, out lstat);

                    if (lstat != 0)
                    {
                        ostat = -17;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorGettingImplemetationForceSignalSigRmpForceSS, true);

                        fLastImplStat = -17;
                        goto ExitSolution;
                    }

                    //  If no steady state detection or no force steady state flag
                    if ((fRmpSSDetect != 1) && (fRmpForceSS != 1))
                    {
                        // The plant must be reported steady (SigRmpSSDetect 1) or forced steady
                        // (SigRmpForceSS 1). Otherwise the run is marked points-off with flag -14
                        // and fLastImplStat -5. If an earlier check already left a negative
                        // m_fOV_RFlag, that flag and its fLastImplStat are kept.
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoImplementationDueToUnsteadyPlant, true);

                        if (m_fOV_RFlag >= 0)
                        {
                            m_fOV_RFlag = -14;
                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                            bPointOff = true;
                            fLastImplStat = -5;
                        }
                    }

                    //  Initialize SigRmpForceSS to off
                    float bForceSS_off = 0;

                    // SigRmpForceSS is written back to 0 right after it is read, so a forced
                    // steady state applies to one run. The local fRmpForceSS keeps the value read,
                    // and the steady-state tests in the review and ramp loops still use it.
                    AOLSigIO(AOLSigIOEnum.AOLASIRSET, null, "SigRmpForceSS", ref bForceSS_off, out lstat);
                    if (lstat != 0)
                    {
                        ostat = -19;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorInitializingImplemetationForceSignalSigRmpForceSS, true);

                        fLastImplStat = -17;
                        goto ExitSolution;
                    }


                    // iOn counts points whose LoopStatus is on as fetched, before the adjustments
                    // below change it. A count of 0 drops m_LocOperOK after the loop.
                    iOn = 0;
                    foreach (RampVar crv in xModel.RmpCol)
                    {
                        rv = crv;
                        varr = AppContentBase.m_dicVIDVar[rv.VarID.ToString()];


                        // The variable's RTO result tag is read from its value object keyed "0".
                        // The units group converts it into fOutDMCHighVal, the value the start
                        // position is compared against below.
                        xTagIn = AppContentBase.m_dicTIDTagInEng[varr.RTOResultsValue.ToString()];
                        fAOQual = (float)xTagIn.ValueObjects["0"].Value;
                        sErr = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.UnitConversion(xTagIn, varr, fAOQual, out fOutDMCHighVal);
                        // A conversion failure is logged and marks the run points-off with overall
                        // flag -7 and status 35. The point is still processed with whatever
                        // fOutDMCHighVal the conversion returned.
                        if (sErr != "")
                        {
                            ostat = 35;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
                            m_fOV_RFlag = -7;
                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                            bPointOff = true;
                            sErr = ""; //  Need to clear this , because we are done.
                        }

                        //  Set TOL to 0.5e-3, with support for values approaching 0.0
                        if (System.Math.Abs(fOutDMCHighVal) <= 0.1) {
                            // Example: a magnitude of 0.05 takes this fixed 0.0005, while 200
                            // takes the else branch and gives 200 * 0.0005 = 0.1. SPTol later
                            // spaces the HI and LO limits apart while ramping.
                            rv.SPTol = 0.0005f;
                        } else {
                            rv.SPTol = Math.Abs(fOutDMCHighVal) * 0.0005f;
                        }


                        if (rv.LoopStatus == true)
                            iOn += 1;


                        // This chain settles the loop state in priority order. A point off at
                        // initialization is forced off and keeps the flag set then. A false VarOK
                        // gives flag -7. A loop that is now off gives -2, or -3 from the trimmed
                        // control state.
                        if (rv.IniLoopStatus == false)
                            rv.LoopStatus = false;


                        else if (rv.VarOK == false)
                        {
                            rv.RampFlagVal = -7;
                            rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                            rv.LoopStatus = false;
                        }
                        else if (rv.LoopStatus == false)
                        {

                            rv.RampFlagVal = -2;

                            //  Find control state Auto or Cascade off
                            m_sCtrlState = rv.CtrlState.TrimStart();  // trim off padding for string

                            if (m_sCtrlState == "OFF")
                            {
                                rv.RampFlagVal = -3;
                            }

                            rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);

                        }

                        // Any critical point that ends up off, for any of the reasons above, stops
                        // the whole implementation with overall flag -5 and status 35.
                        if ((rv.LoopStatus == false) && (varr.DMCCritical == true))
                        {
                            ostat = 35;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.CriticalVariableOffSolutionImplementationStopped, true);
                            m_fOV_RFlag = -5;
                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                            bPointOff = true;
                        }


                        //  Check that bounds are in the right place
                        if ((rv.LowboundVal > rv.UpboundVal) && (rv.LoopStatus == true))
                        {
                            // Crossed bounds on an active loop give point flag -8 and status 13,
                            // whether or not the point is critical; only a critical point also
                            // sets overall flag -5. A point caught here or in the next branch gets
                            // no target, increment or MoveFlag update in this pass.
                            ostat = 13;
                            if (varr.DMCCritical)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.CriticalVariableBoundsCrossedImplementationStopped, varr.NameWORoot), true);
                                m_fOV_RFlag = -5;
                                sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                                bPointOff = true;
                            }
                            else
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.NonCriticalVariableBoundsCrossedPointOff, varr.NameWORoot), true);
                            }

                            rv.RampFlagVal = -8f;
                            rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                        }
                        else if ((rv.RampType != (short)Utils.RampTypeEnum.TypSP) && (rv.LoopStatus == true) && (rv.DMCLowVal > rv.DMCHighVal))
                        {
                            //  Bounds out of Alignment
                            if (varr.DMCCritical)
                            {
                                ostat = 14;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.CriticalVariableSPLimitsCrossedImplementationStopped, varr.NameWORoot), true);
                                m_fOV_RFlag = -5;
                                sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                                bPointOff = true;
                            }
                            else
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.NonCriticalVariableSPLimitsCrossedPointOff, varr.NameWORoot), true);
                            }
                            // Flag -9 applies to critical and non-critical points alike. Status 14
                            // and overall flag -5 were set only for critical ones.
                            rv.RampFlagVal = -9f;
                            rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                        }
                        else
                        {
                            // The distance to the converted RTO value counts only with a good
                            // start position (quality 0); a bad one gives 0 and MoveSign 0. For
                            // example, start 10 and converted value 15 give fDiffVal 5 and
                            // MoveSign 1.
                            if (rv.StartPosQual == 0)
                            {
                                fDiffVal = fOutDMCHighVal - rv.StartPosVal;
                            }
                            else
                            {
                                fDiffVal = 0;
                            }

                            //  Sign Check
                            if (fDiffVal != 0)
                                rv.MoveSign = (short)Math.Sign(fDiffVal);
                            else
                                rv.MoveSign = 0;


                            // Only active loops get MoveFlag 1 here; an inactive point keeps the
                            // MoveFlag it already had.
                            if (rv.LoopStatus == true)
                                rv.MoveFlag = 1;


                            // For variables whose set-point change option lies in the alarm range,
                            // the limit being ramped is compared with its value from
                            // initialization. A change blocks the point outright under
                            // AlarmIfAnyChange; under the other options it blocks only when the
                            // change runs against MoveSign.
                            if (varr.SetPointChangeOption >= (short)Utils.SetPointChangeOptionEnum.AlarmIfAnyChange && varr.SetPointChangeOption <= (short)Utils.SetPointChangeOptionEnum.AlarmIfNotSameDirection && rv.LoopStatus == true)
                            {

                                float fDiff = 0;
                                float fIniVal = 0;
                                float fNewVal = 0;
                                string xType = "";


                                // RampType chooses the pair to compare. TypSP compares the
                                // setpoint, counted only when the current and initial qualities
                                // are both 0. TypHI and TypLO compare the HI or LO limit. TypBOTH
                                // compares the HI limit when moving up and the LO limit otherwise.
                                if (rv.RampType == (short)Utils.RampTypeEnum.TypSP)
                                {

                                    if (rv.SPQual == 0 && rv.IniSPQual == 0)
                                    {
                                        fDiff = rv.SPVal - rv.IniSPVal;
                                    }
                                    else
                                    {
                                        fDiff = 0;
                                    }


                                    fIniVal = rv.IniSPVal;
                                    fNewVal = rv.SPVal;
                                    xType = "Setpoint";

                                }

                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypHI)
                                {
                                    fDiff = rv.DMCHighVal - rv.IniDMCHighVal;
                                    fIniVal = rv.IniDMCHighVal;
                                    fNewVal = rv.DMCHighVal;

                                    xType = "Setpoint HI";
                                }


                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypLO)
                                {
                                    fDiff = rv.DMCLowVal - rv.IniDMCLowVal;
                                    fIniVal = rv.IniDMCLowVal;
                                    fNewVal = rv.DMCLowVal;

                                    xType = "Setpoint LO";

                                }

                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypBOTH)
                                {
                                    if (rv.MoveSign > 0)
                                    {
                                        fDiff = rv.DMCHighVal - rv.IniDMCHighVal;
                                        fIniVal = rv.IniDMCHighVal;
                                        fNewVal = rv.DMCHighVal;

                                        xType = "Setpoint HI";
                                    }
                                    else
                                    {
                                        fDiff = rv.DMCLowVal - rv.IniDMCLowVal;
                                        fIniVal = rv.IniDMCLowVal;

                                        fNewVal = rv.DMCLowVal;

                                        xType = "Setpoint LO";

                                    }
                                }


                                // Example: with MoveSign 1, the HI limit moving from 100 to 98
                                // gives fDiff -2 with sign -1, so the point is blocked even under
                                // the same-direction option. A move from 100 to 103 would pass
                                // that option but not AlarmIfAnyChange.
                                if (fDiff != 0)
                                {
                                    if (varr.SetPointChangeOption == (short)Utils.SetPointChangeOptionEnum.AlarmIfAnyChange)
                                    {
                                        rv.MoveFlag = 0;
                                    }
                                    else if (Math.Sign(fDiff) != rv.MoveSign)
                                    {    //  Detect the conditon of the difference not equaling 0 and not equal in sign

                                        rv.MoveFlag = 0;
                                    }

                                    if (rv.MoveFlag == 0)
                                    {
                                        // The custom format ######.#### shows at most four
                                        // decimals and no leading zero, so 0.5 prints as .5.
                                        xMess = " " + varr.NameWORoot + " " + xType + " Parm = " + fIniVal.ToString("######.####") + " Ramp = " + fNewVal.ToString("######.####");

                                        // Only a critical point stops the whole implementation,
                                        // with status 38 and overall flag -5. A non-critical point
                                        // is just skipped with point flag -11.
                                        if (varr.DMCCritical == true)
                                        {
                                            ostat = 38;
                                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.CriticalVariableSPChangedImplementationStopped + "\r\n" + xMess, true);
                                            m_fOV_RFlag = -5;
                                            sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                                            bPointOff = true;
                                        }
                                        else
                                        {
                                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.NonCriticalVariableSPChangedPointOff + "\r\n" + xMess, true);
                                        }

                                        rv.RampFlagVal = -11;
                                        rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);

                                        // Skips the target calculation and goes to the point's
                                        // closing step, so a blocked point keeps its earlier
                                        // RampTargetVal and IncrMove.
                                        goto PtNotImplemented;
                                    }  //   Test if variable is Marked as No Move

                                }

                            }


                            //  Take steps if needed
                            if ((System.Math.Abs(fDiffVal) <= rv.StepBoundVal) || (rv.StartPosQual != 0))
                            {
                                // Within one step bound, or with a bad start position, the target
                                // is the point's RTOResultsVal itself. Otherwise it is one step
                                // bound from the start in the move direction: start 10, fDiffVal 5
                                // and StepBoundVal 2 give target 12 and, for an active loop, flag
                                // 2.
                                rv.RampTargetVal = rv.RTOResultsVal;
                            }
                            else
                            {
                                rv.RampTargetVal = rv.StartPosVal + rv.MoveSign * rv.StepBoundVal;
                                if (rv.LoopStatus == true)
                                    rv.RampFlagVal = 2;

                                rv.BNDTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                            }

                            // Enforce bounds

                            //  Reset to TagGood regardless.
                            rv.RampTargetQual = 0;

                            // From a start at or below the upper bound, or from a bad start, an
                            // excess target is clamped with flag 4. For example, Upbound 100,
                            // start 95 and target 103 give target 100.
                            if (rv.RampTargetVal > rv.UpboundVal)
                            {
                                if ((rv.StartPosVal <= rv.UpboundVal) || (rv.StartPosQual != 0))
                                {
                                    rv.RampTargetVal = rv.UpboundVal;
                                    if (rv.LoopStatus == true)
                                        rv.RampFlagVal = 4;


                                    rv.BNDTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                                }
                                else
                                {
                                    //  Start position is already above the upper bound
                                    if (rv.StartPosVal < rv.RampTargetVal)
                                    {
                                        // The start is already above the bound and the target lies
                                        // further up. The point is not moved at all and gets flag
                                        // -12.
                                        rv.RampTargetVal = rv.UpboundVal;

                                        if (rv.LoopStatus == true)
                                            rv.RampFlagVal = -12;


                                        rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                                        rv.MoveFlag = 0;
                                        goto PtNotImplemented;
                                    }

                                    // The start is above the bound but the target is below the
                                    // start. The target stays above the bound unless
                                    // ImplBoundsHonored is 2 or the start is within one step bound
                                    // of it. With Upbound 100 and StepBoundVal 2, start 101 and
                                    // target 100.5 become 100, while start 105 and target 103 stay
                                    // at 103 unless ImplBoundsHonored is 2.
                                    if (xModel.ImplBoundsHonored == 2)
                                    {
                                        //   Needed only in cases where ImplBoundsHonored = Force Bounds
                                        rv.RampTargetVal = rv.UpboundVal;
                                    }

                                    if (System.Math.Abs(rv.StartPosVal - rv.UpboundVal) <= rv.StepBoundVal)
                                    {
                                        rv.RampTargetVal = rv.UpboundVal;
                                    }
                                }
                            }

                            // Mirrors the upper checks for the lower bound: flag 3 for a clamp,
                            // and -13 when the start is already below the bound and the target
                            // lower still.
                            if (rv.RampTargetVal < rv.LowboundVal)
                            {
                                if ((rv.StartPosVal >= rv.LowboundVal) || (rv.StartPosQual != 0))
                                {
                                    rv.RampTargetVal = rv.LowboundVal;
                                    if (rv.LoopStatus == true)
                                        rv.RampFlagVal = 3;

                                    rv.BNDTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                                }
                                else
                                {
                                    //  Start position is already below the lower bound
                                    if (rv.StartPosVal > rv.RampTargetVal)
                                    {
                                        rv.RampTargetVal = rv.LowboundVal;
                                        if (rv.LoopStatus == true)
                                            rv.RampFlagVal = -13;

                                        rv.NRmpTxt = AOLConstants.GetImpFlagText((short)rv.RampFlagVal);
                                        rv.MoveFlag = 0;
                                        goto PtNotImplemented;
                                    }

                                    if (xModel.ImplBoundsHonored == 2)
                                    {
                                        //   Needed only in cases where ImplBoundsHonored = Force Bounds
                                        rv.RampTargetVal = rv.LowboundVal;
                                    }

                                    if (System.Math.Abs(rv.LowboundVal - rv.StartPosVal) <= rv.StepBoundVal)
                                    {   // If the bound is within a step, the target is moved to the lower limit
                                        rv.RampTargetVal = rv.LowboundVal;
                                    }
                                }
                            }


                            //   Reinitialize the move from the start position
                            if (rv.StartPosQual == 0)
                            {
                                // The move and its sign are recomputed after clamping, so MoveSign
                                // follows the final target. A clamp back to the start position
                                // makes both 0.
                                rv.RampMoveValue = rv.RampTargetVal - rv.StartPosVal;
                            }
                            else
                            {
                                rv.RampMoveValue = 0;
                            }

                            //  Sign Check
                            if (rv.RampMoveValue != 0f)
                                rv.MoveSign = (short)Math.Sign(rv.RampMoveValue);
                            else
                                rv.MoveSign = 0;

                            rv.RampMoveQual = 0;


                            if (rv.StartPosQual == 0)
                            {
                                // The move is spread over ImplPeriod + 1 steps: start 10, target
                                // 12 and ImplPeriod 3 give IncrMove 0.5. A bad start position
                                // gives 0, which ends the ramp for that point at its first step.
                                rv.IncrMove = (rv.RampTargetVal - rv.StartPosVal) / (varr.ImplPeriod + 1f);
                            }
                            else
                            {
                                rv.IncrMove = 0;
                            }
                        }

                    // Every path of a point's processing arrives here. A point whose MoveFlag is 0
                    // has its sign cleared so it carries no direction into the ramp.
                    PtNotImplemented:
                        if (rv.MoveFlag == 0)
                        {
                            rv.MoveSign = 0;
                        }

                    }

                    if (iOn <= 0)
                    {
                        m_LocOperOK = 0;
                    }



                    // Check if main switch is set to Switch OFF (LOC_OPER_OK = off).
                    if (fApoOnOff != 1f)
                    {
                        // The main switch is tested only after all points are evaluated, so point
                        // flags are set even when the switch is off. This marks the run points-off
                        // and does not exit.
                        m_LocOperOK = 0;

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "APO switch OFF", true);


                        bPointOff = true;
                        m_fOV_RFlag = -6;
                        sFOV_Text = "Main APO switch OFF";
                        fLastImplStat = -4;

                    }

                    if ((fImpOn != 1f) || (fProcRamp != 1f))
                    {
                        // When both switches are off, this later assignment wins: overall flag -1
                        // and fLastImplStat -3 replace the -6 and -4 set just above.
                        m_LocOperOK = 0;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SolutionImplementationSwitchOFF, true);


                        bPointOff = true;

                        m_fOV_RFlag = -1;
                        sFOV_Text = "Implementation switch OFF";
                        fLastImplStat = -3;
                    }


                    // Update1 runs on every point each time. Update2, with the overall flag text,
                    // follows only when some condition marked the run points-off.
                    foreach (RampVar crv in xModel.RmpCol)
                    {
                        rv = crv;
                        rv.Update1();
                    }

                    if (bPointOff == true)
                    {
                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            rv.Update2(sFOV_Text, m_fOV_RFlag);  //   Updates the Ramp Flag Text and the Flag Values
                        }
                    }


                    // Determines whether Solution Implementation is turned to print out
                    AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigRmpPrint", ref fPrint, out lstat);
                    if (lstat != 0)
                    {
                        ostat = -15;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORGettingValuePrintFlag, true);
                        fLastImplStat = -17;
                        goto ExitSolution;
                    }

                    // fPrint is read only once, above. Its value also decides the Final report at
                    // EndOfRamping, including when the review or ramp jumps there.
                    if (fPrint == 1)
                    {
                        if (AppContentBase.m_MessageLevel >= 3) { MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointImplementationReportUpdated, true); }

                        ImpPrtNew(xModel, "Preliminary", out lstat);
                    }

                    // With points off and ResRampPVCals 1, every point's status is reset before
                    // the indicators are written.
                    if ((bPointOff == true) && (xModel.ResRampPVCals == 1))
                    {

                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            rv.ResetStatus();
                        }
                    }




                    // apo_ignwrfails is called with 0 before the indicator and setpoint writes.
                    // The tail calls it again with 1 or 0 taken from m_AllowNonCritWrFails.
                    AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    if (AppContentBase.m_MessageLevel >= 3) { MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.RamperCalculationsOutputToDCSIMS, true); }

                    ImpPutOI(xModel, out lstat);
                    if ((lstat != 0) || (AppContentBase.m_MessageLevel >= 3))
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.RawStatusCodeReturnedFromImpPutOI, lstat.ToString()), true);
                    }

                    if (lstat != 0)
                    {
                        // Writes ±111, keeping the sign of ImpPutOI's status.
                        ostat = 111 * Math.Sign(lstat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, "ImpSol: " + AOLLocalization.Properties.Resources.ERRORWritingOutOutputIndicators, true);
                        fLastImplStat = -14;
                        goto ExitSolution;
                    }

                    if (bPointOff == true)
                    {
                        // The indicators were written first, so the stop conditions' flags reach
                        // the output. Status 108 then ends the phase without review or ramping,
                        // and fLastImplStat keeps the value of whichever condition set it last.
                        ostat = 108;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.AboveConditionsPreventImplementation, true);
                        goto ExitSolution;
                    }

                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigLastImplStat Defined=" + SigDefined("SigLastImplStat", xModel), true);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigOperAcceptReject Defined=" + SigDefined("SigOperAcceptReject", xModel), true);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigAutoAcceptReject Defined=" + SigDefined("SigAutoAcceptReject", xModel), true);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigNewSetpointsAlarm Defined=" + SigDefined("SigNewSetpointsAlarm", xModel), true);
                    }


                    // ========================
                    // Request accept and reject
                    // ==========================

                    if (xModel.RampDelay > 0.0f)
                    {
                        // The review runs only with a positive RampDelay. The operator signal is
                        // reset to 0 and the new-setpoints alarm raised before waiting. Each
                        // failure in the review jumps to EndOfRamping with flag -16, so indicators
                        // and the alarm are still handled.
                        fAcceptReject = 0;

                        //  Reset the Operator accept/reject flag as it might contain data from the previous implementation
                        if (SigDefined("SigOperAcceptReject", xModel))
                        {
                            AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigOperAcceptReject", ref fAcceptReject, out lstat);

                            if (lstat != (int)AOLSigIOError.AOLASIO_NOERR)
                            {
                                ostat = -4;

                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORWriting, "SigOperAcceptReject"), true);

                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ResetOperatorAcceptRejectSigOperAcceptReject, fAcceptReject), true);
                            }
                        }

                        fNewSetpointsAlarm = 1;

                        if (SigDefined("SigNewSetpointsAlarm", xModel))
                        {
                            AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigNewSetpointsAlarm", ref fNewSetpointsAlarm, out lstat);

                            if (lstat != (int)AOLSigIOError.AOLASIO_NOERR)
                            {
                                ostat = -4;

                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORWriting, "SigNewSetpointsAlarm"), true);
                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            // Recorded only after a successful raise, so the clearing blocks run
                            // only for an alarm that was actually set.
                            bNewSetpointsAlarmSet = true;
                            dNewSetpointsAlarmSetTime = DateTime.Now.ToOADate();


                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.NewSetpointsAvailableSigNewSetpointsAlarm, fNewSetpointsAlarm), true);
                            }
                        } //  If DefinedSignal("SigNewSetpointsAlarm", xModel) Then



                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.SetpointReviewStartingGRampDelay, xModel.RampDelay) + "  gRampFreq=" + m_RampFreq, true);
                        }

                        // The review waits RampDelay / m_RampFreq timer periods, compared as a
                        // float: RampDelay 10 with m_RampFreq 2 gives 5 periods, and RampDelay 5
                        // gives k 1 and 2 only. Each period waits first, then re-reads the
                        // switches, the accept/reject signal, the wake-up signal and steady state.
                        for (k = 1; k <= xModel.RampDelay / m_RampFreq; k++)
                        {
                            AOLTime.AOLTimer(4, m_RampFreq * 60, xModel.RampOffset, ref dSolnTimeStamp, "", ref lstat, ref AppContentBase.m_DMaster);
                            if (lstat != 0)
                            {
                                ostat = -22;

                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORSettingUpInternalTimer, true);

                                bPointOff = true;

                                m_fOV_RFlag = -17;
                                sFOV_Text = "TIMER ERROR";


                                fLastImplStat = -18;
                                goto EndOfRamping;
                            }


                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.SetpointReviewITime, k), true);
                            }

                            // Get Protected APO start up signal
                            AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigApoOnOff", ref fApoOnOff, out lstat);
                            // Unlike the reads before the phase, a failed read here marks the run
                            // points-off with flag -16. It then goes to EndOfRamping rather than
                            // straight to the tail.
                            if (lstat != 0)
                            {
                                ostat = 20 * Math.Sign(lstat);
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORGettingValueForAPOOnOffSignal, true);


                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            //  Close implementation loop Off Flag
                            AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigRmpOnOff", ref fImpOn, out lstat);
                            if (lstat != 0)
                            {
                                ostat = 21 * Math.Sign(lstat);
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORGettingValueForImplementationOnOffSignal, true);
                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            if (SigDefined("SigProcRamp", xModel))
                            {
                                AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigProcRamp", ref fProcRamp, out lstat);

                                if (lstat != 0)
                                {
                                    ostat = 21 * Math.Sign(lstat);
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ERRORReading, "SigProcRamp"), true);
                                    bPointOff = true;

                                    m_fOV_RFlag = -16;
                                    sFOV_Text = "IO ERROR";

                                    fLastImplStat = -17;
                                    goto EndOfRamping;
                                }
                            } // If DefinedSig("SigProcRamp",

                            // A switch turned off during the review stops implementation before
                            // any setpoint is written.
                            if (fApoOnOff != 1)
                            {
                                m_LocOperOK = 0;

                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.APOSwitchOFFSigApoOnOff, true);
                                bPointOff = true;

                                m_fOV_RFlag = -6;
                                sFOV_Text = "Main APO switch OFF";
                                fLastImplStat = -4;

                                goto EndOfRamping;
                            }

                            if ((fImpOn != 1f) || (fProcRamp != 1f))
                            {
                                m_LocOperOK = 0;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SolutionImplementationSwitchOFF, true);
                                bPointOff = true;

                                m_fOV_RFlag = -1;
                                sFOV_Text = "Implementation switch OFF";
                                fLastImplStat = -3;

                                goto EndOfRamping;
                            }


                            //  Get accept/reject flag
                            if (SigDefined("SigOperAcceptReject", xModel))
                            {
                                AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigOperAcceptReject", ref fAcceptReject, out lstat);

                                if (lstat != 0)
                                {
                                    ostat = -4;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ERRORReading, "SigOperAcceptReject"), true);
                                    bPointOff = true;

                                    m_fOV_RFlag = -16;
                                    sFOV_Text = "IO ERROR";

                                    fLastImplStat = -17;
                                    goto EndOfRamping;
                                }

                                // An accept (1) sets fLastImplStat 2, writes the value back and
                                // ends the review early. Only a failed write turns the accept into
                                // an I/O stop.
                                if ((short)fAcceptReject == 1)
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointsAcceptedByOperator, true);
                                    fLastImplStat = 2;

                                    AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigOperAcceptReject", ref fAcceptReject, out lstat);

                                    if (lstat == 0)
                                    {
                                        break;  //  Leave the for loop
                                    }
                                    ostat = -4;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " ERROR writing SigOperAcceptReject", true);

                                    bPointOff = true;

                                    m_fOV_RFlag = -16;
                                    sFOV_Text = "IO ERROR";

                                    fLastImplStat = -17;
                                    goto EndOfRamping;

                                }

                                // A reject (-1) sets fLastImplStat -2, overall flag -15 and
                                // m_LocOperOK 0; any other value keeps the review waiting. The
                                // float is truncated toward zero, so 0.9 counts as 0 and -1.5 as
                                // -1.
                                if ((short)fAcceptReject == -1)
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointsRejectedByOperator, true);
                                    fLastImplStat = -2;

                                    AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigOperAcceptReject", ref fAcceptReject, out lstat);

                                    if (lstat != 0)
                                    {
                                        ostat = -4;
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORWriting, "SigOperAcceptReject"), true);
                                        bPointOff = true;

                                        m_fOV_RFlag = -16;
                                        sFOV_Text = "IO ERROR";

                                        fLastImplStat = -17;
                                        goto EndOfRamping;
                                    }


                                    bPointOff = true;
                                    m_fOV_RFlag = -15;
                                    sFOV_Text = "Setpoints Rejected by Operator";

                                    m_LocOperOK = 0;

                                    goto EndOfRamping;

                                }

                            }

                            // A wake-up value of 1 is reset to 0 and ends the review early without
                            // an operator decision. The automatic accept/reject check below then
                            // decides.
                            AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigApoWakeUp", ref fApoWakeUp, out lstat);

                            //  A wake-up request ends the setpoint review
                            if ((short)fApoWakeUp == 1)
                            {
                                if (AppContentBase.m_MessageLevel >= 3)
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointReviewApoWakeUpDetected, true);
                                }


                                fApoWakeUp = 0;
                                AOLSigIO(AOLSigIOEnum.AOLASIRSET, null, "SigApoWakeUp", ref fApoWakeUp, out lstat);//  SigApoWakeUp=0

                                break;
                            }

                            AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigRmpSSDetect", ref fRmpSSDetect, out lstat);

                            if (lstat != 0)
                            {
                                ostat = -16;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorGettingImplementationSteadyStateDetectionSignalSigRmpSSDetect, true);
                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            // Uses the SigRmpForceSS value read before it was reset, so a forced
                            // steady state covers the whole review.
                            if ((fRmpSSDetect != 1) && (fRmpForceSS != 1))
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoImplementationDueToUnsteadyPlant, true);

                                ostat = 114;
                                m_fOV_RFlag = -14;
                                sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);
                                bPointOff = true;
                                fLastImplStat = -5;
                                m_LocOperOK = 0;

                                goto EndOfRamping;
                            }
                        }

                        // Clears the alarm when the review ends normally: the periods ran out, the
                        // operator accepted, or a wake-up came in. EnsureEnoughElapsedTime is
                        // handed the time the alarm was raised before the clear.
                        fNewSetpointsAlarm = 0;

                        if (SigDefined("SigNewSetpointsAlarm", xModel))
                        {
                            EnsureEnoughElapsedTime(dNewSetpointsAlarmSetTime);
                            AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigNewSetpointsAlarm", ref fNewSetpointsAlarm, out lstat);

                            if (lstat != (int)AOLSigIOError.AOLASIO_NOERR)
                            {
                                ostat = -4;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ERRORWriting, "SigNewSetpointsAlarm"), true);
                                bPointOff = true;
                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO ERROR";

                                fLastImplStat = -17;
                                goto EndOfRamping;
                            }

                            bNewSetpointsAlarmSet = false;
                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ClearNewSetpointsAlarmFNewSetpointsAlarm, fNewSetpointsAlarm), true);
                            }
                        } //  if DefinedSig("SigNewSetpointsAlarm",


                        if (AppContentBase.m_MessageLevel >= 2)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointReviewFinished, true);
                        }


                        // Without an explicit operator accept, SigAutoAcceptReject decides when it
                        // is defined. A value of 0 accepts with fLastImplStat 1; any other value
                        // rejects with flag -15. When it is not defined, the setpoints count as
                        // accepted.
                        if ((short)fAcceptReject != 1)
                        {
                            // This test is also done when SigOperAcceptReject is not defined (in addition to when the value is <> 1)

                            if (SigDefined("SigAutoAcceptReject", xModel))
                            {
                                AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigAutoAcceptReject", ref fAutoAcceptReject, out lstat);

                                //  Get Acceptance Boolean Signal
                                if (lstat != 0)
                                {
                                    ostat = -4;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.ERRORReading, "SigAutoAcceptReject"), true);
                                    bPointOff = true;
                                    m_fOV_RFlag = -16;
                                    sFOV_Text = "IO ERROR";

                                    fLastImplStat = -17;
                                    goto EndOfRamping;
                                }

                                if (AppContentBase.m_MessageLevel >= 3)
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigAutoAcceptReject" + " " + AOLLocalization.Properties.Resources.Value + "=" + ((short)fAutoAcceptReject).ToString(), true);
                                }

                                if ((short)fAutoAcceptReject == 0)
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointsAutoAccepted, true);

                                    fLastImplStat = 1;
                                    goto SkipRampPrint;
                                }
                                else
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointsAutoRejected, true);

                                    fLastImplStat = -1;

                                    bPointOff = true;
                                    m_fOV_RFlag = -15f;
                                    sFOV_Text = "Setpoints Auto-Rejected";

                                    m_LocOperOK = 0;

                                    goto EndOfRamping;
                                }
                            } //  If DefinedSig("SigAutoAcceptReject"
                            else
                            {
                                fLastImplStat = 1;
                            }


                        }
                    } //  If xModel.RampDelay > 0# Then
                    else
                    {
                        // With no review period, the setpoints are accepted directly with
                        // fLastImplStat 1.
                        fLastImplStat = 1;
                    }


                SkipRampPrint:

                    //  Reset the StartPosVal before you start ramping.
                    foreach (RampVar crv in xModel.RmpCol)
                    {
                        rv = crv;
                        // A point with a bad start position and a move still enabled starts from
                        // its target. Because its IncrMove is 0, the first step writes that target
                        // and ends the point.
                        if (rv.StartPosQual != 0 && rv.MoveFlag != 0)
                        {
                            rv.StartPosVal = rv.RampTargetVal;
                        }
                    }


                    // When no point is moving any more, iCnt > 0 later tells a finished ramp apart
                    // from one where nothing could move.
                    iCnt = 0;
                    if (AppContentBase.m_MessageLevel >= 2)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointRampingStart + " MAX_RAMP_TIME =" + MAX_RAMP_TIME, true);
                    }


                    // Step i runs from 0 to MAX_RAMP_TIME inclusive. Each step re-reads the
                    // switches and steady state, refetches data, advances each moving point by one
                    // increment, writes with ImpPut, then waits one timer period. Before the first
                    // successful ImpPut most failures just break, leaving bPointOff and the flags
                    // unchanged. After it, they also mark the run points-off and set a flag.
                    for (i = 0; i <= MAX_RAMP_TIME; i++)
                    {
                        iQual = 0;


                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointRamping + " iTime =" + i, true);
                        }


                        // Get Protected APO start up signal

                        AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigApoOnOff", ref fApoOnOff, out lstat);

                        if (lstat != 0)
                        {
                            ostat = 20 * Math.Sign(lstat);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORGettingValueForAPOOnOffSignal, true);

                            if (bItWorked == false)
                                break;


                            bPointOff = true;

                            m_fOV_RFlag = -16;
                            sFOV_Text = "IO Error";

                            m_LocOperOK = 0;

                            bPointOff = true;

                            fLastImplStat = -17;        // Error Getting Value for On/Off Signal
                            break;
                        } //  lStat <> 0


                        //  Close implementation loop Off Flag
                        AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigRmpOnOff", ref fImpOn, out lstat);

                        if (lstat != 0)
                        {
                            ostat = 21 * Math.Sign(lstat);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORGettingValueForImplementationOnOffSignal, true);


                            if (bItWorked == false)
                                break;

                            bPointOff = true;

                            m_fOV_RFlag = -16;
                            sFOV_Text = "IO Error";

                            m_LocOperOK = 0;

                            bPointOff = true;

                            fLastImplStat = -17;        // Error Getting Value for On/Off Signal
                            break;
                        } //  lStat <> 0


                        if (SigDefined("SigProcRamp", xModel))
                        {
                            AOLSigIO(AOLSigIOEnum.AOLASIREAD, xModel, "SigProcRamp", ref fProcRamp, out lstat);

                            if (lstat != 0)
                            {
                                ostat = 21 * Math.Sign(lstat);
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORReading, "SigProcRamp"), true);


                                if (bItWorked == false)
                                    break;

                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO Error";

                                m_LocOperOK = 0;

                                bPointOff = true;

                                fLastImplStat = -17;        // Error Getting Value for On/Off Signal
                                break;

                            } //  lStat <> 0
                        } // If DefinedSig("SigProcRamp",


                        if (fApoOnOff != 1)
                        {
                            // m_LocOperOK and status 114 are set even before anything was written;
                            // only the flags and bPointOff wait for bItWorked.
                            m_LocOperOK = 0;

                            ostat = 114;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.APOSwitchOFFSigApoOnOff, true);


                            if (bItWorked == false)
                                break;


                            bPointOff = true;

                            m_fOV_RFlag = -6;
                            sFOV_Text = "Main APO switch OFF";
                            fLastImplStat = -4;

                            break;
                        }



                        AOLSigIO(AOLSigIOEnum.AOLASIREAD, null, "SigRmpSSDetect", ref fRmpSSDetect, out lstat);

                        if (lstat != 0)
                        {
                            ostat = -16;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorGettingImplementationSteadyStateDetectionSignalSigRmpSSDetect, true);


                            if (bItWorked == false)
                                break;


                            bPointOff = true;

                            m_fOV_RFlag = -16;
                            sFOV_Text = "IO ERROR";

                            fLastImplStat = -17;

                            break;
                        }

                        //  Without steady state or forced steady state the ramping stops
                        if ((fRmpSSDetect != 1) && (fRmpForceSS != 1))
                        {
                            // Both cases break out of the ramp; bItWorked decides what else
                            // happens. After a write, the run is marked points-off with flag -14
                            // and fLastImplStat -5. Before one, only a log line is written.
                            ostat = 114;
                            m_LocOperOK = 0;

                            if (bItWorked == true)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.NoImplementationDueToUnsteadyPlant, true);
                                m_fOV_RFlag = -14;
                                sFOV_Text = AOLConstants.GetImpFlagText((short)m_fOV_RFlag);

                                bPointOff = true;

                                fLastImplStat = -5;
                                m_LocOperOK = 0;
                            }
                            else
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ImplementationStoppedDueToUnsteadyPlant, true);
                            }

                            break;
                        }


                        //  Get the Current Data
                        GetSP = false;
                        FullFetch = false;


                        ImpGet(xModel, iPhase, GetSP, FullFetch, out lstat);


                        if ((lstat != 0) || (AppContentBase.m_MessageLevel >= 3))
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.RawStatusCodeReturnedFromImpGet, lstat.ToString()), true);
                        }


                        if (lstat != 0)
                        {
                            ostat = 23 * Math.Sign(lstat);
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORDoingPartialDataFetch, true);

                            if (bItWorked == false)
                                break;

                            bPointOff = true;

                            m_fOV_RFlag = -16;
                            sFOV_Text = "IO Error";

                            m_LocOperOK = 0;

                            bPointOff = true;

                            break;

                        } //  If lStat <> 0 Then


                        // This count covers loops that are on in the fresh fetch and only affects
                        // m_LocOperOK. iOn is then reset and reused to count points still moving.
                        iOn = 0;
                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            if (rv.LoopStatus == true)
                            {
                                iOn += 1;
                            }
                        }

                        if (iOn <= 0)
                        {
                            m_LocOperOK = 0;
                        }


                        // ==========================
                        // Now let's ramp the setpoints
                        // ==========================

                        iOn = 0;
                        nCritOff = 0;
                        nBounds = 0;
                        nSPLimits = 0;
                        nRampVariableCount = 0;
                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            varr = AppContentBase.m_dicVIDVar[rv.VarID.ToString()];
                            // Copies the current HI and LO limits before this step may overwrite
                            // DMCHighVal and DMCLowVal.
                            rv.CurDMCHighVal = rv.DMCHighVal;
                            rv.CurDMCLowVal = rv.DMCLowVal;


                            // A point whose VarOK turned false during ramping is forced off. If it
                            // was still moving it stops, and a critical one counts toward
                            // nCritOff.
                            if (rv.VarOK == false)
                            {
                                rv.LoopStatus = false;
                            }

                            if (rv.LoopStatus == false && rv.MoveFlag != 0)
                            {
                                if (varr.DMCCritical)
                                {
                                    nCritOff++;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.CriticalVariableOff, varr.DisplayName), true);
                                }
                                else
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, "  " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.NonCriticalVariableOff, varr.DisplayName), true);
                                }
                                rv.MoveFlag = 0;
                                rv.MoveSign = 0;

                            }  //   If LoopStatus is OFF and Move is still enabled

                            // EndTime marks a point's last step. Past it the point stops; before
                            // it the point counts as still ramping; at i == EndTime it takes its
                            // final step without being counted. So once every point is at or past
                            // its EndTime, the loop breaks after this step's write. For example,
                            // EndTime 3 gives steps at i 0 to 3, and nRampVariableCount is 0 at i
                            // 3.
                            if (i > rv.EndTime)
                            {
                                rv.MoveFlag = 0;
                            }
                            else if (i < rv.EndTime)
                            {
                                nRampVariableCount++;
                            }

                            //  Still moving
                            if (rv.MoveFlag != 0)
                            {
                                // Bounds or DMC limits that cross mid-ramp stop the point. Only
                                // critical points add to nBounds and nSPLimits, and those counts
                                // stop the whole ramp after this pass.
                                if (rv.LowboundVal > rv.UpboundVal)
                                {
                                    if (varr.DMCCritical)
                                    {
                                        nBounds++;
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.CriticalVariableBoundsCrossed, varr.DisplayName), true);
                                    }
                                    else
                                    {
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.NonCriticalVariableBoundsCrossed, varr.DisplayName), true);
                                    }


                                    rv.MoveFlag = 0;
                                    rv.MoveSign = 0;
                                }  // Check bounds are not crossed during execution

                                if ((rv.RampType != (short)Utils.RampTypeEnum.TypSP) && (rv.DMCLowVal > rv.DMCHighVal))
                                {
                                    if (varr.DMCCritical)
                                    {
                                        nSPLimits++;
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.CriticalVariableSPLimitsCrossed, varr.DisplayName), true);
                                    }
                                    else
                                    {
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.NonCriticalVariableSPLimitsCrossed, varr.DisplayName), true);
                                    } // Is this critical
                                    rv.MoveFlag = 0;
                                    rv.MoveSign = 0;
                                }  //  Check Bounds and SetPoints are not aligned
                            }  // MoveFlag Still On


                            if (rv.MoveFlag != 0)
                                iOn++;

                            // Until ImplDelay steps have passed, the point keeps its MoveFlag but
                            // does not step, so its StartPosVal stays where it was.
                            if (i < varr.ImplDelay)
                            {
                                rv.CurMoveFlag = 0;
                            }
                            else
                            {
                                rv.CurMoveFlag = rv.MoveFlag;
                            }

                            //  Process the actual implementation here
                            if (rv.CurMoveFlag != 0)
                            {
                                //   Do A Ramp Step
                                iCnt++;
                                iQual++;

                                //  Handle The last step

                                // ====================================================
                                // 		For the linear ramp, the increment at each step is
                                // 		the total desired move divided by the number of steps.
                                // ====================================================

                                if (i == rv.EndTime)
                                {
                                    // The final step writes RampTargetVal exactly; earlier steps
                                    // add IncrMove to the previous step's value, which is stored
                                    // back in StartPosVal below. For example, start 10, IncrMove
                                    // 0.5, target 12 and EndTime 3 give 10.5, 11, 11.5, then 12.
                                    fRampVal = rv.RampTargetVal;
                                }
                                else
                                {
                                    fRampVal = rv.StartPosVal + rv.IncrMove;
                                }


                                //  Check if Bounds are Crossed
                                if (fRampVal > rv.UpboundVal && rv.MoveSign > 0)
                                {
                                    // A step that passes a bound in its direction of travel is
                                    // clamped to the bound, and EndTime becomes i, so the point
                                    // stops after this step. For example, Upbound 11.2 turns a
                                    // step value of 11.5 into 11.2 and ends the point.
                                    fRampVal = rv.UpboundVal;
                                    rv.EndTime = i;
                                }

                                if (fRampVal < rv.LowboundVal && rv.MoveSign < 0)
                                {
                                    fRampVal = rv.LowboundVal;
                                    rv.EndTime = i;
                                }

                                // An increment of 0 makes the ramp a single step.
                                if (rv.IncrMove == 0) rv.EndTime = i;



                                // Override Type as required
                                if (rv.RampType == (short)Utils.RampTypeEnum.TypHI && fRampVal <= rv.DMCLowVal)
                                {  //  Ramping towards higher limit and could reach ending setpoint
                                    // A one-sided ramp whose value reaches the opposite limit
                                    // switches to TypBOTH for this and later steps, so both limits
                                    // are set around the value. For example, TypHI with DMCLowVal
                                    // 50 and step value 49 becomes TypBOTH.
                                    rv.RampType = (short)Utils.RampTypeEnum.TypBOTH;
                                }
                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypLO && fRampVal >= rv.DMCHighVal)
                                { //  Ramping towards lower limit and could reach upper setpoint
                                    rv.RampType = (short)Utils.RampTypeEnum.TypBOTH;
                                }

                                if (rv.RampType == (short)Utils.RampTypeEnum.TypSP)
                                {
                                    rv.SPVal = fRampVal;
                                }
                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypHI)
                                {

                                    rv.DMCHighVal = fRampVal;
                                    if (rv.DMCHighVal <= rv.DMCLowVal)
                                    {    //  Override bounds
                                        rv.DMCHighVal = rv.DMCLowVal + rv.SPTol;
                                        rv.EndTime = i;
                                    }
                                }
                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypLO)
                                {

                                    rv.DMCLowVal = fRampVal;
                                    if (rv.DMCLowVal >= rv.DMCHighVal)
                                    {    //  Override bounds
                                        rv.DMCLowVal = rv.DMCHighVal - rv.SPTol;
                                        rv.EndTime = i;
                                    }
                                }
                                else if (rv.RampType == (short)Utils.RampTypeEnum.TypBOTH)
                                {  //  Equality Constraint at Loop Close


                                    // TypBOTH brackets the value by half of SPTol on each side:
                                    // value 50 with SPTol 0.1 gives HI 50.05 and LO 49.95. If HI
                                    // would exceed an Upbound of 50.02, HI becomes 50.02, LO
                                    // becomes 49.97, and the point ends.
                                    rv.DMCHighVal = fRampVal + (float)(rv.SPTol * 0.5);
                                    rv.DMCLowVal = fRampVal - (float)(rv.SPTol * 0.5);
                                    if (rv.DMCHighVal > rv.UpboundVal)
                                    { //  Override bounds


                                        rv.DMCHighVal = rv.UpboundVal;
                                        rv.DMCLowVal = rv.DMCHighVal - (float)(rv.SPTol * 0.5);



                                        rv.EndTime = i;
                                    }
                                    else if (rv.DMCLowVal < rv.LowboundVal)
                                    {  //  Override bounds


                                        rv.DMCLowVal = rv.LowboundVal;
                                        rv.DMCHighVal = rv.DMCLowVal + (float)(rv.SPTol * 0.5);


                                        rv.EndTime = i;
                                    }
                                }
                                // The written value becomes the next step's start, which is how
                                // IncrMove accumulates toward the target.
                                rv.StartPosVal = fRampVal;
                            }  //  rv.CurMoveFlag <> 0
                        }  // Moving Ramp Vars

                        // 		Critical DMC set point violation/bound crossing detected
                        if (nCritOff > 0)
                        {
                            // ostat takes the last of 24, 25 and 26 that applies. Any critical
                            // stop ends the ramp; after a successful write it also marks the run
                            // points-off with fLastImplStat -8.
                            ostat = 24;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, cmRoutineName + ": " + nCritOff + " " + AOLLocalization.Properties.Resources.CriticalVariableSOffImplementationStopped, true);
                        }

                        if (nBounds > 0)
                        {
                            ostat = 25;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, cmRoutineName + ": " + nBounds + "  " + AOLLocalization.Properties.Resources.CriticalVariableSWithBoundsCrossedImplementationStopped, true);
                        }

                        if (nSPLimits > 0)
                        {
                            ostat = 26;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, cmRoutineName + ":  " + nSPLimits + " " + AOLLocalization.Properties.Resources.CriticalVariableSWithSetPointLimitsCrossedImplementationStopped, true);
                        }

                        if (nCritOff + nBounds + nSPLimits > 0)
                        {
                            if (bItWorked == false)
                                break;

                            bPointOff = true;
                            fLastImplStat = -8;
                            break;
                        }

                        if (iOn <= 0)
                        {
                            // With no point still moving, at least one earlier step means normal
                            // completion. If no step was ever taken, the result is status 27.
                            if (iCnt > 0)
                                break;

                            ostat = 27;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.NoVariablesAvailableForSolutionImplementation, true);
                            break;
                        }

                        //  No Loop Switch Check
                        if (fImpOn != 1f || fProcRamp != 1f)
                        {
                            // Uses the switch values read at the top of this step.
                            m_LocOperOK = 0;
                            ostat = 112;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SolutionImplementationSwitchOFF, true);


                            if (bItWorked == false)
                                break;


                            bPointOff = true;

                            m_fOV_RFlag = -1;
                            sFOV_Text = "Implementation switch OFF";
                            fLastImplStat = -3;

                            break;
                        }


                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "iTime=" + i + "  OnCnt=" + iOn + "   RmpCnt=" + iCnt + "   iRmpCnt=" + iQual, true);
                        }

                        if (iQual > 0)
                        {
                            // ImpPut runs only in steps where at least one point actually stepped,
                            // so steps held back by ImplDelay write nothing. The first success
                            // sets bItWorked, which changes how later failures end the loop and
                            // lets the tail update statistics.
                            ImpPut(xModel, out lstat);

                            if ((lstat != 0) || (AppContentBase.m_MessageLevel >= 3))
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + string.Format(AOLLocalization.Properties.Resources.RawStatusCodeReturnedFromImpPut, lstat.ToString()), true);
                            }

                            if (lstat != 0)
                            {
                                ostat = -28;
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ERRORWritingOutNewSetpoints, true);


                                if (bItWorked == false)
                                    break;


                                bPointOff = true;

                                m_fOV_RFlag = -16;
                                sFOV_Text = "IO Error";

                                m_LocOperOK = 0;

                                bPointOff = true;

                                break;   //  Exit and Write OI.
                            }  //  Error writing points


                            bItWorked = true;
                        }



                        // This test comes before the timer wait, so the final step does not wait
                        // another period.
                        if (nRampVariableCount == 0) // All variables have finished ramping
                            break;

                        // Waits for the next period after this step's write.
                        AOLTime.AOLTimer(4, m_RampFreq * 60, xModel.RampOffset, ref dSolnTimeStamp, "", ref lstat, ref AppContentBase.m_DMaster);

                        if (lstat != 0)
                        {
                            ostat = -22;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORSettingUpInternalTimer, true);


                            if (bItWorked == false)
                                break;



                            bPointOff = true;

                            m_fOV_RFlag = -17;
                            sFOV_Text = "Timer Error";

                            m_LocOperOK = 0;

                            bPointOff = true;


                            break;
                        }  //  Error setting up Timer

                    }

                // Reached after the ramp loop or by a jump from the review. The alarm clear has
                // its own try, so an exception there does not skip the indicator write.
                EndOfRamping:

                    try
                    {
                        if (bNewSetpointsAlarmSet == true)
                        {

                            fNewSetpointsAlarm = 0;
                            if (SigDefined("SigNewSetpointsAlarm", xModel))
                            {
                                EnsureEnoughElapsedTime(dNewSetpointsAlarmSetTime);
                                AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigNewSetpointsAlarm", ref fNewSetpointsAlarm, out lstat);

                                if (lstat != 0)
                                {
                                    lstat = 0;
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorEncounteredWhileWriting + " SigNewSetpointsAlarm", true);
                                } /* lStat */
                                else
                                {
                                    bNewSetpointsAlarmSet = false;

                                    if (AppContentBase.m_MessageLevel >= 3)
                                    {
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ClearNewSetpointsAlarm + ": fNewSetpointsAlarm =" + fNewSetpointsAlarm, true);
                                    }
                                } /* lStat */
                            } //  If DefinedSignal("SigNewSetpointsAlarm
                        } //  If bNewSetpointsAlarmSet = True Then
                    }
                    catch (Exception ex)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, ex.Message + "\r\n" + ex.StackTrace, true);
                    }

                    // Both Update passes run again so the points reflect a stop that happened
                    // during the review or ramp.
                    if (bPointOff == true)
                    {

                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            rv.Update1();
                        }
                        foreach (RampVar crv in xModel.RmpCol)
                        {
                            rv = crv;
                            rv.Update2(sFOV_Text, m_fOV_RFlag);
                        }
                    }


                    //  Determines whether Solution Implementation is turned to print out
                    if (fPrint == 1)
                    {

                        if (AppContentBase.m_MessageLevel >= 3)
                        {
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.SetpointImplementationReportPrinted, true);
                        }

                        ImpPrtNew(xModel, "Final", out lstat);
                    }

                    if (AppContentBase.m_MessageLevel >= 3)
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.UpdateRamperCalculationsOutputToDCSIMS, true);
                    }


                    ImpPutOI(xModel, out lstat);
                    if (lstat != 0)
                    {
                        ostat = 111 * Math.Sign(lstat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ERRORWritingOutOutputIndicators, true);
                        goto ExitSolution;
                    }


                    if (bPointOff == true)
                    {
                        // When the run was marked points-off, status 108 replaces the code set at
                        // the stop, such as 24 or 112.
                        ostat = 108;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.AboveConditionsPreventImplementation, true);
                        goto ExitSolution;
                    }
                }
                else
                {

                    //  Report Error -> Invalid Phase
                    ostat = -30;
                    // Any phase other than 12 or 13 only logs and sets -30; the tail still runs.
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " ExIOLoad: " + string.Format(AOLLocalization.Properties.Resources.ERRORInvalidPHASE, iPhase), true);
                }

            // The successful initialization jump lands here, and normal completion of either phase
            // falls through to the tail.
            EndOfInitialization: ;

            }
            catch (Exception ex)
            {

                // The exception text is kept and rethrown after the alarm cleanup below, so the
                // remaining tail steps do not run for a failed call.
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Every exit except the run-type return arrives here: by goto from an early stop, by
            // falling out of the try, or after a caught exception.
            ExitSolution:

            try
            {
                if (bNewSetpointsAlarmSet == true)
                {
                    //   Check before going back to BG
                    fNewSetpointsAlarm = 0;
                    if (SigDefined("SigNewSetpointsAlarm", xModel))
                    {
                        EnsureEnoughElapsedTime(dNewSetpointsAlarmSetTime);

                        AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigNewSetpointsAlarm", ref fNewSetpointsAlarm, out lstat);

                        if (lstat != 0)
                        {
                            lstat = 0;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + AOLLocalization.Properties.Resources.ErrorEncounteredWhileWriting + " SigNewSetpointsAlarm", true);
                        } /* lStat */
                        else
                        {
                            bNewSetpointsAlarmSet = false;
                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ":" + AOLLocalization.Properties.Resources.ClearNewSetpointsAlarm + ": fNewSetpointsAlarm=" + fNewSetpointsAlarm, true);
                            }
                        } /* lStat */
                    } //  If DefinedSignal("SigNewSetpointsAlarm
                } //  If bNewSetpointsAlarmSet = True Then
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(m_fnEngine, ex.Message + "\r\n" + ex.StackTrace, true);
            }




            // Rethrowing here skips the SigLastImplStat write, the statistics, the accept/reject
            // reset and the assignment of iOperationOK, which keeps the caller's value.
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
                throw new Exception(sErr);
            }


            // A value of 0 means no outcome was recorded, so nothing is written. A failed write
            // only changes ostat to -4, which also blocks the statistics update below.
            if (fLastImplStat != 0 && SigDefined("SigLastImplStat", xModel))
            {

                AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigLastImplStat", ref fLastImplStat, out lstat);
                if (lstat != (int)AOLSigIOError.AOLASIO_NOERR)
                {
                    ostat = -4;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORWriting, "SigLastImplStat"), true);

                }
                if (AppContentBase.m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + "SigLastImplStat" + " " + AOLLocalization.Properties.Resources.Value + "=" + fLastImplStat, true);
                }
            }

            // Restores the apo_ignwrfails setting from m_AllowNonCritWrFails after it was set to 0
            // before the indicator writes.
            if (m_AllowNonCritWrFails == 1)
            {
                AspenTech.AO.DUtils.Lstio.apo_ignwrfails(1);
            }
            else {
                AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
            }

            // Statistics and the ramp date and time are written only when at least one ImpPut
            // succeeded and ostat is not negative. A positive stop code is then cleared to 0, so a
            // ramp that wrote setpoints and then stopped with 108 reports 0 while fLastImplStat
            // keeps the reason.
            if ((bItWorked) && (ostat >= 0)) {
                UpdateStatistics(AOLUtils.StatisticsUpdateFlagEnum.StatFlagCalcTimes_ValidResultsInDynMdlDataOnly, xModel, ref fCalcTimeVals, out lstat);

                AOLTime.AOLDcsDTm(0, ref SigRmpDate, ref SigRmpTime, ref sSigAppDateString, ref sSigAppTimeString);
                AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigRmpDate", ref SigRmpDate, out lstat);
                AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigRmpTime", ref SigRmpTime, out lstat);

                if (ostat > 0)
                    ostat = 0;
            }



            // With a review period, the operator signal is reset to 0 at the end of every run that
            // reaches this point, including rejections and early stops. The next review therefore
            // starts from 0.
            if (xModel.RampDelay > 0.0f)
            {
                try
                {
                    fAcceptReject = 0;
                    if (SigDefined("SigOperAcceptReject", xModel))
                    {
                        //  Reset the operator accept/reject signal
                        AOLSigIO(AOLSigIOEnum.AOLASIRSET, xModel, "SigOperAcceptReject", ref fAcceptReject, out lstat);

                        if (lstat != (int)AOLSigIOError.AOLASIO_NOERR)
                        {
                            lstat = 0;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.ERRORWritingAtTheEndOfImplementation, "SigOperAcceptReject"), true);
                        }
                        else
                        {
                            if (AppContentBase.m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(m_fnEngine, " " + cmRoutineName + ": " + AOLLocalization.Properties.Resources.ResetOperatorAcceptRejectAtTheEndOfImplementation + ": SigOperAcceptReject=" + fAcceptReject, true);
                            }
                        }
                    } //  If DefinedSignal("SigOperAcceptReject"
                }
                catch (Exception ex)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, ex.Message + "\r\n" + ex.StackTrace, true);

                }
            }



            // Phase 13 only lowers m_LocOperOK, so after a stop it stays 0 until the next phase 12
            // call sets it back to 1.
            iOperationOK = m_LocOperOK;
            return;
        }
    }
}
