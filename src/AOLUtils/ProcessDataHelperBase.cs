using System;
using System.Collections.Generic;
using System.Reflection;
using AspenTech.AO.DUtils;

namespace AOLUtils
{
    /// <summary>
    /// Reads and writes plant values of one data source directly. The data source is the plant
    /// device behind the plant I/O lists (Lstio): a tag's value sits there under its address
    /// (CIMIO device/source/unit). The helper keeps a list of its own in the list library for each
    /// read and write, so the engine's lists are not touched.
    /// </summary>
    public class ProcessDataHelperBase
    {
        /// <summary>List IDs of the helpers start here, above the engine's own lists.</summary>
        private const int m_FirstListID = 9000;
        private static int m_NextListID = m_FirstListID;
        private static readonly object m_IDLock = new object();

        protected string m_DataSource;
        protected bool m_Connected = false;
        protected string m_DSConnectionError = "";
        private int m_ListID;

        // per call: what the list library asks for and hands back, by TID
        private Dictionary<int, TagInEng> m_dicTIDTag = new Dictionary<int, TagInEng>();
        private Dictionary<int, TagPDIO> m_dicTIDIO = new Dictionary<int, TagPDIO>();
        private Dictionary<int, TagDataType> m_dicTIDType = new Dictionary<int, TagDataType>();

        public ProcessDataHelperBase(string sDataSource)
        {
            m_DataSource = sDataSource;
            lock (m_IDLock)
            {
                m_ListID = m_NextListID++;
            }
        }

        /// <summary>Why the last connect failed ("" when connected).</summary>
        public string DSConnectionError
        {
            get { return m_DSConnectionError; }
        }

        /// <summary>Connects to the data source when not yet connected. Returns "" on success.</summary>
        public virtual string ConnectToDataSourceIfNotYet(string sDataSource, out bool bConnected)
        {
            bConnected = false;
            try
            {
                if (!m_Connected)
                {
                    int iStat = 0;
                    lock (Lstio.monitorSyncObject)
                    {
                        Lstio.apo_lstio(1, m_ListID, 0, null, ref iStat);
                    }
                    m_Connected = iStat == 0;
                    m_DSConnectionError = m_Connected ? "" : "Data source " + sDataSource + " answered " + iStat.ToString() + ".";
                }
                bConnected = m_Connected;
                return "";
            }
            catch (Exception ex)
            {
                m_Connected = false;
                m_DSConnectionError = ex.Message;
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>
        /// Reads the current value and quality of each listed tag (keys: upper-case tag names) into
        /// its TagPDIO. Returns "" on success; a tag without a value at the source gets bad quality.
        /// </summary>
        public virtual string ReadCurrentValues(string sDataSource, Dictionary<string, TagPDIO> dicTagNameUTagPDIO)
        {
            string sMsg = "";
            try
            {
                lock (Lstio.monitorSyncObject)
                {
                    sMsg = StartList(dicTagNameUTagPDIO.Keys, dicTagNameUTagPDIO);
                    if (sMsg != "")
                        goto Err;
                    int iStat = 0;
                    Lstio.apo_lstio(5, m_ListID, 0, GetAValue, ref iStat);
                    if (iStat < 0)
                        sMsg = "Reading data source " + sDataSource + " failed (" + iStat.ToString() + ").";
                }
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

        /// <summary>Writes the values of the given tags at the data source. Returns "" on success.</summary>
        public virtual string WriteCurrentValues(string sDataSource, List<TagPDIO> lstTagPDIO)
        {
            string sMsg = "";
            try
            {
                Dictionary<string, TagPDIO> dic = new Dictionary<string, TagPDIO>();
                foreach (TagPDIO xIO in lstTagPDIO)
                {
                    string sTagNameU;
                    TagDataType eType;
                    if (!PDUtils.GetTagPDIOInfo(xIO, out sTagNameU, out eType))
                    {
                        sMsg = "A value to write names no tag.";
                        goto Err;
                    }
                    dic[sTagNameU] = xIO;
                }
                lock (Lstio.monitorSyncObject)
                {
                    sMsg = StartList(dic.Keys, dic);
                    if (sMsg != "")
                        goto Err;
                    int iFailed = 0;
                    foreach (int iTID in m_dicTIDIO.Keys)
                    {
                        int iStat = 0;
                        Lstio.apo_lstio(6, m_ListID, iTID, GetAValue, ref iStat);
                        if (iStat != 0)
                            iFailed++;
                    }
                    if (iFailed > 0)
                        sMsg = iFailed.ToString() + " value(s) could not be written to data source " + sDataSource + ".";
                }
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

        /// <summary>Builds this helper's list in the list library for the given tags.</summary>
        private string StartList(IEnumerable<string> tagNamesU, Dictionary<string, TagPDIO> dic)
        {
            m_dicTIDTag.Clear();
            m_dicTIDIO.Clear();
            m_dicTIDType.Clear();
            int iStat = 0;
            Lstio.apo_lstio(1, m_ListID, 0, GetAValue, ref iStat);
            Lstio.apo_lstio(2, m_ListID, 0, GetAValue, ref iStat);
            if (iStat != 0)
                return "The data source list could not be started (" + iStat.ToString() + ").";
            foreach (string sTagNameU in tagNamesU)
            {
                string sTID;
                if (!AppContentBase.m_dicTagNameUTID.TryGetValue(sTagNameU, out sTID))
                    return "Tag " + sTagNameU + " is not known.";
                int iTID = int.Parse(sTID);
                TagInEng xTag = AppContentBase.m_dicTIDTagInEng[sTID];
                m_dicTIDTag[iTID] = xTag;
                m_dicTIDIO[iTID] = dic[sTagNameU];
                m_dicTIDType[iTID] = (TagDataType)xTag.ValueDataType;
                Lstio.apo_lstio(3, m_ListID, iTID, GetAValue, ref iStat);
                if (iStat < 0)
                    return "Tag " + sTagNameU + " could not be added to the data source list (" + iStat.ToString() + ").";
            }
            Lstio.apo_lstio(4, m_ListID, 0, GetAValue, ref iStat);
            return "";
        }

        /// <summary>
        /// The list library's callback: it asks for a tag's name, address and data type, hands read
        /// values and qualities in, and takes values to write out.
        /// </summary>
        private void GetAValue(int TaskID, int AttribID, int TID, int IsGet, float outRVal, string outSVal, ref short iAOLDType, ref object oVal)
        {
            TagInEng xTag;
            TagPDIO xIO;
            m_dicTIDTag.TryGetValue(TID, out xTag);
            m_dicTIDIO.TryGetValue(TID, out xIO);
            if (IsGet != 0)
            {
                oVal = null;
                if (xTag == null)
                    return;
                switch (AttribID)
                {
                    case EnumVariableNumber.STTagname: oVal = xTag.Name; break;
                    case EnumVariableNumber.STicimiodevice: oVal = xTag.CIMIODevice; break;
                    case EnumVariableNumber.STicimiosource: oVal = xTag.CIMIOSource; break;
                    case EnumVariableNumber.STicimiounit: oVal = xTag.CIMIOUnit; break;
                    case EnumVariableNumber.STvaluedatatype: oVal = (short)m_dicTIDType[TID]; break;
                    case EnumVariableNumber.STindevicereadignore: oVal = false; break;
                    case EnumVariableNumber.STAG_ValInPort: oVal = xIO == null ? null : (object)xIO.Value; break;
                    case EnumVariableNumber.STag_ValuesCVS: oVal = xIO == null ? null : xIO.CharVal; break;
                }
                return;
            }
            if (xIO == null)
                return;
            switch (AttribID)
            {
                case EnumVariableNumber.STAG_ValInPort: xIO.Value = outRVal; break;
                case EnumVariableNumber.STag_ValuesCVS: xIO.CharVal = outSVal; break;
                case EnumVariableNumber.STAG_InputPortStatus: xIO.ValQual = QualUtils.QualC2Int(outSVal); break;
            }
        }
    }
}
