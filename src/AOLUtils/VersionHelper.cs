namespace AOLUtils
{
    /// <summary>Versions of the engine and of the simulator/modeler programs it drives.</summary>
    public static class VersionHelper
    {
        /// <summary>The engine's internal version; also the modeler version it opens models with.</summary>
        public const string InternalVersion = "1.0";

        /// <summary>Simulator version asked of a solver case when the project names none.</summary>
        public const string DefaultSimulatorExternalVersion = "V1.0";
        public const string DefaultSimulatorInternalVersion = "1.0";

        /// <summary>
        /// The modeler application name for a version: "name.version"; "" for an empty name (no
        /// application of that type).
        /// </summary>
        public static string GetACMAppName(string sAppName, string sVersion)
        {
            if (string.IsNullOrEmpty(sAppName))
                return "";
            if (string.IsNullOrEmpty(sVersion))
                return sAppName;
            return sAppName + "." + sVersion;
        }
    }
}
