/*
 * Loads the engine's runtime configuration from the engine configuration SQL database into static
 * caches shared through AppContentBase. ReloadRTCfg drives the reload while holding a lock. It
 * first decides from file write times whether the engine configuration file must be regenerated or
 * whether nothing needs reloading. It then stops the engine when this is not the first load and
 * loads units, setup, cleanup specs, tags, models, signals and variables in a fixed order,
 * followed by schedules, signal lists, test values and the tag sync. LoadTags rebuilds every tag
 * dictionary, list and set from the Tags table, builds one semicolon-joined text row per tag, and
 * runs formula processing. Later steps such as CollectModelOutputTagIDs receive the formula
 * collection that LoadTags fills. Errors travel as strings, where empty means success, and each
 * method jumps to an exit label that annotates or logs them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AOLUtils;
using SimulatorUtils;
using AOLDUtilM;
using APConnect;
using System.Linq;
using static AOLUtils.FileFolderUtils;
using AspenTech.AO.DUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Returns an empty string on success, otherwise the error text with a "Routine=" line
        /// appended. Every earlier TagInEng and FormulaTag in the shared caches is disposed and
        /// removed before the new rows are read, so any reference a caller kept from a previous
        /// load points to a disposed object afterwards. If a row fails partway through, the caches
        /// hold only the rows read before it.
        /// </summary>
        public static string LoadTags(SqlConnection cn)
        {
            string ErrMsg = "";
            DataTable theTagsTbl = null;
            string SQL;
            TagInEng aTag;

            string strMessage, strSemiColon;
            // The 11 slots are overwritten for every row before being joined, so nothing carries
            // over from the previous tag. The joined order is TID, name, description, caption,
            // display-unit name, low limit, low clamp, upper limit, upper clamp, tag type and
            // value data type.
            string[] arrContent = new string[11];
            List<string> lstContent = new List<string>();
            strSemiColon = AOLConstants.StringSemicolon;
            List<string> lstHasFormulaErrTagName;
            string strDescription;
            string s;

            // Collects the TID strings of ControlConstant tags, which are passed to
            // CollectFTagIndependentOfLocalTags at the end. A HashSet ignores repeated adds
            // anyway.
            HashSet<string> HSConstantFormulaTIDStr = new HashSet<string>();

            try
            {
                // Sorting by TagName makes m_lstTIDOfTagInEng, the text rows and the later sync
                // list follow tag-name order rather than TID order.
                SQL = "SELECT * FROM Tags ORDER BY TagName";
                ErrMsg = SQLDBUtils.GetCliRS(cn, SQL, out theTagsTbl);

                //Remove from existing collect. This is to make sure TagInEng object would be
                //independent of memory of this Engaux instance.
                foreach (var aTagTIDStr in AppContentBase.m_dicTIDTagInEng.Keys.ToList())
                {
                    ((IDisposable)AppContentBase.m_dicTIDTagInEng[aTagTIDStr]).Dispose();
                    AppContentBase.m_dicTIDTagInEng[aTagTIDStr] = null;
                }
                // The dictionary and the ordered TID list are always cleared and refilled
                // together, and each TID added below goes into both, so code that walks the list
                // can index the dictionary by each entry.
                AppContentBase.m_dicTIDTagInEng.Clear();
                AppContentBase.m_lstTIDOfTagInEng.Clear();

                // Both sets are rebuilt from scratch. The manual-output set is refilled in the row
                // loop, and the independent-formula set is refilled by
                // CollectFTagIndependentOfLocalTags after the loop.
                AppContentBase.m_hsOutputManualTagInEng.Clear();
                AppContentBase.m_hsOutputFTagIndependentOfLocalTagsInEng.Clear();

                // This map is refilled with upper-cased tag names as keys. Dictionary.Add throws
                // on a duplicate key, so two tags whose names differ only in case end the load
                // through the catch block.
                AppContentBase.m_dicTagNameUTID.Clear();
                foreach (var UTIDStr in AppContentBase.m_dicTIDFormulaTag.Keys.ToList())
                {
                    ((IDisposable)AppContentBase.m_dicTIDFormulaTag[UTIDStr]).Dispose();
                }
                // The formula entries are disposed above and then dropped here. The dictionary and
                // m_lstFormulaTID are refilled in step inside the loop.
                AppContentBase.m_dicTIDFormulaTag.Clear();

                AppContentBase.m_lstFormulaTID.Clear();

                foreach (DataRow aRow in theTagsTbl.Rows)
                {
                    aTag = new TagInEng(); 
                    aTag.Name = aRow["TagName"].ToString();
                    arrContent[1] = aTag.Name;
                    // Direct casts such as (int) and (short) unbox the column value, so the column
                    // type must match exactly. A DBNull or a differently typed value throws
                    // InvalidCastException, which the outer catch turns into the returned error.
                    aTag.TID = (int)aRow["TID"];
                    string TIDStr = aTag.TID.ToString();
                    arrContent[0] = TIDStr;
                    // The column is stored as a short and converted to the enum here.
                    // arrContent[9] below gets the enum's name text, not its number.
                    aTag.TagType = (TagTypeConst)((short)aRow["TagType"]);
                    if (aTag.TagType == TagTypeConst.ControlConstant && !HSConstantFormulaTIDStr.Contains(TIDStr))
                    {
                        HSConstantFormulaTIDStr.Add(TIDStr);
                    }
                    arrContent[9] = aTag.TagType.ToString();

                    aTag.ValueDataType = (short)aRow["ValueDataType"];
                    arrContent[10] = aTag.ValueDataType.ToString();

                    // The value goes through ToString and int.Parse, so any integer column type is
                    // accepted. Stored 1 gives true and stored 0 gives false. Only ControlVariable
                    // tags with a nonzero value enter m_hsOutputManualTagInEng. A DBNull value
                    // becomes an empty string, which int.Parse rejects.
                    if (int.Parse(aRow["OutputToIMD"].ToString()) != 0)
                    {
                        aTag.OutPutToIMD = true;
                        if (aTag.TagType == TagTypeConst.ControlVariable)
                            AppContentBase.m_hsOutputManualTagInEng.Add(aTag.TID);
                    }
                    else
                    {
                        aTag.OutPutToIMD = false;
                    }

                    // A DBNull column becomes an empty string, so the tag and its text row never
                    // hold null.
                    if (aRow["Description"] == DBNull.Value)
                    {
                        strDescription = "";
                    }
                    else
                    {
                        strDescription = aRow["Description"].ToString();
                    }
                    aTag.Description = strDescription;
                    // The text is wrapped in quotes with inner quotes doubled, so semicolons
                    // inside the text don't split the joined row. For example, Feed "A" becomes
                    // "Feed ""A""".
                    arrContent[2] = "\"" + strDescription.Replace("\"", "\"\"") + "\"";

                    // The caption is used only for the text row and is not stored on the tag.
                    if (aRow["Caption"] == DBNull.Value)
                    {
                        strMessage = "";
                    }
                    else
                    {
                        strMessage = aRow["Caption"].ToString();
                    }
                    arrContent[3] = "\"" + strMessage.Replace("\"", "\"\"") + "\"";

                    //Prepare File content for Tags table
                    aTag.UnitType = (int)aRow["UnitType"];
                    // s is the string key into dicUnitType. The same variable is reused later for
                    // the CIMIODevice and DataSource text.
                    s = aTag.UnitType.ToString();
                    aTag.SourceUnits = (int)aRow["SourceUnits"];
                    aTag.DisplayUnits = (int)aRow["DisplayUnits"];
                    // Looks up the display-unit name by unit type, then by display-unit ID. For
                    // example, UnitType 3 and DisplayUnits 12 read
                    // dicUnitType["3"].dicUnits["12"]. A missing key throws KeyNotFoundException
                    // and stops the whole load.
                    arrContent[4] = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType[s].dicUnits[aTag.DisplayUnits.ToString()].Name.GetStringValue();

                    aTag.LLimit = (double)aRow["LowLimit"];
                    // double.ToString uses the current culture, so the decimal separator in the
                    // text row follows the machine's settings.
                    arrContent[5] = aTag.LLimit.ToString();
                    aTag.ULimit = (double)aRow["UpperLimit"];
                    arrContent[7] = aTag.ULimit.ToString();

                    aTag.LLimitClampFlag = (short)aRow["LowLimitClampFlag"];
                    // Taking the absolute value treats any nonzero flag as set. For example,
                    // stored -1 becomes 1 and reports "Yes", while 0 reports "No". Math.Abs throws
                    // OverflowException for short.MinValue.
                    aTag.LLimitClampFlag = Math.Abs(aTag.LLimitClampFlag);
                    if (aTag.LLimitClampFlag != 0)
                        arrContent[6] = "Yes";
                    else
                        arrContent[6] = "No";
                    aTag.ULimitClampFlag = (short)aRow["UpperLimitClampFlag"];
                    aTag.ULimitClampFlag = Math.Abs(aTag.ULimitClampFlag);
                    if (aTag.ULimitClampFlag != 0)
                        arrContent[8] = "Yes";
                    else
                        arrContent[8] = "No";

                    // The float cast requires a single-precision (SQL real) column. A double
                    // column would fail to unbox.
                    aTag.WeightGood = (float)aRow["WeightGood"];
                    aTag.WeightBad = (float)aRow["WeightBad"];

                    aTag.TestValue = (double)aRow["TestValue"];
                    if (aRow["TestValueString"] == DBNull.Value)
                    {
                        aTag.TestValueChar = "";
                    }
                    else
                    {
                        // Test-value text is trimmed, unlike ParameterName and
                        // ParamDefaultCharValue, which are kept as stored.
                        aTag.TestValueChar = aRow["TestValueString"].ToString().Trim();
                    }
                    aTag.TestValueStatus = (short)aRow["TestValueStatus"];
                    aTag.AveragePeriod = (int)aRow["AveragePeriod"];
                    aTag.TrendOn = (bool)aRow["TrendOn"];

                    aTag.SSTimeSpan = (int)aRow["SSTimeSpan"];
                    aTag.SSOutTID = (int)aRow["SSOutputTag"];
                    aTag.AvgOutTID = (int)aRow["AverageTag"];

                    aTag.IfNotGood = (short)aRow["IfNotGood"];

                    aTag.OverrideTag = (int)aRow["OverrideTag"];
                    aTag.OverrideValue = (double)aRow["OverrideValue"];
                    if (aRow["OverrideValueString"] == DBNull.Value)
                    {
                        aTag.OverrideValueString = "";
                    }
                    else
                    {
                        aTag.OverrideValueString = aRow["OverrideValueString"].ToString().Trim();
                    }

                    if (aRow["ParameterName"] == DBNull.Value)
                    {
                        aTag.ParameterName = "";
                    }
                    else
                    {
                        aTag.ParameterName = aRow["ParameterName"].ToString();
                    }

                    aTag.ParamDataType = (short)aRow["ParamDataType"];

                    aTag.ParamDefaultValue = (double)aRow["ParamDefaultValue"];
                    if (aRow["ParamDefaultCharValue"] == DBNull.Value)
                    {
                        aTag.ParamDefaultCharValue = "";
                    }
                    else
                    {
                        aTag.ParamDefaultCharValue = aRow["ParamDefaultCharValue"].ToString();
                    }

                    aTag.UseBasicTableUnits = (bool)aRow["UseBasicTableUnits"];
                    if (aRow["ParamUnits"] == DBNull.Value)
                    {
                        aTag.ParamUnits = "";
                    }
                    else
                    {
                        aTag.ParamUnits = aRow["ParamUnits"].ToString();
                    }

                    aTag.InputBeforeCase1 = (bool)aRow["InputBeforeCase1"];
                    aTag.InputBeforeCase2 = (bool)aRow["InputBeforeCase2"];
                    aTag.OutputAfterCase1 = (bool)aRow["OutputAfterCase1"];
                    aTag.OutputAfterCase2 = (bool)aRow["OutputAfterCase2"];
                    aTag.OutputAfterFullCase = (bool)aRow["OutputAfterFullCase"];

                    aTag.OnBadInput = (short)aRow["OnBadInput"];
                    aTag.OnNoLastGoodValue = (short)aRow["OnNoLastGoodValue"];

                    // When the column is DBNull, or reads NONE or (NONE) in any letter case,
                    // CIMIODevice is not assigned and keeps the new TagInEng's default. For
                    // example, " (none) " trims and upper-cases to "(NONE)" and is skipped.
                    if (aRow["CIMIODevice"] != DBNull.Value)
                    {
                        s = aRow["CIMIODevice"].ToString().Trim();
                        string s2 = s.ToUpper();
                        if (s2 != "NONE" && s2 != "(NONE)")
                        {
                            aTag.CIMIODevice = s;
                        }
                    }
                    // A DBNull column falls back to "NN" for the format and, below, to "" for the
                    // source and "-1" for the unit.
                    if (aRow["CIMIOFormat"] == DBNull.Value)
                    {
                        aTag.CIMIOFormat = "NN";
                    }
                    else
                    {
                        aTag.CIMIOFormat = aRow["CIMIOFormat"].ToString().Trim();
                    }
                    if (aRow["CIMIOSource"] == DBNull.Value)
                    {
                        aTag.CIMIOSource = "";
                    }
                    else
                    {
                        aTag.CIMIOSource = aRow["CIMIOSource"].ToString().Trim();
                    }
                    if (aRow["CIMIOUnit"] == DBNull.Value)
                    {
                        aTag.CIMIOUnit = "-1";
                    }
                    else
                    {
                        aTag.CIMIOUnit = aRow["CIMIOUnit"].ToString().Trim();
                    }

                    // Uses the same NONE and (NONE) filter as CIMIODevice. Unlike CIMIODevice,
                    // DataSource is explicitly set to "" in every skipped case.
                    if (aRow["DataSource"] == DBNull.Value)
                    {
                        aTag.DataSource = "";
                    }
                    else
                    {
                        s = aRow["DataSource"].ToString().Trim();
                        string s2 = s.ToUpper();
                        if (s2 != "NONE" && s2 != "(NONE)")
                        {
                            aTag.DataSource = s;
                        }
                        else
                        {
                            aTag.DataSource = "";
                        }
                    }
                    aTag.UseDSForOnline = (bool)aRow["UseDSForOnline"];

                    aTag.InitTag = (int)aRow["InitTag"];

                    // Creates the value object for slot 0. This must happen before ValueObjects is
                    // indexed below. A non-empty result ends the load at once, leaving the caches
                    // with only the rows read so far and leaving m_TableContent unchanged.
                    ErrMsg = aTag.AddValueObject(0);
                    if (ErrMsg != "")
                    {
                        goto LExitTry;
                    }

                    //Set aTagValueObject.Value for manual tag
                    if (aTag.TagType == TagTypeConst.ControlVariable)
                    {
                        // Only ControlVariable tags take their default-slot value and text from
                        // the ManualInputValue columns. A DBNull ManualInputValue fails the double
                        // cast.
                        aTag.ValueObjects[AOLConstants.DefaultSlotNumberStr].Value = (double)aRow["ManualInputValue"];
                        if (aRow["ManualInputValueString"] != DBNull.Value)
                        {
                            aTag.ValueObjects[AOLConstants.DefaultSlotNumberStr].CharVal = aRow["ManualInputValueString"].ToString().Trim();
                        }
                        else
                        {
                            aTag.ValueObjects[AOLConstants.DefaultSlotNumberStr].CharVal = "";
                        }
                    }

                    if (aTag.TagType == TagTypeConst.FormulaTag)
                    {
                        // Each FormulaTag keeps the formula text, the calculated tag's name and
                        // its TID. When Formula is DBNull, m_Formula keeps its default. The entry
                        // is keyed by the same TID string as the TagInEng, and m_lstFormulaTID
                        // preserves tag-name order.
                        FormulaTag aFormulaTag = new FormulaTag();
                        if (aRow["Formula"] != DBNull.Value)
                        {
                            aFormulaTag.m_Formula = aRow["Formula"].ToString();
                        }

                        aFormulaTag.m_CalculatedTag = aTag.Name;
                        aFormulaTag.TID = aTag.TID;

                        AppContentBase.m_dicTIDFormulaTag.Add(TIDStr, aFormulaTag);

                        AppContentBase.m_lstFormulaTID.Add(TIDStr);
                    }

                    // Add throws on a duplicate TID, which ends the load through the catch block.
                    AppContentBase.m_dicTIDTagInEng.Add(TIDStr, aTag);
                    AppContentBase.m_lstTIDOfTagInEng.Add(TIDStr);

                    AppContentBase.m_dicTagNameUTID.Add(aTag.Name.ToUpper(), TIDStr);


                    // One row per tag is produced, with fields joined by
                    // AOLConstants.StringSemicolon.
                    lstContent.Add(string.Join(strSemiColon, arrContent));

                }// aRow in theTagsTbl.Rows

                //no longer dependent on theTagsTbl
                theTagsTbl.Clear();
                // theTagsTbl is cleared, disposed and nulled here so the loaded tags no longer
                // depend on the query result.
                theTagsTbl.Dispose();
                theTagsTbl = null;

                // With an empty Tags table, m_TableContent[9] is left as it was rather than set to
                // an empty string. Rows within it are separated by CRLF.
                if (lstContent.Count > 0)
                {
                    m_TableContent[9] = string.Join("\r\n", lstContent);
                }

                // ProcessFormula takes no input, so it works from the static collections filled
                // above. It is called once, after every row is in place. On failure, each name it
                // reports goes to the engine log on its own line, and its error becomes the return
                // value.
                ErrMsg = AppContentBase.ProcessFormula(out lstHasFormulaErrTagName);
                if (ErrMsg != "")
                {
                    if (lstHasFormulaErrTagName.Count > 0)
                    {
                        foreach (var tagName in lstHasFormulaErrTagName)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, tagName);
                        }
                    }
                    goto LExitTry;
                }

                // For every client whose ClientID converts to a positive integer, each loaded tag
                // gets an extra value object keyed by that ID. For example, "7" adds slot 7 to
                // every tag, while "abc" throws inside Convert and is skipped.
                if (m_AOLRunType == 1)
                {
                    int ClientID;
                    foreach (var aClient in m_dicClient.Values)
                    {
                        // ClientID is reset for each client, so a failed conversion can't reuse
                        // the previous client's ID.
                        ClientID = 0;
                        try
                        {
                            ClientID = Convert.ToInt32(aClient.ClientID);
                        }
                        catch (Exception ex0)
                        {
                            //Not error
                        }
                        if (ClientID > 0)
                        {
                            foreach (var TIDStrA in AppContentBase.m_lstTIDOfTagInEng)
                            {
                                aTag = AppContentBase.m_dicTIDTagInEng[TIDStrA];

                                //Online case
                                try
                                {
                                    // The string result is not checked, and exceptions are
                                    // swallowed, so a failure for one tag does not stop the
                                    // others.
                                    aTag.AddValueObject(ClientID);
                                }
                                catch (Exception ex00)
                                {
                                }  
                            }
                        }                        
                    }
                }//if online


                // Runs last because it needs the full tag dictionary, the constant TIDs and the
                // formula entries. It refills m_hsOutputFTagIndependentOfLocalTagsInEng, and its
                // error becomes the method's result.
                ErrMsg = CollectFTagIndependentOfLocalTags(
                    AppContentBase.m_dicTIDTagInEng, HSConstantFormulaTIDStr,
                    AppContentBase.m_dicTIDFormulaTag,
                    AppContentBase.m_hsOutputFTagIndependentOfLocalTagsInEng);

            }
            catch (Exception e)
            {
                // An exception anywhere in the load is converted to a message with its stack
                // trace, so this method never throws to its caller.
                ErrMsg = e.Message + "\r\n" + e.StackTrace;
            }

        LExitTry:;

            if (ErrMsg != "")
            {
                ErrMsg = ErrMsg + "\r\nRoutine= " +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return ErrMsg;
        }

        /// <summary>
        /// Errors are logged and sent to client panels rather than returned. ostat starts at 0 and
        /// changes only through the Do_Err calls, which take it as an out argument. Steps whose
        /// error is cleared are treated as non-fatal, and steps that jump to LExitTry2 stop the
        /// reload.
        /// </summary>
        public static void ReloadRTCfg(out int ostat)
        {
            string ErrMsg = "";
            int NErr = 0;
            double testtime, testofftime;
            TagInEng aTag;

            // Collects tag TIDs in m_lstTIDOfTagInEng order for the SynEngTags call near the end.
            List<string> lstTID = new List<string>();
            int TID;
            string TIDStr;

            string SQL;
            ICallBackAgent oCallbackAgent = null;

            ostat = 0;
            // ThisMethod is the reflected signature of this method, used as a prefix in status
            // messages.
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().ToString();
            try
            {
                string strMessage;

                //For status report.
                if (m_MessageLevel >= 3)
                {
                    // A message level of 3 or more turns on the progress messages used throughout.
                    // Each one goes to both the engine log and the client panels.
                    strMessage = String.Format(AOLLocalization.Properties.Resources.ConfigurationFile, ThisMethod, m_ConfigDataFilePathName);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                    MessageToClientPanels(strMessage);
                    strMessage = String.Format(AOLLocalization.Properties.Resources.DataServerConfigurationFile, ThisMethod, m_SSDRTConfigDataFilePathName);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                    MessageToClientPanels(strMessage);
                    strMessage = String.Format(AOLLocalization.Properties.Resources.EngineConfigurationFile, ThisMethod, AppContentBase.m_EngRTConfigDataFilePathName);
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                    MessageToClientPanels(strMessage);
                }

                // Runtime state is reset before reloading. m_IO_Inited stays false unless
                // InitializeSignalLists succeeds further down.
                m_GoToFlag = 0;
                m_IO_Inited = false;
                m_CycleMsg = "";
                m_UserPhase = 0;
                m_RTO_Status = -3;

                // Reset here, so the LoadCliRTGUI call at the end runs only if some call made
                // during the reload sets this flag again.
                m_CliRTGUIUnloaded = false;
                m_NumberOfUserForms = 0;

                // lock releases the monitor even when a goto leaves the block. Everything from the
                // freshness check to the Forms count therefore runs while holding
                // m_cnEngRTCfgDBSQLLockObject.
                lock (m_cnEngRTCfgDBSQLLockObject)
                {
                    // When the engine configuration file does not exist, it is generated before
                    // loading. A failure here ends the reload.
                    if (!File.Exists(AppContentBase.m_EngRTConfigDataFilePathName))
                    {
                        ErrMsg = GetNewEngRTConfigFiles();
                        if (ErrMsg != "")
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                            MessageToClientPanels(ErrMsg);
                            goto LExitTry2;
                        }
                    }
                    else
                    {
                        try
                        {
                            // If reading this time throws, the method exits with an empty ErrMsg,
                            // so only the exit trace is logged.
                            testtime = System.IO.File.GetLastWriteTime(m_SSDRTConfigDataFilePathName).ToOADate();
                        }
                        catch (Exception e)
                        {
                            goto LExitTry2;
                        }

                        testofftime = System.IO.File.GetLastWriteTime(AppContentBase.m_EngRTConfigDataFilePathName).ToOADate();
                        // Compares OLE Automation dates of the two files' write times. When the
                        // data-server file was written later, the engine files are regenerated,
                        // with 2000 ms pauses before and after. The new engine-file time is logged
                        // at message level 3.
                        if (testtime > testofftime)
                        {
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine,
                                " ReLoadRTCFG: " + AOLLocalization.Properties.Resources.UpdatingEngineDatabase, true);

                            System.Threading.Thread.Sleep(2000);

                            ErrMsg = GetNewEngRTConfigFiles();
                            if (ErrMsg != "")
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                                MessageToClientPanels(ErrMsg);
                                goto LExitTry2;
                            }

                            testofftime = System.IO.File.GetLastWriteTime(AppContentBase.m_EngRTConfigDataFilePathName).ToOADate();

                            if (m_MessageLevel >= 3)
                            {
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ReLoadRTCFG: EngRTCfgDBTime  = " + testofftime, true);
                            }


                            System.Threading.Thread.Sleep(2000);
                        }
                        else if (testtime >= testofftime && m_SigTagsLoaded)
                        {
                            // Because the previous branch failed, this branch runs only when the
                            // two times are equal and signals are already loaded, so the reload is
                            // skipped. If the engine file is newer, or signals are not yet loaded,
                            // execution falls through to a full reload.
                            if (m_MessageLevel >= 3)
                            {

                                strMessage = ThisMethod + ": " + AOLLocalization.Properties.Resources.ThereIsNoDifferenceBetweenConfigurationInfoAbsorbedBySSDProgramAndThatAbsorbedByCurrentEnBBB;

                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                                MessageToClientPanels(strMessage);

                                strMessage = ThisMethod + ": " + AOLLocalization.Properties.Resources.ThereIsNoNeedToReloadConfigurationInfo;
                                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                                MessageToClientPanels(strMessage);
                            }
                            goto LExitTry2;
                        }
                    }

                    // The engine is stopped only on reloads after the first one.
                    if (!m_FirstDBLoad)
                    {
                        StopEngineB(true, true);
                    }

                    InitGUICache();

                    // The run-info database is created only while signals have not been loaded,
                    // which covers the first reload that gets past LoadSigs.
                    if (!m_SigTagsLoaded)
                    {
                        //Move to EngineOutcome folder and create runinfo database
                        SQLDBUtils.CreateRunInfoDB(AppContentBase.ProjectName, AppContentBase.ProjectTopDir);
                    }

                    // The first-load flag is cleared before any load step can fail, so the next
                    // call stops the engine first even if this pass ends early.
                    if (m_FirstDBLoad)
                    {
                        m_FirstDBLoad = false;
                        m_bUpdateAPEOEngLog = true;
                    }

                    m_SysLogCount = 0;

                    // A custom-configuration error is logged and cleared, so the reload continues.
                    ErrMsg = FileFolderUtils.ProcessCustomConfig(
                        AppContentBase.m_fnEngine, ref oCallbackAgent);
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        MessageToClientPanels(ErrMsg);

                        ErrMsg = "";
                    }

                    //CR 94590
                    ErrMsg = SetMaxSimulatorMemGrowth();
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        MessageToClientPanels(ErrMsg);

                        ErrMsg = "";
                    }


                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingUnitsTable;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // A units error is written only to the engine log, not to the panels, and does
                    // not stop the reload.
                    ErrMsg = TheEngine.m_EngineDLLAppContent.LoadCustomUnits(GetEngRTCfgDBCn());
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        ErrMsg = "";
                    }


                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.UnitsTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingSetupTable + "..";
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // The model name is cleared before the setup load.
                    m_RTOModelName = "";

                    // A failure here ends the reload, and the message is logged at the exit block.
                    ErrMsg = InitializeListPDBackupStatus();

                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }

                    // Failure is judged by NErr, not by ErrMsg. When NErr is nonzero, Do_Err
                    // receives the text and sets ostat, and ErrMsg is cleared so the exit block
                    // doesn't log it a second time. A non-empty ErrMsg with NErr 0 is overwritten
                    // by the next step.
                    ErrMsg = LoadSetup(GetEngRTCfgDBCn(), out NErr);
                    if (NErr != 0)
                    {
                        ErrMsg = ErrMsg + "\r\n" + ErrMsg;
                        Do_Err(1, -1, NErr, ErrMsg, "", out ostat);
                        ErrMsg = "";
                        goto LExitTry2;
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.SetupTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }


                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingCleanUpSpecsTable;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // A cleanup-specs error is logged and does not stop the reload.
                    ErrMsg = LoadCleanupSpecs(GetEngRTCfgDBCn());
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        MessageToClientPanels(ErrMsg);

                        ErrMsg = "";
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.CleanupSpecsTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingTagsTable;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // Tags must load before models, variables and the model-output collection,
                    // which take the tag and formula caches built here. A tag error, carrying its
                    // "Routine=" line, ends the reload.
                    ErrMsg = LoadTags(GetEngRTCfgDBCn());

                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }
                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.TagsTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingModelsTable;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // A model error is logged and shown, and the reload continues.
                    ErrMsg = LoadModels(GetEngRTCfgDBCn());
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);
                        MessageToClientPanels(ErrMsg);

                        ErrMsg = "";
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.ModelsTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // Once m_SigTagsLoaded is true, later calls skip both LoadSigs and the
                    // run-info database creation. It is set only after LoadSigs succeeds.
                    if (!m_SigTagsLoaded)
                    {
                        ErrMsg = LoadSigs(GetEngRTCfgDBCn());
                        if (ErrMsg != "")
                        {
                            goto LExitTry2;
                        }

                        m_SigTagsLoaded = true;
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.LoadingVariablesTable;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // A variable-load failure ends the reload.
                    ErrMsg = LoadVars(GetEngRTCfgDBCn());
                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.VariablesTableLoaded;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.SetDCSReadIgnoreFlag;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // These flags are set only after tags, models, signals and variables are in
                    // place.
                    SetReadIgnore();
                    GetWriteSuppressFlag();

                    //Deal with temperal ExternalFeeds. Start to create related TagInEng
                    if (m_MessageLevel >= 3)
                    {
                        strMessage = string.Format(AOLLocalization.Properties.Resources.CollectModelOutputTagIDs, new object[] { });
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }
                    // Receives the model collection, the variable dictionary and the formula-tag
                    // dictionary, all filled above. Errors from this and the next collector are
                    // logged and are not fatal.
                    ErrMsg = CollectModelOutputTagIDs(m_ModelCol, AppContentBase.m_dicVIDVar, AppContentBase.m_dicTIDFormulaTag);
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        MessageToClientPanels(ErrMsg);
                        ErrMsg = "";
                    }

                    ErrMsg = CollectFormulaOutputTIDs_EO(m_ModelCol, AppContentBase.m_dicVIDVar);
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg, true);
                        MessageToClientPanels(ErrMsg);
                        ErrMsg = "";
                    }


                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.GeneratingSchedule;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // The schedule is built from this database only when the project-wide schedule
                    // is not in use.
                    if (!m_UseProjectWideSchedule)
                    {
                        GenScheduleListWithCn(GetEngRTCfgDBCn());
                    }

                    for (int i1 = 0; i1 < AppContentBase.m_lstTIDOfTagInEng.Count; i1++)
                    {
                        TIDStr = AppContentBase.m_lstTIDOfTagInEng[i1];
                        aTag = AppContentBase.m_dicTIDTagInEng[TIDStr];
                        // The keys in m_lstTIDOfTagInEng were built from TID.ToString(), so this
                        // yields the same strings in tag-name order.
                        lstTID.Add(aTag.TID.ToString());
                    }

                    LoadAuxInputs();

                    if (m_MessageLevel >= 3)
                    {
                        strMessage = AOLLocalization.Properties.Resources.ScheduleGenerated;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // A nonzero setting passes 1 to apo_ignwrfails. Zero passes 0 and always logs
                    // a warning, whatever the message level.
                    if (m_AllowNonCritWrFails != 0)
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(1);
                    }
                    else
                    {
                        AspenTech.AO.DUtils.Lstio.apo_ignwrfails(0);

                        strMessage = AOLLocalization.Properties.Resources.NonCriticalCimioWriteFailuresWillNotBeAllowed;
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                        MessageToClientPanels(strMessage);
                    }

                    // On failure, Do_Err sets ostat, and ErrMsg stays non-empty, so the exit block
                    // logs it as well. That nonzero ostat also prevents the GUI reload at the end.
                    ErrMsg = InitializeSignalLists(out NErr);
                    if (ErrMsg != "")
                    {
                        Do_Err(1, -1, NErr,
                               AOLLocalization.Properties.Resources.ProblemInitializingAccessToDCS, "",
                               out ostat);
                        goto LExitTry2;
                    }

                    // Set only once the signal lists are ready. Failures in the later steps leave
                    // it true.
                    m_IO_Inited = true;

                    strMessage = AOLLocalization.Properties.Resources.ConfigurationInformationReLoadingByEngineCompleted;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, strMessage, true);
                    MessageToClientPanels(strMessage);

                    // NErr from SetIOForSM is not used, and ostat is not changed, so a failure
                    // here or in the next two steps still allows the GUI reload at the end.
                    ErrMsg = SetIOForSM(out NErr);
                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }

                    ErrMsg = InitializeTagValuesByTestValues();

                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }

                    // The TIDs are joined with AOLConstants.StringSemicolon in tag-name order. For
                    // example, TIDs "12", "5" and "40" produce a single delimited string in that
                    // order.
                    string Tags2Sync = string.Join(AOLConstants.StringSemicolon, lstTID);
                    ErrMsg = AppContentBase.m_DMaster.SynEngTags(Tags2Sync);

                    if (ErrMsg != "")
                    {
                        goto LExitTry2;
                    }

                    // Runs after test values and the sync. Each ControlConstant tag that does not
                    // output to IMD copies the default-slot Value, but not CharVal, from its
                    // InitTag when that tag's value IsSet. For example, InitTag 40 holding 3.5
                    // gives 3.5, and InitTag 0 leaves the value alone. An InitTag missing from the
                    // dictionary throws, and the outer catch handles it.
                    foreach (string TIDStrStimuli in AppContentBase.m_lstTIDOfTagInEng)
                    {
                        aTag = AppContentBase.m_dicTIDTagInEng[TIDStrStimuli];
                        if (aTag.TagType == TagTypeConst.ControlConstant && !aTag.OutPutToIMD)
                        {
                            TID = aTag.InitTag;
                            if (TID > 0)
                            {
                                TIDStr = TID.ToString();
                                if (AppContentBase.m_dicTIDTagInEng[TIDStr].ValueObjects[AOLConstants.DefaultSlotNumberStr].IsSet)
                                {
                                    aTag.ValueObjects[AOLConstants.DefaultSlotNumberStr].Value = AppContentBase.m_dicTIDTagInEng[TIDStr].ValueObjects[AOLConstants.DefaultSlotNumberStr].Value;
                                }//if IsSet
                            }//if InitTag > 0
                        }//Not OutputToIMD
                    }//For each TIDStrStimuli


                    // A Forms content error is only written to the engine log.
                    ErrMsg = GetTableContent(GetEngRTCfgDBCn(), 29,
                        "Forms", "FormName");
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);

                        ErrMsg = "";
                    }

                    SQL = "SELECT COUNT(*) As MyCount FROM Forms";

                    // The Forms row count is stored in m_NumberOfUserForms. A failure is logged
                    // and cleared.
                    ErrMsg = SQLDBUtils.CountRs(GetEngRTCfgDBCn(), SQL, out m_NumberOfUserForms);
                    if (ErrMsg != "")
                    {
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);

                        ErrMsg = "";
                    }

                }


            }
            catch (Exception e)
            {
                // An exception is turned into a message with its stack trace and then logged at
                // the exit block.
                ErrMsg = e.Message + "\r\n" + e.StackTrace;
            }

        LExitTry2:;

            if (m_MessageLevel >= 3)
            {
                // At message level 3, an exit trace with the current time is logged on every path.
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, " ReLoadRTCFG: Get_Out at " + DateTime.Now, true);
            }

            // Any remaining error is logged and shown, then cleared. The method does not report it
            // to its caller beyond ostat.
            if (ErrMsg != "")
            {
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, ErrMsg);

                MessageToClientPanels(ErrMsg);

                ErrMsg = "";
            }

            // The client GUI is reloaded only when no Do_Err call set ostat and m_CliRTGUIUnloaded
            // was set during the reload.
            if (ostat == 0 && m_CliRTGUIUnloaded)
            {
                LoadCliRTGUI();
            }

        }
    }//public partial class EngineDLLAppContent : ClientAppContent

}//end of AOLEngineDLL namespace
