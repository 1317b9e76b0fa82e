using System;

namespace AOLUtils
{
    /// <summary>
    /// Quality codes of tag values. A tag's status: 0 good, 1 bad, 2 suspect (still usable),
    /// 3 outside its validity limits (not usable); any other code is unknown (not usable).
    /// Each code has a one-letter form (G, B, S, L) for the plant I/O and the reports.
    /// </summary>
    public static class QualUtils
    {
        internal const short QUAL_GOOD = 0;
        internal const short QUAL_BAD = 1;
        internal const short QUAL_SUSPECT = 2;
        internal const short QUAL_LIMITS = 3;

        /// <summary>1 when the quality lets the value be used (good or suspect), else 0.</summary>
        public static int GoodQual(int iQual)
        {
            return (iQual == QUAL_GOOD || iQual == QUAL_SUSPECT) ? 1 : 0;
        }

        /// <summary>The one-letter form of a quality code; "?" for an unknown code.</summary>
        public static string QualInt2C(int iQual)
        {
            switch (iQual)
            {
                case QUAL_GOOD: return "G";
                case QUAL_BAD: return "B";
                case QUAL_SUSPECT: return "S";
                case QUAL_LIMITS: return "L";
                default: return "?";
            }
        }

        /// <summary>The quality code of a one-letter form (or of its number); bad when unknown.</summary>
        public static short QualC2Int(string sQual)
        {
            string s = (sQual ?? "").Trim().ToUpperInvariant();
            short i;
            if (short.TryParse(s, out i))
                return i;
            if (s.StartsWith("G")) return QUAL_GOOD;
            if (s.StartsWith("S")) return QUAL_SUSPECT;
            if (s.StartsWith("L")) return QUAL_LIMITS;
            return QUAL_BAD;
        }

        /// <summary>A quality code in words, for messages.</summary>
        public static string GetQualStr(int iQual)
        {
            switch (iQual)
            {
                case QUAL_GOOD: return "Good";
                case QUAL_BAD: return "Bad";
                case QUAL_SUSPECT: return "Suspect";
                case QUAL_LIMITS: return "Outside validity limits";
                default: return "Unknown (" + iQual.ToString() + ")";
            }
        }

        /// <summary>
        /// A tag status as the quality the engine writes to a model variable: good and suspect
        /// stay, everything else becomes bad.
        /// </summary>
        public static void ToAOLQual(short iStatus, out short iAOLQual)
        {
            iAOLQual = GoodQual(iStatus) == 1 ? iStatus : QUAL_BAD;
        }

        /// <summary>
        /// The keyword of an equation-oriented variable's quality (the AOLConstants.msc_lng_DATA_QUAL_*
        /// codes) for a script command.
        /// </summary>
        public static string APEOQualInt2C(int iQual)
        {
            if (iQual == AOLConstants.msc_lng_DATA_QUAL_GOOD) return "GOOD";
            if (iQual == AOLConstants.msc_lng_DATA_QUAL_WARNING) return "WARNING";
            if (iQual == AOLConstants.msc_lng_DATA_QUAL_USERSET) return "USERSET";
            return "BAD";
        }
    }
}
