using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>List and dictionary helpers.</summary>
    public static class ArrayUtils
    {
        /// <summary>
        /// Adds a tag to the plant-data list of its data source: dic[data source][upper-case tag
        /// name] = a new TagPDIO of the tag's data type. A tag already listed stays as it is.
        /// Returns "" on success.
        /// </summary>
        public static string AddTagNameToDicDSNameUTagNameList(string sDSName, string sTagName, TagDataType eDataType, Dictionary<string, Dictionary<string, TagPDIO>> dic)
        {
            try
            {
                if (string.IsNullOrEmpty(sTagName))
                    return "No tag name." + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                string sDS = sDSName ?? "";
                Dictionary<string, TagPDIO> dicTag;
                if (!dic.TryGetValue(sDS, out dicTag))
                {
                    dicTag = new Dictionary<string, TagPDIO>();
                    dic.Add(sDS, dicTag);
                }
                string sTagNameU = sTagName.ToUpper();
                if (!dicTag.ContainsKey(sTagNameU))
                {
                    TagPDIO xIO = new TagPDIO();
                    PDUtils.RegisterTagPDIO(xIO, sTagNameU, eDataType);
                    dicTag.Add(sTagNameU, xIO);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }

        /// <summary>Empties and drops a list.</summary>
        public static void NullAStringList(ref List<string> lst)
        {
            if (lst != null)
            {
                lst.Clear();
                lst = null;
            }
        }
    }
}
