/*
 * Checks how the cadastre Path model turns SVG path data into vertices; Vertices writes each one
 * as "x,y", adding "~" and the bulge rounded to four places when the segment is an arc.
 */
using System;
using System.Linq;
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
            // Radius 10 over the chord to 10,10 spans a quarter circle, so the bulge is tan(90°/4)
            // = 0.4142; with the large-arc flag set the 270° arc is taken instead, tan(67.5°) =
            // 2.4142.
            Assert.Equal("0,0 10,10~0.4142", Vertices(new Path { Data = "M0,0 A10,10 0 0,1 10,10" }));
            Assert.Equal("0,0 10,10~2.4142", Vertices(new Path { Data = "M0,0 A10,10 0 1,1 10,10" }));
            Assert.Equal("0,0 10,0~1", Vertices(new Path { Data = "M0,0 A1,1 0 0 1 10,0" }));
            Assert.Equal("5,5 15,15~-0.4142 15,20", Vertices(new Path { Data = "m5,5 a10,10 0 0 0 10,10 v5" }));
        }

        [Fact]
        public void MovesSplitSubPathsKeepingTheIdAndZClosesDroppingARepeatedStart()
        {
            // The straight segment back to 0,0 before Z leaves no repeated vertex, but the third
            // sub-path keeps its closing 0,0 because the arc's bulge sits on it.
            var path = new Path { Id = "4711", Data = "M0,0 L10,0 10,10 L0,0 Z M20,20 h5 v5 z M0,0 A5,5 0 0 1 10,0 A5,5 0 0 1 0,0 Z" };
            var subPaths = path.GetSubPaths().ToList();
            Assert.Equal(new[] { "0,0 10,0 10,10", "20,20 25,20 25,25", "0,0 10,0~1 0,0~1" }, subPaths.Select(Vertices));
            Assert.All(subPaths, p => Assert.Equal(("4711", true), (p.Id, p.Closed)));
            Assert.False(new Path { Data = "M0,0 L1,0 L1,1" }.Closed);
        }

    }
}
