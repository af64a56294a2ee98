/*
 * Compares two timestamps after cutting both down to whole minutes, so values within the same
 * minute count as equal.
 */
using System;
using System.Reflection;
using log4net;

namespace Belveza.FileImporter4ELO
{

    /// <summary>
    /// Bibliotheksklasse, die Methoden für Datumsberechnungen bereitstellt
    /// </summary>
    public static class DateUtils
    {

        #region Methods
        /// <summary>
        /// Vergleicht zwei Datumswerte, ignoriert dabei das Datumsfeld 'Sekunden'
        /// </summary>
        /// <param name="dat1">Datumsangabe (Zeitstempel)</param> 
        /// <param name="dat2">Datumsangabe (Zeitstempel)</param>
        /// <returns>-1 wenn Zeitstempel 1 älter als Zeitstempel 2, 0 wenn die Zeitstempel identisch sind, 1 wenn Zeitstempel 1 neuer als Zeitstempel 2</returns>
        public static int CompareNoSeconds(System.DateTime dat1, System.DateTime dat2)
        {
            dat1 = new DateTime(dat1.Year, dat1.Month, dat1.Day, dat1.Hour, dat1.Minute, 0, 0);
            // Seconds and milliseconds become zero, so 10:15:59 and 10:15:01 both become 10:15:00.
            dat2 = new DateTime(dat2.Year, dat2.Month, dat2.Day, dat2.Hour, dat2.Minute, 0, 0);
            // Comparing raw ticks gives a negative, zero or positive result and ignores each
            // value's Kind.
            return dat1.Ticks.CompareTo(dat2.Ticks);
        }
        #endregion
        /// <summary>
        /// The logger takes its name from DateUtils.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
