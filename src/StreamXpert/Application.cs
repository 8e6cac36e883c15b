/*
 * Finds the StreamXpert executable at one of two fixed install paths and starts whichever exists,
 * and gives the path of its configuration file under the all-users documents folder.
 */
using System.Diagnostics;
using System.IO;

namespace StreamXpert
{
    class Application
    {
        public static string Path
        {
            get
            {
                return @"C:\Program Files\GarleRio\StreamXpert\StreamXpert.exe";
            }
        }

        public static string Pathx86
        {
            get
            {
                return @"C:\Program Files (x86)\DekTec\StreamXpert\StreamXpert.exe";
            }
        }

        public static string ConfigPath
        {
            get
            {
                string commonDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
                // The config file path is built under CommonDocuments and does not have to exist
                // yet.
                return string.Format(@"{0}\DekTec\StreamXpert\StreamXpert.sxc", commonDocuments);
            }
        }

        public static bool IsInstalled
        {
            get
            {
                return File.Exists(Path) || File.Exists(Pathx86);
            }
        }

        public static Process Start()
        {
            // Path is tried before Pathx86, so when both exist the first one is started.
            if (File.Exists(Path))
            {
                return Process.Start(Path);
            }
            else if (File.Exists(Pathx86))
            {
                return Process.Start(Pathx86);
            }
            // Null means neither executable exists, so callers must check before using the
            // process.
            return null;
        }
    }
}
