using System;

namespace AOLUtils
{
    /// <summary>Debug switch: the environment variable AOL_DEBUG set to 1 or true turns on extra logging.</summary>
    public static class AOLDebug
    {
        public static bool IsAOLDebug()
        {
            string s = Environment.GetEnvironmentVariable("AOL_DEBUG");
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
