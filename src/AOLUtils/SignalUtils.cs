using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>The signals a model has (model-wise signals, AOLSystemHelper).</summary>
    public static class SignalUtils
    {
        /// <summary>
        /// A new dictionary of the model-wise signals, keyed by upper-case signal name, each with no
        /// tag yet (TID 0). Returns "" on success.
        /// </summary>
        public static string InitializeSignalDictionary(ref Dictionary<string, AOLSignal> dicSigNameUAOLSignal)
        {
            try
            {
                dicSigNameUAOLSignal = new Dictionary<string, AOLSignal>();
                foreach (string sSigNameU in AOLSystemHelper.m_dicModelWiseSigNameUDefTagName.Keys)
                {
                    AOLSignal xSig = new AOLSignal(sSigNameU);
                    dicSigNameUAOLSignal.Add(sSigNameU, xSig);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
        }
    }
}
