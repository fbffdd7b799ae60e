// Stand-in for the maker's updater (solveria-updater.exe): unpacks a plug-in package into the plug-in folder.
using System;
using System.IO;
using System.IO.Compression;

static class Updater
{
    // Arguments as PluginManager.UpdatePlugin passes them: <package.zip> ACAD <lang>. The zip holds the bundle's
    // contents; the plug-in (bundle) folder is the one above this program's folder (<root>/<bin>/).
    static int Main(string[] args)
    {
        if (args.Length < 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: solveria-updater <package.zip> ACAD <lang>");
            return 1;
        }
        // The host may start this program by a path with backslashes (Mono maps them with MONO_IOMAP=all).
        string self = typeof(Updater).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
        string root = Path.GetDirectoryName(Path.GetDirectoryName(self));
        using (ZipArchive zip = ZipFile.OpenRead(args[0]))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string path = Path.Combine(root, entry.FullName.Replace('\\', '/'));
                if (entry.Name.Length == 0)
                {
                    Directory.CreateDirectory(path);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, true);
            }
        }
        Console.WriteLine("updated " + root);
        return 0;
    }
}
