// Stand-in for the host service's licence and messaging functions (the service library's
// ServiceContent). The licence server behind it always refuses: no checkout, renewal or per-model
// token is ever granted, so m_HasLic never becomes true. Refusals are written to the event log.
using System;
using System.Reflection;
using AOLUtils;

namespace AOLServiceDLL
{
    public static class ServiceContent
    {
        public const string LicRefusedMessage = "The licence server refused the request: no licence is available.";

        /// <summary>True only while a licence is held; this stand-in never grants one.</summary>
        public static bool m_HasLic = false;
        public static string m_LicErrMsg = "";
        /// <summary>When the licence is next re-checked (OA date); 0 = at the next check.</summary>
        public static double m_NextLicCheclTime = 0.0;
        public static string m_DenialMessageForEngine = "";
        public static string m_LInfo = "";

        /// <summary>Checks the engine licence out. Always refused.</summary>
        public static string CheckoutLic(string fnEventLog)
        {
            return Refuse(fnEventLog, MethodBase.GetCurrentMethod());
        }

        /// <summary>Renews the licence held by the engine. Always refused.</summary>
        public static string ValidateLic(string fnEventLog, int iMessageLevel)
        {
            return Refuse(fnEventLog, MethodBase.GetCurrentMethod());
        }

        /// <summary>Returns the licences held; none is ever held, so nothing is released.</summary>
        public static string ReturnLic(string fnEventLog)
        {
            m_HasLic = false;
            return "";
        }

        /// <summary>Checks out a per-model token. Always refused; iCookie stays 0.</summary>
        public static string CTKStandAlone(ModelTypeEnum iModelType, APlusRunType iRunType, bool bIsDynamic, ref int iCookie)
        {
            iCookie = 0;
            return Refuse("", MethodBase.GetCurrentMethod());
        }

        /// <summary>Returns a per-model token; none is ever granted, so nothing is released.</summary>
        public static string RTK(ref int iCookie)
        {
            iCookie = 0;
            return "";
        }

        private static string Refuse(string fnEventLog, MethodBase oMethod)
        {
            string sMsg = LicRefusedMessage + "\r\nRoutine=" + oMethod.DeclaringType.Name + "." + oMethod.Name;

            m_HasLic = false;
            m_LicErrMsg = sMsg;
            if (!string.IsNullOrEmpty(fnEventLog))
            {
                MessageUtils.LogMessage(fnEventLog, sMsg, true);
            }
            return sMsg;
        }
    }
}
