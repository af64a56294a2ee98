/*
 * Checks how DirImporter.exe starts and exits without a server, with an unknown action or with no
 * config.xml. It also tests the file type lookup and the minute-level date comparison directly.
 */
using System;
using System.IO;
using Belveza.FileImporter4ELO;
using Belveza.FileImporter4ELO.Config;
using Xunit;

namespace DirImporter.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithoutServerLogsThatItCannotConnectAndExitsOne()
        {
            using (StandInArchive archive = new StandInArchive(startServer: false))
            {
                // With no server on the port, the run logs a WebException and exits with 1.
                Tuple<int, string, string> run = archive.Run(archive.Config(), "Import");
                Assert.Equal(1, run.Item1);
                Assert.Contains("System.Net.WebException", run.Item2);
            }
        }

        [Fact]
        public void StartWithoutConfigOrWithUnknownActionPrintsUsageAndExitsTwo()
        {
            using (StandInArchive archive = new StandInArchive(startServer: false))
            {
                // An unknown action prints the usage to standard error and exits with 2.
                Tuple<int, string, string> run = archive.Run(archive.Config(), "Export");
                Assert.Equal(2, run.Item1);
                Assert.Contains("Usage: DirImporter.exe", run.Item3);
                File.Delete(Path.Combine(archive.Folder, "config.xml"));
                // Passing null writes no config.xml, so after the delete the program finds none
                // and also exits with 2.
                Assert.Equal(2, archive.Run(null, "Import").Item1);
            }
        }

        [Fact]
        public void FindByNameTakesTheFirstTypeThatHoldsTheExtensionOrAStar()
        {
            FileTypes types = new FileTypes();
            // Extensions are a list separated by semicolons. The test expects "TIF" to match
            // scan.tif, so case is ignored.
            types.Add(new FileType() { Extensions = "pdf; TIF", ImportMode = ImportMode.KeepFirst });
            types.Add(new FileType() { Extensions = "*", ImportMode = ImportMode.MakeVersion });
            Assert.Equal(ImportMode.KeepFirst, types.FindByName("scan.tif").ImportMode);
            // The first type that fits wins, and "*" catches any extension that no earlier type
            // names.
            Assert.Equal(ImportMode.MakeVersion, types.FindByName("letter.txt").ImportMode);
            types.RemoveAt(1);
            Assert.Null(types.FindByName("letter.txt"));
            // Once the star is gone nothing matches letter.txt, and a bare "pdf" has no extension
            // to match.
            Assert.Null(types.FindByName("pdf"));
        }

        [Fact]
        public void CompareNoSecondsIgnoresSecondsButNotMinutes()
        {
            // 10:15:59 and 10:15:01 lie in the same minute, so they compare equal.
            Assert.Equal(0, DateUtils.CompareNoSeconds(new DateTime(2026, 5, 1, 10, 15, 59), new DateTime(2026, 5, 1, 10, 15, 1)));
            // 10:14:59 and 10:15:00 are only one second apart but fall in different minutes, so
            // the first is earlier.
            Assert.Equal(-1, DateUtils.CompareNoSeconds(new DateTime(2026, 5, 1, 10, 14, 59), new DateTime(2026, 5, 1, 10, 15, 0)));
            Assert.Equal(1, DateUtils.CompareNoSeconds(new DateTime(2026, 5, 2, 0, 0, 0), new DateTime(2026, 5, 1, 23, 59, 59)));
        }
    }
}
