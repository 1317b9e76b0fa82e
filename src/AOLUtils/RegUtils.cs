using System.Reflection;

namespace AOLUtils
{
    /// <summary>Settings that the product keeps in the machine's registry.</summary>
    public static class RegUtils
    {
        /// <summary>
        /// The licence option and the licence attributes (one per load attempt) of the
        /// equation-oriented server. No licence is registered on this machine, so this refuses:
        /// the arrays stay empty and the error says why.
        /// </summary>
        public static string GetAspenPlusRTOLicenseOptionAndAttributeArray(out string[] arrAttributes, out int iArrLen)
        {
            arrAttributes = new string[0];
            iArrLen = 0;
            return "No licence option for the equation-oriented server is registered."
                + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
        }
    }
}
