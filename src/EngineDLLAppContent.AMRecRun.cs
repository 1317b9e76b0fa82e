/*
 * Runs one reconciliation cycle on a modeler document: a steady-state solve, an estimation run,
 * copying each estimated variable's predicted value back into that variable, then a final
 * steady-state re-solve. Between steps it can stop at a pause point through Pause and save a
 * snapshot of the model to the history folder, each save gated by its own flag. Any non-empty text
 * from Pause or SaveFileToHistFolder, or any exception, ends the sequence at EndLabel, where the
 * routine name is appended to the message. An empty return means no step reported an error, and
 * the out flag carries the document's own success result.
 */
using System;
using System.Reflection;

using AOLUtils;
using AOLServiceDLL;
using APConnect;
using ASCClassLib380;

using WelviNor;
using APSERVERDLLLib;
using AspenTech.AspenCxs;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
    {
        /// <summary>
        /// bAMRunSuccessful and the return value are independent: the method can return an empty
        /// string while bAMRunSuccessful is false, if the final re-solve reports itself
        /// unsuccessful.
        /// </summary>
        private static string DoAMRecRun(bool bPause, string sPauseFilePathName, AOLUtils.IEngModel xModel, string sHistFolderNameWithRoot, string[] arrAMHistFileName, bool bAMSaveFlagBeforeRunEst, bool bAMSaveFlagAfterRunEst, bool bAMSaveFlagAfterValueMove, out bool bAMRunSuccessful)
        {
            string sRetErrMsg = "";
            string sEstState = "";
            // Sentinel objective; it keeps this value until the estimation block reads
            // LeastSquaresObjective.
            double dEstObjErr = 1e+35;
            // An out parameter must be assigned before any goto or return, so it starts false;
            // every early exit then reports the run as unsuccessful.
            bAMRunSuccessful = false;

            WelviNor.IAspenModelerDocument doc = null;

            try
            {
                if (AOLUtils.AppContentBase.m_MessageLevel >= AOLMessageLevel.Normal)
                {
                    AOLEngineDLL.EngineDLLAppContent.WriteEngineLog(AOLLocalization.Properties.Resources.AboutToDoSteadyStateRun);
                    AOLEngineDLL.EngineDLLAppContent.MessageToClientPanels(AOLLocalization.Properties.Resources.AboutToDoSteadyStateRun);
                }

                // A failed cast here throws and is caught by the outer catch, so nothing is run on
                // the model.
                doc = (WelviNor.IAspenModelerDocument)xModel.AMObj.Simulation;
                // The first steady-state solve is done before estimation.
                doc.RunMode = "Steady State";
                doc.Run(true);

                if (AOLUtils.AppContentBase.m_MessageLevel >= AOLMessageLevel.Normal)
                {
                    string s = string.Format(AOLLocalization.Properties.Resources.StartingEstimationRun);
                    AOLEngineDLL.EngineDLLAppContent.WriteEngineLog(s);
                    AOLEngineDLL.EngineDLLAppContent.MessageToClientPanels(s);
                }

                // Pause returns an empty string to go on; any other text is treated as the error
                // message and ends the cycle.
                if (bPause)
                {
                    string sPause = Pause(sPauseFilePathName);
                    if (sPause != "") 
                    {
                        sRetErrMsg = sPause;
                        goto EndLabel;
                    }
                }

                if (bAMSaveFlagBeforeRunEst == true)
                {
                    // arrAMHistFileName is indexed by AMHISTFILENAME values, so it must hold an
                    // entry for each one used; a short array throws and lands in the outer catch.
                    string s1 = SaveFileToHistFolder(xModel, sHistFolderNameWithRoot, arrAMHistFileName[(int)AMHISTFILENAME.APW_RUN_EST_UPDATED]);
                    if (s1 != "")
                    {
                        sRetErrMsg = s1;
                        goto EndLabel;
                    }

                    if (bPause)
                    {
                        s1 = Pause(sPauseFilePathName);
                        if (s1 != "")
                        {
                            sRetErrMsg = s1;
                            goto EndLabel;
                        }
                    }
                }

                //run estimation case
                try
                {
                    // Failures in the estimation run end the cycle here with an error message;
                    // no values are moved and no re-solve is done.
                    doc.RunMode = "Estimation";
                    doc.Run(true);
                    // The numeric run state is converted to text by GetEstimationState and only
                    // used for the completion log below.
                    short stateNum = (short)doc.EstimationRunState;
                    dEstObjErr = (double)doc.LeastSquaresObjective;

                    // If this line is reached, sEstState and dEstObjErr hold this run's results
                    // for the log further down.
                    sEstState = GetEstimationState(stateNum);
                }
                catch (Exception e)
                {
                    sRetErrMsg = e.Message + "\r\n" + e.StackTrace;
                    goto EndLabel;
                }

                if (bPause)
                {
                    string s1 = Pause(sPauseFilePathName);
                    if (s1 != "")
                    {
                        sRetErrMsg = s1;
                        goto EndLabel;
                    }
                }

                if (bAMSaveFlagAfterRunEst == true)
                {
                    string s1 = SaveFileToHistFolder(xModel, sHistFolderNameWithRoot,
                        arrAMHistFileName[ (int)AMHISTFILENAME.APW_RUN_EST_RECONCILED ]);
                    if (s1 != "")
                    {
                        sRetErrMsg = s1;
                        goto EndLabel;
                    }

                    if (bPause)
                    {
                        s1 = Pause(sPauseFilePathName);
                        if (s1 != "")
                        {
                            sRetErrMsg = s1;
                            goto EndLabel;
                        }
                    }
                }

                //move the predicted values into the estimated variables
                var varsAP = doc.EstimatedVariables;
                dynamic valueAP = null;
                // With no estimated variables, the copy loop is skipped and the cycle goes on to
                // the re-solve unchanged.
                if (varsAP.Count != 0)
                {
                    foreach (dynamic varAP in varsAP)
                    {
                        string varName = varAP.Name;
                        // Only element 0 of the returned predicted values is written into the
                        // variable; any further elements are ignored.
                        valueAP = doc.GetEstimationPredictedValues("DataRecon", varName);

                        varAP.value = valueAP[0];

                        if (AOLUtils.AppContentBase.m_MessageLevel >= AOLMessageLevel.Normal)
                        {
                            WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EstvarName, varAP.Name));
                            WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EstvarValue, varAP.value));
                            MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.EstvarName, varAP.Name));
                            MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.EstvarValue, varAP.value));
                        }
                    }
                }
                // These references are cleared once the copy is done, since nothing after this
                // point uses them.
                varsAP = null;
                valueAP = null;

                if (bPause)
                {
                    string s1 = Pause(sPauseFilePathName);
                    if (s1 != "")
                    {
                        sRetErrMsg = s1;
                        goto EndLabel;
                    }
                }

                // This snapshot, taken after the values are moved, captures the model before the
                // final re-solve.
                if (bAMSaveFlagAfterValueMove == true)
                {
                    string s1 = SaveFileToHistFolder(xModel, sHistFolderNameWithRoot,
                        arrAMHistFileName[ (int)AMHISTFILENAME.APW_VAR_APPLY_DONE ]);
                    if (s1 != "")
                    {
                        sRetErrMsg = s1;
                        goto EndLabel;
                    }

                    if (bPause)
                    {
                        s1 = Pause(sPauseFilePathName);
                        if (s1 != "")
                        {
                            sRetErrMsg = s1;
                            goto EndLabel;
                        }
                    }
                }

                // The log uses the state text and least-squares objective captured during the
                // estimation block.
                if (AOLUtils.AppContentBase.m_MessageLevel >= AOLMessageLevel.Normal)
                {
                    AOLEngineDLL.EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.EstimationRunCompletedWith, sEstState));
                    AOLEngineDLL.EngineDLLAppContent.WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.LeastSquareErrorIs, dEstObjErr));

                    AOLEngineDLL.EngineDLLAppContent.MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.EstimationRunCompletedWith, sEstState));
                    AOLEngineDLL.EngineDLLAppContent.MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.LeastSquareErrorIs, dEstObjErr));
                }

                //last step put the mode back to "Steady State"
                doc.RunMode = "Steady State";
                // The re-solve uses the moved values and leaves the document in steady-state mode
                // for the next caller.
                doc.Run(true);

                if (AOLUtils.AOLDebug.IsAOLDebug())
                    string.Format(AOLLocalization.Properties.Resources.ReSimulationRunComplete);
                    
                // Only the Successful flag of this last run sets bAMRunSuccessful; earlier runs'
                // outcomes are not read.
                bAMRunSuccessful = (bool)doc.Successful;

            }
            catch (Exception w)
            {
                // The first exception anywhere in the sequence stops all later steps, and
                // bAMRunSuccessful stays false.
                sRetErrMsg = w.Message + "\r\n" + w.StackTrace;
            }

            // All early exits and the normal path meet here, so the routine suffix is added in one
            // place.
            EndLabel:

            if (sRetErrMsg != "")
            {
                // The suffix holds the reflected class name and MethodBase.ToString, which gives
                // the return type and parameter types of this method.
                sRetErrMsg += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sRetErrMsg;
        }
    }
}
