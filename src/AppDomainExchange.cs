/*
 * Holds two process-wide static settings, a configuration path and a statistics flag, which any
 * caller can read or overwrite without synchronization.
 */
namespace Belveza.FileImporter4ELO
{
    public static class AppDomainExchange
    {
        static bool m_statistics;
        static string m_configPath;

        /// <summary>
        /// Sets defaults before first access, so readers see statistics off and an empty path
        /// rather than null.
        /// </summary>
        static AppDomainExchange()
        {
            m_statistics = false;
            m_configPath = string.Empty;
        }

        public static string ConfigPath
        {
            get { return m_configPath; }
            set { m_configPath = value; }
        }

        public static bool StatisticsOn
        {
            get { return m_statistics; }
            set { m_statistics = value; }
        }

    }
}
