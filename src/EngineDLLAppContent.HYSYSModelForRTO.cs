/*
 * Opens, drives and cleans up simulation models for RTO runs, and most of its methods send work to
 * the HYSYS EO top-level subflowsheets through the model's Cxs case. Opening first ends any
 * running case and removes stale processes, then loads the model file. Cleanup terminates the app,
 * kills its processes and resets shared static state such as m_EO_Killed and the global running
 * status. The save, update and restore of variables, history device redirection, journal comments
 * and script commands are built as command text and sent to each name in
 * HEOTopLevelSubflowsheetList, or to one named subflowsheet. The EBS parameter methods turn a
 * parameter name and tag into a block and a variable, then delegate to HYSYSEOUtils. Success
 * returns an empty string, and most failures return a message that ends with a "Routine=" line
 * naming the class and method signature.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;

using Cxs = AspenTech.AspenCxs;

using AOLUtils;
using AMUtils = AOLUtils.AMModelUtils;
using HYSYSUtils = AOLUtils.HYSYSModelUtils;
using CxsUtils = AOLUtils.CxsUtils;
using SimulatorUtils;
using AOLServiceDLL;
using System.Security.Cryptography;

namespace AOLEngineDLL
{
   #region EngineDLLAppContent class
   public partial class EngineDLLAppContent : ClientAppContent
   {
      #region GetValueForAMVariable
      /// <summary>
      /// GetValueForAMVariable
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="xVar"></param>
      /// <param name="dVal"></param>
      /// <returns></returns>
      public static string GetValueForAMVariable(IEngModel xModel, AOLVar xVar, out double dVal)
      {
         // Reads one variable from the flowsheet. The name is resolved to a dynamic object, a unit
         // string is chosen from the variable's unit setting, and the object's Value method is
         // called with that unit. Because oObj is dynamic, member binding happens at run time, so
         // a missing member or a bad name surfaces as an exception that the catch below turns into
         // the returned message.
         string sErrMsg = "";

         dynamic oObj;
         string sUOM = "";
         // dVal is preset so the out parameter is assigned even on failure. If resolving or
         // reading throws, it stays 1e+35, so callers must test the returned message rather than
         // the value.
         dVal = 1e+35;
         try
         {
            oObj = xModel.AMFlowsheet.Resolve(xVar.NameInAMFormat);
            // Variables marked as not applicable are read with an empty unit string. All others
            // are read in the model's own units, so a variable whose UnitsInModel is "C" is read
            // as Value("C").
            if (xVar.VariableUnits == (int)VariableUnitEnum.cNotApplicable)
            {
               sUOM = "";
            }
            else
            {
               sUOM = xVar.UnitsInModel;
            }
            dVal = oObj.Value(sUOM);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
         // The variable name and unit are appended only on failure, so the log shows which lookup
         // failed and in which unit.
         if (sErrMsg != "")
         {
            sErrMsg += "\r\nVariable name: " + xVar.NameInAMFormat;
            sErrMsg += "\r\nUOM: " + sUOM;
            // GetCurrentMethod().ToString() yields the full signature, which tells this double
            // overload apart from the float one in the log.
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region GetValueForAMVariable
      /// <summary>
      /// GetValueForAMVariable
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="xVar"></param>
      /// <param name="fVal"></param>
      /// <returns></returns>
      public static string GetValueForAMVariable(IEngModel xModel, AOLVar xVar, out float fVal)
      {
         string sErrMsg = "";
         // The float overload reads through the double overload and narrows the result. The preset
         // 1e+35f is inside float range, so the same marker value is left when the read fails.
         fVal = 1e+35f;
         try
         {
            double dVal;
            // A failure message from the double overload already carries its own Routine line, and
            // this method appends a second one below, so the log shows both frames.
            sErrMsg = GetValueForAMVariable(xModel, xVar, out dVal);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            // The explicit cast keeps about seven significant digits, and a double beyond the
            // float range becomes infinity.
            fVal = (float)dVal;
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg != "")
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region OpenHYSYSModelForRTOMode
      /// <summary>
      /// OpenHYSYSModelForRTOMode
      /// </summary>
      /// <param name="ostat">ostat: checked in the calling routine for return code</param>
      //______________________________________________________________________________
      public static string OpenHYSYSModelForRTOMode(ref IEngModel xModel, ref int ostat)
      {
         // Prepares and opens the model in a fixed order: end any running case, reset the
         // watchdog, kill leftover processes, open the file, then wire up events and the HEO block
         // mapping. Each later step depends on the model file having been opened by OpenModelFile.
         string sErrMsg = "";
         try
         {
            // A failure while terminating the running case is shown and logged, then cleared, so
            // it never prevents the new model from being opened.
            sErrMsg = TerminateCxsCase(false, false, ref m_RunningModel, "0");
            if (sErrMsg != "")
            {
               string sMsg1 = sErrMsg + "\r\n";
               sErrMsg = "";
               MessageToClientPanels(sMsg1);
               MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg1, true);
            }

            // The watchdog counter for this model name is reset before any new process is started
            // for it.
            InitializeModelWatchDogCount(xModel.ModelName, xModel.WatchDog);
            if (m_MessageLevel == 3) { MessageToClientPanels(AOLLocalization.Properties.Resources.BeforeCreatingApwnDocument); }

            string sModelName = Path.Combine(xModel.OnDirModelFolder, xModel.ModelName);
            // Processes left over from an earlier run of the same model are removed before
            // opening. The full path is built from OnDirModelFolder and ModelName, and the last
            // argument passes the model's RTO-mode setting.
            DeleteModelProcesses(sModelName, xModel.ModelName, (ModelTypeEnum)xModel.ModelType, 0, xModel.RunModelInRTOMode);

            // If opening fails, ostat becomes -10 and the message is shown and logged, then
            // cleared. The returned string is therefore empty, and ostat is the caller's only sign
            // of failure. An exception instead comes back as a message and leaves ostat unchanged.
            sErrMsg = OpenModelFile(ref xModel, "0");
            if (sErrMsg != "")
            {
               ostat = -10;
               string sMsg1 = sErrMsg + "\r\n"; sErrMsg = "";
               MessageToClientPanels(sMsg1);
               MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg1, true);
               goto Cleanup;
            }
            // The Cxs message handler is attached only when IsACMAMRModel is true. It is added
            // once per call of this method.
            if (xModel.IsACMAMRModel)
            {
               xModel.CxsCase.Message += new EventHandler<AspenTech.AspenCxs.CxsMessageEventArgs>(CxsCase_Message);
            }
            // For the two HEO model types the block-name mapping is set up right after the file
            // opens. A failure here is handled exactly like an open failure: ostat is -10 and the
            // returned string is empty.
            if (xModel.ModelType == (int)ModelTypeEnum.cACMAMRHEO || xModel.ModelType == (int)ModelTypeEnum.cACMPMRHEO)
            {
               //Obtain the block name-to-mapping CXS id mapping for all the HEO blocks
               sErrMsg = xModel.SetHEOBlockNameMapping();
               if (sErrMsg != "") 
               {
                  ostat = -10;
                  string sMsg1 = sErrMsg + "\r\n";
                  sErrMsg = "";
                  MessageToClientPanels(sMsg1);
                  MessageUtils.LogMessageToEngineLog(m_fnEngine, sMsg1, true);
                  goto Cleanup;
               } 
            }
            if (m_MessageLevel == 3) { MessageToClientPanels(AOLLocalization.Properties.Resources.AfterModelFileIsOpened); }

         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0) 
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region CleanHYSYSAMForRTO
      /// <summary>
      /// CleanHYSYSAMForRTO
      /// </summary>
      /// <param name="sModelPathName"></param>
      //______________________________________________________________________________
      public static string CleanHYSYSAMForRTO(string sModelPathName, ModelTypeEnum iModelType, bool bSetEOKillFlag)
      {
         // Shuts down the running model and its processes. When no model is running it does
         // nothing and returns an empty string.
         string sErrMsg = "";
         string sTempModelName = "";
         try
         {
            if (m_RunningModel == null)
            {
               ; // do nothing
            }
            else
            {
               // The running model is cast to APModel. Any other type throws here, and the catch
               // reports it before any termination or cleanup step runs.
               APModel xAPModel = (APModel)m_RunningModel;
               // A normal termination of the app is tried before its processes are killed.
               xAPModel.TerminateApp(); //Terminate normally
               List<string> lstSessionID;
               // HEO model types are cleaned as HYSYS processes, and all other types as AM
               // processes. The session ids handed back are not used by this method.
               if (iModelType == ModelTypeEnum.cACMAMRHEO || iModelType == ModelTypeEnum.cACMPMRHEO)
               {
                  HYSYSUtils.CleanHYSYSProcess(sModelPathName, out lstSessionID);
               }
               else
               {
                  AMUtils.CleanAMProcesses(iModelType, sModelPathName, out lstSessionID);
               }

               // Process deletion uses the stored m_RTOModelName, not a name taken from
               // sModelPathName.
               sTempModelName = m_RTOModelName;

               DeleteModelProcesses(sModelPathName, sTempModelName, (ModelTypeEnum)iModelType, 0, true);

               // This method only sets m_EO_Killed and never clears it, so passing false leaves
               // any earlier true value in place.
               if (bSetEOKillFlag) { m_EO_Killed = true; }

               InitGlobalRunningStatus();

               // RTOInitialized is cleared last. If any earlier step throws, the flag keeps its
               // previous value.
               xAPModel.RTOInitialized = false;
         }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
         // Unlike the other methods here, this one writes its own failure to the engine log as
         // well as returning it.
         if (sErrMsg != "")
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrMsg, true);
         }
         return sErrMsg;
      }
      #endregion

      #region JournalComment
      /// <summary>
      /// JournalComment
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sComment"></param>
      //______________________________________________________________________________
      public static string JournalComment(IEngModel xModel, string sComment)
      {
         string sErrMsg = "";
         try
         {
            // Aspen Plus models get the comment once, through their server. HEO models get it on
            // every top-level subflowsheet. Any other model type is left alone, and the method
            // returns an empty string.
            if (xModel.IsAPlusModel)
            {
               xModel.APServer.JournalComment(sComment);
            }
            else if (xModel.ModelType == (int)ModelTypeEnum.cACMAMRHEO || xModel.ModelType == (int)ModelTypeEnum.cACMPMRHEO)
            {
               foreach (var item in xModel.HEOTopLevelSubflowsheetList)
               {
                  sErrMsg = SimulatorUtils.HYSYSEOUtils.JournalCommentForHYSYSEO(xModel.CxsCase, item, sComment);
                  // The loop stops at the first subflowsheet that reports an error. Subflowsheets
                  // before it keep the comment, and those after it never receive it.
                  if (sErrMsg != "")
                  {
                     goto Cleanup;
                  }
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region ExecuteScriptCommandForAllTopLevelHEOSubflowsheets
      /// <summary>
      /// ExecuteScriptCommandForAllTopLevelHEOSubflowsheets
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sCommand"></param>
      //______________________________________________________________________________
      public static string ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(IEngModel xModel, string sCommand)
      {
         // Sends the same command text to each top-level HEO subflowsheet in list order. An empty
         // list sends nothing and returns an empty string. The first failure ends the loop, so the
         // remaining subflowsheets are skipped.
         string sErrMsg = "";
         try
         {
            foreach (var item in xModel.HEOTopLevelSubflowsheetList)
            {
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, item, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region AOLSaveVariablesToBaseBaseRefForHYSYS
      /// <summary>
      /// AOLSaveVariablesToBaseBaseRefForHYSYS
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string AOLSaveVariablesToBaseBaseRefForHYSYS(IEngModel xModel, int[] arrEOVMask, string sFileName)
      {
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            string sCommonPart = "";
            string sEO = "";
            // The mask text is inserted verbatim between "save variables " and "to", so its own
            // spacing decides how the command reads. An empty mask gives "save variables to ...".
            string sInvalid = GetVMask(arrEOVMask); //Bug 3255152 and 3243380

            // Each subflowsheet gets its own file. For sFileName "ref.dat" and subflowsheet EO1,
            // the command ends in to "<OnDirModelFolder>\ref_EO1.dat". Any directory in sFileName
            // is dropped, because only its bare name and extension are used.
            sCommonPart = @"save variables " + sInvalid + @"to """ +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName) + "_");
            sEO = Path.GetExtension(sFileName) + @"""";
            // The loop stops at the first failing subflowsheet. Files already written for earlier
            // subflowsheets stay in place.
            foreach (var item in xModel.HEOTopLevelSubflowsheetList)
            {
               sCommand = sCommonPart + item + sEO;
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, item, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region AOLSaveVariablesForHEOSubflowsheet
      /// <summary>
      /// AOLSaveVariablesForHEOSubflowsheet
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string AOLSaveVariablesForHEOSubflowsheet(IEngModel xModel, string sTopEOSubflowsheet, int[] arrEOVMask, string sFileName)
      {
         // Saves variables for one given subflowsheet, which is not checked against the top-level
         // list. The file name is built the same way as in AOLSaveVariablesToBaseBaseRefForHYSYS,
         // so "ref.dat" for EO1 gives the same "ref_EO1.dat" that the all-subflowsheet save would
         // write.
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            string sCommonPart = "";
            string sEO = "";
            string sInvalid = GetVMask(arrEOVMask); //Bug 3255152 and 3243380

            sCommonPart = @"save variables " + sInvalid + @"to """ +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName) + "_");
            
            sEO = Path.GetExtension(sFileName) + @"""";
            sCommand = sCommonPart + sTopEOSubflowsheet + sEO;
            sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, sTopEOSubflowsheet, sCommand);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region AOLUpdateVariablesInBaseBaseRefFileForHYSYS
      /// <summary>
      /// AOLUpdateVariablesInBaseBaseRefFileForHYSYS
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string AOLUpdateVariablesInBaseBaseRefFileForHYSYS(IEngModel xModel, string sAttrs, string sFileName)
      {
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            string sCommonPart = "";
            string sEO = "";

            // sAttrs is inserted verbatim between "update variables " and "to", so it must carry
            // its own spacing. The target file follows the same per-subflowsheet naming as the
            // save, for example "ref_EO1.dat".
            sCommonPart = @"update variables " + sAttrs + @"to """ +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName) + "_");
            sEO = Path.GetExtension(sFileName) + @"""";
            // The first failure stops the loop, so subflowsheets after it keep their files
            // unchanged.
            foreach (var item in xModel.HEOTopLevelSubflowsheetList)
            {
               sCommand = sCommonPart + item + sEO;
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, item, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion 

      #region AOLRestoreVariablesFromBaseBaseRefForHYSYS
      /// <summary>
      /// AOLRestoreVariablesFromBaseBaseRefForHYSYS
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string AOLRestoreVariablesFromBaseBaseRefForHYSYS(IEngModel xModel, int[] arrEOVMask, string sFileName)
      {
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            string sCommonPart = "";
            string sEO = "";
            string sInvalid = GetVMask(arrEOVMask); //Bug 3255152 and 3243380

            // Restore reads from the same per-subflowsheet names that the save writes. Passing the
            // same sFileName to both pairs them: "ref.dat" for EO1 reads
            // "<OnDirModelFolder>\ref_EO1.dat".
            sCommonPart = @"restore variables " + sInvalid + @"from """ +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName) + "_");
            sEO = Path.GetExtension(sFileName) + @"""";
            // A failing subflowsheet ends the loop, so later subflowsheets are not restored while
            // earlier ones already are.
            foreach (var item in xModel.HEOTopLevelSubflowsheetList)
            {
               sCommand = sCommonPart + item + sEO;
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, item, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region AOLRestoreVariablesForHEOSubflowsheet
      /// <summary>
      /// AOLRestoreVariablesForHEOSubflowsheet
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string AOLRestoreVariablesForHEOSubflowsheet(IEngModel xModel, string sTopEOSubflowsheet, int[] arrEOVMask, string sFileName)
      {
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            string sCommonPart = "";
            string sEO = "";
            string sInvalid = GetVMask(arrEOVMask); //Bug 3255152 and 3243380

            // This is the single-subflowsheet form of the restore above. It builds the same file
            // name for sTopEOSubflowsheet, and that name is not checked against the top-level
            // list.
            sCommonPart = @"restore variables " + sInvalid + @"from """ +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName)+ "_");
            sEO = Path.GetExtension(sFileName) + @"""";
            sCommand = sCommonPart + sTopEOSubflowsheet + sEO;
            sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, sTopEOSubflowsheet, sCommand);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region SetHistoryDeviceSvrForHEOSubflowsheet
      /// <summary>
      /// SetHistoryDeviceSvrForHEOSubflowsheet
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string SetHistoryDeviceSvrForHEOSubflowsheet(IEngModel xModel, string sTopEOSubflowsheet, string sFinalFileName)
      {
         string sErrMsg = "";
         try
         {
            // A non-empty name is combined with OnDirModelFolder as given, without the
            // "_<subflowsheet>" suffix used elsewhere. An empty name sends history output back to
            // the terminal. A null name passes the != "" test, and Path.Combine then throws, which
            // comes back as the returned message.
            if (sFinalFileName != "")
            {
               String sCommand = @"set HISTORY_DEVICE=OPENFILE(""" +
               Path.Combine(xModel.OnDirModelFolder, sFinalFileName) + @""")";
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, sTopEOSubflowsheet, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
            else
            {
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, sTopEOSubflowsheet, "set HISTORY_DEVICE=TERMINAL");
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion 

      #region SetHistoryDeviceDvrForHEOSubflowsheet
      /// <summary>
      /// SetHistoryDeviceDvrForHEOSubflowsheet
      /// </summary>
      /// <param name="sHistFinalFileName"></param>
      /// <param name="sCaseStr"></param>
      /// <returns></returns>
      public static string SetHistoryDeviceDvrForHEOSubflowsheet(IEngModel xModel, string sTopEOSubflowsheet, string sHistFinalFileName, string sCaseStr)
      {
         string sErrMsg = "";
         try
         {
            // The history device is first pointed back to the terminal. Only after that, and only
            // if a file name is given, is it reopened on that file. A failure while resetting
            // stops the method before any file is opened.
            sErrMsg = SetHistoryDeviceSvrForHEOSubflowsheet(xModel, sTopEOSubflowsheet, "");
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            if (sHistFinalFileName != "")
            {
               sErrMsg = SetHistoryDeviceSvrForHEOSubflowsheet(xModel, sTopEOSubflowsheet, sHistFinalFileName);
               if (sErrMsg != "")
               {
                  // This failure is also written to the engine log with a localized notice, in
                  // addition to the returned message.
                  MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorInvokingHISTORYDEVICECommand, true);
                  goto Cleanup;
               }
               // For sCaseStr "base" a banner is written with two blank lines, "BASE case -
               // Starting " plus the current time stamp, and two more blank lines. The write's
               // outcome is not examined, so the method still returns an empty string after it.
               if (sCaseStr != "")
               {
                  string sTemp = "\r\n\r\n" + sCaseStr.ToUpper() + " case - Starting " + AOLTime.AOLTimeStamp() + "\r\n\r\n";
                  HistdevWriteSvrForHYSYSEOSubflowsheet(xModel.CxsCase, sTopEOSubflowsheet, sTemp);
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region SetHistoryDeviceSvrForHYSYS
      /// <summary>
      /// SetHistoryDeviceSvrForHYSYS
      /// </summary>
      /// <param name="sFileName"></param>
      /// <returns></returns>
      public static string SetHistoryDeviceSvrForHYSYS(IEngModel xModel, string sFileName)
      {
         string sErrMsg = "";
         try
         {
            string sCommand = "";
            // Each subflowsheet's history goes to its own file. For "hist.out" and EO1 the command
            // is set HISTORY_DEVICE=OPENFILE("<OnDirModelFolder>\hist_EO1.out"). The closing
            // parenthesis sits in sEO, so every assembled command is complete.
            string sCommonPart = @"set HISTORY_DEVICE=OPENFILE(""" +
               Path.Combine(xModel.OnDirModelFolder, Path.GetFileNameWithoutExtension(sFileName) + "_");
            string sEO = Path.GetExtension(sFileName) + @""")";
            foreach (var item in xModel.HEOTopLevelSubflowsheetList)
            {
               sCommand = sCommonPart + item + sEO;
               // The first failing subflowsheet ends the loop, so later subflowsheets keep their
               // previous history device.
               sErrMsg = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet((Cxs.Case)xModel.CxsCase, item, sCommand);
               if (sErrMsg != "")
               {
                  goto Cleanup;
               }
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region ExecuteScriptCommandForAllTopLevelHEOSubflowsheets
      /// <summary>
      /// ExecuteScriptCommandForAllTopLevelHEOSubflowsheets
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="lstName"></param>
      /// <param name="lstCommand"></param>
      //______________________________________________________________________________
      public static string ExecuteScriptCommandForAllTopLevelHEOSubflowsheets(IEngModel xModel, List<string> lstName, List< string> lstCommand)
      {
         string sErrMsg = "";
         try
         {
            // Names and commands are paired by index. lstCommand needs at least as many entries as
            // lstName, otherwise the index throws after the earlier pairs were sent. An empty name
            // list returns an empty string at once.
            if (lstName.Count == 0) { goto Cleanup; }
            for (int i = 0; i < lstName.Count; i++)
            {
               // The uppercased name is looked up in the hash set, so the match ignores case only
               // if the set holds uppercased names. The name keeps its original casing in the
               // action path below.
               if (!xModel.HEOTopLevelSubflowsheetUHashSet.Contains(lstName[i].ToUpper()))
               {
                  // An unknown name stops the loop with a localized message. Commands for the
                  // names before it have already been sent.
                  sErrMsg = String.Format(AOLLocalization.Properties.Resources.IsNotAValidTopLevelEOSubflowsheetName, lstName[i]);                  
                  goto Cleanup;
               }
               // Each command is wrapped as "ExecuteScriptCXS <command>" and sent through the
               // SendMessageFS action. For name EO1 and command x, the target is PathToUnitOps +
               // ".EO1" and the message is "ExecuteScriptCXS x". The action's return value is
               // discarded, so only exceptions count as failures.
               xModel.CxsCase.InvokeAction(AOLConstants.PathToUnitOps + "." + lstName[i], "SendMessageFS", new object[] { "ExecuteScriptCXS " + lstCommand[i] });
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region ExecuteCommandForAllTopLevelHEOSubflowsheets
      /// <summary>
      /// Only use this to execute commands without return values
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sCommand"></param>
      /// <returns></returns>
      public static string ExecuteCommandForAllTopLevelHEOSubflowsheets(IEngModel xModel, string sCommand)
      {
         string sErrMsg = "";
         try
         {
            // Sends sCommand unchanged, with no ExecuteScriptCXS prefix, to every top-level
            // subflowsheet in list order. The InvokeAction result is dropped, so any value a
            // command produces is lost. An exception stops the loop and skips the remaining
            // subflowsheets.
            for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
            {
               xModel.CxsCase.InvokeAction(AOLConstants.PathToUnitOps + "." + xModel.HEOTopLevelSubflowsheetList[i], "SendMessageFS", new object[] { sCommand });
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region SetEBSStringParamForHYSYSEO
      /// <summary>
      /// SetEBSStringParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="param_name"></param>
      /// <param name="param_value"></param>
      /// <param name="sTagName"></param>
      /// <returns></returns>
      public static string SetEBSStringParamForHYSYSEO(IEngModel xModel, string param_name, string param_value, string sTagName)
      {
         string sErrMsg = "";
         try
         {
            string sBlockName = "";
            string sVarName = "";
            // The parameter name and tag are resolved to a block name and a variable name first.
            // If that fails, nothing is written to the case.
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            // The helper's message is returned as is, and an empty string means the value was set.
            sErrMsg = SimulatorUtils.HYSYSEOUtils.SetEBSStringParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName, param_value, sTagName);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion 

      #region SetEBSIntParamForHYSYSEO
      /// <summary>
      /// SetEBSIntParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="param_name"></param>
      /// <param name="ivalue"></param>
      /// <param name="sTagName"></param>
      /// <returns></returns>
      public static string SetEBSIntParamForHYSYSEO(IEngModel xModel, string param_name, Int16 ivalue, string sTagName)
      {
         string sErrMsg = "";
         try
         {
            string sBlockName = "";
            string sVarName = "";
            // The same two steps as the string setter apply here, resolving the name and then
            // writing, but with an Int16 value.
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            sErrMsg = SimulatorUtils.HYSYSEOUtils.SetEBSIntParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName, ivalue, sTagName);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion 

      #region SetEBSRealParamForHYSYSEO
      /// <summary>
      /// SetEBSRealParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="param_name"></param>
      /// <param name="dValue"></param>
      /// <param name="sUOM"></param>
      /// <param name="sTagName"></param>
      /// <returns></returns>
      public static string SetEBSRealParamForHYSYSEO(IEngModel xModel, string param_name, double dValue, string sUOM, string sTagName)
      {
         string sErrMsg = "";
         try
         {
            string sBlockName = "";
            string sVarName = "";
            // The unit string is passed to the helper unchanged together with the value, and no
            // conversion is done in this method.
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            sErrMsg = SimulatorUtils.HYSYSEOUtils.SetEBSRealParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName, dValue, sUOM, sTagName);
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region GetEBSStringParamForHYSYSEO
      /// <summary>
      /// GetEBSStringParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sTagName"></param>
      /// <param name="param_name"></param>
      /// <param name="sResult"></param>
      /// <param name="max_result_size"></param>
      /// <returns></returns>
      public static string GetEBSStringParamForHYSYSEO(IEngModel xModel, string sTagName, string param_name, out string sResult, Int16 max_result_size)
      {
         string sErrMsg = "";
         // sResult is preset to an empty string so it is defined even when resolution fails. An
         // out parameter must also be assigned before it can be passed by ref to the helper below.
         sResult = "";
         try
         {
            string sBlockName = "";
            string sVarName = "";
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            // max_result_size is forwarded unchanged, so any limit on the returned text is applied
            // by the helper.
            sErrMsg = SimulatorUtils.HYSYSEOUtils.GetEBSStringParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName,
                  ref sResult, max_result_size);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region GetEBSIntParamForHYSYSEO
      /// <summary>
      /// GetEBSIntParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sTagName"></param>
      /// <param name="param_name"></param>
      /// <param name="iResult"></param>
      /// <returns></returns>
      public static string GetEBSIntParamForHYSYSEO(IEngModel xModel, string sTagName, string param_name, out Int16 iResult)
      {
         string sErrMsg = "";
         // iResult starts at 0 and keeps that value if resolution or reading fails.
         iResult = 0;
         try
         {
            string sBlockName = "";
            string sVarName = "";
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            sErrMsg = SimulatorUtils.HYSYSEOUtils.GetEBSIntParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName,
                  ref iResult);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region GetEBSRealParamForHYSYSEO
      /// <summary>
      /// GetEBSRealParamForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sTagName"></param>
      /// <param name="param_name"></param>
      /// <param name="dResult"></param>
      /// <param name="sUOM"></param>
      /// <param name="iUOMLength"></param>
      /// <returns></returns>
      public static string GetEBSRealParamForHYSYSEO(IEngModel xModel, string sTagName, string param_name, out double dResult, out string sUOM, Int16 iUOMLength)
      {
         string sErrMsg = "";
         // Both out values are preset, to 0.0 and an empty unit, so they are defined when the
         // lookup fails. iUOMLength is forwarded to the helper with the unit buffer.
         dResult = 0.0d;
         sUOM = "";
         try
         {
            string sBlockName = "";
            string sVarName = "";
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            sErrMsg = SimulatorUtils.HYSYSEOUtils.GetEBSRealParamForHYSYSEO(xModel.CxsCase, sBlockName, sVarName, ref dResult,
                    ref sUOM, iUOMLength);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion

      #region InqEBSParamTypeForHYSYSEO
      /// <summary>
      /// InqEBSParamTypeForHYSYSEO
      /// </summary>
      /// <param name="xModel"></param>
      /// <param name="sTagName"></param>
      /// <param name="param_name"></param>
      /// <param name="iResult"></param>
      /// <returns></returns>
      public static string InqEBSParamTypeForHYSYSEO(IEngModel xModel, string sTagName, string param_name, out Int16 iResult)
      {
         string sErrMsg = "";
         // iResult stays 0 when the parameter cannot be resolved. Otherwise it holds the type code
         // that the helper reports.
         iResult = 0;
         try
         {
            string sBlockName = "";
            string sVarName = "";
            sErrMsg = GetParameterNameInfoForHYSYS(xModel, param_name, sTagName, out sBlockName, out sVarName);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
            // The helper's message decides success, and a non-empty one skips straight to the
            // Routine line.
            sErrMsg = SimulatorUtils.HYSYSEOUtils.InqEBSParamTypeForHYSYSEO(xModel.CxsCase, sBlockName, sVarName,
                    ref iResult);
            if (sErrMsg != "")
            {
               goto Cleanup;
            }
         }
         catch (Exception ex1)
         {
            sErrMsg = ex1.Message + "\r\n" + ex1.StackTrace;
         }
      Cleanup:
         if (sErrMsg.Length > 0)
         {
            sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
         }
         return sErrMsg;
      }
      #endregion
   }
   #endregion
}
