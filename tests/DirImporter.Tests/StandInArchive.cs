using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Belveza.FileImporter4ELO.Config;
using EloixClient.IndexServer;

namespace DirImporter.Tests
{
    /// <summary>
    /// A folder for one test's files and, when asked for, the index server stand-in on a free loopback port
    /// </summary>
    public sealed class StandInArchive : IDisposable
    {
        public const string User = "Administrator";
        public const string Password = "secret";
        /// <summary>
        /// The port comes from FreePort when the instance is created, and Url carries it to both
        /// the server and the importer.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/ix-Archive/ix";
        /// <summary>
        /// A new GUID gives every instance its own folder below the temp path.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "DirImporterTest" + Guid.NewGuid().ToString("N"));
        private readonly Process m_server;
        private IXConnIXServicePortIF_2 m_ix;

        public StandInArchive(bool startServer = true)
        {
            Directory.CreateDirectory(Folder);
            if (!startServer)
                return;
            // The server gets the URL, the login and the single extra mask name Invoice as
            // arguments.
            m_server = Start("IndexServer.exe", Url, User, Password, "Invoice");
            // Blocks until the server writes its first line, so no test connects before that.
            m_server.StandardOutput.ReadLine();
            // The rest of standard output is drained in the background, so a full pipe cannot
            // stall the server.
            Task.Run(() => m_server.StandardOutput.ReadToEnd());
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and the listener
            // released.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Process Start(string exe, params string[] args)
        {
            // The program runs from the test output folder through mono, with every argument
            // wrapped in double quotes.
            string arguments = string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) }
                .Concat(args).Select(a => "\"" + a + "\""));
            return Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
        }

        public string FilesFolder { get { return Path.Combine(Folder, "files"); } }

        /// <summary>
        /// Writes a file below the folder "files"
        /// </summary>
        public string WriteFile(string relativePath, string content)
        {
            string path = Path.Combine(FilesFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public MigrationConfig Config()
        {
            return new MigrationConfig()
            {
                IndexServerURL = Url, UserName = User, Password = Password, ParentId = "1",
                Folders = new Folder[] { new Folder(FilesFolder) }
            };
        }

        /// <summary>
        /// Writes config.xml, unless config is null, and runs DirImporter.exe on the folder; returns the exit code, standard output and standard error
        /// </summary>
        public Tuple<int, string, string> Run(MigrationConfig config, params string[] args)
        {
            if (config != null)
                using (Stream stm = File.Create(Path.Combine(Folder, "config.xml")))
                    new XmlSerializer(typeof(MigrationConfig)).Serialize(stm, config);
            // The test folder is the program's first argument, and the action and options follow.
            using (Process process = Start("DirImporter.exe", new[] { Folder }.Concat(args).ToArray()))
            {
                // Standard error is read asynchronously while standard output is read to its end.
                // This way neither pipe can fill up and block the child.
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output, error.Result);
            }
        }

        public IXConnIXServicePortIF_2 Connect()
        {
            // The connection is created on the first call and kept in m_ix for every later one.
            return m_ix ?? (m_ix = new IXConnFactory(Url, "DirImporter.Tests", "1.0").Create(User, Password, "test", "").Ix);
        }

        public Sord[] Children(string parentId)
        {
            FindInfo findInfo = new FindInfo() { findChildren = new FindChildren() { parentId = parentId } };
            // Returns at most 1000 lean entries.
            return Connect().findFirstSords(findInfo, 1000, SordC.mbLean).sords;
        }

        public Sord Entry(string objId)
        {
            // Reads the entry without locking it.
            return Connect().checkoutSord(objId, EditInfoC.mbSordLean, LockC.NO).sord;
        }

        /// <summary>
        /// The versions of a document, the newest first, each with its content
        /// </summary>
        public Tuple<string, string>[] Versions(string objId)
        {
            // Each version's content is downloaded from the URL the server gives for it.
            using (WebClient client = new WebClient())
                return Connect().checkoutDoc(objId, null, EditInfoC.mbDocument, LockC.NO).document.docs
                    .Select(v => Tuple.Create(v.version, client.DownloadString(v.url))).ToArray();
        }

        public void Dispose()
        {
            // m_server is null when no server was started.
            if (m_server != null)
                m_server.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
