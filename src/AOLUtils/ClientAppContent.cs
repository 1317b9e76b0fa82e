using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>
	/// The engine side of the shared state (EngineDLLAppContent derives from it): the constants
	/// its pieces use unqualified and the instance members TheEngine reaches through its
	/// EngineDLLAppContent object.
	/// </summary>
	public partial class ClientAppContent : AppContentBase
	{
		/// <summary>The engine's own client id (its value slot of every tag).</summary>
		public const string ZeroClient = "0";

		public const int ienuZero = 0;

		/// <summary>Value data type of time-stamp tags (Tags.ValueDataType), kept as text.</summary>
		public const short AOL_DT_TIMESTAMP = 8;

		/// <summary>Journal comment lead characters.</summary>
		public const string LeadChar2 = "--";

		/// <summary>Journalled when no script runs.</summary>
		public const string NA = "NA";

		/// <summary>Case phase of the cycle's clean-up.</summary>
		public const short CaseCleanupPhase = 3;

		/// <summary>Last ramp step.</summary>
		public const int MAX_RAMP_TIME = 100;

		// indexes of the run-time info strings sent to clients (LastRun is the last)
		public const int MessageTimeStampRunTimeInfoIndex = 0;
		public const int ModelNameRunTimeInfoIndex = 1;
		public const int LastRun = 2;

		/// <summary>Save model files after scheduled runs (above 0 = yes; 1 also after failed runs).</summary>
		public static short m_SchedulerSaveFlag = 0;

		/// <summary>Run-log line: with (yes) or without (no) the column descriptors.</summary>
		public enum need_descriptors : short
		{
			no = 0,
			yes = 1,
		}

		/// <summary>Special unit ids: a unit given by the model's key, and the pressure unit type.</summary>
		public enum unit_type
		{
			csuKEYDEFINED = -2,
			csuKeyPressure = UnitsGroup.PressureUnitType,
		}

		/// <summary>Integer properties of the equation-oriented server.</summary>
		public enum enumAPStringPropID : short
		{
			enumOptimizationConvergenceReason = 1,
		}

		public enum enumAPServerOptimConvergence
		{
			enumAPServerOptimConvergeInProgress = 0,
		}

		private string m_Pw = "";

		/// <summary>The project password the host hands in.</summary>
		public string Pw
		{
			get { return m_Pw; }
			set { m_Pw = value; }
		}

		public ProjInfo TheProjInfo
		{
			get { return m_TheStaticProjInfo; }
		}

		/// <summary>
		/// Adds the project's own units (table CustomUnits of the engine's run-time configuration
		/// database: UnitType int, UnitTypeName nvarchar, UnitID int, UnitName nvarchar, Factor
		/// float, Offset float; value in base units = value × Factor + Offset) to the built-in ones;
		/// a unit type the built-in table lacks is added. "" on success.
		/// </summary>
		public string LoadCustomUnits(SqlConnection cn)
		{
			string sMsg = "";
			DataTable dt = new DataTable();
			try
			{
				using (SqlCommand cmd = new SqlCommand("SELECT UnitType, UnitTypeName, UnitID, UnitName, Factor, Offset FROM CustomUnits ORDER BY UnitType, UnitID", cn))
				using (SqlDataAdapter da = new SqlDataAdapter(cmd))
				{
					da.Fill(dt);
				}
				UnitsGroup xGroup = m_TheStaticProjInfo.theUnitsGroup;
				foreach (DataRow r in dt.Rows)
				{
					string sType = ((int)r["UnitType"]).ToString();
					UnitType xType;
					if (!xGroup.dicUnitType.TryGetValue(sType, out xType))
					{
						xType = new UnitType(r["UnitTypeName"].ToString());
						xGroup.dicUnitType.Add(sType, xType);
					}
					int iUnit = (int)r["UnitID"];
					xType.dicUnits[iUnit.ToString()] = new Unit(r["UnitName"].ToString(), (double)r["Factor"], (double)r["Offset"]);
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			finally
			{
				dt.Dispose();
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		public void Initialize()
		{
			m_Pw = "";
		}

		/// <summary>
		/// Reads the simulator memory growth limit from MaximumSimulatorMemoryGrowth.txt in the
		/// project folder when that file exists (a number; the limit stays as it is otherwise).
		/// "" on success.
		/// </summary>
		public static string SetMaxSimulatorMemGrowth()
		{
			string sMsg = "";
			try
			{
				string sFile = Path.Combine(ProjectTopDir, "MaximumSimulatorMemoryGrowth.txt");
				if (File.Exists(sFile))
				{
					double d;
					string s = File.ReadAllText(sFile).Trim();
					if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d > 0)
						AOLConstants.MaxSimulatorMemGrowth = d;
					else
						sMsg = "The memory growth limit in " + sFile + " is not a positive number: " + s;
				}
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}
	}
}
