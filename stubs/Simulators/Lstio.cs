// Stand-in for the plant I/O list library (namespace AspenTech.AO.DUtils), a device layer between
// the engine's tags and plant devices. It keeps the engine's lists by id and, as its device, one
// value per address (device/source/unit, given by the engine for each tag through the callback).
//   apo_lstio(op, listId, TID, callback, ref status): op 1 init, 2 start list (empties it), 3 add
//   the tag TID to the list (its address is asked through the callback), 4 resolve (status = number
//   of items without an address), 5 read (each item's device value is handed in through the
//   callback with quality "G"; an address never written reads with quality "B"; status = number
//   of bad items), 6 write (each item whose write flag is set, or only TID when TID != 0, hands its
//   value out through the callback, the device keeps it and hands it back in; status = number of failed writes unless
//   apo_ignwrfails(1)). status 0 = good; a negative status means the call could not be made.
//   With plant I/O disabled (the engine's set-up value SVNDisableCimio, asked through the callback)
//   a read hands nothing in, so tags keep the values the engine gave them.
//   apo_lstwfl(TID, flag) sets a tag's write flag, apo_lstwflcl() clears all of them.
using System;
using System.Collections.Generic;

namespace AspenTech.AO.DUtils
{
    public delegate void GetAValueDelegate(int TaskID, int AttribID, int TID, int IsGet, float outRVal, String outSVal, ref short iAOLDType, ref Object oVal);

    public static class Lstio
    {
        private class ListItem
        {
            public int TID;
            public string Name = "";
            public string Address = "";
            public bool IsText = false;
            public bool IgnoreRead = false;
        }

        public static object monitorSyncObject = new object();
        private static object m_Lock = new object();

        // Callback task and attribute numbers, as the engine's EnumTaskNumber / EnumVariableNumber
        // give them; quality is handed in as "G" (good) or "B" (bad).
        private const int STSetup = 1;
        private const int SVNDisableCimio = 4;
        private const int STCfg = 2;
        private const int STVal = 3;
        private const int STLstIOLogEntry = 6;
        private const int STTagname = 101;
        private const int STindevicereadignore = 102;
        private const int STvaluedatatype = 103;
        private const int STicimiodevice = 104;
        private const int STicimiosource = 106;
        private const int STicimiounit = 107;
        private const int STAG_InputPortStatus = 108;
        private const int STAG_ValInPort = 109;
        private const int STag_ValuesCVS = 110;
        private const short CHAR_DATA_TYPE = 4;
        private static int m_iIgnoreWriteFails = 0;
        private static Dictionary<int, List<ListItem>> m_dicList = new Dictionary<int, List<ListItem>>();
        private static Dictionary<int, int> m_dicWriteFlag = new Dictionary<int, int>();
        private static Dictionary<string, object> m_dicDevice = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static void apo_lstio(int op, int listId, int TID, GetAValueDelegate GetAValue, ref int status)
        {
            lock (m_Lock)
                ListOperation(op, listId, TID, GetAValue, ref status);
        }

        private static void ListOperation(int op, int listId, int TID, GetAValueDelegate GetAValue, ref int status)
        {
            status = 0;
            try
            {
                if (op == 1)
                {
                    // The device needs no set-up.
                    return;
                }
                if (op == 2)
                {
                    m_dicList[listId] = new List<ListItem>();
                    return;
                }
                if (op != 6 || TID == 0)
                {
                    if (!m_dicList.ContainsKey(listId))
                    {
                        // Reading a list that was never started reads nothing.
                        status = op == 5 ? 0 : -2;
                        return;
                    }
                }
                switch (op)
                {
                    case 3:
                        m_dicList[listId].Add(NewItem(TID, GetAValue));
                        break;
                    case 4:
                        foreach (ListItem x in m_dicList[listId])
                            if (x.Address == "") status++;
                        break;
                    case 5:
                        if (Convert.ToInt32(Ask(GetAValue, STSetup, SVNDisableCimio, 0) ?? 0) != 0) break;
                        foreach (ListItem x in m_dicList[listId])
                            if (!x.IgnoreRead && !ReadItem(x, GetAValue)) status++;
                        break;
                    case 6:
                        List<ListItem> lst = new List<ListItem>();
                        if (TID != 0)
                            lst.Add(FindItem(listId, TID) ?? NewItem(TID, GetAValue));
                        else
                            foreach (ListItem x in m_dicList[listId])
                                if (m_dicWriteFlag.ContainsKey(x.TID) && m_dicWriteFlag[x.TID] != 0) lst.Add(x);
                        foreach (ListItem x in lst)
                            if (!WriteItem(x, GetAValue)) status++;
                        if (m_iIgnoreWriteFails != 0) status = 0;
                        break;
                    default:
                        status = -3;
                        break;
                }
            }
            catch (Exception ex)
            {
                status = -9;
                Log(GetAValue, 1, "apo_lstio op " + op + " list " + listId + ": " + ex.Message);
            }
        }

        public static void apo_lstwfl(int TID, int flag)
        {
            lock (m_Lock) m_dicWriteFlag[TID] = flag;
        }

        public static void apo_lstwflcl()
        {
            lock (m_Lock) m_dicWriteFlag.Clear();
        }

        public static void apo_ignwrfails(int flag)
        {
            lock (m_Lock) m_iIgnoreWriteFails = flag;
        }

        private static ListItem NewItem(int TID, GetAValueDelegate GetAValue)
        {
            ListItem x = new ListItem();
            x.TID = TID;
            x.Name = Text(Ask(GetAValue, STCfg, STTagname, TID));
            string sDevice = Text(Ask(GetAValue, STCfg, STicimiodevice, TID));
            string sSource = Text(Ask(GetAValue, STCfg, STicimiosource, TID));
            string sUnit = Text(Ask(GetAValue, STCfg, STicimiounit, TID));
            if (sDevice != "" && sSource != "") x.Address = sDevice + "/" + sSource + "/" + sUnit;
            object o = Ask(GetAValue, STCfg, STvaluedatatype, TID);
            x.IsText = o != null && Convert.ToInt16(o) == CHAR_DATA_TYPE;
            o = Ask(GetAValue, STCfg, STindevicereadignore, TID);
            double d;
            x.IgnoreRead = o is bool ? (bool)o : (double.TryParse(Text(o), out d) && d != 0);
            return x;
        }

        private static ListItem FindItem(int listId, int TID)
        {
            if (m_dicList.ContainsKey(listId))
                foreach (ListItem x in m_dicList[listId]) if (x.TID == TID) return x;
            foreach (List<ListItem> lst in m_dicList.Values)
                foreach (ListItem x in lst) if (x.TID == TID) return x;
            return null;
        }

        /// <summary>
        /// Hands the device value of one item in: value (or text) and quality. False = bad.
        /// </summary>
        private static bool ReadItem(ListItem x, GetAValueDelegate GetAValue)
        {
            object oVal;
            bool bGood = x.Address != "" && m_dicDevice.TryGetValue(x.Address, out oVal);
            if (bGood)
            {
                oVal = m_dicDevice[x.Address];
                if (x.IsText)
                    Tell(GetAValue, STag_ValuesCVS, x.TID, 0, Convert.ToString(oVal));
                else
                    Tell(GetAValue, STAG_ValInPort, x.TID, Convert.ToSingle(oVal), "");
            }
            Tell(GetAValue, STAG_InputPortStatus, x.TID, 0, bGood ? "G" : "B");
            return bGood;
        }

        /// <summary>
        /// Takes the value of one item out and keeps it on the device. False = failed.
        /// </summary>
        private static bool WriteItem(ListItem x, GetAValueDelegate GetAValue)
        {
            if (x.Address == "") return false;
            object oVal = Ask(GetAValue, STVal, x.IsText ? STag_ValuesCVS : STAG_ValInPort, x.TID);
            if (oVal == null) return false;
            m_dicDevice[x.Address] = x.IsText ? (object)Convert.ToString(oVal) : (object)Convert.ToSingle(oVal);
            // the value sent is handed back in, so the current-value table holds what the device has
            if (x.IsText)
                Tell(GetAValue, STag_ValuesCVS, x.TID, 0, Convert.ToString(oVal));
            else
                Tell(GetAValue, STAG_ValInPort, x.TID, Convert.ToSingle(oVal), "");
            return true;
        }

        private static object Ask(GetAValueDelegate GetAValue, int iTask, int iAttrib, int TID)
        {
            short iType = 0;
            object oVal = null;
            GetAValue(iTask, iAttrib, TID, 1, 0f, "", ref iType, ref oVal);
            return oVal;
        }

        private static void Tell(GetAValueDelegate GetAValue, int iAttrib, int TID, float rVal, string sVal)
        {
            short iType = 0;
            object oVal = null;
            GetAValue(STVal, iAttrib, TID, 0, rVal, sVal, ref iType, ref oVal);
        }

        private static void Log(GetAValueDelegate GetAValue, int iIsError, string sText)
        {
            short iType = 0;
            object oVal = null;
            if (GetAValue != null) GetAValue(STLstIOLogEntry, 0, iIsError, 0, 0f, sText, ref iType, ref oVal);
        }

        private static string Text(object o)
        {
            return o == null ? "" : Convert.ToString(o).Trim();
        }
    }
}
