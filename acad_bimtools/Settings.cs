/*
 * Holds one shared Settings instance that gives fixed version strings and builds folder paths from
 * three sources: the roaming application data folder, the folder of the running assembly and the
 * CAD's ROAMABLEROOTPREFIX variable. The instance is created the first time Instance is read.
 * FilesDir, HatchDir and CookiesDir create their folder when it is missing, so reading them can
 * write to disk. Each folder path ends with a backslash, so callers can append file names
 * directly.
 */
using NordaRia.ApplicationServices;
using System.IO;

namespace acad_bimtools {
    public class Settings {
        private static Settings instance;
        public static Settings Instance {
            get {
                // Lazy creation, and with the constructor private this getter is the only way to
                // get an instance.
                if (instance == null) {
                    instance = new Settings();
                }
                return instance;
            }
        }

        private Settings() { }

        public string LangVersion {
            get;
            set;
        }

        public string PluginVersion {
            get {
                return "1.0";
            }
        }

        public string DefaultFont {
            get {
                return "Tahoma";
            }
        }

        private string locale;

        /// <summary>
        /// Roaming application data plus "SolveRia Tools\", so the path ends in \Roaming\SolveRia
        /// Tools\; FilesDir and CookiesDir build on it.
        /// </summary>
        private string RootResourcesDir {
            get {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\SolveRia Tools\\";
            }
        }

        public string CurrentAssembly {
            get {
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
        }

        public string CurrentAssemblyDir {
            get {
                return Path.GetDirectoryName(CurrentAssembly) + "\\";
            }
        }

        public string FilesDir {
            get {
                var dir = RootResourcesDir + "Files\\";

                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                return dir;
            }
        }

        public string HatchDir {
            get {
                // The system variable's value gets \Support\ appended, and the folder is created
                // if it is absent before the path is returned.
                var dir = (Application.GetSystemVariable("ROAMABLEROOTPREFIX")).ToString() + "\\Support\\";

                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                return dir;
            }
        }

        /// <summary>
        /// Locale id 1029 gives cs-CZ, and any other id gives en-US.
        /// </summary>
        public void SetZwLocale(int localeId) {
            if (localeId == 1029) {
                locale = "cs-CZ";
            }
            else {
                locale = "en-US";
            }
        }

        public string BlocksDir {
            get {
                return Path.GetFullPath(Path.Combine(CurrentAssemblyDir, @"..\Blocks\"));
            }
        }

        public string CookiesDir {
            get {
                var dir = RootResourcesDir + @"Cookies\gscad\";

                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                return dir;
            }
        }

        /// <summary>
        /// GetFullPath resolves the .. step. With the assembly in C:\Tools\Bin\ this gives
        /// C:\Tools\Resources\, a sibling of the assembly folder; BlocksDir works the same way.
        /// </summary>
        public string ResourcesDir {
            get {
                return Path.GetFullPath(Path.Combine(CurrentAssemblyDir, @"..\Resources\"));
            }
        }

        public string PluginsAppDir {
            get {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Autodesk\ApplicationPlugins\";
            }
        }

        public string PluginsProgramDir {
            get {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Autodesk\ApplicationPlugins\";
            }
        }

        public string UpdaterApp {
            get {
                return CurrentAssemblyDir + "solveria-updater.exe";
            }
        }

        public string PluginDir {
            get {
                return "solveria-acad-tools.bundle";
            }
        }

        public string getCuixFile(string lang) {
            // ToUpper covers the whole file name, e.g. "cs" gives "SOLVERIA_V2_CS.CUIX"; the
            // directory part keeps its case.
            return ResourcesDir + string.Format("solveria_v2_{0}.cuix", lang).ToUpper();
        }

        public string Version => "2025";

    }
}
