/*
 * Checks the persistence and image-list readers against a copied sample folder. A written table is
 * read back in fixed-size pages, and image lists return the image that holds a given coordinate,
 * tested on and just past each border.
 */
using System.IO;
using System.Linq;
using Persistence;
using SysCoords;
using Xunit;

namespace ExportAdc.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// Only x has a matching column in the written table, so y keeps its initializer of 7 after
        /// reading.
        /// </summary>
        public class Record : ResIndex
        {
            public double x;
            public double y = 7;
        }

        [Fact]
        public void ResFileReadsPageByPage()
        {
            var path = Path.Combine(ExportAdcRunner.CopySample(), "Records.flt");
            ExportAdcRunner.WriteTable(path, new[] { "skipped", "x" }, Enumerable.Range(0, 600).Select(i => new double[] { -1, i }));
            var resFile = new ResFile<Record>(new MetaData(path + ".md"), 500, path);
            var page = new Record[1000];

            Assert.Equal(600, resFile.Size);
            // The page size is 500, so 600 rows come back as 500 and then 100, and a third read
            // returns 0.
            Assert.Equal(500, resFile.ReadNextPage(page));
            Assert.Equal(100, resFile.ReadNextPage(page));
            // page[49] of the second page is row 549; its index is expected to be the row times
            // 16, here 8784.
            Assert.Equal((549.0, 7.0, 549 * 16L), (page[49].x, page[49].y, page[49].index));
            Assert.Equal(0, resFile.ReadNextPage(page));
        }

        [Fact]
        public void ImagesHoldOnlyTheirOwnArea()
        {
            var folder = ExportAdcRunner.CopySample();
            int recipe;
            var revisit = new RevisitImageList(folder, true);
            // rev_c_001.jpg is 640 x 480 px at 1 um/px around (5990, 1000).
            Assert.Equal("rev_c_001.jpg", revisit.GetColorImageData(new WaferCoord(6310, 1240), 1, out recipe).FileName);
            // The centre ±320 by ±240 covers x 5670 to 6310 inclusive, so 6310 hits while 6310.5
            // misses and sets recipe to -1.
            Assert.Null(revisit.GetColorImageData(new WaferCoord(6310.5, 1000), 1, out recipe));
            Assert.Equal(-1, recipe);

            // onl_002.bmp starts at chuck (11000, 2000) and is 1000 x 1000 px at 2 um/px.
            var online = new OnlineImageList(folder, new PixelSize(2, 2));
            // Image X is (12999 − 11000) / 2 = 999.5, expected truncated to 999; the image covers
            // 11000 up to but not including 13000.
            var image = online.GetImageData(new ChuckCoord(12999, 2000), -1, out recipe);
            Assert.Equal(("onl_002.bmp", 2, 999, 0), (image.FileName, recipe, image.ImageCoord(new ChuckCoord(12999, 2000)).X, image.ImageCoord(new ChuckCoord(12999, 2000)).Y));
            Assert.Null(online.GetImageData(new ChuckCoord(13000, 2000), -1, out recipe));
            Assert.Null(online.GetImageData(new ChuckCoord(10999, 2000), -1, out recipe));

            File.Delete(Path.Combine(folder, "RevisitImages.txt"));
            // Without RevisitImages.txt the revisit list cannot be built.
            Assert.Throws<FileNotFoundException>(() => new RevisitImageList(folder, true));
        }
    }
}
