/*
 * Reads metadata of installed plugin bundles from their PackageContents.xml and starts an external
 * updater process for a downloaded package. GetPlugins lists the bundles under rootDir, which only
 * the string constructor sets. GetPlugin looks a bundle up in the program plugins directory first
 * and then in the application one. Both hand the package file to GetPluginFromPackage.
 * UpdatePlugin takes the updater from settings and builds its command line by the updater's file
 * extension.
 */
namespace acad_bimtools.PluginUpdater
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using MelroBex;

    public class PluginManager
    {
        private const string PACKAGE_XML = "PackageContents.xml";
        /// <summary>
        /// Used only by GetPlugins; with the parameterless constructor it stays null and
        /// Directory.GetDirectories throws there.
        /// </summary>
        private string rootDir;

        public PluginManager()
        {
        }

        public PluginManager(string rootDir)
        {
            this.rootDir = rootDir;
        }


        public void UpdatePlugin(string zipFile)
        {
            Process process = new Process();
            process.StartInfo.FileName = Settings.Instance.UpdaterApp;

            if (!File.Exists(process.StartInfo.FileName))
            {
                throw new FileNotFoundException(LocalizationManager.GetString("STR_PROBLEM_WHILE_UPDATE", '\n') + " (1)");
            }
            else
            {
                FileInfo updaterFileInfo = new FileInfo(Settings.Instance.UpdaterApp);

                // The extension is compared exactly, so only ".zip" and ".exe" are accepted and
                // anything else, including other letter cases, throws.
                switch (updaterFileInfo.Extension)
                {
                    case ".zip":
                        // Arguments for a .zip updater look like "<zipFile>" ACAD <lang>
                        // "<pluginsDir>", with the directory coming from GetPluginsDir; the .exe
                        // form omits it.
                        process.StartInfo.Arguments = string.Format("\"{0}\" {1} {2} \"{3}\"", zipFile, "ACAD", App.lang, GetPluginsDir());
                        break;

                    case ".exe":
                        process.StartInfo.Arguments = string.Format("\"{0}\" {1} {2}", zipFile, "ACAD", App.lang);
                        break;

                    default:
                        throw new FileFormatException(LocalizationManager.GetString("STR_PROBLEM_WHILE_UPDATE", '\n') + " (2)");
                }
            }

            process.StartInfo.RedirectStandardOutput = true;
            // Redirecting output requires UseShellExecute to be false; CreateNoWindow keeps a
            // console from appearing.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;

            // The method returns once the updater has started and doesn't wait for it to exit.
            process.Start();
            // The output is read (and dropped) so that the updater never blocks on a full pipe.
            process.BeginOutputReadLine();
        }

        public IEnumerable<Plugin> GetPlugins()
        {
            // Only top-level *.bundle folders are searched, and since this is an iterator the
            // search runs when the result is first enumerated.
            string[] directories = Directory.GetDirectories(rootDir, "*.bundle", SearchOption.TopDirectoryOnly);
            foreach (string directory in directories)
            {
                string xmlPackageFile = directory + "\\" + PACKAGE_XML;
                if (File.Exists(xmlPackageFile))
                {
                    // A package file without an ApplicationPackage element yields null here.
                    yield return GetPluginFromPackage(xmlPackageFile);
                }
            }
        }

        /// <summary>
        /// Gets the plugins dir.
        /// </summary>
        /// <returns>Gets the plugins dir.</returns>
        private string GetPluginsDir()
        {
            // The program directory is chosen only when this add-in's own bundle (PluginDir) has
            // its package file there; the paths are joined by plain concatenation.
            if (File.Exists(Settings.Instance.PluginsProgramDir + Settings.Instance.PluginDir + "\\" + PACKAGE_XML))
                return Settings.Instance.PluginsProgramDir;

            return Settings.Instance.PluginsAppDir;
        }

        /// <summary>
        /// Gets the plugin.
        /// </summary>
        /// <param name="bundleName">Name of the bundle.</param>
        /// <returns>Gets the plugin.</returns>
        public Plugin GetPlugin(string bundleName)
        {
            Plugin result = null;
            string xmlPackageFileInProgramDir = Settings.Instance.PluginsProgramDir + bundleName + "\\" + PACKAGE_XML;
            string xmlPackageFileInAppDir = Settings.Instance.PluginsAppDir + bundleName + "\\" + PACKAGE_XML;
            // When the bundle exists in both directories the program directory wins; when it is in
            // neither, null is returned.
            if (File.Exists(xmlPackageFileInProgramDir))
            {
                return GetPluginFromPackage(xmlPackageFileInProgramDir);
            }
            else if (File.Exists(xmlPackageFileInAppDir))
            {
                return GetPluginFromPackage(xmlPackageFileInAppDir);
            }
            return result;
        }

        /// <summary>
        /// Gets the plugin from package.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Gets the plugin from package.</returns>
        private Plugin GetPluginFromPackage(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                while (reader.Read())
                {
                    // The first node named ApplicationPackage supplies all fields; attributes it
                    // lacks come back as null from GetAttribute.
                    if (reader.Name == "ApplicationPackage")
                    {
                        Plugin plugin = new Plugin();
                        plugin.AppVersion = reader.GetAttribute("AppVersion");
                        plugin.AutodeskProduct = reader.GetAttribute("AutodeskProduct");
                        plugin.Author = reader.GetAttribute("Author");
                        plugin.Name = reader.GetAttribute("Name");
                        plugin.ProductCode = reader.GetAttribute("ProductCode");
                        plugin.UpgradeCode = reader.GetAttribute("UpgradeCode");
                        plugin.XmlFile = fileName;
                        return plugin;
                    }
                }
            }

            return null;
        }
    }
}
