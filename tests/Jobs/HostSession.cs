using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace acad_bimtools.Tests.Jobs
{
    /// <summary>
    /// Runs the host program with the plug-in as a user would: commands and answers on standard input,
    /// messages read from standard output. Each session has its own support, settings and files folders.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        internal static readonly string Bin = Path.GetDirectoryName(typeof(HostSession).Assembly.Location);
        private static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SolveRia", "GSCAD", Environment.UserName, "config.ini");
        private readonly string savedConfig;

        internal string Dir { get; } = Path.Combine(Path.GetTempPath(), "bimtools-" + Guid.NewGuid().ToString("N"));
        internal string Support => Path.Combine(Dir, "support");
        internal string FilesDir => Path.Combine(Dir, "config", "SolveRia Tools", "Files");

        internal HostSession(string config = "lang=cs\n")
        {
            Directory.CreateDirectory(Support);
            savedConfig = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            Config(config);
        }

        internal void Config(string config) => File.WriteAllText(ConfigFile, config);

        internal string Path2(string name) => Path.Combine(Dir, name);

        internal string Run(string input, string drawing = null, string extraArgs = "", string bin = null)
        {
            bin = bin ?? Bin;
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "NordaRiaHost.exe")}\" --plugin \"{Path.Combine(bin, "acad_bimtools.dll")}\" --support \"{Support}\" --wait 3 {extraArgs} {(drawing == null ? "" : "\"" + drawing + "\"")}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Dir, "config");
            using (Process host = Process.Start(info))
            {
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.Write(input.Replace("\r\n", "\n"));
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                if (!host.WaitForExit(120000))
                    host.Kill();
                return output + error.Result;
            }
        }

        internal JObject Drawing(string path) => JObject.Parse(File.ReadAllText(path));

        public void Dispose()
        {
            if (savedConfig == null)
                File.Delete(ConfigFile);
            else
                File.WriteAllText(ConfigFile, savedConfig);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
