using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Types derived from names: the model type from the model file, process names, spec keywords.</summary>
    public static class TypeUtils
    {
        /// <summary>
        /// Model file extension (lower case, with the dot) to model type. A project's model is
        /// named by its file, so the extension decides how the engine runs it.
        /// </summary>
        private static readonly Dictionary<string, ModelTypeEnum> m_dicExtModelType = new Dictionary<string, ModelTypeEnum>()
        {
            { ".bkp", ModelTypeEnum.APlus },                // flowsheet-simulator backup
            { ".apw", ModelTypeEnum.APlus },
            { ".apwz", ModelTypeEnum.APlus },
            { ".apwn", ModelTypeEnum.APlusNonSeqModel },    // flowsheet (non-sequential) model
            { ".dynf", ModelTypeEnum.APlusDyn },            // dynamic model
            { ".aum", ModelTypeEnum.AUModel },              // modeler document run by AURunner
            { ".hsc", ModelTypeEnum.HYSYS },                // process-simulator case
            { ".acmf", ModelTypeEnum.ACMModel },            // custom-modeler document
            { ".acm", ModelTypeEnum.ACMModel },
            { ".amrf", ModelTypeEnum.AMR_Mimelix },         // model-runner document
            { ".hsd", ModelTypeEnum.HYSYS_DYN },            // process-simulator dynamic case
            { ".edr", ModelTypeEnum.EDRModel },             // heat-exchanger design model
            { ".hfb", ModelTypeEnum.HYSYSWithFlipbook },    // process-simulator case with flipbook
        };

        /// <summary>
        /// The model type of a model file name, from its extension; ModelTypeEnum.Unknown (0) for an
        /// extension that names no model type.
        /// </summary>
        public static short GetModelType(string sModelName)
        {
            if (string.IsNullOrWhiteSpace(sModelName))
                return (short)ModelTypeEnum.Unknown;
            string sExt = Path.GetExtension(sModelName.Trim()).ToLowerInvariant();
            ModelTypeEnum e;
            if (m_dicExtModelType.TryGetValue(sExt, out e))
                return (short)e;
            return (short)ModelTypeEnum.Unknown;
        }

        /// <summary>
        /// The name (without extension) of the process that runs a model of the given type and run
        /// kind; "" when the model runs inside the engine's process. Returns "" on success.
        /// </summary>
        public static string GetProcessNameWOExt(ModelTypeEnum iModelType, APlusRunType iAPType, out string sProcessName)
        {
            sProcessName = "";
            switch (iModelType)
            {
                case ModelTypeEnum.APlus:
                case ModelTypeEnum.APlusNonSeqModel:
                case ModelTypeEnum.APlusDyn:
                    sProcessName = iAPType == APlusRunType.APLUS_EO ? FileNames.APMAIN : FileNames.APCONSVR;
                    break;
                case ModelTypeEnum.AUModel:
                case ModelTypeEnum.ACMModel:
                case ModelTypeEnum.AMR_Mimelix:
                    sProcessName = FileNames.ASPENMODELER;
                    break;
                case ModelTypeEnum.HYSYS:
                case ModelTypeEnum.HYSYS_DYN:
                case ModelTypeEnum.HYSYSWithFlipbook:
                    sProcessName = FileNames.ASPENHYSYS;
                    break;
                default:
                    sProcessName = "";
                    break;
            }
            return "";
        }

        /// <summary>
        /// The spec keyword of an equation-oriented variable's spec value. In the solution modes
        /// (0 simulation, 1 parameter, 2 reconciliation, 3 optimization) the specs are fixed or free
        /// as EngineDLLAppContent.IsFixFree says: 0 Calc (always free), 1 Const (always fixed),
        /// 2 Ropt (free in reconciliation and optimization), 3 Meas (fixed in parameter and
        /// reconciliation), 4 Param (free in parameter and reconciliation), 5 Optim (free in
        /// optimization), 6 Reconcile (free in reconciliation). Returns "" on success.
        /// </summary>
        public static string GetAPEOSpecStringBySpecValue(int iSpec, out string sSpec)
        {
            sSpec = "";
            switch (iSpec)
            {
                case 0: sSpec = "Calc"; break;
                case 1: sSpec = "Const"; break;
                case 2: sSpec = "Ropt"; break;
                case 3: sSpec = "Meas"; break;
                case 4: sSpec = "Param"; break;
                case 5: sSpec = "Optim"; break;
                case 6: sSpec = "Reconcile"; break;
                default:
                    return "Unknown spec value " + iSpec.ToString() + "."
                        + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            }
            return "";
        }

        /// <summary>The spec value of a spec keyword (case ignored); -1 when unknown.</summary>
        internal static short GetAPEOSpecValueBySpecString(string sSpec)
        {
            string[] arr = { "CALC", "CONST", "ROPT", "MEAS", "PARAM", "OPTIM", "RECONCILE" };
            return (short)Array.IndexOf(arr, (sSpec ?? "").Trim().ToUpperInvariant());
        }
    }
}
