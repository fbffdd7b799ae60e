/*
 * Loads one text table per language on first use and caches it. A key is looked up in the current
 * language, then in "cs", and otherwise the key itself is returned. GetLang works out the language
 * again on every call, from the InitAddon value or from the config.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelroBex
{
    // Texts from lang/<code>.txt beside MelroBex.dll: "key=value" lines, "\n" in a value is a line break.
    public static class LocalizationManager
    {
        public class Language
        {
            public string iShortCode;
        }

        internal static string iForced;
        /// <summary>
        /// The cache also holds empty tables for missing files, so each language file is read at
        /// most once per process. The lock guards the cache against concurrent callers.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> iTexts = new Dictionary<string, Dictionary<string, string>>();

        // the language set by InitAddon, else "lang" of the Addon's config, else cs
        public static Language GetLang(Config aConfig = null)
        {
            string code = iForced;
            if (string.IsNullOrEmpty(code))
                code = new Config().GetProperty("lang");
            // The code is lowercased, e.g. config "EN" gives "en" and the table lang/en.txt.
            return new Language { iShortCode = string.IsNullOrEmpty(code) ? "cs" : code.ToLowerInvariant() };
        }

        public static string GetString(string aKey) => GetString(aKey, '\n');

        // aLineBreak replaces the "\n" marks of the text
        public static string GetString(string aKey, char aLineBreak)
        {
            string text;
            // A key missing from both tables comes back unchanged, so untranslated keys show as
            // their names.
            if (!Texts(GetLang().iShortCode).TryGetValue(aKey, out text) && !Texts("cs").TryGetValue(aKey, out text))
                return aKey;
            // The search text is the two characters backslash and n as written in the file.
            return text.Replace("\\n", aLineBreak.ToString());
        }

        private static Dictionary<string, string> Texts(string aCode)
        {
            lock (iTexts)
            {
                Dictionary<string, string> texts;
                if (iTexts.TryGetValue(aCode, out texts))
                    return texts;
                texts = new Dictionary<string, string>();
                string file = Path.Combine(Path.GetDirectoryName(typeof(LocalizationManager).Assembly.Location), "lang", aCode + ".txt");
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        int eq = line.IndexOf('=');
                        // eq > 0 skips lines that start with "=". Keys and values are not trimmed,
                        // and a later line replaces an earlier one with the same key.
                        if (eq > 0)
                            texts[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return iTexts[aCode] = texts;
            }
        }
    }
}
