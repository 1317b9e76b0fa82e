// Stand-in support: the variable map that the simulator, modeler and equation-oriented server
// stand-ins keep for one model, loaded from and saved to a plain text model file.
//
// Model file syntax (one entry a line):
//   path = 12.5                  a number
//   path = "some text"           a text value
//   path = [A.B] * 2 + [C]       an expression: other paths in square brackets, arithmetic as
//                                System.Data's DataTable.Compute takes it (+ - * / %, comparisons,
//                                IIF(cond, a, b), Len(), ...); text values are put in as quoted strings
//   @Mark path = ...             a marked line: evaluated only when Mark is named, i.e. a run mode
//                                without spaces ("Estimation", "Optimization") or a script name
//                                ("PreRecon", "PostRecon", "PostSim", "Initialise", "PreOpt", "PostOpt", ...)
//   # comment or // comment      ignored, as are empty lines
// Unmarked expression lines are evaluated, in file order, on every run; marked ones after them when
// their mark is named. Attributes of a variable are paths of their own: "X.Upper", "X.Lower"
// (modeler bounds), "X.UPPER", "X.LOWER", "X.STEP", "X.SPEC", "X.QUALITY", "X.SHADOW", "X.UOM"
// (equation-oriented server). Units are not converted: values are in the model's units.
// Saving writes the same syntax back: value lines with their current values, expression lines
// unchanged (they compute again on the next run).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Simulators
{
    public class ModelData
    {
        private class ModelLine
        {
            public string Mark = "";
            public string Path = "";
            public string Expression = null;    // null = a value line
        }

        private List<ModelLine> m_lstLine = new List<ModelLine>();
        private Dictionary<string, object> m_dicValue = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, ModelLine> m_dicLine = new Dictionary<string, ModelLine>(StringComparer.OrdinalIgnoreCase);
        private static Regex m_rxPath = new Regex(@"\[([^\]]+)\]");

        public string FilePath = "";
        public int LastEvaluatedCount = 0;

        /// <summary>
        /// Reads a model file. Returns "" on success, else the error text.
        /// </summary>
        public static string Load(string sFilePath, out ModelData xData)
        {
            string sErr = "";
            xData = new ModelData();
            try
            {
                xData.FilePath = sFilePath;
                int iLine = 0;
                foreach (string sRaw in File.ReadAllLines(sFilePath))
                {
                    iLine++;
                    string s = sRaw.Trim();
                    if (s == "" || s.StartsWith("#") || s.StartsWith("//")) continue;

                    ModelLine xLine = new ModelLine();
                    if (s.StartsWith("@"))
                    {
                        int iSp = s.IndexOfAny(new char[] { ' ', '\t' });
                        if (iSp < 0)
                        {
                            sErr = "Line " + iLine + ": a mark without an entry: " + s;
                            goto ES_Exit;
                        }
                        xLine.Mark = s.Substring(1, iSp - 1);
                        s = s.Substring(iSp).Trim();
                    }
                    int iEq = s.IndexOf('=');
                    if (iEq <= 0)
                    {
                        sErr = "Line " + iLine + ": expected path = value: " + s;
                        goto ES_Exit;
                    }
                    xLine.Path = s.Substring(0, iEq).Trim();
                    string sRight = s.Substring(iEq + 1).Trim();
                    double d;
                    bool bQuoted = sRight.Length >= 2 && sRight.StartsWith("\"") && sRight.EndsWith("\"");
                    if (xLine.Mark != "")
                        // a marked value is set when its mark is named, so it is kept as an expression
                        xLine.Expression = bQuoted ? "'" + sRight.Substring(1, sRight.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'" : sRight;
                    else if (bQuoted)
                        xData.m_dicValue[xLine.Path] = sRight.Substring(1, sRight.Length - 2).Replace("\"\"", "\"");
                    else if (double.TryParse(sRight, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        xData.m_dicValue[xLine.Path] = d;
                    else
                        xLine.Expression = sRight;

                    if (xLine.Mark == "" && xData.m_dicLine.ContainsKey(xLine.Path))
                        xData.m_lstLine.Remove(xData.m_dicLine[xLine.Path]);
                    xData.m_lstLine.Add(xLine);
                    if (xLine.Mark == "") xData.m_dicLine[xLine.Path] = xLine;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
        ES_Exit:
            if (sErr != "") sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sErr;
        }

        /// <summary>
        /// Writes the map back in the model file syntax. Returns "" on success, else the error text.
        /// </summary>
        public string Save(string sFilePath)
        {
            string sErr = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (ModelLine xLine in m_lstLine)
                {
                    if (xLine.Mark != "") sb.Append("@" + xLine.Mark + " ");
                    sb.Append(xLine.Path + " = ");
                    if (xLine.Expression != null)
                        sb.Append(xLine.Expression);
                    else
                        sb.Append(FormatValue(m_dicValue.ContainsKey(xLine.Path) ? m_dicValue[xLine.Path] : ""));
                    sb.Append("\r\n");
                }
                File.WriteAllText(sFilePath, sb.ToString());
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErr;
        }

        public ModelData Copy()
        {
            ModelData xCopy = new ModelData();
            xCopy.FilePath = FilePath;
            foreach (ModelLine x in m_lstLine)
            {
                ModelLine y = new ModelLine { Mark = x.Mark, Path = x.Path, Expression = x.Expression };
                xCopy.m_lstLine.Add(y);
                if (y.Mark == "") xCopy.m_dicLine[y.Path] = y;
            }
            foreach (KeyValuePair<string, object> kv in m_dicValue) xCopy.m_dicValue[kv.Key] = kv.Value;
            return xCopy;
        }

        /// <summary>
        /// True when the path has a value or a line of the file defines it (an expression line
        /// has its value only after a run).
        /// </summary>
        public bool Has(string sPath)
        {
            if (m_dicValue.ContainsKey(sPath)) return true;
            foreach (ModelLine x in m_lstLine) if (string.Compare(x.Path, sPath, true) == 0) return true;
            return false;
        }

        /// <summary>
        /// The value of a path (boxed double or string), null when the path has none.
        /// </summary>
        public object Get(string sPath)
        {
            object o;
            return m_dicValue.TryGetValue(sPath, out o) ? o : null;
        }

        public double GetDouble(string sPath, double dDefault)
        {
            object o = Get(sPath);
            return o == null ? dDefault : ToDouble(o);
        }

        /// <summary>
        /// Sets a path's value; a path the file did not have becomes a value line of its own.
        /// </summary>
        public void Set(string sPath, object oValue)
        {
            if (oValue != null && !(oValue is string) && !(oValue is double))
                oValue = ToDouble(oValue);
            m_dicValue[sPath] = oValue ?? "";
            if (!m_dicLine.ContainsKey(sPath))
            {
                ModelLine xLine = new ModelLine { Path = sPath };
                m_lstLine.Add(xLine);
                m_dicLine[sPath] = xLine;
            }
        }

        public List<string> Paths()
        {
            List<string> lst = new List<string>(m_dicValue.Keys);
            foreach (ModelLine x in m_lstLine) if (!m_dicValue.ContainsKey(x.Path) && !lst.Contains(x.Path)) lst.Add(x.Path);
            return lst;
        }

        /// <summary>
        /// Evaluates the expression lines in file order: unmarked ones when bUnmarked, then the
        /// lines marked with sMark. Returns "" on success, else the error text (missing path,
        /// failed arithmetic, a division giving no finite number).
        /// </summary>
        public string Evaluate(bool bUnmarked, string sMark)
        {
            string sErr = "";
            LastEvaluatedCount = 0;
            string sNow = "";
            try
            {
                List<ModelLine> lstToDo = new List<ModelLine>();
                if (bUnmarked)
                    foreach (ModelLine x in m_lstLine) if (x.Mark == "" && x.Expression != null) lstToDo.Add(x);
                if (!string.IsNullOrEmpty(sMark))
                    foreach (ModelLine x in m_lstLine) if (x.Expression != null && string.Compare(x.Mark, sMark.Replace(" ", ""), true) == 0) lstToDo.Add(x);

                foreach (ModelLine xLine in lstToDo)
                {
                    sNow = xLine.Path;
                    string sMissing = "";
                    string sExpr = m_rxPath.Replace(xLine.Expression, m =>
                    {
                        object o = Get(m.Groups[1].Value.Trim());
                        if (o == null)
                        {
                            sMissing = m.Groups[1].Value;
                            return "0";
                        }
                        if (o is string)
                            return "'" + ((string)o).Replace("'", "''") + "'";
                        return "(" + ((double)o).ToString("R", CultureInfo.InvariantCulture) + ")";
                    });
                    if (sMissing != "")
                    {
                        sErr = "Path " + sMissing + " has no value (used by " + xLine.Path + ")";
                        break;
                    }
                    object oResult = new DataTable().Compute(sExpr, "");
                    if (oResult == null || oResult is DBNull)
                    {
                        sErr = "Expression of " + xLine.Path + " gives no value";
                        break;
                    }
                    if (oResult is string)
                        m_dicValue[xLine.Path] = oResult;
                    else
                    {
                        double d = ToDouble(oResult);
                        if (double.IsNaN(d) || double.IsInfinity(d))
                        {
                            sErr = "Expression of " + xLine.Path + " gives no finite number";
                            break;
                        }
                        m_dicValue[xLine.Path] = d;
                    }
                    LastEvaluatedCount++;
                }
            }
            catch (Exception ex)
            {
                sErr = "Evaluating " + sNow + ": " + ex.Message;
            }
            if (sErr != "") sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sErr;
        }

        public static double ToDouble(object o)
        {
            if (o is bool) return (bool)o ? 1.0 : 0.0;
            if (o is string) return double.Parse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        public static string FormatValue(object o)
        {
            if (o is string) return "\"" + ((string)o).Replace("\"", "\"\"") + "\"";
            return ToDouble(o).ToString("R", CultureInfo.InvariantCulture);
        }

        public static string ValueToString(object o)
        {
            if (o is string) return (string)o;
            return ToDouble(o).ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
