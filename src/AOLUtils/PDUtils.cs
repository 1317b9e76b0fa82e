using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AOLUtils
{
    /// <summary>
    /// Process data (plant values) read and written directly at a data source: the backup path the
    /// engine takes when the plant I/O lists fail. One helper per data source.
    /// </summary>
    public static class PDUtils
    {
        private class TagPDIOInfo
        {
            public string TagNameU;
            public TagDataType DataType;
        }

        private static readonly object m_Lock = new object();
        private static Dictionary<string, ProcessDataHelperBase> m_dicDSNameHelper = new Dictionary<string, ProcessDataHelperBase>(StringComparer.OrdinalIgnoreCase);
        private static ConditionalWeakTable<TagPDIO, TagPDIOInfo> m_cwtTagPDIOInfo = new ConditionalWeakTable<TagPDIO, TagPDIOInfo>();

        /// <summary>Records which tag (upper-case name) and data type a TagPDIO stands for.</summary>
        internal static void RegisterTagPDIO(TagPDIO xIO, string sTagNameU, TagDataType eDataType)
        {
            lock (m_Lock)
            {
                m_cwtTagPDIOInfo.Remove(xIO);
                m_cwtTagPDIOInfo.Add(xIO, new TagPDIOInfo() { TagNameU = sTagNameU, DataType = eDataType });
            }
        }

        /// <summary>The tag (upper-case name) and data type of a TagPDIO; false when it is not known.</summary>
        internal static bool GetTagPDIOInfo(TagPDIO xIO, out string sTagNameU, out TagDataType eDataType)
        {
            TagPDIOInfo x;
            lock (m_Lock)
            {
                if (m_cwtTagPDIOInfo.TryGetValue(xIO, out x))
                {
                    sTagNameU = x.TagNameU;
                    eDataType = x.DataType;
                    return true;
                }
            }
            sTagNameU = "";
            eDataType = TagDataType.CEReal;
            return false;
        }

        /// <summary>The helper of a data source (made on first use). Returns "" on success.</summary>
        public static string GetProcessDataHelper(string sDataSource, out ProcessDataHelperBase xPD)
        {
            xPD = null;
            try
            {
                string sDS = (sDataSource ?? "").Trim();
                if (sDS == "")
                    return "No data source is given." + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                lock (m_Lock)
                {
                    if (!m_dicDSNameHelper.TryGetValue(sDS, out xPD))
                    {
                        xPD = new ProcessDataHelperBase(sDS);
                        m_dicDSNameHelper.Add(sDS, xPD);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Writes one tag's value at its data source. Returns "" on success.</summary>
        public static string WriteCurrentValue(string sDataSource, string sTagName, TagDataType eDataType, double dValue, string sCharVal)
        {
            string sMsg = "";
            try
            {
                ProcessDataHelperBase xPD;
                sMsg = GetProcessDataHelper(sDataSource, out xPD);
                if (sMsg != "")
                    goto Err;
                bool bConnected;
                sMsg = xPD.ConnectToDataSourceIfNotYet(sDataSource, out bConnected);
                if (sMsg != "")
                    goto Err;
                if (!bConnected)
                {
                    sMsg = xPD.DSConnectionError;
                    goto Err;
                }
                TagPDIO xIO = new TagPDIO();
                string sTagNameU = (sTagName ?? "").ToUpper();
                RegisterTagPDIO(xIO, sTagNameU, eDataType);
                xIO.Value = (float)dValue;
                xIO.CharVal = sCharVal;
                xIO.WriteOut = true;
                sMsg = xPD.WriteCurrentValues(sDataSource, new List<TagPDIO>() { xIO });
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
        Err:
            if (sMsg != "")
                sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            return sMsg;
        }
    }
}
