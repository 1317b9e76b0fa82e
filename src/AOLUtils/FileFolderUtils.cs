using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>File and folder helpers: reading and writing files, the names of a model's files, clean-up.</summary>
    public static class FileFolderUtils
    {
        /// <summary>
        /// The project's custom settings (ProcessCustomConfig), keyed by upper-case name, e.g.
        /// "MODELS PLANT.BKP INCLUDESPECWHENLOADXFILEFORFULLCASE"; a whole number is kept as int.
        /// </summary>
        public static Dictionary<string, object> m_dicCustomConfig = new Dictionary<string, object>();

        private static string Routine(MethodBase m)
        {
            return "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
        }

        /// <summary>Reads a whole file (default encoding). False when it cannot be read.</summary>
        public static bool GetFileContent(string sPathFileName, out string sContent)
        {
            return GetFileContentWithEncoding(sPathFileName, Encoding.Default, out sContent);
        }

        /// <summary>Reads a whole file in the given encoding. False when it cannot be read.</summary>
        public static bool GetFileContentWithEncoding(string sPathFileName, Encoding xEncoding, out string sContent)
        {
            sContent = "";
            try
            {
                sContent = File.ReadAllText(sPathFileName, xEncoding ?? Encoding.Default);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a whole file that another process may hold open for writing (shared read/write).
        /// Returns "" on success.
        /// </summary>
        public static string GetFileContentWOLocking(string sPathFileName, out string sContent)
        {
            sContent = "";
            try
            {
                using (FileStream fs = new FileStream(sPathFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                {
                    sContent = sr.ReadToEnd();
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>Writes (replaces) a file with the content (default encoding). Returns "" on success.</summary>
        public static string PutFileContent(string sPathFileName, string sContent)
        {
            return PutFileContentWithEncoding(sPathFileName, Encoding.Default, sContent);
        }

        /// <summary>Writes (replaces) a file with the content in the given encoding; creates its folder. Returns "" on success.</summary>
        public static string PutFileContentWithEncoding(string sPathFileName, Encoding xEncoding, string sContent)
        {
            try
            {
                string sDir = Path.GetDirectoryName(sPathFileName);
                if (!string.IsNullOrEmpty(sDir) && !Directory.Exists(sDir))
                    Directory.CreateDirectory(sDir);
                File.WriteAllText(sPathFileName, sContent ?? "", xEncoding ?? Encoding.Default);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>Creates an empty text file (replacing one that exists). Returns "" on success.</summary>
        public static string CreateTextFile(string sPathFileName)
        {
            return PutFileContentWithEncoding(sPathFileName, Encoding.Default, "");
        }

        /// <summary>
        /// The solution mode (0 simulation, 1 parameter, 2 reconciliation, 3 optimization) as the
        /// degrees-of-freedom word for a spawned command and as the short name of its files
        /// ("par" gives par.itr). An unknown mode gives two empty strings.
        /// </summary>
        public static string GetSolModeStr(short iSolMode, short iCaseFlag, out string sDofType, out string sSolModeStr)
        {
            switch (iSolMode)
            {
                case 0: sDofType = "SIMULATION"; sSolModeStr = "sim"; break;
                case 1: sDofType = "PARAMETER"; sSolModeStr = "par"; break;
                case 2: sDofType = "RECONCILE"; sSolModeStr = "rec"; break;
                case 3: sDofType = "OPTIMIZE"; sSolModeStr = "opt"; break;
                default:
                    sDofType = "";
                    sSolModeStr = "";
                    return "Unknown solution mode " + iSolMode.ToString() + "." + Routine(MethodBase.GetCurrentMethod());
            }
            return "";
        }

        /// <summary>
        /// The name of exchange file iFileID (the XFiles of a case run: variables saved and
        /// restored between the cases): "x" + two-digit ID + the short names of the three cases'
        /// solution modes + ".var", in sDirName when one is given. iErr is 0 on success.
        /// </summary>
        public static string XFileName(short iFileID, short iSolMode1, short iSolMode2, short iSolMode3, string sDirName, out string sName, out int iErr)
        {
            sName = "";
            iErr = 0;
            if (iFileID <= 0)
            {
                iErr = 1;
                return "Exchange file ID " + iFileID.ToString() + " is not valid." + Routine(MethodBase.GetCurrentMethod());
            }
            StringBuilder sb = new StringBuilder("x" + iFileID.ToString("00"));
            foreach (short iMode in new short[] { iSolMode1, iSolMode2, iSolMode3 })
            {
                string sDof, sMode;
                GetSolModeStr(iMode, 0, out sDof, out sMode);
                sb.Append("_" + (sMode == "" ? "none" : sMode));
            }
            sb.Append(".var");
            sName = string.IsNullOrEmpty(sDirName) ? sb.ToString() : Path.Combine(sDirName, sb.ToString());
            return "";
        }

        /// <summary>
        /// The variable-list database of a model: "model_VarList.mdf" in the model's folder
        /// (StringUtils.ModelNameToModelFolderName). Returns "" on success.
        /// </summary>
        public static string GetVarListDBName(short iModelType, int iIndex, string sModelName, out string sFolderName, out string sVarListDBName, out string sVarListDBPathName)
        {
            sVarListDBName = "";
            sVarListDBPathName = "";
            string s = StringUtils.ModelNameToModelFolderName(sModelName, out sFolderName);
            if (s != "")
                return s;
            sVarListDBName = Path.GetFileNameWithoutExtension(sModelName) + (iIndex > 0 ? "_" + iIndex.ToString() : "") + "_VarList.mdf";
            sVarListDBPathName = Path.Combine(sFolderName, sVarListDBName);
            return "";
        }

        /// <summary>
        /// The file that takes a model's outputs when write-back is suppressed:
        /// "model_Output.txt" in the model's working folder, unless sFileName is already given.
        /// Returns "" on success.
        /// </summary>
        public static string GetOutputFilePathName(IEngModel xModel, ref string sFileName, ref string sFilePathName)
        {
            try
            {
                if (string.IsNullOrEmpty(sFileName))
                    sFileName = Path.GetFileNameWithoutExtension(xModel.ModelName) + "_Output.txt";
                sFilePathName = Path.Combine(xModel.OnDirModelFolder, sFileName);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Seconds to wait after a model file was opened before it is driven: one second per
        /// started megabyte of the file, at most 60. Returns "" on success.
        /// </summary>
        public static string GetSecondsToWaitAfterOpenedModelFileFromFileSize(string sFolder, string sModelName, out int iSeconds)
        {
            iSeconds = 0;
            try
            {
                FileInfo fi = new FileInfo(Path.Combine(sFolder, sModelName));
                if (!fi.Exists)
                    return "File " + fi.FullName + " does not exist." + Routine(MethodBase.GetCurrentMethod());
                long lMB = (fi.Length + 1048575L) / 1048576L;
                iSeconds = (int)Math.Min(60L, lMB);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The text file that keeps a dynamic model's baseline (the simulated time at the baseline):
        /// "model_Baseline.txt" in the model's online folder. Returns "" on success.
        /// </summary>
        public static string DynamicModelBaselineTextFilePathName(string sOnLinePath, string sModelName, out string sTextFilePathName)
        {
            sTextFilePathName = "";
            try
            {
                sTextFilePathName = Path.Combine(sOnLinePath, Path.GetFileNameWithoutExtension(sModelName) + "_Baseline.txt");
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>Working files the equation-oriented server leaves in a model folder.</summary>
        private static readonly string[] m_arrAPFilePatterns = new string[] { "*.atslv", "*.atact", "*.his", "*.tmp", "_*" };

        /// <summary>
        /// Deletes the equation-oriented server's working files in a folder. True when all are gone
        /// (also when the folder does not exist).
        /// </summary>
        public static bool DelAPFiles(string sFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                    return true;
                foreach (string sPattern in m_arrAPFilePatterns)
                {
                    foreach (string sFile in Directory.GetFiles(sFolder, sPattern))
                        File.Delete(sFile);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes the files whose names start with "_" in a folder (left-overs of an earlier load).</summary>
        public static void CleanUnderbarFiles(string sFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                    return;
                foreach (string sFile in Directory.GetFiles(sFolder, "_*"))
                {
                    try { File.Delete(sFile); }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the project's clean-up specifications: in each folder (and its subfolders) the
        /// files that match one of its filters (all files when it has none) and are older than its age (days) are deleted, and
        /// empty subfolders too when asked. The models' own files (lstMName) are never deleted.
        /// What was deleted is logged in the engine log. Returns "" on success.
        /// </summary>
        public static string CleanUpFiles(string fnEngine, List<FileCleanUpInfo> lstInfo, List<string> lstMName, List<short> lstMType, List<short> lstAPType)
        {
            string sMsg = "";
            try
            {
                if (lstInfo == null)
                    return "";
                HashSet<string> hsModelFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (lstMName != null)
                {
                    foreach (string s in lstMName)
                        hsModelFiles.Add(s);
                }
                DateTime dtNow = DateTime.Now;
                int iDeleted = 0;
                foreach (FileCleanUpInfo x in lstInfo)
                {
                    if (string.IsNullOrEmpty(x.Folder) || !Directory.Exists(x.Folder))
                        continue;
                    List<Regex> lstRegex = new List<Regex>();
                    if (x.Files != null)
                    {
                        foreach (string sFilter in x.Files)
                        {
                            string sPat;
                            sMsg = StringUtils.FilterToPattern(sFilter, out sPat);
                            if (sMsg != "")
                                goto Err;
                            lstRegex.Add(new Regex(sPat, RegexOptions.IgnoreCase));
                        }
                    }
                    foreach (string sFile in Directory.GetFiles(x.Folder, "*", SearchOption.AllDirectories))
                    {
                        string sName = Path.GetFileName(sFile);
                        if (hsModelFiles.Contains(sName))
                            continue;
                        bool bMatch = lstRegex.Count == 0;      // no filters: all files
                        foreach (Regex r in lstRegex)
                        {
                            if (r.IsMatch(sName)) { bMatch = true; break; }
                        }
                        if (!bMatch)
                            continue;
                        if ((dtNow - File.GetLastWriteTime(sFile)).TotalDays <= x.Age)
                            continue;
                        try
                        {
                            File.Delete(sFile);
                            iDeleted++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (x.DeleteEmptyFolder)
                    {
                        string[] arrDirs = Directory.GetDirectories(x.Folder, "*", SearchOption.AllDirectories);
                        Array.Sort(arrDirs);
                        Array.Reverse(arrDirs);     // deepest first
                        foreach (string sDir in arrDirs)
                        {
                            if (Directory.GetFileSystemEntries(sDir).Length == 0)
                            {
                                try { Directory.Delete(sDir); }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                if (iDeleted > 0)
                    MessageUtils.LogMessageToEngineLog(fnEngine, "File clean-up deleted " + iDeleted.ToString() + " file(s).", true);
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
        Err:
            if (sMsg != "")
                sMsg += Routine(MethodBase.GetCurrentMethod());
            return sMsg;
        }

        /// <summary>
        /// Reads the project's custom configuration file (CustomConfig.txt in the project folder)
        /// into m_dicCustomConfig: one "name = value" a line, '#' starts a comment. Each setting is
        /// logged to the engine log. No file, no settings. Returns "" on success.
        /// </summary>
        public static string ProcessCustomConfig(string fnEngine, ref ICallBackAgent oCallbackAgent)
        {
            try
            {
                m_dicCustomConfig.Clear();
                string sFile = Path.Combine(AppContentBase.ProjectTopDir ?? "", "CustomConfig.txt");
                if (!File.Exists(sFile))
                    return "";
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    string s = sLine.Trim();
                    int iEq = s.IndexOf('=');
                    if (s.Length == 0 || s.StartsWith("#") || iEq <= 0)
                        continue;
                    string sName = s.Substring(0, iEq).Trim().ToUpper();
                    string sValue = s.Substring(iEq + 1).Trim();
                    int i;
                    if (int.TryParse(sValue, out i))
                        m_dicCustomConfig[sName] = i;
                    else
                        m_dicCustomConfig[sName] = sValue;
                    MessageUtils.LogMessageToEngineLog(fnEngine, "Custom configuration: " + sName + " = " + sValue, true);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message + Routine(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The base name (without extension) of the equation-oriented solver's save files in a
        /// folder (the first "*.atslv" there); "" when there is none.
        /// </summary>
        public static string GetAPTempFileName(string sFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                    return "";
                string[] arr = Directory.GetFiles(sFolder, "*.atslv");
                if (arr.Length == 0)
                    return "";
                Array.Sort(arr, StringComparer.OrdinalIgnoreCase);
                return Path.GetFileNameWithoutExtension(arr[0]);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
