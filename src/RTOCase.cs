/*
 * Holds the settings and state of one solve case and manages the iteration files tied to it.
 * Initialize sets the strings to empty or "NOT RUN" and allocates the four-entry TimeOut and
 * CaseSolMode arrays. SetTimeOut and GetTimeOut write and read the timeouts by case number, and
 * SaveItrFile moves the case's .itr files in the model folder aside as .bak copies. Failures are
 * rethrown as a plain Exception whose message carries the original message, stack trace and
 * routine name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AOLUtils;

using Microsoft.VisualBasic;

namespace AOLEngineDLL
{
    public class RTOCase
    {
        /// <summary>
        /// Solve mode used when the model has IsAPlusModel true; -1 makes SaveItrFile leave that
        /// model's files alone.
        /// </summary>
        public short SolMode;
        /// <summary>
        /// Solve-mode text for OOMF and APSSimBridge models, turned into one mode per top-level
        /// subflowsheet by HEOSolModeToOOMFSolMode.
        /// </summary>
        public string HEOSolMode;

        /// <summary>
        /// 0: Process Estimation
        /// 1: Optimization
        /// 2: Top solve
        /// 3: Restart
        /// </summary>
        public short CaseFlag;

        /// <summary> case state
        /// NOT RUN  ACTIVE ENDED ERROR HANGED
        /// </summary>
        public string CaseState;
        public double CaseStartTime;
        public int CaseStartCount;
        public int CaseCompleteCount;
        public short CasePhase;
        public short NumIter;
        public string NumberOfIternationsForTopHEOSubflowsheets;
        public string CaseCommand;

        public string CmdLogFileName;
        public string JouFile;
        public string ReplayJouFile;
        public string DcsJouFile;
        public string ParamJouFile;
        public string VCJouFile;

        public short ResXFileID;

        /// <summary>
        /// One timeout per case number from 0 to 3. Values are stored as float, so a double keeps
        /// only about seven significant digits.
        /// </summary>
        float[] TimeOut;

        public RTOCase()
        {
            Initialize();
        }

        private void Initialize()
        {
            string retStr = "";

            try
            {
                CaseState = "NOT RUN";
                CaseCommand = "";

                CmdLogFileName = "";

                JouFile = "";

                ReplayJouFile = "";
                DcsJouFile = "";
                ParamJouFile = "";
                VCJouFile = "";

                NumberOfIternationsForTopHEOSubflowsheets = "";
                HEOSolMode = "";

                // Four entries, matching case numbers 0 to 3; any other case number throws in
                // SetTimeOut and GetTimeOut and is rethrown with the routine name.
                TimeOut = new float[4];
                CaseSolMode = new short[4];
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(retStr);
            }
        }

        public void SaveItrFile(IEngModel xModel)
        {
            string retStr = "";

            string itrFile = "";

            string itrFileBackup = "";
            // original file name with .bak

            string itrFolder = "";

            string solAspenPlusStr = "";

            try
            {
                itrFolder = xModel.OnDirModelFolder;

                if (xModel.IsAPlusModel == true)
                {
                    // SolMode -1 leaves without error and without touching any file.
                    if (this.SolMode == -1) goto ERR1;

                    // Only the second output is used; the first is overwritten on the next line.
                    FileFolderUtils.GetSolModeStr(this.SolMode, this.CaseFlag, out itrFile, out solAspenPlusStr);

                    // Example: a mode string "S" gives S.itr in the model folder, with the backup
                    // S.itr.bak.
                    itrFile = Path.Combine(itrFolder, solAspenPlusStr + ".itr");

                    itrFileBackup = itrFile + ".bak";

                    if (File.Exists(itrFile) == true)
                    {
                        if (File.Exists(itrFileBackup) == true)
                        {
                            File.Delete(itrFileBackup);
                        }

                        // The copy replaces any older backup. If deleting the original then fails,
                        // the failure is ignored and both files remain.
                        File.Copy(itrFile, itrFileBackup, true);

                        try
                        {
                            File.Delete(itrFile);
                        }
                        catch
                        {
                        }
                    }
                }
                else if (xModel.ModelType == AspenModelBackupType.OOMF || xModel.ModelType == AspenModelBackupType.APSSimBridge)
                {
                    // subflowsheet itr keeping backup
                    List<short> tmpSolMode;

                    // tmpSolMode holds one mode per top-level subflowsheet, in the same order as
                    // HEOTopLevelSubflowsheetList. An error text from the conversion is rethrown.
                    retStr = EngineDLLAppContent.HEOSolModeToOOMFSolMode(xModel, this.HEOSolMode, out tmpSolMode);
                    if (retStr != "") goto ERR1;

                    for (int i = 0; i < xModel.HEOTopLevelSubflowsheetList.Count; i++)
                    {
                        // A mode of -1 leaves that subflowsheet's file untouched.
                        if (tmpSolMode[i] != -1)
                        {
                            FileFolderUtils.GetSolModeStr(tmpSolMode[i], this.CaseFlag, out itrFile, out solAspenPlusStr);

                            // Example: mode string "S" and subflowsheet "A1" give S_A1.itr in the
                            // model folder.
                            itrFile = Path.Combine(itrFolder, solAspenPlusStr + "_" + xModel.HEOTopLevelSubflowsheetList[i] + ".itr");

                            itrFileBackup = itrFile + ".bak";

                            if (File.Exists(itrFile) == true)
                            {
                                if (File.Exists(itrFileBackup) == true)
                                {
                                    File.Delete(itrFileBackup);
                                }

                                File.Copy(itrFile, itrFileBackup, true);

                                try
                                {
                                    File.Delete(itrFile);
                                }
                                catch
                                {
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

        // Reached normally and by the early jumps; an empty retStr returns quietly. Models of any
        // other type also leave without touching files.
        ERR1:

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(retStr);
            }
        }

        public void SetTimeOut(short iCaseNo, double dCaseTimeOut)
        {
            string retStr = "";

            try
            {
                TimeOut[iCaseNo] = (float)dCaseTimeOut;

                // Case 2 also overwrites case 3, so SetTimeOut(3, ...) must come after it to give
                // case 3 a different value. Example: SetTimeOut(2, 60) makes GetTimeOut(3) return
                // 60.
                if (iCaseNo == 2)
                {
                    TimeOut[3] = (float)dCaseTimeOut;
                }
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(retStr);
            }
        }

        public double GetTimeOut(short iCaseNo)
        {
            string retStr = "";

            double dTmp = 1e35;

            try
            {
                dTmp = TimeOut[iCaseNo];
            }
            catch (Exception ex)
            {
                retStr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                throw new Exception(retStr);
            }

            return dTmp;
        }

        /// <summary>
        /// Allocated with four entries in Initialize.
        /// </summary>
        private short[] CaseSolMode;
    }
}
