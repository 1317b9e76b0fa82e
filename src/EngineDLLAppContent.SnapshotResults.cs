/*
 * Loads a saved snapshot into the simulation's results collection, copies its values and/or
 * specifications onto the model, and then removes the imported result again. Mask elements 3 and 7
 * choose whether values and specs are copied. UpdateVariablesFromSnapshotFile runs the steps in
 * order: delete any result with the same name, import, copy, delete. The file also builds a
 * snapshot file name and derives a tag weight from tag qualities. Every method returns an empty
 * string on success, or the exception message, stack trace and routine name.
 */
using System;
using System.IO;
using System.Reflection;
using AOLUtils;
using AOLServiceDLL;
using AOLDUtilM;
using WelviNor;


namespace AOLEngineDLL
{
    public partial class EngineDLLAppContent:ClientAppContent
    {

        #region SpecialValuesManagement

        /// <summary>
        /// Looks for a result whose description equals sNameWOExt, ignoring case. A match is not
        /// required: when nothing matches, it returns an empty string.
        /// </summary>
        public static string DeleteResultByNameIfExists(IEngModel xModel,string sNameWOExt)
        {
            string sResult = "";
            try
            {
                dynamic xResults = ((IAspenModelerDocument)xModel.AMObj.Simulation).Results;
                xResults.Refresh();
                for (int i = 0; i < xResults.ResultCount; i++)
                {
                    dynamic xAMD = xResults.GetResult(i);
                    if (String.Compare((string)xAMD.Description, sNameWOExt, true) == 0)
                    {
                        xResults.Delete(xAMD);
                        // Only the first match is deleted and the loop stops there, so the index
                        // is never used again after the collection has changed. Further duplicates
                        // are left in place.
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                sResult = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sResult != "")
            {
                // Appends the declaring class and method signature, found through reflection, so
                // the caller can tell which routine failed.
                sResult = sResult +"\r\nRoutine="+ MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;
        }
        /// <summary>
        /// Does nothing and returns an empty string unless mask element 3 or 7 is nonzero. If
        /// element 3 is nonzero, element 7 is not read. An array that is too short raises an index
        /// exception, which is returned as the error text.
        /// </summary>
        public static string UpdateVariablesFromSnapshotFile(IEngModel xModel, string sFileName, int[] arrEOVMask)
        {
            string sResult = "";
            try
            {
                if (arrEOVMask[3] != 0 || arrEOVMask[7] != 0)
                {
                    string sNameWOExt = Path.GetFileNameWithoutExtension(sFileName);

                    // Removes any earlier result with this name first. The copy step uses the
                    // first result whose description matches, so a stale one could otherwise be
                    // copied instead of the new import.
                    sResult = DeleteResultByNameIfExists(xModel, sNameWOExt);
                    if (sResult != "")
                    {
                        return sResult;
                    }
                    // The snapshot is resolved against the model folder. An absolute sFileName is
                    // returned unchanged by Path.Combine.
                    string sFN = Path.Combine(xModel.OnDirModelFolder, sFileName);

                    if(!File.Exists(sFN))
                    {                        
                        sResult = String.Format(AOLLocalization.Properties.Resources.FileDoesNotExist, sFN);
                        return sResult;
                    }

                    ((dynamic)((IAspenModelerDocument)xModel.AMObj.Simulation).Results).Import(sFN);



                    // The copy step finds the imported result by a description equal to the file
                    // name without extension. If none matches, it returns the SnapshotDoesNotExist
                    // message and the final delete is skipped.
                    sResult = CopyValuesSpecsFromResult(xModel, sNameWOExt, arrEOVMask);
                    if (sResult != "")
                    {
                        return sResult;
                    }

                    // Removes the imported result once its data has been copied, so a later import
                    // of the same file starts from a clean state.
                    sResult = DeleteResultByNameIfExists(xModel, sNameWOExt);
                    if (sResult != "")
                    {
                        return sResult;
                    }
                }


            }
            catch (Exception exc)
            {
                sResult = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sResult != "")
            {
                sResult = sResult + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;



        }
        /// <summary>
        /// Repeats the mask check so it can also be called on its own. For example, mask[3]=1 and
        /// mask[7]=0 copies values only, while mask[3]=0 and mask[7]=1 copies specs only.
        /// </summary>
        public static string CopyValuesSpecsFromResult(IEngModel xModel, string sNameWOExt, int[] arrEOVMask)
        {
            string sResult = "";
            dynamic xResults=null;
            dynamic xMyResult = null;
            try
            {
                if (arrEOVMask[3] != 0 || arrEOVMask[7] != 0)
                {
                    xResults = ((IAspenModelerDocument)xModel.AMObj.Simulation).Results;
                    xResults.Refresh();
                    bool bFound = false;
                    for (int i = 0; i < xResults.ResultCount; i++)
                    {
                        dynamic xAMD = xResults.GetResult(i);
                        if (String.Compare((string)xAMD.Description, sNameWOExt, true) == 0)
                        {
                            xMyResult = xAMD;
                            bFound = true;
                            break;
                        }
                    }
                    // Without a match nothing is copied, and the missing name is reported through
                    // the localized message.
                    if (!bFound)
                    {
                        sResult = String.Format(AOLLocalization.Properties.Resources.SnapshotDoesNotExist, sNameWOExt);
                        return sResult; 
                    }
                    if (arrEOVMask[3] != 0)
                    {
                        xResults.CopyValues(xMyResult);                        
                    }
                    if (arrEOVMask[7] != 0)
                    {
                        xResults.CopySpecs(xMyResult);
                    }
                }


            }
            catch (Exception exc)
            {
                sResult = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sResult != "")
            {
                sResult = sResult + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;

        }


        /// <summary>
        /// Asks FileFolderUtils.XFileName for a file name and keeps only its base name with the
        /// .asnp extension, dropping any directory. For example, a name ending in run1.dat becomes
        /// run1.asnp. On a nonzero iErrRes, sName keeps whatever XFileName wrote.
        /// </summary>
        public static string GetAMSnapshotName(short iFilID, short iSolMode1, short iSolMode2, short iSolMode3, string sDirName, out string sName)
        {
            string sResult = "";
            sName = "";
            try
            {
                int iErrRes;
                FileFolderUtils.XFileName(iFilID, iSolMode1, iSolMode2, iSolMode3, sDirName, out sName, out iErrRes);
                if (iErrRes != 0)
                {
                    sResult = String.Format(AOLLocalization.Properties.Resources.ProblemGettingXFileNameFor, iFilID.ToString());
                    return sResult;
                }
                sName = Path.GetFileNameWithoutExtension(sName) + ".asnp";
            }
            catch (Exception exc)
            {
                sResult = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sResult != "")
            {
                sResult = sResult + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;

        }

        #endregion
        #region NotUsed


        /// <summary>
        /// dTagWeight starts at 1e+35 and keeps that value if an exception occurs. With a nonzero
        /// WeightTag, the weight tag is read from the shared dictionary using its id as the key. A
        /// missing key throws and is reported in the result string.
        /// </summary>
        private static string GetWeightFactor(string sClientID, AOLVar xVar, TagInEng xSourceTag, out double dTagWeight)
        {
            string sResult = "";
            dTagWeight = 1e+35;
            try
            {
                if (xVar.WeightTag != 0)
                {
                    TagInEng xWeightTag = AOLUtils.AppContentBase.m_dicTIDTagInEng[xVar.WeightTag.ToString()];
                    Int16 wQuality = xWeightTag.ValueObjects[sClientID].Status;
                    // Quality counts as bad when GoodQual returns 0 or when the status is exactly
                    // 2. Bad weight-tag quality falls back to the source tag's WeightBad;
                    // otherwise the weight tag's live value is used.
                    if (QualUtils.GoodQual(wQuality) == 0 || wQuality == 2)
                    {
                        dTagWeight = xSourceTag.WeightBad;
                    }
                    else
                    {
                        dTagWeight = xWeightTag.ValueObjects[sClientID].Value;
                    }



                }
                else
                {
                    // Without a weight tag, the source tag's own status picks WeightBad or
                    // WeightGood by the same quality rule.
                    if (QualUtils.GoodQual(xSourceTag.ValueObjects[sClientID].Status) == 0 || xSourceTag.ValueObjects[sClientID].Status == 2)
                    {
                        dTagWeight = xSourceTag.WeightBad;
                    }
                    else
                    {
                        dTagWeight = xSourceTag.WeightGood;
                    }

                }
            }
            catch (Exception exc)
            {
                sResult = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sResult != "")
            {
                sResult = sResult + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;
        }
        #endregion

    }
}
