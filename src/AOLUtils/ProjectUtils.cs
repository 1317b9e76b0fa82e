using System.IO;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Checks on a project's files.</summary>
    public static class ProjectUtils
    {
        /// <summary>
        /// A database data file must be given with its full path and exist. Returns "" when it does.
        /// </summary>
        public static string CheckDataFileFullName(string sDataFileFullName)
        {
            string sMsg = "";
            if (string.IsNullOrWhiteSpace(sDataFileFullName))
                sMsg = "No database data file name.";
            else if (!Path.IsPathRooted(sDataFileFullName))
                sMsg = "The database data file '" + sDataFileFullName + "' is not given with its full path.";
            else if (!File.Exists(sDataFileFullName))
                sMsg = "The database data file '" + sDataFileFullName + "' does not exist.";
            if (sMsg != "")
                sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sMsg;
        }
    }
}
