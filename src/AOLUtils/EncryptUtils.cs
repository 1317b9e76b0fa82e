namespace AOLUtils
{
    /// <summary>
    /// Formula protection. The engine keeps no protected formulas of its own, so setting it up
    /// has nothing to do; nothing is decoded.
    /// </summary>
    public static class EncryptUtils
    {
        public static void FormulaProtectionInit()
        {
        }
    }
}
