/*
 * Runs one phase of the engine's external data exchange for a given case, with the case number (1,
 * 2 or 3) and phase number (3 to 6) together picking a single branch. Phase 3 loads process data
 * and maps it to parameters, phase 4 maps it into the X vector and saves an X file, phase 5 runs a
 * generic validity check and saves its results, and phase 6 maps and writes results back and loads
 * the process database. The steps run in a fixed order and each one stops at the first failing
 * status. Each branch reports its outcome through ostat, a code whose sign and size identify the
 * failing step. Logging is controlled by the shared m_MessageLevel, and the shared m_RWSup and
 * m_AllowNonCritWrFails settings change what gets written and how failures are coded.
 */
using System;
using System.Reflection;

using AspenTech.AO.DUtils;
using AOLServiceDLL;
using AOLUtils;
using AOLLocalization.Properties;

namespace AOLEngineDLL
{
    //===============================================================================
    public partial class EngineDLLAppContent : ClientAppContent
    {
        //-------------------------------------------------------------------------------------------
        public static void ExIO(IEngModel xModel, short iCase, short iPhase, out int ostat)
        {
            // sHdr stays empty unless the catch block fills it, and the check after the try relies
            // on that to decide whether to rethrow.
            string s, sHdr = "";
            int iStat = 0;
            // tf and fflag are scratch floats passed by ref; each branch reuses them, first to
            // push integer counters through AOLSigIO and later to receive the date and time values
            // from AOLDcsDTm.
            float tf = 0;
            float fflag = 0;
            string tDate = "";
            string tTime = "";
            // Only passed by ref to UpdateStatistics in the phase 6 put branches; its four entries
            // are not read here.
            float[] zSMat = new float[4];
            // These counters are filled through out parameters by the validity checks in phase 5
            // and then published one at a time.
            int nOvr;
            int nClamp;
            int nBad;
            int nAlt;
            int ntotal;
            int nTotalOnCtl;
            int nTotalOnOpt;
            int nTotalOffCtl;
            int nTotalOffOpt;
            int nTotalNotOpt;
            int nTotalOpt;
            int nTotalSum;

            // Zero means success, and any branch that finishes without an error leaves ostat at 0.
            ostat = 0;

            //--------------------------------------------------------------
            try
            {
                //--------------------------------------
                if (iCase == 1 && iPhase == 3)
                {
                    //--------------------------
                    s = " EXIO: " + Resources.StartingCase1;

                    // An m_RWSup value of exactly 3 only adds a read suppression note to the start
                    // message; the calls below run no differently here.
                    if (m_RWSup == 3)
                    {
                        s = s + "\r\n       " + Resources.ReadSuppressionEnabled;
                    }
                    // Progress messages need level 2 or higher, while the raw status lines further
                    // down appear at level 3 or whenever a step returns a nonzero status.
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    // In a fetch, loading comes before mapping: ExIOLoad pulls process data in
                    // first, and ExIOMapP then maps what was loaded onto parameters.
                    ExIOLoad(xModel, iCase, iPhase, out iStat);

                    // A nonzero status is always logged, whatever the message level.
                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        // Load failure uses a fixed negative code, whatever sign iStat has.
                        ostat = -100;

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORLoadingProcessData, true);

                        return;
                    }
                    // Runs only after a successful load, because the early return above skips it
                    // on failure.
                    ExIOMapP(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // Math.Abs(iStat) / iStat is the sign of iStat, so the code keeps that
                        // sign: iStat = -7 gives 7 / -7 = -1 and ostat = -503, while iStat = 4
                        // gives +503. There is no return because nothing else follows in this
                        // branch.
                        ostat = 503 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORMappingOnlineDataToParameters, true);
                    }
                }
                //--------------------------------------
                else if (iCase == 1 && iPhase == 4)
                {
                    // ExIOMap runs only when the stored internal version equals
                    // VersionHelper.InternalVersion; otherwise iStat keeps its starting 0 and the
                    // branch goes on as if the mapping had succeeded.
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ExIOMap(xModel, iCase, iPhase, out iStat);
                    }

                    // iStat here is either ExIOMap's status or the initial 0 when the version
                    // check skipped the call.
                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        // The sign follows iStat in the same way as the 503 code, for example
                        // iStat = -2 gives ostat = -101.
                        ostat = 101 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.MappingOnlineCommonToXVectorCode, ostat), true);

                        return;
                    }
                    else
                    {
                        //--------------------------
                        XFileSave(xModel, 3, out iStat);

                        // The X file is saved only after a successful mapping, because the failure
                        // path returns before reaching the else.
                        if (iStat != 0)
                        {
                            ostat = -102;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSavingPRMDCSXFile, true);

                            return;
                        }
                    }

                    // Reached only when both the mapping and the save succeeded.
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase1Fetch, true);
                }
                //--------------------------------------
                else if (iCase == 1 && iPhase == 5)
                {
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.StartingCase1ValidityCheck, true);

                    // Resetting these is not required for correctness, since PrmGVc assigns every
                    // one of them through out parameters.
                    nOvr = 0;
                    nBad = 0;
                    nClamp = 0;
                    ntotal = 0;
                    nAlt = 0;

                    // The solution mode comes from the element at index 1 of RTOCaseCol, cast to
                    // RTOCase, and is handed to the case 1 validity check.
                    short solMethod = ((RTOCase)xModel.RTOCaseCol[1]).SolMode;
                    // PrmGVc returns the total number of items checked plus counts for each
                    // category, and these are published below.
                    PrmGVc(xModel, solMethod, out nOvr, out nBad, out nClamp, out ntotal, out nAlt, out iStat);

                    if (iStat != 0)
                    {
                        // Positive or negative 104 depending on the sign of iStat, for example
                        // iStat = 3 gives 104.
                        ostat = 104 * Convert.ToInt32(Math.Abs(iStat) / iStat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORFromCase1GenericVC, true);

                        return;
                    }
                    //--------------------------
                    XFileSave(xModel, 4, out iStat);

                    if (iStat != 0)
                    {
                        // The file is saved only when the check succeeded, so a failed check never
                        // leaves a fresh result file behind.
                        ostat = -105;

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSavingPRMVCXFile, true);
                        return;
                    }

                    //--------------------------
                    if (m_RWSup == 1)
                    {
                        // Publishing happens only when m_RWSup is exactly 1. Each integer count is
                        // converted to the float tf and passed by ref to AOLSigIO under its own
                        // signal name, with the same tf variable reused for every count.
                        tf = ntotal;
                        AOLSigIO(2, xModel, "SigScanTotal", ref tf, out iStat);

                        tf = nBad;
                        AOLSigIO(2, xModel, "SigScanBad", ref tf, out iStat);

                        tf = nOvr;
                        AOLSigIO(2, xModel, "SigScanOvr", ref tf, out iStat);

                        tf = nClamp;
                        AOLSigIO(2, xModel, "SigScanClamp", ref tf, out iStat);

                        tf = nAlt;
                        AOLSigIO(2, xModel, "SigScanAlt", ref tf, out iStat);
                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase1ValidityCheck, true);
                }
                //--------------------------------------
                else if (iCase == 1 && iPhase == 6)
                {
                    // The put phase runs its steps in this order: map the X vector out with
                    // ExIOMap, map parameters with ExIOMapP, then load into the process database
                    // with ExIOLoad.
                    s = " EXIO: " + Resources.StartingCase1Put;

                    // Here the note is added for any m_RWSup of 2 or more, while the fetch
                    // branches check for exactly 3.
                    if (m_RWSup >= 2)
                    {
                        s = s + "\r\n       " + Resources.WriteSuppressionEnabled;
                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    // The same version gate as in the fetch; when it skips the call, iStat stays 0
                    // and the put goes on.
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ExIOMap(xModel, iCase, iPhase, out iStat);

                    }

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        // When m_AllowNonCritWrFails is nonzero the fixed code turns positive
                        // (+107), so callers can tell the two settings apart by sign alone.
                        ostat = -107;

                        if (m_AllowNonCritWrFails != 0)
                            ostat = Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(Resources.ERRORMappingXVectorToOnlineCommonCode, ostat), true);

                        return;
                    }

                    // Runs only after ExIOMap succeeded or was skipped.
                    ExIOMapP(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // Gets the same sign flip under m_AllowNonCritWrFails as the ExIOMap
                        // failure, but has a distinct magnitude.
                        ostat = -307;

                        if (m_AllowNonCritWrFails != 0)
                            ostat = Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.ERRORMappingXVectorToOnlineCommonCode, ostat), true);
                        return;
                    }
                    // The load runs last, after both mappings, so it works with the values they
                    // produced.
                    ExIOLoad(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        // As with the mapping failures, the sign becomes positive when
                        // m_AllowNonCritWrFails is nonzero.
                        ostat = -108;
                        if (m_AllowNonCritWrFails != 0)
                        {
                            ostat = Math.Abs(ostat);
                        }
                        MessageUtils.LogMessageToEngineLog(m_fnEngine,
                           String.Format(Resources.ERRORLoadingOnlineCommonToProcessDataBaseCode, ostat), true);

                        return;
                    }

                    // ParRpt is behind the same version gate; if it is skipped, iStat still holds
                    // the successful 0 from ExIOLoad.
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ParRpt(xModel, out iStat);
                    }

                    if (iStat != 0)
                    {
                        // Unlike the write failures above, a report failure keeps its negative
                        // sign regardless of m_AllowNonCritWrFails.
                        ostat = -109;

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.CriticalERRORInCase1ReportFiles, true);

                        return;
                    }

                    // The timestamp and statistics are written from the case 1 put only when the
                    // element at index 2 of RTOCaseCol has SolMode -1 and m_RWSup is exactly 1.
                    if (((RTOCase)xModel.RTOCaseCol[2]).SolMode == -1
                            && m_RWSup == 1)
                    {
                        // AOLDcsDTm fills tf and fflag by ref, and these two floats are then
                        // published as the date and time signals.
                        AOLTime.AOLDcsDTm(0, ref tf, ref fflag, ref tDate, ref tTime);

                        AOLSigIO(2, xModel, "SigOptDate", ref tf, out iStat);

                        AOLSigIO(2, xModel, "SigOptTime", ref fflag, out iStat);

                        // The status of UpdateStatistics is not tested, so ostat stays 0 here
                        // whatever it returns.
                        UpdateStatistics((StatisticsUpdateFlagEnum)2, xModel, ref zSMat, out iStat);
                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase1Put, true);
                }
                //--------------------------------------
                else if (iCase == 2 && iPhase == 3)
                {
                    // The case 2 fetch follows the same load-then-map order as case 1 phase 3, but
                    // uses its own error codes.
                    s = " EXIO: " + Resources.StartingCase2Fetch;
                    if (m_RWSup == 3)
                    {
                        s = s + "       " + Resources.ReadSuppressionEnabled;
                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    // On failure this returns -110, a different code from case 1's -100, so
                    // callers can tell which case's load failed.
                    ExIOLoad(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        ostat = -110;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORLoadingProcessDataBaseIntoOnlineCommon, true);

                        return;
                    }

                    // Runs only after a successful load.
                    ExIOMapP(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // The sign follows iStat, for example iStat = -1 gives -504. Nothing
                        // follows in this branch, so no return is needed.
                        ostat = 504 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORMappingOnlineCommonToParameters, true);
                    }
                }
                //--------------------------------------
                else if (iCase == 2 && iPhase == 4)
                {
                    // The same version gate as the other mapping calls; when ExIOMap is skipped,
                    // iStat stays 0.
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ExIOMap(xModel, iCase, iPhase, out iStat);

                    }

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        // The sign follows iStat, for example iStat = 5 gives 111 and iStat = -5
                        // gives -111.
                        ostat = 111 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " ERROR " + String.Format(Resources.MappingOnlineCommonToXVectorCode, ostat), true);

                        return;
                    }
                    else
                    {
                        //--------------------------
                        XFileSave(xModel, 7, out iStat);

                        if (iStat != 0)
                        {
                            // This save uses file selector 7, and its failure has its own fixed
                            // negative code.
                            ostat = -112;

                            MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSavingOPTDCSXFile, true);

                            return;
                        }
                    }

                    // Reached only after both the mapping and the save succeeded.
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase2Fetch, true);
                }
                //--------------------------------------
                else if (iCase == 2 && iPhase == 5)
                {
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.StartingCase2GenericValidityCheck, true);

                    // OptGVc returns a total together with counts split by control and
                    // optimisation state, and these are published below under the SigLoop names.
                    OptGVc(xModel, iCase, iPhase, out nTotalSum, out nTotalOnCtl, out nTotalOnOpt, out nTotalOffCtl, out nTotalOffOpt, out nTotalNotOpt, out nTotalOpt, out iStat);

                    if (iStat != 0)
                    {
                        // Positive or negative 114, taking the sign of iStat.
                        ostat = 114 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORFromCase2GenericVC, true);

                        return;
                    }
                    //--------------------------
                    XFileSave(xModel, 8, out iStat);

                    if (iStat != 0)
                    {
                        // This uses the same -115 code and message as the full case validity
                        // branch, so the two failures can only be told apart by which case was
                        // running.
                        ostat = -115;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSavingOPTVCXFile, true);
                        return;
                    }
                    //--------------------------
                    if (m_RWSup == 1)
                    {
                        // As in case 1, the counts are published only when m_RWSup is exactly 1,
                        // each converted to the shared float tf before its AOLSigIO call.
                        tf = nTotalSum;
                        AOLSigIO(2, xModel, "SigLoopTotal", ref tf, out iStat);

                        tf = nTotalOnCtl;
                        AOLSigIO(2, xModel, "SigLoopOnCtl", ref tf, out iStat);

                        tf = nTotalOnOpt;
                        AOLSigIO(2, xModel, "SigLoopOnOpt", ref tf, out iStat);

                        tf = nTotalOffCtl;
                        AOLSigIO(2, xModel, "SigLoopOffCtl", ref tf, out iStat);

                        tf = nTotalOffOpt;
                        AOLSigIO(2, xModel, "SigLoopOffOpt", ref tf, out iStat);

                        tf = nTotalNotOpt;
                        AOLSigIO(2, xModel, "SigLoopNotOpt", ref tf, out iStat);

                        tf = nTotalOpt;
                        AOLSigIO(2, xModel, "SigLoopOpt", ref tf, out iStat);

                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase2GenericValidityCheck, true);
                }
                //--------------------------------------
                else if (iCase == 2 && iPhase == 6)
                {
                    // The ramp flag is read into fflag before anything else, because the rest of
                    // this branch uses it to decide both the calls to apo_ignwrfails and the sign
                    // of the error codes.
                    AOLSigIO(1, xModel, "SigRmpOnOff", ref fflag, out iStat);

                    s = " ExIO: " + Resources.StartingCase2Put;
                    if (m_RWSup >= 2)
                    {
                        s = s + "\r\n       " + Resources.WriteSuppressionEnabled;
                    }
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    //------------------
                    if (fflag != 0)
                    {
                        // A nonzero ramp flag passes 0 to apo_ignwrfails before each write step.
                        // After the step, the value is reset from configuration: 1 only when
                        // m_AllowNonCritWrFails is exactly 1, and 0 otherwise.
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }
                    //------------------
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ExIOMap(xModel, iCase, iPhase, out iStat);

                    }

                    // This reset runs before the status check, so it happens even when the step
                    // failed and the branch is about to return.
                    if (m_AllowNonCritWrFails == 1)
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(1);
                    }
                    else
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }

                    if (iStat != 0 || m_MessageLevel >= 3) MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        ostat = -116;

                        // The code becomes positive only when m_AllowNonCritWrFails is nonzero and
                        // the ramp flag is zero. For example, with a nonzero ramp flag, ostat
                        // stays -116 even when non-critical failures are allowed.
                        if (m_AllowNonCritWrFails != 0 && fflag == 0)
                            ostat = System.Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " ERROR " + String.Format(Resources.MappingXVectorToOnlineCommonCode, ostat), true);

                        return;
                    }

                    //-----------------
                    if (fflag != 0)
                    {
                        // The same pattern, setting 0 before the step and restoring from
                        // configuration after it, is repeated around ExIOMapP.
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }
                    ExIOMapP(xModel, iCase, iPhase, out iStat);
                    if (m_AllowNonCritWrFails == 1)
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(1);
                    }
                    else
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // The same sign rule as the ExIOMap failure, depending on both
                        // m_AllowNonCritWrFails and the ramp flag.
                        ostat = -308;

                        if (m_AllowNonCritWrFails != 0 && fflag == 0)
                            ostat = Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.MappingXVectorToOnlineCommonCode, ostat), true);
                        return;
                    }

                    //-----------------
                    if (fflag != 0)
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }

                    // The pattern wraps the final load step too, so all three write steps see the
                    // same setting when the ramp flag is on.
                    ExIOLoad(xModel, iCase, iPhase, out iStat);
                    if (m_AllowNonCritWrFails == 1)
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(1);
                    }
                    else
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);
                    }

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        // The same sign rule again, with -117 identifying a load failure in the
                        // case 2 put.
                        ostat = -117;

                        if (m_AllowNonCritWrFails != 0 && fflag == 0)
                            ostat = Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " ERROR " + String.Format(Resources.LoadingOnlineCommonToProcessDataBaseCode, ostat), true);
                        return;
                    }

                    // When m_RWSup is exactly 1, the optimisation timestamp and statistics are
                    // written. AOLDcsDTm overwrites fflag here, so the ramp flag value is no
                    // longer available after this point.
                    if (m_RWSup == 1)
                    {
                        AOLUtils.AOLTime.AOLDcsDTm(0, ref tf, ref fflag, ref tDate, ref tTime);

                        AOLSigIO(2, xModel, "SigOptDate", ref tf, out iStat);
                        AOLSigIO(2, xModel, "SigOptTime", ref fflag, out iStat);
                        UpdateStatistics((StatisticsUpdateFlagEnum)2, xModel, ref zSMat, out iStat);
                    }

                    // A full case value of 1 or 3 also stamps the full case date and time, but
                    // only when FulReq is 0 and m_RWSup is exactly 1.
                    if (xModel.FullCase == 1 || xModel.FullCase == 3)
                    {
                        if (xModel.FulReq == 0 && m_RWSup == 1)
                        {
                            AOLUtils.AOLTime.AOLDcsDTm(0, ref tf, ref fflag, ref tDate, ref tTime);
                            AOLSigIO(2, xModel, "SigFullDate", ref tf, out iStat);
                            AOLSigIO(2, xModel, "SigFullTime", ref fflag, out iStat);
                        }
                    }

                    //------------------
                    if (m_MessageLevel >= 2)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteCase2Put, true);
                }
                //--------------------------------------
                else if (iCase == 3 && iPhase == 3)
                {
                    // Unlike cases 1 and 2, the full case logs its start and completion messages
                    // at every message level.
                    s = " EXIO: " + Resources.StartingFullCaseFetch;
                    if (m_RWSup == 3)
                    {
                        s = s + "       " + Resources.ReadSuppressionEnabled;
                    }
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    // The load-then-map fetch order again, with full case codes in the 700 range.
                    ExIOLoad(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        // A fixed negative code, used whatever the sign of iStat.
                        ostat = -701;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORLoadingProcessDataBaseIntoOnlineCommon, true);

                        return;
                    }

                    ExIOMapP(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // Positive or negative 702, taking the sign of iStat. Nothing follows in
                        // this branch, so no return is needed.
                        ostat = 702 * Convert.ToInt32(Math.Abs(iStat) / iStat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORMappingOnlineCommonToParameters, true);
                    }
                }
                //--------------------------------------
                else if (iCase == 3 && iPhase == 4)
                {
                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        // The same version gate; when ExIOMap is skipped, iStat stays 0 and the
                        // completion message is logged.
                        ExIOMap(xModel, iCase, iPhase, out iStat);
                    }

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        // Positive or negative 703 depending on the sign of iStat. Unlike case 1
                        // and case 2, this fetch saves no X file afterwards.
                        ostat = 703 * Convert.ToInt32(Math.Abs(iStat) / iStat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.ERRORMappingOnlineCommonToXVectorCode, ostat), true);

                        return;
                    }

                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteFullCaseFetch, true);
                }
                //--------------------------------------
                else if (iCase == 3 && iPhase == 5)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.StartingFullCaseGenericValidityCheck, true);

                    // This uses the same OptGVc check as case 2 phase 5, but the counts it returns
                    // are not published here.
                    OptGVc(xModel, iCase, iPhase, out nTotalSum, out nTotalOnCtl, out nTotalOnOpt, out nTotalOffCtl, out nTotalOffOpt, out nTotalNotOpt, out nTotalOpt, out iStat);

                    if (iStat != 0)
                    {
                        // Positive or negative 118, taking the sign of iStat.
                        ostat = 118 * Convert.ToInt32(Math.Abs(iStat) / iStat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ERRORFromFullCaseGenericVC, true);

                        return;
                    }

                    // The full case validity results are saved with file selector 13, while case 2
                    // uses 8.
                    XFileSave(xModel, 13, out iStat);

                    if (iStat != 0)
                    {
                        ostat = -115;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, Resources.ErrorSavingOPTVCXFile, true);
                        return;
                    }
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + Resources.CompleteFullCaseGenericValidityCheck, true);
                }
                //--------------------------------------
                else if (iCase == 3 && iPhase == 6)
                {
                    // The full case put runs the same map, map-parameters and load order as the
                    // other puts.
                    s = " EXIO: " + Resources.StartingFullCasePut;
                    // This checks for exactly 3 and adds the read suppression note to a put
                    // message, while the case 1 and case 2 puts check for 2 or more and add the
                    // write suppression note.
                    if (m_RWSup == 3)
                    {
                        s = s + "\r\n         " + Resources.ReadSuppressionEnabled;
                    }
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);

                    if (m_APlusInternalVersion == VersionHelper.InternalVersion)
                    {
                        ExIOMap(xModel, iCase, iPhase, out iStat);

                    }

                    if (iStat != 0 || m_MessageLevel >= 3) MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMap, iStat), true);

                    if (iStat != 0)
                    {
                        // Turns positive whenever m_AllowNonCritWrFails is nonzero; there is no
                        // ramp flag in this case.
                        ostat = -120;

                        if (m_AllowNonCritWrFails != 0)
                            ostat = System.Math.Abs(ostat);

                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.ERRORMappingXVectorToOnlineCommonCode, ostat), true);

                        return;
                    }

                    ExIOMapP(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOMapP, iStat), true);

                    if (iStat != 0)
                    {
                        // The same sign rule for a parameter mapping failure in the full case.
                        ostat = -309;
                        if (m_AllowNonCritWrFails != 0)
                            ostat = System.Math.Abs(ostat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.ERRORMappingXVectorToOnlineCommonCode, ostat), true);

                        return;
                    }

                    ExIOLoad(xModel, iCase, iPhase, out iStat);

                    if (iStat != 0 || m_MessageLevel >= 3)
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, " EXIO: " + String.Format(Resources.RawStatusCodeReturnedFromExIOLoad, iStat), true);

                    if (iStat != 0)
                    {
                        // The same sign rule for a load failure in the full case.
                        ostat = -121;
                        if (m_AllowNonCritWrFails != 0)
                            ostat = System.Math.Abs(ostat);
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(Resources.LoadingOnlineCommonToProcessDataBaseCode, ostat), true);

                        return;
                    }

                    // When m_RWSup is exactly 1, only the full case date and time are stamped
                    // here; no optimisation timestamp or statistics update runs.
                    if (m_RWSup == 1)
                    {
                        AOLUtils.AOLTime.AOLDcsDTm(0, ref tf, ref fflag, ref tDate, ref tTime);
                        AOLSigIO(2, xModel, "SigFullDate", ref tf, out iStat);
                        AOLSigIO(2, xModel, "SigFullTime", ref fflag, out iStat);
                    }

                    // The completion message repeats the read suppression note under the same
                    // condition as the start message.
                    s = " ExIO: " + Resources.CompleteFullCasePut;
                    if (m_RWSup == 3)
                    {
                        s = s + "\r\n         " + Resources.ReadSuppressionEnabled;
                    }
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, s, true);
                }
                else
                {
                    // Any other pair of values, whether an unknown phase or an iCase outside 1 to
                    // 3, ends here with -122. The message names only the phase.
                    ostat = -122;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, " ExIO: " + String.Format(Resources.ERRORInvalidPHASE, iPhase), true);
                }
            }

            //--------------
            catch (Exception ex)
            {
                // Any exception from the steps above is turned into its message and stack trace
                // instead of leaving the method right away.
                sHdr = ex.Message + "\r\n" + ex.StackTrace;
            }
            //--------------

            if (sHdr.Length > 0)
            {
                // The routine's type and method name, found through reflection, are appended so
                // the rethrown message shows where the failure happened.
                sHdr = (sHdr + "\r\nRoutine="
                        + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                // A new Exception carrying only the combined text is thrown, so callers get the
                // original message and stack trace as text rather than the original exception
                // object.
                throw new Exception(sHdr);
            }

            // Reached only when no exception occurred, with ostat set by whichever branch ran.
            return;
        }
    }
}
