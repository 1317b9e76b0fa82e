using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>
	/// A tag as the engine holds it (one row of the Tags table) with its value slots: one
	/// ValueObject a client, keyed by client id; "0" is the engine's own slot, which the data
	/// server updates. Value, ValQual and CharVal of the tag are those of the engine's slot.
	/// </summary>
	public class TagInEng : IDisposable
	{
		/// <summary>Whether the tag starts from its test value (Tags.TestValueStatus).</summary>
		public enum TestValueStatusEnum : short
		{
			DISABLED = 0,
			ENABLED = 1,
		}

		private Dictionary<string, ValueObject> m_dicValueObjects = new Dictionary<string, ValueObject>();

		public int TID;
		public string Name = "";
		public string Description = "";
		public TagTypeConst TagType;
		/// <summary>Tags.ValueDataType: 2 numeric, 4 string (TagDataType).</summary>
		public short ValueDataType;
		/// <summary>The role the tag plays for a variable (TagType), 0 when none.</summary>
		public short VarLinkType;

		// units: the type, the units the value is kept in and the units it is shown in
		public int UnitType;
		public int SourceUnits;
		public int DisplayUnits;
		public bool UseBasicTableUnits;

		public double LLimit;
		public double ULimit;
		public short LLimitClampFlag;
		public short ULimitClampFlag;
		public float WeightGood;
		public float WeightBad;

		public double TestValue;
		public string TestValueChar = "";
		public short TestValueStatus;

		// averaging and steady-state detection (filled from the data server)
		public int AveragePeriod;
		public int AvgOutTID;
		public float AvgVal;
		/// <summary>Quality of the average; 5 = use the present value.</summary>
		public short AvgQual = 5;
		public bool TrendOn;
		public int SSTimeSpan;
		public int SSOutTID;
		public float SsDev;
		public short SsQual;
		public float SsdIndicator;

		public short IfNotGood;
		public int OverrideTag;
		public double OverrideValue;
		public string OverrideValueString = "";

		public string ParameterName = "";
		public short ParamDataType;
		public double ParamDefaultValue;
		public string ParamDefaultCharValue = "";
		public string ParamUnits = "";

		public bool InputBeforeCase1;
		public bool InputBeforeCase2;
		public bool OutputAfterCase1;
		public bool OutputAfterCase2;
		public bool OutputAfterFullCase;
		public short OnBadInput;
		public short OnNoLastGoodValue;

		// plant I/O
		public string CIMIODevice = "";
		public string CIMIOFormat = "NN";
		public string CIMIOSource = "";
		public string CIMIOUnit = "-1";
		public string DataSource = "";
		public bool UseDSForOnline;
		public bool OutPutToIMD;
		public int InitTag;
		/// <summary>1 = the plant read of this tag is ignored (the device reads it another way).</summary>
		public short DCSReadIgnore;

		// the last value read, kept for a tag whose next read is not good
		public float LastVal;
		public string LastCharVal = "";
		public bool LastAvailable;

		public Dictionary<string, ValueObject> ValueObjects
		{
			get { return m_dicValueObjects; }
		}

		/// <summary>The tag can use its data source as a backup of the plant I/O.</summary>
		public bool ReadyToBackup
		{
			get { return UseDSForOnline && DataSource.Length > 0; }
		}

		public float Value
		{
			get { return (float)EngineSlot.Value; }
			set { EngineSlot.Value = value; }
		}

		public short ValQual
		{
			get { return EngineSlot.Status; }
			set { EngineSlot.Status = value; }
		}

		public string CharVal
		{
			get { return EngineSlot.CharVal; }
			set { EngineSlot.CharVal = value; }
		}

		public bool IsValueSet
		{
			get { return EngineSlot.IsSet; }
			set { EngineSlot.SetIsSet(value); }
		}

		private ValueObject EngineSlot
		{
			get { return m_dicValueObjects[ClientAppContent.ZeroClient]; }
		}

		/// <summary>
		/// Adds the value slot of client iClientID (0 = the engine's slot). A client's slot reads
		/// the engine's slot until the client sets its own value. "" on success.
		/// </summary>
		public string AddValueObject(int iClientID)
		{
			string sMsg = "";
			try
			{
				string sKey = iClientID.ToString();
				if (m_dicValueObjects.ContainsKey(sKey))
					goto Done;
				ValueObject xEngine = null;
				if (iClientID != 0)
					m_dicValueObjects.TryGetValue(ClientAppContent.ZeroClient, out xEngine);
				m_dicValueObjects.Add(sKey, new ValueObject(this, sKey, xEngine));
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Done:
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		/// <summary>
		/// The value and quality a model run takes from the tag for client sClientID: the present
		/// value or, when the tag is averaged, the average; limits clamp or flag the value (status
		/// 3). bOverridden tells that the tag's override tag stands in for it. "" on success.
		/// </summary>
		public string GetValueAndQuality(bool bCritical, string sClientID, out short iStatus, out float fValue, out string sValue,
			out bool bValueAssigned, out bool bBadQualityAvg, out bool bOverridden)
		{
			string sMsg = "";
			iStatus = AOLConstants.msc_lng_DATA_QUAL_BAD;
			fValue = 1e+35f;
			sValue = "";
			bValueAssigned = false;
			bBadQualityAvg = false;
			bOverridden = false;
			try
			{
				ValueObject xVO = m_dicValueObjects[sClientID];
				sValue = xVO.CharVal;
				bValueAssigned = xVO.IsSet;
				if (AvgQual == 5)
				{
					iStatus = xVO.Status;
					fValue = (float)xVO.Value;
				}
				else
				{
					iStatus = AvgQual;
					fValue = AvgVal;
					bBadQualityAvg = QualUtils.GoodQual(AvgQual) != 1;
				}

				if (iStatus == AOLConstants.msc_lng_DATA_QUAL_GOOD && ValueDataType != (short)TagDataType.CEChar && LLimit < ULimit)
				{
					if (fValue < LLimit)
					{
						if (LLimitClampFlag != 0)
							fValue = (float)LLimit;
						else
							iStatus = 3;
					}
					else if (fValue > ULimit)
					{
						if (ULimitClampFlag != 0)
							fValue = (float)ULimit;
						else
							iStatus = 3;
					}
				}

				bOverridden = OverrideTag != 0 && IfNotGood == (short)IfTagNotGoodEnum.UseOverride;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		/// <summary>Whether a tag with this IfNotGood setting is replaced (override tag or value) when it is not good. "" on success.</summary>
		public static string GetOverrideFlag(IfTagNotGoodEnum iIfTagNotGood, out bool bOverrideFlagIsOn)
		{
			bOverrideFlagIsOn = iIfTagNotGood == IfTagNotGoodEnum.UseOverride;
			return "";
		}

		/// <summary>
		/// The tag's override value (number and text) for client sClientID; bValueSourceIsOverLoaded
		/// tells that it replaces the value. "" on success.
		/// </summary>
		public static string GetOverrideValue(string sClientID, TagInEng xTag, ref double dValue, ref string sValue,
			ref ValueSourceEnum iValueSource, out bool bValueSourceIsOverLoaded)
		{
			string sMsg = "";
			bValueSourceIsOverLoaded = false;
			try
			{
				if (xTag.IfNotGood != (short)IfTagNotGoodEnum.UseOverride)
					goto Done;
				dValue = xTag.OverrideValue;
				sValue = xTag.OverrideValueString;
				iValueSource = ValueSourceEnum.OverrideValue;
				bValueSourceIsOverLoaded = true;
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
		Done:
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		public void Dispose()
		{
			m_dicValueObjects.Clear();
		}
	}

	/// <summary>
	/// One value slot of a tag: value (in the tag's source units), quality, text value and
	/// whether it was set. A client's slot reads the engine's slot until the client sets a value
	/// of its own: GetRunTimeInfo refreshes the engine's slot and then reads the client's, and a
	/// client's run takes every input from the client's slots, its what-if values and the rest.
	/// </summary>
	public class ValueObject
	{
		private TagInEng m_Parent;
		private string m_ClientID;
		private ValueObject m_EngineSlot;
		private double m_Value;
		private short m_Status;
		private string m_CharVal = "";
		private bool m_IsSet;

		public ValueObject(TagInEng xParent, string sClientID, ValueObject xEngineSlot)
		{
			m_Parent = xParent;
			m_ClientID = sClientID;
			m_EngineSlot = xEngineSlot;
		}

		public TagInEng Parent
		{
			get { return m_Parent; }
		}

		/// <summary>The client whose slot this is ("0" = the engine).</summary>
		public string ClientID
		{
			get { return m_ClientID; }
		}

		private bool ReadsEngineSlot
		{
			get { return m_EngineSlot != null && !m_IsSet; }
		}

		/// <summary>Setting the value marks the slot as set.</summary>
		public double Value
		{
			get { return ReadsEngineSlot ? m_EngineSlot.Value : m_Value; }
			set { m_Value = value; m_IsSet = true; }
		}

		public short Status
		{
			get { return ReadsEngineSlot ? m_EngineSlot.Status : m_Status; }
			set { m_Status = value; }
		}

		/// <summary>Setting the text value marks the slot as set.</summary>
		public string CharVal
		{
			get { return ReadsEngineSlot ? m_EngineSlot.CharVal : m_CharVal; }
			set { m_CharVal = value; m_IsSet = true; }
		}

		public bool IsSet
		{
			get { return ReadsEngineSlot ? m_EngineSlot.IsSet : m_IsSet; }
		}

		/// <summary>The value in the tag's display units.</summary>
		public double DisplayValue
		{
			get { return ToDisplayValue(Value); }
		}

		/// <summary>A value in the tag's source units, in its display units (text tags and the no-unit type unconverted).</summary>
		public double ToDisplayValue(double dValue)
		{
			if (m_Parent.ValueDataType == (short)TagDataType.CEChar || m_Parent.UnitType == UnitsGroup.NoUnitType ||
				m_Parent.SourceUnits == m_Parent.DisplayUnits)
				return dValue;
			UnitType xType;
			if (!AppContentBase.m_TheStaticProjInfo.theUnitsGroup.dicUnitType.TryGetValue(m_Parent.UnitType.ToString(), out xType))
				return dValue;
			return xType.UnitsConversion(dValue, m_Parent.SourceUnits, m_Parent.DisplayUnits);
		}

		// the data server's update of a slot: value, quality, text and set flag separately
		public double GetValue() { return Value; }
		public void SetValue(double dValue) { m_Value = dValue; }
		public short GetQuality() { return Status; }
		public void SetQuality(short iQuality) { m_Status = iQuality; }
		public string GetCharVal() { return CharVal; }
		public void SetCharVal(string sCharVal) { m_CharVal = sCharVal; }
		public bool GetIsSet() { return IsSet; }
		public void SetIsSet(bool bIsSet) { m_IsSet = bIsSet; }
	}
}
