using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace AOLUtils
{
	/// <summary>
	/// The engine's shared state: the project, its files and logs, the message level, the
	/// setup values, the tags, formula tags and variables of the loaded project, the clients and
	/// the host's data server. AppContentBase.Formula.cs adds the formula evaluation.
	/// </summary>
	public partial class AppContentBase
	{
		/// <summary>The setting that names the machine's work folder; without it the user's local application data folder is used.</summary>
		public const string SysWorkDirSettingName = "AOL_SYS_WORK_DIR";

		/// <summary>The message level at which every message is logged.</summary>
		public const short ALL_MSG_LEVEL = 5;

		public const double UNDEF = 1e+35;

		// project
		public static string ProjectName = "";
		public static string ProjectPath = "";
		public static string AOLSysWorkDir = "";
		public static AOLServiceRunnerEnum AOLServiceType = AOLServiceRunnerEnum.Server;
		public static AOLAppTypeEnum AOLApplicationType = AOLAppTypeEnum.AppServer;
		public static ProjInfo m_TheStaticProjInfo = new ProjInfo();

		/// <summary>The host's data server (TheEngine.DataServer).</summary>
		public static IAOLDataServer m_DMaster = null;

		// logs
		public static string m_fnEngine = "";
		public static int m_MaxLogFileSize = 1000000;
		public static short m_MessageLevel = 2;
		public static short m_DebugPrintLevel = 0;

		// the engine's run-time configuration database and its staged copy
		public static string m_EngRTConfigDataFilePathName = "";
		public static string m_EngRTConfigLogFilePathName = "";
		public static string m_EngRTConfigDataFilePathName_Next = "";
		public static string m_EngRTConfigLogFilePathName_Next = "";
		public static string SSD_Next_LockerFilePathName = "";
		public static string Engine_Next_LockerFilePathName = "";

		// setup (Setup table)
		public static bool m_bOneRTOModelOnly = false;
		public static double m_AmbientPressure = 0.0;
		public static string m_CimioAGDesc = "";
		public static string m_CimioAGUnits = "";
		public static string m_CimioSmartDesc = "";
		public static string m_CimioSmartUnits = "";
		public static short m_ConnectListSize = 0;
		public static short m_CVTBAccess = 0;
		public static short m_DisableCimio = 0;
		public static short m_TreatSuspectedAsGood = 0;
		public static float m_SSCalcFreq = 0f;
		public static float m_SSColFreq = 0f;
		public static short m_SSDevStatFlag = 0;
		public static short m_SSFlatLineCount = 0;
		public static short m_SSMaxBadTags = 0;
		public static short m_SSMaxBadValues = 0;

		// tags, keyed by TID as text; m_lstTIDOfTagInEng keeps the load order
		public static Dictionary<string, TagInEng> m_dicTIDTagInEng = new Dictionary<string, TagInEng>();
		public static List<string> m_lstTIDOfTagInEng = new List<string>();
		/// <summary>Upper-cased tag name to TID.</summary>
		public static Dictionary<string, string> m_dicTagNameUTID = new Dictionary<string, string>();
		public static Dictionary<string, FormulaTag> m_dicTIDFormulaTag = new Dictionary<string, FormulaTag>();
		public static List<string> m_lstFormulaTID = new List<string>();
		public static HashSet<int> m_hsOutputManualTagInEng = new HashSet<int>();
		public static HashSet<int> m_hsOutputFTagIndependentOfLocalTagsInEng = new HashSet<int>();

		// variables, keyed by VarID as text; m_lstVID keeps the load order
		public static Dictionary<string, AOLVar> m_dicVIDVar = new Dictionary<string, AOLVar>();
		public static List<string> m_lstVID = new List<string>();

		/// <summary>Registered clients by client id.</summary>
		public static Dictionary<string, IAOLClientForEngine> m_dicClient = new Dictionary<string, IAOLClientForEngine>();

		public static List<FileCleanUpInfo> m_lstFileCleanUpInfo = new List<FileCleanUpInfo>();

		/// <summary>The project's folder: ProjectPath.</summary>
		public static string ProjectTopDir
		{
			get { return ProjectPath; }
		}

		/// <summary>
		/// Finds the machine's work folder (the setting, else the user's local application data
		/// folder), creates it when missing and keeps it in AOLSysWorkDir. "" on success.
		/// </summary>
		public static string GetAOLSysWorkDir(out string sDir)
		{
			string sMsg = "";
			sDir = "";
			try
			{
				sDir = Environment.GetEnvironmentVariable(SysWorkDirSettingName);
				if (string.IsNullOrEmpty(sDir))
					sDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AOL");
				if (!Directory.Exists(sDir))
					Directory.CreateDirectory(sDir);
				AOLSysWorkDir = sDir;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		/// <summary>
		/// Names the staged ("_Next") copy of the engine's run-time configuration files and the
		/// two locker files that guard it, next to the configuration files. "" on success.
		/// </summary>
		public static string InitializeNextRelatedNames(bool bForSSD)
		{
			string sMsg = "";
			try
			{
				m_EngRTConfigDataFilePathName_Next = NextName(m_EngRTConfigDataFilePathName);
				m_EngRTConfigLogFilePathName_Next = NextName(m_EngRTConfigLogFilePathName);
				string sDir = Path.GetDirectoryName(m_EngRTConfigDataFilePathName);
				SSD_Next_LockerFilePathName = Path.Combine(sDir, "SSD_Next.lck");
				Engine_Next_LockerFilePathName = Path.Combine(sDir, "Engine_Next.lck");
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		/// <summary>"a\EngRTConfig.mdf" gives "a\EngRTConfig_Next.mdf".</summary>
		private static string NextName(string sPathName)
		{
			return Path.Combine(Path.GetDirectoryName(sPathName),
				Path.GetFileNameWithoutExtension(sPathName) + "_Next" + Path.GetExtension(sPathName));
		}

		/// <summary>
		/// Waits (up to a minute) until neither locker file exists, then takes the staged copy by
		/// creating sLockerFile; bLocked tells that this process now holds it. "" on success.
		/// </summary>
		public static string WaitForLokcerFileToDisappear(string sLockerFile, string sOtherLockerFile, out bool bLocked)
		{
			string sMsg = "";
			bLocked = false;
			try
			{
				DateTime dtEnd = DateTime.Now.AddSeconds(60);
				while (File.Exists(sLockerFile) || File.Exists(sOtherLockerFile))
				{
					if (DateTime.Now > dtEnd)
					{
						sMsg = "Timed out waiting for the locker file to disappear: " + (File.Exists(sLockerFile) ? sLockerFile : sOtherLockerFile);
						goto Err;
					}
					Thread.Sleep(500);
				}
				File.WriteAllText(sLockerFile, ProjectName);
				bLocked = true;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Err:
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}
	}
}
