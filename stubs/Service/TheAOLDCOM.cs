// Stand-in for the host service's remoting object (the service library's TheAOLDCOM). The host
// creates it, tells it the folder of each project it serves (SetProjectDir, the same folder the
// engine gets as ProjectPath) and serves it on loopback TCP under the name "AOLService"
// (RemotingServices.Marshal); the engine reaches it with Activator.GetObject.
// It gives the service's UI culture, keeps the engine object of each project and refreshes a
// project's EngRTConfig database files from its SSDRTConfig files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using AOLUtils;

namespace AOLServiceDLL
{
    public class TheAOLDCOM : MarshalByRefObject
    {
        private readonly CultureInfo m_ServerUICulture;
        private readonly Dictionary<string, object> m_dicEngObj = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_dicProjectDir = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TheAOLDCOM()
        {
            // A copy whose date-time names are read once, so that Mono's serializer sends them whole
            // to the engine across remoting (it sends the lazily filled fields as they stand).
            m_ServerUICulture = (CultureInfo)CultureInfo.CurrentUICulture.Clone();
            DateTimeFormatInfo d = m_ServerUICulture.DateTimeFormat;
            object o = d.AbbreviatedDayNames; o = d.DayNames; o = d.MonthNames; o = d.AbbreviatedMonthNames;
            o = d.MonthGenitiveNames; o = d.AbbreviatedMonthGenitiveNames;
            o = d.ShortDatePattern + d.LongTimePattern + d.AMDesignator + d.PMDesignator + d.FullDateTimePattern + d.LongDatePattern + d.ShortTimePattern;
        }

        /// <summary>The host's side: sProjectTopDir is the folder of project sProjectName.</summary>
        public void SetProjectDir(string sProjectName, string sProjectTopDir)
        {
            lock (m_dicProjectDir)
            {
                m_dicProjectDir[sProjectName] = sProjectTopDir;
            }
        }

        /// <summary>The UI culture of the service (the one current when it was created).</summary>
        public CultureInfo ServerUICulture
        {
            get { return m_ServerUICulture; }
        }

        /// <summary>Keeps the engine object that runs sProjectName.</summary>
        public string SetEngObj(string sProjectName, ref object oEngObj)
        {
            lock (m_dicEngObj)
            {
                m_dicEngObj[sProjectName] = oEngObj;
            }
            return "";
        }

        /// <summary>The engine object kept for sProjectName, or null.</summary>
        public object GetEngObj(string sProjectName)
        {
            object oEngObj;
            lock (m_dicEngObj)
            {
                m_dicEngObj.TryGetValue(sProjectName, out oEngObj);
            }
            return oEngObj;
        }

        /// <summary>Copies the project's SSDRTConfig data and log files over its EngRTConfig files.</summary>
        public string CopySSDRTConfigToEngRTConfig(string sProjectName)
        {
            string sErr = "";

            try
            {
                string sTopDir;
                lock (m_dicProjectDir)
                {
                    if (!m_dicProjectDir.TryGetValue(sProjectName, out sTopDir))
                    {
                        sErr = "Project " + sProjectName + " is not served here.";
                        goto LFin;
                    }
                }
                File.Copy(Path.Combine(sTopDir, FileNames.SSDRTConfigDataFileName), Path.Combine(sTopDir, FileNames.EngRTConfigDataFileName), true);
                File.Copy(Path.Combine(sTopDir, FileNames.SSDRTConfigLogFileName), Path.Combine(sTopDir, FileNames.EngRTConfigLogFileName), true);
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }

        LFin:
            if (sErr != "")
            {
                sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErr;
        }

        public override object InitializeLifetimeService()
        {
            // Lives as long as the host serves it.
            return null;
        }
    }
}
