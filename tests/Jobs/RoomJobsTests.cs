/*
 * Drives the host with scripted commands and checks the room-tag attributes and room table that
 * LIST prints. The first test checks tag numbering and areas, refused selections, and rollback of
 * a cancelled tag. The second test checks that areas follow vertex edits after the drawing is
 * saved and reopened, and that the table sums one level.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace acad_bimtools.Tests.Jobs
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which keeps sessions from overwriting
    /// the shared config.ini at the same time.
    /// </summary>
    [Collection("host")]
    public class RoomJobsTests
    {
        /// <summary>
        /// Each tag command gives a curve, name, level and insertion point. The areas are in mm²,
        /// e.g. 10000 × 5000 = 50 000 000 mm² = 50 m², and the triangle F gives 1000 × 1000 / 2 =
        /// 0.5 m². F has an empty level yet is numbered 1.02 after C's 1.01.
        /// </summary>
        private const string Rooms =
            "PLINE\n0,0\n10000,0\n10000,5000\n0,5000\n\nC\n" +      // C: closed 50 m²
            "PLINE\n0,0\n-4000,0\n-4000,3000\n0,3000\n\nC\n" +     // D: closed 12 m²
            "PLINE\n0,0\n100,0\n\n\n" +                           // E: open
            "PLINE\n0,0\n0,-1000\n1000,-1000\n\nC\n" +            // F: closed 0.5 m²
            "BTROOMTAG\nD\nPokoj\n10\n-2000,1500\n" +
            "BTROOMTAG\nC\nKuchyne\n1\n5000,2500\n" +
            "BTROOMTAG\nF\nChodba\n\n500,-500\n";

        [Fact]
        public void RoomTagsNumberNameAndAreaAndRefuseOtherCurves()
        {
            using (var host = new HostSession())
            {
                // The script selects the open polyline E, then the block 1B, then cancels a tag on
                // the new polyline 3E before it is placed, and finally tags C a second time.
                string output = host.Run(Rooms + "BTROOMTAG\nE\nBTROOMTAG\n1B\n*Cancel*\n" +
                    "PLINE\n0,0\n0,10\n10,10\n\nC\nBTROOMTAG\n3E\nWC\n1\n*Cancel*\nBTROOMTAG\nC\nSpiz\n1\n5000,1000\nLIST\nQUIT\n");

                // 1B is the first tag (on D at level 10); ID_KRIVKY must be 36 characters, the
                // length of a dashed GUID.
                Assert.Matches(@"1B\s+BlockReference .*CISLO_MISTNOSTI=10\.01\s+NAZEV_MISTNOSTI=Pokoj\s+PLOCHA_MISTNOSTI=12,00 m²\s+ID_KRIVKY=[0-9a-f-]{36}", output);
                Assert.Matches(@"CISLO_MISTNOSTI=1\.01\s+NAZEV_MISTNOSTI=Kuchyne\s+PLOCHA_MISTNOSTI=50,00 m²", output);
                Assert.Matches(@"CISLO_MISTNOSTI=1\.02\s+NAZEV_MISTNOSTI=Chodba\s+PLOCHA_MISTNOSTI=0,50 m²", output);
                Assert.Contains("Křivka místnosti není uzavřená.", output);
                Assert.Contains("Vybraný objekt není křivka.", output);
                Assert.Contains("Polyline 3E drawn.", output);
                Assert.Matches(@"CISLO_MISTNOSTI=1\.03\s+NAZEV_MISTNOSTI=Spiz\s+PLOCHA_MISTNOSTI=50,00 m²", output); // a second tag of C
                // Four tags are expected: D, C, F and the second C.
                Assert.Equal(4, Regex.Matches(output, "BlockReference").Count); // the cancelled tag is rolled back
            }
        }

        [Fact]
        public void AreaFollowsTheRoomAlsoAfterReopenAndTableListsTheLevel()
        {
            using (var host = new HostSession())
            {
                string drawing = host.Path2("rooms.dwg");
                // VERTEX moves D's vertex 1 from -4000,0 to -6000,0, which gives a trapezoid of
                // (6000 + 4000) / 2 × 3000 = 15 m². The second table asks for level 7, which has
                // no tags.
                string first = host.Run(Rooms + "VERTEX\nD\n1\n-6000,0\nBTTABROOM\n1\n0,-3000\nBTTABROOM\n7\nSAVEAS " + drawing + "\nQUIT\n");
                Assert.Contains("V podlaží 7 nebyl nalezen žádný popisek místnosti.", first);

                // C's vertex 2 moves from 10000,5000 to 10000,10000, which gives (5000 + 10000) /
                // 2 × 10000 = 75 m².
                string second = host.Run("VERTEX\nC\n2\n10000,10000\nLIST\nQUIT\n", drawing);

                Assert.Matches(@"NAZEV_MISTNOSTI=Pokoj\s+PLOCHA_MISTNOSTI=15[.,]00 m²", second);
                Assert.Matches(@"NAZEV_MISTNOSTI=Kuchyne\s+PLOCHA_MISTNOSTI=75[.,]00 m²", second);
                // The three lines captured after the header are the level 1 rows and their total;
                // D is at level 10 and is not listed.
                Match table = Regex.Match(second, @"Table .* 4 x 7\n.*\n.*\n(.*)\n(.*)\n(.*)\n");
                Assert.True(table.Success, second);
                Assert.Matches(@"^\s*1\.01 \| Kuchyne \| 75[.,]00 \|", table.Groups[1].Value);
                Assert.Matches(@"^\s*1\.02 \| Chodba \| 0[.,]50 \|", table.Groups[2].Value);
                // 75.00 + 0.50 = 75.50.
                Assert.Matches(@"\| 75[.,]50 \|", table.Groups[3].Value);
            }
        }
    }
}
