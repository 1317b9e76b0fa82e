using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>
	/// A signal: a named value the engine reads from and/or writes to the plant through a tag
	/// (TID). SrcFlag gives the direction from the signal's name: "B" both, "D" read only, "W"
	/// write only; the engine turns it into DcsFlag (3 both, 2 read, 1 write).
	/// </summary>
	public class AOLSignal
	{
		// signals the engine reads and writes
		private static readonly HashSet<string> m_hsReadWrite = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"SigApoStatus", "SigApoWakeUp", "SigOperAcceptReject", "SigProcCase2", "SigProcRamp", "SigResolveSS", "SigRmpForceSS",
		};

		// signals the engine only reads
		private static readonly HashSet<string> m_hsReadOnly = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"SigApoOnOff", "SigAutoAcceptReject", "SigReadSup", "SigRmpOnOff", "SigRmpPrint", "SigRmpSSDetect", "SigSSDetect",
			"SigWatchDogKill", "SigWriteSup",
		};

		private string m_Name;
		public int TID;
		/// <summary>The model the signal belongs to (0 = system-wide).</summary>
		public int MID;
		public short DcsFlag;

		public AOLSignal(string sName)
		{
			m_Name = sName;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public string SrcFlag
		{
			get
			{
				if (m_hsReadWrite.Contains(m_Name))
					return "B";
				if (m_hsReadOnly.Contains(m_Name))
					return "D";
				return "W";
			}
		}
	}

	/// <summary>
	/// A formula tag: the tag (TID, m_CalculatedTag) whose value the formula gives, and the TIDs
	/// (as text) of the tags on the formula's right-hand side.
	/// </summary>
	public class FormulaTag : IDisposable
	{
		public int TID;
		public string m_CalculatedTag = "";
		public string m_Formula = "";
		public List<string> m_lstTIDOnRHS = new List<string>();

		/// <summary>
		/// Whether the formula depends, directly or through other formula tags, on a tag of
		/// hsLocalTID. "" on success.
		/// </summary>
		public string DoIDependOnALocalTag(Dictionary<string, FormulaTag> dicTIDFormulaTag, HashSet<string> hsLocalTID, out bool bDependsOnLocalTag)
		{
			string sMsg = "";
			bDependsOnLocalTag = false;
			try
			{
				HashSet<string> hsSeen = new HashSet<string>();
				bDependsOnLocalTag = DependsOn(this, dicTIDFormulaTag, hsLocalTID, hsSeen);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		private static bool DependsOn(FormulaTag xFormula, Dictionary<string, FormulaTag> dicTIDFormulaTag, HashSet<string> hsLocalTID, HashSet<string> hsSeen)
		{
			if (!hsSeen.Add(xFormula.TID.ToString()))
				return false;
			foreach (string sTID in xFormula.m_lstTIDOnRHS)
			{
				if (hsLocalTID.Contains(sTID))
					return true;
				FormulaTag xInner;
				if (dicTIDFormulaTag.TryGetValue(sTID, out xInner) && DependsOn(xInner, dicTIDFormulaTag, hsLocalTID, hsSeen))
					return true;
			}
			return false;
		}

		public void Dispose()
		{
			m_lstTIDOnRHS.Clear();
		}
	}

	/// <summary>A tag's entry in a process-data (data source) list: its value and quality, and whether it is written out.</summary>
	public class TagPDIO
	{
		public float Value;
		public string CharVal = "";
		public short ValQual = AOLConstants.msc_lng_DATA_QUAL_BAD;
		public bool WriteOut;
	}

	/// <summary>A model's run history: its schedule and its last run.</summary>
	public class ModelHistory
	{
		public string ModelName = "";
		/// <summary>Time of day of the first scheduled run, in days (0 = none).</summary>
		public double FirstSchedule;
		public DateTime NextRunScheduled = DateTime.FromOADate(0);
		public DateTime LastRunCompleted = DateTime.FromOADate(0);
		/// <summary>Length of the last run in minutes.</summary>
		public int LastRunLasted;
		public short LastRunStatus;
	}

	/// <summary>A folder whose old files are deleted (CleanupSpecs table); Age in days.</summary>
	public class FileCleanUpInfo
	{
		public string Folder;
		public double Age;
		/// <summary>File name patterns; null or empty = all files.</summary>
		public List<string> Files;
		public bool DeleteEmptyFolder;

		public FileCleanUpInfo(string sFolder, double dAge, List<string> lstFiles, bool bDeleteEmptyFolder)
		{
			Folder = sFolder;
			Age = dAge;
			Files = lstFiles;
			DeleteEmptyFolder = bDeleteEmptyFolder;
		}
	}
}
