using System;
using System.IO;
using System.Linq;
using Belveza.FileImporter4ELO.Config;
using EloixClient.IndexServer;
using Xunit;

namespace DirImporter.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Builds one tree for the rule tests: csv files are versioned with the Invoice mask, bak
        /// files are skipped, any other type is versioned, and Private is excluded. Seven files are
        /// written, one of them below Private.
        /// </summary>
        private static MigrationConfig ConfigWithRules(StandInArchive archive)
        {
            MigrationConfig config = archive.Config();
            config.Folders = new Folder[] { config.Folders[0], new Folder(Path.Combine(archive.FilesFolder, "Private")) { Exclude = true } };
            config.FileTypes.Add(new FileType() { Extensions = "csv", ImportMode = ImportMode.MakeVersion, DocMask = "Invoice" });
            config.FileTypes.Add(new FileType() { Extensions = "bak", ImportMode = ImportMode.Skip });
            config.FileTypes.Add(new FileType() { Extensions = "*", ImportMode = ImportMode.MakeVersion });
            archive.WriteFile("Readme.txt", "hello");
            archive.WriteFile("Letters/Order.txt", "order");
            archive.WriteFile("Letters/2026.csv", "1;2");
            archive.WriteFile("noextension", "x");
            archive.WriteFile("empty.txt", "");
            archive.WriteFile("old.bak", "x");
            archive.WriteFile("Private/secret.txt", "x");
            return config;
        }

        [Fact]
        public void ImportMirrorsFoldersAndFilesIntoTheArchive()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                Tuple<int, string, string> run = archive.Run(ConfigWithRules(archive), "Import", "-statistics");

                Assert.Equal(0, run.Item1);
                // The three archived files are Readme.txt, Order.txt and 2026.csv. The three
                // skipped ones are noextension, empty.txt and old.bak, since the root ends up
                // holding only Letters and Readme.
                Assert.Contains("Import finished: 3 archived, 0 errors, 3 skipped", run.Item2);
                // With -statistics, the last line of standard error repeats the archived, error
                // and skipped counts.
                Assert.StartsWith("S|3|0|3|", run.Item3.Trim().Split('\n').Last());
                Assert.Equal(new[] { "Letters", "Readme" }, archive.Children("1").Select(s => s.name).OrderBy(n => n));

                Sord readme = archive.Entry("ARCPATH:¶Readme");
                // The test expects the archived file to get entry type 254, with mask 0 because
                // the "*" type names no DocMask.
                Assert.Equal(254, readme.type);
                Assert.Equal(0, readme.mask);
                // The entry's date is the file's last write time, to the second.
                Assert.Equal(File.GetLastWriteTime(Path.Combine(archive.FilesFolder, "Readme.txt")).ToString("yyyyMMddHHmmss"), readme.XDateIso);
                // The ELO_FNAME key keeps the full file name, extension included, while the entry
                // name drops it.
                Assert.Equal(new[] { "Readme.txt" }, readme.objKeys.Single(k => k.name == "ELO_FNAME").data);
                Assert.Equal(Tuple.Create("1.0", "hello"), archive.Versions(readme.guid).Single());

                // The top-level folder gets type 1, and the csv gets mask 2 from the Invoice
                // DocMask of its type.
                Assert.Equal(1, archive.Entry("ARCPATH:¶Letters").type);
                Assert.Equal(2, archive.Entry("ARCPATH:¶Letters¶2026").mask);
                Assert.Equal("order", archive.Versions("ARCPATH:¶Letters¶Order").Single().Item2);
            }
        }

        [Fact]
        public void ReimportSkipsUnchangedFilesAndVersionsChangedOnes()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = ConfigWithRules(archive);
                archive.Run(config, "Import");
                // On the second run nothing has changed: the three archived files count as skipped
                // along with the three that were skipped before, giving 6.
                Assert.Contains("0 archived, 0 errors, 6 skipped", archive.Run(config, "Import").Item2);

                string readme = archive.WriteFile("Readme.txt", "hello again");
                // The write time moves an hour ahead, so the file is well past the time stored for
                // it in the archive.
                File.SetLastWriteTime(readme, DateTime.Now.AddHours(1));
                Assert.Equal(0, archive.Run(config, "Import").Item1);

                // Versions come back newest first: the changed content becomes 1.1 on the same
                // entry, above the original 1.0.
                Assert.Equal(new[] { Tuple.Create("1.1", "hello again"), Tuple.Create("1.0", "hello") }, archive.Versions("ARCPATH:¶Readme"));
                Assert.Equal(2, archive.Entry("ARCPATH:¶Readme").histCount);
                // A changed file adds a version, not a new entry, so the root still holds only
                // Letters and Readme.
                Assert.Equal(2, archive.Children("1").Length);
            }
        }

        /// <summary>
        /// Each duplicate-check mode on its own must recognise the file from the first run.
        /// </summary>
        [Theory]
        [InlineData(DuplicateCheckMode.CACHE)]
        [InlineData(DuplicateCheckMode.SEARCH)]
        public void EitherLookupAloneFindsWhatAnEarlierRunArchived(DuplicateCheckMode mode)
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = archive.Config();
                config.CacheConfig.DuplicateCheckMode = mode;
                string order = archive.WriteFile("Letters/Order.txt", "order");
                archive.Run(config, "Import");

                Tuple<int, string, string> run = archive.Run(config, "Import");

                Assert.Contains("0 archived, 0 errors, 1 skipped", run.Item2);
                // Only CACHE leaves an ":ELO" alternate data stream on the file and reports
                // finding it on the rerun. SEARCH must find the entry in the archive instead.
                Assert.Equal(mode == DuplicateCheckMode.CACHE, run.Item2.Contains("Found alternate stream"));
                Assert.Equal(mode == DuplicateCheckMode.CACHE, File.Exists(order + ":ELO"));
                Sord letters = archive.Children("1").Single();
                // Either way, Letters holds a single Order entry after two runs.
                Assert.Equal("Order", archive.Children(letters.id.ToString()).Single().name);
            }
        }

        [Fact]
        public void KeepFirstLeavesAChangedFileAsItWasArchived()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = archive.Config();
                config.FileTypes.Add(new FileType() { Extensions = "txt", ImportMode = ImportMode.KeepFirst });
                // With this option the empty file is archived with one byte, a space, and is not
                // skipped.
                config.ImportZeroByteFilesWith1Byte = true;
                string readme = archive.WriteFile("Readme.txt", "hello");
                archive.WriteFile("empty.txt", "");
                archive.Run(config, "Import");

                File.SetLastWriteTime(readme, DateTime.Now.AddHours(1));
                Tuple<int, string, string> run = archive.Run(config, "Import");

                // Under KeepFirst, a newer write time is reported as "is read only". The entry
                // keeps the archiving mode 2002 and its single version.
                Assert.Contains("is read only", run.Item2);
                Assert.Equal(2002, archive.Entry("ARCPATH:¶Readme").details.archivingMode);
                Assert.Single(archive.Versions("ARCPATH:¶Readme"));
                Assert.Equal(" ", archive.Versions("ARCPATH:¶empty").Single().Item2);
            }
        }

        [Fact]
        public void ParentIdIsAnIdOrAPathAndADocumentIsRefused()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = archive.Config();
                archive.WriteFile("Letters/Order.txt", "order");
                archive.Run(config, "Import");

                // ParentId can be an archive path as well as an id.
                config.ParentId = "¶Letters";
                // The listed folder "more" is not mirrored itself; its subfolder Scans lands
                // straight under Letters. There, one level down, it gets type 2.
                config.Folders = new Folder[] { new Folder(Path.Combine(archive.Folder, "more")) };
                Directory.CreateDirectory(Path.Combine(archive.Folder, "more", "Scans"));
                Assert.Equal(0, archive.Run(config, "Import").Item1);
                Assert.Equal(2, archive.Entry("ARCPATH:¶Letters¶Scans").type);

                // The target is now the Order document, whose type 254 the error message names.
                // Faxes is never created, so Letters keeps only Order and Scans.
                config.ParentId = "¶Letters¶Order";
                Directory.CreateDirectory(Path.Combine(archive.Folder, "more", "Faxes"));
                Tuple<int, string, string> run = archive.Run(config, "Import");
                Assert.Contains("ParentID is of wrong type: 254", run.Item2);
                Assert.Equal(new[] { "Order", "Scans" }, archive.Children("ARCPATH:¶Letters").Select(s => s.name).OrderBy(n => n));
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndExitsOne()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = archive.Config();
                // A wrong password makes the login fail, and the program exits with 1.
                config.Password = "wrong";
                Tuple<int, string, string> run = archive.Run(config, "Import");
                Assert.Equal(1, run.Item1);
                Assert.Contains("Login refused", run.Item2);
            }
        }
    }
}
