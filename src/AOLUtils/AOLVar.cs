using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>
	/// A model variable as the engine holds it (one row of the Variables table): its name in the
	/// model, the tags it is linked to and its flags, and what the last input mapping read for it.
	/// </summary>
	public class AOLVar
	{
		public string Name = "";
		/// <summary>The name without its first path part.</summary>
		public string NameWORoot = "";
		public ModelTypeEnum ModelType;
		public VariableTypeEnum VariableType;

		// tag ids (0 = none)
		public int ActiveConstraint;
		public int AltSourceTag;
		public int AlternateTo;
		public int ControlledPair;
		public int CtrlDV1;
		public int CtrlDV2;
		public int CtrlDV3;
		public int CtrlLastRunTime1;
		public int CtrlLastRunTime2;
		public int CtrlLastUpdateTime1;
		public int CtrlLastUpdateTime2;
		public int DMCHigh;
		public int DMCLow;
		public int DMCPUpdateFlag;
		public int FCaseOutTag;
		public int ImplFlag;
		public int ImplMove;
		public int ImplTarget;
		public int LB1;
		public int LB2;
		public int LookAheadResult;
		public int ManipulatedPair;
		public int ModelID;
		public int OptDV;
		public int PairedTo;
		public int ParameterPair;
		public int RTOResultsMove;
		public int RTOResultsValue;
		public int SecMeas;
		public int SetPoint;
		public int ShadowPrice;
		public int SourceTag;
		public int SourceTagType;
		public int StartPos;
		public int Step_Renamed;
		public int TargetTag;
		public int UB1;
		public int UB2;
		public int VarID;
		public int VarUnitsType;
		public int VariableUnits;
		public int WeightTag;
		// flags
		public short ActionForOffOptOffCtrl;
		public short ActionForOffOptOnCtrl;
		public short BadDataFlag;
		public short CtrlDV1Flag;
		public short CtrlDV2Flag;
		public short CtrlDV3Flag;
		public short DMCHighActive;
		public short DMCLowActive;
		public short LB1Flag;
		public short LB2Flag;
		public short MeasProcFlag;
		public short ObeyStepBoundOnImpl;
		public short OptDVFlag;
		public short OverrideFlag;
		public short ParamFlag;
		public short SetPointChangeOption;
		public short StepCase;
		public short UB1Flag;
		public short UB2Flag;
		public bool Critical;
		public bool DMCCritical;
		public double DefaultValue;
		public double OCaseVldLLimit;
		public double OCaseVldULimit;
		public double OverrideValue;
		public double ParamValue;
		public double Value;
		public double ValueSave;
		public float ImplDelay;
		public float ImplPeriod;
		public string DefaultCharVal = "";
		public string Description = "";
		public string HEOTopLevelSubflowsheetName = "";
		public string UnitsInModel = "";

		// what the last input mapping (case 1) read for the variable
		public float Case1Map_Value = 1e+35f;
		public short Case1Map_ValQual = AOLConstants.msc_lng_DATA_QUAL_BAD;
		public float Case1Map_AltSrcTagValue = 1e+35f;
		public short Case1Map_AltSrcTagValQual = AOLConstants.msc_lng_DATA_QUAL_BAD;
		public bool Case1Map_OverrideTagUsed;

		private string m_NameInAMFormat = "";
		private string m_DisplayName = "";

		/// <summary>The name as the modeler document resolves it (quotes restored).</summary>
		public string NameInAMFormat
		{
			get { return m_NameInAMFormat.Length > 0 ? m_NameInAMFormat : Name.Replace(AOLConstants.DoubleQuoteReplacement, "\""); }
		}

		/// <summary>The name shown in messages: the name without its root, within its top-level subflowsheet when it has one.</summary>
		public string DisplayName
		{
			get { return m_DisplayName.Length > 0 ? m_DisplayName : (NameWORoot.Length > 0 ? NameWORoot : Name); }
		}

		/// <summary>The variable reads a source tag as model input.</summary>
		public bool HasSourceTagAsInput
		{
			get { return SourceTag > 0; }
		}

		/// <summary>
		/// Sets the name the modeler resolves: the stored name with its quotes restored (the
		/// model's hierarchy paths are already part of the stored name). "" on success.
		/// </summary>
		public string SetVarNameInAMFormat(List<string> lstAUHierarchyPathWithDot)
		{
			m_NameInAMFormat = Name.Replace(AOLConstants.DoubleQuoteReplacement, "\"");
			return "";
		}

		/// <summary>Sets the display name from the top-level subflowsheet the variable lies in. "" on success.</summary>
		public string SetHEOVariableAttrDisplayName()
		{
			string sName = NameWORoot.Length > 0 ? NameWORoot : Name;
			if (HEOTopLevelSubflowsheetName.Length > 0 && !sName.StartsWith(HEOTopLevelSubflowsheetName + ".", StringComparison.OrdinalIgnoreCase))
				m_DisplayName = HEOTopLevelSubflowsheetName + "." + sName;
			else
				m_DisplayName = sName;
			return "";
		}

		/// <summary>The name shown in RTO messages, with the model's name.</summary>
		public string RTODisplayName(IEngModel xModel)
		{
			return xModel.ModelName + ": " + DisplayName;
		}

		/// <summary>Forgets what the last input mapping read. "" on success.</summary>
		public string ReInitializeCase1MapValueAndQuality()
		{
			Case1Map_Value = 1e+35f;
			Case1Map_ValQual = AOLConstants.msc_lng_DATA_QUAL_BAD;
			Case1Map_AltSrcTagValue = 1e+35f;
			Case1Map_AltSrcTagValQual = AOLConstants.msc_lng_DATA_QUAL_BAD;
			Case1Map_OverrideTagUsed = false;
			return "";
		}
	}
}
