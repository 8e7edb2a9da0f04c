using System;
using System.Globalization;
using System.IO;
using Env;

namespace SysCoords
{
    /// <summary>
    /// A wafer position seen from the die that holds it: the die's grid index, the position in the
    /// die, measured from the die's corner, and the distance to the nearer die edge on each axis.
    /// </summary>
    public class DieCoord
    {
        public DieCoord(WaferCoord waferCoord, double diePitchX, double diePitchY)
        {
            WaferCoord = waferCoord;
            Col = (int)Math.Floor(waferCoord.X / diePitchX);
            Row = (int)Math.Floor(waferCoord.Y / diePitchY);
            X = waferCoord.X - Col * diePitchX;
            Y = waferCoord.Y - Row * diePitchY;
            EdgeX = Math.Min(X, diePitchX - X);
            EdgeY = Math.Min(Y, diePitchY - Y);
        }

        public WaferCoord WaferCoord { get; }
        public int Col { get; }
        public int Row { get; }
        public GridIndex Index => new GridIndex(Col, Row);
        public double X { get; }
        public double Y { get; }
        public double EdgeX { get; }
        public double EdgeY { get; }

        public bool IsSameDie(DieCoord other)
        {
            return Col == other.Col && Row == other.Row;
        }
    }

    /// <summary>
    /// The die grid of the scan starts at wafer (0, 0) and steps by the die pitch of
    /// ProductInfo.ini. A pitch that is missing or unreadable is -1.
    /// </summary>
    public class DieCoordTranslator
    {
        public DieCoordTranslator(string scanFolder)
        {
            var productInfoPath = Path.Combine(scanFolder, "ProductInfo.ini");
            DiePitchX = ReadPitch("DiePitchX", productInfoPath);
            DiePitchY = ReadPitch("DiePitchY", productInfoPath);
        }

        public double DiePitchX { get; }
        public double DiePitchY { get; }

        public DieCoord DieCoord(WaferCoord waferCoord)
        {
            return new DieCoord(waferCoord, DiePitchX, DiePitchY);
        }

        public DisplayIndex DisplayIndex(WaferCoord waferCoord)
        {
            var dieCoord = DieCoord(waferCoord);
            return new DisplayIndex(dieCoord.Col + 1, dieCoord.Row + 1);
        }

        private static double ReadPitch(string key, string productInfoPath)
        {
            double pitch;
            var value = IniFileHelper.ReadValue("General", key, productInfoPath);
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out pitch) ? pitch : -1;
        }
    }
}
