using System;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Runtime;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using MelroBex;
using System.Reflection;
using System.IO;
using TalriTor.Common;
using System.Windows.Forms;
using System.Diagnostics;
using acad_bimtools.Common;
using System.Linq;
using System.ComponentModel;
using acad_bimtools.Forms;
using System.Drawing;
using System.Collections.Generic;
using TalriTor.Addon;
using System.Text;
using Application = Gssoft.Gscad.ApplicationServices.Application;
using Exception = System.Exception;

namespace acad_bimtools
{
    public class App : Gssoft.Gscad.Runtime.IExtensionApplication
    {
        public static App mainApp;
        public static string UpdateZipFile { get; set; }

        public static string pluginName = "SolveRia Tools";
        public static string roomLevel = "1";
        public static string lang;
        public static string autoCADVersion;
        public static string autoCADBuild;
        public static string autoCADRelease;
        public static string userHash;
        public static Control syncCtrl;
        internal static AutoCADAddon addon;

        private void SetLanguageBrand()
        {
            Config cfg = new Config();
            lang = cfg.GetProperty("lang");
            if (lang == "")
                lang = "cs";
        }

        private string RemoveStringDiacritics(string str)
        {
            string result = "";
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'z') || c == ' ')
                {
                    result += c.ToString();
                }
                else
                {
                    result += "U";
                    result += "x";
                    int cnum = c;
                    string chex = cnum.ToString();
                    result += chex;
                }
            }
            return result;
        }

        private string GetAsciiUserName()
        {
            string name = RemoveStringDiacritics(Environment.UserName);
            return name;
        }

        void Gssoft.Gscad.Runtime.IExtensionApplication.Initialize()
        {
            mainApp = this;
            autoCADVersion = Application.Version.Major.ToString() + "." + Application.Version.Minor.ToString();
            autoCADBuild = Application.Version.Build.ToString();
            autoCADRelease = Application.Version.ToString();
            NordaRia.Interop.GcadApplication acadApp = Gssoft.Gscad.ApplicationServices.Application.AcadApplication as NordaRia.Interop.GcadApplication;
            _supportPath = acadApp.Preferences.Files.SupportPath;
            var programName = "GSCAD";
            var configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/SolveRia/" + programName + "/" + GetAsciiUserName() + "/config.ini";
            addon = new AutoCADAddon(configPath);
            SetLanguageBrand();
            addon.Init("");
            syncCtrl = new Control();
            syncCtrl.CreateControl();

            LoadLocalizedCommands(_supportPath);
            userHash = GetUserHash();
            DeleteUpdateFiles();
            LoadGsIcons();
            Gssoft.Gscad.ApplicationServices.Application.DocumentManager.DocumentActivated +=
             new Gssoft.Gscad.ApplicationServices.DocumentCollectionEventHandler(
             DocumentActivated);

            Gssoft.Gscad.ApplicationServices.Application.DocumentManager.DocumentActivated +=
           new Gssoft.Gscad.ApplicationServices.DocumentCollectionEventHandler(
           (s, e) =>
           {
               addon.ProjectOpened();
           });
        }

        private void DeleteUpdateFiles()
        {
            var curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var updateDir = curDir + Path.AltDirectorySeparatorChar + "update";
            if (Directory.Exists(updateDir))
                Directory.Delete(updateDir, true);
        }

        private void LoadLocalizedCommands(string supportPath)
        {
            WriteAliasesInPGPFile(supportPath);
        }

        internal void ReloadLocalization()
        {
            WriteAliasesInPGPFile(_supportPath);
        }

        private void WriteAliasesInPGPFile(string supportPath)
        {
            var paths = supportPath;
            string[] pathResult = paths.Split(';');
            foreach (var path in pathResult)
            {
                var pgpFileName = GetPGPAliasesFileName();
                var file = path + Path.DirectorySeparatorChar + pgpFileName;
                if (File.Exists(file))
                {
                    ChangeAliasesInPGPFile(file);
                    break;
                }
            }
        }

        private Encoding GetEncoding(string pth)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var encoding = Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
            using (var streader = new StreamReader(pth, encoding))
            {
                var line = streader.ReadLine();
                if (!line.Contains("cpg1252"))
                {
                    if (line.Contains("\\pca"))
                        encoding = Encoding.GetEncoding(850, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                    else if (line.Contains("\\pc"))
                        encoding = Encoding.GetEncoding(437, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                    else
                        encoding = Encoding.GetEncoding("ISO-8859-1", EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);

                }
            }
            return encoding;
        }

        private void ChangeAliasesInPGPFile(string pth)
        {
            try
            {
                if (File.Exists(pth))
                {
                    var fileBytes = File.ReadAllBytes(pth);
                    byte[] newcontent = RemoveOldPartAliasesByte(fileBytes);

                    string txt = kStartTag + Environment.NewLine;
                    txt = AddNewAliases(txt);
                    txt += kEndTag + Environment.NewLine;
                    System.Text.ASCIIEncoding asciiConv = new System.Text.ASCIIEncoding();
                    var strBytes = asciiConv.GetBytes(txt);
                    // the start tag's line feed takes the place of the file's last one, if it ends with one
                    var lastindex = newcontent.Length > 0 && newcontent[newcontent.Length - 1] == '\n' ? newcontent.Length : newcontent.Length + 1;
                    Array.Resize(ref newcontent, lastindex + strBytes.Length - 1);
                    Array.Copy(strBytes, 0, newcontent, lastindex - 1, strBytes.Length);
                    File.WriteAllBytes(pth, newcontent);
                }
            }
            catch (Exception)
            {
            }
        }

        public static IEnumerable<int> PatternAt(byte[] source, byte[] pattern)
        {
            for (int i = 0; i < source.Length; i++)
            {
                if (source.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                {
                    yield return i;
                }
            }
        }

        private byte[] RemoveOldPartAliasesByte(byte[] fileBytes)
        {
            var resultBytes = new byte[fileBytes.Length];

            var startTagBytes = System.Text.Encoding.ASCII.GetBytes(kStartTag);
            var endTagBytes = System.Text.Encoding.ASCII.GetBytes(kEndTag);

            var queryKStart = PatternAt(fileBytes, startTagBytes);
            var queryKEnd = PatternAt(fileBytes, endTagBytes);

            if (queryKStart.Count() > 0 && queryKEnd.Count() > 0)
            {

                var startIdx = queryKStart.ElementAt(0);
                // the byte before the start tag is dropped only when it is the '\r' of a CRLF: the end tag's line break stays
                if (startIdx == 0 || fileBytes[startIdx - 1] != '\r')
                    startIdx++;
                var endIdx = queryKEnd.ElementAt(0);

                Array.Copy(fileBytes, 0, resultBytes, 0, startIdx - 1);
                System.Text.ASCIIEncoding asciiConv = new System.Text.ASCIIEncoding();
                var prefix = asciiConv.GetString(resultBytes);

                Array.Copy(fileBytes, endIdx + endTagBytes.Length, resultBytes, startIdx - 1, fileBytes.Length - endIdx - endTagBytes.Length);
                Array.Resize(ref resultBytes, startIdx - 1 + fileBytes.Length - endIdx - endTagBytes.Length);
                return resultBytes;
            }
            else
                return fileBytes;
        }

        private string AddNewAliases(string txt)
        {
            if (LocalizationManager.GetLang().iShortCode == "cs")
            {
                txt += AddAlias(true, "KATASTR", "BTCADASTRE");
                txt += AddAlias(true, "DETAILY", "BTDETAILS");
                txt += AddAlias(true, "SENDVICE", "BTSANDWICHES");
                txt += AddAlias(true, "RAZITKO", "BTELECTRONICSIGNATURE");
                txt += AddAlias(true, "PARCELA", "BTPARCEL");
                txt += AddAlias(true, "MISTNOST", "BTROOMTAG");
                txt += AddAlias(true, "TABMISTNOST", "BTTABROOM");
            }
            else
            {
                txt += AddAlias(true, "CADASTRE", "BTCADASTRE");
                txt += AddAlias(true, "DETAILS", "BTDETAILS");
                txt += AddAlias(true, "SANDWICHES", "BTSANDWICHES");
            }
            return txt;
        }

        private string RemoveOldPartAliases(string txt)
        {
            if (txt.Contains(kStartTag))
            {
                int startcomment = txt.LastIndexOf(kStartTag);
                int endcomment = txt.LastIndexOf(kEndTag);
                txt = txt.Remove(startcomment, endcomment - startcomment + kEndTag.Length + 2);
            }
            return txt;
        }

        private string AddAlias(bool hascommand, string commandAlias, string commandOriginal)
        {
            if (hascommand)
                return commandAlias + ",            *" + commandOriginal + Environment.NewLine;
            return "";
        }

        private string GetPGPAliasesFileName()
        {
            return "gcad.pgp";
        }

        private void LoadLocalizedCommandsFromDLL()
        {
            var assPath = System.IO.Path.GetFullPath("c:\\ProgramData\\Autodesk\\ApplicationPlugins\\solveria-acad-tools.bundle\\Contents\\Appx64\\locccc-bimtools-2020x64");
            string fullLocalizedDll = assPath + "\\" + LocalizationManager.GetLang().iShortCode + ".dll";

            if (File.Exists(fullLocalizedDll))
            {
                Assembly assemb = System.Reflection.Assembly.LoadFrom(fullLocalizedDll);
                try
                {
                    Type type = assemb.GetType("acad_bimtools.MainCommands");
                    MethodInfo method = type.GetMethod("MyMethod", new[] { typeof(byte[]), typeof(int) });
                    var obj = System.Activator.CreateInstance(type);
                    var maincommands = (MainCommands)obj;
                }
                catch (Exception ex)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ex.ToString());
                }
            }
        }

        public void DocumentActivated(Object sender, Gssoft.Gscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
            var doc = e.Document;
            if (doc != null)
            {
                try
                {
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        acad_bimtools.Room.RoomManager.ReloadExtensionDictionary(doc, tr);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        void Gssoft.Gscad.Runtime.IExtensionApplication.Terminate()
        {
            addon.CloseCefWindow();
            ((HTTPServer)addon).Dispose();
        }

        private static string ComputeMd5LowerHex(string s)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var data = Encoding.Unicode.GetBytes(s ?? string.Empty);
                var hash = md5.ComputeHash(data);
                var sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }

        private string GetUserHash()
        {
            try
            {
                // Prefer hardware identifiers
                var mosType = Type.GetType("System.Management.ManagementObjectSearcher, System.Management", false);
                var mcType = Type.GetType("System.Management.ManagementClass, System.Management", false);

                string cpuId = null;
                string mbSerial = null;

                if (mosType != null && mcType != null)
                {
                    try
                    {
                        using (var searcher = Activator.CreateInstance(mosType, "SELECT ProcessorId FROM Win32_Processor") as IDisposable)
                        {
                            var getMethod = mosType.GetMethod("Get");
                            var coll = getMethod?.Invoke(searcher, null) as System.Collections.IEnumerable;
                            if (coll != null)
                            {
                                foreach (var item in coll)
                                {
                                    var itemType = item.GetType();
                                    var props = itemType.GetProperty("Properties")?.GetValue(item);
                                    var prop = props?.GetType().GetMethod("get_Item")?.Invoke(props, new object[] { "ProcessorId" });
                                    var value = prop?.GetType().GetProperty("Value")?.GetValue(prop);
                                    cpuId = value?.ToString();
                                    if (!string.IsNullOrEmpty(cpuId))
                                        break;
                                }
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        using (var searcher = Activator.CreateInstance(mosType, "SELECT SerialNumber FROM Win32_BaseBoard") as IDisposable)
                        {
                            var getMethod = mosType.GetMethod("Get");
                            var coll = getMethod?.Invoke(searcher, null) as System.Collections.IEnumerable;
                            if (coll != null)
                            {
                                foreach (var item in coll)
                                {
                                    var itemType = item.GetType();
                                    var props = itemType.GetProperty("Properties")?.GetValue(item);
                                    var prop = props?.GetType().GetMethod("get_Item")?.Invoke(props, new object[] { "SerialNumber" });
                                    var value = prop?.GetType().GetProperty("Value")?.GetValue(prop);
                                    mbSerial = value?.ToString();
                                    if (!string.IsNullOrEmpty(mbSerial))
                                        break;
                                }
                            }
                        }
                    }
                    catch { }

                    var raw = (mbSerial + cpuId);
                    if (!string.IsNullOrEmpty(raw))
                        return ComputeMd5LowerHex(raw);
                }

                // Registry MachineGuid
                string machineGuid = null;
                try
                {
                    using (var hklm64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                    using (var crypto = hklm64?.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", false))
                        machineGuid = crypto?.GetValue("MachineGuid") as string;
                    if (string.IsNullOrEmpty(machineGuid))
                    {
                        using (var hklm32 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                        using (var crypto32 = hklm32?.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", false))
                            machineGuid = crypto32?.GetValue("MachineGuid") as string;
                    }
                }
                catch { }

                // Combine with domain/machine but strip diacritics from username
                var combined = string.Join("|", new[]
                {
                    machineGuid ?? string.Empty,
                    Environment.MachineName ?? string.Empty,
                    Environment.UserDomainName ?? string.Empty,
                    RemoveStringDiacritics(Environment.UserName ?? string.Empty)
                });

                if (!string.IsNullOrWhiteSpace(combined))
                    return ComputeMd5LowerHex(combined);

                // Fallback: hash of the current UTC date
                var dayStable = "fallback|" + DateTime.UtcNow.Date.ToString("yyyyMMdd");
                return ComputeMd5LowerHex(dayStable);
            }
            catch { }
            return string.Empty;
        }

        private void LoadGsIcons()
        {
            try
            {
                NordaRia.Interop.GcadPreferences pref = Gssoft.Gscad.ApplicationServices.Application.Preferences as NordaRia.Interop.GcadPreferences;
                string colorText = pref.Display.TextWinTextColor.ToString();
                Color textColor = Color.FromArgb(Convert.ToInt32(pref.Display.TextWinTextColor));
                int avg = ((textColor.R + textColor.G + textColor.B) / 3);
                var cuixName = string.Format("SOLVERIA_V2_{0}", lang).ToUpper();
                string cuixPath = Settings.Instance.ResourcesDir + cuixName + ".cuix";
                if (!File.Exists(cuixPath))
                {
                    string defaultcuixPath = Settings.Instance.ResourcesDir + "solveria.cuix";
                    if (File.Exists(defaultcuixPath))
                    {
                        cuixPath = defaultcuixPath;
                    }
                }
                NordaRia.Interop.GcadApplication acadApp = Gssoft.Gscad.ApplicationServices.Application.AcadApplication as NordaRia.Interop.GcadApplication;
                var groups = acadApp.MenuGroups;
                bool isLoaded = false;
                foreach (NordaRia.Interop.GcadMenuGroup grp in groups)
                {
                    if (grp != null)
                    {
                        string name = grp.Name;
                        if ((grp.Name.StartsWith("SOLVERIA") || grp.Name == "BT_TOOLS") || (grp.Name == "BT_TOOLS"))
                        {
                            if (grp.Name != cuixName)
                            {
                                try
                                {
                                    grp.Unload();
                                }
                                catch
                                {

                                }
                            }
                        }
                        if (name == cuixName.ToUpper())
                        {
                            isLoaded = true;
                        }

                    }
                }
                if (!isLoaded)
                {
                    if (!File.Exists(cuixPath))
                    {
                        Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nSolveRia: CUIX not found at " + cuixPath + ". Make sure Resources are deployed (see ProgramData\\GStarCAD\\talritor\\Resources).\n");
                        return;
                    }
                    var loaded = Application.LoadPartialMenu(cuixPath);
                    if (loaded)
                    {
                        acadApp.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ex.StackTrace + "\n" + LocalizationManager.GetString("ErrIconsNotLoaded"));
            }
        }

        private string kEndTag = "; END OF SolveRia localized aliases -- DO NOT EDIT";
        private string kStartTag = "\n; SolveRia localized aliases  -- DO NOT EDIT";
        private string _supportPath = "";
    }
}
