/*
 * Reads optional settings from a text file in the executable directory, records and queries
 * per-project EO run flags in the settings database, maps mode and spec codes, and serves history
 * entries and result files of the model chosen for RTO Watch. LoadAuxInputs fills the static
 * fields m_WaitForOtherProject and m_MaximumWaitTime. The history and file methods depend on
 * m_MID_ForRTOWatch being non-zero and on that ID's model being in m_dicMIDAPModel.
 * GetEOFileContent calls GetSolMode and GetHEOSolMode to pick which iteration file to return. Most
 * methods catch exceptions and return an error string, empty on success, with the routine name
 * appended; LoadAuxInputs writes its errors to the engine log instead, and GetXFileWriteFlag
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using System.Reflection;
using AOLUtils;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Parses AuxInputs.txt line by line as KEY = VALUE pairs and sets m_WaitForOtherProject
        /// and m_MaximumWaitTime. Nothing is returned: informational messages are logged only at
        /// message level 3 or higher, while errors caught at the end are always logged with the
        /// step reached.
        /// </summary>
        public static void LoadAuxInputs()
        {
            string sErr = "";
            string sFileContent = "";
            string sAuxInputsTxtPathName;
            string[] auxInputArray;
            string sLine;
            int iPos;
            string sLeft;
            string sRight;
            int iTemp;
            string xeqDir = "";
            // Step marker reported in the error log, so a logged failure shows how far parsing had
            // reached: 1 is directory lookup, 2 is reading the file, 3 to 5 are parsing, and 8 is
            // the final summary.
            short iMark = 0;
            try
            {
                iMark = 1;
                // A failed directory lookup skips the file entirely, and its error text is logged
                // through OnErr.
                sErr = AppUtils.GetAOLXeqDir(out xeqDir);
                if (sErr.Length > 0)
                {
                    goto OnErr;
                }
                sAuxInputsTxtPathName = Path.Combine(xeqDir, "AuxInputs.txt");
                // A missing file is a normal case handled in the else branch, which resets both
                // settings to their defaults.
                if (File.Exists(sAuxInputsTxtPathName))
                {
                    iMark = 2;
                    FileFolderUtils.GetFileContent(sAuxInputsTxtPathName, out sFileContent);
                    iMark = 3;
                    if (m_MessageLevel >= 3)
                    {
                        WriteEngineLog(AOLLocalization.Properties.Resources.ProcessingAuxInputsTxt);
                    }
                    // Trimming first means a file that holds only blank lines counts as empty.
                    sFileContent = sFileContent.Trim();
                    if (sFileContent.Length == 0)
                    {
                        if (m_MessageLevel >= 3)
                        {
                            WriteEngineLog(AOLLocalization.Properties.Resources.AuxInputsTxtIsEmpty);
                        }
                        // sErr is still empty here, so OnErr logs nothing further, and both
                        // settings keep whatever values they already had; this differs from a
                        // missing file, which clears them.
                        goto OnErr;
                    }
                    iMark = 4;
                    auxInputArray = sFileContent.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);
                    iMark = 5;
                    for (int iLine = 0; iLine < auxInputArray.Length; iLine++)
                    {
                        // Each line is trimmed so that indentation and trailing spaces never
                        // affect the key, the value or the position checks below.
                        sLine = auxInputArray[iLine].Trim();
                        if (sLine == "")
                        {
                            continue;
                        }
                        // Text after '!' is a comment. For example, "MaximumWaitTime = 30 !
                        // seconds" becomes "MaximumWaitTime = 30", while a line starting with '!'
                        // is dropped whole.
                        iPos = sLine.IndexOf("!");
                        if (iPos >= 0)
                        {
                            if (iPos == 0)
                            {
                                continue;   //Skip entire line
                            }
                            sLine = sLine.Substring(0, iPos);   //Skip comments after !
                            sLine = sLine.Trim();
                            // A line whose only content before the '!' was whitespace is treated
                            // as blank.
                            if (sLine == "")
                            {
                                continue;
                            }
                        }
                        // Only the first '=' splits the line, so any further '=' characters remain
                        // part of the value.
                        iPos = sLine.IndexOf("=");
                        if (iPos >= 0)
                        {
                            // Because the line is trimmed, '=' at position 0 means there is no
                            // key, and the untrimmed original line is logged.
                            if (iPos == 0)
                            {
                                if (m_MessageLevel >= 3)
                                {
                                    WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.LeftHandSideIsMissingForLineIgnored, auxInputArray[iLine]));
                                }
                                continue;
                            }
                            else if (iPos == sLine.Length - 1)
                            {
                                if (m_MessageLevel >= 3)
                                {
                                    WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.RightHandSideIsMissingForLineIgnored, auxInputArray[iLine]));
                                }
                                continue;
                            }
                            // Both sides are upper-cased, so keys and values are case-insensitive.
                            // A key that repeats later in the file overwrites the earlier value.
                            sLeft = sLine.Substring(0, iPos).Trim().ToUpper();
                            sRight = sLine.Substring(iPos + 1, sLine.Length - iPos - 1).Trim().ToUpper();
                            switch (sLeft)
                            {
                                case "WAITFOROTHERPROJECT":
                                    // Only the first character decides: "Y", "YES" or "yes" turn
                                    // waiting on, and any other value such as "N" or "0" turns it
                                    // off. The check at the '=' position above ensures sRight has
                                    // at least one character here.
                                    sLine = sRight.Substring(0, 1);
                                    if (sLine == "Y")
                                    {
                                        m_WaitForOtherProject = true;                                        
                                    }
                                    else
                                    {
                                        m_WaitForOtherProject = false;
                                    }
                                    continue;
                                case "MAXIMUMWAITTIME":
                                    // The value must parse as an int. "30" gives 30, and a
                                    // negative number is also accepted as it stands.
                                    if (int.TryParse(sRight, out iTemp))
                                    {
                                        m_MaximumWaitTime = iTemp;
                                        continue;
                                    }
                                    else
                                    {
                                        if (m_MessageLevel >= 3)
                                        {
                                            WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.RightHandSideShouldBeANumericValueSpecificationIgnored, sLeft));
                                        }
                                        // A non-numeric wait time leaves m_MaximumWaitTime
                                        // unchanged but also sets m_WaitForOtherProject to false,
                                        // whatever an earlier line had set it to.
                                        m_WaitForOtherProject = false;
                                        continue;
                                    }
                                default:
                                    // An unrecognized key is logged by its upper-cased name and
                                    // otherwise ignored.
                                    if (m_MessageLevel >= 3)
                                    {
                                        WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.UnknownSpecificationIgnored, sLeft));
                                    }
                                    continue;
                            }
                        }
                        else
                        {
                            // A non-blank line with no '=' is logged verbatim and skipped.
                            if (m_MessageLevel >= 3)
                            {
                                WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.LineDoesnTContainAnEqualSignIgnored, auxInputArray[iLine]));
                            }
                        }
                    }
                    iMark = 8;
                    if (m_MessageLevel >= 3)
                    {
                        // The summary reports the final values after every line has been applied,
                        // including any left over from before if no line set them.
                        WriteEngineLog(AOLLocalization.Properties.Resources.AuxInputsTxtProcessed + ".  WaitForOtherProject = " + m_WaitForOtherProject.ToString() + " and MaximumWaitTime = " + m_MaximumWaitTime.ToString());
                    }
                }
                else
                {
                    if (m_MessageLevel >= 3)
                    {
                        WriteEngineLog(AOLLocalization.Properties.Resources.AuxInputsTxtDoesNotExist);
                    }
                    // Without the file, the defaults are no waiting and a zero maximum wait time.
                    m_WaitForOtherProject = false;
                    m_MaximumWaitTime = 0;
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are kept together so the log at OnErr shows both.
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnErr:
            if (sErr.Length > 0)
            {
                // The log entry combines the class name, the method signature, the step marker and
                // the message. This method writes the entry to the log and never returns or throws
                // it.
                sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.RoutineEIErrDescription,
                    MethodBase.GetCurrentMethod().ReflectedType.Name,
                    MethodBase.GetCurrentMethod().ToString(),
                    iMark.ToString(),
                    sErr));
                
            }
        }

        /// <summary>
        /// Sets the EORunActive column of the AOLProjects row whose Name matches sProjectName in
        /// the settings data file. It returns an empty string on success or an error text with the
        /// routine name appended. The value is not checked afterwards: a name that matches no row
        /// still returns success.
        /// </summary>
        public static string SetEORunActiveOnPC(string sProjectName, short iFlag)
        {
            string sErrorMsg = "";
            SqlConnection conn = null;
            string sqlString;
            string sDataFile;
            bool bUseOriginal = false;
            string sLast="";
            try
            {
                // The work directory is re-resolved through GetAOLSysWorkDir when it is empty,
                // does not exist, or lacks the settings data file.
                if(AOLSysWorkDir == "")
                {
                    bUseOriginal = true;
                }
                else if (!Directory.Exists(AOLSysWorkDir))
                {
                    bUseOriginal = true;
                }
                else if (!File.Exists(Path.Combine(AOLSysWorkDir, FileNames.AOLSettingsDataFileName)))
                {
                    bUseOriginal = true;
                }
                if (bUseOriginal)
                {
                    sErrorMsg = GetAOLSysWorkDir(out sLast);
                    if (sErrorMsg.Length > 0)
                    {
                        goto OnErr;
                    }
                }

                // The path is rebuilt from AOLSysWorkDir after any fallback and checked again. If
                // the settings file is still absent, the caller gets FileDoesNotExist with the
                // full path.
                sDataFile = Path.Combine(AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
                if (!File.Exists(sDataFile))
                {
                    sErrorMsg = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sDataFile);
                    goto OnErr;
                }
                // The flag is collapsed to a literal, so only 0 or 1 ever reaches the SQL text:
                // iFlag 0 writes 0, and any other value, such as 2 or -1, writes 1. The project
                // name always travels as a parameter.
                sqlString = "UPDATE AOLProjects SET EORunActive = "+(iFlag==0?"0":"1")+" WHERE Name = @Name";
                // The data file name is validated before any connection is built from it; a
                // non-empty result aborts the update.
                sErrorMsg = ProjectUtils.CheckDataFileFullName(sDataFile);
                if (sErrorMsg != "")
                {
                    goto OnErr;
                }
                conn = new SqlConnection(SQLDBUtils.GetConnectionString(sDataFile));
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    // A null project name is sent as an empty string, never as a database NULL.
                    cmd.Parameters.AddWithValue("@Name", sProjectName ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            // The connection is handed to CloseDBConnection on every exit path, including the
            // early jumps where it was never opened and is still null.
            OnErr:
            SQLDBUtils.CloseDBConnection(ref conn, false);
            if (sErrorMsg.Length > 0)
            {
                // The routine name is added only when there is an error, so success remains
                // exactly "".
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Maps a Mode of 0 to 3 and a Spec of 0 to 6 to a code of 1 or 2. For example, Mode 2 with
        /// Spec 4 gives 2, and Mode 3 with Spec 4 gives 1. For every covered pair the result is
        /// exactly FlipSpec's result plus one.
        /// </summary>
        public static short IsFixFree(short Mode, short Spec)
        {
            // A Mode outside 0 to 3 or a Spec outside 0 to 6 matches no case, so the method
            // returns 0.
            short result = 0;
            switch (Mode)
            {
                case 0:
                    switch (Spec)
                    {
                        case 1:
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                            {
                                result = 1;
                                break;
                            }
                        case 0:
                        case 3:
                            {
                                result = 2;
                                break;
                            }
                    }
                    break;
                case 1:
                    switch (Spec)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 5:
                        case 6:
                            {
                                result = 1;
                                break;
                            }
                        case 0:
                        case 4:
                            {
                                result = 2;
                                break;
                            }
                    }
                    break;
                case 2:
                    switch (Spec)
                    {
                        case 1:
                        case 3:
                        case 5:
                            {
                                result = 1;
                                break;
                            }
                        case 0:
                        case 2:
                        case 4:
                        case 6:
                            {
                                result = 2;
                                break;
                            }
                    }
                    break;
                case 3:
                    switch (Spec)
                    {
                        case 1:
                        case 4:
                        case 6:
                            {
                                result = 1;
                                break;
                            }
                        case 0:
                        case 2:
                        case 3:
                        case 5:
                            {
                                result = 2;
                                break;
                            }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns in resSpec the same table as IsFixFree shifted down by one: 0 where IsFixFree
        /// gives 1, and 1 where it gives 2. For example, Mode 1 with Spec 4 gives 1, and Mode 1
        /// with Spec 3 gives 0. The cases appear in the order 0, 1, 3, 2, but the order has no
        /// effect on the result.
        /// </summary>
        public static void FlipSpec(short Mode, short Spec, out short resSpec)
        {
            // -1 remains whenever Mode or Spec falls outside the table, where IsFixFree would
            // return 0.
            resSpec = -1;
            switch (Mode)
            {
                case 0:
                    {
                        switch (Spec)
                        {
                            case 1:
                            case 2:
                            case 4:
                            case 5:
                            case 6:
                                {
                                    resSpec = 0;
                                    break;
                                }
                            case 0:
                            case 3:
                                {
                                    resSpec = 1;
                                    break;
                                }
                        }
                        break;
                    }
                case 1:
                    {
                        switch (Spec)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 5:
                            case 6:
                                {
                                    resSpec = 0;
                                    break;
                                }
                            case 0:
                            case 4:
                                {
                                    resSpec = 1;
                                    break;
                                }
                        }
                        break;
                    }
                case 3:
                    {
                        switch (Spec)
                        {
                            case 1:
                            case 4:
                            case 6:
                                {
                                    resSpec = 0;
                                    break;
                                }
                            case 0:
                            case 2:
                            case 3:
                            case 5:
                                {
                                    resSpec = 1;
                                    break;
                                }
                        }
                        break;
                    }
                case 2:
                    {
                        switch (Spec)
                        {
                            case 1:
                            case 3:
                            case 5:
                                {
                                    resSpec = 0;
                                    break;
                                }
                            case 0:
                            case 2:
                            case 4:
                            case 6:
                                {
                                    resSpec = 1;
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Reports in bRet whether any project other than sProjectName has a non-zero EORunActive
        /// in the settings data file. It uses the same work-directory fallback and file validation
        /// as SetEORunActiveOnPC, and returns an error string that is empty on success.
        /// </summary>
        public static string GetEORunActiveOnPC(string sProjectName, out bool bRet)
        {
            string sErrorMsg = "";
            SqlConnection conn = null;
            string sqlString;
            string sDataFile;
            int iTemp;
            bool bUseOriginal = false;
            string sLast = "";
            // bRet is set false before anything else, so every error path reports that no other
            // project is active.
            bRet = false;
            try
            {
                if (AOLSysWorkDir.Length == 0)
                {
                    bUseOriginal = true;
                }
                else if (!Directory.Exists(AOLSysWorkDir))
                {
                    bUseOriginal = true;
                }
                else
                {
                    // Unlike SetEORunActiveOnPC, this test is done inside the else branch; the
                    // effect is the same, as the path is rebuilt and re-checked after the
                    // fallback.
                    sDataFile = Path.Combine(AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
                    if (!File.Exists(sDataFile))
                    {
                        bUseOriginal = true;
                    }
                }
                if (bUseOriginal)
                {
                    sErrorMsg = GetAOLSysWorkDir(out sLast);
                    if (sErrorMsg != "")
                    {
                        goto OnErr;
                    }
                }

                sDataFile = Path.Combine(AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
                if (!File.Exists(sDataFile))
                {
                    sErrorMsg = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sDataFile);
                    goto OnErr;
                }
                // Name <> @Name excludes the caller's own row, so the caller's own flag never
                // makes the result true. A null name is sent as an empty string, which excludes
                // only rows named "".
                sqlString = "SELECT COUNT(*) As MyCount FROM AOLProjects WHERE Name <> @Name AND EORunActive <> 0";
                sErrorMsg = ProjectUtils.CheckDataFileFullName(sDataFile);
                if (sErrorMsg != "")
                {
                    goto OnErr;
                }
                conn = new SqlConnection(SQLDBUtils.GetConnectionString(sDataFile));
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    cmd.Parameters.AddWithValue("@Name", sProjectName ?? "");
                    // COUNT(*) always yields one row, and Convert.ToInt32 turns the boxed value
                    // into an int.
                    iTemp = Convert.ToInt32(cmd.ExecuteScalar());
                }
                // Any count of one or more sets bRet; for example, two other active projects give
                // a count of 2 and bRet true.
                bRet = iTemp > 0;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

        OnErr:
            SQLDBUtils.CloseDBConnection(ref conn, false);
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Reads SolMode from the RTOCase stored at position iCase of the model's RTOCaseCol.
        /// GetEOFileContent calls this with 1 for the import file and 2 for the optimization file.
        /// </summary>
        public static string GetSolMode(IEngModel xModel, short iCase, out short iSolMode)
        {
            string sErrorMsg = "";
            // -1 is left in place on any failure, which GetEOFileContent's branches would not
            // match.
            iSolMode = -1;
            try
            {
                if (xModel.RTOCaseCol == null)
                {
                    sErrorMsg = AOLLocalization.Properties.Resources.EOCaseCollectionHasNotBeenCreatedYet;
                    goto OnErr;
                }
                // An index outside the collection or an item that is not an RTOCase throws, and
                // the exception text is returned as the error.
                iSolMode= ((RTOCase)xModel.RTOCaseCol[iCase]).SolMode;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnErr:
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Builds a '|'-separated list of the start stamps of every history entry held in memory
        /// for the RTO Watch model. GetHContent accepts each of these stamps back as its key.
        /// </summary>
        public static string GetHList(out string sHList)
        {
            string sErrorMsg = "";
            List<string> lResults = null;
            sHList = "";
            try
            {
                // Zero means no model is set for RTO Watch, and this case returns its own fixed
                // message rather than a localized resource.
                if (m_MID_ForRTOWatch == 0)
                {
                    sErrorMsg = "This capability is applicable only when there is a model specified as the model for RTO Watch on the \"Project Configuration | Specifications\" form.";
                    goto OnErr;
                }
                // The model may not be loaded yet, in which case the caller gets a "try later"
                // message rather than an exception.
                if (!m_dicMIDAPModel.ContainsKey(m_MID_ForRTOWatch))
                {
                    sErrorMsg = AOLLocalization.Properties.Resources.HistoryInformationIsNotAvailableOnMemoryYetPleaseTryLater;
                    goto OnErr;
                }
                IEngModel xModel = m_dicMIDAPModel[m_MID_ForRTOWatch];
                if (xModel.EOHistCol == null)
                {
                    sErrorMsg = AOLLocalization.Properties.Resources.HistoryInformationIsNotAvailableOnMemoryYetPleaseTryLater;
                    goto OnErr;
                }
                lResults = new List<string>();
                foreach(EOHist xEOHist in xModel.EOHistCol)
                {
                    lResults.Add(xEOHist.StartDateTimeWithMSEnUSModelName);
                }
                // An empty history collection is not an error: sHList stays "" and the method
                // returns success.
                if (lResults.Count > 0)
                {
                    // Entries are joined in the order the collection enumerates them, for example
                    // "stampA|stampB".
                    sHList = string.Join("|", lResults);
                }
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            OnErr:
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Finds the history entry whose start stamp equals sStartTime exactly and returns six of
        /// its fields joined by '|'. The stamp is expected to be one of those listed by GetHList.
        /// </summary>
        public static string GetHContent(string sStartTime, out string sHContent)
        {
            string sErrorMsg = "";
            sHContent = "";
            try
            {
                // When no RTO Watch model is set, the search is skipped and the method falls
                // through to the "no longer in memory" message.
                if (m_MID_ForRTOWatch > 0)
                {
                    // Unlike GetHList, this lookup has no ContainsKey or null check, so a missing
                    // model or history collection throws, and the exception text becomes the
                    // returned error.
                    IEngModel xModel = m_dicMIDAPModel[m_MID_ForRTOWatch];
                    foreach (EOHist xEOHist in xModel.EOHistCol)
                    {
                        // The comparison is ordinal and case-sensitive, so the stamp must match
                        // character for character.
                        if (sStartTime == xEOHist.StartDateTimeWithMSEnUSModelName)
                        {
                            // Field order is path, start stamp, end stamp, then the parameter,
                            // optimization and full solve values. Callers must split on '|' in
                            // that order.
                            string[] parts = new string[6];
                            parts[0] = xEOHist.PathName;
                            parts[1] = xEOHist.StartDateTimeWithMSEnUSModelName;
                            parts[2] = xEOHist.EndDateTimeWithMSEnUSModelName;
                            parts[3] = xEOHist.ParmSolve;
                            parts[4] = xEOHist.OptSolve;
                            parts[5] = xEOHist.FullSolve;
                            sHContent = string.Join("|", parts);
                            // Jumping to OnErr on the first match skips the error assignment
                            // below; only the first matching entry is ever returned.
                            goto OnErr;
                        }
                    }
                }
                // Reached only when no entry matched, including when the RTO Watch ID is zero or
                // negative.
                sErrorMsg = AOLLocalization.Properties.Resources.TheSelectedHistoryFolderMayNoLongerInMemoryAnyMore;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            OnErr:
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Returns either the text of one result file of the RTO Watch model, or, for Aspen HYSYS
        /// models, the list of per-subflowsheet iteration file names that exist. Log and report
        /// files and Aspen Plus iteration files come back in sFilecontent. Aspen Plus iteration
        /// files get their generic name as a first line. HYSYS requests fill the two lists in
        /// parallel and leave sFilecontent empty.
        /// </summary>
        public static string GetEOFileContent(EOFileEnum iEOFileID, out string sFilecontent, out List<string> lstHEOTopLevelSubflowsheetName, out List<string> lstFileName)
        {
            string sErrorMsg = "";
            string sFile = "";
            string sHEOFileName = "";
            // The lists remain null for every non-HYSYS path, so callers can use null to tell the
            // single-file answer from the list answer.
            sFilecontent = "";
            lstFileName = null;
            lstHEOTopLevelSubflowsheetName = null;
            try
            {
                // Both an online directory and an RTO Watch model are needed. The three Aspen Plus
                // file IDs get their own message, while every other ID gets the RTO-mode message.
                if (m_RTOWatchModelOnlineDir ==""||m_MID_ForRTOWatch == 0)
                {
                    if (iEOFileID == EOFileEnum.ImportFileForAspenPlus||
                        iEOFileID==EOFileEnum.OptFileForAspenPlus||
                        iEOFileID==EOFileEnum.FullFileForAspenPlus)
                    {
                        sErrorMsg=m_MessageOnlyApplicableIfAPlusHYSYSSpecifiedForRTOWtach;
                        goto OnErr;
                    }
                    sErrorMsg = m_MessageOnlyApplicableIfThereIsAtLeastOneModelRunningInRTOMode;
                    goto OnErr;
                }
                string sHEOTopLevelSubflowsheetName;
                List<short> lSolMode;
                short iSolMode;
                ModelTypeEnum iModelType;
                string sDateTimeExt;

                IEngModel xModel = m_dicMIDAPModel[m_MID_ForRTOWatch];
                // The model type is read from the shared AppUtils setting, not from xModel, so all
                // models are checked against one global type.
                iModelType = (ModelTypeEnum)AppUtils.m_EOModelType;
                if (iEOFileID == EOFileEnum.ImportFileForAspenPlus ||
                   iEOFileID == EOFileEnum.OptFileForAspenPlus ||
                   iEOFileID == EOFileEnum.FullFileForAspenPlus)
                {
                    // The three iteration-file IDs are rejected early unless the type belongs to
                    // the Aspen Plus or Aspen HYSYS families; the message names the model.
                    if (iModelType != ModelTypeEnum.AspenPlusRTO && iModelType != ModelTypeEnum.AspenPlusOnly&&iModelType!=ModelTypeEnum.AspenHYSYSShared&&iModelType!=ModelTypeEnum.AspenHYSYS&&iModelType!=ModelTypeEnum.AspenPlusRTODetail)
                    {
                        sErrorMsg =string.Format(m_Format_RTOWatchModelNotAplusHYSYS, xModel.ModelName);
                        goto OnErr;
                    }
                }
                // sDateTimeExt stays empty for the log and report files, so only iteration-file
                // content gets a header line.
                sDateTimeExt="";
                // The five log and report IDs each map to a fixed file name in the model's own
                // online folder.
                if (iEOFileID==EOFileEnum.TxtFileForCase1)
                {
                    sFile = Path.Combine(xModel.OnDirModelFolder, "apoImp.prt");
                }
                else if (iEOFileID==EOFileEnum.TxtFileForCase2)
                {
                    sFile = Path.Combine(xModel.OnDirModelFolder, "optgvc.log");
                }
                else if (iEOFileID == EOFileEnum.TxtFileForFullMove)
                {
                    sFile = Path.Combine(xModel.OnDirModelFolder, "prmgvc.log");
                }
                else if (iEOFileID == EOFileEnum.MoveRptFile)
                {
                    sFile = Path.Combine(xModel.OnDirModelFolder, "move.rpt");
                }
                else if (iEOFileID == EOFileEnum.FullMoveRptFile)
                {
                    sFile = Path.Combine(xModel.OnDirModelFolder, "fullmove.rpt");
                }
                else if (iEOFileID == EOFileEnum.ImportFileForAspenPlus)
                {
                    // For Aspen Plus types, the solution mode of case 1 chooses the file: 1 is
                    // par.itr, 2 is rec.itr, and 0 is sim.itr. For example, SolMode 2 returns
                    // "rec.itr" followed by a line break and then the file text.
                    if (iModelType == ModelTypeEnum.AspenPlusRTO|| iModelType == ModelTypeEnum.AspenPlusOnly|| iModelType == ModelTypeEnum.AspenPlusRTODetail)
                    {
                        sErrorMsg = GetSolMode(m_dicMIDAPModel[m_MID_ForRTOWatch],1,out iSolMode);
                        if (sErrorMsg != "")
                        {
                            goto OnErr;
                        }
                        if (iSolMode == 1)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "par.itr");
                            sDateTimeExt = "par.itr";
                        }
                        else if (iSolMode == 2)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "rec.itr");
                            sDateTimeExt = "rec.itr";
                        }
                        else if (iSolMode == 0)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "sim.itr");
                            sDateTimeExt = "sim.itr";
                        }
                        else
                        {
                            sErrorMsg = AOLLocalization.Properties.Resources.UnexpectedSolutionTypeForCase1;
                            goto OnErr;
                        }
                    }
                    else if (iModelType == ModelTypeEnum.AspenHYSYSShared|| iModelType == ModelTypeEnum.AspenHYSYS)
                    {
                        // For HYSYS types, the modes come back as a list whose index i corresponds
                        // to HEOTopLevelSubflowsheetList[i], so both are read with the same index.
                        sErrorMsg = GetHEOSolMode(1, xModel, out lSolMode);
                        if (sErrorMsg != "")
                        {
                            goto OnErr;
                        }
                        lstFileName = new List<string>();
                        lstHEOTopLevelSubflowsheetName = new List<string>();
                        // Any unexpected mode aborts the whole request with an error, even if
                        // earlier subflowsheets already added names.
                        for (int i = 0; i < lSolMode.Count; i++)
                        {
                            iSolMode = lSolMode[i];
                            sHEOTopLevelSubflowsheetName = xModel.HEOTopLevelSubflowsheetList[i];
                            if (iSolMode == 1)    //par
                            {
                                sHEOFileName = FileNames.GenericFileNameToHEOFileName("par.itr", sHEOTopLevelSubflowsheetName);

                                // HYSYS files are looked up in m_RTOWatchModelOnlineDir, not in
                                // the model folder, and only files that exist are listed along
                                // with their subflowsheet name.
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                               
                                }
                            }
                            else if (iSolMode == 2)//rec
                            {
                                sHEOFileName = FileNames.GenericFileNameToHEOFileName("rec.itr", sHEOTopLevelSubflowsheetName);
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                                   
                                }
                            }
                            else if (iSolMode == 0)//sim
                            {
                                sHEOFileName= FileNames.GenericFileNameToHEOFileName("sim.itr", sHEOTopLevelSubflowsheetName);
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                                    
                                }
                            }
                            else
                            {
                                sErrorMsg = AOLLocalization.Properties.Resources.UnexpectedSolutionTypeForCase1;
                                goto OnErr;
                            }
                        }
                        // The HYSYS path ends here with the lists filled and sFilecontent empty;
                        // no file content is read.
                        goto OnErr;
                    }
                    else
                    {
                        sErrorMsg = string.Format(AOLLocalization.Properties.Resources.ThisOperationIsOnlyApplicableWhenAnAspenPlusOrAspenHYSYSModelIsRunningInRTOModeAndRTOCyclBBB);
                        goto OnErr;
                    }
                }
                else if (iEOFileID == EOFileEnum.OptFileForAspenPlus)
                {
                    // The optimization file follows the same pattern as the import file but uses
                    // case 2, where mode 3 selects opt.itr instead of par.itr.
                    if (iModelType == ModelTypeEnum.AspenPlusRTO || iModelType == ModelTypeEnum.AspenPlusOnly|| iModelType == ModelTypeEnum.AspenPlusRTODetail)
                    {
                        sErrorMsg = GetSolMode(m_dicMIDAPModel[m_MID_ForRTOWatch], 2, out iSolMode);
                        if (sErrorMsg != "")
                        {
                            goto OnErr;
                        }
                        if (iSolMode == 3)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "opt.itr");
                            sDateTimeExt = "opt.itr";
                        }
                        else if (iSolMode == 2)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "rec.itr");
                            sDateTimeExt = "rec.itr";
                        }
                        else if (iSolMode == 0)
                        {
                            sFile = Path.Combine(xModel.OnDirModelFolder, "sim.itr");
                            sDateTimeExt = "sim.itr";
                        }
                        else
                        {
                            sErrorMsg = AOLLocalization.Properties.Resources.UnexpectedSolutionTypeForCase1;
                            goto OnErr;
                        }
                    }
                    else if (iModelType == ModelTypeEnum.AspenHYSYSShared || iModelType == ModelTypeEnum.AspenHYSYS)
                    {
                        sErrorMsg = GetHEOSolMode(2, xModel, out lSolMode);
                        if (sErrorMsg != "")
                        {
                            goto OnErr;
                        }
                        lstFileName = new List<string>();
                        lstHEOTopLevelSubflowsheetName = new List<string>();
                        for (int i = 0; i < lSolMode.Count; i++)
                        {
                            iSolMode = lSolMode[i];
                            sHEOTopLevelSubflowsheetName = xModel.HEOTopLevelSubflowsheetList[i];
                            // Mode 3 selects opt.itr for each subflowsheet; mode 1 has no branch
                            // here and falls into the error branch.
                            if (iSolMode == 3)//opt
                            {
                                sHEOFileName = FileNames.GenericFileNameToHEOFileName("opt.itr", sHEOTopLevelSubflowsheetName);
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                               
                                }
                            }
                            else if (iSolMode == 2)//rec
                            {
                                sHEOFileName = FileNames.GenericFileNameToHEOFileName("rec.itr", sHEOTopLevelSubflowsheetName);
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                                   
                                }
                            }
                            else if (iSolMode == 0)//sim
                            {
                                sHEOFileName= FileNames.GenericFileNameToHEOFileName("sim.itr", sHEOTopLevelSubflowsheetName);
                                sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                                if (File.Exists(sFile))
                                {
                                    lstFileName.Add(sHEOFileName);
                                    lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                                    
                                }
                            }
                            else
                            {
                                sErrorMsg = AOLLocalization.Properties.Resources.UnexpectedSolutionTypeForCase2;
                                goto OnErr;
                            }
                        }
                        goto OnErr;
                    }
                    else
                    {
                        sErrorMsg = string.Format(AOLLocalization.Properties.Resources.ThisOperationIsOnlyApplicableWhenAnAspenPlusOrAspenHYSYSModelIsRunningInRTOModeAndRTOCyclBBB);
                        goto OnErr;
                    }
                }
                else if (iEOFileID == EOFileEnum.FullFileForAspenPlus)
                {
                    if (iModelType == ModelTypeEnum.AspenPlusRTO || iModelType == ModelTypeEnum.AspenPlusOnly|| iModelType == ModelTypeEnum.AspenPlusRTODetail)
                    {
                        // The full optimization file does not depend on a solution mode: Aspen
                        // Plus models always use full_opt.itr.
                        sFile = Path.Combine(xModel.OnDirModelFolder, "full_opt.itr");
                        sDateTimeExt = "full_opt.itr";
                    }
                    else if (iModelType == ModelTypeEnum.AspenHYSYSShared || iModelType == ModelTypeEnum.AspenHYSYS)
                    {
                        // Unlike the import and optimization branches, this loop adds every
                        // subflowsheet's file name without checking that the file exists, and it
                        // consults no solution mode.
                        lstFileName = new List<string>();
                        lstHEOTopLevelSubflowsheetName = new List<string>();
                        for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                        {
                            sHEOTopLevelSubflowsheetName = xModel.HEOTopLevelSubflowsheetList[i];
                            sHEOFileName = FileNames.GenericFileNameToHEOFileName("full_opt.itr", sHEOTopLevelSubflowsheetName);
                            sFile = Path.Combine(m_RTOWatchModelOnlineDir, sHEOFileName);
                            lstFileName.Add(sHEOFileName);
                            lstHEOTopLevelSubflowsheetName.Add(xModel.HEOTopLevelSubflowsheetList[i]);                            
                        }
                        goto OnErr;
                    }
                    else
                    {
                        sErrorMsg = string.Format(AOLLocalization.Properties.Resources.ThisOperationIsOnlyApplicableWhenAnAspenPlusOrAspenHYSYSModelIsRunningInRTOModeAndRTOCyclBBB);
                        goto OnErr;
                    }
                }
                else
                {
                    // An ID that none of the branches handle is reported by its numeric value.
                    sErrorMsg = string.Format(AOLLocalization.Properties.Resources.UnknownEOFileID, ((short)iEOFileID).ToString());
                    goto OnErr;
                }

                //We already have sFile fully qualified file name when we have a single file to retrieve

                if (!File.Exists(sFile))
                {
                    // Reached only by the single-file cases, where sFile already holds a full
                    // path; the error shows that path.
                    sErrorMsg = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sFile);
                    goto OnErr;
                }
                // Aspen Plus iteration files are read through GetFileContentWOLocking, which
                // reports errors as text. The log and report files use GetFileContent, which
                // reports a bool, so the error message is built here.
                if (iEOFileID == EOFileEnum.ImportFileForAspenPlus ||
                    iEOFileID == EOFileEnum.OptFileForAspenPlus ||
                    iEOFileID == EOFileEnum.FullFileForAspenPlus)
                {
                    sErrorMsg = FileFolderUtils.GetFileContentWOLocking(sFile, out sFilecontent);
                    if (sErrorMsg != "")
                    {
                        goto OnErr;
                    }
                }
                else
                {
                    if (!FileFolderUtils.GetFileContent(sFile, out sFilecontent))
                    {
                        sErrorMsg = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveContentFromFile, sFile);
                        goto OnErr;
                    }
                }
                if (sDateTimeExt != "")
                {
                    // The generic file name becomes the first line. For example, opt.itr content
                    // is returned as "opt.itr" followed by a line break and then the file text.
                    sFilecontent = sDateTimeExt + "\r\n" + sFilecontent;
                }
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnErr:
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }
        /// <summary>
        /// Moves optgvc.log and prmgvc.log in the model's online folder to .bak copies, so that
        /// GetEOFileContent finds no current log until new ones are written.
        /// </summary>
        public static string BackupFiles(IEngModel xModel)
        {
            string sErrorMsg = "";
            try
            {
                // Each file is handled by BackupAFile; a missing file is skipped without an error.
                sErrorMsg = BackupAFile(Path.Combine(xModel.OnDirModelFolder, "optgvc.log"));

                sErrorMsg = BackupAFile(Path.Combine(xModel.OnDirModelFolder, "prmgvc.log"));
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Renames a file to the same name with ".bak" appended by copying and then deleting. For
        /// example, prmgvc.log becomes prmgvc.log.bak. A file that does not exist returns success
        /// and changes nothing.
        /// </summary>
        public static string BackupAFile(string sFilePathName)
        {
            string sErrorMsg = "";
            try
            {
                if (File.Exists(sFilePathName))
                {
                    // Overwrite is on, so an older .bak from a previous backup is replaced.
                    File.Copy(sFilePathName, sFilePathName + ".bak", true);
                    // The original is deleted only after the copy succeeded. If the delete throws,
                    // the .bak copy remains and the error is returned.
                    File.Delete(sFilePathName);
                }
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErrorMsg;
        }
        /// <summary>
        /// Reads one of the model's XFile write flags, selected by a numeric file ID from 3 to 15.
        /// ostat is 0 when the ID is known and -1 otherwise. Exceptions are rethrown with the
        /// routine name appended, not returned.
        /// </summary>
        public static void GetXFileWriteFlag(IEngModel xModel, short iFileID, out short iFlagOut, out int ostat)
        {
            string sErrorMsg = "";
            ostat = 0;
            iFlagOut = 0;
            try
            {
                // IDs 3 to 6 map to the case 1 flags, 7 to 10 to the case 2 flags, 11, 13 and 14
                // to the full flags, and 15 to the base reference flag.
                switch (iFileID)
                {
                    case 3:
                        iFlagOut = xModel.XFileCase1DCSWrf;
                        break;

                    case 4:
                        iFlagOut = xModel.XFileCase1VCWrf;
                        break;

                    case 5:
                        iFlagOut = xModel.XFileCase1InpWrf;
                        break;

                    case 6:
                        iFlagOut = xModel.XFileCase1ResWrf;
                        break;

                    case 7:
                        iFlagOut = xModel.XFileCase2DCSWrf;
                        break;

                    case 8:
                        iFlagOut = xModel.XFileCase2VCWrf;
                        break;

                    case 9:
                        iFlagOut = xModel.XFileCase2InpWrf;
                        break;

                    case 10:
                        iFlagOut = xModel.XFileCase2ResWrf;
                        break;

                    case 11:
                        iFlagOut = xModel.XFileFullVCWrf;
                        break;

                    case 13:
                        iFlagOut = xModel.XFileFullInpWrf;
                        break;

                    case 14:
                        iFlagOut = xModel.XFileFullResWrf;
                        break;

                    case 15:
                        iFlagOut = xModel.XFileBaseRefWrf;
                        break;

                    // IDs 12, 0 to 2 and anything above 15 fall here, giving iFlagOut 0 with ostat
                    // -1.
                    default:
                        ostat = -1;
                        iFlagOut = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrorMsg.Length > 0)
            {
                sErrorMsg = sErrorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // Unlike the other methods, the wrapped error is thrown, so callers must handle an
                // exception rather than check a return value.
                throw new Exception(sErrorMsg);
            }
        }
    }
}
