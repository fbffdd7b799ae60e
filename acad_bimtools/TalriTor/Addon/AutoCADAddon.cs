/*
 * When the base class hands it a directory, copies the files into the hatch and files folders. It
 * then turns them into ExtractedFileArg events, choosing the branch by the catalogue most recently
 * opened. OpenCatalogue must run before files arrive, since the stored command picks the branch.
 * PrepareExtractedFiles must run before GetExtractedFiles, which only returns the list it built.
 * Events reach ProcessAcad subscribers on the UI thread. Proxy credentials come from saved
 * settings once, then from a login dialog.
 */
using acad_bimtools;
using acad_bimtools.Common;
using acad_bimtools.Common.Controls;
using MelroBex;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TalriTor.Addon
{
    /// <summary>
    /// Represents the main class of TalriTor AutoCAD addon.
    /// </summary>
    internal class AutoCADAddon : MelroBex.Addon
    {
        /// <summary>
        /// Subscribers receive each ExtractedFileArg on the UI thread, marshalled by RaiseEvent.
        /// </summary>
        public event ExtractedFileHandler ProcessAcad;
        /// <summary>
        /// Counts uses of the saved proxy credentials; since nothing resets it, they are offered at
        /// most once per instance.
        /// </summary>
        private int credenatialsAttemptFromSettings = 0;
        /// <summary>
        /// Set by OpenCatalogue and read by ProcessFilesOfDirectory to decide which events the
        /// downloaded files produce.
        /// </summary>
        private AddonCommand catalogue;
        /// <summary>
        /// Null until the base class calls CreateProgressWindow; until then GetProgressForm throws
        /// NullReferenceException.
        /// </summary>
        private ProgressWindow progressWindow;
        public IEnumerable<string> AdditionalFiles { get; set; }
        /// <summary>
        /// Rebuilt by PrepareExtractedFiles for each processed directory, so it never mixes files
        /// from two downloads.
        /// </summary>
        private List<string> iExtractedFiles = new List<string>();
    
        public AutoCADAddon(string configFile) : base(false, false, 10,
            new BTVersion
            {
                major = 2,
                minor = 6,
                build = 5473
            }, configFile)
        { }

        public void OpenCatalogue(AddonCommand catalogue)
        {
            // Stored before executing, so the files this command brings back are handled by the
            // matching branch.
            this.catalogue = catalogue;
            ExecuteAddonCommand(catalogue);
        }

        public void Init(string brand)
        {
            // The current process's main window handle is passed to InitAddon.
            IntPtr mainWindow = Process.GetCurrentProcess().MainWindowHandle;
            string program = "autocad";


       
            program = "gscad";

           

            // InitAddon receives the program value assigned last.
            InitAddon(mainWindow, program, brand, null, true);
            InitServer(24001, 100);
        }

        protected override MelroBex.Handlers.StatusHandler InitStatusHandler()
        {
            return new AddonStatusHandler();
        }

        protected override MelroBex.ProjectSettings CreateProjectSettings()
        {
            return ProjectSettingsCS.Instance;
        }

        private void FileCopy(string srcPath, string destPath)
        {
            // Reading starts before the delete, so a missing source throws before the destination
            // is removed.
            using (var sourceStream = File.OpenRead(srcPath))
            {
                // File.OpenWrite does not truncate, so without this delete a shorter new file
                // would keep the trailing bytes of a longer old one; deleting a file that does not
                // exist does not throw.
                File.Delete(destPath);
                using (var destinationStream = File.OpenWrite(destPath))
                {
                    sourceStream.CopyTo(destinationStream);

                    sourceStream.Close();

                    // Flush(true) also flushes the operating system buffers to disk.
                    destinationStream.Flush(true);
                }
            }
        }

        protected virtual IEnumerable<string> GetExtractedFiles()
        {
            return iExtractedFiles;
        }

        protected virtual void PrepareExtractedFiles(string downloadedFilePath)
        {
            // Cleared first so that, if enumeration throws, no stale list from an earlier
            // directory remains.
            iExtractedFiles = new List<string>();
            List<string> result = new List<string>();

            // Pattern files go to HatchDir and everything else except .vfk files goes to FilesDir.
            // VFK files are not copied; the Cadastre branch reads them from the source directory
            // instead.
            foreach (string path in Directory.EnumerateFiles(downloadedFilePath, "*", SearchOption.AllDirectories))
            {
                string file = Path.GetFileName(path);
                // A file that fails to copy is skipped and left out of the list, while the loop
                // goes on with the rest.
                try
                {
                    if (file.EndsWith(".pat"))
                    {
                        FileCopy(path, Path.Combine(Settings.Instance.HatchDir, file));
                        result.Add(Settings.Instance.HatchDir + file);
                    }
                    else
                    if (!file.EndsWith(".vfk"))
                    {
                        FileCopy(path, Path.Combine(Settings.Instance.FilesDir, file));
                        result.Add(Settings.Instance.FilesDir + file);
                    }
                }
                catch (Exception ex){ }
            }


            iExtractedFiles = result;

        }

        protected void RaiseEvent(ExtractedFileArg fileArgs)
        {
            try
            {
                // The handler runs on the UI thread; a handler exception caught here is shown with
                // its inner message instead of propagating.
                App.syncCtrl.InvokeOnUiThreadIfRequired(() => { 
                    if (ProcessAcad != null)
                    {
                        ProcessAcad(this, fileArgs);
                    }
                });
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Parses a comma-separated text file. With exactly two parts they are X and Y. Any other
        /// count takes the fifth and sixth values, and three to five parts throw an index error to
        /// the caller.
        /// </summary>
        private Point2D ParseTransformation(string transformFile)
        {
            string[] transformParts = File.ReadAllText(transformFile).Split(',');
            Point2D result;
            if (transformParts.Length == 2)
            {
                result = new Point2D();
                try
                {

                    result.X = Double.Parse(transformParts[0]);
                    result.Y = Double.Parse(transformParts[1]);

                }
                catch (Exception ex)
                {

                    // If the culture rejects the dot form, the retry swaps dots for commas. For
                    // example "12.5,40" splits into "12.5" and "40", and the retry parses "12,5".
                    result.X = Double.Parse(transformParts[0].Replace('.', ','));
                    result.Y = Double.Parse(transformParts[1].Replace('.', ','));

                }
                return result;
            }
            else
            {
                Console.WriteLine("ParseTransformation - 6 parts");
                return new Point2D { X = Double.Parse(transformParts[4]), Y = Double.Parse(transformParts[5])};
            }
        }

        protected override void ProcessFilesOfDirectory(string aPath, StringCompletedCallback callback)
        {
            try
            {
                PreprocessDirectory(aPath);
                PrepareExtractedFiles(aPath);
                
                // Each branch takes the first matching file, so with several .xml or .dwg files
                // only the first enumerated one is used.
                if (catalogue == AddonCommand.Sandwiches)
                {
                    string file = GetExtractedFiles().Where(x => x.EndsWith(".xml")).FirstOrDefault();
                    RaiseEvent(new ExtractedFileArg { AppToolType = AppToolType.Sandwich, DownloadFile = null, XmlFile = file });
                }
                else if (catalogue == AddonCommand.Cadastre)
                {
                    // Each .vfk file raises its own event with UpdateZoom set, before any SVG
                    // event.
                    foreach (string vfkFile in Directory.EnumerateFiles(aPath, "*.vfk", SearchOption.AllDirectories))
                    {
                        RaiseEvent(new ExtractedFileArg { AppToolType = AppToolType.Vfk, DownloadFile = vfkFile, UpdateZoom = true });
                    }
                   
                    IEnumerable<string> svgFiles = GetExtractedFiles().Where(x => x.EndsWith(".svg"));//file
                    IEnumerable<string> additionalFiles = GetExtractedFiles().Where(x => x.EndsWith(".png") || x.EndsWith(".jpg"));

                    List<KeyValuePair<long, string>> svgFileSizes = new List<KeyValuePair<long, string>>();
                    foreach (string file in svgFiles)
                    {
                        FileInfo info = new FileInfo(file);
                        svgFileSizes.Add(new KeyValuePair<long, string>(info.Length, file));
                    }
                   

                    int i = 0;
                    bool updateZoom = false;
                    // SVGs are handled largest first, and updateZoom is true only for the last,
                    // smallest one. With sizes 900, 500 and 100, only the 100-byte file gets
                    // UpdateZoom true.
                    foreach (var item in svgFileSizes.OrderByDescending(key => key.Key))
                    {
                        updateZoom = ++i == svgFileSizes.Count();
                        if (item.Value != null)
                        {
                            // Drops the four-character extension and "_cropped", so
                            // "C:\d\map_cropped.svg" becomes "C:\d\map".
                            string startName = item.Value.Substring(0, item.Value.Length - 4);
                            startName = startName.Replace("_cropped", "");
                            string transformName = "";
                            
                            // The match is a substring test, so the first file containing the name
                            // and ".transform" is taken.
                            string file = GetExtractedFiles().Where(x => x.Contains(startName) && x.Contains(".transform")).FirstOrDefault();
                            Point2D transformPoint = new Point2D();
                            if (file != null)
                            {
                                transformPoint = ParseTransformation(file);
                                // For "C:\d\map.transform" this gives "C:\d\map". It equals
                                // startName only when the transform file shares the SVG's exact
                                // base path.
                                transformName = file.Substring(0, file.Length - ".transform".Length);
                            }
                            // If no transform file is found, or its base path differs, the event
                            // carries a zero point and any parsed point is discarded.
                            if(startName == transformName)
                            {
                                NameValueCollection nameValueParams = new NameValueCollection
                                {
                                    { "transformPoint", transformPoint.ToString() },
                                };

                                RaiseEvent(new ExtractedFileArg {
                                    AppToolType = AppToolType.Cadastre,
                                    DownloadFile = item.Value,
                                    AdditionalFiles = additionalFiles,
                                    TransformPoint = transformPoint,
                                    UpdateZoom = updateZoom
                                });
                            }
                            else
                            {
                                RaiseEvent(new ExtractedFileArg {
                                    AppToolType = AppToolType.Cadastre,
                                    DownloadFile = item.Value,
                                    AdditionalFiles = additionalFiles,
                                    TransformPoint = new Point2D(),
                                    UpdateZoom = updateZoom
                                 });
                            }
                            
                        }
                    }
                }
                else if (catalogue == AddonCommand.CADDetails)
                {
                    IEnumerable<string> files = GetExtractedFiles();

                    string file = files.Where(x => x.EndsWith(".dwg")).FirstOrDefault();
                    string xmlFile = files.Where(x => x.EndsWith(".xml")).FirstOrDefault();

                    RaiseEvent(new ExtractedFileArg { AppToolType = AppToolType.Detail, DownloadFile = file, XmlFile = xmlFile, UpdateZoom = true });
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including a bad transform file, reports the message with code -5
                // and returns so that success is not also reported.
                callback.Completed(ex.Message, -5);
                return;
            }

            callback.Completed(0);
        }

        protected override void GetCredentialsForRealm(string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback callback)
        {
            string proxyAddress = aResourceURI;

            // Saved credentials are used only when the requested URI equals the saved proxy
            // address, both username and password are set, and they have not been tried yet. A
            // later request, for example after the saved ones failed, falls through to the dialog.
            if (proxyAddress == acad_bimtools.Properties.Settings.Default.ProxyAddress
                && !string.IsNullOrEmpty(acad_bimtools.Properties.Settings.Default.ProxyUsername)
                && !string.IsNullOrEmpty(acad_bimtools.Properties.Settings.Default.ProxyPassword)
                && credenatialsAttemptFromSettings == 0)
            {
                credenatialsAttemptFromSettings++;
                callback.Completed(acad_bimtools.Properties.Settings.Default.ProxyUsername, acad_bimtools.Properties.Settings.Default.ProxyPassword, 0);
                return;
            }

            Catalogues.Forms.ProxyLoginForm loginForm = new Catalogues.Forms.ProxyLoginForm(proxyAddress);
            if (loginForm.ShowDialog() == DialogResult.OK)
            {
                // Only a remembered login overwrites the saved address, username and password.
                if (loginForm.Rememeber)
                {
                    acad_bimtools.Properties.Settings.Default.ProxyAddress = proxyAddress;
                    acad_bimtools.Properties.Settings.Default.ProxyUsername = loginForm.Username;
                    acad_bimtools.Properties.Settings.Default.ProxyPassword = loginForm.Password;
                    acad_bimtools.Properties.Settings.Default.Save();
                }
                callback.Completed(loginForm.Username, loginForm.Password, 0);
            }
            else
            {
                // Cancelling the dialog completes with -1 and no credentials.
                callback.Completed(-1);
            }
        }

        protected override MelroBex.ProgressWindow CreateProgressWindow(IntPtr mainWindow)
        {
            // Kept in a field so GetProgressWindow and GetProgressForm return the same instance
            // the base class uses.
            progressWindow = new ProgressWindow();
            return progressWindow;
        }

        public MelroBex.ProgressWindow GetProgressWindow()
        {
            return progressWindow;
        }

        protected override bool OnDoEvents()
        {
            // Pumps pending Windows Forms messages so the UI keeps responding while the base class
            // waits.
            Application.DoEvents();
            return true;
        }

        public TalriTor.Common.ProgressForm GetProgressForm()
        {
            return progressWindow.ProgressForm;
        }
    }
}
