/*
 * Collects per-extension file statistics and writes them as XML. Statistics holds StatisticsEntry
 * objects in a dictionary and sums their counts and bytes on demand. Save wraps it in a
 * StatisticsFile, which copies the entries into an array sorted by descending total bytes, takes a
 * snapshot of the totals and the entry assembly's version info, and passes itself to
 * XmlSerializer. Averages and readable sizes are computed in getters whose setters discard their
 * input, so these values appear in the XML but are recomputed after it is read back.
 */
using System.Collections.Generic;
using System;

using System.Xml.Serialization;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace Belveza.FileImporter4ELO
{
    public class Statistics
    {
        private Dictionary<string, StatisticsEntry> m_extensionTable = new Dictionary<string, StatisticsEntry>();

        public Statistics()
        {
        }

        public Dictionary<string, StatisticsEntry> ExtensionTable
        {
            set
            {
                m_extensionTable = value;
            }
            get
            {
                return m_extensionTable;
            }
        }

        /// <summary>
        /// DirCount and FileCount keep whatever the caller sets and are independent of the table.
        /// TotalCount below is derived from the entries instead.
        /// </summary>
        public long DirCount
        {
            set;
            get;
        }

        public long FileCount
        {
            set;
            get;
        }

        /// <summary>
        /// The sum is recomputed from all entries on every read, and an empty table gives 0.
        /// </summary>
        public long TotalBytes
        {
            get
            {
                long lRetVal = 0;
                foreach (StatisticsEntry e in m_extensionTable.Values)
                {
                    lRetVal += e.TotalBytes;
                }
                return lRetVal;
            }
        }

        /// <summary>
        /// The sum covers the four bucket counts of each entry, not FileCount.
        /// </summary>
        public long TotalCount
        {
            get
            {
                long lRetVal = 0;
                foreach (StatisticsEntry e in m_extensionTable.Values)
                {
                    lRetVal += e.TotalCount;
                }
                return lRetVal;
            }
        }

        public void Save(string fileName)
        {
            // Each save builds a fresh snapshot, so later changes to the table do not alter a file
            // already written.
            StatisticsFile statisticsFile = new StatisticsFile(this);
            statisticsFile.Save(fileName);
        }

        public void Save(Stream stm)
        {
            StatisticsFile statisticsFile = new StatisticsFile(this);
            statisticsFile.Save(stm);
        }
    }

    public class StatisticsEntry
    {
        string m_displayName = string.Empty;
        string m_mimeType = string.Empty;

        /// <summary>
        /// Divides by the largest binary unit the size strictly exceeds. 1536 gives 1.5 KB, shown
        /// with two decimals in the current culture, for example "1.50 KB", while exactly 1024
        /// stays in bytes as "1,024.00 B".
        /// </summary>
        protected string ConvertToHumanReadable(long size)
        {
            string sRetVal = "";
            string unit = "B";

            decimal value = size;
            decimal start = 1024;

            decimal limitKB = start;
            decimal limitMB = start * 1024;
            decimal limitGB = limitMB * 1024;
            decimal limitTB = limitGB * 1024;


            decimal dOut = value;
            if (value > limitTB)
            {
                dOut = value / limitTB;
                unit = "TB";
            }
            else if (value > limitGB)
            {
                dOut = value / limitGB;
                unit = "GB";
            }
            else if (value > limitMB)
            {
                dOut = value / limitMB;
                unit = "MB";
            }
            else if (value > limitKB)
            {
                dOut = value / limitKB;
                unit = "KB";
            }

            sRetVal = String.Format("{0:N} {1}", dOut, unit);

            return sRetVal;

        }

        protected void FillDisplayNameMimeType()
        {
            // assoziated program

            if (!String.IsNullOrEmpty(Extension))
            {
                // The display name also marks the lookup as done. It is set to "n.a." before the
                // registry is read, so the lookup runs at most once per entry, even when it finds
                // nothing.
                if (String.IsNullOrEmpty(m_displayName))
                {
                    m_displayName = "n.a.";
                    RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(Extension);
                    if (extKey != null)
                    {
                        // The extension key's default value names the registered class. Its
                        // "Content type" value becomes the MIME type, which turns null if that
                        // value is absent.
                        string sVal = (string)extKey.GetValue("");

                        m_mimeType = (string)extKey.GetValue("Content type");

                        if (!String.IsNullOrEmpty(sVal))
                        {
                            RegistryKey regCrApp = Registry.ClassesRoot.OpenSubKey(sVal);
                            if (regCrApp != null)
                            {
                                // The class key's default value is the readable name. When that
                                // value is missing, the "n.a." placeholder is kept.
                                m_displayName = (string)regCrApp.GetValue("", m_displayName);
                                regCrApp.Close();
                            }
                        }

                        extKey.Close();
                    }
                }
            }
        }

        [XmlAttribute("averagesizehumanreadable")]
        public string AverageSizeHumanReadable
        {
            // XmlSerializer only handles public read-write properties, so this empty setter lets
            // the value be written while any value read back is discarded and recomputed by the
            // getter.
            set
            {
            }
            get
            {
                string sRetVal = ConvertToHumanReadable(AverageSize);
                return sRetVal;
            }
        }

        [XmlAttribute("averagesize")]
        public long AverageSize
        {
            set
            {
            }
            get
            {
                long lRetVal = 0;

                decimal dTotalBytes = TotalBytes;
                decimal dTotalCount = TotalCount;

                // Bytes are divided by files and rounded to a whole byte with Math.Round's default
                // to-even rule, so 10 bytes over 4 files gives 2.5 and rounds to 2.
                lRetVal = (long)Math.Round(dTotalBytes / dTotalCount);
                return lRetVal;
            }
        }

        [XmlAttribute("displayname")]
        public string DisplayName
        {
            set
            {

            }

            get
            {
                // Reading the name or the MIME type triggers the one-time registry lookup, so
                // serializing entries reads the registry.
                FillDisplayNameMimeType();
                return m_displayName;
            }
        }


        [XmlAttribute("mimetype")]
        public string MimeType
        {
            set
            {

            }

            get
            {
                FillDisplayNameMimeType();
                return m_mimeType;
            }
        }

        [XmlAttribute("extension")]
        public string Extension
        {
            set;
            get;
        }

        [XmlAttribute("maxsize")]
        public long MaxSize
        {
            set;
            get;
        }

        [XmlAttribute("nullcount")]
        public long NullCount
        {
            set;get;
        }

        [XmlAttribute("smallcount")]
        public long SmallCount
        {
            set;
            get;
        }

        [XmlAttribute("mediumcount")]
        public long MediumCount
        {
            set;get;
        }

        [XmlAttribute("largecount")]
        public long LargeCount
        {
            set;get;
        }

        [XmlAttribute("totalcount")]
        public long TotalCount
        {
            get
            {
                // No total is stored. It is always the sum of the four bucket counts, and the
                // empty setter drops any value read from XML.
                return SmallCount + MediumCount + LargeCount + NullCount;

            }

            set
            {
                
            }
        }

        [XmlAttribute("totalbytes")]
        public long TotalBytes
        {
            get;
            set;
        }

        [XmlAttribute("totalbyteshumanreadable")]
        public string TotalBytesHumanReadable
        {
            get
            {
                string sRetVal = ConvertToHumanReadable(TotalBytes);
                return sRetVal;

            }

            set
            {

            }
        }
    }

    public class StatisticsEntryComparer : IComparer<StatisticsEntry>
    {

        /// <summary>
        /// Sorts in descending order of TotalBytes, so the largest entries come first. Equal sizes
        /// compare as 0, and Array.Sort leaves their relative order unspecified.
        /// </summary>
        public int Compare(StatisticsEntry x, StatisticsEntry y)
        {
            int iRetVal = 0;

            if (x.TotalBytes > y.TotalBytes)
                iRetVal = -1;
            else if (x.TotalBytes < y.TotalBytes)
                iRetVal = 1;

            return iRetVal;
        }
    }

    [XmlRoot("statistics")]
    public class StatisticsFile
    {
        StatisticsEntry[] m_entries = null;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor for this type.
        /// </summary>
        public StatisticsFile()
        {

        }

        public VersionInfoWrapper VersionInfo { set; get; }

        /// <summary>
        /// Uses the same unit scaling as StatisticsEntry.ConvertToHumanReadable. A change to one
        /// should be mirrored in the other so that entry strings and total strings agree.
        /// </summary>
        protected string ConvertToHumanReadable(long size)
        {
            string sRetVal = "";
            string unit = "B";

            decimal value = size;
            decimal start = 1024;

            decimal limitKB = start;
            decimal limitMB = start * 1024;
            decimal limitGB = limitMB * 1024;
            decimal limitTB = limitGB * 1024;


            decimal dOut = value;
            if (value > limitTB)
            {
                dOut = value / limitTB;
                unit = "TB";
            }
            else if (value > limitGB)
            {
                dOut = value / limitGB;
                unit = "GB";
            }
            else if (value > limitMB)
            {
                dOut = value / limitMB;
                unit = "MB";
            }
            else if (value > limitKB)
            {
                dOut = value / limitKB;
                unit = "KB";
            }

            sRetVal = String.Format("{0:N} {1}", dOut, unit);

            return sRetVal;

        }

        public StatisticsFile(Statistics statistics)
        {
            m_entries = new StatisticsEntry[statistics.ExtensionTable.Count];
            // The array holds the same entry objects as the table, not copies, and is then sorted
            // by descending total bytes.
            statistics.ExtensionTable.Values.CopyTo(m_entries, 0);
            Array.Sort(m_entries, new StatisticsEntryComparer());
            // The totals are copied once here, so the file shows the values at construction time.
            TotalCount = statistics.TotalCount;
            TotalBytes = statistics.TotalBytes;
            // Version details are read from the version resource of the entry assembly's file.
            VersionInfo = new VersionInfoWrapper(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location));
        }

        public void Save(string fileName)
        {
            // FileMode.Create replaces an existing file, and the using block closes the file once
            // serialization ends.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Save(fs);
            }
        }

        [XmlArray("entries"), XmlArrayItem("entry")]
        public StatisticsEntry[] Entries
        {
            get {
                return m_entries;
            }

            set
            {
                m_entries = value;
            }
        }

        [XmlAttribute("totalbytes")]
        public long TotalBytes
        {
            get;
            set;
        }

        [XmlAttribute("totalcount")]
        public long TotalCount
        {
            get;
            set;
        }

        [XmlAttribute("totalbyteshumanreadable")]
        public string TotalBytesHumanReadable
        {
            get
            {
                return ConvertToHumanReadable(TotalBytes);
            }

            set
            {

            }
        }

        public void Save(Stream stm)
        {
            // A new serializer is built on each call. It writes a "statistics" root with the
            // totals as attributes and each entry as an "entry" element under "entries".
            XmlSerializer serializer = new XmlSerializer(typeof(StatisticsFile));
            serializer.Serialize(stm, this);
        }

    }

    public class VersionInfoWrapper
    {
        public VersionInfoWrapper()
        {

        }

        /// <summary>
        /// Copies five fields from the file's version resource into plain read-write properties,
        /// which XmlSerializer can both write and read back.
        /// </summary>
        public VersionInfoWrapper(FileVersionInfo fvi)
        {
            ProductName = fvi.ProductName;
            ProductVersion = fvi.ProductVersion;
            CompanyName = fvi.CompanyName;
            Comments = fvi.Comments;
            LegalCopyright = fvi.LegalCopyright;
        }

        public string Comments { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string CompanyName { get; set; }

        public string LegalCopyright { get; set; }
    }
}
