/*
 * Process-wide counters for processed files, errors and warnings, held in static properties so
 * every caller shares one set. Reset sets all three back to zero.
 */
namespace Belveza.FileImporter4ELO.Core
{
    public class ErrorWarningStatistics
    {
        /// <summary>
        /// Number of processed (ingested) files
        /// </summary>
        public static int ProcessCount
        {
            set;
            get;
        }
        public static int ErrorCount
        {
            set;
            get;
        }

        public static int WarningCount
        {
            set;
            get;
        }

        public static void Reset()
        {
            ErrorCount = 0;
            WarningCount = 0;
            ProcessCount = 0;
        }

    }
}
