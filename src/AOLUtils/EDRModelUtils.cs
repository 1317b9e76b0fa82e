using AspenTech.AspenCxs;

namespace AOLUtils
{
    /// <summary>Opening heat-exchanger design models in a solver case.</summary>
    public static class EDRModelUtils
    {
        /// <summary>
        /// Opens the model file in the design program (stand-in: in the engine's process) and
        /// attaches the solver case to it. Returns "" on success.
        /// </summary>
        public static string LaunchAndAttachEDR(string sModelFilePathName, CxsCase xCase)
        {
            return CxsUtils.OpenCaseFile(xCase, sModelFilePathName);
        }
    }
}
