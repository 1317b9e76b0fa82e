/*
 * Copies marked blocks out of model journal files into output files, and wraps the helpers that
 * record and stop engine processes through PID files. AddJournal picks block markers from the
 * output type, keeps the lines between a start and an end marker, and writes them for the model or
 * for each top-level subflowsheet. The process wrappers forward to ATProcessInfo, AppUtils and
 * ModelUtils and turn exceptions into error text. That text is logged to the engine log only when
 * m_MessageLevel is at least 3. The PID-file methods return error text instead: CreatePIDFile
 * starts a file holding one space, AddPIDToPIDFile appends PIDs, and DeleteProcessInPIDFile
 * terminates the listed PIDs and keeps only those it failed to stop.
 */
using AOLServiceDLL;
using AOLUtils;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {

        /// <summary>
        /// Reads a journal file and writes the lines found between block markers to an output file.
        /// ostat is set to -1 when an input journal is missing or cannot be read, and stays 0
        /// otherwise. A+ models use one journal and one output file. RTO 3G and 4G models use one
        /// pair per top-level subflowsheet, named by inserting an underscore and the subflowsheet
        /// name before the extension. Error text set along the way is logged by the finally block,
        /// including on early returns.
        /// </summary>
        public static void AddJournal(IEngModel xModel, String sModelPath, String sOpenFlag, String sInputFileName,
            String sOutputFileName, Int16 iOutputType, out Int32 ostat)
        {
            String sErrorDescription = "";
            String SubModelFileName = "", sResolvedFileName, sResolvedPathFileName;
            String sSubExt = "", sInputText, sInputLine;
            String sInputLineAdj = "";
            String sPathSubFileName = "";
            String sPathSubOutputFileName = "";
            String sOutputPathFileName = "";
            String sOutputFileNameBase = "";
            String sOutputText = "";

            String[] sInputTextLine;

            String sBlockStart = "", sBlockEnd = "", sBlockStartNoSpace = "", sBlockEndNoSpace = "";
            List<String> lstLines = null;

            Int16 iMode;

            ostat = 0;

            try
            {
                // first figure out the resulting file location and name
                sPathSubFileName = "";
                String sInputFileNameBase = "";
                String sInputFileType = "";
                String ssName = "";

                sInputText = "";
                // An empty input name ends the call with ostat 0 and nothing written.
                if (sInputFileName == "")
                {
                    return;
                }

                if (xModel.IsAPlusModel)
                {
                    // The joined path is lowercased, so the existence check and the later journal
                    // read both use the lowercased form.
                    SubModelFileName = Path.Combine(sModelPath, sInputFileName).ToLower();
                    if (!File.Exists(SubModelFileName))
                    {
                        ostat = -1;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(AOLLocalization.Properties.Resources.InputFileDoesNotExist, SubModelFileName),
                            true);
                        return;
                    }
                }
                else if ((ModelTypeEnum)xModel.ModelType == ModelTypeEnum.RTO_3G || (ModelTypeEnum)xModel.ModelType == ModelTypeEnum.RTO_4G)
                {
                    sInputFileNameBase = Path.GetFileNameWithoutExtension(sInputFileName);
                    sInputFileType = Path.GetExtension(sInputFileName);
                    // Every subflowsheet journal must exist before any output is written, and the
                    // first missing one stops the call with ostat -1. Example: input journal.txt
                    // and subflowsheet FS1 give journal_FS1.txt under sModelPath, which is then
                    // lowercased to journal_fs1.txt.
                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        ssName = sInputFileNameBase + "_" + xModel.HEOTopLevelSubflowsheetList[i] + sInputFileType;
                        sPathSubFileName = Path.Combine(sModelPath, ssName).ToLower();
                        if (!File.Exists(sPathSubFileName))
                        {
                            ostat = -1;
                            MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Format(AOLLocalization.Properties.Resources.InputFileDoesNotExist, sPathSubFileName), true);
                            return;
                        }
                    }
                }

                // With no output name the method only checks that the inputs exist and returns
                // without writing.
                if (sOutputFileName != "")
                {
                    // get the output file name
                    sOutputPathFileName = Path.Combine(sModelPath, sOutputFileName).ToLower();

                    // further process iOutputType to other variable that signal type of output record
                    // sBlockStart and sBlockEnd are the record headers and tailers for the output record at journal file
                    if (iOutputType == (Int16)ECOutputType.Performance)
                    {
                        // Each output type has its own marker pair. Lines are later matched by
                        // prefix, so the plain pair used for any other type also matches the typed
                        // markers and collects the contents of every block.
                        sBlockStart = "//{{APO-PD";
                        sBlockEnd = "//}}APO-PD";
                    }
                    else if (iOutputType == (Int16)ECOutputType.Properties)
                    {
                        sBlockStart = "//{{APO-PP";
                        sBlockEnd = "//}}APO-PP";
                    }
                    else if (iOutputType == (Int16)ECOutputType.FlowsheetVariables)
                    {
                        sBlockStart = "//{{APO-PV";
                        sBlockEnd = "//}}APO-PV";
                    }
                    else
                    {
                        sBlockStart = "//{{APO";
                        sBlockEnd = "//}}APO";
                    }
                    // In the loop, we add the output record one by one in the for-loop below
                    sBlockStartNoSpace = sBlockStart.Replace(" ", "");
                    // Journal lines are compared with all spaces removed, so a marker line written
                    // as // {{APO-PD with inner spaces still matches.
                    sBlockEndNoSpace = sBlockEnd.Replace(" ", "");

                    // Models that are neither A+ nor RTO 3G/4G get markers chosen here, but no
                    // file is read or written for them.
                    if (xModel.IsAPlusModel)
                    {
                        // iMode is 1 inside a block and 0 outside it. It starts at 0, so lines
                        // before the first start marker are ignored.
                        iMode = 0;
                        // Only w and a are accepted. w starts from empty output text, and a starts
                        // from the existing output file content. Any other flag records an error,
                        // logged in finally, and returns without writing.
                        if (sOpenFlag == "w")
                        {
                            // overwrite mode; do nothing
                        }
                        else if (sOpenFlag == "a")
                        {
                            // append mode; get the current content of the output file
                            if (File.Exists(sOutputPathFileName))
                            {
                                // If the existing content cannot be read, the failure is only
                                // logged and processing goes on.
                                if (!FileFolderUtils.GetFileContentWithEncoding(sOutputPathFileName, Encoding.Default, out sOutputText))
                                {
                                    MessageUtils.LogMessageToEngineLog(m_fnEngine, "Routine: AddJournal.  " +
                                        String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveFileContentBeforeAppending, sOutputPathFileName));
                                }
                            }
                        }
                        else
                        {
                            sErrorDescription = String.Format(AOLLocalization.Properties.Resources.WrongOpenModeForOutputFile, sOpenFlag, sOutputPathFileName);
                            return;
                        }
                        // get journal file content
                        if (!FileFolderUtils.GetFileContentWithEncoding(SubModelFileName, Encoding.Default, out sInputText))
                        {
                            // When the journal cannot be read, the output file is left untouched.
                            ostat = -1;
                            sErrorDescription = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInputFileContent,
                                 SubModelFileName);
                            return;
                        }
                        // An empty journal still leaves an output file: a new empty one, or in
                        // append mode the existing text written back unchanged.
                        if (sInputText == "")
                        {
                            if (sOutputText == "")
                            {
                                sErrorDescription = FileFolderUtils.CreateTextFile(sOutputPathFileName);
                                return;
                            }
                            else
                            {
                                sResolvedPathFileName = sOutputText;
                                sErrorDescription = FileFolderUtils.PutFileContentWithEncoding(sOutputPathFileName, Encoding.Default, sResolvedPathFileName);
                                return;
                            }
                        }
                        // Splitting keeps empty entries, but the checks below skip blank and
                        // whitespace-only lines, so blank lines inside a block never reach the
                        // output.
                        sInputTextLine = sInputText.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);
                        lstLines = new List<string>();
                        for (int i = 0; i < sInputTextLine.Length; ++i)
                        {
                            sInputLine = sInputTextLine[i];
                            if (sInputLine == "")
                            {
                                continue;
                            }
                            // The trimmed, space-free copy is used only for marker matching. The
                            // stored line is the original, so its indentation and inner spaces are
                            // kept.
                            sInputLineAdj = sInputLine.Trim();
                            if (sInputLineAdj == "")
                            {
                                continue;
                            }
                            sInputLineAdj = sInputLineAdj.Replace(" ", "");
                            if (sInputLineAdj == "")
                            {
                                continue;
                            }
                            // A start marker line turns block mode on and is not stored itself. A
                            // second start line before an end line just keeps the mode on, since
                            // blocks are not nested.
                            if (sInputLineAdj.StartsWith(sBlockStartNoSpace, StringComparison.InvariantCulture))
                            {
                                iMode = 1;
                            }
                            else
                            {
                                // An end marker resets iMode before the test below, so the end
                                // line is not stored either. Example with Performance: //{{APO-PD,
                                // A=1, "  B = 2", //}}APO-PD yields the two lines A=1 and "  B =
                                // 2".
                                if (sInputLineAdj.StartsWith(sBlockEndNoSpace, StringComparison.InvariantCulture))
                                {
                                    iMode = 0;
                                }
                                if (iMode != 0)
                                {
                                    lstLines.Add(sInputLine);
                                }
                            }
                        }
                        // Collected lines are joined with CRLF. In append mode they go after the
                        // old text with one CRLF between them, so appending X to existing Y gives
                        // Y, CRLF, X.
                        if (lstLines.Count > 0)
                        {
                            if (sOutputText != "")
                            {
                                sOutputText = sOutputText + "\r\n";
                            }
                            sResolvedPathFileName = sOutputText + String.Join("\r\n", lstLines);
                            sErrorDescription =
                                    FileFolderUtils.PutFileContentWithEncoding(sOutputPathFileName, Encoding.Default, sResolvedPathFileName);
                        }
                        else if (!(sOpenFlag == "a" && File.Exists(sOutputPathFileName)))
                        {
                            // No marked lines were found, so this creates an empty output file,
                            // unless an existing file is being appended to, which is left as it is.
                            sErrorDescription = FileFolderUtils.CreateTextFile(sOutputPathFileName);
                        }
                        return;
                    }
                    else if ((ModelTypeEnum)xModel.ModelType == ModelTypeEnum.RTO_3G || (ModelTypeEnum)xModel.ModelType == ModelTypeEnum.RTO_4G)
                    {
                        // Output names follow the same rule as the inputs: the base name, an
                        // underscore and the subflowsheet name, then the extension.
                        sOutputFileNameBase = Path.GetFileNameWithoutExtension(sOutputFileName);
                        sSubExt = Path.GetExtension(sOutputFileName);
                        for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                        {
                            // sInputFileNameBase and sInputFileType were filled by the existence
                            // check above, which ran for the same model type.
                            ssName = sInputFileNameBase + "_" + xModel.HEOTopLevelSubflowsheetList[i] + sInputFileType;
                            sPathSubFileName = Path.Combine(sModelPath, ssName).ToLower();
                            sResolvedFileName = sOutputFileNameBase + "_" + xModel.HEOTopLevelSubflowsheetList[i] + sSubExt;
                            sPathSubOutputFileName = Path.Combine(sModelPath, sResolvedFileName).ToLower();
                            // The collected lines, output text and block mode are reset for each
                            // subflowsheet, so nothing carries over from one output file to the
                            // next.
                            lstLines = new List<string>();
                            sOutputText = "";

                            iMode = 0;

                            if (sOpenFlag == "w")
                            {
                                // overwrite mode; do nothing
                            }
                            else if (sOpenFlag == "a")
                            {
                                // append mode; get the current content of the output file
                                if (File.Exists(sPathSubOutputFileName))
                                {
                                    // In append mode each subflowsheet output file is read
                                    // separately, and a read failure is only logged.
                                    if (!FileFolderUtils.GetFileContentWithEncoding(sPathSubOutputFileName, Encoding.Default, out sOutputText))
                                    {
                                        MessageUtils.LogMessageToEngineLog(m_fnEngine, "Routine: AddJournal.  " +
                                            String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveFileContentBeforeAppending, sPathSubOutputFileName));
                                    }
                                }
                            }
                            else
                            {
                                sErrorDescription = String.Format(AOLLocalization.Properties.Resources.WrongOpenModeForOutputFile, sOpenFlag, sPathSubOutputFileName);
                                return;
                            }
                            // get journal file content
                            if (!FileFolderUtils.GetFileContentWithEncoding(sPathSubFileName, Encoding.Default, out sInputText))
                            {
                                ostat = -1;
                                sErrorDescription = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInputFileContent,
                                     sPathSubFileName);
                                return;
                            }
                            // An empty subflowsheet journal produces an empty file, or rewrites
                            // the existing append text, and then the call returns.
                            if (sInputText == "")
                            {
                                if (sOutputText == "")
                                {
                                    // There's nothing for the current block in the journal, so we create an empty file
                                    sErrorDescription = FileFolderUtils.CreateTextFile(sPathSubOutputFileName);
                                    return;
                                }
                                else
                                {
                                    sResolvedPathFileName = sOutputText;
                                    sErrorDescription = FileFolderUtils.PutFileContentWithEncoding(sPathSubOutputFileName, Encoding.Default, sResolvedPathFileName);
                                    return;
                                }
                            }
                            sInputTextLine = sInputText.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);
                            lstLines.Clear();
                            for (int j = 0; j < sInputTextLine.Length; ++j)
                            {
                                sInputLine = sInputTextLine[j];
                                if (sInputLine == "")
                                {
                                    continue;
                                }
                                sInputLineAdj = sInputLine.Trim();
                                if (sInputLineAdj == "")
                                {
                                    continue;
                                }
                                sInputLineAdj = sInputLineAdj.Replace(" ", "");
                                if (sInputLineAdj == "")
                                {
                                    continue;
                                }
                                // Marker matching here follows the same rules as the A+ branch:
                                // start and end lines are not stored, and only the original lines
                                // inside a block are kept.
                                if (sInputLineAdj.StartsWith(sBlockStartNoSpace, StringComparison.InvariantCulture))
                                {
                                    iMode = 1;
                                }
                                else
                                {
                                    if (sInputLineAdj.StartsWith(sBlockEndNoSpace, StringComparison.InvariantCulture))
                                    {
                                        iMode = 0;
                                    }
                                    if (iMode != 0)
                                    {
                                        lstLines.Add(sInputLine);
                                    }
                                }
                            }
                            if (lstLines.Count > 0)
                            {
                                if (sOutputText != "")
                                {
                                    sOutputText = sOutputText + "\r\n";
                                }
                                sResolvedPathFileName = sOutputText + String.Join("\r\n", lstLines);
                                sErrorDescription = FileFolderUtils.PutFileContentWithEncoding(sPathSubOutputFileName, Encoding.Default, sResolvedPathFileName);
                                // A write failure ends the loop, so later subflowsheets are not
                                // processed. The error is logged in finally.
                                if (sErrorDescription != "")
                                {
                                    return;
                                }
                            }
                            else if (!(sOpenFlag == "a" && File.Exists(sPathSubOutputFileName)))
                            {
                                // As in the A+ branch, finding no block lines creates an empty
                                // file, unless an existing file is being appended to.
                                sErrorDescription = FileFolderUtils.CreateTextFile(sPathSubOutputFileName);
                                if (sErrorDescription != "")
                                {
                                    return;
                                }
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message and stack trace become the error text logged in finally.
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            finally
            {
                // finally runs on every return above, so error text set before an early return is
                // logged here with the routine name appended.
                if (sErrorDescription.Length > 0)
                {
                    sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Forwards to ATProcessInfo.GeneratePIDFile and passes its path back through
        /// sFilePathName, which starts empty. Errors, including exceptions, are logged only when
        /// m_MessageLevel is 3 or higher and are otherwise dropped. Nothing is returned to the
        /// caller.
        /// </summary>
        public static void GeneratePIDFile(
            String sModelName,
            ModelTypeEnum iModelType,
            APlusRunType iAPlusRunType,
            Boolean bIsBefore,
            out String sFilePathName)
        {
            String sErrorDescription = "";
            sFilePathName = "";

            try
            {
                sErrorDescription = ATProcessInfo.GeneratePIDFile(
                    sModelName,
                    iModelType,
                    iAPlusRunType,
                    bIsBefore,
                    out sFilePathName);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Forwards the before and after PID files to ATProcessInfo.DiffProcessFiles, which fills a
        /// dictionary with Int32 keys. The dictionary is set to an empty one before the call, and
        /// errors follow the same level-3 logging rule as GeneratePIDFile.
        /// </summary>
        public static void DiffProcessFiles(
            String sProcessUserNameIn,
            String sModelNameIn,
            String sFilePathNameBefore,
            String sFilePathNameAfter,
            ModelTypeEnum iModelType,
            APlusRunType iAPlusRunType,
            out Dictionary<Int32, ATProcessInfo> dicATProcessInfo)
        {
            String sErrorDescription = "";
            dicATProcessInfo = new Dictionary<Int32, ATProcessInfo>();
            try
            {
                sErrorDescription = ATProcessInfo.DiffProcessFiles(
                    sProcessUserNameIn,
                    sModelNameIn,
                    sFilePathNameBefore,
                    sFilePathNameAfter,
                    iModelType,
                    iAPlusRunType,
                    out dicATProcessInfo);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Lists processes with ModelTypeEnum.None and APlusRunType.None. It then passes them, with
        /// an empty model name and the given user, to ATProcessInfo.DeleteProcessesInPIDFile for
        /// the online model PID file. If the list cannot be obtained, no deletion is tried. The
        /// collected messages are discarded, and only error text is logged, at message level 3 or
        /// higher.
        /// </summary>
        public static void DeleteAllModelProcesses(String sProcessUserName)
        {
            String sErrorDescription = "";
            String sCurPathFileName;
            Dictionary<String, String> dicAPlusProcess;
            List<String> lstMsg;

            try
            {
                sCurPathFileName = ATProcessInfo.GetOnlineModelPIDFilePathName();
                sErrorDescription = ATProcessInfo.GetModelProcessList(
                    ModelTypeEnum.None,
                    APlusRunType.None,
                    out dicAPlusProcess);
                // A failed listing keeps its error text so it is logged below.
                if (sErrorDescription.Length > 0)
                {
                    // do nothing
                }
                else
                {
                    lstMsg = new List<string>();
                    sErrorDescription = ATProcessInfo.DeleteProcessesInPIDFile(
                        sCurPathFileName,
                        dicAPlusProcess,
                        "",
                        sProcessUserName,
                        ref lstMsg);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Cleans processes tied to the model file path first. It then lists processes of the given
        /// model and run type and deletes those recorded in the online model PID file for
        /// sModelName under the static m_ProcessUserName. Messages from both steps are discarded.
        /// Error text is logged only at message level 3 or higher, and an exception in the first
        /// step skips the second.
        /// </summary>
        public static void DeleteModelProcesses(
            String sModelPathName,
            String sModelName,
            ModelTypeEnum iModelType,
            APlusRunType iAPlusRunType,
            Boolean bRunInRTOMode)
        {
            String sErrorDescription = "";
            String sCurPathFileName;
            Dictionary<String, String> dicAPlusProcess;

            try
            {
                List<String> lstMsg;
                ModelUtils.CleanModelProcessesByModelFilePathName(sModelPathName, iModelType, out lstMsg);

                sCurPathFileName = ATProcessInfo.GetOnlineModelPIDFilePathName();
                sErrorDescription = ATProcessInfo.GetModelProcessList(
                    iModelType,
                    iAPlusRunType,
                    out dicAPlusProcess);
                if (sErrorDescription == "")
                {
                    lstMsg = new List<string>();
                    sErrorDescription = ATProcessInfo.DeleteProcessesInPIDFile(
                        sCurPathFileName,
                        dicAPlusProcess,
                        sModelName,
                        m_ProcessUserName,
                        ref lstMsg);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Passes the dictionary to ATProcessInfo.AddProcessInfoToFile. Errors are logged only at
        /// message level 3 or higher.
        /// </summary>
        public static void AddProcessInfoToFile(Dictionary<Int32, ATProcessInfo> dicATProcessInfo)
        {
            String sErrorDescription = "";
            try
            {
                sErrorDescription = ATProcessInfo.AddProcessInfoToFile(dicATProcessInfo);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Looks up the process name for a model and run type through AppUtils. sProcessName starts
        /// empty, and errors follow the same level-3 logging rule.
        /// </summary>
        public static void GetModelProcessName(ModelTypeEnum iModelType, APlusRunType iAPlusRunType, out String sProcessName)
        {
            String sErrorDescription = "";
            sProcessName = "";
            try
            {
                sErrorDescription = AppUtils.GetModelProcessName(iModelType, iAPlusRunType, out sProcessName);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Removes every entry whose ProcessName matches sProcessName, ignoring case. A null or
        /// empty dictionary is left as it is.
        /// </summary>
        public static void RemoveProcessByProcessName(ref Dictionary<Int32, ATProcessInfo> dicATProcessInfo, String sProcessName)
        {
            // remove a process from the dictionary
            String sErrorDescription = "";
            List<Int32> lstPID = null;

            try
            {
                if (dicATProcessInfo == null)
                {
                    // goto L1 jumps to the logging step, where an empty error text means nothing
                    // is logged.
                    goto L1;
                }
                if (dicATProcessInfo.Count == 0)
                {
                    goto L1;
                }
                // Matching PIDs are gathered first and removed after the loop, because removing
                // from a Dictionary while enumerating its Values throws InvalidOperationException.
                lstPID = new List<Int32>();
                foreach (ATProcessInfo tmpATProcessInfo in dicATProcessInfo.Values)
                {
                    if (String.Compare(sProcessName, tmpATProcessInfo.ProcessName, true) == 0)
                    {
                        lstPID.Add(tmpATProcessInfo.PID);
                    }
                }
                foreach (Int32 iPID in lstPID)
                {
                    // Entries are removed by their PID value, so this relies on each key being
                    // equal to the PID of its entry.
                    dicATProcessInfo.Remove(iPID);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
        L1:
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                if (m_MessageLevel >= 3)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrorDescription, true);
                }
            }
        }

        /// <summary>
        /// Terminates every PID listed in the online model PID file. It rewrites the file with only
        /// the PIDs whose termination reported an error, and deletes it when none did. Progress and
        /// failures go to lstMessage, each message followed by the routine name. The returned text
        /// is non-empty only for a write, delete or unexpected failure.
        /// </summary>
        public static String DeleteProcessInPIDFile(
            String sProjectOnlineFolder,
            String sModelName,
            ModelTypeEnum iModelType,
            out List<String> lstMessage)
        {
            String sCurPathFileName;
            String sPIDFileContent;
            String[] sPIDList;
            String sPIDText;
            Int32 iPID;
            String sErrorDescription = "";
            List<String> lstPIDOutput = new List<string>();
            lstMessage = new List<string>();

            try
            {
                // Simply delete all processes in the PID file.
                sCurPathFileName = ATProcessInfo.GetOnlineModelPIDFilePathName();
                // Get PID list
                if (!File.Exists(sCurPathFileName))
                {
                    // A missing file is not an error: a message is added and an empty string is
                    // returned.
                    lstMessage.Add(String.Format(AOLLocalization.Properties.Resources.FileDoesNotExist,
                        sCurPathFileName) + " So, no process to be deleted.");
                    lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    goto L1;
                }
                if (!FileFolderUtils.GetFileContent(sCurPathFileName, out sPIDFileContent))
                {
                    lstMessage.Add("Failed to get file content from file (" + sCurPathFileName + ").  So, no process to be deleted.");
                    lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    goto L1;
                }
                // The content is trimmed first, so a file holding only the single space written by
                // CreatePIDFile ends here, with nothing to do and no message.
                sPIDFileContent = sPIDFileContent.Trim();
                if (sPIDFileContent.Length == 0)
                {
                    goto L1;
                }
                // Lines are split on the newline characters with empty entries dropped, and each
                // line is trimmed again, so CRLF endings and indentation do not disturb parsing.
                sPIDList = sPIDFileContent.Split(AOLConstants.CharArrayNewLine, StringSplitOptions.RemoveEmptyEntries);
                if (sPIDList.Length == 0)
                {
                    goto L1;
                }
                foreach (String strPID in sPIDList)
                {
                    sPIDText = strPID.Trim();
                    if (sPIDText.Length == 0) { continue; }
                    // A line that is not an integer is reported and skipped. Since only failed
                    // terminations are written back, such a line is dropped from the file.
                    if (!Int32.TryParse(sPIDText, out iPID))
                    {
                        lstMessage.Add("PID string (" + sPIDText + ") cannot be parsed as an integer in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                        continue;
                    }
                    Boolean bKilled = false;
                    sErrorDescription = AppUtils.TerminateAnAOLProcess(iPID, out bKilled);
                    if (sErrorDescription.Length > 0)
                    {
                        lstMessage.Add(sErrorDescription);
                        lstMessage.Add("Error encountered while trying to terminate process (" + sPIDText + ") in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                        sErrorDescription = "";
                        lstPIDOutput.Add(sPIDText);
                    }
                    else
                    {
                        lstMessage.Add("Process (" + sPIDText + ") has been successfully termianted in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    }
                    // Only PIDs that failed to terminate are written back. When none failed the
                    // file is deleted, after first being overwritten with a single space.
                }
                if (lstPIDOutput.Count > 0)
                {
                    sPIDFileContent = String.Join("\r\n", lstPIDOutput);
                    sErrorDescription = FileFolderUtils.PutFileContent(sCurPathFileName, sPIDFileContent);
                }
                else
                {
                    // If File.Delete then throws, the file is left holding only this space, which
                    // later reads treat as holding no PIDs.
                    sPIDFileContent = " ";
                    sErrorDescription = FileFolderUtils.PutFileContent(sCurPathFileName, sPIDFileContent);
                    File.Delete(sCurPathFileName);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }

        L1:
            if (lstPIDOutput != null)
            {
                lstPIDOutput.Clear();
                lstPIDOutput = null;
            }
            // The routine name is appended to the returned error. These PID-file methods leave
            // logging to their callers.
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorDescription;
        }

        /// <summary>
        /// Same procedure as the overload above, but for the PID file at sPathFileName. Messages
        /// are appended to the caller's list instead of a new one.
        /// </summary>
        public static String DeleteProcessInPIDFile(
            String sPathFileName,
            ref List<String> lstMessage)
        {
            String sErrorDescription = "";
            String sPIDFileContent;
            String[] sPIDList;
            String sPIDText;
            Int32 iPID;
            List<String> lstPIDOutput = new List<string>();
            // Simply delete all processes in the PID file.
            try
            {
                // Get PID list
                if (!File.Exists(sPathFileName))
                {
                    lstMessage.Add(String.Format(AOLLocalization.Properties.Resources.FileDoesNotExist,
                        sPathFileName) + " So, no process to be deleted.");
                    lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    goto L1;
                }
                if (!FileFolderUtils.GetFileContent(sPathFileName, out sPIDFileContent))
                {
                    lstMessage.Add("Failed to get file content from file (" + sPathFileName + ").  So, no process to be deleted.");
                    lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    goto L1;
                }
                sPIDFileContent = sPIDFileContent.Trim();
                if (sPIDFileContent.Length == 0)
                {
                    goto L1;
                }
                sPIDList = sPIDFileContent.Split(AOLConstants.CharArrayNewLine, StringSplitOptions.RemoveEmptyEntries);
                if (sPIDList.Length == 0)
                {
                    goto L1;
                }
                foreach (String strPID in sPIDList)
                {
                    sPIDText = strPID.Trim();
                    if (sPIDText.Length == 0) { continue; }
                    if (!Int32.TryParse(sPIDText, out iPID))
                    {
                        lstMessage.Add("PID string (" + sPIDText + ") cannot be parsed as an integer in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                        continue;
                    }
                    Boolean bKilled = false;
                    sErrorDescription = AppUtils.TerminateAnAOLProcess(iPID, out bKilled);
                    if (sErrorDescription.Length > 0)
                    {
                        lstMessage.Add(sErrorDescription);
                        lstMessage.Add("Error encountered while trying to terminate process (" + sPIDText + ") in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                        sErrorDescription = "";
                        lstPIDOutput.Add(sPIDText);
                    }
                    else
                    {
                        lstMessage.Add("Process (" + sPIDText + ") has been successfully termianted in the following method:");
                        lstMessage.Add(MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                    }
                }
                // Same write-back rule as above: failed PIDs are joined with CRLF, and an empty
                // result deletes the file.
                if (lstPIDOutput.Count > 0)
                {
                    sPIDFileContent = String.Join("\r\n", lstPIDOutput);
                    sErrorDescription = FileFolderUtils.PutFileContent(sPathFileName, sPIDFileContent);
                }
                else
                {
                    sPIDFileContent = " ";
                    sErrorDescription = FileFolderUtils.PutFileContent(sPathFileName, sPIDFileContent);
                    File.Delete(sPathFileName);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }

        L1:
            if (lstPIDOutput != null)
            {
                lstPIDOutput.Clear();
                lstPIDOutput = null;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorDescription;
        }

        /// <summary>
        /// Appends one PID as a line to the file. File.AppendAllLines creates the file if it is
        /// missing and ends the line with a newline, so repeated calls give one PID per line for
        /// DeleteProcessInPIDFile to split.
        /// </summary>
        public static String AddPIDToPIDFile(String sPathFileName, Int32 iPID)
        {
            String sErrorDescription = "";
            List<String> lstPIDOutput = null;
            // Add the current PID
            try
            {
                // A PID of 0 is refused: a resource message is returned as the error and nothing
                // is written.
                if (iPID == 0)
                {
                    sErrorDescription = AOLLocalization.Properties.Resources.PIDIsZeroAndWillNotBeAdded;
                    goto L1;
                }
                lstPIDOutput = new List<string>();
                lstPIDOutput.Add(iPID.ToString());
                File.AppendAllLines(sPathFileName, lstPIDOutput, Encoding.Default);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
        L1:
            if (lstPIDOutput != null)
            {
                lstPIDOutput.Clear();
                lstPIDOutput = null;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorDescription;
        }

        /// <summary>
        /// Deletes sFolder combined with sPIDFileName if it exists. A missing file is not an error,
        /// and a failed delete is returned as text with the routine name.
        /// </summary>
        public static String DeletePIDFile(
            String sFolder,
            String sPIDFileName)
        {
            String sErrorDescription = "";
            // Delete any PID working files
            try
            {
                // delete any possible carry-over PID files
                String sPathFileName = Path.Combine(sFolder, sPIDFileName);
                if (File.Exists(sPathFileName))
                {
                    File.Delete(sPathFileName);
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace; ;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorDescription;
        }

        /// <summary>
        /// Removes any earlier file of that name, then writes a file holding one space. This gives
        /// an existing but blank PID file that AddPIDToPIDFile appends to and that
        /// DeleteProcessInPIDFile reads as holding no PIDs.
        /// </summary>
        public static String CreatePIDFile(
            String sFolder,
            String sPIDFileName)
        {
            String sErrorDescription = "";
            // Create PID file
            try
            {
                // delete any possible carry-over PID files
                DeletePIDFile(sFolder, sPIDFileName);

                // Create the occupied PID file
                String sPIDFileContent = " ";
                // After this and AddPIDToPIDFile with 123, the file begins with the space followed
                // by 123. The trims in DeleteProcessInPIDFile remove that leading space before
                // parsing.
                sErrorDescription = FileFolderUtils.PutFileContent(Path.Combine(sFolder, sPIDFileName), sPIDFileContent);
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace; ;
            }
            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorDescription;
        }

        /// <summary>
        /// Runs the base class Initialize before this class's own Initialize.
        /// </summary>
        public EngineDLLAppContent()
        {
            base.Initialize();
            Initialize();
        }

        public void Initialize()
        {
            String sErrorDescription = "";

            if (sErrorDescription.Length > 0)
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                File.AppendAllText(Path.Combine(AOLSysWorkDir, FileNames.APOEngineNNN_EXE + ".log"), sErrorDescription);
                throw new Exception(sErrorDescription);
            }
        }

        /// <summary>
        /// Reports true only when m_RWSup equals RunModelImmediately and the model is not running
        /// in RTO mode. With no model, m_MID_ForRTOWatch being 0 takes the place of the RTO-mode
        /// check. Example: a null model, m_MID_ForRTOWatch 0 and RunModelImmediately give true,
        /// while m_MID_ForRTOWatch 5 gives false. Unlike the process wrappers, an error here is
        /// thrown to the caller with the routine name added rather than logged.
        /// </summary>
        public static Boolean WritebackSuppressed(IEngModel xModel)
        {
            Boolean bWritebackSuppressed = false;
            String sErrorDescription = "";

            try
            {
                if (xModel == null)
                {
                    bWritebackSuppressed = m_MID_ForRTOWatch == 0 && m_RWSup == (Int16)WritebackSuppressModeEnum.RunModelImmediately;
                }
                else
                {
                    bWritebackSuppressed = !xModel.RunModelInRTOMode && m_RWSup == (Int16)WritebackSuppressModeEnum.RunModelImmediately;
                }
            }
            catch (Exception ex)
            {
                sErrorDescription = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorDescription != "")
            {
                sErrorDescription = sErrorDescription + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                   MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErrorDescription);
            }

            return bWritebackSuppressed;
        }

        public static void InitGlobalRunningStatus()
        {
            // Clears the running model name and pushes the run end time far ahead.
            m_RunningModelName = "";
            // ToOADate counts days, so adding 1000 puts the end time about 1000 days after now.
            m_ModelRunEndTime = DateTime.Now.ToOADate() + 1000; // Model won't run with issue now.
        }
    }
}
