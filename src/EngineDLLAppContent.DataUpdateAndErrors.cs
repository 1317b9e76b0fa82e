/*
 * Moves data between the engine and its host, and runs the per-cycle update and failure handling.
 * GetAValue is the entry point that dispatches get and set requests by task number: setup
 * parameters, tag configuration, tag values, file names and log entries. It reads from and writes
 * to the shared static tag dictionary m_dicTIDTagInEng and other AppContentBase fields.
 * GetRTInfoFromSSD refreshes those tags from the data master, UpdateData runs the
 * read-evaluate-notify cycle, and OutputData sends output tags back through a write list. Do_Err
 * records m_CycleMsg and m_GoToFlag, which OnFatalError later uses to choose a status signal
 * before it unloads the engine.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;

using AOLUtils;
using AspenTech.AO.DUtils;
using AspenTech.AspenCxs;
using System.Threading;

using AOLLocalization.Properties;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        // Routine to handle the underlying APO interface
        private static Object GetSetupParam(int iAttribID, bool iIsGet, float outRVal, String outSVal, out short iAOLDataType)
        {
            String sMess = "";
            Object retVal = null;
            // Text is the default type. Only the integer-valued cases override it, so an
            // unrecognised attribute ID returns null tagged as a string.
            iAOLDataType = (short)EnumAOLDataType.VarDataTypeString;
            
            try
            {

                switch (iAttribID )
                {
                    // Each case only reads a static AppContentBase field. The caller receives the
                    // field's current value as an object, together with the type code that tells
                    // it how to interpret that value.
                    case  (int) EnumVariableNumber.SVNRunlogLevel :

                        iAOLDataType = (short)EnumAOLDataType.VarDataTypeInteger;
                        retVal = AppContentBase.m_DebugPrintLevel ;
                        break;
                    case (int)EnumVariableNumber.SVNCimioSmartDesc:
                        retVal = AppContentBase.m_CimioSmartDesc;
                        break;
                    case  (int )EnumVariableNumber.SVNCimioSmartUnits:
                         retVal = AppContentBase.m_CimioSmartUnits; 
                       break;
                    case (int )EnumVariableNumber.SVNDisableCimio:

                        iAOLDataType = (short)EnumAOLDataType.VarDataTypeInteger;
                        retVal = AppContentBase .m_DisableCimio ; 
                        break;
                    case (int )EnumVariableNumber.SVNTreatSuspectedAsGood  :
                         
                            iAOLDataType = (short)EnumAOLDataType.VarDataTypeInteger;
                            retVal = AppContentBase .m_TreatSuspectedAsGood ; 
                        break;
                    case (int )EnumVariableNumber.SVNCimioAGDesc:
                        retVal = AppContentBase.m_CimioAGDesc;  
                        break;                         
                    case (int)EnumVariableNumber.SVNCimioAGUnits:
                        retVal = AppContentBase.m_CimioAGUnits; 
                        break;
                    case (int) EnumVariableNumber.SVNConnectListSize:
                        iAOLDataType = (short)EnumAOLDataType.VarDataTypeInteger;
                        retVal = AppContentBase.m_ConnectListSize;

                        break;
                     
                 default: 
                           break;
               }
            }
          catch ( Exception thrownEx)
          {
              // The error text is the exception message and stack trace on separate lines, and the
              // routine name is appended below. The same pattern appears in every routine here.
              sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
            
          }

          if (sMess.Length > 0)
          {
              // ReflectedType.Name gives the declaring class name, and MethodBase.ToString adds
              // the method signature, so the suffix identifies both class and overload.
              sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

          }

            
            // Callers get null both for an unrecognised attribute ID and for a failure inside the
            // switch.
            return retVal;
        
        }

        /// <summary>
        /// Returns one configuration attribute of a single tag. The integer TID is converted to its
        /// string form to use as the dictionary key, so TID 42 looks up key "42". An unknown TID
        /// throws KeyNotFoundException, which is caught here, and the result is then null.
        /// </summary>
        public static Object GetTagCfgInfo(int AttribID, int TID, bool IsGet, float outRVal, String outSVal,out short iApoDType)
     {
            String sMess = "";
            Object retVal = null;

            iApoDType = (short)EnumAOLDataType.VarDataTypeString; 

            retVal = null;
            
            try
            {

                switch (AttribID)
                {
                    case (int)EnumVariableNumber.STindevicereadignore:

                        // The read-ignore flag and the value data type are returned as integers.
                        // Every other attribute here keeps the default string type.
                        iApoDType = (short)EnumAOLDataType.VarDataTypeInteger;

                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].DCSReadIgnore ; 
                        break;
                    case (int)EnumVariableNumber.STvaluedatatype:
                        iApoDType = (short)EnumAOLDataType.VarDataTypeInteger;

                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].ValueDataType  ;
                        break;
                    case (int)EnumVariableNumber.STicimiodevice:
                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].CIMIODevice ;
                        break;              
                    case (int)EnumVariableNumber.STicimioformat:
                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].CIMIOFormat ;
                        break;
                    case (int)EnumVariableNumber.STicimiosource  :
                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].CIMIOSource ;
                        break;  
                    case (int)EnumVariableNumber.STicimiounit  :
                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].CIMIOUnit ;
                        
                        break;
                    case (int)EnumVariableNumber.STTagname:
                        retVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].Name ;
                        break;
                    
                    default:
                         break;


                }
            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }

            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            }


            return retVal;

        }
        
        

        

        /// <summary>
        /// Dispatches on TaskID to the setup, configuration, value, file-name and logging handlers.
        /// Results go back through the ref parameters oVal and iAOLDType; both are reset first, so
        /// an unhandled task or attribute yields null with the string type.
        /// </summary>
        public static void GetAValue(int TaskID, int AttribID, int TID, int IsGet, float outRVal, String outSVal, ref short iAOLDType, ref Object oVal)
        {
            string sMess = "";

            iAOLDType = (short)EnumAOLDataType.VarDataTypeString;
            oVal = null;


            try
            {

                 bool IsASet; 
                // IsASet is true exactly when IsGet is nonzero. In the STVal branch below, the
                // true case returns the stored value into oVal and the false case stores the
                // incoming outRVal or outSVal.
                if (IsGet == 0)
                        IsASet = false;
                    else
                        IsASet = true;

                switch (TaskID)
                {
                    case (int)EnumTaskNumber.STSetup:
                        // GetSetupParam assigns iAOLDType through its out parameter, which
                        // replaces the default set above.
                        oVal = GetSetupParam(AttribID , IsASet, outRVal, outSVal, out iAOLDType );
                        break;
                    case (int)EnumTaskNumber.STCfg:

                        oVal = GetTagCfgInfo(AttribID ,TID, IsASet , outRVal, outSVal, out iAOLDType);
                        break;
                    case (int)EnumTaskNumber.STVal:

                        if (AttribID  == (int) EnumVariableNumber.STAG_ValInPort)
                        {
                            // The float type is set before the direction test, so it also applies
                            // to the write path, where oVal stays null.
                            iAOLDType = (short)EnumAOLDataType.VarDataTypeFloat;

                            if (IsASet)
                            {

                                // Each tag's live value is held in its ValueObjects entry keyed
                                // "0". The stored value is cast to float for the caller.
                                oVal = (float)AppContentBase.m_dicTIDTagInEng[TID.ToString()].ValueObjects["0"].Value;

                            }
                            else
                            {
                                // Writes go through the data master rather than the dictionary,
                                // and only when CVTB access is not read-only. In read-only mode
                                // the write request is ignored without reporting anything.
                                if (AppContentBase.m_CVTBAccess != (int)EnumCVTBAccess.EnumCVTBAccessReadOnly)
                                    AppContentBase.m_DMaster.SetTagValue(TID.ToString(), outRVal);

                            }

                        }
                        else if (AttribID  == (int) EnumVariableNumber.STAG_InputPortStatus)
                        {

                            
                            if (IsASet)
                            {
                                // The stored integer status and the caller's string form are
                                // converted in opposite directions by QualUtils.QualInt2C and
                                // QualC2Int.
                                oVal = QualUtils.QualInt2C( AppContentBase.m_dicTIDTagInEng[TID.ToString()].ValueObjects["0"].Status );
                            }
                            else
                            {
                                // Unlike the value and text writes, the status write goes straight
                                // into the tag's value object. It skips both the read-only check
                                // and the data master.
                                AppContentBase.m_dicTIDTagInEng[TID.ToString()].ValueObjects["0"].Status = QualUtils.QualC2Int(outSVal);

                            }

                        }
                        else if (AttribID  == (int) EnumVariableNumber.STag_ValuesCVS)
                        {

                            
                            if (IsASet)
                            {

                                // The text-valued counterpart of STAG_ValInPort. It reads CharVal
                                // from the dictionary, and on the other direction it writes
                                // through SetTagCharVal under the same read-only rule.
                                oVal = AppContentBase.m_dicTIDTagInEng[TID.ToString()].CharVal;


                            }
                            else
                            {
                                if (AppContentBase.m_CVTBAccess != (int)EnumCVTBAccess.EnumCVTBAccessReadOnly)
                                    AppContentBase.m_DMaster.SetTagCharVal(TID.ToString(), outSVal);
                            }
                        }
                        break;
                    case (int)EnumTaskNumber.STFNN:
                        oVal = GetAOLFileName(AttribID);
                        break;
                    case (int)EnumTaskNumber.STLogEntry:
                        // The caller's text in outSVal goes to the engine log as is.
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, outSVal);
                        break;
                    case (int)EnumTaskNumber.STLstIOLogEntry:

                        // For this task TID carries an error indicator, not a tag ID:
                        // LogLstIOMessage treats a nonzero value as an error.
                        LogLstIOMessage(TID, outSVal);

                        if (TID != 0)
                        {
                            // A nonzero indicator also puts a notice naming the list-IO log file
                            // m_fnEngLstIOLog into the engine log and onto client panels, so the
                            // error is visible beyond that separate file.
                            sMess = String.Format( Resources.CIMIOErrorEncounteredCheckFileOnServerMachineForMoreDetails,m_fnEngLstIOLog);
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMess, true);
                            MessageToClientPanels(sMess);
                        }
 
                        break;

                    default: 
                        break;
                }
            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }

            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            }            
       }




        private static void LogLstIOMessage(int iIsError, String sMessage)
        {
            String sMess = "";

            try
            {
                // The log file size is checked against m_MaxLogFileSize before each write, so the
                // size limit is applied before the new entry is appended.
                MessageUtils.CheckEngLstIOSize(m_fnEngLstIOLog, AppContentBase.m_MaxLogFileSize);

                if (iIsError == 0)
                {
                     // Informational messages are written exactly as received.
                     MessageUtils.LogMessageToEngLstIO(m_fnEngLstIOLog, sMessage, false);
                }
                else
                {
                    // Error messages get a timestamp, formatted in the current culture as
                    // abbreviated weekday, month-day-year and 24-hour time. The marker "LstIO" and
                    // the localized Error wrapper around the text follow it.
                    MessageUtils.LogMessageToEngLstIO(m_fnEngLstIOLog, DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss") + "  LstIO " + String.Format( Resources.Error , sMessage), false);
                }

            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
            }

            if (sMess != "")
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }



        /// <summary>
        /// Refreshes every engine tag's live value, quality, average, text value and set flag, plus
        /// the SSD deviation, indicator and quality on request, in a single data-master call.
        /// Returns an empty string on success and error text otherwise.
        /// </summary>
        public static String GetRTInfoFromSSD(bool bGetSSDInfo)
        {
            String retVal = "";
            string[] sTIDs;

            float[] fValues = null;
            Int16[] iQualities = null;

            float[] fAvgValues = null;
            Int16[] iAvgQualities = null;


            float[] devs = null;
            float[] OverrideValues = null;
            Int16[] ssdQuals = null;
            string[] otherVals;

            try
            {
                // With no tags there is nothing to fetch. The jump to EH returns the still-empty
                // retVal, which the caller reads as success.
                if (AppContentBase.m_dicTIDTagInEng.Count == 0)
                    goto EH;

                // Every buffer is sized to the tag count. The data master fills them by position,
                // so index i in each array belongs to the same tag.
                sTIDs = new String[AppContentBase.m_dicTIDTagInEng.Count];

                fValues = new float[AppContentBase.m_dicTIDTagInEng.Count];
                iQualities = new Int16[AppContentBase.m_dicTIDTagInEng.Count];


                fAvgValues = new float[AppContentBase.m_dicTIDTagInEng.Count];
                iAvgQualities = new Int16[AppContentBase.m_dicTIDTagInEng.Count];

                otherVals = new string[AppContentBase.m_dicTIDTagInEng.Count];


                // The SSD buffers are allocated only when that information is requested. Otherwise
                // they are passed as null references.
                if (bGetSSDInfo == true)
                {
                    devs = new float[AppContentBase.m_dicTIDTagInEng.Count];
                    OverrideValues = new float[AppContentBase.m_dicTIDTagInEng.Count];
                    ssdQuals = new Int16[AppContentBase.m_dicTIDTagInEng.Count];
                }


                // The order of m_lstTIDOfTagInEng defines the positions. The loop below maps each
                // index back to its tag through the same TID list.
                sTIDs = m_lstTIDOfTagInEng.ToArray();
                String sIsSetString = "";

                // A non-empty return from GetAllRTInfoForEng is an error message and stops the
                // update before any tag is changed. sIsSetString returns one set flag per tag.
                retVal = AppContentBase.m_DMaster.GetAllRTInfoForEng(sTIDs, ref fValues, ref iQualities, ref fAvgValues, ref iAvgQualities, bGetSSDInfo, ref devs, ref OverrideValues, ref ssdQuals, ref otherVals, out sIsSetString);

                if (retVal.Length > 0) 
                    goto EH; 

                // Without set flags the per-tag update cannot proceed, so an empty flag string is
                // reported as an error.
                if (sIsSetString.Length == 0)
                {
                    retVal = Resources.ReturnedTagValueSetFlagIsBlank; 
                    goto EH; 
                }

                // The flags are semicolon-separated and in tag order, so "True;False" marks the
                // first tag set and the second not set.
                String[] sArrIsSet = sIsSetString.Split(AOLConstants.CharArraySemicolon);
                


               
                TagInEng tagInEng; 


                // If the split flag list is shorter than the TID list, or an entry is not a
                // Boolean literal, Boolean.Parse or the index throws. The catch then returns the
                // error, and tags earlier in the loop keep their new values.
                for (int i = 0; i < sTIDs.Length ; i++)
                {


                    tagInEng = AppContentBase .m_dicTIDTagInEng[sTIDs[i]];
                    tagInEng.Value = fValues[i];
                    tagInEng.ValQual = iQualities[i ];
                    tagInEng.AvgVal = fAvgValues[i];
                    tagInEng.AvgQual = iAvgQualities[i ];

                    tagInEng.CharVal = otherVals[i];
                       

                    tagInEng.IsValueSet = Boolean.Parse( sArrIsSet[i]);
                   

                    // When SSD information was not requested, the tag's SSD fields keep whatever
                    // values they already had.
                    if (bGetSSDInfo == true)
                    {


                        tagInEng.SsDev = devs[i];
                        tagInEng.SsdIndicator = OverrideValues[i ];
                        tagInEng.SsQual = ssdQuals[i];
                    }

                
                }


            }
            catch (Exception thrownEx)
            {
                retVal = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }

        // Reached by the early jumps and by normal completion. The routine suffix is added only
        // when there is error text.
        EH: 

            if (retVal.Length > 0)
            {
                retVal = retVal + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return retVal;


        }





        /// <summary>
        /// Writes the model's output tags back through the write list. A tag is written only if it
        /// is flagged OutPutToIMD, its TID is in either output set, its status is 0 and its value
        /// passes the limit check. Returns an empty string or the error text, which is also logged
        /// and shown to clients.
        /// </summary>
        public static String OutputData(IEngModel xModel, HashSet<int> xHsOutputTID, HashSet<int> xHsOutputTID2)
        {
            String sMess = "";
            String sInfo = "";
            int iTotalNumberofErrors = 0;

            try
            {
                // When m_DisableCimio is nonzero, nothing is written. The jump happens before the
                // try/finally below is entered, so the flag-reset pass does not run either.
                if (AppContentBase.m_DisableCimio  != 0)
                {
                    // The notice is shown only above Warning level. The write-suppressed notice
                    // further down uses at-or-above Warning.
                    if (AppContentBase.m_MessageLevel > (int)EnumMessageLevel.Warning)
                    {
                        sInfo = Resources.CIMIOIsDisabledOutputsFromModelExecutionWillNotBeSentBackToHistorian;
                        WriteEngineLog(sInfo);
                        MessageToClientPanels(sInfo);
                    } 
                    goto EH;
                }

                try
                {
                    try
                    {
                        foreach (string s in AppContentBase.m_lstTIDOfTagInEng )
                        {
                            TagInEng tagInEng = AppContentBase.m_dicTIDTagInEng[s];

                            if (tagInEng .OutPutToIMD   == true )
                            {
                                bool bIsOutput = false;

                                // xHsOutputTID must not be null. The second set is optional and is
                                // consulted only when present.
                                if (xHsOutputTID.Contains(tagInEng.TID))
                                    bIsOutput = true;
                                else if (xHsOutputTID2 != null && xHsOutputTID2.Contains(tagInEng.TID))
                                    bIsOutput = true;

                                // A flagged tag outside both output sets has its list write flag
                                // and its data-source write-out flag cleared, so the write list
                                // skips it.
                                if (!bIsOutput)
                                {
                                    // Every apo_lstwfl call is wrapped in the shared monitor.
                                    // Pulse before Exit wakes one thread waiting on the same
                                    // object, if any, after the flag is changed.
                                    Monitor.Enter(Lstio.monitorSyncObject);
                                    try
                                    {
                                        Lstio.apo_lstwfl(tagInEng.TID, 0);
                                    }
                                    finally
                                    {
                                        Monitor.Pulse(Lstio.monitorSyncObject);
                                        Monitor.Exit(Lstio.monitorSyncObject);
                                    }

                                    sMess = SetWriteOutFlag(
                                        m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                        tagInEng.DataSource,
                                        tagInEng.Name,
                                        tagInEng.UseDSForOnline,
                                        false);

                                    // Jumping to EH from inside this try still runs the finally
                                    // block below, so all write flags are reset before the error
                                    // is reported.
                                    if (sMess != "")
                                        goto EH;
                                    continue;
                                }

                                ValueObject t = tagInEng.ValueObjects["0"];

                                // Only status 0 goes on to be written. Any other status takes the
                                // logged failure path at the end of the loop body.
                                if (t.Status == 0)
                                {
                                    // String-typed tags have no numeric limits to check, so a good
                                    // status alone enables their write.
                                    if (tagInEng.ValueDataType == (short)TagDataType.String)
                                    {
                                        Monitor.Enter(Lstio.monitorSyncObject);
                                        try
                                        {
                                            Lstio.apo_lstwfl(tagInEng.TID, 1);
                                        }
                                        finally
                                        {
                                            Monitor.Pulse(Lstio.monitorSyncObject);
                                            Monitor.Exit(Lstio.monitorSyncObject);
                                        }

                                        sMess = SetWriteOutFlag(
                                            m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                            tagInEng.DataSource,
                                            tagInEng.Name,
                                            tagInEng.UseDSForOnline,
                                            true);

                                        if (sMess != "")
                                            goto EH;
                                        continue;
                                    }

                                    // The limit check is inclusive. With LLimit 0 and ULimit 100,
                                    // a value of 100 is written and 100.5 is rejected and logged.
                                    if (t.Value >= tagInEng.LLimit && t.Value <= tagInEng.ULimit)
                                    {
                                        Monitor.Enter(Lstio.monitorSyncObject);
                                        try
                                        {
                                            Lstio.apo_lstwfl(tagInEng.TID, 1);
                                        }
                                        finally
                                        {
                                            Monitor.Pulse(Lstio.monitorSyncObject);
                                            Monitor.Exit(Lstio.monitorSyncObject);
                                        }

                                        sMess = SetWriteOutFlag(
                                            m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                            tagInEng.DataSource,
                                            tagInEng.Name,
                                            tagInEng.UseDSForOnline,
                                            true);

                                        if (sMess != "")
                                            goto EH;
                                        continue;
                                    }

                                    Monitor.Enter(Lstio.monitorSyncObject);
                                    try
                                    {
                                        Lstio.apo_lstwfl(tagInEng.TID, 0);
                                    }
                                    finally
                                    {
                                        Monitor.Pulse(Lstio.monitorSyncObject);
                                        Monitor.Exit(Lstio.monitorSyncObject);
                                    }

                                    // An out-of-range value is logged by tag name and value, and
                                    // both write flags are cleared. The loop then continues with
                                    // the next tag.
                                    sMess = String.Format( Resources.Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItFailedInValidityChecking, tagInEng.Name, t.Value.ToString()  );
                                    WriteEngineLog(sMess);
                                    sMess = SetWriteOutFlag(
                                        m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                        tagInEng.DataSource,
                                        tagInEng.Name,
                                        tagInEng.UseDSForOnline,
                                        false);

                                    if (sMess != "")
                                        goto EH; 
                                    continue;
                                }

                                String sValue;
                                // For the log text, float tags show their number and other tags
                                // show their text value in quotes, for example "abc".
                                if (tagInEng.ValueDataType == TagValueTypeEnum.FloatData)
                                    sValue = t.Value.ToString();
                                else
                                    sValue = "\"" + t.GetCharVal() + "\"";

                                sMess = String.Format( Resources.Client0FailedToPutValueOfTagToIMSBecauseItsValueWasAndItIsNotInGoodStatus, tagInEng.Name, sValue );
                                WriteEngineLog(sMess);

                                Monitor.Enter(Lstio.monitorSyncObject);
                                try
                                {
                                    Lstio.apo_lstwfl(tagInEng.TID, 0);
                                }
                                finally
                                {
                                    Monitor.Pulse(Lstio.monitorSyncObject);
                                    Monitor.Exit(Lstio.monitorSyncObject);
                                }

                                sMess = SetWriteOutFlag(
                                    m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                    tagInEng.DataSource,
                                    tagInEng.Name,
                                    tagInEng.UseDSForOnline,
                                    false);

                                if (sMess != "")
                                    goto EH; 
                            }

                        }

                        // With write-back suppressed, no list is sent. The flags set above are
                        // still cleared by the finally block.
                        if (WritebackSuppressed(xModel ))
                        {
                            if (AppContentBase.m_MessageLevel >= (int)EnumMessageLevel.Warning)
                            {
                                sInfo = Resources.WriteSuppressIsEnabledOutputValuesNotSentBackToHistorian;
                                MessageUtils.LogMessageToSSDLog(AppContentBase.m_fnEngine, sInfo, true);
                                MessageToClientPanels(sInfo);
                            } 

                        }
                        else
                        {
                            // Sends every flagged entry of the write list in one call. An error
                            // message or a nonzero error count leaves through EH.
                            sMess = PutCIMIOList(
                                       (int)EnumDataSourceCategory.DSCMWrite, 
                                             m_EXIOWRSM_PDBackupStatus, 
                                            m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                             Resources.ImpPutErrorPuttingDataForWriteListReturnedCode,
                                             Resources.ThereWasErrorResolvingOutputList, m_EXIOWRSM_RL_Failed, out iTotalNumberofErrors);

                            if (sMess!= "" || iTotalNumberofErrors != 0)
                                goto EH; 
                            
                        }

                    }
                    catch (Exception thrownEx)
                    {
                        // An exception in the write pass is logged here. The finally block still
                        // runs, and EH reports the same text again to the log and to clients.
                        sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
                        WriteEngineLog(sMess);
                    }
                }
                finally

                {
                    // Runs on success, on failure and on every jump to EH from inside the try. It
                    // clears both write flags on each OutPutToIMD tag, so flags set to 1 above
                    // last only for this call's PutCIMIOList.
                    String sCleanupMess = "";

                    try
                    {

                        foreach (string s in AppContentBase.m_lstTIDOfTagInEng )
                        {
                            TagInEng tagInEng = AppContentBase.m_dicTIDTagInEng[s];

                            if (tagInEng.OutPutToIMD  == true )
                            {
                                Monitor.Enter(Lstio.monitorSyncObject);
                                try
                                {
                                    Lstio.apo_lstwfl(tagInEng.TID, 0);
                                }
                                finally
                                {
                                    Monitor.Pulse(Lstio.monitorSyncObject);
                                    Monitor.Exit(Lstio.monitorSyncObject);
                                }

                                sCleanupMess = SetWriteOutFlag(
                                    m_EXIOWRSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWRSM,
                                    tagInEng.DataSource,
                                    tagInEng.Name,
                                    tagInEng.UseDSForOnline,
                                    false);

                                // A cleanup error is logged and shown but does not replace sMess,
                                // so the method's return value reflects only the write pass.
                                if (sCleanupMess != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sCleanupMess, true);
                                    MessageToClientPanels(sCleanupMess);
                                }

                            }
                        }

                    }
                    catch (Exception thrownEx)
                    {
                        sCleanupMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
                        WriteEngineLog(sCleanupMess);
                    }



                }
            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
            }




        EH: 

                if (sMess.Length > 0)
                {
                    sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    WriteEngineLog(sMess);
                    MessageToClientPanels(sMess);
                }

                return sMess;


        }




        /// <summary>
        /// Runs one update cycle under m_UpdateDataLockObj so concurrent calls cannot overlap.
        /// Steps: fetch the read list, evaluate global formulas, drop lost clients, evaluate each
        /// interactive client's formulas, then signal every client that data is ready.
        /// </summary>
        public static void UpdateData()
        {


                lock (m_UpdateDataLockObj)
                {

            string sMess = "";

            int iTotalNumberofReadErrors = 0;
            // iErrorItem records the last step reached and is appended as "EI=" to any error. A
            // failure while evaluating a client's formulas, for example, reports EI=63.
            short iErrorItem = 0;



            try
            {
                iErrorItem = 1;

                iErrorItem = 2;

                //Do the read list and check if there's any error
                iErrorItem = 3;
                // A non-empty message from the read list ends the cycle before any formula is
                // evaluated or any client is notified.
                sMess = GetCIMIOList(
                    (int)EnumDataSourceCategory.DSCMRead, 
                    m_EXIORDSM_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIORDSM,
                         Resources .ErrorGettingDataForReadListReturnedCode ,
                         Resources.NonfatalErrorGettingDataForReadListReturnedCode , 
                         Resources.ThereWasErrorResolvingReadList, m_EXIORDSM_RL_Failed, out iTotalNumberofReadErrors);


                if (sMess != "")
                    goto EH;

                iErrorItem = 4;

               
                FormulaUtils.CheckAOLExcel(); 


                    // The "0" ID evaluates the formulas that are not tied to a particular client,
                    // once per cycle, before any per-client work.
                    AppContentBase.EvaluateAllFormula("0", AppContentBase.m_fnEngine);



                iErrorItem = 5;

               
                // Called before iterating m_dicClient, so the loop below runs only over the
                // clients that remain.
                RemoveLostClients();

                iErrorItem = 6;


                bool xDataSentAlready;

                foreach (IAOLClientForEngine x in m_dicClient.Values)
                {
                    //All the formulas that communicate with client should be evaluated here. No formula
                    //signlas to client should be evaluated anywhere else.

                    iErrorItem = 61;
                    // Per-client formulas are evaluated only for interactive clients, and only
                    // when user forms exist. Each is evaluated under the client's own ClientID.
                    if (x.Interactive)
                    {
                        iErrorItem = 62;
                        if (m_NumberOfUserForms > 0)
                        {
                            FormulaUtils.CheckAOLExcel();
                            iErrorItem = 63;
                            AppContentBase.EvaluateAllFormula(x.ClientID, AppContentBase.m_fnEngine);
                            iErrorItem = 64;
                        }


                        xDataSentAlready = false;
                    }

                    iErrorItem = 65;

                    // Every client is notified, whether or not it is interactive or had formulas
                    // evaluated.
                    x.DataReady(out xDataSentAlready); 


                    iErrorItem = 66;
                }

                iErrorItem = 7;

                // Checks the list-IO log size once per cycle, even if no list-IO message was
                // written.
                MessageUtils.CheckEngLstIOSize(m_fnEngLstIOLog, AppContentBase.m_MaxLogFileSize);
                
                iErrorItem = 8;
            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;
            }

        EH: 

            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // The step marker follows the routine name, so the log shows both where and how
                // far the cycle got.
                sMess = sMess + "  EI=" + iErrorItem;
                WriteEngineLog(sMess);
                MessageToClientPanels(sMess);
            }

                }

        }




        /// <summary>
        /// Wrapper routine for setting the APLUSOut value m_GoToFlag, m_CycleMsg
        /// </summary>
        /// <param name="iFatal">scope:local type:in </param>
        /// <param name="errIn">scope:local type:in </param>
        /// <param name="statIn">scope:local type:in </param>
        /// <param name="str1">scope:local type:in </param>
        /// <param name="str2">scope:local type:in </param>
        /// <param name="statOut">scope:local type:out </param>
        public static void Do_Err(int iFatal, int errIn, int statIn, string str1, string str2, out int statOut)
        {

            string sMess = "";

            // 9999 remains only if an exception occurs before statOut is reassigned. In that case
            // the method throws anyway.
            statOut = 9999;


            try
            {

                // The cycle message is str1, or str1 and str2 on two lines when str2 is non-empty.
                // OnFatalError later logs it for unrecognised statuses.
                m_CycleMsg = str1;


                if (str2 != "")
                {
                    m_CycleMsg = str1 + "\r\n" + str2;
                }


                // Statuses 1020 and -1021 are passed through unchanged and set the go-to flag to 1
                // and -1 respectively. The fatal flag and errIn are then ignored.
                statOut = statIn;
                // Define the action for APLUS based on STATUS
                if (statIn == 1020)
                {
                    m_GoToFlag = 1;
                }

                if (statIn == -1021)
                {
                    m_GoToFlag = -1;
                }

                if (statIn == 1020 || statIn == -1021)
                    return;


                // For any other status, errIn becomes the result and the go-to flag follows
                // iFatal. For example, iFatal 0, errIn 5 and statIn 0 give statOut 5 and
                // m_GoToFlag 1.
                statOut = errIn;
                // Define the action for APLUS based on FATAL
                if (iFatal != 0)
                {
                    m_GoToFlag = -1;

                }
                else
                {
                    m_GoToFlag = 1;
                }

            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }


            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                // Unlike most routines here, a failure is thrown to the caller rather than
                // returned or only logged.
                throw new Exception(sMess);
            }


        }



        //Called by C#
        public static string GetHistRootAndAddFilesToHist(out string sHistRoot, out string sAddHist)
        {

            string sMess = "";


            // Both outputs start empty. If m_RTOSolution is null, reading HistRoot throws, so the
            // caller gets error text with both outputs still empty.
            sHistRoot = "";
            sAddHist = "";


            try
            {
                sHistRoot = m_RTOSolution.HistRoot;
                sAddHist = m_AddFilesToHist;


            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }


            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            }


            return sMess;


        }






        public static void CheckAPEOEngineLog()
        {

            string sMess = "";

            short iErrorItem = 1;



            try
            {

                // A counter turns m_bUpdateAPEOEngLog on periodically. With m_SysLogResetCount 3
                // and a start at 0, the flag goes true on the fifth call and then on every fourth
                // call after that.
                if (m_SysLogCount > m_SysLogResetCount)
                {

                    m_bUpdateAPEOEngLog = true;
                    m_SysLogCount = 0;
                }

                iErrorItem = 2;
                // The flag is cleared right after this call, so it is true for exactly one size
                // check.
                MessageUtils.CheckEngineLogSize(AppContentBase.m_fnEngine, AppContentBase.m_MaxLogFileSize, 
                    AppContentBase.m_bOneRTOModelOnly,  m_bUpdateAPEOEngLog);
                m_bUpdateAPEOEngLog = false;
                m_SysLogCount = m_SysLogCount + 1 ;

                iErrorItem = 3;
            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }


            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // The failing step number and the message are written to the engine log. Nothing
                // is returned or thrown.
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Format(Resources.ErrorEncounteredLocationDescription, iErrorItem.ToString(), sMess));


            }


        }



        public static string KillAPSparseExe(IEngModel xModel)
        {
            
            string sMess = "";

            try
            {

                // The process ID to end is read from ApSparseExePID.txt in the model's
                // on-directory folder. Any failure comes back as the returned text and is not
                // logged here.
                AOLUtils.APlusModelUtils.KillExeViaPIDFile(xModel.OnDirModelFolder, "ApSparseExePID.txt", AOLUtils.FileNames.APSPARSEEXE);


            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }



            if (sMess != "")
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                
                

            }


            return sMess;
        }


        /// <summary>
        /// Starts a command with sOnDir as the working directory and does not wait for it. Returns
        /// an empty string on success or when sOnDir is empty or missing; otherwise it returns and
        /// logs error text.
        /// </summary>
        public static string ExecuteBat(string sCommand, string sArgument, string sOnDir, string sOutFile)
        {

            String retVal = "";
            bool bChangedPath = false;
            String sCurDrive = "";
            String sCurDir = "";


            try
            {

                if (sOnDir == "")
                    goto EH;
                
                if (!System.IO.Directory.Exists(sOnDir))
                    goto EH;


                sCurDir  = Microsoft.VisualBasic.FileSystem.CurDir();
                sCurDrive = Path.GetPathRoot(sCurDir);

                // The flag is set before the directory changes, so the restore step at EH runs
                // even if the drive or directory change throws.
                bChangedPath = true;

                Microsoft.VisualBasic.FileSystem.ChDrive(System.IO.Path.GetPathRoot(sOnDir));
                Microsoft.VisualBasic.FileSystem.ChDir(sOnDir);

                String userInfo = String.Format( Resources.StartingCommand, sCommand);
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, userInfo , true);


                String strArgs = "";

                // The command is split at its first space: "run.exe -x" gives executable "run.exe"
                // and leading arguments " -x ", which come before sArgument.
                String sExe= sCommand.Trim(); 

                int i = sExe.IndexOf(" " );
                if (i >= 0 )
                {
                    strArgs = sExe.Substring(i) + " ";     // Added a " " after the ending quotation mark on 08/30/2006 results spawning DMC.EXE
                    sExe = sExe.Substring(0, i);
                }

                // The current directory has already been switched to sOnDir, so a relative
                // executable name is resolved against sOnDir.
                if (!File.Exists(sExe))
                {
                    retVal = String.Format( Resources .FileDoesNotExist, sExe);   
                    goto EH;

                }

                // With an output file, the text " > " and the file name are appended after
                // sArgument.
                if (sOutFile != "")
                {
                    strArgs = strArgs  + sArgument + " > " + sOutFile;
                }
                else
                {
                    strArgs += sArgument; 
                }

                // The executable name is quoted and started directly without a shell or window.
                // Disposing right after Start releases the process handle and leaves the process
                // running.
                System.Diagnostics.Process pr = new System.Diagnostics.Process { StartInfo =
                {
                    FileName = "\"" + sExe + "\"", Arguments = strArgs, UseShellExecute = false, CreateNoWindow = true
                }};
                pr.Start();
                pr.Dispose();

                userInfo = String.Format( Resources.CommandStarted, sCommand); 
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, userInfo, true);
            }
            catch (Exception ex)
            {
                retVal = ex.Message + "\r\n" + ex.StackTrace;


            }

        EH:


            try
            {
                // Restores the caller's drive and directory. Restore errors are discarded, so they
                // cannot replace the result of the command start.
                if (bChangedPath == true)
                {
                    Microsoft.VisualBasic.FileSystem.ChDrive(sCurDrive);
                    Microsoft.VisualBasic.FileSystem.ChDir(sCurDir);
                    bChangedPath = false; 

                }

            }
            catch
            {

            }

            if (retVal.Length > 0)
            {
                retVal = retVal + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, retVal, true);
            }

            return retVal;
        }




        /// <summary>
        /// Finishes a failed or stopped cycle. It records history, runs cleanup and the end-cycle
        /// command if not already done, sends a status signal chosen from statIn and the user
        /// phase, and always unloads the engine at the end.
        /// </summary>
        public static void OnFatalError(IEngModel xModel, int statIn)
        {

            string sMess = "";

           
            try
            {
                int iSigStatus;


                // History is recorded only with a loaded solution and case collection. The
                // collection is read at positions 1 to 3.
                if (m_RTOSolution != null && xModel.RTOCaseCol  != null )
                {

                    string sTime = AOLTime.AOLTimeStampEnUS();


                    string modelName =   xModel.ModelName;


                    // The history folder name is the timestamp, a space and the model name.
                    string histFolderModelNameAndDir = sTime + " " + modelName;

                    // History is updated only once the history has been initialised and only if it
                    // has not already been updated.
                    if (m_RTOSolution.HistupdDone == 0 && m_RTOSolution.HistiniDone != 0)
                    {
                        apo_HistUpd(xModel,   histFolderModelNameAndDir,
                            ((RTOCase)xModel .RTOCaseCol [1]).CaseState , 
                            ((RTOCase)xModel.RTOCaseCol[2]).CaseState,
                            ((RTOCase)xModel.RTOCaseCol[3]).CaseState,
                            m_RTOSolution.NCases , 
                            out iSigStatus
                            );

                    }
                }

                // Cleanup and the end-cycle command need the solution, so both are skipped when
                // no solution is loaded; the status signal below still runs.
                if (m_RTOSolution != null && m_RTOSolution.ScrendcycleDone == 0)
                {
                    CycleCleanup( xModel,  m_RTOSolution.ModelPath  );

                }

                //Get the endcyclecommand
                if (m_RTOSolution != null && m_RTOSolution.CmdendcycleDone == 0)
                {

                    string endcyclecommand = xModel.EndCycleCommand ;

                    // An empty command skips the spawn. Otherwise it runs in the model folder, and
                    // its output file is endcyclecmd.log under the solution's model path.
                    if (endcyclecommand != "")
                    {

                        string outPath = m_RTOSolution.ModelPath;
                        outPath = System.IO.Path.Combine(outPath, "endcyclecmd.log");

                        if (AppContentBase.m_MessageLevel >= (int)EnumMessageLevel.Warning)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                                 xModel.ModelName + ": " + string.Format(Resources.Spawning, endcyclecommand) + "\r\n" + string.Format(Resources.OutputTo) +
                                outPath
                                , true);

                        }

                        ExecuteBat(endcyclecommand, "", xModel.OnDirModelFolder, outPath);


                    }

                }





                float fSigApoStatus; 


                // Status 0 uses the failure status, and 1020 or -1021 use the user-phase mapping.
                // Any other value logs m_CycleMsg from Do_Err and then uses the failure status.
                switch (statIn)
                {
                    case 0: 

                     
                        goto CASE_FAILSTATUS; 

       

                    case  1020 :

    
                        goto CASE_USERPHASE; 

 
                    default :
                        if (statIn == -1021)
                        {

                            goto CASE_USERPHASE; 

                        }



                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, m_CycleMsg, true);

                        // With no solution loaded, m_RTO_Status stands in for the solution's
                        // FailStatus.
                        if (m_RTOSolution == null)
                        {
                            fSigApoStatus = m_RTO_Status;
                            goto END_CASE;
                        }
                        else
                        {
                            fSigApoStatus = m_RTOSolution.FailStatus;
                            goto END_CASE;

                        }
                    
 

                    

                }


        // User phases 1, 2 and 3 map to signal values 32, 34 and 36. Any other phase falls back to
        // m_RTO_Status.
        CASE_USERPHASE:

                    if (m_UserPhase == 1)
                    {
                        fSigApoStatus = 32;

                        goto END_CASE; 
                    }

                    if (m_UserPhase  == 2)
                    {
                        fSigApoStatus = 34;

                        goto END_CASE; 
                    }

                    if (m_UserPhase == 3)
                    {

                        fSigApoStatus = 36;

                        goto END_CASE; 
                    }


                    fSigApoStatus = m_RTO_Status;
                    goto END_CASE; //COnvert from GOTO Format

                
                
  

            // The same fallback as the default case, without logging the cycle message first.
            CASE_FAILSTATUS:


                    if (m_RTOSolution == null)
                    {

                        fSigApoStatus = m_RTO_Status;
                    }
                    else
                    {

                        fSigApoStatus = m_RTOSolution.FailStatus;
                    }





          // Every path through the switch and the labels reaches this point with
          // fSigApoStatus assigned, which the compiler requires before it is passed by
          // ref.
          END_CASE:


                if (m_IO_Inited == true)
                {
                    int statOut;
                    // The status is sent only once IO is initialised. Otherwise the chosen value
                    // is discarded.
                    AOLSigIO(2, null,   "SigApoStatus", ref fSigApoStatus, out statOut );

                }


                 
 

            }
            catch (Exception thrownEx)
            {
                sMess = thrownEx.Message + "\r\n" + thrownEx.StackTrace;

            }

            if (sMess.Length > 0)
            {
                sMess = sMess + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMess, true );
            }

            // Unloading happens after the catch, so it runs even when an earlier step threw. The
            // log lines before and after it bracket the call.
            MessageUtils.LogMessageToEngineLog(
                AppContentBase.m_fnEngine, 
                String.Format("{0}: OnFatalError: {1}", xModel.ModelName, Resources .BeforeCallToUnloadEngine),     true);

            EngineManager.UnLoadEngine(); 

            MessageUtils.LogMessageToEngineLog(
                AppContentBase.m_fnEngine, 
                String.Format("{0}: OnFatalError: {1}", xModel.ModelName, Resources .AfterCallToUnloadEngine),     true);

        }
    }
}
