/*
 * Exercises PluginManager against a throwaway plug-ins folder that InTempAppData creates by
 * pointing XDG_CONFIG_HOME at a temp directory and restoring it afterwards. Bundle writes *.bundle
 * folders with or without a PackageContents.xml. With those in place, the tests list plug-ins,
 * look them up by folder, and read manifest fields. The update test builds a zip, hands it to
 * UpdatePlugin, and polls for the unpacked file. The error test moves the updater program aside.
 * Both change process-wide state, so the collection runs without parallelism.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using acad_bimtools.PluginUpdater;
using Xunit;

namespace acad_bimtools.Tests.PluginUpdater
{
    // Tests that change process-wide state (environment, files beside the plug-in) run alone.
    [CollectionDefinition("ProcessState", DisableParallelization = true)]
    public class ProcessStateCollection { }

    [Collection("ProcessState")]
    public class PluginManagerTests
    {
        /// <summary>
        /// AppVersion is fixed at 1.2, which the lookup test checks.
        /// </summary>
        private static string Manifest(string name) => "<ApplicationPackage Name=\"" + name + "\" AppVersion=\"1.2\" />";

        private static void Bundle(string root, string folder, string xml)
        {
            Directory.CreateDirectory(Path.Combine(root, folder));
            // A null manifest leaves a bare folder, used to test the branch that skips it.
            if (xml != null)
                File.WriteAllText(Path.Combine(root, folder, "PackageContents.xml"), xml);
        }

        // Runs the test with XDG_CONFIG_HOME (Mono's ApplicationData) on a temp folder; yields the plug-ins folder.
        private static void InTempAppData(Action<string> test)
        {
            // A GUID-based name keeps separate runs from sharing or deleting each other's folders.
            string tmp = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
            string plugins = Path.Combine(tmp, "Autodesk", "ApplicationPlugins");
            // The previous value is kept so the finally block can restore it even when the test
            // fails.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Directory.CreateDirectory(plugins);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", tmp);
            try { test(plugins); }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void ListsFindsAndUpdatesInstalledPlugins() => InTempAppData(plugins =>
        {
            Bundle(plugins, "a.bundle", Manifest("Alpha"));
            Bundle(plugins, "b.bundle", Manifest("Beta"));

            // Listing order is not assumed, so names are sorted before comparing.
            Assert.Equal(new[] { "Alpha", "Beta" }, new PluginManager(plugins).GetPlugins().Select(p => p.Name).OrderBy(n => n));
            // The parameterless constructor is expected to find the same folder through the
            // redirected XDG_CONFIG_HOME.
            Plugin beta = new PluginManager().GetPlugin("b.bundle");
            Assert.Equal(("Beta", "1.2"), (beta.Name, beta.AppVersion));

            // The updater unpacks the package into the plug-in (bundle) folder: the one above the plug-in's bin folder.
            string entry = "pm-" + Guid.NewGuid().ToString("N");
            string zip = Path.Combine(plugins, "update package.zip");
            // The single entry sits under a folder named after entry, so unpacking yields
            // entry/marker.txt.
            using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entry + "/marker.txt").Open()))
                writer.Write("updated");
            // With the assembly in /x/bin, this resolves to /x/<entry>.
            string unpacked = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), "..", entry));
            try
            {
                new PluginManager().UpdatePlugin(zip);
                string marker = Path.Combine(unpacked, "marker.txt");
                // Polls up to 300 times at 100 ms each, about 30 seconds, because the unpacking
                // finishes after UpdatePlugin returns.
                for (int i = 0; i < 300 && !File.Exists(marker); i++)
                    Thread.Sleep(100);
                // The extra pause gives the file time to be fully written before it is read.
                Thread.Sleep(200);
                Assert.Equal("updated", File.ReadAllText(marker));
            }
            finally
            {
                // The unpacked folder lies beside the plug-in, outside the temp tree, so it needs
                // its own cleanup.
                if (Directory.Exists(unpacked))
                    Directory.Delete(unpacked, true);
            }
        });

        [Fact]
        public void ManifestBranches() => InTempAppData(plugins =>
        {
            // The root element is Package, not ApplicationPackage.
            Bundle(plugins, "empty.bundle", "<?xml version=\"1.0\"?><Package Name=\"NoApp\" />");
            Bundle(plugins, "nomanifest.bundle", null);
            // The folder name lacks the .bundle suffix.
            Bundle(plugins, "other", Manifest("NotABundle"));

            // A manifest without ApplicationPackage gives null; folders without a manifest or not *.bundle are skipped.
            Assert.Equal(new Plugin[] { null }, new PluginManager(plugins).GetPlugins().ToArray());
            Assert.Null(new PluginManager().GetPlugin("empty.bundle"));
            Assert.Null(new PluginManager().GetPlugin("nomanifest.bundle"));
        });

        [Fact]
        public void MissingUpdaterGivesItsError()
        {
            // Backslashes are turned into slashes so the configured path works on this file
            // system.
            string updater = Settings.Instance.UpdaterApp.Replace('\\', '/');
            string aside = updater + ".aside";
            // The updater is moved aside so launching it fails; the finally block puts it back.
            File.Move(updater, aside);
            try
            {
                FileNotFoundException error = Assert.Throws<FileNotFoundException>(() => new PluginManager().UpdatePlugin("/nonexistent/update.zip"));
                // The message is expected to end with " (1)".
                Assert.EndsWith(" (1)", error.Message);
            }
            finally
            {
                File.Move(aside, updater);
            }
        }
    }
}
