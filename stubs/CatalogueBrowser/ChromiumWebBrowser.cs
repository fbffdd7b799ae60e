// Stand-in for the catalogue window's Chromium browser control (CefSharp ChromiumWebBrowser): a renderer, only loads the page (HTTP GET) and shows the text that came back.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : TextBox
    {
        private int iLoads;

        public string Address { get; private set; }

        public ChromiumWebBrowser()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public void Load(string aUrl) => Load(aUrl, null);

        // a reload asks the server, not a cache, as a browser does
        public void Reload() => Load(Address, "max-age=0");

        private void Load(string aUrl, string aCacheControl)
        {
            Address = aUrl;
            int load = Interlocked.Increment(ref iLoads);
            Text = aUrl;
            new Thread(() =>
            {
                string page;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(aUrl);
                    request.Timeout = 600000;
                    if (aCacheControl != null)
                        request.Headers[HttpRequestHeader.CacheControl] = aCacheControl;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        page = reader.ReadToEnd();
                }
                catch (Exception ex)
                {
                    page = aUrl + ": " + ex.Message;
                }
                if (load == iLoads && IsHandleCreated)
                {
                    try
                    {
                        // Puts the response text into the box as it came, markup included, where
                        // CefSharp's control renders the HTML and runs its scripts.
                        BeginInvoke((Action)(() => Text = page));
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
