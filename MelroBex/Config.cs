using System;
using System.IO;

namespace MelroBex
{
    // Reads the config.ini the Addon was made with: "key=value" lines; [sections], ';' and '#' lines are skipped.
    public class Config
    {
        internal static string File;

        public string GetProperty(string aName)
        {
            if (string.IsNullOrEmpty(File) || !System.IO.File.Exists(File))
                return "";
            foreach (string line in System.IO.File.ReadAllLines(File))
            {
                int eq = line.IndexOf('=');
                string t = line.TrimStart();
                if (eq < 0 || t.StartsWith(";") || t.StartsWith("#") || t.StartsWith("["))
                    continue;
                if (string.Equals(line.Substring(0, eq).Trim(), aName, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }
    }
}
