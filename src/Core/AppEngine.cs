using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Belveza.FileImporter4ELO.Core
{
    /// <summary>
    /// Contains logic related to the actual functionality of the DirImporter (= "App Engine") which can be accessed from both 
    /// initial DirImporter.exe (inital startup exe with Console or GUI mode) or from other services (e.g. Background Service)
    /// </summary>
    public static class AppEngine
    {
        /// <summary>
        /// The path of the DirImporter initial startup *.exe file, if allowed to run with .dll extension, the extension will be changed to .exe instead.
        /// </summary>
        public static string OwnExeFile
        {
            get
            {
                string sExeFile = Assembly.GetEntryAssembly().Location;
                sExeFile = sExeFile.Replace(".dll", ".exe"); // If no production run (e.g. via *.dll), modify to *.exe instead
                return sExeFile;
            }
        }

        /// <summary>
        /// The path of the DirImporter Runner File (*.exe)
        /// </summary>
        public static string RunnerExeFile
        {
            get
            {
                string sOwnExeFile = OwnExeFile;
                string sExeFileDir = Path.GetDirectoryName(sOwnExeFile);


                string sRunnerLocation = Path.Combine(sExeFileDir, "Runner");
                string sRunnerExePath = Path.Combine(sRunnerLocation, Path.GetFileNameWithoutExtension(sOwnExeFile) + ".Runner.exe");




                return sRunnerExePath;
            }
        }
    }
}
