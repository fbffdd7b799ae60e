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
        public void OnlyListedLayersAreKeptEveryLayerWithoutAListAndTheOriginIsTheLowestXAndYOfWhatIsKept()
        {
            using (var host = new HostSession())
            {
                string detail = host.Path2("detail.dwg"), drawing = host.Path2("out.dwg");
                CatalogueJobsTests.DetailDrawing(detail);
                host.StartCatalogue();
                host.Package("caddetails", ("detail.dwg", File.ReadAllBytes(detail)), ("detail.xml", "<Detail><Layers><Layer>Popis</Layer></Layers></Detail>"));
                host.Talk($"BTDETAILS\n?Zadejte bod vložení\n0,0\n!\nBTDETAILS\n?Zadejte bod vložení\n0,0\nSAVEAS {drawing}\nQUIT\n", null,
                    () => host.Package("caddetails", ("detail.dwg", File.ReadAllBytes(detail))));

                JObject saved = host.Drawing(drawing);
                var blocks = CatalogueJobsTests.All(saved, "BlockTableRecord").Where(b => ((string)b["name"]).StartsWith("BT_"));
                Assert.Equal(new[] { (90.0, 10.0, 1), (80.0, 10.0, 3) }, blocks.Select(b => ((double)b["origin"]["X"], (double)b["origin"]["Y"], b["entities"].Count())));
            }
        }
    }
}
