using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.EnterpriseServices;
using System.Windows.Threading;
using Microsoft.VisualBasic;

using System.Reflection;

//--------- Add the following for new engine
using System.Collections.ObjectModel;
using APSERVERDLLLib;
using System.Threading;

using Utils;
using AOLServiceDLL;
using AOLUtils;
using AspenTech.AspenCxs;
using SimulatorUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        //-------- Public vars -----//


        /// <summary>
        /// Position in m_lstModelSequence of the next model to run in the sequence.
        /// </summary>
        static int m_IdxNextModelToRun;


        //-------- Use to store AP signal index for IO tag (a reduction of ~ 15 ms execution time) ---//
        //        Now is limited to 4096.
        //        Two offset: IOffset = 1 for Modable, IOffset = 3 for RO, Modable and other =2 for RO and other =0
        private const Int16 IOffSet = 4;


        //-------- 2022-09-27
        //        Allow alternative simulation engines to provide its own "Set" method for Simulator.
        private static bool m_RunningHYSYSObject = false;



        /// <summary>
        /// Maps a case (1, 2, or 3 for the full case) and a script phase of the model cycle to the
        /// script name stored on xModel. The case check keeps the case 1, case 2 and full scripts
        /// apart for the same stage. A phase that does not belong to the given case returns an
        /// empty name.
        /// </summary>
        public static string GetScriptName(IEngModel xModel, Int16 iCase, Int16 iPhase, out int stat)
        {
	        string sError = "";
            string sScriptName = "";
            // stat is set to 0 here and is not changed anywhere below, so it never reports a
            // failure. Failures surface only as the exception thrown after the catch.
            stat = 0;


            try
            {

                // Check each case
                if (iPhase == ModelScriptPhase.INIT)  //1
                {
                    // Return initialization script
                    sScriptName = xModel.ScrInit;

                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.PRECASE1)  //15
                {
                    // Return precase1 script
                    sScriptName = xModel.ScrCase1PreSetup;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.CASE1)  //2
                {
                    // Return case1 script
                    sScriptName = xModel.ScrCase1Setup;

                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.PRESIM1)  //7
                {
                    // Return case1 preSim script
                    sScriptName = xModel.ScrCase1PreVC;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.POSTDCS)  //8
                {
                    // Return case1 checkout script
                    sScriptName = xModel.ScrCase1PostDCS;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.CASE1END)  //10
                {
                    // Return case1 end script
                    sScriptName = xModel.ScrCase1PostSolution;
                }
                else if (iCase == 1 && iPhase == ModelScriptPhase.FAIL1)  //11
                {
                    // Return case1 fixup script
                    sScriptName = xModel.ScrCase1Fail;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.PRECASE2)  //15
                {
                    // Return precase2 script
                    sScriptName = xModel.ScrCase2PreSetup;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.CASE2)  //2
                {
                    // Return case2 script
                    sScriptName = xModel.ScrCase2Setup;
                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.PRESIM2)  //7
                {
                    // Return case2 preSim script
                    sScriptName = xModel.ScrCase2PreVC;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.POST2DCS)  //8
                {
                    // Return case2 checkout script
                    sScriptName = xModel.ScrCase2PostDCS;
                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.CASE2END)  //10
                {
                    // Return case2 end script
                    sScriptName = xModel.ScrCase2PostSolution;

                }
                else if (iCase == 2 && iPhase == ModelScriptPhase.FAIL2)  //11
                {
                    // Return case2 fixup script
                    sScriptName = xModel.ScrCase2Fail;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.PREFULL)  //15
                {
                    // Return precasefull script
                    sScriptName = xModel.ScrFullPreSetup;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FULL)  //2
                {
                    // Return casefull script
                    sScriptName = xModel.ScrFullSetup;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.PRESIMFULL)  //7
                {
                    // Return casefull preSim script
                    sScriptName = xModel.ScrFullPreVC;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.POSTFULLDCS)  //8
                {
                    // Return casefull checkout script
                    sScriptName = xModel.ScrFullPostDCS;
                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FULLEND)  //10
                {
                    // Return casefull post solution script
                    sScriptName = xModel.ScrFullPostSolution;

                }
                else if (iCase == 3 && iPhase == ModelScriptPhase.FAILFULL)  //11
                {
                    // Return casefull fixup script
                    sScriptName = xModel.ScrFullFail;

                }
                else if (iPhase == ModelScriptPhase.ENDCYCLE)  //14
                {
                    // Return end cycle script
                    sScriptName = xModel.ScrEndCycle;

                }
                else
                {
                    // Return nothing
                    sScriptName = "";

                }



            }
            catch (Exception err)
            {
                // Any exception, for example from a null xModel, is caught and rebuilt below as a
                // plain Exception. Its text holds the message, stack and routine name, but the
                // original exception type is lost.
                sError = err.Message + "\r\n" + err.StackTrace;
            }



            if (sError.Length > 0)
            {
                sError = sError + "\r\n" +
                       "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                                   System.Reflection.MethodBase.GetCurrentMethod().ToString();
                // Unlike UseProcVal, this method throws rather than returning the error text.
                throw new Exception(sError);
            }



            return sScriptName;
        }//GetScriptName

        //------ From Write Signal
        //--- New 07/02/13 compile AOL Engine ---
        public static string UseProcVal()
        {
	        string functionReturnValue = "";
            string sError = "";
            short nMaxAttempts = 50;

            try
            {

                short attempts = 0;

                while (true)
                {

                    attempts++;
                    // attempts is counted up before this check, so with nMaxAttempts at 50 the
                    // restore runs at most 49 times. After that the method reports
                    // FailedToAccessProcessValuesTable instead of the last RETRY.
                    if (attempts >= nMaxAttempts)
                    {
                        sError = AOLLocalization.Properties.Resources.FailedToAccessProcessValuesTable;
                        break;
                    }


                    // Each pass calls RestoreFromProcVals once. Only the exact text RETRY (any
                    // letter case) means the process values table was busy, so the loop tries
                    // again. Any other reply, including an error text, ends the loop and is passed
                    // back unchanged.
                    sError = m_DMaster.RestoreFromProcVals();
                    if (!sError.Equals("RETRY", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }

                    //--- Wait for an average of 0.5 seconds plus a random part (to make sure that the clients don't ---//
                    //--- retry almost simultaneously ---//
                    Thread.Sleep((int)(1000F * AOLTime.RandomMiniSeconds(0.3F, 0.7F)));

                }

                //MSGBOX or error tagging will happen in the calling routine

            }
            catch (Exception err)
            {
                // Exceptions are never rethrown here. They become returned text, so the caller
                // must inspect the result string rather than rely on a catch.
                sError = err.Message + "\r\n" + err.StackTrace;
            }



            // The routine name is appended only to a non-empty result. A result from
            // RestoreFromProcVals with any content, including one that ends the loop normally,
            // gets this suffix too.
            if (sError.Length > 0)
            {
                sError = sError + "\r\n" +
                       "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                                   System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }


            functionReturnValue = sError;
            return functionReturnValue;
        }  //UseProcVal


    }
}
