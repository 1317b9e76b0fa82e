using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace AOLUtils
{
	/// <summary>Constants shared by the engine: separators, path parts, qualities, masks and message texts.</summary>
	public static class AOLConstants
	{
		public const string AOL_NAME = "AOL";
		public const string EmptyString = "";
		public const string vbCrLf = "\r\n";
		public const string COLON = ":";
		public const string StringSemicolon = ";";
		public const string DOT_ITR = ".itr";

		public static readonly char[] CharArrayColon = new char[] { ':' };
		public static readonly char[] CharArrayComma = new char[] { ',' };
		public static readonly char[] CharTabArray = new char[] { '\t' };
		public static readonly char[] CharArraySemicolon = new char[] { ';' };
		public static readonly char[] CharArrayVerticalBar = new char[] { '|' };
		public static readonly char[] CharArrayNewLine = new char[] { '\r', '\n' };
		/// <summary>New line without the carriage return.</summary>
		public static readonly char[] CharArrayNewLineWOR = new char[] { '\n' };
		public static readonly string[] StringArrayNewLine = new string[] { "\r\n", "\n" };

		/// <summary>Stored names keep double quotes and semicolons as these texts.</summary>
		public const string DoubleQuoteReplacement = "&quot;";
		public const string SemicolonReplacement = "&semi;";

		/// <summary>Prefix of a read-suppressed journal command.</summary>
		public const string StringReadSuppressEqual = "READSUPPRESS=";

		/// <summary>The engine's own value slot of a tag ("0").</summary>
		public const string DefaultSlotNumberStr = "0";

		public static readonly Encoding EncodingForLogFile = Encoding.UTF8;

		/// <summary>Numbers in simulator commands are written in this culture.</summary>
		public static readonly CultureInfo Culture_enUS = CultureInfo.GetCultureInfo("en-US");

		/// <summary>A simulator is unloaded when its memory has grown by more than this factor since it was opened (ClientAppContent.SetMaxSimulatorMemGrowth reads it from the project).</summary>
		public static double MaxSimulatorMemGrowth = 2.0;

		public const int STATUS_SUCCESS = 0;

		// model types of the equation-oriented process-simulator cases
		public const short MODELTYPE_HEO_FULL = (short)ModelTypeEnum.HYSYS;
		public const short MODELTYPE_HEO_PARTIAL = (short)ModelTypeEnum.HYSYSWithFlipbook;

		// paths inside a solver case
		public const string PathToUnitOps = "UnitOps";
		public const string Variables = "Variables";
		public const string EO_History_Line = "EOHistory";
		public const string EO_ATACT_File_PATH = "ATACTFile";
		public const string EO_ATSLV_File_PATH = "ATSLVFile";
		public const string EO_Inactive_Enabled_Spec_Group_Names = "InactiveEnabledSpecGroupNames";
		public const string EO_Number_of_Inactive_Enabled_Spec_Groups = "NumberOfInactiveEnabledSpecGroups";

		public const string LookAheadNotAllowed_WhenLoadModelOnceIsOn = "Look-ahead runs are not allowed when the model is loaded once.";

		// case keys of a model's RTO case collection
		public const string msc_lng_MIN_ORD = "1";
		public const string msc_lng_BASE_ORD = "2";
		public const string msc_lng_MAX_ORD = "3";

		// tag qualities
		public const short msc_lng_DATA_QUAL_GOOD = 0;
		public const short msc_lng_DATA_QUAL_BAD = 1;
		public const short msc_lng_DATA_QUAL_WARNING = 2;
		public const short msc_lng_DATA_QUAL_USERSET = 3;

		// attribute codes of the equation-oriented server's SetVarAttr
		public const int msc_lng_APServerSET_HIGH_BOUND = 1;
		public const int msc_lng_APServerSET_LOW_BOUND = 2;
		public const int msc_lng_APServerSET_MOVE_SUPPLIED = 3;
		public const int msc_lng_APServerSET_SPEC = 4;
		public const int msc_lng_APServerSET_ESTIMATE = 5;
		public const int msc_lng_APServerSET_QUALITY = 6;

		// positions in an equation-oriented value mask
		public const int msc_lng_VALUE_MASK_NAME = 0;
		public const int msc_lng_VALUE_MASK_VALUE = 1;
		public const int msc_lng_VALUE_MASK_UOM = 2;
		public const int msc_lng_VALUE_MASK_SPEC = 3;
		public const int msc_lng_VALUE_MASK_LOW_BOUND = 4;
		public const int msc_lng_VALUE_MASK_HIGH_BOUND = 5;
		public const int msc_lng_VALUE_MASK_MOVE = 6;
		public const int msc_lng_VALUE_MASK_SCALE_VALUE = 7;
		public const int msc_lng_VALUE_MASK_WEIGHT = 8;
		public const int msc_lng_VALUE_MASK_SHADOW = 9;
		public const int msc_lng_VALUE_MASK_STATUS = 10;
		public const int msc_lng_VALUE_MASK_QUALITY = 11;
		public const int msc_lng_VALUE_MASK_TYPE = 12;

		public enum MessageLevel
		{
			ERRORLEVEL = 1,
			WARNINGLEVEL = 2,
			INFOLEVEL = 3,
		}

		/// <summary>Run-log line kinds (WriteRunLog's need_descriptors argument).</summary>
		public enum RUNLOGTYPEENUM
		{
			JUSTVALUESNOTTIMETAGSEND = 0,
			FULLTIMETAGSEND = 1,
		}

		private static Dictionary<short, string> m_dicImpFlagText = new Dictionary<short, string>();
		private static Dictionary<short, string> m_dicApoStatusText = new Dictionary<short, string>();

		/// <summary>Texts of the implementation (ramp) flags.</summary>
		public static void SetImpFlgTxt()
		{
			m_dicImpFlagText.Clear();
			m_dicImpFlagText[0] = "Ramping";
			m_dicImpFlagText[-1] = "Critical variable off (open loop)";
			m_dicImpFlagText[-2] = "Loop off";
			m_dicImpFlagText[-3] = "Loop OFF";
			m_dicImpFlagText[-5] = "Critical variable off (closed loop)";
			m_dicImpFlagText[-6] = "Main switch off";
			m_dicImpFlagText[-7] = "Limits crossed";
			m_dicImpFlagText[-8] = "Implementation stopped";
			m_dicImpFlagText[-9] = "Setpoint changed";
			m_dicImpFlagText[-11] = "Bad value";
			m_dicImpFlagText[-12] = "Bad quality";
			m_dicImpFlagText[-13] = "Clamped";
			m_dicImpFlagText[-14] = "Bounds crossed";
			m_dicImpFlagText[-15] = "Rejected";
			m_dicImpFlagText[-16] = "Not ramped";
			m_dicImpFlagText[-17] = "Ramp timed out";
		}

		/// <summary>Texts of the optimizer status signal.</summary>
		public static void SetApoStTxt()
		{
			m_dicApoStatusText.Clear();
			m_dicApoStatusText[ApoStatus.APO_NOT_RUNNING] = "Not running";
			m_dicApoStatusText[GlobalConstants.APCServerStatus.Wait] = "Waiting";
			m_dicApoStatusText[GlobalConstants.APCServerStatus.APCServerSetupConnect] = "Connecting";
			m_dicApoStatusText[ModelApoStatusType.ReadyToSent] = "Ready to send";
		}

		public static string GetImpFlagText(short iFlag)
		{
			string sText;
			if (m_dicImpFlagText.TryGetValue(iFlag, out sText))
				return sText;
			return iFlag.ToString();
		}

		/// <summary>
		/// Sets up the link field names between tags, variables and models; nothing in the engine
		/// reads them beyond the VarLinkType numbers (TagType), so there is nothing to set. "" = success.
		/// </summary>
		public static string InitTTVTMTLinkFldName()
		{
			return "";
		}
	}
}
