using System.Globalization;

namespace AOLUtils
{
    /// <summary>Localisation state: the UI culture the host service runs with.</summary>
    public static class L10nUtils
    {
        private static CultureInfo m_ServerUICulture = CultureInfo.CurrentUICulture;

        public static CultureInfo ServerUICulture
        {
            get { return m_ServerUICulture; }
            set { m_ServerUICulture = value ?? CultureInfo.InvariantCulture; }
        }
    }
}
