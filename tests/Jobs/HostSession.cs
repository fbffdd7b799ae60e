/*
 * Runs the plug-in's host under Mono as a child process, sends it a command script on standard
 * input and returns everything it wrote to standard output and standard error. Each session
 * creates a temporary folder and points the host's support, XDG config and XDG data locations into
 * it. The per-user config.ini is outside that folder, so the constructor saves its text and
 * Dispose restores or deletes it. Run sends the whole script at once, while Talk types one line at
 * a time and can wait for output or run steps. StartCatalogue and Package launch a catalogue
 * server process and fill the folder it serves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace acad_bimtools.Tests.Jobs
{
    /// <summary>
    /// Runs the host program with the plug-in as a user would: commands and answers on standard input,
    /// messages read from standard output. Each session has its own support, settings and files folders.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly; the host executable, the plug-in DLL and the catalogue
        /// server are all started from here unless Run gets another folder.
        /// </summary>
        internal static readonly string Bin = Path.GetDirectoryName(typeof(HostSession).Assembly.Location);
        /// <summary>
        /// This path does not depend on Dir, so every session of the same user reads and writes the
        /// same file.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SolveRia", "GSCAD", Environment.UserName, "config.ini");
        /// <summary>
        /// Null means config.ini did not exist before the session, and Dispose then deletes it
        /// instead of restoring it.
        /// </summary>
        private readonly string savedConfig;

        /// <summary>
        /// Evaluated once when the session is built, so the path stays fixed for the session. The
        /// "N" format gives 32 hex digits without dashes. Support and FilesDir are recomputed from
        /// it on each read.
        /// </summary>
        internal string Dir { get; } = Path.Combine(Path.GetTempPath(), "bimtools-" + Guid.NewGuid().ToString("N"));
        internal string Support => Path.Combine(Dir, "support");
        /// <summary>
        /// This sits under the folder that HostStartInfo passes as XDG_CONFIG_HOME.
        /// </summary>
        internal string FilesDir => Path.Combine(Dir, "config", "SolveRia Tools", "Files");

        /// <summary>
        /// Creating Support also creates Dir, which the host later uses as its working directory.
        /// The old config.ini must be read before Config overwrites it, or it could not be
        /// restored.
        /// </summary>
        internal HostSession(string config = "lang=cs\n")
        {
            Directory.CreateDirectory(Support);
            savedConfig = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            Config(config);
        }

        /// <summary>
        /// Replaces the whole file, which drops any catalogue line written earlier by
        /// StartCatalogue.
        /// </summary>
        internal void Config(string config) => File.WriteAllText(ConfigFile, config);

        internal string Path2(string name) => Path.Combine(Dir, name);

        /// <summary>
        /// CRLF is turned into LF, and stdin is closed so the host sees end of input. Stdout is
        /// read to its end before the 120 s wait, so the timeout only starts once stdout has
        /// closed.
        /// </summary>
        internal string Run(string input, string drawing = null, string extraArgs = "", string bin = null)
        {
            ProcessStartInfo info = HostStartInfo(drawing, extraArgs, bin ?? Bin);
            using (Process host = Process.Start(info))
            {
                // Stderr is drained in the background from the start, so the host cannot block on
                // a full stderr pipe while this thread waits on stdout.
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.Write(input.Replace("\r\n", "\n"));
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                if (!host.WaitForExit(120000))
                    host.Kill();
                // Result blocks until stderr is closed, so all of stderr is appended after stdout.
                return output + error.Result;
            }
        }

        private ProcessStartInfo HostStartInfo(string drawing, string extraArgs, string bin)
        {
            // extraArgs is inserted unquoted, so it can carry several options. The drawing path is
            // quoted and left out when null.
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "NordaRiaHost.exe")}\" --plugin \"{Path.Combine(bin, "acad_bimtools.dll")}\" --support \"{Support}\" --wait 3 {extraArgs} {(drawing == null ? "" : "\"" + drawing + "\"")}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir,
            };
            // Makes Mono ignore case and backslash differences in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Dir, "config");
            // Keeps the host's settings inside the session folder, so sessions do not affect each
            // other.
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Dir, "data"); // Mono keeps Properties.Settings (user.config) there
            return info;
        }

        /// <summary>
        /// Expects the saved drawing file to contain JSON text.
        /// </summary>
        internal JObject Drawing(string path) => JObject.Parse(File.ReadAllText(path));

        private Process catalogue;
        /// <summary>
        /// Appended on the process's output event thread and read by test threads, so every access
        /// locks it.
        /// </summary>
        private readonly StringBuilder catalogueLog = new StringBuilder();

        internal string CatalogueDir => Path.Combine(Dir, "catalogue");

        /// <summary>The requests the catalogue stand-in has seen.</summary>
        internal string CatalogueLog { get { lock (catalogueLog) return catalogueLog.ToString(); } }

        /// <summary>(Re)starts the catalogue stand-in on a free port serving CatalogueDir ("--user U --password W") and points config.ini at it.</summary>
        internal void StartCatalogue(string args = "")
        {
            // Stops any earlier server, so each session runs at most one.
            StopCatalogue();
            // Port 0 lets the operating system choose a free loopback port, which is read back and
            // then released for the server to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(CatalogueDir);
            catalogue = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "CatalogueServer.exe")}\" --port {port} --folder \"{CatalogueDir}\" {args}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            catalogue.OutputDataReceived += (s, e) => { lock (catalogueLog) catalogueLog.AppendLine(e.Data); };
            catalogue.BeginOutputReadLine();
            // Waits up to 500 × 20 ms = 10 s for the server's output to contain ":port/", then
            // continues either way.
            for (int i = 0; i < 500 && !CatalogueLog.Contains(":" + port + "/"); i++)
                Thread.Sleep(20);
            File.WriteAllText(ConfigFile, Regex.Replace(File.ReadAllText(ConfigFile), "(?m)^catalogue=.*\n", "") + $"catalogue=http://127.0.0.1:{port}\n");
        }

        private void StopCatalogue()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited; that
                // case is ignored. With no server started, both calls do nothing.
                catalogue?.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            catalogue?.WaitForExit(5000);
        }

        /// <summary>Makes the tool's package: a zip of the files (text or bytes), alone in the tool's catalogue folder.</summary>
        internal void Package(string tool, params (string Name, object Content)[] files)
        {
            // Deleting the old folder leaves the new zip as its only file.
            string dir = Path.Combine(CatalogueDir, tool);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            using (var zip = new ZipArchive(File.Create(Path.Combine(dir, tool + ".zip")), ZipArchiveMode.Create))
                foreach (var file in files)
                    using (Stream entry = zip.CreateEntry(file.Name).Open())
                    {
                        // A byte array is written unchanged. Any other content is cast to string
                        // and written as UTF-8, so a value of another type throws
                        // InvalidCastException.
                        byte[] bytes = file.Content as byte[] ?? Encoding.UTF8.GetBytes((string)file.Content);
                        entry.Write(bytes, 0, bytes.Length);
                    }
        }

        /// <summary>
        /// Like Run, but typed line by line: "?text" waits (a minute at most) until the output since the last line typed
        /// holds text, "!" runs the next of steps.
        /// </summary>
        internal string Talk(string script, string drawing = null, params Action[] steps)
        {
            // Always uses Bin and passes no extra arguments.
            ProcessStartInfo info = HostStartInfo(drawing, "", Bin);
            var output = new StringBuilder();
            using (Process host = Process.Start(info))
            {
                var error = host.StandardError.ReadToEndAsync();
                // Reads stdout in 4096-character chunks on its own thread, so output grows while
                // the script runs. Read returns 0 at end of stream, which ends the thread.
                var reader = new Thread(() =>
                {
                    char[] buffer = new char[4096];
                    for (int n; (n = host.StandardOutput.Read(buffer, 0, buffer.Length)) > 0; )
                        lock (output) output.Append(buffer, 0, n);
                });
                reader.Start();
                // from is the output length when the last line was typed; step indexes the next
                // action in steps.
                int from = 0, step = 0;
                // Trailing newlines are trimmed so no extra empty line is sent. Empty lines in the
                // middle are still sent, and the host receives them as Enter.
                foreach (string line in script.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                {
                    // Waits up to 3000 × 20 ms = 60 s, searching only the output since the last
                    // typed line. On timeout the script continues without failing.
                    if (line.StartsWith("?"))
                        for (int i = 0; i < 3000 && !Since(output, from).Contains(line.Substring(1)); i++)
                            Thread.Sleep(20);
                    else if (line == "!")
                        steps[step++]();
                    else
                    {
                        // from is taken before writing, so a reply to this line counts as output
                        // since this line.
                        lock (output) from = output.Length;
                        host.StandardInput.Write(line + "\n");
                        host.StandardInput.Flush();
                    }
                }
                host.StandardInput.Close();
                if (!host.WaitForExit(120000))
                    host.Kill();
                // Joining after exit means the reader has appended all output before the result is
                // built.
                reader.Join();
                return output + error.Result;
            }
        }

        /// <summary>A step that waits (half a minute at most) until the condition holds.</summary>
        internal static Action Until(Func<bool> condition) => () =>
        {
            // Polls every 100 ms up to 300 times (30 s), then returns whether or not the condition
            // holds.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
        };

        private static string Since(StringBuilder output, int from)
        {
            // Locks because the reader thread may be appending at the same time.
            lock (output) return output.ToString(from, output.Length - from);
        }

        public void Dispose()
        {
            // The server is stopped first because it serves files from inside Dir. An IOException
            // while deleting Dir is ignored.
            StopCatalogue();
            if (savedConfig == null)
                File.Delete(ConfigFile);
            else
                File.WriteAllText(ConfigFile, savedConfig);
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
