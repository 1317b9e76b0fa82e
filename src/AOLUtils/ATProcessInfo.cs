using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>
	/// A process started for a model run, and the bookkeeping of such processes: PID snapshots
	/// of the model's process name before and after a run, their difference, and the online PID
	/// file (one PID a line) of the processes the engine ends later. The engine's own process and
	/// PID 0 are never listed.
	/// </summary>
	public class ATProcessInfo
	{
		public string ProcessName;
		public int PID;
		public string UserName;
		public string ModelName;
		public string Note;

		public ATProcessInfo(string sProcessName, int iPID, string sUserName, string sModelName, string sNote)
		{
			ProcessName = sProcessName;
			PID = iPID;
			UserName = sUserName;
			ModelName = sModelName;
			Note = sNote;
		}

		private static string Routine(MethodBase m)
		{
			return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
		}

		/// <summary>The online PID file of the project, in the machine's work folder.</summary>
		public static string GetOnlineModelPIDFilePathName()
		{
			return Path.Combine(AppContentBase.AOLSysWorkDir, AppContentBase.ProjectName + "_OnlineModelPID.txt");
		}

		/// <summary>The running processes of a name other than the engine's own, by PID.</summary>
		private static List<int> GetPIDs(string sProcessName)
		{
			List<int> lst = new List<int>();
			if (string.IsNullOrEmpty(sProcessName))
				return lst;
			int iOwn = Process.GetCurrentProcess().Id;
			foreach (Process p in Process.GetProcessesByName(sProcessName))
			{
				if (p.Id > 0 && p.Id != iOwn)
					lst.Add(p.Id);
			}
			return lst;
		}

		private static List<int> ReadPIDFile(string sFilePathName)
		{
			List<int> lst = new List<int>();
			if (!File.Exists(sFilePathName))
				return lst;
			int iPID;
			foreach (string sLine in File.ReadAllLines(sFilePathName))
			{
				if (int.TryParse(sLine.Trim(), out iPID) && iPID > 0 && !lst.Contains(iPID))
					lst.Add(iPID);
			}
			return lst;
		}

		private static void WritePIDFile(string sFilePathName, List<int> lstPID)
		{
			if (lstPID.Count == 0)
			{
				if (File.Exists(sFilePathName))
					File.Delete(sFilePathName);
				return;
			}
			File.WriteAllText(sFilePathName, string.Join("\r\n", lstPID.Select(i => i.ToString()).ToArray()));
		}

		/// <summary>
		/// Writes the PIDs of the processes that run models of this type into a snapshot file taken
		/// before (bIsBefore) or after a run; sFilePathName is that file. "" on success.
		/// </summary>
		public static string GeneratePIDFile(string sModelName, ModelTypeEnum iModelType, APlusRunType iAPlusRunType, bool bIsBefore, out string sFilePathName)
		{
			string sMsg = "";
			sFilePathName = "";
			try
			{
				string sProcessName;
				sMsg = TypeUtils.GetProcessNameWOExt(iModelType, iAPlusRunType, out sProcessName);
				if (sMsg != "")
					goto Err;
				sFilePathName = Path.Combine(AppContentBase.AOLSysWorkDir,
					AppContentBase.ProjectName + "_" + Path.GetFileNameWithoutExtension(sModelName) + (bIsBefore ? "_PIDBefore.txt" : "_PIDAfter.txt"));
				WritePIDFile(sFilePathName, GetPIDs(sProcessName));
				if (!File.Exists(sFilePathName))
					File.WriteAllText(sFilePathName, "");
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Err:
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}

		/// <summary>The processes of the after-snapshot that the before-snapshot does not have, by PID. "" on success.</summary>
		public static string DiffProcessFiles(string sProcessUserName, string sModelName, string sFilePathNameBefore, string sFilePathNameAfter,
			ModelTypeEnum iModelType, APlusRunType iAPlusRunType, out Dictionary<int, ATProcessInfo> dicATProcessInfo)
		{
			string sMsg = "";
			dicATProcessInfo = new Dictionary<int, ATProcessInfo>();
			try
			{
				string sProcessName;
				sMsg = TypeUtils.GetProcessNameWOExt(iModelType, iAPlusRunType, out sProcessName);
				if (sMsg != "")
					goto Err;
				List<int> lstBefore = ReadPIDFile(sFilePathNameBefore);
				foreach (int iPID in ReadPIDFile(sFilePathNameAfter))
				{
					if (!lstBefore.Contains(iPID))
						dicATProcessInfo.Add(iPID, new ATProcessInfo(sProcessName, iPID, sProcessUserName, sModelName, ""));
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Err:
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}

		/// <summary>Adds the processes' PIDs to the online PID file. "" on success.</summary>
		public static string AddProcessInfoToFile(Dictionary<int, ATProcessInfo> dicATProcessInfo)
		{
			string sMsg = "";
			try
			{
				string sFile = GetOnlineModelPIDFilePathName();
				List<int> lst = ReadPIDFile(sFile);
				int iOwn = Process.GetCurrentProcess().Id;
				foreach (int iPID in dicATProcessInfo.Keys)
				{
					if (iPID > 0 && iPID != iOwn && !lst.Contains(iPID))
						lst.Add(iPID);
				}
				WritePIDFile(sFile, lst);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}

		/// <summary>Removes a PID from the online PID file. "" on success.</summary>
		public static string RemoveAPID(int iPID)
		{
			string sMsg = "";
			try
			{
				string sFile = GetOnlineModelPIDFilePathName();
				List<int> lst = ReadPIDFile(sFile);
				if (lst.Remove(iPID))
					WritePIDFile(sFile, lst);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}

		/// <summary>
		/// The process names (upper case, both key and value) that run models of this type and run
		/// kind; ModelTypeEnum.None gives those of every model type. "" on success.
		/// </summary>
		public static string GetModelProcessList(ModelTypeEnum iModelType, APlusRunType iAPlusRunType, out Dictionary<string, string> dicProcess)
		{
			string sMsg = "";
			dicProcess = new Dictionary<string, string>();
			try
			{
				List<ModelTypeEnum> lstType = new List<ModelTypeEnum>();
				if (iModelType == ModelTypeEnum.None)
					lstType.AddRange(Enum.GetValues(typeof(ModelTypeEnum)).Cast<ModelTypeEnum>().Distinct());
				else
					lstType.Add(iModelType);
				List<APlusRunType> lstRun = new List<APlusRunType>();
				if (iAPlusRunType == APlusRunType.None)
					lstRun.AddRange(Enum.GetValues(typeof(APlusRunType)).Cast<APlusRunType>().Distinct());
				else
					lstRun.Add(iAPlusRunType);
				string sName;
				foreach (ModelTypeEnum t in lstType)
				{
					foreach (APlusRunType r in lstRun)
					{
						sMsg = TypeUtils.GetProcessNameWOExt(t, r, out sName);
						if (sMsg != "")
							goto Err;
						if (sName.Length > 0)
							dicProcess[sName.ToUpperInvariant()] = sName.ToUpperInvariant();
					}
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Err:
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}

		/// <summary>
		/// Ends the processes of the PID file whose names are in dicProcess, and keeps the others
		/// in the file; what happens is added to lstMsg. "" on success.
		/// </summary>
		public static string DeleteProcessesInPIDFile(string sFilePathName, Dictionary<string, string> dicProcess, string sModelName,
			string sProcessUserName, ref List<string> lstMsg)
		{
			string sMsg = "";
			try
			{
				List<int> lstKeep = new List<int>();
				foreach (int iPID in ReadPIDFile(sFilePathName))
				{
					string sName = "";
					try
					{
						sName = Process.GetProcessById(iPID).ProcessName.ToUpperInvariant();
					}
					catch (Exception)
					{
						// not running any more: drop it from the file
						continue;
					}
					if (!dicProcess.ContainsKey(sName))
					{
						lstKeep.Add(iPID);
						continue;
					}
					bool bKilled;
					string s = AppUtils.TerminateAnAOLProcess(iPID, out bKilled);
					if (s != "")
					{
						lstMsg.Add(s);
						lstKeep.Add(iPID);
					}
					else
						lstMsg.Add("Process " + sName + " (" + iPID.ToString() + ") of model " + sModelName + " ended.");
				}
				WritePIDFile(sFilePathName, lstKeep);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + Routine(MethodBase.GetCurrentMethod());
			return sMsg;
		}
	}
}
