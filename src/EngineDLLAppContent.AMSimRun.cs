/*
 * Prepares and runs steady-state simulations of the model's simulation document. ApplyWeightFactor
 * either registers a tag-backed variable as a weighted estimation measurement or writes its value
 * straight into the flowsheet. SetSourceTagProcessingFlag derives, from the solver modes of cases
 * 1 and 2, how much of case 1's processing a case reuses. DoAMSimRun can pause, save history
 * copies, run steady state and then the post-simulation script, reporting success through an out
 * flag. Each method returns an empty string on success, or the exception message and stack trace
 * followed by the routine name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AOLUtils;
using AOLServiceDLL;
using AOLDUtilM;
using SimulatorUtils;
using AOLLocalization.Properties;

namespace AOLEngineDLL
{    
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        #region Apply_Weight_Factor
        private static string ApplyWeightFactor(dynamic xAMsimulation, dynamic xSSExpt, dynamic xFlowsheet,
         short iWeightType, AOLVar xVar, TagInEng xSourceTag, string sDisplayVarName, string sAMVarName,
         double dTagWeight , double dValueInVarUOM)
        {
            string sRes = "";
            try 
            {
                // Weighting counts as on only when the good weight, the bad weight and the tag
                // weight all exceed 1e-25, so zero or near-zero values fall through to the direct
                // assignment below.
                if (xSourceTag.WeightGood > 1e-25 && xSourceTag.WeightBad > 1e-25 && dTagWeight > 1e-25) //weight factor is on
                {
                    // The inverse-percentage weight is sqrt(|weight / value|), with values whose
                    // magnitude is under 0.01 replaced by 0.01 to avoid dividing by zero. For
                    // example, weight 4 and value 100 give sqrt(0.04) = 0.2, while weight 4 and
                    // value 0.001 give sqrt(400) = 20.
                    if (iWeightType == 2) //inverse %
                    {
                        if (Math.Abs(dValueInVarUOM) < 0.01)
                            dTagWeight = Math.Sqrt(Math.Abs(dTagWeight / 0.01));
                        else
                            dTagWeight = Math.Sqrt(Math.Abs(dTagWeight / dValueInVarUOM));
                    }

                    // With weighting on, the value is not fixed in the model but supplied as a
                    // measurement that the steady-state experiment fits against, using the
                    // computed weight.
                    xAMsimulation.AddEstimateVariable(sAMVarName); 
                    xSSExpt.AddSSMeasurePoint(sAMVarName, dValueInVarUOM, dTagWeight);
                    
                    
                }
                else //weight factor is not on
                {
                    // Without weighting, the value is written into the flowsheet variable in the
                    // model's units.
                    SetAUVariableValueWithUnit(xVar, xFlowsheet, xVar.UnitsInModel, dValueInVarUOM); 
                }                
            }
            catch (Exception ex)
            {
                sRes = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Names are appended only on failure, so a successful call still returns an empty
            // string.
            if (sRes != "")
            {
                sRes = sRes + "\r\nAM variable name: " + sAMVarName;
                sRes = sRes + "\r\nVariable display name: " + sDisplayVarName;
                sRes = sRes + "\r\nRoutine=" +
                    MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }
            return sRes;
        }
        #endregion Apply_Weight_Factor
     

        #region SetSourceTagProcessingFlag
        private static string SetSourceTagProcessingFlag(IEngModel xModel, short iCase, out SourceTagProcessingEnum iSourceTagProcessingFlag)
        {
            string sRes = "";
            // 0=use nothing from case1, 1 = use everything in case 1 to override routines,2=use bias cal only from case 1
            iSourceTagProcessingFlag = (SourceTagProcessingEnum)0;
            try
            {
                // Cases are looked up by the string form of their number; any case other than 1 or
                // 2 keeps flag 0.
                short tempSolMode = ((RTOCase)xModel.RTOCaseCol[iCase.ToString()]).SolMode;

                if (iCase == 1)
                {
                    if (tempSolMode == (short)RTOCaseSolverModeEnum.model || tempSolMode == (short)RTOCaseSolverModeEnum.SOMax)
                        iSourceTagProcessingFlag = (SourceTagProcessingEnum)1;
                }
                else if (iCase == 2)
                {
                    if (tempSolMode == (short)RTOCaseSolverModeEnum.model || tempSolMode == (short)RTOCaseSolverModeEnum.SOMax)
                    {
                        // Case 2 in model or SOMax mode takes flag 2 when case 1 is in Predict
                        // mode, and flag 1 otherwise.
                        if (((RTOCase)xModel.RTOCaseCol["1"]).SolMode == (short)RTOCaseSolverModeEnum.Predict)
                            iSourceTagProcessingFlag = (SourceTagProcessingEnum)2;
                        else
                            iSourceTagProcessingFlag = (SourceTagProcessingEnum)1;
                    }
                }                
            }
            catch (Exception ex)
            {
                sRes = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sRes != "")
            {
                sRes = sRes + "\r\nRoutine=" +
                       MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       MethodBase.GetCurrentMethod().ToString();
            }
            return sRes;
            
        }//endfunction
        #endregion SetSourceTagProcessingFlag
        #region DoAMSimRun
        /// <summary>
        /// When both save flags are set, arrAMHistFileName needs at least two entries: index 0 is
        /// saved before the steady-state run and index 1 before the post-simulation script.
        /// </summary>
        private static string DoAMSimRun(bool bPause, string sPauseFilePathName, IEngModel xModel,
            string sHistFolderNameWithRoot, string[] arrAMHistFileName,
                bool bAMSaveFlagBeforeRunSS, bool bAMSaveFlagBeforePostSim,
                out bool bAMRunSuccessful)
        {
            string sRes = "";
            bAMRunSuccessful = false;
            try
            {
                if (bPause)
                {
                    sRes = Pause(sPauseFilePathName, "Entering routine: " +
                        MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                        MethodBase.GetCurrentMethod().ToString());
                    // Any failing step jumps to the label, so later steps are skipped,
                    // bAMRunSuccessful stays false and the routine name is still appended.
                    if (sRes != "") goto e;
                }

                if (bAMSaveFlagBeforeRunSS == true)
                {
                    sRes = SaveFileToHistFolder(xModel, sHistFolderNameWithRoot,
                        arrAMHistFileName[0]);
                    if (sRes != "") goto e;

                    if (bPause)
                    {
                        sRes = Pause(sPauseFilePathName);
                        if (sRes != "") goto e;
                    }
                }


                ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Steady State";
                ((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Run(true);
               

                // The notice is logged and sent to client panels only at the full-messages level
                // or above.
                if (AppContentBase.m_MessageLevel >= (int)AOLLogTypeEnum.FullMessagesLogOnly)
                {
                    WriteEngineLog(Resources.AboutToRunPostSimScript);
                    MessageToClientPanels(Resources.AboutToRunPostSimScript);
                }


                if (bPause)
                {
                    sRes = Pause(sPauseFilePathName);
                    if (sRes != "") goto e;
                }

                if (bAMSaveFlagBeforePostSim == true)
                {
                    sRes = SaveFileToHistFolder(xModel, sHistFolderNameWithRoot,
                        arrAMHistFileName[1]);
                    if (sRes != "") goto e;

                    if (bPause)
                    {
                        sRes = Pause(sPauseFilePathName);
                        if (sRes != "") goto e;
                    }
                }
              
                // Exceptions from the post-simulation script are discarded here, so a failing
                // script neither produces an error string nor skips the success check.
                try
                {

                    xModel.AMObj.ActiveDocument.Flowsheet.PostSim();
                }
                catch { }

                 
                // Success comes from the simulation document's Successful property, read after the
                // post-simulation step.
                bAMRunSuccessful = (bool)((WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation).Successful;  

            }
            catch (Exception ex)
            {
                sRes = ex.Message + "\r\n" + ex.StackTrace;
            }
        e:
            if (sRes != "")
            {
                sRes = sRes + "\r\nRoutine=" +
                    MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }
            return sRes;
        }

        #endregion DoAMSimRun
 
    }
}
