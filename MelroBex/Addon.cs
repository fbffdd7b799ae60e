using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using MelroBex.Handlers;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
    // The host's side of the catalogue: the catalogue window and the local server its page talks to.
    public abstract class Addon : IDisposable
    {
        /// <summary>
        /// Each name becomes the lowercase last path segment of the catalogue URL, e.g. CADDetails
        /// gives "caddetails".
        /// </summary>
        public enum AddonCommand { SigningTool, Cadastre, CADDetails, Sandwiches, Settings }

        private readonly bool iKeepFiles;
        private readonly bool iLogRequests;
        /// <summary>
        /// How many times Fetch may ask the host for credentials during one download. With 0, the
        /// first 401 or 407 fails the download at once.
        /// </summary>
        private readonly int iMaxAuthAttempts;
        private readonly BTVersion iVersion;
        /// <summary>
        /// Passed on to CreateProgressWindow as the owner of each progress window.
        /// </summary>
        private IntPtr iMainWindow;
        private string iProgram = "";
        private string iBrand = "";
        private bool iShowProgress;
        /// <summary>
        /// A hidden control created on the InitAddon thread. OnUi uses it to run host calls on that
        /// thread.
        /// </summary>
        private Control iSync;
        /// <summary>
        /// The default handler stays in place when InitStatusHandler returns null.
        /// </summary>
        private StatusHandler iStatus = new StatusHandler();
        /// <summary>
        /// Stays null until InitAddon runs; both settings routes then answer with error -3.
        /// </summary>
        private ProjectSettings iSettings;
        /// <summary>
        /// The listener that InitServer started; Dispose closes it.
        /// </summary>
        private HttpListener iListener;
        private Form iWindow;
        private ChromiumWebBrowser iBrowser;
        // credentials for this session by the address they are for (a server's or a proxy's), until refused
        private readonly Dictionary<string, NetworkCredential> iCredentials = new Dictionary<string, NetworkCredential>();

        /// <summary>
        /// Stays 0 until InitServer finds a free port. It goes into the page URL so the page knows
        /// where to call back.
        /// </summary>
        public int Port { get; private set; }

        protected Addon(bool aKeepFiles, bool aLogRequests, int aMaxAuthAttempts, BTVersion aVersion, string aConfigFile)
        {
            iKeepFiles = aKeepFiles;
            iLogRequests = aLogRequests;
            iMaxAuthAttempts = aMaxAuthAttempts;
            iVersion = aVersion;
            // The field is static, so every Config read and LocalizationManager use this path; a
            // second Addon replaces it for all of them.
            Config.iFile = aConfigFile;
        }

        // Called on the host's UI thread: the overridables run on it.
        public void InitAddon(IntPtr aMainWindow, string aProgram, string aBrand, string aLanguage, bool aShowProgress)
        {
            iMainWindow = aMainWindow;
            iProgram = aProgram ?? "";
            iBrand = aBrand ?? "";
            // A null or empty value makes GetLang fall back to the "lang" key of the config.
            LocalizationManager.iForced = aLanguage;
            iShowProgress = aShowProgress;
            iSync = new Control();
            // Creating the handle now, on this thread, binds the control to it, so that Invoke
            // from server threads later runs the action here.
            iSync.CreateControl();
            // The host may supply its own handler; null keeps the default created with the field.
            iStatus = InitStatusHandler() ?? iStatus;
            iSettings = CreateProjectSettings();
        }

        // Listens on http://127.0.0.1:<port>/, taking the first free of aCount ports from aPort.
        public void InitServer(int aPort, int aCount)
        {
            // For example, aPort 8080 with aCount 3 tries 8080, 8081 and 8082 in turn.
            for (int port = aPort; port < aPort + aCount; port++)
            {
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    // Start throws when the port is taken or the prefix cannot be registered; the
                    // listener is then closed and the next port is tried.
                    listener.Start();
                }
                catch (Exception)
                {
                    listener.Close();
                    continue;
                }
                iListener = listener;
                Port = port;
                // A background thread, so the server does not keep the process alive.
                new Thread(Serve) { IsBackground = true }.Start(listener);
                return;
            }
            // Reached at once when aCount is 0 or less; otherwise the message names the range
            // tried, e.g. "8080..8082".
            throw new InvalidOperationException("No free port in " + aPort + ".." + (aPort + aCount - 1));
        }

        public void ExecuteAddonCommand(AddonCommand aCommand)
        {
            // With "catalogue" set to "<base>/" and Sandwiches on port 8080, this gives
            // "<base>/sandwiches?port=8080". A missing key gives "/sandwiches?port=8080".
            string url = new Config().GetProperty("catalogue").TrimEnd('/') + "/" + aCommand.ToString().ToLowerInvariant() + "?port=" + Port;
            // One window is reused while it is open; after the user closes it, IsDisposed is true
            // and a new window is built.
            if (iWindow == null || iWindow.IsDisposed)
            {
                iWindow = new Form { Text = LocalizationManager.GetString("CatalogueTitle"), Width = 1000, Height = 700 };
                iBrowser = new ChromiumWebBrowser { Dock = DockStyle.Fill };
                iWindow.Controls.Add(iBrowser);
                iWindow.Show();
            }
            // Loads the URL even into a reused window, so each command shows its own page.
            iBrowser.Load(url);
            iWindow.Activate();
        }

        // The active drawing changed: the open page loads again for it.
        public void ProjectOpened()
        {
            // Does nothing while no catalogue window is open.
            if (iWindow != null && !iWindow.IsDisposed)
                iBrowser.Reload();
        }

        public void CloseCefWindow()
        {
            if (iWindow != null && !iWindow.IsDisposed)
                iWindow.Close();
            // Cleared so that the next ExecuteAddonCommand builds a fresh window.
            iWindow = null;
        }

        public void Dispose()
        {
            // The field is taken and cleared first, so a second Dispose does nothing. Closing
            // makes GetContext throw, which ends the Serve loop.
            HttpListener listener = iListener;
            iListener = null;
            if (listener != null)
                listener.Close();
        }

        protected abstract StatusHandler InitStatusHandler();
        protected abstract ProjectSettings CreateProjectSettings();
        protected abstract ProgressWindow CreateProgressWindow(IntPtr mainWindow);
        /// <summary>
        /// Must complete the callback. Unless iKeepFiles is set, the folder is deleted as soon as
        /// this method returns, so the files must be used before then.
        /// </summary>
        protected abstract void ProcessFilesOfDirectory(string aPath, StringCompletedCallback callback);
        /// <summary>
        /// Must complete the callback before returning, with the user name first and the password
        /// second. Otherwise Fetch stops with ErrNoCredentials. aLastError receives the HTTP
        /// status, 401 or 407.
        /// </summary>
        protected abstract void GetCredentialsForRealm(string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback callback);

        // Lets the host work while a download runs; false cancels it.
        protected virtual bool OnDoEvents() => true;

        // Moves the files of subfolders up into aPath, so a package is one flat folder.
        protected void PreprocessDirectory(string aPath)
        {
            // Moves files one name at a time. When two subfolders hold the same file name, the
            // first file moved wins and the other is removed with its folder, e.g. a/x.txt is kept
            // and b/x.txt is dropped.
            foreach (string dir in Directory.GetDirectories(aPath))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(aPath, Path.GetFileName(file));
                    if (!File.Exists(target))
                        File.Move(file, target);
                }
                // Removes the subfolder together with any file that was not moved because of a
                // name clash.
                Directory.Delete(dir, true);
            }
        }

        private void Serve(object aListener)
        {
            HttpListener listener = (HttpListener)aListener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives. After Close, this throws and the thread
                    // ends.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // One thread per request, so a slow settings read or download does not hold up
                // other calls.
                new Thread(() => Answer(context)) { IsBackground = true }.Start();
            }
        }

        private void Answer(HttpListenerContext aContext)
        {
            HttpListenerRequest request = aContext.Request;
            JObject answer;
            int status = 200;
            try
            {
                // The whole body is read as UTF-8 before routing, even for GET.
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                // The query string is not part of AbsolutePath and a trailing slash is dropped,
                // e.g. "GET /status/?x=1" routes as "GET /status". The root path gives "GET " and
                // ends in 404.
                string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
                if (iLogRequests)
                    Console.WriteLine("MelroBex: " + route + " " + body);
                // Invalid JSON in a POST body throws here and becomes a 500. A body without "url"
                // passes null to Download, where new Uri throws and the answer is error -4.
                if (route == "GET /status")
                    answer = Status();
                else if (route == "POST /download")
                    answer = Download((string)JObject.Parse(body)["url"]);
                else if (route == "GET /settings")
                    answer = ReadSettings();
                else if (route == "POST /settings")
                    answer = WriteSettings(JObject.Parse(body));
                else
                {
                    // The HTTP status and the negative error code in the body carry the same
                    // number.
                    status = 404;
                    answer = Result(-404, "unknown request " + route);
                }
            }
            catch (Exception ex)
            {
                // Any exception while routing becomes HTTP 500, with the exception message in the
                // body.
                status = 500;
                answer = Result(-500, ex.Message);
            }
            // Writing can fail when the page has gone away; that failure is ignored.
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                aContext.Response.StatusCode = status;
                aContext.Response.ContentType = "application/json; charset=utf-8";
                // Lets a page served from another origin read the answer.
                aContext.Response.AddHeader("Access-Control-Allow-Origin", "*");
                aContext.Response.ContentLength64 = bytes.Length;
                aContext.Response.OutputStream.Write(bytes, 0, bytes.Length);
                aContext.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Every answer has this shape: {"error":n,"message":text}, with a null message sent as "".
        /// </summary>
        private static JObject Result(int aError, string aMessage) => new JObject { ["error"] = aError, ["message"] = aMessage ?? "" };

        // runs on the UI thread (the one that called InitAddon) and waits until it has run
        private void OnUi(Action aAction)
        {
            // Runs directly when already on the InitAddon thread, or when InitAddon never ran.
            // Invoke blocks until the action has run, so variables set inside it are ready once
            // OnUi returns.
            if (iSync != null && iSync.InvokeRequired)
                iSync.Invoke(aAction);
            else
                aAction();
        }

        private JObject Status()
        {
            // Keys added here overwrite any keys of the same name that an overridden GetStatus
            // returns.
            JObject status = iStatus.GetStatus();
            status["program"] = iProgram;
            status["brand"] = iBrand;
            status["version"] = iVersion.ToString();
            status["lang"] = LocalizationManager.GetLang().iShortCode;
            return status;
        }

        private JObject ReadSettings()
        {
            if (iSettings == null)
                return Result(-3, "no project settings");
            JsonCompletedCallback callback = new JsonCompletedCallback();
            TPoint3D offset = new TPoint3D();
            bool hasOffset = false;
            // Both host calls run in one hop to the UI thread. The offset comes back through the
            // captured variables.
            OnUi(() =>
            {
                iSettings.ReadSystemProperties(callback);
                hasOffset = iSettings.GetCoordinateSystemOffset(out offset);
            });
            // Waits up to 10 s after OnUi returns, because ReadSystemProperties may complete its
            // callback later.
            if (!callback.Wait(10000))
                return Result(-2, "no answer (no drawing open?)");
            JObject answer = Result(callback.Error, "");
            // A callback completed without a value still sends "settings" as an empty object.
            answer["settings"] = callback.Value ?? new JObject();
            // The "offset" key is sent only when the host reports that an offset exists.
            if (hasOffset)
                answer["offset"] = new JObject { ["x"] = offset.X, ["y"] = offset.Y, ["z"] = offset.Z };
            return answer;
        }

        private JObject WriteSettings(JObject aSettings)
        {
            if (iSettings == null)
                return Result(-3, "no project settings");
            IntCompletedCallback callback = new IntCompletedCallback();
            OnUi(() => iSettings.WriteSystemProperties(aSettings, callback));
            return callback.Wait(10000) ? Result(callback.Error, "") : Result(-2, "no answer (no drawing open?)");
        }

        // Downloads the package, extracts it to a temp folder and gives it to ProcessFilesOfDirectory.
        private JObject Download(string aUrl)
        {
            StringCompletedCallback callback = new StringCompletedCallback();
            // OnUi blocks this request thread for the whole download. The 10 s wait then covers
            // only the time until ProcessFilesOfDirectory completes the callback.
            OnUi(() => DownloadAndProcess(aUrl, callback));
            if (!callback.Wait(10000))
                return Result(-2, "no answer");
            // On failure, LastError gets the callback text or, when that is null, the code, e.g.
            // error 5 with no text gives "5".
            iStatus.LastError = callback.Error == 0 ? "" : callback.Value ?? callback.Error.ToString();
            return Result(callback.Error, callback.Value);
        }

        private void DownloadAndProcess(string aUrl, StringCompletedCallback aCallback)
        {
            // A new folder per download under the temp path, named by a 32-digit GUID, so parallel
            // downloads do not collide.
            string dir = Path.Combine(Path.GetTempPath(), "MelroBex", Guid.NewGuid().ToString("N"));
            iStatus.Busy = true;
            try
            {
                Uri uri = new Uri(aUrl);
                Directory.CreateDirectory(dir);
                // The last path segment, unescaped, e.g. ".../pkg%20a.zip" gives "pkg a.zip". A
                // URL ending in "/" yields "", which is replaced by "package".
                string name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
                string file = Path.Combine(dir, string.IsNullOrEmpty(name) ? "package" : name);
                string error = Fetch(uri, file);
                if (error != null)
                {
                    // Error -1 means the fetch failed; the text says why.
                    aCallback.Completed(error, -1);
                    return;
                }
                Extract(file, dir);
                ProcessFilesOfDirectory(dir, aCallback);
            }
            catch (Exception ex)
            {
                // Error -4 covers exceptions such as a bad URL, a file error or a damaged zip.
                aCallback.Completed(ex.Message, -4);
            }
            finally
            {
                iStatus.Busy = false;
                // Removal is best-effort: a locked file leaves the folder behind without any error
                // reaching the page.
                if (!iKeepFiles)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // null when the file was saved, else why not
        private string Fetch(Uri aUri, string aFile)
        {
            string server = aUri.GetLeftPart(UriPartial.Authority);
            // Each pass makes one request; a pass ends by returning, except after a 401 or 407
            // with new credentials.
            for (int attempt = 0; ; attempt++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(aUri);
                NetworkCredential credential;
                // Proxy credentials are keyed by the proxy address for this URI, the same string
                // that is stored after a 407.
                if (request.Proxy != null && iCredentials.TryGetValue(request.Proxy.GetProxy(aUri).ToString(), out credential))
                    request.Proxy.Credentials = credential;
                // Basic authentication is sent up front: "user:password" in UTF-8, Base64-encoded.
                if (iCredentials.TryGetValue(server, out credential))
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
                // total stays -1 until the response arrives, and remains -1 when the server sends
                // no length.
                long done = 0, total = -1;
                Exception failure = null;
                // The transfer runs on its own thread so that this thread can keep updating
                // progress and calling OnDoEvents.
                Thread worker = new Thread(() =>
                {
                    try
                    {
                        using (WebResponse response = request.GetResponse())
                        using (Stream input = response.GetResponseStream())
                        using (Stream output = File.Create(aFile))
                        {
                            total = response.ContentLength;
                            byte[] buffer = new byte[65536];
                            for (int n; (n = input.Read(buffer, 0, buffer.Length)) > 0; )
                            {
                                output.Write(buffer, 0, n);
                                // Added with Interlocked so the polling loop reads a whole value
                                // while the worker is writing.
                                Interlocked.Add(ref done, n);
                            }
                        }
                    }
                    catch (Exception ex) { failure = ex; }
                }) { IsBackground = true };
                worker.Start();
                // A progress window is created for each attempt, and only when InitAddon asked for
                // progress.
                ProgressWindow progress = iShowProgress ? CreateProgressWindow(iMainWindow) : null;
                string text = LocalizationManager.GetString("MsgDownloading") + " " + Path.GetFileName(aFile);
                try
                {
                    progress?.ShowProgress(text, 0, -1);
                    // Polls every 20 ms until the worker ends.
                    while (!worker.Join(20))
                    {
                        progress?.ShowProgress(text, Interlocked.Read(ref done), total);
                        if (!OnDoEvents())
                            request.Abort();
                    }
                    // Checked only after the worker has ended, so failure is final here.
                    if (failure == null)
                        return null;
                    // Only a WebException that carries a response yields a status. A cancelled
                    // request or a network error gives code 0 and returns its message without a
                    // retry.
                    HttpWebResponse response = (failure as WebException)?.Response as HttpWebResponse;
                    int code = response == null ? 0 : (int)response.StatusCode;
                    if (code != 401 && code != 407)
                        return failure.Message;
                    bool forProxy = code == 407;
                    string realm = Realm(response.Headers[forProxy ? "Proxy-Authenticate" : "WWW-Authenticate"]);
                    // For a 407, the proxy address is the key, as in the lookup above; for a 401,
                    // the server key is used.
                    string resource = forProxy && request.Proxy != null ? request.Proxy.GetProxy(aUri).ToString() : server;
                    response.Close();
                    // The refused credential is dropped, so the next pass does not send it again.
                    iCredentials.Remove(resource);
                    // With iMaxAuthAttempts 2, passes 0 and 1 each ask the host for credentials,
                    // and a third refusal on pass 2 returns the error.
                    if (attempt >= iMaxAuthAttempts)
                        return failure.Message;
                    StringsCompletedCallback answer = new StringsCompletedCallback();
                    GetCredentialsForRealm(resource, forProxy, realm, code, answer);
                    // IsCompleted is read at once, without waiting, so the host must answer within
                    // the call.
                    if (!answer.IsCompleted || answer.Error != 0 || answer.Values == null)
                        return LocalizationManager.GetString("ErrNoCredentials");
                    iCredentials[resource] = new NetworkCredential(answer.Values[0], answer.Values[1]);
                }
                finally
                {
                    // Runs on every exit from the pass, including success and retry.
                    progress?.CloseProgress();
                }
            }
        }

        private static string Realm(string aChallenge)
        {
            // Finds realm=" in any letter case and returns the text up to the next quote, e.g.
            // Basic realm="Files" gives "Files". A null header or one without a realm gives "".
            int at = aChallenge == null ? -1 : aChallenge.IndexOf("realm=\"", StringComparison.OrdinalIgnoreCase);
            return at < 0 ? "" : aChallenge.Substring(at + 7).Split('"')[0];
        }

        // a zip is unpacked into aDir (and removed); any other file stays as it came
        private static void Extract(string aFile, string aDir)
        {
            // Only a file that starts with the zip local-header bytes P, K, 3, 4 is unpacked.
            // Files shorter than 4 bytes are left as they are.
            byte[] head = new byte[4];
            using (FileStream stream = File.OpenRead(aFile))
                if (stream.Read(head, 0, 4) < 4 || head[0] != 'P' || head[1] != 'K' || head[2] != 3 || head[3] != 4)
                    return;
            using (ZipArchive zip = ZipFile.OpenRead(aFile))
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.Combine(aDir, entry.FullName);
                    // Entries with an empty Name are folder entries; their folders are created
                    // when a file inside them is extracted.
                    if (entry.Name == "")
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Existing files of the same name are overwritten.
                    entry.ExtractToFile(target, true);
                }
            // The zip is deleted, so the folder passed on holds only the extracted content.
            File.Delete(aFile);
        }
    }
}
