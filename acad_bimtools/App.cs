using System;
using NordaRia.Runtime;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using System.Windows.Forms;
using GcadVbaLib;
using MelroBex;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Application = NordaRia.ApplicationServices.Application;
using Exception = System.Exception;

namespace acad_bimtools {
    public class App : IExtensionApplication {
        public static App mainApp;
        public static string lang;
        private string kEndTag = "; END OF SolveRia localized aliases -- DO NOT EDIT";
        private string kStartTag = "\n; SolveRia localized aliases  -- DO NOT EDIT";
        private string _supportPath = "";

        public static string UpdateZipFile {
            get;
            set;
        }

        private void SetLanguageBrand() {
            lang = new Config().GetProperty("lang");

            if (lang == "") {
                lang = "cs";
            }
        }

        private string RemoveStringDiacritics(string str) {
            string newStr = "";
            foreach (char c in str) {
                if (c == ' ' || (c >= '0' && c <= '9') || (c >= 'A' && c <= 'z')) {
                    newStr += c;
                }
                else {
                    newStr += "U";
                    newStr += "x";
                    int sifra = c;
                    string hsifra = sifra.ToString();
                    newStr += hsifra;
                }
            }
            return newStr;
        }

        private string GetAsciiUserName() {
            return RemoveStringDiacritics(System.Environment.UserName);
        }

        void IExtensionApplication.Initialize() {
            mainApp = this;

            autoCADVersion = Application.Version.Major.ToString() + "." + Application.Version.Minor.ToString();
            autoCADBuild = Application.Version.Build.ToString();
            autoCADRelease = Application.Version.ToString();

            var app = Application.AcadApplication as GcadApplication;
            _supportPath = app.Preferences.Files.SupportPath;

            string appName = "AutoCAD";
            appName = "GSCAD";

            addon = new TalriTor.Addon.AutoCADAddon(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"/SolveRia/"+ appName + @"/" + GetAsciiUserName() + @"/config.ini");
            SetLanguageBrand();

            addon.Init("");

            syncCtrl = new System.Windows.Forms.Control();
            syncCtrl.CreateControl();

            LoadLocalizedCommands( _supportPath );

            userHash = GetUserHash();
            DeleteUpdateFiles();

            LoadGsIcons();

            Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(DocumentActivated);

            Application.DocumentManager.DocumentActivated += ( s, e ) => {
                addon.ProjectOpened();
            };

        }

        private void DeleteUpdateFiles() {
            var assemblyLocation = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
            string tempDir = assemblyLocation + System.IO.Path.AltDirectorySeparatorChar + "update";
            if ( System.IO.Directory.Exists( tempDir ) ) {
                System.IO.Directory.Delete( tempDir, true );
            }
        }

        private void LoadLocalizedCommands( string supportPath ) {
            WriteAliasesInPGPFile( supportPath );
        }

        internal void ReloadLocalization() {
            WriteAliasesInPGPFile( _supportPath );
        }


        private void WriteAliasesInPGPFile( string supportPath ) {
            //AutoCAD24: c:\Users\GStarCAD\AppData\Roaming\Autodesk\AutoCAD 2024\R24.2\enu\Support\acad.pgp
            //GSCAD: C:\Users\Public\AppData\Roaming\GstarCAD\Gcad2024\language\en\gcad.pgp

            string[] paths = supportPath.Split( ';' );

            foreach ( string path in paths ) {

                string aliasesFile = GetPGPAliasesFileName();
                string pathFile = path + System.IO.Path.DirectorySeparatorChar + aliasesFile;

                if ( System.IO.File.Exists( pathFile ) ) {
                    ChangeAliasesInPGPFile( pathFile );
                    break;
                }
            }
        }

        System.Text.Encoding GetEncoding( string pth ) {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var encoding = Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
            using ( System.IO.StreamReader sr = new System.IO.StreamReader( pth, encoding ) ) {
                // Read the first line of text
                string line = sr.ReadLine();

                if ( line.Contains( "cpg1252" ) ) {
                    //No changes;
                }
                else if ( line.Contains( "\\pca" ) ) {
                    encoding = Encoding.GetEncoding(850, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                }
                else if ( line.Contains( "\\pc" ) ) {
                    encoding = Encoding.GetEncoding(437, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                }
                else {
                    encoding = Encoding.GetEncoding("ISO-8859-1", EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                }
            }

            return encoding;
        }

        private void ChangeAliasesInPGPFile( string pth ) {
            try {
                if ( System.IO.File.Exists( pth ) ) {
                    byte[] fileBytes = System.IO.File.ReadAllBytes( pth );

                    // Remove old aliases -- byte aray because of the diacritics
                    byte[] newcontent = RemoveOldPartAliasesByte( fileBytes );

                    // string version of the file
                    string fileString = kStartTag + "\r\n";

                    // Add all new aliases in string
                    fileString = AddNewAliases( fileString );

                    // Close the aliases section
                    fileString += kEndTag + "\r\n";

                    // String converted to byte
                    byte[] stringBytes = new System.Text.ASCIIEncoding().GetBytes( fileString );

                    // last rundown of the file: the start tag's line feed takes the place of the file's last one, if it ends with one
                    int prepend = newcontent.Length > 0 && newcontent[newcontent.Length - 1] == '\n' ? newcontent.Length : newcontent.Length + 1;
                    Array.Resize<byte>( ref newcontent, prepend + stringBytes.Length - 1 );
                    Array.Copy( stringBytes, 0, newcontent, prepend - 1, stringBytes.Length );

                    //write the file
                    System.IO.File.WriteAllBytes( pth, newcontent );
                }
                else {

                }
            }
            catch ( Exception ex ) {
                NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage( "\n" + pth + ": " + ex.Message + "\n" );
            }
        }

        public static IEnumerable<int> PatternAt( byte[] source, byte[] pattern ) {
            for ( int i = 0 ; i < source.Length ; i++ ) {
                if ( source.Skip( i ).Take( pattern.Length ).SequenceEqual( pattern ) ) {
                    yield return i;
                }
            }
        }

        private byte[] RemoveOldPartAliasesByte( byte[] fileBytes ) {

            byte[] returnBytes = new byte[fileBytes.Length];

            //pattern string string to compare
            byte[] startTagBytes = System.Text.Encoding.ASCII.GetBytes( kStartTag );
            byte[] endTagBytes = System.Text.Encoding.ASCII.GetBytes( kEndTag );
            var startPos = PatternAt( fileBytes, startTagBytes );
            var endPos = PatternAt( fileBytes, endTagBytes );

            if ( (startPos.Count() > 0) && (endPos.Count() > 0) ) {
                var startIdx = startPos.ElementAt( 0 );
                // the byte before the start tag is dropped only when it is the '\r' of a CRLF: the end tag's CRLF stays
                if ( startIdx == 0 || fileBytes[startIdx - 1] != '\r' ) {
                    startIdx++;
                }
                var endIdx = endPos.ElementAt( 0 );

                Array.Copy( fileBytes, 0, returnBytes, 0, startIdx - 1 );
                var prefix = new System.Text.ASCIIEncoding().GetString( returnBytes );

                Array.Copy( fileBytes, endIdx + endTagBytes.Length, returnBytes, startIdx - 1, fileBytes.Length - endIdx - endTagBytes.Length );
                Array.Resize<byte>( ref returnBytes, startIdx - 1 + (fileBytes.Length - endIdx - endTagBytes.Length) );

                return returnBytes;
            }
            else {
                return fileBytes;
            }
        }

        private string AddNewAliases( string txt ) {
            //Workaround for maintaining both languages.

            var lang = LocalizationManager.GetLang( null );
            if ( lang.iShortCode == "cs" ) {
                txt += AddAlias( true, "KATASTR", "BTCADASTRE" ); //KATASTR
                txt += AddAlias( true, "DETAILY", "BTDETAILS" );
                txt += AddAlias( true, "SENDVICE", "BTSANDWICHES" );
                txt += AddAlias( true, "RAZITKO", "BTELECTRONICSIGNATURE" );
                txt += AddAlias( true, "PARCELA", "BTPARCEL" );
                txt += AddAlias( true, "MISTNOST", "BTROOMTAG" );
                txt += AddAlias( true, "TABMISTNOST", "BTTABROOM" );
            }
            else {
                txt += AddAlias( true, "CADASTRE", "BTCADASTRE" );
                txt += AddAlias( true, "DETAILS", "BTDETAILS" );
                txt += AddAlias( true, "SANDWICHES", "BTSANDWICHES" );
            }

            return txt;
        }

        private string RemoveOldPartAliases( string txt ) {
            if ( txt.Contains( kStartTag ) ) {

                // start and end tag has to be 
                int offsetStart = txt.LastIndexOf( kStartTag );
                int endIndex = txt.LastIndexOf( kEndTag );

                txt = txt.Remove( offsetStart, endIndex - offsetStart + kEndTag.Length + 2 );
            }

            return txt;
        }

        private string AddAlias( bool hascommand, string commandAlias, string commandOriginal ) {
            if ( hascommand ) {
                return commandAlias + ",            *" + commandOriginal + "\r\n";
            }
            else {
                return "";
            }
        }

        private string GetPGPAliasesFileName() {
            return "gcad.pgp";
        }

        private void LoadLocalizedCommandsFromDLL() {
            var localized_assembly = Path.GetFullPath( @"c:\ProgramData\Autodesk\ApplicationPlugins\solveria-acad-tools.bundle\Contents\Appx64\locccc-bimtools-2020x64" ) + LocalizationManager.GetLang( null ).iShortCode + ".dll";
            if ( File.Exists( localized_assembly ) ) {
                Assembly localized_dll = Assembly.LoadFrom( localized_assembly );

                try {
                    Type type = localized_dll.GetType( "acad_bimtools.MainCommands" );
                    var method = type.GetMethod( "MyMethod", new Type[] { typeof( byte[] ), typeof( int ) } );

                    var mainCommands = (MainCommands)Activator.CreateInstance( type );

                } catch ( Exception ex ) {
                    NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage( ex.ToString() );
                }
            }
        }

        public void DocumentActivated( object sender, DocumentCollectionEventArgs e ) {
            if ( e.Document != null ) {
                try {
                    using ( Transaction tr = e.Document.Database.TransactionManager.StartTransaction() ) {
                        Room.RoomManager.ReloadExtensionDictionary( e.Document, tr );
                    }

                } catch ( Exception ex ) {
                    System.Console.WriteLine( ex.ToString() );
                }
            }
        }

        void IExtensionApplication.Terminate() {
            addon.CloseCefWindow();
            addon.Dispose();
        }

        private static string ComputeMd5LowerHex( string s ) {
            using ( var md5 = MD5.Create() ) {
                var bytes = Encoding.Unicode.GetBytes( s ?? string.Empty );
                var hash = md5.ComputeHash( bytes );
                var sb = new StringBuilder( hash.Length * 2 );
                for ( int i = 0 ; i < hash.Length ; i++ )
                    sb.Append( hash[i].ToString( "x2" ) );
                return sb.ToString();
            }
        }

        private string GetUserHash() {
            try {
                var wmsType = Type.GetType("System.Management.ManagementObjectSearcher, System.Management", false);
                var wmcType = Type.GetType("System.Management.ManagementClass, System.Management", false);

                string cpu = null, board = null;

                if ( wmsType != null && wmcType != null ) {
                    // CPU ID
                    try {
                        using ( var s = Activator.CreateInstance( wmsType, new object[] { "SELECT ProcessorId FROM Win32_Processor" } ) as IDisposable ) {
                            var results = wmsType.GetMethod( "Get" )?.Invoke( s, null ) as System.Collections.IEnumerable;
                            if ( results != null ) {
                                foreach ( object mo in results ) {
                                    var Properties = mo.GetType().GetProperty( "Properties" )?.GetValue( mo, null );
                                    var ProcessorId = Properties?.GetType().GetMethod( "get_Item" )?.Invoke( Properties, new object[] { "ProcessorId" } );
                                    cpu = Convert.ToString( ProcessorId?.GetType().GetProperty( "Value" )?.GetValue( ProcessorId, null ) );
                                    if ( !string.IsNullOrEmpty( cpu ) )
                                        break;
                                }
                            }
                        }
                    } catch { }

                    // Baseboard ID
                    try {
                        using ( var s = Activator.CreateInstance( wmsType, new object[] { "SELECT SerialNumber FROM Win32_BaseBoard" } ) as IDisposable ) {
                            var results = wmsType.GetMethod( "Get" )?.Invoke( s, null ) as System.Collections.IEnumerable;
                            if ( results != null ) {
                                foreach ( object mo in results ) {
                                    var Properties = mo.GetType().GetProperty( "Properties" )?.GetValue( mo, null );
                                    var SerialNumber = Properties?.GetType().GetMethod( "get_Item" )?.Invoke( Properties, new object[] { "SerialNumber" } );
                                    board = Convert.ToString( SerialNumber?.GetType().GetProperty( "Value" )?.GetValue( SerialNumber, null ) );
                                    if ( !string.IsNullOrEmpty( board ) )
                                        break;
                                }
                            }
                        }
                    } catch { }

                    var combined = board + cpu; // board first, then cpu
                    if ( !string.IsNullOrEmpty( combined ) )
                        return ComputeMd5LowerHex( combined );
                }

                // Fallback when WMI is unavailable/blocked (e.g., Wine)
                string machineGuid = null;
                try {
                    using ( var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey( Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64 ) )
                    using ( var cryptoKey = baseKey?.OpenSubKey( @"SOFTWARE\Microsoft\Cryptography", false ) ) {
                        machineGuid = cryptoKey?.GetValue( "MachineGuid" ) as string;
                    }
                    if ( string.IsNullOrEmpty( machineGuid ) ) {
                        using ( var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey( Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32 ) )
                        using ( var cryptoKey = baseKey?.OpenSubKey( @"SOFTWARE\Microsoft\Cryptography", false ) ) {
                            machineGuid = cryptoKey?.GetValue( "MachineGuid" ) as string;
                        }
                    }
                } catch { }

                var fallback = new[]
                {
                    machineGuid ?? string.Empty,
                    Environment.MachineName ?? string.Empty,
                    Environment.UserDomainName ?? string.Empty,
                    RemoveStringDiacritics( Environment.UserName ?? string.Empty )
                };
                var source = string.Join( "|", fallback );
                if ( !string.IsNullOrWhiteSpace( source ) )
                    return ComputeMd5LowerHex( source );

                // absolute last resort
                return ComputeMd5LowerHex( "fallback|" + DateTime.UtcNow.Date.ToString( "yyyyMMdd" ) );
            } catch {
                return string.Empty;
            }
        }

        private void LoadGsIcons() {

            try {

                var pref = Application.Preferences as GcadPreferences;
                string colorText = pref.Display.TextWinTextColor.ToString();
                int rgb = System.Convert.ToInt32( pref.Display.TextWinTextColor );

                Color textColor = Color.FromArgb( rgb );


                int avg = (textColor.R + textColor.G + textColor.B) / 3;


                string cuixId = string.Format("SOLVERIA_V2_{0}", lang).ToUpper();

                string fileIcons = Settings.Instance.ResourcesDir + cuixId + ".cuix";
                if (!File.Exists(fileIcons)) {
					string fallback = Settings.Instance.ResourcesDir + "solveria.cuix";
					if (File.Exists(fallback))
						fileIcons = fallback;
				}
                
                var app = Application.AcadApplication as GcadApplication;
                GcadMenuGroups groups = app.MenuGroups;

                // Get all loaded menugroups
                bool exists = false;
                foreach ( GcadMenuGroup grp in groups ) {
                    if ( grp != null ) {
                        string name = grp.Name;

                        //delete other language versions of SOLVERIA menus.
                        if ( grp.Name.StartsWith( "SOLVERIA" ) || grp.Name == "BT_TOOLS" || grp.Name == "BT_TOOLS" ) {
                            if ( grp.Name != cuixId ) {
                                try {
                                    grp.Unload();
                                } catch {

                                }
                            }
                        }

                        if ( name == cuixId.ToUpper() ) {
                            exists = true;
                        }
                    }
                }

                if ( !exists ) {
                    if ( !File.Exists( fileIcons ) ) {
                        NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage( "\nSolveRia: CUIX not found at " + fileIcons + ". Make sure Resources are deployed (see ProgramData\\GStarCAD\\talritor\\Resources).\n" );
                        return;
                    }
                    bool loaded = Application.LoadPartialMenu( fileIcons );
                    if ( loaded )
                        app.Update();
                }

            } catch ( Exception ex ) {
                NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage( ex.StackTrace + "\n" + LocalizationManager.GetString( "ErrIconsNotLoaded", '\n' ) );
            }
        }

        public static string pluginName = "SolveRia Tools";
        public static string roomLevel = "1";
        public static string autoCADVersion;
        public static string autoCADBuild;
        public static string autoCADRelease;
        public static string userHash;
        public static Control syncCtrl;
        internal static TalriTor.Addon.AutoCADAddon addon;
    }

}
