/*
 * Fans operations out over every top-level EO subflowsheet listed on the model, and parses
 * specification strings that may qualify values with a subflowsheet name. Each method returns an
 * error string, where empty means success, and appends a "Routine=" suffix naming itself; most
 * loops stop at the first subflowsheet that fails and leave earlier ones already processed.
 * Per-subflowsheet results are returned as lists in the same order as HEOTopLevelSubflowsheetList,
 * so callers can pair them by index. HEOSolModeToOOMFSolMode is the shared parser behind
 * XFileNamesForHYSYS, PrintAllSolutionModeFileNames and GetHEOSolMode. SolveHYSYSCase resets and
 * then sets the shared static solver flags m_CxsSolverFailed and m_CxsSolverCompleted, and several
 * methods write to the engine log file m_fnEngine.
 */
using AOLUtils;
using AspenTech.AspenCxs;
using ASCClassLib380;
using SimulatorUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent : ClientAppContent
    {
        /// <summary>
        /// Splits a parameter specification into a subflowsheet name and a parameter name. For
        /// example, "FS1:Flow" gives subflowsheet "FS1" and parameter "Flow", while a bare "Flow"
        /// in a model with a single EO subflowsheet gives "Flow" and the first name in the model's
        /// list. A blank input is not an error: it returns "" and leaves both outputs as "".
        /// </summary>
        public static string GetParameterNameInfoForHYSYS(IEngModel xModel, string sParameterNameIn, string sTagName, out string sTopLevelHEOSubflowsheetName, out string sParameterName)
        {
            string sRetStr = "";
            sTopLevelHEOSubflowsheetName = "";
            sParameterName = "";

            try
            {
                if (!String.IsNullOrWhiteSpace(sParameterNameIn))
                {
                    string sParName = sParameterNameIn.Trim();

                    int ind = sParName.IndexOf(':');

                    if (ind == -1)    // No colon. Expect a single top level enterprise optimization subflowsheet in the simulation model
                    {
                        // The count check uses the hash set, but the name taken below comes from
                        // the list. An unqualified name is only accepted when there is no more
                        // than one top-level subflowsheet to choose from.
                        if (xModel.HEOTopLevelSubflowsheetUHashSet.Count > 1)
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.TheModelHasMoreThanOneEOSubflowsheetParameterNameSpecificationForTagMustIncludeHYSYSEOSubBBB, sTagName);
                        }
                        else
                        {
                            sParameterName = sParName;
                            sTopLevelHEOSubflowsheetName = xModel.HEOTopLevelSubflowsheetList[0];
                        }
                    }
                    else
                    {
                        string[] arrVarName = sParName.Split(AOLConstants.CharArrayColon);
                        // Input such as "A:B:C" splits into three parts and is rejected. Because a
                        // colon was found above, there are always at least two parts here, so
                        // index 1 is valid.
                        if (arrVarName.Length > 2)
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.InvalidParameterNameSpecificationForTagEncountered, sParameterNameIn, sTagName);
                        }
                        else
                        {
                            sTopLevelHEOSubflowsheetName = arrVarName[0].Trim();
                            sParameterName = arrVarName[1].Trim();

                            // Rejects a half-empty pair such as "FS1:" or ":Flow" after trimming.
                            if (String.IsNullOrWhiteSpace(sTopLevelHEOSubflowsheetName) || String.IsNullOrWhiteSpace(sParameterName))
                            {
                                sRetStr = String.Format(AOLLocalization.Properties.Resources.InvalidParameterNameSpecificationForTagEncountered, sParameterNameIn, sTagName);
                            }
                            else
                            {
                                // The name is upper-cased before the lookup, so the user may type
                                // it in any case. The outputs keep the user's casing.
                                if (!xModel.HEOTopLevelSubflowsheetUHashSet.Contains(sTopLevelHEOSubflowsheetName.ToUpper()))
                                {   // Must use the top-level
                                    sRetStr = String.Format(AOLLocalization.Properties.Resources.InvalidTopLevelHYSYSEOSubflowsheetNameEncountered, sTopLevelHEOSubflowsheetName);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Any unexpected exception becomes the returned text, with its stack trace,
                // instead of propagating to the caller.
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                // Every method in this class ends with this pattern: a non-empty error gets the
                // declaring type and method signature appended, so the log shows where the failure
                // arose.
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Writes the same history line to each top-level subflowsheet in list order. On the first
        /// failure it stops, so subflowsheets earlier in the list have already received the line
        /// and later ones have not.
        /// </summary>
        public static string HistdevWriteSvrForHYSYS(IEngModel xModel, string sOneLine)
        {
            string sRetStr = "";

            try
            {
                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sRetStr = HistdevWriteSvrForHYSYSEOSubflowsheet(xModel.CxsCase, sTopLevelEOSubflowsheet, sOneLine);
                    if (sRetStr != "")
                    {
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Builds the path PathToUnitOps / subflowsheet / Variables / EO_History_Line and sets its
        /// "value" attribute through a batch request with a single entry.
        /// </summary>
        public static string HistdevWriteSvrForHYSYSEOSubflowsheet(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, string sOneLine)
        {
            string sRetStr = "";

            try
            {
                string sName;

                CxsBatchRequestData xCxsBatchRequestData = new CxsBatchRequestData();
                sName = CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet);
                sName = CxsPath.CombinePaths(sName, AOLConstants.Variables);
                sName = CxsPath.CombinePaths(sName, AOLConstants.EO_History_Line);
                xCxsBatchRequestData.AddRequest(sName, "value", "", sOneLine);

                // The inner catch turns a failed BatchSet into a localized message naming the line
                // and the subflowsheet. The outer catch only covers failures while building the
                // request.
                try
                {
                    xCxsCase.BatchSet(xCxsBatchRequestData);
                }
                catch (System.Exception exc)
                {
                    sRetStr = String.Format(AOLLocalization.Properties.Resources.ErrorEncoutneredWhileWritingALineToHistoryFor, sOneLine, sTopLevelEOSubflowsheet) + "\r\n" + exc.Message + "\r\n" + exc.StackTrace;
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Pairs the two lists by index, so lstScriptFile[i] is the script for
        /// lstHEOTopLevelSubflowsheetName[i]. If the script list is shorter, the indexer throws and
        /// the catch returns that message. Processing stops at the first subflowsheet whose script
        /// run reports an error.
        /// </summary>
        public static string InvokeScriptSlvrForHYSYSEO(CxsCase xCxsCase, List<string> lstHEOTopLevelSubflowsheetName, List<string> lstScriptFile)
        {
            string sRetStr = "";

            try
            {
                for (int i = 0; i < lstHEOTopLevelSubflowsheetName.Count; i++)
                {   // Flowsheet name
                    sRetStr = HYSYSEOUtils.InvokeScriptSlvrForHYSYSEO(xCxsCase, lstHEOTopLevelSubflowsheetName[i], lstScriptFile[i]);
                    if (sRetStr != "")
                    {
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        public static string ExecuteRestoreSpecScriptForHYSYS(IEngModel xModel, string sScript)
        {
            string sRetStr = "";

            try
            {
                string sNewScript, sNewVarname;

                // Each pass starts again from the original sScript, so the renames made for one
                // subflowsheet do not carry over into the next one's script.
                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    // Every occurrence of `.x"` becomes `_<subflowsheet>.x"`. For example,
                    // `"spec.x"` run for FS1 becomes `"spec_FS1.x"`, so each subflowsheet uses its
                    // own file.
                    sNewVarname = "_" + sTopLevelEOSubflowsheet + ".x\"";
                    sNewScript = sScript.Replace(".x\"", sNewVarname);

                    sRetStr = CxsUtils.ExecuteScriptCommandForHEOSubflowsheet(xModel.CxsCase, sTopLevelEOSubflowsheet, sNewScript);
                    if (sRetStr != "")
                    {
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Applies the same short parameter value and comment to each top-level subflowsheet in
        /// turn, stopping at the first one that reports an error.
        /// </summary>
        public static string SetEBSIntParamForAllHYSYSTopLevelFlowsheet(IEngModel xModel, string sParameterName, short iValue, string sComment)
        {
            string sRetStr = "";

            try
            {
                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sRetStr = HYSYSEOUtils.SetEBSIntParamForHYSYSEO(xModel.CxsCase, sTopLevelEOSubflowsheet, sParameterName, iValue, sComment);
                    if (sRetStr != "")
                    {
                        break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Queries the iteration count of each top-level subflowsheet and stops at the first one
        /// that reports zero. Only when every subflowsheet ran at least once is a summary stored on
        /// the case. For example, FS1 with 3 iterations and FS2 with 5 gives "FS1: 3\r\nFS2: 5".
        /// </summary>
        public static string CheckZeroIterationForHYSYS(IEngModel xModel, RTOCase xRTOCase, out bool bZeroIterFound, out string sTopHEOSubflowsheetWithZeroIter)
        {
            string sRetStr = "";

            bZeroIterFound = false;
            sTopHEOSubflowsheetWithZeroIter = "";

            try
            {
                short iNumberIter;

                // The summary is cleared first, so an early exit through W1 (an error or a zero
                // count) leaves it as "" rather than stale text.
                xRTOCase.NumberOfIternationsForTopHEOSubflowsheets = "";
                List<string> lstRes = new List<string>();

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    // This path is joined with a literal "." instead of CxsPath.CombinePaths,
                    // unlike the other methods here.
                    string sPath = AOLConstants.PathToUnitOps + "." + sTopLevelEOSubflowsheet;
                    sRetStr = HYSYSModelUtils.InqNumberOfIterForAHYSYSSubflowsheet(xModel.CxsCase, sPath, out iNumberIter);
                    if (sRetStr != "")
                    {
                        goto W1;
                    }

                    // Zero iterations is reported through bZeroIterFound, not as an error.
                    // sTopHEOSubflowsheetWithZeroIter is never assigned, so it stays "".
                    if (iNumberIter == 0)
                    {
                        bZeroIterFound = true;
                        goto W1;
                    }

                    lstRes.Add(sTopLevelEOSubflowsheet + ": " + iNumberIter.ToString());        // Subflowsheet with non-zero number of iteration
                }


                if (lstRes.Count > 0)
                {
                    xRTOCase.NumberOfIternationsForTopHEOSubflowsheets = String.Join("\r\n", lstRes);
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Unlike its neighbours, this method reports failure by throwing rather than returning a
        /// string. ostat holds the status of the first non-converged subflowsheet, and sFailText
        /// lists every non-converged subflowsheet, one line each. For example, FS1 with status 2
        /// and FS2 with status 5 give ostat 2 and two lines of text.
        /// </summary>
        public static void InquireConvgSumForHYSYS(IEngModel xModel, out string sFailText, out int ostat)
        {
            string sRetStr = "";

            sFailText = "";
            ostat = 0;

            try
            {
                int iStat;
                string sConvStatusStr;

                List<string> lstFailText = new List<string>();

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sRetStr = HYSYSModelUtils.InquireConvgSumForHYSYSEOSubflowsheet(xModel.CxsCase, CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet), out sConvStatusStr, out iStat);
                    if (sRetStr != "")
                    {
                        break;
                    }

                    // A zero status counts as converged. Only non-zero statuses are recorded.
                    if (iStat != 0)
                    {
                        if (ostat == 0)
                        {
                            ostat = iStat;
                        }

                        lstFailText.Add(sTopLevelEOSubflowsheet + ": " + sConvStatusStr);
                    }
                }

                if (lstFailText.Count > 0)
                {
                    sFailText = String.Join("\r\n", lstFailText);
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // An error from any subflowsheet query, or from an exception, reaches the caller
                // as an exception that carries the routine suffix.
                throw new System.Exception(sRetStr);
            }
        }

        /// <summary>
        /// Returns three parallel lists with one entry per subflowsheet that has a non-zero count
        /// of inactive enabled spec groups. Index k of each list describes the same subflowsheet.
        /// Subflowsheets with a count of zero do not appear at all.
        /// </summary>
        public static string GetInactiveEnabledSpecGroups(IEngModel xModel, out List<int> lstNumOfInactiveEnabledSpecGroups, out List<string> lstHEOSubflowsheetNameWithIssue, out List<string> lstInactiveEnabledSpecGroups)
        {
            string sRetStr = "";

            lstNumOfInactiveEnabledSpecGroups = new List<int>();
            lstHEOSubflowsheetNameWithIssue = new List<string>();
            lstInactiveEnabledSpecGroups = new List<string>();

            try
            {
                string sSpecGroupNames;
                int nInactiveEnabledSpecGroups = 0;

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sRetStr = GetInactiveEnabledSpecGroupsForAnEOSubflowsheet(xModel.CxsCase, sTopLevelEOSubflowsheet, out nInactiveEnabledSpecGroups, out sSpecGroupNames);
                    if (sRetStr != "")
                    {
                        break;
                    }

                    if (nInactiveEnabledSpecGroups != 0)
                    {
                        lstNumOfInactiveEnabledSpecGroups.Add(nInactiveEnabledSpecGroups);
                        lstHEOSubflowsheetNameWithIssue.Add(sTopLevelEOSubflowsheet);
                        lstInactiveEnabledSpecGroups.Add(sSpecGroupNames);
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Reads the count of inactive enabled spec groups from the subflowsheet's Variables node,
        /// then reads that many names from the elements ".Elem0", ".Elem1" and so on, and joins
        /// them with "\n" (not "\r\n"). A null value, or a name that is blank after trimming, ends
        /// the method with a localized error.
        /// </summary>
        public static string GetInactiveEnabledSpecGroupsForAnEOSubflowsheet(CxsCase xCxsCase, string sTopLevelEOSubflowsheet, out int nInactiveEnabledSpecGroups, out string sInactiveEnabledSpecGroups)
        {
            string sRetStr = "";

            nInactiveEnabledSpecGroups = 0;
            sInactiveEnabledSpecGroups = "";

            try
            {
                string sBasePath = CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet);
                sBasePath = CxsPath.CombinePaths(sBasePath, AOLConstants.Variables);

                string sPath = CxsPath.CombinePaths(sBasePath, AOLConstants.EO_Number_of_Inactive_Enabled_Spec_Groups);
                object oVal = xCxsCase.BatchGet(sPath, "value", "");

                if (oVal == null)
                {
                    sRetStr = String.Format(AOLLocalization.Properties.Resources.RetrievedNumberOfInactiveEnabledSpecGroupsForEOSubflowsheetIsNull, sTopLevelEOSubflowsheet);
                    goto W1;
                }

                // The value is unboxed as a double and truncated to int, so 3.0 gives 3. A boxed
                // value of any other type throws InvalidCastException, which the catch turns into
                // the returned text.
                nInactiveEnabledSpecGroups = (int)((double)oVal);
                // With no groups to report, the name list is never read and the name output stays
                // "".
                if (nInactiveEnabledSpecGroups == 0)
                {
                    goto W1;
                }

                List<string> lstRes = new List<string>();

                string sTemplatePath = CxsPath.CombinePaths(sBasePath, AOLConstants.EO_Inactive_Enabled_Spec_Group_Names);
                // Element paths are formed by appending the index directly, so group 0 is read
                // from "<names path>.Elem0".
                sTemplatePath += ".Elem";

                for (int i = 0; i < nInactiveEnabledSpecGroups; i++)
                {
                    string sVal = "";
                    sPath = sTemplatePath + i.ToString();

                    oVal = xCxsCase.BatchGet(sPath, "value", "");

                    if (oVal == null)
                    {
                        sRetStr = String.Format(AOLLocalization.Properties.Resources.RetrievedEOInactiveEnabledSpecGroupNameForIsNull, sPath);
                        goto W1;
                    }

                    sVal = oVal.ToString();
                    sVal = sVal.Trim();

                    if (sVal == "")
                    {
                        sRetStr = String.Format(AOLLocalization.Properties.Resources.RetrievedEOInactiveEnabledSpecGroupNameForIsBlank, sPath);
                        goto W1;
                    }

                    lstRes.Add(sVal);
                }

                sInactiveEnabledSpecGroups = String.Join("\n", lstRes);
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Checks that a per-subflowsheet copy of a file exists in the model folder. The generic
        /// name "base.xml" with subflowsheet FS1 maps to "base_FS1.xml". bExists starts true, so an
        /// empty subflowsheet list reports true with an empty file list. On the first missing file,
        /// lstBaseFile holds only the files found before it.
        /// </summary>
        public static string BaseBaseREfXFileExistsForHEO(IEngModel xModel, string sXFileGenericName, out bool bExists, out string sMissingFileName, out List<string> lstBaseFile)
        {
            string sRetStr = "";

            bExists = true;
            sMissingFileName = "";
            lstBaseFile = new List<string>();

            try
            {
                string sPrefix = Path.GetFileNameWithoutExtension(sXFileGenericName) + "_";
                string sExt = Path.GetExtension(sXFileGenericName);
                string sBaseFile;
                string sBaseFileFullname;

                string sDir = xModel.OnDirModelFolder;

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sBaseFile = sPrefix + sTopLevelEOSubflowsheet + sExt;
                    sBaseFileFullname = Path.Combine(sDir, sBaseFile);

                    if (!File.Exists(sBaseFileFullname))
                    {
                        bExists = false;
                        sMissingFileName = sBaseFile;
                        break;
                    }

                    lstBaseFile.Add(sBaseFile);
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Copies each per-subflowsheet source file (prefix_sub.ext) over the matching destination
        /// name in the model folder. A missing source file is skipped without error. The first
        /// failed copy stops the loop and reports both file names.
        /// </summary>
        public static string CopyBaseXFileForHEO(IEngModel xModel, string sSrcXFileGenericName, string sDesXFileGenericName)
        {
            string sRetStr = "";

            try
            {
                string sPrefix = Path.GetFileNameWithoutExtension(sSrcXFileGenericName) + "_";
                string sExt = Path.GetExtension(sSrcXFileGenericName);
                string sSrcBase, sSrcBaseFullName;

                string sPrefix1 = Path.GetFileNameWithoutExtension(sDesXFileGenericName) + "_";
                string sExt1 = Path.GetExtension(sDesXFileGenericName);
                string sDesBase;


                string sDir = xModel.OnDirModelFolder;

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    sSrcBase = sPrefix + sTopLevelEOSubflowsheet + sExt;
                    sDesBase = sPrefix1 + sTopLevelEOSubflowsheet + sExt1;

                    sSrcBaseFullName = Path.Combine(sDir, sSrcBase);
                    if (File.Exists(sSrcBaseFullName))
                    {
                        try
                        {
                            // The overwrite flag is true, so an existing destination is replaced.
                            File.Copy(sSrcBaseFullName, Path.Combine(xModel.OnDirModelFolder, sDesBase), true);
                        }
                        catch
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.FailedToCopyTo, sSrcBase, sDesBase);
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Asks each top-level subflowsheet to solve, waiting for each one before starting the
        /// next, then checks convergence across all of them. The result is stored in the static
        /// m_CxsSolverFailed. The returned string only reports errors in this process, not a failed
        /// solve.
        /// </summary>
        public static string SolveHYSYSCase(IEngModel xModel)
        {
            string sRetStr = "";

            bool bInterrupted;

            var RetStat = ConvergenceStatusEnum.NO_STATUS;
            List<string> SnapWarnMessages;

            try
            {
                // The shared flags are reset before the loop and passed by reference to the wait,
                // so after the loop they hold whatever the wait left in them.
                m_CxsSolverFailed = false;
                m_CxsSolverCompleted = true;

                foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                {
                    xModel.CxsCase.InvokeAction(CxsPath.CombinePaths(AOLConstants.PathToUnitOps, sTopLevelEOSubflowsheet), "SendMessageFS", new object[] { "ExecuteScriptCXS solve" });
                    // The timeout argument is 3600000 ms, which is one hour per subflowsheet.
                    sRetStr = CxsUtils.WaitForHYSYSToComplete(xModel.CxsCase, xModel.TimeRequiredToConfirmCompletion, false, ref m_CxsSolverFailed, ref m_CxsSolverCompleted, 3600000, out bInterrupted);
                    if (sRetStr != "")
                    {
                        goto W1;
                    }
                }

                // The convergence check covers every subflowsheet and the listed AI block paths in
                // one call, and returns an overall status plus any warning messages.
                sRetStr = CxsUtils.CheckHYSYSConvergence(xModel.CxsCase, false, xModel.HEOTopLevelSubflowsheetList, xModel.PathToAIBlockList, out RetStat, out SnapWarnMessages);

                if (sRetStr.Length > 0)
                {
                    // Jumping past the status mapping leaves m_CxsSolverFailed as the wait last
                    // set it.
                    goto W1;
                }

                if (SnapWarnMessages.Count > 0)
                {
                    // Each warning goes both to the engine log file and to the client panels.
                    foreach (string oneStr in SnapWarnMessages)
                    {
                        MessageUtils.WriteEngineLog(oneStr, m_fnEngine, m_MaxLogFileSize);
                        MessageToClientPanels(oneStr);
                    }
                }

                // If the case converged but sanp has some warning, we should continue

                // Store result of the solver invocation
                if (RetStat == ConvergenceStatusEnum.CONVERGED)
                {
                    m_CxsSolverFailed = false;
                }
                else
                {
                    // Only CONVERGED and CONVERGED_WITH_SNAP_WARNINGS count as success. Every
                    // other status, NO_STATUS included, marks the solver as failed.
                    if (RetStat == ConvergenceStatusEnum.CONVERGED_WITH_SNAP_WARNINGS)
                    {
                        m_CxsSolverFailed = false;
                    }
                    else
                    {
                        m_CxsSolverFailed = true;
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Parses three solution-mode specifications into per-subflowsheet lists, then builds one
        /// file name per subflowsheet from the three modes at the same index. lstName always has
        /// one entry per subflowsheet once parsing succeeds. The out parameter ostat is never set
        /// to anything but 0.
        /// </summary>
        public static string XFileNamesForHYSYS(IEngModel xModel, short FilID, string sHEOSolMode1, string sHEOSolMode2, string sHEOSolMode3, string sDirName, out List<string> lstName, out int ostat)
        {
            string sRetStr = "";

            lstName = new List<string>();
            ostat = 0;

            try
            {
                List<short> lstOOMFSolMode1;
                // All three specifications must parse before any name is built. The first one that
                // fails ends the method.
                sRetStr = HEOSolModeToOOMFSolMode(xModel, sHEOSolMode1, out lstOOMFSolMode1);
                if (sRetStr != "")
                {
                    goto W1;
                }

                List<short> lstOOMFSolMode2;
                sRetStr = HEOSolModeToOOMFSolMode(xModel, sHEOSolMode2, out lstOOMFSolMode2);
                if (sRetStr != "")
                {
                    goto W1;
                }

                List<short> lstOOMFSolMode3;
                sRetStr = HEOSolModeToOOMFSolMode(xModel, sHEOSolMode3, out lstOOMFSolMode3);
                if (sRetStr != "")
                {
                    goto W1;
                }

                string sXFileName;
                int stat;
                for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                {
                    sRetStr = FileFolderUtils.XFileName(FilID, lstOOMFSolMode1[i], lstOOMFSolMode2[i], lstOOMFSolMode3[i], "", out sXFileName, out stat);
                    // A naming error is written to the engine log and then cleared, so it does not
                    // stop the loop. The name returned with that error is still added, which keeps
                    // the list aligned with the subflowsheets.
                    if (sRetStr != "")
                    {
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, sRetStr, true);
                        sRetStr = "";
                    }

                    lstName.Add(sXFileName);
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Turns a case-command specification into one command per top-level subflowsheet, in list
        /// order. Three forms are accepted: a plain command with no "|" or ":" is copied to every
        /// subflowsheet; text with ":" but no "|" is split by StringUtils.OneEntryToArray; and
        /// "Sub:cmd|Sub:cmd" gives explicit pairs. Subflowsheets that are not mentioned get "". For
        /// example, with list [FS1, FS2, FS3], "FS3:b|FS1:a" gives ["a", "", "b"].
        /// </summary>
        public static string DecodeCaseCommand(IEngModel xModel, string sCaseCommands, out List<string> lstCommand)
        {
            string sRetStr = "";

            lstCommand = new List<string>();

            try
            {
                lstCommand = new List<string>();

                string sOneCommand;
                string[] arrCommand0, arrCommand;
                string sHEOSubName, sHEOSubNameUpper;

                Dictionary<string, string> dictCommand = new Dictionary<string, string>();
                if (!String.IsNullOrWhiteSpace(sCaseCommands))
                {
                    string sCaseCommandStr = sCaseCommands.Trim();

                    if (sCaseCommandStr.IndexOf('|') < 0)   // No top-level enterprise optimization name specified. Commands for all EO subflowsheets are same
                    {
                        if (sCaseCommandStr.IndexOf(":") < 0)   // No top-level enterprise optimization name and no :
                        {
                            // No HEO top level is involved
                            foreach (string sTopLevelEOSubflowsheet in xModel.HEOTopLevelSubflowsheetList)
                            {
                                lstCommand.Add(sCaseCommandStr);
                            }

                            // The list is already complete here, so the jump skips the mapping
                            // loop below, which would otherwise add a second set of entries.
                            goto W1;
                        }
                        else    // No top-level enterprise optimization name. Has : so there is a expression
                        {
                            List<string> lstTopLevelEOSubflowsheets = new List<string>();
                            List<string> lstValues = new List<string>();
                            sRetStr = StringUtils.OneEntryToArray(xModel.HEOTopLevelSubflowsheetList, sCaseCommandStr, false, ref lstTopLevelEOSubflowsheets, ref lstValues);
                            if (sRetStr != "")
                            {
                                goto W1;
                            }

                            for (int i = 0; i < lstTopLevelEOSubflowsheets.Count; i++)
                            {
                                // Keys are upper-cased so that the lookup below ignores case. A
                                // repeated name makes Dictionary.Add throw, and the catch returns
                                // that message.
                                dictCommand.Add(lstTopLevelEOSubflowsheets[i].ToUpper(), lstValues[i]);
                            }
                        }
                    }
                    else
                    {   // There is top-level name


                        arrCommand0 = sCaseCommandStr.Split(AOLConstants.CharArrayVerticalBar);
                        for (int i = 0; i < arrCommand0.Length; i++)
                        {
                            // Each segment must hold exactly one colon. Both "FS1" and "FS1:a:b"
                            // are rejected.
                            arrCommand = arrCommand0[i].Trim().Split(AOLConstants.CharArrayColon);
                            if (arrCommand.Length != 2)
                            {   // No : or too many :
                                sRetStr = String.Format(AOLLocalization.Properties.Resources.IncorrectCaseCommandSpecificationEncounteredForHYSYSEOSubflowsheet, arrCommand0[i]);
                                goto W1;
                            }

                            sHEOSubName = arrCommand[0].Trim();
                            sHEOSubNameUpper = sHEOSubName.ToUpper();
                            if (!xModel.HEOTopLevelSubflowsheetUHashSet.Contains(sHEOSubNameUpper))
                            {
                                sRetStr = String.Format(AOLLocalization.Properties.Resources.IsNotAValidTopLevelHYSYSEOSubflowsheetName, sHEOSubName);
                                goto W1;
                            }

                            sOneCommand = arrCommand[1].Trim();
                            // A subflowsheet named twice makes Dictionary.Add throw
                            // ArgumentException, which becomes the returned text.
                            dictCommand.Add(sHEOSubNameUpper, sOneCommand);
                        }
                    }
                }

                // When the specification is blank, the dictionary stays empty and every
                // subflowsheet gets "".
                for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                {
                    sHEOSubNameUpper = xModel.HEOTopLevelSubflowsheetList[i].ToUpper();
                    if (dictCommand.ContainsKey(sHEOSubNameUpper))
                    {
                        lstCommand.Add(dictCommand[sHEOSubNameUpper]);
                    }
                    else
                    {
                        lstCommand.Add("");     // HEO subflowsheet is not handled.
                    }
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Converts a solution-mode specification into one short per top-level subflowsheet, in
        /// list order. "2" with three subflowsheets gives [2, 2, 2], and "FS1:1|FS2:3" gives [1, 3]
        /// for list [FS1, FS2]. A blank specification is an error.
        /// </summary>
        public static string HEOSolModeToOOMFSolMode(IEngModel xModel, string sHEOSolMode, out List<short> lstOOMFSolMode)
        {
            string sRetStr = "";

            lstOOMFSolMode = new List<short>();

            try
            {
                if (String.IsNullOrWhiteSpace(sHEOSolMode))
                {
                    sRetStr = AOLLocalization.Properties.Resources.BlankSolutionModeSpecificationEncountered;
                    goto W1;
                }

                short iSolMode;
                string[] arrSolMode, arrOneSolMode;
                string sHEOSubName, sHEOSubNameUpper;

                Dictionary<string, short> dictSolMode;

                // A single qualified pair without any "|", such as "FS1:1", takes this branch and
                // fails the integer parse.
                if (sHEOSolMode.IndexOf('|') < 0)
                {   // No top level enterprise optimization subflowsheet name specified. Only one solution mode. Use for all.
                    if (!short.TryParse(sHEOSolMode, out iSolMode))
                    {
                        sRetStr = String.Format(AOLLocalization.Properties.Resources.FailedToParseSolutionModelSpecificationIntoAnInteger, sHEOSolMode);
                        goto W1;
                    }

                    foreach (string sSubflowsheeet in xModel.HEOTopLevelSubflowsheetList)
                    {
                        lstOOMFSolMode.Add(iSolMode);
                    }
                }
                else
                {
                    arrSolMode = sHEOSolMode.Trim().Split(AOLConstants.CharArrayVerticalBar);
                    dictSolMode = new Dictionary<string, short>();

                    for (int i = 0; i < arrSolMode.Length; i++)
                    {
                        arrOneSolMode = arrSolMode[i].Trim().Split(AOLConstants.CharArrayColon);
                        // Each "|" segment must be exactly "name:integer". A missing colon, or
                        // more than one, is rejected with a message that shows the segment.
                        if (arrOneSolMode.Length != 2)
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.IncorrectSolutionModeSpecificationEncountneredExpectHYSYSEOSubflowsheetNameAndAnIntegerFoBBB, arrSolMode[i].Trim());
                            goto W1;
                        }

                        sHEOSubName = arrOneSolMode[0].Trim();
                        sHEOSubNameUpper = sHEOSubName.ToUpper();
                        if (!xModel.HEOTopLevelSubflowsheetUHashSet.Contains(sHEOSubNameUpper))
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.IsNotAValidTopLevelHYSYSEOSubflowsheetName, sHEOSubName);
                            goto W1;
                        }

                        if (!Int16.TryParse(arrOneSolMode[1].Trim(), out iSolMode))
                        {
                            sRetStr = String.Format(AOLLocalization.Properties.Resources.FailedToParseSolutionModelSpecificationForHYSYSEOSubflowsheetIntoAnInteger, arrOneSolMode[1].Trim(), sHEOSubName);
                            goto W1;
                        }

                        dictSolMode.Add(sHEOSubNameUpper, iSolMode);
                    }

                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        // Every subflowsheet in the model must appear in the specification. A
                        // missing one makes the dictionary indexer throw KeyNotFoundException, and
                        // a duplicate name makes Add throw above; both become the returned text
                        // through the catch.
                        lstOOMFSolMode.Add(dictSolMode[xModel.HEOTopLevelSubflowsheetList[i].ToUpper()]);
                    }
                }

            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Builds one line per subflowsheet, in the form prefix + name + ": " + case-flag text,
        /// from the case's solution mode and case flag. Each line goes to the journal as soon as it
        /// is built, and all lines go to the engine log together as one block. A journal failure
        /// ends the method before anything is logged.
        /// </summary>
        public static string PrintAllSolutionModeFileNames(IEngModel xModel, RTOCase xEOCase, string sPrefix, bool bToJournalFile, bool bToEngineLog)
        {
            string sRetStr = "";

            try
            {
                List<string> lstSolModeStr;
                List<short> lstOOMFSolMode;
                sRetStr = HEOSolModeToOOMFSolMode(xModel, xEOCase.HEOSolMode, out lstOOMFSolMode);
                if (sRetStr != "")
                {
                    goto W1;
                }

                lstSolModeStr = new List<string>();

                string sXFileDataStr, sCaseFlagStr;
                string sSolModeStr;

                for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                {
                    // Only the case-flag text from this call is used. The file-data text is
                    // discarded.
                    FileFolderUtils.GetSolModeStr(lstOOMFSolMode[i], xEOCase.CaseFlag, out sXFileDataStr, out sCaseFlagStr);

                    sSolModeStr = sPrefix + xModel.HEOTopLevelSubflowsheetList[i] + ": " + sCaseFlagStr;

                    if (bToJournalFile)
                    {
                        sRetStr = JournalComment(xModel, sSolModeStr);
                        if (sRetStr != "")
                        {
                            goto W1;
                        }
                    }

                    if (bToEngineLog)
                    {
                        lstSolModeStr.Add(sPrefix + xModel.HEOTopLevelSubflowsheetList[i] + ": " + sCaseFlagStr);
                    }
                }

                // When bToEngineLog is false the list stays empty, so nothing is logged.
                if (lstSolModeStr.Count > 0)
                {
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, String.Join("\r\n", lstSolModeStr), false);
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr != "")
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }

        /// <summary>
        /// Looks up case iCase in the model's case collection and parses its solution-mode
        /// specification. lstOOMFSolMode stays null when the collection does not exist yet, and it
        /// is otherwise whatever HEOSolModeToOOMFSolMode returned, including an empty list on a
        /// parse error.
        /// </summary>
        public static string GetHEOSolMode(short iCase, IEngModel xModel, out List<short> lstOOMFSolMode)
        {
            string sRetStr = "";

            lstOOMFSolMode = null;

            try
            {
                if (xModel.RTOCaseCol == null)
                {
                    sRetStr = AOLLocalization.Properties.Resources.EOCaseCollectionHasNotBeenCreatedYet;
                    goto W1;
                }

                // The collection entry is cast to RTOCase, so an entry of another type throws
                // InvalidCastException, which the catch returns as text.
                RTOCase xEOCase = (RTOCase)xModel.RTOCaseCol[iCase];

                sRetStr = HEOSolModeToOOMFSolMode(xModel, xEOCase.HEOSolMode, out lstOOMFSolMode);
                if (sRetStr != "")
                {
                    goto W1;
                }
            }
            catch (System.Exception exc)
            {
                sRetStr = exc.Message + "\r\n" + exc.StackTrace;
            }

        W1:
            if (sRetStr.Length > 0)
            {
                sRetStr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            return sRetStr;
        }
    }
}
