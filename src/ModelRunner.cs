using System;
using System.Reflection;
using AspenTech.AspenCxs;
using AOLUtils;
using System.IO;
using AOLServiceDLL;
using ASCClassLib380;
using APSERVERDLLLib;
using System.Diagnostics;

namespace AOLEngineDLL
{
    public class ModelRunner
    {
       
        public static string ClientID;
        public static IModelRunCallBackAgent NotifiedObject;
        public static string ID;
        public static bool SuccessRun;
        public static System.DateTime StartTime;
        private static short[] SolutionMode = new short[4];
        private static short[] CaseFlag = new short[4];
        private static string[] HEOSolutionMode = new string[4];
        public static object VarValue;
        public static object VarCharVal;
        public static object m_AltSourceUsed;
        public static object m_OverrideTagUsed;
        
        public static object m_CaseObj = null;
        private bool m_Disposed = false;

        public ModelRunner()
        {
        }

        ~ModelRunner()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            string sError = "";

            try
            {
                // First call the implemented dispose routine to dispose all
                // managed resources.
                Dispose(true);

                //Call GC.SuppressFinalize, which tells the garbage collector not to call the
                //finalize function on this instance. This is important because if
                //Dispose has been called, we no longer need to call our finalize
                //code.
                System.GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
                sError += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();

        }

        protected virtual void Dispose(bool bIsdisposing)
        {
            if (m_Disposed == false)
            {
                if (bIsdisposing)
                {
                    m_CaseObj = null;
                }
            }
            m_Disposed = true;
        }
        
        /// <summary>
        /// Stores the solution mode for one case both in the local table and on the model's case
        /// object. iCaseNo must be 0 to 3 to fit the four-slot array; any failure is rethrown with
        /// the routine name added.
        /// </summary>
        public static void SetCaseMode(IEngModel xModel, short iCaseNo, short iMode, string sHEOMode)
        {
            string sError = "";
            
            try
            {
               
                SolutionMode[iCaseNo] = iMode;
                RTOCase xCase = (RTOCase)(xModel.RTOCaseCol[iCaseNo]);
                xCase.SolMode = iMode;
                xCase.HEOSolMode = sHEOMode;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sError);
            }
        }
        
        /// <summary>
        /// Same 0 to 3 range as SetCaseMode; an out-of-range case number surfaces as a rethrown
        /// exception.
        /// </summary>
        public static void SetCaseFlag(short iCaseNo, short iCaseFlag)
        {
            string sError = "";

            try
            {
                CaseFlag[iCaseNo] = iCaseFlag;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sError);
            }

        }
        
        /// <summary>
        /// Runs one model using the static fields set beforehand (ClientID, NotifiedObject,
        /// VarValue and the rest), so callers must fill those before calling. The cleanup after
        /// Label_RoutineExit always runs, whether the run succeeded, a runner returned an error, or
        /// an exception was thrown.
        /// </summary>
        public static void TheRunner(IEngModel xModel)
        {

            string sError = "";

            try
            {
                // Marks the model as running; it is reset to null at the end whatever the outcome.
                EngineDLLAppContent.m_RunningModel = xModel;

                string sClientName = "Engineer";
                // The client name is looked up in the client dictionary only when the run did not
                // come from Envoy and the ID is a registered client (not "0", the scheduled run).
                if (ClientID == ModelDblRunEnum.FROM_ENVOY.ToString("d"))
                    sClientName = "Envoy";
                else if (AppContentBase.m_dicClient.ContainsKey(ClientID))
                    sClientName = EngineDLLAppContent.m_dicClient[ClientID].ClientName;

                EngineDLLAppContent.m_InitTimeOut = xModel.InitTimeOut;
                EngineDLLAppContent.m_Case1MaxExecTime = xModel.Case1MaxExecTime;

                // Waits for any other project before touching model processes.
                EngineDLLAppContent.WaitForOtherProject();

                if (xModel.ModelType > (short)AOLUtils.ModelTypeEnum.eUndefined)
                {
                    if (xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eDMCplus)
                    {
                        // Existing model processes are killed first unless this is a load-once
                        // model started from Engineer, which keeps its loaded processes.
                        if (!xModel.LoadOnce || ClientID != ModelDblRunEnum.FROM_ENGINEER.ToString("d"))
                        {
                            EngineDLLAppContent.DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, xModel.ModelName),
                                                                     xModel.ModelName, (ModelTypeEnum)(xModel.ModelType),
                                                                     APlusRunType.eAPlusAll,
                                                                     xModel.RunModelInRTOMode);
                        }
                        if (xModel.RunModelInRTOMode)
                        {
                            EngineDLLAppContent.RTORunner(ref xModel, ClientID, ref NotifiedObject, ref SuccessRun);
                        }
                        else
                        {

                            EngineDLLAppContent.AURunner(ref xModel, ClientID, ref NotifiedObject,
                                                         VarValue, VarCharVal, m_AltSourceUsed, m_OverrideTagUsed,
                                                         ref SuccessRun);
                        }
                    }
                    else if (xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eAPlus ||
                               xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eMVGuard ||
                               xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eGMPC)
                    {
                        if (xModel.ApRunType == (short)AOLUtils.APlusRunType.eAPlusDirect ||
							xModel.ApRunType == (short)AOLUtils.APlusRunType.eRMPCTA
							)
                        {
                            sError = EngineDLLAppContent.CxsRunner(ref xModel, ClientID, ref NotifiedObject, VarValue, VarCharVal, m_AltSourceUsed, m_OverrideTagUsed, StartTime, ref SuccessRun);
                            // A runner error skips the status write-back below and goes straight
                            // to cleanup and logging.
                            if (sError.Length > 0)
                                goto Label_RoutineExit;
                        }
                        else if (xModel.ApRunType == (short)AOLUtils.APlusRunType.eAPlusRTO)
                        {
                            EngineDLLAppContent.RTORunner(ref xModel, ClientID, ref NotifiedObject, ref SuccessRun);
                        }
                    }
                    else if (xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eSSPlus ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eASPEN_Optimizer ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.e3rdPartyRTO ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.e3rdPartyProTune ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.DMCplusCustomApplication ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eExcelMPC)
                    {
                        // RTO mode is routed to RTORunner only for the listed types or ACM AMR
                        // models; ExcelMPC and other third-party types fall through to CxsRunner
                        // even in RTO mode.
                        if (xModel.RunModelInRTOMode && xModel.ModelType != (short)AOLUtils.ModelTypeEnum.eExcelMPC)
                        {
                            if (xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eSSPlus ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.eASPEN_Optimizer ||
                                xModel.ModelType == (short)AOLUtils.ModelTypeEnum.DMCplusCustomApplication ||
								xModel.IsACMAMRModel)
                            {
                                EngineDLLAppContent.RTORunner(ref xModel, ClientID, ref NotifiedObject, ref SuccessRun);
                                // RTORunner has no error string to check, so it jumps past
                                // CxsRunner straight to the status write-back.
                                goto Routine_Exit;
                            }
                        }
                        sError = EngineDLLAppContent.CxsRunner(ref xModel, ClientID, ref NotifiedObject, VarValue, VarCharVal, m_AltSourceUsed, m_OverrideTagUsed, StartTime, ref SuccessRun);
                        if (sError.Length > 0)
                            goto Label_RoutineExit;
                    }
                }
            // Reached after a normal run: marks the optimizer as not running and clears the active
            // flag for this project.
            Routine_Exit:
                int iFlag;
                float fStatus = (float)(AOLUtils.ApoStatus.APO_NOT_RUNNING);
                EngineDLLAppContent.AOLSigIO((short)AOLBaseLib.SigIOCmd.WRITE, null, "SigApoStatus", ref fStatus, out iFlag);

               sError = EngineDLLAppContent.SetEORunActiveOnPC(AOLUtils.AppContentBase.ProjectName, 0);
               // A failure here is only logged and then cleared so it does not also go to the
               // client panels.
               if (sError.Length > 0)
               {
                        sError +=   "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                        AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,sError,false);
                        sError = "";
               }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

        Label_RoutineExit:

           
            try
            {
                // Cleanup errors are swallowed so they cannot hide the run's own error or block
                // the unlock below.
                EngineDLLAppContent.ClearLock();
                EngineDLLAppContent.InitGlobalRunningStatus();
                AOLUtils.MessageUtils.CheckEngineLogSize(AppContentBase.m_fnEngine, AppContentBase.m_MaxLogFileSize, AppContentBase.m_bOneRTOModelOnly, EngineDLLAppContent.m_bUpdateAPEOEngLog);
            }
            catch
            {
            }
            
            try
            {
                // Engineer runs never release ModelRunLock here, so the lock for those runs must
                // be handled by the caller.
                if (ClientID != ModelDblRunEnum.FROM_ENGINEER.ToString("d"))
                {
                    ModelRunLock.UnLock();
                }
            }
            catch
            {
            }
            
            EngineDLLAppContent.m_RunningModel = null;

            if (sError.Length > 0)
            {
                sError += "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                AOLUtils.MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sError);
                // Errors are both written to the engine log and pushed to all client panels.
                EngineDLLAppContent.MessageToClientPanels(sError);
            }
        }
    }
}
