using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;
using System.Reflection;

namespace Belveza.FileImporter4ELO.Core
{
    public class Log4NetUtils
    {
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
        /// Configures logging file output
        /// IMPORTANT:
        /// Log4Net will try loading a configuration file named filename specified with the extension .log4net,
        /// therefore we specifiy the name of the *.log4net file after the *.exe logfile name.
        /// e.g. 
        /// DirImporter.exe --> DirImporter.exe.log4net
        /// AppLogger.exe   --> AppLogger.exe.log4net
        /// </summary>
        public static void installLog4NetLoggers()
        {
            string sFile = OwnExeFile + ".log4net";
            XmlConfigurator.ConfigureAndWatch(new FileInfo(sFile));    
        }

        public static void installLog4NetConsoleLogger()
        {
            ConsoleAppender appender = new ConsoleAppender();
            appender.Layout = new PatternLayout(@"%d [%t] %-5p %c - %m%n");
            BasicConfigurator.Configure(appender);
        }

      
    }
}
