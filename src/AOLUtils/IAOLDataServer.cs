using System;
using System.Collections.Generic;

namespace AOLUtils
{
    /// <summary>
    /// The host's data server as the engine sees it: it holds the run-time values, qualities and
    /// character values of the engine's tags, the signals and the per-client interactive flags.
    /// Routines return "" on success or the error text.
    /// </summary>
    public interface IAOLDataServer
    {
        /// <summary>Cycle B's interval in milliseconds.</summary>
        int EngineCycleInterval { get; }

        string GetUGUIInteractiveFlag(string sClientName, out bool bInteractive);

        string UpdateUGUIInteractiveFlag(string sClientName, bool bInteractive);

        /// <summary>Takes the engine's tag TIDs, semicolon-separated.</summary>
        string SynEngTags(string sTIDs);

        /// <summary>Each item is (TID, test value, test char value).</summary>
        string InitializeTagValueByTestValue(List<Tuple<string, float, string>> lstTags);

        string PushEOModelInfoToDataServer(short iEOModelType, short iCase1SolutionMode, short iCase2SolutionMode, string sHEOCase1SolutionMode, string sHEOCase2SolutionMode);

        /// <summary>
        /// Fills the arrays in the order of sTIDs; the steady-state arrays only when bGetSSDInfo.
        /// sIsSetString holds one True/False a tag, semicolon-separated.
        /// </summary>
        string GetAllRTInfoForEng(string[] sTIDs, ref float[] fValues, ref Int16[] iQualities, ref float[] fAvgValues, ref Int16[] iAvgQualities,
            bool bGetSSDInfo, ref float[] fDevs, ref float[] fOverrideValues, ref Int16[] iSsdQuals, ref string[] sOtherVals, out string sIsSetString);

        string GetRunTimeInfo(int nTags, string[] arrTID, out double[] arrValue, out string[] arrCharVal, out Int16[] arrQual, out bool[] arrIsSet, out string sCharVal);

        string SetTagValue(string sTID, float fValue);

        string SetTagCharVal(string sTID, string sCharVal);

        string ReadSig(string sSigName, ref float fValue);

        /// <summary>Fills the tag info whose TID was given through ReInit.</summary>
        string GetTagInfo(ref ITagInfo tagInfo);

        /// <summary>Returns "RETRY" when the process values table is busy.</summary>
        string RestoreFromProcVals();
    }
}
