/*
 * Places a detail package that has no detail.xml at 0,0, saves the drawing and reads it back as
 * JSON.
 */
using System.IO;
using System.Linq;
using acad_bimtools.Tests.Jobs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace acad_bimtools.Tests.Detail
{
    [Collection("host")]
    public class DetailRulesTests
    {
        [Fact]
        public void WithoutALayerListEveryLayerIsKeptAndTheOriginIsTheLowestXAndY()
        {
            using (var host = new HostSession())
            {
                string detail = host.Path2("detail.dwg"), drawing = host.Path2("out.dwg");
                CatalogueJobsTests.DetailDrawing(detail);
                host.StartCatalogue();
                host.Package("caddetails", ("detail.dwg", File.ReadAllBytes(detail)));
                host.Talk($"BTDETAILS\n?Zadejte bod vložení\n0,0\nSAVEAS {drawing}\nQUIT\n");

                JObject saved = host.Drawing(drawing);
                JObject block = CatalogueJobsTests.All(saved, "BlockTableRecord").Single(b => ((string)b["name"]).StartsWith("BT_"));
                // DetailDrawing's lowest X is 80 (the Obrys line) and its lowest Y is 10 (the
                // Popis line), hence origin 80,10; the four entities are the polyline, both lines
                // and the reference.
                Assert.Equal((80.0, 10.0, 4), ((double)block["origin"]["X"], (double)block["origin"]["Y"], block["entities"].Count()));
            }
        }
    }
}
