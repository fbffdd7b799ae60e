/*
 * Looks a key up in the Addon's config file, reading the file again on every call; a missing file
 * or a missing key gives "".
 */
using System;
using System.IO;

namespace MelroBex
{
    // Reads the config.ini the Addon was made with: "key=value" lines.
    public class Config
    {
        internal static string iFile;

        public string GetProperty(string aName)
        {
            if (string.IsNullOrEmpty(iFile) || !File.Exists(iFile))
                return "";
            foreach (string line in File.ReadAllLines(iFile))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                    continue;
                // Keys are compared trimmed and case-insensitively, and the first match wins, e.g.
                // " Lang = EN " gives "EN".
                if (string.Equals(line.Substring(0, eq).Trim(), aName, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }
    }
}
