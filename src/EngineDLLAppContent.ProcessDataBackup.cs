/*
 * Manages the shared static state that decides whether process data can back up signal and
 * external I/O reads and writes. SetCIMIOFailureFlag and InitializeListPDBackupStatus reset the
 * failure flags, the eight backup statuses and the eight data-source dictionaries. Clearing them
 * before the readiness checks means no entries from an earlier pass remain. The readiness checks
 * then fill the dictionaries by data source and set each status to Complete, IndividualFailure or
 * Not_UsedBypassed. AddTagToEXIOWRList is the shared step for adding one write tag. Every method
 * returns an error string, empty on success, with the routine name appended on failure, instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using AOLUtils;
using ASCClassLib380;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
		/// <summary>
		/// Sets all 24 failure flags, eight I/O kinds for each of the SL, AI and RL groups, to the
		/// same value.
		/// </summary>
		public static string SetCIMIOFailureFlag(bool bIn)
		{
			string strError = "";
			try
			{
				EngineDLLAppContent.m_SIGRD_SL_Failed = bIn;
				EngineDLLAppContent.m_SIGWR_SL_Failed = bIn;
				EngineDLLAppContent.m_EXIORDSM_SL_Failed = bIn;
				EngineDLLAppContent.m_EXIOWRSM_SL_Failed = bIn;
				EngineDLLAppContent.m_EXIORDEO_SL_Failed = bIn;
				EngineDLLAppContent.m_EXIOWREO_SL_Failed = bIn;
				EngineDLLAppContent.m_IMPLRD_SL_Failed = bIn;
				EngineDLLAppContent.m_IMPLWR_SL_Failed = bIn;

				EngineDLLAppContent.m_SIGRD_AI_Failed = bIn;
				EngineDLLAppContent.m_SIGWR_AI_Failed = bIn;
				EngineDLLAppContent.m_EXIORDSM_AI_Failed = bIn;
				EngineDLLAppContent.m_EXIOWRSM_AI_Failed = bIn;
				EngineDLLAppContent.m_EXIORDEO_AI_Failed = bIn;
				EngineDLLAppContent.m_EXIOWREO_AI_Failed = bIn;
				EngineDLLAppContent.m_IMPLRD_AI_Failed = bIn;
				EngineDLLAppContent.m_IMPLWR_AI_Failed = bIn;

				EngineDLLAppContent.m_SIGRD_RL_Failed = bIn;
				EngineDLLAppContent.m_SIGWR_RL_Failed = bIn;
				EngineDLLAppContent.m_EXIORDSM_RL_Failed = bIn;
				EngineDLLAppContent.m_EXIOWRSM_RL_Failed = bIn;
				EngineDLLAppContent.m_EXIORDEO_RL_Failed = bIn;
				EngineDLLAppContent.m_EXIOWREO_RL_Failed = bIn;
				EngineDLLAppContent.m_IMPLRD_RL_Failed = bIn;
				EngineDLLAppContent.m_IMPLWR_RL_Failed = bIn;
			}
			catch(Exception ex)
			{
				strError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(strError != "")
			{
				strError = strError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return strError;
		}

		public static string InitializeListPDBackupStatus()
		{
			const string rM = "InitializeListPDBackupStatus()";
			string sError = "";
			try
			{
				// m_ST_Status is reset to 0 together with the flags.
				EngineDLLAppContent.m_ST_Status = 0;

				// An error from resetting the flags stops the method before any status or
				// dictionary is touched.
				sError = SetCIMIOFailureFlag(false);
				if(sError != "")
					goto RoutineExit;

				// Statuses go back to Uninitialized, so a status reads Complete or
				// IndividualFailure only after its readiness check has run again.
				EngineDLLAppContent.m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.Uninitialized;
				EngineDLLAppContent.m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.Uninitialized;

				EngineDLLAppContent.m_EXIORDEO_PDBackupStatus = PDBackupStatusEnum.Uninitialized;
				EngineDLLAppContent.m_EXIOWREO_PDBackupStatus = PDBackupStatusEnum.Uninitialized;

				EngineDLLAppContent.m_SIGRD_PDBackupStatus = PDBackupStatusEnum.Uninitialized;
				EngineDLLAppContent.m_SIGWR_PDBackupStatus = PDBackupStatusEnum.Uninitialized;

				EngineDLLAppContent.m_IMPLRD_PDBackupStatus = PDBackupStatusEnum.Uninitialized;
				EngineDLLAppContent.m_IMPLWR_PDBackupStatus = PDBackupStatusEnum.Uninitialized;

				// The dictionaries, keyed by data source, are emptied so the readiness checks
				// rebuild them from scratch.
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIORDSM.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIOWRSM.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIORDEO.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIOWREO.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGRD.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGWR.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOIMPLRD.Clear();
				EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOIMPLWR.Clear();
			}
			catch(Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(sError != "")
			{
				sError = sError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sError;
		}

		/// <summary>
		/// Sorts each signal's tag into the SIGRD and SIGWR backup dictionaries according to its
		/// source flag, and records whether every tag needing backup was ready. lstMessage collects
		/// not-ready messages, but only at message level 3 or above.
		/// </summary>
		public static string CheckPDBackupReadinessForSIGRDSIGWR(out List<string> lstMessage)
		{
			const string rM = "CheckPDBackupReadinessForSIGRDSIGWR";
			string sError = "";
			lstMessage = new List<string>();
			try
			{
				// With CIMIO disabled, both statuses become Not_UsedBypassed, no dictionary is
				// filled, and an empty error is returned.
				if(AppContentBase.m_DisableCimio != 0)
				{
					EngineDLLAppContent.m_SIGRD_PDBackupStatus = PDBackupStatusEnum.Not_UsedBypassed;
					EngineDLLAppContent.m_SIGWR_PDBackupStatus = PDBackupStatusEnum.Not_UsedBypassed;
					goto RoutineExit;
				}
				AOLSignal aSig;
				TagInEng aTagInEng;
				string tidKey;
				int TID = 0;

				bool bCanBackupRD = true;
				bool bCanBackupWR = true;

				string strTagName;

				for(int i = 0; i < m_lstSigTID.Count; i++)
				{
					aSig = m_dicSigTIDSignal[m_lstSigTID[i]];

					TID = aSig.TID;
					tidKey = TID.ToString();
					// A signal whose tag ID is missing from m_dicTIDTagInEng, or whose tag is
					// string typed, stops the whole check with an error. Both statuses then keep
					// their earlier values.
					if(!AppContentBase.m_dicTIDTagInEng.ContainsKey(tidKey))
					{
						sError = string.Format(AOLLocalization.Properties.Resources.TagIDForSignalDoesNotExistInM_dicTIDTagInEng, aSig.Name);
						goto RoutineExit;
					}
					aTagInEng = AppContentBase.m_dicTIDTagInEng[tidKey];

					if(aTagInEng.ValueDataType == (short)TagDataType.String)
					{
						sError = string.Format(AOLLocalization.Properties.Resources.StringTypeSignalsNotCurrentlySupported, aSig.Name);
						goto RoutineExit;
					}

					// Tags without a CIMIO device are skipped entirely and affect neither status.
					if(aTagInEng.CIMIODevice != "")
					{
						// Source flag "B" maps to 3, "D" to 2, and anything else to 1. DcsFlag is
						// written back on the signal object held in the shared dictionary.
						if(aSig.SrcFlag == "B")
							aSig.DcsFlag = 3;
						else if(aSig.SrcFlag == "D")
							aSig.DcsFlag = 2;
						else
							aSig.DcsFlag = 1;

						if(aSig.DcsFlag == 3)
						{
							// BI
							if(!aTagInEng.ReadyToBackup)
							{
								if(AppContentBase.m_MessageLevel >= 3)
									lstMessage.Add(string.Format(AOLLocalization.Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, aTagInEng.Name));
								// Because of the continue, a tag that is not ready is left out of
								// both lists, and both the read and write statuses are marked as failed.
								bCanBackupRD = false;
								bCanBackupWR = false;
								continue;
							}

							// Data-source keys are upper-cased, so sources that differ only in
							// case share one dictionary entry.
							strTagName = aTagInEng.DataSource.ToUpper();
							sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(strTagName, aTagInEng.Name, (TagDataType)aTagInEng.ValueDataType, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGWR);
							if(sError != "")
								goto RoutineExit;
							sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(strTagName, aTagInEng.Name, (TagDataType)aTagInEng.ValueDataType, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGRD);
							if(sError != "")
								goto RoutineExit;
						}
						else if(aSig.DcsFlag == 1)
						{
							// AI
							if(!aTagInEng.ReadyToBackup)
							{
								if(AppContentBase.m_MessageLevel >= 3)
									lstMessage.Add(string.Format(AOLLocalization.Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, aTagInEng.Name));
								// An AI tag that is not ready marks only the write status as
								// failed, because AI tags go only into the SIGWR dictionary.
								bCanBackupWR = false;
								continue;
							}

							strTagName = aTagInEng.DataSource.ToUpper();
							sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(strTagName, aTagInEng.Name, (TagDataType)aTagInEng.ValueDataType, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGWR);
							if(sError != "")
								goto RoutineExit;
						}
						else
						{
							//RL type(aSig.DcsFlag == 2)
							
							if(!aTagInEng.ReadyToBackup)
							{
								if(AppContentBase.m_MessageLevel >= 3)
									lstMessage.Add(string.Format(AOLLocalization.Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, aTagInEng.Name));
								// An RL tag that is not ready marks only the read status as
								// failed, and a ready one goes only into SIGRD. Nothing follows in
								// the loop, so no continue is needed.
								bCanBackupRD = false;
							}
							else
							{
								//For SIGRD, we can proceed now as we do not expect labels..
								strTagName = aTagInEng.DataSource.ToUpper();
								sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(strTagName, aTagInEng.Name, (TagDataType)aTagInEng.ValueDataType, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOSIGRD);
								if(sError != "")
									goto RoutineExit;
							}
						}
					}
				}

				if(lstMessage.Count > 0)
				{
					if(AppContentBase.m_MessageLevel >= 3)
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Join("\r\n", lstMessage));
				}

				// Example: one not-ready BI tag among otherwise ready tags yields
				// IndividualFailure for both SIGRD and SIGWR. A single not-ready AI tag alone
				// leaves SIGRD Complete.
				if(bCanBackupRD)
					EngineDLLAppContent.m_SIGRD_PDBackupStatus = PDBackupStatusEnum.Complete;
				else
					EngineDLLAppContent.m_SIGRD_PDBackupStatus = PDBackupStatusEnum.IndividualFailure;
				if(bCanBackupWR)
					EngineDLLAppContent.m_SIGWR_PDBackupStatus = PDBackupStatusEnum.Complete;
				else
					EngineDLLAppContent.m_SIGWR_PDBackupStatus = PDBackupStatusEnum.IndividualFailure;
			}
			catch(Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(sError != "")
			{
				sError = sError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sError;
		}

		/// <summary>
		/// Follows the same pattern for external I/O. Type-1 tags feed the read dictionary, and
		/// tags of any other type except 5 and 7 that have OutPutToIMD set feed the write
		/// dictionary through AddTagToEXIOWRList.
		/// </summary>
		public static string CheckPDBackupReadinessForEXIORDSMEXIOWRSM(out List<string> lstMessage)
		{
			const string rM = "CheckPDBackupReadinessForEXIORDSMEXIOWRSM";
			string sError = "";
			lstMessage = new List<string>();
			try
			{
				if(AppContentBase.m_DisableCimio != 0)
				{
					EngineDLLAppContent.m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.Not_UsedBypassed;
					EngineDLLAppContent.m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.Not_UsedBypassed;
					goto RoutineExit;
				}
				TagInEng aTIE;
				int TID;
				string TIDk;
				short aTT;
				string strCIMIODeviceName;

				bool bCanBackupEXIOWR = true;
				bool bCanBackupEXIORD = true;

				for(int i = 0; i < AppContentBase.m_lstTIDOfTagInEng.Count; i++)
				{
					TIDk = AppContentBase.m_lstTIDOfTagInEng[i];
					aTIE = AppContentBase.m_dicTIDTagInEng[TIDk];
					TID = aTIE.TID;
					strCIMIODeviceName = aTIE.CIMIODevice;
					aTT = (short)aTIE.TagType;
					if(aTT == 1)
					{
						// A type-1 tag without a device name is only logged, and processing of
						// that tag continues.
						if(strCIMIODeviceName == "")
							WriteEngineLog(string.Format(AOLLocalization.Properties.Resources.ServerErrorDCSTagDoesNotHaveCIMIODeviceName, aTIE.Name));

						// Tags with a positive AveragePeriod or SSTimeSpan, or with TrendOn set,
						// are skipped and leave the read status untouched.
						if(aTIE.AveragePeriod > 0 || aTIE.SSTimeSpan > 0 || aTIE.TrendOn)
							continue;

						if(!aTIE.ReadyToBackup)
						{
							if(AppContentBase.m_MessageLevel >= 3)
								lstMessage.Add(string.Format(AOLLocalization.Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, aTIE.Name));
							bCanBackupEXIORD = false;
							continue;
						}
						sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(aTIE.DataSource.ToUpper(), aTIE.Name, (TagDataType)aTIE.ValueDataType, EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIORDSM);
						if(sError != "")
							goto RoutineExit;
					}
					else if(aTT != 5 && aTT != 7)
					{
						if(aTIE.OutPutToIMD)
						{
							// bCanBackupEXIOWR and lstMessage are passed by ref so the helper can
							// clear the flag and add messages for this pass.
							sError = AddTagToEXIOWRList(EngineDLLAppContent.m_dicDSNameUTagNameUTagPDIOEXIOWRSM, TID, ref bCanBackupEXIOWR, ref lstMessage);
							if(sError != "")
								goto RoutineExit;
						}
					}
				}
				if(lstMessage.Count > 0)
				{
					if(AppContentBase.m_MessageLevel >= 3)
						MessageUtils.LogMessageToEngineLog(AppContentBase.m_fnEngine, String.Join("\r\n", lstMessage));
				}

				if(bCanBackupEXIORD)
					EngineDLLAppContent.m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.Complete;
				else
					EngineDLLAppContent.m_EXIORDSM_PDBackupStatus = PDBackupStatusEnum.IndividualFailure;
				if(bCanBackupEXIOWR)
					EngineDLLAppContent.m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.Complete;
				else
					EngineDLLAppContent.m_EXIOWRSM_PDBackupStatus = PDBackupStatusEnum.IndividualFailure;
			}
			catch(Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(sError != "")
			{
				sError = sError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sError;
		}

		/// <summary>
		/// Adds one tag, looked up by ID, to the given write dictionary if it is ready for backup,
		/// and otherwise clears the caller's flag. An ID of zero or below is ignored and returns an
		/// empty error without touching the flag.
		/// </summary>
		public static string AddTagToEXIOWRList(Dictionary<string, Dictionary<string, TagPDIO>> dicDSNameUTagNameUTagPDIOEXIOWR, int iTID, ref bool bCanBackupEXIOWR, ref List<string> lstMessage)
		{
			const string rM = "AddTagToEXIOWRList()";
			string sError = "";
			try
			{
				string strTID;
				if(iTID <= 0)
					goto RoutineExit;

				TagInEng aTIE;
				strTID = iTID.ToString();
				// An ID missing from m_dicTIDTagInEng throws, and the catch below returns that as
				// error text.
				aTIE = AppContentBase.m_dicTIDTagInEng[strTID];

				if(!aTIE.ReadyToBackup)
				{
					if(AppContentBase.m_MessageLevel >= 3)
						lstMessage.Add(string.Format(AOLLocalization.Properties.Resources.TagIsNotConfiguredToUseProcessDataAsBackup, aTIE.Name));
					// The flag is only ever set to false here, never back to true, so one
					// not-ready tag fails the whole write list.
					bCanBackupEXIOWR = false;
					goto RoutineExit;
				}

				// The dictionary helper's error string becomes this method's result, with the
				// routine name appended at the exit.
				sError = ArrayUtils.AddTagNameToDicDSNameUTagNameList(aTIE.DataSource.ToUpper(), aTIE.Name, (TagDataType)aTIE.ValueDataType, dicDSNameUTagNameUTagPDIOEXIOWR);
			}
			catch(Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
				goto RoutineExit;
			}
		RoutineExit:
			if(sError != "")
			{
				sError = sError + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
			}
			return sError;
		}
	}
}
