using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using acad_bimtools.Cadastre;
using Newtonsoft.Json.Linq;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;
using Xunit;

namespace acad_bimtools.Tests.Jobs
{
    /// <summary>The catalogue's jobs: the host with the plug-in, the catalogue stand-in serving packages made here.</summary>
    [Collection("host")]
    public class CatalogueJobsTests
    {
        /// <summary>
        /// The test expects 100,200 to land at 10000,20000 and 110,210 at 20000,30000, given
        /// data-units 1000, origin 100,200 and the map.transform 10,20 it serves; Y is not flipped.
        /// The parcel path and its label share id 4711, BT_kriz draws two strokes through two
        /// moves, and the image refers to the ortho.png served beside the map.
        /// </summary>
        internal const string Map = "<svg xmlns='http://www.w3.org/2000/svg' data-units='1000' data-origin='100,200'>" +
            "<g data-layer='BT_hranice_parcel' data-color='255,0,0' data-lineweight='35'><path id='4711' d='M100,200 H110 A5,5 0 0 1 110,210 L100,210 Z'/></g>" +
            "<g data-layer='BT_text_parcel' data-color='0,0,255' data-textstyle='BT_parcel' font-size='2' font-weight='bold'>" +
            "<text id='4711' x='105' y='205' font-size='2' text-anchor='end' dominant-baseline='hanging'>4711</text></g>" +
            "<g data-layer='BT_znacky' data-color='0,128,0'><symbol id='BT_strom'><circle cx='0' cy='0' r='1'/></symbol>" +
            "<use href='#BT_strom' x='102' y='202'/><symbol id='BT_kriz'><path d='M-1,-1 L1,1 M-1,1 L1,-1'/></symbol><use href='#BT_kriz' x='104' y='204'/>" +
            "<line x1='100' y1='200' x2='110' y2='210'/><image href='ortho.png' x='0' y='0'/></g></svg>";

        /// <summary>
        /// A PNG 4 pixels wide and 2 high; its width comes back as the raster image's u vector of
        /// 4000 once scaled by the map's 1000 units.
        /// </summary>
        private static byte[] Png()
        {
            using (var bitmap = new Bitmap(4, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Every saved object whose "$type" matches, in the order of the drawing's Objects, so
        /// First and Last below depend on drawing order.
        /// </summary>
        internal static JObject[] All(JObject drawing, string type) => drawing["Objects"].Children<JObject>().Where(o => (string)o["$type"] == type).ToArray();

        /// <summary>
        /// Single: a handle that matches no object, or several, throws.
        /// </summary>
        internal static JObject ByHandle(JObject drawing, JToken handle) => drawing["Objects"].Children<JObject>().Single(o => (long)o["handle"] == (long)handle);

        internal static JObject Named(JObject drawing, string type, string name) => All(drawing, type).Single(o => (string)o["name"] == name);

        /// <summary>The parcel id the entity carries in its extension dictionary, else null.</summary>
        private static long? Parcel(JObject drawing, JObject entity) =>
            (long?)All(drawing, "Xrecord").FirstOrDefault(x => (long)x["ownerId"] == (long)entity["extDictId"] && (long)entity["extDictId"] != 0)?["data"][0][2];

        /// <summary>A drawing made with the host's database, saved where the host reads it.</summary>
        internal static void SaveDrawing(string path, Action<Database, Transaction, BlockTableRecord> draw)
        {
            using (var db = new Database(true, true))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The entities are drawn into the current space, opened for write inside one
                    // transaction, and the transaction is committed before SaveAs writes the file.
                    draw(db, tr, (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite));
                    tr.Commit();
                }
                db.SaveAs(path, DwgVersion.Current);
            }
        }

        internal static Line L(double x1, double y1, double x2, double y2) => new Line { StartPoint = new Point3d(x1, y1, 0), EndPoint = new Point3d(x2, y2, 0) };

        /// <summary>
        /// The layer is set before the entity is appended, then the entity is registered with the
        /// transaction; the returned id lets callers attach data or read its handle.
        /// </summary>
        internal static ObjectId Add(Transaction tr, BlockTableRecord space, Entity entity, ObjectId layer)
        {
            entity.LayerId = layer;
            ObjectId id = space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            return id;
        }

        /// <summary>
        /// A detail: layer Obrys (off) with a polyline, a line, lowest at X 80 and Y 45, and a reference with attribute CISLO=7;
        /// layer Popis with a line lower still.
        /// </summary>
        internal static void DetailDrawing(string path) => SaveDrawing(path, (db, tr, space) =>
        {
            var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
            // Obrys starts off, so a placed detail can be checked for switching it on; Popis holds
            // the drawing's lowest Y.
            ObjectId outline = layers.Add(new LayerTableRecord { Name = "Obrys", IsOff = true }), note = layers.Add(new LayerTableRecord { Name = "Popis" });
            var pl = new Polyline();
            // The vertex 120,45 is the lowest Y on Obrys and the line at 80,60 its lowest X, so a
            // detail limited to Obrys has origin 80,45.
            pl.AddVertexAt(0, new Point2d(120, 45), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(200, 100), 0, 0, 0);
            Add(tr, space, pl, outline);
            Add(tr, space, L(80, 60, 150, 70), outline);
            Add(tr, space, L(90, 10, 95, 12), note);
            var mark = new BlockTableRecord { Name = "Znacka" };
            ObjectId markId = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(mark);
            tr.AddNewlyCreatedDBObject(mark, true);
            mark.AppendEntity(L(0, 0, 1, 1));
            var reference = new BlockReference(new Point3d(150, 80, 0), markId);
            Add(tr, space, reference, outline);
            // The reference carries attribute CISLO=7, which the placed block's inner reference is
            // later checked for.
            var number = new AttributeReference { Tag = "CISLO", TextString = "7", Position = new Point3d(150, 80, 0) };
            reference.AttributeCollection.AppendAttribute(number);
            tr.AddNewlyCreatedDBObject(number, true);
        });

        [Fact]
        public void CadastreDrawsTheLargestMapFirstWithLayersParcelsLabelsSymbolsLinesAndImage()
        {
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                host.Package("cadastre", ("map.svg", Map), ("map.transform", "10,20"), ("ortho.png", Png()),
                    ("small.svg", "<svg xmlns='http://www.w3.org/2000/svg' data-units='1'><g data-layer='BT_budovy' data-color='9,9,9'><path d='M1,1 L2,1 L2,2'/></g></svg>"),
                    ("same.svg", "<svg xmlns='http://www.w3.org/2000/svg' data-units='1'><g data-layer='BT_stavby' data-color='9,9,9'><path d='M3,3 L4,3 L4,4'/></g></svg>"));
                string drawing = host.Path2("map.dwg");
                string output = host.Talk($"BTCADASTRE\n?Zoom extents\nLIST\nSAVEAS {drawing}\nQUIT\n");

                // Three SVG files are inserted, yet the success message and the zoom each appear
                // exactly once.
                Assert.Single(Regex.Matches(output, "Katastrální mapa byla vložena."));
                Assert.Single(Regex.Matches(output, @"Zoom extents: \("));
                Assert.Contains("Polyline  layer BT_stavby  3 vertices", output); // as large as small.svg
                // The parcel's area is the 10000 by 10000 square plus the half circle of radius
                // 5000 on its arc side, 100000000 + π·5000²/2 ≈ 139269908.17; the BT_budovy shape
                // from small.svg stays at 1,1 because its units are 1.
                Assert.Matches(@"Polyline  layer BT_hranice_parcel  4 vertices, closed, area 139269908\.1\d*  10000,20000 20000,20000 20000,30000 10000,30000\n" +
                    @"(.*\n)*.*DBText  layer BT_text_parcel  ""4711"" at .*\n(.*\n)*.*Line  layer BT_znacky  \(10000,20000,0\) - \(20000,30000,0\)\n" +
                    @"(.*\n)*.*BlockReference  layer BT_znacky  BT_strom at \(12000,22000,0\)\n(.*\n)*.*Polyline  layer BT_budovy  3 vertices, area [\d.]+  1,1 2,1 2,2\n", output);
                JObject saved = host.Drawing(drawing);
                JObject boundary = Named(saved, "LayerTableRecord", "BT_hranice_parcel"), text = Named(saved, "LayerTableRecord", "BT_text_parcel");
                Assert.Equal(new[] { 255, 0, 0 }, new[] { (int)boundary["color"]["Red"], (int)boundary["color"]["Green"], (int)boundary["color"]["Blue"] });
                Assert.Equal("LineWeight035", (string)boundary["lineWeight"]);
                Assert.Equal(255, (int)text["color"]["Blue"]);
                JObject style = Named(saved, "TextStyleTableRecord", "BT_parcel_mm");
                Assert.Equal(2000, (double)style["textSize"]);
                Assert.Equal(("Tahoma", true), ((string)style["font"]["TypeFace"], (bool)style["font"]["Bold"]));
                // First() is the parcel only because the largest map is drawn first.
                JObject parcel = All(saved, "Polyline").First();
                // In the saved polyline the bulge of 1 sits on vertex 1 (110,200, where the arc
                // starts), whereas the SVG model puts it on the arc's end vertex.
                Assert.Equal(1, (double)parcel["vertices"][1]["Bulge"], 9);
                Assert.Equal(4711, Parcel(saved, parcel));
                JObject label = All(saved, "DBText").Single();
                // Anchor end with a hanging baseline gives TopRight; 105,205 scales to 15000,25000
                // and font size 2 to a height of 2000, and the label's id gives it parcel 4711 as
                // well.
                Assert.Equal(("TopRight", 15000.0, 25000.0, 2000.0, 4711L), ((string)label["justify"], (double)label["alignmentPoint"]["X"],
                    (double)label["alignmentPoint"]["Y"], (double)label["height"], Parcel(saved, label).Value));
                Assert.Single(All(saved, "Circle"));
                // The cross symbol's two moves make two separate polylines, both owned by the
                // BT_kriz block record.
                long cross = (long)Named(saved, "BlockTableRecord", "BT_kriz")["handle"];
                Assert.Equal(new[] { "-1,-1 1,1", "-1,1 1,-1" }, All(saved, "Polyline").Where(p => (long)p["ownerId"] == cross)
                    .Select(p => string.Join(" ", p["vertices"].Select(v => $"{v["Point"]["X"]},{v["Point"]["Y"]}"))));
                Assert.Equal(4000, (double)All(saved, "RasterImage").Single()["u"]["X"]);
                Assert.Null(Parcel(saved, All(saved, "Polyline").Last()));
            }
        }

        [Fact]
        public void VfkPackageDrawsItsParcelsAndOneWithoutParcelsIsNotGenerated()
        {
            // sample.vfk is read from the stubs folder, found relative to the test binaries.
            string vfk = File.ReadAllText(Path.Combine(HostSession.Bin, "../../../../stubs/SolveRia_Common/sample.vfk"));
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                host.Package("cadastre", ("parcely.vfk", vfk));
                // The replacement package handed to Talk is the same data with every &BPAR; and
                // &DPAR; line removed, leaving it no parcels to draw.
                string output = host.Talk("BTCADASTRE\n?Zoom extents\nLIST\n!\nBTCADASTRE\n?Chyba\nLIST\nQUIT\n", null,
                    () => host.Package("cadastre", ("prazdny.vfk", Regex.Replace(vfk, "&[BD]PAR;.*\n", ""))));

                // Splitting on the command echo gives runs[1] for the first command and runs[2]
                // for the second; runs[0] holds what came before.
                string[] runs = output.Split(new[] { "Command: BTCADASTRE" }, StringSplitOptions.None);
                Assert.Equal(2, Regex.Matches(runs[1], @"Polyline  layer BT_hranice_parcel  4 vertices, closed, area 400\b").Count);
                Assert.Matches(@"DBText  layer BT_text_parcel  ""123/1""(.*\n)*.*DBText  layer BT_text_parcel  ""123/2""", runs[1]);
                Assert.Contains("Katastrální mapa byla vložena.", runs[1]);
                Assert.Contains("Data katastru se nepodařilo vygenerovat.", runs[2]);
                // Four BT_ entities, as many as the first run's two parcels and two labels, so the
                // failed run adds none.
                Assert.Equal(4, Regex.Matches(runs[2], @"  layer BT_").Count);
            }
        }

        [Fact]
        public void DetailPackageBecomesABlockOfItsListedLayersPlacedAtThePickedPointAndNoDrawingIsReported()
        {
            using (var host = new HostSession())
            {
                string detail = host.Path2("detail.dwg");
                DetailDrawing(detail);
                host.StartCatalogue();
                // detail.xml keeps only Obrys; Chybi names a layer the drawing lacks, and the
                // placement still succeeds.
                host.Package("caddetails", ("detail.dwg", File.ReadAllBytes(detail)), ("detail.xml", "<Detail><Id>7</Id><Layers><Layer>Obrys</Layer><Layer>Chybi</Layer></Layers></Detail>"));
                string drawing = host.Path2("out.dwg");
                string output = host.Talk($"BTDETAILS\n?Zadejte bod vložení\n5000,3000\nLIST\n!\nBTDETAILS\n?Chyba\nSAVEAS {drawing}\nQUIT\n", null,
                    () => host.Package("caddetails", ("detail.xml", "<Detail><Id>8</Id></Detail>")));

                // The block name is BT_ followed by 36 hex digits and dashes, placed on layer 0 at
                // the picked 5000,3000.
                Match placed = Regex.Match(output, @"BlockReference  layer 0  (BT_[0-9a-f-]{36}) at \(5000,3000,0\)");
                Assert.True(placed.Success, output);
                JObject saved = host.Drawing(drawing);
                JObject block = Named(saved, "BlockTableRecord", placed.Groups[1].Value);
                // With only Obrys kept the origin is 80,45 (the line's X and the polyline's Y),
                // not 80,10 as when Popis is kept too.
                Assert.Equal((80.0, 45.0), ((double)block["origin"]["X"], (double)block["origin"]["Y"]));
                // Each entity's layerId is itself a handle, resolved here to the layer record's
                // name; kept layers take the CADdetail_ prefix.
                Assert.Equal(new[] { "CADdetail_Obrys", "CADdetail_Obrys", "CADdetail_Obrys" }, block["entities"].Select(id => (string)ByHandle(saved, ByHandle(saved, id)["layerId"])["name"]));
                JObject inner = All(saved, "BlockReference").Single(r => (long)r["ownerId"] == (long)block["handle"]);
                Assert.Equal("7", (string)ByHandle(saved, inner["attributes"].Single())["textString"]);
                // Obrys was off in the detail, but its copy in this drawing is on.
                Assert.False((bool)Named(saved, "LayerTableRecord", "CADdetail_Obrys")["isOff"]);
                Assert.Empty(All(saved, "LayerTableRecord").Where(l => ((string)l["name"]).Contains("Popis")));
                // Only the last run's output is searched, the run whose detail.xml names no
                // drawing.
                Assert.Contains("Soubor výkresu neexistuje.", output.Substring(output.LastIndexOf("Command: BTDETAILS")));
                // Two references: the placed block and the one inside it, so the failed run added
                // none.
                Assert.Equal(2, All(saved, "BlockReference").Length);
            }
        }

        [Fact]
        public void SandwichPackageIsPlacedAsABlockWithItsLayersAndHatches()
        {
            string data = Path.Combine(HostSession.Bin, "../../../data/sandwich");
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                host.Package("sandwiches", ("sandwich.xml", File.ReadAllText(Path.Combine(data, "sandwich.xml"))), ("BT_EPS.pat", File.ReadAllText(Path.Combine(data, "BT_EPS.pat"))),
                    ("BT_ZDIVO.pat", File.ReadAllText(Path.Combine(data, "BT_ZDIVO.pat"))));
                string drawing = host.Path2("out.dwg");
                string output = host.Talk($"BTSANDWICHES\n?Zadejte bod vložení\n1000,2000\nLIST\nSAVEAS {drawing}\nQUIT\n");

                // The block is named after the sandwich with a BT_ prefix and carries its name
                // plus one attribute per layer.
                Assert.Matches(@"BlockReference  layer 0  BT_Obvodová stěna ETICS_100 at \(1000,2000,0\)  NAZEV_SENDVICE=Obvodová stěna ETICS \(475 mm\)" +
                    @"  VRSTVA_1=1\. Vnitřní omítka 15 mm  VRSTVA_2=2\. Zdivo 300 mm  VRSTVA_3=3\. Tepelná izolace EPS 160 mm\n", output);
                // The served pattern file ends up somewhere under the host's config folder.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(host.Dir, "config"), "*BT_EPS.pat", SearchOption.AllDirectories));
                JObject saved = host.Drawing(drawing);
                var inBlock = Named(saved, "BlockTableRecord", "BT_Obvodová stěna ETICS_100")["entities"].Select(id => ByHandle(saved, id)).ToList();
                Assert.Equal(3, inBlock.Count(o => (string)o["$type"] == "Polyline"));
                // The hatches come in the order BT_ZDIVO, then BT_EPS.
                Assert.Equal(new[] { "BT_ZDIVO", "BT_EPS" }, inBlock.Where(o => (string)o["$type"] == "Hatch").Select(o => (string)o["patternName"]));
            }
        }

        [Fact]
        public void AnotherDrawingOpenedReloadsThePageWithoutTheChoiceMadeOnItAndItsOwnChoiceIsDrawnOnce()
        {
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                host.Package("cadastre", ("map.svg", Map));
                string other = host.Path2("other.dwg");
                SaveDrawing(other, (db, tr, space) => { });
                // The condition handed to Talk waits until the cadastre page has been requested
                // twice: once by the first command and once more after OPEN.
                string output = host.Talk($"BTCADASTRE\n?Zoom extents\nOPEN\n{other}\n!\nBTCADASTRE\n?Zoom extents\nQUIT\n", null,
                    HostSession.Until(() => Regex.Matches(host.CatalogueLog, @"GET /cadastre\?").Count == 2));

                // Three page requests in all, counting the second command's, yet only two maps are
                // inserted and no error appears, so opening the other drawing does not redo the
                // first command's choice.
                Assert.Equal(3, Regex.Matches(host.CatalogueLog, @"GET /cadastre\?").Count);
                Assert.Equal(2, Regex.Matches(output, "Katastrální mapa byla vložena.").Count);
                Assert.DoesNotContain("Chyba", output); // the first drawing's command generates no more
            }
        }

        [Fact]
        public void SigningToolOpensItsCataloguePage()
        {
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                // The run waits until the log shows the signing tool page was requested; the page
                // receives a port as a query value.
                host.Talk("BTELECTRONICSIGNATURE\n!\nQUIT\n", null, HostSession.Until(() => host.CatalogueLog.Contains("/signingtool")));
                Assert.Matches(@"GET /signingtool\?port=\d+\n", host.CatalogueLog);
            }
        }

        [Fact]
        public void SettingsPageReadsAndWritesTheProjectSettingsOfTheDrawing()
        {
            using (var host = new HostSession())
            {
                host.StartCatalogue();
                string first = host.Path2("first.dwg"), second = host.Path2("second.dwg");
                // The catalogue serves this settings.json to the page as the project settings.
                File.WriteAllText(Path.Combine(host.CatalogueDir, "settings.json"), "{ \"project\": \"Vila\", \"scale\": 50 }");
                // The page has written when the plug-in reads the value from the drawing (asked at the addon's port the page was given).
                Func<string, Action> written = value => HostSession.Until(() =>
                {
                    // The latest port the page was given is asked for the settings; a
                    // WebException, as while nothing listens yet, counts as not yet written.
                    Match port = Regex.Matches(host.CatalogueLog, @"GET /settings\?port=(\d+)").Cast<Match>().LastOrDefault();
                    try { return port != null && new WebClient().DownloadString($"http://127.0.0.1:{port.Groups[1].Value}/settings").Contains(value); }
                    catch (WebException) { return false; }
                });
                host.Talk($"BTSETTINGS\n!\nSAVEAS {first}\nQUIT\n", null, written("\"project\":\"Vila\""));
                File.WriteAllText(Path.Combine(host.CatalogueDir, "settings.json"), "{ \"scale\": 100 }");
                // The second run opens first.dwg, passed to Talk, while the page now holds only
                // scale 100.
                host.Talk($"BTSETTINGS\n!\nSAVEAS {second}\nQUIT\n", first, written("\"scale\":100"));

                // The settings are the Xrecord whose data mentions scale, taken as the JSON text
                // at data[0][2].
                Func<string, JObject> settings = path => JObject.Parse((string)All(host.Drawing(path), "Xrecord").Single(x => x["data"].ToString().Contains("scale"))["data"][0][2]);
                Assert.Equal(("Vila", 50), ((string)settings(first)["project"], (int)settings(first)["scale"]));
                // second.dwg, saved from first.dwg, keeps project Vila from it and takes the new
                // scale 100.
                Assert.Equal(("Vila", 100), ((string)settings(second)["project"], (int)settings(second)["scale"]));
            }
        }

        [Fact]
        public void ParcelOpensThePageOfThePickedEntitysParcelAndNothingForOthers()
        {
            using (var host = new HostSession())
            {
                string drawing = host.Path2("parcels.dwg"), withId = null, without = null;
                SaveDrawing(drawing, (db, tr, space) =>
                {
                    ObjectId line = Add(tr, space, L(0, 0, 1, 1), db.Clayer);
                    // AddExtensionDict gives this line parcel 4711; the second line gets no
                    // parcel.
                    new MapGenerator(null).AddExtensionDict(tr, "parcel", line, 4711);
                    // The handles' text is what the script answers each BTPARCEL with.
                    withId = line.Handle.ToString();
                    without = Add(tr, space, L(0, 0, 2, 0), db.Clayer).Handle.ToString();
                });
                // Mono opens a URL as a program path (relative to the working folder): a recorder stands there for the browser.
                string page = host.Path2("http://nahlizenidokn.cuzk.cz/ZobrazObjekt.aspx?&typ=parcela&id=4711"), opened = host.Path2("opened.txt");
                // The recorder is a shell script at the page's path under the test folder that
                // appends its own path to opened.txt; chmod makes it runnable.
                Directory.CreateDirectory(Path.GetDirectoryName(page));
                File.WriteAllText(page, "#!/bin/sh\necho \"$0\" >> \"" + opened + "\"\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
                string output = host.Talk($"BTPARCEL\n{without}\nBTPARCEL\n{withId}\n!\nQUIT\n", drawing, HostSession.Until(() => File.Exists(opened)));

                Assert.DoesNotContain("Exception", output);
                // opened.txt holds exactly one line, so the entity without a parcel opened
                // nothing.
                Assert.EndsWith("/ZobrazObjekt.aspx?&typ=parcela&id=4711", File.ReadAllLines(opened).Single());
            }
        }

        [Fact]
        public void CredentialsAskedRememberedUsedAgainAndTriedOnceFromTheSettings()
        {
            // The login dialog's prompt as the script expects it, up to the catalogue's local
            // address.
            const string login = "?Dialog \"SolveRia Tools | http://127.0.0.1:";
            using (var host = new HostSession())
            {
                host.StartCatalogue("--user jana --password tajne");
                host.Package("cadastre", ("map.svg", Map));
                // The answer fills the username and password fields, ticks remember and presses
                // OK.
                string asked = host.Talk("BTCADASTRE\n" + login + "\ntxtUsername=jana;txtPassword=tajne;chbRemember=1;OK\n?Zoom extents\nQUIT\n");
                // Between the two runs the package file is renamed; both runs still insert the map
                // without showing a dialog.
                string remembered = host.Talk("BTCADASTRE\n?Zoom extents\n!\nBTCADASTRE\n?Zoom extents\nQUIT\n", null,
                    () => File.Move(Path.Combine(host.CatalogueDir, "cadastre", "cadastre.zip"), Path.Combine(host.CatalogueDir, "cadastre", "other.zip")));
                string settings = Directory.GetFiles(host.Dir, "user.config", SearchOption.AllDirectories).Single();
                Assert.Contains("<value>jana</value>", File.ReadAllText(settings));
                Assert.Contains("<value>tajne</value>", File.ReadAllText(settings));
                // Replacing the stored password makes it wrong for the third run.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("tajne", "stare"));
                int before = Regex.Matches(host.CatalogueLog, "GET /files/").Count;
                string wrong = host.Talk("BTCADASTRE\n" + login + "\nCancel\nQUIT\n");

                Assert.Contains("Katastrální mapa byla vložena.", asked);
                Assert.Single(Regex.Matches(asked, "Dialog \"SolveRia Tools"));
                Assert.Equal(2, Regex.Matches(remembered, "Katastrální mapa byla vložena.").Count);
                Assert.DoesNotContain("Dialog \"", remembered);
                Assert.Single(Regex.Matches(wrong, "Dialog \"SolveRia Tools"));
                Assert.DoesNotContain("Katastrální mapa byla vložena.", wrong);
                // The third run makes exactly two /files/ requests and, with the dialog cancelled,
                // inserts nothing.
                Assert.Equal(2, Regex.Matches(host.CatalogueLog, "GET /files/").Count - before);
            }
        }
    }
}
