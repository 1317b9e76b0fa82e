/*
 * Runs one optimisation pass on an engine model and reports the outcome as an error string plus an
 * out flag. For AU models it can pause and save the case file to a history folder around each
 * step. It then calls CreateOptInput and OnlineOptimise through the "AUOptimiser.Oleinterface"
 * application-data object held in the shared varObj field, releases that COM object, and reads the
 * flowsheet's OptStat. For other models it can pause and save, then puts the simulation into
 * optimisation mode, runs it and reads its Successful property. A non-empty string from Pause or
 * SaveFileToHistFolder, or any exception, ends at one exit that appends the routine name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using AOLUtils;
using WelviNor;
///////////////////////////////

///////////////////////////////
namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent:ClientAppContent
    {
        #region DoAMOptRun of class EngineDLLAppContent
        /// <summary>
        /// Run the optimisation of the private EngModel's Aspen Custom Modeler/AU object:
        /// </summary>
        /// <param name="bPause"></param>
        /// <param name="sPauseFilePathName"></param>
        /// <param name="xModel"></param>
        /// <param name="sHistFolderNameWithRoot"></param>
        /// <param name="arrAMHistFileName"></param>
        /// <param name="brAMSaveFlagBeforeCreateOptInput"></param>
        /// <param name="bAMSaveFlagBeforeOnlineOptimise"></param>
        /// <param name="bAMRunSuccessful"></param>
        /// <returns></returns>
        private static string DoAMOptRun(bool bPause, string sPauseFilePathName,
            IEngModel xModel,
            string sHistFolderNameWithRoot, string[] arrAMHistFileName,
            bool brAMSaveFlagBeforeCreateOptInput, bool bAMSaveFlagBeforeOnlineOptimise,
            out bool bAMRunSuccessful)
        {
            // An empty string means success, and any other value is an error message.
            string sErr = "";
            // Set before anything can fail, so early exits and exceptions report false.
            bAMRunSuccessful = false;
            #region Try
            try
            {
                ////////////////////////
                if (xModel.IsAUModel)
                {
                    //////////////////
                    #region Pause            
                    if (bPause)
                    {
                        // A non-empty result from Pause stops the run before anything is saved or
                        // optimised.
                        sErr = Pause(sPauseFilePathName);
                        if (sErr != "")
                        {
                            // The goto skips every remaining step and goes straight to the result
                            // block.
                            goto BreakPoint;
                        }
                    }
                    #endregion
                    //////////////////
                    #region Save Case File to Hist Folder if File Saving Flag is Set
                    if (brAMSaveFlagBeforeCreateOptInput)
                    {
                        // The file name at index 9 is used for the save taken before
                        // CreateOptInput. The array needs at least eleven entries, because index
                        // 10 is read later. A shorter array throws IndexOutOfRangeException, which
                        // the catch reports.
                        sErr = SaveFileToHistFolder(xModel,
                             sHistFolderNameWithRoot, arrAMHistFileName[9]);
                        if (sErr != "")
                        {
                            goto BreakPoint;
                        }
                        if (bPause)
                        {
                            sErr = Pause(sPauseFilePathName);
                            if (sErr != "")
                            {
                                goto BreakPoint;
                            }
                        }
                    }
                    #endregion
                    #region AU Model CreateOptInput API
                    // varObj is a static field, not a local, so it keeps this object until the
                    // release after OnlineOptimise.
                    varObj = xModel.AMObj.applicationData("AUOptimiser.Oleinterface");

                    varObj.CreateOptInput(0);

                    // Messages are written to the engine log and the client panels only at message
                    // level 3 or above.
                    if (m_MessageLevel >= 3)
                    {
                        string sMsg = AOLLocalization.Properties.Resources.AfterCreateOptInputCall;
                        WriteEngineLog(sMsg);
                        MessageToClientPanels(sMsg);
                    }
                    if (bPause)
                    {
                        sErr = Pause(sPauseFilePathName);
                        if (sErr != "")
                        {
                            goto BreakPoint;
                        }
                    }
                    // Index 10 holds the file name for the save taken just before OnlineOptimise.
                    // The non-AU branch uses the same index.
                    if (bAMSaveFlagBeforeOnlineOptimise)
                    {
                        sErr = SaveFileToHistFolder(xModel,
                            sHistFolderNameWithRoot, arrAMHistFileName[10]);
                        if (sErr != "")
                        {
                            goto BreakPoint;
                        }
                        if (bPause)
                        {
                            sErr = Pause(sPauseFilePathName);
                            if (sErr != "")
                            {
                                goto BreakPoint;
                            }
                        }
                    }
                    //////////////////
                    if (xModel.ModelType == (short)ModelTypeEnum.AUModel)
                    {
                        // For AU models this waits about five seconds in total, five one-second
                        // sleeps, before optimising.
                        int iMax = 0;
                        while (iMax < 5)
                        {
                            iMax++;
                            Thread.Sleep(1000);
                        }
                    }

                    varObj.OnlineOptimise();
                    if (varObj != null)
                    {
                        // ReleaseComObject returns the remaining reference count, so looping until
                        // it reaches zero drops every reference the runtime wrapper holds. The
                        // field is then cleared, so the next call fetches a fresh object.
                        while (Marshal.ReleaseComObject(varObj) != 0)
                        {
                        }
                        varObj = null;
                    }
                    // Success is read from the flowsheet's global OptStat variable, not from
                    // anything OnlineOptimise returns.
                    dynamic optStat = ((IAspenModelerDocument)xModel.AMObj.Simulation).Flowsheet.Global.OptStat;
                    if (m_MessageLevel >= 3)
                    {
                        string sMsg = string.Format(AOLLocalization.Properties.Resources.OnlineOptimiseReturnCode, optStat.Value);
                        WriteEngineLog(sMsg);
                        MessageToClientPanels(sMsg);
                    }
                    // Only an OptStat value of exactly 1 counts as success. A value of 0 or 2
                    // leaves the flag false while sErr stays empty, so callers must check the flag
                    // as well as the string.
                    bAMRunSuccessful = optStat.Value == 1;

                    ////////////////////
                    #endregion
                    ////////////////////
                }
                else
                ////////////////////
                #region Optimise
                {
                    #region SaveFile
                    // Non-AU models have no CreateOptInput step, so only the pause and the save
                    // before optimising apply here.
                    if (bPause)
                    {
                        sErr = Pause(sPauseFilePathName);
                        if (sErr != "")
                        {
                            goto BreakPoint;
                        }
                    }
                    if (bAMSaveFlagBeforeOnlineOptimise)
                    {
                        sErr = SaveFileToHistFolder(xModel,
                            sHistFolderNameWithRoot, arrAMHistFileName[10]);
                        if (sErr != "")
                        {
                            goto BreakPoint;
                        }
                        if (bPause)
                        {
                            sErr = Pause(sPauseFilePathName);
                            if (sErr != "")
                            {
                                goto BreakPoint;
                            }
                        }
                    }
                    #endregion
                    ((IAspenModelerDocument)xModel.AMObj.Simulation).RunMode = "Optimization";
                    ((IAspenModelerDocument)xModel.AMObj.Simulation).Run(true, Type.Missing);

                    // The result is the simulation's Successful property after Run returns, cast
                    // to bool.
                    bAMRunSuccessful = (bool)((IAspenModelerDocument)xModel.AMObj.Simulation).Successful;
                }
                #endregion
                ////////////////////
            }
            #endregion
            #region Catch
            catch (Exception ex)
            {
                // The message and stack trace are kept together, and bAMRunSuccessful stays false
                // because it is only assigned as the last step of each branch.
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            #endregion
        //////////////////////
        BreakPoint:
            #region Result
            if (sErr != "")
            {
                // The class name and the method's signature text are appended, so an error "X"
                // becomes "X", a line break, then "Routine=EngineDLLAppContent." followed by the
                // signature.
                sErr = sErr + "\r\n" + "Routine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            ////////////////////
            return sErr;
            #endregion
        }


        #endregion
    }
}
