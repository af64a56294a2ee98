/*
 * Runs the Analyze action against a folder tree with no server and checks its console summary and
 * the statistics it writes to statistics.xml and statistics.html in the test folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Belveza.FileImporter4ELO.Config;
using Xunit;

namespace DirImporter.Tests
{
    public class AnalyzeTests
    {
        [Fact]
        public void AnalyzeWritesStatisticsOfTheFilesAsXmlAndHtml()
        {
            // No index server is started, so Analyze needs only the files on disk.
            using (StandInArchive archive = new StandInArchive(startServer: false))
            {
                MigrationConfig config = archive.Config();
                // Private is listed as an excluded folder, so secret.doc is left out of every
                // count.
                config.Folders = new Folder[] { config.Folders[0], new Folder(Path.Combine(archive.FilesFolder, "Private")) { Exclude = true } };
                archive.WriteFile("a.txt", "0123456789");
                archive.WriteFile("Sub/empty.txt", "");
                archive.WriteFile("Sub/noextension", "x");
                archive.WriteFile("big.pdf", new string('x', 2 * 1024 * 1024));
                archive.WriteFile("Private/secret.doc", "x");

                Tuple<int, string, string> run = archive.Run(config, "Analyze");

                Assert.Equal(0, run.Item1);
                // The two folders are files and Sub, and the four files are a.txt, empty.txt,
                // noextension and big.pdf.
                Assert.Contains("Analyzed 2 folders and 4 files", run.Item2);
                XElement[] entries = XDocument.Load(Path.Combine(archive.Folder, "statistics.xml")).Descendants("entry").ToArray();
                // This fixes the order .pdf, .txt, no extension, so entries[1] below is the .txt
                // entry.
                Assert.Equal(new[] { ".pdf", ".txt", "" }, entries.Select(e => (string)e.Attribute("extension")));
                // For .txt, empty.txt counts as null and a.txt as small; two files with 10 bytes
                // in all, the largest of them 10.
                Assert.Equal(new[] { "1", "1", "2", "10", "10" }, new[] { "nullcount", "smallcount", "totalcount", "totalbytes", "maxsize" }
                    .Select(a => (string)entries[1].Attribute(a)));
                // The 2 MiB pdf is counted as medium.
                Assert.Equal("1", (string)entries[0].Attribute("mediumcount"));
                Assert.Equal("1", (string)entries[2].Attribute("smallcount"));
                Assert.Contains("<table", File.ReadAllText(Path.Combine(archive.Folder, "statistics.html")));
            }
        }
    }
}
