/*
 * Startup, unit handling, history folder upkeep and run logging for the application server engine,
 * all as static members sharing the class's static fields. OneTimeInitialization resets caches,
 * flags and process identity once before other work. A run's history folder is created by
 * CreateHistFolder as "<timestamp> <model> Failed" and renamed by RenameHistFolderOnSuccess to end
 * in "Successful". CleanUpHistoryFolders then chooses which folders of a model to keep and hands
 * the rest to DelOldHistFolders, while UpdateHistFolderForACM moves matching "AM_" folders from
 * the online directory into history folders. Errors become a message with the stack trace and
 * routine name, which is either returned or written to the engine log.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Linq;
using AOLUtils;
using AOLLocalization.Properties;
using System.Text.RegularExpressions;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
		/// <summary>
		/// Runs the startup steps in a fixed order: each helper returns an empty string on success,
		/// and a non-empty message jumps to Err so no later step runs on a half-initialized state.
		/// The application type is set first, before any helper is called.
		/// </summary>
		public static string OneTimeInitialization()
		{
			string sMsg = "";

			try
			{
				AOLUtils.AppContentBase.AOLApplicationType = AOLUtils.AOLAppTypeEnum.AppServer;

				sMsg = AOLSystemHelper.InitializeAOLSignalInDB();
				if (sMsg != "")
					goto Err;

				sMsg = AOLConstants.InitTTVTMTLinkFldName();
				if (sMsg != "")
					goto Err;

				sMsg = AOLSystemHelper.InitializeSchema();
				if (sMsg.Length > 0)
					goto Err;

				// initialize jump around caching
				for (int m = 0; m < m_TableContent.Length; m++)
				{
					// Clears the per-table cache; the loop is bounded by m_TableContent, so
					// m_TableRs must be at least as long.
					m_TableContent[m] = "";
					m_TableRs[m] = null;
				}

				m_ListStarted = false;
				// OLE Automation dates count days, so adding 1000.0 places the run end time about
				// 1000 days ahead of now.
				m_ModelRunEndTime = DateAndTime.Now.ToOADate() + 1000.0;
				AOLServiceDLL.ServiceContent.m_NextLicCheclTime = 0.0;
				m_GoToFlag = 0;
				m_IO_Inited = false;
				m_CycleMsg = "";
				m_FirstDBLoad = true;
				m_CleanEOOnlDir = true;
				InitGlobalRunningStatus();

				// find PID and user
				m_PID = Process.GetCurrentProcess().Id;
				// The process id must be set before this lookup, which fills m_ProcessUserName
				// from it.
				sMsg = AppUtils.GetProcessUserName(m_PID, out m_ProcessUserName);
				if (sMsg.Length > 0)
					goto Err;

				// --- protect the formula summary code formulas - after ini and the log are set
				EncryptUtils.FormulaProtectionInit();
   
				// send constants module impact flag texts dictionary
				AOLConstants.SetImpFlgTxt();
				AOLConstants.SetApoStTxt();

				m_UseActivator = false;
			    m_APNodeName = "";
				m_APUserName = "";
				m_APPassword = "";
				m_APWorkDir = "";
				m_SigOnline = 0;
				m_EndLineOut = -1.0;
				m_FinishPreviousLineOut = true;
				m_SysLogCount = 0;
				// ramp (was onlramper.frm) - frequency in min is configured in SimulatorUtils.ini
				m_RampFreq = 1.0f;

				// other constant
				string sSysDir;
				sMsg = AOLUtils.AppContentBase.GetAOLSysWorkDir(out sSysDir);
				if (sMsg.Length > 0)
					goto Err;
				// This result is not tested here because control falls straight into Err, which
				// handles an empty or non-empty message the same way as the earlier steps.
				sMsg = AppContentBase.m_TheStaticProjInfo.LoadBuildInUnits();
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		// Reached either by goto from a failed step or by falling through after the try or catch;
		// the routine name is appended only when there is a message.
		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sMsg;
		}

		/// <summary> map attribute to file name and file path
        /// </summary>
        /// <param name="AttribID"></param>
        /// <returns></returns>
        private static string GetAOLFileName(int AttribID)
		{
			// The error message is only built here; callers get just the file name.
			string sMsg = "";
			string fncAOLFileName = "";

			try
			{
				// Only AttribID 17 maps to a file (m_fnEngLstIOLog); any other ID returns an empty
				// string.
				if (AttribID == 17)
				{
					fncAOLFileName = m_fnEngLstIOLog;
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return fncAOLFileName;
		}

        /// <summary>get the name of the unit and get the dimention of units</summary>
        /// <param name="iUnitRow"></param>
        /// <param name="iUnitCol"></param>
        /// <param name="sUTypeName"></param>
        /// <param name="sUName"></param>
        /// <returns></returns>
        public static string GetUnitNames(int iUnitRow, int iUnitCol, out string sUTypeName, out string sUName)
		{
			// Both out names start empty, so on a failed lookup the caller sees "" for whatever
			// was not reached.
			string sMsg = "";
			sUTypeName = "";
			sUName = "";

			try
			{
				// get name for whatever is in the tag
                UnitType unt = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType[iUnitRow.ToString()];
                // Units are stored in dictionaries keyed by the string form of the indices, e.g.
                // row 3 and column 2 look up dicUnitType["3"] and then dicUnits["2"]; a missing
                // key throws and ends in the catch below.
                sUTypeName = unt.Name.GetStringValue();
                sUName = unt.dicUnits[iUnitCol.ToString()].Name.GetStringValue();
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				// Besides returning the message, failures here are written to the engine log.
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg , true );
			}

			return sMsg;
		}

		/// <summary>convert to new unit converting first in and then to out</summary>
		/// <returns></returns>
		public static string ConvertUnit(int iUnitRowIn, int iUnitColIn, double dValIn, int iUnitRowOut, int iUnitColOut, out double dValOut)
		{
			// The row index selects the physical type and the column index the unit within it;
			// conversion is only allowed inside one physical type.
			string sMsg = "";
			// Stays 0.0 when the types differ or an exception occurs.
			dValOut = 0.0;

			try
			{
				if (iUnitRowIn != iUnitRowOut)
				{
					// Different rows mean different physical types, so no conversion is tried and
					// the mismatch message is returned.
					sMsg = Resources.PhysicalTypeMismatchPleaseFixUnitMismatchBetweenTagsAndVariablesThatAreLinked;
					goto Err;
				}

				if (iUnitColIn == iUnitColOut)
				{
					// Same unit in and out: the value passes through without touching the units
					// dictionary.
					dValOut = dValIn;
				}
				else
				{
					dValOut = AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType[iUnitRowIn.ToString()].UnitsConversion(dValIn, iUnitColIn,
						iUnitColOut);
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sMsg;
		}

		///<param name="bWithMilliSeconds"></param>
		///<param name="sHistTop"></param>
		///<param name="sModelName"></param>
		///<param name="sHistFolderName"></param>
		///<param name="sTimeStampEnUS"></param>
		public static string CreateHistFolder(bool bWithMilliSeconds, string sHistTop, string sModelName, out string sHistFolderName, out string sTimeStampEnUS)
        {
			// Builds and creates "<timestamp> <model> Failed" under sHistTop; the folder is marked
			// Failed from the start so that a run that never finishes keeps that label.
			string sMsg = "";
			string[] sArr = null;
			sHistFolderName = "";
			sTimeStampEnUS = "";

			try
			{
				// The history root is created on demand when missing; a failure to create it stops
				// before the run folder is attempted.
				if (Directory.Exists(sHistTop) == false)
				{
					sMsg = AOLUtils.AppUtils.CheckWorkDir(sHistTop, true);
					if (sMsg.Length > 0)
						goto Err;
				}

				//using a fixed format of English
				sArr = new string[3];
				// The timestamp part must have a fixed length, because RenameHistFolderOnSuccess
				// and CleanUpHistoryFolders cut names at 24 characters with milliseconds and 20
				// without; the same bWithMilliSeconds value must be used in all three calls.
				if (bWithMilliSeconds)
					sArr[0] = AOLTime.TimeWithMS2DirName(AOLTime.AOLTimeStampWithMSEnUS());
				else
					sArr[0] = AOLTime.Time2DirName(AOLTime.AOLTimeStampEnUS());

				// The timestamp text is returned to the caller so it can be reused for the same
				// run.
				sTimeStampEnUS = sArr[0];
				sArr[1] = sModelName;
				sArr[2] = "Failed";
				// Parts are joined with single spaces, e.g. "<timestamp> Reactor1 Failed".
				sHistFolderName = string.Join(" ", sArr);
				sMsg = AppUtils.CheckWorkDir(System.IO.Path.Combine(sHistTop, sHistFolderName), true);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sMsg;
		}

		/// <summary> rename at beginning w "Failed" and then, at the end of the run, dependent on success</summary>
		/// <param name="bWithMilliSeconds"></param>
		/// <param name="sHistRoot"></param>
		/// <param name="sHistFolderName"></param>
		public static void RenameHistFolderOnSuccess(bool bWithMilliSeconds, string sHistRoot, string sHistFolderName)
        {
			// Turns "<timestamp> <model> Failed" into "<timestamp> <model> Successful" by cutting
			// the name at fixed positions; the folder name must have the layout CreateHistFolder
			// produces. Nothing is returned; failures go to the engine log.
			string sMsg = "";
			string[] sNowArr;
			string sHistFolderNew;

			// iEI records the last step reached and is appended to the logged message, so a
			// failure such as a Substring out of range can be located.
			int iEI = 0;
			try
			{
				if (sHistRoot.Length == 0)
				{
					sMsg = Resources.EmptyHistoryRootFolderNameEncountered;
					goto Err;
				}

				iEI = 10;
				if (Directory.Exists(sHistRoot) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, sHistRoot);
					goto Err;
				}

				iEI = 20;
				if (sHistFolderName.Length == 0)
				{
					sMsg = Resources.EmptyHistoryFolderNameEncountered;
					goto Err;
				}

				iEI = 30;
				if (Directory.Exists(System.IO.Path.Combine(sHistRoot, sHistFolderName)) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, System.IO.Path.Combine(sHistRoot, sHistFolderName));
					goto Err;
				}

				iEI = 40;
				sNowArr = new string[3];
				if (bWithMilliSeconds)
				{
					iEI = 50;
					// With milliseconds the timestamp fills characters 0 to 23, a space sits at 24
					// and the model name starts at 25.
					sNowArr[0] = sHistFolderName.Substring(0, 24); //first timestamp
					iEI = 60;
					// The length drops the 24-character timestamp, the space after it, the 6
					// letters of "Failed" and the space before them; e.g. a 38-character name with
					// model "Model1" gives 38 - 24 - 1 - 6 - 1 = 6 characters, exactly "Model1".
					sNowArr[1] = sHistFolderName.Substring(25, (sHistFolderName.Length - 24 - 1 -6 - 1));
					// modelname which already include a spcae before
					iEI = 70;
				}
				else
				{
					iEI = 80;
					sNowArr[0] = sHistFolderName.Substring(0, 20); //first timestamp
					iEI = 90;
					// Same cut for the 20-character timestamp: a 34-character name with model
					// "Model1" gives 34 - 20 - 1 - 6 - 1 = 6.
					sNowArr[1] = sHistFolderName.Substring(21, (sHistFolderName.Length - 20 - 1 -6 - 1));
					// modelname which already include a spcae before
					iEI = 100;
				}

				string sHistFolderOld = System.IO.Path.Combine(sHistRoot, sHistFolderName);
				sNowArr[2] = "Successful";
				sHistFolderNew = string.Join(" ", sNowArr);
				sHistFolderNew = System.IO.Path.Combine(sHistRoot, sHistFolderNew);
				iEI = 110;
				// The rename is a directory move within the same root; a target that already
				// exists or a locked folder throws and is logged with the current iEI.
				System.IO.Directory.Move(sHistFolderOld, sHistFolderNew);
				iEI = 120;
			}

			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI" + iEI;
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg, true);
			}
		}

		/// <summary>
		/// Keeps a limited number of this model's history folders and deletes the rest. Only
		/// subfolders whose name is a parseable timestamp followed by " &lt;model&gt; Successful"
		/// or " &lt;model&gt; Failed" take part; any other folder is never deleted.
		/// </summary>
		public static void CleanUpHistoryFolders(bool bWithMilliSeconds, string sHistRoot, string sModelName)
        {
			string sMsg = "";

			string sNeedle;
			string sNeedleSuccessful; 
			string sNeedleFailed;
			string[] sArr;

			int iEI = 0;
			try
			{
				if (sHistRoot.Length == 0)
				{
					sMsg = Resources.EmptyHistoryRootFolderNameEncountered;
					goto Err;
				}

				iEI = 10;
				if (Directory.Exists(sHistRoot) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, sHistRoot);
					goto Err;
				}

				iEI = 20;
				// Spaces on both sides of the model name stop a model from matching another whose
				// name merely contains it; the text after the timestamp begins with a space, so it
				// is compared whole against these needles.
				string sb = " ";
				sNeedle = sb + sModelName.ToUpper() + sb;
				sNeedleSuccessful = sNeedle + "Successful";
				sNeedleFailed = sNeedle + "Failed";

				DirectoryInfo rootInfo = new DirectoryInfo(sHistRoot);
				// An empty root is not an error: sMsg is still empty, so Err logs nothing.
				if (rootInfo.GetDirectories().Length == 0)
					goto Err;

				iEI = 30;
				// These three lists are parallel, with one entry per matching folder at the same
				// index.
				List<string> lstName = new List<string>();
				List<double> lstTimeStamp = new List<double>();
				List<bool> lstIsSuccessful = new List<bool>();

				foreach (DirectoryInfo dirInfo in rootInfo.GetDirectories())
				{
					string sName = dirInfo.Name;
					sArr = new string[3];

					string sFirstPart;
					if (bWithMilliSeconds)
					{
						iEI = 40;
						sFirstPart = sName.Substring(0, 24);
						iEI = 50;
					}
					else
					{
						iEI = 60;
						sFirstPart = sName.Substring(0, 20);
						iEI = 70;
					}
					sArr[0] = sFirstPart;

					double dTimeStamp;
					if (bWithMilliSeconds)
						sMsg = AOLTime.StringToTimeWithMS(sArr[0], out dTimeStamp);
					else
						sMsg = AOLTime.StringToTime(sArr[0], out dTimeStamp);

					iEI = 80;
					// Folders whose leading characters do not parse as a timestamp are skipped,
					// and sMsg is reset so they are not reported later.
					if (sMsg.Length > 0)
					{
						// ignore this name
						sMsg = "";
						continue;
					}

					bool bIsSuccessful;
					bool bIsFailed;
					if (bWithMilliSeconds)
					{
						iEI = 90;
						// The comparison ignores case, so the upper-cased model name in the needle
						// still matches the folder's own casing.
						bIsSuccessful = (string.Compare(sName.Substring(24), sNeedleSuccessful, true) == 0);
						iEI = 100;
						bIsFailed = (string.Compare(sName.Substring(24), sNeedleFailed, true) == 0);
						iEI = 110;
					}
					else
					{
						iEI = 120;
						bIsSuccessful = (string.Compare(sName.Substring(20), sNeedleSuccessful, true) == 0);
						iEI = 130;
						bIsFailed = (string.Compare(sName.Substring(20), sNeedleFailed, true) == 0);
						iEI = 140;
					}

					if (bIsSuccessful || bIsFailed)
					{
						if (bIsSuccessful)
						{
							// add modelname
							if (bWithMilliSeconds)
							{
								iEI = 150;
								sArr[1] = sName.Substring(25, (sName.Length - 24 - 1 -10 - 1));
								// modelname which will have a space before
								// and the word Successful
								iEI = 160;
							}
							else
							{
								iEI = 170;
								sArr[1] = sName.Substring(21, (sName.Length - 20 - 1 -10 - 1));
								// modelname will have a space before
								// and the word Successful
								iEI = 180;
							}
							sArr[2] = "Successful";
						}
						else
						{
							// add modelname
							if (bWithMilliSeconds)
							{
								iEI = 190;
								sArr[1] = sName.Substring(25, (sName.Length - 24 - 1 -6 - 1));
								// modelname which will have a space before
								// and the word Failed
								iEI = 200;
							}
							else
							{
								iEI = 210;
								sArr[1] = sName.Substring(21, (sName.Length - 20 - 1 -6 - 1));
								// modelname which will have a space before
								// and the word Failed
								iEI = 220;
							}
							sArr[2] = "Failed";
						}

						// The real folder name is stored so the deletion uses it exactly as found
						// on disk.
						lstName.Add(sName); //the real folder name in the directory
						lstTimeStamp.Add(dTimeStamp);
						lstIsSuccessful.Add(bIsSuccessful);
						iEI = 230;
					}
				} //end foreach

				// No folder of this model: nothing to keep or delete, and nothing is logged.
				if (lstName.Count == 0)
					goto Err;

				// arrIdx starts as 0..n-1 and is sorted together with the timestamps, so
				// afterwards arrIdx[k] is the list index of the k-th oldest folder; arrKeep is
				// indexed by list index, not sorted position.
				int[] arrIdx = new int[lstName.Count];
				short[] arrKeep = new short[lstName.Count];
				for (int idx = 0; idx < lstName.Count; idx++)
				{
					arrIdx[idx] = idx;
					arrKeep[idx] = 0;
				}

				iEI = 250;
				double[] arrTimeStamp = lstTimeStamp.ToArray();
				sMsg = AOLSort.ShellSortDoubles(ref arrTimeStamp, ref arrIdx);
				if (sMsg.Length > 0)
					goto Err;

				// Keep codes: 2 = kept to meet the minimum number of successful or failed folders,
				// 1 = kept to fill up to the total, 0 = deleted.
				int numSolvesKept = 0;
				int numFailsKept = 0;
				iEI = 260;
				// go from newest to old make sure if keep at least m_MinHistSolveDirPerModel and m_MinHistFailedDirPerModel
				for (int numName = lstName.Count - 1; numName >= 0; numName += -1)
				{
					if (numSolvesKept >= m_MinHistSolveDirPerModel && numFailsKept >= m_MinHistFailedDirPerModel)
						break;

					int idxLast = arrIdx[numName];

					if (lstIsSuccessful[idxLast])
					{
						if (numSolvesKept < m_MinHistSolveDirPerModel)
						{
							arrKeep[idxLast] = 2;
							numSolvesKept = numSolvesKept + 1;
						}
					}
					else
					{
						if (numFailsKept < m_MinHistFailedDirPerModel)
						{
							arrKeep[idxLast] = 2;
							numFailsKept = numFailsKept + 1;
						}
					}
				} //end for

				// keep the newest m_NumHistDirPerModel folders
				iEI = 270;
				// Minimum-kept folders count toward the total; if the minimums alone reach
				// m_NumHistDirPerModel, the next loop marks nothing more.
				int totalKeep = numSolvesKept + numFailsKept;
				// Fills up with the newest unmarked folders of either kind, e.g. minimums 2 and 1
				// with total 5 over 10 folders keep the 2 newest successes, the newest failure and
				// the 2 newest remaining folders, leaving 5 marked 0.
				for (int numName = lstName.Count - 1; numName >= 0; numName += -1)
				{
					if (totalKeep >= m_NumHistDirPerModel)
						break;

					int idxLast = arrIdx[numName];
					if (arrKeep[idxLast] == 0)
					{
						arrKeep[idxLast] = 1;
						totalKeep = totalKeep + 1;
					}
				} //end for

				iEI = 280;
				// lstName and arrKeep share list indices, which is the order DelOldHistFolders
				// expects.
				DelOldHistFolders(sHistRoot, lstName, arrKeep);
				iEI = 290;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI=" + iEI;
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg, true);
			}
		}

        /// <summary>  delete extra history folders;   delete everything that is not m_Keep()=2 or 1</summary>
        /// <param name="sHistRoot"></param>
        /// <param name="lstName"></param>
        /// <param name="arrKeep"></param>
        /// <remarks>keep2: keep for sure s different options for success and failed folders keep1: keep not for sure (as long as total do not exceed what is requested)</remarks>
        public static void DelOldHistFolders(string sHistRoot, List<string> lstName, short[] arrKeep)
        {
			// Recursively deletes each folder in lstName whose arrKeep entry is 0 under sHistRoot;
			// arrKeep must be at least as long as lstName and indexed the same way.
			string sMsg = "";
			string folderPath;
			int iEI = 0;

			try
			{
				if (sHistRoot.Length == 0)
				{
					sMsg = Resources.EmptyHistoryRootFolderNameEncountered;
					goto Err;
				}

				iEI = 10;
				if (Directory.Exists(sHistRoot) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, sHistRoot);
					goto Err;
				}

				iEI = 20;
				for (int i = 0; i < lstName.Count; i++)
				{
					// Codes 1 and 2 are both kept; only 0 means delete.
					if (arrKeep[i] == 0)
					{
						folderPath = System.IO.Path.Combine(sHistRoot, lstName[i]);
						try
						{
							if (Directory.Exists(folderPath))
							{
								// The second argument makes the delete recursive, removing all
								// files and subfolders of the history folder.
								Directory.Delete(folderPath, true);
							}
						}
						catch
						{
							// we did not delete for some reason - not a problem
						}
					}
				}
				iEI = 30;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI=" + iEI;
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg, true);
			}
		}

		/// <summary>
		/// Moves each "AM_...&lt;sProbID&gt;" folder from the online directory into the history
		/// folder of the same run, renamed to "AM_&lt;sProbID&gt;", and deletes online folders that
		/// match no history folder.
		/// </summary>
		public static void UpdateHistFolderForACM(string sOnDir, string sHistRoot, string sProbID, string sModelName)
        {
			string sMsg = "";
			List<string> lstHistFolderName = null;
			List<string> lstOnDirName = null;
			string sSearchOnDir;
			string sSearchHist;
			string sSearchHistForSol;
			string sSearchHistForFail;
			bool bFoundSameHist;
			int iEI = 0;

			try
			{
				if (sHistRoot.Length == 0)
				{
					sMsg = Resources.EmptyHistoryRootFolderNameEncountered;
					goto Err;
				}

				iEI = 10;
				if (Directory.Exists(sHistRoot) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, sHistRoot);
					goto Err;
				}

				iEI = 20;
				if (sOnDir.Length == 0)
				{
					sMsg = Resources.EmptyOnlineFolderNameEncountered;
					goto Err;
				}

				iEI = 30;
				if (Directory.Exists(sOnDir) == false)
				{
					sMsg = string.Format(Resources.FolderDoesNotExist, sOnDir);
					goto Err;
				}

				iEI = 40;
				DirectoryInfo dirInfo = new DirectoryInfo(sOnDir);
				lstOnDirName = new List<string>();
				foreach (DirectoryInfo fold2 in dirInfo.GetDirectories())
				{
					sSearchOnDir = fold2.Name;
					// Picks online subfolders that start with "AM_" and end with the problem id,
					// both ignoring case; the length test excludes a bare "AM_".
					if (sSearchOnDir.Length > 3 && sSearchOnDir.StartsWith("AM_", StringComparison.InvariantCultureIgnoreCase) == true
						&& sSearchOnDir.EndsWith(sProbID, StringComparison.InvariantCultureIgnoreCase) == true)
					{
						lstOnDirName.Add(sSearchOnDir);
					}
				}

				iEI = 50;
				// With no matching online folders, or below with no history folders for the model,
				// the method ends without logging.
				if (lstOnDirName.Count == 0)
					goto Err;

				DirectoryInfo dhInfo = new DirectoryInfo(sHistRoot);
				lstHistFolderName = new List<string>();
				iEI = 60;
				// Only history folders whose upper-cased name contains " MODEL " with the spaces
				// are candidates.
				sSearchHist = (" " + sModelName + " ").ToUpper();
				foreach (DirectoryInfo fold in dhInfo.GetDirectories())
				{
					sSearchOnDir = fold.Name;
					if (sSearchOnDir.ToUpper().Contains(sSearchHist) == true)
						lstHistFolderName.Add(fold.Name);
				}

				iEI = 70;
				if (lstHistFolderName.Count == 0)
					goto Err;

				iEI = 80;
				for (int i = 0; i < lstOnDirName.Count; i++)
				{
					bFoundSameHist = false;
					// Drops the "AM_" prefix, adds a trailing space and replaces the problem id
					// with the model name, so e.g. "AM_X P7" with id "P7" and model "Reactor"
					// becomes "X Reactor ", which then matches "X Reactor Successful" or "X
					// Reactor Failed".
					sMsg = AOLUtils.StringUtils.ReplaceOnce(lstOnDirName[i].Substring(3) + " ", sProbID, sModelName, out sSearchOnDir);
					// the last space is for search purpose remove the AM_ at the beginning
					if (sMsg.Length > 0)
						goto Err;

					string sSearchHist2 = sSearchOnDir;
					sSearchHistForSol = sSearchHist2 + "Successful"; // make them a search pattern
					sSearchHistForFail = sSearchHist2 + "Failed"; // make them a search pattern

					iEI = 90;
					for (int j = 0; j < lstHistFolderName.Count; j++)
					{
						// Exact name match, case-insensitive, against either outcome suffix.
						if (lstHistFolderName[j].Equals(sSearchHistForSol, StringComparison.InvariantCultureIgnoreCase) || lstHistFolderName[j].Equals(sSearchHistForFail, StringComparison.InvariantCultureIgnoreCase))
						{
							bFoundSameHist = true;
							try
							{
								// The online folder becomes the subfolder "AM_<sProbID>" inside
								// the matched history folder.
								System.IO.Directory.Move(System.IO.Path.Combine(sOnDir, lstOnDirName[i]), System.IO.Path.Combine(sHistRoot, lstHistFolderName[j], "AM_" + sProbID));
								break;
							}
							catch (Exception)
							{
								// A failed move still leaves bFoundSameHist true, so the online
								// folder is not deleted below; only the first matching history
								// folder is tried.
								break;
							}
						}
					}

					iEI = 100;
					// remove the folder if there is no use
					if (bFoundSameHist == false && Directory.Exists(System.IO.Path.Combine(sOnDir, lstOnDirName[i])))
					{
						try
						{
							Directory.Delete(System.IO.Path.Combine(sOnDir, lstOnDirName[i]), true);
						}
						catch
						{
						}
					}
					iEI = 110;
				} //end for
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString() + "  EI=" + iEI;
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg, true);
			}
		}

		public static void ModelSaveFlags(string sModelSaveName, out bool bSaveModel, string sModelNameAfterDynamicRun, out bool bSaveAfterDynamicRun, string sModelNameAfterInputUpdate, out bool bSaveAfterInputUpdate, string sHisName, out bool bSaveHis, string sRepName, out bool bSaveRep)
        {
			// Sets each flag when its file name matches any pattern in m_SaveFilesToHist; every
			// flag starts false, so an empty setting means nothing is saved.
			string sMsg = "";
			bSaveModel = false;
			bSaveAfterDynamicRun = false;
			bSaveAfterInputUpdate = false;
			bSaveHis = false;
			bSaveRep = false;

			try
			{
				if (m_SaveFilesToHist.Length == 0)
					goto Err;

				// The setting is a semicolon-separated list; upper-casing does not change matching
				// because the regex tests ignore case.
				string[] sArr = m_SaveFilesToHist.ToUpper().Split(AOLConstants.CharArraySemicolon);
				string sPat;
				// ToString on a string returns it unchanged; a null argument throws here and is
				// logged by the catch.
				string sSave = sModelSaveName.ToString();
				string sDyn = sModelNameAfterDynamicRun.ToString();
				string sInp = sModelNameAfterInputUpdate.ToString();
				string sHis = sHisName.ToString();
				string sRep = sRepName.ToString();

				for (int idx = 0; idx < sArr.Length; idx++)
				{
					// Blank entries, such as from a trailing semicolon, are skipped.
					string sp = sArr[idx].Trim();
					if (sp.Length > 0)
					{
						// Each entry is turned into a regular expression by FilterToPattern; a
						// failure stops the scan, keeping the flags already set and logging the
						// message.
						sMsg = AOLUtils.StringUtils.FilterToPattern(sp, out sPat);
						if (sMsg.Length > 0)
						{
							goto Err;
						}

						// Once a flag is true it stays true and its regex is no longer evaluated
						// for later entries.
						if (bSaveModel == false && Regex.IsMatch(sSave, sPat, RegexOptions.IgnoreCase))
						{
							bSaveModel = true;
						}

						if (bSaveAfterDynamicRun == false && Regex.IsMatch(sDyn, sPat, RegexOptions.IgnoreCase))
						{
							bSaveAfterDynamicRun = true;
						}

						if (bSaveAfterInputUpdate == false && Regex.IsMatch(sInp, sPat, RegexOptions.IgnoreCase))
						{
							bSaveAfterInputUpdate = true;
						}

						if (bSaveHis == false && Regex.IsMatch(sHis, sPat, RegexOptions.IgnoreCase))
						{
							bSaveHis = true;
						}

						if (bSaveRep == false && Regex.IsMatch(sRep, sPat, RegexOptions.IgnoreCase))
						{
							bSaveRep = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

		Err:
			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg, true);
			}
		}

		/// <summary>
		/// Writes a single variable line without a stage header, model name or text value, by
		/// passing stage 0, an empty model name and a null value to the full overload.
		/// </summary>
		public static void WriteRunLog(ref List<string> lstLineForFileOutput, string sClientID, string strVariable, string sTagName, double dblValue, string sUTypeName, string sUName)
        {
			string sMsg = "";
			try
			{
				// The full overload catches its own exceptions, so this catch only covers the call
				// itself.
				WriteRunLog(ref lstLineForFileOutput, sClientID, strVariable, sTagName, dblValue, sUTypeName, sUName, 0, "", null);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg);
			}
		}

        /// <summary></summary>
        /// <param name="lstLineForFileOutput">for the abort log</param>
        /// <param name="sClientID"></param>
        /// <param name="strVariable"></param>
        /// <param name="sTagName"></param>
        /// <param name="dblValue"></param>
        /// <param name="sUTypeName"></param>
        /// <param name="sUName"></param>
        /// <param name="iStage">1: beginning of input and 2: beginning of output</param>

        public static void WriteRunLog(ref List<string> lstLineForFileOutput, string sClientID, string strVariable, string sTagName, double dblValue, string sUTypeName, string sUName, short iStage)
		{
			string sMsg = "";
			try
			{
				// Passes the stage on while leaving the model name empty, so a stage 1 header
				// shows no model after the running text.
				WriteRunLog(ref lstLineForFileOutput, sClientID, strVariable, sTagName, dblValue, sUTypeName, sUName, iStage, "", null);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg);
			}
		}

        /// <summary> log the numbers in the Aspen and BridgeApp</summary>
        /// <param name="lstLineForFileOutput"></param>
        /// <param name="sClientID"></param>
        /// <param name="strVariable"></param>
        /// <param name="sTagName"></param>
        /// <param name="dblValue"></param>
        /// <param name="sUTypeName"></param>
        /// <param name="sUName"></param>
        /// <param name="iStage"></param>
        /// <param name="sModelName"></param>
        public static void WriteRunLog(ref List<string> lstLineForFileOutput, string sClientID, string strVariable, string sTagName, double dblValue, string sUTypeName, string sUName, short iStage, string sModelName)
        {
			string sMsg = "";

			try
			{
				// Differs from the full overload only by passing a null text value, so the numeric
				// value and units are written.
				WriteRunLog(ref lstLineForFileOutput, sClientID, strVariable, sTagName, dblValue, sUTypeName, sUName, iStage, sModelName, null);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg);
			}
		}

        /// <summary> write the log</summary>
        /// <param name="lstLineForFileOutput"></param>
        /// <param name="sClientID"></param>
        /// <param name="strVariable"></param>
        /// <param name="sTagName"></param>
        /// <param name="dblValue"></param>
        /// <param name="sUTypeName"></param>
        /// <param name="sUName"></param>
        /// <param name="iStage"></param>
        /// <param name="sModelName"></param>
        /// <param name="sVal"></param>
        public static void WriteRunLog(ref List<string> lstLineForFileOutput, string sClientID, string strVariable, string sTagName, double dblValue, string sUTypeName, string sUName, short iStage, string sModelName, string sVal)
        {
			// Appends one entry to a client's run log file and mirrors the same lines into
			// lstLineForFileOutput when it is not null. Stage 1 adds a run header before the line,
			// stage 2 an output header, and any other stage just the line.
			string sMsg = "";
			string fnAppRunLog;
			List<string> lstAppRunLogTmp = null;

			try
			{
				lstAppRunLogTmp = new List<string>();
				// Client "0" writes RunLog_0.log; any other id is looked up in m_dicClient to name
				// the file after the client, and an unknown id throws and is logged.
				bool bMain = sClientID.Equals("0", StringComparison.InvariantCultureIgnoreCase);
				if (!bMain)
					fnAppRunLog = System.IO.Path.Combine(AppContentBase.ProjectTopDir, "RunLog_" + m_dicClient[sClientID].ClientName + ".log");
				else
					fnAppRunLog = System.IO.Path.Combine(AppContentBase.ProjectTopDir, "RunLog_0.log");

				// The size check runs before the append so the file is kept within
				// m_MaxLogFileSize.
				MessageUtils.CheckFileSize(fnAppRunLog, AppContentBase.m_MaxLogFileSize);

                string sLog;
				if (iStage == 1)
				{
					lstAppRunLogTmp.Add("");
					if (lstLineForFileOutput != null)
						lstLineForFileOutput.Add("");

					// Only non-main clients get the separator line; both kinds get the time,
					// client and model line.
					if (!bMain)
					{
						sLog = "============================================================";
						lstAppRunLogTmp.Add(sLog);
						if (lstLineForFileOutput != null)
							lstLineForFileOutput.Add(sLog);

						// The time is padded to 30 characters and the client label to 42 before
						// the running text is appended.
						sLog = (DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss").PadRight(30) + string.Format(Resources.Client, m_dicClient[sClientID].ClientName));
						sLog = sLog.PadRight(42) + Resources.Running + " " + sModelName;
					}
					else
					{
						sLog = (DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss").PadRight(30) + string.Format(Resources.Client, "0"));
						sLog = sLog.PadRight(42) + Resources.Running + " " + sModelName;
					}
					lstAppRunLogTmp.Add(sLog);
					if (lstLineForFileOutput != null)
						lstLineForFileOutput.Add(sLog);

					sLog = Resources.InputVariables + "------------------";
					lstAppRunLogTmp.Add(sLog);
					if (lstLineForFileOutput != null)
						lstLineForFileOutput.Add(sLog);
				}
				else if (iStage == 2)
				{
					sLog = Resources.OutputVariables + "------------------";
					lstAppRunLogTmp.Add(sLog);
					if (lstLineForFileOutput != null)
						lstLineForFileOutput.Add(sLog);
				}

				// Fixed columns: the variable name is padded to 69, the value to 87, the unit type
				// to 104 and the tag starts after 122; a space is added after each pad so that a
				// field longer than its column still stays separated from the next.
				sLog = strVariable.PadRight(69);
				if (!sLog.EndsWith(" ", StringComparison.InvariantCultureIgnoreCase))
					sLog += " ";
                if (sVal == null)
                {
                    // The double is cast to float before formatting, so fewer digits are printed.
                    sLog += ((float)dblValue).ToString();
                    sLog = sLog.PadRight(87);
                    if (!sLog.EndsWith(" ", StringComparison.InvariantCultureIgnoreCase))
                        sLog += " ";
                    sLog += sUTypeName;
                    sLog = sLog.PadRight(104);
                    if (!sLog.EndsWith(" ", StringComparison.InvariantCultureIgnoreCase))
                        sLog += " ";
                    sLog += sUName;
                }
                else
                {
                    // A supplied text value replaces the numeric value and both unit columns.
                    sLog += sVal;
                }
				sLog = sLog.PadRight(122);
				if (!sLog.EndsWith(" ", StringComparison.InvariantCultureIgnoreCase))
					sLog += " ";
				sLog += sTagName;
				lstAppRunLogTmp.Add(sLog);
				if (lstLineForFileOutput != null)
					lstLineForFileOutput.Add(sLog);

				// All lines of this call are appended at once, joined with CRLF and ending with
				// one, in the log file encoding.
				File.AppendAllText(fnAppRunLog,
					 string.Join("\r\n", lstAppRunLogTmp.ToArray()) + "\r\n", AOLConstants.EncodingForLogFile);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			// Runs after the try on both the success and failure paths, so the temporary list is
			// always released.
			ArrayUtils.NullAStringList(ref lstAppRunLogTmp);

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg);
			}
		}

        /// <summary></summary>
        /// <param name="sMessage"></param>
        /// <returns></returns>
		public static string WriteEngineLog(string sMessage)
		{
			// Writes sMessage to the engine log file with the configured maximum size and returns
			// an empty string or the error message.
			string sMsg = "";

			try
			{
			   MessageUtils.WriteEngineLog(sMessage, AppContentBase.m_fnEngine, AppContentBase.m_MaxLogFileSize);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}

			if (sMsg.Length > 0)
			{
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				// A failure is also written to the engine log, the file whose write just failed.
				MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, sMsg);
			}

			return sMsg;
		}
	}
}
