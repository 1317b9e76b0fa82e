/*
 * Static helpers of the engine class that move tag values between in-memory tag objects,
 * per-client text files, run-log lines and model variables. They share static dictionaries keyed
 * by ID strings: tags by TID in m_dicTIDTagInEng, TIDs by upper-cased name in m_dicTagNameUTID,
 * and variables by VID in m_dicVIDVar, each with a per-client ValueObject. LoadCliRTGUI loads each
 * client's display and then restores its saved input values from a file. UnloadCliRTGUI saves
 * those values first and then unloads the display. TagValuesToCxsVariables pushes mapped tag
 * values into a model case after unit conversion and writes a run-log line for each one. Most
 * methods return an error string that is empty on success and has the routine name appended on
 * failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using AOLConstants = AOLUtils.AOLConstants;
using AOLVar = AOLUtils.AOLVar;
using FileFolderUtils = AOLUtils.FileFolderUtils;
using IEngModel = AOLUtils.IEngModel;
using MessageUtils = AOLUtils.MessageUtils;
using StringUtils = AOLUtils.StringUtils;
using TagInEng = AOLUtils.TagInEng;
using Res = AOLLocalization.Properties.Resources;
using AOLUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        #region helper functions


        /// <summary>
        /// Writes run-log lines for output tags that no output variable uses, ordered by tag name.
        /// The unlinked TIDs are gathered first, then a permutation is sorted alongside their
        /// upper-cased names, then each tag is logged in that order. Example: hsOutputTIDAll
        /// {5,7,9} with 7 linked gives lstTID [5,9] and lstInt [0,1]. If tag 9's name sorts first,
        /// lstInt becomes [1,0] and arrTID becomes [9,5]. Lines go into lstLineForFileOutput
        /// through WriteRunLog; the return value is an error message or "".
        /// </summary>
        private static string AddLinesForTagsNotDirectlyLinkedToOutputVars(string sClientID,
            HashSet<int> hsOutputTIDAll,
            HashSet<int> hsTIDLinkedToOutputVar,
            string sOutputFilePathName,
            ref List<string> lstLineForFileOutput)
        {
            string sMsg = "";

            try
            {
                List<int> lstTID = new List<int>();
                List<string> lstTagName = new List<string>();
                List<int> lstInt = new List<int>();


                // i counts only the unlinked tags, so lstInt holds 0..n-1 and each entry is a
                // position in lstTID and lstTagName, which grow in step.
                int i = 0;
                foreach (int nTID in hsOutputTIDAll)
                {
                    if (! hsTIDLinkedToOutputVar.Contains(nTID))
                    {
                        lstTID.Add(nTID);
                        // A TID missing from the dictionary throws here; the catch below turns it
                        // into the returned message.
                        TagInEng theTag = m_dicTIDTagInEng[nTID.ToString()];
                        lstTagName.Add(theTag.Name.ToUpper());
                        lstInt.Add(i);
                        i = i + 1;
                    }
                }

                // No unlinked output tags means no lines to write and an empty return.
                if ((lstTID.Count == 0))
                {
                    goto ExitLabel;
                }

                int[] arrInt = lstInt.ToArray();
                string[] arrTagName = lstTagName.ToArray();
                // The name array and arrInt are passed by ref and are expected to be reordered
                // together, so arrInt ends as the sorted order of positions into lstTID. A
                // non-empty result is treated as a failure and ends the method.
                sMsg = AOLSort.ShellSortStrings(ref arrTagName, ref arrInt, StringComparison.InvariantCultureIgnoreCase);
                if (sMsg != "")
                {
                    goto ExitLabel;
                }

                // Rebuilds the TIDs in name order by following the permuted positions.
                int[] arrTID = new int[lstTID.Count];
                for (i = 0;
                i <= (arrInt.Length - 1);
                i++)
                {
                    arrTID[i] = lstTID[arrInt[i]];
                }

                for (i = 0;
                i <= (arrTID.Length - 1);
                i++)
                {
                    string sTID = arrTID[i].ToString();
                    TagInEng theTag = m_dicTIDTagInEng[sTID];

                    // The two unit strings from GetUnitNames become the unit arguments of the
                    // numeric log line. A failure for any tag stops the whole loop, and lines
                    // already written stay in the list.
                    sMsg = GetUnitNames(theTag.UnitType, theTag.SourceUnits, out string sSrcUName, out string sSrcUID);
                    if (sMsg != "")
                    {
                        goto ExitLabel;
                    }

                    // Reads this client's value object; a client ID with no entry throws and ends
                    // the loop through the catch.
                    ValueObject valObj = theTag.ValueObjects[sClientID];

                    // Only values with status 0 are logged; tags with any other status are left
                    // out without a message.
                    if ((valObj.Status == 0))
                    {
                        // String tags log their text as the last argument, with a zero number and
                        // empty units, in the same argument layout TagValuesToCxsVariables uses
                        // for string variables.
                        if ((theTag.ValueDataType == (short)TagDataType.String))
                        {
                            string sSrcTagValue = valObj.CharVal;
                            EngineDLLAppContent.WriteRunLog(ref lstLineForFileOutput, sClientID, "OutputTagNotLinkedToOutputVariable", theTag.Name, 0, "", "", 0, "", sSrcTagValue);
                        }
                        else
                        {
                            double dSrcTagValue = valObj.Value;
                            EngineDLLAppContent.WriteRunLog(ref lstLineForFileOutput, sClientID, "OutputTagNotLinkedToOutputVariable", theTag.Name, dSrcTagValue, sSrcUName, sSrcUID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Reached both by goto and by falling out of the try; the routine name is appended
            // only when a message exists, so success still returns "".
            ExitLabel:
            if (sMsg != "")
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        [SuppressMessage("Microsoft.Security", "CA2122")]
        public static string Pause(string sPauseFilePathName, string sMessage)
        {
            string sMsg = "";
            try
            {
                if (! File.Exists(sPauseFilePathName))
                {
                    sMsg = FileFolderUtils.PutFileContent(sPauseFilePathName, sMessage);
                    if (sMsg != "")
                    {
                        goto ExitLabel;
                    }
                }

                do
                {
                    System.Threading.Thread.Sleep(500);
                }
                while (File.Exists(sPauseFilePathName))
                    ;
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            ExitLabel:
            if (sMsg != "")
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        [SuppressMessage("Microsoft.Security", "CA2122")]
        public static string Pause(string sPauseFilePathName)
        {
            // Overload that writes a single space as the file content.
            return EngineDLLAppContent.Pause(sPauseFilePathName, " ");
        }


        /// <summary>
        /// Sets one variable on a late-bound flowsheet object through SetVariableValuesWithUnits,
        /// which takes parallel one-element arrays of names, values and unit overrides. Unit ID 554
        /// sends an empty units string, as TagValuesToCxsVariables does for some model types.
        /// Errors are written to the engine log file with the variable name and are not returned.
        /// </summary>
        private static void SetAUVariableValueWithUnit(AOLVar xVar,
            dynamic xAUFlowsheet,
            string sUnitsInModel,
            double dValue)
        {
            string sMsg = "";

            try
            {
                object[] argARRAY_VariableName = new object[1];
                object[] argARRAY_VariableValue = new object[1];
                object[] argARRAY_VariableUnitsOverride = new object[1];

                // Index 0 of each of the three arrays describes the same variable; the call pairs
                // them by position.
                argARRAY_VariableName[0] = xVar.NameInAMFormat;

                argARRAY_VariableValue[0] = dValue;

                if ((xVar.VariableUnits == 554))
                {
                    argARRAY_VariableUnitsOverride[0] = "";
                }
                else
                {
                    argARRAY_VariableUnitsOverride[0] = sUnitsInModel;
                }
                // Resolved at run time through dynamic, so a missing member or a failure inside
                // the object both surface as exceptions in the catch below.
                xAUFlowsheet.SetVariableValuesWithUnits(argARRAY_VariableName, argARRAY_VariableValue, argARRAY_VariableUnitsOverride);
            }
            catch (Exception ex)
            {
                sMsg = string.Format(Res.ErrorEncounteredForVariable, xVar.NameInAMFormat) + "\r\n" + ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                MessageUtils.WriteEngineLog(sMsg, m_fnEngine, m_MaxLogFileSize);
            }
        }
        #endregion

        /// <summary>
        /// Exports the model's active document into the model folder under sFileName, then moves
        /// that file into the history folder. Export errors are returned. A failed move, for
        /// example when the target name already exists in the history folder, is caught and
        /// dropped: the method still returns "" and the file stays in the model folder.
        /// </summary>
        public static string SaveFileToHistFolder(IEngModel xModel, string sHistFolderWithRoot, string sFileName)
        {
            string sMsg = "";

            string sHistFile = "";
            try
            {
                sHistFile = Path.Combine(xModel.OnDirModelFolder, sFileName);

                xModel.AMObj.ActiveDocument.FileExport(sHistFile, true, "", true, true, "");

                try
                {
                    // File.Move does not overwrite, so an existing file of the same name in the
                    // history folder makes this throw into the inner catch.
                    File.Move(sHistFile, Path.Combine(sHistFolderWithRoot, sFileName));
                }
                catch (Exception ex)
                {
                    string sDummy = ex.Message + "\r\n" + ex.StackTrace;
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }



            if (sMsg != "")
            {
                sMsg = sMsg
                    + "\r\nRoutine="
                    + MethodBase.GetCurrentMethod().ReflectedType.Name
                    + "."
                    + MethodBase.GetCurrentMethod().ToString();
            }

            return sMsg;
        }


        /// <summary>
        /// Writes the client's current input-tag values to "&lt;sCliPCName&gt;_TagValue.txt" under
        /// ProjectTopDir, one "name&lt;TAB&gt;value" line per input tag, in the order of
        /// m_lstTIDOfTagInEng. LoadLocalValue reads this file back. With no tags loaded nothing
        /// happens and "" is returned. If no tag is an input tag, no file is written and any
        /// earlier file is left as it was. Any message is logged and returned.
        /// </summary>
        public static string SaveLocalValue(string sClientID, string sCliPCName)
        {
            string sMsg = "";
            try
            {
                if (m_dicTIDTagInEng.Count > 0)
                {
                    string sFile = Path.Combine(ProjectTopDir, sCliPCName + "_TagValue.txt");
                    string sResult = "";

                    List<string> lstRecord = new List<string>();
                    // The two-element array is reused for each record; string.Join copies its
                    // contents into a new string before the next tag overwrites it.
                    string[] arrRecord = new string[2];

                    try
                    {
                        foreach (string sTID in m_lstTIDOfTagInEng)
                        {
                            // Only input tags are saved; other tag types are skipped, so the file
                            // holds only values LoadLocalValue will write back.
                            if (m_dicTIDTagInEng[sTID].TagType == TagTypeConst.Input)
                            {
                                try
                                {
                                    TagInEng tag = m_dicTIDTagInEng[sTID];
                                    ValueObject valObj = tag.ValueObjects[sClientID];

                                    arrRecord[0] = tag.Name;

                                    if ((m_dicTIDTagInEng[sTID].ValueDataType == TagValueTypeEnum.FloatData))
                                    {
                                        // Float tags save DisplayValue and all others save
                                        // CharVal. Both ToString here and double.TryParse in
                                        // LoadLocalValue use the current culture, so the number
                                        // format matches on a machine with the same settings.
                                        arrRecord[1] = valObj.DisplayValue.ToString();
                                    }
                                    else
                                    {
                                        arrRecord[1] = valObj.CharVal;
                                    }

                                    lstRecord.Add(string.Join("\t", arrRecord));
                                }
                                catch 
                                {
                                    // A failure while reading one tag jumps straight to the exit
                                    // with sMsg still empty, so nothing is written for any tag and
                                    // "" is returned.
                                    goto ExitLabel;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        sMsg = ex.Message + "\r\n" + ex.StackTrace;
                        goto ExitLabel;
                    }

                    //Populate sData with all the records saved in the tag box
                    if (lstRecord.Count > 0)
                    {
                        string sData = string.Join("\r\n", lstRecord);
                        // A non-empty result from PutFileContent is the write error and becomes
                        // the return value below.
                        sResult = FileFolderUtils.PutFileContent(sFile, sData);
                    }

                    if ((sMsg == ""))
                    {
                        sMsg = sResult;
                    }
                    else
                    {
                        sMsg = sMsg + "\r\n" + sResult;
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            ExitLabel:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // Any error is logged to the engine log as well as returned.
                EngineDLLAppContent.WriteEngineLog(sMsg);
            }

            return sMsg;
        }

        /// <summary>
        /// Stores a value given in the tag's display units into this client's Value, converted to
        /// the tag's source units. Example: with display ID 2 and source ID 3, the unit type's
        /// UnitsConversion(dNewValue, 2, 3) result is stored. Unit type 44 and matching display and
        /// source IDs store the value unchanged. Exceptions, such as an unknown TID or client ID,
        /// are caught here and not passed to the caller.
        /// </summary>
        public static void SetTagDisplayValByTID(string sTID, string sClientID, double dNewValue)
        {
            string sMsg = "";
            try
            {
                TagInEng tagInEng = m_dicTIDTagInEng[sTID];

                int nTagDataUnitTypeID = tagInEng.UnitType;
                int nTagUnitTypeID = tagInEng.UnitType;
                int nDisplayUnitsID = tagInEng.DisplayUnits;
                int nSourceUnitsID = tagInEng.SourceUnits;

                if ((nTagUnitTypeID == nTagDataUnitTypeID))
                {
                    if ((nTagUnitTypeID != 44))
                    {
                        if ((nDisplayUnitsID != nSourceUnitsID))
                        {
                            // The conversion object is looked up by unit type ID string and
                            // converts from the display unit ID to the source unit ID.
                            double dConvertedValue =
                                m_TheStaticProjInfo.theUnitsGroup.dicUnitType[nTagDataUnitTypeID.ToString()].
                                    UnitsConversion(dNewValue, nDisplayUnitsID, nSourceUnitsID);
                            tagInEng.ValueObjects[sClientID].Value = dConvertedValue;
                        }
                        else
                        {
                            tagInEng.ValueObjects[sClientID].Value = dNewValue;
                        }
                    }
                    else
                    {
                        tagInEng.ValueObjects[sClientID].Value = dNewValue;
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }


        /// <summary>
        /// Reads the file written by SaveLocalValue and writes each saved value back into the
        /// matching input tag for this client. Each non-blank line gives a name and a value. The
        /// name goes through m_dicTagNameUTID to a TID and then to a tag. Float tags go through
        /// SetTagDisplayValByTID, so the saved display value is converted back to source units;
        /// other tags get the text as is. Per-line problems are collected and logged together with
        /// any exception. The returned sPreMsg is "" unless sMsg was set, and then holds only the
        /// routine suffix.
        /// </summary>
        public static string LoadLocalValue(string sClientID, string sCliPCName)
        {
            string sMsg = "";
            string sPreMsg = "";
            string[] arrRecord;
            List<string> lstMsg = new List<string>();
            string sMsgPerLine;
            double dVal;
            TagInEng tinT = null;
            string sTIDT;
            bool bHasComma = true;

            try
            {
                string sFile;
                sFile = Path.Combine(ProjectTopDir, sCliPCName + "_TagValue.txt");

                //If file exist
                if (File.Exists(sFile))
                {
                    // GetFileContent reports failure by returning false; the file path goes into
                    // the logged message.
                    if (!(FileFolderUtils.GetFileContent(sFile, out string sData)))
                    {
                        sMsg = string.Format(Res.FailedToGetContentFromFile, sFile);
                        goto ExitLabel;
                    }

                    //Do nothing if the file is empty
                    if ((sData == ""))
                    {
                        goto ExitLabel;
                    }
                    
                    // The separator is chosen once for the whole file. A file that contains a tab
                    // is split on tabs. Otherwise, if a comma appears anywhere, every line is
                    // split on commas.
                    if (sData.IndexOf(",") < 0 || sData.IndexOf("\t") >= 0)
                    {
                        bHasComma = false;
                    }
                    else
                    {
                        bHasComma = true;
                    }

                    // Splitting with StringSplitOptions.None keeps empty lines, and the trim check
                    // below skips them.
                    arrRecord = sData.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);

                    //Parse the saved value, write them to the tag and the assigned pcdata
                    foreach(string sRecord in arrRecord)
                    {
                        sMsgPerLine = "";
                        string sTrimedRecord = sRecord.Trim();

                        if (sTrimedRecord != "")
                        {
                            string[] arrField = null;

                            if (bHasComma)
                            {
                                // In comma mode a text value that itself holds a comma is cut.
                                // Example: "TAG1,a,b" gives fields ["TAG1","a","b"] and only "a"
                                // is stored. In tab mode the line "TAG1<TAB>a,b" keeps "a,b".
                                arrField = sTrimedRecord.Split(AOLConstants.CharArrayComma);
                            }
                            else
                            {
                                arrField = sTrimedRecord.Split(AOLConstants.CharTabArray);
                            }

                            // A line with no separator, such as "TAG1", yields one field and is
                            // reported without changing any tag.
                            if ((arrField.Length < 2))
                            {
                                if ((sMsgPerLine == ""))
                                {
                                    sMsgPerLine = string.Format(Res.LineHasFewerThan2Fields, sTrimedRecord);
                                }
                                else
                                {
                                    sMsgPerLine = sMsgPerLine + "\r\n" + string.Format(Res.LineHasFewerThan2Fields, sTrimedRecord);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The name is trimmed and upper-cased before lookup. An
                                    // unknown name throws here, is reported, and the rest of the
                                    // line is skipped.
                                    sTIDT = m_dicTagNameUTID[arrField[0].Trim().ToUpper()];
                                }
                                catch
                                {
                                    if ((sMsgPerLine == ""))
                                    {
                                        sMsgPerLine = string.Format(Res.TagExistsInLocalValueFileButNotInTheRunningSystem, arrField[0].Trim());
                                    }
                                    else
                                    {
                                        sMsgPerLine = sMsgPerLine + "\r\n" + string.Format(Res.TagExistsInLocalValueFileButNotInTheRunningSystem, arrField[0].Trim());
                                    }
                                    goto NextRecordLabel;
                                }

                                try
                                {
                                    tinT = m_dicTIDTagInEng[sTIDT];
                                }
                                catch
                                {
                                    if ((sMsgPerLine == ""))
                                    {
                                        sMsgPerLine = string.Format(Res.FailedToSetTagObjectForTag, arrField[0].Trim());
                                    }
                                    else
                                    {
                                        sMsgPerLine = sMsgPerLine + "\r\n" + string.Format(Res.FailedToSetTagObjectForTag, arrField[0].Trim());
                                    }
                                }

                                // Only input tags take a loaded value; lines naming any other tag
                                // type are ignored without a message.
                                if ((tinT.TagType == TagTypeConst.Input))
                                {
                                    if ((tinT.ValueDataType == TagValueTypeEnum.FloatData))
                                    {
                                        // TryParse uses the current culture and allows leading and
                                        // trailing spaces, so the untrimmed second field still
                                        // parses. A failure reports the raw text and skips the
                                        // line.
                                        if (!double.TryParse(arrField[1], out dVal))
                                        {
                                            if ((sMsgPerLine == ""))
                                            {
                                                sMsgPerLine = string.Format(Res.FailedToConvertValueForTag, arrField[1], arrField[0].Trim());
                                            }
                                            else
                                            {
                                                sMsgPerLine = sMsgPerLine + "\r\n" + string.Format(Res.FailedToConvertValueForTag, arrField[1], arrField[0].Trim());
                                            }
                                            goto NextRecordLabel;
                                        }

                                        // The saved number is in display units; this call converts
                                        // it to source units before storing it.
                                        SetTagDisplayValByTID(sTIDT, sClientID, dVal);
                                    }
                                    // Text Tag and Digital State Tag
                                    else
                                    {
                                        // The text is stored without trimming, so spaces after the
                                        // separator become part of the value. Trailing spaces are
                                        // already gone because the whole line was trimmed.
                                        tinT.ValueObjects[sClientID].CharVal = arrField[1];
                                    }
                                }
                            }
                        }

                        // Every record ends here, whether it was skipped or handled, so its
                        // messages join the list before the next line.
                        NextRecordLabel:
                        if (sMsgPerLine != "")
                        {
                            lstMsg.Add(sMsgPerLine);
                        }
                    } // /foreach
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            ExitLabel:

            //log
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            if (sMsg.Length > 0)
            {
                // Only the routine suffix, not the error text, reaches the return value. Callers
                // learn that something failed, and the details go only to the engine log.
                sPreMsg = sPreMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            // Per-line messages follow any exception message, so one log entry covers the whole
            // load.
            if (lstMsg.Count > 0)
            {
                if ((sMsg.Length == 0))
                {
                    sMsg = string.Join("\r\n", lstMsg);
                }
                else
                {
                    sMsg = sMsg + "\r\n" + string.Join("\r\n", lstMsg);
                }
            }

            if (sMsg.Length > 0)
            {
                WriteEngineLog(sMsg);
            }

            return sPreMsg;
        }

        /// <summary>
        /// For each client, loads its real-time display first and then restores its saved values.
        /// Each step has its own empty catch, so one client's failure skips only that step and the
        /// loop goes on. LoadLocalValue's return is discarded because it logs its own messages.
        /// </summary>
        public static void LoadCliRTGUI()
        {
            string sMsg = "";

            try
            {
                foreach (IAOLClientForEngine client in m_dicClient.Values)
                {
                    //load rt display form
                    try
                    {
                        client.LoadRTGUI();
                    }
                    catch
                    {
                    }

                    //load local value
                    try
                    {
                        LoadLocalValue(client.ClientID, client.ClientName);
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// Mirror of LoadCliRTGUI. Each client's values are saved before its display is unloaded,
        /// and a failure in either step is ignored so the remaining clients are still handled.
        /// </summary>
        public static void UnloadCliRTGUI()
        {
            string sMsg = "";

            try
            {
                foreach (IAOLClientForEngine client in m_dicClient.Values)
                {
                    //save local value
                    try
                    {
                        SaveLocalValue(client.ClientID, client.ClientName);
                    }
                    catch
                    {
                    }

                    //unload rt display form
                    try
                    {
                        client.UnloadRTGUI();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// For every variable of this model that takes a source tag as input, picks the tag to
        /// read, converts the value to the variable's units, logs a run line and sets the value in
        /// the model case with a one-item batch request. nMappedVariableCount is raised before it
        /// is used as the index, so the parallel input arrays are read from index 1 up. Example:
        /// three mapped variables read indices 1, 2 and 3, and each array needs at least four
        /// elements. The first error stops the loop, and the count then includes the failing
        /// variable.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2241")]
        public static string TagValuesToCxsVariables(ref List<string> lstLineForFileOutput,
            IEngModel xModel,
            string sClientID,
            double[] arrVarValue,
            string[] arrVarCharVal,
            bool[] arrAltSourceUsed,
            bool[] arrOverrideTagUsed,
            out int nMappedVariableCount)
        {
            string sMsg = "";
            bool bIsFirstRecord = true;
            nMappedVariableCount = 0;
            ModelTypeEnum enModelType;

            try
            {
                enModelType = (ModelTypeEnum)xModel.ModelType;

                AOLVar aVar;

                // The order of m_lstVID fixes which array slot each mapped variable reads, so the
                // caller must fill the arrays in this same order.
                foreach (string sVID in m_lstVID)
                {
                    aVar = m_dicVIDVar[sVID];

                    if ((aVar.ModelID == xModel.ModelID) && aVar.HasSourceTagAsInput)
                    {
                        string sVarName = StringUtils.FromADOReadyString(aVar.Name);

                        TagInEng theCorrectedSourceTag;
                        string sTagName;

                        nMappedVariableCount = nMappedVariableCount + 1;

                        /////Handle Value string of SourceTag--DLL must have declared value and units
                        /////If mapped variable uses alternate source tag, set the value based on alt source tag,
                        /////opposed to the default source tag
                        if (arrAltSourceUsed[nMappedVariableCount])
                        {
                            // Four cases choose the tag: alt and override use the alt tag's
                            // OverrideTag, alt only uses AltSourceTag, override only uses the
                            // source tag's OverrideTag, and neither uses SourceTag. Each ID is
                            // looked up as a string key, and a missing key throws into the outer
                            // catch.
                            if (arrOverrideTagUsed[nMappedVariableCount])
                            {
                                // if to use override source
                                theCorrectedSourceTag = m_dicTIDTagInEng[m_dicTIDTagInEng[aVar.AltSourceTag.ToString()].OverrideTag.ToString()];
                            }
                            else
                            {
                                theCorrectedSourceTag = m_dicTIDTagInEng[aVar.AltSourceTag.ToString()];
                            }
                        }
                        else
                        {
                            // if not to use override source
                            if (arrOverrideTagUsed[nMappedVariableCount])
                            {
                                theCorrectedSourceTag = m_dicTIDTagInEng[m_dicTIDTagInEng[aVar.SourceTag.ToString()].OverrideTag.ToString()];
                            }
                            else
                            {
                                theCorrectedSourceTag = m_dicTIDTagInEng[aVar.SourceTag.ToString()];
                            }
                        }

                        sTagName = theCorrectedSourceTag.Name;

                        // Deal with non Real Valued variable separately. Simply send it to AM
                        if ((theCorrectedSourceTag.ValueDataType == (short)TagDataType.String))
                        {
                            // bIsFirstRecord is shared by both branches, so only the first run-log
                            // line of this call carries 1 and the model name; later lines pass 0
                            // and "".
                            if (bIsFirstRecord)
                            {
                                WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, sTagName, 0, "", "", 1, xModel.ModelName, arrVarCharVal[nMappedVariableCount]);
                                bIsFirstRecord = false;
                            }
                            else
                            {
                                WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, sTagName, 0, "", "", 0, "", arrVarCharVal[nMappedVariableCount]);
                            }

                            string sNewValue = arrVarCharVal[nMappedVariableCount];
                            // String values are sent as-is under the "value" attribute with an
                            // empty units string; no unit check or conversion applies.
                            var theBatchRequestCharVal = new AspenTech.AspenCxs.CxsBatchRequestData();
                            string sUnitInModel = "";
                            object oChangeTo = sNewValue;

                            theBatchRequestCharVal.AddRequest(sVarName, "value", sUnitInModel, oChangeTo);

                            try
                            {
                                // A failed set records the variable, value and units and skips all
                                // remaining variables.
                                xModel.CxsCase.BatchSet(theBatchRequestCharVal);
                            }
                            catch (Exception ex)
                            {
                                sMsg = Res.ErrorEncounteredWhileSettingValueForAVariable
                                    + "\r\n"
                                    + string.Format(Res.VariableNameArg, sVarName)
                                    + "\r\n"
                                    + string.Format(Res.ValueArg, oChangeTo.ToString())
                                    + "\r\n"
                                    + string.Format(Res.UOM2, sUnitInModel)
                                    + "\r\n"
                                    + ex.Message + "\r\n"
                                    + ex.StackTrace;

                                goto ExitLabel;
                            }
                        }
                        // This is a real types variable
                        else
                        {
                            double dValueInSourceTagUnits;
                            double dValueInNewUnits;
                            int nSourceTagUnitTypeID = theCorrectedSourceTag.UnitType;
                            int nVariableUnitTypeID = aVar.VarUnitsType;

                            // Check that the variable maps to a tag with a different PET first
                            if ((nVariableUnitTypeID != nSourceTagUnitTypeID))
                            {
                                // A unit-type mismatch aborts the whole call rather than skipping
                                // this variable.
                                sMsg = string.Format(Res.ErrorEncounteredWhileRunning, xModel.ModelName)
                                    + "\r\n" + string.Format(Res.PhysicalTypeMismatchBetweenVariable, sVarName)
                                    + "\r\n" + string.Format(Res.AndTag, theCorrectedSourceTag.Name);

                                goto ExitLabel;
                            }

                            int nTagUnitID = theCorrectedSourceTag.SourceUnits;
                            int nVarUnitID = aVar.VariableUnits;

                            // The two unit strings come from the variable's unit type and unit ID,
                            // not from the tag's units, and are passed to WriteRunLog as its two
                            // unit arguments.
                            sMsg = GetUnitNames(nVariableUnitTypeID, nVarUnitID, out string sTagUName, out string sVarUName);
                            if(!string.IsNullOrEmpty(sMsg))
                            {
                                goto ExitLabel;
                            }

                            // Unit type 44 is never converted; for other types the value is
                            // converted only when the tag and variable unit IDs differ.
                            if ((nVariableUnitTypeID != 44))
                            {
                                if ((nTagUnitID != nVarUnitID))
                                {
                                    //we need to convert the value to the variable's unit before setting them in
                                    //the AU
                                    dValueInSourceTagUnits = 
                                        m_TheStaticProjInfo.theUnitsGroup.dicUnitType[nSourceTagUnitTypeID.ToString()].UnitsConversion(
                                        arrVarValue[nMappedVariableCount], nTagUnitID, nVarUnitID);

                                    if (bIsFirstRecord)
                                    {
                                        WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, dValueInSourceTagUnits, sTagUName, sVarUName, 1, xModel.ModelName);
                                        bIsFirstRecord = false;
                                    }
                                    else
                                    {
                                        WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, dValueInSourceTagUnits, sTagUName, sVarUName);
                                    }
                                    dValueInNewUnits = dValueInSourceTagUnits;
                                }
                                else
                                {
                                    if (bIsFirstRecord)
                                    {
                                        WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, arrVarValue[nMappedVariableCount], sTagUName, sVarUName, 1, xModel.ModelName);
                                        bIsFirstRecord = false;
                                    }
                                    else
                                    {
                                        WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, arrVarValue[nMappedVariableCount], sTagUName, sVarUName);
                                    }

                                    // they're already the same
                                    dValueInSourceTagUnits = arrVarValue[nMappedVariableCount];
                                    dValueInNewUnits = dValueInSourceTagUnits;
                                }
                            }
                            else
                            {
                                if (bIsFirstRecord)
                                {
                                    WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, arrVarValue[nMappedVariableCount], sTagUName, sVarUName, 1, xModel.ModelName);
                                    bIsFirstRecord = false;
                                }
                                else
                                {
                                    WriteRunLog(ref lstLineForFileOutput, sClientID, sVarName, theCorrectedSourceTag.Name, arrVarValue[nMappedVariableCount], sTagUName, sVarUName);
                                }

                                // they're already the same
                                dValueInSourceTagUnits = arrVarValue[nMappedVariableCount];
                                dValueInNewUnits = dValueInSourceTagUnits;
                            }

                            var theBatchRequestRealVal = new AspenTech.AspenCxs.CxsBatchRequestData();
                            string sUnitInModel = "";
                            sMsg = m_TheStaticProjInfo.theUnitsGroup.GetUNameByIDs(enModelType, nVariableUnitTypeID, nVarUnitID, out sUnitInModel);
                            if(!string.IsNullOrEmpty(sMsg))
                            {
                                goto ExitLabel;
                            }
                            // The units sent with the request are the variable's own UnitsInModel
                            // string.
                            sUnitInModel = aVar.UnitsInModel;

                            // If we are dealing with a none unit type, no UOM means to use the model's UOM id which is None
                            if ((nVarUnitID == 554))
                            {
                                // For ACM, AspenDynamics and AspenAdsim models, unit 554 sends an
                                // empty units string; other model types keep UnitsInModel.
                                if ((enModelType == ModelTypeEnum.ACM) || ((enModelType == ModelTypeEnum.AspenDynamics) || (enModelType == ModelTypeEnum.AspenAdsim)))
                                {
                                    sUnitInModel = "";
                                }
                            }

                            // The round trip through float and its current-culture string limits
                            // the value to single precision, about seven significant digits.
                            // Example: 100.000000001 becomes 100.
                            float fConvertedValue = ((float)dValueInNewUnits);
                            dValueInNewUnits = double.Parse(fConvertedValue.ToString());

                            //pass the variable and value to AU through the COM object
                            theBatchRequestRealVal.AddRequest(sVarName, "value", sUnitInModel, dValueInNewUnits);
                            try
                            {
                                // Each real variable is set in its own BatchSet call on the
                                // model's case.
                                xModel.CxsCase.BatchSet(theBatchRequestRealVal);
                            }
                            catch (Exception ex)
                            {
                                sMsg = Res.ErrorEncounteredWhileSettingValueForAVariable
                                    + "\r\n"
                                    + string.Format(Res.VariableNameArg, sVarName)
                                    + "\r\n"
                                    + string.Format(Res.ValueArg, dValueInNewUnits.ToString())
                                    + "\r\n"
                                    + string.Format(Res.UOM2, sUnitInModel)
                                    + "\r\n"
                                    + ex.Message + "\r\n"
                                    + ex.StackTrace;

                                goto ExitLabel;
                            }
                        } // /if (real tag)
                    } // /if (mappedvar)
                } // /foreach
            }
            catch (Exception ex)
            {
                // Unexpected failures, such as a missing dictionary key or an input array shorter
                // than the mapped count, end the loop here with the remaining variables unset.
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            ExitLabel:
            if (sMsg != "")
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sMsg;
        }

    }
}
