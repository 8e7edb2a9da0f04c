/*
 * xUnit tests that run the built program end to end on copies of sample/ and check its CSV.
 * SampleRun is a class fixture, so the main run happens once and its rows are shared by all
 * JobTests. Tests that need other inputs or arguments copy the sample again and run the program
 * themselves. The expected exit codes are 255 for bad arguments, 254 for a missing required file,
 * 253 for a bad die pitch and 252 for a missing pixel size.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static ExportAdc.Tests.ExportAdcRunner;

namespace ExportAdc.Tests
{
    /// <summary>
    /// The README's start command, run once on a copy of sample/.
    /// </summary>
    public class SampleRun
    {
        public SampleRun()
        {
            Folder = CopySample();
            // The sample run uses -cld=20 and -cd=50; ClusteringOnTheSameDie and Grouping rerun a
            // chain of defects with 35 to check each argument on its own.
            ExitCode = Run("-srp=" + Folder, TableMap, "-cld=20", "-cd=50");
            Rows = ReadCsv(Folder);
        }

        public string Folder { get; }
        public int ExitCode { get; }
        public List<Dictionary<string, string>> Rows { get; }

        public Dictionary<string, string> Row(string defectId, string imageType = "O")
        {
            // Single throws when no row, or more than one row, matches. Each lookup therefore also
            // checks that the defect has exactly one row of that image type; "O" is the default
            // type.
            return Rows.Single(e => e["DefectId"] == defectId && e["ImageType"] == imageType);
        }
    }

    public class JobTests : IClassFixture<SampleRun>
    {
        private readonly SampleRun _run;

        public JobTests(SampleRun run)
        {
            _run = run;
            // Checking the fixture's exit code in every constructor makes each test fail outright
            // if the sample run failed, instead of failing later on missing rows.
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void ArgumentsAreRequiredAndRead()
        {
            var folder = CopySample();
            // No arguments, -srp alone, and a non-numeric -cld each exit with 255. The CSV check
            // covers only folder, which the second and third runs used.
            Assert.Equal(255, Run());
            Assert.Equal(255, Run("-srp=" + folder));
            Assert.Equal(255, Run("-srp=" + folder, TableMap, "-cld=near"));
            Assert.False(File.Exists(CsvPath(folder)));

            // The upper-case -SRP succeeds because CmdLineHelper matches names case-insensitively.
            // Without -cld and -cd, every row gets ClusterId and GroupId -1.
            Assert.Equal(0, Run("-SRP=" + folder, TableMap));
            Assert.All(ReadCsv(folder), e => Assert.Equal("-1", e["ClusterId"]));
            Assert.All(ReadCsv(folder), e => Assert.Equal("-1", e["GroupId"]));
        }

        [Fact]
        public void RequiredInputsAndDiePitch()
        {
            foreach (var required in new[] { "ProductInfo.ini", "Recipe.ini", "DieAlignment.dat" })
            {
                // Each required file is removed from its own fresh copy, so each 254 comes from
                // that one missing file.
                var folder = CopySample();
                File.Delete(Path.Combine(folder, required));
                Assert.Equal(254, Run("-srp=" + folder, TableMap));
                Assert.False(File.Exists(CsvPath(folder)));
            }
            var badPitch = CopySample();
            File.WriteAllText(Path.Combine(badPitch, "ProductInfo.ini"), "[General]\nScan2DPixelSize=2\nDiePitchX=-5\nDiePitchY=5000\n");
            Assert.Equal(253, Run("-srp=" + badPitch, TableMap));
            var noPixelSize = CopySample();
            // With no Scan2DPixelSize, IniFileHelper returns "" and ScanData's TryParse leaves the
            // size at 0; the run must then stop with 252 before writing any CSV.
            File.WriteAllText(Path.Combine(noPixelSize, "ProductInfo.ini"), "[General]\nDiePitchX=5000\nDiePitchY=5000\n");
            Assert.Equal(252, Run("-srp=" + noPixelSize, TableMap));
            Assert.False(File.Exists(CsvPath(noPixelSize)));
        }

        [Fact]
        public void SurfaceDefects()
        {
            // Distinct keeps first-seen order, so the assert also checks that the surface rows
            // come out in record order.
            var ids = _run.Rows.Where(e => e["FileType"] == "surface.flt").Select(e => e["DefectId"]).Distinct();
            // Record 5 lies in no image, so it writes no row.
            Assert.Equal(new[] { "1000000", "1000001", "1000002", "1000003", "1000004" }, ids);
            var row = _run.Row("1000000");
            Assert.Equal(("1", "0", "1000.00", "10.00", "995.00"), (row["Col"], row["Row"], row["iX"], row["width"], row["EdgeX"]));
            Assert.Equal(("12.00", "60", "3", "0"), (row["Length"], row["Area"], row["SClass"], row["OClass"]));
            Assert.Equal(("3", "5"), (_run.Row("1000001")["SClass"], _run.Row("1000001")["OClass"]));
        }

        [Fact]
        public void ChippingDefects()
        {
            var row = _run.Row("2000000");
            Assert.Equal(("Chipping.flt", "20.00", "10.00", "120"), (row["FileType"], row["width"], row["height"], row["Area"]));
            Assert.Equal(("2", "7"), (row["SClass"], row["OClass"]));
            Assert.Equal("Chipping.flt", _run.Row("2000001")["FileType"]);
        }

        [Fact]
        public void ProbeMarkDefects()
        {
            var row = _run.Row("3000000");
            Assert.Equal(("Prob.flt", "30.00", "450"), (row["FileType"], row["width"], row["Area"]));
            Assert.Equal(("3", "450", "12", "8"), (row["PMObjectsNb"], row["PMAbsoluteMicArea"], row["PMProximityX"], row["PMProximityY"]));
            // The probe defect is placed in no cluster or group and gets a BoxDist of 0.
            Assert.Equal(("-1", "-1", "0.00"), (row["ClusterId"], row["GroupId"], row["BoxDist"]));
        }

        [Fact]
        public void ClusteringOnTheSameDie()
        {
            Assert.Equal(_run.Row("1000000")["ClusterId"], _run.Row("1000001")["ClusterId"]);
            Assert.NotEqual(_run.Row("1000001")["ClusterId"], _run.Row("1000002")["ClusterId"]);
            // 1000003 and 2000000 are 1 um apart across the border of dies 0 and 1.
            Assert.NotEqual(_run.Row("1000003")["ClusterId"], _run.Row("2000000")["ClusterId"]);
            // With -cld=35, each neighbour in the chain is within reach at 30 um box to box. All
            // five therefore share one ClusterId, even though they are read out of order.
            Assert.Single(RunChainOfDefects("-cld=35").Select(e => e["ClusterId"]).Distinct());
        }

        [Fact]
        public void Grouping()
        {
            var first = _run.Row("1000000");
            Assert.Equal(first["GroupId"], _run.Row("1000001")["GroupId"]);
            Assert.Equal(("108.00", "22.00"), (first["GroupArea"], first["GroupLength"]));
            Assert.NotEqual(first["GroupId"], _run.Row("1000002")["GroupId"]);
            Assert.Equal("56.00", _run.Row("1000002")["GroupArea"]);
            // With -cd=35, the chain forms one group: GroupArea is 4+8+12+16+20 = 60 um^2, and 170
            // um runs from the left edge of the 10 um box at 6000 to the right edge of the box at
            // 6160.
            Assert.All(RunChainOfDefects("-cd=35"), e => Assert.Equal(("0", "60.00", "170.00"), (e["GroupId"], e["GroupArea"], e["GroupLength"])));
        }

        [Fact]
        public void BumpsAndPadsLinkedToDefects()
        {
            var bump = _run.Row("1000000");
            Assert.Equal(("6000.00", "8.00", "8.00", "1", "21.00"), (bump["Bx"], bump["Diameter"], bump["Obj Width"], bump["BClass"], bump["BoxDist"]));
            Assert.Equal("12.00", _run.Row("2000001")["Diameter"]);
            var pad = _run.Row("1000003");
            Assert.Equal(("-1.00", "20.00", "12.00", "34.00"), (pad["Diameter"], pad["Obj Width"], pad["Obj Height"], pad["BoxDist"]));
            var none = _run.Row("1000004", "B");
            // A defect with no bump or pad nearby gets zeros and BClass 0; it is checked on its
            // grey row.
            Assert.Equal(("0.00", "0.00", "0"), (none["Bx"], none["Diameter"], none["BClass"]));
            // Two bumps of 8 and 12; the two pads have no diameter.
            Assert.All(_run.Rows, e => Assert.Equal("10.00", e["BumpAvgD"]));
        }

        [Fact]
        public void ImageRows()
        {
            var colour = _run.Row("1000000", "C");
            Assert.Equal(("rev_c_001.jpg", "1", "1.00", "330", "240"), (colour["ImageName"], colour["Recipe"], colour["PixelSize"], colour["ImageX"], colour["ImageY"]));
            Assert.Equal(("-0.250", "0.500", "2000", "2000"), (colour["Degrees"], colour["RefPixelSize"], colour["RefImageX"], colour["RefImageY"]));
            var grey = _run.Row("1000000", "B");
            Assert.Equal(("rev_b_001.jpg", "2.00", "320"), (grey["ImageName"], grey["PixelSize"], grey["ImageX"]));
            var online = _run.Row("1000000", "O");
            Assert.Equal(("onl_001.bmp", "1002", "504"), (online["ImageName"], online["ImageX"], online["ImageY"]));
            // Outside DefectLut.dat's box any recipe is taken; die (2, 0) has no alignment.
            Assert.Equal(("rev_c_010.jpg", "2", "0.100"), (_run.Row("1000003", "C")["ImageName"], _run.Row("1000003", "C")["Recipe"], _run.Row("1000003", "C")["Degrees"]));
            Assert.Equal(("onl_002.bmp", "500", "0.000"), (_run.Row("2000001")["ImageName"], _run.Row("2000001")["ImageX"], _run.Row("2000001")["Degrees"]));
            // rev_c_010.jpg holds 2000000 too, but is of recipe 2 where DefectLut.dat says 1.
            Assert.Single(_run.Rows, e => e["DefectId"] == "2000000");

            // With the revisit and online image lists and DefectLut.dat all removed, the run still
            // exits 0 but writes no data rows, since a row needs an image that holds the defect.
            var folder = CopySample();
            File.Delete(Path.Combine(folder, "RevisitImages.txt"));
            File.Delete(Path.Combine(folder, "OnlineImages.txt"));
            File.Delete(Path.Combine(folder, "DefectLut.dat"));
            Assert.Equal(0, Run("-srp=" + folder, TableMap));
            Assert.Empty(ReadCsv(folder));
        }

        /// <summary>
        /// Five surface defects of 10 um on die 1, 40 um apart centre to centre and 30 um box to
        /// box, read in the order 6000, 6080, 6160, 6120, 6040: the fourth joins the second and
        /// the third, the fifth the first and the second. Their areas are 4 to 20 um^2.
        /// </summary>
        private static List<Dictionary<string, string>> RunChainOfDefects(string distanceArg)
        {
            var folder = CopySample();
            var xs = new[] { 6000.0, 6080, 6160, 6120, 6040 };
            // Replaces Surface.flt with the five chain defects, each 5 by 5 pixels with an area of
            // i+1 pixels. Columns not listed leave their record fields at their defaults.
            WriteTable(Path.Combine(folder, "Surface.flt"), new[] { "ActualX", "ActualY", "BoxWidth", "BoxHeight", "area" },
                xs.Select((x, i) => new[] { x, 1000, 5, 5, i + 1.0 }));
            Assert.Equal(0, Run("-srp=" + folder, TableMap, distanceArg));
            // Only surface rows are kept, since the sample's chipping and probe tables still
            // produce rows of their own.
            return ReadCsv(folder).Where(e => e["FileType"] == "surface.flt").ToList();
        }
    }
}
