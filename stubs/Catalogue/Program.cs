// Stand-in for the maker's online catalogue: serves each tool's page and the packages of a folder, and does the user's part on the page.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Catalogue
{
    // mono CatalogueServer.exe --port P --folder DIR [--user U --password W]
    // GET /<tool>?port=N  page; the package chosen is the first file of DIR/<tool>/ (by name), for "settings" DIR/settings.json is what the user enters;
    //                     a reload (Cache-Control: max-age=0) only shows the page: the user chose when the page was opened
    // GET /files/<tool>/<file>  a package (Basic credentials when --user is given)
    internal static class Program
    {
        private const string Realm = "SolveRia catalogue";
        private static string iFolder, iUser, iPassword;

        private static void Main(string[] args)
        {
            string port = Arg(args, "--port") ?? "24010";
            iFolder = Path.GetFullPath(Arg(args, "--folder") ?? ".");
            iUser = Arg(args, "--user");
            iPassword = Arg(args, "--password") ?? "";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("catalogue on http://127.0.0.1:" + port + "/ serving " + iFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                new Thread(() => Answer(context)) { IsBackground = true }.Start();
            }
        }

        private static string Arg(string[] aArgs, string aName)
        {
            int at = Array.IndexOf(aArgs, aName);
            return at >= 0 && at + 1 < aArgs.Length ? aArgs[at + 1] : null;
        }

        private static void Answer(HttpListenerContext aContext)
        {
            HttpListenerResponse response = aContext.Response;
            string[] parts = aContext.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            Console.WriteLine(aContext.Request.HttpMethod + " " + aContext.Request.Url.PathAndQuery);
            try
            {
                if (parts.Length == 3 && parts[0] == "files")
                    SendFile(aContext, Path.Combine(iFolder, parts[1], parts[2]));
                else if (parts.Length == 1 && parts[0] != "" && aContext.Request.QueryString["port"] != null)
                    Send(response, 200, "text/html", Page(parts[0], "http://127.0.0.1:" + int.Parse(aContext.Request.QueryString["port"]) + "/", aContext.Request.Url,
                        aContext.Request.Headers["Cache-Control"] == "max-age=0"));
                else
                    Send(response, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                Send(response, 500, "text/plain", ex.Message);
            }
        }

        private static void SendFile(HttpListenerContext aContext, string aFile)
        {
            string authorization = aContext.Request.Headers["Authorization"];
            if (iUser != null && authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(iUser + ":" + iPassword)))
            {
                aContext.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
                Send(aContext.Response, 401, "text/plain", "credentials required");
            }
            else if (!File.Exists(aFile))
                Send(aContext.Response, 404, "text/plain", "no such package");
            else
                Send(aContext.Response, 200, "application/octet-stream", File.ReadAllBytes(aFile));
        }

        // the page as the user leaves it: what the addon answered to each step
        private static string Page(string aTool, string aAddon, Uri aPage, bool aReload)
        {
            StringBuilder page = new StringBuilder("<html><body><h1>" + aTool + "</h1>\n");
            page.Append("<p>status: " + Call(aAddon + "status", null) + "</p>\n");
            if (aTool == "settings")
            {
                JObject read = JObject.Parse(Call(aAddon + "settings", null));
                page.Append("<p>read: " + read.ToString(Newtonsoft.Json.Formatting.None) + "</p>\n");
                string entered = Path.Combine(iFolder, "settings.json");
                if ((int)read["error"] == 0 && File.Exists(entered) && !aReload)
                {
                    JObject settings = (JObject)read["settings"];
                    settings.Merge(JObject.Parse(File.ReadAllText(entered)));
                    page.Append("<p>write: " + Call(aAddon + "settings", settings.ToString()) + "</p>\n");
                    page.Append("<p>read: " + Call(aAddon + "settings", null) + "</p>\n");
                }
            }
            else
            {
                string dir = Path.Combine(iFolder, aTool);
                string package = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
                if (package != null && !aReload)
                {
                    string url = new Uri(aPage, "/files/" + aTool + "/" + Uri.EscapeDataString(Path.GetFileName(package))).ToString();
                    page.Append("<p>package " + url + ": " + Call(aAddon + "download", new JObject { ["url"] = url }.ToString()) + "</p>\n");
                }
            }
            return page.Append("</body></html>\n").ToString();
        }

        // GET, or POST of a JSON body, to the addon's local server; its JSON answer
        private static string Call(string aUrl, string aBody)
        {
            using (WebClient client = new LongWebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    return aBody == null ? client.DownloadString(aUrl) : client.UploadString(aUrl, aBody);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        return reader.ReadToEnd();
                }
            }
        }

        private static void Send(HttpListenerResponse aResponse, int aStatus, string aType, string aText) =>
            Send(aResponse, aStatus, aType + "; charset=utf-8", Encoding.UTF8.GetBytes(aText));

        private static void Send(HttpListenerResponse aResponse, int aStatus, string aType, byte[] aBytes)
        {
            aResponse.StatusCode = aStatus;
            aResponse.ContentType = aType;
            aResponse.ContentLength64 = aBytes.Length;
            aResponse.OutputStream.Write(aBytes, 0, aBytes.Length);
            aResponse.Close();
        }

        private class LongWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri aAddress)
            {
                WebRequest request = base.GetWebRequest(aAddress);
                request.Timeout = 600000;
                return request;
            }
        }
    }
}
