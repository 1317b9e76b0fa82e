/*
 * Runs the engine's external-data step for a case phase and serves runtime data to connected
 * clients. ExternalIO writes a bracketed journal block around an optional read-suppress script,
 * may save an XFile copy, then hands off to ExIO and cleans the case up on a negative status. The
 * table and recordset readers fill the shared m_TableContent and m_TableRs caches under
 * m_cnEngRTCfgDBSQLLockObject, and ClearRTGUIRs and InitGUICache empty them again. The client
 * routines walk m_dicClient and the per-tag ValueObjects keyed by client ID, with ZeroClient
 * standing for the engine's own copy. Most routines return error text with the routine name
 * appended rather than throwing.
 */
using AOLServiceDLL;
using AOLUtils;
using SimulatorUtils;
using AspenTech.AO.DUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using Properties = AOLLocalization.Properties;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Phases 3, 4 and 5 count as after-optimization phases. For them, when m_RWSup is 3 and
        /// the model's ReadSuppInput is not 2, the method journals a block delimited by
        /// phase-specific markers and may run a read-suppress script inside it. For phases 4 and 5
        /// it then saves an XFile. ExIO runs next unless an earlier step jumped to L999. ostat ends
        /// as 0, as a positive status passed up from ExIO, or as a negative code: -1 script check,
        /// -2 script run, -3 ExIO, -5 XFile save.
        /// </summary>
        public static void ExternalIO(IEngModel xModel, short iCaseNo, short iCasePhase, out int ostat)
        {
            string sStat = string.Empty;
            bool bInvokeAfterOpt;

            string sLeft = "";
            string sRight = "";
            string sComment1 = "";
            string sComment0 = "";
            string sCommand = "";
            string sCommand0 = "";
            bool bExecuteOkFlag;
            int iStat = 0;
            short iStat2;
            bool bFlag0;
            bool bFlag1;
            bool bFlag2;
            List<string> lstCustomAttribPath = null;
            List<string> lstCustomAttribPathIsAct = null;
            ostat = 0;
            try
            {
                iStat = 0;
                if (iCasePhase == 3 || iCasePhase == 4 || iCasePhase == 5)
                {
                    bInvokeAfterOpt = true;
                }
                else
                {
                    bInvokeAfterOpt = false;
                }

                // A ReadSuppInput of 2 skips the journal block entirely. Any value other than 1 or
                // 2 still journals the block, but records the command as NA.
                if (m_RWSup == 3 && xModel.ReadSuppInput != 2)
                {
                    if (bInvokeAfterOpt == true)
                    {
                        if (iCasePhase == 3)
                        {
                            // Each phase gets its own pair of opening and closing markers and
                            // comment lines, so the journal shows which kind of update the block
                            // covered: 3 for parameters, 4 for variables, 5 for validity checks.
                            sLeft = @"{{APO-PP";
                            sRight = @"}}APO-PP";
                            sComment0 = string.Concat(LeadChar2, " Aspen OnLine Starting Model parameter updates ", LeadChar2);
                            sComment1 = string.Concat(LeadChar2, " Aspen OnLine Complete Model parameter updates ", LeadChar2);
                        }
                        else if (iCasePhase == 4)
                        {
                            sLeft = @"{{APO-PD";
                            sRight = @"}}APO-PD";
                            sComment0 = string.Concat(LeadChar2, " Aspen OnLine Starting Model variable updates ", LeadChar2);
                            sComment1 = string.Concat(LeadChar2, " Aspen OnLine Complete Model variable updates ", LeadChar2);
                        }
                        else if (iCasePhase == 5)
                        {
                            sLeft = @"{{APO-PV";
                            sRight = @"}}APO-PV";
                            sComment0 = string.Concat(LeadChar2, " Aspen OnLine Starting Validity Check updates ", LeadChar2);
                            sComment1 = string.Concat(LeadChar2, " Aspen OnLine Complete Validity Check updates ", LeadChar2);
                        }
                        // bExecuteOkFlag becomes true only after a script name is chosen and every
                        // existence check passes. It alone decides whether a script driver is
                        // invoked further down.
                        bExecuteOkFlag = false;
                        sCommand = "";
                        // Use defaults
                        if (xModel.ReadSuppInput == 1)
                        {
                            // The script is picked from the model by phase and case number. A case
                            // number other than 1 or 2 leaves sCommand empty, which is handled the
                            // same as having no script.
                            if (iCasePhase == 3 && iCaseNo == 1)
                            {
                                sCommand = xModel.ScrCase1ParamReadSup;
                            }
                            else if (iCasePhase == 4 && iCaseNo == 1)
                            {
                                sCommand = xModel.ScrCase1ReadSup;
                            }
                            else if (iCasePhase == 5 && iCaseNo == 1)
                            {
                                sCommand = xModel.ScrCase1VCReadSup;
                            }
                            else if (iCasePhase == 3 && iCaseNo == 2)
                            {
                                sCommand = xModel.ScrCase2ParamReadSup;
                            }
                            else if (iCasePhase == 4 && iCaseNo == 2)
                            {
                                sCommand = xModel.ScrCase2ReadSup;
                            }
                            else if (iCasePhase == 5 && iCaseNo == 2)
                            {
                                sCommand = xModel.ScrCase2VCReadSup;
                            }
                            // An empty script setting skips the file checks and falls through to
                            // the NA path instead of failing.
                            if (sCommand.Length > 0)
                            {
                                // ScriptFilesExist reports through its flags; going by the
                                // messages logged below, bFlag1 means a listed file is missing,
                                // bFlag2 means a bad top-level EO subflowsheet name, and bFlag0
                                // false means the script itself is absent. It also returns the
                                // custom attribute path lists that the HYSYS driver call needs.
                                sStat = ScriptFilesExist(xModel, xModel.OnDirModelFolder, sCommand, AppContentBase.m_fnEngine, out bFlag0, out bFlag1, out bFlag2, out lstCustomAttribPath, out lstCustomAttribPathIsAct);
                                if (sStat != "")
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, string.Concat(string.Format(Properties.Resources.ErrorEncounteredWhileCheckingScriptFileSpecification, sCommand), "\r\n", sStat), true);
                                    // The error text is logged and then cleared, so L999 does not
                                    // throw. The failure instead travels through ostat -1, which
                                    // triggers case cleanup.
                                    sStat = "";
                                    ostat = -1;
                                    goto L999;
                                }
                                if (bFlag1)
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Properties.Resources.OneOrMoreSpecifiedScriptFileIsMissing, true);
                                    ostat = -1;
                                    goto L999;
                                }
                                if (bFlag2)
                                {
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Properties.Resources.OneOrMoreInvalidTopLevelHYSYSEOSubflowsheetNameEncountered, true);
                                    ostat = -1;
                                    goto L999;
                                }
                                if (bFlag0 == false)
                                {
                                    ostat = -1;
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, string.Format(Properties.Resources.ReadSuppressScriptDoesNotExist, sCommand), true);
                                    goto L999;
                                }
                                bExecuteOkFlag = true;
                            }
                        }
                        if (bExecuteOkFlag == false)
                        {
                            // NA is journaled in place of a script name, so the block still
                            // records that no read-suppress script ran for this phase.
                            sCommand = NA;
                        }
                        // Journal start string
                        sStat = JournalComment(xModel, sLeft);
                        // The block is journaled in this order: left marker, LeadChar2 line, start
                        // comment and read-suppress line, then a LeadChar2 line. After any script
                        // run come LeadChar2, the completion comment, LeadChar2 and the right
                        // marker. A failing journal write leaves text in sStat, and that makes
                        // L999 throw.
                        if (sStat != "")
                        {
                            goto L999;
                        }

                        sStat = JournalComment(xModel, LeadChar2);
                        if (sStat != "")
                        {
                            goto L999;
                        }
                        // Comment string
                        sStat = JournalComment(xModel, sComment0);
                        if (sStat != "")
                        {
                            goto L999;
                        }
                        // The read-suppress line is AOLConstants.StringReadSuppressEqual followed
                        // by either the script name or NA.
                        sCommand0 = AOLConstants.StringReadSuppressEqual + sCommand;
                        sStat = JournalComment(xModel, sCommand0);
                        sStat = JournalComment(xModel, LeadChar2);
                        if (sStat != "")
                        {
                            goto L999;
                        }
                        // Only Aspen Plus EO models and the EOHYSYS and HETHYSYS model types have
                        // the script run. Any other model type journals the block without invoking
                        // anything.
                        if (bExecuteOkFlag == true)
                        {
                            if (xModel.IsAPlusModel)
                            {
                                // A nonzero iStat from the script driver becomes ostat -2. It
                                // stops the method before the completion lines are journaled.
                                APEOUtils.InvokeScriptDrvrForAPEO(xModel.APServer, xModel.SimEng, xModel.OnDirModelFolder, sCommand, xModel.MsgTextParamName, xModel.MsgFlagParamName, AppContentBase.m_fnEngine, ref iStat);
                                if (iStat != 0)
                                {
                                    ostat = -2;
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Concat(string.Format(Properties.Resources.ProblemInvokingScript), " ", sCommand), true);
                                    goto L999;
                                }
                            }
                            else if (xModel.ModelType == (int)ModelTypeEnum.EOHYSYS || xModel.ModelType == (int)ModelTypeEnum.HETHYSYS)
                            {
                                // The HYSYS driver receives the custom attribute path lists from
                                // ScriptFilesExist, while the Aspen Plus driver gets the server
                                // and simulation engine instead. Both report failure through
                                // iStat.
                                HYSYSEOUtils.InvokeScriptDrvrForHYSYSEO(xModel.CxsCase, xModel.OnDirModelFolder, sCommand, lstCustomAttribPath, lstCustomAttribPathIsAct, xModel.MsgTextParamName, xModel.MsgFlagParamName, AppContentBase.m_fnEngine, ref iStat);
                                if (iStat != 0)
                                {
                                    ostat = -2;
                                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Concat(string.Format(Properties.Resources.ProblemInvokingScript), " ", sCommand), true);
                                    goto L999;
                                }
                            }
                        }
                    }

                    // Journal completion string
                    sStat = JournalComment(xModel, LeadChar2);
                    if (sStat != "")
                    {
                        goto L999;
                    }
                    // Comment string
                    sStat = JournalComment(xModel, sComment1);
                    if (sStat != "")
                    {
                        goto L999;
                    }
                    sStat = JournalComment(xModel, LeadChar2);
                    if (sStat != "")
                    {
                        goto L999;
                    }

                    sStat = JournalComment(xModel, sRight);
                    if (sStat != "")
                    {
                        goto L999;
                    }
                    // The XFile id depends on phase and case. Phase 4 gives 3 for case 1 and 7 for
                    // case 2; phase 5 gives 4 and 8. Phase 3, or any other case number, yields -1
                    // and no save.
                    if (iCasePhase == 4 && iCaseNo == 1)
                    {
                        iStat2 = 3;
                    }
                    else if (iCasePhase == 4 && iCaseNo == 2)
                    {
                        iStat2 = 7;
                    }
                    else if (iCasePhase == 5 && iCaseNo == 1)
                    {
                        iStat2 = 4;
                    }
                    else if (iCasePhase == 5 && iCaseNo == 2)
                    {
                        iStat2 = 8;
                    }
                    else
                    {
                        iStat2 = -1;
                    }
                    // The save comes after the closing marker, so a failed save (ostat -5) still
                    // leaves a complete journal block behind.
                    if (iStat2 > -1)
                    {
                        // Save a copy of the '#SIM' XFile
                        XFileSave(xModel, iStat2, out iStat);
                        if (iStat != 0)
                        {
                            ostat = -5;
                            MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, string.Format(Properties.Resources.ProblemSavingXFileId, iStat2.ToString()), true);
                            goto L999;
                        }
                    }

                }
                // Continue processing External data after optimization
                ExIO(xModel, iCaseNo, iCasePhase, out iStat);
                // ExIO also runs when the journal block was skipped. A negative status becomes -3
                // and stops further work. A positive one is handed up unchanged while processing
                // continues; for example, iStat 2 gives ostat 2 and the phase-5 quality step still
                // runs.
                if (iStat < 0)
                {
                    ostat = -3;
                    MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, Properties.Resources.ProblemProcessingExternalData, true);
                    goto L999;
                }
                else if (iStat > 0)
                {
                    ostat = iStat;
                }

                // Only phase 5 of case 1 processes variable quality, bracketed by plain {{APO and
                // }}APO journal markers. For the HYSYS types, the RTE_ProcessVarQuality command
                // goes out through ExecuteCommandForAllTopLevelHEOSubflowsheets.
                if (iCasePhase == 5 && iCaseNo == 1)
                {
                    sStat = JournalComment(xModel, @"{{APO");
                    if (sStat != "")
                    {
                        goto L999;
                    }

                    if (xModel.IsAPlusModel)
                    {
                        xModel.APServer.ProcessVarQuality();
                    }
                    else if (xModel.ModelType == (int)ModelTypeEnum.EOHYSYS || xModel.ModelType == (int)ModelTypeEnum.HETHYSYS)
                    {
                        // A nonempty result from the subflowsheet command is error text and leaves
                        // through the L999 throw. The Aspen Plus call above has no result checked.
                        sStat = ExecuteCommandForAllTopLevelHEOSubflowsheets(xModel, "RTE_ProcessVarQuality");
                        if (sStat != "")
                        {
                            goto L999;
                        }
                    }

                    sStat = JournalComment(xModel, @"}}APO");
                    if (sStat != "")
                    {
                        goto L999;
                    }
                }

            }
            catch (Exception ex)
            {
                // Unexpected exceptions are captured as text, so L999 rethrows them with the
                // routine name appended.
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Error text takes precedence. When sStat is set the method throws before reaching the
        // cleanup below, so CaseCleanup runs only for failures reported through a negative ostat
        // with sStat empty.
        L999:
            if (sStat.Length > 0)
            {
                sStat += ("\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                throw new Exception(sStat);
            }
            if (ostat < 0)
            {
                // Very BadTag/Convergence problem with External Data, run cleanup with IRstat=-3
                iCasePhase = CaseCleanupPhase;
                iStat = CaseCleanup(xModel, iCaseNo, iCasePhase);
                // ignore status, best effort.
            }
        }  // External IO
        /// <summary>
        /// Empties every slot of both GUI caches. It blanks the text in m_TableContent, and clears
        /// and disposes each DataTable in m_TableRs before nulling its slot. It walks
        /// m_TableContent's length, so m_TableRs must be at least that long. A nulled m_TableRs[41]
        /// makes the next GetRTGUIRS call reload from the database.
        /// </summary>
        public static string ClearRTGUIRs()
        {
            string sStat = "";
            try
            {
                for (int i = 0; i < m_TableContent.Length; i++)
                {
                    m_TableContent[i] = "";
                    if (!(m_TableRs[i] == null))
                    {
                        m_TableRs[i].Clear();
                        m_TableRs[i].Dispose();
                        m_TableRs[i] = null;
                    }
                }
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat += ("\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + (MethodBase.GetCurrentMethod().ToString()));
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sStat, true);
            }
            return sStat;

        }
        /// <summary>
        /// Resets the GUI cache through ClearRTGUIRs. An error is logged inside ClearRTGUIRs and
        /// again here with this routine's name appended, so the log names both routines.
        /// </summary>
        public static string InitGUICache()
        {
            string sStat = "";
            try
            {
                // Clear cache.
                sStat = ClearRTGUIRs();
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat += ("\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sStat, true);
            }
            return sStat;
        }
        /// <summary>
        /// Exports one configuration table to a text file in the top work folder and stores the
        /// file's text in m_TableContent[iTableID]. The slot is emptied first, so any failure
        /// leaves it empty rather than holding earlier content. iLoc marks progress and is reported
        /// as EI in the error text to show how far the routine got.
        /// </summary>
        public static string GetTableContent(SqlConnection cn, int iTableID, string sTableName, string sOrder)
        {
            string sStat = "";
            string sFilePath;
            string sTableContent = "";
            string sCommand;
            List<string> lstFields = null;
            string sFieldSelect = "";
            short iFlag = 0;
            int iFieldCount = 0;
            string sFieldName = "";
            string sDataBasePath = string.Empty;
            int iCtr = 20;
            int iCtr2;
            int iLoc = 0;
            try
            {
                m_TableContent[iTableID] = "";
                // Work directory
                iLoc = 10;
                sStat = AppUtils.CheckWorkDir(AppContentBase.AOLSysWorkDir);
                if (sStat.Length > 0)
                {
                    goto L999;
                }

                iLoc = 20;
                // When the top work folder is not set yet, the loop polls every 500 ms. iCtr2 runs
                // from 1 to 21 before the test iCtr2 <= 20 fails, so the wait is at most 21
                // sleeps, about 10.5 seconds. CheckWorkDir then judges whatever value is present.
                if (string.IsNullOrWhiteSpace(AOLSysWorkDirTop))
                {
                    // wait for numbers of seconds, if value has still not been set quit (check for every 500 ms)
                    iCtr2 = 0;
                    do
                    {
                        iCtr2 = iCtr2 + 1;
                        Thread.Sleep(500);
                    } while (string.IsNullOrWhiteSpace(AOLSysWorkDirTop) && iCtr2 <= iCtr);
                }

                // Both folders are checked: AOLSysWorkDir first, then AOLSysWorkDirTop, which
                // receives the export file. Either failure ends the routine with CheckWorkDir's
                // text.
                sStat = AppUtils.CheckWorkDir(AOLSysWorkDirTop);
                if (sStat.Length > 0)
                {
                    goto L999;
                }

                iLoc = 30;
                // One file per table.
                sFilePath = System.IO.Path.Combine(AOLSysWorkDirTop, sTableName + ".txt");
                iLoc = 40;
                // Any existing file is deleted first, so the existence check after the export
                // reflects only this export.
                if (System.IO.File.Exists(sFilePath))
                {
                    System.IO.File.Delete(sFilePath);
                }
                // Find out the fields for this table.
                sStat = AOLSystemHelper.GetNumberOfFieldsForATable(iTableID, out iFieldCount);
                if (sStat.Length > 0)
                {
                    goto L999;
                }

                iLoc = 50;
                lstFields = new List<string>();
                List<string> arrOleDBNames = new List<string>();
                for (short i = 0; (i < iFieldCount); i++)
                {
                    sStat = AOLSystemHelper.GetSchemaInfoForAField(iTableID, i, out sFieldName, out _, out iFlag);
                    if (sStat.Length > 0)
                    {
                        goto L999;
                    }
                    // Each field is added twice: bracketed for the SELECT list and double-quoted
                    // for the export call. For example, fields Tag and Value give "[Tag], [Value]"
                    // for the query and "\"Tag\"" and "\"Value\"" joined with
                    // AOLConstants.StringSemicolon.
                    lstFields.Add("[" + sFieldName + "]");
                    arrOleDBNames.Add("\"" + sFieldName + "\"");
                }
                iLoc = 60;
                sFieldSelect = String.Join(", ", lstFields);
                // [abc].[dbo].[def] - the most explicit way to refer to a table to avoid ambiguity.
                sDataBasePath = String.Format("[{0}].[dbo].[{1}]", cn.Database.Replace("]", "]]"), sTableName.Replace("]", "]]"));
                sCommand = "SELECT " + sFieldSelect + " FROM " + sDataBasePath;
                // sOrder must already be a valid ORDER BY list. An empty string leaves the row
                // order up to SQL Server.
                if (sOrder.Length > 0)
                {
                    sCommand += " ORDER BY " + sOrder;
                }
                String oleDBNames = string.Join(AOLConstants.StringSemicolon, arrOleDBNames);
                // The export writes the query result to sFilePath with the semicolon separator and
                // the quoted field list. The file is then read back whole into the cache slot.
                sStat = SQLDBUtils.ExecuteExportTableInfo2TxtFile(cn, sCommand, sFilePath, AOLConstants.StringSemicolon, oleDBNames);
                if (!string.IsNullOrEmpty(sStat))
                {
                    goto L999;
                }
                // The export can return no error text yet write no file, so that case is turned
                // into a FailedToDumpTableToTextFile error.
                if (System.IO.File.Exists(sFilePath) == false)
                {
                    sStat = string.Format(Properties.Resources.FailedToDumpTableToTextFile, sTableName);
                    goto L999;
                }
                iLoc = 110;
                if (FileFolderUtils.GetFileContent(sFilePath, out sTableContent) == false)
                {
                    sStat = string.Format(Properties.Resources.FailedToGetContentFromFile, sFilePath);
                    goto L999;
                }
                iLoc = 120;
                m_TableContent[iTableID] = sTableContent;
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Both success and error paths arrive here, so the field list is released before the
        // status text is finished.
        L999:
            ArrayUtils.NullAStringList(ref lstFields);
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI = " + iLoc.ToString();
            }
            return sStat;
        }

        /// <summary>
        /// Wraps the connection-based overload. It holds m_cnEngRTCfgDBSQLLockObject so only one
        /// thread uses the shared configuration connection at a time, then returns the text that
        /// overload left in m_TableContent. Table id 0 is rejected with
        /// UnexpectedTableIDEncountered, and any other id must be an index within m_TableContent.
        /// </summary>
        public static string GetTableContent(int iTableID, string sTableName, string sOrder, out string sTableContent)
        {
            string sStat = "";
            sTableContent = "";
            try
            {
                if (iTableID != 0)
                {
                    // mdb operation is atomic.
                    lock (m_cnEngRTCfgDBSQLLockObject)
                    {
                        sStat = GetTableContent(GetEngRTCfgDBCn(), iTableID, sTableName, sOrder);
                    }
                    // The status is checked after the lock is released, so the lock covers only
                    // the export itself.
                    if (sStat.Length > 0)
                    {
                        goto L999;
                    }
                    sTableContent = m_TableContent[iTableID];
                }
                else
                {
                    sStat = string.Format(Properties.Resources.UnexpectedTableIDEncountered, iTableID.ToString());
                }
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sStat;
        }
        /// <summary>
        /// Joins m_lstModelName with AOLConstants.StringSemicolon. When the count equals ienuZero,
        /// it returns an empty name string and no error.
        /// </summary>
        public static string GetModelNames(out string sModelNames)
        {
            string sStat = "";
            sModelNames = "";
            try
            {
                if (m_lstModelName.Count == ienuZero)
                {
                    goto L999;
                }
                sModelNames = String.Join(AOLConstants.StringSemicolon, m_lstModelName);
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sStat;
        }
        /// <summary>
        /// Gives each caller its own copies of cached recordsets. The caller's arrRs entries are
        /// disposed first. If m_TableRs[41] is null, each query in arrSQL runs under the
        /// configuration lock and is stored in m_TableRs at the matching arrTableID index. The
        /// cache is then copied out, so clients can change their tables without touching it. arrSQL
        /// and arrTableID must be at least as long as arrRs.
        /// </summary>
        public static string GetRTGUIRS(string[] arrSQL, short[] arrTableID, ref DataTable[] arrRs, out string sTagsTableAndModelsTable)
        {
            string sStat = "";
            sTagsTableAndModelsTable = "";
            try
            {
                // Clear out RS's.
                for (int i = 0; (i < arrRs.Length); i++)
                {
                    if (!(arrRs[i] == null))
                    {
                        arrRs[i].Clear();
                        arrRs[i].Dispose();
                        arrRs[i] = null;
                    }
                }
                // if the tables are not cached, get them from db
                if (m_TableRs[41] == null)
                {
                    // mdb operation is atomic.
                    lock (m_cnEngRTCfgDBSQLLockObject)
                    {
                        // Only m_TableRs[41] is tested, so the whole set is queried together
                        // whenever that slot is empty. A query error jumps out after the earlier
                        // slots have already been replaced.
                        for (int i = 0; (i < arrRs.Length); i++)
                        {
                            sStat = SQLDBUtils.GetCliRS(GetEngRTCfgDBCn(), arrSQL[i], out m_TableRs[arrTableID[i]]);
                            if (sStat.Length > 0)
                            {
                                goto L999;
                            }
                        }
                    }
                }
                // Clone rs for client use
                for (int i = 0; (i < arrRs.Length); i++)
                {
                    // DataTable.Copy duplicates both structure and rows, giving an independent
                    // table. A slot that is still null here makes the call throw, and the catch
                    // turns that into error text.
                    arrRs[i] = m_TableRs[arrTableID[i]].Copy();
                }
                // The text cached for table slots 9 and 2 is joined with a Table- line between
                // them, so this depends on GetTableContent having filled those slots. Empty slots
                // yield just the separator.
                sTagsTableAndModelsTable = m_TableContent[9] + "\r\nTable-\r\n" + m_TableContent[2];
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat += ("\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
                // clean up if something bad has happend.
                for (int i = 0; (i < arrRs.Length); i++)
                {
                    // On any error the copies handed out so far are disposed and nulled, so the
                    // caller gets back an array of null entries.
                    if (!(arrRs[i] == null))
                    {
                        arrRs[i].Clear();
                        arrRs[i].Dispose();
                        arrRs[i] = null;
                    }
                }
            }
            return sStat;
        }
        /// <summary>
        /// Returns the display name for a client ID. ZeroClient, compared case-insensitively, is
        /// echoed back unchanged; any other ID is looked up in m_dicClient. A lookup that throws is
        /// logged with the EI marker, and the method returns an empty name instead of propagating
        /// the exception.
        /// </summary>
        public static string GetClientNameByID(string sClientID)
        {
            string sStat = "";
            short iLoc = 0;
            string sClientName = "";
            try
            {
                iLoc = 1;
                if (sClientID.Equals(ZeroClient, StringComparison.InvariantCultureIgnoreCase))
                {
                    sClientName = sClientID;
                    // default;
                    iLoc = 2;
                }
                else
                {
                    iLoc = 3;
                    sClientName = m_dicClient[sClientID].ClientName;
                }
                iLoc = 5;
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat = string.Format(Properties.Resources.EventOccurredWithClientEI, sClientName, iLoc.ToString()) + sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sStat);
            }
            return sClientName;
        }
        /// <summary>
        /// Sends one timestamped line to the console of every registered client except ZeroClient.
        /// The AOLTime UI-culture stamp is taken once, so all clients see the same time. Each send
        /// has its own try, so a failing client is logged by name and the others still get the
        /// message.
        /// </summary>
        public static void MessageToClientPanels(string sMessage)
        {
            string sStat = "";
            string s1 = "";
            try
            {
                var sMessage1 = string.Concat(AOLTime.AOLTimeStampInUICulture(), "  ", sMessage);
                foreach (var objclient in m_dicClient.Values)
                {
                    try
                    {
                        if (!(objclient.ClientID.Equals(ZeroClient, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            objclient.MessageToConsole(sMessage1);
                        }
                    }
                    catch (Exception ex)
                    {
                        s1 = string.Format(Properties.Resources.ErrorEncounteredWhileSendingMessageToClient, objclient.ClientName) + "\r\n";
                        s1 = s1 + ex.Message + "\r\n" + ex.StackTrace;
                        s1 = s1 + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                        MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, s1);
                    }
                }
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sStat);
            }
        }
        /// <summary>
        /// Drops a client from m_dicClient, then removes that client's entry from the ValueObjects
        /// of every tag listed in m_lstTIDOfTagInEng.
        /// </summary>
        public static string RemoveAClient(string sClientID)
        {
            string sStat = "";
            string sMethodName;
            short iLoc = 0;
            try
            {
                sMethodName = MethodBase.GetCurrentMethod().ToString();
                if (AppContentBase.m_MessageLevel >= 3)
                {
                    WriteEngineLog(string.Format(Properties.Resources.RemovingClient, sMethodName, sClientID));
                }
                // A failed removal is kept in sStat. At message level 3 or above it is logged and
                // the tag cleanup is skipped. At lower levels the tag cleanup still runs, and the
                // error is logged at L999.
                try
                {
                    m_dicClient.Remove(sClientID);
                }
                catch (Exception ex)
                {
                    sStat = ex.Message + "\r\n" + ex.StackTrace;
                }
                iLoc = 2;
                if (AppContentBase.m_MessageLevel >= 3)
                {
                    if (sStat.Length > 0)
                    {
                        sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                        sStat = sStat + " EI=" + iLoc.ToString();
                        WriteEngineLog(sStat);
                        goto L999;
                    }
                    else
                    {
                        WriteEngineLog(string.Format(Properties.Resources.ClientRemovedSuccessfully, sMethodName, sClientID));
                    }
                }
                // EI 3 at failure points to removing the client's entry from a tag's value
                // objects.
                foreach (var sTID in AppContentBase.m_lstTIDOfTagInEng)
                {
                    var objTagInEng = AppContentBase.m_dicTIDTagInEng[sTID];
                    iLoc = 3;
                    objTagInEng.ValueObjects.Remove(sClientID);
                    iLoc = 4;
                }
                iLoc = 5;
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                sStat = sStat + " EI=" + iLoc.ToString();
                WriteEngineLog(sStat);
            }
            return sStat;
        }
        /// <summary>
        /// Finds clients that no longer answer and removes them one at a time. Each pass walks the
        /// ValueObjects of the first engine tag and calls StillAlife for each non-zero client,
        /// stopping at the first one that throws. That client is removed after the loop, because
        /// RemoveAClient edits the collection being walked. The pass repeats until a full walk
        /// finds no lost client. An empty m_lstTIDOfTagInEng makes the index fail, and the catch
        /// logs it.
        /// </summary>
        public static string RemoveLostClients()
        {
            string sStat = "";
            string sMessage;
            string sClientID = "";
            bool breaksIsOut = false;
            try
            {
                do
                {
                    breaksIsOut = false;
                    foreach (var objValueObject in AppContentBase.m_dicTIDTagInEng[AppContentBase.m_lstTIDOfTagInEng[0]].ValueObjects.Values)
                    {
                        try
                        {
                            // A value object whose ClientID cannot be read is skipped rather than
                            // ending the scan.
                            sClientID = objValueObject.ClientID;
                        }
                        catch
                        {
                            continue;
                        }
                        if (!(sClientID.Equals(ZeroClient, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            breaksIsOut = false;
                            try
                            {
                                // Any exception marks the client as lost, whether it comes from
                                // the m_dicClient lookup or from StillAlife itself.
                                m_dicClient[sClientID].StillAlife();
                            }
                            catch (Exception)
                            {
                                breaksIsOut = true;
                                if (AppContentBase.m_MessageLevel >= 3)
                                {
                                    sMessage = string.Format(Properties.Resources.ClientIsNoLongerConnectedAndItWillBeRemoved, sClientID);

                                    sMessage = sMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                                    WriteEngineLog(sMessage);
                                }
                            }
                            if (breaksIsOut)
                            {
                                break;
                            }
                        }
                    }
                    if (breaksIsOut)
                    {
                        RemoveAClient(sClientID);
                    }
                }
                while (breaksIsOut);
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sStat);
            }
            return sStat;
        }  // Sub RemoveLostClients()
        /// <summary>
        /// Tells every client in m_dicClient that new data is ready, with no filtering by ID.
        /// Exceptions from individual clients are swallowed, so one unreachable client cannot stop
        /// the broadcast. The bContinueFlag each client returns is not used here.
        /// </summary>
        public static string DataReadyForClients()
        {
            string sStat = "";
            try
            {
                bool bContinueFlag;
                // broadcast that data is ready.
                foreach (IAOLClientForEngine objClient in m_dicClient.Values)
                {
                    try
                    {
                        bContinueFlag = false;
                        objClient.DataReady(out bContinueFlag);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(sStat);
            }
            return sStat;
        }

        /// <summary>
        /// Writes a new value and quality into the engine's own ZeroClient copy of a tag. It then
        /// records the tag id in the model's HsRampActualOutputTID set, queues the tag with Lstio
        /// and calls SetWriteOutFlag for the tag's data source. An exception inside sets ostat to
        /// 1, and any error text ends in a thrown exception carrying the routine name.
        /// </summary>
        public static void SetTagValueForEO(IEngModel xModel, int iTid, float fValue, short iQual, out int ostat)
        {
            string sStat = "";
            ostat = 0;
            try
            {
                // The tag dictionary is keyed by the id's decimal string, so iTid 42 is looked up
                // as "42". A lookup that throws lands in the catch.
                TagInEng objTagInEng = AppContentBase.m_dicTIDTagInEng[iTid.ToString()];
                var objValueObject = objTagInEng.ValueObjects[ZeroClient];
                objValueObject.Status = iQual;
                objValueObject.Value = fValue;
                AddTIDToHashSet(xModel.HsRampActualOutputTID, iTid);
                // Post the update to lstio
                lock (Lstio.monitorSyncObject)
                {
                    // The pulse sits in finally, so a thread waiting on monitorSyncObject is woken
                    // even when apo_lstwfl throws. Monitor.Pulse must be called while holding the
                    // lock, which the enclosing lock statement provides.
                    try
                    {
                        Lstio.apo_lstwfl(iTid, 1);
                    }
                    finally
                    {
                        Monitor.Pulse(Lstio.monitorSyncObject);
                    }
                }
                // Error text from SetWriteOutFlag jumps to L999 and is thrown, with ostat still 0.
                sStat = SetWriteOutFlag(m_EXIOWREO_PDBackupStatus, m_dicDSNameUTagNameUTagPDIOEXIOWREO, objTagInEng.DataSource, objTagInEng.Name, objTagInEng.UseDSForOnline, true);
                if (sStat != "")
                {
                    goto L999;
                }

                // set WREO flag to true
                // WREO for that data source is set to true when we need to
                // persist a tag state to backup folder once.  Initially, WREO is set for all data sources and
                // if the state of the tag in question changes during post update
                // WREO for that data source is set to true.
                objTagInEng = null;
            }
            catch (Exception ex)
            {
                ostat = 1;
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sStat);
            }
        }
        /// <summary>
        /// Fills value, text, quality and set-flag arrays for the requested tag ids and builds a
        /// misc text block for the client. Non-interactive clients read the engine's ZeroClient
        /// values. For interactive clients, the master's values are first stored in the ZeroClient
        /// objects and then read back through the client's own value objects. When nTags is 0 the
        /// arrays stay null and only the misc block is built.
        /// </summary>
        public static string GetTagRunTimeInfo(string sClientID, int nTags, string[] arrTID,
            out double[] arrValue, out string[] arrCharVal, out Int16[] arrQual, out bool[] arrIsSet, out string sMisc)
        {
            string sStat = "";
            // The misc block has LastRun + 1 lines joined with CRLF. Only the model name, last run
            // and timestamp slots are written; String.Join renders the unset null slots as empty
            // lines.
            string[] arrMiscInfoString = new string[LastRun + 1];
            ValueObject objValueObject;
            string charVal = "";
            List<string> lstModelName, lstLastRunCompleted;
            double[] dRet;
            string[] stRet;
            Int16[] iRet;
            bool[] bRet;
            string sRealOrZero;
            ModelHistory objModelHistory;
            short iLoc = 0;
            sMisc = "";
            arrValue = null;
            arrCharVal = null;
            arrQual = null;
            arrIsSet = null;
            try
            {
                if (nTags != 0)
                {
                    // n comes from arrTID.Length, not nTags, so the master must return arrays at
                    // least as long as arrTID.
                    int n = arrTID.Length;
                    iLoc = 10;
                    // A client registered as non-interactive is served exactly as ZeroClient would
                    // be, so its own value objects are not consulted.
                    if (!(m_dicClient[sClientID].Interactive))
                    {
                        sRealOrZero = ZeroClient;
                    }
                    else
                    {
                        sRealOrZero = sClientID;
                    }
                    iLoc = 20;
                    if (sRealOrZero == ZeroClient)
                    {
                        // All analog tags for client 0.
                        iLoc = 30;
                        // In this branch the master writes straight into the caller's out arrays,
                        // and only the numeric values are adjusted afterwards.
                        sStat = AppContentBase.m_DMaster.GetRunTimeInfo(nTags, arrTID, out arrValue, out arrCharVal, out arrQual, out arrIsSet, out charVal);
                        if (sStat != "")
                        {
                            goto L999;
                        }
                        // At this point, the master has made sure each tag will receive a value.
                        // however, if a DB update does not reach any slots, the (misleading) timestamp will not
                        // be updated so the timestamp is effectively tell you it is the lastUpdateTime, but it can be
                        // its startup load time even though there are bad status actually out of that data block.
                        iLoc = 40;
                        for (int i = 0; (i < n); i++)
                        {
                            objValueObject = AppContentBase.m_dicTIDTagInEng[arrTID[i]].ValueObjects[sRealOrZero];
                            // Timestamp tags keep their raw value. Every other tag is converted in
                            // place through the ZeroClient value object's ToDisplayValue.
                            if (!(objValueObject.Parent.ValueDataType == AOL_DT_TIMESTAMP))
                            {
                                arrValue[i] = objValueObject.ToDisplayValue(arrValue[i]);
                            }
                        }
                        iLoc = 50;
                    }
                    else
                    {
                        dRet = new double[n];
                        stRet = new string[n];
                        iRet = new Int16[n];
                        bRet = new bool[n];
                        iLoc = 60;
                        // Separate arrays are used here because the master's values are only
                        // staging data; the caller's arrays are allocated fresh further down.
                        sStat = AppContentBase.m_DMaster.GetRunTimeInfo(nTags, arrTID, out dRet, out stRet, out iRet, out bRet, out charVal);
                        if (sStat != "")
                        {
                            goto L999;
                        }
                        iLoc = 70;

                        // The master's values are stored into the ZeroClient objects along with
                        // quality and the set flag: timestamps as text, everything else as
                        // numbers.
                        for (int i = 0; (i < n); i++)
                        {
                            objValueObject = AppContentBase.m_dicTIDTagInEng[arrTID[i]].ValueObjects[ZeroClient];
                            objValueObject.SetQuality(iRet[i]);
                            if (objValueObject.Parent.ValueDataType == AOL_DT_TIMESTAMP)
                            {

                                objValueObject.SetCharVal(stRet[i]);
                            }
                            else
                            {
                                objValueObject.SetValue(dRet[i]);
                            }
                            objValueObject.SetIsSet(bRet[i]);
                        }
                        iLoc = 80;
                        arrValue = new double[n];
                        arrCharVal = new string[n];
                        arrQual = new Int16[n];
                        arrIsSet = new bool[n];
                        iLoc = 90;
                        // Each entry is then read from the client's own value object, so the
                        // returned numbers pass through that object's ToDisplayValue. Timestamp
                        // tags fill arrCharVal and leave arrValue at 0.
                        for (int i = 0; (i < n); i++)
                        {
                            objValueObject = AppContentBase.m_dicTIDTagInEng[arrTID[i]].ValueObjects[sRealOrZero];
                            if (objValueObject.Parent.ValueDataType == AOL_DT_TIMESTAMP)
                            {
                                arrCharVal[i] = objValueObject.GetCharVal();
                            }
                            else
                            {
                                arrValue[i] = objValueObject.ToDisplayValue(objValueObject.GetValue());
                            }
                            arrQual[i] = objValueObject.GetQuality();
                            arrIsSet[i] = objValueObject.GetIsSet();
                        }
                        iLoc = 100;
                    }
                }
                iLoc = 200;
                // Model info is added only when m_dicMIDAPModel has entries. Names and last
                // completion times come from each model's history, in m_lstModelName order, so the
                // two lists line up entry by entry.
                if (m_dicMIDAPModel.Count != 0)
                {
                    lstModelName = new List<string>();
                    lstLastRunCompleted = new List<string>();
                    iLoc = 210;
                    foreach (string modelName in m_lstModelName)
                    {
                        objModelHistory = ((APModel)(m_ModelCol[modelName])).MHistory;
                        lstModelName.Add(objModelHistory.ModelName);
                        // Times are sent as OLE Automation date numbers: whole days plus a
                        // fraction for the time of day, so noon adds 0.5. They are formatted with
                        // the current culture's number format.
                        lstLastRunCompleted.Add(objModelHistory.LastRunCompleted.ToOADate().ToString());
                    }
                    iLoc = 250;
                    arrMiscInfoString[ModelNameRunTimeInfoIndex] = String.Join(AOLConstants.StringSemicolon, lstModelName);
                    arrMiscInfoString[LastRun] = String.Join(AOLConstants.StringSemicolon, lstLastRunCompleted);

                }
                iLoc = 300;
                // The message timestamp is the local time of this call, in the same OA-date form.
                arrMiscInfoString[MessageTimeStampRunTimeInfoIndex] = DateTime.Now.ToOADate().ToString();
                sMisc = String.Join("\r\n", arrMiscInfoString);
                iLoc = 400;
            }
            catch (Exception ex)
            {
                sStat = ex.Message + "\r\n" + ex.StackTrace;
            }
        L999:
            if (sStat.Length > 0)
            {
                sStat += ("\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "."
                             + MethodBase.GetCurrentMethod().ToString());
                sStat += "  EI = " + iLoc.ToString();
            }
            return sStat;
        }
        /// <summary>
        /// Points an Aspen Plus EO engine's history output at a file, or back at the terminal, with
        /// a set HISTORY_DEVICE script command. For example, fName hist.txt sends set
        /// HISTORY_DEVICE=OPENFILE("hist.txt"), and an empty fName sends set
        /// HISTORY_DEVICE=TERMINAL. Errors are written to the engine log rather than returned.
        /// </summary>
        public static int SetHistoryDeviceSvr(IEngModel xModel, string fName)
        {
            string sStat = "";
            int iStat = 0;
            string scommand;

            try
            {
                if (fName != "")
                {
                    scommand = string.Concat("set HISTORY_DEVICE=OPENFILE(\"", fName, "\")");
                    sStat = APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, scommand);
                    if (sStat != "")
                    {
                        goto L1;
                    }
                }
                else
                {

                    sStat = APEOUtils.ExecuteScriptCommandForAPEO(xModel.SimEng, "set HISTORY_DEVICE=TERMINAL");
                    if (sStat != "")
                    {
                        goto L1;
                    }

                }

            }
            catch (Exception ex)
            {
                sStat = (ex.Message + "\r\n" + ex.StackTrace);
            }
        L1:
            if (sStat != "")
            {
                sStat = sStat + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sStat);
            }
            return iStat;
        }
    }
}
