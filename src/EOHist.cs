/*
 * Keeps one history record for a run: a per-run folder under the solution's HistRoot, named from
 * the run's start time, plus an end time and three solve-status strings that callers set. The
 * constructor reads the start time from EngineDLLAppContent.m_RTOSolution and derives the folder
 * name once. MakeDir deletes and recreates that folder and records it as PathName. HistCopy then
 * copies selected model files from the solution's ModelPath into it, so MakeDir (or the PathName
 * setter) must run before HistCopy. RemoveDir deletes the same folder, and every method turns any
 * exception into a new exception whose message carries the original text, stack trace and routine
 * name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using AOLUtils;

namespace AOLEngineDLL
{
    public class EOHist
    {
        /// <summary>
        /// Empty until MakeDir succeeds; HistCopy builds its destination path from this value.
        /// </summary>
        private string m_PathName;
        private string m_StartDateTimeWithMSEnUSModelName;
        private string m_EndDateTimeWithMSEnUSModelName;

        private string m_ParmSolve;
        private string m_OptSolve;
        private string m_FullSolve;

        /// <summary>
        /// Computed only in Initialize, so a later change through the
        /// StartDateTimeWithMSEnUSModelName setter does not change the folder that MakeDir and
        /// RemoveDir use.
        /// </summary>
        public string StartDateTimeWithMSEnUSModelNameAsDirName;

        public EOHist()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Shared error pattern: the catch stores the message and stack trace here, and a
            // non-empty value is rethrown below with the routine name appended, so callers see a
            // plain Exception rather than the original exception type.
            string retStr = "";

            try
            {
                m_PathName = "";

                // m_RTOSolution must be set before construction; if it is null, the resulting
                // exception is wrapped and rethrown from the constructor.
                m_StartDateTimeWithMSEnUSModelName = EngineDLLAppContent.m_RTOSolution.StartDateTimeWithMSEnUSModelName;
                StartDateTimeWithMSEnUSModelNameAsDirName = AOLTime.DateTimeWithMSEnUSModelName2DirName(m_StartDateTimeWithMSEnUSModelName);

                m_EndDateTimeWithMSEnUSModelName = "";
                // Each solve status starts as "Incomplete" and changes only through the
                // properties.
                m_ParmSolve = "Incomplete";
                m_OptSolve = "Incomplete";
                m_FullSolve = "Incomplete";
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new System.Exception(retStr);
            }
        }

        public string PathName
        {
            get
            {
                return m_PathName;
            }
            set
            {
                m_PathName = value;
            }
        }

        public string StartDateTimeWithMSEnUSModelName
        {
            get
            {
                return m_StartDateTimeWithMSEnUSModelName;
            }
            set
            {
                m_StartDateTimeWithMSEnUSModelName = value;
            }
        }

        public string EndDateTimeWithMSEnUSModelName
        {
            get
            {
                return m_EndDateTimeWithMSEnUSModelName;
            }
            set
            {
                m_EndDateTimeWithMSEnUSModelName = value;
            }
        }

        public string ParmSolve
        {
            get
            {
                return m_ParmSolve;
            }
            set
            {
                m_ParmSolve = value;
            }
        }

        public string OptSolve
        {
            get
            {
                return m_OptSolve;
            }
            set
            {
                m_OptSolve = value;
            }
        }

        public string FullSolve
        {
            get
            {
                return m_FullSolve;
            }
            set
            {
                m_FullSolve = value;
            }
        }


        public void RemoveDir()
        {
            string retStr = "";

            try
            {
                // This is the same path MakeDir builds. Deletion is recursive, a missing folder is
                // not an error, and m_PathName is left unchanged.
                string sTmp = Path.Combine(EngineDLLAppContent.m_RTOSolution.HistRoot, StartDateTimeWithMSEnUSModelNameAsDirName);

                if (Directory.Exists(sTmp) == true)
                {
                    Directory.Delete(sTmp, true);
                }
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new System.Exception(retStr);
            }
        }

        public void MakeDir()
        {
            string retStr = "";

            try
            {
                string sTmp = System.IO.Path.Combine(EngineDLLAppContent.m_RTOSolution.HistRoot, StartDateTimeWithMSEnUSModelNameAsDirName);

                // An earlier folder with this name is removed with all its contents, so a rerun
                // with the same start time begins with an empty folder.
                if (Directory.Exists(sTmp) == true)
                {
                    Directory.Delete(sTmp, true);
                }

                if (Directory.Exists(EngineDLLAppContent.m_RTOSolution.HistRoot) == false)
                {
                    Directory.CreateDirectory(EngineDLLAppContent.m_RTOSolution.HistRoot);
                }

                Directory.CreateDirectory(sTmp);

                // Set only after the folder exists, so a failure above leaves the previous
                // PathName in place.
                m_PathName = sTmp;
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new System.Exception(retStr);
            }
        }

        public void HistCopy(IEngModel xModel, short iMode)
        {
            string retStr = "";

            string[] tmpArr = null;

            // Upper-case names of the model's base files; iMode decides whether these are the only
            // files copied or the ones excluded.
            System.Collections.Generic.HashSet<string> hstNamesToBeSaved = new System.Collections.Generic.HashSet<string>();

            try
            {
                // Example: a model with IsAPlusModel true gives {"BASE.X"}; an OOMF or
                // APSSimBridge model with subflowsheets "a" and "b" gives {"BASE_A.X",
                // "BASE_B.X"}; any other model gives {"BASE.ASNP"}.
                if (xModel.IsAPlusModel == true)
                {
                    hstNamesToBeSaved.Add("BASE.X");
                }
                else
                {
                    if (xModel.ModelType == AspenModelBackupType.OOMF || xModel.ModelType == AspenModelBackupType.APSSimBridge)
                    {
                        foreach (string sTmpName in xModel.HEOTopLevelSubflowsheetList)
                        {
                            hstNamesToBeSaved.Add("BASE_" + sTmpName.ToUpper() + ".X");
                        }
                    }
                    else
                    {
                        hstNamesToBeSaved.Add("BASE" + ".asnp".ToUpper());
                    }
                }

                // Both folders end with a separator because file names are appended by plain
                // string concatenation below.
                string sLocalDir = m_PathName + System.IO.Path.DirectorySeparatorChar;

                string sOnDir = EngineDLLAppContent.m_RTOSolution.ModelPath + System.IO.Path.DirectorySeparatorChar;

                // An empty setting copies nothing. Otherwise the setting is a semicolon-separated
                // list of file-name filters, each trimmed of surrounding spaces.
                if (EngineDLLAppContent.m_SaveFilesToHist != "")
                {
                    tmpArr = EngineDLLAppContent.m_SaveFilesToHist.Split(AOLConstants.CharArraySemicolon);

                    for (int i = 0; i < tmpArr.Length; i++)
                    {
                        tmpArr[i] = tmpArr[i].Trim();
                    }

                    string sTmp;
                    DirectoryInfo divalue = new DirectoryInfo(sOnDir);

                    // Only files directly in ModelPath are examined; subfolders are not searched.
                    foreach (FileInfo sFile in divalue.GetFiles())
                    {
                        sTmp = sFile.Name.ToUpper();

                        for (int i = 0; i < tmpArr.Length; i++)
                        {
                            // Each filter is converted to a regular expression for every file. A
                            // conversion error jumps to ERR1 and is rethrown with the routine
                            // name.
                            retStr = StringUtils.FilterToPattern(tmpArr[i], out string tmpStr);

                            if (retStr.Length > 0) goto ERR1;

                            if (Regex.IsMatch(sTmp, tmpStr, RegexOptions.IgnoreCase) == true)
                            {
                                if (iMode == -1)      // for APlus only for stand alone VBA ModeFile
                                {
                                    // continue moves to the next filter, which reaches the same
                                    // decision, so in this mode a name outside the set is never
                                    // copied.
                                    if (hstNamesToBeSaved.Contains(sTmp) == false)
                                    {
                                        continue;
                                    }

                                    // The copy overwrites a file of the same name in the history
                                    // folder. The break ensures that a file matching several
                                    // filters is copied once.
                                    File.Copy(sOnDir + sFile.Name, sLocalDir + sFile.Name, true);

                                    // break for same pattern match
                                    break;
                                }
                                else if (iMode == 1)    // non-Aplus
                                {
                                    // This is the inverse of mode -1: the base files are skipped
                                    // and every other matching file is copied.
                                    if (hstNamesToBeSaved.Contains(sTmp) == true)
                                    {
                                        continue;
                                    }

                                    File.Copy(sOnDir + sFile.Name, sLocalDir + sFile.Name, true);

                                    // break for same pattern match
                                    break;
                                }
                                else
                                {
                                    // Any other iMode copies every matching file, base files
                                    // included.
                                    File.Copy(sOnDir + sFile.Name, sLocalDir + sFile.Name, true);

                                    // break for same pattern match
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

        // Reached both normally and by the jump on a filter error; a non-empty retStr is rethrown.
        ERR1:

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new System.Exception(retStr);
            }
        }
    }
}
