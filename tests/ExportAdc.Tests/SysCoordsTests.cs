/*
 * Checks coordinate translation from a copied sample folder. Wafer points map to die cells with
 * offsets and edge distances, a spatial hash finds stored ids within an inclusive radius, and
 * alignment moves only listed dies.
 */
using System.IO;
using SysCoords;
using Xunit;

namespace ExportAdc.Tests
{
    public class SysCoordsTests
    {
        [Fact]
        public void DieGridAndEdgeDistances()
        {
            var folder = ExportAdcRunner.CopySample();
            var translator = new DieCoordTranslator(folder);
            var dieCoord = translator.DieCoord(new WaferCoord(9990, 5000));
            // The expected values place 9990 at 4990 into column 1, with 10 left to the die edge,
            // and place 5000 exactly on a row boundary.
            Assert.Equal((1, 1, 4990.0, 0.0, 10.0, 0.0), (dieCoord.Col, dieCoord.Row, dieCoord.X, dieCoord.Y, dieCoord.EdgeX, dieCoord.EdgeY));
            var displayIndex = translator.DisplayIndex(new WaferCoord(9990, 5000));
            // Here the display index is one more than the die column and row.
            Assert.Equal((2, 2), (displayIndex.Col, displayIndex.Row));
            Assert.False(dieCoord.IsSameDie(translator.DieCoord(new WaferCoord(10000, 5000))));

            File.WriteAllText(Path.Combine(folder, "ProductInfo.ini"), "[General]\nDiePitchX=x\n");
            // A non-numeric DiePitchX and an absent DiePitchY both yield -1.
            Assert.Equal((-1.0, -1.0), (new DieCoordTranslator(folder).DiePitchX, new DieCoordTranslator(folder).DiePitchY));
        }

        [Fact]
        public void HashFindsWithinRadiusInclusive()
        {
            var hash = new C2dHash(100, 1000000);
            hash.add(0, 0, 1);
            hash.add(-150, 0, 2);
            hash.add(0, 251, 3);
            // Id 2 lies 150 away and id 3 lies 251 away, so only ids 1 and 2 fall within 250; the
            // result is sorted before comparing.
            var found = hash.find(0, 0, 250);
            found.Sort();
            Assert.Equal(new long[] { 1, 2 }, found);
            // Id 2 sits exactly 150 away, showing that the radius is inclusive.
            Assert.Equal(new long[] { 2 }, hash.find(-300, 0, 150));

            // Id 2 is 50 away and id 1 is 100 away, so the nearer one wins.
            Assert.Equal(2, hash.findClosest(-100, 0, 200));
            Assert.Equal(3, hash.findClosest(0, 400, 149));
            // Id 3 is exactly 149 from (0, 400), so a radius of 148 finds nothing and returns -1.
            Assert.Equal(-1, hash.findClosest(0, 400, 148));
        }

        [Fact]
        public void AlignmentOfListedAndUnlistedDies()
        {
            var folder = ExportAdcRunner.CopySample();
            File.WriteAllText(Path.Combine(folder, "DieAlignment.dat"), "1 1\n1 0 5100 20 90\n");
            var translator = new DieCoordTranslator(folder);
            var alignment = new Alignment(folder);

            // The listed die's entry shifts this point by 60 in X and leaves Y unchanged.
            var listed = alignment.ChuckCoord(translator.DieCoord(new WaferCoord(5010, 30)));
            Assert.Equal(5070, listed.X, 6);
            Assert.Equal(30, listed.Y, 6);
            // A die without an entry keeps its wafer coordinates.
            var unlisted = alignment.ChuckCoord(translator.DieCoord(new WaferCoord(12000, 3000)));
            Assert.Equal((12000.0, 3000.0), (unlisted.X, unlisted.Y));
        }
    }
}
