/*
 * Small immutable holders for the coordinate spaces the scan uses: pixel sizes and pixel offsets,
 * wafer and chuck positions in um, and die grid indexes. GridIndex is the only one that defines
 * equality; the others compare by reference.
 */
namespace SysCoords
{
    public class PixelSize
    {
        public PixelSize(double sx, double sy)
        {
            Sx = sx;
            Sy = sy;
        }

        public PixelSize(PixelSize pixelSize) : this(pixelSize.Sx, pixelSize.Sy)
        {
        }

        public double Sx { get; }
        public double Sy { get; }
        /// <summary>
        /// Sxy is the mean of the two axes: 1 and 3 um per pixel give 2.
        /// </summary>
        public double Sxy => (Sx + Sy) / 2;
    }

    public class DeltaPixel
    {
        public DeltaPixel(double dx, double dy)
        {
            Dx = dx;
            Dy = dy;
        }

        public DeltaPixel(DeltaPixel deltaPixel) : this(deltaPixel.Dx, deltaPixel.Dy)
        {
        }

        public double Dx { get; }
        public double Dy { get; }
    }

    public class WaferDelta
    {
        public WaferDelta(double dx, double dy)
        {
            Dx = dx;
            Dy = dy;
        }

        public double Dx { get; }
        public double Dy { get; }
    }

    /// <summary>
    /// WaferCoord and ChuckCoord have the same shape but are separate types, so a position in one
    /// space cannot be passed where the other is expected.
    /// </summary>
    public class WaferCoord
    {
        public WaferCoord(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public class ChuckCoord
    {
        public ChuckCoord(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// The die's place in the die grid, counted from 0. Two indexes of the same die are equal, so
    /// it can key a dictionary.
    /// </summary>
    public class GridIndex
    {
        public GridIndex(int col, int row)
        {
            Col = col;
            Row = row;
        }

        public int Col { get; }
        public int Row { get; }

        public override bool Equals(object obj)
        {
            // Any object that is not a GridIndex, null included, is unequal.
            var other = obj as GridIndex;
            return other != null && other.Col == Col && other.Row == Row;
        }

        public override int GetHashCode()
        {
            // Equal indexes give equal hashes, as Equals requires; col 2, row 5 gives 200011.
            return Col * 100003 + Row;
        }
    }

    /// <summary>
    /// The die's place as shown to the user, counted from 1.
    /// </summary>
    public class DisplayIndex
    {
        /// <summary>
        /// Values are stored as given; the +1 from the grid index is added by
        /// DieCoordTranslator.DisplayIndex.
        /// </summary>
        public DisplayIndex(int col, int row)
        {
            Col = col;
            Row = row;
        }

        public int Col { get; }
        public int Row { get; }
    }
}
