/*
 * Reads config.xml from the folder named in the first argument. It then either analyzes the
 * configured folders or imports them with ELODirectoryImporter. Analyze counts folders and files
 * per extension, writes statistics.xml into the config folder and turns it into HTML with
 * statistics.xsl. The exit code is 2 for bad arguments. It is 1 when the import had errors, an
 * exception stopped the run or the HTML could not be made, and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Belveza.FileImporter4ELO.Config;
using Belveza.FileImporter4ELO.Core;
using Belveza.IO.FileSystem;

namespace Belveza.FileImporter4ELO
{
    /// <summary>
    /// DirImporter.exe &lt;configFolder&gt; [Analyze|Import] [-statistics]
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int Main(string[] args)
        {
            // Stays Default when no action is given, and every action but Analyze falls through to
            // the import.
            ProgramAction action = ProgramAction.Default;
            string configFile = args.Length > 0 ? Path.Combine(args[0], "config.xml") : null;
            bool argsOk = configFile != null && File.Exists(configFile);

            // Each argument after the folder is either -statistics or an action name in any case.
            // Enum.TryParse also accepts numbers such as "7", so IsDefined turns away numbers that
            // name no action. When several valid actions are given, the last one wins.
            foreach (string arg in args.Skip(1))
            {
                if (arg == "-statistics")
                    AppDomainExchange.StatisticsOn = true;
                else if (!Enum.TryParse(arg, true, out action) || !Enum.IsDefined(typeof(ProgramAction), action))
                    argsOk = false;
            }

            if (!argsOk)
            {
                Console.Error.WriteLine("Usage: DirImporter.exe <configFolder> [Analyze|Import] [-statistics]");
                Console.Error.WriteLine("The config folder must hold config.xml.");
                return 2;
            }

            // Must be set before Analyze runs, because Analyze writes its statistics files into
            // this folder.
            AppDomainExchange.ConfigPath = args[0];

            if (File.Exists(AppEngine.OwnExeFile + ".log4net"))
                Log4NetUtils.installLog4NetLoggers();
            else
                Log4NetUtils.installLog4NetConsoleLogger();

            try
            {
                MigrationConfig config;
                // XmlSerializer runs the MigrationConfig constructor first, so elements missing
                // from config.xml keep its empty defaults.
                using (Stream stm = File.OpenRead(configFile))
                    config = (MigrationConfig)new XmlSerializer(typeof(MigrationConfig)).Deserialize(stm);

                if (action == ProgramAction.Analyze)
                    return Analyze(config);

                // The using block disposes the importer even when ImportDirectories throws; the
                // exception then reaches the catch below.
                using (ELODirectoryImporter importer = new ELODirectoryImporter(config))
                {
                    importer.ImportDirectories(config.Folders, config.ParentId);

                    log.InfoFormat("Import finished: {0} archived, {1} errors, {2} skipped",
                        importer.SuccessCount, importer.ErrorCount, importer.SkipCount);
                    return importer.ErrorCount > 0 ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure, from an unreadable or invalid config.xml to an import error that
                // escapes, ends here with exit code 1.
                log.Error("DirImporter stopped: ", ex);
                return 1;
            }
        }

        /// <summary>
        /// Writes statistics.xml and statistics.html of the configured folders into the config folder
        /// </summary>
        private static int Analyze(MigrationConfig config)
        {
            Statistics statistics = new Statistics();

            foreach (Folder folder in config.Folders)
            {
                // Excluded top-level folders are skipped here; excluded folders deeper down are
                // skipped inside AnalyzeDir.
                if (!folder.Exclude)
                    AnalyzeDir(new Win32DirInfo(folder.Path), config.Folders, statistics);
            }

            string xmlFile = Path.Combine(AppDomainExchange.ConfigPath, "statistics.xml");
            statistics.Save(xmlFile);

            // A null result from the transform counts as failure in the exit code below.
            string htmlFile = XmlTransformUtil.Transform(xmlFile,
                Path.Combine(Path.GetDirectoryName(AppEngine.OwnExeFile), "statistics.xsl"));

            log.InfoFormat("Analyzed {0} folders and {1} files: {2}, {3}",
                statistics.DirCount, statistics.FileCount, xmlFile, htmlFile);
            return htmlFile == null ? 1 : 0;
        }

        /// <summary>
        /// Walks one folder recursively. Each visited folder adds one to DirCount, and each file is
        /// added to the entry for its extension, which is created on first sight.
        /// </summary>
        private static void AnalyzeDir(Win32DirInfo dirInfo, Folder[] folders, Statistics statistics)
        {
            statistics.DirCount++;

            foreach (Win32FileInfo item in dirInfo.GetItems())
            {
                if (item is Win32DirInfo)
                {
                    // The folders marked Exclude are left out, as the import leaves them out
                    if (!folders.Any(f => f.Exclude && string.Compare(f.Path, item.FullName, true) == 0))
                        AnalyzeDir((Win32DirInfo)item, folders, statistics);
                    continue;
                }

                // Path.GetExtension keeps the leading dot, so the table keys look like ".pdf".
                string extension = Path.GetExtension(item.Name);
                StatisticsEntry entry;
                if (!statistics.ExtensionTable.TryGetValue(extension, out entry))
                {
                    entry = new StatisticsEntry() { Extension = extension };
                    statistics.ExtensionTable[extension] = entry;
                }

                statistics.FileCount++;
                entry.TotalBytes += item.Length;
                // MaxSize holds the largest file seen for this extension, while TotalBytes sums
                // them all.
                entry.MaxSize = Math.Max(entry.MaxSize, item.Length);

                // The size limits are inclusive. A 0-byte file is counted in NullCount, and up to
                // 1,048,576 bytes in SmallCount. Up to 10,485,760 bytes goes to MediumCount, and
                // anything larger to LargeCount. For example, 2,000,000 bytes lands in
                // MediumCount.
                if (item.Length == 0)
                    entry.NullCount++;
                else if (item.Length <= 1024 * 1024)
                    entry.SmallCount++;
                else if (item.Length <= 10 * 1024 * 1024)
                    entry.MediumCount++;
                else
                    entry.LargeCount++;
            }
        }
    }
}
