namespace AOLUtils
{
    /// <summary>
    /// Formula protection. The engine keeps no protected formulas of its own, so setting it up
    /// only marks it done; nothing is decoded.
    /// </summary>
    public static class EncryptUtils
    {
        private static bool m_FormulaProtectionReady = false;

        public static void FormulaProtectionInit()
        {
            m_FormulaProtectionReady = true;
        }
    }
}
