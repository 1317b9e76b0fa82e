using System;
using AOLUtils;
using AOLServiceDLL;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.IO;
using System.Reflection;
using APSERVERDLLLib;
using System.Web;
using ASCClassLib380;

namespace AOLEngineDLL
{
    //Main Class
    public partial class EngineDLLAppContent : ClientAppContent
    {        
        #region DVR History Functions

        /// <summary>
        /// NextModel: Sets history device for generating OpenOnline history document
        /// </summary>
        /// <param name="xModel">IEngModel (object) - Engine Model</param>
        /// <param name="sHistFile">String - Name of OpenOnline history device file</param>
        /// <param name="sCaseStr">String - Case (PARAMETER, OPTIMIZER, FULLSOLVE)</param>
        /// <returns>Integer - Status code (0 - no errors, -2 - history device could not be set)</returns>
        public static int SetHistoryDeviceDvr(IEngModel xModel, string sHistFile, string sCaseStr)
        {
            string sErrMsg = "";
            int iStatus = 0;
            try
            {
                // The device is always set with an empty name before the requested file. This also
                // happens when sHistFile is empty, which leaves only the empty setting in place.
                SetHistoryDeviceSvr(xModel, "");
                if (sHistFile != "")
                {
                    if (SetHistoryDeviceSvr(xModel, sHistFile) != 0)
                    {
                        // -2 is returned only when setting the named device fails. An exception is
                        // logged but still returns 0.
                        iStatus = -2;
                        MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ErrorInvokingHISTORYDEVICECommand, true);
                        goto devalEnd;
                    }
                    if (sCaseStr != "")
                    {
                        // The case header is upper-cased and time-stamped, with two blank lines
                        // before and after it. Nothing is written when sCaseStr is empty.
                        string sOneLine = string.Concat("\r\n\r\n", sCaseStr.ToUpper(), " case - Starting ", AOLTime.AOLTimeStamp(), "\r\n\r\n");
                        HistdevWriteSvr(xModel, sOneLine);
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }
devalEnd:
            if (sErrMsg.Length > 0)
            {
                sErrMsg = string.Concat(sErrMsg, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrMsg);
            }
            return iStatus;
        }

        /// <summary>
        /// This always returns 0. A write failure is only logged.
        /// </summary>
        private static int HistdevWriteSvr(IEngModel xModel, string sOneLine)
        {
            string sErrMsg = "";
            int iStatus = 0;
            try
            {
                xModel.APServer.WriteHistory(sOneLine);
            }
            catch (Exception ex)
            {
                sErrMsg = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg = string.Concat(sErrMsg, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErrMsg);
            }
            return iStatus;
        }

        /// <summary>
        /// HISTUpdLst:  Determines whether the history list is updated and which history directory is removed
        /// </summary>
        /// <param name="xModel">IEngModel (model object) - Engine Model</param>
        /// <param name="sParmSolve">String - RTO Parameteric Solve Status (Incomplete, Not Successfull, Successful)</param>
        /// <param name="sOptSolve">String - RTO Optimizer Solve Status (Incomplete, Not Successfull, Successful)</param>
        /// <param name="NCase">Short - Flag to indicate the number of model case = 2 Parameteric and Optimizer, = 1 FullSolves, or = 0 None</param>
        /// <param name="iUpdateFlag">Short - 1 if the current history record is to be updated, otherwise 0</param>
        /// <param name="sRemovedDir">String - Path of the history directory to remove, or empty</param>
        /// <param name="ostat">Integer - Status code</param>
        public static void apo_HistUpdLst(IEngModel xModel, string sParmSolve, string sOptSolve, short NCase, out short iUpdateFlag, out string sRemovedDir, out int ostat)
        {
            string sErr = "";
            ostat = 0;
            iUpdateFlag = 0;
            sRemovedDir = "";

            try
            {
                EOHist xJHist;
                short iSolveFlag;
                // The leading space matches the part of the start key that is compared from
                // character 24.
                string sModelName = " " + xModel.ModelName;
                short iRemoveRow = 0;                   // History row whose directory is removed

                // Determine solve flag
                if (NCase > 1)
                {
                    // With two cases, success depends on the optimizer. Otherwise it depends on
                    // the parameter (or full) solve.
                    iSolveFlag = (short)(sOptSolve == "SUCCESSFUL" ? 1 : 0);
                }
                else
                {
                    iSolveFlag = (short)(sParmSolve == "SUCCESSFUL" ? 1 : 0);
                }

                // The collection still holds the current run. With a limit of 5, a count of 5 or
                // fewer removes nothing. iRemoveRow stays 0, so the block at histrow returns only
                // the update flag.
                if (xModel.EOHistCol.Count <= m_NumHistDirPerModel)
                {
                    // History collection has fewer records than allowed (not full) - nothing to remove
                    iUpdateFlag = 1;
                    goto histrow;
                }

                // Init. counters
                short iSolveCount = 0;                  // # of model solve records is history when new record is added
                short iFailedSolveCount = 0;            // # of model failed solve records in history when new record is added
                short iFailedSolveRow = -1;             // Failed solve column from History collection
                short iSolveCountMinRow = -1;           // Solved solve column from History collection

                // Determine History index
                for (int i = xModel.EOHistCol.Count - 1; i > 0; i--)
                {
                    xJHist = (EOHist)xModel.EOHistCol[i];
                    // The key from character 24 onward is compared, ignoring case, with a space
                    // plus the model name. Only records of this model are counted.
                    if (string.Compare(xJHist.StartDateTimeWithMSEnUSModelName.Substring(24), sModelName, true) == 0)
                    {

                        // A record counts as good if the optimizer succeeded, or if only the
                        // parameter case ran ("NOT RUN" optimizer) and it succeeded. Every other
                        // combination counts as failed.
                        if ((xJHist.OptSolve == "SUCCESSFUL") || ((xJHist.ParmSolve == "SUCCESSFUL") && (xJHist.OptSolve == "NOT RUN")))
                        {
                            iSolveCount++;
                            iSolveCountMinRow = (Int16)i;
                        }
                        else
                        {
                            iFailedSolveCount++;
                            iFailedSolveRow = (Int16)i;
                        }
                    }
                }
                if (iSolveFlag > 0)
                {
                    // Latest solve was good
                    if ((m_MinHistFailedDirPerModel <= 0) || (iFailedSolveCount > m_MinHistFailedDirPerModel))
                    {
                        // Failed minimum maintained - remove a failed solve if solve sets are short, otherwise the oldest record
                        if ((iSolveCount < m_MinHistSolveDirPerModel) && (iFailedSolveRow > 0))
                        {
                            iRemoveRow = iFailedSolveRow;
                        }
                        else
                        {
                            iRemoveRow = 1;
                        }
                    }
                    else
                    {
                        // Minimum failed solves not maintained for this model - remove earliest solve
                        iRemoveRow = iSolveCountMinRow;
                    }
                }
                else
                {
                    // Latest solve failed
                    if ((m_MinHistSolveDirPerModel <= 0) || (iSolveCount > m_MinHistSolveDirPerModel))
                    {
                        // Either no minimum or enough solves - remove a solve if failed sets are short, otherwise the oldest record
                        if ((iFailedSolveCount < m_MinHistFailedDirPerModel) && (iSolveCountMinRow > 0))
                        {
                            iRemoveRow = iSolveCountMinRow;
                        }
                        else
                        {
                            iRemoveRow = 1;
                        }
                    }
                    else
                    {
                        // Solves are going to be needed - remove earliest failed solve, otherwise the oldest record
                        iRemoveRow = (iFailedSolveRow > 0) ? iFailedSolveRow : (short)1;
                    }
                }
            histrow:
                if (iRemoveRow >= 1)
                {
                    iUpdateFlag = 1;
                    sRemovedDir = ((EOHist)(xModel.EOHistCol[iRemoveRow])).PathName;
                }
            }
            catch (Exception ex)
            {
                sErr = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }
            if (sErr.Length > 0)
            {
                sErr = string.Concat(sErr, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
            }

        }

        /// <summary>
        /// preTask, HISTInit:  Initializes data structures and prepares history file - beginning of loop
        /// </summary>
        /// <param name="xModel">IEngModel (model object) - Engine Model</param>
        /// <param name="ostat">Integer - Returned status code (0 - no errors)</param>
        public static void apo_HistInit(IEngModel xModel, out int ostat)
        {
            string sErr = "";
            ostat = 0;
            try
            {
                int iStat;
                if (m_HistAccess != 1) { goto histpiinit; }         // History access is not active - exit
                if (m_NumHistDirPerModel <= 0) { goto histpiinit; }    // No history files are being maintained

                if (xModel.EOHistCol == null)
                {
                    // Model History does not exist yet - so create the collection and load any existing file

                    xModel.EOHistCol = new Collection();

                    // Fill history collection

                    apo_LoadHistFile(xModel, out iStat);
                    // The load status is discarded. A missing or unreadable listing file leaves an
                    // empty collection, and the run continues.
                    iStat = 0;
                }

                // Make new current history dir object
                EOHist xJHist = new EOHist();

                // Make the new history directory
                xJHist.MakeDir();

                // Copy over RTO and History informationo history directory
                xJHist.HistCopy(xModel, -1);

                // Only the oldest entry, at index 1, is checked. A record still marked
                // "Incomplete" there is taken as a run that never finished, so its folder and its
                // entry are dropped before the new run is added.
                if (xModel.EOHistCol.Count > 0 && (((EOHist)(xModel.EOHistCol[1])).ParmSolve == "Incomplete"))
                {
                    ((EOHist)(xModel.EOHistCol[1])).RemoveDir();
                    xModel.EOHistCol.Remove(1);
                }

                // Add current history record to top of list
                string sKeyHistDir = AOLTime.DateTimeWithMSEnUSModelName2DirName(xJHist.StartDateTimeWithMSEnUSModelName).ToUpper();
                // The key is the directory form of the start stamp, in upper case. The same key is
                // built in apo_LoadHistFile. The VB Collection throws on a duplicate key.
                xModel.EOHistCol.Add(xJHist, sKeyHistDir, (object)null, (object)null);

                // Begin pruning off any excessive directories
                while (xModel.EOHistCol.Count > (m_NumHistDirPerModel + 1))
                {
                    // Each step has its own try, so a failure reading, removing or deleting one
                    // entry does not stop the other steps.
                    try
                    {
                        xJHist = (EOHist)xModel.EOHistCol[1];
                    }
                    catch
                    {
                    }
                    try
                    {
                        xModel.EOHistCol.Remove(1);
                    }
                    catch
                    {
                    }
                    try
                    {
                        xJHist.RemoveDir();
                    }
                    catch
                    {
                    }
                    xJHist = null;
                }
                // End HISTInit
            }

            catch (Exception ex)
            {
                sErr = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }
        histpiinit:
            if (sErr.Length > 0)
            {
                sErr = string.Concat(sErr, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
            }
        }

        /// <summary>
        /// HISTUpd:  Updates history file for Model Name Collection
        /// </summary>
        /// <param name="xModel">IEngModel (model object) - Engine Model</param>
        /// <param name="sEndDateTimeWithMSEnUSModelName">String - RTO Case End Start DateTime in format MMddyyyyhhmmsssssss10 for Parameteric Perhaps Optimizer or FullSolves</param>
        /// <param name="sParmSolve">String - RTO Parameteric Solve Status (Incomplete, Not Successfull, Successful)</param>
        /// <param name="sOptSolve">String - RTO Optimizer Solve Status (Incomplete, Not Successfull, Successful)</param>
        /// <param name="sFullSolve">String - RTO FullSolve Solve Status (Incomplete, Not Successfull, Successful)</param>
        /// <param name="NCase">Short - Flag to indicate the number of model case = 2 Parameteric and Optimizer, = 1 FullSolves, or = 0 None</param>
        /// <param name="ostat">Integer - Status code</param>
        public static void apo_HistUpd(IEngModel xModel, string sEndDateTimeWithMSEnUSModelName, string sParmSolve, string sOptSolve, string sFullSolve, short NCase, out int ostat)
        {
            string sErr = "";
            int iStat;
            string sRemoved = "", sRemovedKey = "";
            short iUpdates, iRemovedDirCount;
            EOHist xJHist = null;
            ostat = 0;
            try
            {
                if (m_HistAccess != 1) { goto hpuend; }         // History access is not active - exit
                if (m_NumHistDirPerModel <= 0) { goto hpuend; }    // No history files are being maintained

                apo_HistUpdLst(xModel, sParmSolve, sOptSolve, NCase, out iUpdates, out sRemoved, out iStat);
                if (iStat != 0)
                {
                    // -88 is the only failure status this routine sets. Exceptions are logged, and
                    // ostat is left at 0.
                    ostat = -88;
                    MessageUtils.LogMessageToEngineLog(m_fnEngine, AOLLocalization.Properties.Resources.ProblemUpdatingHistoryList, true);
                    goto hpuend;
                }
                if (iUpdates == 1)
                {
                    // The loop finds the entry whose start stamp equals the current run's start
                    // stamp. That entry receives the end time and the statuses.
                    foreach (EOHist ostep in xModel.EOHistCol)
                    {
                        xJHist = ostep;
                        if (xJHist.StartDateTimeWithMSEnUSModelName == m_RTOSolution.StartDateTimeWithMSEnUSModelName)
                        {
                            break;
                        }
                    }

                    xJHist.HistCopy(xModel, 1);
                    xJHist.EndDateTimeWithMSEnUSModelName = sEndDateTimeWithMSEnUSModelName;
                    xJHist.ParmSolve = sParmSolve;
                    xJHist.OptSolve = sOptSolve;
                    xJHist.FullSolve = sFullSolve;
                }
                // Remove History Directory - Obtain Key first
                sRemovedKey = "";
                if (sRemoved != "")
                {
                    // The folder is deleted for every entry with the removed path. The key of the
                    // last such entry is kept for the removal below.
                    foreach (EOHist ostep in xModel.EOHistCol)
                    {
                        xJHist = ostep;
                        if (xJHist.PathName == sRemoved)
                        {
                            xJHist.RemoveDir();
                            sRemovedKey = xJHist.StartDateTimeWithMSEnUSModelName;
                        }
                    }
                    if (sRemovedKey != "")
                    {
                        iRemovedDirCount = 0;
                        // Collection indexes start at 1. The entry is removed by position once it
                        // is found by its start stamp.
                        for (short i = 1; i <= xModel.EOHistCol.Count; i++)
                        {

                            if (((EOHist)(xModel.EOHistCol[i])).StartDateTimeWithMSEnUSModelName == sRemovedKey)
                            {
                                iRemovedDirCount = i;
                                break;
                            }
                        }
                        if (iRemovedDirCount > 0)
                        {
                            xModel.EOHistCol.Remove(iRemovedDirCount);
                        }
                    }
                }

                // Update History Listing (part 2)
                apo_HistFil(xModel, out iStat);

                // End HISTUpd
            }
            catch (Exception ex)
            {
                sErr = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }

        hpuend:
            if (sErr.Length > 0)
            {
                sErr = string.Concat(sErr, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
            }

        }

        /// <summary>
        ///  HISTFil:  Updates history file for Model Name Collection
        /// </summary>
        /// <param name="xModel">xModel object (IEngModel) - Engine Model</param>
        /// <param name="ostat">Integer - status code</param>
        public static void apo_HistFil(IEngModel xModel, out int ostat)
        {
            string sErr = "";
            string sFile;
            EOHist xJHist;
            string sData;
            ostat = 0;

            try
            {
                if (m_HistAccess != 1) { goto histvend; }         // History access is not active - exit
                if (xModel.EOHistCol == null) { goto histvend; }         // No EOHistCol to write out
                if (xModel.EOHistCol.Count == 0) { goto histvend; }      // No Hist entries to write out - need at least 1

                string sFileName;
                sErr = AOLUtils.StringUtils.ModelNameToHistDatFileName(xModel.ModelName, out sFileName);
                // A bad file name ends the routine. The error text is then logged at histvend.
                if (sErr != "") { goto histvend; }
                sFile = System.IO.Path.Combine(m_RTOSolution.HistRoot, sFileName);
                List<String> sData_col = new List<String>();

                // Add new count
                sData_col.Add(xModel.EOHistCol.Count.ToString());
                // Now go through history collection building current History file
                if (m_MessageLevel >= 3) { MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.StartingUpdateOfHistDatRecCount, xModel.EOHistCol.Count.ToString()), true); }

                for (int i = 1; i <= xModel.EOHistCol.Count; i++)
                {

                    xJHist = (EOHist)(xModel.EOHistCol[i]);
                    // The " " separator line comes before each record. The loader skips it by
                    // moving its index forward by 2.
                    sData_col.Add(" ");

                    sData_col.Add(xJHist.StartDateTimeWithMSEnUSModelName);
                    sData_col.Add(xJHist.EndDateTimeWithMSEnUSModelName);
                    sData_col.Add(xJHist.ParmSolve);
                    sData_col.Add(xJHist.OptSolve);
                    sData_col.Add(xJHist.FullSolve);
                }
                
                // Write history file
                if (sData_col.Count > 0)
                {
                    sData = string.Join("\r\n", sData_col);
                }
                else
                {
                    sData = " ";
                }
                // The whole file is replaced on each write and is never appended to.
                sErr = FileFolderUtils.PutFileContent(sFile, sData);

                if (sErr != "") { goto histvend; }
                if (m_MessageLevel >= 3) { MessageUtils.LogMessageToEngineLog(m_fnEngine, string.Format(AOLLocalization.Properties.Resources.CompleteUpdateOfHistDatRecCount, xModel.EOHistCol.Count.ToString()), true); }
            }
            catch (Exception ex)
            {
                sErr = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }

        histvend:
            if (sErr.Length > 0)
            {
                sErr = string.Concat(sErr, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
            }
        }

        /// <summary>
        /// preTaskHISTLd:  Load history file and supporting objects
        /// </summary>
        /// <param name="xModel">IEngModel (model object) - Engine Model</param>
        /// <param name="ostat">Integer - status</param>
        public static void apo_LoadHistFile(IEngModel xModel, out int ostat)
        {
            string sErr = "";
            int iCount;
            string sFile;
            ostat = 0;
            try
            {
                // Determine if already loaded
                EOHist xJHist;
                if (m_HistAccess != 1) { goto histlend; }         // History access is not active - exit
                // The caller must create the collection first, as apo_HistInit does. A null
                // collection means nothing is loaded.
                if (xModel.EOHistCol == null) { goto histlend; }         // Do not already have History collection
                // A non-empty collection is not reloaded, so existing keys are never added a
                // second time.
                if (xModel.EOHistCol.Count > 0) { goto histlend; }       // Already loaded ok - exit

                string sFileName;
                sErr = AOLUtils.StringUtils.ModelNameToHistDatFileName(xModel.ModelName, out sFileName);
                if (sErr != "") { goto histlend; }
                sFile = System.IO.Path.Combine(m_RTOSolution.HistRoot, sFileName);
                if (!System.IO.File.Exists(sFile)) { goto histlend; }
                string sFileData;
                if (FileFolderUtils.GetFileContent(sFile, out sFileData) == false)
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveFile, sFile);
                    goto histlend;
                }
                if (sFileData == "")
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.FileIsEmpty, sFile);
                    goto histlend;
                }
                // The file layout matches what apo_HistFil writes. Line 0 holds the count. Each
                // record is a single " " line followed by five lines: start, end, parameter
                // status, optimizer status and full-solve status. For 2 records that is 1 + 2*6 =
                // 13 lines.
                string[] sFileData_arr = sFileData.Split(AOLUtils.AOLConstants.StringArrayNewLine, System.StringSplitOptions.None);
                // First record in file is count of directories
                int k = 0;
                // A file shorter than the count claims ends in an index exception. That exception
                // is caught and logged, and the entries already added stay in place.
                if (!Int32.TryParse(sFileData_arr[k], out iCount)) 
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.FailedToConvertToAnInteger,sFileData_arr[k]);
                    goto histlend;
                }
                for (int i = 0; i < iCount; i++)
                {
                    xJHist = new EOHist();

                    // History Data Line 2
                    k = k +2;
                    string sTmpData = sFileData_arr[k].Trim();
                    string sDateTimeWithMSEnUSModelName = AOLTime.DateTimeWithMSEnUSModelName2DirName(sTmpData);
                    string sModelPath = System.IO.Path.Combine(m_RTOSolution.HistRoot, sDateTimeWithMSEnUSModelName);
                    xJHist.StartDateTimeWithMSEnUSModelName = sTmpData;
                    xJHist.StartDateTimeWithMSEnUSModelNameAsDirName = sDateTimeWithMSEnUSModelName;
                    xJHist.PathName = sModelPath;
                    k = k +1;
                    xJHist.EndDateTimeWithMSEnUSModelName = sFileData_arr[k].Trim();
                    k = k +1;
                    xJHist.ParmSolve = sFileData_arr[k].Trim();
                    k = k +1;
                    xJHist.OptSolve = sFileData_arr[k].Trim();
                    k = k +1;
                    xJHist.FullSolve = sFileData_arr[k].Trim();

                    string sKeyDir = AOLTime.DateTimeWithMSEnUSModelName2DirName(xJHist.StartDateTimeWithMSEnUSModelName).ToUpper();

                    xModel.EOHistCol.Add(xJHist, sKeyDir, (object)null, (object)null);
                }
            }
            catch (Exception ex)
            {
                sErr = string.Concat(ex.Message, "\r\n", ex.StackTrace);
            }

        histlend:
            if (sErr.Length > 0)
            {
                sErr = string.Concat(sErr, "\r\nRoutine=", MethodBase.GetCurrentMethod().ReflectedType.Name, ".", MethodBase.GetCurrentMethod().ToString());
                MessageUtils.LogMessageToEngineLog(m_fnEngine, sErr, true);
            }
        }

        #endregion

    }
}
