using System.Data.SqlClient;

namespace AOLUtils
{
    /// <summary>
    /// The project's run-info database (global time stamps such as "DBChange" and "LineOutEnd").
    /// SQLDBUtils.CreateRunInfoDB opens the connection; the engine closes it when it stops.
    /// </summary>
    public static class RunInfoDBUtils
    {
        /// <summary>Open connection to the run-info database, or null before CreateRunInfoDB.</summary>
        public static SqlConnection m_cnRunInfoDBSQL = null;
    }
}
