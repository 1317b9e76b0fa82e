using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;

using Microsoft.VisualBasic;
using AOLServiceDLL;
using AOLUtils;
using ASCClassLib380;

using AspenTech.AspenCxs;

using AspenModelerDocument = WelviNor.IAspenModelerDocument;

using SimulatorUtils;

namespace AOLEngineDLL
{
  public partial class EngineDLLAppContent : AOLUtils.ClientAppContent
  {
    /// <summary>
    /// Copies this model's variable values into the client's tag values for the current run type.
    /// It appends run-log lines and rethrows any failure with the variable and tag names added.
    /// </summary>
    public static void AcmVarToTag(ref List<string> lstLineForFileOutput, AOLUtils.IEngModel xModel, string sClientID, ref bool bFirstTime, string sCurrentRun, HashSet<int> hsTIDLinkedToOutputVar)
    {
      string sMessage = "";
      int iModelID;
      string modelName;
      int iTag; int iVarDataType;
      int iVarUnits; int iTagUnits;
      int iVarUnitsType; int iTagUnitType;
      AOLVar variable;

      TagInEng tag;
      ValueObject oClientTagValue;

      double dAcmVarValue = 1E+35;
      dynamic oTempAMVar;
      dynamic oTempAMObj;
      string sTagValue = ""; string srcUnits = "";
      string destUnits = "";

      string sOnScreenMessage = "";
      string sTagName = "";
      string varName = "";

      try
      {
        iModelID = xModel.ModelID;
        modelName = xModel.ModelName;
        bool needToAttachCxsToCase = xModel.NeedToAttachCxsToCase;
        foreach (string varID in AppContentBase.m_lstVID)
        {
          variable = AppContentBase.m_dicVIDVar[varID];
          varName = variable.Name.Replace(AOLConstants.DoubleQuoteReplacement, "\"");
          if (variable.ModelID == iModelID)
          {
            // next line is done for all vars that need updates into clienttagvalues
            // first get the Target for this var
            if (sCurrentRun == "Simulation")
              iTag = variable.TargetTag;
            else if (sCurrentRun == "Estimation")
              iTag = variable.TargetTag;
            else if (sCurrentRun == "Optimization")
              iTag = variable.RTOResultsValue;
            else
              iTag = 0;

            // Zero means no target tag, which includes any run type other than the three listed.
            // Such variables are skipped.
            if (iTag != 0)
            {
              // if we put a target onto a var or varcollectionvar, remember it
              if (!hsTIDLinkedToOutputVar.Contains(iTag))
                hsTIDLinkedToOutputVar.Add(iTag);

              // get the Tag for this var
              tag = AppContentBase.m_dicTIDTagInEng[iTag.ToString()];
              sTagName = tag.Name;
              oClientTagValue = tag.ValueObjects[sClientID];
              // get the value of the var from the model
              oTempAMObj = ((AspenModelerDocument)xModel.AMObj.Simulation).Flowsheet;
              oTempAMVar = oTempAMObj.Resolve(variable.NameInAMFormat);
              if (tag.ValueDataType == (int)ASCConstants.VariableDataType.CHAR)
              {
                sTagValue = oTempAMVar.Value();
                if (AOLDebug.IsAOLDebug())
                  MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.TargetTagVariableNameValue, iTag.ToString(), variable.NameInAMFormat, sTagValue));
              }
              else
              {
                // make sure the value is converted to the display units, if not dimensionless
                if (variable.VariableUnits == 554) // dimensionless
                  destUnits = "";
                else
                  destUnits = variable.UnitsInModel;
                // The value comes back in the variable's model units. The tag-side conversion
                // below assumes this.
                dAcmVarValue = oTempAMVar.Value(destUnits);
                if (AOLDebug.IsAOLDebug())
                  MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.TargetTagVariableNameValue, iTag.ToString(), variable.NameInAMFormat, dAcmVarValue.ToString()));
              }
              // Character tags get the raw string, and no unit handling is done on them.
              if (tag.ValueDataType == (int)ASCConstants.VariableDataType.CHAR)
              {
                if (bFirstTime)
                {
                  WriteRunLog(ref lstLineForFileOutput, sClientID, varName, tag.Name, 0, "", "", (short)AOLConstants.RUNLOGTYPEENUM.FULLTIMETAGSEND, "", sTagValue);
                  bFirstTime = false;
                }
                else
                {
                  WriteRunLog(ref lstLineForFileOutput, sClientID, varName, tag.Name, 0, "", "", (short)AOLConstants.RUNLOGTYPEENUM.JUSTVALUESNOTTIMETAGSEND, "", sTagValue);
                }
                if (AOLDebug.IsAOLDebug())
                  MessageToClientPanels(AOLLocalization.Properties.Resources.RunLogDataWritten);
                oClientTagValue.CharVal = sTagValue;
              }
              else
              {
                iTagUnitType = tag.UnitType;
                iVarUnitsType = variable.VarUnitsType;
                iTagUnits = tag.SourceUnits;
                iVarUnits = variable.VariableUnits;
                sMessage = GetUnitNames(iVarUnitsType, iVarUnits, out srcUnits, out destUnits);
                // A unit-name lookup failure leaves the loop with sMessage set, so the method ends
                // in a throw.
                if (sMessage != "") { break; }
                #region write runlog to engine and log to turtle debug panel
                // write run log to engine and save
                if (bFirstTime)
                {
                  WriteRunLog(ref lstLineForFileOutput, sClientID, varName, tag.Name, dAcmVarValue, srcUnits, destUnits, (short)AOLConstants.RUNLOGTYPEENUM.FULLTIMETAGSEND);
                  bFirstTime = false;
                }
                else
                {
                  WriteRunLog(ref lstLineForFileOutput, sClientID, varName, tag.Name, dAcmVarValue, srcUnits, destUnits);
                }
                if (AOLDebug.IsAOLDebug())
                  MessageToClientPanels(AOLLocalization.Properties.Resources.RunLogDataWritten);
                #region check to see if convert will work
                // check the convert
                if (iTagUnitType != iVarUnitsType)
                {
                  WriteEngineLog(String.Format(AOLLocalization.Properties.Resources.EventOccurredInRunProgressProcedureCybercode77821ClientRunModelAndFailedToRetrieveResultDBBB, sClientID, modelName));
                  sMessage = AOLLocalization.Properties.Resources.UnitsConversionFailed;
                  break;
                }
                #endregion check to see if convert will work
                if (AOLDebug.IsAOLDebug())
                {
                  string s;
                  if (tag.ValueDataType == (int)ASCConstants.VariableDataType.REAL)
                    s = oClientTagValue.DisplayValue.ToString();
                  else
                    s = oClientTagValue.CharVal;
                  MessageToClientPanels(string.Format(AOLLocalization.Properties.Resources.TagDisplayValue, s));
                }
                #endregion write runlog to engine and log to turtle debug panel
                // Category variables carry coded values, so they are stored unconverted.
                if (iVarUnitsType == (int)ASCConstants.Units.UnitType.CATEGORY)
                {
                  // the correct internal value for this variable is the value in the model
                  oClientTagValue.Value = dAcmVarValue;
                }
                else
                {
                  // source in the tag and var are sometimes different, but the var and target are always the same
                  if (iTagUnits != iVarUnits)
                  {
                    oClientTagValue.Value = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType[iTagUnitType.ToString()].UnitsConversion(dAcmVarValue, iVarUnits, iTagUnits);
                  }
                  else
                  {
                    oClientTagValue.Value = dAcmVarValue;
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception is turned into a message so it can be rethrown with context below.
        sMessage = ex.Message + "\r\n" + ex.StackTrace;
      }
      if (sMessage.Length > 0)
      {
        // The names are those of the last variable and tag reached before the failure.
        if (!string.IsNullOrEmpty(varName) || !string.IsNullOrEmpty(sTagName))
          sMessage = sMessage + String.Format(AOLLocalization.Properties.Resources.VariableNameTagName, varName, sTagName);
        sMessage = sMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
        throw new Exception(sMessage);
      }
    }
    /// <summary>
    /// Closes or keeps a modeler instance for this model. It then quits and releases the instance,
    /// deletes its processes and resets its memory counters.
    /// </summary>
    private static void CloseAMApp(AOLUtils.IEngModel xModel, string sClientID)
    {
      string sMessage = "";
      bool bCloseIt = false;

      try
      {
        ModelTypeEnum modelType = (ModelTypeEnum)xModel.ModelType;
        
        // extra safety, maybe the AMObj was never instantiated if the user didn't have a license if non-load model once
        if (xModel.AMObj == null)
        {
          // With no automation object there is nothing to close or release, so only the leftover
          // processes are removed. The memory counters are left as they are on this path.
          DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, xModel.ModelName),
                               xModel.ModelName,
                               modelType,
                               AOLUtils.APlusRunType.PREDICTION,
                               xModel.RunModelInRTOMode);
                               
          return;
        }
        #region handle loadonce models
        if (xModel.LoadOnce)
        {
          // Load-once models stay open between runs only for client "0", and only until the memory
          // check asks for a close. Any other client ID falls through and closes the instance.
          if (sClientID == "0")
          {
            sMessage = xModel.CheckMemoryUsage(out bCloseIt);
            if (sMessage != "")
            { 
              if ((int)AOLUtils.AppContentBase.m_MessageLevel >= (int)AOLConstants.MessageLevel.ERRORLEVEL)
                  AOLUtils.MessageUtils.LogMessageToEngineLog(AOLUtils.AppContentBase.m_fnEngine, sMessage, true);
              // A memory-check message is logged, then cleared so it does not reach the throw
              // below and abort the close.
              sMessage = ""; // not something to halt, but should be logged always for service
            }

            if (!bCloseIt)
              return;
          }
        }
        #endregion handle loadonce models
        try // some of this may fail, so let it fail and still kill the processes at the end
        {
          // Passing false closes the document without saving. A failure here is swallowed because
          // the processes are deleted further down anyway.
          xModel.AMObj.CloseDocument(false);
        }
        catch { } // if it fails that's ok we'll get rid of the EXEs or DLLs manually after this
      }
      catch (Exception ex)
      {
        sMessage = ex.Message + "\r\n" + ex.StackTrace;
      }
      if (sMessage.Length > 0)
      {
        sMessage = sMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
        throw new Exception(sMessage);
      }
      // The attached case is dropped before the modeler object is released.
      if (xModel.NeedToAttachCxsToCase)
        xModel.CxsCase = null;
      // some of the following may fail,  let it fail and still kill the EXEs/DLLs
      // AMObj in the case of 'raw' cxs/rto files would be null so just exit if null
      if (xModel.AMObj != null)
      {
        #region test of using less memory
        try
        {
          xModel.AMObj.ClearApplicationData();
        }
        catch { }
        #endregion test of using less memory
        try
        {
          xModel.AMObj.Quit();
        }
        catch { }
        // ReleaseComObject returns the remaining reference count, so looping to zero drops every
        // wrapper reference to the modeler instance. Otherwise a stray count can keep the COM
        // server process alive after Quit.
        while (Marshal.IsComObject(xModel.AMObj) && Marshal.ReleaseComObject(xModel.AMObj) != 0)
        {
        }
        xModel.AMObj = null;
      }
      DeleteModelProcesses(System.IO.Path.Combine(xModel.OnDirModelFolder, xModel.ModelName),
                           xModel.ModelName,
                           (ModelTypeEnum)xModel.ModelType,
                           AOLUtils.APlusRunType.PREDICTION,
                           xModel.RunModelInRTOMode);
      #region set memory values to 0
      // Counters go back to zero so the next start of this model measures memory from a fresh
      // baseline.
      xModel.InitialPrivateMem = 0;
      xModel.CurrentPrivateMem = 0;
      xModel.InitialWorkingSet = 0;
      xModel.CurrentWorkingSet = 0;
      #endregion set memory values to 0
    }
    /// <summary>
    /// Removes automatic result snapshots and results from the model. Errors are collected but
    /// never thrown.
    /// </summary>
    public static void DeleteSnapShots(AOLUtils.IEngModel xModel)
    {
      string sMessage = "";
      dynamic oTempAMObj = null;  // results
      dynamic oTempAMVar = null;  // snapshot entry

      try
      {
        oTempAMObj = ((AspenModelerDocument)xModel.AMObj.Simulation).Results;
        // Refresh first so the count and indexes match the current result set.
        oTempAMObj.Refresh();
        int iSnapShotIndex = 0;
        while (iSnapShotIndex < oTempAMObj.SnapshotCount)
        {
          oTempAMVar = oTempAMObj.GetSnapshot(iSnapShotIndex);
          // Only delete the auto snapshots
          if (((string)oTempAMVar.Description).IndexOf("Keep", System.StringComparison.InvariantCultureIgnoreCase) < 0)
            oTempAMObj.Delete(oTempAMVar);
          iSnapShotIndex++;
        }
        int iResultIndex = 0;
        while (iResultIndex < oTempAMObj.SnapshotCount)
        {
          oTempAMVar = oTempAMObj.GetResult(iResultIndex);
          oTempAMObj.Delete(oTempAMVar);
          iResultIndex++;
        }
        oTempAMObj = null;
      }
      catch (Exception ex)
      {
        sMessage = ex.Message + "\r\n" + ex.StackTrace;
      }
      // The message is built but not raised, so a failure here never stops the caller.
      if (sMessage.Length > 0)
      {
        sMessage = sMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
        // We don't throw for this, the aspen routine is going to be called anyway, if it were to error all you'd see is the SRM and nothing else, that's silly when the Aspen delete gets rid of all the snapshots anyway
      }
    }
  }
}
