using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// Formula tags: a formula tag's value is computed from its formula over other tags' values.
    /// A formula names the tags it uses in square brackets, e.g. "[FI101] * 2 + [TI102]" (a leading
    /// '=' is allowed); the spreadsheet program (FormulaUtils) does the arithmetic.
    /// </summary>
    public partial class AppContentBase
    {
        private static readonly Regex m_rxFormulaTagRef = new Regex(@"\[([^\[\]]+)\]");

        /// <summary>TIDs of the formula tags in the order they are evaluated (inputs first).</summary>
        private static List<string> m_lstFormulaTIDEvalOrder = new List<string>();

        /// <summary>
        /// Resolves every formula's tag references to tag IDs (FormulaTag.m_lstTIDOnRHS) and orders
        /// the formulas so that a formula comes after the formula tags it uses. Tags whose formula
        /// names an unknown tag, or that take part in a cycle, are listed in lstErrTagName.
        /// Returns "" on success.
        /// </summary>
        public static string ProcessFormula(out List<string> lstErrTagName)
        {
            lstErrTagName = new List<string>();
            string sMsg = "";
            try
            {
                foreach (string sTID in m_lstFormulaTID)
                {
                    FormulaTag xF = m_dicTIDFormulaTag[sTID];
                    xF.m_lstTIDOnRHS.Clear();
                    foreach (Match m in m_rxFormulaTagRef.Matches(xF.m_Formula ?? ""))
                    {
                        string sName = m.Groups[1].Value.Trim().ToUpper();
                        string sRefTID;
                        if (!m_dicTagNameUTID.TryGetValue(sName, out sRefTID))
                        {
                            lstErrTagName.Add(xF.m_CalculatedTag + ": unknown tag [" + m.Groups[1].Value + "] in formula " + xF.m_Formula);
                            continue;
                        }
                        if (!xF.m_lstTIDOnRHS.Contains(sRefTID))
                            xF.m_lstTIDOnRHS.Add(sRefTID);
                    }
                }

                // evaluation order: a formula after the formula tags on its right-hand side
                List<string> lstOrder = new List<string>();
                HashSet<string> hsDone = new HashSet<string>();
                HashSet<string> hsVisiting = new HashSet<string>();
                foreach (string sTID in m_lstFormulaTID)
                    OrderFormula(sTID, lstOrder, hsDone, hsVisiting, lstErrTagName);
                m_lstFormulaTIDEvalOrder = lstOrder;

                if (lstErrTagName.Count > 0)
                    sMsg = "Formula errors in " + lstErrTagName.Count.ToString() + " formula tag(s).";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sMsg != "")
                sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sMsg;
        }

        private static void OrderFormula(string sTID, List<string> lstOrder, HashSet<string> hsDone, HashSet<string> hsVisiting, List<string> lstErrTagName)
        {
            if (hsDone.Contains(sTID))
                return;
            FormulaTag xF = m_dicTIDFormulaTag[sTID];
            if (hsVisiting.Contains(sTID))
            {
                lstErrTagName.Add(xF.m_CalculatedTag + ": formula refers to itself through " + xF.m_Formula);
                return;
            }
            hsVisiting.Add(sTID);
            foreach (string sRefTID in xF.m_lstTIDOnRHS)
            {
                if (m_dicTIDFormulaTag.ContainsKey(sRefTID))
                    OrderFormula(sRefTID, lstOrder, hsDone, hsVisiting, lstErrTagName);
            }
            hsVisiting.Remove(sTID);
            hsDone.Add(sTID);
            lstOrder.Add(sTID);
        }

        /// <summary>
        /// Computes every formula tag in the value set of a client ("0" = the engine's): each tag
        /// reference is replaced by that tag's value, the spreadsheet program computes the result,
        /// and the formula tag gets it with good quality. An input of bad quality, or a formula that
        /// cannot be computed, gives the formula tag bad quality (logged to fnLog).
        /// </summary>
        public static void EvaluateAllFormula(string sClientID, string fnLog)
        {
            try
            {
                FormulaSheetApp.FormulaSheet xSheet = FormulaUtils.Sheet;
                if (xSheet == null)
                {
                    FormulaUtils.CheckAOLExcel();
                    xSheet = FormulaUtils.Sheet;
                }
                List<string> lstOrder = m_lstFormulaTIDEvalOrder.Count == m_lstFormulaTID.Count ? m_lstFormulaTIDEvalOrder : m_lstFormulaTID;
                foreach (string sTID in lstOrder)
                {
                    FormulaTag xF;
                    TagInEng xTag;
                    if (!m_dicTIDFormulaTag.TryGetValue(sTID, out xF) || !m_dicTIDTagInEng.TryGetValue(sTID, out xTag))
                        continue;
                    if (!xTag.ValueObjects.ContainsKey(sClientID))
                        continue;
                    ValueObject xOut = xTag.ValueObjects[sClientID];
                    if (string.IsNullOrWhiteSpace(xF.m_Formula))
                        continue;

                    string sErr = "";
                    bool bBadInput = false;
                    string sExpr = m_rxFormulaTagRef.Replace(xF.m_Formula, delegate (Match m)
                    {
                        string sRefTID;
                        if (!m_dicTagNameUTID.TryGetValue(m.Groups[1].Value.Trim().ToUpper(), out sRefTID))
                        {
                            sErr = "unknown tag [" + m.Groups[1].Value + "]";
                            return "0";
                        }
                        TagInEng xIn = m_dicTIDTagInEng[sRefTID];
                        ValueObject xVal = xIn.ValueObjects.ContainsKey(sClientID) ? xIn.ValueObjects[sClientID] : xIn.ValueObjects[AOLConstants.DefaultSlotNumberStr];
                        if (QualUtils.GoodQual(xVal.Status) != 1)
                            bBadInput = true;
                        return "(" + xVal.Value.ToString("R", CultureInfo.InvariantCulture) + ")";
                    });

                    if (sErr == "" && !bBadInput)
                    {
                        try
                        {
                            xOut.Value = xSheet.Evaluate(sExpr);
                            xOut.Status = QualUtils.QUAL_GOOD;
                            continue;
                        }
                        catch (Exception ex)
                        {
                            sErr = ex.Message;
                        }
                    }
                    xOut.Status = QualUtils.QUAL_BAD;
                    if (sErr != "")
                        MessageUtils.LogMessageToEngineLog(fnLog, "Formula of tag " + xF.m_CalculatedTag + " (" + xF.m_Formula + "): " + sErr, true);
                }
            }
            catch (Exception ex)
            {
                MessageUtils.LogMessageToEngineLog(fnLog, ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, true);
            }
        }
    }
}
