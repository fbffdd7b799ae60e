using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NordaRia.Runtime;
using Xunit;

namespace acad_bimtools.Tests.Jobs
{
    [Collection("host")]
    public class StartAndSettingsTests
    {
        [Fact]
        public void StartWritesAliasesLoadsItsMenuAndStops()
        {
            using (var host = new HostSession())
            {
                string pgp = Path.Combine(host.Support, "gcad.pgp");
                File.WriteAllText(pgp, "; aliases\r\nA,  *ARC\r\n");
                Directory.CreateDirectory(Path.Combine(HostSession.Bin, "update"));

                string cs = host.Run("QUIT\n", extraArgs: "--menu SOLVERIA_V2_EN --menu BT_TOOLS");
                Assert.Contains("Menu group SOLVERIA_V2_EN unloaded.", cs);
                Assert.Contains("Menu group BT_TOOLS unloaded.", cs);
                Assert.Contains("Menu group SOLVERIA_V2_CS loaded.", cs);
                Assert.DoesNotContain("Exception", cs);
                Assert.False(Directory.Exists(Path.Combine(HostSession.Bin, "update")));
                string aliases = File.ReadAllText(pgp);
                Assert.Equal(7, Regex.Matches(aliases, @"^\w+,\s+\*BT\w+\r?$", RegexOptions.Multiline).Count);
                Assert.Contains("MISTNOST,            *BTROOMTAG", aliases);
                host.Run("QUIT\n");

                host.Config("lang=en\n");
                string en = host.Run("QUIT\n", extraArgs: "--menu SOLVERIA_V2_CS");
                Assert.Contains("Menu group SOLVERIA_V2_CS unloaded.", en);
                Assert.Contains("Menu group SOLVERIA_V2_EN loaded.", en);
                aliases = File.ReadAllText(pgp);
                Assert.StartsWith("; aliases\r\nA,  *ARC\r\n; SolveRia localized aliases", aliases);
                Assert.DoesNotMatch("[^\r]\n", aliases);
                Assert.Single(Regex.Matches(aliases, "SolveRia localized aliases  -- DO NOT EDIT").Cast<Match>());
                Assert.Equal(3, Regex.Matches(aliases, @"^\w+,\s+\*BT\w+\r?$", RegexOptions.Multiline).Count);
                Assert.Contains("CADASTRE,            *BTCADASTRE", aliases);
            }
        }

        [Fact]
        public void StopClosesTheCatalogueWindowAndTheAddonsPort()
        {
            using (new HostSession())
            {
                IExtensionApplication app = new App();
                app.Initialize();
                new MainCommands().ElectronicSignature();
                Form window = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == MelroBex.LocalizationManager.GetString("CatalogueTitle"));
                string address = window.Controls.OfType<CefSharp.WinForms.ChromiumWebBrowser>().Single().Address;
                string status = "http://127.0.0.1:" + Regex.Match(address, @"port=(\d+)").Groups[1].Value + "/status";
                Assert.Contains("gscad", new WebClient().DownloadString(status));

                app.Terminate();

                Assert.True(window.IsDisposed);
                Assert.Throws<WebException>(() => new WebClient().DownloadString(status));
            }
        }

        [Fact]
        public void MissingMenuFileIsReported()
        {
            using (var host = new HostSession())
            {
                string bin = host.Path2(Path.Combine("root", "bin"));
                Directory.CreateDirectory(Path.Combine(bin, "lang"));
                foreach (string file in Directory.GetFiles(HostSession.Bin).Concat(Directory.GetFiles(Path.Combine(HostSession.Bin, "lang"))))
                    File.Copy(file, Path.Combine(bin, file.Substring(HostSession.Bin.Length + 1)));

                Assert.Contains("SolveRia: CUIX not found at", host.Run("QUIT\n", bin: bin));
            }
        }

        [Fact]
        public void LocalSettingsAreSavedAndUsedByTheNextRoomTag()
        {
            using (var host = new HostSession())
            {
                host.Run("BTSETTINGS_LOCAL\ncbbWidthFactor=0,8;cbbFonts=DejaVu Serif;btnSave\n\nQUIT\n");

                string drawing = host.Path2("room.dwg");
                host.Run("PLINE\n0,0\n1000,0\n1000,1000\n\nC\nBTROOMTAG\nC\nSklad\n1\n0,0\nSAVEAS " + drawing + "\nQUIT\n");
                var style = CatalogueJobsTests.Named(host.Drawing(drawing), "TextStyleTableRecord", "BT_100");
                Assert.Equal(("DejaVu Serif", 0.8), ((string)style["font"]["TypeFace"], (double)style["xScale"]));
            }
        }
    }
}
