using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Env;
using SysCoords;

namespace Persistence
{
    /// <summary>
    /// What every image of the scan has: its file, its pixel size and the recipe it was taken
    /// with.
    /// </summary>
    public abstract class ImageData
    {
        public string FileName;
        public PixelSize PixelSize;
        public int RecipeId;

        public abstract bool Holds(double x, double y);

        /// <summary>
        /// This returns the first image that holds (x, y) and was taken with recipeId, or with any
        /// recipe when recipeId is below 0; recipe is that image's recipe. It returns null and
        /// -1 when there is none.
        /// </summary>
        public static T Find<T>(IEnumerable<T> images, double x, double y, int recipeId, out int recipe) where T : ImageData
        {
            foreach (var image in images)
            {
                if ((recipeId < 0 || image.RecipeId == recipeId) && image.Holds(x, y))
                {
                    recipe = image.RecipeId;
                    return image;
                }
            }
            recipe = -1;
            return null;
        }
    }

    /// <summary>
    /// A revisit image, placed by its centre in wafer um and its size in pixels.
    /// </summary>
    public class RevisitImageData : ImageData
    {
        public bool isColor;
        public bool isGrayRevisit;
        public WaferCoord Position;
        public DeltaPixel ImageSize;

        public override bool Holds(double x, double y)
        {
            return Math.Abs(x - Position.X) <= ImageSize.Dx * PixelSize.Sx / 2
                && Math.Abs(y - Position.Y) <= ImageSize.Dy * PixelSize.Sy / 2;
        }
    }

    /// <summary>
    /// RevisitImages.txt: one image a line, "fileName type recipeId centreX centreY pixelSizeX
    /// pixelSizeY widthPx heightPx". Type C is a colour image and B a grey one.
    /// </summary>
    public class RevisitImageList
    {
        private readonly List<RevisitImageData> _images = new List<RevisitImageData>();

        public RevisitImageList(string scanFolder, bool mustExist)
        {
            var path = Path.Combine(scanFolder, "RevisitImages.txt");
            if (!File.Exists(path) && !mustExist)
            {
                return;
            }
            foreach (var row in TextFileHelper.ReadRows(path))
            {
                _images.Add(new RevisitImageData
                {
                    FileName = row[0],
                    isColor = row[1] == "C",
                    isGrayRevisit = row[1] == "B",
                    RecipeId = int.Parse(row[2]),
                    Position = new WaferCoord(TextFileHelper.ToDouble(row[3]), TextFileHelper.ToDouble(row[4])),
                    PixelSize = new PixelSize(TextFileHelper.ToDouble(row[5]), TextFileHelper.ToDouble(row[6])),
                    ImageSize = new DeltaPixel(TextFileHelper.ToDouble(row[7]), TextFileHelper.ToDouble(row[8])),
                });
            }
        }

        public RevisitImageData GetColorImageData(WaferCoord waferCoord, int recipeId, out int recipe)
        {
            return ImageData.Find(_images.Where(e => e.isColor), waferCoord.X, waferCoord.Y, recipeId, out recipe);
        }

        public RevisitImageData GetGreyImageData(WaferCoord waferCoord, int recipeId, out int recipe)
        {
            return ImageData.Find(_images.Where(e => e.isGrayRevisit), waferCoord.X, waferCoord.Y, recipeId, out recipe);
        }
    }

    /// <summary>
    /// An online image, taken during the scan at the scan's pixel size and placed by its top-left
    /// corner in chuck um.
    /// </summary>
    public class OnlineImageData : ImageData
    {
        public ChuckCoord TopLeft;
        public int Width;
        public int Height;

        public override bool Holds(double x, double y)
        {
            var point = ImageCoord(new ChuckCoord(x, y));
            return x >= TopLeft.X && y >= TopLeft.Y && point.X < Width && point.Y < Height;
        }

        /// <summary>
        /// This gives the whole pixel of the image that holds a chuck position.
        /// </summary>
        public Point ImageCoord(ChuckCoord chuckCoord)
        {
            return new Point((int)Math.Floor((chuckCoord.X - TopLeft.X) / PixelSize.Sx),
                             (int)Math.Floor((chuckCoord.Y - TopLeft.Y) / PixelSize.Sy));
        }
    }

    /// <summary>
    /// OnlineImages.txt: one image a line, "fileName recipeId left top widthPx heightPx".
    /// </summary>
    public class OnlineImageList
    {
        private readonly List<OnlineImageData> _images = new List<OnlineImageData>();

        public OnlineImageList(string scanFolder, PixelSize pixelSize)
        {
            var path = Path.Combine(scanFolder, "OnlineImages.txt");
            if (!File.Exists(path))
            {
                return;
            }
            foreach (var row in TextFileHelper.ReadRows(path))
            {
                _images.Add(new OnlineImageData
                {
                    FileName = row[0],
                    RecipeId = int.Parse(row[1]),
                    TopLeft = new ChuckCoord(TextFileHelper.ToDouble(row[2]), TextFileHelper.ToDouble(row[3])),
                    Width = int.Parse(row[4]),
                    Height = int.Parse(row[5]),
                    PixelSize = pixelSize,
                });
            }
        }

        public OnlineImageData GetImageData(ChuckCoord chuckCoord, int recipeId, out int recipe)
        {
            return ImageData.Find(_images, chuckCoord.X, chuckCoord.Y, recipeId, out recipe);
        }
    }
}
