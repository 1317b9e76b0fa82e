using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
	/// <summary>The project information shared by the engine: its units.</summary>
	public class ProjInfo
	{
		public UnitsGroup theUnitsGroup = new UnitsGroup();

		/// <summary>Loads the built-in unit types and units. "" on success.</summary>
		public string LoadBuildInUnits()
		{
			return theUnitsGroup.LoadBuildInUnits();
		}
	}

	/// <summary>A unit or unit type name.</summary>
	public class UnitName
	{
		private string m_Name;

		public UnitName(string sName)
		{
			m_Name = sName;
		}

		public string GetStringValue()
		{
			return m_Name;
		}
	}

	/// <summary>One unit of a unit type: value in base units = value × Factor + Offset.</summary>
	public class Unit
	{
		public UnitName Name;
		public double Factor;
		public double Offset;

		public Unit(string sName, double dFactor, double dOffset)
		{
			Name = new UnitName(sName);
			Factor = dFactor;
			Offset = dOffset;
		}
	}

	/// <summary>A physical unit type (a row of the units table) and its units (the columns), keyed by id as text.</summary>
	public class UnitType
	{
		public UnitName Name;
		public Dictionary<string, Unit> dicUnits = new Dictionary<string, Unit>();

		public UnitType(string sName)
		{
			Name = new UnitName(sName);
		}

		public void AddUnit(int iID, string sName, double dFactor, double dOffset)
		{
			dicUnits.Add(iID.ToString(), new Unit(sName, dFactor, dOffset));
		}

		/// <summary>dValue in unit iFrom of this type, in unit iTo. Throws for a unit the type does not have.</summary>
		public double UnitsConversion(double dValue, int iFrom, int iTo)
		{
			if (iFrom == iTo)
				return dValue;
			Unit uFrom = dicUnits[iFrom.ToString()];
			Unit uTo = dicUnits[iTo.ToString()];
			return (dValue * uFrom.Factor + uFrom.Offset - uTo.Offset) / uTo.Factor;
		}
	}

	/// <summary>
	/// The unit types and units of the engine. Tags give UnitType (the row) with SourceUnits and
	/// DisplayUnits (columns); variables give VarUnitsType and VariableUnits. Built-in table
	/// (ids): 0 none (unit 0, the tags' default); 1 temperature (1 K, 2 C, 3 F, 4 R); 2 pressure (1 kPa, 2 bar, 3 atm, 4 psia, 5 Pa,
	/// 6 MPa); 3 mass flow (1 kg/s, 2 kg/h, 3 t/h, 4 lb/h); 4 molar flow (1 kmol/s, 2 kmol/h,
	/// 3 mol/s, 4 lbmol/h); 5 volume flow (1 m3/s, 2 m3/h, 3 l/min, 4 bbl/d); 6 power (1 kW,
	/// 2 MW, 3 W, 4 Btu/h); 7 fraction (1 fraction, 2 %); 8 length (1 m, 2 mm, 3 ft, 4 in);
	/// 9 time (1 s, 2 min, 3 h, 4 d); 10 mass (1 kg, 2 t, 3 lb); 44 no unit (1 "-"; values of
	/// this type pass unconverted).
	/// </summary>
	public class UnitsGroup
	{
		public const int PressureUnitType = 2;
		public const int NoUnitType = 44;

		public Dictionary<string, UnitType> dicUnitType = new Dictionary<string, UnitType>();

		public string LoadBuildInUnits()
		{
			string sMsg = "";
			try
			{
				UnitType t;
				dicUnitType.Clear();

				t = Add(0, "");
				t.AddUnit(0, "", 1.0, 0.0);

				t = Add(1, "Temperature");
				t.AddUnit(1, "K", 1.0, 0.0);
				t.AddUnit(2, "C", 1.0, 273.15);
				t.AddUnit(3, "F", 5.0 / 9.0, 273.15 - 32.0 * 5.0 / 9.0);
				t.AddUnit(4, "R", 5.0 / 9.0, 0.0);

				t = Add(PressureUnitType, "Pressure");
				t.AddUnit(1, "kPa", 1.0, 0.0);
				t.AddUnit(2, "bar", 100.0, 0.0);
				t.AddUnit(3, "atm", 101.325, 0.0);
				t.AddUnit(4, "psia", 6.894757293, 0.0);
				t.AddUnit(5, "Pa", 0.001, 0.0);
				t.AddUnit(6, "MPa", 1000.0, 0.0);

				t = Add(3, "Mass flow");
				t.AddUnit(1, "kg/s", 1.0, 0.0);
				t.AddUnit(2, "kg/h", 1.0 / 3600.0, 0.0);
				t.AddUnit(3, "t/h", 1000.0 / 3600.0, 0.0);
				t.AddUnit(4, "lb/h", 0.45359237 / 3600.0, 0.0);

				t = Add(4, "Molar flow");
				t.AddUnit(1, "kmol/s", 1.0, 0.0);
				t.AddUnit(2, "kmol/h", 1.0 / 3600.0, 0.0);
				t.AddUnit(3, "mol/s", 0.001, 0.0);
				t.AddUnit(4, "lbmol/h", 0.45359237 / 3600.0, 0.0);

				t = Add(5, "Volume flow");
				t.AddUnit(1, "m3/s", 1.0, 0.0);
				t.AddUnit(2, "m3/h", 1.0 / 3600.0, 0.0);
				t.AddUnit(3, "l/min", 0.001 / 60.0, 0.0);
				t.AddUnit(4, "bbl/d", 0.158987294928 / 86400.0, 0.0);

				t = Add(6, "Power");
				t.AddUnit(1, "kW", 1.0, 0.0);
				t.AddUnit(2, "MW", 1000.0, 0.0);
				t.AddUnit(3, "W", 0.001, 0.0);
				t.AddUnit(4, "Btu/h", 0.00029307107, 0.0);

				t = Add(7, "Fraction");
				t.AddUnit(1, "fraction", 1.0, 0.0);
				t.AddUnit(2, "%", 0.01, 0.0);

				t = Add(8, "Length");
				t.AddUnit(1, "m", 1.0, 0.0);
				t.AddUnit(2, "mm", 0.001, 0.0);
				t.AddUnit(3, "ft", 0.3048, 0.0);
				t.AddUnit(4, "in", 0.0254, 0.0);

				t = Add(9, "Time");
				t.AddUnit(1, "s", 1.0, 0.0);
				t.AddUnit(2, "min", 60.0, 0.0);
				t.AddUnit(3, "h", 3600.0, 0.0);
				t.AddUnit(4, "d", 86400.0, 0.0);

				t = Add(10, "Mass");
				t.AddUnit(1, "kg", 1.0, 0.0);
				t.AddUnit(2, "t", 1000.0, 0.0);
				t.AddUnit(3, "lb", 0.45359237, 0.0);

				t = Add(NoUnitType, "No unit");
				t.AddUnit(1, "-", 1.0, 0.0);
			}
			catch (Exception e)
			{
				sMsg = e.Message + "\r\n" + e.StackTrace;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		private UnitType Add(int iID, string sName)
		{
			UnitType t = new UnitType(sName);
			dicUnitType.Add(iID.ToString(), t);
			return t;
		}

		/// <summary>The name of unit iUnit of type iUnitType as the model names it. "" on success.</summary>
		public string GetUNameByIDs(ModelTypeEnum iModelType, int iUnitType, int iUnit, out string sUName)
		{
			string sMsg = "";
			sUName = "";
			try
			{
				sUName = dicUnitType[iUnitType.ToString()].dicUnits[iUnit.ToString()].Name.GetStringValue();
			}
			catch (Exception e)
			{
				sMsg = string.Format("Unit {0} of unit type {1} is not defined.", iUnit, iUnitType) + "\r\n" + e.Message;
			}
			if (sMsg.Length > 0)
				sMsg = sMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
			return sMsg;
		}

		/// <summary>A tag value (the tag's source units) in the variable's units. "" on success.</summary>
		public string UnitConversion(TagInEng xTag, AOLVar xVar, float fIn, out float fOut)
		{
			double dOut;
			string sMsg = Convert(xTag.UnitType, xTag.SourceUnits, xVar.VarUnitsType, xVar.VariableUnits, fIn, out dOut);
			fOut = (float)dOut;
			return sMsg;
		}

		public string UnitConversion(TagInEng xTag, AOLVar xVar, double dIn, out double dOut)
		{
			return Convert(xTag.UnitType, xTag.SourceUnits, xVar.VarUnitsType, xVar.VariableUnits, dIn, out dOut);
		}

		/// <summary>A variable value (the variable's units) in the tag's source units. "" on success.</summary>
		public string UnitConversion(AOLVar xVar, TagInEng xTag, float fIn, out float fOut)
		{
			double dOut;
			string sMsg = Convert(xVar.VarUnitsType, xVar.VariableUnits, xTag.UnitType, xTag.SourceUnits, fIn, out dOut);
			fOut = (float)dOut;
			return sMsg;
		}

		/// <summary>
		/// Converts between two units of one type. Values pass unconverted when either side has no
		/// unit type, the no-unit type, or any unit (VariableUnits.AOL_ANY / cNotApplicable).
		/// </summary>
		private string Convert(int iTypeFrom, int iUnitFrom, int iTypeTo, int iUnitTo, double dIn, out double dOut)
		{
			string sMsg = "";
			dOut = dIn;
			try
			{
				if (iTypeFrom <= 0 || iTypeTo <= 0 || iTypeFrom == NoUnitType || iTypeTo == NoUnitType)
					goto Done;
				if (iUnitFrom == VariableUnits.AOL_ANY || iUnitTo == VariableUnits.AOL_ANY ||
					iUnitFrom == VariableUnitEnum.cNotApplicable || iUnitTo == VariableUnitEnum.cNotApplicable)
					goto Done;
				if (iTypeFrom != iTypeTo)
				{
					sMsg = AOLLocalization.Properties.Resources.PhysicalTypeMismatchPleaseFixUnitMismatchBetweenTagsAndVariablesThatAreLinked;
					goto Done;
				}
				dOut = dicUnitType[iTypeFrom.ToString()].UnitsConversion(dIn, iUnitFrom, iUnitTo);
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
	}
}
