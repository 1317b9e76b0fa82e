using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace AOLUtils
{
    /// <summary>
    /// Time stamps, their folder-name forms, DCS date/time values, unit conversions and the engine's timer.
    /// The en-US stamps have a fixed width: "MMM-dd-yyyy HH:mm:ss" is 20 characters, with ".fff" 24;
    /// the history folder code slices names at those widths.
    /// </summary>
    public static class AOLTime
    {
        private const string m_FmtEnUS = "MMM-dd-yyyy HH:mm:ss";
        private const string m_FmtWithMSEnUS = "MMM-dd-yyyy HH:mm:ss.fff";
        private const string m_FmtDirName = "MMM-dd-yyyy HH-mm-ss";
        private const string m_FmtWithMSDirName = "MMM-dd-yyyy HH-mm-ss.fff";
        private static readonly CultureInfo m_EnUS = new CultureInfo("en-US");
        private static readonly Random m_Random = new Random();

        private static string RoutineName(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>Current time in the current culture.</summary>
        public static string AOLTimeStamp()
        {
            return DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss", CultureInfo.CurrentCulture);
        }

        /// <summary>Current time in the UI culture (messages for clients).</summary>
        public static string AOLTimeStampInUICulture()
        {
            return DateTime.Now.ToString("ddd, MMM-dd-yyyy HH:mm:ss", CultureInfo.CurrentUICulture);
        }

        /// <summary>Current time in en-US, fixed width (20 characters).</summary>
        public static string AOLTimeStampEnUS()
        {
            return DateTime.Now.ToString(m_FmtEnUS, m_EnUS);
        }

        /// <summary>Current time with milliseconds in en-US, fixed width (24 characters).</summary>
        public static string AOLTimeStampWithMSEnUS()
        {
            return AOLTimeStampWithMSEnUS(DateTime.Now);
        }

        /// <summary>The given time with milliseconds in en-US, fixed width (24 characters).</summary>
        public static string AOLTimeStampWithMSEnUS(DateTime dt)
        {
            return dt.ToString(m_FmtWithMSEnUS, m_EnUS);
        }

        /// <summary>Makes a string usable as a folder name: ':' and '/' become '-'.</summary>
        private static string ToDirName(string s)
        {
            if (s == null)
                return "";
            return s.Replace(':', '-').Replace('/', '-').Replace('\\', '-');
        }

        /// <summary>An en-US time stamp (AOLTimeStampEnUS) as folder name.</summary>
        public static string Time2DirName(string sTimeEnUS)
        {
            return ToDirName(sTimeEnUS);
        }

        /// <summary>An en-US time stamp with milliseconds (AOLTimeStampWithMSEnUS) as folder name.</summary>
        public static string TimeWithMS2DirName(string sTimeWithMSEnUS)
        {
            return ToDirName(sTimeWithMSEnUS);
        }

        /// <summary>"time-with-ms model" (a run's start) as the name of its history folder.</summary>
        public static string DateTimeWithMSEnUSModelName2DirName(string sDateTimeWithMSEnUSModelName)
        {
            return ToDirName(sDateTimeWithMSEnUSModelName);
        }

        /// <summary>Reads a folder-name time (Time2DirName form) back to an OLE date. Returns "" on success.</summary>
        public static string StringToTime(string sDirTime, out double dTime)
        {
            return ParseDirTime(sDirTime, m_FmtDirName, out dTime);
        }

        /// <summary>Reads a folder-name time with milliseconds (TimeWithMS2DirName form) back to an OLE date.</summary>
        public static string StringToTimeWithMS(string sDirTime, out double dTime)
        {
            return ParseDirTime(sDirTime, m_FmtWithMSDirName, out dTime);
        }

        private static string ParseDirTime(string sDirTime, string sFormat, out double dTime)
        {
            dTime = 0d;
            DateTime dt;
            if (DateTime.TryParseExact((sDirTime ?? "").Trim(), sFormat, m_EnUS, DateTimeStyles.None, out dt))
            {
                dTime = dt.ToOADate();
                return "";
            }
            return "'" + sDirTime + "' is not a time of the form " + sFormat + "." + RoutineName(MethodBase.GetCurrentMethod());
        }

        /// <summary>Suffix for a backup file or folder name: "_yyyyMMdd_HHmmss".</summary>
        public static string TimeAsFileFolderNameSuffix()
        {
            return DateTime.Now.ToString("_yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>The time of day of an OLE date as "HH:mm:ss". Returns "" on success.</summary>
        public static string DoubleToHHMMSS(double dOADate, out string sTime)
        {
            sTime = "";
            try
            {
                sTime = DateTime.FromOADate(dOADate).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + RoutineName(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>A random number of seconds between fMin and fMax.</summary>
        public static float RandomMiniSeconds(float fMin, float fMax)
        {
            lock (m_Random)
            {
                return fMin + (float)m_Random.NextDouble() * (fMax - fMin);
            }
        }

        /// <summary>Seconds in one of the given time units; 0 for an unknown unit.</summary>
        private static double SecondsPerUnit(string sUnits)
        {
            switch ((sUnits ?? "").Trim().ToLowerInvariant())
            {
                case "s":
                case "sec":
                case "secs":
                case "second":
                case "seconds":
                    return 1d;
                case "min":
                case "mins":
                case "minute":
                case "minutes":
                    return 60d;
                case "h":
                case "hr":
                case "hrs":
                case "hour":
                case "hours":
                    return 3600d;
                case "d":
                case "day":
                case "days":
                    return 86400d;
                case "week":
                case "weeks":
                    return 7d * 86400d;
                default:
                    return 0d;
            }
        }

        /// <summary>A time in the given units, in days. Returns "" on success.</summary>
        public static string ConvertTimeToBeInDays(double dTime, string sUnits, out double dDays)
        {
            dDays = 0d;
            double f = SecondsPerUnit(sUnits);
            if (f == 0d)
            {
                return "Unknown time units '" + sUnits + "'." + RoutineName(MethodBase.GetCurrentMethod());
            }
            dDays = dTime * f / 86400d;
            return "";
        }

        /// <summary>A time in seconds, in the given units. Returns "" on success.</summary>
        public static string ConvertTimeFromSecondToTimeUnits(double dSeconds, string sUnits, out double dTime)
        {
            dTime = 0d;
            double f = SecondsPerUnit(sUnits);
            if (f == 0d)
            {
                return "Unknown time units '" + sUnits + "'." + RoutineName(MethodBase.GetCurrentMethod());
            }
            dTime = dSeconds / f;
            return "";
        }

        /// <summary>
        /// DCS date and time of now (iFlag 0): fDate = yyMMdd, fTime = HHmmss as numbers, as the plant
        /// system stores them in real tags; sDate "yyyy-MM-dd", sTime "HH:mm:ss".
        /// </summary>
        public static void AOLDcsDTm(int iFlag, ref float fDate, ref float fTime, ref string sDate, ref string sTime)
        {
            DateTime dt = DateTime.Now;
            fDate = (float)((dt.Year % 100) * 10000 + dt.Month * 100 + dt.Day);
            fTime = (float)(dt.Hour * 10000 + dt.Minute * 100 + dt.Second);
            sDate = dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            sTime = dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The engine's timer. Action charSLEEP sleeps fInterval seconds. Action 4 synchronises with a
        /// period: it sleeps until the next moment that is a whole number of fInterval seconds (from
        /// midnight) plus fOffset minutes. dTime returns the OLE date at wake-up; iStat 0 = done.
        /// </summary>
        public static void AOLTimer(short iAction, float fInterval, float fOffset, ref double dTime, string sMessage, ref int iStat, ref IAOLDataServer oDMaster)
        {
            iStat = 0;
            try
            {
                double dSleepSeconds;
                if (iAction == 4)
                {
                    if (fInterval <= 0f)
                    {
                        dSleepSeconds = 0d;
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        double dSinceMidnight = (now - now.Date).TotalSeconds - fOffset * 60d;
                        double dNext = Math.Floor(dSinceMidnight / fInterval + 1d) * fInterval;
                        dSleepSeconds = dNext - dSinceMidnight;
                    }
                }
                else
                {
                    dSleepSeconds = fInterval;
                }
                if (dSleepSeconds > 0d)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(dSleepSeconds));
                }
                dTime = DateTime.Now.ToOADate();
            }
            catch (Exception)
            {
                iStat = 1;
            }
        }
    }
}
