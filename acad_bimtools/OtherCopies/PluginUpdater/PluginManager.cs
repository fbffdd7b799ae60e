/*
 * Finds installed plugin bundles by reading each bundle's PackageContents.xml and launches an
 * external updater process with a downloaded zip. Bundle directories come either from a root
 * directory given at construction or from the program and application plugin folders in Settings.
 */
using acad_bimtools.PluginUpdater;
using MelroBex;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace acad_bimtools.PluginUpdater
{
    public class PluginManager
    {
        private const string PACKAGE_XML = "PackageContents.xml";

        private string rootDir;

        public PluginManager()
        {
        }

        public PluginManager(string rootDir)
        {
            this.rootDir = rootDir;
        }

        /// <summary>
        /// The updater path comes from Settings and must exist. Its extension picks the argument
        /// form: a .zip updater also receives the plugins directory, an .exe updater does not, and
        /// any other extension throws. For example, with zipFile a.zip and App.lang "en", the .exe
        /// form is "a.zip" ACAD en, with a.zip in quotes. The updater is started without waiting
        /// for it to exit.
        /// </summary>
        public void UpdatePlugin(string zipFile)
        {
            Process process = new Process();
            process.StartInfo.FileName = Settings.Instance.UpdaterApp;
            if (!File.Exists(process.StartInfo.FileName)) throw new FileNotFoundException($"{LocalizationManager.GetString("STR_PROBLEM_WHILE_UPDATE", '\n')} (1)");
            FileInfo updaterFileInfo = new FileInfo(Settings.Instance.UpdaterApp);
            if (updaterFileInfo.Extension == ".zip")
            {
                process.StartInfo.Arguments = string.Format("\"{0}\" {1} {2} \"{3}\"", zipFile, "ACAD", App.lang, GetPluginsDir());
            }
            else if (updaterFileInfo.Extension == ".exe")
            {
                process.StartInfo.Arguments = string.Format("\"{0}\" {1} {2}", zipFile, "ACAD", App.lang);
            }
            else throw new FileFormatException($"{LocalizationManager.GetString("STR_PROBLEM_WHILE_UPDATE", '\n')} (2)");

            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // The output is read (and dropped) so that the updater never blocks on a full pipe.
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// Works lazily through yield. It scans only the top level of rootDir for folders ending in
        /// .bundle that contain a package file. rootDir must have been set by the one-argument
        /// constructor. A package without an ApplicationPackage element yields a null entry.
        /// </summary>
        public IEnumerable<Plugin> GetPlugins()
        {
            string[] dirs = Directory.GetDirectories(rootDir, "*.bundle", SearchOption.TopDirectoryOnly);

            foreach (string dir in dirs)
            {
                string packageFile = $"{dir}\\{PACKAGE_XML}";
                if (File.Exists(packageFile))
                {
                    yield return GetPluginFromPackage(packageFile);
                }
            }
        }

        private string GetPluginsDir()
        {
            // Paths are joined by plain concatenation, so the Settings directory values must
            // already end with a separator.
            string path = Settings.Instance.PluginsProgramDir + Settings.Instance.PluginDir+ $"\\{PACKAGE_XML}";
            // The program directory is chosen when this plugin's own package is found there.
            // Otherwise the application directory is used.
            if (File.Exists(path))
            {
                return Settings.Instance.PluginsProgramDir;
            }
            else
            {
                return Settings.Instance.PluginsAppDir;
            }
        }

        /// <summary>
        /// Looks in the program directory first, so a bundle present in both places is read from
        /// there. Returns null when neither package file exists.
        /// </summary>
        public Plugin GetPlugin(string bundleName)
        {
            Plugin plugin = null;
            string xmlPackageFileInProgramDir = Settings.Instance.PluginsProgramDir + bundleName + $"\\{PACKAGE_XML}";
            string xmlPackageFileInAppDir = Settings.Instance.PluginsAppDir + bundleName + $"\\{PACKAGE_XML}";

            if (File.Exists(xmlPackageFileInProgramDir))
            {
                return GetPluginFromPackage(xmlPackageFileInProgramDir);
            }
            else if (File.Exists(xmlPackageFileInAppDir))
            {
                return GetPluginFromPackage(xmlPackageFileInAppDir);
            }

            return plugin;
        }

        private Plugin GetPluginFromPackage(string fileName)
        {
            using (XmlReader xmlReader = XmlReader.Create(fileName))
            {
                while (xmlReader.Read())
                {
                    // Takes the first node named ApplicationPackage. Any attribute missing on it
                    // comes back as null from GetAttribute. If no such node exists, the method
                    // returns null.
                    if (xmlReader.Name == "ApplicationPackage")
                    {
                        Plugin plugin = new Plugin();
                        plugin.AppVersion = xmlReader.GetAttribute("AppVersion");
                        plugin.AutodeskProduct = xmlReader.GetAttribute("AutodeskProduct");
                        plugin.Author = xmlReader.GetAttribute("Author");
                        plugin.Name = xmlReader.GetAttribute("Name");
                        plugin.ProductCode = xmlReader.GetAttribute("ProductCode");
                        plugin.UpgradeCode = xmlReader.GetAttribute("UpgradeCode");
                        plugin.XmlFile = fileName;
                        return plugin;
                    }
                }
            }
            return null;
        }
    }
}
