using System;
using System.Collections.Generic;
using System.IO;
using Env;

namespace SysCoords
{
    /// <summary>
    /// The placement of one die on the chuck: its corner (die coordinate 0, 0) lies at
    /// (chuckX, chuckY) and the die is turned by Degrees.
    /// </summary>
    public class AffineTransform
    {
        private readonly double _chuckX;
        private readonly double _chuckY;

        public AffineTransform(double chuckX, double chuckY, double degrees)
        {
            _chuckX = chuckX;
            _chuckY = chuckY;
            Degrees = degrees;
        }

        public double Degrees { get; }

        public ChuckCoord Apply(double x, double y)
        {
            var radians = Degrees * Math.PI / 180;
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);
            return new ChuckCoord(_chuckX + x * cos - y * sin, _chuckY + x * sin + y * cos);
        }
    }

    /// <summary>
    /// DieAlignment.dat: its first line is the reference pixel size "x y", and each further line
    /// places one die, "col row chuckX chuckY degrees".
    /// </summary>
    public class DieAlign
    {
        private readonly Dictionary<GridIndex, AffineTransform> _transforms = new Dictionary<GridIndex, AffineTransform>();

        public DieAlign(string scanFolder)
        {
            var rows = TextFileHelper.ReadRows(Path.Combine(scanFolder, "DieAlignment.dat"));
            RefPixelSize = new PixelSize(TextFileHelper.ToDouble(rows[0][0]), TextFileHelper.ToDouble(rows[0][1]));
            for (int i = 1; i < rows.Count; i++)
            {
                var index = new GridIndex(int.Parse(rows[i][0]), int.Parse(rows[i][1]));
                _transforms[index] = new AffineTransform(TextFileHelper.ToDouble(rows[i][2]), TextFileHelper.ToDouble(rows[i][3]), TextFileHelper.ToDouble(rows[i][4]));
            }
        }

        public PixelSize RefPixelSize { get; }

        /// <summary>
        /// This returns null for a die that DieAlignment.dat does not list.
        /// </summary>
        public AffineTransform Get(GridIndex index)
        {
            AffineTransform transform;
            return _transforms.TryGetValue(index, out transform) ? transform : null;
        }
    }

    public class Alignment
    {
        private readonly DieAlign _dieAlign;

        public Alignment(string scanFolder)
        {
            _dieAlign = new DieAlign(scanFolder);
        }

        /// <summary>
        /// This places a die coordinate on the chuck through its die's transform. A die that has
        /// no transform keeps its wafer coordinate.
        /// </summary>
        public ChuckCoord ChuckCoord(DieCoord dieCoord)
        {
            var transform = _dieAlign.Get(dieCoord.Index);
            if (transform == null)
            {
                return new ChuckCoord(dieCoord.WaferCoord.X, dieCoord.WaferCoord.Y);
            }
            return transform.Apply(dieCoord.X, dieCoord.Y);
        }
    }
}
