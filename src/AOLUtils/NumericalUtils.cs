using System;

namespace AOLUtils
{
    /// <summary>Numeric helpers.</summary>
    public static class NumericalUtils
    {
        /// <summary>
        /// The value the equation-oriented servers and solver cases report for a missing number.
        /// </summary>
        internal const double RMiss = 1.0E+35;

        /// <summary>True when d is the missing-value marker (within a relative 1e-6).</summary>
        public static bool EqualsToRMiss(double d)
        {
            return Math.Abs(d - RMiss) <= Math.Abs(RMiss) * 1.0E-6;
        }
    }
}
