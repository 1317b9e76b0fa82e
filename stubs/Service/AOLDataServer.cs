// Stand-in for the host's data server (the object the host hands to the engine as its
// IAOLDataServer). It keeps the engine's tags in memory by TID: value, quality, char value,
// whether a value was given, the process values that RestoreFromProcVals puts back, and the
// running average and deviation of the values each tag has held. It also keeps the interactive
// flag of each client.
using System;
using System.Collections.Generic;
using System.Reflection;
using AOLUtils;

namespace AOLServiceDLL
{
    public class AOLDataServer : IAOLDataServer
    {
        private class TagRec
        {
            public float m_Value;
            public short m_Qual = (short)AOLConstants.msc_lng_DATA_QUAL_BAD;
            public string m_CharVal = "";
            public bool m_IsSet;
            public float m_ProcValue;
            public short m_ProcQual = (short)AOLConstants.msc_lng_DATA_QUAL_BAD;
            public string m_ProcCharVal = "";
            public bool m_ProcIsSet;
            public int m_N;
            public double m_Sum;
            public double m_SumSq;

            public void SetValue(float fValue)
            {
                m_Value = fValue;
                m_Qual = (short)AOLConstants.msc_lng_DATA_QUAL_GOOD;
                m_IsSet = true;
                m_N++;
                m_Sum += fValue;
                m_SumSq += (double)fValue * fValue;
            }

            public float Avg
            {
                get { return m_N == 0 ? m_Value : (float)(m_Sum / m_N); }
            }

            public float Dev
            {
                get
                {
                    if (m_N == 0)
                        return 0f;
                    double dMean = m_Sum / m_N;
                    return (float)Math.Sqrt(Math.Max(0.0, m_SumSq / m_N - dMean * dMean));
                }
            }
        }

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, TagRec> m_dicTag = new Dictionary<string, TagRec>();
        private readonly Dictionary<string, bool> m_dicUGUIInteractive = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Cycle B's interval in milliseconds; a setting of the host.</summary>
        public int m_EngineCycleInterval = 2000;

        public int EngineCycleInterval
        {
            get { return m_EngineCycleInterval; }
        }

        public string GetUGUIInteractiveFlag(string sClientName, out bool bInteractive)
        {
            lock (m_Lock)
            {
                if (!m_dicUGUIInteractive.TryGetValue(sClientName, out bInteractive))
                    bInteractive = false;
            }
            return "";
        }

        public string UpdateUGUIInteractiveFlag(string sClientName, bool bInteractive)
        {
            lock (m_Lock)
            {
                m_dicUGUIInteractive[sClientName] = bInteractive;
            }
            return "";
        }

        /// <summary>Keeps exactly the engine's tags: new TIDs are added without a value, the others dropped.</summary>
        public string SynEngTags(string sTIDs)
        {
            lock (m_Lock)
            {
                HashSet<string> setTID = new HashSet<string>(sTIDs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string sTID in new List<string>(m_dicTag.Keys))
                {
                    if (!setTID.Contains(sTID))
                        m_dicTag.Remove(sTID);
                }
                foreach (string sTID in setTID)
                {
                    if (!m_dicTag.ContainsKey(sTID))
                        m_dicTag.Add(sTID, new TagRec());
                }
            }
            return "";
        }

        /// <summary>Seeds each tag's value, char value and process value from its test value.</summary>
        public string InitializeTagValueByTestValue(List<Tuple<string, float, string>> lstTags)
        {
            lock (m_Lock)
            {
                foreach (Tuple<string, float, string> t in lstTags)
                {
                    TagRec rec;
                    if (!m_dicTag.TryGetValue(t.Item1, out rec))
                    {
                        rec = new TagRec();
                        m_dicTag.Add(t.Item1, rec);
                    }
                    rec.SetValue(t.Item2);
                    rec.m_CharVal = t.Item3 ?? "";
                    rec.m_ProcValue = rec.m_Value;
                    rec.m_ProcQual = rec.m_Qual;
                    rec.m_ProcCharVal = rec.m_CharVal;
                    rec.m_ProcIsSet = true;
                }
            }
            return "";
        }

        /// <summary>Nothing in this host reads the model information the engine pushes, so it is not kept.</summary>
        public string PushEOModelInfoToDataServer(short iEOModelType, short iCase1SolutionMode, short iCase2SolutionMode, string sHEOCase1SolutionMode, string sHEOCase2SolutionMode)
        {
            return "";
        }

        public string GetAllRTInfoForEng(string[] sTIDs, ref float[] fValues, ref Int16[] iQualities, ref float[] fAvgValues, ref Int16[] iAvgQualities,
            bool bGetSSDInfo, ref float[] fDevs, ref float[] fOverrideValues, ref Int16[] iSsdQuals, ref string[] sOtherVals, out string sIsSetString)
        {
            string sErr = "";
            int n = sTIDs.Length;
            string[] arrIsSet = new string[n];

            sIsSetString = "";
            fValues = new float[n];
            iQualities = new Int16[n];
            fAvgValues = new float[n];
            iAvgQualities = new Int16[n];
            sOtherVals = new string[n];
            if (bGetSSDInfo)
            {
                fDevs = new float[n];
                fOverrideValues = new float[n];
                iSsdQuals = new Int16[n];
            }

            lock (m_Lock)
            {
                for (int i = 0; i < n; i++)
                {
                    TagRec rec;
                    if (!m_dicTag.TryGetValue(sTIDs[i], out rec))
                    {
                        sErr = "Tag TID " + sTIDs[i] + " is not on the data server.";
                        goto EH;
                    }
                    fValues[i] = rec.m_Value;
                    iQualities[i] = rec.m_Qual;
                    fAvgValues[i] = rec.Avg;
                    // 5: the tag is not averaged, the engine takes its present value
                    iAvgQualities[i] = 5;
                    sOtherVals[i] = rec.m_CharVal;
                    arrIsSet[i] = rec.m_IsSet.ToString();
                    if (bGetSSDInfo)
                    {
                        fDevs[i] = rec.Dev;
                        fOverrideValues[i] = 0f;
                        iSsdQuals[i] = rec.m_Qual;
                    }
                }
            }
            sIsSetString = string.Join(";", arrIsSet);

        EH:
            if (sErr != "")
            {
                sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErr;
        }

        public string GetRunTimeInfo(int nTags, string[] arrTID, out double[] arrValue, out string[] arrCharVal, out Int16[] arrQual, out bool[] arrIsSet, out string sCharVal)
        {
            string sErr = "";

            arrValue = new double[nTags];
            arrCharVal = new string[nTags];
            arrQual = new Int16[nTags];
            arrIsSet = new bool[nTags];
            sCharVal = "";

            lock (m_Lock)
            {
                for (int i = 0; i < nTags; i++)
                {
                    TagRec rec;
                    if (!m_dicTag.TryGetValue(arrTID[i], out rec))
                    {
                        sErr = "Tag TID " + arrTID[i] + " is not on the data server.";
                        goto EH;
                    }
                    arrValue[i] = rec.m_Value;
                    arrCharVal[i] = rec.m_CharVal;
                    arrQual[i] = rec.m_Qual;
                    arrIsSet[i] = rec.m_IsSet;
                }
            }

        EH:
            if (sErr != "")
            {
                sErr = sErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return sErr;
        }

        /// <summary>Does act on the record of tag sTID under the lock; an error when the data server has no such tag.</summary>
        private string OnTag(string sTID, Action<TagRec> act, MethodBase m)
        {
            string sErr = "";
            lock (m_Lock)
            {
                TagRec rec;
                if (m_dicTag.TryGetValue(sTID, out rec))
                    act(rec);
                else
                    sErr = "Tag TID " + sTID + " is not on the data server.";
            }
            if (sErr != "")
            {
                sErr = sErr + "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
            }
            return sErr;
        }

        public string SetTagValue(string sTID, float fValue)
        {
            return OnTag(sTID, rec => rec.SetValue(fValue), MethodBase.GetCurrentMethod());
        }

        public string SetTagCharVal(string sTID, string sCharVal)
        {
            return OnTag(sTID, rec =>
            {
                rec.m_CharVal = sCharVal ?? "";
                rec.m_Qual = (short)AOLConstants.msc_lng_DATA_QUAL_GOOD;
                rec.m_IsSet = true;
            }, MethodBase.GetCurrentMethod());
        }

        /// <summary>Reads a signal; this host raises none, so fValue stays as it is.</summary>
        public string ReadSig(string sSigName, ref float fValue)
        {
            return "";
        }

        /// <summary>Fills the value and quality of the tag whose TID the tag info holds.</summary>
        public string GetTagInfo(ref ITagInfo tagInfo)
        {
            ITagInfo x = tagInfo;
            return OnTag(x.TID, rec =>
            {
                x.FValue = rec.m_Value;
                x.Qual = rec.m_Qual;
            }, MethodBase.GetCurrentMethod());
        }

        /// <summary>Puts every tag's process value back in place of the value the engine set.</summary>
        public string RestoreFromProcVals()
        {
            lock (m_Lock)
            {
                foreach (TagRec rec in m_dicTag.Values)
                {
                    rec.m_Value = rec.m_ProcValue;
                    rec.m_Qual = rec.m_ProcQual;
                    rec.m_CharVal = rec.m_ProcCharVal;
                    rec.m_IsSet = rec.m_ProcIsSet;
                }
            }
            return "";
        }
    }
}
