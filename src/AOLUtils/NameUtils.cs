using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// Variable names. An equation-oriented variable of a process-simulator case is shown as
    /// "Subflowsheet:EOName": its top-level EO subflowsheet, a colon, and its name inside it.
    /// </summary>
    public static class NameUtils
    {
        /// <summary>Separator between a variable's prefix and its name.</summary>
        internal const char PrefixSeparator = ':';

        /// <summary>
        /// The equation-oriented name (without the subflowsheet prefix) of a variable: the part after
        /// the colon for an EO variable (AMSEO_MEAS), the display name itself for others.
        /// Returns "" on success.
        /// </summary>
        public static string GetAPEONameFromHYSYSEOVar(VariableTypeEnum iVariableType, string sDisplayName, out string sAPEOName)
        {
            sAPEOName = sDisplayName ?? "";
            if (iVariableType != VariableTypeEnum.AMSEO_MEAS)
                return "";
            int i = sAPEOName.IndexOf(PrefixSeparator);
            if (i < 0)
            {
                return "'" + sDisplayName + "' is not an equation-oriented variable name (Subflowsheet:Name)."
                    + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            sAPEOName = sAPEOName.Substring(i + 1).Trim();
            return "";
        }

        /// <summary>
        /// Splits "prefix:name" into its prefix and name (sName keeps the name); a name without a
        /// prefix gives an empty prefix. Returns "" on success.
        /// </summary>
        public static string RemoveVarPrefix(ref string sName, ref string sPrefix)
        {
            sPrefix = "";
            if (sName == null)
            {
                sName = "";
                return "";
            }
            int i = sName.IndexOf(PrefixSeparator);
            if (i >= 0)
            {
                sPrefix = sName.Substring(0, i).Trim();
                sName = sName.Substring(i + 1).Trim();
            }
            return "";
        }
    }
}
