/*
 * Runs the Import action with a C# script whose hooks decide import modes, skip entries, change
 * the metadata of documents and log their calls to hooks.log. The script's Note writes that log
 * below AppDomainExchange.ConfigPath, and the tests read it from the test folder. The order of the
 * lines in the log shows the order in which the importer calls the hooks. One test calls
 * ELODirectoryImporter in process, so it must set ConfigPath itself.
 */
using System;
using System.IO;
using System.Linq;
using Belveza.FileImporter4ELO;
using Belveza.FileImporter4ELO.Config;
using EloixClient.IndexServer;
using Xunit;

namespace DirImporter.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// The hooks skip skip.txt and the Private folder, and force KeepFirst for pdf files. They
        /// set a description and a SOURCE key on every document before checkin, and after checkin
        /// they log each document and folder.
        /// </summary>
        private const string Script = @"
using System.IO;
using Belveza.FileImporter4ELO;
using Belveza.FileImporter4ELO.Config;
using EloixClient.IndexServer;

public class Script
{
    public Script(MigrationConfig config, IXConnection conn) { }

    void Note(string line) { File.AppendAllText(Path.Combine(AppDomainExchange.ConfigPath, ""hooks.log""), line + ""\n""); }

    public ImportMode GetImportMode(ScriptContext c)
    {
        return c.FileInfo.Name == ""skip.txt"" ? ImportMode.Skip : c.FileInfo.Extension == "".pdf"" ? ImportMode.KeepFirst : c.FileType.ImportMode;
    }

    public ResultCode BeforeCheckinFolder(ScriptContext c) { return c.FileInfo.Name == ""Private"" ? ResultCode.Skip : ResultCode.Continue; }

    public ResultCode BeforeCheckinDocument(ScriptContext c)
    {
        c.Sord.desc = ""From "" + c.FileInfo.Name;
        c.SetObjKey(60, ""SOURCE"", ""scan"");
        return ResultCode.Continue;
    }

    public void AfterCheckinDocument(ScriptContext c) { Note(""doc "" + c.FileInfo.Name); }

    public void AfterCheckinFolder(ScriptContext c) { Note(""folder "" + c.FileInfo.Name + "" "" + c.AfterImport); }

    public void AfterImportDirFinished(ScriptContext c) { Note(""finished""); }
}";

        private static MigrationConfig ConfigWithScript(StandInArchive archive)
        {
            // The script is saved as script.cs in the folder that holds config.xml. a.txt,
            // scan.pdf and Sub/b.txt should be imported; skip.txt and Private/c.txt should be
            // refused by hooks.
            File.WriteAllText(Path.Combine(archive.Folder, "script.cs"), Script);
            archive.WriteFile("a.txt", "a");
            archive.WriteFile("skip.txt", "b");
            archive.WriteFile("scan.pdf", "c");
            archive.WriteFile("Sub/b.txt", "d");
            archive.WriteFile("Private/c.txt", "e");
            MigrationConfig config = archive.Config();
            config.EnableScriptingFeature = true;
            return config;
        }

        private static string[] Hooks(StandInArchive archive)
        {
            return File.ReadAllLines(Path.Combine(archive.Folder, "hooks.log"));
        }

        [Fact]
        public void ScriptHooksChangeTheImport()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                Assert.Equal(0, archive.Run(ConfigWithScript(archive), "Import").Item1);

                // Sub is logged twice, once with AfterImport False and again with True after its
                // document. Skipped entries and the root are not logged, and a full Import writes
                // no "finished" line.
                Assert.Equal(new[] { "folder Sub False", "doc b.txt", "folder Sub True", "doc a.txt", "doc scan.pdf" }, Hooks(archive));
                // An ordinal sort puts the upper-case Sub first.
                Assert.Equal(new[] { "Sub", "a", "scan" }, archive.Children("1").Select(s => s.name).OrderBy(n => n, StringComparer.Ordinal));
                Sord a = archive.Entry("ARCPATH:¶a");
                Assert.Equal("From a.txt", a.desc);
                Assert.Equal(new[] { "scan" }, a.objKeys.Single(k => k.name == "SOURCE").data);
                // a.txt keeps its file type's mode and gets 2001. The script's KeepFirst gives
                // scan.pdf 2002, the same mode the KeepFirst test sees.
                Assert.Equal(2001, a.details.archivingMode);
                Assert.Equal(2002, archive.Entry("ARCPATH:¶scan").details.archivingMode);
            }
        }

        [Fact]
        public void MissingScriptStopsTheRun()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = archive.Config();
                // Scripting is on but no script.cs was written, so the run stops with exit code 1.
                config.EnableScriptingFeature = true;
                Tuple<int, string, string> run = archive.Run(config, "Import");
                Assert.Equal(1, run.Item1);
                Assert.Contains("Script file does not exist", run.Item2);
            }
        }

        [Fact]
        public void ImportDirectoryImportsOneFolderThenCallsAfterImportDirFinished()
        {
            using (StandInArchive archive = new StandInArchive())
            {
                MigrationConfig config = ConfigWithScript(archive);
                // Set before the importer is built, so that hooks.log ends up in the test folder,
                // as it does when the program runs as its own process.
                AppDomainExchange.ConfigPath = archive.Folder;
                using (ELODirectoryImporter importer = new ELODirectoryImporter(config))
                    importer.ImportDirectory(Path.Combine(archive.FilesFolder, "Sub"), "1");

                Assert.Equal(new[] { "doc b.txt", "finished" }, Hooks(archive));
                Assert.Equal("b", archive.Children("1").Single().name);
            }
        }

        [Fact]
        public void GetMaskNamesListsTheDocumentMasksOnly()
        {
            // The server was started with the single mask Invoice, and the list also holds Basic
            // entry.
            using (StandInArchive archive = new StandInArchive())
            using (ELOIXHelper helper = new ELOIXHelper(archive.Url, StandInArchive.User, StandInArchive.Password))
                Assert.Equal(new[] { "Basic entry", "Invoice" }, helper.GetMaskNames().Select(m => m.Name));
        }
    }
}
