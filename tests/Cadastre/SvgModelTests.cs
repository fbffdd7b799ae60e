using System;
using System.IO;
using System.Linq;
using System.Reflection;
using acad_bimtools.Cadastre;
using acad_bimtools.Cadastre.Objects;
using Xunit;
using Path = acad_bimtools.Cadastre.Objects.Path;

namespace acad_bimtools.Tests.Cadastre
{
    public class SvgModelTests
    {
        private static string Vertices(Path path) => string.Join(" ", path.GetSegments().Select(s => s.Coords.X + "," + s.Coords.Y + (s.IsArc ? "~" + Math.Round(s.ArcParams.Bulge, 4) : "")));

        [Fact]
        public void ArcsBecomeTheBulgeOfTheirEndVertexSignedBySweepAndSizedByRadiusAndLargeFlag()
        {
            Assert.Equal("0,0 10,0~1", Vertices(new Path { Data = "M0,0 A5,5 0 0 1 10,0" }));
            Assert.Equal("0,0 10,0~-1", Vertices(new Path { Data = "M0 0A5 5 0 0 0 10 0" }));
            Assert.Equal("0,0 10,10~0.4142", Vertices(new Path { Data = "M0,0 A10,10 0 0,1 10,10" }));
            Assert.Equal("0,0 10,10~2.4142", Vertices(new Path { Data = "M0,0 A10,10 0 1,1 10,10" }));
            Assert.Equal("0,0 10,0~1", Vertices(new Path { Data = "M0,0 A1,1 0 0 1 10,0" }));
            Assert.Equal("5,5 15,15~-0.4142 15,20", Vertices(new Path { Data = "m5,5 a10,10 0 0 0 10,10 v5" }));
        }

        [Fact]
        public void MovesSplitSubPathsKeepingTheIdAndZClosesDroppingARepeatedStart()
        {
            var path = new Path { Id = "4711", Data = "M0,0 L10,0 10,10 L0,0 Z M20,20 h5 v5 z M0,0 A5,5 0 0 1 10,0 A5,5 0 0 1 0,0 Z" };
            var subPaths = path.GetSubPaths().ToList();
            Assert.Equal(new[] { "0,0 10,0 10,10", "20,20 25,20 25,25", "0,0 10,0~1 0,0~1" }, subPaths.Select(Vertices));
            Assert.All(subPaths, p => Assert.Equal(("4711", true), (p.Id, p.Closed)));
            Assert.False(new Path { Data = "M0,0 L1,0 L1,1" }.Closed);
        }

        [Fact]
        public void LabelAnchorsGiveTheTextJustification()
        {
            string file = System.IO.Path.GetTempFileName();
            File.WriteAllText(file, "<svg xmlns='http://www.w3.org/2000/svg' data-units='1000' data-origin='1,2'><g data-layer='T' data-color='1,2,3' data-lineweight='50'" +
                " data-textstyle='S' font-size='2' font-style='italic'><text x='1' y='2'>a</text><text text-anchor='middle' dominant-baseline='central'>b</text>" +
                "<text text-anchor='end' dominant-baseline='text-before-edge' transform='rotate(90)'>c</text><text dominant-baseline='hanging'>d</text>" +
                "<text text-anchor='end' dominant-baseline='middle'>e</text></g></svg>");
            Svg svg = XmlParser.DeserializeElement<Svg>(file);
            File.Delete(file);

            Group group = svg.Groups.Single();
            Assert.Equal(("T", "1,2,3", 50, "S", 2.0, false, true), (group.Layer, group.Color, group.LineWeight, group.TextStyle, group.FontSize, group.IsBold, group.IsItalic));
            Assert.Equal((1000.0, 1.0, 2.0), (svg.Units, svg.GetOrigin().X, svg.GetOrigin().Y));
            MethodInfo justify = typeof(MapGenerator).GetMethod("GetAttachmentPoint", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(new[] { "BaseLeft", "MiddleCenter", "TopRight", "TopLeft", "MiddleRight" },
                group.Labels.Select(l => justify.Invoke(new MapGenerator(null), new object[] { l }).ToString()));
            Assert.Equal(Math.PI / 2, group.Labels[2].GetRotation(), 9);
        }
    }
}
