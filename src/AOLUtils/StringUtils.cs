using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>String helpers: file filters, names, padding and splitting.</summary>
    public static class StringUtils
    {
        /// <summary>Number format for sizes and ratios in messages.</summary>
        public const string DigitalFormat = "#,##0.##";

        /// <summary>Placeholder that stands for a line break in texts kept in one database field.</summary>
        internal const string NewLineReplacement = "<NL>";

        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>
        /// Turns a file filter ("*" any characters, "?" one character) into an anchored regular
        /// expression. Returns "" on success.
        /// </summary>
        public static string FilterToPattern(string sFilter, out string sPattern)
        {
            sPattern = "";
            if (sFilter == null)
            {
                return "No file filter." + Routine(MethodBase.GetCurrentMethod());
            }
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in sFilter.Trim())
            {
                if (c == '*')
                    sb.Append(".*");
                else if (c == '?')
                    sb.Append('.');
                else
                    sb.Append(Regex.Escape(c.ToString()));
            }
            sb.Append('$');
            sPattern = sb.ToString();
            return "";
        }

        /// <summary>A name as kept in the database back to its plain form (quotes restored).</summary>
        public static string FromADOReadyString(string s)
        {
            if (s == null)
                return "";
            return s.Replace(AOLConstants.DoubleQuoteReplacement, "\"").Replace("''", "'");
        }

        /// <summary>The part of s before the first sDelimiter; all of s when it has none.</summary>
        public static string GetSubStringInFrontOfDelimiter(string s, string sDelimiter)
        {
            if (s == null)
                return "";
            int i = s.IndexOf(sDelimiter, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>The variable path without its first part: "FS.B1.T" gives "B1.T".</summary>
        public static string RemoveFirstVariablePath2(string sName)
        {
            if (sName == null)
                return "";
            int i = sName.IndexOf('.');
            return i < 0 ? sName : sName.Substring(i + 1);
        }

        /// <summary>
        /// s padded (or cut) to exactly iWidth characters; bLeft aligns it to the left, otherwise to
        /// the right.
        /// </summary>
        public static string AOLFormatStr2(string s, int iWidth, bool bLeft)
        {
            s = s ?? "";
            if (s.Length > iWidth)
                return s.Substring(0, iWidth);
            return bLeft ? s.PadRight(iWidth) : s.PadLeft(iWidth);
        }

        /// <summary>
        /// The folder a model works in, from its file name: the dots become underscores, so
        /// "Plant.acmf" gives "Plant_acmf". Returns "" on success.
        /// </summary>
        public static string ModelNameToModelFolderName(string sModelName, out string sFolderName)
        {
            sFolderName = "";
            if (string.IsNullOrWhiteSpace(sModelName))
            {
                return "Model name is empty." + Routine(MethodBase.GetCurrentMethod());
            }
            sFolderName = sModelName.Trim().Replace('.', '_');
            return "";
        }

        /// <summary>
        /// Splits an entry for the top-level subflowsheets: "Sub:value" gives that subflowsheet the
        /// value; text without ':' gives the value to every subflowsheet. A name that is not in the
        /// list is an error; bCaseSensitive decides how names compare. Returns "" on success.
        /// </summary>
        public static string OneEntryToArray(List<string> lstNames, string sEntry, bool bCaseSensitive, ref List<string> lstKeys, ref List<string> lstValues)
        {
            if (lstKeys == null) lstKeys = new List<string>();
            if (lstValues == null) lstValues = new List<string>();
            lstKeys.Clear();
            lstValues.Clear();
            sEntry = (sEntry ?? "").Trim();
            if (lstNames == null)
                lstNames = new List<string>();

            int i = sEntry.IndexOf(':');
            if (i < 0)
            {
                foreach (string s in lstNames)
                {
                    lstKeys.Add(s);
                    lstValues.Add(sEntry);
                }
                return "";
            }

            string sKey = sEntry.Substring(0, i).Trim();
            string sValue = sEntry.Substring(i + 1).Trim();
            StringComparison cmp = bCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (string s in lstNames)
            {
                if (string.Equals(s, sKey, cmp))
                {
                    lstKeys.Add(s);
                    lstValues.Add(sValue);
                    return "";
                }
            }
            return "'" + sKey + "' is not a top-level subflowsheet of the model (entry '" + sEntry + "')." + Routine(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Splits a text kept in one field into its lines: at NewLineReplacement and at real line
        /// breaks. Returns "" on success.
        /// </summary>
        public static string SplitStringDelimiteredByNewLineReplacement(string s, out string[] arrLines)
        {
            arrLines = (s ?? "").Split(new string[] { NewLineReplacement, "\r\n", "\n", "\r" }, StringSplitOptions.None);
            return "";
        }

        /// <summary>
        /// Splits s at cDelimiter into a list; bTrimAndSkipEmpty trims the items and drops empty
        /// ones. Returns "" on success.
        /// </summary>
        public static string StringToList(string s, char cDelimiter, bool bTrimAndSkipEmpty, out List<string> lst)
        {
            lst = new List<string>();
            foreach (string item in (s ?? "").Split(cDelimiter))
            {
                string x = bTrimAndSkipEmpty ? item.Trim() : item;
                if (bTrimAndSkipEmpty && x.Length == 0)
                    continue;
                lst.Add(x);
            }
            return "";
        }

        /// <summary>
        /// The file that keeps a model's run history list in the history root: the model's folder
        /// name (ModelNameToModelFolderName) + ".dat". Returns "" on success.
        /// </summary>
        public static string ModelNameToHistDatFileName(string sModelName, out string sFileName)
        {
            sFileName = "";
            string sFolder;
            string s = ModelNameToModelFolderName(sModelName, out sFolder);
            if (s != "")
                return s;
            sFileName = sFolder + ".dat";
            return "";
        }

        /// <summary>
        /// s with the first occurrence of sOld (case ignored) replaced by sNew; s unchanged when it
        /// has none. Returns "" on success.
        /// </summary>
        public static string ReplaceOnce(string s, string sOld, string sNew, out string sResult)
        {
            sResult = s ?? "";
            if (string.IsNullOrEmpty(sOld))
                return "";
            int i = sResult.IndexOf(sOld, StringComparison.OrdinalIgnoreCase);
            if (i >= 0)
                sResult = sResult.Substring(0, i) + (sNew ?? "") + sResult.Substring(i + sOld.Length);
            return "";
        }
    }
}
